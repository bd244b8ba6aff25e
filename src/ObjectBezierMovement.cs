/*
 * Moves its GameObject along a quadratic Bézier curve from where it stood at Initialize to
 * endPoint, bending through a middle control point pushed off the straight line by curviness.
 * Initialize must run first: it records the start, resolves the target, builds the path and, with
 * autoStartMovement, starts moving after startDelay. A coroutine then steps the object each frame
 * over timeToTarget seconds and runs the end actions. With loop on, it snaps back to the start and
 * begins a new path.
 */
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Moves an object from point A to B via a curved path
/// </summary>
public class ObjectBezierMovement : MonoBehaviour 
{
    public bool autoStartMovement;
    public bool loop;
    public bool randomizeCurviness;
    public bool randomizeCurveSide;
    public float resetDelay;
    public float curviness = 5;
    public float timeToTarget = 1;
    public float startDelay = 0.25f;
    public float maxRandomizePercent = 20.0f;
    public bool findTargetByTag;
    public string targetTag = "FX-Target";
    public float destroyAfterTime;
    public bool deactivateObjectAtEnd;
    private bool destroyObjectAtEnd;
    
    /// <summary>
    /// Starts at 1 for each run and falls toward 0 as the object nears the end point.
    /// </summary>
    float remainingPathFraction;

    private Vector3 startPoint;
    private Vector3 middlePoint;
    public Transform endPoint;
    private Transform myTransform;
    
    public bool busy;
    public bool initialized;

    public System.Action OnObjectStartMovementEvent;
    public System.Action OnObjectEndMovementEvent;

    private IEnumerator movingCoroutine;

    public float RemainingPathFraction
    {
        get
        {
            return remainingPathFraction;
        }
        private set
        {
            remainingPathFraction = value;
        }
    }

    /// <summary>
    /// Setting this while the object's own transform is the end point destroys it at once.
    /// Otherwise it only flags destruction for the end of a run.
    /// </summary>
    public bool DestroyObjectAtEnd
    {
        get
        {
            return destroyObjectAtEnd;
        }
        set
        {
            destroyObjectAtEnd = value;
            if (gameObject.transform == endPoint)
            {
                DestroySelf();
            }
        }
    }

    public void SetEndPoint(Transform targetTransform)
    {
        endPoint = targetTransform;
    }
    
    public void Initialize()
    {
        myTransform = gameObject.transform;
        startPoint = myTransform.position;
        
        if (findTargetByTag && endPoint == null)
		{
			endPoint = GameObject.FindGameObjectWithTag(targetTag).transform;
		}

        // Without an end point nothing moves and initialized stays false.
        if (endPoint != null)
        {
            CalculatePath();

            if (autoStartMovement)
            {
                if (startDelay > 0.0f)
                {
                    StartCoroutine(StartAfterDelay(startDelay));
                }
                else
                {
                    MoveObjectAlongPath();
                }
            }
            initialized = true;
        }
        else
        {
            Debug.LogError("ObjectBezierMovement component on " + gameObject.name + " does not have it's endpoint set." );
        }
    }

    /// <summary>
    /// Puts the control point halfway along the start-to-end line, then offsets it by the
    /// curviness. Example: start (0,0,0), end (4,0,0) and curviness 5 give (2,0,0), which is raised
    /// to (2,5,0) for a plain Transform target.
    /// </summary>
    private void CalculatePath(bool calculateRandomized = false)
    {
        Vector3 parallelFromStartToEndPoint = Vector3.Normalize(endPoint.position - startPoint);

        middlePoint = (startPoint) + (parallelFromStartToEndPoint * Vector3.Distance(startPoint, endPoint.position) / 2);

        float totalCurviness = curviness;

        // Randomness applies only when loop is on or when the call comes from RestartRandomized.
        if (loop || calculateRandomized)
        {
            if (randomizeCurviness)
            {
                float curvinessOffset = curviness * ((UnityEngine.Random.Range(-maxRandomizePercent, maxRandomizePercent)) * 0.01f);
                totalCurviness += curvinessOffset;
            }

            if (randomizeCurveSide)
            {
                // Random.Range with ints excludes the upper bound and gives 0 or 1, so the factor
                // is -1 or 1 and the curve may flip sides.
                totalCurviness *= UnityEngine.Random.Range(0, 2) * 2 - 1;
            }
        }
        
        // This is an exact type test, so a RectTransform end point takes the perpendicular branch,
        // while a plain Transform bends along world y.
        if (endPoint.GetType() == typeof(Transform))
        {
            middlePoint.y += totalCurviness;
        }
        else
        {
            Vector2 perp = GetPerpendicular2D(parallelFromStartToEndPoint) * totalCurviness;
            middlePoint.x += perp.x;
            middlePoint.y += perp.y;
        }
    }

