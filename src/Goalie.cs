/*
 * Moves a goalie's body in one of two ways. An AI goalie is pushed with physics forces toward a
 * desired spot at a fixed distance in front of the net. A human goalie is moved kinematically
 * toward its desired point and kept within a limit around the net. GetPerfectPos and
 * GetPerfectPosToPoint compute that spot from the puck and, optionally, the camera parent, and
 * SetupForShot chooses the per-shot movement values that FixedUpdate uses. MakeSave turns a shot
 * point, plus accuracy-based error, into an animator save state, and OnAnimatorIK keeps the head
 * aimed at the puck.
 */
using UnityEngine;
using System;

public class Goalie : MonoBehaviour
{
	/// <summary>
	/// Animator parameter names: an integer that selects the pose and a bool that chooses a
	/// standing save.
	/// </summary>
	public const string STATE = "state";
	public const string TRY_STANDING_SAVE = "tryStandSave";

	public ShootingPuck _puck;
	public Transform _netMiddle;
	
	// Manual goalie code.
	public bool _isHuman = false;
	public float _challengeDist = 1f;
	
	protected Animator _animator;
	protected bool _isSaving = false;
	protected Rigidbody _rigidbody;
	protected float _gloveHandWeight = 0;
	protected float _blockerHandWeight = 0;
	protected float _saveTime = 0f;
	protected PlayerModelCustomizer _pmc;

	public float _maxMoveForce = 3f;
	public float _maxMoveForceBreakaway = 8f;

	public float _happyRadius = 0.5f;	
	public float _distForMaxForce = 3f;
	public float _distForMaxForceBreakaway = 0.2f;
	public float _moveSpeed = 0.5f;
	public float _distForSideSaveAnim = 0.6f;
	public float _midSaveHeight = 0.3f;
	public float _hiSaveHeight = 0.5f;

	public float _saveAdjustTime = 0.6f;
	public float _maxError = 1f;

	public float _standingSaveChance = 0.5f;

	public float _slideAwayMomentumAdjustRate = 3f;
	public float _slideAwayMomentumAdjustRateBreakaway = 15f;

	public float _afterShotMomentumAdjustRate = 5f;
	public Vector2 _puckFollowRatio = new Vector2(0.25f, 1f);
	public Vector2 _puckFollowRatioDist = new Vector2(1.5f, 5f);

	/// <summary>
	/// -1 for the glove side, 1 for the blocker side and 0 for the centre, as MakeSave sets it.
	/// </summary>
	protected float _saveSide = -1f;
	protected Vector3 _desiredPos = Vector3.zero;
	protected Vector3 _savePos = Vector3.zero;
	
	protected float _accuracy = 0.5f;

	/// <summary>
	/// Per-shot values chosen by SetupForShot and read by the AI branch of FixedUpdate.
	/// </summary>
	protected float _maxMoveForceThisShot = 3f;
	protected float _distForMaxForceThisShot = 3f;
	protected float _slideAwayMomentumAdjustRateThisShot = 3f;

	//-----------------------------------------------
	public void OnReset()
	{
		// Must run after Awake, which fetches the rigidbody and animator used below.
		transform.position = GetPerfectPos();
		
		_rigidbody.velocity = Vector3.zero;
		_rigidbody.angularVelocity = Vector3.zero;
		
		// The target equals the current position, so FixedUpdate applies no push until a new
		// target is set.
		_desiredPos = transform.position;
		
		SetAnimState(0);
		_saveSide = 0;
		_isSaving = false;
		_gloveHandWeight = 0;
		_blockerHandWeight = 0;

		// Restores the non-breakaway movement values.
		SetupForShot (1f, false);
	}

	//----------------------------------------------------
	public void SetupForShot(float rating, bool isBreakaway)
	{
		if (isBreakaway) 
		{
			// Rating 0 keeps the base values and rating 1 gives the breakaway values; values in
			// between are blended by LerpBetween.
			_maxMoveForceThisShot = MathUtil.LerpBetween (_maxMoveForce, _maxMoveForceBreakaway, 0, 1, rating);
			_distForMaxForceThisShot = MathUtil.LerpBetween(_distForMaxForce, _distForMaxForceBreakaway, 0, 1, rating);
			_slideAwayMomentumAdjustRateThisShot = MathUtil.LerpBetween(_slideAwayMomentumAdjustRate, _slideAwayMomentumAdjustRateBreakaway, 0, 1, rating);
		}
		else 
		{
			_maxMoveForceThisShot = _maxMoveForce;
			_distForMaxForceThisShot = _distForMaxForce;
			_slideAwayMomentumAdjustRateThisShot = _slideAwayMomentumAdjustRate;
		}
	}

	//-----------------------------------------------
	public void SetDesiredPos(Vector3 pos)
	{
		_desiredPos = pos;
	}
	
