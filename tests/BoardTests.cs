// The match-3 board played through its own code: a game hub from the Preloader, then the board part of the Board
// scene with no metagame, gem layouts set with ReplaceGem, and swaps made by the player's typed drag.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class BoardTests
{
    // A layout with no run and no move: every row holds seven different colours, and a column repeats one only
    // seven rows apart.
    static int Plain(int x, int y) { return (x + 3 * y) % 7; }
    static readonly eGemType Heart = Match3Board.COLOUR_TYPES[6];

    [Fact]
    public void ASwapThatMakesARunOfThreeClearsItAndRefillsTheColumns()
    {
        using (var play = Start(out var board))
        {
            Layout(board, (x, y) => x == 1 && y == 0 || x == 2 && y == 0 ? 6 : Plain(x, y));
            var seen = Watch(board, out var added);
            var dropped = board.boardData[3][2];
            Drag(play, board, 3, 1, 0, -1);
            for (int frame = 0; frame < 100 && added.Count == 0; frame++) Engine.Run(0.02f);

            // The first drop and refill, before any cascade the new gems may make.
            Assert.Equal("H 1,0 2,0 3,0 | 1,0 2,0 3,0", seen[0]);
            Assert.Same(dropped, board.boardData[3][1]);
            Assert.Equal(new[] { "1,8", "2,8", "3,8" }, added);
            play.Do("wait 5");
            AssertSettled(board);
        }
    }

    [Fact]
    public void ASwapThatMakesNoRunIsUndone()
    {
        using (var play = Start(out var board))
        {
            Layout(board, Plain);
            var seen = Watch(board, out var added);
            Match3Gem a = board.boardData[3][3], b = board.boardData[4][3];
            Drag(play, board, 3, 3, 1, 0);
            play.Do("wait 5");

            Assert.Same(a, board.boardData[3][3]);
            Assert.Same(b, board.boardData[4][3]);
            Assert.Equal(new Vector2(3, 3), a.boardPos);
            Assert.Empty(seen);
            Assert.Empty(added);
            Assert.False(board.isBusy);
        }
    }

    [Fact]
    public void AStripeCaughtInAMatchClearsItsLine()
    {
        using (var play = Start(out var board))
        {
            Layout(board, (x, y) => x == 1 && y == 0 || x == 2 && y == 0 ? 6 : Plain(x, y));
            board.ReplaceGem(1, 0, Heart, eGemBonusType.Stripe_V);
            var seen = Watch(board, out _);
            Drag(play, board, 3, 1, 0, -1);
            play.Do("wait 5");

            var column = Enumerable.Range(0, board._height).Select(y => "1," + y);
            Assert.StartsWith("H 1,0 2,0 3,0 | ", seen[0]);
            Assert.Subset(seen[0].Split(" | ")[1].Split(' ').ToHashSet(), column.ToHashSet());
            AssertSettled(board);
        }
    }

    [Fact]
    public void ABoardWithNoMoveLeftIsRebuiltWithOne()
    {
        using (var play = Start(out var board))
        {
            Layout(board, Plain);
            Assert.False(board.HasAvailableMove());
            board.DoMoveEnd(false);
            play.Do("wait 5");

            Assert.True(board.HasAvailableMove());
            AssertSettled(board);
        }
    }

    // ---- helpers ---------------------------------------------------------------------------------------------

    /// <summary>A first run to the home screen (the game hub the board plays sounds through), then the board.</summary>
    static GameRun Start(out Match3Board board)
    {
        var play = new GameRun("Preloader");
        play.Do("wait 10");
        Engine.RegisterScene("Board", () => Scenes.BuildBoardPart());
        Engine.LoadSceneNow("Board");
        play.Do("wait 1");
        board = Match3Board.board;
        Assert.NotNull(board);
        AssertSettled(board);
        return play;
    }

    static void Layout(Match3Board board, System.Func<int, int, int> colour)
    {
        for (int x = 0; x < board._width; x++)
            for (int y = 0; y < board._height; y++)
                board.ReplaceGem(x, y, Match3Board.COLOUR_TYPES[colour(x, y)], eGemBonusType.None);
        Assert.Empty(Match3Board.FindRuns(board.SnapshotKeys(out _)));
    }

    /// <summary>Each result as "H|V cells..." per set, then " | " and the cells it cleared; and the new gems' cells.</summary>
    static List<string> Watch(Match3Board board, out List<string> added)
    {
        var seen = new List<string>();
        var news = added = new List<string>();
        string Cell(Match3Gem g) => g.boardPos.x + "," + g.boardPos.y;
        board.DidMatch3Listeners += r => seen.Add(string.Join(" ", r.allSets.Select(s => (s._isHorizontal ? "H " : "V ")
            + string.Join(" ", s._gems.Select(Cell)))) + " | " + string.Join(" ", r.affectedGems.Select(Cell)));
        board.DidAddNewGemToBoardListeners += e => news.Add(e.GameObjectToHightlight.GetComponent<Match3Gem>() is var g ? Cell(g) : "");
        return seen;
    }

    /// <summary>The player's typed drag of the gem at (x, y) onto its neighbour.</summary>
    static void Drag(GameRun play, Match3Board board, int x, int y, int dx, int dy)
    {
        var gem = board.boardData[x][y];
        var step = board.GetPositionFromBoardPos(new Vector2(x + dx, y + dy)) - board.GetPositionFromBoardPos(new Vector2(x, y));
        var scale = gem.transform.lossyScale;
        play.Do("drag " + TextScreen.PathOf(gem.gameObject) + " " + step.x * scale.x + " " + step.y * scale.y);
    }

    static void AssertSettled(Match3Board board)
    {
        Assert.False(board.isBusy);
        for (int x = 0; x < board._width; x++)
            for (int y = 0; y < board._height; y++)
            {
                Match3Gem gem = board.boardData[x][y];
                Assert.True(gem != null && gem.gameObject.activeSelf, "empty slot " + x + "," + y);
                Assert.Equal(new Vector2(x, y), gem.boardPos);
            }
        Assert.Empty(Match3Board.FindRuns(board.SnapshotKeys(out _)));
        Assert.Empty(Engine.Exceptions);
    }
}
