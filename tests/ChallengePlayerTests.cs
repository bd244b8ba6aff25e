// The player's side of challenges run through the Main scene's Challenges screen by typed commands: browsing the live
// challenges, the detail and its join rules, the lineup and its level cap, matchmaking from the strength leaderboard,
// the matchup hub, a game played on the Board to its game over and its result sent (or kept offline), the bonus and
// the prize, and the error panel. Challenges are saved as the admin tool saves them.
using System;
using System.Collections.Generic;
using System.Linq;
using GameSparks.Api.Requests;
using GameSparks.Core;
using UnityEngine;
using Xunit;

public class ChallengePlayerTests
{
    /// <summary>
    /// Read once, in Unix seconds; Cup sets its start and end dates as offsets from it.
    /// </summary>
    static readonly long Now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    /// <summary>
    /// Opens the first challenge card and joins it; the tests that go on to matchmaking append the
    /// lineup confirm and a wait.
    /// </summary>
    static readonly string[] Join = { "tap ChallengeCard(Clone)", "wait 1", "tap JoinDetail/Join", "wait 3" };

    /// <summary>
    /// By default a challenge is global, started an hour ago and ending in 86400 s. It has one
    /// game, allows one loss, has a level cap of 10, and gives a 100-gem bonus at the first win.
    /// </summary>
    static Challenge Cup(string name = "Winter Cup", string region = "global", long start = -3600, long end = 86400, int games = 1)
    {
        // EntranceCost gives the fee of each entry in turn: the first is free and the second costs
        // 50. A fresh Id keeps challenges apart on the server.
        return new Challenge
        {
            Id = Guid.NewGuid().ToString(), DisplayName = name, Description = "WINTER_DESC", Region = region,
            StartDate = Now + start, EndDate = Now + end,
            GameMode = new GameMode
            {
                NumberOfGames = games, MaxLossesPermitted = 1, NumberOfRounds = 1,
                ChallengeDifficulty = new ChallengeDifficulty { LevelCap = 10 },
                RewardParameters = new RewardParameters
                {
                    BaseLockerLeagueId = 1, BaseLockerId = 2, MinCoins = 100, MaxCoins = 500, MinCards = 2, MaxCards = 6,
                    MaxDiamonds = 10, CardRarityAllocationProbabilities = { 0.6, 0.3, 0.1 }, MinCardTypes = 3, MaxCardTypes = 4
                },
                Rewards = { new ChallengeReward { Id = "bonus-1", ReleaseAtGameWin = 1, BonusRewardType = BonusRewardType.GemsPrize, BonusRewardAmount = 100 } }
            },
            EntranceCriteria = new EntranceCriteria { EntranceCost = { 0, 50 } }
        };
    }

    /// <summary>A fresh server; the admin account saves the challenges (CHALLENGES_Update, as the admin tool sends it).</summary>
    static GameRun Server(params Challenge[] challenges)
    {
        // Registering makes the admin account, and the updates that follow are sent under it.
        var play = new GameRun("ChallengeAdmin");
        play.Do("tap Register");
        // Each challenge is sent as its own update, serialised by JsonUtility.
        foreach (var c in challenges) Admin("CHALLENGE", JsonUtility.ToJson(c));
        return play;
    }

    static void Admin(string path, string json)
    {
        // The reply arrives through the callback, which fails the test if the server reports
        // errors.
        new LogEventRequest().SetEventKey("CHALLENGES_Update").SetEventAttribute("PATH", path)
            .SetEventAttribute("VAL", new GSRequestData(json)).Send(r => Assert.False(r.HasErrors));
    }

    /// <summary>A run of the game on a device (its own persistent folder), at the home screen.</summary>
    static void Device(GameRun play, string device = "persistent")
    {
        // The device name picks the persistent folder, so each device keeps its own saved data
        // while the server stays shared.
        play.Restart("Preloader", device);
        play.Do("wait 10");
    }

