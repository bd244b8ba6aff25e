using Challenges.Helpers;
using Challenges.Models;
using static ChallengesScreen;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// End-of-challenge screen: it computes the reward from the match result when shown and credits it
/// when the player claims.
/// </summary>
public class ChallengeOver : MonoBehaviour {
    private Challenge _challenge;
    private MatchUp _matchUp;
    private ChallengeRewardCalculator _challengeRewardCalculator;
    private ChallengeRewardCalculator.ChallengeReward _challengeReward;

    private IChallengeOver _delegate;

    public interface IChallengeOver : IChallenge {
        void DidDistributeReward(RM_Reward rmReward, Challenge challenge, MatchUp matchUp);
    }

    public void Init(IChallengeOver @delegate, Challenge challenge, MatchUp matchUp) {
        // The calculator is created once and kept across Init calls.
        if (_challengeRewardCalculator == null) {
            _challengeRewardCalculator = new ChallengeRewardCalculator();
        }
        _delegate = @delegate;
        _challenge = challenge;
        _matchUp = matchUp;
        SetupUi();
    }

    public void Deinit() {
        _challenge = null;
        _matchUp = null;
        gameObject.SetActive(false);
    }

    private void SetupUi() {
        // The reward is fixed at setup, so claiming uses the result as it stood when the screen
        // opened.
        _challengeReward = _challengeRewardCalculator.GetChallengeReward(_challenge, _matchUp, _challenge.GameMode.RewardParameters);
        gameObject.SetActive(true);
    }

    public void DidClickClaimReward() {
        var rmReward = Game.rewardManager.GetRewardOfChallengePrize(
            _challengeReward.LeagueIdOfBaseLocker, _challengeReward.IdOfBaseLocker, _challengeReward.QtyOfCoinsWon, _challengeReward.QtyOfGemsWon,
            _challengeReward.ChallengeRewardCards.AdditionalQtyOfCardsWon,
            _challengeReward.ChallengeRewardCards.AdditionalQtyOfCardTypesWon,
            _challengeReward.ChallengeRewardCards.AdditionalQtyOfCardAllocatedPerRarity,
            _challengeReward.ChallengeRewardCards.OwnedCardTypes);
        DistributeReward(rmReward);
    }

    /// <summary>
    /// Every card copy is added at level 0. Coins and gems are added to userInfo here but only the
    /// roster is saved.
    /// </summary>
    private void DistributeReward(RM_Reward rmReward) {
        Game.userInfo.coins += rmReward.lockerReward.coins;
        Game.userInfo.gems += rmReward.lockerReward.gems;
        foreach (var rmCard in rmReward.lockerReward.cards) {
            var pInfo = Game.playerDB.GetPlayerByIdx(rmCard.cardId);
            pInfo._level = 0;
            for (var i = 0; i < rmCard.quantity; i++) {
                Game.userInfo.AddPlayerToRoster(pInfo);
            }
        }
        Game.userInfo.SaveRoster();
        
        // The delegate is told after the roster is saved, so its handler sees the updated roster.
        if (_delegate != null) {
            _delegate.DidDistributeReward(rmReward, _challenge, _matchUp);
        }
    }
}
