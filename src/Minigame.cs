/*
 * Base component for the hockey minigames. Init links the puck back to this component, creates the
 * shared ground plane and records where the shot position starts, so subclasses can restore it
 * each round. OnEnable and OnDisable show or hide the gameplay object and pause or resume the
 * board's blocker popup. Subclasses report an outcome through OnShotComplete, which acts only
 * while the last result is Pending. It then runs DoEnding, which stores the result, updates
 * effects and score through Hockey.game, waits, sets up the next play, resets the puck and goalie,
 * and deactivates this object. GetViewportPos, GetRay and GetWorldPos chain together to turn a
 * pointer event into a normalized position, a camera ray and a point on the ground plane.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.EventSystems;
using System.Collections.Generic;

/// <summary>
/// The base class for all Minigames.
/// </summary>
public class Minigame : MonoBehaviour
{

    public GameObject _gameplayObj;
    public Camera _cam;
    public ShootingPuck _puck;
    public Goalie _goalie;
    public Transform _shotPos;
    /// <summary>
    /// Static, so every Minigame instance shares it; each Init rebuilds it as the upward-facing
    /// plane through the origin.
    /// </summary>
    protected static Plane _groundPlane;
    protected bool _isInitialized = false;
    /// <summary>
    /// Subclasses set this when a round starts, and OnShotComplete resets it to 0, so delayed
    /// coroutines holding an older id can tell that their round is over.
    /// </summary>
    protected long _sessionId = 0;

    // State
    protected bool _isUser = true;
    /// <summary>
    /// Stays Pending until DoEnding records an outcome; while it holds any other value,
    /// OnShotComplete ignores new results until a subclass resets it.
    /// </summary>
    protected eMinigameResult _lastResult = eMinigameResult.Pending;
    /// <summary>
    /// Starts invalid; Init fills it with the shot position's local position, and subclasses use it
    /// to put the shot position back each round.
    /// </summary>
    protected Vector3 _initialShotPos = MathUtil.INVALID_VECTOR3;

    /// <summary>
    /// The game's type.
    /// </summary>
    public enum eGameType
    {
        Shooting = 0,
        Goalie,
        Passing,
        Checking,
        Hitting,
        Deke
    }

    // Result of most recent shot
    public enum eMinigameResult
    {
        Miss = 0,
        Save,
        Goal,
        PassSuccess,
        PassFail,
        HitWin,
        HitFail,
        CheckWin,
        CheckFail,
        Pending
    }

    /// <summary>
    /// Perform initialization.
    /// </summary>
    protected void Init()
    {
        // _puck and _shotPos must already be set, because both are dereferenced here.
        _groundPlane = new Plane(Vector3.up, Vector3.zero);
        _puck.minigame = this;
        _isInitialized = true;
        _lastResult = eMinigameResult.Pending;
        _initialShotPos = _shotPos.transform.localPosition;
    }

    protected void OnEnable()
    {
        if (_gameplayObj != null)
        {
            _gameplayObj.SetActive(true);
        }

        // The board's blocker popup is stopped while a minigame is shown and resumed in OnDisable.
        if (Match3Board.board._blockerPopUp != null)
        {
            Match3Board.board._blockerPopUp.Stop();
        }
    }

    protected void OnDisable()
    {
        if (_gameplayObj != null)
        {
            _gameplayObj.SetActive(false);
        }
        if (Match3Board.board._blockerPopUp != null)
        {
            Match3Board.board._blockerPopUp.Resume();
        }
        Hockey.game.SetTargetCardForUser(null, true);

    }

    /// <summary>
    /// Called at the end of the shot with the outcome.
    /// </summary>
    /// <param name="result"></param>
    public void OnShotComplete(eMinigameResult result)
    {
        // DoEnding moves _lastResult off Pending before its first yield, so a second report during
        // the ending sequence is dropped.
        if (_lastResult == eMinigameResult.Pending)
        {
            // The session id is cleared even when the object is inactive, so pending timeouts from
            // this round no longer match.
            _sessionId = 0;

            // Unity cannot start a coroutine on an inactive GameObject; in that case the result is
            // not recorded and _lastResult stays Pending.
            if (gameObject.activeInHierarchy)
            {
                StartCoroutine(DoEnding(result));
            }
        }
    }

    /// <summary>
    /// Play the ending sequence.
    /// </summary>
    /// <param name="result"></param>
    protected IEnumerator DoEnding(eMinigameResult result)
    {
        if (this is ShootingGame)
        {
            (this as ShootingGame)._timerText.gameObject.SetActive(false);
        }
        _lastResult = result;

        // In a tutorial game, only the shooting-tutorial id combined with an active goalie
        // tutorial does anything beyond storing the result.
        if (Hockey.game._isTutorialGame) // Handle tutorial behavior
        {
            // Tutorial callback for shooting game
            if (Game.currentGameInfo._id == 1) // Shooting Tutorial
            {
                TutorialManager tutorialManager = FindObjectOfType<TutorialManager>();
                if (tutorialManager._isPlayingGoalieGame)
                {
                    Debug.Log("Minigame.DoEnding() being called for the goalie Tutorial. Result: " + result);
                    Hockey.game.SetupFaceoff();
                    Hockey.game.ShowCpuPlayerCards();
                    _puck.transform.position = _shotPos.position;
                    _puck.OnReset();
                    if (_goalie != null)
                    {
                        _goalie.OnReset();
                    }
                    _puck.gameObject.SetActive(false);
                    _gameplayObj.SetActive(false);
                    gameObject.SetActive(false);

                }
            }
        }
        else // Handle normal behavior
        {
            // Goal, Save and Miss credit either the user or the CPU, chosen by _isUser.
            // PassSuccess may branch into a breakaway instead.
            switch (result)
            {
                case eMinigameResult.Goal:
                    Hockey.game._effectPopupFullScreen.PlayPopupEffect(LocalizationUtil.GetString("MINIGAME_GOAL"), PopUpWordType.GOAL);
                    if (_isUser)
                    {
                        Hockey.game._stadiumColorSetter.SetUserTeamStanchionColors();
                        Hockey.game._goalLights.TurnOnGoalLight(false, false);
                        Hockey.game.AddUserGoal();
                    }
                    else
                    {
                        Hockey.game._stadiumColorSetter.SetCPUTeamStanchionColors();
                        Hockey.game._goalLights.TurnOnGoalLight(false, true);
                        Hockey.game.AddCpuGoal();
                    }

                    break;

                case eMinigameResult.Save:
                    Hockey.game._effectPopupFullScreen.PlayPopupEffect(LocalizationUtil.GetString("MINIGAME_SAVE"));
                    if (_isUser)
                    {
                        Hockey.game.AddUserMissed();
                    }
                    else
                    {
                        Hockey.game.AddCpuMissed();
                    }
                    break;

                case eMinigameResult.Miss:
                    Hockey.game._effectPopupFullScreen.PlayPopupEffect(LocalizationUtil.GetString("MINIGAME_MISS"), PopUpWordType.MISS);
                    if (_isUser)
                    {
                        Hockey.game.AddUserMissed();
                    }
                    else
                    {
                        Hockey.game.AddCpuMissed();
                    }
                    break;

                case eMinigameResult.PassSuccess:
                    // The > 0 check keeps a chance of 0 from triggering when Random.value returns
                    // exactly 0. Example: with chance 0.25, a roll of 0.1 starts a breakaway and a
                    // roll of 0.4 counts as a normal pass.
                    if (Game.currentGameInfo._breakawayBoostChance > 0 && Random.value <= Game.currentGameInfo._breakawayBoostChance)
                    {
                        Hockey.game._effectPopupFullScreen.PlayPopupEffect(LocalizationUtil.GetString("BREAKAWAY_FROM_PASS"));
                        // Gives the popup two seconds on screen before the minigame is torn down.
                        yield return new WaitForSeconds(2);

                        _puck.transform.position = _shotPos.position;
                        _puck.OnReset();
                        if (_goalie != null)
                        {
                            _goalie.OnReset();
                        }
                        _puck.gameObject.SetActive(false);


                        // Hands off to the breakaway game with a random user card. The yield break
                        // skips the scoreboard and setup steps below.
                        Hockey.game.PlayBreakawayGame(Hockey.game._userPlayerCards[Random.Range(0, Hockey.game._userPlayerCards.Count)]);
                        gameObject.SetActive(false);

                        yield break;
                    }
                    else
                    {
                        Hockey.game._effectPopupFullScreen.PlayPopupEffect(LocalizationUtil.GetString("PASS_SUCCESS"), PopUpWordType.PASS);
                        // A successful pass advances the battle zone and rewards the user with
                        // health.
                        Hockey.game.currentBattleZoneIdx++;
                        Hockey.game.AddUserHealthForBattleWin();
                    }
                    break;

                case eMinigameResult.PassFail:
                    Hockey.game._effectPopupFullScreen.PlayPopupEffect(LocalizationUtil.GetString("PASS_FAIL"));
                    break;
                default:
                    break;
            }
            // During a shootout, both the scoreboard update and the next-play setup are skipped.
            if (!Hockey.game.scoreInfo.isShootout)
            {
                Hockey.game.UpdateScoreboard();
            }

            yield return new WaitForSeconds(2);

            if (!Hockey.game.scoreInfo.isShootout)
            {
                // A goal normally leads to a faceoff, except when the goalie tutorial is running.
                // Every other result resumes play at the current battle zone.
                if (result == eMinigameResult.Goal)
                {
                    TutorialManager tutorialManager = FindObjectOfType<TutorialManager>();
                    if (tutorialManager != null && tutorialManager._isPlayingGoalieGame)
                    {
                        Hockey.game.SetupAtCurrentBattleZone(true);
                    }
                    else
                    {
                        Hockey.game.SetupFaceoff();
                    }
                }
                else
                {
                    Hockey.game.SetupAtCurrentBattleZone(true);
                }
                Hockey.game.ShowCpuPlayerCards();
            }
            // Puts the puck and goalie back at the shot position before the object is deactivated,
            // ready for the next Show.
            _puck.transform.position = _shotPos.position;
            _puck.OnReset();
            if (_goalie != null)
            {
                _goalie.OnReset();
            }
            _puck.gameObject.SetActive(false);
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Convert the drag event to a Vector3 in viewport space.
    /// </summary>
    /// <param name="eventData"></param>
    /// <returns></returns>
    public Vector3 GetViewportPos(PointerEventData eventData)
    {
        Vector2 viewportPos = eventData.position;
        RectTransform rt = null;

        if (eventData.pointerEnter != null)
        {
            rt = eventData.pointerEnter.transform as RectTransform;
        }
        // If no RectTransform is under the pointer, the method returns zero, which GetRay turns
        // into a ray through the bottom-left corner of the view.
        if (rt != null)
        {
            // Account for anchor
            RectTransformUtility.ScreenPointToLocalPointInRectangle(rt, eventData.position, eventData.pressEventCamera, out viewportPos);
            // Shifts x by half the rect's width so the left edge maps to 0. Example: width 400 at
            // scale 1 turns local x -200 into 0 (ratio 0) and +200 into 400 (ratio 1). The y value
            // is used without any shift.
            viewportPos.x += rt.rect.width * 0.5f / rt.localScale.x;

            Vector3 vPos = Vector3.zero;
            vPos.x = viewportPos.x / rt.rect.width;
            vPos.y = viewportPos.y / rt.rect.height;
            // Drags outside the rect are pinned to the nearest edge, giving a range of 0 to 1.
            vPos.x = Mathf.Clamp01(vPos.x);
            vPos.y = Mathf.Clamp01(vPos.y);
            return vPos;
        }
        else
        {
            return Vector3.zero;
        }
    }

    /// <summary>
    /// Get the ray created from the drag event.
    /// </summary>
    /// <param name="eventData"></param>
    /// <returns></returns>
    public Ray GetRay(PointerEventData eventData)
    {
        return _cam.ViewportPointToRay(GetViewportPos(eventData));
    }

    /// <summary>
    /// Get where the drag event cast its ray on the plane where all in game actions (for drags) occur.
    /// </summary>
    /// <param name="eventData"></param>
    /// <returns></returns>
    public Vector3 GetWorldPos(PointerEventData eventData)
    {
        Ray ray = GetRay(eventData);
        float rayDist = 0;

        // Raycast fails when the ray is parallel to the plane or points away from it; the world
        // origin is then returned instead.
        if (_groundPlane.Raycast(ray, out rayDist))
        {
            return ray.GetPoint(rayDist);
        }
        else
        {
            return Vector3.zero;
        }
    }

    /// <summary>
    /// Get last result.
    /// </summary>
    public Minigame.eMinigameResult lastResult
    {
        get { return _lastResult; }
    }
}
