using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Flies rewards on screen: a cash icon from a start point to its top-strip counter
/// (MoveCashTo), or any object along a curve to this object (MoveByPath). Each flight calls its
/// action on arrival; InterruptAnimation lands them all at once.
/// </summary>
public class RewardMovement : MonoBehaviour
{
    public float RewardMovingTime = 0.7f;
    public float CashMovingTime = 0.5f;

    /// <summary>
    /// Icons copied for each cash flight, in CashType order (coins, gems, xp); a missing icon
    /// leaves only the timing.
    /// </summary>
    public List<RectTransform> cashIcons = new List<RectTransform>();

    /// <summary>
    /// How far the middle of a path bends sideways, as a share of its length.
    /// </summary>
    public float curviness = 0.3f;

    class Flight
    {
        public Transform mover;
        public bool destroyAtEnd;
        public Vector3 start, middle;
        public Func<Vector3> end;
        public float time, duration;
        public Action onArrive;
    }

    readonly List<Flight> _flights = new List<Flight>();

    public bool MovingFinished
    {
        get { return _flights.Count == 0; }
    }

    /// <summary>
    /// Flies a cash icon from startLocalPos (local to this object) to the counter of its type.
    /// </summary>
    public void MoveCashTo(CashType type, Action onArrive, Vector3 startLocalPos = default(Vector3))
    {
        Transform target = null;
        if (Game.TopStrip != null && UITopStrip.CashObjects != null && UITopStrip.CashObjects.ContainsKey(type) && UITopStrip.CashObjects[type] != null)
        {
            target = UITopStrip.CashObjects[type].transform;
        }
        int index = (int)type;
        Transform icon = index < cashIcons.Count && cashIcons[index] != null ? Instantiate(cashIcons[index], transform, false) : null;
        Vector3 start = transform.TransformPoint(startLocalPos);
        if (icon != null)
        {
            icon.gameObject.SetActive(true);
            icon.position = start;
        }
        Launch(icon, icon != null, start, () => target != null ? target.position : start, CashMovingTime, onArrive);
    }

    /// <summary>
    /// Moves obj from where it is to this object along a curve, then calls onEnd.
    /// </summary>
    public void MoveByPath(GameObject obj, Action onEnd)
    {
        Transform mover = obj != null ? obj.transform : null;
        if (mover != null)
        {
            obj.SetActive(true);
        }
        Launch(mover, false, mover != null ? mover.position : transform.position, () => transform.position, RewardMovingTime, onEnd);
    }

    /// <summary>
    /// Lands every flight now and calls their actions.
    /// </summary>
    public void InterruptAnimation()
    {
        while (_flights.Count > 0)
        {
            Land(_flights[0]);
        }
    }

    void Launch(Transform mover, bool destroyAtEnd, Vector3 start, Func<Vector3> end, float duration, Action onArrive)
    {
        Vector3 to = end();
        // The path bends to the right of its direction, in the screen plane.
        Vector3 side = new Vector3(to.y - start.y, start.x - to.x, 0f) * curviness;
        var flight = new Flight
        {
            mover = mover, destroyAtEnd = destroyAtEnd, start = start, middle = (start + to) * 0.5f + side,
            end = end, duration = duration, onArrive = onArrive
        };
        _flights.Add(flight);
        if (duration <= 0f)
        {
            Land(flight);
        }
    }

    void Update()
    {
        foreach (var flight in _flights.ToArray())
        {
            flight.time += Time.deltaTime;
            if (flight.time >= flight.duration)
            {
                Land(flight);
                continue;
            }
            if (flight.mover != null)
            {
                float t = flight.time / flight.duration;
                Vector3 a = Vector3.Lerp(flight.start, flight.middle, t);
                Vector3 b = Vector3.Lerp(flight.middle, flight.end(), t);
                flight.mover.position = Vector3.Lerp(a, b, t);
            }
        }
    }

    void Land(Flight flight)
    {
        _flights.Remove(flight);
        if (flight.mover != null)
        {
            flight.mover.position = flight.end();
            if (flight.destroyAtEnd)
            {
                Destroy(flight.mover.gameObject);
            }
        }
        if (flight.onArrive != null)
        {
            flight.onArrive();
        }
    }
}
