using System;

/// <summary>
/// CPU strength over a challenge: each Min/Max pair is eased from the first game to the last.
/// LevelCap caps the levels of the cards on both sides.
/// </summary>
[Serializable]
public class ChallengeDifficulty
{
    public int MinAttackCoolDown;
    public int MaxAttackCoolDown;
    public float MinAttackScale;
    public float MaxAttackScale;
    public float MinDefenseScale;
    public float MaxDefenseScale;
    public int MinCpuBoardAttackCoolDown;
    public int MaxCpuBoardAttackCoolDown;
    public float MinHealthScale;
    public float MaxHealthScale;
    public int RandomCooldownDelta;
    public int LevelCap;
}
