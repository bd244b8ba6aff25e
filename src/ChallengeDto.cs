using System;

/// <summary>
/// Server reply holding one challenge.
/// </summary>
[Serializable]
public class ChallengeDto
{
    public Challenge Challenge;
}

/// <summary>
/// Server reply holding one matchup.
/// </summary>
[Serializable]
public class MatchupDto
{
    public MatchUp Matchup;
}
