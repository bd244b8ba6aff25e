// Lockers, the reward reveal, the store, purchases, ads and free rewards, played from the Preloader through the
// Main scene's own parts with typed taps. The clocks these jobs wait on are the wall clock (TimeManager) and the
// server's, so a wait that has run out is set as the saved deadline reached now.
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

/// <summary>
/// Drives the game end to end through GameRun. Each test starts at the Preloader through Home and
/// sets up state directly on Game's managers, PlayerPrefs or the server's store file. It then taps
/// UI paths and reads the shown element tree to check currency, roster cards and screens. Locker
/// and Expire restart the Preloader after changing state so the scene reloads from it, and Granted
/// leaves that restart to its caller; TimeLeft edits a chest in memory, which the next wait picks
/// up. Reveal is the shared tail of every reward, tapping through the open screen until it closes
/// and returning what it displayed.
/// </summary>
public class StoreTests
{
    /// <summary>
    /// Ten seconds of waiting lets the Preloader reach the home screen before a test taps anything,
    /// and the caller disposes the run with using.
    /// </summary>
    static GameRun Home()
    {
        var play = new GameRun("Preloader");
        play.Do("wait 10");
        return play;
    }

    /// <summary>Gems through the debug menu's own button.</summary>
    static void AddGems(GameRun play)
    {
        // The menu is built by hand and given its skin before Show, and it is destroyed once its
        // button has been tapped.
        var menu = new GameObject("Debug").AddComponent<DebugMenu>();
        Build.Set(menu, "skin", Resources.Load<GUISkin>("skin"));
        menu.Show();
        // The show output has one line per element, and the first space-separated word of the line
        // holding the button's label is the path that tap takes.
        var button = play.Do("wait 0.1", "show").Split('\n').First(l => l.Contains("Add 10000 Gems"));
        play.Do("tap " + button.Split(' ')[0]);
        Object.Destroy(menu.gameObject);
    }

    /// <summary>A locker of the given kind put in the first free slot, as a game won gives it; the home screen is
    /// started again to show it.</summary>
    static PendingChest Locker(GameRun play, int type)
    {
        // League index 0 and the players owned go into the draw, and the promised reward is added
        // to the chest manager directly.
        Game.chestManager.AddPromiseChest(Game.rewardManager.GetRewardOfSpecifiedLockerId(0, type, Game.userInfo.GetPlayersOwned()));
        // Restarting makes the home screen build its locker slots again from the chest manager.
        play.Restart("Preloader");
        play.Do("wait 10");
        // The last filled slot is taken as the new locker, so after two calls slot 0 and slot 1
        // hold the first and the second.
        return Game.chestManager.pendingChests.Last(c => c != null);
    }

    /// <summary>The unlocking locker has the given seconds left, on both clocks.</summary>
    static void TimeLeft(PendingChest chest, long seconds)
    {
        // Passing 0 seconds puts the deadline at the current uptime, so the next wait finds the
        // locker ready to collect.
        chest.unlockSysUpTime = TimeManager.GetSysUpTime() + seconds;
        chest.unlockServerTime = chest.unlockSysUpTime;
    }

    /// <summary>The saved waits under these names (ad, free locker, daily deals) have run out; the game starts again.</summary>
    static void Expire(GameRun play, params string[] timers)
    {
        // Each name gets a _SYS_TIMER and a _SERVER_TIMER key, e.g. FREE_CHEST_SYS_TIMER and
        // FREE_CHEST_SERVER_TIMER, and both hold the current uptime as a string.
        foreach (var t in timers)
            foreach (var clock in new[] { "_SYS_TIMER", "_SERVER_TIMER" })
                PlayerPrefs.SetString(t + clock, TimeManager.GetSysUpTime().ToString());
        // The save comes before the restart, so the reloaded game reads these deadlines from
        // PlayerPrefs.
        PlayerPrefs.Save();
        play.Restart("Preloader");
        play.Do("wait 10");
    }

