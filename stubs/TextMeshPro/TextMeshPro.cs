// Stand-in for TextMeshPro (TMPro text components): TMP_Text, TextMeshProUGUI, TextMeshPro, TMP_FontAsset,
// TMP_TextInfo, TMP_LinkInfo, TMP_TextUtilities. Nothing is drawn; the text is parsed for its characters and links.
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>A font for TMP text (an asset) made from a source font.</summary>
    public class TMP_FontAsset : ScriptableObject
    {
        public Font sourceFontFile;
    }

    public struct TMP_LinkInfo
    {
        public TMP_Text textComponent;
        public int hashCode;
        public int linkIdFirstCharacterIndex;
        public int linkIdLength;
        public int linkTextfirstCharacterIndex;
        public int linkTextLength;
        internal string linkId;

        public string GetLinkID() => linkId ?? "";
    }

    public struct TMP_CharacterInfo
    {
        public char character;
        public int index;
        public bool isVisible;
    }

    /// <summary>What the text holds once parsed: its characters (rich-text tags removed) and its links.</summary>
    public class TMP_TextInfo
    {
        public TMP_Text textComponent;
        public int characterCount;
        public int linkCount;
        public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[0];
        public TMP_LinkInfo[] linkInfo = new TMP_LinkInfo[0];

        public TMP_TextInfo(TMP_Text textComponent) { this.textComponent = textComponent; }
    }

    /// <summary>Base of the TMP text components: text, font, size, colour/alpha, visible characters and the parsed text info.</summary>
    public abstract class TMP_Text : MaskableGraphic
    {
        // The rich-text tags TMP recognises (others are shown as typed).
        static readonly Regex s_Tag = new Regex(
            "<(/?)(b|i|u|s|color|#[0-9a-fA-F]{3,8}|size|link|font|align|alpha|mark|sup|sub|br|nobr|noparse|lowercase|uppercase|allcaps|smallcaps|voffset|cspace|mspace|indent|line-indent|line-height|margin|style|rotate|width|pos|space|gradient|material|sprite|strikethrough|underline)(=[^>]*)?( [^>]*)?>",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        [SerializeField] protected string m_text = "";
        [SerializeField] protected TMP_FontAsset m_fontAsset;
        [SerializeField] protected float m_fontSize = 36f;
        [SerializeField] protected int m_maxVisibleCharacters = 99999;

        TMP_TextInfo m_textInfo;
        bool m_dirty = true;

        public virtual string text
        {
            get => m_text;
            set
            {
                if (m_text == value) return;
                m_text = value ?? "";
                m_dirty = true;
            }
        }

        public TMP_FontAsset font
        {
            get => m_fontAsset;
            set
            {
                m_fontAsset = value;
                m_dirty = true;
            }
        }

        public float fontSize
        {
            get => m_fontSize;
            set => m_fontSize = value;
        }

        public float alpha
        {
            get => color.a;
            set
            {
                Color c = color;
                c.a = value;
                color = c;
            }
        }

        public int maxVisibleCharacters
        {
            get => m_maxVisibleCharacters;
            set => m_maxVisibleCharacters = value;
        }

        /// <summary>The parsed text (brought up to date with the text when read).</summary>
        public TMP_TextInfo textInfo
        {
            get
            {
                // Unlike TMP, where textInfo is refreshed only when the mesh is rebuilt or
                // ForceMeshUpdate is called, reading it here reparses at once whenever text or
                // font changed since the last parse.
                if (m_textInfo == null || m_dirty) ParseText();
                return m_textInfo;
            }
        }

        public void SetText(string sourceText) => text = sourceText;

        /// <summary>
        /// ignoreActiveState is ignored in this stub: the text is reparsed even on an inactive
        /// object, whereas TMP skips the update on an inactive object unless that flag is true.
        /// </summary>
        public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false)
        {
            if (m_dirty || forceTextReparsing || m_textInfo == null) ParseText();
        }

        void ParseText()
        {
            m_dirty = false;
            var info = m_textInfo ?? new TMP_TextInfo(this);
            m_textInfo = info;
            var chars = new List<TMP_CharacterInfo>();
            var links = new List<TMP_LinkInfo>();
            int openLink = -1;
            string src = m_text ?? "";
            int pos = 0;
            bool noparse = false;

            void AddChars(string s)
            {
                // index here counts parsed characters with tags removed, so it equals the
                // character's slot in characterInfo, while in TMP it is the character's index in
                // the source text, tags included; for "<b>Hi</b>" the H gets 0 here.
                foreach (char ch in s)
                    chars.Add(new TMP_CharacterInfo { character = ch, index = chars.Count, isVisible = !char.IsWhiteSpace(ch) });
            }

            while (pos < src.Length)
            {
                Match m = s_Tag.Match(src, pos);
                if (!m.Success)
                {
                    AddChars(src.Substring(pos));
                    break;
                }
                AddChars(src.Substring(pos, m.Index - pos));
                pos = m.Index + m.Length;

                bool closing = m.Groups[1].Value == "/";
                string tag = m.Groups[2].Value.ToLowerInvariant();
                if (noparse && !(closing && tag == "noparse"))
                {
                    AddChars(m.Value);
                    continue;
                }
                if (tag == "noparse") noparse = !closing;
                else if (tag == "br" && !closing) AddChars("\n");
                else if (tag == "sprite" && !closing) chars.Add(new TMP_CharacterInfo { character = '\u25A1', index = chars.Count, isVisible = true });
                else if (tag == "link")
                {
                    if (!closing)
                    {
                        string id = m.Groups[3].Value.Length > 0 ? m.Groups[3].Value.Substring(1).Trim().Trim('"', '\'') : "";
                        int idStart = m.Index + 6 + (m.Groups[3].Value.Length > 1 && (m.Groups[3].Value[1] == '"' || m.Groups[3].Value[1] == '\'') ? 1 : 0);
                        links.Add(new TMP_LinkInfo
                        {
                            textComponent = this,
                            hashCode = id.GetHashCode(),
                            linkId = id,
                            linkIdFirstCharacterIndex = idStart,
                            linkIdLength = id.Length,
                            linkTextfirstCharacterIndex = chars.Count,
                        });
                        openLink = links.Count - 1;
                    }
                    else if (openLink >= 0)
                    {
                        TMP_LinkInfo l = links[openLink];
                        l.linkTextLength = chars.Count - l.linkTextfirstCharacterIndex;
                        links[openLink] = l;
                        openLink = -1;
                    }
                }
            }

            if (openLink >= 0)
            {
                TMP_LinkInfo l = links[openLink];
                l.linkTextLength = chars.Count - l.linkTextfirstCharacterIndex;
                links[openLink] = l;
            }

            info.characterCount = chars.Count;
            info.characterInfo = chars.ToArray();
            info.linkCount = links.Count;
            info.linkInfo = links.ToArray();
        }
    }

    /// <summary>TMP text on a UI canvas.</summary>
    public class TextMeshProUGUI : TMP_Text
    {
    }

    /// <summary>TMP text in the world (3D/2D scene text).</summary>
    public class TextMeshPro : TMP_Text
    {
    }

    public static class TMP_TextUtilities
    {
        /// <summary>
        /// The index of the link under position (screen space), or -1. The characters are taken as laid out on one line,
        /// spaced evenly across the text's rect. camera is the canvas camera (null for an overlay canvas).
        /// </summary>
        public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera)
        {
            if (text == null) return -1;
            TMP_TextInfo info = text.textInfo;
            if (info.linkCount == 0 || info.characterCount == 0) return -1;
            if (!(text.transform is RectTransform rt)) return -1;

            var corners = new Vector3[4];
            rt.GetWorldCorners(corners);
            if (camera != null)
                for (int i = 0; i < 4; i++) corners[i] = camera.WorldToScreenPoint(corners[i]);
            float xMin = Mathf.Min(corners[0].x, corners[2].x), xMax = Mathf.Max(corners[0].x, corners[2].x);
            float yMin = Mathf.Min(corners[0].y, corners[2].y), yMax = Mathf.Max(corners[0].y, corners[2].y);
            if (xMax - xMin <= 0 || position.x < xMin || position.x > xMax || position.y < yMin || position.y > yMax) return -1;

            // Real TMP tests the pointer against each character's laid-out quad; here a rect 200
            // wide holding 10 characters maps x = 45 from its left edge to 45 / 200 * 10 = 2.25,
            // so character 2.
            int index = Mathf.Clamp((int)((position.x - xMin) / (xMax - xMin) * info.characterCount), 0, info.characterCount - 1);
            for (int i = 0; i < info.linkCount; i++)
            {
                TMP_LinkInfo l = info.linkInfo[i];
                if (index >= l.linkTextfirstCharacterIndex && index < l.linkTextfirstCharacterIndex + l.linkTextLength) return i;
            }
            return -1;
        }
    }
}
