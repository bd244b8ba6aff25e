/*
 * Last step of the chain. It receives the difficulty and reward built by the earlier steps, parses
 * the entrance criteria, and invokes the shared callback with all three, which completes the
 * challenge submission.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class ChallengeCreateEntrance : MonoBehaviour
{
    [Header("Entrance Cost")]
    public InputField EntranceCostInputField;

    public InputField MinXpField;
    public InputField MaxXpField;

    public InputField MinLevelField;
    public InputField MaxLevelField;
    
    private Action<ChallengeDifficulty, RewardParameters, EntranceCriteria> _handler;
    private ChallengeDifficulty _challengeDifficulty;
    private RewardParameters _rewardParameters;
    
    public void Init(Action<ChallengeDifficulty, RewardParameters, EntranceCriteria> handler, ChallengeDifficulty challengeDifficulty, RewardParameters rewardParameters)
    {
        _handler = handler;
        _challengeDifficulty = challengeDifficulty;
        _rewardParameters = rewardParameters;
        gameObject.SetActive(true);
    }
    
    public void Deinit()
    {
        _handler = null;
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Entrance cost is a comma-separated list of integers with spaces allowed: "10, 25" becomes
    /// [10, 25]. Empty text splits into one empty string, which Int32.Parse rejects by throwing.
    /// </summary>
    public void DidClickSubmit()
    {
        var entranceCostText = EntranceCostInputField.text.Split(',');
        int[] parsedInts = new int[entranceCostText.Length];
        for (int i = 0; i < entranceCostText.Length; i++)
        {
            string cur = entranceCostText[i].Trim();
            parsedInts[i] = Int32.Parse(cur);
        }
                
        EntranceCriteria entranceCriteria = new EntranceCriteria
        {
            MinXp = Int32.Parse(MinXpField.text),
            MaxXp = Int32.Parse(MaxXpField.text),
            MinLevel = Int32.Parse(MinLevelField.text),
            MaxLevel = Int32.Parse(MaxLevelField.text),
            EntranceCost = parsedInts.ToList<int>(),
        };

        _handler.Invoke(_challengeDifficulty, _rewardParameters, entranceCriteria);
    }

    public void DidClickExit()
    {
        // Exiting keeps the earlier two results and passes null criteria; the main callback does
        // not reject a null at this position.
        _handler.Invoke(_challengeDifficulty, _rewardParameters, null);
    }
}
