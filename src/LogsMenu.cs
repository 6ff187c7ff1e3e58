using DG.DeExtensions;
using DG.Tweening;
using MoreMountains.Tools;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SelveRa.EvbeLia
{
    /// <summary>
    /// Main script in the log menu.
    /// </summary>
    public class LogsMenu : Menu, MMEventListener<UIEvents.UpdateUISelector>
    {
        /// <summary>
        /// The main menu.
        /// </summary>
        [SerializeField, Tooltip("The log menu.")]
        private Menu _mainMenu;
        /// <summary>
        /// The small menu to read the log.
        /// </summary>
        [SerializeField]
        private LogMenu _logMenu;
        /// <summary>
        /// The 'Left Selector Button'.
        /// </summary>
        [SerializeField]
        private Image _leftSelectorButton;
        /// <summary>
        /// The text of the 'Left Selector Button'.
        /// </summary>
        [SerializeField]
        private TextMeshProUGUI _leftSelectorButtonText;
        /// <summary>
        /// The icon for the 'Left Selector Button'.
        /// </summary>
        [SerializeField]
        private ActionButtonImage _leftSelectorButtonA2I;
        /// <summary>
        /// The 'Right Selector Button'.
        /// </summary>
        [SerializeField]
        private Image _rightSelectorButton;
        /// <summary>
        /// The text of the 'Right Selector Button'.
        /// </summary>
        [SerializeField]
        private TextMeshProUGUI _rightSelectorButtonText;
        /// <summary>
        /// The icon for the 'Right Selector Button'.
        /// </summary>
        [SerializeField]
        private ActionButtonImage _rightSelectorButtonA2I;
        /// <summary>
        /// The return button icon.
        /// </summary>
        [SerializeField]
        private ActionButtonImage _returnButtonA2I;
        /// <summary>
        /// The text that show after seleting a not unlocked level.
        /// </summary>
        [SerializeField]
        private TextMeshProUGUI _blockedLevelText;
        /// <summary>
        /// List of the UI Images that behave like selectors.
        /// </summary>
        [SerializeField]
        private List<Image> _selectionImages;
        /// <summary>
        /// List of all selector buttons.
        /// </summary>
        [SerializeField]
        private List<UIButtonMenu> _selectorButtons = new List<UIButtonMenu>();
        /// <summary>
        /// List of all log buttons.
        /// </summary>
        [SerializeField]
        private List<UILogButton> _logButtons = new List<UILogButton>();

        /// <summary>
        /// Last selected selector button index.
        /// </summary>
        private int _lastSelectedBarButton = -1;
        /// <summary>
        /// Previously selected button index.
        /// </summary>
        private int _previousSelectedButton;
        /// <summary>
        /// Currently selected button index.
        /// </summary>
        private int _currentSelectedButton;

        /// <summary>
        /// The last selected log button.
        /// </summary>
        private Button _lastSelectedLogButton;

        /// <summary>
        /// List of the maximum alpha value of each Selection Images.
        /// </summary>
        private List<float> _selectionImagesMaxAlpha;

        /// <summary>
        /// True when the 'Left Selector Button' icon is shown.
        /// </summary>
        private bool _leftButtonIconShown = false;
        /// <summary>
        /// True when the 'Right Selector Button' icon is shown.
        /// </summary>
        private bool _rightButtonIconShown = false;
        /// <summary>
        /// True when the script must update the buttons icons.
        /// </summary>
        private bool _continueUpdateIcons = false;


        // ---

        /// <summary>
        /// Virtual method of MonoBehaviour.
        /// </summary>
        protected override void Start()
        {
            // The base Start runs first, so anything it sets up on the menu is ready before the
            // selection images are read.
            base.Start();

            // Each selection image's design-time alpha is stored here so ShowMenu can restore it
            // after the fades to zero that happen when leaving this menu.
            _selectionImagesMaxAlpha = new List<float>();

            for (int a = 0; a < _selectionImages.Count; a++)
            {
                // The stored list follows the order of _selectionImages, and ShowMenu relies on
                // that matching index.
                _selectionImagesMaxAlpha.Add(_selectionImages[a].color.a);
            }
        }
        /// <summary>
        /// Virtual method of MonoBehaviour.
        /// </summary>
        private void Update()
        {
            // Input and icon updates run only while the menu object is visible, so page keys
            // pressed in other menus don't move this selection.
            if (_menu.activeSelf)
            {
                // NavigateMenu runs first, so that UpdateSubMenu sees an index change on the same
                // frame.
                NavigateMenu();
                UpdateSubMenu();
                // Runs every frame while visible, so switching between keyboard and gamepad
                // updates the icons right away.
                UpdateButtonIcons();
            }
        }

        // ---

        /// <summary>
        /// Virtual method of Menu Class
        /// </summary>
        /// <param name="previousMenu"></param>
        public override void ShowMenu(Menu previousMenu = null)
        {
            base.ShowMenu(previousMenu);

            // Allows UpdateButtonIcons to run again; the hide coroutine clears this flag.
            _continueUpdateIcons = true;

            // Locate the first button to locate
            if (_lastSelectedBarButton == -1)
            {
                // A value of -1 means the menu was reached from the main menu, or that
                // BackToMainMenu reset it, so paging starts at the first level.
                _currentSelectedButton = 0;
            }
            else
            {
                // Coming back from a log reopens the level page that was open when the log was
                // chosen.
                _currentSelectedButton = _lastSelectedBarButton;
            }

            // If the log menu has been shown, select the same button; otherwise select the first selector button
            _selectorButtons[_currentSelectedButton].ForceSelect();

            // Check if the current level is unlocked, if yes then shows the list of logs button, other wise shows the text that the level is locked
            if (GameManager.Instance.IsLevelUnlocked(_currentSelectedButton + 2))
            {
                // The selector index is offset by 2 when asking about unlocks, so index 0 is
                // checked as level 2.
                foreach (UILogButton logButton in _logButtons)
                {
                    logButton.gameObject.SetActive(true);
                    // The level index in the demo is different, so check if the game is in demo and adjust the level idx.
                    if (!GameManager.Instance.IsDemo)
                    {
                        logButton.SetLog(_currentSelectedButton);
                    }
                    else
                    {
                        // For demo builds the log set is shifted by one more, so index 0 reads log
                        // set 1 instead of 0.
                        logButton.SetLog(_currentSelectedButton + 1); //(remember + 2 - 1) = + 1
                    }

                    // The log button chosen before the log page opened gets focus back. It stays
                    // null after returning to the main menu, so no log button is forced then.
                    if (logButton.GetButton() == _lastSelectedLogButton)
                    {
                        logButton.ForceSelect();
                    }
                }

                // The log buttons and the locked text are exclusive: exactly one of them is
                // visible.
                _blockedLevelText.gameObject.SetActive(false);
            }
            else
            {
                foreach (UILogButton logButton in _logButtons)
                {
                    logButton.gameObject.SetActive(false);
                }

                _blockedLevelText.gameObject.SetActive(true);
            }

            // Check which controller is active, if it is not the keyboard then show the right selection button icon
            if (InputDeviceManager.Instance.CurrentInputDevice != InputStatus.InputDevice.Keyboard)
            {
                // Hide the left button icon
                HideLeftButtonIcon(true);
                // Show the right button icon
                ShowRightButtonIcon(false);
            }
            else
            {
                // On keyboard, both paging icons are hidden instantly, because keyboard paging
                // shows no icons.
                HideLeftButtonIcon(true);
                HideRightButtonIcon(true);
            }

            // Puts back the alphas saved in Start, since GoToLogPageMenu and BackToMainMenu fade
            // these images to zero.
            for (int a = 0; a < _selectionImages.Count; a++)
            {
                _selectionImages[a].SetAlpha(_selectionImagesMaxAlpha[a]);
            }
        }
        /// <summary>
        /// Virtual method of Menu Class.
        /// </summary>
        /// <param name="nextMenu"></param>
        /// <returns></returns>
        protected override IEnumerator HideMenuWithDelayCoroutine(Menu nextMenu)
        {
            // Turned off before the icons fade out, so UpdateButtonIcons can't fade them back in
            // during the hide delay.
            _continueUpdateIcons = false;

            HideLeftButtonIcon(false);
            HideRightButtonIcon(false);

            // The base coroutine is returned and not run here, so the caller drives it the same
            // way as the base behaviour.
            return base.HideMenuWithDelayCoroutine(nextMenu);
        }

        // ---

        /// <summary>
        /// Move the cursor selection though the list of levels.
        /// </summary>
        private void NavigateMenu()
        {
            // Next page takes priority: if both page inputs are pressed on one frame, only next is
            // applied.
            if (_inputController.NextPage == InputStatus.InputButtonStatus.Down)
            {
                // The index is clamped to the selector list and does not wrap around at either
                // end.
                if (_currentSelectedButton < (_selectorButtons.Count - 1))
                {
                    _currentSelectedButton += 1;
                    _selectorButtons[_currentSelectedButton].ForceSelect();
                }
            }
            else if (_inputController.PreviousPage == InputStatus.InputButtonStatus.Down)
            {
                if (_currentSelectedButton > 0)
                {
                    _currentSelectedButton -= 1;
                    _selectorButtons[_currentSelectedButton].ForceSelect();
                }
            }

            // Return is checked on its own, so it still works on a frame with a page press.
            if (_inputController.ReturnInput == InputStatus.InputButtonStatus.Down)
            {
                UIEvents.UISoundEvent.Trigger(UISoundManager.UISoundTypes.Return);
                BackToMainMenu();
            }
        }
        /// <summary>
        /// Update the sub-menu that list the name of logs.
        /// </summary>
        private void UpdateSubMenu()
        {
            // The log list is rebuilt only when the index changes. Every path that moves the index
            // (paging, pointer events) therefore ends up here on the next frame.
            if (_currentSelectedButton != _previousSelectedButton)
            {
                // This field starts at 0, the same as the current index, so opening on index 0
                // does no rebuild here; ShowMenu fills the list itself.
                _previousSelectedButton = _currentSelectedButton;

                // check first if the level is locked or not
                if (GameManager.Instance.IsLevelUnlocked(_currentSelectedButton + 2))
                {
                    foreach (UILogButton logButton in _logButtons)
                    {
                        logButton.gameObject.SetActive(true);
                        // The level index in the demo is different, so check if the game is in demo and adjust the level idx.
                        if (!GameManager.Instance.IsDemo)
                        {
                            logButton.SetLog(_currentSelectedButton);
                        }
                        else
                        {
                            logButton.SetLog(_currentSelectedButton + 1); //(remember + 2 - 1) = + 1
                        }
                    }

                    _blockedLevelText.gameObject.SetActive(false);
                }
                else
                {
                    foreach (UILogButton logButton in _logButtons)
                    {
                        logButton.gameObject.SetActive(false);
                    }

                    _blockedLevelText.gameObject.SetActive(true);
                }

                // Moving to the first or last page hides the icon for the side that can no longer
                // page. Middle pages show both icons if either one is faded.
                if (InputDeviceManager.Instance.CurrentInputDevice != InputStatus.InputDevice.Keyboard)
                {
                    if (_currentSelectedButton == 0)
                    {
                        if (_leftButtonIconShown)
                            HideLeftButtonIcon(false);
                    }
                    else if (_currentSelectedButton == (_selectorButtons.Count - 1))
                    {
                        if (_rightButtonIconShown)
                            HideRightButtonIcon(false);
                    }
                    else
                    {
                        if ((_leftSelectorButton.color.a < 1.0f) || (_rightSelectorButton.color.a < 1.0f))
                        {
                            if (!_rightButtonIconShown) ShowRightButtonIcon(false);
                            if (!_leftButtonIconShown) ShowLeftButtonIcon(false);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Update the icons for the input device used.
        /// </summary>
        private void UpdateButtonIcons()
        {
            // Stays off while the menu is hiding, so the icon fades from
            // HideMenuWithDelayCoroutine are not undone.
            if (!_continueUpdateIcons) return;

            if (InputDeviceManager.Instance.CurrentInputDevice == InputStatus.InputDevice.Keyboard)
            {
                if (_rightButtonIconShown) HideRightButtonIcon(false);
                if (_leftButtonIconShown) HideLeftButtonIcon(false);

                // The return icon shows the PAUSE action on keyboard and the RETURN action on
                // gamepad. It is assigned only when it differs.
                if (_returnButtonA2I.UIAction != InputStatus.UIInputAction.PAUSE)
                    _returnButtonA2I.UIAction = InputStatus.UIInputAction.PAUSE;
            }
            else
            {
                // The sprites are refreshed every frame, so a gamepad switch shows the right
                // glyphs.
                _leftSelectorButtonA2I.SetImage();
                _rightSelectorButtonA2I.SetImage();

                // Icons show only when paging that way is possible: right below the last index,
                // left above zero.
                if (!_rightButtonIconShown && _currentSelectedButton < (_selectorButtons.Count - 1))
                {
                    ShowRightButtonIcon(false);
                }
                else if (_rightButtonIconShown && _currentSelectedButton >= (_selectorButtons.Count - 1))
                {
                    HideRightButtonIcon(false);
                }

                if (!_leftButtonIconShown && _currentSelectedButton > 0)
                {
                    ShowLeftButtonIcon(false);
                }
                else if (_leftButtonIconShown && _currentSelectedButton <= 0)
                {
                    HideLeftButtonIcon(false);
                }

                if (_returnButtonA2I.UIAction != InputStatus.UIInputAction.RETURN)
                    _returnButtonA2I.UIAction = InputStatus.UIInputAction.RETURN;
            }

            _returnButtonA2I.SetImage();
        }
        /// <summary>
        /// Go to the log menu.
        /// </summary>
        public void GoToLogPageMenu(XmlNode logNode, Button buttonSelected)
        {
            // The selector highlights fade out over the same delay as the menu hide, so both
            // finish together.
            foreach (Image image in _selectionImages)
            {
                image.DOFade(0.0f, _delayHiding).SetUpdate(true);
            }

            // The log is given to the log menu before the hide starts, so it is ready when the log
            // menu appears.
            _logMenu.SetLog(logNode, true);

            _lastSelectedLogButton = buttonSelected;
            // The current page is saved so ShowMenu can reopen it when the player comes back from
            // the log.
            _lastSelectedBarButton = _currentSelectedButton;
            HideMenuWithDelay(_logMenu);
        }
        /// <summary>
        /// Back to Main menu.
        /// </summary>
        public void BackToMainMenu()
        {
            // Ignored during the open and close windows, so a repeated press can't start two
            // hides.
            if (_justOpened || _justClosed) return;

            foreach (Image image in _selectionImages)
            {
                image.DOFade(0.0f, _delayHiding).SetUpdate(true);
            }

            // Clearing the saved page and log button makes the next visit start at the first
            // level, with no log button focused.
            _lastSelectedBarButton = -1;
            _lastSelectedLogButton = null;
            HideMenuWithDelay(_mainMenu);
        }

        // ---

        /// <summary>
        /// Virtual method of MonoBehaviour.
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();
            this.MMEventStartListening<UIEvents.UpdateUISelector>();
        }
        /// <summary>
        /// Virtual method of MonoBehaviour.
        /// </summary>
        private void OnDisable()
        {
            this.MMEventStopListening<UIEvents.UpdateUISelector>();
        }

        // ---
        /// <summary>
        /// Listen the event that change level information when the player press the '>' and '<' icon.
        /// </summary>
        public void OnMMEvent(UIEvents.UpdateUISelector eventType)
        {
            // Only events from UIButtonMenu objects are handled; others are ignored.
            if (eventType.Transform.TryGetComponent<UIButtonMenu>(out UIButtonMenu button))
            {
                int index = 0;
                foreach (UIButtonMenu bt in _selectorButtons)
                {
                    // Buttons are matched by world position rather than by reference. Two selector
                    // buttons placed at the same position would both match, and the last one wins.
                    if (button.transform.position.Equals(bt.transform.position) && _currentSelectedButton != index)
                    {
                        _currentSelectedButton = index;
                        _selectorButtons[_currentSelectedButton].ForceSelect();
                    }
                    index++;
                }
            }
        }

        // ---
        /// <summary>
        /// Show the right selector button icon.
        /// </summary>
        private void ShowRightButtonIcon(bool instantly)
        {
            // Fades still running on these graphics are killed first, so an earlier fade can't
            // overwrite this target.
            _rightSelectorButton.DOKill();
            _rightSelectorButtonText.DOKill();

            if (instantly)
            {
                _rightSelectorButton.SetAlpha(1.0f);
                _rightSelectorButtonText.SetAlpha(1.0f);
            }
            else
            {
                // SetUpdate(true) runs the fade on unscaled time, so it still plays while
                // timeScale is 0.
                _rightSelectorButton.DOFade(1.0f, 0.2f).SetUpdate(true);
                _rightSelectorButtonText.DOFade(1.0f, 0.2f).SetUpdate(true);
            }

            // The flag is set at once, before the fade ends. Callers use it to avoid starting the
            // same fade again.
            _rightButtonIconShown = true;
        }
        /// <summary>
        /// Hide the right selector button icon.
        /// </summary>
        private void HideRightButtonIcon(bool instantly)
        {
            _rightSelectorButton.DOKill();
            _rightSelectorButtonText.DOKill();

            if (instantly)
            {
                _rightSelectorButton.SetAlpha(0.0f);
                _rightSelectorButtonText.SetAlpha(0.0f);
            }
            else
            {
                _rightSelectorButton.DOFade(0.0f, 0.2f).SetUpdate(true);
                _rightSelectorButtonText.DOFade(0.0f, 0.2f).SetUpdate(true);
            }

            _rightButtonIconShown = false;
        }
        /// <summary>
        /// Show the left selector button icon.
        /// </summary>
        private void ShowLeftButtonIcon(bool instantly)
        {
            _leftSelectorButton.DOKill();
            _leftSelectorButtonText.DOKill();

            if (instantly)
            {
                _leftSelectorButton.SetAlpha(1.0f);
                _leftSelectorButtonText.SetAlpha(1.0f);
            }
            else
            {
                _leftSelectorButton.DOFade(1.0f, 0.2f).SetUpdate(true);
                _leftSelectorButtonText.DOFade(1.0f, 0.2f).SetUpdate(true);
            }

            _leftButtonIconShown = true;
        }
        /// <summary>
        /// Hide the left selector button icon.
        /// </summary>
        private void HideLeftButtonIcon(bool instantly)
        {
            _leftSelectorButton.DOKill();
            _leftSelectorButtonText.DOKill();

            if (instantly)
            {
                _leftSelectorButton.SetAlpha(0.0f);
                _leftSelectorButtonText.SetAlpha(0.0f);
            }
            else
            {
                _leftSelectorButton.DOFade(0.0f, 0.2f).SetUpdate(true);
                _leftSelectorButtonText.DOFade(0.0f, 0.2f).SetUpdate(true);
            }

            _leftButtonIconShown = false;
        }

        // ---
    }
}
