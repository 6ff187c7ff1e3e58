/*
 * Moves a grounded character left or right from movement input, picks its next walking, running or
 * idle state, queues the matching animation requests on numbered animation layers, and runs the
 * landing sequence after a fall. On each ProcessAbility tick, input is read and CheckPermission
 * gates on character mode and action state before calling CalculateWalk, CalculateStatus and
 * CalculateAnimation in that order. CalculateWalk stores the horizontal result in _targetVelocity,
 * and the two later steps classify that same value, so they must run after it. Trigger callbacks
 * switch between forced walking, curve-based walking driven by the playing Spine animation, and
 * speed caps. ResetAbility and trigger exits restore the stored defaults.
 */
using UnityEngine;
using static SelveRa.EvbeLia.CharacterStatus;
using static SelveRa.EvbeLia.FMODEventsAndParameters;
using static SelveRa.EvbeLia.AnimationStructs;

namespace SelveRa.EvbeLia
{
    public class WalkAbility : CharacterAbility
    {
        #region VARIABLES

        /// <summary>
        /// Full run speed. Walking uses half of this value, and the same half is the boundary
        /// CalculateStatus and CalculateAnimation use to tell walking from running.
        /// </summary>
        [Header("Horizontal speed")]
        [SerializeField] private float _walkSpeed = 1f;

        /// <summary>
        /// Speed that replaces _walkSpeed inside a plain curve-based walk trigger. Curve movement
        /// then peaks at half of it.
        /// </summary>
        [Header("Horizontal curve based speed")]
        [SerializeField] private float _curveBasedWalkSpeed = .5f;
        /// <summary>
        /// Maps normalized progress through the current looping walk animation to a fraction of the
        /// half-speed target. Mathf.Lerp clamps its result to the 0..1 range.
        /// </summary>
        [SerializeField] private AnimationCurve _walkCurve;
        /// <summary>
        /// Same kind of curve, used while a walk-start animation plays.
        /// </summary>
        [SerializeField] private AnimationCurve _walkStartCurve;

        [Header("Walk animations")]
        [SerializeField] private float _walkAnimationTimeScale = 1f;
        /// <summary>
        /// Copied into the run-forward request's TimeScale in Initialization and ResetAbility, as
        /// the walk value above is for walk-forward.
        /// </summary>
        [SerializeField] private float _runAnimationTimeScale = 1f;

        /// <summary>
        /// Seconds of continuous falling after which landing uses the very-high-heights animation
        /// and freezes the character. A fall exactly this long still gets the normal landing.
        /// </summary>
        [Header("Land animations")]
        [SerializeField] private float _fallDownTimeLandFromVeryHighHeights = 3f;

        /// <summary>
        /// Inspector speed captured at startup, so trigger exits and resets can undo speed
        /// overrides.
        /// </summary>
        private float _originalWalkSpeed;

        /// <summary>
        /// Horizontal speed chosen by Walk, Run or CurveBasedWalk this tick. Zero means no write to
        /// the physics velocity.
        /// </summary>
        private float _horizontalTargetVector;
        private Vector2 _characterWalkInput;
        private InputStatus.InputButtonStatus _runInput;
        /// <summary>
        /// Physics velocity with this ability's horizontal override applied. It keeps its last
        /// value on ticks where CalculateWalk returns early.
        /// </summary>
        private Vector2 _targetVelocity;

