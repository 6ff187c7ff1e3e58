/*
 * Runs the second half of a final cutscene as coroutines. PlaySevenInCapsule walks Seven to a stop
 * point beside the capsule, plays the jump-in, drops the drive gun, then waits for the player to
 * hold a button without a break before a light bullet bursts from Seven's eye bone and Seven is
 * set dead. It starts PlayCompanion, which polls four shared flags that only PlaySevenInCapsule
 * sets, so the companion's flight, aiming and halo flashes follow Seven's stage.
 * PlayBulletFromSevenToInjector hides the script-driven bullet, hands over to the Animator, and
 * waits on Animator states, the Part 1 capsule and the flag that WakeUpI0b sets.
 */
using System.Collections;
using System.Collections.Generic;
using Cinemachine;
using UnityEngine;
using static SelveRa.EvbeLia.AnimationStructs;
using static SelveRa.EvbeLia.InputStatus;
using DG.Tweening;
using Spine.Unity;
using FMODUnity;
using UniSense;
using System.Linq;

namespace SelveRa.EvbeLia
{
    /// <summary>
    /// Holds the Inspector references and the flags that couple the two cutscene coroutines. The
    /// flags are reset at the start of PlaySevenInCapsule, not in Awake, so each run of that
    /// coroutine starts from false.
    /// </summary>
    public class LV5EFinalCutscenePart2 : MonoBehaviour
    {
        /// <summary>
        /// The Animator whose Bullet and Core layers PlayBulletFromSevenToInjector polls by state
        /// name. It must contain the triggers, layers and states named in the animator constants
        /// below, or those waits never end.
        /// </summary>
        [SerializeField] private Animator _animator;
        [Header("Seven and I0b")]

        [SerializeField][Min(0)] private float _sevenWalkVelocity = 2;
        /// <summary>
        /// Used only by PlayBulletFromSevenToInjector, to remove the capsule together with Seven
        /// and then to poll whether the capsule has closed.
        /// </summary>
        [SerializeField] private LV5EFinalCutscenePart1 _cutscenePart1;
        /// <summary>
        /// Distance to the right of _capsule where Seven stops walking. The companion's hover point
        /// uses the same offset. Example: a capsule at x = 10 gives a stop x of 13.2.
        /// </summary>
        [SerializeField] private float _capsuleSevenOffsetX = 3.2f;

        [Header("Capsule")]

        [SerializeField] private Transform _capsule;
        /// <summary>
        /// Spine skeleton that PlayBulletFromSevenToInjector switches to the wake-up clip once and
        /// then back to the looping floating clip.
        /// </summary>
        [SerializeField] private SkeletonAnimation _i0b;
        [SerializeField] private AnimationReferenceAsset _i0bFloatingAnimation;
        [SerializeField] private AnimationReferenceAsset _i0bFloatingWakeUpAnimation;

        [Header("Companion")]

        [SerializeField] private AnimationCurve _companionMovementCurve = new AnimationCurve();
        /// <summary>
        /// Sprites that PlayLigthBulletFlash fades in and back out once, at the moment the bullet
        /// leaves Seven.
        /// </summary>
        [SerializeField] private List<SpriteRenderer> _lightBulletFlashSprites = new List<SpriteRenderer>();
        [SerializeField] private float _lightBulletFlashDuration = 0.75f;

        [Header("Light bullet")]

        [SerializeField] private GameObject _lightBulletAnimatorPivot;
        /// <summary>
        /// Bullet object moved by code in step 5 of PlaySevenInCapsule. It is deactivated when
        /// PlayBulletFromSevenToInjector hands over to the Animator bullet.
        /// </summary>
        [SerializeField] private GameObject _lightBulletPivotScript;
        /// <summary>
        /// Light whose intensity is tweened up to the flash peak and then back to 1 when the bullet
        /// leaves Seven.
        /// </summary>
        [SerializeField] private UnityEngine.Experimental.Rendering.Universal.Light2D _lightBulletLight2DScript;

        /// <summary>
        /// Fades in and out together with _releaseTutorialSprites: in when Seven is in the capsule,
        /// out after the bullet leaves.
        /// </summary>
        [SerializeField] private TMPro.TextMeshPro _releaseTutorialText;

        [Header("Tutorial")]

        [SerializeField] private List<SpriteRenderer> _releaseTutorialSprites = new List<SpriteRenderer>();

        [Header("Sounds")]

        [EventRef]
        public string _sacrificingSound;
        /// <summary>
        /// Its instance is created in Awake and started once, when a hold reaches
        /// _SEVEN_RELEASE_TIME.
        /// </summary>
        [EventRef]
        public string _sacrificeCompleteSound;
        /// <summary>
        /// Played as a fire-and-forget one-shot at Seven's position when the jump begins.
        /// </summary>
        [EventRef]
        public string _jumpingInCapsuleSound;

        /// <summary>
        /// The Awake instance is used to read the event length and its first playback state. During
        /// a hold the field is replaced by a fresh, started instance each time the sound is not
        /// starting or playing.
        /// </summary>
        private FMOD.Studio.EventInstance _sacrificingSoundInstance;
        /// <summary>
        /// Created once in Awake and started once per run, at the start of step 5.
        /// </summary>
        private FMOD.Studio.EventInstance _sacrificeCompleteSoundInstance;

