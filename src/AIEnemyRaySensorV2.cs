/*
 * Gives an AI character line-of-sight perception of hostile characters and aims its gun at whoever
 * it currently hunts. Each ProcessSensor call runs RaycastTargetEnemies, which walks the tracked
 * characters and passes each through several checks: vertical-band timers (CheckFuzziness and
 * UpdateFuzzyTimer), a view-angle test (CheckRaycastable), and optional reaction delays after
 * turning or coming on screen (CheckArtificialDelay). It then casts rays from the head and accepts
 * the first hit that lands on a matching enemy. Confirmed sightings write the enemy into the
 * brain's hunting info and trigger observation events, and a magic vision timer keeps that enemy
 * for a while after sight is lost. Event handlers add newly controlled characters to the tracked
 * set and queue a one-shot ray toward an alarm position, while AI border triggers can override the
 * cone sizes until ResetSensor restores them.
 */
using System.Collections.Generic;
using MoreMountains.Tools;
using UnityEngine;

namespace SelveRa.EvbeLia
{
    /// <summary>
    /// The collider is fetched in Initialization and its bounds feed every on-screen test for this
    /// character, so the component must be present.
    /// </summary>
    [RequireComponent(typeof(Collider2D))]
    public class AIEnemyRaySensorV2 : AISensor, MMEventListener<GameEvents.RegisterControlledCharacter>, MMEventListener<GameEvents.EnemyAlarmSignal>
    {
        // 0.05f and 0f to do a perfect match for Vesper, you can change it if you want
        // (x: 0.05, y: 0) equals "5% of each limit for width, 0% of each height"
        // (x: 1, y: 1) equals "full width and full height"
        // (x: 0.25, y: 0.2) equals "25% of each width and 20% of each height"
        private const float _SCREEN_BOUNDS_FOR_ENEMY_X = 0.05f;
        private const float _SCREEN_BOUNDS_FOR_ENEMY_Y = 0.00f;

        // The maximum value for a raycast ray
        // Should be big enough to match or overreach camera's diagonal
        private const float _MAX_RAYCAST_DISTANCE = 300f;

        // Values for the artificial delay application
        private const float _ARTIFICIAL_DELAY_MIN_TIME = 0.05f;
        /// <summary>
        /// Reaction delays are capped by target distance in CheckCharacterDistance: a target
        /// between the min and mid distances caps the pending delay at the mid time, and a closer
        /// one caps it at the min time.
        /// </summary>
        private const float _ARTIFICIAL_DELAY_MID_TIME = 0.5f;
        /// <summary>
        /// Example: with a half-second delay pending, a target 1.5 units away leaves at most 0.5 s,
        /// and one 0.8 units away leaves at most 0.05 s.
        /// </summary>
        private const float _ARTIFICIAL_DELAY_MID_DISTANCE = 2f;
        private const float _ARTIFICIAL_DELAY_MIN_DISTANCE = 1f;
        
        // Delays after control by a player, in seconds
        private const float _DELAY_AFTER_CONTROL = 2f;

        [Header("Raycast Info")]
        [SerializeField] private float _maxAngle = 45f;
        /// <summary>
        /// Half-angle used instead of _maxAngle while the brain is Searching; it is measured from
        /// the direction given by SearchingInfo.ForceRayDirection rather than from the facing.
        /// </summary>
        [SerializeField] private float _maxAngleSearch = 85f;
        /// <summary>
        /// Vertical offsets from the head to the middle of the target's collider below this count
        /// as seen at once. Between this and the fuzzy cone the target must stay for the fuzzy
        /// timer, and beyond the fuzzy cone it is rejected and the timer refills.
        /// </summary>
        [SerializeField] private float _maxInstantCone = 2f;
        [SerializeField] private float _maxFuzzyCone = 2.5f;
        /// <summary>
        /// Search-state counterparts of the two cones above, chosen by CheckFuzziness while the
        /// brain is Searching.
        /// </summary>
        [SerializeField] private float _maxInstantConeSearch = 2f;
        [SerializeField] private float _maxFuzzyConeSearch = 2.5f;
        /// <summary>
        /// Length in seconds of both the fuzzy-band countdown and the turn and on-screen reaction
        /// delays; newly tracked characters start their fuzzy timer at the value current when they
        /// are added.
        /// </summary>
        [SerializeField] private float _delayMaxTime = 0.5f;
        [SerializeField] private Transform _headTransform;
        /// <summary>
        /// Obstacle layers for every ray; each ray also adds the target's own layer so that the
        /// target itself can be hit.
        /// </summary>
        [SerializeField] private LayerMask _hittableMask;
        /// <summary>
        /// A character counts as hostile only while its layer bit is set here; characters whose
        /// layer leaves the mask drop out of tracking at the end of each pass.
        /// </summary>
        [SerializeField] private LayerMask _enemiesMask;
        /// <summary>
        /// When set, the right-facing view cone is widened by the absolute slope angle reported by
        /// the physics controller.
        /// </summary>
        [SerializeField] private bool _rotateOnSlope;
        [SerializeField] private bool _artificialDelay = true;

