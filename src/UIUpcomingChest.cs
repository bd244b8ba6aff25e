/*
 * Drives the free-locker frame: once a second it chooses what the frame shows, and a tap claims a
 * store reward, invitation rewards or the free locker. Display follows a fixed priority (store
 * reward token, inviter name, new friends list, uncollected invitation rewards, then the
 * free-locker countdown), and the friend and invitation states may also open a popup after the
 * tutorial. The countdown is stored as a target on the device uptime clock plus a matching server
 * time, both kept in PlayerPrefs; getRemainingTime reads and corrects them, and setTimers starts a
 * new wait.
 */
using System.Collections;
using UnityEngine;
using System;
using UnityEngine.UI;
using TMPro;

public class UIUpcomingChest : MonoBehaviour
{
    /// <summary>
    /// The same value also caps what getRemainingTime accepts as a plausible remaining time.
    /// </summary>
    public const int FreeLockerWaitTime = 60 * 60 * 4;  // 4 hour;

    /// <summary>
    /// Locker id passed to the reward manager when the free locker is claimed.
    /// </summary>
    public int LockerId = 3;

    public Text TitleText;
    public Text TimerText;
    public GameObject Lock;

    /// <summary>
    /// Keeps the MonitorEvents loop alive; OnEnable sets it and OnDisable clears it.
    /// </summary>
    private bool _monitoring = true;
    /// <summary>
    /// Set when the invitation-reward popup opens and cleared only by its collect action, so the
    /// per-second refresh does not stack popups.
    /// </summary>
    private bool _invitePopupShown;
    /// <summary>
    /// Target moment on the uptime clock at which the locker opens; 0 or less means no timer is
    /// stored.
    /// </summary>
    private long _sysTimer;
    /// <summary>
    /// Target moment on the server clock, filled in asynchronously by setTimers; while it is 0, no
    /// server recalibration happens.
    /// </summary>
    private long _serverTimer;


    private void Start()
    {
        // Timers must be loaded before the first remaining-time check, otherwise a zero uptime
        // target would start a fresh full wait over the stored one.
        loadTimers();

        // With forceCalibration and a non-null callback, an expired or reset target is checked
        // against the server; the callback does nothing, since the correction is stored in the
        // fields. With no stored timer this call starts one.
        long remainingTime = getRemainingTime(FreeLockerWaitTime, (long serverRemainingTime) => { }, true);
        Debug.Log("UIUpcomingChest - Start: remainingTime is " + remainingTime);
    }

    private void OnEnable()
    {
        Debug.Log("UIUpcomingChest - OnEnable - start monitoring ");
        _monitoring = true;

        // Start runs after OnEnable, but the loop waits a second before its first read, so the
        // timers are loaded by then.
        StartCoroutine(MonitorEvents());
    }

    private void OnDisable()
    {
        Debug.Log("UIUpcomingChest - OnDisable - stop monitoring ");
        _monitoring = false;
    }

    protected void OnDestroy()
    {
        Debug.Log("UIUpcomingChest - OnDestroy - No action ");
    }

    protected IEnumerator MonitorEvents()
    {
        Debug.Log("UIUpcomingChest - MonitorEvents - Start");
        WaitForSeconds oneSecTimer = new WaitForSeconds(1);

        // The flag is checked only after each wait, so the loop ends up to one second after
        // OnDisable.
        while (_monitoring)
        {
            yield return oneSecTimer;
            // No callback is passed, so these ticks never ask the server; they only read or reset
            // the uptime target.
            long remainingTime = getRemainingTime(FreeLockerWaitTime, null);
            this.UpdateStatusText(remainingTime);
        }
    }

