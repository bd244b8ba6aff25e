/*
 * Drives the classic challenge screen. Init stores the challenge, match-up, first-load flag,
 * reward calculator and delegate, loads the persisted game result, and then builds the whole UI
 * through SetupUi. SetupUi picks one of four screen states, fills game slots for open and won
 * games, lays out loss markers and shows the locker reward ranges. After a match or a restart it
 * also fills the per-period scoreboard. Button handlers work on the match-up's games sorted by
 * Index and hand decisions back to the delegate, while slots call back into this object through
 * the slot interface.
 */
using System;
using System.Linq;
using Challenges.Helpers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ChallengeClassicGameMode : MonoBehaviour, ChallengeGameSlot.IChallengeGameSlot {
    /// <summary>
    /// Screen states chosen by GetScreenState; they decide which animations run and whether the
    /// scoreboard is filled.
    /// </summary>
    private enum ClassicGameModeState {
        Initial,
        Main,
        AfterMatch,
        SceneRestarted
    }

    public Text Title;
    public Animation ContentContainer;
    public GameObject GamesInfo;
    public Transform GamesTrack;
    public GameObject GameSlotPrefab;
    public Animation WinAnim;
    public TextMeshProUGUI Wins;
    public Transform LosesTrack;
    public GameObject LosePrefab;
    public Sprite LeftLoseSprite;
    public Sprite RightLoseSprite;
    public Image Award;
    public Text UserTeamName;
    public Text EnemyTeamName;
    public Image EnemyTeamLogo;
    public Text UserScore1st;
    public Text UserScore2nd;
    public Text UserScore3rd;
    public Text UserScoreOT;
    public Text EnemyScore1st;
    public Text EnemyScore2nd;
    public Text EnemyScore3rd;
    public Text EnemyScoreOT;
    public TextMeshProUGUI UserFinalScore;
    public TextMeshProUGUI EnemyFinalScore;
    public GameObject Tutorial;
    public GameObject LockerInfo;
    public Image Locker;
    public GameObject Gold;
    public Text GoldAmount;
    public GameObject Gems;
    public Text GemsAmount;
    public GameObject Cards;
    public Text CardsAmount;
    public GameObject Button;
    public GameObject PlayText;
    public GameObject NextText;
    public GameObject CollectText;

    public ChallengeEnemyLineup ChallengeEnemyLineup;
    public ChallengeRewardPopup ChallengeRewardPopup;

    private IChallengeClassicGameMode _delegate;
    private Challenge _challenge;
    private MatchUp _matchUp;
    /// <summary>
    /// When true, the screen is in the Initial state whatever result is stored.
    /// </summary>
    private bool _isFirstLoad;
    /// <summary>
    /// Result read from user storage at Init; whether it is present separates Main from AfterMatch
    /// or SceneRestarted.
    /// </summary>
    private MatchupGameResult _matchupGameResult;
    public Animation WinLoseAnimation;
    private ChallengeRewardCalculator _challengeRewardCalculator;

    public void Init(
        Challenge challenge,
        MatchUp matchUp,
        bool isFirstLoad,
        ChallengeRewardCalculator challengeRewardCalculator,
        IChallengeClassicGameMode @delegate) {
            // Every field, including the persisted result, must be set before SetupUi reads them
            // at the end.
            _challenge = challenge;
            _matchUp = matchUp;
            _delegate = @delegate;
            _isFirstLoad = isFirstLoad;
            _matchupGameResult = Game.userInfo.GetPersistedMatchupGameResult();
            _challengeRewardCalculator = challengeRewardCalculator;
            SetupUi();
        }

    /// <summary>
    /// Finds the lowest-Index game with no winner and sends nothing if there is none. A lost game
    /// whose Index has no game won by the user sends play through ChangeGameIndex instead of
    /// DidClickPlay.
    /// </summary>
    public void DidClickPlay() {
        var games = _matchUp.Games.OrderBy(x => x.Index).ToList();
        var firstGameNotPlayed = games.FirstOrDefault(x => string.IsNullOrEmpty(x.WinnerParticipantId));
        if (firstGameNotPlayed == null) {
            Debug.LogError("NEXT GAME IS NULL! .. we shouldn't be here");
            return;
        }
        var homePlayerId = AuthService.UserId;
        // Games can share an Index, so a loss counts here only if no game at the same Index was
        // won by the user. Example: indexes 0 (won), 1 (lost), 2 (open) select the loss at 1;
        // adding a won game at Index 1 would select nothing.
        var firstGameNotPlayedLossByMe = games
            .FirstOrDefault(x =>
                !string.IsNullOrEmpty(x.WinnerParticipantId) &&
                !x.WinnerParticipantId.Equals(homePlayerId) &&
                !games.Any(won => string.Equals(won.WinnerParticipantId, homePlayerId) && won.Index == x.Index));
        if (firstGameNotPlayedLossByMe != null) {
            var lossIndex = firstGameNotPlayedLossByMe.Index;
            // Picks the first game with no winner in Index order and passes it to ChangeGameIndex
            // together with the lost game's Index.
            foreach (var game in games) {
                if (!string.IsNullOrEmpty(game.WinnerParticipantId)) {
                    continue;
                }
                if (!string.IsNullOrEmpty(game.WinnerParticipantId) && !string.Equals(game.WinnerParticipantId, AuthService.UserId)) {
                    continue;
                }
                firstGameNotPlayed = game;
                break;
            }
            _delegate.ChangeGameIndex(_challenge, _matchUp, firstGameNotPlayed, lossIndex);
            return;
        }
        // With no unanswered loss, play goes ahead with the first open game.
        _delegate.DidClickPlay(_challenge, _matchUp, firstGameNotPlayed);
    }

    /// <summary>
    /// Looks up the game named in the persisted result; First throws if that id is not in the
    /// match-up. A loss plays Lost on just the marker whose 1-based position equals the number of
    /// lost games, so with 2 losses only the second marker animates.
    /// </summary>
    public void WinOrLose () {
        var currentMatch = _matchUp.Games?
                                .First(x => x.Id == _matchupGameResult.GameInfo.MatchupGameId);
        // Win is judged for the game's home participant.
        var isWinner = currentMatch.IsWinner(currentMatch.HomeParticipantId);
        var currentUserId = AuthService.UserId;
        var matchUpGames = _matchUp.Games.Where(x => !string.IsNullOrEmpty(x.WinnerParticipantId) && x.WinnerParticipantId != currentUserId).ToArray();
        if (isWinner) {
            WinAnim.Play("Win");
        } else {
            int index = 1;
            foreach (var loss in LosesTrack.gameObject.GetComponentsInChildren<Animation>()) {
                if (index == matchUpGames.Length) {
                    loss.Play("Lost");
                }
                index++;
            }

        }
    }

    /// <summary>
    /// Recounts won games from the match-up rather than adding one, so repeated calls show the same
    /// number.
    /// </summary>
    public void AddPoint () {
        var currentUserId = AuthService.UserId;
        var wins = _matchUp.Games.Where(x => x.WinnerParticipantId == currentUserId);
        Wins.text = wins.Count().ToString();
    }

    public void OpenLockerInfo () {
        Animation infoAnimation = this.LockerInfo.GetComponent<Animation>();
        infoAnimation.Play("Open");
        this.LockerInfo.SetActive(true);
    }

    /// <summary>
    /// DestroyImmediate makes GamesTrack.childCount drop at once; a deferred Destroy would leave
    /// old children counted against NumberOfGames when slots are rebuilt.
    /// </summary>
    private void ClearGameSlots () {
        var children = GamesTrack.gameObject.GetComponentsInChildren<ChallengeGameSlot>();
        foreach (var child in children) {
            DestroyImmediate(child.gameObject);
        }
    }

    private void ClearLossSlots () {
        var children = LosesTrack.gameObject.GetComponentsInChildren<Image>();
        foreach (var child in children) {
            // An object destroyed earlier in this loop also destroys its child images, which then
            // compare equal to null under Unity's overloaded equality and are skipped.
            if (child == null) {
                continue;
            }
            DestroyImmediate(child.gameObject);
        }
    }

    /// <summary>
    /// First load takes priority; with a persisted result, AfterMatch needs a current result with a
    /// GameId, otherwise the stored result is being shown again as SceneRestarted; with no stored
    /// result the state is Main.
    /// </summary>
    private ClassicGameModeState GetScreenState() {
        if (_isFirstLoad) {
            return ClassicGameModeState.Initial;
        }
        if (_matchupGameResult != null) {
            return Game.CurrentMatchupGameResult != null &&
                !string.IsNullOrEmpty(Game.CurrentMatchupGameResult.GameId)
                ? ClassicGameModeState.AfterMatch
                : ClassicGameModeState.SceneRestarted;
        }
        return ClassicGameModeState.Main;
    }

    private void SetupUi() {
        var gameModeState = GetScreenState();

        var lossesAvailable = _challenge.GameMode.MaxLossesPermitted; // how many losses are available in the challenge
        // The game is over when no next game exists, the challenge is not live, or the loss limit
        // is reached; this flag is used only to choose the button label and width.
        var gameOver = !_matchUp.IsNextGameAvailable() || !_challenge.IsLive() || _challenge.IsMaxLossesReached(_matchUp);
        var startOfMatch = _matchUp.IsFirstGame();

        // The reward is computed from the match-up's progress, and the locker promise built from
        // it supplies the min and max quantities shown below.
        var challengeReward = _challengeRewardCalculator.GetChallengeReward(_challenge, _matchUp,
            _challenge.GameMode.RewardParameters);
        var lockerReward = Game.rewardManager.GetRewardOfChallengePrize(challengeReward.LeagueIdOfBaseLocker,
            challengeReward.IdOfBaseLocker,
            challengeReward.QtyOfCoinsWon, challengeReward.QtyOfGemsWon,
            challengeReward.ChallengeRewardCards.AdditionalQtyOfCardsWon,
            challengeReward.ChallengeRewardCards.AdditionalQtyOfCardTypesWon,
            challengeReward.ChallengeRewardCards.AdditionalQtyOfCardAllocatedPerRarity,
            challengeReward.ChallengeRewardCards.OwnedCardTypes);

        // Award receives whatever sprite Locker already holds, and Locker is given the same sprite
        // back later.
        var lockerImage = Locker.sprite; // locker reward image

        var coinsMin = lockerReward.lockerPromise.minCoinQty;
        var coinsMax = lockerReward.lockerPromise.maxCoinQty;
        var gemsMin = lockerReward.lockerPromise.minGemQty;
        var gemsMax = lockerReward.lockerPromise.maxGemQty;
        var cardMin = lockerReward.lockerPromise.minCardQty;
        var cardMax = lockerReward.lockerPromise.maxCardQty;

        var currentUserId = AuthService.UserId;
        // A game counts as a win or a loss only once it has a winner id; open games fall in
        // neither list.
        var wins = _matchUp.Games.Where(x => !string.IsNullOrEmpty(x.WinnerParticipantId) && x.WinnerParticipantId == currentUserId);
        var myLosses = _matchUp.Games.Where(x => !string.IsNullOrEmpty(x.WinnerParticipantId) && x.WinnerParticipantId != currentUserId);

        Title.text = _challenge.DisplayName;

        // The as-cast reuses an existing array, otherwise the query is materialised once so Length
        // and later reads do not run it again.
        var winsCount = wins as MatchUpGame[] ?? wins.ToArray();
        Wins.text = winsCount.Length.ToString();

        var lossesCount = myLosses as MatchUpGame[] ?? myLosses.ToArray();
        var lossesUsed = lossesCount.Count();

        // SET UP GAME SLOTS

        ClearGameSlots();

        var games = _matchUp.Games.OrderBy(x => x.Index).ToList();

        // Position of the slot in the track, which differs from the game's own Index because lost
        // games are skipped.
        var gameIndex = 0;

        // Slots are made in Index order for open games and games the user won, capped at
        // NumberOfGames through childCount. Example: NumberOfGames 3 with games 0 won, 1 lost, 2
        // open, 3 open gives slots for 0, 2 and 3.
        foreach (var game in games) {
            if (GamesTrack.childCount >= _challenge.GameMode.NumberOfGames) {
                break;
            }
            if (!string.IsNullOrEmpty(game.WinnerParticipantId) && !string.Equals(game.WinnerParticipantId, AuthService.UserId)) {
                continue;
            }
            var slot = Instantiate(GameSlotPrefab, GamesTrack, false);
            slot.GetComponent<ChallengeGameSlot>().Init(this, game.Index, gameIndex, _challenge, _matchUp);
            gameIndex++;
        }

        // SET UP LOSSES

        ClearLossSlots();

        // One marker per permitted loss, used or not.
        for (int i = 0; i < lossesAvailable; i++) {
            Instantiate(LosePrefab, LosesTrack, false);
        }

        var count = 0;

        // Images are gathered again so the new markers get end sprites; images on objects with a
        // ChallengeLossIcon are passed over and not counted.
        var losses = LosesTrack.gameObject.GetComponentsInChildren<Image>();

        foreach (var loss in losses) {
            if (loss.gameObject.GetComponent<ChallengeLossIcon>() != null) {
                continue;
            }
            // The first counted image gets the right-end sprite and the one at lossesAvailable - 1
            // the left-end sprite. With one permitted loss, count 0 matches the first branch, so
            // that single marker gets the right sprite.
            if (count == 0) {
                loss.sprite = RightLoseSprite;
            } else if (count == lossesAvailable - 1) {
                loss.sprite = LeftLoseSprite;
            }
            count++;
        }

        // SET UP LOCKER REWARD

        Award.sprite = lockerImage;
        Locker.sprite = lockerImage;
        // Each reward row is shown only when its maximum is above zero; equal bounds show one
        // number, otherwise a range such as 50-100.
        if (coinsMax > 0) {
            Gold.SetActive(true);
            GoldAmount.text = coinsMin == coinsMax ? coinsMax.ToString() : coinsMin + "-" + coinsMax;
        }
        if (gemsMax > 0) {
            Gems.SetActive(true);
            GemsAmount.text = gemsMin == gemsMax ? gemsMax.ToString() : gemsMin + "-" + gemsMax;
        }
        if (cardMax > 0) {
            Cards.SetActive(true);
            CardsAmount.text = cardMin == cardMax ? cardMax.ToString() : cardMin + "-" + cardMax;
        }

        // SET UP GAME MATCH INFO

        GamesInfo.SetActive(true);

        // Initial scales in the info panel and shows the tutorial on the first game, Main slides
        // the content in, and the two after-match states are handled below.
        switch (gameModeState) {
            case ClassicGameModeState.Initial:
                Animation gamesInfoOne = GamesInfo.GetComponent<Animation>();
                gamesInfoOne.Play("ScaleOne");
                if (startOfMatch) {
                    Tutorial.SetActive(true);
                }
                break;
            case ClassicGameModeState.Main:
                gameObject.SetActive(true);
                ContentContainer.Play("ContentSlideIn");
                break;
            default:
                break;
        }

        if (gameModeState == ClassicGameModeState.AfterMatch || gameModeState == ClassicGameModeState.SceneRestarted) {
            var homeTeamName = Game.userInfo.userName;
            var awayTeamName = _matchupGameResult.GameInfo._oppName;
            var opponent = _matchUp
                .Participants
                .ChallengeParticipants
                .First(x => string.Equals(x.UserId, _matchupGameResult.GameInfo.OpponentId));

            // The opponent logo is masked and tinted with four jersey colours only when colour
            // settings are loaded.
            if(Game.colorSettings != null)
            {
                var logoTexture = Challenge.GetTextureForOpponent(opponent.UserId, opponent.LogoId);
                var teamColorInfo = Challenge.GetTeamColorInfoForOpponent(opponent.UserId, opponent.JerseyId);
                EnemyTeamLogo.material.SetTexture("_MaskTex", logoTexture);
                EnemyTeamLogo.material.SetColor("_MainColor", Game.colorSettings.GetJerseyColor(teamColorInfo._logoPrimary));
                EnemyTeamLogo.material.SetColor("_ColorR", Game.colorSettings.GetJerseyColor(teamColorInfo._logoSecondary));
                EnemyTeamLogo.material.SetColor("_ColorG", Game.colorSettings.GetJerseyColor(teamColorInfo._logo4));
                EnemyTeamLogo.material.SetColor("_ColorB", Game.colorSettings.GetJerseyColor(teamColorInfo._logo3));
            }

            var tempEnemyLogoMaterial = EnemyTeamLogo.material;
            // Cells 0 to 2 hold the three periods and cell 3 collects every goal from a period
            // above 3. Example: a home goal in period 2 adds to userScore[1], one in period 4 adds
            // to userScore[3].
            var userScore = new int[4];
            _matchupGameResult.GameInfo
                .ShotsOnNet
                .ForEach(shotOnNet =>
                {
                    if (!shotOnNet.IsGoal) { return; }
                    if (shotOnNet.Team != ShotOnNet.ShootingTeam.Home) { return; }
                    if (shotOnNet.Period > 3)
                    {
                        userScore[3]++;
                    }
                    else
                    {
                        userScore[shotOnNet.Period - 1]++;
                    }
                });
            var enemyScore = new int[4];
            _matchupGameResult.GameInfo
                .ShotsOnNet
                .ForEach(shotOnNet =>
                {
                    if (!shotOnNet.IsGoal) { return; }
                    if (shotOnNet.Team != ShotOnNet.ShootingTeam.Away) { return; }
                    if (shotOnNet.Period > 3)
                    {
                        enemyScore[3]++;
                    }
                    else
                    {
                        enemyScore[shotOnNet.Period - 1]++;
                    }
                });
            // Totals count each side's goals directly, so they equal the sum of that side's four
            // period cells.
            var finalScoreUser = _matchupGameResult.GameInfo.ShotsOnNet.Count(shotOnNet => shotOnNet.IsGoal && shotOnNet.Team == ShotOnNet.ShootingTeam.Home);
            var finalScoreEnemy = _matchupGameResult.GameInfo.ShotsOnNet.Count(shotOnNet => shotOnNet.IsGoal && shotOnNet.Team == ShotOnNet.ShootingTeam.Away);
            var currentMatch = _matchUp.Games?
                                    .First(x => x.Id == _matchupGameResult.GameInfo.MatchupGameId);
            var isWinner = currentMatch.IsWinner(currentMatch.HomeParticipantId);

            UserTeamName.text = homeTeamName;
            EnemyTeamName.text = awayTeamName;
            EnemyTeamLogo.material = tempEnemyLogoMaterial;
            UserScore1st.text = userScore[0].ToString();
            UserScore2nd.text = userScore[1].ToString();
            UserScore3rd.text = userScore[2].ToString();
            UserScoreOT.text = userScore[3].ToString();
            EnemyScore1st.text = enemyScore[0].ToString();
            EnemyScore2nd.text = enemyScore[1].ToString();
            EnemyScore3rd.text = enemyScore[2].ToString();
            EnemyScoreOT.text = enemyScore[3].ToString();
            UserFinalScore.text = finalScoreUser.ToString();
            EnemyFinalScore.text = finalScoreEnemy.ToString();

            gameObject.SetActive(true);
            SetupPlayButton(gameOver);
            // Counters are set one below the stored totals: a win shows winsCount - 1 and a loss
            // fills one fewer marker, leaving WinOrLose and AddPoint to show the full values.
            if (gameModeState == ClassicGameModeState.AfterMatch) {
                WinLoseAnimation.gameObject.SetActive(true);
                ContentContainer.Play("ContentAfterMatch");
                if (isWinner) {
                    WinLoseAnimation.Play("Win");
                    Wins.text = (winsCount.Length - 1).ToString();
                } else {
                    WinLoseAnimation.Play("Lose");
                    lossesUsed = lossesCount.Length - 1;
                }
            }
            if (gameModeState == ClassicGameModeState.SceneRestarted) {
                ContentContainer.Play("ContentLastMatch");
            }
            int countMatchUp = 0;
            // The first lossesUsed markers play Lost from 0.45 seconds in and the rest are left
            // alone. Example: lossesUsed 1 with 3 markers marks only the first.
            foreach (var loss in LosesTrack.gameObject.GetComponentsInChildren<Animation>()) {
                if (countMatchUp < lossesUsed) {
                    loss["Lost"].time = 0.45f;
                    loss.Play("Lost");
                }
                countMatchUp++;
            }
            // With the current result cleared, a later SetupUi with the same persisted result gets
            // SceneRestarted rather than AfterMatch.
            Game.CurrentMatchupGameResult = null;
        }
        Animation buttonAnimation = Button.GetComponent<Animation>();
        buttonAnimation.Play("ButtonSlideIn");
    }

    /// <summary>
    /// Hides the Play label; when the button has a RectTransform it is widened and shows Collect if
    /// the challenge is over, or takes the narrower width and shows Next otherwise, keeping its
    /// height.
    /// </summary>
    private void SetupPlayButton(bool gameOver) {
        var rectTransform = Button.transform as RectTransform;
        PlayText.SetActive(false);
        if (rectTransform != null) {
            if (gameOver) {
                rectTransform.sizeDelta = new Vector2(1088f, rectTransform.sizeDelta.y);
                CollectText.SetActive(true);
            } else {
                rectTransform.sizeDelta = new Vector2(826f, rectTransform.sizeDelta.y);
                NextText.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Opens the lineup for the game at the given Index; First throws if none has it. If a game at
    /// that Index was lost, the lineup comes from a game at the same Index won by the user, or from
    /// the last game by Index when there is none.
    /// </summary>
    public void DidClickOpenOpponentLineup(int gameIndex) {
        var games = _matchUp.Games.OrderBy(x => x.Index).ToList();
        var game = games.First(x => x.Index == gameIndex);
        var homePlayerId = AuthService.UserId;
        var firstGameNotPlayedLossByMe = games
            .FirstOrDefault(x =>
                !string.IsNullOrEmpty(x.WinnerParticipantId) &&
                !x.WinnerParticipantId.Equals(homePlayerId) &&
                x.Index == gameIndex);
        if (firstGameNotPlayedLossByMe != null) {
            var lossIndex = firstGameNotPlayedLossByMe.Index;
            var gameAlreadyWon = games.FirstOrDefault(x => string.Equals(x.WinnerParticipantId, homePlayerId) && x.Index == lossIndex);
            game = gameAlreadyWon ?? games.Last();
        }
        // The chosen game's away participant supplies the enemy lineup; First throws if that user
        // is not among the participants.
        var awayParticipant = _matchUp.Participants.ChallengeParticipants.First(x => string.Equals(x.UserId, game.AwayParticipantId));
        ChallengeEnemyLineup.Init(_challenge, _matchUp, game, awayParticipant);
    }

    public void DidClickOpenBonusReward(ChallengeReward bonusReward) {
        // When the popup calls back, the game slots are rebuilt with the same rules SetupUi uses,
        // while loss markers and reward rows are left as they are.
        ChallengeRewardPopup.Init(bonusReward, () => {
            ClearGameSlots();

            var games = _matchUp.Games.OrderBy(x => x.Index).ToList();
            var gameIndex = 0;
            foreach (var game in games) {
                if (GamesTrack.childCount >= _challenge.GameMode.NumberOfGames) {
                    break;
                }
                if (!string.IsNullOrEmpty(game.WinnerParticipantId) && !string.Equals(game.WinnerParticipantId, AuthService.UserId)) {
                    continue;
                }
                var slot = Instantiate(GameSlotPrefab, GamesTrack, false);
                slot.GetComponent<ChallengeGameSlot>().Init(this, game.Index, gameIndex, _challenge, _matchUp);
                gameIndex++;
            }
        });
    }

    public void DidClickInfoButton() {
        // Does nothing when no delegate was given.
        if (_delegate == null) {
            return;
        }
        _delegate.DidClickChallengeInfo(_challenge);
    }

    /// <summary>
    /// Callbacks that hand actions to the screen's owner; DidClickPlay, ChangeGameIndex and
    /// DidClickChallengeInfo are the ones this class calls.
    /// </summary>
    public interface IChallengeClassicGameMode : ChallengesScreen.IChallenge {
        void DidClickPlay(Challenge challenge, MatchUp matchUp, MatchUpGame game);
        void ChangeGameIndex(Challenge challenge, MatchUp matchUp, MatchUpGame game, int index);
        void ChallengeOver(Challenge challenge, MatchUp matchUp);
        void DidClickInfo(Challenge challenge, MatchUp matchUp);
        void DidClickChallengeInfo(Challenge challenge);
    }
}
