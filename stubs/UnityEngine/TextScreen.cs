// Stand-in for what the Unity player shows and for the player's hands: IMGUI (GUI, GUILayout) drawn as lines of
// text, the active UI printed by `show`, and the typed commands (tap, type, drag, key, wait, quit) that press it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    public class GUIStyle
    {
        public float fixedHeight { get; set; }
        public int fontSize { get; set; }
        public RectOffset margin { get; } = new RectOffset();
    }
    public sealed class GUILayoutOption { }

    public static class GUI
    {
        public delegate void WindowFunction(int id);
        static int _index;
        static int? _press;
        static readonly Dictionary<int, string> _typed = new Dictionary<int, string>();
        static List<string> _lines;
        public static GUISkin skin { get; set; }

        internal static void Reset() { _index = 0; _press = null; _typed.Clear(); _lines = null; }

        /// <summary>One OnGUI pass over the active scripts; with lines given, what they draw is written there.</summary>
        internal static void RunPass(List<string> lines)
        {
            _lines = lines;
            _index = 0;
            foreach (var mb in Object.FindObjectsOfType<MonoBehaviour>())
            {
                if (!mb._started) continue;
                var m = Engine.Method(mb.GetType(), "OnGUI");
                if (m == null) continue;
                try { m.Invoke(mb, null); } catch (System.Reflection.TargetInvocationException e) { Engine.Report(e.InnerException); }
            }
            _lines = null;
            _press = null;
            _typed.Clear();
        }
        internal static void Press(int index) { _press = index; }
        internal static void Type(int index, string text) { _typed[index] = text; }

        internal static int Next(string kind, string label)
        {
            int i = ++_index;
            _lines?.Add("gui#" + i + " " + kind + (label == null ? "" : " \"" + label + "\""));
            return i;
        }
        internal static bool Pressed(int i) { return _press == i; }
        internal static string Typed(int i, string text) { return _typed.TryGetValue(i, out var t) ? t : text; }

        /// <summary>
        /// The window function runs straight away and clientRect comes back unchanged, while Unity
        /// lays out and draws a window there.
        /// </summary>
        public static Rect ModalWindow(int id, Rect clientRect, WindowFunction func, string text)
        {
            Next("window", text);
            func(id);
            return clientRect;
        }
    }

    public static class GUILayout
    {
        /// <summary>
        /// Layout options are ignored and the Begin and End calls below do nothing, so controls
        /// come out as one flat list of numbered lines rather than laid out as in Unity.
        /// </summary>
        public static GUILayoutOption Width(float w) { return new GUILayoutOption(); }
        public static GUILayoutOption Height(float h) { return new GUILayoutOption(); }
        public static void Label(string text, params GUILayoutOption[] options) { GUI.Next("label", text); }
        /// <summary>
        /// This is true only in the pass that runs right after a tap on this control's gui# number,
        /// where Unity reports a mouse click. Numbers restart at 1 each pass, so a number taken
        /// from show names the same button only if OnGUI draws the same controls in the same order.
        /// </summary>
        public static bool Button(string text, params GUILayoutOption[] options) { return GUI.Pressed(GUI.Next("[button]", text)); }
        /// <summary>
        /// This returns the text typed for this control's number in that pass, or else the text
        /// passed in; no keyboard input is read, unlike Unity.
        /// </summary>
        public static string TextField(string text, params GUILayoutOption[] options) { return GUI.Typed(GUI.Next("[field]", text), text); }
        public static string PasswordField(string password, char maskChar, int maxLength, params GUILayoutOption[] options)
        {
            var typed = GUI.Typed(GUI.Next("[password]", new string(maskChar, password.Length)), password);
            return typed.Length > maxLength ? typed.Substring(0, maxLength) : typed;
        }
        /// <summary>
        /// A tap on this control's number flips the value for that one pass.
        /// </summary>
        public static bool Toggle(bool value, string text, params GUILayoutOption[] options)
        {
            return GUI.Pressed(GUI.Next("[toggle " + (value ? "on" : "off") + "]", text)) ? !value : value;
        }
        public static void Space(float pixels) { }
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static void BeginVertical(params GUILayoutOption[] options) { }
        public static void EndVertical() { }
        public static void BeginArea(Rect screenRect) { }
        public static void EndArea() { }
        /// <summary>
        /// The scroll position comes back unchanged, because nothing scrolls here.
        /// </summary>
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { return scrollPosition; }
        public static void EndScrollView() { }
    }

    /// <summary>The text screen: prints the active UI with each object's path, and runs the typed commands.</summary>
    public static class TextScreen
    {
        public static bool QuitRequested;
        /// <summary>A typed line that can't be carried out as it is typed: nothing at its path, a bad number or key.</summary>
        class TypingError : Exception { public TypingError(string message) : base(message) { } }
        /// <summary>Extra commands the host adds (a deep link, a push message...): name, then the rest of the line.</summary>
        public static readonly Dictionary<string, Action<string>> Commands = new Dictionary<string, Action<string>>();

        static string Segment(Transform t)
        {
            if (t.parent == null) return t.name;
            var same = t.parent._children.Where(c => c.name == t.name).ToList();
            return same.Count > 1 ? t.name + "#" + (same.IndexOf(t) + 1) : t.name;
        }

        public static string PathOf(GameObject go)
        {
            var parts = new List<string>();
            for (var t = go.transform; t != null; t = t.parent) parts.Insert(0, Segment(t));
            var roots = Engine.Roots().Where(r => r.name == go.transform.root.name).ToList();
            if (roots.Count > 1) parts[0] += "#" + (roots.IndexOf(go.transform.root.gameObject) + 1);
            return string.Join("/", parts);
        }

        /// <summary>Finds an active object by its full path as `show` prints it, or by the end of that path.</summary>
        public static GameObject Find(string path)
        {
            var active = Engine.LiveObjects().Where(g => g.activeInHierarchy).ToList();
            var exact = active.FirstOrDefault(g => PathOf(g) == path);
            if (exact != null) return exact;
            var ends = active.Where(g => ("/" + PathOf(g)).EndsWith("/" + path)).ToList();
            return ends.Count == 1 ? ends[0] : ends.FirstOrDefault(g => g.GetComponent<Selectable>() != null) ?? ends.FirstOrDefault();
        }

        static string Describe(GameObject go)
        {
            var parts = new List<string>();
            foreach (var c in go._components)
            {
                switch (c)
                {
                    case Text t when t.enabled && t.text.Length > 0: parts.Add("\"" + t.text.Replace("\n", "\\n") + "\""); break;
                    case TMP_Text t when t.enabled && t.text.Length > 0: parts.Add("\"" + t.text.Replace("\n", "\\n") + "\""); break;
                    case InputField f: parts.Add("[field \"" + f.text + "\"]"); break;
                    case Button b when b.enabled: parts.Add(b.interactable ? "[button]" : "[button off]"); break;
                    case Toggle t: parts.Add("[toggle " + (t.isOn ? "on" : "off") + "]"); break;
                    case Slider s: parts.Add("[slider " + s.value.ToString(CultureInfo.InvariantCulture) + "]"); break;
                    case IDragHandler _: parts.Add(string.Format(CultureInfo.InvariantCulture, "[drag at {0:0},{1:0}]", go.transform.position.x, go.transform.position.y)); break;
                    case IPointerClickHandler _ when !(c is Selectable): parts.Add("[tap]"); break;
                    case IPointerDownHandler _: parts.Add("[tap]"); break;
                }
            }
            return string.Join(" ", parts.Distinct());
        }

        public static List<string> Show()
        {
            var lines = new List<string>();
            foreach (var root in Engine.Roots().ToList())
                foreach (var go in GameObject.Descendants(root, false))
                {
                    var d = Describe(go);
                    if (d.Length > 0) lines.Add(PathOf(go) + ": " + d);
                }
            GUI.RunPass(lines);
            return lines;
        }

        static GameObject Target(string path) { return Find(path) ?? throw new TypingError("nothing active at " + path); }

        static float Number(string text)
        {
            return float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var n) ? n : throw new TypingError("not a number: " + text);
        }

        static int GuiIndex(string path)
        {
            return int.TryParse(path.Substring(4), NumberStyles.None, CultureInfo.InvariantCulture, out var i) ? i : throw new TypingError("no IMGUI control " + path);
        }

        static PointerEventData Pointer(GameObject go) { return new PointerEventData(EventSystem.current) { position = go.transform.position, pointerPress = go }; }

        public static void Tap(string path)
        {
            if (path.StartsWith("gui#")) { GUI.Press(GuiIndex(path)); GUI.RunPass(null); return; }
            var go = Target(path);
            var data = Pointer(go);
            foreach (var h in go.GetComponents<IPointerDownHandler>()) h.OnPointerDown(data);
            foreach (var h in go.GetComponents<IPointerUpHandler>()) h.OnPointerUp(data);
            foreach (var h in go.GetComponents<IPointerClickHandler>()) h.OnPointerClick(data);
        }

        public static void Type(string path, string text)
        {
            if (path.StartsWith("gui#")) { GUI.Type(GuiIndex(path), text); GUI.RunPass(null); return; }
            var go = Target(path);
            var field = go.GetComponent<InputField>();
            if (field != null) { field.Type(text); return; }
            var tmp = go.GetComponent<TMP_InputField>() ?? throw new TypingError("no field at " + path);
            tmp.text = text;
            tmp.onEndEdit.Invoke(text);
        }

        /// <summary>A drag by (dx, dy) screen pixels over a few frames, through the drag handlers and the mouse.</summary>
        public static void Drag(string path, float dx, float dy)
        {
            var go = path == "screen" ? null : Target(path);
            var start = go != null ? go.transform.position : new Vector3(Screen.width / 2f, Screen.height / 2f);
            var data = go != null ? Pointer(go) : null;
            Input.QueueMouse(0, true, start);
            if (go != null)
            {
                data.pressPosition = start;
                data.pointerDrag = go;
                data.pointerEnter = go;
                foreach (var h in go.GetComponents<IPointerDownHandler>()) h.OnPointerDown(data);
                foreach (var h in go.GetComponents<IBeginDragHandler>()) h.OnBeginDrag(data);
            }
            const int steps = 4;
            for (int i = 1; i <= steps; i++)
            {
                var pos = start + new Vector3(dx, dy) * i / steps;
                Engine.Step();
                Input.MoveMouse(pos);
                if (go == null) continue;
                data.delta = new Vector2(dx / steps, dy / steps);
                data.position = pos;
                data.pointerCurrentRaycast = new RaycastResult { gameObject = Under(pos, go) };
                foreach (var h in go.GetComponents<IDragHandler>()) h.OnDrag(data);
            }
            Input.QueueMouse(0, false, start + new Vector3(dx, dy));
            if (go != null)
            {
                foreach (var h in go.GetComponents<IEndDragHandler>()) h.OnEndDrag(data);
                foreach (var h in go.GetComponents<IPointerUpHandler>()) h.OnPointerUp(data);
            }
        }

        /// <summary>The other active object that takes pointer events and whose rectangle holds the point (a graphic that
        /// is no raycast target lets the pointer through).</summary>
        static GameObject Under(Vector3 point, GameObject dragged)
        {
            foreach (var h in Object.FindObjectsOfType<MonoBehaviour>())
            {
                if (!(h is IEventSystemHandler) || h.gameObject == dragged || !(h.transform is RectTransform rt)) continue;
                if (h.GetComponent<UnityEngine.UI.Graphic>() is UnityEngine.UI.Graphic g && !g.raycastTarget) continue;
                var local = rt.InverseTransformPoint(point);
                var r = rt.rect;
                if (local.x >= r.xMin && local.x <= r.xMax && local.y >= r.yMin && local.y <= r.yMax) return h.gameObject;
            }
            return null;
        }

        /// <summary>Runs one typed command; returns false on `quit`.</summary>
        public static bool Execute(string line, TextWriter output)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) return true;
            var words = line.Split(new[] { ' ' }, 2);
            var rest = words.Length > 1 ? words[1].Trim() : "";
            try
            {
                switch (words[0])
                {
                    case "quit": return false;
                    case "show": foreach (var l in Show()) output.WriteLine(l); output.WriteLine("--"); return true;
                    case "wait": Engine.Run(Number(rest)); return !QuitRequested;
                    case "tap": Tap(rest); break;
                    case "type":
                        {
                            var p = rest.Split(new[] { ' ' }, 2);
                            Type(p[0], p.Length > 1 ? p[1] : "");
                            break;
                        }
                    case "drag":
                        {
                            var p = rest.Split(' ');
                            if (p.Length != 3) throw new TypingError("drag PATH DX DY");
                            Drag(p[0], Number(p[1]), Number(p[2]));
                            break;
                        }
                    case "key": Input.PressKey(Enum.TryParse(rest, true, out KeyCode key) ? key : throw new TypingError("no key " + rest)); break;
                    default:
                        if (Commands.TryGetValue(words[0], out var command)) { command(rest); break; }
                        output.WriteLine("unknown command: " + words[0] + " (show, tap PATH, type PATH TEXT, drag PATH DX DY, key NAME, wait SECONDS, quit)");
                        return true;
                }
            }
            catch (TypingError e)
            {
                output.WriteLine("error: " + e.Message);
                return true;
            }
            // A script's exception in an event handler is logged and play goes on, as the event system does.
            catch (Exception e) { Engine.Report(e); }
            Engine.Run(0.2f);
            return !QuitRequested;
        }

        /// <summary>The player loop: reads typed commands until `quit` or the end of the input.</summary>
        public static void Run(TextReader input, TextWriter output)
        {
            Engine.Run(0.2f);
            string line;
            while (!QuitRequested && (line = input.ReadLine()) != null)
                if (!Execute(line, output)) break;
        }
    }
}
