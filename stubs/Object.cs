// Stand-in for the Unity engine's object model: Object, GameObject, Component, Behaviour, MonoBehaviour,
// ScriptableObject, the script attributes, and Instantiate/Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
    public class Object {
        internal bool destroyed;
        string objectName;
        public virtual string name { get => objectName; set => objectName = value; }

        static bool Alive(Object o) => (object)o != null && !o.destroyed;
        public static implicit operator bool(Object o) => Alive(o);
        public static bool operator ==(Object a, Object b) => Alive(a) || Alive(b) ? ReferenceEquals(a, b) : true;
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o is Object obj ? this == obj : o == null && !Alive(this);
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => $"{name} ({GetType().FullName})";

        public static T Instantiate<T>(T original) where T : Object => Clone(original, null, null, Quaternion.identity);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Clone(original, parent, null, Quaternion.identity);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Clone(original, null, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => Clone(original, parent, position, rotation);

        static T Clone<T>(T original, Transform parent, Vector3? position, Quaternion rotation) where T : Object {
            var root = original is GameObject g ? g : ((Component)(Object)original).gameObject;
            var map = new Dictionary<Object, Object>();
            var copy = CloneHierarchy(root, map);
            foreach (var pair in map.ToList())
                if (pair.Key is Component c && c is not Transform) CopyFields(c, (Component)pair.Value, map);
            copy.name = root.name + "(Clone)";
            copy.prefabRoot = false;
            if (parent) copy.transform.SetParent(parent, false);
            if (position.HasValue) {
                copy.transform.position = position.Value;
                copy.transform.rotation = rotation;
            }
            Engine.AwakeHierarchy(copy);
            return (T)map[original];
        }

        static GameObject CloneHierarchy(GameObject src, Dictionary<Object, Object> map) {
            var go = new GameObject(src.name, src.transform is RectTransform) { layer = src.layer, tag = src.tag, active = src.active };
            map[src] = go;
            map[src.transform] = go.transform;
            go.transform.localPosition = src.transform.localPosition;
            go.transform.localRotation = src.transform.localRotation;
            go.transform.localScale = src.transform.localScale;
            foreach (var c in src.components)
                if (c is not Transform) map[c] = go.AddComponentRaw(c.GetType());
            foreach (var child in src.transform.children) CloneHierarchy(child.gameObject, map).transform.SetParent(go.transform, false);
            return go;
        }

        // Scripts get their serialized fields (public or [SerializeField]); engine components all their state.
        static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map) {
            bool script = src.GetType().Assembly != typeof(Object).Assembly;
            for (var t = src.GetType(); t != typeof(Component); t = t.BaseType) {
                if (t == typeof(MonoBehaviour)) continue;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                    if (script && t.Assembly != typeof(Object).Assembly && !((f.IsPublic || f.IsDefined(typeof(SerializeField))) && Serializable(f.FieldType)))
                        continue;
                    // Lists and serializable class instances are shared with the original, and
                    // only arrays of Objects are copied and remapped, unlike Unity, which gives
                    // the clone its own copies of all serialized data.
                    f.SetValue(dst, Remap(f.GetValue(src), map));
                }
            }
            dst.Cloned();
        }

        // Serialized arrays, lists and strings of a script are never null, as after the engine loads them.
        internal static void InitSerialized(Component c) {
            for (var t = c.GetType(); t.Assembly != typeof(Object).Assembly; t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && Serializable(f.FieldType) && f.GetValue(c) == null && !typeof(Object).IsAssignableFrom(f.FieldType))
                        f.SetValue(c, f.FieldType == typeof(string) ? "" : f.FieldType.IsArray ? Array.CreateInstance(f.FieldType.GetElementType(), 0) : Activator.CreateInstance(f.FieldType));
        }

        static bool Serializable(Type t) {
            if (t.IsArray) return Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
                   || t.Assembly == typeof(Object).Assembly && t.IsValueType || t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t);
        }

        static object Remap(object value, Dictionary<Object, Object> map) {
            if (value is Object o) return map.TryGetValue(o, out var m) ? m : o;
            if (value is Array a && typeof(Object).IsAssignableFrom(a.GetType().GetElementType())) {
                var copy = (Array)a.Clone();
                for (int i = 0; i < copy.Length; i++) copy.SetValue(Remap(copy.GetValue(i), map), i);
                return copy;
            }
            return value;
        }

        public static void Destroy(Object obj) => Destroy(obj, 0);
        public static void Destroy(Object obj, float t) {
            if (obj) Engine.ScheduleDestroy(obj, Time.time + t);
        }

        public static T FindObjectOfType<T>() where T : Object => Engine.Find<T>().FirstOrDefault();
    }

    public class ScriptableObject : Object {
        /// <summary>
        /// No Awake or OnEnable is sent to the new instance, unlike Unity's CreateInstance.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T { name = typeof(T).Name };
    }

    public sealed class GameObject : Object {
        internal readonly List<Component> components = new List<Component>();
        internal bool active = true, prefabRoot;
        public Transform transform { get; }
        public int layer { get; set; }
        /// <summary>
        /// Any string is accepted, unlike Unity, which throws when a tag is not defined in the
        /// project.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public GameObject(string name = "GameObject") : this(name, false) { }
        public GameObject(string name, params Type[] components) : this(name, components.Contains(typeof(RectTransform))) {
            foreach (var t in components.Where(t => !typeof(Transform).IsAssignableFrom(t))) AddComponentRaw(t);
        }
        internal GameObject(string name, bool rect) {
            this.name = name;
            transform = (Transform)AddComponentRaw(rect ? typeof(RectTransform) : typeof(Transform));
            Engine.objects.Add(this);
        }

        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        internal bool IsPrefab => transform.root.gameObject.prefabRoot;
        internal bool Live => !destroyed && activeInHierarchy && !IsPrefab;

        internal Component AddComponentRaw(Type t) {
            var c = (Component)Activator.CreateInstance(t, true);
            c.go = this;
            if (c is MonoBehaviour) InitSerialized(c);
            components.Add(c);
            return c;
        }

        public T AddComponent<T>() where T : Component {
            var c = AddComponentRaw(typeof(T));
            if (Live && !Engine.building) Engine.Awake(c);
            return (T)c;
        }

        public void SetActive(bool value) {
            if (active == value) return;
            bool was = activeInHierarchy;
            active = value;
            if (!was && activeInHierarchy) Engine.AwakeHierarchy(this);
            if (was && !activeInHierarchy) Engine.Disable(this);
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        /// <summary>
        /// A name that no script on the object defines is silently ignored, unlike Unity, whose
        /// default options log an error.
        /// </summary>
        public void SendMessage(string methodName, object value) {
            foreach (var m in components.OfType<MonoBehaviour>().ToList()) Engine.Send(m, methodName, value);
        }
    }

    public class Component : Object {
        internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go.transform;
        public string tag { get => go.tag; set => go.tag = value; }
        public override string name { get => go.name; set => go.name = value; }

        internal virtual void Cloned() { }
        internal virtual void OnAwake() { }
        internal virtual void OnRemoved() { }
        internal virtual void Tick() { }

        public T GetComponent<T>() => go.GetComponent<T>();
        public bool TryGetComponent<T>(out T component) {
            component = go.GetComponent<T>();
            return component != null;
        }

        public T GetComponentInParent<T>() {
            for (var t = transform; t != null; t = t.parent)
                if (t.gameObject.activeInHierarchy && t.TryGetComponent(out T c)) return c;
            return default;
        }

        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();
        public T[] GetComponentsInChildren<T>() {
            var list = new List<T>();
            Collect(transform, list);
            return list.ToArray();
        }

        static void Collect<T>(Transform t, List<T> list) {
            if (!t.gameObject.activeInHierarchy) return;
            list.AddRange(t.gameObject.components.OfType<T>());
            foreach (var child in t.children) Collect(child, list);
        }
    }

    public class Behaviour : Component {
        bool isEnabled = true;
        public bool enabled {
            get => isEnabled;
            set {
                if (isEnabled == value) return;
                isEnabled = value;
                if (this is MonoBehaviour m && go.Live && m.awoken) Engine.Send(m, value ? "OnEnable" : "OnDisable", null);
            }
        }
        public bool isActiveAndEnabled => isEnabled && go.Live;
    }

    public class MonoBehaviour : Behaviour {
        internal bool awoken, started;

        public void Invoke(string methodName, float time) => Engine.invokes.Add((this, methodName, Time.time + time));

        /// <summary>
        /// Starts even when the object is inactive, unlike Unity, which logs an error and does not
        /// start the coroutine.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine) {
            var c = new Coroutine { owner = this, routine = routine };
            Engine.coroutines.Add(c);
            c.Step();
            return c;
        }
    }

    public sealed class Coroutine {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal float resumeAt;
        internal bool done;

        internal void Step() {
            try {
                done = !routine.MoveNext();
                // Only WaitForSeconds delays the coroutine; any other yielded value, a nested
                // Coroutine or IEnumerator included, resumes it next frame, unlike Unity, which
                // waits for the nested routine to finish.
                resumeAt = routine.Current is WaitForSeconds w ? Time.time + w.seconds : 0;
            }
            catch (Exception e) {
                done = true;
                Debug.LogException(e);
            }
        }
    }

    public sealed class WaitForSeconds {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    public sealed class ExecuteInEditMode : Attribute { }
    public sealed class CreateAssetMenuAttribute : Attribute { }
    public enum RuntimeInitializeLoadType { SubsystemRegistration }
    /// <summary>
    /// Nothing ever calls a method with this attribute, unlike Unity, which runs it at startup.
    /// </summary>
    public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute {
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) { }
    }
}
