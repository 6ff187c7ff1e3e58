/*
 * Localises text on a TextMeshProUGUI or a TextMeshPro, whichever is on the same object, and
 * serves as the base for the other text elements here. Translation runs on enable and on each
 * ChangeLanguage event, optionally after a delay. It does nothing until UITextsManager exists and
 * has loaded its texts. TranslateText writes the key's text and then calls SetFont, which
 * subclasses override or reuse. SetKeyText only stores a new key for the next translation.
 */
using static SelveRa.EvbeLia.UIEvents;
using UnityEngine.UI;
using MoreMountains.Tools;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using DG.Tweening;
using UDebug = UnityEngine.Debug;
using System.Collections;
using TMPro;

namespace SelveRa.EvbeLia
{
    public class TextUIElementV2 : MonoBehaviour, MMEventListener<ChangeLanguage>
    {
        /// <summary>
        /// Either reference may stay null, since Awake takes whatever component is present.
        /// </summary>
        protected TextMeshProUGUI textGUI;
        protected TextMeshPro text;

        [SerializeField]
        protected UIIdMenuTexts.Keys keyText;

        /// <summary>
        /// Zero or less translates at once on a language change; a value above zero waits that many
        /// seconds in a coroutine.
        /// </summary>
        [SerializeField]
        float _delayTranslateOnChangeLanguage;

        [Header("Font"), SerializeField]
        bool _useDefaultFonts = true;
        [SerializeField]
        List<UITextsManager.FontForLanguage> _fontForLanguages = new List<UITextsManager.FontForLanguage>();
        [SerializeField]
        bool _useDefaultLanguage = true;
        [SerializeField]
        SettingsStatus.Language _language;

        /// <summary>
        /// When set, the key text is never written, but the font is still updated.
        /// </summary>
        [SerializeField]
        bool _dontUseKeyText = false;

        protected virtual void Awake()
        {
            textGUI = GetComponent<TextMeshProUGUI>();
            text = GetComponent<TextMeshPro>();
        }

        protected virtual void OnEnable()
        {
            this.MMEventStartListening<ChangeLanguage>();
            TranslateText();
        }
        protected virtual void OnDisable()
        {
            this.MMEventStopListening<ChangeLanguage>();
        }

        public void OnMMEvent(ChangeLanguage eventType)
        {
            if (_delayTranslateOnChangeLanguage > 0)
            {
                // The delay uses WaitForSeconds, so it follows scaled time.
                StartCoroutine(TranslateTextWithDelay(_delayTranslateOnChangeLanguage));
            }
            else TranslateText();
        }

        public virtual void TranslateText()
        {
            // This guard keeps SetFont from using a missing manager. An early enable therefore
            // leaves text and font untouched until a later event or call.
            if (UITextsManager.Instance != null && UITextsManager.Instance.TextsLoaded)
            {
                if (!_dontUseKeyText)
                {
                    // If both components exist, both receive the text.
                    if (textGUI != null)
                        textGUI.SetText(UITextsManager.Instance.GetTextMenu(UIIdMenuTexts.textKeysArray[(int)keyText]));
                    if (text != null)
                        text.SetText(UITextsManager.Instance.GetTextMenu(UIIdMenuTexts.textKeysArray[(int)keyText]));
                }

                SetFont();
            }
        }

        public virtual IEnumerator TranslateTextWithDelay(float delay)
        {
            yield return new WaitForSeconds(delay);

            TranslateText();
        }

        /// <summary>
        /// Goes through the virtual TranslateText, so a subclass override is what actually runs.
        /// </summary>
        public void TranslateAndSetText()
        {
            TranslateText();
        }

        /// <summary>
        /// Changes nothing on screen until TranslateText runs again.
        /// </summary>
        public void SetKeyText(UIIdMenuTexts.Keys key)
        {
            keyText = key;
        }

        public virtual TextMeshProUGUI GetTextMeshProUGUI()
        {
            return textGUI;
        }

        public virtual TextMeshPro GetTextMeshPro()
        {
            return text;
        }

        /// <summary>
        /// Called only after the manager check in TranslateText and its overrides, since the
        /// default-font branch uses UITextsManager.Instance without a null test. When both
        /// components are present, only textGUI gets the font because of the else-if.
        /// </summary>
        protected virtual void SetFont()
        {
            if (_useDefaultFonts)
            {
                if (_useDefaultLanguage)
                {
                    if (textGUI != null)
                        textGUI.font = UITextsManager.Instance.GetFontForCurrentLanguage();
                    else if (text != null)
                        text.font = UITextsManager.Instance.GetFontForCurrentLanguage();
                }
                else
                {
                    if (textGUI != null)
                        textGUI.font = UITextsManager.Instance.GetFontForLanguage(_language);
                    else if (text != null)
                        text.font = UITextsManager.Instance.GetFontForLanguage(_language);
                }
            }
            else
            {
                // Each matching entry overwrites the font, so the last match wins and no match
                // leaves the font unchanged.
                foreach (UITextsManager.FontForLanguage font in _fontForLanguages)
                {
                    if (_useDefaultLanguage)
                    {
                        if (font.Language == GameManager.Instance.CurrentLanguage)
                        {
                            if (textGUI != null)
                                textGUI.font = font.Font;
                            else if (text != null)
                                text.font = font.Font;
                        }
                    }
                    else if (font.Language == _language)
                    {
                        if (textGUI != null)
                            textGUI.font = font.Font;
                        else if (text != null)
                            text.font = font.Font;
                    }
                }
            }
        }
    }
}