        /// <summary>
        /// SEVEN animation requests.
        /// </summary>
        AnimationRequest _sevenJumpOnCapsuleAnimationRequest = new AnimationRequest(CharacterStatus.CharacterAnimationStates.JumpOnCapsule, false, 0f, 1f, 0.2f, 1f, false, true);
        AnimationRequest _sevenExtractLightAnimationRequest = new AnimationRequest(CharacterStatus.CharacterAnimationStates.ExtractLight, false);
        AnimationRequest _sevenDeadInCapsuleAnimationRequest = new AnimationRequest(CharacterStatus.CharacterAnimationStates.DeadInCapsule, false);
        AnimationRequest _sevenInCapsuleIdleAnimationRequest = new AnimationRequest(CharacterStatus.CharacterAnimationStates.IdleInCapsule, true);
        AnimationRequest _walkForwardAnimationRequest = new AnimationRequest(CharacterStatus.CharacterAnimationStates.WalkForward, true);
        /// <summary>
        /// Added right after the jump request in the OVERRIDE_HIGH_1 track's list, so the Empty
        /// state follows the jump on that track.
        /// </summary>
        AnimationRequest _emptyAnimationRequest = new AnimationRequest(CharacterStatus.CharacterAnimationStates.Empty, true, 0f, 1f, 0.2f, 1f, true, true);
        AnimationRequest _idleAnimationRequest = new AnimationRequest(CharacterStatus.CharacterAnimationStates.Idle, true);

        /// <summary>
        /// COMPANION const variables.
        /// </summary>
        private const float _COMPANION_MAX_ROTATION_ANGLE_PER_SECOND = 180.0f;
        /// <summary>
        /// Added to the stop point beside the capsule to give the companion's hover destination.
        /// Example: a capsule at (10, 0) gives (13.2, 5).
        /// </summary>
        private readonly Vector3 _COMPANION_OFFSET_OVER_SEVEN = new Vector3(0, 5, 0);
        private const float _COMPANION_DELAY_ON_START = 0.2f;
        /// <summary>
        /// Final radius of the companion's swing. swingDistance is tweened from 0 up to this over 1
        /// second, and the leave phase tweens it back to 0.
        /// </summary>
        private const float _COMPANION_SWING_FACTOR = 0.1f;
        private const float _COMPANION_MOVE_TO_CAPSULE_TIME = 2.0f;
        private const float _COMPANION_WATCH_CAPSULE_TIME = 0.5f;
        private const float _COMPANION_FLASH_TIME = 0.15f;
        /// <summary>
        /// Loop count for the Yoyo halo fades. With 2 loops a halo fades out and back in once,
        /// taking 2 × 0.15 = 0.3 s. The doubled count of 4 does it twice, taking 0.6 s.
        /// </summary>
        private const int _COMPANION_NUMBER_FLASH_ON_DELAY = 2;
        private const float _COMPANION_FLASH_DELAY = 1.0f;
        private const float _COMPANION_LEAVE_MOVEMENT_TIME = 2.0f;
        /// <summary>
        /// Seconds the companion keeps aiming at Seven's eye after Seven dies, before it flies back
        /// to the capsule.
        /// </summary>
        private const float _COMPANION_DELAY_BEFORE_LEAVE = 12.0f;
        /// <summary>
        /// COMPANION flags.
        /// </summary>
        bool _sevenJumpingInCapsule = false;
        /// <summary>
        /// Set once the full jump wait ends. PlayCompanion then leaves its eye-tracking swing loop
        /// and starts reacting to the release.
        /// </summary>
        bool _sevenInCapsule = false;
        /// <summary>
        /// True only while a hold is under way in the release window. Each early release sets it
        /// back to false, and PlayCompanion uses it to choose between a short flash and a double
        /// flash.
        /// </summary>
        bool _sevenReleasingItsLight = false;
        /// <summary>
        /// Set last, after the bullet leaves. It ends PlayCompanion's flash loop and starts its
        /// leave countdown.
        /// </summary>
        bool _sevenDeadInCapsule = false;

        /// <summary>
        /// Part 2 const variables.
        /// </summary>
        private const float _SEVEN_RELEASE_TIME = 6.85f;
        /// <summary>
        /// Whole jump wait. The drive gun drops after 3 s, and the remaining 7.5 − 3 = 4.5 s are
        /// waited afterwards.
        /// </summary>
        private const float _SEVEN_JUMP_ANIMATION_DURATION = 7.5f;
        private const float _SEVEN_DROP_DRIVEGUN_DELAY = 3f;
        private const float _BULLET_FROM_SEVEN_FLASH_DURATION = 0.1f;
        private const float _BULLET_FROM_SEVEN_FLASH_MAX_INTENSITY = 6.0f;
        /// <summary>
        /// Local position, relative to this object, that the bullet slides to after leaving the
        /// eye, over _BULLET_FROM_SEVEN_SHIFT_TIME seconds.
        /// </summary>
        private readonly Vector3 _BULLET_FROM_SEVEN_START_ANIMATION_POSITION = new Vector3(-2.0f, -15.0f, 0);
        private const float _BULLET_FROM_SEVEN_SHIFT_TIME = 2.0f;
        private const float _SEVEN_DIES_FINAL_TIME = 1.4f;
        /// <summary>
        /// Seconds the one-shot wake-up clip plays before the looping floating clip is restored.
        /// </summary>
        private const float _I0B_WAKE_UP_TIME = 3.6f;
        /// <summary>
        /// Part 2 animator constants.
        /// </summary>
        private const string _ANIMATOR_TRIGGER_BULLET_FROM_SEVEN = "BulletFromSeven";
        private const string _ANIMATOR_TRIGGER_BULLET_TO_INJECTOR = "BulletToInjector";
        private const string _ANIMATOR_TRIGGER_ROTATE_CORE = "RotateCore";
        /// <summary>
        /// Layer names are resolved with GetLayerIndex on every poll, so they must match the
        /// Animator's layer names exactly.
        /// </summary>
        private const string _ANIMATOR_LAYER_BULLET = "Bullet";
        private const string _ANIMATOR_LAYER_CORE = "Core";
        /// <summary>
        /// Compared with IsName against the current state of a layer. A state that is never reached
        /// keeps the matching wait loop running forever.
        /// </summary>
        private const string _ANIMATOR_STATE_BULLET_IDLE = "BulletIdle1";
        private const string _ANIMATOR_STATE_FINISH = "Finish";
        /// <summary>
        /// Part 2 flags.
        /// </summary>
        bool _wakeUpI0b = false;


