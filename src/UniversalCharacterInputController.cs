/*
 * Turns either player device input or an AI brain's outputs into the per-frame movement, aim and
 * button states that the base CharacterInputController exposes. Input System callbacks registered
 * in Awake write raw values into private status fields. Each ProcessInput call then runs the
 * routine chosen by SetDelegateProcessInput: the player routine, the AI routine or an empty script
 * routine. Button states move through a Down, Pressed, Up, Free cycle one frame at a time, either
 * by latching the callback state or by comparing the AI's boolean outputs with the previous frame.
 * Device change events make a player-controlled character follow the input type reported by
 * InputDeviceManager. Aiming switches between pointer and gamepad stick depending on which one
 * moved last.
 */
using SelveRa.EvbeLia;
using MoreMountains.Tools;
using System;
using System.Collections.Generic;
using UnityEngine;
using Cinemachine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

namespace SelveRa.EvbeLia
{
    /// <summary>
    /// Universal Character Input Controller Class
    /// </summary>
    [RequireComponent(typeof(AIBrain))]
    public class UniversalCharacterInputController : CharacterInputController, MMEventListener<GameEvents.InputDeviceChange>
    {
        /// <summary>
        /// Signature of the per-frame input routine. Keeping one in a field lets ProcessInput
        /// switch between player, AI and script handling without testing the input type every
        /// frame.
        /// </summary>
        private delegate void DelegateProcessInput();

        /// <summary>
        /// Set only by SetDelegateProcessInput, which ChangeInputType calls, so it matches the most
        /// recent input type that passed through ChangeInputType.
        /// </summary>
        private DelegateProcessInput _delegateProcessInput;
        /// <summary>
        /// Fetched in Initialization and null before then, which is why SetDelegateProcessInput
        /// checks it before connecting or disconnecting.
        /// </summary>
        private AIBrain _aiBrain;

        // support variables for AI
        private Vector2 _supportAImoveVector = new Vector2(0, 0);
        /// <summary>
        /// AI button outputs arrive as plain booleans. Each of these flags remembers whether its
        /// output was true on the previous AIProcessInput call, so that method can tell a fresh
        /// press (Down) from a held one (Pressed) and from a release (Up).
        /// </summary>
        private bool _interactionButtonPreviously = false;
        private bool _jumpButtonPreviously = false;
        private bool _meleeAttackPreviously = false;
        private bool _driveGunAttackPreviously = false;
        private bool _suicidePreviously = false;
        private bool _returnPreviously = false;

        // Input Actions
        private VesperInputActions _inputActions;

        // Mouse Management
        private float _mouseTimer;
        /// <summary>
        /// Pointer position from the previous PlayerProcessInput call. Vector2.down is also stored
        /// here as a marker meaning a new baseline must be captured after the gamepad stick is
        /// released.
        /// </summary>
        private Vector2 _mousePreviousPosition;
        private Vector2 _mouseCurrentPosition;
        /// <summary>
        /// Seconds the pointer may stay still before aim is reported as idle.
        /// </summary>
        private const float _MOUSE_IDLE_TIME = 5f;
        /// <summary>
        /// Compared against distances between raw AimPosition readings, so it is in the units of
        /// that action, not in world units.
        /// </summary>
        private const float _MOUSE_MIN_DISTANCE = 0.05f;
        /// <summary>
        /// A stick magnitude at or above this value hands aiming to the gamepad stick; below it the
        /// stick counts as released.
        /// </summary>
        private const float _GAMEPAD_AIM_MIN_VALUE = 0.1f;
        /// <summary>
        /// True while the gamepad stick, not the pointer, drives aim; AimWithDirection reports it
        /// to callers in Gamepad mode.
        /// </summary>
        private bool _aimFromGamepad = false;

        // Status of ActionsInput
        private Vector2 _moveStatus;
        /// <summary>
        /// Raw pointer position from the AimPosition action, kept in screen space until
        /// PlayerProcessInput converts it with the main camera.
        /// </summary>
        private Vector2 _aimPositionStatus;
        /// <summary>
        /// Stick vector from the AimDirection action; its magnitude decides whether the gamepad
        /// owns aiming.
        /// </summary>
        private Vector2 _aimDirectionStatus;
        /// <summary>
        /// Button states written by ButtonInputAction from the performed callbacks.
        /// PlayerProcessInput reports them and advances Down to Pressed and Up to Free after one
        /// frame.
        /// </summary>
        private InputStatus.InputButtonStatus _jumpButtonStatus;
        private InputStatus.InputButtonStatus _meleeButtonStatus;
        private InputStatus.InputButtonStatus _activateButtonStatus;
        private InputStatus.InputButtonStatus _hideButtonStatus;
        private InputStatus.InputButtonStatus _equipmentButton1Status;
        private InputStatus.InputButtonStatus _equipmentButton2Status;
        private InputStatus.InputButtonStatus _freeButtonStatus;
        private InputStatus.InputButtonStatus _suicideButtonStatus;
        private InputStatus.InputButtonStatus _slowDownButtonStatus;
        private InputStatus.InputButtonStatus _returnButtonStatus;

