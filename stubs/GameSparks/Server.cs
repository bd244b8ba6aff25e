// Stand-in for the GameSparks game server: answers each request and event key from one JSON store file shared by every run of both programs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using GameSparks.Api.Messages;
using GameSparks.Core;

namespace GameSparks
{
    /// <summary>
    /// The server. It keeps everything in &lt;Folder&gt;/store.json (Folder comes from the
    /// GAMESPARKS_SERVER_PATH environment variable, default ./server), read and written under an
    /// exclusive file lock on each request, so separate runs and programs share it.
    ///
    /// CHALLENGES_Query reads its QUERY attribute as a condition object: a field name (matched
    /// without regard to case, dots for nested fields) maps to a value (equality) or to operators
    /// {"$gt","$gte","$lt","$lte","$eq","$ne"}; "$and" and "$or" hold arrays of conditions;
    /// "$sort" maps field names to 1/true (ascending) or -1/false (descending), e.g.
    /// {"$and":[{"STARTDATE":{"$lt":N}},{"ENDDATE":{"$gt":N}}],"$sort":{"STARTDATE":-1}}.
    /// </summary>
    public static class GSServer
    {
        public static string Folder = string.IsNullOrEmpty(Environment.GetEnvironmentVariable("GAMESPARKS_SERVER_PATH"))
            ? "server" : Environment.GetEnvironmentVariable("GAMESPARKS_SERVER_PATH");

        public static string StorePath => Path.Combine(Folder, "store.json");

        static readonly JsonSerializerOptions Pretty = new JsonSerializerOptions(GSJson.Options) { WriteIndented = true };

        internal static bool Available;
        /// <summary>For a test's own call only: device sign-in answers this error while it is set.</summary>
        public static string RefuseDeviceSignIn;
        internal static string UserId;
        static string _session;

        /// <summary>Forgets this process's state: availability, sign-in and every listener.</summary>
        public static void ResetState()
        {
            Available = false;
            RefuseDeviceSignIn = null;
            SignOut();
            GS.ClearListeners();
            ScriptMessage.ClearListeners();
            SessionTerminatedMessage.ClearListeners();
            NewHighScoreMessage.ClearListeners();
            GlobalRankChangedMessage.ClearListeners();
        }

        internal static void SignOut()
        {
            UserId = null;
            _session = null;
        }

        /// <summary>Answers one request; messages for the signed-in player are added to raise.</summary>
        internal static GSData Handle(GSData request, List<Action> raise)
        {
            var r = (JsonObject)GSJson.ToNode(request);
            var answer = Available ? WithStore(s => Answer(s, r, raise))
                : Error("DETAILS", "UNAVAILABLE", "ERROR", "the service is not available");
            return (GSData)GSJson.FromNode(answer);
        }

