// Stand-in for UnityEngine (engine data holders): Shader, Material, MaterialPropertyBlock, Texture, Texture2D, Sprite, TextAsset.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, int> s_PropertyIds = new Dictionary<string, int>();
        static readonly List<string> s_PropertyNames = new List<string>();
        static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();
        static readonly object s_Lock = new object();

        Shader(string shaderName) { name = shaderName; }

        /// <summary>The shader of that name (one instance per name; nothing is compiled here).</summary>
        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            lock (s_Lock)
            {
                // Any non-empty name gets a shader here, made on first request and reused after
                // that; Unity's Shader.Find returns null for a shader that is not in the build.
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
    }

    // The property values a material or a property block keeps, by property id.
    internal sealed class ShaderProperties
    {
        internal readonly Dictionary<int, float> Floats = new Dictionary<int, float>();
        internal readonly Dictionary<int, Vector4> Vectors = new Dictionary<int, Vector4>();
        internal readonly Dictionary<int, Texture> Textures = new Dictionary<int, Texture>();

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
        internal Texture GetTexture(int id) => Textures.TryGetValue(id, out Texture t) ? t : null;
    }

    public class Material : Object
    {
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

        public int renderQueue { get; set; } = -1;

        public Texture mainTexture { get => GetTexture(s_MainTexId); set => SetTexture(s_MainTexId, value); }

        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
        public void SetFloat(int nameID, float value) => m_Properties.Floats[nameID] = value;
        public float GetFloat(int nameID) => m_Properties.GetFloat(nameID);

        public void SetInt(string name, int value) => SetFloat(name, value);

        public void SetVector(string name, Vector4 value) => SetVector(Shader.PropertyToID(name), value);
        public void SetVector(int nameID, Vector4 value) => m_Properties.Vectors[nameID] = value;

        public void SetTexture(int nameID, Texture value) => m_Properties.Textures[nameID] = value;
        public Texture GetTexture(int nameID) => m_Properties.GetTexture(nameID);
    }

    public sealed class MaterialPropertyBlock
    {
        internal readonly ShaderProperties m_Properties = new ShaderProperties();

        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
        public void SetFloat(int nameID, float value) => m_Properties.Floats[nameID] = value;

        public void SetInt(string name, int value) => SetFloat(name, value);

        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
        public void SetColor(int nameID, Color value) => m_Properties.Vectors[nameID] = new Vector4(value.r, value.g, value.b, value.a);

        public void SetVector(string name, Vector4 value) => SetVector(Shader.PropertyToID(name), value);
        public void SetVector(int nameID, Vector4 value) => m_Properties.Vectors[nameID] = value;

        public void SetTexture(string name, Texture value) => SetTexture(Shader.PropertyToID(name), value);
        public void SetTexture(int nameID, Texture value) => m_Properties.Textures[nameID] = value;
    }

    public class Texture : Object
    {
        protected int m_Width;
        protected int m_Height;

        protected Texture() { }
    }

    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            // Only the size is stored: no pixel data is allocated and the texture has no width or
            // height properties, unlike Unity's Texture2D.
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

        public TextAsset() : this("") { }

        public TextAsset(string text)
        {
            m_Text = text ?? "";
        }

        public string text => m_Text;

        public override string ToString() => m_Text;
    }
}
