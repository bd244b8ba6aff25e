using System;

/// <summary>
/// A bonus reward of a challenge, released when the user wins game number ReleaseAtGameWin
/// (1-based).
/// </summary>
[Serializable]
public class ChallengeReward
{
    public string Id;
    public int ReleaseAtGameWin;
    public BonusRewardType BonusRewardType;
    public int BonusRewardAmount;
    public int LockerId;
    public int LockerLeagueId;
}
