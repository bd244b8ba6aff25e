/*
 * Drives one skater in the passing minigame. Coroutines move the transform in one of several ways:
 * sliding side to side while facing a target, following a straight line or an iTweenPath, or
 * heading to where a ray meets the player's z plane. Integer values written to the Animator's
 * State parameter pick the matching animation. Each movement call first stops the previous one
 * through the single _moveCoroutine handle, so only one of these movement coroutines runs at a
 * time. When the shared passing game's puck enters this player's trigger while it is the pass
 * target, a reach animation fires, and TakePuck then freezes the puck and parents it to a hand
 * point.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class PassingGamePlayer : MonoBehaviour
{
    /// <summary>
    /// Name of the Animator integer parameter that receives the state values below.
    /// </summary>
    public const string STATE = "State";
    public const string PASS_REACH_TRIGGER = "DoPassReach";

    public const int IDLE = 0;
    public const int PASSBLOCK_FULL = 1;
    public const int PASSBLOCK_RIGHT = 2;
    public const int PASSBLOCK_LEFT = 3;
    public const int SKATE_NO_PUCK = 4;
    public const int DEFLECTION_IDLE = 5;
    public const int DEFLECTION_F = 6;
    public const int DEFLECTION_B = 7;


    public Animator _animator;
    public PlayerCard _playerCard;
    public Vector2 _blockAnimSwitchDelayRange = new Vector2(0.5f, 1.5f);
    public Vector2 _blockAnimSpeedRange = new Vector2(0.5f, 1.5f);

    protected Coroutine _moveCoroutine;
    protected float _passBlockAnimTime = 0.43333334f;
    public bool _isDefender = true;
    public List<Transform> _puckPositions = new List<Transform>();
    protected bool _hasPuck;

    /// <summary>
    /// Re-enabling resets _hasPuck, so a player can receive a pass again.
    /// </summary>
    protected void OnEnable()
    {
        if(_animator == null)
        {
            _animator = GetComponentInChildren<Animator>();
        }

        if(_playerCard != null)
        {
            PlayerModelCustomizer pmc = GetComponentInChildren<PlayerModelCustomizer>();
            if(pmc != null)
            {
                pmc.SetupPlayerModel(_playerCard._playerInfo, true);
            }
        }

        _hasPuck = false;
    }

    protected void OnDisable()
    {
        // With the handle cleared, a later StopMoving treats the player as not moving.
        _moveCoroutine = null;
    }


	public void StopMoving()
    {
        if (_moveCoroutine != null)
        {
            StopCoroutine( _moveCoroutine );
            _moveCoroutine = null;
        }
    }

	public void StartRandomMoving(float xOffset, float speed, Transform lookAt)
    {
        StopMoving();

        _moveCoroutine = StartCoroutine(DoRandomMoving(xOffset, speed, lookAt));

        // This animation coroutine is not stored in _moveCoroutine, so StopMoving leaves it
        // running; it loops until the component is disabled.
        if(_isDefender)
        {
            StartCoroutine(DoDefenseAnimating());
        }
    }

    public void SkatePath(Vector3 start, Vector3 end, float time)
    {
        StopMoving();
        _moveCoroutine = StartCoroutine(DoSkatePath(start, end, time));

        _animator.SetInteger(PassingGamePlayer.STATE, SKATE_NO_PUCK);
    }


    public void SkatePath(iTweenPath path, float time)
    {
        StopMoving();
        _moveCoroutine = StartCoroutine(DoSkatePath(path, time));

        _animator.SetInteger(PassingGamePlayer.STATE, SKATE_NO_PUCK);
    }

    public void MoveToIntersect(float speed, Ray ray)
    {
        StopMoving();

        // StartCoroutine cannot run on an inactive GameObject, so the player simply stays put in
        // that case.
        if (gameObject.activeInHierarchy)
        {
            _moveCoroutine = StartCoroutine(DoMoveToIntersect(speed, ray));
        }
    }



    protected IEnumerator DoDefenseAnimating()
    {
        // The integer Random.Range excludes its upper bound, so the first pose is PASSBLOCK_RIGHT
        // or PASSBLOCK_LEFT.
        int stateIdx = UnityEngine.Random.Range(PASSBLOCK_RIGHT, PASSBLOCK_LEFT + 1);
        while(enabled)
        {
            _animator.SetInteger(PassingGamePlayer.STATE, stateIdx);
            // The speed is written to the whole Animator and stays in effect after this coroutine
            // ends.
            _animator.speed = UnityEngine.Random.Range(_blockAnimSpeedRange.x, _blockAnimSpeedRange.y);

            yield return new WaitForSeconds(UnityEngine.Random.Range(_blockAnimSwitchDelayRange.x, _blockAnimSwitchDelayRange.y));

            // Alternates right and left: 2 becomes 3, and 3 wraps back to 2.
            stateIdx++;
            if(stateIdx > PASSBLOCK_LEFT)
            {
                stateIdx = PASSBLOCK_RIGHT;
            }
        }
    }

    protected IEnumerator DoSkatePath(Vector3 start, Vector3 end, float time)
    {
        float t = 0;
        transform.LookAt(end);
        // Vector3.Lerp clamps t / time to 1, so after time seconds the player holds at end until
        // the coroutine is stopped.
        while (enabled)
        {
            transform.position = Vector3.Lerp(start, end, t / time);
            t += Time.deltaTime;
            yield return null;
        }
    }


    protected IEnumerator DoSkatePath(iTweenPath path, float time)
    {
        float t = 0f;
        float pct = 0f;
        float lookAheadPct = 0.05f;
        while (enabled)
        {
            pct = Mathf.Clamp01(t / time);
            transform.position = iTween.PointOnPath(path.GetWorldNodes(), pct);

            lookAheadPct = pct + 0.05f;
            // In the last 5% of the path there is no point to look ahead to, so the player keeps
            // its last facing.
            if(lookAheadPct <= 1f)
            {
                transform.LookAt(iTween.PointOnPath(path.GetWorldNodes(), lookAheadPct));
            }
            t += Time.deltaTime;
            yield return null;
        }
    }

    protected IEnumerator DoRandomMoving(float xOffset, float speed, Transform lookAt)
    {
        // The turn happens before p1 and p2 are computed, so the sliding axis is perpendicular to
        // the direction toward lookAt at the start.
        transform.transform.LookAt( lookAt.position );
        var p1 = transform.position + transform.right * xOffset;
        var p2 = transform.position - transform.right * xOffset;
        var target = p1;
        bool isToP1 = true;
        float _moveTime = Mathf.Abs(xOffset) / speed;

        while(isActiveAndEnabled)
        {
            // For example, with xOffset 2 and speed 4, the first leg covers 2 units in 0.5 s;
            // every later leg covers 4 units between p1 and p2 in 1 s.
            transform.position = Vector3.MoveTowards( transform.position, target, speed * Time.deltaTime );

            // A squared XZ distance of 0.001 is about 0.03 units, and any height difference is
            // ignored.
            if( MathUtil.MagnitudeSq_XZ( transform.position - target) <= 0.001f)
            {
                target = (isToP1 ? p2 : p1);
                isToP1 = !isToP1;
            }

            transform.transform.LookAt(lookAt.position);
            yield return null;
        }
    }

    protected IEnumerator DoMoveToIntersect(float speed, Ray ray)
    {
        // The plane has normal Vector3.back and passes through the player, so it is the plane at
        // the player's current z.
        Plane savePlane = new Plane(Vector3.back, transform.position);
        float rayDistance;

        // If the ray is parallel to that plane or points away from it, Raycast fails and the
        // coroutine ends without moving.
        if(savePlane.Raycast(ray, out rayDistance))
        {
            Vector3 targetPos = ray.GetPoint(rayDistance);
            targetPos.y = transform.position.y;

            // MoveTowards lands exactly on the target, so this equality eventually ends the loop.
            while(transform.position != targetPos)
            {
                transform.position = Vector3.MoveTowards(transform.position, targetPos, speed * Time.deltaTime);
                yield return null;
            }
        }
    }


    public void OnTriggerEnter(Collider other)
    {
        // Reacts only while the player has no puck, the passing game is active and this player is
        // its current pass target.
        if(!_hasPuck && Hockey.game._passingGame.isActiveAndEnabled && Hockey.game._passingGame._passTargetPlayer == this)
        {

            // GetComponentInParent lets a collider on a child of the puck object match too.
            if (Hockey.game._passingGame._puck == other.gameObject.GetComponentInParent<ShootingPuck>())
            {
                _animator.SetTrigger(PassingGamePlayer.PASS_REACH_TRIGGER);
            }
        }
    }


    public void TakePuck(ShootingPuck puck)
    {
        //Rigidbody.velocity = zero,  isKinematic = true.
        puck.rigidbody.velocity = Vector3.zero;
        // Zeroing the velocities and making the body kinematic stop physics from pulling the puck
        // away from the hand it is parented to.
        puck.rigidbody.angularVelocity = Vector3.zero;
        puck.rigidbody.isKinematic = true;


        Transform parentPos = null;
        float handDis = float.MaxValue;

        // Picks the hand point with the smallest world z. For example, with z values 1.2 and 0.8,
        // the point at 0.8 wins. With an empty list, parentPos stays null.
        foreach (Transform pos in _puckPositions)
        {
            if(pos.position.z < handDis)
            {
                parentPos = pos;
                handDis = pos.position.z;
            }
        }
        
        _hasPuck = true;

        // Parenting keeps the puck's world position, and MovePuckToZero then slides it onto the
        // hand point.
        puck.transform.SetParent(parentPos);
        StartCoroutine(MovePuckToZero(puck.transform));
    }

    protected IEnumerator MovePuckToZero(Transform puck)
    {
        while(puck.transform.localPosition != Vector3.zero)
        {
            // Moves at 2 units per second in the parent's local space and lands exactly on zero,
            // which ends the loop.
            puck.transform.localPosition = Vector3.MoveTowards(puck.transform.localPosition, Vector3.zero, 2.0f * Time.deltaTime);
            yield return null;
        }
    }
}
