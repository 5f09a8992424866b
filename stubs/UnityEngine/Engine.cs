// Stand-in only (no Unity counterpart): the engine loop for host and tests. Plays frames with a fixed 1/30 s step, runs the
// MonoBehaviour life cycle, coroutines, Invoke and end-of-frame destroys, and keeps the scene's objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        public const float FrameTime = 1f / 30f;
        public static string ResourcesRoot = "Resources";
        public static string DataPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "game-data");
        public static RuntimePlatform Platform = RuntimePlatform.Android;
        public static bool LogToConsole = true;
        public static bool quitRequested { get; internal set; }
        public static int frameCount { get { return Time.s_frameCount; } }

        internal static int s_buildingAsset;
        internal static int s_suspend;
        static readonly List<GameObject> s_objects = new List<GameObject>();
        static readonly List<Component> s_components = new List<Component>();
        static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        static readonly List<Invocation> s_invokes = new List<Invocation>();
        static readonly List<KeyValuePair<Object, float>> s_destroys = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<(Type, string, int), MethodInfo> s_methods = new Dictionary<(Type, string, int), MethodInfo>();
        static float s_fixedAccum;
        internal static string s_pendingLevel;
        internal static AsyncOperation s_pendingLevelOp;

        class Invocation { public MonoBehaviour owner; public string method; public float at, rate; }

        public static void Run(float seconds)
        {
            int frames = Math.Max(1, (int)Math.Ceiling(seconds / FrameTime - 0.001f));
            for (int i = 0; i < frames && !quitRequested; i++) Step();
        }

        public static void Step()
        {
            WWW.WaitForAny(10f);
            // Each step moves time forward by a fixed 1/30 s, however long it took on the wall
            // clock, whereas Unity moves a frame forward by the real time it took.
            Time.Advance(1.0 / 30.0);
            RunStarts();
            s_fixedAccum += Time.deltaTime;
            while (Time.fixedDeltaTime > 0f && s_fixedAccum >= Time.fixedDeltaTime - 1e-5f)
            {
                s_fixedAccum -= Time.fixedDeltaTime;
                Time.s_inFixed = true;
                ForEachRunning("FixedUpdate");
                Time.s_inFixed = false;
                ResumeCoroutines(c => c.m_wait is WaitForFixedUpdate);
            }
            RunStarts();
            ForEachRunning("Update");
            RunInvokes();
            ResumeCoroutines(UpdatePhaseReady);
            ForEachRunning("LateUpdate");
            ResumeCoroutines(c => c.m_wait is WaitForEndOfFrame);
            EndOfFrame();
        }

        // ---- scene registry
        internal static void Register(GameObject go) { s_objects.Add(go); }
        internal static IEnumerable<GameObject> SceneObjects() { return s_objects.Where(g => !g.m_destroyed).ToArray(); }
        public static GameObject[] RootObjects() { return s_objects.Where(g => !g.m_destroyed && g.transform.m_parent == null).ToArray(); }

        internal static void ComponentAdded(Component c)
        {
            if (c is Transform) return;
            s_components.Add(c);
            if (s_suspend == 0) Refresh(c);
        }

        static bool Enabled(Component c) { return !(c is Behaviour b) || b.m_enabled; }

        internal static void Refresh(Component c)
        {
            if (c.m_destroyed || c is Transform || c.m_gameObject == null || c.m_gameObject.m_asset || s_suspend > 0) return;
            var go = c.m_gameObject;
            bool active = go.activeInHierarchy;
            if (active && !c.m_awoken)
            {
                c.m_awoken = true;
                Call(c, "Awake", null, 0);
                if (c.m_destroyed) return;
                active = go.activeInHierarchy;
            }
            bool on = active && Enabled(c) && c.m_awoken;
            if (on && !c.m_enabledCalled) { c.m_enabledCalled = true; Call(c, "OnEnable", null, 0); }
            else if (!on && c.m_enabledCalled) { c.m_enabledCalled = false; Call(c, "OnDisable", null, 0); }
            if (!go.activeInHierarchy && c is MonoBehaviour mb) foreach (var co in CoroutinesOf(mb)) co.Stop();
        }

        internal static void RefreshHierarchy(GameObject go)
        {
            if (go == null || go.m_asset || s_suspend > 0) return;
            foreach (var g in go.SelfAndDescendants().ToArray())
                foreach (var c in g.m_components.ToArray()) Refresh(c);
        }

        // ---- reflection messages
        internal static MethodInfo FindMethod(Type type, string name, int paramCount)
        {
            var key = (type, name, paramCount);
            if (s_methods.TryGetValue(key, out var m)) return m;
            for (var t = type; m == null && t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == paramCount && !x.IsGenericMethodDefinition);
            s_methods[key] = m;
            return m;
        }

        // Calls a message method if the component has it; returns whether it had one. A method returning IEnumerator starts a coroutine.
        internal static bool Call(Component c, string name, object arg, int argc)
        {
            var m = FindMethod(c.GetType(), name, argc);
            if (m == null) return false;
            try
            {
                var r = m.Invoke(c, argc == 0 ? null : new[] { arg });
                if (r is IEnumerator e && c is MonoBehaviour mb) StartCoroutine(mb, e, name);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (ArgumentException e) { Debug.LogException(e); }
            return true;
        }

        internal static bool Deliver(GameObject go, string name, object arg)
        {
            if (go == null || go.m_destroyed || (!go.m_asset && !go.activeInHierarchy)) return false;
            bool any = false;
            foreach (var c in go.m_components.ToArray())
            {
                if (c.m_destroyed || c is Transform) continue;
                var m1 = FindMethod(c.GetType(), name, 1);
                if (arg != null && m1 != null && m1.GetParameters()[0].ParameterType.IsInstanceOfType(arg)) any |= Call(c, name, arg, 1);
                else if (FindMethod(c.GetType(), name, 0) != null) any |= Call(c, name, null, 0);
                else if (m1 != null)
                {
                    var pt = m1.GetParameters()[0].ParameterType;
                    any |= Call(c, name, pt.IsValueType ? Activator.CreateInstance(pt) : null, 1);
                }
            }
            return any;
        }

        static bool Running(Component c) { return !c.m_destroyed && c.m_enabledCalled; }

        static void RunStarts()
        {
            foreach (var c in s_components.ToArray())
                if (!c.m_started && Running(c)) { c.m_started = true; Call(c, "Start", null, 0); }
        }

        static void ForEachRunning(string message)
        {
            foreach (var c in s_components.ToArray())
                if (c.m_started && Running(c)) Call(c, message, null, 0);
        }

        // Sends a message (e.g. OnApplicationPause with true) to every live component in the scene.
        public static void Broadcast(string message, object arg = null)
        {
            foreach (var c in s_components.ToArray())
                if (!c.m_destroyed && c.m_awoken) Call(c, message, arg, arg == null ? 0 : 1);
        }

        // ---- coroutines
        internal static IEnumerable<Coroutine> CoroutinesOf(MonoBehaviour mb) { return s_coroutines.Where(c => c.m_owner == mb && !c.m_done).ToArray(); }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string name)
        {
            if (routine == null) { Debug.LogError("StartCoroutine: routine is null"); return null; }
            if (owner.m_destroyed || owner.m_gameObject == null || owner.m_gameObject.m_asset || !owner.m_gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { m_owner = owner, m_routine = routine, m_methodName = name };
            s_coroutines.Add(co);
            Advance(co);
            return co;
        }

        static void Advance(Coroutine co)
        {
            if (co.m_done) return;
            bool more;
            try { more = co.m_routine.MoveNext(); }
            catch (Exception e) { Debug.LogException(e); more = false; }
            if (co.m_done) return;
            if (!more) { Finish(co); return; }
            var y = co.m_routine.Current;
            co.m_wait = y;
            co.m_frame = Time.s_frameCount;
            if (y is WaitForSeconds ws) co.m_resumeAt = Time.time + ws.m_Seconds;
            else if (y is Coroutine inner) { if (!inner.m_done) inner.m_waiter = co; }
            else if (y is IEnumerator nested)
            {
                var child = new Coroutine { m_owner = co.m_owner, m_routine = nested, m_waiter = co };
                co.m_wait = child;
                s_coroutines.Add(child);
                Advance(child);
            }
        }

        static void Finish(Coroutine co)
        {
            co.m_done = true;
            s_coroutines.Remove(co);
            var w = co.m_waiter;
            co.m_waiter = null;
            if (w != null && !w.m_done && ReferenceEquals(w.m_wait, co)) Advance(w);
        }

        static bool UpdatePhaseReady(Coroutine c)
        {
            if (c.m_frame >= Time.s_frameCount) return false;
            switch (c.m_wait)
            {
                case WaitForFixedUpdate _: case WaitForEndOfFrame _: return false;
                case WaitForSeconds _: return Time.time >= c.m_resumeAt;
                case Coroutine inner: return inner.m_done;
                case AsyncOperation op: return op.isDone;
                case WWW www: return www.isDone;
                default: return true;
            }
        }

        static void ResumeCoroutines(Func<Coroutine, bool> ready)
        {
            foreach (var co in s_coroutines.ToArray())
            {
                if (co.m_done) continue;
                if (co.m_owner.m_destroyed || !co.m_owner.m_gameObject.activeInHierarchy) { co.Stop(); s_coroutines.Remove(co); continue; }
                if (ready(co)) Advance(co);
            }
            s_coroutines.RemoveAll(c => c.m_done);
        }

        // ---- Invoke
        internal static void AddInvoke(MonoBehaviour mb, string method, float time, float rate)
        {
            s_invokes.Add(new Invocation { owner = mb, method = method, at = Time.time + time, rate = rate });
        }
        internal static void CancelInvoke(MonoBehaviour mb, string method) { s_invokes.RemoveAll(i => i.owner == mb && (method == null || i.method == method)); }
        internal static bool IsInvoking(MonoBehaviour mb, string method) { return s_invokes.Any(i => i.owner == mb && (method == null || i.method == method)); }

        static void RunInvokes()
        {
            foreach (var inv in s_invokes.ToArray())
            {
                if (inv.owner.m_destroyed) { s_invokes.Remove(inv); continue; }
                if (Time.time < inv.at || !s_invokes.Contains(inv)) continue;
                if (inv.rate > 0f) inv.at += inv.rate; else s_invokes.Remove(inv);
                if (!Call(inv.owner, inv.method, null, 0)) Debug.LogError("Trying to Invoke method: " + inv.owner.GetType().Name + "." + inv.method + " couldn't be called.");
            }
        }

        // ---- destroy
        internal static void QueueDestroy(Object o, float at) { s_destroys.Add(new KeyValuePair<Object, float>(o, at)); }

        static void EndOfFrame()
        {
            // Queued destroys take effect only here, after the end-of-frame coroutines have run;
            // Unity carries out Destroy after the Update loop but before rendering, so before
            // WaitForEndOfFrame resumes.
            foreach (var kv in s_destroys.ToArray())
                if (kv.Value <= Time.time) { s_destroys.Remove(kv); DestroyNow(kv.Key); }
            if (s_pendingLevel != null) LoadPendingLevel();
        }

        internal static void DestroyNow(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.m_destroyed || obj.m_dying) return;
            if (obj is GameObject go)
            {
                var all = go.SelfAndDescendants().ToArray();
                foreach (var g in all) g.m_dying = true;
                foreach (var g in all) foreach (var c in g.m_components.ToArray())
                        if (c.m_enabledCalled && !c.m_destroyed) { c.m_enabledCalled = false; Call(c, "OnDisable", null, 0); }
                foreach (var g in all) foreach (var c in g.m_components.ToArray())
                        if (c.m_awoken && !c.m_destroyed && !c.m_dying) { c.m_dying = true; Call(c, "OnDestroy", null, 0); }
                foreach (var g in all)
                {
                    foreach (var c in g.m_components) Forget(c);
                    g.m_destroyed = true;
                    s_objects.Remove(g);
                }
                go.transform.m_parent?.m_children.Remove(go.transform);
                go.transform.m_parent = null;
            }
            else if (obj is Component c)
            {
                if (c is Transform) { Debug.LogError("Can't destroy Transform component"); return; }
                c.m_dying = true;
                if (c.m_enabledCalled) { c.m_enabledCalled = false; Call(c, "OnDisable", null, 0); }
                if (c.m_awoken) Call(c, "OnDestroy", null, 0);
                Forget(c);
                c.m_gameObject?.m_components.Remove(c);
            }
            else obj.m_destroyed = true;
        }

        static void Forget(Component c)
        {
            c.m_destroyed = true;
            s_components.Remove(c);
            if (c is MonoBehaviour mb)
            {
                foreach (var co in CoroutinesOf(mb)) co.Stop();
                s_invokes.RemoveAll(i => i.owner == mb);
            }
        }

        // ---- levels
        static void LoadPendingLevel()
        {
            var op = s_pendingLevelOp;
            if (op != null && !op.allowSceneActivation) { op.m_progress = 0.9f; return; }
            var level = s_pendingLevel;
            s_pendingLevel = null;
            s_pendingLevelOp = null;
            foreach (var root in RootObjects())
                if (!root.m_dontDestroy) DestroyNow(root);
            Application.s_loadedLevelName = level;
            Time.s_levelLoadTime = Time.time;
            ViewFile.LoadLevelMarker(level);
            op?.Done();
            Broadcast("OnLevelWasLoaded", Application.loadedLevel);
        }

        // ---- quit
        internal static void Quit()
        {
            if (quitRequested) return;
            Broadcast("OnApplicationQuit");
            quitRequested = true;
        }
    }
}