        // Animations
        private readonly float _WALK_MIN_INPUT = 0.2f;
        /// <summary>
        /// Stick deflections at or below _WALK_MIN_INPUT give no movement. On non-keyboard input,
        /// deflections above _WALK_MAX_INPUT run, and those in between walk.
        /// </summary>
        private readonly float _WALK_MAX_INPUT = GameConstants.MIN_RUN_INPUT;
        private AnimationRequest _idleAnimationRequest = new(
            CharacterAnimationStates.Idle,
            true,
            0f,
            1f,
            0.2f,
            1f,
            false,
            false);
        private AnimationRequest _walkForwardAnimationRequest = new(
            CharacterAnimationStates.WalkForward,
            true,
            0f,
            1f,
            0.2f,
            1f,
            false,
            false);
        private AnimationRequest _runForwardAnimationRequest = new(
            CharacterAnimationStates.RunForward,
            true,
            0f,
            1f,
            0.2f,
            1f,
            false,
            false);
        private AnimationRequest _walkBackwardAnimationRequest = new(
            CharacterAnimationStates.WalkBackward,
            true,
            0f,
            1f,
            0.2f,
            1f,
            false,
            false);
        private AnimationRequest _runBackwardAnimationRequest = new(
            CharacterAnimationStates.RunBackward,
            true,
            0f,
            1f,
            0.2f,
            1f,
            false,
            false);
        private AnimationRequest _clearAnimationRequest = new(
            CharacterAnimationStates.Clear,
            false,
            0f,
            1f,
            0.2f,
            1f,
            true,
            false);
        private AnimationRequest _landingAnimationRequest = new(
            CharacterAnimationStates.Land,
            false,
            0f,
            1f,
            0f,
            1f,
            false,
            false);
        private AnimationRequest _landingHighHeightsAnimationRequest = new(
            CharacterAnimationStates.LandHighHeights,
            false,
            0f,
            1f,
            0.2f,
            1f,
            false,
            false);
        private AnimationRequest _landingVeryHighHeightsAnimationRequest = new(
            CharacterAnimationStates.LandVeryHighHeights,
            false,
            0f,
            1f,
            0.2f,
            1f,
            false,
            false);
        private AnimationRequest _emptyAnimationRequest = new(
            CharacterAnimationStates.Empty,
            false,
            0f,
            1f,
            0.2f,
            1f,
            true,
            true);
        private AnimationRequest _curveBasedWalkIdleAnimationRequest = new(
            CharacterAnimationStates.CurveBasedWalkIdle,
            true,
            0f,
            1f,
            0.2f,
            1f,
            false,
            false);
        private AnimationRequest _curveBasedWalkIdleWarmupAnimationRequest = new(
            CharacterAnimationStates.CurveBasedWalkIdle,
            false,
            0f,
            1f,
            0.2f,
            1f,
            false,
            true);
        private AnimationRequest _curveBasedWalkAnimationRequest = new(
            CharacterAnimationStates.CurveBasedWalk,
            true,
            0f,
            1f,
            0.2f,
            1f,
            false,
            false);
        private AnimationRequest _curveBasedWalkIdleStartedAnimationRequest = new(
            CharacterAnimationStates.CurveBasedWalkIdleStarted,
            true,
            0f,
            1f,
            0.2f,
            1f,
            false,
            false);
        /// <summary>
        /// Sent on layer 4, followed by the empty request, the first time a curve-based walk moves.
        /// </summary>
        private AnimationRequest _curveBasedWalkStartAnimationRequest = new(
            CharacterAnimationStates.CurveBasedWalkStart,
            false,
            0f,
            1f,
            .2f,
            1f,
            false,
            false);
        /// <summary>
        /// Set while inside a force-walk trigger. The character walks even when input would make it
        /// run.
        /// </summary>
        private bool _forceWalk = false;
        private bool _curveBasedWalkActive = false;
        /// <summary>
        /// Marks that the start or warmup animation was already queued for the current curve-based
        /// walk, so it is not queued again.
        /// </summary>
        private bool _curveBasedWalkStarted = false;
        /// <summary>
        /// Copied from an override trigger. When set, standing still in curve mode plays the idle
        /// once on layer 1 as a warmup instead of looping it on layer 0.
        /// </summary>
        private bool _curveWithWarmup = false;
        /// <summary>
        /// Seconds elapsed in the current curve-driven animation cycle. It wraps to 0 once it
        /// passes the animation's duration.
        /// </summary>
        private float _curveTime;
        /// <summary>
        /// Seconds the character has been in the Falling state. It picks the landing type when
        /// ground is touched.
        /// </summary>
        private float _timerFallDown;
        /// <summary>
        /// True while a landing animation holds the character in place. It blocks status changes
        /// and fall timing.
        /// </summary>
        private bool _landing;
        #endregion

