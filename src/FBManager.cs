/*
 * Wraps the Facebook Unity SDK to sign a player in and tie that Facebook identity to the game
 * account through AuthService. Awake initializes the SDK once. Login saves the caller's callback
 * in _loginCallback and starts the permission request, whose result arrives in AuthCallback. A
 * successful login calls linkFacebookAccount. That call either finishes by pushing the player's
 * Facebook friend IDs to the game server, or, when the Facebook account already belongs to another
 * game account, shows a choice popup that calls linkFacebookAccount again with switching allowed.
 * The login callback receives the number of friend IDs sent.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Facebook.Unity;

public class FBManager : MonoBehaviour {
    public GameObject DialoguePromptPrefab;
    protected GameObject DialoguePromptGO;
    public GameObject PopupPrefab;
    public Transform MainScreenTransform;
    /// <summary>
    /// Set by Login and read by AuthCallback. A second Login before the first one finishes replaces
    /// it, so only the latest caller is notified.
    /// </summary>
    private Action<int> _loginCallback;

    public static bool IsAuthenticated => FB.IsLoggedIn;

    void Awake() {
        // Init is skipped when the SDK is already initialized, for example on a second Awake. In
        // that case only the activation event is sent.
        if (!FB.IsInitialized) {
            // Initialize the Facebook SDK
            FB.Init(InitCallback, OnHideUnity);
        }
        else {
            // Already initialized, signal an app activation App Event
            FB.ActivateApp();
        }
    }

    private void InitCallback() {
        if (FB.IsInitialized) {
            // Signal an app activation App Event
            FB.ActivateApp();
        }
        else {
            Debug.LogError("Failed to initialize the Facebook SDK");
        }
    }

    /// <summary>
    /// The SDK calls this when its UI hides or shows the game. A timeScale of 0 stops time-scaled
    /// updates until it is set back to 1.
    /// </summary>
    private void OnHideUnity(bool isGameShown) {
        if (!isGameShown) {
            // Pause the game - we will need to hide
            Time.timeScale = 0;
        }
        else {
            // Resume the game - we're getting focus again
            Time.timeScale = 1;
        }
    }

    public void Login(Action<int> loginCallback) {
        Game.analyticsManager.AM_ConnectStarted ("Facebook");
        
        _loginCallback = loginCallback;

        // Only these two read permissions are requested; the /me/friends call in GetFriends relies
        // on user_friends.
        List<string> readPermissions = new List<string>() { "public_profile", "user_friends" };
        FB.LogInWithReadPermissions(readPermissions, AuthCallback);
    }

    public void Logout() {
        FB.LogOut();
    }

    /// <summary>
    /// Success is judged by FB.IsLoggedIn rather than by result fields. On failure a fixed
    /// localized abort popup is shown and the login callback is not called.
    /// </summary>
    private void AuthCallback(ILoginResult result) {
        if (FB.IsLoggedIn) {
            AccessToken aToken = AccessToken.CurrentAccessToken;

            Debug.Log(aToken.UserId);

            foreach (string perm in aToken.Permissions) {
                Debug.Log("FB Persmission: " + perm);
            }

            // allowAutoSwitch and forceMode start out false; only the popup retries set
            // allowAutoSwitch, or both flags, to true.
            linkFacebookAccount(false, aToken.UserId, aToken.TokenString, false, _loginCallback);
        } else {
            string errMsg = "Cancelled Facebook login";
            if (!string.IsNullOrEmpty(result.Error)) {
                errMsg = result.Error;
            }

            Game.mainScreen.PopupWindow.Show(
                LocalizationUtil.GetString("FB_POPUP_TITLE"), LocalizationUtil.GetString("FB_CONNECT_ABORTED"), false, true, false, null, null, null);

            Debug.Log("User cancelled login");
        }
    }

    /// <summary>
    /// Asks AuthService to link the Facebook ID and token. If the link is allowed and the session
    /// switched accounts, nothing more happens and loginCallback is not called. If the Facebook
    /// account is linked to another account, promptUserDecideOnAccountLinked lets the user choose
    /// and calls back into this method. Otherwise the friend list is updated and loginCallback
    /// receives the count. If canLink is false, a failure popup is shown and loginCallback is not
    /// called.
    /// </summary>
    protected void linkFacebookAccount(bool allowAutoSwitch, String facebookUserId, String token, bool forceMode, Action<int> loginCallback) {
        AuthService.LinkFacebookAccount(allowAutoSwitch, facebookUserId, token, forceMode, (errMsg, canLink, linkedToAnotherUser, switchedToAnotherUser, userId, displayName, externalId) => {
            if (canLink) {
                if (switchedToAnotherUser) {
                    // nothing to do here
                } else if (linkedToAnotherUser) {
                    string userIdOfAnotherGcAccount = userId;
                    string nameOfAnotherGcAccount = displayName;

                    promptUserDecideOnAccountLinked(userIdOfAnotherGcAccount, nameOfAnotherGcAccount, displayName, facebookUserId, token, loginCallback);
                } else {
                    Debug.Log("FBManager - Linked GC Account to this user account successfully");

                    //VERY important - The first thing we must do after logging in on Facebook system is to update friend list!!!
                    Game.analyticsManager.AM_ConnectCompleted("Facebook");
                    UpdateFriendListFromFB((numOfFbFriendsFound) => {
                        Debug.Log("FBManager - found " + numOfFbFriendsFound + " friends ");
                        if (loginCallback != null) {
                            loginCallback(numOfFbFriendsFound);
                        }
                    });
                }
            } else {
                Debug.LogWarning("LINK ACCOUNT ERROR: " + errMsg);

                Game.mainScreen.PopupWindow.Show(LocalizationUtil.GetString("FB_POPUP_TITLE"),
                    LocalizationUtil.GetString("FB_CONNECT_FAILED"), false, true, false, null, null, null);
            }
        });
    }

    public void GetFriends(Action<List<String>> callback) {
        // When the user is not logged in, callback is never called.
        if (FB.IsLoggedIn) {
            //Get all friends that are signed up to fb and to our game
            FB.API("/me/friends?fields=id,name", HttpMethod.GET, (response) => {
                // If the Graph request reports an error, the method returns without calling
                // callback. UpdateFriendListFromFB and the login callback then do not run.
                if (!string.IsNullOrEmpty(response.Error)) {
                    //if we can't talk with fb, we will still update other friend list received from moments system account link request step
                    return;
                }

                var details = response.ResultDictionary;

                // Expects the shape {"data":[{"id":..,"name":..},...]}; any other shape yields no
                // callback. Entries missing id or name are skipped, so the list may be shorter
                // than data.
                if (details != null && details.ContainsKey("data")) {
                    object dataO = details["data"];
                    if (dataO is List<object>) {
                        List<string> friendIds = new List<string>();

                        foreach (object friend in (List<object>)dataO) {
                            if (friend is Dictionary<string, object>) {
                                Dictionary<string, object> friendDict = (Dictionary<string, object>)friend;

                                if (friendDict.ContainsKey("id") && friendDict.ContainsKey("name")) {
                                    // A direct cast, so the id value must be a string in the
                                    // response.
                                    string fbId = (string)friendDict["id"];
                                    object nameD = friendDict["name"];

                                    Debug.Log("FBManager - GetFriends " + nameD);

                                    friendIds.Add(fbId);
                                }
                            }
                        }

                        callback(friendIds);
                    }
                }
            });
        }
    }

    public void UpdateFriendListFromFB(Action<int> callback) {
        // For example, three IDs are sent with "ADD" and "FB", and callback(3) follows whether or
        // not the server reported success. An empty list skips the server call and reports 0.
        GetFriends((fbIds) => {
            if (fbIds != null && fbIds.Count > 0) {
                Game.networkManager.SOCIAL_UpdateMyFriendsList("ADD", "FB", fbIds, (bool success) => {
                    int numOfFoundFbFriends = 0;
                    if (fbIds != null && fbIds.Count > 0) {
                        numOfFoundFbFriends = fbIds.Count;
                    }
                    if (callback != null) {
                        callback(numOfFoundFbFriends);
                    }
                });
            } else if (callback != null) {
                callback(0);
            }
        });
    }


    /// <summary>
    /// Both popup actions retry the link with allowAutoSwitch true: the left action passes
    /// forceMode false, the right one true. Only displayName appears in the message. A displayName
    /// of Ace gives the INFO text, then ' "Ace".', a newline, then the OPTIONS text.
    /// </summary>
    protected void promptUserDecideOnAccountLinked(String userIdOfAnotherGcAccount, String nameOfAnotherGcAccount, String displayName, String facebookUserId, String token, Action<int> loginCallback) {
        if (MainScreenTransform == null) {
            MainScreenTransform = Game.mainScreen.transform;
        }

        String infoStr = LocalizationUtil.GetString("FB_ALREADY_CONNECT_INFO") + " \"" + displayName + "\".\n" +
                         LocalizationUtil.GetString("FB_ALREADY_CONNECT_OPTIONS");

        Game.mainScreen.PopupWindow.Show(LocalizationUtil.GetString("FB_POPUP_TITLE"), infoStr, true, true, true, new Action(() => {
            //action for left button
            //user want to restore the found userId
            linkFacebookAccount(true, facebookUserId, token, false, loginCallback);
        }), new Action(() => {
            //Action for right button
            //user is aware that he/she will lose all coins, abilities/upgrades on this account
            linkFacebookAccount(true, facebookUserId, token, true, loginCallback);
        }), null, LocalizationUtil.GetString("RESTORE_CMD"), 
                    LocalizationUtil.GetString("RECONNECT_CMD"), "#FF0000FF", "#92FF33FF"); //yes - use reconnecting to restore existing data.
    }


}
