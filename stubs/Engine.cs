// Stand-in for the Unity engine's runtime (UnityEngine, UnityEngine.SceneManagement): objects, components,
// messages, coroutines, scenes, time, the physics step and input, driven frame by frame by a host (example/).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    // The host's side of the engine: scenes, frames, input and the collision and trigger events it delivers.
    public static class Engine
    {
        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<Routine> routines = new List<Routine>();
        internal static List<Object> doomed = new List<Object>();
        internal static bool building;
        internal static double now, real;
        static double owed;
        static string sceneToLoad;
        static Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        public static string Scene;
        public static List<string> Labels = new List<string>();

        public static void Reset(bool keepPrefs = false)
        {
            objects.Clear(); routines.Clear(); doomed.Clear(); scenes.Clear(); Labels.Clear();
            building = false; sceneToLoad = Scene = null;
            now = real = owed = 0;
            Time.frameCount = 0; Time.timeScale = 1; Time.fixedDeltaTime = 0.02f; Time.deltaTime = 0;
            Input.held = false; Input.mousePosition = Vector3.zero;
            Random.random = new System.Random(0);
            PlayerPrefs.data = null;
            QualitySettings.SetQualityLevel(0);
            if (!keepPrefs) File.Delete(PlayerPrefs.path);
        }

        public static void RegisterScene(string name, Action build) => scenes[name] = build;

        internal static void LoadScene(string name) => sceneToLoad = name;

        public static IEnumerable<GameObject> Objects => objects.Where(o => !o.destroyed);

        public static IEnumerable<T> Live<T>() => Objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<T>());

        public static void Press(Vector3 at) { Input.held = true; Input.mousePosition = at; Input.downFrame = Time.frameCount + 1; }

        public static void Release() => Input.held = false;

        public static void Run(float seconds)
        {
            for (int n = (int)Math.Round(seconds / 0.02); n > 0; n--) Frame();
        }

        public static void Frame()
        {
            Time.frameCount++;
            Time.unscaledDeltaTime = 0.02f;
            Time.deltaTime = 0.02f * Time.timeScale;
            real += 0.02;
            now += Time.deltaTime;
            Each(b => { if (!b.started && b.enabled) { b.started = true; Call(b, "Start"); } });
            owed += Time.deltaTime;
            while (Time.fixedDeltaTime > 0 && owed >= Time.fixedDeltaTime - 1e-6)
            {
                owed -= Time.fixedDeltaTime;
                Each(b => { if (b.started && b.enabled) Call(b, "FixedUpdate"); });
                foreach (var body in Live<Rigidbody>().ToArray()) body.Step(Time.fixedDeltaTime);
                Resume(r => r.wait is WaitForFixedUpdate, false);
            }
            Each(b => { if (b.started && b.enabled) Call(b, "Update"); });
            Resume(Ready, true);
            Each(b => { if (b.started && b.enabled) Call(b, "LateUpdate"); });
            Labels.Clear();
            Each(b => { if (b.started && b.enabled) Call(b, "OnGUI"); });
            Resume(r => r.wait is WaitForEndOfFrame, false);
            foreach (var o in doomed.ToArray()) Kill(o);
            doomed.Clear();
            if (sceneToLoad != null)
            {
                string name = sceneToLoad;
                sceneToLoad = null;
                foreach (var go in Objects.Where(o => o.transform.parent == null && !o.keep).ToArray()) Kill(go);
                Build(name);
            }
            objects.RemoveAll(o => o.destroyed);
        }

        // Calls a message such as OnCollisionEnter or OnTriggerEnter on every script of the object, enabled or not.
        public static void Send(GameObject go, string message, object arg)
        {
            foreach (var b in go.components.OfType<MonoBehaviour>().ToArray())
                if (!b.destroyed) Call(b, message, arg);
        }

        // Turns a built object into an asset: out of the scene, no messages, a source for Instantiate.
        public static GameObject Prefab(GameObject go)
        {
            go.asset = true;
            objects.Remove(go);
            foreach (Transform child in go.transform.children) Prefab(child.gameObject);
            return go;
        }

        static void Build(string name)
        {
            Scene = name;
            building = true;
            try { scenes[name](); }
            finally { building = false; }
            foreach (var go in objects.ToArray()) Wake(go, false);
        }

        static void Each(Action<MonoBehaviour> act)
        {
            foreach (var go in objects.ToArray())
                foreach (var c in go.components.ToArray())
                    if (c is MonoBehaviour b && !b.destroyed && go.activeInHierarchy) act(b);
        }

        internal static void Wake(GameObject go, bool tree)
        {
            if (building || go.asset || go.destroyed || !go.activeInHierarchy) return;
            foreach (var b in go.components.OfType<MonoBehaviour>().ToArray())
                if (!b.awoken && !b.destroyed) { b.awoken = true; Call(b, "Awake"); }
            if (tree) foreach (var child in go.transform.children.ToArray()) Wake(child.gameObject, true);
        }

        internal static MethodInfo Method(Type type, string name)
        {
            if (!methods.TryGetValue((type, name), out var m))
            {
                for (var t = type; m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).FirstOrDefault(x => x.Name == name);
                methods[(type, name)] = m;
            }
            return m;
        }

        internal static object Call(MonoBehaviour b, string name, object arg = null)
        {
            var m = Method(b.GetType(), name);
            if (m == null) return null;
            try { return m.Invoke(b, m.GetParameters().Length == 0 ? null : new[] { arg }); }
            catch (TargetInvocationException e) { Fail(b.GetType().Name + "." + name, e.InnerException); return null; }
        }

        internal static void Fail(string where, Exception e) => Console.WriteLine("Exception in " + where + ": " + e.GetType().Name + ": " + e.Message);

        internal static Coroutine StartRoutine(MonoBehaviour owner, IEnumerator it, string name)
        {
            var r = new Routine { owner = owner, it = it, name = name };
            Step(r);
            if (!r.done) routines.Add(r);
            return new Coroutine();
        }

        internal static void Stop(MonoBehaviour owner, string name)
        {
            foreach (var r in routines) if (r.owner == owner && (name == null || r.name == name)) r.done = true;
        }

        static void Step(Routine r)
        {
            r.frame = Time.frameCount;
            try { r.done = !r.it.MoveNext(); }
            catch (Exception e) { Fail("coroutine " + r.name, e); r.done = true; }
            if (r.done) return;
            r.wait = r.it.Current;
            if (r.wait is WaitForSeconds w) r.until = now + w.seconds;
            if (r.wait is WaitForSecondsRealtime wr) r.until = real + wr.seconds;
        }

        static bool Ready(Routine r) => r.wait switch
        {
            WaitForSeconds _ => now >= r.until - 1e-6,
            WaitForSecondsRealtime _ => real >= r.until - 1e-6,
            CustomYieldInstruction c => !c.keepWaiting,
            WaitForFixedUpdate _ => false,
            WaitForEndOfFrame _ => false,
            _ => true
        };

        static void Resume(Func<Routine, bool> ready, bool nextFrame)
        {
            foreach (var r in routines.ToArray())
            {
                if (r.owner != null && (r.owner.destroyed || !r.owner.gameObject.activeInHierarchy)) r.done = true;
                if (!r.done && (!nextFrame || r.frame < Time.frameCount) && ready(r)) Step(r);
            }
            routines.RemoveAll(r => r.done);
        }

        internal static IEnumerator Later(MonoBehaviour b, string name, float seconds)
        {
            yield return new WaitForSeconds(seconds);
            Call(b, name);
        }

        internal static void Deactivated()
        {
            foreach (var r in routines) if (r.owner != null && !r.owner.gameObject.activeInHierarchy) r.done = true;
        }

        static void Kill(Object o)
        {
            if (o.destroyed) return;
            if (o is GameObject go)
            {
                go.transform.SetParent(null, false);
                KillTree(go);
            }
            else if (o is Component c)
            {
                c.destroyed = true;
                c.gameObject.components.Remove(c);
            }
        }

        static void KillTree(GameObject go)
        {
            go.destroyed = true;
            foreach (var c in go.components) c.destroyed = true;
            foreach (Transform child in go.transform.children) KillTree(child.gameObject);
        }

        internal static GameObject Clone(GameObject source, Transform parent)
        {
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var copy = CopyTree(source, parent, map);
            foreach (var c in map.Values.OfType<Component>())
                for (var t = c.GetType(); t != typeof(Component); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (typeof(Object).IsAssignableFrom(f.FieldType) && f.GetValue(c) is object v && map.TryGetValue(v, out var m)) f.SetValue(c, m);
            copy.name = source.name + "(Clone)";
            Wake(copy, true);
            return copy;
        }

        static GameObject CopyTree(GameObject source, Transform parent, Dictionary<object, object> map)
        {
            var go = new GameObject(source.name) { tag = source.tag, layer = source.layer, activeSelf = source.activeSelf };
            map[source] = go;
            map[source.transform] = go.transform;
            go.transform.localPosition = source.transform.localPosition;
            go.transform.localScale = source.transform.localScale;
            go.transform.rotation = source.transform.rotation;
            go.transform.SetParent(parent, false);
            foreach (var c in source.components.Where(c => !(c is Transform)))
            {
                var k = c.Copy();
                k.gameObject = go;
                go.components.Add(k);
                map[c] = k;
            }
            foreach (Transform child in source.transform.children) CopyTree(child.gameObject, go.transform, map);
            return go;
        }
    }

    class Routine
    {
        public MonoBehaviour owner;
        public IEnumerator it;
        public string name;
        public object wait;
        public double until;
        public int frame;
        public bool done;
    }

    public class Coroutine { }

    public class YieldInstruction { }

    public class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class WaitForSecondsRealtime : YieldInstruction
    {
        internal float seconds;
        public WaitForSecondsRealtime(float seconds) { this.seconds = seconds; }
    }

    public class WaitForFixedUpdate : YieldInstruction { }

    public class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction
    {
        public abstract bool keepWaiting { get; }
    }

    public class WaitUntil : CustomYieldInstruction
    {
        Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }

    public class Object
    {
        internal bool destroyed;
        public virtual string name { get; set; }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
        public override int GetHashCode() => base.GetHashCode();

        public static void Destroy(Object o)
        {
            if (!(o is null)) Engine.doomed.Add(o);
        }

        public static void DestroyObject(Object o) => Destroy(o);

        public static void DontDestroyOnLoad(Object o)
        {
            // Marks the topmost ancestor to survive scene loads, whereas Unity applies
            // DontDestroyOnLoad only to root objects and warns for the others.
            var t = (o as GameObject ?? ((Component)o).gameObject).transform;
            while (t.parent != null) t = t.parent;
            t.gameObject.keep = true;
        }

        public static GameObject Instantiate(GameObject original, Transform parent) => Engine.Clone(original, parent);

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation, Transform parent = null)
        {
            var go = Engine.Clone(original, parent);
            go.transform.position = position;
            go.transform.rotation = rotation;
            return go;
        }
    }

    public class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        internal bool asset, keep;
        public string tag = "Untagged";
        public int layer;
        /// <summary>
        /// A public field here; in Unity, activeSelf is read-only and only SetActive changes it.
        /// </summary>
        public bool activeSelf = true;
        public Transform transform { get; }

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            Engine.objects.Add(this);
        }

        public GameObject gameObject => this;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (activeSelf == value) return;
            activeSelf = value;
            if (value) Engine.Wake(this, true);
            else Engine.Deactivated();
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var c = new T { gameObject = this };
            components.Add(c);
            Engine.Wake(this, false);
            return c;
        }

        public bool CompareTag(string t) => tag == t;
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public Component[] GetComponents(Type type) => components.Where(type.IsInstanceOfType).ToArray();
        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>()
        {
            var found = new List<T>();
            if (activeInHierarchy) Collect(this, found);
            return found.ToArray();
        }

        static void Collect<T>(GameObject go, List<T> found)
        {
            found.AddRange(go.components.OfType<T>());
            foreach (Transform child in go.transform.children)
                if (child.gameObject.activeSelf) Collect(child.gameObject, found);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public Component[] GetComponents(Type type) => gameObject.GetComponents(type);
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
        public bool CompareTag(string t) => gameObject.tag == t;
        internal virtual Component Copy() => (Component)MemberwiseClone();
    }

    // Translation-only hierarchy: the world position is the parent's plus the local one.
    public class Transform : Component
    {
        internal List<Transform> children = new List<Transform>();
        Transform parentTransform;
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;
        public Quaternion rotation;

        public Transform parent => parentTransform;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.position + localPosition;
            set => localPosition = parent == null ? value : value - parent.position;
        }

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            var world = position;
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
            if (worldPositionStays) position = world;
        }

        /// <summary>
        /// Adds the angles to the Euler angles, whereas Unity composes the rotation in local space.
        /// </summary>
        public void Rotate(float x, float y, float z) => rotation.eulerAngles += new Vector3(x, y, z);

        /// <summary>
        /// Ignores rotation and every parent's scale and applies only this transform's own
        /// localScale, unlike Unity's full local-to-world transform.
        /// </summary>
        public Vector3 TransformPoint(float x, float y, float z) => position + new Vector3(x * localScale.x, y * localScale.y, z * localScale.z);

        internal override Component Copy()
        {
            var t = (Transform)base.Copy();
            t.children = new List<Transform>();
            t.parentTransform = null;
            return t;
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartRoutine(this, routine, null);

        public Coroutine StartCoroutine(string methodName) =>
            Engine.StartRoutine(this, (IEnumerator)Engine.Method(GetType(), methodName).Invoke(this, null), methodName);

        public void StopCoroutine(string methodName) => Engine.Stop(this, methodName);
        public void StopAllCoroutines() => Engine.Stop(this, null);
        public void Invoke(string methodName, float time) => StartCoroutine(Engine.Later(this, methodName, time));

        internal override Component Copy()
        {
            var b = (MonoBehaviour)base.Copy();
            b.awoken = b.started = false;
            return b;
        }
    }

    public static class Time
    {
        /// <summary>
        /// Engine.Frame sets deltaTime to a fixed 0.02 s times timeScale and unscaledDeltaTime to
        /// 0.02 s. Unity instead measures each frame's real length.
        /// </summary>
        public static float timeScale = 1, fixedDeltaTime = 0.02f, deltaTime, unscaledDeltaTime;
        public static int frameCount;
        public static float time => (float)Engine.now;
        public static float realtimeSinceStartup => (float)Engine.real;
    }

    public static class Input
    {
        internal static bool held;
        internal static int downFrame;
        /// <summary>
        /// A settable field here so the host can move the pointer; in Unity, mousePosition is a
        /// read-only property.
        /// </summary>
        public static Vector3 mousePosition;
        /// <summary>
        /// The button number is ignored: one pointer is either held or not, whereas Unity reports
        /// each mouse button separately.
        /// </summary>
        public static bool GetMouseButton(int button) => held;
        /// <summary>
        /// Also ignores the button. It is true only in the frame numbered downFrame, which
        /// Engine.Press sets to the next frame.
        /// </summary>
        public static bool GetMouseButtonDown(int button) => held && downFrame == Time.frameCount;
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1080 by 1920, unlike Unity, which reports the actual screen or window size.
        /// </summary>
        public static int width => 1080;
        public static int height => 1920;
        /// <summary>
        /// An empty body, whereas Unity changes the resolution. The width and height above never
        /// change.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen, int refreshRate) { }
    }

    public static class PlayerPrefs
    {
        public static string path = Environment.GetEnvironmentVariable("PLAYER_PREFS") ?? "PlayerPrefs.txt";
        internal static Dictionary<string, string> data;

        static Dictionary<string, string> Data
        {
            get
            {
                if (data != null) return data;
                data = new Dictionary<string, string>();
                if (File.Exists(path))
                    foreach (var line in File.ReadAllLines(path))
                        data[line.Substring(0, line.IndexOf('='))] = line.Substring(line.IndexOf('=') + 1);
                return data;
            }
        }

        public static int GetInt(string key, int defaultValue = 0) => Data.TryGetValue(key, out var v) ? int.Parse(v) : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Data.TryGetValue(key, out var v) ? v : defaultValue;
        public static void SetInt(string key, int value) => SetString(key, value.ToString());

        public static void SetString(string key, string value)
        {
            Data[key] = value;
            // Every set rewrites the whole file as key=value lines, whereas Unity keeps changes
            // until PlayerPrefs.Save is called or the application quits.
            File.WriteAllLines(path, Data.Select(p => p.Key + "=" + p.Value));
        }
    }

    public static class Resources
    {
        /// <summary>
        /// The type argument is ignored. This stub only finds a .csv or .txt file under a Resources
        /// folder beside the program and returns it as a TextAsset, or null. Unity instead loads an
        /// asset of the requested type from the project's Resources folders.
        /// </summary>
        public static Object Load(string path, Type type)
        {
            foreach (var ext in new[] { ".csv", ".txt" })
            {
                var file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ext);
                if (File.Exists(file)) return new TextAsset { text = File.ReadAllText(file) };
            }
            return null;
        }
    }

    public class TextAsset : Object
    {
        public string text;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(string name) => Engine.LoadScene(name);
    }
}
