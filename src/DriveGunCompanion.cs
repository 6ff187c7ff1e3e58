using System.Collections.Generic;
using UnityEngine;
using MoreMountains.Tools;
using DG.Tweening;
using DG.DeExtensions;
using System;
using UnityEngine.Rendering.Universal;
using System.Linq;
namespace SelveRa.EvbeLia
{
    /// <summary>
    /// This class is the scripted drivegun companion, where defines the movement and rotation states of drive gun companion
    /// </summary>
    [RequireComponent(typeof(DriveGunCompanionVisualEffects))]
    public class DriveGunCompanion : MonoBehaviour, MMEventListener<GameEvents.CharacterObservationEvent>
    {
        [Header("General")]
        [SerializeField, Tooltip("The size of DC.")]
        Vector2 _companionSize = Vector2.one;
        [SerializeField, Range(0.0f, 5.0f), Tooltip("The velocity used when the drive gun user is walking, running, jumping, falling, using drivegun. Not used if the user is near a barrier or moving platform or he's to far from DC.")]
        float _lowVelocity = 0.1f;
        [SerializeField, Range(0.0f, 5.0f), Tooltip("The velocity used when the drive gun user is far from DC.")]
        float _highVelocity = 0.2f;
        [SerializeField, Range(0.0f, 5.0f), Tooltip("The velocity used when the drive gun user is very far from DC.")]
        float _veryHighVelocity = 3.0f;
        [SerializeField, Range(0.0f, 1.0f), Tooltip("The air friction factor")]
        float _airFrictionFactor = 0.5f;
        [Space, SerializeField, Tooltip("The normal companion position.")]
        Vector2 _companionPosition = Vector2.one;

        [Header("Swinging")]
        [SerializeField, Range(10.0f, 200.0f), Tooltip("The increment on angle at each frame for the sinusoidal movement.")]
        float _swingingFactor = 50.0f;
        [SerializeField, Range(0.0f, 3.0f), Tooltip("The height of swinging.")]
        float _heightSwinging = 0.5f;
        [SerializeField, Range(1.0f, 6.0f), Tooltip("The width of the swinging during the idle state.")]
        float _widthSwinging = 4.0f;

        [Header("Idle")]
        [SerializeField, Range(0.0f, 5.0f), Tooltip("The velocity when the drivegun user is in idle state.")]
        float _idleVelocity = 0.01f;
        [SerializeField, Min(0.0f), Tooltip("The magnitude of idle movement.")]
        float _idleSwingMagnitude = 0.1f;
        [SerializeField, Min(0.0f), Tooltip("The time to start swinging around the drive gun user when he is in idle state.")]
        float _idleTime = 1.0f;
        [SerializeField, Min(0.0f), Tooltip("The time to start the first little movement behind the drive gun user when he is in idle state (before start to moving aroung him).")]
        float _idleMidTime = 1.5f;
        [SerializeField, Range(0.0f, 1.0f), Tooltip("The probability that DC make a twirl when it is moving around the drive gun user.")]
        float _idleTwirlProbability = 0.01f;
        [SerializeField, Min(0.0f), Tooltip("The twirl duration.")]
        float _idleTwirlTime = 2f;
        [SerializeField, Min(1.0f), Tooltip("The number of twirls each time.")]
        int _numberTwirl = 3;

        [Header("Grab")]
        [SerializeField, Tooltip("The position of DC when the drive gun user is grabbing the ledge.")]
        Vector2 _grabCompanionPosition = Vector2.one;

        [Header("Hide")]
        [SerializeField, Tooltip("The position of DC when the drive gun user is hiding.")]
        Vector2 _hideCompanionPosition = Vector2.one;

        [Header("Barrier & Moving platform")]
        [SerializeField, Tooltip("The position of DC when the drive gun user is near a barrier or moving platform.")]
        Vector2 _closeCompanionPosition = Vector2.one;

        [Header("Character observed effects")]
        float _characterObservedTime = 2f;

        ///<value> Properties <c>DriveGunCompanionVisualEffects</c> CompanionVfx Effects vfx </summary>
        public DriveGunCompanionVisualEffects CompanionVfx{ get; private set; }
        ///<value> Properties <c>DriveGunEquipment</c> DriveGun Equipment of drivegun corresponding </summary>
        public DriveGunEquipment DriveGun{ get; private set; }
        ///<value> Properties <c>Character</c> DriveGunUser Character how is using drivegun </summary>
        public Character DriveGunUser{ get; private set; }
        ///<value> Enum <c>CompanionMode</c> _mode The companion mode </summary>
        CompanionMode _mode;
        ///<value> Enum <c>CompanionMovementState</c> _movementState The companion movement state </summary>
        CompanionMovementState _movementState;
        ///<value> Enum <c>CompanionRotationState</c> _rotationState The companion rotation state </summary>
        CompanionRotationState _rotationState;
        ///<value> Variable <c>Vector2</c> _destination The destination position </summary>
        Vector2 _destination;
        ///<value> Variable <c>LayerMask</c> _obstacleMask The obstacle layer </summary>
        [SerializeField, Tooltip("The obstacle layer.")]
        LayerMask _obstacleMask;
        ///<value> Variable <c>LayerMask</c> _interactElementsMask The layer of barrier and moving platform </summary>
        [SerializeField, Tooltip("The layer of barrier and moving platform.")]
        LayerMask _interactElementsMask;
        ///<value> Variable <c>float</c> _Angle The angle to rotate </summary>
        float _angle;
        ///<value> Variable <c>Vector2</c> _tempVelocity Temporal velocity vector </summary>
        Vector2 _tempVelocity;
        ///<value> Variable <c>Vector2</c> _velocity The final velocity vector </summary>
        Vector2 _velocity;
        ///<value> Variable <c>Vector2</c> _directionCollisionLastFrame The direction collsion with obstacle or enemy </summary>
        Vector2 _directionCollisionLastFrame;
        ///<value> Variable <c>float</c> _swingingAngle The angle for swinging in each state </summary>
        float _swingingAngle;
        ///<value> Variable <c>float</c> _idleTimer Idle time of the drive gun user for idle and twirl movement state. Used for start movement around the drive gun user </summary>
        float _idleTimer;
        ///<value> Variable <c>int</c> _idleDirection Value for change the direction of idle twirl movement 1 or -1 </summary>
        int _idleDirection;
        ///<value> Variable <c>Tween</c> _idleTweenTwirl Tween is for twirl in idle movement </summary>
        Tween _idleTweenTwirl;
        ///<value> Variable <c>List<EnemyObserver></c> _enemyUUIDs Enemies UUIDs and their frame time </summary>
        List<EnemyObserver> _enemyUUIDs;
        ///<value> Variable <c>float</c> _characterObservedTimer Timer for character observed the drive gun user </summary>
        float _characterObservedTimer;
        ///<value> Variable <c>Transform</c> _enemyPosition Position of enemy that shot the trigger line </summary>
        Transform _enemyPosition;

