// Stand-in for UnityEngine (immediate-mode drawing): Gizmos, GL, GUI, GUIStyle, GUIStyleState, Font, TextAnchor. Nothing is drawn; calls are counted.
using System;

namespace UnityEngine
{
    public static class Gizmos
    {
        public static Color color = Color.white;
        public static int DrawCalls;

        public static void DrawLine(Vector3 from, Vector3 to) { DrawCalls++; }
        public static void DrawSphere(Vector3 center, float radius) { DrawCalls++; }
        public static void DrawWireSphere(Vector3 center, float radius) { DrawCalls++; }
        public static void DrawCube(Vector3 center, Vector3 size) { DrawCalls++; }
        public static void DrawWireCube(Vector3 center, Vector3 size) { DrawCalls++; }
        public static void DrawIcon(Vector3 center, string name) { DrawCalls++; }
        public static void DrawIcon(Vector3 center, string name, bool allowScaling) { DrawCalls++; }
    }

    public static class GL
    {
        public static Color LastClearColor;
        public static int ClearCount;
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { ClearCount++; if (clearColor) LastClearColor = backgroundColor; }
    }

    public enum TextAnchor { UpperLeft }

    public class Font : Object
    {
        public Font() { }
    }

    [Serializable]
    public class GUIStyleState
    {
        public Color textColor = Color.black;
    }

    [Serializable]
    public class GUIStyle
    {
        public GUIStyle() { }
        public Font font;
        public int fontSize;
        public TextAnchor alignment;
        public GUIStyleState normal = new GUIStyleState();
    }

    public static class GUI
    {
        /// <summary>The last label drawn (text and rect), for hosts and tests.</summary>
        public static string LastLabel;
        public static Rect LastLabelRect;

        /// <summary>
        /// The style is ignored here, while Unity lays the text out with the style's font, size,
        /// alignment and color. Unity's TextAnchor has nine members; this stub has only UpperLeft.
        /// </summary>
        public static void Label(Rect position, string text, GUIStyle style) { LastLabel = text; LastLabelRect = position; }
    }
}
