/*
 * Tracks which kind of input hardware the player is using and keeps the cursor, the device-change
 * events and the "Player" action map bindings in step with it. At startup Awake takes a first
 * reading, and one frame later LateStart sets the initial input type and reloads saved bindings;
 * after that the InputSystem.onDeviceChange callback re-evaluates the type whenever hardware is
 * added or removed. Other code reports the last device actually used through LastInputDeviceUsed,
 * which classifies it by name and shows or hides the cursor. Three flags (normal, cutscene,
 * forced) are combined in one place to decide cursor visibility. The rebinding helpers read,
 * override and reset bindings on the shared VesperInputActions instance, matching bindings to
 * devices by substrings of their effective paths.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Serialization;
using System.Collections;
using System.Collections.Generic;
using System;

namespace SelveRa.EvbeLia
{
    /// <summary>
    /// Singleton MonoBehaviour that owns the VesperInputActions used for character input. Device
    /// classification here is name-based: a device counts as a given kind when its lowercased name
    /// contains an entry from one of the InputStatus name lists.
    /// </summary>
    public class InputDeviceManager : MonoBehaviour
    {
        /// <summary>
        /// Set by the first instance to reach Awake; later instances destroy their GameObject.
        /// </summary>
        public static InputDeviceManager Instance;

        /// <summary>
        /// The callback is kept in a field so that OnDestroy removes the same delegate it added;
        /// removing a freshly written lambda would not match the subscribed one and the handler
        /// would stay registered.
        /// </summary>
        private Action<InputDevice, InputDeviceChange> _deviceChange;

        /// <summary>
        /// Cursor textures applied by SetCursorBlack and SetCursorWhite; assigned in the inspector.
        /// </summary>
        [SerializeField] private Texture2D _cursorBlack;
        [SerializeField] private Texture2D _cursorWhite;

        /// <summary>
        /// Hotspot in texture pixels measured from the top-left corner, so the click point sits 32
        /// pixels right and 32 pixels down inside the cursor image.
        /// </summary>
        private readonly Vector2 _CURSOR_HOTSPOT = new Vector2(32, 32);

        #region -----FXManager----
        /// <summary>
        /// Found on the same GameObject or added in Awake, so it is non-null once Awake has run;
        /// LastInputDeviceUsed calls ResetVibration on it.
        /// </summary>
        private DeviceFXManager _deviceFXManager;
        public DeviceFXManager DeviceFXManager { get { return _deviceFXManager; } }
        #endregion -----FXManager----

        /// <summary>
        /// Category of the last device actually used, set only by LastInputDeviceUsed; a change in
        /// it raises UIEvents.ChangeInputDevice.
        /// </summary>
        public InputStatus.InputDevice CurrentInputDevice { get; private set; }
        /// <summary>
        /// Coarse Gamepad/Keyboard state derived from what is connected rather than what was last
        /// used; devices matched by InputStatus.StadiaNames are reported as Gamepad even when they
        /// are not in Gamepad.all.
        /// </summary>
        public InputStatus.InputType CurrentInputType { get; private set; }
        /// <summary>
        /// Raw device passed to LastInputDeviceUsed, kept alongside its derived category.
        /// </summary>
        public InputDevice CurrentHWInputDevice { get; private set; }

        /// <summary>
        /// Created in Awake; every binding lookup and override below works on this one instance, so
        /// overrides applied here are seen by all readers of this property.
        /// </summary>
        public VesperInputActions CharacterInputAction { get; private set; }

        /// <summary>
        /// Name of the action map that SetControlBindings, IsKeyAlreadyBinded and
        /// GetControlButtonFromKey search.
        /// </summary>
        private const string _PLAYER_MAP_NAME = "Player";

        /// <summary>
        /// Seconds, in unscaled time, that ForceCursorVisible keeps the cursor shown after its last
        /// call.
        /// </summary>
        private const float _FORCE_CURSOR_VISIBLE_TIME = 5f;
        public const float _FORCE_CURSOR_DISTANCE = 6000;
        public const float _FORCE_CURSOR_DELTATIME = 0.5f;

        /// <summary>
        /// The cursor is shown only when _cursorVisible and _cursorVisibleCutscene are both true,
        /// or when _forceCursorVisibile is true; see SetCursorVisibility.
        /// </summary>
        private bool _cursorVisible = false;
        private bool _cursorVisibleCutscene;
        private bool _forceCursorVisibile = false;
        private float _forceCursorVisibleTimer;

        /// <summary>
        /// Non-null while the force timer coroutine is running; ForceCursorVisible checks it so
        /// that repeated calls restart the timer instead of starting a second coroutine.
        /// </summary>
        private Coroutine _forceCursorVisibleCoroutine;

        /// <summary>
        /// Unity calls this before Start; the order inside matters because later methods expect the
        /// FX manager and the action asset to exist.
        /// </summary>
        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
            }
            else
            {
                Destroy(gameObject);
            }

            // Only logs and sets CurrentInputType; it raises no event, since listeners may not be
            // ready this early. The event-raising pass happens one frame later in LateStart.
            FirstCheckInputDevice();

            // Reuses an existing DeviceFXManager on this GameObject or adds one, so the property
            // is never left empty.
            if (!TryGetComponent(out _deviceFXManager))
                _deviceFXManager = gameObject.AddComponent<DeviceFXManager>();

            // Wraps DeviceChanged so the exact delegate instance can be stored and later
            // unsubscribed.
            _deviceChange = (device, change) => { DeviceChanged(device, change); };
            // The action asset is built before the device-change subscription, so a change
            // arriving afterwards can rely on it existing.
            CharacterInputAction = new VesperInputActions();
            InputSystem.onDeviceChange += _deviceChange;
        }

        /// <summary>
        /// Start cannot wait a frame itself, so the delayed setup runs in a coroutine.
        /// </summary>
        private void Start()
        {
            StartCoroutine(LateStart());
        }

        /// <summary>
        /// Unsubscribes the stored delegate; without this the static InputSystem event would keep
        /// calling into a destroyed component.
        /// </summary>
        private void OnDestroy()
        {
            InputSystem.onDeviceChange -= _deviceChange;
        }

        /// <summary>
        /// Initial setup delayed by one frame, so every object's Awake and Start for the first
        /// frame has run before the device event fires and GameManager.Instance is read in
        /// SetControlBindings.
        /// </summary>
        private IEnumerator LateStart()
        {
            yield return null;
            // Starts with no cutscene hiding, normal visibility on and no forced display; the
            // actual Cursor.visible value is next written by the first SetCursorVisibility call.
            _cursorVisibleCutscene = true;
            _cursorVisible = true;
            _forceCursorVisibile = false;
            // Raises the initial GameEvents.InputDeviceChange now that listeners exist.
            SetInputDevice();
            // Reapplies any saved rebinds over the asset defaults.
            SetControlBindings();
        }

        /// <summary>
        /// Re-evaluates the connected hardware and raises GameEvents.InputDeviceChange with the
        /// chosen device. Preference order: any device in Gamepad.all, then a device matched by
        /// InputStatus.StadiaNames, then keyboard, which is signalled by a null device.
        /// </summary>
        public void SetInputDevice()
        {
            // Gamepad.all counts only devices the Input System registers as gamepads; name-matched
            // devices are looked for separately below.
            if (Gamepad.all.Count < 1)
            {
                if (IsNonGamepadDeviceConnected())
                {
                    // A name-matched device is reported as the Gamepad type even though
                    // Gamepad.all is empty.
                    CurrentInputType = InputStatus.InputType.Gamepad;
                    GameEvents.InputDeviceChange.Trigger(GetCurrentNonGamepadDevice());
                }
                else
                {
                    CurrentInputType = InputStatus.InputType.Keyboard;
                    // Null tells listeners there is no controller and keyboard input is in use.
                    GameEvents.InputDeviceChange.Trigger(null);
                }
                
            }
            else
            {
                CurrentInputType = InputStatus.InputType.Gamepad;
                // With one or more gamepads, Gamepad.current is reported, which the Input System
                // sets to the most recently used or connected one.
                GameEvents.InputDeviceChange.Trigger(Gamepad.current);
            }
                
        }

        /// <summary>
        /// Restores saved rebinds for the "Player" map: all existing overrides are removed first,
        /// then each binding whose id appears in GameManager's saved dictionary gets that saved
        /// path. Bindings with no saved entry keep their default path, so calling this twice gives
        /// the same result.
        /// </summary>
        public void SetControlBindings()
        {
            IReadOnlyList<InputBinding> characterBindings;
            InputActionMap characterActionMap = CharacterInputAction.asset.FindActionMap(_PLAYER_MAP_NAME);
            characterBindings = characterActionMap.bindings;
            // Clearing first means a binding whose saved entry was dropped goes back to its
            // default instead of keeping a stale override.
            characterActionMap.RemoveAllBindingOverrides();

            for (int i = 0; i < characterBindings.Count; i++)
            {
                // The saved dictionary maps binding ids (Guid) to override paths; it is fetched on
                // every pass of the loop.
                Dictionary<Guid, string> inputsBinded = GameManager.Instance.GetInputBinding();

                string inputBinding;

                // Bindings are matched by their stable id rather than by index or path, so a saved
                // entry still finds its binding after its path has been overridden.
                if (inputsBinded.TryGetValue(characterBindings[i].id, out inputBinding))
                {
                    // The index i refers to the map's flattened binding list, the same list
                    // characterBindings was read from, so the override lands on the binding whose
                    // id matched. For example, if binding 3 has a saved path "<Keyboard>/e", only
                    // binding 3 changes.
                    characterActionMap.ApplyBindingOverride(i, new InputBinding { overridePath = inputBinding });
                }
            }
        }

        /// <summary>
        /// Same decision as SetInputDevice but with logging only and no event raised; used from
        /// Awake before listeners are guaranteed to be ready.
        /// </summary>
        private void FirstCheckInputDevice()
        {
            if(Gamepad.all.Count < 1)
            {
                if (IsNonGamepadDeviceConnected())
                {
                    Debug.Log("Starting input device: " + GetCurrentNonGamepadDevice().name);
                    CurrentInputType = InputStatus.InputType.Gamepad;
                }
                else
                {
                    Debug.Log("Starting input device: " + Keyboard.current.name);
                    CurrentInputType = InputStatus.InputType.Keyboard;
                }
            }
            else
            {
                Debug.Log("Starting input device: " + Gamepad.current.name);
                CurrentInputType = InputStatus.InputType.Gamepad;
            }
        }

        /// <summary>
        /// Handler for InputSystem.onDeviceChange. Arrivals switch straight to the arriving device
        /// when it is a gamepad or name-matched device, while departures rerun the full preference
        /// check, since the remaining hardware decides the new type.
        /// </summary>
        private void DeviceChanged(InputDevice inputDevice, InputDeviceChange inputDeviceChange)
        {
            Debug.Log("Device change: " + inputDevice.name + ": " + inputDeviceChange.ToString());

            switch (inputDeviceChange)
            {
                case InputDeviceChange.Added:
                case InputDeviceChange.Reconnected:
                case InputDeviceChange.Enabled:
                    // Keyboards, mice or other devices that are added are ignored here, so
                    // plugging in a keyboard while a gamepad is connected does not switch the type
                    // back to Keyboard.
                    if (inputDevice is Gamepad)
                    {
                        CurrentInputType = InputStatus.InputType.Gamepad;
                        GameEvents.InputDeviceChange.Trigger(inputDevice);
                    }
                    else if(IsANonGamepadDevice(inputDevice))
                    {
                        // A device matched by InputStatus.StadiaNames is treated like a gamepad
                        // even if the Input System does not class it as one.
                        CurrentInputType = InputStatus.InputType.Gamepad;
                        GameEvents.InputDeviceChange.Trigger(inputDevice);
                    }
                    
                    break;
                // SoftReset is grouped with removal, so it also triggers a full re-evaluation.
                case InputDeviceChange.Removed:
                case InputDeviceChange.Disabled:
                case InputDeviceChange.Disconnected:
                case InputDeviceChange.SoftReset:
                    // Same preference order as SetInputDevice: registered gamepads first, then
                    // name-matched devices, then keyboard with a null device.
                    if (Gamepad.all.Count >= 1)
                    {
                        CurrentInputType = InputStatus.InputType.Gamepad;
                        GameEvents.InputDeviceChange.Trigger(Gamepad.current);
                    }
                    else if (IsNonGamepadDeviceConnected())
                    {
                        CurrentInputType = InputStatus.InputType.Gamepad;
                        GameEvents.InputDeviceChange.Trigger(GetCurrentNonGamepadDevice());
                    }
                    else
                    {
                        CurrentInputType = InputStatus.InputType.Keyboard;
                        GameEvents.InputDeviceChange.Trigger(null);
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// True if any connected device's lowercased name contains any entry of
        /// InputStatus.StadiaNames, compared case-insensitively. Returns false when no devices are
        /// connected or the list is empty.
        /// </summary>
        private bool IsNonGamepadDeviceConnected()
        {
            for (int i = 0; i < InputSystem.devices.Count; i++)
            {
                foreach (string deviceName in InputStatus.StadiaNames)
                {
                    if (InputSystem.devices[i].name.ToLower().Contains(deviceName.ToLower()))
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Single-device form of the name check used by IsNonGamepadDeviceConnected.
        /// </summary>
        private bool IsANonGamepadDevice(InputDevice inputDevice)
        {  
            foreach (string deviceName in InputStatus.StadiaNames)
            {
                if (inputDevice.name.ToLower().Contains(deviceName.ToLower()))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the first device in InputSystem.devices order whose name matches an
        /// InputStatus.StadiaNames entry, or null when none does; callers check
        /// IsNonGamepadDeviceConnected first, so they receive a device.
        /// </summary>
        private InputDevice GetCurrentNonGamepadDevice()
        {
            for (int i = 0; i < InputSystem.devices.Count; i++)
            {
                foreach (string deviceName in InputStatus.StadiaNames)
                {
                    if (InputSystem.devices[i].name.ToLower().Contains(deviceName.ToLower()))
                        return InputSystem.devices[i];
                }
            }

            return null;
        }

        /// <summary>
        /// True when a registered gamepad or a name-matched device is present, the same test that
        /// sets CurrentInputType to Gamepad elsewhere.
        /// </summary>
        public bool IsGamepadConnected()
        {
            return Gamepad.all.Count > 0 || IsNonGamepadDeviceConnected();
        }

        /// <summary>
        /// Records the last device used, classifies it, and raises UIEvents.ChangeInputDevice only
        /// when the category changes; for example, switching between two devices that both resolve
        /// to Xbox raises nothing. A Keyboard category shows the cursor and stops vibration, and
        /// any other category hides it, subject to the cutscene and forced flags.
        /// </summary>
        public void LastInputDeviceUsed(InputDevice lastInputDevice)
        {
            CurrentHWInputDevice = lastInputDevice;
            InputStatus.InputDevice previousInputDevice = CurrentInputDevice;
            CurrentInputDevice = GetInputDeviceFromHWDevice(lastInputDevice);
            // The comparison runs on the category, not the raw device, so UI prompts refresh only
            // when their button style would actually change.
            if (CurrentInputDevice != previousInputDevice) UIEvents.ChangeInputDevice.Trigger();

            if (CurrentInputDevice == InputStatus.InputDevice.Keyboard)
            {
                _cursorVisible = true;
                // Vibration is reset when switching to keyboard so a rumble started on a
                // controller does not keep running.
                _deviceFXManager.ResetVibration();
            }
            else
            {
                _cursorVisible = false;
            }

            // Applies the new _cursorVisible together with the cutscene and forced flags.
            SetCursorVisibility();
        }

        /// <summary>
        /// Classifies a device by substring match of its lowercased name against the InputStatus
        /// name lists, checked in a fixed order where the first hit wins: keyboard, Xbox,
        /// PlayStation, SwitchPro, Switch, then the StadiaNames list. A name matching none falls
        /// back to the generic Gamepad category.
        /// </summary>
        public InputStatus.InputDevice GetInputDeviceFromHWDevice(InputDevice inputDevice)
        {
            for (int i = 0; i < InputStatus.KeyboardDeviceNames.Length; i++)
            {
                if (inputDevice.name.ToLower().Contains(InputStatus.KeyboardDeviceNames[i].ToLower()))
                    return InputStatus.InputDevice.Keyboard;
            }

            for (int i = 0; i < InputStatus.XboxDeviceNames.Length; i++)
            {
                if (inputDevice.name.ToLower().Contains(InputStatus.XboxDeviceNames[i].ToLower()))
                    return InputStatus.InputDevice.Xbox;
            }

            for (int i = 0; i < InputStatus.PlayStationDeviceNames.Length; i++)
            {
                if (inputDevice.name.ToLower().Contains(InputStatus.PlayStationDeviceNames[i].ToLower()))
                    return InputStatus.InputDevice.PS;
            }

            // SwitchProDeviceNames is checked before SwitchDeviceNames, so a name containing
            // entries from both lists resolves to SwitchPro.
            for (int i = 0; i < InputStatus.SwitchProDeviceNames.Length; i++)
            {
                if (inputDevice.name.ToLower().Contains(InputStatus.SwitchProDeviceNames[i].ToLower()))
                    return InputStatus.InputDevice.SwitchPro;
            }

            for (int i = 0; i < InputStatus.SwitchDeviceNames.Length; i++)
            {
                if (inputDevice.name.ToLower().Contains(InputStatus.SwitchDeviceNames[i].ToLower()))
                    return InputStatus.InputDevice.Switch;
            }

            for (int i = 0; i < InputStatus.StadiaNames.Length; i++)
            {
                if (inputDevice.name.ToLower().Contains(InputStatus.StadiaNames[i].ToLower()))
                    return InputStatus.InputDevice.Stadia;
            }

            // Fallback for any unrecognised device, including ones that match no list.
            return InputStatus.InputDevice.Gamepad;
        }

        /// <summary>
        /// Same substring test against InputStatus.MouseDeviceNames; true on the first match and
        /// false when none match.
        /// </summary>
        public bool IsMouse(InputDevice inputDevice)
        {
            for (int i = 0; i < InputStatus.MouseDeviceNames.Length; i++)
            {
                if (inputDevice.name.ToLower().Contains(InputStatus.MouseDeviceNames[i].ToLower()))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Single place where Cursor.visible is written. For example, with a keyboard in use during
        /// a cutscene, (true &amp;&amp; false) || false gives hidden, while ForceCursorVisible
        /// makes it shown regardless of the other two flags.
        /// </summary>
        private void SetCursorVisibility()
        {
            Cursor.visible = (_cursorVisible && _cursorVisibleCutscene) || _forceCursorVisibile;
        }

        /// <summary>
        /// CursorMode.ForceSoftware makes Unity draw the cursor itself, so the texture is used on
        /// every platform at its own size.
        /// </summary>
        public void SetCursorBlack()
        {
            Cursor.SetCursor(_cursorBlack, _CURSOR_HOTSPOT, CursorMode.ForceSoftware);
        }

        public void SetCursorWhite()
        {
            Cursor.SetCursor(_cursorWhite, _CURSOR_HOTSPOT, CursorMode.ForceSoftware);
        }

        /// <summary>
        /// Cutscene hiding overrides the keyboard visibility flag but not a forced display.
        /// </summary>
        public void HideCursorForCutscene()
        {
            _cursorVisibleCutscene = false;
            SetCursorVisibility();
        }

        public void ShowCursorAfterCutscene()
        {
            _cursorVisibleCutscene = true;
            SetCursorVisibility();
        }

        /// <summary>
        /// Reports the cutscene flag in inverted form, so true means the cursor is currently held
        /// hidden by a cutscene.
        /// </summary>
        public bool IsCursorHideForCutscene()
        {
            return !_cursorVisibleCutscene;
        }

        /// <summary>
        /// Shows the cursor for _FORCE_CURSOR_VISIBLE_TIME seconds after the latest call. Each call
        /// resets the timer to 0, so a call at 3 s into a running window keeps the cursor forced
        /// until 8 s.
        /// </summary>
        public void ForceCursorVisible()
        {
            _forceCursorVisibile = true;
            // Resetting the shared timer is what extends an already running window; the running
            // coroutine reads this same field.
            _forceCursorVisibleTimer = 0;
            SetCursorVisibility();

            // Only one timer coroutine runs at a time; a call made while it runs just resets the
            // timer it is counting.
            if(_forceCursorVisibleCoroutine == null)
                _forceCursorVisibleCoroutine = StartCoroutine(CheckForceCursorVisibileTimer());
        }

        /// <summary>
        /// Counts up the shared timer once per frame and clears the forced flag when it reaches the
        /// limit, then clears its own handle so the next ForceCursorVisible starts a new coroutine.
        /// </summary>
        private IEnumerator CheckForceCursorVisibileTimer()
        {
            while(_forceCursorVisibleTimer < _FORCE_CURSOR_VISIBLE_TIME)
            {
                // Unscaled time keeps the countdown running while Time.timeScale is 0, for example
                // in a paused menu.
                _forceCursorVisibleTimer += Time.unscaledDeltaTime;
                yield return null;
            }

            // Dropping the flag hands cursor visibility back to the normal and cutscene flags.
            _forceCursorVisibile = false;
            _forceCursorVisibleCoroutine = null;
            SetCursorVisibility();
        }

        /// <summary>
        /// Removes overrides from every action map of the asset for bindings that belong to the
        /// given device category, restoring their default paths; bindings of other devices keep
        /// their overrides.
        /// </summary>
        public void ResetKeyBindings(InputStatus.InputDevice inputDevice)
        {
            List<InputBinding> compositeBindings = new List<InputBinding>();

            foreach (InputActionMap actionMap in CharacterInputAction.asset.actionMaps)
            {
                // The list is rebuilt for each map because RemoveBindingOverrides acts only on the
                // map it is called on.
                compositeBindings.Clear();

                //Buscamos todos los controles que sean de mando si el dispositivo que pasamos es un mando, lo mismo para teclado
                foreach (InputBinding binding in actionMap.bindings)
                {
                    // InputStatus.InputDevicePath gives the path fragments that identify bindings
                    // for this device category.
                    foreach (string path in InputStatus.InputDevicePath[inputDevice])
                    {
                        // Composite parent entries are skipped and only their parts are collected.
                        // A binding is added once for each path fragment it contains.
                        if (!binding.isComposite && binding.effectivePath.ToLower().Contains(path))
                            compositeBindings.Add(binding);
                    }
                }

                // Overrides are removed by matching these binding values against the map's
                // bindings.
                actionMap.RemoveBindingOverrides(compositeBindings);
            }
        }

        /// <summary>
        /// Checks whether keyPath is already used by a binding in the "Player" map other than the
        /// one being rebound. Only the first binding whose effective path matches keyPath is
        /// considered: false if it is the target's own binding (the same direction part for the
        /// MOVE_* actions, or any binding of the same InputAction otherwise), true for any other
        /// binding, and false if nothing matches. For example, rebinding MOVE_UP to a key already
        /// on Jump returns true.
        /// </summary>
        public bool IsKeyAlreadyBinded(InputStatus.InputActions action, InputStatus.InputDevice inputDevice, string keyPath)
        {
            foreach (InputBinding inputBinding in CharacterInputAction.asset.FindActionMap(_PLAYER_MAP_NAME).bindings)
            {
                // Paths are compared case-insensitively, with trigger-button aliases folded
                // together by CompareButtonsPath.
                if (CompareButtonsPath(keyPath, inputBinding.effectivePath))
                {
                    // For a direction, only the matching named part of the Move composite counts
                    // as "itself"; the same key on another direction part counts as taken.
                    if (action == InputStatus.InputActions.MOVE_UP && !inputBinding.isComposite && inputBinding.isPartOfComposite && inputBinding.name.Equals("up"))
                    {
                        return false;
                    }
                    else if (action == InputStatus.InputActions.MOVE_DOWN && !inputBinding.isComposite && inputBinding.isPartOfComposite && inputBinding.name.Equals("down"))
                    {
                        return false;
                    }
                    else if (action == InputStatus.InputActions.MOVE_LEFT && !inputBinding.isComposite && inputBinding.isPartOfComposite && inputBinding.name.Equals("left"))
                    {
                        return false;
                    }
                    else if (action == InputStatus.InputActions.MOVE_RIGHT && !inputBinding.isComposite && inputBinding.isPartOfComposite && inputBinding.name.Equals("right"))
                    {
                        return false;
                    }
                    else if (action != InputStatus.InputActions.MOVE_UP && action != InputStatus.InputActions.MOVE_DOWN
                        && action != InputStatus.InputActions.MOVE_LEFT && action != InputStatus.InputActions.MOVE_RIGHT)
                    {
                        // For non-move actions the binding's action is compared by name with the
                        // InputAction resolved for this action and device, so for AIM the device
                        // chooses between AimPosition and AimDirection.
                        if(inputBinding.action.Equals(GetInputActionFromControlButtons(action, inputDevice).name))
                            return false;
                    }

                    // Reached when the matching binding belongs to some other action or direction,
                    // so the key is reported as taken.
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Reverse lookup from a key path to the game action it drives in the "Player" map; the
        /// first matching binding that maps to a known action wins. Returns NONE when no binding
        /// matches or the matching bindings belong to actions not handled here.
        /// </summary>
        public InputStatus.InputActions GetControlButtonFromKey(string keyPath)
        {
            foreach (InputBinding inputBinding in CharacterInputAction.asset.FindActionMap(_PLAYER_MAP_NAME).bindings)
            {
                if (CompareButtonsPath(keyPath, inputBinding.effectivePath))
                {
                    if (inputBinding.action.Equals(CharacterInputAction.Player.Move.name))
                    {
                        // The composite parent never matches a key path in a useful way, so it is
                        // skipped and the search continues.
                        if (inputBinding.isComposite)
                            continue;
                        else if (inputBinding.isPartOfComposite)
                        {
                            // Part names are compared lowercased, so "Up" and "up" both give
                            // MOVE_UP.
                            if (inputBinding.name.ToLower().Equals("up"))
                                return InputStatus.InputActions.MOVE_UP;
                            else if (inputBinding.name.ToLower().Equals("down"))
                                return InputStatus.InputActions.MOVE_DOWN;
                            else if (inputBinding.name.ToLower().Equals("left"))
                                return InputStatus.InputActions.MOVE_LEFT;
                            else if (inputBinding.name.ToLower().Equals("right"))
                                return InputStatus.InputActions.MOVE_RIGHT;
                        }

                        // A Move binding that is not a named direction part, such as a stick bound
                        // directly, is reported as plain MOVE.
                        return InputStatus.InputActions.MOVE;
                    }
                    else if (inputBinding.action.Equals(CharacterInputAction.Player.AimDirection.name)
                        || inputBinding.action.Equals(CharacterInputAction.Player.AimPosition.name))
                    {
                        // Both aim actions report as the single AIM entry, matching how
                        // GetInputActionFromControlButtons splits AIM by device.
                        return InputStatus.InputActions.AIM;
                    }
                    else if (inputBinding.action.Equals(CharacterInputAction.Player.Jump.name))
                    {
                        return InputStatus.InputActions.JUMP;
                    }
                    else if (inputBinding.action.Equals(CharacterInputAction.Player.Activate.name))
                    {
                        return InputStatus.InputActions.ACTIVATE;
                    }
                    else if (inputBinding.action.Equals(CharacterInputAction.Player.Melee.name))
                    {
                        return InputStatus.InputActions.MELEE;
                    }
                    else if (inputBinding.action.Equals(CharacterInputAction.Player.Hide.name))
                    {
                        return InputStatus.InputActions.HIDE;
                    }
                    else if (inputBinding.action.Equals(CharacterInputAction.Player.SlowDown.name))
                    {
                        return InputStatus.InputActions.SLOW_DOWN;
                    }
                    else if (inputBinding.action.Equals(CharacterInputAction.Player.Free.name))
                    {
                        return InputStatus.InputActions.FREE;
                    }
                    else if (inputBinding.action.Equals(CharacterInputAction.Player.Suicide.name))
                    {
                        return InputStatus.InputActions.SUICIDE;
                    }
                    else if (inputBinding.action.Equals(CharacterInputAction.Player.EquipmentButton1.name))
                    {
                        return InputStatus.InputActions.EQUIPMENT_BUTTON_1;
                    }
                    else if (inputBinding.action.Equals(CharacterInputAction.Player.EquipmentButton2.name))
                    {
                        return InputStatus.InputActions.EQUIPMENT_BUTTON_2;
                    }
                }
            }

            // Also reached when the matching bindings belong to an action with no branch above,
            // since those fall through the if-chain and the loop moves on.
            return InputStatus.InputActions.NONE;
        }

        /// <summary>
        /// Overrides every binding of the chosen action that belongs to the given device category
        /// with the new path. Action and device select the bindings; path is applied as the
        /// override path. MOVE, AIM and any action without a branch here change nothing.
        /// </summary>
        public void BindNewKeyToAction(InputStatus.InputActions action, InputStatus.InputDevice inputDevice, string path)
        {
            //Nos guardamos el path del DPad del mando
            InputStatus.DeviceDPadName.TryGetValue(inputDevice, out string dPadName);
            // dPadName stays null when the device has no entry in InputStatus.DeviceDPadName,
            // which turns off the d-pad exclusion below.
            IReadOnlyList<InputBinding> inputBindingList;
            InputBinding inputBinding;
            VesperInputActions.PlayerActions playerActions;

            // The four direction branches override parts of the Move composite and differ only in
            // the part name they match.
            if (action == InputStatus.InputActions.MOVE_UP)
            {
                playerActions = CharacterInputAction.Player;
                inputBindingList = playerActions.Move.bindings;

                for (int i = 0; i < inputBindingList.Count; i++)
                {
                    inputBinding = inputBindingList[i];

                    foreach (string deviceName in InputStatus.InputDevicePath[inputDevice])
                    {
                        // Keeps only composite parts, and skips any whose path contains the d-pad
                        // name, so d-pad directions keep their fixed binding while the other
                        // directions are remapped.
                        if (!inputBinding.isComposite && inputBinding.isPartOfComposite && (dPadName == null || !inputBinding.effectivePath.ToLower().Contains(dPadName)))
                        {
                            if (inputBinding.effectivePath.ToLower().Contains(deviceName)
                                && inputBinding.name != null
                                && inputBinding.name.Equals("up"))
                            {
                                // ApplyBindingOverride with an index counts within the Move
                                // action's own bindings, the same list that produced i.
                                CharacterInputAction.Player.Move.ApplyBindingOverride(i, path);

                                // This break leaves only the inner path-fragment loop, so the
                                // outer loop goes on and every matching "up" part for this device
                                // is overridden, not just the first.
                                break;
                            }
                        }
                    }
                }
            }
            else if (action == InputStatus.InputActions.MOVE_LEFT)
            {
                playerActions = CharacterInputAction.Player;
                inputBindingList = playerActions.Move.bindings;

                for (int i = 0; i < inputBindingList.Count; i++)
                {
                    inputBinding = inputBindingList[i];

                    foreach (string deviceName in InputStatus.InputDevicePath[inputDevice])
                    {
                        if (!inputBinding.isComposite && inputBinding.isPartOfComposite && (dPadName == null || !inputBinding.effectivePath.ToLower().Contains(dPadName)))
                        {
                            if (inputBinding.effectivePath.ToLower().Contains(deviceName)
                                && inputBinding.name != null
                                && inputBinding.name.Equals("left"))
                            {
                                CharacterInputAction.Player.Move.ApplyBindingOverride(i, path);

                                break;
                            }
                        }
                    }
                }
            }
            else if (action == InputStatus.InputActions.MOVE_RIGHT)
            {
                playerActions = CharacterInputAction.Player;
                inputBindingList = playerActions.Move.bindings;

                for (int i = 0; i < inputBindingList.Count; i++)
                {
                    inputBinding = inputBindingList[i];

                    foreach (string deviceName in InputStatus.InputDevicePath[inputDevice])
                    {
                        if (!inputBinding.isComposite && inputBinding.isPartOfComposite && (dPadName == null || !inputBinding.effectivePath.ToLower().Contains(dPadName)))
                        {
                            if (inputBinding.effectivePath.ToLower().Contains(deviceName)
                                && inputBinding.name != null
                                && inputBinding.name.Equals("right"))
                            {
                                CharacterInputAction.Player.Move.ApplyBindingOverride(i, path);

                                break;
                            }
                        }
                    }
                }
            }
            else if (action == InputStatus.InputActions.MOVE_DOWN)
            {
                playerActions = CharacterInputAction.Player;
                inputBindingList = playerActions.Move.bindings;

                for (int i = 0; i < inputBindingList.Count; i++)
                {
                    inputBinding = inputBindingList[i];

                    foreach (string deviceName in InputStatus.InputDevicePath[inputDevice])
                    {
                        if (!inputBinding.isComposite && inputBinding.isPartOfComposite && (dPadName == null || !inputBinding.effectivePath.ToLower().Contains(dPadName)))
                        {
                            if (inputBinding.effectivePath.ToLower().Contains(deviceName)
                                && inputBinding.name != null
                                && inputBinding.name.Equals("down"))
                            {
                                CharacterInputAction.Player.Move.ApplyBindingOverride(i, path);

                                break;
                            }
                        }
                    }
                }
            }
            else if (action == InputStatus.InputActions.JUMP)
            {
                playerActions = CharacterInputAction.Player;
                inputBindingList = playerActions.Jump.bindings;

                for (int i = 0; i < inputBindingList.Count; i++)
                {
                    inputBinding = inputBindingList[i];

                    foreach (string deviceName in InputStatus.InputDevicePath[inputDevice])
                    {
                        // Non-composite bindings whose path contains one of the device's path
                        // fragments are the ones remapped; the same pattern repeats for each
                        // button action below.
                        if (!inputBinding.isComposite && inputBinding.effectivePath.ToLower().Contains(deviceName))
                        {
                            // As with Move, the index is relative to this action's binding list,
                            // and the outer loop continues, so every binding of this device on the
                            // action takes the new path.
                            CharacterInputAction.Player.Jump.ApplyBindingOverride(i, path);

                            break;
                        }
                    }
                }
            }
            else if (action == InputStatus.InputActions.ACTIVATE)
            {
                playerActions = CharacterInputAction.Player;
                inputBindingList = playerActions.Activate.bindings;

                for (int i = 0; i < inputBindingList.Count; i++)
                {
                    inputBinding = inputBindingList[i];

                    foreach (string deviceName in InputStatus.InputDevicePath[inputDevice])
                    {
                        if (!inputBinding.isComposite && inputBinding.effectivePath.ToLower().Contains(deviceName))
                        {
                            CharacterInputAction.Player.Activate.ApplyBindingOverride(i, path);

                            break;
                        }
                    }
                }
            }
            else if (action == InputStatus.InputActions.MELEE)
            {
                playerActions = CharacterInputAction.Player;
                inputBindingList = playerActions.Melee.bindings;

                for (int i = 0; i < inputBindingList.Count; i++)
                {
                    inputBinding = inputBindingList[i];

                    foreach (string deviceName in InputStatus.InputDevicePath[inputDevice])
                    {
                        if (!inputBinding.isComposite && inputBinding.effectivePath.ToLower().Contains(deviceName))
                        {
                            CharacterInputAction.Player.Melee.ApplyBindingOverride(i, path);

                            break;
                        }
                    }
                }
            }
            else if (action == InputStatus.InputActions.HIDE)
            {
                playerActions = CharacterInputAction.Player;
                inputBindingList = playerActions.Hide.bindings;

                for (int i = 0; i < inputBindingList.Count; i++)
                {
                    inputBinding = inputBindingList[i];

                    foreach (string deviceName in InputStatus.InputDevicePath[inputDevice])
                    {
                        if (!inputBinding.isComposite && inputBinding.effectivePath.ToLower().Contains(deviceName))
                        {
                            CharacterInputAction.Player.Hide.ApplyBindingOverride(i, path);

                            break;
                        }
                    }
                }
            }
            else if (action == InputStatus.InputActions.FREE)
            {
                playerActions = CharacterInputAction.Player;
                inputBindingList = playerActions.Free.bindings;

                for (int i = 0; i < inputBindingList.Count; i++)
                {
                    inputBinding = inputBindingList[i];

                    foreach (string deviceName in InputStatus.InputDevicePath[inputDevice])
                    {
                        if (!inputBinding.isComposite && inputBinding.effectivePath.ToLower().Contains(deviceName))
                        {
                            CharacterInputAction.Player.Free.ApplyBindingOverride(i, path);

                            break;
                        }
                    }
                }
            }
            else if (action == InputStatus.InputActions.SUICIDE)
            {
                playerActions = CharacterInputAction.Player;
                inputBindingList = playerActions.Suicide.bindings;

                for (int i = 0; i < inputBindingList.Count; i++)
                {
                    inputBinding = inputBindingList[i];

                    foreach (string deviceName in InputStatus.InputDevicePath[inputDevice])
                    {
                        if (!inputBinding.isComposite && inputBinding.effectivePath.ToLower().Contains(deviceName))
                        {
                            CharacterInputAction.Player.Suicide.ApplyBindingOverride(i, path);

                            break;
                        }
                    }
                }
            }
            else if (action == InputStatus.InputActions.SLOW_DOWN)
            {
                playerActions = CharacterInputAction.Player;
                inputBindingList = playerActions.SlowDown.bindings;

                for (int i = 0; i < inputBindingList.Count; i++)
                {
                    inputBinding = inputBindingList[i];

                    foreach (string deviceName in InputStatus.InputDevicePath[inputDevice])
                    {
                        if (!inputBinding.isComposite && inputBinding.effectivePath.ToLower().Contains(deviceName))
                        {
                            CharacterInputAction.Player.SlowDown.ApplyBindingOverride(i, path);

                            break;
                        }
                    }
                }
            }
            else if (action == InputStatus.InputActions.EQUIPMENT_BUTTON_1)
            {
                playerActions = CharacterInputAction.Player;
                inputBindingList = playerActions.EquipmentButton1.bindings;

                for (int i = 0; i < inputBindingList.Count; i++)
                {
                    inputBinding = inputBindingList[i];

                    foreach (string deviceName in InputStatus.InputDevicePath[inputDevice])
                    {
                        if (!inputBinding.isComposite && inputBinding.effectivePath.ToLower().Contains(deviceName))
                        {
                            CharacterInputAction.Player.EquipmentButton1.ApplyBindingOverride(i, path);

                            break;
                        }
                    }
                }
            }
            else if (action == InputStatus.InputActions.EQUIPMENT_BUTTON_2)
            {
                playerActions = CharacterInputAction.Player;
                inputBindingList = playerActions.EquipmentButton2.bindings;

                for (int i = 0; i < inputBindingList.Count; i++)
                {
                    inputBinding = inputBindingList[i];

                    foreach (string deviceName in InputStatus.InputDevicePath[inputDevice])
                    {
                        if (!inputBinding.isComposite && inputBinding.effectivePath.ToLower().Contains(deviceName))
                        {
                            CharacterInputAction.Player.EquipmentButton2.ApplyBindingOverride(i, path);

                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Finds the first binding of an action that belongs to the given device and returns the
        /// part of its effective path after the first "/", for example "space" from
        /// "&lt;Keyboard&gt;/space". If the path has no "/", IndexOf gives -1 and the whole path is
        /// returned. binding receives the matched binding, and isMouse is true when the path
        /// fragment that matched is "mouse". With no match the result is null, binding is default
        /// and isMouse is false.
        /// </summary>
        public string GetKeyBinding(InputStatus.InputActions action, InputStatus.InputDevice inputDevice, out InputBinding binding, out bool isMouse)
        {
            string bindingKey;

            // As in BindNewKeyToAction, a missing entry leaves dPadName null so no bindings are
            // excluded.
            InputStatus.DeviceDPadName.TryGetValue(inputDevice, out string dPadName);

            // MOVE accepts any non-composite Move binding, part or not, except d-pad ones, and
            // returns the first found in binding order.
            if(action == InputStatus.InputActions.MOVE)
            {
                foreach (InputBinding inputBinding in CharacterInputAction.Player.Move.bindings)
                {
                    foreach (string deviceName in InputStatus.InputDevicePath[inputDevice])
                    {
                        // isMouse is written for every fragment tried, but it is only meaningful
                        // on the return path, where it describes the fragment that matched.
                        isMouse = deviceName.Equals("mouse");
                        if (!inputBinding.isComposite && (dPadName == null || !inputBinding.effectivePath.ToLower().Contains(dPadName)))
                        {
                            if (inputBinding.effectivePath.ToLower().Contains(deviceName))
                            {
                                // Strips the device prefix so the caller gets the control name;
                                // the full path remains available through binding.
                                bindingKey = inputBinding.effectivePath.Substring(inputBinding.effectivePath.IndexOf("/") + 1);

                                binding = inputBinding;

                                return bindingKey;
                            }
                        }
                    }
                }
            }
            else if (action == InputStatus.InputActions.MOVE_UP)
            {
                foreach (InputBinding inputBinding in CharacterInputAction.Player.Move.bindings)
                {
                    foreach (string deviceName in InputStatus.InputDevicePath[inputDevice])
                    {
                        isMouse = deviceName.Equals("mouse");

                        if (!inputBinding.isComposite && inputBinding.isPartOfComposite && (dPadName == null || !inputBinding.effectivePath.ToLower().Contains(dPadName)))
                        {
                            if (inputBinding.effectivePath.ToLower().Contains(deviceName)
                                && inputBinding.name != null
                                && inputBinding.name.Equals("up"))
                            {
                                bindingKey = inputBinding.effectivePath.Substring(inputBinding.effectivePath.IndexOf("/") + 1);

                                binding = inputBinding;

                                return bindingKey;
                            }
                        }
                    }
                }
            }
            else if (action == InputStatus.InputActions.MOVE_LEFT)
            {
                foreach (InputBinding inputBinding in CharacterInputAction.Player.Move.bindings)
                {
                    foreach (string deviceName in InputStatus.InputDevicePath[inputDevice])
                    {
                        isMouse = deviceName.Equals("mouse");

                        if (!inputBinding.isComposite && inputBinding.isPartOfComposite && (dPadName == null || !inputBinding.effectivePath.ToLower().Contains(dPadName)))
                        {
                            if (inputBinding.effectivePath.ToLower().Contains(deviceName)
                                && inputBinding.name != null
                                && inputBinding.name.Equals("left"))
                            {
                                bindingKey = inputBinding.effectivePath.Substring(inputBinding.effectivePath.IndexOf("/") + 1);

                                binding = inputBinding;

                                return bindingKey;
                            }
                        }
                    }
                }
            }
            else if (action == InputStatus.InputActions.MOVE_RIGHT)
            {
                foreach (InputBinding inputBinding in CharacterInputAction.Player.Move.bindings)
                {
                    foreach (string deviceName in InputStatus.InputDevicePath[inputDevice])
                    {
                        isMouse = deviceName.Equals("mouse");

                        if (!inputBinding.isComposite && inputBinding.isPartOfComposite && (dPadName == null || !inputBinding.effectivePath.ToLower().Contains(dPadName)))
                        {
                            if (inputBinding.effectivePath.ToLower().Contains(deviceName)
                                && inputBinding.name != null
                                && inputBinding.name.Equals("right"))
                            {
                                bindingKey = inputBinding.effectivePath.Substring(inputBinding.effectivePath.IndexOf("/") + 1);

                                binding = inputBinding;

                                return bindingKey;
                            }
                        }
                    }
                }
            }
            else if (action == InputStatus.InputActions.MOVE_DOWN)
            {
                foreach (InputBinding inputBinding in CharacterInputAction.Player.Move.bindings)
                {
                    foreach (string deviceName in InputStatus.InputDevicePath[inputDevice])
                    {
                        isMouse = deviceName.Equals("mouse");

                        if (!inputBinding.isComposite && inputBinding.isPartOfComposite && (dPadName == null || !inputBinding.effectivePath.ToLower().Contains(dPadName)))
                        {
                            if (inputBinding.effectivePath.ToLower().Contains(deviceName)
                                && inputBinding.name != null
                                && inputBinding.name.Equals("down"))
                            {
                                bindingKey = inputBinding.effectivePath.Substring(inputBinding.effectivePath.IndexOf("/") + 1);

                                binding = inputBinding;

                                return bindingKey;
                            }
                        }
                    }
                }
            }
            else if (action == InputStatus.InputActions.AIM)
            {
                // AIM reads AimPosition for keyboard and AimDirection for every other device, the
                // same split as GetInputActionFromControlButtons.
                if(inputDevice == InputStatus.InputDevice.Keyboard)
                {
                    foreach (InputBinding inputBinding in CharacterInputAction.Player.AimPosition.bindings)
                    {
                        foreach (string deviceName in InputStatus.InputDevicePath[inputDevice])
                        {
                            isMouse = deviceName.Equals("mouse");

                            if (!inputBinding.isComposite && inputBinding.effectivePath.ToLower().Contains(deviceName))
                            {
                                bindingKey = inputBinding.effectivePath.Substring(inputBinding.effectivePath.IndexOf("/") + 1);

                                binding = inputBinding;

                                return bindingKey;
                            }
                        }
                    }
                }
                else if(inputDevice == InputStatus.InputDevice.Stadia)
                {
                    // For the Stadia device category, composite AimDirection bindings are accepted
                    // as well as plain ones.
                    foreach (InputBinding inputBinding in CharacterInputAction.Player.AimDirection.bindings)
                    {
                        foreach (string deviceName in InputStatus.InputDevicePath[inputDevice])
                        {
                            isMouse = deviceName.Equals("mouse");
                        
                            // Unlike the other branches, the device test here does not exclude
                            // composite bindings first, so a composite entry whose path contains a
                            // device fragment can match.
                            if (inputBinding.effectivePath.ToLower().Contains(deviceName))
                            {                            
                                if (!inputBinding.isComposite)
                                {
                                    bindingKey = inputBinding.effectivePath.Substring(inputBinding.effectivePath.IndexOf("/") + 1);

                                }
                                else
                                {
                                    // A composite match has no single control to name, so the
                                    // fixed key "rstick" is returned in its place.
                                    bindingKey = "rstick";
                                }

                                binding = inputBinding;

                                return bindingKey;
                            }
                        }
                    }
                }
                else
                {
                    // Other gamepads accept only non-composite AimDirection bindings.
                    foreach (InputBinding inputBinding in CharacterInputAction.Player.AimDirection.bindings)
                    {
                        foreach (string deviceName in InputStatus.InputDevicePath[inputDevice])
                        {
                            isMouse = deviceName.Equals("mouse");

                            if (!inputBinding.isComposite && inputBinding.effectivePath.ToLower().Contains(deviceName))
                            {
                                bindingKey = inputBinding.effectivePath.Substring(inputBinding.effectivePath.IndexOf("/") + 1);

                                binding = inputBinding;

                                return bindingKey;
                            }
                        }
                    }
                }             
            }
            else if(action == InputStatus.InputActions.JUMP)
            {
                foreach (InputBinding inputBinding in CharacterInputAction.Player.Jump.bindings)
                {
                    foreach (string deviceName in InputStatus.InputDevicePath[inputDevice])
                    {
                        isMouse = deviceName.Equals("mouse");

                        if (!inputBinding.isComposite && inputBinding.effectivePath.ToLower().Contains(deviceName))
                        {
                            bindingKey = inputBinding.effectivePath.Substring(inputBinding.effectivePath.IndexOf("/") + 1);

                            binding = inputBinding;

                            return bindingKey;
                        }
                    }
                }
            }
            else if(action == InputStatus.InputActions.ACTIVATE)
            {
                foreach (InputBinding inputBinding in CharacterInputAction.Player.Activate.bindings)
                {
                    foreach (string deviceName in InputStatus.InputDevicePath[inputDevice])
                    {
                        isMouse = deviceName.Equals("mouse");

                        if (!inputBinding.isComposite && inputBinding.effectivePath.ToLower().Contains(deviceName))
                        {
                            bindingKey = inputBinding.effectivePath.Substring(inputBinding.effectivePath.IndexOf("/") + 1);

                            binding = inputBinding;

                            return bindingKey;
                        }
                    }
                }
            }
            else if (action == InputStatus.InputActions.MELEE)
            {
                foreach (InputBinding inputBinding in CharacterInputAction.Player.Melee.bindings)
                {
                    foreach (string deviceName in InputStatus.InputDevicePath[inputDevice])
                    {
                        isMouse = deviceName.Equals("mouse");

                        if (!inputBinding.isComposite && inputBinding.effectivePath.ToLower().Contains(deviceName))
                        {
                            bindingKey = inputBinding.effectivePath.Substring(inputBinding.effectivePath.IndexOf("/") + 1);

                            binding = inputBinding;

                            return bindingKey;
                        }
                    }
                }
            }
            else if (action == InputStatus.InputActions.HIDE)
            {
                foreach (InputBinding inputBinding in CharacterInputAction.Player.Hide.bindings)
                {
                    foreach (string deviceName in InputStatus.InputDevicePath[inputDevice])
                    {
                        isMouse = deviceName.Equals("mouse");

                        if (!inputBinding.isComposite && inputBinding.effectivePath.ToLower().Contains(deviceName))
                        {
                            bindingKey = inputBinding.effectivePath.Substring(inputBinding.effectivePath.IndexOf("/") + 1);

                            binding = inputBinding;

                            return bindingKey;
                        }
                    }
                }
            }
            else if (action == InputStatus.InputActions.FREE)
            {
                foreach (InputBinding inputBinding in CharacterInputAction.Player.Free.bindings)
                {
                    foreach (string deviceName in InputStatus.InputDevicePath[inputDevice])
                    {
                        isMouse = deviceName.Equals("mouse");

                        if (!inputBinding.isComposite && inputBinding.effectivePath.ToLower().Contains(deviceName))
                        {
                            bindingKey = inputBinding.effectivePath.Substring(inputBinding.effectivePath.IndexOf("/") + 1);

                            binding = inputBinding;

                            return bindingKey;
                        }
                    }
                }
            }
            else if (action == InputStatus.InputActions.SUICIDE)
            {
                foreach (InputBinding inputBinding in CharacterInputAction.Player.Suicide.bindings)
                {
                    foreach (string deviceName in InputStatus.InputDevicePath[inputDevice])
                    {
                        isMouse = deviceName.Equals("mouse");

                        if (!inputBinding.isComposite && inputBinding.effectivePath.ToLower().Contains(deviceName))
                        {
                            bindingKey = inputBinding.effectivePath.Substring(inputBinding.effectivePath.IndexOf("/") + 1);

                            binding = inputBinding;

                            return bindingKey;
                        }
                    }
                }
            }
            else if (action == InputStatus.InputActions.SLOW_DOWN)
            {
                foreach (InputBinding inputBinding in CharacterInputAction.Player.SlowDown.bindings)
                {
                    foreach (string deviceName in InputStatus.InputDevicePath[inputDevice])
                    {
                        isMouse = deviceName.Equals("mouse");

                        if (!inputBinding.isComposite && inputBinding.effectivePath.ToLower().Contains(deviceName))
                        {
                            bindingKey = inputBinding.effectivePath.Substring(inputBinding.effectivePath.IndexOf("/") + 1);

                            binding = inputBinding;

                            return bindingKey;
                        }
                    }
                }
            }
            else if (action == InputStatus.InputActions.EQUIPMENT_BUTTON_1)
            {
                foreach (InputBinding inputBinding in CharacterInputAction.Player.EquipmentButton1.bindings)
                {
                    foreach (string deviceName in InputStatus.InputDevicePath[inputDevice])
                    {
                        isMouse = deviceName.Equals("mouse");

                        if (!inputBinding.isComposite && inputBinding.effectivePath.ToLower().Contains(deviceName))
                        {
                            bindingKey = inputBinding.effectivePath.Substring(inputBinding.effectivePath.IndexOf("/") + 1);

                            binding = inputBinding;

                            return bindingKey;
                        }
                    }
                }
            }
            else if (action == InputStatus.InputActions.EQUIPMENT_BUTTON_2)
            {
                foreach (InputBinding inputBinding in CharacterInputAction.Player.EquipmentButton2.bindings)
                {
                    foreach (string deviceName in InputStatus.InputDevicePath[inputDevice])
                    {
                        isMouse = deviceName.Equals("mouse");

                        if (!inputBinding.isComposite && inputBinding.effectivePath.ToLower().Contains(deviceName))
                        {
                            bindingKey = inputBinding.effectivePath.Substring(inputBinding.effectivePath.IndexOf("/") + 1);

                            binding = inputBinding;

                            return bindingKey;
                        }
                    }
                }
            }
            else if (action == InputStatus.InputActions.CANCEL_REBINDING)
            {
                // CANCEL_REBINDING is readable here even though BindNewKeyToAction has no branch
                // to change it.
                foreach (InputBinding inputBinding in CharacterInputAction.Player.CancelRebinding.bindings)
                {
                    foreach (string deviceName in InputStatus.InputDevicePath[inputDevice])
                    {
                        isMouse = deviceName.Equals("mouse");

                        if (!inputBinding.isComposite && inputBinding.effectivePath.ToLower().Contains(deviceName))
                        {
                            bindingKey = inputBinding.effectivePath.Substring(inputBinding.effectivePath.IndexOf("/") + 1);

                            binding = inputBinding;

                            return bindingKey;
                        }
                    }
                }
            }

            // Fallback for no match or an action without a branch; callers must handle the null
            // key.
            binding = new InputBinding();
            isMouse = false;
            return null;
        }

        /// <summary>
        /// UI-map counterpart of GetKeyBinding, with the same prefix stripping, isMouse rule and
        /// null/default result when nothing matches.
        /// </summary>
        public string GetUIKeyBinding(InputStatus.UIInputAction action, InputStatus.InputDevice inputDevice, out InputBinding binding, out bool isMouse)
        {
            string bindingKey;

            InputStatus.DeviceDPadName.TryGetValue(inputDevice, out string dPadName);

            if (action == InputStatus.UIInputAction.CONFIRM)
            {
                foreach (InputBinding inputBinding in CharacterInputAction.UI.Confirm.bindings)
                {
                    foreach (string deviceName in InputStatus.InputDevicePath[inputDevice])
                    {
                        isMouse = deviceName.Equals("mouse");

                        // CONFIRM is the only UI action that skips d-pad bindings, so a d-pad
                        // press is never reported as its key.
                        if (!inputBinding.isComposite && (dPadName == null || !inputBinding.effectivePath.ToLower().Contains(dPadName)))
                        {
                            if (inputBinding.effectivePath.ToLower().Contains(deviceName))
                            {
                                bindingKey = inputBinding.effectivePath.Substring(inputBinding.effectivePath.IndexOf("/") + 1);

                                binding = inputBinding;

                                return bindingKey;
                            }
                        }
                    }
                }
            }
            else if (action == InputStatus.UIInputAction.RETURN)
            {
                // The remaining UI actions take the first non-composite binding whose path
                // contains one of the device's fragments.
                foreach (InputBinding inputBinding in CharacterInputAction.UI.Return.bindings)
                {
                    foreach (string deviceName in InputStatus.InputDevicePath[inputDevice])
                    {
                        isMouse = deviceName.Equals("mouse");

                        if (!inputBinding.isComposite && inputBinding.effectivePath.ToLower().Contains(deviceName))
                        {
                            bindingKey = inputBinding.effectivePath.Substring(inputBinding.effectivePath.IndexOf("/") + 1);

                            binding = inputBinding;

                            return bindingKey;
                        }
                    }
                }
            }
            else if (action == InputStatus.UIInputAction.PAUSE)
            {
                foreach (InputBinding inputBinding in CharacterInputAction.UI.Pause.bindings)
                {
                    foreach (string deviceName in InputStatus.InputDevicePath[inputDevice])
                    {
                        isMouse = deviceName.Equals("mouse");

                        if (!inputBinding.isComposite && inputBinding.effectivePath.ToLower().Contains(deviceName))
                        {
                            bindingKey = inputBinding.effectivePath.Substring(inputBinding.effectivePath.IndexOf("/") + 1);

                            binding = inputBinding;

                            return bindingKey;
                        }
                    }
                }
            }
            else if (action == InputStatus.UIInputAction.EQUIPMENT_BUTTON_1)
            {
                foreach (InputBinding inputBinding in CharacterInputAction.UI.EquipmentButton1.bindings)
                {
                    foreach (string deviceName in InputStatus.InputDevicePath[inputDevice])
                    {
                        isMouse = deviceName.Equals("mouse");

                        if (!inputBinding.isComposite && inputBinding.effectivePath.ToLower().Contains(deviceName))
                        {
                            bindingKey = inputBinding.effectivePath.Substring(inputBinding.effectivePath.IndexOf("/") + 1);

                            binding = inputBinding;

                            return bindingKey;
                        }
                    }
                }
            }
            else if (action == InputStatus.UIInputAction.EQUIPMENT_BUTTON_2)
            {
                foreach (InputBinding inputBinding in CharacterInputAction.UI.EquipmentButton2.bindings)
                {
                    foreach (string deviceName in InputStatus.InputDevicePath[inputDevice])
                    {
                        isMouse = deviceName.Equals("mouse");

                        if (!inputBinding.isComposite && inputBinding.effectivePath.ToLower().Contains(deviceName))
                        {
                            bindingKey = inputBinding.effectivePath.Substring(inputBinding.effectivePath.IndexOf("/") + 1);

                            binding = inputBinding;

                            return bindingKey;
                        }
                    }
                }
            }
            else if (action == InputStatus.UIInputAction.NEXT_PAGE)
            {
                foreach (InputBinding inputBinding in CharacterInputAction.UI.NextPage.bindings)
                {
                    foreach (string deviceName in InputStatus.InputDevicePath[inputDevice])
                    {
                        isMouse = deviceName.Equals("mouse");

                        if (!inputBinding.isComposite && inputBinding.effectivePath.ToLower().Contains(deviceName))
                        {
                            bindingKey = inputBinding.effectivePath.Substring(inputBinding.effectivePath.IndexOf("/") + 1);

                            binding = inputBinding;

                            return bindingKey;
                        }
                    }
                }
            }
            else if (action == InputStatus.UIInputAction.PREVIOUS_PAGE)
            {
                foreach (InputBinding inputBinding in CharacterInputAction.UI.PreviousPage.bindings)
                {
                    foreach (string deviceName in InputStatus.InputDevicePath[inputDevice])
                    {
                        isMouse = deviceName.Equals("mouse");

                        if (!inputBinding.isComposite && inputBinding.effectivePath.ToLower().Contains(deviceName))
                        {
                            bindingKey = inputBinding.effectivePath.Substring(inputBinding.effectivePath.IndexOf("/") + 1);

                            binding = inputBinding;

                            return bindingKey;
                        }
                    }
                }
            }

            // default gives an empty InputBinding, the same result as new InputBinding() in
            // GetKeyBinding.
            binding = default;
            isMouse = false;
            return null;
        }

        /// <summary>
        /// Maps a game action to the InputAction on the shared asset. MOVE and all four directions
        /// share the Move action, AIM depends on the device, and any value without a branch, such
        /// as NONE or CANCEL_REBINDING, returns null.
        /// </summary>
        public InputAction GetInputActionFromControlButtons(InputStatus.InputActions controlButtons, InputStatus.InputDevice inputDevice)
        {
            if (controlButtons == InputStatus.InputActions.MOVE || controlButtons == InputStatus.InputActions.MOVE_UP || 
                controlButtons == InputStatus.InputActions.MOVE_DOWN || controlButtons == InputStatus.InputActions.MOVE_LEFT ||
                controlButtons == InputStatus.InputActions.MOVE_RIGHT)
            {
                return CharacterInputAction.Player.Move;
            }
            else if (controlButtons == InputStatus.InputActions.AIM)
            {
                // Keyboard aims by pointer position; every other category aims by direction.
                if(inputDevice == InputStatus.InputDevice.Keyboard)
                {
                    return CharacterInputAction.Player.AimPosition;
                }
                else
                {
                    return CharacterInputAction.Player.AimDirection;
                }
            }
            else if (controlButtons == InputStatus.InputActions.JUMP)
            {
                return CharacterInputAction.Player.Jump;
            }
            else if (controlButtons == InputStatus.InputActions.ACTIVATE)
            {
                return CharacterInputAction.Player.Activate;
            }
            else if (controlButtons == InputStatus.InputActions.MELEE)
            {
                return CharacterInputAction.Player.Melee;
            }
            else if (controlButtons == InputStatus.InputActions.HIDE)
            {
                return CharacterInputAction.Player.Hide;
            }
            else if (controlButtons == InputStatus.InputActions.FREE)
            {
                return CharacterInputAction.Player.Free;
            }
            else if (controlButtons == InputStatus.InputActions.SLOW_DOWN)
            {
                return CharacterInputAction.Player.SlowDown;
            }
            else if (controlButtons == InputStatus.InputActions.SUICIDE)
            {
                return CharacterInputAction.Player.Suicide;
            }
            else if (controlButtons == InputStatus.InputActions.EQUIPMENT_BUTTON_1)
            {
                return CharacterInputAction.Player.EquipmentButton1;
            }
            else if (controlButtons == InputStatus.InputActions.EQUIPMENT_BUTTON_2)
            {
                return CharacterInputAction.Player.EquipmentButton2;
            }

            // Callers that read members of the result must avoid passing actions that reach this
            // line.
            return null;
        }

        /// <summary>
        /// Case-insensitive path equality that treats the trigger-button aliases as the plain
        /// trigger. For example, "&lt;Gamepad&gt;/rightTriggerButton" and
        /// "&lt;Gamepad&gt;/rightTrigger" both become "&lt;gamepad&gt;/righttrigger" and compare
        /// equal.
        /// </summary>
        private bool CompareButtonsPath(string button1, string button2)
        {
            button1 = button1.ToLower();
            button2 = button2.ToLower();

            // Lowercasing runs first, so the replacements only need the lowercase spellings.
            button1 = button1.Replace("righttriggerbutton", "righttrigger");
            button1 = button1.Replace("lefttriggerbutton", "lefttrigger");

            button2 = button2.Replace("righttriggerbutton", "righttrigger");
            button2 = button2.Replace("lefttriggerbutton", "lefttrigger");

            // Exact ordinal equality after normalisation, with no partial or prefix matching.
            return button1.Equals(button2);
        }
    }
}