        [Header("Teleporting")]
        [SerializeField]
        SpriteRenderer _teleportingFlashSpriteWithBullets1, _teleportingFlashSpriteWithBullets2, _teleportingFlashSpriteWithoutBullets;
        float _teleportingTimer;
        int _teleportingPhase;
        bool _canTeleport;
        [SerializeField] bool _debugging;

        ///<value> Variable <c>ContactFilter2D</c> _contactFilter Filter with _interactElementMask LightOjects and NPCs layers </summary> 
        ContactFilter2D _contactFilter;
        ///<value> Variable <c>List<Collider2D></c> _colliders Companion interactive collliders </summary> 
        List<Collider2D> _colliders = new List<Collider2D>();
        ///<value> Variable <c>Vector2</c> _littleSwing Little swing for _companyPosition </summary> 
        Vector2 _littleSwing;
        ///<value> Variable <c>Collider2D</c> _userCollider Drive gun user collider </summary>
        Collider2D _userCollider;
        ///<value> Variable <c>Vector2</c> _pointToLook Point where the drive gun companion look </summary>
        Vector2 _pointToLook;
        ///<value> Variable <c>float</c> _distanceWithDestination Distance between companion and destination static varible float to prevent calculate every frame </summary>
        float _distanceWithDestination;
        ///<value> Variable <c>float</c> _distanceWithCharacter Distance between companion and the character always computer every frame </summary>
        float _distanceWithCharacter;
        ///<value> Variable <c>float</c> _timerFalling Timer for owait to timeFall Constants. Then use a drive gun companion velocity </summary>
        float _timerFalling;
        ///<value> Variable <c>bool</c> _enterMoveFunctino To ask if enter at move or not </summary>
        bool _enterMoveFunction;
        ///<value> Variable <c>Vector2</c> _isOnCameraNormalization Normalize the position DC in the camera </summary>
        Vector2 _isOnCameraNormalization;
        ///<value> Variable <c>Camera</c> _mainCamera Save main camera to reference </summary>
        Camera _mainCamera;
        ///<value> Variable <c>EnemyObserver</c> _enemyObserver Saves the companion observer enemy </summary>
        EnemyObserver _enemyObserver;

        RaycastHit2D _rayUp, _rayDown, _rayRight, _rayLeft;
        bool _obstacleUp, _obstacleDown, _obstacleLeft, _obstacleRight;
        float _collisionTimer;

        ///<value> Constants</c> TIMERs and Distances </summary>
        const float _MAX_ROTATION_ANGLE_PER_SECOND = 720f, _MIN_DISTANCE = 0.3f, _MAX_DISTANCE_LOW_VELOCITY = 6f, _MAX_DISTANCE_HIGH_VELOCITY = 10f, _MIN_DISTANCE_OBSTACLES = 0.8f, 
        _CAMERA_BOUNDARIES_OFFSET = 0.5f, _MIN_TIME_FALLING = 1f, _HEAD_USER_POSITION = 0.333f, _TELEPORTING_MIN_DISTANCE = 5.0f, _COLLISION_TIME_BEFORE_TELEPORTING = 5f;

        /// <summary>
        /// Awake function called on start
        /// </summary>
        private void Awake()
        {
            CompanionVfx = GetComponent<DriveGunCompanionVisualEffects>();
        }

        /// <summary>
        /// Called when enabled
        /// </summary>
        void OnEnable()
        {
            this.MMEventStartListening<GameEvents.CharacterObservationEvent>();
            Initialization();
        }

        /// <summary>
        /// Called when disabled
        /// </summary>
        void OnDisable()
        {
            this.MMEventStopListening<GameEvents.CharacterObservationEvent>();
        }

        /// <summary>
        /// Initialization of drivegun companion
        /// </summary>
        void Initialization()
        {
            _mode = CompanionMode.Normal;
            _movementState = CompanionMovementState.Follow;
            _rotationState = CompanionRotationState.Normal;
            _velocity = Vector2.zero;
            _idleDirection = 1;
            _angle = 0f;
            _swingingAngle = 0f;
            _idleTimer = 0f;
            _idleTweenTwirl = null;
            _contactFilter = new ContactFilter2D();
            _contactFilter.SetLayerMask(_interactElementsMask);
            _timerFalling = 0.0f;
            _enemyUUIDs = new List<EnemyObserver>();
            _enterMoveFunction = true;
            transform.localScale = Vector3.one;
            transform.SetZ(0);
            // Camera.main is cached here for IsOnCamera. A camera swapped in later is not picked
            // up until the next Initialization.
            _mainCamera = Camera.main;
            _canTeleport = false;

            // SetDriveGunUser has to be called before enabling, or a Reset, so the collider is
            // cached. The rotation code reads _userCollider without a null check.
            if (DriveGunUser != null)
            {
                _userCollider = DriveGunUser.GetCharacterCollider();
            }

            CompanionVfx.Reset();
        }