        /// <summary>
        /// The gun transform doubles as the neutral aim point and sets the aim height for drones.
        /// </summary>
        [Header("Drivegun Info")] 
        [SerializeField] private Transform _drivegunTransform;
        
        /// <summary>
        /// Per-character fuzzy-band countdown, read and written by CheckFuzziness and
        /// UpdateFuzzyTimer; a character without an entry never passes CheckFuzziness.
        /// </summary>
        private Dictionary<Character, float> _trackedTimers = new Dictionary<Character, float>();
        /// <summary>
        /// Characters tested on every pass; seeded with the level's player and extended by
        /// RegisterControlledCharacter events.
        /// </summary>
        private List<Character> _trackedCharacters = new List<Character>();
        
        private Collider2D _currentCharacterCollider;
        private Collider2D _myCollider;
        /// <summary>
        /// Reused buffer for dictionary keys to remove, since removing from a Dictionary while
        /// enumerating it throws.
        /// </summary>
        private List<Character> _toRemoveCharacters = new List<Character>();
        /// <summary>
        /// Rays for the character being tested, cleared at the start of each loop iteration and
        /// scanned in order until one confirms a sighting.
        /// </summary>
        private List<RaycastHit2D> _hitList = new List<RaycastHit2D>();
        /// <summary>
        /// Reused offset whose x stays 0 and whose y holds the target's collider height; halved, it
        /// points at the middle of the collider above the target's pivot, and whole it points at
        /// the top.
        /// </summary>
        private Vector3 _supportTargetBoundsVector = new Vector3(0f, 0f, 0f);
        private Vector3 _supportCameraVisibilityVector = new Vector3(0f, 0f, 0f);
        /// <summary>
        /// Set during the pass once any tracked character is confirmed, and mirrored into
        /// AIPerceivedWorld.EnemyOnSight.
        /// </summary>
        public bool _enemyOnSight;
        /// <summary>
        /// Seconds the current enemy is kept after sight is lost; refilled from the brain's
        /// MagicVisionTime on every confirmation.
        /// </summary>
        private float _magicVisionTimer;

        // Camera visibility info
        private Vector2 _cameraVisibilityOtherMin;
        private Vector2 _cameraVisibilityOtherMax;
        private Vector2 _cameraVisibilitySelfMin;
        private Vector2 _cameraVisibilitySelfMax;

        // global info for the script
        private LayerMask _tempMask;
        /// <summary>
        /// Alarm target stored by the EnemyAlarmSignal handler; read only while _checkSignal is
        /// set, which is cleared at the end of the next RaycastTargetEnemies pass.
        /// </summary>
        private Transform _signaledPosition;
        private bool _checkSignal;
        private Character _currentEnemy;
        private bool _eventThrowed;
        private Vector3 _targetVector;
        private float _fuzzyTimer;
        private int _previousFlip;
        /// <summary>
        /// Signed facing from IsFlip; non-negative is treated as facing right, and it also
        /// multiplies the forward ray direction.
        /// </summary>
        private int _currentFlip;
        private bool _isOnScreen;
        private bool _wasOnscreen;
        private bool _isDelayedArtificially;
        /// <summary>
        /// Countdowns for the on-screen and turn reaction delays, started by CheckArtificialDelay
        /// and capped by CheckCharacterDistance.
        /// </summary>
        private float _changeOnScreenTimer;
        private float _changeFlipTimer;
        /// <summary>
        /// Seconds since the remembered controlled character left Control mode; below
        /// _DELAY_AFTER_CONTROL it still gets the stored-camera-plane checks.
        /// </summary>
        private float _controlTimer;
        private Character _characterInControlMode;
        /// <summary>
        /// Inspector values captured once so ResetSensor can undo overrides applied by AI border
        /// triggers.
        /// </summary>
        private float _originalInstantCone;
        private float _originalFuzzyCone;
        private float _originalInstantConeSearch;
        private float _originalFuzzyConeSearch;
        private float _originalDelayMaxTime;
        private int _supportCounter;

        // Debugging tool
        [Header("Debugging")]
        [SerializeField] private bool _debugging;
        
        /// <summary>
        /// Caches the collider and the inspector cone and delay values before any trigger override
        /// can change them.
        /// </summary>
        protected override void Initialization()
        {
            base.Initialization();
            _myCollider = GetComponent<Collider2D>();
            _originalInstantCone = _maxInstantCone;
            _originalFuzzyCone = _maxFuzzyCone;
            _originalInstantConeSearch = _maxInstantConeSearch;
            _originalFuzzyConeSearch = _maxFuzzyConeSearch;
            _originalDelayMaxTime = _delayMaxTime;
        }

        /// <summary>
        /// Runs ResetSensor once after initialization so tracking starts from the level's player.
        /// </summary>
        protected override void LateInitialization()
        {
            base.LateInitialization();
            ResetSensor();
        }

