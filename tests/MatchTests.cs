// A league game played through the program's own scenes past the tutorial: the home screen's Play, the lineup's
// Play, the Board scene with Hockey on the match-3 board, the minigames, the game over screen and back to the map,
// driven by typed commands.
using System.Linq;
using UnityEngine;
using Xunit;

public class MatchTests
{
    /// <summary>
    /// The three results the shooting and goalie games may end in; the tests accept any of them and
    /// only check that a Goal, and nothing else, moves the score.
    /// </summary>
    static readonly Minigame.eMinigameResult[] Shots = { Minigame.eMinigameResult.Goal, Minigame.eMinigameResult.Save, Minigame.eMinigameResult.Miss };

    [Fact]
    public void ADragIsATurnOfHockeyAndTheTappedCpuCardTakesTheAttack()
    {
        using (var play = StartMatch())
        {
            var hockey = Hockey.game;
            // The card in the RW position is fetched first so the tap on the CpuRW path can be
            // checked to pick that same object as the user's target.
            PlayerCard target = hockey._cpuPlayerCards.First(c => c._playerInfo.currentPosType == PlayerInfo.ePosType.RW);
            play.Do("tap Board/Hockey/CpuCardParent/CpuRW");
            Assert.Same(target, hockey.userTargetCard);

            int turns = 0;
            // Each turn is one typed move and four seconds of play, capped at 8 so a target that
            // never takes a hit fails the assert below instead of looping; turns counts the moves
            // for the clock check.
            while (target.currentHealth == target.maxHealth && turns < 8) { Move(play); play.Do("wait 4"); turns++; }
            Assert.True(target.currentHealth < target.maxHealth);
            // Each turn takes 90 seconds off a 20 minute period, so after 2 turns the expected
            // text is 20:00 - 3:00 = "17:00". Only the seconds are padded to two digits, so 5
            // minutes 30 would be "5:30".
            var clock = System.TimeSpan.FromMinutes(20) - System.TimeSpan.FromSeconds(90 * turns);
            Assert.Contains("Board/Scoreboard/TimeText: \"" + clock.Minutes + ":" + clock.Seconds.ToString("00") + "\"", play.Show());

            // Two cards' hits in flight to one card at once: each lands once, to the health booked when they set off.
            if (play.Show().Contains("FtuePanel/Ok:")) play.Do("tap FtuePanel/Ok");
            // Another active CPU card, so the two hits land on a card the turns above did not aim
            // at.
            var other = hockey.activeCpuCards.First(c => c != target);
            hockey._userPlayerCards[0].AttackCard(other, 5);
            hockey._userPlayerCards[1].AttackCard(other, 7);
            // Read straight after both attacks set off and before either lands, so it already
            // counts both; the card's current health must then land on exactly this value, and not
            // below it, which would mean a hit counted twice.
            var booked = other.pendingHealth;
            Assert.True(booked < other.currentHealth);
            play.Do("wait 3");
            Assert.Equal(booked, other.currentHealth);
            // Checked last so that an exception thrown inside the scene's own code fails the test
            // even when every assert passed.
            Assert.Empty(Engine.Exceptions);
        }
    }