        /// <summary>
        /// Update function runs once per frame to update the movement state, rotation state companion and move
        /// </summary>
        void Update()
        {
            // Nothing moves, and the bullet state is not synced, outside Play. The observer list
            // is also not aged then.
            if (GameManager.Instance.GameState.CurrentState != GameStatus.GameStates.Play)
            {
                return;
            }

            // Remove the enemies that have not observed the user in the last two frames
            for (int i = 0; i < _enemyUUIDs.Count; i++)
            {
                // Two frames after the frame that enemy shot to player with one hit using drive gun
                if (_enemyUUIDs[i].frame < Time.frameCount - 2)
                {
                    // Stepping i back after RemoveAt keeps the element that shifted into slot i
                    // from being skipped. An observer stamped in frame F is kept through frame F+2
                    // and dropped in frame F+3.
                    _enemyUUIDs.RemoveAt(i);
                    i--;
                }
            }

            // Outside Normal mode no state logic or motion runs, so the companion is left for
            // outside code to place.
            if (_mode == CompanionMode.Normal)
            {
                _distanceWithCharacter = Vector2.Distance(DriveGun.Character.transform.position, this.transform.position);
                _swingingAngle += _swingingFactor * Time.deltaTime;
                // Wrapping to 0 rather than subtracting 360 drops the overshoot. This causes a
                // tiny phase jump, but keeps the angle within 0 to 360.
                _swingingAngle = (_swingingAngle >= 360 ? 0f : _swingingAngle);
                _littleSwing.x = Mathf.Cos(_swingingAngle * Mathf.Deg2Rad) * _idleSwingMagnitude;
                _littleSwing.y = Mathf.Sin(_swingingAngle * Mathf.Deg2Rad) * _idleSwingMagnitude;

                CheckMovementState();
                CheckRotationState();

                // Change destination point if state change
                if (_movementState == CompanionMovementState.Follow)
                {
                    MovementStateFollow();
                }
                else if (_movementState == CompanionMovementState.Idle)
                {
                    MovementStateIdle();
                }
                else if (_movementState == CompanionMovementState.StayClose)
                {
                    MovementStateStayClose();
                }
                else if (_movementState == CompanionMovementState.Hidden)
                {
                    MovementStateHidden();
                }
                else if (_movementState == CompanionMovementState.Hanging)
                {
                    MovementStateHanging();
                }
                else if (_movementState == CompanionMovementState.DeathUser)
                {
                    MovementStateDeathUser();
                }
                else if (_movementState == CompanionMovementState.Twirl)
                {
                    MovementStateTwirl();
                }
                else if(_movementState == CompanionMovementState.Teleporting)
                {
                    MovementStateTeleporting();
                }

                if (_rotationState == CompanionRotationState.Normal)
                {
                    RotationNormal();
                }
                else if (_rotationState == CompanionRotationState.Twirl)
                {
                    RotationTwirl();
                }
                else if (_rotationState == CompanionRotationState.LookEnemy)
                {
                    RotationLookEnemy();
                }

                // This is false only during Teleporting, which sets the position directly. Move
                // and its teleport check are skipped then.
                if(_enterMoveFunction)
                {
                    Move();
                }
            }

            // Bullet control
            if (DriveGun.GetCurrentBulletCount() == 3 && !CompanionVfx.IsFull)
            {
                CompanionVfx.IsFull = true;
            }
            else if (DriveGun.GetCurrentBulletCount() < 3 && CompanionVfx.IsFull)
            {
                CompanionVfx.IsFull = false;
            }

            if (_debugging)
            {
                Debug.Log("Drivegun companion - Mode: " + _mode.ToString() + " | Movement state: " + _movementState + " | Rotation state: " + _rotationState + " | Distance with destination " + _distanceWithDestination + " | Distance with character " + _distanceWithCharacter);
            }
        }

        /// <summary>
        /// Resets the DC
        /// </summary>
        public void Reset()
        {
            Initialization();
        }

        /// <summary>
        /// Sets the drive gun with this companion to the companion
        /// </summary>
        /// <param name="driveGun"> The drive gun the companion used </param>
        public void SetDriveGun(DriveGunEquipment driveGun)
        {
            DriveGun = driveGun;
        }

        /// <summary>
        /// Sets the drive gun character to the companion
        /// </summary>
        /// <param name="character"> The character using the drive gun </param>
        public void SetDriveGunUser(Character character)
        {
            DriveGunUser = character;
        }

        public void ForceTeleporting()
        {
            if(_movementState != CompanionMovementState.Teleporting)
            {
                ChangeToMovementState(CompanionMovementState.Teleporting);
            }
        }

        #region STATE

        /// <summary>
        /// Changes the companion mode based on the mode that is given
        /// </summary>
        /// <param name="newMode"> The new companion mode </param>
        public void ChangeToMode(CompanionMode newMode)
        {
            _mode = newMode;
        }

        /// <summary>
        /// Changes the movement state based on the state that is given
        /// </summary>
        /// <param name="newMovementState"> The new companion movement state </param>
        public void ChangeToMovementState(CompanionMovementState newMovementState)
        {
            _movementState = newMovementState;
            _enterMoveFunction = true;

            if (newMovementState == CompanionMovementState.Idle)
            {
                _idleTimer = 0f;
            }
            else if (newMovementState == CompanionMovementState.DeathUser)
            {
                // The death effects play only once, even if the companion leaves DeathUser and
                // enters it again.
                if (!CompanionVfx.CharacterDeathPlayed)
                {
                    CompanionVfx.StartCharacterDeathEffects();
                }
            }
            else if(newMovementState == CompanionMovementState.Teleporting)
            {
                _teleportingTimer = 0f;
                _teleportingPhase = 1;
                // Teleporting owns the position, so Move is switched off until the state changes
                // again.
                _enterMoveFunction = false;
            }
        }

        /// <summary>
        /// Changes the rotation state based on the state that is given
        /// </summary>
        /// <param name="newCompanionRotationState"> The new companion rotation state </param>
        public void ChangeToRotationState(CompanionRotationState newCompanionRotationState)
        {
            _rotationState = newCompanionRotationState;

            if (newCompanionRotationState == CompanionRotationState.LookEnemy)
            {
                _characterObservedTimer = 0f;
            }
        }