        /// <summary>
        /// Rebuilds tracking with only the level's player, whose fuzzy timer starts full, and
        /// restores the cones and delay from the cached originals. Previous and current facing are
        /// set equal so no turn delay is pending, while _wasOnscreen is cleared so the first pass
        /// that finds this character on screen starts the on-screen delay.
        /// </summary>
        public override void ResetSensor()
        {
            _trackedCharacters.Clear();
            _trackedCharacters.Add(LevelManager.Instance.PlayerInstance.GetComponent<Character>());
            _trackedTimers.Clear();
            _trackedTimers.Add(
                LevelManager.Instance.PlayerInstance.GetComponent<Character>(), _delayMaxTime);
            _magicVisionTimer = 0;
            _maxInstantCone = _originalInstantCone;
            _maxFuzzyCone = _originalFuzzyCone;
            _maxInstantConeSearch = _originalInstantConeSearch;
            _maxFuzzyConeSearch = _originalFuzzyConeSearch;
            _delayMaxTime = _originalDelayMaxTime;
            _currentFlip = _previousFlip = _aiBrain.AICharacter.IsFlip();
            _isOnScreen = GeometryUtility.TestPlanesAABB(
                CameraManager.Instance.StoredCameraInfo.Planes, _myCollider.bounds);
            _wasOnscreen = false;
            _changeFlipTimer = 0;
            _changeOnScreenTimer = 0;
            _checkSignal = false;
        }
        
        /// <summary>
        /// Sensing stops entirely in several cases: this object is tagged as the player or marked
        /// to die, it sits on the controlled-character layer, or its mode is Script, Dead or
        /// Paused. Otherwise rays run first so that aiming sees this pass's enemy.
        /// </summary>
        public override void ProcessSensor()
        {
            base.ProcessSensor();
            if (gameObject.CompareTag(GameLayersAndTags.T_PLAYER) ||
                gameObject.CompareTag(GameLayersAndTags.T_AI_TO_DEATH) || 
                gameObject.layer == GameLayersAndTags.L_CONTROLLED_CHARACTER ||
                _aiBrain.AICharacter.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Script ||
                _aiBrain.AICharacter.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Dead ||
                _aiBrain.AICharacter.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Paused) 
                return;
            RaycastTargetEnemies();
            if (_aiBrain.AICharacter.HasEquipment()) AimWithDriveGun();
        }