    /// <summary>Other devices whose lineups are on the strength leaderboard, as a lineup change sends them.</summary>
    static void Opponents(GameRun play, int count)
    {
        for (int i = 0; i < count; i++)
        {
            Device(play, "opponent" + i);
            // Logo 2 and colour 3 come back as the opponent's LogoId and JerseyId in the
            // matchmaking test.
            Game.userInfo.userLogoName = 2;
            Game.userInfo.userColorName = 3;
            // The wait lets the leaderboard submission reach the server before the next device
            // starts.
            Game.userInfo.SubmitStrengthMetricToLeaderboard(true);
            play.Do("wait 1");
        }
    }

    /// <summary>The matchup as the server holds it (MATCHUP_Query).</summary>
    static MatchUp Sent(GameRun play, string matchupId)
    {
        MatchUp matchup = null;
        // The reply comes back through the callback, so the wait must let it land; with no reply
        // the method returns null.
        ChallengeNetworkManager.Execute<MatchupDto>("MATCHUP_Query", "VAL", matchupId, (ok, m, data, e) => matchup = data.Matchup);
        play.Do("wait 1");
        return matchup;
    }

    /// <summary>The player's device on the Challenges tab, after the opponents.</summary>
    static string Player(GameRun play, params string[] commands)
    {
        // Always the same device folder, so the player's entries and history carry over between
        // calls.
        Device(play);
        play.Do("tap CHALLENGES", "wait 2");
        play.Do(commands);
        return play.Show();
    }

    [Fact]
    public void Browse_ShowsTheLiveChallengesOfThisRegion_WithPriceAndPrizes()
    {
        var deleted = Cup("Deleted");
        deleted.IsDeleted = true;
        // Only the first cup is live for this client: the others are of another region, not yet
        // started, already ended or deleted.
        using (var play = Server(Cup(), Cup("Debug", "debug"), Cup("Ios", "ios"), Cup("Later", start: 3600), Cup("Over", end: -60), deleted))
        {
            var screen = Player(play);
            // Exactly one card node is listed.
            Assert.Single(screen.Split('\n'), l => l.EndsWith("ChallengeCard(Clone): [button]"));
            Assert.Contains("ChallengeCard(Clone)/Title: \"Winter Cup\"", screen);
            Assert.Contains("ChallengeCard(Clone)/PriceFree: \"FREE!\"", screen);
            Assert.Contains("ChallengeCard(Clone)/PrizeGold/PrizeGoldValue: \"", screen);
            Assert.Contains("ChallengeCard(Clone)/PrizeBonus/Text: \"BONUS\"", screen);
            // The cup ends 86400 s after Now, so the timer reads just under 24 hours.
            Assert.Contains("ChallengeCard(Clone)/Timer: \"23:", screen);
            Assert.Empty(Engine.Exceptions);
        }
    }

    [Fact]
    public void Join_TakesNoFeeTheFirstTime_RecordsTheEntry_OpensTheLineup()
    {
        var cup = Cup();
        using (var play = Server(cup))
        {
            var screen = Player(play, "tap ChallengeCard(Clone)", "wait 1");
            Assert.Contains("JoinDetail/TypeDescription: \"WINTER_DESC\"", screen);
            Assert.Contains("JoinDetail/MinPrizeGold/MinPrizeGoldValue: \"", screen);
            Assert.Contains("JoinDetail/PriceFree/Text: \"FREE\"", screen);
            play.Do("tap JoinDetail/Join", "wait 3");
            screen = play.Show();
            Assert.DoesNotContain("Challenges/JoinDetail/", screen);
            Assert.Contains("SelectLineup/G/Player ID 5/FirstName: \"Luc\"", screen);
            Assert.Contains("SelectLineup/ConfirmPanel/Confirm", screen);
            // The first join is free and leaves the cup both in the history and as the current
            // challenge.
            Assert.Equal(new[] { cup.Id }, Game.userInfo.ChallengeParticipationHistory);
            Assert.Equal(cup.Id, Game.userInfo.CurrentChallengeId);

            // The next run finds the entry: the second one costs 50 gems.
            Game.userInfo.ClearChallengeParticipating();
            screen = Player(play);
            Assert.Contains("ChallengeCard(Clone)/PriceGems/PriceGemsValue: \"50\"", screen);

            // After both entries it is blocked, with no price beside it.
            Game.userInfo.AddChallengeParticipating(cup);
            Game.userInfo.ClearChallengeParticipating();
            screen = Player(play, "tap ChallengeCard(Clone)", "wait 1");
            Assert.Contains("JoinDetail/Blocked", screen);
            Assert.DoesNotContain("JoinDetail/Price", screen);
        }
    }