        /// <summary>
        /// Checks the rotation state of the companion every frame
        /// </summary>
        void CheckRotationState()
        {
            // Once LookEnemy is entered, no other rotation state can take over until
            // _characterObservedTime (2 s) has passed since the last observation event. A new
            // event resets the timer through ChangeToRotationState.
            if (_rotationState == CompanionRotationState.LookEnemy)
            {
                _characterObservedTimer += Time.deltaTime;

                // From here the state doesn' change until the timer ends up and at that moment the state goes to the correct state
                if(_characterObservedTimer < _characterObservedTime)
                {
                    return;
                }
            }

            // The Twirl and Teleporting checks come before the fallback to Normal. That way the
            // movement state decides the rotation every frame unless an enemy look is still
            // running.
            if (_movementState == CompanionMovementState.Twirl)
            {
                if (_rotationState != CompanionRotationState.Twirl)
                    ChangeToRotationState(CompanionRotationState.Twirl);
                return;
            }

            if(_movementState == CompanionMovementState.Teleporting)
            {
                if (_rotationState != CompanionRotationState.Lock)
                    ChangeToRotationState(CompanionRotationState.Lock);
                return;
            }

            // Return to normal rotation state to follow the drive gun character
            if (_rotationState != CompanionRotationState.Normal)
            {
                ChangeToRotationState(CompanionRotationState.Normal);
                return;
            }
        }

        /// <summary>
        /// The normal rotation of the companion
        /// </summary>
        void RotationNormal()
        {
            this._pointToLook.x = _userCollider.bounds.center.x;
            // The look point sits one third of the collider height below its top, which is taken
            // as head height.
            this._pointToLook.y = _userCollider.bounds.max.y - _userCollider.bounds.size.y * _HEAD_USER_POSITION;
            // Acos of adjacent over hypotenuse gives only 0 to 180 degrees. The sign is taken from
            // the vertical offset just below. If the companion sits exactly on the look point, the
            // distance is 0 and the result is NaN.
            _angle = Mathf.Acos((_pointToLook.x - transform.position.x) / Vector2.Distance(_pointToLook, transform.position)) * Mathf.Rad2Deg;

            if (_pointToLook.y - transform.position.y < 0)
            {
                _angle *= -1;
            }

            // This caps the turn at _MAX_ROTATION_ANGLE_PER_SECOND * deltaTime. At 60 fps that is
            // 12 degrees a frame. DeltaAngle picks the short way across the 0/360 wrap.
            if (Mathf.Abs(Mathf.DeltaAngle(transform.rotation.eulerAngles.z, _angle)) > _MAX_ROTATION_ANGLE_PER_SECOND * Time.deltaTime)
            {
                _angle = Mathf.MoveTowardsAngle(transform.rotation.eulerAngles.z, _angle, _MAX_ROTATION_ANGLE_PER_SECOND * Time.deltaTime);
            }

            transform.rotation = Quaternion.Euler(0, 0, _angle);
        }

        /// <summary>
        /// The twirl rotation and the rotation to the drive gun user when the twirl rotation ends up
        /// </summary>
        void RotationTwirl()
        {
            if (UnityEngine.Random.Range(0f, 1f) <= _idleTwirlProbability)
            {
                // A new twirl is started only when no twirl tween is running, so a running spin is
                // never cut short by another random roll.
                if (_idleTweenTwirl == null || !_idleTweenTwirl.IsActive())
                {
                    _idleTweenTwirl.Kill();
                    // Random.Range(-1, 1) with ints returns -1 or 0, and Mathf.Sign(0) is 1, so
                    // the half turn is +180 or -180 with equal odds. One leg lasts _idleTwirlTime
                    // / 2 and turns 180 degrees. Incremental loops run it 2 * _numberTwirl times,
                    // so the default 3 gives 3 full turns over 6 seconds.
                    _idleTweenTwirl = this.transform.DORotate(new Vector3(0f, 0f, transform.rotation.eulerAngles.z + 180f * Mathf.Sign(UnityEngine.Random.Range(-1, 1))), _idleTwirlTime / 2, RotateMode.FastBeyond360).SetLoops(2 * _numberTwirl, LoopType.Incremental); ;
                }
            }
            else
            {
                // While a twirl tween is playing, this branch leaves the rotation alone so the
                // tween owns the transform. Between twirls the companion snaps straight at the
                // user's head, with no per-frame limit.
                if (_idleTweenTwirl == null || !_idleTweenTwirl.IsActive())
                {
                    this._pointToLook.x = _userCollider.bounds.center.x;
                    this._pointToLook.y = _userCollider.bounds.max.y - _userCollider.bounds.size.y * _HEAD_USER_POSITION;
                    _angle = Mathf.Acos((_pointToLook.x - transform.position.x) / Vector2.Distance(_pointToLook, transform.position)) * Mathf.Rad2Deg;

                    if (_pointToLook.y - transform.position.y < 0)
                    {
                        _angle *= -1;
                    }

                    transform.rotation = Quaternion.Euler(0, 0, _angle);
                }
            }
        }

        /// <summary>
        /// The rotation to look the enemy
        /// </summary>
        void RotationLookEnemy()
        {
            _angle = Mathf.Acos((_enemyPosition.position.x - transform.position.x) / Vector2.Distance(_enemyPosition.position, transform.position)) * Mathf.Rad2Deg;

            if (_enemyPosition.position.y - transform.position.y < 0)
            {
                _angle *= -1;
            }

            if (Mathf.Abs(Mathf.DeltaAngle(transform.rotation.eulerAngles.z, _angle)) > _MAX_ROTATION_ANGLE_PER_SECOND * Time.deltaTime)
            {
                _angle = Mathf.MoveTowardsAngle(transform.rotation.eulerAngles.z, _angle, _MAX_ROTATION_ANGLE_PER_SECOND * Time.deltaTime);
            }

            transform.rotation = Quaternion.Euler(0, 0, _angle);
        }

