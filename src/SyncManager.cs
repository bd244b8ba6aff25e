/*
 * Keeps game data in step with a remote store once the network service is up and the player is
 * authenticated. When the network manager reports the service as available, the code authenticates
 * and raises its own event. That event's handler resyncs TimeManager and flags a full sync. A
 * monitor coroutine runs about once a second and either runs that sync, backs up local changes
 * flagged by SaveData after a countdown, or pushes the team name when it differs from the display
 * name. A separate timeout coroutine marks the initial sync finished if no sync completes in time.
 */
using System.Collections;
using UnityEngine;
using System;
using System.Collections.Generic;

public class SyncManager : MonoBehaviour
{
    public delegate void AuthenticationEventDelegate(bool didAuthenticate);

    /// <summary>
    /// Start subscribes AuthenticationEventHandler here, which is what turns a successful login
    /// into a full sync request.
    /// </summary>
    public event AuthenticationEventDelegate AuthenticationEventDelegateListeners;

    /// <summary>
    /// Each stage of InitialSyncTimeOut waits this many real-time seconds, so a forced finish comes
    /// after 5 to 20 seconds.
    /// </summary>
    public const int INITIAL_DATA_SYNC_TIMEOUT_SECONDS = 5;
    public const int AUTHENTICATION_COOL_DOWN = 500;

    protected bool _isInitialSyncFinished = false;
    public int authCoolDownTS;
    /// <summary>
    /// Starts true in Start, so the first tick with the service up and authenticated runs a full
    /// sync even without an authentication event.
    /// </summary>
    protected bool _RunFullSync = false;
    /// <summary>
    /// Cleared in OnDestroy so DataSyncMonitor's loop exits at its next check.
    /// </summary>
    protected bool _RunDataSyncMonitor = false;


    // ## unity ##
    void Start()
    {
        Debug.Log("SyncManager - Start ");

        _RunFullSync = true;
        _RunDataSyncMonitor = true;
        AuthenticationEventDelegateListeners += AuthenticationEventHandler;
        Game.networkManager.ServiceAvailabilityEventListeners += ServiceAvailabilityEventHandler;
        _isInitialSyncFinished = false;
        StartCoroutine(this.InitialSyncTimeOut()); // initial sync time out
        
        Debug.Log("SyncManager - Launching DataSyncMonitor!!");
        StartCoroutine(DataSyncMonitor());
    }

    void OnDestroy()
    {
        _RunDataSyncMonitor = false;
    }


    // ## public ##
    public bool isInitialSyncFinished
    {
        get
        {
            return _isInitialSyncFinished;
        }
        set
        {
            _isInitialSyncFinished = value;
        }
    }



    // ## protected ##
    protected IEnumerator InitialSyncTimeOut()
    {
        yield return new WaitForSecondsRealtime(SyncManager.INITIAL_DATA_SYNC_TIMEOUT_SECONDS);
        // Extends the wait in stages while progress is still possible. With the service up,
        // authenticated and not restoring, the total is 15 seconds; with the service down, it is
        // 5. State is rechecked only between stages.
        if (!_isInitialSyncFinished)
        {
            
            if (Game.networkManager.IsServiceAvailable)
            {
                yield return new WaitForSecondsRealtime(SyncManager.INITIAL_DATA_SYNC_TIMEOUT_SECONDS);
        
                if (Game.networkManager.isAuthenticated)
                {
                    yield return new WaitForSecondsRealtime(SyncManager.INITIAL_DATA_SYNC_TIMEOUT_SECONDS);
        
                    if (DataSyncService.IsRestoring)
                    {
                        yield return new WaitForSecondsRealtime(SyncManager.INITIAL_DATA_SYNC_TIMEOUT_SECONDS);
                    }     
                 }
            
             }

            // A sync that completed during the extra waits has already set the flag; otherwise it
            // is forced true here.
            if (! _isInitialSyncFinished)
            {
                Debug.LogWarning("SyncManager - Initial Sync timed out!");
                _isInitialSyncFinished = true;
            }
        }
    }

    internal void ServiceAvailabilityEventHandler(object source, EventArgs e)
    {
        bool isServiceUp = Game.networkManager.IsServiceAvailable;

        Debug.Log("SyncManager - ServiceAvailabilityEventHandler - Network Manager's servce is " + (isServiceUp?"up":"down"));

        if (isServiceUp)
        {
            AuthService.GameAuthentication((bool authSuccess) =>
           {
               // Listeners are notified only if at least one is attached; a failed login is
               // reported as false.
               if (AuthenticationEventDelegateListeners != null)
               {
                   Debug.Log("SyncManager - ServiceAvailabilityEventHandler - Game Authentication: " + (authSuccess ? "PASS" : "FAIL"));
                   AuthenticationEventDelegateListeners(authSuccess);
               }
           });
        }
    }

    internal void AuthenticationEventHandler(bool didAuthenticate)
    {
        NetworkManager networkManager = Game.networkManager;
        bool isServiceUp = networkManager.IsServiceAvailable;

        // Only a successful login with the service up refreshes server time and requests a full
        // sync, which the monitor picks up on its next tick.
        if (isServiceUp && didAuthenticate)
        {
            Debug.Log("SyncManager - Set _RunFullSync flag to schedule full sync");
            TimeManager.Instance.SyncUp();
            _RunFullSync = true;
        }
    }

