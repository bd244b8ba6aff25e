using System;
using UnityEngine;

/// <summary>
/// The result of a challenge game on its way to the server, kept in PlayerPrefs so an interrupted
/// or offline game can be settled later.
/// </summary>
[Serializable]
public class MatchupGameResult
{
    public enum MatchupGameResultState
    {
        Started,
        OfflinePersist,
        Errored,
        Processed,
        Finished
    }

    public MatchupGameResultState State;
    public GameInfo GameInfo;
    public string GameId;
    public string ErrorMessage;
    public ChallengeReward BonusReward;

    [SerializeField]
    private string _gameSessionId;

    /// <summary>
    /// The session the game was started in; kept as text, as JsonUtility cannot store a Guid.
    /// </summary>
    public Guid GameSessionId
    {
        get
        {
            Guid id;
            return Guid.TryParse(_gameSessionId, out id) ? id : Guid.Empty;
        }
        set { _gameSessionId = value.ToString(); }
    }
}
