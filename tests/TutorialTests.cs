// The tutorial played through its own code from the Preloader: the story panels of Main and the alerts, the two
// tutorial matches and the first-time hints of the Board scene, driven by typed commands.
using System;
using System.IO;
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
        Engine.LoadSceneNow("Preloader");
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
            play.Do("tap NextFrameButton", "wait 1");
            Assert.Contains(Story + ": \"Type your team name.\"", play.Show());
            play.Do("type NameInput Sharks", "tap Logo1", "tap Color2", "tap Confirm", "wait 1");
            Assert.Contains(Story + ": \"Your team is ready. Win games to reach the playoffs!\"", play.Show());
            play.Do("tap NextFrameButton", "wait 1");
            Assert.True(Game.tutManager.isEndOfTutorial());

            play.Do("tap Settings", "wait 1", "tap Help");
            foreach (var panel in new[] { "Swap gems", "", "" }) { Assert.Contains(Story + ": \"" + panel, play.Show()); play.Do("tap NextFrameButton"); }
            play.Do("tap Settings", "wait 1", "tap Credits");
            Assert.Contains(Story + ": \"Thanks for playing!\"", play.Show());
            Assert.Empty(Engine.Exceptions);
        }
    }

    [Fact]
    public void AStorySeenIsNotPlayedAgain()
    {
        using (var play = PastTheTutorial())
        {
            play.Do("tap NextFrameButton", "tap SOCIAL", "wait 1");
            Assert.Contains(Story + ": \"", play.Show());
            play.Do("tap NextFrameButton", "wait 1");
            Assert.DoesNotContain(Story, play.Show());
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
            Assert.Equal(1, PlayerPrefs.GetInt("ALERT_REWARD"));
            Assert.Equal(0, PlayerPrefs.GetInt("ALERT_MESSAGE"));
            Assert.Equal(0, PlayerPrefs.GetInt("ALERT_ACTION"));

            play.Restart("Preloader");
            play.Do("wait 10");
            Assert.DoesNotContain(Story, play.Show());
        }
    }

    [Theory]
    [InlineData(true, true, true, "You finished the final league!")]
    [InlineData(false, true, true, "Champions!|Welcome to the East Senior League!|The teams here are tougher.")]
    [InlineData(false, false, true, "You advance to the next league!|Welcome to the East Senior League!|The teams here are tougher.")]
    [InlineData(false, false, false, "Not enough XP to advance.|The teams here are tougher.")]
    public void ALeagueEndPlaysTheStoriesOfItsOutcome(bool final, bool win, bool levelUp, string panels)
    {
        using (var play = PastTheTutorial())
        {
            play.Do("tap NextFrameButton");
            Game.userInfo.hiUnlockedMapIdx = 2;
            Game.Tutorial.HandleLeagueStart(2, final, win, levelUp);
            foreach (var panel in panels.Split('|'))
            {
                Assert.Contains(Story + ": \"" + panel, play.Show());
                play.Do("tap NextFrameButton");
            }
            Assert.DoesNotContain(Story, play.Show());
        }
    }
}
