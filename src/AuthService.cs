/*
 * Manages the player's online identity: it signs the device in with the game server, keeps the
 * persistent store and the keychain credential in step with the account the server reports, and
 * links or unlinks external accounts. GameAuthentication is the entry point; it takes ids from the
 * store, falls back to the keychain, and hands them to Authentication, which either registers a
 * fresh device id or authenticates the stored one. Results come back through callbacks passed to
 * the network and credential managers, so the caller learns the outcome only when its own callback
 * runs. The external-account methods share one pattern: an error or a declined switch clears the
 * stored provider id, and a plain success saves it.
 */
using System;
using UnityEngine;
using GameSparks.Core;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Api.Messages;

public static class AuthService
{
    /// <summary>
    /// Device OS value sent with both registration and authentication requests, and written to the
    /// store when an account is recovered from the keychain.
    /// </summary>
    private const string CrossDeviceOS = "IB";

    /// <summary>
    /// Parameter order: error message (null on success), canLink (false only on error), whether the
    /// external id already belongs to another user, whether a switch already happened (every call
    /// in this class passes false), then the user id, display name and external id to show.
    /// </summary>
    public delegate void ConnectResponseCallback(string errMsg, bool canLink, bool linkedToAnotherUser, bool switchedToAnotherUser, string userId, string displayName, string externalId);
    /// <summary>
    /// Describes a switch target: the device id and OS to sign in with, plus the user id and
    /// display name of that account.
    /// </summary>
    public delegate void SwitchAccountCallback(string switchToDeviceId, string switchToDeviceOS, string switchToUserId, string switchToDisplayName);

    /// <summary>
    /// Session state is read live from the network manager on each access; the identity properties
    /// below read the persistent store, so they show whatever the last reset or update wrote.
    /// </summary>
    public static bool IsServiceAvailable
    {
        get { return Game.networkManager.IsServiceAvailable; }
    }

    public static bool isAuthenticated
    {
        get { return Game.networkManager.isAuthenticated; }
    }

    public static string SdkVersion
    {
        get { return Game.networkManager.SdkVersion; }
    }

    public static string UserId
    {
        get { return OnlineSystemPersistentStore.UserId; }
    }

    public static string DeviceId
    {
        get { return OnlineSystemPersistentStore.DeviceId; }
    }

    public static string DEVICE_OS
    {
        get { return OnlineSystemPersistentStore.DeviceOS; }
    }

    public static string TagId
    {
        get { return OnlineSystemPersistentStore.TagId; }
    }

    public static string RegionId
    {
        get { return OnlineSystemPersistentStore.RegionId; }
    }

    #region Core auth basic account control
    /// <summary>
    /// The callback gets false only when registration or authentication fails on the server;
    /// keychain save failures and profile update failures are logged or ignored and still end in
    /// true.
    /// </summary>
    public static void GameAuthentication(Action<bool> callback)
    {
        Debug.Log("----- GameAuthentication ------");

        // Both ids must be present to skip the keychain; a store holding a user id but no device
        // id still goes to the keychain lookup.
        string storedUserId = OnlineSystemPersistentStore.UserId;
        string storedDeviceId = OnlineSystemPersistentStore.DeviceId;

        // Scenario 1: First time boot up, will not found anything at local device store
        // Scenario 2: First server reset, device change will be treat as new user, no userid and device id can found
        if (string.IsNullOrEmpty(storedUserId) || string.IsNullOrEmpty(storedDeviceId))
        {
            // Whether the keychain lookup succeeds decides between registering a brand new account
            // and recovering the saved one.
            Game.credentialManager.GetUserCredential(delegate (string error, string userId, string deviceId)
            {
                // If we do not have user credential at keychain, need to do DeviceRegistration to get a new user account id
                if (error != null)
                {
                    Debug.LogWarning("About to Register new user since no user credential at key chain: " + error);
                    // Passing null ids sends Authentication down the registration branch, which
                    // creates a fresh device id.
                    Authentication(null, null, callback);
                }
                else
                {
                    Debug.LogWarning("Find User Credential from key chain, recovery account of user: " + userId);
                    // Update OnlineSystemPersistentStore informaiton since we currently does not have any
                    OnlineSystemPersistentStore.DeviceId = deviceId;
                    // The keychain callback supplies no OS, so the cross-device value is written
                    // instead.
                    OnlineSystemPersistentStore.DeviceOS = CrossDeviceOS ;
                    OnlineSystemPersistentStore.UserId = userId;
                    Authentication(userId, deviceId, callback);
                }
            });
        }
        else
        {
            Authentication(storedUserId, storedDeviceId, callback);
        }
    }