    [Fact]
    public void EachMinigameEndsInAResultThatReachesTheScore()
    {
        using (var play = StartMatch())
        {
            var hockey = Hockey.game;
            // The puck meter, charged, starts the passing game in the neutral zone.
            hockey._puckCooldownCard.powerupCoolDown = 0;
            // The waits give the passing game time to open before the drag and time to end before
            // lastResult is read.
            play.Do("tap Board/PuckMeter/Powerup", "wait 2", "drag Board/PassingGame 0 400", "wait 6");
            var pass = hockey._passingGame.lastResult;
            // Any of the three results passes; the test checks that the game ended with a result,
            // not which one.
            Assert.Contains(pass, new[] { Minigame.eMinigameResult.PassSuccess, Minigame.eMinigameResult.PassFail, Minigame.eMinigameResult.Miss });
            play.Do("wait 8");

            // In the attacking zone it starts the shooting game.
            hockey.currentBattleZoneIdx = 1;
            hockey._puckCooldownCard.powerupCoolDown = 0;
            play.Do("tap Board/PuckMeter/Powerup", "wait 0.5", "drag Board/ShootingGame 60 400", "wait 6");
            var shot = hockey._shootingGame.lastResult;
            Assert.Contains(shot, Shots);
            // This assumes the passing play above left the home score at 0, so 1 here can only
            // come from this shot being a Goal.
            Assert.Equal(shot == Minigame.eMinigameResult.Goal ? 1 : 0, hockey.scoreInfo.homeScore);

            // A CPU sniper gem whose countdown runs out shoots on the user's goalie (placed away from the move's runs).
            var board = Match3Board.board;
            // .Value throws if the board has no swap that makes a run, so the test stops there
            // rather than placing the gem at random.
            var (a, b) = Match3Board.FindMove(board.SnapshotKeys(out var movable), movable).Value;
            // The distance of a cell from the nearer of the two swapped cells, counting diagonal
            // steps as one. For a=(2,3), b=(3,3) and cell (7,3): max(5,0)=5, max(4,0)=4, so 4.
            int Far(int x, int y) => System.Math.Min(System.Math.Max(System.Math.Abs(x - a.x), System.Math.Abs(y - a.y)), System.Math.Max(System.Math.Abs(x - b.x), System.Math.Abs(y - b.y)));
            // Cells are listed row by row, index i giving (i % width, i / width); with width 8,
            // i=19 is (3,2). OrderByDescending keeps ties in index order, so the earliest of the
            // farthest cells is chosen.
            var cell = Enumerable.Range(0, board._width * board._height).Select(i => (x: i % board._width, y: i / board._width)).OrderByDescending(c => Far(c.x, c.y)).First();
            board.ReplaceGem(cell.x, cell.y, eGemType.CPU_Sniper, eGemBonusType.None, 1);
            Move(play);
            // Polls in one-second waits and stops as soon as the goalie game opens, with 20
            // seconds at most.
            for (int i = 0; i < 20 && !hockey._goalieGame.isActiveAndEnabled; i++) play.Do("wait 1");
            Assert.True(hockey._goalieGame.isActiveAndEnabled);
            play.Do("drag Board/GoalieGame 0 100", "wait 10");
            var save = hockey._goalieGame.lastResult;
            Assert.Contains(save, Shots);
            // A Goal in the goalie game is the CPU scoring, so it shows up in the away score, not
            // the home one.
            Assert.Equal(save == Minigame.eMinigameResult.Goal ? 1 : 0, hockey.scoreInfo.awayScore);
            Assert.Contains("Board/Scoreboard/AwayScoreText: \"" + hockey.scoreInfo.awayScore + "\"", play.Show());
            Assert.Empty(Engine.Exceptions);
        }
    }

    [Fact]
    public void ADelayedPowerupDoesItsWorkAndTheBoardTakesTheNextMove()
    {
        using (var play = StartMatch())
        {
            var hockey = Hockey.game;
            var delayed = new[] { PlayerInfo.ePowerupType.AddColor, PlayerInfo.ePowerupType.AddPucks };
            var cards = hockey._userPlayerCards.Where(c => delayed.Contains(c._playerInfo._powerupType)).ToList();
            // Without this, a lineup with no such card would let the loop below pass without
            // testing anything.
            Assert.NotEmpty(cards);
            foreach (var card in cards)
            {
                card.powerupCoolDown = 0;
                // The path is built from the card's position, so a card at LW taps
                // Board/UserCards/UserLW/Powerup.
                play.Do("tap Board/UserCards/User" + card._playerInfo.currentPosType + "/Powerup");
                // A gem hint that shows meanwhile holds the board until its OK.
                for (int i = 0; i < 10 && Match3Board.board.isBusy; i++) play.Do(play.Show().Contains("FtuePanel/Ok:") ? "tap FtuePanel/Ok" : "wait 1");
                Assert.False(Match3Board.board.isBusy);
                // Taken before the move, so the clock having dropped afterwards shows the board
                // took the move and play went on.
                var clock = hockey.scoreInfo.remainingTime;
                Move(play);
                play.Do("wait 4");
                if (play.Show().Contains("FtuePanel/Ok:")) play.Do("tap FtuePanel/Ok", "wait 4");
                Assert.True(hockey.scoreInfo.remainingTime < clock);
            }
            Assert.Empty(Engine.Exceptions);
        }
    }