    private void UpdateStatusText(long remainingTimeInSec)
    {
        // Branches are checked in priority order, so a pending store reward hides the countdown
        // even when the locker is ready.
        if (!string.IsNullOrEmpty(Game.userInfo.rewaredToken))
        {
            TitleText.text = LocalizationUtil.GetString("COLLECT_YOUR_REWARD", null); /* _"COLLECT YOUR REWARD"_ */
            TimerText.text = LocalizationUtil.GetString("GIFT_REWARD", null); /* _"GIFT REWARD"_ */
            Lock.SetActive(false);
            var animation = GetComponent<Animation>();
            animation.Play("UpcommingChest");
        }        
        else if (Game.userInfo.invitorName != null)
        {
            TitleText.text = LocalizationUtil.GetString("NEW_FRIENDS_TITLE", null);
            TimerText.text = string.Empty;
            Lock.SetActive(false);
            var animation = GetComponent<Animation>();
            animation.Play("UpcommingChest");

            // The popup waits until the tutorial has ended and the highest unlocked map index is
            // other than 0.
            if (Game.mainScreen._tutManager.isEndOfTutorial() && Game.userInfo.hiUnlockedMapIdx != 0)
            {
                String title = LocalizationUtil.GetString("NEW_FRIENDS_TITLE", null);
                title = "New Friends";
                String message = LocalizationUtil.GetString("ACCEPTED_FRIENDS_MSG", null);
                message = "You have accepted invitation from your friend with team name:\n";
                message += Game.userInfo.invitorName;
                String buttonTxt = LocalizationUtil.GetString("FRIENDS_LB_BUTTON", null);
                buttonTxt = "Friends LB";

                // Clearing the name before Show makes the next tick fall to a lower-priority
                // branch, so the popup opens once per inviter name; both button actions clear it
                // again.
                Game.userInfo.invitorName = null;

                Game.mainScreen.PopupWindow.Show(title, message, true, true, false,
                                            () => { Game.userInfo.invitorName = null; ; Game.mainScreen._bottomMenu.MoveToScreen(3); },
                                            () => { Game.userInfo.invitorName = null; },
                                            null,
                                            buttonTxt, "Cancel",
                                            "#92FF33FF", "#FF0000FF", "#FFFFFFFF", "#FFFFFFFF",
                                            true, true, string.Empty, string.Empty, null, null, null, null);
            } 
        }         
        else if (Game.userInfo.newFriendsName != null && Game.userInfo.newFriendsName.Count > 0)
        {
            Lock.SetActive(false);
            var animation = GetComponent<Animation>();
            animation.Play("UpcommingChest");

            TitleText.text = LocalizationUtil.GetString("NEW_FRIENDS_TITLE", null);
            TimerText.text = string.Empty;

            if (Game.mainScreen._tutManager.isEndOfTutorial() && Game.userInfo.hiUnlockedMapIdx != 0)
            {
                int sizeOfList = Game.userInfo.newFriendsName.Count;
                String title = LocalizationUtil.GetString("NEW_FRIENDS_TITLE", null);
                title = "New Friends";
                String message;
                if (sizeOfList == 1)
                {
                    message = LocalizationUtil.GetString("SINGLE_NEW_FRIEND_MSG", null);
                    message = "One new friend has accepted your invite, your friend's team name is:\n";
                    message += Game.userInfo.newFriendsName[0]; 
                }
                else
                {
                    message = sizeOfList + " " + LocalizationUtil.GetString("MULTIPLE_NEW_FRIENS_MSG", null);
                    message = sizeOfList +"new friends have accepted your invitations, their team name are:\n";
                    // At most three names are listed: with five new friends the message ends with
                    // the first three joined by commas.
                    int sizeForRendering = sizeOfList > 3 ? 3 : sizeOfList;
                    for (int i = 0; i < sizeForRendering; i++)
                    {
                        message += Game.userInfo.newFriendsName[i];
                        if (i + 1 < sizeForRendering)
                        {
                            message += ", ";
                        }
                    }
                }
                
                String buttonTxt = LocalizationUtil.GetString("FRIENDS_LB_BUTTON", null);
                buttonTxt = "Friends LB";
 
                // Cleared before the popup opens so later ticks do not show it again for the same
                // list.
                Game.userInfo.newFriendsName = null;

                Game.mainScreen.PopupWindow.Show(title, message, true, true, false,
                                            () => { Game.userInfo.newFriendsName = null; Game.mainScreen._bottomMenu.MoveToScreen(3); },
                                            () => { Game.userInfo.newFriendsName = null; },
                                            null,
                                            buttonTxt, "Cancel",
                                            "#92FF33FF", "#FF0000FF", "#FFFFFFFF", "#FFFFFFFF",
                                            true, true, string.Empty, string.Empty, null, null, null, null);
            }
        }
        else if(Game.userInfo.friendInvitationRewardGrantedCount > Game.userInfo.friendInvitationRewardCollectedCount)
        {
            // Shown while more invitation rewards have been granted than collected; collecting
            // sets the two counts equal.
            TitleText.text = LocalizationUtil.GetString("COLLECT_YOUR_REWARD", null); /* _"COLLECT YOUR REWARD"_ */
            TimerText.text = LocalizationUtil.GetString("GENERAL_REWARD", null);

            Lock.SetActive(false);
            var animation = GetComponent<Animation>();
            animation.Play("UpcommingChest");

            // Rewards stay pending until collected, either from the popup or by tapping the frame;
            // the popup opens once so later ticks do not show it again.
            if (!_invitePopupShown && Game.mainScreen._tutManager.isEndOfTutorial() && Game.userInfo.hiUnlockedMapIdx != 0)
            {
                _invitePopupShown = true;
                String title = LocalizationUtil.GetString("INVITE_REWARD_TITLE", null);
                title = "Reward";
                String message = LocalizationUtil.GetString("INVITE_REWARD_MSG", null);
                message = "You have got rewards for inviting new users!!";
                String buttonText = LocalizationUtil.GetString("INVITE_REWARD_BUTTON", null);
                buttonText = "Collect!";

                Game.mainScreen.PopupWindow.Show(title, message, true, false, false,
                                            () =>
                                            {
                                                // Only the collect action resets the flag; Cancel
                                                // passes no action, so after a cancel the popup
                                                // stays suppressed while a tap on the frame still
                                                // collects.
                                                _invitePopupShown = false;
                                                collectPendingInvitationRewards();
                                            },
                                            null,
                                            null,
                                            buttonText, "Cancel",
                                            "#92FF33FF", "#FF0000FF", "#FFFFFFFF", "#FFFFFFFF",
                                            true, true, string.Empty, string.Empty, null, null, null, null);
            }
        }
        else
        {
            TimerText.color = Color.white;

            // Zero or below means the wait is over or the stored target was found expired.
            if (remainingTimeInSec > 0)
            {
                TitleText.text = LocalizationUtil.GetString("FREE_LOCKER_IN", null); /* _"FREE LOCKER IN"_ */
                // Shows the seconds as a TimeSpan string, so 3725 seconds reads 01:02:05.
                TimerText.text = string.Format("{0:g}", TimeSpan.FromSeconds(remainingTimeInSec).ToString());

                Lock.SetActive(true);
                var animation = GetComponent<Animation>();
                animation.Stop();
            }
            else
            {
                TitleText.text = LocalizationUtil.GetString("COLLECT_YOUR_REWARD", null); /* _"COLLECT YOUR REWARD"_ */
                TimerText.text = LocalizationUtil.GetString("FREE_LOCKER_REWARD", null); /* _"FREE LOCKER REWARD"_ */

                Lock.SetActive(false);
                var animation = GetComponent<Animation>();
                animation.Play("UpcommingChest");
            }
        }
    }

