/*
 * Runs one goalie-minigame round. Show yaws the camera rig by a random angle, places shooter and
 * puck at a random distance ahead of it, may add a CPU teammate, and scales the goalie from the
 * lineup goalie's attack stat before starting shot prep. The shooter waits for the user's first
 * drag, then skates and shoots. GoalieGamePlayer.LaunchPuck calls OnShotLaunched, which gets a CPU
 * shot target from the puck and sends the goalie to where the shot crosses its plane. The drag
 * handlers steer the goalie to the pointer's world position.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class GoalieGame : Minigame, IBeginDragHandler, IDragHandler, IEndDragHandler {
	public Transform _camParent;
	public GoalieGamePlayer _shooter;
	public Transform _netCenter;
	public ShootingGamePlayer _cpuTeammate;

	public float _xAimRange = 1.0f;
	public Vector2 _shotDelayRange = new Vector2(1.0f, 2.5f);
	public float _shotAngleRange = 33.0f;
	public Vector2 _shotDistRange = new Vector2(4.5f, 10.0f);
	public Vector2 _staticShotDistRange = new Vector2(4.5f, 10.0f);
	public Vector2 _shotSkateRange = new Vector2(4.5f, 10.0f);
	public Vector2 _goalieAttackScoreRange = new Vector2(50, 650);
	public Vector2 _goalieMoveSpeedRange = new Vector2(1.5f, 2.5f);
	public Vector3 _cpuTeammateOffset = new Vector3(2.0f, 0.0f, 3.5f);
	public float _cpuTeammateChance = 0.25f;
	public Vector2 _shooterAttackScoreRange = new Vector2(30, 260);
	public Vector2 _perfectShotChanceRange = new Vector2(.1f, 1.0f);
	public float _perfectShotHeightChangeChance = .9f;

	public List<Transform> _perfectShotTargets = new List<Transform>();

	protected bool _isDragBegin = false;
	protected bool _isPuckShot = false;
	protected bool _doSkating = false;

	public void Show (bool isUser, PlayerCard playerCard) {
		// Init runs only on the first Show.
		if (!_isInitialized) { Init(); }
		System.GC.Collect(); // Cleaning up memory after the last game

		_lastResult = eMinigameResult.Pending;

		// Enable all the minigame stuff
		SoundManager.PlaySFX(SFX.GOALIEGAME_START);
		_doSkating = true;
		_shooter._playerCard = playerCard;
		gameObject.SetActive(true);

		// Disable all the stuff that's visible in Metagame
		Hockey.game.ShowMetagameActors(false);

		// _doSkating is set true just above, so the distance comes from _shotDistRange.
		float distToShot = _doSkating ? Random.Range(_shotDistRange.x, _shotDistRange.y) : Random.Range(_staticShotDistRange.x, _staticShotDistRange.y);;
    float rotAngle = Random.Range(-_shotAngleRange, _shotAngleRange);
		// The yaw lies within ±_shotAngleRange, and the shot point sits distToShot along the
		// rotated forward, e.g. 6 units ahead at 20 degrees.
		_camParent.localEulerAngles = Vector3.up * rotAngle;

		_shotPos.position = _camParent.position + _camParent.forward * distToShot;
    _shooter.transform.position = _shotPos.position;
    _puck.transform.position = _shotPos.position;
		_shooter.transform.LookAt(_camParent);

		_shooter.TakePuck(_puck);

		// A teammate appears only when the random roll passes, the started map is above 1 and the
		// period is at most 3.
		if (Random.value < _cpuTeammateChance && Game.userInfo.mapOfStartedGame > 1 && Hockey.game.scoreInfo.period <= 3) {
			_cpuTeammate.gameObject.SetActive(true);
			// Puts the teammate on the opposite X side from the shooter: shooter x = 3 gives
			// offset x -2, and x = -3 gives +2.
			_cpuTeammateOffset.x = Mathf.Abs(_cpuTeammateOffset.x) * -1.0f * Mathf.Sign(_shooter.transform.position.x);
			// The offset is turned by the same yaw as the camera rig, so the teammate keeps its
			// place relative to the shot direction.
			Vector3 cpuTeammatePos = _netCenter.transform.position + MathUtil.RotatedVector(_cpuTeammateOffset, rotAngle, Vector3.up);
			_cpuTeammate.transform.position = cpuTeammatePos;
			_cpuTeammate.SetupForDefelection(_shotPos.position);

			PlayerModelCustomizer playerModel = _cpuTeammate.GetComponentInChildren<PlayerModelCustomizer>();
			if (playerModel != null) {
				// Leaves out the shooter's card so the teammate gets a different CPU model.
				List<PlayerCard> cpuPlayerCards = Hockey.game._cpuPlayerCards.FindAll(pc => {
					return pc != playerCard;
				});

				playerModel.SetupPlayerModel(cpuPlayerCards[Random.Range(0, cpuPlayerCards.Count)]._playerInfo);
			}
		} else {
			_cpuTeammate.gameObject.SetActive(false);
		}

		_isUser = isUser;
		_puck.OnReset();
		_goalie.OnReset();

		// Adjust the goalie's stats depending on the player's attack stat
    PlayerInfo goalieInfo = Game.userInfo.lineup.Find(pi => pi.currentPosType == PlayerInfo.ePosType.G);
		// Initialised before attack is read below.
		goalieInfo.InitValues(1.0f);

		// Attack within _goalieAttackScoreRange sets accuracy on a 0 to 1 scale and move speed
		// within _goalieMoveSpeedRange.
		_goalie.accuracy = MathUtil.LerpBetween(0.0f, 1.0f, _goalieAttackScoreRange.x, _goalieAttackScoreRange.y, goalieInfo.attack);
		_goalie._moveSpeed = MathUtil.LerpBetween(_goalieMoveSpeedRange.x, _goalieMoveSpeedRange.y, _goalieAttackScoreRange.x, _goalieAttackScoreRange.y, goalieInfo.attack);

		// Reset before DoShotPrep starts polling _isDragBegin.
		_isDragBegin = false;
		_isPuckShot = false;

		GoalieLookAtPuck();

		Shoot();
	}

	public void Shoot () {
		StartCoroutine(DoShotPrep());
	}

	protected IEnumerator DoShotPrep () {
		if (_doSkating) {
			float distFromTarget = Random.Range(_shotSkateRange.x, _shotSkateRange.y);
			// Starts the skater on the line from the net center through the shot point, a random
			// _shotSkateRange distance from the net.
			_shooter.transform.position = _netCenter.position + (_shotPos.position - _netCenter.position).normalized * distFromTarget;
		}

		// Checks once per frame until OnBeginDrag sets the flag, so the shot never starts before
		// the user touches.
		while (!_isDragBegin) { yield return null; }
		
		_shooter.StartShotPrep(_shotPos.position, Random.Range(_shotDelayRange.x, _shotDelayRange.y), _shooter.transform.position);
	}

	public void OnShotLaunched () {
		// The shooter's attack within _shooterAttackScoreRange becomes a 0 to 1 value, passed to
		// the puck with _xAimRange.
		Vector3 shotTarget = _puck.RequestCpuShot(MathUtil.LerpBetween(0.0f, 1.0f, _shooterAttackScoreRange.x, _shooterAttackScoreRange.y, _shooter._playerCard._playerInfo.attack), _xAimRange);

		_isPuckShot = true;

		Vector3 goalieSaveTargetPos = _goalie.transform.position;
		// Using a plane is more reliable, because it can't miss the puck's direction
		Plane savePlane = new Plane(_goalie.transform.forward, _goalie.transform.position);
		Ray shotRay = new Ray(_puck.transform.position, (shotTarget - _puck.transform.position).normalized);

		// Distance ended up being negative keeping the hand in its current position only
		float intersectionDistance;
		// Raycast also returns false for a ray parallel to the plane, and the goalie then keeps
		// its current position as the save target.
		if (savePlane.Raycast(shotRay, out intersectionDistance)) {
			goalieSaveTargetPos = shotRay.GetPoint(intersectionDistance);
		}

		_goalie.MakeSave(goalieSaveTargetPos);
	}

	public void OnBeginDrag (PointerEventData eventData) {
		Vector3 viewportPos = GetViewportPos(eventData);
		_goalie.SetDesiredPos(GetWorldPos(eventData));

		// Lets DoShotPrep continue past its wait loop.
		_isDragBegin = true;
	}

	public void OnDrag (PointerEventData eventData) {
		Vector3 viewportPos = GetViewportPos(eventData);
		_goalie.SetDesiredPos(GetWorldPos(eventData));
	}

	public void OnEndDrag (PointerEventData eventData) {
		_goalie.SetDesiredPos(MathUtil.INVALID_VECTOR3);
	}

	public void GoalieLookAtPuck () {
		Vector3 lookTarget = _puck.transform.position;
		// Flattening the target to the goalie's height keeps the turn to yaw only.
		lookTarget.y = _goalie.transform.position.y;
		_goalie.transform.LookAt(lookTarget);
	}
}
