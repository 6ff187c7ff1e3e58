// Stand-in for Post Processing Stack v2 (UnityEngine.Rendering.PostProcessing): volumes, profiles, effect settings and parameters (data holders).
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering.PostProcessing
{
    public enum PostProcessEvent { BeforeTransparent = 0, BeforeStack = 1, AfterStack = 2 }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class PostProcessAttribute : Attribute
    {
        public readonly Type renderer;
        public readonly PostProcessEvent eventType;
        public readonly string menuItem;
        public readonly bool allowInSceneView;

        public PostProcessAttribute(Type renderer, PostProcessEvent eventType, string menuItem, bool allowInSceneView = true)
        {
            this.renderer = renderer;
            this.eventType = eventType;
            this.menuItem = menuItem;
            this.allowInSceneView = allowInSceneView;
        }
    }

    /// <summary>Inspector attribute: the field's value is kept at or below max.</summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public sealed class MaxAttribute : Attribute
    {
        public readonly float max;
        public MaxAttribute(float max) { this.max = max; }
    }

    public abstract class ParameterOverride
    {
        public bool overrideState;
        internal ParameterOverride CloneParameter() => (ParameterOverride)MemberwiseClone();
    }

    [Serializable]
    public class ParameterOverride<T> : ParameterOverride
    {
        public T value;

        public ParameterOverride() : this(default(T), false) { }
        public ParameterOverride(T value, bool overrideState)
        {
            this.value = value;
            this.overrideState = overrideState;
        }

        public static implicit operator T(ParameterOverride<T> prop) => prop.value;
    }

    [Serializable] public sealed class FloatParameter : ParameterOverride<float> { }
    [Serializable] public sealed class BoolParameter : ParameterOverride<bool> { }

    [Serializable]
    public sealed class ColorParameter : ParameterOverride<Color>
    {
    }

    [Serializable]
    public sealed class Vector2Parameter : ParameterOverride<Vector2>
    {
        public static implicit operator Vector4(Vector2Parameter prop) => new Vector4(prop.value.x, prop.value.y, 0f, 0f);
    }

    [Serializable] public sealed class TextureParameter : ParameterOverride<Texture> { }

    /// <summary>Base of an effect's settings: the parameters are the ParameterOverride fields.</summary>
    [Serializable]
    public class PostProcessEffectSettings : ScriptableObject
    {
        public BoolParameter enabled = new BoolParameter { overrideState = true, value = false };

        /// <summary>A copy with its own parameter objects (what a volume's instance profile holds).</summary>
        internal PostProcessEffectSettings CloneSettings()
        {
            var copy = (PostProcessEffectSettings)CreateInstance(GetType());
            copy.name = name;
            for (Type t = GetType(); t != null && t != typeof(ScriptableObject); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object v = f.GetValue(this);
                    if (v is ParameterOverride p) v = p.CloneParameter();
                    f.SetValue(copy, v);
                }
            return copy;
        }
    }

    [Serializable]
    public sealed class PostProcessProfile : ScriptableObject
    {
        public List<PostProcessEffectSettings> settings = new List<PostProcessEffectSettings>();

        public T AddSettings<T>() where T : PostProcessEffectSettings => (T)AddSettings(typeof(T));

        public PostProcessEffectSettings AddSettings(Type type)
        {
            if (HasSettings(type)) throw new InvalidOperationException("An effect of this type already exists in the profile: " + type);
            var effect = (PostProcessEffectSettings)CreateInstance(type);
            effect.name = type.Name;
            effect.enabled.value = true;
            settings.Add(effect);
            return effect;
        }

        public PostProcessEffectSettings AddSettings(PostProcessEffectSettings effect)
        {
            if (HasSettings(effect.GetType())) throw new InvalidOperationException("An effect of this type already exists in the profile: " + effect.GetType());
            settings.Add(effect);
            return effect;
        }

        public bool HasSettings(Type type) => settings.Exists(s => s != null && s.GetType() == type);

        public T GetSetting<T>() where T : PostProcessEffectSettings
        {
            foreach (PostProcessEffectSettings s in settings)
                if (s is T t) return t;
            return null;
        }

        public bool TryGetSettings<T>(out T outSetting) where T : PostProcessEffectSettings
        {
            outSetting = GetSetting<T>();
            return outSetting != null;
        }
    }

    /// <summary>A volume: its weight, priority and profile (the instance profile is a copy of the shared one, made on first access).</summary>
    public sealed class PostProcessVolume : MonoBehaviour
    {
        public PostProcessProfile sharedProfile;
        public bool isGlobal;
        public float weight = 1f;
        public float priority;

        PostProcessProfile m_InternalProfile;

        public PostProcessProfile profile
        {
            get
            {
                if (m_InternalProfile == null)
                {
                    m_InternalProfile = ScriptableObject.CreateInstance<PostProcessProfile>();
                    if (sharedProfile != null)
                        foreach (PostProcessEffectSettings s in sharedProfile.settings)
                            if (s != null) m_InternalProfile.settings.Add(s.CloneSettings());
                }
                return m_InternalProfile;
            }
            set => m_InternalProfile = value;
        }
    }

    public sealed class PostProcessManager
    {
        static PostProcessManager s_Instance;

        public static PostProcessManager instance => s_Instance ?? (s_Instance = new PostProcessManager());

        /// <summary>A new global volume on its own object, holding a profile made of the given settings.</summary>
        public PostProcessVolume QuickVolume(int layer, float priority, params PostProcessEffectSettings[] settings)
        {
            var gameObject = new GameObject("Quick Volume");
            gameObject.layer = layer;
            gameObject.hideFlags = HideFlags.HideAndDontSave;
            var volume = gameObject.AddComponent<PostProcessVolume>();
            volume.priority = priority;
            volume.isGlobal = true;
            var profile = volume.profile;
            foreach (PostProcessEffectSettings s in settings)
                if (s != null) profile.settings.Add(s);
            return volume;
        }
    }

    public sealed class PropertySheet
    {
        public MaterialPropertyBlock properties { get; } = new MaterialPropertyBlock();
        public Shader shader { get; }

        internal PropertySheet(Shader shader) { this.shader = shader; }
    }

    public sealed class PropertySheetFactory
    {
        readonly Dictionary<Shader, PropertySheet> _sheets = new Dictionary<Shader, PropertySheet>();
        PropertySheet _nullShaderSheet;

        /// <summary>One sheet per shader, made on first request.</summary>
        public PropertySheet Get(Shader shader)
        {
            if (ReferenceEquals(shader, null)) return _nullShaderSheet ?? (_nullShaderSheet = new PropertySheet(null));
            if (!_sheets.TryGetValue(shader, out PropertySheet sheet)) _sheets[shader] = sheet = new PropertySheet(shader);
            return sheet;
        }
    }

    public sealed class PostProcessRenderContext
    {
        public CommandBuffer command { get; set; } = new CommandBuffer();
        public RenderTargetIdentifier source { get; set; }
        public RenderTargetIdentifier destination { get; set; }
        public PropertySheetFactory propertySheets { get; set; } = new PropertySheetFactory();
    }

    public abstract class PostProcessEffectRenderer
    {
        public abstract void Render(PostProcessRenderContext context);
        internal abstract void SetSettings(PostProcessEffectSettings settings);
    }

    public abstract class PostProcessEffectRenderer<T> : PostProcessEffectRenderer where T : PostProcessEffectSettings
    {
        public T settings { get; internal set; }

        internal override void SetSettings(PostProcessEffectSettings s) => settings = (T)s;
    }

    public static class RuntimeUtilities
    {
        /// <summary>Records a fullscreen pass from source to destination with the sheet's properties.</summary>
        public static void BlitFullscreenTriangle(this CommandBuffer cmd, RenderTargetIdentifier source, RenderTargetIdentifier destination, PropertySheet propertySheet, int pass, bool clear = false)
        {
            cmd.Record(new CommandBuffer.Command("BlitFullscreenTriangle", source, destination, propertySheet, pass));
        }
    }

    // The built-in effects src/ reads or writes.

    [Serializable]
    public sealed class ColorGrading : PostProcessEffectSettings
    {
        public FloatParameter brightness = new FloatParameter { value = 0f };
    }

    [Serializable]
    public sealed class Grain : PostProcessEffectSettings
    {
        public FloatParameter intensity = new FloatParameter { value = 0f };
        public FloatParameter size = new FloatParameter { value = 1f };
    }

    [Serializable]
    public sealed class ChromaticAberration : PostProcessEffectSettings
    {
        public FloatParameter intensity = new FloatParameter { value = 0f };
    }
}

namespace UnityEngine.Rendering
{
    /// <summary>A render target as named by a command buffer.</summary>
    public struct RenderTargetIdentifier
    {
        readonly int _id;
        public override string ToString() => "RenderTarget(" + _id + ")";
    }

    /// <summary>Records rendering commands (nothing is drawn here).</summary>
    public class CommandBuffer
    {
        public readonly struct Command
        {
            public readonly string name;
            public readonly RenderTargetIdentifier source, destination;
            public readonly object sheet;
            public readonly int pass;

            public Command(string name, RenderTargetIdentifier source, RenderTargetIdentifier destination, object sheet, int pass)
            {
                this.name = name;
                this.source = source;
                this.destination = destination;
                this.sheet = sheet;
                this.pass = pass;
            }
        }

        readonly List<Command> _commands = new List<Command>();

        internal void Record(Command c) => _commands.Add(c);
    }
}
