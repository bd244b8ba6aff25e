/*
 * Runs the passing minigame. Show starts a session stamped with the current ticks, picks a pass
 * option to place the camera parent and the receiving player on its path, places a random number
 * of defenders, and starts either a lateral camera move or a timeout. The drag handlers let the
 * user pull the puck from a start region. A per-frame coroutine keeps recent drag samples in a
 * short rolling list. Either crossing the trigger layer or releasing with forward motion turns
 * those samples into a target through CalcTargetPosFromSwipe and a shot request to the puck. The
 * round ends through OnShotComplete: PassSuccess when the puck reaches the receiver, PassFail
 * after an interception once the puck settles, or Miss when the timeout finds no shot in the same
 * session.
 */
using UnityEngine;
using System;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

/// <summary>
/// One layout option. The path needs at least two nodes, since Show reads nodes 0 and 1 and the
/// last node.
/// </summary>
[Serializable]
public class PassingGameSettings
{
    public Transform camParentTransform;
    public iTweenPath path;
}

public class PassingGame : Minigame, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    /// <summary>
    /// Switched to its action color whenever a shot is requested.
    /// </summary>
    [SerializeField] private ShootLine shootLine;
    // Layers
    public LayerMask _shotStartLayer;
    /// <summary>
    /// The begin-drag ray must hit _shotStartLayer to grab the puck. Hitting _shotTriggerLayer
    /// mid-drag fires the shot. The swipe-direction raycast looks for _shotTargetLayer.
    /// </summary>
    public LayerMask _shotTriggerLayer;
    public LayerMask _shotTargetLayer;

    // Pass options
    public PassingGamePlayer _passTargetPlayer;
    protected Vector3 _passTargetPos = Vector3.zero;
    public Transform _passTarget;
    public Transform _camParent;
    /// <summary>
    /// Seconds between crossing the trigger layer and the delayed RequestShot call.
    /// </summary>
    public float _shotTriggerDelay = 0.07f;
    public float _shotTargetYOffset = 0.1f;
    public float _startOffsetRangeX = 4;
    public Vector2 _startDistToTarget = new Vector2(8, 14);
    public Vector3 _camTargetOffset = Vector3.up * 0.3f;
    public float _moveTime = 5;
    public float _moveDist = 3;
    /// <summary>
    /// Range for each defender's random movement speed.
    /// </summary>
    public Vector2 _playerMoveSpeedRange = new Vector2(0.65f, 1.5f);

    // Defenders
    public List<PassingGamePlayer> _defenders = new List<PassingGamePlayer>();
    /// <summary>
    /// Used both for a defender's sideways starting offset and for the dir value passed to
    /// StartRandomMoving.
    /// </summary>
    public Vector2 _defenderOffsetRange = new Vector2(1, 2);
    /// <summary>
    /// Forward distance for defender i is _defenderFarthestZ - (_defenders.Count - i) *
    /// _defenderOffsetZ. Example with 3 defenders: i=0 gives 12 - 3 × 2.75 = 3.75, i=1 gives 6.5,
    /// and i=2 gives 9.25.
    /// </summary>
    public float _defenderFarthestZ = 12;
    public float _defenderOffsetZ = 2.75f;

    // Pass receiver
    public float _passReceiverOffsetX = 4;

    // Shot detection
    public float _yDeltaToShootOnRelease = 0.01f;

    // Settings
    public List<PassingGameSettings> _passOptions = new List<PassingGameSettings>();

    // State
    protected bool _isPuckDragging = false;
    protected bool _isShotStarted = false;
    protected Vector3 _targetPos = Vector3.zero;

    /// <summary>
    /// At most this many drag samples are kept. In the swipe average, each new forward segment gets
    /// the weight below and the accumulated velocity gets the rest.
    /// </summary>
    public int _swipeDragAimFrames = 4;
    public float _swipeDragAimLatestFrameWeight = 0.95f;
    /// <summary>
    /// Samples are stored in camera-parent local space and converted back with the current
    /// transform, so the camera's own movement from DoMoving does not show up as drag velocity.
    /// </summary>
    protected List<Vector3> _puckDragPositions = new List<Vector3>();
    /// <summary>
    /// Stays invalid until the first drag; after that, DragPositionUpdater adds it every frame, so
    /// an idle finger repeats the same sample.
    /// </summary>
    protected Vector3 _lastDragPosition = MathUtil.INVALID_VECTOR3;
    protected Coroutine _moveCoroutine = null;
    protected Coroutine _dragPositionUpdater = null;
    #region Public Methods

    /// <summary>
    /// Initialize the game and display it.
    /// </summary>
    /// <param name="isUser"></param>
    /// <param name="playerCard"></param>
    /// <param name="numDefenders"></param>
    /// <param name="moveChance"></param>

    public void Show(bool isUser, PlayerCard playerCard, int numDefenders = 0, float moveChance = 0)
    {
        // The tick count makes each Show's id distinct, letting stale TimeoutGame coroutines
        // recognise themselves.
        _sessionId = DateTime.UtcNow.Ticks;
        Debug.Log("Passing Game - start - session id [" + _sessionId + "]");
        if (!_isInitialized)
        {
            Init();
        }
        GC.Collect(); // Clear memory so we can continue
        _lastResult = eMinigameResult.Pending;

        _puckDragPositions.Clear();

        // Example: with moveChance 0.3, a roll of 0.2 makes the camera drift sideways this round.
        bool isMoving = UnityEngine.Random.value <= moveChance;
        Hockey.game.ShowMetagameActors(false);
        // _passOptions must not be empty; the integer Random.Range excludes its upper bound.
        PassingGameSettings targetSettings = _passOptions[UnityEngine.Random.Range(0, _passOptions.Count)];

        _passTargetPos = _passTarget.position;
        _passTargetPos.x = UnityEngine.Random.Range(-_startOffsetRangeX, _startOffsetRangeX);

        // The receiver starts at the path's first node, facing the second.
        _passTargetPlayer.transform.position = targetSettings.path.GetWorldNode(0);
        _passTargetPlayer.transform.LookAt(targetSettings.path.GetWorldNode(1));

        // Active user cards are preferred; the full user card list is used only when none are
        // active.
        if (Hockey.game.activeUserCards.Count > 0)
        {
            _passTargetPlayer._playerCard = Hockey.game.activeUserCards[UnityEngine.Random.Range(0, Hockey.game.activeUserCards.Count)];
        }
        else
        {
            _passTargetPlayer._playerCard = Hockey.game._userPlayerCards[UnityEngine.Random.Range(0, Hockey.game._userPlayerCards.Count)];
        }

        _camParent.transform.position = targetSettings.camParentTransform.position;
        _camParent.transform.rotation = targetSettings.camParentTransform.rotation;

        _isUser = isUser;
        gameObject.SetActive(true);

        // The puck is reparented, reset and snapped to the restored shot position, so a previous
        // drag's offset does not carry over.
        _puck.transform.SetParent(_gameplayObj.transform);
        _puck.OnReset();
        _shotPos.transform.localPosition = _initialShotPos;
        _puck.transform.position = _shotPos.position;
        _puck.MoveToPosition(_shotPos.position);
        _isPuckDragging = false;
        _isShotStarted = false;

        // Every defender is hidden first; the loop below re-enables only the first numDefenders.
        foreach (PassingGamePlayer defender in _defenders)
        {
            defender.gameObject.SetActive(false);
        }

        // The integer Random.Range upper bound is exclusive, so an input of 3 yields 0 to 3
        // defenders. The count must not exceed _defenders.Count.
        numDefenders = UnityEngine.Random.Range(0, numDefenders + 1);
        // Tutorial games and games with mapOfStartedGame <= 1 get at most one defender.
        if (Game.currentGameInfo._isTutorialGame || Game.userInfo.mapOfStartedGame <= 1)
        {
            Debug.Log("Clamping defenders in the passing game because it's an early game");
            numDefenders = Mathf.Min(numDefenders, 1);
        }

        for (int i = 0; i < numDefenders; i++)
        {
            // Even indices are offset to the camera's left and odd indices to its right, so
            // defenders alternate sides.
            _defenders[i].gameObject.SetActive(true);

            // Match starting position of main camera and top of Z list
            Vector3 pos = targetSettings.camParentTransform.position + targetSettings.camParentTransform.forward * (_defenderFarthestZ - ((float)(_defenders.Count - i) * _defenderOffsetZ));

            // Ensure we alternate starting sides
            pos += targetSettings.camParentTransform.right * UnityEngine.Random.Range(_defenderOffsetRange.x, _defenderOffsetRange.y) * (((i % 2) == 0) ? -1 : 1);

            // Position and look at the camera
            _defenders[i].transform.position = pos;
            _defenders[i].transform.LookAt(_camParent.position);

            float dir = UnityEngine.Random.Range(_defenderOffsetRange.x, _defenderOffsetRange.y);

            _defenders[i].StartRandomMoving(dir, UnityEngine.Random.Range(_playerMoveSpeedRange.x, _playerMoveSpeedRange.y), _camParent);
        }

        // The receiver travels the whole path over _moveTime seconds, the same span the timeout or
        // camera move uses.
        _passTargetPlayer.SkatePath(targetSettings.path, _moveTime);

        if (isMoving)
        {
            // The x difference between the path's last and first nodes makes the camera drift the
            // same way the receiver skates; only its sign is used.
            _moveCoroutine = StartCoroutine(DoMoving(_sessionId, targetSettings.path.GetWorldNode(targetSettings.path.GetWorldNodes().Length - 1).x - targetSettings.path.GetWorldNode(0).x));
        }
        else
        {
            // A round without camera movement becomes a Miss after _moveTime unless a shot has
            // started.
            StartCoroutine(TimeoutGame(_moveTime, _sessionId));
        }
        StartCoroutine(DoPausingForTutorial());
    }

    protected IEnumerator DoPausingForTutorial()
    {
        while (enabled)
        {
            if (Game.Tutorial.tutController.storyPanel.gameObject.activeInHierarchy)
            {
                // A zero timeScale freezes WaitForSeconds and deltaTime-driven movement. Yielding
                // null still runs every frame, so the loop can restore the time scale when the
                // panel closes.
                Time.timeScale = 0;
            }
            else
            {
                Time.timeScale = 1;
            }
            yield return null;
        }
    }

    protected void StartUpdatingDragPosition()
    {
        // Stops any previous updater so only one samples drag positions.
        if (_dragPositionUpdater != null)
        {
            StopCoroutine(_dragPositionUpdater);
        }
        _dragPositionUpdater = StartCoroutine(DragPositionUpdater());
    }

    protected IEnumerator DragPositionUpdater()
    {
        // StartCoroutine runs this up to its first yield at once, so the clear happens before
        // OnBeginDrag adds the puck's start sample.
        _puckDragPositions.Clear();
        while (enabled)
        {
            if (MathUtil.IsValidVector3(_lastDragPosition))
            {
                _puckDragPositions.Add(_lastDragPosition);
            }

            // Drops the oldest samples; with 4 frames, only the last four positions remain.
            while (_puckDragPositions.Count > _swipeDragAimFrames)
            {
                _puckDragPositions.RemoveAt(0);
            }
            yield return null;
        }
    }
    public bool isPuckDragging
    {
        get { return _isPuckDragging; }
    }

    protected Vector3 CalcTargetPosFromSwipe()
    {
        Vector3 dragVel = Vector3.zero;
        int numCounted = 0;
        int numFrames = Mathf.Min(_swipeDragAimFrames, _puckDragPositions.Count);
        Vector3 prevDragPos = MathUtil.INVALID_VECTOR3;

        foreach (Vector3 dragPos in _puckDragPositions)
        {
            Vector3 testDragPos = _camParent.TransformPoint(dragPos);
            if (MathUtil.IsValidVector3(prevDragPos))
            {
                Vector3 testDragVel = testDragPos - prevDragPos;

                // Only forward segments count. Example with weight 0.95: segment (0,0,1) gives
                // (0,0,0.95); the next segment (1,0,1) gives 0.95 × (1,0,1) + 0.05 × (0,0,0.95) =
                // (0.95,0,0.9975).
                if (testDragVel.z >= 0)
                {
                    dragVel = testDragVel * _swipeDragAimLatestFrameWeight + dragVel * (1.0f - _swipeDragAimLatestFrameWeight);
                    numCounted++;
                }
            }

            prevDragPos = testDragPos;
        }

        Debug.Log("CalcTargetPosFromSwipe: numFrames = " + numFrames + " numCounted: " + numCounted + " vel = " + dragVel.ToString("G5"));
        // The ray starts at the puck and follows the averaged swipe direction. If nothing on the
        // target layer is hit, the previous _targetPos is reused.
        Ray ray = new Ray(_puck.transform.position, dragVel.normalized);
        RaycastHit hit;
        if (Physics.Raycast(ray, out hit, float.MaxValue, _shotTargetLayer.value))
        {
            Debug.Log("CalcTargetPosFromSwipe: target = " + hit.point.ToString());
            return hit.point;
        }
        else
        {
            return _targetPos;
        }
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        StartUpdatingDragPosition();
        // Once the puck has been shot, a new drag cannot grab it, although the updater has still
        // been restarted.
        if (!_puck.isShot)
        {
            _puck.OnReset();

            Ray dragRay = GetRay(eventData);
            if (Physics.Raycast(dragRay, float.MaxValue, _shotStartLayer.value))
            {
                _puck.OnReset();
                _puck.transform.position = _shotPos.position;
                // The puck's start position becomes the first sample, so a short drag still has
                // two points to compare.
                _puckDragPositions.Add(_camParent.InverseTransformPoint(_puck.transform.position));
                _isPuckDragging = true;
            }
        }
    }

    /// <summary>
    /// Move the controls.
    /// </summary>
    /// <param name="eventData"></param>
    public void OnDrag(PointerEventData eventData)
    {
        if (_isPuckDragging && !_isShotStarted)
        {
            Ray dragRay = GetRay(eventData);
            // Reaching the trigger layer fires the shot immediately, without waiting for release.
            if (Physics.Raycast(dragRay, float.MaxValue, _shotTriggerLayer.value))
            {
                StartShot();
            }
            else
            {
                Vector3 dragPos = GetWorldPos(eventData);
                _shotPos.transform.position = dragPos;
                _puck.transform.position = dragPos;

                // Stored in local space; DragPositionUpdater turns it into a sample on the next
                // frame.
                _lastDragPosition = _camParent.InverseTransformPoint(dragPos);
            }
        }
    }

    /// <summary>
    /// Check if the controls have determined a shot.
    /// </summary>
    /// <param name="eventData"></param>
    public void OnEndDrag(PointerEventData eventData)
    {
        // Releasing only counts while the round is still Pending.
        if (_isPuckDragging && !_isShotStarted && lastResult == eMinigameResult.Pending)
        {
            Vector3 dragPos = GetWorldPos(eventData);
            _shotPos.transform.position = dragPos;
            _puck.transform.position = dragPos; // Snap once more

            if (_puckDragPositions.Count > 1)
            {
                float deltaZ = (_camParent.TransformPoint(_puckDragPositions[_puckDragPositions.Count - 1]) - _camParent.TransformPoint(_puckDragPositions[_puckDragPositions.Count - 2])).z;

                // The threshold is compared with the world z change between the two latest
                // samples. A release with less forward motion leaves the puck where it was
                // dropped, and the timeout can still end the round.
                if (deltaZ > _yDeltaToShootOnRelease)
                {
                    _targetPos = CalcTargetPosFromSwipe();
                    _isShotStarted = true;
                    _isPuckDragging = false;
                    // A release shot calls RequestShot directly, without the trigger delay.
                    RequestShot();
                }
            }
        }
    }

    /// <summary>
    /// Update position.
    /// </summary>
    /// <param name="eventData"></param>
    protected void UpdateTargetPos(PointerEventData eventData)
    {
    }

    /// <summary>
    /// Start the shot, attempting to shoot.
    /// </summary>
    public void StartShot()
    {
        if (!_isShotStarted)
        {

            // Flags are set before the delayed call so further drag events and repeated StartShot
            // calls do nothing. Invoke finds RequestShot by name.
            _isShotStarted = true;
            _isPuckDragging = false;
            // This target is recomputed in RequestShot once the delay has passed.
            _targetPos = CalcTargetPosFromSwipe();
            Invoke("RequestShot", _shotTriggerDelay);
        }
    }

    public void RequestShot()
    {
        shootLine.SetActionColor();
        // Update to latest before shooting
        _targetPos = CalcTargetPosFromSwipe();
        // The target is flattened to the ice and then raised by _shotTargetYOffset.
        _targetPos.y = 0;
        _puck.RequestShot(_targetPos + (Vector3.up * _shotTargetYOffset), _puck._maxShotSpeed);
    }

    /// <summary>
    /// Use the camera parent to do lateral movement.
    /// </summary>
    /// <param name="dir"></param>
    /// <returns></returns>
    protected IEnumerator DoMoving(long mySessionId, float dir)
    {
        Vector3 startPos = _camParent.position;
        Vector3 endPos = startPos;
        // Moves 1 to 2 units along the sign of dir; Mathf.Sign treats 0 as positive.
        endPos.x += Mathf.Sign(dir) * UnityEngine.Random.Range(1f, 2f);
        endPos.y = startPos.y;

        float shotTime = -1;
        float t = 0;
        // Runs until _moveTime elapses or one second after the shot starts, whichever comes first.
        // Example: with _moveTime 5 and a shot at t=2, the loop ends near t=3.
        while ((shotTime < 0 || t < shotTime + 1) && t <= _moveTime)
        {
            _camParent.position = Vector3.Lerp(startPos, endPos, t / _moveTime);

            // Want to move puck also
            if (_isShotStarted && shotTime < 0)
            {
                shotTime = t;
            }
            if (!_isShotStarted)
            {
                // Until a shot starts, the puck is kept on the shot position while the camera
                // moves.
                _puck.transform.position = _shotPos.position;
            }

            t += Time.deltaTime;
            yield return null;
        }

        // Start timeout and turn off move coroutine flag
        StartCoroutine(TimeoutGame(0, mySessionId));
        _moveCoroutine = null;
        yield break;
    }

    /// <summary>
    /// Call the miss callback after a delay.
    /// </summary>
    /// <param name="delay"></param>
    /// <returns></returns>
    protected IEnumerator TimeoutGame(float delay, long mySessionId)
    {
        // WaitForSeconds uses scaled time, so a tutorial pause lengthens the wait.
        yield return new WaitForSeconds(delay);
        if (!_isShotStarted)
        {
            // Only the session that started this timeout may report a Miss; a newer Show or a
            // finished round changes _sessionId.
            if (mySessionId == _sessionId)
            {
                OnShotComplete(eMinigameResult.Miss);
                SoundManager.PlayAudioClip(_puck._groan);
            }
            else
            {
                Debug.LogWarning("Passing Game - TimeoutGame - not calling OnShotComplete() because this session " + mySessionId + " is out of date, current session is " + _sessionId);
            }

        }
    }

    public void OnPuckHitPlayer(GameObject playerObj, Vector3 position)
    {
        if (_lastResult == eMinigameResult.Pending)
        {
            // Hitting a defender does not fail the pass at once; HandleInterception waits for the
            // puck to settle first.
            PassingGamePlayer defender = _defenders.Find((PassingGamePlayer pgp) => { return pgp.gameObject == playerObj; });
            if (defender != null)
            {
                StartCoroutine(HandleInterception());
            }
            else if (_passTargetPlayer.gameObject == playerObj)
            {
                // Analytics and the pass incentive are counted before the result is reported and
                // the receiver takes the puck.
                Game.analyticsManager.AM_incrementInGameStatsCollectorWith(AnalyticsManager.InGameStatsType.PASS_SUCCESS, 1);
                Game.currentGameInfo.secondaryIncentives.IncrementCountAndCheckThreshold(IncentiveType.MAKE_X_SUCCESSFUL_PASSES, 1);
                OnShotComplete(eMinigameResult.PassSuccess);
                _passTargetPlayer.TakePuck(_puck);
                SoundManager.PlayAudioClip(_puck._cheer);

            }
            else
            {
                Debug.Log("Puck hit player: " + playerObj.name);
            }
        }
    }

    public IEnumerator HandleInterception()
    {
        const float initialDelay = 1.1f;
        yield return new WaitForSeconds(initialDelay);

        // After the fixed delay, waits until the puck is at or below 0.1 in height.
        while (_puck.transform.position.y > 0.1f)
        {
            yield return null;
        }
        // Check again in case collision happens in the middle of this capture
        if (_lastResult == eMinigameResult.Pending)
        {
            _puck.rigidbody.velocity = Vector3.zero;
            _puck.rigidbody.angularVelocity = Vector3.zero;
            _puck.transform.rotation = Quaternion.identity;
            Vector3 finalPos = _puck.transform.position;
            finalPos.y = 0;
            _puck.transform.position = finalPos;
            // Making the body kinematic after zeroing its motion keeps the puck resting on the
            // ice.
            _puck.rigidbody.isKinematic = true;
            OnShotComplete(eMinigameResult.PassFail);
            SoundManager.PlayAudioClip(_puck._groan);
        }
    }
    #endregion

}
