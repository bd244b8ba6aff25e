using System;
using System.Collections.Generic;

/// <summary>
/// Ids of the challenges the user has joined, once per entry.
/// </summary>
[Serializable]
public class ChallengeCollection
{
    public List<string> ChallengeIds = new List<string>();
}

/// <summary>
/// Ids of the challenge bonus rewards the user has collected.
/// </summary>
[Serializable]
public class ChallengeRewardCollection
{
    public List<string> ChallengeRewardIds = new List<string>();
}