        #region INITIALIZATION
        protected override void Initialization()
        {
            base.Initialization();

            // Must run before any trigger can change _walkSpeed, or the restored value would be an
            // override.
            _originalWalkSpeed = _walkSpeed;

            // The requests are fields built with fixed values, so the inspector time scales are
            // applied here.
            _walkForwardAnimationRequest.TimeScale = _walkAnimationTimeScale;
            _runForwardAnimationRequest.TimeScale = _runAnimationTimeScale;
            _timerFallDown = 0f;
            _landing = false;
        }

        protected override void LateInitialization()
        {
            base.LateInitialization();
            ConnectAbility();
        }
        #endregion

        #region ABILITY - EXECUTION
        public override void ProcessAbility()
        {
            base.ProcessAbility();

            GetInput();
            // Input is read first so CheckPermission's movement decisions use this tick's values.
            CheckPermission();
        }
        #endregion

        #region RESET

        public override void ResetAbility(bool Instantly = false)
        {
            base.ResetAbility(Instantly);

            // Restores the state Initialization sets up and leaves every trigger mode.
            // _curveWithWarmup and any curves copied from an override trigger are not changed
            // here.
            _walkForwardAnimationRequest.TimeScale = _walkAnimationTimeScale;
            _runForwardAnimationRequest.TimeScale = _runAnimationTimeScale;
            _forceWalk = false;
            _curveBasedWalkActive = false;
            _curveBasedWalkStarted = false;

            _timerFallDown = 0f;
            _landing = false;

            _walkSpeed = _originalWalkSpeed;
        }
        #endregion

        #region INPUT

        /// <summary>
        /// Caches the movement vector and button state from the input controller for this tick.
        /// </summary>
        private void GetInput()
        {
            _characterWalkInput = _characterInputController.MovementInput;
            // When this button reads Pressed on keyboard input, CalculateWalk walks instead of
            // running.
            _runInput = _characterInputController.SlowDownButton;
        }

        #endregion

        #region CHARACTER BEHAVIOUR

        /// <summary>
        /// Runs the three movement steps only when the character mode and the current action state
        /// allow them.
        /// </summary>
        private void CheckPermission()
        {
            // Only checking out CHARACTER MODE
            if (_character.CharacterMode.CurrentState is CharacterModes.Script or
                CharacterModes.Dead or
                CharacterModes.Control or
                CharacterModes.Ready or
                CharacterModes.Paused or
                CharacterModes.None)
            {
                return;
            }

            // Only checking out CHARACTER ACTION STATE
            if (_character.CharacterActionState.CurrentState is CharacterActionStates.None or
                CharacterActionStates.Idle or
                CharacterActionStates.Walking or
                CharacterActionStates.Running or
                CharacterActionStates.Falling or
                CharacterActionStates.Sliding or
                CharacterActionStates.Melee)
            {
                // Jumping is left out here, so no new velocity is computed mid-jump, but the next
                // block still classifies state and animation from the last _targetVelocity.
                CalculateWalk();
            }

            // Checking out CHARACTER MODE and CHARACTER ACTION STATE
            if (_character.CharacterActionState.CurrentState is CharacterActionStates.None or
                CharacterActionStates.Idle or
                CharacterActionStates.Walking or
                CharacterActionStates.Running or
                CharacterActionStates.Jumping or
                CharacterActionStates.Falling or
                CharacterActionStates.Sliding or
                CharacterActionStates.Melee)
            {
                CalculateStatus();
                // Animation is chosen after status so both read the same _targetVelocity.
                CalculateAnimation();
            }
        }

