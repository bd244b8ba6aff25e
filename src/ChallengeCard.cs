/*
 * Fills one challenge card in a list from a Challenge. Init stores the challenge, the reward
 * calculator and a click delegate, then builds the card once. It shows the title and mode, an
 * entry price looked up by how many times the user has already entered this challenge, prize
 * amounts from the reward manager's locker promise, and a countdown to the end date. A click
 * passes the stored challenge back to the delegate. Nothing here refreshes the timer after setup.
 */
using System;
using System.Linq;
using Challenges.Helpers;
using UnityEngine;
using UnityEngine.UI;

public class ChallengeCard : MonoBehaviour
{
    public GameObject GlowEffect;
    public Image BackgroundColor;
    public Image BackgroundImage;
    public Text Title;
    public Image GameModeTypeImage;
    public Text GameModeTypeText;

    public GameObject PriceFree;
    public GameObject PriceGold;
    public Text PriceGoldValue;
    public GameObject PriceGems;
    public Text PriceGemsValue;
    public GameObject PrizeBonus;
    public GameObject PrizeGold;
    public Text PrizeGoldValue;
    public GameObject PrizeGems;
    public Text PrizeGemsValue;
    public GameObject PrizeCards;
    public Text PrizeCardsValue;
    public Text Timer; 
   
    Challenge _challenge;
    IChallengeCard _delegate;
    ChallengeRewardCalculator _challengeRewardCalculator;

    public void Init(Challenge challenge, ChallengeRewardCalculator challengeRewardCalculator, IChallengeCard @delegate)
    {
        _challenge = challenge;
        _delegate = @delegate;
        _challengeRewardCalculator = challengeRewardCalculator;
        SetupUi();
    }

