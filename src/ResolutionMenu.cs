/*
 * Popup menu for choosing a screen resolution, built on the base menu's show and hide flow.
 * Opening sets the selector images to zero alpha and rechecks each resolution button. When the
 * popup effects finish, the texts are built and the selectors fade back to the alpha recorded at
 * Start; hiding removes the texts and fades the selectors out. Resolution changes go through
 * Screen.SetResolution, announce a grain setting update and then close the menu.
 */
using System.Collections.Generic;
using DG.DeExtensions;
using DG.Tweening;
using UnityEngine;

namespace SelveRa.EvbeLia
{
    public class ResolutionMenu : MenuPopup
    {
        [SerializeField]
        private List<UIButtonMenuResolution> _resolutionButtons = new List<UIButtonMenuResolution>();
        [SerializeField]
        private List<TextUIElementV2Progressive> _texts = new List<TextUIElementV2Progressive>();
        [SerializeField]
        private UISelector _uiSelector;
        [SerializeField]
        private List<UnityEngine.UI.Image> _selectorImages = new List<UnityEngine.UI.Image>();
        [SerializeField]
        private float _fadeSelectorTime = 0.2f;

        private Sequence _fadeSelectorTweenSequence;
        /// <summary>
        /// Alpha each selector image had at Start, index-aligned with _selectorImages and used as
        /// the fade-in target.
        /// </summary>
        private List<float> _selectorImagesMaxAlpha;

        #region MonoBehaviour
        protected override void Start()
        {
            base.Start();
            _selectorImagesMaxAlpha = new List<float>();

            for (int i = 0; i < _selectorImages.Count; i++)
            {
                // Read once, so fading to zero later does not overwrite the target.
                _selectorImagesMaxAlpha.Add(_selectorImages[i].color.a);
            }
        }
        #endregion

        public override void ShowMenu(Menu previousMenu = null)
        {
            base.ShowMenu(previousMenu);

            foreach (UnityEngine.UI.Image selector in _selectorImages)
            {
                // Selectors stay invisible until PopupEffectsFinished fades them in.
                selector.SetAlpha(0.0f);
            }

            foreach (UIButtonMenuResolution button in _resolutionButtons)
            {
                button.CheckResolutionStatus();
            }
        }

        private void Update()
        {
            // Return input is polled only while the menu object is active.
            if (_menu.activeSelf)
            {
                NavigateMenu();
            }
        }

        private void NavigateMenu()
        {
            if (_inputController.ReturnInput == InputStatus.InputButtonStatus.Down &&
                !_justOpened &&
                _interactable)
            {
                BackToVideoMenu();
            }
        }

        // === Menu methods ===

        public void BackToVideoMenu()
        {
            HideMenuWithDelay();
        }

        public void ResetResolution()
        {
            // Keeps the last entry in Screen.resolutions whose aspect ratio is strictly between
            // 1.6 and 1.9 and that fits the display's native size. For example, 1920x1080 (1.78)
            // qualifies, while 1920x1200 (exactly 1.6) and 1280x1024 (1.25) do not. With no match,
            // the current resolution stays.
            Resolution optimalResolution = Screen.currentResolution;

            foreach (Resolution r in Screen.resolutions)
            {
                float ratio = (float)r.width / (float)r.height;

                if (ratio > 1.6f && ratio < 1.9f && r.width <= Display.main.systemWidth && r.height <= Display.main.systemHeight)
                {
                    optimalResolution = r;
                }
            }
            
            // Fullscreen mode and refresh rate are carried over unchanged.
            Screen.SetResolution(
                optimalResolution.width,
                optimalResolution.height,
                Screen.fullScreen,
                Screen.currentResolution.refreshRate);

            // Set grain resolution compensation
            UIEvents.ChangeGrainSetting.Trigger(GameManager.Instance.GetGrainSettings());

            foreach (UIButtonMenuResolution button in _resolutionButtons)
            {
                button.CheckResolutionStatus();
            }
            
            BackToVideoMenu();
        }

        public void SetResolution(UIButtonMenuResolution button)
        {
            // Resolution components are cast to int, so any fractional part is truncated.
            Screen.SetResolution(
                (int) button.Resolution.x,
                (int) button.Resolution.y,
                Screen.fullScreen,
                Screen.currentResolution.refreshRate);

            // Set grain resolution compensation
            UIEvents.ChangeGrainSetting.Trigger(GameManager.Instance.GetGrainSettings());

            // Only the pressed button is rechecked here; ShowMenu rechecks all of them on the next
            // opening.
            button.CheckResolutionStatus();
            
            BackToVideoMenu();
        }

        protected override void PopupEffectsFinished()
        {
            base.PopupEffectsFinished();

            foreach (TextUIElementV2Progressive text in _texts)
            {
                text.BuildString();
            }

            if (_fadeSelectorTweenSequence != null)
            {
                // Kill(false) stops a running fade without jumping to its end, so the new fade
                // starts from the current alpha.
                _fadeSelectorTweenSequence.Kill(false);
            }

            _fadeSelectorTweenSequence = DOTween.Sequence();

            for (int i = 0; i < _selectorImages.Count; i++)
            {
                int num = i;
                // All fades are inserted at time 0 so they run in parallel. Independent update
                // keeps them running when Time.timeScale is 0.
                _fadeSelectorTweenSequence.Insert(0f, _selectorImages[num].DOFade(_selectorImagesMaxAlpha[num], _fadeSelectorTime).SetUpdate(isIndependentUpdate: true));
            }

            _fadeSelectorTweenSequence.Play().SetUpdate(isIndependentUpdate: true);
            // The selector is enabled only once the fade-in is set up, and HideMenuWithDelay
            // disables it again.
            _uiSelector.enabled = true;
        }

        public override void HideMenuWithDelay(Menu nextMenu = null, bool instantly = false)
        {
            base.HideMenuWithDelay(nextMenu, instantly);

            foreach (TextUIElementV2Progressive text in _texts)
            {
                text.RemoveString();
            }

            _uiSelector.enabled = false;

            if (_fadeSelectorTweenSequence != null)
            {
                _fadeSelectorTweenSequence.Kill(false);
            }

            // Here independent update is set on the sequence itself, which drives the fades
            // inserted into it.
            _fadeSelectorTweenSequence = DOTween.Sequence().SetUpdate(isIndependentUpdate: true);
            
            foreach (UnityEngine.UI.Image selector in _selectorImages)
            {
                _fadeSelectorTweenSequence.Insert(0f, selector.DOFade(0.0f, _fadeSelectorTime));
            }
            
            _fadeSelectorTweenSequence.Play();

        }
    }
}
