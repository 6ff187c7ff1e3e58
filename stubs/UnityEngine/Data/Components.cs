// Stand-in for UnityEngine (engine data holders): WindZone, Canvas, CanvasGroup, CanvasRenderer.
namespace UnityEngine
{
    public sealed class WindZone : Component
    {
        public float radius { get; set; } = 20f;
        public float windMain { get; set; } = 1f;
    }

    public sealed class Canvas : Behaviour
    {
        public int sortingOrder { get; set; }

        /// <summary>Nothing is laid out or drawn here, so there is nothing to bring up to date.</summary>
        public static void ForceUpdateCanvases() { }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public bool interactable { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
    }

    /// <summary>The per-element values a UI graphic hands to the canvas (its alpha and colour).</summary>
    public sealed class CanvasRenderer : Component
    {
        float m_Alpha = 1f;

        public void SetAlpha(float alpha) => m_Alpha = alpha;
        public float GetAlpha() => m_Alpha;
    }
}
