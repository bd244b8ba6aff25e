/*
 * Serializable per-tier bag colors plus a minimum and maximum burst emission pair.
 */
using System;
using UnityEngine;

[Serializable]
public struct BagTierValues
{
    public Color baseColor;
    public Color secondaryColor;
    public Vector2 burstEmissionMinMax;
}