    /// <summary>
    /// Checks the store reward token first, then uncollected invitation rewards, then the free
    /// locker.
    /// </summary>
    public void DidTapOnFrame()
    {
        if (!string.IsNullOrEmpty(Game.userInfo.rewaredToken))
        {
            Game.networkManager.STORE_ClaimRewards(Game.userInfo.rewaredToken, (RM_Reward reward) =>
            {
                // The token is cleared whenever the server answers, even without a reward, so the
                // frame leaves the token state on the next tick.
                Game.userInfo.rewaredToken = string.Empty;
                if (reward != null)
                {
                    Game.analyticsManager.AM_GiftLockerRewarded(reward);

                    Game.mainScreen._chestOpenScreen.Show(reward, false, true, null, UIChestOpenScreen.GachaVisualMode.LockerMode);
                }
            });
        }
        else if (Game.userInfo.friendInvitationRewardGrantedCount > Game.userInfo.friendInvitationRewardCollectedCount)
        {
            collectPendingInvitationRewards();
        }
        else
        {
            // Forced calibration is off, so an expired target is accepted without asking the
            // server; the non-null callback still lets a reset target be checked against it.
            long remainingTimeInSec = getRemainingTime(FreeLockerWaitTime, (long serverRemainingTime) => { }, false);
            if (remainingTimeInSec <= 0)
            {
                // The next wait starts before the reward is shown, so the following tick already
                // shows a full countdown.
                setTimers(FreeLockerWaitTime);

                // The reward depends on the highest unlocked map index, this locker id and the
                // players the user owns.
                RM_Reward reward = Game.rewardManager.GetRewardOfSpecifiedLockerId(Game.userInfo.hiUnlockedMapIdx, LockerId, Game.userInfo.GetPlayersOwned());
                Game.analyticsManager.AM_FreeLockerRewarded(reward);

                Game.mainScreen._chestOpenScreen.Show(reward, false, true, null, UIChestOpenScreen.GachaVisualMode.LockerMode);
            }
        }
    }

