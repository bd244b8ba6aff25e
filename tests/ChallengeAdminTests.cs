// The challenge admin tool run through its own scene code by typed commands, and the server's challenge events
// that it sends (CHALLENGES_Update by whole block and by dotted field, CHALLENGES_Query's filter and sort).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GameSparks;
using GameSparks.Api.Requests;
using GameSparks.Core;
using MiniJSON;
using UnityEngine;
using Xunit;
using static Challenges.Query;

/// <summary>
/// Each test starts the admin tool on its own fresh server, registers or signs in through the login
/// canvas, then reads the printed screen or sends the CHALLENGES events directly.
/// </summary>
public class ChallengeAdminTests
{
    /// <summary>
    /// Read once for the class, so every date a test builds and every expected StartDate, such as
    /// Now + 100, share one moment.
    /// </summary>
    static readonly long Now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();

    /// <summary>The admin tool started on a fresh server.</summary>
    static GameRun Admin()
    {
        var play = new GameRun();
        Rerun(play);
        return play;
    }

    /// <summary>A new run of the tool on the same server: the process has no sign-in yet.</summary>
    static void Rerun(GameRun play)
    {
        // Restart keeps the server folder but resets the server state, PlayerPrefs and the engine,
        // so stored accounts and challenges remain while the sign-in has to be done again.
        play.Restart("ChallengeAdmin");
    }

    static Challenge Make(string name, long start, long end)
    {
        // A new Guid on each call, so each whole-block save adds a challenge; its three games
        // bound a bonus reward's win release.
        return new Challenge
        {
            Id = Guid.NewGuid().ToString(), DisplayName = name, Region = "global", StartDate = start, EndDate = end,
            GameMode = new GameMode { NumberOfGames = 3 }
        };
    }

    /// <summary>CHALLENGES_Update as ChallengeNetworkManager.SaveDataBlock sends it; the error text or null.</summary>
    static string Update(string path, string json)
    {
        // Read right after Send, so the callback has to have run by then; if it has not, this
        // non-null text makes Assert.Null fail.
        string error = "no answer";
        new LogEventRequest().SetEventKey("CHALLENGES_Update").SetEventAttribute("PATH", path)
            .SetEventAttribute("VAL", new GSRequestData(json))
            .Send(r => error = r.HasErrors ? r.Errors.JSON : null);
        return error;
    }

    /// <summary>CHALLENGES_Query as ChallengeNetworkManager.QueryData sends it: the challenges found, in the answer's order.</summary>
    static List<IDictionary<string, object>> Query(IQueryConditionBuilder query)
    {
        var found = new List<IDictionary<string, object>>();
        new LogEventRequest().SetEventKey("CHALLENGES_Query").SetEventAttribute("QUERY", new GSRequestData(query.ToJson()))
            .Send(r =>
            {
                Assert.False(r.HasErrors);
                // The answer's script data maps keys to hits that each wrap a challenge under
                // CHALLENGE; found follows the order in which the deserialised map yields them,
                // which the sort checks rely on.
                foreach (var hit in ((IDictionary<string, object>)Json.Deserialize(r.ScriptData.JSON)).Values)
                    found.Add((IDictionary<string, object>)((IDictionary<string, object>)hit)["CHALLENGE"]);
            });
        return found;
    }

    static string[] Names(IEnumerable<IDictionary<string, object>> challenges)
    {
        return challenges.Select(c => (string)c["DisplayName"]).ToArray();
    }

    [Fact]
    public void SignIn_RegistersTheHeldAccount_RefusesUnknownOrWrongPassword_EntersTheList()
    {
        using (var play = Admin())
        {
            // Nothing is registered on a fresh server, so signing in with the form's starting
            // values is refused.
            play.Do("tap SignIn");
            Assert.Contains("Login/Error: \"UNRECOGNISED\"", play.Show());
            // Register with those same values creates the account and replaces the login canvas
            // with the list.
            play.Do("tap Register");
            var screen = play.Show();
            Assert.Contains("List/Create: [button]", screen);
            Assert.DoesNotContain("Canvas/Login", screen);

            // A new process on the same server: the account now exists, so registering it again is
            // TAKEN and a wrong password is refused.
            Rerun(play);
            play.Do("tap Register");
            Assert.Contains("Login/Error: \"TAKEN\"", play.Show());
            play.Do("type Password wrong", "tap SignIn");
            Assert.Contains("Login/Error: \"UNRECOGNISED\"", play.Show());
            play.Do("type Password <PASSWORD>", "tap SignIn");
            Assert.Contains("List/Create: [button]", play.Show());

            // A typed name and password register a new account.
            Rerun(play);
            play.Do("type User alice", "type Password secret", "tap Register");
            Assert.Contains("List/Create: [button]", play.Show());
        }
    }

