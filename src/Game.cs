/*
 * Game is one persistent object that other code reaches through static accessors. The first access
 * to `instance` finds it, and `Awake` keeps it across scene loads and creates the `UserInfo`. It
 * exposes the user's public and private data under the user's data path, and takes that data back
 * through `ResetData`. The restart paths wipe `PlayerPrefs` and the online store, destroy this
 * object and load "Preloader"; `Start` and a return from pause run a restart when a reset flag is
 * set. For challenge matchups, `PlayChallengeMatchupGame` builds a level-capped, difficulty-scaled
 * `GameInfo`, persists a Started result and loads gameplay. `FinishChallengeMatchupGame` then
 * matches that result by game id and reports the winner over the network.
 */
using GameSparks.Api.Responses;
using GameSparks.Core;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Challenges;
using Challenges.Helpers;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class Game : MonoBehaviour, ISyncable
{
    /// <summary>
    /// Returned by `DataPath`; the nested data dictionaries are keyed by the user's own data path,
    /// not by this value.
    /// </summary>
    public const string GAME_DATAPATH = "GAME";
    /// <summary>
    /// Manager references set on the component; most static accessors below return these fields
    /// without a fallback lookup, so an unassigned one comes back null.
    /// </summary>
    public SceneLoader _loader;
    public PlayerDatabase _playerDatabase;
    public ChestManager _chestManager;
    public NetworkManager _networkManager;
    public SyncManager _syncManager;
    public AWSController _AWSController;
    public ConfigController _configController;
    public GameObject _gameCenterManager;
    public MapScheduleManager _mapScheduleManager;
    public RewardManager _rewardManager;
    public NotificationManager _notificationManager;
    public AnalyticsManager _analyticsManager;
    public TimeManager _timeManager;
    public PurchaseService _purchaseService;
    public TutManager _tutManager;
    public StoryManager _storyManager;
    public DeepLinkManager _deepLinkManager;
    public ProfanityFilter _profanityFilter;
    public CredentialManager _credentialManager;
    public StoreInventoryManager _storeInventoryManager;
    public LineupManager _lineupManager;
    public AudioManager _feAudioManager;
    public AdManager _adManager;
    public AppsflyerManager _appsflyerManager;
    public PlayerModelColorSettings _colorSettings;
    public GCManager _gcManager;
    public FBManager _fbManager;
    public GPGManager _gpgManager;
    public PrismicManager _prismicManager;

    /// <summary>
    /// Exposed only through `Tutorial`, which has no lookup fallback.
    /// </summary>
    [SerializeField]
    private TutorialListener _tutorial;
    public AndroidBridge _androidBridge;

    public GameSession _gameSession;

    /// <summary>
    /// Filled lazily by the static screen accessors with `FindObjectOfType`, or set directly
    /// through their setters.
    /// </summary>
    protected MainScreen _mainScreen;
    protected GameOverScreen _gameOverScreen;
    protected UITopStrip _topStrip;
    protected UserInfo _userInfo;

    /// <summary>
    /// Replaced by `PlayChallengeMatchupGame` just before the gameplay scene loads.
    /// </summary>
    [SerializeField]
    protected GameInfo _currentGameInfo;

    [SerializeField]
    private MatchupGameResult _currentMatchupGameResult;

    /// <summary>
    /// Indexed by the integer value of `eGemType` in `GetColorForGem`; the list order must match
    /// the enum order.
    /// </summary>
    public List<Color> _gemColors = new List<Color>();

    public bool _isPlayoffMode;
    public bool _isPlayoffsFinishing;
    /// <summary>
    /// Read and written through the instance properties near the end of the class.
    /// </summary>
    public bool _useTwoZoneGameplayHack = true;
    public bool _disableScoreboard = false;
    public bool _disablePuckMeter = false;
    public bool _useBetterRinkPanel = false;

    public bool UICardScreenGridNeedsRelayout = false;


    protected static Game _instance = null;

    /// <summary>
    /// Finds the scene's Game on first use and again after it is destroyed, since Unity compares
    /// destroyed objects equal to null. With no Game present it returns null, and the static
    /// getters below then throw when they dereference it.
    /// </summary>
    public static Game instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = GameObject.FindObjectOfType<Game>();
            }
            return _instance;
        }
    }

    /// <summary>
    /// The getter searches the scene only while the cached screen is null; the setter does nothing
    /// when no Game exists.
    /// </summary>
    public static MainScreen mainScreen
    {
        get
        {
            if (instance._mainScreen == null)
            {
                instance._mainScreen = GameObject.FindObjectOfType<MainScreen>();
            }
            return instance._mainScreen;
        }
        set
        {
            if (instance != null)
            {
                instance._mainScreen = value;
            }
        }
    }

    public static GameOverScreen gameOverScreen
    {
        get
        {
            if (instance._gameOverScreen == null)
            {
                instance._gameOverScreen = GameObject.FindObjectOfType<GameOverScreen>();
            }
            return instance._gameOverScreen;
        }
        set
        {
            if (instance != null)
            {
                instance._gameOverScreen = value;
            }
        }
    }

    public static UITopStrip TopStrip
    {
        get
        {
            if (instance._topStrip == null)
            {
                instance._topStrip = GameObject.FindObjectOfType<UITopStrip>();
            }
            return instance._topStrip;
        }
    }

    /// <summary>
    /// A session found here supplies the id stamped on new matchup results.
    /// </summary>
    public static GameSession GameSession
    {
        get
        {
            if (instance._gameSession == null) {
                instance._gameSession = GameObject.FindObjectOfType<GameSession>();
            }
            return instance._gameSession;
        }
        set
        {
            if (instance != null)
            {
                instance._gameSession = value;
            }
        }
    }

    /// <summary>
    /// Delegates to the assigned `SceneLoader`, so that loader must be set.
    /// </summary>
    public static void LoadScene(string sceneName)
    {
        instance._loader.LoadScene(sceneName);
    }

    /// <summary>
    /// Null until `Awake` has run, because `Awake` is where the `UserInfo` is created.
    /// </summary>
    public static UserInfo userInfo
    {
        get
        {
            return instance._userInfo;
        }
    }

    public static GameInfo currentGameInfo
    {
        get
        {
            return instance._currentGameInfo;
        }
        set
        {
            instance._currentGameInfo = value;
        }
    }

    public static MatchupGameResult CurrentMatchupGameResult
    {
        get
        {
            return instance._currentMatchupGameResult;
        }

        set
        {
            instance._currentMatchupGameResult = value;
        }
    }

    public static PlayerDatabase playerDB
    {
        get
        {
            return instance._playerDatabase;
        }
    }
    public static ChestManager chestManager
    {
        get
        {
            return instance._chestManager;
        }
    }
    public static NetworkManager networkManager
    {
        get
        {
            return instance._networkManager;
        }
    }
    public static SyncManager syncManager
    {
        get
        {
            return instance._syncManager;
        }
    }
    public static AWSController awsController
    {
        get
        {
            return instance._AWSController;
        }
    }
    public static ConfigController configController
    {
        get
        {
            return instance._configController;
        }
    }

    /// <summary>
    /// Falls back to white for any gem index beyond the configured colours; for example, with 5
    /// colours, index 5 returns white.
    /// </summary>
    public static Color GetColorForGem(eGemType gemType)
    {
        if ((int)gemType < instance._gemColors.Count)
        {
            return instance._gemColors[(int)gemType];
        }
        else
        {
            return Color.white;
        }
    }

    public static MapScheduleManager mapScheduleManager
    {
        get
        {
            return instance._mapScheduleManager;
        }
    }

    public static RewardManager rewardManager
    {
        get
        {
            return instance._rewardManager;
        }
    }

    public static NotificationManager notificationManager
    {
        get
        {
            return instance._notificationManager;
        }
    }

    public static AnalyticsManager analyticsManager
    {
        get
        {
            return instance._analyticsManager;
        }
    }

    public static TimeManager timeManager
    {
        get
        {
            return instance._timeManager;
        }
    }

    public static StoryManager StoryManager
    {
        get
        {
            return instance._storyManager;
        }
    }

    public static PurchaseService purchaseService
    {
        get
        {
            return instance._purchaseService;
        }
    }

    public static TutManager tutManager
    {
        get
        {
            return instance._tutManager;
        }
    }

    public static AudioManager FeAudioManager
    {
        get
        {
            return instance._feAudioManager;
        }
    }

    public static DeepLinkManager deepLinkManager
    {
        get
        {
            return instance._deepLinkManager;
        }
    }

    public static ProfanityFilter profanityFilter
    {
        get
        {
            return instance._profanityFilter;
        }
    }
    
    public static CredentialManager credentialManager
    {
        get
        {
            return instance._credentialManager;
        }
    }

    public static PrismicManager prismicManager
    {
        get
        {
            return instance._prismicManager;
        }
    }

    public static StoreInventoryManager storeInventoryManager
    {
        get
        {
            return instance._storeInventoryManager;
        }
    }

    public static LineupManager lineupManager
    {
        get
        {
            return instance._lineupManager;
        }
    }

    public static AdManager adManager
    {
        get
        {
            return instance._adManager;
        }
    }

    public static AppsflyerManager appsflyerManager
    {
        get
        {
            return instance._appsflyerManager;
        }
    }

    /// <summary>
    /// Keeping the object across scene loads is what lets the static accessors survive scene
    /// changes until a restart destroys it.
    /// </summary>
    public void Awake()
    {
        DontDestroyOnLoad(gameObject);
        _userInfo = new UserInfo();
    }

    /// <summary>
    /// Takes only the entry stored under the user's data path. It is passed on when its runtime
    /// type is exactly `Dictionary&lt;string, object&gt;`; any other type, or a null entry, reaches
    /// `UserInfo.ResetData` as null.
    /// </summary>
    public void ResetData(IDictionary<string, object> publicDataBlock, IDictionary<string, object> privateDataBlock) {
        Dictionary<string, object> publicData = null;
        Dictionary<string, object> privateData = null;
        string dataPath = userInfo.DataPath();
        if (publicDataBlock[dataPath] != null && publicDataBlock[dataPath].GetType() == typeof(Dictionary<string, object>))
        {
            publicData = (Dictionary<string, object>)publicDataBlock[dataPath];
        }
        if (privateDataBlock[dataPath] != null && privateDataBlock[dataPath].GetType() == typeof(Dictionary<string, object>))
        {
            privateData = (Dictionary<string, object>)privateDataBlock[dataPath];
        }
        userInfo.ResetData(publicData, privateData);
    }
    
    /// <summary>
    /// Stored on the instance, so a restart that destroys this object lets the new instance load
    /// again.
    /// </summary>
    bool _isSavedDataLoaded;
    /// <summary>
    /// Reads the player's saved data into UserInfo and the chest manager, once a run.
    /// </summary>
    public void LoadSavedData()
    {
        if (_isSavedDataLoaded)
            return;
        _isSavedDataLoaded = true;
        userInfo.LoadUserInfo();
        userInfo.LoadRoster();
        userInfo.LoadLineup();
        chestManager.Load();
    }

    Dictionary<string, object> _publicData = null;
    /// <summary>
    /// Reuses one dictionary and rewrites the current user's entry on every read. The entry
    /// therefore always reflects `userInfo.PublicData` at read time, while entries under other keys
    /// stay.
    /// </summary>
    public Dictionary<string, object> PublicData
    {
        get
        {
            if (_publicData == null)
            {
                _publicData = new Dictionary<string, object>();
            }
            _publicData[userInfo.DataPath()] = userInfo.PublicData;
            return _publicData;
        }
    }

    Dictionary<string, object> _privateData = null;
    /// <summary>
    /// Same pattern as `PublicData`, holding `userInfo.PrivateData`.
    /// </summary>
    public Dictionary<string, object> PrivateData
    {
        get
        {
            if (_privateData == null)
            {
                _privateData = new Dictionary<string, object>();
            }
            _privateData[userInfo.DataPath()] = userInfo.PrivateData;
            return _privateData;
        }
    }

    public string DataPath()
    {
        return GAME_DATAPATH;
    }

    /// <summary>
    /// Also runs the reset check at launch, so a reset requested before quitting takes effect on
    /// the next start.
    /// </summary>
    public void Start()
    {
        Debug.Log("Game - start");
        PerformGameResetIfRequested();
    }

    /// <summary>
    /// Unity passes false when the app resumes; the reset check runs only then, not when the app is
    /// paused.
    /// </summary>
    void OnApplicationPause(bool isPause) {
        if (!isPause) {
            Debug.Log("Game - re-enter to foreground");
            PerformGameResetIfRequested();
        }
    }

    private void PerformGameResetIfRequested() {
        // Only the value 1 triggers the restart. `RestartGame` then deletes all `PlayerPrefs`,
        // which clears this flag and stops the restart from repeating.
        var isRestartGameAfterResettingAllData = PlayerPrefs.GetInt("RESET_APP_KEY", 0);
        if (isRestartGameAfterResettingAllData == 1) {
            Debug.LogWarning("Game - got request to reset game");
            RestartGame();
        }
    }

    /// <summary>
    /// Clears the stored credentials through the credential manager before `PlayerPrefs` and the
    /// online store are wiped. Unity defers `Destroy` to the end of the frame, so the scene load
    /// that follows still runs from this object.
    /// </summary>
    public void RestartGame() {
        credentialManager.SeUserCredential(string.Empty, string.Empty, null);
        PlayerPrefs.DeleteAll();
        OnlineSystemPersistentStore.Reset();
        GameObject.Destroy(gameObject);
        SceneManager.LoadScene("Preloader");
    }
    
    /// <summary>
    /// Unlike the parameterless overload, this one leaves the credential manager alone and
    /// re-initialises the online store with the given identities after resetting it.
    /// </summary>
    public void RestartGame(string deviceId, string deviceOS, string userId, string displayName, string fbId, string gcId, string gpId) {
        PlayerPrefs.DeleteAll();
        OnlineSystemPersistentStore.Reset();
        OnlineSystemPersistentStore.Init(deviceId, deviceOS, userId, displayName, fbId, gcId, gpId);
        GameObject.Destroy(gameObject);
        SceneManager.LoadScene("Preloader");
    }

    /// <summary>
    /// Restarts from "Preloader" but keeps `PlayerPrefs` and the online store intact.
    /// </summary>
    public void ReloadGame()
    {
        GameObject.Destroy(gameObject);
        SceneManager.LoadScene("Preloader");
    }

    // Preferences have changed call to managers that need to know
    public void SettingsDidChange(SettingsMenu.SettingsChangeEvent changeEvent)
    {
		// Only the audio manager is told about settings changes here.
		FeAudioManager.SettingsDidChange(changeEvent);
    }

    /// <summary>
    /// Returns null when no result was persisted or when its game id differs from
    /// `gameInfo.MatchupGameId`. Otherwise it returns the persisted result, which the network
    /// callbacks may still update after this method returns.
    /// </summary>
    public static MatchupGameResult FinishChallengeMatchupGame(GameInfo gameInfo) {
        Debug.Log("FINISHNG MATCHUP GAME RESULT!!");
        Debug.Log($"GAME INFO RESULTTT IS WIN:: {gameInfo.result}");
        Debug.Log($"Shot COUNT: {gameInfo.ShotsOnNet.Count}");

        var matchupGameResult = userInfo.GetPersistedMatchupGameResult();
        
        if (matchupGameResult == null)
        {
            Debug.LogError("Matchup game result is null!");
            return null;
        }
        
        if (!String.Equals(matchupGameResult.GameId, gameInfo.MatchupGameId))
        {
            Debug.LogError("Game id mismatch");
            return null;
        }
        
        matchupGameResult.GameInfo = gameInfo;

        // Only carrier data or a local network count as online. Otherwise the result is marked
        // `OfflinePersist` and returned without any server call.
        var hasInternetReachability = Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork ||
                                      Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork;
        if (!hasInternetReachability)
        {
            matchupGameResult.State = MatchupGameResult.MatchupGameResultState.OfflinePersist;
            return matchupGameResult;
        }
        var currentUserId = AuthService.UserId;
        // Any result other than WIN makes the opponent the winner.
        var winnerId = gameInfo.result == GameInfo.eResult.WIN
            ? currentUserId
            : gameInfo.OpponentId;
        
        // Asynchronous: callers must watch `State`, since on return it still holds the persisted
        // value until a callback sets Errored or Processed.
        ChallengeNetworkManager.SetWinner(gameInfo.MatchupId, gameInfo.MatchupGameId, winnerId, gameInfo.ShotsOnNet, (success, message) => {
            if (!success)
            {
                Debug.LogError("Setting Winner HAS FAILED!!");
                matchupGameResult.ErrorMessage = !string.IsNullOrEmpty(message) ? message : "Setting winner for this match up game has failed";
                matchupGameResult.State = MatchupGameResult.MatchupGameResultState.Errored;
            }
            else if (winnerId != currentUserId)
            {
                // A loss clears any bonus reward and needs no challenge lookup.
                matchupGameResult.BonusReward = null;
                matchupGameResult.State = MatchupGameResult.MatchupGameResultState.Processed;
            }
            else
            {
                // Fetches the current challenge so the win can be matched to a reward.
                ChallengeNetworkManager.Execute<ChallengeDto>("CHALLENGES_FindById", "VAL", userInfo.CurrentChallengeId, (findChallengeSuccess, errorMessage, data, dictionary) => {
                    if (!findChallengeSuccess)
                    {
                        matchupGameResult.ErrorMessage = errorMessage;
                        matchupGameResult.State = MatchupGameResult.MatchupGameResultState.Errored;
                        return;
                    }
                    // `MatchupGameIndex` counts from zero and `ReleaseAtGameWin` from one; for
                    // example, a win at index 2 releases the reward with `ReleaseAtGameWin` 3.
                    // With no match, the existing `BonusReward` is kept.
                    var reward = data.Challenge.GameMode.Rewards.FirstOrDefault(x => x.ReleaseAtGameWin == gameInfo.MatchupGameIndex + 1);
                    if (reward != null)
                    {
                        matchupGameResult.BonusReward = reward;
                    }
                    matchupGameResult.State = MatchupGameResult.MatchupGameResultState.Processed;
                });
            }
        });

        return matchupGameResult;
    }

    public static void PlayChallengeMatchupGame(Challenge challenge, MatchUp matchup, MatchUpGame game)
    {
        
        // The home side is the signed-in user's participant and the away side is the game's away
        // participant; if either is missing, nothing is set up.
        var homeParticipant = matchup.Participants.ChallengeParticipants.FirstOrDefault(x => x.UserId == AuthService.UserId);
        var awayParticipant = matchup.Participants.ChallengeParticipants.FirstOrDefault(x => x.UserId == game.AwayParticipantId);

        if (homeParticipant == null || awayParticipant == null)
        {
            Debug.LogError("Participants not found!");
            return;
        }
        
        var levelCap = challenge.GameMode.ChallengeDifficulty.LevelCap;
        LevelLookup levelLookup = new LevelLookup();
        LevelLookup.Level level = levelLookup.GetLevelLookUp(levelCap);
        
        // Converts the home lineup into clones of the user's roster entries. A lineup id absent
        // from the roster yields a null entry in the list, because `ConvertAll` keeps one output
        // per input.
        var yourTeam = homeParticipant.Lineup.ConvertAll((x) =>
        {
            var player = userInfo.roster.FirstOrDefault(y => y._idx == x.PlayerId);
            
            if (player == null)
            {
                Debug.LogError($"Player with ID {x.PlayerId} not found!");
                return null;
            }
            var levelCapForPlayer = level.GetLevelForRarity(player._cardRarity);
            if (x.Level > levelCapForPlayer)
            {
                Debug.Log($"LEVEL CAP REQUIRED FOR HOME TEAM PLAYER: {player._firstName} {player._lastName}");
            }
            player = player.Clone();
            // Clamps the level to the rarity cap, or to 0 when the cap is not positive. For
            // example, cap 10 and level 12 give 10, level 7 stays 7, and cap 0 gives 0.
            player._level = x.Level <= levelCapForPlayer ? x.Level : levelCapForPlayer > 0 ? levelCapForPlayer : 0 ;
            player.currentPosType = x.Position;
            return player;
        });


        // Fraction of the challenge's games already played, using float division. For example,
        // index 3 in a mode of 5 games by 2 rounds gives 0.3.
        var totalGamesSoFar = (float)game.Index / (challenge.GameMode.NumberOfGames * challenge.GameMode.NumberOfRounds);
        // Each difficulty value is eased by `Easing.SmootherStep` between the mode's min and max
        // using that fraction; the cooldown is floored to an int.
        var attackCoolDown = Mathf.FloorToInt(Easing.SmootherStep(totalGamesSoFar,
                                                                  challenge.GameMode.ChallengeDifficulty.MinAttackCoolDown,
                                                                  challenge.GameMode.ChallengeDifficulty.MaxAttackCoolDown));
        var attackScale = Easing.SmootherStep(totalGamesSoFar,
                                              challenge.GameMode.ChallengeDifficulty.MinAttackScale,
                                              challenge.GameMode.ChallengeDifficulty.MaxAttackScale);
        var defenseScale = Easing.SmootherStep(totalGamesSoFar,
                                               challenge.GameMode.ChallengeDifficulty.MinDefenseScale,
                                               challenge.GameMode.ChallengeDifficulty.MaxDefenseScale);
        var healthScale = Easing.SmootherStep(totalGamesSoFar,
                                              challenge.GameMode.ChallengeDifficulty.MinHealthScale,
                                              challenge.GameMode.ChallengeDifficulty.MaxHealthScale);

        Debug.Log($"(CURRENT)::: \nATTACK COOLDOWN: {attackCoolDown}\nATTACK SCALE: {attackScale}\nDEFENSE SCALE: {defenseScale}\nHEALTH SCALE: {healthScale}");
        Debug.Log($"MIN ATTACK COOLDOWN: {challenge.GameMode.ChallengeDifficulty.MinAttackCoolDown} | " 
                  + $"MAX ATTACK COOLDOWN: {challenge.GameMode.ChallengeDifficulty.MaxAttackCoolDown}\n"
                  + $"MIN ATTACK SCALE: {challenge.GameMode.ChallengeDifficulty.MinAttackScale} | " 
                  + $"MAX ATTACK SCALE: {challenge.GameMode.ChallengeDifficulty.MaxAttackScale}\n"
                  + $"MIN DEFENSE SCALE: {challenge.GameMode.ChallengeDifficulty.MinDefenseScale} | " 
                  + $"MAX DEFENSE SCALE: {challenge.GameMode.ChallengeDifficulty.MaxDefenseScale}\n"
                  + $"MIN HEALTH SCALE: {challenge.GameMode.ChallengeDifficulty.MinHealthScale} | " 
                  + $"MAX HEALTH SCALE: {challenge.GameMode.ChallengeDifficulty.MaxHealthScale}"
                 );

        // The away team is built from the player database rather than the user's roster. Each
        // `RosterInfo` carries the same level clamp plus the scaled cooldown and multipliers
        // computed above.
        var oppTeam = awayParticipant.Lineup.ConvertAll((x) =>
        {
            var player = playerDB.GetPlayerByIdx(x.PlayerId).Clone();
            var levelCapForPlayer = level.GetLevelForRarity(player._cardRarity, false);
            RosterInfo rosterInfo = new RosterInfo()
            {
                idx = x.PlayerId
                , level = x.Level <= levelCapForPlayer ? x.Level : levelCapForPlayer > 0 ? levelCapForPlayer : 0 
                , pos = x.Position
                , attackCooldown = attackCoolDown
                , attackScale = attackScale
                , defenseScale = defenseScale
                , healthScale = healthScale
            };
            if (x.Level > levelCapForPlayer - 1)
            {
                Debug.Log($"LEVEL CAP REQUIRED FOR AWAY TEAM PLAYER ID: {rosterInfo.idx}");
            }
            return rosterInfo;
        });

        // Position of the game within the matchup's list; this index, not `game.Index`, is what
        // `FinishChallengeMatchupGame` uses to pick the reward.
        var matchupGameIndex = matchup.Games.IndexOf(game);

        // An out-of-range logo id is replaced by one remembered per opponent, so the same opponent
        // keeps the same logo in later games. New picks use `Random.Range` with an exclusive max,
        // so 8 logos give 0 to 6.
        if (awayParticipant.LogoId >= colorSettings._userLogos.Count || awayParticipant.LogoId < 0)
        {
            var matchedLogoId = userInfo.GetMatchUpOpponentLogoId(awayParticipant.UserId);
            if (matchedLogoId == null)
            {
                matchedLogoId = UnityEngine.Random.Range(0, colorSettings._userLogos.Count - 1);
                userInfo.AddMatchUpOpponentLogoId(awayParticipant.UserId, matchedLogoId.Value);
            }
            awayParticipant.LogoId = matchedLogoId.Value;
        }

        // Same remembered-per-opponent substitution for jersey colours.
        if (awayParticipant.JerseyId >= colorSettings._userColorInfo.Count || awayParticipant.JerseyId < 0)
        {
            var matchedColourId = userInfo.GetMatchUpOpponentColourId(awayParticipant.UserId);

            if (matchedColourId == null)
            {
                matchedColourId =  UnityEngine.Random.Range(0, colorSettings._userColorInfo.Count - 1);
                userInfo.AddMatchUpOpponentColourId(awayParticipant.UserId, matchedColourId.Value);
            }
            awayParticipant.JerseyId = matchedColourId.Value;
        }

        // The opponent is set up as a CPU side with the user's display name and the difficulty's
        // board cooldown range.
        GameInfo gameInfo = new GameInfo()
        {
            MatchupId = matchup.Id
            , ChallengeId = userInfo.CurrentChallengeId
            , MatchupGameId = game.Id
            , MatchupGameIndex = matchupGameIndex
            , OpponentId = awayParticipant.UserId
            , _isTutorialGame = false
            , _oppCity = "User"
            , _oppName = game.AwayParticipantDisplayName
            , _cpuRoster = oppTeam
            , UserRoster = yourTeam
            , _cpuBoardAttackCooldownMax = challenge.GameMode.ChallengeDifficulty.MaxCpuBoardAttackCoolDown
            , _cpuBoardAttackCooldownMin = challenge.GameMode.ChallengeDifficulty.MinCpuBoardAttackCoolDown
            , _id = -1
            , _randomCooldownDelta = challenge.GameMode.ChallengeDifficulty.RandomCooldownDelta
            , _iconName = string.Empty
            , _teamLogoIdx = awayParticipant.LogoId
            , _teamJerseyIdx = awayParticipant.JerseyId
        };
        // Set before the scene load so the gameplay scene can read it.
        currentGameInfo = gameInfo;
        
        FeAudioManager.FadeOutMusic();
        // Stamped with the current session id and `game.Id`. `FinishChallengeMatchupGame` later
        // compares that id with `gameInfo.MatchupGameId`, which holds the same value.
        MatchupGameResult newMatchupGameResult = new MatchupGameResult() {
            State = MatchupGameResult.MatchupGameResultState.Started,
            GameInfo = gameInfo.Clone(),
            GameSessionId = GameSession.GameSessionId,
            GameId = game.Id
        };
        // Persisting before the scene loads lets `FinishChallengeMatchupGame` recover this result.
        userInfo.PersistMatchupGameResult(newMatchupGameResult);
        CurrentMatchupGameResult = newMatchupGameResult;
        // The scene name comes from the main screen, so a `MainScreen` must be present or
        // findable.
        Game.LoadScene(mainScreen._gameplaySceneName);
    }

    /// <summary>
    /// This and the platform accessors below search the scene when their field is empty; the
    /// setters do nothing when no Game exists.
    /// </summary>
    public static GCManager gcManager
    {
        get
        {
            if (instance._gcManager == null)
            {
                instance._gcManager = GameObject.FindObjectOfType<GCManager>();
            }
            return instance._gcManager;
        }
        set
        {
            if (instance != null)
            {
                instance._gcManager = value;
            }
        }
    }

    public static GPGManager gpgManager {
        get
        {
			if (instance._gpgManager == null)
            {
                instance._gpgManager = GameObject.FindObjectOfType<GPGManager>();
            }
            return instance._gpgManager;
        }
        set
        {
            if (instance != null)
            {
                instance._gpgManager = value;
            }
        }
    }

    public static FBManager fbManager
    {
        get
        {
            if (instance._fbManager == null)
            {
                instance._fbManager = GameObject.FindObjectOfType<FBManager>();
            }
            return instance._fbManager;
        }
        set
        {
            if (instance != null)
            {
                instance._fbManager = value;
            }
        }
    }

    public static AndroidBridge androidBridge
    {
        get
        {
            if (instance._androidBridge == null)
            {
                instance._androidBridge = FindObjectOfType<AndroidBridge>();
            }
            return instance._androidBridge;
        }
        set
        {
            if (instance != null)
            {
                instance._androidBridge = value;
            }
        }
    }



    public static PlayerModelColorSettings colorSettings
    {
        get
        {
            if (instance._colorSettings == null)
            {
                instance._colorSettings = GameObject.FindObjectOfType<PlayerModelColorSettings>();
            }
            return instance._colorSettings;
        }
        set
        {
            if (instance != null)
            {
                instance._colorSettings = value;
            }
        }
    }

    public static TutorialListener Tutorial
    {
        get
        {
            return instance._tutorial;
        }
    }


    /// <summary>
    /// Instance properties mirroring the public flags above.
    /// </summary>
    public bool useTwoZoneGameplayHack
    {
        get
        {
            return _useTwoZoneGameplayHack;
        }
        set
        {
            _useTwoZoneGameplayHack = value;
        }
    }

    public bool disableScoreboard
    {
        get
        {
            return _disableScoreboard;
        }
        set
        {
            _disableScoreboard = value;
        }
    }

    public bool disablePuckMeter
    {
        get
        {
            return _disablePuckMeter;
        }

        set
        {
            _disablePuckMeter = value;
        }
    }

    public bool useBetterRinkPanel
    {
        get
        {
            return _useBetterRinkPanel;
        }

        set
        {
            _useBetterRinkPanel = value;
        }
    }

    /// <summary>
    /// Any nonzero `soundsOff` value counts as off; the same applies to `musicOff` below.
    /// </summary>
    public bool IsSoundEnabled
    {
        get { return userInfo.soundsOff == 0; }
    }

    public bool IsMusicEnabled
    {
        get { return userInfo.musicOff == 0; }
    }
}
