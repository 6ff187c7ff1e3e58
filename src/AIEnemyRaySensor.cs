/*
 * Drives an AI character's single line of sight each frame: it picks a sight direction for the
 * current mode, casts a long forward ray and a short backward ray along it, and turns hits on
 * player-side characters into the current enemy in the brain's hunting info. ProcessSensor
 * calibrates the eye height once the character flies or stands on flat ground, then SearchEnemy
 * picks, in priority order, tracking the current enemy, turning toward an alarm signal, a timed
 * scan sweep, or patrol sight. The scan mode builds lists of top and bottom angles from raycasts
 * on one frame and steps through them in a coroutine on later frames, clearing IsScanning when it
 * ends. The direction each mode writes to _directionEnemyRay is read by the sight rays, the debug
 * rays and the gun aim. Alarm signals arrive through the MoreMountains event system while the
 * component is enabled, and the tracker they set is dropped again by the enemy mode or by the
 * alarm timeout.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SelveRa.EvbeLia;
using MoreMountains.Tools;

namespace SelveRa.EvbeLia
{
    [RequireComponent(typeof(Collider2D))]
    public class AIEnemyRaySensor : AISensor, MMEventListener<GameEvents.EnemyAlarmSignal> 
    {
        /// <summary>
        /// Used for the calibration ray and for patrol and scan sight, where only terrain should
        /// stop the ray.
        /// </summary>
        [SerializeField][Tooltip("The layers of the obstacles.")]
        LayerMask _obstacleCollisionMask;
        /// <summary>
        /// Mask for the two sight rays and the alarm check; because it holds obstacles too, a wall
        /// between the AI and a character is the first hit and blocks sight.
        /// </summary>
        [SerializeField][Tooltip("The layers of the enemies and obstacles.")]
        LayerMask _enemyCollisionMask;
        /// <summary>
        /// Gun aim points are built from this position, and this position itself is passed to Aim
        /// when the gun should not follow the sight.
        /// </summary>
        [SerializeField][Tooltip("Drivegun start aim transform")]
        Transform _drivegunAim;
        /// <summary>
        /// The ray origin is this transform's position plus _offsetLocalPosition with its x
        /// mirrored by the facing sign.
        /// </summary>
        [SerializeField][Tooltip("The transform o f the head.")]
        Transform _headTransform;
        /// <summary>
        /// Its y value also enters the calibrated height: alone for flyers, added to the measured
        /// ground distance for walkers.
        /// </summary>
        [SerializeField][Tooltip("The offset on the sight position added to the head transform.")]
        Vector2 _offsetLocalPosition = Vector2.zero;

        // Magic vision on the enemy if he stays on the camera and he is not ifront of the AI
        private float _magicVisionTimer;

        // Searching
        private Vector2 _startPositionRay;
        /// <summary>
        /// Scratch hit reused by several sight modes within one frame.
        /// </summary>
        private RaycastHit2D _rayTemp;
        /// <summary>
        /// Scratch angle in degrees above the facing horizontal; negative values look down.
        /// </summary>
        private float _tempAngle;
        /// <summary>
        /// Hit distance of the previous top-scan ray, with 300 standing for a ray that hit nothing
        /// within range.
        /// </summary>
        private float _lastDistance;
        /// <summary>
        /// Vertical distance from the eye to the ground, set once by CalibrateSensor and used by
        /// the bottom scan.
        /// </summary>
        private float _characterHeight;
        /// <summary>
        /// Rays cast per scan half, derived from _accuracy.
        /// </summary>
        private int _maxLoopScan;
        /// <summary>
        /// Rays per scan half are round(1 / (1 - accuracy)): 0.99 gives 100 rays, 0.9 gives 10.
        /// </summary>
        [Space][Header("Searching")][SerializeField][Range(.9f, .99f)][Tooltip("The accuracy on scanning up and down.")]
        float _accuracy = .99f;
        /// <summary>
        /// A drop of at least this much in hit distance between neighbouring top rays marks an edge
        /// worth looking at.
        /// </summary>
        [SerializeField][Min(1)][Tooltip("The mininum distance between grounds to trigger the scanner.")]
        float _sensibilityOnScan = 5;
        /// <summary>
        /// When above zero, each top angle is held this long instead of its share of the scanner
        /// time.
        /// </summary>
        [SerializeField][Min(0)][Tooltip("During top scanning, the sight stop this time on each significant angle.")]
        float _timeTopAngles = 0.25f;
        /// <summary>
        /// Length of the backward ray, which catches a character standing just behind the eye.
        /// </summary>
        [SerializeField][Min(0)][Tooltip("The lenght of the ray to back.")]
        float _lenghtRayback = 3.5f;
        /// <summary>
        /// Filled by PerceiveEnvironment in descending angle order and then 0, and read from last
        /// to first, so the sweep starts horizontal and climbs.
        /// </summary>
        List<float> _topScanAngles = new List<float>();
        /// <summary>
        /// Filled from the steepest downward angle toward horizontal and then 0, and read from last
        /// to first, so the sweep starts horizontal and goes down.
        /// </summary>
        List<float> _bottomScanAngles = new List<float>();
        /// <summary>
        /// Null while no sweep runs; the frame that rebuilds the angle lists sets it to null so the
        /// next frame starts a fresh sweep.
        /// </summary>
        Coroutine _scanCoroutine;
        /// <summary>
        /// Selects the scan mode in SearchEnemy; set by StartScan, cleared by ForceStopScan, by the
        /// end of a sweep, or when the enemy or alarm mode interrupts.
        /// </summary>
        public bool IsScanning {get; private set;}
        /// <summary>
        /// Set by ScanAngles for instructions that look up or down, letting the gun follow the
        /// sight while searching; patrol clears it.
        /// </summary>
        private bool _moveDriveGunSight = false;

        // Sight in ray
        private bool _canSeeEnemy;
        /// <summary>
        /// Transform of the character the current frame's rays counted as seen, or null.
        /// </summary>
        private Transform _enemySeen;
        /// <summary>
        /// Forward ray of this frame; MoveDriveGunSight also aims through its hit point.
        /// </summary>
        private RaycastHit2D _rayToEnemy;
        private RaycastHit2D _rayToBack;
        /// <summary>
        /// Written by whichever sight mode ran and kept between frames; the scan mode reads its x
        /// sign from the previous frame to keep facing.
        /// </summary>
        private Vector2 _directionEnemyRay;

        /// <summary>
        /// Example on flat ground with a 30 degree slope 4 units ahead and this at 10: the sight
        /// rises 30 / 10 * (10 - 4) = 18 degrees.
        /// </summary>
        [Space][Header("Patroling")][SerializeField][Tooltip("The AI sight starts to goes up over a slope when the character reaches this distance.")]
        float _distanceSlopeSight = 10;
        /// <summary>
        /// Example with this at 45 and the alpha at 30: level flight (0 degrees) looks at -30,
        /// while a 60 degree climb keeps looking at 60.
        /// </summary>
        [SerializeField][Min(0)][Tooltip("FlyerAlphaDownSight is substracted form the flyer direction if the direction is less than this value.")]
        float _flyerAngleThresholdDownSight = 45;
        [SerializeField][Min(0)][Tooltip("This angle is substracted from the flyer direction if the direction is less than FlyerAngleThrresholdDownSight.")]
        float _flyerAlphaDownSight = 30;

        /// <summary>
        /// A sighting with both characters off camera is acted on only once the counter has already
        /// reached this value on earlier such frames.
        /// </summary>
        private const int _NUMBER_FRAMES_NOT_BOTH_ON_CAMERA = 3;
        /// <summary>
        /// Pulls another character's viewport x toward the centre by this much, so x = 1.03 becomes
        /// 0.98 and still counts as on screen.
        /// </summary>
        private const float _SCREEN_BOUNDS_FOR_ENEMY = .05f; // From 0 (exact 0.5) to 0.1 (enter on the camera bounds on screen)
        /// <summary>
        /// Incremented only on frames that see a character with both off camera; reset on camera
        /// sightings, on acting, and while an enemy is held.
        /// </summary>
        private int _frameNotPlayerAndAIOnCamera;

        /// <summary>
        /// Only gates the red rays of the top scan; the white and yellow sight rays are drawn
        /// regardless.
        /// </summary>
        [Space][Tooltip("Active or not the debug message.")]
        public bool Debugging;


        
        /// <summary>
        /// Resets the sensor so the hunting info, scan state and counters start cleared.
        /// </summary>
        protected override void LateInitialization()
        {
            base.LateInitialization();

            ResetSensor();
        }

        /// <summary>
        /// Each call first tries the one-time calibration, then runs the sight logic, which does
        /// nothing until calibration has succeeded.
        /// </summary>
        public override void ProcessSensor()
        {
            base.ProcessSensor();

            // Calibrate the sensor once time
            if (!_calibrated && (_aiBrain.CanFly ||
                (_aiBrain.AIPerceivedWorld.CollisionInfo.Below && !_aiBrain.AIPerceivedWorld.CollisionInfo.AscendingSlope && !_aiBrain.AIPerceivedWorld.CollisionInfo.DescendingSlope)))
            {
                // Calibration waits until the character flies or stands on flat ground, so the
                // downward ray measures the plain eye height rather than a distance skewed by a
                // slope.
                CalibrateSensor();
            }

            // Process the sensor ray
            SearchEnemy();
        }

        // Calibration of the height of the character
        private void CalibrateSensor()
        {
            try
            {
                // Flyers have no ground to measure; the height is the offset's y alone.
                if (_aiBrain.CanFly)
                {
                    _characterHeight = _offsetLocalPosition.y; // Local system of reference (CollisionInfo.TransformCollider)
                }
                else
                {
                    // Casts straight down for up to 300 units against obstacles; a miss returns an
                    // empty hit whose distance is 0, leaving only the offset's y.
                    _characterHeight = Physics2D.Raycast(transform.position, Vector2.down, 300, _obstacleCollisionMask).distance + _offsetLocalPosition.y; // Local system of reference (CollisionInfo.TransformCollider)
                }
            }
            catch
            {
                // Any failure is rethrown with the character ID, and _calibrated stays false
                // because the flag below is never reached.
                throw new UnityException("Error during the calibration of the gap ray sensor. Character ID: " + _aiBrain.AICharacter.CharacterID);
            }

            // ProcessSensor checks this flag, so calibration runs only once per sensor.
            _calibrated = true;
        }

        // Process the searching of the enemy
        private void SearchEnemy()
        {
            /* Player character and dead character are already detected */
            if (!_calibrated || gameObject.tag.Equals(GameLayersAndTags.T_PLAYER) || gameObject.tag.Equals(GameLayersAndTags.T_AI_TO_DEATH) || gameObject.layer.Equals(GameLayersAndTags.L_CONTROLLED_CHARACTER) ||
                _aiBrain.AICharacter.CharacterMode.CurrentState.Equals(CharacterStatus.CharacterModes.Script) || _aiBrain.AICharacter.CharacterMode.CurrentState.Equals(CharacterStatus.CharacterModes.Dead) ||
                _aiBrain.AICharacter.CharacterMode.CurrentState.Equals(CharacterStatus.CharacterModes.Paused))
            {
                // Players, characters tagged for death, controlled characters and characters in
                // script, dead or paused mode skip all sensing, so nothing, gun aim included, is
                // updated.
                return;
            }

            // Example: an offset of (0.5, 1) with the character facing left (IsFlip -1) puts the
            // origin at the head plus (-0.5, 1).
            _startPositionRay = (Vector2) _headTransform.position + FlipVector(_offsetLocalPosition);
            // Cleared every frame; CheckEnemyHit sets it again only from this frame's rays.
            _canSeeEnemy = false;

            // Modes are tried in priority order: a held current enemy, then a pending alarm
            // tracker, then an active scan, and patrol sight otherwise.
            if (_aiBrain.AIPerceivedWorld.HuntingInfo.GetCurrentEnemy() != null && !_aiBrain.AIPerceivedWorld.HuntingInfo.GetCurrentEnemy().Equals(null))
            {
                MoveSightToEnemy(_startPositionRay, _enemyCollisionMask);
            }
            else if (_alarmSignalTracker != null && !_alarmSignalTracker.Equals(null))
            {
                MoveSightForAlarmSignal(_startPositionRay, _enemyCollisionMask);
            }
            else if (IsScanning)
            {
                MoveSightOnSearching(_startPositionRay, _obstacleCollisionMask);
            }
            else
            {
                MoveSightOnPatroling(_startPositionRay, _obstacleCollisionMask);
            }

            // The forward ray reaches 300 units; whatever it hits first on the mask decides what
            // is seen ahead.
            _rayToEnemy = Physics2D.Raycast(_startPositionRay, _directionEnemyRay, 300, _enemyCollisionMask);
            // The backward ray runs opposite to the sight for the short rayback length.
            _rayToBack = Physics2D.Raycast(_startPositionRay, _directionEnemyRay * -1, _lenghtRayback, _enemyCollisionMask);

            // Must run after both rays are cast, since it classifies this frame's hits and updates
            // the hunting info from them.
            CheckEnemyHit(_rayToEnemy, _rayToBack);

            // Runs last so the gun aims through this frame's forward hit.
            MoveDriveGunSight();
        }

        public override void ResetSensor()
        {
            // Drops any held enemy before the scan state is cleared.
            _aiBrain.AIPerceivedWorld.HuntingInfo.Reset();

            if (_scanCoroutine != null)
            {
                // A running sweep would otherwise keep rewriting the sight direction.
                StopCoroutine(_scanCoroutine);
            }
            // Empty lists make the next scan frame rebuild the angles from fresh raycasts.
            _topScanAngles = new List<float>();
            _bottomScanAngles = new List<float>();
            _scanCoroutine = null;
            IsScanning = false;
            _moveDriveGunSight = false;

            // Both timers restart from zero so an old sighting count or vision countdown does not
            // carry over.
            _frameNotPlayerAndAIOnCamera = 0;
            _magicVisionTimer = 0;
        }

        // Start a new scan, jump the old scan system
        public void StartScan()
        {
            // Switches SearchEnemy to scan mode from the next frame on, provided no enemy or alarm
            // takes priority.
            IsScanning = true;
            if (_scanCoroutine != null)
            {
                // The stopped coroutine's handle stays in the field until the rebuild frame sets
                // it to null.
                StopCoroutine(_scanCoroutine);
            }
            // Emptied lists make MoveSightOnSearching rebuild the angles before the new sweep
            // begins.
            _topScanAngles.Clear(); _bottomScanAngles.Clear();
        }
        /// <summary>
        /// Clears only the flag; the sweep coroutine and the angle lists are left as they are.
        /// </summary>
        public void ForceStopScan()
        {
            IsScanning = false;
        }

        /// <summary>
        /// Decides whether the gun follows the sight this frame, and calls Aim accordingly.
        /// </summary>
        private void MoveDriveGunSight()
        {
            bool enableMoveDriveGunSight = false;
            // Without equipment Aim is not called at all.
            if (!_aiBrain.AICharacter.HasEquipment())
            {
                return;
            }
            // While hunting or attacking the gun follows the sight, unless a melee attack is in
            // progress.
            if (_aiBrain.AIActionState.CurrentState.Equals(AIStatus.AIActionStates.Hunting) || 
                _aiBrain.AIActionState.CurrentState.Equals(AIStatus.AIActionStates.Attacking))
            {
                if (!_aiBrain.AIPerceivedWorld.HuntingInfo.PerformingMelee)
                {
                    enableMoveDriveGunSight = true;
                }
            }
            else if (_aiBrain.AIActionState.CurrentState.Equals(AIStatus.AIActionStates.Searching) && (_aiBrain.AIPerceivedWorld.SearchingInfo.FromHunting || _moveDriveGunSight))
            {
                // While searching, the gun follows only when the search came from hunting or the
                // sweep looks up or down.
                enableMoveDriveGunSight = true;
            }

            if (enableMoveDriveGunSight)
            {
                if (_rayToEnemy)
                {
                    // Extends the gun-to-hit vector 300 times: a gun at (0, 0) and a hit at (2, 1)
                    // aim at (600, 300), the same direction far away.
                    _aiBrain.AIOutputController.Aim((Vector2) _drivegunAim.position + (_rayToEnemy.point - (Vector2) _drivegunAim.position) * 300);
                }
                else
                {
                    // With no forward hit, the aim point lies 300 units along the sight direction
                    // from the eye.
                    _aiBrain.AIOutputController.Aim(new Vector2(_startPositionRay.x + _directionEnemyRay.x * 300, _startPositionRay.y + _directionEnemyRay.y * 300));
                }
            }
            else
            {
                // Aiming at the gun's own position is what the code passes when the gun should not
                // follow the sight.
                _aiBrain.AIOutputController.Aim((Vector2) _drivegunAim.position);
            }
        }

        /// <summary>
        /// Tries three points on the near edge of the enemy's collider (middle, top, bottom); the
        /// first two are kept only if a ray reaches the enemy first, and the bottom is used
        /// regardless.
        /// </summary>
        private void MoveSightToEnemy(Vector2 startPositionRay, LayerMask mask)
        {
            /* Interrupt searching */
            if (_scanCoroutine != null)
            {
                // A held enemy overrides scanning, so the sweep is stopped and its flag cleared.
                StopCoroutine(_scanCoroutine);
                _scanCoroutine = null;
                IsScanning = false;
            }
            /* Interrupt alarm signals */
            if (_alarmSignalTracker != null)
            {
                // A held enemy also overrides any pending alarm.
                _alarmSignalTracker = null;
            }

            Vector2 target;
            // The enemy's edge facing the AI is picked: an enemy to the left shows its right side
            // (max x), one to the right its left side (min x).
            if (_aiBrain.AIPerceivedWorld.HuntingInfo.GetCurrentEnemy().transform.position.x < transform.position.x)
            {
                target = new Vector2(_aiBrain.AIPerceivedWorld.HuntingInfo.GetCurrentEnemy().GetCharacterCollider().bounds.max.x, _aiBrain.AIPerceivedWorld.HuntingInfo.GetCurrentEnemy().GetCharacterCollider().bounds.center.y);
            }
            else
            {
                target = new Vector2(_aiBrain.AIPerceivedWorld.HuntingInfo.GetCurrentEnemy().GetCharacterCollider().bounds.min.x, _aiBrain.AIPerceivedWorld.HuntingInfo.GetCurrentEnemy().GetCharacterCollider().bounds.center.y);
            }
            
            // Casts toward the middle of that edge against the enemy mask, so an obstacle in front
            // is the first hit.
            _rayTemp = Physics2D.Raycast(_startPositionRay, target - _startPositionRay, 300, mask);

            // Accepted only if the first thing hit is the enemy's own object.
            if (_rayTemp && _rayTemp.transform.gameObject.Equals(_aiBrain.AIPerceivedWorld.HuntingInfo.GetCurrentEnemy().gameObject))
            {
                _directionEnemyRay = (target - _startPositionRay).normalized;
                return;
            }

            // If the middle was blocked, the top corner of the same edge is tried.
            if (_aiBrain.AIPerceivedWorld.HuntingInfo.GetCurrentEnemy().transform.position.x < transform.position.x)
            {
                target = new Vector2(_aiBrain.AIPerceivedWorld.HuntingInfo.GetCurrentEnemy().GetCharacterCollider().bounds.max.x, _aiBrain.AIPerceivedWorld.HuntingInfo.GetCurrentEnemy().GetCharacterCollider().bounds.max.y);
            }
            else
            {
                target = new Vector2(_aiBrain.AIPerceivedWorld.HuntingInfo.GetCurrentEnemy().GetCharacterCollider().bounds.min.x, _aiBrain.AIPerceivedWorld.HuntingInfo.GetCurrentEnemy().GetCharacterCollider().bounds.max.y);
            } 
            
            _rayTemp = Physics2D.Raycast(_startPositionRay, target - _startPositionRay, 300, mask);

            if (_rayTemp && _rayTemp.transform.gameObject.Equals(_aiBrain.AIPerceivedWorld.HuntingInfo.GetCurrentEnemy().gameObject))
            {
                _directionEnemyRay = (target - _startPositionRay).normalized;
                return;
            }

            // If both were blocked, the bottom corner is taken without a check.
            if (_aiBrain.AIPerceivedWorld.HuntingInfo.GetCurrentEnemy().transform.position.x < transform.position.x)
            {
                target = new Vector2(_aiBrain.AIPerceivedWorld.HuntingInfo.GetCurrentEnemy().GetCharacterCollider().bounds.max.x, _aiBrain.AIPerceivedWorld.HuntingInfo.GetCurrentEnemy().GetCharacterCollider().bounds.min.y);
            }
            else
            {
                target = new Vector2(_aiBrain.AIPerceivedWorld.HuntingInfo.GetCurrentEnemy().GetCharacterCollider().bounds.min.x, _aiBrain.AIPerceivedWorld.HuntingInfo.GetCurrentEnemy().GetCharacterCollider().bounds.min.y);
            }
            
            // The sight points at the enemy even when blocked; CheckEnemyHit then decides from the
            // real ray whether the enemy counts as seen.
            _directionEnemyRay = (target - _startPositionRay).normalized;
        }

        private void MoveSightOnPatroling(Vector2 startPositionRay, LayerMask mask)
        {
            // Patrol sight never moves the gun while searching.
            _moveDriveGunSight = false;
            // The horizontal default stays for any case below that sets nothing, such as obstacle
            // states other than None and Slope.
            _tempAngle = 0;
            // Angle of the velocity from the x axis, 0 to 180 degrees, mirrored for leftward
            // motion and negated for downward: v = (-3, -3) gives acos(-0.707) = 135, then 45,
            // then -45.
            var velocityDirection = Mathf.Acos(_aiBrain.AIPhysicsController.Velocity.x / _aiBrain.AIPhysicsController.Velocity.magnitude)  * Mathf.Rad2Deg;
            if (_aiBrain.AIPhysicsController.Velocity.x < 0)
            {
                velocityDirection = 180 - velocityDirection;
            }
            if (_aiBrain.AIPhysicsController.Velocity.y < 0)
            {
                velocityDirection *= -1;
            }

            if (_aiBrain.CanFly)
            {
                // Fast flyers look along their motion; slow or hovering flyers look down by the
                // fixed alpha.
                if (_aiBrain.AIPhysicsController.Velocity.magnitude > 1)
                {
                    // To have a smooth initial descend velocity.y is reched
                    if (velocityDirection < _flyerAngleThresholdDownSight && velocityDirection > -_flyerAngleThresholdDownSight)
                    {
                        // Near-level flight dips the sight: 10 degrees with a 30 alpha gives -20.
                        _tempAngle = velocityDirection - _flyerAlphaDownSight;
                    }
                    else
                    {
                        _tempAngle = velocityDirection;
                    }
                }
                else
                {
                    // With speed at or below 1 the flyer looks down by the alpha, -30 degrees by
                    // default.
                    _tempAngle = -_flyerAlphaDownSight;
                }
            }
            else if (!_aiBrain.AIPerceivedWorld.CollisionInfo.Below && _aiBrain.AIPhysicsController.Velocity.y < 0)
            {
                // A walker falling through the air looks straight ahead.
                _tempAngle = 0;
            }
            else if (!_aiBrain.AIPerceivedWorld.CollisionInfo.AscendingSlope && !_aiBrain.AIPerceivedWorld.CollisionInfo.DescendingSlope)
            {
                // Ground sight
                if (_aiBrain.AIPerceivedWorld.ObstacleInfo.ActualState.Equals(AIStatus.SensorObstacle.None))
                {
                    // Flat ground with nothing ahead keeps the sight horizontal.
                    _tempAngle = 0;
                }
                // Slope sight
                else if (_aiBrain.AIPerceivedWorld.ObstacleInfo.ActualState.Equals(AIStatus.SensorObstacle.Slope))
                {
                    if (_aiBrain.AIPerceivedWorld.ObstacleInfo.Distance > _distanceSlopeSight)
                    {
                        // A slope farther away than the threshold does not lift the sight yet.
                        _tempAngle = 0;
                    }
                    else
                    {
                        // The sight rises linearly as the slope nears, reaching the full slope
                        // angle at distance 0.
                        _tempAngle = _aiBrain.AIPerceivedWorld.ObstacleInfo.SlopeAngle / _distanceSlopeSight * (_distanceSlopeSight - _aiBrain.AIPerceivedWorld.ObstacleInfo.Distance);
                    }
                }
            }
            // Slope sight
            else if (_aiBrain.AIPerceivedWorld.CollisionInfo.AscendingSlope)
            {
                // While climbing, the sight looks up by the slope angle that the obstacle info
                // reports.
                _tempAngle = _aiBrain.AIPerceivedWorld.ObstacleInfo.SlopeAngle;
            }
            else if (_aiBrain.AIPerceivedWorld.CollisionInfo.DescendingSlope)
            {
                // While descending, casts down along the slope in the facing direction to see how
                // far the ground continues.
                _rayTemp = Physics2D.Raycast(startPositionRay, new Vector2(Mathf.Cos(-_aiBrain.AIPerceivedWorld.CollisionInfo.SlopeAngle * Mathf.Deg2Rad) * _aiBrain.AIPerceivedWorld.CollisionInfo.IsFlip, Mathf.Sin(-_aiBrain.AIPerceivedWorld.CollisionInfo.SlopeAngle * Mathf.Deg2Rad)), 300, mask);
                if (_rayTemp && _rayTemp.distance < _distanceSlopeSight)
                {
                    // Ground closer than the threshold flattens the sight: slope 20, threshold 10,
                    // hit at 5 gives -(20 / 10) * 5 = -10 degrees.
                    _tempAngle = -(_aiBrain.AIPerceivedWorld.CollisionInfo.SlopeAngle / _distanceSlopeSight) * _rayTemp.distance;
                }
                else
                {
                    // Farther ground or no hit looks down the full slope angle.
                    _tempAngle = -_aiBrain.AIPerceivedWorld.CollisionInfo.SlopeAngle;
                }
            }
            
            // Turns the angle into a direction, with x mirrored by the facing sign.
            _directionEnemyRay = new Vector2(Mathf.Cos(_tempAngle * Mathf.Deg2Rad) * _aiBrain.AIPerceivedWorld.CollisionInfo.IsFlip, Mathf.Sin(_tempAngle * Mathf.Deg2Rad));
        }

        private void MoveSightOnSearching(Vector2 startPositionRay, LayerMask mask)
        {
            // A forced direction replaces only x; y keeps the previous frame's value.
            if (_aiBrain.AIPerceivedWorld.SearchingInfo.ForceRayDirection != 0)
            {
                _directionEnemyRay.x = _aiBrain.AIPerceivedWorld.SearchingInfo.ForceRayDirection;
            }
            else if (Mathf.Sign(_directionEnemyRay.x) != Mathf.Sign(_aiBrain.AIPerceivedWorld.CollisionInfo.IsFlip))
            {
                // Otherwise x is mirrored to match the facing; Mathf.Sign treats 0 as positive.
                _directionEnemyRay.x *= -1;
            }

            /* if there aren't scan angles, calculate it */
            if (_topScanAngles.Count == 0 && _bottomScanAngles.Count == 0)
            {
                // Look only at direction (not on slope, up or down), 1 angle 
                if (_aiBrain.AIPerceivedWorld.SearchingInfo.SearchingInstruction.Equals(AIPerceivedWorld.SearchingInstruction.ForwardFlip) ||
                    _aiBrain.AIPerceivedWorld.SearchingInfo.SearchingInstruction.Equals(AIPerceivedWorld.SearchingInstruction.LookLeft) ||
                    _aiBrain.AIPerceivedWorld.SearchingInfo.SearchingInstruction.Equals(AIPerceivedWorld.SearchingInstruction.LookRight))
                {
                    // Instructions that only look sideways get a single horizontal angle in each
                    // list, so the sweep just holds the horizontal view.
                    _topScanAngles.Add(0);
                    _bottomScanAngles.Add(0);
                }
                // Perceive the ground and slope
                else
                {
                    // Other instructions build the lists from raycasts in the current facing
                    // direction.
                    PerceiveEnvironment(startPositionRay, Mathf.Sign(_directionEnemyRay.x), mask);
                }
                
                // Building takes a whole frame; clearing the handle makes the next frame start a
                // new sweep even if StartScan left an old handle here.
                _scanCoroutine = null;
                return;
            }

            if (_scanCoroutine == null)
            {
                // The facing sign is fixed for the whole sweep; once the sweep ends the handle
                // stays set and IsScanning is false, so scan mode is not chosen again until
                // StartScan.
                _scanCoroutine = StartCoroutine(ScanAngles(_aiBrain.TopDownScannerTime, Mathf.Sign(_directionEnemyRay.x)));
            }
        }

        // Look for important angles where the game is in the direction the character is looking
        private void PerceiveEnvironment(Vector2 startPositionRay, float direction, LayerMask mask)
        {
            // Example: accuracy 0.99 gives 100 rays; with a top limit of 90 degrees they are 0.9
            // degrees apart.
            _maxLoopScan = Mathf.RoundToInt(1 / (1 - _accuracy));
            // Local copy of the edge threshold, so the bottom scan can raise it without changing
            // the field.
            float tResolution = _sensibilityOnScan;

            #region TOP
            // Sweeps from the steepest upward angle down toward horizontal; i = 0, the horizontal
            // ray itself, is not cast.
            for (int i = _maxLoopScan; i > 0; i--)
            {
                _tempAngle = _aiBrain.MaxAlphaTopScanner / _maxLoopScan * i;
                _rayTemp = Physics2D.Raycast(_startPositionRay, new Vector2(Mathf.Cos(_tempAngle * Mathf.Deg2Rad)*direction, Mathf.Sin(_tempAngle * Mathf.Deg2Rad)), 300, mask);

                // The first ray only seeds the reference distance, 300 if it hits nothing.
                if (i == _maxLoopScan)
                {
                    if (_rayTemp)
                    {
                        _lastDistance = _rayTemp.distance;
                    }
                    else
                    {
                        _lastDistance = 300;
                    }
                }
                else if (!_rayTemp)
                {
                    // A miss resets the reference to 300, so the next hit nearer than 300 minus
                    // the threshold is treated as an edge.
                    _lastDistance = 300;
                    if (Debugging)
                    { Debug.DrawRay(startPositionRay, new Vector2(Mathf.Cos(_tempAngle * Mathf.Deg2Rad) * direction, Mathf.Sin(_tempAngle * Mathf.Deg2Rad)) * 300, Color.red); }
                }
                else if (_lastDistance - _rayTemp.distance < tResolution)
                {
                    // The ray grew longer or shrank by less than the threshold, so the same
                    // surface continues.
                    _lastDistance = _rayTemp.distance;
                    if (Debugging)
                    { Debug.DrawRay(startPositionRay, new Vector2(Mathf.Cos(_tempAngle * Mathf.Deg2Rad) * direction, Mathf.Sin(_tempAngle * Mathf.Deg2Rad)) * _rayTemp.distance, Color.red); }
                }
                else
                {
                    // The distance dropped sharply from the ray just above: previous 40, now 30,
                    // threshold 5; the angles of the two rays above this one are recorded.
                    _topScanAngles.Add(_aiBrain.MaxAlphaTopScanner / _maxLoopScan * (i + 1));
                    _topScanAngles.Add(_aiBrain.MaxAlphaTopScanner / _maxLoopScan * (i + 2));
                    _lastDistance = _rayTemp.distance;
                }
            }
            // Added last so it is read first, starting the sweep horizontally.
            _topScanAngles.Add(0);
            #endregion

            #region BOTTOM
            // Sweeps from the steepest downward angle toward horizontal.
            for (int i = _maxLoopScan; i > 0; i--)
            {
                _tempAngle = -_aiBrain.MaxAlphaBottomScanner / _maxLoopScan * i;
                // Until the first bottom angle is kept, the threshold tracks the slant distance to
                // flat ground at eye height: height 2 at -30 degrees gives 2 / 0.5 = 4.
                if (_bottomScanAngles.Count == 0 && (-_characterHeight / Mathf.Sin(_tempAngle * Mathf.Deg2Rad) > tResolution))
                {
                    tResolution = -_characterHeight / Mathf.Sin(_tempAngle * Mathf.Deg2Rad);
                }
                _rayTemp = Physics2D.Raycast(_startPositionRay, new Vector2(Mathf.Cos(_tempAngle * Mathf.Deg2Rad) * direction, Mathf.Sin(_tempAngle * Mathf.Deg2Rad)), 300, mask);
                if (_bottomScanAngles.Count == 0)
                {
                    // Keeps the first angle whose ray drops more than 1.1 times the eye height,
                    // meaning it reaches below the floor level: height 2, -30 degrees, hit at 5
                    // gives 2.5 > 2.2.
                    if (Mathf.Abs(Mathf.Sin(_tempAngle * Mathf.Deg2Rad)) * (_rayTemp ? _rayTemp.distance : 300) > _characterHeight * 1.1f)
                    {
                        _bottomScanAngles.Add(_tempAngle);
                    }
                }
                else
                {
                    // Once one angle is kept, every shallower angle up to horizontal is kept as
                    // well.
                    _bottomScanAngles.Add(_tempAngle);
                }
            }
            // Read first, so the downward sweep also starts horizontally; without any deep ray
            // this is the list's only entry.
            _bottomScanAngles.Add(0);
            #endregion
        }

        /// <summary>
        /// Coroutine that points the sight at each stored angle in turn for a timed hold, choosing
        /// top and bottom, top only, or bottom only from the search instruction.
        /// </summary>
        IEnumerator ScanAngles(float scanTime, float direction)
        {
            int i = 0;
            if (_aiBrain.AIPerceivedWorld.SearchingInfo.SearchingInstruction.Equals(AIPerceivedWorld.SearchingInstruction.AllDirections) ||
                _aiBrain.AIPerceivedWorld.SearchingInfo.SearchingInstruction.Equals(AIPerceivedWorld.SearchingInstruction.LookLeftTopDown) ||
                _aiBrain.AIPerceivedWorld.SearchingInfo.SearchingInstruction.Equals(AIPerceivedWorld.SearchingInstruction.LookRightTopDown) ||
                _aiBrain.AIPerceivedWorld.SearchingInfo.SearchingInstruction.Equals(AIPerceivedWorld.SearchingInstruction.TopDownNotFlip) ||
                _aiBrain.AIPerceivedWorld.SearchingInfo.SearchingInstruction.Equals(AIPerceivedWorld.SearchingInstruction.LookRightTop) ||
                _aiBrain.AIPerceivedWorld.SearchingInfo.SearchingInstruction.Equals(AIPerceivedWorld.SearchingInstruction.TopFlip) ||
                _aiBrain.AIPerceivedWorld.SearchingInfo.SearchingInstruction.Equals(AIPerceivedWorld.SearchingInstruction.LookLeftTop) ||
                _aiBrain.AIPerceivedWorld.SearchingInfo.SearchingInstruction.Equals(AIPerceivedWorld.SearchingInstruction.LookLeftDown) ||
                _aiBrain.AIPerceivedWorld.SearchingInfo.SearchingInstruction.Equals(AIPerceivedWorld.SearchingInstruction.LookRightDown) ||
                _aiBrain.AIPerceivedWorld.SearchingInfo.SearchingInstruction.Equals(AIPerceivedWorld.SearchingInstruction.DownFlip))
            {
                // Instructions with an upward or downward part let the gun follow the sight during
                // the sweep.
                _moveDriveGunSight = true;
            }
            else
            {
                _moveDriveGunSight = false;
            }

            // These instructions sweep both halves, giving each half half of the scanner time.
            if (_aiBrain.AIPerceivedWorld.SearchingInfo.SearchingInstruction.Equals(AIPerceivedWorld.SearchingInstruction.AllDirections) ||
            _aiBrain.AIPerceivedWorld.SearchingInfo.SearchingInstruction.Equals(AIPerceivedWorld.SearchingInstruction.LookLeftTopDown) ||
            _aiBrain.AIPerceivedWorld.SearchingInfo.SearchingInstruction.Equals(AIPerceivedWorld.SearchingInstruction.LookRightTopDown) ||
            _aiBrain.AIPerceivedWorld.SearchingInfo.SearchingInstruction.Equals(AIPerceivedWorld.SearchingInstruction.TopDownNotFlip) ||
            _aiBrain.AIPerceivedWorld.SearchingInfo.SearchingInstruction.Equals(AIPerceivedWorld.SearchingInstruction.ForwardFlip) ||
            _aiBrain.AIPerceivedWorld.SearchingInfo.SearchingInstruction.Equals(AIPerceivedWorld.SearchingInstruction.LookLeft) ||
            _aiBrain.AIPerceivedWorld.SearchingInfo.SearchingInstruction.Equals(AIPerceivedWorld.SearchingInstruction.LookRight))
            {
                // Example: scanner time 4 and 5 top angles hold each for 4 / 2 / 5 = 0.4 seconds,
                // unless _timeTopAngles overrides it.
                float timeForAngle = scanTime / 2 / _topScanAngles.Count;
                for (i = _topScanAngles.Count - 1; i >= 0; i--)
                {
                    _directionEnemyRay = new Vector2
                    (
                        Mathf.Cos(_topScanAngles[i] * Mathf.Deg2Rad) * direction,
                        Mathf.Sin(_topScanAngles[i] * Mathf.Deg2Rad)
                    );
                    if (_timeTopAngles > 0)
                    { yield return new WaitForSeconds(_timeTopAngles); }
                    else
                    { yield return new WaitForSeconds(timeForAngle); }
                }
                _directionEnemyRay = new Vector2(direction, 0);
                timeForAngle = scanTime / 2 / _bottomScanAngles.Count;
                // Bottom angles always use their share of the time; _timeTopAngles does not apply
                // to them.
                for (i = _bottomScanAngles.Count - 1; i >= 0; i--)
                {
                    _directionEnemyRay = new Vector2
                    (
                        Mathf.Cos(_bottomScanAngles[i] * Mathf.Deg2Rad) * direction,
                        Mathf.Sin(_bottomScanAngles[i] * Mathf.Deg2Rad)
                    );
                    yield return new WaitForSeconds(timeForAngle);
                }
                // Ends facing horizontally in the sweep's direction.
                _directionEnemyRay = new Vector2(direction, 0);
            }
            else if (_aiBrain.AIPerceivedWorld.SearchingInfo.SearchingInstruction.Equals(AIPerceivedWorld.SearchingInstruction.LookLeftTop) ||
                _aiBrain.AIPerceivedWorld.SearchingInfo.SearchingInstruction.Equals(AIPerceivedWorld.SearchingInstruction.LookRightTop) ||
                _aiBrain.AIPerceivedWorld.SearchingInfo.SearchingInstruction.Equals(AIPerceivedWorld.SearchingInstruction.TopFlip))
            {
                // Top-only instructions spend the whole scanner time on the top angles.
                float time = scanTime / _topScanAngles.Count;
                for (i = _topScanAngles.Count - 1; i >= 0; i--)
                {
                    _directionEnemyRay = new Vector2
                    (
                        Mathf.Cos(_topScanAngles[i] * Mathf.Deg2Rad) * direction,
                        Mathf.Sin(_topScanAngles[i] * Mathf.Deg2Rad)
                    );
                    if (_timeTopAngles > 0)
                    { yield return new WaitForSeconds(_timeTopAngles); }
                    else
                    { yield return new WaitForSeconds(time); }
                }
                _directionEnemyRay = new Vector2(direction, 0);
            }
            else if (_aiBrain.AIPerceivedWorld.SearchingInfo.SearchingInstruction.Equals(AIPerceivedWorld.SearchingInstruction.LookLeftDown) ||
                _aiBrain.AIPerceivedWorld.SearchingInfo.SearchingInstruction.Equals(AIPerceivedWorld.SearchingInstruction.LookRightDown) ||
                _aiBrain.AIPerceivedWorld.SearchingInfo.SearchingInstruction.Equals(AIPerceivedWorld.SearchingInstruction.DownFlip))
            {
                // Bottom-only instructions spend the whole scanner time on the bottom angles.
                float time = scanTime / _bottomScanAngles.Count;
                for (i = _bottomScanAngles.Count - 1; i >= 0; i--)
                {
                    _directionEnemyRay = new Vector2
                    (
                        Mathf.Cos(_bottomScanAngles[i] * Mathf.Deg2Rad) * direction,
                        Mathf.Sin(_bottomScanAngles[i] * Mathf.Deg2Rad)
                    );
                    yield return new WaitForSeconds(time);
                }
                _directionEnemyRay = new Vector2(direction, 0);
            }

            // Also reached at once for instructions that match no branch, so such a scan ends
            // within the StartCoroutine call.
            IsScanning = false;
        }

        /// <summary>
        /// OnEnable, we start listening to EnemyAlarmSignal events
        /// </summary>
        private void OnEnable()
        {
            this.MMEventStartListening<GameEvents.EnemyAlarmSignal>();
            
        }

        /// <summary>
        /// OnDisable, we stop listening to EnemyAlarmSignal events
        /// </summary>
        private void OnDisable()
        {
            this.MMEventStopListening<GameEvents.EnemyAlarmSignal>();
        }

        /// <summary>
        /// Accepts an alarm only while this AI is on camera, when the tracker is another character,
        /// and when no current trigger ignores alarms; each accepted alarm restarts the timer.
        /// </summary>
        public void OnMMEvent(GameEvents.EnemyAlarmSignal eventType)
        {
            bool ifIgnoreAlarm = false;
            // A single trigger with IgnoreAlarmSignal set is enough to ignore the alarm.
            foreach (AIBorderTrigger t in _aiBrain.AIPerceivedWorld.CurrentTriggers)
            {
                ifIgnoreAlarm = ifIgnoreAlarm || t.borderInfo.IgnoreAlarmSignal;
            }
            if (IsOnCamera() && !eventType.Tracker.Equals(_aiBrain.AICharacter) && !ifIgnoreAlarm)
            {
                _alarmSignalTracker = eventType.Tracker;
                _alarmSignalTimer = 0;
            }
        }

        /// <summary>
        /// Character that raised the alarm; while set and no enemy is held, SearchEnemy uses the
        /// alarm mode.
        /// </summary>
        private Character _alarmSignalTracker;
        /// <summary>
        /// Seconds spent turned toward the alarm; the mode gives up at 3.
        /// </summary>
        private float _alarmSignalTimer = 0;

        // Change the direction of the ray to look to the player
        private void MoveSightForAlarmSignal(Vector2 startPositionRay, LayerMask mask)
        {
            /* Interrupt searching */
            if (_scanCoroutine != null)
            {
                // An alarm interrupts scanning the same way a held enemy does.
                StopCoroutine(_scanCoroutine);
                _scanCoroutine = null;
                IsScanning = false;
            }

            // First looks straight ahead along the ground's signed slope for a player-side
            // character.
            _rayTemp = Physics2D.Raycast(_startPositionRay, new Vector2(Mathf.Cos(Mathf.Deg2Rad * _aiBrain.AIPerceivedWorld.CollisionInfo.SlopeSignedAngle) * _aiBrain.AIPerceivedWorld.CollisionInfo.IsFlip, Mathf.Sin(Mathf.Deg2Rad * _aiBrain.AIPerceivedWorld.CollisionInfo.SlopeSignedAngle)), 300, mask);
            if (_rayTemp)
            {
                if (_rayTemp.collider.gameObject.layer.Equals(GameLayersAndTags.L_PLAYABLE_CHARACTER) || 
                    (_rayTemp.collider.gameObject.layer.Equals(GameLayersAndTags.L_CONTROLLED_CHARACTER) && _rayTemp.collider.gameObject.tag.Equals(GameLayersAndTags.T_AI_PLAYER_FACTION)))
                {
                    // If one is the first hit, the sight stays on it and the alarm timer does not
                    // advance.
                    _directionEnemyRay = new Vector2(Mathf.Cos(Mathf.Deg2Rad * _aiBrain.AIPerceivedWorld.CollisionInfo.SlopeSignedAngle) * _aiBrain.AIPerceivedWorld.CollisionInfo.IsFlip, Mathf.Sin(Mathf.Deg2Rad * _aiBrain.AIPerceivedWorld.CollisionInfo.SlopeSignedAngle));
                    return;
                }
            }
            // The timer advances only on frames without a player straight ahead.
            if (_alarmSignalTimer < 3)
            {
                _alarmSignalTimer += Time.deltaTime;
                // Turns toward the tracker only when it lies on the side the AI faces: tracker at
                // x 10, AI at x 0, facing +1.
                if (Mathf.Sign((_alarmSignalTracker.transform.position - transform.position).x) == _aiBrain.AIPerceivedWorld.CollisionInfo.IsFlip)
                {
                    // Aims one unit above the tracker's position.
                    _directionEnemyRay = ((Vector2)_alarmSignalTracker.transform.position + Vector2.up - startPositionRay).normalized;
                }
                else
                {
                    // A tracker behind the AI leaves the sight looking ahead along the slope.
                    _directionEnemyRay = new Vector2(Mathf.Cos(Mathf.Deg2Rad * _aiBrain.AIPerceivedWorld.CollisionInfo.SlopeSignedAngle) * _aiBrain.AIPerceivedWorld.CollisionInfo.IsFlip, Mathf.Sin(Mathf.Deg2Rad * _aiBrain.AIPerceivedWorld.CollisionInfo.SlopeSignedAngle));
                }
            }
            else
            {
                // After 3 seconds the tracker is dropped; this frame keeps last frame's direction,
                // and the next frame falls back to scan or patrol.
                _alarmSignalTracker = null;
            }
        }

        private void CheckEnemyHit(RaycastHit2D enemyRay, RaycastHit2D rayBack)
        {
            // The forward ray wins over the back ray, and only a player-tagged collider on the
            // playable layer or a faction-tagged one on the controlled layer counts; any other
            // first hit means nothing is seen.
            if (!enemyRay && !rayBack)
            {
                _canSeeEnemy = false;
                _enemySeen = null;
            }
            else if (enemyRay &&
                ((enemyRay.collider.gameObject.layer.Equals(GameLayersAndTags.L_PLAYABLE_CHARACTER) && enemyRay.collider.gameObject.tag.Equals(GameLayersAndTags.T_PLAYER)) ||
                (enemyRay.collider.gameObject.layer.Equals(GameLayersAndTags.L_CONTROLLED_CHARACTER) && enemyRay.collider.tag.Equals(GameLayersAndTags.T_AI_PLAYER_FACTION))))
            {
                _canSeeEnemy = true;
                _enemySeen = enemyRay.collider.transform;
            }
            else if (rayBack &&
                ((rayBack.collider.gameObject.layer.Equals(GameLayersAndTags.L_PLAYABLE_CHARACTER) && rayBack.collider.gameObject.tag.Equals(GameLayersAndTags.T_PLAYER)) ||
                (rayBack.collider.gameObject.layer.Equals(GameLayersAndTags.L_CONTROLLED_CHARACTER) && rayBack.collider.tag.Equals(GameLayersAndTags.T_AI_PLAYER_FACTION))))
            {
                _canSeeEnemy = true;
                _enemySeen = rayBack.collider.transform;
            }
            else
            {
                _canSeeEnemy = false;
                _enemySeen = null;
            }

            if (enemyRay)
            {
                // The white forward ray is drawn to its hit, or 7 units when it hits nothing, and
                // the yellow back ray at its full length.
                Debug.DrawRay(_startPositionRay, _directionEnemyRay * enemyRay.distance, Color.white);
            }
            else
            {
                Debug.DrawRay(_startPositionRay, _directionEnemyRay * 7, Color.white);
            }
            Debug.DrawRay(_startPositionRay, _directionEnemyRay * -(_lenghtRayback), Color.yellow);

            // Without a held enemy, a sighting can acquire one; with one held, the branch below
            // maintains or drops it.
            if (_aiBrain.AIPerceivedWorld.HuntingInfo.GetCurrentEnemy() == null)
            {
                if (_canSeeEnemy)
                {
                    // When the AI itself is on camera, a living character is acquired at once and
                    // an observation event is raised.
                    if (IsOnCamera())
                    {
                        if (!_enemySeen.GetComponent<Character>().CharacterMode.CurrentState.Equals(CharacterStatus.CharacterModes.Dead))
                        {
                            _aiBrain.AIPerceivedWorld.HuntingInfo.SetCurrentEnemy(_enemySeen.GetComponent<Character>());
                            // -1 marks the vision countdown as idle while the enemy is in sight.
                            _magicVisionTimer = -1;

                            GameEvents.CharacterObservationEvent.Trigger(
                                GetComponent<UUID>().ID,
                                _enemySeen.GetComponent<UUID>().ID,
                                IsOnCamera(),
                                transform
                            );

                        }
                        else if (_aiBrain.AIPerceivedWorld.HuntingInfo.GetCurrentEnemy() != null || _aiBrain.AIPerceivedWorld.HuntingInfo.GetLastKnownEnemyPosition() != null)
                        {
                            // Seeing a dead character clears the hunting info when a last known
                            // position remains.
                            _aiBrain.AIPerceivedWorld.HuntingInfo.Reset();
                        }
                        if (_frameNotPlayerAndAIOnCamera != 0)
                        {
                            _frameNotPlayerAndAIOnCamera = 0;
                        }
                    }
                    else if (!IsOnCamera() && !IsOnCamera(_enemySeen))
                    {
                        // With both off camera, acting needs the counter to have already reached
                        // 3; with only the seen character on screen nothing happens.
                        if (_frameNotPlayerAndAIOnCamera >= _NUMBER_FRAMES_NOT_BOTH_ON_CAMERA)
                        {
                            if (!_enemySeen.GetComponent<Character>().CharacterMode.CurrentState.Equals(CharacterStatus.CharacterModes.Dead))
                            { 
                                _aiBrain.AIPerceivedWorld.HuntingInfo.SetCurrentEnemy(_enemySeen.GetComponent<Character>());
                                _magicVisionTimer = -1;

                                GameEvents.CharacterObservationEvent.Trigger(
                                    GetComponent<UUID>().ID,
                                    _enemySeen.GetComponent<UUID>().ID,
                                    IsOnCamera(),
                                    transform
                                );

                            }
                            else if (_aiBrain.AIPerceivedWorld.HuntingInfo.GetCurrentEnemy() != null || _aiBrain.AIPerceivedWorld.HuntingInfo.GetLastKnownEnemyPosition() != null)
                            {
                                _aiBrain.AIPerceivedWorld.HuntingInfo.Reset();
                            }
                            _frameNotPlayerAndAIOnCamera = 0;
                        }
                        else
                        {
                            // Counts this off-camera sighting toward the threshold.
                            _frameNotPlayerAndAIOnCamera++;
                        }
                    }
                }
            }
            else
            {
                if (_canSeeEnemy)
                {
                    // While the enemy stays in sight the countdown is kept idle, and an
                    // observation event is raised every frame.
                    if (_magicVisionTimer != -1)
                    {
                        _magicVisionTimer = -1;
                    }

                    GameEvents.CharacterObservationEvent.Trigger(
                        GetComponent<UUID>().ID,
                        _enemySeen.GetComponent<UUID>().ID,
                        IsOnCamera(),
                        transform
                    );

                }
                else if (!_aiBrain.AIPerceivedWorld.HuntingInfo.GetLastKnownEnemyPosition().HasValue && _magicVisionTimer < _aiBrain.MagicVisionTime)
                {
                    // With no last known position, the enemy is kept for MagicVisionTime seconds
                    // after sight is lost, counting up from 0.
                    if (_magicVisionTimer == -1)
                        _magicVisionTimer = 0;
                    _magicVisionTimer += Time.deltaTime;
                }
                else if (!_aiBrain.AIPerceivedWorld.HuntingInfo.GetLastKnownEnemyPosition().HasValue)
                {
                    // Once that time runs out the enemy is dropped; with a last known position the
                    // enemy is kept and neither branch runs.
                    _aiBrain.AIPerceivedWorld.HuntingInfo.SetCurrentEnemy(null);
                }

                if (_frameNotPlayerAndAIOnCamera != 0)
                {
                    _frameNotPlayerAndAIOnCamera = 0;
                }
            }
        }

        // Check if the AI or other characters are on the bound of the screen
        bool IsOnCamera(Transform character = null)
        {
            // Viewport coordinates run from 0 to 1 across the visible screen.
            Vector2 positionOnCamera;
            if (character == null)
            {
                // The AI's own position is tested without the margin.
                positionOnCamera = CameraManager.Instance.CameraMain.WorldToViewportPoint(transform.position);
            }     
            else
            {
                positionOnCamera = CameraManager.Instance.CameraMain.WorldToViewportPoint(character.position);
                // Moves x toward the centre by the margin: 1.03 becomes 0.98 and -0.04 becomes
                // 0.01, both inside.
                positionOnCamera.x = positionOnCamera.x > 0.5f ? positionOnCamera.x - _SCREEN_BOUNDS_FOR_ENEMY : positionOnCamera.x + _SCREEN_BOUNDS_FOR_ENEMY;
            }
            // Bounds are inclusive, so a point exactly on a screen edge counts as on camera.
            return positionOnCamera.x >= 0 && positionOnCamera.x <= 1 && positionOnCamera.y >= 0 && positionOnCamera.y <= 1;
        }

        /// <summary>
        /// Mirrors x by the facing sign so the offset follows the facing.
        /// </summary>
        private Vector2 FlipVector(Vector2 vector)
        {
            return new Vector2(vector.x * _aiBrain.AIPerceivedWorld.CollisionInfo.IsFlip, vector.y);
        }
    }
}
