/*
 * Captures invitation deep links and turns them into friend-invitation acceptances. Links come in
 * two ways: onDeeplink receives a string directly, and a Firebase Dynamic Links handler is
 * subscribed once analytics reports the Firebase SDK is ready. Both only store the latest link in
 * _deeplink. A coroutine started in Start checks once a second and, while the user is
 * authenticated, calls processDeeplink. That method parses a tag and token from the link, sends
 * the acceptance to the server, and clears the stored link.
 */
using System;
using System.Collections;
using UnityEngine;
using Firebase.DynamicLinks;

public class DeepLinkManager : MonoBehaviour
{
    #region Private Properties
    private bool _enableDeepLinkMonitor;
    /// <summary>
    /// Holds only the most recent link; a second link arriving before processing replaces the
    /// first.
    /// </summary>
    private string _deeplink;
    #endregion

    #region Unity Methods

    void Start()
    {
        _enableDeepLinkMonitor = true;
        StartCoroutine(DeepLinkMonitor());
        StartCoroutine(SubscribeToDynamicLink());
    }

    IEnumerator SubscribeToDynamicLink()
    {
        // Subscribing waits until Firebase is ready.
        yield return new WaitUntil(() => Game.analyticsManager.IsFirebaseSDKInitialized());
        DynamicLinks.DynamicLinkReceived += OnDynamicLink;

    }

    // Display dynamic link received
    void OnDynamicLink(object sender, System.EventArgs args)
    {
        var dynamicLinkEventArgs = args as ReceivedDynamicLinkEventArgs;
        UnityEngine.Debug.LogFormat("Received dynamic link {0}",
          dynamicLinkEventArgs.ReceivedDynamicLink.Url.OriginalString);
        
        _deeplink = dynamicLinkEventArgs.ReceivedDynamicLink.Url.OriginalString;
    }

    /// <summary>
    /// Runs for as long as _enableDeepLinkMonitor stays true. Before login, links simply wait in
    /// _deeplink until a later tick.
    /// </summary>
    protected IEnumerator DeepLinkMonitor()
    {
        var oneSecTimer = new WaitForSeconds(1.0f);
        while (_enableDeepLinkMonitor)
        {
            yield return oneSecTimer;

            if (AuthService.isAuthenticated)
            {
                processDeeplink();
            }
        }

    }
    #endregion


    #region Public Methods
    public void onDeeplink(string deeplink)
    {
        Debug.LogWarning("## DeepLinkManager - onDeeplink - received "+ deeplink);
        _deeplink = deeplink;
    }

    public void processDeeplink()
    {
        if(_deeplink != null) 
        {
            string tag=null, token=null;
            int invitationAccepted = Game.userInfo.acceptedFriendInvitationCount;
            // The new count is computed before the request, and userInfo is updated only when the
            // server reports success.
            int newAcceptedCount = invitationAccepted + 1;
            GetTagAndTokenFromAndroidUrl(_deeplink, out tag, out token);

            if (tag != null && token != null)
            {
                Game.networkManager.SOCIAL_AcceptInvitation(tag, token, newAcceptedCount,delegate (bool success, string invitorId, string invitorName, string inviteeId, string inviteeName)
                {
                    if (success)
                    {
                        Game.userInfo.invitorName = invitorName;
                        Debug.Log("## DeepLinkManager - SOCIAL_AcceptInvitation - Accepted Invitation - from" + invitorName + " with id " + invitorId);
                        Game.analyticsManager.AM_FriendInviteAccepted(invitorId, inviteeId, _deeplink, string.Empty, string.Empty);
                        Game.userInfo.acceptedFriendInvitationCount = invitationAccepted + 1;
                        Debug.Log("## DeepLinkManager - SOCIAL_AcceptInvitation - Accepted Invitation - count" + newAcceptedCount);
                    }

                });
            }
            else
            {
                Debug.LogWarning("## DeepLinkManager - SOCIAL_AcceptInvitation - it is not an traditional invitation link: "+ _deeplink);
            }
            //clear current deeplink after process it
            _deeplink = null;
        }
    }


    #region TO get TOKEN n TAG from deeplink

    /// <summary>
    /// Takes the text after the first '=' and splits it on '-', e.g. "...?inv=abc-123" gives tag
    /// "abc" and token "123". With no '=', both stay null. With no '-', indexing invTokens[1]
    /// throws and is caught, leaving tag set but token null, which processDeeplink rejects.
    /// </summary>
    private void GetTagAndTokenFromAndroidUrl(string url,out string tag,out string token)
    {
        tag = null; token = null;
        if (url == null)
        { 
            return;
        }

        String[] urlParts = url.Split('=');
        if (urlParts.Length <= 1)
        {
            return;
        }

        string invitationToken = urlParts[1];

        try
        {
            string[] invTokens = invitationToken.Split('-');

            tag = invTokens[0];
            token = invTokens[1];
        }
        catch
        {
            Debug.LogError("DeepLinkManager::GetTagAndTokenFromAndroidUrl [Parsing URL is broken]");
        }
    }

    /// <summary>
    /// Reads "tag" and "token" from query parameters split on '?' and '&amp;', skipping the part
    /// before the first separator. For "x?tag=a&amp;token=b" it yields tag "a" and token "b". A
    /// pair without exactly one '=' is ignored, and a repeated key keeps its last value.
    /// </summary>
    private void getTagAndTokenFromInvitationURL(string url,out string tag,out string token)
    {
        tag = null; token = null;

        if (url != null)
        {
            String[] parts = url.Split('?', '&');

            if (parts.Length > 1)
            {
                for (int i = 1; i < parts.Length; ++i)
                {
                    if (parts[i] != null)
                    {
 
                        string[] secondParts = parts[i].Split('=');
                        if (secondParts != null && secondParts.Length == 2)
                        {
                            switch (secondParts[0])
                            {
                                case "tag":
                                    tag = secondParts[1];
                                    break;
                                case "token":
                                    token = secondParts[1];
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                }
            }
        }
    }

    #endregion

    #endregion
}
