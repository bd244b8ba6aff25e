/*
 * Pairs a gem type with a score; SortByScore_Descending orders options from highest score to
 * lowest.
 */
using UnityEngine;

public class GemOption{
	public eGemType gemType;
	public int score;

	public GemOption(eGemType gt, int sc){
		gemType = gt;
		score = sc;
	}

	public static int SortByScore_Descending(GemOption x, GemOption y){
		return x.score.CompareTo(y.score) * -1;
	}
}
