/*
 * Serializable per-tier locker look: stage sprites, chains mask, door and lock sprites, a color
 * and a burst emission minimum and maximum pair.
 */
using System;
using UnityEngine;

[Serializable]
public struct LockerTierValues
{
    public Sprite[] stageSprites;
    public Sprite chainsMask;
    public Sprite doorSprite;
    public Sprite lockLower;
    public Sprite lockUpper;
    public Color color;
    public Vector2 burstEmissionMinMax;
}