	//-----------------------------------------------
	public void SetAnimState(int state)
	{
		_animator.SetInteger(STATE, state);	
	}
		
	//-----------------------------------------------
	protected void Awake()
	{	
		_rigidbody = GetComponent<Rigidbody>();
		_animator = GetComponentInChildren<Animator>();
		_pmc = GetComponentInChildren<PlayerModelCustomizer>();
	}

	//-----------------------------------------------
	public Vector3 GetPerfectPos(Transform camParent = null)
	{
		Vector3 desiredPosRaw = GetPerfectPosToPoint(_puck.transform.position, _challengeDist);

		if(camParent != null)
		{
			Vector3 followPoint = GetPerfectPosToPoint(camParent.position, _challengeDist);
			float mag = MathUtil.Distance_XZ(_netMiddle.position, camParent.position);
			// The weight on the puck-based point depends on the XZ distance from the net to the
			// camera parent; with the defaults it moves from _puckFollowRatio.x at 1.5 units to .y
			// at 5 units.
			float ratio = MathUtil.LerpBetween(_puckFollowRatio.x, _puckFollowRatio.y,
			                                   _puckFollowRatioDist.x, _puckFollowRatioDist.y,
			                                   mag);
			// The two weights add up to 1, so a ratio of 0.25 gives a point one quarter puck-based
			// and three quarters camera-based.
			desiredPosRaw = desiredPosRaw*ratio + followPoint*(1f-ratio);
		}
		
		return desiredPosRaw;
	}

	//-----------------------------------------------
	public Vector3 GetPerfectPosToPoint(Vector3 point, float dist)
	{
		// The offset is flattened to the ice plane, then scaled to dist; with the net at the
		// origin, a point at (3,1,4) and dist 1, the result is (0.6,0,0.8). A point straight above
		// the net middle normalizes to zero and returns the net middle itself.
		Vector3 desiredPos = point - _netMiddle.position;
		desiredPos.y = 0;
		desiredPos = desiredPos.normalized*dist;
		desiredPos = _netMiddle.position + desiredPos;
		return desiredPos;
	}

	//-----------------------------------------------
	public void MakeEarlySave()
	{
		SetAnimState(8);
		_animator.SetTrigger("saveTrigger");
	}

	//-----------------------------------------------
	public void MakeSave(Vector3 savePos)
	{
		_isSaving = true;
		_savePos = savePos;
		_saveTime = 0;
		_gloveHandWeight = 0;
		_blockerHandWeight = 0;

		// Each save makes a fresh roll that sets the standing-save bool true with probability
		// _standingSaveChance.
		_animator.SetBool (TRY_STANDING_SAVE, UnityEngine.Random.value < _standingSaveChance);
		
		Vector3 localPos = transform.InverseTransformPoint(savePos);
		
		// Add error based on accuracy
		Vector3 error = UnityEngine.Random.insideUnitCircle * MathUtil.LerpBetween(_maxError, 0f, 0f, 1f, accuracy);
		Debug.Log ("Local save pos: " + localPos.ToString() + " + Error: " + error.ToString ());
		// The error radius shrinks from _maxError at accuracy 0 to nothing at accuracy 1, and the
		// 2D offset shifts only local x and y.
		localPos.x += error.x;
		localPos.y += error.y;

		// The sides got reversed, so sideMult makes them correct again.
		if(localPos.x*sideMult > _distForSideSaveAnim)
		{
			// Heights are tested high first, then mid, and anything at or below _midSaveHeight
			// counts as low; e.g. with the defaults, sideMult 1 and local point (0.8, 0.4), the
			// side test passes and mid blocker state 4 is picked.
			if(localPos.y > _hiSaveHeight)
			{
				Debug.Log("Goalie making high blocker save");
				SetAnimState(6);
			}
			else if(localPos.y > _midSaveHeight)
			{
				Debug.Log("Goalie making mid blocker save");
				SetAnimState(4);
			}
			else
			{
				Debug.Log("Goalie making low blocker save");
				SetAnimState(2);
			}
			
			_saveSide = 1;
		}
		else if(localPos.x*sideMult < -_distForSideSaveAnim)
		{
			if(localPos.y > _hiSaveHeight)
			{
				Debug.Log("Goalie making high glove save");
				SetAnimState(7);
			}
			else if(localPos.y > _midSaveHeight)
			{
				Debug.Log("Goalie making mid glove save");
				SetAnimState(5);
			}
			else
			{
				Debug.Log("Goalie making low glove save");
				SetAnimState(3);
			}
			
			_saveSide = -1;
		}
		else
		{
			// Points within _distForSideSaveAnim of the centre on either side get the butterfly.
			Debug.Log("Goalie making butterfly save");
			SetAnimState(1);
			
			_saveSide = 0;
		}
		// Fired once in every branch, after the state integer and the standing-save bool are set.
		_animator.SetTrigger("saveTrigger");	
	}
	