        // Hashtables that bind a delegate to an action
        private Dictionary<InputAction, Action<InputAction.CallbackContext>> _inputActionPerformedDelegates;
        /// <summary>
        /// Both dictionaries keep the exact lambda instances registered on each action, because an
        /// event handler can only be removed with the same delegate reference.
        /// RemoveDelegatesOnActions walks them in OnDestroy.
        /// </summary>
        private Dictionary<InputAction, Action<InputAction.CallbackContext>> _inputActionCanceledDelegates;

        /// <summary>
        /// Last pointer sample and the real time it was taken, used by VectorInputAction to measure
        /// pointer speed between mouse events.
        /// </summary>
        private Vector2 _lastMousePosition;
        private float _lastMousePositionTime;

        #region Mono Behaviour functions

        /// <summary>
        /// Runs before Start, so the action set and its callbacks exist by the time Initialization
        /// calls ChangeInputType, which enables or disables them.
        /// </summary>
        private void Awake()
        {
            _inputActions = new VesperInputActions();
            _inputActionPerformedDelegates = new Dictionary<InputAction, Action<InputAction.CallbackContext>>();
            _inputActionCanceledDelegates = new Dictionary<InputAction, Action<InputAction.CallbackContext>>();
            AddDelegateOnActions();
            // Overrides replace binding paths on the existing actions, so the handlers attached
            // just above keep receiving callbacks.
            SetInputActionsOverride();
        }

        private void OnDestroy()
        {
            // Detaches every handler registered in Awake, using the delegates stored in the two
            // dictionaries.
            RemoveDelegatesOnActions();
        }

        private void OnEnable()
        {
            // Device change notifications are received only while the component is enabled;
            // OnMMEvent handles them.
            this.MMEventStartListening<GameEvents.InputDeviceChange>();
        }

        private void OnDisable()
        {
            this.MMEventStopListening<GameEvents.InputDeviceChange>();
        }

        private void Start()
        {
            // Unity calls Start after Awake, so the input actions already exist when
            // Initialization picks the input type.
            Initialization();
        }

        #endregion

        #region Character Input Controller overrides

        /// <summary>
        /// Initializes the character input
        /// </summary>
        protected override void Initialization()
        {
            base.Initialization();
            // The brain must be fetched before ChangeInputType, so that an AI input type can
            // connect it on the first call.
            _aiBrain = GetComponent<AIBrain>();
            ChangeInputType(CharacterInputType);
        }

        /// <summary>
        /// Reset input type
        /// </summary>
        public override void ResetInputType()
        {
            base.ResetInputType();
            ChangeInputType(InitialCharacterInputType);
            ResetButtonsStatus();
            // Clearing the AI edge flags means a button the AI still holds is reported as a fresh
            // Down on the next AI frame.
            _interactionButtonPreviously = false;
            _jumpButtonPreviously = false;
            _meleeAttackPreviously = false;
            _driveGunAttackPreviously = false;
            _suicidePreviously = false;
            _returnPreviously = false;
            // In Gamepad mode stick aiming stays active until the pointer reading moves at least
            // _MOUSE_MIN_DISTANCE away from the baseline set two lines below.
            _aimFromGamepad = true;
            // Starting the timer at the idle limit means a Keyboard character reports idle aim
            // (zero aim, KeyboardIdleAim true) until the pointer moves.
            _mouseTimer = _MOUSE_IDLE_TIME;
            // Both positions take the just-cleared aim position, so the first frames see no
            // pointer movement.
            _mousePreviousPosition = _mouseCurrentPosition = _aimPositionStatus;
            // Restarts the pointer speed measurement in VectorInputAction from this moment.
            _lastMousePositionTime = Time.realtimeSinceStartup;
        }

        /// <summary>
        /// Reset the status of all buttons
        /// </summary>
        private void ResetButtonsStatus()
        {
            _moveStatus = Vector2.zero;
            _aimPositionStatus = Vector2.zero;
            _aimDirectionStatus = Vector2.zero;
            _jumpButtonStatus = InputStatus.InputButtonStatus.Free;
            _meleeButtonStatus = InputStatus.InputButtonStatus.Free;
            _activateButtonStatus = InputStatus.InputButtonStatus.Free;
            _hideButtonStatus = InputStatus.InputButtonStatus.Free;
            _equipmentButton1Status = InputStatus.InputButtonStatus.Free;
            _equipmentButton2Status = InputStatus.InputButtonStatus.Free;
            _suicideButtonStatus = InputStatus.InputButtonStatus.Free;
            _freeButtonStatus = InputStatus.InputButtonStatus.Free;
            _slowDownButtonStatus = InputStatus.InputButtonStatus.Free;
            _returnButtonStatus = InputStatus.InputButtonStatus.Free;
        }

        /// <summary>
        /// Changes the input type
        /// </summary>
        /// <param name="newInputType"></param>
        public override void ChangeInputType(InputStatus.InputType newInputType)
        {
            if (newInputType == InputStatus.InputType.Gamepad || newInputType == InputStatus.InputType.Keyboard)
            {
                // Keyboard and Gamepad requests are treated as player control and replaced by the
                // device type InputDeviceManager currently reports. A caller therefore cannot
                // force Keyboard while a gamepad is the current device. AI and Script pass through
                // unchanged.
                newInputType = InputDeviceManager.Instance.CurrentInputType;
            }
            base.ChangeInputType(newInputType);
            // Clears statuses so that a button held under the previous type does not carry over.
            ResetButtonsStatus();
            // Must run after the base call, so that the delegate, brain connection and action
            // state follow the updated CharacterInputType.
            SetDelegateProcessInput();
        }

