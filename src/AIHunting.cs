using System.Collections.Generic;
using MoreMountains.Tools;
using Spine.Unity;
using UnityEngine;

namespace SelveRa.EvbeLia
{
    /// <summary>
    /// This script is attached to an agent , and provides methods to set the agent in "hunting" mode, which will make it
    /// seek and follow an enemy character
    /// </summary>
    public class AIHunting : AIDrive,MMEventListener<GameEvents.ControlProcessFailed>
    {
        /// <summary>
        /// The collider of the ai character.
        /// </summary>
        [SerializeField] [Tooltip("The character collider is used to calculates the bounds of the character.")]
        private Collider2D _characterCollider;
        
        /// <summary>
        /// The min time between two melee attacks.
        /// </summary>
        [SerializeField] [Min(0)] [Tooltip("The time between two melee attacks.")]
        private float _timeBetweenAttacks = .5f; 
        
        /// <summary>
        /// The min distance between the enemy and the character, until the character is move, this the distance between the last known position of the enemy and the character.
        /// </summary>
        private float _minDistanceLastPosition = 0.2f;

        /// <summary>
        /// The min distance between the enemy and the character, until the character is move.
        /// </summary>
        [SerializeField] [Min(0)] [Tooltip("The minimum distance with the last known enemy position, that the character must reach.")]
        private float _minDistanceAttack;

        /// <summary>
        /// The last time that the character attacks his enemy.
        /// </summary>
        private float _previousAttackTime = 0;
        
        /// <summary>
        /// The timer of charge during a running state.
        /// </summary>
        private float _chargeTimer = 0;
        
        /// <summary>
        /// The duration of charge after the melee attack.
        /// </summary>
        [Space][SerializeField] [Tooltip("The duration of charge after the melee attack.")]
        private float _chargeTime = 1f; 
        
        /// <summary>
        /// The timer for the melee attack. To hold the character to be in melee attack mode to play the animation.
        /// </summary>
        private float _meleeTimer = 0;
        
        /// <summary>
        /// The duration of melee attack (not the charge attack).
        /// </summary>
        [SerializeField] [Tooltip("The duration of melee attack (not the charge attack).")]
        private float _meleeTime = 1f;

        /// <summary>
        /// The maximum distance with an obstacle or a gap to finish the charge after the melee attack.
        /// </summary>
        [SerializeField] [Tooltip("The maximum distance with an obstacle or a gap to finish the charge after the melee attack.")]
        private float _chargeObstaclesDistanceAfterAttack = 2f;
        
        /// <summary>
        /// The pre hunt animation (before the hunting).
        /// </summary>
        [Space]
        [SerializeField] [Tooltip("The character when he sees an enemy, remains in alerting state for this time.")]
        private AnimationReferenceAsset _preHuntAnimation;
        
        /// <summary>
        /// The offset time added to the alert state duration (random between 0 and 0.4).
        /// </summary>
        private float _alertTimeOffset = 0.1f;

        /// <summary>
        /// The animation time of the alert state before the hunting.
        /// </summary>
        private float _alertingTime = 1f;
        
        /// <summary>
        /// The start alerting time.
        /// </summary>
        private float _startAlertingTime = -1f;
        
        /// <summary>
        /// The time spent by the character after a failed attempt to reach the enemy.
        /// </summary>
        private float _timerEnemyNotReachable = 0;
        
        /// <summary>
        /// The time after which if the character still cannot move to the enemy, the variable EnemyReachable in AIPerciveWorld is set to True.
        /// </summary>
        [Space]
        [SerializeField] [Min(0)] [Tooltip("The time after which if the character still cannot move to the enemy, the variable EnemyReachable in AIPerciveWorld is set to True.")]
        private float _timeEnemyNotReachable = 1f;
        
        /// <summary>
        /// To indicate if the character can hunt the enemy.
        /// </summary>
        private bool _canHunt;

        /// <summary>
        /// To know if the ai is using its equipment to attack the enemy.
        /// </summary>
        private bool _attackingWithEquipment = false;
        
        /// <summary>
        /// An attack can fail if the character can not reach its enemy. 
        /// This boolean will determine if a previous attack fail and will play the character attack animation. 
        /// </summary>
        private bool _attackWithEquipmentSuccessful = false;

        /// <summary>
        /// The equipment messages. 
        /// Ex: The ai drive with aiming action state.
        /// </summary>
        private List<CharacterMessages.AbilityMessages> _equipmentMessages;
        
        /// <summary>
        /// The angle betwen the enemy and the character, used to detect a cliff or a slope (with the max slope angle)
        /// </summary>
        private float _angleWithDestination = 0;

        /// <summary>
        /// The spent time next to a cliff to wait the enemy to come closer.
        /// </summary>
        private float _enemyOnCliffTimer;

        /// <summary>
        /// The distance between the enemy and the character to update its last known enemy position.
        /// </summary>
        private const int _lastKnownPositionDistance = 3;

        /// <summary>
        /// To indicate if ai can do a torero jump.
        /// </summary>
        private bool _possibleToreroJump = false;

        /// <summary>
        /// The enemy for torero jumping, can be null.
        /// </summary>
        private Character _toreroJumpTarget;

        /// <summary>
        /// The distance to consider a torero jump (is the distance between the ai character and the target, in x only, not y).
        /// </summary>
        private const float _TORERO_JUMP_SENSIBILITY = 3f;
        
        /// <summary>
        /// The duration that the character does not succeed to attack his enemy when he is on a cliff.
        /// </summary>
        private const float _CLIFF_MAX_TIMER = 1f;

