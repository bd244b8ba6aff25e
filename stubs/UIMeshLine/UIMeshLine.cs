// Stand-in for the UI mesh-line asset: a line kept as its list of points (nothing is drawn).
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class LinePoint
{
    public Vector3 point;
    public bool isPrvCurve;

    public LinePoint()
    {
    }

    public LinePoint(Vector3 point)
    {
        this.point = point;
    }
}

public class UIMeshLine : MonoBehaviour
{
    public List<LinePoint> points = new List<LinePoint>();

    public void AddPoint(LinePoint point)
    {
        points.Add(point);
    }

    public int GetPointCount()
    {
        return points.Count;
    }

    public LinePoint GetPointInfo(int index)
    {
        return points[index];
    }
}
