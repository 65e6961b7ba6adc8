// Stand-in for Unity's 2D physics (UnityEngine): plain, no gravity and no collision response.
// Bodies integrate velocity from forces, drag and the friction of their collider's material while
// they touch another collider (relative to that collider's body, so a resting body rides a moving
// platform); transforms follow bodies. Contacts begin and end when one collider's object position
// enters or leaves another collider's shape, and send OnTrigger/OnCollision Enter2D and Exit2D.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode2D { Force, Impulse }

    public class PhysicsMaterial2D : Object
    {
        public float friction = 0.4f;

        public PhysicsMaterial2D(string name) { this.name = name; }
    }

    public sealed class Rigidbody2D : Component
    {
        [SerializeField] private float m_mass = 1f;
        public float drag;
        public float angularDrag = 0.05f;
        public bool isKinematic;
        [SerializeField] private Vector2 m_centerOfMass;
        [NonSerialized] internal Vector2 m_velocity;
        [NonSerialized] internal float m_angularVelocity;
        [NonSerialized] internal Vector2 m_pendingVelocity;
        [NonSerialized] internal Vector2 m_lastPosition;
        [NonSerialized] internal Vector2 m_surfaceVelocity;
        [NonSerialized] internal bool m_tracked;

        public float mass { get { return m_mass; } set { m_mass = value; } }
        public Vector2 velocity { get { return m_velocity; } set { m_velocity = value; } }
        public float angularVelocity { get { return m_angularVelocity; } set { m_angularVelocity = value; } }
        public Vector2 centerOfMass { get { return m_centerOfMass; } set { m_centerOfMass = value; } }

        public Vector2 position
        {
            get { return transform.position; }
            set { transform.position = new Vector3(value.x, value.y, transform.position.z); }
        }

        /// <summary>
        /// This stub folds the angle into (-180, 180] through the transform's Euler z, whereas
        /// Unity's Rigidbody2D.rotation is not wrapped and keeps growing past 360 as the body
        /// turns.
        /// </summary>
        public float rotation
        {
            get { float z = transform.rotation.eulerAngles.z; return z > 180f ? z - 360f : z; }
            set { transform.rotation = Quaternion.Euler(0, 0, value); }
        }

        public void AddForce(Vector2 force) { AddForce(force, ForceMode2D.Force); }

        /// <summary>A force acts over one 0.02 s physics step; an impulse at once.</summary>
        public void AddForce(Vector2 force, ForceMode2D mode)
        {
            // In this stub a Force always counts as a 0.02 s step and ignores Time.fixedDeltaTime,
            // which Unity uses for ForceMode2D.Force, so the two agree only at Unity's default
            // fixed step.
            m_pendingVelocity += force / m_mass * (mode == ForceMode2D.Force ? 0.02f : 1f);
        }
    }

    public sealed class ConstantForce2D : Behaviour
    {
        public Vector2 force;
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;
        [SerializeField] private PhysicsMaterial2D m_sharedMaterial;

        public PhysicsMaterial2D sharedMaterial { get { return m_sharedMaterial; } set { m_sharedMaterial = value; } }

        public Rigidbody2D attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.m_parent)
                {
                    Rigidbody2D rb = t.gameObject.GetComponent<Rigidbody2D>();
                    if (rb != null) return rb;
                }
                return null;
            }
        }

        /// <summary>
        /// Unity gives layerMask a default of all layers, so a call without an argument works there
        /// but not against this stub.
        /// </summary>
        public bool IsTouchingLayers(int layerMask)
        {
            return Physics2D.Touching(this).Any(c => (layerMask & (1 << c.gameObject.layer)) != 0);
        }

        internal bool Contains(Vector2 world)
        {
            Vector3 local = transform.InverseTransformPoint(world);
            return ContainsLocal(new Vector2(local.x, local.y) - offset);
        }

        internal virtual bool ContainsLocal(Vector2 p) { return false; }

        protected static float DistanceToSegment(Vector2 p, Vector2 a, Vector2 b)
        {
            Vector2 ab = b - a;
            float t = ab.sqrMagnitude == 0 ? 0 : Mathf.Clamp01(((p.x - a.x) * ab.x + (p.y - a.y) * ab.y) / ab.sqrMagnitude);
            return (p - (a + ab * t)).magnitude;
        }
    }

    public sealed class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1, 1);

        internal override bool ContainsLocal(Vector2 p)
        {
            return Math.Abs(p.x) <= size.x / 2 + Physics2D.k_contactOffset && Math.Abs(p.y) <= size.y / 2 + Physics2D.k_contactOffset;
        }
    }

    public sealed class PolygonCollider2D : Collider2D
    {
        [SerializeField] private Vector2[][] m_paths = { new Vector2[0] };

        /// <summary>The first path.</summary>
        public Vector2[] points { get { return m_paths[0]; } set { m_paths[0] = value; } }

        public int pathCount
        {
            get { return m_paths.Length; }
            set
            {
                int old = m_paths.Length;
                Array.Resize(ref m_paths, value);
                for (int i = old; i < value; i++) m_paths[i] = new Vector2[0];
            }
        }

        public void SetPath(int index, Vector2[] points) { m_paths[index] = points; }

        /// <summary>Inside or on the edge of any of its paths.</summary>
        internal override bool ContainsLocal(Vector2 p)
        {
            foreach (Vector2[] path in m_paths)
            {
                bool inside = false;
                for (int i = 0, j = path.Length - 1; i < path.Length; j = i++)
                {
                    Vector2 a = path[i], b = path[j];
                    if ((a.y > p.y) != (b.y > p.y) && p.x < (b.x - a.x) * (p.y - a.y) / (b.y - a.y) + a.x) inside = !inside;
                    if (DistanceToSegment(p, a, b) <= Physics2D.k_contactOffset) return true;
                }
                if (inside) return true;
            }
            return false;
        }
    }

    public sealed class EdgeCollider2D : Collider2D
    {
        public Vector2[] points = new Vector2[0];

        internal override bool ContainsLocal(Vector2 p)
        {
            for (int i = 0; i + 1 < points.Length; i++)
                if (DistanceToSegment(p, points[i], points[i + 1]) <= 0.05f) return true;
            return false;
        }
    }

    /// <summary>
    /// This stub sets only the other collider, while Unity's Collision2D also carries the contacts,
    /// relativeVelocity, the other rigidbody and more.
    /// </summary>
    public class Collision2D
    {
        public Collider2D collider { get; internal set; }
    }

    public static class Physics2D
    {
        internal const float k_contactOffset = 0.02f;
        private const float k_gravity = 9.81f;
        private static readonly HashSet<(Collider2D, Collider2D)> s_contacts = new HashSet<(Collider2D, Collider2D)>();

        internal static void Reset() { s_contacts.Clear(); }

        internal static IEnumerable<Collider2D> Touching(Collider2D c)
        {
            foreach (var pair in s_contacts)
            {
                if (pair.Item1 == c && pair.Item2 != null) yield return pair.Item2;
                else if (pair.Item2 == c && pair.Item1 != null) yield return pair.Item1;
            }
        }

        private static bool Live(Behaviour b) { return !b.m_destroyed && b.m_enabled && b.gameObject.activeInHierarchy; }

        internal static void Step(float dt)
        {
            Rigidbody2D[] bodies = EngineHost.s_components.OfType<Rigidbody2D>().Where(b => !b.m_destroyed && b.gameObject.activeInHierarchy).ToArray();
            Collider2D[] colliders = EngineHost.s_components.OfType<Collider2D>().Where(Live).ToArray();

            foreach (Rigidbody2D body in bodies)
            {
                Vector2 pos = body.position;
                body.m_surfaceVelocity = body.m_tracked ? (pos - body.m_lastPosition) / dt : Vector2.zero;
                if (!body.isKinematic) Integrate(body, colliders, dt);
                else body.position = pos + body.m_velocity * dt;
                body.m_surfaceVelocity += body.isKinematic ? body.m_velocity : Vector2.zero;
                body.m_pendingVelocity = Vector2.zero;
            }

            UpdateContacts(colliders);

            foreach (Rigidbody2D body in bodies)
            {
                body.m_lastPosition = body.position;
                body.m_tracked = true;
            }
        }

        private static void Integrate(Rigidbody2D body, Collider2D[] colliders, float dt)
        {
            Vector2 v = body.m_velocity + body.m_pendingVelocity;
            foreach (ConstantForce2D f in body.GetComponents<ConstantForce2D>())
                if (Live(f)) v += f.force / body.mass * dt;
            v = v * (1f / (1f + body.drag * dt));

            foreach (Collider2D own in colliders.Where(c => !c.isTrigger && c.attachedRigidbody == body))
            {
                Collider2D ground = Touching(own).FirstOrDefault(c => !c.isTrigger);
                if (ground == null) continue;
                Rigidbody2D groundBody = ground.attachedRigidbody;
                Vector2 surface = groundBody != null ? groundBody.m_surfaceVelocity : Vector2.zero;
                Vector2 relative = v - surface;
                float friction = (own.sharedMaterial != null ? own.sharedMaterial.friction : 0.4f) * k_gravity * dt;
                v = relative.magnitude <= friction ? surface : surface + relative * (1f - friction / relative.magnitude);
                break;
            }

            body.m_velocity = v;
            body.position = body.position + v * dt;
            if (body.m_angularVelocity != 0)
            {
                body.rotation = body.rotation + body.m_angularVelocity * dt;
                body.m_angularVelocity *= 1f / (1f + body.angularDrag * dt);
            }
        }

        private static void UpdateContacts(Collider2D[] colliders)
        {
            var events = new List<(Collider2D, Collider2D, bool)>();
            for (int i = 0; i < colliders.Length; i++)
            {
                for (int j = i + 1; j < colliders.Length; j++)
                {
                    Collider2D a = colliders[i], b = colliders[j];
                    Rigidbody2D ra = a.attachedRigidbody, rb = b.attachedRigidbody;
                    var key = (a, b);
                    if (ra == rb || ((ra == null || ra.isKinematic) && (rb == null || rb.isKinematic)))
                    {
                        // A pair that no longer counts (a body turned kinematic) ends without a message.
                        s_contacts.Remove(key);
                        continue;
                    }
                    bool touching = a.Contains(b.transform.position) || b.Contains(a.transform.position);
                    if (touching && s_contacts.Add(key)) events.Add((a, b, true));
                    else if (!touching && s_contacts.Remove(key)) events.Add((a, b, false));
                }
            }
            s_contacts.RemoveWhere(p => p.Item1 == null || p.Item2 == null || !Live(p.Item1) || !Live(p.Item2));

            foreach (var e in events)
            {
                bool trigger = e.Item1.isTrigger || e.Item2.isTrigger;
                string message = trigger ? (e.Item3 ? "OnTriggerEnter2D" : "OnTriggerExit2D") : (e.Item3 ? "OnCollisionEnter2D" : "OnCollisionExit2D");
                Notify(e.Item1, e.Item2, message, trigger);
                Notify(e.Item2, e.Item1, message, trigger);
            }
        }

        private static void Notify(Collider2D self, Collider2D other, string message, bool trigger)
        {
            if (self == null || other == null) return;
            object arg = trigger ? (object)other : new Collision2D { collider = other };
            var targets = new List<GameObject> { self.gameObject };
            Rigidbody2D body = self.attachedRigidbody;
            if (body != null && body.gameObject != self.gameObject) targets.Add(body.gameObject);
            foreach (GameObject go in targets)
                foreach (MonoBehaviour b in go.GetComponents<MonoBehaviour>())
                    if (b.m_live) EngineHost.Send(b, message, arg);
        }
    }
}