        /// <summary>
        /// To know if the ai will retry to execute an attack with an equipment.
        /// Some weapons can have some phase ( Ex : maintain the passkey long to charge it) and force to wait the end of apssing this phase.
        /// Less than 1 frame difference must exist.
        /// </summary>
        private int _retryEquipmentAttack;

        /// <summary>
        /// To identify the current enemy.
        /// </summary>
        private Character _currentEnemy;
        
        /// <summary>
        /// The last known enemy position, check AIPerceivedWorld, used to search him if he went too far.
        /// </summary>
        private Vector2? _lastKnownEnemyPosition;

        /// <summary>
        /// Use for the achievement for the number of torero jump.
        /// </summary>
        private int _currentToreroJumps = 0;
        
        /// <summary>
        /// The failure time of the control process for the player character.
        /// ai should not inflict damage during the assimilation process.
        /// </summary>
        private float _controlProcessFailedTime = 0;

        /// <summary>
        /// The duration after a control process failure.
        /// </summary>
        private const float _TIME_AFTER_FAILURE = 0.5f;
        
        /// <summary>
        /// The duration after a control process failure for the drone character.
        /// Longer than others, to let the player react before being slice or shoot.
        /// </summary>
        private const float _TIME_AFTER_FAILURE_DRONE = 1f;
        
        /// <summary>
        /// When the ai is instancied.
        /// </summary>
        protected override void Initialization()
        {
            base.Initialization();
            ResetDrive();
        }       
        
        /// <summary>
        /// Reset the drive for the ai.
        /// </summary>
        public override void ResetDrive()
        {
            _attackingWithEquipment = false;
            // Starts as true, so the first chase does not force the extra approach step meant for
            // a failed shot.
            _attackWithEquipmentSuccessful = true;
            _timerEnemyNotReachable = 0;
            _enemyOnCliffTimer = 0;
            _previousAttackTime = -1;
            _startAlertingTime = -1f;
            _chargeTimer = 0;
            _meleeTimer = 0;
            _toreroJumpTarget = null;
            _possibleToreroJump = false;
            _retryEquipmentAttack = 0;
            _currentToreroJumps = 0;
            _controlProcessFailedTime = 0;
            // A random 0 to 0.4 s offset makes agents alerted together finish their alert at
            // different moments.
            _alertTimeOffset = Random.Range(0f, 0.4f);
            
            if (_preHuntAnimation != null)
            {
                _alertingTime = _preHuntAnimation.Animation.Duration + _alertTimeOffset;
            }
        }
        
        /// <summary>
        /// Processes the ai actions.
        /// </summary>
        public override void ProcessDrive()
        {         
            base.ProcessDrive();            
            
            CheckPermission();
        }

        /// <summary>
        /// Checks if the ai have the permission to interpret effectively the drive.
        /// </summary>
        private void CheckPermission()
        {            
            // The drive does nothing for player-tagged or dying objects, for a character under
            // control, or in script, dead or paused modes. Even the enemy and position caches are
            // left untouched in those cases.
            if (base.gameObject.CompareTag(GameLayersAndTags.T_PLAYER) ||
                base.gameObject.CompareTag(GameLayersAndTags.T_AI_TO_DEATH) ||
                base.gameObject.layer == GameLayersAndTags.L_CONTROLLED_CHARACTER ||
                _aiBrain.AICharacter.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Script ||
                _aiBrain.AICharacter.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Dead ||
                _aiBrain.AICharacter.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Paused)
            {
                return;
            }

            _currentEnemy = _aiBrain.AIPerceivedWorld.HuntingInfo.GetCurrentEnemy();
            _lastKnownEnemyPosition = _aiBrain.AIPerceivedWorld.HuntingInfo.GetLastKnownEnemyPosition();
            
            if (_aiBrain.AIActionState.CurrentState == AIStatus.AIActionStates.Ready ||
                _aiBrain.AIActionState.CurrentState == AIStatus.AIActionStates.Patrolling ||
                _aiBrain.AIActionState.CurrentState == AIStatus.AIActionStates.Searching)
            {
                // The count of torero jumps toward the achievement restarts each time the agent
                // goes back to a calm state. The jumps must therefore happen within a single hunt.
                _currentToreroJumps = 0;
                
                CheckForAlerting();
            }
            else if (_aiBrain.AIActionState.CurrentState == AIStatus.AIActionStates.Hunting ||
                     _aiBrain.AIActionState.CurrentState == AIStatus.AIActionStates.Attacking ||
                     _aiBrain.AIActionState.CurrentState == AIStatus.AIActionStates.Alerting)
            {
                // Hunting logic is skipped while a follow trigger is active or while the character
                // is in Control mode.
                _canHunt = !FollowTrigger();
                _canHunt = _canHunt && _aiBrain.AICharacter.CharacterMode.CurrentState !=
                           CharacterStatus.CharacterModes.Control;
                if (_canHunt)
                {
                    if (_aiBrain.AIActionState.CurrentState == AIStatus.AIActionStates.Hunting)
                    {
                        HuntEnemy();
                    }
                    else if (_aiBrain.AIActionState.CurrentState == AIStatus.AIActionStates.Attacking)
                    {
                        AttackEnemy();
                    }
                    else if (_aiBrain.AIActionState.CurrentState == AIStatus.AIActionStates.Alerting)
                    {
                        Alert();
                    }
                }
            }

            // Runs outside the state checks, so a jump already in progress is resolved even after
            // the agent leaves the hunting states.
            if (_possibleToreroJump)
            {
                CheckToreroJumpResult();
            }
        }

