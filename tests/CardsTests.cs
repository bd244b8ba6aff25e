/*
 * Drives the Cards screen, the card info popup and the team-name editor through typed commands on
 * a GameRun, and checks the text dump that Show returns. Each test reaches the home screen from
 * the Preloader and grants cards through the roster. It then taps and types, and asserts exact
 * dump lines or reads the saved user data. Bench parses bench card ids out of a dump, InLineup
 * reads the lineup by position, and OpenInfo opens the first lineup card's popup. Several tests
 * call Restart, so their asserts only hold for state the game itself saved.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test opens its own GameRun in a using block, so the run is disposed even when an assert
/// fails.
/// </summary>
public class CardsTests
{
    /// <summary>A first run to the home screen; the cards named are then owned, one copy each, through the
    /// roster's own method.</summary>
    static GameRun Home(params int[] owned)
    {
        // The run starts at the Preloader; the wait gives it time to reach the home screen before
        // the roster is changed.
        var run = new GameRun("Preloader");
        run.Do("wait 10");
        // Cards are granted only after the home screen is up, so the Cards screen opened later
        // sees them; Home() with no ids grants nothing.
        foreach (var idx in owned) Game.userInfo.AddPlayerToRoster(Game.playerDB.GetPlayerByIdx(idx));
        // Saved here so that a later Restart reloads the same roster.
        Game.userInfo.SaveRoster();
        return run;
    }

    /// <summary>The bench cards shown, in their order on the screen.</summary>
    static string[] Bench(string screen)
    {
        // Only a card's own node ends in ": [button]", so its child lines are skipped. Segment 4
        // must be the "Player ID n" node, which means the dump has exactly two segments above
        // Cards. For example "Player ID 15: [button]" is cut at ':' and loses its prefix, leaving
        // "15". The dump order is kept, which is the on-screen order.
        return screen.Split('\n').Where(l => l.Contains("Cards/Bench/Player ID") && l.EndsWith(": [button]"))
            .Select(l => l.Split('/')[4].Split(':')[0].Substring("Player ID ".Length)).ToArray();
    }

    /// <summary>
    /// Single throws unless exactly one lineup card has that position.
    /// </summary>
    static int InLineup(PlayerInfo.ePosType pos) { return Game.userInfo.lineup.Single(p => p._posType == pos)._idx; }

    [Fact]
    public void TheCardsScreenShowsTheLineupTheBenchAndTheTeamStats()
    {
        using (var play = Home(7, 9, 15))
        {
            // The wait lets the Cards screen build its grids before the dump is read.
            play.Do("tap CARDS", "wait 2");
            var screen = play.Show();
            Assert.Contains("Cards/FrontLineGrid/PlayerCard(Clone)#1/LastName: \"M. Belanger\"", screen);
            Assert.Contains("Cards/BackLineGrid/PlayerCard(Clone)#3/PosText: \"G\"", screen);
            Assert.Contains("Cards/CollectionCountText: \"9\"", screen);
            Assert.Contains("Cards/TeamStats/AttackValue: \"122\"", screen);
            // With the default sort, card 15 comes first on the bench.
            Assert.Equal("15", Bench(screen)[0]);
            Assert.Empty(Engine.Exceptions);
        }
    }

    /// <summary>
    /// Fifteen Next taps land back on All, so the filter cycle wraps and its length divides 15.
    /// Since four different labels appear, the cycle has five or fifteen states.
    /// </summary>
    [Theory]
    [InlineData("Next", 1, "Forwards", "7 15")]
    [InlineData("Next", 15, "All", "7 9 10 15")]
    [InlineData("Next", 8, "Defensive", "9")]
    [InlineData("Previous", 1, "Toughness", "9 15")]
    public void EachFilterTapMovesToTheNextStateAndShowsOnlyItsCards(string button, int taps, string label, string shown)
    {
        using (var play = Home(7, 9, 10, 15))
        {
            play.Do("tap CARDS", "wait 2");
            // The taps go in with no wait between them; only the final label and bench are
            // checked.
            for (int i = 0; i < taps; i++) play.Do("tap Filter/" + button);
            var screen = play.Show();
            Assert.Contains("Cards/Filter/Label: \"" + label + "\"", screen);
            // The ids are sorted numerically, so only the set of cards shown is compared, not
            // their order.
            Assert.Equal(shown, string.Join(" ", Bench(screen).OrderBy(int.Parse)));
        }
    }

    [Fact]
    public void TheSortOrdersByRarityOrByLevelAndBothChoicesAreRemembered()
    {
        using (var play = Home(7, 9, 15))
        {
            // Raising card 9's level before the screen opens lets the level sort put it first,
            // while the default sort still starts with 15.
            Game.userInfo.IncrementRosterPlayerLevel(9);
            play.Do("tap CARDS", "wait 2");
            Assert.Equal("15", Bench(play.Show())[0]);
            play.Do("tap Sort/Next");
            Assert.Equal("9", Bench(play.Show())[0]);
            // One Filter/Next selects Forwards; it is checked only after the restart, to prove it
            // was saved.
            play.Do("tap Filter/Next");
            play.Restart("Preloader");
            play.Do("wait 10", "tap CARDS", "wait 3");
            var screen = play.Show();
            Assert.Contains("Cards/Sort/Label: \"By level\"", screen);
            Assert.Contains("Cards/Filter/Label: \"Forwards\"", screen);
            // Forwards leaves cards 7 and 15, the same set the filter theory expects.
            Assert.Equal(new[] { "7", "15" }, Bench(screen).OrderBy(int.Parse));
        }
    }

    [Fact]
    public void UseOnABenchCardThenATapOnALineupCardSwapsThemAndSubmitsTheLineup()
    {
        using (var play = Home(7, 9))
        {
            // Tapping a bench card opens its menu, and Use starts the swap with that card held in
            // the swap panel.
            play.Do("tap CARDS", "wait 2", "tap Bench/Player ID 7", "tap Bench/Player ID 7/Menu/Use");
            var swapping = play.Show();
            Assert.Contains("Cards/SwapPanel/SwapCard/LastName: \"T. McKenna\"", swapping);
            // While the swap is open, the first back-line card is shown as an off button that
            // cannot be tapped.
            Assert.Contains("Cards/BackLineGrid/PlayerCard(Clone)#1: [button off]", swapping);
            // Tapping a front-line slot completes the swap; the wait lets the lineup be submitted.
            play.Do("tap FrontLineGrid/PlayerCard(Clone)#2", "wait 1");
            var screen = play.Show();
            Assert.Contains("Cards/FrontLineGrid/PlayerCard(Clone)#2/LastName: \"T. McKenna\"", screen);
            // Card 1, the one swapped out, goes back to the bench.
            Assert.Contains("1", Bench(screen));
            // The lineup is stored as JSON inside a JSON string, so the file holds \"lw_id\":7
            // with escaped quotes.
            Assert.Contains("\\\"lw_id\\\":7", File.ReadAllText(GameSparks.GSServer.StorePath));
            play.Restart("Preloader");
            play.Do("wait 10");
            // After a fresh run reloads the saved lineup, the LW slot holds card 7.
            Assert.Equal(7, InLineup(PlayerInfo.ePosType.LW));
        }
    }

    [Fact]
    public void CancelBacksOutOfASwap()
    {
        using (var play = Home(7))
        {
            // Cancel is tapped while the swap panel is open; the lineup must stay unchanged.
            play.Do("tap CARDS", "wait 2", "tap Bench/Player ID 7", "tap Bench/Player ID 7/Menu/Use", "tap SwapPanel/Cancel", "wait 1");
            var screen = play.Show();
            Assert.DoesNotContain("SwapPanel", screen);
            // Once the swap is cancelled, the back-line card that was off is a plain button again.
            Assert.Contains("Cards/BackLineGrid/PlayerCard(Clone)#1: [button]", screen);
            Assert.Equal(1, InLineup(PlayerInfo.ePosType.LW));
        }
    }

    [Fact]
    public void AutoSelectOffersTheSuggestedSwapAndATapOnTheMarkedCardMakesIt()
    {
        using (var play = Home(10))
        {
            // AutoSelect first asks for confirmation in a popup; the swap is offered only after
            // Confirm.
            play.Do("tap CARDS", "wait 2", "tap AutoSelect");
            Assert.Contains("PopupWindow(Clone)/Confirm", play.Show());
            play.Do("tap PopupWindow(Clone)/Confirm");
            var offer = play.Show();
            Assert.Contains("Cards/SwapPanel/SwapCard/LastName: \"M. Rautio\"", offer);
            Assert.Contains("Cards/FrontLineGrid/PlayerCard(Clone)#1: [button off]", offer);
            // The suggested card 10 goes into the G slot, replacing card 5, as the suggestion
            // theory predicts when only card 10 is owned.
            play.Do("tap BackLineGrid/PlayerCard(Clone)#3", "wait 1");
            Assert.Equal(10, InLineup(PlayerInfo.ePosType.G));
        }
    }

    [Theory]
    [InlineData(new int[0], null, null)]
    [InlineData(new[] { 7 }, 1, 7)]
    [InlineData(new[] { 10 }, 5, 10)]
    // The weakest slot that any bench card improves is filled first, even with a legendary forward on the bench.
    [InlineData(new[] { 7, 9, 15 }, 3, 9)]
    public void TheSuggestionReplacesTheWeakestImprovableSlotWithACardOfItsKind(int[] owned, int? swapOut, int? swapIn)
    {
        // The suggestion is read straight from the lineup manager with no screen opened; the run
        // only has to reach the home screen.
        using (Home(owned))
        {
            var suggestion = Game.lineupManager.GetLineupSwapSuggestion();
            Assert.Equal(swapOut, suggestion?.swapOut._idx);
            Assert.Equal(swapIn, suggestion?.swapIn._idx);
        }
    }

    /// <summary>Opens the info popup of the first lineup card, Belanger (common, a starter).</summary>
    static string OpenInfo(GameRun play)
    {
        // The trailing show makes Do return the dump once the popup is open.
        return play.Do("tap CARDS", "wait 2", "tap FrontLineGrid/PlayerCard(Clone)#1", "tap FrontLineGrid/PlayerCard(Clone)#1/Menu/Info", "show");
    }

    [Fact]
    public void InfoShowsFrontAndBackAndUpgradeSpendsWhatTheTableAsksForOneLevelAndXp()
    {
        using (var play = Home())
        {
            // The upgrade table of common cards, as the database's inspector would hold it: a cost per level.
            var commons = new UpgradeData();
            commons._info.Add(new UpgradeInfo { coins = 5, cards = 1, xp = 2 });
            commons._info.Add(new UpgradeInfo { coins = 20, cards = 2, xp = 4 });
            Game.playerDB._upgradeInfoByCardType = new List<UpgradeData> { commons };
            // 30 coins cover the first cost of 5 but not the second cost of 20.
            Game.userInfo.coins = 30;
            var info = OpenInfo(play);
            Assert.Contains("Main/Container/PlayerInfoPopup/Front/LastName: \"Belanger\"", info);
            Assert.Contains("Main/Container/PlayerInfoPopup/Front/Level: \"1\"", info);
            Assert.Contains("Main/Container/PlayerInfoPopup/Back/OffenceValue: \"20\"", info);
            Assert.Contains("Main/Container/PlayerInfoPopup/Upgrade/Label: \"Upgrade\"", info);
            Assert.Contains("Main/Container/PlayerInfoPopup/Upgrade/Cost: \"5\"", info);
            // Two taps yield a single upgrade: coins go from 30 − 5 to 25, the card count from 1
            // to 0, and xp to 2.
            play.Do("tap PlayerInfoPopup/Upgrade", "tap PlayerInfoPopup/Upgrade", "wait 3");
            Assert.Contains("Main/Container/PlayerInfoPopup/Back/Level: \"2\"", play.Show());
            // The popup shows the stored level plus one, so a stored _level of 1 reads as "2".
            Assert.Equal(1, Game.userInfo.GetRosterPlayerByIdx(0)._level);
            Assert.Equal(0, Game.userInfo.GetRosterCardCount(0));
            Assert.Equal(25, Game.userInfo.coins);
            Assert.Equal(2, Game.userInfo.xp);
            Assert.Empty(Engine.Exceptions);
        }
    }

    [Fact]
    public void InfoOnABenchCardAfterALineupCardOffersUseWhichStartsTheSwap()
    {
        using (var play = Home(7))
        {
            var lineupInfo = OpenInfo(play);
            // A lineup card's popup offers no Use; only a bench card's does.
            Assert.DoesNotContain("Main/Container/PlayerInfoPopup/Use", lineupInfo);
            play.Do("tap PlayerInfoPopup/Close", "tap Bench/Player ID 7", "tap Bench/Player ID 7/Menu/Info");
            Assert.Contains("Main/Container/PlayerInfoPopup/Use/Text: \"Use\"", play.Show());
            play.Do("tap PlayerInfoPopup/Use");
            Assert.Contains("Cards/SwapPanel/SwapCard/LastName: \"T. McKenna\"", play.Show());
            Assert.Empty(Engine.Exceptions);
        }
    }

    /// <summary>
    /// Rows: no gold at level 0; at level 5 in league 1 the cap is reached; the same card in league
    /// 2 upgrades to 6; with no cards there is no Upgrade control at all.
    /// </summary>
    [Theory]
    [InlineData(1, 0, 0, 1, "Not enough gold", "Not enough gold", 0)]
    [InlineData(1, 5, 10, 1, "Max level", "Max level", 5)]
    [InlineData(2, 5, 10, 1, "Upgrade", null, 6)]
    [InlineData(1, 0, 10, 0, null, null, 0)]
    public void UpgradeIsRefusedWithoutGoldOrCardsOrAtTheLeaguesLevelCap(int league, int level, int coins, int cards, string label, string popup, int levelAfter)
    {
        using (var play = Home())
        {
            // The unlocked league sets the level cap: level 5 is the limit in league 1 but not in
            // league 2.
            Game.userInfo.hiUnlockedMapIdx = league;
            // Card 0 is the first lineup card, whose popup OpenInfo opens.
            for (int i = 0; i < level; i++) Game.userInfo.IncrementRosterPlayerLevel(0);
            Game.userInfo.coins = coins;
            Game.userInfo.SetRosterCardCount(0, cards);
            var info = OpenInfo(play);
            // With no cards to spend, the popup has no Upgrade node, and the row ends here.
            if (label == null) { Assert.DoesNotContain("Main/Container/PlayerInfoPopup/Upgrade", info); return; }
            Assert.Contains("Main/Container/PlayerInfoPopup/Upgrade/Label: \"" + label + "\"", info);
            var after = play.Do("tap PlayerInfoPopup/Upgrade", "wait 1", "show");
            // The success row has no popup, so only the level is checked.
            if (popup != null) Assert.Contains("PopupWindow(Clone)/Title: \"" + popup + "\"", after);
            Assert.Equal(levelAfter, Game.userInfo.GetRosterPlayerByIdx(0)._level);
        }
    }

    [Fact]
    public void TheFirstStoryCreatesTheTeamAndANameWithABadWordIsRefused()
    {
        // A bare run with no Home, so the first story and the team creation still come up.
        using (var play = new GameRun("Preloader"))
        {
            // NextFrameButton moves the story on to the team editor.
            play.Do("wait 10", "tap NextFrameButton", "wait 1");
            Assert.Contains("TeamEdit(Clone)/Title: \"Create your team\"", play.Show());
            play.Do("type NameInput Puck Fuckers", "tap TeamEdit(Clone)/Confirm");
            Assert.Contains("PopupWindow(Clone)/Message: \"Please choose another team name.\"", play.Show());
            // A refused name does not count as a change.
            Assert.Equal(0, Game.userInfo.teamNameChangeCount);
            play.Do("tap PopupWindow(Clone)/Confirm", "type NameInput Ice Kings", "tap Logos/Logo2", "tap Colors/Color1", "tap TeamEdit(Clone)/Confirm", "wait 1");
            Assert.DoesNotContain("TeamEdit(Clone)/Title", play.Show());
            Assert.Contains("Home/NextGame/UserName: \"Ice Kings\"", play.Show());
            // The logo and colour are the indices that were tapped, and a successful creation
            // counts as one name change.
            Assert.Equal(("Ice Kings", 2, 1, 1), (Game.userInfo.userName, Game.userInfo.userLogoName, Game.userInfo.userColorName, Game.userInfo.teamNameChangeCount));
            Assert.Empty(Engine.Exceptions);
        }
    }

    [Fact]
    public void TheSettingsEditTheNameUntilTheChangeLimitThenTheNameIsLocked()
    {
        using (var play = new GameRun("Preloader"))
        {
            // Creating the team uses the first name change.
            play.Do("wait 10", "tap NextFrameButton", "wait 1", "type NameInput Ice Kings", "tap TeamEdit(Clone)/Confirm", "wait 1", "tap NextFrameButton");
            play.Do("tap NextGame/Settings", "wait 1", "tap Settings(Clone)/TeamName", "wait 1");
            var edit = play.Show();
            Assert.Contains("TeamEdit(Clone)/Title: \"Edit your team\"", edit);
            Assert.Contains("TeamEdit(Clone)/Warning: \"You can change your team name only once.\"", edit);
            // Confirming the unchanged name does not count; the rename that follows brings the
            // count from 1 to 2.
            play.Do("tap TeamEdit(Clone)/Confirm", "tap Settings(Clone)/TeamName", "type NameInput Ice Queens", "tap TeamEdit(Clone)/Confirm");
            Assert.Equal(("Ice Queens", 2), (Game.userInfo.userName, Game.userInfo.teamNameChangeCount));
            play.Do("tap Settings(Clone)/TeamName", "wait 1");
            // At the limit, the editor shows the locked warning.
            Assert.Contains("TeamEdit(Clone)/Warning: \"You can no longer change your team name.\"", play.Show());
            play.Do("type NameInput Green Geese", "tap TeamEdit(Clone)/Confirm");
            // A confirm at the limit changes neither the name nor the count.
            Assert.Equal(("Ice Queens", 2), (Game.userInfo.userName, Game.userInfo.teamNameChangeCount));
        }
    }
}