        private void CalculateWalk()
        {
            // Only a grounded, active character is steered. Airborne velocity stays untouched.
            if (!Active || !_characterPhysicsController.CollisionInformation.Below)
            {
                return;
            }

            // Starts from the current physics velocity, so with no qualifying input x keeps
            // whatever the physics already has.
            _targetVelocity = _characterPhysicsController.Velocity;
            _horizontalTargetVector = 0f;

            if (_characterInputController.CharacterInputType == InputStatus.InputType.Keyboard)
            {
                // Keyboard input counts only past the dead zone. Pressure level does not matter
                // beyond it.
                if (Mathf.Abs(_characterWalkInput.x) > _WALK_MIN_INPUT)
                {
                    // A pressed button slows the keyboard player to a walk, or to curve-based
                    // movement in curve mode.
                    if (_runInput == InputStatus.InputButtonStatus.Pressed)
                    {
                        if (_curveBasedWalkActive)
                        {
                            CurveBasedWalk();
                        }
                        else
                        {
                            Walk();
                        }
                    }
                    else
                    {
                        // Without the button, keyboard defaults to running unless a trigger forces
                        // walk or curve mode.
                        if (_forceWalk)
                        {
                            Walk();
                        }
                        else if (_curveBasedWalkActive)
                        {
                            CurveBasedWalk();
                        }
                        else
                        {
                            Run();
                        }
                    }
                }
            }
            else
            {
                // Analog input walks in the middle band and runs above it, so partial stick tilt
                // gives walking speed.
                if (Mathf.Abs(_characterWalkInput.x) <= _WALK_MAX_INPUT && Mathf.Abs(_characterWalkInput.x) > _WALK_MIN_INPUT)
                {
                    if (_curveBasedWalkActive)
                    {
                        CurveBasedWalk();
                    }
                    else
                    {
                        Walk();
                    }
                }
                else if (Mathf.Abs(_characterWalkInput.x) > _WALK_MAX_INPUT)
                {
                    if (_forceWalk)
                    {
                        Walk();
                    }
                    else if (_curveBasedWalkActive)
                    {
                        CurveBasedWalk();
                    }
                    else
                    {
                        Run();
                    }
                }
            }

            // A zero result keeps the physics velocity as it was rather than stopping the
            // character. This also happens when a speed curve evaluates to 0.
            if (_horizontalTargetVector != 0f)
            {
                _targetVelocity.x = _horizontalTargetVector;
                _characterPhysicsController.Velocity = _targetVelocity;
            }
        }

        /// <summary>
        /// Picks the next action state from the horizontal speed. Example with _walkSpeed 1: Walk
        /// gives 0.5, which is ≤ 0.5, so Walking; Run gives 1, so Running.
        /// </summary>
        private void CalculateStatus()
        {
            // Skipped during a landing so the landing code can keep the character pinned in
            // Falling.
            if (!Active || !_characterPhysicsController.CollisionInformation.Below || _landing)
            {
                return;
            }

            // Exact zero is needed for Idle. Any other speed with vertical velocity not exactly 0
            // leaves the next state unchanged.
            if (_targetVelocity.x == 0f)
            {
                _character.NextCharacterState = CharacterActionStates.Idle;
            }
            else if (Mathf.Abs(_targetVelocity.x) <= _walkSpeed / 2 && Mathf.Abs(_targetVelocity.x) > 0f && _targetVelocity.y == 0f)
            {
                _character.NextCharacterState = CharacterActionStates.Walking;
            }
            else if (Mathf.Abs(_targetVelocity.x) > _walkSpeed / 2 && _targetVelocity.y == 0f)
            {
                _character.NextCharacterState = CharacterActionStates.Running;
            }
        }