    /// <summary>
    /// Branches on the device id alone: empty means register, anything else means authenticate.
    /// storedUserId is used only to notice that the server returned a different account.
    /// </summary>
    private static void Authentication(string storedUserId, string storedDeviceId, Action<bool> callback)
    {
        string deviceOS = CrossDeviceOS;
            
        if (string.IsNullOrEmpty(storedDeviceId))
        {
            // Do DeviceRegistraiton
            // The same id is sent to the server, saved to the keychain and written to the store,
            // so all three stay in step.
            string newDeviceId = System.Guid.NewGuid().ToString();

            // The same GUID is the device id sent here, saved to the keychain and written to the
            // store on success.
            Game.networkManager.DeviceRegistration(
                newDeviceId,
                deviceOS,
                delegate (string errMsg, string assignedUserId, string displayName, string tag, string region, bool? NewPlayer)
                {
                    if (errMsg != null)
                    {
                        Debug.LogError("AuthService - GameAuthentication - DeviceRegistration failed - errors: " + errMsg);
                        callback?.Invoke(false);
                    }
                    else
                    {
                        //================= Core Athu Data ===============//

                        Game.credentialManager.SeUserCredential(assignedUserId, newDeviceId, delegate (string error) 
                        {
                            if (error != null)
                            {
                                Debug.LogWarning("AuthService - GameAuthentication - Failed to save credential at keychain, got error: " + error);
                            }
                        });

                        // The keychain save above is not awaited; analytics, the store update and
                        // the caller's callback run without waiting for it, and a save failure is
                        // only logged.
                        Game.analyticsManager.AM_Registered(assignedUserId);

                        Debug.Log("AuthService - GameAuthentication - DeviceRegistration - registered , newDeviceId: " + newDeviceId + " userId: " + assignedUserId);

                        // NewPlayer is nullable; only an explicit true rewrites the store with the
                        // new ids and an empty display name. For false or null the store is left
                        // as it was, yet the callback below still reports true.
                        if (NewPlayer != null && NewPlayer == true)
                        {
                            ResetCoreAccountInfoAtOnlineSystemPersistentStore(newDeviceId, deviceOS, assignedUserId, string.Empty);
                            UpdateAdditionalAccountInfo(tag, region);
                        }
                        else
                        {
                            Debug.LogWarning("AuthService - GameAuthentication - DeviceRegistration should not reuse existing device id");
                        }

                        callback?.Invoke(true);
                    }
                });
        }
        else
        {
            // Do DeviceAuthentication
            Game.networkManager.DeviceAuthentication(
                storedDeviceId,
                deviceOS,
                delegate (string errMsg, string assignedUserId, string displayName, string tag, string region, bool? NewPlayer)
                {
                    // A failed authentication reports false without touching the store, so the
                    // next call reads the same ids again.
                    if (errMsg != null)
                    {
                        Debug.LogWarning("AuthService - GameAuthentication - DeviceAuthentication failed - errors: " + errMsg);
                        callback?.Invoke(false);
                    }
                    else
                    {
                        //================= Core Athu Data ===============//

                        Game.credentialManager.SeUserCredential(assignedUserId, storedDeviceId, delegate (string error) 
                        {
                            if (error != null)
                            {
                                Debug.LogWarning("AuthService - GameAuthentication - Failed to save credential at keychain, got error: " + error);
                            }
                        });

                        // An explicit false means an existing account, which is compared with the
                        // stored user id. Example: stored "u1" and returned "u1" refreshes only
                        // tag and region; returned "u2" rebuilds the store for "u2" and re-sends
                        // the display name.
                        if (NewPlayer != null && NewPlayer == false)
                        {
                            if (assignedUserId != storedUserId)
                            {
                                Debug.LogWarning("AuthService - GameAuthentication - DeviceAuthentication should return the same userId - update local account info");

                                // Read before ResetCoreAccountInfoAtOnlineSystemPersistentStore
                                // runs, so the name carried into the rebuilt store and sent to the
                                // server is the one held before the reset.
                                string displayName_ = GetDisplayName();

                                ResetCoreAccountInfoAtOnlineSystemPersistentStore(storedDeviceId, deviceOS, assignedUserId, displayName_);
                                UpdateAdditionalAccountInfo(tag, region);
                                // From our server error handle behavior point of view - they are all the same, need to reset with a new default displayname
                                SetUserProfile(
                                    displayName_,
                                    null,
                                    delegate (bool success)
                                    {
                                        // The profile result is ignored; the caller hears true
                                        // either way.
                                        callback?.Invoke(true);
                                    });

                            }
                            else
                            {
                                UpdateAdditionalAccountInfo(tag, region);
                                callback?.Invoke(true);
                            }
                        }
                        else
                        {
                            // Reached when NewPlayer is true or null: the store is rebuilt around
                            // the returned user id the same way as the mismatch case above.
                            Debug.LogWarning("AuthService - GameAuthentication - DeviceAuthentication should not create new account - unless switching env");

                            string displayName_ = GetDisplayName();

                            ResetCoreAccountInfoAtOnlineSystemPersistentStore(storedDeviceId, deviceOS, assignedUserId, displayName_);
                            UpdateAdditionalAccountInfo(tag, region);
                            // From our server error handle behavior point of view - they are all the same, need to reset with a new default displayname
                            SetUserProfile(
                                displayName_,
                                null,
                                delegate (bool success)
                                {
                                    Debug.Log("AuthService - GameAuthentication - SetDisplayName return : " + success);

                                    callback?.Invoke(true);
                                });
                        }
                    }
                });
        }
    }

