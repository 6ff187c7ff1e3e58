/*
 * A text element for a control binding that ignores language changes: with the empty TranslateText
 * override, enabling and language events touch neither the text nor the font. During rebinding it
 * blinks an underscore until told to stop.
 */
using UnityEngine.UI;
using MoreMountains.Tools;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using DG.Tweening;
using UDebug = UnityEngine.Debug;
using System.Collections;

namespace SelveRa.EvbeLia
{
    public class TextUIElementV2ControlButton : TextUIElementV2
    {
        [SerializeField]
        protected InputStatus.InputActions _controlButton;

        /// <summary>
        /// Read-only access to the input action set in the inspector.
        /// </summary>
        public InputStatus.InputActions ControlButton { get { return _controlButton; } }

        //No queremos que el idioma afecte a este texto
        public override void TranslateText()
        {
        }

        /// <summary>
        /// StopAllCoroutines runs first, so only one blink loop is active at a time.
        /// </summary>
        public void StartBindingCoroutine()
        {
            StopAllCoroutines();
            StartCoroutine(BindingCoroutine());
        }
        /// <summary>
        /// Stops the blink. The TranslateText called here is the empty override, so this class
        /// writes no final text.
        /// </summary>
        public void UpdateTextAfterBinding()
        {
            StopAllCoroutines();
            TranslateText();
        }

        /// <summary>
        /// Alternates "_" and an empty string every 0.5 s, a one-second cycle, until coroutines are
        /// stopped.
        /// </summary>
        IEnumerator BindingCoroutine()
        {
            while (true)
            {
                if (textGUI != null)
                    textGUI.SetText("_");
                if (text != null)
                    text.SetText("_");

                yield return new WaitForSeconds(0.5f);

                if (textGUI != null)
                    textGUI.SetText("");
                if (text != null)
                    text.SetText("");

                yield return new WaitForSeconds(0.5f);
            }
        }
    }
}