    /// <summary>
    /// Rows: a 50 fee with no gems is refused; 60 gems pay the fee and leave 10; a minimum xp of
    /// 100 refuses the player before any fee, and "-" stands for no maximum.
    /// </summary>
    [Theory]
    [InlineData(50, 0, 0, "YOU DO NOT HAVE ENOUGH DIAMONDS TO JOIN THIS CHALLENGE.", 0)]
    [InlineData(50, 60, 0, null, 10)]
    [InlineData(0, 0, 100, "YOU ARE NOT ELIGIBLE TO JOIN THIS CHALLENGE!\nYOUR XP MUST BE BETWEEN 100 AND -.", 0)]
    public void Join_ChecksEligibilityAndGems_BeforeTakingTheFee(int fee, int gems, int minXp, string error, int gemsAfter)
    {
        var cup = Cup();
        // A single fee, so the first entry costs it.
        cup.EntranceCriteria.EntranceCost = new List<int> { fee };
        cup.EntranceCriteria.MinXp = minXp;
        using (var play = Server(cup))
        {
            Device(play);
            Game.userInfo.gems = gems;
            play.Do("tap CHALLENGES", "wait 2");
            play.Do(Join);
            var screen = play.Show();
            // Gems change only when the join goes through.
            Assert.Equal(gemsAfter, Game.userInfo.gems);
            if (error == null)
            {
                Assert.Contains("SelectLineup/ConfirmPanel/Confirm", screen);
                Assert.Equal(cup.Id, Game.userInfo.CurrentChallengeId);
            }
            else
            {
                // The dump shows a newline in the message as \n.
                Assert.Contains("ErrorPanel/ErrorPopup/ErrorMessage: \"" + error.Replace("\n", "\\n") + "\"", screen);
                Assert.DoesNotContain("SelectLineup/", screen);
                Assert.Empty(Game.userInfo.ChallengeParticipationHistory);
            }
        }
    }

    /// <summary>
    /// Rows: card 6 at centre is too high for cap 2 but allowed at cap 3; the default centre passes
    /// at cap 2.
    /// </summary>
    [Theory]
    [InlineData(2, 6, "Nils Andersson's level or rarity is too high for this challenge. Please swap em' out to continue.")]
    [InlineData(3, 6, null)]
    [InlineData(2, 0, null)]
    public void Lineup_EachCardMustBeWithinTheLevelCapOfItsRarity(int levelCap, int centre, string error)
    {
        var cup = Cup();
        cup.GameMode.ChallengeDifficulty.LevelCap = levelCap;
        using (var play = Server(cup))
        {
            // The player's own lineup (as the cards screen saves it) has the given centre.
            Device(play);
            // Card 6 is cloned from the database before being added to the roster.
            var rare = Game.playerDB.GetPlayerByIdx(6).Clone();
            Game.userInfo.AddPlayerToRoster(rare);
            // Card 6 moves into the centre slot, taking the place of card 0.
            if (centre == 6) Game.userInfo.SwapLineupPlayers(Game.userInfo.GetRosterPlayerByIdx(6), Game.userInfo.lineup.First(p => p._idx == 0));
            // Saved, so the challenge's lineup screen starts from this lineup.
            Game.userInfo.SaveLineup();
            play.Do("tap CHALLENGES", "wait 2");
            play.Do(Join);
            // Checks which card is at centre before the confirm.
            Assert.Contains("SelectLineup/C/Player ID " + centre + "/", play.Show());
            play.Do("tap SelectLineup/ConfirmPanel/Confirm", "wait 1");
            var screen = play.Show();
            if (error != null)
            {
                // The error names the card that breaks the cap.
                Assert.Contains("ErrorMessage: \"" + error + "\"", screen);
                Assert.DoesNotContain("MatchMaking/TitleText", screen);
            }
            else Assert.Contains("MatchMaking/TitleText: \"Winter Cup\"", screen);
        }
    }

