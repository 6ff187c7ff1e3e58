// Stand-in for UnityEngine (immediate-mode drawing): Gizmos, GL, GUI, GUIStyle, GUIStyleState, GUIContent, Font, TextAnchor, FontStyle. Nothing is drawn; calls are counted.
using System;

namespace UnityEngine
{
    public static class Gizmos
    {
        public static Color color = Color.white;
        public static int DrawCalls;

        public static void DrawLine(Vector3 from, Vector3 to) { DrawCalls++; }
        public static void DrawRay(Vector3 from, Vector3 direction) { DrawCalls++; }
        public static void DrawRay(Ray r) { DrawCalls++; }
        public static void DrawSphere(Vector3 center, float radius) { DrawCalls++; }
        public static void DrawWireSphere(Vector3 center, float radius) { DrawCalls++; }
        public static void DrawCube(Vector3 center, Vector3 size) { DrawCalls++; }
        public static void DrawWireCube(Vector3 center, Vector3 size) { DrawCalls++; }
        public static void DrawIcon(Vector3 center, string name) { DrawCalls++; }
        public static void DrawIcon(Vector3 center, string name, bool allowScaling) { DrawCalls++; }
        public static void DrawIcon(Vector3 center, string name, bool allowScaling, Color tint) { DrawCalls++; }
    }

    public static class GL
    {
        public static Color LastClearColor;
        public static int ClearCount;
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { ClearCount++; if (clearColor) LastClearColor = backgroundColor; }
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor, float depth) { Clear(clearDepth, clearColor, backgroundColor); }
    }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    public class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }
        public int fontSize;
        public bool dynamic = true;
        public string[] fontNames = new string[0];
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
        public GUIStyle(GUIStyle other)
        {
            if (other == null) return;
            font = other.font; fontSize = other.fontSize; fontStyle = other.fontStyle; alignment = other.alignment;
            wordWrap = other.wordWrap; richText = other.richText; normal.textColor = other.normal.textColor;
        }
        public string name = "";
        public Font font;
        public int fontSize;
        public FontStyle fontStyle;
        public TextAnchor alignment;
        public bool wordWrap;
        public bool richText = true;
        public GUIStyleState normal = new GUIStyleState();
        public GUIStyleState hover = new GUIStyleState();
        public GUIStyleState active = new GUIStyleState();
        public static GUIStyle none => new GUIStyle();
    }

    [Serializable]
    public class GUIContent
    {
        public string text = "";
        public string tooltip = "";
        public GUIContent() { }
        public GUIContent(string text) { this.text = text; }
        public GUIContent(string text, string tooltip) { this.text = text; this.tooltip = tooltip; }
        public static GUIContent none => new GUIContent("");
    }

    public static class GUI
    {
        public static Color color = Color.white;
        public static Color backgroundColor = Color.white;
        public static Color contentColor = Color.white;
        public static bool enabled = true;
        public static int depth;

        /// <summary>The last label drawn (text and rect), for hosts and tests.</summary>
        public static string LastLabel;
        public static Rect LastLabelRect;

        public static void Label(Rect position, string text) { LastLabel = text; LastLabelRect = position; }
        public static void Label(Rect position, string text, GUIStyle style) { LastLabel = text; LastLabelRect = position; }
        public static void Label(Rect position, GUIContent content) { LastLabel = content?.text; LastLabelRect = position; }
        public static void Label(Rect position, GUIContent content, GUIStyle style) { LastLabel = content?.text; LastLabelRect = position; }
    }
}
