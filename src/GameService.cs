using System;
using System.Collections.Generic;
using UnityEngine;
using GameSparks.Core;
using GameSparks.Api;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Api.Messages;
using ObtaZo;
using UnityEngine.Assertions;
using UnityEngine.Events;

/// <summary>
/// Static wrappers that send player events to the GameSparks backend and read leaderboard pages
/// into LeaderboardEntry lists. Every request is asynchronous, so callbacks run only when the
/// response arrives. A null callback is allowed everywhere.
/// </summary>
public static class GameService {
    /// <summary>
    /// Sends xp as the "count" attribute of the trophy leaderboard event. Name, logo, colour,
    /// lineup, region and tag are packed into one JSON string under "info". The callback gets true
    /// only when the response has no errors.
    /// </summary>
    public static void SubmitXPWithLineUpInfoToLeaderboard (int xp, Dictionary<PlayerInfo.ePosType, PlayerInfo> lineup, Action<bool> callback) {
        string logoName = Game.userInfo.userLogoName.ToString ();
        string region = AuthService.RegionId;
        string tag = AuthService.TagId;

        LeaderboardEntryInfo entryInfo = new LeaderboardEntryInfo ();
        entryInfo.name = Game.userInfo.userName;
        entryInfo.logoName = logoName;
        entryInfo.colorName = Game.userInfo.userColorName.ToString ();
        entryInfo.lineUp = new TeamLineUp (lineup);
        entryInfo.region = region;
        entryInfo.tag = tag;

        string infoJson = JsonUtility.ToJson (entryInfo);
        Debug.Log ("GameService - submit XP to Leaderboard: with xp: " + xp +
            " and lineup: " + entryInfo.lineUp + " and Json String:[" + infoJson + "]");

        // "badgeId" carries the logo name, and the leaderboard readers below read this same
        // attribute back into BadgeId.
        new LogEventRequest ()
            .SetEventKey ("PLAYER_TrophyLbEvent")
            .SetEventAttribute ("count", xp)
            .SetEventAttribute ("region", region)
            .SetEventAttribute ("badgeId", logoName)
            .SetEventAttribute ("info", infoJson)
            .Send ((response) => {
                // The error is logged only when a callback was given. Without a callback the
                // response is ignored.
                if (callback != null) {
                    if (response.HasErrors) {
                        Debug.Log ("GameService - failed to XP to Leaderboard. got error ");
                    }
                    callback (!response.HasErrors);
                }
            });
    }

    /// <summary>
    /// Reads one page of the top leaderboard. key names the numeric attribute copied into Value.
    /// </summary>
    public static void GetTopLeaderboardData (string name, int entryCount, int offset, string key, Action<List<LeaderboardEntry>> callback) {
        LeaderboardDataRequest request = new GameSparks.Api.Requests.LeaderboardDataRequest ()
            .SetLeaderboardShortCode (name)
            .SetEntryCount (entryCount);

        // An offset of zero or below is not sent, so the request uses the backend's default start.
        if (offset > 0) {
            request.SetOffset (offset);
        }

        request.Send ((response) => {
            if (callback != null) {
                List<LeaderboardEntry> entries = new List<LeaderboardEntry> ();
                foreach (var leaderboard in response.Data) {
                    LeaderboardEntry e = new LeaderboardEntry ();
                    e.UserName = leaderboard.UserName;
                    // A missing value or rank becomes -1, so callers can tell an absent number
                    // from a real zero.
                    e.Value = leaderboard.GetNumberValue (key) == null ? -1 : (long) leaderboard.GetNumberValue (key);
                    e.Rank = leaderboard.Rank == null ? -1 : (long) leaderboard.Rank;
                    e.UserId = leaderboard.UserId;
                    e.BadgeId = leaderboard.GetStringValue ("badgeId");
                    e.Info = leaderboard.GetStringValue ("info");
                    // info is parsed as LbInfo only when present. Otherwise LbInfo, Logo and Color
                    // stay null, as Logo and Color also do when parsing yields null.
                    if (e.Info != null) {
                        e.LbInfo = JsonUtility.FromJson<LbInfo> (e.Info);
                        if (e.LbInfo != null) {
                            e.Logo = e.LbInfo.logoName;
                            e.Color = e.LbInfo.colorName;
                        }
                    }
                    entries.Add (e);
                }
                // A page with no rows gives the callback an empty list, not null.
                callback (entries);
            }
        });
    }

