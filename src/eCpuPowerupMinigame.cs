/*
 * CPU powerup minigames; None is 0, Shoot 1, then consecutive through RandomBomb.
 */
using UnityEngine;

public enum eCpuPowerupMinigame
{
    None = 0,
    Shoot = 1,
    Breakaway,
    Injury,
    Check,
    Penalty,
    Double,
    RandomBomb,
}
