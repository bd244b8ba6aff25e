/*
 * Drives the leaderboard tabs. TabClick highlights the chosen tab and shows its panel. Unless that
 * tab's data is still fresh, it also asks the server for the global, regional or social board and
 * rebuilds the panel's rows when the reply arrives. Each board keeps its last list and fetch time,
 * and a list counts as fresh for a set number of seconds. When the regional or social board comes
 * back empty, the player's XP and lineup are submitted and the board is fetched once more. Friend
 * buttons share an invite link or search for friends through Facebook, and then refresh the social
 * panel.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class TabController : MonoBehaviour {
    public List<GameObject> TabItems = new List<GameObject>();
    public List<GameObject> PanelItems = new List<GameObject>();
    /// <summary>
    /// The tab opened by OnEnable; the default of 2 opens the social board first. It also indexes
    /// PanelItems, so it must stay within that list.
    /// </summary>
    public int SelectedIndex = 2;

    public LeaderboardEntryViewer LbEntryViewer;
    public GameObject LeaderboardEntryPrefab;

    /// <summary>
    /// A null list forces a fetch on the next click, whatever the timestamps below say.
    /// </summary>
    private List<LeaderboardEntry> _globalLeaderboard = null;
    private List<LeaderboardEntry> _localLeaderboard = null;
    private List<LeaderboardEntry> _socialLeaderboard = null;

    /// <summary>
    /// These start at load time but have no effect until the matching list is set, since a null
    /// list always triggers a fetch.
    /// </summary>
    private System.DateTime _lastUpdateGLb = System.DateTime.Now;
    private System.DateTime _lastUpdateLLb = System.DateTime.Now;
    private System.DateTime _lastUpdateSLb = System.DateTime.Now;

    /// <summary>
    /// Freshness windows in seconds: with 5, clicking the global tab 3 seconds after its last
    /// update logs "Try again in 2 secs" and fetches nothing.
    /// </summary>
    private double GLB_REFRESH_INTERVAL = 5;
    private double LLB_REFRESH_INTERVAL = 1;
    private double SLB_REFRESH_INTERVAL = 1;

    void Start () {
	}

    public void OnEnable()
    {
        Debug.Log("Tab Controller - OnEnable - Click Social Tab");
        // Re-runs the click for the remembered tab each time the object is enabled, so returning
        // to this screen refreshes any stale board.
        TabClick(SelectedIndex);
    }

    /// <summary>
    /// SelectedIndex is stored first, so it holds the new tab even though the data arrives later.
    /// </summary>
    public void TabClick(int index)
    {
        Debug.Log("Tab Controller - TabClick " + index);
        SelectedIndex = index;

        switch (index)
        {
            case 0:
                // Fetches when nothing is cached or the cached list is older than the window; a
                // null reply leaves the cache and timestamp unchanged, so the next click retries.
                if (_globalLeaderboard == null || ((System.DateTime.Now - _lastUpdateGLb).TotalSeconds > GLB_REFRESH_INTERVAL))
                {
                    // The data comes back asynchronously and is drawn into this tab's own panel,
                    // even if another tab is selected when the reply arrives.
                    loadGlobalLeaderboard((System.Collections.Generic.List<LeaderboardEntry> lb) =>
                    {
                        if (lb != null)
                        {
                            _globalLeaderboard = lb;
                            _lastUpdateGLb = System.DateTime.Now;
                            logLeaderboardInfo("GLB (" + _lastUpdateGLb.ToString() + ")", lb);
                            GenerateLeaderboard(lb, 0);
                        }
                    });
                }
                else
                {
                    Debug.Log("Try again in " + (GLB_REFRESH_INTERVAL - (System.DateTime.Now - _lastUpdateGLb).TotalSeconds) + " secs");
                }
                break;
            case 1:
                if (_localLeaderboard == null || ((System.DateTime.Now - _lastUpdateLLb).TotalSeconds > LLB_REFRESH_INTERVAL))
                {
                    loadLocalLeaderboard((System.Collections.Generic.List<LeaderboardEntry> lb) =>
                    {
                        if(lb != null)
                        { 
                            // An empty regional board triggers one submit of the player's XP and
                            // lineup, then a single reload whose result is kept even if it is
                            // still empty.
                            if (lb.Count == 0)
                            {
                                Game.userInfo.SubmitXPWithLineUpToLeaderboard((bool success) =>
                                {
                                    loadLocalLeaderboard((System.Collections.Generic.List<LeaderboardEntry> lb2) =>
                                    {
                                        if (lb2 != null)
                                        {
                                            _localLeaderboard = lb2;
                                            _lastUpdateLLb = System.DateTime.Now;
                                            logLeaderboardInfo("LLB (" + _lastUpdateLLb.ToString() + ")", lb2);
                                            GenerateLeaderboard(lb2, 1);
                                        }
                                    });
                                });
                            }
                            else
                            {
                                _localLeaderboard = lb;
                                _lastUpdateLLb = System.DateTime.Now;
                                logLeaderboardInfo("LLB (" + _lastUpdateLLb.ToString() + ")", lb);
                                GenerateLeaderboard(lb, 1);
                            }
                        }
                    });
                }
                else
                {
                    Debug.Log("Try again in " + (LLB_REFRESH_INTERVAL - (System.DateTime.Now - _lastUpdateLLb).TotalSeconds) + " secs");
                }
                break;
            case 2:
                if (_socialLeaderboard == null || ((System.DateTime.Now - _lastUpdateSLb).TotalSeconds > SLB_REFRESH_INTERVAL))
                {
                    loadSocialLeaderboard((System.Collections.Generic.List<LeaderboardEntry> lb) =>
                    {
                        if(lb != null)
                        {
                            // The social board in panel 2 follows the same submit-and-reload-once
                            // path as the regional board.
                            if (lb.Count == 0)
                            {
                                Game.userInfo.SubmitXPWithLineUpToLeaderboard((bool success) =>
                                {
                                    loadSocialLeaderboard((System.Collections.Generic.List<LeaderboardEntry> lb2) =>
                                    {
                                        if (lb2 != null)
                                        {
                                            _socialLeaderboard = lb2;
                                            _lastUpdateSLb = System.DateTime.Now;
                                            logLeaderboardInfo("SLB (" + _lastUpdateSLb.ToString() + ")", lb2);
                                            GenerateLeaderboard(lb2, 2);
                                        }
                                    });
                                });
                            }
                            else
                            {
                                _socialLeaderboard = lb;
                                _lastUpdateSLb = System.DateTime.Now;
                                logLeaderboardInfo("SLB (" + _lastUpdateSLb.ToString() + ")", lb);
                                GenerateLeaderboard(lb, 2);
                            }
                        }
                    });
                }
                else
                {
                    Debug.Log("Try again in " + (SLB_REFRESH_INTERVAL - (System.DateTime.Now - _lastUpdateSLb).TotalSeconds) + " secs");
                }
                break;
            default:
                break;
        }

        // Tab highlights and panels switch right away, before any fetch started above returns;
        // every TabItems entry needs a TabItem component.
        foreach (var item in TabItems.Select((Val, Idx) => new { Val, Idx }))
        {
            item.Val.GetComponent<TabItem>().setButtonState(index == item.Idx);
        }
        // All panels are hidden and only the selected one is shown; an index outside PanelItems,
        // including one that hit the default case, throws here.
        foreach (var item in PanelItems)
        {
            item.SetActive(false);
        }

        PanelItems[SelectedIndex].SetActive(true);
    }

    /// <summary>
    /// Logs one line per entry with rank, value, name, logo, color and tag; a null logo or color
    /// shows as "(null)".
    /// </summary>
    void logLeaderboardInfo(string prefix, List<LeaderboardEntry> lb)
    {
        string str = string.Empty;
        if (lb != null)
        {
            foreach (var v in lb)
            {
                str += (" R: " + v.Rank + 
                        " V: " + v.Value + 
                        " N: " + v.UserName +
                        " L: " + (v.Logo != null ? v.Logo : "(null)") +
                        " C: " + (v.Color != null ? v.Color : "(null)") + 
                        " TAG: " + (v.LbInfo != null ? v.LbInfo.tag : string.Empty) + 
                        " \n");
            }
        }
        Debug.Log ("Tab Controller - [" + prefix + "] leaderboard:\n" + str);
    }

    /// <summary>
    /// Rebuilds the rows inside the "LeaderboardGrid" child of the given panel. That child must
    /// exist or Find returns null and this throws. Destroy is deferred to the end of the frame,
    /// which keeps it safe to call while iterating over the children. An empty list just leaves the
    /// grid cleared.
    /// </summary>
    void GenerateLeaderboard(List<LeaderboardEntry> lb, int panelIndex)
    {
        Transform leaderboardGrid = PanelItems[panelIndex].transform.Find("LeaderboardGrid").transform;
        foreach (Transform child in leaderboardGrid)
        {
            Destroy(child.gameObject);
        }

        if (lb.Count > 0)
        {
            foreach (var v in lb)
            {
                // Each row gets the same LbEntryViewer, so tapping any row shows that row's entry
                // in the one shared viewer.
                GameObject row = Instantiate(LeaderboardEntryPrefab, leaderboardGrid);
                row.GetComponent<LeaderboardRow>().Init(v, LbEntryViewer);
            }
        }
    }

    public void FriendInviteClick()
    {
        Debug.Log("Friend Invite button clicked");

        // The analytics event is sent before the URL is requested, so it is recorded even if no
        // link ever comes back.
        Game.analyticsManager.AM_FriendInviteButtonClicked(Game.userInfo.hiUnlockedMapIdx);

        getFriendInvitationUrl((string url) =>
        {
            Debug.LogWarning("Friend Invite URL is: " + url);
            string shareSubject = LocalizationUtil.GetString("SOCIAL_INVITE_MSG");

            Game.analyticsManager.AM_FriendInviteSent(AuthService.UserId, url, "ANDROID_SHARE", shareSubject);

            // The shared text is the localized invite message, then a line break, then the link.
            string shareBody = string.Format("{0}{1}{2}", shareSubject, System.Environment.NewLine, url);

            NativeShare.Share(shareBody, null, null, string.Empty, "text/plain", true, "Select sharing app");
        });
    }

    public void FriendFindClick()
    {
        FBManager fbManager = Game.fbManager;
        if (fbManager != null)
        {
            // With a linked Facebook id and an authenticated session, the friend list is updated
            // directly; otherwise Login runs first. Both paths report the friend count and reload
            // the social board.
            if (AuthService.getLinkedFacebookId() != null && FBManager.IsAuthenticated)
            {
                fbManager.UpdateFriendListFromFB((int numOfFriendsFound) =>
                {
                    ReportFriendsFound(numOfFriendsFound);
                    // reload Social Leaderboard
                    loadSocialLeaderboard((System.Collections.Generic.List<LeaderboardEntry> lb) =>
                    {
                        if (lb != null)
                        {
                            // A null reply leaves the panel's old rows in place.
                            GenerateLeaderboard(lb, 2);
                        }
                    });
                });

            }
            else
            {
                fbManager.Login((int numOfFriendsFound) =>
                {
                    ReportFriendsFound(numOfFriendsFound);
                    // reload Social Leaderboard
                    loadSocialLeaderboard((System.Collections.Generic.List<LeaderboardEntry> lb) =>
                    {
                        if (lb != null)
                        {
                            GenerateLeaderboard(lb, 2);
                        }
                    });
                });
            }
        }
    }

    private void ReportFriendsFound(int numOfFriendsFound)
    {
        // Defaults to the no-friends text; a positive count, such as 3 friends found, swaps in the
        // message filled with that count.
        string message = LocalizationUtil.GetString("NO_FRIENDS_CONTENT");

        if (numOfFriendsFound > 0)
        {
            message = LocalizationUtil.GetStringWithParams("FIND_FRIENDS_CONTENT", numOfFriendsFound);
        }

        // Shows only the confirm button, labelled with the localized OK, with no callback.
        Game.mainScreen.PopupWindow.Show(LocalizationUtil.GetString("FIND_FRIENDS_TITLE"), message, true, false, false, null, null, null, LocalizationUtil.GetString("OK"));

    }

    protected IEnumerator DelayFBNotSupportPopoUp()
    {
        // Waits half a second before showing the unsupported-Facebook popup, which only happens if
        // this is started as a coroutine.
        yield return new WaitForSeconds(0.5f);
        Debug.LogWarning("Show FB not support popup here");
        Game.mainScreen.PopupWindow.Show(LocalizationUtil.GetString("FB_NOT_SUPPORT_TITLE"), LocalizationUtil.GetString("FB_NOT_SUUPORT_MSG"), true, false, false, null, null, null, "OK");
    }

    #region Leaderboard API
    private void loadGlobalLeaderboard(System.Action<List<LeaderboardEntry>> callback)
    {
        // When not authenticated, the callback is never invoked, so the tab keeps its old rows and
        // no timestamp changes.
        if (Game.networkManager.isAuthenticated)
        {
            GameService.GetTopLeaderboardData("PLAYER_TROPHY_LB", 20, 0, "count", (List<LeaderboardEntry> leaderboard) =>
            {
                if (callback != null)
                    callback.Invoke(leaderboard);
            });
        }
        else
        {
            Debug.LogWarning("Tab Controller - Not Authenticated - can't get global leaderboard");
        }
    }

    private void loadLocalLeaderboard(System.Action<List<LeaderboardEntry>> callback)
    {
        if (Game.networkManager.isAuthenticated)
        {
            // The board code carries the player's region, so RegionId 3 gives
            // PLAYER_REGIONAL_TROPHY_LB.region.3.
            string lb_short_code = "PLAYER_REGIONAL_TROPHY_LB" + ".region." + AuthService.RegionId;
            GameService.GetAroundMeLeaderboardData(lb_short_code, 5, "count", (List<LeaderboardEntry> leaderboard) =>
            {
                if (callback != null)
                    callback.Invoke(leaderboard);
            });
        }
        else
        {
            Debug.LogWarning("Tab Controller - Not Authenticated - can't get local leaderboard");
        }
    }

    private void loadSocialLeaderboard(System.Action<List<LeaderboardEntry>> callback)
    {
        if (Game.networkManager.isAuthenticated)
        {
            // Uses the same board code as the global tab, but through the social request.
            GameService.GetSocialLeaderboardData("PLAYER_TROPHY_LB", 20, 0, "count", (List<LeaderboardEntry> leaderboard) =>
            {
                if (callback != null)
                    callback.Invoke(leaderboard);
            });
        }
        else
        {
            Debug.LogWarning("Tab Controller - Not Authenticated - can't get social leaderboard");
        }
    }
    #endregion

    private void getFriendInvitationUrl(System.Action<string> callback)
    {
        // Without authentication no link is requested, so the share sheet never opens.
        if (Game.networkManager.isAuthenticated)
        {
            Game.networkManager.SOCIAL_CreateInvitation((string url) =>
            {
                if (callback != null)
                    callback.Invoke(url);
            });
        }
        else
        {
            Debug.LogWarning("Tab Controller - Not Authenticated - can't get invitation url");
        }
    }
}
