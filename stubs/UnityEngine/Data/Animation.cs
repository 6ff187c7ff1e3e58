// Stand-in for UnityEngine (engine data holders): Animator, AnimatorStateInfo, Motion, AnimationClip.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public class Motion : Object
    {
        public virtual float averageDuration => 0f;
    }

    public sealed class AnimationClip : Motion
    {
        /// <summary>The clip's length in seconds (there are no imported clips here: whoever makes one sets it).</summary>
        public float length { get; set; }
        public override float averageDuration => length;
    }

    public struct AnimatorStateInfo
    {
        internal int m_FullPath;
        internal int m_Name;
        internal int m_Tag;

        public bool IsName(string name)
        {
            if (m_Name == 0) return false;
            int h = Animator.StringToHash(name);
            return h == m_FullPath || h == m_Name;
        }

        public bool IsTag(string tag) => m_Tag != 0 && Animator.StringToHash(tag) == m_Tag;
    }

    /// <summary>
    /// Keeps the parameters set on it and gives them back; each layer has a current state, set by Play, that
    /// GetCurrentAnimatorStateInfo reports (there is no state machine asset to drive it).
    /// </summary>
    public class Animator : Behaviour
    {
        readonly Dictionary<int, float> m_Floats = new Dictionary<int, float>();
        readonly Dictionary<int, bool> m_Bools = new Dictionary<int, bool>();
        readonly HashSet<int> m_Triggers = new HashSet<int>();
        readonly List<string> m_Layers = new List<string> { "Base Layer" };
        readonly Dictionary<int, AnimatorStateInfo> m_States = new Dictionary<int, AnimatorStateInfo>();

        // ---- parameters ----
        public void SetFloat(string name, float value) => SetFloat(StringToHash(name), value);
        public void SetFloat(int id, float value) => m_Floats[id] = value;
        public float GetFloat(string name) => GetFloat(StringToHash(name));
        public float GetFloat(int id) => m_Floats.TryGetValue(id, out float v) ? v : 0f;

        public void SetBool(string name, bool value) => SetBool(StringToHash(name), value);
        public void SetBool(int id, bool value) => m_Bools[id] = value;
        public bool GetBool(string name) => GetBool(StringToHash(name));
        public bool GetBool(int id) => m_Bools.TryGetValue(id, out bool v) && v;

        public void SetTrigger(string name) => SetTrigger(StringToHash(name));
        public void SetTrigger(int id) => m_Triggers.Add(id);
        public void ResetTrigger(string name) => ResetTrigger(StringToHash(name));
        public void ResetTrigger(int id) => m_Triggers.Remove(id);
        /// <summary>Whether a trigger is set and not yet reset.</summary>
        public bool GetTrigger(string name) => m_Triggers.Contains(StringToHash(name));

        // ---- layers and states ----
        /// <summary>The index of a layer; a layer name not seen before gets the next index (there is no controller asset).</summary>
        public int GetLayerIndex(string layerName)
        {
            if (layerName == null) return -1;
            int i = m_Layers.IndexOf(layerName);
            if (i >= 0) return i;
            m_Layers.Add(layerName);
            return m_Layers.Count - 1;
        }

        public void Play(string stateName, int layer) => Play(stateName, layer, 0f);

        /// <summary>Makes `stateName` the current state of `layer` (-1: the base layer).</summary>
        public void Play(string stateName, int layer, float normalizedTime)
        {
            if (layer < 0) layer = 0;
            while (layer >= m_Layers.Count) m_Layers.Add("Layer " + m_Layers.Count);
            string shortName = stateName ?? "";
            int dot = shortName.LastIndexOf('.');
            if (dot >= 0) shortName = shortName.Substring(dot + 1);
            m_States[layer] = new AnimatorStateInfo
            {
                m_Name = StringToHash(shortName),
                m_FullPath = StringToHash(m_Layers[layer] + "." + shortName),
            };
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
            => m_States.TryGetValue(layerIndex, out AnimatorStateInfo s) ? s : new AnimatorStateInfo();

        /// <summary>The engine's name hash (CRC-32 of the UTF-8 name).</summary>
        public static int StringToHash(string name)
        {
            if (string.IsNullOrEmpty(name)) return 0;
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in Encoding.UTF8.GetBytes(name))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
            }
            return unchecked((int)~crc);
        }
    }
}
