/*
 * Language options screen: ChangeLanguage applies the chosen language through GameManager, raises
 * the ChangeLanguage UI event, then runs TranslatePage, which fades the title out and back in
 * while every progressive text is removed and rebuilt. _interactable is cleared when a change
 * starts and set again only after every text reports Shown, so the return input and further
 * language changes are ignored until the page has been redrawn.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using static SelveRa.EvbeLia.UIEvents;
using UnityEngine;

namespace SelveRa.EvbeLia
{
    public class LanguageMenu : Menu
    {
        [Tooltip("The main menu.")]
        [SerializeField]
        private Menu _optionsMenu = null;
        
        [SerializeField]
        private List<TextUIElementV2Progressive> _texts = new List<TextUIElementV2Progressive>();

        [SerializeField]
        private TextMeshProUGUI _title = null;
        
        /// <summary>
        /// Title fade, killed before a new one is created so two fades do not run on the title at
        /// once.
        /// </summary>
        private Tween _fadeTween = null;
        private Coroutine _translateCoroutine = null;

        private void Update()
        {
            if (_menu.activeSelf)
            {
                NavigateMenu();
            }
        }

        private void NavigateMenu()
        {
            // Return input
            if (_inputController.ReturnInput == InputStatus.InputButtonStatus.Down && _interactable)
            {
                UISoundEvent.Trigger(UISoundManager.UISoundTypes.Return);

                BackToOptions();
            }
        }

        public void ChangeLanguage(int languageIndex)
        {
            if (_justOpened || _justClosed || !_interactable)
            {
                return;
            }

            // The int index from the button is cast straight to the Language enum, so it has to
            // match that enum's numeric values.
            GameManager.Instance.ChangeLanguage((SettingsStatus.Language) languageIndex);
            UIEvents.ChangeLanguage.Trigger();
            
            _interactable = false;

            if (_translateCoroutine != null)
            {
                StopCoroutine(_translateCoroutine);
            }
            
            // Stored so a running translation can be stopped before another starts.
            _translateCoroutine = StartCoroutine(TranslatePage());
        }
        
        public void BackToOptions()
        {
            if (_justOpened || _justClosed)
            {
                return;
            }

            HideMenuWithDelay(_optionsMenu);
        }

        private IEnumerator TranslatePage()
        {
            if (_fadeTween != null)
            {
                _fadeTween.Kill();
            }

            // Two yoyo loops fade the title to 0 and back to its starting alpha, taking twice
            // _delayHiding in total, for example 1 second when _delayHiding is 0.5.
            _fadeTween = _title.DOFade(0, _delayHiding).SetLoops(2, LoopType.Yoyo);

            foreach (TextUIElementV2Progressive textElement in _texts)
            {
                textElement.RemoveString();
            }

            // Wait until everything is hidden
            int elementsNotHidden;
            // Polls once per frame; the loop always yields at least one frame even if every text
            // is already hidden, and with an empty list it exits after that frame.
            do
            {
                elementsNotHidden = 0;
                foreach (TextUIElementV2Progressive textElement in _texts)
                {
                    if (textElement.State != TextUIElementV2Progressive.Status.NotShown)
                    {
                        elementsNotHidden++;
                    }
                }

                yield return new WaitForEndOfFrame();
            }
            while (elementsNotHidden > 0);
            
            // BuildString starts only once every text is NotShown, so no text begins building
            // while another is still being removed.
            foreach (TextUIElementV2Progressive textElement in _texts)
            {
                textElement.BuildString();
            }
            
            // Wait until everything is shown
            do
            {
                elementsNotHidden = 0;
                foreach (TextUIElementV2Progressive textElement in _texts)
                {
                    if (textElement.State != TextUIElementV2Progressive.Status.Shown)
                    {
                        elementsNotHidden++;
                    }
                }

                yield return new WaitForEndOfFrame();
            }
            while (elementsNotHidden > 0);
            
            // Input is re-enabled only here, after every text is Shown.
            _interactable = true;

            yield return null;
        }
    }
}
