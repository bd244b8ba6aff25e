/*
 * Drives the shooter in the goalie minigame. It carries the puck as a kinematic child of a
 * puck-position transform, skates a three-point iTween path for the shot delay, then triggers the
 * shoot animation and turns toward the net. LaunchPuck restores the puck's earlier parent and
 * calls GoalieGame.OnShotLaunched. Clearing _puck there ends both the carry and turning
 * coroutines.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GoalieGamePlayer : MonoBehaviour {
	public const string STATE = "State";
	public const int IDLE = 0;

	public const string HAS_PUCK = "HasPuck";
	public const string SHOOT_TRIGGER = "Shoot";

	public Animator _animator;
	public GoalieGame _goalieGame;
	public PlayerCard _playerCard;
	protected ShootingPuck _puck;
	protected Transform _prevPuckParent;
	public List<Transform> _puckPositions = new List<Transform>();

	protected void OnEnable () {
		if (_playerCard != null) {
			PlayerModelCustomizer playerModel = GetComponentInChildren<PlayerModelCustomizer>();
			if (playerModel != null) {
				playerModel.SetupPlayerModel(_playerCard._playerInfo);
			}
		}
	}

	public void TakePuck (ShootingPuck puck) {
		// Records the puck's current parent so LaunchPuck can put it back.
		if (_prevPuckParent != transform) {
			_prevPuckParent = puck.transform.parent;
		}
		_puck = puck;
		animator.SetBool(HAS_PUCK, true);
		_puck.rigidbody.velocity = Vector3.zero;
		_puck.rigidbody.angularVelocity = Vector3.zero;
		// Kinematic, so physics leaves the puck alone while it is carried.
		_puck.rigidbody.isKinematic = true;
		puck.transform.SetParent(_puckPositions[1]);
		StartCoroutine(MovePuckToZero(puck.transform));
	}

	protected IEnumerator MovePuckToZero (Transform puck) {
		while (_puck != null) {
			if (puck.transform.localPosition.x != 0) {
				if (puck.transform.localPosition.y != 0) {
    			// Slides toward the local origin at 2 units per second, then pins the world height
    			// to 0. The slide only runs while both local X and Y are non-zero.
    			puck.transform.localPosition = Vector3.MoveTowards(puck.transform.localPosition, Vector3.zero, 2.0f * Time.deltaTime);
					Vector3 worldPos = puck.transform.position;
					worldPos.y = 0;
					puck.transform.position = worldPos;
				}
			}
			yield return null;
		}
	}

	public void StartShot () {
		animator.SetTrigger(SHOOT_TRIGGER);
		StartCoroutine(RotateToShoot());
	}

	protected IEnumerator RotateToShoot () {
    while (_puck != null) {
      Vector3 toNet = _goalieGame._netCenter.position - transform.position;
      // Turns at most 2π radians per second, a full turn each second, until the puck is released.
      Vector3 newDir = Vector3.RotateTowards(transform.forward, toNet, 2*Mathf.PI * Time.deltaTime, 0.0f);
      transform.rotation = Quaternion.LookRotation(newDir);
			yield return null;
		}
	}

	public void LaunchPuck () {
		_puck.transform.SetParent(_prevPuckParent);
		_puck.rigidbody.velocity = Vector3.zero;
		_goalieGame.OnShotLaunched();

		animator.SetBool(HAS_PUCK, false);

		_puck = null;
	}

	public void PuckOnSide (int side) {
		// The count check keeps side a valid index, and each switch picks a random animator speed
		// between 0.8 and 2.0.
		if (_puck != null && _puckPositions.Count > side) {
			_puck.transform.SetParent(_puckPositions[side]);
			animator.speed = Random.Range(0.8f, 2.0f);
		}
	}

	public void StartShotPrep (Vector3 shotPos, float delayTime, Vector3 skaterPos) {
		StartCoroutine(DoShotPrep(shotPos, delayTime, skaterPos));
	}

	protected IEnumerator DoShotPrep (Vector3 shotPos, float delayTime, Vector3 skaterPos) {
		// 0.25 is a squared distance, so the path is only used when skater and shot point are more
		// than 0.5 units apart in XZ.
		if (MathUtil.DistanceSq_XZ(shotPos, skaterPos) > 0.25f) {
			List<Vector3> pathList = new List<Vector3>();
			pathList.Add(skaterPos);
			// Add one interim point randomly to the left or right
			pathList.Add((shotPos + pathList[0]) * 0.5f + Vector3.left * Random.Range(-3.0f, 3.0f));
			pathList.Add(shotPos);

      			Debug.DrawLine(pathList[0], pathList[1], Color.cyan, 5.0f);
      			Debug.DrawLine(pathList[1], pathList[2], Color.blue, 5.0f);
      
			transform.position = pathList[0];
			Hashtable hash = new Hashtable();
			hash.Add("path", pathList.ToArray());
			hash.Add("islocal", false);
			// The path lasts one second longer than the delay, so the skater is still moving when
			// StartShot fires.
			hash.Add("time", delayTime + 1.0f);
			hash.Add("easetype", iTween.EaseType.linear);
			hash.Add("orienttopath", true);
			hash.Add("movetopath", false);

			iTween.MoveTo(gameObject, hash);
		}

		yield return new WaitForSeconds(delayTime);

		StartShot();
	}

	public Animator animator {
		get {
			// Falls back to the first Animator in the children when none is assigned.
			if (_animator == null) { _animator = GetComponentInChildren<Animator>(); }
			return _animator;
		}
	}
}