    [Fact]
    public void ALeagueGameIsPlayedToItsGameOverAndTheMapMovesOn()
    {
        using (var play = StartMatch())
        {
            PlayToGameOver(play);
            var result = Game.currentGameInfo.result;
            Assert.NotEqual(GameInfo.eResult.PENDING, result);
            var over = play.Show();
            // "You win!" is expected only for WIN; any other result is expected to show the
            // localised loss title.
            Assert.Contains("Board/GameOver/Title: \"" + (result == GameInfo.eResult.WIN ? "You win!" : LocalizationUtil.GetString("GAMEOVER_LOSS")) + "\"", over);
            bool won = result == GameInfo.eResult.WIN;
            // This also requires the account made by PastTutorial to hold no coins, so that a loss
            // leaves coins at 0.
            Assert.Equal(won, Game.userInfo.coins > 0);
            // Exactly one non-null chest slot after a win and none after a loss.
            Assert.Equal(won, Game.chestManager.pendingChests.Count(c => c != null) == 1);

            play.Do("tap Board/GameOver/Continue", "wait 3");
            var home = play.Show();
            // PastTutorial(0) leaves no league results, so the record after this one game is 1-0
            // or 0-1.
            Assert.Contains("Main/Screens/Home/NextGame/UserWins: \"" + (won ? 1 : 0) + "\"", home);
            Assert.Contains("Main/Screens/Home/NextGame/UserLosses: \"" + (won ? 0 : 1) + "\"", home);
            Assert.Contains("Main/Screens/Home/NextGame/OppTeamName: \"Calgary Stampede\"", home);
            // Map 1 is the league after the tutorial's map 0, and game 0 is the one just played.
            Assert.Equal(result, Game.userInfo.GetGameResult(1, 0));
            Assert.Empty(Engine.Exceptions);
        }
    }

    [Fact]
    public void TheSeasonsLastGameLeadsIntoThePlayoffsAndTheirEndToTheReward()
    {
        // Games 0 to 2 of map 1 are already won, so this Play starts game 3, the last of the
        // season, after which playoff mode must be on.
        using (var play = PastTutorial(3))
        {
            play.Do("tap Main/Screens/Home/Play", "wait 1", "tap Main/Lineup/Play", "wait 2");
            Assert.Equal(3, Game.currentGameInfo._id);
            PlayToGameOver(play);
            play.Do("tap Board/GameOver/Continue", "wait 3");

            Assert.True(Game.instance._isPlayoffMode);
            var playoff = Game.mainScreen.currentMap.nextGame;
            // The next game on the map must be one of the playoff games, not a league game.
            Assert.Contains(playoff._gameInfo, Game.mainScreen.currentMap._playoffGameInfos);
            play.Do("tap Main/Screens/Home/Play", "wait 1", "tap Main/Lineup/Play", "wait 2");
            PlayToGameOver(play);
            var result = Game.currentGameInfo.result;
            play.Do("tap Board/GameOver/Continue", "wait 3");
            bool won = result == GameInfo.eResult.WIN;
            // Counts for map 1 after a single playoff game: one win or one loss.
            Assert.Equal(won ? 1 : 0, Game.userInfo.GetTotalPlayoffWinsForMap(1));
            Assert.Equal(won ? 0 : 1, Game.userInfo.GetTotalPlayoffLossesForMap(1));
            Assert.Empty(Engine.Exceptions);

            // The other playoff game ends the same way (a saved result), and the next start finishes the playoffs:
            // the trophy or the consolation, the playoff reward revealed, then the next league or the season again.
            var other = Game.mainScreen.currentMap._playoffGameInfos.First(g => g._id != Game.currentGameInfo._id);
            // The other playoff game gets the same result as the one played, and is saved before
            // the restart so the next start reads both.
            Game.userInfo.AddPlayoffGameResult(1, other._id, result);
            Game.userInfo.SaveUserInfo();
            play.Restart("Preloader");
            play.Do("wait 10");
            Assert.Contains("Main/PlayoffWin", play.Show());
            int coins = Game.userInfo.coins;
            // A win is taken by tapping the trophy, a loss by passing the story frame that shows
            // instead.
            play.Do(won ? "tap Main/PlayoffWin" : "tap NextFrameButton", "wait 1");
            // Taps the chest screen until it closes, at most 30 times, so every reward in it is
            // revealed and paid.
            for (int i = 0; i < 30 && Game.mainScreen._chestOpenScreen.gameObject.activeSelf; i++) play.Do("tap Main/ChestOpen/Tap", "wait 2");
            Assert.True(Game.userInfo.coins > coins);
            // A win unlocks map 2 and the next league's name; a loss leaves map 1 and its league
            // to be played again.
            Assert.Equal(won ? 2 : 1, Game.userInfo.hiUnlockedMapIdx);
            Assert.Contains("Main/Screens/Home/LeagueName: \"" + (won ? "EAST SENIOR LEAGUE" : "WEST JUNIOR LEAGUE") + "\"", play.Show());
            Assert.False(Game.instance._isPlayoffMode);
            Assert.Empty(Engine.Exceptions);
        }
    }