        /// <summary>
        /// Register for events.
        /// </summary>
        private void OnEnable()
        {
            EventRegister.MMEventStartListening<GameEvents.ControlProcessFailed>(this);
        }

        /// <summary>
        /// Unregister for events.
        /// </summary>
        private void OnDisable()
        {
            EventRegister.MMEventStopListening<GameEvents.ControlProcessFailed>(this);
        }
               
        /// <summary>
        /// Checks if the ai have executed a torero jump.
        /// </summary>
        private void CheckToreroJumpResult()
        {
            // The jump is dropped without counting if the target is no longer in Normal or Control
            // mode, for example when it dies.
            if (_toreroJumpTarget.CharacterMode.CurrentState != CharacterStatus.CharacterModes.Normal &&
                _toreroJumpTarget.CharacterMode.CurrentState != CharacterStatus.CharacterModes.Control)
            {
                _possibleToreroJump = false;
                _toreroJumpTarget = null;
                return;
            }

            // The jump counts once the target is neither jumping nor falling, which means it has
            // landed after jumping over the charge.
            if (_toreroJumpTarget.CharacterActionState.CurrentState != CharacterStatus.CharacterActionStates.Jumping &&
                _toreroJumpTarget.CharacterActionState.CurrentState != CharacterStatus.CharacterActionStates.Falling)
            {
                _possibleToreroJump = false;
                _toreroJumpTarget = null;
                
                LevelManager.Instance.AddToreroJumpsStats(1);
                _currentToreroJumps++;
                
                // Uses == so the achievement event fires once, at the exact target count, and not
                // again for later jumps.
                if (_currentToreroJumps == AchievementManager.TORERO_JUMP_TARGET)
                {
                    AchievementEvent.CheckObtain.Trigger(AchievementEvent.AchievementTypes.ToreroJump);
                }
            }
        }
        
        /// <summary>
        /// Makes the ai move to his current enemy.
        /// </summary>
        private void HuntEnemy()
        {
            // Cuts the charge short as soon as an obstacle or gap enters range, so the agent never
            // runs off a ledge.
            if (!CanAttackRunning())
            {
                _chargeTimer = 0;
            }
            
            // While a charge is active the agent keeps moving one unit along its facing and does
            // nothing else. PerformingMelee stays true until both the charge and the melee timers
            // have run out.
            if (_chargeTimer > 0)
            {
                _chargeTimer -= Time.deltaTime;
                _aiBrain.AIOutputController.Move(transform.position + Vector3.right * _aiBrain.AIPerceivedWorld.CollisionInfo.IsFlip, transform.position,
                    _aiBrain.AIPerceivedWorld.CollisionInfo);
                
                _aiBrain.AIPerceivedWorld.HuntingInfo.PerformingMelee = true;
                return;
            }

            // Holds the agent still so the melee animation can finish before any new decision is
            // made.
            if (_meleeTimer > 0)
            {
                _meleeTimer -= Time.deltaTime;
                _aiBrain.AIPerceivedWorld.HuntingInfo.PerformingMelee = true;
                return;
            }
            
            // Cleared only after both timers reach zero, so other readers of HuntingInfo see the
            // whole attack as one melee.
            if (_aiBrain.AIPerceivedWorld.HuntingInfo.PerformingMelee)
            {
                _aiBrain.AIPerceivedWorld.HuntingInfo.PerformingMelee = false;
            }
            
            if (_currentEnemy != null)
            {
                // A dead enemy ends the hunt. The agent searches in the direction it is facing,
                // because there is no last known position left to aim at.
                if (_currentEnemy.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Dead)
                {                                                   
                    _aiBrain.AIPerceivedWorld.HuntingInfo.Reset();
                    _currentEnemy = null;
                    _lastKnownEnemyPosition = null;
                    _aiBrain.AIPerceivedWorld.SearchingInfo.SearchingInstruction = _aiBrain.AIPerceivedWorld.CollisionInfo.IsFlip > 0 ? AIPerceivedWorld.SearchingInstruction.LookRight : AIPerceivedWorld.SearchingInstruction.LookLeft;
                    _aiBrain.NextAIActionState = AIStatus.AIActionStates.Searching;
                    _aiBrain.AIPerceivedWorld.SearchingInfo.FromHunting = true;
                    return;
                }
                
                ChaseEnemy();
            }
            else if (_lastKnownEnemyPosition != null)
            {
                ReachLastPosition();
            }
            else
            {
                _aiBrain.AIPerceivedWorld.HuntingInfo.Reset();
                _currentEnemy = null;
                _lastKnownEnemyPosition = null;
                _aiBrain.AIPerceivedWorld.SearchingInfo.SearchingInstruction = _aiBrain.AIPerceivedWorld.CollisionInfo.IsFlip > 0 ? AIPerceivedWorld.SearchingInstruction.LookRight : AIPerceivedWorld.SearchingInstruction.LookLeft;
                _aiBrain.NextAIActionState = AIStatus.AIActionStates.Searching;
                _aiBrain.AIPerceivedWorld.SearchingInfo.FromHunting = true;
            }
        }