    /// <summary>
    /// Reset runs first, so these four values are written onto a freshly reset store; callers
    /// follow with UpdateAdditionalAccountInfo for tag and region.
    /// </summary>
    public static void ResetCoreAccountInfoAtOnlineSystemPersistentStore(string newDeviceId, string newDeviceOS, string newUserId, string displayName)
    {
        OnlineSystemPersistentStore.Reset();
        OnlineSystemPersistentStore.DeviceId = newDeviceId;
        OnlineSystemPersistentStore.DeviceOS = newDeviceOS;
        OnlineSystemPersistentStore.UserId = newUserId;
        OnlineSystemPersistentStore.DisplayName = displayName;
    }

    /// <summary>
    /// Writes whatever the server returned, null included.
    /// </summary>
    public static void UpdateAdditionalAccountInfo(string tag, string region)
    {
        OnlineSystemPersistentStore.TagId = tag;
        OnlineSystemPersistentStore.RegionId = region;
    }

    /// <summary>
    /// Null arguments become empty strings before sending. The stored display name changes only
    /// when the server reports success and the name is non-empty, so sending an empty name leaves
    /// the local copy as it was.
    /// </summary>
    public static void SetUserProfile(string displayName, string badgeId, Action<bool> callback)
    {
        displayName = displayName != null ? displayName : string.Empty;
        badgeId = badgeId != null ? badgeId : string.Empty;

        Game.networkManager.SetUserProfile(displayName, badgeId, delegate (bool success)
        {
            if (success)
            {
                if (displayName != null && displayName.Length > 0)
                {
                    OnlineSystemPersistentStore.DisplayName = displayName;
                }
            }
            callback?.Invoke(success);
        });
    }

    /// <summary>
    /// Returns the store's value directly, so it reflects the last SetUserProfile success or store
    /// reset.
    /// </summary>
    public static string GetDisplayName()
    {
        return OnlineSystemPersistentStore.DisplayName;
    }

    #endregion

    #region External account control
    /// <summary>
    /// The getters fold null and empty into null so callers need only one check; the clear methods
    /// set the field to null.
    /// </summary>
    public static string getLinkedEmailId()
    {
        if(OnlineSystemPersistentStore.EmailId != null && OnlineSystemPersistentStore.EmailId.Length > 0)
        {
            return OnlineSystemPersistentStore.EmailId;
        }
        return null;
    }

    public static void clearLinkedEmailId()
    {
        OnlineSystemPersistentStore.EmailId = null;
    }

    public static string getLinkedGameCenterId()
    {
        if(OnlineSystemPersistentStore.GCId != null && OnlineSystemPersistentStore.GCId.Length > 0)
        {
            return OnlineSystemPersistentStore.GCId;
        }
        return null;
    }

    public static void clearLinkedGameCenterId()
    {
        OnlineSystemPersistentStore.GCId = null;
    }

