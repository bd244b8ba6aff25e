using System;
using UnityEngine;

/// <summary>
/// A bonus gem seen on the board. Two infos are equal when their bonus type is: the hint is about
/// the bonus, whatever its colour or place.
/// </summary>
[Serializable]
public class BonusGemInfo
{
    public Vector2 position;
    public eGemType gemType;
    public eGemBonusType bonusType;

    public BonusGemInfo(Vector2 position, eGemType gemType, eGemBonusType bonusType)
    {
        this.position = position;
        this.gemType = gemType;
        this.bonusType = bonusType;
    }

    public override bool Equals(object obj)
    {
        var other = obj as BonusGemInfo;
        return other != null && other.bonusType == bonusType;
    }

    public override int GetHashCode()
    {
        return (int)bonusType;
    }
}
