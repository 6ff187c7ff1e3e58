/*
 * Reads the game's input actions through its own VesperInputActions instance and pulses an
 * Animator when a button goes down or the move input changes. Start enables the actions and
 * subscribes one lambda per action, plus a cancel handler for Move, that writes a status field by
 * ref. Each lambda is stored in a dictionary keyed by its action, so OnDisable can unsubscribe
 * exactly those instances. Start then applies the player's saved binding overrides. On an
 * input-device change event, the binding mask is switched to the keyboard group or cleared, and
 * all recorded statuses go back to neutral.
 */
using MoreMountains.Tools;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

namespace SelveRa.EvbeLia
{
    public class LV5EControlEnd : MonoBehaviour, MMEventListener<GameEvents.InputDeviceChange>
    {
        private delegate void DelegateProcessInput();

        [SerializeField] private Animator _animator;
        
        //Input actions
        private VesperInputActions _inputActions;
        private Vector2 _moveStatus;
        private InputStatus.InputButtonStatus _jumpButtonStatus;
        private InputStatus.InputButtonStatus _meleeButtonStatus;
        private InputStatus.InputButtonStatus _activateButtonStatus;
        private InputStatus.InputButtonStatus _hideButtonStatus;
        private InputStatus.InputButtonStatus _equipmentButton1Status;
        private InputStatus.InputButtonStatus _equipmentButton2Status;
        private InputStatus.InputButtonStatus _freeButtonStatus;
        private InputStatus.InputButtonStatus _suicideButtonStatus;
        private InputStatus.InputButtonStatus _slowDownButtonStatus;
        /// <summary>
        /// These hold the exact delegate instances that were subscribed, because a new lambda with
        /// the same body would not match when unsubscribing.
        /// </summary>
        private Dictionary<InputAction, Action<InputAction.CallbackContext>> _inputActionPerformedDelegates;
        private Dictionary<InputAction, Action<InputAction.CallbackContext>> _inputActionCanceledDelegates;
            
        /// <summary>
        /// Name of the Animator trigger parameter set by Pulse; the assigned Animator needs a
        /// trigger with this name.
        /// </summary>
        private const string _PULSE_TRIGGER = "Pulse";

        private void Start()
        {
            _inputActions = new VesperInputActions();
            _inputActions.Enable();
            
            _inputActionPerformedDelegates = new Dictionary<InputAction, Action<InputAction.CallbackContext>>();
            _inputActionCanceledDelegates = new Dictionary<InputAction, Action<InputAction.CallbackContext>>();
            
            // Subscriptions are made once, here in Start; OnDisable removes them.
            AddDelegateOnActions();
            SetInputActionsOverride();
        }

        private void OnEnable()
        {
            this.MMEventStartListening<GameEvents.InputDeviceChange>();
        }

        private void OnDisable()
        {
            this.MMEventStopListening<GameEvents.InputDeviceChange>();
            
            RemoveDelegatesOnActions();
        }
        
        //AddDelegateToActions
        private void AddDelegateOnActions()
        {
            //Move performed
            Action<InputAction.CallbackContext> action = ctx =>
            {
                // The shared helper writes straight into the field passed by ref, so one method
                // serves every action.
                VectorInputAction(ctx, ref _moveStatus);
            };
            _inputActionPerformedDelegates.Add(_inputActions.Player.Move, action);
            _inputActions.Player.Move.performed += action;
            //Move canceled
            action = ctx =>
            {
                // Release sets zero without calling Pulse, so only movement, not letting go,
                // triggers the animator.
                _moveStatus = Vector2.zero;
            };
            _inputActionCanceledDelegates.Add(_inputActions.Player.Move, action);
            _inputActions.Player.Move.canceled += action;

            //Jump performed
            action = ctx =>
            {
                ButtonInputAction(ctx, ref _jumpButtonStatus);
            };
            _inputActionPerformedDelegates.Add(_inputActions.Player.Jump, action);
            _inputActions.Player.Jump.performed += action;

            //Melee performed
            action = ctx =>
            {
                ButtonInputAction(ctx, ref _meleeButtonStatus);
            };
            _inputActionPerformedDelegates.Add(_inputActions.Player.Melee, action);
            _inputActions.Player.Melee.performed += action;

            //Activate performed
            action = ctx =>
            {
                ButtonInputAction(ctx, ref _activateButtonStatus);
            };
            _inputActionPerformedDelegates.Add(_inputActions.Player.Activate, action);
            _inputActions.Player.Activate.performed += action;
            
            //Hide performed
            action = ctx =>
            {
                ButtonInputAction(ctx, ref _hideButtonStatus);
            };
            _inputActionPerformedDelegates.Add(_inputActions.Player.Hide, action);
            _inputActions.Player.Hide.performed += action;

            //EquipmentButton1 performed
            action = ctx =>
            {
                ButtonInputAction(ctx, ref _equipmentButton1Status);
            };
            _inputActionPerformedDelegates.Add(_inputActions.Player.EquipmentButton1, action);
            _inputActions.Player.EquipmentButton1.performed += action;
            
            //EquipmentButton2 performed
            action = ctx =>
            {
                ButtonInputAction(ctx, ref _equipmentButton2Status);
            };
            _inputActionPerformedDelegates.Add(_inputActions.Player.EquipmentButton2, action);
            _inputActions.Player.EquipmentButton2.performed += action;
            
            //Free performed
            action = ctx =>
            {
                ButtonInputAction(ctx, ref _freeButtonStatus);
            };
            _inputActionPerformedDelegates.Add(_inputActions.Player.Free, action);
            _inputActions.Player.Free.performed += action;
            
            //Suicide performed
            action = ctx =>
            {
                ButtonInputAction(ctx, ref _suicideButtonStatus);
            };
            _inputActionPerformedDelegates.Add(_inputActions.Player.Suicide, action);
            _inputActions.Player.Suicide.performed += action;
            
            //SlowDown performed
            action = ctx =>
            {
                ButtonInputAction(ctx, ref _slowDownButtonStatus);
            };
            _inputActionPerformedDelegates.Add(_inputActions.Player.SlowDown, action);
            _inputActions.Player.SlowDown.performed += action;
        }
        
