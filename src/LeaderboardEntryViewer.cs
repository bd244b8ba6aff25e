/*
 * Shows one leaderboard entry's saved lineup as player cards with summed team stats. Awake indexes
 * the inspector cards by position. Show rebuilds a six-player lineup from the entry's saved ids
 * and levels, then fills the matching cards and totals attack, defence and energy. When the saved
 * lineup is empty, Show does nothing, so the panel keeps whatever it showed before.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardEntryViewer : MonoBehaviour {
    //members
    public Text _teamName;
	public Text _attackValue;
	public Text _defenceValue;
	public Text _energyValue;

	public List<FePlayerCard> _lineupCards = new List<FePlayerCard>();

	/// <summary>
	/// Filled in Awake from _lineupCards; Add throws if two cards share a position, so each card's
	/// pos must be unique.
	/// </summary>
	protected Dictionary<PlayerInfo.ePosType ,FePlayerCard> _lineupCardsByPos = new Dictionary<PlayerInfo.ePosType, FePlayerCard>();

    // Use this for initialization

	protected void Awake()
	{
		_lineupCardsByPos.Clear();
		foreach (FePlayerCard card in _lineupCards) {
			_lineupCardsByPos.Add (card.pos, card);
		}
	}

	void Start () {
    
    }
	
	public void Show(LeaderboardEntry entry) {
		List<PlayerInfo> lineup = getLineUp(entry);
		// A null lineup means the entry had no saved left wing and centre; the viewer is then
		// neither shown nor hidden.
		if (lineup != null && lineup.Count > 0) {
			this.gameObject.SetActive (true);
			if (_teamName != null) {
				_teamName.text = entry.UserName;
			}
			UpdateCards (lineup);
			UpdateStats (lineup);
		}
    }
	public void Hide () {
		this.gameObject.SetActive (false);
    }
	private List<PlayerInfo> getLineUp(LeaderboardEntry entry) {
		TeamLineUp save = entry.LbInfo.lineUp;
		// Only the left wing and centre ids are tested; if either is nonzero, all six slots are
		// looked up.
		if (save.lw_id == 0 && save.c_id == 0) {
			// no lineup was set to skip
			return null;
		}

		List<PlayerInfo> lineup = new List<PlayerInfo> ();

		PlayerInfo player;
		player = Game.playerDB.GetPlayerByIdx (save.lw_id).Clone ();
		player._level = save.lw_lvl;
		player.currentPosType = PlayerInfo.ePosType.LW;
		lineup.Add (player);

		player = Game.playerDB.GetPlayerByIdx (save.c_id).Clone ();
		player._level = save.c_lvl;
		player.currentPosType = PlayerInfo.ePosType.C;
		lineup.Add (player);

		player = Game.playerDB.GetPlayerByIdx (save.rw_id).Clone ();
		player._level = save.rw_lvl;
		player.currentPosType = PlayerInfo.ePosType.RW;
		lineup.Add (player);

		player = Game.playerDB.GetPlayerByIdx (save.ld_id).Clone ();
		player._level = save.ld_lvl;
		player.currentPosType = PlayerInfo.ePosType.LD;
		lineup.Add (player);

		player = Game.playerDB.GetPlayerByIdx (save.rd_id).Clone ();
		player._level = save.rd_lvl;
		player.currentPosType = PlayerInfo.ePosType.RD;
		lineup.Add (player);

		player = Game.playerDB.GetPlayerByIdx (save.g_id).Clone ();
		player._level = save.g_lvl;
		player.currentPosType = PlayerInfo.ePosType.G;
		lineup.Add (player);

		return lineup;
	}
	private void UpdateCards(List<PlayerInfo> lineup)
	{
		// Every card first has its animation stopped and its disabled mask hidden, even a card
		// with no player in this lineup.
		SetCardsActive (_lineupCards);

		foreach (PlayerInfo player in lineup) {
			if (_lineupCardsByPos.ContainsKey (player.currentPosType)) {
				_lineupCardsByPos [player.currentPosType].Init (player, false, false);
				_lineupCardsByPos [player.currentPosType].gameObject.SetActive (true);
			}
		}

	}
	private void SetCardsActive(List<FePlayerCard> Cards)
	{
		foreach (FePlayerCard card in Cards) {
			card.gameObject.GetComponent<Animation> ().Stop();
			card._disabledMask.gameObject.SetActive (false);
		}
	}

	private void UpdateStats(List<PlayerInfo> lineup) {
		int att = 0;
		int def = 0;
		int nrg = 0;
		foreach (var v in lineup) {
			// Each stat is cast to int before it is added, so fractional stats lose their fraction
			// per player: 10.7 and 5.6 give 15.
			att += (int)v._attack;
			def += (int)v._defense;
			nrg += (int)v._health;
		}
		if (_attackValue != null) {
			_attackValue.text = att.ToString ();
		}
		if (_defenceValue != null) {
			_defenceValue.text = def.ToString ();
		}
		if (_energyValue != null) {
			_energyValue.text = nrg.ToString ();	
		}
	}
}
