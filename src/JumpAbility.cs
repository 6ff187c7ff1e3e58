/*
 * Adds jumping to a character: each frame ProcessAbility checks the character's mode, a
 * trigger-set block flag and its action state, then CalculateJump reads the jump button, sets the
 * upward physics velocity and queues jump animations and a controller vibration. Two timers
 * control when a jump may start: a cooldown that must fill after every jump, and a coyote window
 * that lets a walking or running character still jump shortly after it starts to fall. Trigger
 * enter and exit callbacks toggle the block flag, ability messages toggle Active, and a
 * resume-game event sets a flag that holds jumping off until the button is released.
 */
using UnityEngine;
using MoreMountains.Tools;

namespace SelveRa.EvbeLia
{
    [RequireComponent(typeof(GravityAbility))]
    public class JumpAbility : CharacterAbility, MMEventListener<GameEvents.ResumeGame>
    {
        /// <summary>
        /// Used directly as the upward velocity on take-off, not as a distance; releasing the
        /// button early caps the rise at half of it, so 4 gives a launch speed of 4 and a cap of 2.
        /// </summary>
        public float JumpHeight = 4;
        public float TimeToJumpApex = 0.4f;

        [SerializeField, Min(0), Tooltip("The mininum time between two jumps.")]
        private float _timeBetweenJumps = 0.5f;

        /// <summary>
        /// Length of the coyote window in seconds; it is refilled each frame the character is
        /// Walking or Running and drained only while Falling, so the default 0.1 s leaves about six
        /// frames at 60 fps to jump after leaving a ledge.
        /// </summary>
        [SerializeField]
        private float _coyoteJumpMaxTime = 0.1f;

