/*
 * Teammate player that redirects the puck toward the net when the puck enters its trigger, in
 * either the shooting or the goalie minigame, and plays a deflection animation.
 * SetupForDefelection and StartTryingDeflection clear the attempt flag. TryDeflection sets it,
 * whether it is called from the trigger or from the coroutine that catches a puck that slipped
 * past without touching the trigger.
 */
using UnityEngine;
using System.Collections;

public class ShootingGamePlayer : PassingGamePlayer
{
    protected Rigidbody _rigidbody;

    public Transform _deflectionTarget;

    protected bool _hasTriedDefelction = false;

    public Vector2 _deflectionMoveRange = new Vector2(0.5f, 1.0f);

    public float _deflectionMiddleZone = 0.25f;

    public float _defelctionRetargetX = 2.0f;

    public void SetupForDefelection(Vector3 lookAtPos)
    {
        _animator.SetInteger(STATE, DEFLECTION_IDLE);

        transform.LookAt(lookAtPos);
        _hasTriedDefelction = false;

    }

    public void TryDeflection(Vector3 savePos)
    {
        _hasTriedDefelction = true;
        // Puck position in the player's local space. A positive x plays DEFLECTION_B and zero or
        // negative plays DEFLECTION_F, so a local x of 0.3 picks DEFLECTION_B.
        Vector3 vectorToPuck = transform.InverseTransformPoint(savePos);
        float xDiff = vectorToPuck.x;
        if (xDiff > 0f)
        {
            _animator.SetInteger(STATE, DEFLECTION_B);
        }
        else
        {
            _animator.SetInteger(STATE, DEFLECTION_F);
        }
    }

    public void SetCollideWithPuck(bool shouldCollide)
    {
        foreach (Collider coll in gameObject.GetComponentsInChildren<Collider>())
            Physics.IgnoreCollision(Hockey.game._shootingGame._puck.GetComponentInChildren<Collider>(), coll, false);
    }

    public void OnTriggerEnter(Collider other)
    {
        // Reacts only when this player is the active shooting game's teammate; otherwise the
        // player may be the goalie game's CPU teammate.
        if(Hockey.game._shootingGame.isActiveAndEnabled && Hockey.game._shootingGame._teammate == this)
        {
            if(Hockey.game._shootingGame._puck == other.gameObject.GetComponentInParent<ShootingPuck>())
            {
                Hockey.game._shootingGame.OnPuckHitPlayer(other.gameObject, transform.position);
                Debug.Log("Puck hit teammate: " + gameObject.name + " defelecting towards net.");
                float puckSpeed = Hockey.game._shootingGame._puck.rigidbody.velocity.magnitude;
                Vector3 newTarget = Hockey.game._shootingGame._netCenter.position;
                // Only x is replaced, and with an absolute world x within plus or minus
                // _defelctionRetargetX, so the puck keeps the net center's height and depth but
                // aims at a random spot across it.
                newTarget.x = UnityEngine.Random.Range(-_defelctionRetargetX, _defelctionRetargetX);
                // Keeps the puck's speed but raises it by 10 percent along the new direction, so a
                // puck at 10 units/s leaves at 11.
                Hockey.game._shootingGame._puck.rigidbody.velocity = (newTarget - Hockey.game._shootingGame._puck.transform.position).normalized * puckSpeed * 1.1f;
                TryDeflection(Hockey.game._shootingGame._puck.transform.position);
            }
        }
        else if (Hockey.game._goalieGame.isActiveAndEnabled && Hockey.game._goalieGame._cpuTeammate == this)
        {
            if (Hockey.game._goalieGame._puck == other.gameObject.GetComponentInParent<ShootingPuck>())
            {
                // A puck the goalie has already touched is left alone so the save stands.
                if (Hockey.game._goalieGame._puck.isSaveMade)
                {
                    Debug.Log("Puck hit CPU teammate: " + gameObject.name + ". NOT defelecting towards net becasue the goalie already stopped it.");
                }
                else
                {
                    Debug.Log("Puck hit CPU teammate: " + gameObject.name + " defelecting towards net.");
                    float puckSpeed = Hockey.game._goalieGame._puck.rigidbody.velocity.magnitude;
                    Vector3 newTarget = Hockey.game._goalieGame._netCenter.position;
                    newTarget.x = UnityEngine.Random.Range(-_defelctionRetargetX, _defelctionRetargetX);
                    Hockey.game._goalieGame._puck.rigidbody.velocity = (newTarget - Hockey.game._goalieGame._puck.transform.position).normalized * puckSpeed * 1.1f;
                    TryDeflection(Hockey.game._goalieGame._puck.transform.position);
                }
            }
        }
    }

    public void StartTryingDeflection()
    {
        _hasTriedDefelction = false;
        // The fallback coroutine is started only in the shooting game.
        if (Hockey.game._shootingGame.isActiveAndEnabled && Hockey.game._shootingGame._teammate == this)
        {
            StartCoroutine(TryDeflectionIfMissed());
        }
    }
    public Vector3 GetDeflectionTarget()
    {
        // Falls back to the player's own position when no target transform is assigned;
        // RequestCpuShot aims at this point directly.
        return _deflectionTarget != null ? _deflectionTarget.position : transform.position;
    }

    protected IEnumerator TryDeflectionIfMissed()
    {
        // Each frame until an attempt happens, the deflection animation plays anyway if the puck's
        // z has passed the player's z. TryDeflection sets the flag, which ends the loop.
        while (!_hasTriedDefelction)
        {
            if (Hockey.game._shootingGame._puck.transform.position.z > this.transform.position.z)
            {
                TryDeflection(Hockey.game._shootingGame._puck.transform.position);
            }
            yield return null;
        }
    }
}
