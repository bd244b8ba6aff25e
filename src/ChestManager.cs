/*
 * Keeps up to four reward lockers ("chests") waiting to be opened and times their unlock. A locker
 * enters a free slot through AddPromiseChest, starts its countdown in StartUnLocking, and is timed
 * by getRemainingTime. Timing uses a deadline on the device uptime clock, checked against a second
 * deadline taken from server time. Slot state goes to PlayerPrefs under per-slot keys (prefix plus
 * slot index) in Save and comes back in Load. prepareChestData4Backup builds the same key/value
 * set for a remote backup. Start must run first: it groups the chest prefabs by type and creates
 * the four slots that Load and every other method index into.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Text;

public class PendingChest
{
    /// <summary>
    /// Deadline on the TimeManager uptime clock; 0 or less means no countdown has been scheduled.
    /// </summary>
    public long unlockSysUpTime;
    /// <summary>
    /// Deadline in server time, filled in asynchronously by StartUnLocking; 0 means no server reply
    /// has arrived yet.
    /// </summary>
    public long unlockServerTime;
    public int chestTypeId;
    public bool hasStartedUnlocking;

    public RM_Reward RmReward;
}

public class ChestManager : MonoBehaviour
{
    /// <summary>
    /// Each prefix below is followed by the slot index (0 to 3) to form the PlayerPrefs key, e.g.
    /// CHEST_TYPE_ID + 2 gives "CHESTID_2".
    /// </summary>
    public const string CHEST_SYS_UP_TIME = "CHEST_SYS_UT_";
    public const string CHEST_SERVER_TIME = "CHEST_SRV_UT_";
    public const string CHEST_TYPE_ID = "CHESTID_";
    public const string CHEST_STARTED_UNLOCK = "CHEST_SUK_";
    public const string CHEST_CYCLE_IDX = "CHEST_CYCLE";
    public const string RM_REWARD_KEY = "CHESTMANAGER_RM_REWARD_KEY";

    public const string DATE_TIME_FORMAT = "MM/dd/yyyy hh:mm:ss.fff";

    /// <summary>
    /// Minutes of remaining unlock time that one gem buys; used by GetGemCostToUnlock.
    /// </summary>
    public int _minsPerGem = 10;
    public const int _maxPendingChests = 4;

    public Material _chestMaterial;
    public Material _bagMaterial;

    public List<int> _chestCycleTypes = new List<int>();

    public List<RewardChest> _chests = new List<RewardChest>();

    public List<int> _chestCycle = new List<int>();
    protected int _chestCycleIdx;

    public List<Sprite> _chestIconsByType = new List<Sprite>();
    public List<float> _chestHues = new List<float>();
    public List<float> _bagHues = new List<float>();

    /// <summary>
    /// Always padded to exactly _maxPendingChests entries by Start; a null entry is an empty slot.
    /// </summary>
    protected List<PendingChest> _pendingChests = new List<PendingChest>();
    /// <summary>
    /// Built from _chests in Start. It is used to pick a random chest of a type and to check that a
    /// locker id is known before it is added.
    /// </summary>
    protected Dictionary<int, List<RewardChest>> _chestsByType = new Dictionary<int, List<RewardChest>>();

    #region Unity Calls

    protected void Start()
    {
        foreach (RewardChest chest in _chests)
        {
            if (!_chestsByType.ContainsKey(chest._typeId))
            {
                _chestsByType.Add(chest._typeId, new List<RewardChest>());
            }

            _chestsByType[chest._typeId].Add(chest);
        }

        //initialize slots        
        while (_pendingChests.Count < _maxPendingChests)
        {
            // Load and every other method assign by index, so the list needs its four entries
            // before Load runs.
            _pendingChests.Add(null);
        }

        Load();
    }
    #endregion 
    /// <summary>
    /// Reports the first slot, from 0 upward, whose remaining time is positive, with that delay and
    /// the localized message for its type. A slot whose unlock has not started also reports its
    /// full time2Unlock here, so it counts too. Returns false with delay 0 and an empty message
    /// when no slot qualifies.
    /// </summary>
    public bool GetRemainingTimeOfUnlockingLocker(out long delay, out string message)
    {
        message = string.Empty;
        delay = 0;
        for (int slotId = 0; slotId < _maxPendingChests; slotId++)
        {
            if (_pendingChests != null && _pendingChests.Count > slotId && _pendingChests[slotId] != null)
            {
                // A null callback and no forced calibration, so only the local uptime calculation
                // is used.
                long remainingTime = getRemainingTime(_pendingChests[slotId], null, false);
                if (remainingTime > 0)
                {
                    delay = remainingTime;
                    int chestTypeId = _pendingChests[slotId].chestTypeId;
                    message = GetNotificationMsg(chestTypeId);
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Types 0, 1 and 2 map to bronze, silver and gold messages; any other type falls back to the
    /// bronze message.
    /// </summary>
    public string GetNotificationMsg(int chestTypeId)
    {
        string msg = null;
        switch (chestTypeId)
        {
            case 0:
                msg = LocalizationUtil.GetString("NM_BRONZE_UNLOCKED");
                break;
            case 1:
                msg = LocalizationUtil.GetString("NM_SILVER_UNLOCKED");
                break;
            case 2:
                msg = LocalizationUtil.GetString("NM_GOLD_UNLOCKED");
                break;
            default:
                msg = LocalizationUtil.GetString("NM_BRONZE_UNLOCKED");
                break;
        }
        return msg;
    }

    #region Save&Load

    /// <summary>
    /// Writes every slot, empty or not, so stale values from an earlier locker in the same slot are
    /// overwritten. Pass remoteBackup to also ask the sync manager to upload the state after the
    /// local save.
    /// </summary>
    public void Save(bool remoteBackup = false)
    {
        PlayerPrefs.SetInt(CHEST_CYCLE_IDX, _chestCycleIdx);

        for (int slotId = 0; slotId < _maxPendingChests; slotId++)
        {
            if (_pendingChests[slotId] != null)
            {
                //Save the chest type for the slot
                PlayerPrefs.SetInt(CHEST_TYPE_ID + slotId, _pendingChests[slotId].chestTypeId);
                PlayerPrefs.SetInt(CHEST_STARTED_UNLOCK + slotId, _pendingChests[slotId].hasStartedUnlocking ? 1 : 0);
                // Time keys are written only once unlocking has started. Load reads them only in
                // that case too.
                if (_pendingChests[slotId].hasStartedUnlocking)
                {
                    PlayerPrefs.SetString(CHEST_SYS_UP_TIME + slotId, _pendingChests[slotId].unlockSysUpTime.ToString());
                    PlayerPrefs.SetString(CHEST_SERVER_TIME + slotId, _pendingChests[slotId].unlockServerTime.ToString());
                }
                if (_pendingChests[slotId].RmReward != null)
                {
                    string strRMRewardJSON = JsonUtility.ToJson(_pendingChests[slotId].RmReward);
                    if (!string.IsNullOrEmpty(strRMRewardJSON))
                    {
                        PlayerPrefs.SetString(RM_REWARD_KEY + slotId, strRMRewardJSON);
                    }
                }
            }
            else
            {
                //No chests for the slot, then set the remaining properties to default state
                PlayerPrefs.SetInt(CHEST_TYPE_ID + slotId, -1);
                PlayerPrefs.SetInt(CHEST_STARTED_UNLOCK + slotId, 0);
                PlayerPrefs.SetString(RM_REWARD_KEY + slotId, string.Empty);
                PlayerPrefs.SetString(CHEST_SYS_UP_TIME + slotId, string.Empty);
                PlayerPrefs.SetString(CHEST_SERVER_TIME + slotId, string.Empty);
            }
        }
        PlayerPrefs.Save();
        if (remoteBackup)
        {
            // Backup locker states
            Game.syncManager.SaveData("ChestManager - Chest Manager");
        }

    }

    /// <summary>
    /// Mirrors Save key for key, but into a dictionary instead of PlayerPrefs. Empty slots get -1
    /// and empty strings, and time values are stored as strings, just as Save writes them.
    /// </summary>
    public Dictionary<string, object> prepareChestData4Backup()
    {
        Dictionary<string, object> _chestData4Backup = new Dictionary<string, object>();
        _chestData4Backup[CHEST_CYCLE_IDX] = _chestCycleIdx;
        for (int slotId = 0; slotId < _maxPendingChests; slotId++)
        {
            if (_pendingChests[slotId] != null)
            {
                _chestData4Backup[CHEST_TYPE_ID + slotId] = _pendingChests[slotId].chestTypeId;
                _chestData4Backup[CHEST_STARTED_UNLOCK + slotId] = _pendingChests[slotId].hasStartedUnlocking ? 1 : 0;
                if (_pendingChests[slotId].hasStartedUnlocking)
                {
                    _chestData4Backup[CHEST_SYS_UP_TIME + slotId] = _pendingChests[slotId].unlockSysUpTime.ToString();
                    _chestData4Backup[CHEST_SERVER_TIME + slotId] = _pendingChests[slotId].unlockServerTime.ToString();
                }
                if (_pendingChests[slotId].RmReward != null)
                {
                    string strRMRewardJSON = JsonUtility.ToJson(_pendingChests[slotId].RmReward);
                    if (!string.IsNullOrEmpty(strRMRewardJSON))
                    {
                        _chestData4Backup[RM_REWARD_KEY + slotId] = strRMRewardJSON;
                    }
                }
            }
            else
            {
                //No chests for the slot, then set the remaining properties to default state
                _chestData4Backup[CHEST_TYPE_ID + slotId] = -1;
                _chestData4Backup[CHEST_STARTED_UNLOCK + slotId] = 0;
                _chestData4Backup[CHEST_SYS_UP_TIME + slotId] = string.Empty;
                _chestData4Backup[CHEST_SERVER_TIME + slotId] = string.Empty;
                _chestData4Backup[RM_REWARD_KEY + slotId] = string.Empty;
            }
        }
        return _chestData4Backup;
    }

    /// <summary>
    /// Slots whose type key is missing are left as they are; a type id below 0 clears the slot.
    /// Time strings that fail to parse leave the deadline at 0, which getRemainingTime treats as
    /// not yet scheduled.
    /// </summary>
    public void Load()
    {
        _chestCycleIdx = PlayerPrefs.GetInt(CHEST_CYCLE_IDX, 0);

        for (int slotId = 0; slotId < _maxPendingChests; slotId++)
        {
            if (PlayerPrefs.HasKey(CHEST_TYPE_ID + slotId))
            {
                int chestId = PlayerPrefs.GetInt(CHEST_TYPE_ID + slotId);
                // if the slot is in pending state
                if (chestId >= 0)
                {
                    Debug.Log("ChestManager - loading Slot id: " + slotId + "  with locker type " + chestId);

                    PendingChest pendingChest = new PendingChest();
                    pendingChest.chestTypeId = chestId;

                    pendingChest.hasStartedUnlocking = false;
                    if (PlayerPrefs.HasKey(CHEST_STARTED_UNLOCK + slotId))
                    {
                        pendingChest.hasStartedUnlocking = PlayerPrefs.GetInt(CHEST_STARTED_UNLOCK + slotId) == 1;

                        if (pendingChest.hasStartedUnlocking)
                        {
                            long unlockSysUpTime = 0;
                            long unlockServerTime = 0;
                            long.TryParse(PlayerPrefs.GetString(CHEST_SYS_UP_TIME + slotId), out unlockSysUpTime);
                            long.TryParse(PlayerPrefs.GetString(CHEST_SERVER_TIME + slotId), out unlockServerTime);
                            pendingChest.unlockSysUpTime = unlockSysUpTime;
                            pendingChest.unlockServerTime = unlockServerTime;

                            Debug.Log("ChestManager - Load - unlockSysUpTime: " + pendingChest.unlockSysUpTime + " unlockServerTime: " + pendingChest.unlockServerTime);
                        }
                    }
                    if (PlayerPrefs.HasKey(RM_REWARD_KEY + slotId))
                    {
                        string strJSON = PlayerPrefs.GetString(RM_REWARD_KEY + slotId);
                        if (!string.IsNullOrEmpty(strJSON))
                        {
                            // The reward is restored from the JSON Save wrote, so the locker keeps
                            // its lockerId and time2Unlock across restarts.
                            RM_Reward rmReward = JsonUtility.FromJson<RM_Reward>(strJSON);
                            pendingChest.RmReward = rmReward;
                        }
                    }
                    _pendingChests[slotId] = pendingChest;
                }
                else
                {
                    _pendingChests[slotId] = null;
                }
            }
        }
    }

    #endregion

    #region Private Methods
    /// <summary>
    /// Stores a clone of the reward in the first empty slot and returns its locker id, or -1 when
    /// all four slots are full. When the locker id has no chests in _chestsByType, nothing is
    /// stored and an error is logged, but the id is still returned.
    /// </summary>
    public int AddPromiseChest(RM_Reward reward)
    {
        int slotId = _pendingChests.FindIndex(ch => ch == null);

        if (slotId >= 0)
        {
            RM_Reward cRmReward = reward.Clone();
            if (_chestsByType.ContainsKey(cRmReward.lockerPromise.lockerId))
            {
                ///Add a validation in case this method could be called multiple time for the same hrmReward
                foreach (PendingChest item in _pendingChests)
                {
                    if (item != null && item.RmReward == reward)
                    {
                        //do not add itToIndex
                        return -1;
                    }
                }
                PendingChest pending = new PendingChest();
                pending.chestTypeId = cRmReward.lockerPromise.lockerId;
                pending.RmReward = cRmReward;

                // A new locker waits unopened; its countdown begins only with StartUnLocking.
                pending.hasStartedUnlocking = false;

                _pendingChests[slotId] = pending;

                Debug.Log("-------------- reward.lockerPromise.time2Unlock :::: "+cRmReward.lockerPromise.time2Unlock);
                Debug.Log("---------- LOCKER ID" + cRmReward.lockerPromise.lockerId);

                // Saves to PlayerPrefs without a remote backup.
                Save();
            }
            else
            {
                Debug.LogError("AddPromiseChest --- _chestsByType does not contain Locker promise ID::"+cRmReward.lockerPromise.lockerId);
            }
            return cRmReward.lockerPromise.lockerId;
        }
        else
        {
            return -1;
        }
    }
    /// <summary>
    /// Integer division rounds down, and one gem is added to any positive time. For example, 1250 s
    /// gives 1250 / 60 = 20 minutes, 20 / 10 = 2, plus 1 = 3 gems, and 59 s gives 0 + 1 = 1 gem.
    /// Zero or negative time costs nothing.
    /// </summary>
    public int GetGemCostToUnlock(long remainingTimeInSec)
    {

        if (remainingTimeInSec > 0)
        {
            return 1 + (int)(remainingTimeInSec / 60) / _minsPerGem;
        }
        else
        {
            return 0;
        }

    }

    public RewardChest GetRandomChestOfType(int typeId)
    {
        if (_chestsByType.ContainsKey(typeId) && _chestsByType[typeId].Count > 0)
        {
            RewardChest chest = _chestsByType[typeId][UnityEngine.Random.Range(0, _chestsByType[typeId].Count)];
            return chest;
        }
        else
        {
            // An unknown type or one with no chests falls back to the first chest in the list.
            return _chests[0];
        }
    }

    public Sprite GetIconForType(int type)
    {
        if (type < _chestIconsByType.Count)
        {
            return _chestIconsByType[type];
        }
        else
        {
            // Types past the end of the sprite list fall back to the first icon.
            return _chestIconsByType[0];
        }
    }

    public float GetHueForLockerType(int type)
    {
        if (type < _chestHues.Count)
        {
            return _chestHues[type];
        }

        // A type with no configured hue gets 1.
        return 1;
    }

    public float GetHueForBagType(int type)
    {
        if (type < _bagHues.Count)
        {
            return _bagHues[type];
        }

        return 1;
    }

    /// <summary>
    /// Exposes the live slot list itself, so changes made by callers go straight into what Save
    /// writes.
    /// </summary>
    public List<PendingChest> pendingChests
    {
        get
        {
            return _pendingChests;
        }
    }
 
    /// <summary>
    /// Without a locker promise the result is 0. If no uptime deadline is set, the full time2Unlock
    /// is returned. Otherwise the result is the time left on the uptime clock, and 0 once the
    /// deadline has passed. When a server deadline exists, a callback is given, and either
    /// forceCalibration is set or the uptime deadline looks too far away, the method asks the
    /// server for the time. The reply rewrites the uptime deadline, saves, and passes the server's
    /// time left to the callback; that value may be zero or negative.
    /// </summary>
    public long getRemainingTime(PendingChest pendingChest, Action<long> serverRemainingTimeCb, bool forceCalibration = false)
    {
        if (pendingChest != null && pendingChest.RmReward != null && pendingChest.RmReward.lockerPromise != null)
        {
            long time2Unlock = pendingChest.RmReward.lockerPromise.time2Unlock;
            if (pendingChest.unlockSysUpTime > 0)
            {
                long sysUpTimeNow = TimeManager.GetSysUpTime();

                if (sysUpTimeNow >= pendingChest.unlockSysUpTime)
                {
                    // Past-due lockers only contact the server when forceCalibration is set; the
                    // method still returns 0 right away.
                    if(forceCalibration && serverRemainingTimeCb != null && pendingChest.unlockServerTime > 0)
                    {
                        Debug.Log("ChestManager -  Has record of unlock server time, ask server for current time");
                        TimeManager.GetServerTime(delegate (long serverTimeNow)
                        {
                            long serverTimeLeft = pendingChest.unlockServerTime - serverTimeNow;
                            if (serverTimeLeft > 0)
                            {
                                // Deadline taken from the server clock, e.g. server deadline 9000
                                // and server now 8200 give 800 left, so the uptime deadline
                                // becomes sysUpTimeNow + 800.
                                pendingChest.unlockSysUpTime = sysUpTimeNow + serverTimeLeft;
                            }
                            else
                            {
                                pendingChest.unlockSysUpTime = sysUpTimeNow;
                            }
                            Save();
                            Debug.Log("ChestManager -  Server has response, set remaining time to " + serverTimeLeft);
                            serverRemainingTimeCb(serverTimeLeft);
                        });
                    }
                    return 0;
                }
                else
                {
                    long remainingTime = pendingChest.unlockSysUpTime - sysUpTimeNow;
                    //check in case that chest has been schedule after reboot and the remaining time is greater than it is supposed to be
                    //which means the device has rebooted and need to reset the schedule
                    if(remainingTime <= time2Unlock)
                    {
                        return remainingTime;
                    }
                    else
                    {
                        // The deadline is reset to time2Unlock from now on the uptime clock. Remaining time
                        // is computed from that, and the server reply can replace both.
                        remainingTime = time2Unlock;
                        //reset and fix to correct scheduel
                        pendingChest.unlockSysUpTime = sysUpTimeNow + time2Unlock;

                        Debug.LogWarning("ChestManager - The device has reboot and need to recalibrate - Reseting unlockSysUpTime to " + time2Unlock +" and remaining time is "+ remainingTime);
                        Save();

                        if (serverRemainingTimeCb != null && pendingChest.unlockServerTime > 0)
                        {
                            Debug.Log("ChestManager -  Has record of unlock server time, ask server for current time");
                            TimeManager.GetServerTime(delegate (long serverTimeNow)
                            {
                                long serverTimeLeft = pendingChest.unlockServerTime - serverTimeNow;
                                if (serverTimeLeft > 0)
                                {
                                    pendingChest.unlockSysUpTime = sysUpTimeNow + serverTimeLeft;
                                }
                                else
                                {
                                    pendingChest.unlockSysUpTime = sysUpTimeNow;
                                }
                                Save();
                                Debug.Log("ChestManager -  Server has response, set remaining time to " + serverTimeLeft);
                                serverRemainingTimeCb(serverTimeLeft);
                            });
                        }

                        return remainingTime;
                    }
                }
            }
            else
            {
                return time2Unlock;
            }
            
        }
        else
        {
            return 0;
        }
    }

    /// <summary>
    /// True only when unlocking has started and time is still left. The empty callback makes server
    /// calibration possible on the reset path, but its result is ignored.
    /// </summary>
    public bool isBeingUnlocked(PendingChest pendingChest)
    {
        if(pendingChest == null)
        {
            return false;
        }
        long remainingTime = getRemainingTime(pendingChest, (serverTimeLeft) =>
        {
            return;
        });
        Debug.Log("ChestManager -  pendingChest.hasStartedUnlocking:" + (pendingChest.hasStartedUnlocking ? "YES" : "NO") + " isBeingUnlocked:" +remainingTime);
        if (pendingChest.hasStartedUnlocking && remainingTime > 0)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Stops at the first slot that is being unlocked; empty slots are skipped because
    /// isBeingUnlocked returns false for null.
    /// </summary>
    public bool AnyLockerIsBeingUnlocked()
    {
        foreach (PendingChest pc in _pendingChests)
        {
            if (isBeingUnlocked(pc))
            {
                return true;
            }
        }

        return false;
    }


    /// <summary>
    /// Sets the uptime deadline to now + time2Unlock, marks the locker started and saves. It then
    /// asks the server for the time and stores a server deadline, saving again with a remote backup
    /// when the reply comes. Until that reply, unlockServerTime is 0, so getRemainingTime skips
    /// server calibration for this locker.
    /// </summary>
    public void StartUnLocking(PendingChest pendingChest)
    {
        if(pendingChest == null || pendingChest.RmReward == null || pendingChest.RmReward.lockerPromise == null)
        {
            return;
        }

        Game.analyticsManager.AM_LockerUnlockTimerStarted(pendingChest.RmReward.lockerPromise.lockerId, pendingChest.RmReward.lockerPromise.time2Unlock);

        long time2Unlock = pendingChest.RmReward.lockerPromise.time2Unlock;
        pendingChest.unlockSysUpTime = TimeManager.GetSysUpTime() + time2Unlock;
        pendingChest.hasStartedUnlocking = true;
        Debug.Log("Schedule unlocktime at sysUpTime: "+ pendingChest.unlockSysUpTime);
        Save();
        pendingChest.unlockServerTime = 0;
        TimeManager.GetServerTime(delegate(long serverTime) {
            pendingChest.unlockServerTime = serverTime + time2Unlock;
            Debug.Log("Schedule unlocktime at serverTime: " + pendingChest.unlockServerTime);
            Save(true);
        });
        // A failure to register the notification is only logged; the unlock already scheduled and
        // saved stays in place.
        try
        {
            Game.notificationManager.RegisterForNotification();

        }
        catch (Exception ex)
        {
            Debug.LogError("An error occurred registering unlock notification: " + ex);
        }

    }



    #endregion
}