        /// <summary>
        /// Checks the movement state of the companion every frame
        /// </summary>
        void CheckMovementState()
        {
            // Teleporting is left only from inside MovementStateTeleporting once the effect has
            // finished. Skipping all checks here keeps death, hiding or hanging from interrupting
            // a teleport part way through.
            if(_movementState == CompanionMovementState.Teleporting)
            {
                return;
            }

            // Change to Death state if the character is dead
            if (DriveGunUser.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Dead)
            {
                if (_movementState != CompanionMovementState.DeathUser)
                    ChangeToMovementState(CompanionMovementState.DeathUser);
                return;
            }

            // Change to hide state if the character is hidded
            if (DriveGunUser.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Hiding || DriveGunUser.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.PrepareHiding)
            {
                if (_movementState != CompanionMovementState.Hidden)
                    ChangeToMovementState(CompanionMovementState.Hidden);
                return;
            }

            // Change to hanging state if the character is grabbing the ledge
            if (DriveGunUser.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.LedgeHanging)
            {
                if (_movementState != CompanionMovementState.Hanging)
                    ChangeToMovementState(CompanionMovementState.Hanging);
                return;
            }

            // Teleporting outranks the barrier, idle and follow rules, but death, hiding and
            // hanging still win. While any of those holds, _canTeleport stays set and is applied
            // once they end.
            if(_canTeleport)
            {
                if (_movementState != CompanionMovementState.Teleporting)
                    ChangeToMovementState(CompanionMovementState.Teleporting);
                return;
            }

            // Change to stay close state if the character is touched by a barrier
            if (DriveGunUser.GetCharacterCollider() != null && DriveGunUser.CharacterActionState.CurrentState != CharacterStatus.CharacterActionStates.Hiding && DriveGunUser.CharacterActionState.CurrentState != CharacterStatus.CharacterActionStates.PrepareHiding)
            {
                // OverlapCollider fills the reused _colliders list with colliders on
                // _interactElementsMask that touch the user. StayClose holds only while one of
                // them carries a barrier, moving platform or teleport tag.
                DriveGunUser.GetCharacterCollider().OverlapCollider(_contactFilter, _colliders);
                for (int i = 0; i < _colliders.Count; i++)
                {
                    if (_colliders[i].gameObject.CompareTag(GameLayersAndTags.T_BARRIER) || _colliders[i].gameObject.CompareTag(GameLayersAndTags.T_MOVING_PLATFORM) || _colliders[i].gameObject.CompareTag(GameLayersAndTags.T_TELEPORT))
                    {
                        if (_movementState != CompanionMovementState.StayClose)
                            ChangeToMovementState(CompanionMovementState.StayClose);
                        return;
                    }
                }
                // StayClose falls back to Follow only here. Any other state is left for the idle
                // and follow rules below.
                if (_movementState == CompanionMovementState.StayClose)
                {
                    ChangeToMovementState(CompanionMovementState.Follow);
                    return;
                }
            }

            // Change to idle state if the character is in idle
            if (DriveGunUser.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Idle)
            {
                // Idle does not restart while Twirl runs. Otherwise every idle frame would reset
                // _idleTimer and the twirl loop would never be reached.
                if (_movementState != CompanionMovementState.Idle && _movementState != CompanionMovementState.Twirl)
                {
                    ChangeToMovementState(CompanionMovementState.Idle);
                }
                return;
            }

            // By default is on follow state
            if (_movementState != CompanionMovementState.Follow)
            {
                ChangeToMovementState(CompanionMovementState.Follow);
                return;
            }
        }

        /// <summary>
        /// The idle movement of the companion
        /// </summary>
        void MovementStateIdle()
        {
            _idleTimer += Time.deltaTime;
            // The idle timeline runs in phases. First a small hover at the normal spot, then a
            // unit-radius circle, then Twirl once _idleTime passes. With defaults of _idleMidTime
            // 1.5 and _idleTime 1.0, the middle phase never runs and Twirl starts after 1 s.
            if (_idleTimer < _idleMidTime)
            {
                _destination.x = DriveGunUser.transform.position.x + _companionPosition.x * DriveGunUser.IsFlip() + _littleSwing.x;
                _destination.y = DriveGunUser.transform.position.y + _companionPosition.y + _littleSwing.y;
            }
            else if (_idleTimer >= _idleMidTime && _idleTimer < _idleTime)
            {
                _destination.x = DriveGunUser.transform.position.x + _companionPosition.x * DriveGunUser.IsFlip() + Mathf.Cos(_swingingAngle * Mathf.Deg2Rad);
                _destination.y = DriveGunUser.transform.position.y + _companionPosition.y + Mathf.Sin(_swingingAngle * Mathf.Deg2Rad);
            }
            else if (_idleTimer >= _idleTime)
            {
                ChangeToMovementState(CompanionMovementState.Twirl);
            }
        }

        /// <summary>
        /// The movement of the companion when the drive gun user is grabbing the ledge
        /// </summary>
        void MovementStateHanging()
        {
            this._destination.x = DriveGunUser.transform.position.x + _grabCompanionPosition.x * DriveGunUser.IsFlip() + _littleSwing.x;
            this._destination.y = DriveGunUser.transform.position.y + _grabCompanionPosition.y + _littleSwing.y;
        }

        /// <summary>
        /// The movement of the companion when the drive gun user is hidden
        /// </summary>
        void MovementStateHidden()
        {
            // A y of -1 means the ground below blocked a downward move last frame. The companion
            // then holds its place instead of pushing further into the floor.
            if (_directionCollisionLastFrame.y != -1)
            {
                this._destination.x = DriveGunUser.transform.position.x + _hideCompanionPosition.x * DriveGunUser.IsFlip();
                this._destination.y = DriveGunUser.transform.position.y + _hideCompanionPosition.y;
            }
            else
            {
                this._destination = transform.position;
            }
        }

        /// <summary>
        /// The movement of the companion when the drive gun user is follow state
        /// </summary>
        void MovementStateFollow()
        {
            this._destination.x = DriveGunUser.transform.position.x + _companionPosition.x * DriveGunUser.IsFlip();
            this._destination.y = DriveGunUser.transform.position.y + _companionPosition.y + Mathf.Sin(_swingingAngle * Mathf.Deg2Rad) * _heightSwinging;
        }

