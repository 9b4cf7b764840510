// Stand-in for the Unity engine (UnityEngine, UnityEngine.UI, UnityEngine.Networking, UnityEngine.Rendering)
// and TextMeshPro: only the members the mod calls. Not the engine: objects live in memory, nothing renders,
// coroutines are stepped by Unity.Tick(), and UnityWebRequest hands on to System.Net.Http so requests go out.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        private string _name = "";
        /// <summary>A component's name is its GameObject's name, as in the engine.</summary>
        public string name
        {
            get => this is Component c && c.gameObject != null ? c.gameObject.name : _name;
            set { if (this is Component c && c.gameObject != null) c.gameObject.name = value; else _name = value; }
        }
        internal object MemberwiseCopy() => MemberwiseClone();
        private static int _nextInstanceId = 1;
        private readonly int _instanceId = _nextInstanceId++;
        public int GetInstanceID() => _instanceId;
        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null);
        /// <summary>The copy's name carries the "(Clone)" suffix, as in the engine.</summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            // Anything but a GameObject comes back as itself, where Unity returns a copy.
            if (original is not GameObject go) return original;
            var copy = go.Clone(parent);
            copy.name += "(Clone)";
            return (T)(Object)copy.Awaken();
        }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            var copy = Instantiate(original);
            // The rotation argument is ignored; Unity applies it to the copy.
            if (copy is GameObject go) go.transform.position = position;
            return copy;
        }
        public static void Destroy(Object obj)
        {
            // Destruction is immediate, without OnDestroy, and children stay live; Unity defers it
            // to the frame's end and destroys children too.
            if (obj is GameObject go) { go.Destroyed = true; GameObject.All.Remove(go); }
            else if (obj is Component c && c.gameObject != null) c.gameObject.Components.Remove(c);
        }
        public static void DestroyImmediate(Object obj) => Destroy(obj);
        public static void DontDestroyOnLoad(Object obj) { }
        public static T FindObjectOfType<T>() where T : Object => GameObject.All.SelectMany(g => g.Components).OfType<T>().FirstOrDefault();
        public static bool operator true(Object o) => o is not null;
        public static bool operator false(Object o) => o is null;
        /// <summary>
        /// There is no == overload, so obj == null stays false after Destroy, unlike Unity; only
        /// this conversion treats a destroyed object as gone.
        /// </summary>
        public static implicit operator bool(Object o) => o is not null && !(o is GameObject g && g.Destroyed) && !(o is Component c && c.gameObject != null && c.gameObject.Destroyed);
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject?.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
        public bool TryGetComponent<T>(out T component) => gameObject.TryGetComponent(out component);
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    public class MeshFilter : Component { }
    public class MeshRenderer : Component { }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class Coroutine
    {
        internal IEnumerator Routine;
    }

    /// <summary>Scripts; AddComponent calls Awake at once, Unity.Tick calls Update and steps coroutines.</summary>
    public class MonoBehaviour : Behaviour
    {
        internal readonly List<Coroutine> Running = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var c = new Coroutine { Routine = routine };
            Running.Add(c);
            Unity.Step(c, this);
            return c;
        }

    }

    public class YieldInstruction { }
    public class CustomYieldInstruction : YieldInstruction { public virtual bool keepWaiting => false; }

    public class WaitForSeconds : YieldInstruction
    {
        internal readonly float Until;
        public WaitForSeconds(float seconds) { Until = Time.time + seconds; }
    }

    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> Children = new List<Transform>();
        /// <summary>
        /// position and localPosition are stored apart and never kept in step; Unity derives one
        /// from the other through the parent.
        /// </summary>
        public Vector3 position { get; set; }
        public Vector3 localPosition { get; set; }
        public Vector3 localScale { get; set; } = Vector3.one;
        public Quaternion rotation { get; set; } = Quaternion.identity;
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Transform parent { get; private set; }
        /// <summary>
        /// Only direct children are matched by exact name; Unity also takes a path with slashes.
        /// </summary>
        public Transform Find(string n) => Children.FirstOrDefault(c => c.gameObject.name == n);
        /// <summary>
        /// worldPositionStays is ignored and no position changes; Unity recomputes the local values
        /// to keep the world pose when it is true.
        /// </summary>
        public void SetParent(Transform p, bool worldPositionStays = true)
        {
            parent?.Children.Remove(this);
            parent = p;
            p?.Children.Add(this);
        }
        public IEnumerator GetEnumerator() => Children.GetEnumerator();
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; }
        public Vector2 anchorMax { get; set; }
        public Vector2 offsetMin { get; set; }
        public Vector2 offsetMax { get; set; }
        public Vector2 pivot { get; set; }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> All = new List<GameObject>();
        internal readonly List<Component> Components = new List<Component>();
        internal bool Destroyed;
        private bool _active = true;

        public GameObject() : this("GameObject") { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            AddComponent(typeof(Transform));
            foreach (var t in components) AddComponent(t);
            All.Add(this);
        }

        public Transform transform => (Transform)Components.First(c => c is Transform);
        public GameObject gameObject => this;
        public bool activeSelf => _active;
        public int layer { get; set; }
        /// <summary>
        /// SetActive calls no OnEnable or OnDisable, and Tick still updates inactive objects and
        /// disabled behaviours, unlike Unity.
        /// </summary>
        public void SetActive(bool value) => _active = value;

        public Component AddComponent(Type type)
        {
            // UI components live on a RectTransform, which takes the plain Transform's place in the hierarchy.
            if (Components.FirstOrDefault(c => c.GetType() == typeof(Transform)) is Transform plain &&
                (type == typeof(RectTransform) || typeof(UI.Graphic).IsAssignableFrom(type) || type == typeof(Canvas)))
            {
                Components.Remove(plain);
                var rect = new RectTransform { gameObject = this, position = plain.position };
                Components.Insert(0, rect);
                foreach (var child in plain.Children.ToList()) child.SetParent(rect);
                var parent = plain.parent;
                plain.SetParent(null);
                rect.SetParent(parent);
                if (type == typeof(RectTransform)) return rect;
            }
            var component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            Components.Add(component);
            // Awake runs even on an inactive object, where Unity waits until it becomes active.
            type.GetMethod("Awake", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(component, null);
            return component;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public T GetComponent<T>() => Components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => Components.OfType<T>().ToArray();
        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();
        /// <summary>
        /// includeInactive is ignored and inactive children are always searched; Unity skips them
        /// unless it is true.
        /// </summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
            Components.OfType<T>().Concat(transform.Children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>())).ToArray();
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
                if (t.gameObject.GetComponent<T>() is T found) return found;
            return default;
        }
        /// <summary>Copy of this object, its components (field by field) and its children.</summary>
        internal GameObject Clone(Transform parent)
        {
            var copy = new GameObject(name);
            copy.Components.Clear();
            foreach (var c in Components)
            {
                var cc = (Component)c.MemberwiseCopy();
                cc.gameObject = copy;
                if (cc is Transform t) { t.Children.Clear(); typeof(Transform).GetProperty("parent").SetValue(t, null); }
                copy.Components.Add(cc);
            }
            foreach (var child in transform.Children.ToList()) child.gameObject.Clone(copy.transform);
            if (parent != null) copy.transform.SetParent(parent);
            copy._active = _active;
            copy.layer = layer;
            return copy;
        }

        internal GameObject Awaken()
        {
            foreach (var c in GetComponentsInChildren<Component>())
                c.GetType().GetMethod("Awake", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(c, null);
            return this;
        }

        /// <summary>
        /// Inactive objects are found too and there is no path lookup; Unity returns only active
        /// objects.
        /// </summary>
        public static GameObject Find(string n) => All.FirstOrDefault(g => g.name == n && !g.Destroyed);
    }

    /// <summary>Drives the stand-in frame loop: Time, Update on live scripts and their coroutines.</summary>
    public static class Unity
    {
        public static void Tick(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            foreach (var mb in GameObject.All.Where(g => !g.Destroyed).SelectMany(g => g.Components).OfType<MonoBehaviour>().ToList())
            {
                // FixedUpdate and Update run in turn per behaviour, and Start and LateUpdate never
                // run; Unity runs all FixedUpdates first and calls Start before the first Update.
                foreach (var frame in new[] { "FixedUpdate", "Update" })
                    mb.GetType().GetMethod(frame, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(mb, null);
                foreach (var c in mb.Running.ToList()) Step(c, mb);
            }
        }

        internal static void Step(Coroutine c, MonoBehaviour owner)
        {
            while (true)
            {
                var current = c.Routine.Current;
                if (current is WaitForSeconds w && Time.time < w.Until) return;
                if (current is CustomYieldInstruction y && y.keepWaiting) return;
                if (current is Networking.UnityWebRequestAsyncOperation op && !op.isDone) return;
                if (!c.Routine.MoveNext()) { owner.Running.Remove(c); return; }
                // Any other yielded value, such as a nested IEnumerator or Coroutine, is passed
                // over in the same step, where Unity waits for it to finish.
                if (c.Routine.Current == null) return;
            }
        }

        /// <summary>Runs frames of 0.02 s, at least a game second's worth, until no coroutine runs or the real time is up.</summary>
        public static void RunUntilIdle(float seconds = 5f)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            for (int frame = 0; frame < 60 || (DateTime.UtcNow < end && GameObject.All.SelectMany(g => g.Components).OfType<MonoBehaviour>().Any(m => m.Running.Count > 0)); frame++)
            {
                Tick(0.02f);
                System.Threading.Thread.Sleep(1);
            }
        }
    }

    /// <summary>No graphics device here: the process runs like a headless server.</summary>
    public static class SystemInfo
    {
        public static Rendering.GraphicsDeviceType graphicsDeviceType => Rendering.GraphicsDeviceType.Null;
    }

    public static class Time
    {
        public static float deltaTime { get; set; } = 0.02f;
        public static float time { get; set; }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        internal static void Raise(string text, LogType type) => logMessageReceived?.Invoke(text, "", type);
    }

    public class Logger { }

    public static class Debug
    {
        public static void Log(object message) { System.Console.WriteLine(message); Application.Raise(message?.ToString(), LogType.Log); }
        public static void LogWarning(object message) { System.Console.WriteLine(message); Application.Raise(message?.ToString(), LogType.Warning); }
        public static void LogError(object message) { System.Console.WriteLine(message); Application.Raise(message?.ToString(), LogType.Error); }
    }

    public enum KeyCode { None = 0, Return = 13, Escape = 27, Space = 32, F = 102, E = 101, LeftShift = 304, LeftControl = 306, LeftAlt = 308 }

    public static class Input
    {
        public static readonly HashSet<KeyCode> Held = new HashSet<KeyCode>();
        public static bool GetKey(KeyCode key) => Held.Contains(key);
        /// <summary>
        /// Reports true on every frame the key is held, where Unity reports it only on the first.
        /// </summary>
        public static bool GetKeyDown(KeyCode key) => Held.Contains(key);
    }

    public static class Random
    {
        private static readonly System.Random Rng = new System.Random();
        public static float value => (float)Rng.NextDouble();
        public static float Range(float min, float max) => min + (float)Rng.NextDouble() * (max - min);
        public static int Range(int min, int max) => Rng.Next(min, max);
    }

    public static class Mathf
    {
        public const float PI = (float)Math.PI;
        public static float Clamp(float v, float min, float max) => v < min ? min : v > max ? max : v;
        public static int Clamp(int v, int min, int max) => v < min ? min : v > max ? max : v;
        public static float Clamp01(float v) => Clamp(v, 0f, 1f);
        public static float Pow(float f, float p) => (float)Math.Pow(f, p);
        public static float Max(float a, float b) => Math.Max(a, b);
        public static int Max(int a, int b) => Math.Max(a, b);
        public static float Min(float a, float b) => Math.Min(a, b);
        public static int Min(int a, int b) => Math.Min(a, b);
        public static float Abs(float f) => Math.Abs(f);
        public static float Sqrt(float f) => (float)Math.Sqrt(f);
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
        public static float MoveTowards(float current, float target, float maxDelta) =>
            Math.Abs(target - current) <= maxDelta ? target : current + Math.Sign(target - current) * maxDelta;
        public static bool Approximately(float a, float b) => Math.Abs(b - a) < Math.Max(1E-06f * Math.Max(Math.Abs(a), Math.Abs(b)), 1E-45f * 8f);
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => new Vector2(0, 0);
        public static Vector2 one => new Vector2(1, 1);
        public static float Distance(Vector2 a, Vector2 b) => (float)Math.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y));
        public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 one => new Vector3(1, 1, 1);
        public static Vector3 up => new Vector3(0, 1, 0);
        public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);
        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static bool operator ==(Vector3 a, Vector3 b) => (a - b).magnitude < 1e-5f;
        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
        public override bool Equals(object o) => o is Vector3 v && v == this;
        public override int GetHashCode() => HashCode.Combine(x, y, z);
        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public static Quaternion identity => new Quaternion { w = 1 };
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
        public static Color clear => new Color(0, 0, 0, 0);
        public static Color white => new Color(1, 1, 1, 1);
        public static Color red => new Color(1, 0, 0, 1);
        public static Color Lerp(Color a, Color b, float t)
        {
            t = Mathf.Clamp01(t);
            return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
        }
    }

    public enum TextureFormat { RGBA32 = 4 }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp }

    public class Texture2D : Object
    {
        public int width { get; }
        public int height { get; }
        private readonly Color[] _pixels;
        public FilterMode filterMode { get; set; }
        public TextureWrapMode wrapMode { get; set; }
        public Texture2D(int width, int height, TextureFormat format = TextureFormat.RGBA32, bool mipChain = false)
        {
            this.width = width; this.height = height; _pixels = new Color[width * height];
        }
        /// <summary>
        /// Out-of-range coordinates are not clamped or repeated by wrapMode as in Unity; an x past
        /// the width lands in the next row.
        /// </summary>
        public void SetPixel(int x, int y, Color c) => _pixels[y * width + x] = c;
        public void Apply() { }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        /// <summary>
        /// rect and pivot are ignored; Unity cuts the sprite from that rect and centres it on that
        /// pivot.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture };
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) => new Sprite { texture = texture };
    }

    public class ParticleSystem : Component
    {
        public struct MainModule { public float startSize { get; set; } }
        /// <summary>
        /// Each read gives a fresh struct, so setting startSize has no effect, unlike Unity where
        /// it reaches the particle system.
        /// </summary>
        public MainModule main => new MainModule();
    }

    public struct LayerMask
    {
        /// <summary>
        /// Any name but "UI" gives 0; Unity gives the project's number for a defined layer and -1
        /// otherwise.
        /// </summary>
        public static int NameToLayer(string layerName) => layerName == "UI" ? 5 : 0;
    }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public int sortingOrder { get; set; }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
    }

    public class Image : Graphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public Sprite sprite { get; set; }
        public Type type { get; set; }
    }

    public class CanvasScaler : Behaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        public ScaleMode uiScaleMode { get; set; }
        public Vector2 referenceResolution { get; set; }
    }

    public class Toggle : Behaviour { public bool isOn { get; set; } }
    public class GraphicRaycaster : Behaviour { }
}

