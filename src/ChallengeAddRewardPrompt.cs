/*
 * Lets an operator append a bonus reward to a challenge's game mode and hand the changed challenge
 * back through a callback. Init stores the challenge and callback, lists the existing rewards
 * sorted by the game win that releases them, and shows the panel. DidClickAddReward parses and
 * checks the input fields, adds a reward with a fresh GUID, invokes the callback and hides the
 * panel. Init must run before DidClickAddReward, which reads the stored challenge.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class ChallengeAddRewardPrompt : MonoBehaviour
{
    public Text CurrentRewardJsonText;
    public InputField GameNumberInputField;
    public InputField RewardTypeInputField;
    public InputField RewardAmountInputField;
    public InputField RewardLockerIdInputField;
    public InputField RewardLockerLeagueInputField;

    Challenge _challenge;
    Action<Challenge> _addAction;

    public void Init(Challenge challenge, Action<Challenge> addAction)
    {
        _challenge = challenge;
        _addAction = addAction;

        UpdateUi();

        gameObject.SetActive(true);
    }

    void UpdateUi()
    {
        // With no reward list the text is left as it was, not cleared.
        if (_challenge.GameMode.Rewards == null)
            return;
        var builder = new StringBuilder();
        // The index is the position in release order, not in the list: rewards at wins 5 and 2
        // show as "Reward 0 … 2" and "Reward 1 … 5".
        var orderedRewards = _challenge.GameMode.Rewards.OrderBy(x => x.ReleaseAtGameWin);
        var index = 0;
        foreach (var reward in orderedRewards)
        {
            builder.Append(string.Format("Reward {0} Release at game win: {1}\n", index, reward.ReleaseAtGameWin));
            index++;
        }

        CurrentRewardJsonText.text = builder.ToString();
    }
    public void DidClickAddReward()
    {
        // int.Parse throws on empty or non-numeric text, ending the click without adding anything.
        var gameWinToRelease = int.Parse(GameNumberInputField.text);
        // A value equal to NumberOfGames passes; no lower bound is checked.
        if (gameWinToRelease > _challenge.GameMode.NumberOfGames)
        {
            Debug.LogError("win release mustn't be greater than total number of games!");
            return;
        }
        // Any integer is cast to the enum; only NoPrize is rejected here.
        var rewardType = (BonusRewardType)int.Parse(RewardTypeInputField.text);
        if (rewardType == BonusRewardType.NoPrize)
        {
            Debug.LogError("Bonus Reward type is set to NoPrize -- set a valid number.");
            return;
        }
        // Locker prizes always get amount 1 and ignore the amount field; other types ignore the
        // locker fields and keep IDs of 0.
        var rewardAmount = rewardType == BonusRewardType.LockerPrize ? 1 : int.Parse(RewardAmountInputField.text);
        var lockerId = rewardType == BonusRewardType.LockerPrize ? int.Parse(RewardLockerIdInputField.text) : 0;
        var lockerLeagueId = rewardType == BonusRewardType.LockerPrize ? int.Parse(RewardLockerLeagueInputField.text) : 0;

        // Checked before the reward list is touched, so the challenge stays unchanged when there
        // is no receiver.
        if (_addAction == null)
        {
            Debug.LogError("Action is null.");
            return;
        }
        if(_challenge.GameMode.Rewards == null)
            _challenge.GameMode.Rewards = new List<ChallengeReward>();
        var guid = Guid.NewGuid().ToString();
        _challenge.GameMode.Rewards.Add(new ChallengeReward()
        {
            Id = guid,
            ReleaseAtGameWin = gameWinToRelease,
            BonusRewardType = rewardType,
            BonusRewardAmount = rewardAmount,
            LockerId = lockerId,
            LockerLeagueId = lockerLeagueId,
        });

        _addAction.Invoke(_challenge);

        gameObject.SetActive(false);
    }

    public void DidClickCancel()
    {
        gameObject.SetActive(false);
    }

}
