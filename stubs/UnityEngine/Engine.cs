// Stand-in for the Unity engine's player loop: the one frame driver shared by the host and the tests.
// Not part of Unity's API: Engine.Tick(dt) runs one frame; Engine.RegisterScene gives a scene its builder.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        internal enum Phase { Update, Fixed, EndOfFrame }
        internal const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        internal static SceneData activeScene = new SceneData("Untitled", true);
        static readonly SceneData dontDestroyScene = new SceneData("DontDestroyOnLoad", true);
        internal static readonly List<SceneData> scenes = new List<SceneData> { activeScene, dontDestroyScene };
        static readonly SceneData assetScene = new SceneData("Assets", false);
        static SceneData buildingScene;
        static string pendingScene;
        static AsyncOperation pendingOperation;
        static bool started;

        static readonly List<Component> live = new List<Component>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(Object obj, float at)> destroyQueue = new List<(Object, float)>();
        static readonly List<Invocation> invokes = new List<Invocation>();
        static int deferDepth, assetDepth;
        static readonly List<GameObject> pendingObjects = new List<GameObject>();
        static readonly List<Component> pendingComponents = new List<Component>();
        static float fixedAccumulator;

        /// <summary>Runs at the start of each frame, after the frame count and time advance (input devices update here).</summary>
        public static event Action BeforeFrame;
        /// <summary>Runs after each frame's scripts, before destruction and scene changes (the networking stand-in syncs here).</summary>
        public static event Action AfterFrame;
        /// <summary>Set by Application.Quit.</summary>
        public static bool QuitRequested { get; internal set; }

        public static void RegisterScene(string name, Action build) => builders[name] = build;
        public static bool HasScene(string name) => builders.ContainsKey(name);

        /// <summary>Objects created inside the block are prefabs: they belong to no scene and run no life cycle until cloned.</summary>
        public static IDisposable Assets() { assetDepth++; return new Scope(() => assetDepth--); }

        /// <summary>Objects created inside the block wake (Awake, OnEnable) together when it ends, as a loaded scene does.</summary>
        public static IDisposable DeferLifecycle()
        {
            deferDepth++;
            return new Scope(() => { if (--deferDepth == 0) WakePending(); });
        }

        sealed class Scope : IDisposable
        {
            readonly Action end;
            public Scope(Action end) { this.end = end; }
            public void Dispose() => end();
        }

        /// <summary>Loads a scene now: the old scene's objects go, the builder makes the new ones, sceneLoaded is raised.</summary>
        public static void LoadScene(string name)
        {
            RunStartup();
            if (!builders.TryGetValue(name, out var build)) throw new ArgumentException($"Scene '{name}' couldn't be loaded because it has no builder.");
            foreach (var old in scenes.Where(s => s != dontDestroyScene).ToArray())
            {
                foreach (var root in old.roots.ToArray()) DestroyNow(root);
                old.isLoaded = false;
                scenes.Remove(old);
                SceneManager.RaiseUnloaded(new Scene(old));
            }
            var previous = activeScene;
            var scene = new SceneData(name, true);
            scenes.Insert(0, scene);
            activeScene = scene;
            buildingScene = scene;
            using (DeferLifecycle())
            {
                try { build(); }
                finally { buildingScene = null; }
            }
            SceneManager.RaiseLoaded(new Scene(previous), new Scene(scene));
        }

        internal static void RequestScene(string name, AsyncOperation op)
        {
            if (!builders.ContainsKey(name)) { Debug.LogError($"Scene '{name}' couldn't be loaded because it has no builder."); return; }
            pendingScene = name;
            pendingOperation = op;
        }

        // [RuntimeInitializeOnLoadMethod] methods of the game's scripts (the "Program" assembly) and of the
        // stand-ins run once, before the first scene.
        static void RunStartup()
        {
            if (started) return;
            started = true;
            try { Assembly.Load("Program"); } catch (System.IO.IOException) { }
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (asm != typeof(Engine).Assembly && !asm.GetReferencedAssemblies().Any(a => a.Name == typeof(Engine).Assembly.GetName().Name)) continue;
                foreach (var t in asm.GetTypes())
                    foreach (var m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (m.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute), false) && !m.ContainsGenericParameters) m.Invoke(null, null);
            }
        }

        /// <summary>Runs one frame: fixed steps with physics, Start, Update, coroutines and Invoke, LateUpdate, end of frame, destruction, scene change.</summary>
        public static void Tick(float dt)
        {
            RunStartup();
            Time.frameCount++;
            Time.unscaledDeltaTime = dt;
            Time.realtimeSinceStartup += dt;
            Time.unscaledTime += dt;
            Time.deltaTime = dt * Time.timeScale;
            Time.time += Time.deltaTime;
            Time.timeSinceLevelLoad += Time.deltaTime;
            BeforeFrame?.Invoke();

            RunStarts();
            fixedAccumulator += Time.deltaTime;
            // There is no cap on how far this loop catches up, and Time.deltaTime is never
            // clamped. In Unity, Time.maximumDeltaTime limits both, so one long frame runs fewer
            // fixed steps there than here. For example, with dt = 1 and fixedDeltaTime = 0.02,
            // this loop runs 50 FixedStep calls in one frame.
            while (fixedAccumulator >= Time.fixedDeltaTime && Time.fixedDeltaTime > 0f)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                FixedStep();
            }
            RunStarts();
            Broadcast("Update");
            RunInvokes();
            RunCoroutines(Phase.Update);
            Broadcast("LateUpdate");
            // OnGUI is called once per frame in this stub. Unity calls it several times per frame,
            // once for each GUI event such as Layout, Repaint and input events.
            Broadcast("OnGUI");
            RunCoroutines(Phase.EndOfFrame);
            AfterFrame?.Invoke();
            RunDestroys();
            if (pendingScene != null)
            {
                var name = pendingScene;
                var op = pendingOperation;
                pendingScene = null;
                pendingOperation = null;
                LoadScene(name);
                Time.timeSinceLevelLoad = 0f;
                op?.Complete();
            }
        }

        /// <summary>Runs frames of dt until the given number of seconds has passed.</summary>
        public static void Run(float seconds, float dt = 1f / 60f)
        {
            for (float t = 0f; t < seconds - 1e-4f; t += dt) Tick(dt);
        }

        static void FixedStep()
        {
            float saved = Time.deltaTime;
            Time.deltaTime = Time.fixedDeltaTime;
            Time.fixedTime += Time.fixedDeltaTime;
            Broadcast("FixedUpdate");
            Physics.Simulate(Time.fixedDeltaTime);
            RunCoroutines(Phase.Fixed);
            Time.deltaTime = saved;
        }

        static void RunStarts()
        {
            foreach (var c in live.ToArray())
                if (!c.started && c is Behaviour b && b.isActiveAndEnabled)
                {
                    c.started = true;
                    var result = Call(c, "Start");
                    if (result is System.Collections.IEnumerator e && c is MonoBehaviour mb) mb.StartCoroutine(e);
                }
        }

        static void Broadcast(string message)
        {
            foreach (var c in live.ToArray())
                if (c.started && ((Behaviour)c).isActiveAndEnabled) Call(c, message);
        }

        static void RunCoroutines(Phase phase)
        {
            foreach (var co in coroutines.ToArray())
            {
                if (co.done) { coroutines.Remove(co); continue; }
                if (co.Ready(phase)) co.Step();
                if (co.done) coroutines.Remove(co);
            }
        }

        // ---- messages by name, found once per type through its base classes.
        static readonly Dictionary<(Type, string), MethodInfo> messageCache = new Dictionary<(Type, string), MethodInfo>();

        internal static MethodInfo FindMessage(Type type, string name)
        {
            if (messageCache.TryGetValue((type, name), out var m)) return m;
            for (var t = type; m == null && t != null && t != typeof(Component) && t != typeof(ScriptableObject); t = t.BaseType)
                m = t.GetMethods(AnyInstance | BindingFlags.DeclaredOnly).FirstOrDefault(x => x.Name == name && !x.IsAbstract && !x.ContainsGenericParameters && x.GetParameters().Length <= 1);
            return messageCache[(type, name)] = m;
        }

        /// <summary>Calls a message on one component; an exception is logged, as the engine does, and the frame goes on.</summary>
        internal static object Call(Object c, string message, object arg = null)
        {
            var m = FindMessage(c.GetType(), message);
            if (m == null) return null;
            try { return m.Invoke(c, m.GetParameters().Length == 0 ? null : new[] { arg }); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
        }

        internal static void CallAwake(ScriptableObject so)
        {
            Call(so, "Awake");
            Call(so, "OnEnable");
        }

        /// <summary>Sends a message (OnTriggerEnter, OnCollisionEnter...) to every script of an active object.</summary>
        public static void SendToObject(GameObject go, string message, object arg)
        {
            if (go == null || !go.activeInHierarchy) return;
            foreach (var c in go.components.ToArray())
                if (c is MonoBehaviour && c.awoken && !c.destroyed) Call(c, message, arg);
        }

        // ---- creation and activation
        internal static void Register(GameObject go)
        {
            var scene = assetDepth > 0 ? assetScene : buildingScene ?? activeScene;
            go.sceneData = scene;
            scene.roots.Add(go);
            if (deferDepth > 0) pendingObjects.Add(go);
        }
        internal static void ComponentAdded(Component c)
        {
            if (deferDepth > 0) pendingComponents.Add(c);
            else Wake(c);
        }

        static void WakePending()
        {
            var objects = pendingObjects.ToArray();
            var comps = pendingComponents.ToArray();
            pendingObjects.Clear();
            pendingComponents.Clear();
            foreach (var go in objects)
                foreach (var c in go.components.ToArray()) Wake(c);
            foreach (var c in comps) Wake(c);
        }

        static void Wake(Component c)
        {
            if (c.awoken || c.destroyed || c is Transform || !c.gameObject.activeInHierarchy || !c.gameObject.scene.isLoaded) return;
            c.awoken = true;
            if (c is Behaviour) live.Add(c);
            Call(c, "Awake");
            if (c is Behaviour b && b.enabledSelf && c.gameObject.activeInHierarchy && !c.destroyed) Call(c, "OnEnable");
        }

        internal static void ActivationChanged(GameObject go, bool wasActive)
        {
            bool now = go.activeInHierarchy;
            if (now == wasActive || !go.scene.isLoaded) return;
            foreach (var c in go.InChildren(typeof(Component), true).ToArray())
            {
                if (!c.gameObject.activeSelf || !ActiveBetween(c.gameObject, go)) continue;
                if (now)
                {
                    if (!c.awoken) { if (deferDepth == 0) Wake(c); }
                    else if (c is Behaviour b && b.enabledSelf) Call(c, "OnEnable");
                }
                else if (c.awoken && c is Behaviour b)
                {
                    if (b.enabledSelf) Call(c, "OnDisable");
                    if (c is MonoBehaviour mb) mb.StopAllCoroutines();
                }
            }
        }
        static bool ActiveBetween(GameObject child, GameObject top)
        {
            for (var t = child.transform; t != null && t.gameObject != top; t = t.parent)
                if (!t.gameObject.activeSelf) return false;
            return true;
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!b.awoken || b.destroyed || !b.gameObject.activeInHierarchy) return;
            Call(b, b.enabledSelf ? "OnEnable" : "OnDisable");
        }

        // ---- destruction
        internal static void ScheduleDestroy(Object obj, float t) => destroyQueue.Add((obj, Time.time + t));

        static void RunDestroys()
        {
            var due = destroyQueue.Where(d => d.at <= Time.time).ToArray();
            destroyQueue.RemoveAll(d => d.at <= Time.time);
            foreach (var d in due)
                if (!d.obj.destroyed) DestroyNow(d.obj);
        }

        internal static void DestroyNow(Object obj)
        {
            switch (obj)
            {
                case GameObject go:
                    // The whole tree gets its messages while it is still whole, then goes.
                    var tree = go.InChildren(typeof(Component), true).ToArray();
                    foreach (var c in tree) Farewell(c);
                    foreach (var c in tree) Kill(c);
                    foreach (var c in tree) c.gameObject.destroyed = true;
                    if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
                    else RemoveRoot(go);
                    break;
                case Transform t:
                    DestroyNow(t.gameObject);
                    break;
                case Component c:
                    Farewell(c);
                    Kill(c);
                    c.gameObject.components.Remove(c);
                    break;
                default:
                    obj.destroyed = true;
                    break;
            }
        }

        static void Farewell(Component c)
        {
            if (c.destroyed || !c.awoken) return;
            if (c is Behaviour b && b.enabledSelf && c.gameObject.activeInHierarchy) Call(c, "OnDisable");
            Call(c, "OnDestroy");
        }

        static void Kill(Component c)
        {
            if (c.destroyed) return;
            if (c is MonoBehaviour mb) mb.StopAllCoroutines();
            invokes.RemoveAll(i => i.owner == c);
            live.Remove(c);
            c.destroyed = true;
        }

        // ---- Invoke
        sealed class Invocation
        {
            public MonoBehaviour owner;
            public string method;
            public float at, repeat;
        }

        internal static void AddInvoke(MonoBehaviour owner, string method, float time, float repeat)
            => invokes.Add(new Invocation { owner = owner, method = method, at = Time.time + time, repeat = repeat });
        internal static void CancelInvoke(MonoBehaviour owner, string method)
            => invokes.RemoveAll(i => i.owner == (object)owner && (method == null || i.method == method));
        internal static bool IsInvoking(MonoBehaviour owner, string method)
            => invokes.Any(i => i.owner == (object)owner && i.method == method);

        static void RunInvokes()
        {
            foreach (var i in invokes.ToArray())
            {
                if (i.at > Time.time || !invokes.Contains(i)) continue;
                if (i.repeat > 0f) i.at += i.repeat; else invokes.Remove(i);
                if (i.owner.destroyed) { invokes.Remove(i); continue; }
                var m = i.owner.GetType().GetMethod(i.method, AnyInstance);
                // A method name that matches nothing is skipped silently in this stub. Unity logs
                // an error saying the invoked method couldn't be called.
                try { m?.Invoke(i.owner, null); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            }
        }

        // ---- scenes and lookups
        internal static void MoveToDontDestroy(GameObject root)
        {
            if (root.transform.parent != null) return;
            RemoveRoot(root);
            AddRoot(root, dontDestroyScene);
        }

        internal static void RemoveRoot(GameObject go) => go.sceneData?.roots.Remove(go);
        internal static void AddRoot(GameObject go, SceneData scene)
        {
            go.sceneData = scene ?? activeScene;
            go.sceneData.roots.Add(go);
        }
        internal static int RootIndex(GameObject go) => go.sceneData?.roots.IndexOf(go) ?? 0;

        internal static IEnumerable<GameObject> Roots() => scenes.Where(s => s.isLoaded).SelectMany(s => s.roots.ToArray()).Where(g => !g.destroyed);

        internal static IEnumerable<Object> FindAll(Type type, bool includeInactive)
        {
            if (type == typeof(GameObject))
                return Roots().SelectMany(r => r.InChildren(typeof(Transform), includeInactive)).Select(t => (Object)t.gameObject).ToList();
            return Roots().SelectMany(r => r.InChildren(type, includeInactive)).Cast<Object>().ToList();
        }

        /// <summary>Destroys every object and forgets every scene, time and pending work: a fresh start for a test.</summary>
        public static void Reset()
        {
            foreach (var s in scenes.ToArray())
                foreach (var root in s.roots.ToArray()) DestroyNow(root);
            scenes.Clear();
            live.Clear(); coroutines.Clear(); destroyQueue.Clear(); invokes.Clear();
            pendingObjects.Clear(); pendingComponents.Clear();
            pendingScene = null; pendingOperation = null;
            activeScene = new SceneData("Untitled", true);
            scenes.Add(activeScene);
            scenes.Add(dontDestroyScene);
            fixedAccumulator = 0f;
            QuitRequested = false;
            Time.Reset();
            Physics.Reset();
        }
    }
}
