using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class BattleZone {
	/// <summary>
	/// The zone's z and the player slots it can hold; slot count sets maxOpponents.
	/// </summary>
	public float zPos;
  // 'maxOpponents' is the size of a _players List
	public List<BattlePlayerInfo> _players = new List<BattlePlayerInfo>();

	public int maxOpponents {
		get {
			return _players.Count;
		}
	}
}
