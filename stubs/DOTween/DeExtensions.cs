// Stand-in for DeExtensions (DG.DeExtensions, shipped with DOTween): SetAlpha on colors and renderers, SetX/SetY/SetZ on vectors, Transform.SetZ.
using UnityEngine;
using UnityEngine.UI;

namespace DG.DeExtensions
{
    public static class ColorExtensions
    {
        /// <summary>The same color with another alpha.</summary>
        public static Color SetAlpha(this Color color, float alpha)
        {
            color.a = alpha;
            return color;
        }
    }

    public static class VectorExtensions
    {
        public static Vector2 SetX(this Vector2 v, float value) { v.x = value; return v; }
        public static Vector2 SetY(this Vector2 v, float value) { v.y = value; return v; }
        public static Vector3 SetX(this Vector3 v, float value) { v.x = value; return v; }
        public static Vector3 SetY(this Vector3 v, float value) { v.y = value; return v; }
        public static Vector3 SetZ(this Vector3 v, float value) { v.z = value; return v; }
    }

    public static class TransformExtensions
    {
        /// <summary>Sets the z of the world position.</summary>
        public static void SetZ(this Transform t, float z)
        {
            Vector3 p = t.position;
            p.z = z;
            t.position = p;
        }
    }

    public static class ComponentExtensions
    {
        /// <summary>Sets the alpha of the renderer's color.</summary>
        public static void SetAlpha(this SpriteRenderer renderer, float alpha)
        {
            Color c = renderer.color;
            c.a = alpha;
            renderer.color = c;
        }

        /// <summary>Sets the alpha of the graphic's color.</summary>
        public static void SetAlpha(this Graphic graphic, float alpha)
        {
            Color c = graphic.color;
            c.a = alpha;
            graphic.color = c;
        }

        /// <summary>Sets the alpha of the text's color.</summary>
        public static void SetAlpha(this TMPro.TMP_Text text, float alpha)
        {
            Color c = text.color;
            c.a = alpha;
            text.color = c;
        }
    }
}
