/*
 * Central hub of tutorial events: other code calls the Handle methods, which check PlayerPrefs
 * flags and game state and raise an event only when it has a subscriber. The subscribers start
 * stories through tutController. Most flags are once-only, since CheckPlayerPrefs can read a key
 * and mark it set in the same call. HandleLeagueStart builds a combined story from a fixed
 * end-of-league story plus league-specific ones fetched by field name. ClearListeners and
 * ClearMinigameTutListeners drop subscribers so setup code can register them again.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class TutorialListener : MonoBehaviour {
  [Header("Prefabs")]
  public GameObject tutManagerPrefab;
  public GameObject tutControllerPrefab;
  public TutController tutController;

  #region Menu Delegates

  public delegate void NewUser();
  public event NewUser OnNewUser;

  public delegate void FirstTimeCardSwap();
  public event FirstTimeCardSwap OnFirstTimeCardSwap;

  public delegate void FirstTimeCardUpgrade();
  public event FirstTimeCardUpgrade OnFirstTimeCardUpgrade;

  public delegate void FirstTimeCardBack();
  public event FirstTimeCardBack OnFirstTimeCardBack;

  public delegate void FirstTimeLeaderboard();
  public event FirstTimeLeaderboard OnFirstTimeLeaderBoard;

  public delegate void FirstTimeStore();
  public event FirstTimeLeaderboard OnFirstTimeStore;

  public delegate void GameHelp();
  public event GameHelp OnGameHelp;


  public bool AreMainListenersSet { get; set; }

  #endregion

  #region Game Delegates

  public delegate void GameStarting();
  public event GameStarting OnGameStarting;


  public delegate void FirstGameboardAutoMatch();
  public event FirstGameboardAutoMatch OnFirstGameboardAutoMatch;

  public delegate void FirstGameboardMatch();
  public event FirstGameboardMatch OnFirstGameboardMatch;

  public delegate void StartShootingGame();
  public event StartShootingGame OnStartShootingGame;

  public delegate void StartGoalieGame();
  public event StartGoalieGame OnStartGoalieGame;

  public delegate void StartPassingGame();
  public event StartPassingGame OnStartPassingGame;

  public bool AreGameListenersSet { get; set; }

  #endregion

  #region Event Handling

  public void HandleNewUser() {
    if (OnNewUser != null) {
      OnNewUser();
    }
  }
  public void HandleLeagueStart(int currentLeague, bool didFinishFinalLeague, bool didWin, bool didLevelUp) {
    
    // With hiUnlockedMapIdx 2 the keys are LEAGUE_2_WELCOME and LEAGUE_2_FLAVOUR. Finishing the
    // final league plays one story; otherwise a result story is followed by the welcome and
    // flavour stories where they exist, except a repeated league, which adds flavour only.
    string welcomeKey = "LEAGUE_" + Game.userInfo.hiUnlockedMapIdx + "_WELCOME";
    string flavourKey = "LEAGUE_" + Game.userInfo.hiUnlockedMapIdx + "_FLAVOUR";
    var stories = Game.tutManager.stories;

    if (didFinishFinalLeague) {
      tutController.StartStory(Game.mainScreen._tutManager.stories.FINAL_LEAGUE_FINISH, "FINAL_LEAGUE_FINISH", null);
    } else if (didWin && didLevelUp) {
      List<List<Story>> stories2 = new List<List<Story>>();

      stories2.Add(Game.mainScreen._tutManager.stories.PO_END_WIN);

      // DoesStoryExist guards the reflection lookup, since GetField returns null for a name
      // Stories does not declare.
      if (Game.tutManager.DoesStoryExist(welcomeKey)) {
        // Dynamic Access
        stories2.Add((List<Story>)stories.GetType().GetField(welcomeKey).GetValue(stories));
      }

      if (Game.tutManager.DoesStoryExist(flavourKey)) {
        // Dynamic Access
        stories2.Add((List<Story>)stories.GetType().GetField(flavourKey).GetValue(stories));
      }

      tutController.StartCombinedStory(stories2, "did_win_did_levelup");
    } else if (didLevelUp) {
      List<List<Story>> stories2 = new List<List<Story>>();

      stories2.Add(Game.mainScreen._tutManager.stories.PO_END_ADVANCE);

      if (Game.tutManager.DoesStoryExist(welcomeKey)) {
        stories2.Add((List<Story>)stories.GetType().GetField(welcomeKey).GetValue(stories));
      }

      if (Game.tutManager.DoesStoryExist(flavourKey)) {
        // Dynamic Access
        stories2.Add((List<Story>)stories.GetType().GetField(flavourKey).GetValue(stories));
      }

      tutController.StartCombinedStory(stories2, "did_levelup");

    } else {
      List<List<Story>> stories2 = new List<List<Story>>();

      stories2.Add(Game.mainScreen._tutManager.stories.PO_END_REPEAT);

      if (Game.tutManager.DoesStoryExist(flavourKey)) {
        stories2.Add((List<Story>)stories.GetType().GetField(flavourKey).GetValue(stories));
      }

      tutController.StartCombinedStory(stories2, "did_repeat");
    }
  }

  public void LaunchUnseenCardScreenTuts() {
    // Swap takes priority over upgrade, and at most one of them starts per call.
    if (HandleFirstTimeCardSwap()) return;
    if (HandleFirstTimeCardUpgrade()) return;
  }

  public bool HandleFirstTimeCardSwap(bool isRefresher = false) {
    // The swap flag is read but not set here, so the event fires on every call until
    // FIRST_TIME_CARD_SWAP is set elsewhere.
    if (OnFirstTimeCardSwap != null && 
        !CheckPlayerPrefs("FIRST_TIME_CARD_SWAP") && 
        Game.userInfo.isSubstitutePlayerAvailable()) {
      OnFirstTimeCardSwap();
      return true;
    }
    
    return false;
  }

  public bool HandleFirstTimeCardUpgrade(bool isRefresher = false) {
    if (OnFirstTimeCardUpgrade != null && 
        !CheckPlayerPrefs("FIRST_TIME_CARD_UPGRADE") && 
        Game.userInfo.IsUpgradeAvailable() != -1) {
      OnFirstTimeCardUpgrade();
      return true;
    }
    
    return false;
  }

  public bool HandleFirstTimeCardBack(bool isRefresher = false) {
    if (OnFirstTimeCardBack != null &&
        CheckPlayerPrefs("FIRST_TIME_CARD_SWAP") &&
        CheckPlayerPrefs("FIRST_TIME_CARD_UPGRADE") &&
        !CheckPlayerPrefs("FIRST_TIME_CARD_BACK", true)) {
      OnFirstTimeCardBack();
      return true;
    }
    
    return false;
  }

  public void HandleFirstTimeLeaderboard(bool isRefresher = false) {
    if (OnFirstTimeLeaderBoard != null) {
      OnFirstTimeLeaderBoard();
    }
  }



  /// <summary>
  /// Returns true when the key is nonzero. With setPrefTrue an unset key is set to 1 while false is
  /// still returned, which gives a check-and-mark for once-only events; the write is not saved
  /// here.
  /// </summary>
  public bool CheckPlayerPrefs(string key, bool setPrefTrue = false) {
    if (PlayerPrefs.GetInt(key, 0) == 0) {
      if (setPrefTrue) {
        PlayerPrefs.SetInt(key, 1);
      }

      return false;
    }

    return true;
  }

  /// <summary>
  /// Every key is checked without stopping early, so setAllPrefsTrue marks all of them. With A=1
  /// and B=0, inclusive returns true because some key is unset, and exclusive returns false because
  /// not all are unset.
  /// </summary>
  public bool CheckPlayerPrefs(bool inclusive = true, bool setAllPrefsTrue = false, params string[] keys) {
    var checkedValues = new List<bool>();

    foreach (var key in keys) {
      checkedValues.Add(CheckPlayerPrefs(key, setAllPrefsTrue));
    }

    var condition = inclusive
                  ? checkedValues.Contains(false)
                  : !checkedValues.Contains(true);
    return condition;
  }

  /// <summary>
  /// OnNewUser, OnGameStarting and the minigame events stay subscribed.
  /// </summary>
  public void ClearListeners() {
    OnFirstTimeCardSwap      = null;
    OnFirstTimeCardUpgrade   = null;
    OnFirstTimeCardBack      = null;
    OnFirstTimeLeaderBoard  = null;
    OnFirstTimeStore         = null;
    OnGameHelp               = null;
    OnFirstGameboardAutoMatch= null;
    OnFirstGameboardMatch    = null;
  }

  public void ClearMinigameTutListeners() {
    OnStartShootingGame      = null;
    OnStartGoalieGame        = null;
    OnStartPassingGame       = null;
  }

  #endregion

  #region Game Handling
  public void HandleGameStart() {
    // Passing true marks FIRST_TIME_GAMEPLAY in the same check, so the event fires at most once.
    if (OnGameStarting != null && !CheckPlayerPrefs("FIRST_TIME_GAMEPLAY", true)) {
      OnGameStarting();
    }
  }

  public void HandleFirstAutoMatch(bool isRefresher = false) {
    if (OnFirstGameboardAutoMatch != null && !CheckPlayerPrefs("FIRST_TIME_MATCH_THREE_HINT", true)) {
      OnFirstGameboardAutoMatch();
    }
  }

  public void ClearAutoMatchTutorialListener() {
    OnFirstGameboardAutoMatch = null;
  }
  
  public void HandleFirstShot(bool didScore) {
    // The flag is set only on the else path: a miss while the flag is unset raises the event again
    // each time, and any scored shot marks it done.
    if (OnStartShootingGame != null && !CheckPlayerPrefs("FIRST_TIME_REPEAT_SHOT") && !didScore) {
      OnStartShootingGame();
    } else {
      PlayerPrefs.SetInt("FIRST_TIME_REPEAT_SHOT", 1);
    }
  }

  public void HandleFirstGoalie(bool shotAndMissed) {
    // Same pattern as HandleFirstShot, and the CPU goal count is reset whenever the goalie
    // tutorial starts.
    if (OnStartGoalieGame != null && !CheckPlayerPrefs("FIRST_TIME_GOALIE") && !shotAndMissed) {
      OnStartGoalieGame();
      Hockey.game.ResetCpuGoals();
    } else {
      PlayerPrefs.SetInt("FIRST_TIME_GOALIE", 1);
    }
  }

  public void HandleFirstPassing() {
    // There is no in-game condition here; with a subscriber and the flag unset the event fires on
    // every call.
    if (OnStartPassingGame != null && !CheckPlayerPrefs("FIRST_TIME_REPEAT_PASSING_OUTRO")) {
      OnStartPassingGame();
    } else {
      PlayerPrefs.SetInt("FIRST_TIME_REPEAT_PASSING_OUTRO", 1);
    }
  }

  public void HandleMiniGameBookends(string miniGameType, bool isIntro = false) {
    // DEFENDING maps to the goalie stories, and an unknown type does nothing.
    switch (miniGameType) {
      case "SHOOTING":
        if (isIntro) tutController.StartStory(Game.tutManager.stories.FIRST_TIME_REPEAT_SHOT_INTRO, "FIRST_TIME_REPEAT_SHOT_INTRO");
        else tutController.StartStory(Game.tutManager.stories.FIRST_TIME_REPEAT_SHOT_OUTRO, "FIRST_TIME_REPEAT_SHOT_OUTRO");
        break;
      case "PASSING":
        if (isIntro) tutController.StartStory(Game.tutManager.stories.FIRST_TIME_REPEAT_PASSING_INTRO, "FIRST_TIME_REPEAT_PASSING_INTRO");
        else tutController.StartStory(Game.tutManager.stories.FIRST_TIME_REPEAT_PASSING_OUTRO, "FIRST_TIME_REPEAT_PASSING_OUTRO");
        break;
      case "DEFENDING":
        if (isIntro) tutController.StartStory(Game.tutManager.stories.FIRST_TIME_REPEAT_GOALIE_INTRO, "FIRST_TIME_REPEAT_GOALIE_INTRO");
        else tutController.StartStory(Game.tutManager.stories.FIRST_TIME_REPEAT_GOALIE_OUTRO, "FIRST_TIME_REPEAT_GOALIE_OUTRO");
        break;
      default:
        break;
    }
  }

    public bool HasHandledFirstSwap()
    {
        // Counts as done when the swap flag is set or the tutorial league is complete.
        bool swap = CheckPlayerPrefs("FIRST_TIME_CARD_SWAP") || Game.userInfo.DidCompleteTutorialLeague();
        return swap;
    }
  #endregion
}
