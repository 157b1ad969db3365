// Stand-in for UnityEngine (engine core): the host-driven player loop (frames, messages, coroutines, Invoke, Destroy).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        internal static double clock, realClock;
        public static float time { get { return (float)clock; } }
        /// <summary>
        /// Advances only by the dt handed to Engine.Step, unlike Unity, where it follows wall-clock
        /// time.
        /// </summary>
        public static float realtimeSinceStartup { get { return (float)realClock; } }
        /// <summary>
        /// Setting this changes nothing here, since FixedUpdate runs once per Step with the frame's
        /// deltaTime, unlike Unity, which runs FixedUpdate zero or more times per frame at this
        /// interval.
        /// </summary>
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }
    }

    // Host side of the stand-in engine: drives frames and scenes (not Unity API).
    public static class Engine
    {
        public static bool logToConsole;
        // Exceptions thrown by game code inside messages, coroutines and Invoke (Unity logs and goes on).
        public static readonly List<Exception> exceptions = new List<Exception>();

        static readonly List<GameObject> sceneObjects = new List<GameObject>();
        static readonly List<GameObject> deferredObjects = new List<GameObject>();
        static readonly List<MonoBehaviour> startQueue = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
        static readonly List<KeyValuePair<Object, float>> pendingDestroy = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<Type, Dictionary<string, MethodInfo>> methodCache = new Dictionary<Type, Dictionary<string, MethodInfo>>();
        internal static int assetDepth, buildDepth;
        internal static string pendingScene;
        static bool initialised;

        class InvokeEntry { public MonoBehaviour owner; public string name; public float time, rate; }

        // ---- host API ----
        public static void Step(float dt = 0.02f)
        {
            EnsureInit();
            Time.frameCount++;
            Time.unscaledDeltaTime = dt;
            Time.deltaTime = dt * Time.timeScale;
            Time.clock += Time.deltaTime;
            Time.realClock += dt;
            Input.BeginFrame();

            RunStarts();
            if (Time.deltaTime > 0f)
            {
                // Inside FixedUpdate, Time.deltaTime here still reads the frame's scaled delta,
                // unlike Unity, which returns fixedDeltaTime there.
                foreach (MonoBehaviour b in Behaviours()) if (b.started && b.enabledState && !b.destroyed) Send(b, "FixedUpdate");
                Physics.Simulate(Time.deltaTime);
            }
            RunStarts();
            foreach (MonoBehaviour b in Behaviours()) if (b.started && b.enabledState && !b.destroyed) Send(b, "Update");
            RunCoroutines(false);
            RunInvokes();
            foreach (GameObject g in sceneObjects.ToArray())
                if (g.Live)
                    foreach (Component c in g.components.ToArray())
                        if (!c.destroyed && (!(c is Behaviour) || c.enabledState)) Guard(c.EngineUpdate);
            foreach (MonoBehaviour b in Behaviours()) if (b.started && b.enabledState && !b.destroyed) Send(b, "LateUpdate");
            RunCoroutines(true);
            FlushDestroy();
            if (pendingScene != null)
            {
                string scene = pendingScene;
                pendingScene = null;
                LoadSceneNow(scene);
            }
        }

        public static void Run(float seconds, float dt = 0.02f)
        {
            int n = Math.Max(1, (int)Math.Round(seconds / dt));
            for (int i = 0; i < n; i++) Step(dt);
        }

        public static void Reset()
        {
            foreach (GameObject g in sceneObjects.ToArray()) if (g.tr.parentT == null) DestroyNow(g);
            sceneObjects.Clear(); deferredObjects.Clear(); startQueue.Clear(); coroutines.Clear(); invokes.Clear();
            pendingDestroy.Clear(); exceptions.Clear();
            assetDepth = buildDepth = 0;
            pendingScene = null;
            Time.clock = Time.realClock = 0d;
            Time.deltaTime = Time.unscaledDeltaTime = 0f;
            Time.frameCount = 0;
            Time.timeScale = 1f;
            Time.fixedDeltaTime = 0.02f;
            Input.ResetAll();
            PlayerPrefs.DeleteAll();
            Physics.ResetAll();
            Resources.ClearCache();
            EventSystems.EventSystem.pointerOverGameObject = false;
            Random.InitState(0);
        }

        // Objects created inside build get Awake/OnEnable only after it returns (as when Unity loads a scene).
        public static void BuildScene(Action build)
        {
            EnsureInit();
            buildDepth++;
            try { build(); }
            finally { buildDepth--; }
            if (buildDepth > 0) return;
            GameObject[] made = deferredObjects.ToArray();
            deferredObjects.Clear();
            foreach (GameObject g in made) g.deferred = false;
            foreach (GameObject g in made) if (!g.destroyed) Refresh(g);
        }

        public static void Pause(bool paused) { Broadcast("OnApplicationFocus", !paused); Broadcast("OnApplicationPause", paused); }

        // ---- internals ----
        internal static void EnsureInit()
        {
            if (initialised) return;
            initialised = true;
            // RuntimeInitializeOnLoadMethod methods run lazily on the first Step or BuildScene.
            // Their RuntimeInitializeLoadType is ignored, and only this assembly and the entry
            // assembly are scanned. Unity orders them by load type and finds them in every script
            // assembly.
            var asms = new List<Assembly> { typeof(Engine).Assembly };
            Assembly entry = Assembly.GetEntryAssembly();
            if (entry != null && !asms.Contains(entry)) asms.Add(entry);
            foreach (Assembly a in asms)
            {
                Type[] types;
                try { types = a.GetTypes(); } catch (ReflectionTypeLoadException e) { types = Array.FindAll(e.Types, t => t != null); }
                foreach (Type t in types)
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (m.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute), false) && m.GetParameters().Length == 0 && !m.ContainsGenericParameters)
                            Guard(() => m.Invoke(null, null));
            }
        }

        internal static IEnumerable<GameObject> SceneObjects()
        {
            foreach (GameObject g in sceneObjects.ToArray()) if (!g.destroyed) yield return g;
        }

        internal static IEnumerable<Object> FindAll(Type type)
        {
            bool wantGo = type == typeof(GameObject);
            foreach (GameObject g in sceneObjects.ToArray())
            {
                if (g.destroyed || g.deferred || g.building || !g.activeInHierarchy) continue;
                if (wantGo) { yield return g; continue; }
                foreach (Component c in g.components.ToArray()) if (!c.destroyed && type.IsInstanceOfType(c)) yield return c;
            }
        }

        static List<MonoBehaviour> Behaviours()
        {
            var l = new List<MonoBehaviour>();
            foreach (GameObject g in sceneObjects.ToArray())
                if (!g.destroyed && !g.isAsset)
                    foreach (Component c in g.components) if (c is MonoBehaviour m) l.Add(m);
            return l;
        }

        internal static void OnCreated(GameObject g)
        {
            if (assetDepth > 0) { g.isAsset = true; return; }
            sceneObjects.Add(g);
            if (buildDepth > 0) { g.deferred = true; deferredObjects.Add(g); }
        }

        internal static void OnComponentAdded(Component c)
        {
            if (c is Collider col && !c.go.isAsset) Physics.Register(col);
        }

        // Brings every component of g and its children in line with whether g is live (Awake, OnEnable, OnDisable).
        internal static void Refresh(GameObject g)
        {
            if (g == null) return;
            foreach (Component c in g.components.ToArray()) RefreshComponent(c);
            foreach (Transform t in g.tr.children.ToArray()) Refresh(t.gameObject);
        }

        internal static void RefreshComponent(Component c)
        {
            if (c.destroyed || (object)c.go == null) return;
            GameObject g = c.go;
            if (g.Live && !c.awoken)
            {
                c.awoken = true;
                if (c is MonoBehaviour) Send(c, "Awake");
            }
            if (!(c is Behaviour b)) return;
            bool want = !c.destroyed && g.Live && b.enabledValue;
            if (want && !b.enabledState)
            {
                b.enabledState = true;
                if (c is MonoBehaviour mb)
                {
                    Send(c, "OnEnable");
                    if (!mb.started && !mb.startQueued) { mb.startQueued = true; startQueue.Add(mb); }
                }
            }
            else if (!want && b.enabledState)
            {
                b.enabledState = false;
                if (c is MonoBehaviour) Send(c, "OnDisable");
            }
            if (c is MonoBehaviour m && !g.Live && !g.building && !g.deferred) StopCoroutines(m, null);
        }

        static void RunStarts()
        {
            while (startQueue.Count > 0)
            {
                MonoBehaviour[] batch = startQueue.ToArray();
                startQueue.Clear();
                foreach (MonoBehaviour b in batch)
                {
                    b.startQueued = false;
                    if (b.destroyed || b.started || !b.enabledState) continue;
                    b.started = true;
                    if (Send(b, "Start") is IEnumerator e) StartCoroutine(b, e);
                }
            }
        }

        // ---- messages ----
        // The named instance method (any visibility) declared by the script's class or its bases below MonoBehaviour,
        // taking argc parameters, else none.
        static MethodInfo FindMethod(Type type, string name, int argc)
        {
            if (!methodCache.TryGetValue(type, out var byName)) methodCache[type] = byName = new Dictionary<string, MethodInfo>();
            string key = argc + name;
            if (byName.TryGetValue(key, out MethodInfo found)) return found;
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
            {
                MethodInfo none = null;
                foreach (MethodInfo m in t.GetMethods(flags))
                    if (m.Name == name && !m.ContainsGenericParameters)
                    {
                        int n = m.GetParameters().Length;
                        if (n == argc) { found = m; break; }
                        if (n == 0) none = m;
                    }
                found = found ?? none;
            }
            byName[key] = found;
            return found;
        }

        // Calls the named method (any visibility) with arg if it takes one; returns its result.
        internal static object Send(Component c, string name, object arg = null)
        {
            MethodInfo m = FindMethod(c.GetType(), name, arg == null ? 0 : 1);
            if (m == null) return null;
            ParameterInfo[] ps = m.GetParameters();
            if (ps.Length == 1 && arg != null && !ps[0].ParameterType.IsInstanceOfType(arg)) return null;
            try { return m.Invoke(c, ps.Length == 0 ? null : new[] { arg }); }
            catch (TargetInvocationException e) { Report(e.InnerException ?? e); }
            return null;
        }

        internal static void SendToObject(GameObject g, string name, object arg = null)
        {
            if (!Object.Alive(g) || !g.activeInHierarchy || g.isAsset) return;
            foreach (Component c in g.components.ToArray()) if (c is MonoBehaviour && !c.destroyed) Send(c, name, arg);
        }

        static void Broadcast(string name, object arg = null)
        {
            foreach (MonoBehaviour b in Behaviours()) if (b.gameObject.activeInHierarchy && !b.destroyed) Send(b, name, arg);
        }

        static void Guard(Action a)
        {
            try { a(); }
            catch (TargetInvocationException e) { Report(e.InnerException ?? e); }
            catch (Exception e) { Report(e); }
        }

        static void Report(Exception e)
        {
            exceptions.Add(e);
            Debug.LogException(e);
        }

        // ---- coroutines ----
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = owner, routine = routine };
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        static void Advance(Coroutine co)
        {
            bool more;
            try { more = co.routine.MoveNext(); }
            catch (Exception e) { Report(e); more = false; }
            co.waitingOn = null; co.endOfFrame = false;
            co.resumeTime = float.NegativeInfinity; co.resumeFrame = Time.frameCount + 1;
            if (!more)
            {
                co.done = true;
                foreach (Coroutine w in coroutines.ToArray()) if (w.waitingOn == co && !w.done) Advance(w);
                return;
            }
            object y = co.routine.Current;
            // Only these four kinds of yielded value are waited on here, and any other value
            // resumes on the next frame, unlike Unity, which holds a CustomYieldInstruction while
            // its keepWaiting is true and resumes WaitForFixedUpdate after the physics step.
            if (y is WaitForSeconds ws) co.resumeTime = Time.time + ws.seconds;
            else if (y is WaitForEndOfFrame) { co.endOfFrame = true; co.resumeFrame = Time.frameCount; }
            else if (y is Coroutine inner) co.waitingOn = inner;
            else if (y is IEnumerator e) co.waitingOn = StartCoroutine(co.owner, e);
        }

        static bool Ready(Coroutine co, bool endOfFramePhase)
        {
            if (co.endOfFrame != endOfFramePhase || Time.frameCount < co.resumeFrame) return false;
            if (co.waitingOn != null) return co.waitingOn.done;
            return Time.time + 1e-5f >= co.resumeTime;
        }

        static void RunCoroutines(bool endOfFramePhase)
        {
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (co.done) continue;
                if (!Object.Alive(co.owner) || !co.owner.gameObject.activeInHierarchy) { co.done = true; continue; }
                if (Ready(co, endOfFramePhase)) Advance(co);
            }
            coroutines.RemoveAll(c => c.done);
        }

        internal static void StopCoroutines(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (Coroutine co in coroutines)
                if (co.owner == (object)owner && (routine == null || co.routine == routine)) co.done = true;
        }

        // ---- Invoke ----
        internal static void AddInvoke(MonoBehaviour owner, string name, float time, float rate)
        {
            invokes.Add(new InvokeEntry { owner = owner, name = name, time = Time.time + Math.Max(0f, time), rate = rate });
        }
        internal static void CancelInvoke(MonoBehaviour owner, string name)
        {
            invokes.RemoveAll(i => i.owner == (object)owner && (name == null || i.name == name));
        }
        internal static bool IsInvoking(MonoBehaviour owner, string name)
        {
            return invokes.Exists(i => i.owner == (object)owner && (name == null || i.name == name));
        }
        static void RunInvokes()
        {
            foreach (InvokeEntry i in invokes.ToArray())
            {
                if (!invokes.Contains(i)) continue;
                if (!Object.Alive(i.owner)) { invokes.Remove(i); continue; }
                if (Time.time + 1e-5f < i.time) continue;
                if (i.rate > 0f) i.time += i.rate; else invokes.Remove(i);
                Send(i.owner, i.name);
            }
        }

        // ---- Destroy ----
        internal static void ScheduleDestroy(Object o, float at)
        {
            pendingDestroy.Add(new KeyValuePair<Object, float>(o, at));
        }

        static void FlushDestroy()
        {
            for (int guard = 0; guard < 100; guard++)
            {
                var ready = pendingDestroy.FindAll(p => p.Value <= Time.time + 1e-5f);
                if (ready.Count == 0) break;
                pendingDestroy.RemoveAll(p => p.Value <= Time.time + 1e-5f);
                foreach (var p in ready) DestroyNow(p.Key);
            }
            pendingDestroy.RemoveAll(p => !Object.Alive(p.Key));
            sceneObjects.RemoveAll(g => g.destroyed);
        }

        internal static void DestroyNow(Object o)
        {
            if (!Object.Alive(o)) return;
            if (o is GameObject g)
            {
                var all = new List<GameObject>();
                Gather(g, all);
                foreach (GameObject x in all) x.building = true; // not live any more
                foreach (GameObject x in all)
                    foreach (Component c in x.components.ToArray())
                        if (c is Behaviour b && b.enabledState) { b.enabledState = false; if (c is MonoBehaviour) Send(c, "OnDisable"); }
                foreach (GameObject x in all)
                    foreach (Component c in x.components.ToArray())
                        if (c is MonoBehaviour && c.awoken) Send(c, "OnDestroy");
                g.tr.parentT?.children.Remove(g.tr);
                foreach (GameObject x in all)
                {
                    foreach (Component c in x.components) Forget(c);
                    x.destroyed = true;
                }
            }
            else if (o is Component c)
            {
                if (c is Transform) { Debug.LogError("Can't destroy Transform component of '" + c.name + "'."); return; }
                if (c is Behaviour b && b.enabledState) { b.enabledState = false; if (c is MonoBehaviour) Send(c, "OnDisable"); }
                if (c is MonoBehaviour && c.awoken) Send(c, "OnDestroy");
                c.go.components.Remove(c);
                Forget(c);
            }
            else o.destroyed = true;
        }

        static void Gather(GameObject g, List<GameObject> all)
        {
            all.Add(g);
            foreach (Transform t in g.tr.children) Gather(t.gameObject, all);
        }

        static void Forget(Component c)
        {
            c.destroyed = true;
            if (c is MonoBehaviour m) { StopCoroutines(m, null); CancelInvoke(m, null); }
            if (c is Collider col) Physics.Unregister(col);
        }

        // ---- scenes ----
        static void LoadSceneNow(string scene)
        {
            foreach (GameObject g in sceneObjects.ToArray())
                if (!g.destroyed && g.tr.parentT == null && !g.dontDestroyOnLoad) DestroyNow(g);
            sceneObjects.RemoveAll(g => g.destroyed);
            SceneManager.SetActive(scene);
            if (SceneManager.sceneBuilder != null) BuildScene(() => SceneManager.sceneBuilder(scene));
        }
    }
}