        /// <summary>
        /// Fills the per-layer animation request lists from the chosen speed, then handles the
        /// landing sequence when a fall ends. Layer 0 carries locomotion, layer 1 carries landing
        /// and warmup, and layer 4 carries the curve walk start.
        /// </summary>
        private void CalculateAnimation()
        {
            // If falling down, controlling the time of falling down
            if (_character.CharacterActionState.CurrentState == CharacterActionStates.Falling && !_landing)
            {
                // The timer runs before the grounded check so airborne ticks are counted too. It
                // is frozen while _landing is set.
                _timerFallDown += Time.deltaTime;
            }
            else if (_timerFallDown != 0f)
            {
                _timerFallDown = 0f;
            }

            if (!Active || !_characterPhysicsController.CollisionInformation.Below)
            {
                return;
            }

            // Idle branch. In curve mode, which idle plays depends on whether the walk already
            // started and whether a warmup was requested.
            if (_targetVelocity.x == 0f)
            {
                if (!_curveBasedWalkActive)
                {
                    _character.NextAnimationDictionary[0].Clear();
                    _character.NextAnimationDictionary[0].Add(_idleAnimationRequest);
                }
                else if (_curveBasedWalkActive && _curveBasedWalkStarted)
                {
                    // After a curve walk has started, stopping plays the started-idle animation
                    // and restarts the speed curve cycle.
                    _character.NextAnimationDictionary[0].Clear();
                    _character.NextAnimationDictionary[0].Add(_curveBasedWalkIdleStartedAnimationRequest);
                    _curveTime = 0f;
                }
                else if (_curveBasedWalkActive && !_curveBasedWalkStarted)
                {
                    if (_curveWithWarmup)
                    {
                        // Warmup plays on layer 1 followed by the empty request and is marked
                        // started, so it is queued only once.
                        _character.NextAnimationDictionary[1].Clear();
                        _character.NextAnimationDictionary[1].Add(_curveBasedWalkIdleAnimationRequest);
                        _character.NextAnimationDictionary[1].Add(_emptyAnimationRequest);
                        _curveBasedWalkStarted = true;
                    }
                    else
                    {
                        _character.NextAnimationDictionary[0].Clear();
                        _character.NextAnimationDictionary[0].Add(_curveBasedWalkIdleAnimationRequest);
                    }

                    // Any curve-mode idle restarts the speed curve from the beginning of the next
                    // animation.
                    _curveTime = 0f;
                }
            }
            else if (Mathf.Abs(_targetVelocity.x) <= _walkSpeed / 2 && Mathf.Abs(_targetVelocity.x) > 0f && _targetVelocity.y == 0f)
            {
                // Walking band uses the same walkSpeed/2 threshold as CalculateStatus.
                _character.NextAnimationDictionary[0].Clear();

                // Backward plays when a nonzero aim direction differs from the flip value, meaning
                // the character moves while aiming the other way. Curve mode ignores aim.
                if (_characterAnimatorController.AimDirection != 0 && _characterAnimatorController.AimDirection != _characterPhysicsController.CollisionInformation.IsFlip && !_curveBasedWalkActive)
                {
                    _character.NextAnimationDictionary[0].Add(_walkBackwardAnimationRequest);
                }
                else if (!_curveBasedWalkActive)
                {
                    _character.NextAnimationDictionary[0].Add(_walkForwardAnimationRequest);
                }
                else if (_curveBasedWalkActive)
                {
                    if (!_curveBasedWalkStarted)
                    {
                        _character.NextAnimationDictionary[4].Clear();
                        _character.NextAnimationDictionary[4].Add(_curveBasedWalkStartAnimationRequest);
                        _character.NextAnimationDictionary[4].Add(_emptyAnimationRequest);
                        _curveBasedWalkStarted = true;
                    }

                    _character.NextAnimationDictionary[0].Add(_curveBasedWalkAnimationRequest);

                    // In curve mode the facing follows the movement sign instead of aim.
                    if (_targetVelocity.x > 0f)
                    {
                        _character.SetFlipScriptMode(1, true);
                    }
                    else if (_targetVelocity.x < 0f)
                    {
                        _character.SetFlipScriptMode(-1, true);
                    }
                }
            }
            else if (Mathf.Abs(_targetVelocity.x) > _walkSpeed / 2 && _targetVelocity.y == 0f)
            {
                // Curve-based speed is at most walkSpeed/2 because Lerp clamps, so curve mode
                // lands here only when the physics velocity is already faster.
                _character.NextAnimationDictionary[0].Clear();

                if (_characterAnimatorController.AimDirection != 0 && _characterAnimatorController.AimDirection != _characterPhysicsController.CollisionInformation.IsFlip)
                {
                    _character.NextAnimationDictionary[0].Add(_runBackwardAnimationRequest);
                }
                else
                {
                    _character.NextAnimationDictionary[0].Add(_runForwardAnimationRequest);
                }
            }

            // Landing triggers on the first grounded tick while still Falling with counted fall
            // time, unless the character is sliding down a maximum slope.
            if (_character.CharacterActionState.CurrentState == CharacterActionStates.Falling &&
                _timerFallDown != 0f &&
                !_characterPhysicsController.CollisionInformation.SlidingDownMaxSlope)
            {
                _character.NextAnimationDictionary[1].Clear();
                // Layer 1 is cleared and given the clear request before the landing animation is
                // appended.
                _character.NextAnimationDictionary[1].Add(_clearAnimationRequest);

                // Example with the default 3: a 3.2 s fall takes the very-high branch, while a 2.9
                // s fall takes the normal landing.
                if (_timerFallDown > _fallDownTimeLandFromVeryHighHeights)
                {
                    // A very high landing forces idle on layer 0, stops all motion and starts the
                    // hold.
                    _character.NextAnimationDictionary[0].Clear();
                    _character.NextAnimationDictionary[0].Add(_idleAnimationRequest);
                    _character.NextAnimationDictionary[1].Add(_landingVeryHighHeightsAnimationRequest);
                    _landing = true;
                    _characterPhysicsController.Velocity = Vector2.zero;

                    // Only playable or controlled characters vibrate the input device.
                    if (_character.gameObject.layer == GameLayersAndTags.L_PLAYABLE_CHARACTER ||
                        _character.gameObject.layer == GameLayersAndTags.L_CONTROLLED_CHARACTER)
                    {
                        InputDeviceManager.Instance.DeviceFXManager.StartVibrationPulse(InputStatus.VibrationPulseType.MidImpact, InputStatus.VibrationPriority.Low, 1f);
                    }
                }
                else
                {
                    _character.NextAnimationDictionary[1].Add(_landingAnimationRequest);

                    // Sentinel characters are also held in place after a normal landing. Other
                    // types keep moving.
                    if (_character.GetCharacterType() == CharacterTypes.Sentinel)
                    {
                        _landing = true;
                        _characterPhysicsController.Velocity = Vector2.zero;
                    }

                    if (_character.gameObject.layer == GameLayersAndTags.L_PLAYABLE_CHARACTER ||
                        _character.gameObject.layer == GameLayersAndTags.L_CONTROLLED_CHARACTER)
                    {
                        InputDeviceManager.Instance.DeviceFXManager.StartVibrationPulse(InputStatus.VibrationPulseType.TinyImpact, InputStatus.VibrationPriority.Low, 1f);
                    }
                }

                // The empty request closes the landing on layer 1, and clearing the timer stops
                // this branch from running again next tick.
                _character.NextAnimationDictionary[1].Add(_emptyAnimationRequest);
                _timerFallDown = 0f;
            }
            else if (_landing)
            {
                // While layer 1 still shows a landing or empty state, the state is forced back to
                // Falling and velocity is zeroed, so input cannot move the character. The hold
                // ends once layer 1 shows something else.
                if (_character.CurrentAnimationStateDictionary.ContainsKey(1) &&
                    (_character.CurrentAnimationStateDictionary[1] == CharacterAnimationStates.Land ||
                     _character.CurrentAnimationStateDictionary[1] == CharacterAnimationStates.LandHighHeights ||
                     _character.CurrentAnimationStateDictionary[1] == CharacterAnimationStates.LandVeryHighHeights ||
                     _character.CurrentAnimationStateDictionary[1] == CharacterAnimationStates.Empty))
                {
                    _character.CharacterActionState.ChangeState(CharacterActionStates.Falling);
                    _characterPhysicsController.Velocity = Vector2.zero;
                }
                else
                {
                    _landing = false;
                }
            }
            else if (!_landing && _timerFallDown == 0f && _character.CharacterActionState.CurrentState == CharacterActionStates.Falling)
            {
                // A grounded character still marked Falling with no fall time counted and no
                // landing in progress is returned to Idle.
                _character.CharacterActionState.ChangeState(CharacterActionStates.Idle);
            }
        }