namespace UnityEngine.Rendering
{
    public class Volume : Behaviour { }
    public enum GraphicsDeviceType { Direct3D11 = 2, Null = 4, Vulkan = 21 }
}

namespace UnityEngine.Networking
{
    using System.Net.Http;

    public class UploadHandler { internal byte[] Data; internal string ContentType; public string contentType { get => ContentType; set => ContentType = value; } }
    public class UploadHandlerRaw : UploadHandler { public UploadHandlerRaw(byte[] data) { Data = data; } }
    public class DownloadHandler
    {
        public byte[] data { get; internal set; } = Array.Empty<byte>();
        public string text => System.Text.Encoding.UTF8.GetString(data);
    }
    public class DownloadHandlerBuffer : DownloadHandler { }

    public class UnityWebRequestAsyncOperation : YieldInstruction
    {
        internal System.Threading.Tasks.Task Task;
        public bool isDone => Task.IsCompleted;
    }

    /// <summary>Web request that really goes out through HttpClient.</summary>
    public class UnityWebRequest : IDisposable
    {
        /// <summary>
        /// Requests time out after 10 seconds; Unity's default timeout of 0 means none.
        /// </summary>
        private static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        public string url { get; set; }
        public string method { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public DownloadHandler downloadHandler { get; set; } = new DownloadHandlerBuffer();
        public Result result { get; private set; } = Result.InProgress;
        public long responseCode { get; private set; }
        public string error { get; private set; }
        private readonly Dictionary<string, string> _headers = new Dictionary<string, string>();

        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET");
        public static UnityWebRequest Post(string uri, string postData) =>
            new UnityWebRequest(uri, "POST") { uploadHandler = new UploadHandlerRaw(System.Text.Encoding.UTF8.GetBytes(postData ?? "")) { contentType = "application/x-www-form-urlencoded" } };
        public static UnityWebRequest Post(string uri, string postData, string contentType) =>
            new UnityWebRequest(uri, "POST") { uploadHandler = new UploadHandlerRaw(System.Text.Encoding.UTF8.GetBytes(postData ?? "")) { contentType = contentType } };
        public void SetRequestHeader(string name, string value) => _headers[name] = value;

        public UnityWebRequestAsyncOperation SendWebRequest() => new UnityWebRequestAsyncOperation { Task = Send() };

        private async System.Threading.Tasks.Task Send()
        {
            try
            {
                var req = new HttpRequestMessage(new HttpMethod(method), url);
                string contentType = null;
                foreach (var h in _headers)
                    if (h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) contentType = h.Value;
                    else req.Headers.TryAddWithoutValidation(h.Key, h.Value);
                if (uploadHandler != null)
                {
                    req.Content = new ByteArrayContent(uploadHandler.Data ?? Array.Empty<byte>());
                    req.Content.Headers.TryAddWithoutValidation("Content-Type", contentType ?? uploadHandler.ContentType ?? "application/octet-stream");
                }
                var resp = await Client.SendAsync(req);
                responseCode = (long)resp.StatusCode;
                downloadHandler.data = await resp.Content.ReadAsByteArrayAsync();
                result = resp.IsSuccessStatusCode ? Result.Success : Result.ProtocolError;
                if (!resp.IsSuccessStatusCode) error = "HTTP/1.1 " + responseCode;
            }
            catch (Exception e)
            {
                result = Result.ConnectionError;
                error = e.Message;
            }
        }

        public void Dispose() { }
    }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.UI.Graphic
    {
        public string text { get; set; } = "";
        public float fontSizeMax { get; set; }
        public bool richText { get; set; }
        public float fontSizeMin { get; set; }
    }
    public class TextMeshProUGUI : TMP_Text { }
}
