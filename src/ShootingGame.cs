/*
 * Runs a hockey shooting minigame in which the player swipes the puck toward the net while a
 * goalie, defenders and an optional teammate react. Show picks one of five setups from a random
 * roll, places the camera rig, defenders and teammate, sets the goalie's skill from the CPU roster
 * goalie, and starts the goalie-jitter and (for moving setups) skating coroutines. Drag callbacks
 * then record per-frame finger positions in camera-local space and start a shot either when the
 * drag crosses the trigger layer or when the release is a fast forward flick. RequestShot turns
 * the buffered swipe into a net target, fires the puck and sends the goalie toward where the shot
 * crosses its plane. The shared flags _isPuckDragging, _isShotStarted and the result value gate
 * every step, so a round yields at most one shot.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using System;
using FlipWebApps.BeautifulTransitions.Scripts.Transitions.Components.GameObject.AbstractClasses;
using UnityEngine.EventSystems;

public class ShootingGame : Minigame, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    /// <summary>
    /// A pointer ray must hit this layer in OnBeginDrag for the puck to be grabbed; otherwise the
    /// drag only feeds aim samples.
    /// </summary>
    public LayerMask _shotStartLayer;
    /// <summary>
    /// Dragging the finger over this layer starts the shot, and the hit point's height sets how
    /// high the shot aims.
    /// </summary>
    public LayerMask _shotTriggerLayer;
    /// <summary>
    /// The swipe direction is raycast from the puck against this layer to find the aim point; with
    /// no hit the net center is used.
    /// </summary>
    public LayerMask _shotTargetLayer;
	public Transform _netCenter;
	public Transform _camParent;
    public Vector2 _goalieMoveDelayRange = new Vector2(0.5f, 1f);
    public float _goalieRandomXMax = 0.8f;
    public float _goalieMaxSaveDist = 1.1f;
    public float _shotTriggerDelay = 0.3f;
    public float _shotTargetYOffset = 0.2f;
	/// <summary>
	/// Each Vector2 range here is read as (min, max) by Random.Range to pick a start distance from
	/// the net for that setup.
	/// </summary>
	public Vector2 _breakawayStartDistToNet = new Vector2(9f, 13f);
    public Vector2 _basicStartDistToNet = new Vector2(7f, 10f);
    public Vector2 _pointShotStartDistToNet = new Vector2(11f, 14f);
    public float _angleRange = 42f;
	public Vector2 _cutAcrossXDist = new Vector2(3f, 8f);
	public Vector2 _cutAcrossZDist = new Vector2(7f, 12f);
	/// <summary>
	/// Indexed by defender index in the stationary, point and wing setups, so it needs an entry for
	/// every defender those setups may activate.
	/// </summary>
	public List<float> _defenderZs = new List<float>();
	public Vector2 _defenderXOffsets = new Vector2(2f, 4f);
	public Vector3 _camTargetOffset = Vector3.up  * 0.3f;
	public float _breakawayMinDist = 5f;
	public float _breakawayTime = 5f;
	public List<ShootingGamePlayer> _defenders = new List<ShootingGamePlayer>();
	public ShootingGamePlayer _teammate;
	public float _teammateAppearChance = 0.5f;
	public float _defenderMoveChance = 0.5f;
	public Vector2 _playerMoveSpeedRange = new Vector2(0.65f, 1.5f);
	public Vector2 _defenderOffsetRange = new Vector2(0.5f, 1f);
	public Vector2 _teammateOffsetRange = new Vector2(1.5f, 2f);
    public Vector2 _goalieAttackScoreRange = new Vector2(50f, 650f);
    /// <summary>
    /// The attack range is passed reversed when this is used, so goalie ratings toward the top of
    /// the attack range map toward this range's y end.
    /// </summary>
    public Vector2 _goalieRandomXRange = new Vector2(0.38f, 0f);
    public float _goalieBreakawayXRangeScale = 0.6f;
    /// <summary>
    /// Compared against the z step between the last two drag samples on release, in world units,
    /// despite the name.
    /// </summary>
    public float _yDeltaToShootOnRelease = 0.1f;
    public float _shotHeightClamp = 2.2f;
    public Vector2 _yTargetHeightRange = new Vector2(0.05f, 0.28f);
    public float _earlySaveChance = 0.4f;
    public Vector2 _earlySaveTimeRange = new Vector2(0.1f, 2.5f);
    public Text _timerText;
    public TransitionGameObjectBase _timerTransition;
    public AudioClip _timerSfx;
    public GameObject _popupObjToWaitFor;
    [SerializeField]
    private ShootLine shootLine;

    protected bool _isPuckDragging;
    protected bool _isShotStarted;
    protected Vector3 _targetPos = Vector3.zero;
    protected Coroutine _goalieRandomCoroutine;
    protected Coroutine _skatingCoroutine;
    protected float _yTargetHeightAtShotTrigger;
    protected Vector3 _prevPuckPos;
    protected Coroutine _dragPositionUpdater;
    /// <summary>
    /// Size of the rolling buffer of drag samples; with 4, only the latest four frames shape the
    /// aim.
    /// </summary>
    public int _swipeDragAimFrames = 4;
    /// <summary>
    /// Weight of each newer frame step in the running aim average; at 0.95 the older average keeps
    /// only 5 percent.
    /// </summary>
    public float _swipeDragAimLatestFrameWeight = 0.95f;
    protected List<Vector3> _puckDragPositions = new List<Vector3>();
    /// <summary>
    /// Camera-local finger position from the latest OnDrag, sampled once per frame by
    /// DragPositionUpdater; invalid until a drag arrives.
    /// </summary>
    protected Vector3 _lastDragPosition = MathUtil.INVALID_VECTOR3;
    protected bool _isBreakaway = false;
    protected float _goalieRating = 100f;

    public bool isPuckDragging  {
		get {
			return _isPuckDragging;
		}
	}

	/// <summary>
	/// Resets all round state, then chooses a setup from rand: below 0.2 breakaway, below 0.4
	/// stationary, below 0.6 point shot, below 0.8 cross slot, otherwise wing drive. Example: a
	/// tutorial forces rand 0.25, giving a stationary shot with no defenders.
	/// </summary>
	public void Show(bool isUser, PlayerCard playerCard, int numDefenders = 0, bool forceBreakaway = false, bool forceStationary = false)
	{
        if (!_isInitialized) {
            Init();
        }
        System.GC.Collect();
        SoundManager.PlaySFX(SFX.SHOOTINGGAME_START, 1f);
        _timerText.gameObject.SetActive(false);

        _puckDragPositions.Clear();

        _teammate._playerCard = Hockey.game._userPlayerCards[UnityEngine.Random.Range(0, Hockey.game._userPlayerCards.Count)];

        _lastResult = eMinigameResult.Pending;

        gameObject.SetActive(true);

        _isPuckDragging = false;
        _isShotStarted = false;
        // Every defender is hidden first; only the chosen setup's loop re-enables the ones it
        // uses.
        foreach (ShootingGamePlayer defender in _defenders) {
            defender.gameObject.SetActive(false);
            if (Hockey.game.activeCpuCards.Count > 0) {
                defender._playerCard = Hockey.game.activeCpuCards[UnityEngine.Random.Range(0, Hockey.game.activeCpuCards.Count)];
            }
        }
        _teammate.gameObject.SetActive(false);

		_isBreakaway = false;

		float rand = UnityEngine.Random.Range(0f, 1f);
		// A value of -1 requests a breakaway unless a stationary shot is forced; the defender
		// loops then run zero times because their condition starts at 0 < -1.
		if (numDefenders == -1) {
            if (forceBreakaway || !forceStationary) {
                _isBreakaway = true;
            }
		} 

        if (Game.currentGameInfo._isTutorialGame) {
            numDefenders = 0;
            rand = 0.25f;
        }

        if (forceStationary) {
            numDefenders = 0;
            rand = 0.39f; //stationary
        }

        Vector3 skateTarget = MathUtil.INVALID_VECTOR3;
        float earlySaveTime = -1f;
        
        // Breakaway: the rig starts on a random arc within ±_angleRange degrees of straight out
        // from the net and skates in along that line to _breakawayMinDist from the net.
        if (rand < 0.2f || _isBreakaway) {
            Debug.Log("Doing Breakaway Shooting Game");
            Vector3 randomDir = MathUtil.RotatedVector(Vector3.back, UnityEngine.Random.Range(-_angleRange, _angleRange), Vector3.up);
            _camParent.position = _netCenter.position + randomDir  * UnityEngine.Random.Range(_breakawayStartDistToNet.x, _breakawayStartDistToNet.y);
            skateTarget = _netCenter.position + (_camParent.position - _netCenter.position).normalized * _breakawayMinDist;
            if (UnityEngine.Random.value < _earlySaveChance) {
                earlySaveTime = UnityEngine.Random.Range(_earlySaveTimeRange.x, _earlySaveTimeRange.y);
            }
			_isBreakaway = true;
        } 
		else if (rand < 0.4f) {
            Debug.Log("Doing Stationary Shooting Game");
            Vector3 randomDir = MathUtil.RotatedVector(Vector3.back, UnityEngine.Random.Range(-_angleRange, _angleRange), Vector3.up);
            if (Game.currentGameInfo._isTutorialGame) {
                // The tutorial shot always starts straight out from the net.
                randomDir = Vector3.back; //no tilt for first shot
            }
            _camParent.position = _netCenter.position + randomDir  * UnityEngine.Random.Range(_basicStartDistToNet.x, _basicStartDistToNet.y);

            // Flips sign each defender so they alternate sides: defender 0 offset right, defender
            // 1 left, defender 2 right.
            float offsetScale = 1f;
            for (int defIndex = 0; defIndex < numDefenders && defIndex < _defenders.Count; ++defIndex) {
                _defenders[defIndex].gameObject.SetActive(true);
                _defenders[defIndex].transform.position = _netCenter.position + randomDir * _defenderZs[defIndex];
                _defenders[defIndex].transform.position += Vector3.right * UnityEngine.Random.Range(_defenderXOffsets.x, _defenderXOffsets.y)  * offsetScale;
                offsetScale *= -1f;
                float moveOffset = UnityEngine.Random.Range(_defenderOffsetRange.x, _defenderOffsetRange.y);
                // With _defenderMoveChance 0.5, half the defenders get a zero offset and therefore
                // stand still.
                if (UnityEngine.Random.Range(0f, 1f) > _defenderMoveChance) {
                    moveOffset = 0f;
                }
                _defenders[defIndex].StartRandomMoving(moveOffset, UnityEngine.Random.Range(_playerMoveSpeedRange.x, _playerMoveSpeedRange.y), _camParent);
            }

            if (!Game.currentGameInfo._isTutorialGame && UnityEngine.Random.value < _teammateAppearChance) {
                _teammate.gameObject.SetActive(true);
                // The teammate is placed between goalie and shooter, 2.6 units beyond the goalie's
                // challenge distance, then shifted 1.5 to 2 units to a random side.
                Vector3 teammatePos = _goalie.GetPerfectPosToPoint(_camParent.position, _goalie._challengeDist + 2.6f);
                teammatePos.x += UnityEngine.Random.Range(_teammateOffsetRange.x, _teammateOffsetRange.y) * (UnityEngine.Random.value < 0.5f ? -1f : 1f);
                _teammate.transform.position = teammatePos;
                _teammate.StartTryingDeflection();
                if (UnityEngine.Random.value < 0.5f) {
                    _teammate.StartRandomMoving(0.85f, UnityEngine.Random.Range(_playerMoveSpeedRange.x, _playerMoveSpeedRange.y) * 0.7f, _camParent);
                }
                _teammate.SetupForDefelection(_camParent.position);
            }
        }
		else if (rand < 0.6f) {
            Debug.Log("Doing Point Shot Shooting Game");
            Vector3 randomDir = MathUtil.RotatedVector(Vector3.back, UnityEngine.Random.Range(-_angleRange, _angleRange), Vector3.up);
            _camParent.position = _netCenter.position + randomDir  * UnityEngine.Random.Range(_pointShotStartDistToNet.x, _pointShotStartDistToNet.y);

            float offsetScale = 1f;
            for (int defIndex = 0; defIndex < numDefenders && defIndex < _defenders.Count; ++defIndex) {
                _defenders[defIndex].gameObject.SetActive(true);
                _defenders[defIndex].transform.position = _netCenter.position + randomDir * _defenderZs[defIndex];
                _defenders[defIndex].transform.position += Vector3.right * UnityEngine.Random.Range(_defenderXOffsets.x, _defenderXOffsets.y)  * offsetScale;
                offsetScale *= -1f;
                float moveOffset = UnityEngine.Random.Range(_defenderOffsetRange.x, _defenderOffsetRange.y);
                if (UnityEngine.Random.Range(0f, 1f) > _defenderMoveChance) {
                    moveOffset = 0f;
                }
                _defenders[defIndex].StartRandomMoving(moveOffset, UnityEngine.Random.Range(_playerMoveSpeedRange.x, _playerMoveSpeedRange.y), _camParent);
            }

            // Unlike the stationary setup, the point shot always shows the teammate.
            _teammate.gameObject.SetActive(true);
            Vector3 tPos = _goalie.GetPerfectPosToPoint(_camParent.position, _goalie._challengeDist + 2.6f);
            tPos.x += UnityEngine.Random.Range(_teammateOffsetRange.x, _teammateOffsetRange.y) * (UnityEngine.Random.value < 0.5f ? -1f : 1f);
            _teammate.transform.position = tPos;
            _teammate.StartTryingDeflection();
            if (UnityEngine.Random.value < 0.5f) {
                _teammate.StartRandomMoving(0.85f, UnityEngine.Random.Range(_playerMoveSpeedRange.x, _playerMoveSpeedRange.y) * 0.7f, _camParent);
            }
            _teammate.SetupForDefelection(_camParent.position);
        } 
		else if (rand < 0.8f) {
            Debug.Log("Doing Cross Slot Shooting Game");
            // The y component is set to the net's height so that subtracting it below puts the rig
            // at y 0.
            Vector3 randomDir = new Vector3(UnityEngine.Random.Range(_cutAcrossXDist.x, _cutAcrossXDist.y), _netCenter.position.y, UnityEngine.Random.Range(_cutAcrossZDist.x, _cutAcrossZDist.y));
            if (UnityEngine.Random.Range(0f, 1f) < 0.5f) {
                randomDir.x *= -1f;
            }
            _camParent.position = _netCenter.position - randomDir;
            skateTarget = _camParent.position;
            // The rig skates across the slot to the far side: if randomDir.x is 5 and the net sits
            // at x 0, it starts at x -5 and ends at x 8 with the default _cutAcrossXDist.
            skateTarget.x = _cutAcrossXDist.y * Mathf.Sign(randomDir.x);

            float offsetScale = 1f;
            for (int defIndex = 0; defIndex < numDefenders && defIndex < _defenders.Count; ++defIndex) {
                _defenders[defIndex].gameObject.SetActive(true);
                // All cross-slot defenders use the first _defenderZs entry along the diagonal and
                // are split only by the alternating x offset.
                _defenders[defIndex].transform.position = _netCenter.position - randomDir.normalized * _defenderZs[0];
                _defenders[defIndex].transform.position += Vector3.right * UnityEngine.Random.Range(_defenderXOffsets.x, _defenderXOffsets.y)  * offsetScale;
                offsetScale *= -1f;
                float moveOffset = UnityEngine.Random.Range(_defenderOffsetRange.x, _defenderOffsetRange.y);
                if (UnityEngine.Random.Range(0f, 1f) > _defenderMoveChance) {
                    moveOffset = 0f;
                }
                _defenders[defIndex].StartRandomMoving(moveOffset, UnityEngine.Random.Range(_playerMoveSpeedRange.x, _playerMoveSpeedRange.y), _camParent);
            }

            if (!Game.currentGameInfo._isTutorialGame && UnityEngine.Random.value < _teammateAppearChance) {
                _teammate.gameObject.SetActive(true);
                Vector3 teammatePos = _goalie.GetPerfectPosToPoint(_camParent.position, _goalie._challengeDist + 2.6f);
                teammatePos.x += UnityEngine.Random.Range(_teammateOffsetRange.x, _teammateOffsetRange.y) * (UnityEngine.Random.value < 0.5f ? -1f : 1f);
                _teammate.transform.position = teammatePos;
                _teammate.StartTryingDeflection();
                _teammate.StartRandomMoving(0f, 0f, _camParent);
                _teammate.SetupForDefelection(_camParent.position);
            }
        } 
		else {
            Debug.Log("Doing Wing Drive Shooting Game");
			// Same sideways start as the cross slot but from point-shot depth; the rig then drives
			// straight toward one metre short of the net's z.
			Vector3 randomDir = new Vector3(UnityEngine.Random.Range(_cutAcrossXDist.x, _cutAcrossXDist.y), _netCenter.position.y, UnityEngine.Random.Range(_pointShotStartDistToNet.x, _pointShotStartDistToNet.y));
			if (UnityEngine.Random.Range(0f, 1f) < 0.5f) {
				randomDir.x *= -1f;
			}
			_camParent.position = _netCenter.position - randomDir;
			skateTarget = _camParent.position;

            skateTarget.z = _netCenter.position.z - 1f;
		
			for (int defIndex = 0; defIndex < numDefenders && defIndex < _defenders.Count; ++defIndex) {
				_defenders[defIndex].gameObject.SetActive(true);
				// Puts the defender 3 units closer to the middle on the rig's side: a rig at x -6
				// gives x -3; the second defender is pinned at x 0.5.
				float xOffset = Mathf.Sign(_camParent.position.x) * (Mathf.Abs(_camParent.position.x) - 3f);
				if (defIndex == 1) {
					xOffset = 0.5f;
				}
				_defenders[defIndex].transform.position = new Vector3(xOffset, _camParent.position.y, _netCenter.position.z - _defenderZs[defIndex]);
				float moveOffset = UnityEngine.Random.Range(_defenderOffsetRange.x, _defenderOffsetRange.y);
                if (UnityEngine.Random.Range(0f, 1f) > _defenderMoveChance) {
                    moveOffset = 0f;
                }
                _defenders[defIndex].StartRandomMoving(moveOffset, UnityEngine.Random.Range(_playerMoveSpeedRange.x, _playerMoveSpeedRange.y), _camParent);
			}

            if (!Game.currentGameInfo._isTutorialGame && UnityEngine.Random.value < _teammateAppearChance) {
                _teammate.gameObject.SetActive(true);
                Vector3 teammateTarget = _goalie.GetPerfectPosToPoint(_camParent.position, _goalie._challengeDist + 0.5f);
                teammateTarget.x  = _teammateOffsetRange.y * Mathf.Sign(randomDir.x);
                _teammate.transform.position = teammateTarget;
                _teammate.StartTryingDeflection();

                // The teammate prepares to deflect toward the midpoint of the rig's start and
                // skate target, where the shot is most likely to come from.
                _teammate.SetupForDefelection((Hockey.game._shootingGame._camParent.position + skateTarget) * 0.5f);
            }

            if (UnityEngine.Random.value < _earlySaveChance) {
                earlySaveTime = UnityEngine.Random.Range(_earlySaveTimeRange.x, _earlySaveTimeRange.y);
            }
        }

        // Keeping the look target at the rig's own height makes the rig turn only around the
        // vertical axis.
        Vector3 towardsDir = _netCenter.position;
        towardsDir.y = _camParent.position.y;
        _camParent.LookAt(towardsDir);

        Hockey.game.ShowMetagameActors(false);

        _isUser = isUser;
        _puck.OnReset();

        // The shot anchor is reset before the puck is placed on it, since dragging moves the
        // anchor.
        _shotPos.transform.localPosition = _initialShotPos;
        _puck.transform.position = _shotPos.position;
        _puck.MoveToPosition(_shotPos.position);
        _prevPuckPos = _puck.transform.position;

        _goalie.OnReset();
        // Without a roster goalie, the goalie keeps the rating, accuracy and jitter width from the
        // previous round.
        RosterInfo goalieInfo = Game.currentGameInfo._cpuRoster.Find(ri => ri.pos == PlayerInfo.ePosType.G);
        if (goalieInfo != null) {
            PlayerInfo goalInfo = Game.playerDB.GetPlayerByIdx(goalieInfo.idx).Clone();
            goalInfo._level = goalieInfo.level;
            goalInfo.InitValues(1f, 1f, 1f);
            _goalieRating = goalInfo.attack;
            Debug.Log("Goalie Attack score: " + goalInfo.attack + " using score " + _goalieRating);
            // Accuracy comes from the goalie's attack score across _goalieAttackScoreRange; the
            // jitter width below uses the same score with that range reversed.
            _goalie.accuracy = MathUtil.LerpBetween(0f, 1f, _goalieAttackScoreRange.x, _goalieAttackScoreRange.y, _goalieRating);
            _goalieRandomXMax = MathUtil.LerpBetween(_goalieRandomXRange.x, _goalieRandomXRange.y, _goalieAttackScoreRange.y, _goalieAttackScoreRange.x, _goalieRating);  
            _goalie.SetupForShot(_goalie.accuracy, _isBreakaway);

            if (_isBreakaway) {
                // Example: a jitter width of 0.38 shrinks to about 0.23 with the 0.6 breakaway
                // scale.
                _goalieRandomXMax *= _goalieBreakawayXRangeScale;
            }
        }

        _targetPos = _netCenter.position;
        _goalieRandomCoroutine = StartCoroutine(DoRandomGoalieMoving());

        // Only breakaway, cross slot and wing drive set a skate target, so stationary and point
        // shots have no skating coroutine and no countdown.
        if (MathUtil.IsValidVector3(skateTarget)) {
            _skatingCoroutine = StartCoroutine(DoSkating(skateTarget, _breakawayTime, earlySaveTime));
        }
    }

	/// <summary>
	/// Stopping the earlier sampler keeps only one coroutine filling the drag buffer, so each frame
	/// is added once.
	/// </summary>
	protected void StartUpdatingDragPosition()
	{
		if (_dragPositionUpdater != null) {
			StopCoroutine(_dragPositionUpdater);
		}

		_dragPositionUpdater = StartCoroutine(DragPositionUpdater());
	}

	/// <summary>
	/// Samples the latest drag position once per frame rather than per event, so the buffer holds
	/// frame-spaced points and drops the oldest beyond _swipeDragAimFrames.
	/// </summary>
	protected IEnumerator DragPositionUpdater()
	{
		// StartCoroutine runs this up to the first yield at once, so OnBeginDrag must add its
		// starting point after starting the sampler or this Clear would wipe it.
		_puckDragPositions.Clear();

		while (enabled) {
			if (MathUtil.IsValidVector3(_lastDragPosition)) {
				_puckDragPositions.Add(_lastDragPosition);
			}

			while (_puckDragPositions.Count > _swipeDragAimFrames) {
				_puckDragPositions.RemoveAt(0);
			}

			yield return null;
		}
	}

	/// <summary>
	/// Builds an aim direction from consecutive buffered samples, each converted to world space
	/// through the rig's current transform so that rig movement between frames does not count as
	/// swipe. Steps that move backward in z are ignored; the rest feed an exponential average where
	/// each new step has weight _swipeDragAimLatestFrameWeight.
	/// </summary>
	protected Vector3 CalcTargetPosFromSwipe()
	{
		Vector3 aimVelocity = Vector3.zero;

		int framesCounted = 0;

		// Used only for the log line; the loop below walks the whole buffer.
		int numFrames = Mathf.Min(_swipeDragAimFrames, _puckDragPositions.Count);

        Vector3 previousPoint = MathUtil.INVALID_VECTOR3;
        foreach (Vector3 vec in _puckDragPositions) {
            Vector3 point = _camParent.TransformPoint(vec);
			if (MathUtil.IsValidVector3(previousPoint)) {
				Vector3 frameDir = point - previousPoint;
                if (frameDir.z >= 0f) {
			        aimVelocity = frameDir * _swipeDragAimLatestFrameWeight + aimVelocity * (1f - _swipeDragAimLatestFrameWeight);
			        framesCounted++;
                }
            }
            previousPoint = point;
		}

		Debug.Log("CalcTargetPosFromSwipe: numFrames = " + numFrames + " numCounted: " + framesCounted + " vel = " + aimVelocity.ToString("G5"));

        // The ray starts at the puck, so the aim point is where the swipe direction from the puck
        // meets the target layer.
        Ray ray = new Ray(_puck.transform.position, aimVelocity.normalized);
        RaycastHit hit;
        if (Physics.Raycast(ray, out hit, float.MaxValue, _shotTargetLayer.value)) {
            Debug.Log("CalcTargetPosFromSwipe: target = " + hit.point);
            return hit.point;
        }

		return _netCenter.position;
	}

	public void OnBeginDrag(PointerEventData eventData)
	{
		StartUpdatingDragPosition();

        // Cleared so a new drag does not inherit a trigger height from an earlier one.
        _yTargetHeightAtShotTrigger = 0f;
        // Grabbing is allowed only before the puck is shot and while the round is unresolved.
        if (!_puck.isShot && lastResult == eMinigameResult.Pending) {
            _puck.OnReset();
	        Ray ray = GetRay(eventData);
		    if (Physics.Raycast(ray, float.MaxValue, _shotStartLayer.value)) {
                _puck.OnReset();
                _puck.transform.position = _shotPos.position;
                // Seeds the buffer with the puck's start point so the first swipe step is measured
                // from the puck.
                _puckDragPositions.Add(_camParent.InverseTransformPoint(_puck.transform.position));
                _isPuckDragging = true;
            }
        }
	}
	
	public void OnDrag(PointerEventData eventData)
	{
        Vector3 newPos = GetWorldPos(eventData);
		// Updated on every drag, even when the puck is not held, so the sampler still has a
		// position.
		_lastDragPosition = _camParent.InverseTransformPoint(newPos);

        // While held and before the trigger, the puck follows the finger; crossing the trigger
        // layer starts the shot and records the crossing height.
        if (_isPuckDragging && !_isShotStarted && lastResult == eMinigameResult.Pending) {
            Ray ray = GetRay(eventData);
            RaycastHit hit;
            if (Physics.Raycast(ray, out hit, float.MaxValue, _shotTriggerLayer.value)) {
                StartShot();
                _yTargetHeightAtShotTrigger = hit.point.y;
            }
            else {
                _shotPos.transform.position = newPos;
                _puck.transform.position = newPos;
            }
        }
        else if (!_puck.isShot) {
            Ray ray = GetRay(eventData);
            RaycastHit hit;
            if (Physics.Raycast(ray, out hit, float.MaxValue, _shotTriggerLayer.value)) {
                _yTargetHeightAtShotTrigger = Mathf.Max(_yTargetHeightAtShotTrigger, hit.point.y);
            }
        }
    }
    
    public void OnEndDrag(PointerEventData eventData)
    {
        if (_isPuckDragging && !_isShotStarted && lastResult == eMinigameResult.Pending) {
            _shotPos.transform.position = GetWorldPos(eventData);
            _puck.transform.position = _shotPos.transform.position;
            // A release shoots only as a flick: the last frame step must move forward in world z
            // by more than _yDeltaToShootOnRelease, e.g. 0.15 passes and 0.05 does not.
            if (_puckDragPositions.Count > 1) {
                if ((_camParent.TransformPoint(_puckDragPositions[_puckDragPositions.Count-1]) -
                     _camParent.TransformPoint(_puckDragPositions[_puckDragPositions.Count-2])).z > _yDeltaToShootOnRelease) {
                    _targetPos = CalcTargetPosFromSwipe();
                    _isShotStarted = true;
                    _isPuckDragging = false;
                    // A release shot has no trigger crossing, so its height input is zero.
                    _yTargetHeightAtShotTrigger = 0f;
                    RequestShot();
                }
            }
        }
    }

    /// <summary>
    /// Marks the shot started at once, which stops the goalie jitter and drag handling, but fires
    /// it only after _shotTriggerDelay so late swipe frames can still refine aim and height.
    /// </summary>
    public void StartShot()
    {
        if (!_isShotStarted && lastResult == eMinigameResult.Pending) {
            _isShotStarted = true;
            _isPuckDragging = false;
            _targetPos = CalcTargetPosFromSwipe();

            // Invoke calls by method name, so renaming RequestShot means updating this string.
            Invoke("RequestShot", _shotTriggerDelay);
        }
    }
    
    public void RequestShot()
    {
        shootLine.SetActionColor();
        _timerText.gameObject.SetActive(false);
        // Recomputed here so samples gathered during the trigger delay count toward the final aim.
        _targetPos = CalcTargetPosFromSwipe();
        // NaN falls back to a shot at ground height.
        if (float.IsNaN(_yTargetHeightAtShotTrigger)) {
            _targetPos.y = 0f;
        }
        else {
            Debug.Log("_yTargetHeightAtShotTrigger at shot: " + _yTargetHeightAtShotTrigger);
            // Maps the trigger-crossing height from _yTargetHeightRange into a target height
            // between 0 and _shotHeightClamp.
            _targetPos.y = MathUtil.LerpBetween(0f, _shotHeightClamp, _yTargetHeightRange.x, _yTargetHeightRange.y, _yTargetHeightAtShotTrigger);
        }
        
		// The puck is aimed _shotTargetYOffset above the computed target, always at its maximum
		// shot speed.
		_puck.RequestShot(_targetPos + Vector3.up * _shotTargetYOffset, _puck._maxShotSpeed);

        // The goalie reacts where the shot line crosses the plane through the goalie facing its
        // forward direction; a line parallel to that plane gives no reaction.
        Plane goaliePlane = new Plane(_goalie.transform.forward, _goalie.transform.position);
        Ray ray = new Ray(_puck.transform.position, (_targetPos - _puck.transform.position).normalized);
        float enter = 0.0f;
        if (goaliePlane.Raycast(ray, out enter)) {
            Vector3 hitPoint = ray.GetPoint(enter);
            _goalie.MakeSave(hitPoint);
            // The save point is flattened to the goalie's height before comparing with the
            // goalie's ideal spot.
            hitPoint.y = _goalie.transform.position.y;
            Vector3 perfectPos = _goalie.GetPerfectPos(null);
            Vector3 posAdjust = hitPoint - perfectPos;
            // Limits how far the goalie moves from its ideal spot: with max 1.1, a hit 2 units
            // away is pulled back to 1.1 units along the same direction.
            if (posAdjust.sqrMagnitude > _goalieMaxSaveDist * _goalieMaxSaveDist) {
                posAdjust = posAdjust.normalized * _goalieMaxSaveDist;
                hitPoint = perfectPos + posAdjust;
            }
            _goalie.SetDesiredPos(hitPoint);

            // Stopped so the jitter cannot overwrite the save position just set.
            if (_goalieRandomCoroutine != null) {
                StopCoroutine(_goalieRandomCoroutine);
                _goalieRandomCoroutine = null;
            }
        }
    }
    
	/// <summary>
	/// Until a shot starts, repeatedly sets the goalie's target to its ideal spot for the rig plus
	/// a random sideways offset, waiting a fixed delay between moves.
	/// </summary>
	protected IEnumerator DoRandomGoalieMoving()
	{
        float goalieMoveDelay = UnityEngine.Random.Range(_goalieMoveDelayRange.x, _goalieMoveDelayRange.y);
        // On a breakaway the delay shrinks as the goalie's attack score rises, so strong goalies
        // shift more often.
        if (_isBreakaway) {
            //more crazy at high attack rating
            goalieMoveDelay *= MathUtil.LerpBetween(1f, 0f, _goalieAttackScoreRange.x, _goalieAttackScoreRange.y, _goalieRating);
        }
		while (!_isShotStarted) {
			Vector3 perfectPos = _goalie.GetPerfectPos(_camParent);

			float offsetScale = 1f;
			if (_isPuckDragging) {
				// While the puck is held the jitter narrows, e.g. a 0.8 max becomes ±0.48.
				offsetScale = 0.6f;
			}
			
			Vector3 randomPos = perfectPos;
			randomPos += _goalie.transform.right * UnityEngine.Random.Range(-_goalieRandomXMax, _goalieRandomXMax) * offsetScale;
			
			_goalie.SetDesiredPos(randomPos);

            yield return new WaitForSeconds(goalieMoveDelay);
		}

		_goalieRandomCoroutine = null;
	}

    /// <summary>
    /// Moves the rig from its start to endPos over skateTime seconds, keeps it facing the net, runs
    /// a three-second countdown before the end, and scores a miss if no shot starts in time.
    /// </summary>
    protected IEnumerator DoSkating(Vector3 endPos, float skateTime, float earlySaveTime = -1f)
    {
        Vector3 startPos = _camParent.position;
        endPos.y = startPos.y;

        // Waiting two frames gives the popup reference time to become active before it is checked.
        yield return null;
        yield return null;
        while (_popupObjToWaitFor != null && _popupObjToWaitFor.activeInHierarchy) {
            yield return null;
        }

        float shotTime = -1f;
        bool hasEarlySaved = false;
        float t = 0f;
        // Stops at skateTime, or one second after the shot starts if that comes sooner, so the rig
        // keeps gliding briefly after shooting.
        while ((shotTime < 0f || t < shotTime + 1f) && t <= skateTime) {
            _camParent.position = Vector3.Lerp(startPos, endPos, t / skateTime);
            
            Vector3 camTargetPos = _netCenter.position;
            camTargetPos.y = _camParent.position.y;
            _camParent.LookAt(camTargetPos);

            if (!_isShotStarted) {
                float timerValue = skateTime - t;
                // Example with skateTime 5: at t 2.3 the timer shows 3; at t 2.6 the ceiling is
                // still 3 and nothing plays; at t 3.1 it shows 2 with a tick.
                if (timerValue <= 3.0f)  {
                    if (!_timerText.gameObject.activeInHierarchy) {
                        _timerText.gameObject.SetActive(true);
                        _timerText.text = "3";
                        SoundManager.PlayAudioClip(_timerSfx);
                    }
                    else {
                        int nextValue = Mathf.CeilToInt(timerValue);
                        if (_timerText.text != nextValue.ToString()) {
                            SoundManager.PlayAudioClip(_timerSfx);
                            _timerText.text = nextValue.ToString();
                            if (_timerTransition != null) {
                                _timerTransition.TransitionIn();
                            }
                        }
                    }
                    
                    // The early save fires once, only inside the countdown window, when the
                    // remaining time first falls to earlySaveTime or below; values above 3 act as
                    // 3.
                    if (!hasEarlySaved && earlySaveTime > 0f && timerValue <= earlySaveTime) {
                        hasEarlySaved = true;
                        _goalie.MakeEarlySave();
                    }
                }
            }

            if (_isShotStarted && shotTime < 0f) {
                shotTime = t;
            }

            if (!_isShotStarted) {
                // Until shot, the puck is pinned to the moving shot anchor so it travels with the
                // rig.
                _puck.transform.position = _shotPos.position;
            }
            
            t += Time.deltaTime;
            
            yield return null;
        }

        // Skating ran out without a shot: the round ends as a miss.
        if (!_isShotStarted) {
            _timerText.gameObject.SetActive(false);
            OnShotComplete(eMinigameResult.Miss);
            SoundManager.PlayAudioClip(_puck._groan);
        }

        _skatingCoroutine = null;
    }

    /// <summary>
    /// Walks the player back and forth between xOffset either side of its starting spot at speed
    /// until a shot starts, always facing the rig.
    /// </summary>
    protected IEnumerator DoPlayerMoving(Transform player, float xOffset, float speed)
    {
        Vector3 p1 = player.position + Vector3.right * xOffset;
        Vector3 p2 = player.position - Vector3.right * xOffset;
        Vector3 target = p1;
        bool isToP1 = true;
        while (!_isShotStarted) {
            player.position = Vector3.MoveTowards(player.position, target, speed * Time.deltaTime);
            // Switches ends once within about 0.03 units in the ground plane, since the squared
            // limit is 0.001.
            if (MathUtil.MagnitudeSq_XZ(player.position - target) <= 0.001f) {
                target = isToP1 ? p2 : p1;
                isToP1 = !isToP1;
            }
            player.transform.LookAt(_camParent.position);
            yield return null;
        }
    }

    /// <summary>
    /// While the round is unresolved, logs the name of any struck object that is not one of the
    /// defenders; hits on defenders produce no action here.
    /// </summary>
    public void OnPuckHitPlayer(GameObject playerObj, Vector3 position)
    {
        if (_lastResult == eMinigameResult.Pending) {
            ShootingGamePlayer missed = _defenders.Find(sgp => sgp.gameObject == playerObj);
            if (missed == null) {
                Debug.Log("Puck hit player: " + playerObj.name);
            }
        }
    }
}