        /// <summary>
        /// Half of _walkSpeed toward the input direction. Example: _walkSpeed 1 with input x -0.6
        /// gives -0.5.
        /// </summary>
        private void Walk()
        {
            _horizontalTargetVector = Mathf.Sign(_characterWalkInput.x) * _walkSpeed / 2;
        }

        private void Run()
        {
            // Full _walkSpeed toward the input direction.
            _horizontalTargetVector = Mathf.Sign(_characterWalkInput.x) * _walkSpeed;
        }

        /// <summary>
        /// Derives speed from the animation currently on layer 0. The progress fraction _curveTime
        /// / duration is fed into a curve, and the result is used as a Lerp factor toward half walk
        /// speed. Example: half speed 0.25 and a curve value of 0.6 give 0.15.
        /// </summary>
        private void CurveBasedWalk()
        {
            // Unrecognized animations or an empty layer 0 give zero speed, which leaves the
            // physics velocity untouched.
            _horizontalTargetVector = 0f;

            if (_character.CurrentAnimationDictionary.TryGetValue(0, out Spine.Unity.AnimationReferenceAsset animationRef))
            {
                // Limping animations move only while the character is not flipping. During a flip,
                // the limping start animation still matches the third branch below.
                if ((animationRef.name.Equals(SE_M_LIMPING_WALK) ||
                    animationRef.name.Equals(SE_M_LIMPING_WALK_START) ||
                    animationRef.name.Equals(SE_M_LIMPING_WALK_IDLE) ||
                    animationRef.name.Equals(SE_M_LIMPING_WALK_IDLE_2)) &&
                    !_character.IsFlipping())
                {
                    // Limping start uses the start curve and the other limping animations use the
                    // walk curve.
                    _horizontalTargetVector = Mathf.Lerp(0, Mathf.Sign(_characterWalkInput.x) * _walkSpeed / 2, (animationRef.name.Equals(SE_M_LIMPING_WALK_START) ? _walkStartCurve : _walkCurve).Evaluate(_curveTime / animationRef.Animation.Duration));
                    _curveTime += Time.deltaTime;

                    // Wraps the cycle once it passes the duration. Tracking is done here and does
                    // not follow the animation's own playhead.
                    if (_curveTime > animationRef.Animation.Duration)
                    {
                        _curveTime = 0f;
                    }
                }
                else if (animationRef.name.Equals(SE_M_STORM_WALK) ||
                         animationRef.name.Equals(SE_M_STORM_IDLE_2) ||
                         animationRef.name.Equals(SE_M_SNEAKY_WALK) ||
                         animationRef.name.Equals(SE_M_SNEAKY_WALK_IDLE) ||
                         animationRef.name.Equals(SE_M_SNEAKY_WALK_IDLE_2))
                {
                    // Storm and sneaky walk and idle animations always use the walk curve.
                    _horizontalTargetVector = Mathf.Lerp(0, Mathf.Sign(_characterWalkInput.x) * _walkSpeed / 2, _walkCurve.Evaluate(_curveTime / animationRef.Animation.Duration));
                    _curveTime += Time.deltaTime;

                    if (_curveTime > animationRef.Animation.Duration)
                    {
                        _curveTime = 0f;
                    }
                }
                else if (animationRef.name.Equals(SE_M_LIMPING_WALK_START) ||
                         animationRef.name.Equals(SE_M_SNEAKY_WALK_START))
                {
                    // Start animations use the start curve.
                    _horizontalTargetVector = Mathf.Lerp(0, Mathf.Sign(_characterWalkInput.x) * _walkSpeed / 2, _walkStartCurve.Evaluate(_curveTime / animationRef.Animation.Duration));
                    _curveTime += Time.deltaTime;

                    if (_curveTime > animationRef.Animation.Duration)
                    {
                        _curveTime = 0f;
                    }
                }
                else
                {
                    // Any other animation restarts the cycle, so the next matching animation
                    // begins at curve time 0.
                    _curveTime = 0f;
                }
            }
            else
            {
                _curveTime = 0f;
            }
        }

