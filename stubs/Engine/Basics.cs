// Stands in for Unity's small services and value types: Debug, PlayerPrefs (kept in a file), JsonUtility,
// Resources, Application, Color, vectors, Mathf, Canvas, Animator, EventSystem and the Android bridge classes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace UnityEngine
{
    public static class Debug
    {
        /// <summary>
        /// Messages are written to standard error here; Unity sends them to its console and log
        /// file instead.
        /// </summary>
        public static void Log(object message) { Console.Error.WriteLine(message); }
        public static void LogWarning(object message) { Console.Error.WriteLine("Warning: " + message); }
        public static void LogError(object message) { Console.Error.WriteLine("Error: " + message); }
        public static void LogException(Exception e) { Console.Error.WriteLine("Exception: " + e); }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, JsonNode> values;

        static Dictionary<string, JsonNode> Values
        {
            get
            {
                if (values == null)
                {
                    values = new Dictionary<string, JsonNode>();
                    if (File.Exists(StandInSettings.PrefsFile) && JsonNode.Parse(File.ReadAllText(StandInSettings.PrefsFile)) is JsonObject o)
                        foreach (var kv in o) values[kv.Key] = kv.Value?.DeepClone();
                }
                return values;
            }
        }

        static void Save()
        {
            var o = new JsonObject();
            foreach (var kv in Values) o[kv.Key] = kv.Value?.DeepClone();
            File.WriteAllText(StandInSettings.PrefsFile, o.ToJsonString());
        }

        /// <summary>
        /// Each change is written to the preferences file at once. Unity keeps changes in memory
        /// until PlayerPrefs.Save or a normal quit.
        /// </summary>
        static void Set(string key, JsonNode value) { Values[key] = value; Save(); }

        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue)
        {
            return Values.TryGetValue(key, out JsonNode v) && v is JsonValue s && s.TryGetValue(out string text) ? text : defaultValue;
        }
        public static void SetString(string key, string value) { Set(key, JsonValue.Create(value)); }
        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue)
        {
            return Values.TryGetValue(key, out JsonNode v) && v is JsonValue n && n.TryGetValue(out int i) ? i : defaultValue;
        }
        public static void SetInt(string key, int value) { Set(key, JsonValue.Create(value)); }
        public static void DeleteKey(string key) { if (Values.Remove(key)) Save(); }
        public static void DeleteAll() { Values.Clear(); Save(); }
    }

    public static class JsonUtility
    {
        static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };
        /// <summary>
        /// This uses System.Text.Json with fields included, so public properties are written too.
        /// Unity's JsonUtility writes only serializable fields.
        /// </summary>
        public static string ToJson(object obj) { return JsonSerializer.Serialize(obj, obj.GetType(), options); }
        public static T FromJson<T>(string json) { return JsonSerializer.Deserialize<T>(json, options); }
    }

    public static class Resources
    {
        public static string Folder { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

        /// <summary>Returns the layout file Resources/&lt;path&gt;.layout as a GameObject asset for Instantiate.</summary>
        public static Object Load(string path)
        {
            var asset = new GameObject(Path.GetFileName(path), false);
            asset.template = Layout.Load(path)[0];
            return asset;
        }

        /// <summary>
        /// Nothing is freed here. Unity unloads unused assets and returns an AsyncOperation.
        /// </summary>
        public static void UnloadUnusedAssets() { }
    }

    public static class Application
    {
        /// <summary>
        /// The address is only printed to standard output. Unity hands it to the platform to open.
        /// </summary>
        public static void OpenURL(string url) { Console.WriteLine("open URL: " + url); }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b) : this(r, g, b, 1f) { }
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white { get { return new Color(1, 1, 1); } }
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero { get { return new Vector2(0, 0); } }
        public static Vector2 Lerp(Vector2 a, Vector2 b, float t)
        {
            t = Mathf.Clamp01(t);
            return new Vector2(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t);
        }
        public static float Distance(Vector2 a, Vector2 b) { return (float)Math.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y)); }
        public static implicit operator Vector3(Vector2 v) { return new Vector3(v.x, v.y, 0); }
        public static implicit operator Vector2(Vector3 v) { return new Vector2(v.x, v.y); }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
        {
            t = Mathf.Clamp01(t);
            return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
        }
    }

    public struct Rect
    {
        public float height;
    }

    public static class Mathf
    {
        public static int RoundToInt(float f) { return (int)Math.Round(f, MidpointRounding.ToEven); }
        public static float Abs(float f) { return Math.Abs(f); }
        public static float Clamp01(float f) { return f < 0 ? 0 : f > 1 ? 1 : f; }
    }

    public class Canvas : Behaviour { public float scaleFactor = 1; }

    public class Animator : Behaviour { }

    /// <summary>Marks a stand-in class as the Java plugin class of that name.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class JavaClassAttribute : Attribute
    {
        public readonly string Name;
        public JavaClassAttribute(string name) { Name = name; }
    }

    /// <summary>Reaches a plugin stand-in marked with [JavaClass] by its Java class name.</summary>
    public class AndroidJavaClass : AndroidJavaObject
    {
        /// <summary>
        /// The class is found by reflection among .NET types marked [JavaClass], whereas Unity
        /// loads the Java class through JNI. An unknown name throws a plain Exception here.
        /// </summary>
        public AndroidJavaClass(string className) : base(null, FindClass(className)) { }

        static Type FindClass(string className)
        {
            return AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes())
                .FirstOrDefault(t => t.GetCustomAttribute<JavaClassAttribute>()?.Name == className)
                ?? throw new Exception("java.lang.ClassNotFoundException: " + className);
        }

        public T CallStatic<T>(string method, params object[] args) { return Wrap<T>(Invoke(null, method, args)); }
    }

    public class AndroidJavaObject
    {
        readonly object target;
        readonly Type type;

        internal AndroidJavaObject(object target, Type type) { this.target = target; this.type = type; }

        public void Call(string method, params object[] args) { Invoke(target, method, args); }
        public T Call<T>(string method, params object[] args) { return Wrap<T>(Invoke(target, method, args)); }

        protected object Invoke(object on, string method, object[] args)
        {
            MethodInfo m = type.GetMethods(BindingFlags.Public | (on == null ? BindingFlags.Static : BindingFlags.Instance))
                .First(x => x.Name == method && x.GetParameters().Length == args.Length);
            object[] values = m.GetParameters().Select((p, i) => Convert.ChangeType(args[i], p.ParameterType, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
            try { return m.Invoke(on, values); }
            catch (TargetInvocationException e) { throw e.InnerException; }
        }

        protected static T Wrap<T>(object value)
        {
            if (typeof(T) == typeof(AndroidJavaObject)) return (T)(object)new AndroidJavaObject(value, value.GetType());
            return (T)Convert.ChangeType(value, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : Behaviour { public int pixelDragThreshold = 5; }

    /// <summary>Stands in for Unity's EventTrigger with the two drag entries the layouts wire.</summary>
    public class EventTrigger : Behaviour
    {
        public UnityEngine.Events.UnityEvent beginDrag = new UnityEngine.Events.UnityEvent();
        public UnityEngine.Events.UnityEvent endDrag = new UnityEngine.Events.UnityEvent();
    }
}