    [Fact]
    public void List_ShowsACellPerChallenge_LatestStartFirst_ATapOpensTheDetail()
    {
        using (var play = Admin())
        {
            play.Do("tap Register");
            // Saved before the rerun, so the list loaded at the next sign-in already holds both.
            Assert.Null(Update("CHALLENGE", JsonUtility.ToJson(Make("Early", Now + 1000, Now + 2000))));
            Assert.Null(Update("CHALLENGE", JsonUtility.ToJson(Make("Late", Now + 5000, Now + 6000))));

            Rerun(play);
            play.Do("tap SignIn");
            var screen = play.Show();
            // Cells are numbered in list order: Late, starting at Now + 5000, comes before Early
            // at Now + 1000, and Early is not live because its start is still ahead.
            Assert.Contains("Cells/Cell(Clone)#1/Title: \"Late\"", screen);
            Assert.Contains("Cells/Cell(Clone)#2/Title: \"Early\"", screen);
            Assert.Contains("Cell(Clone)#2/Live: \"Is Live: False\"", screen);
            play.Do("tap Cell(Clone)#2");
            Assert.Contains("Detail/Title: \"Early\"", play.Show());
        }
    }

    /// <summary>
    /// Typed input for the wizard's four pages (Create, Difficulty, Rewards, Entrance), each ended
    /// by its Next or Submit tap; the Region typed here is one the tool refuses.
    /// </summary>
    static readonly string[] Wizard =
    {
        "type Create/Name Winter Cup", "type Create/Description WINTER_DESC", "type Create/Region mars",
        "type StartYear 2031", "type StartMonth 1", "type StartDay 5", "type StartHour 10", "type StartMin 30",
        "type EndYear 2031", "type EndMonth 1", "type EndDay 12", "type EndHour 10", "type EndMin 30",
        "type Create/Type Classic", "type Games 5", "type MaxLosses 2", "type Rounds 3", "type RoundTime 60", "type MinPlayers 4",
        "tap Create/Next",
        "type MinAttackCoolDown 2", "type MaxAttackCoolDown 5", "type MinAttackScale 0.8", "type MaxAttackScale 1.2",
        "type MinDefenseScale 0.9", "type MaxDefenseScale 1.1", "type MinCpuBoardAttackCoolDown 3", "type MaxCpuBoardAttackCoolDown 6",
        "type MinHealthScale 1", "type MaxHealthScale 1.5", "type RandomCoolDownDelta 1", "type LevelCap 10",
        "tap Difficulty/Next",
        "type BaseLockerLeagueId 1", "type BaseLockerId 2", "type MinCoins 100", "type MaxCoins 500", "type MinCards 2",
        "type MaxCards 6", "type MinDiamonds 0", "type MaxDiamonds 10", "type CardRarities 0.6, 0.3, 0.1",
        "type LegendaryWinRatio 0.8", "type MinCardTypes 1", "type MaxCardTypes 3",
        "tap Rewards/Next",
        "type EntranceCost 0, 50", "type MinXp 0", "type MaxXp 0", "type MinLevel 0", "type MaxLevel 0",
        "tap Entrance/Submit",
    };

