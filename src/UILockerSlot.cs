/*
 * Shows one locker slot: the entry in Game.chestManager.pendingChests at index _slotId, where a
 * missing or null entry means the slot is empty. AttachToChest picks the empty or pending view,
 * reads the remaining unlock time, and starts a once-a-second coroutine that refreshes time and
 * status while the slot is enabled. OnPressed acts on the chest state: it opens a finished chest,
 * shows the gem popup when time is left or another locker is busy, or asks to start unlocking.
 * OpenChest hands the chest to the chest-open screen and then re-attaches to the slot.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;
using System;

public class UILockerSlot : MonoBehaviour
{
    public int _slotId;
    public delegate void DidAttachToChest(int slotId);
    public GameObject _emptyObj;
    public GameObject _pendingObj;
    public Image _icon;
    public Text _statusText;
    public TextMeshProUGUI _costText;

    public Animation _locked;

    protected PendingChest _pendingChest;
    /// <summary>
    /// Seconds left until the chest can be opened; 0 or less means it is ready.
    /// </summary>
    protected long _remainingTimeInSec;
    /// <summary>
    /// Cleared on disable so a running clock loop exits.
    /// </summary>
    protected bool _execClockUpdate;

    protected void Awake()
    {
    }

    /// <summary>
    /// Re-attaches on each enable so changes made while the slot was hidden are picked up.
    /// </summary>
    protected void OnEnable()
    {
        Debug.Log("UILockerSlot - OnEnable - AttachToChest() ");
        _execClockUpdate = true;
        AttachToChest();
    }

    protected void OnDisable()
    {
        Debug.Log("UILockerSlot - OnDisable - AttachToChest() ");
        _execClockUpdate = false;
    }

    protected void OnDestroy()
    {
        Debug.Log("UILockerSlot - OnDestroy - No action ");
    }

    public void AttachToChest()
    {
        _pendingChest = null;
        // Slot ids beyond the list length show as empty.
        if (_slotId < Game.chestManager.pendingChests.Count
            && Game.chestManager.pendingChests[_slotId] != null)
        {
            _emptyObj.SetActive(false);
            _pendingObj.SetActive(true);

            // next pending chest
            _pendingChest = Game.chestManager.pendingChests[_slotId];
            if (_pendingChest != null)
            {
                _icon.sprite = Game.chestManager.GetIconForType(_pendingChest.chestTypeId);

                // Uses the value returned now. The callback later overwrites _remainingTimeInSec
                // with whatever remaining time it is given.
                long remainingTime = Game.chestManager.getRemainingTime(_pendingChest, (long remainingServerTime) =>
                {
                    _remainingTimeInSec = remainingServerTime;
                    Debug.Log("#### AttachToChest: _remainingTime from serverTimeUp " + _remainingTimeInSec + " of " + _slotId);
                }, true);

                _remainingTimeInSec = remainingTime;
                Debug.Log("#### AttachToChest: _remainingTime from sysTimeUp " + _remainingTimeInSec + " of " + _slotId);

                UpdateRemainingTime();
                UpdateStatusText();

                StartCoroutine(DoClockUpdate());

                if (!_pendingChest.hasStartedUnlocking)
                {
                    // Called by method name, so renaming DidAttach breaks this call. The tutorial
                    // is told only about chests that have not started unlocking, half a second
                    // after attaching.
                    Invoke("DidAttach", 0.5f);
                }
            }
        }
        else
        {
            _emptyObj.SetActive(true);
            _pendingObj.SetActive(false);
        }
    }

    private void DidAttach()
    {
        Game.tutManager.ChestSlotDidAttachLocker(_slotId);
    }

    protected void UpdateStatusText()
    {
        if (_pendingChest != null)
        {
            if (_pendingChest.hasStartedUnlocking)
            {
                // Three states: unlocking with time left shows the countdown and a pulsing lock, a
                // finished chest shows "collect", and a chest not yet started shows "locked".
                if (_remainingTimeInSec > 0)
                {
                    // TimeSpan gives "hh:mm:ss", so 3725 seconds shows "01:02:05".
                    _statusText.text = string.Format("{0:g}",
                        System.TimeSpan.FromSeconds(_remainingTimeInSec).ToString()
                    );

                    _costText.text = Game.chestManager.GetGemCostToUnlock(_remainingTimeInSec).ToString();
                    _costText.text = LocalizationUtil.GetString("LOCKER_OPEN");
                    _costText.gameObject.SetActive(true);
                    _locked.Play("Pulse");

                }
                else
                {
                    _locked.gameObject.SetActive(false);
                    _costText.gameObject.SetActive(false);
                    _statusText.text = LocalizationUtil.GetString("COLLECT");
                }
            }
            else
            {
                _locked.Stop();
                _costText.text = LocalizationUtil.GetString("LOCKER_TAP");
                _costText.gameObject.SetActive(true);
                _statusText.text = LocalizationUtil.GetString("LOCKED");
            }
        }
    }

    /// <summary>
    /// The loop runs while the remaining time is 0 or more, so it also ticks at exactly 0. For a
    /// chest that has not started, the time never changes and the loop keeps ticking until the slot
    /// is disabled. A last status update runs after the loop exits.
    /// </summary>
    protected IEnumerator DoClockUpdate()
    {
        WaitForSeconds timer = new WaitForSeconds(1.0f);

        while (_remainingTimeInSec >= 0 && _execClockUpdate)
        {
            UpdateRemainingTime();

            UpdateStatusText();

            yield return timer;
        }

        UpdateStatusText();
    }

    protected void UpdateRemainingTime()
    {
        // Recomputed only while unlocking, with no callback and false as the last argument.
        if (_pendingChest != null && _pendingChest.hasStartedUnlocking)
        {
            _remainingTimeInSec = Game.chestManager.getRemainingTime(_pendingChest, null, false);
        }
    }

    public void OnPressed()
    {
        if (_pendingChest != null)
        {
            if (_pendingChest.hasStartedUnlocking)
            {
                if (_remainingTimeInSec <= 0)
                {
                    OpenChest();
                }
                else
                {
                    // needs lock to finish
                    Game.mainScreen._openWithGemsPopup.ShowLockerAtLockerSlot(this, true);
                }
            }
            else
            {
                // Can we start unlocking new chest?
                if (!Game.chestManager.AnyLockerIsBeingUnlocked())
                {
                    // Need to verify if he wants to start counting and if he wants to unlock.
                    string remainTimeStr = (_pendingChest.RmReward.lockerPromise.time2Unlock / 60 / 60).ToString();

                    Game.mainScreen.PopupWindow.Show(
                        "Start Unlocking",
                        "Do you want to start unlocking?\n(Unlocks in " + remainTimeStr + " hours)",
                        true, true, false,
                        () =>
                        {
                            Game.chestManager.StartUnLocking(_pendingChest);
                        },
                        null, null, "Confirm", "Cancel", "#92FF33FF", "#FF0000FF", "#FFFFFFFF", "#FFFFFFFF", true, true);
                }
                else
                {
                    // needs  gems to unlock
                    Game.mainScreen._openWithGemsPopup.ShowLockerAtLockerSlot(this, false);
                }
            }
        }
    }

    /// <summary>
    /// Show(PendingChest) nulls this chest's manager entry when the reward passes verifyLocker, so
    /// re-attaching then shows the empty view. If verification fails, the entry stays and the chest
    /// is shown again.
    /// </summary>
    public void OpenChest()
    {
        if (_pendingChest != null)
        {
            if (pendingChest.RmReward != null)
            {
                Game.analyticsManager.AM_LockerRewarded(pendingChest.RmReward);
            }
            Game.mainScreen._chestOpenScreen.Show(_pendingChest);
            _pendingChest = null;
            AttachToChest();
        }
    }

    public PendingChest pendingChest
    {
        get
        {
            return _pendingChest;
        }
    }
}
