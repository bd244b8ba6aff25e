/*
 * Wraps GameSparks event and leaderboard requests for challenge and matchup data. Each method sets
 * named event attributes, sends the request and reports back through a callback, logging errors to
 * the Unity console. Joining a classic challenge takes two steps: opponents are first picked from
 * the player-strength leaderboard, filtered by the challenge's level cap, and the collected
 * participants are then sent with the join event. QueryData keeps a per-event-key cooldown table
 * in this instance and rejects repeat queries with CoolDownError until the expiry passes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using UnityEngine;
using static Challenges.Query;
using GameSparks.Core;
using MiniJSON;

public class ChallengeNetworkManager : MonoBehaviour
{
    public const string ChallengeQuery = "CHALLENGES_Query";
    public const string ChallengeUpdate = "CHALLENGES_Update";
    public const string ChallengeJoin = "CHALLENGES_Join";

    public const string MatchupQuery = "MATCHUP_Query";
    public const string MatchupUpdateGame = "MATCHUP_UpdateGame";

    /// <summary>
    /// Passed as the error message by QueryData so callers can tell a throttled call from a server
    /// error.
    /// </summary>
    public const string CoolDownError = "CoolDownError";

    public delegate void QueryDataResponseCallback<in T>(bool success, string errorMessage, T data,
        IDictionary<string, object> errorDictionary = null);
    public delegate void SaveDataBlockResponse(bool success, string errorMessage);
    public delegate void JoinChallengeResponseCallback<in T>(bool success, string errorMessage, T data);
    public delegate void FindPlayersCallback(bool success, string errorMessage, ChallengeParticipantCollection participants);


    /// <summary>
    /// Event key mapped to an expiry time in seconds since the Unix epoch (UTC); only QueryData
    /// reads or writes it.
    /// </summary>
    readonly IDictionary<string, double> _queryCoolDowns = new Dictionary<string, double>();

    /// <summary>
    /// A null value is rejected at once, before any request is built. On failure the message is the
    /// whole errors object as a string, whereas the other methods read only its ERROR field.
    /// </summary>
    public void SaveDataBlock(string path, string eventKey,
        string value, SaveDataBlockResponse cb)
    {
        if (null == value)
        {
            cb(false, "Value string can't be null.");
            return;
        }

        var request = new LogEventRequest().SetEventKey(eventKey);
        var rawValue = new GSRequestData(value);
        request.SetEventAttribute("PATH", path);
        request.SetEventAttribute("VAL", rawValue);

        request.Send((response) =>
        {
            if (response.HasErrors)
            {
                Debug.LogError(string.Format("{0}: Query DATA error:: {1}", gameObject.name, response.Errors.JSON));
                var errorMessage = response.Errors.ToString();
                cb(false, errorMessage);
            }
            else
            {
                cb(true, null);
            }
        });
    }

    /// <summary>
    /// Uses the same event key as ChangeMatchupGameIndex; the attributes set (WINNER_ID and SHOTS
    /// here, GAME_INDEX there) are what differ. Each shot goes through its ToDictionary into
    /// GSData.
    /// </summary>
    public static void SetWinner(string matchupId, string gameId, string participantId,
        IEnumerable<ShotOnNet> shotsOnNet, SaveDataBlockResponse cb)
    {
        var request = new LogEventRequest().SetEventKey(MatchupUpdateGame);
        var shotsOnNetGs = shotsOnNet.Select(shot => new GSData(shot.ToDictionary())).ToList();

        request.SetEventAttribute("MATCHUP_ID", matchupId);
        request.SetEventAttribute("GAME_ID", gameId);
        request.SetEventAttribute("WINNER_ID", participantId);
        request.SetEventAttribute("SHOTS", shotsOnNetGs);
        request.Send(response =>
        {
            if (response.HasErrors)
            {
                cb(false, response.Errors.GetString("ERROR"));
            }
            else
            {
                cb(true, "Successfully updated matchup game");
            }
        });
    }

    public static void ChangeMatchupGameIndex(string matchupId, string gameId, int gameIndex,
        SaveDataBlockResponse cb)
    {
        var request = new LogEventRequest().SetEventKey(MatchupUpdateGame);
        request.SetEventAttribute("MATCHUP_ID", matchupId);
        request.SetEventAttribute("GAME_ID", gameId);
        request.SetEventAttribute("GAME_INDEX", gameIndex);


        request.Send(response =>
        {
            if (response.HasErrors)
            {
                cb(false, response.Errors.GetString("ERROR"));
            }
            else
            {
                cb(true, "Successfully updated matchup game");
            }
        });
    }
    /// <summary>
    /// Only Classic mode is handled. The result is parsed with MiniJSON and cast with as, so if T
    /// is not the type of the parsed value the callback gets success true with null data.
    /// </summary>
    public void Join<T>(Challenge challenge, ChallengeParticipant participant, JoinChallengeResponseCallback<T> cb)
        where T : class
    {
        if (challenge.GameMode.Type == Challenges.ModeType.Classic)
        {
            FindPlayersForClassicGame(challenge, participant, (success, message, participants) =>
            {
                if (!success)
                {
                    cb(false, message, null);
                }
                else
                {
                    var request = new LogEventRequest().SetEventKey(ChallengeJoin);
                    request.SetEventAttribute("CHALLENGE_ID", challenge.Id);

                    // The participant collection goes as a JsonUtility JSON string, not as
                    // structured event data.
                    var participantsJson = JsonUtility.ToJson(participants);
                    request.SetEventAttribute("PARTICIPANTS", participantsJson);
                    request.Send(response =>
                    {
                        if (response.HasErrors)
                        {
                            var errorMessage = response.Errors.GetString("ERROR");

                            Debug.LogError(string.Format("{0}: Join Challenge Error: \n\n{1}", gameObject.name, errorMessage));
                            cb(false, errorMessage, null);
                        }
                        else
                        {
                            var data = Json.Deserialize(response.ScriptData.JSON) as T;

                            cb(true, null, data);
                        }
                    });
                }
            });
        }
        else
        {
            Debug.LogError(string.Format("{0}: Unsupported GameMode Type!", gameObject.name));
            cb(false, "Unsupported game mode", null);
        }
    }

    void FindPlayersForClassicGame(Challenge challenge, ChallengeParticipant participant, FindPlayersCallback cb)
    {
        // The count includes the joining player: 5 games with 2 losses permitted needs 7
        // participants, the player plus 6 opponents.
        int minParticipants = challenge.GameMode.NumberOfGames + challenge.GameMode.MaxLossesPermitted;
        LevelLookup levelLookup = new LevelLookup();
        // This lookup only feeds the log line below; FindEligibleParticipants builds its own.
        LevelLookup.Level level = levelLookup.GetLevelLookUp(challenge.GameMode.ChallengeDifficulty.LevelCap);
        Debug.Log("FindPlayersForClassicGame with " + minParticipants + " minParticipants (include player) " +
            "and cap at level " + challenge.GameMode.ChallengeDifficulty.LevelCap +
            " -> Zero Base C: " + level.GetLevelForRarity(0,true) +
            " R: " + level.GetLevelForRarity(1,true) +
            " E: " + level.GetLevelForRarity(2,true) +
            " L: " + level.GetLevelForRarity(3,true));

        // Asks for minParticipants + 100 entries around the player, plus the last 100 entries as a
        // fallback pool.
        var request = new AroundMeLeaderboardRequest().SetLeaderboardShortCode("PLAYER_STRENGTH_METRIC_LB")
            .SetEntryCount(minParticipants + 100).SetIncludeLast(100);
        request.Send(response =>
        {
            if (response.HasErrors)
            {
                Debug.LogError(string.Format("{0}: AroundMeLeaderboardRequest ERROR: {1}",
                        gameObject.name, response.Errors.JSON));
                cb(false, response.Errors.ToString(), null);
            }
            else
            {
                var filteredParticipants = new List<ChallengeParticipant>(minParticipants) { participant };
                // If the player is not in Data, FindIndex gives -1 and Skip(-1) skips nothing, so
                // the whole list is searched; otherwise entries ranked before the player are left
                // out.
                var myPlayerEntryIdx = response.Data.ToList().FindIndex(x => x.UserId == participant.UserId);

                //Find Nearby Gamers
                var aroundMeList = response.Data.Skip(myPlayerEntryIdx).ToArray();

                // Asks only for the missing count; with the example above that is 7 − 1 = 6.
                List<ChallengeParticipant> nearbyParticipants = FindEligibleParticipants(aroundMeList, challenge,
                    minParticipants - filteredParticipants.Count, participant);

                Debug.Log("FindPlayersForClassicGame - Find " + nearbyParticipants.Count + " participants from nearyby gamers");

                filteredParticipants.AddRange(nearbyParticipants);

                //Fill with Non-Nearby Gamers
                if (filteredParticipants.Count < minParticipants)
                {
                    // The fallback pool drops everyone already chosen, including the joining
                    // player.
                    var belowThresholdList = response.Last
                        .Where(x => !filteredParticipants.Any(p => p.UserId == x.UserId)).ToArray();
                    var participantsBelowThreshold = FindEligibleParticipants(belowThresholdList, challenge,
                        minParticipants - filteredParticipants.Count, participant);

                    Debug.Log("FindPlayersForClassicGame - Find " + participantsBelowThreshold.Count + " participants from the bottom list");

                    filteredParticipants.AddRange(participantsBelowThreshold);
                }

                // Each search is capped at the missing count, so the list never exceeds
                // minParticipants; success needs it exactly full.
                if (filteredParticipants.Count >= minParticipants)
                {
                    cb(true, null, new ChallengeParticipantCollection()
                    {
                        ChallengeParticipants = filteredParticipants
                    });
                }
                else
                {
                    Debug.LogError(string.Format("Found {0} participants. Need {1} participants!",
                        filteredParticipants.Count, minParticipants));
                    cb(false, "Not enough participants found", null);
                }
            }
        });
    }

    /// <summary>
    /// Here minParticipants is the number still needed, not the total. Entries are taken in order
    /// until that many are found, skipping the joining player and entries whose lineup fails the
    /// level cap.
    /// </summary>
    List<ChallengeParticipant> FindEligibleParticipants(AroundMeLeaderboardResponse._LeaderboardData[] entries, Challenge challenge, int minParticipants, ChallengeParticipant participant)
    {
        var result = new List<ChallengeParticipant>(minParticipants);
        foreach (var entry in entries)
        {
            if (result.Count >= minParticipants)
                break;
            if (entry.UserId.Equals(participant.UserId))
                continue;

            // LINEUP holds a JSON string, parsed with JsonUtility into the lineup collection.
            var lineupJson = entry.JSONData["LINEUP"] as string;
            var lineup = JsonUtility.FromJson<ChallengeLineupItemCollection>(lineupJson);

            // Level filtering applies only with a positive cap; otherwise every entry with a
            // readable lineup is accepted.
            if (challenge.GameMode != null && challenge.GameMode.ChallengeDifficulty != null 
                    && challenge.GameMode.ChallengeDifficulty.LevelCap > 0)
            {
                LevelLookup levelLookup = new LevelLookup();
                LevelLookup.Level level = levelLookup.GetLevelLookUp(challenge.GameMode.ChallengeDifficulty.LevelCap);
                bool isUnderLeveled = false;
                foreach (var lineupItem in lineup.ChallengeLineupItems)
                {
                    PlayerInfo player = Game.playerDB.GetPlayerByIdx(lineupItem.PlayerId);
                    // An entry is dropped as soon as one lineup item's rarity maps to a level of
                    // zero or less with the false flag.
                    int playerCardLevel = level.GetLevelForRarity(player._cardRarity, false);
                    
                    // Overwrites each checked item's level with the true-flag value, changing the
                    // lineup that is later sent; items after a failing one are left as parsed, but
                    // that entry is dropped anyway.
                    lineupItem.Level = level.GetLevelForRarity(player._cardRarity, true);

                    if (playerCardLevel > 0)
                        continue;

                    isUnderLeveled = true;
                    break;
                }
                if (isUnderLeveled)
                    continue;
            }

            // The values are unboxed as double and then truncated to int, so they must be stored
            // as doubles.
            var playerStrengthMetric = (double)entry.JSONData["STRENGTH_METRIC"];
            var logoId = (double)entry.JSONData["LOGO_ID"];
            var jerseyId = (double)entry.JSONData["JERSEY_ID"];
            result.Add(new ChallengeParticipant()
            {
                UserId = entry.UserId,
                DisplayName = entry.UserName,
                Lineup = lineup.ChallengeLineupItems,
                StrengthMetric = (int)playerStrengthMetric,
                JerseyId = (int)jerseyId,
                LogoId = (int)logoId,

            });
        }

        return result;
    }

    void MatchMake(Challenge challenge)
    {
        // Any non-Classic mode gets the UNKNOWN_MATCH short code; skill is fixed at 0 and the
        // challenge is identified only by CHALLENGE_ID.
        var matchShortCode = (challenge.GameMode.Type == Challenges.ModeType.Classic) ? "CLASSIC_MATCH" : "UNKNOWN_MATCH";

        var matchData = new GSData(new Dictionary<string, object>()
        {
            { "CHALLENGE_ID", challenge.Id }
        });

        var matchDataJson = new GSRequestData(matchData);

        var request = new MatchmakingRequest().SetMatchShortCode(matchShortCode)
            .SetMatchData(matchDataJson)
            .SetSkill(0);

        request.Send(response =>
        {
        });
    }

    /// <summary>
    /// Sends one attribute and parses the script data into T with JsonUtility. On error it passes
    /// the ERROR string, default(T) and the raw error data.
    /// </summary>
    public static void Execute<T>(string eventKey, string key,
        string val, QueryDataResponseCallback<T> cb)
    {
        var request = new LogEventRequest().SetEventKey(eventKey);
        request.SetEventAttribute(key, val);

        request.Send((response) =>
        {
            if (response.HasErrors)
            {
                Debug.LogError(string.Format("FindById DATA error:: {0}", response.Errors.JSON));
                cb(false, response.Errors.GetString("ERROR"), default(T), response.Errors.BaseData);
            }
            else
            {
                Debug.Log(response.ScriptData.JSON);
                var data = JsonUtility.FromJson<T>(response.ScriptData.JSON);
                cb(true, null, data);
            }
        });
    }

    public void QueryData(string eventKey, IQueryConditionBuilder query,
        QueryDataResponseCallback<IDictionary<string, object>> cb, int coolDownTime = 0)
    {
        double coolDownsExpirationTimeStamp;
        // The check runs only when this call passes a cooldown, so a call with 0 skips it and
        // leaves any stored expiry alone.
        if (coolDownTime > 0 && _queryCoolDowns.TryGetValue(eventKey, out coolDownsExpirationTimeStamp))
        {
            var currentTimeStamp = (DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
            if (coolDownsExpirationTimeStamp - currentTimeStamp > 0)
            {
                Debug.Log(string.Format("QUERY: {0} is still COOLING DOWN! HOLD YOUR HORSES", eventKey));
                // Throttled calls get an empty dictionary and a null error dictionary without
                // sending anything.
                cb(false, CoolDownError, new Dictionary<string, object>(), null);
                return;
            }
        }

        var request = new LogEventRequest().SetEventKey(eventKey);
        var queryData = new GSRequestData(query.ToJson());
        request.SetEventAttribute("QUERY", queryData);

        request.Send((response) =>
        {
            if (response.HasErrors)
            {
                Debug.LogError(string.Format("{0} Query DATA error:: {1}",
                gameObject.name, response.Errors.JSON));
                cb(false, response.Errors.GetString("ERROR"), new Dictionary<string, object>(), null);
            }
            else
            {
                //Parse as IDictionary
                var data = Json.Deserialize(response.ScriptData.JSON) as IDictionary<string, object>;
                cb(true, null, data);
            }
        });

        // The expiry is set right after sending, not on the response, so it starts even if the
        // request fails. With 30 seconds at t = 1000 it is 1030: a call at 1020 is rejected and
        // one at 1031 is sent.
        if (coolDownTime > 0)
        {
            var expirationTimeStamp = (DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds + coolDownTime;
            if (_queryCoolDowns.ContainsKey(eventKey))
            {
                _queryCoolDowns[eventKey] = expirationTimeStamp;
            }
            else
            {
                _queryCoolDowns.Add(eventKey, expirationTimeStamp);
            }
        }
    }
}