    [Fact]
    public void CreateAndEdit_TheWizardSavesTheChallenge_ListAndDetailReloadFromTheServer()
    {
        using (var play = Admin())
        {
            play.Do("tap Register", "tap Create");
            play.Do(Wizard);
            var screen = play.Show();
            // The region mars keeps the wizard on its Create page with the field as typed, and no
            // challenge reaches the list.
            Assert.Contains("Create/Region: [field \"mars\"]", screen);
            Assert.DoesNotContain("Cell(Clone)", screen);

            // Only the region is retyped; the other pages keep their fields, and the wait lets the
            // save's answer come back and the list reload.
            play.Do("type Create/Region Global", "tap Create/Next", "tap Difficulty/Next", "tap Rewards/Next", "tap Entrance/Submit", "wait 1.5");
            screen = play.Show();
            Assert.DoesNotContain("Canvas/Create", screen);
            Assert.Contains("Cells/Cell(Clone)/Title: \"Winter Cup\"", screen);
            Assert.Contains("Cell(Clone)/Region: \"global\"", screen);
            // Start and end print as month/day/year with seconds: 2031-1-5 10:30 shows as
            // 01/05/2031 10:30:00, and the typed Global is stored as global.
            Assert.Contains("\"01/05/2031 10:30:00 - 01/12/2031 10:30:00\"", screen);

            // A later run edits it: the form shows what the server holds, and the bonus reward stays.
            Rerun(play);
            play.Do("tap SignIn", "tap Cell(Clone)", "tap Detail/AddReward", "type AddReward/Game 2", "type AddReward/Type 3",
                "type AddReward/Amount 100", "tap AddReward/Add", "wait 1.5", "tap Edit");
            screen = play.Show();
            // This process typed none of these fields, so the edit form was filled from the server
            // copy.
            Assert.Contains("Create/Description: [field \"WINTER_DESC\"]", screen);
            Assert.Contains("Create/StartMin: [field \"30\"]", screen);
            play.Do("type Create/Name Winter Cup II", "type Games 6");
            // SkipWhile keeps the wizard from tap Create/Next on, so the Create page's fields
            // typed just above, the new name and six games, are not overwritten.
            play.Do(Wizard.SkipWhile(c => c != "tap Create/Next").Append("wait 1.5").ToArray());
            screen = play.Show();
            Assert.Contains("Cells/Cell(Clone)/Title: \"Winter Cup II\"", screen);
            Assert.Contains("Detail/Title: \"Winter Cup II\"", screen);
            Assert.Contains("Detail/Mode: \"Classic: 6 games, 2 losses permitted", screen);
            Assert.Contains("Reward(Clone)/Text: \"Reward 0 Release at game win: 2\\n\"", screen);
            // Single shows the edit saved over the same Id, adding no second challenge, and the
            // reward added before Edit survived it.
            var saved = Query(Where("STARTDATE").GreaterThan(0)).Single();
            Assert.Equal("WINTER_DESC", saved["Description"]);
        }
    }

    [Fact]
    public void Detail_AddsAndRemovesABonusReward_DeletesAfterThePrompt_RefusesEditsWhileLiveOrDeleted()
    {
        using (var play = Admin())
        {
            play.Do("tap Register");
            Update("CHALLENGE", JsonUtility.ToJson(Make("Coming", Now + 5000, Now + 9000)));
            Update("CHALLENGE", JsonUtility.ToJson(Make("Running", Now - 5000, Now + 9000)));
            Rerun(play);
            var log = new StringWriter();
            // Set after the rerun, since Restart points Debug.Output at TextWriter.Null.
            Debug.Output = log;
            // Cell #2 is Running, whose start is past; for a live challenge Edit and AddReward
            // open nothing and only log the refusal.
            play.Do("tap SignIn", "tap Cell(Clone)#2", "tap Edit", "tap Detail/AddReward");
            var screen = play.Show();
            Assert.Contains("Detail/Live: \"Is Live: True\"", screen);
            Assert.DoesNotContain("Canvas/Create", screen);
            Assert.DoesNotContain("Canvas/AddReward", screen);
            Assert.Contains("already live, or is deleted", log.ToString());

            // Cell #1 is Coming; game 9 exceeds its three games, so the reward is refused and the
            // canvas stays open with its other fields.
            play.Do("tap Cell(Clone)#1", "tap Detail/AddReward", "type AddReward/Game 9", "type AddReward/Type 3",
                "type AddReward/Amount 250", "tap AddReward/Add");
            Assert.Contains("win release mustn't be greater", log.ToString());
            play.Do("type AddReward/Game 2", "tap AddReward/Add", "wait 1.5");
            screen = play.Show();
            Assert.Contains("Rewards/Reward(Clone)/Text: \"Reward 0 Release at game win: 2\\n\"", screen);
            // STARTDATE above Now matches only Coming, and its GameMode now holds one reward.
            Assert.Single((List<object>)((IDictionary<string, object>)Query(Where("STARTDATE").GreaterThan(Now))[0]["GameMode"])["Rewards"]);

            play.Do("tap Reward(Clone)/Remove");
            Assert.Contains("Prompt/Text: \"are you sure you want to delete reward released at game 2\"", play.Show());
            play.Do("tap Prompt/Yes", "wait 1.5");
            Assert.DoesNotContain("Reward(Clone)", play.Show());

            // Deleting only flags the challenge: the query still returns it with IsDeleted true,
            // and a deleted challenge refuses AddReward as a live one does.
            play.Do("tap Detail/Delete", "tap Prompt/Yes", "wait 1.5");
            screen = play.Show();
            Assert.Contains("Detail/Deleted: \"Is Deleted: True\"", screen);
            Assert.Equal(true, Query(Where("STARTDATE").GreaterThan(Now))[0]["IsDeleted"]);
            play.Do("tap Detail/AddReward");
            Assert.DoesNotContain("Canvas/AddReward", play.Show());
        }
    }

