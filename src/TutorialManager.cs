/*
 * Runs scripted in-match tutorials by walking a list of named frames and jumping between them in
 * response to dialogue taps, match-3 board matches, gameplay stops and hockey minigame results. In
 * a tutorial game, Start subscribes to board and hockey events, waits for the game and starts the
 * tutorial whose index equals the current game id. Update then shows dialogue for speaker frames
 * or launches the minigame a frame names. Taps go through per-game jump tables for ids 0 and 1,
 * and the shared TutorialEvents list records which steps have happened and decides completion.
 * Outside tutorial games it only hooks the returning-user minigame stories.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using TutorialMaster = HardCodeLab.TutorialMaster;

public class TutorialManager : MonoBehaviour
{
    /// <summary>
    /// Shown for speaker frames; whether its Dialogue object is active is also the signal Update
    /// uses to decide whether the dialogue still needs building.
    /// </summary>
    public DialogueController DialogueBox;
    /// <summary>
    /// Spotlights a board area or gems with the frame's text; its next-button tap advances the
    /// tutorial through OnDialogueClick.
    /// </summary>
    public UIHighlighter UiHighlighter;
    /// <summary>
    /// Its myTutorials list is indexed by game id, and each tutorial's myFrames must be in the same
    /// order as the frames the TutorialMaster alias steps through.
    /// </summary>
    public TutorialMasterScript TutorialMasterScript;

    /// <summary>
    /// Steps already reached, identified only by EventName; every check in this class tests whether
    /// a name is present and never reads Completed.
    /// </summary>
    public List<TutorialEventDescriptor> TutorialEvents = new List<TutorialEventDescriptor>();
    
    /// <summary>
    /// Gameplay stop currently waiting on a dialogue; the CardsChargedUp and PlayersAttacked taps
    /// mark it Completed and clear it.
    /// </summary>
    private TutorialEventDescriptor _currentTutorialEvent;
    /// <summary>
    /// Local mirror of the running tutorial; frames are looked up in its myFrames by name or by the
    /// library's frame id.
    /// </summary>
    private TutorialMasterScript.tutorialClass _currentTutorial;
    /// <summary>
    /// Null means no frame is active, and Update does nothing until a stop event or jump sets it
    /// again.
    /// </summary>
    private TutorialMasterScript.frameClass _currentFrame;

    /// <summary>
    /// True while a goalie minigame is running, for both tutorial-driven and returning-user goalie
    /// games.
    /// </summary>
    public bool _isPlayingGoalieGame;
    /// <summary>
    /// Stops a second minigame coroutine from launching while one is still waiting for its result;
    /// it is cleared as soon as a result arrives.
    /// </summary>
    private bool _isPlayingSkillGame;
    /// <summary>
    /// True from a board match until the move ends; the gem tutorial coroutines wait on it so their
    /// frames appear after the board settles.
    /// </summary>
    private bool _isGemMove;
    /// <summary>
    /// Set when the Match3_Sniper forced move is built; until then a CardsChargedUp stop in game 0
    /// is completed at once without showing a frame.
    /// </summary>
    private bool _isCardPowerUpTutorialReady;
    /// <summary>
    /// Set when the passing forced move is built, so the next match in game 1 jumps to
    /// PassingIntro2.
    /// </summary>
    private bool _isPendingForPassingGame;
    /// <summary>
    /// When true, a match hides the highlighter and the end of the move jumps to PowerUpFinished
    /// instead of running the gem tutorials.
    /// </summary>
    private bool _isCardPoweredUp;

    /// <summary>
    /// Counts finished goalie attempts made through PlayGoalieGame; it picks both the retry frame
    /// and the TryGoalieAgain body text.
    /// </summary>
    private int _playGoalieCounter;

    /// <summary>
    /// Describes one tutorial step or gameplay stop; this class sets Completed once a stop needs no
    /// frame or its dialogue has been dismissed.
    /// </summary>
    public class TutorialEventDescriptor
    {
        public string EventName;
        public bool Completed;

    }

    void Start()
    {
        // Non-tutorial matches only get the returning-user hooks (map index 1) and hand the start
        // to Game.Tutorial; none of the subscriptions below are made for them.
        if (!Game.currentGameInfo._isTutorialGame)
        {
            if (Game.userInfo.hiUnlockedMapIdx == 1)
            {
                SetupTutorialEvents();
            }

            Game.Tutorial.HandleGameStart();
            return;
        }

        // The tutorial starts only after the hockey game reports tutorial mode, and the
        // subscriptions below are made in the same frame.
        StartCoroutine(WaitForMetaGame());

        Match3Board.board.DidMatch3Listeners += BoardDidMatch3;
        Match3Board.board.OnMoveEndListeners += OnMoveEnded;
        
        Hockey.game.DidStartShootingGameListeners += OnShootingGameStarting;
        Hockey.game.DidStartGoalieGameListeners += OnGoalieGameStarting;
        Hockey.game.StopGamePlayForTutorialEventListeners += OnGamePlayStoppedForTutorialEvent;

        // Tapping the highlighter's next button counts as a dialogue click, so highlight steps and
        // dialogue steps advance the same way.
        UiHighlighter.OnNextButtonTappedListeners += OnDialogueClick;

    }


    /// <summary>
    /// Re-checks the map index and that the tutorial league is unfinished. It clears the existing
    /// minigame listeners first, so running setup again replaces the handlers instead of adding
    /// them twice.
    /// </summary>
    private void SetupTutorialEvents()
    {
        if (Game.Tutorial != null && Game.userInfo.hiUnlockedMapIdx == 1 && !Game.userInfo.DidCompleteTutorialLeague())
        {
            Game.Tutorial.ClearMinigameTutListeners();
            Game.Tutorial.OnStartShootingGame += StartShootingTutorial;
            Game.Tutorial.OnStartGoalieGame += StartGoalieTutorial;
            Game.Tutorial.OnStartPassingGame += StartPassingTutorial;
            // Each game-start notification begins the FIRST_TIME_GAMEPLAY story.
            Game.Tutorial.OnGameStarting += () =>
            {
                Game.Tutorial.tutController.StartStory(Game.tutManager.stories.FIRST_TIME_GAMEPLAY, "FIRST_TIME_GAMEPLAY");
            };
        }
    }
    

    /// <summary>
    /// Polls the current frame every Unity frame, using the order of checks as priority: a speaker
    /// frame whose dialogue is hidden is rebuilt before any minigame frame name is considered.
    /// </summary>
    void Update()
    {
        if (_currentFrame == null)
            return;

        // The activeSelf check makes SetupDialogueBox run once per appearance; jumps hide the
        // dialogue, so the next speaker frame rebuilds it.
        if (_currentFrame.isMackenzie && !DialogueBox.Dialogue.gameObject.activeSelf)
        {
            SetupDialogueBox();
        }
        else if (_currentFrame.frameName.Equals("ShootingGame") && !_isPlayingSkillGame)
        {
            // The flag is set before starting the coroutine, so the following Update does not
            // launch the same minigame again. After the result, _currentFrame has moved to a
            // success or retry frame, which keeps Update from relaunching.
            _isPlayingSkillGame = true;
            StartCoroutine(PlayShootingGame());
        }
        else if (_currentFrame.frameName.Equals("GoalieGame") && !_isPlayingSkillGame)
        {
            _isPlayingSkillGame = true;
            // Goalie frames also raise _isPlayingGoalieGame until the attempt ends.
            _isPlayingGoalieGame = true;
            StartCoroutine(PlayGoalieGame());
        }
        else if (_currentFrame.frameName.Equals("PassingGame") && !_isPlayingSkillGame)
        {
            _isPlayingSkillGame = true;
            StartCoroutine(PlayPassingGame());
        }
        else if (_currentFrame.frameName.Equals("BreakAwayGame") && !_isPlayingSkillGame)
        {
            _isPlayingSkillGame = true;
            StartCoroutine(PlayBreakAwayGame());
        }
    }

    /// <summary>
    /// Launches passing with the user's first card and polls for a result other than Pending.
    /// PassSuccess resets to a faceoff with CPU cards shown and jumps to NicePass; every other
    /// result goes to the retry frame.
    /// </summary>
    IEnumerator PlayPassingGame()
    {
        Hockey.game.PlayPassingGame(Hockey.game._userPlayerCards[0]);

        yield return new WaitUntil(() => Hockey.game._passingGame.lastResult != Minigame.eMinigameResult.Pending);
        _isPlayingSkillGame = false;
        switch (Hockey.game._passingGame.lastResult)
        {
            case Minigame.eMinigameResult.PassSuccess:
                Hockey.game.SetupFaceoff();
                Hockey.game.ShowCpuPlayerCards(true);
                Hockey.game._passingGame.gameObject.SetActive(false);
                GoToFrameNamed("NicePass");
                yield break;
        }

        // Reached for every result other than PassSuccess.
        TryPassingAgain();
    }

    /// <summary>
    /// Finds the first frame named TryPassAgain and points both the local mirror and the library at
    /// it. Unlike GoToFrameNamed it neither hides overlays nor runs FrameSetup. StopAllCoroutines
    /// ends every coroutine on this component, including the caller, which is why it is the last
    /// step. With no such frame, nothing changes.
    /// </summary>
    private void TryPassingAgain()
    {
        for (int i = 0; i < _currentTutorial.myFrames.Count; i++)
        {
            var f = _currentTutorial.myFrames[i];
            if (f.frameName.Equals("TryPassAgain"))
            {
                _currentFrame = f;
                TutorialMaster.frame.Goto(i);
                StopAllCoroutines();
                break;
            }
        }
    }

    /// <summary>
    /// Runs the breakaway on the user's first card and reads the shooting minigame's result. A goal
    /// sets the user team's stanchion colours, lights the goal light, resets to a faceoff and jumps
    /// to NiceBreakAwayGoal; anything else retries.
    /// </summary>
    IEnumerator PlayBreakAwayGame()
    {
        Hockey.game.PlayBreakawayGame(Hockey.game._userPlayerCards[0]);

        yield return new WaitUntil(() => Hockey.game._shootingGame.lastResult != Minigame.eMinigameResult.Pending);
        _isPlayingSkillGame = false;
        switch (Hockey.game._shootingGame.lastResult)
        {
            case Minigame.eMinigameResult.Goal:
                Hockey.game._stadiumColorSetter.SetUserTeamStanchionColors();
                Hockey.game._goalLights.TurnOnGoalLight();
                Hockey.game.SetupFaceoff();
                Hockey.game.ShowCpuPlayerCards(true);
                Hockey.game._shootingGame.gameObject.SetActive(false);
                GoToFrameNamed("NiceBreakAwayGoal");
                yield break;
        }

        TryBreakAwayAgain();
    }

    /// <summary>
    /// Same search-and-stop pattern as TryPassingAgain, targeting TryBreakAwayAgain.
    /// </summary>
    private void TryBreakAwayAgain()
    {
        for (int i = 0; i < _currentTutorial.myFrames.Count; i++)
        {
            var f = _currentTutorial.myFrames[i];
            if (f.frameName.Equals("TryBreakAwayAgain"))
            {
                _currentFrame = f;
                TutorialMaster.frame.Goto(i);
                StopAllCoroutines();
                break;
            }
        }
    }

    /// <summary>
    /// Same flow as the breakaway, but it starts the regular shooting minigame and a goal jumps to
    /// NiceGoal.
    /// </summary>
    IEnumerator PlayShootingGame()
    {
        Hockey.game.PlayShootingGame(Hockey.game._userPlayerCards[0]);

        yield return new WaitUntil(() => Hockey.game._shootingGame.lastResult != Minigame.eMinigameResult.Pending);
        _isPlayingSkillGame = false;
        switch (Hockey.game._shootingGame.lastResult)
        {
            case Minigame.eMinigameResult.Goal:
                Hockey.game._stadiumColorSetter.SetUserTeamStanchionColors();
                Hockey.game._goalLights.TurnOnGoalLight();
                Hockey.game.SetupFaceoff();
                Hockey.game.ShowCpuPlayerCards(true);
                Hockey.game._shootingGame.gameObject.SetActive(false);
                GoToFrameNamed("NiceGoal");
                yield break;
        }

        TryShootingAgain();
    }

    /// <summary>
    /// Same search-and-stop pattern, targeting TryShotAgain.
    /// </summary>
    private void TryShootingAgain()
    {
        for (int i = 0; i < _currentTutorial.myFrames.Count; i++)
        {
            var f = _currentTutorial.myFrames[i];
            if (f.frameName.Equals("TryShotAgain"))
            {
                _currentFrame = f;
                TutorialMaster.frame.Goto(i);
                StopAllCoroutines();
                break;
            }
        }
    }

    /// <summary>
    /// Waits one frame, then has the CPU's first card shoot on the user. Completion is detected by
    /// the goalie game object no longer being active rather than by polling lastResult. The counter
    /// grows on every attempt, saves included.
    /// </summary>
    IEnumerator PlayGoalieGame()
    {
        yield return null;

        Hockey.game.PlayGoalieGame(Hockey.game._cpuPlayerCards[0]);

        while (Hockey.game._goalieGame.isActiveAndEnabled)
        {
            yield return null;
        }
        
        _isPlayingSkillGame = false;
        _isPlayingGoalieGame = false;
        _playGoalieCounter++;
        switch (Hockey.game._goalieGame.lastResult)
        {
            case Minigame.eMinigameResult.Save:
                GoToFrameNamed("NiceSave");
                yield break;
        }

        // Non-save outcome: the goal light is lit before the retry frame is chosen.
        Hockey.game._goalLights.TurnOnGoalLight(false, true);
        TryGoalieAgain();
    }

    /// <summary>
    /// Chooses the retry frame from _playGoalieCounter. For example, after the first and second
    /// misses the counter is 1 or 2 and TryGoalieAgain is shown; after the third miss it is 3
    /// (greater than 2) and GoalieGameLetsMoveOn is shown. Either match stops all coroutines.
    /// </summary>
    private void TryGoalieAgain()
    {
        for (int i = 0; i < _currentTutorial.myFrames.Count; i++)
        {
            var f = _currentTutorial.myFrames[i];
            
            // The counter does not change inside the loop, so each call searches for just one of
            // the two names.
            if (_playGoalieCounter > 2)
            {
                if (f.frameName.Equals("GoalieGameLetsMoveOn"))
                {
                    _currentFrame = f;
                    TutorialMaster.frame.Goto(i);
                    StopAllCoroutines();
                    break;
                }
            }
            else
            {
                if (f.frameName.Equals("TryGoalieAgain"))
                {
                    _currentFrame = f;
                    TutorialMaster.frame.Goto(i);
                    StopAllCoroutines();
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Ids past the last tutorial log an error and leave no tutorial running. For example, with two
    /// tutorials, id 2 is greater than 1 and is rejected.
    /// </summary>
    IEnumerator WaitForMetaGame()
    {
        yield return new WaitUntil(() => Hockey.game._isTutorialGame);
        if (Game.currentGameInfo._id > TutorialMasterScript.myTutorials.Count - 1)
        {
            Debug.LogError("Tutorial is missing for this game Id");
            yield break;
        }
        StartTutorial(Game.currentGameInfo._id);
    }

    /// <summary>
    /// Resets library data and reinitialises tutorial and frame state, stopping any tutorial
    /// already playing before starting the one at index. The local mirrors then point at that
    /// tutorial's first frame, which Update acts on.
    /// </summary>
    private void StartTutorial(int index)
    {
        TutorialMaster.data.Reset();
        TutorialMaster.tutorial.Init();
        TutorialMaster.frame.Init();
        
        if (TutorialMaster.tutorial.isPlaying)
            TutorialMaster.tutorial.Stop();

        TutorialMaster.tutorial.Start(index, false);

        _currentTutorial = TutorialMasterScript.myTutorials[index];
        _currentFrame = _currentTutorial.myFrames[0];
    }

    /// <summary>
    /// Steps the library forward and reads the new frame by the library's id, so local and library
    /// frame order must match. Hiding both overlays lets Update rebuild dialogue for the new frame
    /// before FrameSetup adds any highlight.
    /// </summary>
    private void GoToNextFrame()
    {
        TutorialMaster.frame.Next();

        _currentFrame = _currentTutorial.myFrames[TutorialMaster.frame.id];

        DialogueBox.Dialogue.gameObject.SetActive(false);
        UiHighlighter.gameObject.SetActive(false);
        FrameSetup();
    }

    /// <summary>
    /// The first frame with a matching name wins. If no name matches, the current frame and library
    /// position stay as they are, but FrameSetup still runs for the old frame.
    /// </summary>
    private void GoToFrameNamed(string frameName)
    {
        for (int i = 0; i < _currentTutorial.myFrames.Count; i++)
        {
            var f = _currentTutorial.myFrames[i];
            if (f.frameName.Equals(frameName))
            {
                _currentFrame = f;

                DialogueBox.Dialogue.gameObject.SetActive(false);
                UiHighlighter.gameObject.SetActive(false);

                TutorialMaster.frame.Goto(i);
                break;
            }
        }

        FrameSetup();
    }

    /// <summary>
    /// A forced move takes precedence and ends setup. Otherwise only the listed frames for game ids
    /// 0 and 1 get extra setup; all other frames rely on Update for dialogue or minigames.
    /// </summary>
    private void FrameSetup()
    {
        if (DetermineForceMove())
            return;

        if (Game.currentGameInfo._id == 0)
        {
            if (_currentFrame.frameName.Equals("Intro 5"))
            {
                if (!UiHighlighter.gameObject.activeSelf)
                {
                    UiHighlighter.gameObject.SetActive(true);
                }

                // Anchors are found by GameObject name among loaded UIHighlight components, and
                // the first one with the target name is shown. Intro 5 to Intro 8 each do this for
                // a different anchor.
                UIHighlight[] highlights = FindObjectsOfType<UIHighlight>();
                foreach (UIHighlight highlight in highlights)
                {
                    if (highlight.gameObject.name.Equals("Match3BoardHighlight"))
                    {
                        UiHighlighter.Show(highlight.gameObject, LocalizationUtil.GetString(_currentFrame.descriptionText));
                        break;
                    }
                }
            }
            else if (_currentFrame.frameName.Equals("Intro 6"))
            {
                if (!UiHighlighter.gameObject.activeSelf)
                {
                    UiHighlighter.gameObject.SetActive(true);
                }

                UIHighlight[] highlights = FindObjectsOfType<UIHighlight>();
                foreach (UIHighlight highlight in highlights)
                {
                    if (highlight.gameObject.name.Equals("HockeyGameHighlight"))
                    {
                        UiHighlighter.Show(highlight.gameObject, LocalizationUtil.GetString(_currentFrame.descriptionText));
                        break;
                    }
                }
            }
            else if (_currentFrame.frameName.Equals("Intro 7"))
            {
                if (!UiHighlighter.gameObject.activeSelf)
                {
                    UiHighlighter.gameObject.SetActive(true);
                }

                UIHighlight[] highlights = FindObjectsOfType<UIHighlight>();
                foreach (UIHighlight highlight in highlights)
                {
                    if (highlight.gameObject.name.Equals("YourTeamHighlight"))
                    {
                        UiHighlighter.Show(highlight.gameObject, LocalizationUtil.GetString(_currentFrame.descriptionText));
                        break;
                    }
                }

            }
            else if (_currentFrame.frameName.Equals("Intro 8"))
            {
                if (!UiHighlighter.gameObject.activeSelf)
                {
                    UiHighlighter.gameObject.SetActive(true);
                }

                UIHighlight[] highlights = FindObjectsOfType<UIHighlight>();
                foreach (UIHighlight highlight in highlights)
                {
                    if (highlight.gameObject.name.Equals("CPUTeamHighlight"))
                    {
                        UiHighlighter.Show(highlight.gameObject, LocalizationUtil.GetString(_currentFrame.descriptionText));
                        break;
                    }
                }
            }
        }
        else if (Game.currentGameInfo._id == 1)
        {
            if (_currentFrame.frameName.Equals("CPU Attack"))
            {
                // Runs as a coroutine so the jump to Attack Damage waits for the attack animation.
                StartCoroutine(DoFakeCPUAttack());
            }
            else if (_currentFrame.frameName.Equals("BreakAway"))
            {
                // Places a sniper bomb gem at the board centre using integer division; on a 7-by-9
                // board that is column 3, row 4. The same cell is then read from boardData to
                // highlight it.
                Match3Board.board.ReplaceGem(Match3Board.board._width / 2, Match3Board.board._height / 2, eGemType.Sniper, eGemBonusType.Bomb_L);
                GameObject gemToHighlight = Match3Board.board.boardData[Match3Board.board._width / 2][Match3Board.board._height / 2].gameObject;
                

                if (!UiHighlighter.gameObject.activeSelf)
                {
                    UiHighlighter.gameObject.SetActive(true);
                }

                // A tap on the highlighter viewport calls OnGoalLightTapped, which jumps to
                // BreakAwayGame.
                UiHighlighter.OnViewPortTappedListeners += OnGoalLightTapped;
                UiHighlighter.Show(gemToHighlight,
                    LocalizationUtil.GetString(_currentFrame.descriptionText), false, true, true);
            }
            else if (_currentFrame.frameName.Equals("OffensiveZone"))
            {
                // Moves play to the last battle zone; with 3 zones the index becomes 2.
                Hockey.game.currentBattleZoneIdx = Hockey.game._battleZones.Count - 1;
                Hockey.game.SetupAtCurrentBattleZone();
            }
        }
    }

    private void OnGoalLightTapped()
    {
        GoToFrameNamed("BreakAwayGame");
    }

    /// <summary>
    /// The CPU's first active card attacks the user's health card. The loop polls flyaways each
    /// frame so Attack Damage appears only after the attack has finished animating.
    /// </summary>
    private IEnumerator DoFakeCPUAttack()
    {
        Hockey.game.activeCpuCards[0].AttackCard(Hockey.game._userHealthCard);

        while (Match3Board.flyaways.isBusy)
            yield return null;
        GoToFrameNamed("Attack Damage");
    }

    /// <summary>
    /// Builds a guaranteed three-gem move for the frame and highlights those gems. It returns true
    /// only when gems came back, and that tells FrameSetup to skip the rest of its setup. The
    /// sniper move in game 0 is offered only until DestroyedEnemy2 has been recorded.
    /// </summary>
    private bool DetermineForceMove()
    {
        List<GameObject> gemsToMove = new List<GameObject>();
        bool fullBoardForMove = true;
        if (Game.currentGameInfo._id == 0 && _currentFrame.frameName.Equals("Match3_Sniper" ))
        {
            if (!TutorialEvents.Any(e => e.EventName.Equals("DestroyedEnemy2")))
            {
                // Set before knowing whether reconstruction returned any gems.
                _isCardPowerUpTutorialReady = true;
                var gems = Match3Board.board.ReconstructBoardForAvailableMove(eGemType.Sniper, 3);
                foreach (var g in gems)
                {
                    gemsToMove.Add(g.gameObject);
                }

                fullBoardForMove = false;
            }
            
            
        }
        else if (Game.currentGameInfo._id == 1 && _currentFrame.frameName.Equals("Match3ForPassing"))
        {
            var gems = Match3Board.board.ReconstructBoardForAvailableMove(eGemType.Puck, 3);
            foreach (var g in gems)
            {
                gemsToMove.Add(g.gameObject);
            }

            fullBoardForMove = false;
            // Armed for BoardDidMatch3 even if the highlight list ends up empty.
            _isPendingForPassingGame = true;
        }

        // An empty reconstruction means no highlight and false, so the frame gets normal setup.
        bool didForceMove = gemsToMove.Count > 0;
        if (didForceMove)
        {
            if (!UiHighlighter.gameObject.activeSelf)
            {
                UiHighlighter.gameObject.SetActive(true);
            }

            UiHighlighter.Show(gemsToMove, LocalizationUtil.GetString(_currentFrame.descriptionText), false, fullBoardForMove, false);
        }

        return didForceMove;
    }

    /// <summary>
    /// The title key is the frame's description key plus "_TITLE". For TryGoalieAgain, the body key
    /// adds the attempt count: key "K" with counter 2 reads "K_2".
    /// </summary>
    private void SetupDialogueBox()
    {
        DialogueBox.TitleText.text = LocalizationUtil.GetString(_currentFrame.descriptionText + "_TITLE");
        if (_currentFrame.frameName.Equals("TryGoalieAgain"))
            DialogueBox.BodyText.text = LocalizationUtil.GetString(_currentFrame.descriptionText + "_" + _playGoalieCounter);
        else
            DialogueBox.BodyText.text = LocalizationUtil.GetString(_currentFrame.descriptionText);

        DialogueBox.Dialogue.gameObject.SetActive(true);
    }

    /// <summary>
    /// Dismissals use the game-specific jump tables for ids 0 and 1; any other game just steps to
    /// the next frame in list order.
    /// </summary>
    public void OnDialogueClick()
    {
        if (Game.currentGameInfo._id == 0)
        {
            DetermineOffensiveFrame();
        }
        else if (Game.currentGameInfo._id == 1)
        {
            DetermineDefensiveFrame();
        }
        else
        {
            GoToNextFrame();
        }
    }

    /// <summary>
    /// Game 1 jump table: the first matching name jumps and returns, and any unlisted frame falls
    /// through to the next frame in list order.
    /// </summary>
    private void DetermineDefensiveFrame()
    {
        if (_currentFrame.frameName.Equals("Attack Damage"))
        {
            GoToFrameNamed("Attack Damage 3");
            return;
        }


        if (_currentFrame.frameName.Equals("Attack Damage 3"))
        {
            GoToFrameNamed("GoalieGame");
            return;
        }

        if (_currentFrame.frameName.Equals("TryGoalieAgain"))
        {
            GoToFrameNamed("GoalieGame");
            return;
        }

        // A save and giving up after the third miss both count as finishing the goalie step.
        if (_currentFrame.frameName.Equals("NiceSave") || _currentFrame.frameName.Equals("GoalieGameLetsMoveOn"))
        {
            if (IsTutorialFinished())
            {
                GoToFrameNamed("TutorialCompleted");
            }
            else
            {
                TutorialEvents.Add(new TutorialEventDescriptor() { EventName = "GoalieGameComplete" });
                GoToFrameNamed("PassingIntro");
            }
            return;
        }

        if (_currentFrame.frameName.Equals("PassingIntro"))
        {
            GoToFrameNamed("Match3ForPassing");
            return;
        }


        // Reached after the passing forced-move match; the faceoff is reset before the passing
        // minigame frame.
        if (_currentFrame.frameName.Equals("PassingIntro2"))
        {
            Hockey.game.SetupFaceoff();
            GoToFrameNamed("PassingGame");
            
            return;
        }

        if (_currentFrame.frameName.Equals("TryPassAgain"))
        {
            GoToFrameNamed("PassingGame");
            return;
        }

        if (_currentFrame.frameName.Equals("NicePass"))
        {
            if (IsTutorialFinished())
            {
                GoToFrameNamed("TutorialCompleted");
            }
            else
            {
                TutorialEvents.Add(new TutorialEventDescriptor() { EventName = "PassingGameComplete" });
                GoToFrameNamed("OffensiveZone");
            }
            return;
        }

        if (_currentFrame.frameName.Equals("PowerUpFinished"))
        {
            GoToFrameNamed("BreakAwayGame");
            return;
        }

        if (_currentFrame.frameName.Equals("BreakAwayIntro"))
        {
            GoToFrameNamed("BreakAway");
            return;
        }

        if (_currentFrame.frameName.Equals("TryBreakAwayAgain"))
        {
            GoToFrameNamed("BreakAwayGame");
            return;
        }

        if (_currentFrame.frameName.Equals("NiceBreakAwayGoal"))
        {
            GoToFrameNamed("TutorialCompleted");
            return;
        }

        // Ends the tutorial: the match is recorded as a win, the library tutorial stops and the
        // Main scene loads.
        if (_currentFrame.frameName.Equals("TutorialCompleted"))
        {
            Game.currentGameInfo.result = GameInfo.eResult.WIN;
            TutorialMaster.tutorial.Stop();
            Game.LoadScene("Main");
            return;
        }

        GoToNextFrame();
    }

    /// <summary>
    /// Game 0 jump table; unlike the defensive one, several branches fall through to GoToNextFrame
    /// instead of returning.
    /// </summary>
    private void DetermineOffensiveFrame()
    {

        if (_currentFrame.frameName.Equals("Match3Intro"))
        {
            // Once DestroyedEnemy2 is recorded, Match3Intro skips the sniper step and just
            // advances.
            if (!TutorialEvents.Any(e => e.EventName.Equals("DestroyedEnemy2")))
            {
                GoToFrameNamed("Match3_Sniper");
                return;
            }
        }

        // Closing a gameplay-stop frame hides the dialogue, nulls the frame so Update idles, and
        // marks the pending stop complete. It depends on _currentTutorialEvent having been set by
        // OnGamePlayStoppedForTutorialEvent.
        if (_currentFrame.frameName.Equals("CardsChargedUp"))
        {
            DialogueBox.Dialogue.gameObject.SetActive(false);
            _currentFrame = null;
            _currentTutorialEvent.Completed = true;
            _currentTutorialEvent = null;
            return;
        }


        if (_currentFrame.frameName.Equals("PlayersAttacked"))
        {
            DialogueBox.Dialogue.gameObject.SetActive(false);
            _currentFrame = null;
            _currentTutorialEvent.Completed = true;
            _currentTutorialEvent = null;
            return;
        }


        if (_currentFrame.frameName.Equals("DestroyedEnemy"))
        {
            GoToFrameNamed("DestroyedEnemy2");
            return;
        }

        if (_currentFrame.frameName.Equals("DestroyedEnemy2"))
        {
            GoToFrameNamed("ShootingGame");
            return;
        }

        if (_currentFrame.frameName.Equals("TryShotAgain"))
        {
            GoToFrameNamed("ShootingGame");
            return;
        }

        if (_currentFrame.frameName.Equals("NiceGoal"))
        {
            // When steps remain, NiceGoal continues to the next frame in order.
            if (IsTutorialFinished())
            {
                GoToFrameNamed("TutorialCompleted");
                return;
            }
        }

        if (_currentFrame.frameName.Equals("TutorialCompleted"))
        {
            Game.currentGameInfo.result = GameInfo.eResult.WIN;
            // Records a win and loads the Main scene.
            Game.LoadScene("Main");
        }

        GoToNextFrame();
    }


    /// <summary>
    /// Marks a move in progress so the spawned coroutines wait for it to end. In game 0, only the
    /// first match set's first gem decides which intro runs: puck goes to the puck meter, heart to
    /// energy, and anything else to the attack gems intro.
    /// </summary>
    private void BoardDidMatch3(Match3Results results)
    {
        _isGemMove = true;

        if (_isCardPoweredUp)
        {
            UiHighlighter.gameObject.SetActive(false);
        }
        else
        {

            foreach(MatchSet set in results.allSets)
            {

                if (Game.currentGameInfo._id == 0)
                {
                    if (set._gems[0]._gemType == eGemType.Puck)
                    {
                        StartCoroutine(PuckMeterTutorial());
                    }
                    else if (set._gems[0]._gemType == eGemType.Heart)
                    {
                        StartCoroutine(EnergyTutorial());
                    }
                    else
                    {
                        StartCoroutine(AttackGemsTutorial());
                    }

                    break;
                }
                else if (Game.currentGameInfo._id == 1)
                {
                    if (_isPendingForPassingGame)
                    {
                        GoToFrameNamed("PassingIntro2");
                    }

                    // In game 1, only a pending passing step reacts, and only once per match
                    // event.
                    break;
                }

            }

        }
    }

    /// <summary>
    /// Releases the gem tutorial coroutines waiting on _isGemMove; with a powered-up card it jumps
    /// to PowerUpFinished.
    /// </summary>
    private void OnMoveEnded()
    {
        _isGemMove = false;

        if (_isCardPoweredUp)
            GoToFrameNamed("PowerUpFinished");
    }

    /// <summary>
    /// Handles a shooting minigame started by the game itself; the waiter starts only if none is
    /// running. Overlays are hidden either way so they do not cover the minigame.
    /// </summary>
    private void OnShootingGameStarting()
    {
        if (!_isPlayingSkillGame)
        {
            _isPlayingSkillGame = true;
            
            StartCoroutine(WaitOnShootingGame());
        }

        DialogueBox.Dialogue.gameObject.SetActive(false);
        UiHighlighter.gameObject.SetActive(false);
    }

    /// <summary>
    /// Goalie counterpart of OnShootingGameStarting; the retries it leads to do not add to
    /// _playGoalieCounter.
    /// </summary>
    private void OnGoalieGameStarting()
    {
        if (!_isPlayingSkillGame)
        {
            _isPlayingSkillGame = true;
            _isPlayingGoalieGame = true;
            StartCoroutine(WaitOnGoalieGame());
        }

        DialogueBox.Dialogue.gameObject.SetActive(false);
        UiHighlighter.gameObject.SetActive(false);
    }

    /// <summary>
    /// The stop is remembered even when it returns early. In game 0, CardsChargedUp before the
    /// sniper move is completed and ignored. In game 1, every stop is marked completed up front but
    /// can still show its frame. A name seen for the first time that has a matching frame is
    /// recorded and shown; repeats and names without a frame are simply completed.
    /// </summary>
    private void OnGamePlayStoppedForTutorialEvent(TutorialEventDescriptor eventDescriptor)
    {
        if (_currentTutorialEvent != null)
        {
            Debug.LogWarning("Careful! We are overwritting current Tutorial Manager's Game-stop event somehow!");
        }

        _currentTutorialEvent = eventDescriptor;
        if (Game.currentGameInfo._id == 0)
        {
            if (eventDescriptor.EventName.Equals("CardsChargedUp") && !_isCardPowerUpTutorialReady)
            {
                eventDescriptor.Completed = true;
                return;
            }
        } else if (Game.currentGameInfo._id == 1 )
        {
            eventDescriptor.Completed = true;
        }

        if (!TutorialEvents.Any(e => e.EventName.Equals(eventDescriptor.EventName)))
        {
            if (!_currentTutorial.myFrames.Any(frame => frame.frameName.Equals(eventDescriptor.EventName)))
            {
                eventDescriptor.Completed = true;
                return;
            }

            TutorialEvents.Add(eventDescriptor);
            GoToFrameNamed(eventDescriptor.EventName);
        }
        else
        {
            eventDescriptor.Completed = true;
        }
    }

    /// <summary>
    /// Waiter for game-started shooting: a goal lights up the user team and jumps to NiceGoal
    /// without resetting the faceoff; a miss retries.
    /// </summary>
    IEnumerator WaitOnShootingGame()
    {
        yield return new WaitUntil(() => Hockey.game._shootingGame.lastResult != Minigame.eMinigameResult.Pending);
        _isPlayingSkillGame = false;
        switch (Hockey.game._shootingGame.lastResult)
        {
            case Minigame.eMinigameResult.Goal:
                Hockey.game._stadiumColorSetter.SetUserTeamStanchionColors();
                Hockey.game._goalLights.TurnOnGoalLight();
                GoToFrameNamed("NiceGoal");
                yield break;
        }
        TryShootingAgain();
    }

    /// <summary>
    /// Polls lastResult instead of the game object's active state and leaves the attempt counter
    /// unchanged.
    /// </summary>
    IEnumerator WaitOnGoalieGame()
    {
        yield return new WaitUntil(() => Hockey.game._goalieGame.lastResult != Minigame.eMinigameResult.Pending);
        _isPlayingSkillGame = false;
        _isPlayingGoalieGame = false;

        switch (Hockey.game._goalieGame.lastResult)
        {
            case Minigame.eMinigameResult.Save:
                GoToFrameNamed("NiceSave");
                yield break;
            default:
                break;
        }
        TryGoalieAgain();
    }

    /// <summary>
    /// After the move settles, a finished tutorial jumps to TutorialCompleted. The first attack-gem
    /// match records DestroyedEnemy and shows its frame; later ones show AlreadyMatched and reset
    /// to a faceoff.
    /// </summary>
    IEnumerator AttackGemsTutorial()
    {
        while (_isGemMove)
        {
            yield return null;
        }

        if (IsTutorialFinished())
        {
            GoToFrameNamed("TutorialCompleted");
            yield break;
        }

        if (!TutorialEvents.Any(e => e.EventName.Equals("DestroyedEnemy")))
        {
            TutorialEvents.Add(new TutorialEventDescriptor()
            {
                Completed = false,
                EventName = "DestroyedEnemy"
            });
            GoToFrameNamed("DestroyedEnemy");

        }
        else
        {
            GoToFrameNamed("AlreadyMatched");
            Hockey.game.SetupFaceoff();
        }
    }

    /// <summary>
    /// Same flow for puck matches, using PuckMeter1 as both event and frame name.
    /// </summary>
    IEnumerator PuckMeterTutorial()
    {
        while (_isGemMove)
        {
            yield return null;
        }

        if (IsTutorialFinished())
        {
            GoToFrameNamed("TutorialCompleted");
            yield break;
        }

        if (!TutorialEvents.Any(e => e.EventName.Equals("PuckMeter1")))
        {
            TutorialEvents.Add(new TutorialEventDescriptor()
            {
                Completed = false,
                EventName = "PuckMeter1"
            });
            GoToFrameNamed("PuckMeter1");
        }
        else
        {
            GoToFrameNamed("AlreadyMatched");
            Hockey.game.SetupFaceoff();
        }
    }

    /// <summary>
    /// Same flow for heart matches, using EnergyIntro as both event and frame name.
    /// </summary>
    IEnumerator EnergyTutorial()
    {
        while (_isGemMove)
        {
            yield return null;
        }

        if (IsTutorialFinished())
        {
            GoToFrameNamed("TutorialCompleted");
            yield break;
        }

        if (!TutorialEvents.Any(e => e.EventName.Equals("EnergyIntro")))
        {
            TutorialEvents.Add(new TutorialEventDescriptor()
            {
                Completed = false,
                EventName = "EnergyIntro"
            });
            GoToFrameNamed("EnergyIntro");

        }
        else
        {
            GoToFrameNamed("AlreadyMatched");
            Hockey.game.SetupFaceoff();
        }
    }


    /// <summary>
    /// Game 0 is finished when EnergyIntro, DestroyedEnemy2 and PuckMeter1 are all recorded, and
    /// game 1 when its three minigame completions are. Any other game id counts as finished.
    /// </summary>
    private bool IsTutorialFinished()
    {
        if (Game.currentGameInfo._id == 0)
        {
            return TutorialEvents.Any(e => e.EventName.Equals("EnergyIntro")) && TutorialEvents.Any(e => e.EventName.Equals("DestroyedEnemy2")) && TutorialEvents.Any(e => e.EventName.Equals("PuckMeter1"));
        }
        else if (Game.currentGameInfo._id == 1)
        {
            return TutorialEvents.Any(e => e.EventName.Equals("GoalieGameComplete")) &&
                   TutorialEvents.Any(e => e.EventName.Equals("PassingGameComplete")) &&
                   TutorialEvents.Any(e => e.EventName.Equals("BreakAwayGameComplete"));
        }

        return true;
    }


    #region returning-user tutorials


    // ---- FIRST_TIME_SHOOTING ----
    public void StartShootingTutorial()
    {
        // Opens the shooting bookend and waits for the returning-user shot's result.
        Game.Tutorial.HandleMiniGameBookends("SHOOTING", true);
        StartCoroutine(WaitOnShootingTut());
    }

    IEnumerator WaitOnShootingTut()
    {
        // A goal lights up the user team and finishes after a delay; any other result replays the
        // story.
        yield return new WaitUntil(() => Hockey.game._shootingGame.lastResult != Minigame.eMinigameResult.Pending);
        switch (Hockey.game._shootingGame.lastResult)
        {
            case Minigame.eMinigameResult.Goal:
                Hockey.game._stadiumColorSetter.SetUserTeamStanchionColors();
                Hockey.game._goalLights.TurnOnGoalLight();
                StartCoroutine(FinishShootingTutorial());
                yield break;
        }
        StartCoroutine(ShootAgain());
    }

    IEnumerator ShootAgain()
    {
        // After a 2-second pause the repeat story starts. StopAllCoroutines then ends every
        // coroutine on this component, not just this one.
        yield return new WaitForSeconds(2f);
        Game.Tutorial.tutController.StartStory(Game.tutManager.stories.FIRST_TIME_REPEAT_SHOT, "FIRST_TIME_REPEAT_SHOT");
        StopAllCoroutines();
    }

    IEnumerator FinishShootingTutorial()
    {
        // After 2 seconds the shooting bookend is closed and all coroutines on this component
        // stop.
        yield return new WaitForSeconds(2f);
        Game.Tutorial.HandleMiniGameBookends("SHOOTING", false);
        StopAllCoroutines();
    }



    // ---- FIRST_TIME_DEFENDING ----
    public void StartGoalieTutorial()
    {
        // Opens the defending bookend and waits for the goalie result.
        Game.Tutorial.HandleMiniGameBookends("DEFENDING", true);
        StartCoroutine(WaitOnGoalieTut());
    }

    IEnumerator WaitOnGoalieTut()
    {
        // Raised before waiting and lowered only by FinishGoalieTutorial, so a retry leaves it
        // set.
        _isPlayingGoalieGame = true;
        yield return new WaitUntil(() => Hockey.game._goalieGame.lastResult != Minigame.eMinigameResult.Pending);
        switch (Hockey.game._goalieGame.lastResult)
        {
            case Minigame.eMinigameResult.Save:
                StartCoroutine(FinishGoalieTutorial());
                yield break;
        }
        StartCoroutine(DefendAgain());
    }

    IEnumerator DefendAgain()
    {
        // After 2 seconds the repeat goalie story starts and all coroutines stop.
        yield return new WaitForSeconds(2f);
        Game.Tutorial.tutController.StartStory(Game.tutManager.stories.FIRST_TIME_REPEAT_GOALIE, "FIRST_TIME_REPEAT_GOALIE");
        StopAllCoroutines();
    }

    IEnumerator FinishGoalieTutorial()
    {
        // After 2 seconds the defending bookend closes and the goalie flag is cleared.
        yield return new WaitForSeconds(2f);
        Game.Tutorial.HandleMiniGameBookends("DEFENDING", false);
        _isPlayingGoalieGame = false;
        StopAllCoroutines();
    }



    // ---- FIRST_TIME_PASSING ----
    public void StartPassingTutorial()
    {
        // Opens the passing bookend and waits for the pass result.
        Game.Tutorial.HandleMiniGameBookends("PASSING", true);
        StartCoroutine(WaitOnPassingTut());
    }

    IEnumerator WaitOnPassingTut()
    {
        // PassSuccess finishes after a delay; any other result replays the passing story.
        yield return new WaitUntil(() => Hockey.game._passingGame.lastResult != Minigame.eMinigameResult.Pending);
        switch (Hockey.game._passingGame.lastResult)
        {
            case Minigame.eMinigameResult.PassSuccess:
                StartCoroutine(FinishPassingTutorial());
                yield break;
        }
        StartCoroutine(PassAgain());
    }

    IEnumerator PassAgain()
    {
        // After 2 seconds the repeat passing story starts and all coroutines stop.
        yield return new WaitForSeconds(2f);
        Game.Tutorial.tutController.StartStory(Game.tutManager.stories.FIRST_TIME_REPEAT_PASSING, "FIRST_TIME_REPEAT_PASSING");
        StopAllCoroutines();
    }

    IEnumerator FinishPassingTutorial()
    {
        // After 2 seconds the passing bookend closes and all coroutines on this component stop.
        yield return new WaitForSeconds(2f);
        Game.Tutorial.HandleMiniGameBookends("PASSING", false);
        StopAllCoroutines();
    }
    #endregion
}
