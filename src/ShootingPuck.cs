/*
 * Drives a hockey puck's shot through Rigidbody physics and reports the outcome of each shot to
 * the owning minigame. The player requests shots through RequestShot and the CPU through
 * RequestCpuShot. Both store a pending velocity that FixedUpdate applies, fly without gravity for
 * most of the straight-line travel time, and schedule a timeout. Collision, trigger and delayed
 * callbacks then report Goal, Save or Miss, guarded by _isShotOver, and play matching sounds.
 * OnReset returns the puck to a kinematic, idle state, and the minigame property must be set first
 * because outcomes are reported through it.
 */
using UnityEngine;
using System.Collections.Generic;

public class ShootingPuck : MonoBehaviour
{
    public LayerMask _ignoreCollisionLayers;
    public LayerMask _endShotLayers;
    public LayerMask _goalLayer;
    public LayerMask _goalieLayer;
    public LayerMask _passPlayerLayer;
    public LayerMask _postLayer;
    public LayerMask _boardLayer;

    public AudioClip _goalHorn;
    public AudioClip _cheer;
    public AudioClip _groan;

    public AudioClip _shotSfx;
    public AudioClip _goalieSfx;
    public List<AudioClip> _boardsSfx;
    public List<AudioClip> _postSfx;

    public float _minShotSpeed = 6.0f;
    public float _maxShotSpeed = 11.0f;
    public float _maxShotHeight = 1.25f;

    public float _maxShotVerticalForce = 10.0f;

    public float _shotDragHeightForMinLift = 0.25f;
    public float _shotDragHeightForMaxLift = 0.9f;

    public float _travelDistForLiftTest = 0.3f;

    public float _shotLiftPctOfSpeed = 0.5f;

    public float _shotTimeout = 5f;

    public static event System.Action<Vector3> puckHitsNetEvent;

    protected Rigidbody _rigidbody;

    protected bool _isLaunchRequested = false;
    protected bool _isShotOver = false;

    protected Vector3 _launchPos = Vector3.zero;

    /// <summary>
    /// Sentinel-valued requests that the next FixedUpdate applies and then resets, so each one
    /// takes effect once, inside the physics step.
    /// </summary>
    protected Vector3 _desiredPos = MathUtil.INVALID_VECTOR3;
    protected Vector3 _desiredVel = MathUtil.INVALID_VECTOR3;

    protected ShootingGame _shootingGame;
    protected GoalieGame _goalieGame;
    protected PassingGame _passingGame;
    protected Minigame _minigame;

    /// <summary>
    /// Set on the first goalie contact; it turns a later end-of-shot or timeout into a Save instead
    /// of a Miss.
    /// </summary>
    protected bool _isSaveMade;

    [Tooltip("The larger this value, the faster and larger puck shadow will get when the puck is above the ground.")]
    public float shadowScalingMultiplier = 2.5f;

    public MeshRenderer shadowRenderer;
    public Transform puckTransform;

    private const float PuckSceneScaleFactor = 0.1f;
    private const float PuckMaxShadowOpacity = 0.4f;

    /// <summary>
    /// Resting height recorded in Awake; the shadow updates only while the puck is more than 0.01
    /// above it.
    /// </summary>
    private float puckInitialYCoord;

    protected void Awake()
    {
        OnReset();
        puckInitialYCoord = puckTransform.position.y;
    }

    protected void FixedUpdate()
    {
        if(MathUtil.IsValidVector3(_desiredPos))
        {
            rigidbody.MovePosition(_desiredPos);
            _desiredPos = MathUtil.INVALID_VECTOR3;
        }
        if (MathUtil.IsValidVector3(_desiredVel))
        {
            // Setting a velocity needs a non-kinematic body, so this step also starts the flight
            // for RequestShot.
            rigidbody.isKinematic = false;
            rigidbody.velocity = _desiredVel;
            _desiredVel = MathUtil.INVALID_VECTOR3;
        }
        // Completes a player launch in the same step the pending velocity was applied, recording
        // the launch position and playing the shot sound.
        if (_isLaunchRequested && !_isShotOver)
        {
            rigidbody.isKinematic = false;
            _isLaunchRequested = false;
            _launchPos = transform.position;
            SoundManager.PlayAudioClip(_shotSfx);            
        }

        if(puckTransform != null)
        {
            if(puckTransform.position.y > puckInitialYCoord + .01f)
            {
                UpdatePuckShadow();
            }
        }
        
    }

    public void OnReset()
    {
        gameObject.SetActive(true);
        transform.rotation = Quaternion.identity;
        rigidbody.velocity = Vector3.zero;
        rigidbody.angularVelocity = Vector3.zero;
        _isShotOver = false;
        _isLaunchRequested = false;
        rigidbody.isKinematic = true;
        _isSaveMade = false;
        _desiredPos = MathUtil.INVALID_VECTOR3;
        _desiredVel = MathUtil.INVALID_VECTOR3;
        // Clears pending UseGravity, TimeoutShot and DoAfterGoalieHitTest invokes left from the
        // previous shot so they cannot end the next one.
        StopAllCoroutines();
        CancelInvoke();

        // The shadow goes back to its base scale of 0.1 and its maximum opacity of 0.4.
        shadowRenderer.transform.localScale = Vector3.one * PuckSceneScaleFactor;
        shadowRenderer.material.SetColor("_Color", new Color(0, 0, 0, PuckMaxShadowOpacity));
    }

