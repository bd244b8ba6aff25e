using System;
using System.Collections.Generic;

/// <summary>
/// A team in a matchup: its user, lineup, strength and look.
/// </summary>
[Serializable]
public class ChallengeParticipant
{
    public string UserId;
    public string DisplayName;
    public List<ChallengeLineupItem> Lineup = new List<ChallengeLineupItem>();
    public int StrengthMetric;
    public int JerseyId;
    public int LogoId;
}

[Serializable]
public class ChallengeParticipantCollection
{
    public List<ChallengeParticipant> ChallengeParticipants = new List<ChallengeParticipant>();
}
