/*
 * Serializable wrapper that holds a list of GameInfo records.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class GameInfoExtTable
{
	public List<GameInfo> list;
}