    [Fact]
    public void Update_SavesAWholeBlock_OrOneDottedField()
    {
        using (var play = Admin())
        {
            play.Do("tap Register");
            var challenge = Make("Block", Now + 100, Now + 200);
            Assert.Null(Update("CHALLENGE", JsonUtility.ToJson(challenge)));
            challenge.DisplayName = "Block Edited";
            // Same Id again: the stored block is replaced, and the Single below shows no second
            // copy.
            Assert.Null(Update("CHALLENGE", JsonUtility.ToJson(challenge)));
            // A dotted path of Id, CHALLENGE and a field name sets that one field from the
            // same-named key of VAL, leaving the rest, such as StartDate, as the block saved it.
            Assert.Null(Update(challenge.Id + ".CHALLENGE.IsDeleted", "{\"IsDeleted\":true}"));
            Assert.Null(Update(challenge.Id + ".CHALLENGE.Region", "{\"Region\":\"ios\"}"));

            var saved = Query(Where("STARTDATE").GreaterThan(0)).Single();
            Assert.Equal("Block Edited", saved["DisplayName"]);
            Assert.Equal(true, saved["IsDeleted"]);
            Assert.Equal("ios", saved["Region"]);
            Assert.Equal(Now + 100, saved["StartDate"]);

            // An unknown Id in a dotted path answers with a 404 error, and a block without Id is
            // refused.
            Assert.Contains("404", Update("no-such-id.CHALLENGE.IsDeleted", "{\"IsDeleted\":true}"));
            Assert.Contains("no Id", Update("CHALLENGE", "{\"DisplayName\":\"nameless\"}"));
        }
    }

    [Fact]
    public void Query_FiltersOnTheDates_AndSortsEitherWay()
    {
        using (var play = Admin())
        {
            play.Do("tap Register");
            // Past runs from Now - 9000 to Now - 5000, Future from Now + 5000 to Now + 9000 and
            // Live from Now - 1000 to Now + 1000, so only Live spans Now.
            Update("CHALLENGE", JsonUtility.ToJson(Make("Past", Now - 9000, Now - 5000)));
            Update("CHALLENGE", JsonUtility.ToJson(Make("Future", Now + 5000, Now + 9000)));
            Update("CHALLENGE", JsonUtility.ToJson(Make("Live", Now - 1000, Now + 1000)));

            Assert.Equal(new[] { "Live" }, Names(Query(Where("STARTDATE").LessThan(Now).And(Where("ENDDATE").GreaterThan(Now)))));
            // SortOn's flag picks the direction: false orders STARTDATE high to low, true orders
            // ENDDATE low to high.
            Assert.Equal(new[] { "Future", "Live", "Past" }, Names(Query(Where("STARTDATE").GreaterThan(0).SortOn("STARTDATE", false))));
            Assert.Equal(new[] { "Past", "Live", "Future" }, Names(Query(Where("STARTDATE").GreaterThan(0).SortOn("ENDDATE", true))));
            // ENDDATE above Now drops Past, and Live's earlier start puts it before Future.
            Assert.Equal(new[] { "Live", "Future" }, Names(Query(Where("ENDDATE").GreaterThan(Now).SortOn("STARTDATE", true))));
        }
    }
}
