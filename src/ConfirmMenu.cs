/*
 * Shows a yes/no popup and reports the answer through ConfirmDel when the popup finally hides. The
 * caller opens it with ShowMenu, may set the message, and assigns ConfirmDel. SetYes, SetNo or
 * Return then fix the result and start the delayed hide, and HideMenu hands the stored result to
 * the delegate. Button navigation and the selector images' fade-in wait until PopupEffectsFinished
 * runs, and are withdrawn again as soon as hiding starts. With DoubleCheck set, the first Yes only
 * swaps in a second confirmation message.
 */
using DG.DeExtensions;
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SelveRa.EvbeLia
{
    public class ConfirmMenu : MenuPopup
    {
        /// <summary>
        /// Pairs a selector image with the alpha it had in the scene, so fades can return to that
        /// alpha instead of full opacity.
        /// </summary>
        [Serializable]
        public struct SelectorImage
        {
            public Image ImageS;
            [HideInInspector] public float InitialAlpha;
        }

        public delegate void ConfirmDelegate(bool result);

        [SerializeField] private TextUIElementV2Progressive _messageText;
        [SerializeField] private TextUIElementV2Progressive _noText;
        [SerializeField] private TextUIElementV2Progressive _yesText;
        [SerializeField] private UISelector _uiSelector;
        [SerializeField] private Button _yesButton;
        [SerializeField] private Button _noButton;

        [SerializeField] private List<SelectorImage> _selectorImages = new List<SelectorImage>();
        [SerializeField] private float _fadeSelectorTime = 0.2f;

        /// <summary>
        /// When true, Yes must be chosen twice; _firstCheck records that the first press happened.
        /// </summary>
        public bool DoubleCheck;
        /// <summary>
        /// Called with the answer from HideMenu, so it must be assigned before the popup hides.
        /// </summary>
        public ConfirmDelegate ConfirmDel;

        private Navigation _noButtonNav;
        private Navigation _yesButtonsNav;
        private Navigation _withoutButtonsNav;

        private Menu _previousMenu;

        private Sequence _fadeSelectorTweenSequence;

        private bool _firstCheck;
        private bool _result;

        protected override void Awake()
        {
            base.Awake();

            for (int i = 0; i < _selectorImages.Count; i++)
            {
                // SelectorImage is a struct, so the local copy is changed and then written back;
                // changing the copy alone would leave the list untouched.
                SelectorImage selectorImage = _selectorImages[i];
                selectorImage.InitialAlpha = selectorImage.ImageS.color.a;
                _selectorImages[i] = selectorImage;
            }
            
            // A default Navigation has mode None, so assigning it keeps directional input from
            // reaching the buttons until their cached navigation is restored.
            _withoutButtonsNav = new Navigation();

            _yesButtonsNav = _yesButton.navigation;
            _noButtonNav = _noButton.navigation;

            _yesButton.navigation = _withoutButtonsNav;
            _noButton.navigation = _withoutButtonsNav;

            _result = false;
        }

        private void Update()
        {
            if (_menu.activeSelf)
            {
                NavigateMenu();
            }
        }

        private void NavigateMenu()
        {
            // Return counts as No, but not right after opening or while the double-check message
            // is rebuilt, when _interactable is false.
            if (_inputController.ReturnInput == InputStatus.InputButtonStatus.Down && !_justOpened && _interactable)
            {
                SetNo();
            }
        }

        public override void ShowMenu(Menu previousMenu = null)
        {
            base.ShowMenu(previousMenu);

            _previousMenu = previousMenu;

            _firstCheck = false;

            foreach (SelectorImage image in _selectorImages)
            {
                // Selector images start hidden so PopupEffectsFinished can fade them in from zero.
                image.ImageS.SetAlpha(0);
            }

            _firstSelection.Select();
            EventSystem.current.SetSelectedGameObject(_firstSelection.gameObject);

            _uiSelector.SetSelectorInstantly(_firstSelection.transform);

            _result = false;
        }

        public void SetMessageText(UIIdMenuTexts.Keys key)
        {
            _messageText.SetKeyText(key);
            _messageText.TranslateText();
        }

        public void SetMessageText(string text)
        {
            _messageText.SetCustomText(text);
        }

        public void SetYes()
        {
            // First Yes under DoubleCheck: input is blocked, the message is replaced and rebuilt,
            // and focus returns to the first selection.
            if (DoubleCheck && !_firstCheck)
            {
                _firstCheck = true;

                _interactable = false;

                SetMessageText(UIIdMenuTexts.Keys.DOUBLE_CONFIRM_MESSAGE);

                StartCoroutine(UpdateMessageString());

                _firstSelection.Select();
                EventSystem.current.SetSelectedGameObject(_firstSelection.gameObject);
            }
            else
            {
                _result = true;

                HideMenuWithDelay(_previousMenu, false);
            }
        }

        public void SetNo()
        {
            _result = false;

            HideMenuWithDelay(_previousMenu, false);
        }

        private IEnumerator UpdateMessageString()
        {
            _messageText.RemoveString();

            // Polls once per frame until the old text has fully cleared, so the new message is
            // built only after removal finishes.
            while (!_messageText.State.Equals(TextUIElementV2Progressive.Status.NotShown))
            {
                yield return new WaitForEndOfFrame();
            }

            _messageText.BuildString();

            _interactable = true;
        }

        protected override void PopupEffectsFinished()
        {
            base.PopupEffectsFinished();

            _messageText.BuildString();
            _yesText.BuildString();
            _noText.BuildString();

            _fadeSelectorTweenSequence?.Kill();
            // SetUpdate(true) makes the fade run on unscaled time, so it plays even with a time
            // scale of zero.
            _fadeSelectorTweenSequence = DOTween.Sequence().SetUpdate(true);

            for (int i = 0; i < _selectorImages.Count; i++)
            {
                int index = i;

                _fadeSelectorTweenSequence.Insert(0f, _selectorImages[index].ImageS.DOFade(_selectorImages[index].InitialAlpha,
                    _fadeSelectorTime));
            }

            _fadeSelectorTweenSequence.Play();

            // Navigation returns only once every selector image has faded in; a hide that starts
            // first kills this sequence, so the callback does not run.
            _fadeSelectorTweenSequence.OnComplete(() =>
            {
                _yesButton.navigation = _yesButtonsNav;
                _noButton.navigation = _noButtonNav;
            });

            _uiSelector.enabled = true;
        }

        public override void HideMenuWithDelay(Menu nextMenu = null, bool instantly = false)
        {
            base.HideMenuWithDelay(nextMenu, instantly);

            _messageText.RemoveString();
            _yesText.RemoveString();
            _noText.RemoveString();

            _uiSelector.enabled = false;

            // Navigation is withdrawn as the delayed hide starts, so focus cannot move between the
            // buttons during the fade-out.
            _yesButton.navigation = _withoutButtonsNav;
            _noButton.navigation = _withoutButtonsNav;

            _fadeSelectorTweenSequence?.Kill();
            _fadeSelectorTweenSequence = DOTween.Sequence().SetUpdate(true);

            for (int i = 0; i < _selectorImages.Count; i++)
            {
                int index = i;

                _fadeSelectorTweenSequence.Insert(0f, _selectorImages[index].ImageS.DOFade(0f, _fadeSelectorTime));
            }

            _fadeSelectorTweenSequence.Play();
        }

        protected override void HideMenu(Menu nextMenu)
        {
            // Runs before the base hide with the result set by SetYes or SetNo; ShowMenu resets
            // it, so a hide without either reports false.
            ConfirmDel(_result);

            base.HideMenu(nextMenu);
        }
    }
}
