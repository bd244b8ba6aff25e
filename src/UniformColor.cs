/*
 * Stores one uniform colour for a game as four floats taken straight from Color32 bytes, so the
 * channels range from 0 to 255 rather than 0 to 1.
 */
using UnityEngine;

[System.Serializable]
public class UniformColor
{
	public int __mapScheduleId = 0;
	public int __gameId = 0;
	public bool __isPlayOffGame = false;
	public UniformType __type;
	public float r;
	public float g;
	public float b;
	public float a;

	//-----------------------------------------
	public UniformColor(
		int mapScheduleId, 
		int gameId,
		bool isPlayOff,
		UniformType type,
		Color32 color)
	{
		__mapScheduleId = mapScheduleId;
		__gameId = gameId;
		__isPlayOffGame = isPlayOff;
		__type = type;
		r = color.r;
		g = color.g;
		b = color.b;
		a = color.a;
	}
}