	//-----------------------------------------------
	public void SetIdle()
	{
		SetAnimState(0);
	}

	//-----------------------------------------------
	protected void FixedUpdate()
	{
		// The AI branch runs only while the shooting game is active, and the human branch only
		// while the goalie game is active.
		if(!_isHuman && _puck.shootingGame != null && _puck.shootingGame.isActiveAndEnabled)
		{
			float distSqr = Vector3.SqrMagnitude(transform.position - _desiredPos);
			float dist = Vector3.Magnitude(transform.position - _desiredPos);
			// Inside the happy radius no force or damping is applied, so small drift is left
			// alone.
			if(distSqr > _happyRadius*_happyRadius)
			{
				Vector3 moveVector = _desiredPos - transform.position;
				// A negative dot product means the current velocity points away from the target.
				if(Vector3.Dot(moveVector.normalized, _rigidbody.velocity.normalized) < 0)
				{
					if(!(_puck.isShotOver || _puck.isShot || _puck.isSaveMade))
					{
						// Goalies that used to leak left right could still save the shot, but for a ghost momentum in the
						// Last velocity direction. This case catches that when it happens, but ignores the momentum change out
						// of the shot anim.
						_rigidbody.velocity = Vector3.MoveTowards(_rigidbody.velocity, moveVector, _slideAwayMomentumAdjustRateThisShot*Time.deltaTime);
					}
					else
					{
						// Once the shot is taken, over or saved, sliding momentum is bled toward
						// zero rather than redirected at the target.
						_rigidbody.velocity = Vector3.MoveTowards(_rigidbody.velocity, Vector3.zero, _afterShotMomentumAdjustRate*Time.deltaTime);
					}
				}
				else if(!_puck.isShotOver && !_puck.isSaveMade)
				{
					// Goalies are no longer allowed to move after making a save.
					float forceMag = MathUtil.LerpBetween(0, _maxMoveForceThisShot, _happyRadius, _distForMaxForceThisShot, dist);
					_rigidbody.AddForce(moveVector.normalized*forceMag, ForceMode.Acceleration);
				}
				
			}

		}
		else if(_isHuman && _puck.goalieGame != null && _puck.goalieGame.isActiveAndEnabled)
		{
			// it's too far away
			if(MathUtil.IsValidVector3(_desiredPos))
			{
				// This is a squared distance, (1.5 × _challengeDist)², compared against the
				// squared XZ distance from the net.
				float desiredDist = _challengeDist*1.5f*(_challengeDist*1.5f);
				if(MathUtil.DistanceSq_XZ(_desiredPos, _netMiddle.position) > desiredDist)
				{
					// A target that is too far is pulled back along its own direction to 1.2 ×
					// _challengeDist, e.g. 1.2 units with the default of 1.
					_desiredPos = _netMiddle.position + (_desiredPos - _netMiddle.position).normalized*_challengeDist*1.2f;
				}
				
				// Keeps the target's z from falling below the net middle's z.
				_desiredPos.z = Mathf.Max(_desiredPos.z, _netMiddle.position.z);
				// Kinematic step of at most _moveSpeed units per second toward the target.
				_rigidbody.MovePosition(Vector3.MoveTowards(transform.position, _desiredPos, _moveSpeed*Time.deltaTime));
			}
		}
	}

	//-----------------------------------------------
	public void OnAnimatorIK(int layerIndex)
	{
		if(_animator != null && _puck != null)
		{
			_animator.SetLookAtWeight(1);
			
			Vector3 lookDir = _puck.transform.position;
			
			// This guy thinks that puck is to his left for some reason, fix that here.
			Vector3 localLookDir = transform.InverseTransformPoint(lookDir);
			// For a mirrored model (negative sideMult), local x is flipped back before converting
			// to world space.
			if(sideMult < 0)
			{
				localLookDir.x *= sideMult;
				lookDir = transform.TransformPoint(localLookDir);
			}
			
			// A target less than one unit ahead, or behind, is moved to one unit in front, so the
			// look target always lies in front of the goalie.
			if(localLookDir.z < 1)
			{
				localLookDir.z = 1;
				lookDir = transform.TransformPoint(localLookDir);
			}
			
			_animator.SetLookAtPosition(lookDir);
		}
	}

	//-----------------------------------------------
	public float accuracy
	{
		set{ _accuracy = value; }
		get{ return _accuracy; }
	}

	protected float sideMult
	{
		get
		{ 
			if(_pmc != null)
			{
				// The sign of the customizer's local x scale: -1 for a mirrored model, otherwise
				// 1. It is also 1 when there is no customizer.
				return Mathf.Sign(_pmc.transform.localScale.x);
			}
			return 1f; 
		}
	}

}
