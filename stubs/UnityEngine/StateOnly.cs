// Stand-in for the Unity engine's assets and its animation, particle, audio, rendering and physics components.
// They keep state only: nothing is drawn or heard. An animation clip's events are the ones the scene registered. Physics is a
// plain step: moving bodies fall and travel by their velocity and are told of the colliders they enter; a camera casts
// perspective rays.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Texture : Object
    {
        public virtual int width { get; set; } = 1;
        public virtual int height { get; set; } = 1;
    }
    public enum TextureFormat { RGBA32 = 4, ARGB32 = 5, RGB24 = 3, DXT1 = 10 }

    public class Texture2D : Texture
    {
        Color[] _pixels;
        public Texture2D(int width, int height) { this.width = width; this.height = height; _pixels = new Color[width * height]; }
        /// <summary>
        /// The format and mipChain arguments are ignored here, while Unity creates the texture in
        /// that format, with mipmaps when mipChain is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height) { }
        public Color32[] GetPixels32() { return _pixels.Select(c => (Color32)c).ToArray(); }
        public void SetPixels32(Color32[] colors) { _pixels = colors.Select(c => (Color)c).ToArray(); }
        /// <summary>Nothing is rendered, so the pixels read from the active render texture are blank.</summary>
        public void ReadPixels(Rect source, int destX, int destY) { }
        public void Apply() { }
        /// <summary>The pixels as a plain byte dump (width, height, then RGBA bytes): the stand-in has no image codec.</summary>
        public byte[] EncodeToPNG()
        {
            var bytes = new List<byte>();
            bytes.AddRange(BitConverter.GetBytes(width)); bytes.AddRange(BitConverter.GetBytes(height));
            foreach (var c in _pixels) { Color32 c32 = c; bytes.Add(c32.r); bytes.Add(c32.g); bytes.Add(c32.b); bytes.Add(c32.a); }
            return bytes.ToArray();
        }
        /// <summary>
        /// This reads back only the byte dump that EncodeToPNG writes, while Unity decodes PNG or
        /// JPG data. A dump of the wrong size gives a blank 8 by 8 texture and still returns true:
        /// a 2 by 1 image needs 8 + 2*1*4 = 16 bytes, so 20 bytes fall into that case.
        /// </summary>
        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length < 8) return false;
            int w = BitConverter.ToInt32(data, 0), h = BitConverter.ToInt32(data, 4);
            if (w <= 0 || h <= 0 || data.Length != 8 + w * h * 4) { width = height = 8; _pixels = new Color[64]; return true; }
            width = w; height = h; _pixels = new Color[w * h];
            for (int i = 0; i < _pixels.Length; i++) _pixels[i] = new Color32(data[8 + i * 4], data[9 + i * 4], data[10 + i * 4], data[11 + i * 4]);
            return true;
        }
    }

    public enum RenderTextureFormat { ARGB32 = 0, Default = 7 }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth) { }
        public static RenderTexture active { get; set; }
        public int antiAliasing { get; set; } = 1;
        public void Release() { }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; internal set; } = new Texture2D(1, 1);
        public Rect rect { get { return new Rect(0, 0, texture.width, texture.height); } }
    }

    public class Shader : Object
    {
        /// <summary>
        /// Global shader values are dropped here, while Unity keeps them for every shader to read.
        /// </summary>
        public static void SetGlobalFloat(string name, float value) { }
        public static void SetGlobalVector(string name, Vector4 value) { }
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        public Shader shader { get; set; }
        internal Material() { }
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source) { shader = source?.shader; if (source != null) foreach (var kv in source._values) _values[kv.Key] = kv.Value; }
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public void SetColor(string name, Color value) { _values[name] = value; }
        public void SetFloat(string name, float value) { _values[name] = value; }
        public void SetInt(string name, int value) { _values[name] = (float)value; }
        public void SetTexture(string name, Texture value) { _values[name] = value; }
        public void SetVector(string name, Vector4 value) { _values[name] = value; }
        public Color GetColor(string name) { return _values.TryGetValue(name, out var v) && v is Color c ? c : Color.white; }
        /// <summary>
        /// This is true for any name here, while Unity answers by whether the material's shader has
        /// the property.
        /// </summary>
        public bool HasProperty(string name) { return true; }
        public int renderQueue { get; set; } = 2000;
        public void SetTextureScale(string name, Vector2 value) { _values[name + "_ST_scale"] = value; }
        public void SetTextureOffset(string name, Vector2 value) { _values[name + "_ST_offset"] = value; }
    }

    public class Mesh : Object { }

    public class AudioClip : Object
    {
        public float length { get; set; } = 1f;
    }

    public class Renderer : Component
    {
        Material _material;
        /// <summary>
        /// In Unity, reading material makes a per-renderer copy of the shared material. Here
        /// material and sharedMaterial are one object, so a change made through either shows in
        /// both.
        /// </summary>
        public Material material { get { return _material ?? (_material = new Material((Shader)null)); } set { _material = value; } }
        public Material sharedMaterial { get { return material; } set { material = value; } }
        public Material[] materials { get { return new[] { material }; } set { if (value != null && value.Length > 0) material = value[0]; } }
    }
    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { }
    public class SpriteRenderer : Renderer
    {
        public Color color { get; set; } = Color.white;
    }

    public class Camera : Behaviour
    {
        /// <summary>
        /// When no camera is tagged MainCamera this falls back to any camera, while Unity's
        /// Camera.main gives null then.
        /// </summary>
        public static Camera main { get { return Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.CompareTag("MainCamera")) ?? Object.FindObjectOfType<Camera>(); } }
        public float aspect { get { return (float)Screen.width / Screen.height; } }
        public RenderTexture targetTexture { get; set; }
        /// <summary>
        /// This uses a fixed 100 pixels per world unit around the screen centre and ignores the
        /// camera's position, rotation and projection, unlike Unity. On an 800 by 600 screen, (1,
        /// 2, 5) maps to (500, 500, 5).
        /// </summary>
        public Vector3 WorldToScreenPoint(Vector3 p) { return new Vector3(p.x * 100f + Screen.width / 2f, p.y * 100f + Screen.height / 2f, p.z); }
        public Vector3 WorldToViewportPoint(Vector3 p) { var s = WorldToScreenPoint(p); return new Vector3(s.x / Screen.width, s.y / Screen.height, s.z); }
        float fieldOfView = 60f;
        /// <summary>A perspective ray from the camera through the viewport point, as the camera's transform faces.</summary>
        public Ray ViewportPointToRay(Vector3 p)
        {
            float h = (float)Math.Tan(fieldOfView * 0.5f * Math.PI / 180.0);
            var dir = new Vector3((p.x * 2f - 1f) * h * aspect, (p.y * 2f - 1f) * h, 1f);
            return new Ray(transform.position, transform.rotation * dir.normalized);
        }
        public void Render() { }
    }

    public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }
    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public float mass { get; set; } = 1f;
        /// <summary>
        /// Every mode divides by mass here, while Unity's Acceleration and VelocityChange ignore
        /// mass. With mass 2, VelocityChange (4, 0, 0) adds 2 to the x velocity, not 4.
        /// </summary>
        public void AddForce(Vector3 force, ForceMode mode) { velocity += mode == ForceMode.Impulse || mode == ForceMode.VelocityChange ? force / mass : force * Time.fixedDeltaTime / mass; }
        public void MovePosition(Vector3 position) { transform.position = position; }
        internal readonly HashSet<Collider> _touching = new HashSet<Collider>();
    }
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        /// <summary>
        /// The box is the object's position and lossy scale, not the collider's own size and centre
        /// as in Unity.
        /// </summary>
        public Bounds bounds { get { return new Bounds(transform.position, transform.lossyScale); } }
    }
    public class BoxCollider : Collider { }
    public class Collision
    {
        public GameObject gameObject { get; set; }
        public Collider collider { get; set; }
    }
    public struct RaycastHit
    {
        public Collider collider { get; set; }
        public Vector3 point { get; set; }
        public float distance { get; set; }
    }
    public static class Physics
    {
        /// <summary>Hits the nearest enabled collider whose bounds the ray passes through.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance, int layerMask)
        {
            hit = default(RaycastHit);
            float best = maxDistance;
            bool found = false;
            foreach (var c in Object.FindObjectsOfType<Collider>())
            {
                if (!c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                // The ray is tested against these boxes only, and a ray that starts inside a box
                // hits it at distance 0. Because the test is d <= best, a later collider at the
                // same distance replaces an earlier one.
                if (Hit(c.bounds, ray, out float d) && d <= best) { best = d; found = true; hit = new RaycastHit { collider = c, distance = d, point = ray.GetPoint(d) }; }
            }
            return found;
        }
        static bool Hit(Bounds b, Ray ray, out float distance)
        {
            float near = 0f, far = float.PositiveInfinity;
            Vector3 o = ray.origin, d = ray.direction, min = b.min, max = b.max;
            float[] os = { o.x, o.y, o.z }, ds = { d.x, d.y, d.z }, mins = { min.x, min.y, min.z }, maxs = { max.x, max.y, max.z };
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(ds[i]) < 1e-6f) { if (os[i] < mins[i] || os[i] > maxs[i]) { distance = 0; return false; } continue; }
                float t1 = (mins[i] - os[i]) / ds[i], t2 = (maxs[i] - os[i]) / ds[i];
                near = Math.Max(near, Math.Min(t1, t2)); far = Math.Min(far, Math.Max(t1, t2));
            }
            distance = near;
            return near <= far;
        }
        public static bool Raycast(Ray ray, float maxDistance, int layerMask) { return Raycast(ray, out RaycastHit hit, maxDistance, layerMask); }
        static readonly Vector3 gravity = new Vector3(0f, -9.81f, 0f);

        /// <summary>One physics step: each moving body falls and travels by its velocity; the colliders its path
        /// enters tell it by OnTriggerEnter (a trigger) or OnCollisionEnter (a solid one, which stops it).</summary>
        internal static void Simulate(float dt)
        {
            var colliders = Object.FindObjectsOfType<Collider>();
            foreach (var rb in Object.FindObjectsOfType<Rigidbody>())
            {
                if (rb.isKinematic) { rb._touching.Clear(); continue; }
                if (rb.useGravity) rb.velocity += gravity * dt;
                Vector3 from = rb.transform.position, step = rb.velocity * dt;
                rb.transform.position = from + step;
                foreach (var c in colliders)
                {
                    if (!c.enabled || c.GetComponentInParent<Rigidbody>() == rb) continue;
                    bool crossed = Hit(c.bounds, new Ray(from, step.sqrMagnitude > 0f ? step.normalized : Vector3.forward), out float d)
                        && d <= step.magnitude;
                    if (!crossed) { rb._touching.Remove(c); continue; }
                    if (!rb._touching.Add(c)) continue;
                    var own = rb.GetComponentInChildren<Collider>();
                    if (c.isTrigger || own != null && own.isTrigger)
                    {
                        rb.SendMessage("OnTriggerEnter", c, SendMessageOptions.DontRequireReceiver);
                        if (own != null) c.SendMessage("OnTriggerEnter", own, SendMessageOptions.DontRequireReceiver);
                        continue;
                    }
                    rb.transform.position = from;
                    rb.velocity = Vector3.zero;
                    rb.SendMessage("OnCollisionEnter", new Collision { gameObject = c.gameObject, collider = c }, SendMessageOptions.DontRequireReceiver);
                    break;
                }
            }
        }
        /// <summary>
        /// This does nothing here, so the pair still meets in Simulate, while Unity stops their
        /// contacts.
        /// </summary>
        public static void IgnoreCollision(Collider a, Collider b, bool ignore) { }
    }

    // ---- audio ----
    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool isPlaying { get; private set; }
        /// <summary>
        /// Here isPlaying stays true until Stop, even past the clip's length. In Unity it turns
        /// false when a clip that doesn't loop ends.
        /// </summary>
        public void Play() { isPlaying = clip != null; }
        public void PlayOneShot(AudioClip c) { }
        public void PlayOneShot(AudioClip c, float volumeScale) { }
        public void Stop() { isPlaying = false; }
    }

    // ---- animation ----
    public enum PlayMode { StopSameLayer = 0, StopAll = 4 }

    public class AnimationClip : Object
    {
        public float length { get; set; } = 0.5f;
        public void SampleAnimation(GameObject go, float time) { }
    }

    public class AnimationState
    {
        public string name { get; internal set; }
        public float time { get; set; }
        public float speed { get; set; } = 1f;
        public float length { get; set; } = 0.5f;
        public bool enabled { get; set; }
        public AnimationClip clip { get; internal set; }
    }

    /// <summary>The clip events a scene set: a method called by name on the clip's object after the given seconds.</summary>
    public static class AnimationEvents
    {
        static readonly Dictionary<string, List<(float time, string method, object arg)>> _events = new Dictionary<string, List<(float, string, object)>>();
        /// <summary>Adds the event to the clip; clips are shared by the whole run, so an event already there is kept once.</summary>
        public static void Register(string clip, float time, string method, object arg = null)
        {
            if (!_events.TryGetValue(clip, out var list)) _events[clip] = list = new List<(float, string, object)>();
            if (!list.Contains((time, method, arg))) list.Add((time, method, arg));
        }
        internal static void Fire(Component owner, string clip)
        {
            if (clip == null || !_events.TryGetValue(clip, out var list)) return;
            foreach (var e in list)
            {
                var target = owner.gameObject;
                // A clip that another clip has stopped on the same Animation fires no more events.
                Engine.Delay(e.time, () => { if (target && !(owner is Animation a && a._playing != clip)) target.SendMessage(e.method, e.arg, SendMessageOptions.DontRequireReceiver); });
            }
        }
    }

    public class Animation : Behaviour, IEnumerable
    {
        readonly Dictionary<string, AnimationState> _states = new Dictionary<string, AnimationState>();
        public AnimationClip clip { get; set; }
        public bool isPlaying { get { return _playing != null && Time.time < _until; } }
        internal string _playing; float _until;

        public AnimationState this[string name]
        {
            get
            {
                // Any name makes a state with a fresh 0.5-second clip, while Unity gives null for
                // a name that has no clip.
                if (!_states.TryGetValue(name, out var s)) _states[name] = s = new AnimationState { name = name, clip = new AnimationClip { name = name } };
                return s;
            }
        }
        public IEnumerator GetEnumerator() { return _states.Values.ToList().GetEnumerator(); }
        public bool Play() { return Play(clip != null ? clip.name : null); }
        public bool Play(string animation) { return Play(animation, PlayMode.StopSameLayer); }
        /// <summary>
        /// The mode is ignored and any name plays and returns true, while Unity returns false when
        /// the Animation has no such clip.
        /// </summary>
        public bool Play(string animation, PlayMode mode)
        {
            if (animation == null) return false;
            var s = this[animation];
            s.time = 0f; s.enabled = true;
            _playing = animation;
            _until = Time.time + s.length / Mathf.Max(0.01f, Mathf.Abs(s.speed));
            AnimationEvents.Fire(this, animation);
            return true;
        }
        /// <summary>
        /// This plays at once and replaces the current clip, while Unity waits for the running
        /// animation to end.
        /// </summary>
        public AnimationState PlayQueued(string animation) { Play(animation); return this[animation]; }
        public bool IsPlaying(string name) { return _playing == name && isPlaying; }
        public void Stop() { _playing = null; }
    }

    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }
    public class AnimatorControllerParameter
    {
        public string name { get; set; }
        public AnimatorControllerParameterType type { get; set; }
    }

    public struct AnimatorStateInfo
    {
        internal string _name;
        public float normalizedTime { get; internal set; }
        public float length { get; internal set; }
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, object> _params = new Dictionary<string, object>();
        string _state;
        public float speed { get; set; } = 1f;
        public AnimatorControllerParameter[] parameters
        {
            get
            {
                // Only the names set so far are listed, typed by the value stored for each, while
                // Unity lists the controller's parameters.
                return _params.Select(kv => new AnimatorControllerParameter
                {
                    name = kv.Key,
                    type = kv.Value is bool ? AnimatorControllerParameterType.Bool : kv.Value is int ? AnimatorControllerParameterType.Int : kv.Value is float ? AnimatorControllerParameterType.Float : AnimatorControllerParameterType.Trigger
                }).ToArray();
            }
        }
        /// <summary>
        /// The trigger stays set until ResetTrigger, while Unity clears it when a transition uses
        /// it.
        /// </summary>
        public void SetTrigger(string name) { _params[name] = "trigger"; AnimationEvents.Fire(this, name); }
        public void ResetTrigger(string name) { _params.Remove(name); }
        // A bool turned on plays the clip registered under its name, as a transition on it would.
        public void SetBool(string name, bool value) { bool was = GetBool(name); _params[name] = value; if (value && !was) AnimationEvents.Fire(this, name); }
        public void SetInteger(string name, int value) { _params[name] = value; }
        public void SetFloat(string name, float value) { _params[name] = value; }
        public bool GetBool(string name) { return _params.TryGetValue(name, out var v) && v is bool b && b; }
        public int GetInteger(string name) { return _params.TryGetValue(name, out var v) && v is int i ? i : 0; }
        public float GetFloat(string name) { return _params.TryGetValue(name, out var v) && v is float f ? f : 0f; }
        public void Play(string stateName) { _state = stateName; AnimationEvents.Fire(this, stateName); }
        public void Play(string stateName, int layer, float normalizedTime) { Play(stateName); }
        public void SetLookAtWeight(float weight) { }
        public void SetLookAtPosition(Vector3 lookAtPosition) { }
        /// <summary>
        /// Here normalizedTime is always 1 and length always 0.5, so every state reads as finished.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer) { return new AnimatorStateInfo { _name = _state, normalizedTime = 1f, length = 0.5f }; }
    }

    public abstract class StateMachineBehaviour : Object
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    // ---- particles ----
    public class ParticleSystem : Component
    {
        public struct MainModule
        {
            internal ParticleSystem _ps;
            public MinMaxGradient startColor { get { return _ps._startColor; } set { _ps._startColor = value; } }
        }
        public struct EmissionModule
        {
            internal ParticleSystem _ps;
            /// <summary>
            /// Each read of emission returns a new module, and this value lives only in that copy,
            /// so a rate set here is lost. In Unity the module writes through to the particle
            /// system.
            /// </summary>
            public MinMaxCurve rateOverTime { get; set; }
            public Burst GetBurst(int index) { return _ps._bursts.Count > index ? _ps._bursts[index] : new Burst(); }
            public void SetBurst(int index, Burst burst) { while (_ps._bursts.Count <= index) _ps._bursts.Add(new Burst()); _ps._bursts[index] = burst; }
        }
        public struct Burst
        {
            public short minCount { get; set; }
            public short maxCount { get; set; }
        }
        internal readonly List<Burst> _bursts = new List<Burst>();
        public struct MinMaxGradient
        {
            public Color color { get; set; }
            public MinMaxGradient(Color c) { color = c; }
            public static implicit operator MinMaxGradient(Color c) { return new MinMaxGradient(c); }
        }
        public struct MinMaxCurve
        {
            public float constant { get; set; }
            public MinMaxCurve(float c) { constant = c; }
            public static implicit operator MinMaxCurve(float c) { return new MinMaxCurve(c); }
        }

        internal MinMaxGradient _startColor = new MinMaxGradient(Color.white);
        public MainModule main { get { return new MainModule { _ps = this }; } }
        public EmissionModule emission { get { return new EmissionModule { _ps = this }; } }
        public void Play() { }
        public void Stop() { }
        public void Clear() { }
    }

    public class GUISkin : Object
    {
        public GUIStyle button { get; } = new GUIStyle();
        public GUIStyle textField { get; } = new GUIStyle();
        public GUIStyle label { get; } = new GUIStyle();
        public GUIStyle window { get; } = new GUIStyle();
        public GUIStyle scrollView { get; } = new GUIStyle();
    }

    public static class QualitySettings { public static int vSyncCount { get; set; } }
}
