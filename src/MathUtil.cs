using System;
using UnityEngine;

/// <summary>
/// Small maths helpers shared by the match, the minigames and the UI: range mapping, rotation,
/// distances on the ice plane (XZ), an "unset" vector, UI position conversion and Unix seconds.
/// </summary>
public static class MathUtil
{
    /// <summary>
    /// Marks a position as unset; test with IsValidVector3.
    /// </summary>
    public static readonly Vector3 INVALID_VECTOR3 = new Vector3(float.NaN, float.NaN, float.NaN);

    public static bool IsValidVector3(Vector3 v)
    {
        return !float.IsNaN(v.x) && !float.IsNaN(v.y) && !float.IsNaN(v.z);
    }

    /// <summary>
    /// Maps value from the range inA..inB onto outA..outB, clamped to the ends. Either range may
    /// run backwards, e.g. LerpBetween(5, 2, 0, 13, 13) gives 2.
    /// </summary>
    public static float LerpBetween(float outA, float outB, float inA, float inB, float value)
    {
        if (inA == inB)
        {
            return value < inA ? outA : outB;
        }
        float t = Mathf.Clamp01((value - inA) / (inB - inA));
        return outA + (outB - outA) * t;
    }

    /// <summary>
    /// Turns v by degrees around axis.
    /// </summary>
    public static Vector3 RotatedVector(Vector3 v, float degrees, Vector3 axis)
    {
        if (axis.sqrMagnitude == 0f)
        {
            return v;
        }
        return Quaternion.AngleAxis(degrees, axis) * v;
    }

    public static float MagnitudeSq_XZ(Vector3 v)
    {
        return v.x * v.x + v.z * v.z;
    }

    public static float DistanceSq_XZ(Vector3 a, Vector3 b)
    {
        return MagnitudeSq_XZ(a - b);
    }

    public static float Distance_XZ(Vector3 a, Vector3 b)
    {
        return (float)Math.Sqrt(DistanceSq_XZ(a, b));
    }

    /// <summary>
    /// Where a world point seen by cam appears inside target, when cam's picture is shown over the
    /// rect of view (e.g. the rink render texture). Returns target's local position.
    /// </summary>
    public static Vector2 WorldPosToRectPos(Vector3 worldPos, Camera cam, RectTransform view, RectTransform target)
    {
        Vector3 viewport = cam.WorldToViewportPoint(worldPos);
        Rect rect = view.rect;
        Vector3 inView = new Vector3(rect.xMin + viewport.x * rect.width, rect.yMin + viewport.y * rect.height, 0f);
        return target.InverseTransformPoint(view.TransformPoint(inView));
    }

    /// <summary>
    /// The position of from, as a local position inside to.
    /// </summary>
    public static Vector3 SwitchToRectTransform(RectTransform from, RectTransform to)
    {
        return to.InverseTransformPoint(from.position);
    }

    public static DateTimeOffset UnixTimestampToDateTime(long seconds)
    {
        return DateTimeOffset.FromUnixTimeSeconds(seconds);
    }

    public static long DateTimeToUnixTimestamp(DateTimeOffset dateTime)
    {
        return dateTime.ToUnixTimeSeconds();
    }
}