    [Fact]
    public void APlayoffRewardLeftOnItsPopupWaitsThroughALockerOpenedMeanwhileAndIsGivenOnce()
    {
        using (var play = PastTutorial(4))
        {
            // Both playoff games are saved as won before the restart, so that start shows the
            // playoff win popup.
            foreach (var game in Game.mainScreen.currentMap._playoffGameInfos) Game.userInfo.AddPlayoffGameResult(1, game._id, GameInfo.eResult.WIN);
            Game.userInfo.levelXp = 40;
            Game.userInfo.gems = 100;
            Game.userInfo.SaveUserInfo();
            play.Restart("Preloader");
            // Gold bought in the store while the trophy waits: its locker's end leaves the league as it is.
            play.Do("wait 10", "tap NextFrameButton", "tap STORE", "wait 6", "tap GoldLayout/StoreItem(Clone)#1/Buy", "tap PopupWindow(Clone)/Confirm");
            StoreTests.Reveal(play);
            // Still map 1: the store purchase's reveal must not take over the trophy's move to the
            // next league.
            Assert.Equal(1, Game.userInfo.hiUnlockedMapIdx);
            Assert.Contains("Main/PlayoffWin", play.Show());

            // The trophy's tap gives the gold it reveals, once, and then the next league starts.
            int coins = Game.userInfo.coins;
            play.Do("tap NextFrameButton", "tap Main/PlayoffWin");
            var shown = StoreTests.Reveal(play);
            // The revealed text must match the coin gain since the tap: going from 500 to 1500
            // coins expects "+1000", so a reward paid twice would not match.
            Assert.Contains("\"Gold\" \"+" + (Game.userInfo.coins - coins) + "\"", shown);
            Assert.Equal(2, Game.userInfo.hiUnlockedMapIdx);
            Assert.Empty(Engine.Exceptions);
        }
    }

    [Fact]
    public void ASeasonThatMissesThePlayoffsIsPlayedAgainAndSaysSoOnce()
    {
        using (var play = PastTutorial(0))
        {
            // The debug menu's "Loose next game" four times ends the season without the playoffs.
            play.Do("tap NextGame/Settings", "wait 1", "tap Settings(Clone)/Debug", "tap gui#5", "tap gui#5", "tap gui#5", "tap gui#5");
            Assert.Contains("StoryText: \"You missed the playoffs.", play.Show());
            // Game 3 of map 1 stays unplayed when the season ends this way.
            Assert.Equal(GameInfo.eResult.PENDING, Game.userInfo.GetGameResult(1, 3));
            play.Do("tap NextFrameButton", "tap gui#6");
            // Once the story is passed the season starts over: game 0 reads WIN again and the
            // missed-playoffs text is gone, so it was shown once.
            Assert.Equal(GameInfo.eResult.WIN, Game.userInfo.GetGameResult(1, 0));
            Assert.DoesNotContain("You missed the playoffs.", play.Show());
        }
    }

    // ---- rules -----------------------------------------------------------------------------------------------

