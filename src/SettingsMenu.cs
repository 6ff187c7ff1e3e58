using UnityEngine;
using UnityEngine.UI;
/// <summary>
/// SettingsMenu class.
/// </summary>
namespace SelveRa.EvbeLia
{
	/// <summary>
	/// Settings menu class.
	/// </summary>
	public class SettingsMenu : Menu 
	{
		[SerializeField]
        [Tooltip("The main menu.")]
		private Menu _mainMenu;

		[SerializeField]
        [Tooltip("The controls menu.")]
		private Menu _controlsMenu;

        [SerializeField]
        [Tooltip("The audio menu.")]
        private Menu _audioMenu;

        [SerializeField]
        [Tooltip("The video menu.")]
        private Menu _videoMenu;

        [SerializeField]
        [Tooltip("The language menu.")]
        private Menu _languageMenu;

        [SerializeField]
        [Tooltip("The statistics menu.")]
        private Menu _statisticsMenu;

        [SerializeField]
        [Tooltip("The keyboard menu.")]
        private Menu _keyboardMenu;

        // === CONFIRM ===

        [SerializeField]
        [Tooltip("The confirm dialog menu.")]
        private ConfirmMenu _confirmMenu;		

		[SerializeField]
        [Tooltip("The 'Controls' button.")]
		private Button _controlsButton;

        [SerializeField]
        [Tooltip("The 'Audio' button.")]
        private Button _videoButton;

        [SerializeField]
        [Tooltip("The 'Audio' button.")]
        private Button _audioButton;

        [SerializeField]
        [Tooltip("The 'Language' button.")]
        private Button _languageButton;

        [SerializeField]
        [Tooltip("The 'Reset file data' button.")]
        private Button _resetFileButton;

        [SerializeField]
        [Tooltip("The 'Statistics' button.")]
        private Button _statisticsButton;

        [SerializeField]
        [Tooltip("The 'Statistics' button.")]
        private Button _keyboardButton;

        #region UNITY_CALLBACKS
        private void Update()
		{
            // Input is polled only while this menu's root is visible.
            if (_menu.activeSelf)
            {
                NavigateMenu();
            } 
        }
		#endregion

        #region INPUT_MANAGEMENT
        private void NavigateMenu()
		{
            if (_inputController.ReturnInput == InputStatus.InputButtonStatus.Down &&
                !_justOpened &&
                _interactable)
            {
                // The return sound plays even when BackToMainMenu rejects the call because the
                // menu has just opened or closed.
                UIEvents.UISoundEvent.Trigger(UISoundManager.UISoundTypes.Return);
                BackToMainMenu();
			}

            // If there is a gamepad connected, allow navigating through the buttons
            if (InputDeviceManager.Instance.IsGamepadConnected())
            {
                if (_controlsButton != null && !_controlsButton.interactable)
                {
                    _controlsButton.interactable = true;
                }
            }
            else // No gamepad connected, disable the controls button
            {
                if (_controlsButton != null && _controlsButton.interactable)
                {
                    _controlsButton.interactable = false;
                }
            }
        }
		#endregion
		
		#region MENU_MANAGEMENT
        /// <summary>
        /// Go to controls menu.
        /// </summary>
        public void GoToControlsMenu()
		{
            // If the menu was already opened do nothing
            if (_justOpened || _justClosed)
            {
                return;
            }

			SetLastSelection(_controlsButton);
			HideMenuWithDelay(_controlsMenu);
		}

        /// <summary>
        /// Go to the video menu.
        /// </summary>
        public void GoToVideoMenu()
        {
            // If the menu was already opened do nothing
            if (_justOpened || _justClosed)
            {
                return;
            }

            SetLastSelection(_videoButton);
            HideMenuWithDelay(_videoMenu);
        }

        /// <summary>
        /// Go to the audio menu.
        /// </summary>
        public void GoToAudioMenu()
        {
            // If the menu was already opened do nothing
            if (_justOpened || _justClosed)
            {
                return;
            }

            SetLastSelection(_audioButton);
            HideMenuWithDelay(_audioMenu);
        }

        /// <summary>
        /// Go to the language menu.
        /// </summary>
        public void GoToLanguageMenu()
        {
            // If the menu was already opened do nothing
            if (_justOpened || _justClosed)
            {
                return;
            }

            SetLastSelection(_languageButton);
            HideMenuWithDelay(_languageMenu);
        }

        /// <summary>
        /// Go to the statistics menu.
        /// </summary>
        public void GoToStatisticsMenu()
        {
            // If the menu was already opened do nothing
            if (_justOpened || _justClosed)
            {
                return;
            }

            SetLastSelection(_statisticsButton);
            HideMenuWithDelay(_statisticsMenu);
        }

        /// <summary>
        /// Go to the keyboard menu.
        /// </summary>
        public void GoToKeyboardMenu()
        {
            // If the menu was already opened do nothing
            if (_justOpened || _justClosed)
            {
                return;
            }

            SetLastSelection(_keyboardButton);
            HideMenuWithDelay(_keyboardMenu);
        }

        /// <summary>
        /// Ask for confirmation to delete the save data.
        /// </summary>
        public void DeleteSaveDataFileData()
        {
            // If the menu was already opened do nothing
            if (_justOpened || _justClosed)
            {
                return;
            }

            SetLastSelection(_resetFileButton);
            // Kept non-interactive while the confirm dialog is open, so the return input cannot
            // leave this menu underneath it.
            _interactable = false;
            _confirmMenu.ConfirmDel = ConfirmDeleteData;
            // Asks for a second confirmation before deleting.
            _confirmMenu.DoubleCheck = true;
            _confirmMenu.SetMessageText(UIIdMenuTexts.Keys.CONFIRM_DELETE_SAVE_DATA_MESSAGE);
            _confirmMenu.ShowMenu(this);
        }

        /// <summary>
        /// The delegate function for the confirm delete data.
        /// </summary>
        /// <param name="result">If true, the user selected to delete the data.</param>
        private void ConfirmDeleteData(bool result)
        {
            if (result)
            {
                GameManager.Instance.DeleteGameSaveData();
                Debug.Log("All game save data deleted");
            }

            _interactable = true;
            // Treated as just opened again, so the button press that closed the dialog is not read
            // as a return input on this menu.
            _justOpened = true;
            StartCoroutine(JustOpenedCoroutine());
        }

        /// <summary>
        /// Go to the main menu.
        /// </summary>
        public void BackToMainMenu()
        {
            // If the menu was already opened do nothing
            if (_justOpened || _justClosed)
            {
                return;
            }

            HideMenuWithDelay(_mainMenu);
        }
        #endregion
    }
}
