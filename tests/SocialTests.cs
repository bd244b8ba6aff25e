/*
 * Runs the game from the Preloader to the home screen and drives its social, inbox, settings,
 * debug and cloud-save features by typed commands, checking the printed screen, the captured log
 * and the user's data. Play restarts one GameRun on a chosen persistent folder, each folder
 * standing for another device on the same server, and sets the log only after the restart, which
 * would otherwise silence it. SecondDevice carries a user's identity keys into a new folder so
 * that device signs in as the same user, and Rows reads one column of a leaderboard panel's rows.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class SocialTests
{
    const string Settings = "Main/Container/Settings(Clone)/";

    /// <summary>A run of the game from the Preloader to the home screen, its log kept.</summary>
    static GameRun Play(out StringWriter log, GameRun run = null, string persistent = "persistent")
    {
        run = run ?? new GameRun();
        run.Restart(null, persistent);
        Debug.Output = log = new StringWriter();
        Engine.LoadSceneNow("Preloader");
        run.Do("wait 10");
        return run;
    }

    /// <summary>A run on a second device of the same user: a persistent folder holding only the device and user
    /// identity (as a keychain restore leaves it), started to the home screen.</summary>
    static void SecondDevice(GameRun run, out StringWriter log)
    {
        // Read before the restart, because Restart reloads PlayerPrefs from the new folder; Save
        // writes them there so the reload in Play's own Restart finds them.
        var identity = new[] { OnlineSystemPersistentStore.DEVICE_ID, OnlineSystemPersistentStore.DEVICE_OS, OnlineSystemPersistentStore.USER_ID }
            .ToDictionary(k => k, PlayerPrefs.GetString);
        run.Restart(null, "second");
        foreach (var pair in identity) PlayerPrefs.SetString(pair.Key, pair.Value);
        PlayerPrefs.Save();
        Play(out log, run, "second");
    }

    static string[] Rows(string screen, string panel, string part)
    {
        // Matches each row clone of the panel, whatever suffix its name carries, down to the named
        // child's quoted text, and returns those texts in screen order.
        return Regex.Matches(screen, "Social/" + panel + "Panel/LeaderboardGrid/LeaderboardRow\\(Clone\\)[^/]*/" + part + ": \"([^\"]*)\"")
            .Select(m => m.Groups[1].Value).ToArray();
    }

    [Fact]
    public void TheSocialScreenFetchesTheBoardsAndARowOpensThatTeam()
    {
        using (var run = Play(out var log))
        {
            run.Do("tap SOCIAL", "wait 1");
            // Opening the social screen creates the trophy leaderboard in the server store; the
            // friends board then lists only the player, at rank 1.
            Assert.Contains("PLAYER_TROPHY_LB", File.ReadAllText(GameSparks.GSServer.StorePath));
            Assert.Equal(new[] { "1" }, Rows(run.Show(), "Friends", "Rank"));
            run.Do("tap GlobalTab", "tap RegionalTab", "wait 2");
            Assert.Equal(new[] { "1" }, Rows(run.Show(), "Regional", "Rank"));
            // A second regional fetch this soon after the last one is refused, and the log tells
            // when to try again.
            run.Do("tap RegionalTab");
            Assert.Contains("Try again in", log.ToString());
            run.Do("tap LeaderboardRow(Clone)/Open");
            Assert.Matches("Social/TeamViewer/C/PosText: \"C\"", run.Show());
            Assert.Empty(Engine.Exceptions);
        }
    }

    [Fact]
    public void TheGlobalBoardListsTheHighestTrophyCountFirst()
    {
        using (var run = Play(out _))
        {
            // Each pair is a persistent folder, so another device, and the xp it sets; the wait
            // lets that xp reach the server, where the board shows it as the trophy count.
            foreach (var (device, xp) in new[] { ("a", 30), ("b", 90), ("c", 60) })
            {
                Play(out _, run, device);
                Game.userInfo.xp = xp;
                run.Do("wait 1");
            }
            run.Do("tap SOCIAL", "tap GlobalTab", "wait 1");
            var screen = run.Show();
            // Ranked high to low: 90, 60 and 30 get ranks 1, 2 and 3.
            Assert.Equal(new[] { "90", "60", "30" }, Rows(screen, "Global", "TrophyCount"));
            Assert.Equal(new[] { "1", "2", "3" }, Rows(screen, "Global", "Rank"));
        }
    }

    [Fact]
    public void AnInvitationIsSharedAndAcceptedThroughALinkOnAnotherDevice()
    {
        using (var run = Play(out var log))
        {
            // Read before the run moves to another device.
            var inviter = AuthService.TagId;
            run.Do("tap SOCIAL", "tap Social/Invite", "wait 1");
            // The share is only logged; the invite URL is the line after the share's text.
            var url = Regex.Match(log.ToString(), @"\[Share\] text/plain: .*\n(invite://\S+)").Groups[1].Value;
            run.Do("tap Social/FindFriends", "wait 1");
            Assert.Contains("PopupWindow(Clone)/Message: \"Facebook sign-in was cancelled.\"", run.Show());

            // The friend folder is another device; opening the link there accepts the invitation
            // once, makes the two friends and logs the inviter's tag.
            Play(out log, run, "friend");
            run.Do("link " + url, "wait 2");
            Assert.Equal(1, Game.userInfo.acceptedFriendInvitationCount);
            run.Do("tap SOCIAL", "wait 1");
            Assert.Single(Rows(run.Show(), "Friends", "Rank"));
            Assert.Contains("TAG: " + inviter, log.ToString());

            // Back on the inviter's device, still in the tutorial: the reward waits until the free locker's frame is tapped.
            Play(out log, run);
            run.Do("wait 2", "tap FreeLocker/Frame", "wait 2");
            Assert.Contains("ChestOpen/RewardCard/AmountText: \"+100\"", run.Show());
            Assert.Equal(5, Game.userInfo.gems);
        }
    }

    [Theory]
    [InlineData("own")]
    [InlineData("https://example.com/promo")]
    public void ALinkThatIsNoOneElsesInvitationIsNotCounted(string link)
    {
        using (var run = Play(out var log))
        {
            string url = null;
            // The invitation is made directly and its link used on the same device that made it;
            // the callback has to have set url before the next line reads it.
            Game.networkManager.SOCIAL_CreateInvitation(u => url = u);
            run.Do("link " + (link == "own" ? url : link), "wait 2");
            Assert.Equal(0, Game.userInfo.acceptedFriendInvitationCount);
        }
    }

    [Fact]
    public void TheInboxShowsTheBadgeListsTheMessagesNewestFirstAndOpensOne()
    {
        using (var run = Play(out var log))
        {
            // A first start shows the badge; opening the newest message clears it, and a later run
            // keeps it cleared.
            Assert.Contains("Main/Inbox/Badge/Count: \"!\"", run.Show());
            run.Do("tap Inbox/Open", "tap MessagePreview(Clone)#1");
            var screen = run.Show();
            Assert.DoesNotContain("Main/Inbox/Badge", screen);
            // Newest first: the Winter Cup message precedes the welcome one in the printed list.
            Assert.True(screen.IndexOf("The Winter Cup is on") < screen.IndexOf("Welcome to the league"));
            Assert.Contains("MessagePopup/Link/Text: \"Read more\"", screen);
            run.Do("tap MessagePopup/Link", "tap MessagePopup/Close", "tap NewsTab");
            Assert.Contains("OpenURL https://news.example/winter-cup", log.ToString());
            Assert.Contains("[WebView] shown file://", log.ToString());

            Play(out _, run);
            Assert.DoesNotContain("Main/Inbox/Badge", run.Show());
        }
    }

    [Fact]
    public void SettingsTurnMusicAndSoundsOffAndTheSignInsFailPolitely()
    {
        using (var run = Play(out var log))
        {
            // Music and Sounds toggle off: the label reads Off, the audio source stops and
            // soundsOff is stored as 1.
            run.Do("tap HOME", "tap NextGame/Settings", "wait 1", "tap Settings(Clone)/Music", "tap Settings(Clone)/Sounds");
            var screen = run.Show();
            Assert.Contains(Settings + "Music/Text: \"Off\"", screen);
            Assert.False(Game.FeAudioManager.AudioSource.isPlaying);
            Assert.Equal(1, Game.userInfo.soundsOff);
            Assert.Contains(Settings + "Language: [button off]", screen);
            // Each sign-in that fails shows its message in a popup, and the test goes on from
            // there.
            run.Do("tap Settings(Clone)/GooglePlay");
            Assert.Contains("PopupWindow(Clone)/Message: \"Could not connect to Google Play Games.\"", run.Show());
            run.Do("tap PopupWindow(Clone)/Cancel", "tap Settings(Clone)/Terms", "tap Settings(Clone)/Facebook");
            Assert.Contains("Facebook sign-in was cancelled.", run.Show());
            Assert.Contains("OpenURL https://link.game.example/tos/", log.ToString());
        }
    }

    [Fact]
    public void TheLanguageToggleSwitchesBetweenEnglishAndFrenchAndIsRemembered()
    {
        using (var run = Play(out _))
        {
            run.Do("tap HOME", "tap NextGame/Settings", "wait 1");
            var menu = Object.FindObjectOfType<SettingsMenu>();
            // Called directly, not tapped; the ENGLISH key then resolves to the French name, and
            // the choice is stored as FR so a new run starts in French.
            menu.DidTapLanguageToggle();
            Assert.Equal("Français", LocalizationUtil.GetString("ENGLISH"));
            Assert.Equal("FR", PlayerPrefs.GetString("player_language"));
            Play(out _, run);
            Assert.Equal("Français", LocalizationUtil.GetString("ENGLISH"));
            run.Do("tap HOME", "tap NextGame/Settings", "wait 1");
            Object.FindObjectOfType<SettingsMenu>().DidTapLanguageToggle();
            Assert.Equal("English", LocalizationUtil.GetString("ENGLISH"));
        }
    }

    [Fact]
    public void AResetAfterTheConfirmWipesThePlayerAndStartsAsANewOne()
    {
        using (var run = Play(out _))
        {
            var user = AuthService.UserId;
            Game.userInfo.coins = 500;
            Game.userInfo.SaveUserInfo();
            // Cancel leaves the 500 coins; Confirm wipes them in memory and in PlayerPrefs and
            // signs in as a new user.
            run.Do("tap HOME", "tap NextGame/Settings", "wait 1", "tap Settings(Clone)/Reset", "tap PopupWindow(Clone)/Cancel");
            Assert.Equal(500, Game.userInfo.coins);
            run.Do("tap Settings(Clone)/Reset", "tap PopupWindow(Clone)/Confirm", "wait 12");
            Assert.Equal(0, Game.userInfo.coins);
            Assert.Equal(0, PlayerPrefs.GetInt("COINS"));
            Assert.NotEqual(user, AuthService.UserId);
            Assert.Contains("Main/TopStrip/Coins/AmountLabel: \"0\"", run.Show());
        }
    }

    [Fact]
    public void TheDebugMenuMovesTheMapForcesAResultAndGivesGoldAndGems()
    {
        using (var run = Play(out _))
        {
            run.Do("tap HOME", "tap NextGame/Settings", "wait 1", "tap Settings(Clone)/Debug");
            var map = Game.userInfo.hiUnlockedMapIdx;
            // Together these taps raise the map index by one, record a win, give 50 coins and
            // 10000 gems, disable the scoreboard, set the dev prefix from the typed field and grow
            // the roster past six.
            run.Do("tap gui#3", "tap gui#6", "tap gui#10", "tap gui#11", "tap gui#7", "tap gui#21", "type gui#18 dev-", "tap gui#19", "tap gui#13");
            Assert.Equal(map + 1, Game.userInfo.hiUnlockedMapIdx);
            Assert.Equal(1, Game.userInfo.lifetimeWins);
            Assert.Contains("Main/TopStrip/Coins/AmountLabel: \"50\"", run.Show());
            Assert.Equal(10000, Game.userInfo.gems);
            Assert.True(Game.instance.disableScoreboard);
            Assert.Equal("dev-", Game.configController.DevEnvPrefix);
            Assert.True(Game.userInfo.roster.Count > 6);
            // gui#4 is tapped once more than the raised index, and the index ends at 0.
            for (int i = 0; i <= map + 1; i++) run.Do("tap gui#4");
            Assert.Equal(0, Game.userInfo.hiUnlockedMapIdx);
            run.Do("tap gui#25");
            Assert.DoesNotContain("Debug Window", run.Show());
        }
    }

    [Fact]
    public void TheCloudSaveBacksUpAndAnotherDeviceOfTheSameUserRestoresIt()
    {
        using (var run = Play(out var log))
        {
            // gui#10 gives the 50 coins, and the long wait lets a backup run and log OK.
            run.Do("tap HOME", "tap NextGame/Settings", "wait 1", "tap Settings(Clone)/Debug", "tap gui#10", "wait 130");
            Assert.Contains("SyncManager - Backup: OK", log.ToString());
            SecondDevice(run, out log);
            Assert.Equal(50, Game.userInfo.coins);
            Assert.Equal(50, PlayerPrefs.GetInt("COINS"));
        }
    }

    [Fact]
    public void TheServerCopyWinsWhenItIsNewer()
    {
        using (var run = Play(out var log))
        {
            // The second device saves 70 coins to the server at once; the first device's copy
            // differs at its next start, so it takes the server's.
            SecondDevice(run, out _);
            Game.userInfo.coins = 70;
            Game.userInfo.SaveUserInfo();
            Game.syncManager.SaveDataImmediately();
            run.Do("wait 1");

            Play(out log, run);
            Assert.Contains("does not match, restore from server", log.ToString());
            Assert.Equal(70, Game.userInfo.coins);
        }
    }

    [Fact]
    public void AChangeLeftAtQuitIsBackedUpByTheNextStartAndAnotherDeviceRestoresIt()
    {
        using (var run = Play(out var log))
        {
            run.Do("tap NextFrameButton", "wait 1", "type NameInput Ice Kings", "tap TeamEdit(Clone)/Confirm", "wait 1", "tap NextFrameButton",
                "tap HOME", "tap NextGame/Settings", "wait 1", "tap Settings(Clone)/Debug", "tap gui#10", "wait 130");
            Assert.Contains("SyncManager - Backup: OK", log.ToString());
            // A second gui#10 before quit leaves 50 more coins unsaved; the next start sees the
            // local change and backs it up, so the second device gets 100 coins and the new name.
            run.Do("tap gui#10", "quit");

            Play(out log, run);
            Assert.Contains("match, but local data has been update, dobackup now", log.ToString());
            SecondDevice(run, out _);
            Assert.Equal("Ice Kings", Game.userInfo.userName);
            Assert.Equal(100, Game.userInfo.coins);
        }
    }

    [Fact]
    public void BackgroundServicesScheduleRemindersOnPauseTakeServerTimeAndLogEvents()
    {
        using (var run = Play(out var log))
        {
            run.Do("pause", "resume");
            var text = log.ToString();
            // Pausing schedules a reminder 604800000 ms, seven days, ahead.
            Assert.Contains("SetNotification(4, 604800000, Your team misses you!", text);
            Assert.Contains("NM - OnApplicationPause - isPause - we are in foreground", text);
            Assert.Contains("[Unity Analytics] event app_launched", text);
            // Server time was taken within the last minute.
            Assert.InRange(TimeManager.Instance.lastServerTimeResponse, System.DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 60, System.DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 1);
        }
    }
}