    [Fact]
    public void ALethalAttackRemovesTheCardFromPlay()
    {
        using (var play = StartMatch())
        {
            var hockey = Hockey.game;
            var target = hockey.activeCpuCards[0];
            // Health of 1 with the card as the user's target, so the steps below should finish it
            // within their cap.
            target.SetHealthAmt(1f);
            hockey.SetTargetCardForUser(target);
            int turns = 0;
            // The post-increment lets the loop run at most 12 steps: turns is 0 through 11 when
            // compared.
            while (target.isAlive && turns++ < 12) { Step(play); play.Do("wait 2"); }
            Assert.False(target.isAlive);
            // A dead card must leave the active list and stop being the user's target.
            Assert.DoesNotContain(target, hockey.activeCpuCards);
            Assert.NotSame(target, hockey.userTargetCard);
        }
    }

    [Fact]
    public void AGoalCountsAndPlayRestartsWithAFaceoff()
    {
        using (var play = StartMatch())
        {
            var hockey = Hockey.game;
            // The shooting game is started and then ended in code with a Goal, so no swipe is
            // needed for a scored shot.
            hockey.PlayShootingGame(hockey._userPlayerCards[0]);
            play.Do("wait 0.5");
            hockey._shootingGame.OnShotComplete(Minigame.eMinigameResult.Goal);
            play.Do("wait 4");
            Assert.Equal(1, hockey.scoreInfo.homeScore);
            Assert.Contains("Board/Scoreboard/HomeScoreText: \"1\"", play.Show());
            // The faceoff puts play back in zone 0 with the puck at 0 and all three CPU positions,
            // C, LW and RW, back on the ice.
            Assert.Equal(0, hockey.currentBattleZoneIdx);
            Assert.Equal(0f, hockey.puckZ);
            Assert.Equal(new[] { PlayerInfo.ePosType.C, PlayerInfo.ePosType.LW, PlayerInfo.ePosType.RW },
                hockey.activeCpuCards.Select(c => c._playerInfo.currentPosType).OrderBy(p => p));
            Assert.False(hockey._shootingGame.isActiveAndEnabled);
        }
    }

    [Fact]
    public void ATieAfterTheThirdPeriodIsDecidedByAShootout()
    {
        using (var play = StartMatch())
        {
            var hockey = Hockey.game;
            // Third period with 10 seconds left: regular time ends almost at once and, with the
            // score still level, the shootout decides the game.
            hockey.scoreInfo.period = 3;
            hockey.scoreInfo.remainingTime = System.TimeSpan.FromSeconds(10);
            PlayToGameOver(play);
            Assert.NotEqual(hockey.scoreInfo.homeScore, hockey.scoreInfo.awayScore);
            // A shootout adds one goal to the winner, so the totals differ by one and add up to 1
            // after a scoreless regulation.
            Assert.Equal(1, hockey.scoreInfo.homeScore + hockey.scoreInfo.awayScore);
            Assert.True(hockey.scoreInfo.numUserShootoutGoals + hockey.scoreInfo.numCpuShootoutGoals > 0);
            Assert.Equal(hockey.scoreInfo.homeScore == 1 ? GameInfo.eResult.WIN : GameInfo.eResult.LOSS, Game.currentGameInfo.result);
            Assert.Contains("Board/Scoreboard/PeriodText: \"SO\"", play.Show());
        }
    }

    [Fact]
    public void AGameLeftUnfinishedCountsAsALossAtTheNextStart()
    {
        using (var play = StartMatch())
        {
            // One move puts the game in progress, and the restart then leaves it unfinished.
            Move(play);
            play.Do("wait 4");
            play.Restart("Preloader");
            play.Do("wait 10");
            Assert.Equal(GameInfo.eResult.LOSS, Game.userInfo.GetGameResult(1, 0));
            Assert.Contains("Main/Screens/Home/NextGame/UserLosses: \"1\"", play.Show());
            // The record of the game in progress is cleared once it has been counted as a loss.
            Assert.False(Game.userInfo.anyRecordOfLastGame());
        }
    }

    // ---- helpers ---------------------------------------------------------------------------------------------

    /// <summary>Past the tutorial, the home screen's Play, then the lineup's Play: the Board scene with the match set up.</summary>
    static GameRun StartMatch()
    {
        var play = PastTutorial(0);
        play.Do("tap Main/Screens/Home/Play", "wait 1");
        Assert.Contains("Main/Lineup/Play", play.Show());
        play.Do("tap Main/Lineup/Play", "wait 2");
        Assert.NotNull(Hockey.game);
        // The board must hand its turns to this match's Hockey object.
        Assert.Same(Hockey.game, Match3Board.metagame);
        return play;
    }

