/*
 * Applies gravity, airborne steering, slope sliding and ground friction to the character's
 * velocity on each processed frame. It also requests the matching action state, animation and
 * slope sounds. ProcessAbility samples input and then calls CheckPermission. In allowed modes and
 * states, CheckPermission copies the physics controller's velocity into _targetVelocity. It runs
 * the falling, vertical-collision, sliding and friction steps in that order, each editing the
 * copy, then writes the result back. Falling and friction never act on x in the same frame,
 * because one needs no vertical contact and the other needs floor contact.
 */
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace SelveRa.EvbeLia
{
    // ReSharper disable once RedundantExtendsListEntry
    public class GravityAbility : CharacterAbility
    {
#pragma warning disable

        [Header("Gravity force")]
        [SerializeField] private float _maxVerticalFallVelocity = -30f;
        /// <summary>
        /// Sliding speed cap on a flat slope; CalculateSliding interpolates from this value at 0
        /// degrees toward the fall cap at 90 degrees.
        /// </summary>
        [SerializeField] private float _maxVerticalSlidingVelocity = -15f;
        /// <summary>
        /// Downward acceleration in units per second squared, multiplied by Time.deltaTime on each
        /// frame it is applied, both in the air and while sliding.
        /// </summary>
        public float Gravity = 9.8f;

        [Header("AirborneMovement")]
        public bool AirborneMovement = false;
        /// <summary>
        /// Horizontal target speed while airborne; half of it is used for held slow-down input or
        /// light analog input.
        /// </summary>
        public float AirborneSpeed = 1f;
        /// <summary>
        /// Smooth time in seconds passed to Mathf.SmoothDamp; smaller values reach the target
        /// airborne speed sooner.
        /// </summary>
        public float AirborneAcceleration = 0.1f;
        /// <summary>
        /// SmoothDamp's running velocity state, which must persist between frames for the easing to
        /// stay continuous.
        /// </summary>
        private float _airborneVelocitySmoothing = 0f;
        private Vector2 _characterAirborneInput = Vector2.zero;
        private InputStatus.InputButtonStatus _airborneWalkInput = InputStatus.InputButtonStatus.Free;
        private Vector2 _targetVelocity = Vector2.zero;
        private float _horizontalTargetVector = 0f;

        [Header("Friction")]
        public bool Friction = false;
        /// <summary>
        /// Fraction of horizontal speed removed on each frame of floor contact, not scaled by
        /// Time.deltaTime; at 0.01 an x speed of 4 becomes 3.96.
        /// </summary>
        [Range(0, 1)] public float FrictionDeceleration = 0.01f;
        private float _frictionVelocitySmoothing = 0f;

        [Header("Animations")]

        [SerializeField] [UnityEngine.Rendering.PostProcessing.Max(0f)] private float _yVelocityToFallAnimation = -6.5f;
        private AnimationStructs.AnimationRequest _fallAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.FallIdle, true, 0, 1);
        private AnimationStructs.AnimationRequest _rollingDownSlopeAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.RollingDownSlope, true, 0, 1);

        /// <summary>
        /// Dead zone: an absolute x input at or below this gives no airborne steering.
        /// </summary>
        private readonly float _AIRBORNE_MIN_INPUT = 0.1f;
        /// <summary>
        /// Analog input above this counts as full deflection; input between the two thresholds
        /// gives half speed.
        /// </summary>
        private readonly float _AIRBORNE_MAX_INPUT = 0.5f;