        /// <summary>
        /// Checks how the character will chase the enemy.
        /// </summary>
        private void ChaseEnemy()
        {
            CalculateAngleWithDestination(_currentEnemy.transform.position);
            SetMinDistanceAttack();
            
            // Keeps chasing while out of attack range, while a flyer is in range but has lost
            // sight, or for one tick after a weapon attack came back as failed. The flag is set
            // back to true further down, so a failed shot forces exactly one approach step before
            // the next attack.
            if (CalculateDistanceWithEnemy() >= _minDistanceAttack ||
                (CalculateDistanceWithEnemy() < _minDistanceAttack && !_aiBrain.AIPerceivedWorld.EnemyOnSight &&
                 _aiBrain.CanFly) || !_attackWithEquipmentSuccessful)
            {
                // Moves only when the target can be reached: the agent flies, the climb angle is
                // below the slope limit, or the obstacle sensor reports a slope. Anything steeper
                // is handled as a cliff.
                if (_aiBrain.CanFly || _angleWithDestination < GameConstants.MAX_SLOPE_ANGLE ||
                    _aiBrain.AIPerceivedWorld.ObstacleInfo.ActualState.Equals(AIStatus.SensorObstacle.Slope))
                {
                    // After a cliff has been seen the agent keeps still for up to _CLIFF_MAX_TIMER
                    // seconds while the target is still above MIN_SLOPE_HUNT, which gives the
                    // enemy time to come down. Once the timer runs out, or the angle drops, it
                    // moves again.
                    if (_enemyOnCliffTimer > 0 && _angleWithDestination > GameConstants.MIN_SLOPE_HUNT)
                    {
                        NotMove();
                        _enemyOnCliffTimer -= Time.deltaTime;
                    }
                    else
                    {
                        MoveToEnemy();
                        _enemyOnCliffTimer = 0;
                    }
                }
                else //Cliff or steep slope
                {
                    NotMove();

                    // The timer is armed only for an upward angle above the limit. A slope blocked
                    // only by the sensor state does not arm it.
                    if (_angleWithDestination > GameConstants.MAX_SLOPE_ANGLE)
                    {
                        _enemyOnCliffTimer = _CLIFF_MAX_TIMER; //Max Time waiting for the enemy to come down
                    }
                }

                _attackWithEquipmentSuccessful = true;
                
                // Switches to the stomp attack when the enemy hangs on a ledge with the top of its
                // collider within 0.2 of this agent's feet, and it is close enough to stomp.
                if (_currentEnemy != null && Mathf.Abs(_currentEnemy.GetCharacterCollider().bounds.max.y - _aiBrain.AICharacter.GetCharacterCollider().bounds.min.y) < 0.2f 
                    && _currentEnemy.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.LedgeHanging && CalculateDistanceWithEnemy() < _aiBrain.MinDistanceStomp
                    && _aiBrain.CanStomp)
                {
                    _aiBrain.NextAIActionState = AIStatus.AIActionStates.Attacking;
                }
            }
            else
            {
                #region Flip if needed
                /*
                 * If the character is facing the same direction as his enemy, then the character attacks the enemy with his melee.
                 * Else the character flip.
                 */
                if ((_currentEnemy.transform.position.x < transform.position.x &&
                     _aiBrain.AIPerceivedWorld.CollisionInfo.IsFlip == 1) 
                    || (_currentEnemy.transform.position.x > transform.position.x &&
                        _aiBrain.AIPerceivedWorld.CollisionInfo.IsFlip == -1))
                {
                    // A horizontal dead zone of 0.1 stops the agent from flipping back and forth
                    // when the enemy is almost straight above or below it.
                    if (Mathf.Abs(_currentEnemy.transform.position.x - transform.position.x) > 0.1f)
                    {
                        if (_aiBrain.AIPerceivedWorld.CollisionInfo.IsFlip == 1)
                        {
                            _aiBrain.AIOutputController.MoveLeft();
                            _attackWithEquipmentSuccessful = true;
                            return;
                        }
                        else
                        {
                            _aiBrain.AIOutputController.MoveRight();
                            _attackWithEquipmentSuccessful = true;
                            return;
                        }
                    }
                }
                #endregion
                
                // Limits melee to one attack per _timeBetweenAttacks. _previousAttackTime starts
                // at -1, so the first attack is never delayed.
                if (Time.time - _previousAttackTime > _timeBetweenAttacks)
                {
                    _aiBrain.NextAIActionState = AIStatus.AIActionStates.Attacking;
                    
                    // If the agent is running and the lane ahead is clear, it keeps moving into
                    // the attack so the hit becomes a charge.
                    if (CanAttackRunning() && _aiBrain.AICharacter.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Running)
                    {
                        MoveToEnemy();
                        _attackWithEquipmentSuccessful = true;
                    }
                }                
            }            
        }                        
        
        /// <summary>
        /// Sets the minimum distance to attack, depending on the usable equipment.
        /// </summary>
        private void SetMinDistanceAttack()
        {
            
            _equipmentMessages =
                _aiBrain.AICharacter.SendMessageToConnectedAbilites(null,
                    CharacterMessages.AbilityMessages.RequestUsable,_aiBrain.Equipment);
            
            if (_aiBrain.CanDriveGun && _equipmentMessages.Contains(CharacterMessages.AbilityMessages.Usable))
            {
                // The gun range is reduced to 90% so the agent stops a little inside its maximum
                // reach. Example: a maximum of 10 gives 9.
                _minDistanceAttack = _aiBrain.MaxDistanceDriveGun * 0.9f;
            }
            else
            {
                _minDistanceAttack = _aiBrain.MinDistanceMelee;
            }
        }
        