    // shotScore = 0.0 = worst, 1.0 = best
    public Vector3 RequestCpuShot(float shotScore, float xTarget)
    {
        // Once the shot is over, no new shot is launched and the net middle is returned as the
        // target.
        if (_isShotOver)
        {
            return _goalieGame._goalie._netMiddle.position;
        }

        // Random target: the net middle shifted sideways by up to xTarget in either direction and
        // raised by up to _maxShotHeight.
        Vector3 target = _goalieGame._goalie._netMiddle.position + Vector3.left * UnityEngine.Random.Range(-xTarget, xTarget) + Vector3.up * Random.Range(0f, _maxShotHeight);
        // The perfect-shot chance is taken from _perfectShotChanceRange according to shotScore, so
        // higher scores aim more often at one of the preset perfect targets.
        if (_goalieGame != null && _goalieGame.isActiveAndEnabled && _goalieGame._perfectShotTargets.Count > 0 && Random.value <= MathUtil.LerpBetween(_goalieGame._perfectShotChanceRange.x, _goalieGame._perfectShotChanceRange.y, 0f, 1f, shotScore))
        {
            target = Hockey.game._goalieGame._perfectShotTargets[Random.Range(0, Hockey.game._goalieGame._perfectShotTargets.Count)].position;
            if (Random.value <= _goalieGame._perfectShotHeightChangeChance)
            {
                // May drop a perfect target to a random height between 0 and its own height.
                target.y = Random.Range(0f, target.y);
            }
        }

        // When the CPU teammate is active, the shot goes to the teammate's deflection target half
        // of the time.
        if (_goalieGame._cpuTeammate.isActiveAndEnabled && Random.value < 0.5f)
        {
            target = _goalieGame._cpuTeammate.GetDeflectionTarget();
        }
        Vector3 diff = target - transform.position;

        float shotSpeed = MathUtil.LerpBetween(_minShotSpeed, _maxShotSpeed, 0f, 1f, shotScore);

        // Unlike RequestShot, the launch happens here at once rather than through
        // _isLaunchRequested; only the velocity still waits for FixedUpdate.
        rigidbody.isKinematic = false;
        _isLaunchRequested = false;
        _launchPos = transform.position;

        _desiredVel = diff.normalized * shotSpeed;
        // Straight-line flight time, with gravity turned on at 85 percent of it. For example, 10
        // units at 8 units/s takes 1.25 s, so gravity starts after about 1.06 s.
        float time = diff.magnitude / shotSpeed;
        _rigidbody.useGravity = false;
        Invoke("UseGravity", time * 0.85f);
        SoundManager.PlayAudioClip(_shotSfx);
        Invoke("TimeoutShot", _shotTimeout);

        return target;
    }

    public void RequestShot(Vector3 target, float speed)
    {
        // Ignores the request once the minigame already has a result.
        if (_minigame.lastResult != Minigame.eMinigameResult.Pending)
        {
            return;
        }
        _isLaunchRequested = true;
        var diff = target - transform.position;
        _desiredVel = diff.normalized * speed;
        _rigidbody.useGravity = false;
        float time = diff.magnitude / speed;
        Invoke("UseGravity", time * 0.85f);
        Invoke("TimeoutShot", _shotTimeout);
    }

    public void TimeoutShot()
    {
        if(!_isShotOver)
        {
            // After _shotTimeout seconds with no other outcome, the shot ends as a Save if the
            // goalie touched it, otherwise as a Miss.
            _minigame.OnShotComplete(_isSaveMade ? Minigame.eMinigameResult.Save : Minigame.eMinigameResult.Miss);
            _isShotOver = true;
            SoundManager.PlayAudioClip(_groan);
        }        
    }
    public void UseGravity()
    {
        _rigidbody.useGravity = true;
    }
    public void MoveToPosition(Vector3 pos)
    {
        rigidbody.MovePosition(pos);
    }