        public override bool AimWithDirection()
        {
            // Direction aiming is used only in Gamepad mode while the stick holds aiming. Keyboard
            // and AI characters aim at a position.
            if (CharacterInputType == InputStatus.InputType.Gamepad && _aimFromGamepad)
            {
                return true;
            } else
            {
                return false;
            }
        }

        /// <summary>
        /// Processes the input
        /// </summary>
        public override void ProcessInput()
        {
            // Runs whichever of AIProcessInput, PlayerProcessInput or the empty script routine
            // SetDelegateProcessInput last chose.
            _delegateProcessInput();
        }

        /// <summary>
        /// Processes the input for AI
        /// </summary>
        private void AIProcessInput()
        {
            // Movement and aim come straight from the brain's outputs each frame, with no
            // thresholds applied.
            _supportAImoveVector.x = _aiBrain.AIOutputController.HorizontalMovementOutput;
            _supportAImoveVector.y = _aiBrain.AIOutputController.VerticalMovementOutput;
            MovementInput = _supportAImoveVector;
            AimInput = _aiBrain.AIOutputController.AimOutput;
            // The AI aims at a position, so stick aiming and idle-aim reporting are switched off.
            _aimFromGamepad = false;
            KeyboardIdleAim = false;

            // Activate
            Activate = InputStatus.InputButtonStatus.Free;
            // Edge detection from a boolean: true after false gives Down, true after true gives
            // Pressed, false after true gives Up, and false after false leaves the Free set just
            // above. Example: outputs true, true, false, false over four frames report Down,
            // Pressed, Up, Free.
            if (_aiBrain.AIOutputController.InteractionOutput && !_interactionButtonPreviously)
            {
                Activate = InputStatus.InputButtonStatus.Down;
                _interactionButtonPreviously = true;
            }
            else if (_aiBrain.AIOutputController.InteractionOutput && _interactionButtonPreviously)
            {
                Activate = InputStatus.InputButtonStatus.Pressed;
            }
            else if (!_aiBrain.AIOutputController.InteractionOutput && _interactionButtonPreviously)
            {
                Activate = InputStatus.InputButtonStatus.Up;
                _interactionButtonPreviously = false;
            }

            // Jump
            Jump = InputStatus.InputButtonStatus.Free;
            // Same edge detection as Activate, with its own previous-state flag so that each
            // button tracks its edges independently.
            if (_aiBrain.AIOutputController.JumpOutput && !_jumpButtonPreviously)
            {
                Jump = InputStatus.InputButtonStatus.Down;
                _jumpButtonPreviously = true;
            }
            else if (_aiBrain.AIOutputController.JumpOutput && _jumpButtonPreviously)
            {
                Jump = InputStatus.InputButtonStatus.Pressed;
            }
            else if (!_aiBrain.AIOutputController.JumpOutput && _jumpButtonPreviously)
            {
                Jump = InputStatus.InputButtonStatus.Up;
                _jumpButtonPreviously = false;
            }

            // Melee
            Melee = InputStatus.InputButtonStatus.Free;
            if (_aiBrain.AIOutputController.MeleeAttackOutput && !_meleeAttackPreviously)
            {
                Melee = InputStatus.InputButtonStatus.Down;
                _meleeAttackPreviously = true;
            }
            else if (_aiBrain.AIOutputController.MeleeAttackOutput && _meleeAttackPreviously)
            {
                Melee = InputStatus.InputButtonStatus.Pressed;
            }
            else if (!_aiBrain.AIOutputController.MeleeAttackOutput && _meleeAttackPreviously)
            {
                Melee = InputStatus.InputButtonStatus.Up;
                _meleeAttackPreviously = false;
            }

            // DriveGunAttack
            EquipmentButton2 = InputStatus.InputButtonStatus.Free;
            // The brain's DriveGunAttack output drives EquipmentButton2. Hide, Free,
            // EquipmentButton1 and SlowDownButton are not written on the AI path.
            if (_aiBrain.AIOutputController.DriveGunAttackOutput && !_driveGunAttackPreviously)
            {
                EquipmentButton2 = InputStatus.InputButtonStatus.Down;
                _driveGunAttackPreviously = true;
            }
            else if (_aiBrain.AIOutputController.DriveGunAttackOutput && _driveGunAttackPreviously)
            {
                EquipmentButton2 = InputStatus.InputButtonStatus.Pressed;
            }
            else if (!_aiBrain.AIOutputController.DriveGunAttackOutput && _driveGunAttackPreviously)
            {
                EquipmentButton2 = InputStatus.InputButtonStatus.Up;
                _driveGunAttackPreviously = false;
            }

            // Suicide
            Suicide = InputStatus.InputButtonStatus.Free;
            if (_aiBrain.AIOutputController.SuicideOutput && !_suicidePreviously)
            {
                Suicide = InputStatus.InputButtonStatus.Down;
                _suicidePreviously = true;
            }
            else if (_aiBrain.AIOutputController.SuicideOutput && _suicidePreviously)
            {
                Suicide = InputStatus.InputButtonStatus.Pressed;
            }
            else if (!_aiBrain.AIOutputController.SuicideOutput && _suicidePreviously)
            {
                Suicide = InputStatus.InputButtonStatus.Up;
                _suicidePreviously = false;
            }

            // Return
            Return = InputStatus.InputButtonStatus.Free;
            if (_aiBrain.AIOutputController.ReturnOutput && !_returnPreviously)
            {
                Return = InputStatus.InputButtonStatus.Down;
                _returnPreviously = true;
            }
            else if (_aiBrain.AIOutputController.ReturnOutput && _returnPreviously)
            {
                Return = InputStatus.InputButtonStatus.Pressed;
            }
            else if (!_aiBrain.AIOutputController.ReturnOutput && _returnPreviously)
            {
                Return = InputStatus.InputButtonStatus.Up;
                _returnPreviously = false;
            }
        }

