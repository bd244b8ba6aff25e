// Lockers, the reward reveal, the store, purchases, ads and free rewards, played from the Preloader through the
// Main scene's own parts with typed taps. The clocks these jobs wait on are the wall clock (TimeManager) and the
// server's, so a wait that has run out is set as the saved deadline reached now.
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

public class StoreTests
{
    static GameRun Home()
    {
        var play = new GameRun("Preloader");
        play.Do("wait 10");
        return play;
    }

    /// <summary>Gems through the debug menu's own button.</summary>
    static void AddGems(GameRun play)
    {
        var menu = new GameObject("Debug").AddComponent<DebugMenu>();
        menu.Show();
        var button = play.Show().Split('\n').First(l => l.Contains("Add 10000 Gems"));
        play.Do("tap " + button.Substring(0, button.IndexOf(':')));
        Object.Destroy(menu.gameObject);
    }

    /// <summary>A locker of the given kind put in the first free slot, as a game won gives it; the home screen is
    /// started again to show it.</summary>
    static PendingChest Locker(GameRun play, int type)
    {
        Game.chestManager.AddPromiseChest(Game.rewardManager.GetRewardOfSpecifiedLockerId(0, type, Game.userInfo.GetPlayersOwned()));
        play.Restart("Preloader");
        play.Do("wait 10");
        return Game.chestManager.pendingChests.Last(c => c != null);
    }

    /// <summary>The unlocking locker has the given seconds left, on both clocks.</summary>
    static void TimeLeft(PendingChest chest, long seconds)
    {
        chest.unlockSysUpTime = TimeManager.GetSysUpTime() + seconds;
        chest.unlockServerTime = chest.unlockSysUpTime;
    }

    /// <summary>The saved waits under these names (ad, free locker, daily deals) have run out; the game starts again.</summary>
    static void Expire(GameRun play, params string[] timers)
    {
        foreach (var t in timers)
            foreach (var clock in new[] { "_SYS_TIMER", "_SERVER_TIMER" })
                PlayerPrefs.SetString(t + clock, TimeManager.GetSysUpTime().ToString());
        PlayerPrefs.Save();
        play.Restart("Preloader");
        play.Do("wait 10");
    }

    /// <summary>Cards held: one per roster player plus its duplicates.</summary>
    static int Cards() { return Game.playerDB._database.players.Sum(p => Game.userInfo.GetRosterCardCount(p._idx)); }

    /// <summary>The items the reveal shows, one a tap, until it closes (each shown once its flight has landed).</summary>
    static string[] Reveal(GameRun play)
    {
        var shown = new System.Collections.Generic.List<string>();
        for (int i = 0; i < 40 && Game.mainScreen._chestOpenScreen.gameObject.activeSelf; i++)
        {
            var card = play.Do("wait 2", "show").Split('\n').Where(l => l.Contains("RewardCard/TitleText") || l.Contains("RewardCard/AmountText"));
            shown.Add(string.Join(" ", card.Select(l => l.Substring(l.IndexOf('"')))));
            play.Do("tap ChestOpen/Tap");
        }
        Assert.False(Game.mainScreen._chestOpenScreen.gameObject.activeSelf);
        return shown.ToArray();
    }

    [Fact]
    public void ALockerUnlocksOneAtATimeCountsDownAndOpensWhenItsTimeIsUp()
    {
        using (var play = Home())
        {
            Locker(play, 0);
            Locker(play, 1);
            PendingChest first = Game.chestManager.pendingChests[0], second = Game.chestManager.pendingChests[1];
            Assert.Contains("Locker#1/StatusText: \"Locked\"", play.Show());

            play.Do("tap Locker#1/Open", "tap PopupWindow(Clone)/Confirm", "wait 2");
            Assert.True(first.hasStartedUnlocking);
            Assert.Contains("Locker#1/StatusText: \"00:1", play.Show());

            // Another locker cannot start while one unlocks: the open-now dialog says so instead.
            play.Do("tap Locker#2/Open");
            Assert.Contains("OpenWithGems/Message: \"" + LocalizationUtil.GetString("LOCKER_ALREADY_OPENING"), play.Show());
            Assert.False(second.hasStartedUnlocking);
            play.Do("tap OpenWithGems/Close");

            TimeLeft(first, 0);
            play.Do("wait 2");
            Assert.Contains("Locker#1/StatusText: \"" + LocalizationUtil.GetString("COLLECT"), play.Show());
            play.Do("tap Locker#1/Open", "wait 1");
            Assert.True(Game.mainScreen._chestOpenScreen.gameObject.activeSelf);
            Assert.Null(Game.chestManager.pendingChests[0]);
            Reveal(play);
        }
    }

    [Fact]
    public void TheRevealShowsOneItemATapCreditsCurrencyAndPutsCardsInTheRoster()
    {
        using (var play = Home())
        {
            var chest = Locker(play, 3);
            var won = chest.RmReward.lockerReward;
            int wonCoins = won.coins, wonGems = won.gems, wonCards = won.cards.Sum(c => c.quantity), kinds = won.cards.Count;
            int coins = Game.userInfo.coins, gems = Game.userInfo.gems, roster = Cards();
            play.Do("tap Locker#1/Open", "tap PopupWindow(Clone)/Confirm");
            TimeLeft(Game.chestManager.pendingChests[0], 0);
            play.Do("wait 2", "tap Locker#1/Open", "wait 1");

            var shown = Reveal(play);
            Assert.Equal(coins + wonCoins, Game.userInfo.coins);
            Assert.Equal(gems + wonGems, Game.userInfo.gems);
            Assert.Equal(roster + wonCards, Cards());
            Assert.Contains("\"+" + wonCoins + "\"", shown[0]);
            Assert.Equal(kinds + (wonGems > 0 ? 2 : 1), shown.Length);
            Assert.Empty(Engine.Exceptions);
        }
    }
}