        /// <summary>
        /// Calculates the distance with the enemy.
        /// </summary>
        private float CalculateDistanceWithEnemy()
        {
            float distanceWhitEnemy = Vector2.Distance(_currentEnemy.transform.position, transform.position);
            
            // Takes half the agent's collider width off the distance so range is measured from its
            // edge, clamped at 0. Example: a distance of 1.5 and a width of 1 give 1.0.
            if (distanceWhitEnemy - _characterCollider.bounds.size.x / 2 < 0)
            {
                return 0;
            }
            
            return distanceWhitEnemy - _characterCollider.bounds.size.x / 2;
        }
        
        /// <summary>
        /// Moves agent to position of the current enemy, provided the enemy is within reach, and the path isn't blocked.
        /// </summary>
        private void MoveToEnemy()
        {                       
            if(!_aiBrain.AIOutputController.Move(_currentEnemy.transform.position, transform.position,
                _aiBrain.AIPerceivedWorld.CollisionInfo))
            {                
                NotMove();
            }
            else
            {
                // Any successful move resets the unreachable timer and marks the enemy as
                // reachable again.
                if (_timerEnemyNotReachable != 0)
                {
                    _timerEnemyNotReachable = 0;
                    _aiBrain.AIPerceivedWorld.HuntingInfo.EnemyReachable = true;
                }
            }
        }   
        
        /// <summary>
        /// Stops agent movement because some obstacles on its way.
        /// </summary>
        private void NotMove()
        {
            _timerEnemyNotReachable += Time.deltaTime;

            // Accumulates time spent unable to move. After _timeEnemyNotReachable seconds the
            // enemy is marked unreachable.
            if (_timerEnemyNotReachable > _timeEnemyNotReachable && _aiBrain.AIPerceivedWorld.HuntingInfo.EnemyReachable)
            {
                _aiBrain.AIPerceivedWorld.HuntingInfo.EnemyReachable = false;
            }
            
            // An unreachable target is dropped only once the agent is off screen, so the player
            // never sees it give up. It then searches toward the last known position.
            if (!_aiBrain.AIPerceivedWorld.HuntingInfo.EnemyReachable && !IsOnCamera())
            {
                _aiBrain.AIPerceivedWorld.HuntingInfo.SetCurrentEnemy(null);
                _currentEnemy = null;
                _lastKnownEnemyPosition = _aiBrain.AIPerceivedWorld.HuntingInfo.GetLastKnownEnemyPosition();
                SetSearchInstructions();
                _aiBrain.NextAIActionState = AIStatus.AIActionStates.Searching;
            }
        }     

        /// <summary>
        /// Makes ai reach enemy's last known position.
        /// </summary>
        private void ReachLastPosition()
        {           
            CalculateAngleWithDestination((Vector2)_lastKnownEnemyPosition);
            
            // Only horizontal distance is checked. A last position straight above or below within
            // 0.2 ends the walk at once and starts the search.
            if (Mathf.Abs(((Vector2)_lastKnownEnemyPosition).x - transform.position.x) > _minDistanceLastPosition)
            {
                if (_aiBrain.CanFly)
                {
                    if (!_aiBrain.AIOutputController.Move(SetNearbyPosition(),
                        transform.position, _aiBrain.AIPerceivedWorld.CollisionInfo))
                    {
                        SetSearchInstructions();
                        _aiBrain.NextAIActionState = AIStatus.AIActionStates.Searching;
                    }
                }
                else if (_angleWithDestination < GameConstants.MAX_SLOPE_ANGLE ||
                         _aiBrain.AIPerceivedWorld.ObstacleInfo.ActualState.Equals(AIStatus.SensorObstacle
                             .Slope))
                {
                    if (!_aiBrain.AIOutputController.Move(SetNearbyPosition(),
                        transform.position, _aiBrain.AIPerceivedWorld.CollisionInfo))
                    {
                        SetSearchInstructions();
                        _aiBrain.NextAIActionState = AIStatus.AIActionStates.Searching;
                    }
                }
                else
                {
                    SetSearchInstructions();
                    _aiBrain.NextAIActionState = AIStatus.AIActionStates.Searching;
                }
            }
            else
            {
                SetSearchInstructions();
                _aiBrain.NextAIActionState = AIStatus.AIActionStates.Searching;
            }
        }
        
        /// <summary>
        /// Sets the nearby position.
        /// </summary>
        private Vector2 SetNearbyPosition()
        {
            if (_lastKnownEnemyPosition != null)
            {
                return (Vector2) _lastKnownEnemyPosition;
            }

            // This line is reached only when there is no last position, and it returns
            // Vector2.zero.
            return _lastKnownEnemyPosition.GetValueOrDefault();
        }
        
        /// <summary>
        /// Set the ai on a alerting state.
        /// </summary>
        private void SetAlertState()
        {
            _startAlertingTime = Time.time;
            _aiBrain.NextAIActionState = AIStatus.AIActionStates.Alerting;
            _characterVisualEffects.PlayAlertEffect();
        }

        /// <summary>
        /// The ai character is flip to face his enemy.
        /// The AI uses the alert state to sees the enemy without charge toward him.
        /// </summary>
        private void Alert()
        {
            if (_currentEnemy != null)
            {
                if (_aiBrain.AICharacter.IsFlip() == 1 && transform.position.x > _currentEnemy.transform.position.x)
                {
                    _aiBrain.AIOutputController.MoveLeft();
                }
                else if (_aiBrain.AICharacter.IsFlip() == -1 &&
                         transform.position.x < _currentEnemy.transform.position.x)
                {
                    _aiBrain.AIOutputController.MoveRight();
                }
            }
            
            // -1 means no alert is running. The agent switches to hunting once the pre-hunt
            // animation time plus the random offset has passed.
            if (_startAlertingTime != -1 && Time.time - _startAlertingTime >= _alertingTime)
            {
                _startAlertingTime = -1f;
                _aiBrain.NextAIActionState = AIStatus.AIActionStates.Hunting;
            }
        }

