// Part of the Unity engine stand-in: plain physics (Rigidbody, BoxCollider, Raycast, oriented-box contacts, trigger and collision messages).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Rigidbody : Component
    {
        [SerializeField] private float m_Mass = 1f;
        [SerializeField] private bool m_IsKinematic;
        [SerializeField] private Vector3 m_CenterOfMass;
        private Vector3 m_Velocity;
        private Vector3 m_AngularVelocity;

        public Vector3 velocity
        {
            get { return m_Velocity; }
            set { m_Velocity = value; }
        }

        /// <summary>Radians per second, world axes.</summary>
        public Vector3 angularVelocity
        {
            get { return m_AngularVelocity; }
            set { m_AngularVelocity = value; }
        }

        public float mass
        {
            get { return m_Mass; }
            set { m_Mass = Math.Max(1e-7f, value); }
        }

        public bool isKinematic { get { return m_IsKinematic; } set { m_IsKinematic = value; } }
        public Vector3 centerOfMass { get { return m_CenterOfMass; } set { m_CenterOfMass = value; } }
    }

    public class Collider : Component
    {
        [SerializeField] private bool m_IsTrigger;

        public bool isTrigger { get { return m_IsTrigger; } set { m_IsTrigger = value; } }

        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.m_Parent)
                {
                    Rigidbody rb = t.gameObject.GetComponent<Rigidbody>();
                    if (Alive(rb)) return rb;
                }
                return null;
            }
        }

        // World oriented box: center, unit axes, half extents. False when the collider has no box shape.
        internal virtual bool GetBox(out Vector3 center, out Vector3 ax0, out Vector3 ax1, out Vector3 ax2, out Vector3 half)
        {
            center = ax0 = ax1 = ax2 = half = Vector3.zero;
            // A collider type that does not override this has no shape here, so Step and Raycast
            // skip it; in Unity every collider shape collides and can be hit by raycasts.
            return false;
        }
    }

    public class BoxCollider : Collider
    {
        [SerializeField] private Vector3 m_Center = Vector3.zero;
        [SerializeField] private Vector3 m_Size = Vector3.one;

        public Vector3 center { get { return m_Center; } set { m_Center = value; } }
        public Vector3 size { get { return m_Size; } set { m_Size = value; } }

        internal override bool GetBox(out Vector3 c, out Vector3 a0, out Vector3 a1, out Vector3 a2, out Vector3 h)
        {
            Transform t = transform;
            Quaternion r = t.rotation;
            c = t.position + r * m_Center;
            a0 = r * Vector3.right;
            a1 = r * Vector3.up;
            a2 = r * Vector3.forward;
            // The box is sized from size alone, and its center is rotated but not scaled, so the
            // transform's scale is ignored; Unity scales a BoxCollider by its transform's lossy
            // scale.
            h = new Vector3(Math.Abs(m_Size.x), Math.Abs(m_Size.y), Math.Abs(m_Size.z)) * 0.5f;
            return true;
        }
    }

    public struct ContactPoint
    {
        internal Vector3 m_Point, m_Normal;

        public Vector3 point { get { return m_Point; } }
        public Vector3 normal { get { return m_Normal; } }
    }

    public class Collision
    {
        internal Collider m_Collider;
        internal Rigidbody m_Rigidbody;
        internal Vector3 m_RelativeVelocity;
        internal ContactPoint[] m_Contacts;

        public GameObject gameObject { get { return m_Rigidbody != null ? m_Rigidbody.gameObject : m_Collider.gameObject; } }
        public Transform transform { get { return gameObject.transform; } }
        public Vector3 relativeVelocity { get { return m_RelativeVelocity; } }
        public ContactPoint[] contacts { get { return (ContactPoint[])m_Contacts.Clone(); } }
    }

    public struct RaycastHit
    {
        /// <summary>
        /// This stub fills in only the collider; Unity's RaycastHit also reports point, normal and
        /// distance.
        /// </summary>
        internal Collider m_Collider;

        public Collider collider { get { return m_Collider; } }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = -5;

        /// <summary>
        /// Gravity here is fixed and read-only, unlike Unity, where Physics.gravity can be set.
        /// </summary>
        public static Vector3 gravity { get; } = new Vector3(0f, -9.81f, 0f);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return PhysicsWorld.Raycast(origin, direction, maxDistance, layerMask, out hitInfo);
        }
    }

    // One fixed step of the plain physics: integrate, push bodies out of boxes, send messages.
    internal static class PhysicsWorld
    {
        private sealed class Box
        {
            public Collider col;
            public Rigidbody body;   // attached rigidbody (may be kinematic) or null
            public bool dynamic;     // body that moves and is pushed
            public bool trigger;
            public Vector3 c, a0, a1, a2, h, min, max;

            public void UpdateAabb()
            {
                Vector3 e = new Vector3(
                    Math.Abs(a0.x) * h.x + Math.Abs(a1.x) * h.y + Math.Abs(a2.x) * h.z,
                    Math.Abs(a0.y) * h.x + Math.Abs(a1.y) * h.y + Math.Abs(a2.y) * h.z,
                    Math.Abs(a0.z) * h.x + Math.Abs(a1.z) * h.y + Math.Abs(a2.z) * h.z);
                min = c - e;
                max = c + e;
            }
        }

        private sealed class ContactInfo
        {
            public Rigidbody body;
            public Collider other;
            public ContactPoint point;
            public Vector3 relativeVelocity;
        }

        private struct TriggerPair : IEquatable<TriggerPair>
        {
            public Collider a, b;
            public bool Equals(TriggerPair o) { return ReferenceEquals(a, o.a) && ReferenceEquals(b, o.b); }
            public override bool Equals(object o) { return o is TriggerPair && Equals((TriggerPair)o); }
            public override int GetHashCode() { return a.GetInstanceID() * 7919 + b.GetInstanceID(); }
        }

        private struct BodyPair : IEquatable<BodyPair>
        {
            public Rigidbody body;
            public Collider other;
            public bool Equals(BodyPair o) { return ReferenceEquals(body, o.body) && ReferenceEquals(other, o.other); }
            public override bool Equals(object o) { return o is BodyPair && Equals((BodyPair)o); }
            public override int GetHashCode() { return body.GetInstanceID() * 7919 + other.GetInstanceID(); }
        }

        private static Dictionary<BodyPair, ContactInfo> s_Touching = new Dictionary<BodyPair, ContactInfo>();
        private static List<BodyPair> s_TouchOrder = new List<BodyPair>();
        private static HashSet<TriggerPair> s_Triggers = new HashSet<TriggerPair>();
        private static List<TriggerPair> s_TriggerOrder = new List<TriggerPair>();

        internal static void Reset()
        {
            s_Touching.Clear();
            s_TouchOrder.Clear();
            s_Triggers.Clear();
            s_TriggerOrder.Clear();
        }

        private static bool Usable(Component c)
        {
            return Object.Alive(c) && c.gameObject != null && !c.gameObject.m_Destroyed && c.gameObject.activeInHierarchy;
        }

        internal static void Step(float dt)
        {
            Vector3 g = Physics.gravity;
            foreach (Rigidbody rb in Host.s_Bodies.ToArray())
            {
                // Every non-kinematic body here gets gravity and no drag is applied; Unity lets
                // useGravity turn gravity off and damps velocity with drag and angular drag.
                if (!Usable(rb) || rb.isKinematic) continue;
                Vector3 v = rb.velocity;
                v += g * dt;
                Vector3 w = rb.angularVelocity;
                rb.velocity = v;
                Transform t = rb.transform;
                t.position = t.position + v * dt;
                float wm = w.magnitude;
                // The rotation turns the transform about its own position, and centerOfMass is
                // never read; Unity rotates a body about its center of mass.
                if (wm > 1e-9f) t.rotation = Quaternion.AngleAxis(wm * dt * Mathf.Rad2Deg, w / wm) * t.rotation;
            }

            // boxes of every usable collider
            List<Box> all = new List<Box>();
            List<Box> withBody = new List<Box>();
            Dictionary<Rigidbody, List<Box>> byBody = new Dictionary<Rigidbody, List<Box>>();
            foreach (Collider col in Host.s_Colliders.ToArray())
            {
                if (!Usable(col)) continue;
                Box b = new Box();
                if (!col.GetBox(out b.c, out b.a0, out b.a1, out b.a2, out b.h)) continue;
                b.col = col;
                b.trigger = col.isTrigger;
                b.body = col.attachedRigidbody;
                if (b.body != null && !Usable(b.body)) b.body = null;
                b.dynamic = b.body != null && !b.body.isKinematic;
                b.UpdateAabb();
                all.Add(b);
                if (b.body != null)
                {
                    withBody.Add(b);
                    List<Box> lst;
                    if (!byBody.TryGetValue(b.body, out lst)) byBody[b.body] = lst = new List<Box>();
                    lst.Add(b);
                }
            }

            Dictionary<BodyPair, ContactInfo> touching = new Dictionary<BodyPair, ContactInfo>();
            List<BodyPair> touchOrder = new List<BodyPair>();
            HashSet<TriggerPair> triggers = new HashSet<TriggerPair>();
            List<TriggerPair> triggerOrder = new List<TriggerPair>();
            Dictionary<Box, int> bodyIndex = new Dictionary<Box, int>();
            for (int i = 0; i < withBody.Count; i++) bodyIndex[withBody[i]] = i;

            for (int i = 0; i < withBody.Count; i++)
            {
                Box a = withBody[i];
                foreach (Box b in all)
                {
                    if (b == a) continue;
                    if (b.body != null)
                    {
                        if (ReferenceEquals(b.body, a.body)) continue;
                        if (bodyIndex[b] < i) continue; // pair already handled from b's side
                    }
                    if (a.max.x < b.min.x || a.min.x > b.max.x || a.max.y < b.min.y || a.min.y > b.max.y || a.max.z < b.min.z || a.min.z > b.max.z)
                        continue;
                    if (a.trigger || b.trigger)
                    {
                        Vector3 n0; float d0;
                        if (!Overlap(a, b, out n0, out d0)) continue;
                        TriggerPair tp = a.col.GetInstanceID() < b.col.GetInstanceID() ? new TriggerPair { a = a.col, b = b.col } : new TriggerPair { a = b.col, b = a.col };
                        if (triggers.Add(tp)) triggerOrder.Add(tp);
                        continue;
                    }
                    if (!a.dynamic && !b.dynamic) continue;
                    Vector3 n; float depth;
                    if (!Overlap(a, b, out n, out depth)) continue;
                    // n points from b toward a
                    Vector3 va = a.body.velocity;
                    Vector3 vb = b.body != null ? b.body.velocity : Vector3.zero;
                    Vector3 point = (ClosestOnBox(a.c, b.c, b.a0, b.a1, b.a2, b.h) + ClosestOnBox(b.c, a.c, a.a0, a.a1, a.a2, a.h)) * 0.5f;
                    Resolve(a, b, n, depth, byBody);
                    Record(touching, touchOrder, a.body, b.col, point, n, vb - va);
                    if (b.body != null) Record(touching, touchOrder, b.body, a.col, point, -n, va - vb);
                }
            }

            // collision messages
            Dictionary<BodyPair, ContactInfo> prev = s_Touching;
            List<BodyPair> prevOrder = s_TouchOrder;
            s_Touching = touching;
            s_TouchOrder = touchOrder;
            foreach (BodyPair key in touchOrder)
            {
                ContactInfo ci = touching[key];
                int kind = prev.ContainsKey(key) ? Messages.CollisionStay : Messages.CollisionEnter;
                SendCollision(ci, kind);
            }
            foreach (BodyPair key in prevOrder)
            {
                if (touching.ContainsKey(key)) continue;
                ContactInfo ci = prev[key];
                if (!Object.Alive(ci.body) || !Object.Alive(ci.other)) continue;
                SendCollision(ci, Messages.CollisionExit);
            }

            // trigger messages
            HashSet<TriggerPair> prevT = s_Triggers;
            List<TriggerPair> prevTOrder = s_TriggerOrder;
            s_Triggers = triggers;
            s_TriggerOrder = triggerOrder;
            foreach (TriggerPair tp in triggerOrder)
            {
                int kind = prevT.Contains(tp) ? Messages.TriggerStay : Messages.TriggerEnter;
                SendTrigger(tp.a, tp.b, kind);
                SendTrigger(tp.b, tp.a, kind);
            }
            foreach (TriggerPair tp in prevTOrder)
            {
                if (triggers.Contains(tp)) continue;
                if (!Object.Alive(tp.a) || !Object.Alive(tp.b)) continue;
                SendTrigger(tp.a, tp.b, Messages.TriggerExit);
                SendTrigger(tp.b, tp.a, Messages.TriggerExit);
            }
        }

        private static void Record(Dictionary<BodyPair, ContactInfo> touching, List<BodyPair> order, Rigidbody body, Collider other,
            Vector3 point, Vector3 normal, Vector3 relVel)
        {
            BodyPair key = new BodyPair { body = body, other = other };
            if (touching.ContainsKey(key)) return;
            ContactInfo ci = new ContactInfo();
            ci.body = body;
            ci.other = other;
            ci.relativeVelocity = relVel;
            ci.point = new ContactPoint { m_Point = point, m_Normal = normal };
            touching[key] = ci;
            order.Add(key);
        }

        private static void SendCollision(ContactInfo ci, int kind)
        {
            if (!Usable(ci.body)) return;
            Collision c = new Collision();
            c.m_Collider = ci.other;
            Rigidbody ob = Object.Alive(ci.other) ? ci.other.attachedRigidbody : null;
            c.m_Rigidbody = ob;
            c.m_RelativeVelocity = ci.relativeVelocity;
            // Each collision here carries a single contact point, the midpoint of the two
            // closest-surface points; Unity may report several contacts for one collision.
            c.m_Contacts = new[] { ci.point };
            Host.SendPhysicsMessage(ci.body.gameObject, kind, c);
        }

        // Trigger messages go to the collider's own GameObject and to its rigidbody's GameObject.
        private static void SendTrigger(Collider self, Collider other, int kind)
        {
            if (!Object.Alive(self) || !Object.Alive(other)) return;
            GameObject own = self.gameObject;
            Rigidbody rb = self.attachedRigidbody;
            Host.SendPhysicsMessage(own, kind, other);
            if (rb != null && rb.gameObject != own) Host.SendPhysicsMessage(rb.gameObject, kind, other);
        }

        private static void Resolve(Box a, Box b, Vector3 n, float depth, Dictionary<Rigidbody, List<Box>> byBody)
        {
            float ima = a.dynamic ? 1f / a.body.mass : 0f;
            float imb = b.dynamic ? 1f / b.body.mass : 0f;
            float sum = ima + imb;
            if (sum <= 0f) return;
            if (depth > 0f)
            {
                if (a.dynamic) Move(a.body, n * (depth * ima / sum), byBody);
                if (b.dynamic) Move(b.body, -n * (depth * imb / sum), byBody);
            }
            Vector3 va = a.body.velocity;
            Vector3 vb = b.body != null ? b.body.velocity : Vector3.zero;
            float vrel = Vector3.Dot(va - vb, n);
            if (vrel >= 0f) return;
            // The impulse only cancels the approaching normal velocity, with no bounce, friction
            // or spin; Unity applies restitution and friction from physic materials and can change
            // angular velocity on contact.
            float j = -vrel / sum;
            if (a.dynamic) a.body.velocity = va + n * (j * ima);
            if (b.dynamic) b.body.velocity = vb - n * (j * imb);
        }

        private static void Move(Rigidbody body, Vector3 delta, Dictionary<Rigidbody, List<Box>> byBody)
        {
            Transform t = body.transform;
            t.position = t.position + delta;
            List<Box> boxes;
            if (!byBody.TryGetValue(body, out boxes)) return;
            foreach (Box x in boxes)
            {
                x.c += delta;
                x.min += delta;
                x.max += delta;
            }
        }

        // Separating-axis test of two oriented boxes. On overlap gives the axis of least penetration
        // (pointing from b toward a) and the depth (0 when just touching).
        private static bool Overlap(Box a, Box b, out Vector3 normal, out float depth)
        {
            normal = Vector3.up;
            depth = float.MaxValue;
            Vector3 t = b.c - a.c;
            Vector3[] aa = { a.a0, a.a1, a.a2 };
            Vector3[] ba = { b.a0, b.a1, b.a2 };
            float bestFace = float.MaxValue;
            Vector3 faceAxis = Vector3.up;
            for (int i = 0; i < 6; i++)
            {
                Vector3 l = i < 3 ? aa[i] : ba[i - 3];
                float o;
                if (!AxisOverlap(a, b, t, l, out o)) return false;
                if (o < bestFace) { bestFace = o; faceAxis = l; }
            }
            float best = bestFace;
            Vector3 axis = faceAxis;
            for (int i = 0; i < 3; i++)
            {
                for (int k = 0; k < 3; k++)
                {
                    Vector3 l = Vector3.Cross(aa[i], ba[k]);
                    float len = l.magnitude;
                    if (len < 1e-4f) continue;
                    l /= len;
                    float o;
                    if (!AxisOverlap(a, b, t, l, out o)) return false;
                    // edge axes win only when clearly shallower than the best face axis
                    if (o < best * 0.95f - 1e-4f) { best = o; axis = l; }
                }
            }
            if (Vector3.Dot(axis, t) > 0f) axis = -axis;
            normal = axis;
            depth = Math.Max(0f, best);
            return true;
        }

        private static bool AxisOverlap(Box a, Box b, Vector3 t, Vector3 l, out float overlap)
        {
            float ra = Math.Abs(Vector3.Dot(a.a0, l)) * a.h.x + Math.Abs(Vector3.Dot(a.a1, l)) * a.h.y + Math.Abs(Vector3.Dot(a.a2, l)) * a.h.z;
            float rb = Math.Abs(Vector3.Dot(b.a0, l)) * b.h.x + Math.Abs(Vector3.Dot(b.a1, l)) * b.h.y + Math.Abs(Vector3.Dot(b.a2, l)) * b.h.z;
            overlap = ra + rb - Math.Abs(Vector3.Dot(t, l));
            return overlap >= -1e-5f;
        }

        internal static Vector3 ClosestOnBox(Vector3 p, Vector3 c, Vector3 a0, Vector3 a1, Vector3 a2, Vector3 h)
        {
            Vector3 d = p - c;
            float x = Mathf.Clamp(Vector3.Dot(d, a0), -h.x, h.x);
            float y = Mathf.Clamp(Vector3.Dot(d, a1), -h.y, h.y);
            float z = Mathf.Clamp(Vector3.Dot(d, a2), -h.z, h.z);
            return c + a0 * x + a1 * y + a2 * z;
        }

        internal static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, out RaycastHit hit)
        {
            hit = new RaycastHit();
            Vector3 dir = direction.normalized;
            if (dir.sqrMagnitude < 0.5f) return false;
            bool found = false;
            float bestT = maxDistance;
            foreach (Collider col in Host.s_Colliders)
            {
                // This stub always skips triggers; in Unity, raycasts hit trigger colliders by
                // default because Physics.queriesHitTriggers starts out true.
                if (!Usable(col) || col.isTrigger) continue;
                if ((layerMask & (1 << col.gameObject.layer)) == 0) continue;
                Vector3 c, a0, a1, a2, h;
                if (!col.GetBox(out c, out a0, out a1, out a2, out h)) continue;
                Vector3[] axes = { a0, a1, a2 };
                float[] half = { h.x, h.y, h.z };
                Vector3 rel = origin - c;
                float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
                bool miss = false;
                for (int i = 0; i < 3; i++)
                {
                    float o = Vector3.Dot(rel, axes[i]);
                    float d = Vector3.Dot(dir, axes[i]);
                    if (Math.Abs(d) < 1e-9f)
                    {
                        if (Math.Abs(o) > half[i]) { miss = true; break; }
                        continue;
                    }
                    float t1 = (-half[i] - o) / d, t2 = (half[i] - o) / d;
                    if (t1 > t2) { float s = t1; t1 = t2; t2 = s; }
                    if (t1 > tmin) tmin = t1;
                    if (t2 < tmax) tmax = t2;
                    if (tmin > tmax) { miss = true; break; }
                }
                if (miss || tmin < 0f || tmin > bestT) continue;
                if (found && tmin == bestT) continue;
                found = true;
                bestT = tmin;
                hit.m_Collider = col;
            }
            return found;
        }
    }
}