#pragma warning restore

        /// <summary>
        /// Does nothing until the ability is initialized; otherwise it re-enables the ability and
        /// plays the slope-end sound whether or not the character was sliding.
        /// </summary>
        public override void ResetAbility(bool Instantly = false)
        {
            if (!_abilityInitialized) return;

            Active = true;
            _characterSFXController.PlaySound(FMODEventsAndParameters.RequestableSounds.SlopeEnd);
        }
        public override void ProcessAbility()
        {
            // Input is sampled before CheckPermission so that airborne steering uses this frame's
            // input.
            base.ProcessAbility();

            GetInput();
            CheckPermission();
        }
        private void GetInput()
        {
            _characterAirborneInput = _characterInputController.MovementInput;
            _airborneWalkInput = _characterInputController.SlowDownButton;
        }
        /// <summary>
        /// Gravity is skipped entirely in Script, Paused and None modes, and in any action state
        /// not listed below, so velocity is left untouched there.
        /// </summary>
        private void CheckPermission()
        {
            if (
                _character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Script ||
                _character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Paused ||
                _character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.None
               ) return;

            if (
                _character.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.None ||
                _character.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Idle ||
                _character.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Walking ||
                _character.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Running ||
                _character.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Jumping ||
                _character.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Falling ||
                _character.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Sliding ||
                _character.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.PrepareHiding ||
                _character.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Melee ||
                _character.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Freeing ||
                _character.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Suiciding
               )
            {
                // Working on a copy lets each step below see the previous step's edits, and the
                // controller receives a single combined write at the end.
                _targetVelocity = _characterPhysicsController.Velocity;

                // Order matters: falling acts only without vertical contact, collision then zeroes
                // y on contact, sliding sets y on steep slopes, and friction adjusts x last.
                CalculateFalling();
                CalculateVerticalCollision();
                CalculateSliding();
                CalculateFriction();
                _characterPhysicsController.Velocity = _targetVelocity;
            }
        }

        private void CalculateFalling()
        {
            // Airborne here means touching neither ceiling nor floor.
            if (!_characterPhysicsController.CollisionInformation.Above && !_characterPhysicsController.CollisionInformation.Below)
            {
                // Gravity is added only while y is above the cap, so one step can overshoot it: y
                // of -29.9 with 9.8 gravity and dt 0.02 ends near -30.1, and then stops growing.
                if (_targetVelocity.y > _maxVerticalFallVelocity) _targetVelocity.y += -Gravity * Time.deltaTime;

                // Dead characters fall but get no horizontal steering.
                if (AirborneMovement && _character.CharacterMode.CurrentState != CharacterStatus.CharacterModes.Dead) CalculateAirborneMovement();

                // The state check reads the controller's velocity from before this frame's change,
                // so the upward part of a jump is not reported as falling.
                if (_characterPhysicsController.Velocity.y < 0)
                {
                    _character.NextCharacterState = CharacterStatus.CharacterActionStates.Falling;

                    if (_characterPhysicsController.Velocity.y < _yVelocityToFallAnimation)
                    {
                        // Layer 0's next requests are replaced rather than appended, so the fall
                        // animation overrides earlier requests on that layer this frame.
                        _character.NextAnimationDictionary[0].Clear();
                        _character.NextAnimationDictionary[0].Add(_fallAnimationRequest);
                    }
                }
            }
        }
        private void CalculateVerticalCollision()
        {
            if (_characterPhysicsController.CollisionInformation.Above || _characterPhysicsController.CollisionInformation.Below)
            {
                // Touching ceiling or floor cancels vertical speed, except on a slope too steep to
                // stand on, where CalculateSliding sets y instead.
                if (!_characterPhysicsController.CollisionInformation.SlidingDownMaxSlope) _targetVelocity.y = 0;
            }
        }
        private void CalculateSliding()
        {
            if ((_characterPhysicsController.CollisionInformation.Above || _characterPhysicsController.CollisionInformation.Below) && _characterPhysicsController.CollisionInformation.SlidingDownMaxSlope)
            {
                // The cap interpolates by slope angle over 90: at 45 degrees, Mathf.Lerp(-15, -30,
                // 0.5) gives -22.5. Slower than that, gravity keeps adding speed; otherwise y is
                // set to the cap.
                if (_targetVelocity.y > Mathf.Lerp(_maxVerticalSlidingVelocity, _maxVerticalFallVelocity, _characterPhysicsController.CollisionInformation.SlopeAngle / 90f))  _targetVelocity.y += -Gravity * Time.deltaTime;
                else _targetVelocity.y = Mathf.Lerp(_maxVerticalSlidingVelocity, _maxVerticalFallVelocity, _characterPhysicsController.CollisionInformation.SlopeAngle / 90f);

                if (_characterPhysicsController.Velocity.y < 0)
                {
                    _character.NextCharacterState = CharacterStatus.CharacterActionStates.Sliding;

                    // Below 60 degrees, the roll animation and slope-start sound fire only if the
                    // roll is not already current, so the sound does not restart each frame. At 60
                    // degrees and steeper, the fall animation is used instead.
                    if (_characterPhysicsController.CollisionInformation.SlopeAngle < 60f && _character.CurrentAnimationStateDictionary[0] != CharacterStatus.CharacterAnimationStates.RollingDownSlope)
                    {
                        _character.NextAnimationDictionary[0].Clear();
                        _character.NextAnimationDictionary[0].Add(_rollingDownSlopeAnimationRequest);
                        _characterSFXController.PlaySound(FMODEventsAndParameters.RequestableSounds.SlopeStart);
                    }
                    else if (_characterPhysicsController.CollisionInformation.SlopeAngle >= 60f && _character.CurrentAnimationStateDictionary[0] != CharacterStatus.CharacterAnimationStates.FallIdle)
                    {
                        _character.NextAnimationDictionary[0].Clear();
                        _character.NextAnimationDictionary[0].Add(_fallAnimationRequest);
                    }
                }
            }
            else
            {
                // When slope contact ends while the action state is still Sliding, the slope-end
                // sound is played.
                if(_character.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Sliding) _characterSFXController.PlaySound(FMODEventsAndParameters.RequestableSounds.SlopeEnd);
            }
        }
        private void CalculateFriction()
        {
            // Friction acts only on the floor and not while sliding down a steep slope.
            if (Friction && _characterPhysicsController.CollisionInformation.Below && !_characterPhysicsController.CollisionInformation.SlidingDownMaxSlope)
            {
                // The minimum keeps the step from exceeding the speed itself, so x never changes
                // sign; with FrictionDeceleration in its 0 to 1 range, it equals the scaled speed.
                _frictionVelocitySmoothing = Mathf.Min(Mathf.Abs(FrictionDeceleration * _characterPhysicsController.Velocity.x), Mathf.Abs(_characterPhysicsController.Velocity.x));
                _targetVelocity.x = _characterPhysicsController.Velocity.x - _frictionVelocitySmoothing * Mathf.Sign(_characterPhysicsController.Velocity.x);

                // Speeds under 0.001 snap to zero, because proportional decay alone would only
                // approach zero.
                _targetVelocity = Mathf.Abs(_targetVelocity.x) > 0.001f ? _targetVelocity : new Vector2(0, _targetVelocity.y);
            }
        }
        /// <summary>
        /// Keyboard input is digital: past the dead zone it is full speed, or
        /// half while the slow-down button is held. Analog sources get half speed below the max
        /// threshold and full above it.
        /// </summary>
        private void CalculateAirborneMovement()
        {
            // Reset on each call, so input inside the dead zone, or from an unmatched input type,
            // steers toward zero.
            _horizontalTargetVector = 0f;

            if (_characterInputController.CharacterInputType == InputStatus.InputType.Keyboard)
            {
                if (Mathf.Abs(_characterAirborneInput.x) > _AIRBORNE_MIN_INPUT)
                {
                    if (_airborneWalkInput == InputStatus.InputButtonStatus.Pressed) _horizontalTargetVector = Mathf.Sign(_characterAirborneInput.x) * AirborneSpeed / 2;
                    else _horizontalTargetVector = Mathf.Sign(_characterAirborneInput.x) * AirborneSpeed;
                }
            }
            else if(_characterInputController.CharacterInputType == InputStatus.InputType.Gamepad || _characterInputController.CharacterInputType == InputStatus.InputType.Script || _characterInputController.CharacterInputType == InputStatus.InputType.AI)
            {
                if (Mathf.Abs(_characterAirborneInput.x) > _AIRBORNE_MIN_INPUT && Mathf.Abs(_characterAirborneInput.x) < _AIRBORNE_MAX_INPUT) _horizontalTargetVector = Mathf.Sign(_characterAirborneInput.x) * AirborneSpeed / 2;
                else if (Mathf.Abs(_characterAirborneInput.x) > _AIRBORNE_MAX_INPUT) _horizontalTargetVector = Mathf.Sign(_characterAirborneInput.x) * AirborneSpeed;
            }

            // SmoothDamp starts from the controller's actual x velocity, not the copy, and eases
            // toward the target speed over AirborneAcceleration seconds.
            _targetVelocity.x = Mathf.SmoothDamp(_characterPhysicsController.Velocity.x, _horizontalTargetVector, ref _airborneVelocitySmoothing, AirborneAcceleration);
            // Residues under 0.0001 are zeroed so the character comes fully to rest.
            _targetVelocity.x = Mathf.Abs(_targetVelocity.x) > 0.0001f ? _targetVelocity.x : 0;
        }
    }
}
