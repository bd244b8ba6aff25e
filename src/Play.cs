/*
 * Samples a random yardage and clock time for a play by passing a random score in 0 to MAX_SCORE
 * through a SimpleCurve and rounding the result.
 */
using UnityEngine;
using System;

public class Play 
{
	public const float MAX_SCORE = 100f;

	public SimpleCurve yardageCurve = new SimpleCurve(0, -1, MAX_SCORE, 15);
	public SimpleCurve timeCurve = new SimpleCurve(0, 15, MAX_SCORE, 35);

	public int GetYardage()
	{
		return Mathf.RoundToInt(yardageCurve.GetValue(UnityEngine.Random.Range(0f, MAX_SCORE)));
	}

	public TimeSpan GetTimeUsed()
	{
		float val = timeCurve.GetValue(UnityEngine.Random.Range(0f, MAX_SCORE));
		return new TimeSpan(0, 0, Mathf.RoundToInt(val));
	}
}
