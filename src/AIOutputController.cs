/*
 * Holds the control outputs an AI brain produces, as public fields that its action methods set and
 * other code reads; AISpineAnimationController, for example, reads MeleeStompOutput. The
 * button-like flags are only ever set to true here and go back to false only through ResetOutput,
 * so each stays raised until that call. Movement toward a destination is handed to a walking or
 * flying strategy chosen in Initialize, which receives this controller as an argument on every
 * Move call.
 */
using UnityEngine;

namespace SelveRa.EvbeLia
{
    public class AIOutputController
    {
        public const float MIN_DISTANCE_MOVEMENT = 0.1f;
        public const float MIN_FLYING_VELOCITY = 1.0f;
            
        /// <summary>
        /// These are axis values: MoveRight and MoveLeft write 1 and -1 and Stop writes 0, while
        /// the other Move setters pass any float through unchanged.
        /// </summary>
        public float           HorizontalMovementOutput;
        public float           VerticalMovementOutput;
        public Vector2         AimOutput;
        public bool            InteractionOutput;
        public bool            JumpOutput;
        public bool            MeleeAttackOutput;
        public bool            MeleeStompOutput;
        public bool            DriveGunAttackOutput;
        public bool            SuicideOutput;
        public bool            ReturnOutput;
        
        private AIBrain _aiBrain;
        private ManagementAIMovementToDestination _managementMovement;

        public AIOutputController(AIBrain aiBrain)
        {
            _aiBrain = aiBrain;
        }

        /// <summary>
        /// Clears every output, destroys any previous movement strategy, then builds a new one from
        /// the brain's abilities. Walking is checked before flying, so a brain that can do both
        /// ends up with the flying strategy.
        /// </summary>
        public void Initialize()
        {
            ResetOutput();
            
            if (_managementMovement != null)
            {
                _managementMovement.Destroy();
            }

            if (_aiBrain.CanWalk)
            {
                _managementMovement = new ManagementWalkingToDestination(_aiBrain);
            }

            if (_aiBrain.CanFly)
            {
                _managementMovement = new ManagementFlyingToDestination(_aiBrain);
            }
        }

        public void OnDisable()
        {
            if (_managementMovement != null)
            {
                _managementMovement.Destroy();
            }
        }

        public void ResetOutput()
        {
            HorizontalMovementOutput    = 0f;
            VerticalMovementOutput      = 0f;
            InteractionOutput           = false;
            JumpOutput                  = false;
            MeleeAttackOutput           = false;
            MeleeStompOutput            = false;
            DriveGunAttackOutput        = false;
            AimOutput                   = Vector2.zero;
            SuicideOutput               = false;
            ReturnOutput                = false;
        }

        /// <summary>
        /// Delegates to the strategy built in Initialize, so Initialize must have run first; the
        /// returned bool is the strategy's own result.
        /// </summary>
        public bool Move(Vector2 destination, Vector2 characterPosition, CharacterPhysicsController.CollisionInfo collisionInfo, bool fast = false)
        {
            return _managementMovement.Move(destination, characterPosition, collisionInfo, fast, this);
        }

        /// <summary>
        /// Only x and y are used; the z of the vector is ignored.
        /// </summary>
        public void MoveInAllDirections(Vector3 movementOutput)
        {
            HorizontalMovementOutput = movementOutput.x;
            VerticalMovementOutput = movementOutput.y;
        }

        public void MoveHorizontally(float movementOutput)
        {
            HorizontalMovementOutput = movementOutput;
        }
        
        public void MoveVertically(float movementOutput)
        {
            VerticalMovementOutput = movementOutput;
        }

        public void MoveRight()
        {
            HorizontalMovementOutput = 1f;
        }

        public void MoveLeft()
        {
            HorizontalMovementOutput = -1f;
        }

        /// <summary>
        /// Zeroes only the horizontal axis; VerticalMovementOutput keeps its value.
        /// </summary>
        public void Stop()
        {
            HorizontalMovementOutput = 0f;
        }

        public void Interact()
        {
            InteractionOutput = true;
        }

        public void Jump()
        {
            JumpOutput = true;
        }

        public void MeleeAttack()
        {
            MeleeAttackOutput = true;
        }

        public void MeleeStompAttack()
        {
            MeleeStompOutput = true;
        }

        public void DriveGunAttack()
        {
            DriveGunAttackOutput = true;
        }

        public void Aim(Vector2 aimPoint)
        {
            AimOutput = aimPoint;
        }

        public void Suicide()
        {
            SuicideOutput = true;
        }

        public void Unhook()
        {
            MeleeAttackOutput = true;
        }
    }
}
