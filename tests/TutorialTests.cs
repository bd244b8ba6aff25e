// The tutorial played through its own code from the Preloader: the story panels of Main and the alerts, the two
// tutorial matches and the first-time hints of the Board scene, driven by typed commands.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class TutorialTests
{
    const string Story = "TutController(Clone)/StoryPanel/StoryDialogue/StoryText";

    /// <summary>A player who has made the team and opened the first locker: the tutorial is over.</summary>
    static GameRun PastTheTutorial()
    {
        var play = new GameRun();
        PlayerPrefs.SetInt("FTMS", 1);
        PlayerPrefs.SetInt("FTMS_2", 1);
        PlayerPrefs.SetInt("__Tut_Manager_isShownFtueChest__", 1);
        PlayerPrefs.Save();
        // The flags are set and saved before the Preloader is loaded, so the scene starts with
        // them already in place.
        Engine.LoadSceneNow("Preloader");
        // The run is given time for the Preloader to pass on to the first screen before the test
        // takes over.
        play.Do("wait 10");
        return play;
    }

    [Fact]
    public void AFirstRunIsLedToMakeItsTeamAndTheSettingsPlayHelpAndCredits()
    {
        using (var play = new GameRun("Preloader"))
        {
            play.Do("wait 10");
            Assert.Contains(Story + ": \"Welcome to your first league! First, create your team.\"", play.Show());
            // Each story panel is left with a tap on NextFrameButton; the wait gives the next
            // panel time to appear before the screen is read.
            play.Do("tap NextFrameButton", "wait 1");
            Assert.Contains(Story + ": \"Type your team name.\"", play.Show());
            play.Do("type NameInput Sharks", "tap Logo1", "tap Color2", "tap Confirm", "wait 1");
            Assert.Contains(Story + ": \"Your team is ready. Win games to reach the playoffs!\"", play.Show());
            play.Do("tap NextFrameButton", "wait 1");
            // Once the last team panel is passed, the tutorial manager must report its end; the
            // settings, help and credits below are reached only after that.
            Assert.True(Game.tutManager.isEndOfTutorial());

            play.Do("tap Settings", "wait 1", "tap Help");
            foreach (var panel in new[] { "Swap gems", "", "" }) { Assert.Contains(Story + ": \"" + panel, play.Show()); play.Do("tap NextFrameButton"); }
            play.Do("tap Settings", "wait 1", "tap Credits");
            Assert.Contains(Story + ": \"Thanks for playing!\"", play.Show());
            // Any exception thrown while the run played fails the test, even when every shown text
            // matched.
            Assert.Empty(Engine.Exceptions);
        }
    }

    [Fact]
    public void AStorySeenIsNotPlayedAgain()
    {
        using (var play = PastTheTutorial())
        {
            // The first tap passes the alert that greets a player past the tutorial; only then is
            // SOCIAL reached and its story shown.
            play.Do("tap NextFrameButton", "tap SOCIAL", "wait 1");
            Assert.Contains(Story + ": \"", play.Show());
            play.Do("tap NextFrameButton", "wait 1");
            Assert.DoesNotContain(Story, play.Show());
            // Passing the story stores its flag as 1, and that flag keeps the story from playing
            // again when SOCIAL is reopened below.
            Assert.Equal(1, PlayerPrefs.GetInt("FTLS"));

            play.Do("tap HOME", "wait 1", "tap SOCIAL", "wait 1");
            Assert.DoesNotContain(Story, play.Show());
            Assert.Empty(Engine.Exceptions);
        }
    }

    [Fact]
    public void OnlyTheAlertsWithinTheirDatesShowAndEachShowsOnce()
    {
        using (var play = PastTheTutorial())
        {
            Assert.Contains(Story + ": \"Double gold weekend!\"", play.Show());
            play.Do("tap NextFrameButton", "wait 1");
            Assert.DoesNotContain(Story, play.Show());
            // Of the three alert flags only the reward one is set, so the reward alert was the
            // only one within its dates.
            Assert.Equal(1, PlayerPrefs.GetInt("ALERT_REWARD"));
            Assert.Equal(0, PlayerPrefs.GetInt("ALERT_MESSAGE"));
            Assert.Equal(0, PlayerPrefs.GetInt("ALERT_ACTION"));

            // The restart loads the Preloader again with the saved flags, so the reward alert,
            // already marked as shown, must not return.
            play.Restart("Preloader");
            play.Do("wait 10");
            Assert.DoesNotContain(Story, play.Show());
        }
    }

    /// <summary>
    /// The cases show the order of outcomes: a final league ends with its own panel whatever the
    /// other flags are; otherwise a win gives the champions panels; a level-up without a win gives
    /// the advance panels; and neither gives the not-enough-XP panel, then the tougher-teams panel.
    /// </summary>
    [Theory]
    [InlineData(true, true, true, "You finished the final league!")]
    [InlineData(false, true, true, "Champions!|Welcome to the East Senior League!|The teams here are tougher.")]
    [InlineData(false, false, true, "You advance to the next league!|Welcome to the East Senior League!|The teams here are tougher.")]
    [InlineData(false, false, false, "Not enough XP to advance.|The teams here are tougher.")]
    public void ALeagueEndPlaysTheStoriesOfItsOutcome(bool final, bool win, bool levelUp, string panels)
    {
        using (var play = PastTheTutorial())
        {
            // This tap passes the alert shown at start, so that only the league stories are left
            // on screen.
            play.Do("tap NextFrameButton");
            // The highest unlocked map is set to the same index that is passed to
            // HandleLeagueStart just below.
            Game.userInfo.hiUnlockedMapIdx = 2;
            Game.Tutorial.HandleLeagueStart(2, final, win, levelUp);
            // The panels must appear in the given order, one per NextFrameButton tap; after the
            // last one no story may be left.
            foreach (var panel in panels.Split('|'))
            {
                Assert.Contains(Story + ": \"" + panel, play.Show());
                play.Do("tap NextFrameButton");
            }
            Assert.DoesNotContain(Story, play.Show());
        }
    }

    [Fact]
    public void TheCardStoryPutsTheNewPlayerInTheLineupAndLeadsOnToTheDefenceMatch()
    {
        using (var play = FirstRun())
        {
            // Back from the offence match with a new player on the bench.
            Game.userInfo.hiUnlockedMapIdx = 0;
            // The first tutorial match is marked won, player 6 is added, and the roster is saved,
            // so that the restart below reads this state back.
            Game.userInfo.SetGameResult(0, 0, GameInfo.eResult.WIN);
            Game.userInfo.AddPlayerToRoster(Game.playerDB.GetPlayerByIdx(6));
            Game.userInfo.SaveRoster();
            play.Restart("Preloader");
            play.Do("wait 10");
            Assert.Contains(Story + ": \"You have a new player!", play.Show());
            // The card story is passed, then the new player's Use button is tapped to begin
            // putting that player into the lineup.
            play.Do("tap NextFrameButton", "wait 1", "tap FocusWrapper/Player ID 6/Menu/Use", "wait 1");
            Assert.Contains(Story + ": \"Now tap the lineup player to swap out.\"", play.Show());
            play.Do("tap Main/Screens/Cards/FrontLineGrid/PlayerCard(Clone)#1", "wait 1", "tap NextFrameButton", "wait 1");
            // The tapped lineup card is replaced: player 6 now holds the first lineup slot.
            Assert.Equal(6, Game.userInfo.lineup[0]._idx);
            Assert.Contains(Story + ": \"Next up: learn to defend your net.\"", play.Show());
            play.Do("tap NextFrameButton", "wait 3");
            // The defence match has opened on its intro dialogue, and the card story's flag is
            // saved as seen.
            Assert.Contains("Dialogue/Body: \"TUT_1_DEFENCEINTRO\"", play.Show());
            Assert.Equal(1, PlayerPrefs.GetInt("FTCS"));
        }
    }

    [Fact]
    public void TheTutorialMatchesTeachOffenceThenDefenceAndAreBothWon()
    {
        using (var play = FirstRun())
        {
            // The debug taps lead to the training camp, whose league name is checked before the
            // first match is played.
            play.Do("tap Settings", "wait 1", "tap Debug", "tap gui#4", "tap gui#25", "wait 1");
            Assert.Contains("Home/LeagueName: \"TRAINING CAMP\"", play.Show());
            var offence = Play(play, "tap Main/Screens/Home/Play", "wait 1", "tap Main/Lineup/Play", "wait 3");
            foreach (var frame in new[] { "INTRO_5", "MATCH3_SNIPER", "DESTROYEDENEMY2", "NICEGOAL", "TUTORIALCOMPLETED" })
                Assert.Contains("TUT_0_" + frame, offence);
            // The first training match is stored as won, as game 0 of map 0.
            Assert.Equal(GameInfo.eResult.WIN, Game.userInfo.GetGameResult(0, 0));

            // With no commands, Play simply goes on from the screen the offence match left,
            // through the story into the defence match.
            var defence = Play(play);
            Assert.Contains(Story + ": \"Next up: learn to defend your net.\"", defence);
            foreach (var frame in new[] { "ATTACK_DAMAGE", "NICESAVE", "MATCH3FORPASSING", "NICEPASS", "BREAKAWAY", "NICEBREAKAWAYGOAL", "TUTORIALCOMPLETED" })
                Assert.Contains("TUT_1_" + frame, defence);
            Assert.Equal(GameInfo.eResult.WIN, Game.userInfo.GetGameResult(0, 1));
            // Winning both training matches unlocks map 1, and the home screen now shows the next
            // league.
            Assert.Equal(1, Game.userInfo.hiUnlockedMapIdx);
            Assert.Contains("Home/LeagueName: \"WEST JUNIOR LEAGUE\"", play.Show());
        }
    }

    [Fact]
    public void ANewGemShowsItsHintOnceAndNotAgain()
    {
        using (var play = FirstRun())
        {
            play.Do("tap Main/Screens/Home/Play", "wait 1", "tap Main/Lineup/Play", "wait 3");
            string hint = null;
            // At most 12 moves are made; the loop stops at the first screen with a hint title line
            // and keeps that whole line.
            for (int move = 0; move < 12 && hint == null; move++)
                hint = Step(play, play.Show()).Split('\n').FirstOrDefault(l => l.Contains("FtuePanel/TitleText"));
            Assert.NotNull(hint);
            // The game stays paused while the hint is open and runs again once Ok is tapped.
            Assert.Equal(0f, Time.timeScale);
            play.Do("tap FtuePanel/Ok", "wait 1");
            Assert.Equal(1f, Time.timeScale);
            Assert.Contains("\"IsFinished\":true", PlayerPrefs.GetString(UserInfo.FTUE_EVENTS_SEEN));
            // Play continues until the match board is gone or 12 more moves are made, and the same
            // hint line must not appear again.
            for (int move = 0; move < 12 && Match3Board.board != null; move++)
                Assert.DoesNotContain(hint, Step(play, play.Show()));
        }
    }

    /// <summary>
    /// A low-energy hint seen once in this game blocks it, while up to two sightings in other games
    /// still let it show; three in all block it.
    /// </summary>
    [Theory]
    [InlineData(0, 0, true)]
    [InlineData(1, 0, false)]
    [InlineData(0, 2, true)]
    [InlineData(0, 3, false)]
    public void AMatchEventHintKeepsToItsLimitsPerGameAndInALifetime(int thisGame, int otherGames, bool shown)
    {
        using (var play = FirstRun())
        {
            // Every gem and every other match event already seen as often as it may be; low energy as the case has it.
            foreach (eGemType gem in System.Enum.GetValues(typeof(eGemType)))
                Game.userInfo.AddFtueEventSeen(new FTUE.FtueEventDescriptor { IsGemEvent = true, GemType = gem, IsFinished = true });
            foreach (eGemBonusType bonus in System.Enum.GetValues(typeof(eGemBonusType)))
                Game.userInfo.AddFtueEventSeen(new FTUE.FtueEventDescriptor { IsBonusGemEvent = true, BonusGemInfo = new BonusGemInfo(Vector2.zero, eGemType.Ref, bonus), IsFinished = true });
            foreach (FTUE.FtueEvent e in System.Enum.GetValues(typeof(FTUE.FtueEvent)))
                for (int i = 0; i < (e == FTUE.FtueEvent.LowEnergy ? thisGame + otherGames : 3); i++)
                    Game.userInfo.AddFtueEventSeen(new FTUE.FtueEventDescriptor { IsHockeyEvent = true, HockeyEvent = e, GameId = i < thisGame ? 0 : 1, IsFinished = true });

            play.Do("tap Main/Screens/Home/Play", "wait 1", "tap Main/Lineup/Play", "wait 3", "tap NextFrameButton", "wait 1");
            // The user's health card is set to 70 before a move, so the low-energy hint has a
            // chance to show after the swap and the wait.
            Hockey.game._userHealthCard.SetHealthAmt(70);
            Swap(play, eGemType.Sniper);
            play.Do("wait 6");
            Assert.Equal(shown, play.Show().Contains("Highlighter/TutorialText: \"Your energy is low. Match energy gems!\""));
        }
    }

    [Fact]
    public void TheMatchShowsItsWordsAndTheCpuAttackPopUp()
    {
        using (var play = FirstRun())
        {
            // A league game whose CPU attacks the board at its first landed attack.
            var game = Game.mainScreen.currentMap.nextGame._gameInfo;
            // With the minimum and maximum cooldown both at 1, the CPU's board attack comes at its
            // first landed attack.
            game._cpuBoardAttackCooldownMin = game._cpuBoardAttackCooldownMax = 1;
            play.Do("tap Main/Screens/Home/Play", "wait 1", "tap Main/Lineup/Play", "wait 3");
            var word = Hockey.game._effectPopup.GetComponentInChildren<TMPro.TextMeshProUGUI>(true);
            var attack = Match3Board.board._blockerPopUp;
            // Up to 60 steps are played, until both the effect word and the attack pop-up's name
            // have text; while the pop-up animates, the board must take no input.
            for (int step = 0; step < 60 && (word.text == "" || attack.blockerName.text == ""); step++)
            {
                Step(play, play.Show(), "wait 1");
                if (attack.isAnimating) Assert.False(Match3Board.board.allowInput);
            }
            Assert.NotEqual("", word.text);
            Assert.NotEqual("", attack.blockerName.text);
            play.Do("wait 5");
            Assert.False(attack.isAnimating);
            Assert.True(Match3Board.board.allowInput);

            // A pass that opens during the next attack pauses it; the attack plays on once the pass ends.
            for (int step = 0; step < 60 && !attack.isAnimating; step++) Step(play, play.Show(), "wait 1");
            Assert.True(attack.isAnimating);
            Hockey.game.PlayPassingGame(Hockey.game._puckCooldownCard);
            // The passing game is played through, for at most 10 steps, before the paused attack
            // is expected to end and give input back to the board.
            for (int step = 0; step < 10 && Hockey.game._passingGame.isActiveAndEnabled; step++) Step(play, play.Show(), "wait 2");
            play.Do("wait 5");
            Assert.False(attack.isAnimating);
            Assert.True(Match3Board.board.allowInput);
        }
    }

    [Fact]
    public void TheFirstLockerStoryGivesGemsOpensTheLockerAndEnds()
    {
        using (var play = FirstRun())
        {
            // The first league game won, with its locker in the first slot.
            Game.userInfo.SetGameResult(1, 0, GameInfo.eResult.WIN);
            // The locker earned by game 0 of map 1 is added as a promise chest, then the restart
            // lets the Preloader find it.
            Game.chestManager.AddPromiseChest(Game.rewardManager.GetRewardOfSpecifiedLockerId(1, 0, Game.userInfo.GetPlayersOwned()));
            play.Restart("Preloader");
            play.Do("wait 10");
            Assert.Contains(Story + ": \"You won a locker! Lockers take time to unlock.\"", play.Show());
            play.Do("tap NextFrameButton", "wait 1", "tap NextFrameButton", "wait 1");
            Assert.Contains("PopupWindow(Clone)/Title: \"Start Unlocking\"", play.Show());
            // The story's gem gift leaves the player at 18 gems, and the tutorial controller is
            // hidden once the story ends.
            Assert.Equal(18, Game.userInfo.gems);
            Assert.False(Game.Tutorial.tutController.gameObject.activeSelf);
        }
    }

    /// <summary>A first run led through its team story: the home screen of the first league.</summary>
    static GameRun FirstRun()
    {
        var play = new GameRun("Preloader");
        // The name is typed and confirmed without choosing a logo or color, which still passes the
        // team story.
        play.Do("wait 10", "tap NextFrameButton", "type NameInput Sharks", "tap Confirm", "wait 1", "tap NextFrameButton", "wait 1");
        return play;
    }

    /// <summary>Runs the commands, then plays on as the player would until the next scene's first screen after a
    /// match (the match itself and what Main shows before it); returns all the screens shown.</summary>
    static string Play(GameRun play, params string[] commands)
    {
        play.Do(commands);
        var seen = new System.Text.StringBuilder();
        bool matched = false;
        // At most 200 steps are taken. A step counts as a match step once the board exists, and
        // the first screen after the board is gone ends the loop; that screen is added to the
        // result before the loop breaks.
        for (int step = 0; step < 200; step++)
        {
            var screen = play.Show();
            seen.Append(screen);
            if (Match3Board.board != null) matched = true;
            else if (matched) break;
            Step(play, screen);
        }
        return seen.ToString();
    }

    /// <summary>One thing the player does on the screen shown: Next on a dialogue, story or hint, the tutorial's
    /// highlighted gem or swap, a shot, save or pass, or a swap on the board; returns the screen after it.</summary>
    static string Step(GameRun play, string screen, string wait = "wait 6")
    {
        // The aim offsets are used in turn, eight of them, through a counter shared by every call
        // in every test, so a missed shot or save is followed by a different angle.
        var aim = new[] { 0, 60, 120, -60, 200, -120, 90, 30 }[tries++ % 8];
        // The order of checks matters: taps on dialogues, hints, chests and menus come before any
        // board action, and NextFrameButton is checked late, so a screen with a more specific
        // prompt is answered with that prompt first.
        if (screen.Contains("Dialogue/Next:")) play.Do("tap DialogueBox/Dialogue/Next", "wait 2");
        else if (screen.Contains("FtuePanel/Ok:")) play.Do("tap FtuePanel/Ok", "wait 1");
        else if (screen.Contains("Highlighter/NextButton:")) play.Do("tap Highlighter/NextButton", "wait 1");
        else if (screen.Contains("TutorialText: \"TUT_1_BREAKAWAY\"")) play.Do("tap Highlighter/ViewPort", "wait 2");
        else if (screen.Contains("ChestOpen/Tap:")) play.Do("tap ChestOpen/Tap", "wait 1");
        else if (screen.Contains("FocusWrapper/Player ID") && screen.Contains("/Menu/Use:")) play.Do("tap " + Line(screen, "/Menu/Use:", ""), "wait 1");
        else if (screen.Contains("swap out.")) play.Do("tap " + Line(screen, "LineGrid/PlayerCard(Clone)", ": [button]"), "wait 1");
        else if (screen.Contains("NextFrameButton:")) play.Do("tap NextFrameButton", "wait 2");
        else if (Match3Board.board == null) play.Do("wait 1");
        else if (Hockey.game._shootingGame.isActiveAndEnabled) play.Do("wait 0.5", "drag Board/ShootingGame " + aim + " 400", "wait 4");
        else if (Hockey.game._goalieGame.isActiveAndEnabled) play.Do("wait 0.5", "drag Board/GoalieGame " + aim + " 0", "wait 4");
        else if (Hockey.game._passingGame.isActiveAndEnabled) play.Do("wait 0.5", "drag Board/PassingGame " + aim + " 300", "wait 4");
        else { Swap(play, screen.Contains("TUT_0_MATCH3_SNIPER") ? eGemType.Sniper : eGemType.Puck); play.Do(wait); }
        // The screen is read again after the action and its waits, so the caller sees what the
        // action led to.
        return play.Show();
    }
    /// <summary>
    /// The counter is static and never reset, so each test's aim sequence depends on how many steps
    /// earlier tests took.
    /// </summary>
    static int tries;

    /// <summary>The path of the first object shown whose line holds both parts.</summary>
    static string Line(string screen, string part, string and)
    {
        // Lines are searched top to bottom and the first one holding both parts is used; if none
        // holds them, First throws.
        var line = screen.Split('\n').First(l => l.Contains(part) && l.Contains(and));
        // The path is the text before the first colon of the line.
        return line.Substring(0, line.IndexOf(':'));
    }

    /// <summary>The typed drag of a swap that makes a run of the given gem if there is one, else of any run.</summary>
    static void Swap(GameRun play, eGemType type)
    {
        var board = Match3Board.board;
        // The swaps are tried on a snapshot of the gem keys, so the real board is not changed
        // while searching.
        var keys = board.SnapshotKeys(out var movable);
        int w = keys.GetLength(0), h = keys.GetLength(1);
        // At gives -1 for any cell off the board, which never equals a gem's key, so Reach stops
        // at the edges.
        int At(int x, int y) { return x < 0 || y < 0 || x >= w || y >= h ? -1 : keys[x, y]; }
        // Reach counts how many cells in a row, going from the given cell in direction (dx, dy),
        // share its key.
        int Reach(int x, int y, int dx, int dy) { int n = 0; while (At(x + (n + 1) * dx, y + (n + 1) * dy) == keys[x, y]) n++; return n; }
        // A cell makes a run when it has a key of 0 or more, matches the type unless any is set,
        // and has at least two like neighbours in its row or in its column. For example, a key
        // with one like neighbour on each side counts 1 + 1 = 2.
        bool Run(int x, int y, bool any) { return keys[x, y] >= 0 && (any || keys[x, y] == (int)type) && (Reach(x, y, 1, 0) + Reach(x, y, -1, 0) >= 2 || Reach(x, y, 0, 1) + Reach(x, y, 0, -1) >= 2); }
        // The first pass looks only for runs of the given type; the second pass takes any run, and
        // is reached only when the first pass finds no swap.
        foreach (var any in new[] { false, true })
            for (int x = 0; x < w; x++)
                for (int y = 0; y < h; y++)
                    foreach (var (nx, ny) in new[] { (x + 1, y), (x, y + 1) })
                    {
                        // Only the right and lower neighbours are tried, which covers each
                        // adjacent pair once; pairs with an unmovable gem or with equal keys are
                        // skipped.
                        if (nx >= w || ny >= h || !movable[x, y] || !movable[nx, ny] || keys[x, y] == keys[nx, ny]) continue;
                        (keys[x, y], keys[nx, ny]) = (keys[nx, ny], keys[x, y]);
                        // The pair is swapped, both cells are tested for a run, then the pair is
                        // swapped back, so the snapshot is left unchanged for later tries.
                        bool run = Run(x, y, any) || Run(nx, ny, any);
                        (keys[x, y], keys[nx, ny]) = (keys[nx, ny], keys[x, y]);
                        if (!run) continue;
                        var gem = board.boardData[x][y];
                        // The drag is the offset between the two board positions, scaled by the
                        // gem's world scale on x.
                        var step = (board.GetPositionFromBoardPos(new Vector2(nx, ny)) - board.GetPositionFromBoardPos(new Vector2(x, y))) * gem.transform.lossyScale.x;
                        play.Do("drag " + TextScreen.PathOf(gem.gameObject) + " " + step.x + " " + step.y);
                        // Only the first swap found is dragged; if no swap makes a run, nothing is
                        // done.
                        return;
                    }
    }
}
