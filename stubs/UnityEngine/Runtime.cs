// Stand-in for the Unity engine's services: Time, Application, Debug, Screen, Input, yield instructions,
// WWW and UnityWebRequest on local paths, scenes by name, and Resources that give blank placeholder assets.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        static float _time, _unscaled;
        public static float timeScale = 1f;
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time { get { return _time; } }
        public static float realtimeSinceStartup { get { return _unscaled; } }
        public static float fixedDeltaTime = 0.02f;
        internal static void Advance(float dt)
        {
            unscaledDeltaTime = dt;
            deltaTime = dt * timeScale;
            _time += deltaTime;
            _unscaled += dt;
        }
        internal static void Reset() { _time = _unscaled = 0f; timeScale = 1f; deltaTime = unscaledDeltaTime = 0f; }
    }

    public enum RuntimePlatform { OSXEditor, OSXPlayer, WindowsPlayer, WindowsEditor, IPhonePlayer, Android, LinuxPlayer, LinuxEditor }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        static string Folder(string variable, string fallback)
        {
            var path = Environment.GetEnvironmentVariable(variable);
            return Path.GetFullPath(string.IsNullOrEmpty(path) ? fallback : path);
        }
        public static string persistentDataPath { get { var p = Folder("UNITY_PERSISTENT_DATA_PATH", "persistent"); Directory.CreateDirectory(p); return p; } }
        public static string streamingAssetsPath { get { return Folder("UNITY_STREAMING_ASSETS_PATH", ShippedAssets()); } }
        /// <summary>The project's Assets/StreamingAssets: found up from the working folder, else up from the program.</summary>
        static string ShippedAssets()
        {
            foreach (var start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
                for (var d = new DirectoryInfo(start); d != null; d = d.Parent)
                {
                    var candidate = Path.Combine(d.FullName, "Assets", "StreamingAssets");
                    if (Directory.Exists(candidate)) return candidate;
                }
            return Path.Combine("Assets", "StreamingAssets");
        }
        public static string dataPath { get { return Path.GetDirectoryName(streamingAssetsPath); } }
        public static string version = "1.0.0";
        public static string identifier = "com.game.hockey";
        /// <summary>
        /// This is fixed at false here, whereas Unity reports true when running inside the Editor.
        /// </summary>
        public static bool isEditor { get { return false; } }
        public static RuntimePlatform platform = RuntimePlatform.LinuxPlayer;
        public static NetworkReachability internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static int targetFrameRate = -1;
        /// <summary>
        /// This only logs the address; Unity opens it in the system browser.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("OpenURL " + url); }
        /// <summary>
        /// This logs and raises TextScreen.QuitRequested instead of shutting the player down as
        /// Unity does.
        /// </summary>
        public static void Quit() { Debug.Log("Application.Quit"); TextScreen.QuitRequested = true; }
        public static void LoadLevel(string name) { SceneManagement.SceneManager.LoadScene(name); }
    }

    public static class Debug
    {
        /// <summary>Where log lines go; the host points it at standard error so standard output shows the screen alone.</summary>
        public static TextWriter Output = Console.Error;
        public static bool Quiet;
        public static bool isDebugBuild { get { return true; } }
        static void Write(string kind, object message) { if (!Quiet) Output.WriteLine(kind + message); }
        public static void Log(object message) { Write("", message); }
        public static void LogWarning(object message) { Write("warning: ", message); }
        public static void LogError(object message) { Write("error: ", message); }
        public static void LogFormat(string format, params object[] args) { Write("", string.Format(format, args)); }
        public static void LogWarningFormat(string format, params object[] args) { Write("warning: ", string.Format(format, args)); }
        public static void LogException(Exception e) { Write("exception: ", e); }
        /// <summary>
        /// This draws nothing, unlike Unity, which draws the line in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
    }

    public static class Screen
    {
        /// <summary>
        /// These are fixed, writable sizes rather than Unity's read-only report of the real screen
        /// or window.
        /// </summary>
        public static int width = 1080;
        public static int height = 1920;
    }

    public enum KeyCode { None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, LeftShift = 304, RightShift = 303, X = 120, Z = 122, A = 97, D = 100, M = 109, R = 114, S = 115, Alpha0 = 48, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Mouse0 = 323 }
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    /// <summary>Input as the typed commands give it: keys and the mouse are held for one frame.</summary>
    public static class Input
    {
        static readonly HashSet<KeyCode> _down = new HashSet<KeyCode>(), _held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> _nextDown = new HashSet<KeyCode>();
        static bool[] _mouseDown = new bool[3], _mouseUp = new bool[3], _mouse = new bool[3];
        static readonly List<(int button, bool down, Vector3 pos)> _mouseQueue = new List<(int, bool, Vector3)>();
        public static Vector3 mousePosition { get; private set; }
        /// <summary>
        /// This is always empty with a count of zero, so no touch input arrives here, while Unity
        /// reports the device's touches.
        /// </summary>
        public static Touch[] touches { get { return new Touch[0]; } }
        public static int touchCount { get { return 0; } }
        public static bool GetKeyDown(KeyCode key) { return _down.Contains(key); }
        public static bool GetKey(KeyCode key) { return _held.Contains(key); }
        public static bool GetMouseButtonDown(int button) { return _mouseDown[button]; }
        public static bool GetMouseButtonUp(int button) { return _mouseUp[button]; }
        public static bool GetMouseButton(int button) { return _mouse[button]; }

        /// <summary>A key pressed for the next frame.</summary>
        public static void PressKey(KeyCode key) { _nextDown.Add(key); }
        /// <summary>A mouse press or release at a screen position, each in a frame of its own.</summary>
        public static void QueueMouse(int button, bool down, Vector3 pos) { _mouseQueue.Add((button, down, pos)); }
        public static void MoveMouse(Vector3 pos) { mousePosition = pos; }

        internal static void BeginFrame()
        {
            _down.Clear(); _held.Clear();
            foreach (var k in _nextDown) { _down.Add(k); _held.Add(k); }
            _nextDown.Clear();
            _mouseDown = new bool[3]; _mouseUp = new bool[3];
            if (_mouseQueue.Count > 0)
            {
                var e = _mouseQueue[0];
                _mouseQueue.RemoveAt(0);
                mousePosition = e.pos;
                if (e.down) { _mouseDown[e.button] = true; _mouse[e.button] = true; }
                else { _mouseUp[e.button] = true; _mouse[e.button] = false; }
            }
        }
        internal static void Reset() { _nextDown.Clear(); _mouseQueue.Clear(); _mouse = new bool[3]; BeginFrame(); }
    }

    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float _seconds; internal float _until;
        public WaitForSeconds(float seconds) { _seconds = seconds; }
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        internal readonly float _seconds; internal float _until;
        public WaitForSecondsRealtime(float time) { _seconds = time; _until = Time.realtimeSinceStartup + time; }
        public override bool keepWaiting { get { return Time.realtimeSinceStartup < _until; } }
    }
    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> _predicate;
        public WaitUntil(Func<bool> predicate) { _predicate = predicate; }
        public override bool keepWaiting { get { return !_predicate(); } }
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        /// <summary>
        /// Progress is only ever 0 or 1, and each operation here is finished before it is returned,
        /// while Unity reports progress in between.
        /// </summary>
        public float progress { get { return isDone ? 1f : 0f; } }
        public event Action<AsyncOperation> completed;
        internal void Finish() { isDone = true; completed?.Invoke(this); }
    }

    /// <summary>Reads a local path (a file path or a file:// URL) at once, as every read here is local.</summary>
    public class WWW : CustomYieldInstruction, IDisposable
    {
        public string url { get; }
        public byte[] bytes { get; }
        public string error { get; }
        public bool isDone { get { return true; } }
        public string text { get { return bytes == null ? "" : System.Text.Encoding.UTF8.GetString(bytes); } }
        public override bool keepWaiting { get { return false; } }
        public WWW(string url)
        {
            this.url = url;
            try { bytes = File.ReadAllBytes(LocalPath(url)); }
            catch (Exception e) { error = e.Message; bytes = new byte[0]; }
        }
        internal static string LocalPath(string url)
        {
            if (url.StartsWith("file://")) return new Uri(url).LocalPath;
            // Any other scheme, such as http, fails with this exception and reaches the caller as
            // the error text, where Unity would fetch it over the network.
            if (url.Contains("://")) throw new IOException("no network: " + url);
            return url;
        }
        public void LoadImageIntoTexture(Texture2D texture) { texture.LoadImage(bytes); }
        public static string EscapeURL(string s) { return Uri.EscapeDataString(s); }
        public void Dispose() { }
    }

    public class TextAsset : Object
    {
        public string text { get; set; } = "";
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> _loaded = new Dictionary<string, Object>();
        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static Object Load(string path, Type type)
        {
            var key = type.Name + ":" + path;
            if (!_loaded.TryGetValue(key, out var asset) || !asset)
            {
                // This never gives null: a path with no asset still gets a placeholder, unlike
                // Unity, which returns null.
                asset = type == typeof(Object) || type.IsAbstract ? new Texture2D(1, 1) : (Object)Activator.CreateInstance(type, true);
                asset.name = Path.GetFileName(path);
                _loaded[key] = asset;
            }
            return asset;
        }
        // A folder holds the blank placeholders that Load has handed out under it so far.
        public static T[] LoadAll<T>(string path) where T : Object
        {
            var prefix = typeof(T).Name + ":" + path.TrimEnd('/') + "/";
            return _loaded.Where(kv => kv.Key.StartsWith(prefix, StringComparison.Ordinal) && kv.Value).Select(kv => (T)kv.Value).ToArray();
        }
        /// <summary>
        /// This frees nothing and is done at once, unlike Unity, which unloads assets nothing
        /// refers to.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { var op = new AsyncOperation(); op.Finish(); return op; }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        static Scene _active;
        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        internal static void SetActive(string name) { _active = new Scene { name = name }; }
        internal static void RaiseLoaded(string name) { sceneLoaded?.Invoke(new Scene { name = name }, LoadSceneMode.Single); }
        public static void LoadScene(string sceneName) { Engine.RequestScene(sceneName); }
        public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            // The mode is not passed on, unlike Unity, where Additive keeps the open scenes
            // loaded.
            Engine.RequestScene(sceneName);
            op.Finish();
            return op;
        }
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        internal byte[] _data = new byte[0];
        public string text { get { return System.Text.Encoding.UTF8.GetString(_data); } }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation { }

    /// <summary>Reads a local path or file:// URL when sent, and is done at once.</summary>
    public class UnityWebRequest : IDisposable
    {
        public string url { get; }
        public DownloadHandler downloadHandler { get; } = new DownloadHandler();
        public string error { get; private set; }
        UnityWebRequest(string url) { this.url = url; }
        public static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri); }
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            try { downloadHandler._data = File.ReadAllBytes(WWW.LocalPath(url)); }
            catch (Exception e) { error = e.Message; }
            var op = new UnityWebRequestAsyncOperation();
            op.Finish();
            return op;
        }
        public void Dispose() { }
    }
}