        #region Private Methods


        /// <summary>
        /// PlaySevenInCapsule reads the event length from the sacrificing instance, so these
        /// instances must exist before that coroutine runs.
        /// </summary>
        private void Awake()
        {
            _sacrificingSoundInstance = RuntimeManager.CreateInstance(_sacrificingSound);
            _sacrificeCompleteSoundInstance = RuntimeManager.CreateInstance(_sacrificeCompleteSound);
        }


        private void Start()
        {
            // Keeps the Animator bullet hidden until PlayBulletFromSevenToInjector activates it.
            _lightBulletAnimatorPivot.SetActive(false);
        }

        #endregion Private Methods


        #region Public Methods

        /// <summary>
        /// Play Seven entering in the capsule.
        /// </summary>
        /// <param name="seven">Seven protagonist.</param>
        /// <param name="input">Subsystem that manage player's input.</param>
        /// <returns>Coroutine enumerator.</returns>
        public IEnumerator PlaySevenInCapsule(Character seven, CharacterInputController input)
        {
            /// 0. Reset cutscene state.
            SkeletonUtilityBone sevenEye = default;
            // The flags are cleared before PlayCompanion starts, because that coroutine reads them
            // from its first frame.
            _sevenJumpingInCapsule = false;
            _sevenInCapsule = false;
            _sevenReleasingItsLight = false;
            _sevenDeadInCapsule = false;
            // Seven's equipment must be a DriveGunEquipment. Otherwise the `as` cast gives null,
            // and the GetCompanion call below throws.
            DriveGunEquipment seven_drive_gun_equipment = seven.GetEquipment() as DriveGunEquipment;
            FMOD.Studio.EventDescription soundDescription;
            // getLength reports the event length in milliseconds. That value later sets the
            // restart position in proportion to hold progress.
            _sacrificingSoundInstance.getDescription(out soundDescription);
            soundDescription.getLength(out int soundLength);

            /// 1. Start Companion sequence.
            StartCoroutine(PlayCompanion(seven, seven_drive_gun_equipment.GetCompanion()));
            // Get seven eye.
            foreach (SkeletonUtilityBone skeletonUtilityBone in seven.GetComponentsInChildren<SkeletonUtilityBone>())
            {
                // Keeps the last child bone whose name equals OverridableBones.EYE. If none
                // matches, sevenEye stays null, and step 5 throws when it reads
                // sevenEye.transform.
                if (skeletonUtilityBone.name.Equals(OverridableBones.EYE))
                {
                    sevenEye = skeletonUtilityBone;
                }
            }

            /// 2. Move Seven to Capsule
            if (seven.transform.position.x < _capsule.position.x + _capsuleSevenOffsetX)
            {
                // Seven is left of the stop point, so it walks right. The walk request is re-added
                // and aiming is cancelled on every frame of the walk.
                seven.SetFlipScriptMode(-1);
                // The loop ends on the first frame past the target, so Seven can overshoot by one
                // frame's step: 2 × 0.016 ≈ 0.03 units at 60 fps.
                while (seven.transform.position.x < _capsule.position.x + _capsuleSevenOffsetX)
                {
                    seven.NextAnimationDictionary[(int)AnimationConstants.Tracks.BASE].Add(_walkForwardAnimationRequest);
                    seven.transform.position += Vector3.right * _sevenWalkVelocity * Time.deltaTime;
                    seven.StopAimThisFrame();
                    yield return null;
                }
            }
            else
            {
                // Mirror branch: Seven starts at or right of the stop point and walks left until
                // it reaches it.
                seven.SetFlipScriptMode(1);
                while (seven.transform.position.x > _capsule.position.x + _capsuleSevenOffsetX)
                {
                    seven.NextAnimationDictionary[(int)AnimationConstants.Tracks.BASE].Add(_walkForwardAnimationRequest);
                    seven.transform.position += Vector3.left * _sevenWalkVelocity * Time.deltaTime;
                    seven.StopAimThisFrame();
                    yield return null;
                }
            }

            /// 3. Jump on capsule.
            seven.SetFlipScriptMode(-1);
            // Drops any queued walk requests, idles the base track, and queues the jump followed
            // by Empty on the high override track.
            seven.NextAnimationDictionary[(int)AnimationConstants.Tracks.BASE].Clear();
            seven.NextAnimationDictionary[(int)AnimationConstants.Tracks.BASE].Add(_idleAnimationRequest);
            seven.NextAnimationDictionary[(int)AnimationConstants.Tracks.OVERRIDE_HIGH_1].Add(_sevenJumpOnCapsuleAnimationRequest);
            seven.NextAnimationDictionary[(int)AnimationConstants.Tracks.OVERRIDE_HIGH_1].Add(_emptyAnimationRequest);
            // Set before the jump wait so that PlayCompanion leaves its pre-jump swing loop as
            // soon as the jump starts.
            _sevenJumpingInCapsule = true;
            RuntimeManager.PlayOneShot(this._jumpingInCapsuleSound, seven.transform.position);
            // Waits 3 s into the jump animation before the drive gun is dropped.
            yield return new WaitForSeconds(_SEVEN_DROP_DRIVEGUN_DELAY);
            // Drop Drive gun.
            CharacterBoneController driveGunSocketBoneController;
            // The drop only happens when the left-hand IK bone is overridden. Otherwise the gun
            // stays where it is, but the cutscene timing carries on unchanged.
            if (seven.GetComponent<CharacterAnimationController>().OverridenBones.TryGetValue(OverridableBones.LEFT_HAND_IK, out driveGunSocketBoneController))
            {
                seven_drive_gun_equipment.GetComponent<DriveGunVisualEffects>().UnsetSecondHand(driveGunSocketBoneController);
                // The gun is reparented to the capsule and moved to 0.1 units above Seven's y with
                // z at 0, over 0.2 s taken from _COMPANION_DELAY_ON_START. In parallel it rotates
                // to −180° around z in 0.1 s.
                seven_drive_gun_equipment.transform.SetParent(_capsule);
                seven_drive_gun_equipment.transform.DOMove(
                    new Vector3(
                        seven_drive_gun_equipment.transform.position.x,
                        seven.transform.position.y + 0.1f,
                        0
                    ),
                    _COMPANION_DELAY_ON_START
                );
                seven_drive_gun_equipment.transform.DORotate(new Vector3(0, 0, -180), 0.1f);
            }
            // Wait for the rest of the animation.
            yield return new WaitForSeconds(_SEVEN_JUMP_ANIMATION_DURATION - (_SEVEN_DROP_DRIVEGUN_DELAY));


            /// 4. Seven enters in the capsule and set dialogues.
            seven.NextAnimationDictionary[(int)AnimationConstants.Tracks.OVERRIDE_HIGH_1].Add(_sevenInCapsuleIdleAnimationRequest);
            // Both the override and base tracks get the in-capsule idle, so nothing left over on
            // the base track plays under it.
            seven.NextAnimationDictionary[(int)AnimationConstants.Tracks.BASE].Clear();
            seven.NextAnimationDictionary[(int)AnimationConstants.Tracks.BASE].Add(_sevenInCapsuleIdleAnimationRequest);
            // Set only after the idle requests are queued. PlayCompanion switches to watching the
            // release from this point.
            _sevenInCapsule = true;

            // Shows the hold-to-release prompt, fading each sprite and the text in over 0.5 s.
            _releaseTutorialSprites.ForEach((_releaseTutorialSprite) => _releaseTutorialSprite.DOFade(1.0f, 0.5f));
            _releaseTutorialText.DOFade(1.0f, 0.5f);

            // The timer grows only while the button is held and drops to 0 on any release, so
            // success needs an unbroken 6.85 s hold. soundStillTimer is a 0.5 s cooldown after a
            // release: input is ignored during it, and a still-playing sacrificing sound is
            // stopped with a fadeout.
            float _sevenEmotionsTimer = 0;
            float soundStillTimer = 0;
            /// 4.2 Show panel of instructions to sacrifice.
            while (_sevenEmotionsTimer < _SEVEN_RELEASE_TIME)
            {
                _sacrificingSoundInstance.getPlaybackState(out FMOD.Studio.PLAYBACK_STATE playbackState);

                // The cooldown branch is tested first, so pressing the button during the 0.5 s
                // after a release has no effect.
                if (soundStillTimer > 0.0f)
                {
                    soundStillTimer -= Time.deltaTime;
                    if (playbackState == FMOD.Studio.PLAYBACK_STATE.PLAYING)
                    {
                        _sacrificingSoundInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                    }
                }
                /// 4.3. While the player holds the button, advance its release sequence.
                else if (input.EquipmentButton2 == InputButtonStatus.Pressed)
                {
                    // Only on the first pressed frame of a hold: the extract-light clip replaces
                    // the idle, and a vibration wave lasting the full release time starts.
                    if (!_sevenReleasingItsLight)
                    {
                        seven.NextAnimationDictionary[(int)AnimationConstants.Tracks.OVERRIDE_HIGH_1].Clear();
                        seven.NextAnimationDictionary[(int)AnimationConstants.Tracks.OVERRIDE_HIGH_1].Add(_sevenExtractLightAnimationRequest);
                        _sevenReleasingItsLight = true;
                        InputDeviceManager.Instance.DeviceFXManager.StartVibrationWave(VibrationWaveType.NormalIncrease, VibrationPriority.Cutscene, _SEVEN_RELEASE_TIME, 1.0f);
                    }

                    _sevenEmotionsTimer += Time.deltaTime;
                    // The sound restarts whenever it is not starting or playing, jumping to the
                    // point that matches hold progress. Example: for a 4000 ms event, a hold at
                    // 5.48 s gives Lerp(0, 4000, 0.8) = 3200 ms.
                    switch (playbackState)
                    {
                        case FMOD.Studio.PLAYBACK_STATE.STARTING:
                        case FMOD.Studio.PLAYBACK_STATE.PLAYING:
                            break;
                        default:
                            _sacrificingSoundInstance = RuntimeManager.CreateInstance(this._sacrificingSound);
                            _sacrificingSoundInstance.start();
                            _sacrificingSoundInstance.setTimelinePosition((int)Mathf.Lerp(0, soundLength, _sevenEmotionsTimer / _SEVEN_RELEASE_TIME));
                            break;
                    }
                }
                else if (_sevenEmotionsTimer > 0)
                {
                    // Letting go before completion throws away all progress. The `> 0` test makes
                    // this block run once per release, not on every idle frame.
                    _sevenEmotionsTimer = 0;
                    /// Set the animation back to normal if player has left the button before _SEVEN_RELEASE_TIME seconds.
                    seven.NextAnimationDictionary[(int)AnimationConstants.Tracks.OVERRIDE_HIGH_1].Clear();
                    seven.NextAnimationDictionary[(int)AnimationConstants.Tracks.OVERRIDE_HIGH_1].Add(_sevenInCapsuleIdleAnimationRequest);
                    _sevenReleasingItsLight = false;
                    // Starts the 0.5 s cooldown that fades the sound out and ignores input.
                    soundStillTimer = 0.5f;
                    InputDeviceManager.Instance.DeviceFXManager.ResetVibration();
                }
                yield return null;
            }

            /// 5. Animate light bullet escape from seven.
            _sacrificeCompleteSoundInstance.start();
            // The script bullet is parented to the eye bone at local zero, so it appears at
            // Seven's eye, and its world rotation is cleared.
            _lightBulletPivotScript.SetActive(true);
            _lightBulletPivotScript.transform.SetParent(sevenEye.transform);
            _lightBulletPivotScript.transform.localPosition = Vector3.zero;
            _lightBulletPivotScript.transform.rotation = Quaternion.identity;
            // Raises the light to the peak intensity of 6 over 0.1 s, while the sprite flash and a
            // vibration pulse run alongside.
            DOTween.To(() => _lightBulletLight2DScript.intensity, x => _lightBulletLight2DScript.intensity = x, _BULLET_FROM_SEVEN_FLASH_MAX_INTENSITY, _BULLET_FROM_SEVEN_FLASH_DURATION);
            StartCoroutine(PlayLigthBulletFlash(_lightBulletFlashDuration));
            InputDeviceManager.Instance.DeviceFXManager.StartVibrationPulse(VibrationPulseType.MidFineImpact, VibrationPriority.Cutscene, 1f);
            yield return new WaitForSeconds(_BULLET_FROM_SEVEN_FLASH_DURATION);
            // After the peak, the intensity eases back to 1. SetParent keeps the world position by
            // default, so the slide to the local start position begins from where the eye was.
            DOTween.To(() => _lightBulletLight2DScript.intensity, x => _lightBulletLight2DScript.intensity = x, 1.0f, _BULLET_FROM_SEVEN_FLASH_DURATION);
            _lightBulletPivotScript.transform.SetParent(transform);
            _lightBulletPivotScript.transform.DOLocalMove(_BULLET_FROM_SEVEN_START_ANIMATION_POSITION, _BULLET_FROM_SEVEN_SHIFT_TIME);

            /// 6. Wait for Seven death.
            yield return new WaitForSeconds(_SEVEN_DIES_FINAL_TIME);

            // Runs 1.4 s after the flash. The prompt fades out and Seven's dead-in-capsule clip
            // replaces the extract clip.
            _releaseTutorialSprites.ForEach((_releaseTutorialSprite) => _releaseTutorialSprite.DOFade(0.0f, 0.5f));
            _releaseTutorialText.DOFade(0.0f, 0.5f);

            seven.NextAnimationDictionary[(int)AnimationConstants.Tracks.OVERRIDE_HIGH_1].Clear();
            seven.NextAnimationDictionary[(int)AnimationConstants.Tracks.OVERRIDE_HIGH_1].Add(_sevenDeadInCapsuleAnimationRequest);
            // The final flag ends PlayCompanion's flash loop. This coroutine returns one frame
            // later without waiting for the companion or the bullet tweens.
            _sevenDeadInCapsule = true;
            yield return null;
        }

