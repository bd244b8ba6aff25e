/*
 * Gates a rewarded video ad behind a cooldown and shows a countdown until it can be watched again.
 * When the component is enabled, it loads the reward config for the player's highest unlocked map
 * and restores two saved deadlines from PlayerPrefs. It then starts a once-per-second coroutine
 * that refreshes the countdown label, or opens the Earn tooltip once the wait reaches zero. The
 * deadline is kept twice: against the device uptime counter for local checks, and against server
 * time so the uptime deadline can be recalibrated. GetRemainingTimeToNextVideoAd reconciles the
 * two and persists every change, and a finished ad restarts both through SetNextVideoAdTimers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.Advertisements;


public class AdViewer : MonoBehaviour {

    //UI Elements
    public Text RemainingTime;
    public Button WatchAdButtom;
    public ToolTip Earn;
    /// <summary>
    /// Default cooldown of 3600 * 4 = 14400, used as seconds by the interval fields; the reward
    /// config replaces it when one exists.
    /// </summary>
    public const int MinIntervalBetweenAdViewing = 3600 * 4;
    public const string DefaultPlacementAd = "rewardedVideo";

    //config values
    private int _minIntervalBetweenVideoAd = MinIntervalBetweenAdViewing;
    /// <summary>
    /// Ad placement passed to Game.adManager.ShowAd; replaced by the config's placement in
    /// InitAdViewer.
    /// </summary>
    private string _placementAd = DefaultPlacementAd;

    //Server Timer Values
    private long _nextVideoAdSysTimer; //UTC Millisecond
    /// <summary>
    /// Deadline on the server clock, kept so the uptime deadline can be rebuilt after the uptime
    /// counter changes; 0 means no server deadline was recorded yet.
    /// </summary>
    private long _nextVideoAdServerTimer; //UTC Millisecond

    //cache to object
    private RM_AdWatchRewardConfig _adWatchRewardConfig;

    //state
    private bool _monitoring = true;
    /// <summary>
    /// Set again whenever time is left, so the Earn tooltip opens once per transition to zero
    /// rather than on every tick.
    /// </summary>
    private bool _callTooltip = true;


    //Events
    private void OnEnable()
    {
        Debug.Log("AdViewer - OnEnable");
        // Runs before the coroutine starts, so the first tick already uses the configured interval
        // and the restored deadlines.
        InitAdViewer();
        StartCoroutine(MonitorEvents());
    }

    private void Start()
    {
        //hookup buttons action
        WatchAdButtom.onClick.AddListener(DidTapWatchAdButton);

    }

    //Monitoring
    protected IEnumerator MonitorEvents()
    {
        Debug.Log("AdViewer - MonitorEvents - Start");
        WaitForSeconds timer = new WaitForSeconds(1);
        // _monitoring is never cleared here, so the loop runs until Unity stops the coroutine,
        // e.g. when the object is disabled.
        while (_monitoring)
        {
            UpdateRemainingTime();
            yield return timer;
        }
    }

    //Refresh UI
    private void UpdateRemainingTime()
    {
        // Passes no callback, so a tick never triggers the server recalibration that needs one.
        long timeLeft = GetRemainingTimeToNextVideoAd(_minIntervalBetweenVideoAd, null);
        if (timeLeft > 0)
        {
            // Example: 3725 seconds left shows as 01:02:05.
            RemainingTime.text = string.Format("{0:g}", TimeSpan.FromSeconds(timeLeft).ToString());
            RemainingTime.gameObject.SetActive(true);
            _callTooltip = true;
        }
        else if (_callTooltip)
        {
            Earn.Open(string.Empty);
            _callTooltip = false;
        }
    }

    //Actions
    public void DidTapWatchAdButton()
    {
        // The no-op callback is still non-null, so a zero result can start a server check. That
        // check may push the uptime deadline forward later, but the 0 returned here already lets
        // this tap proceed.
        long timeLeft = GetRemainingTimeToNextVideoAd(_minIntervalBetweenVideoAd,  (serverRemainingTime) => {
            //do nothing this call back is only available when calibration, but watching a video ad is a direct user action, not part of auto calibration
        }, true);

        if (timeLeft <= 0)
        {
            WatchAdToEarnReward(_placementAd,  (watchedAdSuccessfullty) => {
                if (watchedAdSuccessfullty)
                {
                    // The cooldown restarts only on a finished ad; skipped or failed ads leave it
                    // at zero so the player can retry.
                    SetNextVideoAdTimers(_minIntervalBetweenVideoAd);
                }
            });
            // Closes the tooltip as soon as the confirm popup is requested, not after the ad
            // result arrives.
            Earn.Close();
        }
        else
        {
            // Assumes an Animation component with an "AdTimer" clip on this object; checking
            // IsPlaying keeps repeated taps from restarting the clip.
            Animation anim = gameObject.GetComponent<Animation>();
            if (!anim.IsPlaying("AdTimer"))
            {
                anim.Play("AdTimer");
            }
            Debug.Log("Can't watch add - remaining time is : " + timeLeft);
        }
    }

    //Init Ad Viewer and renturn remaining time
    private void InitAdViewer()
    {
        //load configured reward from Rule
        _adWatchRewardConfig = Game.rewardManager.GetAdWatchRewardConfig(Game.userInfo.hiUnlockedMapIdx);
        // Without a config, the default interval and placement stay, and the reward later falls
        // back to 0 coins and 0 gems.
        if (_adWatchRewardConfig != null)
        {
            _minIntervalBetweenVideoAd = _adWatchRewardConfig._vMinIntervalInSec;
            _placementAd = _adWatchRewardConfig._vPlacementAd;
        }

        //Get value fro playerPrefs
        loadNextVideoAdTimers();

        //Calibrate remaining time with server in case there is time drift
        long timeLeft = GetRemainingTimeToNextVideoAd(_minIntervalBetweenVideoAd, (serverRemainingTime) => {

        }, true);
        Debug.Log("AdViewerr - Start: remaining Time to next Video Ad is " + timeLeft);
    }

    //Control Ad in app purchase
    void WatchAdToEarnReward(string placementAd, System.Action<bool> callback)
    {
        // Confirmation popup; the ad is requested only from its confirm action.
        Game.mainScreen.PopupWindow.Show(LocalizationUtil.GetString("EARN_REWARD_POPUP_TITLE"), LocalizationUtil.GetString("EARN_REWARD_POPUP_CONTENT"), true, true, false, () => 
        {
            Game.adManager.ShowAd(placementAd, (result) => {
                switch(result)
                {
                    case ShowResult.Finished:
                        Debug.Log("AdViewerr - UnityEngine.Advertisements.ShowResult.Finished");
                        // Reward amounts are read when the ad finishes, so they come from the
                        // config cached at the last enable.
                        int coinsReward = 0, gemsReward = 0;
                        if (_adWatchRewardConfig != null)
                        {
                            coinsReward = _adWatchRewardConfig._vCoinQty;
                            gemsReward = _adWatchRewardConfig._vGemQty;
                        }

                        // The reward is granted only when the player presses the claim button on
                        // this popup.
                        Game.mainScreen.PopupWindow.Show(LocalizationUtil.GetString("WATCHED_AD_CLAIM_REWARD_POPUP_TITLE"), LocalizationUtil.GetString("WATCHED_AD_CLAIM_REWARD_POPUP_CONTENT"), true, false, false, () => {
                            //Create a reward object of a zero value roll as a chest
                            RM_LockerReward reward = new RM_LockerReward(0, coinsReward, gemsReward, new List<RM_Card>());
                            // Wraps the coins and gems in a locker reward with a 0 first value and
                            // no cards, so the chest-open screen can display them.
                            RM_Reward fixedChestRoll = new RM_Reward();
                            fixedChestRoll.lockerReward = reward;
                            //Sent Analytic
                            Game.analyticsManager.AM_AdWatchedRewarded(fixedChestRoll);
                            Game.mainScreen._chestOpenScreen.Show(fixedChestRoll, false, true, null, UIChestOpenScreen.GachaVisualMode.LockerMode, false);
                       }, null, null, LocalizationUtil.GetString("CLAIM_BUTTON"));
                        // Invoked right after the claim popup is shown, so the cooldown starts
                        // even if the claim has not been pressed yet.
                        callback(true);
                        break;
                    case ShowResult.Skipped:
                        Debug.Log("AdViewerr - UnityEngine.Advertisements.ShowResult.Skipped");
                        Game.mainScreen.PopupWindow.Show(LocalizationUtil.GetString("SKIPPED_AD_POPUP_TITLE"), LocalizationUtil.GetString("SKIPPED_AD_POPUP_CONTENT"), true, false, false, null, null, null, LocalizationUtil.GetString("OK"), "Cancel");
                        callback(false);
                        break;
                    case ShowResult.Failed:
                        Debug.Log("AdViewerr - UnityEngine.Advertisements.ShowResult.Failed");
                        Game.mainScreen.PopupWindow.Show(LocalizationUtil.GetString("FAILED_TO_SHOW_AD_POPUP_TITLE"), LocalizationUtil.GetString("FAILED_TO_SHOW_AD_POPUP_CONTENT"), true, false, false, null, null, null, LocalizationUtil.GetString("OK"),"Cancel");
                        callback(false);
                        break;
                }
            });
        },null, null, "Confirm", "Cancel", "#92FF33FF", "#FF0000FF", "#FFFFFFFF", "#FFFFFFFF", false);
    }

    //Time Management
    private long GetRemainingTimeToNextVideoAd(int waitingPeriodInSec, System.Action<long> serverRemainingTimeCb, bool forceCalibration = false)
    {
        // A value of 0 or less means no deadline is stored, which falls through to starting a full
        // wait at the end.
        if (_nextVideoAdSysTimer > 0)
        {
            long nowSysUpTime = TimeManager.GetSysUpTime();
            // Deadline reached: the result is 0 at once; an optional server check runs only when
            // forced, given a callback, and a server deadline exists.
            if (nowSysUpTime >= _nextVideoAdSysTimer)
            {
                //perform calibration
                if (forceCalibration && serverRemainingTimeCb != null && _nextVideoAdServerTimer > 0)
                {
                    Debug.LogWarning("GetRemainingTimeToNextVideoAd -  Has record of unlock server time, ask server for current time");
                    TimeManager.GetServerTime((serverTimeNow) =>
                    {
                        // Example: server deadline 50000 and server now 45000 give 5000 left, so
                        // the uptime deadline becomes the captured nowSysUpTime + 5000.
                        long serverRemainingTime = _nextVideoAdServerTimer - serverTimeNow;
                        if (serverRemainingTime > 0)
                        {
                            //if somehow there is time left, put the time back on the devide SysUpTime counter
                            _nextVideoAdSysTimer = nowSysUpTime + serverRemainingTime;
                        }
                        else
                        {
                            _nextVideoAdSysTimer = nowSysUpTime;
                        }

                        SaveNextAdVideoTimers(false);
                        Debug.LogWarning("AdViewerr -  Server has response, set remaining time to " + serverRemainingTime);
                        serverRemainingTimeCb(serverRemainingTime);
                    });
                }

                return 0;
            }
            // Remaining time on the uptime counter; a value larger than the whole interval cannot
            // come from a deadline set with that interval.
            long remainingTime = _nextVideoAdSysTimer - nowSysUpTime;
            //interval is normal or very tiny and acceptable, no need to calibrate
            if (remainingTime <= waitingPeriodInSec)
            {
                return remainingTime;
            }

            Debug.LogWarning("GetRemainingTimeToNextVideoAd - timeleft is larger that waitingPeriodInSec : " + waitingPeriodInSec + " where timeLeft : " + remainingTime + " is determined by _nextVideoAdSysTimer:" + _nextVideoAdSysTimer + " minus sysUpTimeNow: " + nowSysUpTime);
            Debug.LogWarning("GetRemainingTimeToNextVideoAd - The device may be rebooted and need to recalibrate remaining time");

            //however there is time drift due to reboot of the device, perform rough calibration
            remainingTime = waitingPeriodInSec;
            // Example: interval 14400, uptime now 1000, stored deadline 20000 gives 19000 > 14400,
            // so the deadline is reset to 15400 and 14400 is returned.
            _nextVideoAdSysTimer = nowSysUpTime + waitingPeriodInSec; //adjust unlockTime based on new time counter;
            Debug.LogWarning("GetRemainingTimeToNextVideoAd- Reseting unlockSysUpTime to " + waitingPeriodInSec + " and remaining time is " + remainingTime);
            SaveNextAdVideoTimers(false);

            //if has rough remaining time and caller wanna callibrate with server, give back rough result first, then after fetch server result
            if (serverRemainingTimeCb != null && _nextVideoAdServerTimer > 0)
            {
                Debug.LogWarning("GetRemainingTimeToNextVideoAd -  Has record of unlock server time, ask server for current time");
                TimeManager.GetServerTime((serverTimeNow) =>
                {
                    long serverRemainingTime = _nextVideoAdServerTimer - serverTimeNow;
                    if (serverRemainingTime > 0)
                    {
                        //if somehow there is time left, put the time back on the devide SysUpTime counter
                        _nextVideoAdSysTimer = nowSysUpTime + serverRemainingTime;
                    }
                    else
                    {
                        _nextVideoAdSysTimer = nowSysUpTime;
                    }
                    SaveNextAdVideoTimers(false);
                    Debug.LogWarning("GetRemainingTimeToNextVideoAd -  Server has response, set remaining time to " + serverRemainingTime);
                    serverRemainingTimeCb(serverRemainingTime);
                });
            }
            return remainingTime;
        }

        //if unlock timer was not initialzed/expired refresh timer
        SetNextVideoAdTimers(waitingPeriodInSec);
        return waitingPeriodInSec;
    }

    /// <summary>
    /// Values are stored as strings because PlayerPrefs has no long setter; the remote sync runs
    /// only when the server deadline was just set.
    /// </summary>
    private void SaveNextAdVideoTimers(bool remoteBackup = false)
    {
        PlayerPrefs.SetString("NEXT_VIDEO_AD_SYS_TIMER", _nextVideoAdSysTimer.ToString());
        PlayerPrefs.SetString("NEXT_VIDEO_AD_SERVER_TIMER", _nextVideoAdServerTimer.ToString());
        PlayerPrefs.Save();

        if (remoteBackup)
        {
            Debug.LogWarning("VideoAdViewer -  save timers to server at " + _nextVideoAdServerTimer.ToString());
            Game.syncManager.SaveData("VideoAdViewer - FreeChest Timers");
        }
    }

    private void loadNextVideoAdTimers()
    {
        _nextVideoAdSysTimer = 0;
        _nextVideoAdServerTimer = 0;

        // TryParse writes 0 on failure, so a missing or unreadable value leaves the timer at 0,
        // which is treated as unset.
        long.TryParse(PlayerPrefs.GetString("NEXT_VIDEO_AD_SYS_TIMER"), out _nextVideoAdSysTimer);
        long.TryParse(PlayerPrefs.GetString("NEXT_VIDEO_AD_SERVER_TIMER"), out _nextVideoAdServerTimer);
    }

    //set timer for watching 1 video
    private void SetNextVideoAdTimers(int waitingPeriodInSec)
    {
        _nextVideoAdSysTimer = TimeManager.GetSysUpTime() + waitingPeriodInSec; // in seconds
        // The uptime deadline is saved before the server request so it survives even if no server
        // answer arrives.
        SaveNextAdVideoTimers(false); //save sys timer first in case network call time out

        TimeManager.GetServerTime((serverTime) =>
        {
            // The server deadline is set only when the server replies, and only that reply
            // triggers the remote backup.
            _nextVideoAdServerTimer = serverTime + waitingPeriodInSec;
            Debug.Log("VideoAdViewer - set server Timer to " + _nextVideoAdServerTimer);
            SaveNextAdVideoTimers(true);
        });
    }
}
