using System;
using System.Collections.Generic;

/// <summary>
/// One card of a challenge lineup.
/// </summary>
[Serializable]
public class ChallengeLineupItem
{
    public int PlayerId;
    public int Level;
    public PlayerInfo.ePosType Position;
}

[Serializable]
public class ChallengeLineupItemCollection
{
    public List<ChallengeLineupItem> ChallengeLineupItems = new List<ChallengeLineupItem>();
}
