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

    // ---- helpers ---------------------------------------------------------------------------------------------

    /// <summary>The player's typed drag of a gem that makes a run (the first such swap on the board).</summary>
    static void Move(GameRun play)
    {
        var board = Match3Board.board;
        var keys = board.SnapshotKeys(out var movable);
        var (a, b) = Match3Board.FindMove(keys, movable).Value;
        var gem = board.boardData[a.x][a.y];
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
