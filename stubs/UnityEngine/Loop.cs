// Stand-in for Unity's player loop (EngineLoop drives frames for tests and the start), Time, coroutines and Debug.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;
namespace UnityEngine
{
    public static class EngineLoop
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> routines = new List<Coroutine>();
        internal static readonly List<Object> pending = new List<Object>();
        static readonly Dictionary<(Type, string), MethodInfo> cache = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>Runs one frame: time, pending scene load, Start, Update, coroutines, LateUpdate, deferred Destroy.</summary>
        public static void Frame(float deltaTime = 1 / 30f)
        {
            Time.frameCount++;
            Time.deltaTime = deltaTime;
            Time.time += Time.deltaTime;
            SceneManager.DoPendingLoad();
            // As in Unity, objects made by a Start also start in this frame, before any Update.
            for (MonoBehaviour[] s; (s = Live().Where(b => !b.started).ToArray()).Length > 0;)
                foreach (var mb in s) if (!mb.started && !mb.destroyed) { mb.started = true; if (Send(mb, "Start") is IEnumerator e) StartRoutine(mb, e); }
            foreach (var mb in Live()) if (mb.started) Send(mb, "Update");
            foreach (var c in routines.ToArray())
            {
                if (c.done) continue;
                if (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy) { c.done = true; continue; }
                if (Ready(c)) Step(c);
            }
            routines.RemoveAll(c => c.done);
            foreach (var mb in Live()) if (mb.started) Send(mb, "LateUpdate");
            while (pending.Count > 0) { var o = pending[0]; pending.RemoveAt(0); DestroyNow(o); }
            behaviours.RemoveAll(b => b.destroyed);
        }

        /// <summary>Runs frames of deltaTime until the given seconds of game time have passed.</summary>
        public static void Run(float seconds, float deltaTime = 1 / 30f)
        {
            for (var end = Time.time + seconds; Time.time < end - 1e-5f;) Frame(deltaTime);
        }

        /// <summary>Destroys every object (DontDestroyOnLoad ones too), clears logs, input, Time and the scene.</summary>
        public static void Reset()
        {
            // OnDestroy handlers may create objects again (e.g. a service resolved on the way out): a few passes.
            for (var pass = 0; pass < 3 && objects.Any(g => !g.destroyed); pass++)
                foreach (var g in objects.ToArray()) if (!g.destroyed && g.transform.parentT == null) DestroyNow(g);
            objects.Clear(); behaviours.Clear(); Analytics.Analytics.Sent.Clear(); routines.Clear(); pending.Clear();
            Debug.Logs.Clear(); Debug.Exceptions.Clear();
            Time.time = Time.deltaTime = 0; Time.frameCount = 0;
            SceneManager.ResetScenes();
            Input.Reset();
        }

        static MonoBehaviour[] Live() => behaviours.Where(b => !b.destroyed && b.enabled && b.gameObject.activeInHierarchy).ToArray();

        internal static void Register(GameObject g) => objects.Add(g);

        internal static object Send(MonoBehaviour mb, string message, params object[] args)
        {
            if (mb.destroyed) return null;
            var type = mb.GetType();
            if (!cache.TryGetValue((type, message), out var m))
            {
                for (var t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(x => x.Name == message && x.GetParameters().Length == args.Length);
                cache[(type, message)] = m;
            }
            if (m == null) return null;
            try { return m.Invoke(mb, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); return null; }
        }