        /// <summary>
        /// Pauses this ability during suicide or freeing sequences and resumes it when they stop.
        /// It never answers the sender.
        /// </summary>
        public override CharacterMessages.AbilityMessages SendAbilityMessage(CharacterAbility sender, CharacterMessages.AbilityMessages message)
        {
            if (message.Equals(CharacterMessages.AbilityMessages.Suiciding) || message.Equals(CharacterMessages.AbilityMessages.Freeing))
            {
                Active = false;
            }
            else if (message.Equals(CharacterMessages.AbilityMessages.StopSuicide) || message.Equals(CharacterMessages.AbilityMessages.StopFree))
            {
                Active = true;
            }

            return CharacterMessages.AbilityMessages.NoAnswer;
        }

        #endregion

        #region TRIGGERS - COLLISIONS

        /// <summary>
        /// Trigger entry switches movement modes. AI trigger objects can cap speed or force
        /// walking, and character triggers can force walking or start curve-based walking.
        /// </summary>
        private void OnTriggerEnter2D(Collider2D other)
        {
            if (other.gameObject.layer == GameLayersAndTags.L_AI_TRIGGER)
            {
                // A MaxWalkVelocity of -1 means no cap. Otherwise the cap replaces _walkSpeed, and
                // the exit handler does not restore it; ResetAbility or a curve trigger exit does.
                if (other.gameObject.TryGetComponent(out AIBorderTrigger borderTrigger) &&
                    borderTrigger.borderInfo.Instructions.MaxWalkVelocity != -1f)
                {
                    _walkSpeed = borderTrigger.borderInfo.Instructions.MaxWalkVelocity;
                }
                else if (other.gameObject.CompareTag(GameLayersAndTags.T_FORCE_WALK))
                {
                    _forceWalk = true;
                }
            }
            else if (other.gameObject.layer == GameLayersAndTags.L_CHARACTER_TRIGGER && _character.CharacterMode.CurrentState != CharacterModes.None)
            {
                if (other.gameObject.CompareTag(GameLayersAndTags.T_FORCE_WALK))
                {
                    _forceWalk = true;
                }
                else if (other.gameObject.CompareTag(GameLayersAndTags.T_CURVE_BASED_WALK))
                {
                    _curveBasedWalkActive = true;
                    _walkSpeed = _curveBasedWalkSpeed;
                }
                else if (other.gameObject.CompareTag(GameLayersAndTags.T_CHARACTER_OVERRIDE_TRIGGER) && other.TryGetComponent(out CharacterOverrideTrigger characterOverride) && characterOverride.CurveWalk)
                {
                    // Override triggers copy their warmup flag, speed and both curves into this
                    // ability.
                    _curveBasedWalkActive = true;
                    _curveWithWarmup = characterOverride.WarmupAnimation;
                    _walkSpeed = characterOverride.CurveBasedWalkSpeed;
                    _walkCurve = characterOverride.CurveBasedWalkCurve;
                    _walkStartCurve = characterOverride.CurveBasedWalkStartCurve;
                }
            }
        }

