// Stand-in for the Unity engine's player loop: boot, frames, lifecycle messages, coroutines, destruction, scene loads,
// instantiation and the text dump of the screen. The host (player/ or tests/) drives it through Engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        public const float FrameTime = 1f / 60f;
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<MonoBehaviour> startPending = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(Object obj, float at)> destroyQueue = new List<(Object, float)>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static (string name, AsyncOperation op)? pendingScene;
        internal static string sceneName = "";

        public static string Root = AppContext.BaseDirectory;
        public static string DataDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".dancingdoll");
        public static Action<string> Output = line => { };
        public static readonly List<string> Lines = new List<string>();
        public static Assembly Game;
        public static int FrameCount;

        public static event Action EarlyUpdate, TweenUpdate, OnReset;

        public static void Log(string line) { Lines.Add(line); Output(line); }

        // Clears every object, time, input and queue; the data folder stays. Stand-ins clear their own state on OnReset.
        public static void Reset()
        {
            while (objects.FirstOrDefault(g => g.transform.parent is null && !g.destroyed) is GameObject go) DestroyNow(go); // also what OnDisable/OnDestroy create
            objects.Clear(); startPending.Clear(); coroutines.Clear(); destroyQueue.Clear();
            pendingScene = null; sceneName = ""; FrameCount = 0; Lines.Clear();
            Time.Reset(); Input.Reset(); Resources.Clear(); PlayerPrefs.Reload();
            OnReset?.Invoke();
        }

        // Boots the game: RuntimeInitializeOnLoadMethods (BeforeSceneLoad), scene Init, then AfterSceneLoad.
        public static void Boot(Assembly game, string dataDir = null, int seed = 1)
        {
            Game = game;
            if (dataDir != null) DataDir = dataDir;
            Directory.CreateDirectory(DataDir);
            Reset();
            Random.InitState(seed);
            var inits = game.GetTypes().SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                .Select(m => (m, a: m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>())).Where(x => x.a != null).ToList();
            sceneName = "Init"; // in Unity the first scene is already loaded when these run
            // Only the BeforeSceneLoad and AfterSceneLoad load types run here. Unity also runs
            // methods marked SubsystemRegistration, AfterAssembliesLoaded or BeforeSplashScreen
            // earlier in startup, but this stub never calls them.
            foreach (var x in inits.Where(x => x.a.loadType == RuntimeInitializeLoadType.BeforeSceneLoad)) x.m.Invoke(null, null);
            LoadScene("Init");
            foreach (var x in inits.Where(x => x.a.loadType == RuntimeInitializeLoadType.AfterSceneLoad)) x.m.Invoke(null, null);
        }

        public static void Run(float seconds)
        {
            for (int i = 0, n = (int)Math.Round(seconds / FrameTime); i < n; i++) Step();
        }

        public static void Step()
        {
            FrameCount++;
            Time.Advance();
            Input.BeginFrame();
            AndroidPlugins.Deliver();
            foreach (var mb in startPending.ToList())
            {
                if (mb.destroyed) { startPending.Remove(mb); continue; }
                if (!mb.enabled || !mb.gameObject.activeInHierarchy) continue;
                startPending.Remove(mb);
                mb.started = true;
                Send(mb, "Start");
            }
            EarlyUpdate?.Invoke(); // input handlers run in the Update phase: what they create starts next frame, as in Unity
            ForEachLive("Update");
            foreach (var co in coroutines.ToList()) Resume(co);
            coroutines.RemoveAll(c => c.done);
            TweenUpdate?.Invoke();
            ForEachLive("LateUpdate");
            foreach (var d in destroyQueue.ToList())
                if (d.at <= Time.time) { destroyQueue.Remove(d); DestroyNow(d.obj); }
            if (pendingScene is var (name, op))
            {
                pendingScene = null;
                LoadScene(name);
                op.isDone = true;
            }
        }

        static void ForEachLive(string message)
        {
            foreach (var go in objects.ToList())
                foreach (var mb in go.components.OfType<MonoBehaviour>().ToList())
                    if (mb.started && !mb.destroyed && mb.enabled && go.activeInHierarchy) Send(mb, message);
        }

        public static void SetPointer(Vector2 screen, bool pressed) => Input.Set(screen, pressed);

        // ---- objects and lifecycle ----
        internal static void Register(GameObject go) { go.awoken = true; objects.Add(go); }
        internal static void Unregister(GameObject go) => objects.Remove(go);
        internal static IEnumerable<GameObject> LiveObjects() => objects.Where(g => !g.destroyed);

        internal static MethodInfo FindMethod(Type t, string name)
        {
            if (methods.TryGetValue((t, name), out var m)) return m;
            for (var ty = t; ty != null && ty != typeof(MonoBehaviour) && m == null; ty = ty.BaseType)
                m = ty.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= 1);
            return methods[(t, name)] = m;
        }

        internal static void Send(Component c, string message)
        {
            var m = FindMethod(c.GetType(), message);
            if (m == null || m.GetParameters().Length != 0) return;
            object result;
            try { result = m.Invoke(c, null); }
            catch (TargetInvocationException e) { Debug.LogError(e.InnerException.ToString()); return; }
            // Any parameterless message that returns an IEnumerator is started as a coroutine
            // here, Awake and Update included, whereas Unity does this only for Start and some
            // event messages.
            if (result is IEnumerator e2 && c is MonoBehaviour mb) mb.StartCoroutine(e2);
        }

        internal static void Awaken(Component c)
        {
            if (!(c is MonoBehaviour mb)) return;
            if (!mb.awoken) { mb.awoken = true; startPending.Add(mb); Send(mb, "Awake"); }
            if (mb.enabled && !mb.destroyed && mb.gameObject.activeInHierarchy) Send(mb, "OnEnable");
        }

        internal static void ActiveChanged(GameObject go, bool was)
        {
            bool now = go.activeInHierarchy;
            if (was == now) return;
            if (now) Activate(go); else Deactivate(go);
        }

        static void Activate(GameObject go)
        {
            if (!go.activeInHierarchy) return;
            go.awoken = true;
            foreach (var c in go.components.ToList()) if (!c.destroyed) Awaken(c);
            foreach (var child in go.transform.children.ToList()) Activate(child.gameObject);
        }

        static void Deactivate(GameObject go)
        {
            if (!go.activeSelf) return;
            foreach (var mb in go.components.OfType<MonoBehaviour>().ToList())
            {
                if (mb.enabled && mb.awoken) Send(mb, "OnDisable");
                StopCoroutines(mb, c => true);
            }
            foreach (var child in go.transform.children.ToList()) Deactivate(child.gameObject);
        }

        internal static void QueueDestroy(Object obj, float t) => destroyQueue.Add((obj, Time.time + t));

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy) Deactivate(go);
                Kill(go);
                go.transform.parentField?.children.Remove(go.transform);
                go.transform.parentField = null;
            }
            else if (obj is Component c)
            {
                if (c is MonoBehaviour mb && mb.awoken)
                {
                    if (mb.enabled && c.gameObject.activeInHierarchy) Send(mb, "OnDisable");
                    Send(mb, "OnDestroy");
                    StopCoroutines(mb, x => true);
                }
                c.destroyed = true;
                c.gameObject.components.Remove(c);
            }
            else obj.destroyed = true;
        }

        static void Kill(GameObject go)
        {
            foreach (var mb in go.components.OfType<MonoBehaviour>().ToList())
                if (mb.awoken) { Send(mb, "OnDestroy"); StopCoroutines(mb, x => true); }
            go.destroyed = true;
            foreach (var c in go.components) c.destroyed = true;
            objects.Remove(go);
            foreach (var child in go.transform.children.ToList()) Kill(child.gameObject);
        }

        // ---- instantiation ----
        internal static Object Clone(Object original, Transform parent, (Vector3 pos, Quaternion rot)? at, bool activate = true)
        {
            var srcGo = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>();
            var copy = CloneTree(srcGo, map);
            copy.name = srcGo.name + "(Clone)";
            foreach (var pair in map.ToList())
                if (pair.Key is Component from && !(from is Transform)) CopyFields(from, (Component)pair.Value, map);
            if (parent != null)
            {
                copy.transform.parentField = parent;
                parent.children.Add(copy.transform);
            }
            if (at is var (pos, rot)) { copy.transform.position = pos; copy.transform.rotation = rot; }
            if (activate) Activate(copy);
            return map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name, false) { layer = src.layer, tag = src.tag, activeSelfField = src.activeSelfField };
            go.awoken = false;
            map[src] = go;
            map[src.transform] = go.transform;
            go.transform.localPosition = src.transform.localPosition;
            go.transform.localRotation = src.transform.localRotation;
            go.transform.localScale = src.transform.localScale;
            foreach (var c in src.components.Skip(1))
            {
                var nc = go.AddInternal(c.GetType());
                if (c is Behaviour b) ((Behaviour)nc).enabledField = b.enabledField;
                map[c] = nc;
            }
            foreach (var child in src.transform.children)
            {
                var cc = CloneTree(child.gameObject, map);
                cc.transform.parentField = go.transform;
                go.transform.children.Add(cc.transform);
            }
            return go;
        }

        static bool Serialized(FieldInfo f, bool standIn) =>
            !f.IsStatic && !f.IsInitOnly && !typeof(Delegate).IsAssignableFrom(f.FieldType) &&
            f.GetCustomAttribute<NonSerializedAttribute>() == null &&
            (standIn || f.IsPublic || f.GetCustomAttribute<SerializeField>() != null);

        static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            for (var t = from.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                bool standIn = t.Assembly == typeof(Engine).Assembly;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (Serialized(f, standIn)) f.SetValue(to, CopyValue(f.GetValue(from), map));
            }
        }

        static object CopyValue(object v, Dictionary<Object, Object> map)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case string _: return v;
                case Array a:
                    var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) arr.SetValue(CopyValue(a.GetValue(i), map), i);
                    return arr;
                case IList l when v.GetType().IsGenericType:
                    var list = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var x in l) list.Add(CopyValue(x, map));
                    return list;
            }
            var type = v.GetType();
            if (type.IsValueType || !type.IsSerializable || type.Namespace?.StartsWith("System") == true) return v;
            var copy = Activator.CreateInstance(type, true);
            CopyFields(v, copy, map);
            return copy;
        }

        // ---- coroutines ----
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { owner = owner, root = routine };
            co.stack.Push(routine);
            coroutines.Add(co);
            Resume(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
        {
            foreach (var c in coroutines) if (c.owner == (object)owner && which(c)) c.stopped = true;
        }

        internal static IEnumerator Delayed(float t, Action a) { yield return new WaitForSeconds(t); a(); }

        static void Resume(Coroutine co)
        {
            if (co.done) return;
            if (co.stopped || co.owner.destroyed || !co.owner.gameObject.activeInHierarchy) { co.done = true; return; }
            if (co.frame == FrameCount) return;
            switch (co.wait)
            {
                case WaitForSeconds w when Time.time < co.resumeAt: return;
                case Coroutine c when !c.done: return;
                case AsyncOperation op when !op.isDone: return;
            }
            co.wait = null;
            while (co.stack.Count > 0)
            {
                var top = co.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogError(e.ToString()); co.done = true; return; }
                if (co.stopped) { co.done = true; return; }
                if (!moved) { co.stack.Pop(); continue; }
                var y = top.Current;
                if (y is IEnumerator nested) { co.stack.Push(nested); continue; }
                co.wait = y;
                co.frame = FrameCount;
                if (y is WaitForSeconds ws) co.resumeAt = Time.time + ws.seconds;
                return;
            }
            co.done = true;
        }

        // ---- scenes ----
        internal static AsyncOperation QueueScene(string name)
        {
            var op = new AsyncOperation();
            pendingScene = (name, op);
            return op;
        }

        public static void LoadScene(string name)
        {
            foreach (var go in objects.ToList())
                if (go.transform.parent is null && !go.keep && !go.destroyed) DestroyNow(go);
            sceneName = name;
            Log("[scene] " + name);
            var roots = Layout.BuildScene(Path.Combine(Root, "Scenes", name + ".json"));
            foreach (var r in roots) Activate(r);
        }

        // ---- screen dump ----
        public static List<string> Dump()
        {
            var lines = new List<string>();
            foreach (var go in objects.Where(g => g.transform.parent is null && g.activeInHierarchy).ToList()) DumpTree(go.transform, lines);
            return lines;
        }

        static void DumpTree(Transform t, List<string> lines)
        {
            if (!t.gameObject.activeSelf || t.lossyScale.x == 0 || t.lossyScale.y == 0) return; // hidden, or scaled to nothing
            foreach (var c in t.gameObject.components)
            {
                if (c is Behaviour b && !b.enabled) continue;
                var d = c.Describe();
                if (d == null) continue;
                var p = t.position;
                float z = t.eulerAngles.z;
                lines.Add($"{PathOf(t)}  {d}  @ ({p.x:0}, {p.y:0}, {p.z:0})" + (Math.Abs(z) > 0.5f && Math.Abs(z - 360) > 0.5f ? $" rot {z:0}" : ""));
            }
            foreach (var child in t.children.ToList()) DumpTree(child, lines);
        }

        // The camera that shows t: the nearest camera above it, else Camera.main.
        public static Camera CameraFor(Transform t)
        {
            for (var p = t; p != null; p = p.parent) { var c = p.GetComponent<Camera>(); if (c) return c; }
            return Camera.main;
        }

        public static string PathOf(Transform t) => t.parent is null ? t.name : PathOf(t.parent) + "/" + t.name;
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal IEnumerator root;
        internal object wait;
        internal float resumeAt;
        internal int frame = -1;
        internal bool stopped, done;
        internal string methodName;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        /// <summary>
        /// Progress is only ever 0 or 1 here, unlike Unity, which reports intermediate values while
        /// a scene loads.
        /// </summary>
        public float progress => isDone ? 1 : 0;
    }

    public static class Time
    {
        public static float timeScale = 1;
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static int frameCount => Engine.FrameCount;
        internal static void Reset() { timeScale = 1; deltaTime = unscaledDeltaTime = time = unscaledTime = 0; }
        /// <summary>
        /// Each frame advances by exactly FrameTime, times timeScale for the scaled values, whereas
        /// Unity measures the real time the frame took.
        /// </summary>
        internal static void Advance()
        {
            unscaledDeltaTime = Engine.FrameTime;
            deltaTime = Engine.FrameTime * timeScale;
            time += deltaTime;
            unscaledTime += unscaledDeltaTime;
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Engine.Log(message?.ToString() ?? "Null");
        /// <summary>
        /// The context object is ignored here, while Unity uses it to link the message to that
        /// object in the editor.
        /// </summary>
        public static void Log(object message, Object context) => Log(message);
        /// <summary>
        /// Warnings and errors go into the same text log, told apart only by a prefix, whereas
        /// Unity tags them with a log type.
        /// </summary>
        public static void LogWarning(object message) => Engine.Log("Warning: " + message);
        public static void LogError(object message) => Engine.Log("Error: " + message);
        public static void LogError(object message, Object context) => LogError(message);
        /// <summary>
        /// Both overloads draw nothing here, while Unity shows these lines in the editor's Scene
        /// view.
        /// </summary>
        public static void DrawLine(Vector3 a, Vector3 b) { }
        public static void DrawLine(Vector3 a, Vector3 b, Color c) { }
    }

    public static class Random
    {
        /// <summary>
        /// The generator starts from seed 1, so runs repeat unless reseeded, whereas Unity seeds
        /// its generator randomly at startup.
        /// </summary>
        static System.Random rng = new System.Random(1);
        public static void InitState(int seed) => rng = new System.Random(seed);
        public static int Range(int min, int max) => max <= min ? min : rng.Next(min, max);
        /// <summary>
        /// NextDouble stays below 1, so max is never returned here, while Unity's float Range and
        /// value include both ends.
        /// </summary>
        public static float Range(float min, float max) => min + (float)rng.NextDouble() * (max - min);
        public static float value => (float)rng.NextDouble();
    }
}
