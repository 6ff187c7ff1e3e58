using System.Collections;
using System.Collections.Generic;
using MoreMountains.Tools;
using UnityEngine;

namespace SelveRa.EvbeLia
{
    /// <summary>
    /// The drive gun: the equipment that carries light bullets. Each usable frame it reads the
    /// character's aim and EquipmentButton1/2, casts a ray from the insertion point along the aim
    /// and keeps the first hit (GetCurrentHit). Holding button 1 on a container with light absorbs
    /// one bullet after the container's LightdriveTime; holding button 2 releases one into a
    /// container with room, or into a character, whose LightdriveAbility is then taken over.
    /// Holding both buttons with three bullets fires the alternative shot, which sends every
    /// bullet back to its source. Letting go of the button or losing the target interrupts the
    /// action.
    /// </summary>
    public class DriveGunEquipment : CharacterEquipment, LightBulletContainer, MMEventListener<GameEvents.SaveGame>
    {
        #region Variables
        /// <summary>
        /// Copied into _maxBullets at initialization; the save and SetMaxBullet can change the
        /// maximum later.
        /// </summary>
        [Header("Bullets")]
        [SerializeField][Range(0, 3)][Tooltip("The maximum of bullets the gun holds when it is created.")]
        private int _initialMaxBullets = 1;
        /// <summary>
        /// Capped by the maximum in ChargeStartBullets; these bullets have the gun itself as
        /// source.
        /// </summary>
        [SerializeField][Range(0, 3)][Tooltip("The bullets the gun creates for itself when it is charged (enemy guns).")]
        private int _bulletsOnStart = 0;
        [SerializeField] private LightBulletStatus.LightBulletType _bulletsType = LightBulletStatus.LightBulletType.Normal;
        /// <summary>
        /// Passed to every bullet the gun creates itself.
        /// </summary>
        [SerializeField][Min(0)] private float _bulletsWeakLightTimer = 10f;
        [SerializeField][Tooltip("The muzzle: the ray starts here and the bullets held are parented here.")]
        private Transform _insertionPoint = null;
        [SerializeField] private DonutManager _donutManager = null;

        [Header("Aim")]
        [SerializeField][Min(0)][Tooltip("The reach of the gun ray.")]
        private float _maxDistance = 20f;
        [SerializeField][Tooltip("The layers the ray stops on. Empty means ground, characters and light containers.")]
        private LayerMask _aimMask = 0;
        /// <summary>
        /// The min and middle values of each pair form a band passed to Character.SetAimPoint.
        /// Without an animation controller only the middle value is used, as the threshold for
        /// aiming.
        /// </summary>
        [SerializeField][Min(0)][Tooltip("Stick aim: below this length the character stops aiming.")]
        private float _minAimLength = 0.2f;
        [SerializeField][Min(0)][Tooltip("Stick aim: above this length the character starts aiming.")]
        private float _middleAimLength = 0.4f;
        [SerializeField][Min(0)][Tooltip("Point aim (mouse, AI): below this distance from the character it stops aiming.")]
        private float _minAimDistance = 0.5f;
        [SerializeField][Min(0)][Tooltip("Point aim (mouse, AI): above this distance from the character it starts aiming.")]
        private float _middleAimDistance = 1f;

        [Header("Hide")]
        [SerializeField][Min(0)][Tooltip("Holding hide this long sends the bullets back to their sources.")]
        private float _dischargeTime = 1f;

        [Header("Alternative fire")]
        [SerializeField] private DriveGunAlternativeFire _alternativeFire = null;
        [SerializeField][Min(0)][Tooltip("Time the character stays in the end animation after the explosion.")]
        private float _alternativeFireEndTime = 1.5f;

        [Header("Companion")]
        [SerializeField] private DriveGunCompanion _companionPrefab = null;

        /// <summary>
        /// The state of the gun. Absorb, Release and Control last while the matching lightdrive
        /// runs; Secure means the gun is not aimed.
        /// </summary>
        public MMStateMachine<DriveGunStatus.GunModes> GunMode { get; protected set; }

        /// <summary>
        /// When set, the alternative fire ends with the tired animation.
        /// </summary>
        public bool AlternativeFireTiredEndAnimation { get; set; }

        /// <summary>
        /// True while the character of this gun drives the character it took over last.
        /// </summary>
        public bool IsControllingSomeone
        {
            get
            {
                // The reference stays after control ends; the driver test makes this false once
                // control has been given back.
                return Character != null && _controlledLightdrive != null && _controlledLightdrive.CurrentDriver == Character;
            }
        }

        /// <summary>
        /// Equal to the highest maximum the range allows, so only a full gun of three can fire it.
        /// </summary>
        private const int _ALTERNATIVE_FIRE_BULLETS = 3;

        /// <summary>
        /// Order matters: without a donut order, the last bullet added is the next released.
        /// </summary>
        private List<LightBullet> _bullets = new List<LightBullet>();
        private int _maxBullets;

        private DriveGunVisualEffects _vfx;
        private DriveGunSoundEffects _sfx;
        private DriveGunCompanion _companion;
        private SpriteRenderer[] _sprites = new SpriteRenderer[0];
        private MeshRenderer[] _meshes = new MeshRenderer[0];

        // Input and aim of this frame
        private InputStatus.InputButtonStatus _button1;
        private InputStatus.InputButtonStatus _button2;
        private bool _aiming;
        private Vector2 _aimDirection;
        private Vector3 _aimsightPosition;
        private RaycastHit2D _currentHit;
        private LightContainerElement _aimedContainer;
        private LightdriveAbility _aimedLightdrive;
        /// <summary>
        /// Compared by reference, so the lock effect is started and stopped only when the target
        /// changes.
        /// </summary>
        private LightBulletContainer _lockedContainer;

        // The running absorb, release or control
        private LightContainerElement _processContainer;
        private LightdriveAbility _processLightdrive;
        private LightBullet _processBullet;
        private float _processTimer;
        private float _processDuration;
        /// <summary>
        /// Never holds UsingEquipment, so restoring it always leaves the gun's action.
        /// </summary>
        private CharacterStatus.CharacterActionStates _stateBeforeAction = CharacterStatus.CharacterActionStates.Idle;

        private LightdriveAbility _controlledLightdrive;

        /// <summary>
        /// Stays set until UnblockAlternativeFire or an instant reset.
        /// </summary>
        private bool _alternativeFireBlocked;
        private bool _alternativeFireExploded;
        private float _alternativeFireTimer;

        private Coroutine _dischargeCoroutine;

