// Stand-in for the Unity player itself: not Unity's API, but what the host program (example/, tests/) uses to do the
// engine's part. It keeps the scene's objects, calls the scripts' messages (Awake, OnEnable, Start, FixedUpdate,
// Update, LateUpdate, OnDisable, OnDestroy) in Unity's order, runs one frame per Step, and loads the scenes the host registers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<(Object obj, float time)> toDestroy = new List<(Object, float)>();
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static readonly List<string> sceneOrder = new List<string>();
        static List<Component> pendingAwake;
        static int deferDepth;
        static string pendingScene;
        static AsyncOperation pendingAsync;
        static float fixedAccumulator;

        // Layer names by number and the tags, as Unity's project settings hold them; the host fills them in.
        public static readonly string[] Layers = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
            "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "" };
        public static string ActiveScene { get; private set; } = "";
        public static bool QuitRequested { get; internal set; }
        public static bool LogToConsole = true;

        // Hooks of the engine's other parts: physics each fixed step, animators and tweens after Update.
        internal static event Action FixedStep, AfterUpdate;

        public static void RegisterScene(string name, Action build) { if (!scenes.ContainsKey(name)) sceneOrder.Add(name); scenes[name] = build; }

        // Clears every object and all time, as a fresh start of the player.
        public static void Reset()
        {
            foreach (var go in objects.ToArray())
            {
                go.destroyed = true;
                foreach (var c in go.components) c.destroyed = true;
            }
            objects.Clear(); behaviours.Clear(); toDestroy.Clear();
            pendingScene = null; pendingAsync = null; QuitRequested = false; fixedAccumulator = 0;
            Time.Reset();
            Input.Reset();
            ResetHooks?.Invoke();
        }
        internal static event Action ResetHooks;

        // Loads a scene at once (the host's start); scripts load through SceneManager, at the end of the frame.
        public static void LoadScene(string name)
        {
            if (!scenes.TryGetValue(name, out var build)) throw new ArgumentException($"Scene '{name}' is not registered.");
            foreach (var go in objects.Where(o => o.transform.parent == null && !o.dontDestroy).ToArray()) DestroyNow(go);
            ActiveScene = name;
            using (DeferAwake()) build();
        }

        // Objects made inside this scope wake only when it ends, once the builder or Instantiate has set their fields.
        public static IDisposable DeferAwake()
        {
            if (deferDepth++ == 0) pendingAwake = new List<Component>();
            return new Scope();
        }
        sealed class Scope : IDisposable
        {
            bool done;
            public void Dispose()
            {
                if (done) return;
                done = true;
                if (--deferDepth > 0) return;
                var list = pendingAwake.OrderBy(c => c.GetInstanceID()).ToList();
                pendingAwake = null;
                foreach (var c in list) Refresh(c);
            }
        }

        /// <summary>Makes a template (a prefab): not in the scene, never woken, copied by Instantiate.</summary>
        public static GameObject Prefab(string name)
        {
            var go = new GameObject(name);
            go.asset = true;
            return go;
        }

        internal static void Register(GameObject go) => objects.Add(go);
        internal static void Register(Component c) { if (c is MonoBehaviour mb) behaviours.Add(mb); }
        internal static IEnumerable<GameObject> SceneObjects() => objects.Where(o => o.InScene).ToArray();
        internal static IEnumerable<Object> LiveObjects()
        {
            foreach (var go in SceneObjects())
            {
                if (!go.activeInHierarchy) continue;
                yield return go;
                foreach (var c in go.Alive) yield return c;
            }
        }

        internal static void RefreshHierarchy(GameObject go)
        {
            foreach (var c in go.components.ToArray()) Refresh(c);
            foreach (Transform child in go.transform) RefreshHierarchy(child.gameObject);
        }

        // Brings a component's life in line with its object's state: Awake once active, OnEnable/OnDisable as it goes.
        internal static void Refresh(Component c)
        {
            if (c.destroyed) return;
            bool inScene = c.gameObject.InScene;
            if (!inScene && !c.live) return;   // a template never wakes
            if (pendingAwake != null && inScene) { if (!pendingAwake.Contains(c)) pendingAwake.Add(c); return; }
            bool active = inScene && c.gameObject.activeInHierarchy;
            if (active && !c.awoken)
            {
                c.awoken = true;
                Send(c, "Awake");
                if (c.destroyed) return;
            }
            bool shouldLive = active && c.awoken && (!(c is Behaviour b) || b.enabled);
            if (shouldLive == c.live) return;
            c.live = shouldLive;
            c.OnLive(shouldLive);
            Send(c, shouldLive ? "OnEnable" : "OnDisable");
            if (!active && c is MonoBehaviour mb) mb.StopAllCoroutines();
        }

        static readonly Dictionary<(Type, string, int), MethodInfo> messages = new Dictionary<(Type, string, int), MethodInfo>();
        static MethodInfo Message(Type type, string name, int args)
        {
            lock (messages)
            {
                if (messages.TryGetValue((type, name, args), out var m)) return m;
                for (var t = type; t != null && m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == args);
                return messages[(type, name, args)] = m;
            }
        }
        internal static bool HasMessage(Component c, string name, int args = 0) => c is MonoBehaviour && Message(c.GetType(), name, args) != null;

        /// <summary>Calls a script's message by name, as Unity does; an exception is logged and the frame goes on.</summary>
        public static void Send(Component c, string name, params object[] args)
        {
            if (!(c is MonoBehaviour)) return;
            var m = Message(c.GetType(), name, args.Length);
            if (m == null) return;
            try { m.Invoke(c, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        internal static void ScheduleDestroy(Object obj, float delay) => toDestroy.Add((obj, Time.time + delay));

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            switch (obj)
            {
                case GameObject go:
                    foreach (Transform child in go.transform) DestroyNow(child.gameObject);
                    foreach (var c in go.components.ToArray()) DestroyNow(c);
                    go.transform.Detach();
                    go.destroyed = true;
                    objects.Remove(go);
                    break;
                case Component c:
                    if (c.live) { c.live = false; c.OnLive(false); Send(c, "OnDisable"); }
                    if (c.awoken) Send(c, "OnDestroy");
                    (c as MonoBehaviour)?.StopAllCoroutines();
                    c.destroyed = true;
                    if (c is MonoBehaviour mb) behaviours.Remove(mb);
                    break;
                default:
                    obj.destroyed = true;
                    break;
            }
        }

        internal static void LoadAtEndOfFrame(string name, AsyncOperation op)
        {
            if (!scenes.ContainsKey(name)) throw new ArgumentException($"Scene '{name}' couldn't be loaded because it has not been added to the build settings.");
            pendingScene = name;
            pendingAsync = op;
        }

        static void StartPending()
        {
            foreach (var mb in behaviours.ToArray())
                if (mb.live && !mb.started && !mb.destroyed) { mb.started = true; Send(mb, "Start"); }
        }
        static void CallAll(string message)
        {
            foreach (var mb in behaviours.ToArray())
                if (mb.live && mb.started && !mb.destroyed) Send(mb, message);
        }

        /// <summary>Runs one frame of dt seconds (real time): fixed steps and physics, Update, Invoke and coroutines,
        /// animators and tweens, LateUpdate, then the deferred destroys and a requested scene load.</summary>
        public static void Step(float dt)
        {
            Time.BeginFrame(dt);
            StartPending();
            fixedAccumulator += Time.deltaTime;
            while (fixedAccumulator >= Time.fixedDeltaTime && Time.fixedDeltaTime > 0f)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                Time.inFixedStep = true;
                CallAll("FixedUpdate");
                FixedStep?.Invoke();
                Time.inFixedStep = false;
            }
            StartPending();
            CallAll("Update");
            foreach (var mb in behaviours.ToArray()) if (!mb.destroyed) mb.RunTimers();
            AfterUpdate?.Invoke();
            CallAll("LateUpdate");
            foreach (var d in toDestroy.ToArray())
                if (d.time <= Time.time) { toDestroy.Remove(d); DestroyNow(d.obj); }
            if (pendingScene != null && (pendingAsync == null || pendingAsync.allowSceneActivation))
            {
                var (name, op) = (pendingScene, pendingAsync);
                pendingScene = null; pendingAsync = null;
                LoadScene(name);
                if (op != null) op.isDone = true;
            }
            Input.EndFrame();
        }

        /// <summary>Runs frames of dt until the given time has passed or the game quits.</summary>
        public static void Run(float seconds, float dt = 1f / 60f)
        {
            for (float t = 0; t < seconds && !QuitRequested; t += dt) Step(dt);
        }
    }

    public static class Time
    {
        public static float deltaTime => inFixedStep ? fixedDeltaTime : frameDelta;
        public static float time { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static int frameCount { get; private set; }
        static float frameDelta;
        internal static bool inFixedStep;

        internal static void BeginFrame(float dt)
        {
            unscaledDeltaTime = dt;
            unscaledTime += dt;
            frameDelta = dt * timeScale;
            time += frameDelta;
            frameCount++;
        }
        internal static void Reset()
        {
            time = unscaledTime = frameDelta = unscaledDeltaTime = 0f;
            timeScale = 1f; fixedDeltaTime = 0.02f; frameCount = 0;
        }
    }

    public static class Application
    {
        public static void Quit() => Engine.QuitRequested = true;
        public static bool isPlaying => true;
    }

    public static class Debug
    {
        static void Write(string kind, object message)
        {
            if (Engine.LogToConsole) Console.WriteLine(kind + (message ?? "Null"));
        }
        public static void Log(object message) => Write("", message);
        public static void Log(object message, Object context) => Write("", message);
        public static void LogWarning(object message) => Write("Warning: ", message);
        public static void LogError(object message) => Write("Error: ", message);
        public static void LogException(Exception exception) => Write("Exception: ", exception);
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f) { }
    }
}
