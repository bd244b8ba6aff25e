/*
 * Serializable pairing of a player position type with a local position offset.
 */
using UnityEngine;

[System.Serializable]
public class BattlePlayerInfo {
	public PlayerInfo.ePosType _pos;
	public Vector3 _localPos = Vector3.zero;
}
