using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// One user's run through a challenge: the games against the chosen opponents.
/// </summary>
[Serializable]
public class MatchUp
{
    public string Id;
    public List<MatchUpGame> Games = new List<MatchUpGame>();
    public ChallengeParticipantCollection Participants = new ChallengeParticipantCollection();

    /// <summary>
    /// True while a game has no winner yet.
    /// </summary>
    public bool IsNextGameAvailable()
    {
        return Games.Any(x => string.IsNullOrEmpty(x.WinnerParticipantId));
    }

    /// <summary>
    /// True before any game has a winner.
    /// </summary>
    public bool IsFirstGame()
    {
        return Games.All(x => string.IsNullOrEmpty(x.WinnerParticipantId));
    }
}

/// <summary>
/// One game of a matchup; WinnerParticipantId stays empty until it is played.
/// </summary>
[Serializable]
public class MatchUpGame
{
    public string Id;
    public int Index;
    public string HomeParticipantId;
    public string AwayParticipantId;
    public string AwayParticipantDisplayName;
    public string WinnerParticipantId;
    public List<ShotOnNet> ShotsOnNet = new List<ShotOnNet>();

    public bool IsWinner(string participantId)
    {
        return !string.IsNullOrEmpty(WinnerParticipantId) && WinnerParticipantId == participantId;
    }
}
