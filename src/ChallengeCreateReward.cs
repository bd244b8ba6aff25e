/*
 * Middle step of the chain. It keeps the callback and the difficulty from the first step, parses
 * reward settings into RewardParameters on submit, and opens the entrance step with all of them.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class ChallengeCreateReward : MonoBehaviour
{
    public InputField BaseLockerLeagueIdField;
    public InputField BaseLockerIdField;

    public InputField MinCoinsField;
    public InputField MaxCoindsField;

    public InputField MinCardsField;
    public InputField MaxCardsField;

    public InputField MinDiamondsField;
    public InputField MaxDiamondsField;
        
    public InputField CardRarityAllocationsField;
    public InputField LegendaryWinRatioField;
        
    public InputField MinCardTypesField;
    public InputField MaxCardTypesField;
    
    public ChallengeCreateEntrance ChallengeCreateEntrance;

    private Action<ChallengeDifficulty, RewardParameters, EntranceCriteria> _handler;
    private ChallengeDifficulty _challengeDifficulty;

    public void Init(Action<ChallengeDifficulty, RewardParameters, EntranceCriteria> handler, ChallengeDifficulty challengeDifficulty)
    {
        _handler = handler;
        _challengeDifficulty = challengeDifficulty;
        gameObject.SetActive(true);
    }
    
    public void Deinit()
    {
        _handler = null;
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Card rarity probabilities are a comma-separated list of doubles: "0.6, 0.3, 0.1" gives three
    /// entries. The values are not checked to sum to 1 or to match any count, and Double.Parse
    /// follows the current culture for the decimal separator.
    /// </summary>
    public void DidClickSubmit()
    {
        var rarityAllocationText = CardRarityAllocationsField.text.Split(',');
        double[] parsedDouble = new double[rarityAllocationText.Length];
        for (int i = 0; i < rarityAllocationText.Length; i++)
        {
            string cur = rarityAllocationText[i].Trim();
            parsedDouble[i] = Double.Parse(cur);
        }
        
        // Every other field holds a single number; an empty or malformed one throws before the
        // entrance step opens, leaving this panel on screen.
        RewardParameters rewardParameters = new RewardParameters
        {
            BaseLockerId = Int32.Parse(BaseLockerIdField.text),
            BaseLockerLeagueId = Int32.Parse(BaseLockerLeagueIdField.text),
            MinCoins = Int32.Parse(MinCoinsField.text),
            MaxCoins = Int32.Parse(MaxCoindsField.text),
            MinCards = Int32.Parse(MinCardsField.text),
            MaxCards = Int32.Parse(MaxCardsField.text),
            MinDiamonds = Int32.Parse(MinDiamondsField.text),
            MaxDiamonds = Int32.Parse(MaxDiamondsField.text),
            CardRarityAllocationProbabilities = parsedDouble.ToList<double>(),
            LegendaryWinRatioThreshold = Double.Parse(LegendaryWinRatioField.text),
            MinCardTypes = Int32.Parse(MinCardTypesField.text),
            MaxCardTypes = Int32.Parse(MaxCardTypesField.text),
        };    
        
        ChallengeCreateEntrance.Init(_handler, _challengeDifficulty, rewardParameters);
    }

    public void DidClickExit()
    {
        // Passing the difficulty with a null reward makes the main callback close every step and
        // stop at its reward check.
        _handler.Invoke(_challengeDifficulty, null, null);
    }
}
