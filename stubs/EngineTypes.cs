// Stand-in for the Unity engine's value types, built-in components and services (UnityEngine, UnityEngine.UI,
// UnityEngine.Events, UnityEngine.EventSystems, TMPro): only what the game's scripts and the host use.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Http;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => new Vector2(0, 0);
        public static Vector2 up => new Vector2(0, 1);
        public static Vector2 right => new Vector2(1, 0);
        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
        public static Vector2 operator *(float d, Vector2 a) => a * d;
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z = 0) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 one => new Vector3(1, 1, 1);
        public static Vector3 up => new Vector3(0, 1, 0);
        public static Vector3 down => new Vector3(0, -1, 0);
        public static Vector3 right => new Vector3(1, 0, 0);
        public static Vector3 forward => new Vector3(0, 0, 1);
        public static Vector3 back => new Vector3(0, 0, -1);
        public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);
        public Vector3 normalized => magnitude > 1e-5f ? this / magnitude : zero;
        public static Vector3 ClampMagnitude(Vector3 v, float max) => v.magnitude > max ? v.normalized * max : v;
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator *(float d, Vector3 a) => a * d;
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:0.00}, {1:0.00}, {2:0.00})", x, y, z);
    }

    // Rotation kept as Euler angles, enough for Rotate and for copying rotations around.
    public struct Quaternion
    {
        public Vector3 eulerAngles;
        public static Quaternion identity => new Quaternion();
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new Color(1, 1, 1);
        public static Color red => new Color(1, 0, 0);
        public static Color Lerp(Color x, Color y, float t) => new Color(x.r + (y.r - x.r) * t, x.g + (y.g - x.g) * t, x.b + (y.b - x.b) * t, x.a + (y.a - x.a) * t);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "RGBA({0:0.000}, {1:0.000}, {2:0.000}, {3:0.000})", r, g, b, a);
    }

    public static class ColorUtility
    {
        /// <summary>
        /// Only "#RGB", "#RGBA", "#RRGGBB" and "#RRGGBBAA" parse here, each hex digit doubled in
        /// the short forms. Any string without a leading '#' fails, unlike Unity, which also
        /// accepts color names such as "red".
        /// </summary>
        public static bool TryParseHtmlString(string s, out Color color)
        {
            color = new Color(0, 0, 0, 0);
            if (string.IsNullOrEmpty(s) || s[0] != '#') return false;
            string hex = s.Substring(1);
            if (hex.Length == 3 || hex.Length == 4) hex = string.Concat(Array.ConvertAll(hex.ToCharArray(), c => c + "" + c));
            if (hex.Length == 6) hex += "FF";
            if (hex.Length != 8 || !uint.TryParse(hex, NumberStyles.AllowHexSpecifier, null, out var v)) return false;
            color = new Color((v >> 24) / 255f, (v >> 16 & 255) / 255f, (v >> 8 & 255) / 255f, (v & 255) / 255f);
            return true;
        }
    }

    public static class Mathf
    {
        public const float Epsilon = float.Epsilon;
        public const float Deg2Rad = (float)(Math.PI / 180);
        public static float Abs(float f) => Math.Abs(f);
        public static int Abs(int i) => Math.Abs(i);
        public static float Sin(float f) => (float)Math.Sin(f);
        public static float Cos(float f) => (float)Math.Cos(f);
        public static float Sqrt(float f) => (float)Math.Sqrt(f);
        public static float Clamp(float v, float min, float max) => v < min ? min : v > max ? max : v;
    }

    public static class Random
    {
        /// <summary>
        /// Seeded with a fixed 0, so every run draws the same sequence, unlike Unity, which seeds
        /// its generator differently at each start.
        /// </summary>
        internal static System.Random random = new System.Random(0);
        public static int Range(int min, int max) => min >= max ? min : random.Next(min, max);
        public static float Range(float min, float max) => min + (float)random.NextDouble() * (max - min);
    }

    public struct Bounds
    {
        public Vector3 size;
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
        public Vector3 GetPoint(float distance) => origin + direction * distance;
    }

    public struct Plane
    {
        Vector3 normal;
        float distance;

        public Plane(Vector3 inNormal, Vector3 inPoint)
        {
            normal = inNormal.normalized;
            distance = -(normal.x * inPoint.x + normal.y * inPoint.y + normal.z * inPoint.z);
        }

        public bool Raycast(Ray ray, out float enter)
        {
            float along = normal.x * ray.direction.x + normal.y * ray.direction.y + normal.z * ray.direction.z;
            float from = -(normal.x * ray.origin.x + normal.y * ray.origin.y + normal.z * ray.origin.z) - distance;
            enter = Math.Abs(along) < 1e-6f ? 0 : from / along;
            return enter > 0;
        }
    }

    public struct LayerMask
    {
        /// <summary>
        /// Only these three names are known. Any other name gives -1, even one that a Unity project
        /// defines as a layer.
        /// </summary>
        public static int NameToLayer(string layerName) => layerName switch { "Default" => 0, "Obstacle" => 8, "Outsiders" => 9, _ => -1 };
    }

    public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
    public enum SystemLanguage { English }
    public enum TextAnchor { UpperLeft }

    public class Material : Object
    {
        Dictionary<string, Color> colors = new Dictionary<string, Color>();
        /// <summary>
        /// This field is kept apart from the SetColor dictionary, so SetColor never changes it,
        /// unlike Unity, where color reads and writes the material's main color property.
        /// </summary>
        public Color color = Color.white;
        public void SetColor(string property, Color value) => colors[property] = value;
        public Color GetColor(string property) => colors.TryGetValue(property, out var c) ? c : Color.white;
    }

    public class PhysicMaterial : Object { }

    public class Sprite : Object { }

    public class Renderer : Component
    {
        public Material material;
        public Bounds bounds;
    }

    public class MeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        public Color color = Color.white;
    }

    public class Collider : Component
    {
        public PhysicMaterial material;
        public bool isTrigger;
        public Bounds bounds;
    }

    public class Collider2D : Component
    {
        public Bounds bounds;
    }

    public class Collision
    {
        public Collision(GameObject other) { gameObject = other; }
        public GameObject gameObject { get; }
        public Transform transform => gameObject.transform;
        public Collider collider => gameObject.GetComponent<Collider>();
    }

    // No gravity and no collision detection: a step moves to the MovePosition target, then by the velocity, then drags.
    public class Rigidbody : Component
    {
        Vector3? target;
        public Vector3 velocity, angularVelocity;
        public float drag, angularDrag, mass = 1;

        public Vector3 position { get => transform.position; set => transform.position = value; }
        public void MovePosition(Vector3 position) => target = position;

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            float dt = Time.fixedDeltaTime;
            velocity += mode == ForceMode.Force ? force * dt / mass : mode == ForceMode.Acceleration ? force * dt : mode == ForceMode.Impulse ? force / mass : force;
        }

        internal void Step(float dt)
        {
            if (target.HasValue) transform.position = target.Value;
            target = null;
            transform.position += velocity * dt;
            velocity *= Mathf.Clamp(1 - drag * dt, 0, 1);
            angularVelocity *= Mathf.Clamp(1 - angularDrag * dt, 0, 1);
        }
    }

    // Orthographic only; Camera.main is the enabled camera tagged MainCamera.
    public class Camera : Behaviour
    {
        public float orthographicSize = 5;
        public Color backgroundColor;
        public float aspect => (float)Screen.width / Screen.height;

        public static Camera main
        {
            get
            {
                foreach (var c in Engine.Live<Camera>()) if (c.enabled && c.CompareTag("MainCamera")) return c;
                return null;
            }
        }

        public Vector3 ViewportToWorldPoint(Vector3 v)
        {
            var p = transform.position;
            return new Vector3(p.x + (v.x - 0.5f) * 2 * orthographicSize * aspect, p.y + (v.y - 0.5f) * 2 * orthographicSize, p.z + v.z);
        }

        public Ray ScreenPointToRay(Vector3 pos) => new Ray(ViewportToWorldPoint(new Vector3(pos.x / Screen.width, pos.y / Screen.height)), Vector3.forward);
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying;
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
        /// <summary>
        /// The body is empty, so no particles are removed, unlike Unity's Clear.
        /// </summary>
        public void Clear() { }
    }

    public class TextMesh : Component
    {
        public string text = "";
        public Color color = Color.white;
    }

    public class GUIStyleState
    {
        public Color textColor;
    }

    public class GUIStyle
    {
        public TextAnchor alignment;
        public int fontSize;
        public GUIStyleState normal = new GUIStyleState();
    }

    // Labels are kept for the frame, for the host to print.
    public static class GUI
    {
        public static void Label(Rect position, string text, GUIStyle style) => Engine.Labels.Add(text);
    }

    public static class Application
    {
        public static string version = "", identifier = "";
        public static int targetFrameRate;
        /// <summary>
        /// Both values are fixed: the language is always English and the network always reads as
        /// reachable over a local network. In Unity they come from the device.
        /// </summary>
        public static SystemLanguage systemLanguage => SystemLanguage.English;
        public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;
        public static void OpenURL(string url) => Console.WriteLine("OpenURL " + url);
    }

    public static class SystemInfo
    {
        public static string deviceModel => "stand-in device";
        public static string operatingSystem => Environment.OSVersion.ToString();
    }

    public static class QualitySettings
    {
        static int level;
        public static void SetQualityLevel(int index) => level = index;
        public static int GetQualityLevel() => level;
    }

    // A GET sent only through the proxy that http_proxy names; without one it fails at once, as an offline phone.
    public class WWW : CustomYieldInstruction
    {
        static HttpClient client;
        static string clientProxy;
        public string text = "";
        public override bool keepWaiting => false;

        /// <summary>
        /// The request is sent synchronously inside the constructor, so the text is ready before
        /// any yield, unlike Unity, where the download runs in the background while keepWaiting
        /// stays true.
        /// </summary>
        public WWW(string url)
        {
            string proxy = Environment.GetEnvironmentVariable("http_proxy");
            if (string.IsNullOrEmpty(proxy)) return;
            try
            {
                if (client == null || clientProxy != proxy)
                {
                    client = new HttpClient(new HttpClientHandler { Proxy = new WebProxy(proxy), UseProxy = true }) { Timeout = TimeSpan.FromSeconds(5) };
                    clientProxy = proxy;
                }
                using var response = client.Send(new HttpRequestMessage(HttpMethod.Get, url));
                text = response.Content.ReadAsStringAsync().Result;
            }
            catch (Exception)
            {
                // a request that fails leaves text empty, as on a phone without a connection
            }
        }

        public static string EscapeURL(string s) => WebUtility.UrlEncode(s);
    }

    public class AndroidJavaObject
    {
        public AndroidJavaObject(string className, params object[] args) => throw new Exception(GetType().Name + " is only on Android");
        public T Call<T>(string methodName, params object[] args) => default;
        public void Call(string methodName, params object[] args) { }
        public T Get<T>(string fieldName) => default;
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
        public T GetStatic<T>(string fieldName) => default;
    }
}

namespace UnityEngine.Events
{
    public class UnityEvent
    {
        List<Action> listeners = new List<Action>();
        public void AddListener(Action call) => listeners.Add(call);
        public void Invoke() { foreach (var l in listeners.ToArray()) l(); }
    }

    public class UnityEvent<T>
    {
        List<Action<T>> listeners = new List<Action<T>>();
        public void AddListener(Action<T> call) => listeners.Add(call);
        public void Invoke(T arg) { foreach (var l in listeners.ToArray()) l(arg); }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class Graphic : Behaviour
    {
        public Color color = Color.white;
    }

    public class Image : Graphic
    {
        public float fillAmount = 1;
        public Sprite sprite;
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Button : Behaviour
    {
        public bool interactable = true;
        public UnityEvent onClick = new UnityEvent();
        public Image image => GetComponent<Image>();
    }

    public class InputField : Behaviour
    {
        public string text = "";
        public UnityEvent<string> onValueChanged = new UnityEvent<string>();
        public UnityEvent<string> onEndEdit = new UnityEvent<string>();
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour { }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.UI.Text { }
}
