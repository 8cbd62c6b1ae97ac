// Stand-in for the Unity engine (UnityEngine): objects, components, the script life cycle, coroutines,
// Invoke, Instantiate/Destroy, JSON, input and the few math and 2D types the client's scripts use,
// plus the host's side (Host) that builds nothing itself but runs the frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// Each object registers itself in static lists on Host: GameObject.Attach adds every
    /// Behaviour, and StartCoroutine, Invoke and Destroy queue work that only Host.Frame carries
    /// out, in the order Start, Update, coroutines, Invoke calls, then Destroy calls. Activation
    /// runs through GameObject.Activate, which sends Awake and OnEnable or OnDisable down the
    /// hierarchy. Host.Shutdown empties every list so that another scene can be built.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Method)] public class ContextMenu : Attribute { public ContextMenu(string name) { } }

    public class Object
    {
        string name_;
        internal bool destroyed;

        /// <summary>A component's name is its object's.</summary>
        public string name
        {
            get => this is Component c ? c.gameObject.name : name_;
            set { if (this is Component c) c.gameObject.name = value; else name_ = value; }
        }

        static bool IsNull(Object o) => (object)o == null || o.destroyed;
        public static implicit operator bool(Object o) => !IsNull(o);
        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : (object)a == b;
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o is Object other ? this == other : o == null && IsNull(this);
        public override int GetHashCode() => base.GetHashCode();

        public static void Destroy(Object obj, float t = 0f) => Host.destroys.Add((obj, Host.time + t));

        /// <summary>Clones the whole hierarchy; references inside it point at the clones, as in Unity.</summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            var map = new Dictionary<Object, Object>();
            var root = original is Component c ? c.gameObject : (GameObject)(Object)original;
            var clone = CloneTree(root, map);
            foreach (var pair in map.ToList())
                if (pair.Key is Component from && !(from is Transform))
                    CopyFields(from, (Component)pair.Value, map);
            clone.name = root.name + "(Clone)";
            clone.transform.SetParent(parent);
            if (clone.activeInHierarchy) GameObject.Activate(clone, true);
            return (T)map[original];
        }

        static GameObject CloneTree(GameObject from, Dictionary<Object, Object> map)
        {
            var to = new GameObject(from.name) { activeSelf_ = from.activeSelf };
            map[from] = to;
            var (a, b) = ((RectTransform)from.transform, (RectTransform)to.transform);
            map[a] = b;
            (b.localPosition, b.sizeDelta, b.anchoredPosition) = (a.localPosition, a.sizeDelta, a.anchoredPosition);
            foreach (var comp in from.components.Skip(1))
                map[comp] = to.Attach((Component)Activator.CreateInstance(comp.GetType(), true));
            foreach (Transform child in from.transform)
                CloneTree(child.gameObject, map).transform.SetParent(to.transform);
            return to;
        }

        /// <summary>Copies the serialized fields (public or [SerializeField]) as Unity's serializer does.</summary>
        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            for (var t = from.GetType(); t != typeof(Component); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsDefined(typeof(NonSerializedAttribute)))
                        f.SetValue(to, Remap(f.GetValue(from), map));
        }

        static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o) return map.TryGetValue(o, out var clone) ? clone : o;
            if (value is Array array)
            {
                var copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(Remap(array.GetValue(i), map), i);
                return copy;
            }
            if (value is IList list && value.GetType().IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (var item in list) copy.Add(Remap(item, map));
                return copy;
            }
            return value;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelf_ = true;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            Attach(new RectTransform());
        }

        /// <summary>Every transform is a RectTransform here.</summary>
        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        public bool activeSelf => activeSelf_;
        public bool activeInHierarchy => activeSelf_ && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        internal Component Attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
            if (c is Behaviour b) Host.behaviours.Add(b);
            return c;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            var c = Attach((Component)Activator.CreateInstance(type, true));
            if (activeInHierarchy && c is MonoBehaviour mb) mb.Wake();
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        public T[] GetComponentsInChildren<T>()
        {
            var found = new List<T>();
            if (activeInHierarchy) found.AddRange(components.OfType<T>());
            foreach (Transform child in transform) found.AddRange(child.gameObject.GetComponentsInChildren<T>());
            return found.ToArray();
        }

        public void SetActive(bool value)
        {
            if (value == activeSelf_) return;
            bool was = activeInHierarchy;
            activeSelf_ = value;
            if (was != activeInHierarchy) Activate(this, value);
        }

        /// <summary>Awake and OnEnable on activation, OnDisable and stopped coroutines on deactivation,
        /// through the subtree, skipping objects that are inactive themselves.</summary>
        internal static void Activate(GameObject go, bool on)
        {
            if (!go.activeSelf_) return;
            foreach (var c in go.components.ToList())
                if (c is MonoBehaviour mb)
                {
                    if (on) mb.Wake();
                    else
                    {
                        if (mb.enabled) mb.Send("OnDisable");
                        Host.coroutines.RemoveAll(co => co.owner == mb);
                    }
                }
            foreach (Transform child in go.transform) Activate(child.gameObject, on);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Transform : Component, IEnumerable
    {
        Transform parent_;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;

        public Transform parent { get => parent_; set => SetParent(value); }
        public void SetParent(Transform p)
        {
            parent_?.children.Remove(this);
            parent_ = p;
            p?.children.Add(this);
        }
        /// <summary>
        /// Position is only the sum of the local positions up the chain of parents; unlike Unity,
        /// no rotation or scale is applied, and InverseTransformPoint below is the plain
        /// difference.
        /// </summary>
        public Vector3 position
        {
            get => parent_ == null ? localPosition : parent_.position + localPosition;
            set => localPosition = parent_ == null ? value : value - parent_.position;
        }
        public void SetSiblingIndex(int index)
        {
            // A root transform has no parent list here, so this throws a NullReferenceException,
            // while Unity orders root objects within the scene.
            var list = parent_.children;
            list.Remove(this);
            list.Insert(Math.Clamp(index, 0, list.Count), this);
        }
        public Vector3 InverseTransformPoint(Vector3 point) => point - position;
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
    }

    public class RectTransform : Transform
    {
        public enum Axis { Horizontal, Vertical }
        public Vector2 sizeDelta;
        public Vector2 anchoredPosition;
        /// <summary>
        /// The rect is always centred, as if the pivot sat in the middle; Unity places it by the
        /// real pivot.
        /// </summary>
        public Rect rect => new Rect(-sizeDelta.x / 2, -sizeDelta.y / 2, sizeDelta.x, sizeDelta.y);
        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            if (axis == Axis.Horizontal) sizeDelta.x = size; else sizeDelta.y = size;
        }
    }

    public static class RectTransformUtility
    {
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 point)
        {
            Vector2 p = rect.position;
            return Math.Abs(point.x - p.x) <= rect.sizeDelta.x / 2 && Math.Abs(point.y - p.y) <= rect.sizeDelta.y / 2;
        }
    }

    public class Behaviour : Component
    {
        [SerializeField] bool enabled_ = true;
        public bool enabled
        {
            get => enabled_;
            set
            {
                if (value == enabled_) return;
                enabled_ = value;
                if (this is MonoBehaviour mb && mb.awoken && gameObject.activeInHierarchy) mb.Send(value ? "OnEnable" : "OnDisable");
            }
        }
        public bool isActiveAndEnabled => enabled_ && !destroyed && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        internal void Wake()
        {
            if (!awoken) { awoken = true; Send("Awake"); }
            if (enabled) Send("OnEnable");
        }

        /// <summary>Calls a script's message by name; an exception is written out and the frame goes on.</summary>
        internal void Send(string method)
        {
            var key = (GetType(), method);
            if (!methods.TryGetValue(key, out var m))
            {
                for (var t = GetType(); m == null && t != null; t = t.BaseType)
                    m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                methods[key] = m;
            }
            if (m != null) Host.Guard(() => m.Invoke(this, null));
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var co = new Coroutine { owner = this };
            co.stack.Push(routine);
            co.Step();
            if (!co.done) Host.coroutines.Add(co);
            return co;
        }

        public void StopCoroutine(Coroutine co)
        {
            if (co == null) return;
            co.done = true;
            Host.coroutines.Remove(co);
        }

        public void Invoke(string methodName, float time) => Host.invokes.Add((this, methodName, Host.time + time));
    }

    public class YieldInstruction { }

    public class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        internal int resumeFrame;
        internal float resumeTime;
        internal Coroutine waitFor;

        internal bool Ready => Host.frameCount >= resumeFrame && Host.time >= resumeTime && (waitFor == null || waitFor.done);

        /// <summary>Runs to the next yield; a nested IEnumerator runs in place until it ends.</summary>
        internal void Step()
        {
            waitFor = null;
            while (stack.Count > 0)
            {
                bool moved = false, failed = true;
                Host.Guard(() => { moved = stack.Peek().MoveNext(); failed = false; });
                if (failed) break;
                if (!moved) { stack.Pop(); continue; }
                var current = stack.Peek().Current;
                if (current is IEnumerator nested) { stack.Push(nested); continue; }
                resumeFrame = Host.frameCount + 1;
                resumeTime = current is WaitForSeconds w ? Host.time + w.seconds : 0f;
                waitFor = current as Coroutine;
                return;
            }
            done = true;
        }
    }

    /// <summary>The host's side: the player loop that Unity would run.</summary>
    public static class Host
    {
        internal static readonly List<Behaviour> behaviours = new List<Behaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<(MonoBehaviour target, string method, float at)> invokes = new List<(MonoBehaviour, string, float)>();
        internal static readonly List<(Object obj, float at)> destroys = new List<(Object, float)>();
        static readonly Stopwatch clock = Stopwatch.StartNew();

        public static int frameCount { get; private set; }
        /// <summary>
        /// This is real time from a stopwatch, so WaitForSeconds, Invoke and Destroy delays follow
        /// the wall clock, while Unity times them with scaled game time.
        /// </summary>
        public static float time => (float)clock.Elapsed.TotalSeconds;
        public static bool QuitRequested { get; internal set; }

        internal static void Guard(Action action)
        {
            try { action(); }
            catch (Exception e) { Console.WriteLine(e is TargetInvocationException { InnerException: { } inner } ? inner : e); }
        }

        /// <summary>Runs one frame: Start, Update, coroutines, Invoke, then the Destroy calls that are due.</summary>
        public static void Frame()
        {
            frameCount++;
            Input.BeginFrame();
            var scripts = behaviours.OfType<MonoBehaviour>().ToList();
            foreach (var mb in scripts)
                if (!mb.started && mb.isActiveAndEnabled) { mb.started = true; mb.Send("Start"); }
            foreach (var mb in scripts)
                if (mb.started && mb.isActiveAndEnabled) mb.Send("Update");
            foreach (var co in coroutines.ToList())
                if (!co.done && co.Ready) co.Step();
            coroutines.RemoveAll(co => co.done);
            foreach (var call in invokes.ToList())
                if (call.at <= time)
                {
                    invokes.Remove(call);
                    if (!call.target.destroyed)
                        Guard(() => call.target.GetType().GetMethod(call.method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(call.target, null));
                }
            foreach (var d in destroys.ToList())
                if (d.at <= time) { destroys.Remove(d); DestroyNow(d.obj); }
            Input.EndFrame();
        }

        /// <summary>
        /// No OnDestroy is ever sent, and a MonoBehaviour destroyed on its own gets no OnDisable
        /// either; Unity sends both.
        /// </summary>
        static void DestroyNow(Object obj)
        {
            // Destroying any component other than a MonoBehaviour or a Transform destroys its
            // whole GameObject here, while Unity removes only that component.
            if (obj is Component c && !(obj is Transform)) obj = c is MonoBehaviour ? c : c.gameObject;
            if (obj == null) return;
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy) GameObject.Activate(go, false);
                go.transform.SetParent(null);
                MarkDestroyed(go);
            }
            else
            {
                var mb = (MonoBehaviour)obj;
                mb.gameObject.components.Remove(mb);
                coroutines.RemoveAll(co => co.owner == mb);
                behaviours.Remove(mb);
                mb.destroyed = true;
            }
        }

        static void MarkDestroyed(GameObject go)
        {
            go.destroyed = true;
            foreach (var c in go.components)
            {
                c.destroyed = true;
                if (c is Behaviour b) behaviours.Remove(b);
            }
            coroutines.RemoveAll(co => co.owner.gameObject == go);
            foreach (Transform child in go.transform) MarkDestroyed(child.gameObject);
        }

        /// <summary>Runs frames about every 16 ms until Application.Quit, then sends OnApplicationQuit.</summary>
        public static void Run()
        {
            while (!QuitRequested)
            {
                Frame();
                System.Threading.Thread.Sleep(16);
            }
            Shutdown();
        }

        /// <summary>Sends OnApplicationQuit and forgets every object, so a new scene can be built.</summary>
        public static void Shutdown()
        {
            foreach (var mb in behaviours.OfType<MonoBehaviour>().ToList()) mb.Send("OnApplicationQuit");
            foreach (var b in behaviours) b.destroyed = true;
            behaviours.Clear();
            coroutines.Clear();
            invokes.Clear();
            destroys.Clear();
            QuitRequested = false;
        }
    }

    public static class Application
    {
        static string dataPath_;
        /// <summary>Defaults to &lt;current folder&gt;/src, as the editor's Assets folder.</summary>
        public static string dataPath
        {
            get => dataPath_ ?? Path.Combine(Directory.GetCurrentDirectory(), "src");
            set => dataPath_ = value;
        }
        public static bool runInBackground;
        public static void Quit() => Host.QuitRequested = true;
    }

    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }

    public static class Screen
    {
        public static FullScreenMode fullScreenMode;
    }

    public enum KeyCode { None, Return, KeypadEnter }

    public static class Input
    {
        static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>(), down = new HashSet<KeyCode>();
        static bool mousePressed, mouseDown;
        public static Vector3 mousePosition { get; set; }

        /// <summary>Host side: the key counts as pressed down during the next frame.</summary>
        public static void Press(KeyCode key) => pressed.Add(key);
        /// <summary>Host side: the left button goes down at this position during the next frame.</summary>
        public static void Click(Vector3 position)
        {
            mousePosition = position;
            mousePressed = true;
        }

        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        /// <summary>
        /// Only the left button exists here; any other button number gives false.
        /// </summary>
        public static bool GetMouseButtonDown(int button) => button == 0 && mouseDown;

        internal static void BeginFrame()
        {
            down.UnionWith(pressed);
            pressed.Clear();
            mouseDown = mousePressed;
            mousePressed = false;
        }
        internal static void EndFrame()
        {
            down.Clear();
            mouseDown = false;
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();
        public static int Range(int min, int max) => random.Next(min, max);
    }

    public static class Mathf
    {
        public const float Infinity = float.PositiveInfinity;
    }

    public class TextAsset : Object
    {
        public string text;
    }

    public static class Resources
    {
        /// <summary>Reads &lt;dataPath&gt;/Resources/&lt;path&gt;.txt; null when it is missing.</summary>
        public static T Load<T>(string path) where T : Object
        {
            var file = Path.Combine(Application.dataPath, "Resources", path + ".txt");
            // Only a TextAsset can come back: any other T gives null through the as cast, even
            // when the file exists, unlike Unity, which also loads sprites and other assets.
            return File.Exists(file) ? new TextAsset { name = path, text = File.ReadAllText(file) } as T : null;
        }
    }

    public class Sprite : Object { }
    public class AnimationClip : Object { }

    public class Texture : Object
    {
        public int width, height;
    }

    public class Texture2D : Texture
    {
        public byte[] bytes;
        public Texture2D(int width, int height) { this.width = width; this.height = height; }

        /// <summary>Keeps the bytes; true for PNG or JPEG data.</summary>
        public bool LoadImage(byte[] data)
        {
            // Unlike Unity, the image is not decoded and width and height keep their constructor
            // values; only the first bytes are checked for a PNG or JPEG header.
            bytes = data;
            return data.Length > 3 && (data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G' || data[0] == 0xFF && data[1] == 0xD8);
        }
    }

    public class SpriteRenderer : Component
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class Animator : Behaviour
    {
        public string state;
        /// <summary>
        /// Play only records the state name and StopPlayback does nothing, so nothing is animated.
        /// </summary>
        public void Play(string stateName) => state = stateName;
        public void StopPlayback() { }
    }

    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;
        public float aspect = 1f;

        public Vector3 ViewportToWorldPoint(Vector3 v)
        {
            var p = transform.position;
            return new Vector3(p.x + (v.x - 0.5f) * 2 * orthographicSize * aspect, p.y + (v.y - 0.5f) * 2 * orthographicSize, p.z + v.z);
        }
    }

    public class Collider2D : Behaviour { }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1, 1);
        internal bool Contains(Vector2 point)
        {
            Vector2 p = transform.position;
            return Math.Abs(point.x - p.x) <= size.x / 2 && Math.Abs(point.y - p.y) <= size.y / 2;
        }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;
        public Transform transform => collider ? collider.transform : null;
    }

    /// <summary>
    /// Raycast ignores direction and distance: it hits the first active BoxCollider2D whose box
    /// contains the origin, and other Collider2D types are never hit, unlike Unity's cast along the
    /// ray.
    /// </summary>
    public static class Physics2D
    {
        /// <summary>Hits the active BoxCollider2D under the origin.</summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance) =>
            new RaycastHit2D { collider = Host.behaviours.OfType<BoxCollider2D>().FirstOrDefault(b => b.isActiveAndEnabled && b.Contains(origin)) };
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => new Vector2(0, 0);
        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
        public static bool operator ==(Vector2 a, Vector2 b) => (a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y) < 1e-10f;
        public static bool operator !=(Vector2 a, Vector2 b) => !(a == b);
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
        public override bool Equals(object o) => o is Vector2 v && this == v;
        public override int GetHashCode() => (x, y).GetHashCode();
        public override string ToString() => $"({x}, {y})";
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public override string ToString() => $"({x}, {y}, {z})";
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new Color(1, 1, 1);
        /// <summary>
        /// Colours match when their channel differences sum to less than 0.0001, a looser test than
        /// Unity's.
        /// </summary>
        public static bool operator ==(Color x, Color y) => Math.Abs(x.r - y.r) + Math.Abs(x.g - y.g) + Math.Abs(x.b - y.b) + Math.Abs(x.a - y.a) < 1e-4f;
        public static bool operator !=(Color x, Color y) => !(x == y);
        public override bool Equals(object o) => o is Color c && this == c;
        public override int GetHashCode() => (r, g, b, a).GetHashCode();
        public override string ToString() => $"RGBA({r:F3}, {g:F3}, {b:F3}, {a:F3})";
    }

    public struct Color32
    {
        public byte r, g, b, a;
        public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
    }

    public static class ColorUtility
    {
        /// <summary>Reads #RRGGBB or #RRGGBBAA.</summary>
        public static bool TryParseHtmlString(string html, out Color color)
        {
            color = default;
            // Unlike Unity, the short #RGB and #RGBA forms and colour names such as red are
            // rejected.
            if (html == null || !html.StartsWith("#") || (html.Length != 7 && html.Length != 9)
                || !uint.TryParse(html.Substring(1), System.Globalization.NumberStyles.HexNumber, null, out uint v))
                return false;
            if (html.Length == 7) v = v << 8 | 0xFF;
            color = new Color32((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v);
            return true;
        }
    }

    /// <summary>Unity's JsonUtility over System.Text.Json: public fields only, and FromJson leaves no
    /// string, array or [Serializable] class field null, as Unity's serializer does.</summary>
    public static class JsonUtility
    {
        /// <summary>
        /// System.Text.Json also writes and reads public properties, which Unity's JsonUtility
        /// ignores, and it skips private [SerializeField] fields, which Unity includes.
        /// </summary>
        static readonly JsonSerializerOptions plain = new JsonSerializerOptions { IncludeFields = true };
        static readonly JsonSerializerOptions pretty = new JsonSerializerOptions { IncludeFields = true, WriteIndented = true };

        public static T FromJson<T>(string json) => (T)Fill(JsonSerializer.Deserialize<T>(json, plain));
        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint) => JsonSerializer.Serialize(obj, obj.GetType(), prettyPrint ? pretty : plain);

        static object Fill(object obj)
        {
            if (obj == null) return null;
            foreach (var f in obj.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                var t = f.FieldType;
                var value = f.GetValue(obj);
                if (t == typeof(string)) value ??= "";
                else if (t.IsArray)
                {
                    var array = (Array)value ?? Array.CreateInstance(t.GetElementType(), 0);
                    foreach (var item in array) Fill(item);
                    value = array;
                }
                else if (t.IsDefined(typeof(SerializableAttribute), false) && !t.IsPrimitive && !t.IsEnum)
                    value = Fill(value ?? Activator.CreateInstance(t));
                f.SetValue(obj, value);
            }
            return obj;
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>A listener's exception is written out and the other listeners still run.</summary>
    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void Invoke()
        {
            foreach (var l in listeners.ToList()) Host.Guard(() => l());
        }
    }

    public class UnityEvent<T0>
    {
        readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void Invoke(T0 arg)
        {
            foreach (var l in listeners.ToList()) Host.Guard(() => l(arg));
        }
    }
}
