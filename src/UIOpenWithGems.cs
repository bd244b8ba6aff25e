/*
 * Shows what a locker will give (card and coin ranges, rarity minimums) and offers to open or buy
 * it with gems, in one of two modes recorded in _lockerLocation. ShowLockerAtLockerSlot sets up
 * slot mode, where the gem cost shrinks as the unlock timer runs and pressing spends gems and
 * opens the chest. ShowLockerAtStore sets up store mode, where pressing only invokes the caller's
 * callback. OnPressed branches on the mode set by the latest Show call, so a Show method must run
 * first. In slot mode the DoUpdate coroutine refreshes time and cost each second and hides the
 * popup when the timer ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GameSparks.Core;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UIOpenWithGems : MonoBehaviour {
    public Text _costText;
    public Text _timeText;
    public Text _message;
    public Text _coinRangeText;
    public Text _cardRangeText;
    public Text _titleText;
    public Text _buttonText;
    public Image _lockerImage;
    public GameObject closeButton;
    public GameObject _rarityWrapper;
    public GameObject _minRare;
    public GameObject _minEpic;
    public GameObject _minLegendary;
    
    public GameObject _acceptButton;
    public GameObject _okButton;

    [SerializeField]
    private Color32 _errorColor = new Color32(255,0,0,255);
    [SerializeField]
    private Color32 _successColor = new Color32(146,255,51,255);
    /// <summary>
    /// Supplies reward ranges, cost and timer through its pending chest. It is set only in slot
    /// mode, and GetCostToUnlock, UpdateRemainingTime and the slot branch of OnPressed read it.
    /// </summary>
    protected UILockerSlot _lockerSlot;

    /// <summary>
    /// Seconds left on the unlock timer, written by UpdateRemainingTime and by the callback passed
    /// in ShowLockerAtLockerSlot; it scales the gem cost.
    /// </summary>
    protected long _remainingTimeInSec;
    /// <summary>
    /// When false, the cost is the full gem2Unlock price with no time scaling.
    /// </summary>
    protected bool _countdown;
    public StoreManager Store;


    public const int LockerAtLockerSlot = 0;
    public const int LockerAtStore = 1;
    private int _lockerLocation = LockerAtLockerSlot;
    /// <summary>
    /// Supplied by ShowLockerAtStore and invoked by OnPressed in store mode.
    /// </summary>
    private System.Action _onPressedActonCallback = null;
    public void ShowLockerAtLockerSlot(UILockerSlot lockerSlot, bool countdown = false) {
        closeButton.SetActive(true);
        _titleText.text = LocalizationUtil.GetStringWithParams("Level {0} Locker", Game.userInfo.hiUnlockedMapIdx);
        _lockerLocation = LockerAtLockerSlot;
               
        _timeText.gameObject.SetActive(true);
        _lockerSlot = lockerSlot;
        _countdown = countdown;
        // A range collapses to one number when min equals max: 3 and 3 show "3", while 2 and 5
        // show "2-5".
        if (lockerSlot.pendingChest.RmReward.lockerPromise.minCardQty == lockerSlot.pendingChest.RmReward.lockerPromise.maxCardQty) {
            _cardRangeText.text = string.Format("{0}", lockerSlot.pendingChest.RmReward.lockerPromise.minCardQty);
        } else {
            _cardRangeText.text = string.Format("{0}-{1}", lockerSlot.pendingChest.RmReward.lockerPromise.minCardQty, lockerSlot.pendingChest.RmReward.lockerPromise.maxCardQty);
        }
        if(lockerSlot.pendingChest.RmReward.lockerPromise.minCoinQty == lockerSlot.pendingChest.RmReward.lockerPromise.maxCoinQty)
        {
            _coinRangeText.text = string.Format("{0}", lockerSlot.pendingChest.RmReward.lockerPromise.minCoinQty);
        }
        else
        {
             _coinRangeText.text = string.Format("{0}-{1}", lockerSlot.pendingChest.RmReward.lockerPromise.minCoinQty, lockerSlot.pendingChest.RmReward.lockerPromise.maxCoinQty);
        }
        
        gameObject.SetActive(true);
        _rarityWrapper.SetActive(false);
        _acceptButton.SetActive(true);
        _okButton.SetActive(false);

        if (countdown)
        {
            // The returned value is used now; the callback lets a later server value replace it.
            var curTimeRemaining = Game.chestManager.getRemainingTime(lockerSlot.pendingChest, remainingServerTime => { _remainingTimeInSec = remainingServerTime; }, false);
            _remainingTimeInSec = curTimeRemaining;

            // DoUpdate relies on _remainingTimeInSec and _countdown being set above, as
            // GetCostToUnlock reads both.
            StartCoroutine(DoUpdate());
            _message.text = LocalizationUtil.GetString("LOCKER_UNLOCKING");
        }
        else
        {
            _timeText.text = string.Empty;
            _message.text = LocalizationUtil.GetString("LOCKER_ALREADY_OPENING");
        }
        
        var button = _costText.transform.parent.GetComponent<Button>();
        long __;
        // The time-left output is not needed here.
        int cost = GetCostToUnlock(out __);
        _costText.text = cost.ToString();
        _buttonText.text = LocalizationUtil.GetString("OPEN_NOW");
        // When affordable, only the interactable flag, cost and label are set; the button color
        // changes only in the unaffordable case.
        if(Game.userInfo.gems >= cost) {
            button.interactable = true;
             _costText.text = cost.ToString();
             _buttonText.text = LocalizationUtil.GetString("OPEN_NOW");
        }
        else
        {
            button.GetComponent<Image>().color = _errorColor;
            _costText.text = cost.ToString();
            _buttonText.text = LocalizationUtil.GetString("NOT_ENOUGH_GEMS");
        }
        
        // A negative chest type falls back to icon type 1.
        _lockerImage.sprite = Game.chestManager.GetIconForType(lockerSlot.pendingChest.chestTypeId >= 0 ? lockerSlot.pendingChest.chestTypeId : 1);
        // A copy of the shared chest material is made so that setting _Hue affects only this
        // image.
        Material material = new Material(Game.chestManager._chestMaterial);
        _lockerImage.material = material;
        _lockerImage.material.SetFloat("_Hue", 1f);
    }
    
    public void ShowLockerAtStore(RM_Reward reward, int gemCost, System.Action callback) {
        closeButton.SetActive(true);
        _titleText.text = LocalizationUtil.GetStringWithParams("LOCKER_OPEN_TITLE", reward.lockerPromise.leagueId);
        _timeText.gameObject.SetActive(false);
        _lockerLocation = LockerAtStore;
        _onPressedActonCallback = callback;
        if (reward.lockerPromise.minCardQty == reward.lockerPromise.maxCardQty) {
            _cardRangeText.text = string.Format("{0}", reward.lockerPromise.minCardQty);
        } else {
            _cardRangeText.text = string.Format("{0}-{1}", reward.lockerPromise.minCardQty, reward.lockerPromise.maxCardQty);
        }
        if (reward.lockerPromise.minCoinQty == reward.lockerPromise.maxCoinQty) {
            _coinRangeText.text = string.Format("{0}", reward.lockerPromise.minCoinQty);
        } else {
            _coinRangeText.text = string.Format("{0}-{1}", reward.lockerPromise.minCoinQty, reward.lockerPromise.maxCoinQty);
        }
        // Store mode fills the rarity minimums, while slot mode hides that wrapper.
        CheckRarityMins(reward.lockerPromise.rarityPromiseList);
        _rarityWrapper.SetActive(true);
        gameObject.SetActive(true);

        _lockerImage.sprite = Game.chestManager.GetIconForType(reward.lockerReward.lockerId);
        _lockerImage.material = Game.chestManager._chestMaterial;
        _lockerImage.material.SetFloat("_Hue", Game.chestManager.GetHueForLockerType(reward.lockerReward.lockerId));
        // A gem cost of zero or less swaps the accept button for a plain OK button.
        if(gemCost > 0) {
            var button = _costText.transform.parent.GetComponent<Button>();
            button.interactable = true;
            if (Game.userInfo.gems >= gemCost) {
                button.GetComponent<Image>().color = _successColor;
                _costText.text = gemCost.ToString();
                _buttonText.text = LocalizationUtil.GetString("BUY_NOW");
            }
            else 
            {
                button.GetComponent<Image>().color = _errorColor;
                _costText.text = gemCost.ToString();
                _buttonText.text = LocalizationUtil.GetString("NOT_ENOUGH_GEMS");
            }
            _acceptButton.SetActive(true);
            _okButton.SetActive(false);
        }
        else 
        { 
            _acceptButton.SetActive(false);
            _okButton.SetActive(true);
        }

        _message.text = LocalizationUtil.GetString("LOCKER_INFO_LINK");
    }
    /// <summary>
    /// Maps entries 1 to 3 of rarities onto the rare, epic and legendary badges by position, so the
    /// list needs at least four entries, and entry 0 has no badge. The row stays hidden unless some
    /// entry, including entry 0, has a positive minimum. Nothing changes when any badge is
    /// unassigned.
    /// </summary>
    public void CheckRarityMins(List<RM_LockerRarityPromise> rarities) {
        if (_minRare != null && _minEpic != null && _minLegendary != null)
        {
            _minRare.transform.parent.gameObject.SetActive(false);
            var nonZeroMinRares = rarities.Where(RarityPromise => RarityPromise.minCardQty > 0).ToList();
            if (nonZeroMinRares.Count > 0) {
                _minRare.transform.parent.gameObject.SetActive(true);
                List<GameObject> mins = new List<GameObject> { null, _minRare, _minEpic, _minLegendary };
                for (int i = 1; i < mins.Count; i++)
                {
                    if (rarities[i].minCardQty>0)
                    {
                        mins[i].SetActive(true);
                        mins[i].GetComponentInChildren<Text>().text = rarities[i].minCardQty.ToString();
                    }
                    else
                    {
                        mins[i].SetActive(false);
                    }
                }
            }
        }
    }
    public void Hide() {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Yields one frame if the shop screen is not yet active, then waits 0.1 s. It then polls every
    /// 0.1 s until the StoreManager found in the scene reports its items ready. Finally it selects
    /// a gem package for itemCost through the Store field and hides this popup.
    /// </summary>
    private IEnumerator SelectGemPackageWhenStoreLoaded(int itemCost) {
        bool waitingOnStore = true;
        while (waitingOnStore) {
            if (!Game.mainScreen._bottomMenu._shopScreen.activeSelf) {
                yield return null;
            }
            waitingOnStore = false;
        }
        var waitOnStoreItems = new WaitForSeconds(0.1f);
        yield return waitOnStoreItems;
        
        var store = FindObjectOfType<StoreManager>();
        while (!store.AreItemsReady()) {
            yield return waitOnStoreItems;
        }
        
        Store.SelectGemPackage(itemCost);
        
        Hide();
    }

    public void OnPressed() {
        if (_lockerLocation == LockerAtLockerSlot) {
            long timeLeft;
            int cost = GetCostToUnlock(out timeLeft);
            // Analytics is sent before the gem check, so it is recorded even when the player
            // cannot afford the unlock.
            Game.analyticsManager.AM_LockerCollected(Game.userInfo.hiUnlockedMapIdx, _lockerSlot.pendingChest.RmReward.lockerPromise.lockerId, (int)timeLeft, cost);
            if (cost > Game.userInfo.gems) {
                Game.mainScreen.PopupWindow.Show(
                LocalizationUtil.GetString("NOT_ENOUGH_GEM_TITLE"),
                LocalizationUtil.GetString("NOT_ENOUGH_GEM_MSG"), 
                true, true, false, 
                () => {
                    Game.mainScreen._bottomMenu.MoveToScreen(Game.mainScreen._bottomMenu._storeScreenIdx);
                    // The coroutine runs on this popup, which must stay active until the gem
                    // package is selected.
                    StartCoroutine(SelectGemPackageWhenStoreLoaded(cost));
                }, 
                () => { Hide (); }, 
                null,
                LocalizationUtil.GetString("GO_TO_STORE_BUTTON"),
                LocalizationUtil.GetString("NEVER_MIND_BUTTON"),
                "#92FF33FF", "#FF0000FF",
                "#FFFFFFFF", "#FFFFFFFF");
                return;
            }
            // Gems are deducted locally, reported through GameService with an "OL:" plus cost tag,
            // and shown on the top strip before the chest opens.
            Game.userInfo.gems -= cost;
            GameService.SubmitDiamondsSpentEvent(cost, "OL:"+cost);
            Game.mainScreen.TopStrip.ChangeCash(CashType.Gems, -cost);
            _lockerSlot.OpenChest();
            Hide();
        } else if (_lockerLocation == LockerAtStore) {
            // The popup is deactivated after the callback runs.
            _onPressedActonCallback();
            gameObject.SetActive(false);
        } else {
            Debug.LogError("UIOpenWithGens - On Presed - unknown locker location : " + _lockerLocation);
        }
    }

    /// <summary>
    /// Polls the chest manager once a second, refreshing the countdown and the time-scaled cost. It
    /// hides the popup once the remaining time is zero or less.
    /// </summary>
    protected IEnumerator DoUpdate()
    {
        var oneSecTimer = new WaitForSeconds(1);
        UpdateRemainingTime();
        while(_remainingTimeInSec > 0)
        {
            UpdateRemainingTime();
            long timeLeft;
            _costText.text = GetCostToUnlock(out timeLeft).ToString();
            // TimeSpan's default text shows, for example, 3725 seconds as 01:02:05.
            _timeText.text = string.Format("{0:g}", TimeSpan.FromSeconds(_remainingTimeInSec).ToString());
            yield return oneSecTimer;
        }
        Hide();
    }

    protected void UpdateRemainingTime()
    {
        // No callback is passed, so only the returned value is used.
        _remainingTimeInSec = Game.chestManager.getRemainingTime(_lockerSlot.pendingChest, null);
    }

    /// return cost to unlock locker, output param timeLeft
    private int GetCostToUnlock(out long timeLeft)
    {
        // The cost scales with the fraction of unlock time left, rounded up. With gem2Unlock 20
        // and time2Unlock 3600, 900 s left gives 5 gems, 1000 s gives ceil(5.56) = 6, and 0 s
        // gives 0.
        timeLeft = _remainingTimeInSec;
        int defaultCost = _lockerSlot.pendingChest.RmReward.lockerPromise.gem2Unlock;
        if (!_countdown)
        {
            return defaultCost;
        }
        else
        {
            int reqTimeSecs = _lockerSlot.pendingChest.RmReward.lockerPromise.time2Unlock;
            defaultCost = (int)Math.Ceiling(defaultCost*((double)_remainingTimeInSec/(double)reqTimeSecs));
            return defaultCost;
        }
    }
}