    /// <summary>Cards held: one per roster player plus its duplicates.</summary>
    static int Cards() { return Game.playerDB._database.players.Sum(p => Game.userInfo.GetRosterCardCount(p._idx)); }

    /// <summary>The server holds these rewards granted to the signed-in player (none when empty).</summary>
    static void Granted(params JsonObject[] rewards)
    {
        // The server keeps its data in one JSON file, and its rewards are keyed by the user id
        // saved in PlayerPrefs.
        var store = JsonNode.Parse(File.ReadAllText(GameSparks.GSServer.StorePath)).AsObject();
        // A store without a rewards object gets one, so the indexed write below has a parent to
        // write into.
        if (store["rewards"] == null) store["rewards"] = new JsonObject();
        // The list for this user is replaced rather than appended to, and called with no arguments
        // it becomes an empty array.
        store["rewards"][PlayerPrefs.GetString(OnlineSystemPersistentStore.USER_ID)] = new JsonArray(rewards);
        File.WriteAllText(GameSparks.GSServer.StorePath, store.ToJsonString());
    }

    /// <summary>The items the reveal shows, one a tap, until it closes (each shown once its flight has landed).</summary>
    internal static string[] Reveal(GameRun play)
    {
        var shown = new System.Collections.Generic.List<string>();
        // The first wait lets the first item's flight land before anything is read.
        play.Do("wait 2");
        // The 40-tap bound stops a screen that never closes from hanging the test, and the assert
        // below then fails instead.
        for (int i = 0; i < 40 && Game.mainScreen._chestOpenScreen.gameObject.activeSelf; i++)
        {
            var card = play.Show().Split('\n').Where(l => l.Contains("RewardCard/TitleText") || l.Contains("RewardCard/AmountText"));
            // Each line is cut from its first quote and the two pieces are joined, so a title line
            // ending in "Gold" and an amount line ending in "+250" give "Gold" "+250", the form
            // the tests compare.
            shown.Add(string.Join(" ", card.Select(l => l.Substring(l.IndexOf('"')))));
            play.Do("tap ChestOpen/Tap", "wait 2");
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
            // Both lockers are captured before opening, because collecting the first one sets its
            // slot to null.
            PendingChest first = Game.chestManager.pendingChests[0], second = Game.chestManager.pendingChests[1];
            Assert.Contains("Locker#1/PendingObj/StatusText: \"Locked\"", play.Show());

            // Open asks for a confirmation before unlocking starts.
            play.Do("tap Locker#1/Open", "tap PopupWindow(Clone)/Confirm", "wait 2");
            Assert.True(first.hasStartedUnlocking);
            // The countdown may read 00:14 or 00:15, depending on how many seconds ran during the
            // taps and the wait.
            Assert.Matches("Locker#1/PendingObj/StatusText: \"00:1[45]:", play.Show());

            // Another locker cannot start while one unlocks: the open-now dialog says so instead.
            play.Do("tap Locker#2/Open");
            Assert.Contains("OpenWithGems/Message: \"" + LocalizationUtil.GetString("LOCKER_ALREADY_OPENING"), play.Show());
            Assert.False(second.hasStartedUnlocking);
            play.Do("tap OpenWithGems/Close");

            // Zeroing the time left turns the first locker to Collect on the next wait.
            TimeLeft(first, 0);
            play.Do("wait 2");
            Assert.Contains("Locker#1/PendingObj/StatusText: \"" + LocalizationUtil.GetString("COLLECT"), play.Show());
            play.Do("tap Locker#1/Open", "wait 1");
            Assert.True(Game.mainScreen._chestOpenScreen.gameObject.activeSelf);
            // Collecting clears the slot at once, before the reveal has been tapped through.
            Assert.Null(Game.chestManager.pendingChests[0]);
            Reveal(play);

            // Once the first locker is gone, the second one may start unlocking.
            play.Do("tap Locker#2/Open", "tap PopupWindow(Clone)/Confirm");
            Assert.True(second.hasStartedUnlocking);
        }
    }

