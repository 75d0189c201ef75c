// Stands in for the Unity player loop: scene, life cycle messages, frames on a simulated clock, coroutines,
// Invoke, deferred Destroy and the native plugins' UnitySendMessage.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        /// <summary>
        /// Every frame advances the simulated clock by exactly this many seconds. In Unity, frame
        /// length varies with real time.
        /// </summary>
        public const float FrameTime = 0.05f;
        public static event Action AfterFrame;
        public static event Action Reset;

        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static bool building;
        internal static int frameCount;
        internal static double time;
        static bool inFrame;
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Object> toDestroy = new List<Object>();
        static readonly List<(string target, string method, string message)> messages = new List<(string, string, string)>();
        static readonly List<Repeat> repeats = new List<Repeat>();

        class Repeat { public MonoBehaviour owner; public string method; public double next; public float rate; }

        /// <summary>Builds the scene from the layout file of that name, as the player loads its first scene.</summary>
        public static void LoadScene(string layoutName)
        {
            foreach (GameObject root in Layout.Build(Layout.Load(layoutName)))
                roots.Add(root);
        }

        public static void Clear()
        {
            Reset?.Invoke();
            foreach (GameObject root in roots.ToList()) Kill(root);
            roots.Clear(); coroutines.Clear(); toDestroy.Clear(); messages.Clear(); repeats.Clear();
            frameCount = 0; time = 0;
        }

        public static void Frame()
        {
            inFrame = true;
            frameCount++;
            time += FrameTime;
            var pending = messages.ToList();
            messages.Clear();
            foreach (var m in pending)
            {
                GameObject target = Find(m.target);
                if (target != null) target.SendMessage(m.method, m.message);
            }
            foreach (Component c in Live().Where(c => !c.started && ((Behaviour)c).enabled).ToList())
                if (!c.started && Object.Alive(c)) { c.started = true; Call(c, "Start"); }
            foreach (Component c in Live().Where(c => c.started && ((Behaviour)c).enabled).ToList())
                if (Object.Alive(c) && c.go.activeInHierarchy) Call(c, "Update");
            foreach (Repeat r in repeats.ToList())
                if (time >= r.next - 1e-6 && Object.Alive(r.owner)) { r.next += r.rate; Call(r.owner, r.method); }
            Resume(Ready);
            Resume(c => c.wait is WaitForEndOfFrame && c.frame <= frameCount);
            while (toDestroy.Count > 0)
            {
                Object o = toDestroy[0];
                toDestroy.RemoveAt(0);
                Kill(o);
            }
            inFrame = false;
            AfterFrame?.Invoke();
        }

        public static void Quit()
        {
            Broadcast("OnApplicationQuit");
        }

        /// <summary>The app goes to the background (focus lost, then paused) or comes back (unpaused, then focused).</summary>
        public static void Pause(bool paused)
        {
            if (paused) { Broadcast("OnApplicationFocus", false); Broadcast("OnApplicationPause", true); }
            else { Broadcast("OnApplicationPause", false); Broadcast("OnApplicationFocus", true); }
        }

        // Sends an application message to every live behaviour.
        static void Broadcast(string message, params object[] args)
        {
            foreach (Component c in Live().ToList()) Call(c, message, args);
        }

        // Behaviours of active objects, in scene order.
        static IEnumerable<Component> Live()
        {
            foreach (GameObject root in roots.ToList())
                foreach (Component c in LiveUnder(root)) yield return c;
        }

        static IEnumerable<Component> LiveUnder(GameObject g)
        {
            if (!g.selfActive || g.destroyed) yield break;
            foreach (Component c in g.components.ToList())
                if (c is MonoBehaviour && !c.destroyed && c.awoken) yield return c;
            foreach (Transform t in g.transform.children.ToList())
                foreach (Component c in LiveUnder(t.go)) yield return c;
        }

        static IEnumerable<GameObject> Tree(GameObject g)
        {
            yield return g;
            foreach (Transform t in g.transform.children.ToList())
                foreach (GameObject d in Tree(t.go)) yield return d;
        }

        public static IEnumerable<GameObject> All() { return roots.ToList().SelectMany(Tree); }

        public static GameObject Find(string name)
        {
            return All().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }

        /// <summary>Sends Awake and OnEnable to what became active, OnDisable to what became inactive.</summary>
        internal static void ActiveChanged(GameObject g, bool was)
        {
            if (building || g.template != null) return;
            bool now = g.activeInHierarchy;
            if (was == now) return;
            foreach (GameObject d in Tree(g).ToList())
            {
                if (!d.selfActive) continue;
                foreach (Component c in d.components.ToList())
                {
                    if (now) Wake(c);
                    else if (c is Behaviour b && b.enabled && c.awoken) Call(c, "OnDisable");
                }
                if (!now) coroutines.RemoveAll(co => co.owner.go == d);
            }
        }

        internal static void Wake(Component c)
        {
            if (!(c is MonoBehaviour) || c.destroyed || !c.go.activeInHierarchy) return;
            if (!c.awoken) { c.awoken = true; Call(c, "Awake"); }
            if (((Behaviour)c).enabled && c.go.activeInHierarchy) Call(c, "OnEnable");
        }

        internal static void Activate(GameObject g)
        {
            if (!g.activeInHierarchy) return;
            foreach (Component c in g.components.ToList()) Wake(c);
            foreach (Transform t in g.transform.children.ToList())
                if (t.go.selfActive) Activate(t.go);
        }

        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();

        /// <summary>Finds a message method by name on the most derived class that declares one, any visibility.</summary>
        public static MethodInfo Method(Type type, string name, int args)
        {
            if (methods.TryGetValue((type, name, args), out MethodInfo found)) return found;
            for (Type t = type; t != null && found == null; t = t.BaseType)
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && (m.GetParameters().Length == args || args == 0 && m.GetParameters().Length == 1));
            methods[(type, name, args)] = found;
            return found;
        }

        public static void Call(Component c, string name, params object[] args)
        {
            MethodInfo m = Method(c.GetType(), name, args.Length);
            if (m == null) return;
            ParameterInfo[] ps = m.GetParameters();
            object[] values = ps.Select((p, i) => i < args.Length ? Layout.ConvertArg(args[i], p.ParameterType)
                : p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null).ToArray();
            try { m.Invoke(c, values); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        public static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { owner = owner, routine = routine };
            coroutines.Add(co);
            Step(co);
            return co;
        }

        static void Resume(Func<Coroutine, bool> ready)
        {
            foreach (Coroutine co in coroutines.ToList())
                if (!co.done && coroutines.Contains(co) && ready(co)) Step(co);
        }

        static bool Ready(Coroutine c)
        {
            if (c.wait is WaitForEndOfFrame) return false;
            if (c.wait is WaitForSeconds) return c.frame < frameCount && time >= c.until - 1e-6;
            if (c.wait is Coroutine inner) return inner.done;
            return c.frame < frameCount;
        }

        static void Step(Coroutine co)
        {
            if (!Object.Alive(co.owner) || !co.owner.go.activeInHierarchy) { Finish(co); return; }
            bool more;
            try { more = co.routine.MoveNext(); }
            catch (Exception e) { Debug.LogException(e); more = false; }
            if (!more) { Finish(co); return; }
            co.wait = co.routine.Current;
            co.frame = co.wait is WaitForEndOfFrame && !inFrame ? frameCount + 1 : frameCount;
            if (co.wait is WaitForSeconds w) co.until = time + w.seconds;
        }

        static void Finish(Coroutine co) { co.done = true; coroutines.Remove(co); }

        public static void InvokeRepeating(MonoBehaviour owner, string method, float delay, float rate)
        {
            repeats.Add(new Repeat { owner = owner, method = method, next = time + delay, rate = rate });
        }

        public static void Destroy(Object o)
        {
            if (Object.Alive(o) && !toDestroy.Contains(o)) toDestroy.Add(o);
        }

        static void Kill(Object o)
        {
            if (!Object.Alive(o)) return;
            if (o is GameObject g)
            {
                foreach (Transform t in g.transform.children.ToList()) Kill(t.go);
                foreach (Component c in g.components.ToList()) Kill(c);
                if (g.transform.parentT != null) g.transform.parentT.children.Remove(g.transform);
                roots.Remove(g);
                g.destroyed = true;
            }
            else if (o is Component c)
            {
                if (c is Behaviour b && b.enabled && c.awoken && c.go.activeInHierarchy) Call(c, "OnDisable");
                if (c.awoken) Call(c, "OnDestroy");
                c.destroyed = true;
                c.go.components.Remove(c);
                coroutines.RemoveAll(co => co.owner == (object)c);
                repeats.RemoveAll(r => r.owner == (object)c);
            }
        }

        public static Object Instantiate(Object original)
        {
            if (original is GameObject g && g.template != null)
            {
                GameObject made = Layout.Build(new List<Layout.Node> { g.template }, g.name + "(Clone)")[0];
                roots.Add(made);
                return made;
            }
            // Only layouts loaded through Resources.Load can be copied here. Unity's Instantiate
            // clones any object.
            throw new NotSupportedException("This stand-in instantiates only layouts from Resources.Load: " + original);
        }

        internal static void Post(string target, string method, string message) { messages.Add((target, method, message)); }
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal object wait;
        internal int frame;
        internal double until;
        internal bool done;
    }

    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction { public readonly float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public static class Time
    {
        /// <summary>
        /// This is always the fixed frame length. Unity's value is the measured time since the last
        /// frame.
        /// </summary>
        public static float deltaTime { get { return Engine.FrameTime; } }
        public static double timeAsDouble { get { return Engine.time; } }
    }

    /// <summary>Unity's native message bridge: plugins answer scripts by object name and method name.</summary>
    public static class UnityPlayer
    {
        public static void UnitySendMessage(string gameObjectName, string methodName, string message)
        {
            Engine.Post(gameObjectName, methodName, message);
        }
    }

    /// <summary>What the player's command line sets: the preferences file, the music folder, the microphone's WAV.</summary>
    public static class StandInSettings
    {
        public static string PrefsFile = "PlayerPrefs.json";
        public static string MusicFolder;
        public static string MicrophoneFile;
    }
}
