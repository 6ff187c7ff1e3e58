// Stand-in for UnityEngine (2D physics): the internal shape geometry (convex point set with a rounding radius) behind colliders and queries.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>A convex shape in world space: the convex hull of V (1 point, a segment, or a polygon) grown by radius R.</summary>
    internal struct Shape2D
    {
        public Vector2[] V;
        public float R;

        public Shape2D(Vector2[] v, float r) { V = v; R = r; }

        public static Shape2D Circle(Vector2 c, float r) => new Shape2D(new[] { c }, r);

        public static Shape2D Box(Vector2 c, Vector2 size, float angleDeg, float r = 0f)
        {
            Vector2 h = new Vector2(Math.Abs(size.x) * 0.5f, Math.Abs(size.y) * 0.5f);
            float a = angleDeg * Mathf.Deg2Rad, cs = (float)Math.Cos(a), sn = (float)Math.Sin(a);
            Vector2 ax = new Vector2(cs, sn) * h.x, ay = new Vector2(-sn, cs) * h.y;
            return new Shape2D(new[] { c - ax - ay, c + ax - ay, c + ax + ay, c - ax + ay }, r);
        }

        public Vector2 Centroid
        {
            get
            {
                Vector2 s = Vector2.zero;
                foreach (Vector2 p in V) s += p;
                return s / V.Length;
            }
        }

        public Bounds Bounds(float z)
        {
            Vector2 mn = V[0], mx = V[0];
            foreach (Vector2 p in V) { mn = Vector2.Min(mn, p); mx = Vector2.Max(mx, p); }
            mn -= new Vector2(R, R); mx += new Vector2(R, R);
            var b = new Bounds();
            b.SetMinMax(new Vector3(mn.x, mn.y, z), new Vector3(mx.x, mx.y, z));
            return b;
        }

        // ------------------------------------------------------------------ point queries
        /// <summary>Distance from p to the core (0 inside) and the nearest core point.</summary>
        private float CoreDistance(Vector2 p, out Vector2 nearest)
        {
            if (V.Length >= 3 && InsidePolygon(V, p)) { nearest = p; return 0f; }
            float best = float.PositiveInfinity; nearest = V[0];
            int n = V.Length;
            if (n == 1) { nearest = V[0]; return (p - V[0]).magnitude; }
            for (int i = 0; i < n; i++)
            {
                Vector2 a = V[i], b = V[(i + 1) % n];
                if (n == 2 && i == 1) break;
                Vector2 q = ClosestOnSegment(a, b, p);
                float d = (p - q).magnitude;
                if (d < best) { best = d; nearest = q; }
            }
            return best;
        }

        /// <summary>Signed-ish distance from p to the shape surface (0 or less inside).</summary>
        public float Distance(Vector2 p) => CoreDistance(p, out _) - R;

        public bool Contains(Vector2 p, float tolerance = 1e-5f) => Distance(p) <= tolerance;

        public Vector2 ClosestPoint(Vector2 p)
        {
            float d = CoreDistance(p, out Vector2 q);
            if (d <= R) return p;
            return q + (p - q) / d * R;
        }

        // ------------------------------------------------------------------ shape vs shape
        /// <summary>Distance between the two shapes' surfaces (0 when they overlap).</summary>
        public static float Distance(Shape2D a, Shape2D b)
        {
            return Math.Max(0f, CoreDistance(a.V, b.V) - a.R - b.R);
        }

        public static bool Overlaps(Shape2D a, Shape2D b, float tolerance = 1e-5f)
            => CoreDistance(a.V, b.V) - a.R - b.R <= tolerance;

        private static float CoreDistance(Vector2[] a, Vector2[] b)
        {
            if (a.Length == 1 && b.Length == 1) return (a[0] - b[0]).magnitude;
            if (Intersect(a, b)) return 0f;
            float best = float.PositiveInfinity;
            foreach (Vector2 p in a) best = Math.Min(best, PointSetDistance(b, p));
            foreach (Vector2 p in b) best = Math.Min(best, PointSetDistance(a, p));
            return best;
        }

        private static float PointSetDistance(Vector2[] v, Vector2 p)
        {
            int n = v.Length;
            if (n == 1) return (p - v[0]).magnitude;
            float best = float.PositiveInfinity;
            int edges = n == 2 ? 1 : n;
            for (int i = 0; i < edges; i++) best = Math.Min(best, (p - ClosestOnSegment(v[i], v[(i + 1) % n], p)).magnitude);
            return best;
        }

        private static bool Intersect(Vector2[] a, Vector2[] b)
        {
            var axes = new List<Vector2>();
            AddAxes(a, axes); AddAxes(b, axes);
            if (axes.Count == 0) return false;
            foreach (Vector2 ax in axes)
            {
                Project(a, ax, out float amin, out float amax);
                Project(b, ax, out float bmin, out float bmax);
                if (amax < bmin - 1e-6f || bmax < amin - 1e-6f) return false;
            }
            return true;
        }

        private static void AddAxes(Vector2[] v, List<Vector2> axes)
        {
            int n = v.Length;
            if (n == 1) return;
            if (n == 2)
            {
                Vector2 d = v[1] - v[0];
                if (d.sqrMagnitude < 1e-12f) return;
                d = d.normalized;
                axes.Add(d); axes.Add(new Vector2(-d.y, d.x));
                return;
            }
            for (int i = 0; i < n; i++)
            {
                Vector2 e = v[(i + 1) % n] - v[i];
                if (e.sqrMagnitude < 1e-12f) continue;
                e = e.normalized;
                axes.Add(new Vector2(-e.y, e.x));
            }
        }

        private static void Project(Vector2[] v, Vector2 ax, out float min, out float max)
        {
            min = float.PositiveInfinity; max = float.NegativeInfinity;
            foreach (Vector2 p in v) { float d = Vector2.Dot(p, ax); if (d < min) min = d; if (d > max) max = d; }
        }

        // ------------------------------------------------------------------ ray cast
        /// <summary>First hit of the ray (unit dir) with the shape within maxDist. An origin inside gives t = 0 and normal = -dir.</summary>
        public bool Raycast(Vector2 o, Vector2 dir, float maxDist, out float t, out Vector2 normal)
        {
            t = 0f; normal = -dir;
            if (Contains(o)) return true;
            float best = float.PositiveInfinity; Vector2 bestN = Vector2.zero;
            int n = V.Length;
            Vector2 c = Centroid;
            if (n >= 2)
            {
                int edges = n == 2 ? 1 : n;
                for (int i = 0; i < edges; i++)
                {
                    Vector2 a = V[i], b = V[(i + 1) % n];
                    Vector2 e = b - a;
                    if (e.sqrMagnitude < 1e-12f) continue;
                    Vector2 nrm = new Vector2(-e.y, e.x).normalized;
                    if (n >= 3 && Vector2.Dot(nrm, a - c) < 0f) nrm = -nrm;
                    TryEdge(o, dir, a + nrm * R, b + nrm * R, nrm, ref best, ref bestN);
                    if (n == 2) TryEdge(o, dir, a - nrm * R, b - nrm * R, -nrm, ref best, ref bestN);
                }
            }
            if (R > 0f)
            {
                foreach (Vector2 p in V)
                {
                    if (RayCircle(o, dir, p, R, out float tc) && tc < best)
                    {
                        best = tc;
                        bestN = (o + dir * tc - p).normalized;
                    }
                }
            }
            if (best <= maxDist && !float.IsInfinity(best)) { t = best; normal = bestN; return true; }
            return false;
        }

        private static void TryEdge(Vector2 o, Vector2 d, Vector2 a, Vector2 b, Vector2 nrm, ref float best, ref Vector2 bestN)
        {
            if (Vector2.Dot(d, nrm) >= 0f) return;  // only faces turned toward the ray
            Vector2 e = b - a;
            float den = d.x * e.y - d.y * e.x;
            if (Math.Abs(den) < 1e-12f) return;
            Vector2 ao = a - o;
            float t = (ao.x * e.y - ao.y * e.x) / den;
            float u = (ao.x * d.y - ao.y * d.x) / den;
            if (t >= 0f && u >= -1e-6f && u <= 1f + 1e-6f && t < best) { best = t; bestN = nrm; }
        }

        private static bool RayCircle(Vector2 o, Vector2 d, Vector2 c, float r, out float t)
        {
            Vector2 m = o - c;
            float b = Vector2.Dot(m, d), cc = Vector2.Dot(m, m) - r * r;
            t = 0f;
            if (cc > 0f && b > 0f) return false;
            float disc = b * b - cc;
            if (disc < 0f) return false;
            t = -b - (float)Math.Sqrt(disc);
            if (t < 0f) t = 0f;
            return true;
        }

        // ------------------------------------------------------------------ helpers
        public static Vector2 ClosestOnSegment(Vector2 a, Vector2 b, Vector2 p)
        {
            Vector2 ab = b - a;
            float l = ab.sqrMagnitude;
            if (l < 1e-12f) return a;
            float t = Mathf.Clamp01(Vector2.Dot(p - a, ab) / l);
            return a + ab * t;
        }

        private static bool InsidePolygon(Vector2[] v, Vector2 p)
        {
            int n = v.Length; bool pos = false, neg = false;
            for (int i = 0; i < n; i++)
            {
                Vector2 a = v[i], b = v[(i + 1) % n];
                float cr = (b.x - a.x) * (p.y - a.y) - (b.y - a.y) * (p.x - a.x);
                if (cr > 1e-7f) pos = true; else if (cr < -1e-7f) neg = true;
                if (pos && neg) return false;
            }
            return true;
        }

        /// <summary>Convex hull (monotone chain), counter-clockwise.</summary>
        public static Vector2[] Hull(IList<Vector2> pts)
        {
            var p = new List<Vector2>(pts);
            if (p.Count <= 2) return p.ToArray();
            p.Sort((a, b) => a.x != b.x ? a.x.CompareTo(b.x) : a.y.CompareTo(b.y));
            var h = new Vector2[p.Count * 2];
            int k = 0;
            for (int i = 0; i < p.Count; i++)
            {
                while (k >= 2 && Cross(h[k - 2], h[k - 1], p[i]) <= 0f) k--;
                h[k++] = p[i];
            }
            for (int i = p.Count - 2, lo = k + 1; i >= 0; i--)
            {
                while (k >= lo && Cross(h[k - 2], h[k - 1], p[i]) <= 0f) k--;
                h[k++] = p[i];
            }
            int count = Math.Max(1, k - 1);
            var r = new Vector2[count];
            Array.Copy(h, r, count);
            return r;
        }

        private static float Cross(Vector2 o, Vector2 a, Vector2 b) => (a.x - o.x) * (b.y - o.y) - (a.y - o.y) * (b.x - o.x);
    }
}
