// Stand-in for UnityEngine (physics): colliders on world-space bounds, rigidbodies moved by velocity, queries, trigger/collision messages.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }

    public struct Ray
    {
        Vector3 o, d;
        public Ray(Vector3 origin, Vector3 direction) { o = origin; d = direction.normalized; }
        public Vector3 origin { get { return o; } set { o = value; } }
        public Vector3 direction { get { return d; } set { d = value.normalized; } }
        public override string ToString() { return "Origin: " + o + ", Dir: " + d; }
    }

    public struct RaycastHit
    {
        internal Collider m_Collider;
        public Vector3 point;
        public Vector3 normal;
        public float distance;
        public Collider collider { get { return m_Collider; } }
        public Transform transform { get { return m_Collider != null ? m_Collider.transform : null; } }
    }

    public struct ContactPoint
    {
        public Vector3 point;
        public Vector3 normal;
    }

    public class Collision
    {
        internal Collider m_Collider;
        internal ContactPoint[] m_Contacts;
        public Collider collider { get { return m_Collider; } }
        public GameObject gameObject { get { return m_Collider != null ? m_Collider.gameObject : null; } }
        public Transform transform { get { return rigidbody != null ? rigidbody.transform : m_Collider != null ? m_Collider.transform : null; } }
        public Rigidbody rigidbody { get { return m_Collider != null ? m_Collider.attachedRigidbody : null; } }
        public ContactPoint[] contacts { get { return m_Contacts; } }
    }

    public class Collider : Component
    {
        [SerializeField] bool m_Enabled = true;
        public bool isTrigger;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent) if (t.gameObject.GetComponent<Rigidbody>() is Rigidbody r) return r;
                return null;
            }
        }
        internal bool Active { get { return !destroyed && m_Enabled && go.Live; } }

        internal virtual Bounds WorldBounds() { return new Bounds(transform.position, Vector3.zero); }
        internal virtual bool IsSphere(out Vector3 c, out float r) { c = Vector3.zero; r = 0f; return false; }

        public Vector3 ClosestPoint(Vector3 position)
        {
            if (IsSphere(out Vector3 c, out float r))
            {
                Vector3 d = position - c;
                return d.magnitude <= r ? position : c + d.normalized * r;
            }
            Bounds b = WorldBounds();
            Vector3 mn = b.min, mx = b.max;
            return new Vector3(Mathf.Clamp(position.x, mn.x, mx.x), Mathf.Clamp(position.y, mn.y, mx.y), Mathf.Clamp(position.z, mn.z, mx.z));
        }

        // Ray test; returns the entry distance (origin inside gives no hit).
        internal virtual bool RayTest(Vector3 o, Vector3 d, float max, out float dist, out Vector3 normal)
        {
            dist = 0f; normal = Vector3.zero;
            if (IsSphere(out Vector3 c, out float r))
            {
                Vector3 oc = o - c;
                float b = Vector3.Dot(oc, d), cc = oc.sqrMagnitude - r * r;
                if (cc <= 0f) return false;
                float disc = b * b - cc;
                if (disc < 0f) return false;
                dist = -b - (float)Math.Sqrt(disc);
                if (dist < 0f || dist > max) return false;
                normal = (o + d * dist - c).normalized;
                return true;
            }
            Bounds bb = WorldBounds();
            Vector3 mn = bb.min, mx = bb.max;
            if (o.x > mn.x && o.x < mx.x && o.y > mn.y && o.y < mx.y && o.z > mn.z && o.z < mx.z) return false;
            float tmin = 0f, tmax = max;
            int axis = -1;
            for (int i = 0; i < 3; i++)
            {
                float oi = o[i], di = d[i];
                if (Math.Abs(di) < 1e-9f) { if (oi < mn[i] || oi > mx[i]) return false; continue; }
                float t1 = (mn[i] - oi) / di, t2 = (mx[i] - oi) / di;
                if (t1 > t2) { float s = t1; t1 = t2; t2 = s; }
                if (t1 > tmin) { tmin = t1; axis = i; }
                if (t2 < tmax) tmax = t2;
                if (tmin > tmax) return false;
            }
            dist = tmin;
            if (axis >= 0) normal[axis] = d[axis] > 0f ? -1f : 1f;
            else normal = -d;
            return true;
        }

        internal bool Overlaps(Collider other)
        {
            bool s1 = IsSphere(out Vector3 c1, out float r1), s2 = other.IsSphere(out Vector3 c2, out float r2);
            if (s1 && s2) return (c1 - c2).sqrMagnitude <= (r1 + r2) * (r1 + r2);
            if (s1) return (other.ClosestPoint(c1) - c1).sqrMagnitude <= r1 * r1;
            if (s2) return (ClosestPoint(c2) - c2).sqrMagnitude <= r2 * r2;
            return WorldBounds().Intersects(other.WorldBounds());
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        /// <summary>
        /// A box's world bounds are the axis-aligned box around its eight transformed corners, and
        /// ClosestPoint, raycasts and overlap tests all use that box for non-sphere colliders. A
        /// rotated BoxCollider therefore reaches further here than in Unity, which tests the
        /// oriented box.
        /// </summary>
        internal override Bounds WorldBounds()
        {
            Vector3 h = size * 0.5f, mn = Vector3.zero, mx = Vector3.zero;
            Transform t = transform;
            for (int i = 0; i < 8; i++)
            {
                Vector3 p = t.TransformPoint(center + new Vector3((i & 1) == 0 ? -h.x : h.x, (i & 2) == 0 ? -h.y : h.y, (i & 4) == 0 ? -h.z : h.z));
                mn = i == 0 ? p : Vector3.Min(mn, p);
                mx = i == 0 ? p : Vector3.Max(mx, p);
            }
            return new Bounds((mn + mx) * 0.5f, mx - mn);
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;

        internal float WorldRadius
        {
            get { Vector3 s = transform.lossyScale; return radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z))); }
        }
        internal override bool IsSphere(out Vector3 c, out float r) { c = transform.TransformPoint(center); r = WorldRadius; return true; }
        internal override Bounds WorldBounds() { float r = WorldRadius; return new Bounds(transform.TransformPoint(center), new Vector3(r, r, r) * 2f); }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public Vector3 angularVelocity;
        public bool isKinematic;

        internal void Integrate(float dt)
        {
            // Bodies move only by their velocity, with no gravity, drag, mass or collision
            // response. In Unity, a non-kinematic body also falls under gravity by default and is
            // pushed out of the colliders it touches.
            if (isKinematic) return;
            Transform t = transform;
            t.position += velocity * dt;
            if (angularVelocity.sqrMagnitude > 0f)
                t.rotation = Quaternion.AngleAxis(angularVelocity.magnitude * dt * Mathf.Rad2Deg, angularVelocity.normalized) * t.rotation;
        }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = -5;
        public const int AllLayers = -1;
        public static bool queriesHitTriggers = true;

        static readonly List<Collider> colliders = new List<Collider>();
        static readonly HashSet<(Collider, Collider)> ignored = new HashSet<(Collider, Collider)>();
        static readonly bool[,] ignoredLayers = new bool[32, 32];
        static Dictionary<(Collider, Collider), bool> contacts = new Dictionary<(Collider, Collider), bool>();

        internal static void Register(Collider c) { colliders.Add(c); }
        internal static void Unregister(Collider c) { colliders.Remove(c); }
        internal static void ResetAll() { colliders.Clear(); ignored.Clear(); Array.Clear(ignoredLayers); contacts.Clear(); queriesHitTriggers = true; }

        static (Collider, Collider) Key(Collider a, Collider b) { return a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a); }

        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
        {
            if (collider1 == null || collider2 == null) return;
            if (ignore) ignored.Add(Key(collider1, collider2)); else ignored.Remove(Key(collider1, collider2));
        }

        /// <summary>The layer collision matrix: colliders on these two layers send each other no contacts.</summary>
        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            ignoredLayers[layer1, layer2] = ignoredLayers[layer2, layer1] = ignore;
        }

        static bool Usable(Collider c, int mask, QueryTriggerInteraction q)
        {
            if (!c.Active || (mask & (1 << c.gameObject.layer)) == 0) return false;
            return !c.isTrigger || q == QueryTriggerInteraction.Collide || (q == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
        }

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var hits = new List<RaycastHit>();
            Vector3 d = direction.normalized;
            if (d.sqrMagnitude == 0f) return hits.ToArray();
            foreach (Collider c in colliders.ToArray())
                if (Usable(c, layerMask, queryTriggerInteraction) && c.RayTest(origin, d, maxDistance, out float dist, out Vector3 n))
                    hits.Add(new RaycastHit { m_Collider = c, point = origin + d * dist, normal = n, distance = dist });
            // Hits come back sorted nearest first in this stub, unlike Unity, where the order of
            // RaycastAll results is not guaranteed.
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits.ToArray();
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            RaycastHit[] all = RaycastAll(origin, direction, maxDistance, layerMask, queryTriggerInteraction);
            hitInfo = all.Length > 0 ? all[0] : default(RaycastHit);
            return all.Length > 0;
        }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            Vector3 d = end - start;
            return Raycast(start, d, out hitInfo, d.magnitude, layerMask, queryTriggerInteraction);
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var list = new List<Collider>();
            foreach (Collider c in colliders.ToArray())
                if (Usable(c, layerMask, queryTriggerInteraction) && (c.ClosestPoint(position) - position).sqrMagnitude <= radius * radius) list.Add(c);
            return list.ToArray();
        }

        // One physics step: move rigidbodies, then send trigger/collision enter/stay/exit for pairs with a rigidbody.
        internal static void Simulate(float dt)
        {
            Collider[] all = colliders.FindAll(c => c.Active).ToArray();
            var body = new Rigidbody[all.Length];
            var bodies = new HashSet<Rigidbody>();
            for (int i = 0; i < all.Length; i++) if ((body[i] = all[i].attachedRigidbody) != null) bodies.Add(body[i]);
            foreach (Rigidbody rb in bodies) rb.Integrate(dt);

            var now = new Dictionary<(Collider, Collider), bool>();
            for (int i = 0; i < all.Length; i++)
                for (int j = i + 1; j < all.Length; j++)
                {
                    Collider a = all[i], b = all[j];
                    Rigidbody ra = body[i], rbb = body[j];
                    if ((ra == null && rbb == null) || (ra != null && ra == rbb)) continue;
                    var key = Key(a, b);
                    if (ignored.Contains(key) || ignoredLayers[a.gameObject.layer, b.gameObject.layer] || !a.Overlaps(b)) continue;
                    bool trigger = a.isTrigger || b.isTrigger;
                    if (!trigger && (ra == null || ra.isKinematic) && (rbb == null || rbb.isKinematic)) continue;
                    now[key] = trigger;
                }
            var previous = contacts;
            contacts = now;
            foreach (var kv in now)
                Notify(kv.Key.Item1, kv.Key.Item2, kv.Value, previous.ContainsKey(kv.Key) ? "Stay" : "Enter");
            foreach (var kv in previous)
                if (!now.ContainsKey(kv.Key) && kv.Key.Item1.Active && kv.Key.Item2.Active)
                    Notify(kv.Key.Item1, kv.Key.Item2, kv.Value, "Exit");
        }

        static void Notify(Collider a, Collider b, bool trigger, string phase)
        {
            if (trigger)
            {
                Deliver(a, "OnTrigger" + phase, b);
                Deliver(b, "OnTrigger" + phase, a);
                return;
            }
            // Each collision carries one contact point: the point on b closest to the centre of
            // a's bounds. Unity reports the real contact points between the two shapes.
            Vector3 p = b.ClosestPoint(a.WorldBounds().center);
            Vector3 n = (a.WorldBounds().center - p).normalized;
            Deliver(a, "OnCollision" + phase, new Collision { m_Collider = b,
                m_Contacts = new[] { new ContactPoint { point = p, normal = n } } });
            Deliver(b, "OnCollision" + phase, new Collision { m_Collider = a,
                m_Contacts = new[] { new ContactPoint { point = p, normal = -n } } });
        }

        static void Deliver(Collider self, string message, object arg)
        {
            if (!Object.Alive(self)) return;
            Engine.SendToObject(self.gameObject, message, arg);
            Rigidbody rb = self.attachedRigidbody;
            if (rb != null && rb.gameObject != self.gameObject) Engine.SendToObject(rb.gameObject, message, arg);
        }
    }
}