        /// <summary>
        /// These request objects are built once and reused for every jump; on take-off one start
        /// request is queued on layer 0 with the fall request after it.
        /// </summary>
        private AnimationStructs.AnimationRequest _jumpRunStartAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.JumpRunStart);
        private AnimationStructs.AnimationRequest _jumpIdleStartAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.JumpIdleStart);
        private AnimationStructs.AnimationRequest _fallAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.FallIdle, true, 0f, 1f, 0f, 1f, true, false);
        private AnimationStructs.AnimationRequest _clearAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.Clear, false, 0f, 1f, 0f, 1f, true, false);

        /// <summary>
        /// Reset to zero on take-off and counted up toward _timeBetweenJumps before the next jump
        /// may start.
        /// </summary>
        private float _timerBetweenJumps;
        /// <summary>
        /// Set by walk-forcing or override triggers; while true, CheckPermission skips
        /// CalculateJump entirely, so the timers do not advance either.
        /// </summary>
        private bool _forceNoJump;
        private float _coyoteJumpTimer;

        /// <summary>
        /// Raised by the resume event and lowered in CalculateJump once the button reads Up or
        /// Free.
        /// </summary>
        private bool _wasPaused;

        private float _lastJumpTime;
        /// <summary>
        /// Wall-clock limit on a held button: Pressed cannot start a new jump until 0.45 s after
        /// the last take-off, while a fresh Down is not held back by it.
        /// </summary>
        private const float _RAW_TIME_BETWEEN_JUMPS = 0.45f;

        /// <summary>
        /// Puts the timers in their starting state: the coyote window is full and the cooldown is
        /// empty, so even the first grounded jump waits out _timeBetweenJumps.
        /// </summary>
        protected override void LateInitialization()
        {
            ConnectAbility();

            _timerBetweenJumps = 0f;
            _forceNoJump = false;
            _coyoteJumpTimer = _coyoteJumpMaxTime;

            _lastJumpTime = 0;
        }

        public override void ProcessAbility()
        {
            base.ProcessAbility();

            CheckPermission();
        }

        /// <summary>
        /// The mode check comes first; outside the five listed action states CalculateJump is not
        /// called, so no jump starts, no early-release cut happens and neither timer changes.
        /// </summary>
        private void CheckPermission()
        {
            if (_character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Script ||
                _character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Dead ||
                _character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Control ||
                _character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Paused ||
                _character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Ready ||
                _character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.None ||
                _forceNoJump)
            {
                return;
            }

            if (_character.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Idle ||
                _character.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Walking ||
                _character.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Running ||
                _character.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Jumping ||
                _character.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Falling)
            {
                CalculateJump();
            }
        }


        /// <summary>
        /// Repeats the timer reset from LateInitialization and also lifts a trigger-set block, but
        /// leaves _wasPaused as it is.
        /// </summary>
        public override void ResetAbility(bool Instantly = false)
        {
            base.ResetAbility(Instantly);

            _forceNoJump = false;
            _timerBetweenJumps = 0f;
            _coyoteJumpTimer = _coyoteJumpMaxTime;

            _lastJumpTime = 0;
        }

        private void CalculateJump()
        {
            // If the ability is not active we do nothing
            if (!Active)
            {
                return;
            }

            // After a resume event, jumping stays blocked until the button is seen Up or Free, so
            // a press held through the pause does not jump on the first unpaused frame.
            if (_wasPaused)
            {
                if (_characterInputController.Jump == InputStatus.InputButtonStatus.Up ||
                    _characterInputController.Jump == InputStatus.InputButtonStatus.Free)
                {
                    _wasPaused = false;
                }

                // Returning here even on the frame the flag clears means the earliest possible
                // jump is on the frame after the release.
                return;
            }

            // Idle leaves the window as it is, so only moving along the ground refills it for a
            // coyote jump.
            if (_character.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Walking ||
                _character.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Running)
            {
                _coyoteJumpTimer = _coyoteJumpMaxTime;
            }

            if (_character.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Jumping ||
                _character.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Falling)
            {
                // Only Falling with coyote time left can reach the jump; Jumping goes on only to
                // the early-release cut below, and Falling once the timer has run out exits.
                if (_character.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Falling &&
                    _coyoteJumpTimer > 0f)
                {
                    // The window drains before the jump test below, so on the frame it reaches
                    // zero the coyote jump is already refused.
                    _coyoteJumpTimer -= Time.deltaTime;

                    // The cooldown also applies to a coyote jump, so falling soon after a previous
                    // take-off can use up the window while this timer is still filling.
                    if(_timerBetweenJumps < _timeBetweenJumps)
                    {
                        _timerBetweenJumps += Time.deltaTime;
                        return;
                    }
                }
                else if (_character.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Falling)
                {
                    return;
                }

            }
            else 
            {
                // Idle, Walking and Running wait for the cooldown: with 0.5 s at 60 fps the timer
                // fills after about 30 frames, and the frame on which it crosses the limit still
                // returns.
                if(_timerBetweenJumps < _timeBetweenJumps)
                {
                    _timerBetweenJumps += Time.deltaTime;
                    return;
                }
            }

            // we store the character's velocity
            Vector2 _characterVelocity = _characterPhysicsController.Velocity;

            // At game start _lastJumpTime is 0, so a held press is refused during the first 0.45 s
            // of play.
            if (Time.time - _lastJumpTime < _RAW_TIME_BETWEEN_JUMPS &&
                _characterInputController.Jump == InputStatus.InputButtonStatus.Pressed)
            {
                return;
            }

            // we handle the jump input
            if ((_characterInputController.Jump == InputStatus.InputButtonStatus.Down) ||
                (_characterInputController.Jump == InputStatus.InputButtonStatus.Pressed))
            {
                // Take-off zeroes the coyote window, so after a jump another one needs ground
                // contact again.
                if (_characterPhysicsController.CollisionInformation.Below ||
                    _coyoteJumpTimer > 0)
                {
                    // adjusts the character's velocity for jumping
                    _characterVelocity.y = JumpHeight;
                    // Zeroing the window here stops a coyote jump from being followed by a second
                    // one while still Falling.
                    _coyoteJumpTimer = 0;

                    _timerBetweenJumps = 0f;
                    _lastJumpTime = Time.time;

                    // sets the character state to Jumping
                    _character.NextCharacterState = CharacterStatus.CharacterActionStates.Jumping;

                    // Only Idle uses the standing start; Walking, Running and a coyote jump from
                    // Falling all use the running start, and in both cases layer 1 receives the
                    // clear request.
                    if (_character.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Idle)
                    {
                        _character.NextAnimationDictionary[0].Clear();
                        _character.NextAnimationDictionary[0].Add(_jumpIdleStartAnimationRequest);
                        _character.NextAnimationDictionary[0].Add(_fallAnimationRequest);

                        _character.NextAnimationDictionary[1].Clear();
                        _character.NextAnimationDictionary[1].Add(_clearAnimationRequest);
                    }
                    else
                    {
                        _character.NextAnimationDictionary[0].Clear();
                        _character.NextAnimationDictionary[0].Add(_jumpRunStartAnimationRequest);
                        _character.NextAnimationDictionary[0].Add(_fallAnimationRequest);

                        _character.NextAnimationDictionary[1].Clear();
                        _character.NextAnimationDictionary[1].Add(_clearAnimationRequest);
                    }

                    // Vibration is sent only for characters on the playable or controlled layers.
                    if (_character.gameObject.layer == GameLayersAndTags.L_PLAYABLE_CHARACTER ||
                        _character.gameObject.layer == GameLayersAndTags.L_CONTROLLED_CHARACTER)
                    {
                        InputDeviceManager.Instance.DeviceFXManager.StartVibrationPulse(
                            InputStatus.VibrationPulseType.TinyImpact,
                            InputStatus.VibrationPriority.Low,
                            1f);
                    }
                }
            }

            // if we release the jump button early, we cut the upward velocity
            else if ((_characterInputController.Jump == InputStatus.InputButtonStatus.Up) &&
                (_characterVelocity.y > JumpHeight / 2))
            {
                // With JumpHeight 4, releasing while rising at 3.5 sets the speed to 2; at 1.5
                // nothing changes.
                _characterVelocity.y = JumpHeight / 2;
            }

            // finally we apply our new velocity to the controller
            _characterPhysicsController.Velocity = _characterVelocity;
        }

        /// <summary>
        /// Suiciding or Freeing switches the ability off and StopSuicide or StopFree switches it
        /// back on; every message is answered with NoAnswer.
        /// </summary>
        public override CharacterMessages.AbilityMessages SendAbilityMessage(CharacterAbility sender, CharacterMessages.AbilityMessages message)
        {
            if (message == CharacterMessages.AbilityMessages.Suiciding ||
                message == CharacterMessages.AbilityMessages.Freeing)
            {
                Active = false;
            }
            else if (message == CharacterMessages.AbilityMessages.StopSuicide ||
                message == CharacterMessages.AbilityMessages.StopFree)
            {
                Active = true;
            }

            return CharacterMessages.AbilityMessages.NoAnswer;
        }

        /// <summary>
        /// Entering counts only on the character trigger layer and outside None mode; walk-forcing
        /// tags block jumping outright, while an override trigger copies its own ForceNoJump, which
        /// can also set the flag back to false.
        /// </summary>
        private void OnTriggerEnter2D(Collider2D other)
        {
            if (other.gameObject.layer == GameLayersAndTags.L_CHARACTER_TRIGGER &&
                _character.CharacterMode.CurrentState != CharacterStatus.CharacterModes.None)
            {
                if (other.gameObject.CompareTag(GameLayersAndTags.T_FORCE_WALK) ||
                    other.gameObject.CompareTag(GameLayersAndTags.T_CURVE_BASED_WALK))
                {
                    _forceNoJump = true;
                    return;
                }

                if (other.gameObject.CompareTag(GameLayersAndTags.T_CHARACTER_OVERRIDE_TRIGGER) &&
                    other.TryGetComponent<CharacterOverrideTrigger>(out var overrideTrigger))
                {
                    _forceNoJump = overrideTrigger.ForceNoJump;
                    return;
                }
            }
        }

        /// <summary>
        /// Leaving any of the three tagged triggers clears the block whatever the mode is and
        /// whatever value the override had set.
        /// </summary>
        private void OnTriggerExit2D(Collider2D other)
        {
            if (other.gameObject.layer == GameLayersAndTags.L_CHARACTER_TRIGGER)
            {
                if (other.gameObject.CompareTag(GameLayersAndTags.T_FORCE_WALK) ||
                    other.gameObject.CompareTag(GameLayersAndTags.T_CURVE_BASED_WALK) ||
                    other.gameObject.CompareTag(GameLayersAndTags.T_CHARACTER_OVERRIDE_TRIGGER))
                {
                    _forceNoJump = false;
                    return;
                }
            }
        }

        /// <summary>
        /// Listening is tied to the component's enabled state, so a disabled ability misses resume
        /// events and keeps its previous _wasPaused.
        /// </summary>
        private void OnEnable()
        {
            this.MMEventStartListening<GameEvents.ResumeGame>();
        }

        private void OnDisable()
        {
            this.MMEventStopListening<GameEvents.ResumeGame>();
        }

        /// <summary>
        /// Only raises the flag; CalculateJump does the waiting for release.
        /// </summary>
        public void OnMMEvent(GameEvents.ResumeGame eventType)
        {
            _wasPaused = true;
        }
    }
}
