/*
 * Turns Input System callbacks into per-frame UI button states and a move vector. Callbacks
 * registered in Awake write private backing fields whenever input arrives. Update then calls
 * ProcessInput, which copies them to the public properties and moves Down on to Pressed and Up on
 * to Free, so each of those shows for exactly one frame. On every input-device change event, the
 * binding mask is re-applied and all pending states are cleared. The delegates are stored so
 * OnDestroy can unsubscribe the same instances.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MoreMountains.Tools;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.UI;
using UnityEngine.EventSystems;

namespace SelveRa.EvbeLia
{
    [RequireComponent(typeof(StandaloneInputModule))]
    public class UIInputController : MonoBehaviour, MMEventListener<GameEvents.InputDeviceChange>
    {
        /// <summary>
        /// Optional; when set, its actions asset gets the same binding mask as _inputActions.
        /// </summary>
        [SerializeField] private InputSystemUIInputModule _uiInputSystem;
        /// <summary>
        /// Created and enabled in Awake; every callback and binding lookup in this class uses this
        /// one instance.
        /// </summary>
        private VesperInputActions _inputActions;

        /// <summary>
        /// The public states are snapshots published by ProcessInput once per frame; they stay
        /// fixed while callbacks change the private fields below.
        /// </summary>
        public Vector2 MoveInput { get; protected set; }
        public InputStatus.InputButtonStatus ConfirmInput { get; protected set; }
        public InputStatus.InputButtonStatus ReturnInput { get; protected set; }
        public InputStatus.InputButtonStatus PauseInput { get; protected set; }
        public InputStatus.InputButtonStatus EquipmentButton1 { get; protected set; }
        public InputStatus.InputButtonStatus EquipmentButton2 { get; protected set; }
        public InputStatus.InputButtonStatus PreviousPage { get; protected set; }
        public InputStatus.InputButtonStatus NextPage { get; protected set; }

        /// <summary>
        /// Backing states written by the input callbacks and read and advanced by ProcessInput.
        /// </summary>
        private Vector2 _moveInput;
        private InputStatus.InputButtonStatus _confirmInput;
        private InputStatus.InputButtonStatus _returnInput;
        private InputStatus.InputButtonStatus _pauseInput;
        private InputStatus.InputButtonStatus _equipmentButton1;
        private InputStatus.InputButtonStatus _equipmentButton2;
        private InputStatus.InputButtonStatus _previousPage;
        private InputStatus.InputButtonStatus _nextPage;

        /// <summary>
        /// Each subscribed lambda is kept per action, because -= only removes the same delegate
        /// instance. Move has both a performed and a canceled handler, and one action can be a key
        /// only once per dictionary, so there are two dictionaries.
        /// </summary>
        private Dictionary<InputAction, Action<InputAction.CallbackContext>> _inputActionPerformedDelegates;
        private Dictionary<InputAction, Action<InputAction.CallbackContext>> _inputActionCanceledDelegates;

	    /// <summary>
	    /// The last mouse position and the real time it was sampled, so MouseAction can estimate
	    /// pointer speed between Point events.
	    /// </summary>
	    private Vector2 _lastMousePosition;
        private float _lastMousePositionTime;

	    private delegate void DelegateProcessInput();

        private void Awake()
        {
            Initialization();
        }

        /// <summary>
        /// The dictionaries must exist before AddDelegateOnActions adds to them.
        /// </summary>
        private void Initialization()
        {
            _inputActions = new VesperInputActions();
            _inputActions.Enable();

            _inputActionPerformedDelegates = new Dictionary<InputAction, Action<InputAction.CallbackContext>>();
            _inputActionCanceledDelegates = new Dictionary<InputAction, Action<InputAction.CallbackContext>>();

            AddDelegateOnActions();
        }

        private void Start()
        {
            // The current input type is applied once here and again on each device-change event.
            ChangeBindingMask(InputDeviceManager.Instance.CurrentInputType);
        }

        private void OnDestroy()
        {
            // Only the action callbacks are removed here; the event listener is stopped in
            // OnDisable.
            RemoveDelegatesOnActions();
        }

        /// <summary>
        /// Clears every pending press, so a state left Down or Pressed under the old device is not
        /// carried over. Without this it would wait for a release that may not come.
        /// </summary>
        private void ResetButtonsStatus()
        {
            _moveInput = Vector2.zero;
            _confirmInput = InputStatus.InputButtonStatus.Free;
            _returnInput = InputStatus.InputButtonStatus.Free;
            _pauseInput = InputStatus.InputButtonStatus.Free;
            _equipmentButton1 = InputStatus.InputButtonStatus.Free;
            _equipmentButton2 = InputStatus.InputButtonStatus.Free;
            _previousPage = InputStatus.InputButtonStatus.Free;
            _nextPage = InputStatus.InputButtonStatus.Free;
            
            // Restarts the mouse timer, so the next speed check measures from this moment.
            _lastMousePositionTime = Time.realtimeSinceStartup;
        }

        private void OnEnable()
        {
            this.MMEventStartListening<GameEvents.InputDeviceChange>();
        }

        private void OnDisable()
        {
            this.MMEventStopListening<GameEvents.InputDeviceChange>();
        }

        private void Update()
        {
            ProcessInput();
        }

        /// <summary>
        /// Worked trace for Confirm: a press sets _confirmInput to Down. On the next call,
        /// ConfirmInput is Down and the backing value becomes Pressed, and later calls report
        /// Pressed. A release sets Up; the next call reports Up once and resets the backing value
        /// to Free. Calling this twice in one frame uses up the Down or Up, so the second call
        /// already reports Pressed or Free.
        /// </summary>
        public void ProcessInput()
        {
            // Movement is copied as is; it has no one-frame edge states.
            MoveInput = _moveInput;
            

            // The default of Free covers a Free backing value; the same pattern repeats for each
            // button below.
            PauseInput = InputStatus.InputButtonStatus.Free;
            if (_pauseInput == InputStatus.InputButtonStatus.Down)
            {
                PauseInput = InputStatus.InputButtonStatus.Down;
                _pauseInput = InputStatus.InputButtonStatus.Pressed;
            }
            else if (_pauseInput == InputStatus.InputButtonStatus.Pressed)
            {
                PauseInput = InputStatus.InputButtonStatus.Pressed;
            }
            else if (_pauseInput == InputStatus.InputButtonStatus.Up)
            {
                PauseInput = InputStatus.InputButtonStatus.Up;
                _pauseInput = InputStatus.InputButtonStatus.Free;
            }

            ConfirmInput = InputStatus.InputButtonStatus.Free;
            if (_confirmInput == InputStatus.InputButtonStatus.Down)
            {
                ConfirmInput = InputStatus.InputButtonStatus.Down;
                _confirmInput = InputStatus.InputButtonStatus.Pressed;
            }
            else if (_confirmInput == InputStatus.InputButtonStatus.Pressed)
            {
                ConfirmInput = InputStatus.InputButtonStatus.Pressed;
            }
            else if (_confirmInput == InputStatus.InputButtonStatus.Up)
            {
                ConfirmInput = InputStatus.InputButtonStatus.Up;
                _confirmInput = InputStatus.InputButtonStatus.Free;
            }

            ReturnInput = InputStatus.InputButtonStatus.Free;
            if (_returnInput == InputStatus.InputButtonStatus.Down)
            {
                ReturnInput = InputStatus.InputButtonStatus.Down;
                _returnInput = InputStatus.InputButtonStatus.Pressed;
            }
            else if (_returnInput == InputStatus.InputButtonStatus.Pressed)
            {
                ReturnInput = InputStatus.InputButtonStatus.Pressed;
            }
            else if (_returnInput == InputStatus.InputButtonStatus.Up)
            {
                ReturnInput = InputStatus.InputButtonStatus.Up;
                _returnInput = InputStatus.InputButtonStatus.Free;
            }

            EquipmentButton1 = InputStatus.InputButtonStatus.Free;
            if (_equipmentButton1 == InputStatus.InputButtonStatus.Down)
            {
                EquipmentButton1 = InputStatus.InputButtonStatus.Down;
                _equipmentButton1 = InputStatus.InputButtonStatus.Pressed;
            }
            else if (_equipmentButton1 == InputStatus.InputButtonStatus.Pressed)
            {
                EquipmentButton1 = InputStatus.InputButtonStatus.Pressed;
            }
            else if (_equipmentButton1 == InputStatus.InputButtonStatus.Up)
            {
                EquipmentButton1 = InputStatus.InputButtonStatus.Up;
                _equipmentButton1 = InputStatus.InputButtonStatus.Free;
            }

            EquipmentButton2 = InputStatus.InputButtonStatus.Free;
            if (_equipmentButton2 == InputStatus.InputButtonStatus.Down)
            {
                EquipmentButton2 = InputStatus.InputButtonStatus.Down;
                _equipmentButton2 = InputStatus.InputButtonStatus.Pressed;
            }
            else if (_equipmentButton2 == InputStatus.InputButtonStatus.Pressed)
            {
                EquipmentButton2 = InputStatus.InputButtonStatus.Pressed;
            }
            else if (_equipmentButton2 == InputStatus.InputButtonStatus.Up)
            {
                EquipmentButton2 = InputStatus.InputButtonStatus.Up;
                _equipmentButton2 = InputStatus.InputButtonStatus.Free;
            }

            PreviousPage = InputStatus.InputButtonStatus.Free;
            if (_previousPage == InputStatus.InputButtonStatus.Down)
            {
                PreviousPage = InputStatus.InputButtonStatus.Down;
                _previousPage = InputStatus.InputButtonStatus.Pressed;
            }
            else if (_previousPage == InputStatus.InputButtonStatus.Pressed)
            {
                PreviousPage = InputStatus.InputButtonStatus.Pressed;
            }
            else if (_previousPage == InputStatus.InputButtonStatus.Up)
            {
                PreviousPage = InputStatus.InputButtonStatus.Up;
                _previousPage = InputStatus.InputButtonStatus.Free;
            }

            NextPage = InputStatus.InputButtonStatus.Free;
            if (_nextPage == InputStatus.InputButtonStatus.Down)
            {
                NextPage = InputStatus.InputButtonStatus.Down;
                _nextPage = InputStatus.InputButtonStatus.Pressed;
            }
            else if (_nextPage == InputStatus.InputButtonStatus.Pressed)
            {
                NextPage = InputStatus.InputButtonStatus.Pressed;
            }
            else if (_nextPage == InputStatus.InputButtonStatus.Up)
            {
                NextPage = InputStatus.InputButtonStatus.Up;
                _nextPage = InputStatus.InputButtonStatus.Free;
            }
        }

        /// <summary>
        /// The event's contents are ignored; the current type is read from InputDeviceManager
        /// instead.
        /// </summary>
        public void OnMMEvent(GameEvents.InputDeviceChange eventType)
        {
            ChangeBindingMask(InputDeviceManager.Instance.CurrentInputType);
            ResetButtonsStatus();
        }

        /// <summary>
        /// Keyboard limits both action assets to bindings in the "Keyboard" group. Any other type
        /// clears the mask (null), so every binding is active again.
        /// </summary>
        private void ChangeBindingMask(InputStatus.InputType inputType)
        {
            switch (inputType)
            {
                case InputStatus.InputType.Keyboard:
                    _inputActions.bindingMask = InputBinding.MaskByGroup("Keyboard");
                    if (_uiInputSystem != null)
                    {
                        _uiInputSystem.actionsAsset.bindingMask = InputBinding.MaskByGroup("Keyboard");
                    }

                    break;
                default:
                    _inputActions.bindingMask = null;
                    if (_uiInputSystem != null)
                    {
                        _uiInputSystem.actionsAsset.bindingMask = null;
                    }

                    break;
            }
        }

        /// <summary>
        /// Each lambda is stored before it is subscribed, so RemoveDelegatesOnActions can undo it.
        /// Dictionary.Add throws on a duplicate key, so this must run only once per pair of
        /// dictionaries.
        /// </summary>
        private void AddDelegateOnActions()
        {
            // Each lambda passes the backing field by ref, so the shared handler writes straight
            // into that field.
            Action<InputAction.CallbackContext> moveInput = ctx => VectorInputAction(ctx, ref _moveInput);
            _inputActionPerformedDelegates.Add(_inputActions.Player.Move, moveInput);
            _inputActions.Player.Move.performed += moveInput;
            
            Action<InputAction.CallbackContext> mouseInput = ctx => MouseAction(ctx);
            _inputActionPerformedDelegates.Add(_inputActions.UI.Point, mouseInput);
            _inputActions.UI.Point.performed += mouseInput;

            // Move is the only action with a canceled handler; it zeroes the vector when the stick
            // or keys are let go.
            Action<InputAction.CallbackContext> moveInputCancel = ctx => _moveInput = Vector2.zero;
            _inputActionCanceledDelegates.Add(_inputActions.Player.Move, moveInputCancel);
            _inputActions.Player.Move.canceled += moveInputCancel;

            // The buttons subscribe to performed only, so a release is seen only if the action
            // also performs on release with a false value.
            Action<InputAction.CallbackContext> confirmInput = ctx => ButtonInputAction(ctx, ref _confirmInput);
            _inputActionPerformedDelegates.Add(_inputActions.UI.Confirm, confirmInput);
            _inputActions.UI.Confirm.performed += confirmInput;

            Action<InputAction.CallbackContext> returnInput = ctx => ButtonInputAction(ctx, ref _returnInput);
            _inputActionPerformedDelegates.Add(_inputActions.UI.Return, returnInput);
            _inputActions.UI.Return.performed += returnInput;

            Action<InputAction.CallbackContext> pauseInput = ctx => ButtonInputAction(ctx, ref _pauseInput);
            _inputActionPerformedDelegates.Add(_inputActions.UI.Pause, pauseInput);
            _inputActions.UI.Pause.performed += pauseInput;

            Action<InputAction.CallbackContext> equipmentButton1 = ctx => ButtonInputAction(ctx, ref _equipmentButton1);
            _inputActionPerformedDelegates.Add(_inputActions.UI.EquipmentButton1, equipmentButton1);
            _inputActions.UI.EquipmentButton1.performed += equipmentButton1;
            
            Action<InputAction.CallbackContext> equipmentButton2 = ctx => ButtonInputAction(ctx, ref _equipmentButton2);
            _inputActionPerformedDelegates.Add(_inputActions.UI.EquipmentButton2, equipmentButton2);
            _inputActions.UI.EquipmentButton2.performed += equipmentButton2;
            
            Action<InputAction.CallbackContext> previousPage = ctx => ButtonInputAction(ctx, ref _previousPage);
            _inputActionPerformedDelegates.Add(_inputActions.UI.PreviousPage, previousPage);
            _inputActions.UI.PreviousPage.performed += previousPage;
            
            Action<InputAction.CallbackContext> nextPage = ctx => ButtonInputAction(ctx, ref _nextPage);
            _inputActionPerformedDelegates.Add(_inputActions.UI.NextPage, nextPage);
            _inputActions.UI.NextPage.performed += nextPage;
        }

        /// <summary>
        /// Unsubscribes the exact delegate instances recorded when they were added.
        /// </summary>
        private void RemoveDelegatesOnActions()
        {
            foreach (InputAction action in _inputActionPerformedDelegates.Keys)
            {
                action.performed -= _inputActionPerformedDelegates[action];
            }

            foreach (InputAction action in _inputActionCanceledDelegates.Keys)
            {
                action.canceled -= _inputActionCanceledDelegates[action];
            }
        }

        /// <summary>
        /// Maps one callback onto the four states: held and pressed this frame gives Down, held
        /// otherwise gives Pressed, not held and released this frame gives Up, and not held
        /// otherwise gives Free. The control must be a ButtonControl, or the casts throw.
        /// </summary>
        private void ButtonInputAction(InputAction.CallbackContext ctx, ref InputStatus.InputButtonStatus buttonStatus)
        {
            if (ctx.ReadValueAsButton())
            {
                // Only a pressed value reports the device as last used; releases do not.
                InputDeviceManager.Instance.LastInputDeviceUsed(ctx.control.device);
            }

            if (ctx.ReadValueAsButton() && ((ButtonControl)ctx.control).wasPressedThisFrame)
            {
                buttonStatus = InputStatus.InputButtonStatus.Down;
            }
            else if (ctx.ReadValueAsButton() && !((ButtonControl)ctx.control).wasPressedThisFrame)
            {
                buttonStatus = InputStatus.InputButtonStatus.Pressed;
            }
            else if (!ctx.ReadValueAsButton() && ((ButtonControl)ctx.control).wasReleasedThisFrame)
            {
                buttonStatus = InputStatus.InputButtonStatus.Up;
            }
            else if (!ctx.ReadValueAsButton() && !((ButtonControl)ctx.control).wasReleasedThisFrame)
            {
                buttonStatus = InputStatus.InputButtonStatus.Free;
            }
        }

        /// <summary>
        /// Every move event, including a zero vector, reports its device as last used.
        /// </summary>
        private void VectorInputAction(InputAction.CallbackContext ctx, ref Vector2 vectorValue)
        {
            vectorValue = ctx.ReadValue<Vector2>();
            InputDeviceManager.Instance.LastInputDeviceUsed(ctx.control.device);
        }

        /// <summary>
        /// Shows the cursor when the mouse moves fast. This check runs only when the current device
        /// is not the keyboard, or when the cursor is hidden for a cutscene. It also applies only
        /// to mouse devices.
        /// </summary>
        private void MouseAction(InputAction.CallbackContext ctx)
        {
            if (InputDeviceManager.Instance.CurrentInputDevice != InputStatus.InputDevice.Keyboard || InputDeviceManager.Instance.IsCursorHideForCutscene())
            {
                if (InputDeviceManager.Instance.IsMouse(ctx.control.device))
                {
                    // The speed is the distance over the elapsed time, in pixels per second, and
                    // only counts if the last sample is under 0.5 s old. For example, 400 px in
                    // 0.05 s is 8000, so the cursor is shown; 100 px in 0.05 s is 2000, so it is
                    // not. Zero elapsed time with any movement divides to infinity and shows the
                    // cursor, while no movement gives NaN, which fails the test.
                    if ((Time.realtimeSinceStartup - _lastMousePositionTime < .5f) && Vector2.Distance(_lastMousePosition, Input.mousePosition) / (Time.realtimeSinceStartup - _lastMousePositionTime) > 6000f)
                    {
                        InputDeviceManager.Instance.ForceCursorVisible();
                    }
			        // The sample is updated on every mouse event, even when the speed test fails.
			        _lastMousePosition = Input.mousePosition;
                    _lastMousePositionTime = Time.realtimeSinceStartup;
                }
            }
        }

        /// <summary>
        /// Returns the display text of an action's bindings under the given mask; this reads the
        /// Player map, not the UI map used above.
        /// </summary>
        public string GetKeyBindingName(InputStatus.InputActions controlButton, InputBinding bindingMask)
        {
            switch (controlButton)
            {
                case InputStatus.InputActions.MOVE:
                    return _inputActions.Player.Move.GetBindingDisplayString(bindingMask);
                // The four directions return fixed letters, whatever the mask.
                case InputStatus.InputActions.MOVE_UP:
                    return "W";
                case InputStatus.InputActions.MOVE_DOWN:
                    return "S";
                case InputStatus.InputActions.MOVE_LEFT:
                    return "A";
                case InputStatus.InputActions.MOVE_RIGHT:
                    return "D";
                case InputStatus.InputActions.AIM:
                    // The two aim actions' texts are joined with no separator.
                    return _inputActions.Player.AimDirection.GetBindingDisplayString(bindingMask) + _inputActions.Player.AimPosition.GetBindingDisplayString(bindingMask);
                case InputStatus.InputActions.JUMP:
                    return _inputActions.Player.Jump.GetBindingDisplayString(bindingMask);
                case InputStatus.InputActions.MELEE:
                    return _inputActions.Player.Melee.GetBindingDisplayString(bindingMask);
                case InputStatus.InputActions.ACTIVATE:
                    return _inputActions.Player.Activate.GetBindingDisplayString(bindingMask);
                case InputStatus.InputActions.HIDE:
                    return _inputActions.Player.Hide.GetBindingDisplayString(bindingMask);
                case InputStatus.InputActions.FREE:
                    return _inputActions.Player.Free.GetBindingDisplayString(bindingMask);
                case InputStatus.InputActions.SUICIDE:
                    return _inputActions.Player.Suicide.GetBindingDisplayString(bindingMask);
                case InputStatus.InputActions.EQUIPMENT_BUTTON_1:
                    return _inputActions.Player.EquipmentButton1.GetBindingDisplayString(bindingMask);
                case InputStatus.InputActions.EQUIPMENT_BUTTON_2:
                    return _inputActions.Player.EquipmentButton2.GetBindingDisplayString(bindingMask);
                default:
                    // Any action not listed gives an empty string.
                    return "";
            }
        }
    }
}
