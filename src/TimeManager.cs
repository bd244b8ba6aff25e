/*
 * Keeps a single TimeManager and estimates server time from one cached server reading. The reading
 * is stored in seconds together with the local epoch time at which it arrived, and later estimates
 * add the local time elapsed since then. GetServerTime fetches a reading when none is cached,
 * SyncUp repeats that fetch, and resuming from the background clears the cache and refetches. It
 * also turns an expiry time into a remaining time capped by a waiting period.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;


public class TimeManager : MonoBehaviour
{
    //private instance
    private static TimeManager _instance;
    /// <summary>
    /// Both fields stay -1 until a reading arrives; either one being negative means nothing is
    /// cached.
    /// </summary>
    public long lastServerTimeResponse = -1;
    public long lastServerTimeResponseAtLocalTime = -1;
    /// <summary>
    /// True while a server request is pending, so overlapping calls do not start another.
    /// </summary>
    public bool makingServerCall = false;

    public static TimeManager Instance
    {
        get
        {
            return _instance;
        }
    }

    void Awake()
    {
        // A second copy destroys its whole GameObject and leaves the first instance in place.
        if (_instance != null && _instance != this)
        {
            Destroy(this.gameObject);
            return;
        }
        _instance = this;
    }
    void OnApplicationPause(bool isPause)
    {
        if (isPause) {
            //Going to background
            Debug.Log("TimeManager - OnApplicationPause - isPause - is in background");
        } else {
            //Resume from background
            Debug.Log("TimeManager - OnApplicationPause - isPause - is in foreground");
            //refresh serverTime from client
            Instance.lastServerTimeResponse = -1;
            // Clearing the cache forces GetServerTime down the server path; the empty callback
            // only refills the cache.
            Instance.lastServerTimeResponseAtLocalTime = -1;
            GetServerTime((long time) => {});
        }
    }

    void Start()
    {

        Debug.LogWarning("TimeManager - Start: " + "SysUpTime is:" + TimeManager.GetSysUpTime());
    }

    public void SyncUp()
    {
        StartCoroutine(WarmUpTimer());
    }

    protected IEnumerator WarmUpTimer()
    {
        int counter = 0;
        WaitForSeconds timer = new WaitForSeconds(2);
        // Three requests 2 seconds apart; once one succeeds, the rest are answered from the cache.
        while(counter <3 )
        {
            counter++;
            Debug.Log("TimeManager - WarmUp: attempt: " + counter);
            
            TimeManager.GetServerTime((long time) =>
            {
                Debug.Log("TimeManager - WarmUp: attempt: " + counter
                    + " return: " + time);
            });

            yield return timer;
        }
    }


    public static long GetSysUpTime()
    {
        long returnVal = 0;
        // Whole seconds since the Unix epoch by the device's UTC clock, the same value
        // getEpochLocalTimeStamp returns.
        returnVal = (long) (DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1))).TotalSeconds;
        if(returnVal < 0)
        {
            returnVal = (long) (DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1))).TotalSeconds;
        }

        return returnVal;
    }


    public static void GetServerTime(Action<long> cb)       
    {
        if (cb == null)
        {
            return;
        }

        TimeManager timeManager = Instance;

        // With a cached reading the callback runs synchronously. A reading of 1000 taken at local
        // time 990 and asked for at local 1010 gives 1000 + 1010 - 990 = 1020.
        if (timeManager.lastServerTimeResponse >= 0 && timeManager.lastServerTimeResponseAtLocalTime >= 0)
        {
            long localTime = TimeManager.getEpochLocalTimeStamp();
            long serverTime = timeManager.lastServerTimeResponse + localTime - timeManager.lastServerTimeResponseAtLocalTime;

            cb(serverTime);
        }
        else
        {
            // With a request pending, or with the service down or the player unauthenticated, cb
            // is never invoked.
            if (!timeManager.makingServerCall)
            {
                if (AuthService.IsServiceAvailable && AuthService.isAuthenticated)
                {
                    timeManager.makingServerCall = true;
                    Game.networkManager.PLAYER_GetTime((long serverTime) =>
                    {
                        // The server's value is in milliseconds and is stored as seconds; 0 or
                        // less counts as an error and cb is not called.
                        if (serverTime > 0)
                        {
                            Debug.Log("TimeManager - GetServerTime - server return" + " - update " + (serverTime / 1000));
                            // don't need millisec
                            timeManager.lastServerTimeResponse = serverTime / 1000;
                            timeManager.lastServerTimeResponseAtLocalTime = TimeManager.getEpochLocalTimeStamp();
                            timeManager.makingServerCall = false;
                            cb(timeManager.lastServerTimeResponse);
                        }
                        else
                        {
                            Debug.LogWarning("TimeManager - GetServerTime - server error ");
                            timeManager.makingServerCall = false;
                        }
                    });
                }
                else
                {
                    Debug.LogWarning("TimeManager - network is not ready ... can't get server time");
                }
            }
        }
    }

    /// <summary>
    /// Gives the same estimate as GetServerTime but never fetches; it returns -1 when nothing is
    /// cached.
    /// </summary>
    public static long GetEstimatedServerTime() {
        TimeManager timeManager = Instance;

        if (timeManager.lastServerTimeResponse >= 0 && timeManager.lastServerTimeResponseAtLocalTime >= 0)
        {
            long localTime = TimeManager.getEpochLocalTimeStamp();
            long serverTime = timeManager.lastServerTimeResponse + localTime - timeManager.lastServerTimeResponseAtLocalTime;

            return serverTime;
        }

        return -1;
    }

    private static long getEpochLocalTimeStamp()
    {

        return (long)(DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1))).TotalSeconds;
    }

    /// <summary>
    /// A non-positive expiry returns the full waiting period; otherwise the remaining seconds are
    /// clamped to the range 0 to waitingPeriodInSec. With a waiting period of 3600, an expiry 100
    /// seconds ahead gives 100, and one 5000 seconds ahead gives 3600.
    /// </summary>
    public static long EstimateRemainingTimeBasedOnSysUpTimer(int waitingPeriodInSec, long expireTimeBasedOnSysUpTimer)
    {
        if (expireTimeBasedOnSysUpTimer > 0)
        {
            long currentSysUpTimer = GetSysUpTime();
            if (currentSysUpTimer >= expireTimeBasedOnSysUpTimer)
            {
                return 0;
            }

            long remainingTime = expireTimeBasedOnSysUpTimer - currentSysUpTimer;

            if (remainingTime <= waitingPeriodInSec)
            {
                return remainingTime;
            }

            remainingTime = waitingPeriodInSec;
            return remainingTime;
        }

        return waitingPeriodInSec;

    }
}
