/*
 * Runs the main menu screen and keeps the saved season state in step with the last game played. On
 * enable it hides its overlays, creates the prefab panels and calls UpdateCurrentMap.
 * UpdateCurrentMap records a finished or abandoned regular-season game, recounts wins and losses,
 * and on a completed map either enters playoff mode, moves past the tutorial league or resets the
 * season, then runs itself again. In playoff mode it hands off to UpdatePlayoffs, which records
 * playoff results and calls FinishPlayoffs once a win or loss limit is reached. FinishPlayoffs
 * totals the rewards and sets _isPlayoffsFinishing, so a later pass advances the league or repeats
 * it. State is shared through the static Game object and the _currentMap and _willRepeat fields.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using UnityEngine.UI;
using TextMeshProUGUI = TMPro.TextMeshProUGUI;


public class MainScreen : MonoBehaviour
{
	public Text _leagueName;
	public FeLineup _feLineup;
	public UIChestOpenScreen _chestOpenScreen;
	public UIOpenWithGems _openWithGemsPopup;
	public UICardsScreen _cardsScreen;
	public UIPlayerInfo _playerInfoPopup;
	public BottomMenu _bottomMenu;
	public GameObject _playoffWinScreen;
	public GameObject _tabOfSocialScreen;
	public Modal _popupWindow;
	public TutManager _tutManager;
	public TutController _tutController;

	[SerializeField]
	protected UITopStrip _topStrip;

	[SerializeField]
	protected UIGameInfo _gameInfo;

	/// <summary>
	/// Schedule at index hiUnlockedMapIdx, set by UpdateCurrentMap and UpdateMap and read by
	/// OnPlayPressed, FinishPlayoffs and MapGame through currentMap.
	/// </summary>
	protected MapSchedule _currentMap;

	public string _gameplaySceneName = "Board";
	/// <summary>
	/// Indexed directly by hiUnlockedMapIdx, so that index must stay below Count; every increment
	/// below clamps it to Count - 1.
	/// </summary>
	public List<MapSchedule> _mapSchedules = new List<MapSchedule>();
	public List<UILockerSlot> _lockers = new List<UILockerSlot>();
	public bool _swipeEnabled = true;

	[Header("Prefabs to instantiate")]
	public GameObject settingsMenuPrefab;
	private GameObject _settingsMenuInstance;
	public GameObject newsAndMessagesPrefab;
	private GameObject _newAndMessagesInstance;
	public GameObject teamEditPrefab;
	private GameObject _teamEditInstance;
	public GameObject popupWindowPrefab;
	private GameObject _popupWindowInstance;

	[Header("Tutorial Instances")]
	public GameObject tutController;


	[Header("Prefab Container")]
	[SerializeField]
	private Transform _container;
	public Transform Container
	{
		get
		{
			return _container;
		}
	}

	[Header("Actions")]
	public MainScreenEvents inputEvents;
	/// <summary>
	/// Set when a season must be replayed and cleared when playoffs are entered; the next pass that
	/// reaches the map display shows PO_MISS_REPEAT once and resets it.
	/// </summary>
	private bool _willRepeat;

	/// <summary>
	/// When no tutorial controller is assigned, one is created under the container and registered
	/// with Game.Tutorial before being hidden; all later StartStory calls go through that
	/// registration.
	/// </summary>
	private void Awake()
	{
		this.inputEvents = new MainScreenEvents();

		if (this.tutController == null)
		{
			this.tutController = Instantiate(Game.Tutorial.tutControllerPrefab, this._container);
			Game.Tutorial.tutController = this.tutController.GetComponent<TutController>();
			this.tutController.SetActive(false);
		}
	}

	protected void Start()
	{
		QualitySettings.vSyncCount = 2; //60 / 2 = 30fps
		Application.targetFrameRate = 30;

		// Maps are generated before the list is copied so UpdateCurrentMap indexes the fresh list.
		// OnEnable runs before Start, so its own UpdateCurrentMap call sees the serialized list
		// and returns after the name update if that list is empty.
		Game.mapScheduleManager.GenerateMaps();
		this._mapSchedules = Game.mapScheduleManager.mapSchedules;

		this.UpdateCurrentMap();

		Game.prismicManager.CheckForMessages();
	}


	/// <summary>
	/// Moves to the matchup screen when a persisted matchup game is not finished.
	/// </summary>
	private void UpdateMatchUpGame()
	{
		// A missing result or a finished one leaves the current screen unchanged.
		var matchupGameResult = Game.userInfo.GetPersistedMatchupGameResult();

		if (matchupGameResult != null && matchupGameResult.State != MatchupGameResult.MatchupGameResultState.Finished)
		{
			this._bottomMenu.MoveToScreen(4);
		}

	}

	/// <summary>
	/// Registers this instance as Game.mainScreen, which MapGame and the methods below read;
	/// OnDisable clears it again.
	/// </summary>
	protected void OnEnable()
	{
		// Unused assets are unloaded and a collection is forced each time the screen is enabled,
		// and again on disable.
		Resources.UnloadUnusedAssets();
		GC.Collect();

		Game.mainScreen = this;

		this._feLineup.Hide();
		this._chestOpenScreen.Hide();
		this._openWithGemsPopup.Hide();
		this._playerInfoPopup.Hide();
		this._playoffWinScreen.SetActive(false);

		this.TopStrip.SetUISortOrder(0);

		// Panels are created before the map refresh, which may open the chest screen or stories on
		// top of them.
		this.InstantiatePrefabs();

		this.UpdateCurrentMap();

		foreach (UILockerSlot slot in this._lockers)
		{
			slot.AttachToChest();
		}

		if (Game.tutManager.isEndOfTutorial() && Game.tutManager.hasWonFirstLocker())
		{
			Game.Tutorial.tutController.StartStory(Game.mainScreen._tutManager.ConstructAlertStory(), "ALERTS");
		}

		// Invoke finds UpdateMatchUpGame by its name string after 0.5 seconds, so renaming that
		// method breaks this call without a compile error.
		Invoke("UpdateMatchUpGame", 0.5f);

	}

	/// <summary>
	/// Each panel is created at most once, because the cached instance survives re-enables; a
	/// missing prefab skips its panel. The parent falls back to this transform when no container is
	/// set.
	/// </summary>
	private void InstantiatePrefabs()
	{
		Transform parentReference = this._container != null ? this._container : this.transform;

		if (this._newAndMessagesInstance == null && this.newsAndMessagesPrefab != null)
		{
			this._newAndMessagesInstance = Instantiate(this.newsAndMessagesPrefab, parentReference);
			this._newAndMessagesInstance.SetActive(false);
		}

		if (this._settingsMenuInstance == null && this.settingsMenuPrefab != null)
		{
			this._settingsMenuInstance = Instantiate(this.settingsMenuPrefab, parentReference);
			this._settingsMenuInstance.SetActive(false);
		}

		if (this._teamEditInstance == null && this.teamEditPrefab != null)
		{
			this._teamEditInstance = Instantiate(this.teamEditPrefab, parentReference);
			this._teamEditInstance.SetActive(false);
		}

		// Reading PopupWindow creates the popup on first access under _container, so this line
		// both instantiates and hides it.
		this.PopupWindow.gameObject.SetActive(false);
	}

	public void DidTapGameHelp()
	{
		Game.Tutorial.tutController.StartStory(
				Game.mainScreen._tutManager.stories.GAME_HELP,
				"GAME_HELP"
			);
		DidTapOnHelpPageButton();
	}

	public void DidTapOnHelpPageButton()
	{
	}

	public void UpdateMapName()
	{
		// The key comes from the highest unlocked map index; for example, index 2 gives LEAGUE_2,
		// which is localized and upper-cased.
		string mapName = "LEAGUE_" + Game.userInfo.hiUnlockedMapIdx;
		this._leagueName.text = LocalizationUtil.GetString(mapName).ToUpper();
	}

	/// <summary>
	/// Activates only the schedule whose _id equals hiUnlockedMapIdx and then indexes the list by
	/// that same value, so schedule ids are expected to match list positions. It then picks
	/// tutorial stories and music from the next game.
	/// </summary>
	private void UpdateMap()
	{
		foreach (MapSchedule map in this._mapSchedules)
		{
			map.gameObject.SetActive(map._id == Game.userInfo.hiUnlockedMapIdx);
		}

		this._currentMap = this._mapSchedules[Game.userInfo.hiUnlockedMapIdx];
		this._currentMap.UpdateMap();

		// Any tutorial game fades the music out. Game id 0 logs the tutorial start, and game id 1
		// logs a step and picks one of two stories.
		if (this._currentMap.nextGame._gameInfo._isTutorialGame)
		{


			if (this._currentMap.nextGame._gameInfo._id == 0)
			{
				Game.analyticsManager.AM_TutorialStarted("A1");
			}
			else if (this._currentMap.nextGame._gameInfo._id == 1)
			{
				Game.analyticsManager.AM_TutorialStepped("A1", "A1-1");


				// PlayerPrefs.GetInt returns 0 for a missing key, so HasKey is what separates an
				// FTCS flag set to 0 from one never set; an unset flag goes to FTCS_2.
				if ((PlayerPrefs.HasKey("FTCS") && PlayerPrefs.GetInt("FTCS") == 0) && Game.userInfo.isSubstitutePlayerAvailable())
				{
					Game.Tutorial.tutController.StartStory(
						Game.mainScreen._tutManager.stories.FTCS,
						"FTCS"
					);
				}
				else
				{
					Game.Tutorial.tutController.StartStory(
						Game.mainScreen._tutManager.stories.FTCS_2,
						"FTCS_2"
					);
				}
			}

			Game.FeAudioManager.FadeOutMusic();
		}
		else
		{
			// The first game of league index 1 starts the FTMS story while that flag reads 0,
			// which is also the case when it is absent, and the tutorial league is not complete;
			// win and loss counters are zeroed first.
			if (Game.userInfo.hiUnlockedMapIdx == 1
				&& this._currentMap.nextGame._gameInfo._id == 0
				&& PlayerPrefs.GetInt("FTMS") == 0
				&& !Game.userInfo.DidCompleteTutorialLeague())
			{
				Game.userInfo.losses = 0;
				Game.userInfo.wins = 0;

				Game.mainScreen.gameinfo.UpdateDisplay(this._currentMap.nextGame._gameInfo);

				Game.analyticsManager.AM_TutorialStepped("A1", "A1-2");
				Game.Tutorial.tutController.StartStory(
					Game.mainScreen._tutManager.stories.FTMS,
					"FTMS"
				);

				Game.FeAudioManager.FadeOutMusic();
			}
			else if (Game.userInfo.hiUnlockedMapIdx >= 1 && this._currentMap.nextGame._gameInfo._id == 0 && !this._currentMap.nextGame._isChampionshipGame)
			{
				// playing a regular game in a map, play music here
				Game.FeAudioManager.StartMusic();
			}
			else
			{
				Game.FeAudioManager.StartMusic();
			}
		}
	}

	public void UpdateCurrentMap()
	{
		// Runs before the empty check, so the league label refreshes even when there are no
		// schedules.
		this.UpdateMapName();

		if (this._mapSchedules == null || this._mapSchedules.Count <= 0)
		{
			return;
		}

		// Challenge games skip all result bookkeeping and season logic and go straight to the map
		// display.
		bool isChallengeGame = Game.currentGameInfo != null && Game.currentGameInfo.IsChallengeGame();

		this._currentMap = this._mapSchedules[Game.userInfo.hiUnlockedMapIdx];

		if (this._currentMap != null)
		{

			if (!isChallengeGame)
			{
				if (!currentMap.isComplete)
				{
					// A game whose result is no longer PENDING is written into this map's results,
					// and its started-game record is cleared.
					if (Game.currentGameInfo != null && Game.currentGameInfo.result != GameInfo.eResult.PENDING)
					{
						Game.userInfo.SetGameResult(this._currentMap._id, Game.currentGameInfo._id, Game.currentGameInfo.result);

						Game.userInfo.clearRecordOfLastGame();

						// After the first tutorial game its result goes back to PENDING and a
						// locker reward is shown, trying locker id 4 first and id 0 if that is
						// empty. The early return skips the win totals and the map display.
						if (Game.currentGameInfo._isTutorialGame && Game.currentGameInfo._id == 0)
						{
							Game.currentGameInfo.result = GameInfo.eResult.PENDING;

							var reward = Game.rewardManager.GetRewardOfSpecifiedLockerId(
								Game.userInfo.hiUnlockedMapIdx,
								4,
								Game.userInfo.GetPlayersOwned()
							);

							if (reward.IsEmpty())
							{
								reward = Game.rewardManager.GetRewardOfSpecifiedLockerId(
									Game.userInfo.hiUnlockedMapIdx,
									0,
									Game.userInfo.GetPlayersOwned()
								);
							}

							// update display
							this.TopStrip.UpdateDisplay();

							this._chestOpenScreen.Show(reward, false, true, null, UIChestOpenScreen.GachaVisualMode.LockerMode);
							return;
						}
					}
					else
					{
						/************* Expire unfinished game (PLAYER side game exited) *************/
						bool allowCheck = true;
						// With no finished game in memory, a leftover started-game record from a
						// regular game on this map is scored from its saved scores. Only a
						// strictly higher home score wins, so 3-3 counts as a loss. A score of -1
						// on either side is recorded as a loss and logged to analytics as
						// abandoned.
						if (allowCheck && Game.userInfo.anyRecordOfLastGame())
						{
							Debug.LogWarning("MainScreen - UpdatePlayoffs - Find unfinished game : " + Game.userInfo.printStartedGameInfo());

							int lastGameMapId = Game.userInfo.mapOfStartedGame;
							int lastGameId = Game.userInfo.idOfStartedGame;
							bool inPlayoff = (Game.userInfo.hasStartedaPlayoffGame == 1);

							if (lastGameMapId == this._currentMap._id && !inPlayoff)
							{
								int scoreOfPlayer = Game.userInfo.homeScoreOfStartedGame;
								int scoreOfEnemy = Game.userInfo.awayScoreOfStartedGame;

								if (scoreOfPlayer != -1 && scoreOfEnemy != -1)
								{
									Game.userInfo.SetGameResult(this._currentMap._id, lastGameId, (scoreOfPlayer > scoreOfEnemy)? GameInfo.eResult.WIN:GameInfo.eResult.LOSS);
								}
								else
								{
									Debug.LogWarning("MainScreen - fail an unfinished regular game of map: " + lastGameMapId + " game: " + lastGameId);
									Game.userInfo.SetGameResult(this._currentMap._id, lastGameId, GameInfo.eResult.LOSS);
									Game.analyticsManager.AM_RegularGameEnded(lastGameMapId, lastGameId, Game.userInfo.amLineup, 0, 1, null, true);
								}
							}
						}
						// Cleared in every case, including playoff records and records from
						// another map, which are not scored here.
						Game.userInfo.clearRecordOfLastGame();
					}
				}

				// Totals are recounted from the stored per-game results rather than incremented,
				// then saved.
				int totalWinsOfMap = Game.userInfo.GetTotalRegularSeasonWinsForMap(this._currentMap._id);
				int totalLossesOfMap = Game.userInfo.GetTotalRegularSeasonLossesForMap(this._currentMap._id);

				Game.userInfo.wins = totalWinsOfMap;
				Game.userInfo.losses = totalLossesOfMap;
				Game.userInfo.SaveUserInfo();


				if (this._currentMap.isComplete)
				{
					//Handle playoff mode
					if (Game.instance._isPlayoffMode)
					{
						this.UpdatePlayoffs();
						return;
					}

					// Entry needs at least _minWinToEnter wins, at least _minXpToEnter xp and a
					// map id above 0, so map 0 never enters playoffs here. For example, with a
					// minimum of 6 wins, 7 wins and enough xp switch playoff mode on.
					if (totalWinsOfMap >= this._currentMap._playoffConfig._minWinToEnter
						&& Game.userInfo.levelXp >= this._currentMap._playoffConfig._minXpToEnter
						&& this._currentMap._id > 0
						)
					{
						Debug.Log("WE'VE MADE IT TO THE PLAYOFFS THIS SEASON!");

						Game.instance._isPlayoffMode = true;
						this._willRepeat = false;
					}
					else
					{
						// A tutorial game that misses playoffs unlocks the next map (clamped to
						// the last index), logs the level-up and resets xp to 0.
						if (Game.currentGameInfo != null && Game.currentGameInfo._isTutorialGame)
						{
							Game.analyticsManager.AM_TutorialCompleted("A1");

							Game.userInfo.hiUnlockedMapIdx = Mathf.Min(Game.userInfo.hiUnlockedMapIdx + 1, this._mapSchedules.Count - 1);


							Game.analyticsManager.AM_LevelUp(Game.userInfo.levelXp, this._currentMap._xpNeededToLevelUp, Game.userInfo.hiUnlockedMapIdx);

							Game.userInfo.levelXp = 0;

							Game.userInfo.SaveUserInfo();

							Game.currentGameInfo = null;

						}
						else
						{
							//Handle re-do this league scenario if not madeplayoff and not in playoff mode
							Debug.Log("WE NEED TO RE-DO THIS SEASON! ======----------==========-----------===========-------------===========--------!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");

							// Every regular game goes back to PENDING and this map's playoff
							// results are cleared, so the same season is replayed.
							foreach (MapGame game in this._currentMap._games)
							{
								Game.userInfo.SetGameResult(this._currentMap._id, game._gameInfo._id, GameInfo.eResult.PENDING);
							}

							Game.userInfo.ClearPlayoffGameResultsForMap(this._currentMap._id);

							this._willRepeat = true;
						}

					}

					// Only in the playoff-entry branch can currentGameInfo still be a tutorial
					// game here, and then the map is shown directly. Otherwise the game is dropped
					// and this method runs again: with playoff mode set it goes to UpdatePlayoffs,
					// after a reset it shows the replayed season, and after a tutorial advance it
					// shows the newly unlocked map.
					if (Game.currentGameInfo != null && Game.currentGameInfo._isTutorialGame)
					{
						this.UpdateMap();
					}
					else
					{
						Game.currentGameInfo = null;

						this.UpdateCurrentMap();
					}

					return;
				}
			}


			this.UpdateMap();
			Game.mainScreen.gameinfo.UpdateDisplay(this._currentMap.nextGame._gameInfo);
			Game.mainScreen._bottomMenu.UpdateNewStoreItemIndicator();

			if (this._willRepeat)
			{
				this._willRepeat = false;
				Game.Tutorial.tutController.StartStory(
					Game.mainScreen._tutManager.stories.PO_MISS_REPEAT,
					"PO_MISS_REPEAT"
				);
			}
		}
	}

	/// <summary>
	/// Has two phases. The finishing phase, once FinishPlayoffs has set its flag and the reward is
	/// handed out, advances or repeats the league. Otherwise it records the latest playoff game and
	/// checks the end conditions.
	/// </summary>
	private void UpdatePlayoffs()
	{
		bool isNewMapUnlocked = false;
		bool isFinalMap = false;
		bool didQualify = false;

		//Finish the playoffs if the player completed the the required playoff games OR (has the minimum requirement AND ran out of lobes)
		if (Game.instance._isPlayoffsFinishing && Game.userInfo.playoffRewardHasDistributed == 1)
		{
			// With enough xp the map index advances, clamped to the last map. When already on the
			// last map the index stays put and that map's results are reset, so its season is
			// played again. didQualify is true only when every playoff game was won.
			if (Game.userInfo.levelXp >= this._currentMap._xpNeededToLevelUp)
			{
				isFinalMap = (Game.userInfo.hiUnlockedMapIdx == this._mapSchedules.Count - 1);
				Game.userInfo.hiUnlockedMapIdx = Mathf.Min(Game.userInfo.hiUnlockedMapIdx + 1, this._mapSchedules.Count - 1);

				int playoffWins = Game.userInfo.GetTotalPlayoffWinsForMap(this._currentMap._id);
				int playoffLosses = Game.userInfo.GetTotalPlayoffLossesForMap(this._currentMap._id);

				if (playoffWins >= this._currentMap._playoffGameInfos.Count)
				{
					didQualify = true;
				}
				else if (playoffLosses >= this._currentMap._playoffConfig._maxLostAllowed)
				{
					didQualify = false;
				}

				Game.analyticsManager.AM_LevelUp(Game.userInfo.levelXp, this._currentMap._xpNeededToLevelUp, Game.userInfo.hiUnlockedMapIdx);

				Game.userInfo.levelXp = 0;
				Game.userInfo.SaveUserInfo();

				isNewMapUnlocked = true;

				//re-trigger playoffs of new map
				if (isFinalMap)
				{
					foreach (MapGame game in this._currentMap._games)
					{
						Game.userInfo.SetGameResult(this._currentMap._id, game._gameInfo._id, GameInfo.eResult.PENDING);
					}
					Game.userInfo.ClearPlayoffGameResultsForMap(this._currentMap._id);
				}
			}
			else
			{
				//re-do the season if player doesn't reach required xp for moving on

				foreach (MapGame game in this._currentMap._games)
				{
					Game.userInfo.SetGameResult(this._currentMap._id, game._gameInfo._id, GameInfo.eResult.PENDING);
				}
				Game.userInfo.ClearPlayoffGameResultsForMap(this._currentMap._id);
			}

			// The flags are cleared before UpdateCurrentMap runs again; otherwise that call would
			// route straight back into this method.
			Game.instance._isPlayoffsFinishing = false;
			Game.instance._isPlayoffMode = false;

			Game.userInfo.playoffRewardHasDistributed = 0;

			// update current map
			this.UpdateCurrentMap();

			Game.Tutorial.HandleLeagueStart(Game.userInfo.hiUnlockedMapIdx, isFinalMap, didQualify, isNewMapUnlocked);
			return;
		}

		// A finished game is added as a playoff result, and the record is cleared whether or not
		// it was pending.
		if (Game.currentGameInfo != null)
		{
			if (Game.currentGameInfo.result != GameInfo.eResult.PENDING)
			{
				Game.userInfo.AddPlayoffGameResult(this._currentMap._id, Game.currentGameInfo._id, Game.currentGameInfo.result);
			}
			Game.userInfo.clearRecordOfLastGame();
		}
		else
		{
			/************* Expire unfinished game (PLAYER side game exited) *************/
			bool allowCheck = true;
			// A leftover playoff record on this map is scored like a regular game: strictly higher
			// home score wins, and -1 scores count as a loss. Both outcomes are logged to
			// analytics, with a 0-1 score and the abandoned flag in the -1 case.
			if (allowCheck && Game.userInfo.anyRecordOfLastGame())
			{
				Debug.LogWarning("MainScreen - UpdatePlayoffs - Find unfinished game : " + Game.userInfo.printStartedGameInfo());

				int lastGameMapId = Game.userInfo.mapOfStartedGame;
				int lastGameId = Game.userInfo.idOfStartedGame;
				bool inPlayoff = (Game.userInfo.hasStartedaPlayoffGame == 1);

				if (lastGameMapId == this._currentMap._id && inPlayoff)
				{
					Debug.LogWarning("MainScreen - fail the playoff game of map: " + lastGameMapId + " game: " + lastGameId);

					int scoreOfPlayer = Game.userInfo.homeScoreOfStartedGame;
					int scoreOfEnemy = Game.userInfo.awayScoreOfStartedGame;

					if (scoreOfPlayer != -1 && scoreOfEnemy != -1)
					{
						if (scoreOfPlayer > scoreOfEnemy)
						{
							Game.userInfo.AddPlayoffGameResult(this._currentMap._id, lastGameId, GameInfo.eResult.WIN);
						}
						else
						{
							Game.userInfo.AddPlayoffGameResult(this._currentMap._id, lastGameId, GameInfo.eResult.LOSS);
						}

						Game.analyticsManager.AM_PlayoffGameEnded(lastGameMapId, lastGameId, Game.userInfo.amLineup, scoreOfPlayer, scoreOfEnemy, null, false);

					}
					else
					{
						Game.userInfo.AddPlayoffGameResult(this._currentMap._id, lastGameId, GameInfo.eResult.LOSS);
						Game.analyticsManager.AM_PlayoffGameEnded(lastGameMapId, lastGameId, Game.userInfo.amLineup, 0, 1, null, true);
					}
				}
			}
			Game.userInfo.clearRecordOfLastGame();
		}

		int totalLostPlyoff = Game.userInfo.GetTotalPlayoffLossesForMap(this._currentMap._id);
		int totalWinsPlyoff = Game.userInfo.GetTotalPlayoffWinsForMap(this._currentMap._id);

		// For example, with two losses allowed and three playoff games, either two losses or three
		// wins end the playoffs.
		if (totalLostPlyoff >= this._currentMap._playoffConfig._maxLostAllowed || totalWinsPlyoff >= this._currentMap._playoffGameInfos.Count)
		{
			this.FinishPlayoffs();
			return;
		}

		this.UpdateMap();
		Game.mainScreen.gameinfo.UpdateDisplay(this._currentMap.nextGame._gameInfo);
		Game.mainScreen.gameinfo.UpdateUserInfo();
		Game.mainScreen._bottomMenu.UpdateNewStoreItemIndicator();

		// The playoff intro starts only on the first playoff game (next game id 0) with no losses
		// yet, from map index 1 upward.
		if (Game.userInfo.hiUnlockedMapIdx >= 1 && this._currentMap.nextGame._gameInfo._id == 0 && Game.userInfo.GetTotalPlayoffLossesForMap(this._currentMap._id) == 0)
		{
			Game.StoryManager.StartPlayoffs(this._currentMap._playoffConfig._maxLostAllowed, this._currentMap._playoffGameInfos.Count);
		}
	}

	/// <summary>
	/// The reward list holds the starting bonus, the reward of each won game, and for the last
	/// playoff game either the winner reward or a consolation reward. didQualify depends only on
	/// the last game's result.
	/// </summary>
	public void FinishPlayoffs()
	{
		bool didQualify = false;

		if (this._currentMap == null)
		{
			Debug.LogError("_currentMap shouldnt be null here");
			return;
		}

		//Log rewards accumulated through playoffs
		var overallRewards = new List<RM_Reward>();

		//Add bonus reward for starting playoffs
		overallRewards.Add(Game.rewardManager.GetRewardOfStartingPlayoff(Game.userInfo.hiUnlockedMapIdx));

		for (int i = 0; i < this._currentMap._playoffGameInfos.Count; i++)
		{
			GameInfo info = this._currentMap._playoffGameInfos[i];
			bool didWin = Game.userInfo.IsPlayoffGameWon(this._currentMap._id, info._id);

			if (didWin)
			{
				RM_Reward gameReward = Game.rewardManager.GetRewardOfPlayoffGame(this._currentMap._id, info._id, Game.userInfo.GetPlayersOwned());
				overallRewards.Add(gameReward);

				if (i == this._currentMap._playoffGameInfos.Count - 1)
				{
					//Only player that won ALL games will get winning reward
					RM_Reward totalReward = Game.rewardManager.GetRewardOfPlayoff(true, Game.userInfo.hiUnlockedMapIdx, Game.userInfo.GetPlayersOwned());
					overallRewards.Add(totalReward);
					didQualify = true;
				}
			}
			else
			{
				//Player that lost the final game will get a consolation reward
				if (i == this._currentMap._playoffGameInfos.Count - 1)
				{
					RM_Reward totalReward = Game.rewardManager.GetRewardOfPlayoff(false, Game.userInfo.hiUnlockedMapIdx, Game.userInfo.GetPlayersOwned());
					overallRewards.Add(totalReward);
					didQualify = false;
				}
			}
		}

		// Rewards are summed into one, starting from zero values; missing parts are skipped and
		// card lists are joined. For example, 100 and 50 coins give 150.
		var finalPlayoffReward = new RM_Reward();
		finalPlayoffReward.instanceReward = new RM_InstanceReward(0, 0, 0);
		finalPlayoffReward.lockerReward = new RM_LockerReward(0, 0, 0, new List<RM_Card>());

		foreach (var reward in overallRewards)
		{
			if (reward.instanceReward != null)
			{
				finalPlayoffReward.instanceReward.coins += reward.instanceReward.coins;
				finalPlayoffReward.instanceReward.gems += reward.instanceReward.gems;
				finalPlayoffReward.instanceReward.xps += reward.instanceReward.xps;
			}

			if (reward.lockerReward != null)
			{
				finalPlayoffReward.lockerReward.coins += reward.lockerReward.coins;
				finalPlayoffReward.lockerReward.gems += reward.lockerReward.gems;

				if (reward.lockerReward.cards != null)
				{
					finalPlayoffReward.lockerReward.cards.AddRange(reward.lockerReward.cards);
				}
			}
		}

		int playOffloses = Game.userInfo.GetTotalPlayoffLossesForMap(this._currentMap._id);
		int playoffWins = Game.userInfo.GetTotalPlayoffWinsForMap(this._currentMap._id);

		Game.analyticsManager.AM_PlayoffEnded(this._currentMap._id, playoffWins, playOffloses, didQualify, finalPlayoffReward, Game.userInfo.amLineup);

		Game.currentGameInfo = null;

		// Once the reward is given, this flag makes the next UpdateCurrentMap call go into
		// UpdatePlayoffs' finishing branch, where the league advances or the season repeats.
		Game.instance._isPlayoffsFinishing = true;


		UIPlayoffWin playoffFinishPopup = this._playoffWinScreen.GetComponent<UIPlayoffWin>();

		// The callback of the chest screen sets playoffRewardHasDistributed to 1, which
		// UpdatePlayoffs needs before it finishes. When the reward was already handed out,
		// UpdateCurrentMap runs instead, and with playoff mode still on it reaches that finishing
		// branch.
		if (Game.userInfo.playoffRewardHasDistributed == 0)
		{
			if (didQualify)
			{
				Game.Tutorial.tutController.StartStory(
					Game.mainScreen._tutManager.stories.PO_REWARD_WIN,
					"PO_REWARD_WIN"
				);
				playoffFinishPopup.Show(true);
				// An earlier call's listener is removed first, so a tap hands out only this reward.
				UnityEngine.UI.Button playoffWinButton = this._playoffWinScreen.GetComponent<UnityEngine.UI.Button>();
				playoffWinButton.onClick.RemoveAllListeners();
				playoffWinButton.onClick.AddListener(() =>
				{
					this._playoffWinScreen.SetActive(false);
					Game.mainScreen._chestOpenScreen.Show(finalPlayoffReward, false, true, () => {
						Game.userInfo.playoffRewardHasDistributed = 1;
					}, UIChestOpenScreen.GachaVisualMode.LockerMode);
				});
			}
			else
			{
				Game.Tutorial.tutController.StartStory(
					Game.mainScreen._tutManager.stories.PO_REWARD_LOSS,
					"PO_REWARD_LOSS"
				);
				playoffFinishPopup.Show(false);
				// On a loss the reward opens from the tutorial controller's next-frame button,
				// which also moves the story to its next panel.
				Game.Tutorial.tutController.nextFrameButton.onClick.AddListener(() =>
				{
					this._playoffWinScreen.SetActive(false);
					Game.mainScreen._chestOpenScreen.Show(finalPlayoffReward, false, true, () => {
						Game.userInfo.playoffRewardHasDistributed = 1;
					}, UIChestOpenScreen.GachaVisualMode.LockerMode);

					Game.Tutorial.tutController.NextPanel();
				});
			}

			this.TopStrip.UpdateDisplay();
		}
		else
		{
			this.UpdateCurrentMap();
		}
	}

	protected void OnDisable()
	{
		Game.mainScreen = null;

		Resources.UnloadUnusedAssets();
		GC.Collect();
	}

	//Change scene
	public void ChangeScene(string sceneName)
	{
		Application.LoadLevel(sceneName);
	}

	public void OnPlayPressed()
	{
		// The next game's info, from Clone, becomes Game.currentGameInfo, whose result
		// UpdateCurrentMap and UpdatePlayoffs read. The lineup is then loaded and shown against
		// the CPU roster.
		Game.currentGameInfo = this._currentMap.nextGame._gameInfo.Clone();
		Game.userInfo.LoadLineup();

		this._feLineup.Show(Game.userInfo.lineup, Game.currentGameInfo._cpuRoster);
	}

	public MapSchedule currentMap
	{
		get
		{
			return this._currentMap;
		}
	}

	public UITopStrip TopStrip
	{
		get
		{
			return this._topStrip;
		}
	}

	public UIGameInfo gameinfo
	{
		get
		{
			return this._gameInfo;
		}
	}

	// Messages
	public void OpenMessages(Action callback = null)
	{
		// The callback runs only when the panel exists.
		if (this._newAndMessagesInstance != null)
		{
			this._newAndMessagesInstance.SetActive(true);
			if (callback != null)
			{
				callback();
			}
		}
	}

	// PopupWindow
	public Modal PopupWindow
	{
		get
		{
			// The popup is created under _container on first access, and GetComponent runs on
			// every read. With neither an instance nor a prefab, a warning is logged and null is
			// returned.
			if (this._popupWindowInstance != null)
			{
				return this._popupWindowInstance.GetComponent<Modal>();
			}
			else if (this.popupWindowPrefab != null)
			{
				this._popupWindowInstance = Instantiate(this.popupWindowPrefab, this._container);
				return this._popupWindowInstance.GetComponent<Modal>();
			}
			else
			{
				Debug.LogWarning("Missing Pop-up window instance and prefab reference");
				return null;
			}
		}
	}

	public bool SwipeEnabled
	{
		get
		{
			return this._swipeEnabled;
		}
		set
		{
			this._swipeEnabled = value;
		}
	}
}
