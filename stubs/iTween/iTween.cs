// Stand-in for iTween: MoveTo adds a component that moves its GameObject over frames (to a position,
// or along a path through points) and at the end sends "oncomplete" by name to "oncompletetarget";
// PointOnPath gives a point on the curve through a path's points.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class iTween : MonoBehaviour
{
    public enum EaseType
    {
        linear,
        easeInSine,
        easeOutSine,
        easeInQuad,
        easeOutQuad
    }

    Hashtable _args;
    bool _started, _done;
    float _delay, _time, _elapsed;
    float _speed = -1f;
    bool _isLocal, _orientToPath, _moveToPath = true;
    EaseType _ease = EaseType.linear;
    string _onComplete;
    GameObject _onCompleteTarget;
    Vector3 _to;
    Vector3[] _path;
    Vector3[] _points;   // what is run through once started: start and end, or the whole path

    // Keys read: position, path, islocal, time, speed, delay, easetype, oncomplete,
    // oncompletetarget, orienttopath, movetopath.
    public static void MoveTo(GameObject target, Hashtable args)
    {
        if (target == null) return;
        var tween = target.AddComponent<iTween>();
        tween.Read(args ?? new Hashtable());
    }

    // A point along the curve through the path's points, from 0 (the first) to 1 (the last).
    public static Vector3 PointOnPath(Vector3[] path, float percent)
    {
        if (path == null || path.Length == 0) return Vector3.zero;
        if (path.Length == 1) return path[0];
        return CurvePoint(Padded(path), Mathf.Clamp01(percent));
    }

    void Read(Hashtable args)
    {
        var a = new Hashtable(StringComparer.OrdinalIgnoreCase);
        foreach (DictionaryEntry e in args) a[e.Key.ToString()] = e.Value;
        _args = a;

        _isLocal = a.ContainsKey("islocal") && Convert.ToBoolean(a["islocal"]);
        _time = a.ContainsKey("time") ? Convert.ToSingle(a["time"]) : 1f;
        if (a.ContainsKey("speed")) _speed = Convert.ToSingle(a["speed"]);
        _delay = a.ContainsKey("delay") ? Convert.ToSingle(a["delay"]) : 0f;
        if (a.ContainsKey("easetype"))
        {
            object ease = a["easetype"];
            _ease = ease is EaseType ? (EaseType)ease : (EaseType)Enum.Parse(typeof(EaseType), ease.ToString(), true);
        }
        _onComplete = a["oncomplete"] as string;
        _onCompleteTarget = a["oncompletetarget"] as GameObject;
        _orientToPath = a.ContainsKey("orienttopath") && Convert.ToBoolean(a["orienttopath"]);
        if (a.ContainsKey("movetopath")) _moveToPath = Convert.ToBoolean(a["movetopath"]);

        if (a.ContainsKey("path"))
        {
            object path = a["path"];
            if (path is Transform[] transforms)
            {
                _path = new Vector3[transforms.Length];
                for (int i = 0; i < transforms.Length; i++) _path[i] = _isLocal ? transforms[i].localPosition : transforms[i].position;
            }
            else
            {
                _path = (Vector3[])path;
            }
        }
        else if (a.ContainsKey("position"))
        {
            object position = a["position"];
            if (position is Transform t) _to = _isLocal ? t.localPosition : t.position;
            else _to = (Vector3)position;
        }
        else
        {
            _to = Current;
        }
    }

    Vector3 Current
    {
        get { return _isLocal ? transform.localPosition : transform.position; }
        set { if (_isLocal) transform.localPosition = value; else transform.position = value; }
    }

    void Update()
    {
        if (_done || _args == null) return;
        if (!_started)
        {
            if (_delay > 0f)
            {
                _delay -= Time.deltaTime;
                if (_delay > 0f) return;
            }
            Begin();
        }
        else
        {
            _elapsed += Time.deltaTime;
        }
        float pct = _time <= 0f ? 1f : Mathf.Clamp01(_elapsed / _time);
        Place(pct);
        if (pct >= 1f) Finish();
    }

    // A newer move of the same object takes over: moves already running on it stop where they are.
    void Begin()
    {
        _started = true;
        foreach (var other in GetComponents<iTween>())
        {
            if (other != this && other._started && !other._done)
            {
                other._done = true;
                Destroy(other);
            }
        }

        if (_path != null && _path.Length > 0)
        {
            var points = new List<Vector3>();
            if (_moveToPath) points.Add(Current);
            points.AddRange(_path);
            _points = points.Count == 1 ? new[] { points[0], points[0] } : points.ToArray();
        }
        else
        {
            _points = new[] { Current, _to };
        }

        if (_speed > 0f) _time = Length() / _speed;
    }

    float Length()
    {
        if (_points.Length == 2 && _path == null) return Vector3.Distance(_points[0], _points[1]);
        float length = 0f;
        int steps = (_points.Length - 1) * 16;
        Vector3 last = PointOnPath(_points, 0f);
        for (int i = 1; i <= steps; i++)
        {
            Vector3 next = PointOnPath(_points, (float)i / steps);
            length += Vector3.Distance(last, next);
            last = next;
        }
        return length;
    }

    void Place(float pct)
    {
        float eased = Ease(_ease, pct);
        if (_path == null)
        {
            Current = Vector3.Lerp(_points[0], _points[1], eased);
            return;
        }
        Current = PointOnPath(_points, eased);
        if (_orientToPath && eased < 1f)
        {
            Vector3 ahead = PointOnPath(_points, Mathf.Min(1f, eased + 0.05f));
            if (_isLocal && transform.parent != null) ahead = transform.parent.TransformPoint(ahead);
            transform.LookAt(ahead);
        }
    }

    // The move is over: the component goes and the completion is sent by name.
    void Finish()
    {
        _done = true;
        Destroy(this);
        if (string.IsNullOrEmpty(_onComplete)) return;
        GameObject target = _onCompleteTarget != null ? _onCompleteTarget : gameObject;
        if (target != null) target.SendMessage(_onComplete, SendMessageOptions.DontRequireReceiver);
    }

    static float Ease(EaseType ease, float t)
    {
        switch (ease)
        {
            case EaseType.easeInSine: return 1f - Mathf.Cos(t * Mathf.PI * 0.5f);
            case EaseType.easeOutSine: return Mathf.Sin(t * Mathf.PI * 0.5f);
            case EaseType.easeInQuad: return t * t;
            case EaseType.easeOutQuad: return t * (2f - t);
            default: return t;
        }
    }

    // The path with one extra control point before the first and after the last, each mirrored
    // from its neighbour, so that the curve passes through every point of the path.
    static Vector3[] Padded(Vector3[] path)
    {
        var pts = new Vector3[path.Length + 2];
        Array.Copy(path, 0, pts, 1, path.Length);
        pts[0] = path[0] + (path[0] - path[1]);
        pts[pts.Length - 1] = path[path.Length - 1] + (path[path.Length - 1] - path[path.Length - 2]);
        return pts;
    }

    // Catmull-Rom curve through pts[1..n-2], each section taking an equal share of t.
    static Vector3 CurvePoint(Vector3[] pts, float t)
    {
        int sections = pts.Length - 3;
        int current = Mathf.Min(Mathf.FloorToInt(t * sections), sections - 1);
        float u = t * sections - current;
        Vector3 a = pts[current], b = pts[current + 1], c = pts[current + 2], d = pts[current + 3];
        return 0.5f * ((-a + 3f * b - 3f * c + d) * (u * u * u)
            + (2f * a - 5f * b + 4f * c - d) * (u * u)
            + (-a + c) * u
            + 2f * b);
    }
}
