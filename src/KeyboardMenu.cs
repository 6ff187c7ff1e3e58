/*
 * Runs the keyboard rebinding screen: ActionButtonImage entries show each action's current key,
 * the player picks one and presses a new key or mouse button, and the result is written through
 * InputDeviceManager and saved by GameManager. StartNewBinding builds an Input System interactive
 * rebinding operation. Its potential-match callback filters the pressed control, swaps keys when
 * the new one is already taken, and then completes or cancels. The complete and cancel callbacks
 * restore the menu buttons, the saved selection and the UI selector. _bindingStarted is shared
 * with the per-frame NavigateMenu so the return input cannot leave the menu mid-binding, and
 * NavigateMenu also enables the reset button only while some keyboard binding differs from its
 * default.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.DeExtensions;
using DG.Tweening;
using FMOD.Studio;
using FMODUnity;
using TMPro;
using static SelveRa.EvbeLia.UIEvents;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace SelveRa.EvbeLia
{
    /// <summary>
    /// Menu subclass; _menu, _inputController, _delayHiding, _justOpened, _justClosed and the hide
    /// coroutine used below are inherited.
    /// </summary>
    public class KeyboardMenu : Menu
    {
        [Tooltip("The main menu.")]
        [SerializeField]
        private Menu _optionsMenu = null;
        
        /// <summary>
        /// Made non-interactable while a rebinding runs so the EventSystem cannot move focus to
        /// them or click them; both rebinding callbacks turn them back on.
        /// </summary>
        [SerializeField]
        private List<Selectable> _menuButtons = new List<Selectable>();

        /// <summary>
        /// One entry per rebindable action; every entry's label is refreshed after a rebind because
        /// a key swap can change another action's key as well.
        /// </summary>
        [SerializeField]
        private List<ActionButtonImage> _actionButtonImages = new List<ActionButtonImage>();

        /// <summary>
        /// Cancel-rebinding hint images: kept at alpha 0 while idle, faded in when a binding
        /// starts, and faded out when it ends or the menu hides.
        /// </summary>
        [SerializeField]
        private List<Image> _cancelRebindingImages = new List<Image>();

        /// <summary>
        /// Texts of the cancel-rebinding hint, faded in and out together with the images above.
        /// </summary>
        [SerializeField]
        private List<TextMeshProUGUI> _cancelRebindingTexts = new List<TextMeshProUGUI>();

        /// <summary>
        /// Shown for one second by ShowSecretScreen when X is pressed during a binding before the
        /// free button is unlocked.
        /// </summary>
        [SerializeField]
        private GameObject _secretScreen = null;

        /// <summary>
        /// Visible only when GameManager reports the free button unlocked; its state is set again
        /// each time the menu is shown.
        /// </summary>
        [SerializeField]
        private GameObject _freeButton = null;

        /// <summary>
        /// NavigateMenu makes this interactable only while CheckOverridedKeys finds an override.
        /// </summary>
        [SerializeField]
        private Button _resetToDefaultButton = null;

        /// <summary>
        /// Its label is refreshed when a binding starts, alongside the fade-in of the cancel hint.
        /// </summary>
        [SerializeField]
        private ActionButtonImage _cancelRebindingActionButton = null;
        
        /// <summary>
        /// Hidden for the duration of a rebinding and shown again by both the cancel and the
        /// complete callbacks.
        /// </summary>
        [SerializeField]
        public GameObject _uiSelector;
        
        /// <summary>
        /// FMOD event path, read once in Awake to create the instance, so changing it afterwards
        /// has no effect.
        /// </summary>
        [EventRef]
        public string _secretFoundSFX = "";
        private EventInstance _secretFoundSFXInstance;

        /// <summary>
        /// Selectable that was focused when the binding started; both callbacks reselect it so
        /// focus returns to the row the player was on.
        /// </summary>
        private Selectable _currentBindingSelection = null;

        /// <summary>
        /// True from StartNewBinding until a callback ends the rebind; blocks the return input in
        /// NavigateMenu.
        /// </summary>
        private bool _bindingStarted = false;

        /// <summary>
        /// Kept so OnDestroy can dispose it if the menu is destroyed.
        /// </summary>
        private InputActionRebindingExtensions.RebindingOperation _rebindingOperation;

        /// <summary>
        /// Control paths from selectedControl.path look like "/Keyboard/space"; these pairs rewrite
        /// them into layout-style binding paths such as "&lt;Keyboard&gt;/space" before they are
        /// compared or stored.
        /// </summary>
        private const string _KEYBOARD_OLD_PATH = "/Keyboard/";
        private const string _KEYBOARD_NEW_PATH = "<Keyboard>/";
        private const string _MOUSE_OLD_PATH = "/Mouse/";
        private const string _MOUSE_NEW_PATH = "<Mouse>/";

        protected override void Awake()
        {
            base.Awake();

            // Create secret found SFX FMOD instance
            _secretFoundSFXInstance = RuntimeManager.CreateInstance(_secretFoundSFX);
            // Places the 3D event at this object's position so the secret sound plays from the
            // menu.
            _secretFoundSFXInstance.set3DAttributes(gameObject.To3DAttributes());
        }

        public override void ShowMenu(Menu previousMenu = null)
        {
            base.ShowMenu(previousMenu);

            // Show free button if unlocked
            if (GameManager.Instance.IsFreeButtonUnlocked())
            {
                _freeButton.SetActive(true);
            }
            else // Hide otherwise
            {
                _freeButton.SetActive(false);
            }
            
            // Show bindings
            foreach (ActionButtonImage actionButtonImage in _actionButtonImages)
            {
                // Labels are refreshed on every opening so they show the bindings current at that
                // moment.
                actionButtonImage.UpdateTextAfterBinding();
            }
            
            // Make images and texts transparent
            foreach (Image image in _cancelRebindingImages)
            {
                // Alpha is set instantly rather than faded, so the cancel hint is invisible from
                // the first frame; StartNewBinding fades it in later.
                image.SetAlpha(0f);
            }
            foreach (TextMeshProUGUI text in _cancelRebindingTexts)
            {
                text.SetAlpha(0f);
            }
        }

        /// <summary>
        /// Starts the hint fade-outs and then yields the base coroutine, which Unity runs as a
        /// nested coroutine; DOFade returns at once, so the fades run alongside the base hide.
        /// </summary>
        protected override IEnumerator HideMenuWithDelayCoroutine(Menu nextMenu)
        {
            // Hide images and texts
            foreach (Image image in _cancelRebindingImages)
            {
                image.DOFade(0, _delayHiding);
            }
            foreach (TextMeshProUGUI text in _cancelRebindingTexts)
            {
                text.DOFade(0, _delayHiding);
            }

            yield return base.HideMenuWithDelayCoroutine(nextMenu);
            
            // Waits one extra frame after the base hide has finished.
            yield return null;
        }

        private void Update()
        {
            // Input is polled only while the menu root is active.
            if (_menu.activeSelf)
            {
                NavigateMenu();
            }
        }

        private void OnDestroy()
        {
            if (_rebindingOperation != null)
            {
                _rebindingOperation.Dispose();
            }
        }

        private void NavigateMenu()
        {
            // The binding check keeps the return key from closing the menu while a rebind is
            // waiting for input.
            if (_inputController.ReturnInput == InputStatus.InputButtonStatus.Down && !_bindingStarted)
            {
                UISoundEvent.Trigger(UISoundManager.UISoundTypes.Return);

                BackToOptions();
            }

            // Check if there is a key binding overrided
            if (CheckOverridedKeys())
            {
                // Interactable is written only when it changes; the override check itself runs
                // every frame while the menu is active.
                if (!_resetToDefaultButton.interactable)
                {
                    _resetToDefaultButton.interactable = true;
                }
            }
            else
            {
                if (_resetToDefaultButton.interactable)
                {
                    _resetToDefaultButton.interactable = false;
                }
            }
        }

        /// <summary>
        /// Called from an action button to start an interactive rebinding for that entry's action.
        /// Returns without effect during the menu's open or close transition, or when the current
        /// input device is not the keyboard.
        /// </summary>
        public void StartNewBinding(ActionButtonImage actionButtonImage)
        {
            if (_justOpened || _justClosed)
            {
                return;
            }

            if (InputDeviceManager.Instance.CurrentInputDevice != InputStatus.InputDevice.Keyboard)
            {
                return;
            }

            UISoundEvent.Trigger(UISoundManager.UISoundTypes.OpenLoreContainer);

            // A new VesperInputActions supplies the action that the operation listens on; the
            // chosen key is stored through InputDeviceManager in OnComplete.
            VesperInputActions vesperInputActions = new VesperInputActions();
            InputStatus.InputActions action;
            // Captured by the callbacks below: set in OnPotentialMatch and read in OnComplete; it
            // stays empty if the operation completes without passing through the store branch.
            string keyPath = "";

            _uiSelector.SetActive(false);
            
            actionButtonImage.StartBindingCoroutine();
            _bindingStarted = true;

            // Get the selectable I had selected to come back to it after binding
            if (EventSystem.current.currentSelectedGameObject != null)
            {
                // When nothing is selected, the earlier value of _currentBindingSelection is left
                // in place and reused by the callbacks.
                _currentBindingSelection = EventSystem.current.currentSelectedGameObject.GetComponent<Selectable>();
            }

            // Disable menu buttons to avoid selecting them
            foreach (Selectable button in _menuButtons)
            {
                button.interactable = false;
            }

            // Each WithControlsHavingToMatchPath call adds an allowed path, so both keyboard and
            // mouse controls are accepted; the exclusions drop the listed keys, and escape is
            // handled as cancel in OnPotentialMatch instead.
            _rebindingOperation = vesperInputActions.Player.Activate
                .PerformInteractiveRebinding()
                .WithControlsHavingToMatchPath("Keyboard/*") // Allow keyboard
                .WithControlsHavingToMatchPath("Mouse/*") // Allow mouse
                .WithControlsExcluding("/Keyboard/anykey") // Exclude stored anykey from keyboard
                .WithControlsExcluding("/Keyboard/enter") // Exclude enter
                .WithControlsExcluding("/Keyboard/backspace") // Exclude backspace
                .WithControlsExcluding("/Keyboard/leftMeta") // Exclude left os
                .WithControlsExcluding("/Keyboard/rightMeta") // Exclude right os
                .WithControlsExcluding("/Keyboard/printScreen") // Exclude print
                .WithControlsExcluding("/Keyboard/rightArrow") // Exclude right arrow
                .WithControlsExcluding("/Keyboard/leftArrow") // Exclude left arrow
                .WithControlsExcluding("/Keyboard/upArrow") // Exclude up arrow
                .WithControlsExcluding("/Keyboard/downArrow") // Exclude down arrow
                .OnPotentialMatch(operation =>
                {
                    // Cancel() triggers OnCancel below, which restores the UI without changing any
                    // binding.
                    if (operation.selectedControl.name.Equals("escape") || !Application.isFocused) // Cancel out if escape is selected or I'm out of focus
                    {
                        operation.Cancel();
                    }
                    else if (operation.selectedControl.name.Equals("x") && !GameManager.Instance.IsFreeButtonUnlocked()) // Show secret screen and cancel out binding if "X" is selected
                    {
                        // The binding is still cancelled afterwards, so OnCancel also runs and
                        // plays the Negate sound and restores the UI next to the secret screen and
                        // sound.
                        StartCoroutine(ShowSecretScreen());
                        _secretFoundSFXInstance.start();
                        operation.Cancel();
                    }
                    else // Store path to continue after rebinding is done
                    {
                        // Example: "/Keyboard/space" becomes "<Keyboard>/space" and
                        // "/Mouse/leftButton" becomes "<Mouse>/leftButton", the form passed to
                        // IsKeyAlreadyBinded and BindNewKeyToAction.
                        keyPath = operation.selectedControl.path;
                        keyPath = keyPath.Replace(_KEYBOARD_OLD_PATH, _KEYBOARD_NEW_PATH);
                        keyPath = keyPath.Replace(_MOUSE_OLD_PATH, _MOUSE_NEW_PATH);
                        
                        // If the new key already belongs to another action, the keys are swapped:
                        // the rebound action's current effective path is read, the action that
                        // owns keyPath is looked up, and that action receives the old path.
                        // OnComplete then gives the new key to the rebound action. Example:
                        // rebinding Jump from space to E while Melee holds E leaves Melee on space
                        // and Jump on E.
                        if (InputDeviceManager.Instance.IsKeyAlreadyBinded(actionButtonImage.Action, InputStatus.InputDevice.Keyboard, keyPath))
                        {
                            InputBinding inputBinding;

                            InputDeviceManager.Instance.GetKeyBinding(actionButtonImage.Action, InputStatus.InputDevice.Keyboard, out inputBinding, out _);
                            action = InputDeviceManager.Instance.GetControlButtonFromKey(keyPath);

                            Debug.Log("Rebinding swapped key. Action: " + action + " - New key: " + inputBinding.effectivePath);

                            InputDeviceManager.Instance.BindNewKeyToAction(action, InputStatus.InputDevice.Keyboard, inputBinding.effectivePath);
                        }
                        
                        // Completing directly ends the operation and runs the OnComplete callback.
                        operation.Complete();
                    }
                })
                .OnMatchWaitForAnother(.1f)
                .OnCancel(operation =>
                {
                    // Cancel path: restores the label, flag, buttons, selection, selector and hint
                    // that StartNewBinding changed, leaves every binding as it was, then disposes
                    // the operation.
                    UISoundEvent.Trigger(UISoundManager.UISoundTypes.Negate);

                    actionButtonImage.UpdateTextAfterBinding();
                    _bindingStarted = false;
                    foreach (Selectable button in _menuButtons)
                    {
                        button.interactable = true;
                    }
                    
                    // Selecting through both the Selectable and the EventSystem puts focus back on
                    // the row that started the binding.
                    _currentBindingSelection.Select();
                    EventSystem.current.SetSelectedGameObject(_currentBindingSelection.gameObject);

                    _uiSelector.SetActive(true);
                    
                    Debug.Log("Rebinding canceled");

                    // Hide images and texts
                    foreach (Image image in _cancelRebindingImages)
                    {
                        image.DOFade(0, _delayHiding);
                    }
                    foreach (TextMeshProUGUI text in _cancelRebindingTexts)
                    {
                        text.DOFade(0, _delayHiding);
                    }

                    // Disposed here, so each operation is released by whichever callback ends it.
                    operation.Dispose();
                })
                .OnComplete(operation =>
                {
                    // Complete path: writes the binding, saves, refreshes every label and restores
                    // the same UI state as the cancel path.
                    UISoundEvent.Trigger(UISoundManager.UISoundTypes.Confirm);

                    // Bind new key to action
                    if (!String.IsNullOrEmpty(keyPath))
                    {
                        InputDeviceManager.Instance.BindNewKeyToAction(actionButtonImage.Action, InputStatus.InputDevice.Keyboard, keyPath);
                    }
                    else
                    {
                        InputDeviceManager.Instance.BindNewKeyToAction(actionButtonImage.Action, InputStatus.InputDevice.Keyboard, operation.selectedControl.path);
                    }
                    // Saved after both the possible swap and this binding have been applied, so
                    // one save covers both actions.
                    GameManager.Instance.SaveKeyBinding();

                    // Update image and text for every image so if another action is binded with that key, it shows
                    foreach (ActionButtonImage buttonImage in _actionButtonImages)
                    {
                        buttonImage.UpdateTextAfterBinding();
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

                    // Hide images and texts
                    foreach (Image image in _cancelRebindingImages)
                    {
                        image.DOFade(0, _delayHiding);
                    }
                    foreach (TextMeshProUGUI text in _cancelRebindingTexts)
                    {
                        text.DOFade(0, _delayHiding);
                    }

                    operation.Dispose();
                });
            
            // Start rebinding
            _rebindingOperation.Start();

            // Show images and texts
            _cancelRebindingActionButton.UpdateTextAfterBinding();
            foreach (Image image in _cancelRebindingImages)
            {
                image.SetAlpha(0f);
                image.DOFade(1, _delayHiding);
            }
            foreach (TextMeshProUGUI text in _cancelRebindingTexts)
            {
                text.SetAlpha(0f);
                text.DOFade(1, _delayHiding);
            }
        }

        /// <summary>
        /// Resets keyboard bindings to their defaults through GameManager and refreshes all labels;
        /// ignored during the open or close transition.
        /// </summary>
        public void ResetBindingsToDefault()
        {
            if (_justOpened || _justClosed)
            {
                return;
            }

            GameManager.Instance.ResetKeyBindings(InputStatus.InputDevice.Keyboard);

            // Update bindings
            foreach (ActionButtonImage actionButtonImage in _actionButtonImages)
            {
                actionButtonImage.UpdateTextAfterBinding();
            }

            // Focus moves to the first neighbour set in the reset button's navigation, tried down,
            // up, left, then right, before the button is disabled; if none is set, the selection
            // is not moved.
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

            // Disabled at once; NavigateMenu keeps it off as long as no override is found.
            _resetToDefaultButton.interactable = false;

            Debug.Log("Reset keyboard bindings");
        }

        public void BackToOptions()
        {
            if (_justOpened || _justClosed)
            {
                return;
            }

            // Passes the options menu to HideMenuWithDelay as the menu to show next.
            HideMenuWithDelay(_optionsMenu);
        }

        /// <summary>
        /// Started from the rebinding callback; WaitForSeconds uses scaled time, so the screen
        /// stays up for one second of game time.
        /// </summary>
        public IEnumerator ShowSecretScreen()
        {
            _secretScreen.SetActive(true);

            yield return new WaitForSeconds(1f);

            _secretScreen.SetActive(false);
        }

        /// <summary>
        /// Returns true at the first of the thirteen checked keyboard actions whose effectivePath
        /// differs from its default path; effectivePath is the override when one is set, so an
        /// unchanged action compares equal. Example: if only Hide was rebound, eight checks pass
        /// and the ninth returns true. Actions not listed here never enable the reset button.
        /// </summary>
        private bool CheckOverridedKeys()
        {
            InputBinding currentBinding;
            
            // Move
            InputDeviceManager.Instance.GetKeyBinding(InputStatus.InputActions.MOVE, InputStatus.InputDevice.Keyboard, out currentBinding, out _);
            if (!currentBinding.effectivePath.Equals(currentBinding.path))
            {
                return true;
            }
            // Move up
            InputDeviceManager.Instance.GetKeyBinding(InputStatus.InputActions.MOVE_UP, InputStatus.InputDevice.Keyboard, out currentBinding, out _);
            if (!currentBinding.effectivePath.Equals(currentBinding.path))
            {
                return true;
            }
            // Move down
            InputDeviceManager.Instance.GetKeyBinding(InputStatus.InputActions.MOVE_DOWN, InputStatus.InputDevice.Keyboard, out currentBinding, out _);
            if (!currentBinding.effectivePath.Equals(currentBinding.path))
            {
                return true;
            }
            // Move left
            InputDeviceManager.Instance.GetKeyBinding(InputStatus.InputActions.MOVE_LEFT, InputStatus.InputDevice.Keyboard, out currentBinding, out _);
            if (!currentBinding.effectivePath.Equals(currentBinding.path))
            {
                return true;
            }
            // Move right
            InputDeviceManager.Instance.GetKeyBinding(InputStatus.InputActions.MOVE_RIGHT, InputStatus.InputDevice.Keyboard, out currentBinding, out _);
            if (!currentBinding.effectivePath.Equals(currentBinding.path))
            {
                return true;
            }
            
            // Jump
            InputDeviceManager.Instance.GetKeyBinding(InputStatus.InputActions.JUMP, InputStatus.InputDevice.Keyboard, out currentBinding, out _);
            if (!currentBinding.effectivePath.Equals(currentBinding.path))
            {
                return true;
            }
            // Activate
            InputDeviceManager.Instance.GetKeyBinding(InputStatus.InputActions.ACTIVATE, InputStatus.InputDevice.Keyboard, out currentBinding, out _);
            if (!currentBinding.effectivePath.Equals(currentBinding.path))
            {
                return true;
            }
            // Melee
            InputDeviceManager.Instance.GetKeyBinding(InputStatus.InputActions.MELEE, InputStatus.InputDevice.Keyboard, out currentBinding, out _);
            if (!currentBinding.effectivePath.Equals(currentBinding.path))
            {
                return true;
            }
            // Hide
            InputDeviceManager.Instance.GetKeyBinding(InputStatus.InputActions.HIDE, InputStatus.InputDevice.Keyboard, out currentBinding, out _);
            if (!currentBinding.effectivePath.Equals(currentBinding.path))
            {
                return true;
            }
            // Suicide
            InputDeviceManager.Instance.GetKeyBinding(InputStatus.InputActions.SUICIDE, InputStatus.InputDevice.Keyboard, out currentBinding, out _);
            if (!currentBinding.effectivePath.Equals(currentBinding.path))
            {
                return true;
            }
            // Free
            InputDeviceManager.Instance.GetKeyBinding(InputStatus.InputActions.FREE, InputStatus.InputDevice.Keyboard, out currentBinding, out _);
            if (!currentBinding.effectivePath.Equals(currentBinding.path))
            {
                return true;
            }
            // Equipment 1
            InputDeviceManager.Instance.GetKeyBinding(InputStatus.InputActions.EQUIPMENT_BUTTON_1, InputStatus.InputDevice.Keyboard, out currentBinding, out _);
            if (!currentBinding.effectivePath.Equals(currentBinding.path))
            {
                return true;
            }
            // Equipment 2
            InputDeviceManager.Instance.GetKeyBinding(InputStatus.InputActions.EQUIPMENT_BUTTON_2, InputStatus.InputDevice.Keyboard, out currentBinding, out _);
            if (!currentBinding.effectivePath.Equals(currentBinding.path))
            {
                return true;
            }

            // None of the listed actions is overridden.
            return false;
        }
    }
}
