// Stands in for the engine's physics on world-space axis-aligned boxes (the physics engine is not rebuilt).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }
    public enum ForceMode { Force, Impulse }

    public class Collider : Behaviour
    {
        public bool isTrigger;
        internal virtual Vector3 LocalCenter => Vector3.zero;
        internal virtual Vector3 LocalHalf => Vector3.one * 0.5f;

        // World-space box: scaled centre offset, |scale|-scaled half extents, rotation ignored.
        internal void Box(out Vector3 min, out Vector3 max)
        {
            Vector3 s = transform.lossyScale, c = LocalCenter, h = LocalHalf;
            Vector3 mid = transform.position + new Vector3(c.x * s.x, c.y * s.y, c.z * s.z);
            Vector3 e = new Vector3(Mathf.Abs(h.x * s.x), Mathf.Abs(h.y * s.y), Mathf.Abs(h.z * s.z));
            min = mid - e; max = mid + e;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero, size = Vector3.one;
        internal override Vector3 LocalCenter => center;
        internal override Vector3 LocalHalf => size * 0.5f;
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        internal override Vector3 LocalCenter => center;
        /// <summary>
        /// Spheres and character controllers become axis-aligned boxes here, whereas Unity collides
        /// true spheres and capsules.
        /// </summary>
        internal override Vector3 LocalHalf => new Vector3(radius, radius, radius);
    }

    public class CharacterController : Collider
    {
        public float radius = 0.5f, height = 2f;
        public Vector3 center;
        internal override Vector3 LocalCenter => center;
        internal override Vector3 LocalHalf => new Vector3(radius, height / 2f, radius);

        /// <summary>
        /// Unity's Move sweeps, slides along surfaces and returns collision flags. This one moves
        /// the full distance at once, returns nothing and then pushes out of any overlaps.
        /// </summary>
        public void Move(Vector3 motion)
        {
            transform.position += motion;
            Physics.PushOut(this, transform, null, Physics.Live());
        }
    }

    public class Rigidbody : Component
    {
        /// <summary>
        /// Step never integrates angularVelocity, so a body does not spin here as it would in
        /// Unity.
        /// </summary>
        public Vector3 linearVelocity, angularVelocity;
        public float mass = 1f, linearDamping = 0f;
        public bool useGravity = true, isKinematic = false;
        internal Vector3 pending; // force/mass per second, applied at the next Step

        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (mode == ForceMode.Impulse) linearVelocity += force / mass;
            else pending += force / mass;
        }
        public void AddForce(float x, float y, float z, ForceMode mode = ForceMode.Force) => AddForce(new Vector3(x, y, z), mode);
        /// <summary>
        /// The rotation is set at once, whereas Unity applies MoveRotation during the next physics
        /// step.
        /// </summary>
        public void MoveRotation(Quaternion q) => rotation = q;
        public void Move(Vector3 position, Quaternion rotation) { this.position = position; this.rotation = rotation; }
    }

    public class Collision
    {
        public Collider collider;
    }

    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public float distance;
        public Collider collider;
        /// <summary>
        /// This is always the collider's transform, whereas Unity gives the transform of the
        /// attached Rigidbody when there is one.
        /// </summary>
        public Transform transform => collider.transform;
    }

    public static class Physics
    {
        public static bool queriesHitBackfaces;
        static readonly Vector3 gravity = new Vector3(0f, -9.81f, 0f);
        static readonly HashSet<(Collider, Collider)> ignored = new HashSet<(Collider, Collider)>();
        static Dictionary<(Collider, Collider), bool> touching = new Dictionary<(Collider, Collider), bool>(); // value: trigger contact

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask, QueryTriggerInteraction q)
            => Sweep(ray.origin, ray.direction, 0f, maxDistance, layerMask, q, false).ToArray();

        public static bool SphereCast(Ray ray, float radius, float maxDistance, int layerMask, QueryTriggerInteraction q)
            => Sweep(ray.origin, ray.direction, radius, maxDistance, layerMask, q, false).Count > 0;

        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask)
            => Sweep(origin, direction, radius, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal, true).ToArray();

        public static bool Linecast(Vector3 start, Vector3 end, int layerMask)
            => Sweep(start, end - start, 0f, (end - start).magnitude, layerMask, QueryTriggerInteraction.UseGlobal, false).Count > 0;

        public static bool CheckSphere(Vector3 position, float radius, int layerMask)
        {
            foreach (var c in Query(layerMask, QueryTriggerInteraction.UseGlobal))
            {
                c.Box(out var lo, out var hi);
                if ((Clamp(position, lo, hi) - position).sqrMagnitude <= radius * radius) return true;
            }
            return false;
        }

        public static void IgnoreCollision(Collider a, Collider b) { ignored.Add((a, b)); ignored.Add((b, a)); }

        internal static void ResetState() { ignored.Clear(); touching.Clear(); }

        internal static void Step()
        {
            float dt = Time.fixedDeltaTime;
            var live = Live();
            foreach (var rb in Object.FindObjectsByType<Rigidbody>(FindObjectsSortMode.None))
            {
                Vector3 acc = rb.pending;
                rb.pending = Vector3.zero;
                if (rb.isKinematic) continue;
                if (rb.useGravity) acc += gravity;
                rb.linearVelocity = (rb.linearVelocity + acc * dt) * Mathf.Max(0f, 1f - rb.linearDamping * dt);
                rb.position += rb.linearVelocity * dt;
                foreach (var own in live)
                    if (!own.isTrigger && Under(own.transform, rb.transform)) PushOut(own, rb.transform, rb, live);
            }
            Contacts();
        }

        // Enabled colliders on active objects, scene order.
        internal static List<Collider> Live()
        {
            var l = new List<Collider>();
            foreach (var c in Object.FindObjectsByType<Collider>(FindObjectsSortMode.None)) if (c.enabled) l.Add(c);
            return l;
        }

        static IEnumerable<Collider> Query(int mask, QueryTriggerInteraction q)
        {
            foreach (var c in Live())
                if (((1 << c.gameObject.layer) & mask) != 0 && !(c.isTrigger && q == QueryTriggerInteraction.Ignore)) yield return c;
        }

        // Ray (radius 0) or sphere sweep against boxes grown by radius; startHits: boxes overlapped at the start hit at 0.
        static List<RaycastHit> Sweep(Vector3 o, Vector3 dir, float r, float maxD, int mask, QueryTriggerInteraction q, bool startHits)
        {
            var hits = new List<RaycastHit>();
            dir = dir.normalized;
            Vector3 g = Vector3.one * r;
            foreach (var c in Query(mask, q))
            {
                c.Box(out var lo, out var hi);
                // For colliders the sweep overlaps at its start, Unity reports a zero point, while
                // this stub reports the sweep origin.
                if (startHits && Clamp(o, lo - g, hi + g) == o)
                    hits.Add(new RaycastHit { point = o, distance = 0f, collider = c });
                else if (Slab(o, dir, lo - g, hi + g, out float t) && t <= maxD)
                    hits.Add(new RaycastHit { point = Clamp(o + dir * t, lo, hi), distance = t, collider = c });
            }
            return hits;
        }

        // Entry distance of a unit ray into [min,max]; false if missed, behind, or the origin is inside.
        static bool Slab(Vector3 o, Vector3 d, Vector3 min, Vector3 max, out float t)
        {
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            t = 0f;
            for (int i = 0; i < 3; i++)
            {
                float oi = Get(o, i), di = Get(d, i), lo = Get(min, i), hi = Get(max, i);
                if (Mathf.Abs(di) < 1e-8f) { if (oi < lo || oi > hi) return false; continue; }
                float t1 = (lo - oi) / di, t2 = (hi - oi) / di;
                near = Mathf.Max(near, Mathf.Min(t1, t2));
                far = Mathf.Min(far, Mathf.Max(t1, t2));
            }
            t = near;
            return near <= far && near >= 0f;
        }

        // Moves root so self leaves every solid collider outside root's hierarchy, along the least-overlap axis.
        internal static void PushOut(Collider self, Transform root, Rigidbody rb, List<Collider> live)
        {
            foreach (var c in live)
            {
                if (c == null || c.isTrigger || Under(c.transform, root) || ignored.Contains((self, c))) continue;
                self.Box(out var a0, out var a1);
                c.Box(out var b0, out var b1);
                int axis = -1; float best = float.MaxValue, sign = 0f; bool apart = false;
                for (int i = 0; i < 3 && !apart; i++)
                {
                    float up = Get(b1, i) - Get(a0, i), down = Get(a1, i) - Get(b0, i);
                    if (up <= 1e-4f || down <= 1e-4f) apart = true;
                    else if (up < best || down < best) { axis = i; sign = up < down ? 1f : -1f; best = Mathf.Min(up, down); }
                }
                if (apart) continue;
                Vector3 shift = Vector3.zero;
                Set(ref shift, axis, best * sign);
                root.position += shift;
                if (rb != null && Get(rb.linearVelocity, axis) * sign < 0f)
                {
                    Vector3 v = rb.linearVelocity;
                    Set(ref v, axis, 0f);
                    rb.linearVelocity = v;
                }
            }
        }

        // Enter/exit messages for pairs whose boxes touch (within 0.01) and at least one has a body.
        static void Contacts()
        {
            // Only Enter and Exit are sent, whereas Unity also sends Stay messages on every step
            // while a contact lasts.
            var live = Live();
            int n = live.Count;
            var lo = new Vector3[n]; var hi = new Vector3[n]; var body = new bool[n];
            for (int i = 0; i < n; i++) { live[i].Box(out lo[i], out hi[i]); body[i] = HasBody(live[i]); }
            var now = new Dictionary<(Collider, Collider), bool>();
            var enters = new List<(Collider, Collider)>();
            for (int i = 0; i < n; i++)
                for (int j = i + 1; j < n; j++)
                {
                    Collider a = live[i], b = live[j];
                    if (!(body[i] || body[j]) || !Near(lo[i], hi[i], lo[j], hi[j]) || ignored.Contains((a, b))
                        || Under(a.transform, b.transform) || Under(b.transform, a.transform)) continue;
                    var key = touching.ContainsKey((b, a)) ? (b, a) : (a, b);
                    if (touching.TryGetValue(key, out bool trig)) now[key] = trig;
                    else { now[key] = a.isTrigger || b.isTrigger; enters.Add(key); }
                }
            var old = touching;
            touching = now;
            foreach (var kv in old)
                if (!now.ContainsKey(kv.Key)) Notify(kv.Key.Item1, kv.Key.Item2, kv.Value, "Exit");
            foreach (var k in enters) Notify(k.Item1, k.Item2, now[k], "Enter");
        }

        static void Notify(Collider a, Collider b, bool trigger, string phase)
        {
            Tell(a, b, trigger, phase);
            Tell(b, a, trigger, phase);
        }

        static void Tell(Collider self, Collider other, bool trigger, string phase)
        {
            if (self == null || !self.gameObject.activeInHierarchy) return; // destroyed or deactivated side gets nothing
            if (trigger) Engine.Send(self.gameObject, "OnTrigger" + phase, other);
            else Engine.Send(self.gameObject, "OnCollision" + phase, new Collision { collider = other });
        }

        static bool HasBody(Collider c)
        {
            for (var t = c.transform; t != null; t = t.parent)
                if (t.GetComponent<Rigidbody>() != null || t.GetComponent<CharacterController>() != null) return true;
            return false;
        }

        static bool Under(Transform t, Transform root)
        {
            for (; t != null; t = t.parent) if (t == root) return true;
            return false;
        }

        static bool Near(Vector3 a0, Vector3 a1, Vector3 b0, Vector3 b1)
        {
            for (int i = 0; i < 3; i++)
                if (Get(a0, i) > Get(b1, i) + 0.01f || Get(b0, i) > Get(a1, i) + 0.01f) return false;
            return true;
        }

        static Vector3 Clamp(Vector3 p, Vector3 lo, Vector3 hi)
            => new Vector3(Mathf.Clamp(p.x, lo.x, hi.x), Mathf.Clamp(p.y, lo.y, hi.y), Mathf.Clamp(p.z, lo.z, hi.z));

        static float Get(Vector3 v, int i) => i == 0 ? v.x : i == 1 ? v.y : v.z;

        static void Set(ref Vector3 v, int i, float f) { if (i == 0) v.x = f; else if (i == 1) v.y = f; else v.z = f; }
    }
}
