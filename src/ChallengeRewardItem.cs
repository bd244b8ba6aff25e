/*
 * One reward row inside the challenge detail. It shows its index and release win, and passes its
 * reward object to the delegate when its delete button is clicked.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChallengeRewardItem : MonoBehaviour 
{
    public Text RewardText;
    
    public interface IChallengeRewardItem
    {
        void DidClickDelete(ChallengeReward reward);
    }
    
    private int _idx;
    private ChallengeReward _reward;
    private IChallengeRewardItem _delegate;
    
    public void Init(int idx, ChallengeReward reward, IChallengeRewardItem @delegate)
    {
        this._idx = idx;
        this._reward = reward;
        this._delegate = @delegate;
        
        SetupUi();
    }

    private void SetupUi()
    {
        // Index 0 with release win 3 reads "Reward 0 Release at game win: 3".
        RewardText.text = $"Reward {_idx} Release at game win: {_reward.ReleaseAtGameWin}\n";
    }
    
    public void DidClickDelete()
    {
        _delegate.DidClickDelete(_reward);
    }
}