        /// <summary>
        /// Checks if the drive will be the alert or not.
        /// </summary>
        private void CheckForAlerting()
        {
            if (_startAlertingTime == -1f && _currentEnemy != null)
            {
                // The alert plays only when the agent was not already hunting or attacking before,
                // so coming back from a search does not play it again.
                if (_aiBrain.CanAlert &&
                    _aiBrain.AIActionState.PreviousState != AIStatus.AIActionStates.Hunting &&
                    _aiBrain.AIActionState.PreviousState != AIStatus.AIActionStates.Attacking)
                {
                    SetAlertState();
                }
                else
                {
                    _aiBrain.NextAIActionState = AIStatus.AIActionStates.Hunting;
                    _characterVisualEffects.PlayAlertEffect();
                }
            }
            else if (_startAlertingTime != -1)
            {
                _startAlertingTime = -1f;
            }
        }
        
        /// <summary>
        /// Checks which way will ai attack his enemy.
        /// And triggers attack.
        /// </summary>
        private void AttackEnemy()
        {
            if (_currentEnemy == null)
            {
                SetSearchInstructions();
                _aiBrain.NextAIActionState = AIStatus.AIActionStates.Searching;
            }
            else if (_currentEnemy.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Dead)
            {
                _aiBrain.AIPerceivedWorld.HuntingInfo.Reset();
                _currentEnemy = null;
                _lastKnownEnemyPosition = null;
                _aiBrain.AIPerceivedWorld.SearchingInfo.SearchingInstruction = _aiBrain.AIPerceivedWorld.CollisionInfo.IsFlip > 0 ? AIPerceivedWorld.SearchingInstruction.LookRight : AIPerceivedWorld.SearchingInstruction.LookLeft;
                _aiBrain.NextAIActionState = AIStatus.AIActionStates.Searching;
                _aiBrain.AIPerceivedWorld.SearchingInfo.FromHunting = true;
            }
            else
            {
                _equipmentMessages =
                    _aiBrain.AICharacter.SendMessageToConnectedAbilites(null,
                        CharacterMessages.AbilityMessages.RequestUsable,_aiBrain.Equipment);
               
                // The stomp check comes before every other attack: a ledge-hanging enemy near foot
                // height is stomped, or approached until within MinDistanceStomp.
                if (Mathf.Abs(_currentEnemy.GetCharacterCollider().bounds.max.y - _aiBrain.AICharacter.GetCharacterCollider().bounds.min.y) < 0.2f 
                    && _currentEnemy.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.LedgeHanging && _aiBrain.CanStomp)
                {
                    if (Mathf.Abs(transform.position.x - _currentEnemy.transform.position.x) > _aiBrain.MinDistanceStomp)
                    {
                        MoveToEnemy();
                        _aiBrain.NextAIActionState = AIStatus.AIActionStates.Hunting;
                        _aiBrain.AIPerceivedWorld.HuntingInfo.PerformingMelee = false;
                    }
                    else
                    {
                        AttackWithMeleeStomp();
                    }
                }
                else
                {
                    // The gun is used only when the enemy is visible and beyond melee range. The
                    // check below holds fire for a short time after a failed control process on
                    // this character: 1 s for a drone and 0.5 s for other types.
                    if (_aiBrain.CanDriveGun && _equipmentMessages.Contains(CharacterMessages.AbilityMessages.Usable) && 
                       _aiBrain.AIPerceivedWorld.EnemyOnSight && Vector3.Distance(transform.position,_currentEnemy.transform.position) > _aiBrain.MinDistanceMelee)
                    {
                        //AI won't shoot if player character is in a failed control process
                        if ((_aiBrain.AICharacter.GetCharacterType() == CharacterStatus.CharacterTypes.Drone &&
                             Time.time - _controlProcessFailedTime > _TIME_AFTER_FAILURE_DRONE) ||
                            (_aiBrain.AICharacter.GetCharacterType() != CharacterStatus.CharacterTypes.Drone &&
                             Time.time - _controlProcessFailedTime > _TIME_AFTER_FAILURE))
                        {
                            AttackWithEquipment();
                            return;
                        }
                    }

                    // Reached when the gun is not used or is held back. Melee needs sight and
                    // melee range, otherwise the agent goes back to chasing.
                    if (_aiBrain.CanMelee && _aiBrain.AIPerceivedWorld.EnemyOnSight &&
                        Vector3.Distance(transform.position,_currentEnemy.transform.position) <= _aiBrain.MinDistanceMelee)
                    {
                        AttackWithMelee();
                    }
                    else
                    {
                        MoveToEnemy();                    
                        _aiBrain.NextAIActionState = AIStatus.AIActionStates.Hunting;
                        _aiBrain.AIPerceivedWorld.HuntingInfo.PerformingMelee = false;
                    }
                }
            }
        }
        
