/*
 * Shows a challenge bonus reward and grants it when claimed. Init stores the reward and a
 * callback. SetupUI then shows either the locker or an amount with a gold, gems or cards icon, and
 * plays Open. Claim plays the Claim clip and grants the bonus by type. It then saves user info,
 * records the reward as collected and runs the callback. Deinit only starts the Close clip, and
 * Close hides the object.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ChallengeRewardPopup : MonoBehaviour {

    // Locker
    public GameObject Locker;
    public Image LockerImage;

    // Gold
    public TextMeshProUGUI Amount;
    public GameObject Gold;
    // Gems
    public GameObject Gems;
    // Cards
    public GameObject Cards;

    private ChallengeReward _challengeReward;

    /// <summary>
    /// Runs at the end of a distribution; it does not run when the reward is null.
    /// </summary>
    private Action _distributeFinishedHandlAction;

    public void Init(ChallengeReward challengeReward, Action distributeFinishedHandlAction) {
        _challengeReward = challengeReward;
        _distributeFinishedHandlAction = distributeFinishedHandlAction;
        SetupUI();
    }

    public void Deinit() {
        Animation anim = gameObject.GetComponent<Animation>();
        anim.Play("Close");
    }

    public void Claim() {
        Animation anim = gameObject.GetComponent<Animation>();
        anim.Play("Claim");
        DistributeBonusReward();
    }

    private void DistributeBonusReward() {
        // With no reward it only logs an error, so nothing is saved or recorded and the callback
        // does not run.
        if (_challengeReward == null) {
            Debug.LogError("CHALLENGE REWARD IS NULL!!");
            return;
        }
        switch (_challengeReward.BonusRewardType) {
            // A cards bonus grants nothing here, but it is still saved and recorded as collected
            // below.
            case BonusRewardType.CardsPrize:
                break;
            case BonusRewardType.GemsPrize:
                Game.userInfo.gems += _challengeReward.BonusRewardAmount;
                // Moves the top strip display by the same amount that was added to the balance.
                Game.mainScreen.TopStrip.ChangeCash(CashType.Gems, _challengeReward.BonusRewardAmount, 2.0f);
                break;
            case BonusRewardType.GoldPrize:
                Game.userInfo.coins += _challengeReward.BonusRewardAmount;
                Game.mainScreen.TopStrip.ChangeCash(CashType.Coins, _challengeReward.BonusRewardAmount, 2.0f);
                break;
            case BonusRewardType.LockerPrize:
                // The locker's contents are resolved from the league id, the locker id and the
                // players the user owns. Its coins, gems and cards are then each added.
                RM_Reward rmReward = Game.rewardManager.GetRewardOfSpecifiedLockerId(_challengeReward.LockerLeagueId, _challengeReward.LockerId, Game.userInfo.GetPlayersOwned());
                Game.userInfo.coins += rmReward.lockerReward.coins;
                Game.userInfo.gems += rmReward.lockerReward.gems;
                // Only non-zero coin or gem amounts get a top strip change.
                if (rmReward.lockerReward.coins > 0 || rmReward.lockerReward.gems > 0) {
                    if (rmReward.lockerReward.coins > 0) {
                        Game.mainScreen.TopStrip.ChangeCash(CashType.Coins, rmReward.lockerReward.coins, 2.0f);
                    }
                    if (rmReward.lockerReward.gems > 0) {
                        Game.mainScreen.TopStrip.ChangeCash(CashType.Gems, rmReward.lockerReward.gems, 2.0f);
                    }
                }
                foreach (RM_Card rmCard in rmReward.lockerReward.cards) {
                    PlayerInfo pInfo = Game.playerDB.GetPlayerByIdx(rmCard.cardId);
                    // Each card resets _level to 0 on the looked-up player info and adds it
                    // quantity times.
                    pInfo._level = 0;
                    for (int i = 0; i < rmCard.quantity; i++) {
                        Game.userInfo.AddPlayerToRoster(pInfo);
                    }
                }
                break;
            // Any type not listed falls through to NoPrize and grants nothing.
            default:
            case BonusRewardType.NoPrize:
                break;
        }
        Game.userInfo.SaveUserInfo();
        Game.userInfo.AddBonusRewardCollected(_challengeReward);
        _distributeFinishedHandlAction();
    }

    public void Close() {
        gameObject.SetActive(false);
    }

    private void SetupUI() {
        // With no reward the popup is neither activated nor animated.
        if (_challengeReward == null) {
            Debug.LogError("CHALLENGE REWARD IS NULL!!");
            return;
        }
        BonusRewardType rewardType = _challengeReward.BonusRewardType;
        Sprite lockerSprite = LockerImage.sprite;
        int amount = _challengeReward.BonusRewardAmount;
        // A locker prize shows only the locker. Every other type, NoPrize included, shows the
        // amount, with an icon only for cards, gems or gold.
        if (rewardType == BonusRewardType.LockerPrize) {
            LockerImage.sprite = lockerSprite;
            Locker.SetActive(true);
        } else {
            Amount.text = amount.ToString();
            Amount.gameObject.SetActive(true);
            switch (rewardType) {
                case BonusRewardType.CardsPrize:
                    Cards.SetActive(true);
                    break;
                case BonusRewardType.GemsPrize:
                    Gems.SetActive(true);
                    break;
                case BonusRewardType.GoldPrize:
                    Gold.SetActive(true);
                    break;
                default:
                    break;
            }
        }
        Animation anim = gameObject.GetComponent<Animation>();
        anim.Play("Open");
        gameObject.SetActive(true);
    }
}
