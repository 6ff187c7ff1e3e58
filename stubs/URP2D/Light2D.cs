// Stand-in for the Universal Render Pipeline 2D lights (UnityEngine.Experimental.Rendering.Universal.Light2D): a data holder.
using UnityEngine;

namespace UnityEngine.Experimental.Rendering.Universal
{
    /// <summary>A 2D light: keeps its color, intensity and point-light shape (nothing is lit here).</summary>
    public class Light2D : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float pointLightInnerRadius { get; set; }
        public float pointLightOuterRadius { get; set; } = 1f;
        public float pointLightInnerAngle { get; set; } = 360f;
        public float pointLightOuterAngle { get; set; } = 360f;
    }
}