        /// <summary>
        /// Main detection pass. Per-pass state (sight flags, current enemy from hunting info,
        /// on-screen status, facing and the artificial delay) is refreshed first, because the
        /// checks inside the loop read these fields instead of recomputing them.
        /// </summary>
        private void RaycastTargetEnemies()
        {
            _enemyOnSight = false;
            _aiBrain.AIPerceivedWorld.EnemyOnSight = false;
            _currentEnemy = _aiBrain.AIPerceivedWorld.HuntingInfo.GetCurrentEnemy();
            _isOnScreen = GeometryUtility.TestPlanesAABB(
                CameraManager.Instance.StoredCameraInfo.Planes, _myCollider.bounds);
            _currentFlip = _aiBrain.AICharacter.IsFlip();

            // With artificial delay off, _isDelayedArtificially keeps its last value.
            if (_artificialDelay) _isDelayedArtificially = CheckArtificialDelay();
            
            // Each character builds its own ray list; the control timer bookkeeping runs before
            // the validity checks, so it advances even for characters that are later skipped.
            foreach (var character in _trackedCharacters)
            {
                _hitList.Clear();
                // Whenever a character is in Control mode and is new or its timer is nonzero, the
                // timer is reset to 0 and the character remembered. Once its previous state is
                // Control, the timer accumulates delta time, giving CheckCameraVisibility and
                // CheckFuzziness their grace period after control ends.
                if (character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Control &&
                    (!character.Equals(_characterInControlMode) || _controlTimer != 0))
                {
                    _controlTimer = 0;
                    _characterInControlMode = character;
                }
                else if (character.CharacterMode.PreviousState == CharacterStatus.CharacterModes.Control &&
                         character.Equals(_characterInControlMode)) _controlTimer += Time.deltaTime;
                // The double null test covers both a plain null reference and a destroyed Unity
                // object. The mask test is true only when the layer bit is already in
                // _enemiesMask; for example, mask 0b1010 and layer 1 give 0b10, and OR leaves the
                // mask unchanged.
                if (character.gameObject != null && !character.gameObject.Equals(null) &&
                    _enemiesMask == (_enemiesMask | (1 << character.gameObject.layer)) &&
                    character.gameObject.activeSelf &&
                    character.TryGetComponent<Collider2D>(out _currentCharacterCollider))
                {
                    _supportTargetBoundsVector.x = 0;
                    _supportTargetBoundsVector.y = _currentCharacterCollider.bounds.size.y;
                    _tempMask = _hittableMask | (1 << character.gameObject.layer);
                    
                    // CheckCharacterDistance caps the delay timers by distance and then returns
                    // the delay flag, so this branch runs only when no reaction delay is active;
                    // the target must also pass the fuzzy-band check.
                    if (!CheckCharacterDistance(character, _supportTargetBoundsVector, _isDelayedArtificially) &&
                        CheckFuzziness(character, _currentCharacterCollider, _supportTargetBoundsVector))
                    {
                        // Idle states cast a ray at the target only when it lies inside the view
                        // cone, plus one ray straight ahead along the facing.
                        if (_aiBrain.AIActionState.CurrentState == AIStatus.AIActionStates.Patrolling ||
                            _aiBrain.AIActionState.CurrentState == AIStatus.AIActionStates.Ready)
                        {
                            if (CheckRaycastable(character, _supportTargetBoundsVector))
                                _hitList.Add(Physics2D.Raycast(_headTransform.position,
                                    (character.transform.position + _supportTargetBoundsVector / 2 -
                                     _headTransform.position), _MAX_RAYCAST_DISTANCE, _tempMask));

                            // The z component of the rotation quaternion is 0 when there is no
                            // rotation about z, so the ray goes along world right or left;
                            // otherwise it follows the head's right axis times the facing sign.
                            if (transform.rotation.z == 0)
                                _hitList.Add(Physics2D.Raycast(_headTransform.position,
                                    Vector2.right * _currentFlip, _MAX_RAYCAST_DISTANCE, _tempMask));
                            else
                                _hitList.Add(Physics2D.Raycast(_headTransform.position,
                                    _headTransform.right * _currentFlip, _MAX_RAYCAST_DISTANCE, _tempMask));
                        }
                        else if (_aiBrain.AIActionState.CurrentState == AIStatus.AIActionStates.Searching)
                        {
                            // Searching uses the wider search cone and also casts toward the last
                            // known enemy position, which becomes Vector2.zero when none is
                            // stored.
                            if (CheckRaycastable(character, _supportTargetBoundsVector, true))
                                _hitList.Add(Physics2D.Raycast(_headTransform.position,
                                    (character.transform.position + _supportTargetBoundsVector / 2 -
                                     _headTransform.position), _MAX_RAYCAST_DISTANCE, _tempMask));

                            _hitList.Add(Physics2D.Raycast(_headTransform.position,
                                _aiBrain.AIPerceivedWorld.HuntingInfo.GetLastKnownEnemyPosition().GetValueOrDefault() -
                                (Vector2)_headTransform.position, _MAX_RAYCAST_DISTANCE, _tempMask));
                        }
                    }

                    if (_hitList.Count > 0)
                    {
                        CheckCharacterDistance(character, _supportTargetBoundsVector, _isDelayedArtificially);
                        CheckFuzziness(character, _currentCharacterCollider, _supportTargetBoundsVector);
                    }

                    // Once engaged, or whenever an enemy is already held, two rays aim at the
                    // middle and at the top of the target's collider regardless of the cone and
                    // delay checks.
                    if (_aiBrain.AIActionState.CurrentState == AIStatus.AIActionStates.Hunting ||
                        _aiBrain.AIActionState.CurrentState == AIStatus.AIActionStates.Attacking ||
                        _aiBrain.AIActionState.CurrentState == AIStatus.AIActionStates.Alerting||
                        _currentEnemy != null)
                    {
                        _hitList.Add(Physics2D.Raycast(_headTransform.position,
                            character.transform.position + _supportTargetBoundsVector / 2 -
                            _headTransform.position, _MAX_RAYCAST_DISTANCE, _tempMask));
                        _hitList.Add(Physics2D.Raycast(_headTransform.position,
                            character.transform.position + _supportTargetBoundsVector - _headTransform.position,
                            _MAX_RAYCAST_DISTANCE, _tempMask));
                    }

                    // An alarm adds one ray toward the signalled transform, offset by this
                    // target's half height.
                    if (_checkSignal)
                    {
                        _hitList.Add(Physics2D.Raycast(_headTransform.position,
                            _signaledPosition.position + _supportTargetBoundsVector / 2 - _headTransform.position,
                            _MAX_RAYCAST_DISTANCE, _tempMask));
                    }
                    
                    // Reset per character so the scan below stops at its first confirming hit.
                    _eventThrowed = false;
                    
                    for (_supportCounter = 0; _supportCounter < _hitList.Count && !_eventThrowed; _supportCounter++)
                    {
                        if (_hitList[_supportCounter])
                        {
                            // A hit counts only if its layer is hostile, it is tagged as player or
                            // player-faction AI, and its tag equals the tag of the character being
                            // tested.
                            if (_enemiesMask == (_enemiesMask | (1 << _hitList[_supportCounter].transform.gameObject.layer)) && 
                                (_hitList[_supportCounter].transform.CompareTag(GameLayersAndTags.T_PLAYER) ||
                                _hitList[_supportCounter].transform.CompareTag(GameLayersAndTags.T_AI_PLAYER_FACTION)) &&
                                _hitList[_supportCounter].transform.CompareTag(_currentCharacterCollider.transform.tag))
                            {
                                // A new enemy is taken only when none is held and
                                // CheckCameraVisibility agrees; the observation event carries
                                // whether this character is on screen.
                                if (_currentEnemy == null && CheckCameraVisibility(character, _currentCharacterCollider))
                                {
                                    _eventThrowed = true;
                                    _enemyOnSight = true;
                                    _aiBrain.AIPerceivedWorld.EnemyOnSight = true;
                                    _magicVisionTimer = _aiBrain.MagicVisionTime;
                                    _aiBrain.AIPerceivedWorld.HuntingInfo.SetCurrentEnemy(character);
                                    _currentEnemy = character;
                                    GameEvents.CharacterObservationEvent.Trigger(_aiBrain.AICharacter.CharacterID,
                                        character.CharacterID, GeometryUtility.TestPlanesAABB(
                                            CameraManager.Instance.StoredCameraInfo.Planes, _myCollider.bounds),
                                        transform);
                                }
                                else if (_currentEnemy != null && _currentEnemy.CharacterID.Equals(character.CharacterID) &&
                                         (_aiBrain.AIActionState.CurrentState == AIStatus.AIActionStates.Hunting ||
                                          _aiBrain.AIActionState.CurrentState == AIStatus.AIActionStates.Attacking ||
                                          _aiBrain.AIActionState.CurrentState == AIStatus.AIActionStates.Alerting))
                                {
                                    // The held enemy, seen again while Hunting, Attacking or
                                    // Alerting, is confirmed without the camera check and
                                    // refreshes the magic vision timer.
                                    _eventThrowed = true;
                                    _enemyOnSight = true;
                                    _aiBrain.AIPerceivedWorld.EnemyOnSight = true;
                                    _magicVisionTimer = _aiBrain.MagicVisionTime;
                                    _aiBrain.AIPerceivedWorld.HuntingInfo.SetCurrentEnemy(character);
                                    _currentEnemy = character;
                                    GameEvents.CharacterObservationEvent.Trigger(_aiBrain.AICharacter.CharacterID,
                                        character.CharacterID, GeometryUtility.TestPlanesAABB(
                                            CameraManager.Instance.StoredCameraInfo.Planes, _myCollider.bounds),
                                        transform);
                                }
                            }
                        }
                    }
                    
                    // A dead enemy wipes the whole hunting info, not only the current enemy.
                    if (_currentEnemy != null && 
                        _currentEnemy.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Dead)
                    {
                        _aiBrain.AIPerceivedWorld.HuntingInfo.Reset();
                        _currentEnemy = null;
                    }
                    
                    // Without a sighting, the enemy is dropped once the magic vision timer has run
                    // out; while it runs, the held enemy keeps producing observation events as if
                    // seen. For example, a MagicVisionTime of 1 at 60 frames per second keeps it
                    // for about 60 passes. _enemyOnSight is shared across the loop, so a sighting
                    // of an earlier character also prevents the drop here.
                    if (!_enemyOnSight && _currentEnemy != null && _magicVisionTimer <= 0)
                    {
                        _aiBrain.AIPerceivedWorld.HuntingInfo.SetCurrentEnemy(null);
                        _currentEnemy = null;
                    }
                    else if (!_eventThrowed && _magicVisionTimer > 0 && _currentEnemy != null &&
                             _currentEnemy.CharacterID.Equals(character.CharacterID))
                    {
                        _magicVisionTimer -= Time.deltaTime;
                        GameEvents.CharacterObservationEvent.Trigger(_aiBrain.AICharacter.CharacterID,
                            character.CharacterID, GeometryUtility.TestPlanesAABB(
                                CameraManager.Instance.StoredCameraInfo.Planes, _myCollider.bounds), transform);
                    }
                }
            }

            // Lo llevamos a una lambda para evitar llamadas innecesarias
            _trackedCharacters.RemoveAll(character => 
                _enemiesMask != (_enemiesMask | (1 << character.gameObject.layer)));

            // An enemy that has left both the playable and controlled layers is cleared from
            // hunting info; the local _currentEnemy is refreshed from hunting info on the next
            // pass.
            if (_currentEnemy != null && 
                (_currentEnemy.gameObject.layer != GameLayersAndTags.L_PLAYABLE_CHARACTER && 
                 _currentEnemy.gameObject.layer != GameLayersAndTags.L_CONTROLLED_CHARACTER))
            {
                _aiBrain.AIPerceivedWorld.HuntingInfo.SetCurrentEnemy(null);
            }
            
            // Timer entries follow the same mask rule as the list above; keys are collected first
            // because the dictionary cannot change during enumeration.
            _toRemoveCharacters.Clear();
            foreach (var trackedCharacter in _trackedTimers)
            {
                if (_enemiesMask != (_enemiesMask | (1 << trackedCharacter.Key.gameObject.layer)))
                    _toRemoveCharacters.Add(trackedCharacter.Key);
            }

            foreach (var character in _toRemoveCharacters)
            {
                _trackedTimers.Remove(character);
            }

            // The alarm ray is therefore cast in one pass only.
            _checkSignal = false;
        }

