/*
 * Drives the whole challenges tab, acting as delegate for each challenge sub-panel and routing the
 * player from list to join detail, lineup selection, matchmaking, game and reward. Each time the
 * bottom menu switches to this tab, SetupUi hides the sub-panels and takes the first path that
 * applies: the offline panel, resuming an unfinished persisted game result, reloading the
 * challenge the player is already in, or the challenge table. Joining charges the entrance cost
 * and records participation. Finishing a matchup grants a reward through the chest screen, then
 * clears the stored challenge, matchup and game result and calls SetupUi again.
 */
using System;
using Challenges.Helpers;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class ChallengesScreen : MonoBehaviour, ChallengesTable.IChallengesTable, ChallengeJoinDetail.IChallengeJoinDetail,
  ChallengeGame.IChallengeGame, ChallengeSelectLineup.IChallengeSelectLineup, ChallengesMatchMaking.IChallengesMatchMaking,
  ChallengeOver.IChallengeOver
{
  /// <summary>
  /// Base of IChallengesMatchMaking, letting a sub-panel report errors back through this screen.
  /// </summary>
  public interface IChallenge
  {
    void ErrorOccurred(string errorMessage);
  }

  public GameObject         OfflinePanel;
  public GameObject         NoChallengesPanel;
  public GameObject         ComingSoonPanel;

  [SerializeField]
  private ChallengeNetworkManager     _challengeNetworkManager;

  public ChallengesTable     ChallengesTable;
  public ChallengeJoinDetail ChallengeJoinDetail;
  public ChallengeSelectLineup ChallengeSelectLineup;
  public ChallengeGame       ChallengeGame;
  public ChallengesMatchMaking ChallengesMatchMaking;
  public ChallengeOver       ChallengeOverScreen;
  public ChallengeAward      ChallengeAward;

  private Coroutine _processMatchupResultCoroutine;

  /// <summary>
  /// The bottom-menu index at which this screen is shown; CurrentScreenDidChange ignores every
  /// other index.
  /// </summary>
  public const int ChallengesScreenIndex = 4;

  /// <summary>
  /// Starts as an empty list so the Any() check in DidFetchChallenges works before the first fetch.
  /// </summary>
  private IEnumerable<Challenge> _challenges = new List<Challenge>();

  private ChallengeRewardCalculator _calculator;
  private ChallengeRewardCalculator ChallengeRewardCalculator => _calculator ?? (_calculator = new ChallengeRewardCalculator());

  void OnEnable()
  {
    // Subscribed only while enabled, so a disabled screen does not rebuild itself on tab changes.
    Game.mainScreen._bottomMenu.OnCurrentIndexDidChange += CurrentScreenDidChange;
  }

  void OnDisable()
  {
    Game.mainScreen._bottomMenu.OnCurrentIndexDidChange -= CurrentScreenDidChange;
  }

  void CurrentScreenDidChange(int currentScreenIndex)
  {
    if (currentScreenIndex != ChallengesScreenIndex)
      return;

    SetupUi();

    // The ChallengesDidAppear broadcast goes out half a second after the rebuild and reaches this
    // object and its children. DontRequireReceiver stops Unity logging an error when no component
    // handles it.
    Invoke(nameof(BroadCastChallengesDidAppear), 0.5f);
  }

  void BroadCastChallengesDidAppear()
  {
    BroadcastMessage("ChallengesDidAppear", null, SendMessageOptions.DontRequireReceiver);
  }

  void SetupUi()
  {
    // Every sub-panel is reset first, so only the branch taken below decides what becomes visible.
    ChallengesTable.Deinit();
    ChallengeJoinDetail.Deinit();
    ChallengeGame.Deinit();
    ChallengeSelectLineup.Deinit();
    ChallengesMatchMaking.Deinit();

    ComingSoonPanel.SetActive(false);
    OfflinePanel.SetActive(false);
    NoChallengesPanel.SetActive(false);

    // Being offline takes priority over every other state, and nothing else is checked or loaded.
    if (Application.internetReachability == NetworkReachability.NotReachable)
    {
      OfflinePanel.SetActive(true);
      return;
    }

    /// Check if the current matchup's game result is pending, if it is, 
    /// it means the user ended the app while during the processing of the matchup game results
    /// first finish that then display challenges 
    var persistedMatchupResult = Game.userInfo.GetPersistedMatchupGameResult();
    // A result that reached Finished needs no further work, so it falls through to the checks
    // below.
    if (persistedMatchupResult != null && persistedMatchupResult.State != MatchupGameResult.MatchupGameResultState.Finished)
    {
      StartProcessingPersistedMatchupGameResult(persistedMatchupResult);
      return;
    }

    if (!string.IsNullOrEmpty(Game.userInfo.CurrentChallengeId))
    {
      Debug.Log($"CURRENT CHALLENGE ACTIVE, CHALLENGEID: {Game.userInfo.CurrentChallengeId}");
      var currentChallengeId = Game.userInfo.CurrentChallengeId;
      // On success the game panel resumes the active challenge with false as its second argument,
      // unlike the true passed from DidFinishJoining.
      ChallengeNetworkManager
        .Execute<ChallengeDto>("CHALLENGES_FindById", "VAL", currentChallengeId,
          delegate(bool success, string message, ChallengeDto data, IDictionary<string, object> errorDictionary)
          {

            if (!success)
            {
              // if not found, we need to eject the user from the challenge
              if (errorDictionary == null)
                return;

              // The error code arrives boxed as a double. Only a code of exactly 404 ejects the
              // player, and other failures return without setting up any panel.
              var code = (double)errorDictionary["CODE"];
              if (Math.Abs(code - 404.0) <= 0.0)
                EjectFromChallenge(Game.userInfo.CurrentChallengeId);

              return;
            }

            ChallengeGame.Init(data.Challenge, false, ChallengeRewardCalculator, this);
          });

      return;
    }

    // Reached only when online, with no unfinished persisted result and no active challenge; the
    // table gets the last fetched list.
    ChallengesTable.Init(this, ChallengeRewardCalculator, _challenges);
  }

  private void StartProcessingPersistedMatchupGameResult(MatchupGameResult result)
  {
    switch(result.State)
    {
      case MatchupGameResult.MatchupGameResultState.OfflinePersist:
        {
          // The stored game is submitted again. If the returned result is still OfflinePersist it
          // is persisted again; otherwise the coroutine waits for it to leave Started before
          // finishing.
          var clone = Game.FinishChallengeMatchupGame(result.GameInfo);
          if (clone.State != MatchupGameResult.MatchupGameResultState.OfflinePersist)
          {
            var coroutine = ProcessMatchupGameResult(clone);
             _processMatchupResultCoroutine = StartCoroutine(coroutine);
          }
          else
          {
            FinishPersistedMatchupGameResult(clone);
          }
          break;
        }
      case MatchupGameResult.MatchupGameResultState.Errored:
        {
          Debug.LogError($"FinishChallengeMatchupGameOver ERROR: {(!string.IsNullOrEmpty(result.ErrorMessage) ? result.ErrorMessage : "Unknown error occurred")}");
          Debug.LogError("Clearing Persisted MATCHUP GAME RESULT...");
          // An errored result is dropped rather than retried, and the screen is rebuilt without
          // it.
          Game.userInfo.ClearPersistedMatchupGameResult();
          SetupUi();
          break;
        }
      case MatchupGameResult.MatchupGameResultState.Processed:
        {
          // Home and away goals are counted from the shots. For example, three home shots of which
          // two are goals, plus one away goal, report 2 and 1.
          Game.analyticsManager.AM_ChallengeGameEnded(
              Game.userInfo.hiUnlockedMapIdx, Game.userInfo.CurrentChallengeId, 
              0, Game.userInfo.amLineup, 
              result.GameInfo.ShotsOnNet.Count(shot => shot.Team == ShotOnNet.ShootingTeam.Home && shot.IsGoal),
              result.GameInfo.ShotsOnNet.Count(shot => shot.Team == ShotOnNet.ShootingTeam.Away && shot.IsGoal), 
              null, false);
          // Marking the result Finished before persisting lets the SetupUi call below pass the
          // persisted-result check instead of coming back here.
          result.State = MatchupGameResult.MatchupGameResultState.Finished;
          Game.userInfo.PersistMatchupGameResult(result);
          SetupUi();
          break;
        }
      case MatchupGameResult.MatchupGameResultState.Started:
        {
          // A result started in the current game session is left alone, and no panel is set up.
          if (string.Equals(result.GameSessionId.ToString(), Game.GameSession.GameSessionId.ToString()))
            return;

          Debug.LogWarning("CRIMINAL!!!");

          // A game started in an earlier session and never finished is recorded as a loss on a
          // copy of its GameInfo, then finished like an offline result.
          var info = result.GameInfo.Clone();
          info.result = GameInfo.eResult.LOSS;
          result.GameInfo = info;
          var clone = Game.FinishChallengeMatchupGame(result.GameInfo);
          if (clone.State != MatchupGameResult.MatchupGameResultState.OfflinePersist)
          {
            var coroutine = ProcessMatchupGameResult(clone);
            _processMatchupResultCoroutine = StartCoroutine(coroutine);
          }
          else
          {
            FinishPersistedMatchupGameResult(clone);
          }
        }
        break;
      default:
        {
          Debug.LogError("Unknown persisted matchup result state.. purging");
          Game.userInfo.ClearPersistedMatchupGameResult();
          SetupUi();
        }
        break;
    }
  }

  private IEnumerator ProcessMatchupGameResult(MatchupGameResult result)
  {
    // Polls every frame until the State of this result object changes from Started; only code
    // outside this method can change it.
    yield return new WaitUntil(() => result.State != MatchupGameResult.MatchupGameResultState.Started);
    FinishPersistedMatchupGameResult(result);
  }

  private void FinishPersistedMatchupGameResult(MatchupGameResult result)
  {
    switch (result.State)
    {
      case MatchupGameResult.MatchupGameResultState.OfflinePersist:
        Game.userInfo.PersistMatchupGameResult(result);
        SetupUi();
        break;
      // The error is shown, but nothing is persisted here and SetupUi is not called.
      case MatchupGameResult.MatchupGameResultState.Errored:
        Debug.LogError($"FinishChallengeMatchupGameOver ERROR: {result.ErrorMessage ?? "Unknown error occurred"}");
        ErrorOccurred(result.ErrorMessage ?? "Unknown error occurred");
        break;

      case MatchupGameResult.MatchupGameResultState.Processed:
        result.State = MatchupGameResult.MatchupGameResultState.Finished;
        Game.userInfo.PersistMatchupGameResult(result);
        SetupUi();
        break;
      case MatchupGameResult.MatchupGameResultState.Finished:
        SetupUi();
        break;
      default:
        SetupUi();
        break;
    }
  }

  public void DidClickJoin(Challenge challenge)
  {
    // An ineligible player is shown the reason from IneligibleReason, and the join detail closes
    // before any gems are charged.
    if (!challenge.IsEligibleToJoin())
    {
      ErrorOccurred("CHALLENGE_NOT_ELIGIBLE_JOIN".GetStringWithParamsAndDefault($"YOU ARE NOT ELIGIBLE TO JOIN THIS CHALLENGE!\n{challenge.IneligibleReason()}", challenge.IneligibleReason()));
      ChallengeJoinDetail.Deinit();
      return;
    }

    // The entrance cost is chosen by how many times this challenge id already appears in the
    // participation history.
    var participations = Game
      .userInfo
      .ChallengeParticipationHistory
      .Count(x => x == challenge.Id);
    var entranceCosts = challenge.EntranceCriteria != null ? challenge.EntranceCriteria.EntranceCost ?? new List<int>() : new List<int>();
    // With costs [0, 5, 10] the first join is free, the second costs 5 gems, the third 10, and a
    // fourth gives -1. Missing criteria or a missing cost list give an empty list, so even the
    // first join gets -1.
    var cost = participations < entranceCosts.Count
      ? entranceCosts[participations]
      : -1;

    // A cost of 0 skips payment entirely; only a positive cost touches the gem balance.
    if (cost > 0)
    {
      if (Game.userInfo.gems < cost)
      {
        ErrorOccurred("CHALLENGE_NOT_ENOUGH_DIAMONDS".GetString("YOU DO NOT HAVE ENOUGH DIAMONDS TO JOIN THIS CHALLENGE."));
        ChallengeJoinDetail.Deinit();
        return;
      }

      // The gems are deducted, animated on the top strip and saved before participation is
      // recorded.
      Game.userInfo.gems -= cost;
      Game.mainScreen.TopStrip.ChangeCash(CashType.Gems, -cost, 2);
      Game.userInfo.SaveUserInfo();
    }
    else if (cost < 0)
    {
      ErrorOccurred("CHALLENGE_NO_MORE_PLAYS".GetString("YOU ARE UNABLE TO PLAY THIS CHALLENGE."));
      ChallengeJoinDetail.Deinit();
      return;
    }

    // We want to cache the challenge that the user is participating in 
    // so as to prevent disruptions whilst the challenge is going on
    // e.g. they change the game mode through the options to play a quick game
    Game.userInfo.AddChallengeParticipating(challenge);

    ChallengeSelectLineup.Init(challenge, this);

    SetupUi();

    // The analytics call receives the cost actually charged, which is 0 for a free entry.
    Game.analyticsManager.AM_ChallengeJoined(Game.userInfo.hiUnlockedMapIdx, challenge.Id, Game.userInfo.amLineup, 0, cost);
  }

  public void DidFetchChallenges(IEnumerable<Challenge> challenges, string errorMessage)
  {
    // On a cooldown the previous list is kept, and the empty panel appears only when nothing has
    // been fetched before.
    if (!string.IsNullOrEmpty(errorMessage) && string.Equals(errorMessage, "CoolDownError"))
    {
      if (!_challenges.Any())
      {
        NoChallengesPanel.SetActive(true);
      }

      return;
    }

    _challenges = challenges;

    // Materialises the sequence once so that counting and the emptiness check do not enumerate it
    // twice; _challenges itself keeps the original sequence.
    var challengesArray = _challenges as Challenge[] ?? _challenges.ToArray();
    Debug.Log($"DID FEETCH CHALLENGS :: {challengesArray.Length}");
    if (challengesArray.Any())
      return;
    NoChallengesPanel.SetActive(true);
  }

  public void DidClickChallengeCard(Challenge challenge)
  {
    ChallengeJoinDetail.Init(challenge, ChallengeRewardCalculator, this, false);
  }

  public void DidClickChallengeInfo(Challenge challenge)
  {
    ChallengeJoinDetail.Init(challenge, ChallengeRewardCalculator, this, true);
  }

  public void ErrorOccurred(string errorMessage)
  {
    // Depends on a child component handling ChallengeDisplayErrorPanel; with the default options
    // Unity logs an error if none does.
    gameObject.BroadcastMessage("ChallengeDisplayErrorPanel", errorMessage);
  }

  public void DidFinishJoining(Challenge challenge)
  {
    ChallengeGame.Init(challenge, true, ChallengeRewardCalculator, this);
  }

  public void DidFailToJoin(Challenge challenge)
  {
    // Undoes the participation recorded in DidClickJoin, then calls SetupUi after a 1.5 second
    // delay.
    Game.userInfo.ClearChallengeParticipating();

    Invoke(nameof(SetupUi), 1.5f);
  }

  /// <summary>
  /// When user is done with selecting their lineup
  /// </summary>
  /// <param name="challenge"></param>
  /// <param name="lineup"></param>
  public void LineupSelectFinished(Challenge challenge, List<PlayerInfo> lineup)
  {
    ChallengesMatchMaking.Init(challenge, lineup, this);
  }

  public void SelectLineup(Challenge challenge)
  {
    ChallengeSelectLineup.Init(challenge, this);
  }

  public void MatchupRemoved()
  {
    SetupUi();
  }

  /// <summary>
  /// Records home wins, away wins and whether the home side won every game. It then clears the
  /// stored matchup, participation and persisted result before rebuilding the screen.
  /// </summary>
  public void DidDistributeReward(RM_Reward rmReward, Challenge challenge, MatchUp matchUp)
  {
    ChallengeOverScreen.Deinit();

    // The challenge is null when this is called from DistributeEjectedReward, hence the fallback
    // id.
    Game.analyticsManager.AM_ChallengeEnded(Game.userInfo.hiUnlockedMapIdx, challenge != null ? challenge.Id : "No ID Available",
      Game.userInfo.amLineup, matchUp.Games.Count(game => game.WinnerParticipantId == game.HomeParticipantId),
      matchUp.Games.Count(game => game.WinnerParticipantId == game.AwayParticipantId), matchUp.Games.Count(game => game.WinnerParticipantId == game.HomeParticipantId) == matchUp.Games.Count, rmReward);

    Game.userInfo.ClearChallengeMatchup();
    Game.userInfo.ClearChallengeParticipating();
    Game.userInfo.ClearPersistedMatchupGameResult();
    SetupUi();
  }

  private void EjectFromChallenge(string challengeId)
  {
    var currentMatchupId = Game.userInfo.MatchUpId;
    Debug.Log($"CURRENT CHALLENGE ID: {challengeId}");
    // Without a matchup id there is nothing to query, so the local challenge state is cleared and
    // the screen rebuilt.
    if (string.IsNullOrEmpty(currentMatchupId))
    {
      Debug.LogError("(1) No Challenge found AND no matchup found?! Not much to go on here.. Clearing this locally and re-displaying challenges");
      Game.userInfo.ClearChallengeMatchup();
      Game.userInfo.ClearChallengeParticipating();
      SetupUi();
      return;
    }

    QueryMatchup(currentMatchupId, (matchup, status, errorMessage) =>
    {
      if (matchup != null)
      {
        // Wins are counted by the signed-in user's id. Winning every game, for example 3 of 3,
        // shows the award screen before the reward; otherwise the reward is granted directly.
        var numberOfGamesWon = matchup.Games.Count(x => string.Equals(x.WinnerParticipantId, AuthService.UserId));

        // done with the challenge
        if (numberOfGamesWon >= matchup.Games.Count)
        {
          ChallengeAward.Init(matchup, delegate
          {
            DistributeEjectedReward(matchup);
          });
          return;
        }

        // otherwise, just clear
        DistributeEjectedReward(matchup);
      }
      else
      {
        // A 404 means the matchup is gone, so local state is cleared; any other failure only shows
        // an error.
        if (status == 404)
        {
          Debug.LogError("(2) No Challenge found AND no matchup found?! Not much to go on here.. Clearing this locally and re-displaying challenges");
          Game.userInfo.ClearChallengeMatchup();
          Game.userInfo.ClearChallengeParticipating();
          SetupUi();
          return;
        }

        ErrorOccurred(errorMessage ?? "CHALLENGE_UNKNOWN_ERROR_OCCURRED".GetString("AN UNKNOWN ERROR OCCURRED PLEASE TRY AGAIN LATER."));
      }
    });
  }

  private void QueryMatchup(string currentMatchupId, Action<MatchUp, int, string> handler)
  {
    ChallengeNetworkManager.Execute<MatchupDto>("MATCHUP_Query", "VAL", currentMatchupId,
      delegate(bool success, string message, MatchupDto data, IDictionary<string, object> errorDictionary)
      {
        gameObject.SetActive(true);

        if (!success || data.Matchup == null)
        {
          Debug.LogError(message);
          // On a 404 the handler runs twice: first with status 0 and the server message, then with
          // 404 after the stored matchup has been cleared.
          handler(null, 0, message);

          // if not found, we need to eject the user from the challenge
          if (errorDictionary == null)
            return;

          var code = (double)errorDictionary["CODE"];
          // Any code other than exactly 404 stops after the first handler call.
          if (Math.Abs(code - 404.0) > 0.0)
            return;

          Game.userInfo.ClearChallengeMatchup();
          handler(null, 404, "Matchup not found");
          return;
        }

        Debug.Log($"Matchup Id: {data.Matchup.Id}");

        handler(data.Matchup, 200, null);
      });
  }

  /// <summary>
  /// Only the Classic game mode is handled; other types log an error and grant nothing.
  /// </summary>
  public void ChallengeOver(Challenge challenge, MatchUp matchUp)
  {
    switch (challenge.GameMode.Type)
    {
      case Challenges.ModeType.Classic:
        // Wins by the signed-in user are compared with games times rounds. For example, 3 games
        // over 2 rounds need 6 wins for the award screen, and fewer wins go straight to the
        // reward.
        var gameCount = matchUp.Games.Count(x => string.Equals(x.WinnerParticipantId, AuthService.UserId));
        if (gameCount >= challenge.GameMode.NumberOfGames * challenge.GameMode.NumberOfRounds)
        {
          ChallengeAward.Init(matchUp, delegate
          {
            DistributeReward(challenge, matchUp);
          });
          return;
        }

        DistributeReward(challenge, matchUp);
        break;
      default:
        Debug.LogError("Unknown GameMode Type!");
        break;
    }
  }

  private void DistributeEjectedReward(MatchUp matchUp)
  {
    // An ejected player gets only the base reward, computed from the matchup alone without reward
    // parameters.
    var rewardBundle = ChallengeRewardCalculator.GetBaseReward(matchUp);
    var rmReward     = Game.rewardManager.GetRewardOfChallengePrize(
      rewardBundle.LeagueIdOfBaseLocker, 
      rewardBundle.IdOfBaseLocker,
      rewardBundle.QtyOfCoinsWon, 
      rewardBundle.QtyOfGemsWon, 
      rewardBundle.ChallengeRewardCards.AdditionalQtyOfCardsWon, 
      rewardBundle.ChallengeRewardCards.AdditionalQtyOfCardTypesWon, 
      rewardBundle.ChallengeRewardCards.AdditionalQtyOfCardAllocatedPerRarity,
      rewardBundle.ChallengeRewardCards.OwnedCardTypes);

    // DidDistributeReward runs from the chest screen's callback with a null challenge.
    Game.mainScreen._chestOpenScreen.Show(rmReward, false, true, () => DidDistributeReward(rmReward, null, matchUp), UIChestOpenScreen.GachaVisualMode.BagMode);
  }

  private void DistributeReward(Challenge challenge, MatchUp matchUp)
  {
    // Uses the challenge's own reward parameters, unlike the base reward used when ejecting.
    var rewardBundle = ChallengeRewardCalculator.GetChallengeReward(challenge, matchUp, challenge.GameMode.RewardParameters);
    Debug.Log($"QTY CARDS: {rewardBundle.ChallengeRewardCards.AdditionalQtyOfCardsWon}\n QTY TYPES: {rewardBundle.ChallengeRewardCards.AdditionalQtyOfCardTypesWon}\n ");
    var rmReward = Game.rewardManager.GetRewardOfChallengePrize(
      rewardBundle.LeagueIdOfBaseLocker,
      rewardBundle.IdOfBaseLocker,
      rewardBundle.QtyOfCoinsWon,
      rewardBundle.QtyOfGemsWon,
      rewardBundle.ChallengeRewardCards.AdditionalQtyOfCardsWon,
      rewardBundle.ChallengeRewardCards.AdditionalQtyOfCardTypesWon,
      rewardBundle.ChallengeRewardCards.AdditionalQtyOfCardAllocatedPerRarity,
      rewardBundle.ChallengeRewardCards.OwnedCardTypes);

    Game.mainScreen._chestOpenScreen.Show(rmReward, false, true, () => DidDistributeReward(rmReward, challenge, matchUp), UIChestOpenScreen.GachaVisualMode.BagMode);
  }

  private static void TestEasing()
  {
    // n runs from 0 to 9, so progress = n / 9 covers 0 to 1 inclusive; for example, n = 9 gives
    // 1.0.
    for (float n = 0; n < 10; n++)
    {
      var progress = n / 9;
      Debug.LogWarning($"PROGRESS: {progress}");

      var smoothStep = Easing.SmootherStep(progress, 0.1f, 3.5f);
      Debug.Log($"ATTACK SCALE (SimpleSmootherStep): {smoothStep}\n");
    }
  }
}
