/*
 * Builds the pre-match lineup. Show spawns a card for each user player and each CPU roster entry,
 * building each CPU PlayerInfo from the player database with the roster's level and position. It
 * then updates team stats and broadcasts the CPU lineup through a static event. For special games
 * and scout reports it shows the info button and opens the event panel, building it the first
 * time. Hide closes that panel, OnDisable destroys the cards, and OnPlayPressed records the game
 * and loads the gameplay scene.
 */
using System.Collections.Generic;
using GameSparks.Core;
using UnityEngine;

public class FeLineup : MonoBehaviour
{
	public delegate void UpdateCPUHandler(List<PlayerInfo> cpuLineup);
	/// <summary>
	/// Because the event is static, subscribers receive every CPU lineup broadcast by any instance.
	/// UpdateCPUStats does nothing when there are no subscribers.
	/// </summary>
	public static event UpdateCPUHandler OnCPUUpdate;

	[SerializeField] private EventInfoController _eventsController;
	
	[SerializeField] private Transform _userLineupParentTransform;
	[SerializeField] private Transform _cpuLineupParentTranform;
	[SerializeField] private GameObject _matchUpCardPrefab;
	
	[SerializeField] private List<FePlayerCard> _userCards = new List<FePlayerCard>();
	[SerializeField] private List<FePlayerCard> _cpuCards = new List<FePlayerCard>();
	protected List<FePlayerCard> _swapCards = new List<FePlayerCard>();
	protected FePlayerCard _selectedCard = null;
	
	public UIGameInfo _uiGameInfo;

	public TextureRecolorer _awayRecolorer;
	public TextureRecolorer _homeRecolorer;

	[SerializeField] private GameObject _gameInfoButton;

	protected List<PlayerInfo> _userPlayers;

	private bool hasShownGameInfo;

	public static void UpdateCPUStats(List<PlayerInfo> cpuLineup)
	{
		if (OnCPUUpdate != null)
		{
			OnCPUUpdate(cpuLineup);
		}
	}

	/// <summary>
	/// Show only appends to the card lists, so destroying and clearing them here stops a later Show
	/// from adding a second set.
	/// </summary>
	private void OnDisable()
	{
		ClearCards();
	}

	private void ClearCards()
	{
		foreach (FePlayerCard card in _userCards)
		{
			Destroy(card.gameObject);
		}

		foreach (FePlayerCard card in _cpuCards)
		{
			Destroy(card.gameObject);
		}

		_userCards.Clear();
		_cpuCards.Clear();
	}

	public void Show(List<PlayerInfo> userPlayers, List<RosterInfo> cpuPlayers)
	{
		gameObject.SetActive(true);

		_userPlayers = userPlayers;

		if (_uiGameInfo != null)
		{
			_uiGameInfo.UpdateDisplay(Game.currentGameInfo);
		}

		foreach (PlayerInfo thisPlayer in _userPlayers)
		{
			FePlayerCard card = Instantiate(_matchUpCardPrefab, _userLineupParentTransform, false).GetComponent<FePlayerCard>();

			card.Init(thisPlayer);

			_userCards.Add(card);
		}

		List<PlayerInfo> cpuLineup = new List<PlayerInfo>();
		if (cpuPlayers != null)
		{
			foreach (RosterInfo thisRosterPlayer in cpuPlayers)
			{
				PlayerInfo thisPlayer = Game.playerDB.GetPlayerByIdx(thisRosterPlayer.idx).Clone();
				// Level and both position fields come from the roster entry and are set before
				// InitValues is called.
				thisPlayer._level = thisRosterPlayer.level;
				thisPlayer._posType = thisRosterPlayer.pos;
				thisPlayer.currentPosType = thisRosterPlayer.pos;

				thisPlayer.InitValues();

				FePlayerCard card = Instantiate(_matchUpCardPrefab, _cpuLineupParentTranform, false).GetComponent<FePlayerCard>();

				card._isShowCPUAttack = true;

				card.Init(thisPlayer);

				_cpuCards.Add(card);
				cpuLineup.Add(thisPlayer);
			}
		}
		
		_uiGameInfo.SetNextCpuTeamLogo(Game.currentGameInfo._teamLogoIdx, Game.currentGameInfo._teamJerseyIdx);
        UICardsScreen.UpdateTeamStats(_userPlayers);

		UpdateCPUStats(cpuLineup);

		_gameInfoButton.SetActive(false);

		// Show the event info each time the lineup opens
		if (Game.currentGameInfo.isSpecialGame || Game.currentGameInfo.isScoutReport)
		{
			_gameInfoButton.SetActive(true);

			// Only a closed panel is toggled, so this call always opens it. Until Init has set
			// Built, passing true builds the contents instead of playing the icon change
			// animation.
			if (!_eventsController.IsOpen)
			{
				if (_eventsController.Built)
				{
					_eventsController.ShowGamePlayInfo();
				}
				else
				{
					_eventsController.ShowGamePlayInfo(true);
				}
			}
		}
	}

	public void Hide()
	{
		gameObject.SetActive(false);
		// Toggling an open panel closes it, so the next Show finds it closed and opens it again.
		if (_eventsController.IsOpen)
		{
			_eventsController.ShowGamePlayInfo();
		}
	}

	public void OnPlayPressed()
	{
		Game.userInfo.trackNextGame(Game.userInfo.hiUnlockedMapIdx, Game.currentGameInfo._id, Game.instance._isPlayoffMode);
		Game.analyticsManager.AM_resetInGameStatsCollector();
		Game.analyticsManager.AM_resetInGameBoardAttackStatsCollector();

		Game.FeAudioManager.FadeOutMusic();

		Game.LoadScene(Game.mainScreen._gameplaySceneName);
	}

	public void OnShowGamePlayInfoPressed()
	{
		_eventsController.ShowGamePlayInfo();
	}
}