        /// <summary>
        /// Uses the melee attack.
        /// </summary>
        private void AttackWithMelee()
        {
            _aiBrain.AIOutputController.MeleeAttack();
            _aiBrain.NextAIActionState = AIStatus.AIActionStates.Hunting;
            _previousAttackTime = Time.time;
            _aiBrain.AIPerceivedWorld.HuntingInfo.PerformingMelee = true;
            
            // While running with a clear lane the melee turns into a charge lasting _chargeTime,
            // and the target is checked for a jump over the charge. Otherwise the agent stands
            // still for _meleeTime.
            if (CanAttackRunning() && _aiBrain.AICharacter.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Running)
            {
                _aiBrain.AIOutputController.Move(transform.position + Vector3.right * _aiBrain.AIPerceivedWorld.CollisionInfo.IsFlip, transform.position,
                    _aiBrain.AIPerceivedWorld.CollisionInfo);
                _chargeTimer = _chargeTime;
                
                CheckToreroJump();
            }
            else
            {
                _meleeTimer = _meleeTime;
            }
        }
        
        /// <summary>
        /// Uses the melee stomp attack.
        /// </summary>
        private void AttackWithMeleeStomp()
        {            
            _aiBrain.AIOutputController.MeleeStompAttack();
            
            _aiBrain.NextAIActionState = AIStatus.AIActionStates.Hunting;
            _previousAttackTime = Time.time;
            _aiBrain.AIPerceivedWorld.HuntingInfo.PerformingMelee = true;
            _meleeTimer = _meleeTime;
        }
        
        
        /// <summary>
        /// Uses the equipment attack
        /// </summary>
        private void AttackWithEquipment()
        {
            // On the first call the agent just fires. Later calls ask the equipment for its
            // status, and EquipmentNotInUse marks the attack as failed and returns the agent to
            // hunting.
            if (_attackingWithEquipment)
            {                
                _equipmentMessages =
                    _aiBrain.AICharacter.SendMessageToConnectedAbilites(null,
                        CharacterMessages.AbilityMessages.EquipmentActionStatus,_aiBrain.Equipment);

                if (_equipmentMessages.Contains(CharacterMessages.AbilityMessages.EquipmentNotInUse))
                {
                    _aiBrain.NextAIActionState = AIStatus.AIActionStates.Hunting;
                    _attackWithEquipmentSuccessful = false;
                    _attackingWithEquipment = false;                    
                }
                else
                {
                    if (_equipmentMessages.Contains(CharacterMessages.AbilityMessages.EquipmentAimingElement))
                    {
                        // While the weapon reports an aiming element, fire is sent again only when
                        // more than one frame has passed since the last send, so the weapon can
                        // move through its phases.
                        if (Time.frameCount - _retryEquipmentAttack > 1)
                        {
                            _aiBrain.AIOutputController.DriveGunAttack();
                            _retryEquipmentAttack = Time.frameCount;
                        }
                    }
                    else
                    {
                        _aiBrain.AIOutputController.DriveGunAttack();
                    }
                }
            }
            else
            {
                _aiBrain.AIOutputController.DriveGunAttack();
                _attackingWithEquipment = true;
            }
        }  

