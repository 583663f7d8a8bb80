// Stand-in for the engine's player loop: the scene's root objects, the MonoBehaviour messages, coroutines,
// the clock and the end-of-frame destroys. The Player and the tests advance it one frame at a time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineLoop
    {
        public static readonly List<GameObject> roots = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<KeyValuePair<Object, float>> toDestroy = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
        internal static readonly HashSet<KeyCode> keysHeld = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> keysNext = new HashSet<KeyCode>();

        /// <summary>Advances the clock by deltaTime and runs one frame: Start, Update, coroutines, LateUpdate,
        /// end-of-frame coroutines, then the destroys that are due.</summary>
        public static void Frame(float deltaTime = 1f / 30f)
        {
            keysHeld.Clear();
            keysHeld.UnionWith(keysNext);
            keysNext.Clear();
            Time.advance(deltaTime);
            // This frame has no FixedUpdate step or physics, whereas Unity runs FixedUpdate on its
            // own fixed clock.
            var behaviours = liveBehaviours();
            foreach (var b in behaviours)
                if (!b.started && b.isActiveAndEnabled && !b.destroyed)
                {
                    b.started = true;
                    invoke(b, "Start", new object[0]);
                }
            foreach (var b in behaviours)
                if (b.isActiveAndEnabled && !b.destroyed) invoke(b, "Update", new object[0]);
            stepCoroutines(false);
            foreach (var b in behaviours)
                if (b.isActiveAndEnabled && !b.destroyed) invoke(b, "LateUpdate", new object[0]);
            // End-of-frame coroutines resume right after LateUpdate because nothing is rendered.
            // In Unity they wait until the frame has been rendered.
            stepCoroutines(true);
            foreach (var d in toDestroy.ToArray())
                if (d.Value <= Time.time)
                {
                    toDestroy.Remove(d);
                    destroyNow(d.Key);
                }
        }

        /// <summary>Runs frames until the clock has advanced by the given seconds.</summary>
        public static void Run(float seconds, float deltaTime = 1f / 30f)
        {
            var until = Time.time + seconds;
            do Frame(deltaTime); while (Time.time < until);
        }

        /// <summary>How many coroutines the behaviour is running (tests wait for the app's requests to end).</summary>
        public static int coroutinesOf(MonoBehaviour owner) { return coroutines.Count(c => c.owner == owner && !c.done); }

        /// <summary>Holds a key down for the next frame (Input.GetKey and GetKeyDown see it).</summary>
        public static void pressKey(KeyCode key) { keysNext.Add(key); }

        /// <summary>Sends OnApplicationQuit (or another application message) to every live behaviour.</summary>
        public static void broadcast(string message, params object[] args)
        {
            foreach (var b in liveBehaviours()) invoke(b, message, args);
        }

        /// <summary>Destroys the whole scene: used between tests.</summary>
        public static void clear()
        {
            foreach (var r in roots.ToArray()) destroyNow(r);
            roots.Clear();
            coroutines.Clear();
            Application.forgetScene();
            toDestroy.Clear();
        }

        static List<MonoBehaviour> liveBehaviours()
        {
            var res = new List<MonoBehaviour>();
            foreach (var r in roots.ToArray())
                if (r._active) res.AddRange(r.GetComponentsInChildren<MonoBehaviour>(false));
            return res;
        }

        internal static MethodInfo findMethod(Type type, string name)
        {
            var key = type.FullName + ":" + name;
            if (methods.TryGetValue(key, out var m)) return m;
            for (var t = type; t != null && t != typeof(MonoBehaviour) && m == null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name);
            return methods[key] = m;
        }

        // Calls a message if the behaviour has it; an exception is reported as Unity reports it.
        internal static void invoke(MonoBehaviour b, string name, object[] args)
        {
            var m = findMethod(b.GetType(), name);
            if (m == null) return;
            var pars = m.GetParameters();
            if (pars.Length != args.Length) args = pars.Select((p, i) => i < args.Length ? args[i] : p.DefaultValue).ToArray();
            try
            {
                var res = m.Invoke(b, args);
                if (res is IEnumerator routine && name == "Start") startCoroutine(b, routine, null);
            }
            catch (TargetInvocationException e) { report(e.InnerException); }
        }

        /// <summary>Runs a UI callback or any script code the way the engine does: an exception is caught and
        /// reported through Application.logMessageReceived.</summary>
        public static void guard(Action action)
        {
            try { action(); }
            catch (Exception e) { report(e); }
        }

        internal static void report(Exception e)
        {
            Application.log(e.GetType().Name + ": " + e.Message, e.StackTrace ?? "", LogType.Exception);
        }

        internal static HashSet<MonoBehaviour> activeBehaviours(GameObject go)
        {
            return new HashSet<MonoBehaviour>(go.activeInHierarchy ? go.GetComponentsInChildren<MonoBehaviour>(false) : new MonoBehaviour[0]);
        }

        internal static void activationChanged(GameObject go, HashSet<MonoBehaviour> before)
        {
            var after = activeBehaviours(go);
            foreach (var b in before)
                if (!after.Contains(b))
                {
                    if (b.enabled && b.enabledSent) { b.enabledSent = false; invoke(b, "OnDisable", new object[0]); }
                    stopCoroutine(b, c => true);
                }
            foreach (var b in after)
                if (!before.Contains(b)) awaken(b);
        }

        internal static void awaken(Component c)
        {
            if (!(c is MonoBehaviour b) || b.destroyed) return;
            if (!b.awoken)
            {
                b.awoken = true;
                invoke(b, "Awake", new object[0]);
            }
            if (b.enabled && !b.enabledSent && b.gameObject.activeInHierarchy)
            {
                b.enabledSent = true;
                invoke(b, "OnEnable", new object[0]);
            }
        }

        internal static void enableChanged(MonoBehaviour b, bool value)
        {
            if (value) awaken(b);
            else if (b.enabledSent) { b.enabledSent = false; invoke(b, "OnDisable", new object[0]); }
        }

        internal static void destroyLater(Object obj, float t) { toDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + t)); }

        internal static void destroyNow(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.destroyed) return;
            if (obj is GameObject go)
            {
                foreach (var child in go.transform.children.ToArray()) destroyNow(child.gameObject);
                foreach (var c in go.components.ToArray()) destroyComponent(c);
                go.destroyed = true;
                if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
                roots.Remove(go);
            }
            else if (obj is Transform tr) destroyNow(tr.gameObject);
            else if (obj is Component comp)
            {
                destroyComponent(comp);
                comp.gameObject.components.Remove(comp);
            }
            else obj.destroyed = true;
        }

        static void destroyComponent(Component c)
        {
            if (c is MonoBehaviour b)
            {
                if (b.enabledSent) { b.enabledSent = false; invoke(b, "OnDisable", new object[0]); }
                if (b.awoken) invoke(b, "OnDestroy", new object[0]);
                stopCoroutine(b, x => true);
            }
            c.destroyed = true;
        }

        internal static Coroutine startCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null) return null;
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = owner, root = routine, methodName = methodName };
            c.stack.Push(routine);
            coroutines.Add(c);
            // As in Unity, the coroutine runs at once up to its first yield.
            advance(c);
            return c;
        }

        internal static void stopCoroutine(MonoBehaviour owner, Func<Coroutine, bool> which)
        {
            foreach (var c in coroutines.Where(c => c.owner == owner && which(c)).ToArray())
            {
                c.done = true;
                coroutines.Remove(c);
            }
        }

        static void stepCoroutines(bool endOfFrame)
        {
            foreach (var c in coroutines.ToArray())
            {
                if (c.done || (c.waitingOn is WaitForEndOfFrame) != endOfFrame) continue;
                if (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy) { c.done = true; coroutines.Remove(c); continue; }
                if (!ready(c.waitingOn)) continue;
                advance(c);
            }
        }

        static bool ready(object w)
        {
            switch (w)
            {
                case null: return true;
                case WaitForSeconds ws: return false;
                case Coroutine other: return other.done;
                case CustomYieldInstruction cy: return !cy.keepWaiting;
                case WWW www: return www.isDone;
                default: return true;
            }
        }

        // Steps the coroutine's innermost enumerator until it yields something to wait on, or ends.
        static void advance(Coroutine c)
        {
            c.waitingOn = null;
            while (c.stack.Count > 0)
            {
                var top = c.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e)
                {
                    report(e);
                    more = false;
                    c.stack.Clear();
                    break;
                }
                if (!more) { c.stack.Pop(); continue; }
                var y = top.Current;
                if (y is IEnumerator nested && !(y is CustomYieldInstruction)) { c.stack.Push(nested); continue; }
                // Waits are measured against Time.time, which here ignores timeScale. In Unity,
                // WaitForSeconds follows scaled time, so a timeScale of 0 holds it forever, while
                // here it still ends.
                if (y is WaitForSeconds ws) y = new WaitUntilTime(Time.time + ws.seconds);
                c.waitingOn = y;
                return;
            }
            c.done = true;
            coroutines.Remove(c);
        }

        sealed class WaitUntilTime : CustomYieldInstruction
        {
            readonly float until;
            public WaitUntilTime(float until) { this.until = until; }
            public override bool keepWaiting { get { return Time.time < until - 0.0001f; } }
        }
    }
}