    [Fact]
    public void Lineup_ACardPickedFromTheRosterSwapsInForOneOfItsPosition_ThenTheLineupIsConfirmed()
    {
        var cup = Cup();
        // Cap 3 lets card 6 play, as the cap theory shows.
        cup.GameMode.ChallengeDifficulty.LevelCap = 3;
        using (var play = Server(cup))
        {
            Device(play);
            Game.userInfo.AddPlayerToRoster(Game.playerDB.GetPlayerByIdx(6).Clone());
            play.Do("tap CHALLENGES", "wait 2");
            play.Do(Join);
            // A tap on a roster card while the swap is open leaves the lineup as it is.
            play.Do("tap Roster/Player ID 6", "tap Roster/Player ID 6/Menu/Use", "tap Roster/Player ID 6", "wait 1");
            Assert.Empty(Engine.Exceptions);
            Assert.Contains("SelectLineup/C/Player ID 0/FirstName: \"Marc\"", play.Show());
            // Use followed by a tap on the centre card swaps card 6 in and card 0 back to the
            // roster.
            play.Do("tap Roster/Player ID 6", "tap Roster/Player ID 6/Menu/Use", "tap SelectLineup/C/Player ID 0");
            var screen = play.Show();
            Assert.Contains("SelectLineup/C/Player ID 6/FirstName: \"Nils\"", screen);
            Assert.Contains("SelectLineup/Roster/Player ID 0/FirstName: \"Marc\"", screen);
            play.Do("tap SelectLineup/ConfirmPanel/Confirm", "wait 1");
            Assert.Contains("MatchMaking/TitleText: \"Winter Cup\"", play.Show());
        }
    }

    [Fact]
    public void MatchMaking_PicksOpponentsFromTheLeaderboard_TheHubShowsTheGames_AndAnOpponentsLineup()
    {
        using (var play = Server(Cup(games: 2)))
        {
            // Two games need two opponents on the leaderboard.
            Opponents(play, 2);
            var screen = Player(play, Join.Append("tap SelectLineup/ConfirmPanel/Confirm").Append("wait 5").ToArray());
            // Counts only the lines for game slots #1 and #2.
            Assert.Equal(2, screen.Split('\n').Count(l => l.EndsWith("GamesTrack/GameSlot(Clone)#1: [button]") || l.EndsWith("GamesTrack/GameSlot(Clone)#2: [button]")));
            Assert.Contains("ClassicGameMode/Wins: \"0\"", screen);
            Assert.Contains("ClassicGameMode/Button/PlayText: \"PLAY\"", screen);
            // The cup's 100-gem bonus, shown on the hub.
            Assert.Contains("AwardAmount: \"100 DIAMONDS\"", screen);
            var matchup = Sent(play, Game.userInfo.MatchUpId);
            // Index 1 of the participants is the opponent whose logo and jersey were set in
            // Opponents.
            var opponent = matchup.Participants.ChallengeParticipants[1];
            Assert.Equal(new[] { 2, 3 }, new[] { opponent.LogoId, opponent.JerseyId });
            play.Do("tap GameSlot(Clone)#1/Lineup", "wait 1");
            screen = play.Show();
            // The enemy lineup popup shows that device's default lineup.
            Assert.Contains("EnemyLineup/G/PlayerCard/FirstName: \"Luc\"", screen);
            Assert.Contains("EnemyLineup/AttackValue: \"", screen);
            play.Do("tap EnemyLineup/Close", "wait 1");
            Assert.DoesNotContain("EnemyLineup/", play.Show());
            Assert.Empty(Engine.Exceptions);
        }
    }

