/*
 * Moves a top-down character through the air and chooses its flying state and animations. Each
 * ProcessAbility call reads movement and slow-down input from the input controller. When the
 * character's mode allows it, the physics controller's velocity is then smoothed toward a target
 * driven by input or by an idle bob. The smoothed velocity sets the next action state and picks a
 * layer 0 animation from its angle, and any contact queues a collision animation on layer 9.
 * Border trigger volumes can cap the fly speed until ResetAbility restores the initial value.
 */
using UnityEngine;

namespace SelveRa.EvbeLia
{
    /// <summary>
    /// This class manage the flying mechanism for 2D top down character.
    /// This is necessary at the player and for NPC or AI.
    /// </summary>
    public class FlyAbility : CharacterAbility
    {
        [Header("Fly speed and movement")]
        [SerializeField] private float _flySpeed = 1f;
        /// <summary>
        /// Smooth time passed to Vector2.SmoothDamp: roughly how long the velocity takes to reach
        /// its target, not an acceleration rate.
        /// </summary>
        [SerializeField] private float _flyAcceleration = 0.1f;

        [Space]
        [SerializeField] private float _maxAngleFlyingForwardAnimation = 60f;

        /// <summary>
        /// Height of the vertical bob target when there is no input; also the vertical speed above
        /// which no bob is applied.
        /// </summary>
        [SerializeField] private float _idleMovementAmplitude = 1f;
        /// <summary>
        /// Multiplies Time.time inside the sine, so the bob period is 2π divided by this value, in
        /// seconds.
        /// </summary>
        [SerializeField] private float _idleMovementFrequency = 1f;

