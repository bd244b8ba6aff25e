/*
 * Keeps game data in step with a server-side backup through the network manager. Each backup or
 * restore records the server's version string in the persistent store and clears
 * UpdatedGameDataFlag, so that stored version plus the flag let SyncData decide whether to upload,
 * download or do nothing. SyncData first fetches only the server's version, then calls DoBackup or
 * the private DoRestore. Callers supply delegates that turn game state into public and private
 * dictionaries and apply restored dictionaries back; results reach the caller only through its
 * Action<bool> callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class DataSyncService
{
    /// <summary>
    /// Fills both dictionaries from current game state; returning false aborts the backup and the
    /// out values are not sent.
    /// </summary>
    public delegate bool PrepareDataForBackupDelegate(out IDictionary<string, object> publicDataBlock, out IDictionary<string, object> privateDataBlock);
    /// <summary>
    /// Yields one path into the private data and the value to store there, sent instead of whole
    /// blocks.
    /// </summary>
    public delegate bool PrepareDataForIncrementalBackupOfPrivateDataDelegate(out IList<string> path, out object data);
    /// <summary>
    /// Applies downloaded blocks to game state; returning false leaves the stored backup version
    /// unchanged.
    /// </summary>
    public delegate bool RestoreDataFromBackupDelegate(IDictionary<string, object> publicDataBlock, IDictionary<string, object> privateDataBlock);

    /// <summary>
    /// True from the start of DoRestore until its server reply is handled, on every outcome; the
    /// backup methods never change it.
    /// </summary>
    public static bool IsRestoring = false;

    /// <summary>
    /// Guards run in order: a missing callback is logged and nothing else happens; a missing
    /// delegate, an unauthenticated session or a failed prepare each report false. Otherwise both
    /// whole blocks are sent along with the last version this client knows.
    /// </summary>
    public static void DoBackup(PrepareDataForBackupDelegate prepareDelegate, Action<bool> callback)
    {
        if (callback == null)
        {
            Debug.LogError("DataSyncService - DoBackup - Callback not defined");
            return;
        }

        if (prepareDelegate == null)
        {
            Debug.LogError("DataSyncService - DoBackup - Invalid arguments");            
            callback?.Invoke(false);
            return;
        }

        if(!Game.networkManager.isAuthenticated)
        {
            Debug.Log("DataSyncService - DoBackup - abort since session is not authenticated");
            callback?.Invoke(false);
            return;
        }

        if(prepareDelegate(out IDictionary<string, object> publicDataBlock, out IDictionary<string, object> privateDataBlock))
        {
            string lastBackUpVersionFromClient = OnlineSystemPersistentStore.LastOnlineBackupVersion;
            Game.networkManager.SaveDataBlock(
                lastBackUpVersionFromClient,
                string.Empty,
                publicDataBlock,
                privateDataBlock,
                delegate (string errMsg, string backedUpVersion)
                {
                    if (errMsg != null)
                    {
                        Debug.LogError("DataSyncService - DoBackup - SaveDataBlock failed - errors: " + errMsg);
                        callback?.Invoke(false);
                    }
                    else
                    {
                        // A reply with no error but no version counts as failure; the stored
                        // version and dirty flag stay as they were.
                        if (backedUpVersion != null)
                        {
                            // Update local information to prevent from unnecessary backup/restore
                            OnlineSystemPersistentStore.LastOnlineBackupVersion = backedUpVersion;
                            // Clearing the flag after a confirmed save lets SyncData take its
                            // no-action branch next time if versions still match.
                            OnlineSystemPersistentStore.UpdatedGameDataFlag = false;
                            Debug.Log("DataSyncService - DoBackup - SaveDataBlock return server backup version: " + backedUpVersion);
                            callback?.Invoke(true);
                        }
                        else
                        {
                            Debug.LogError("DataSyncService - DoBackup - SaveDataBlock return invalid version: ");
                            callback?.Invoke(false);
                        }
                    }
                });
        }
        else
        {
            Debug.LogError("DataSyncService - DoBackup - prepareDataForBackupDelegate return error - abort backup");

            // Prepare failed, but no errors
            callback?.Invoke(false);
        }
    }

    /// <summary>
    /// Same guards and reply handling as DoBackup, but sends one path and value into the private
    /// block; a successful reply also advances the stored version and clears the dirty flag.
    /// </summary>
    public static void DoIncrementalBackupOfPrivateData(PrepareDataForIncrementalBackupOfPrivateDataDelegate prepareDelegate, Action<bool> callback)
    {
        if (callback == null)
        {
            Debug.LogError("DataSyncService - DoIncBackupOfPrivateData - Callback not defined");
            return;
        }

        if (prepareDelegate == null)
        {
            Debug.LogError("DataSyncService - DoIncBackupOfPrivateData - Invalid arguments");
            callback?.Invoke(false);
            return;
        }

        if (!Game.networkManager.isAuthenticated)
        {
            Debug.Log("DataSyncService - DoIncBackupOfPrivateData - abort since session is not authenticated");
            callback?.Invoke(false);
            return;
        }

        if(prepareDelegate(out IList<string> path, out object data))
        {
            string lastBackUpVersionFromClient = OnlineSystemPersistentStore.LastOnlineBackupVersion;
            Game.networkManager.UpdatePrivateDataBlock(
                lastBackUpVersionFromClient,
                string.Empty,
                path,
                data,
                delegate (string errMsg, string backedUpVersion)
                {
                    if (errMsg != null)
                    {
                        Debug.LogError("DataSyncService - DoIncBackupOfPrivateData - SaveDataBlock failed - errors: " + errMsg);
                        callback?.Invoke(false);
                    }
                    else
                    {
                        if (backedUpVersion != null)
                        {
                            // Update local information to prevent from unnecessary backup/restore
                            OnlineSystemPersistentStore.LastOnlineBackupVersion = backedUpVersion;
                            OnlineSystemPersistentStore.UpdatedGameDataFlag = false;
                            Debug.Log("DataSyncService - DoIncBackupOfPrivateData - SaveDataBlock return server backup version: " + backedUpVersion);
                            callback?.Invoke(true);
                        }
                        else
                        {
                            Debug.LogError("DataSyncService - DoIncBackupOfPrivateData - SaveDataBlock return invalid version: ");
                            callback?.Invoke(false);
                        }
                    }
                });
        }
        else
        {
            Debug.LogError("DataSyncService - DoIncBackupOfPrivateData - prepareDataForBackupDelegate return error - abort backup");

            // Prepare failed, but no errors
            callback?.Invoke(false);
        }
    }

    /// <summary>
    /// Reached only from SyncData, which has already checked authentication; this method does not
    /// check it itself. A null callback returns silently, without the log line the backup methods
    /// write.
    /// </summary>
    private static void DoRestore(RestoreDataFromBackupDelegate restoreDelegate, Action<bool> callback)
    {
        if (callback == null)
        {
            return;
        }

        if (restoreDelegate == null)
        {
            Debug.LogError("DataSyncService - DoRestore -  Invalid arguments");            
            callback?.Invoke(false);
            return;
        }

        // Set before the request so it is already true while the reply is pending; each branch
        // below clears it before invoking the callback.
        IsRestoring = true;        
        Game.networkManager.LoadDataBlock(
                true,
                true,
                delegate (string errMsg, string lastOnlineBackupVersionAtServer, IDictionary<string, object> publicDataBlock, IDictionary<string, object> privateDataBlock)
                {
                    if (errMsg != null)
                    {
                        Debug.LogError("DataSyncService - DoRestore - LoadDataBlock failed - errors: " + errMsg);
                        IsRestoring = false;
                        callback?.Invoke(false);
                    }
                    else
                    {
                        // Version, public block and private block must all be present; any missing
                        // one aborts before the restore delegate runs, so game state is not
                        // touched.
                        if (lastOnlineBackupVersionAtServer == null)
                        {
                            IsRestoring = false;
                            Debug.LogError("DataSyncService - DoRestore - LoadDataBlock returned null last backup version - abort restore");
                            callback?.Invoke(false);
                        }
                        else if (publicDataBlock == null)
                        {
                            IsRestoring = false;
                            Debug.LogError("DataSyncService - DoRestore - LoadDataBlock returned null publicDataBlock - abort restore");
                            callback?.Invoke(false);
                        }
                        else if (privateDataBlock == null)
                        {
                            IsRestoring = false;
                            Debug.LogError("DataSyncService - DoRestore - LoadDataBlock returned null privateDataBlock - abort restore");
                            callback?.Invoke(false);
                        }
                        else
                        {
                            if (restoreDelegate(publicDataBlock, privateDataBlock))
                            {
                                // The server version is saved only after the delegate succeeds.
                                // Example: client holds "7", server "9"; a successful restore
                                // stores "9" and clears the flag, so the next SyncData matches and
                                // does nothing, while a failed restore keeps "7" and the next
                                // SyncData tries to restore again.
                                OnlineSystemPersistentStore.LastOnlineBackupVersion = lastOnlineBackupVersionAtServer;
                                OnlineSystemPersistentStore.UpdatedGameDataFlag = false;

                                IsRestoring = false;
                                callback?.Invoke(true);
                            }
                            else
                            {
                                Debug.LogError("DataSyncService - DoRestore - restore callback return errors - will not update version info");
                                IsRestoring = false;
                                callback?.Invoke(false);
                            }
                        }
                    }
                });
    }

    /// <summary>
    /// Uses only the server's version from the first request: no server version means back up; no
    /// local version means restore; equal versions mean back up if UpdatedGameDataFlag is set,
    /// otherwise report true; different versions mean restore.
    /// </summary>
    public static void SyncData(PrepareDataForBackupDelegate prepareDelegate, RestoreDataFromBackupDelegate restoreDelegate, Action<bool> callback)
    {
        if (prepareDelegate == null || restoreDelegate == null)
        {
            Debug.LogError("DataSyncService - SyncData - Invalid arguments");
            callback?.Invoke(false);
        }

        if(Game.networkManager.isAuthenticated)
        {
            // This probe passes false, false and its returned blocks are never read; DoRestore
            // makes its own request with true, true when the data is needed.
            Game.networkManager.LoadDataBlock(
                    false,
                    false,
                    delegate (string errMsg, string lastOnlineBackupVersionAtServer, IDictionary<string, object> puDB, IDictionary<string, object> prDB)
                    {
                        if (errMsg != null)
                        {
                            Debug.LogError("DataSyncService - SyncData - LoadDataBlock failed - errors: " + errMsg);
                            callback?.Invoke(false);
                        }
                        else
                        {
                            if (lastOnlineBackupVersionAtServer == null)
                            {
                                Debug.Log("DataSyncService - SyncData - No backup data at server, do backup now");                                
                                DoBackup(prepareDelegate, delegate (bool success) { callback?.Invoke(success); });
                            }
                            else
                            {
                                string lastOnlineBackupVersionInfoFromClient = OnlineSystemPersistentStore.LastOnlineBackupVersion;
                                if (lastOnlineBackupVersionInfoFromClient == null)
                                {
                                    Debug.Log("DataSyncService - SyncData - Found good backup at server but no local backup info, decide to restore");
                                    DoRestore(restoreDelegate, delegate (bool success) { callback?.Invoke(success); });
                                }
                                else
                                {
                                    if (lastOnlineBackupVersionInfoFromClient == lastOnlineBackupVersionAtServer)
                                    {
                                        if (OnlineSystemPersistentStore.UpdatedGameDataFlag)
                                        {
                                            Debug.Log("DataSyncService - SyncData - Backup version at server and client side match, but local data has been update, dobackup now");
                                            DoBackup(prepareDelegate, delegate (bool success) { callback?.Invoke(success); });
                                        }
                                        else
                                        {
                                            Debug.Log("DataSyncService - SyncData - Backup version at server and client side match, and no local change, no action");
                                            callback?.Invoke(true);
                                        }
                                    }
                                    else
                                    {
                                        // This branch does not consult UpdatedGameDataFlag, so
                                        // local changes not yet backed up are replaced by the
                                        // server copy.
                                        Debug.LogWarning("DataSyncService - SyncData - Backup version at server and client side does not match, restore from server");
                                        DoRestore(restoreDelegate, delegate (bool success) { callback?.Invoke(success); });
                                    }
                                }
                            }
                        }
                    });
        }
        else
        {
            Debug.LogError("DataSyncService - SyncData - Abort because session is not authenticated");
            callback?.Invoke(false);
        }
    }
}