        /// <summary>
        /// Checks if it is possible for the character to run before attack.
        /// But if the attack hits an obstacle (or a gap), character must stop.
        /// </summary>
        /// <returns>True = character can run.</returns>
        private bool CanAttackRunning()
        {         
            float obstaclesRange;
            if (_currentEnemy != null)
            {
                // Obstacles are ignored if they lie further than the enemy distance plus the extra
                // charge distance, which is the ground the charge will cover.
                obstaclesRange = Vector2.Distance(transform.position, _currentEnemy.transform.position) + _chargeObstaclesDistanceAfterAttack;
            }
            else
            {
                obstaclesRange = _chargeObstaclesDistanceAfterAttack;
            }
          
            if (_aiBrain.AIPerceivedWorld.ObstacleInfo.ActualState == AIStatus.SensorObstacle.None ||
                _aiBrain.AIPerceivedWorld.ObstacleInfo.ActualState ==
                AIStatus.SensorObstacle.Slope ||
                _aiBrain.AIPerceivedWorld.ObstacleInfo.Distance > obstaclesRange)
            {
                if (_aiBrain.AIPerceivedWorld.GapInfo.ActualState == AIStatus.SensorGap.None ||
                    _aiBrain.AIPerceivedWorld.GapInfo.Distance > obstaclesRange)
                {                   
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Find if the character will do a torero jump for the achievement.
        /// Is do already if the character torero jump, because of a melee attack.
        /// This method must be when the character is near a torero jump is possible.
        /// And check when the torero jump is finish.
        /// </summary>
        private void CheckToreroJump()
        {
            // The first target is kept until the jump resolves. If it were replaced on each
            // attack, an earlier jump could be counted for the wrong character.
            if (_toreroJumpTarget == null)
            {
                _toreroJumpTarget = _currentEnemy;
            }

            if ( _toreroJumpTarget.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Normal)
            {
                if (_toreroJumpTarget.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Jumping ||
                    _toreroJumpTarget.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Falling)
                {
                    // The jump counts as possible only while the target is airborne within 3 units
                    // horizontally of the agent's center.
                    if (Mathf.Abs(_characterCollider.bounds.center.x - _toreroJumpTarget.GetCharacterCollider().bounds.center.x) < _TORERO_JUMP_SENSIBILITY)
                    {
                        _possibleToreroJump = true;
                    }
                }
            }
        }
        
        /// <summary>
        /// Calculates the angle between the ai character and his destination.
        /// </summary>
        /// <param name="destination">The destination or the enemy position to reach.</param>
        private float CalculateAngleWithDestination(Vector2 destination)
        {
            // Angle from the agent to the destination in degrees, measured from the horizontal.
            // Acos of dx over distance gives 0 to 180, and the next steps fold it to 0 to 90 and
            // give it the sign of dy. Example: a destination 3 right and 3 up gives acos(3/4.24) =
            // 45; 3 left and 3 down gives 135, folded to 45, then -45. If the destination equals
            // the agent position the distance is zero and the result is NaN, and every comparison
            // against NaN is false.
            _angleWithDestination = Mathf.Acos(
                                        (destination.x - transform.position.x)
                                        / Vector2.Distance(destination, transform.position)
                                    ) * Mathf.Rad2Deg;

            // Mirrors the angle so a destination to the left gives the same slope value as one to
            // the right; only the steepness matters here, not the side.
            if (transform.position.x > destination.x)
            {
                _angleWithDestination = 180f - _angleWithDestination;
            }

            // A destination below the agent gives a negative angle, so a drop always reads as less
            // than MAX_SLOPE_ANGLE and only climbs can count as a cliff.
            if (transform.position.y > destination.y)
            {
                _angleWithDestination *= -1;
            }

            return _angleWithDestination;
        }
        
        /// <summary>
        /// Sets where the raycast must be done by the ai compare to the position of the last known enemy position.
        /// </summary>
        private void SetSearchInstructions()
        {
            if (_lastKnownEnemyPosition != null)
            {
                // Only the horizontal sign matters: a position to the right, or exactly level,
                // gives LookRight when dx > 0, otherwise LookLeft. Mathf.Sign(0) is 1, so dy = 0
                // counts as above.
                if (Mathf.Sign(((Vector2) _lastKnownEnemyPosition).y - transform.position.y) > 0 &&
                    Mathf.Sign(((Vector2) _lastKnownEnemyPosition).x - transform.position.x) > 0)
                {
                    _aiBrain.AIPerceivedWorld.SearchingInfo.SearchingInstruction =
                        AIPerceivedWorld.SearchingInstruction.LookRight;
                }
                else if (Mathf.Sign(((Vector2) _lastKnownEnemyPosition).y - transform.position.y) > 0 &&
                         Mathf.Sign(((Vector2) _lastKnownEnemyPosition).x - transform.position.x) <= 0)
                {
                    _aiBrain.AIPerceivedWorld.SearchingInfo.SearchingInstruction =
                        AIPerceivedWorld.SearchingInstruction.LookLeft;
                }
                else if (Mathf.Sign(((Vector2) _lastKnownEnemyPosition).y - transform.position.y) <= 0 &&
                         Mathf.Sign(((Vector2) _lastKnownEnemyPosition).x - transform.position.x) > 0)
                {
                    _aiBrain.AIPerceivedWorld.SearchingInfo.SearchingInstruction =
                        AIPerceivedWorld.SearchingInstruction.LookRight;
                }
                else if (Mathf.Sign(((Vector2) _lastKnownEnemyPosition).y - transform.position.y) <= 0 &&
                         Mathf.Sign(((Vector2) _lastKnownEnemyPosition).x - transform.position.x) <= 0)
                {
                    _aiBrain.AIPerceivedWorld.SearchingInfo.SearchingInstruction =
                        AIPerceivedWorld.SearchingInstruction.LookLeft;
                }
            }
            else
            {
                // Without a last position, a facing of 0 or more counts as right.
                _aiBrain.AIPerceivedWorld.SearchingInfo.SearchingInstruction =
                    _aiBrain.AICharacter.IsFlip() >= 0 ? AIPerceivedWorld.SearchingInstruction.LookRight : AIPerceivedWorld.SearchingInstruction.LookLeft;
            }
                
            _aiBrain.AIPerceivedWorld.SearchingInfo.FromHunting = true;
        }
        
        /// <summary>
        /// Checks if the ai on on camera.
        /// </summary>
        private bool IsOnCamera()
        {                
            Vector2 pos = CameraManager.Instance.CameraMain.WorldToViewportPoint(transform.position);
            // Visible means the viewport point lies within 0 to 1 on both axes. Depth is not
            // checked, so a point behind the camera can still pass.
            return pos.x >= 0 && pos.x <=1 && pos.y >=0 && pos.y <= 1;
        }

        /// <summary>
        /// Stop the ai hunt.
        /// </summary>
        public void StopHunt()
        {
            _aiBrain.AIPerceivedWorld.HuntingInfo.Reset();
            _currentEnemy = null;
            _lastKnownEnemyPosition = null;
            _aiBrain.AIPerceivedWorld.SearchingInfo.SearchingInstruction = _aiBrain.AIPerceivedWorld.CollisionInfo.IsFlip > 0 ? AIPerceivedWorld.SearchingInstruction.LookRight : AIPerceivedWorld.SearchingInstruction.LookLeft;
            _aiBrain.NextAIActionState = AIStatus.AIActionStates.Searching;
            _aiBrain.AIPerceivedWorld.SearchingInfo.FromHunting = true;
        }

        /// <summary>
        /// Listens to get notified of process failures to make ai aware of his current situation.
        /// </summary>
        /// <param name="eventType">Information about the failed control process.</param>
        public void OnMMEvent(GameEvents.ControlProcessFailed eventType)
        {
            // Only failures that concern this agent's own character restart the no-fire window.
            if (eventType.CharacterID.Equals(_aiBrain.AICharacter.CharacterID))
            {
                _controlProcessFailedTime = Time.time;
            }
        }
    }
}
