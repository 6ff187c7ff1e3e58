// Stand-in for UnityEngine (2D physics): Collider2D, BoxCollider2D, CircleCollider2D, CapsuleCollider2D, PolygonCollider2D, 3D Collider.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        static Collider2D() { Physics2D.Init(); }

        public bool isTrigger;
        private Vector2 m_Offset;

        public Vector2 offset { get => m_Offset; set => m_Offset = value; }

        /// <summary>The Rigidbody2D on this object or the nearest parent.</summary>
        public Rigidbody2D attachedRigidbody
        {
            get
            {
                if (gameObject == null) return null;
                for (Transform t = transform; t != null; t = t.parent)
                {
                    var rb = t.GetComponent<Rigidbody2D>();
                    if (rb != null) return rb;
                }
                return null;
            }
        }

        /// <summary>World-space axis-aligned bounds (empty when the collider is disabled or inactive, as in the engine).</summary>
        public Bounds bounds
        {
            get
            {
                if (!Physics2D.IsLive(this)) return new Bounds();
                return GetShape().Bounds(transform.position.z);
            }
        }

        internal Vector2 WorldCenter => transform.TransformPoint(m_Offset);
        internal Vector2 WorldScale { get { Vector3 s = transform.lossyScale; return new Vector2(Math.Abs(s.x), Math.Abs(s.y)); } }
        internal float WorldAngle
        {
            get
            {
                Vector3 r = transform.rotation * Vector3.right;
                if (Math.Abs(r.x) < 1e-6f && Math.Abs(r.y) < 1e-6f) return 0f;
                return (float)Math.Atan2(r.y, r.x) * Mathf.Rad2Deg;
            }
        }

        internal virtual Shape2D GetShape() => Shape2D.Circle(WorldCenter, 0f);

        internal override void OnEngineDisabling() => Physics2D.EndContacts((a, b) => a == (object)this || b == (object)this);

        public bool IsTouching(Collider2D collider)
        {
            if (!Physics2D.IsLive(this) || !Physics2D.IsLive(collider) || collider == this) return false;
            // Overlap is tested on the current shapes at call time, unlike Unity, which answers
            // from the contacts made in the last simulation step. Here a collider moved since the
            // step, or two colliders with no rigidbody, can still report touching.
            return Shape2D.Overlaps(GetShape(), collider.GetShape());
        }

        /// <summary>Fills results (cleared first) with the live colliders overlapping this one that pass the filter.</summary>
        public int OverlapCollider(ContactFilter2D contactFilter, List<Collider2D> results)
        {
            results.Clear();
            if (!Physics2D.IsLive(this)) return 0;
            Shape2D me = GetShape();
            foreach (Collider2D c in Physics2D.LiveColliders())
            {
                if (c == this || !contactFilter.Accepts(c)) continue;
                if (Shape2D.Overlaps(me, c.GetShape())) results.Add(c);
            }
            return results.Count;
        }

        public int OverlapCollider(ContactFilter2D contactFilter, Collider2D[] results)
        {
            var l = new List<Collider2D>();
            OverlapCollider(contactFilter, l);
            int n = Math.Min(l.Count, results.Length);
            for (int i = 0; i < n; i++) results[i] = l[i];
            return n;
        }

        public ColliderDistance2D Distance(Collider2D collider) => Physics2D.Distance(this, collider);
    }

    public class BoxCollider2D : Collider2D
    {
        private Vector2 m_Size = Vector2.one;
        public Vector2 size { get => m_Size; set => m_Size = value; }
        public float edgeRadius;

        internal override Shape2D GetShape()
        {
            Vector2 s = WorldScale;
            return Shape2D.Box(WorldCenter, new Vector2(m_Size.x * s.x, m_Size.y * s.y), WorldAngle, edgeRadius * Math.Max(s.x, s.y));
        }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;

        internal override Shape2D GetShape()
        {
            Vector2 s = WorldScale;
            return Shape2D.Circle(WorldCenter, radius * Math.Max(s.x, s.y));
        }
    }

    /// <summary>
    /// Unity also defines Horizontal = 1, but this stub has only Vertical, so the horizontal branch
    /// of CapsuleCollider2D.GetShape is reached only through a cast value.
    /// </summary>
    public enum CapsuleDirection2D { Vertical = 0 }

    public class CapsuleCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(0.5f, 1f);
        public CapsuleDirection2D direction = CapsuleDirection2D.Vertical;

        internal override Shape2D GetShape()
        {
            Vector2 s = WorldScale;
            float w = Math.Abs(size.x * s.x), h = Math.Abs(size.y * s.y);
            float a = WorldAngle * Mathf.Deg2Rad;
            Vector2 right = new Vector2((float)Math.Cos(a), (float)Math.Sin(a)), up = new Vector2(-right.y, right.x);
            Vector2 c = WorldCenter;
            float r, half; Vector2 axis;
            if (direction == CapsuleDirection2D.Vertical) { r = w * 0.5f; half = Math.Max(0f, h * 0.5f - r); axis = up; }
            else { r = h * 0.5f; half = Math.Max(0f, w * 0.5f - r); axis = right; }
            if (half <= 0f) return Shape2D.Circle(c, r);
            return new Shape2D(new[] { c - axis * half, c + axis * half }, r);
        }
    }

    /// <summary>A polygon collider, handled as the convex hull of its points.</summary>
    public class PolygonCollider2D : Collider2D
    {
        public Vector2[] points = { new Vector2(-0.5f, -0.5f), new Vector2(0.5f, -0.5f), new Vector2(0.5f, 0.5f), new Vector2(-0.5f, 0.5f) };

        /// <summary>
        /// Unity keeps concave outlines and several paths, while this stub takes one point list and
        /// fills it out to its convex hull, so hits inside a concave notch differ from Unity.
        /// </summary>
        internal override Shape2D GetShape()
        {
            if (points == null || points.Length == 0) return Shape2D.Circle(WorldCenter, 0f);
            var w = new List<Vector2>();
            foreach (Vector2 p in points) w.Add(transform.TransformPoint(offset + p));
            return new Shape2D(Shape2D.Hull(w), 0f);
        }
    }

    public struct ColliderDistance2D
    {
        public Vector2 pointA;
        public Vector2 pointB;
        public Vector2 normal;
        public float distance;
        public bool isValid;
    }

    /// <summary>3D collider: only switching on/off and bounds around the transform.</summary>
    public class Collider : Behaviour
    {
    }
}