    /// <summary>
    /// Rewards are only granted when the invite config exists; the 2 and 20 defaults are never used
    /// because the grant sits inside the null check.
    /// </summary>
    /// <summary>
    /// Grants the invitation rewards not collected yet, if there are any.
    /// </summary>
    private void collectPendingInvitationRewards()
    {
        // Example: 5 granted and 3 collected gives 2 rewards to grant.
        int numOfInvitationRewardGranted = Game.userInfo.friendInvitationRewardGrantedCount - Game.userInfo.friendInvitationRewardCollectedCount;
        Game.userInfo.friendInvitationRewardCollectedCount = Game.userInfo.friendInvitationRewardGrantedCount;  //clears the icon
        if (numOfInvitationRewardGranted > 0)
        {
            this.collectInvitationReward(numOfInvitationRewardGranted);
        }
    }

    private void collectInvitationReward(int numOfInvitationRewardGranted)
    {
        RM_InviteBasicConfig invitationConfig = Game.rewardManager.GetInviteBasicConfig();

        int diamondPerInvitation = 2;
        int goldPerInvitation = 20;
        if (invitationConfig != null)
        {
            diamondPerInvitation = invitationConfig._vGemQty;
            goldPerInvitation = invitationConfig._vCoinQty;

            // Example: a config of 3 gems and 30 coins per invitation with 2 pending gives 6
            // diamonds and 60 gold.
            int totalDiamondQty = diamondPerInvitation * numOfInvitationRewardGranted;
            int totalGoldQty = goldPerInvitation * numOfInvitationRewardGranted;

            RM_InstanceReward instanceReward = new RM_InstanceReward(totalGoldQty, totalDiamondQty, 0);

            RM_Reward reward = new RM_Reward(); ;
            reward.instanceReward = instanceReward;

            Game.analyticsManager.AM_Reward("invitation_reward", Game.userInfo.hiUnlockedMapIdx, totalGoldQty, totalDiamondQty);

            Game.mainScreen._chestOpenScreen.Show(reward, false, true, null, UIChestOpenScreen.GachaVisualMode.LockerMode);
        }
    }


    /// <summary>
    /// Starts a new wait: the uptime target is saved locally at once, and the server target is
    /// saved, with a remote backup, once the server time arrives. Example: uptime 500 and period
    /// 14400 give a target of 14900.
    /// </summary>
    private void setTimers(int waitingPeriodInSec)
    {
        _sysTimer = TimeManager.GetSysUpTime() + waitingPeriodInSec;
        saveTimers(false);

        TimeManager.GetServerTime((long serverTime) =>
        {
            _serverTimer = serverTime + waitingPeriodInSec;
            Debug.Log("UIUpcomingChest - set server Timer to " + _serverTimer);
            this.saveTimers(true);
        });
    }

