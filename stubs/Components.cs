// Stand-in for the Unity engine's built-in components: Camera, Light, AudioSource and AudioClip (a sound
// prints "♪ <clip name>"), ParticleSystem, Animator (parameters and animation events), Canvas,
// NavMeshAgent (UnityEngine.AI) and LookAtConstraint (UnityEngine.Animations).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    public class Camera : Behaviour {
        public static Camera main => Engine.Find<Camera>().FirstOrDefault(c => c.enabled && c.tag == "MainCamera");
    }

    public class Light : Behaviour { }

    public class AudioClip : Object {
        public float length { get; private set; }
        public static AudioClip Create(string name, float length) => new AudioClip { name = name, length = length };
    }

    public class AudioSource : Behaviour {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1;
        public bool playOnAwake { get; set; }
        internal override void OnAwake() { if (playOnAwake) Play(); }
        public void Play() { if (clip) Engine.Print("♪ " + clip.name); }
        public void PlayOneShot(AudioClip oneShot) => PlayOneShot(oneShot, 1);
        public void PlayOneShot(AudioClip oneShot, float volumeScale) { if (oneShot) Engine.Print("♪ " + oneShot.name); }
        public void Stop() { }
    }

    public class ParticleSystem : Component {
        public struct MainModule { public float duration; }
        public MainModule main;
        public void Stop() { }
    }

    public class Animator : Behaviour {
        Dictionary<string, bool> parameters = new Dictionary<string, bool>();
        List<(string parameter, float delay, string function, string argument)> events = new();
        List<(float at, string function, string argument)> pending = new();

        /// <summary>Sets up an animation event: the clip that the parameter starts calls function(argument) after delay seconds.</summary>
        public void AddEvent(string parameter, float delay, string function, string argument) => events.Add((parameter, delay, function, argument));

        internal override void Cloned() {
            parameters = new Dictionary<string, bool>(parameters);
            events = events.ToList();
            pending = new();
        }

        public bool GetBool(string name) => parameters.TryGetValue(name, out var v) && v;
        public void SetBool(string name, bool value) {
            bool was = GetBool(name);
            parameters[name] = value;
            if (value && !was) Fire(name);
        }
        public void SetTrigger(string name) => Fire(name);
        public void StopPlayback() => pending.Clear();

        void Fire(string parameter) {
            foreach (var e in events.Where(e => e.parameter == parameter)) pending.Add((Time.time + e.delay, e.function, e.argument));
        }

        internal override void Tick() {
            foreach (var p in pending.Where(p => p.at <= Time.time).ToList()) {
                pending.Remove(p);
                gameObject.SendMessage(p.function, p.argument);
            }
        }
    }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public class Canvas : Behaviour {
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
    }
}

namespace UnityEngine.AI {
    public class NavMeshAgent : Behaviour {
        public float speed { get; set; } = 3.5f;
        Vector3? destination;

        public bool isOnNavMesh => enabled && gameObject.activeInHierarchy;
        public float remainingDistance => destination.HasValue ? Flat(destination.Value - transform.position).magnitude : 0;
        // Paths are found at once.
        public bool pathPending => false;

        static Vector3 Flat(Vector3 v) => new Vector3(v.x, 0, v.z);

        public bool SetDestination(Vector3 target) {
            if (!isOnNavMesh) {
                Debug.Log("\"SetDestination\" can only be called on an active agent that has been placed on a NavMesh.");
                return false;
            }
            destination = target;
            return true;
        }

        public void ResetPath() => destination = null;

        // Walks straight toward the destination at its speed, turning to face the way it goes.
        internal override void Tick() {
            if (!destination.HasValue) return;
            var to = Flat(destination.Value - transform.position);
            var step = speed * Time.deltaTime;
            if (to.magnitude <= step) {
                transform.position += to;
                destination = null;
                return;
            }
            transform.position += to.normalized * step;
            transform.rotation = Quaternion.LookRotation(to);
        }
    }
}

namespace UnityEngine.Animations {
    public struct ConstraintSource {
        public Transform sourceTransform { get; set; }
        public float weight { get; set; }
    }

    public class LookAtConstraint : Behaviour {
        List<ConstraintSource> sources = new List<ConstraintSource>();
        public bool constraintActive { get; set; }
        public Vector3 rotationOffset { get; set; }
        public float roll { get; set; }
        public int sourceCount => sources.Count;

        internal override void Cloned() => sources = sources.ToList();
        public int AddSource(ConstraintSource source) { sources.Add(source); return sources.Count - 1; }
        public ConstraintSource GetSource(int index) => sources[index];
        public void SetSource(int index, ConstraintSource source) => sources[index] = source;

        internal override void Tick() {
            if (!constraintActive || sources.Count == 0 || !sources[0].sourceTransform || sources[0].weight <= 0) return;
            transform.LookAt(sources[0].sourceTransform.position);
            transform.rotation = transform.rotation * Quaternion.Euler(rotationOffset);
        }
    }
}

namespace UnityEngine.Audio {
    internal class AudioMixerPlaceholder { }
}

namespace UnityEngine.Serialization {
    internal class SerializationPlaceholder { }
}