    /// <summary>
    /// StartCoroutine runs the coroutine up to its first yield before returning, so the object
    /// already sits at the start when OnObjectStartMovementEvent fires.
    /// </summary>
    public void MoveObjectAlongPath()
    {
        if (endPoint != null)
        {
            busy = true;
            StartCoroutine(movingCoroutine = MoveAlongPath());

            if (OnObjectStartMovementEvent != null)
            {
                OnObjectStartMovementEvent();
            }
        }
    }

    /// <summary>
    /// The object is re-activated first because Unity cannot start coroutines on an inactive
    /// GameObject. The previous run is stopped so that two runs never move the object at once.
    /// </summary>
    public void Restart()
    {
        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
        }

        if (movingCoroutine != null)
        {
            StopCoroutine(movingCoroutine);
        }

        ResetPosition();
        MoveObjectAlongPath();
    }

    public void RestartRandomized()
    {
        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
        }

        if (movingCoroutine != null)
        {
            StopCoroutine(movingCoroutine);
        }

        ResetPosition();
        CalculatePath(true);
        MoveObjectAlongPath();
    }

    public void DestroySelf(float time = 0)
    {
        Destroy(gameObject, time);
    }

    void OnDestroy()
    {
        if (movingCoroutine != null)
        {
            StopCoroutine(movingCoroutine);
        }
    }

    /// <summary>
    /// Rotates a direction 90 degrees clockwise and normalizes it, so (1,0) becomes (0,-1). Scaling
    /// by sqrMagnitude before normalizing leaves the direction unchanged.
    /// </summary>
    private Vector2 GetPerpendicular2D(Vector2 input)
    {
        Vector2 output;
        output = new Vector2();
        output.x = input.y;
        output.y = -input.x;
        output *= input.sqrMagnitude;
        output.Normalize();
        return output;
    }

    #region Coroutines
    IEnumerator MoveAlongPath()
    {
        RemainingPathFraction = 1;
        float time = 0f;
        Vector3 updatedPosition = new Vector3();

        while (time < timeToTarget)
        {
            float lerpValue = (time / timeToTarget);

            if (lerpValue > 1.0f)
            {
                lerpValue = 1.0f;
            }

            // endPoint.position is read every frame, so a moving target is followed while the
            // start and middle points stay fixed.
            updatedPosition = CalculateQuadricCurve(startPoint, middlePoint, endPoint.position, lerpValue);
            myTransform.position = updatedPosition;

            time += Time.deltaTime;
            RemainingPathFraction = 1 - lerpValue;
            yield return null;
        }

        // Destroy takes effect later, not at once, so the end event below still runs. Deactivation
        // also happens before that event fires.
        if (destroyObjectAtEnd)
        {
            DestroySelf(destroyAfterTime);
        }
        else if (deactivateObjectAtEnd)
        {
            gameObject.SetActive(false);
        }
        
        if (OnObjectEndMovementEvent != null)
        {
            OnObjectEndMovementEvent();
        }
        
        busy = false;

        if (loop)
        {
            ResetPosition();
            CalculatePath();
            MoveObjectAlongPath();
        }
    }
    
    IEnumerator StartAfterDelay(float delay)
    {
        yield return new WaitForSeconds(delay);
        MoveObjectAlongPath();
    }

    IEnumerator ResetAfterDelay(float delay)
    {
        yield return new WaitForSeconds(delay);
        gameObject.SetActive(false);
        myTransform.position = startPoint;
        gameObject.SetActive(true);
    }
    #endregion
    
    void ResetPosition(float delay = 0)
    {
        if (delay > 0.0f)
        {
            StartCoroutine(ResetAfterDelay(delay));
        }
        else
        {
            gameObject.SetActive(false);
            myTransform.position = startPoint;
            gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Nested linear interpolation gives the quadratic Bézier point. With the example path above, t
    /// = 0.5 gives (2, 2.5, 0).
    /// </summary>
    Vector3 CalculateQuadricCurve(Vector3 p0, Vector3 p1, Vector3 p2, float t)
    {
        return Vector3.Lerp(Vector3.Lerp(p0, p1, t), Vector3.Lerp(p1, p2, t), t);
    }
}
