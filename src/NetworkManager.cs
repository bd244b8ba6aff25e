/*
 * Wraps the GameSparks client for the game. It sends authentication, profile, push registration,
 * versioned save data, social, store and time requests, mostly as LogEventRequest events, and
 * turns each response into plain values passed to a caller-supplied callback. Start subscribes
 * five handlers to GameSparks static events and starts the RebootService coroutine. OnDestroy
 * removes the same five handlers, ends the coroutine loop and shuts the SDK down. Server-pushed
 * messages go to C# events, to Game.userInfo and Game.analyticsManager, or, on session
 * termination, to a native alert whose callback sets a flag that RebootService polls once a
 * second. Response errors are reduced to short strings such as "NOTAUTHENTICATED", "UNKNOWN" or
 * "UNEXPECTED", so callers compare strings instead of reading GSData.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using GameSparks.Core;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using Networking;
using GameSparks.Api.Messages;

/// <summary>
/// Attached to a GameObject. Unity calls Start and OnDestroy, and those two calls bracket both the
/// event subscriptions and the reboot polling loop.
/// </summary>
public class NetworkManager : MonoBehaviour
{
    // -------------------- Network Code definitions ---------
    public const string ErrorKey = "error";

    /// <summary>
    /// These keys serve two purposes. They name attributes on outgoing requests, and they are the
    /// field names read back from response ScriptData, so renaming one changes the wire format on
    /// both sides.
    /// </summary>
    public const string NewPlayerKey = "newPlayer";
    public const string UserIdKey = "userId";
    public const string DisplayNameKey = "displayName";
    public const string BadgeIdKey = "badgeId";
    public const string EmailKey = "email";
    public const string GCIdKey = "gcId";
    public const string GPIdKey = "gpId";
    public const string FBIdKey = "fbId";
    public const string PasswordKey = "password";
    public const string ExternalIdKey = "externalId";
    public const string TagKey = "tag";
    public const string RegionKey = "region";

    // account switch
    public const string SwitchToUserIdKey = "switchToUserId";
    /// <summary>
    /// The switch-to keys, together with SwitchToUserIdKey, are the script data fields that
    /// ConnectExtAccount reads. A non-null SwitchToUserIdKey value is what marks a connect result
    /// as needing an account switch.
    /// </summary>
    public const string SwitchToDisplayNameKey = "switchToDisplayName";
    public const string SwitchToUserNameKey = "switchToUserName";
    public const string SwitchToDeviceIdKey = "switchToDeviceId";
    public const string SwitchToDeviceOSKey = "switchToDeviceOS";
    public const string SwitchFromUserIdKey = "switchFromUserId";
    public const string SwitchFromUserNameKey = "switchFromUserName";
    public const string SwitchFromDeviceIdKey = "switchFromDeviceId";
    public const string SwitchFromDeviceOSKey = "switchFromDeviceOS";
    public const string SwitchFromDisplayNameKey = "switchFromDisplayName";

    /// <summary>
    /// Used by SaveDataBlock, UpdatePrivateDataBlock and LoadDataBlock. The version keys are sent
    /// as attributes, and CurrentVersionKey is also the field those methods read back from the
    /// response.
    /// </summary>
    public const string CurrentVersionKey = "currentVersion";
    public const string NewVersionKey = "newVersion";
    public const string PublicDataKey = "publicData";
    public const string PrivateDataKey = "privateData";

    // ----------- Login code --------------
    private const string AUTH_EmailConnectRequestKey = "AUTH_EmailConnectRequest";
    private const string AUTH_GameCenterConnectRequestKey = "AUTH_GameCenterConnectRequest";
    private const string AUTH_FacebookConnectRequestKey = "AUTH_FacebookConnectRequest";

    // ------------ Data block code ------------
    private const string DATA_SaveDataRequestKey = "DATA_SaveDataRequest";
    /// <summary>
    /// Event keys sent by SaveDataBlock and LoadDataBlock respectively.
    /// </summary>
    private const string DATA_LoadDataRequestKey = "DATA_LoadDataRequest";

    public delegate void ServiceAvailablityEvent(object source, EventArgs e);
    public delegate void ServiceTerminationEvent(object source, EventArgs e);
    /// <summary>
    /// Loop condition for RebootService. Start sets it to true before starting the coroutine, and
    /// OnDestroy clears it so the loop ends after its current one-second wait.
    /// </summary>
    private bool _runRebootService = true;

    public NetworkOperationQueue<NetworkOperation> operationQueue;
    public event ServiceAvailablityEvent ServiceAvailabilityEventListeners;
    public event ServiceTerminationEvent ServiceTerminatedEventListeners;
    /// <summary>
    /// The count and "to" values are nullable because they are forwarded unchanged from the
    /// message's RankDetails.
    /// </summary>
    public delegate void LeaderboardMovingUpEvent(string leaderboardCode, string leaderboardName, string summary, long? globalCount, long? globalTo, long? socialCount, long? socialTo);
    public event LeaderboardMovingUpEvent LeaderboardMovingUpEventListeners;
    public delegate void LeaderboardGlobalRankChangeEvent(string leaderboardCode, string leaderboardName, string summary);
    public event LeaderboardGlobalRankChangeEvent LeaderboardGlobalRankChangeEventListeners;
    /// <summary>
    /// Set only by _NativeAlertCallback and cleared by RebootService just before it reloads.
    /// Clearing it first makes one alert confirmation produce one reload.
    /// </summary>
    private bool _rebootGame = false;

    /// <summary>
    /// Listeners are added before the coroutine starts, so availability events raised from then on
    /// reach the handlers below.
    /// </summary>
    private void Start()
    {
        Debug.Log("Network Manager - Start()");
        AddGameSparkListeners();
        _runRebootService = true;
        StartCoroutine(RebootService());
    }

    /// <summary>
    /// Must undo everything Start did. The handlers are attached to static events, so any handler
    /// left subscribed would keep a reference to this destroyed component.
    /// </summary>
    public void OnDestroy()
    {
        Debug.Log("Network Manager - OnDestroy()");
        _runRebootService = false;
        ClearGameSparksListener();
        GS.ShutDown();
    }

    /// <summary>
    /// Polls _rebootGame once a second instead of reloading directly inside the native alert
    /// callback. The reload therefore happens in this coroutine, at most about a second after the
    /// user confirms. A single WaitForSeconds instance is reused on every iteration.
    /// </summary>
    protected IEnumerator RebootService()
    {
        var oneSecTimer = new WaitForSeconds(1f);
        while (_runRebootService)
        {
            yield return oneSecTimer;
            if (_rebootGame)
            {
                _rebootGame = false;
                Game.instance.ReloadGame();
            }
        }
    }

    /// <summary>
    /// Every handler added here has a matching removal in ClearGameSparksListener. Adding a
    /// subscription here without removing it there would leave it attached after OnDestroy.
    /// </summary>
    private void AddGameSparkListeners()
    {
        GS.GameSparksAvailable += GameSparksServiceAvailabilityEventHandler;
        SessionTerminatedMessage.Listener += GameSparksSessionTerminatedMessageHandler;
        NewHighScoreMessage.Listener += GameSparksNewHighScoreMessageHandler;
        GlobalRankChangedMessage.Listener += GameSparksGlobalRankChangedMessageHandler;
        ScriptMessage.Listener += GameSparkScriptMessageHandler;
    }

    /// <summary>
    /// Public, so callers can detach the handlers early. Removing a handler that is not subscribed
    /// has no effect, so the later call from OnDestroy still works.
    /// </summary>
    public void ClearGameSparksListener()
    {
        GS.GameSparksAvailable -= GameSparksServiceAvailabilityEventHandler;
        SessionTerminatedMessage.Listener -= GameSparksSessionTerminatedMessageHandler;
        NewHighScoreMessage.Listener -= GameSparksNewHighScoreMessageHandler;
        GlobalRankChangedMessage.Listener -= GameSparksGlobalRankChangedMessageHandler;
        ScriptMessage.Listener -= GameSparkScriptMessageHandler;
    }

    /// <summary>
    /// Thin read-through to the SDK state. Nothing is cached here.
    /// </summary>
    public bool IsServiceAvailable
    {
        get
        {
            return GS.Available;
        }
    }

    public bool isAuthenticated
    {
        get
        {
            return GS.Authenticated;
        }
    }

    /// <summary>
    /// Example: if GS.Version were "X", this returns "GS-X".
    /// </summary>
    public string SdkVersion
    {
        get
        {
            return "GS-" + GS.Version;
        }
    }

    /// <summary>
    /// Reset, Disconnect and Reconnect forward straight to the SDK. No listener or flag in this
    /// class is touched by them.
    /// </summary>
    public void Reset()
    {
        GS.Reset();
    }

    public void Disconnect()
    {
        GS.Disconnect();
    }

    public void Reconnect()
    {
        GS.Reconnect();
    }

    /// <summary>
    /// Only the transition to available is forwarded to ServiceAvailabilityEventListeners. A drop
    /// in availability is logged and nothing else happens.
    /// </summary>
    private void GameSparksServiceAvailabilityEventHandler(bool isAvailable)
    {
        Debug.Log("OnlineSystemConroller - ServiceAvailabilityEventHandler says system " + (isAvailable ? "is up" : "is down"));
        if (isAvailable)
        {
            // The null check avoids invoking an event that has no subscribers, which would throw.
            if (ServiceAvailabilityEventListeners != null)
            {
                Debug.Log("OnlineSystemConroller - send system availability update to listener");
                ServiceAvailabilityEventListeners(this, EventArgs.Empty);
            }
            else
            {
                Debug.Log("OnlineSystemConroller - No listen for system availability update");
            }
        }
    }

    /// <summary>
    /// Disconnects first, then asks the user through a localized native alert. This GameObject's
    /// name and _NativeAlertCallback are passed so the alert can report back, and the game reload
    /// is driven from that callback.
    /// </summary>
    private void GameSparksSessionTerminatedMessageHandler(SessionTerminatedMessage message)
    {
        Debug.LogWarning("OnlineSystemConroller - GetGameSparkSessionTerminatedMessage - Recived terminate message ");
        GS.Disconnect();
        var title = LocalizationUtil.GetString("CONNECTION_LOST");
        var message1 = LocalizationUtil.GetString("REASON_OF_CONNECTION_LOST");
        var action = LocalizationUtil.GetString("RELOAD_ACTION");
        NativeShare.ShowNativeAlertMessage(title, message1, action, this.name, _NativeAlertCallback);
    }

    /// <summary>
    /// Public because it is handed to the native alert. It only raises the flag. RebootService
    /// performs the actual ReloadGame on its next one-second tick.
    /// </summary>
    public void _NativeAlertCallback(string msg)
    {
        Debug.LogWarning("OnlineSystemConroller - GetGameSparkSessionTerminatedMessage - _NativeAlertCallback");
        _rebootGame = true;
    }
    
    /// <summary>
    /// Copies the leaderboard and rank fields out of the message and forwards them in one call. The
    /// event is raised only when at least one listener is subscribed.
    /// </summary>
    private void GameSparksNewHighScoreMessageHandler(NewHighScoreMessage message)
    {       
        var shortCode = message.LeaderboardShortCode;
        var leaderboardName = message.LeaderboardName;
        var summary = message.Summary;        
        var globalCount = message.RankDetails.GlobalCount;
        var globalTo = message.RankDetails.GlobalTo;
        var socialCount = message.RankDetails.SocialCount;
        var socialTo = message.RankDetails.SocialTo;

        if (LeaderboardMovingUpEventListeners != null)
        {
            LeaderboardMovingUpEventListeners(shortCode, leaderboardName, summary, globalCount, globalTo, socialCount, socialTo);
        }
    }

    private void GameSparksGlobalRankChangedMessageHandler(GlobalRankChangedMessage message)
    {
        var shortCode = message.LeaderboardShortCode;
        var leaderboardName = message.LeaderboardName;
        var summary = message.Summary;
    }

    /// <summary>
    /// Dispatches on the extension code. Codes not listed below are ignored, and each known code is
    /// processed only when the message carries data.
    /// </summary>
    private void GameSparkScriptMessageHandler(ScriptMessage message)
    {
        var messageData = message.Data;
        var extCode = message.ExtCode;

        Debug.LogWarning("OnlineSystemConroller - GameSparkScriptMessageHandler - received script message with extCode " + extCode + " and data: " + messageData);
        switch (extCode)
        {
            case "STORE_GrantedRewardsMessage":
                {
                    if (messageData != null)
                    {
                        // The received token is stored on Game.userInfo and replaces any earlier
                        // value. Its reason is only logged.
                        var token = messageData.GetString("token");
                        var reason = messageData.GetString("reason");
                        Debug.LogWarning("OnlineSystemConroller - GameSparkScriptMessageHandler - STORE_GrantedRewardsMessage: token: " + token + "  reason: " + reason);
                        Game.userInfo.rewaredToken = token;
                    }
                    break;
                }
            case "SOCIAL_InvitationStatusMessage":
                {
                    if (messageData != null)
                    {
                        // All fields are read up front for every action. A field missing from the
                        // data yields whatever GetString or GetInt returns for an absent key.
                        var action = messageData.GetString("action");
                        var tag = messageData.GetString(TagKey);
                        var token = messageData.GetString("token");
                        var browser = messageData.GetString("browser");
                        var os = messageData.GetString("os");
                        var count = messageData.GetInt("count");
                        var inviteeId = messageData.GetString("inviteeId");
                        var inviteeName = messageData.GetString("inviteeName");                        

                        switch (action)
                        {
                            // Both page-open actions are reported the same way. The action name
                            // itself is not passed to analytics here.
                            case "openedFriendsInvitationPage":
                            case "openedFriendsInvitationPageOnUnsupportedDevice":
                                {
                                    Game.analyticsManager.AM_FriendInviteOpened(tag, token, browser, os);
                                    break;
                                }
                            // These five actions share one analytics call that carries the action
                            // string, so they are distinguished in analytics by that value.
                            case "selectedHasAppButtonAtFriendsInvitationPage":
                            case "selectedNoAppButtonAtFriendsInvitationPage":
                            case "selectedAppStoreButtonAtFriendsInvitatonPage":
                            case "openedAppLaunchPage":
                            case "selectedAppStoreButtonAtAppLaunchPage":
                                {
                                    Game.analyticsManager.AM_FriendInviteButtonClicked(action, tag, token, browser, os);
                                    break;
                                }
                            case "accepted":
                                {
                                    // newFriendsName is created on first use, and names
                                    // accumulate. An invitee who is reported twice is added twice.
                                    if (inviteeName != null)
                                    {
                                        if (Game.userInfo.newFriendsName == null)
                                            Game.userInfo.newFriendsName = new List<string>();
                                        Game.userInfo.newFriendsName.Add(inviteeName);
                                    }
                                    // Only a count of exactly 1 advances the reward counter. A
                                    // null or any other count leaves it unchanged.
                                    if (count != null && count == 1)
                                    {
                                        // The limit defaults to 50 and is replaced by
                                        // _vInviteLimit when the reward manager returns a config.
                                        // Example: with a limit of 50, a counter at 49 becomes 50,
                                        // and a counter already at 50 stays there.
                                        int max = 50;
                                        RM_InviteBasicConfig inviteconfig = Game.rewardManager.GetInviteBasicConfig();
                                        if (inviteconfig != null)
                                        {
                                            max = inviteconfig._vInviteLimit;
                                        }
                                        if (Game.userInfo.friendInvitationRewardGrantedCount < max)
                                        {
                                            Game.userInfo.friendInvitationRewardGrantedCount += 1;
                                        }
                                    }
                                    break;
                                }
                            default: break;
                        }
                    }
                    break;
                }
            default: break;
        }
    }

    // --------------------------- Device Authentication ---------------------------

    public delegate void AuthenticationResponseCallback(string errorMsg, string userId, string displayName, string tag, string region, bool? newPlayer);
    /// <summary>
    /// Sends the device id and OS and passes the outcome to cb. Nothing happens when cb or the
    /// response is null. Any error is reported as "NOTAUTHENTICATED" with every other argument
    /// null. On success, tag and region come from script data and are null when the script data is
    /// absent.
    /// </summary>
    public void DeviceRegistration(string deviceID, string os, AuthenticationResponseCallback cb)
    {
        new ExDeviceAuthentication()
            .SetDeviceId(deviceID)
            .SetDeviceOS(os)
            .Send((response) =>
            {
                if ((cb != null) && (response != null))
                {
                    if (response.HasErrors)
                    {
                        Debug.LogError(PrintResponse("Registration error response: ", DataUtil.GSDataToDictionary(response.Errors)));
                        cb("NOTAUTHENTICATED", null, null, null, null, null);
                    }
                    else
                    {
                        string tag = null;
                        string region = null;
                        GSData scriptData = response.ScriptData;
                        if (scriptData != null)
                        {
                            tag = scriptData.GetString(NetworkManager.TagKey);
                            region = scriptData.GetString(NetworkManager.RegionKey);
                        }
                        cb(null, response.UserId, response.DisplayName, tag, region, response.NewPlayer);
                    }
                }
            });
    }

    /// <summary>
    /// Sends exactly the same request and performs the same response mapping as DeviceRegistration.
    /// Only the log prefix differs.
    /// </summary>
    public void DeviceAuthentication(string deviceID, string os, AuthenticationResponseCallback cb)
    {
        new ExDeviceAuthentication()
            .SetDeviceId(deviceID)
            .SetDeviceOS(os)
            .Send((response) =>
            {
                if ((cb != null) && (response != null))
                {
                    if (response.HasErrors)
                    {
                        Debug.LogError(PrintResponse("Authentication error response: ", DataUtil.GSDataToDictionary(response.Errors)));
                        cb("NOTAUTHENTICATED", null, null, null, null, null);
                    }
                    else
                    {
                        string tag = null;
                        string region = null;
                        GSData scriptData = response.ScriptData;
                        if (scriptData != null)
                        {
                            tag = scriptData.GetString(NetworkManager.TagKey);
                            region = scriptData.GetString(NetworkManager.RegionKey);
                        }
                        cb(null, response.UserId, response.DisplayName, tag, region, response.NewPlayer);
                    }
                }
            });
    }

    //------------------------------ 3rd party Authentication -------------------
    public delegate void ConnectResponseCallback(string errorMsg, string userId, string displayName, bool requireAccountSwitching, string switchToUserId, string switchToDisplayName, string switchToUserName, string switchToDeviceId, string SwitchToDeviceOS, string externalId);

    /// <summary>
    /// Links an external account identified by type, id and credential. forceMode is sent as the
    /// integer 1 or 0. The callback is skipped entirely when it is null, and every other path calls
    /// it exactly once.
    /// </summary>
    public void ConnectExtAccount(string type, string id, string credential, bool forceMode, ConnectResponseCallback callback)
    {
        int mode = forceMode ? 1 : 0;
        new LogEventRequest()
            .SetEventKey("AUTH_ConnectExtAccount")
            .SetEventAttribute("type", type)
            .SetEventAttribute("id", id)
            .SetEventAttribute("credential", credential)
            .SetEventAttribute("forceMode", mode)
            .Send((response) =>
            {
                if (callback != null)
                {
                    if (response != null)
                    {
                        if (response.HasErrors)
                        {
                            // Two error details are passed through as-is. Every other error
                            // collapses to "UNKNOWN", so callers can only tell those two cases
                            // apart.
                            var details = response.Errors.GetString("DETAILS");
                            if ((details == "NOTAUTHENTICATED") || (details == "ACCOUNT_ALREADY_LINKED"))
                            {
                                Debug.LogWarning(PrintResponse("Connect " + type + " , got error response: ", DataUtil.GSDataToDictionary(response.BaseData)));
                                callback(details, null, null, false, null, null, null, null, null, null);
                            }
                            else
                            {
                                Debug.LogError(PrintResponse("Unknown Connect " + type + " ,error response: ", DataUtil.GSDataToDictionary(response.BaseData)));
                                callback("UNKNOWN", null, null, false, null, null, null, null, null, null);
                            }
                        }
                        else
                        {
                            var data = response.ScriptData;
                            if (response.ScriptData != null)
                            {
                                // requireAccountSwitching is derived from whether switchToUserId
                                // is present. Example: script data with switchToUserId "u2" yields
                                // true plus the switch-to fields, and data without it yields false
                                // with those fields null.
                                callback(null, data.GetString(NetworkManager.UserIdKey), data.GetString(NetworkManager.DisplayNameKey),
                                    data.GetString(NetworkManager.SwitchToUserIdKey) != null,
                                    data.GetString(NetworkManager.SwitchToUserIdKey),
                                    data.GetString(NetworkManager.SwitchToDisplayNameKey),
                                    data.GetString(NetworkManager.SwitchToUserNameKey),
                                    data.GetString(NetworkManager.SwitchToDeviceIdKey),
                                    data.GetString(NetworkManager.SwitchToDeviceOSKey),
                                    data.GetString(NetworkManager.ExternalIdKey));
                            }
                            else
                            {
                                // A successful response without script data is treated as a
                                // failure with "UNEXPECTED", just like a null response.
                                Debug.LogError(PrintResponse("Unexpected Connect " + type + " , response: ", DataUtil.GSDataToDictionary(response.BaseData)));
                                callback("UNEXPECTED", null, null, false, null, null, null, null, null, null);
                            }
                        }
                    }
                    else
                    {
                        Debug.LogError("Connect " + type + " Response is Null");
                        callback("UNEXPECTED", null, null, false, null, null, null, null, null, null);
                    }
                }
            });
    }

    /// <summary>
    /// Sends the account type to unlink. The callback receives true exactly when the response has
    /// no errors.
    /// </summary>
    public void DisonnectExtAccount(string type, Action<bool> callback)
    {
        new LogEventRequest()
            .SetEventKey("AUTH_DisconnectExtAccount")
            .SetEventAttribute("type", type)
            .Send((response) =>
            {
                if (callback != null)
                    callback(!response.HasErrors);
            });
    }

    // --------------------------- Push Registration ------------------
    public void PushRegistrationRequest(string deviceOS, string pushId, Action<bool> callback)
    {
        // Registers the push id for the given OS. The callback receives true when the response has
        // no errors.
        new PushRegistrationRequest()
            .SetPushId(pushId)
            .SetDeviceOS(deviceOS)
            .Send((response) =>
            {
                if (callback != null)
                    callback(!response.HasErrors);
            });
    }

    //---------------------------- User Profile -----------------------

    public void SetUserProfile(string displayName, string badgeId, Action<bool> callback)
    {
        // Display name and badge id are sent as attributes under the shared profile keys. The
        // callback receives true when the response has no errors.
        new LogEventRequest()
            .SetEventKey("PLAYER_SetUserProfileRequest")
            .SetEventAttribute(DisplayNameKey, displayName)
            .SetEventAttribute(BadgeIdKey, badgeId)
            .Send((response) =>
            {
                if ((callback != null) && (callback != null))
                    callback(!response.HasErrors);
            });
    }

    /// <summary>
    /// Callers should ignore the string arguments when success is false, since they are all null on
    /// every failure path.
    /// </summary>
    public delegate void GetUserProfileCallback(bool success, string userId, string tag, string displayName, string badgeId, string region);

    /// <summary>
    /// Reports success only when the response has no errors and includes script data. In every
    /// other case cb gets false and nulls.
    /// </summary>
    public void GetUserProfile(string userId, GetUserProfileCallback cb)
    {
        // A null userId is normalised to string.Empty, so the attribute is always sent as a
        // string.
        if (string.IsNullOrEmpty(userId))
            userId = string.Empty;

        new LogEventRequest()
            .SetEventKey("PLAYER_GetUserProfileRequest")
            .SetEventAttribute(UserIdKey, userId)
            .Send((response) =>
            {
                if (cb != null)
                {
                    if (!response.HasErrors)
                    {
                        GSData data = response.ScriptData;
                        if (response.ScriptData != null)
                        {
                            cb(true, data.GetString(NetworkManager.UserIdKey), data.GetString(TagKey), data.GetString(DisplayNameKey), data.GetString(BadgeIdKey), data.GetString(RegionKey));
                        }
                        else
                        {
                            cb(false, null, null, null, null, null);
                        }
                    }
                    else
                    {
                        cb(false, null, null, null, null, null);
                    }
                }
            });
    }

    /// <summary>
    /// Converts a response into one dictionary. Errors go under ErrorKey, the shape PrintResponse
    /// checks for. On success the script data is converted. The result is null when the response
    /// itself is null, or when it succeeded without script data.
    /// </summary>
    private static IDictionary<string, object> LogEventResponseToDictionary(LogEventResponse response)
    {
        if (response != null)
        {
            IDictionary<string, object> d = null;
            if (response.HasErrors)
            {
                d = new Dictionary<string, object>();
                d.Add(ErrorKey, response.Errors.BaseData);
            }
            else
            {
                GSData data = response.ScriptData;
                if (data != null)
                {
                    d = DataUtil.GSDataToDictionary(data);
                }
            }
            return d;
        }
        else
        {
            return null;
        }
    }

    //---------------------------- Save Data Block ---------------
    public delegate void SaveDataBlockResponseCallback(string errMsg, string version);
    /// <summary>
    /// Writes the public and private data blocks with optimistic versioning. currentVersion and
    /// newVersion are sent only when non-null. The server's resulting version, or an error string,
    /// goes to cb.
    /// </summary>
    public void SaveDataBlock(string currentVersion, string newVersion, IDictionary<string, object> publicData, IDictionary<string, object> privateData, SaveDataBlockResponseCallback cb)
    {
        var logEvent = new LogEventRequest().SetEventKey(DATA_SaveDataRequestKey);

        if (currentVersion != null)
        {
            logEvent.SetEventAttribute(CurrentVersionKey, currentVersion);
        }

        if (newVersion != null)
        {
            logEvent.SetEventAttribute(NewVersionKey, newVersion);
        }

        // A null block is sent as an empty string rather than omitted, so both data attributes are
        // always present on the request.
        if (publicData != null)
        {
            GSRequestData d = new GSRequestData(publicData);
            logEvent.SetEventAttribute(PublicDataKey, d);
        }
        else
        {
            logEvent.SetEventAttribute(PublicDataKey, string.Empty);
        }

        if (privateData != null)
        {
            GSRequestData d = new GSRequestData(privateData);
            logEvent.SetEventAttribute(PrivateDataKey, d);
        }
        else
        {
            logEvent.SetEventAttribute(PrivateDataKey, string.Empty);
        }

        logEvent.Send((response) =>
        {
            bool hasError = response.HasErrors;
            if (hasError)
            {
                string errorDetail = response.Errors.GetString("DETAILS");
                // A version mismatch is forwarded by name so the caller can react to it. Any other
                // error detail becomes "UNKNOWN" after being logged.
                if (errorDetail == "PREVIOUS_VERSION_NOT_MATCH")
                {
                    cb(errorDetail, null);
                }
                else
                {
                    Debug.LogError(PrintResponse("SaveDataBlock - received unknown errors: ", DataUtil.GSDataToDictionary(response.Errors)));
                    cb("UNKNOWN", null);
                }
            }
            else
            {
                // The returned version is read from the currentVersion field of the script data.
                // The success flag returned by TryGetString is not checked.
                var sdata = DataUtil.GSDataToDictionary(response.ScriptData);
                string version;
                DataUtil.TryGetString(sdata, NetworkManager.CurrentVersionKey, out version);
                cb(null, version);
            }
        });
    }

    //---------------------------- Update Private Data Block ---------------
    public delegate void UpdatePrivateDataBlockResponseCallback(string errMsg, string version);
    /// <summary>
    /// Changes a single value inside the private data block, located by path. It is versioned the
    /// same way as SaveDataBlock, and the error mapping additionally passes through "INVALID_PATH".
    /// </summary>
    public void UpdatePrivateDataBlock(string currentVersion, string newVersion, IList<string> path, object dataValue, UpdatePrivateDataBlockResponseCallback cb)
    {
        var logEvent = new LogEventRequest().SetEventKey("Data_UpdatePrivateDataRequest");

        if (currentVersion != null)
        {
            logEvent.SetEventAttribute(CurrentVersionKey, currentVersion);
        }

        if (newVersion != null)
        {
            logEvent.SetEventAttribute(NewVersionKey, newVersion);
        }

        // The path list is wrapped as {"path": path} and sent only when it has at least one
        // element. Example: ["inventory", "coins"] is sent as privateDataPath {"path":
        // ["inventory", "coins"]}.
        if ((path != null) && (path.Count > 0))
        {
            GSRequestData d = new GSRequestData(new Dictionary<string, object>{{"path", path}});
            logEvent.SetEventAttribute("privateDataPath", d);
        }

        // The value is wrapped as {"value": dataValue} and is omitted when null. Null therefore
        // cannot be sent as a value through this method.
        if (dataValue != null)
        {
            GSRequestData d = new GSRequestData(new Dictionary<string, object>{{"value", dataValue}});
            logEvent.SetEventAttribute("privateDataValue", d);
        }
        
        logEvent.Send((response) =>
        {
            bool hasError = response.HasErrors;
            if (hasError)
            {
                string errorDetail = response.Errors.GetString("DETAILS");
                if ((errorDetail == "PREVIOUS_VERSION_NOT_MATCH") || (errorDetail == "INVALID_PATH"))
                {
                    cb(errorDetail, null);
                }
                else
                {
                    Debug.LogError(PrintResponse("SaveDataBlock - received unknown errors: ", DataUtil.GSDataToDictionary(response.Errors)));
                    cb("UNKNOWN", null);
                }
            }
            else
            {
                var sdata = DataUtil.GSDataToDictionary(response.ScriptData);
                string version;
                DataUtil.TryGetString(sdata, NetworkManager.CurrentVersionKey, out version);
                cb(null, version);
            }
        });
    }

    //---------------------------- Load Data Block ---------------
    public delegate void LoadDataBlockResponseCallback(string errMsg, string version, IDictionary<string, object> publicDataBlock, IDictionary<string, object> privateDataBlock);
    /// <summary>
    /// The two flags are sent as 1 or 0 to select which blocks to load. Any error collapses to
    /// "UNKNOWN". On success, the public block, private block and current version are each read
    /// from script data and handed to cb together.
    /// </summary>
    public void LoadDataBlock(bool includePublicData, bool includePrivateData, LoadDataBlockResponseCallback cb)
    {
        new LogEventRequest()
            .SetEventKey(DATA_LoadDataRequestKey)
            .SetEventAttribute("loadPublicData", includePublicData ? 1 : 0)
            .SetEventAttribute("loadPrivateData", includePrivateData ? 1 : 0)
            .Send((response) =>
            {
                if (cb != null)
                {
                    bool hasError = response.HasErrors;
                    if (hasError)
                    {
                        Debug.LogError(PrintResponse("LoadDataBlock - received unknown errors: ", DataUtil.GSDataToDictionary(response.Errors)));
                        cb("UNKNOWN", null, null, null);
                    }
                    else
                    {
                        var sdata = DataUtil.GSDataToDictionary(response.ScriptData);
                        IDictionary<string, object> publicData;
                        DataUtil.TryGetDictionary(sdata, NetworkManager.PublicDataKey, out publicData);
                        IDictionary<string, object> privateData;
                        DataUtil.TryGetDictionary(sdata, NetworkManager.PrivateDataKey, out privateData);
                        string version;
                        DataUtil.TryGetString(sdata, NetworkManager.CurrentVersionKey, out version);
                        cb(null, version, publicData, privateData);
                    }
                }
            });
    }

    // -------------------- Print Response -----------------
    public string PrintResponse(string prefix, IDictionary<string, object> response)
    {
        // Returns an empty string for a null dictionary, so it is safe to pass straight to
        // Debug.Log.
        string s = string.Empty;
        if (response != null)
        {
            // An error entry takes precedence over the rest of the dictionary. Example: prefix "X:
            // " with {"error": "boom"} gives "X: boom". A nested error dictionary gives "X:  ERROR
            // :" followed by its printed contents.
            if (response.ContainsKey(ErrorKey))
            {
                object e = response[ErrorKey];
                if (e is string)
                {
                    s = prefix + e;
                }
                else if (e is IDictionary<string, object>)
                {
                    IDictionary<string, object> errDic = (IDictionary<string, object>)response[ErrorKey];
                    s = prefix + " ERROR :" + DataUtil.PrintDictionaryToString(errDic);
                }
                else
                {
                    s = prefix + " ERROR : Unknown type - can't print";
                }
            }
            else
            {
                s = prefix + DataUtil.PrintDictionaryToString(response);
            }
        }
        return s;

    }

    //---------------------------- Social Networks ---------------

    public const string SOCIAL_MyFriendsListUpdateOperation = "UPDATE";
    /// <summary>
    /// The operation and type constants below are the values SOCIAL_UpdateMyFriendsList expects for
    /// its operation and type parameters.
    /// </summary>
    public const string SOCIAL_MyFriendsListAddOperation = "ADD";
    public const string SOCIAL_MyFriendsListDeleteOperation = "DELETE";

    public const string SOCIAL_MyFriendsListFbType = "FB";
    public const string SOCIAL_MyFriendsListGcType = "GC";
    public const string SOCIAL_MyFriendsListGpgType = "GP";
    public const string SOCIAL_MyFriendsListEmailType = "EMAIL";

    /// <summary>
    /// Sends the whole id list with the operation and type in one event. The callback receives true
    /// when the response has no errors and false otherwise.
    /// </summary>
    public void SOCIAL_UpdateMyFriendsList(string operation, string type, List<string> friendsIds, Action<bool> callback)
    {
        var request = new LogEventRequest().SetEventKey("SOCIAL_UpdateMyFriendsList");
        request.SetEventAttribute("type", type);
        request.SetEventAttribute("friendsList", friendsIds);
        request.SetEventAttribute("operation", operation);
        
        request.Send((response) =>
        {
            if (response.HasErrors)
            {
                if (callback != null) callback(false);
            }
            else
            {
                if (callback != null) callback(true);
            }
        });
    }

    /// <summary>
    /// Returns the invitation URL taken from script data. On error, or when there is no script
    /// data, it returns null.
    /// </summary>
    public void SOCIAL_CreateInvitation(Action<string> callback)
    {
        var request = new LogEventRequest().SetEventKey("SOCIAL_CreateInvitation");       
        request.Send((response) =>
        {
            if (response.HasErrors)
            {
                callback(null);
            }
            else
            {
                var data = response.ScriptData;
                if (data != null)
                {
                    callback(data.GetString("url"));
                }
                else
                {
                    callback(null);
                }
            }
        });
    }

    public delegate void SOCIAL_AcceptInvitationCallback(bool success, string invitorId, string invitorName, string inviteeId, string inviteeName);

    /// <summary>
    /// Sends the invitation tag, token and count. Success requires both an error-free response and
    /// script data. Each of the four invitor and invitee fields can still be null when it is
    /// missing from the data.
    /// </summary>
    public void SOCIAL_AcceptInvitation(string tag, string token, int count, SOCIAL_AcceptInvitationCallback callback)
    {
        var request = new LogEventRequest().SetEventKey("SOCIAL_AcceptInvitation");
        request.SetEventAttribute(TagKey, tag);
        request.SetEventAttribute("token", token);
        request.SetEventAttribute("count", count);
        request.Send((response) =>
        {
            if (response.HasErrors)
            {
                if (callback != null) callback(false, null, null, null, null);
            }
            else
            {
                var data = response.ScriptData;
                if (data != null)
                {
                    var invitorId = data.GetString("invitorId");
                    var invitorName = data.GetString("invitorName");
                    var inviteeId = data.GetString("inviteeId");
                    var inviteeName = data.GetString("inviteeName");
                    if (callback != null) callback(true, invitorId, invitorName, inviteeId, inviteeName);
                }
                else
                {
                    if (callback != null) callback(false, null, null, null, null);
                }
            }
        });
    }

    /// <summary>
    /// Sends the base64 receipt unchanged, with the platform fixed to "IOS". The callback reports
    /// only whether the response had errors.
    /// </summary>
    public void STORE_VerifyReceipt(string base64Receipt, Action<bool> callback)
    {
        var request = new LogEventRequest().SetEventKey("STORE_VerifyReceipt");
        request.SetEventAttribute("platform", "IOS");
        request.SetEventAttribute("receipt", base64Receipt);

        request.Send((response) =>
        {
            if (response.HasErrors)
            {
                if (callback != null) callback(false);
            }
            else
            {
                if (callback != null) callback(true);
            }
        });
    }

    /// <summary>
    /// Reports -1 on error. Otherwise the "time" field is read as a double and cast to long, which
    /// truncates toward zero. Example: 1234.9 becomes 1234.
    /// </summary>
    public void PLAYER_GetTime(Action<long> callback)
    {
        var request = new LogEventRequest().SetEventKey("PLAYER_GetTime");
        request.Send((response) =>
        {
            if (response.HasErrors)
            {
                if (callback != null) callback(-1);
            }
            else
            {
                var data = DataUtil.GSDataToDictionary(response.ScriptData);
                double time = -1;
                DataUtil.TryGetDouble(data, "time", out time);
                if (callback != null) callback((long)time);
            }
        });
    }

    /// <summary>
    /// Builds an RM_Reward from the claimed token's script data, and calls back with null on error.
    /// Missing numeric fields keep their defaults: 0 gems, 0 coins, card id -1 and quantity 0.
    /// </summary>
    public void STORE_ClaimRewards(string token, Action<RM_Reward> callback)
    {
        var request = new LogEventRequest().SetEventKey("STORE_ClaimRewards");
        request.SetEventAttribute("token", token);

        request.Send((response) =>
        {
            if (callback != null)
            {
                if (response.HasErrors)
                {
                    callback(null);
                }
                else
                {
                    var data = response.ScriptData;

                    int gem = 0;
                    int coin = 0;
                    int cardId = -1;
                    int cardQty = 0;
                    if (data.GetInt("gems") != null)
                    {
                        gem = data.GetInt("gems").Value;
                    }
                    if (data.GetInt("coins") != null)
                    {
                        coin = data.GetInt("coins").Value;
                    }
                    if (data.GetInt("cardId") != null)
                    {
                        cardId = data.GetInt("cardId").Value;
                    }
                    if (data.GetInt("cardQty") != null)
                    {
                        cardQty = data.GetInt("cardQty").Value;
                    }

                    List<RM_Card> cards = new List<RM_Card>();
                    // A card entry is created only when both the id and the quantity are positive.
                    // Example: gems 5, coins 100, cardId 7 and cardQty 2 produce one RM_Card(7, 0,
                    // 2) inside RM_LockerReward(0, 100, 5, cards), while a missing cardId leaves
                    // the list empty.
                    if (cardQty > 0 && cardId > 0)
                    {
                        var card = new RM_Card(cardId, 0, cardQty);
                        cards.Add(card);
                    }

                    var lockerReward = new RM_LockerReward(0, coin, gem, cards);
                    var reward = new RM_Reward();
                    reward.lockerReward = lockerReward;
                                       
                    callback(reward);
                }
            }
        });
    }
}
