/*
 * Drives the controller-settings screen: it lets the player remap gamepad actions, toggle
 * vibration, restore default bindings and see the name of the active controller. Each frame,
 * Update handles Return and the reset button's state while the panel is open, and tracks the
 * active device so action labels and the device name stay current. StartNewBinding runs an
 * interactive rebinding whose callbacks filter the pressed control, swap it with any action
 * already using it, save the result and restore the menu. _bindingStarted, _avoidBackTimer and
 * _currentBindingSelection are shared between the rebinding callbacks and the per-frame code, so
 * rebinding state must be cleared in both OnCancel and OnComplete.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using static SelveRa.EvbeLia.UIEvents;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using DG.DeExtensions;
using TMPro;
using UnityEngine.SceneManagement;

namespace SelveRa.EvbeLia
{
    public class GamepadMenu : Menu
    {
        /// <summary>
        /// Selectables that are made non-interactable while a rebinding runs and interactable again
        /// when it ends, so navigation cannot move away mid-capture.
        /// </summary>
        [SerializeField] private List<Selectable> _menuButtons = new List<Selectable>();
        /// <summary>
        /// Labels for every rebindable action; each is pinned to _inputDevice and refreshed
        /// whenever bindings or the device change.
        /// </summary>
        [SerializeField] private List<ActionButtonImage> _actionButtonImages = new List<ActionButtonImage>();

        /// <summary>
        /// The menu that BackToOptions hides this one in favour of.
        /// </summary>
        [SerializeField] [Tooltip("The main menu.")] private Menu _optionsMenu;
        [SerializeField] private UICheckbox _vibrationCheckbox;
        [SerializeField] private GameObject _secretScreen;
        [SerializeField] private TextMeshProUGUI _deviceNameText;
        [SerializeField] private GameObject _freeButton;
        [SerializeField] private Button _resetToDefaultButton;

        /// <summary>
        /// Hint shown during a rebinding; its label is pinned to the current device when capture
        /// starts.
        /// </summary>
        [SerializeField] private ActionButtonImage _cancelRebindingActionButton;
        [SerializeField] private List<Image> _cancelRebindingImages = new List<Image>();
        [SerializeField] private List<TextMeshProUGUI> _cancelRebindingTexts = new List<TextMeshProUGUI>();

        /// <summary>
        /// Hidden while a rebinding runs and shown again when it is cancelled or completed.
        /// </summary>
        [SerializeField] public GameObject _uiSelector;

        [FMODUnity.EventRef] public string _secretFoundSFX = "";
        private FMOD.Studio.EventInstance _secretFoundSFXInstance;

        /// <summary>
        /// Control that was selected when a rebinding started; focus is returned to it afterwards.
        /// </summary>
        private Selectable _currentBindingSelection;
        /// <summary>
        /// True from the start of a rebinding until OnCancel or OnComplete runs; blocks Return in
        /// NavigateMenu and lets SetCurrentDevice cancel the capture on disconnect.
        /// </summary>
        private bool _bindingStarted;
        /// <summary>
        /// Counts down in NavigateMenu; while above zero Return is ignored, so a press arriving
        /// right after a rebinding ends does not also leave the menu.
        /// </summary>
        private float _avoidBackTimer;
        private const float _AVOID_BACK_TIME = 0.3f;
        /// <summary>
        /// Device whose labels are shown; updated to any non-keyboard device, so it keeps the last
        /// controller type while the keyboard is in use.
        /// </summary>
        private InputStatus.InputDevice _inputDevice = InputStatus.InputDevice.Gamepad;
        private InputActionRebindingExtensions.RebindingOperation _rebindingOperation;

        /// <summary>
        /// Prefix for stored paths on the Xbox, PS and generic gamepad family; the control name is
        /// appended, e.g. "buttonSouth" gives "&lt;Gamepad&gt;/buttonSouth".
        /// </summary>
        private const string _GAMEPAD_NEW_PATH = "<Gamepad>/";
        /// <summary>
        /// Prefix for Stadia paths, which are built from the raw HID control name such as
        /// "button3".
        /// </summary>
        private const string _STADIA_NEW_PATH = "<HID::Google LLC Stadia Controller rev. A>/";


        protected override void Awake()
        {
            base.Awake();
            //Sound init
            _secretFoundSFXInstance = FMODUnity.RuntimeManager.CreateInstance(_secretFoundSFX);
            // 3D attributes are taken once, from this object's position at Awake.
            _secretFoundSFXInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(this.gameObject));
        }

        private void OnDestroy()
        {
            // Releases the last rebinding operation if the object is destroyed while one is still
            // referenced.
            if (_rebindingOperation != null)
            {
                _rebindingOperation.Dispose();
            }
        }

        public override void ShowMenu(Menu previousMenu = null)
        {
            base.ShowMenu(previousMenu);

            // The checkbox shows as checked only when vibration is enabled and a gamepad is
            // connected, so with no gamepad it shows unchecked whatever the setting.
            _vibrationCheckbox.SetCheckboxActive(GameManager.Instance.GetVibrationSettings() && InputDeviceManager.Instance.IsGamepadConnected());

            if (GameManager.Instance.IsFreeButtonUnlocked())
            {
                _freeButton.SetActive(true);
            }
            else
            {
                _freeButton.SetActive(false);
            }

            // Pins every label to the remembered device so it is correct on the first frame,
            // before Update runs.
            foreach (ActionButtonImage temp in _actionButtonImages)
            {
                temp.FixedInputDevice = _inputDevice;
                temp.UpdateTextAfterBinding();
            }

            // The cancel-rebinding hint starts invisible; StartNewBinding fades it in.
            foreach (Image image in _cancelRebindingImages)
            {
                image.SetAlpha(0f);
            }
            foreach (TextMeshProUGUI text in _cancelRebindingTexts)
            {
                text.SetAlpha(0f);
            }
            // Clears any countdown left from a previous visit so Return works at once.
            _avoidBackTimer = 0f;
        }

        /// <summary>
        /// Fades the cancel hint out over the same duration as the menu's own hiding, then runs the
        /// base hiding coroutine to completion.
        /// </summary>
        protected override IEnumerator HideMenuWithDelayCoroutine(Menu nextMenu)
        {
            foreach (Image image in _cancelRebindingImages)
            {
                image.DOFade(0f, _delayHiding);
            }
            foreach (TextMeshProUGUI text in _cancelRebindingTexts)
            {
                text.DOFade(0f, _delayHiding);
            }
            yield return base.HideMenuWithDelayCoroutine(nextMenu);
            yield return null;
        }

        void Update()
        {
            // Navigation is processed only while the panel is active, but device tracking runs
            // every frame so labels are ready when it opens.
            if (_menu.activeSelf)
            {
                NavigateMenu();
            }

            SetCurrentDevice();

            // The keyboard is ignored so the gamepad labels stay while it or the mouse is used;
            // labels update only when the gamepad type actually changes.
            if (InputDeviceManager.Instance.CurrentInputDevice != InputStatus.InputDevice.Keyboard &&
                InputDeviceManager.Instance.CurrentInputDevice != _inputDevice)
            {
                _inputDevice = InputDeviceManager.Instance.CurrentInputDevice;

                foreach (ActionButtonImage temp in _actionButtonImages)
                {
                    temp.FixedInputDevice = _inputDevice;
                    temp.UpdateTextAfterBinding();
                }
            }
        }

        /// <summary>
        /// Handles Return and keeps the reset button's interactable state in sync with whether
        /// anything differs from defaults.
        /// </summary>
        private void NavigateMenu()
        {
            //Return command
            if (_inputController.ReturnInput == InputStatus.InputButtonStatus.Down && _bindingStarted == false && _avoidBackTimer <= 0f)
            {
                UISoundEvent.Trigger(UISoundManager.UISoundTypes.Return);
                BackToOptions();
            }

            // Vibration being off counts as a non-default setting, so reset stays available until
            // both bindings and vibration are at their defaults; interactable is written only when
            // it changes.
            if (CheckOverridedKeys() || GameManager.Instance.GetVibrationSettings() == false)
            {
                if (_resetToDefaultButton.interactable == false)
                {
                    _resetToDefaultButton.interactable = true;
                }
            }
            else
            {
                if (_resetToDefaultButton.interactable == true)
                {
                    _resetToDefaultButton.interactable = false;
                }
            }

            if (_avoidBackTimer > 0f)
            {
                _avoidBackTimer -= Time.deltaTime;
            }
        }

        /// <summary>
        /// Exit the Gamepad Menu
        /// </summary>
        public void BackToOptions()
        {
            // Ignored during the menu's opening or closing transitions.
            if (_justOpened || _justClosed) { return; }

            HideMenuWithDelay(_optionsMenu);  
        }

        /// <summary>
        /// Activate/desactivate the vibration
        /// </summary>
        public void SwitchVibration()
        {
            if (_justOpened || _justClosed) { return; }

            // The checkbox receives the negated setting before the setting itself is flipped, so
            // both end up with the same new value; e.g. setting true gives checkbox false, then
            // setting false.
            _vibrationCheckbox.SetCheckboxActive(!GameManager.Instance.GetVibrationSettings());
            GameManager.Instance.ChangeVibrationSettings(!GameManager.Instance.GetVibrationSettings());

            // A pulse is played only when vibration has just been turned on, as feedback.
            if(GameManager.Instance.GetVibrationSettings())
            {
                InputDeviceManager.Instance.DeviceFXManager.StartVibrationPulse(InputStatus.VibrationPulseType.HighImpact, InputStatus.VibrationPriority.Cutscene);
            }
        }

        /// <summary>
        /// Start a new binding for the current action button.
        /// </summary>
        /// <param name="actionButtonImage"></param>
        public void StartNewBinding(ActionButtonImage actionButtonImage)
        {
            // The sound plays before the guards, so it is heard even when no rebinding starts.
            UISoundEvent.Trigger(UISoundManager.UISoundTypes.OpenLoreContainer);

            string keyPath = null;
            bool goOn;

            if (_justOpened || _justClosed) { return; }

            // Only the controller devices listed here can rebind; any other device returns before
            // any UI changes.
            if (InputDeviceManager.Instance.CurrentInputDevice != InputStatus.InputDevice.Gamepad &&
                InputDeviceManager.Instance.CurrentInputDevice != InputStatus.InputDevice.PS &&
                InputDeviceManager.Instance.CurrentInputDevice != InputStatus.InputDevice.Stadia &&
                InputDeviceManager.Instance.CurrentInputDevice != InputStatus.InputDevice.SwitchPro &&
                InputDeviceManager.Instance.CurrentInputDevice != InputStatus.InputDevice.Xbox)
            {
                return;
            }

            // A new input-actions instance is used only to capture a control through its
            // Player.Activate action; the binding that is stored is applied in OnComplete via
            // BindNewKeyToAction with keyPath.
            VesperInputActions playerInputActions = new VesperInputActions();
            _uiSelector.SetActive(false);
            actionButtonImage.StartBindingCoroutine();
            _bindingStarted = true;
            // Focus is remembered so it can be restored after capture; both end callbacks call
            // Select on it.
            if (EventSystem.current.currentSelectedGameObject != null)
            {
                _currentBindingSelection = EventSystem.current.currentSelectedGameObject.GetComponent<Selectable>();
            }
            foreach (Selectable button in _menuButtons)
            {
                button.interactable = false;
            }

            Debug.Log("Start rebinding: " + actionButtonImage.Action + " - Device: " + InputDeviceManager.Instance.CurrentInputDevice);
            // The OnPotentialMatch callback decides each candidate: goOn starts false, each filter
            // may clear it, and the final step completes or cancels the operation, so any rejected
            // press ends the capture instead of waiting for another.
            _rebindingOperation = playerInputActions.Player.Activate.PerformInteractiveRebinding()
                .OnPotentialMatch(operation =>
                {
                    goOn = false;
                    // While the application is unfocused, goOn stays false and the press cancels
                    // the rebinding.
                    if (Application.isFocused)
                    {
                        if (InputDeviceManager.Instance.CurrentInputDevice == InputStatus.InputDevice.Stadia)
                        {
                            //Control type detection 
                            for (int i = 0; i < InputStatus.StadiaNames.Length && goOn == false; i++)
                            {
                                if (operation.selectedControl.device.name.ToLower().Contains(InputStatus.StadiaNames[i].ToLower()))
                                {
                                    goOn = true;
                                }
                            }

                            //Free button
                            if (goOn && operation.selectedControl.name.Equals("button7") && GameManager.Instance.IsFreeButtonUnlocked() == false)
                            {
                                StartCoroutine(ShowSecretScreen());
                                _secretFoundSFXInstance.start();
                                goOn = false;
                            }

                            //Prevent dPad usage
                            if (goOn && operation.selectedControl.path.ToLower().Contains(InputStatus.DeviceDPadName[InputStatus.InputDevice.Stadia]))
                            {
                                goOn = false;
                            }

                            //Prevent Home button usage
                            if (goOn)
                            {
                                // These Stadia buttons cannot be assigned to an action.
                                if (operation.selectedControl.name.Equals("button11") ||
                                    operation.selectedControl.name.Equals("button12") ||
                                    operation.selectedControl.name.Equals("button13") ||
                                    operation.selectedControl.name.Equals("button17") ||
                                    operation.selectedControl.name.Equals("button18"))
                                {
                                    goOn = false;
                                }
                            }

                            //stock the new binding key path
                            if (goOn)
                            {
                                // Builds the stored path, e.g. control "button3" becomes the
                                // Stadia prefix followed by "button3".
                                keyPath = _STADIA_NEW_PATH + operation.selectedControl.name;

                                //find if the key is already used in order to swap
                                // The current binding of the action being edited is read before
                                // anything changes, because its effective path is what the other
                                // action receives in the swap.
                                InputDeviceManager.Instance.GetKeyBinding(actionButtonImage.Action, InputStatus.InputDevice.Stadia, out InputBinding inputBinding, out _);
                                // Swap example: when editing JUMP bound to button1 and button3
                                // already belongs to MELEE, MELEE is rebound to button1 here and
                                // OnComplete then gives JUMP button3, so no two actions share a
                                // button.
                                if (InputDeviceManager.Instance.IsKeyAlreadyBinded(actionButtonImage.Action, InputStatus.InputDevice.Stadia, keyPath))
                                {
                                    InputStatus.InputActions action = InputDeviceManager.Instance.GetControlButtonFromKey(keyPath);
                                    Debug.Log("Rebinding swapped key. Action: " + action + " - New button: " + inputBinding.effectivePath);
                                    InputDeviceManager.Instance.BindNewKeyToAction(action, InputStatus.InputDevice.Stadia, inputBinding.effectivePath);
                                }
                            }
                        }
                        else if(InputDeviceManager.Instance.CurrentInputDevice == InputStatus.InputDevice.Xbox ||
                            InputDeviceManager.Instance.CurrentInputDevice == InputStatus.InputDevice.PS ||
                            InputDeviceManager.Instance.CurrentInputDevice == InputStatus.InputDevice.Gamepad)
                        {
                            // Unlike the Stadia branch, any control is accepted by default here;
                            // the device filter comes from the path restriction set before Start.
                            goOn = true;

                            // The name is lower-cased before the comparison; the same
                            // secret-screen behaviour as the Stadia branch applies.
                            if(operation.selectedControl.name.ToLower().Equals("leftshoulder") && GameManager.Instance.IsFreeButtonUnlocked() == false)
                            {
                                goOn = false;
                                StartCoroutine(ShowSecretScreen());
                                _secretFoundSFXInstance.start();
                            }

                            //Prevent dPad usage
                            if (goOn && operation.selectedControl.path.ToLower().Contains(InputStatus.DeviceDPadName[InputDeviceManager.Instance.CurrentInputDevice]))
                            {
                                goOn = false;
                            }

                            //Prevent Home button usage
                            if (goOn == true)
                            {
                                // System-menu buttons are excluded so they cannot be taken from
                                // the menus.
                                if (operation.selectedControl.name.Equals("start") ||
                                    operation.selectedControl.name.Equals("select") ||
                                    operation.selectedControl.name.Equals("systemButton") ||
                                    operation.selectedControl.name.Equals("touchpadButton"))
                                {
                                    goOn = false;
                                }
                            }

                            if(goOn == true)
                            {
                                // Xbox, PS and generic pads all store their paths in the Gamepad
                                // group with the layout-neutral prefix, so one binding set serves
                                // all three.
                                keyPath = _GAMEPAD_NEW_PATH + operation.selectedControl.name;

                                //find if the key is already used in order to swap
                                InputDeviceManager.Instance.GetKeyBinding(actionButtonImage.Action, InputStatus.InputDevice.Gamepad, out InputBinding inputBinding, out _);
                                if (InputDeviceManager.Instance.IsKeyAlreadyBinded(actionButtonImage.Action, InputStatus.InputDevice.Gamepad, keyPath))
                                {
                                    InputStatus.InputActions action = InputDeviceManager.Instance.GetControlButtonFromKey(keyPath);
                                    Debug.Log("Rebinding swapped key. Action: " + action + " - New button: " + inputBinding.effectivePath);
                                    InputDeviceManager.Instance.BindNewKeyToAction(action, InputStatus.InputDevice.Gamepad, inputBinding.effectivePath);
                                }
                            }
                        }

                    }

                    // Complete triggers OnComplete, Cancel triggers OnCancel; no other path ends
                    // the capture from here.
                    if(goOn)
                    {
                        operation.Complete();
                    }
                    else
                    {
                        operation.Cancel();
                        return;
                    }
                })
                .OnMatchWaitForAnother(0.1f)
                .OnCancel(
                operation =>
                {
                    // Cancel restores the menu to its pre-binding state without saving: the label
                    // is refreshed, buttons and focus come back and the hint fades.
                    UISoundEvent.Trigger(UISoundManager.UISoundTypes.Negate);
                    actionButtonImage.UpdateTextAfterBinding();
                    _bindingStarted = false;
                    foreach (Selectable button in _menuButtons)
                    {
                        button.interactable = true;
                    }
                    // Focus is set both through the Selectable and the EventSystem so the
                    // highlight and the EventSystem selection match.
                    _currentBindingSelection.Select();
                    EventSystem.current.SetSelectedGameObject(_currentBindingSelection.gameObject);
                    _uiSelector.SetActive(true);
                    Debug.Log("Rebinding canceled");
                    foreach (Image image in _cancelRebindingImages)
                    {
                        image.DOFade(0f, _delayHiding);
                    }
                    foreach (TextMeshProUGUI text in _cancelRebindingTexts)
                    {
                        text.DOFade(0f, _delayHiding);
                    }
                    // Starts the Return grace period.
                    _avoidBackTimer = _AVOID_BACK_TIME;
                    // Disposes this operation; _rebindingOperation still references it afterwards.
                    operation.Dispose();
                })
                .OnComplete(
                operation =>
                {
                    UISoundEvent.Trigger(UISoundManager.UISoundTypes.Confirm);
                    // A successful match always set keyPath, so this branch normally runs; the
                    // device group must match the one used in the swap.
                    if (string.IsNullOrEmpty(keyPath) == false)
                    {
                        if (InputDeviceManager.Instance.CurrentInputDevice == InputStatus.InputDevice.Xbox ||
                            InputDeviceManager.Instance.CurrentInputDevice == InputStatus.InputDevice.PS ||
                            InputDeviceManager.Instance.CurrentInputDevice == InputStatus.InputDevice.Gamepad)
                        {
                            InputDeviceManager.Instance.BindNewKeyToAction(actionButtonImage.Action, InputStatus.InputDevice.Gamepad, keyPath);
                        }
                        else if (InputDeviceManager.Instance.CurrentInputDevice == InputStatus.InputDevice.Stadia)
                        {
                            InputDeviceManager.Instance.BindNewKeyToAction(actionButtonImage.Action, InputStatus.InputDevice.Stadia, keyPath);                            
                        }
                    }
                    // Saves before refreshing so the stored bindings include both this action and
                    // any swapped one.
                    GameManager.Instance.SaveKeyBinding();
                    // All labels are refreshed, not just this one, because a swap may have changed
                    // another action.
                    foreach (ActionButtonImage temp in _actionButtonImages)
                    {
                        temp.UpdateTextAfterBinding();
                    }
                    _bindingStarted = false;
                    foreach (Selectable button in _menuButtons)
                    {
                        button.interactable = true;
                    }
                    _currentBindingSelection.Select();
                    EventSystem.current.SetSelectedGameObject(_currentBindingSelection.gameObject);
                    _uiSelector.SetActive(true);
                    Debug.Log("Rebinding succeeded. Action: " + actionButtonImage.Action + " - New button: " + keyPath);
                    foreach (Image image in _cancelRebindingImages)
                    {
                        image.DOFade(0f, _delayHiding);
                    }
                    foreach (TextMeshProUGUI text in _cancelRebindingTexts)
                    {
                        text.DOFade(0f, _delayHiding);
                    }
                    // Same cleanup as OnCancel, including the Return grace period and disposal.
                    _avoidBackTimer = _AVOID_BACK_TIME;
                    operation.Dispose();
                });
            
            //Specific binding if the device is the gamepad in order to have the correct button label
            if (InputDeviceManager.Instance.CurrentInputDevice == InputStatus.InputDevice.Gamepad ||
                InputDeviceManager.Instance.CurrentInputDevice == InputStatus.InputDevice.PS ||
                InputDeviceManager.Instance.CurrentInputDevice == InputStatus.InputDevice.Xbox)
            {
                // Limits candidates to controls on devices matching the Gamepad layout; it must be
                // set before Start. Stadia has no such filter and relies on the device-name check
                // instead.
                _rebindingOperation.WithControlsHavingToMatchPath("<Gamepad>");
            }
            _rebindingOperation.Start();
            // The hint's label follows the device whose labels are currently shown.
            _cancelRebindingActionButton.FixedInputDevice = _inputDevice;
            _cancelRebindingActionButton.UpdateTextAfterBinding();
            // The hint is reset to invisible first so every fade-in starts from zero, even if a
            // previous fade-out was still running.
            foreach (Image image in _cancelRebindingImages)
            {
                image.SetAlpha(0f);
                image.DOFade(1f, _delayHiding);
            }
            foreach (TextMeshProUGUI text in _cancelRebindingTexts)
            {
                text.SetAlpha(0f);
                text.DOFade(1f, _delayHiding);
            }
        }

        /// <summary>
        /// Used on the Reset Button.
        /// Reset all bindings of the current device configuration.
        /// </summary>
        public void ResetBindingsToDefault()
        {
            // Ignored during the menu's opening or closing transitions.
            if (_justOpened || _justClosed) { return; }

            // Xbox, PS and generic pads share one binding group, so resetting it affects all
            // three; other devices reset nothing here.
            if (InputDeviceManager.Instance.CurrentInputDevice == InputStatus.InputDevice.Gamepad ||
                InputDeviceManager.Instance.CurrentInputDevice == InputStatus.InputDevice.PS ||
                InputDeviceManager.Instance.CurrentInputDevice == InputStatus.InputDevice.Xbox)
            {
                GameManager.Instance.ResetKeyBindings(InputStatus.InputDevice.Gamepad);
                Debug.Log("Reset gamepad bindings");
            }

            if (InputDeviceManager.Instance.CurrentInputDevice == InputStatus.InputDevice.Stadia)
            {
                GameManager.Instance.ResetKeyBindings(InputStatus.InputDevice.Stadia);
                Debug.Log("Reset stadia bindings");
            }

            // Vibration is turned back on as part of the defaults, matching NavigateMenu treating
            // it as a non-default setting.
            if(GameManager.Instance.GetVibrationSettings() == false)
            {
                SwitchVibration();
            }

            foreach (ActionButtonImage temp in _actionButtonImages)
            {
                temp.UpdateTextAfterBinding();
            }

            // The reset button is about to become non-interactable, so focus moves to the first
            // neighbour found, checking down, up, left, then right.
            if (_resetToDefaultButton.navigation.selectOnDown != null)
            {
                _resetToDefaultButton.navigation.selectOnDown.Select();
            }
            else if (_resetToDefaultButton.navigation.selectOnUp != null)
            {
                _resetToDefaultButton.navigation.selectOnUp.Select();
            }
            else if (_resetToDefaultButton.navigation.selectOnLeft != null)
            {
                _resetToDefaultButton.navigation.selectOnLeft.Select();
            }
            else if (_resetToDefaultButton.navigation.selectOnRight != null)
            {
                _resetToDefaultButton.navigation.selectOnRight.Select();
            }
            // NavigateMenu re-enables the button on a later frame if anything is still
            // non-default.
            _resetToDefaultButton.interactable = false;
        }

        /// <summary>
        /// Shows the secret screen for one second of scaled game time, then hides it.
        /// </summary>
        public IEnumerator ShowSecretScreen()
        {
            _secretScreen.SetActive(true);
            yield return new WaitForSeconds(1f);
            _secretScreen.SetActive(false);
        }

        /// <summary>
        /// Tracks the active controller, shows its name, and cancels a rebinding when the gamepad
        /// disconnects.
        /// </summary>
        private void SetCurrentDevice()
        {
            // Same device switch as the label refresh in Update; the keyboard never replaces the
            // remembered device.
            if (InputDeviceManager.Instance.CurrentInputDevice != InputStatus.InputDevice.Keyboard &&
                InputDeviceManager.Instance.CurrentInputDevice != _inputDevice)
            {
                _inputDevice = InputDeviceManager.Instance.CurrentInputDevice;

                foreach (ActionButtonImage temp in _actionButtonImages)
                {
                    temp.FixedInputDevice = _inputDevice;
                    temp.UpdateTextAfterBinding();
                }
            }

            if (InputDeviceManager.Instance.CurrentInputDevice == InputStatus.InputDevice.Gamepad ||
                InputDeviceManager.Instance.CurrentInputDevice == InputStatus.InputDevice.PS ||
                InputDeviceManager.Instance.CurrentInputDevice == InputStatus.InputDevice.Xbox ||
                InputDeviceManager.Instance.CurrentInputDevice == InputStatus.InputDevice.Stadia)
            {
                // The short name is preferred, then the full name, else the text is cleared; with
                // no current hardware device the text is left unchanged. Text is written only when
                // it differs.
                if(InputDeviceManager.Instance.CurrentHWInputDevice != null)
                {
                    if(!string.IsNullOrEmpty(InputDeviceManager.Instance.CurrentHWInputDevice.shortDisplayName))
                    {
                        if(InputDeviceManager.Instance.CurrentHWInputDevice.shortDisplayName.Equals(_deviceNameText.text) == false)
                        {
                            _deviceNameText.text = InputDeviceManager.Instance.CurrentHWInputDevice.shortDisplayName;
                        }
                    }
                    else if (!string.IsNullOrEmpty(InputDeviceManager.Instance.CurrentHWInputDevice.displayName))
                    {
                        if (InputDeviceManager.Instance.CurrentHWInputDevice.displayName.Equals(_deviceNameText.text) == false)
                        {
                            _deviceNameText.text = InputDeviceManager.Instance.CurrentHWInputDevice.displayName;
                        }
                    }
                    else
                    {
                        if(_deviceNameText.text.Equals("") == false)
                        {
                            _deviceNameText.text = "";
                        }
                    }
                }
            }
            else
            {
                // The name is cleared for non-controller devices such as the keyboard.
                if (_deviceNameText.text.Equals("") == false)
                {
                    _deviceNameText.text = "";
                }
            }

            // Cancelling here runs OnCancel, so the menu is restored and the Return grace period
            // starts.
            if(InputDeviceManager.Instance.IsGamepadConnected() == false && _bindingStarted)
            {
                _rebindingOperation.Cancel();
            }
        }

        /// <summary>
        /// Check if the player has changed any keys
        /// </summary>
        /// <returns>Retrun true if the player has changed his key configuration</returns>
        private bool CheckOverridedKeys()
        {
            InputBinding inputBinding;
            InputStatus.InputDevice inputDevice;

            if (InputDeviceManager.Instance.CurrentInputDevice == InputStatus.InputDevice.Xbox ||
                InputDeviceManager.Instance.CurrentInputDevice == InputStatus.InputDevice.PS ||
                InputDeviceManager.Instance.CurrentInputDevice == InputStatus.InputDevice.Gamepad)
            {
                inputDevice = InputStatus.InputDevice.Gamepad;
            }
            else if(InputDeviceManager.Instance.CurrentInputDevice == InputStatus.InputDevice.Stadia)
            {
                inputDevice = InputStatus.InputDevice.Stadia;
            }
            else
            {
                inputDevice = InputStatus.InputDevice.Gamepad;
            }

            // An action is overridden when its effective path differs from its default path; the
            // first of the eight checked actions that differs returns true, and false is returned
            // only when none differ.
            InputDeviceManager.Instance.GetKeyBinding(InputStatus.InputActions.JUMP, inputDevice, out inputBinding, out _);
            if (inputBinding.effectivePath.Equals(inputBinding.path) == false)
            {
                return true;
            }

            InputDeviceManager.Instance.GetKeyBinding(InputStatus.InputActions.ACTIVATE, inputDevice, out inputBinding, out _);
            if (inputBinding.effectivePath.Equals(inputBinding.path) == false)
            {
                return true;
            }

            InputDeviceManager.Instance.GetKeyBinding(InputStatus.InputActions.MELEE, inputDevice, out inputBinding, out _);
            if (inputBinding.effectivePath.Equals(inputBinding.path) == false)
            {
                return true;
            }

            InputDeviceManager.Instance.GetKeyBinding(InputStatus.InputActions.HIDE, inputDevice, out inputBinding, out _);
            if (inputBinding.effectivePath.Equals(inputBinding.path) == false)
            {
                return true;
            }

            InputDeviceManager.Instance.GetKeyBinding(InputStatus.InputActions.SUICIDE, inputDevice, out inputBinding, out _);
            if (inputBinding.effectivePath.Equals(inputBinding.path) == false)
            {
                return true;
            }

            InputDeviceManager.Instance.GetKeyBinding(InputStatus.InputActions.FREE, inputDevice, out inputBinding, out _);
            if (inputBinding.effectivePath.Equals(inputBinding.path) == false)
            {
                return true;
            }

            InputDeviceManager.Instance.GetKeyBinding(InputStatus.InputActions.EQUIPMENT_BUTTON_1, inputDevice, out inputBinding, out _);
            if (inputBinding.effectivePath.Equals(inputBinding.path) == false)
            {
                return true;
            }

            InputDeviceManager.Instance.GetKeyBinding(InputStatus.InputActions.EQUIPMENT_BUTTON_2, inputDevice, out inputBinding, out _);
            if (inputBinding.effectivePath.Equals(inputBinding.path) == false)
            {
                return true;
            }

            return false;
        }
    }
}