    [Fact]
    public void TheRevealShowsOneItemATapCreditsCurrencyAndPutsCardsInTheRoster()
    {
        using (var play = Home())
        {
            var chest = Locker(play, 3);
            var won = chest.RmReward.lockerReward;
            // Totals are taken from the promised reward before opening: gold, gems, the card count
            // summed over all kinds, and the number of card kinds.
            int wonCoins = won.coins, wonGems = won.gems, wonCards = won.cards.Sum(c => c.quantity), kinds = won.cards.Count;
            int coins = Game.userInfo.coins, gems = Game.userInfo.gems, roster = Cards();
            play.Do("tap Locker#1/Open", "tap PopupWindow(Clone)/Confirm");
            TimeLeft(Game.chestManager.pendingChests[0], 0);
            play.Do("wait 2", "tap Locker#1/Open", "wait 1");

            var shown = Reveal(play);
            Assert.Equal(coins + wonCoins, Game.userInfo.coins);
            Assert.Equal(gems + wonGems, Game.userInfo.gems);
            Assert.Equal(roster + wonCards, Cards());
            // The first item shown is the gold.
            Assert.Contains("\"+" + wonCoins + "\"", shown[0]);
            // One item is shown per card kind, plus one for gold, plus one for gems only when gems
            // were won. For example, 2 kinds with 0 gems give 3 items, and 2 kinds with 5 gems
            // give 4.
            Assert.Equal(kinds + (wonGems > 0 ? 2 : 1), shown.Length);
            Assert.Empty(Engine.Exceptions);
        }
    }

    /// <summary>
    /// Both cases use the same locker kind: 450 seconds left costs 2 gems and 60 seconds left costs
    /// 1.
    /// </summary>
    [Theory]
    [InlineData(450, 2)]
    [InlineData(60, 1)]
    public void OpenNowCostsTheLockersGemsProratedByTheTimeLeft(long left, int cost)
    {
        using (var play = Home())
        {
            Locker(play, 0);
            play.Do("tap Locker#1/Open", "tap PopupWindow(Clone)/Confirm");
            TimeLeft(Game.chestManager.pendingChests[0], left);
            // Tapping a locker that is unlocking opens the open-now dialog, which shows its gem
            // cost.
            play.Do("tap Locker#1/Open");
            Assert.Contains("OpenWithGems/Accept/Cost: \"" + cost + "\"", play.Show());
        }
    }

    [Fact]
    public void OpenNowWithTooFewGemsGoesToTheGemPacksAndWithEnoughOpensTheLocker()
    {
        using (var play = Home())
        {
            Locker(play, 0);
            // With the starting gems, Accept on the open-now dialog raises the not-enough-gems
            // popup instead of opening the locker.
            play.Do("tap Locker#1/Open", "tap PopupWindow(Clone)/Confirm", "tap Locker#1/Open", "tap OpenWithGems/Accept");
            Assert.Contains("PopupWindow(Clone)/Title: \"" + LocalizationUtil.GetString("NOT_ENOUGH_GEM_TITLE"), play.Show());
            // Confirming that popup reaches the shop after the wait, while the dialog closes and
            // the locker stays in its slot.
            play.Do("tap PopupWindow(Clone)/Confirm", "wait 8");
            Assert.True(Game.mainScreen._bottomMenu._shopScreen.activeSelf);
            Assert.False(Game.mainScreen._openWithGemsPopup.gameObject.activeSelf);
            Assert.NotNull(Game.chestManager.pendingChests[0]);

            AddGems(play);
            // The expected total counts the locker's own gems as credited on opening, before the
            // reveal, and then subtracts the 3 gems the locker costs at full time left.
            int gems = Game.userInfo.gems + Game.chestManager.pendingChests[0].RmReward.lockerReward.gems;
            play.Do("tap HOME", "wait 1", "tap Locker#1/Open", "tap OpenWithGems/Accept", "wait 1");
            Assert.Equal(gems - 3, Game.userInfo.gems);
            Assert.Null(Game.chestManager.pendingChests[0]);
            Assert.True(Game.mainScreen._chestOpenScreen.gameObject.activeSelf);
        }
    }