    protected void OnCollisionEnter(Collision collision)
    {
        // Each layer mask is tested against the bit for the collider's layer. Board sounds play
        // even after the shot is over, because this test comes before that check.
        if ((_boardLayer.value & (1 << collision.gameObject.layer)) > 0)
        {
            SoundManager.PlayRandomAudioClip(_boardsSfx);
        }

        if (_isShotOver)
        {
            return;
        }

        if ((_ignoreCollisionLayers.value & (1 << collision.gameObject.layer)) > 0)
        {
            return;
        }

        // Player hits are forwarded only in the passing game and do not end the shot.
        if(_passingGame != null && (_passPlayerLayer.value & (1 << collision.gameObject.layer)) > 0)
        {
            _passingGame.OnPuckHitPlayer(collision.gameObject, transform.position);
        }

        if ((_endShotLayers.value & (1 << collision.gameObject.layer)) > 0)
        {
            minigame.OnShotComplete(_isSaveMade ? Minigame.eMinigameResult.Save : Minigame.eMinigameResult.Miss);
            _isShotOver = true;
            SoundManager.PlayRandomAudioClip(_boardsSfx);
            SoundManager.PlayAudioClip(_groan);
        }

        if ((_goalieLayer.value & (1 << collision.gameObject.layer)) > 0)
        {
            if(!_isSaveMade)
            {
                SoundManager.PlayAudioClip(_goalieSfx);
            }
            _isSaveMade = true;
            // A goalie touch does not end the shot at once. Two seconds later DoAfterGoalieHitTest
            // declares a Save, unless a goal, an end layer or the timeout has already ended the
            // shot.
            Invoke("DoAfterGoalieHitTest", 2.0f);
        }

        if ((_postLayer.value & (1 << collision.gameObject.layer)) > 0)
        {
            SoundManager.PlayRandomAudioClip(_postSfx);
        }
    }

    public void DoAfterGoalieHitTest()
    {
        if(!_isShotOver)
        {
            minigame.OnShotComplete(Minigame.eMinigameResult.Save);
            _isShotOver = true;
            SoundManager.PlayAudioClip(_groan);
        }       
    }

    public void OnTriggerEnter(Collider other)
    {
        if (_isShotOver)
        {
            return;
        }
        
        if ((_goalLayer.value & (1 << other.gameObject.layer)) > 0)
        {
            // Listeners receive the puck's position as it enters the goal.
            if(puckHitsNetEvent != null)
                puckHitsNetEvent(gameObject.transform.position);
            minigame.OnShotComplete(Minigame.eMinigameResult.Goal);
            _isShotOver = true;
            SoundManager.PlayAudioClip(_goalHorn);
            SoundManager.PlayAudioClip(_cheer);
        }
        
        if ((_endShotLayers.value & (1 << other.gameObject.layer)) > 0)
        {
            minigame.OnShotComplete(_isSaveMade ? Minigame.eMinigameResult.Save : Minigame.eMinigameResult.Miss);
            _isShotOver = true;
            SoundManager.PlayAudioClip(_groan);
        }
    }
    
    public void UpdatePuckShadow()
    {
        if (shadowRenderer != null)
        {
            var puckHeight = puckTransform.position.y;

            // The shader factor follows the puck height, clamped to the range 0 to 1.
            shadowRenderer.material.SetFloat("_Factor", Mathf.Clamp(puckHeight, 0, 1f));
            
            //scaling  
            float shadowScale = Mathf.Clamp(1.0f + puckHeight * shadowScalingMultiplier, 1.0f, shadowScalingMultiplier * 3f) * PuckSceneScaleFactor;
            // The scale is 1 plus height times shadowScalingMultiplier, clamped between 1 and
            // three times the multiplier, then multiplied by 0.1. At height 0.4 with a multiplier
            // of 2.5, that is 2.0 times 0.1, or 0.2.
            var shadowCurrentScale = new Vector3(shadowScale, shadowScale, shadowScale);

            shadowRenderer.transform.localScale = shadowCurrentScale;

            //opacity
            if (puckHeight > 1.0f)
            {
                var shadowColor = shadowRenderer.material.color;

                // Above height 1, opacity fades with the fractional part of the height. A height
                // of 1.7 gives 1 − 0.7 = 0.3. A height of 1.2 gives 0.8, capped at 0.4. Heights of
                // 2 and above clamp to 1.999 and leave the shadow nearly transparent.
                shadowColor.a = Mathf.Clamp(1.0f - Mathf.Clamp(puckHeight, 1f, 1.999f) % 1, 0.0f, PuckMaxShadowOpacity);
                shadowRenderer.material.SetColor("_Color", shadowColor);
            }
        }
    }

    public Rigidbody rigidbody
    {
        get
        {
            // Caches the Rigidbody on first use. Methods that read the _rigidbody field directly
            // rely on this getter having run already, which Awake ensures through OnReset.
            if (_rigidbody == null)
            {
                _rigidbody = GetComponent<Rigidbody>();
            }
            return _rigidbody;
        }
    }

    public bool isShot
    {
        // True once a launch is requested or the body is no longer kinematic.
        get { return _isLaunchRequested || !rigidbody.isKinematic; }
    }

    public bool isShotOver
    {
        get { return _isShotOver; }
    }

    public bool isSaveMade
    {
        get { return _isSaveMade; }
    }

    public ShootingGame shootingGame
    {
        get
        {
            return _shootingGame;
        }
    }

    public GoalieGame goalieGame
    {
        get
        {
            return _goalieGame;
        }
    }

    public Minigame minigame
    {
        get
        {
            return _minigame;
        }
        set
        {
            // Each cast yields null unless the minigame is of that type, so only the matching game
            // fields are set.
            _minigame = value;
            _goalieGame = _minigame as GoalieGame;
            _shootingGame = _minigame as ShootingGame;
            _passingGame = _minigame as PassingGame;
        }
    }
}
