/*
 * Shows the rewards from an opened locker or a purchased product, credits them to the player and
 * steps through the opening animation one tap at a time. The Show overloads can add the coins,
 * gems, XP and promise chests to the player's totals and save. They then set up the locker or bag
 * visuals and choose the first tap handler. OnClickAction is the shared state that moves the flow
 * along: a tap starts the locker opening, then each later tap shows the next reward part until the
 * queue empties and FinishReward fades out and hides. While pendingProduct has items, those
 * products are shown and tapped through before any locker.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UIChestOpenScreen : MonoBehaviour
{
    [SerializeField] private UIRewardCard _rewardCard;
    [SerializeField] private GachaLocker _gacha;
    [SerializeField] private RewardMovement _objectTweenMovement;

    /// <summary>
    /// Queue of purchased items to animate. Whenever it has items, the product view replaces the
    /// locker view (SetRewardObjectsState) and taps go to OnPendingProductClick.
    /// </summary>
    public PendingPurchasedProduct pendingProduct;
    /// <summary>
    /// Chooses the locker or bag container. It is also sent to the animator as the integer
    /// "animationID" (LockerMode 0, BagMode 1).
    /// </summary>
    public GachaVisualMode gachaVisualsID = GachaVisualMode.LockerMode;

    public enum GachaVisualMode
    {
        LockerMode = 0,
        BagMode = 1,
    }

    /// <summary>
    /// Set only by Show(ProductInfo) and cleared by Hide. When set, FadeOut keeps the tap handler,
    /// the screen finishes instead of opening a locker once products run out, and FinishReward uses
    /// a longer fade.
    /// </summary>
    private bool _noLocker;

    [SerializeField] private AudioSource _chestOpenScreenAudioSource;
    /// <summary>
    /// lockerId of the last reward in the list that has a lockerPromise, or 0 if none has one; it
    /// is passed to SetVisualsByID.
    /// </summary>
    int _lockerId;

    /// <summary>
    /// Rewards still to show; ProcessReward always works on index 0 and removes it once the card
    /// has shown all of it.
    /// </summary>
    private List<RM_Reward> _rmRewards;
    private bool _isPromiseReward;

    /// <summary>
    /// Current tap handler. Each stage of the flow replaces it, so what a tap does depends on how
    /// far the opening has gone.
    /// </summary>
    public System.Action OnClickAction;

    /// <summary>
    /// While the screen is open the shop buttons are hidden and the top strip is drawn at sort
    /// order 3. OnDisable undoes both. If no products are pending, the locker opening starts as
    /// soon as the object is enabled.
    /// </summary>
    private void OnEnable()
    {
        _chestOpenScreenAudioSource.mute = !Game.instance.IsSoundEnabled;

        Game.TopStrip.SetActiveShopButtons(false);
        Game.TopStrip.SetUISortOrder(3);

        if (Game.mainScreen && !pendingProduct.HasItems)
        {
            StartLockerOpening();
        }
    }

    private void OnDisable()
    {
        // Game.instance is checked so that disabling during teardown does not touch the top strip.
        if (Game.instance != null)
        {
            Game.TopStrip.SetActiveShopButtons(true);
            Game.TopStrip.SetUISortOrder(0);
        }
    }

    public void Hide()
    {
        _noLocker = false;
        // Resets the open flag so the next opening plays the animation again from the start.
        _gacha.Animator.SetBool("openGacha", false);
        gameObject.SetActive(false);
    }

    public void AddProductItemForAnimation(ProductInfo product)
    {
        pendingProduct.Add(product);
    }

    /// <summary>
    /// Opens a chest from a locker slot: it is always shown in locker mode with distribution on and
    /// promise off. Nothing happens if verifyLocker fails, and in that case the chest also stays in
    /// the manager.
    /// </summary>
    public void Show(PendingChest pendingChest)
    {
        RM_Reward reward = pendingChest.RmReward;
        if (!reward.verifyLocker())
        {
            return;
        }

        this.gachaVisualsID = GachaVisualMode.LockerMode;
        gameObject.SetActive(true);
        Show(new List<RM_Reward>() { reward });

        // remove chest from manager
        int index = Game.chestManager.pendingChests.FindIndex(pc => pc == pendingChest);
        if (index >= 0)
        {
            Game.chestManager.pendingChests[index] = null;
        }

        Game.userInfo.SaveUserInfo();
        Game.chestManager.Save();
    }

    /// <summary>
    /// byPassVerification lets a reward that fails verifyLocker through.
    /// rewardHasDistributedCallback runs once after each reward is credited; with a single reward
    /// that means once.
    /// </summary>
    public void Show(RM_Reward reward, bool isPromise = false, bool isDistribute = true, Action rewardHasDistributedCallback = null, GachaVisualMode gachaVisualsID = GachaVisualMode.LockerMode, bool byPassVerification = false)
    {
        if (!reward.verifyLocker() && !byPassVerification)
        {
            return;
        }
        this.gachaVisualsID = gachaVisualsID;

        _rmRewards = new List<RM_Reward>() { reward };

        gameObject.SetActive(true);
        Show(_rmRewards, isPromise, isDistribute, rewardHasDistributedCallback, gachaVisualsID);
    }

    /// <summary>
    /// Product-only mode: no locker follows. Setting _noLocker before SetUpPendingProductClick
    /// makes taps go to the product handler even when the queue is empty.
    /// </summary>
    public void Show(ProductInfo product = null)
    {
        if (product != null)
        {
            AddProductItemForAnimation(product);
        }

        gameObject.SetActive(true);

        _noLocker = true;
        SetUpPendingProductClick();
        SetRewardObjectsState();
    }

    /// <summary>
    /// Clears a chest from its slot and saves, the same way Show(PendingChest) does, but without
    /// showing anything.
    /// </summary>
    public void RemoveRewardFromManager(PendingChest pendingChest)
    {
        // remove chest from manager
        int index = Game.chestManager.pendingChests.FindIndex(pc => pc == pendingChest);
        if (index >= 0)
        {
            Game.chestManager.pendingChests[index] = null;
        }

        Game.userInfo.SaveUserInfo();
        Game.chestManager.Save();
    }

    /// <summary>
    /// The current handler runs first. After it, pending products take the tap handler back,
    /// whatever the previous handler set. This method is also added to the gacha's OnGachaOpened,
    /// so the first reward is shown as soon as the open animation ends, without another tap.
    /// </summary>
    public void OnClick()
    {
        if (OnClickAction != null)
            OnClickAction();

        if (pendingProduct.HasItems)
        {
            SetUpPendingProductClick();
        }
    }

    /// <summary>
    /// With isDistribute false the rewards are only displayed; crediting is left to the caller.
    /// Saving happens once, after all rewards are credited.
    /// </summary>
    private void Show(List<RM_Reward> rewards, bool isPromise = false, bool isDistribute = true, Action rewardHasDistributedCallback = null, GachaVisualMode gachaVisualsID = GachaVisualMode.LockerMode)
    {
        _isPromiseReward = isPromise;

        if (isDistribute)
        {
            foreach (var reward in rewards)
            {
                DistributeReward(reward, isPromise);
                if (rewardHasDistributedCallback != null)
                {
                    rewardHasDistributedCallback();
                }
            }

            Game.userInfo.SaveUserInfo();
            Game.chestManager.Save();
        }

        if (_gacha != null)
        {
            // The last reward with a promise wins: for [A with lockerId 3, B without a promise]
            // the visuals use 3.
            _lockerId = 0;
            foreach (var reward in rewards)
            {
                if (reward.lockerPromise != null)
                {
                    _lockerId = reward.lockerPromise.lockerId;
                }
            }
            _gacha.SetUpLockerMaterial(gachaVisualsID);
            _gacha.SetVisualsByID(gachaVisualsID, _lockerId);

        }
        _rmRewards = rewards;

        // Pending products are revealed first, and the locker opening is scheduled from there.
        // Otherwise the first tap starts the locker opening.
        if (pendingProduct.HasItems)
        {
            SetUpPendingProductClick();
        }
        else
        {
            OnClickAction = StartLockerOpening;
        }

        SetRewardObjectsState();
    }


    /// <summary>
    /// In locker mode the handler is cleared so taps during the fade do nothing. The audio fades
    /// over 75% of the time (0.55 s gives 0.4125 s), and the screen hides after the full time in
    /// real time, unaffected by timeScale.
    /// </summary>
    private IEnumerator FadeOut(float fadeDuration = 0.55f)
    {
        if (!_noLocker)
        {
            OnClickAction = null;
        }

        _chestOpenScreenAudioSource.FadeOut(fadeDuration * 0.75f);
        yield return new WaitForSecondsRealtime(fadeDuration);
        Hide();
    }

    private void SetRewardObjectsState()
    {
        // Products and gacha are never visible together; the product view wins while it has items.
        if (pendingProduct.HasItems)
        {
            _gacha.gameObject.SetActive(false);
            pendingProduct.gameObject.SetActive(true);
            pendingProduct.ProcessPendingPurchaseAnimation();
        }
        else
        {
            _gacha.gameObject.SetActive(true);
            switch (gachaVisualsID)
            {
                case GachaVisualMode.LockerMode:
                    _gacha.LockerContainer.SetActive(true);
                    _gacha.BagContainer.SetActive(false);
                    break;

                case GachaVisualMode.BagMode:
                    _gacha.BagContainer.SetActive(true);
                    _gacha.LockerContainer.SetActive(false);
                    break;
            }

            pendingProduct.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// OnGachaOpened is assigned with "=" first, which drops handlers from an earlier opening so
    /// they do not stack. Then OnClick is added, so SetUpGachaClick installs the reward handler
    /// before OnClick runs it.
    /// </summary>
    private void StartLockerOpening()
    {
        SetRewardObjectsState();

        _gacha.Animator.SetInteger("animationID", ((int)gachaVisualsID));
        _gacha.Animator.SetBool("openGacha", true);
        _gacha.OnGachaOpened = SetUpGachaClick;
        _gacha.OnGachaOpened += OnClick;

        // After the tutorial, the top strip is shown for the length of the gacha idle animation.
        if (Game.tutManager.isEndOfTutorial())
        {
            Game.TopStrip.ShowTopStrip(true, _gacha.IdleAnimationLength);
        }
    }

    private void SetUpPendingProductClick()
    {
        // This condition amounts to HasItems || _noLocker. Otherwise the products are done and a
        // locker follows: it opens by itself after the reward and cash flights have had time to
        // finish, or at once on a tap.
        if (pendingProduct.HasItems || (!pendingProduct.HasItems && _noLocker))
        {
            OnClickAction = OnPendingProductClick;
        }
        else
        {
            OnClickAction = OpenImmediate;
            StartCoroutine(StartLockerOpenAfterDelay(_objectTweenMovement.RewardMovingTime + _objectTweenMovement.CashMovingTime));
        }
    }

    private IEnumerator StartLockerOpenAfterDelay(float delay)
    {
        // Uses scaled time, unlike the real-time wait in FadeOut.
        yield return new WaitForSeconds(delay);
        StartLockerOpening();
    }

    private void OpenImmediate()
    {
        // Cancels the delayed opening from SetUpPendingProductClick so the locker is not started
        // twice. It also stops any other coroutine on this component.
        StopAllCoroutines();
        StartLockerOpening();
    }


    /// <summary>
    /// Each tap first skips a flight still in progress, then skips label animations. Only a tap
    /// with nothing animating moves on to the next reward part.
    /// </summary>
    private void SetUpGachaClick()
    {
        OnClickAction = () =>
        {
            if (!_objectTweenMovement.MovingFinished)
            {
                _objectTweenMovement.InterruptAnimation();
                return;
            }

            if (_rewardCard.AreLabelsAnimating)
            {
                _rewardCard.InterruptAnimation();
                return;
            }

            ProcessReward();
            PlayGachaSoundEffects();
        };
    }

    /// <summary>
    /// A tap while items are still flying only skips the animations. Otherwise the next product is
    /// tapped, hidden and its amount flown to the top strip. When ProcessPendingPurchaseAnimation
    /// returns false in product-only mode the screen finishes. In every other case the handler is
    /// set up again, which may schedule the locker opening.
    /// </summary>
    private void OnPendingProductClick()
    {
        if (_objectTweenMovement.MovingFinished)
        {
            if (pendingProduct.HasItems)
            {
                PlayGachaSoundEffects();
                pendingProduct.Tap();
                pendingProduct.Reveal(false);
                ProcessMoving(pendingProduct.CurrentAmount, pendingProduct.CashType);
            }

            if (!pendingProduct.ProcessPendingPurchaseAnimation() && _noLocker)
            {
                FinishReward();
                return;
            }

            SetUpPendingProductClick();
        }
        else
        {
            _objectTweenMovement.InterruptAnimation();
            _rewardCard.InterruptAnimation();
        }
    }

    /// <summary>
    /// A promise reward with a lockerPromise is added as a promise chest, and its locker cash is
    /// skipped; that cash is only credited for non-promise rewards. The instance reward is always
    /// credited, and its XP goes to both xp and levelXp. Gem analytics are tagged "PO:" plus the
    /// highest unlocked map index, or "LK:" plus the locker id.
    /// </summary>
    private void DistributeReward(RM_Reward reward, bool isPromise)
    {
        if (isPromise && reward.lockerPromise != null)
        {
            Game.chestManager.AddPromiseChest(reward);
        }

        if (reward.instanceReward != null)
        {
            //Bonus instance
            Game.userInfo.coins += reward.instanceReward.coins;
            Game.userInfo.gems += reward.instanceReward.gems;
            GameService.SubmitDiamondsEarnedEvent(reward.instanceReward.gems, "PO:" + Game.userInfo.hiUnlockedMapIdx.ToString());
            Game.userInfo.xp += reward.instanceReward.xps;
            Game.userInfo.levelXp += reward.instanceReward.xps;
        }

        if (reward.lockerReward != null && !isPromise)
        {
            //Cash from locker
            Game.userInfo.coins += reward.lockerReward.coins;
            Game.userInfo.gems += reward.lockerReward.gems;

            GameService.SubmitDiamondsEarnedEvent(reward.lockerReward.gems, "LK:" + reward.lockerReward.lockerId);
        }
    }

    private void PlayGachaSoundEffects()
    {
        if (!Game.instance.IsSoundEnabled)
        {
            return;
        }

        // The product view is checked first, so it gets the sound when both are active.
        if (pendingProduct.gameObject.activeInHierarchy)
        {
            pendingProduct.AudioSource.Play();
        }
        else if (_gacha.gameObject.activeInHierarchy)
        {
            _gacha.AudioSource.Play();
        }
    }

    /// <summary>
    /// ShowRmReward returns the same reward while the card still has parts left. The reward then
    /// stays at index 0 and the gacha is tapped. A null return means it is done, so it is removed.
    /// For a single reward needing two taps, the first tap keeps it; the second removes it and
    /// finishes in the same tap.
    /// </summary>
    private void ProcessReward()
    {
        if (_rmRewards.Count <= 0)
        {
            FinishReward();
            return;
        }

        RM_Reward rewardToShow = _rmRewards[0];
        RM_Reward notShownReward = ShowRmReward(rewardToShow);

        if (notShownReward == null)
        {
            _rmRewards.RemoveAt(0);

            if (Game.TopStrip.ShouldBeHidden())
            {
                Game.TopStrip.ShowTopStrip(false, 0f);
            }
        }
        else
        {
            _gacha.Tap();
        }

        if (_rmRewards.Count <= 0)
        {
            FinishReward();
        }
    }

    private void FinishReward()
    {
        // When playoffs are finishing, or in a tutorial game, the main screen's map, and during
        // playoffs its top strip, are refreshed so they show the new totals.
        if (Game.instance._isPlayoffMode && Game.instance._isPlayoffsFinishing)
        {
            if (Game.mainScreen != null && Game.mainScreen.TopStrip != null)
            {
                Game.mainScreen.TopStrip.UpdateDisplay();
            }

            if (Game.mainScreen != null)
            {
                Game.mainScreen.UpdateCurrentMap();
            }
        }

        if (Game.currentGameInfo != null && Game.currentGameInfo._isTutorialGame && Game.mainScreen != null)
        {
            Game.mainScreen.UpdateCurrentMap();
        }



        _isPromiseReward = false;
        UIPlayerInfo.UpgradePlayer();

        if (_chestOpenScreenAudioSource != null && _chestOpenScreenAudioSource.isPlaying)
        {
            // In product-only mode the fade lasts two cash flights plus one reward flight: with a
            // cash time of 0.5 s and a reward time of 0.8 s, that is 1.8 s. If the audio is not
            // playing, the screen hides at once.
            float fadeDuration = _noLocker ? _objectTweenMovement.CashMovingTime * 2f + _objectTweenMovement.RewardMovingTime : 0.55f;
            StartCoroutine(FadeOut(fadeDuration));
        }
        else
        {
            Hide();
        }

    }


    private RM_Reward ShowRmReward(RM_Reward rmReward)
    {

        if (rmReward == null)
        {
            return null;
        }

        // Locker cash is folded into the instance reward so the card shows one total: 100 instance
        // coins and 50 locker coins become 150 and 0. This changes the reward object itself.
        if (rmReward.instanceReward != null && rmReward.lockerReward != null)
        {
            rmReward.instanceReward.coins += rmReward.lockerReward.coins;
            rmReward.lockerReward.coins = 0;
            rmReward.instanceReward.gems += rmReward.lockerReward.gems;
            rmReward.lockerReward.gems = 0;
        }

        var resultReward = _rewardCard.Show(rmReward, _isPromiseReward);


        if (resultReward != null)
        {
            // Something left to show, better not remove it now.
            ProcessMoving(_rewardCard);
        }

        return resultReward;
    }

    /// <summary>
    /// Flies the card's current element to the top strip. Low-rarity cards (below 2) only run
    /// FinishRewardElement when they arrive. Higher rarities play the foil pack animation and skip
    /// the flight. Coins, gems and XP also fly cash to the top strip, whose counter then changes by
    /// the card's amount over 2 s.
    /// </summary>
    private void ProcessMoving(UIRewardCard rewardCard)
    {
        CashType type;
        Action action = null;
        RewardUIElement rewardElement = rewardCard.PrepareRewardElement();

        if (rewardElement != null)
        {
            action = rewardCard.FinishRewardElement;

            switch (rewardElement.rewardType)
            {
                case RewardType.Card:
                    if (rewardCard.CardRarity < 2)
                    {
                        type = CashType.Coins;
                    }
                    else
                    {
                        rewardCard.StartFoilPackAnimation();
                        return;
                    }
                    break;


                case RewardType.Coin:
                    type = CashType.Coins;
                    action += () =>
                    {
                        _objectTweenMovement.MoveCashTo(
                                type,
                                () => Game.TopStrip.ChangeCash(CashType.Coins, rewardCard.Coins, 2f)
                            );
                    };
                    break;

                case RewardType.Gem:
                    type = CashType.Gems;
                    action += () =>
                    {
                        _objectTweenMovement.MoveCashTo(
                                type,
                                () => Game.TopStrip.ChangeCash(CashType.Gems, rewardCard.Gems, 2f)
                            );
                    };
                    break;

                case RewardType.Xp:
                    type = CashType.XP;
                    action += () =>
                    {
                        _objectTweenMovement.MoveCashTo(
                                type,
                                () => Game.TopStrip.ChangeCash(CashType.XP, rewardCard.Xps, 2f)
                            );
                    };
                    break;
            }

            _objectTweenMovement.MoveByPath(
                rewardElement.tail,
                action
            );
        }
    }

    /// <summary>
    /// Flight for a purchased product amount: 500 coins shows "+500" with the gold title and the
    /// coin element's colour. An unknown cash type keeps white and only runs the final step. When
    /// the flight arrives, the delegates run in the order they were added. The cash moves to the
    /// top strip, which changes by the amount and reveals the product. Then the explosion particle
    /// replaces the cash particle and the labels appear.
    /// </summary>
    private void ProcessMoving(int amount, CashType cashType)
    {
        Action action = null;

        // make sure we have the locker alter back to normal, not transparent
        SetUpRewardCardElements();

        _rewardCard.amountText.text = "+" + amount;


        UnityEngine.Color color = UnityEngine.Color.white;

        switch (cashType)
        {
            case CashType.Coins:
                _rewardCard.titleText.text = LocalizationUtil.GetString("STORE_GOLD_LABEL");
                color = _rewardCard.rewardUIElements.FirstOrDefault(r => r.rewardType == RewardType.Coin).color;
                action += () =>
                {
                    _objectTweenMovement.MoveCashTo(
                            cashType,
                            () =>
                            {
                                Game.TopStrip.ChangeCash(CashType.Coins, amount, 2f);
                                pendingProduct.Reveal(true);
                            }
                        );
                    _rewardCard.SetCurrentRewardType(RewardType.Coin);
                };
                break;

            case CashType.Gems:
                _rewardCard.titleText.text = LocalizationUtil.GetString("STORE_DIAMONDS_LABEL");
                color = _rewardCard.rewardUIElements.FirstOrDefault(r => r.rewardType == RewardType.Gem).color;
                action += () =>
                {
                    _objectTweenMovement.MoveCashTo(
                            cashType,
                            () =>
                            {
                                Game.TopStrip.ChangeCash(CashType.Gems, amount, 2f);
                                pendingProduct.Reveal(true);
                            }
                        );
                    _rewardCard.SetCurrentRewardType(RewardType.Gem);
                };
                break;
            case CashType.XP:
                _rewardCard.titleText.text = LocalizationUtil.GetString("XP_LABEL");
                color = _rewardCard.rewardUIElements.FirstOrDefault(r => r.rewardType == RewardType.Xp).color;
                action += () =>
                {
                    _objectTweenMovement.MoveCashTo(
                            cashType,
                            () =>
                            {
                                Game.TopStrip.ChangeCash(CashType.XP, amount, 2f);
                                pendingProduct.Reveal(true);
                            }
                        );
                    _rewardCard.SetCurrentRewardType(RewardType.Xp);
                };
                break;
            default:
                break;
        }

        _rewardCard.cashParticle.TintParticles(color);
        _rewardCard.explosionParticle.TintParticles(color);

        action += () =>
        {
            _rewardCard.cashParticle.gameObject.SetActive(false);
            _rewardCard.explosionParticle.gameObject.SetActive(true);
            _rewardCard.SetLabelState(true);
            if (pendingProduct.HasItems)
            {
                pendingProduct.Reveal(true);
            }
        };
        _objectTweenMovement.MoveByPath(_rewardCard.cashParticle.gameObject, action);
    }

    /// <summary>
    /// Shows the card with only the cash particle active: labels, new-card text, cash image and
    /// explosion are hidden.
    /// </summary>
    private void SetUpRewardCardElements()
    {
        _rewardCard.gameObject.SetActive(true);
        _rewardCard.cashParticle.gameObject.SetActive(true);
        _rewardCard.explosionParticle.gameObject.SetActive(false);
        _rewardCard.newCardText.gameObject.SetActive(false);
        _rewardCard.SetLabelState(false);
        _rewardCard.cashImage.gameObject.SetActive(false);

        // This is for cash explosion in text position
        // make sure we don't have hidden particles
        _rewardCard.cashParticle.ParentParticle.Stop();
        _rewardCard.cashParticle.ParentParticle.Play();
    }
}