        /// <summary>
        /// Processes the input for Player
        /// </summary>
        private void PlayerProcessInput()
        {
            // Movement is taken as the Move callback last wrote it; the value drops to zero when
            // that action is canceled.
            MovementInput = _moveStatus;

            // This branch decides which source owns aiming. Pushing the stick hands aim to it, and
            // after release the pointer reclaims aim only once it moves away from a baseline.
            if (CharacterInputType == InputStatus.InputType.Gamepad)
            {
                // gestione toggle da input del gamepad tra gamepad e tastiera
                if (_aimDirectionStatus.magnitude >= _GAMEPAD_AIM_MIN_VALUE
                    && !_aimFromGamepad)
                {
                    _aimFromGamepad = true;
                    // Vector2.down marks that no pointer baseline exists yet. The first frame
                    // after the stick is released replaces it with the current pointer reading.
                    _mousePreviousPosition = Vector2.down;
                }
                else if (_aimDirectionStatus.magnitude < _GAMEPAD_AIM_MIN_VALUE
                         && _aimFromGamepad)
                {
                    if (_mousePreviousPosition == Vector2.down)
                    {
                        _mousePreviousPosition = _aimPositionStatus;
                    }
                    else if (Vector2.Distance(_aimPositionStatus, _mousePreviousPosition) >= _MOUSE_MIN_DISTANCE)
                    {
                        // Distance is measured from the stored baseline, not from the previous
                        // frame, so slow drift also counts. Example: a baseline of (100, 200) and
                        // a pointer at (100, 200.06) give 0.06, which is at least 0.05, so the
                        // pointer takes over aiming.
                        _aimFromGamepad = false;
                    }
                }
            }

            //
            // Management of the mouse idle, that to the aim direction if the mouse is inactive
            //
            if (CharacterInputType == InputStatus.InputType.Keyboard ||
                (CharacterInputType == InputStatus.InputType.Gamepad && !_aimFromGamepad))
            {
                // The pointer path runs for Keyboard, and for Gamepad while the stick does not own
                // aiming, so a gamepad player can still aim with the mouse.
                _mouseCurrentPosition = _aimPositionStatus;
                if (Vector2.Distance(_mouseCurrentPosition, _mousePreviousPosition) < _MOUSE_MIN_DISTANCE)
                {
                    // Within _MOUSE_IDLE_TIME seconds of the last movement the pointer keeps
                    // aiming. Once the timer reaches that limit, aim drops to zero and
                    // KeyboardIdleAim flags the aim as idle. Example: at 60 frames per second a
                    // still pointer reaches 5 s after about 300 frames, and idle aim is reported
                    // from then on.
                    if (_mouseTimer < _MOUSE_IDLE_TIME)
                    {
                        _mouseTimer += Time.deltaTime;
                        // The screen position is converted through the main camera, so AimInput
                        // holds a world position on this path.
                        AimInput = CameraManager.Instance.CameraMain.ScreenToWorldPoint(_mouseCurrentPosition);
                        KeyboardIdleAim = false;
                    }
                    else
                    {
                        AimInput = Vector2.zero;
                        KeyboardIdleAim = true;
                    }
                }
                else
                {
                    AimInput = CameraManager.Instance.CameraMain.ScreenToWorldPoint(_mouseCurrentPosition);
                    // Any move of at least _MOUSE_MIN_DISTANCE between frames restarts the idle
                    // timer.
                    _mouseTimer = 0;
                    KeyboardIdleAim = false;
                }
                // Stored every frame on this path, so the idle test compares consecutive frames.
                _mousePreviousPosition = _mouseCurrentPosition;
            } else
            {
                // Aiming from Gamepad
                AimInput = _aimDirectionStatus;
            }

            // Activate
            Activate = InputStatus.InputButtonStatus.Free;
            // Latch cycle: a callback writes Down once, and this frame reports Down and advances
            // the stored state to Pressed. Later frames report Pressed until a callback writes Up,
            // which is reported for one frame before returning to Free. Every player button below
            // repeats this cycle.
            if (_activateButtonStatus == InputStatus.InputButtonStatus.Down)
            {
                Activate = InputStatus.InputButtonStatus.Down;
                _activateButtonStatus = InputStatus.InputButtonStatus.Pressed;
            }
            else if (_activateButtonStatus == InputStatus.InputButtonStatus.Pressed)
            {
                Activate = InputStatus.InputButtonStatus.Pressed;
            }
            else if (_activateButtonStatus == InputStatus.InputButtonStatus.Up)
            {
                Activate = InputStatus.InputButtonStatus.Up;
                _activateButtonStatus = InputStatus.InputButtonStatus.Free;
            }

            // Return
            Return = InputStatus.InputButtonStatus.Free;
            if (_returnButtonStatus == InputStatus.InputButtonStatus.Down)
            {
                Return = InputStatus.InputButtonStatus.Down;
                _returnButtonStatus = InputStatus.InputButtonStatus.Pressed;
            }
            else if (_returnButtonStatus == InputStatus.InputButtonStatus.Pressed)
            {
                Return = InputStatus.InputButtonStatus.Pressed;
            }
            else if (_returnButtonStatus == InputStatus.InputButtonStatus.Up)
            {
                Return = InputStatus.InputButtonStatus.Up;
                _returnButtonStatus = InputStatus.InputButtonStatus.Free;
            }

            // Hide
            Hide = InputStatus.InputButtonStatus.Free;
            if (_hideButtonStatus == InputStatus.InputButtonStatus.Down)
            {
                Hide = InputStatus.InputButtonStatus.Down;
                _hideButtonStatus = InputStatus.InputButtonStatus.Pressed;
            }
            else if (_hideButtonStatus == InputStatus.InputButtonStatus.Pressed)
            {
                Hide = InputStatus.InputButtonStatus.Pressed;
            }
            else if (_hideButtonStatus == InputStatus.InputButtonStatus.Up)
            {
                Hide = InputStatus.InputButtonStatus.Up;
                _hideButtonStatus = InputStatus.InputButtonStatus.Free;
            }

            // Jump
            Jump = InputStatus.InputButtonStatus.Free;
            if (_jumpButtonStatus == InputStatus.InputButtonStatus.Down)
            {
                Jump = InputStatus.InputButtonStatus.Down;
                _jumpButtonStatus = InputStatus.InputButtonStatus.Pressed;
            }
            else if (_jumpButtonStatus == InputStatus.InputButtonStatus.Pressed)
            {
                Jump = InputStatus.InputButtonStatus.Pressed;
            }
            else if (_jumpButtonStatus == InputStatus.InputButtonStatus.Up)
            {
                Jump = InputStatus.InputButtonStatus.Up;
                _jumpButtonStatus = InputStatus.InputButtonStatus.Free;
            }

            // Free
            Free = InputStatus.InputButtonStatus.Free;
            if (_freeButtonStatus == InputStatus.InputButtonStatus.Down)
            {
                Free = InputStatus.InputButtonStatus.Down;
                _freeButtonStatus = InputStatus.InputButtonStatus.Pressed;
            }
            else if (_freeButtonStatus == InputStatus.InputButtonStatus.Pressed)
            {
                Free = InputStatus.InputButtonStatus.Pressed;
            }
            else if (_freeButtonStatus == InputStatus.InputButtonStatus.Up)
            {
                Free = InputStatus.InputButtonStatus.Up;
                _freeButtonStatus = InputStatus.InputButtonStatus.Free;
            }

            // Suicide
            Suicide = InputStatus.InputButtonStatus.Free;
            if (_suicideButtonStatus == InputStatus.InputButtonStatus.Down)
            {
                Suicide = InputStatus.InputButtonStatus.Down;
                _suicideButtonStatus = InputStatus.InputButtonStatus.Pressed;
            }
            else if (_suicideButtonStatus == InputStatus.InputButtonStatus.Pressed)
            {
                Suicide = InputStatus.InputButtonStatus.Pressed;
            }
            else if (_suicideButtonStatus == InputStatus.InputButtonStatus.Up)
            {
                Suicide = InputStatus.InputButtonStatus.Up;
                _suicideButtonStatus = InputStatus.InputButtonStatus.Free;
            }

            // Melee
            Melee = InputStatus.InputButtonStatus.Free;
            if (_meleeButtonStatus == InputStatus.InputButtonStatus.Down)
            {
                Melee = InputStatus.InputButtonStatus.Down;
                _meleeButtonStatus = InputStatus.InputButtonStatus.Pressed;
            }
            else if (_meleeButtonStatus == InputStatus.InputButtonStatus.Pressed)
            {
                Melee = InputStatus.InputButtonStatus.Pressed;
            }
            else if (_meleeButtonStatus == InputStatus.InputButtonStatus.Up)
            {
                Melee = InputStatus.InputButtonStatus.Up;
                _meleeButtonStatus = InputStatus.InputButtonStatus.Free;
            }

            // EquipmentButton1
            EquipmentButton1 = InputStatus.InputButtonStatus.Free;
            if (_equipmentButton1Status == InputStatus.InputButtonStatus.Down)
            {
                EquipmentButton1 = InputStatus.InputButtonStatus.Down;
                _equipmentButton1Status = InputStatus.InputButtonStatus.Pressed;
            }
            else if (_equipmentButton1Status == InputStatus.InputButtonStatus.Pressed)
            {
                EquipmentButton1 = InputStatus.InputButtonStatus.Pressed;
            }
            else if (_equipmentButton1Status == InputStatus.InputButtonStatus.Up)
            {
                EquipmentButton1 = InputStatus.InputButtonStatus.Up;
                _equipmentButton1Status = InputStatus.InputButtonStatus.Free;
            }

            // EquipmentButton2
            EquipmentButton2 = InputStatus.InputButtonStatus.Free;
            // EquipmentButton2 is also written by the AI path, but only one of the two routines
            // runs for a given input type.
            if (_equipmentButton2Status == InputStatus.InputButtonStatus.Down)
            {
                EquipmentButton2 = InputStatus.InputButtonStatus.Down;
                _equipmentButton2Status = InputStatus.InputButtonStatus.Pressed;
            }
            else if (_equipmentButton2Status == InputStatus.InputButtonStatus.Pressed)
            {
                EquipmentButton2 = InputStatus.InputButtonStatus.Pressed;
            }
            else if (_equipmentButton2Status == InputStatus.InputButtonStatus.Up)
            {
                EquipmentButton2 = InputStatus.InputButtonStatus.Up;
                _equipmentButton2Status = InputStatus.InputButtonStatus.Free;
            }

            // SlowDown
            SlowDownButton = InputStatus.InputButtonStatus.Free;
            if (_slowDownButtonStatus == InputStatus.InputButtonStatus.Down)
            {
                SlowDownButton = InputStatus.InputButtonStatus.Down;
                _slowDownButtonStatus = InputStatus.InputButtonStatus.Pressed;
            }
            else if (_slowDownButtonStatus == InputStatus.InputButtonStatus.Pressed)
            {
                SlowDownButton = InputStatus.InputButtonStatus.Pressed;
            }
            else if (_slowDownButtonStatus == InputStatus.InputButtonStatus.Up)
            {
                SlowDownButton = InputStatus.InputButtonStatus.Up;
                _slowDownButtonStatus = InputStatus.InputButtonStatus.Free;
            }
        }

