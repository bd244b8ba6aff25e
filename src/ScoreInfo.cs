/*
 * Holds one game's scores, shootout results, period, clock and shot list, and derives shootout
 * status and goal counts from them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class ScoreInfo
{
	public const int MINS_PER_PERIOD = 20;

	public int homeScore;

	public List<Minigame.eMinigameResult> homeShootoutResults = new List<Minigame.eMinigameResult>();

	public int awayScore;

	public List<Minigame.eMinigameResult> awayShootoutResults = new List<Minigame.eMinigameResult>();

	public int period = 1;

	public TimeSpan remainingTime = new TimeSpan(0, MINS_PER_PERIOD, 0);

	public readonly List<ShotOnNet> ShotsOnNet = new List<ShotOnNet>();


	public bool isShootout
	{
		get
		{
			// A shootout means the score is tied after the third period.
			return this.homeScore == this.awayScore && this.period > 3;
		}
	}


	public int numUserShootoutGoals
	{
		get
		{
			int goals = 0;

			foreach (Minigame.eMinigameResult shootResult in this.homeShootoutResults)
			{
				if (shootResult == Minigame.eMinigameResult.Goal)
				{
					goals++;
				}
			}

			return goals;
		}
	}


	public int numCpuShootoutGoals
	{
		get
		{
			int goals = 0;

			foreach (Minigame.eMinigameResult shootResult in this.awayShootoutResults)
			{
				if (shootResult == Minigame.eMinigameResult.Goal)
				{
					goals++;
				}
			}

			return goals;
		}
	}


	public bool CheckForAwayShotMissed
	{
		get
		{
			if (this.ShotsOnNet.Count > 0)
			{
				try
				{
					// First throws when nothing matches, and the catch turns that into false; true
					// means at least one away shot was not a goal.
					ShotOnNet result = this.ShotsOnNet.First(shot => shot.Team == ShotOnNet.ShootingTeam.Away && shot.IsGoal != true);

					return result == null ? false : true;
				}
				catch
				{
					return false;
				}
			}
			else
			{
				return false;
			}
		}
	}


	public bool HasCrossedTimeThreshold(TimeSpan threshold)
	{
		// The threshold is checked only from the third period on; earlier periods always return
		// false.
		if (this.period < 3) return false;
		return this.remainingTime.TotalMilliseconds < threshold.TotalMilliseconds;
	}
}