        private AnimationStructs.AnimationRequest _shootStartAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.ShootStart, false, 0, 1.0f, 0.2f, 1f, false, false);
        private AnimationStructs.AnimationRequest _shootIdleAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.ShootIdle, true, 0, 1.0f, 0.2f, 1f, true, false);
        private AnimationStructs.AnimationRequest _alternativeFireStartAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.AlternativeFireStart, false, 0, 1.0f, 0.2f, 1f, false, false);
        private AnimationStructs.AnimationRequest _alternativeFireIdleAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.AlternativeFireIdle, true, 0, 1.0f, 0.2f, 1f, true, false);
        private AnimationStructs.AnimationRequest _alternativeFireEndAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.AlternativeFireEnd, false, 0, 1.0f, 0.2f, 1f, false, false);
        private AnimationStructs.AnimationRequest _alternativeFireEndTiredAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.AlternativeFireEndTired, false, 0, 1.0f, 0.2f, 1f, false, false);
        private AnimationStructs.AnimationRequest _lightDriveControlStartAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.LightDriveControlStart, false, 0, 1.0f, 0.2f, 1f, false, false);
        private AnimationStructs.AnimationRequest _lightDriveControlIdleAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.LightDriveControlIdle, true, 0, 1.0f, 0.2f, 1f, false, false);
        private AnimationStructs.AnimationRequest _idleAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.Idle, true, 0, 1.0f, 0.2f, 1f, false, false);
        #endregion

        #region Initialization
        protected override void Initialization()
        {
            base.Initialization();

            GunMode = new MMStateMachine<DriveGunStatus.GunModes>(gameObject, true);
            // The machine starts on the first enum value (Absorb), so it is moved to Secure here.
            GunMode.ChangeState(DriveGunStatus.GunModes.Secure);

            // Any maximum read from a save replaces this later.
            _maxBullets = _initialMaxBullets;
            if (_insertionPoint == null)
            {
                _insertionPoint = transform;
            }
            if (_donutManager == null)
            {
                _donutManager = GetComponent<DonutManager>();
            }
            // The donuts answer the fail events sent with this id, the same id the visual effects
            // send.
            if (_donutManager != null)
            {
                _donutManager.SetContainerElement(EquipmentUUID);
            }
            _vfx = GetComponent<DriveGunVisualEffects>();
            _sfx = GetComponent<DriveGunSoundEffects>();
            if (_alternativeFire == null)
            {
                _alternativeFire = GetComponentInChildren<DriveGunAlternativeFire>(true);
            }
            // An empty mask in the inspector falls back to these layers.
            if (_aimMask.value == 0)
            {
                _aimMask = (1 << GameLayersAndTags.L_PLAYABLE_CHARACTER) | (1 << GameLayersAndTags.L_GROUND) |
                    (1 << GameLayersAndTags.L_LIGHT_CONTAINER) | (1 << GameLayersAndTags.L_AI_CHARACTER) |
                    (1 << GameLayersAndTags.L_CONTROLLED_CHARACTER) | (1 << GameLayersAndTags.L_LIGHT_CONTAINER_EMPTY) |
                    (1 << GameLayersAndTags.L_LIGHT_CONTAINER_FULL);
            }
            // Captured before any bullet is parented to the gun, so hiding the gun never hides a
            // bullet.
            _sprites = GetComponentsInChildren<SpriteRenderer>(true);
            _meshes = GetComponentsInChildren<MeshRenderer>(true);
        }

        /// <summary>
        /// Stops what the gun is doing and, when charged, tops the gun up to its starting bullets.
        /// Bullets already held are kept.
        /// </summary>
        public override void RestoreFromInitialization(bool chargeDriveGun)
        {
            base.RestoreFromInitialization(chargeDriveGun);
            // The character's action state is not restored here.
            StopCurrentAction(false);
            if (chargeDriveGun)
            {
                ChargeStartBullets();
            }
        }

        /// <summary>
        /// The player's gun takes its maximum and its bullets from the save.
        /// </summary>
        public override void OverrideLateInitialization(LevelSave save)
        {
            base.OverrideLateInitialization(save);
            // The action and the discharge are stopped while their bullets still exist; only then
            // are the bullets destroyed.
            StopCurrentAction(false);
            StopDischarge();
            DestroyAllBullets();

            // A saved maximum of zero or less keeps the current one.
            if (save.MaxGunCharge > 0)
            {
                _maxBullets = save.MaxGunCharge;
            }

            // Without a per-bullet list only the count is restored, as bullets with no source. In
            // both branches CreateBullet stops at the maximum, so saved bullets beyond it are
            // dropped.
            if (save.PlayerDriveGunCharges != null)
            {
                foreach (LevelSave.LightBulletInfo info in save.PlayerDriveGunCharges)
                {
                    LightBulletContainer source = null;
                    // An empty id is what the save writes for a bullet with no source. An id not
                    // found in the dictionary also leaves the source null.
                    if (LevelManager.Instance != null && info.SourceID != null && !info.SourceID.Equals(""))
                    {
                        LevelManager.Instance.LightBulletSourcesDictionary.TryGetValue(info.SourceID, out source);
                    }
                    CreateBullet(info.Type, source, info.MaxTimer);
                }
            }
            else
            {
                for (int i = 0; i < save.CurrentGunCharge; i++)
                {
                    CreateBullet(_bulletsType, null, _bulletsWeakLightTimer);
                }
            }

            if (Character != null)
            {
                // The companion goes with a maximum of two bullets or more.
                if (_maxBullets >= 2)
                {
                    InitializeCompanion();
                }
                else
                {
                    HideCompanion();
                }
            }
        }

        public override void BindCharacter(Character owner)
        {
            // Read before the base call: the setup below runs only the first time the gun is
            // bound.
            bool wasBound = _characterBound;
            base.BindCharacter(owner);
            if (wasBound)
            {
                return;
            }

            if (_vfx != null)
            {
                _vfx.BindCharacter(owner);
                if (_characterAnimationController != null && _characterAnimationController.OverridenBones != null &&
                    _characterAnimationController.OverridenBones.TryGetValue(OverridableBones.LEFT_HAND_IK, out CharacterBoneController hand))
                {
                    _vfx.SetSecondHand(hand);
                }
            }
            if (_alternativeFire == null)
            {
                _alternativeFire = owner.GetComponentInChildren<DriveGunAlternativeFire>(true);
            }
            // An existing companion is pointed at the new owner.
            if (_companion != null)
            {
                _companion.SetDriveGun(this);
                _companion.SetDriveGunUser(owner);
            }
        }

        /// <summary>
        /// Leaves the gun free to be bound again, as a pooled gun goes to another character.
        /// </summary>
        public override void UnbindCharacter()
        {
            base.UnbindCharacter();
            // A gun that was not bound has nothing to undo.
            if (!_characterBound)
            {
                return;
            }

            // This runs while Character is still set: StopCurrentAction does nothing without a
            // character.
            StopCurrentAction(false);
            StopDischarge();
            SetSecure();
            HideCompanion();

            if (_vfx != null)
            {
                _vfx.UnbindCharacter();
                if (_characterAnimationController != null && _characterAnimationController.OverridenBones != null &&
                    _characterAnimationController.OverridenBones.TryGetValue(OverridableBones.LEFT_HAND_IK, out CharacterBoneController hand))
                {
                    _vfx.UnsetSecondHand(hand);
                }
            }

            _controlledLightdrive = null;
            Character = null;
            _characterInputController = null;
            _characterAnimationController = null;
            _characterPhysicsController = null;
            _characterBound = false;
        }
        #endregion

        #region Every frame
        /// <summary>
        /// Called by the EquipmentAbility each frame the character may use the gun.
        /// </summary>
        public override void UseEquipment()
        {
            base.UseEquipment();
            if (!_characterBound || Character == null || _characterInputController == null)
            {
                return;
            }

            // The buttons are read once, so every branch this frame sees the same presses.
            _button1 = _characterInputController.EquipmentButton1;
            _button2 = _characterInputController.EquipmentButton2;

            // The aim goes first: the mode step below checks what is aimed at this frame.
            UpdateAim();

            switch (GunMode.CurrentState)
            {
                case DriveGunStatus.GunModes.AlternativeFire:
                    ProcessAlternativeFire();
                    break;
                case DriveGunStatus.GunModes.Absorb:
                case DriveGunStatus.GunModes.Release:
                case DriveGunStatus.GunModes.Control:
                    ProcessLightdrive();
                    break;
                default:
                    ProcessReady();
                    break;
            }

            // Runs after the mode step, so a switch to Secure this frame already hides the sight.
            UpdateAimsight();
        }

        /// <summary>
        /// Called each frame the character may not use the gun: whatever runs is interrupted and
        /// the gun is secured. The aim is left as it is, so scripts can set it.
        /// </summary>
        public override void ResetUsage()
        {
            base.ResetUsage();
            if (!_characterBound)
            {
                return;
            }
            StopCurrentAction(false);
            _currentHit = default;
            _aimedContainer = null;
            _aimedLightdrive = null;
            SetSecure();
        }

        public override void ResetEquipment(bool Instantly = false)
        {
            base.ResetEquipment(Instantly);
            StopCurrentAction(false);
            StopDischarge();

            if (Instantly)
            {
                // A reload rebuilds the level from the save, so the bullets held are dropped and
                // only the gun's own starting bullets come back.
                DestroyAllBullets();
                ChargeStartBullets();
                // An instant reset is the only place here that lifts the block, besides
                // UnblockAlternativeFire.
                _alternativeFireBlocked = false;
            }
            else
            {
                // A plain reset returns the bullets to their sources; bullets whose source is this
                // gun stay.
                ReleaseBulletsToSources();
            }

            _currentHit = default;
            _aimedContainer = null;
            _aimedLightdrive = null;
            SetSecure();
            if (_vfx != null)
            {
                _vfx.Reset();
            }
        }

        private void UpdateAim()
        {
            // Cleared each frame, so a target lost this frame is no longer aimed.
            _currentHit = default;
            _aimedContainer = null;
            _aimedLightdrive = null;

            Vector2 origin = _insertionPoint.position;
            Vector2 aimVector = Vector2.zero;
            Vector2 direction = Vector2.zero;
            float minLength;
            float middleLength;
            float reach = _maxDistance;

            if (_characterInputController.AimWithDirection())
            {
                // A stick gives a direction whose length says how far it is pushed.
                aimVector = _characterInputController.AimInput;
                // A centered stick normalizes to zero, and a zero direction never aims.
                direction = aimVector.normalized;
                minLength = _minAimLength;
                middleLength = _middleAimLength;
            }
            else
            {
                // The mouse and the AI give a point in the world; zero means no aim.
                minLength = _minAimDistance;
                middleLength = _middleAimDistance;
                if (!_characterInputController.KeyboardIdleAim && _characterInputController.AimInput != Vector2.zero)
                {
                    Vector2 point = _characterInputController.AimInput;
                    // The length is measured from the character, as SetAimPoint compares it with
                    // distances from the character, while the ray starts at the muzzle.
                    aimVector = point - (Vector2)Character.transform.position;
                    direction = (point - origin).normalized;
                    // Only the sight end point uses this: aiming at a point 5 units away with a
                    // reach of 20 puts the sight on the point when nothing is hit. The ray itself
                    // always goes to _maxDistance.
                    reach = Mathf.Min(_maxDistance, Vector2.Distance(point, origin));
                }
            }

            Character.SetAimPoint(minLength, middleLength, aimVector);

            if (_characterAnimationController != null)
            {
                // With an animation controller, its aim direction decides, and that applies the
                // band.
                _aiming = _characterAnimationController.AimDirection != 0;
            }
            else
            {
                _aiming = aimVector.magnitude > middleLength;
            }
            // A zero direction never aims, whatever the animation says.
            _aiming = _aiming && direction != Vector2.zero;
            _aimDirection = direction;

            if (!_aiming)
            {
                _aimsightPosition = transform.position;
                return;
            }

            _currentHit = CastRay(origin, direction);
            if (_currentHit)
            {
                _aimsightPosition = _currentHit.point;
                // A container wins: a hit under a container never yields a character target.
                _aimedContainer = _currentHit.collider.GetComponentInParent<LightContainerElement>();
                if (_aimedContainer == null)
                {
                    Character target = _currentHit.collider.GetComponentInParent<Character>();
                    // The gun's own character is never a target.
                    if (target != null && target != Character)
                    {
                        _aimedLightdrive = target.GetComponent<LightdriveAbility>();
                    }
                }
            }
            else
            {
                _aimsightPosition = origin + direction * reach;
            }
        }

        /// <summary>
        /// The nearest hit on the aim layers that is not the gun's own character.
        /// </summary>
        private RaycastHit2D CastRay(Vector2 origin, Vector2 direction)
        {
            RaycastHit2D nearest = default;
            float nearestDistance = float.PositiveInfinity;
            // Hits on the gun's own character are skipped, so the shooter never blocks its own
            // ray. With no hit the default result is returned, which tests false.
            foreach (RaycastHit2D hit in Physics2D.RaycastAll(origin, direction, _maxDistance, _aimMask))
            {
                if (!hit)
                {
                    continue;
                }
                Character owner = hit.collider.GetComponentInParent<Character>();
                if (owner != null && owner == Character)
                {
                    continue;
                }
                if (hit.distance < nearestDistance)
                {
                    nearest = hit;
                    nearestDistance = hit.distance;
                }
            }
            return nearest;
        }

        /// <summary>
        /// Aiming or secured, nothing running: a press starts an action.
        /// </summary>
        private void ProcessReady()
        {
            // Tested before the aim, so the alternative fire starts even when the gun is not
            // aimed.
            if (CanStartAlternativeFire())
            {
                StartAlternativeFire();
                return;
            }

            if (!_aiming)
            {
                SetSecure();
                return;
            }

            // The pullout plays only on the step from Secure to Aiming.
            if (GunMode.CurrentState == DriveGunStatus.GunModes.Secure)
            {
                if (_vfx != null)
                {
                    _vfx.StartPulloutAnimationCoroutine(_insertionPoint);
                    _vfx.SwitchOnLight();
                }
            }
            GunMode.ChangeState(DriveGunStatus.GunModes.Aiming);

            // When both buttons go down in the same frame and the alternative fire cannot start,
            // absorb wins.
            if (_button1 == InputStatus.InputButtonStatus.Down)
            {
                TryStartAbsorb();
            }
            else if (_button2 == InputStatus.InputButtonStatus.Down)
            {
                TryStartRelease();
            }
        }
        #endregion

        #region Absorb, release and control
        private void TryStartAbsorb()
        {
            LightContainerElement container = _aimedContainer;
            // Fails when the container holds no bullet or the gun is full.
            if (container == null || container.GetBullet() == null || _bullets.Count >= _maxBullets)
            {
                if (_vfx != null)
                {
                    _vfx.StartFailLightsight();
                }
                PlayFailSound();
                return;
            }

            _processContainer = container;
            _processLightdrive = null;
            _processBullet = container.GetBullet();
            _processTimer = 0f;
            _processDuration = container.LightdriveTime;

            // The mode is set before the container is told, since the container reads it.
            BeginAction(DriveGunStatus.GunModes.Absorb);
            container.StartLightdrive(this);
            StartLightdriveEffects(_processBullet, GetInsertionPoint(false), container.GetInsertionPoint(true), DriveGunStatus.GunModes.Absorb);
        }

        private void TryStartRelease()
        {
            LightBullet bullet = GetBullet();
            if (bullet == null)
            {
                // The fail effect answers whether it played; the sound goes only with it.
                if (_vfx != null && _vfx.StartFailNoBullet(Character.CharacterID))
                {
                    PlayFailSound();
                }
                return;
            }

            // A container with room takes priority over a character hit behind the same aim.
            if (_aimedContainer != null && _aimedContainer.BulletsCount < _aimedContainer.MaxBulletCount)
            {
                _processContainer = _aimedContainer;
                _processLightdrive = null;
                _processBullet = bullet;
                _processTimer = 0f;
                _processDuration = _aimedContainer.LightdriveTime;

                BeginAction(DriveGunStatus.GunModes.Release);
                _processContainer.StartLightdrive(this);
                StartLightdriveEffects(bullet, _processContainer.GetInsertionPoint(false), _processContainer.GetInsertionPoint(false), DriveGunStatus.GunModes.Release);
            }
            else if (_aimedLightdrive != null && CanControl(_aimedLightdrive))
            {
                _processContainer = null;
                _processLightdrive = _aimedLightdrive;
                _processBullet = bullet;
                _processTimer = 0f;
                _processDuration = _aimedLightdrive.LightdriveTime;

                BeginAction(DriveGunStatus.GunModes.Control);
                _processLightdrive.StartLightdrive(Character, this, _characterInputController.CharacterInputType);
                Transform target = _processLightdrive.GetInsertionPoint(true);
                StartLightdriveEffects(bullet, target, target, DriveGunStatus.GunModes.Control);

                if (IsPlayerInvolved(_processLightdrive))
                {
                    GameEvents.LightdriveEvent.Trigger(LightdriveEventStatus.LightdriveCompletionStatus.Ongoing, LightdriveEventStatus.LightdriveEventType.Control,
                        Character.gameObject.layer, _processDuration);
                }
            }
            else
            {
                if (_vfx != null && _vfx.StartFailWithBullet(Character.CharacterID))
                {
                    PlayFailSound();
                }
            }
        }

        /// <summary>
        /// A character can be taken over when it is alive, not already driven by this gun's
        /// character, and (for an AI gun) not of the same faction tag. A player that already holds
        /// a bullet refuses a new one, so it is not a target.
        /// </summary>
        private bool CanControl(LightdriveAbility lightdrive)
        {
            Character target = lightdrive.GetComponent<Character>();
            if (target == null || target == Character || !lightdrive.IsCharacterAlive())
            {
                return false;
            }
            if (lightdrive.CurrentDriver == Character || lightdrive.GetDriveGunUser() == Character)
            {
                return false;
            }
            // An AI gun does not take over characters sharing its tag; a player-driven gun may.
            if (!IsPlayerDriven(Character) && target.tag == Character.tag)
            {
                return false;
            }
            if (target.CompareTag(GameLayersAndTags.T_PLAYER) && lightdrive.GetBullet() != null)
            {
                return false;
            }
            return true;
        }

        private void ProcessLightdrive()
        {
            // The alternative fire cuts into a running lightdrive.
            if (CanStartAlternativeFire())
            {
                InterruptLightdrive(true);
                StartAlternativeFire();
                return;
            }

            if (!IsLightdriveStillValid())
            {
                InterruptLightdrive(true);
                return;
            }

            // A duration of zero completes on the first frame; 1.5 s at 60 frames per second takes
            // about 90 frames.
            _processTimer += Time.deltaTime;
            if (_processTimer >= _processDuration)
            {
                CompleteLightdrive();
            }
        }

        private bool IsLightdriveStillValid()
        {
            // Absorb is held on button 1; release and control on button 2.
            InputStatus.InputButtonStatus button = GunMode.CurrentState == DriveGunStatus.GunModes.Absorb ? _button1 : _button2;
            if (!IsHeld(button) || !_aiming)
            {
                return false;
            }

            switch (GunMode.CurrentState)
            {
                case DriveGunStatus.GunModes.Absorb:
                    // An absorb also stops when the gun fills up while it runs.
                    return _processContainer != null && _aimedContainer == _processContainer &&
                        _processContainer.GetBullet() != null && _bullets.Count < _maxBullets;
                case DriveGunStatus.GunModes.Release:
                    return _processContainer != null && _aimedContainer == _processContainer &&
                        _bullets.Contains(_processBullet) && _processContainer.BulletsCount < _processContainer.MaxBulletCount;
                case DriveGunStatus.GunModes.Control:
                    return _processLightdrive != null && _aimedLightdrive == _processLightdrive &&
                        _bullets.Contains(_processBullet) && _processLightdrive.IsCharacterAlive();
            }
            return false;
        }

        private void CompleteLightdrive()
        {
            DriveGunStatus.GunModes mode = GunMode.CurrentState;

            if (mode == DriveGunStatus.GunModes.Absorb)
            {
                LightContainerElement container = _processContainer;
                LightBullet bullet = container.GetBullet();
                // Taken before the bullet moves away from the container.
                Vector3 eventPosition = container.GetInsertionPoint(true).position;
                EndLightdriveEffects(bullet, GetInsertionPoint(false));
                bullet.ChangeOwnerAndMove(this);

                if (IsPlayerDriven(Character) && LevelManager.Instance != null)
                {
                    LevelManager.Instance.AddAbsorbedBulletsStats(1);
                }
                if (_companion != null && _companion.gameObject.activeSelf && _bullets.Count >= 2 && _companion.CompanionVfx != null)
                {
                    _companion.CompanionVfx.StartEffects(_bullets.Count >= 2, _bullets.Count >= 3);
                }
                GameEvents.DrivegunEventCompleted.Trigger(eventPosition);
                EndAction(true, true);
            }
            else if (mode == DriveGunStatus.GunModes.Release)
            {
                LightContainerElement container = _processContainer;
                Transform destination = container.GetInsertionPoint(false);
                EndLightdriveEffects(_processBullet, destination);
                _processBullet.ChangeOwnerAndMove(container);

                if (IsPlayerDriven(Character) && LevelManager.Instance != null)
                {
                    LevelManager.Instance.AddReleasedBulletsStats(1);
                }
                GameEvents.DrivegunEventCompleted.Trigger(destination.position);
                EndAction(true, true);
            }
            else if (mode == DriveGunStatus.GunModes.Control)
            {
                LightdriveAbility lightdrive = _processLightdrive;
                Character target = lightdrive.GetComponent<Character>();
                Transform destination = lightdrive.GetInsertionPoint(true);
                bool playerInvolved = IsPlayerInvolved(lightdrive);

                EndLightdriveEffects(_processBullet, destination);
                // The takeover of the LightdriveAbility completes once its bullet arrives.
                _processBullet.ChangeOwnerAndMove(lightdrive);
                _controlledLightdrive = lightdrive;

                if (playerInvolved)
                {
                    GameEvents.LightdriveEvent.Trigger(LightdriveEventStatus.LightdriveCompletionStatus.Completed, LightdriveEventStatus.LightdriveEventType.Control,
                        Character.gameObject.layer, _processDuration);
                }
                if (IsPlayerDriven(Character))
                {
                    // The camera the player leaves is stored: it comes back when control returns.
                    if (CameraManager.Instance != null)
                    {
                        CameraManager.Instance.StoreCurrentCameraInfo();
                    }
                    GameEvents.LightdriveDistanceEvent.Trigger(target.transform, Character.transform, lightdrive.MaxControlDistance);
                    if (LevelManager.Instance != null && !target.CompareTag(GameLayersAndTags.T_PLAYER))
                    {
                        LevelManager.Instance.AddControlledEnemiesStats(1);
                    }
                }
                GameEvents.DrivegunEventCompleted.Trigger(destination.position);

                // The action state is restored without the idle animation, since control
                // animations are requested below.
                EndAction(true, false);
                // The driver waits in Control mode until the controlled character gives control
                // back.
                Character.NextCharacterMode = CharacterStatus.CharacterModes.Control;
                // Only a playable character gets the control animations; any other driver idles.
                if (Character.gameObject.layer == GameLayersAndTags.L_PLAYABLE_CHARACTER)
                {
                    RequestBaseAnimation(_lightDriveControlStartAnimationRequest, _lightDriveControlIdleAnimationRequest);
                }
                else
                {
                    RequestBaseAnimation(_idleAnimationRequest);
                }
            }
        }

        /// <summary>
        /// Stops a running absorb, release or control. The containers are told while the mode
        /// still says which action stopped.
        /// </summary>
        private void InterruptLightdrive(bool restoreState)
        {
            // Read before EndAction moves the mode to Aiming.
            DriveGunStatus.GunModes mode = GunMode.CurrentState;
            if (mode == DriveGunStatus.GunModes.Absorb || mode == DriveGunStatus.GunModes.Release)
            {
                if (_processContainer != null)
                {
                    _processContainer.StopLightdrive(this);
                }
            }
            else if (mode == DriveGunStatus.GunModes.Control)
            {
                if (_processLightdrive != null)
                {
                    bool playerInvolved = IsPlayerInvolved(_processLightdrive);
                    _processLightdrive.StopLightdrive(this);
                    if (playerInvolved)
                    {
                        GameEvents.LightdriveEvent.Trigger(LightdriveEventStatus.LightdriveCompletionStatus.Interrupted, LightdriveEventStatus.LightdriveEventType.Control,
                            Character.gameObject.layer, _processDuration);
                    }
                }
                // Raised for every interrupted control, whether or not the player is involved.
                GameEvents.ControlProcessFailed.Trigger(Character.CharacterID);
            }
            else
            {
                // Nothing runs, so nothing is undone and EndAction is not called.
                return;
            }

            if (_vfx != null)
            {
                _vfx.StopLightdriveEffects(BulletEffects(_processBullet));
            }
            EndAction(restoreState, true);
        }

        private void BeginAction(DriveGunStatus.GunModes mode)
        {
            GunMode.ChangeState(mode);

            CharacterStatus.CharacterActionStates state = Character.CharacterActionState.CurrentState;
            // When the character is already UsingEquipment, Idle is stored instead, so restoring
            // never leaves it stuck in that state.
            _stateBeforeAction = state == CharacterStatus.CharacterActionStates.UsingEquipment ? CharacterStatus.CharacterActionStates.Idle : state;
            Character.NextCharacterState = CharacterStatus.CharacterActionStates.UsingEquipment;
            // The character stands still while using the gun; a flying one keeps its height.
            if (_characterPhysicsController != null && state != CharacterStatus.CharacterActionStates.Flying)
            {
                _characterPhysicsController.Velocity = new Vector2(0f, _characterPhysicsController.Velocity.y);
            }

            if (mode == DriveGunStatus.GunModes.AlternativeFire)
            {
                RequestBaseAnimation(_alternativeFireStartAnimationRequest, _alternativeFireIdleAnimationRequest);
            }
            else
            {
                RequestBaseAnimation(_shootStartAnimationRequest, _shootIdleAnimationRequest);
            }
        }

        /// <summary>
        /// Back to Aiming (or Secure). restoreState gives the character back the action state it
        /// had before; it is false when the character is leaving the usable states anyway.
        /// </summary>
        private void EndAction(bool restoreState, bool playIdle)
        {
            // Only the lightdrives end the shot sound; the alternative fire stops its own sounds.
            if (GunMode.CurrentState == DriveGunStatus.GunModes.Absorb ||
                GunMode.CurrentState == DriveGunStatus.GunModes.Release ||
                GunMode.CurrentState == DriveGunStatus.GunModes.Control)
            {
                if (_sfx != null && CameraManager.Instance != null)
                {
                    _sfx.EndShotEvent();
                }
            }

            _processContainer = null;
            _processLightdrive = null;
            _processBullet = null;
            _processTimer = 0f;
            _alternativeFireExploded = false;
            _alternativeFireTimer = 0f;

            // Always passes through Aiming, then to Secure when the gun is no longer aimed.
            GunMode.ChangeState(DriveGunStatus.GunModes.Aiming);
            if (!_aiming)
            {
                SetSecure();
            }

            if (restoreState && Character != null)
            {
                Character.NextCharacterState = _stateBeforeAction;
                if (playIdle)
                {
                    RequestBaseAnimation(_idleAnimationRequest);
                }
            }
        }

        /// <summary>
        /// Interrupts whatever runs: a lightdrive or an alternative fire still charging.
        /// </summary>
        private void StopCurrentAction(bool restoreState)
        {
            // Without a state machine or a character nothing can be running.
            if (GunMode == null || Character == null)
            {
                return;
            }
            if (GunMode.CurrentState == DriveGunStatus.GunModes.AlternativeFire)
            {
                // After the explosion the effects have run their course and are not reverted.
                if (!_alternativeFireExploded && _alternativeFire != null)
                {
                    _alternativeFire.RevertEffects();
                }
                if (_sfx != null)
                {
                    _sfx.StopAlternativeFirePreparation();
                }
                EndAction(restoreState, true);
            }
            else
            {
                InterruptLightdrive(restoreState);
            }
        }
        #endregion

        #region Alternative fire
        public void BlockAlternativeFire()
        {
            _alternativeFireBlocked = true;
            // A shot still charging is cancelled; one that has exploded ends normally.
            if (GunMode != null && GunMode.CurrentState == DriveGunStatus.GunModes.AlternativeFire && !_alternativeFireExploded)
            {
                StopCurrentAction(true);
            }
        }

        public void UnblockAlternativeFire()
        {
            _alternativeFireBlocked = false;
        }

        private bool CanStartAlternativeFire()
        {
            // Both buttons held and one of them just pressed: holding both from before the shot
            // does not fire again after it ends.
            return !_alternativeFireBlocked && _alternativeFire != null &&
                IsHeld(_button1) && IsHeld(_button2) &&
                (_button1 == InputStatus.InputButtonStatus.Down || _button2 == InputStatus.InputButtonStatus.Down) &&
                _bullets.Count >= _ALTERNATIVE_FIRE_BULLETS;
        }

        private void StartAlternativeFire()
        {
            // BeginAction sets the mode and the animations before the fire object is started.
            BeginAction(DriveGunStatus.GunModes.AlternativeFire);
            _alternativeFireExploded = false;
            _alternativeFireTimer = 0f;
            _alternativeFire.ActivateAlternativeFire();
            if (_sfx != null)
            {
                _sfx.PlayAlternativeFirePreparation();
            }
        }

        private void ProcessAlternativeFire()
        {
            // Two phases: charging until the fire object stops charging, then the end time after
            // the explosion.
            if (!_alternativeFireExploded)
            {
                // DriveGunAlternativeFire stops charging when it raises AlternativeFireExplosion.
                if (!_alternativeFire.IsCharging)
                {
                    ExplodeAlternativeFire();
                }
                else if (!IsHeld(_button1) || !IsHeld(_button2))
                {
                    _alternativeFire.RevertEffects();
                    if (_sfx != null)
                    {
                        _sfx.StopAlternativeFirePreparation();
                    }
                    EndAction(true, true);
                }
                return;
            }

            // With an end time of 1.5 s the character stays about 90 frames at 60 frames per
            // second.
            _alternativeFireTimer += Time.deltaTime;
            if (_alternativeFireTimer >= _alternativeFireEndTime)
            {
                EndAction(true, true);
            }
        }

        private void ExplodeAlternativeFire()
        {
            _alternativeFireExploded = true;
            _alternativeFireTimer = 0f;
            if (_sfx != null)
            {
                _sfx.StopAlternativeFirePreparation();
                _sfx.PlayAlternativeFireExplosion();
            }

            // The light is spent: every bullet goes back to where it came from.
            ReleaseBulletsToSources();

            if (IsPlayerDriven(Character) && LevelManager.Instance != null)
            {
                LevelManager.Instance.AddAlternativeFiresStats(1);
            }
            RequestBaseAnimation(AlternativeFireTiredEndAnimation ? _alternativeFireEndTiredAnimationRequest : _alternativeFireEndAnimationRequest);
        }
        #endregion

        #region Bullets
        public int GetCurrentBulletCount()
        {
            return _bullets.Count;
        }

        public int GetMaxBullet()
        {
            return _maxBullets;
        }

        /// <summary>
        /// Bullets over a lowered maximum go back to their sources.
        /// </summary>
        public void SetMaxBullet(int maxBullet)
        {
            // A negative maximum becomes zero.
            _maxBullets = Mathf.Max(0, maxBullet);
            // The newest go first: three bullets and a new maximum of one send back the last two.
            while (_bullets.Count > _maxBullets)
            {
                LightBullet bullet = _bullets[_bullets.Count - 1];
                RemoveLightBullet(bullet);
                bullet.ChangeOwnerAndMove(null);
            }
        }

        /// <summary>
        /// Creates a new bullet, with no source, inside the gun when there is room.
        /// </summary>
        public bool TryAddNewLightBullet()
        {
            if (_bullets.Count >= _maxBullets)
            {
                return false;
            }
            // Creation can still fail without a LevelManager or a pooled bullet.
            return CreateBullet(_bulletsType, null, _bulletsWeakLightTimer) != null;
        }

        public RaycastHit2D GetCurrentHit()
        {
            return _currentHit;
        }

        /// <summary>
        /// The bullet the gun releases next: the first of the donut row, or the last taken.
        /// </summary>
        public LightBullet GetBullet()
        {
            if (_bullets.Count == 0)
            {
                return null;
            }
            // The donut order is followed only when its first bullet is one this gun holds.
            if (_donutManager != null && _donutManager.GetNumberDonuts() > 0)
            {
                LightBullet first = _donutManager.GetBulletFollowingLogic(false);
                if (first != null && _bullets.Contains(first))
                {
                    return first;
                }
            }
            return _bullets[_bullets.Count - 1];
        }

        public bool TryAddLightBullet(LightBullet bullet)
        {
            // A bullet already held counts as success and is not added twice; null is refused.
            if (bullet == null || _bullets.Contains(bullet))
            {
                return bullet != null;
            }
            if (_bullets.Count >= _maxBullets)
            {
                return false;
            }
            AddLightBullet(bullet);
            return true;
        }

        /// <summary>
        /// Takes the next bullet out of the gun; null when it is empty.
        /// </summary>
        public LightBullet TryRemoveLightBullet()
        {
            LightBullet bullet = GetBullet();
            if (bullet != null)
            {
                RemoveLightBullet(bullet);
            }
            return bullet;
        }

        public bool TryRemoveLightBullet(LightBullet bullet)
        {
            if (bullet == null || !_bullets.Contains(bullet))
            {
                return false;
            }
            RemoveLightBullet(bullet);
            return true;
        }

        public bool ContainsBullet(LightBullet bullet)
        {
            return _bullets.Contains(bullet);
        }

        public Transform GetInsertionPoint(bool empty = true)
        {
            // The gun has one insertion point, whatever the argument.
            return _insertionPoint != null ? _insertionPoint : transform;
        }

        public string GetUUID()
        {
            // Never null.
            return EquipmentUUID ?? "";
        }

        /// <summary>
        /// The gun, seen as a container, shows no lock effect.
        /// </summary>
        public void SetAimLock() { }

        public void StopAimLock() { }

        public void SetChild(LightBullet bullet)
        {
            if (_donutManager != null)
            {
                _donutManager.SetChild(bullet);
            }
        }

        private void AddLightBullet(LightBullet bullet)
        {
            // Every change to the list goes through here or RemoveLightBullet, which keeps the
            // donuts and the weak light in step with it.
            _bullets.Add(bullet);
            if (_donutManager != null)
            {
                _donutManager.AddBulletFollowLogic(bullet);
            }
            UpdateWeakLight();
        }

        private void RemoveLightBullet(LightBullet bullet)
        {
            _bullets.Remove(bullet);
            if (_donutManager != null)
            {
                _donutManager.RemoveBulletFollowingLogic(bullet);
            }
            UpdateWeakLight();
        }

        private LightBullet CreateBullet(LightBulletStatus.LightBulletType type, LightBulletContainer source, float weakLightTimer)
        {
            // Null when there is no LevelManager, the gun is full or the pool gives nothing;
            // callers treat null as a stop.
            if (LevelManager.Instance == null || _bullets.Count >= _maxBullets)
            {
                return null;
            }
            GameObject newBullet = LevelManager.Instance.RequestObject(PooledTypes.Types.LightBullet, GetInsertionPoint(false));
            if (newBullet == null)
            {
                return null;
            }
            LightBullet bullet = newBullet.GetComponent<LightBullet>();
            bullet.SetLightBullet(type, source, this, weakLightTimer);
            AddLightBullet(bullet);
            return bullet;
        }

        /// <summary>
        /// Enemy guns carry light of their own: it has the gun as source, so it comes back here.
        /// </summary>
        private void ChargeStartBullets()
        {
            // Tops up to the smaller of the start count and the maximum: a start of 2 and a
            // maximum of 1 gives 1. Bullets already held count toward it.
            while (_bullets.Count < Mathf.Min(_bulletsOnStart, _maxBullets))
            {
                // A failed creation ends the loop, so it cannot spin forever.
                if (CreateBullet(_bulletsType, this, _bulletsWeakLightTimer) == null)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Sends every bullet back to its source (a bullet without one goes to the pool). Bullets
        /// whose source is this gun stay.
        /// </summary>
        private void ReleaseBulletsToSources()
        {
            // A copy is iterated, since moving a bullet may take it out of this list.
            foreach (LightBullet bullet in _bullets.ToArray())
            {
                // A destroyed bullet is only pruned from the list.
                if (bullet == null)
                {
                    _bullets.Remove(bullet);
                    continue;
                }
                if (bullet.OriginalSource != null && ReferenceEquals(bullet.OriginalSource, this))
                {
                    continue;
                }
                bullet.ChangeOwnerAndMove(null);
                // Removed here only when the move did not already take it out.
                if (_bullets.Contains(bullet))
                {
                    RemoveLightBullet(bullet);
                }
            }
        }

        private void DestroyAllBullets()
        {
            foreach (LightBullet bullet in _bullets.ToArray())
            {
                // The bullet leaves the list and the donuts before it is destroyed.
                RemoveLightBullet(bullet);
                if (bullet != null)
                {
                    bullet.ResetAndDestroy();
                }
            }
        }

        private void UpdateWeakLight()
        {
            if (_vfx == null)
            {
                return;
            }
            // One weak bullet is enough to show the weak look.
            bool weak = false;
            foreach (LightBullet bullet in _bullets)
            {
                if (bullet != null && bullet.Type == LightBulletStatus.LightBulletType.Weak)
                {
                    weak = true;
                }
            }
            _vfx.SetAimAnimationWeakLight(weak);
        }
        #endregion

        #region Companion
        public DriveGunCompanion GetCompanion()
        {
            return _companion != null ? _companion : null;
        }

        /// <summary>
        /// Creates the companion the first time, then shows it beside the character.
        /// </summary>
        public void InitializeCompanion()
        {
            if (Character == null)
            {
                return;
            }
            if (_companion == null)
            {
                if (_companionPrefab == null)
                {
                    return;
                }
                // Made once and then reused; hiding only deactivates it.
                _companion = Instantiate(_companionPrefab, Character.transform.position, Quaternion.identity);
            }
            _companion.SetDriveGun(this);
            _companion.SetDriveGunUser(Character);
            _companion.transform.position = Character.transform.position;
            // The switch-on sound plays only when the companion was hidden.
            if (!_companion.gameObject.activeSelf)
            {
                _companion.gameObject.SetActive(true);
                if (_sfx != null && CameraManager.Instance != null)
                {
                    _sfx.PlayCompanionSwitchOn(_companion.transform);
                }
            }
            _companion.Reset();
        }

        public void HideCompanion()
        {
            if (_companion == null || !_companion.gameObject.activeSelf)
            {
                return;
            }
            if (_sfx != null && CameraManager.Instance != null)
            {
                _sfx.PlayCompanionSwitchOff(_companion.transform);
            }
            _companion.gameObject.SetActive(false);
        }

        /// <summary>
        /// Puts a companion left behind (after the character's death, or a script) back into
        /// its normal following behaviour.
        /// </summary>
        public void FreeCompanion()
        {
            if (_companion == null || !_companion.gameObject.activeSelf)
            {
                return;
            }
            _companion.Reset();
            _companion.ChangeToMode(DriveGunCompanion.CompanionMode.Normal);
        }

        /// <summary>
        /// Moves the companion with the character, keeping its offset. Called before the
        /// character itself is moved to destination.
        /// </summary>
        public void TeleportCompanionWithCharacter(Vector3 destination)
        {
            if (_companion == null || !_companion.gameObject.activeSelf || Character == null)
            {
                return;
            }
            // The offset is taken before the character moves, which is why this must be called
            // first.
            Vector3 offset = _companion.transform.position - Character.transform.position;
            Vector3 position = destination + offset;
            // The companion keeps its own depth.
            position.z = _companion.transform.position.z;
            _companion.transform.position = position;
        }
        #endregion

        #region Graphics
        public override void DisableSprites()
        {
            SetRenderers(false);
        }

        public override void EnableSprite()
        {
            SetRenderers(true);
        }

        public override void SetEquipmentGraphics(bool active)
        {
            if (_vfx != null)
            {
                _vfx.SetEquipmentGraphics(active);
            }
        }

        private void SetRenderers(bool active)
        {
            foreach (SpriteRenderer sprite in _sprites)
            {
                if (sprite != null)
                {
                    sprite.enabled = active;
                }
            }
            foreach (MeshRenderer mesh in _meshes)
            {
                if (mesh != null)
                {
                    mesh.enabled = active;
                }
            }
        }

        private void SetSecure()
        {
            // The lock is dropped even when the gun is already secured.
            SetAimLock(null);
            if (GunMode == null || GunMode.CurrentState == DriveGunStatus.GunModes.Secure)
            {
                return;
            }
            GunMode.ChangeState(DriveGunStatus.GunModes.Secure);
            if (_vfx != null)
            {
                _vfx.StartSecureAnimationCoroutine(_insertionPoint);
                _vfx.SetAimsightEffect(transform.position, AnimationConstants.AimsightStatus.Invisible);
            }
        }

        private void UpdateAimsight()
        {
            if (!_aiming || GunMode.CurrentState == DriveGunStatus.GunModes.Secure)
            {
                SetAimLock(null);
                return;
            }

            LightBulletContainer target = null;
            AnimationConstants.AimsightStatus status = AnimationConstants.AimsightStatus.Unlocked;
            if (_aimedContainer != null)
            {
                target = _aimedContainer;
                // Machinery gets its own lock look.
                status = _aimedContainer is LightMachinery ? AnimationConstants.AimsightStatus.MachineryLocked : AnimationConstants.AimsightStatus.LightLocked;
            }
            else if (_aimedLightdrive != null)
            {
                target = _aimedLightdrive;
                status = AnimationConstants.AimsightStatus.EnemyLocked;
            }
            SetAimLock(target);

            if (_vfx != null)
            {
                _vfx.SetAimsightEffect(_aimsightPosition, status);
                _vfx.SetLightsightFlip(_aimsightPosition - _insertionPoint.position, Character.IsFlip());
            }
        }

        /// <summary>
        /// Keeps the lock effect on the container aimed at, and only on it.
        /// </summary>
        private void SetAimLock(LightBulletContainer target)
        {
            if (ReferenceEquals(target, _lockedContainer))
            {
                return;
            }
            // Equals(null) also catches a destroyed Unity object behind the interface, which a
            // plain null test misses.
            if (_lockedContainer != null && !_lockedContainer.Equals(null))
            {
                _lockedContainer.StopAimLock();
            }
            _lockedContainer = target;
            if (_lockedContainer != null)
            {
                _lockedContainer.SetAimLock();
            }
        }

        private void StartLightdriveEffects(LightBullet bullet, Transform to, Transform other, DriveGunStatus.GunModes mode)
        {
            if (_sfx != null && CameraManager.Instance != null)
            {
                _sfx.PlayShotEvent();
            }
            LightBulletVisualEffects bulletEffects = BulletEffects(bullet);
            if (_vfx != null && bulletEffects != null)
            {
                _vfx.StartLightdriveEffects(bulletEffects, to, other, _processDuration, mode);
            }
        }

        private void EndLightdriveEffects(LightBullet bullet, Transform to)
        {
            LightBulletVisualEffects bulletEffects = BulletEffects(bullet);
            if (_vfx == null)
            {
                return;
            }
            if (bulletEffects != null)
            {
                _vfx.StartEndLightdriveEffects(bulletEffects, to);
            }
            _vfx.StopLightdriveEffects(bulletEffects, true);
        }

        private static LightBulletVisualEffects BulletEffects(LightBullet bullet)
        {
            if (bullet == null)
            {
                return null;
            }
            return bullet.VisualEffects != null ? bullet.VisualEffects : bullet.GetComponent<LightBulletVisualEffects>();
        }

        private void PlayFailSound()
        {
            if (_sfx != null && CameraManager.Instance != null)
            {
                _sfx.PlayFailEvent();
            }
        }

        private void RequestBaseAnimation(params AnimationStructs.AnimationRequest[] requests)
        {
            if (Character == null || !Character.NextAnimationDictionary.TryGetValue((int)AnimationConstants.Tracks.BASE, out List<AnimationStructs.AnimationRequest> track))
            {
                return;
            }
            // Replaces the whole base track; the requests are queued in the order given, start
            // then loop.
            track.Clear();
            foreach (AnimationStructs.AnimationRequest request in requests)
            {
                track.Add(request);
            }
        }
        #endregion

        #region Messages
        public override CharacterMessages.AbilityMessages ReceiveMessage(CharacterAbility sender, CharacterMessages.AbilityMessages message)
        {
            switch (message)
            {
                case CharacterMessages.AbilityMessages.RequestUsable:
                    // The gun is usable only while it holds light.
                    return _bullets.Count > 0 ? CharacterMessages.AbilityMessages.Usable : CharacterMessages.AbilityMessages.NoAnswer;

                case CharacterMessages.AbilityMessages.EquipmentActionStatus:
                    if (GunMode.CurrentState == DriveGunStatus.GunModes.Absorb || GunMode.CurrentState == DriveGunStatus.GunModes.Release ||
                        GunMode.CurrentState == DriveGunStatus.GunModes.Control || GunMode.CurrentState == DriveGunStatus.GunModes.AlternativeFire)
                    {
                        return CharacterMessages.AbilityMessages.EquipmentShooting;
                    }
                    if (GunMode.CurrentState == DriveGunStatus.GunModes.Aiming && (_aimedContainer != null || _aimedLightdrive != null))
                    {
                        return CharacterMessages.AbilityMessages.EquipmentAimingElement;
                    }
                    return CharacterMessages.AbilityMessages.EquipmentNotInUse;

                case CharacterMessages.AbilityMessages.RequestHiding:
                    // A gun with light in it gives the character away, so it must discharge first.
                    return _bullets.Count > 0 ? CharacterMessages.AbilityMessages.BlockHiding : CharacterMessages.AbilityMessages.ApproveHiding;

                case CharacterMessages.AbilityMessages.RequestDischarge:
                    // One discharge at a time; a coroutine cannot start on an inactive object.
                    if (_dischargeCoroutine == null && isActiveAndEnabled)
                    {
                        _dischargeCoroutine = StartCoroutine(DischargeCoroutine());
                    }
                    return CharacterMessages.AbilityMessages.NoAnswer;

                case CharacterMessages.AbilityMessages.StopDischarge:
                    StopDischarge();
                    return CharacterMessages.AbilityMessages.NoAnswer;

                case CharacterMessages.AbilityMessages.InstantFree:
                    // This character is being taken over: whoever it drives is let go.
                    StopCurrentAction(false);
                    if (IsControllingSomeone)
                    {
                        LightBullet bullet = _controlledLightdrive.GetBullet();
                        if (bullet != null)
                        {
                            bullet.ChangeOwnerAndMove(null);
                        }
                    }
                    return CharacterMessages.AbilityMessages.NoAnswer;
            }
            return base.ReceiveMessage(sender, message);
        }

        private IEnumerator DischargeCoroutine()
        {
            float timer = 0f;
            // A discharge time of zero releases at once, without waiting a frame.
            while (timer < _dischargeTime)
            {
                timer += Time.deltaTime;
                yield return null;
            }
            ReleaseBulletsToSources();
            // The handle is cleared before the hide ability is told, so it can request a new
            // discharge.
            _dischargeCoroutine = null;

            if (Character != null)
            {
                HideAbility hideAbility = Character.GetComponent<HideAbility>();
                if (hideAbility != null)
                {
                    hideAbility.SendAbilityMessage(CharacterMessages.AbilityMessages.DischargeCompleted);
                }
            }
        }

        private void StopDischarge()
        {
            if (_dischargeCoroutine != null)
            {
                StopCoroutine(_dischargeCoroutine);
                _dischargeCoroutine = null;
            }
        }
        #endregion

        #region Helpers
        private static bool IsHeld(InputStatus.InputButtonStatus button)
        {
            return button == InputStatus.InputButtonStatus.Down || button == InputStatus.InputButtonStatus.Pressed;
        }

        /// <summary>
        /// The player or a character the player controls.
        /// </summary>
        private static bool IsPlayerDriven(Character character)
        {
            return character != null && (character.gameObject.layer == GameLayersAndTags.L_PLAYABLE_CHARACTER ||
                character.gameObject.layer == GameLayersAndTags.L_CONTROLLED_CHARACTER);
        }

        /// <summary>
        /// The control events are only for the screen: they are raised when the player drives the
        /// gun or is its target.
        /// </summary>
        private bool IsPlayerInvolved(LightdriveAbility target)
        {
            return IsPlayerDriven(Character) || target.gameObject.layer == GameLayersAndTags.L_PLAYABLE_CHARACTER;
        }

        private bool IsPlayer()
        {
            return Character != null && (Character.CompareTag(GameLayersAndTags.T_PLAYER) || Character.CompareTag(GameLayersAndTags.T_PLAYER_HIDDEN));
        }
        #endregion

        #region Events
        private void OnEnable()
        {
            this.MMEventStartListening<GameEvents.SaveGame>();
        }

        private void OnDisable()
        {
            this.MMEventStopListening<GameEvents.SaveGame>();
            // Disabling stops the coroutine anyway; clearing the handle lets a later request start
            // a new one.
            StopDischarge();
        }

        /// <summary>
        /// Only the player's gun is saved.
        /// </summary>
        public void OnMMEvent(GameEvents.SaveGame eventType)
        {
            if (!IsPlayer())
            {
                return;
            }
            // An empty path saves for any scene.
            if (eventType.PathScene != "" && !eventType.PathScene.Equals(Character.gameObject.scene.path))
            {
                return;
            }

            eventType.GameSave.MaxGunCharge = _maxBullets;
            // The count is written too, for a load that restores from the count alone.
            eventType.GameSave.CurrentGunCharge = _bullets.Count;
            List<LevelSave.LightBulletInfo> charges = new List<LevelSave.LightBulletInfo>();
            foreach (LightBullet bullet in _bullets)
            {
                LevelSave.LightBulletInfo info = new LevelSave.LightBulletInfo();
                // An empty id marks a bullet with no source.
                info.SourceID = bullet.OriginalSource != null && !bullet.OriginalSource.Equals(null) ? bullet.OriginalSource.GetUUID() : "";
                info.Type = bullet.Type;
                info.MaxTimer = bullet.WeaklightTime;
                charges.Add(info);
            }
            eventType.GameSave.PlayerDriveGunCharges = charges.ToArray();
        }
        #endregion
    }
}