    [Fact]
    public void TheStoreSellsGoldAndLockersForGemsAndTheDailyFreeAgentsForGold()
    {
        using (var play = Home())
        {
            // A fresh home screen marks one new store item, and visiting the store clears that
            // badge.
            Assert.Contains("BottomMenu/ShopNewItemIndicator/ShopNewItemCount: \"1\"", play.Show());
            AddGems(play);
            play.Do("tap STORE", "wait 6");
            Assert.DoesNotContain("ShopNewItemCount", play.Show());
            int gems = Game.userInfo.gems, coins = Game.userInfo.coins;
            // The first gold item trades 10 gems for 500 gold, and both are credited before its
            // reveal is seen.
            play.Do("tap GoldLayout/StoreItem(Clone)#1/Buy", "tap PopupWindow(Clone)/Confirm");
            Assert.Equal(gems - 10, Game.userInfo.gems);
            Assert.Equal(coins + 500, Game.userInfo.coins);
            play.Do("tap ChestOpen/Tap", "wait 1");
            Assert.Contains("RewardCard/AmountText: \"+500\"", play.Show());
            play.Do("wait 2");
            Assert.False(Game.mainScreen._chestOpenScreen.gameObject.activeSelf);

            // A second buy while the first one's count still runs: the top strip ends on the gems held.
            play.Do("tap GoldLayout/StoreItem(Clone)#1/Buy", "tap PopupWindow(Clone)/Confirm", "tap GoldLayout/StoreItem(Clone)#1/Buy", "tap PopupWindow(Clone)/Confirm", "wait 3");
            // The label has to end on the gems held after both buys, not on a count from partway
            // through.
            Assert.Contains("Main/TopStrip/Gems/AmountLabel: \"" + Game.userInfo.gems + "\"", play.Show());
            Reveal(play);
            gems = Game.userInfo.gems;
            play.Do("tap BagsLayout/StoreItem(Clone)#1/Buy", "tap OpenWithGems/Accept");
            var won = Game.mainScreen._chestOpenScreen;
            Assert.True(won.gameObject.activeSelf);
            Reveal(play);
            // The first bag costs 30 gems, and the upper bound leaves room for up to 2 gems won
            // from its locker.
            Assert.InRange(Game.userInfo.gems, gems - 30, gems - 30 + 2);

            // The id of the first daily free agent is the player index whose roster count the deal
            // raises.
            var deal = Game.mainScreen._bottomMenu._storeManager._freeAgentProductInfos[0];
            int player = int.Parse(deal.id), cards = Game.userInfo.GetRosterCardCount(player);
            // Gold short of the price is topped up with gems, 15 gold a gem, and all the gold is spent.
            coins = Game.userInfo.coins;
            // The shortfall is rounded up: a price of 100 with 70 gold held leaves 30 short, (30 +
            // 14) / 15 gives 2 gems, and gold ends at 0.
            gems = Game.userInfo.gems - (coins >= deal.price ? 0 : (deal.price - coins + 14) / 15);
            play.Do("tap FreeAgentsLayout/StoreItem(Clone)#1/Buy", "tap PlayerInfoPopup/Upgrade", "tap PopupWindow(Clone)/Confirm");
            Assert.Equal(System.Math.Max(0, coins - deal.price), Game.userInfo.coins);
            Assert.Equal(gems, Game.userInfo.gems);
            // A bought deal is no longer offered.
            Assert.False(Game.mainScreen._bottomMenu._storeManager._freeAgentProductInfos[0].IsAvailableToPurchase);
            Assert.Equal(cards + deal.quantity, Game.userInfo.GetRosterCardCount(player));
            Assert.Empty(Engine.Exceptions);
        }
    }