        /// <summary>
        /// Always returns isDelayedArtificially unchanged; its effect is capping the pending
        /// reaction timers by distance to the middle of the target's collider. Exact distances of 1
        /// or 2 units, and anything beyond 2, leave the timers as they are.
        /// </summary>
        private bool CheckCharacterDistance(Character otherCharacter, Vector3 otherColliderBounds,
            bool isDelayedArtificially)
        {
            _targetVector = otherCharacter.transform.position + otherColliderBounds / 2 - _headTransform.position;
            if (isDelayedArtificially)
            {
                if (_targetVector.magnitude > _ARTIFICIAL_DELAY_MIN_DISTANCE && 
                    _targetVector.magnitude < _ARTIFICIAL_DELAY_MID_DISTANCE)
                {
                    _changeFlipTimer =
                        _changeFlipTimer > _ARTIFICIAL_DELAY_MID_TIME ? _ARTIFICIAL_DELAY_MID_TIME : _changeFlipTimer;
                    _changeOnScreenTimer = _changeOnScreenTimer > _ARTIFICIAL_DELAY_MID_TIME
                        ? _ARTIFICIAL_DELAY_MID_TIME
                        : _changeOnScreenTimer;
                }
                else if (_targetVector.magnitude < _ARTIFICIAL_DELAY_MIN_DISTANCE)
                {
                    _changeFlipTimer =
                        _changeFlipTimer > _ARTIFICIAL_DELAY_MIN_TIME ? _ARTIFICIAL_DELAY_MIN_TIME : _changeFlipTimer;
                    _changeOnScreenTimer = _changeOnScreenTimer > _ARTIFICIAL_DELAY_MIN_TIME
                        ? _ARTIFICIAL_DELAY_MIN_TIME
                        : _changeOnScreenTimer;
                }
            }
            
            return isDelayedArtificially;
        }