        /// <summary>
        /// The movement of the companion when the drive gun user is near a barrier
        /// </summary>
        void MovementStateStayClose()
        {
            this._destination.x = DriveGunUser.transform.position.x + _closeCompanionPosition.x * DriveGunUser.IsFlip() + _littleSwing.x;
            this._destination.y = DriveGunUser.transform.position.y + _closeCompanionPosition.y + _littleSwing.y;
        }

        /// <summary>
        /// The movement of the companion when the drive gun user is dead
        /// </summary>
        void MovementStateDeathUser()
        {
            // The destination sits just beside the current position, so the companion hovers in
            // place once the user dies.
            this._destination = this.transform.position + (Vector3) _littleSwing;
        }

        /// <summary>
        /// The movement of the companion when the drive gun user is twirl
        /// </summary>
        void MovementStateTwirl()
        {
            // Going to right
            if ((this.transform.position.x > DriveGunUser.transform.position.x + _widthSwinging / 2 && _idleDirection == 1) || _directionCollisionLastFrame.x == 1)
            {
                _idleDirection = -1;
            }
            // Going to left
            if ((this.transform.position.x < DriveGunUser.transform.position.x - _widthSwinging / 2 && _idleDirection == -1) || _directionCollisionLastFrame.x == -1)
            {
                _idleDirection = 1;
            }

            this._destination.x = DriveGunUser.transform.position.x + (_widthSwinging / 1.8f) * _idleDirection;
            this._destination.y = DriveGunUser.transform.position.y + _companionPosition.y + Mathf.Sin(_swingingAngle * Mathf.Deg2Rad) * _heightSwinging;
        }

        float disapperedAt, reappearedSpriteAt, reapperedCompanionAt, totalTime;
        void MovementStateTeleporting()
        {
            // Timer 0 in phase 1 happens only on the first frame after entering the state. The
            // effect starts once, and its out values set the timing for phases 2 to 4.
            if (_teleportingPhase == 1 && _teleportingTimer == 0)
            {
                CompanionVfx.PlayTeleportingEffect(DriveGun.GetCurrentBulletCount() > 1, out disapperedAt, out reapperedCompanionAt, out reappearedSpriteAt, out totalTime);
            }

            _teleportingTimer += Time.deltaTime;

            this._destination.x = DriveGunUser.transform.position.x + _companionPosition.x * DriveGunUser.IsFlip() + _littleSwing.x;
            this._destination.y = DriveGunUser.transform.position.y + _companionPosition.y + _littleSwing.y;

            // The companion is not moved by Move while teleporting, because _enterMoveFunction is
            // cleared on entry. Its position is set directly in each phase.
            if (_teleportingPhase == 1)
            {
                // Bug fix   
                if (_teleportingFlashSpriteWithBullets1.transform.rotation != Quaternion.identity)
                {
                    _teleportingFlashSpriteWithBullets1.transform.rotation = Quaternion.identity;
                }

                // Bug fix
                if (_teleportingFlashSpriteWithBullets2.transform.rotation != Quaternion.identity)
                {
                    _teleportingFlashSpriteWithBullets2.transform.rotation = Quaternion.identity;
                }

                // Bug fix
                if (_teleportingFlashSpriteWithoutBullets.transform.rotation != Quaternion.identity)
                {
                    _teleportingFlashSpriteWithoutBullets.transform.rotation = Quaternion.identity;
                }

                if (_teleportingTimer >= disapperedAt)
                {
                    _teleportingPhase = 2;
                    // Pushing the companion 15 units toward the camera on z hides it. The flash
                    // sprites are placed back at z 0 at the same x and y, so the effect stays
                    // where the companion was.
                    transform.position = transform.position + Vector3.forward * -15f;
                    _teleportingFlashSpriteWithBullets1.transform.position = transform.position.SetZ(0);
                    _teleportingFlashSpriteWithBullets2.transform.position = transform.position.SetZ(0);
                    _teleportingFlashSpriteWithoutBullets.transform.position = transform.position.SetZ(0);
                }


                return;
            }

            if (_teleportingPhase == 2)
            {
                if (_teleportingTimer >= reappearedSpriteAt)
                {
                    _teleportingPhase = 3;
                    // The reappear spot is taken from this frame's destination, so it follows the
                    // user's latest position and facing. The z offset is kept until phase 3 ends.
                    transform.position = new Vector3(_destination.x, _destination.y, transform.position.z);
                }

                return;
            }

            if(_teleportingPhase == 3)
            {
                // Bug fix   
                if (_teleportingFlashSpriteWithBullets1.transform.rotation != Quaternion.identity)
                {
                    _teleportingFlashSpriteWithBullets1.transform.rotation = Quaternion.identity;
                }

                // Bug fix
                if (_teleportingFlashSpriteWithBullets2.transform.rotation != Quaternion.identity)
                {
                    _teleportingFlashSpriteWithBullets2.transform.rotation = Quaternion.identity;
                }

                // Bug fix
                if (_teleportingFlashSpriteWithoutBullets.transform.rotation != Quaternion.identity)
                {
                    _teleportingFlashSpriteWithoutBullets.transform.rotation = Quaternion.identity;
                }

                if (_teleportingTimer >= reapperedCompanionAt)
                {
                    _teleportingPhase = 4;
                    transform.position = transform.position.SetZ(0);
                    _teleportingFlashSpriteWithBullets1.transform.position = transform.position.SetZ(0);
                    _teleportingFlashSpriteWithBullets2.transform.position = transform.position.SetZ(0);
                    _teleportingFlashSpriteWithoutBullets.transform.position = transform.position.SetZ(0);
                }

                return;
            }

            if(_teleportingPhase == 4)
            {
                // Bug fix   
                if (_teleportingFlashSpriteWithBullets1.transform.rotation != Quaternion.identity)
                {
                    _teleportingFlashSpriteWithBullets1.transform.rotation = Quaternion.identity;
                }

                // Bug fix
                if (_teleportingFlashSpriteWithBullets2.transform.rotation != Quaternion.identity)
                {
                    _teleportingFlashSpriteWithBullets2.transform.rotation = Quaternion.identity;
                }

                // Bug fix
                if (_teleportingFlashSpriteWithoutBullets.transform.rotation != Quaternion.identity)
                {
                    _teleportingFlashSpriteWithoutBullets.transform.rotation = Quaternion.identity;
                }

                if (_teleportingTimer >= totalTime)
                {
                    // Returning to Idle also resets _idleTimer. The next frame's state check then
                    // moves it to whatever the user's state calls for.
                    ChangeToMovementState(CompanionMovementState.Idle);
                }
            }
        }

