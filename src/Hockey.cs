/*
 * Runs the hockey layer over a match-3 board: it seeds CPU and user player cards from game info,
 * tracks which battle zone the puck sits in, and turns each move into damage traded between cards.
 * After a move, OnMoveEnd_Internal waits for effects to settle, lets user cards hit the targeted
 * CPU card, then advances the puck when CPU cards are cleared or lets CPU cards strike the user
 * health card, retreating when it empties. Passing the last zone opens a shooting minigame;
 * dropping below zone -1 opens the goalie minigame. A shared ScoreInfo carries clock, period and
 * goals, which TestGameOver reads to end periods and the game.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using System;
using System.Linq;
using Random = UnityEngine.Random;

public class Hockey : Metagame
{
    /// <summary>
    /// Raised during tutorial games with a descriptor; OnMoveEnd_Internal then yields every frame
    /// until a subscriber sets the descriptor's Completed flag, so a subscriber that never
    /// completes it stalls the move.
    /// </summary>
    public delegate void StopGamePlayForTutorialEvent(TutorialManager.TutorialEventDescriptor tutorialEventDescriptor);

    public delegate void DidStartShootingGame();

    public delegate void DidStartGoalieGame();

    /// <summary>
    /// Subscribers return whether they showed the FTUE step; only on true does the move coroutine
    /// wait until the descriptor's IsFinished becomes true.
    /// </summary>
    public delegate bool FtueEventTrigger(FTUE.FtueEventDescriptor ftueEvent);

    public event DidStartShootingGame DidStartShootingGameListeners;

    public event DidStartGoalieGame DidStartGoalieGameListeners;

    public event StopGamePlayForTutorialEvent StopGamePlayForTutorialEventListeners;

    public event FtueEventTrigger FtueEventTriggerListeners;

    /// <summary>
    /// Zones ordered from the faceoff outward. GetBattleZone reads them by absolute index, so a
    /// negative zone index reuses the same entry on the user's half, and GetPuckPosForBattleZone
    /// flips the sign of its zPos.
    /// </summary>
    public List<BattleZone> _battleZones = new List<BattleZone>();

    public List<PlayerCard> _userPlayerCards = new List<PlayerCard>();

    public List<PlayerCard> _cpuPlayerCards = new List<PlayerCard>();

    public Image _enemyCardPointer;

    public Scoreboard _scoreboard;

    public ObjectivesController _objectivesController;

    public Transform _cpuModelsParent;

    public GameObject _puckObj;

    public Transform _cpuPlayersParent;

    public RectTransform _cpuCardParent;

    public RinkMeter _rinkMeter;

    public RectTransform _rinkViewTransform;

    public RawImage _rinkViewRawImage;

    public Camera _rinkViewCam;

    public UIMessage _uiMessage;

    public EffectPopUp _effectPopup;

    public EffectPopUp _effectPopupFullScreen;

    public GameOverScreen _gameOverScreen;

    public GoalLights _goalLights;

    public StadiumColorsSetter _stadiumColorSetter;

    public ShootingGame _shootingGame;

    public GoalieGame _goalieGame;

    public PassingGame _passingGame;

    /// <summary>
    /// Shared health pool for the whole user side; CPU cards attack it, and when it reaches zero
    /// during a counted turn with zone progress the puck retreats one zone.
    /// </summary>
    public PlayerCard _userHealthCard;

    /// <summary>
    /// Puck meter card, charged through OnGemArrived with Puck gems; when its powerupCoolDown
    /// reaches zero an FTUE hint for a full action meter can fire.
    /// </summary>
    public PlayerCard _puckCooldownCard;

    public LayerMask _iceLayer;

    public LayerMask _goalLayer;

    public LayerMask _goalieLayer;

    public LayerMask _endShotLayer;

    public GameObject _metaGameActors;

    public GameObject _puckModel;

    public List<PlayerModelCustomizer> _goalieModelCustomizers_Cpu;

    public PlayerModelCustomizer _goalieModelCustomizer_User;

    public GameObject _hockeyHighlighter;

    /// <summary>
    /// Seconds the puck takes to slide between zones in DoPuckMoveToPos, measured in unscaled time.
    /// </summary>
    public float _puckMoveTime = 0.5f;

    public float _healthPctPerHeart = 0.067f;

    /// <summary>
    /// Multiplies each unblocked user card's defense when a zone is won: two unblocked cards with
    /// defense 100 and 80 give (100 + 80) * 0.15 = 27 health.
    /// </summary>
    public float _healthPctAddPerWin = 0.15f;

    /// <summary>
    /// Passed to AddHealthPct on every active CPU card when the user is pushed back from zone 0 to
    /// zone -1.
    /// </summary>
    public float _healthPctAddPerWin_Cpu = 1f;

    public int _penaltyDuration = 8;

    /// <summary>
    /// Range for injuryDuration; with 6 to 8 the random float rounds to 6, 7 or 8.
    /// </summary>
    public Vector2 _injuryDurationRange = new Vector2(6f, 8f);

    public List<AudioClip> _crowdAmbienceAudio = new List<AudioClip>();

    public bool _useNewCpuBlockerGems = true;

    /// <summary>
    /// Turns a CPU double attack lasts once ChargeAttackDoubleCooldown starts it; each counted turn
    /// without a zone win removes one.
    /// </summary>
    public int _cpuAttackDoubleDuration = 5;

    /// <summary>
    /// Health fraction CPU cards revive with in two-zone mode when they are placed at zone 0 or
    /// below while leaving a minigame; otherwise revives use full health.
    /// </summary>
    public float _cpuHealthPctAfterShotOrPass = 1f;

    /// <summary>
    /// Two tallies, each pre-filled by Init with a zero count for every eGemType, so any code that
    /// indexes them needs Init to have run.
    /// </summary>
    protected List<Dictionary<eGemType, int>> _gemsCollectedForPlay = new List<Dictionary<eGemType, int>>();

    /// <summary>
    /// Lookup from CPU position to card, built once in Init; every roster and zone step resolves
    /// CPU cards through it, so a zone listing a position with no card would throw on lookup.
    /// </summary>
    protected Dictionary<PlayerInfo.ePosType, PlayerCard> _cpuPlayersCardsByPos = new Dictionary<PlayerInfo.ePosType, PlayerCard>();

    /// <summary>
    /// Model and animator per base position, filled from CPU cards in Init; only the first card
    /// seen for a position is stored.
    /// </summary>
    private Dictionary<PlayerInfo.ePosType, PlayerModel> cachedPlayersModel = new Dictionary<PlayerInfo.ePosType, PlayerModel>();

    /// <summary>
    /// CPU cards on the ice in the current zone. When it is empty at move end, the user wins the
    /// zone.
    /// </summary>
    public List<PlayerCard> _activeCpuCards = new List<PlayerCard>();

    /// <summary>
    /// Filled by SetupFaceoff; index 0 is the card handed to shooting and breakaway minigames.
    /// </summary>
    protected List<PlayerCard> _activeUserCards = new List<PlayerCard>();

    protected ScoreInfo _scoreInfo = new ScoreInfo();

    /// <summary>
    /// Number of CPU card attacks left before a CPU board attack; ResetCpuBoardAttackCooldown
    /// redraws it, and the field value here is replaced during Init.
    /// </summary>
    protected int _cpuBoardAttackCooldown = 8;

    [SerializeField]
    private Transform vfxAnchor;

    /// <summary>
    /// Last target the puck was sent to, compared with the next target to pick the transition
    /// effect direction; starts at 0.
    /// </summary>
    private float previosPuckZ;

    public const int GOALIE_MASK_SPAWN_TIME = 81;

    /// <summary>
    /// Clock cost of one counted turn. A 20-minute period holds 1200 seconds, so 14 turns empty it,
    /// since 13 turns leave 30 seconds.
    /// </summary>
    public const int SECONDS_PER_TURN = 90;

    public const float CENTER = 0f;

    public const float BLUE_LINE = 7.8f;

    public const float GOAL_LINE = 27.1f;

    public const float HASH_MARKS = 21f;

    protected ePlayState _playState;

    protected bool _isBusy;

    /// <summary>
    /// Singleton backing the static game property; set by Init and otherwise found lazily in the
    /// scene.
    /// </summary>
    protected static Hockey _game = null;

    protected float _puckZ;

    /// <summary>
    /// Sign gives the side of the rink: positive zones lead toward the shooting minigame, negative
    /// zones toward the goalie minigame, and 0 is the faceoff.
    /// </summary>
    [SerializeField]
    protected int _currentBattleZoneIdx;

    /// <summary>
    /// Zone index recorded before the last change; SetCpuPlayersAtPos uses it in two-zone mode to
    /// decide whether CPU cards are revived.
    /// </summary>
    [SerializeField]
    protected int _prevBattleZoneIdx;

    [SerializeField]
    protected PlayerCard _userTargetCard;

    protected Coroutine _targetPointerMovementCoroutine;

    /// <summary>
    /// Target the user picked; GetBestTargetForUser keeps it only while it is alive, has pending
    /// health and its position belongs to the current zone.
    /// </summary>
    public PlayerCard _lastTappedTargetCard;

    /// <summary>
    /// Each block absorbs one CPU board attack when the board attack cooldown reaches zero.
    /// </summary>
    protected int _cpuBoardAttackBlocks;

    protected int _cpuAttackDoubleCooldown;

    protected bool _hasSpawnedGoalieMask;

    /// <summary>
    /// When set, the next move end skips zone progress and goes straight to a shot, then clears the
    /// flag.
    /// </summary>
    protected bool _hasUserDestroyedGoalieMask;

    protected bool _hasSpawnedRefereeThisPeriod;

    protected bool _didPlayMinigame;

    [SerializeField]
    protected PlayerInfo _goalieInfo;

    public bool _isTutorialGame;

    /// <summary>
    /// Ensures the game over screen and result bookkeeping run once per match, however often
    /// TestGameOver is called afterward.
    /// </summary>
    private bool _hasReportedGameOver;
    /// <summary>
    /// Activates both popup objects at load so later PlayPopupEffect calls reach active objects; a
    /// missing reference only logs a warning and startup continues.
    /// </summary>
    private void Awake()
	{
		if (_effectPopup != null)
		{
			_effectPopup.gameObject.SetActive(true);
		}
		else
		{
			Debug.LogWarning("WARNING: Missing EffectPopup reference!");
		}
		if (_effectPopupFullScreen != null)
		{
			_effectPopupFullScreen.gameObject.SetActive(true);
		}
		else
		{
			Debug.LogWarning("WARNING: Missing EffectPopup reference!");
		}
	}
	/// <summary>
	/// Keys on the card's base position, so when two cards share a position only the first card's
	/// model and animator are cached; null cards are skipped.
	/// </summary>
	private void CachePlayersModel(PlayerCard card)
	{
		if (card != null && !cachedPlayersModel.ContainsKey(card._playerInfo._posType))
		{
			cachedPlayersModel.Add(card._playerInfo._posType, new PlayerModel(card._modelObj, card.animator));
		}
	}
	/// <summary>
	/// Applies the same parent and move state to the cached right and left defender models,
	/// skipping any position that was never cached.
	/// </summary>
	private void SetAnimationStateForDefenders(Transform parent, bool moveState)
	{
		if (cachedPlayersModel.ContainsKey(PlayerInfo.ePosType.RD))
		{
			cachedPlayersModel[PlayerInfo.ePosType.RD].SetState(parent, moveState);
		}
		if (cachedPlayersModel.ContainsKey(PlayerInfo.ePosType.LD))
		{
			cachedPlayersModel[PlayerInfo.ePosType.LD].SetState(parent, moveState);
		}
	}
	/// <summary>
	/// Places a cached model at a local position and makes it visible; positions without a cached
	/// model are ignored.
	/// </summary>
	private void SetCachedModelPosition(Vector3 position, PlayerInfo.ePosType ePosType)
	{
		if (cachedPlayersModel.ContainsKey(ePosType))
		{
			cachedPlayersModel[ePosType].obj.transform.localPosition = position;
			cachedPlayersModel[ePosType].obj.SetActive(true);
		}
	}
	public override void Init()
    {
        // Set first so code reached from the steps below, such as the static game property,
        // resolves to this instance without a scene search.
        _game = this;
        Application.targetFrameRate = 60;
        // Frees unreferenced assets and forces a garbage collection once at match start, before
        // any gameplay frames run.
        Resources.UnloadUnusedAssets();
        System.GC.Collect();
        _gameOverScreen.gameObject.SetActive(false);
        _hasReportedGameOver = false;
        // Builds the position lookup used by every later roster and zone step; Dictionary.Add
        // throws on a second card with the same _posType, so CPU cards need distinct positions.
        foreach (PlayerCard playerCard in _cpuPlayerCards)
        {
            _cpuPlayersCardsByPos.Add(playerCard._playerInfo._posType, playerCard);
            CachePlayersModel(playerCard);
        }
        // Assigns each roster entry to the card at its position, using a Clone() of the database
        // entry so the card does not hold the database's own PlayerInfo; entries whose position
        // has no card are ignored.
        if (Game.currentGameInfo != null)
        {
            foreach (RosterInfo rosterPlayer in Game.currentGameInfo._cpuRoster)
            {
                PlayerInfo info = Game.playerDB.GetPlayerByIdx(rosterPlayer.idx).Clone();
                info.currentPosType = rosterPlayer.pos;
                if (_cpuPlayersCardsByPos.ContainsKey(info.currentPosType))
                {
                    _cpuPlayersCardsByPos[info.currentPosType]._playerInfo = info;
                    _cpuPlayersCardsByPos[info.currentPosType].Init(rosterPlayer.attackCooldown, rosterPlayer.attackScale, rosterPlayer.healthScale, rosterPlayer.defenseScale);
                }
            }
        }
        // Runs a second roster pass that also sets levels and sets up goalie models; because it
        // runs after the loop above, its assignments are the ones the cards keep.
        InitFromGameInfo();
        // Seeds the board attack countdown before the first move, since the CPU turn only
        // decrements it.
        ResetCpuBoardAttackCooldown();
        for (int i = 0; i < 2; i++)
        {
            _gemsCollectedForPlay.Add(new Dictionary<eGemType, int>());
            foreach (eGemType type in System.Enum.GetValues(typeof(eGemType)))
            {
                _gemsCollectedForPlay[i].Add(type, 0);
            }
        }
        // Faceoff with isInit true fills the user cards and resets minigames before the health and
        // puck cards are initialised below.
        SetupFaceoff(true, false);
        _userHealthCard.InitForUserHealth();
        _puckCooldownCard.InitForPuckMeter();
        if (_isTutorialGame)
        {
            if (Game.currentGameInfo != null)
            {
                // Tutorial game 1 sets user health to exactly 10: adding -(current - 10) takes a
                // health of 300 down by 290.
                if (Game.currentGameInfo._id == 1)
                {
                    _userHealthCard.AddHealthAmt((_userHealthCard.currentHealth - 10) * -1);
                }
                // Every tutorial game gives the puck meter 10 Puck gems up front.
                game._puckCooldownCard.OnGemArrived(10, eGemType.Puck);
            }
        } else {
            SoundManager.instance.PlaySequentialAudio(_crowdAmbienceAudio);
            // Non-tutorial start health is a fraction of the maximum: a maximum of 1000 with a
            // start value of 0.5 gives 500.
            _userHealthCard.SetHealthAmt(_userHealthCard.maxHealth * Game.currentGameInfo._userHealthStartValue);
        }

        if (Game.currentGameInfo._puckMeterStartValue > 0)
        {
            // Pre-charges the puck meter by a fraction of its maximum, rounded and at least 1 gem:
            // 12 * 0.3 = 3.6 gives 4, while 12 * 0.01 = 0.12 rounds to 0 and is raised to 1.
            int toAdd = Mathf.RoundToInt(_puckCooldownCard.maxPowerupCoolDown * Game.currentGameInfo._puckMeterStartValue);
            game._puckCooldownCard.OnGemArrived(Mathf.Max(1, toAdd), eGemType.Puck);
        }
        if (Game.instance.disableScoreboard)
        {
            _scoreboard.gameObject.SetActive(false);
        }
        if (Game.instance.disablePuckMeter)
        {
            _puckCooldownCard.gameObject.SetActive(false);
        }
        if (Game.instance.useBetterRinkPanel)
        {
            // Releases the existing render texture and swaps in a 2048 by 2048 target with a
            // 16-bit depth buffer and 8x anti-aliasing, then points the raw image at the new
            // texture so the panel shows it.
            _rinkViewCam.targetTexture.Release();
            RenderTexture rt = new RenderTexture(2048, 2048, 16, RenderTextureFormat.ARGB32);
            rt.antiAliasing = 8;
            _rinkViewCam.targetTexture = rt;
            _rinkViewRawImage.texture = _rinkViewCam.targetTexture;
        }
        // Picks the first target and snaps the pointer onto it without animation.
        SetTargetCardForUser(null, true);
    }
    protected void InitFromGameInfo()
    {
        // Copies the tutorial flag first, because SetupFaceoff and later code branch on it.
        _isTutorialGame = Game.currentGameInfo._isTutorialGame;
        PlayerInfo goaliePlayerInfo = null;
        if (Game.currentGameInfo != null && Game.currentGameInfo._cpuRoster != null)
		{
            foreach (RosterInfo rosterPlayer in Game.currentGameInfo._cpuRoster)
            {
                // Each roster entry replaces the card's PlayerInfo with a clone carrying the
                // roster level and the position it plays, then re-initialises the card with the
                // roster's cooldown and scale values.
                if (_cpuPlayersCardsByPos.ContainsKey(rosterPlayer.pos))
                {
                    _cpuPlayersCardsByPos[rosterPlayer.pos]._playerInfo = Game.instance._playerDatabase.GetPlayerByIdx(rosterPlayer.idx).Clone();
                    _cpuPlayersCardsByPos[rosterPlayer.pos]._playerInfo._level = rosterPlayer.level;
                    _cpuPlayersCardsByPos[rosterPlayer.pos]._playerInfo.currentPosType = rosterPlayer.pos;
                    _cpuPlayersCardsByPos[rosterPlayer.pos].Init(rosterPlayer.attackCooldown, rosterPlayer.attackScale, rosterPlayer.healthScale, rosterPlayer.defenseScale);
                }
                // Remembers the CPU goalie for the goalie models; with no goalie in the roster the
                // customizers receive null.
                if (rosterPlayer.pos == PlayerInfo.ePosType.G)
                {
                    goaliePlayerInfo = Game.instance._playerDatabase.GetPlayerByIdx(rosterPlayer.idx).Clone();
                }
            }
            foreach (PlayerModelCustomizer goalieModelCustomizerCpu in _goalieModelCustomizers_Cpu)
            {
                goalieModelCustomizerCpu.SetupPlayerModel(goaliePlayerInfo, true);
            }
            if (_goalieModelCustomizer_User != null)
            {
                // The user goalie model comes from the matchup roster when a MatchupGameId is set,
                // otherwise from the saved lineup; SetupFaceoff uses the same choice for
                // _goalieInfo.
                _goalieModelCustomizer_User.SetupPlayerModel(!string.IsNullOrEmpty(Game.currentGameInfo.MatchupGameId) ? Game.currentGameInfo.UserRoster.Find(pi => pi._posType == PlayerInfo.ePosType.G) : Game.userInfo.lineup.Find(pi => pi._posType == PlayerInfo.ePosType.G), true);
            }
        }
    }
    /// <summary>
    /// Rebuilds actors, CPU cards and puck position for whatever zone is current; the flag is
    /// passed to SetCpuPlayersAtPos, which treats returning from a minigame differently.
    /// </summary>
    public void SetupAtCurrentBattleZone(bool isLeavingMinigame = false)
    {
        ShowMetagameActors(true);
        SetCpuPlayersAtPos(currentBattleZoneIdx, isLeavingMinigame);
        ShowCpuPlayerCards(true);
        SetPuckPos(GetPuckPosForBattleZone(currentBattleZoneIdx));
    }
    public void SetupFaceoff(bool isInit = false, bool isLeavingMinigame = false)
    {
        ShowMetagameActors(true);
        // Writes the field directly, skipping the currentBattleZoneIdx setter, so the two-zone
        // remapping and the previous-zone update do not apply here.
        _currentBattleZoneIdx = 0;
        SetTargetCardForUser(null, true);
        // Hides every CPU card object; SetCpuPlayersAtPos revives the ones the starting zone
        // needs.
        foreach (PlayerCard card in _cpuPlayerCards)
        {
            card.gameObject.SetActive(false);
        }
        if (_isTutorialGame)
        {
            if (Game.currentGameInfo != null)
            {
                // Tutorial game 0 starts at the last zone, in front of the opponent's goal; other
                // tutorial games start at zone -1 and also place the zone 1 models on the ice.
                if (Game.currentGameInfo._id == 0)
                {
                    currentBattleZoneIdx = _battleZones.Count - 1;
                    SetupAtCurrentBattleZone(false);
                }
                else
                {
                    currentBattleZoneIdx = -1;
                    SetupAtCurrentBattleZone(false);
                    BattleZone zone = GetBattleZone(1);
                    foreach (BattlePlayerInfo player in zone._players)
                    {
                        SetCachedModelPosition(player._localPos, player._pos);
                    }
                }
            }
        }
        else
        {
            // Regular faceoff: puck at centre ice and zone 0 players placed with the faceoff flag,
            // which empties the active CPU list before new cards are revived.
            SetPuckPos(0f);
            SetCpuPlayersAtPos(0, isLeavingMinigame, true);
        }
        for (int i = 0; i < _userPlayerCards.Count; i++)
        {
            _activeUserCards.Add(_userPlayerCards[i]);
        }
        if (isInit)
        {
            // Resets every user card to its base position and marks its index as -1; lineup
            // players overwrite matching cards below, so any card still at -1 afterwards has no
            // lineup player.
            foreach (PlayerCard playerCard in _userPlayerCards)
            {
                playerCard._playerInfo.currentPosType = playerCard._playerInfo._posType;
				playerCard._playerInfo._idx = -1;
            }
            _goalieInfo = !string.IsNullOrEmpty(Game.currentGameInfo.MatchupGameId) ? Game.currentGameInfo.UserRoster.Find(pi => pi._posType == PlayerInfo.ePosType.G) : Game.userInfo.lineup.Find(pi => pi._posType == PlayerInfo.ePosType.G);
            List<PlayerInfo> lineup = !string.IsNullOrEmpty(Game.currentGameInfo.MatchupGameId) ? Game.currentGameInfo.UserRoster : Game.userInfo.lineup;
			foreach (PlayerInfo playerInfo in lineup)
            {
                PlayerCard card = _userPlayerCards.Find(c => c._playerInfo.currentPosType == playerInfo.currentPosType);
                if (card != null)
                {
                    card._playerInfo = playerInfo;
                    float attackMult = 1f;
                    float defenseMult = 1f;
                    float healthMult = 1f;
                    // The user goalie scales each teammate's attack, defense and health by the
                    // teammate's gem type; with no goalie all three stay 1.
                    if (_goalieInfo != null)
                    {
                        attackMult = _goalieInfo.GetGoalieAttackMultForTeammate(card._playerInfo._gemType);
                        defenseMult = _goalieInfo.GetGoalieDefenseMultForTeammate(card._playerInfo._gemType);
                        healthMult = _goalieInfo.GetGoalieHealthMultForTeammate(card._playerInfo._gemType);
                    }
                    card.Init(-1, attackMult, healthMult, defenseMult);
                }
            }
            // Cards still marked -1 get a reserve: the pool matches the card's position group,
            // players already on any card are removed by index, and the highest level wins.
            foreach (PlayerCard playerCard in _userPlayerCards)
            {
                if (playerCard._playerInfo._idx == -1)
                {
                    List<PlayerInfo> reserveLine;
                    if (PlayerInfo.GetForwardPositions().Contains(playerCard._playerInfo._posType))
                    {
                        reserveLine = Game.userInfo.GetForwardRosterPlayers();
                    }
                    else if (PlayerInfo.GetDefensePositions().Contains(playerCard._playerInfo._posType))
                    {
                        reserveLine = Game.userInfo.GetDefensivePlayers();
                    }
                    else
                    {
                        reserveLine = Game.userInfo.GetGoaliePlayers();
                    }
                    // Walks backward so RemoveAt does not shift entries that are still to be
                    // checked.
                    for (int i = reserveLine.Count-1; i >= 0 ; i--)
                    {
                        PlayerInfo playerTmp = reserveLine[i];
                        if (_userPlayerCards.Any(p => p._playerInfo._idx == playerTmp._idx))
                        {
                            reserveLine.RemoveAt(i);
                        }
                    }
                    // Starts from the first remaining reserve and replaces it only with a strictly
                    // higher level, so levels 3, 5, 5 pick the first 5; First() throws
                    // InvalidOperationException when the pool is empty.
                    PlayerInfo reserveInfo = reserveLine.First();
                    int currentLevel = reserveInfo._level;
                    foreach (PlayerInfo playerInfos in reserveLine)
                    {
                        if (playerInfos._level > currentLevel)
                        {
                            reserveInfo = playerInfos;
                            currentLevel = reserveInfo._level;
                        }
                    }
                    playerCard._playerInfo = reserveInfo;
					float attackMult = 1f;
                    float defenseMult = 1f;
                    float healthMult = 1f;
                    if (_goalieInfo != null)
                    {
                        attackMult = _goalieInfo.GetGoalieAttackMultForTeammate(playerCard._playerInfo._gemType);
                        defenseMult = _goalieInfo.GetGoalieDefenseMultForTeammate(playerCard._playerInfo._gemType);
                        healthMult = _goalieInfo.GetGoalieHealthMultForTeammate(playerCard._playerInfo._gemType);
                    }
                    playerCard.Init(-1, attackMult, healthMult, defenseMult);
                }
                // Applies to every user card, including lineup cards: powerupCoolDown drops by the
                // start fraction of its maximum, at least 1, so a maximum of 10 with 0.3 takes off
                // 3.
                if (Game.currentGameInfo._userPowerupStartValue > 0)
                {
                    int toAdd = Mathf.RoundToInt(playerCard.maxPowerupCoolDown * Game.currentGameInfo._userPowerupStartValue);
                    playerCard.powerupCoolDown -= Mathf.Max(1, toAdd);
                }
            }
        }
        // Refreshes the scoreboard and hides all three minigames and their pucks, so the board
        // view is what the faceoff shows.
        UpdateScoreboard(false);
        _shootingGame.gameObject.SetActive(false);
        _shootingGame._puck.gameObject.SetActive(false);
        _goalieGame.gameObject.SetActive(false);
        _goalieGame._puck.gameObject.SetActive(false);
        _passingGame.gameObject.SetActive(false);
        _passingGame._puck.gameObject.SetActive(false);
        SoundManager.instance.PlayRandomDitty();
    }
    /// <summary>
    /// Gives the puck z for a zone: the zone's zPos with the index sign, so zone -2 with zPos 15
    /// gives -15; Mathf.Sign returns 1 for 0, so zone 0 gives its own positive zPos.
    /// </summary>
    public float GetPuckPosForBattleZone(int zoneIdx)
    {
        return Mathf.Sign((float)zoneIdx) * GetBattleZone(zoneIdx).zPos;
    }
    /// <summary>
    /// Uses the absolute index, clamped to the list: with 5 zones, -7 reads zone 4.
    /// </summary>
    public BattleZone GetBattleZone(int zoneIdx)
    {
        return _battleZones[Mathf.Clamp(Mathf.Abs(zoneIdx), 0, _battleZones.Count - 1)];
    }
    /// <summary>
    /// Clamps without taking the absolute value, so every negative index reads zone 0's player
    /// list.
    /// </summary>
    public List<BattlePlayerInfo> GetCpuPLayersForBattleZone(int zoneIdx)
    {
        return _battleZones[Mathf.Clamp(zoneIdx, 0, _battleZones.Count - 1)]._players;
    }
    /// <summary>
    /// Concatenates the player lists of all zones in zone order; a position listed in several zones
    /// appears once per zone.
    /// </summary>
    public List<BattlePlayerInfo> GetCpuPlayersBattleZones()
    {
        List<BattlePlayerInfo> result = new List<BattlePlayerInfo>();
        foreach (BattleZone battleZone in _battleZones)
        {
            result.AddRange(battleZone._players);
        }
        return result;
    }
    public void SetPuckPos(float puckPos)
    {
        // The puckZ setter moves the puck object; the rink meter, when present, mirrors the same
        // position.
        puckZ = puckPos;
        if (_rinkMeter != null)
        {
            _rinkMeter.MovePuckToRinkPos(puckZ);
        }
    }
    /// <summary>
    /// Decides which CPU cards are active for a zone and places them; the negative and non-negative
    /// branches follow different survival rules, and both end by recording the zone as the previous
    /// one.
    /// </summary>
    public void SetCpuPlayersAtPos(int battleZoneIdx, bool isLeavingMinigame = false, bool isFaceoff = false)
    {
        if (isLeavingMinigame)
        {
            SoundManager.instance.PlayRandomDitty();
        }
        BattleZone prevBattleZone = GetBattleZone(battleZoneIdx);
        // Negative zones change CPU cards only in two-zone mode; otherwise only _prevBattleZoneIdx
        // is updated.
        if (battleZoneIdx < 0)
        {
			if (Game.instance.useTwoZoneGameplayHack)
			{
                // Because the lookup clamps negative indices, these are zone 0's players; active
                // cards at other positions are hidden and dropped from the active list.
                List<BattlePlayerInfo> newCards = GetCpuPLayersForBattleZone(battleZoneIdx);
                List<PlayerCard> cardsToRemove = new List<PlayerCard>();
                foreach (PlayerCard activeCpuCard in _activeCpuCards)
                {
                    if (newCards.Find(pi => pi._pos == activeCpuCard._playerInfo.currentPosType) == null)
                    {
                        cardsToRemove.Add(activeCpuCard);
                    }
                }
                foreach (PlayerCard card in cardsToRemove)
                {
                    _activeCpuCards.Remove(card);
                    card.ShowArtParent(false);
                    if (card._modelObj != null)
                    {
                        card._modelObj.SetActive(false);
                    }
                }
                if (isFaceoff)
                {
                    _activeCpuCards.Clear();
                }
                // New cards are revived only when coming from zone 0 or above, or when none are
                // active, so staying on the negative side keeps the current cards and their
                // health.
                if (_prevBattleZoneIdx >= 0 || _activeCpuCards.Count == 0)
                {
                    foreach (BattlePlayerInfo newPlayer in newCards)
                    {
                        if (!_activeCpuCards.Contains(_cpuPlayersCardsByPos[newPlayer._pos]))
                        {
                            _activeCpuCards.Add(_cpuPlayersCardsByPos[newPlayer._pos]);
                            // Placed behind centre by the zone's zPos plus the player's offset;
                            // the reduced health fraction applies only when leaving a minigame at
                            // zone 0 or below.
                            _cpuPlayersCardsByPos[newPlayer._pos].Revive(Vector3.back * prevBattleZone.zPos + newPlayer._localPos, battleZoneIdx <= 0 && isLeavingMinigame ? _cpuHealthPctAfterShotOrPass : 1f);
                        }
                    }
                }
                // Shows the cached defender models, whatever the zone's list says.
                if (cachedPlayersModel.ContainsKey(PlayerInfo.ePosType.RD))
                {
                    cachedPlayersModel[PlayerInfo.ePosType.RD].obj.SetActive(true);
                }
                if (cachedPlayersModel.ContainsKey(PlayerInfo.ePosType.LD))
                {
                    cachedPlayersModel[PlayerInfo.ePosType.LD].obj.SetActive(true);
                }
            }
        }
        else
        {
            // Active cards whose position is not listed for the new zone die here, before the
            // active list is trimmed below.
            List<PlayerCard> cardsToRemove = new List<PlayerCard>();
            foreach (PlayerCard activeCpuCard in _activeCpuCards)
            {
                bool cardWillBeRemoved = true;
                foreach (BattlePlayerInfo newPlayer in GetCpuPLayersForBattleZone(battleZoneIdx))
                {
                    if (newPlayer._pos == activeCpuCard._playerInfo.currentPosType)
                    {
                        cardWillBeRemoved = false;
                    }
                }
                if (cardWillBeRemoved)
                {
                    cardsToRemove.Add(activeCpuCard);
                    activeCpuCard.Die();
                }
            }
            // Tutorials and ordinary moves start from an empty active list; only a non-faceoff
            // return from a minigame at zone 0 keeps the survivors and drops the cards that just
            // died.
            if(_isTutorialGame)
            {
                _activeCpuCards.Clear();
            }
            else if(battleZoneIdx == 0 && isLeavingMinigame && !isFaceoff)
            {
                foreach (PlayerCard card in cardsToRemove)
                {
                    _activeCpuCards.Remove(card);
                }
            }
            else
            {
                _activeCpuCards.Clear();
            }
            bool tutorialShouldRemoveCard = _isTutorialGame;
            // Revives the zone's players unless a non-faceoff, non-tutorial return from a minigame
            // at zone 0 left survivors; in that case the survivors carry on with their current
            // health.
            if (!isLeavingMinigame || isFaceoff || battleZoneIdx > 0 || _activeCpuCards.Count == 0 || _isTutorialGame)
            {
                foreach (BattlePlayerInfo newPlayer in GetCpuPLayersForBattleZone(battleZoneIdx))
                {
                    if (!_activeCpuCards.Contains(_cpuPlayersCardsByPos[newPlayer._pos]))
                    {
                        _cpuPlayersCardsByPos[newPlayer._pos].Revive(Vector3.forward * prevBattleZone.zPos + newPlayer._localPos, 1f);
                        _activeCpuCards.Add(_cpuPlayersCardsByPos[newPlayer._pos]);
                    }
                    // In tutorials the first listed player is killed at once and left out, and
                    // each other player is set to 5 health: 40 minus (40 - 5) leaves 5.
                    if (_isTutorialGame)
                    {
                        if (tutorialShouldRemoveCard)
                        {
                            tutorialShouldRemoveCard = false;
                            _cpuPlayersCardsByPos[newPlayer._pos].Die(-1);
                            _activeCpuCards.Remove(_cpuPlayersCardsByPos[newPlayer._pos]);
                            continue;
                        }
                        float dmg = _cpuPlayersCardsByPos[newPlayer._pos].currentHealth - 5;
                        _cpuPlayersCardsByPos[newPlayer._pos].currentHealth -= dmg;
                    }
                }
            }
            // Puts each cached model at the zone 1 positions, whatever zone was requested.
            BattleZone zone = GetBattleZone(1);
            foreach (BattlePlayerInfo player in zone._players)
            {
                SetCachedModelPosition(Vector3.forward * zone.zPos + player._localPos, player._pos);
            }
        }
        _prevBattleZoneIdx = battleZoneIdx;
    }
    public void AddCherryPickerToBoard()
    {
        game._effectPopup.PlayPopupEffect(LocalizationUtil.GetString("CPU_SNIPER_ATTACK"));
        // One CPU_Sniper gem with no bonus; the count argument comes from a LerpBetween call with
        // only constant inputs, so every cherry attack uses the same value.
        Match3Board.board.AddRandomGems(eGemType.CPU_Sniper, eGemBonusType.None, 1, Mathf.RoundToInt(MathUtil.LerpBetween(5, 2, 0, 13, 5)));
        Game.analyticsManager.AM_trackBoardAttackEvent(AnalyticsManager.BoardAttackAnalyticEvent.CHERRY_ADDED, 1);
    }
    public void AddIceToBoard()
    {
        game._effectPopup.PlayPopupEffect(LocalizationUtil.GetString("CPU_FREEZE_ATTACK"));
        // Three Passing gems carrying the CPU_Ice bonus.
        Match3Board.board.AddRandomGems(eGemType.Passing, eGemBonusType.CPU_Ice, 3);
        Game.analyticsManager.AM_trackBoardAttackEvent(AnalyticsManager.BoardAttackAnalyticEvent.ICE_ADDED, 1);
    }
    public void AddRandomBombToBoard()
    {
        game._effectPopup.PlayPopupEffect(LocalizationUtil.GetString("CPU_BOMB_ATTACK"));
        // Random.Range with integers excludes the upper bound, so the bomb's gem type is one of
        // the values 1 to 5.
        Match3Board.board.AddRandomGems((eGemType)Random.Range(1, 6), eGemBonusType.CPU_RandomBomb, 1, Mathf.RoundToInt(MathUtil.LerpBetween(5, 2, 0, 13, 5)));
        Game.analyticsManager.AM_trackBoardAttackEvent(AnalyticsManager.BoardAttackAnalyticEvent.BOMB_ADDED, 1);
    }
    public void AddDoubleAttackToBoard()
    {
        game._effectPopup.PlayPopupEffect(LocalizationUtil.GetString("CPU_DOUBLE_ATTACK_ADDED"));
        Match3Board.board.AddRandomGems(eGemType.CPU_Double, eGemBonusType.None, 1, Mathf.RoundToInt(MathUtil.LerpBetween(5, 2, 0, 13, 5)));
        Game.analyticsManager.AM_trackBoardAttackEvent(AnalyticsManager.BoardAttackAnalyticEvent.DOUBLE_ADDED, 1);
    }
    public void AddChameleonToBoard()
    {
        // No popup for this attack, unlike the other board attacks; only the gem is added and
        // logged.
        Match3Board.board.AddRandomGems(Match3Gem.GetRandomGemTypeFromRange(1, 5), eGemBonusType.Chameleon);
        Game.analyticsManager.AM_trackBoardAttackEvent(AnalyticsManager.BoardAttackAnalyticEvent.CHAMELEON_ADDED, 1);
    }
    /// <summary>
    /// Only cards in the active list change; inactive CPU cards keep whatever art state they had.
    /// </summary>
    public void ShowCpuPlayerCards(bool show = true)
    {
        foreach (PlayerCard playerCard in _cpuPlayerCards)
        {
            if (_activeCpuCards.Contains(playerCard))
            {
                playerCard.ShowArtParent(show);
            }
        }
    }
    /// <summary>
    /// Starts at most one pointer animation; a running one reads userTargetCard every frame, so a
    /// retarget mid-move is still followed.
    /// </summary>
    private void MoveTargetPointer()
    {
        if (_targetPointerMovementCoroutine == null)
        {
            _targetPointerMovementCoroutine = StartCoroutine(MoveCardPointer());
        }
    }
    public void SetTargetPointerPosition(Vector2 targetPosition)
    {
        _enemyCardPointer.rectTransform.position = targetPosition;
    }
    /// <summary>
    /// Takes a pooled effect, parents it at the anchor's origin and forces its canvas to sorting
    /// order 1 so it draws above its parent canvas.
    /// </summary>
    private void PlayTransitionVFX(BoardVFX key)
    {
        GameObject particle = VFXObjectPooler.Instance.GetParticleFromPool(key).gameObject;
        particle.gameObject.SetActive(true);
        particle.transform.SetParent(vfxAnchor);
        particle.transform.localPosition = Vector3.zero;
        Canvas canvas = particle.GetComponent<Canvas>();
        canvas.overrideSorting = true;
        canvas.sortingOrder = 1;
    }
    protected IEnumerator DoPuckMoveToPos(float puckPos, float time)
    {
        float t = 0;
        float startPos = puckZ;
        // Direction is judged against the last target, not the current puck: a higher target plays
        // the normal transition, a lower one the reverse, and an unchanged target plays none.
        if (previosPuckZ != puckPos)
        {
            if (puckPos > previosPuckZ)
            {
                PlayTransitionVFX(BoardVFX.NormalTransition);
            }
            else
            {
                PlayTransitionVFX(BoardVFX.RevertTransition);
            }
            previosPuckZ = puckPos;
        }
        // Uses unscaled time, so the slide finishes even when Time.timeScale is 0; about 30 frames
        // at 60 fps for 0.5 seconds.
        while (t <= time)
        {
            // Keeps the target pointer hidden for the whole slide; SetTargetCardForUser shows it
            // again later.
            _enemyCardPointer.gameObject.SetActive(false);
            puckZ = MathUtil.LerpBetween(startPos, puckPos, 0, time, t);
            if (_rinkMeter != null)
            {
                _rinkMeter.MovePuckToRinkPos(puckZ);
            }
            t += Time.unscaledDeltaTime;
            yield return null;
        }
        // The last loop step can stop short of the target, so the puck is snapped onto it exactly.
        puckZ = puckPos;
        if (_rinkMeter != null)
        {
            _rinkMeter.MovePuckToRinkPos(puckZ);
        }
    }
    public override void HandleResults(Match3Results results)
    {
        // Only moves from None to Selecting; results in any other state change nothing here.
        if (_playState == ePlayState.None)
        {
            _playState = ePlayState.Selecting;
        }
        Debug.Log("HandleResults()");
    }
    public Vector3 WorldPosToRectTransformPos(Vector3 worldPos, RectTransform targetRectTransform)
    {
        // Maps a world position seen by the rink camera into the local space of a UI rect, through
        // the rink view's RectTransform.
        return (Vector3)MathUtil.WorldPosToRectPos(worldPos, _rinkViewCam, _rinkViewTransform, targetRectTransform);
    }
    public void DebugPlayShootingGame(PlayerCard card)
    {
    }
    public void PlayShootingGame(PlayerCard card)
    {
        // Sends the shooting minigame the current active CPU count and jumps the zone to the last
        // one through the setter, which also retargets.
        Game.analyticsManager.AM_incrementInGameStatsCollectorWith(AnalyticsManager.InGameStatsType.PLAY_SHOOTING, 1);
        int numCpuPlayers = _activeCpuCards.Count;
        currentBattleZoneIdx = _battleZones.Count-1;
        // The blocker tutorial applies only on map index 1 while the FIRST_TIME_REPEAT_SHOT
        // preference is still 0.
        bool blocker = Game.userInfo.hiUnlockedMapIdx == 1 && PlayerPrefs.GetInt("FIRST_TIME_REPEAT_SHOT", 0) == 0;
        _shootingGame.Show(true, card, numCpuPlayers, false, blocker);
        if (_isTutorialGame && DidStartShootingGameListeners != null)
        {
            DidStartShootingGameListeners();
        } else {
            // Outside listener-driven tutorials, the first-shot tutorial is told whether the home
            // side has exactly one goal.
            Game.Tutorial.HandleFirstShot(_scoreInfo.homeScore == 1);
        }
    }
    public void PlayBreakawayGame(PlayerCard card)
    {
        Game.analyticsManager.AM_incrementInGameStatsCollectorWith(AnalyticsManager.InGameStatsType.PLAY_BREAK_AWAY, 1);
        currentBattleZoneIdx = _battleZones.Count - 1;
        bool blocker = Game.userInfo.hiUnlockedMapIdx == 1 && PlayerPrefs.GetInt("FIRST_TIME_REPEAT_SHOT", 0) == 0;
        // A blocker tutorial shot replaces the breakaway, so the minigame gets a breakaway flag
        // only when no blocker is shown.
        bool showBreakaway = blocker ? false : true;
        _shootingGame.Show(true, card, -1, showBreakaway, blocker);
        if (_isTutorialGame && DidStartShootingGameListeners != null)
        {
            DidStartShootingGameListeners();
        } else {
            Game.Tutorial.HandleFirstShot(_scoreInfo.homeScore == 1);
        }
    }
    public void PlayOnetimerGame(PlayerCard card)
    {
        Game.analyticsManager.AM_incrementInGameStatsCollectorWith(AnalyticsManager.InGameStatsType.PLAY_ONE_TIMER, 1);
        currentBattleZoneIdx = _battleZones.Count - 1;
        // Passes -1 for the CPU player count, like the breakaway.
        _shootingGame.Show(true, card, -1);
    }
    public void PlayPassingGame(PlayerCard card)
    {
        Game.analyticsManager.AM_incrementInGameStatsCollectorWith(AnalyticsManager.InGameStatsType.PLAY_PASSING, 1);
        // Counts toward the MAKE_X_PASSES incentive and refreshes the scoreboard before the
        // minigame opens.
        Game.currentGameInfo.secondaryIncentives.IncrementCountAndCheckThreshold(IncentiveType.MAKE_X_PASSES,1);
        game.UpdateScoreboard();
        int numCpuPlayers = _activeCpuCards.Count;
        // A Passing-type card faces one CPU player fewer, never below zero: 3 active become 2, 0
        // stays 0.
        if (card._playerInfo._gemType == eGemType.Passing)
        {
            numCpuPlayers = Mathf.Max(0, numCpuPlayers - 1);
        }
        _passingGame.Show(true, card, numCpuPlayers);
        Game.Tutorial.HandleFirstPassing();
    }
    public void PlayGoalieGame(PlayerCard card)
    {
        Game.analyticsManager.AM_incrementInGameStatsCollectorWith(AnalyticsManager.InGameStatsType.PLAY_GOALIE, 1);
        // Sets zone -1 through the setter before the minigame; a null shooter is replaced by any
        // CPU card, active or not.
        currentBattleZoneIdx = -1;
        if (card == null)
        {
            card = _cpuPlayerCards[Random.Range(0, _cpuPlayerCards.Count)];
        }
        _goalieGame.Show(false, card);
        if (_isTutorialGame && DidStartGoalieGameListeners != null)
        {
            DidStartGoalieGameListeners();
        } else {
            // Outside listener-driven tutorials, the first-goalie tutorial receives
            // ScoreInfo.CheckForAwayShotMissed.
            Game.Tutorial.HandleFirstGoalie(_scoreInfo.CheckForAwayShotMissed);
        }
    }
    public void PlayHittingGame(PlayerCard card)
    {
        // Records its own stat and then PLAY_PASSING as well, since it runs the passing minigame.
        Game.analyticsManager.AM_incrementInGameStatsCollectorWith(AnalyticsManager.InGameStatsType.PLAY_HITTING, 1);
        PlayPassingGame(card);
    }
    public void PlayCheckingGame(PlayerCard card)
    {
        // Records its own stat and then PLAY_PASSING as well, since it runs the passing minigame.
        Game.analyticsManager.AM_incrementInGameStatsCollectorWith(AnalyticsManager.InGameStatsType.PLAY_CHECKING, 1);
        PlayPassingGame(card);
    }
    public Color GetColorForGem(eGemType gemType)
    {
        return Game.GetColorForGem(gemType);
    }
	/// <summary>
	/// Falls back to a scene search when Init has not set the singleton yet; the found instance is
	/// cached.
	/// </summary>
	public static Hockey game
    {
        get
        {
            if (_game == null)
            {
                _game = FindObjectOfType<Hockey>();
            }
            return _game;
        }
    }
    public override bool IsBusy()
    {
        return _isBusy;
    }
    public float puckZ
    {
        get
        {
            return _puckZ;
        }
        // Moves only the z of the puck object's local position, leaving x and y as they were.
        set
        {
            _puckZ = value;
            Vector3 puckPos = _puckObj.transform.localPosition;
            puckPos.z = _puckZ;
            _puckObj.transform.localPosition = puckPos;
        }
    }
    /// <summary>
    /// Reading with no target triggers target selection, so a read can change the target and show
    /// or hide the pointer.
    /// </summary>
    public PlayerCard userTargetCard
    {
        get
        {
            if (_userTargetCard == null)
            {
                GetBestTargetForUser();
            }
            return _userTargetCard;
        }
        // Pointer visibility always follows whether a target exists.
        private set
        {
            _userTargetCard = value;
            _enemyCardPointer.gameObject.SetActive(value != null);
        }
    }
    /// <summary>
    /// A given card is used as is; null asks GetBestTargetForUser to choose. The pointer snaps or
    /// animates to the result and is hidden when no target is found.
    /// </summary>
    public void SetTargetCardForUser(PlayerCard targetCard = null, bool placePointerImmediately = false)
    {
        if (targetCard != null)
        {
            userTargetCard = targetCard;
        }
        else
        {
            GetBestTargetForUser();
        }
        if (_userTargetCard != null)
        {
            if (placePointerImmediately)
            {
                SetTargetPointerPosition(userTargetCard.rectTransform.position);
            }
            else
            {
                MoveTargetPointer();
            }
        }
        else
        {
            _enemyCardPointer.gameObject.SetActive(false);
        }
    }
    /// <summary>
    /// Keeps the last tapped card while it can still take damage and its base position is listed
    /// for the current zone; otherwise falls back to the weakest CPU card, which may be null.
    /// </summary>
    private void GetBestTargetForUser()
    {
        if (_lastTappedTargetCard != null
            && _lastTappedTargetCard.isAlive
            && _lastTappedTargetCard.pendingHealth > 0
            && GetCpuPLayersForBattleZone(currentBattleZoneIdx).Find(possiblePos => possiblePos._pos == _lastTappedTargetCard._playerInfo._posType) != null)
        {
            userTargetCard = _lastTappedTargetCard;
        }
        else
        {
            userTargetCard = PickWeakestCPUPlayer();
        }
    }
    public List<PlayerCard> activeCpuCards
    {
        get
        {
            return _activeCpuCards;
        }
    }
    public List<PlayerCard> activeUserCards
    {
        get
        {
            return _activeUserCards;
        }
    }
    /// <summary>
    /// In two-zone mode, assigning 0 from either side jumps straight across: from -1 it becomes 1,
    /// from 1 it becomes -1, without recording the previous zone or retargeting. From exactly 0 it
    /// falls through.
    /// </summary>
    public int currentBattleZoneIdx
    {
        get
        {
            return _currentBattleZoneIdx;
        }
        set
        {
            if (Game.instance.useTwoZoneGameplayHack && value == 0)
            {
                if (_currentBattleZoneIdx < 0)
                {
                    _currentBattleZoneIdx = 1;
                    return;
                }
                else if (_currentBattleZoneIdx > 0)
                {
                    _currentBattleZoneIdx = -1;
                    return;
                }
            }
            // The retarget runs before the new index is stored, so GetBestTargetForUser checks the
            // last tapped card against the old zone.
            _prevBattleZoneIdx = _currentBattleZoneIdx;
            SetTargetCardForUser(null, true);
            _currentBattleZoneIdx = value;
        }
    }
    public int prevBattleZoneIdx
    {
        get
        {
            return _prevBattleZoneIdx;
        }
        set
        {
            _prevBattleZoneIdx = value;
        }
    }
    public int cpuBoardAttackBlocks
    {
        get
        {
            return _cpuBoardAttackBlocks;
        }
        set
        {
            _cpuBoardAttackBlocks = value;
        }
    }
    public ScoreInfo scoreInfo
    {
        get
        {
            return _scoreInfo;
        }
    }
	public bool hasSpawnedGoalieMask
	{
		get
		{
			return _hasSpawnedGoalieMask;
		}
		set
		{
			_hasSpawnedGoalieMask = value;
		}
	}
	public bool hasSpawnedRefereeThisPeriod
	{
		get
		{
			return _hasSpawnedRefereeThisPeriod;
		}
		set
		{
			_hasSpawnedRefereeThisPeriod = value;
		}
	}
    public bool hasUserDestroyedGoalieMask
    {
        get
        {
            return _hasUserDestroyedGoalieMask;
        }
        set
        {
            _hasUserDestroyedGoalieMask = value;
        }
    }
    /// <summary>
    /// Each read draws a new random duration.
    /// </summary>
    public int injuryDuration
    {
        get
        {
            return Mathf.RoundToInt(Random.Range(_injuryDurationRange.x, _injuryDurationRange.y));
        }
    }
    public bool didPlayMinigame
    {
        get
        {
            return _didPlayMinigame;
        }
        set
        {
            _didPlayMinigame = value;
        }
    }
    public int cpuAttackDoubleCooldown
    {
        get
        {
            return _cpuAttackDoubleCooldown;
        }
        set
        {
            _cpuAttackDoubleCooldown = value;
        }
    }
    /// <summary>
    /// Shows the popup and starts the double attack for the configured number of turns; the CPU
    /// turn counts it down.
    /// </summary>
    public void ChargeAttackDoubleCooldown()
    {
        game._effectPopup.PlayPopupEffect(LocalizationUtil.GetStringWithParams("CPU_DOUBLE_ATTACK_ACTIVATED",_cpuAttackDoubleDuration.ToString()));
        _cpuAttackDoubleCooldown = _cpuAttackDoubleDuration;
    }
    public Vector3 TargetPointerPosition
    {
        get
        {
            return _enemyCardPointer.rectTransform.position;
        }
    }
    /// <summary>
    /// Chooses the active CPU card with the lowest positive pending health; on ties the first
    /// stays, so 30, 12, 12 returns the first 12, and with no positive health it returns null.
    /// </summary>
    private PlayerCard PickWeakestCPUPlayer()
    {
        PlayerCard weakestCard = null;
        float lowestHealth = float.MaxValue;
        foreach (PlayerCard possibleTarget in _activeCpuCards)
        {
            if (possibleTarget.pendingHealth > 0
                && possibleTarget.pendingHealth < lowestHealth)
            {
                lowestHealth = possibleTarget.pendingHealth;
                weakestCard = possibleTarget;
            }
        }
        return weakestCard;
    }
    /// <summary>
    /// Slides the pointer over 0.2 seconds of scaled time, so a timeScale of 0 holds it in place;
    /// it stops and hides when the target disappears mid-slide.
    /// </summary>
    protected IEnumerator MoveCardPointer()
    {
        float time = 0;
        float transitDuration = 0.2f;
        Vector2 initialPos = _enemyCardPointer.rectTransform.position;
        while (time <= transitDuration)
        {
            if (userTargetCard == null)
            {
                _enemyCardPointer.gameObject.SetActive(false);
                break;
            }
            _enemyCardPointer.rectTransform.position = Vector2.Lerp(initialPos, userTargetCard.rectTransform.position, time/transitDuration);
            time += Time.deltaTime;
            yield return null;
        }
        if (userTargetCard != null)
        {
            SetTargetPointerPosition(userTargetCard.rectTransform.position);
        }
        // Clearing the handle lets MoveTargetPointer start the next slide.
        _targetPointerMovementCoroutine = null;
    }
    protected IEnumerator HandleResults_Internal(Match3Results results)
    {
        _isBusy = true;
        yield return null;
        _isBusy = false;
    }
	public override void OnMoveEnd(bool doZoneProgress, bool countAsTurn)
	{
		// Marks busy before the coroutine starts, so IsBusy reads true in the same frame the move
		// ends.
		_isBusy = true;
        StartCoroutine(OnMoveEnd_Internal(doZoneProgress, countAsTurn));
    }
	/// <summary>
	/// Sums defense times _healthPctAddPerWin over unblocked user cards and adds it to the shared
	/// health pool.
	/// </summary>
	public void AddUserHealthForBattleWin()
	{
        float addHealth = 0;
        foreach (PlayerCard playerCard in _userPlayerCards)
        {
            if (!playerCard.isBlocked)
            {
                addHealth += playerCard._playerInfo.defense * _healthPctAddPerWin;
            }
        }
        _userHealthCard.AddHealthAmt(addHealth);
    }
    /// <summary>
    /// Resolves one move in a fixed order: clock, waits for gem flyaways and tutorial pauses, user
    /// attacks, then a zone win or CPU attacks with a possible retreat, game over checks, revive
    /// counters and FTUE hints, and a shootout if overtime is tied. _isBusy stays true until the
    /// end.
    /// </summary>
    protected IEnumerator OnMoveEnd_Internal(bool doZoneProgress, bool countAsTurn)
	{
        _isBusy = true;
        didPlayMinigame = false;
        yield return null;
        if (countAsTurn)
        {
            double beforeTimeSeconds = _scoreInfo.remainingTime.TotalSeconds;
            int timeToSubtract = SECONDS_PER_TURN;
            // In period 3 the clock slows: with 100 seconds left a turn would leave 10, so the
            // next check holds it at 60, and from then each turn removes only 10, giving six more
            // turns to zero.
            if (_scoreInfo.period == 3 && _scoreInfo.remainingTime.TotalSeconds <= 60)
            {
                timeToSubtract = 10;
            }
            _scoreInfo.remainingTime = _scoreInfo.remainingTime.Subtract(TimeSpan.FromSeconds(timeToSubtract));
            if (_scoreInfo.period == 3 && beforeTimeSeconds > 60 && _scoreInfo.remainingTime.TotalSeconds < 60)
            {
                _scoreInfo.remainingTime = new TimeSpan(0, 0, 60);
            }
            UpdateScoreboard();
        }
        // Waits for gem flyaways to land, since they feed the cards' gem counts used below.
        while (Match3Board.flyaways.isBusy)
        {
            yield return null;
        }
        if (_isTutorialGame && StopGamePlayForTutorialEventListeners != null)
        {
            TutorialManager.TutorialEventDescriptor tutorialEvent = new TutorialManager.TutorialEventDescriptor { EventName = "CardsChargedUp"};
            StopGamePlayForTutorialEventListeners(tutorialEvent);
            while (!tutorialEvent.Completed)
            {
                yield return null;
            }
        }
        // Polls until no user card is busy; the yield inside the loop means at least one frame
        // passes even when none is.
        bool isPlayerCardBusy = true;
        while (isPlayerCardBusy)
        {
            isPlayerCardBusy = false;
            foreach (PlayerCard playerCard in _userPlayerCards)
            {
                if (playerCard.isBusy)
                {
                    isPlayerCardBusy = true;
                }
            }
            yield return null;
        }
        // Every card that collected gems this turn hits the current target; a successful hit picks
        // a new target, so later cards may hit another CPU card, and with no living target only
        // the attack text is refreshed.
        foreach (PlayerCard playerCard in _userPlayerCards)
        {
            if (playerCard.gemsCollectedThisTurn > 0)
            {
                if (userTargetCard != null && userTargetCard.isAlive)
                {
                    bool attacked = playerCard.AttackCard(userTargetCard);
                    if (attacked)
                    {
                        SetTargetCardForUser();
                    }
                }
                else
                {
                    playerCard.UpdateAttackStrengthText();
                }
                playerCard.gemsCollectedThisTurn = 0;
            }
            // Counted turns shorten each user card's attribute buff by one, down to zero.
            if (countAsTurn)
            {
                if (playerCard.attribBuff.remaining > 0)
                {
                    playerCard.attribBuff.remaining--;
                }
            }
        }
        // Waits for card particles and flyaways so zone changes and CPU attacks start on a settled
        // board.
        while (isCardFxActive || Match3Board.flyaways.isBusy)
        {
            yield return null;
        }
        // Tutorial games stop after the user attacks; zone changes and CPU turns never run in
        // them.
        if (_isTutorialGame)
        {
            if (StopGamePlayForTutorialEventListeners != null)
            {
                TutorialManager.TutorialEventDescriptor tutorialEvent = new TutorialManager.TutorialEventDescriptor();
                tutorialEvent.EventName = "PlayersAttacked";
                StopGamePlayForTutorialEventListeners(tutorialEvent);
                while (!tutorialEvent.Completed)
                {
                    yield return null;
                }
            }
            _isBusy = false;
            yield break;
        }
        // The zone is won when no CPU card is active or the goalie mask was destroyed; nothing
        // moves unless doZoneProgress is set.
        if (_activeCpuCards.Count == 0 || hasUserDestroyedGoalieMask)
        {
            if (doZoneProgress)
            {
				// Indices below -1 are raised to -1 before stepping, so the next zone is 0.
				if (currentBattleZoneIdx < -1)
				{
					currentBattleZoneIdx = -1;
				}
				currentBattleZoneIdx++;
				
				// With 4 zones, winning at zone 3 gives 4, which is past the list, so a shot
				// follows; a destroyed mask also forces the shot and is cleared.
				if (currentBattleZoneIdx >= _battleZones.Count || hasUserDestroyedGoalieMask)
				{
					if (hasUserDestroyedGoalieMask)
					{
						game._effectPopup.PlayPopupEffect(LocalizationUtil.GetString("BONUS_SHOT"));
						hasUserDestroyedGoalieMask = false;
					}
					
					currentBattleZoneIdx = _battleZones.Count - 1;
					// 25 percent of these shots are breakaways; both use the first active user
					// card and the coroutine waits until the minigame closes.
					if (Random.value < 0.25f)
					{
						PlayBreakawayGame(_activeUserCards[0]);
					}
					else
					{
						PlayShootingGame(_activeUserCards[0]);
					}
					didPlayMinigame = true;
					while (_shootingGame.isActiveAndEnabled)
					{
						yield return null;
					}
				}
				else
				{
					// Places the new zone's CPU cards, hides their cards while the puck slides,
					// then shows them, snaps the puck and adds the zone win health.
					float targetPos = GetPuckPosForBattleZone(currentBattleZoneIdx);
					SetCpuPlayersAtPos(currentBattleZoneIdx);
					ShowCpuPlayerCards(false);
					yield return StartCoroutine(DoPuckMoveToPos(targetPos, _puckMoveTime));
					ShowCpuPlayerCards(true);
					SetPuckPos(GetPuckPosForBattleZone(currentBattleZoneIdx));
					AddUserHealthForBattleWin();
				}
                SetTargetCardForUser(null, true);
            }
        }
        else if (countAsTurn)
        {
            List<PlayerCard> attackCards = new List<PlayerCard>();
            if (_cpuAttackDoubleCooldown > 0)
            {
                _cpuAttackDoubleCooldown--;
            }
            foreach (PlayerCard playerCard in _activeCpuCards)
            {
                // Each active card ticks its cooldown; at zero or below it plays the check
                // animation, waits 0.6 real seconds and hits the user health card.
                playerCard.coolDown--;
                if (playerCard.coolDown <= 0)
                {
                    if (_userHealthCard != null)
                    {
                        playerCard.PlayCheckAnim();
                        yield return new WaitForSecondsRealtime(0.6f);
                        playerCard.AttackCard(_userHealthCard);
                        // Every CPU hit counts down to a board attack: with a countdown of 2 the
                        // second hit triggers it. A stored block cancels it instead, and no board
                        // attack happens in the last minute of period 3.
                        _cpuBoardAttackCooldown--;
                        if (_cpuBoardAttackCooldown == 0)
                        {
                            if (_cpuBoardAttackBlocks > 0)
                            {
                                _cpuBoardAttackBlocks--;
                                game._effectPopup.PlayPopupEffect(LocalizationUtil.GetString("BLOCKED_CPU_BOARD_ATTACK"));
                                ResetCpuBoardAttackCooldown();
                            }
                            else
                            {
                                if (game.scoreInfo.period != 3 || !(game.scoreInfo.remainingTime.TotalSeconds <= 60))                        
                                {
                                    playerCard.DoCpuBoardAttack();
                                }
                                ResetCpuBoardAttackCooldown();
                            }
                        }
                    }
                    if (playerCard.attribBuff.remaining > 0)
                    {
                        playerCard.attribBuff.remaining--;
                    }
                    while (Match3Board.flyaways.isBusy)
                    {
                        yield return null;
                    }
                }
                else if (playerCard.coolDown == 1 && FtueEventTriggerListeners != null && !_isTutorialGame)
                {
                    FTUE.FtueEventDescriptor ftueEvent = new FTUE.FtueEventDescriptor
                    {
                        HockeyEvent = FTUE.FtueEvent.CpuCoolDown,
                        GameObjectToHightlight = _hockeyHighlighter,
                        IsFinished = false,
                        BonusGemInfo = null,
                        GameId = Game.currentGameInfo._id,
                        IsHockeyEvent = true
                    };
                    bool isTriggered = FtueEventTriggerListeners(ftueEvent);
                    if (isTriggered)
                    {
                        yield return new WaitUntil(()=>
                        {
                            return ftueEvent.IsFinished;
                        });
                    }
                }
            }
            while (isCardFxActive || Match3Board.flyaways.isBusy)
            {
                yield return null;
            }
            // Cooldowns are reset only after all attacks finish, so every card that hit this turn
            // starts a fresh cooldown.
            foreach (PlayerCard playerCard in _activeCpuCards)
            {
                if (playerCard.coolDown <= 0)
                {
                    playerCard.ResetCoolDown();
                }
                if (playerCard.powerupCoolDown <= 0)
                {
                    playerCard.ResetPowerupCoolDown();
                }
            }
            // A drained health pool pushes the puck back one zone when zone progress is allowed.
            if (doZoneProgress && _userHealthCard.currentHealth <= 0)
            {
                int prevBattleZoneIdx = currentBattleZoneIdx;
                currentBattleZoneIdx--;
                bool doFullHealthRecharge = false;
                // Going below zone -1 starts the goalie minigame, but only after the blocker popup
                // and health slider animations finish; a CPU goal marks health for a full recharge
                // below.
                if (currentBattleZoneIdx < -1)
                {
                    PlayerCard shooter = _cpuPlayerCards[Random.Range(0, _cpuPlayerCards.Count)];
                    if (_activeUserCards.Count > 0)
                    {
                        shooter = _activeCpuCards[Random.Range(0, _activeCpuCards.Count)];    
                    }
                    while (Match3Board.board._blockerPopUp.isAnimating || _userHealthCard.animatedHealthSliderIsAnimating)
                    {
                        yield return null;
                    }
					PlayGoalieGame(shooter);
                    didPlayMinigame = true;
                    while (_goalieGame.isActiveAndEnabled)
                    {
                        yield return null;
                    }
                    if (_goalieGame.lastResult == Minigame.eMinigameResult.Goal)
                    {
                        doFullHealthRecharge = true;
                    }
                    _userHealthCard.Revive();
                }
                else if (currentBattleZoneIdx == -1 && prevBattleZoneIdx == 0)
                {
                    float targetPos = GetPuckPosForBattleZone(currentBattleZoneIdx);
                    foreach (PlayerCard cpuPlayerCard in _activeCpuCards)
                    {
                        cpuPlayerCard._modelObj.transform.parent = _puckObj.transform;
                        cpuPlayerCard.AddHealthPct(_healthPctAddPerWin_Cpu);
                        cpuPlayerCard.animator.SetInteger("State", 4);
                    }
                    yield return StartCoroutine(DoPuckMoveToPos(targetPos, _puckMoveTime));
                    foreach (PlayerCard cpuPlayerCard in _activeCpuCards)
                    {
                        cpuPlayerCard._modelObj.transform.parent = _cpuModelsParent;
                        cpuPlayerCard.animator.SetInteger("State", 0);
                    }
                }
                else
                {
                    // Any other retreat places the CPU cards for the new zone and slides the puck
                    // like a forward move.
                    float targetPos = GetPuckPosForBattleZone(currentBattleZoneIdx);
                    SetCpuPlayersAtPos(currentBattleZoneIdx);
                    ShowCpuPlayerCards(false);
                    yield return StartCoroutine(DoPuckMoveToPos(targetPos, _puckMoveTime));
                    ShowCpuPlayerCards(true);
                    SetPuckPos(GetPuckPosForBattleZone(currentBattleZoneIdx));
                }
				// After a CPU goal the health pool is fully revived; otherwise it is set to the
				// summed defense of unblocked user cards, so 120, 100 and a blocked 80 give 220.
				if (doFullHealthRecharge)
				{
                    _userHealthCard.Revive();
                }
				else
				{
					float defense = 0;
					foreach (PlayerCard playerCard in _userPlayerCards)
					{
                        if (!playerCard.isBlocked)
						{
							defense += playerCard._playerInfo.defense;
						}
					}
                    _userHealthCard.SetHealthAmt(defense);
				}
				SetTargetCardForUser(null, true);
            }
        }
        // Checked on every move, counted or not, so a clock emptied above ends the period before
        // the scoreboard refreshes.
        TestGameOver();
        UpdateScoreboard();
        if (countAsTurn)
        {
            // Dead user cards count down to an automatic revive at zero and reduce their block
            // countdown; a living card with a ready powerup can raise an FTUE hint.
            foreach (PlayerCard userCard in _userPlayerCards)
            {
                if (!userCard.isAlive)
                {
                    if (userCard.reviveCounter > 0)
                    {
                        userCard.reviveCounter--;
                        if (userCard.reviveCounter == 0)
                        {
                            userCard.Revive();
                        }
                    }
                    if (userCard.isBlocked)
					{
                        userCard.blockedCountdown--;
                    }
                }
				else if (userCard.powerupCoolDown == 0)
				{
                    if (FtueEventTriggerListeners == null || _isTutorialGame)
                    {
                        // Skips only the hint for this card; the remaining cards are still
                        // processed.
                        continue;
                    }
                    FTUE.FtueEventDescriptor ftueEvent = new FTUE.FtueEventDescriptor
                    {
                        HockeyEvent = FTUE.FtueEvent.PlayerCardPowerUpReady,
                        GameObjectToHightlight = userCard.gameObject,
                        IsFinished = false,
                        BonusGemInfo = null,
                        GameId = Game.currentGameInfo._id,
                        IsHockeyEvent = true
                    };
                    bool isTriggered = FtueEventTriggerListeners(ftueEvent);
                    if (isTriggered)
                    {
                        yield return new WaitUntil(() =>
                        {
                            return ftueEvent.IsFinished;
                        });
                    }
                }
            }
            // Health at or below 150 raises a low energy hint outside tutorials.
            if (_userHealthCard.currentHealth <= 150f && FtueEventTriggerListeners != null && !_isTutorialGame)
            {
                FTUE.FtueEventDescriptor ftueEvent = new FTUE.FtueEventDescriptor
                {
                    HockeyEvent = FTUE.FtueEvent.LowEnergy,
                    GameObjectToHightlight = _userHealthCard._healthSlider.gameObject,
                    IsFinished = false,
                    BonusGemInfo = null,
                    GameId = Game.currentGameInfo._id,
                    IsHockeyEvent = true
                };
                bool isTriggered = FtueEventTriggerListeners(ftueEvent);
                if (isTriggered)
                {
                    yield return new WaitUntil(() =>
                    {
                        return ftueEvent.IsFinished;
                    });
                }
            }
            if (_puckCooldownCard.powerupCoolDown <= 0 && FtueEventTriggerListeners != null && !_isTutorialGame)
            {
                // A full puck meter raises the offense hint in positive zones and the defense hint
                // at zone 0 or below.
                FTUE.FtueEvent e = currentBattleZoneIdx > 0 ? FTUE.FtueEvent.ActionMeterFullOffense : FTUE.FtueEvent.ActionMeterFullDefense;
                FTUE.FtueEventDescriptor ftueEvent = new FTUE.FtueEventDescriptor
                {
                    HockeyEvent = e,
                    GameObjectToHightlight = _puckCooldownCard.gameObject,
                    IsFinished = false,
                    BonusGemInfo = null,
                    GameId = Game.currentGameInfo._id,
                    IsHockeyEvent = true
                };
                bool isTriggered = FtueEventTriggerListeners(ftueEvent);
                if (isTriggered)
                {
                    yield return new WaitUntil(() =>
                    {
                        return ftueEvent.IsFinished;
                    });
                }
            }
        }
        // A shootout starts only in an overtime period while the stored result still casts to 0;
        // TestGameOver assigns a result only when the scores differ.
        if (_scoreInfo.period > 3 && (int)Game.currentGameInfo.result == 0)
        {
            int numRound = 0;
            game._effectPopup.PlayPopupEffect(LocalizationUtil.GetString("SHOOTOUT"));
            yield return new WaitForSeconds(2.3f);
            // At least three rounds, continuing while shootout goals are tied, so extra rounds go
            // on until a round ends untied.
            while (numRound < 3 || _scoreInfo.numUserShootoutGoals == _scoreInfo.numCpuShootoutGoals)
            {
                _scoreboard.UpdateShootoutScore(_scoreInfo);
                game._effectPopup.PlayPopupEffect(LocalizationUtil.GetStringWithParams("SHOOTOUT_ROUND",numRound+1));
                PlayBreakawayGame(_activeUserCards[0]);
                while (_shootingGame.isActiveAndEnabled)
                {
                    yield return null;
                }
                int userLead = _scoreInfo.numUserShootoutGoals - _scoreInfo.numCpuShootoutGoals;
                bool playCpuShot = false;
                // The CPU always shoots in the first two rounds; from the third on it shoots only
                // when the user leads by 0 or 1, since a larger lead or a deficit already settles
                // the round.
                if (numRound < 2)
                {
                    playCpuShot = true;
                }
                else if (userLead == 0 || userLead == 1)
                {
                    playCpuShot = true;
                }
                if (playCpuShot)
                {
                    // CPU shooters rotate through all CPU cards by round number.
                    PlayGoalieGame(_cpuPlayerCards[numRound%_cpuPlayerCards.Count]);
                    while(_goalieGame.isActiveAndEnabled)
                    {
                        yield return null;
                    }
                }
                numRound++;
                // Two rounds in, a lead of two ends it early: user 2, CPU 0 sets numRound to 3 and
                // the loop stops because the goals differ.
                if (numRound == 2 && Mathf.Abs(_scoreInfo.numCpuShootoutGoals - _scoreInfo.numUserShootoutGoals) > 1)
                {
                    numRound = 3;
                }
            }
            // The shootout winner gets one goal, and TestGameOver then sees differing overtime
            // scores and reports the result.
            if (_scoreInfo.numUserShootoutGoals > _scoreInfo.numCpuShootoutGoals)
            {
                _scoreInfo.homeScore++;
                Game.currentGameInfo.secondaryIncentives.SetCountAndCheckThreshold(IncentiveType.SCORE_X_GOALS, _scoreInfo.homeScore);
            }
            else
            {
                _scoreInfo.awayScore++;
            }
            TestGameOver();
        }
        _isBusy = false;
    }
    protected void TestGameOver()
    {
        // An empty clock starts the next period, lights the goal light and allows a referee spawn
        // again.
        if (_scoreInfo.remainingTime.TotalSeconds <= 0)
        {
            _scoreInfo.period++;
            _goalLights.TurnOnGoalLight(true, false);
            // Periods 1 to 3 restart at 20 minutes; later periods start with no time, so a tie is
            // left to the shootout in OnMoveEnd_Internal.
            _scoreInfo.remainingTime = new TimeSpan(0, _scoreInfo.period > 3 ? 0 : 20, 0);
			_hasSpawnedRefereeThisPeriod = false;
			
			// After regulation, differing scores report the result once: a win with zero away
			// goals also counts toward GET_A_SHUTOUT, and the lifetime win or loss tally is
			// updated.
			if (_scoreInfo.period > 3 && _scoreInfo.homeScore != _scoreInfo.awayScore && !_hasReportedGameOver)
            {
                if (_scoreInfo.homeScore > _scoreInfo.awayScore)
                {
                    Game.currentGameInfo.result = GameInfo.eResult.WIN;
                    if (_scoreInfo.awayScore == 0)
                    {
                        Game.currentGameInfo.secondaryIncentives.SetCountAndCheckThreshold(IncentiveType.GET_A_SHUTOUT, 1);
                    }
                }
                else
                {
                    Game.currentGameInfo.result = GameInfo.eResult.LOSS;
                }
                _hasReportedGameOver = true;
                Game.currentGameInfo.ShotsOnNet = _scoreInfo.ShotsOnNet;
                _gameOverScreen.Show(_scoreInfo.homeScore, _scoreInfo.awayScore, Game.currentGameInfo.result);
                Game.userInfo.IncrementLifetimeWinLose(Game.currentGameInfo.result);
            }
            else if (_scoreInfo.period <= 3)
            {
                game._effectPopup.PlayPopupEffect(LocalizationUtil.GetStringWithParams("PERIOD", _scoreInfo.period.ToString()));
            }
        }
        else if (_scoreInfo.period > 3 && _scoreInfo.homeScore != _scoreInfo.awayScore && !_hasReportedGameOver)
        {
            if (_scoreInfo.homeScore > _scoreInfo.awayScore)
            {
                Game.currentGameInfo.result = GameInfo.eResult.WIN;
                if (_scoreInfo.awayScore == 0)
                {
                    Game.currentGameInfo.secondaryIncentives.SetCountAndCheckThreshold(IncentiveType.GET_A_SHUTOUT, 1);
                }
            }
            else
            {
                Game.currentGameInfo.result = GameInfo.eResult.LOSS;
            }
            _hasReportedGameOver = true;
            Game.currentGameInfo.ShotsOnNet = _scoreInfo.ShotsOnNet;
            _gameOverScreen.Show(_scoreInfo.homeScore, _scoreInfo.awayScore, Game.currentGameInfo.result);
        }
        // Once the game is reported, secondary incentive progress is refreshed on every later
        // check.
        if (_hasReportedGameOver)
        {
            _objectivesController.UpdateProgressOfSecondaryIncentives(true);
        }
        UpdateScoreboard();
    }
    protected void ResetCpuBoardAttackCooldown()
    {
        // Integer Random.Range excludes the maximum, so adding 1 makes it inclusive: min 6 and max
        // 9 give 6, 7, 8 or 9.
        _cpuBoardAttackCooldown = UnityEngine.Random.Range(Game.currentGameInfo._cpuBoardAttackCooldownMin, Game.currentGameInfo._cpuBoardAttackCooldownMax + 1);
    }
    
    protected void EndGame()
    {
        Game.LoadScene("Main");
    }
    /// <summary>
    /// Revives every dead user card and appends it to the active list.
    /// </summary>
    protected void ReviveAllUserCards()
    {
        foreach (PlayerCard card in _userPlayerCards)
        {
            if (!card.isAlive)
            {
                card.Revive();
                _activeUserCards.Add(card);
            }
        }
    }
    /// <summary>
    /// True while any user or CPU card, active or not, still has a particle system running; move
    /// resolution waits on it.
    /// </summary>
    public bool isCardFxActive
    {
        get
        {
            foreach (PlayerCard playerCard in _userPlayerCards)
            {
                if (playerCard.isParticleSystemActive)
                {
                    return true;
                }
            }
            foreach (PlayerCard playerCard in _cpuPlayerCards)
            {
                if (playerCard.isParticleSystemActive)
                {
                    return true;
                }
            }
            return false;
        }
    }
    public void UpdateScoreboard(bool resetCpuGoals = false)
    {
        _scoreboard.UpdateScoreBoard(_scoreInfo, resetCpuGoals);
    }
    /// <summary>
    /// In a shootout only the result list and shootout score change; otherwise the home score
    /// rises, the goal incentive and game over checks run, and the user gains the zone win health.
    /// Every call logs a shot with the current period and remaining seconds.
    /// </summary>
    public void AddUserGoal()
    {
        if (_scoreInfo.isShootout)
        {
            _scoreInfo.homeShootoutResults.Add(Minigame.eMinigameResult.Goal);
            _scoreboard.UpdateShootoutScore(_scoreInfo);
        }
        else
        {
            _scoreInfo.homeScore++;
            Game.currentGameInfo.secondaryIncentives.SetCountAndCheckThreshold(IncentiveType.SCORE_X_GOALS, _scoreInfo.homeScore);
            UpdateScoreboard();
            TestGameOver();
            AddUserHealthForBattleWin();
        }
        _scoreInfo.ShotsOnNet.Add(new ShotOnNet
        {
            Period = _scoreInfo.period,
            Team = ShotOnNet.ShootingTeam.Home,
            IsGoal = true,
            Seconds = _scoreInfo.remainingTime.TotalSeconds
        });
    }
    /// <summary>
    /// Outside a shootout a CPU goal fully revives the user health pool before the away score rises
    /// and game over is checked.
    /// </summary>
    public void AddCpuGoal()
    {
        if (_scoreInfo.isShootout)
        {
            _scoreInfo.awayShootoutResults.Add(Minigame.eMinigameResult.Goal);
            _scoreboard.UpdateShootoutScore(_scoreInfo);
        }
        else
        {
            _userHealthCard.Revive();
            _scoreInfo.awayScore++;
            UpdateScoreboard();
            TestGameOver();
        }
        _scoreInfo.ShotsOnNet.Add(new ShotOnNet
        {
            Period = _scoreInfo.period,
            Team = ShotOnNet.ShootingTeam.Away,
            IsGoal = true,
            Seconds = _scoreInfo.remainingTime.TotalSeconds
        });
    }
    /// <summary>
    /// Clears the away score and passes true so the scoreboard also resets its CPU goal display.
    /// </summary>
    public void ResetCpuGoals()
    {
        _scoreInfo.awayScore = 0;
        UpdateScoreboard(true);
    }
    /// <summary>
    /// Misses add a shootout result only during a shootout, but always log a missed shot on net.
    /// </summary>
    public void AddUserMissed()
    {
        if (_scoreInfo.isShootout)
        {
            _scoreInfo.homeShootoutResults.Add(Minigame.eMinigameResult.Miss);
        }
        _scoreInfo.ShotsOnNet.Add(new ShotOnNet
        {
            IsGoal = false,
            Period = _scoreInfo.period,
            Seconds = _scoreInfo.remainingTime.TotalSeconds,
            Team = ShotOnNet.ShootingTeam.Home
        });
    }
    public void AddCpuMissed()
    {
        if (_scoreInfo.isShootout)
        {
            _scoreInfo.awayShootoutResults.Add(Minigame.eMinigameResult.Miss);
        }
        _scoreInfo.ShotsOnNet.Add(new ShotOnNet
        {
            IsGoal = false,
            Period = _scoreInfo.period,
            Seconds = _scoreInfo.remainingTime.TotalSeconds,
            Team = ShotOnNet.ShootingTeam.Away
        });
    }
    /// <summary>
    /// Toggles the rink actors and the puck model together.
    /// </summary>
    public void ShowMetagameActors(bool show)
    {
        _metaGameActors.SetActive(show);
        _puckModel.SetActive(show);
    }
}