        /// <summary>
        /// Leaving a trigger undoes the entry flags and restores the original speed. Curves copied
        /// from an override trigger stay in place.
        /// </summary>
        private void OnTriggerExit2D(Collider2D other)
        {
            if (other.gameObject.layer == GameLayersAndTags.L_CHARACTER_TRIGGER)
            {
                if (other.gameObject.CompareTag(GameLayersAndTags.T_FORCE_WALK))
                {
                    _forceWalk = false;
                }
                else if (other.gameObject.CompareTag(GameLayersAndTags.T_CURVE_BASED_WALK))
                {
                    _curveBasedWalkActive = false;
                    _curveBasedWalkStarted = false;
                    _walkSpeed = _originalWalkSpeed;
                }
                else if (other.gameObject.CompareTag(GameLayersAndTags.T_CHARACTER_OVERRIDE_TRIGGER) && other.TryGetComponent(out CharacterOverrideTrigger characterOverride) && characterOverride.CurveWalk)
                {
                    // Clearing the started flag makes the next curve-based walk queue its start or
                    // warmup animation again.
                    _curveBasedWalkActive = false;
                    _curveBasedWalkStarted = false;
                    _walkSpeed = _originalWalkSpeed;
                }
            }

            // Checked separately from the layer test above, because AI force-walk triggers are on
            // a different layer.
            if (other.gameObject.layer == GameLayersAndTags.L_AI_TRIGGER && other.gameObject.CompareTag(GameLayersAndTags.T_FORCE_WALK))
            {
                _forceWalk = false;
            }
        }
        #endregion
    }
}