    [Fact]
    public void TwoStoreLockersOfDifferentRarityMixesAreBoughtOneAfterTheOther()
    {
        using (var play = Home())
        {
            AddGems(play);
            play.Do("tap STORE", "wait 6");
            // The silver locker promises a rare card and no epic; the platinum one an epic and no rare.
            foreach (var (item, shown, hidden) in new[] { (1, "Rare", "Epic"), (3, "Epic", "Rare") })
            {
                int gems = Game.userInfo.gems, cards = Cards();
                // Buy opens the offer dialog, and its show output lists the locker's minimum card
                // rarities under Mins.
                var offer = play.Do("tap BagsLayout/StoreItem(Clone)#" + item + "/Buy", "show");
                Assert.Contains("Mins/" + shown + "/Count: \"1\"", offer);
                Assert.DoesNotContain("Mins/" + hidden, offer);
                play.Do("tap OpenWithGems/Accept");
                Assert.NotEmpty(Reveal(play));
                Assert.True(Game.userInfo.gems < gems);
                Assert.True(Cards() > cards);
            }
            Assert.Empty(Engine.Exceptions);
        }
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void AGemPackBoughtWithMoneyIsCreditedOnlyWhenTheBillingPaysIt(bool paid)
    {
        using (var play = Home())
        {
            play.Do("tap STORE", "wait 6");
            // Only a purchase marked paid goes through, and the unmarked case ends on the Sorry
            // popup.
            if (paid) StandInBilling.MarkNextPurchasePaid("pack1");
            int gems = Game.userInfo.gems;
            play.Do("tap GridLayout/StoreItem(Clone)#1/Buy", "tap PopupWindow(Clone)/Confirm", "wait 1");
            // Pack1 gives 80 gems, and only a paid purchase opens the reveal.
            Assert.Equal(gems + (paid ? 80 : 0), Game.userInfo.gems);
            Assert.Equal(paid, Game.mainScreen._chestOpenScreen.gameObject.activeSelf);
            if (!paid) Assert.Contains("PopupWindow(Clone)/Title: \"Sorry!\"", play.Show());
        }
    }

    [Fact]
    public void ASpecialOfferBoughtWithMoneyGivesItsGoldGemsAndLockerOnce()
    {
        using (var play = Home())
        {
            play.Do("tap STORE", "wait 6");
            var offer = Game.purchaseService.specialOfferCollection.specialOffers[0];
            // The offer's own id is marked paid so this purchase completes.
            StandInBilling.MarkNextPurchasePaid(offer.id);
            int gems = Game.userInfo.gems, coins = Game.userInfo.coins;
            play.Do("tap SpecialOfferLayout/StoreItem(Clone)/Buy", "tap PopupWindow(Clone)/Confirm", "wait 1");
            Assert.True(Game.storeInventoryManager.hasPurchasedThisSpecialOffer(offer.sku));
            Reveal(play);
            // Gems come to at least the offer's gem sub-item and at most 10 more from its locker,
            // while gold is only checked against a lower bound.
            Assert.InRange(Game.userInfo.gems, gems + offer.gemsSubItemQuantity, gems + offer.gemsSubItemQuantity + 10);
            Assert.True(Game.userInfo.coins >= coins + offer.goldSubItemQuantity);
            play.Do("wait 2");
            // Once bought, the offer leaves the store.
            Assert.DoesNotContain("SpecialOfferLayout/StoreItem", play.Show());
        }
    }

    [Fact]
    public void ARewardedAdShowsAfterItsCooldownAndItsRewardIsRevealed()
    {
        using (var play = Home())
        {
            // Before the cooldown has run out, the button opens no popup.
            play.Do("tap WatchAd/WatchAdButtom");
            Assert.DoesNotContain("PopupWindow(Clone)/Title", play.Show());

            Expire(play, "NEXT_VIDEO_AD");
            int coins = Game.userInfo.coins, gems = Game.userInfo.gems;
            // The ad reward is read for the highest unlocked map.
            var pays = Game.rewardManager.GetAdWatchRewardConfig(Game.userInfo.hiUnlockedMapIdx);
            play.Do("tap WatchAd/WatchAdButtom", "tap PopupWindow(Clone)/Confirm");
            Assert.Contains("PopupWindow(Clone)/Title: \"" + LocalizationUtil.GetString("WATCHED_AD_CLAIM_REWARD_POPUP_TITLE"), play.Show());
            play.Do("tap PopupWindow(Clone)/Confirm");
            Assert.Equal(new[] { "\"Gold\" \"+" + pays._vCoinQty + "\"", "\"Diamonds\" \"+" + pays._vGemQty + "\"" }, Reveal(play));
            Assert.Equal(coins + pays._vCoinQty, Game.userInfo.coins);
            Assert.Equal(gems + pays._vGemQty, Game.userInfo.gems);
            // The cooldown starts again at 30 minutes, and a reading of 29:5x allows for the
            // seconds run during the reveal.
            Assert.Matches("WatchAd/RemainingTime: \"00:(29:5|30:00)", play.Show());
        }
    }

    [Fact]
    public void AFreeLockerComesEveryFourHours()
    {
        using (var play = Home())
        {
            // A timer that starts with 0 is a countdown still running, and a tap on the frame then
            // gives nothing.
            Assert.Contains("FreeLocker/TimerText: \"0", play.Show());
            play.Do("tap FreeLocker/Frame");
            Assert.False(Game.mainScreen._chestOpenScreen.gameObject.activeSelf);

            Expire(play, "FREE_CHEST");
            // The wait lets the timer text switch to the reward label.
            play.Do("wait 2");
            Assert.Contains("FreeLocker/TimerText: \"" + LocalizationUtil.GetString("FREE_LOCKER_REWARD"), play.Show());
            int coins = Game.userInfo.coins;
            play.Do("tap FreeLocker/Frame");
            Assert.True(Game.mainScreen._chestOpenScreen.gameObject.activeSelf);
            Reveal(play);
            Assert.InRange(Game.userInfo.coins - coins, 300, 450);
            // After collecting, the four-hour wait starts again, and the pattern allows for a few
            // seconds already run.
            Assert.Matches("FreeLocker/TimerText: \"(03:59:5|04:00:00)", play.Show());
        }
    }

    [Fact]
    public void AGiftTheServerHoldsIsClaimedOnceAndAnEmptyAnswerGivesNothing()
    {
        using (var play = Home())
        {
            // The gift is written before a restart, so the startup check sees it and the
            // free-locker frame shows the gift label.
            Granted(new JsonObject { ["token"] = "gift-1", ["reason"] = "support", ["coins"] = 250, ["gems"] = 5 });
            play.Restart("Preloader");
            play.Do("wait 10");
            Assert.Contains("FreeLocker/TimerText: \"" + LocalizationUtil.GetString("GIFT_REWARD"), play.Show());
            int coins = Game.userInfo.coins, gems = Game.userInfo.gems;
            play.Do("tap FreeLocker/Frame", "wait 1");
            Assert.Equal(new[] { "\"Gold\" \"+250\"", "\"Diamonds\" \"+5\"" }, Reveal(play));
            Assert.Equal(coins + 250, Game.userInfo.coins);
            Assert.Equal(gems + 5, Game.userInfo.gems);
            // Claiming the gift clears the token held in userInfo.
            Assert.Empty(Game.userInfo.rewaredToken);

            // A token announced, then no longer held by the server: its answer is empty.
            Granted(new JsonObject { ["token"] = "gift-2", ["reason"] = "support", ["gems"] = 3 });
            play.Restart("Preloader");
            play.Do("wait 10");
            // The server's list is emptied after startup has announced gift-2, so the answer to
            // the claim holds nothing.
            Granted();
            gems = Game.userInfo.gems;
            play.Do("tap FreeLocker/Frame", "wait 1");
            Reveal(play);
            Assert.Equal(gems, Game.userInfo.gems);
            Assert.Empty(Game.userInfo.rewaredToken);
        }
    }

    [Fact]
    public void ALockersDrawStaysWithinItsTableForEveryLeagueAndLocker()
    {
        using (var play = Home())
        {
            // Each row of the locker config is one league and locker pair, with its ranges and its
            // unlock time.
            var table = JsonNode.Parse(File.ReadAllText(Path.Combine(GameRun.Root, "Assets/StreamingAssets/config/10000/RM_LockerBasicConfig.json"))).AsArray();
            var owned = Game.userInfo.GetPlayersOwned();
            foreach (var row in table)
            {
                int league = (int)row["_kLeagueId"], locker = (int)row["_kLockerId"];
                // Draws are random, so each pair is drawn 50 times to reach the edges of its
                // ranges.
                for (int i = 0; i < 50; i++)
                {
                    var reward = Game.rewardManager.GetRewardOfSpecifiedLockerId(league, locker, owned);
                    var got = reward.lockerReward;
                    Assert.InRange(got.coins, (int)row["_vMinCoinQty"], (int)row["_vMaxCoinQty"]);
                    Assert.InRange(got.gems, (int)row["_vMinGemQty"], (int)row["_vMaxGemQty"]);
                    Assert.InRange(got.cards.Sum(c => c.quantity), (int)row["_vMinCardQty"], (int)row["_vMaxCardQty"]);
                    Assert.InRange(got.cards.Count, 1, (int)row["_vMaxCardTyQty"]);
                    // Each card's rarity has to match the rarity the player database gives that
                    // player.
                    Assert.All(got.cards, c => Assert.Equal(Game.playerDB.GetPlayerByIdx(c.cardId)._cardRarity, c.rarity));
                    Assert.True(reward.verifyLocker());
                    Assert.Equal((int)row["_vTi2Unlock"], reward.lockerPromise.time2Unlock);
                }
            }
        }
    }

    [Fact]
    public void TheDailyDealsStayForTwentyFourHoursAndAreThenRenewed()
    {
        using (var play = Home())
        {
            var deals = Game.storeInventoryManager.GetDailyDeals();
            Assert.Equal(3, deals.Length);
            // The purchase of the first deal is recorded straight on the inventory manager,
            // without going through the store screen.
            var bought = new ProductInfo { id = deals[0].cardId.ToString() };
            Game.storeInventoryManager.UpdateDailyDealsWithPurchasedQtyInfo(bought, 1);
            long ends = StoreInventoryManager.GetDailyDealsExpireTimeBasedonSysUpTimer();
            // 86400 seconds is one day, and the lower bound allows for the seconds run since the
            // deadline was set.
            Assert.InRange(ends - TimeManager.GetSysUpTime(), 86390, 86400);

            play.Restart("Preloader");
            play.Do("wait 10");
            var kept = Game.storeInventoryManager.GetDailyDeals();
            // A restart keeps the same deals in the same order, along with their purchase counts.
            Assert.Equal(deals.Select(d => d.cardId), kept.Select(d => d.cardId));
            Assert.Equal(1, kept[0].purchasedQty);

            // Expire restarts the game, after which the three renewed deals have no purchases and
            // a fresh day-long deadline.
            Expire(play, "FREE_AGENT");
            var renewed = Game.storeInventoryManager.GetDailyDeals();
            Assert.Equal(3, renewed.Length);
            Assert.All(renewed, d => Assert.Equal(0, d.purchasedQty));
            Assert.InRange(StoreInventoryManager.GetDailyDealsExpireTimeBasedonSysUpTimer() - TimeManager.GetSysUpTime(), 86390, 86400);
        }
    }
}