        //ProcessInput
        private void ButtonInputAction(InputAction.CallbackContext ctx, ref InputStatus.InputButtonStatus buttonStatus)
        {
            // Only pressed events report their device as last used; unpressed button events do
            // not.
            if (ctx.ReadValueAsButton())
            {
                InputDeviceManager.Instance.LastInputDeviceUsed(ctx.control.device);
            }
            
            //Down and pressed
            if (ctx.ReadValueAsButton() && ((UnityEngine.InputSystem.Controls.ButtonControl)ctx.control).wasPressedThisFrame)
            {
                // Down is set only on the frame the press began, and only Down pulses. The cast
                // requires the action's control to be a ButtonControl; any other control type
                // throws InvalidCastException.
                buttonStatus = InputStatus.InputButtonStatus.Down;
                Pulse();
            }
            //Down and not pressed
            else if (ctx.ReadValueAsButton() && !((UnityEngine.InputSystem.Controls.ButtonControl)ctx.control).wasPressedThisFrame)
            {
                // A pressed event seen in a later frame reads Pressed and does not pulse.
                buttonStatus = InputStatus.InputButtonStatus.Pressed;
            }
            //Up and released
            else if (!ctx.ReadValueAsButton() && ((UnityEngine.InputSystem.Controls.ButtonControl)ctx.control).wasReleasedThisFrame)
            {
                // Released this frame reads Up; any other unpressed event falls through to Free.
                buttonStatus = InputStatus.InputButtonStatus.Up;
            }
            //Up and not released
            else if (!ctx.ReadValueAsButton() && !((UnityEngine.InputSystem.Controls.ButtonControl)ctx.control).wasReleasedThisFrame)
            {
                buttonStatus = InputStatus.InputButtonStatus.Free;
            }
        }

        private void VectorInputAction(InputAction.CallbackContext ctx, ref Vector2 vectorValue)
        {
            // Every performed Move event records its device and pulses, not only the first one of
            // a movement.
            vectorValue = ctx.ReadValue<Vector2>();
            InputDeviceManager.Instance.LastInputDeviceUsed(ctx.control.device);
            Pulse();
        }
        
        //RemoveActionsDelegates
        private void RemoveDelegatesOnActions()
        {
            // Removal uses the stored instances; removing a delegate that is no longer subscribed
            // leaves the event unchanged.
            foreach (var inputAction in _inputActionPerformedDelegates.Keys)
            {
                inputAction.performed -= _inputActionPerformedDelegates[inputAction];
            }

            foreach (var inputAction in _inputActionCanceledDelegates.Keys)
            {
                inputAction.canceled -= _inputActionCanceledDelegates[inputAction];
            }
        }
        
        //SetInputActionsOverride
        private void SetInputActionsOverride()
        {
            // Each binding whose id appears in GameManager's binding map gets that path as an
            // override at its index in the action map. Bindings without an entry keep their
            // default path. GetInputBinding is called once per binding.
            foreach (var actionMap in _inputActions.asset.actionMaps)
            {
                var bindings = actionMap.bindings;

                for (var i = 0; i < bindings.Count; i++)
                {
                    if (GameManager.Instance.GetInputBinding().TryGetValue(bindings[i].id, out var newBindingPath))
                    {
                        actionMap.ApplyBindingOverride(i, new InputBinding { overridePath = newBindingPath});
                    }
                }
            }
        }
        
        //ChangeBindingMask
        private void ChangeBindingMask()
        {
            // Keyboard input limits the actions to bindings in the Keyboard group. Any other input
            // type clears the mask, so all bindings are active again.
            if (InputDeviceManager.Instance.CurrentInputType == InputStatus.InputType.Keyboard)
            {
                _inputActions.bindingMask = InputBinding.MaskByGroup("Keyboard");
            }
            else
            {
                _inputActions.bindingMask = null;
            }
        }
        
        //ResetButtonsStatus
        private void ResetButtonsStatus()
        {
            // Drops any Down or Pressed value left over from the previous device.
            _moveStatus = Vector2.zero;
            _jumpButtonStatus = InputStatus.InputButtonStatus.Free;
            _meleeButtonStatus = InputStatus.InputButtonStatus.Free;
            _activateButtonStatus = InputStatus.InputButtonStatus.Free;
            _hideButtonStatus = InputStatus.InputButtonStatus.Free;
            _equipmentButton1Status = InputStatus.InputButtonStatus.Free;
            _equipmentButton2Status = InputStatus.InputButtonStatus.Free;
            _suicideButtonStatus = InputStatus.InputButtonStatus.Free;
            _freeButtonStatus = InputStatus.InputButtonStatus.Free;
            _slowDownButtonStatus = InputStatus.InputButtonStatus.Free;
        }

        private void Pulse()
        {
            // Button-down and move events all set the same trigger; repeated calls before the
            // Animator consumes it count as one.
            _animator.SetTrigger(_PULSE_TRIGGER);
        }

        #region Events
        
        public void OnMMEvent(GameEvents.InputDeviceChange eventType)
        {
            // Runs on every device-change event, regardless of the event's contents: mask first,
            // then status reset.
            ChangeBindingMask();
            ResetButtonsStatus();
        }

        #endregion

    }
}
