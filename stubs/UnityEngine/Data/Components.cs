// Stand-in for UnityEngine (engine data holders): WindZone, Canvas, CanvasGroup, CanvasRenderer.
namespace UnityEngine
{
    public enum WindZoneMode { Directional = 0, Spherical = 1 }
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    public sealed class WindZone : Component
    {
        public WindZoneMode mode { get; set; } = WindZoneMode.Directional;
        public float radius { get; set; } = 20f;
        public float windMain { get; set; } = 1f;
        public float windTurbulence { get; set; } = 1f;
        public float windPulseMagnitude { get; set; } = 0.5f;
        public float windPulseFrequency { get; set; } = 0.01f;
    }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; } = RenderMode.ScreenSpaceOverlay;
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
        public string sortingLayerName
        {
            get => SortingLayer.IDToName(sortingLayerID);
            set => sortingLayerID = SortingLayer.NameToID(value);
        }
        public bool overrideSorting { get; set; }
        public float scaleFactor { get; set; } = 1f;
        public float planeDistance { get; set; } = 100f;

        public bool isRootCanvas
        {
            get
            {
                Transform p = transform != null ? transform.parent : null;
                return p == null || p.GetComponentInParent<Canvas>() == null;
            }
        }

        /// <summary>Nothing is laid out or drawn here, so there is nothing to bring up to date.</summary>
        public static void ForceUpdateCanvases() { }
    }

    public sealed class CanvasGroup : Behaviour
    {
        float m_Alpha = 1f;

        public float alpha { get => m_Alpha; set => m_Alpha = Mathf.Clamp01(value); }
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
    }

    /// <summary>The per-element values a UI graphic hands to the canvas (its alpha and colour).</summary>
    public sealed class CanvasRenderer : Component
    {
        float m_Alpha = 1f;
        Color m_Color = Color.white;

        public bool cull { get; set; }

        public void SetAlpha(float alpha) => m_Alpha = alpha;
        public float GetAlpha() => m_Alpha;
        public void SetColor(Color color) => m_Color = color;
        public Color GetColor() => m_Color;
    }
}
