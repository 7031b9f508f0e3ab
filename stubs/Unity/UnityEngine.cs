// Stand-in for the Unity engine (UnityEngine), not Unity itself: only the members that the game's scripts call,
// written from their calls, and the small frame loop of Engine that runs them. Android calls and URLs are only reported.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine {
    public class Object {
        public string name;
        internal bool destroyed;

        // as in the engine, a destroyed object equals null
        public static bool operator ==(Object a, Object b) => a is null || a.destroyed ? b is null || b.destroyed : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);

        /// <summary>
        /// Copies only the top object's components, shallowly, and no children, and passing a
        /// component throws on the cast; Unity clones the whole hierarchy and accepts components.
        /// </summary>
        public static Object Instantiate(Object original) {
            var copy = new GameObject(original.name);
            foreach (var c in ((GameObject)original).components.Where(c => c is not Transform)) copy.Attach((Component)c.MemberwiseClone());
            return copy;
        }

        /// <summary>
        /// Takes effect at once and leaves child objects alive; Unity's Destroy waits until the end
        /// of the frame and also destroys the children.
        /// </summary>
        public static void Destroy(Object obj) {
            if (obj is null || obj.destroyed) return;
            if (obj is GameObject go) {
                foreach (var c in go.components.ToArray()) Destroy(c);
                Engine.objects.Remove(go);
            }
            else if (obj is Component c) {
                if (c is MonoBehaviour m && c.gameObject.activeInHierarchy) m.Disable();
                c.gameObject.components.Remove(c);
            }
            obj.destroyed = true;
        }

        public static void DestroyImmediate(Object obj) => Destroy(obj);

        public static void DontDestroyOnLoad(Object target) => ((target as Component)?.gameObject ?? (GameObject)target).kept = true;
    }

    public class GameObject : Object {
        internal List<Component> components = new List<Component>();
        internal bool kept;
        bool active = true;
        public string tag;
        public Transform transform;

        public GameObject(string name = "GameObject") {
            this.name = name;
            Engine.objects.Add(this);
            transform = AddComponent<Transform>();
        }

        public GameObject gameObject => this;
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        /// <summary>
        /// Inactive children are searched too; Unity skips inactive objects here by default.
        /// </summary>
        public T GetComponentInChildren<T>() {
            var found = GetComponent<T>();
            foreach (var child in transform.children) if (found == null) found = child.gameObject.GetComponentInChildren<T>();
            return found;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type) {
            foreach (RequireComponent required in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (!components.Any(required.type.IsInstanceOfType)) AddComponent(required.type);
            return Attach((Component)Activator.CreateInstance(type));
        }

        internal Component Attach(Component c) {
            c.gameObject = this;
            components.Add(c);
            if (c is MonoBehaviour m && activeInHierarchy) m.Enable();
            return c;
        }

        /// <summary>
        /// Only this object's own behaviours get OnEnable or OnDisable; Unity also sends them to
        /// the behaviours of its active children.
        /// </summary>
        public void SetActive(bool value) {
            if (active == value) return;
            active = value;
            foreach (var m in components.OfType<MonoBehaviour>().ToArray()) if (value) m.Enable(); else m.Disable();
        }

        public static GameObject FindGameObjectWithTag(string tag) => Engine.objects.FirstOrDefault(o => o.tag == tag && o.activeInHierarchy);
    }

    public class Component : Object {
        public GameObject gameObject;
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
    }

    public class Transform : Component {
        /// <summary>
        /// A plain field: moving a parent leaves its children where they are, unlike Unity's world
        /// position, which follows the parent.
        /// </summary>
        public Vector3 position;
        public Transform parent;
        internal List<Transform> children = new List<Transform>();

        /// <summary>
        /// A null parent throws here, and the old parent keeps this child in its list; Unity
        /// detaches the child on null and moves it between parents.
        /// </summary>
        public void SetParent(Transform p) {
            parent = p;
            p.children.Add(this);
        }

        public Transform GetChild(int index) => children[index];
    }

    public class Behaviour : Component {
        /// <summary>
        /// Setting it calls neither OnEnable nor OnDisable, unlike Unity.
        /// </summary>
        public bool enabled = true;
    }

    // Awake, OnEnable, Start, Update, OnDisable and OnApplicationFocus are private methods found by name, as the engine finds them
    public class MonoBehaviour : Behaviour {
        class Routine {
            public Stack<IEnumerator> stack = new Stack<IEnumerator>();
            public Func<bool> ready;
        }

        List<Routine> routines = new List<Routine>();
        bool awake;
        internal bool started;

        internal bool Live => !destroyed && enabled && gameObject.activeInHierarchy;

        public void StartCoroutine(IEnumerator routine) {
            var r = new Routine();
            r.stack.Push(routine);
            routines.Add(r);
            Step(r);
        }

        public void StopAllCoroutines() => routines.Clear();

        internal void StepAll() {
            foreach (var r in routines.ToArray()) if (routines.Contains(r) && (r.ready == null || r.ready())) Step(r);
        }

        void Step(Routine r) {
            while (r.stack.Count > 0) {
                var top = r.stack.Peek();
                if (!top.MoveNext()) { r.stack.Pop(); continue; }
                if (top.Current is IEnumerator inner) { r.stack.Push(inner); continue; }
                // Anything else yielded, WaitForEndOfFrame included, resumes in the next frame
                // after Update; Unity resumes WaitForEndOfFrame at the end of the same frame.
                r.ready = top.Current switch {
                    WaitForSeconds w => Until(Time.time + w.seconds),
                    WaitUntil u => u.predicate,
                    _ => null,
                };
                return;
            }
            routines.Remove(r);
        }

        static Func<bool> Until(float end) => () => Time.time >= end;

        internal void Send(string method, params object[] args) =>
            GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, args, null);

        internal void Enable() {
            if (!awake) { awake = true; Send("Awake"); }
            Send("OnEnable");
        }

        internal void Disable() {
            routines.Clear();
            Send("OnDisable");
        }
    }

    // the host's side: scenes registered by name, frames, taps and the app's focus
    public static class Engine {
        internal static List<GameObject> objects = new List<GameObject>();
        internal static Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        internal static string scene = "";
        public const float frame = 0.02f;

        public static void AddScene(string name, Action build) => scenes[name] = build;

        /// <summary>
        /// The scene is built during the call; Unity's SceneManager.LoadScene completes in the next
        /// frame.
        /// </summary>
        internal static void LoadScene(string name) {
            foreach (var o in objects.ToArray()) if (!o.kept) Object.Destroy(o);
            scene = name;
            scenes[name]();
        }

        public static void Run(float seconds) {
            for (float t = 0; t < seconds; t += frame) Frame();
        }

        public static void Tap() {
            Input.down = true;
            Frame();
            Input.down = false;
            Input.up = true;
            Frame();
            Input.up = false;
        }

        public static void Focus(bool focus) {
            foreach (var m in Live()) m.Send("OnApplicationFocus", focus);
        }

        public static void Clear() {
            foreach (var o in objects.ToArray()) Object.Destroy(o);
            Time.timeScale = 1;
            scene = "";
        }

        static MonoBehaviour[] Live() => objects.ToArray().SelectMany(o => o.components.OfType<MonoBehaviour>()).Where(m => m.Live).ToArray();

        static void Frame() {
            Time.time += frame * Time.timeScale;
            foreach (var m in Live()) if (!m.started && m.Live) { m.started = true; m.Send("Start"); }
            foreach (var m in Live()) if (m.Live) m.Send("Update");
            foreach (var m in Live()) if (m.Live) m.StepAll();
        }
    }

    /// <summary>
    /// Equality is exact, field by field; Unity's == on Vector3 counts vectors within about 1e-5 of
    /// each other as equal.
    /// </summary>
    public record struct Vector3(float x, float y, float z) {
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) {
            t = Math.Clamp(t, 0, 1);
            return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
        }
    }

    public class Sprite : Object { }

    public class SpriteRenderer : Component {
        public Sprite sprite;
    }

    public class TextAsset : Object {
        public string text;
    }

    public class AudioClip : Object { }

    // a disabled source plays nothing; oneShot is the last one-shot sound played, for the host
    public class AudioSource : Behaviour {
        public AudioClip clip;
        public AudioClip oneShot;
        bool playing;

        public bool isPlaying => playing && enabled;
        public void Play() => playing = enabled;
        public void Pause() => playing = false;
        public void Stop() => playing = false;

        public void PlayOneShot(AudioClip clip) {
            if (enabled) oneShot = clip;
        }
    }

    public static class Time {
        public static float timeScale = 1;
        public static float time { get; internal set; }
    }

    public static class Input {
        internal static bool down, up;
        public static bool GetMouseButtonDown(int button) => down;
        public static bool GetMouseButtonUp(int button) => up;
    }

    public class WaitForSeconds(float seconds) {
        internal float seconds = seconds;
    }

    public class WaitForEndOfFrame { }

    public class WaitUntil(Func<bool> predicate) {
        internal Func<bool> predicate = predicate;
    }

    // an image under the build's Resources/ comes back as a sprite prefab, a text file as a TextAsset
    public static class Resources {
        public static Object Load(string path) {
            var dir = Path.GetDirectoryName(Path.Combine(AppContext.BaseDirectory, "Resources", path));
            var file = Directory.Exists(dir) ? Directory.GetFiles(dir, Path.GetFileName(path) + ".*").FirstOrDefault() : null;
            if (file == null) return null;
            if (file.EndsWith(".png")) {
                var prefab = new GameObject(path);
                prefab.AddComponent<SpriteRenderer>().sprite = new Sprite { name = path };
                return prefab;
            }
            return new TextAsset { name = path, text = File.ReadAllText(file) };
        }

        /// <summary>
        /// The type is ignored here; Unity returns only an asset of that type.
        /// </summary>
        public static Object Load(string path, Type systemTypeInstance) => Load(path);
    }

    public static class Application {
        static string dataPath;
        public static string identifier, companyName, productName;
        public static event Action<string> logMessageReceived;

        public static string persistentDataPath {
            get => dataPath ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), companyName + "", productName + "");
            set => dataPath = value;
        }

        public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");

        public static void OpenURL(string url) => Debug.Log("OpenURL " + url);

        internal static void Log(string message) {
            Console.WriteLine(message);
            logMessageReceived?.Invoke(message);
        }
    }

    public static class Debug {
        public static void Log(object message) => Application.Log(message + "");
        public static void LogError(object message) => Application.Log("Error: " + message);
    }

    // public fields only, as in the engine; the work is System.Text.Json's
    public static class JsonUtility {
        static JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };

        /// <summary>
        /// DeclaredOnly skips inherited public fields, which Unity's JsonUtility also serializes.
        /// </summary>
        static FieldInfo[] Fields(object obj) => obj.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);

        public static string ToJson(object obj) => JsonSerializer.Serialize(Fields(obj).ToDictionary(f => f.Name, f => f.GetValue(obj)), options);

        public static void FromJsonOverwrite(string json, object objectToOverwrite) {
            var root = JsonDocument.Parse(json).RootElement;
            foreach (var f in Fields(objectToOverwrite))
                if (root.TryGetProperty(f.Name, out var value)) f.SetValue(objectToOverwrite, value.Deserialize(f.FieldType, options));
        }
    }

    public class HeaderAttribute(string header) : Attribute { }

    public class RequireComponent(Type requiredComponent) : Attribute {
        public Type type = requiredComponent;
    }

    public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

    // no Android device here: each call only reports the Java class, the method and its arguments
    public class AndroidJavaObject(string className, params object[] args) {
        public void Call(string methodName, params object[] args) => Report(methodName, args);
        public T Call<T>(string methodName, params object[] args) => Report<T>(methodName, args);
        public void CallStatic(string methodName, params object[] args) => Report(methodName, args);
        public T CallStatic<T>(string methodName, params object[] args) => Report<T>(methodName, args);
        public T GetStatic<T>(string fieldName) => Report<T>(fieldName, []);

        T Report<T>(string member, object[] args) {
            Report(member, args);
            return (T)(typeof(T) == typeof(string) ? member : (object)new AndroidJavaObject(className + "." + member));
        }

        void Report(string member, object[] args) => Debug.Log("Android " + className + "." + member + "(" + string.Join(", ", args) + ")");

        public override string ToString() => className;
    }

    public class AndroidJavaClass(string className) : AndroidJavaObject(className) { }
}
