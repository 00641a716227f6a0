// Stand-in for Unity's player loop. UnityEngine.Engine is not a Unity API: it is the stand-in's own entry, driven by
// host/ and the tests (Reset, Step, Run, RunUntil). Engine messages (Awake, OnEnable, Start, FixedUpdate, Update,
// LateUpdate, OnDisable, OnDestroy) are found by name, public or private, on the type or a base type (cached).
// Frame: frameCount++ and time += 0.02 s unscaled (deltaTime = 0.02 * timeScale); FrameStarted; pending Start
// calls; fixed steps (FixedUpdate, Physics.RunTriggers); Update; coroutines; async continuations (SyncContext.cs);
// Invoke timers; LateUpdate; deferred Destroy; scene loads that are due. Exceptions thrown by game messages are
// logged (Debug.LogException), as Unity does.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        public static event Action FrameStarted;
        public static event Action Resetting;
        public static bool QuitRequested { get; set; }

        /// <summary>Every line logged since the last Reset, prefixed "[Log] ", "[Warning] ", "[Error] " or "[Exception] ".</summary>
        public static readonly List<string> Log = new List<string>();

        internal const double Eps = 1e-6; // float-sized tolerance: 0.1f waits end at time 0.1
        internal static int nextId;
        internal static readonly List<Object> objects = new List<Object>();
        internal static readonly List<GameObject> gameObjects = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
        internal static readonly List<(Object obj, double due)> pendingDestroy = new List<(Object, double)>();
        internal static GameObject constructingFor;

        internal sealed class InvokeEntry
        {
            public MonoBehaviour owner;
            public string method;
            public double due;
            public int frame;
        }

        /// <summary>Fresh state: every object destroyed without messages, empty active scene "", clock at 0.</summary>
        public static void Reset()
        {
            foreach (var o in objects) o.destroyed = true;
            objects.Clear();
            gameObjects.Clear();
            coroutines.Clear();
            invokes.Clear();
            pendingDestroy.Clear();
            nextId = 0;
            SceneManager.ResetState();
            Time.ResetState();
            Resources.ResetState();
            PlayerPrefs.ResetState();
            Application.ResetState();
            QuitRequested = false;
            EngineSynchronizationContext.Instance.Clear();
            Log.Clear();
            Resetting?.Invoke();
        }

        public static void Step()
        {
            var outerContext = System.Threading.SynchronizationContext.Current;
            // The engine context is installed only for the length of Step and the outer one is
            // restored afterwards, so an await begun by host or test code between steps does not
            // resume inside the frame loop, whereas Unity keeps its own synchronization context on
            // the main thread.
            System.Threading.SynchronizationContext.SetSynchronizationContext(EngineSynchronizationContext.Instance);
            try { StepFrame(); }
            finally { System.Threading.SynchronizationContext.SetSynchronizationContext(outerContext); }
        }

        private static void StepFrame()
        {
            Time.BeginFrame();
            FrameStarted?.Invoke();
            RunStarts();
            Time.fixedAccum += Time.deltaD;
            while (Time.fixedAccum + Eps >= Time.FixedStep)
            {
                Time.fixedAccum -= Time.FixedStep;
                Time.fixedTimeD += Time.FixedStep;
                Time.inFixedStep = true;
                try
                {
                    RunPhase(m => m.FixedUpdate);
                    Physics.RunTriggers();
                }
                finally { Time.inFixedStep = false; }
            }
            RunPhase(m => m.Update);
            RunCoroutines();
            EngineSynchronizationContext.Instance.RunPending();
            RunInvokes();
            RunPhase(m => m.LateUpdate);
            ProcessDestroys();
            SceneManager.ProcessLoads();
            Compact();
        }

        public static void Run(int frames)
        {
            for (int i = 0; i < frames; i++) Step();
        }

        /// <summary>Steps until cond is true (checked before each frame and after the last); returns whether it came true.</summary>
        public static bool RunUntil(Func<bool> cond, int maxFrames)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (cond()) return true;
                Step();
            }
            return cond();
        }

        // ---- messages ----

        internal sealed class Messages
        {
            public MethodInfo Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnDisable, OnDestroy;
        }

        private static readonly Dictionary<Type, Messages> MessageCache = new Dictionary<Type, Messages>();
        private static readonly Dictionary<(Type, string, bool), MethodInfo> MethodCache = new Dictionary<(Type, string, bool), MethodInfo>();

        internal static Messages MessagesFor(Type t)
        {
            if (MessageCache.TryGetValue(t, out var m)) return m;
            m = new Messages
            {
                Awake = FindMethod(t, "Awake", false), OnEnable = FindMethod(t, "OnEnable", false),
                Start = FindMethod(t, "Start", false), FixedUpdate = FindMethod(t, "FixedUpdate", false),
                Update = FindMethod(t, "Update", false), LateUpdate = FindMethod(t, "LateUpdate", false),
                OnDisable = FindMethod(t, "OnDisable", false), OnDestroy = FindMethod(t, "OnDestroy", false),
            };
            MessageCache[t] = m;
            return m;
        }

        internal static MethodInfo FindMethod(Type type, string name, bool allowOneParameter)
        {
            var key = (type, name, allowOneParameter);
            if (MethodCache.TryGetValue(key, out var found)) return found;
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var t = type; t != null && t != typeof(Object) && found == null; t = t.BaseType)
                foreach (var m in t.GetMethods(flags))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition) continue;
                    int n = m.GetParameters().Length;
                    if (n == 0 || (n == 1 && allowOneParameter)) { found = m; break; }
                }
            MethodCache[key] = found;
            return found;
        }

        internal static void Call(object target, MethodInfo m, object[] args = null)
        {
            try { m.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
        }

        internal static void CallByName(Component c, string name, object value)
        {
            var m = FindMethod(c.GetType(), name, true);
            // A component without the method is skipped silently, so a SendMessage that reaches no
            // receiver at all logs nothing, whereas Unity by default logs an error for that case.
            if (m == null) return;
            if (m.GetParameters().Length == 0) Call(c, m);
            else Call(c, m, new[] { value });
        }

        internal static Component CreateComponent(Type type, GameObject go)
        {
            var prev = constructingFor;
            constructingFor = go;
            Component c;
            try { c = (Component)Activator.CreateInstance(type, true); }
            finally { constructingFor = prev; }
            c.go = go;
            SerializedFields.FillDefaults(c);
            c.msgs = MessagesFor(type);
            return c;
        }

        // ---- activation ----

        internal static void ActivateComponent(Component c)
        {
            if (c.destroyed || c.go == null || c.go.isAsset) return;
            if (!c.awoken)
            {
                c.awoken = true;
                if (c.msgs.Awake != null) Call(c, c.msgs.Awake);
                if (c.destroyed || !c.go.activeInHierarchy) return;
            }
            if (c.IsEnabled && !c.isOn)
            {
                c.isOn = true;
                if (c.msgs.OnEnable != null) Call(c, c.msgs.OnEnable);
            }
        }

        internal static void DeactivateComponent(Component c)
        {
            if (!c.isOn) return;
            c.isOn = false;
            if (c.msgs.OnDisable != null) Call(c, c.msgs.OnDisable);
        }

        /// <summary>Awake (first time) and OnEnable, parent before children, for a GameObject that became active.</summary>
        internal static void ActivateTree(GameObject go)
        {
            if (go.destroyed || !go.activeInHierarchy) return;
            foreach (var c in go.components.ToArray())
            {
                ActivateComponent(c);
                if (!go.activeInHierarchy) return;
            }
            foreach (var child in go.transform.children.ToArray()) ActivateTree(child.go);
        }

        /// <summary>OnDisable for a GameObject that became inactive; its coroutines stop.</summary>
        internal static void DeactivateTree(GameObject go)
        {
            foreach (var c in go.components.ToArray())
            {
                DeactivateComponent(c);
                (c as MonoBehaviour)?.StopAllCoroutinesInternal();
            }
            foreach (var child in go.transform.children.ToArray()) DeactivateTree(child.go);
        }

        // ---- destruction ----

        private static void ProcessDestroys()
        {
            for (int pass = 0; pass < 16 && pendingDestroy.Count > 0; pass++)
            {
                var due = new List<Object>();
                pendingDestroy.RemoveAll(p =>
                {
                    if (p.due > Time.timeD + Eps) return false;
                    due.Add(p.obj);
                    return true;
                });
                if (due.Count == 0) break;
                foreach (var o in due) DestroyNow(o);
            }
        }

        internal static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            switch (o)
            {
                case GameObject g:
                    if (g.activeInHierarchy) DeactivateTree(g);
                    CallOnDestroy(g);
                    g.transform.parentT?.children.Remove(g.transform);
                    MarkDestroyed(g);
                    break;
                case Transform _:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    break;
                case Component c:
                    DeactivateComponent(c);
                    (c as MonoBehaviour)?.StopAllCoroutinesInternal();
                    if (c.awoken && c.msgs.OnDestroy != null) Call(c, c.msgs.OnDestroy);
                    c.destroyed = true;
                    c.go?.components.Remove(c);
                    break;
                default:
                    o.destroyed = true;
                    break;
            }
        }

        private static void CallOnDestroy(GameObject g)
        {
            foreach (var c in g.components.ToArray())
                if (!c.destroyed && c.awoken && c.msgs.OnDestroy != null) Call(c, c.msgs.OnDestroy);
            foreach (var child in g.transform.children.ToArray()) CallOnDestroy(child.go);
        }

        private static void MarkDestroyed(GameObject g)
        {
            g.destroyed = true;
            foreach (var c in g.components)
            {
                c.destroyed = true;
                (c as MonoBehaviour)?.StopAllCoroutinesInternal();
            }
            foreach (var child in g.transform.children) MarkDestroyed(child.go);
        }

        private static void Compact()
        {
            objects.RemoveAll(o => o.destroyed);
            gameObjects.RemoveAll(g => g.destroyed);
            invokes.RemoveAll(e => e.owner.destroyed);
            coroutines.RemoveAll(c => c.done);
        }

        // ---- frame phases ----

        private static void RunStarts()
        {
            for (int pass = 0; pass < 16; pass++)
            {
                bool any = false;
                foreach (var go in gameObjects.ToArray())
                {
                    if (go.destroyed || !go.activeInHierarchy) continue;
                    for (int i = 0; i < go.components.Count && go.activeInHierarchy; i++)
                    {
                        var c = go.components[i];
                        if (c.destroyed || !c.awoken || c.started || !c.IsEnabled) continue;
                        c.started = true;
                        any = true;
                        // A Start declared to return IEnumerator only builds its iterator here and
                        // its body never runs, whereas Unity runs such a Start as a coroutine.
                        if (c.msgs.Start != null) Call(c, c.msgs.Start);
                    }
                }
                if (!any) break;
            }
        }

        private static void RunPhase(Func<Messages, MethodInfo> pick)
        {
            foreach (var go in gameObjects.ToArray())
            {
                if (go.destroyed) continue;
                for (int i = 0; i < go.components.Count && go.activeInHierarchy; i++)
                {
                    var c = go.components[i];
                    if (c.destroyed || !c.started || !c.IsEnabled) continue;
                    var m = pick(c.msgs);
                    if (m != null) Call(c, m);
                }
            }
        }

        /// <summary>Runs a coroutine until its next yield and records what it waits for.</summary>
        internal static void Advance(Coroutine co)
        {
            while (!co.done)
            {
                bool more;
                try { more = co.routine.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); more = false; }
                if (co.done) return;
                if (!more)
                {
                    co.done = true;
                    co.owner.coroutines.Remove(co);
                    foreach (var w in co.waiters.ToArray())
                        if (!w.done && w.waitFor == co)
                        {
                            w.waitFor = null;
                            Advance(w);
                        }
                    return;
                }
                co.readyFrame = Time.frameCount + 1;
                co.waitScaled = co.waitUnscaled = -1;
                co.waitFor = null;
                // Any other yielded value, such as null, WaitForEndOfFrame, WaitForFixedUpdate, an
                // AsyncOperation or an IEnumerator, only waits until the next frame's coroutine
                // phase, whereas Unity resumes those at the end of the frame, after a fixed step
                // or when the operation completes, and runs a yielded IEnumerator as a nested
                // coroutine.
                switch (co.routine.Current)
                {
                    case WaitForSeconds w: co.waitScaled = Time.timeD + w.seconds; break;
                    case WaitForSecondsRealtime w: co.waitUnscaled = Time.unscaledD + w.seconds; break;
                    case Coroutine nested:
                        if (nested.done) continue;
                        co.waitFor = nested;
                        nested.waiters.Add(co);
                        break;
                }
                return;
            }
        }

        private static void RunCoroutines()
        {
            foreach (var co in coroutines.ToArray())
            {
                if (co.done || co.waitFor != null || Time.frameCount < co.readyFrame) continue;
                if (co.waitScaled >= 0 && Time.timeD + Eps < co.waitScaled) continue;
                if (co.waitUnscaled >= 0 && Time.unscaledD + Eps < co.waitUnscaled) continue;
                if (co.owner.destroyed || !co.owner.go.activeInHierarchy) { co.done = true; continue; }
                Advance(co);
            }
            coroutines.RemoveAll(c => c.done);
        }

        private static void RunInvokes()
        {
            foreach (var e in invokes.ToArray())
            {
                if (e.owner.destroyed) { invokes.Remove(e); continue; }
                if (Time.frameCount < e.frame || Time.timeD + Eps < e.due) continue;
                invokes.Remove(e);
                var m = FindMethod(e.owner.GetType(), e.method, false);
                if (m == null) Debug.LogError($"Trying to Invoke method: {e.owner.GetType().Name}.{e.method} couldn't be called.");
                else Call(e.owner, m);
            }
        }
    }
}