    [Fact]
    public void MatchMaking_WithTooFewPlayersOnTheLeaderboard_FailsAndClearsTheEntry()
    {
        using (var play = Server(Cup(games: 2)))
        {
            // One opponent cannot fill two games, so matchmaking fails.
            Opponents(play, 1);
            var screen = Player(play, Join.Append("tap SelectLineup/ConfirmPanel/Confirm").Append("wait 5").ToArray());
            Assert.Contains("ErrorMessage: \"Not enough participants found\"", screen);
            // The failed join stays in the history, so the card now shows the second price.
            Assert.Contains("ChallengeCard(Clone)/PriceGems/PriceGemsValue: \"50\"", screen);
            Assert.Null(Game.userInfo.CurrentChallengeId);
            Assert.True(string.IsNullOrEmpty(Game.userInfo.MatchUpId));
        }
    }

    [Fact]
    public void ErrorPanel_ShowsTheServersRefusal_OKHidesIt()
    {
        var cup = Cup();
        using (var play = Server(cup))
        {
            Opponents(play, 1);
            // The default cup has one game, so one opponent is enough for it.
            Player(play, Join);
            // The admin deletes the challenge while the player picks a lineup.
            play.Restart("ChallengeAdmin");
            play.Do("tap SignIn");
            // The path patches a single field of the saved challenge.
            Admin(cup.Id + ".CHALLENGE.IsDeleted", "{\"IsDeleted\":true}");
            // Back on the tab, the lineup is checked while its cards still move in: that first error is dismissed.
            var screen = Player(play, "tap ErrorPopup/OK", "wait 1", "tap SelectLineup/ConfirmPanel/Confirm", "wait 4");
            // The confirm is sent after the deletion, so the server refuses it.
            Assert.Contains("ErrorPanel/ErrorPopup/ErrorMessage: \"the challenge is not live\"", screen);
            play.Do("tap ErrorPopup/OK", "wait 1");
            screen = play.Show();
            Assert.DoesNotContain("ErrorPopup", screen);
            // Once OK is tapped, the deleted challenge no longer has a card.
            Assert.DoesNotContain("ChallengeCard(Clone)", screen);
        }
    }

    [Fact]
    public void Play_LoadsTheBoard_ItsGameOverSendsTheWinner_TheHubShowsTheResult()
    {
        using (var play = Server(Cup(games: 2)))
        {
            Opponents(play, 2);
            // A player past the tutorial league (its two games won, its stories seen): the match gives no tips.
            Device(play);
            // Two tutorial wins, the next league unlocked and the stories marked as seen keep tips
            // out of the match.
            Game.userInfo.SetGameResult(0, 0, GameInfo.eResult.WIN);
            Game.userInfo.SetGameResult(0, 1, GameInfo.eResult.WIN);
            Game.userInfo.hiUnlockedMapIdx = 1;
            Game.userInfo.SaveUserInfo();
            foreach (var story in new[] { "FTMS", "FTMS_2", "FTCS" }) PlayerPrefs.SetInt(story, 1);
            Player(play, Join.Append("tap SelectLineup/ConfirmPanel/Confirm").Append("wait 5").ToArray());
            var matchup = Game.userInfo.MatchUpId;
            play.Do("tap ClassicGameMode/Button", "wait 3");
            // The game being played carries the matchup id, and its result was persisted as
            // Started before play.
            Assert.Equal(matchup, Game.currentGameInfo.MatchupId);
            Assert.Equal(MatchupGameResult.MatchupGameResultState.Started, Game.userInfo.GetPersistedMatchupGameResult().State);
            var opponent = Game.currentGameInfo.OpponentId;
            MatchTests.PlayToGameOver(play);
            // The match is played out as it comes: the result is the Board's.
            var won = Game.currentGameInfo.result == GameInfo.eResult.WIN;
            // The wait lets the result be sent before the server is queried.
            play.Do("wait 3");
            Assert.Equal(MatchupGameResult.MatchupGameResultState.Finished, Game.userInfo.GetPersistedMatchupGameResult().State);
            var sent = Sent(play, matchup);
            // The winner is the player's user id after a win, and the opponent's id otherwise.
            Assert.Equal(won ? AuthService.UserId : opponent, sent.Games[0].WinnerParticipantId);
            Assert.Contains("ClassicGameMode/Wins: \"" + (won ? 1 : 0) + "\"", play.Show());
            Assert.Empty(Engine.Exceptions);
        }
    }

