/*
 * Links the local Game Center user to the game account through AuthService. Awake subscribes to
 * the GCIdentityDelegate on the same GameObject, which must be present, and Start authenticates
 * the user through Unity's Social API. When the delegate reports an identity,
 * GCIdentityDidComplete links with Social.localUser.id and the stored _loginCallback. The link
 * outcomes mirror the Facebook flow: a choice popup for accounts already linked elsewhere, and a
 * friend-list upload on success, with a callback that takes no count.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class GCManager : MonoBehaviour {
    public GameObject DialoguePromptPrefab;
    protected GameObject DialoguePromptGO;
    public GameObject PopupPrefab;
    protected GameObject PopupGO;
    public Transform MainScreenTransform;
    /// <summary>
    /// Passed as allowAutoAccountSwitching on the link attempt made from GCIdentityDidComplete;
    /// popup retries pass true instead.
    /// </summary>
    protected bool _linkGameCenterAccount_allowAutoAccountSwitching;
    /// <summary>
    /// Stored by LinkAccountToGameCenter and used later by GCIdentityDidComplete, so an identity
    /// result reaches whichever callback was stored last.
    /// </summary>
    private Action _loginCallback;

    public static bool IsAuthenticated => Social.localUser.authenticated;

    void Awake() {
        GCIdentityDelegate gcIdentityDelegate = GetComponent<GCIdentityDelegate>();
        gcIdentityDelegate.OnGCIdentityComplete += GCIdentityDidComplete;
    }

    void Start() {
        // authenticate user:
        Social.localUser.Authenticate(OnSocialAuthenticated);
    }

    public void LinkAccountToGameCenter(Action loginCallback) {
        // Returns before storing the callback when the user is not authenticated. A later identity
        // result would then use the previous callback.
        if (!Social.localUser.authenticated) {
            Debug.LogWarning("Social User Not Authenticated");
            return;
        }

        _loginCallback = loginCallback;

        Game.mainScreen.PopupWindow.Show(LocalizationUtil.GetString("GC_POPUP_TITLE"), "This build is not compatible with GameCenter.", false, true, false, null, null, null);

    }

    /// <summary>
    /// Uses the same decision tree as the Facebook link. A switched account ends silently, an
    /// account linked elsewhere opens the prompt, and a plain success uploads friends and then
    /// calls loginCallback. When canLink is false, GC_CONNECT_FAILED is shown. A connect start is
    /// recorded on every call, including prompt retries.
    /// </summary>
    protected void linkGameCenterAccount(bool allowAutoAccountSwitching, String gameCenterId, String identity, bool forceMode, Action loginCallback) {
        Debug.Log("GC Manager = In linkGameCenterAccount");

        Game.analyticsManager.AM_ConnectStarted("GameCenter");
        AuthService.LinkGameCenterAccount(allowAutoAccountSwitching, gameCenterId, identity, forceMode, (errMsg, canLink, linkedToAnotherUser, switchedToAnotherUser, userId, displayName, externalId) => {
            if (canLink) {
                if (switchedToAnotherUser) {
                    //nothing to do here
                } else if (linkedToAnotherUser) {
                    string userIdOfAnotherGcAccount = userId;
                    string nameOfAnotherGcAccount = displayName;

                    promptUserDecideOnAccountLinked(userIdOfAnotherGcAccount, nameOfAnotherGcAccount, displayName, gameCenterId, identity, loginCallback);
                } else {
                    Debug.Log("Linked GC Account to this user account successfully");

                    //VERY important - The first thing we must do after logging in on GC  system is to update friend list!!!
                    Game.analyticsManager.AM_ConnectCompleted("GameCenter");
                    UpdateFriendListFromGC(() => {
                        Debug.Log("GCManager - updated friend list");
                        if (loginCallback != null) {
                            loginCallback();
                        }
                    });
                }
            } else {
                Debug.LogWarning("LINK ACCOUNT ERROR: " + errMsg);

                Game.mainScreen.PopupWindow.Show(LocalizationUtil.GetString("GC_POPUP_TITLE"),
                    LocalizationUtil.GetString("GC_CONNECT_FAILED"), false, true, false, null, null, null);
            }
        });
    }

    public void GetFriends(Action<List<string>> callback) {
        if (Social.localUser.authenticated) {
            // The success flag is ignored and whatever Social.localUser.friends holds is sent, so
            // a failed load can yield an empty list. When the user is not authenticated, callback
            // is never called.
            Social.localUser.LoadFriends((succeess) => {
                UnityEngine.SocialPlatforms.IUserProfile[] friends = Social.localUser.friends;

                List<string> gcIds = new List<string>();

                foreach (var gcUp in friends) {
                    gcIds.Add(gcUp.id);
                }

                //given that len(gcIds) might be zero, we still need to continue on this process because both callbacks are on threads
                if (callback != null) {
                    callback(gcIds);
                }
            });
        }
    }

    /// <summary>
    /// Callback runs once friends are loaded, whether or not there are friends or the server
    /// reports success.
    /// </summary>
    public void UpdateFriendListFromGC(Action callback) {
        // A non-empty list is uploaded with "ADD" and "GC", and callback runs after the server
        // replies, with its success flag ignored. An empty list makes callback run at once.
        GetFriends((gcIds) => {
            if (gcIds != null && gcIds.Count > 0) {
                Game.networkManager.SOCIAL_UpdateMyFriendsList("ADD", "GC", gcIds, (bool success) => {
                    if (callback != null) {
                        callback();
                    }
                });
            } else if (callback != null) {
                callback();
            }
        });
    }

    /// <summary>
    /// The left action retries with forceMode false and the right one with true; both allow auto
    /// switching. Only displayName is shown in the message.
    /// </summary>
    protected void promptUserDecideOnAccountLinked(String userIdOfAnotherGcAccount, String nameOfAnotherGcAccount, String displayName, String gameCenterId, String identity, Action loginCallback) {
        if (MainScreenTransform == null) {
            MainScreenTransform = Game.mainScreen.transform;
        }

        String infoStr = LocalizationUtil.GetString("GC_ALREADY_CONNECT_INFO") + " \"" + displayName + "\".\n" +
        LocalizationUtil.GetString("GC_ALREADY_CONNECT_OPTIONS");

        Game.mainScreen.PopupWindow.Show(LocalizationUtil.GetString("GC_POPUP_TITLE"), infoStr, true, true, true, new Action(() => {
            //player is going to restore that old account on this newer device - this is when "player has no choice" but restore his/her old device
            linkGameCenterAccount(true, gameCenterId, identity, false, loginCallback);

        }), new Action(() => {
            //there is no way around this so we will link the account
            linkGameCenterAccount(true, gameCenterId, identity, true, loginCallback);

        }), null, LocalizationUtil.GetString("RESTORE_CMD"), 
                    LocalizationUtil.GetString("RECONNECT_CMD"), "#FF0000FF", "#92FF33FF"); //yes - use reconnecting to restore existing data.
    }

    #region GC Callbacks

    private void OnSocialAuthenticated(bool success) {
        Debug.Log("Player is authenticated: " + success);
    }

    private void GCIdentityDidComplete(GCIdentityDelegate del, string identity, string errorMessage) {
        // A null or empty identity still triggers a link attempt, with string.Empty passed as the
        // identity.
        if (!String.IsNullOrEmpty(identity)) {
            string[] decomposedIdentity = ParseIdentity(identity);

            // Reads four parts, so a non-empty identity needs at least three semicolons or this
            // line throws IndexOutOfRangeException.
            Debug.LogFormat("GCManager - GC Identity - Key: {0}\nSign: {1}\nSalt: {2}\nTimestamp: {3}", decomposedIdentity[0], decomposedIdentity[1], decomposedIdentity[2], decomposedIdentity[3]);

            linkGameCenterAccount(_linkGameCenterAccount_allowAutoAccountSwitching, Social.localUser.id, identity, false, _loginCallback);
        } else {
            Debug.LogFormat("GCManager - GC Identity - debug - pass empty Identity");

            //pass empty identity for debugging only!!!
            linkGameCenterAccount(_linkGameCenterAccount_allowAutoAccountSwitching, Social.localUser.id, string.Empty, false, _loginCallback);
        }
    }

    /// <summary>
    /// Splits on ';' and keeps empty parts, so "a;;c;d" gives four entries, the second one empty.
    /// </summary>
    public static string[] ParseIdentity(string identity) {
        return identity.Split(';');
    }

    #endregion

}
