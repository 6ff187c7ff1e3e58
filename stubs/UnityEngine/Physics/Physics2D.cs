// Stand-in for UnityEngine (2D physics): Physics2D queries and the per-step trigger/collision messages (exits also at once when a collider or body stops); RaycastHit2D, ContactFilter2D, Collision2D.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct RaycastHit2D
    {
        public Vector2 point;
        public Vector2 normal;
        public Vector2 centroid;
        public float distance;
        public float fraction;
        internal Collider2D m_Collider;

        public Collider2D collider => m_Collider;
        public Transform transform => m_Collider != null ? m_Collider.transform : null;

        public static implicit operator bool(RaycastHit2D hit) => hit.m_Collider != null;
    }

    public struct ContactFilter2D
    {
        public bool useTriggers;
        public bool useLayerMask;
        public bool useDepth;
        public bool useOutsideDepth;
        public LayerMask layerMask;
        public float minDepth;
        public float maxDepth;

        public void SetLayerMask(LayerMask mask) { layerMask = mask; useLayerMask = true; }

        public bool IsFilteringTrigger(Collider2D collider) => !useTriggers && collider.isTrigger;
        public bool IsFilteringLayerMask(GameObject obj) => useLayerMask && (layerMask.value & (1 << obj.layer)) == 0;
        public bool IsFilteringDepth(GameObject obj)
        {
            if (!useDepth) return false;
            float z = obj.transform.position.z;
            bool inside = z >= minDepth && z <= maxDepth;
            return useOutsideDepth ? inside : !inside;
        }

        internal bool Accepts(Collider2D c) => !IsFilteringTrigger(c) && !IsFilteringLayerMask(c.gameObject) && !IsFilteringDepth(c.gameObject);
    }

    /// <summary>What a collision message receives: collider/rigidbody/gameObject are the other side's, otherCollider is the receiver's.</summary>
    public class Collision2D
    {
        internal Collider2D m_Collider;
        internal Collider2D m_OtherCollider;

        /// <summary>
        /// Unity's Collision2D also gives contact points, contactCount and relativeVelocity; this
        /// one only names the two colliders and derives rigidbody, transform and gameObject from
        /// the other side.
        /// </summary>
        public Collider2D collider => m_Collider;
        public Collider2D otherCollider => m_OtherCollider;
        public Rigidbody2D rigidbody => m_Collider != null ? m_Collider.attachedRigidbody : null;
        public Transform transform => rigidbody != null ? rigidbody.transform : m_Collider != null ? m_Collider.transform : null;
        public GameObject gameObject => rigidbody != null ? rigidbody.gameObject : m_Collider != null ? m_Collider.gameObject : null;
    }

    public static class Physics2D
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;

        public static Vector2 gravity = new Vector2(0f, -9.81f);
        public static bool queriesHitTriggers = true;
        public static bool queriesStartInColliders = true;
        public static bool callbacksOnDisable = true;

        private static readonly int[] s_LayerCollisionMasks = NewMatrix();
        private static readonly HashSet<(Collider2D, Collider2D)> s_IgnoredPairs = new HashSet<(Collider2D, Collider2D)>();
        private static readonly Dictionary<(Collider2D, Collider2D), bool> s_Contacts = new Dictionary<(Collider2D, Collider2D), bool>();
        private static bool s_Registered;

        static Physics2D() { Init(); }

        /// <summary>Hooks the fixed-step physics into the engine loop (called on first use; idempotent).</summary>
        public static void Init()
        {
            if (s_Registered) return;
            s_Registered = true;
            EngineLoop.PhysicsStep += Step;
            EngineLoop.OnReset += ResetState;
        }

        private static int[] NewMatrix()
        {
            var m = new int[32];
            for (int i = 0; i < 32; i++) m[i] = AllLayers;
            return m;
        }

        /// <summary>Back to the defaults (called by EngineLoop.Reset).</summary>
        public static void ResetState()
        {
            for (int i = 0; i < 32; i++) s_LayerCollisionMasks[i] = AllLayers;
            s_IgnoredPairs.Clear();
            s_Contacts.Clear();
            gravity = new Vector2(0f, -9.81f);
            queriesHitTriggers = true;
            queriesStartInColliders = true;
        }

        // ------------------------------------------------------------------ layer matrix / ignore pairs
        public static bool GetIgnoreLayerCollision(int layer1, int layer2) => (s_LayerCollisionMasks[layer1] & (1 << layer2)) == 0;

        private static (Collider2D, Collider2D) Key(Collider2D a, Collider2D b)
            => a.GetInstanceID() <= b.GetInstanceID() ? (a, b) : (b, a);

        public static void IgnoreCollision(Collider2D collider1, Collider2D collider2, bool ignore = true)
        {
            if (collider1 is null || collider2 is null) throw new ArgumentNullException(collider1 is null ? nameof(collider1) : nameof(collider2));
            if (ignore) s_IgnoredPairs.Add(Key(collider1, collider2)); else s_IgnoredPairs.Remove(Key(collider1, collider2));
        }

        // ------------------------------------------------------------------ collider set
        internal static bool IsLive(Collider2D c)
            => c != null && c.enabled && c.gameObject != null && c.gameObject.activeInHierarchy;

        internal static List<Collider2D> LiveColliders()
        {
            var r = new List<Collider2D>();
            foreach (Collider2D c in Object.FindObjectsOfType<Collider2D>())
                if (IsLive(c)) r.Add(c);
            return r;
        }

        private static bool PassesQuery(Collider2D c, int layerMask, float minDepth, float maxDepth)
        {
            if ((layerMask & (1 << c.gameObject.layer)) == 0) return false;
            if (c.isTrigger && !queriesHitTriggers) return false;
            float z = c.transform.position.z;
            return z >= minDepth && z <= maxDepth;
        }

        // ------------------------------------------------------------------ ray casts
        private static List<RaycastHit2D> RaycastList(Vector2 origin, Vector2 direction, float distance, int layerMask, float minDepth, float maxDepth)
        {
            var hits = new List<RaycastHit2D>();
            Vector2 dir = direction.normalized;
            if (dir.sqrMagnitude < 1e-12f) return hits;
            if (distance < 0f) distance = 0f;
            foreach (Collider2D c in LiveColliders())
            {
                if (!PassesQuery(c, layerMask, minDepth, maxDepth)) continue;
                Shape2D s = c.GetShape();
                if (!queriesStartInColliders && s.Contains(origin)) continue;
                if (s.Raycast(origin, dir, distance, out float t, out Vector2 n))
                {
                    Vector2 p = origin + dir * t;
                    hits.Add(new RaycastHit2D
                    {
                        m_Collider = c, point = p, centroid = p, normal = n, distance = t,
                        fraction = float.IsInfinity(distance) || distance <= 0f ? (distance <= 0f ? 0f : t) : t / distance
                    });
                }
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits;
        }

        /// <summary>
        /// Unlike Unity, distance and layerMask have no default values here, so the shorter Raycast
        /// calls that Unity accepts do not compile against this stub.
        /// </summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
            => Raycast(origin, direction, distance, layerMask, float.NegativeInfinity, float.PositiveInfinity);
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask, float minDepth, float maxDepth)
        {
            var l = RaycastList(origin, direction, distance, layerMask, minDepth, maxDepth);
            return l.Count > 0 ? l[0] : default;
        }

        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers,
            float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity)
            => RaycastList(origin, direction, distance, layerMask, minDepth, maxDepth).ToArray();

        // ------------------------------------------------------------------ overlaps
        private static List<Collider2D> OverlapList(Shape2D shape, int layerMask, float minDepth, float maxDepth)
        {
            var r = new List<Collider2D>();
            foreach (Collider2D c in LiveColliders())
                if (PassesQuery(c, layerMask, minDepth, maxDepth) && Shape2D.Overlaps(shape, c.GetShape())) r.Add(c);
            return r;
        }
        private static Collider2D First(List<Collider2D> l) => l.Count > 0 ? l[0] : null;

        public static Collider2D OverlapPoint(Vector2 point, int layerMask = DefaultRaycastLayers, float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity)
            => First(OverlapList(Shape2D.Circle(point, 0f), layerMask, minDepth, maxDepth));

        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask = DefaultRaycastLayers, float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity)
            => First(OverlapList(Shape2D.Circle(point, radius), layerMask, minDepth, maxDepth));
        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = DefaultRaycastLayers, float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity)
            => OverlapList(Shape2D.Circle(point, radius), layerMask, minDepth, maxDepth).ToArray();

        public static ColliderDistance2D Distance(Collider2D colliderA, Collider2D colliderB)
        {
            var r = new ColliderDistance2D();
            if (!IsLive(colliderA) || !IsLive(colliderB)) return r;
            Shape2D a = colliderA.GetShape(), b = colliderB.GetShape();
            r.isValid = true;
            r.pointB = b.ClosestPoint(a.Centroid);
            r.pointA = a.ClosestPoint(r.pointB);
            // Overlapping colliders give 0 here because Shape2D.Distance clamps at zero. In Unity
            // the distance turns negative by the overlap depth and isOverlapped reports it, and
            // this struct has no isOverlapped.
            r.distance = Shape2D.Distance(a, b);
            Vector2 n = r.pointB - r.pointA;
            r.normal = n.sqrMagnitude > 1e-12f ? n.normalized : (b.Centroid - a.Centroid).normalized;
            return r;
        }

        // ------------------------------------------------------------------ the fixed step
        private static bool CanContact(Collider2D a, Rigidbody2D ra, Collider2D b, Rigidbody2D rb)
        {
            // Any body, whatever its bodyType, is enough for a contact. In Unity, two non-trigger
            // colliders whose bodies are both kinematic or static make no collision contact unless
            // useFullKinematicContacts is set.
            if (ra == null && rb == null) return false;
            if (ra != null && ra == rb) return false;
            if ((ra != null && !ra.simulated) || (rb != null && !rb.simulated)) return false;
            if (GetIgnoreLayerCollision(a.gameObject.layer, b.gameObject.layer)) return false;
            if (s_IgnoredPairs.Count > 0 && s_IgnoredPairs.Contains(Key(a, b))) return false;
            return true;
        }

        /// <summary>Integrates the rigidbodies, then sends trigger/collision enter, stay and exit messages.</summary>
        public static void Step()
        {
            float dt = Time.fixedDeltaTime;
            foreach (Rigidbody2D body in Object.FindObjectsOfType<Rigidbody2D>())
                if (body != null) body.Step(dt);

            List<Collider2D> live = LiveColliders();
            int n = live.Count;
            var shapes = new Dictionary<Collider2D, Shape2D>();
            var bodies = new Rigidbody2D[n];
            var boxes = new Bounds[n];
            for (int i = 0; i < n; i++)
            {
                Shape2D sh = live[i].GetShape();
                shapes[live[i]] = sh;
                boxes[i] = sh.Bounds(0f);
                boxes[i].Expand(2e-5f);
                bodies[i] = live[i].attachedRigidbody;
            }

            var current = new Dictionary<(Collider2D, Collider2D), bool>();
            for (int i = 0; i < n; i++)
            {
                for (int j = i + 1; j < n; j++)
                {
                    if (bodies[i] == null && bodies[j] == null) continue;
                    if (!boxes[i].Intersects(boxes[j])) continue;
                    Collider2D a = live[i], b = live[j];
                    if (!CanContact(a, bodies[i], b, bodies[j])) continue;
                    if (!Shape2D.Overlaps(shapes[a], shapes[b])) continue;
                    current[Key(a, b)] = a.isTrigger || b.isTrigger;
                }
            }

            var messages = new List<Action>();
            foreach (var kv in current)
            {
                var (a, b) = kv.Key;
                bool trigger = kv.Value;
                bool existed = s_Contacts.TryGetValue(kv.Key, out bool wasTrigger) && wasTrigger == trigger;
                if (s_Contacts.ContainsKey(kv.Key) && !existed) Queue(messages, a, b, wasTrigger, "Exit");
                Queue(messages, a, b, trigger, existed ? "Stay" : "Enter");
            }
            foreach (var kv in s_Contacts)
            {
                if (current.ContainsKey(kv.Key)) continue;
                var (a, b) = kv.Key;
                Queue(messages, a, b, kv.Value, "Exit");
            }
            s_Contacts.Clear();
            foreach (var kv in current) s_Contacts[kv.Key] = kv.Value;
            Run(messages);
        }

        private static void Run(List<Action> messages)
        {
            foreach (Action m in messages)
            {
                try { m(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        /// <summary>A collider or body stops (disabled, deactivated, destroyed): its contacts that end get their exit
        /// messages now, while both sides are still valid (callbacksOnDisable), and are dropped.</summary>
        internal static void EndContacts(Func<Collider2D, Collider2D, bool> ends)
        {
            var messages = new List<Action>();
            foreach (var kv in new List<KeyValuePair<(Collider2D, Collider2D), bool>>(s_Contacts))
            {
                var (a, b) = kv.Key;
                if (!ends(a, b)) continue;
                s_Contacts.Remove(kv.Key);
                if (callbacksOnDisable) Queue(messages, a, b, kv.Value, "Exit");
            }
            Run(messages);
        }

        /// <summary>The body the collider has once `gone` is removed.</summary>
        internal static Rigidbody2D BodyWithout(Collider2D c, Rigidbody2D gone)
        {
            for (Transform t = c.transform; t != null; t = t.parent)
            {
                var rb = t.GetComponent<Rigidbody2D>();
                if (rb != null && rb != gone) return rb;
            }
            return null;
        }

        private static void Queue(List<Action> messages, Collider2D a, Collider2D b, bool trigger, string phase)
        {
            if (trigger)
            {
                string method = "OnTrigger" + phase + "2D";
                messages.Add(() => Send(a, method, b));
                messages.Add(() => Send(b, method, a));
            }
            else
            {
                string method = "OnCollision" + phase + "2D";
                Collision2D ca = MakeCollision(a, b), cb = MakeCollision(b, a);
                messages.Add(() => Send(a, method, ca));
                messages.Add(() => Send(b, method, cb));
            }
        }

        /// <summary>Sends to the receiver collider's object and, when different, to its rigidbody's object.</summary>
        private static void Send(Collider2D receiver, string method, object arg)
        {
            if (receiver == null || receiver.gameObject == null) return;
            GameObject go = receiver.gameObject;
            EngineLoop.SendMessageTo(go, method, arg);
            Rigidbody2D rb = receiver.attachedRigidbody;
            if (rb != null && rb.gameObject != go) EngineLoop.SendMessageTo(rb.gameObject, method, arg);
        }

        private static Collision2D MakeCollision(Collider2D self, Collider2D other)
        {
            return new Collision2D { m_Collider = other, m_OtherCollider = self };
        }
    }
}