        /// <summary>
        /// Placeholder value for ScriptProcessInput - Null Object Pattern 
        /// </summary>
        private void ScriptProcessInputDummy()
        {
        }

        /// <summary>
        /// Sets the currently active method to read the input
        /// </summary>
        private void SetDelegateProcessInput()
        {
            if (CharacterInputType == InputStatus.InputType.AI)
            {
                // Null until Initialization fetches the brain. ChangeInputType can run earlier
                // through OnMMEvent, since OnEnable subscribes before Start.
                if (_aiBrain != null)
                {
                    _aiBrain.Connect();
                }
                // Device actions are disabled so player input cannot feed status fields while the
                // brain drives the character.
                _inputActions.Disable();
                _delegateProcessInput = AIProcessInput;
            }
            else if (CharacterInputType == InputStatus.InputType.Script)
            {
                // The Script routine writes nothing, so ProcessInput leaves the public inputs
                // unchanged.
                if (_aiBrain != null)
                {
                    _aiBrain.Disconnect();
                }
                _delegateProcessInput = ScriptProcessInputDummy;
                _inputActions.Disable();
            }
            else
            {
                if (_aiBrain != null)
                {
                    _aiBrain.Disconnect();
                }
                _delegateProcessInput = PlayerProcessInput;
                // Actions must be enabled before callbacks fire; the mask then limits which
                // bindings respond for this input type.
                _inputActions.Enable();
                ChangeBindingMask(CharacterInputType);
            }
        }

