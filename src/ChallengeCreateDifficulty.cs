/*
 * First step of the challenge form chain. It holds the callback from the main form, parses twelve
 * difficulty fields into a ChallengeDifficulty on submit, and opens the reward step with both. It
 * stays visible until the callback closes every step. Init must run first, because both buttons
 * use the stored callback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ChallengeCreateDifficulty : MonoBehaviour
{
    public InputField MinAttackCoolDownField;
    public InputField MaxAttackCoolDownField;
    public InputField MinAttackScaleField;
    public InputField MaxAttackScaleField;
    public InputField MinDefenseScaleField;
    public InputField MaxDefenceScaleField;
    public InputField MinCpuBoardAttackCoolDownField;
    public InputField MaxCpuBoardAttackCoolDownField;
    public InputField MinHealthScaleField;
    public InputField MaxHealthScaleField;
    public InputField RandomCoolDownDeltaField;
    public InputField LevelCapField;
    
    public ChallengeCreateReward ChallengeCreateReward;

    private Action<ChallengeDifficulty, RewardParameters, EntranceCriteria> _handler;
    
    public void Init(Action<ChallengeDifficulty, RewardParameters, EntranceCriteria> handler)
    {
        _handler = handler;
        gameObject.SetActive(true);
    }

    public void Deinit()
    {
        _handler = null;
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Cooldowns, the random delta and the level cap parse as Int32, and the scales parse as
    /// Single. Single.Parse follows the current culture, so the expected decimal separator depends
    /// on the machine locale. Any empty or malformed field throws before the reward step opens.
    /// </summary>
    public void DidClickSubmit()
    {
        ChallengeDifficulty challengeDifficulty = new ChallengeDifficulty
        {
            MinAttackCoolDown = Int32.Parse(MinAttackCoolDownField.text),
            MaxAttackCoolDown = Int32.Parse(MaxAttackCoolDownField.text),
            MinAttackScale = Single.Parse(MinAttackScaleField.text),
            MaxAttackScale = Single.Parse(MaxAttackScaleField.text),
            MinDefenseScale = Single.Parse(MinDefenseScaleField.text),
            MaxDefenseScale = Single.Parse(MaxDefenceScaleField.text),
            MinCpuBoardAttackCoolDown = Int32.Parse(MinCpuBoardAttackCoolDownField.text),
            MaxCpuBoardAttackCoolDown = Int32.Parse(MaxCpuBoardAttackCoolDownField.text),
            MinHealthScale = Single.Parse(MinHealthScaleField.text),
            MaxHealthScale = Single.Parse(MaxHealthScaleField.text),
            RandomCooldownDelta = Int32.Parse(RandomCoolDownDeltaField.text),
            LevelCap = Int32.Parse(LevelCapField.text),
        };
        
        ChallengeCreateReward.Init(_handler, challengeDifficulty);
    }

    public void DidClickExit()
    {
        // Three nulls tell the main form's callback that the flow was abandoned; it then closes
        // all steps and stops at its difficulty check.
        _handler.Invoke(null, null, null);
    }
}