        /// <summary>
        /// The movement of DC based on _destination with acceleration, collisions with obstacles and air friction
        /// </summary>
        void Move()
        {
            _tempVelocity = Vector2.zero;
            _distanceWithDestination = Vector2.Distance(_destination, this.transform.position);

            if (DriveGunUser.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Falling)
            {
                _timerFalling += Time.deltaTime;
            }
            else if (_timerFalling != 0)
            {
                _timerFalling = 0;
            }

            // Inside _MIN_DISTANCE (0.3) no new push is added, and friction alone slows the
            // companion to rest.
            if (_distanceWithDestination > _MIN_DISTANCE)
            {
                _tempVelocity = (_destination - (Vector2) transform.position).normalized;

                if (_distanceWithDestination > _MAX_DISTANCE_HIGH_VELOCITY)
                {
                    // Each speed tier is capped by the remaining distance, so the push shrinks on
                    // the final approach. For example, 0.25 units out at low velocity 0.1 gives a
                    // push of 0.1.
                    _tempVelocity *= Mathf.Min(_veryHighVelocity, Vector2.Distance(_destination, this.transform.position));
                }
                else if (_distanceWithDestination > _MAX_DISTANCE_LOW_VELOCITY
                    || _movementState == CompanionMovementState.StayClose
                    || _timerFalling > _MIN_TIME_FALLING
                    || DriveGunUser.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Sliding
                    || DriveGunUser.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.LedgeHanging
                    || DriveGunUser.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.PrepareHiding
                    || DriveGunUser.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Hiding
                    )
                {
                    _tempVelocity *= Mathf.Min(_highVelocity, Vector2.Distance(_destination, this.transform.position));
                }
                else if (_movementState == CompanionMovementState.Idle || _movementState == CompanionMovementState.Twirl)
                {
                    _tempVelocity *= Mathf.Min(_idleVelocity, Vector2.Distance(_destination, this.transform.position));
                }
                else
                {
                    _tempVelocity *= Mathf.Min(_lowVelocity, Vector2.Distance(_destination, this.transform.position));
                }
            }

            // Velocity builds up across frames. Friction just after removes _airFrictionFactor of
            // it each frame, so at 0.5 the steady speed is about equal to the per-frame push.
            _velocity += _tempVelocity;

            // Granular collision system
            _velocity = CheckCollisions(_velocity, _movementState == CompanionMovementState.Hidden);
            _velocity = AddAirFriction(_velocity);
            transform.Translate(_velocity * Time.deltaTime);

            CheckTeleporting();
        }

        /// <summary>
        /// Add the air friction to the velocity
        /// </summary>
        /// <param name="velocity"> The current velocity </param>
        Vector2 AddAirFriction(Vector2 velocity)
        {
            // This is velocity * (1 - factor). A factor of 0 keeps all the speed and 1 stops the
            // companion each frame.
            return velocity + velocity * -_airFrictionFactor;
        }

        /// <summary>
        /// Check the collisions with the barrier obstacle or the enemy
        /// </summary>
        /// <param name="velocity"> The current velocity </param>
        /// <param name="hide"> If is in hidding state </param>
        Vector2 CheckCollisions(Vector2 velocity, bool hide)
        {
            // The rays start at the edge of _companionSize, so their distance is the gap to the
            // nearest obstacle. Only a gap under _MIN_DISTANCE_OBSTACLES (0.8) counts as blocked.
            _rayUp    = Physics2D.Raycast(transform.position + Vector3.up    * (_companionSize.y / 2), Vector2.up,    300f, _obstacleMask);
            _rayDown  = Physics2D.Raycast(transform.position + Vector3.down  * (_companionSize.y / 2), Vector2.down,  300f, _obstacleMask);
            _rayLeft  = Physics2D.Raycast(transform.position + Vector3.left  * (_companionSize.x / 2), Vector2.left,  300f, _obstacleMask);
            _rayRight = Physics2D.Raycast(transform.position + Vector3.right * (_companionSize.x / 2), Vector2.right, 300f, _obstacleMask);

            // This is cleared every call, so the Hidden and Twirl states only ever see the hits
            // from the last Move. States that skip Move keep a stale value.
            _directionCollisionLastFrame = Vector2.zero;

            _obstacleUp    = _rayUp    && _rayUp.distance       < _MIN_DISTANCE_OBSTACLES;
            _obstacleDown  = _rayDown  && _rayDown.distance     < _MIN_DISTANCE_OBSTACLES;
            _obstacleLeft  = _rayLeft  && _rayLeft.distance     < _MIN_DISTANCE_OBSTACLES;
            _obstacleRight = _rayRight && _rayRight.distance    < _MIN_DISTANCE_OBSTACLES;

            // Prevents go through th collider of the obstacle
            if (_obstacleUp && velocity.y > 0)
            {
                velocity = new Vector2(velocity.x, 0);
                _directionCollisionLastFrame = new Vector2(_directionCollisionLastFrame.x, 1);
            }
            // When hidden, downward motion stops only when the down ray starts inside or on the
            // floor, at distance 0. This lets the companion sink all the way to the ground.
            if (((_obstacleDown && velocity.y < 0) && !hide) || ((_rayDown && _rayDown.distance <= 0 && velocity.y < 0) && hide))
            {
                velocity = new Vector2(velocity.x, 0);
                _directionCollisionLastFrame = new Vector2(_directionCollisionLastFrame.x, -1);
            }
            if (_obstacleLeft && velocity.x < 0)
            {
                velocity = new Vector2(0, velocity.y);
                _directionCollisionLastFrame = new Vector2(-1, _directionCollisionLastFrame.y);
            }

            if (_obstacleRight && velocity.x > 0)
            {
                velocity = new Vector2(0, velocity.y);
                _directionCollisionLastFrame = new Vector2(1, _directionCollisionLastFrame.y);
            }

            return velocity;
        }