        /// <summary>
        /// Drones that are hunting aim level at the enemy's x plus half its collider width, at the
        /// gun's own height. Other hunters and attackers aim at the enemy's insertion point, and
        /// everyone else aims at the gun position itself.
        /// </summary>
        private void AimWithDriveGun()
        {
            if (_currentEnemy != null && (_aiBrain.AIActionState.CurrentState == AIStatus.AIActionStates.Hunting &&
                _aiBrain.AICharacter.GetCharacterType() == CharacterStatus.CharacterTypes.Drone))
            {
                _aiBrain.AIOutputController.Aim(new Vector2(_currentEnemy.transform.position.x + 
                                                            (_currentEnemy.GetComponent<Collider2D>().
                                                                bounds.size / 2).x, 
                    _drivegunTransform.transform.position.y));
            }
            else
            {
                if (_currentEnemy != null &&
                    (_aiBrain.AIActionState.CurrentState == AIStatus.AIActionStates.Hunting ||
                     _aiBrain.AIActionState.CurrentState == AIStatus.AIActionStates.Attacking))
                    _aiBrain.AIOutputController.Aim(_currentEnemy.GetInsertionPoint().position);
                else _aiBrain.AIOutputController.Aim(_drivegunTransform.position);
            }
        }

        /// <summary>
        /// True when both this character and the target are inside the current camera planes. A
        /// target in Control mode, or within two seconds after leaving it, is also accepted when
        /// both are outside the current planes but both are inside the stored camera planes.
        /// </summary>
        private bool CheckCameraVisibility(Character otherCharacter, Collider2D other)
        {
            if (GeometryUtility.TestPlanesAABB(
                    CameraManager.Instance.StoredCameraInfo.Planes, other.bounds) &&
                GeometryUtility.TestPlanesAABB(
                    CameraManager.Instance.StoredCameraInfo.Planes, _myCollider.bounds)) return true;
            
            if (otherCharacter.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Control ||
                (otherCharacter.Equals(_characterInControlMode) && 
                 _controlTimer < _DELAY_AFTER_CONTROL))
            {
                if (!GeometryUtility.TestPlanesAABB(
                        CameraManager.Instance.StoredCameraInfo.Planes, other.bounds) && 
                    !GeometryUtility.TestPlanesAABB(
                        CameraManager.Instance.StoredCameraInfo.Planes, _myCollider.bounds) &&
                    CameraManager.Instance.StoredCameraInfo.StoredPlanes != null &&
                    GeometryUtility.TestPlanesAABB(
                    CameraManager.Instance.StoredCameraInfo.StoredPlanes, other.bounds) &&
                    GeometryUtility.TestPlanesAABB(
                    CameraManager.Instance.StoredCameraInfo.StoredPlanes, _myCollider.bounds)) return true;
            }

            return false;
        }

