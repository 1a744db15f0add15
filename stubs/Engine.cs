// Stand-in for the Unity engine's player loop: frames, the script lifecycle, Invoke, coroutines, Destroy,
// scenes (SceneManager), Time, Debug, Gizmos, Application, Screen and Cursor.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using DG.Tweening;
using UnityEngine.SceneManagement;

namespace UnityEngine {
    /// <summary>The frame loop that the example drives: one Step is one frame of 1/60 s.</summary>
    public static class Engine {
        public const float FrameTime = 1f / 60f;
        public static TextWriter Out = Console.Out;
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<(MonoBehaviour owner, string method, float at)> invokes = new();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(Object obj, float at)> destroyQueue = new();
        internal static bool building;

        public static void Print(string line) => Out.WriteLine(line);

        /// <summary>Forgets every object, timer and static of the game, as a fresh start of the player does.</summary>
        public static void Reset(params Assembly[] gameAssemblies) {
            foreach (var go in objects.ToList()) DestroyNow(go);
            objects.Clear(); invokes.Clear(); coroutines.Clear(); destroyQueue.Clear();
            DOTween.tweens.Clear();
            Time.Reset();
            Application.quitting = false;
            SceneManager.Reset();
            foreach (var a in gameAssemblies)
                foreach (var t in a.GetTypes())
                    foreach (var f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                        if (!f.IsLiteral && !f.IsInitOnly && !t.IsGenericTypeDefinition)
                            f.SetValue(null, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null);
        }

        /// <summary>Builds a scene: objects made inside get their Awake calls once the builder has returned.</summary>
        public static void Build(Action builder) {
            int first = objects.Count;
            building = true;
            try { builder(); }
            finally { building = false; }
            foreach (var go in objects.Skip(first).ToList())
                if (go.Live) foreach (var c in go.components.ToList()) Awake(c);
        }

        /// <summary>Marks a hierarchy as a prefab: it gets no messages and no scene query finds it.</summary>
        public static T Prefab<T>(T obj) where T : Component {
            obj.transform.root.gameObject.prefabRoot = true;
            return obj;
        }

        /// <summary>Every component of type T on a live object, as the editor's hierarchy lists them.</summary>
        public static List<T> Find<T>() => LiveObjects().SelectMany(g => g.components).OfType<T>().ToList();

        internal static IEnumerable<GameObject> LiveObjects() => objects.Where(g => g.Live);

        static List<MonoBehaviour> Scripts() =>
            Find<MonoBehaviour>().Where(m => m.enabled && m.awoken).ToList();

        internal static void AwakeHierarchy(GameObject go) {
            if (!go.Live || building) return;
            foreach (var c in go.components.ToList()) Awake(c);
            foreach (var child in go.transform.children.ToList()) AwakeHierarchy(child.gameObject);
        }

        internal static void Awake(Component c) {
            if (c is MonoBehaviour m) {
                if (m.awoken) {
                    if (m.enabled) Send(m, "OnEnable", null);
                    return;
                }
                m.awoken = true;
                Send(m, "Awake", null);
                if (m.enabled) Send(m, "OnEnable", null);
            }
            else c.OnAwake();
        }

        internal static void Disable(GameObject go) {
            foreach (var m in go.GetComponentsInChildrenAll<MonoBehaviour>())
                if (m.enabled && m.awoken) Send(m, "OnDisable", null);
        }

        static IEnumerable<T> GetComponentsInChildrenAll<T>(this GameObject go) =>
            go.components.OfType<T>().Concat(go.transform.children.SelectMany(c => c.gameObject.GetComponentsInChildrenAll<T>()));

        static readonly Dictionary<(Type, string), MethodInfo> methods = new();
        static MethodInfo Find(Type type, string name) {
            if (methods.TryGetValue((type, name), out var m)) return m;
            for (var t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= 1);
            return methods[(type, name)] = m;
        }

        /// <summary>Calls a message by name; an exception is printed and the frame goes on.</summary>
        internal static void Send(MonoBehaviour target, string name, object arg) {
            var m = Find(target.GetType(), name);
            if (m == null) return;
            try {
                m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, m.GetParameters().Length == 0 ? null : new[] { arg }, null);
            }
            catch (Exception e) { Debug.LogException(e); }
        }

        internal static void ScheduleDestroy(Object obj, float at) => destroyQueue.Add((obj, at));

        public static void Step() {
            Time.BeginFrame();
            StartPending();
            if (Time.timeScale > 0 && Time.fixedDeltaTime > 0) {
                Time.fixedAccumulator += Time.deltaTime;
                float frameDelta = Time.deltaTime;
                for (int i = 0; i < 8 && Time.fixedAccumulator >= Time.fixedDeltaTime; i++) {
                    Time.fixedAccumulator -= Time.fixedDeltaTime;
                    Time.deltaTime = Time.fixedDeltaTime;
                    foreach (var m in Scripts()) Send(m, "FixedUpdate", null);
                    Physics.Simulate(Time.fixedDeltaTime);
                    Time.deltaTime = frameDelta;
                }
                if (Time.fixedAccumulator > Time.fixedDeltaTime) Time.fixedAccumulator = 0;
            }
            StartPending();
            foreach (var m in Scripts()) Send(m, "Update", null);
            foreach (var b in Find<Behaviour>().Where(b => b.enabled).ToList()) {
                try { b.Tick(); }
                catch (Exception e) { Debug.LogException(e); }
            }
            RunTimers();
            DOTween.UpdateAll();
            EndOfFrame();
        }