    protected void SyncGameData()
    {
        try
        {

            // The middle callback replaces the game's data with the store's blocks and reports
            // success. The last callback marks the initial sync finished whether or not it
            // succeeded.
            DataSyncService.SyncData(PrepareDataForBackup, (IDictionary<string, object> publicDataBlock, IDictionary<string, object> privateDataBlock) =>
            {
                Game.instance.ResetData(publicDataBlock, privateDataBlock);
                return true;
            }, (bool success) =>
            {
                _isInitialSyncFinished = true;
                _RunFullSync = false;
            });
        }
        catch (Exception exc)
        {
            Debug.LogWarning("SyncGameData - got exception " + exc);
            _RunFullSync = false;
        }
    }

    ///////////////////////////
    protected IEnumerator DataSyncMonitor()
    {
        // backupTimer counts ticks while local changes are pending, and a backup starts once it
        // drops below zero. From 120, that is the 121st such tick. After a successful backup the
        // timer restarts at minBackUpInterval, so the next backup waits 6 ticks.
        int minBackUpInterval = 5;
        int backupTimer = 120; //The initial backup timer is 120. CANNOT be 0
        yield return new WaitForSeconds(1.0f);          // mm - delayed initial data save

        while ( _RunDataSyncMonitor )
        {
                // While offline or unauthenticated nothing runs, and backupTimer does not count
                // down.
                if (Game.networkManager.IsServiceAvailable && Game.networkManager.isAuthenticated)
                {
                    if (_RunFullSync)
                    {
                        Debug.Log("SyncManager - Got " + "Request to run full sync !!");

                        SyncGameData();
                        // Cleared at once so one request gives one sync; the sync's own callback
                        // also clears it.
                        _RunFullSync = false;
                    }
                    else
                    {
                        if (OnlineSystemPersistentStore.UpdatedGameDataFlag)
                        {
                            backupTimer--;
                            if (backupTimer < 0) //Ignore 0 because it triggers too early
                            {
                                Debug.Log("SyncManager - DataSyncMonitor detects local changes and " + "perform backup now !!");
                                // Keeps the loop from starting a second backup during the 300
                                // ticks before the callback resets the timer.
                                backupTimer = 300; //Hold off further backups until this one reports back
                                try
                                {
                                    DataSyncService.DoBackup(PrepareDataForBackup, (bool success) =>
                                    {
                                        if (success)
                                        {
                                            backupTimer = minBackUpInterval;
                                            Debug.Log("SyncManager - Backup: OK");
                                        }
                                        else
                                        {
                                            backupTimer = 300; //If error, set the backupTimer to high
                                            Debug.Log("SyncManager - Backup: Failed - next backupTimer is: " + backupTimer);
                                        }
                                    });
                                }
                                catch (Exception exc)
                                {
                                    backupTimer = 300; //If error, set the backupTimer to high
                                    Debug.LogWarning("SyncManger - Backup - got exception. " + "next backupTimer is: " + backupTimer + " and exception is " + exc);
                                }
                            }
                        }                            
                        else if(!checkIfTeamNameMatchesDisplayName()) 
                        {
                            syncDisplayName();   //Sync name if not matching
                        }
                    }
                }
            // WaitForSeconds uses scaled time, so the monitor stalls when Time.timeScale is 0,
            // unlike the real-time timeout.
            yield return new WaitForSeconds(1.0f);
        }
    }


    public void SaveData(string by)
    {
        // Only marks data as changed; the monitor performs the backup later, and "by" only appears
        // in the log.
        OnlineSystemPersistentStore.UpdatedGameDataFlag = true;
        Debug.Log("SyncManager - Got request from \"" + by + "\" to save data. " + "Set UpdatedGameDataFlag = true");
    }

    ///////////////////////////////////////////////////////

    public void SaveDataImmediately()
    {
        try
        {
            // Bypasses the connectivity check and backupTimer; the result is only logged.
            DataSyncService.DoBackup(PrepareDataForBackup, (bool success) => { Debug.Log("SyncManager - Backup: " + (success ? "OK" : "FAIL")); });
        }
        catch (Exception exc)
        {
            Debug.LogWarning("SyncManger - Backup - got exception " + exc);
        }
    }
    public bool checkIfTeamNameMatchesDisplayName()
    {
        // Plain string equality, so two nulls match and names differing only in case do not.
        if(Game.userInfo.userName == AuthService.GetDisplayName())
        {
            return true;
        }

        return false;
    }

    private void syncDisplayName()
    {
        try 
        {
            // A null or empty team name is never sent; the logo value is sent as its string form.
            if(Game.userInfo.userName != null && Game.userInfo.userName != string.Empty)
            {
                AuthService.SetUserProfile(Game.userInfo.userName, Game.userInfo.userLogoName.ToString(), success =>
                {
                    if(success)
                    {
                        Debug.LogWarning("SyncManger -- Save team name and logo index to server");
                    }
                    else 
                    {
                        Debug.LogWarning("SyncManger -- Failed to save team name and logo index to server");
                    }
                });
            }
        }
        catch(Exception exc)
        {
          Debug.LogWarning("SyncManger - syncDisplayName - got exception " + exc);  
        }
    }

    /// <summary>
    /// Data provider for both SyncData and DoBackup; it always reports success.
    /// </summary>
    private static bool PrepareDataForBackup(out IDictionary<string, object> publicDataBlock, out IDictionary<string, object> privateDataBlock)
    {
        // A backup made before the Preloader has read the saved data (during the initial sync) reads it first;
        // it is read once a run.
        Game.instance.LoadSavedData();
        publicDataBlock = Game.instance.PublicData;
        privateDataBlock = Game.instance.PrivateData;
        return true;
    }
}