    /// <summary>A first run, then the state the tutorial league leaves behind (its two games won, the next league
    /// unlocked, its stories seen) with the given number of the league's games won, and a second run to the home
    /// screen.</summary>
    static GameRun PastTutorial(int won)
    {
        // The first run creates the user's saved state, which is then edited and saved for the
        // second run to read.
        var play = new GameRun("Preloader");
        play.Do("wait 10");
        Game.userInfo.SetGameResult(0, 0, GameInfo.eResult.WIN);
        Game.userInfo.SetGameResult(0, 1, GameInfo.eResult.WIN);
        // Marks games 0 to won-1 of map 1 as won; with 0 the league starts with no results.
        for (int i = 0; i < won; i++) Game.userInfo.SetGameResult(1, i, GameInfo.eResult.WIN);
        Game.userInfo.hiUnlockedMapIdx = 1;
        // Saved before the restart, which resets the engine and reloads the state from disk.
        Game.userInfo.SaveUserInfo();
        // These story flags mark the stories as seen, so no story interrupts the second run's home
        // screen.
        foreach (var story in new[] { "FTMS", "FTMS_2", "FTCS" }) PlayerPrefs.SetInt(story, 1);
        play.Restart("Preloader");
        play.Do("wait 10");
        return play;
    }

    /// <summary>Plays on with typed commands until the game over screen shows.</summary>
    internal static void PlayToGameOver(GameRun play)
    {
        // Read once up front; the same screen object is then watched until it shows.
        var screen = Hockey.game._gameOverScreen;
        // At most 400 steps of at least two seconds each, so a game that never ends fails the
        // assert instead of hanging.
        for (int i = 0; i < 400 && !screen.gameObject.activeSelf; i++) Step(play);
        Assert.True(screen.gameObject.activeSelf);
        play.Do("wait 3");
    }

    /// <summary>One typed step of play: Next or OK on a story or hint that holds the game, a swipe in the minigame
    /// that is on, else a move on the board.</summary>
    static void Step(GameRun play)
    {
        var hockey = Hockey.game;
        var shown = play.Show();
        // Checks run in this order: a story or hint that holds the game first, then the open
        // minigame, and only then a board move, made only while the board is not busy.
        if (shown.Contains("FtuePanel/Ok:")) play.Do("tap FtuePanel/Ok");
        else if (shown.Contains("NextFrameButton:")) play.Do("tap NextFrameButton");
        else if (shown.Contains("Highlighter/NextButton:")) play.Do("tap Highlighter/NextButton");
        else if (hockey._shootingGame.isActiveAndEnabled) play.Do("drag Board/ShootingGame 60 400");
        else if (hockey._goalieGame.isActiveAndEnabled) play.Do("drag Board/GoalieGame 0 100");
        else if (hockey._passingGame.isActiveAndEnabled) play.Do("wait 2", "drag Board/PassingGame 0 400");
        else if (!Match3Board.board.isBusy) Move(play);
        // Every step waits, so a step that did nothing still lets time pass.
        play.Do("wait 2");
    }

    /// <summary>The player's typed drag of a gem that makes a run (the first such swap on the board).</summary>
    static void Move(GameRun play)
    {
        var board = Match3Board.board;
        var keys = board.SnapshotKeys(out var movable);
        var (a, b) = Match3Board.FindMove(keys, movable).Value;
        // boardData is indexed [x][y], the same order FindMove uses for its cells.
        var gem = board.boardData[a.x][a.y];
        var step = board.GetPositionFromBoardPos(new Vector2(b.x, b.y)) - board.GetPositionFromBoardPos(new Vector2(a.x, a.y));
        var scale = gem.transform.lossyScale;
        // The board-space step is scaled per axis by the gem's lossyScale, so a step of (64, 0) at
        // scale 0.5 is typed as "drag <path> 32 0".
        play.Do("drag " + TextScreen.PathOf(gem.gameObject) + " " + step.x * scale.x + " " + step.y * scale.y);
    }
}
