// Stand-in for UnityEngine (engine data holders): Renderer, SpriteRenderer, MeshRenderer, LineRenderer, TrailRenderer (nothing is drawn).
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Only Simple is defined in this stub; Unity's SpriteDrawMode also has Sliced and Tiled.
    /// </summary>
    public enum SpriteDrawMode { Simple = 0 }

    public class Renderer : Component
    {
        bool m_Enabled = true;
        // The renderer's materials; an entry is "owned" once this renderer made or was given it as its own instance.
        Material[] m_Materials = new Material[0];
        bool[] m_Owned = new bool[0];
        ShaderProperties m_Block;

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }

        public int sortingLayerID { get; set; }

        // ---- materials ----
        public Material sharedMaterial
        {
            get => m_Materials.Length > 0 ? m_Materials[0] : null;
            set => SetFirst(value, false);
        }

        /// <summary>This renderer's own material: the shared one is copied on first access, as the engine does.</summary>
        public Material material
        {
            get
            {
                if (m_Materials.Length == 0 || m_Materials[0] == null) return null;
                MakeOwned(0);
                return m_Materials[0];
            }
            set => SetFirst(value, true);
        }

        public Material[] materials
        {
            get
            {
                for (int i = 0; i < m_Materials.Length; i++) if (m_Materials[i] != null) MakeOwned(i);
                return (Material[])m_Materials.Clone();
            }
            set
            {
                m_Materials = value != null ? (Material[])value.Clone() : new Material[0];
                m_Owned = new bool[m_Materials.Length];
                for (int i = 0; i < m_Owned.Length; i++) m_Owned[i] = true;
            }
        }

        void SetFirst(Material m, bool owned)
        {
            if (m_Materials.Length == 0)
            {
                if (m == null) return;
                m_Materials = new[] { m };
                m_Owned = new[] { owned };
                return;
            }
            var mats = (Material[])m_Materials.Clone();
            var own = (bool[])m_Owned.Clone();
            mats[0] = m;
            own[0] = owned;
            m_Materials = mats;
            m_Owned = own;
        }

        void MakeOwned(int i)
        {
            // A copy made for another renderer (this one is its clone) is not this renderer's own.
            Renderer maker = m_Materials[i].m_InstanceOf;
            if (m_Owned[i] && (maker == null || ReferenceEquals(maker, this))) return;
            var mats = (Material[])m_Materials.Clone();
            var own = (bool[])m_Owned.Clone();
            Material copy = new Material(mats[i]);
            copy.name = mats[i].name + " (Instance)";
            copy.m_InstanceOf = this;
            mats[i] = copy;
            own[i] = true;
            m_Materials = mats;
            m_Owned = own;
        }

        // ---- property block ----

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            if (properties == null) { m_Block = null; return; }
            var copy = new ShaderProperties();
            copy.CopyFrom(properties.m_Properties);
            m_Block = copy;
        }

        // ---- bounds ----
        /// <summary>The world-space box of what this renderer shows.</summary>
        public Bounds bounds => ComputeWorldBounds();

        internal virtual Bounds ComputeWorldBounds() => WorldBounds(LocalBounds());

        // The shape in the renderer's own space (none by default: a point at the origin).
        internal virtual Bounds LocalBounds() => new Bounds(Vector3.zero, Vector3.zero);

        internal Bounds WorldBounds(Bounds local)
        {
            Transform t = transform;
            if (t == null) return local;
            Vector3 min = local.min, max = local.max;
            bool first = true;
            Vector3 wMin = Vector3.zero, wMax = Vector3.zero;
            for (int i = 0; i < 8; i++)
            {
                var corner = new Vector3((i & 1) == 0 ? min.x : max.x, (i & 2) == 0 ? min.y : max.y, (i & 4) == 0 ? min.z : max.z);
                Vector3 w = t.TransformPoint(corner);
                if (first) { wMin = w; wMax = w; first = false; }
                else { wMin = Vector3.Min(wMin, w); wMax = Vector3.Max(wMax, w); }
            }
            var b = new Bounds();
            b.SetMinMax(wMin, wMax);
            return b;
        }
    }

    /// <summary>
    /// This stub adds nothing to Renderer, so a MeshRenderer's bounds are a zero-size box at its
    /// transform's position whatever mesh sits beside it, unlike Unity, where they enclose the
    /// mesh.
    /// </summary>
    public sealed class MeshRenderer : Renderer
    {
    }

    public sealed class SpriteRenderer : Renderer
    {
        static Material s_DefaultSpriteMaterial;

        Sprite m_Sprite;
        Vector2 m_Size = Vector2.one;

        public SpriteRenderer()
        {
            if (s_DefaultSpriteMaterial == null) s_DefaultSpriteMaterial = new Material(Shader.Find("Sprites/Default")) { name = "Sprites-Default" };
            sharedMaterial = s_DefaultSpriteMaterial;
        }

        public Sprite sprite
        {
            get => m_Sprite;
            set
            {
                m_Sprite = value;
                if (value != null && drawMode == SpriteDrawMode.Simple) m_Size = (Vector2)value.bounds.size;
            }
        }

        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
        public bool flipY { get; set; }
        public SpriteDrawMode drawMode { get; set; } = SpriteDrawMode.Simple;

        internal override Bounds LocalBounds()
        {
            if (m_Sprite == null) return new Bounds(Vector3.zero, Vector3.zero);
            Bounds b = m_Sprite.bounds;
            if (drawMode != SpriteDrawMode.Simple) b = new Bounds(b.center, new Vector3(m_Size.x, m_Size.y, 0f));
            Vector3 c = b.center;
            if (flipX) c.x = -c.x;
            if (flipY) c.y = -c.y;
            return new Bounds(c, b.size);
        }
    }

    public sealed class LineRenderer : Renderer
    {
        Vector3[] m_Positions = { new Vector3(0f, 0f, 0f), new Vector3(0f, 0f, 1f) };

        public bool useWorldSpace { get; set; } = true;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;

        public int positionCount
        {
            get => m_Positions.Length;
            set
            {
                if (value < 0) value = 0;
                var p = new Vector3[value];
                System.Array.Copy(m_Positions, p, System.Math.Min(value, m_Positions.Length));
                m_Positions = p;
            }
        }

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= m_Positions.Length)
            {
                Debug.LogError("LineRenderer.SetPosition index out of bounds: " + index);
                return;
            }
            var p = (Vector3[])m_Positions.Clone();
            p[index] = position;
            m_Positions = p;
        }

        public Vector3 GetPosition(int index)
        {
            if (index < 0 || index >= m_Positions.Length)
            {
                Debug.LogError("LineRenderer.GetPosition index out of bounds: " + index);
                return Vector3.zero;
            }
            return m_Positions[index];
        }

        /// <summary>
        /// Only the points are boxed here, so the line's width never widens the bounds, unlike
        /// Unity, whose line renderer bounds take the width into account.
        /// </summary>
        internal override Bounds LocalBounds()
        {
            if (m_Positions.Length == 0) return new Bounds(Vector3.zero, Vector3.zero);
            Vector3 min = m_Positions[0], max = m_Positions[0];
            foreach (Vector3 p in m_Positions) { min = Vector3.Min(min, p); max = Vector3.Max(max, p); }
            var b = new Bounds();
            b.SetMinMax(min, max);
            return b;
        }

        internal override Bounds ComputeWorldBounds() => useWorldSpace ? LocalBounds() : WorldBounds(LocalBounds());
    }

    /// <summary>Keeps the points a moving object leaves behind: a point every minVertexDistance, dropped after `time` seconds.</summary>
    public sealed class TrailRenderer : Renderer, IDataTicked
    {
        struct TrailPoint { public Vector3 position; public float time; }

        List<TrailPoint> m_Points = new List<TrailPoint>();
        float m_Time = 5f;

        public TrailRenderer() { DataLoop.Register(this); }

        public float time { get => m_Time; set { m_Time = value; DataLoop.Register(this); } }
        public float minVertexDistance { get; set; } = 0.1f;
        public bool emitting { get; set; } = true;
        public Gradient colorGradient { get; set; } = new Gradient();

        public int positionCount => m_Points.Count;

        public void Clear()
        {
            m_Points = new List<TrailPoint>();
            DataLoop.Register(this);
        }

        bool IDataTicked.Tick()
        {
            if (this == null) return false;
            if (gameObject == null || !gameObject.activeInHierarchy) return true;
            float now = Time.time;
            var pts = new List<TrailPoint>(m_Points.Count + 1);
            foreach (TrailPoint p in m_Points) if (now - p.time < m_Time) pts.Add(p);
            if (emitting && enabled && m_Time > 0f)
            {
                Vector3 pos = transform.position;
                if (pts.Count == 0 || (pos - pts[pts.Count - 1].position).magnitude >= minVertexDistance)
                    pts.Add(new TrailPoint { position = pos, time = now });
            }
            m_Points = pts;
            return true;
        }
    }
}
