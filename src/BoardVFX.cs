/*
 * Board visual effect kinds; None is first, so it is the default value.
 */
using UnityEngine;
using Random = UnityEngine.Random;

public enum BoardVFX
{
    None,
    Horizontal3,
    Vertical3,
    Horizontal5,
    Vertical5,
    VerticalStripedLine,
    HorizontalStripedLine,
    WrappedExplosion,
    NormalTransition,
    RevertTransition,
    Shatter
}
