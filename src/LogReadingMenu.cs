using DG.DeExtensions;
using DG.Tweening;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SelveRa.EvbeLia
{
    /// <summary>
    /// Menu that displays new logs text
    /// </summary>
    public class LogReadingMenu : MonoBehaviour
    {
        /// <summary>
        /// text with invised effect
        /// </summary>
        [SerializeField] TextUIElementV2Progressive _title;

        /// <summary>
        /// actual text of the title
        /// </summary>
        [SerializeField] TextMeshProUGUI _titleTMPRO;

        /// <summary>
        /// actual text of the log
        /// </summary>
        [SerializeField] TextMeshProUGUI _text;

        /// <summary>
        /// Right top left scrollbar
        /// </summary>
        [SerializeField] Image _scrollbar;

        [SerializeField] Image _handle;

        /// <summary>
        /// random chars used to create the alphabetical effect
        /// </summary>
        private const string _chars = "$%#@!*abcdefghijklmnopqrstuvwxyz1234567890?;:ABCDEFGHIJKLMNOPQRSTUVWXYZ^&";

        /// <summary>
        /// Change the srolling flickering speed
        /// </summary>
        private const float _fadeSpeed = 500;

        /// <summary>
        /// the distance that the characters will be from the previous (and next) on the table _chars
        /// </summary>
        private const int _rolloverCharacterSpread = 1;

        /// <summary>
        /// coroutine to alternatively display character text
        /// </summary>
        private Coroutine _showTextCoroutine;

        /// <summary>
        /// Displays new log text on the menu, both title and text
        /// </summary>
        /// <param name="title">title of the log to display</param>
        /// <param name="text">text of the log to display</param>
        public void SetLog(string title, string text)
        {
            _titleTMPRO.SetText(title);
            // Force a mesh update so textInfo.characterCount matches the new text before
            // ShowTextAlt reads it.
            _titleTMPRO.ForceMeshUpdate();
            _title.SetCustomText(title);
            _text.SetText(text);
            _text.ForceMeshUpdate();
        }

        void OnEnable()
        {
            _scrollbar.DOFade(1, 0.2f).SetUpdate(true);
            _handle.DOFade(1, 0.2f).SetUpdate(true);
            _text.SetAlpha(1);

            // Restart the reveal from zero each time the menu is enabled.
            if (_showTextCoroutine != null)
                StopCoroutine(_showTextCoroutine);
            _showTextCoroutine = StartCoroutine(ShowTextAlt());
        }

        void OnDisable()
        {
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Fade the log screen
        /// </summary>
        public void HideScreen()
        {
            // Stop the reveal so it does not keep uncovering characters during the fade-out.
            if (_showTextCoroutine != null)
                StopCoroutine(_showTextCoroutine);
            StartCoroutine(HideScreenProgressively());
        }

        /// <summary>
        /// progressively reveal the text 
        /// </summary>
        IEnumerator ShowTextAlt()
        {
            _text.maxVisibleCharacters = 0;
            // Reveals two characters every 0.01 s in real time. The loop ends once the visible
            // count passes the character count.
            while (_text.maxVisibleCharacters <= _text.textInfo.characterCount)
            {
                _text.maxVisibleCharacters += 2;
                _text.ForceMeshUpdate();
                yield return new WaitForSecondsRealtime(0.01f);
            }
        }

        /// <summary>
        /// fade text and scrollbar to alfa=0
        /// </summary>
        private IEnumerator HideScreenProgressively()
        {
            // One wait object is reused for every 0.1 s step of this coroutine.
            WaitForSecondsRealtime _delay = new WaitForSecondsRealtime(0.1f);

            _text.SetAlpha(1f);
            // Like the scrollbar fades, this fade uses SetUpdate(true), so it ignores
            // timeScale.
            _text.DOFade(0f, 0.2f).SetUpdate(true);
            yield return _delay;
            // The title starts removing itself 0.1 s after the text starts fading.
            _title.RemoveString();
            _scrollbar.DOFade(0f, 0.2f).SetUpdate(true);
            _handle.DOFade(0f, 0.2f).SetUpdate(true);
            // The object is deactivated only after the title reports NotShown, so the title's
            // removal can finish first.
            while (_title.State != TextUIElementV2Progressive.Status.NotShown)
                yield return _delay;
            gameObject.SetActive(false);
            yield return null;
        }

    }
}