    void SetupUi()
    {
        Title.text = _challenge.DisplayName;
        GameModeTypeText.text = string.Format("{0} Challenge", _challenge.GameMode.Type);

        Color backgroundedColor = new Color(0.12f, 0.26f, 0.82f);// Always generic colors now.

        Sprite competitorTypeBackgroundSprite = BackgroundImage.sprite;

        // Counts this challenge's id in the user's history, so it equals the number of earlier
        // entries. A first entry gives 0, keeping the price at 0 and the entry free.
        var entrancePriceIndex = Game.userInfo.ChallengeParticipationHistory.Count(x => x == _challenge.Id);
        int priceType = 0; // 2 is gems, 0 is free
        int price = 0;

        // A missing entrance criteria or cost list becomes an empty list, so any repeat entry then
        // falls through to -1.
        var entranceCost = _challenge.EntranceCriteria != null ? _challenge.EntranceCriteria.EntranceCost ?? new System.Collections.Generic.List<int>() : new System.Collections.Generic.List<int>();
        if (entrancePriceIndex > 0)
        {
            // Price is the cost at the entry count. With costs [0, 50, 100] and two earlier
            // entries it is 100. With three earlier entries the index is past the end, so it is -1
            // and the card shows "-".
            price = entrancePriceIndex < entranceCost.Count ? entranceCost[entrancePriceIndex] : -1;
        }
        
        // Only 0 (free) or 2 (gems) can come out here; a price of 0 or -1 counts as free for this
        // value.
        priceType = price > 0 ? 2 : 0;

        var reward = _challengeRewardCalculator.GetChallengeReward(1, _challenge.GameMode.RewardParameters);
        
        RM_Reward prizeRewardContent = Game.rewardManager.GetRewardOfChallengePrize(
            reward.LeagueIdOfBaseLocker, 
            reward.IdOfBaseLocker,
            reward.QtyOfCoinsWon, 
            reward.QtyOfGemsWon, 
            reward.ChallengeRewardCards.AdditionalQtyOfCardsWon,
            reward.ChallengeRewardCards.AdditionalQtyOfCardTypesWon,
            reward.ChallengeRewardCards.AdditionalQtyOfCardAllocatedPerRarity,
            reward.ChallengeRewardCards.OwnedCardTypes);
        // Shown prize amounts are the locker promise's maximum quantities, and each prize row
        // appears only when its maximum is above zero.
        int prizeGold = prizeRewardContent.lockerPromise.maxCoinQty;
        bool hasPrizeGold = prizeGold > 0;
        int priceGems = prizeRewardContent.lockerPromise.maxGemQty;
        bool hasPriceGems = priceGems > 0;
        int prizeCards = prizeRewardContent.lockerPromise.maxCardQty;
        bool hasPrizeCards = prizeCards > 0;
        bool hasPrizeBonus = true;

        if (backgroundedColor != null)
        {
            GlowEffect.SetActive(true);
            var glowImage = GlowEffect.GetComponent(typeof(Image)) as Image;
            var glowAnimation = GlowEffect.GetComponent(typeof(Animation)) as Animation;
            // The glow takes the background colour at 35% opacity before its animation plays.
            var glowEffectColor = glowImage.color;
            glowEffectColor = backgroundedColor;
            glowEffectColor.a = 0.35f;
            glowImage.color = glowEffectColor;
            glowAnimation.Play();
        }

        BackgroundColor.color = backgroundedColor;
        BackgroundImage.sprite = competitorTypeBackgroundSprite;

        // The -1 case is checked first, because priceType is also 0 for it and it would otherwise
        // read as free.
        if (price < 0)
        {
            PriceFree.SetActive(true);
            var priceFreeText = PriceFree.GetComponent<Text>();
            priceFreeText.text = "-";
        }
        else if (priceType > 0)
        {
            PriceFree.SetActive(false);
            switch (priceType)
            {
                case 1: // Price Gold
                    PriceGold.SetActive(true);
                    PriceGoldValue.text = price.ToString();
                    break;

                case 2: // Price Gems
                    PriceGems.SetActive(true);
                    PriceGemsValue.text = price.ToString();
                    break;

                default:
                    break;
            }
        }
        else // Entry is free
        {
            PriceFree.SetActive(true);
            var priceFreeText = PriceFree.GetComponent<Text>();
            priceFreeText.text = LocalizationUtil.GetString("CHALLENGE_ENTRY_FREE", "FREE!");
        }

        if (hasPrizeGold)
        {
            PrizeGold.SetActive(true);
            PrizeGoldValue.text = prizeGold.ToString();
        }

        if (hasPriceGems)
        {
            PrizeGems.SetActive(true);
            PrizeGemsValue.text = priceGems.ToString();
        }

        if (hasPrizeCards)
        {
            PrizeCards.SetActive(true);
            PrizeCardsValue.text = prizeCards.ToString();
        }

        if (hasPrizeBonus)
        {
            PrizeBonus.SetActive(true);
        }

        // Remaining time runs from now in UTC to the challenge end, given as a Unix timestamp.
        var endTime = MathUtil.UnixTimestampToDateTime(_challenge.EndDate);
        var remaining = endTime.Subtract(new DateTimeOffset(DateTime.UtcNow));

        // At least one full day gives days and hours, for example "1D 5H". Otherwise it gives
        // zero-padded hours, minutes and seconds, for example 3h 4m 5s becomes "03:04:05".
        string countdownString = remaining.Days > 0 ? string.Format("{0}D {1}H", remaining.Days, remaining.Hours) : string.Format("{0:d2}:{1:d2}:{2:d2}", remaining.Hours, remaining.Minutes, remaining.Seconds);
        Timer.text = countdownString; 
    }

    public void DidClickOnCard()
    {
        _delegate.DidClickCard(_challenge);
    }

    /// <summary>
    /// Implemented by the owner of the card list, which receives the challenge of the clicked card.
    /// </summary>
    public interface IChallengeCard
    {
        void DidClickCard(Challenge challenge);
    }
}
