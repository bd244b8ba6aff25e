using System;
using System.Collections.Generic;

namespace Challenges
{
    /// <summary>
    /// Kind of challenge; stored as a number.
    /// </summary>
    public enum ModeType
    {
        Classic
    }
}

/// <summary>
/// The rules of a challenge: how many games, losses and rounds, the CPU difficulty, the end
/// reward ranges and the per-win bonus rewards.
/// </summary>
[Serializable]
public class GameMode
{
    public Challenges.ModeType Type;
    public int NumberOfGames;
    public int MaxLossesPermitted;
    public int NumberOfRounds;
    public int RoundTimeLimit;
    public int MinParticipantRequired;
    public int MaxGoldReward;
    public ChallengeDifficulty ChallengeDifficulty;
    public RewardParameters RewardParameters;
    public List<ChallengeReward> Rewards = new List<ChallengeReward>();

    public string DisplayText()
    {
        return string.Format("{0}: {1} games, {2} losses permitted, {3} rounds, {4} s per round, {5} participants min, {6} gold max, {7} bonus rewards",
            Type, NumberOfGames, MaxLossesPermitted, NumberOfRounds, RoundTimeLimit, MinParticipantRequired, MaxGoldReward,
            Rewards != null ? Rewards.Count : 0);
    }

    /// <summary>
    /// The gold cap of the end reward; 0 or less means no cap.
    /// </summary>
    public int GetMaxGoldReward()
    {
        return MaxGoldReward > 0 ? MaxGoldReward : int.MaxValue;
    }

    /// <summary>
    /// Reads a type name as written by Type.ToString() (any case); an unknown name gives Classic.
    /// </summary>
    public static Challenges.ModeType GetGameType(string text)
    {
        Challenges.ModeType type;
        return Enum.TryParse(text != null ? text.Trim() : "", true, out type) ? type : Challenges.ModeType.Classic;
    }
}
