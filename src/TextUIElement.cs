/*
 * Keeps a legacy UI Text in step with the current language by filling it from a menu key and
 * choosing a font. This happens once on enable and again on each ChangeLanguage event while the
 * component is enabled. The font comes either from UITextsManager or from a per-object list of
 * language and font pairs.
 */
using static SelveRa.EvbeLia.UIEvents;
using UnityEngine.UI;
using MoreMountains.Tools;
using UnityEngine;
using System.Collections.Generic;

namespace SelveRa.EvbeLia
{
    /// <summary>
    /// RequireComponent guarantees the Text that Awake caches, so TranslateText uses it without a
    /// null check.
    /// </summary>
    [RequireComponent(typeof(Text))]
    public class TextUIElement : MonoBehaviour, MMEventListener<ChangeLanguage>
    {
        Text text;

        [SerializeField]
        UIIdMenuTexts.Keys keyText;

        [Space, SerializeField]
        bool _useDefaultFonts = true;
        [SerializeField]
        List<UITextsManager.FontForLanguage> _fontForLanguages = new List<UITextsManager.FontForLanguage>();
        [SerializeField]
        bool _useDefaultLanguage = true;
        [SerializeField]
        SettingsStatus.Language _language;

        private void Awake()
        {
            text = GetComponent<Text>();
        }

        /// <summary>
        /// Listening starts before the first translation, and OnDisable stops it, so a disabled
        /// object receives no language events.
        /// </summary>
        private void OnEnable()
        {
            this.MMEventStartListening<SelveRa.EvbeLia.UIEvents.ChangeLanguage>();
            TranslateText();
        }
        private void OnDisable()
        {
            this.MMEventStopListening<SelveRa.EvbeLia.UIEvents.ChangeLanguage>();
        }

        public void OnMMEvent(ChangeLanguage eventType)
        {
            TranslateText();
        }

        void TranslateText()
        {
            // The key text is skipped until texts are loaded, but the font branch below only
            // needs UITextsManager.Instance to exist.
            if (UITextsManager.Instance != null && UITextsManager.Instance.TextsLoaded)
                text.text = UITextsManager.Instance.GetTextMenu(UIIdMenuTexts.textKeysArray[(int)keyText]);

            // The manager returns TextMeshPro font assets, so their sourceFontFile is the Font a
            // legacy Text can take.
            if (_useDefaultFonts)
            {
                if (UITextsManager.Instance == null)
                    return;
                if (_useDefaultLanguage)
                    text.font = UITextsManager.Instance.GetFontForCurrentLanguage().sourceFontFile;
                else
                    text.font = UITextsManager.Instance.GetFontForLanguage(_language).sourceFontFile;
            }
            else
            {
                // Every matching entry overwrites the font, so the last match in the list wins.
                // With no match, the font is left as it was.
                foreach (UITextsManager.FontForLanguage font in _fontForLanguages)
                {
                    if (_useDefaultLanguage)
                    {
                        if (font.Language == GameManager.Instance.CurrentLanguage)
                            text.font = font.Font.sourceFontFile;
                    }
                    else if (font.Language == _language)
                        text.font = font.Font.sourceFontFile;
                }
            }
        }
    }
}