        static void StartPending() {
            foreach (var m in Scripts())
                if (!m.started) {
                    m.started = true;
                    Send(m, "Start", null);
                }
        }

        static void RunTimers() {
            foreach (var inv in invokes.Where(i => i.at <= Time.time).ToList()) {
                invokes.Remove(inv);
                if (inv.owner) Send(inv.owner, inv.method, null);
            }
            foreach (var c in coroutines.ToList()) {
                if (!c.owner || !c.owner.go.activeInHierarchy) c.done = true;
                else if (Time.time >= c.resumeAt) c.Step();
                if (c.done) coroutines.Remove(c);
            }
        }

        static void EndOfFrame() {
            foreach (var d in destroyQueue.Where(d => d.at <= Time.time).ToList()) {
                destroyQueue.Remove(d);
                if (d.obj) DestroyNow(d.obj);
            }
            SceneManager.LoadPending();
        }

        internal static void DestroyNow(Object obj) {
            if (obj is GameObject go) {
                if (go.Live) Disable(go);
                foreach (var child in go.transform.children.ToList()) DestroyNow(child.gameObject);
                foreach (var c in go.components) {
                    if (c is MonoBehaviour m && m.awoken) Send(m, "OnDestroy", null);
                    c.destroyed = true;
                    c.OnRemoved();
                }
                go.transform.SetParent(null, false);
                objects.Remove(go);
            }
            else if (obj is Component c) {
                if (c is MonoBehaviour m && m.awoken) {
                    if (m.enabled && c.go.Live) Send(m, "OnDisable", null);
                    Send(m, "OnDestroy", null);
                }
                c.go.components.Remove(c);
                c.OnRemoved();
            }
            obj.destroyed = true;
        }
    }

    public static class Time {
        public static float time { get; private set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        /// <summary>
        /// Equals unscaledTime, so it stands still within a frame, unlike Unity, where it reads the
        /// real clock at each call.
        /// </summary>
        public static float realtimeSinceStartup => unscaledTime;
        public static int frameCount { get; private set; }
        public static float timeScale { get; set; } = 1;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        internal static float fixedAccumulator;

        internal static void Reset() {
            time = deltaTime = unscaledTime = unscaledDeltaTime = fixedAccumulator = 0;
            frameCount = 0;
            timeScale = 1;
            fixedDeltaTime = 0.02f;
        }

        internal static void BeginFrame() {
            frameCount++;
            // Every frame lasts exactly 1/60 s here, however long it really took, unlike Unity,
            // which measures each frame's real duration.
            unscaledDeltaTime = Engine.FrameTime;
            unscaledTime += unscaledDeltaTime;
            deltaTime = unscaledDeltaTime * timeScale;
            time += deltaTime;
        }
    }

    public static class Debug {
        public static void Log(object message) => Engine.Print(message?.ToString());
        public static void LogException(Exception e) => Engine.Print($"{e.GetType().FullName}: {e.Message}\n{e.StackTrace}");
        /// <summary>
        /// Both draw nothing, unlike Unity, which shows them in the editor's Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
    }

    public static class Gizmos {
        /// <summary>
        /// Both draw nothing, unlike Unity, which draws them in the editor's Scene view.
        /// </summary>
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }

    public static class Application {
        internal static bool quitting;
        public static bool isQuitting => quitting;
        /// <summary>
        /// Settable and "1.0" by default, unlike Unity, where version is read-only and comes from
        /// the player settings.
        /// </summary>
        public static string version { get; set; } = "1.0";
        /// <summary>
        /// Stored but ignored, since Step always advances 1/60 s, unlike Unity, which paces frames
        /// by it.
        /// </summary>
        public static int targetFrameRate { get; set; }
        /// <summary>
        /// Only raises the flag and the loop keeps stepping, unlike a Unity player, which shuts
        /// down.
        /// </summary>
        public static void Quit() => quitting = true;
    }

    public static class Screen {
        /// <summary>
        /// Fixed at 1920 by 1080, unlike Unity, which reports the real window size.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor {
        /// <summary>
        /// Stored only; nothing hides or locks a real cursor, as Unity does.
        /// </summary>
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }
}

namespace UnityEngine.SceneManagement {
    public struct Scene {
        public int buildIndex { get; internal set; }
    }

    public sealed class AsyncOperation { }

    public static class SceneManager {
        static Action[] builders = Array.Empty<Action>();
        static int active = -1, pending = -1;

        /// <summary>The build's scenes, in build order, each as the code that lays it out.</summary>
        public static void Register(params Action[] scenes) => builders = scenes;
        internal static void Reset() { active = pending = -1; }

        public static Scene GetActiveScene() => new Scene { buildIndex = active };
        public static void LoadScene(int sceneBuildIndex) => pending = sceneBuildIndex;
        // A single-mode load already unloads the scene before it.
        public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex) => new AsyncOperation();

        internal static void LoadPending() {
            if (pending < 0) return;
            active = pending;
            pending = -1;
            foreach (var go in Engine.objects.Where(g => g.transform.parent == null).ToList()) Engine.DestroyNow(go);
            Engine.Build(builders[active]);
        }
    }
}