        /// <summary>
        /// The offset goes from the head to the middle of the target's collider height. For
        /// example, a target 3 units right and 1 up while facing right gives about 18.4 degrees,
        /// inside the default 45-degree cone, and the 1-unit rise is inside the 2.5 fuzzy cone.
        /// </summary>
        private bool CheckRaycastable(Character otherCharacter, 
            Vector3 otherColliderBounds, bool isSearching = false)
        {
            _targetVector = otherCharacter.transform.position + otherColliderBounds / 2 - _headTransform.position;
            // The ray is scaled by 100 only for drawing.
            if (_debugging) Debug.DrawRay(_headTransform.position, _targetVector * 100, Color.white);
            if (!isSearching)
            {
                // A vertical offset beyond the fuzzy cone fails before any angle test.
                if (Mathf.Abs(_targetVector.y) > _maxFuzzyCone) return false;
                // Facing right, the slope widening applies only with _rotateOnSlope; facing left,
                // it always applies.
                if (_currentFlip >= 0)
                {
                    return !_rotateOnSlope ? Vector2.Angle(Vector2.right, _targetVector) < _maxAngle : 
                        Vector2.Angle(Vector2.right, _targetVector) < 
                        _maxAngle + Mathf.Abs(_aiBrain.AIPhysicsController.CollisionInformation.SlopeAngle);
                }
                else
                {
                    return Vector2.Angle(Vector2.left, _targetVector) < 
                           _maxAngle + Mathf.Abs(_aiBrain.AIPhysicsController.CollisionInformation.SlopeAngle);
                }
            }
            else
            {
                if (Mathf.Abs(_targetVector.y) > 
                    _maxFuzzyConeSearch) return false;
                // While searching, the cone centre follows the sign of ForceRayDirection instead
                // of the facing.
                return _aiBrain.AIPerceivedWorld.SearchingInfo.ForceRayDirection > 0 ? 
                        Vector2.Angle(Vector2.right, _targetVector) < _maxAngleSearch : 
                        Vector2.Angle(Vector2.left, _targetVector) < _maxAngleSearch;
            }
        }
        /// <summary>
        /// A change of facing starts the turn delay, and while that delay runs the on-screen check
        /// is not reached. Entering the screen starts the on-screen delay; since _wasOnscreen is
        /// set back to false only by ResetSensor, that delay happens once per reset. For example,
        /// with _delayMaxTime at 0.5 and 60 frames per second, each delay lasts about 30 passes
        /// unless CheckCharacterDistance caps it.
        /// </summary>
        private bool CheckArtificialDelay()
        {
            if (_previousFlip != _currentFlip)
            {
                _previousFlip = _currentFlip;
                _changeFlipTimer = _delayMaxTime;
                return true;
            }
            else
            {
                if (_previousFlip == _currentFlip && _changeFlipTimer > 0)
                {
                    _changeFlipTimer -= Time.deltaTime;
                    return true;
                }
            }
            
            if (!_wasOnscreen && _isOnScreen)
            {
                _wasOnscreen = _isOnScreen;
                _changeOnScreenTimer = _delayMaxTime;
                return true;
            }
            else
            {
                if (_wasOnscreen && _isOnScreen && _changeOnScreenTimer > 0)
                {
                    _changeOnScreenTimer -= Time.deltaTime;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Rejects targets whose on-screen status differs from this character's, and for controlled
        /// targets also those whose stored-plane status differs. Otherwise the per-character timer
        /// is loaded into _fuzzyTimer for UpdateFuzzyTimer, using the search cones while Searching.
        /// </summary>
        private bool CheckFuzziness(Character otherCharacter, Collider2D otherCollider, 
            Vector3 otherColliderBounds)
        {
            if (_isOnScreen != GeometryUtility.TestPlanesAABB(
                    CameraManager.Instance.StoredCameraInfo.Planes, otherCollider.bounds)) return false;
            
            if (otherCharacter.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Control ||
                (otherCharacter.Equals(_characterInControlMode) && _controlTimer < _DELAY_AFTER_CONTROL))
            {
                if (CameraManager.Instance.StoredCameraInfo.StoredPlanes != null &&
                    GeometryUtility.TestPlanesAABB(CameraManager.Instance.StoredCameraInfo.StoredPlanes,
                        otherCollider.bounds) !=
                    GeometryUtility.TestPlanesAABB(CameraManager.Instance.StoredCameraInfo.StoredPlanes,
                        _myCollider.bounds)) return false;
            }

            if (_trackedTimers.TryGetValue(otherCharacter, out _fuzzyTimer))
            {
                if (_aiBrain.AIActionState.CurrentState == AIStatus.AIActionStates.Searching)
                    return UpdateFuzzyTimer(otherCharacter, otherCollider, 
                        otherColliderBounds, _maxInstantConeSearch, _maxFuzzyConeSearch);

                return UpdateFuzzyTimer(otherCharacter, otherCollider, 
                    otherColliderBounds, _maxInstantCone, _maxFuzzyCone);
            }
            return false;
        }

        /// <summary>
        /// Inside the instant cone the target passes at once; inside the fuzzy band the stored
        /// timer counts down and passes when it reaches zero; anything else refills the timer and
        /// fails. For example, with cones of 2 and 2.5 and a delay of 0.5, a target 2.2 units above
        /// or below must stay in the band about half a second. The timer is refilled only from the
        /// last branch, so a partial countdown survives a return to the instant cone, and an offset
        /// exactly equal to a cone edge falls into the refill branch.
        /// </summary>
        private bool UpdateFuzzyTimer(Character otherCharacter, Collider2D otherCollider, 
            Vector3 otherColliderBounds, float instantCone, float fuzzyCone)
        {
            _targetVector = otherCharacter.transform.position + otherColliderBounds / 2 - _headTransform.position;
            if (Mathf.Abs(_targetVector.y) < instantCone) return true;
            if (Mathf.Abs(_targetVector.y) > instantCone && Mathf.Abs(_targetVector.y) < fuzzyCone)
            {
                if (_fuzzyTimer > 0)
                {
                    _fuzzyTimer -= Time.deltaTime;
                    _trackedTimers[otherCharacter] = _fuzzyTimer;
                    return false;
                }
                else return true;
            }
            // Else
            _fuzzyTimer = _delayMaxTime;
            _trackedTimers[otherCharacter] = _fuzzyTimer;
            return false;
        }

        /// <summary>
        /// These subscriptions pair with OnDisable so a disabled sensor receives no events.
        /// </summary>
        private void OnEnable()
        {
            this.MMEventStartListening<GameEvents.RegisterControlledCharacter>();
            this.MMEventStartListening<GameEvents.EnemyAlarmSignal>();
        }
        
        private void OnDisable()
        {
            this.MMEventStopListening<GameEvents.RegisterControlledCharacter>();
            this.MMEventStopListening<GameEvents.EnemyAlarmSignal>();
        }
        /// <summary>
        /// Adds any character other than this one, without duplicates, with its fuzzy timer
        /// starting at the current _delayMaxTime.
        /// </summary>
        public void OnMMEvent(GameEvents.RegisterControlledCharacter eventType)
        {
            if (!eventType.Character.CharacterID.Equals(_aiBrain.AICharacter.CharacterID))
            {
                if (!_trackedCharacters.Contains(eventType.Character))
                    _trackedCharacters.Add(eventType.Character);
                if (!_trackedTimers.ContainsKey(eventType.Character))
                    _trackedTimers.Add(eventType.Character, _delayMaxTime); 
            }
        }

        /// <summary>
        /// Any current trigger with IgnoreAlarmSignal blocks the signal. Otherwise it is accepted
        /// only while this character is on screen and did not raise the alarm itself, and the ray
        /// is cast on the next pass.
        /// </summary>
        public void OnMMEvent(GameEvents.EnemyAlarmSignal eventType)
        {
            var isIgnoringSignal = false;
            foreach (var trigger in _aiBrain.AIPerceivedWorld.CurrentTriggers)
            {
                isIgnoringSignal = isIgnoringSignal || trigger.borderInfo.IgnoreAlarmSignal;
            }
            if (GeometryUtility.TestPlanesAABB(CameraManager.Instance.StoredCameraInfo.Planes, 
                    _myCollider.bounds) && !eventType.Tracker.Equals(_aiBrain.AICharacter) && !isIgnoringSignal)
            {
                _signaledPosition = eventType.Enemy.transform;
                _checkSignal = true;
            }
        }

        /// <summary>
        /// An AI trigger with OverrideParameters replaces the cones and the delay time field by
        /// field, with -1 meaning keep the current value; within this class only ResetSensor
        /// restores the inspector values.
        /// </summary>
        private void OnTriggerEnter2D(Collider2D other)
        {
            if (other.gameObject.layer == GameLayersAndTags.L_AI_TRIGGER && 
                other.gameObject.TryGetComponent(out AIBorderTrigger trigger) && 
                trigger.borderInfo.OverrideParameters)
            {
                if (trigger.borderInfo.Instructions.InstantViewCone != -1) 
                    _maxInstantCone = trigger.borderInfo.Instructions.InstantViewCone;
                if (trigger.borderInfo.Instructions.FuzzyViewCone != -1) 
                    _maxFuzzyCone = trigger.borderInfo.Instructions.FuzzyViewCone;
                if (trigger.borderInfo.Instructions.InstantViewConeSearch != -1)
                    _maxInstantConeSearch = trigger.borderInfo.Instructions.InstantViewConeSearch;
                if (trigger.borderInfo.Instructions.FuzzyViewConeSearch != -1)
                    _maxFuzzyConeSearch = trigger.borderInfo.Instructions.FuzzyViewConeSearch;
                if (trigger.borderInfo.Instructions.FuzzinessMaxTime != -1)
                    _delayMaxTime = trigger.borderInfo.Instructions.FuzzinessMaxTime;
            }
        }
    }
}
