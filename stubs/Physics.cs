// Stand-in for the Unity engine's physics: colliders as world axis-aligned boxes, Rigidbody with gravity,
// forces, sweeps and push-out, collision and trigger messages, ray and overlap queries, layers.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }
    public enum RigidbodyConstraints { None = 0, FreezeRotation = 112 }

    public struct LayerMask {
        public int value;
        /// <summary>
        /// Only these built-in names resolve, so any layer named in the project settings gives -1
        /// here, whereas Unity returns its index.
        /// </summary>
        static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "FirstPersonIgnore", "Volume" };
        public static implicit operator int(LayerMask m) => m.value;
        public static implicit operator LayerMask(int v) => new LayerMask { value = v };
        public static int NameToLayer(string name) => Array.IndexOf(names, name);
        public static int GetMask(params string[] layerNames) => layerNames.Select(NameToLayer).Where(i => i >= 0).Aggregate(0, (m, i) => m | 1 << i);
    }

    public class Rigidbody : Component {
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public float mass { get; set; } = 1;
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
        public RigidbodyConstraints constraints { get; set; }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) {
            // Changes velocity at once, while Unity applies added forces during the next physics
            // step; in Force mode 10 N on a 1 kg body with a fixedDeltaTime of 0.02 adds 0.2 to
            // velocity.
            if (!isKinematic) velocity += Change(force, mode);
        }

        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force) {
            // Scales by mass rather than by the inertia tensor that Unity uses for torque.
            if (!isKinematic) angularVelocity += Change(torque, mode);
        }

        Vector3 Change(Vector3 f, ForceMode mode) => mode switch {
            ForceMode.Force => f * (Time.fixedDeltaTime / mass),
            ForceMode.Acceleration => f * Time.fixedDeltaTime,
            ForceMode.Impulse => f / mass,
            _ => f
        };

        // Pushes away from the centre, weaker toward the radius; the upward modifier lowers the centre.
        public void AddExplosionForce(float force, Vector3 explosionPosition, float radius, float upwardsModifier = 0, ForceMode mode = ForceMode.Force) {
            var pos = transform.position;
            var dist = Vector3.Distance(pos, explosionPosition);
            if (radius > 0 && dist > radius) return;
            var dir = (pos - (explosionPosition - Vector3.up * upwardsModifier)).normalized;
            if (dir == Vector3.zero) dir = Vector3.up;
            // Unity measures from the nearest point on the body's colliders and can add spin; this
            // stub measures from the transform's position and changes only velocity.
            AddForce(dir * (force * (radius > 0 ? 1 - dist / radius : 1)), mode);
        }
    }

    public abstract class Collider : Component {
        bool isEnabled = true;
        public bool enabled { get => isEnabled; set => isEnabled = value; }
        public bool isTrigger { get; set; }
        public Vector3 center { get; set; }
        internal abstract Vector3 LocalSize { get; }

        public Bounds bounds {
            get {
                var s = transform.lossyScale;
                // Size is scaled but never rotated, so a rotated box keeps its unrotated extents,
                // unlike Unity, whose bounds enclose the rotated shape.
                var size = Vector3.Scale(LocalSize, s);
                return new Bounds(transform.position + transform.rotation * Vector3.Scale(center, s),
                    new Vector3(Math.Abs(size.x), Math.Abs(size.y), Math.Abs(size.z)));
            }
        }

        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        public Vector3 ClosestPoint(Vector3 position) {
            var b = bounds;
            return Vector3.Min(Vector3.Max(position, b.min), b.max);
        }
    }

    public class BoxCollider : Collider {
        public Vector3 size { get; set; } = Vector3.one;
        internal override Vector3 LocalSize => size;
    }

    public class SphereCollider : Collider {
        public float radius { get; set; } = 0.5f;
        internal override Vector3 LocalSize => Vector3.one * (radius * 2);
    }

    public class CapsuleCollider : Collider {
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2;
        internal override Vector3 LocalSize => new Vector3(radius * 2, Math.Max(height, radius * 2), radius * 2);
    }

    public class MeshCollider : Collider {
        public bool convex { get; set; }
        /// <summary>
        /// Always a unit cube scaled by the transform, whatever the mesh, unlike Unity, which uses
        /// the mesh's shape.
        /// </summary>
        internal override Vector3 LocalSize => Vector3.one;
    }

    public struct ContactPoint {
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
    }

    public class Collision {
        internal ContactPoint contact;
        public Collider collider { get; internal set; }
        public Rigidbody rigidbody => collider.attachedRigidbody;
        public Transform transform => rigidbody ? rigidbody.transform : collider.transform;
        public Vector3 impulse { get; internal set; }
        /// <summary>
        /// The index is ignored and the single stored contact is returned.
        /// </summary>
        public ContactPoint GetContact(int index) => contact;
    }

    public struct RaycastHit {
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
        public Collider collider { get; internal set; }
        public Transform transform => collider?.transform;
        public override string ToString() => collider ? $"Hit {collider.name} at {point}" : "No hit";
    }

    public static class Physics {
        public const int DefaultRaycastLayers = ~(1 << 2);
        const int UI = 5;
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);
        static HashSet<(Collider, Collider)> touching = new(), triggering = new();

        static List<Collider> All() => Engine.Find<Collider>().Where(c => c.enabled).ToList();
        static bool Solid(Bounds b) => b.size.x > 0 && b.size.y > 0 && b.size.z > 0;
        static bool InMask(Collider c, int mask) => (mask & 1 << c.gameObject.layer) != 0;

        public static Collider[] OverlapSphere(Vector3 position, float radius) =>
            All().Where(c => Vector3.Distance(c.ClosestPoint(position), position) <= radius).ToArray();

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo) =>
            Raycast(new Ray(origin, direction), out hitInfo, Mathf.Infinity, DefaultRaycastLayers);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask) {
            hitInfo = default;
            float best = maxDistance;
            foreach (var c in All()) {
                var b = c.bounds;
                if (!InMask(c, layerMask) || !Solid(b)) continue;
                if (RayBox(ray.origin, ray.direction, b, out var t, out var n) && t <= best) {
                    best = t;
                    hitInfo = new RaycastHit { point = ray.origin + ray.direction * t, normal = n, collider = c };
                }
            }
            return hitInfo.collider != null;
        }

        public static bool Linecast(Vector3 start, Vector3 end, int layerMask = DefaultRaycastLayers) => Linecast(start, end, out _, layerMask);
        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = DefaultRaycastLayers) =>
            Raycast(new Ray(start, end - start), out hitInfo, Vector3.Distance(start, end), layerMask);

        // Slab test; a ray that starts inside a box does not hit it.
        static bool RayBox(Vector3 o, Vector3 d, Bounds b, out float t, out Vector3 normal) {
            float tmin = 0, tmax = float.PositiveInfinity;
            normal = Vector3.zero;
            bool inside = true;
            for (int i = 0; i < 3; i++) {
                if (o[i] < b.min[i] || o[i] > b.max[i]) inside = false;
                if (Math.Abs(d[i]) < 1e-8f) {
                    if (o[i] < b.min[i] || o[i] > b.max[i]) { t = 0; return false; }
                    continue;
                }
                float t1 = (b.min[i] - o[i]) / d[i], t2 = (b.max[i] - o[i]) / d[i];
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > tmin) {
                    tmin = t1;
                    normal = Vector3.zero;
                    normal[i] = d[i] > 0 ? -1 : 1;
                }
                tmax = Math.Min(tmax, t2);
                if (tmin > tmax) { t = 0; return false; }
            }
            t = tmin;
            return !inside;
        }

        static bool SameRoot(Collider a, Collider b) => a.transform.root == b.transform.root;
        static bool Overlap(Bounds a, Bounds b) {
            for (int i = 0; i < 3; i++) if (a.max[i] <= b.min[i] || a.min[i] >= b.max[i]) return false;
            return true;
        }

        internal static void Simulate(float dt) {
            var colliders = All();
            var now = new HashSet<(Collider, Collider)>();
            foreach (var rb in Engine.Find<Rigidbody>().Where(r => !r.isKinematic)) {
                if (!rb) continue;
                if (rb.useGravity) rb.velocity += gravity * dt;
                if (rb.constraints == RigidbodyConstraints.None && rb.angularVelocity != Vector3.zero)
                    rb.transform.rotation = Quaternion.Euler(rb.angularVelocity * (dt * Mathf.Rad2Deg)) * rb.transform.rotation;
                Move(rb, colliders, dt, now);
            }
            // Only enter and exit messages are sent; OnCollisionStay, which Unity sends each step,
            // never is.
            foreach (var pair in touching.Where(p => !now.Contains(p)).ToList()) {
                if (pair.Item1 && pair.Item2) {
                    Send(pair.Item1, pair.Item2, "OnCollisionExit", Vector3.zero, Vector3.zero, Vector3.zero);
                    Send(pair.Item2, pair.Item1, "OnCollisionExit", Vector3.zero, Vector3.zero, Vector3.zero);
                }
            }
            touching = now;

            // Only OnTriggerEnter is sent, with no OnTriggerStay or OnTriggerExit, and it fires
            // even when neither collider has a Rigidbody, which Unity requires for trigger
            // messages.
            var triggersNow = new HashSet<(Collider, Collider)>();
            foreach (var trigger in colliders.Where(c => c.isTrigger))
                foreach (var other in colliders)
                    if (other != trigger && !SameRoot(trigger, other) && trigger && other && Overlap(trigger.bounds, other.bounds)) {
                        triggersNow.Add((trigger, other));
                        if (triggering.Contains((trigger, other))) continue;
                        SendTrigger(trigger, other);
                        if (!other.isTrigger) SendTrigger(other, trigger);
                    }
            triggering = triggersNow;
        }

        static void SendTrigger(Collider receiver, Collider other) {
            foreach (var m in receiver.gameObject.components.OfType<MonoBehaviour>().ToList()) Engine.Send(m, "OnTriggerEnter", other);
        }

        static void Move(Rigidbody rb, List<Collider> colliders, float dt, HashSet<(Collider, Collider)> now) {
            // As the project's layer collision matrix has it, the UI layer's colliders are only for rays.
            var solid = colliders.Where(c => !c.isTrigger && c.gameObject.layer != UI && Solid(c.bounds)).ToList();
            var own = solid.Where(c => c.attachedRigidbody == rb).ToList();
            var others = solid.Where(c => own.Count > 0 && !SameRoot(c, own[0])).ToList();
            var delta = rb.velocity * dt;
            if (own.Count == 0) { rb.transform.position += delta; return; }
            // Sweeps the body's box along its motion so that a fast body stops at the first thing in its way.
            for (int pass = 0; pass < 3 && delta != Vector3.zero; pass++) {
                var box = Union(own);
                float first = 1;
                Collider hit = null;
                Vector3 normal = Vector3.zero;
                foreach (var c in others) {
                    var b = c.bounds;
                    if (!Solid(b) || !Sweep(box, delta, b, out var t, out var n) || t >= first) continue;
                    first = t; hit = c; normal = n;
                }
                rb.transform.position += delta * first;
                if (hit == null) break;
                Contact(rb, own[0], hit, normal, now);
                delta = delta * (1 - first);
                delta -= normal * Vector3.Dot(delta, normal);
            }
            // Pushes the body out of anything it was moved into.
            foreach (var c in others) {
                var box = Union(own);
                var b = c.bounds;
                if (!Solid(b) || !Overlap(box, b)) continue;
                int axis = 0;
                float depth = float.MaxValue, sign = 1;
                for (int i = 0; i < 3; i++) {
                    float up = b.max[i] - box.min[i], down = box.max[i] - b.min[i];
                    if (up < depth) { depth = up; axis = i; sign = 1; }
                    if (down < depth) { depth = down; axis = i; sign = -1; }
                }
                var n = Vector3.zero;
                n[axis] = sign;
                var otherBody = c.attachedRigidbody;
                bool shared = otherBody && !otherBody.isKinematic;
                rb.transform.position += n * (shared ? depth / 2 : depth);
                if (shared) otherBody.transform.position -= n * (depth / 2);
                Contact(rb, own[0], c, n, now);
            }
        }

        static void Contact(Rigidbody rb, Collider own, Collider other, Vector3 normal, HashSet<(Collider, Collider)> now) {
            var otherBody = other.attachedRigidbody;
            var relative = rb.velocity - (otherBody ? otherBody.velocity : Vector3.zero);
            var into = Vector3.Dot(relative, normal);
            var key = (own, other);
            now.Add(key);
            if (!touching.Contains(key) && !touching.Contains((other, own))) {
                touching.Add(key);
                var point = own.ClosestPoint(other.bounds.center);
                var impulse = normal * (-into * rb.mass);
                Send(own, other, "OnCollisionEnter", point, normal, impulse);
                Send(other, own, "OnCollisionEnter", point, -normal, impulse);
            }
            if (!rb) return;
            if (into < 0) rb.velocity -= normal * into;
            // Friction on what it rests on.
            if (normal.y > 0.5f) rb.velocity = new Vector3(rb.velocity.x * 0.9f, rb.velocity.y, rb.velocity.z * 0.9f);
        }

        static void Send(Collider receiver, Collider other, string message, Vector3 point, Vector3 normal, Vector3 impulse) {
            if (!receiver || !other) return;
            var collision = new Collision { collider = other, impulse = impulse, contact = new ContactPoint { point = point, normal = normal } };
            var targets = receiver.gameObject.components.OfType<MonoBehaviour>().ToList();
            var body = receiver.attachedRigidbody;
            if (body && body.gameObject != receiver.gameObject) targets.AddRange(body.gameObject.components.OfType<MonoBehaviour>());
            foreach (var m in targets) Engine.Send(m, message, collision);
        }

        static Bounds Union(List<Collider> cs) {
            Vector3 min = cs[0].bounds.min, max = cs[0].bounds.max;
            foreach (var c in cs) { min = Vector3.Min(min, c.bounds.min); max = Vector3.Max(max, c.bounds.max); }
            return new Bounds((min + max) / 2, max - min);
        }

        static bool Sweep(Bounds a, Vector3 d, Bounds b, out float t, out Vector3 normal) {
            float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
            normal = Vector3.zero;
            t = 0;
            for (int i = 0; i < 3; i++) {
                if (Math.Abs(d[i]) < 1e-9f) {
                    if (a.max[i] <= b.min[i] || a.min[i] >= b.max[i]) return false;
                    continue;
                }
                float t1 = (b.min[i] - a.max[i]) / d[i], t2 = (b.max[i] - a.min[i]) / d[i];
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > enter) {
                    enter = t1;
                    normal = Vector3.zero;
                    normal[i] = d[i] > 0 ? -1 : 1;
                }
                exit = Math.Min(exit, t2);
            }
            // A box already touching within a millimetre counts as hit at once.
            if (enter > exit || enter > 1 || exit <= 0 || enter * d.magnitude < -1e-3f) return false;
            t = Math.Max(0, enter);
            return true;
        }
    }
}