    /// <summary>
    /// Returns the seconds left until the uptime target. A target at or before now returns 0, a
    /// remainder within one period is returned as is, a larger one is reset to a full period, and a
    /// missing target starts a new wait. Server corrections arrive asynchronously, so they never
    /// change the value returned, only the stored target used by later calls.
    /// </summary>
    private long getRemainingTime(int waitingPeriodInSec, Action<long> serverRemainingTimeCb, bool forceCalibration = false)
    {
        if (_sysTimer > 0)
        {
            long sysUpTimeNow = TimeManager.GetSysUpTime();

            if (sysUpTimeNow >= _sysTimer)
            {
                // An expired target is checked with the server only when the caller forces
                // calibration, passes a callback and a server target exists.
                if (forceCalibration && serverRemainingTimeCb != null && _serverTimer > 0)
                {
                    Debug.LogWarning("UIUpcomingChest -  Has record of unlock server time, ask server for current time");
                    TimeManager.GetServerTime((long serverTimeNow) =>
                    {
                        // Example: server target 20000 and server time 19000 leave 1000 seconds,
                        // so the uptime target moves 1000 past the uptime read before the request;
                        // 0 or less sets it to that reading, which counts as expired.
                        long newRemainingTime = _serverTimer - serverTimeNow;
                        if (newRemainingTime > 0)
                        {
                            _sysTimer = sysUpTimeNow + newRemainingTime;
                        }
                        else
                        {
                            _sysTimer = sysUpTimeNow;
                        }

                        this.saveTimers();

                        Debug.LogWarning("UIUpcomingChest -  Server has response, set remaining time to " + newRemainingTime);
                        serverRemainingTimeCb(newRemainingTime);
                    });
                }
                return 0;
            }

            long remaingTimeInSec = _sysTimer - sysUpTimeNow;
            // setTimers adds exactly one period, so a larger remainder means the uptime clock
            // restarted below its old value. Example: target 14900 and uptime 100 leave 14800,
            // which is reset; uptime 600 leaves 14300, which passes.
            if (remaingTimeInSec <= waitingPeriodInSec)
            {
                return remaingTimeInSec;
            }

            Debug.LogWarning("UIUpcomingChest - The device has reboot and need to recalibrate remaining time");
            // A full period is left from now: with a 14400 period, 14400 seconds are left.
            remaingTimeInSec = waitingPeriodInSec;
            // The reset is saved before asking the server, so the full period holds if the server
            // never answers.
            _sysTimer = sysUpTimeNow + waitingPeriodInSec;
            Debug.LogWarning("UIUpcomingChest- Reseting unlockSysUpTime to " + waitingPeriodInSec + " and remaining time is " + remaingTimeInSec);
            this.saveTimers();

            // Unlike the expired case, this check needs no forceCalibration, so any caller passing
            // a callback triggers it.
            if (serverRemainingTimeCb != null && _serverTimer > 0)
            {
                Debug.LogWarning("UIUpcomingChest -  Has record of unlock server time, ask server for current time");
                TimeManager.GetServerTime((long serverTimeNow) =>
                {
                    long newRemainingTime = _serverTimer - serverTimeNow;
                    if (newRemainingTime > 0)
                    {
                        _sysTimer = sysUpTimeNow + newRemainingTime;
                    }
                    else
                    {
                        _sysTimer = sysUpTimeNow;
                    }
                    this.saveTimers();

                    Debug.LogWarning("UIUpcomingChest -  Server has response, set remaining time to " + newRemainingTime);
                    serverRemainingTimeCb(newRemainingTime);
                });
            }

            return remaingTimeInSec;
        }
        else
        {
            // No stored target: a new wait starts and the full period is reported.
            this.setTimers(waitingPeriodInSec);

            return waitingPeriodInSec;
        }
    }

    /// <summary>
    /// Both values are stored as strings in PlayerPrefs and flushed at once; remoteBackup also asks
    /// the sync manager to save, which setTimers does only after the server target is known.
    /// </summary>
    private void saveTimers(bool remoteBackup = false)
    {
        PlayerPrefs.SetString("FREE_CHEST_SYS_TIMER", _sysTimer.ToString());
        PlayerPrefs.SetString("FREE_CHEST_SERVER_TIMER", _serverTimer.ToString());
        PlayerPrefs.Save();

        if (remoteBackup)
        {
            Debug.LogWarning("UIUpcomingChest -  save timers to server at " + _serverTimer.ToString());
            Game.syncManager.SaveData("UIUpcomingChest - FreeChest Timers");
        }
    }

    private void loadTimers()
    {
        _sysTimer = 0;
        _serverTimer = 0;
        // A missing key or unparsable text leaves 0, which getRemainingTime treats as no timer.
        long.TryParse(PlayerPrefs.GetString("FREE_CHEST_SYS_TIMER"), out _sysTimer);
        long.TryParse(PlayerPrefs.GetString("FREE_CHEST_SERVER_TIMER"), out _serverTimer);
    }

    /// <summary>
    /// Reads the stored uptime target from PlayerPrefs without an instance, returning 0 when none
    /// is stored; no restart correction is applied.
    /// </summary>
    static public long GetFreeChestExpireTimeBasedonSysUpTimer()
    {
        long sysTimer = 0;
        long.TryParse(PlayerPrefs.GetString("FREE_CHEST_SYS_TIMER"), out sysTimer);
        return sysTimer;
    }
}