        public void OnMMEvent(GameEvents.InputDeviceChange eventType)
        {
            // Only player-driven characters follow device changes; AI and Script characters ignore
            // the event.
            if (CharacterInputType == InputStatus.InputType.Gamepad || CharacterInputType == InputStatus.InputType.Keyboard)
            {
                // ChangeInputType again asks InputDeviceManager for the current type, so the
                // event's own payload is not read.
                ChangeInputType(InputDeviceManager.Instance.CurrentInputType);
                ResetButtonsStatus();
            }
        }

        #endregion


        #region InputActions management

        /// <summary>
        /// Changes the input bindings for the actions in the floating controller (E.g.: if keyboard excluding access bindings to gamepad)
        /// </summary>
        /// <param name="inputType"></param>
        private void ChangeBindingMask(InputStatus.InputType inputType)
        {
            if (inputType == InputStatus.InputType.Keyboard)
            {
                // Only bindings in the "Keyboard" group stay active, which shuts out gamepad
                // bindings.
                _inputActions.bindingMask = InputBinding.MaskByGroup("Keyboard");
            }
            else
            {
                // With no mask every binding responds, including the pointer. This lets the
                // Gamepad path notice mouse movement and hand aiming back to it.
                _inputActions.bindingMask = null;
            }
        }

        /// <summary>
        /// Sets all the current overrides in the input actions
        /// </summary>
        private void SetInputActionsOverride()
        {
            // Every binding in every action map is checked against the saved overrides, which
            // GameManager supplies keyed by binding id.
            foreach (InputActionMap inputActionMap in _inputActions.asset.actionMaps)
            {
                var bindings = inputActionMap.bindings;
                for (int i = 0; i < bindings.Count; ++i)
                {
                    Dictionary<Guid, string> inputBinding = GameManager.Instance.GetInputBinding();
                    string actionOverridePath;
                    // Bindings with no saved entry keep their default path.
                    if (inputBinding.TryGetValue(bindings[i].id, out actionOverridePath))
                    {
                        // The override is applied by binding index within the map, which matches
                        // the loop index over that map's bindings.
                        inputActionMap.ApplyBindingOverride(i,
                            new InputBinding
                            {
                                overridePath = actionOverridePath
                            }
                        );
                    }
                }
            }
        }

