/*
 * Drives the main character's Spine skeleton from animation requests that other code queues per
 * track in the character's NextAnimationDictionary. Each ProcessAnimation call plays every request
 * whose state differs from what its track already shows. It maps states to serialized assets,
 * choosing NoGun variants when EquipmentAbility has no current equipment. It then decides whether
 * to mirror the skeleton on X and whether the aim bone overrides may stay active. The character's
 * CurrentAnimationStateDictionary and CurrentAnimationDictionary are shared state, written here
 * and by Spine event callbacks. Trigger colliders swap a few assets in and out, and an explosion
 * death replaces animation with tweened bones until ResetAnimations restores them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using Spine;
using Spine.Unity;
using DG.Tweening;

namespace SelveRa.EvbeLia
{
    /// <summary>
    /// EquipmentAbility is cached in Initialization. For many states, its CurrentEquipment decides
    /// between the armed asset and its NoGun counterpart.
    /// </summary>
    [RequireComponent(typeof(EquipmentAbility))]
    public class MainCharacterAnimationControllerV2 : CharacterAnimationController
    {
        #region VARIABLES

        /// <summary>
        /// Every request, flip, freeze and reset in this class acts on this skeleton's
        /// AnimationState, so it must be assigned in the inspector.
        /// </summary>
        [SerializeField, Header("Animations")]
        private SkeletonAnimation _skeletonAnimation;
        [SerializeField]
        private AnimationReferenceAsset _idle;
        /// <summary>
        /// NoGun fields replace their armed counterparts whenever the equipment ability reports no
        /// current equipment. The choice is made when the request is handled, so an animation
        /// already playing keeps the variant it started with.
        /// </summary>
        [SerializeField]
        private AnimationReferenceAsset _idleNoGun;
        [SerializeField]
        private AnimationReferenceAsset _walkForward;
        [SerializeField]
        private AnimationReferenceAsset _walkBackward;
        [SerializeField]
        private AnimationReferenceAsset _walkForwardNoGun;
        [SerializeField]
        private AnimationReferenceAsset _runForward;
        [SerializeField]
        private AnimationReferenceAsset _runBackward;
        [SerializeField]
        private AnimationReferenceAsset _runForwardNoGun;
        [SerializeField]
        private AnimationReferenceAsset _jumpRunStart;
        [SerializeField]
        private AnimationReferenceAsset _jumpRunStartNoGun;
        [SerializeField]
        private AnimationReferenceAsset _jumpIdleStart;
        [SerializeField]
        private AnimationReferenceAsset _jumpIdleStartNoGun;
        [SerializeField]
        private AnimationReferenceAsset _rollingDownSlope;
        [SerializeField]
        private AnimationReferenceAsset _fallIdle;
        [SerializeField]
        private AnimationReferenceAsset _fallIdleNoGun;
        [SerializeField]
        private AnimationReferenceAsset _land;
        [SerializeField]
        private AnimationReferenceAsset _landNoGun;
        [SerializeField]
        private AnimationReferenceAsset _landFromHighHeights;
        [SerializeField]
        private AnimationReferenceAsset _landFromVeryHighHeights;
        /// <summary>
        /// Pool for InteractWithSevenLever requests. SetAnimationOnTrack picks one entry at random
        /// per request, so the list needs at least one element or the index lookup throws.
        /// </summary>
        [SerializeField]
        private List<AnimationReferenceAsset> _interactWithLever;
        [SerializeField]
        private AnimationReferenceAsset _interactWithAILeverStart;
        [SerializeField]
        private AnimationReferenceAsset _interactWithAILeverIdle;
        [SerializeField]
        private AnimationReferenceAsset _interactWithAILeverEnd;
        [SerializeField]
        private AnimationReferenceAsset _preLedgeHang;
        [SerializeField]
        private AnimationReferenceAsset _midPreHanging;
        [SerializeField]
        private AnimationReferenceAsset _ledgeHanging;
        [SerializeField]
        private AnimationReferenceAsset _ledgeClimbing;
        [SerializeField]
        private AnimationReferenceAsset _ledgeClimbingPartial;
        [SerializeField]
        private AnimationReferenceAsset _ledgeClimbingNoGun;
        [SerializeField]
        private AnimationReferenceAsset _dropDownClimbing;
        [SerializeField]
        private AnimationReferenceAsset _hide;
        [SerializeField]
        private AnimationReferenceAsset _shootStart;
        [SerializeField]
        private AnimationReferenceAsset _shootIdle;
        [SerializeField]
        private AnimationReferenceAsset _controlStart;
        [SerializeField]
        private AnimationReferenceAsset _controlIdle;
        [SerializeField]
        private AnimationReferenceAsset _controlEnd;
        [SerializeField]
        private AnimationReferenceAsset _controlIdleMidair;
        [SerializeField]
        private AnimationReferenceAsset _dieDriveGunStart;
        [SerializeField]
        private AnimationReferenceAsset _dieDriveGunStartNoGun;
        [SerializeField]
        private AnimationReferenceAsset _dieDriveGunIdle;
        [SerializeField]
        private AnimationReferenceAsset _dieDriveGunIdleNoGun;
        [SerializeField]
        private AnimationReferenceAsset _dieDriveGunEnd;
        [SerializeField]
        private AnimationReferenceAsset _dieDriveGunEndNoGun;
        [SerializeField]
        private AnimationReferenceAsset _dieFromGeneric;
        [SerializeField]
        private AnimationReferenceAsset _dieFromGenericNoGun;
        [SerializeField]
        private AnimationReferenceAsset _dieFromCrush;
        [SerializeField]
        private AnimationReferenceAsset _dieFromMeleeBack;
        [SerializeField]
        private AnimationReferenceAsset _dieFromMeleeBackNoGun;
        [SerializeField]
        private AnimationReferenceAsset _dieFromMeleeFront;
        [SerializeField]
        private AnimationReferenceAsset _dieFromMeleeFrontNoGun;
        [SerializeField]
        private AnimationReferenceAsset _dieFromHunterBackStart;
        [SerializeField]
        private AnimationReferenceAsset _dieFromHunterFrontStart;
        [SerializeField]
        private AnimationReferenceAsset _dieFromHunterBackIdle;
        [SerializeField]
        private AnimationReferenceAsset _dieFromHunterFrontIdle;
        [SerializeField]
        private AnimationReferenceAsset _deathBackPose;
        [SerializeField]
        private AnimationReferenceAsset _deathFrontPose;
        [SerializeField]
        private AnimationReferenceAsset approachingDeer;
        [SerializeField]
        private AnimationReferenceAsset _teleport;
        [SerializeField]
        private AnimationReferenceAsset _teleportNoGun;
        [SerializeField]
        private AnimationReferenceAsset _teleportIdle;
        [SerializeField]
        private AnimationReferenceAsset _teleportIdleNoGun;
        [SerializeField]
        private AnimationReferenceAsset _teleportCoreIdle;
        [SerializeField]
        private AnimationReferenceAsset _teleportCoreStart;
        [SerializeField]
        private AnimationReferenceAsset _teleportCoreEnd;
        [SerializeField]
        private AnimationReferenceAsset _flip;
        [SerializeField]
        private AnimationReferenceAsset _dischargeDriveGun;
        [SerializeField]
        private AnimationReferenceAsset _alternativeFireStart;
        [SerializeField]
        private AnimationReferenceAsset _alternativeFireIdle;
        [SerializeField]
        private AnimationReferenceAsset _alternativeFireEnd;
        [SerializeField]
        private AnimationReferenceAsset _alternativeFireEndTired;
        [SerializeField]
        private AnimationReferenceAsset _pickUpDriveGun;
        [SerializeField]
        private AnimationReferenceAsset _lightDriveControlStart;
        [SerializeField]
        private AnimationReferenceAsset _lightDriveControlIdle;
        [SerializeField]
        private AnimationReferenceAsset _lightDriveControlFinished;
        [SerializeField]
        private AnimationReferenceAsset _raiseAfterFall;
        [SerializeField]
        private AnimationReferenceAsset _wakingFromfainting;
        [SerializeField]
        private AnimationReferenceAsset _wakingFirstLevel;
        [SerializeField]
        private AnimationReferenceAsset _stumbleToGround;
        [SerializeField]
        private AnimationReferenceAsset _stumbleToIdle;
        [SerializeField]
        private AnimationReferenceAsset _raiseHandStart;
        [SerializeField]
        private AnimationReferenceAsset _raiseHandIdle;
        [SerializeField]
        private AnimationReferenceAsset _lookingAroundDisperatly;
        [SerializeField]
        private AnimationReferenceAsset _headacheStart;
        [SerializeField]
        private AnimationReferenceAsset _headacheIdle;
        [SerializeField]
        private AnimationReferenceAsset _headacheEnd;
        [SerializeField]
        private AnimationReferenceAsset _fallDeathIdle;
        [SerializeField]
        private AnimationReferenceAsset _fallDeathCrash;
        [SerializeField]
        private AnimationReferenceAsset _fallDeathPose;
        [SerializeField]
        private AnimationReferenceAsset _scared;
        [SerializeField]
        private AnimationReferenceAsset _scaredEnteringHive;
        [SerializeField]
        private AnimationReferenceAsset _fingerTouch;
        [SerializeField]
        private AnimationReferenceAsset _limpingAwakens;
        [SerializeField]
        private AnimationReferenceAsset _limpingActivate;
        /// <summary>
        /// _curveBasedWalk, _curveBasedIdle, _curveBasedWalkStart, _curveIdleWalk and _curveFlip,
        /// together with _fallIdle, can change at runtime. OverrideAnimation replaces them while
        /// the character is inside an override trigger, and ResetOverrideAnimations puts the
        /// inspector values back.
        /// </summary>
        [SerializeField]
        private AnimationReferenceAsset _curveBasedWalk;
        [SerializeField]
        private AnimationReferenceAsset _limpingToCrawling;
        [SerializeField]
        private AnimationReferenceAsset _curveBasedIdle;
        [SerializeField]
        private AnimationReferenceAsset _curveBasedWalkStart;
        [SerializeField]
        private AnimationReferenceAsset _curveIdleWalk;
        [SerializeField]
        private AnimationReferenceAsset _curveFlip;
        [SerializeField]
        private AnimationReferenceAsset _logInteraction;
        [SerializeField]
        private AnimationReferenceAsset _idleTired;
        [SerializeField]
        private AnimationReferenceAsset _walkTired;
        [SerializeField]
        private AnimationReferenceAsset _flipTired;
        [SerializeField]
        private AnimationReferenceAsset _fallExhaustedFinalBattle;
        [SerializeField]
        private AnimationReferenceAsset _landingHard;
        [SerializeField]
        private AnimationReferenceAsset _landingHardGetUp;
        [SerializeField]
        private AnimationReferenceAsset _jumpscare;
        [SerializeField]
        private AnimationReferenceAsset _jumpscareToSneaky;
        [SerializeField]
        private AnimationReferenceAsset _sneakyWalk;
        [SerializeField]
        private AnimationReferenceAsset _sneakyWalkToSneakyIdle;
        [SerializeField]
        private AnimationReferenceAsset _sneakyIdle;
        [SerializeField]
        private AnimationReferenceAsset _sneakyIdleToIdle;
        [SerializeField]
        private AnimationReferenceAsset _jumpOnCapsule;
        [SerializeField]
        private AnimationReferenceAsset _extractLight;
        [SerializeField]
        private AnimationReferenceAsset _deadInCapsule;
        [SerializeField]
        private AnimationReferenceAsset _idleInCapsule;
        [SerializeField]
        private AnimationReferenceAsset _darkLightReaction;
        [SerializeField]
        private AnimationReferenceAsset _throwOnTheGround;
        [SerializeField]
        private AnimationReferenceAsset _walkBackwardCutscene;
        [SerializeField]
        private AnimationReferenceAsset _i0bEntranceCutscene;

        /// <summary>
        /// ExplodeSkeleton switches these bones to Override mode and tweens them away.
        /// ResetAnimations sets them back to Follow so they track the skeleton again.
        /// </summary>
        [SerializeField, Space, Header("Procedural animations variables")]
        private List<SkeletonUtilityBone> _explodingBones = new List<SkeletonUtilityBone>();
        /// <summary>
        /// ResetAnimations disables these renderers and the next ProcessAnimation enables them
        /// again, so a reset character stays invisible until animation processing resumes.
        /// </summary>
        [SerializeField, Space, Header("Procedural animations variables")]
        private List<MeshRenderer> _meshToDisableOnRestart = new List<MeshRenderer>();
        /// <summary>
        /// Minimum (x) and maximum (y) of the random world-space offset added to each exploding
        /// bone's Y position. For (1, 3), a bone ends between 1 and 3 units above where it started
        /// once the tween finishes.
        /// </summary>
        [SerializeField]
        private Vector2 _explosionVerticalRange = Vector2.zero;
        /// <summary>
        /// Same for the X offset. A range such as (-2, 2) lets bones scatter to either side of
        /// their start.
        /// </summary>
        [SerializeField]
        private Vector2 _explosionHorizontalRange = Vector2.zero;

        /// <summary>
        /// Holds the inspector asset each overridden state had before OverrideAnimation replaced
        /// it. There is one entry per state: Dictionary.Add throws on a repeated key until
        /// ResetOverrideAnimations clears the dictionary.
        /// </summary>
        private Dictionary<CharacterStatus.CharacterAnimationStates, AnimationReferenceAsset> _overriddenAnimationDictionary = new Dictionary<CharacterStatus.CharacterAnimationStates, AnimationReferenceAsset>();

        private EquipmentAbility _equipmentAbility;
        /// <summary>
        /// Duration in seconds of every move and rotate tween started by ExplodeSkeleton.
        /// </summary>
        private readonly float _EXPLOSTION_TIME = 3f;
        /// <summary>
        /// Bone controllers are looked up once in LateInitialization and stopped by
        /// SetSpineOverride. A controller stays null if OverridenBones has no entry for its bone,
        /// and SetSpineOverride calls all three without a check.
        /// </summary>
        private CharacterBoneController _shoulderController;
        private CharacterBoneController _spineUpController;
        private CharacterBoneController _spineDownController;
        /// <summary>
        /// Scratch value for ProcessAnimation. TryGetValue writes the enum default into it when the
        /// track has no recorded state.
        /// </summary>
        private CharacterStatus.CharacterAnimationStates _currentAnimationState;
        /// <summary>
        /// Asset picked by the state lookup in SetAnimationOnTrack. It is reset to null on every
        /// call, so a state without an asset never reuses the previous call's choice.
        /// </summary>
        private AnimationReferenceAsset _nextAnimation;
        /// <summary>
        /// Records whether the meshes in _meshToDisableOnRestart are shown, so ProcessAnimation
        /// re-enables them only once after a reset.
        /// </summary>
        private bool _meshesEnable;
        /// <summary>
        /// Index of the lever animation picked by the most recent InteractWithSevenLever request.
        /// </summary>
        private int _randomAnimation;
        /// <summary>
        /// _currentScaleX, _targetScale and _skipFlipAnimation are rewritten at the start of every
        /// SetCharacterFlip call and only carry values within that call.
        /// </summary>
        private float _currentScaleX;
        private float _targetScale;
        private bool _skipFlipAnimation;
        /// <summary>
        /// Set by ForceStopAimThisFrame and cleared at the end of the next SetSpineOverride, so it
        /// blocks the aim overrides for exactly one ProcessAnimation pass.
        /// </summary>
        private bool _forceStopOverrideShoulder;

        #endregion
        #region MethodsProvider Implementation

        protected override void Initialization()
        {
            // Base initialization runs first. The required EquipmentAbility is then cached for the
            // equipment checks in SetAnimationOnTrack and SetSpineOverride.
            base.Initialization();
            _equipmentAbility = GetComponent<EquipmentAbility>();
        }

        protected override void LateInitialization()
        {
            base.LateInitialization();

            // Spine's Event and Start callbacks are forwarded to the SFX controller held by the
            // base class. Sounds then follow keyed animation events and animation starts on any
            // track.
            _skeletonAnimation.AnimationState.Event += _characterSFXController.HandleSpineEvent;
            _skeletonAnimation.AnimationState.Start += _characterSFXController.HandleSpineAnimation;
            OverridenBones.TryGetValue(OverridableBones.RIGHT_SHOULDER, out _shoulderController);
            OverridenBones.TryGetValue(OverridableBones.SPINEUP, out _spineUpController);
            OverridenBones.TryGetValue(OverridableBones.SPINEDOWN, out _spineDownController);
            // Meshes start visible and _meshesEnable becomes true, so the first ProcessAnimation
            // does not enable them again.
            EnableMesh();
        }
        #endregion

        /// <summary>
        /// Check the animation to be played from the request and the current dictionary
        /// to avoid restarting animations already in play
        /// </summary>
        public override void ProcessAnimation()
        {
            // ResetAnimations hides the meshes, and the first processing pass after a reset shows
            // them again.
            if (!_meshesEnable)
            {
                EnableMesh();
            }
            // Outside Script mode, any scripted flip target or tired-flip flag is dropped.
            // SetCharacterFlip then falls back to state-based facing, and normal flips do not use
            // FlipTired.
            if (_character.CharacterMode.CurrentState != CharacterStatus.CharacterModes.Script)
            {
                if (FlipVariableScriptMode != 0 || FlipTiredScriptMode)
                {
                    FlipVariableScriptMode = 0;
                    FlipTiredScriptMode = false;
                }
            }

            // check if any animation request is pending
            foreach (KeyValuePair<int, List<AnimationStructs.AnimationRequest>> kvp in _character.NextAnimationDictionary)
            {
                // Requests on one track run in list order. A later request on the same track in
                // the same pass therefore replaces or queues behind an earlier one, depending on
                // its Add flag.
                foreach (var animationRequest in kvp.Value)
                {
                    if (Debugging)
                    {
                        Debug.Log(kvp.Key + " " + animationRequest.AnimationState);
                    }
                    // Compares the request with the state the track last recorded. Example: track
                    // 0 records Idle and another Idle request arrives, so it is skipped, while a
                    // WalkForward request plays. When the track has no entry, ContainsKey fails
                    // and the request plays even if it equals the enum default.
                    _character.CurrentAnimationStateDictionary.TryGetValue(kvp.Key, out _currentAnimationState);
                    if (_currentAnimationState != animationRequest.AnimationState || !_character.CurrentAnimationDictionary.ContainsKey(kvp.Key))
                    {
                        SetAnimationOnTrack(animationRequest.AnimationState, kvp.Key, animationRequest.Loop, animationRequest.Delay, animationRequest.AlphaOverride, animationRequest.MixTime, animationRequest.TimeScale, animationRequest.Add, animationRequest.ClearOnEnd);
                    }
                }
                // clear pending requests
                kvp.Value.Clear();
            }
            // IsFlipping stays true from the start of a flip animation until FlipSkeleton clears
            // it, so no new facing decision is taken mid-flip.
            if (!IsFlipping)
            {
                SetCharacterFlip();
            }

            // Runs after requests and flip handling, so it sees this pass's final track states.
            SetSpineOverride();
        }

        /// <summary>
        /// Reset all animations
        /// </summary>
        public override void ResetAnimations()
        {
            // Pending requests are discarded rather than played, so nothing queued before the
            // reset reaches the skeleton.
            foreach (KeyValuePair<int, List<AnimationStructs.AnimationRequest>> kvp in _character.NextAnimationDictionary)
            {
                kvp.Value.Clear();
            }

            // Aim, freeze and flip state return to defaults: unmirrored facing (ScaleX 1) and time
            // scale 1.
            AimDirection = 0;
            UnfreezeAnimation();
            IsFlipping = false;
            _skeletonAnimation.skeleton.ScaleX = 1;
            AnimationFlip = false;
            _forceStopOverrideShoulder = false;
            // ClearTracks stops every track and SetToSetupPose returns bones to the setup pose.
            // Both dictionaries are then emptied, so the next request on any track plays even if
            // its state matches the one before the reset.
            _skeletonAnimation.AnimationState.ClearTracks();
            _skeletonAnimation.skeleton.SetToSetupPose();
            _character.CurrentAnimationStateDictionary.Clear();
            _character.CurrentAnimationDictionary.Clear();
            // Undoes ExplodeSkeleton by letting each bone follow the skeleton again instead of
            // driving it.
            foreach (SkeletonUtilityBone bone in _explodingBones)
            {
                bone.mode = SkeletonUtilityBone.Mode.Follow;
            }
            // Meshes stay hidden until ProcessAnimation next runs and sees _meshesEnable false.
            DisableMesh();
        }

        /// <summary>
        /// Get animation reference from state and set it to a specific track
        /// </summary>
        /// <param name="state"></param>
        /// <param name="track"></param>
        /// <param name="loop"></param>
        /// <param name="delay"></param>
        /// <param name="alphaOverride"></param>
        /// <param name="mixTime"></param>
        /// <param name="timeScale"></param>
        /// <param name="add"></param>
        /// <param name="clearOnEnd"></param>
        public void SetAnimationOnTrack(CharacterStatus.CharacterAnimationStates state, int track, bool loop, float delay, float alphaOverride, float mixTime, float timeScale, bool add, bool clearOnEnd)
        {
            // Avoid null reference
            _nextAnimation = null;

            // Clear empties the track at once, with no mix, and forgets it in both dictionaries.
            // It then returns, so no state is recorded for the track.
            if (state == CharacterStatus.CharacterAnimationStates.Clear)
            {
                _skeletonAnimation.AnimationState.ClearTrack(track);
                ClearDictionaryEntry(track);
                return;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.Idle || state == CharacterStatus.CharacterAnimationStates.IdleLocked)
            {
                // Idle and IdleLocked share the same asset. They differ only in how
                // SetCharacterFlip treats them: IdleLocked mirrors instantly to the collision
                // facing.
                _nextAnimation = _equipmentAbility.CurrentEquipment != null ? _idle : _idleNoGun;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.WalkForward)
            {
                _nextAnimation = _equipmentAbility.CurrentEquipment != null ? _walkForward : _walkForwardNoGun;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.WalkBackward)
            {
                _nextAnimation = _walkBackward;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.RunForward)
            {
                _nextAnimation = _equipmentAbility.CurrentEquipment != null ? _runForward : _runForwardNoGun;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.RunBackward)
            {
                _nextAnimation = _runBackward;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.JumpRunStart)
            {
                _nextAnimation = _equipmentAbility.CurrentEquipment != null ? _jumpRunStart : _jumpRunStartNoGun;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.JumpIdleStart)
            {
                _nextAnimation = _equipmentAbility.CurrentEquipment != null ? _jumpIdleStart : _jumpIdleStartNoGun;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.RollingDownSlope)
            {
                _nextAnimation = _rollingDownSlope;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.FallIdle)
            {
                _nextAnimation = _equipmentAbility.CurrentEquipment != null ? _fallIdle : _fallIdleNoGun;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.Land)
            {
                _nextAnimation = _equipmentAbility.CurrentEquipment != null ? _land : _landNoGun;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.LandHighHeights)
            {
                _nextAnimation = _landFromHighHeights;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.LandVeryHighHeights)
            {
                _nextAnimation = _landFromVeryHighHeights;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.PreHanging)
            {
                _nextAnimation = _preLedgeHang;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.MidPreHanging)
            {
                _nextAnimation = _midPreHanging;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.Hang)
            {
                _nextAnimation = _ledgeHanging;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.Climb)
            {
                _nextAnimation = _equipmentAbility.CurrentEquipment != null ? _ledgeClimbing : _ledgeClimbingNoGun;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.ClimbPartial)
            {
                _nextAnimation = _ledgeClimbingPartial;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.DropDown)
            {
                _nextAnimation = _dropDownClimbing;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.Hide)
            {
                _nextAnimation = _hide;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.ShootStart)
            {
                _nextAnimation = _shootStart;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.ShootIdle)
            {
                _nextAnimation = _shootIdle;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.FreeStart)
            {
                // FreeStart, FreeContinue and FreeEnd only clear the track. No asset is chosen and
                // no new entry is created, but the state is still recorded for the track at the
                // end.
                _skeletonAnimation.AnimationState.ClearTrack(track);
            }
            else if (state == CharacterStatus.CharacterAnimationStates.FreeContinue)
            {
                _skeletonAnimation.AnimationState.ClearTrack(track);
            }
            else if (state == CharacterStatus.CharacterAnimationStates.FreeEnd)
            {
                _skeletonAnimation.AnimationState.ClearTrack(track);
            }
            else if (state == CharacterStatus.CharacterAnimationStates.ControlStart)
            {
                _nextAnimation = _controlStart;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.ControlIdle)
            {
                _nextAnimation = _controlIdle;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.ControlMidair)
            {
                _nextAnimation = _controlIdleMidair;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.ControlEnd)
            {
                _nextAnimation = _controlEnd;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.SuicideStart)
            {
                _nextAnimation = _equipmentAbility.CurrentEquipment != null ? _dieDriveGunStart : _dieDriveGunStartNoGun;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.SuicideIdle)
            {
                _nextAnimation = _equipmentAbility.CurrentEquipment != null ? _dieDriveGunIdle : _dieDriveGunIdleNoGun;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.SuicideEnd)
            {
                _nextAnimation = _equipmentAbility.CurrentEquipment != null ? _dieDriveGunEnd : _dieDriveGunEndNoGun;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.DieFromGeneric)
            {
                _nextAnimation = _equipmentAbility.CurrentEquipment != null ? _dieFromGeneric : _dieFromGenericNoGun;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.DieFromCrush)
            {
                _nextAnimation = _dieFromCrush;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.DieFromExplosion)
            {
                // Explosion death clears every track and tweens bones instead of playing an asset.
                // The DieFromExplosion state is still recorded for the requested track.
                ExplodeSkeleton();
            }
            else if (state == CharacterStatus.CharacterAnimationStates.DieFromMeleeBack)
            {
                _nextAnimation = _equipmentAbility.CurrentEquipment != null ? _dieFromMeleeBack : _dieFromMeleeBackNoGun;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.DieFromMeleeFront)
            {
                _nextAnimation = _equipmentAbility.CurrentEquipment != null ? _dieFromMeleeFront : _dieFromMeleeFrontNoGun;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.DieFromHunterBackStart)
            {
                _nextAnimation = _dieFromHunterBackStart;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.DieFromHunterFrontStart)
            {
                _nextAnimation = _dieFromHunterFrontStart;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.DieFromHunterBackIdle)
            {
                _nextAnimation = _dieFromHunterBackIdle;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.DieFromHunterFrontIdle)
            {
                _nextAnimation = _dieFromHunterFrontIdle;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.DeathBackPose)
            {
                _nextAnimation = _deathBackPose;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.DeathFrontPose)
            {
                _nextAnimation = _deathFrontPose;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.ApproachingDeer)
            {
                _nextAnimation = approachingDeer;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.Teleport)
            {
                _nextAnimation = _equipmentAbility.CurrentEquipment != null ? _teleport : _teleportNoGun;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.TeleportingIdle)
            {
                _nextAnimation = _equipmentAbility.CurrentEquipment != null ? _teleportIdle : _teleportIdleNoGun;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.TeleportCoreStart)
            {
                _nextAnimation = _teleportCoreStart;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.TeleportCoreIdle)
            {
                _nextAnimation = _teleportCoreIdle;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.TeleportCoreEnd)
            {
                _nextAnimation = _teleportCoreEnd;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.DischargeDriveGun)
            {
                _nextAnimation = _dischargeDriveGun;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.Flip)
            {
                _nextAnimation = _flip;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.AlternativeFireStart)
            {
                _nextAnimation = _alternativeFireStart;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.AlternativeFireIdle)
            {
                _nextAnimation = _alternativeFireIdle;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.AlternativeFireEnd)
            {
                _nextAnimation = _alternativeFireEnd;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.AlternativeFireEndTired)
            {
                _nextAnimation = _alternativeFireEndTired;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.PickUpDriveGun)
            {
                _nextAnimation = _pickUpDriveGun;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.LightDriveControlStart)
            {
                _nextAnimation = _lightDriveControlStart;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.LightDriveControlFinished)
            {
                _nextAnimation = _lightDriveControlFinished;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.InteractWithAILeverStart)
            {
                _nextAnimation = _interactWithAILeverStart;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.InteractWithAILeverIdle)
            {
                _nextAnimation = _interactWithAILeverIdle;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.InteractWithAILeverEnd)
            {
                _nextAnimation = _interactWithAILeverEnd;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.RaiseAfterFall)
            {
                _nextAnimation = _raiseAfterFall;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.LightDriveControlIdle)
            {
                _nextAnimation = _lightDriveControlIdle;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.WakingFromFainting)
            {
                _nextAnimation = _wakingFromfainting;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.WakingFirstLevel)
            {
                _nextAnimation = _wakingFirstLevel;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.StumbleToGround)
            {
                _nextAnimation = _stumbleToGround;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.StumbleToIdle)
            {
                _nextAnimation = _stumbleToIdle;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.RaiseHandStart)
            {
                _nextAnimation = _raiseHandStart;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.RaiseHandIdle)
            {
                _nextAnimation = _raiseHandIdle;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.LookingAroundDisperatly)
            {
                _nextAnimation = _lookingAroundDisperatly;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.HeadacheStart)
            {
                _nextAnimation = _headacheStart;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.HeadacheIdle)
            {
                _nextAnimation = _headacheIdle;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.HeadacheEnd)
            {
                _nextAnimation = _headacheEnd;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.FallDeathIdle)
            {
                _nextAnimation = _fallDeathIdle;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.FallDeathPose)
            {
                _nextAnimation = _fallDeathPose;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.FallDeathCrash)
            {
                _nextAnimation = _fallDeathCrash;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.Scared)
            {
                _nextAnimation = _scared;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.ScaredEnteringHive)
            {
                _nextAnimation = _scaredEnteringHive;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.FingerTouch)
            {
                _nextAnimation = _fingerTouch;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.LimpingAwakens)
            {
                _nextAnimation = _limpingAwakens;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.LimpingActivate)
            {
                _nextAnimation = _limpingActivate;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.CurveBasedWalk)
            {
                _nextAnimation = _curveBasedWalk;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.CurveBasedWalkIdle)
            {
                _nextAnimation = _curveBasedIdle;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.LimpingToCrawling)
            {
                _nextAnimation = _limpingToCrawling;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.CurveBasedWalkStart)
            {
                _nextAnimation = _curveBasedWalkStart;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.CurveBasedWalkIdleStarted)
            {
                _nextAnimation = _curveIdleWalk;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.CurveBasedFlip)
            {
                _nextAnimation = _curveFlip;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.LogInteraction)
            {
                _nextAnimation = _logInteraction;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.IdleTired)
            {
                _nextAnimation = _idleTired;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.WalkTired)
            {
                _nextAnimation = _walkTired;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.FlipTired)
            {
                _nextAnimation = _flipTired;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.FallExhaustedFinalBattle)
            {
                _nextAnimation = _fallExhaustedFinalBattle;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.LandingHard)
            {
                _nextAnimation = _landingHard;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.LandingHardGetUp)
            {
                _nextAnimation = _landingHardGetUp;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.Jumpscare)
            {
                _nextAnimation = _jumpscare;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.JumpscareToSneaky)
            {
                _nextAnimation = _jumpscareToSneaky;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.SneakyWalk)
            {
                _nextAnimation = _sneakyWalk;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.SneakyWalkToSneakyIdle)
            {
                _nextAnimation = _sneakyWalkToSneakyIdle;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.SneakyIdle)
            {
                _nextAnimation = _sneakyIdle;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.SneakyIdleToIdle)
            {
                _nextAnimation = _sneakyIdleToIdle;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.JumpOnCapsule)
            {
                _nextAnimation = _jumpOnCapsule;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.ExtractLight)
            {
                _nextAnimation = _extractLight;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.DeadInCapsule)
            {
                _nextAnimation = _deadInCapsule;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.IdleInCapsule)
            {
                _nextAnimation = _idleInCapsule;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.DarkLightReaction)
            {
                _nextAnimation = _darkLightReaction;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.ThrowOnTheGround)
            {
                _nextAnimation = _throwOnTheGround;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.WalkBackwardCutscene)
            {
                _nextAnimation = _walkBackwardCutscene;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.i0BEntranceCutscene)
            {
                _nextAnimation = _i0bEntranceCutscene;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.InteractWithSevenLever)
            {
                // The int overload of Random.Range excludes its upper bound, so with three lever
                // animations the index is 0, 1 or 2. An empty list makes the lookup throw.
                _randomAnimation = Random.Range(0, _interactWithLever.Count);
                _nextAnimation = _interactWithLever[_randomAnimation];
            }

            // States matched by no branch above leave _nextAnimation null. They create no entry
            // below but are still recorded in the dictionaries.
            TrackEntry requestedEntry = null;
            // Empty fades the track out over mixTime, so lower tracks or the setup pose take over.
            // With add set, that fade is queued behind the current entry, starting delay seconds
            // in.
            if (state == CharacterStatus.CharacterAnimationStates.Empty && !add)
            {
                requestedEntry = _skeletonAnimation.AnimationState.SetEmptyAnimation(track, mixTime);
            }
            else if (state == CharacterStatus.CharacterAnimationStates.Empty && add)
            {
                requestedEntry = _skeletonAnimation.AnimationState.AddEmptyAnimation(track, mixTime, delay);
            }
            else if (state == CharacterStatus.CharacterAnimationStates.Clear)
            {
                _skeletonAnimation.AnimationState.ClearTrack(track);
            }
            else if (!add && _nextAnimation != null)
            {
                // SetAnimation replaces the current entry immediately, crossfading from it. loop
                // decides whether the asset repeats.
                requestedEntry = _skeletonAnimation.AnimationState.SetAnimation(track, _nextAnimation, loop);
            }
            else if (_nextAnimation != null)
            {
                // AddAnimation queues after the current entry, and delay is measured from that
                // entry.
                requestedEntry = _skeletonAnimation.AnimationState.AddAnimation(track, _nextAnimation, loop, delay);
            }
            // Replaces the mix duration Spine took from its mix data, so the caller's mixTime
            // decides the crossfade. For example, 0.05 gives a 50 ms blend and 0 makes the switch
            // instant.
            if (requestedEntry != null)
            {
                requestedEntry.MixDuration = mixTime;
            }
            // Hooks the End event of the entry current on the track right now; for an added
            // request, that is the entry already playing, not the queued one. When it ends,
            // ClearDictionaryEntry forgets the track. The track must hold an entry here, since
            // GetCurrent returns null for an empty track.
            if (clearOnEnd)
            {
                _skeletonAnimation.AnimationState.GetCurrent(track).End += ClearDictionaryEntry;
            }
            // Alpha and TimeScale go on the entry just set or added, even when an added entry is
            // queued and not current yet.
            if (requestedEntry != null)
            {
                requestedEntry.Alpha = alphaOverride;
                requestedEntry.TimeScale = timeScale;
            }

            // Recorded even when no entry was created, so the stored asset may be null.
            // ProcessAnimation then treats the track as already in this state and skips repeated
            // requests for it.
            _character.CurrentAnimationStateDictionary[track] = state;
            _character.CurrentAnimationDictionary[track] = _nextAnimation;
        }

        /// <summary>
        /// Flip character on x axis if player actions requires that
        /// </summary>
        public void SetCharacterFlip()
        {
            // The target starts equal to the current scale, so when no rule below fires, nothing
            // flips.
            _currentScaleX = _skeletonAnimation.skeleton.ScaleX;
            _targetScale = _skeletonAnimation.skeleton.ScaleX;
            _skipFlipAnimation = false;
            // In Script mode, a nonzero FlipVariableScriptMode is itself the target. Because the
            // skip flag stays false, a target that differs from the current scale plays a flip
            // animation.
            if (_character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Script && FlipVariableScriptMode != 0)
            {
                _targetScale = FlipVariableScriptMode;
            }
            else
            {
                // Every track's state is checked in turn, so the last track whose rule sets a
                // target wins. Once any track sets _skipFlipAnimation, it stays true for the rest
                // of this call.
                foreach (CharacterStatus.CharacterAnimationStates currentState in _character.CurrentAnimationStateDictionary.Values)
                {
                    // Poco elegante
                    // Calculate flip using collision information
                    switch (currentState)
                    {
                        case CharacterStatus.CharacterAnimationStates.Idle:
                        case CharacterStatus.CharacterAnimationStates.WalkForward:
                        case CharacterStatus.CharacterAnimationStates.WalkBackward:
                        case CharacterStatus.CharacterAnimationStates.RunForward:
                        case CharacterStatus.CharacterAnimationStates.RunBackward:
                        case CharacterStatus.CharacterAnimationStates.CurveBasedWalkIdle:
                        case CharacterStatus.CharacterAnimationStates.InteractWithSevenLever:
                        case CharacterStatus.CharacterAnimationStates.LogInteraction:
                            // Aiming faces the aim side instantly, with no flip animation;
                            // otherwise the facing comes from the physics controller's collision
                            // information. Example: ScaleX is 1 and AimDirection is -1 on an Idle
                            // track, so the target is -1 and the skeleton is mirrored at once.
                            if (AimDirection != 0)
                            {
                                _targetScale = AimDirection;
                                _skipFlipAnimation = true;
                            }
                            else
                            {
                                _targetScale = _characterPhysicsController.CollisionInformation.IsFlip;
                            }
                            break;

                        default:
                            // Set/force flip value depending on specific situation
                            if (currentState == CharacterStatus.CharacterAnimationStates.JumpRunStart ||
                                currentState == CharacterStatus.CharacterAnimationStates.JumpIdleStart ||
                                currentState == CharacterStatus.CharacterAnimationStates.FallIdle ||
                                _character.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Falling ||
                                currentState == CharacterStatus.CharacterAnimationStates.IdleLocked ||
                                currentState == CharacterStatus.CharacterAnimationStates.Hang ||
                                currentState == CharacterStatus.CharacterAnimationStates.MidPreHanging ||
                                currentState == CharacterStatus.CharacterAnimationStates.Climb ||
                                currentState == CharacterStatus.CharacterAnimationStates.ClimbPartial ||
                                currentState == CharacterStatus.CharacterAnimationStates.DropDown)
                            {
                                // Jump starts, falls, IdleLocked and ledge states follow the
                                // collision facing and mirror instantly, with no flip animation.
                                // The same applies to any state while the action state is Falling.
                                _targetScale = _characterPhysicsController.CollisionInformation.IsFlip;
                                _skipFlipAnimation = true;
                            }
                            else if (_character.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Sliding)
                            {
                                // While sliding, the character faces along the slope: a positive
                                // signed angle gives 1, while zero or a negative angle gives -1. A
                                // change here plays the flip animation.
                                _targetScale = _characterPhysicsController.CollisionInformation.SlopeSignedAngle > 0 ? 1 : -1;
                            }
                            else if (currentState == CharacterStatus.CharacterAnimationStates.CurveBasedWalk || currentState == CharacterStatus.CharacterAnimationStates.CurveBasedWalkStart)
                            {
                                // Curve-based walking follows the collision facing through the
                                // animated flip, which becomes CurveBasedFlip while FlipCurveMode
                                // is on.
                                _targetScale = _characterPhysicsController.CollisionInformation.IsFlip;
                            }
                            break;
                    }
                }
            }
            //triggering flip if required by scaling on x axis
            if (_targetScale != _currentScaleX && !IsFlipping)
            {
                // The instant path negates ScaleX instead of assigning the target, which lands on
                // the target when both values are 1 or -1. AnimationFlip then reports whether the
                // skeleton is mirrored.
                if (_skipFlipAnimation)
                {
                    _skeletonAnimation.skeleton.ScaleX = -_skeletonAnimation.skeleton.ScaleX;
                    AnimationFlip = _skeletonAnimation.skeleton.ScaleX < 0;
                }
                else
                {
                    // Animated flip on track 7: the track is cleared, a flip asset is set with a
                    // 0.05 s mix, and an empty entry is queued behind it. When the empty entry
                    // becomes current, Spine raises Interrupt on the flip entry, and FlipSkeleton
                    // mirrors the skeleton and clears IsFlipping. The End hook added through
                    // clearOnEnd then forgets track 7 in the dictionaries.
                    IsFlipping = true;
                    SetAnimationOnTrack(CharacterStatus.CharacterAnimationStates.Clear, 7, false, 0, 1f, 0f, 1f, false, false);
                    // FlipTiredScriptMode takes precedence over FlipCurveMode when both are set.
                    // With neither set, the standard Flip asset plays.
                    if (FlipTiredScriptMode)
                    {
                        SetAnimationOnTrack(CharacterStatus.CharacterAnimationStates.FlipTired, 7, false, 0, 1f, 0.05f, 1f, false, false);
                    }
                    else if (FlipCurveMode)
                    {
                        SetAnimationOnTrack(CharacterStatus.CharacterAnimationStates.CurveBasedFlip, 7, false, 0, 1f, 0.05f, 1f, false, false);
                    }
                    else
                    {
                        SetAnimationOnTrack(CharacterStatus.CharacterAnimationStates.Flip, 7, false, 0, 1f, 0.05f, 1f, false, false);
                    }
                    _skeletonAnimation.AnimationState.GetCurrent(7).Interrupt += FlipSkeleton;
                    SetAnimationOnTrack(CharacterStatus.CharacterAnimationStates.Empty, 7, false, 0.0f, 1f, 0f, 1f, true, true);
                }
            }
        }

        /// <summary>
        /// Force ignore animation override if player state is moving and not aiming
        /// </summary>
        public void SetSpineOverride()
        {
            //control aim over movement
            foreach (CharacterStatus.CharacterAnimationStates currentState in _character.CurrentAnimationStateDictionary.Values)
            {
                //Poco elegante
                if (_equipmentAbility.CurrentEquipment != null && !_forceStopOverrideShoulder && (currentState == CharacterStatus.CharacterAnimationStates.Clear ||
                    currentState == CharacterStatus.CharacterAnimationStates.Empty ||
                    currentState == CharacterStatus.CharacterAnimationStates.Idle ||
                    currentState == CharacterStatus.CharacterAnimationStates.RunForward ||
                    currentState == CharacterStatus.CharacterAnimationStates.WalkForward ||
                    currentState == CharacterStatus.CharacterAnimationStates.WalkBackward ||
                    currentState == CharacterStatus.CharacterAnimationStates.RunBackward ||
                    currentState == CharacterStatus.CharacterAnimationStates.ShootStart ||
                    currentState == CharacterStatus.CharacterAnimationStates.ShootIdle) &&
                    AimDirection != 0)
                {
                    // A track in an aim-compatible state passes while equipment is held, the
                    // character is aiming and no forced stop is pending; the overrides are left
                    // alone and the loop moves on. The overrides survive only if every recorded
                    // track passes.
                    continue;
                }
                else
                {
                    // The first track that fails stops all three bone overrides and ends the loop.
                    // With no tracks recorded, the loop body never runs and nothing is stopped.
                    _shoulderController.StopOverride();
                    _spineUpController.StopOverride();
                    _spineDownController.StopOverride();
                    break;
                }
            }
            // The forced stop lasts exactly one call: it is cleared whether or not the loop
            // reached the stop branch.
            if (_forceStopOverrideShoulder)
            {
                _forceStopOverrideShoulder = false;
            }
        }

        /// <summary>
        /// Override animation with override relative to triggers
        /// </summary>
        /// <param name="state"></param>
        /// <param name="overrideAnimation"></param>
        public void OverrideAnimation(CharacterStatus.CharacterAnimationStates state, AnimationReferenceAsset overrideAnimation)
        {
            // The original asset is saved before the field is replaced, so ResetOverrideAnimations
            // can restore it. Later SetAnimationOnTrack calls read the new asset, while an entry
            // already playing keeps the old one. States not listed here are ignored.
            if (state == CharacterStatus.CharacterAnimationStates.CurveBasedWalkIdle)
            {
                _overriddenAnimationDictionary.Add(state, _curveBasedIdle);
                _curveBasedIdle = overrideAnimation;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.CurveBasedWalk)
            {
                _overriddenAnimationDictionary.Add(state, _curveBasedWalk);
                _curveBasedWalk = overrideAnimation;
            }
            if (state == CharacterStatus.CharacterAnimationStates.CurveBasedWalkStart)
            {
                _overriddenAnimationDictionary.Add(state, _curveBasedWalkStart);
                _curveBasedWalkStart = overrideAnimation;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.CurveBasedWalkIdleStarted)
            {
                _overriddenAnimationDictionary.Add(state, _curveIdleWalk);
                _curveIdleWalk = overrideAnimation;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.CurveBasedFlip)
            {
                _overriddenAnimationDictionary.Add(state, _curveFlip);
                _curveFlip = overrideAnimation;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.FallIdle)
            {
                // Only the armed fall asset is replaced. With no equipment, falls still play
                // _fallIdleNoGun.
                _overriddenAnimationDictionary.Add(state, _fallIdle);
                _fallIdle = overrideAnimation;
            }
        }

        /// <summary>
        /// Reset animation override from level trigger
        /// </summary>
        public void ResetOverrideAnimations()
        {
            // Each saved original goes back into its field, and the dictionary is emptied so the
            // same states can be overridden again on the next trigger entry. With nothing saved,
            // this only clears an empty dictionary.
            foreach (KeyValuePair<CharacterStatus.CharacterAnimationStates, AnimationReferenceAsset> state in _overriddenAnimationDictionary)
            {
                if (state.Key == CharacterStatus.CharacterAnimationStates.CurveBasedWalkIdle)
                {
                    _curveBasedIdle = state.Value;
                }
                else if (state.Key == CharacterStatus.CharacterAnimationStates.CurveBasedWalkStart)
                {
                    _curveBasedWalkStart = state.Value;
                }
                else if (state.Key == CharacterStatus.CharacterAnimationStates.CurveBasedWalk)
                {
                    _curveBasedWalk = state.Value;
                }
                else if (state.Key == CharacterStatus.CharacterAnimationStates.CurveBasedWalkIdleStarted)
                {
                    _curveIdleWalk = state.Value;
                }
                else if (state.Key == CharacterStatus.CharacterAnimationStates.CurveBasedFlip)
                {
                    _curveFlip = state.Value;
                }
                else if (state.Key == CharacterStatus.CharacterAnimationStates.FallIdle)
                {
                    _fallIdle = state.Value;
                }
            }
            _overriddenAnimationDictionary.Clear();
        }

        /// <summary>
        /// Allows smoother transition between spine override aim and flip
        /// </summary>
        public override void ForceStopAimThisFrame()
        {
            // Consumed by the next SetSpineOverride, which stops the three overrides even while
            // aiming and then clears the flag.
            _forceStopOverrideShoulder = true;
        }

        /// <summary>
        /// Used in scripted events to stop animations
        /// </summary>
        public override void FreezeAnimation()
        {
            // A time scale of 0 holds every track on its current frame. UnfreezeAnimation and
            // ResetAnimations restore 1, and the per-entry TimeScale from requests is left
            // untouched.
            _skeletonAnimation.timeScale = 0f;
        }

        /// <summary>
        /// Used after scripted events to restore animation play if stopped
        /// </summary>
        public override void UnfreezeAnimation()
        {
            _skeletonAnimation.timeScale = 1f;
        }

        #region HelperMethods_Procedural_DieFromExplosion

        private void ExplodeSkeleton()
        {
            // Tracks are cleared first so animation no longer drives the bones and the tweens
            // below control them.
            _skeletonAnimation.AnimationState.ClearTracks();
            foreach (SkeletonUtilityBone bone in _explodingBones)
            {
                // Override mode makes the Spine bone follow this GameObject's transform, so moving
                // the transform moves the bone.
                bone.mode = SkeletonUtilityBone.Mode.Override;
                // Each bone gets its own random Y and X offsets from its current world position,
                // eased out cubically over _EXPLOSTION_TIME seconds.
                bone.transform.DOMoveY(bone.transform.position.y + Random.Range(_explosionVerticalRange.x, _explosionVerticalRange.y), _EXPLOSTION_TIME).SetEase(Ease.OutCubic);
                bone.transform.DOMoveX(bone.transform.position.x + Random.Range(_explosionHorizontalRange.x, _explosionHorizontalRange.y), _EXPLOSTION_TIME).SetEase(Ease.OutCubic);
                // This uses the int Random.Range, so the Y angle is a whole number of degrees from
                // -360 to 359, tweened over the same duration without an explicit ease.
                bone.transform.DORotate(new Vector3(0, Random.Range(-360, 360)), _EXPLOSTION_TIME);
            }
        }

        #endregion

        #region HelperMethods_Animations

        /// <summary>
        /// Spine End handler: forgets the entry's track in both dictionaries, so the next request
        /// on that track plays even if its state matches the old one.
        /// </summary>
        private void ClearDictionaryEntry(TrackEntry e)
        {
            _character.CurrentAnimationStateDictionary.Remove(e.TrackIndex);
            _character.CurrentAnimationDictionary.Remove(e.TrackIndex);
        }

        /// <summary>
        /// Same removal by track index, used by the Clear state; removing a key that is absent does
        /// nothing.
        /// </summary>
        private void ClearDictionaryEntry(int track)
        {
            _character.CurrentAnimationStateDictionary.Remove(track);
            _character.CurrentAnimationDictionary.Remove(track);
        }

        /// <summary>
        /// Interrupt handler for the flip entry: it ends the flip, mirrors the skeleton, and sets
        /// AnimationFlip to whether ScaleX is now negative.
        /// </summary>
        private void FlipSkeleton(TrackEntry e)
        {
            IsFlipping = false;
            _skeletonAnimation.skeleton.ScaleX = -_skeletonAnimation.skeleton.ScaleX;
            AnimationFlip = _skeletonAnimation.skeleton.ScaleX < 0;
        }

        #region MeshHandling
        /// <summary>
        /// Shows every renderer in _meshToDisableOnRestart and records that they are shown.
        /// </summary>
        private void EnableMesh()
        {
            foreach (MeshRenderer t in _meshToDisableOnRestart)
            {
                t.enabled = true;
            }
            _meshesEnable = true;
        }

        /// <summary>
        /// Hides the same renderers. ProcessAnimation sees the cleared flag and undoes this on its
        /// next call.
        /// </summary>
        private void DisableMesh()
        {
            foreach (MeshRenderer t in _meshToDisableOnRestart)
            {
                t.enabled = false;
            }
            _meshesEnable = false;
        }
        #endregion

        /// <summary>
        /// A disabled SkeletonAnimation stops updating and applying animation. This method and
        /// DisableSkeleton only toggle the component, skipping the write when it already has the
        /// wanted state.
        /// </summary>
        public override void EnableSkeleton()
        {
            if(!_skeletonAnimation.enabled)
            {
                _skeletonAnimation.enabled = true;
            }
        }

        public override void DisableSkeleton()
        {
            if (_skeletonAnimation.enabled)
            {
                _skeletonAnimation.enabled = false;
            }
        }

        #endregion

        #region Collisions

        /// <summary>
        /// Only colliders on the character trigger layer count. Within it, the override tag swaps
        /// assets through OverrideAnimation and the curve tag turns FlipCurveMode on.
        /// </summary>
        private void OnTriggerEnter2D(Collider2D other)
        {
            if (other.gameObject.layer == GameLayersAndTags.L_CHARACTER_TRIGGER)
            {
                if (other.gameObject.CompareTag(GameLayersAndTags.T_CHARACTER_OVERRIDE_TRIGGER))
                {
                    if (other.TryGetComponent(out CharacterOverrideTrigger characterOverrideTrigger))
                    {
                        // Each curve animation is overridden only when the trigger supplies it, so
                        // any it leaves null keeps its current asset.
                        if (characterOverrideTrigger.CurveWalk)
                        {
                            if (characterOverrideTrigger.CurveBasedWalkAnimation != null)
                            {
                                OverrideAnimation(CharacterStatus.CharacterAnimationStates.CurveBasedWalk, characterOverrideTrigger.CurveBasedWalkAnimation);
                            }
                            if (characterOverrideTrigger.CurveBasedWalkIdleAnimation != null)
                            {
                                OverrideAnimation(CharacterStatus.CharacterAnimationStates.CurveBasedWalkIdle, characterOverrideTrigger.CurveBasedWalkIdleAnimation);
                            }
                            if (characterOverrideTrigger.CurveBasedWalkStartAnimation != null)
                            {
                                OverrideAnimation(CharacterStatus.CharacterAnimationStates.CurveBasedWalkStart, characterOverrideTrigger.CurveBasedWalkStartAnimation);
                            }
                            if (characterOverrideTrigger.CurveBasedWalkIdleStartedAnimation != null)
                            {
                                OverrideAnimation(CharacterStatus.CharacterAnimationStates.CurveBasedWalkIdleStarted, characterOverrideTrigger.CurveBasedWalkIdleStartedAnimation);
                            }
                            if (characterOverrideTrigger.CurveBaseFlipAnimation != null)
                            {
                                OverrideAnimation(CharacterStatus.CharacterAnimationStates.CurveBasedFlip, characterOverrideTrigger.CurveBaseFlipAnimation);
                            }
                        }
                        // HardFall replaces the armed fall asset, so falls with equipment inside
                        // this trigger play the supplied hard-fall animation.
                        if (characterOverrideTrigger.HardFall && characterOverrideTrigger.HardFallAnimation != null)
                        {
                            OverrideAnimation(CharacterStatus.CharacterAnimationStates.FallIdle, characterOverrideTrigger.HardFallAnimation);
                        }
                    }
                }
                else if (other.gameObject.CompareTag(GameLayersAndTags.T_CURVE_BASED_WALK))
                {
                    // While set, animated flips use CurveBasedFlip unless FlipTiredScriptMode is
                    // also set.
                    FlipCurveMode = true;
                }
            }
        }

        private void OnTriggerExit2D(Collider2D other)
        {
            if (other.gameObject.layer == GameLayersAndTags.L_CHARACTER_TRIGGER)
            {
                if (other.gameObject.CompareTag(GameLayersAndTags.T_CHARACTER_OVERRIDE_TRIGGER))
                {
                    // Leaving any override trigger restores every overridden asset, not only those
                    // this trigger supplied.
                    ResetOverrideAnimations();
                }
                else if (other.gameObject.CompareTag(GameLayersAndTags.T_CURVE_BASED_WALK))
                {
                    // Leaving a curve walk trigger returns animated flips to the standard Flip
                    // asset, unless FlipTiredScriptMode is set.
                    FlipCurveMode = false;
                }
            }
        }

        #endregion
    }
}
