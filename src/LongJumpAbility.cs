/*
 * Drives a long jump by rewriting the physics controller's velocity. On each ProcessAbility call,
 * if the character's mode and action state allow it, CalculateJump reads the current velocity and
 * replaces it with a jump vector when the jump input is Down or Pressed and the character is
 * grounded or still inside a coyote window, then writes the result back. Two timers carry over
 * between calls: a coyote window that is refilled while walking or running and drained while
 * jumping or falling, and a cooldown that must fill on the ground before a jump is considered. A
 * jump also requests the Jumping action state and queues two animation requests on entry 0, and
 * SendAbilityMessage toggles Active, which gates the whole calculation.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Serialization;

namespace SelveRa.EvbeLia
{
    /// <summary>
    /// Unity adds a GravityAbility when this component is added and blocks removing it while this
    /// one remains.
    /// </summary>
    [RequireComponent(typeof(GravityAbility))]
    public class LongJumpAbility : CharacterAbility
    {
        #region Variables
        
        /// <summary>
        /// The Y velocity setted when unit jumps.
        /// </summary>
        [SerializeField] [Tooltip("The Y velocity setted when unit jumps.")]
        private Vector2 _jumpVector = new Vector2(20f, 6f);
        /// <summary>
        /// Scales only the slope-rotated vector, so flat-ground and coyote jumps use _jumpVector at
        /// full length while an ascending-slope jump with the defaults has 0.8 times its length.
        /// </summary>
        [SerializeField] private float _slopeEnergyLost = 0.8f;
        
        /// <summary>
        /// The mininum time between two jumps.
        /// </summary>
        [SerializeField] [Min(0)] [Tooltip("The mininum time between two jumps.")]
        private float _timeBetweenJumps = 0.5f;
        /// <summary>
        /// Seconds after leaving a walking or running state during which a jump is still accepted
        /// while not grounded.
        /// </summary>
        [SerializeField] private float _coyoteJumpMaxTime = 0.2f;

        
        /// <summary>
        /// The animation structure for the jump animation.
        /// </summary>
        AnimationStructs.AnimationRequest _jumpAnimationRequest = new AnimationStructs.AnimationRequest(
            CharacterStatus.CharacterAnimationStates.JumpRunStart,
            false,
            0,
            1,
            0.2f,
            1,
            false,
            false
        );
        
        /// <summary>
        /// Queued right after the jump-start request on the same entry; apart from its state it
        /// differs only in the seventh argument.
        /// </summary>
        AnimationStructs.AnimationRequest _jumpIdleAnimationRequest = new AnimationStructs.AnimationRequest(
            CharacterStatus.CharacterAnimationStates.LongJumpIdle,
            false,
            0,
            1,
            0.2f,
            1,
            true,
            false
        );

        /// <summary>
        /// Grounded time accumulated since the last reset; a jump is considered only once this
        /// reaches _timeBetweenJumps.
        /// </summary>
        float _timerBetweenJumps;
        /// <summary>
        /// Remaining coyote time, refilled to _coyoteJumpMaxTime each walking or running call and
        /// zeroed by any jump.
        /// </summary>
        float _coyoteJumpTimer;
        /// <summary>
        /// Scratch values rebuilt on every CalculateJump call.
        /// </summary>
        Vector2 _targetVelocity;
        Vector2 _rotatedJumpVector;
        #endregion
        protected override void LateInitialization()
        {
            base.LateInitialization();
            
            ConnectAbility();
        }
        
        public override void ProcessAbility()
        {
            base.ProcessAbility();

            CheckPermission();
        }

        /// <summary>
        /// Check character permission, and if ok, start the calculation.
        /// </summary>
        void CheckPermission()
        {
            // These modes block jumping outright; the action-state check below then restricts it
            // to ground movement, Jumping and Falling.
            if (_character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Dead ||
                _character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Script ||
                _character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Control ||
                _character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Ready ||
                _character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Paused ||
                _character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.None) return;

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
        /// Performs a jump when the button is pressed and the unit is on the ground or slide a bit to the slope if is rotated.
        /// </summary>
        void CalculateJump()
        {
            if (!Active) return;
            
            // Idle does not refill the window, so only leaving a ledge from Walking or Running
            // opens a jump from the air.
            if (_character.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Walking ||
                _character.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Running)
            {
                _coyoteJumpTimer = _coyoteJumpMaxTime;
            }

            if (_character.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Jumping ||
                _character.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Falling)
            {
                // While airborne the window drains by frame time; once it is empty, the cooldown
                // is zeroed on every call, so a landing after the window closed costs a full
                // _timeBetweenJumps of grounded time.
                if (_coyoteJumpTimer > 0)
                    _coyoteJumpTimer -= Time.deltaTime;
                else
                {
                    _timerBetweenJumps =0;
                    return;
                }
            }
            else if (_timerBetweenJumps < _timeBetweenJumps)
            {
                // With the default 0.5 s at 60 frames per second, about 30 grounded calls return
                // here before a jump is possible.
                _timerBetweenJumps += Time.deltaTime;
                return;
            }

            // Starting from the current velocity means a call without a jump writes the same
            // velocity back.
            _targetVelocity = _characterPhysicsController.Velocity;

            // Rotates the vector by the negative signed slope angle around Z, then scales it; it
            // is used only for a grounded jump on an ascending slope.
            _rotatedJumpVector = Quaternion.Euler(0, 0, -_characterPhysicsController.CollisionInformation.SlopeSignedAngle) * _jumpVector * _slopeEnergyLost;

            if ((_characterInputController.Jump == InputStatus.InputButtonStatus.Down ||
                 _characterInputController.Jump == InputStatus.InputButtonStatus.Pressed))
            {
                if (_characterPhysicsController.CollisionInformation.Below)
                {
                    if (_characterPhysicsController.CollisionInformation.AscendingSlope)
                    {
                        _targetVelocity.y = _rotatedJumpVector.y;
                        // Only the horizontal part is multiplied by IsFlip; the vertical part
                        // keeps its sign.
                        _targetVelocity.x = _rotatedJumpVector.x * _characterPhysicsController.CollisionInformation.IsFlip;
                    }
                    else
                    {
                        _targetVelocity.y = _jumpVector.y;
                        _targetVelocity.x = _jumpVector.x * _characterPhysicsController.CollisionInformation.IsFlip;
                    }

                    // Zeroing the window prevents the coyote branch from granting a second jump
                    // once airborne.
                    _coyoteJumpTimer = 0;
                    _character.NextCharacterState = CharacterStatus.CharacterActionStates.Jumping;

                    // Clearing entry 0 first drops earlier queued requests, so the jump start is
                    // followed only by the long-jump idle request.
                    _character.NextAnimationDictionary[0].Clear();
                    _character.NextAnimationDictionary[0].Add(_jumpAnimationRequest);
                    _character.NextAnimationDictionary[0].Add(_jumpIdleAnimationRequest);
                }
                else if (_coyoteJumpTimer > 0)
                {
                    // A coyote jump ignores the slope, uses the unrotated vector and consumes the
                    // window.
                    _coyoteJumpTimer = 0;
                    
                    _targetVelocity.y = _jumpVector.y;
                    _targetVelocity.x = _jumpVector.x * _characterPhysicsController.CollisionInformation.IsFlip;

                    _character.NextCharacterState = CharacterStatus.CharacterActionStates.Jumping;

                    _character.NextAnimationDictionary[0].Clear();
                    _character.NextAnimationDictionary[0].Add(_jumpAnimationRequest);
                    _character.NextAnimationDictionary[0].Add(_jumpIdleAnimationRequest);
                }
            }

            // Always written back, even when no jump happened this call.
            _characterPhysicsController.Velocity = _targetVelocity;
        }

        /// <summary>
        /// Deactivates the ability while the character is suiciding or freeing, and reactivates it when that stops.
        /// </summary>
        /// <param name="sender">Player that send the message.</param>
        /// <param name="message">Message to send.</param>
        /// <returns></returns>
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
            // Any other message leaves Active unchanged, and every message gets NoAnswer.
            return CharacterMessages.AbilityMessages.NoAnswer;
        }
    }
}
