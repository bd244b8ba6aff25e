using System;
using System.Collections.Generic;

/// <summary>
/// Ranges of the end-of-challenge reward, scaled by the share of games won.
/// </summary>
[Serializable]
public class RewardParameters
{
    public int BaseLockerId;
    public int BaseLockerLeagueId;
    public int MinCoins;
    public int MaxCoins;
    public int MinCards;
    public int MaxCards;
    public int MinDiamonds;
    public int MaxDiamonds;
    public List<double> CardRarityAllocationProbabilities = new List<double>();
    public double LegendaryWinRatioThreshold;
    public int MinCardTypes;
    public int MaxCardTypes;
}