    /// <summary>
    /// Uses the same mapping as GetTopLeaderboardData, limited to the player's social connections.
    /// </summary>
    public static void GetSocialLeaderboardData (string name, int entryCount, int offset, string key, Action<List<LeaderboardEntry>> callback) {
        SocialLeaderboardDataRequest request = new GameSparks.Api.Requests.SocialLeaderboardDataRequest ()
            .SetLeaderboardShortCode (name)
            .SetEntryCount (entryCount);
        // Asks the backend not to fail the request just because the player is not socially
        // authenticated.
        request.SetDontErrorOnNotSocial(true);

        if (offset > 0) {
            request.SetOffset (offset);
        }

        request.Send ((response) => {
            if (callback != null) {
                List<LeaderboardEntry> entries = new List<LeaderboardEntry> ();
                foreach (var leaderboard in response.Data) {
                    LeaderboardEntry e = new LeaderboardEntry ();
                    e.UserName = leaderboard.UserName;
                    e.Value = leaderboard.GetNumberValue (key) == null ? -1 : (long) leaderboard.GetNumberValue (key);
                    e.Rank = leaderboard.Rank == null ? -1 : (long) leaderboard.Rank;
                    e.UserId = leaderboard.UserId;
                    e.BadgeId = leaderboard.GetStringValue ("badgeId");
                    e.Info = leaderboard.GetStringValue ("info");
                    if (e.Info != null) {
                        e.LbInfo = JsonUtility.FromJson<LbInfo> (e.Info);
                        if (e.LbInfo != null) {
                            e.Logo = e.LbInfo.logoName;
                            e.Color = e.LbInfo.colorName;
                        }
                    }
                    entries.Add (e);
                }
                callback (entries);
            }
        });
    }

    /// <summary>
    /// Returns a window of entries around the current player's own rank. It takes no offset because
    /// the backend positions the window. The entry mapping matches the other two readers.
    /// </summary>
    public static void GetAroundMeLeaderboardData (string name, int entryCount, string key, Action<List<LeaderboardEntry>> callback) {
        AroundMeLeaderboardRequest request = new GameSparks.Api.Requests.AroundMeLeaderboardRequest ()
            .SetLeaderboardShortCode (name)
            .SetEntryCount (entryCount);

        request.Send ((response) => {
            if (callback != null) {
                List<LeaderboardEntry> entries = new List<LeaderboardEntry> ();
                foreach (var leaderboard in response.Data) {
                    LeaderboardEntry e = new LeaderboardEntry ();
                    e.UserName = leaderboard.UserName;
                    e.Value = leaderboard.GetNumberValue (key) == null ? -1 : (long) leaderboard.GetNumberValue (key);
                    e.Rank = leaderboard.Rank == null ? -1 : (long) leaderboard.Rank;
                    e.UserId = leaderboard.UserId;
                    e.BadgeId = leaderboard.GetStringValue ("badgeId");
                    e.Info = leaderboard.GetStringValue ("info");
                    if (e.Info != null) {
                        e.LbInfo = JsonUtility.FromJson<LbInfo> (e.Info);
                        if (e.LbInfo != null) {
                            e.Logo = e.LbInfo.logoName;
                            e.Color = e.LbInfo.colorName;
                        }
                    }
                    entries.Add (e);
                }
                callback (entries);
            }
        });
    }

    /// <summary>
    /// When amount is zero or negative nothing is sent and the callback is never called. Callers
    /// waiting on the callback must check amount themselves.
    /// </summary>
    public static void SubmitDiamondsEarnedEvent (int amount, string info, Action<bool> callback = null) {
        if (amount > 0) {
            Debug.Log ("GameService - SubmitDiamondsEarnedEvent: with amount: " + amount + " and info: " + info);
            new LogEventRequest ()
                .SetEventKey ("PLAYER_DiamondsEarnedEvent")
                .SetEventAttribute ("amount", amount)
                .SetEventAttribute ("info", info)
                .Send ((response) => {
                    if (response.HasErrors) {
                        Debug.Log ("GameService - SubmitDiamondsEarnedEvent. got error ");
                    }
                    if (callback != null) {
                        callback (!response.HasErrors);
                    }
                });
        }
    }