        /// <summary>
        /// Associates a delegate to InputActions performed and canceled events
        /// </summary>
        private void AddDelegateOnActions()
        {
            // Move
            Action<InputAction.CallbackContext> moveDelegatePerformed = (ctx) => VectorInputAction(ctx, ref _moveStatus);
            // Each lambda passes a field by ref, so the callback writes straight into the status
            // field that PlayerProcessInput reads.
            _inputActionPerformedDelegates.Add(_inputActions.Player.Move, moveDelegatePerformed);
            _inputActions.Player.Move.performed += moveDelegatePerformed;
            // Vector actions also handle canceled, which resets the value to zero when the control
            // returns to rest.
            Action<InputAction.CallbackContext> moveDelegateCanceled = (ctx) => _moveStatus = Vector2.zero;
            _inputActionCanceledDelegates.Add(_inputActions.Player.Move, moveDelegateCanceled);
            _inputActions.Player.Move.canceled += moveDelegateCanceled;

            // AimPosition
            Action<InputAction.CallbackContext> aimPositionDelegatePerformed = (ctx) => VectorInputAction(ctx, ref _aimPositionStatus);
            _inputActionPerformedDelegates.Add(_inputActions.Player.AimPosition, aimPositionDelegatePerformed);
            _inputActions.Player.AimPosition.performed += aimPositionDelegatePerformed;
            Action<InputAction.CallbackContext> aimPositionDelegateCanceled = (ctx) => _aimPositionStatus = Vector2.zero;
            _inputActionCanceledDelegates.Add(_inputActions.Player.AimPosition, aimPositionDelegateCanceled);
            _inputActions.Player.AimPosition.canceled += aimPositionDelegateCanceled;

            // AimDirection
            Action<InputAction.CallbackContext> aimDirectionDelegatePerformed = (ctx) => VectorInputAction(ctx, ref _aimDirectionStatus);
            _inputActionPerformedDelegates.Add(_inputActions.Player.AimDirection, aimDirectionDelegatePerformed);
            _inputActions.Player.AimDirection.performed += aimDirectionDelegatePerformed;
            Action<InputAction.CallbackContext> aimDirectionDelegateCanceled = (ctx) => _aimDirectionStatus = Vector2.zero;
            _inputActionCanceledDelegates.Add(_inputActions.Player.AimDirection, aimDirectionDelegateCanceled);
            _inputActions.Player.AimDirection.canceled += aimDirectionDelegateCanceled;

            // Jump
            Action<InputAction.CallbackContext> jumpDelegatePerformed = (ctx) => ButtonInputAction(ctx, ref _jumpButtonStatus);
            // Button actions subscribe only to performed. ButtonInputAction derives Up and Free
            // from the value and release flag it reads in those same callbacks.
            _inputActionPerformedDelegates.Add(_inputActions.Player.Jump, jumpDelegatePerformed);
            _inputActions.Player.Jump.performed += jumpDelegatePerformed;

            // Melee
            Action<InputAction.CallbackContext> meleeDelegatePerformed = (ctx) => ButtonInputAction(ctx, ref _meleeButtonStatus);
            _inputActionPerformedDelegates.Add(_inputActions.Player.Melee, meleeDelegatePerformed);
            _inputActions.Player.Melee.performed += meleeDelegatePerformed;

            // Activate
            Action<InputAction.CallbackContext> activateDelegatePerformed = (ctx) => ButtonInputAction(ctx, ref _activateButtonStatus);
            _inputActionPerformedDelegates.Add(_inputActions.Player.Activate, activateDelegatePerformed);
            _inputActions.Player.Activate.performed += activateDelegatePerformed;

            // Hide
            Action<InputAction.CallbackContext> hideDelegatePerformed = (ctx) => ButtonInputAction(ctx, ref _hideButtonStatus);
            _inputActionPerformedDelegates.Add(_inputActions.Player.Hide, hideDelegatePerformed);
            _inputActions.Player.Hide.performed += hideDelegatePerformed;

            // EquipmentButton1
            Action<InputAction.CallbackContext> equipmentButton1DelegatePerformed = (ctx) => ButtonInputAction(ctx, ref _equipmentButton1Status);
            _inputActionPerformedDelegates.Add(_inputActions.Player.EquipmentButton1, equipmentButton1DelegatePerformed);
            _inputActions.Player.EquipmentButton1.performed += equipmentButton1DelegatePerformed;

            // EquipmentButton2
            Action<InputAction.CallbackContext> equipmentButton2DelegatePerformed = (ctx) => ButtonInputAction(ctx, ref _equipmentButton2Status);
            _inputActionPerformedDelegates.Add(_inputActions.Player.EquipmentButton2, equipmentButton2DelegatePerformed);
            _inputActions.Player.EquipmentButton2.performed += equipmentButton2DelegatePerformed;

            // Free
            Action<InputAction.CallbackContext> freeDelegatePerformed = (ctx) => ButtonInputAction(ctx, ref _freeButtonStatus);
            _inputActionPerformedDelegates.Add(_inputActions.Player.Free, freeDelegatePerformed);
            _inputActions.Player.Free.performed += freeDelegatePerformed;

            // Suicide
            Action<InputAction.CallbackContext> suicideDelegatePerformed = (ctx) => ButtonInputAction(ctx, ref _suicideButtonStatus);
            _inputActionPerformedDelegates.Add(_inputActions.Player.Suicide, suicideDelegatePerformed);
            _inputActions.Player.Suicide.performed += suicideDelegatePerformed;

            // SlowDown
            Action<InputAction.CallbackContext> slowDownDelegatePerformed = (ctx) => ButtonInputAction(ctx, ref _slowDownButtonStatus);
            _inputActionPerformedDelegates.Add(_inputActions.Player.SlowDown, slowDownDelegatePerformed);
            _inputActions.Player.SlowDown.performed += slowDownDelegatePerformed;
        }

