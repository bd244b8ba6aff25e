/*
 * Shows one challenge and offers actions on it. It fills labels from the challenge, builds one row
 * per reward sorted by the game win that releases it, and forwards edit, delete and add-reward
 * actions to its delegate. It is also the rows' delegate, so a row's delete click comes back here
 * and is checked before being passed on. Every action is refused with a log while the challenge is
 * deleted or live.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class ChallengeDetail : MonoBehaviour, ChallengeRewardItem.IChallengeRewardItem
{
    public Text ChallengeTitle;
    public Text ChallengeId;
    public Text ChallengeIsLive;
    public Text ChallengeIsDeleted;
    public Text ChallengeRegion;
    public Text ChallengeDate;
    public Text ChallengeGameMode;
    public Button EditButton;
    public Button AddRewardButton;
    public Button DeleteChallengeButton;
    public GameObject RewardItem;
    public Transform RewardItemParent;
    
    private Challenge _challenge;

    public interface IChallengeDetailDelegate
    {
        void DidClickEditChallenge(Challenge challenge);
        void DidClickDeleteChallenge(Challenge challenge);
        void DidClickAddReward(Challenge challenge);
        void DidClickDeleteChallengeReward(Challenge challenge, ChallengeReward reward);
    }
    private IChallengeDetailDelegate _delegate;
    
    public void Init(Challenge challenge, IChallengeDetailDelegate @delegate)
    {
        _delegate = @delegate;
        _challenge = challenge;
        
        SetupUi();
        gameObject.SetActive(true);
    }

    /// <summary>
    /// GameMode and GameMode.Rewards must be non-null, because both are read directly.
    /// </summary>
    private void SetupUi()
    {
        ChallengeTitle.text = _challenge.DisplayName;
        ChallengeId.text = $"Challenge Id: {_challenge.Id}";
        ChallengeIsLive.text = $"Is Live: {_challenge.IsLive()}";
        ChallengeIsDeleted.text = $"Is Deleted: {_challenge.IsDeleted}";
        ChallengeRegion.text = $"Region: {_challenge.Region}";
        ChallengeDate.text = $"Start Date: {MathUtil.UnixTimestampToDateTime(_challenge.StartDate).DateTime} \nEnd Date: {MathUtil.UnixTimestampToDateTime(_challenge.EndDate).DateTime}";
        ChallengeGameMode.text = _challenge.GameMode.DisplayText();

        // Old rows are destroyed before new ones are built, so calling Init again does not stack
        // rows. Destroy takes effect at the end of the frame, so old and new rows coexist briefly.
        ClearRewardTable();
        var sortedRewards = _challenge.GameMode.Rewards.OrderBy(x => x.ReleaseAtGameWin);
        int idx = 0;
        foreach (ChallengeReward rewardItem in sortedRewards)
        {
            GameObject prefab = Object.Instantiate(RewardItem, RewardItemParent, false);
            ChallengeRewardItem challengeRewardItem = prefab.GetComponent<ChallengeRewardItem>();
            // idx is the position in sorted order, not in the stored list: rewards at wins 5, 2
            // and 8 appear as rows 0, 1 and 2 for wins 2, 5 and 8.
            challengeRewardItem.Init(idx, rewardItem, this);
            idx += 1;
        }
    }

    private void ClearRewardTable()
    {
        foreach (var childRow in RewardItemParent.GetComponentsInChildren<ChallengeRewardItem>())
        {
            Object.Destroy(childRow.gameObject);
        }
    }

    public string CurrentChallengeId()
    {
        // Still returns the last challenge after Deinit, because Deinit only hides the panel.
        return _challenge == null ? null : _challenge.Id;
    }

    public void Deinit()
    {
        gameObject.SetActive(false);
    }
    
    public void DidClickEditChallenge()
    {
        // The same live-or-deleted guard precedes every delegate call, so this panel never asks
        // the delegate to change such a challenge.
        if (_challenge.IsDeleted || _challenge.IsLive())
        {
            Debug.LogError("This challenge is already live, or is deleted cannot alter rewards");
            return;
        }
        _delegate.DidClickEditChallenge(_challenge);
    }

    public void DidClickDeleteChallenge()
    {
        if (_challenge.IsDeleted || _challenge.IsLive())
        {
            Debug.LogError("This challenge is already live, or is deleted cannot alter rewards");
            return;
        }
        _delegate.DidClickDeleteChallenge(_challenge);
    }
    
    public void DidClickAddReward()
    {
        if (_challenge.IsDeleted || _challenge.IsLive())
        {
            Debug.LogError("This challenge is already live, or is deleted cannot alter rewards");
            return;
        }
        _delegate.DidClickAddReward(_challenge);
    }

    public void DidClickDelete(ChallengeReward reward)
    {
        if (_challenge.IsDeleted || _challenge.IsLive())
        {
            Debug.LogError("This challenge is already live, or is deleted cannot alter rewards");
            return;
        }
        _delegate.DidClickDeleteChallengeReward(_challenge, reward);
    }
}
