/*
 * Fills a challenge detail panel from a Challenge, a reward calculator and the player's
 * participation history, then animates it open. Init stores its inputs and calls SetupUi, which
 * works out the smallest and largest prizes, picks which buttons and price labels to show, and
 * fills in the texts. Named clips on the object's Animation component drive opening, joining and
 * closing: DidClickJoin and Deinit only start clips, while Close hides the panel and JoinChallenge
 * calls the delegate. JoinChallenge passes on the challenge stored by Init, so Init must run
 * first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Challenges.Helpers;
using UnityEngine;
using UnityEngine.UI;

public class ChallengeJoinDetail : MonoBehaviour {
    public Text Title;

    public Image GameModeTypeImage;
    public Text GameModeTypeText;

    public Image TypeDescriptionImage;
    public Text TypeDescription;

    public GameObject PrizeBonus;

    public GameObject MinPrizeGold;
    public Text MinPrizeGoldValue;
    public GameObject MinPrizeGems;
    public Text MinPrizeGemsValue;
    public GameObject MinPrizeCards;
    public Text MinPrizeCardsValue;

    public GameObject MaxPrizeGold;
    public Text MaxPrizeGoldValue;
    public GameObject MaxPrizeGems;
    public Text MaxPrizeGemsValue;
    public GameObject MaxPrizeCards;
    public Text MaxPrizeCardsValue;

    public GameObject PriceFree;
    public GameObject PriceGold;
    public Text PriceGoldValue;
    public GameObject PriceGems;
    public Text PriceGemsValue;
    public GameObject DismissButton;
    public GameObject BlockedButton;
    public GameObject JoinButton;
    public GameObject OKButton;

    /// <summary>
    /// Set by Init and read by SetupUi and JoinChallenge; every Init replaces them.
    /// </summary>
    private Challenge _challenge;
    private IChallengeJoinDetail _delegate;
    private ChallengeRewardCalculator _challengeRewardCalculator;

    /// <summary>
    /// Receiver that JoinChallenge tells which challenge the player chose to join.
    /// </summary>
    public interface IChallengeJoinDetail {
        void DidClickJoin(Challenge challenge);
    }

    /// <summary>
    /// When isJoined is true, the panel shows only the OK button instead of the join, dismiss or
    /// blocked buttons.
    /// </summary>
    public void Init(Challenge challenge, ChallengeRewardCalculator challengeRewardCalculator, IChallengeJoinDetail @delegate, bool isJoined = false) {
        _challenge = challenge;
        _challengeRewardCalculator = challengeRewardCalculator;
        _delegate = @delegate;
        SetupUi(isJoined);
    }

    /// <summary>
    /// Only starts the Close clip; the panel stays active until Close is called.
    /// </summary>
    public void Deinit() {
        var anim = gameObject.GetComponent(typeof(Animation)) as Animation;
        anim.Play("Close");
    }

    public void Close() {
        gameObject.SetActive(false);
    }

    private void SetupUi(bool isJoined) {
        Title.text = _challenge.DisplayName;

        // The game mode type's string form is followed by the word Challenge.
        GameModeTypeText.text = $"{_challenge.GameMode.Type} Challenge";

        const int gold = 1, gems = 2;
        // Entrance fees use the gems label because priceCurrency is set to gems; gold is the other
        // value checked below.
        var priceCurrency = gems;

        var typeDescriptionSprite = TypeDescriptionImage.sprite;
        // The challenge's description is used as a localization key, and a null or empty
        // description falls back to the DEFAULT_CHALLENGE_DESC key.
        var typeDescriptionText = LocalizationUtil.GetString(!string.IsNullOrEmpty(_challenge.Description) ? _challenge.Description : "DEFAULT_CHALLENGE_DESC", null);

        // Asks the calculator for the reward at 0.0 and at 1.0 with the same reward parameters;
        // the two results are the low and high ends shown as the minimum and maximum prizes.
        var chRewardMin = _challengeRewardCalculator.GetChallengeReward(0.0, _challenge.GameMode.RewardParameters);
        var chRewardMax = _challengeRewardCalculator.GetChallengeReward(1.0, _challenge.GameMode.RewardParameters);

        // Both calculator results go through the reward manager to get a locker promise. The min
        // quantities are read from the low result and the max quantities from the high one.
        var rmRewardMin = Game.rewardManager.GetRewardOfChallengePrize(chRewardMin.LeagueIdOfBaseLocker, chRewardMin.IdOfBaseLocker, chRewardMin.QtyOfCoinsWon, chRewardMin.QtyOfGemsWon,
            chRewardMin.ChallengeRewardCards.AdditionalQtyOfCardsWon, chRewardMin.ChallengeRewardCards.AdditionalQtyOfCardTypesWon,
            chRewardMin.ChallengeRewardCards.AdditionalQtyOfCardAllocatedPerRarity, chRewardMin.ChallengeRewardCards.OwnedCardTypes);
        var rmRewardMax = Game.rewardManager.GetRewardOfChallengePrize(chRewardMax.LeagueIdOfBaseLocker, chRewardMax.IdOfBaseLocker, chRewardMax.QtyOfCoinsWon, chRewardMax.QtyOfGemsWon,
            chRewardMax.ChallengeRewardCards.AdditionalQtyOfCardsWon, chRewardMax.ChallengeRewardCards.AdditionalQtyOfCardTypesWon,
            chRewardMax.ChallengeRewardCards.AdditionalQtyOfCardAllocatedPerRarity, chRewardMax.ChallengeRewardCards.OwnedCardTypes);

        var minCoins = rmRewardMin.lockerPromise.minCoinQty;
        var hasMinCoins = minCoins > 0;
        var minGems = rmRewardMin.lockerPromise.minGemQty;
        var hasMinGems = minGems > 0;
        var minCards = rmRewardMin.lockerPromise.minCardQty;
        var hasMinCards = minCards > 0;
        
        var maxCoins = rmRewardMax.lockerPromise.maxCoinQty; 
        var hasMaxCoins = maxCoins > 0;
        var maxGems = rmRewardMax.lockerPromise.maxGemQty;
        var hasMaxGems = maxGems > 0;
        var maxCards = rmRewardMax.lockerPromise.maxCardQty;
        var hasMaxCards = maxCards > 0;
        
        // Any entry in the game mode's Rewards list turns on the bonus marker.
        var hasBonus = _challenge.GameMode.Rewards.Count > 0;

        if (isJoined) {
            JoinButton.SetActive(false);
            DismissButton.SetActive(false);
            BlockedButton.SetActive(false);
            OKButton.SetActive(true);
        } else {
            OKButton.SetActive(false);
            DismissButton.SetActive(true);
            // The number of times this challenge's id appears in the participation history picks
            // the fee. With EntranceCost [0, 50], the first entry is free and the second costs 50.
            // On the third, count is 2, which is past the end of the list, so the fee becomes -1.
            var count = Game.userInfo.ChallengeParticipationHistory.Count(x => x == _challenge.Id);
            // A missing EntranceCriteria or a null EntranceCost list becomes an empty list, so the
            // fee is -1 and the challenge shows as blocked.
            var entranceFeeList = _challenge.EntranceCriteria != null ? _challenge.EntranceCriteria.EntranceCost ?? new List<int>() : new List<int>();
            var entranceFee = count < entranceFeeList.Count ? entranceFeeList[count] : -1;
            // A negative fee hides the join button and every price label, and shows the blocked
            // button.
            if (entranceFee < 0) { // Blocks
                JoinButton.SetActive(false);
                PriceFree.SetActive(false);
                PriceGold.SetActive(false);
                PriceGems.SetActive(false);
                BlockedButton.SetActive(true);
            } else if (entranceFee > 0) { // Cash price option
                JoinButton.SetActive(true);
                PriceFree.SetActive(false);
                BlockedButton.SetActive(false);
                if (priceCurrency == gold) {
                    PriceGold.SetActive(true);
                    PriceGoldValue.text = entranceFee.ToString();
                } else {
                    PriceGems.SetActive(true);
                    PriceGemsValue.text = entranceFee.ToString();
                }
            } else { // Free price
                BlockedButton.SetActive(false);
                PriceGems.SetActive(false);
                PriceGold.SetActive(false);
                JoinButton.SetActive(true);
                PriceFree.SetActive(true);
            }
        }

        TypeDescriptionImage.sprite = typeDescriptionSprite;
        TypeDescription.text = typeDescriptionText;

        // Prize rows are switched on or off here to match their quantities; a zero quantity hides
        // the row.
        MinPrizeGold.SetActive(hasMinCoins);
        MinPrizeGems.SetActive(hasMinGems);
        MinPrizeCards.SetActive(hasMinCards);
        MaxPrizeGold.SetActive(hasMaxCoins);
        MaxPrizeGems.SetActive(hasMaxGems);
        MaxPrizeCards.SetActive(hasMaxCards);
        // Value texts are written only for rows that are shown.
        if (hasMinCoins) {
            MinPrizeGoldValue.text = minCoins.ToString();
        }

        if (hasMinGems) {
            MinPrizeGemsValue.text = minGems.ToString();
        }

        if (hasMinCards) {
            MinPrizeCardsValue.text = minCards.ToString();
        }

        if (hasMaxCoins) {
            MaxPrizeGoldValue.text = maxCoins.ToString();
        }

        if (hasMaxGems) {
            MaxPrizeGemsValue.text = maxGems.ToString();
        }

        if (hasMaxCards) {
            MaxPrizeCardsValue.text = maxCards.ToString();
        }

        PrizeBonus.SetActive(hasBonus);

        // The panel is activated before the Open clip plays on it.
        gameObject.SetActive(true);

        var anim = gameObject.GetComponent(typeof(Animation)) as Animation;
        anim.Play("Open");
    }

    /// <summary>
    /// Only starts the Join clip; the delegate is told separately through JoinChallenge.
    /// </summary>
    public void DidClickJoin() {
        var anim = gameObject.GetComponent(typeof(Animation)) as Animation;
        anim.Play("Join");
    }

    /// <summary>
    /// Does nothing when Init was given no delegate.
    /// </summary>
    public void JoinChallenge() {
        if (_delegate == null) {
            return;
        }
        _delegate.DidClickJoin(_challenge);
    }
}