    public static string getLinkedFacebookId()
    {
        if(OnlineSystemPersistentStore.FBId != null && OnlineSystemPersistentStore.FBId.Length > 0)
        {
            return OnlineSystemPersistentStore.FBId;
        }
        return null;
    }

    public static void clearLinkedFacebookId()
    {
        OnlineSystemPersistentStore.FBId = null;
    }

    public static string GetLinkedGooglePlayGamesId()
    {
        if (OnlineSystemPersistentStore.GPId != null && OnlineSystemPersistentStore.GPId.Length > 0)
        {
            return OnlineSystemPersistentStore.GPId;
        }
        return null;
    }

    public static void clearLinkedGooglePlayId()
    {
        OnlineSystemPersistentStore.GPId = null;
    }

    /// <summary>
    /// Asks the server to attach a Facebook identity. An error clears the stored id and reports
    /// canLink false; a success stores the returned external id and reports the current user. If
    /// the id belongs to another account, the game either restarts into that account with no
    /// callback made, or, when auto-switching is off, clears the stored id and reports the other
    /// account with the linked-to-another-user flag set.
    /// </summary>
    public static void LinkFacebookAccount(bool allowAutoAccountSwitching, string fbToken, string accessToken, bool forceMode, ConnectResponseCallback callback)
    {
        Game.networkManager.ConnectExtAccount(
                "fbId",
                fbToken,
                accessToken,
                forceMode,
                delegate (string errorMsg, string userId, string displayName, bool requireAccountSwitching, string switchToUserId, string switchToDisplayName, string switchToUserName, string switchToDeviceId, string switchToDeviceOS, string externalId)
                {
                    if (errorMsg != null)
                    {
                        OnlineSystemPersistentStore.FBId = null;
                        callback?.Invoke(errorMsg, false, false, false, null, null, null);
                    }
                    else if (requireAccountSwitching)
                    {
                        if (allowAutoAccountSwitching)
                        {
                            // The Facebook external id goes in the fifth RestartGame argument; the
                            // Game Center and Google Play versions use the sixth and seventh, and
                            // the email version passes none.
                            Game.instance.RestartGame(switchToDeviceId, switchToDeviceOS, switchToUserId, switchToDisplayName, externalId, null, null);
                        }
                        else
                        {
                            OnlineSystemPersistentStore.FBId = null;
                            callback?.Invoke(null, true, true, false, switchToUserId, switchToDisplayName, externalId); 
                        }
                    }
                    else
                    {
                        OnlineSystemPersistentStore.FBId = externalId;
                        callback?.Invoke(null, true, false, false, userId, displayName, externalId);
                    }
                });
    }

    /// <summary>
    /// The stored Facebook id is cleared only when the server confirms the disconnect; on failure
    /// it stays and the callback gets false.
    /// </summary>
    public static void UnlinkFacebookAccount(Action<bool> callback)
    {
        Game.networkManager.DisonnectExtAccount("fbId", delegate (bool success)
        {
            if (success)
            {
                clearLinkedFacebookId();
            }
            callback?.Invoke(success);
        });
    }

    /// <summary>
    /// Same flow as LinkFacebookAccount, with the email as identifier and the password as
    /// credential.
    /// </summary>
    public static void LinkEmailAccount(bool allowAutoAccountSwitching, string email, string password, bool forceMode, ConnectResponseCallback callback)
    {
        Game.networkManager.ConnectExtAccount(
                "email",
                email,
                password,
                forceMode,
                delegate (string errorMsg, string userId, string displayName, bool requireAccountSwitching, string switchToUserId, string switchToDisplayName, string switchToUserName, string switchToDeviceId, string switchToDeviceOS, string externalId)
                {
                    if (errorMsg != null)
                    {
                        OnlineSystemPersistentStore.EmailId = null;
                        callback?.Invoke(errorMsg, false, false, false, null, null, null);
                    }
                    else if (requireAccountSwitching)
                    {
                        if (allowAutoAccountSwitching)
                        {
                            Game.instance.RestartGame(switchToDeviceId, switchToDeviceOS, switchToUserId, switchToDisplayName, null, null, null);
                        }
                        else
                        {
                            OnlineSystemPersistentStore.EmailId = null;
                            callback?.Invoke(null, true, true, false, switchToUserId, switchToDisplayName, externalId);
                        }
                    }
                    else
                    {
                        OnlineSystemPersistentStore.EmailId = externalId;
                        callback?.Invoke(null, true, false, false, userId, displayName, externalId);
                    }
                });
    }

