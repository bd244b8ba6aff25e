/*
 * Decides what the challenge screen shows for the current challenge. Init stores its inputs and
 * calls SetupUi. With no stored matchup id, the delegate is asked to select a lineup. Otherwise
 * the object is hidden while QueryMatchup fetches the matchup; the reply then shows the object and
 * either reports the challenge as over or passes the matchup to the classic game mode, which
 * reports back through this object's callbacks. Most callbacks are forwarded to the delegate, but
 * playing a game goes to Game and index changes go to the network manager.
 */
using System;
using System.Linq;
using UnityEngine;

using Challenges.Helpers;

public class ChallengeGame : MonoBehaviour, ChallengeClassicGameMode.IChallengeClassicGameMode, ChallengesScreen.IChallenge
{
    /// <summary>
    /// Calls the owner receives: lineup selection, a removed matchup, a finished challenge and info
    /// clicks, plus the members inherited from ChallengesScreen.IChallenge such as ErrorOccurred.
    /// </summary>
    public interface IChallengeGame : ChallengesScreen.IChallenge
    {
        void SelectLineup(Challenge challenge);
        void MatchupRemoved();
        void ChallengeOver(Challenge challenge, MatchUp matchUp);
        void DidClickChallengeInfo(Challenge challenge);
    }
    
    public ChallengeClassicGameMode ClassicGameMode;
    
    [SerializeField] private ChallengeNetworkManager _challengeNetworkManager;
    
    IChallengeGame _delegate;
    Challenge _challenge;
    /// <summary>
    /// Passed unchanged to the classic game mode.
    /// </summary>
    bool _isFirstLaunch;
    ChallengeRewardCalculator _challengeRewardCalculator;

    public void Init(Challenge challenge, bool isFirstLaunch, ChallengeRewardCalculator challengeRewardCalculator, IChallengeGame @delegate)
    {
        _challenge = challenge;
        _delegate = @delegate;
        _isFirstLaunch = isFirstLaunch;
        _challengeRewardCalculator = challengeRewardCalculator;

        SetupUi();
    }

    public void Deinit()
    {
        gameObject.SetActive(false);
    }

    public void DidClickChallengeInfo(Challenge challenge)
    {
        _delegate.DidClickChallengeInfo(challenge);
    }
    
    void QueryMatchup(string currentMatchupId)
    {
        ChallengeNetworkManager.Execute<MatchupDto>("MATCHUP_Query", "VAL", currentMatchupId, (success, message, data, errorDictionary) =>
        {
            // Reactivated on every reply, including failures, because SetupUi hid the object
            // before the query.
            gameObject.SetActive(true);
            
            // A failed call, or a reply with no matchup, is reported to the delegate as an error.
            if (!success || data.Matchup == null)
            {
                Debug.LogError(message);

                _delegate.ErrorOccurred(message);

                if(errorDictionary != null)
                {
                    // The CODE entry is cast to double, so it must be present and numeric. A code
                    // of 404 clears the stored matchup and tells the delegate that the matchup was
                    // removed.
                    double errCode = (double)errorDictionary["CODE"];
                    if (Math.Abs(errCode - 404) <= 0)
                    {
                        Game.userInfo.ClearChallengeMatchup();

                        _delegate.MatchupRemoved();
                    }
                }

                return;
            }
            
            Debug.Log($"Matchup Id: {data.Matchup.Id}");
        
            // Any of these ends the challenge: no next game is available, the challenge is not
            // live or is deleted, enough wins have been reached, or the loss limit has been hit.
            if(!data.Matchup.IsNextGameAvailable() || !_challenge.IsLive() || _challenge.IsDeleted || _challenge.IsWinsSatisfied(data.Matchup) || _challenge.IsMaxLossesReached(data.Matchup))            
            {
                _delegate.ChallengeOver(_challenge, data.Matchup);
            }
            else
            {
                // Only the classic mode is handled; any other type is logged and nothing else
                // happens.
                if (_challenge.GameMode.Type == Challenges.ModeType.Classic)
                {
                    ClassicGameMode.Init(_challenge, data.Matchup, _isFirstLaunch, _challengeRewardCalculator, this);
                }
                else
                {
                    Debug.LogError("Unknown Game Mode Type!!");
                }
            }        
        });
    }
    
    void SetupUi()
    {
        var currentMatchupId = Game.userInfo.MatchUpId;
        
        Debug.Log($"CURRENT CHALLENGE ID: {_challenge.Id}");

        // With no matchup yet, control passes to lineup selection and this screen is hidden.
        if (string.IsNullOrEmpty(currentMatchupId))
        {
            _delegate.SelectLineup(_challenge);

            Deinit();
            
            return;
        }
        
        gameObject.SetActive(false);
        
        QueryMatchup(currentMatchupId);                        
    }

    public void DidClickPlay(Challenge challenge, MatchUp matchUp, MatchUpGame game)
    {
        if(challenge.GameMode.Type != Challenges.ModeType.Classic)
        {
            Debug.LogError("Unsupported Game mode type");
            return;
        }

        Game.PlayChallengeMatchupGame(challenge, matchUp, game);
    }

    public void ChangeGameIndex(Challenge challenge, MatchUp matchUp, MatchUpGame game, int index)
    {
        Debug.LogWarning($"CHANGING GAME INDEX!!>>>");
        Debug.LogWarning($"Changing Game id: {game.Id} from index {game.Index} to index: {index}");

        // The local index changes only after the server confirms; the game then starts as if play
        // had been clicked.
        ChallengeNetworkManager.ChangeMatchupGameIndex(matchUp.Id, game.Id, index, (success, message) =>
        {
            if (!success)
            {
                Debug.LogError(message);
                
                _delegate.ErrorOccurred(message);
                
                return;
            }

            game.Index = index;
            
            DidClickPlay(challenge, matchUp, game);
        });
    }

    public void ChallengeOver(Challenge challenge, MatchUp matchUp)
    {
        _delegate.ChallengeOver(challenge, matchUp);
    }
    
    public void DidClickInfo(Challenge challenge, MatchUp matchUp)
    {
    }

    public void ErrorOccurred(string errorMessage)
    {
        _delegate.ErrorOccurred(errorMessage);
    }
}
