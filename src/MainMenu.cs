using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace SelveRa.EvbeLia
{
    /// <summary>
    /// Main script in Main menu script.
    /// </summary>
    public class MainMenu : Menu
    {
        /// <summary>
        /// The menu of the level selection.
        /// </summary>
        [Space()]
        [SerializeField, Tooltip("The menu of the level selection.")]
        private Menu _levelsMenu;
        /// <summary>
        /// The menu of the logs selection.
        /// </summary>
        [SerializeField, Tooltip("The menu of the logs selection.")]
        private Menu _logsMenu;
        /// <summary>
        /// The settings menu.
        /// </summary>
        [SerializeField, Tooltip("The settings menu.")]
        private Menu _settingsMenu;
        /// <summary>
        /// The confirm dialog menu.
        /// </summary>
        [SerializeField, Tooltip("The confirm dialog menu.")]
        private ConfirmMenu _confirmMenu;
        /// <summary>
        /// The video settings menu for first boot.
        /// </summary>
        [SerializeField, Tooltip("The video settings menu for first boot.")]
        private Menu _videoMenu;
        /// <summary>
        /// The credits menu.
        /// </summary>
        [SerializeField, Tooltip("The credits menu.")]
        private Menu _creditsMenu;
        /// <summary>
        /// The delay command before of entering to the menu.
        /// </summary>
        [SerializeField, Min(0.0f)]
        private float _delayWhenEnteringMenu = 3.0f;

        /// <summary>
        /// The first fade in time for enter the menu, it will bypass the delayed hiding.
        /// </summary>
        [SerializeField, Min(0.0f)]
        private float _firstFadeInTime = 1.0f;

        /// <summary>
        /// The main menù can have the first selection that is disable.
        /// </summary>
        [Space()]
        [SerializeField, Tooltip("The main menù can have the first selection that is disable.")]
        private Selectable _secondSelection;
        /// <summary>
        /// The 'Continue' button.
        /// </summary>
        [SerializeField, Tooltip("The 'Continue' button.")]
        private Selectable _continueButton;
        /// <summary>
        /// The 'New Game' button.
        /// </summary>
        [SerializeField, Tooltip("The 'New Game' button.")]
        private Selectable _newCampaignButton;
        /// <summary>
        /// The 'Play a Level' button.
        /// </summary>
        [SerializeField, Tooltip("The 'Play a Level' button.")]
        private Selectable _playALevelButton;
        /// <summary>
        /// The 'Logs' button.
        /// </summary>
        [SerializeField, Tooltip("The 'Logs' button.")]
        private Selectable _logsButton;
        /// <summary>
        /// The 'Settings' button.
        /// </summary>
        [SerializeField, Tooltip("The 'Settings' button.")]
        private Selectable _settingsButton;
        /// <summary>
        /// The 'Credits' button.
        /// </summary>
        [SerializeField, Tooltip("The 'Credits' button.")]
        private Selectable _creditsButton;

        /// <summary>
        /// The planetary at the end of the page.
        /// </summary>
        [Space()]
        [SerializeField]
        private Planetary _planetary;

        /// <summary>
        /// Since this menu can be reached after selecting a level or log in the corresponding menu, the previous last selection can be kept if this variable is setted.
        /// </summary>
        private Selectable _keepLastSelection;

        // ---

        /// <summary>
        /// Virtual method of MonoBehaviour.
        /// </summary>
        protected override void Start()
        {
            base.Start();
            StartCoroutine(CheckFirstBoot());
        }

        // ---

        /// <summary>
        /// Virtual method of Menu Class.
        /// </summary>
        public override void ShowMenu(Menu previousMenu = null)
        {
            // Check if there is previous menu, if it's null then this is the game first boot
            // In this case the planetary and the menu itself must appear with the first fade in time
            if (previousMenu == null)
            {
                float originalDelayHiding = _delayHiding;
                // _delayHiding is swapped for this one call only, so the first appearance uses
                // _firstFadeInTime. It is restored right after, so later hides keep their normal
                // delay.
                _delayHiding = _firstFadeInTime;
                base.ShowMenu(previousMenu);
                _delayHiding = originalDelayHiding;

                _planetary.SetActive(_firstFadeInTime);
                UIManager.Instance.ShowFrameMenuLines(_firstFadeInTime, true);
                UIManager.Instance.ShowMenuGrid(_firstFadeInTime);
            }
            else
            {
                base.ShowMenu(previousMenu);
                // After the first boot, the planetary, frame lines and grid appear with zero fade
                // time.
                _planetary.SetActive(0.0f);
                UIManager.Instance.ShowFrameMenuLines(0.0f, true);
                UIManager.Instance.ShowMenuGrid(0.0f);
            }

            // Runs after base.ShowMenu. If a kept selection exists, it is selected here, and then
            // the first or second selection below replaces it.
            EnableDisableButtons();

            // When the first selection can't be used (for example Continue with no valid save),
            // focus goes to _secondSelection instead.
            if (!_firstSelection.interactable)
            {
                _secondSelection.Select();
                // The EventSystem selection is set as well as Select(), so gamepad navigation
                // starts from this button.
                UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(_secondSelection.gameObject);
            }
            else
            {
                _firstSelection.Select();
                UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(_firstSelection.gameObject);
            }
        }
        /// <summary>
        /// Hide the menu adding a small delay turning black the graphic element.
        /// </summary>
        /// <param name="nextMenu">If setted, the next menu must be shown.</param>
        /// <param name="instantly">True: hide menu adding delay otherwise the elements will disappear without effects.</param>
        public override void HideMenuWithDelay(Menu nextMenu = null, bool instantly = false)
        {
            base.HideMenuWithDelay(nextMenu, instantly);
            // The planetary is turned off on every hide, including the hide after Continue or New
            // Campaign.
            _planetary.SetNotActive();
        }

        // ---

        /// <summary>
        /// Wait the entering delay, then show the menu.
        /// </summary>
        public IEnumerator CheckFirstBoot()
        {
            // Wait for the end of the first frame
            yield return new WaitForEndOfFrame();
            // Wait the delay before entering the menu
            yield return new WaitForSeconds(_delayWhenEnteringMenu);

            // It is called with no previous menu, which takes the first-boot fade path.
            ShowMenu();

            yield return null;
        }

        // ---

        /// <summary>
        /// Launch the command to play the game from the last saved event.
        /// </summary>
        public void ContinueAdventure()
        {
            if (_justOpened || _justClosed) return;

            GameManager.Instance.Continue();
            UIEvents.UISoundEvent.Trigger(UISoundManager.UISoundTypes.StartGame);
            HideMenuWithDelay();
        }
        /// <summary>
        /// This button open a confirm menu message and delete the current data campaign, then go to the game if the result is positive.
        /// </summary>
        public void NewAventure()
        {
            if (_justOpened || _justClosed) return;

            // The new campaign starts without asking when there is nothing to lose: no campaign
            // file, a demo build, or an invalid campaign with no level file. Otherwise the player
            // must confirm.
            if ((!GameManager.Instance.HasCampaignFile()) || GameManager.Instance.IsDemo || (GameManager.Instance.HasCampaignFile() && !GameManager.Instance.IsCampaignValid() && !GameManager.Instance.HasLevelFile()))
            {
                GameManager.Instance.NewCampaign();
                UIEvents.UISoundEvent.Trigger(UISoundManager.UISoundTypes.StartGame);
                UIEvents.ResetSpeedrunTimer.Trigger();
                HideMenuWithDelay();
            }
            else
            {
                SetLastSelection(_newCampaignButton);
                // Input to this menu is blocked while the confirm dialog is open.
                _interactable = false;
                _confirmMenu.ConfirmDel = ConfirmNewAdventure;
                // A single confirmation is requested.
                _confirmMenu.DoubleCheck = false;
                _confirmMenu.SetMessageText(UIIdMenuTexts.Keys.NEW_CAMPAIGN_MESSAGE);
                _confirmMenu.ShowMenu();
            }
        }
        /// <summary>
        /// Trigger the confirm button function.
        /// </summary>
        /// <param name="result">The result of the choice.</param>
        private void ConfirmNewAdventure(bool result)
        {
            if (result)
            {
                GameManager.Instance.NewCampaign();
                UIEvents.UISoundEvent.Trigger(UISoundManager.UISoundTypes.StartGame);
                UIEvents.ResetSpeedrunTimer.Trigger();
                HideMenuWithDelay();
            }
            else
            {
                // If the player cancels, focus goes back to the New Game button saved by
                // SetLastSelection.
                _lastSelection.Select();
                UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(_lastSelection.gameObject);
            }
        }
        /// <summary>
        /// Go to 'Play A Level' menu.
        /// </summary>
        public void PlayALevel()
        {
            if (_justOpened || _justClosed) return;

            SetLastSelection(_playALevelButton);
            HideMenuWithDelay(_levelsMenu);
        }
        /// <summary>
        /// Go to 'Logs' menu.
        /// </summary>
        public void ReadALog()
        {
            if (_justOpened || _justClosed) return;

            SetLastSelection(_logsButton);
            HideMenuWithDelay(_logsMenu);
        }
        /// <summary>
        /// Go to 'Settings' menu.
        /// </summary>
        public void GoToSettings()
        {
            if (_justOpened || _justClosed) return;

            SetLastSelection(_settingsButton);
            HideMenuWithDelay(_settingsMenu);
        }
        /// <summary>
        /// Go to 'Credits' menu.
        /// </summary>
        public void GoToCredits()
        {
            if (_justOpened || _justClosed) return;

            SetLastSelection(_creditsButton);
            HideMenuWithDelay(_creditsMenu);
        }
        /// <summary>
        /// Close the game.
        /// </summary>
        public void Exit()
        {
            if (_justOpened || _justClosed) return;

            Application.Quit();
        }

        // ---

        /// <summary>
        /// Determine during the opening of the main menu which buttons must be active.
        /// </summary>
        private void EnableDisableButtons()
        {
            // Continue
            if (GameManager.Instance.IsCampaignValid() || GameManager.Instance.HasLevelFile())
            {
                _continueButton.interactable = true;
            }
            else
            {
                _continueButton.interactable = false;
            }

            // Play a Level
            if ((Debug.isDebugBuild || GameManager.Instance.IsDebug))
            {
                // Debug and development builds always unlock 'Play a Level', except in the demo,
                // where it keeps its state.
                if (!_playALevelButton.interactable && !GameManager.Instance.IsDemo)
                {
                    _playALevelButton.interactable = true;
                }
            }
            else
            {
                // In release builds the button is usable only once the campaign is completed. Demo
                // builds keep its state as it is.
                if (_playALevelButton.interactable != GameManager.Instance.IsCampaignCompleted() && !GameManager.Instance.IsDemo)
                {
                    _playALevelButton.interactable = GameManager.Instance.IsCampaignCompleted();
                }
            }

            if (_keepLastSelection != null)
            {
                _keepLastSelection.Select();
                UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(_keepLastSelection.gameObject);
                // The kept selection is used once and then cleared, so a later plain reopen does
                // not restore it.
                _keepLastSelection = null;
            }
        }
        /// <summary>
        /// Virtual method of Menu Class
        /// </summary>
        /// <param name="lastSelection">The last button that have been selected.</param>
        protected override void SetLastSelection(Selectable lastSelection)
        {
            base.SetLastSelection(lastSelection);
            // The same selection is also kept in _keepLastSelection, so EnableDisableButtons can
            // restore it the next time this menu opens.
            _keepLastSelection = _lastSelection;
        }
    }
}
