// Stand-in for UnityEngine (engine data holders): Shader, Material, MaterialPropertyBlock, Texture, Texture2D, Sprite, TextAsset.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, int> s_PropertyIds = new Dictionary<string, int>();
        static readonly List<string> s_PropertyNames = new List<string>();
        static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();
        static readonly object s_Lock = new object();

        Shader(string shaderName) { name = shaderName; }

        public bool isSupported => true;

        /// <summary>The shader of that name (one instance per name; nothing is compiled here).</summary>
        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            lock (s_Lock)
            {
                if (!s_Shaders.TryGetValue(name, out Shader s) || s == null)
                {
                    s = new Shader(name);
                    s_Shaders[name] = s;
                }
                return s;
            }
        }

        /// <summary>A stable id per property name: the same name always gives the same id during a run.</summary>
        public static int PropertyToID(string name)
        {
            name ??= "";
            lock (s_Lock)
            {
                if (!s_PropertyIds.TryGetValue(name, out int id))
                {
                    id = s_PropertyNames.Count + 1;
                    s_PropertyIds[name] = id;
                    s_PropertyNames.Add(name);
                }
                return id;
            }
        }

        internal static string IDToName(int id)
        {
            lock (s_Lock) return id >= 1 && id <= s_PropertyNames.Count ? s_PropertyNames[id - 1] : null;
        }
    }

    // The property values a material or a property block keeps, by property id.
    internal sealed class ShaderProperties
    {
        internal readonly Dictionary<int, float> Floats = new Dictionary<int, float>();
        internal readonly Dictionary<int, Vector4> Vectors = new Dictionary<int, Vector4>();
        internal readonly Dictionary<int, Texture> Textures = new Dictionary<int, Texture>();

        internal bool IsEmpty => Floats.Count == 0 && Vectors.Count == 0 && Textures.Count == 0;
        internal bool Has(int id) => Floats.ContainsKey(id) || Vectors.ContainsKey(id) || Textures.ContainsKey(id);

        internal void Clear() { Floats.Clear(); Vectors.Clear(); Textures.Clear(); }

        internal void CopyFrom(ShaderProperties other)
        {
            Clear();
            if (other == null) return;
            foreach (var kv in other.Floats) Floats[kv.Key] = kv.Value;
            foreach (var kv in other.Vectors) Vectors[kv.Key] = kv.Value;
            foreach (var kv in other.Textures) Textures[kv.Key] = kv.Value;
        }

        internal float GetFloat(int id) => Floats.TryGetValue(id, out float f) ? f : 0f;
        internal Vector4 GetVector(int id) => Vectors.TryGetValue(id, out Vector4 v) ? v : Vector4.zero;
        internal Texture GetTexture(int id) => Textures.TryGetValue(id, out Texture t) ? t : null;
    }

    public class Material : Object
    {
        static readonly int s_ColorId = Shader.PropertyToID("_Color");
        static readonly int s_MainTexId = Shader.PropertyToID("_MainTex");

        internal readonly ShaderProperties m_Properties = new ShaderProperties();
        readonly HashSet<string> m_Keywords = new HashSet<string>();
        Shader m_Shader;
        // The renderer that made this material as its own copy (Renderer.material), if any.
        internal Renderer m_InstanceOf;

        public Material(Shader shader)
        {
            m_Shader = shader;
            name = shader != null ? shader.name : "";
        }

        public Material(Material source)
        {
            if (source == null) return;
            m_Shader = source.m_Shader;
            name = source.name;
            renderQueue = source.renderQueue;
            m_Properties.CopyFrom(source.m_Properties);
            foreach (string k in source.m_Keywords) m_Keywords.Add(k);
        }

        public Shader shader { get => m_Shader; set => m_Shader = value; }
        public int renderQueue { get; set; } = -1;

        public Color color { get => GetColor(s_ColorId); set => SetColor(s_ColorId, value); }
        public Texture mainTexture { get => GetTexture(s_MainTexId); set => SetTexture(s_MainTexId, value); }

        public bool HasProperty(string name) => HasProperty(Shader.PropertyToID(name));
        public bool HasProperty(int nameID) => m_Properties.Has(nameID);

        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
        public void SetFloat(int nameID, float value) => m_Properties.Floats[nameID] = value;
        public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));
        public float GetFloat(int nameID) => m_Properties.GetFloat(nameID);

        public void SetInt(string name, int value) => SetFloat(name, value);
        public void SetInt(int nameID, int value) => SetFloat(nameID, value);
        public int GetInt(string name) => (int)GetFloat(name);
        public int GetInt(int nameID) => (int)GetFloat(nameID);

        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
        public void SetColor(int nameID, Color value) => m_Properties.Vectors[nameID] = new Vector4(value.r, value.g, value.b, value.a);
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
        public Color GetColor(int nameID)
        {
            if (!m_Properties.Vectors.TryGetValue(nameID, out Vector4 v)) return nameID == s_ColorId ? Color.white : new Color(0f, 0f, 0f, 0f);
            return new Color(v.x, v.y, v.z, v.w);
        }

        public void SetVector(string name, Vector4 value) => SetVector(Shader.PropertyToID(name), value);
        public void SetVector(int nameID, Vector4 value) => m_Properties.Vectors[nameID] = value;
        public Vector4 GetVector(string name) => GetVector(Shader.PropertyToID(name));
        public Vector4 GetVector(int nameID) => m_Properties.GetVector(nameID);

        public void SetTexture(string name, Texture value) => SetTexture(Shader.PropertyToID(name), value);
        public void SetTexture(int nameID, Texture value) => m_Properties.Textures[nameID] = value;
        public Texture GetTexture(string name) => GetTexture(Shader.PropertyToID(name));
        public Texture GetTexture(int nameID) => m_Properties.GetTexture(nameID);

        public void EnableKeyword(string keyword) { if (keyword != null) m_Keywords.Add(keyword); }
        public void DisableKeyword(string keyword) { if (keyword != null) m_Keywords.Remove(keyword); }
        public bool IsKeywordEnabled(string keyword) => keyword != null && m_Keywords.Contains(keyword);
        public string[] shaderKeywords
        {
            get { var a = new string[m_Keywords.Count]; m_Keywords.CopyTo(a); return a; }
            set { m_Keywords.Clear(); if (value != null) foreach (string k in value) m_Keywords.Add(k); }
        }

        public void CopyPropertiesFromMaterial(Material mat)
        {
            if (mat == null) return;
            m_Properties.CopyFrom(mat.m_Properties);
            m_Keywords.Clear();
            foreach (string k in mat.m_Keywords) m_Keywords.Add(k);
        }
    }

    public sealed class MaterialPropertyBlock
    {
        internal readonly ShaderProperties m_Properties = new ShaderProperties();

        public bool isEmpty => m_Properties.IsEmpty;
        public void Clear() => m_Properties.Clear();

        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
        public void SetFloat(int nameID, float value) => m_Properties.Floats[nameID] = value;
        public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));
        public float GetFloat(int nameID) => m_Properties.GetFloat(nameID);

        public void SetInt(string name, int value) => SetFloat(name, value);
        public void SetInt(int nameID, int value) => SetFloat(nameID, value);
        public int GetInt(string name) => (int)GetFloat(name);
        public int GetInt(int nameID) => (int)GetFloat(nameID);

        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
        public void SetColor(int nameID, Color value) => m_Properties.Vectors[nameID] = new Vector4(value.r, value.g, value.b, value.a);
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
        public Color GetColor(int nameID) { Vector4 v = m_Properties.GetVector(nameID); return new Color(v.x, v.y, v.z, v.w); }

        public void SetVector(string name, Vector4 value) => SetVector(Shader.PropertyToID(name), value);
        public void SetVector(int nameID, Vector4 value) => m_Properties.Vectors[nameID] = value;
        public Vector4 GetVector(string name) => GetVector(Shader.PropertyToID(name));
        public Vector4 GetVector(int nameID) => m_Properties.GetVector(nameID);

        public void SetTexture(string name, Texture value) => SetTexture(Shader.PropertyToID(name), value);
        public void SetTexture(int nameID, Texture value) => m_Properties.Textures[nameID] = value;
        public Texture GetTexture(string name) => GetTexture(Shader.PropertyToID(name));
        public Texture GetTexture(int nameID) => m_Properties.GetTexture(nameID);

        public bool HasProperty(string name) => m_Properties.Has(Shader.PropertyToID(name));
        public bool HasProperty(int nameID) => m_Properties.Has(nameID);
    }

    public class Texture : Object
    {
        protected int m_Width;
        protected int m_Height;

        protected Texture() { }

        public virtual int width { get => m_Width; set => m_Width = value; }
        public virtual int height { get => m_Height; set => m_Height = value; }
    }

    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            m_Width = width;
            m_Height = height;
        }
    }

    public sealed class Sprite : Object
    {
        Texture2D m_Texture;
        Rect m_Rect;
        Vector2 m_Pivot;          // in pixels, from the rect's bottom left
        float m_PixelsPerUnit = 100f;

        Sprite() { }

        /// <summary>A sprite showing `rect` of `texture`; pivot is normalised (0.5, 0.5 = centre).</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            var s = new Sprite();
            s.m_Texture = texture;
            s.m_Rect = rect;
            s.m_Pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
            s.m_PixelsPerUnit = pixelsPerUnit > 0f ? pixelsPerUnit : 100f;
            s.name = texture != null ? texture.name : "";
            return s;
        }

        /// <summary>A blank sprite (100x100 px, one world unit, centred pivot) standing in for an image that is not there.</summary>
        public static Sprite CreatePlaceholder(string name)
        {
            var tex = new Texture2D(100, 100) { name = name ?? "" };
            Sprite s = Create(tex, new Rect(0f, 0f, 100f, 100f), new Vector2(0.5f, 0.5f), 100f);
            s.name = name ?? "";
            return s;
        }

        public Texture2D texture => m_Texture;
        public Rect rect => m_Rect;
        public Rect textureRect => m_Rect;
        public Vector2 pivot => m_Pivot;
        public float pixelsPerUnit => m_PixelsPerUnit;

        /// <summary>The sprite's local bounds in world units, around its pivot.</summary>
        public Bounds bounds
        {
            get
            {
                Vector3 size = new Vector3(m_Rect.width / m_PixelsPerUnit, m_Rect.height / m_PixelsPerUnit, 0f);
                Vector3 center = new Vector3((m_Rect.width * 0.5f - m_Pivot.x) / m_PixelsPerUnit, (m_Rect.height * 0.5f - m_Pivot.y) / m_PixelsPerUnit, 0f);
                return new Bounds(center, size);
            }
        }
    }

    public class TextAsset : Object
    {
        readonly string m_Text;
        readonly byte[] m_Bytes;

        public TextAsset() : this("") { }

        public TextAsset(string text)
        {
            m_Text = text ?? "";
            m_Bytes = Encoding.UTF8.GetBytes(m_Text);
        }

        public string text => m_Text;
        public byte[] bytes => (byte[])m_Bytes.Clone();
        public long dataSize => m_Bytes.Length;

        public override string ToString() => m_Text;
    }
}
