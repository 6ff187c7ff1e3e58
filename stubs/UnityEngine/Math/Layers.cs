// Stand-in for UnityEngine (layers): LayerMask with a layer-name table the host can fill, SortingLayer.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Serializable]
    public struct LayerMask
    {
        private int m_Mask;

        /// <summary>The project's layer names by index (the host or a test may change them).</summary>
        public static string[] LayerNames = new string[32]
        {
            "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
            "PlayableCharacter", "Ground", "Interactive", "Equipment", "LightContainer", "AICharacter", "AITrigger", "PlayableTrigger",
            "DarkZone", "PostProcessing", "ControlledCharacter", "CharacterTrigger", "ParticleCollider", "LightBullet", "DarkLight", "LightZone",
            "CameraFXElement", "LightContainerEmpty", "LightContainerFull", "CameraThreatObject", "DarkLightTrigger", "VisualParticleSystem", "", ""
        };

        public int value { get => m_Mask; set => m_Mask = value; }

        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) { LayerMask m; m.m_Mask = intVal; return m; }

        public static string LayerToName(int layer)
        {
            if (layer < 0 || layer >= 32) return "";
            return LayerNames[layer] ?? "";
        }

        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            for (int i = 0; i < 32; i++) if (LayerNames[i] == layerName) return i;
            return -1;
        }

        public static int GetMask(params string[] layerNames)
        {
            if (layerNames == null) throw new ArgumentNullException(nameof(layerNames));
            int mask = 0;
            foreach (string n in layerNames)
            {
                int l = NameToLayer(n);
                if (l != -1) mask |= 1 << l;
            }
            return mask;
        }

        public override string ToString() => m_Mask.ToString();
    }

    public struct SortingLayer
    {
        /// <summary>The project's sorting layers, back to front (the host or a test may change them).</summary>
        public static List<string> LayerNames = new List<string>
        {
            "BackgroundStatic", "BackgroundFar", "BackgroundMiddle", "BackgroundNear", "GameElementBackground", "Default",
            "Ground", "HiddenPlayableCharacter", "NonPlayableCharacterBack", "NonPlayableCharacterMid", "NonPlayableCharacterFront",
            "PlayableCharacterBack", "PlayableCharacterMid", "PlayableCharacterFront", "GameElementForeground", "ParticleCollider", "Foreground"
        };

        /// <summary>The id of a layer: 0 for "Default", otherwise a stable number made from its name.</summary>
        public static int NameToID(string name)
        {
            if (name == null || !LayerNames.Contains(name)) return 0;
            // Unlike Unity, which keeps an id stored for each sorting layer in the project
            // settings, this stub makes the id from the layer's name, so the same name always
            // gives the same id in every run.
            return name == "Default" ? 0 : StableId(name);
        }

        private static int StableId(string s)
        {
            unchecked
            {
                int h = (int)2166136261;
                foreach (char c in s) h = (h ^ c) * 16777619;
                return h == 0 ? 1 : h;
            }
        }
    }
}