        /// <summary>
        /// Check if the companion needs to teleport based on the distance with the character and the collisions
        /// </summary>
        void CheckTeleporting()
        {
            // Time builds only while the user is at least 5 units away and the nearby obstacle
            // lies on the dominant axis toward the user. Any frame without that resets the timer
            // and clears _canTeleport.
            if (_distanceWithCharacter >= _TELEPORTING_MIN_DISTANCE)
            {
                if (Mathf.Abs(DriveGun.Character.transform.position.x - transform.position.x) > Mathf.Abs(DriveGun.Character.transform.position.y - transform.position.y))
                {
                    if (DriveGun.Character.transform.position.x - transform.position.x > 0 && _obstacleRight)
                    {
                        _collisionTimer += Time.deltaTime;
                    }
                    else if (DriveGun.Character.transform.position.x - transform.position.x < 0 && _obstacleLeft)
                    {
                        _collisionTimer += Time.deltaTime;
                    }
                    else
                    {
                        if (_collisionTimer > 0)
                        {
                            _collisionTimer = 0;
                        }

                        if (_canTeleport)
                        {
                            _canTeleport = false;
                        }
                    }
                }
                else
                {
                    if (DriveGun.Character.transform.position.y - transform.position.y > 0 && _obstacleUp)
                    {
                        _collisionTimer += Time.deltaTime;
                    }
                    else if (DriveGun.Character.transform.position.y - transform.position.y < 0 && _obstacleDown)
                    {
                        _collisionTimer += Time.deltaTime;
                    }
                    else
                    {
                        if (_collisionTimer > 0)
                        {
                            _collisionTimer = 0;
                        }

                        if (_canTeleport)
                        {
                            _canTeleport = false;
                        }
                    }
                }
            }
            else
            {
                if (_collisionTimer > 0)
                {
                    _collisionTimer = 0;
                }

                if (_canTeleport)
                {
                    _canTeleport = false;
                }
            }

            // After more than 5 s of being blocked, _canTeleport is set, and the next
            // CheckMovementState starts Teleporting.
            if (_collisionTimer > _COLLISION_TIME_BEFORE_TELEPORTING && !_canTeleport)
            {
                _canTeleport = true;
            }
        }

        /// <summary>
        /// Cheks if the companion is on camera
        /// </summary>
        bool IsOnCamera()
        {
            _isOnCameraNormalization = _mainCamera.WorldToViewportPoint(this.transform.position);
            // The viewport runs from 0 to 1. The 0.5 offset lets the companion count as on camera
            // up to half a screen past each edge.
            if (_isOnCameraNormalization.x >= -_CAMERA_BOUNDARIES_OFFSET && _isOnCameraNormalization.x <= 1 + _CAMERA_BOUNDARIES_OFFSET
                && _isOnCameraNormalization.y >= -_CAMERA_BOUNDARIES_OFFSET && _isOnCameraNormalization.y <= 1 + _CAMERA_BOUNDARIES_OFFSET)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        #endregion

        #region ON EVENT

        /// <summary>
        /// On character observation event
        /// </summary>
        /// <param name="eventType"></param>
        public void OnMMEvent(GameEvents.CharacterObservationEvent eventType)
        {
            // Only observations of this companion's user that come from an enemy not already
            // tracked start the look effect.
            if (eventType.ObservedUUID.Equals(DriveGunUser.CharacterID) && CheckAndUpdateEnemiesUUID(eventType.ObserverUUID))
            {
                _enemyPosition = eventType.ObserverPosition;
                CompanionVfx.StartCharacterObservedCharacters();
                ChangeToRotationState(CompanionRotationState.LookEnemy);
            }
        }

        /// <summary>
        /// <para> Functio that check the uuid of the enemy that observed the companion and add it to the list</para>
        /// <para> Updates the list of enemies enemies</para>
        /// </summary>
        /// <param name="uuid"> The uuid of the enemy </param>
        bool CheckAndUpdateEnemiesUUID(string uuid)
        {
            // Check if the enemy has shot the companion before using the uuid
            for (int i = 0; i < _enemyUUIDs.Count; i++)
            {
                // An enemy already in the list only gets its frame refreshed and returns false, so
                // OnMMEvent restarts the look effects only when a new observer appears. An enemy
                // that keeps watching is never re-announced until it has been silent long enough
                // for Update to drop it.
                if (_enemyUUIDs[i].EnemyUUID == uuid)
                {
                    _enemyObserver = _enemyUUIDs[i];
                    _enemyObserver.frame = Time.frameCount;
                    // EnemyObserver is a struct, so the list holds copies. The changed copy has to
                    // be written back into the list, or the frame update is lost.
                    _enemyUUIDs[i] = _enemyObserver;

                    return false;
                }
            }

            // If is the first time the enemy shot the companion create the EnemyObserver and add it to the list
            _enemyObserver.EnemyUUID = uuid;
            _enemyObserver.frame = Time.frameCount;
            _enemyUUIDs.Add(_enemyObserver);
            return true;
        }

        #endregion

        void OnDrawGizmos()
        {
            if (!_debugging) return;

            Gizmos.color = Color.blue;
            Gizmos.DrawSphere(_destination, 0.1f);
        }

        public enum CompanionMode
        {
            Normal = 0,
            Script = 1,
        }

        public enum CompanionMovementState
        {
            Idle = 0,
            Follow = 1,
            Hanging = 2,
            Hidden = 3,
            StayClose = 4,
            DeathUser = 5,
            Twirl = 6,
            Teleporting = 7,
        }

        public enum CompanionRotationState
        {
            Normal = 0,
            LookEnemy = 1,
            Twirl = 2,
            Lock = 3,
        }

        public struct EnemyObserver
        {
            public string EnemyUUID;
            public int frame;
        }
    }
}