        #endregion Public Methods

        /// <summary>
        /// Plays companion sequence.
        /// </summary>
        private IEnumerator PlayCompanion(Character seven, DriveGunCompanion companion)
        {
            /// 0. Get components.
            SkeletonUtilityBone sevenEye = default;
            // Same eye-bone lookup as in PlaySevenInCapsule. This coroutine aims at that bone from
            // the jump onwards.
            foreach (SkeletonUtilityBone skeletonUtilityBone in seven.GetComponentsInChildren<SkeletonUtilityBone>())
            {
                if (skeletonUtilityBone.name.Equals(OverridableBones.EYE))
                {
                    sevenEye = skeletonUtilityBone;
                }
            }
            // Inner and outer halo sprites whose alpha is faded and flashed throughout this
            // coroutine.
            SpriteRenderer innerDonut = companion.CompanionVfx.GetInnerHaloLight();
            SpriteRenderer outerDonut = companion.CompanionVfx.GetOuterHaloLight();

            /// 1. Move Seven to Capsule
            while (seven.transform.position.x < _capsule.position.x)
            {
                // Waits until Seven's x reaches the capsule's x, not the stop point. If Seven
                // starts at or right of the capsule, the flight begins at once.
                yield return null;
            }

            /// 2. Jump to capsule.
            companion.ChangeToMode(DriveGunCompanion.CompanionMode.Script);
            // After the switch to Script mode and a 0.2 s pause, the companion flies to its hover
            // point above Seven's stop point.
            yield return new WaitForSeconds(_COMPANION_DELAY_ON_START);
            float rotationToCapsuleRotation;
            // A point 2.5 units above the capsule pivot, used only as the aim target during the
            // flight.
            Vector3 capsuleCenter = _capsule.transform.position + (Vector3.up * 2.5f);
            Vector3 destination = _capsule.position + (Vector3.right * _capsuleSevenOffsetX) + _COMPANION_OFFSET_OVER_SEVEN;

            // The movement follows the Inspector curve. The halo fades are delayed by 0.2 s, so
            // they finish 0.2 s after the movement ends.
            Tween movementTween = companion.transform.DOMove(destination, _COMPANION_MOVE_TO_CAPSULE_TIME).SetEase(_companionMovementCurve);
            Tween innerDonutTween = innerDonut.DOFade(1.0f, _COMPANION_MOVE_TO_CAPSULE_TIME).SetDelay(_COMPANION_DELAY_ON_START);
            Tween outerDonutTween = outerDonut.DOFade(1.0f, _COMPANION_MOVE_TO_CAPSULE_TIME).SetDelay(_COMPANION_DELAY_ON_START);

            while (movementTween.IsPlaying() == true)
            {
                // acos(dx / distance) gives 0 to 180 degrees and is negated when the target is
                // below, which yields a signed z angle. Example: a target straight below gives dx
                // = 0, so 90 becomes −90.
                rotationToCapsuleRotation = Mathf.Acos((capsuleCenter.x - companion.transform.position.x) / Vector2.Distance(capsuleCenter, companion.transform.position)) * Mathf.Rad2Deg;
                if (capsuleCenter.y - companion.transform.position.y < 0)
                {
                    rotationToCapsuleRotation *= -1;
                }
                // Differences larger than one frame's allowance are stepped with MoveTowardsAngle;
                // smaller ones snap straight to the target angle.
                if (Mathf.Abs(Mathf.DeltaAngle(companion.transform.rotation.eulerAngles.z, rotationToCapsuleRotation)) > _COMPANION_MAX_ROTATION_ANGLE_PER_SECOND * Time.deltaTime)
                {
                    rotationToCapsuleRotation = Mathf.MoveTowardsAngle(companion.transform.rotation.eulerAngles.z, rotationToCapsuleRotation, _COMPANION_MAX_ROTATION_ANGLE_PER_SECOND * Time.deltaTime);
                }
                companion.transform.rotation = Quaternion.Euler(0, 0, rotationToCapsuleRotation);
                yield return null;
            }
            // The loop above stops once the movement tween ends, but the delayed halo fades still
            // need up to 0.2 s more.
            yield return innerDonutTween.WaitForCompletion();
            yield return outerDonutTween.WaitForCompletion();

            /// 3 Companion watch capsule and flashes when seven goes there.
            float swingAngle = 0;
            // The tween writes through the closure into this coroutine's local, so the swing
            // radius grows from 0 to 0.1 over 1 s while the loops below read it.
            float swingDistance = 0;
            DOTween.To(
                () => swingDistance,
                x => swingDistance = x,
                _COMPANION_SWING_FACTOR,
                1.0f
            );

            /// 3.1. Swing movement while Seven is not in the capsule.
            if (!_sevenInCapsule)
            {
                float timer = 0;
                // Only when Seven is not yet in the capsule does the companion swing for 0.5 s
                // before waiting on the jump flag.
                while (timer < _COMPANION_WATCH_CAPSULE_TIME)
                {
                    // Offset = (sin a, sin(a + 45°)) × radius, which traces a slanted loop around
                    // the destination. swingAngle advances 1° per frame, so a full loop takes 360
                    // frames, about 6 s at 60 fps.
                    companion.transform.position = destination - new Vector3(
                        Mathf.Sin(Mathf.Deg2Rad * swingAngle) * swingDistance,
                        Mathf.Sin(Mathf.Deg2Rad * (swingAngle + 45)) * swingDistance,
                        0
                    );
                    swingAngle++;
                    if (swingAngle > 360)
                    {
                        swingAngle -= 360;
                    }
                    timer += Time.deltaTime;
                    yield return null;
                }
            }

            /// 3.1. Swing movement until Seven jumps on the capsule.
            while (!_sevenJumpingInCapsule)
            {
                // Keeps swinging in place, without turning, until PlaySevenInCapsule raises the
                // jump flag.
                companion.transform.position = destination - new Vector3(
                    Mathf.Sin(Mathf.Deg2Rad * swingAngle) * swingDistance,
                    Mathf.Sin(Mathf.Deg2Rad * (swingAngle + 45)) * swingDistance,
                    0
                );
                swingAngle++;
                if (swingAngle > 360)
                {
                    swingAngle -= 360;
                }
                yield return null;
            }

            // During the jump the companion turns toward Seven's eye each frame, with the same
            // rate cap, while it keeps swinging.
            while (!_sevenInCapsule)
            {
                rotationToCapsuleRotation = Mathf.Acos((sevenEye.transform.position.x - companion.transform.position.x) / Vector2.Distance(sevenEye.transform.position, companion.transform.position)) * Mathf.Rad2Deg;
                if (sevenEye.transform.position.y - companion.transform.position.y < 0)
                {
                    rotationToCapsuleRotation *= -1;
                }
                if (Mathf.Abs(Mathf.DeltaAngle(companion.transform.rotation.eulerAngles.z, rotationToCapsuleRotation)) > _COMPANION_MAX_ROTATION_ANGLE_PER_SECOND * Time.deltaTime)
                {
                    rotationToCapsuleRotation = Mathf.MoveTowardsAngle(companion.transform.rotation.eulerAngles.z, rotationToCapsuleRotation, _COMPANION_MAX_ROTATION_ANGLE_PER_SECOND * Time.deltaTime);
                }
                companion.transform.rotation = Quaternion.Euler(0, 0, rotationToCapsuleRotation);

                /// 3.1. Swing movement while Seven doesnt enter the capsule.
                companion.transform.position = destination - new Vector3(
                    Mathf.Sin(Mathf.Deg2Rad * swingAngle) * swingDistance,
                    Mathf.Sin(Mathf.Deg2Rad * (swingAngle + 45)) * swingDistance,
                    0
                );
                swingAngle++;
                if (swingAngle > 360)
                {
                    swingAngle -= 360;
                }

                yield return null;
            }

            /// 3.2 stop donuts and companion, and flash donuts when Seven rises the light.
            if (innerDonutTween != null)
            {
                // Kills any unfinished halo fades without completing them, then brings both halos
                // fully in over 0.3 s.
                innerDonutTween.Kill(false);
            }
            if (outerDonutTween != null)
            {
                outerDonutTween.Kill(false);
            }
            innerDonutTween = innerDonut.DOFade(1.0f, 0.3f);
            outerDonutTween = outerDonut.DOFade(1.0f, 0.3f);


            // While a hold is under way, a short out-and-in flash fires once holding has lasted
            // over 1 s. Since timerFlashes is not reset during the hold, flashes then repeat back
            // to back. After a release with counted time, a double flash plays and the timer
            // resets.
            float timerFlashes = 0;
            while (!_sevenDeadInCapsule)
            {
                if (_sevenReleasingItsLight == true)
                {
                    if (timerFlashes > 1.0f && !innerDonutTween.IsPlaying() && !outerDonutTween.IsPlaying())
                    {
                        innerDonutTween = innerDonut.DOFade(0, _COMPANION_FLASH_TIME).SetLoops(_COMPANION_NUMBER_FLASH_ON_DELAY, LoopType.Yoyo);
                        outerDonutTween = outerDonut.DOFade(0, _COMPANION_FLASH_TIME).SetLoops(_COMPANION_NUMBER_FLASH_ON_DELAY, LoopType.Yoyo);
                    }
                    else
                    {
                        timerFlashes += Time.deltaTime;
                    }
                }
                else
                {
                    if (timerFlashes > 0 && !innerDonutTween.IsPlaying() && !outerDonutTween.IsPlaying())
                    {
                        innerDonutTween = innerDonut.DOFade(0, _COMPANION_FLASH_TIME).SetLoops(_COMPANION_NUMBER_FLASH_ON_DELAY * 2, LoopType.Yoyo);
                        outerDonutTween = outerDonut.DOFade(0, _COMPANION_FLASH_TIME).SetLoops(_COMPANION_NUMBER_FLASH_ON_DELAY * 2, LoopType.Yoyo);
                        timerFlashes = 0;
                    }
                }

                rotationToCapsuleRotation = Mathf.Acos((sevenEye.transform.position.x - companion.transform.position.x) / Vector2.Distance(sevenEye.transform.position, companion.transform.position)) * Mathf.Rad2Deg;
                if (sevenEye.transform.position.y - companion.transform.position.y < 0)
                {
                    rotationToCapsuleRotation *= -1;
                }
                if (Mathf.Abs(Mathf.DeltaAngle(companion.transform.rotation.eulerAngles.z, rotationToCapsuleRotation)) > _COMPANION_MAX_ROTATION_ANGLE_PER_SECOND * Time.deltaTime)
                {
                    rotationToCapsuleRotation = Mathf.MoveTowardsAngle(companion.transform.rotation.eulerAngles.z, rotationToCapsuleRotation, _COMPANION_MAX_ROTATION_ANGLE_PER_SECOND * Time.deltaTime);
                }
                companion.transform.rotation = Quaternion.Euler(0, 0, rotationToCapsuleRotation);
                /// 3.2. Swing movement while donuts are flashing.
                if (!innerDonutTween.IsPlaying() && !outerDonutTween.IsPlaying())
                {
                    companion.transform.position = destination - new Vector3(
                        Mathf.Sin(Mathf.Deg2Rad * swingAngle) * swingDistance,
                        Mathf.Sin(Mathf.Deg2Rad * (swingAngle + 45)) * swingDistance,
                        0
                    );
                    swingAngle++;
                    if (swingAngle > 360)
                    {
                        swingAngle -= 360;
                    }
                }

                yield return null;
            }
            // Lets any flash that is still running finish before the leave sequence starts.
            yield return innerDonutTween.WaitForCompletion();
            yield return outerDonutTween.WaitForCompletion();

            /// 4 Start leave movement.
            innerDonutTween = innerDonut.DOFade(0, _COMPANION_FLASH_TIME).SetLoops(_COMPANION_NUMBER_FLASH_ON_DELAY * 2, LoopType.Yoyo);
            outerDonutTween = outerDonut.DOFade(0, _COMPANION_FLASH_TIME).SetLoops(_COMPANION_NUMBER_FLASH_ON_DELAY * 2, LoopType.Yoyo);
            DOTween.To(
                () => swingDistance,
                x => swingDistance = x,
                0,
                1.0f
            );


            // Keeps aiming at Seven's eye for 12 s. The position offset in this loop uses the
            // fixed _COMPANION_SWING_FACTOR radius, not swingDistance.
            float timer2 = 0;
            while (timer2 < _COMPANION_DELAY_BEFORE_LEAVE)
            {
                rotationToCapsuleRotation = Mathf.Acos((sevenEye.transform.position.x - companion.transform.position.x) / Vector2.Distance(sevenEye.transform.position, companion.transform.position)) * Mathf.Rad2Deg;
                if (sevenEye.transform.position.y - companion.transform.position.y < 0)
                {
                    rotationToCapsuleRotation *= -1;
                }
                if (Mathf.Abs(Mathf.DeltaAngle(companion.transform.rotation.eulerAngles.z, rotationToCapsuleRotation)) > _COMPANION_MAX_ROTATION_ANGLE_PER_SECOND * Time.deltaTime)
                {
                    rotationToCapsuleRotation = Mathf.MoveTowardsAngle(companion.transform.rotation.eulerAngles.z, rotationToCapsuleRotation, _COMPANION_MAX_ROTATION_ANGLE_PER_SECOND * Time.deltaTime);
                }
                companion.transform.rotation = Quaternion.Euler(0, 0, rotationToCapsuleRotation);

                swingAngle++;
                if (swingAngle > 360)
                {
                    swingAngle -= 360;
                }
                companion.transform.position = destination - new Vector3(
                    Mathf.Sin(Mathf.Deg2Rad * swingAngle) * _COMPANION_SWING_FACTOR,
                    Mathf.Sin(Mathf.Deg2Rad * (swingAngle + 45)) * _COMPANION_SWING_FACTOR,
                    0
                );

                timer2 += Time.deltaTime;

                yield return null;
            }
            // Flies back to the capsule pivot over 2 s along the same Inspector curve.
            movementTween = companion.transform.DOMove(_capsule.position, _COMPANION_MOVE_TO_CAPSULE_TIME).SetEase(_companionMovementCurve);

            yield return innerDonutTween.WaitForCompletion();
            yield return outerDonutTween.WaitForCompletion();
            yield return movementTween.WaitForCompletion();

            // Control returns to Normal mode only after both halo tweens and the movement have
            // completed.
            companion.ChangeToMode(DriveGunCompanion.CompanionMode.Normal);

            yield return null;
        }