        private Vector2 _characterFlyInput;
        private InputStatus.InputButtonStatus _slowDownInput;
        private AnimationStructs.AnimationRequest _idleAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.Idle, true, 0f, 1f, 0.2f, 1f, false, false);
        private AnimationStructs.AnimationRequest _flyingForwardAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.FlyingForward, true, 0f, 1f, 0.2f, 1f, false, false);
        private AnimationStructs.AnimationRequest _flyingBackwardAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.FlyingBackward, true, 0f, 1f, 0.2f, 1f, false, false);
        private AnimationStructs.AnimationRequest _flyingUpAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.FlyingUp, true, 0f, 1f, 0.2f, 1f, false, false);
        private AnimationStructs.AnimationRequest _flyingDownAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.FlyingDown, true, 0f, 1f, 0.2f, 1f, false, false);
        private AnimationStructs.AnimationRequest _collisionAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.Collision, false, 0f, 1f, 0.2f, 1f, false, false);
        /// <summary>
        /// Queued right after the collision request on layer 9.
        /// </summary>
        private AnimationStructs.AnimationRequest _emptyAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.Empty, false, 0f, 1f, 0.2f, 1f, true, true);

        /// <summary>
        /// Velocity smoothed this frame. CalculateStatus and CalculateAnimation also read it, and
        /// they keep using the last computed value on frames when CalculateFlyInput does not run.
        /// </summary>
        private Vector2 _targetVelocity;
        private Vector2 _targetVector;
        /// <summary>
        /// SmoothDamp's running velocity, kept between frames so that the smoothing carries on
        /// without jumps.
        /// </summary>
        private Vector2 _flyVelocitySmoothing;
        /// <summary>
        /// Input magnitudes at or below this count as no input.
        /// </summary>
        private readonly float _FLY_MIN_INPUT = 0.1f;
        /// <summary>
        /// Speeds below this magnitude count as idle for both the state and the animation.
        /// </summary>
        private readonly float _MAX_MAGNITUDE_IDLE = 1f;

        private float _angleVelocity;

        private float _initialSpeed;

        protected override void Initialization()
        {
            base.Initialization();
            // Captures the inspector speed so that ResetAbility can undo a border override.
            _initialSpeed = _flySpeed;
        }
        protected override void LateInitialization()
        {
            base.LateInitialization();
            ConnectAbility();
        }

        public override void ResetAbility(bool Instantly = false)
        {
            base.ResetAbility(Instantly);
            _flySpeed = _initialSpeed;
        }

        public override void ProcessAbility()
        {
            base.ProcessAbility();

            GetInput();
            CheckPermission();
        }

        #region FLY
        /// <summary>
        /// Gets the input. Used both by input and script.
        /// </summary>
        private void GetInput()
        {
            _characterFlyInput = _characterInputController.MovementInput;
            _slowDownInput = _characterInputController.SlowDownButton;
        }

        /// <summary>
        /// Checks if this ability can be activated, then computes movement, status and animation.
        /// </summary>
        private void CheckPermission()
        {
            // Script, Dead, Control, Paused and None modes leave velocity, state and animation
            // untouched.
            if (_character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Script ||
                _character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Dead || 
                _character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Control || 
                _character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Paused || 
                _character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.None)
            {
                return;
            }

            // In the Freeing and Suiciding states the velocity step still runs when Active, with a
            // zero target so the character slows to a stop; state and animation changes are
            // skipped.
            if (_character.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.None ||
                _character.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Idle ||
                _character.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Flying || 
                _character.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Freeing || 
                _character.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Suiciding)
            {
                CalculateFlyInput();
            }

            if (_character.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.None || _character.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Idle ||
                _character.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Flying)
            {
                CalculateStatus();
                CalculateAnimation();
            }

        }

        /// <summary>
        /// Calulate the fly input to add an idle movement. Then register the fly velocity in the physics controller for actual movement.
        /// </summary>
        private void CalculateFlyInput()
        {
            if (Active)
            {
                // Starts from the physics velocity, so outside forces are smoothed away gradually
                // rather than overwritten at once.
                _targetVelocity = _characterPhysicsController.Velocity;
                _targetVector = Vector2.zero;
                if (_character.CharacterActionState.CurrentState != CharacterStatus.CharacterActionStates.Freeing && _character.CharacterActionState.CurrentState != CharacterStatus.CharacterActionStates.Suiciding)  
                {
                    if (_characterFlyInput.magnitude > _FLY_MIN_INPUT)
                    {
                        if (_slowDownInput == InputStatus.InputButtonStatus.Pressed)
                        {
                            // Example: input (1, 0) with speed 4 gives a target of (2, 0) while
                            // slowing down and (4, 0) otherwise.
                            _targetVector = _characterFlyInput * (_flySpeed / 2);
                        }
                        else
                        {
                            _targetVector = _characterFlyInput * _flySpeed;
                        }
                        _characterSFXController.PlaySound(FMODEventsAndParameters.RequestableSounds.MoveFly);
                    }
                    else if (Mathf.Abs(_targetVelocity.y) < _idleMovementAmplitude)
                    {
                        _targetVector.y = Mathf.Sin(Time.time * _idleMovementFrequency) * _idleMovementAmplitude;
                        _characterSFXController.PlaySound(FMODEventsAndParameters.RequestableSounds.IdleFly);
                    }                
                }

                _targetVelocity = Vector2.SmoothDamp(_targetVelocity, _targetVector, ref _flyVelocitySmoothing, _flyAcceleration);

                _characterPhysicsController.Velocity = _targetVelocity;
            }
        }

        private void CalculateStatus()
        {
            if(Active)
            {
                // Between the two thresholds no state is requested, so the previous one holds:
                // with speed 4, magnitudes from 1 to 2 keep the current state.
                if (_targetVelocity.magnitude < _MAX_MAGNITUDE_IDLE)
                {
                    _character.NextCharacterState = CharacterStatus.CharacterActionStates.Idle;
                }
                else if (_targetVelocity.magnitude > _flySpeed / 2)
                {
                    _character.NextCharacterState = CharacterStatus.CharacterActionStates.Flying;
                }
            }
        }

        private void CalculateAnimation()
        {
            if (_targetVelocity.magnitude < _MAX_MAGNITUDE_IDLE)
            {
                _character.NextAnimationDictionary[0].Clear();
                _character.NextAnimationDictionary[0].Add(_idleAnimationRequest);
            }
            else
            {
                // Acos gives 0 to 180 degrees from the x axis, and negating it for downward motion
                // spreads the angle over -180 to 180. Example: velocity (1, 2) has a magnitude of
                // about 2.24, giving about 63 degrees, inside the default up sector.
                _angleVelocity = Mathf.Acos(_targetVelocity.x / _targetVelocity.magnitude) * Mathf.Rad2Deg;
                if (_targetVelocity.y < 0)
                {
                    _angleVelocity *= -1f;
                }

                _character.NextAnimationDictionary[0].Clear();

                // Flying up animation when velocity is within 60 and 120 degrees
                if (_angleVelocity > _maxAngleFlyingForwardAnimation && _angleVelocity < (180 - _maxAngleFlyingForwardAnimation))
                {      
                    _character.NextAnimationDictionary[0].Add(_flyingUpAnimationRequest);
                }

                // Flying down animation when velocity is within -60 and -120 degrees
                else if (_angleVelocity < -_maxAngleFlyingForwardAnimation && _angleVelocity > (-180 + _maxAngleFlyingForwardAnimation))
                {                     
                    _character.NextAnimationDictionary[0].Add(_flyingDownAnimationRequest);
                }

                // Flying backward animation when aiming opposite to the facing direction
                else if (_characterAnimatorController.AimDirection != 0 && _characterAnimatorController.AimDirection != _characterPhysicsController.CollisionInformation.IsFlip)
                {              
                    _character.NextAnimationDictionary[0].Add(_flyingBackwardAnimationRequest);
                }

                // Flying forward animation otherwise
                else
                {              
                    _character.NextAnimationDictionary[0].Add(_flyingForwardAnimationRequest);
                }
                
            }
            // Runs at any velocity, so contact on any side replaces layer 9's requests with the
            // collision animation.
            if (_characterPhysicsController.CollisionInformation.Left || _characterPhysicsController.CollisionInformation.Right || _characterPhysicsController.CollisionInformation.Above || _characterPhysicsController.CollisionInformation.Below)
            {
                _character.NextAnimationDictionary[9].Clear();
                _character.NextAnimationDictionary[9].Add(_collisionAnimationRequest);
                _character.NextAnimationDictionary[9].Add(_emptyAnimationRequest);
                // Only playable or controlled characters trigger the low-priority controller
                // vibration.
                if (_character.gameObject.layer == GameLayersAndTags.L_PLAYABLE_CHARACTER || _character.gameObject.layer == GameLayersAndTags.L_CONTROLLED_CHARACTER)
                {
                    InputDeviceManager.Instance.DeviceFXManager.StartVibrationPulse(InputStatus.VibrationPulseType.TinyImpact, InputStatus.VibrationPriority.Low, 1f);
                }
            }
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            if (other.gameObject.layer == GameLayersAndTags.L_AI_TRIGGER)
            {
                AIBorderTrigger border;
                if (other.gameObject.TryGetComponent<AIBorderTrigger>(out border))
                {
                    // -1 means the border sets no limit; any other value replaces the fly speed
                    // until ResetAbility runs.
                    if (border.borderInfo.Instructions.MaxFlyingVelocity != -1)
                    {
                        _flySpeed = border.borderInfo.Instructions.MaxFlyingVelocity;
                    }
                    
                }
            }
        }


        #endregion

        #region OTHER
        public override CharacterMessages.AbilityMessages SendAbilityMessage(CharacterAbility sender, CharacterMessages.AbilityMessages message)
        {
            // Suiciding and Freeing stop the velocity and state updates gated by Active;
            // StopSuicide and StopFree restore them.
            if (message == CharacterMessages.AbilityMessages.Suiciding || message == CharacterMessages.AbilityMessages.Freeing)
            {
                Active = false;
            }
            else if (message == CharacterMessages.AbilityMessages.StopSuicide || message == CharacterMessages.AbilityMessages.StopFree)
            {
                Active = true;
            }
            return CharacterMessages.AbilityMessages.NoAnswer;
        }

        #endregion
    }
}