        internal static void Wake(MonoBehaviour mb)
        {
            if (!mb.awoken) { mb.awoken = true; Send(mb, "Awake"); }
            Enable(mb);
        }
        internal static void Enable(MonoBehaviour mb) { if (mb.enabled && !mb.enableSent && !mb.destroyed && mb.gameObject.activeInHierarchy) { mb.enableSent = true; Send(mb, "OnEnable"); } }
        internal static void Disable(MonoBehaviour mb) { if (mb.enableSent) { mb.enableSent = false; Send(mb, "OnDisable"); } }
        /// <summary>Sends Awake/OnEnable or OnDisable for a change of g's activeInHierarchy from `was`.</summary>
        internal static void Toggle(GameObject g, bool was)
        {
            bool now = g.activeInHierarchy;
            if (!was && now) Activate(g); else if (was && !now) Deactivate(g);
        }
        internal static void Activate(GameObject g)
        {
            foreach (var c in g.comps.ToArray()) if (c is MonoBehaviour mb && !mb.destroyed) Wake(mb);
            foreach (var ch in g.transform.children.ToArray()) if (ch.gameObject.active) Activate(ch.gameObject);
        }
        internal static void Deactivate(GameObject g)
        {
            foreach (var c in g.comps.ToArray()) if (c is MonoBehaviour mb) { StopAll(mb); Disable(mb); }
            foreach (var ch in g.transform.children.ToArray()) if (ch.gameObject.active) Deactivate(ch.gameObject);
        }
        internal static void StopAll(MonoBehaviour mb) { foreach (var c in routines) if (c.owner == mb) c.done = true; }

        internal static void DestroyNow(Object o)
        {
            if (ReferenceEquals(o, null) || o.destroyed) return;
            if (o is GameObject g)
            {
                if (g.activeInHierarchy) Deactivate(g);
                Kill(g);
                g.transform.parentT?.children.Remove(g.transform);
            }
            else if (o is Transform) Debug.LogError("Destroying the transform component is not allowed.");
            else if (o is Component c)
            {
                if (c is MonoBehaviour mb) End(mb);
                c.destroyed = true;
                c.go?.comps.Remove(c);
            }
            else o.destroyed = true;
        }
        static void Kill(GameObject g)
        {
            foreach (var c in g.comps.ToArray()) if (c is MonoBehaviour mb) End(mb);
            foreach (var c in g.comps) c.destroyed = true;
            g.destroyed = true;
            objects.Remove(g);
            foreach (var ch in g.transform.children.ToArray()) Kill(ch.gameObject);
        }

        static void End(MonoBehaviour mb) { StopAll(mb); Disable(mb); if (mb.awoken) Send(mb, "OnDestroy"); }

        internal static Coroutine StartRoutine(MonoBehaviour owner, IEnumerator it)
        {
            if (it == null) throw new NullReferenceException("routine is null");
            var c = new Coroutine { owner = owner, it = it };
            routines.Add(c);
            Step(c);
            return c;
        }
        static bool Ready(Coroutine c) => Time.frameCount >= c.readyFrame && (!(c.wait is Coroutine n) || n.done);
        static void Step(Coroutine c)
        {
            try { if (!c.it.MoveNext()) { c.done = true; return; } }
            catch (Exception e) { c.done = true; Debug.LogException(e); return; }
            var y = c.wait = c.it.Current;
            c.readyFrame = Time.frameCount + 1;
            if (y is IEnumerator inner) c.wait = StartRoutine(c.owner, inner);
        }
    }

    public static class Time
    {
        /// <summary>
        /// These three advance only inside EngineLoop.Frame, by the deltaTime passed to it, unlike
        /// Unity, where they follow real elapsed time.
        /// </summary>
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner; internal IEnumerator it; internal object wait;
        internal bool done; internal int readyFrame;
    }
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }
    public class AsyncOperation
    {
        /// <summary>
        /// Always true in this stub, unlike Unity, where isDone turns true only once the operation
        /// has finished.
        /// </summary>
        public bool isDone => true;
    }

    public static class Debug
    {
        public static readonly List<string> Logs = new List<string>();
        public static readonly List<Exception> Exceptions = new List<Exception>();
        /// <summary>
        /// Unlike Unity, which writes to the console and player log, this stub only appends the
        /// text to Logs for tests to read.
        /// </summary>
        public static void Log(object message) => Logs.Add(message?.ToString() ?? "Null");
        /// <summary>
        /// Errors go to the same Logs list, marked only by the "Error: " prefix, where Unity
        /// records them with an error log type.
        /// </summary>
        public static void LogError(object message) => Logs.Add("Error: " + message);
        /// <summary>
        /// The exception is kept in Exceptions and summed up in Logs by type name and message, with
        /// no stack trace, unlike Unity's console entry.
        /// </summary>
        public static void LogException(Exception exception) { Exceptions.Add(exception); Logs.Add($"Exception: {exception.GetType().Name}: {exception.Message}"); }
    }
}