    /// <summary>
    /// Same as UnlinkFacebookAccount for the email identity.
    /// </summary>
    public static void UnlinkEmailAccount(Action<bool> callback)
    {
        Game.networkManager.DisonnectExtAccount("email", delegate (bool success)
        {
            if (success)
            {
                clearLinkedEmailId();
            }
            callback?.Invoke(success);
        });
    }

    /// <summary>
    /// Same flow as LinkFacebookAccount, keyed by the Game Center id and checked with its identity
    /// verification signature.
    /// </summary>
    public static void LinkGameCenterAccount(bool allowAutoAccountSwitching, string gcId, string identityVerificationSignature, bool forceMode, ConnectResponseCallback callback)
    {
        Game.networkManager.ConnectExtAccount(
                "gcId",
                gcId,
                identityVerificationSignature,
                forceMode,
                delegate (string errorMsg, string userId, string displayName, bool requireAccountSwitching, string switchToUserId, string switchToDisplayName, string switchToUserName, string switchToDeviceId, string switchToDeviceOS, string externalId)
                {
                    if (errorMsg != null)
                    {
                        OnlineSystemPersistentStore.GCId = null;
                        callback?.Invoke(errorMsg, false, false, false, null, null, null);
                    }
                    else if (requireAccountSwitching)
                    {
                        if (allowAutoAccountSwitching)
                        {
                            Game.instance.RestartGame(switchToDeviceId, switchToDeviceOS, switchToUserId, switchToDisplayName, null, externalId, null);
                        }
                        else
                        {
                            OnlineSystemPersistentStore.GCId = null;
                            callback?.Invoke(null, true, true, false, switchToUserId, switchToDisplayName, externalId);
                        }
                    }
                    else
                    {
                        OnlineSystemPersistentStore.GCId = externalId;
                        callback?.Invoke(null, true, false, false, userId, displayName, externalId);
                    }
                });
    }
    /// <summary>
    /// Same as UnlinkFacebookAccount for the Game Center identity.
    /// </summary>
    public static void UnlinkGameCenterAccount(Action<bool> callback)
    {
        Game.networkManager.DisonnectExtAccount("gcId", delegate (bool success)
        {
            if (success)
            {
                clearLinkedGameCenterId();
            }
            callback?.Invoke(success);
        });
    }

    /// <summary>
    /// Same flow again for Google Play, with the token subject as identifier.
    /// </summary>
    public static void LinkGooglePlayAccount(bool allowAutoAccountSwitching, string gpgTokenSub, string token, bool forceMode, ConnectResponseCallback callback)
    {
        Game.networkManager.ConnectExtAccount(
                "gpId",
                gpgTokenSub,
                token,
                forceMode,
                delegate (string errorMsg, string userId, string displayName, bool requireAccountSwitching, string switchToUserId, string switchToDisplayName, string switchToUserName, string switchToDeviceId, string switchToDeviceOS, string externalId)
                {
                    if (errorMsg != null)
                    {
                        OnlineSystemPersistentStore.GPId = null;
                        callback?.Invoke(errorMsg, false, false, false, null, null, null);
                    }
                    else if (requireAccountSwitching)
                    {
                        if (allowAutoAccountSwitching)
                        {
                            Game.instance.RestartGame(switchToDeviceId, switchToDeviceOS, switchToUserId, switchToDisplayName, null, null, externalId);
                        }
                        else
                        {
                            OnlineSystemPersistentStore.GPId = null;
                            callback?.Invoke(null, true, true, false, switchToUserId, switchToDisplayName, externalId);
                        }
                    }
                    else
                    {
                        OnlineSystemPersistentStore.GPId = externalId;
                        callback?.Invoke(null, true, false, false, userId, displayName, externalId);
                    }
                });
    }

    /// <summary>
    /// Same as UnlinkFacebookAccount for the Google Play identity.
    /// </summary>
    public static void UnlinkGooglePlayAccount(Action<bool> callback)
    {
        Game.networkManager.DisonnectExtAccount("gpId", delegate (bool success)
        {
            if (success)
            {
                clearLinkedGooglePlayId();
            }
            callback?.Invoke(success);
        });
    }

    #endregion
}