    [Fact]
    public void Play_AResultKeptOfflineIsSentAtTheNextVisit()
    {
        using (var play = Server(Cup(games: 2)))
        {
            Opponents(play, 2);
            Player(play, Join.Append("tap SelectLineup/ConfirmPanel/Confirm").Append("wait 5").ToArray());
            play.Do("tap ClassicGameMode/Button", "wait 3");
            try
            {
                // Marks the network as down, so the result is kept on the device.
                Application.internetReachability = NetworkReachability.NotReachable;
                End(play, GameInfo.eResult.WIN);
                Assert.Equal(MatchupGameResult.MatchupGameResultState.OfflinePersist, Game.userInfo.GetPersistedMatchupGameResult().State);
                Assert.Contains("Challenges/OfflinePanel/Text", play.Show());
            }
            finally { Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork; }

            // A new visit to the tab with the network back sends the kept result.
            var screen = Player(play, "wait 3");
            Assert.Equal(MatchupGameResult.MatchupGameResultState.Finished, Game.userInfo.GetPersistedMatchupGameResult().State);
            Assert.Contains("ClassicGameMode/Wins: \"1\"", screen);
            // After one win, the hub offers the next game.
            Assert.Contains("ClassicGameMode/Button/NextText: \"NEXT\"", screen);
        }
    }

    [Fact]
    public void Play_ALossWhoseIndexIsWonAgainIsCleared_ALaterLossIsReplayedAtItsOwnIndex()
    {
        var cup = Cup(games: 2);
        // Three losses are allowed, so the loss, win, loss sequence does not end the challenge.
        cup.GameMode.MaxLossesPermitted = 3;
        using (var play = Server(cup))
        {
            Opponents(play, 4);
            Player(play, Join.Append("tap SelectLineup/ConfirmPanel/Confirm").Append("wait 5").ToArray());
            foreach (var result in new[] { GameInfo.eResult.LOSS, GameInfo.eResult.WIN, GameInfo.eResult.LOSS })
            {
                play.Do("tap ClassicGameMode/Button", "wait 3");
                End(play, result);
            }
            play.Do("tap ClassicGameMode/Button", "wait 3");
            // The game started after loss, win, loss is looked up on the server by its id and must
            // carry index 2.
            Assert.Equal(2, Sent(play, Game.userInfo.MatchUpId).Games.Single(g => g.Id == Game.currentGameInfo.MatchupGameId).Index);
        }
    }

    [Fact]
    public void Bonus_IsClaimedOnTheWonGamesSlot_AndThePrizeEndsTheChallenge()
    {
        using (var play = Server(Cup(games: 2)))
        {
            Opponents(play, 2);
            Player(play, Join.Append("tap SelectLineup/ConfirmPanel/Confirm").Append("wait 5").ToArray());
            play.Do("tap ClassicGameMode/Button", "wait 3");
            End(play, GameInfo.eResult.WIN);
            // The bonus is released at the first win, so slot #1 holds it.
            play.Do("wait 3", "tap GameSlot(Clone)#1", "wait 1");
            Assert.Contains("RewardPopup/Amount: \"100\"", play.Show());
            var gems = Game.userInfo.gems;
            play.Do("tap RewardPopup/Claim", "wait 1");
            Assert.Equal(gems + 100, Game.userInfo.gems);
            // The claimed bonus id is recorded, and the slot shows it as collected.
            Assert.Equal(new[] { "bonus-1" }, Game.userInfo.BonusChallengeRewardIdsClaimed);
            Assert.Contains("GameSlot(Clone)#1/CollectedReaward/Text", play.Show());
            Assert.DoesNotContain("RewardPopup/", play.Show());

            // The second game lost: the challenge is over without a sweep, its prize is given and its state cleared.
            var coins = Game.userInfo.coins;
            play.Do("tap ClassicGameMode/Button", "wait 3");
            // One loss allowed with two games: this loss ends the challenge.
            End(play, GameInfo.eResult.LOSS);
            play.Do("wait 3");
            Assert.True(Game.userInfo.coins > coins);
            Assert.Null(Game.userInfo.CurrentChallengeId);
            Assert.True(string.IsNullOrEmpty(Game.userInfo.MatchUpId));
            // The challenge is over without a sweep, so no award cup is shown.
            Assert.DoesNotContain("Challenges/Award/", play.Show());

            // A second entry costs 50 gems and plays a new matchup.
            gems = Game.userInfo.gems;
            // A second entry costs 50 gems and starts a new matchup.
            play.Do(Join.Append("tap SelectLineup/ConfirmPanel/Confirm").Append("wait 5").ToArray());
            Assert.Equal(gems - 50, Game.userInfo.gems);
            Assert.Contains("ClassicGameMode/Wins: \"0\"", play.Show());
        }
    }