        static JsonObject WithStore(Func<JsonObject, JsonObject> work)
        {
            Directory.CreateDirectory(Folder);
            for (var attempt = 0; ; attempt++)
            {
                FileStream file;
                try
                {
                    file = new FileStream(StorePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                }
                catch (IOException) when (attempt < 400)
                {
                    Thread.Sleep(25);
                    continue;
                }
                using (file)
                {
                    var text = new StreamReader(file, Encoding.UTF8, false, 4096, true).ReadToEnd();
                    var store = string.IsNullOrWhiteSpace(text) ? new JsonObject() : JsonNode.Parse(text).AsObject();
                    var answer = work(store);
                    var bytes = Encoding.UTF8.GetBytes(store.ToJsonString(Pretty));
                    file.SetLength(0);
                    file.Write(bytes, 0, bytes.Length);
                    return answer;
                }
            }
        }

        static JsonObject Answer(JsonObject s, JsonObject r, List<Action> raise)
        {
            var cls = Str(r, "@class");
            JsonObject answer;
            if (cls == ".DeviceAuthenticationRequest") answer = DeviceAuthentication(s, r);
            else if (cls == ".RegistrationRequest") answer = Registration(s, r);
            else if (cls == ".AuthenticationRequest") answer = Authentication(s, r);
            else
            {
                // A sign-in elsewhere is noticed only when this process next sends a request other
                // than a sign-in. Only then is SessionTerminatedMessage raised, unlike GameSparks,
                // which pushes it over the open connection as it happens.
                if (UserId != null && Str(Obj(s, "sessions"), UserId) != _session)
                {
                    // The same player signed in elsewhere since.
                    SignOut();
                    raise.Add(SessionTerminatedMessage.Raise);
                }
                if (UserId == null) answer = Error("DETAILS", "NOTAUTHENTICATED", "ERROR", "not signed in");
                else if (cls == ".LogEventRequest") answer = Event(s, r, Obj(Obj(s, "players"), UserId));
                else if (cls == ".PushRegistrationRequest")
                {
                    Obj(Obj(Obj(s, "players"), UserId), "pushIds")[Str(r, "deviceOS") ?? ""] = Str(r, "pushId");
                    answer = Ok();
                }
                else if (cls == ".LeaderboardDataRequest" || cls == ".SocialLeaderboardDataRequest" || cls == ".AroundMeLeaderboardRequest")
                    answer = Leaderboard(s, r, cls);
                else answer = Error("DETAILS", "UNKNOWN_REQUEST", "ERROR", "no logic answers " + cls);
            }
            // Queued messages reach the signed-in player only here, carried by the answer to one
            // of their own requests. The GameSparks server pushes them without waiting for a
            // request.
            if (UserId != null) Deliver(s, raise);
            return answer;
        }

        // ------------------------------------------------------------ sign-in

        static JsonObject DeviceAuthentication(JsonObject s, JsonObject r)
        {
            var deviceId = Str(r, "deviceId");
            if (string.IsNullOrEmpty(deviceId)) return Error("deviceId", "REQUIRED");
            if (RefuseDeviceSignIn != null) return Error("DETAILS", RefuseDeviceSignIn);
            var players = Obj(s, "players");
            var id = players.FirstOrDefault(p => Str(p.Value, "deviceId") == deviceId).Key;
            var isNew = id == null;
            if (isNew) id = NewPlayer(s, new JsonObject { ["deviceId"] = deviceId, ["deviceOS"] = Str(r, "deviceOS") });
            return SignIn(s, id, isNew);
        }

        static JsonObject Registration(JsonObject s, JsonObject r)
        {
            var name = Str(r, "userName");
            if (string.IsNullOrEmpty(name)) return Error("USERNAME", "REQUIRED");
            if (string.IsNullOrEmpty(Str(r, "password"))) return Error("PASSWORD", "REQUIRED");
            if (Obj(s, "players").Any(p => Str(p.Value, "userName") == name)) return Error("USERNAME", "TAKEN");
            var id = NewPlayer(s, new JsonObject
            {
                ["userName"] = name, ["password"] = Hash(Str(r, "password")), ["displayName"] = Str(r, "displayName")
            });
            return SignIn(s, id, true);
        }

        static JsonObject Authentication(JsonObject s, JsonObject r)
        {
            var name = Str(r, "userName");
            var hash = Hash(Str(r, "password"));
            var id = Obj(s, "players").FirstOrDefault(p =>
                name != null && Str(p.Value, "userName") == name && Str(p.Value, "password") == hash).Key;
            return id == null ? Error("DETAILS", "UNRECOGNISED") : SignIn(s, id, false);
        }

        static string NewPlayer(JsonObject s, JsonObject player)
        {
            var players = Obj(s, "players");
            const string letters = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
            string tag;
            do tag = new string(Enumerable.Range(0, 6).Select(_ => letters[RandomNumberGenerator.GetInt32(letters.Length)]).ToArray());
            while (players.Any(p => Str(p.Value, "tag") == tag));
            player["tag"] = tag;
            var region = Environment.GetEnvironmentVariable("GAMESPARKS_REGION");
            player["region"] = string.IsNullOrEmpty(region) ? RegionInfo.CurrentRegion.TwoLetterISORegionName : region;
            player["created"] = Now();
            var id = Guid.NewGuid().ToString("N");
            players[id] = player;
            return id;
        }

        static JsonObject SignIn(JsonObject s, string id, bool isNew)
        {
            UserId = id;
            _session = Guid.NewGuid().ToString("N");
            Obj(s, "sessions")[id] = _session;
            // Rewards granted to the player and not yet claimed are announced at each sign-in.
            foreach (var reward in Items(Obj(s, "rewards")[id]).Where(x => !IsTrue(x["claimed"])))
                Queue(s, id, Script("STORE_GrantedRewardsMessage",
                    new JsonObject { ["token"] = Str(reward, "token"), ["reason"] = Str(reward, "reason") }));
            var p = Obj(s, "players")[id];
            return new JsonObject
            {
                ["userId"] = id, ["displayName"] = Str(p, "displayName"), ["newPlayer"] = isNew,
                ["scriptData"] = new JsonObject { ["tag"] = Str(p, "tag"), ["region"] = Str(p, "region") }
            };
        }

        // ------------------------------------------------------------ event keys

        static JsonObject Event(JsonObject s, JsonObject r, JsonObject me)
        {
            var key = Str(r, "eventKey");
            switch (key)
            {
                case "PLAYER_GetTime":
                    return Ok(new JsonObject { ["time"] = Now() });
                case "STORE_VerifyReceipt":
                    return Error("DETAILS", "RECEIPT_REFUSED", "ERROR", "this server verifies no receipt");
                case "STORE_ClaimRewards":
                    return ClaimReward(s, Str(r, "token"));
                case "PLAYER_DiamondsEarnedEvent":
                case "PLAYER_DiamondsSpentEvent":
                case "PLAYER_IAPEvent":
                    Arr(s, "events").Add(Entry(r, true));
                    return Ok();
                case "PLAYER_TrophyLbEvent":
                case "PLAYER_StrengthMetricLbEvent":
                case "PLAYER_TeamStrengthLbEvent":
                    return Submit(s, r, key);
                case "PLAYER_SetUserProfileRequest":
                    if (Str(r, "displayName") != null) me["displayName"] = Str(r, "displayName");
                    if (Str(r, "badgeId") != null) me["badgeId"] = Str(r, "badgeId");
                    return Ok();
                case "PLAYER_GetUserProfileRequest":
                    var id = string.IsNullOrEmpty(Str(r, "userId")) ? UserId : Str(r, "userId");
                    if (!(Obj(s, "players")[id] is JsonObject p)) return NotFound("player " + id);
                    return Ok(new JsonObject
                    {
                        ["userId"] = id, ["tag"] = Str(p, "tag"), ["displayName"] = Str(p, "displayName"),
                        ["badgeId"] = Str(p, "badgeId"), ["region"] = Str(p, "region")
                    });
                case "AUTH_ConnectExtAccount":
                    return Connect(s, r, me);
                case "AUTH_DisconnectExtAccount":
                    Obj(me, "ext").Remove(Str(r, "type") ?? "");
                    return Ok();
                case "SOCIAL_UpdateMyFriendsList":
                    return UpdateFriends(r, me);
                case "SOCIAL_CreateInvitation":
                    var token = Guid.NewGuid().ToString("N");
                    Obj(s, "invitations")[token] = new JsonObject
                    {
                        ["inviterId"] = UserId, ["tag"] = Str(me, "tag"), ["created"] = Now(), ["accepted"] = new JsonArray()
                    };
                    return Ok(new JsonObject { ["url"] = "invite://accept?inv=" + Str(me, "tag") + "-" + token });
                case "SOCIAL_AcceptInvitation":
                    return AcceptInvitation(s, r, me);
                case "DATA_SaveDataRequest":
                case "Data_UpdatePrivateDataRequest":
                    return SaveData(s, r, key);
                case "DATA_LoadDataRequest":
                    return LoadData(s, r);
                case "CHALLENGES_Query":
                    return QueryChallenges(s, r["QUERY"] as JsonObject ?? new JsonObject());
                case "CHALLENGES_Update":
                    return UpdateChallenge(s, r, me);
                case "CHALLENGES_FindById":
                    var challenge = Find(s, "challenges", Str(r, "VAL"))?["CHALLENGE"];
                    return challenge == null ? NotFound("challenge " + Str(r, "VAL")) : Ok(new JsonObject { ["Challenge"] = challenge.DeepClone() });
                case "CHALLENGES_Join":
                    return Join(s, r);
                case "MATCHUP_Query":
                    var matchup = Find(s, "matchups", Str(r, "VAL"));
                    return matchup == null ? NotFound("matchup " + Str(r, "VAL")) : Ok(new JsonObject { ["Matchup"] = matchup.DeepClone() });
                case "MATCHUP_UpdateGame":
                    return UpdateGame(s, r);
                default:
                    return Error("DETAILS", "UNKNOWN_EVENT", "ERROR", "no logic answers the event key " + key);
            }
        }

        static JsonObject ClaimReward(JsonObject s, string token)
        {
            var reward = Items(Obj(s, "rewards")[UserId]).FirstOrDefault(x => Str(x, "token") == token && !IsTrue(x["claimed"]));
            var answer = new JsonObject();
            if (reward == null) return Ok(answer);
            reward["claimed"] = true;
            foreach (var k in new[] { "gems", "coins", "cardId", "cardQty" })
                if (reward[k] != null) answer[k] = reward[k].DeepClone();
            return Ok(answer);
        }

        static JsonObject Connect(JsonObject s, JsonObject r, JsonObject me)
        {
            var type = Str(r, "type");
            var id = Str(r, "id");
            if (string.IsNullOrEmpty(type) || string.IsNullOrEmpty(id)) return Error("DETAILS", "INVALID", "ERROR", "type and id are needed");
            var players = Obj(s, "players");
            var owner = players.FirstOrDefault(p => Str(p.Value?["ext"], type) == id).Key;
            // Only an e-mail link carries a credential this server can check: its password.
            if (type == "email" && owner != null && Str(players[owner]["ext"], "emailPassword") != Hash(Str(r, "credential")))
                return Error("DETAILS", "NOTAUTHENTICATED");
            var force = Num(r["forceMode"]) == 1;
            if (owner != null && owner != UserId && !force)
            {
                var other = players[owner];
                return Ok(new JsonObject
                {
                    ["userId"] = UserId, ["displayName"] = Str(me, "displayName"), ["externalId"] = id,
                    ["switchToUserId"] = owner, ["switchToDisplayName"] = Str(other, "displayName"),
                    ["switchToUserName"] = Str(other, "userName"), ["switchToDeviceId"] = Str(other, "deviceId"),
                    ["switchToDeviceOS"] = Str(other, "deviceOS")
                });
            }
            var ext = Obj(me, "ext");
            if (Str(ext, type) != null && Str(ext, type) != id && !force) return Error("DETAILS", "ACCOUNT_ALREADY_LINKED");
            if (owner != null && owner != UserId) Obj((JsonObject)players[owner], "ext").Remove(type);
            ext[type] = id;
            if (type == "email") ext["emailPassword"] = Hash(Str(r, "credential"));
            return Ok(new JsonObject { ["userId"] = UserId, ["displayName"] = Str(me, "displayName"), ["externalId"] = id });
        }

        static JsonObject UpdateFriends(JsonObject r, JsonObject me)
        {
            var type = Str(r, "type");
            if (string.IsNullOrEmpty(type)) return Error("DETAILS", "INVALID", "ERROR", "no type");
            var friends = Obj(me, "friends");
            var now = Strings(friends[type]);
            var sent = Strings(r["friendsList"]);
            switch (Str(r, "operation"))
            {
                case "UPDATE": now = sent; break;
                case "ADD": now = now.Union(sent).ToList(); break;
                case "DELETE": now = now.Except(sent).ToList(); break;
                default: return Error("DETAILS", "INVALID", "ERROR", "unknown operation " + Str(r, "operation"));
            }
            friends[type] = new JsonArray(now.Select(x => (JsonNode)x).ToArray());
            return Ok();
        }

        static JsonObject AcceptInvitation(JsonObject s, JsonObject r, JsonObject me)
        {
            var token = Str(r, "token");
            var invitation = Find(s, "invitations", token);
            if (invitation == null || Str(invitation, "tag") != Str(r, "tag")) return Error("DETAILS", "INVALID_INVITATION");
            var inviterId = Str(invitation, "inviterId");
            if (inviterId == UserId) return Error("DETAILS", "OWN_INVITATION");
            var accepted = Arr(invitation, "accepted");
            if (Strings(accepted).Contains(UserId)) return Error("DETAILS", "ALREADY_ACCEPTED");
            accepted.Add(UserId);
            var inviter = Obj(Obj(s, "players"), inviterId);
            foreach (var (a, b) in new[] { (me, inviterId), (inviter, UserId) })
                if (!Strings(Arr(a, "friendIds")).Contains(b)) Arr(a, "friendIds").Add(b);
            Queue(s, inviterId, Script("SOCIAL_InvitationStatusMessage", new JsonObject
            {
                ["action"] = "accepted", ["tag"] = Str(r, "tag"), ["token"] = token, ["count"] = r["count"]?.DeepClone(),
                ["inviteeId"] = UserId, ["inviteeName"] = Str(me, "displayName")
            }));
            return Ok(new JsonObject
            {
                ["invitorId"] = inviterId, ["invitorName"] = Str(inviter, "displayName"),
                ["inviteeId"] = UserId, ["inviteeName"] = Str(me, "displayName")
            });
        }

        // ------------------------------------------------------------ data blocks with versions

        static JsonObject SaveData(JsonObject s, JsonObject r, string key)
        {
            var block = Obj(Obj(s, "data"), UserId);
            var stored = Str(block, "version");
            if (stored != null && (Str(r, "currentVersion") ?? "") != stored) return Error("DETAILS", "PREVIOUS_VERSION_NOT_MATCH");
            if (key == "DATA_SaveDataRequest")
            {
                // A block sent as an empty string is left as it is.
                foreach (var part in new[] { "publicData", "privateData" })
                    if (r[part] is JsonObject value) block[part] = value.DeepClone();
            }
            else
            {
                var path = Strings(r["privateDataPath"]?["path"]);
                var node = block["privateData"] as JsonObject;
                for (var i = 0; i < path.Count - 1 && node != null; i++) node = node[path[i]] as JsonObject;
                if (path.Count == 0 || path.Contains(null) || node == null) return Error("DETAILS", "INVALID_PATH");
                node[path[path.Count - 1]] = r["privateDataValue"]?["value"]?.DeepClone();
            }
            var version = string.IsNullOrEmpty(Str(r, "newVersion")) ? Guid.NewGuid().ToString("N") : Str(r, "newVersion");
            block["version"] = version;
            return Ok(new JsonObject { ["currentVersion"] = version });
        }

        static JsonObject LoadData(JsonObject s, JsonObject r)
        {
            var answer = new JsonObject();
            if (Find(s, "data", UserId) is JsonObject block)
            {
                answer["currentVersion"] = Str(block, "version");
                if (Num(r["loadPublicData"]) == 1 && block["publicData"] != null) answer["publicData"] = block["publicData"].DeepClone();
                if (Num(r["loadPrivateData"]) == 1 && block["privateData"] != null) answer["privateData"] = block["privateData"].DeepClone();
            }
            return Ok(answer);
        }

        // ------------------------------------------------------------ challenges and matchups

        static JsonObject QueryChallenges(JsonObject s, JsonObject query)
        {
            var sort = (query["$sort"] as JsonObject)?.Select(p => (field: p.Key,
                descending: Num(p.Value) < 0 || p.Value?.GetValueKind() == JsonValueKind.False)).ToList();
            var hits = Obj(s, "challenges").Where(p => p.Value?["CHALLENGE"] is JsonObject c && Matches(c, query))
                .OrderBy(p => p.Value["CHALLENGE"], Comparer<JsonNode>.Create((a, b) =>
                {
                    foreach (var (field, descending) in sort ?? new List<(string, bool)>())
                    {
                        var c = Compare(Field(a, field), Field(b, field)) ?? 0;
                        if (c != 0) return descending ? -c : c;
                    }
                    return 0;
                }));
            var answer = new JsonObject();
            foreach (var hit in hits) answer[hit.Key] = new JsonObject { ["CHALLENGE"] = hit.Value["CHALLENGE"].DeepClone() };
            return Ok(answer);
        }

        static bool Matches(JsonNode doc, JsonObject query)
        {
            foreach (var (key, cond) in query)
            {
                if (key == "$sort") continue;
                if (key == "$and" || key == "$or")
                {
                    var parts = Items(cond).ToList();
                    if (key == "$and" ? !parts.All(q => Matches(doc, q)) : !parts.Any(q => Matches(doc, q))) return false;
                    continue;
                }
                var value = Field(doc, key);
                var ops = cond is JsonObject o && o.Count > 0 && o.All(p => p.Key.StartsWith("$"))
                    ? o.Select(p => (p.Key, p.Value)) : new[] { ("$eq", cond) };
                foreach (var (op, operand) in ops)
                {
                    var c = Compare(value, operand);
                    var ok = op == "$ne" ? c != 0 : c != null && (op == "$gt" ? c > 0 : op == "$gte" ? c >= 0 :
                        op == "$lt" ? c < 0 : op == "$lte" ? c <= 0 : op == "$eq" && c == 0);
                    if (!ok) return false;
                }
            }
            return true;
        }

        static JsonObject UpdateChallenge(JsonObject s, JsonObject r, JsonObject me)
        {
            if (Str(me, "userName") == null) return Error("DETAILS", "NOT_ADMIN", "ERROR", "only an account with a user name may change challenges");
            var path = Str(r, "PATH") ?? "";
            var value = r["VAL"];
            var all = Obj(s, "challenges");
            if (path == "CHALLENGE")
            {
                var id = Str(value, "Id");
                if (string.IsNullOrEmpty(id)) return Error("ERROR", "the challenge has no Id");
                Obj(all, id)["CHALLENGE"] = value.DeepClone();
                return Ok();
            }
            var steps = path.Split('.');
            if (steps.Length < 2) return Error("ERROR", "bad PATH " + path);
            if (!(all[steps[0]] is JsonObject node)) return NotFound("challenge " + steps[0]);
            for (var i = 1; i < steps.Length - 1; i++) node = Obj(node, steps[i]);
            var leaf = steps[steps.Length - 1];
            // {"IsDeleted":true} sent to a path ending in IsDeleted stores the plain value.
            node[leaf] = (value is JsonObject o && o.Count == 1 && o.ContainsKey(leaf) ? o[leaf] : value)?.DeepClone();
            return Ok();
        }

        static JsonObject Join(JsonObject s, JsonObject r)
        {
            var challengeId = Str(r, "CHALLENGE_ID");
            var challenge = Find(s, "challenges", challengeId)?["CHALLENGE"];
            if (challenge == null) return NotFound("challenge " + challengeId);
            var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            if (IsTrue(Field(challenge, "IsDeleted")) || !(Num(Field(challenge, "StartDate")) <= now && now < Num(Field(challenge, "EndDate"))))
                return Error("ERROR", "the challenge is not live");
            var matchups = Obj(s, "matchups");
            JsonObject participants;
            try { participants = JsonNode.Parse(Str(r, "PARTICIPANTS") ?? "") as JsonObject; }
            catch (JsonException) { participants = null; }
            var opponents = Items(participants?["ChallengeParticipants"]).Where(p => Str(p, "UserId") != UserId).ToList();
            if (opponents.Count == 0) return Error("ERROR", "PARTICIPANTS holds no opponent");
            var games = new JsonArray();
            foreach (var opponent in opponents)
                games.Add(new JsonObject
                {
                    ["Id"] = Guid.NewGuid().ToString("N"), ["Index"] = games.Count, ["HomeParticipantId"] = UserId,
                    ["AwayParticipantId"] = Str(opponent, "UserId"), ["AwayParticipantDisplayName"] = Str(opponent, "DisplayName"),
                    ["WinnerParticipantId"] = "", ["ShotsOnNet"] = new JsonArray()
                });
            var id = Guid.NewGuid().ToString("N");
            matchups[id] = new JsonObject
            {
                ["Id"] = id, ["ChallengeId"] = challengeId, ["OwnerId"] = UserId, ["Games"] = games, ["Participants"] = participants.DeepClone()
            };
            return Ok(new JsonObject { ["Matchup"] = matchups[id].DeepClone() });
        }

        static JsonObject UpdateGame(JsonObject s, JsonObject r)
        {
            var matchup = Find(s, "matchups", Str(r, "MATCHUP_ID"));
            if (matchup == null) return NotFound("matchup " + Str(r, "MATCHUP_ID"));
            if (Str(matchup, "OwnerId") != UserId) return Error("ERROR", "the matchup belongs to another player");
            var game = Items(matchup["Games"]).FirstOrDefault(g => Str(g, "Id") == Str(r, "GAME_ID"));
            if (game == null) return NotFound("game " + Str(r, "GAME_ID"));
            if (Num(r["GAME_INDEX"]) is double index)
            {
                game["Index"] = index;
                return Ok();
            }
            var winner = Str(r, "WINNER_ID");
            if (winner == null || winner != Str(game, "HomeParticipantId") && winner != Str(game, "AwayParticipantId"))
                return Error("ERROR", "the winner does not play in this game");
            if (!string.IsNullOrEmpty(Str(game, "WinnerParticipantId")) && Str(game, "WinnerParticipantId") != winner)
                return Error("ERROR", "the game already has another winner");
            game["WinnerParticipantId"] = winner;
            game["ShotsOnNet"] = r["SHOTS"]?.DeepClone() ?? new JsonArray();
            return Ok();
        }

        // ------------------------------------------------------------ leaderboards

        /// <summary>Event key, board short code (a partition appends the attribute's value), score attribute, partition attribute.</summary>
        static readonly string[][] Boards =
        {
            new[] { "PLAYER_TrophyLbEvent", "PLAYER_TROPHY_LB", "count" },
            new[] { "PLAYER_TrophyLbEvent", "PLAYER_REGIONAL_TROPHY_LB.region.", "count", "region" },
            new[] { "PLAYER_StrengthMetricLbEvent", "PLAYER_STRENGTH_METRIC_LB", "STRENGTH_METRIC" },
            new[] { "PLAYER_TeamStrengthLbEvent", "PLAYER_TEAM_STRENGTH_LB", "teamStrength" },
        };

        static string ScoreKey(string code) => Boards.FirstOrDefault(b => b.Length > 3 ? code.StartsWith(b[1]) : code == b[1])?[2];

        /// <summary>A player's latest submission replaces the earlier one.</summary>
        static JsonObject Submit(JsonObject s, JsonObject r, string key)
        {
            foreach (var board in Boards.Where(b => b[0] == key))
            {
                var score = Num(r[board[2]]);
                if (score == null) return Error("DETAILS", "INVALID", "ERROR", board[2] + " must be a number");
                var code = board[1] + (board.Length > 3 ? Str(r, board[3]) : "");
                var before = Ranked(s, code).FindIndex(row => Str(row, "userId") == UserId);
                var entries = Arr(Obj(s, "leaderboards"), code);
                foreach (var old in Items(entries).Where(e => Str(e, "userId") == UserId).ToList()) entries.Remove(old);
                var entry = Entry(r, false);
                entries.Add(entry);
                var after = Ranked(s, code);
                var rank = after.FindIndex(row => Str(row, "userId") == UserId);
                if (before >= 0 && rank >= before) continue;
                var social = Social(s);
                var socialRows = after.Where(row => social.Contains(Str(row, "userId"))).ToList();
                Queue(s, UserId, new JsonObject
                {
                    ["@class"] = "NewHighScoreMessage", ["leaderboardShortCode"] = code, ["leaderboardName"] = code,
                    ["summary"] = "rank " + (rank + 1) + " of " + after.Count + " with " + score,
                    ["rankDetails"] = new JsonObject
                    {
                        ["globalCount"] = after.Count, ["globalTo"] = rank + 1, ["socialCount"] = socialRows.Count,
                        ["socialTo"] = socialRows.FindIndex(row => Str(row, "userId") == UserId) + 1
                    }
                });
                var passedUntil = before < 0 ? after.Count - 1 : before;
                for (var i = rank + 1; i <= passedUntil; i++)
                    Queue(s, Str(after[i], "userId"), new JsonObject
                    {
                        ["@class"] = "GlobalRankChangedMessage", ["leaderboardShortCode"] = code, ["leaderboardName"] = code,
                        ["summary"] = (Str(Obj(s, "players")[UserId], "displayName") ?? UserId) + " passed you, you are now rank " + (i + 1)
                    });
            }
            return Ok();
        }

        /// <summary>Rows ranked by score, highest first, earlier submission first on a tie.</summary>
        static List<JsonObject> Ranked(JsonObject s, string code)
        {
            var scoreKey = ScoreKey(code);
            var players = Obj(s, "players");
            var rows = Items(Obj(s, "leaderboards")[code])
                .OrderByDescending(e => Num(e[scoreKey]) ?? double.MinValue).ThenBy(e => Num(e["when"]) ?? 0)
                .Select(e => (JsonObject)e.DeepClone()).ToList();
            for (var i = 0; i < rows.Count; i++)
            {
                rows[i]["userName"] = Str(players[Str(rows[i], "userId")], "displayName");
                rows[i]["rank"] = i + 1;
            }
            return rows;
        }

        static JsonObject Leaderboard(JsonObject s, JsonObject r, string cls)
        {
            var code = Str(r, "leaderboardShortCode") ?? "";
            if (ScoreKey(code) == null) return Error("leaderboardShortCode", "INVALID");
            var rows = Ranked(s, code);
            var count = (int)(Num(r["entryCount"]) ?? rows.Count);
            IEnumerable<JsonObject> data;
            if (cls == ".AroundMeLeaderboardRequest")
            {
                var mine = rows.FindIndex(row => Str(row, "userId") == UserId);
                data = mine < 0 ? new List<JsonObject>() : rows.Skip(Math.Max(0, Math.Min(mine - count / 2, rows.Count - count))).Take(count);
            }
            else
            {
                if (cls == ".SocialLeaderboardDataRequest")
                {
                    var social = Social(s);
                    rows = rows.Where(row => social.Contains(Str(row, "userId"))).ToList();
                }
                data = rows.Skip((int)(Num(r["offset"]) ?? 0)).Take(count);
            }
            var answer = new JsonObject { ["leaderboardShortCode"] = code, ["data"] = new JsonArray(data.Select(x => x.DeepClone()).ToArray()) };
            if (Num(r["includeLast"]) is double last)
                answer["last"] = new JsonArray(rows.Skip(Math.Max(0, rows.Count - (int)last)).Select(x => x.DeepClone()).ToArray());
            return answer;
        }

        /// <summary>The player, the players met through invitations and those whose linked account is in a friends list.</summary>
        static HashSet<string> Social(JsonObject s)
        {
            var players = Obj(s, "players");
            var me = Obj(players, UserId);
            var social = new HashSet<string>(Strings(me["friendIds"])) { UserId };
            var links = new Dictionary<string, string> { ["FB"] = "fbId", ["GC"] = "gcId", ["GP"] = "gpId", ["EMAIL"] = "email" };
            foreach (var list in (me["friends"] as JsonObject) ?? new JsonObject())
                if (links.TryGetValue(list.Key, out var link))
                {
                    var ids = Strings(list.Value);
                    foreach (var p in players.Where(p => ids.Contains(Str(p.Value?["ext"], link)))) social.Add(p.Key);
                }
            return social;
        }

        // ------------------------------------------------------------ messages

        static JsonObject Script(string extCode, JsonObject data) =>
            new JsonObject { ["@class"] = "ScriptMessage", ["extCode"] = extCode, ["data"] = data };

        /// <summary>Keeps a player's latest 100 waiting messages.</summary>
        static void Queue(JsonObject s, string userId, JsonObject message)
        {
            var waiting = Arr(Obj(s, "messages"), userId);
            waiting.Add(message);
            while (waiting.Count > 100) waiting.RemoveAt(0);
        }

        /// <summary>Hands the signed-in player's waiting messages to be raised after the callback.</summary>
        static void Deliver(JsonObject s, List<Action> raise)
        {
            var waiting = Obj(s, "messages");
            foreach (var m in Items(waiting[UserId]))
            {
                var data = (GSData)GSJson.FromNode(m);
                var cls = Str(m, "@class");
                raise.Add(() =>
                {
                    if (cls == "ScriptMessage") ScriptMessage.Raise(data);
                    else if (cls == "NewHighScoreMessage") NewHighScoreMessage.Raise(data);
                    else if (cls == "GlobalRankChangedMessage") GlobalRankChangedMessage.Raise(data);
                });
            }
            waiting.Remove(UserId);
        }

        // ------------------------------------------------------------ helpers

        static JsonObject Ok(JsonObject scriptData = null) => new JsonObject { ["scriptData"] = scriptData ?? new JsonObject() };

        static JsonObject Error(params string[] pairs)
        {
            var error = new JsonObject();
            for (var i = 0; i + 1 < pairs.Length; i += 2) error[pairs[i]] = pairs[i + 1];
            return new JsonObject { ["error"] = error };
        }

        static JsonObject NotFound(string what) =>
            new JsonObject { ["error"] = new JsonObject { ["CODE"] = 404.0, ["ERROR"] = what + " not found" } };

        /// <summary>A copy of the request's attributes with the sender and the time.</summary>
        static JsonObject Entry(JsonObject r, bool keepEventKey)
        {
            var entry = (JsonObject)r.DeepClone();
            entry.Remove("@class");
            if (!keepEventKey) entry.Remove("eventKey");
            entry["userId"] = UserId;
            entry["when"] = Now();
            return entry;
        }

        static JsonObject Find(JsonObject s, string collection, string id) => id == null ? null : Obj(s, collection)[id] as JsonObject;

        static JsonObject Obj(JsonObject parent, string key)
        {
            if (parent[key] is JsonObject o) return o;
            var made = new JsonObject();
            parent[key] = made;
            return made;
        }

        static JsonArray Arr(JsonObject parent, string key)
        {
            if (parent[key] is JsonArray a) return a;
            var made = new JsonArray();
            parent[key] = made;
            return made;
        }

        static IEnumerable<JsonObject> Items(JsonNode array) => (array as JsonArray)?.OfType<JsonObject>() ?? Enumerable.Empty<JsonObject>();

        static List<string> Strings(JsonNode array) =>
            (array as JsonArray)?.Select(x => x?.GetValueKind() == JsonValueKind.String ? x.GetValue<string>() : null).ToList() ?? new List<string>();

        static string Str(JsonNode parent, string key) =>
            parent is JsonObject o && o[key] is JsonValue v && v.GetValueKind() == JsonValueKind.String ? v.GetValue<string>() : null;

        static double? Num(JsonNode node) =>
            node is JsonValue v && v.GetValueKind() == JsonValueKind.Number ? double.Parse(v.ToJsonString(), CultureInfo.InvariantCulture) : (double?)null;

        static bool IsTrue(JsonNode node) => node is JsonValue v && v.GetValueKind() == JsonValueKind.True;

        /// <summary>A field by dotted path, names matched without regard to case.</summary>
        static JsonNode Field(JsonNode doc, string path)
        {
            foreach (var step in path.Split('.'))
                doc = (doc as JsonObject)?.FirstOrDefault(p => string.Equals(p.Key, step, StringComparison.OrdinalIgnoreCase)).Value;
            return doc;
        }

        /// <summary>Numbers, strings or bools of one kind; null when they cannot be compared.</summary>
        static int? Compare(JsonNode a, JsonNode b)
        {
            if (Num(a) is double x && Num(b) is double y) return x.CompareTo(y);
            if (a is JsonValue va && b is JsonValue vb && va.GetValueKind() == vb.GetValueKind())
                return va.GetValueKind() == JsonValueKind.String ? string.CompareOrdinal(va.GetValue<string>(), vb.GetValue<string>()) : 0;
            if (a is JsonValue ba && b is JsonValue bb && (IsTrue(ba) || ba.GetValueKind() == JsonValueKind.False) &&
                (IsTrue(bb) || bb.GetValueKind() == JsonValueKind.False))
                return IsTrue(ba).CompareTo(IsTrue(bb));
            return null;
        }

        static double Now() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

        static string Hash(string text) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(text ?? "")));
    }
}
