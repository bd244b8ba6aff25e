// Stand-in for the Unity engine's player loop: the live objects, the script life cycle (Awake, OnEnable, Start,
// Update, LateUpdate, OnDisable, OnDestroy), coroutines, Invoke, delayed Destroy, and scene loading by name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        static readonly List<GameObject> _objects = new List<GameObject>();
        static readonly List<MonoBehaviour> _startQueue = new List<MonoBehaviour>();
        static readonly List<Object> _destroyQueue = new List<Object>();
        static readonly List<(float at, Action action)> _delayed = new List<(float, Action)>();
        static readonly List<InvokeEntry> _invokes = new List<InvokeEntry>();
        static readonly List<Coroutine> _endOfFrame = new List<Coroutine>();
        static readonly List<GameObject> _pendingActivation = new List<GameObject>();
        static readonly Dictionary<(Type, string), MethodInfo> _methods = new Dictionary<(Type, string), MethodInfo>();
        static readonly Dictionary<string, Action> _scenes = new Dictionary<string, Action>();
        static int _defer;
        static string _sceneToLoad;
        internal static string CurrentSceneName = "";
        internal static bool PrefabScope;
        /// <summary>Every exception that a script threw inside the loop; the loop logs it and goes on, as Unity does.</summary>
        public static readonly List<Exception> Exceptions = new List<Exception>();
        public static int FrameCount { get; private set; }
        public const float FrameTime = 1f / 30f;

        class InvokeEntry { public MonoBehaviour target; public string method; public float at; public float repeat; }

        internal static void Register(GameObject go) { _objects.Add(go); }
        internal static IEnumerable<GameObject> LiveObjects() { return _objects.Where(g => !g._destroyed && !g._isPrefab).ToList(); }
        public static IEnumerable<GameObject> Roots() { return LiveObjects().Where(g => g.transform.parent == null); }

        // ---- scenes -------------------------------------------------------------------------------

        /// <summary>The host registers the code that builds a scene's objects under the scene's name.</summary>
        public static void RegisterScene(string name, Action build) { _scenes[name] = build; }
        internal static void RequestScene(string name) { _sceneToLoad = name; }

        /// <summary>Objects made inside this scope are prefabs: assets that scripts Instantiate, outside the scene's life.</summary>
        public static IDisposable Prefabs() { PrefabScope = true; return new Scope(() => PrefabScope = false); }

        public static void LoadSceneNow(string name)
        {
            if (!_scenes.TryGetValue(name, out var build)) { Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings"); return; }
            foreach (var go in LiveObjects().Where(g => g.transform.parent == null && !g._keep).ToList()) DestroyNow(go);
            // Prefab objects that are not kept are dropped on every scene load in this stub; in
            // Unity, prefab assets outlive scene changes.
            foreach (var go in _objects.Where(g => g._isPrefab && !g._keep).ToList()) { go._destroyed = true; _objects.Remove(go); }
            CurrentSceneName = name;
            SceneManagement.SceneManager.SetActive(name);
            using (DeferActivation())
            {
                try { build(); } catch (Exception e) { Report(e); }
            }
            SceneManagement.SceneManager.RaiseLoaded(name);
            foreach (var go in LiveObjects().Where(g => g.activeInHierarchy && !g._isPrefab).ToList())
                go.SendMessage("OnLevelWasLoaded", _scenes.Keys.ToList().IndexOf(name), SendMessageOptions.DontRequireReceiver);
        }

        // ---- life cycle -----------------------------------------------------------------------------

        class Scope : IDisposable { readonly Action _end; public Scope(Action end) { _end = end; } public void Dispose() { _end(); } }

        internal static IDisposable DeferActivation()
        {
            _defer++;
            return new Scope(() =>
            {
                if (--_defer > 0) return;
                var pending = _pendingActivation.ToList();
                _pendingActivation.Clear();
                foreach (var go in pending) if (go.activeInHierarchy) foreach (var c in go._components.ToArray()) Activate(c as MonoBehaviour);
            });
        }

        internal static void ComponentAdded(Component c)
        {
            if (_defer > 0 || c.gameObject._isPrefab) { if (!_pendingActivation.Contains(c.gameObject)) _pendingActivation.Add(c.gameObject); return; }
            if (c.gameObject.activeInHierarchy) Activate(c as MonoBehaviour);
        }

        internal static void ComponentsCreated(GameObject go) { if (!_pendingActivation.Contains(go)) _pendingActivation.Add(go); }

        static void Activate(MonoBehaviour mb)
        {
            if (mb == null || mb._destroyed) return;
            if (!mb._awoken)
            {
                mb._awoken = true;
                Call(mb, "Awake");
                if (mb._destroyed || !mb.gameObject.activeInHierarchy) return;
            }
            if (mb.enabled) Enable(mb);
        }

        static void Enable(MonoBehaviour mb)
        {
            Call(mb, "OnEnable");
            if (!mb._started && !mb._startQueued) { mb._startQueued = true; _startQueue.Add(mb); }
        }

        internal static void SetEnabled(MonoBehaviour mb, bool value)
        {
            if (value) Enable(mb); else Call(mb, "OnDisable");
        }

        internal static void ActiveChanged(GameObject go, bool active)
        {
            if (_defer > 0 && active) { foreach (var g in GameObject.Descendants(go, false)) if (!_pendingActivation.Contains(g)) _pendingActivation.Add(g); return; }
            foreach (var g in Reached(go).ToList())
            {
                foreach (var c in g._components.ToArray())
                {
                    if (!(c is MonoBehaviour mb) || mb._destroyed) continue;
                    if (active) Activate(mb);
                    else if (mb._awoken)
                    {
                        if (mb.enabled) Call(mb, "OnDisable");
                        mb.StopAllCoroutines();
                    }
                }
            }
        }

        /// <summary>The object and the descendants whose own flags are on: those whose state follows it.</summary>
        static IEnumerable<GameObject> Reached(GameObject go)
        {
            yield return go;
            foreach (var child in go.transform._children.ToArray())
                if (child.gameObject._activeSelf) foreach (var g in Reached(child.gameObject)) yield return g;
        }

        internal static void QueueDestroy(Object obj) { if (!_destroyQueue.Contains(obj)) _destroyQueue.Add(obj); }
        internal static void Delay(float seconds, Action action) { _delayed.Add((Time.time + seconds, action)); }

        internal static void DestroyNow(Object obj)
        {
            if (obj._destroyed) return;
            if (obj is GameObject go)
            {
                var all = GameObject.Descendants(go, true).ToList();
                // As the engine does: the whole hierarchy is disabled first, then destroyed, so each OnDisable still
                // finds the objects and parts around it.
                foreach (var g in all.Where(g => g.activeInHierarchy).ToList())
                    foreach (var mb in g._components.OfType<MonoBehaviour>().ToArray())
                        if (mb._awoken && !mb._destroyed && mb.enabled) { mb._disabledForDestroy = true; Call(mb, "OnDisable"); }
                foreach (var g in all) foreach (var c in g._components.OrderBy(c => c is MonoBehaviour ? 0 : 1).ToArray()) DestroyComponent(c, g.activeInHierarchy);
                foreach (var g in all) { g._destroyed = true; _objects.Remove(g); _pendingActivation.Remove(g); }
                go.transform._parent?._children.Remove(go.transform);
                go.transform._parent = null;
            }
            else if (obj is Component c)
            {
                // Destroying a Transform destroys its whole object in this stub; Unity refuses
                // this and logs an error that asks for the GameObject to be destroyed instead.
                if (c is Transform) { DestroyNow(c.gameObject); return; }
                DestroyComponent(c, c.gameObject.activeInHierarchy);
                c.gameObject._components.Remove(c);
            }
            else obj._destroyed = true;
        }

        static void DestroyComponent(Component c, bool active)
        {
            if (c is MonoBehaviour mb && mb._awoken && !mb._destroyed)
            {
                if (active && mb.enabled && !mb._disabledForDestroy) Call(mb, "OnDisable");
                mb.StopAllCoroutines();
                Call(mb, "OnDestroy");
                CancelInvoke(mb, null);
            }
            c._destroyed = true;
        }

        // ---- calls by name ----------------------------------------------------------------------------

        internal static MethodInfo Method(Type type, string name)
        {
            if (_methods.TryGetValue((type, name), out var m)) return m;
            for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null) break;
            }
            return _methods[(type, name)] = m;
        }

        internal static void Call(MonoBehaviour mb, string name)
        {
            var m = Method(mb.GetType(), name);
            if (m == null) return;
            try
            {
                var result = m.Invoke(mb, null);
                // Any by-name call whose method returns an IEnumerator is started as a coroutine
                // here, Awake included; in Unity, Awake cannot act as a coroutine.
                if (result is IEnumerator routine && mb.gameObject.activeInHierarchy) mb.StartCoroutine(routine);
            }
            catch (TargetInvocationException e) { Report(e.InnerException); }
        }

        public static void Report(Exception e)
        {
            if (e is TargetInvocationException t && t.InnerException != null) e = t.InnerException;
            Exceptions.Add(e);
            Debug.LogException(e);
        }

        internal static void AddInvoke(MonoBehaviour mb, string method, float delay, float repeat)
        {
            _invokes.Add(new InvokeEntry { target = mb, method = method, at = Time.time + delay, repeat = repeat });
        }
        internal static void CancelInvoke(MonoBehaviour mb, string method) { _invokes.RemoveAll(i => i.target == (object)mb && (method == null || i.method == method)); }

        // ---- coroutines -------------------------------------------------------------------------------

        internal static void Advance(Coroutine co, bool first)
        {
            try
            {
                while (!co._done)
                {
                    var top = co._stack.Peek();
                    if (!top.MoveNext())
                    {
                        co._stack.Pop();
                        if (co._stack.Count == 0) { co._done = true; co._owner._coroutines.Remove(co); return; }
                        continue;
                    }
                    var current = top.Current;
                    if (current is IEnumerator nested && !(current is CustomYieldInstruction)) { co._stack.Push(nested); continue; }
                    if (current is WaitForSeconds w) w._until = Time.time + w._seconds;
                    if (current is WaitForSecondsRealtime wr) wr._until = Time.realtimeSinceStartup + wr._seconds;
                    co._waiting = current;
                    if (current is WaitForEndOfFrame) _endOfFrame.Add(co);
                    return;
                }
            }
            catch (Exception e)
            {
                co._done = true;
                co._owner._coroutines.Remove(co);
                Report(e);
            }
        }

        static bool Ready(object waiting)
        {
            switch (waiting)
            {
                case null: return true;
                case WaitForSeconds w: return Time.time >= w._until;
                case WaitForSecondsRealtime wr: return Time.realtimeSinceStartup >= wr._until;
                case CustomYieldInstruction c: return !c.keepWaiting;
                case Coroutine inner: return inner._done;
                case AsyncOperation op: return op.isDone;
                case WaitForEndOfFrame _: return false;
                default: return true;
            }
        }

        // ---- the frame ----------------------------------------------------------------------------------

        public static void Step() { Step(FrameTime); }

        public static void Step(float dt)
        {
            FrameCount++;
            Time.Advance(dt);
            Input.BeginFrame();
            while (_startQueue.Count > 0)
            {
                var batch = _startQueue.ToList();
                _startQueue.Clear();
                foreach (var mb in batch)
                {
                    mb._startQueued = false;
                    if (mb._destroyed || mb._started || !mb.isActiveAndEnabled) continue;
                    mb._started = true;
                    Call(mb, "Start");
                }
            }
            foreach (var inv in _invokes.Where(i => Time.time >= i.at).ToList())
            {
                if (!_invokes.Contains(inv)) continue;
                if (inv.repeat > 0f) inv.at += inv.repeat; else _invokes.Remove(inv);
                if (!inv.target) { _invokes.Remove(inv); continue; }
                if (!inv.target.gameObject.activeInHierarchy && inv.repeat > 0f) continue;
                var m = Messaging.Find(inv.target.GetType(), inv.method, null);
                if (m == null) { Debug.LogError("Trying to Invoke method: " + inv.target.GetType().Name + "." + inv.method + " couldn't be called."); continue; }
                try { m.Invoke(inv.target, null); } catch (TargetInvocationException e) { Report(e.InnerException); }
            }
            var behaviours = Behaviours();
            // FixedUpdate runs once for each stepped frame here; Unity runs it zero or more times
            // a frame at its own fixed timestep, apart from the frame rate.
            foreach (var mb in behaviours) if (mb._started && mb.isActiveAndEnabled && !mb._destroyed) Call(mb, "FixedUpdate");
            Physics.Simulate(dt);
            foreach (var mb in behaviours) if (mb._started && mb.isActiveAndEnabled && !mb._destroyed) Call(mb, "Update");
            foreach (var mb in behaviours)
                foreach (var co in mb._coroutines.ToList())
                    if (!co._done && !(co._waiting is WaitForEndOfFrame) && Ready(co._waiting)) Advance(co, false);
            foreach (var mb in behaviours) if (mb._started && mb.isActiveAndEnabled && !mb._destroyed) Call(mb, "LateUpdate");
            foreach (var d in _delayed.Where(d => Time.time >= d.at).ToList()) { _delayed.Remove(d); d.action(); }
            var eof = _endOfFrame.ToList();
            _endOfFrame.Clear();
            // End-of-frame coroutines resume here before the GUI pass and the queued destroys; in
            // Unity, WaitForEndOfFrame resumes only after every camera and the GUI have rendered.
            foreach (var co in eof) if (!co._done) { co._waiting = null; Advance(co, false); }
            GUI.RunPass(null);
            foreach (var obj in _destroyQueue.ToList()) DestroyNow(obj);
            _destroyQueue.Clear();
            if (_sceneToLoad != null)
            {
                var name = _sceneToLoad;
                _sceneToLoad = null;
                LoadSceneNow(name);
            }
        }

        static List<MonoBehaviour> Behaviours()
        {
            var list = new List<MonoBehaviour>();
            foreach (var go in _objects.ToList())
                if (!go._destroyed && !go._isPrefab && go.activeInHierarchy)
                    foreach (var c in go._components) if (c is MonoBehaviour mb) list.Add(mb);
            return list;
        }

        /// <summary>Steps frames for the given simulated seconds.</summary>
        public static void Run(float seconds)
        {
            int frames = Math.Max(1, (int)Math.Ceiling(seconds / FrameTime));
            for (int i = 0; i < frames; i++) Step();
        }

        /// <summary>Forgets every object, scene and pending call: a fresh engine, as a new process has.</summary>
        public static void Reset()
        {
            foreach (var go in _objects.ToList()) { go._destroyed = true; foreach (var c in go._components) c._destroyed = true; }
            _objects.Clear(); _startQueue.Clear(); _destroyQueue.Clear(); _delayed.Clear(); _invokes.Clear();
            _endOfFrame.Clear(); _pendingActivation.Clear(); _scenes.Clear(); Exceptions.Clear();
            _defer = 0; _sceneToLoad = null; CurrentSceneName = ""; PrefabScope = false;
            Time.Reset();
            Input.Reset();
            GUI.Reset();
        }

        internal static GameObject FindByPath(string path) { return TextScreen.Find(path); }
    }
}