        /// <summary>
        /// Plays light bullet coming from seven animation and drops it into injector.
        /// </summary>
        /// <returns></returns>
        public IEnumerator PlayBulletFromSevenToInjector(Character seven)
        {
            // Cleared first so that a WakeUpI0b call from before this run cannot skip the wait
            // below.
            _wakeUpI0b = false;

            // Swaps the script-driven bullet for the Animator bullet before triggering its clip.
            _lightBulletPivotScript.SetActive(false);
            _lightBulletAnimatorPivot.SetActive(true);
            _animator.SetTrigger(_ANIMATOR_TRIGGER_BULLET_FROM_SEVEN);

            // Polls the Bullet layer every frame until its current state is BulletIdle1.
            while (!_animator.GetCurrentAnimatorStateInfo(_animator.GetLayerIndex(_ANIMATOR_LAYER_BULLET)).IsName(_ANIMATOR_STATE_BULLET_IDLE))
            {
                yield return null;
            }

            // Rotates the core, asks Part 1 to remove the capsule holding Seven, and waits until
            // that capsule reports closed.
            _animator.SetTrigger(_ANIMATOR_TRIGGER_ROTATE_CORE);
            // Wait for capsule to close.
            _cutscenePart1.RemoveCapsuleWithSeven(seven);
            while (!_cutscenePart1.IsCapsuleClosed())
            {
                yield return null;
            }


            // Waits for the Core layer to reach Finish, then sends the bullet toward the injector.
            while (!_animator.GetCurrentAnimatorStateInfo(_animator.GetLayerIndex(_ANIMATOR_LAYER_CORE)).IsName(_ANIMATOR_STATE_FINISH))
            {
                yield return null;
            }

            _animator.SetTrigger(_ANIMATOR_TRIGGER_BULLET_TO_INJECTOR);

            // Only WakeUpI0b sets this flag, so the coroutine stays parked here until something
            // calls it.
            while (!_wakeUpI0b)
            {
                yield return null;
            }

            // Plays the wake-up clip once, then restores the looping floating clip after 3.6 s.
            _i0b.loop = false;
            _i0b.AnimationName = _i0bFloatingWakeUpAnimation.name;
            yield return new WaitForSeconds(_I0B_WAKE_UP_TIME);
            _i0b.loop = true;
            _i0b.AnimationName = _i0bFloatingAnimation.name;

            // The coroutine ends only when the Bullet layer reaches Finish.
            while (!_animator.GetCurrentAnimatorStateInfo(_animator.GetLayerIndex(_ANIMATOR_LAYER_BULLET)).IsName(_ANIMATOR_STATE_FINISH))
            {
                yield return null;
            }
        }

