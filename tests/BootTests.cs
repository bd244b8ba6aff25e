/*
 * Boots the game from the Preloader scene and checks a first run's sign-in: a user id stored in
 * PlayerPrefs, the home screen's texts and bottom menu, and a six-player lineup. Later tests show
 * a restart reusing that id, a server session taken by another device forcing a reload once the
 * alert is answered, and a refused device sign-in still reaching the home screen with no id
 * stored.
 */
using UnityEngine;
using Xunit;

public class BootTests
{
    /// <summary>
    /// PlayerPrefs key of the signed-in user's id; an empty value means no account was stored.
    /// </summary>
    const string UserKey = OnlineSystemPersistentStore.USER_ID;

    [Fact]
    public void AFirstRunSignsInAndShowsTheHomeScreenWithTheStartingTeam()
    {
        using (var play = new GameRun("Preloader"))
        {
            play.Do("wait 10");
            var screen = play.Show();
            Assert.Contains("Main/TopStrip/Coins/AmountLabel: \"0\"", screen);
            Assert.Contains("Main/Screens/Home/LeagueName: \"WEST JUNIOR LEAGUE\"", screen);
            Assert.Contains("Main/Screens/Home/NextGame/OppTeamName: \"Kelowna Lakers\"", screen);
            foreach (var menu in new[] { "STORE", "CARDS", "HOME", "SOCIAL", "CHALLENGES" })
                Assert.Contains("Main/BottomMenu/" + menu + ": [button]", screen);
            Assert.Equal(6, Game.userInfo.lineup.Count);
            Assert.False(string.IsNullOrEmpty(PlayerPrefs.GetString(UserKey)));
            Assert.Empty(Engine.Exceptions);
        }
    }

    [Fact]
    public void ASecondRunSignsInAsTheSameUser()
    {
        using (var play = new GameRun("Preloader"))
        {
            play.Do("wait 10");
            var user = PlayerPrefs.GetString(UserKey);
            // Restart keeps the same persistent folder, so an equal id shows the stored identity
            // was reused.
            play.Restart("Preloader");
            play.Do("wait 10");
            Assert.Equal(user, PlayerPrefs.GetString(UserKey));
            Assert.Contains("Main/Screens/Home/LeagueName", play.Show());
        }
    }

    [Fact]
    public void ASignInElsewhereEndsTheSessionAndTheAlertsTypedAnswerReloadsTheGame()
    {
        using (var play = new GameRun("Preloader"))
        {
            play.Do("wait 10");
            // Another device of the same player signs in: the server's session for the player is now its own.
            var store = System.Text.Json.Nodes.JsonNode.Parse(System.IO.File.ReadAllText(GameSparks.GSServer.StorePath));
            // Marks the player's server session as held by another device, so the client's next
            // request finds its own session gone.
            store["sessions"][PlayerPrefs.GetString(UserKey)] = "elsewhere";
            System.IO.File.WriteAllText(GameSparks.GSServer.StorePath, store.ToJsonString());
            var game = Game.instance;
            play.Do("tap SOCIAL", "wait 3");
            Assert.Same(game, Game.instance);
            // The same Game instance until the alert is answered and a new one after it shows the
            // answer reloaded the game.
            play.Do("alert", "wait 10");
            Assert.NotSame(game, Game.instance);
            Assert.Contains("Main/Screens/Home/LeagueName", play.Show());
        }
    }

    [Fact]
    public void ARefusedSignInLeavesTheGameOfflineWithNoAccount()
    {
        // No scene yet, so the refusal is in place before the Preloader signs in.
        using (var play = new GameRun())
        {
            GameSparks.GSServer.RefuseDeviceSignIn = "UNRECOGNISED";
            Engine.LoadSceneNow("Preloader");
            play.Do("wait 30");
            Assert.True(string.IsNullOrEmpty(PlayerPrefs.GetString(UserKey)));
            Assert.Contains("Main/Screens/Home/LeagueName", play.Show());
        }
    }
}
