// A league game played through the program's own scenes: the home screen's Play, the lineup's Play, the Board scene
// with Hockey on the match-3 board, the minigames, the game over screen and back to the map.
using System.Linq;
using UnityEngine;
using Xunit;

public class MatchTests
{
    [Fact]
    public void TheLineupsPlayStartsTheMatchAndADragIsATurnOfHockey()
    {
        using (var play = StartMatch())
        {
            var seen = 0;
            Match3Board.board.DidMatch3Listeners += r => seen++;
            Move(play);
            play.Do("wait 6");
            Assert.True(seen > 0);
            Assert.Contains("Board/Scoreboard/TimeText: \"18:30\"", play.Show());
            Assert.False(Match3Board.board.isBusy);
            Assert.Empty(Engine.Exceptions);
        }
    }

    [Fact]
    public void Scratch()
    {
        using (var play = StartMatch())
        {
            var hockey = Hockey.game;
            Debug.Output = System.Console.Out;
            int i = 0;
            for (; i < 600 && !hockey._gameOverScreen.gameObject.activeSelf; i++)
            {
                Step(play);
                if (i % 10 == 0) System.Console.WriteLine($"{i}: P{hockey.scoreInfo.period} {hockey.scoreInfo.remainingTime} {hockey.scoreInfo.homeScore}-{hockey.scoreInfo.awayScore} zone {hockey.currentBattleZoneIdx} cpu {hockey.activeCpuCards.Count} hp {hockey._userHealthCard.currentHealth} busy {Match3Board.board.isBusy}/{hockey.IsBusy()} input {Match3Board.board.allowInput} popup {Match3Board.board._blockerPopUp.isAnimating} games {hockey._shootingGame.isActiveAndEnabled}{hockey._shootingGame.lastResult}/{hockey._goalieGame.isActiveAndEnabled}{hockey._goalieGame.lastResult}/{hockey._passingGame.isActiveAndEnabled}{hockey._passingGame.lastResult}");
            }
            System.Console.WriteLine($"end {i}: P{hockey.scoreInfo.period} {hockey.scoreInfo.homeScore}-{hockey.scoreInfo.awayScore} result {Game.currentGameInfo.result}");
            play.Do("wait 5");
            System.Console.WriteLine(string.Join("\n", play.Show().Split('\n').Where(l => !l.Contains("Match3Board/Gem") && !l.Contains("Slider") && !l.Contains("Blocked"))));
            System.Console.WriteLine($"coins {Game.userInfo.coins} gems {Game.userInfo.gems} chests {string.Join(",", Game.chestManager.pendingChests.Select(c => c == null ? "-" : "C"))} wins {Game.userInfo.wins} lifetime {Game.userInfo.lifetimeWins}");
            play.Do("tap Board/GameOver/Continue", "wait 5");
            System.Console.WriteLine(string.Join("\n", play.Show().Split('\n').Where(l => l.Contains("Home") || l.Contains("Coins"))));
            System.Console.WriteLine($"coins {Game.userInfo.coins} chests {string.Join(",", Game.chestManager.pendingChests.Select(c => c == null ? "-" : "C"))} wins {Game.userInfo.wins} map1 {Game.userInfo.GetTotalRegularSeasonWinsForMap(1)} next {Game.mainScreen?.currentMap?.nextGame?._gameInfo._id}");
            foreach (var e in Engine.Exceptions) System.Console.WriteLine(e);
        }
    }

    // ---- helpers ---------------------------------------------------------------------------------------------

    /// <summary>One typed step of play: a swipe in the minigame that is on, else a move on the board.</summary>
    static void Step(GameRun play)
    {
        var hockey = Hockey.game;
        if (hockey._shootingGame.isActiveAndEnabled) play.Do("drag Board/ShootingGame 60 400");
        else if (hockey._goalieGame.isActiveAndEnabled) play.Do("drag Board/GoalieGame 0 100");
        else if (hockey._passingGame.isActiveAndEnabled) play.Do("wait 2", "drag Board/PassingGame 0 400");
        else if (!Match3Board.board.isBusy) Move(play);
        play.Do("wait 2");
    }

    /// <summary>The player's typed drag of a gem that makes a run (the first such swap on the board).</summary>
    static void Move(GameRun play)
    {
        var board = Match3Board.board;
        var keys = board.SnapshotKeys(out var movable);
        var (a, b) = Match3Board.FindMove(keys, movable).Value;
        var gem = board.boardData[a.x][a.y];
        System.Console.WriteLine($"move {a} {b} {gem._gemType}/{gem._bonusType} -> {board.boardData[b.x][b.y]._gemType}/{board.boardData[b.x][b.y]._bonusType} cur {board.currentMove._gem?.name} path {TextScreen.PathOf(gem.gameObject)} pos {gem.boardPos} active {gem.gameObject.activeInHierarchy}");
        var step = board.GetPositionFromBoardPos(new Vector2(b.x, b.y)) - board.GetPositionFromBoardPos(new Vector2(a.x, a.y));
        var scale = gem.transform.lossyScale;
        play.Do("drag " + TextScreen.PathOf(gem.gameObject) + " " + step.x * scale.x + " " + step.y * scale.y);
    }

    /// <summary>Past the tutorial, the home screen's Play, then the lineup's Play: the Board scene with the match set up.</summary>
    static GameRun StartMatch()
    {
        var play = PastTutorial();
        play.Do("tap Main/Screens/Home/Play", "wait 1");
        Assert.Contains("Main/Lineup/Play", play.Show());
        play.Do("tap Main/Lineup/Play", "wait 2");
        Assert.NotNull(Hockey.game);
        Assert.Same(Hockey.game, Match3Board.metagame);
        return play;
    }

    /// <summary>A first run, then the state the tutorial league leaves behind (its two games won, the next league
    /// unlocked, its stories seen), and a second run to the home screen.</summary>
    static GameRun PastTutorial()
    {
        var play = new GameRun("Preloader");
        play.Do("wait 10");
        Game.userInfo.SetGameResult(0, 0, GameInfo.eResult.WIN);
        Game.userInfo.SetGameResult(0, 1, GameInfo.eResult.WIN);
        Game.userInfo.hiUnlockedMapIdx = 1;
        Game.userInfo.SaveUserInfo();
        foreach (var story in new[] { "FTMS", "FTMS_2", "FTCS" }) PlayerPrefs.SetInt(story, 1);
        play.Restart("Preloader");
        play.Do("wait 10");
        return play;
    }
}
