// Stands in for the Unity engine: behaviours, coroutines and the player loop that drives them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public class Behaviour : Component
    {
        bool on = true;

        public bool enabled
        {
            get { return on; }
            set
            {
                if (on == value) return;
                on = value;
                if (this is MonoBehaviour b && b.awoken && gameObject.activeInHierarchy) PlayerLoop.Send(b, value ? "OnEnable" : "OnDisable");
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;
        /// <summary>
        /// Unity refuses to start a coroutine on an inactive object and logs an error. This starts
        /// it regardless, and the player loop finishes it at its next check.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine) { return PlayerLoop.Start(this, routine); }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal MonoBehaviour owner;
        internal object wait;
        internal float until;
        internal int frame;
        internal bool done;
        internal Coroutine() { }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    /// <summary>Waits real seconds, counted from the first frame it is asked about.</summary>
    public class WaitForSecondsRealtime : IEnumerator
    {
        readonly float seconds;
        float until = -1f;
        public WaitForSecondsRealtime(float time) { seconds = time; }
        object IEnumerator.Current { get { return null; } }
        void IEnumerator.Reset() { until = -1f; }
        bool IEnumerator.MoveNext()
        {
            if (until < 0f) until = Time.realtimeSinceStartup + seconds;
            return Time.realtimeSinceStartup < until;
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal volatile bool finished;
        internal float share;
        public bool isDone { get { return finished; } }
        public float progress { get { return finished ? 1f : share; } }
    }

    /// <summary>Not Unity's: the start program hands the frame loop over to this.</summary>
    public static class PlayerLoop
    {
        internal static readonly List<GameObject> scene = new List<GameObject>();
        static readonly List<Coroutine> routines = new List<Coroutine>();
        static readonly List<Object> doomed = new List<Object>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        internal static bool running;
        internal static int? exitCode;

        /// <summary>Runs frames until Application.Quit and returns its exit code; it can be run again after.</summary>
        public static int Run()
        {
            running = true;
            for (bool focused = false; exitCode == null; )
            {
                Time.Tick();
                var all = scene.ToArray().SelectMany(go => go.components.OfType<MonoBehaviour>()).ToArray();
                foreach (var b in all)
                    if (!b.started && Live(b)) { b.started = true; if (Send(b, "Start") is IEnumerator start) b.StartCoroutine(start); }
                // Focus is sent once, as true, on the first frame. Unity sends it again whenever
                // the window gains or loses focus.
                if (!focused) { focused = true; foreach (var b in all) if (Live(b)) Send(b, "OnApplicationFocus", true); }
                Each(all, "Update");
                Resume(false);
                Each(all, "LateUpdate");
                // OnGUI gets the Layout and Repaint passes only: no device queues input events.
                Event.current = new Event { type = EventType.Layout };
                Each(all, "OnGUI");
                Event.current = new Event { type = EventType.Repaint };
                Each(all, "OnGUI");
                Resume(true);
                // Unity destroys objects after the Update loop and before rendering. Here deferred
                // destructions happen at the very end of the frame, after OnGUI and end-of-frame
                // coroutines.
                Flush();
                int rate = Application.targetFrameRate;
                int wait = rate > 0 ? (int)((Time.unscaledTime + 1f / rate - Time.realtimeSinceStartup) * 1000f) : 0;
                if (wait > 0) Thread.Sleep(wait);
            }
            foreach (var go in scene.ToArray()) foreach (var b in go.components.OfType<MonoBehaviour>().ToArray()) if (Live(b)) Send(b, "OnApplicationQuit");
            PlayerPrefs.Save();
            running = false;
            int code = exitCode.Value;
            exitCode = null;
            return code;
        }

        static bool Live(MonoBehaviour b) { return !b.destroyed && b.enabled && b.gameObject.activeInHierarchy; }
        static void Each(MonoBehaviour[] all, string message) { foreach (var b in all) if (b.started && Live(b)) Send(b, message); }

        internal static void Wake(MonoBehaviour b)
        {
            b.awoken = true;
            Send(b, "Awake");
            if (b.enabled && !b.destroyed) Send(b, "OnEnable");
        }

        /// <summary>Calls a script's message method (any access) the way Unity does; an exception is logged.</summary>
        internal static object Send(MonoBehaviour b, string message, params object[] args)
        {
            var key = (b.GetType(), message);
            if (!messages.TryGetValue(key, out var method))
            {
                for (var t = b.GetType(); method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == message && m.GetParameters().Length == args.Length);
                messages[key] = method;
            }
            try { return method?.Invoke(b, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
        }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { owner = owner };
            c.stack.Push(routine);
            routines.Add(c);
            Step(c);
            return c;
        }

        static void Step(Coroutine c)
        {
            c.frame = Time.frameCount;
            while (!c.done)
            {
                var top = c.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Finish(c); return; }
                if (!more) { c.stack.Pop(); if (c.stack.Count == 0) Finish(c); continue; }
                var y = top.Current;
                if (y is IEnumerator nested) { c.stack.Push(nested); continue; }
                if (y is Coroutine other && other.done) continue;
                c.wait = y;
                if (y is WaitForSeconds w) c.until = Time.time + w.seconds;
                return;
            }
        }

        static void Finish(Coroutine c)
        {
            c.done = true;
            foreach (var waiter in routines.ToArray()) if (!waiter.done && waiter.wait == c) Step(waiter);
        }

        static void Resume(bool endOfFrame)
        {
            foreach (var c in routines.ToArray())
            {
                if (c.done) continue;
                if (c.owner == null || !c.owner.gameObject.activeInHierarchy) { Finish(c); continue; }
                bool ready = endOfFrame ? c.wait is WaitForEndOfFrame
                    : c.frame != Time.frameCount && !(c.wait is WaitForEndOfFrame)
                      && (c.wait is WaitForSeconds ? Time.time >= c.until : c.wait is Coroutine other ? other.done : !(c.wait is AsyncOperation op) || op.isDone);
                if (ready) Step(c);
            }
            routines.RemoveAll(c => c.done);
        }

        internal static void Destroy(Object obj)
        {
            if (running) doomed.Add(obj); else Obliterate(obj);
        }

        static void Flush()
        {
            var now = doomed.ToArray();
            doomed.Clear();
            foreach (var obj in now) Obliterate(obj);
        }

        static void Obliterate(Object obj)
        {
            if (obj.destroyed) return;
            // A Transform destroyed on its own is left in place without a message, where Unity
            // logs an error.
            if (obj is GameObject go)
            {
                foreach (var child in go.transform.children.ToArray()) Obliterate(child.gameObject);
                foreach (var c in go.components.ToArray()) Gone(c);
                go.transform.SetParent(null, false);
                scene.Remove(go);
            }
            else if (obj is Transform) return;
            else if (obj is Component c) c.gameObject.components.Remove(c);
            Gone(obj);
        }

        static void Gone(Object obj)
        {
            if (obj is MonoBehaviour b && b.awoken)
            {
                if (b.enabled && b.gameObject.activeInHierarchy) Send(b, "OnDisable");
                Send(b, "OnDestroy");
            }
            obj.destroyed = true;
        }
    }
}