        /// <summary>
        /// Remove delegates from actions
        /// </summary>
        private void RemoveDelegatesOnActions()
        {
            // Removing the stored instance detaches exactly the handler added in
            // AddDelegateOnActions.
            foreach (InputAction actionKey in _inputActionPerformedDelegates.Keys)
            {
                actionKey.performed -= _inputActionPerformedDelegates[actionKey];
            }
            foreach (InputAction actionKey in _inputActionCanceledDelegates.Keys)
            {
                actionKey.canceled -= _inputActionCanceledDelegates[actionKey];
            }
        }

        /// <summary>
        /// Action associated with the 'performed' event of the button actions
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="buttonStatus"></param>
        private void ButtonInputAction(InputAction.CallbackContext ctx, ref InputStatus.InputButtonStatus buttonStatus)
        {
            /* Update input device */
            if (ctx.ReadValueAsButton() == true)
            {
                // Only presses, not releases, mark the device as the last one used.
                InputDeviceManager.Instance.LastInputDeviceUsed(ctx.control.device);
            }

            /* buttonTriggerPressState status management */
            if ((ctx.ReadValueAsButton() == true) && ((ButtonControl)ctx.control).wasPressedThisFrame)
            {
                // A press first seen this frame becomes Down. The branches below give Pressed for
                // a held value, Up for a release seen this frame and Free otherwise, and
                // PlayerProcessInput then advances Down and Up by itself. Reading these flags
                // needs the bound control to be a ButtonControl.
                buttonStatus = InputStatus.InputButtonStatus.Down;
            }
            else if ((ctx.ReadValueAsButton() == true) && !((ButtonControl)ctx.control).wasPressedThisFrame)
            {
                buttonStatus = InputStatus.InputButtonStatus.Pressed;
            }
            else if ((ctx.ReadValueAsButton() == false) && ((ButtonControl)ctx.control).wasReleasedThisFrame)
            {
                buttonStatus = InputStatus.InputButtonStatus.Up;
            }
            else if ((ctx.ReadValueAsButton() == false) && !((ButtonControl)ctx.control).wasReleasedThisFrame)
            {
                buttonStatus = InputStatus.InputButtonStatus.Free;
            }
        }

        /// <summary>
        /// Action associated with the 'performed' event of the vector actions
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="vectorValue"></param>
        private void VectorInputAction(InputAction.CallbackContext ctx, ref Vector2 vectorValue)
        {
            // The value is stored first, so the status field is updated whatever the device checks
            // below decide.
            vectorValue = ctx.ReadValue<Vector2>();

            // Devices the manager classifies as Keyboard (the mouse too) never become the last
            // used device through vector input.
            if (InputDeviceManager.Instance.GetInputDeviceFromHWDevice(ctx.control.device) != InputStatus.InputDevice.Keyboard)
            {
                InputDeviceManager.Instance.LastInputDeviceUsed(ctx.control.device);
            }
            // Pointer speed is checked only when the current device is not in the Keyboard class,
            // or when the cursor is hidden for a cutscene.
            if (InputDeviceManager.Instance.CurrentInputDevice != InputStatus.InputDevice.Keyboard
                || InputDeviceManager.Instance.IsCursorHideForCutscene())
            {
                if (InputDeviceManager.Instance.IsMouse(ctx.control.device))
                {
                    // Speed is pixels moved since the previous mouse event divided by elapsed real
                    // seconds, checked only if that event came less than 0.5 s ago. Example: 1500
                    // pixels in 0.2 s is 7500 per second, above 6000, so the cursor is forced
                    // visible; 600 pixels in 0.2 s is 3000 and changes nothing.
                    if (Time.realtimeSinceStartup - _lastMousePositionTime < 0.5f
                        && (Vector2.Distance(_lastMousePosition, Input.mousePosition) / (Time.realtimeSinceStartup - _lastMousePositionTime)) > 6000)
                    {
                        InputDeviceManager.Instance.ForceCursorVisible();
                    }
                    // Updated on every mouse event on this path, so each check measures from the
                    // previous event. Real time keeps the measure independent of the game's time
                    // scale.
                    _lastMousePosition = Input.mousePosition;
                    _lastMousePositionTime = Time.realtimeSinceStartup;
                }
            }
        }

        #endregion
    }
}