    /// <summary>
    /// Zero or negative amounts send nothing and never call the callback, the same rule as
    /// SubmitDiamondsEarnedEvent.
    /// </summary>
    public static void SubmitDiamondsSpentEvent (int amount, string info, Action<bool> callback = null) {
        if (amount > 0) {
            Debug.Log ("GameService - SubmitDiamondsSpentEvent: with amount: " + amount + " and info: " + info);
            new LogEventRequest ()
                .SetEventKey ("PLAYER_DiamondsSpentEvent")
                .SetEventAttribute ("amount", amount)
                .SetEventAttribute ("info", info)
                .Send ((response) => {
                    if (response.HasErrors) {
                        Debug.Log ("GameService - SubmitDiamondsSpentEvent. got error ");
                    }
                    if (callback != null) {
                        callback (!response.HasErrors);
                    }
                });
        }
    }

    /// <summary>
    /// Price is sent as an int in hundredths. For example, 4.99 becomes 499, and because
    /// decimal.ToInt32 truncates, 4.999 also becomes 499.
    /// </summary>
    public static void SubmitIAPEvent (decimal price, string currency, string info, Action<bool> callback) {
        Debug.Log ("GameService - SubmitIAPEvent: with price: " + price + " currency: " + currency +
            " and info: " + info);
        var amount = 0;
        // If price * 100 falls outside the int range the conversion throws. amount then stays 0
        // and the event is still sent.
        try {
            amount = decimal.ToInt32 (price * new decimal (100));
        } catch (Exception) {
        }

        new LogEventRequest ()
            .SetEventKey ("PLAYER_IAPEvent")
            .SetEventAttribute ("amount", amount)
            .SetEventAttribute ("currency", currency)
            .SetEventAttribute ("info", info)
            .Send ((response) => {
                if (response.HasErrors) {
                    Debug.Log ("GameService - SubmitIAPEvent. got error ");
                }
                if (callback != null) {
                    callback (!response.HasErrors);
                }
            });
    }

    /// <summary>
    /// Sends team strength along with the lineup JSON and the jersey and logo ids. On failure the
    /// backend's error JSON goes to the error log.
    /// </summary>
    public static void SubmitStrengthMetricEvent (int teamStrength, string lineupJson, int logoId, int jerseyId, Action<bool> callback, bool overrideDebug = false) {
        Debug.Log (string.Format ("GameService - SubmitStrengthMetricEvent: with teamStrength: {0} and lineup: {1}",
            teamStrength, lineupJson));
        new LogEventRequest ()
            .SetEventKey ("PLAYER_StrengthMetricLbEvent")
            .SetEventAttribute ("STRENGTH_METRIC", teamStrength)
            .SetEventAttribute ("LINEUP", lineupJson)
            .SetEventAttribute ("JERSEY_ID", jerseyId)
            .SetEventAttribute ("LOGO_ID", logoId)
            .Send ((response) => {
                if (response.HasErrors) {
                    Debug.LogError (string.Format ("GameService - SubmitStrengthMetricEvent ERROR: {0}",
                        response.Errors.JSON));    
                }
                if (callback != null) {
                    callback (!response.HasErrors);
                }
            });
    }

    /// <summary>
    /// Sends team strength with league and info. The callback gets true only when the response has
    /// no errors.
    /// </summary>
    public static void SubmitTeamStrengthEvent (int teamStrength, int league, string info, Action<bool> callback) {
        Debug.Log ("GameService - SubmitTeamStrengthEvent: with teamStrength: " + teamStrength + " league: " + league +
            " and info: " + info);
        new LogEventRequest ()
            .SetEventKey ("PLAYER_TeamStrengthLbEvent")
            .SetEventAttribute ("teamStrength", teamStrength)
            .SetEventAttribute ("league", league)
            .SetEventAttribute ("info", info)
            .Send ((response) => {
                if (response.HasErrors) {
                    Debug.Log ("GameService - SubmitTeamStrengthEvent. got error ");
                }
                if (callback != null) {
                    callback (!response.HasErrors);
                }
            });
    }
}