    [Theory]
    [InlineData("GOLDEN", GameInfo.eResult.WIN)]
    [InlineData("SILVER", GameInfo.eResult.LOSS, GameInfo.eResult.WIN)]
    public void Award_ACupWhenEveryGameToWinIsWon_ByTheGamesLost(string cup, params GameInfo.eResult[] results)
    {
        var challenge = Cup();
        // The losses allowed match the number of games played, so the whole sequence is played.
        challenge.GameMode.MaxLossesPermitted = results.Length;
        using (var play = Server(challenge))
        {
            Opponents(play, results.Length);
            Player(play, Join.Append("tap SelectLineup/ConfirmPanel/Confirm").Append("wait 5").ToArray());
            foreach (var result in results)
            {
                play.Do("tap ClassicGameMode/Button", "wait 3");
                End(play, result);
                play.Do("wait 3");
            }
            // The node name is the cup in title case: "GOLDEN" becomes "GoldenWord".
            Assert.Contains("Challenges/Award/" + cup[0] + cup.Substring(1).ToLowerInvariant() + "Word/Text: \"" + cup + "\"", play.Show());
            // The challenge stays current until Continue is tapped.
            Assert.Equal(challenge.Id, Game.userInfo.CurrentChallengeId);
            play.Do("tap Award/Continue", "wait 1");
            Assert.DoesNotContain("Challenges/Award/", play.Show());
            Assert.Null(Game.userInfo.CurrentChallengeId);
        }
    }

    [Theory]
    [InlineData(0.0, 100, 2, 0)]
    [InlineData(1.0, 500, 6, 10)]
    [InlineData(3.0, 500, 6, 10)]
    public void RewardCalculator_KeepsThePrizeBetweenTheChallengesMinimumAndMaximum(double winRatio, int coins, int cards, int gems)
    {
        using (var play = new GameRun("Preloader"))
        {
            play.Do("wait 10");
            // The calculator is called straight, with no screens involved.
            var reward = new Challenges.Helpers.ChallengeRewardCalculator().GetChallengeReward(winRatio, Cup().GameMode.RewardParameters);
            Assert.Equal(coins, reward.QtyOfCoinsWon);
            Assert.Equal(cards, reward.ChallengeRewardCards.AdditionalQtyOfCardsWon);
            Assert.Equal(gems, reward.QtyOfGemsWon);
            // Three card types in every row, the minimum of the 3–4 range.
            Assert.InRange(reward.ChallengeRewardCards.AdditionalQtyOfCardTypesWon, 3, 3);
        }
    }

    /// <summary>The match on the Board at the last seconds of the third period with a three-goal lead for the given
    /// result, played out by typed moves to the Board's game over, then back to the hub.</summary>
    static void End(GameRun play, GameInfo.eResult result)
    {
        var score = Hockey.game.scoreInfo;
        // Last period, ten seconds left, so the match ends soon after the typed moves.
        score.period = 3;
        score.remainingTime = TimeSpan.FromSeconds(10);
        (score.homeScore, score.awayScore) = result == GameInfo.eResult.WIN ? (3, 0) : (0, 3);
        MatchTests.PlayToGameOver(play);
        // The wait covers the return to the hub.
        play.Do("wait 3");
    }
}
