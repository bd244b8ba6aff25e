using Xunit;

public class StartTests
{
    [Fact]
    public void TheStartRunsThePlayerLoopUntilQuit()
    {
        using (var play = new GameRun("EmptyScene"))
        {
            Assert.Equal("--", play.Show().Trim());
            Assert.False(UnityEngine.TextScreen.Execute("quit", new System.IO.StringWriter()));
        }
    }
}