        /// <summary>
        /// Flash light bullet sprites until time is completed.
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        private IEnumerator PlayLigthBulletFlash(float time)
        {
            // Each sprite fades to alpha 1 and back in one Yoyo cycle. For 0.75 s that is 0.375 s
            // up and 0.375 s down. During the same time, each sprite's world rotation is reset
            // every frame so it stays upright.
            float timer = 0.0f;
            foreach (SpriteRenderer spriteRenderer in _lightBulletFlashSprites)
            {
                spriteRenderer.DOFade(1.0f, time / 2).SetLoops(2, LoopType.Yoyo);
            }
            while (timer < time)
            {
                foreach (SpriteRenderer spriteRenderer in _lightBulletFlashSprites)
                {
                    spriteRenderer.transform.rotation = Quaternion.identity;
                }
                timer += Time.deltaTime;
                yield return null;
            }
        }

        /// <summary>
        /// Set to true wake up I0B flag.
        /// </summary>
        public void WakeUpI0b()
        {
            // The only setter of this flag, which releases PlayBulletFromSevenToInjector from its
            // wait before the i0b wake-up.
            _wakeUpI0b = true;
        }

        /// <summary>
        /// Disable light bullet escape animation.
        /// </summary>
        public void DisableLightBulletAnimator()
        {
            // Hides the Animator bullet, which Start also does.
            _lightBulletAnimatorPivot.SetActive(false);
        }
    }
}
