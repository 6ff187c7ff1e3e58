using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;
using Spine;
using Spine.Unity;

// Basic class that handle the logic of character's animations and their transitions
namespace SelveRa.EvbeLia
{
    /// <summary>
    /// Plays the per-track animation requests queued on the character, keeps bone overrides and
    /// body facing in step with the current states, and scatters bones on explosive death.
    /// </summary>
    public class SentinelCharacterAnimationControllerV2 : CharacterAnimationController
    {
        [Header("Animations")]
        [SerializeField] private SkeletonAnimation _skeletonAnimation = null; // Reference to the skeletal animation component
        [SerializeField] private AnimationReferenceAsset _idle = null; // Reference to the idle animation
        [SerializeField] private AnimationReferenceAsset _walkForward = null; // Reference to the walking animation
        [SerializeField] private AnimationReferenceAsset _walkBack = null; // Reference to the walking backward animation
        [SerializeField] private AnimationReferenceAsset _runForward = null; // Reference to the running animation
        [SerializeField] private AnimationReferenceAsset _runBack = null; // Reference to the running backward animation
        [SerializeField] private AnimationReferenceAsset _fallIdle = null; // Reference to the fall idle animation
        [SerializeField] private AnimationReferenceAsset _land = null; // Reference to the land animation
        [SerializeField] private AnimationReferenceAsset _melee = null; // Reference to the melee animation
        [SerializeField] private AnimationReferenceAsset _meleeRun = null; // Reference to the running melee animation
        [SerializeField] private AnimationReferenceAsset _freeStart = null; // Reference to the free start animation
        [SerializeField] private AnimationReferenceAsset _freeContinue = null; // Reference to the free continue animation
        [SerializeField] private AnimationReferenceAsset _freeEnd = null; // Reference to the free end animation
        [SerializeField] private AnimationReferenceAsset _stun = null; // Reference to the stun animation
        [SerializeField] private AnimationReferenceAsset _preHunt = null; // Reference to the before hunt animation
        [SerializeField] private List<AnimationReferenceAsset> _huntIdle = new List<AnimationReferenceAsset>(); // Reference to the hunt idle animations
        [SerializeField] private AnimationReferenceAsset _controlStart = null; // Reference to the control start animation
        [SerializeField] private AnimationReferenceAsset _controlIdle = null; // Reference to the control idle animation
        [SerializeField] private AnimationReferenceAsset _controlEnd = null; // Reference to the control stop animation
        [SerializeField] private AnimationReferenceAsset _controlIdleMidair = null; // Reference to the control idle while midair animation
        [SerializeField] private AnimationReferenceAsset _suicideStart = null; // Reference to the suicide start animation
        [SerializeField] private AnimationReferenceAsset _suicideContinue = null; // Reference to the suicide continue animation
        [SerializeField] private AnimationReferenceAsset _dieFromGeneric = null; // Reference to the die from generic animation
        [SerializeField] private AnimationReferenceAsset _dieFromCrush = null; // Reference to the die from crush animation
        [SerializeField] private AnimationReferenceAsset _dieFromMeleeBack = null; // Reference to the die from melee from back animation
        [SerializeField] private AnimationReferenceAsset _dieFromMeleeFront = null; // Reference to the die from melee from front animation
        [SerializeField] private AnimationReferenceAsset _flip = null; // Reference to the flip animation
        [SerializeField] private AnimationReferenceAsset _teleport = null; // Reference to the teleport animation
        [SerializeField] private AnimationReferenceAsset _teleportIdle = null; // Reference to the teleport idle animation
        [SerializeField] private AnimationReferenceAsset _rollingDownSlope = null; // Reference to the rolling on the slope animation
        [SerializeField] private AnimationReferenceAsset _interactWithSevenLever = null; // Reference to the interact with seven lever animation
        [SerializeField] private AnimationReferenceAsset _interactWithAILeverStart = null; // Reference to the interactive with AI lever from back start animation
        [SerializeField] private AnimationReferenceAsset _interactWithAILeverIdle = null; // Reference to the interactive with AI lever from back idle animation
        [SerializeField] private AnimationReferenceAsset _interactWithAILeverEnd = null; // Reference to the interactive with AI lever from back end animation
        [SerializeField] private AnimationReferenceAsset _searchFrontStart = null; // Reference to the search front start animation
        [SerializeField] private AnimationReferenceAsset _searchFrontIdle = null; // Reference to the search front idle animation
        [SerializeField] private AnimationReferenceAsset _searchBackStart = null; // Reference to the search back start animation
        [SerializeField] private AnimationReferenceAsset _searchBackIdle = null; // Reference to the search back idle animation
        [SerializeField] private AnimationReferenceAsset _searchBackEnd = null; // Reference to the search back end animation
        [SerializeField] private AnimationReferenceAsset _searchFrontEnd = null; // Reference to the search front end animation
        [SerializeField] private AnimationReferenceAsset _stomping = null; // Reference to the stomping animation
        [SerializeField] private AnimationReferenceAsset _celebration = null; // Reference to the celebration animation

        [Space]
        [Header("Procedural animations variables")]
        [SerializeField] List<SkeletonUtilityBone> _explodingBones = new List<SkeletonUtilityBone>();
        /// <summary>
        /// Both ranges are passed as (min, max) to Random.Range and added to each exploding bone's
        /// world position; the defaults of zero leave the pieces in place.
        /// </summary>
        [SerializeField] Vector2 _explosionVerticalRange = Vector2.zero;
        [SerializeField] Vector2 _explosionHorizontalRange = Vector2.zero;

        [Space]
        [Header("Procedural animations variables")]
        [SerializeField] List<MeshRenderer> _meshToDisableOnRestart = new List<MeshRenderer>();


        private FrameRateLimiter _myFrameRateLimiter = null;

        private CharacterBoneController _shoulderController = null;
        private CharacterBoneController _spineUpController = null;
        private CharacterBoneController _spineDownController = null;

        /// <summary>
        /// Duration in seconds of every explosion tween, for movement and rotation alike.
        /// </summary>
        private readonly float _EXPLOSTION_TIME = 3f;


        //Stored variables
        private int _randomAnimation = 0;
        /// <summary>
        /// ScaleX read from the skeleton at the start of SetCharacterFlip; its sign is the current
        /// facing.
        /// </summary>
        private float _currentScaleX = 1f;
        /// <summary>
        /// Facing wanted this frame: 1 or -1 from aim, physics or script mode, else left equal to
        /// the current ScaleX so nothing flips.
        /// </summary>
        private float _targetScale = 1f;
        /// <summary>
        /// When set, the facing changes instantly by negating ScaleX rather than by playing the
        /// flip animation on track 7.
        /// </summary>
        private bool _skipFlipAnimation = false;
        private CharacterStatus.CharacterAnimationStates _currentAnimationState = CharacterStatus.CharacterAnimationStates.Clear;
        private AnimationReferenceAsset _nextAnimation = null;
        /// <summary>
        /// Tracks whether the listed meshes are shown, so ProcessAnimation turns them back on once
        /// after DisableMesh in ResetAnimations.
        /// </summary>
        private bool _meshesEnable = false;


        #region MonoBehaviour functions

        // Function to do all necessary initializations for character
        protected override void Initialization()
        {
            base.Initialization();

            // Save frame rate limiter
            _myFrameRateLimiter = GetComponent<FrameRateLimiter>();
        }

        // Late initialization (can use all the scripts initialized already)
        protected override void LateInitialization()
        {
            base.LateInitialization();

            // Setting of the event for sfx
            _skeletonAnimation.AnimationState.Event += _characterSFXController.HandleSpineEvent;
            // The SFX controller is told both of Spine events and of each animation start; both
            // handlers stay attached for the life of the state.
            _skeletonAnimation.AnimationState.Start += _characterSFXController.HandleSpineAnimation;

            // The three lookups may fail and leave their controller null; SetSpineOverride calls
            // all three without checks, so the character must register these bones.
            OverridenBones.TryGetValue(OverridableBones.RIGHT_SHOULDER, out _shoulderController);

            OverridenBones.TryGetValue(OverridableBones.SPINEUP, out _spineUpController);

            OverridenBones.TryGetValue(OverridableBones.SPINEDOWN, out _spineDownController);

            EnableMesh();
        }

        #endregion

        #region Messages to others scripts

        /// <summary>
        /// Runs once per animation update: it drains every queued request, then updates bone
        /// overrides, then facing, in that order.
        /// </summary>
        public override void ProcessAnimation()
        {
            // ResetAnimations hides the meshes, so the first frame that animates again shows them.
            if (!_meshesEnable)
            {
                EnableMesh();
            }

            // Because caution tap deactivate the exit ladder and result to be flip...
            if (_character.CharacterMode.CurrentState != CharacterStatus.CharacterModes.Script && FlipVariableScriptMode != 0)
                FlipVariableScriptMode = 0;

            // Cycle the dictionary..
            foreach (KeyValuePair<int, List<AnimationStructs.AnimationRequest>> item in _character.NextAnimationDictionary)
            {
                foreach (AnimationStructs.AnimationRequest animation in item.Value)
                {
                    if (Debugging)
                        Debug.Log(animation.AnimationState);

                    // Set the animation on the current track...
                    _character.CurrentAnimationStateDictionary.TryGetValue(item.Key, out _currentAnimationState);
                    // A request is skipped only when the track already holds the same state and
                    // has an animation entry, so repeated requests for a looping state do not
                    // restart it.
                    if (_currentAnimationState != animation.AnimationState || !_character.CurrentAnimationDictionary.ContainsKey(item.Key))
                    {
                        SetAnimationOnTrack(animation.AnimationState,
                                            item.Key,
                                            animation.Loop,
                                            animation.Delay,
                                            animation.AlphaOverride,
                                            animation.MixTime,
                                            animation.TimeScale,
                                            animation.Add,
                                            animation.ClearOnEnd);
                    }
                }

                // Requests are used once; the lists are emptied here and not removed, so the
                // dictionary keys stay for later frames.
                item.Value.Clear();
            }

            // Set spine override if needed
            SetSpineOverride();

            // Set character flip
            if (!IsFlipping)
                SetCharacterFlip();
        }

        /// <summary>
        /// Returns the character to a clean state for a restart: queued requests dropped, aim and
        /// flip reset, tracks cleared to setup pose, exploded bones given back to the skeleton,
        /// meshes hidden.
        /// </summary>
        public override void ResetAnimations()
        {
            // Clear the dictionary..
            foreach (KeyValuePair<int, List<AnimationStructs.AnimationRequest>> item in _character.NextAnimationDictionary)
            {
                item.Value.Clear();
            }

            // Clear skeleton of action.
            AimDirection = 0;

            // A frozen skeleton with timeScale 0 would not play the restarted animations.
            UnfreezeAnimation();
            IsFlipping = false;
            // Facing goes back to 1 directly; IsFlipping is cleared first so a flip left half-done
            // does not negate the scale again through its Interrupt handler.
            _skeletonAnimation.skeleton.ScaleX = 1;
            AnimationFlip = false;

            _skeletonAnimation.AnimationState.ClearTracks();
            // SetToSetupPose comes after ClearTracks so the pose does not hold the last frame of
            // the cleared animations.
            _skeletonAnimation.skeleton.SetToSetupPose();

            _character.CurrentAnimationStateDictionary.Clear();
            _character.CurrentAnimationDictionary.Clear();

            foreach (SkeletonUtilityBone item in _explodingBones)
            {
                // Follow hands the bones back to the skeleton after ExplodeSkeleton put them in
                // Override mode.
                item.mode = SkeletonUtilityBone.Mode.Follow;
            }

            DisableMesh();
        }

        /// <summary>
        /// Maps a state to its animation and either sets it (replacing the track) or adds it
        /// (queued after the current entry with the given delay), then records state and animation
        /// for the track.
        /// </summary>
        public void SetAnimationOnTrack(CharacterStatus.CharacterAnimationStates state, int track, bool loop, float delay, float alphaOverride, float mixTime, float timeScale, bool add, bool clearOnEnd)
        {
            // Reset each call so a state with no mapped animation records null instead of the
            // previous call's animation.
            _nextAnimation = null;

            // Check requested animation
            if (state == CharacterStatus.CharacterAnimationStates.Clear)
            {
                // Clear removes the track and its dictionary entries and returns before anything
                // is recorded, so a cleared track looks never set.
                _skeletonAnimation.state.ClearTrack(track);
                // Clear from dictionary
                ClearDictionaryEntry(track);
                return;
            }

            if (state == CharacterStatus.CharacterAnimationStates.Idle)
                _nextAnimation = _idle;
            else if (state == CharacterStatus.CharacterAnimationStates.WalkForward)
                _nextAnimation = _walkForward;
            else if (state == CharacterStatus.CharacterAnimationStates.RunForward)
                _nextAnimation = _runForward;
            else if (state == CharacterStatus.CharacterAnimationStates.WalkBackward)
                _nextAnimation = _walkBack;
            else if (state == CharacterStatus.CharacterAnimationStates.RunBackward)
                _nextAnimation = _runBack;
            else if (state == CharacterStatus.CharacterAnimationStates.FallIdle)
                _nextAnimation = _fallIdle;
            else if (state == CharacterStatus.CharacterAnimationStates.Land)
                _nextAnimation = _land;
            else if (state == CharacterStatus.CharacterAnimationStates.LandHighHeights)
                _nextAnimation = _land;
            else if (state == CharacterStatus.CharacterAnimationStates.LandVeryHighHeights)
                _nextAnimation = _land;
            else if (state == CharacterStatus.CharacterAnimationStates.Melee)
                _nextAnimation = _melee;
            else if (state == CharacterStatus.CharacterAnimationStates.MeleeRun)
                _nextAnimation = _meleeRun;
            else if (state == CharacterStatus.CharacterAnimationStates.ShootStart)
                _nextAnimation = _idle;
            else if (state == CharacterStatus.CharacterAnimationStates.ShootIdle)
                _nextAnimation = _idle;
            else if (state == CharacterStatus.CharacterAnimationStates.FreeStart)
                _nextAnimation = _freeStart;
            else if (state == CharacterStatus.CharacterAnimationStates.FreeContinue)
                _nextAnimation = _freeContinue;
            else if (state == CharacterStatus.CharacterAnimationStates.FreeEnd)
                _nextAnimation = _freeEnd;
            else if (state == CharacterStatus.CharacterAnimationStates.ControlStart)
                _nextAnimation = _controlStart;
            else if (state == CharacterStatus.CharacterAnimationStates.ControlIdle)
                _nextAnimation = _controlIdle;
            else if (state == CharacterStatus.CharacterAnimationStates.ControlEnd)
                _nextAnimation = _controlEnd;
            else if (state == CharacterStatus.CharacterAnimationStates.ControlMidair)
                _nextAnimation = _controlIdleMidair;
            else if (state == CharacterStatus.CharacterAnimationStates.SuicideStart)
                _nextAnimation = _suicideStart;
            else if (state == CharacterStatus.CharacterAnimationStates.SuicideIdle)
                _nextAnimation = _suicideContinue;
            else if (state == CharacterStatus.CharacterAnimationStates.Stun)
                _nextAnimation = _stun;
            else if (state == CharacterStatus.CharacterAnimationStates.PreHunt)
                _nextAnimation = _preHunt;
            else if (state == CharacterStatus.CharacterAnimationStates.DieFromGeneric)
                _nextAnimation = _dieFromGeneric;
            else if (state == CharacterStatus.CharacterAnimationStates.DieFromCrush)
                _nextAnimation = _dieFromCrush;
            else if (state == CharacterStatus.CharacterAnimationStates.DieFromExplosion)
                ExplodeSkeleton();
            else if (state == CharacterStatus.CharacterAnimationStates.DieFromMeleeBack)
                _nextAnimation = _dieFromMeleeBack;
            else if (state == CharacterStatus.CharacterAnimationStates.DieFromMeleeFront)
                _nextAnimation = _dieFromMeleeFront;
            else if (state == CharacterStatus.CharacterAnimationStates.Teleport)
                _nextAnimation = _teleport;
            else if (state == CharacterStatus.CharacterAnimationStates.TeleportingIdle)
                _nextAnimation = _teleportIdle;
            else if (state == CharacterStatus.CharacterAnimationStates.Flip)
                _nextAnimation = _flip;
            else if (state == CharacterStatus.CharacterAnimationStates.RollingDownSlope)
                _nextAnimation = _rollingDownSlope;
            else if (state == CharacterStatus.CharacterAnimationStates.InteractWithAILeverStart)
                _nextAnimation = _interactWithAILeverStart;
            else if (state == CharacterStatus.CharacterAnimationStates.InteractWithAILeverIdle)
                _nextAnimation = _interactWithAILeverIdle;
            else if (state == CharacterStatus.CharacterAnimationStates.InteractWithAILeverEnd)
                _nextAnimation = _interactWithAILeverEnd;
            else if (state == CharacterStatus.CharacterAnimationStates.InteractWithSevenLever)
                _nextAnimation = _interactWithSevenLever;
            else if (state == CharacterStatus.CharacterAnimationStates.SearchStart)
                _nextAnimation = _searchFrontStart;
            else if (state == CharacterStatus.CharacterAnimationStates.SearchFrontIdle)
                _nextAnimation = _searchFrontIdle;
            else if (state == CharacterStatus.CharacterAnimationStates.SearchTurnBack)
                _nextAnimation = _searchBackStart;
            else if (state == CharacterStatus.CharacterAnimationStates.SearchBackIdle)
                _nextAnimation = _searchBackIdle;
            else if (state == CharacterStatus.CharacterAnimationStates.SearchBackEnd)
                _nextAnimation = _searchBackEnd;
            else if (state == CharacterStatus.CharacterAnimationStates.SearchFrontEnd)
                _nextAnimation = _searchFrontEnd;
            else if (state == CharacterStatus.CharacterAnimationStates.Stomp)
                _nextAnimation = _stomping;
            else if (state == CharacterStatus.CharacterAnimationStates.EnemyCelebrating)
                _nextAnimation = _celebration;
            else if (state == CharacterStatus.CharacterAnimationStates.HuntIdle)
            {
                // Random.Range with int bounds excludes the upper bound, so any index in the list
                // can be picked; an empty list throws here.
                _randomAnimation = Random.Range(0, _huntIdle.Count);
                _nextAnimation = _huntIdle[_randomAnimation];
            }

            // Apply animation
            TrackEntry requestedEntry = null;
            if (state == CharacterStatus.CharacterAnimationStates.Empty && !add)
                requestedEntry = _skeletonAnimation.AnimationState.SetEmptyAnimation(track, mixTime);
            else if (state == CharacterStatus.CharacterAnimationStates.Empty & add)
                requestedEntry = _skeletonAnimation.AnimationState.AddEmptyAnimation(track, mixTime, delay);
            else if (state == CharacterStatus.CharacterAnimationStates.Clear)
                _skeletonAnimation.AnimationState.ClearTrack(track);
            else if (!add && _nextAnimation != null)
                requestedEntry = _skeletonAnimation.AnimationState.SetAnimation(track, _nextAnimation, loop);
            else if (_nextAnimation != null)
                requestedEntry = _skeletonAnimation.AnimationState.AddAnimation(track, _nextAnimation, loop, delay);
            if (requestedEntry != null)
                requestedEntry.MixDuration = mixTime;

            // Clear TrackEntry when finish
            if (clearOnEnd)
                _skeletonAnimation.AnimationState.GetCurrent(track).End += ClearDictionaryEntry;

            // The alpha and time scale fall on the entry just set or added, even when an added
            // entry is queued and not current yet.
            if (requestedEntry != null)
            {
                requestedEntry.Alpha = alphaOverride;
                requestedEntry.TimeScale = timeScale;
            }

            // Save the state and animation into the dictionaries
            _character.CurrentAnimationStateDictionary[track] = state;
            // States with no mapped animation, such as DieFromExplosion and Empty, store null,
            // which still counts as an entry for the ContainsKey check in ProcessAnimation.
            _character.CurrentAnimationDictionary[track] = _nextAnimation;
        }

        /// <summary>
        /// Picks a target facing from script mode, aim or physics and turns the skeleton toward it,
        /// either instantly or through the flip animation on track 7.
        /// </summary>
        public void SetCharacterFlip()
        {
            _currentScaleX = _skeletonAnimation.skeleton.ScaleX;
            _targetScale = _skeletonAnimation.skeleton.ScaleX;
            _skipFlipAnimation = false;

            // In script mode a nonzero FlipVariableScriptMode overrides every state-based choice
            // and always goes through the flip animation.
            if (_character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Script && FlipVariableScriptMode != 0)
            {
                _targetScale = FlipVariableScriptMode;
            }
            else
            {
                // Every track is looked at and later matches overwrite earlier ones, so the result
                // depends on the order of the dictionary's values.
                foreach (CharacterStatus.CharacterAnimationStates item in _character.CurrentAnimationStateDictionary.Values)
                {

                    // Locomotion and idle states follow the aim while aiming and otherwise face
                    // the way physics reports, with the flip animation.
                    if (item == CharacterStatus.CharacterAnimationStates.WalkForward
                        || item == CharacterStatus.CharacterAnimationStates.RunForward
                        || item == CharacterStatus.CharacterAnimationStates.Idle
                        || item == CharacterStatus.CharacterAnimationStates.WalkBackward
                        || item == CharacterStatus.CharacterAnimationStates.RunBackward
                        || item == CharacterStatus.CharacterAnimationStates.InteractWithSevenLever)
                    {
                        // Follow the cursor
                        if (AimDirection != 0)
                        {
                            // Facing the aim is instant, so turning to the cursor never waits for
                            // the flip animation.
                            _targetScale = AimDirection;
                            _skipFlipAnimation = true;
                            continue;
                        }

                        // Flip with running direction
                        _targetScale = _characterPhysicsController.CollisionInformation.IsFlip;
                        continue;
                    }

                    // Force the orientation on direction
                    if (item == CharacterStatus.CharacterAnimationStates.FallIdle
                        || item == CharacterStatus.CharacterAnimationStates.Land
                        || item == CharacterStatus.CharacterAnimationStates.LandHighHeights
                        || item == CharacterStatus.CharacterAnimationStates.Melee
                        || item == CharacterStatus.CharacterAnimationStates.MeleeRun)
                    {
                        // Airborne, landing and melee states snap to the physics direction at
                        // once, since playing a flip during them would clash with their own
                        // motion.
                        _targetScale = _characterPhysicsController.CollisionInformation.IsFlip;
                        _skipFlipAnimation = true;
                    }
                }
            }

            // A flip is started only if the facing differs and none is under way; the change is
            // applied by negating ScaleX, so the target's sign matters, not its size.
            if (_targetScale != _currentScaleX && !IsFlipping)
            {
                if (_skipFlipAnimation)
                {
                    _skeletonAnimation.skeleton.ScaleX = -_skeletonAnimation.skeleton.ScaleX;
                    AnimationFlip = _skeletonAnimation.skeleton.ScaleX < 0;
                    return;
                }

                // Track 7 is set aside for the flip: cleared first so the flip starts fresh, then
                // played with a 0.05 s mix.
                IsFlipping = true;
                SetAnimationOnTrack(CharacterStatus.CharacterAnimationStates.Clear, 7, false, 0, 1f, 0, 1f, false, false);
                SetAnimationOnTrack(CharacterStatus.CharacterAnimationStates.Flip, 7, false, 0, 1f, .05f, 1f, false, false);
                // The scale is negated when the flip entry is interrupted, which happens as the
                // empty animation queued after it takes over, so the skeleton turns at the end of
                // the flip.
                _skeletonAnimation.AnimationState.GetCurrent(7).Interrupt += FlipSkeleton;
                // An added empty entry ends track 7 after the flip, and clearOnEnd drops its
                // dictionary entry when that entry ends.
                SetAnimationOnTrack(CharacterStatus.CharacterAnimationStates.Empty, 7, false, 0, 1f, 0, 1f, true, true);
            }
        }

        /// <summary>
        /// Releases the aim overrides when any track plays a state that does not allow aiming, when
        /// there is no aim, or when a melee animation is playing.
        /// </summary>
        public void SetSpineOverride()
        {
            foreach (CharacterStatus.CharacterAnimationStates item in _character.CurrentAnimationStateDictionary.Values)
            {
                // Because && binds tighter than ||, this reads as: the state is outside the
                // aim-friendly set, or AimDirection is 0.
                if (item != CharacterStatus.CharacterAnimationStates.Clear
                    && item != CharacterStatus.CharacterAnimationStates.Empty
                    && item != CharacterStatus.CharacterAnimationStates.Idle
                    && item != CharacterStatus.CharacterAnimationStates.RunForward
                    && item != CharacterStatus.CharacterAnimationStates.WalkForward
                    && item != CharacterStatus.CharacterAnimationStates.RunBackward
                    && item != CharacterStatus.CharacterAnimationStates.WalkBackward
                    && item != CharacterStatus.CharacterAnimationStates.ShootStart
                    && item != CharacterStatus.CharacterAnimationStates.ShootIdle
                    || AimDirection == 0)
                {
                    // The shoulder is dropped at once while the spine bones fade out over a tween,
                    // so the upper body eases back.
                    _shoulderController.StopOverride();
                    _spineUpController.SmoothStopOverride();
                    _spineDownController.SmoothStopOverride();
                    break;
                }
            }
            foreach (var track in _skeletonAnimation.AnimationState.Tracks)
            {
                // Melee is matched by animation name on the live Spine tracks and not by the
                // stored state, so it is also caught when playing on a track the dictionary does
                // not show.
                if (track != null)
                    if (track.Animation.Name.Equals(_meleeRun.name) || track.Animation.Name.Equals(_melee.name))
                    {
                        _shoulderController.StopOverride();
                        _spineUpController.SmoothStopOverride();
                        _spineDownController.SmoothStopOverride();
                        break;
                    }
            }
        }


        public override void FreezeAnimation()
        {
            _skeletonAnimation.timeScale = 0f;
        }

        public override void UnfreezeAnimation()
        {
            _skeletonAnimation.timeScale = 1f;
        }
        #endregion

        #region Animation Methods

        /// <summary>
        /// Stops all animation and drives each listed bone with DOTween to a random offset and spin
        /// over _EXPLOSTION_TIME, using OutCubic so parts slow as they land.
        /// </summary>
        private void ExplodeSkeleton()
        {
            // Tracks are cleared before taking over bones so no animation fights the tweens.
            _skeletonAnimation.AnimationState.ClearTracks();

            foreach (SkeletonUtilityBone item in _explodingBones)
            {
                // Override mode lets the bone transforms drive the skeleton, so the tweened
                // positions show on the mesh; ResetAnimations sets Follow again.
                item.mode = SkeletonUtilityBone.Mode.Override;
                item.transform.DOMoveY(item.transform.position.y + Random.Range(_explosionVerticalRange.x,
                                                                                 _explosionVerticalRange.y),
                                                                                 _EXPLOSTION_TIME,
                                                                                 false).SetEase<Tweener>(Ease.OutCubic);
                item.transform.DOMoveX(item.transform.position.x + Random.Range(_explosionHorizontalRange.x,
                                                                                 _explosionHorizontalRange.y),
                                                                                 _EXPLOSTION_TIME,
                                                                                 false).SetEase<Tweener>(Ease.OutCubic);
                // The random angle goes into the Y of the Euler vector, turning each part around
                // the vertical axis.
                item.transform.DORotate(new Vector3(0f, Random.Range(-360, 360)), _EXPLOSTION_TIME);
            }
        }

        #endregion
        #region DictionaryManager

        /// <summary>
        /// Track End handler for clearOnEnd entries; it removes that track's records so the next
        /// request for the same state is not skipped.
        /// </summary>
        void ClearDictionaryEntry(TrackEntry e)
        {
            _character.CurrentAnimationStateDictionary.Remove(e.TrackIndex);
            _character.CurrentAnimationDictionary.Remove(e.TrackIndex);
        }

        void ClearDictionaryEntry(int track)
        {
            _character.CurrentAnimationStateDictionary.Remove(track);
            _character.CurrentAnimationDictionary.Remove(track);
        }
        #endregion

        // Event to set completed flip
        void FlipSkeleton(TrackEntry e)
        {
            // Cleared before the scale changes so SetCharacterFlip may start the next flip on a
            // later frame.
            IsFlipping = false;

            _skeletonAnimation.skeleton.ScaleX = -_skeletonAnimation.skeleton.ScaleX;
            AnimationFlip = _skeletonAnimation.skeleton.ScaleX < 0;
        }

        #region MeshVisibility

        ///<summary>
        ///Function to enable all meshes listed in the array
        ///</summary>
        private void EnableMesh()
        {
            // Meshes in this list are hidden by DisableMesh on restart and shown again by the next
            // ProcessAnimation.
            foreach (MeshRenderer item in _meshToDisableOnRestart)
            {
                item.enabled = true;
            }
            _meshesEnable = true;
        }

        //<summary>
        //Function to disable all meshes listed in the array
        //</summary>
        private void DisableMesh()
        {
            foreach (MeshRenderer item in _meshToDisableOnRestart)
            {
                item.enabled = false;
            }
            _meshesEnable = false;
        }

        #endregion

        /// <summary>
        /// Skeleton updates are switched through the FrameRateLimiter component taken in
        /// Initialization.
        /// </summary>
        public override void EnableSkeleton()
        {
            if (!_myFrameRateLimiter.enabled)
            {
                _myFrameRateLimiter.enabled = true;
            }
        }

        public override void DisableSkeleton()
        {
            if (_myFrameRateLimiter.enabled)
            {
                _myFrameRateLimiter.enabled = false;
            }
        }
    }

    #region Structs
    public class AnimationStructs : MonoBehaviour
    {
        /// <summary>
        /// Struct that stores the variables useful to create an entry to be inserted in the animation request dictionary
        /// </summary>
        public struct AnimationRequest
        {
            /// <summary>
            /// Type of the animation to request
            /// </summary>
            public CharacterStatus.CharacterAnimationStates AnimationState;
            /// <summary>
            /// Variable for setting if the animation loops
            /// </summary>
            public bool Loop;
            /// <summary>
            /// Variable to set the delay at which the animation starts
            /// </summary>
            public float Delay;
            /// <summary>
            /// Variable to set the overriden alpha of the animation
            /// </summary>
            public float AlphaOverride;
            /// <summary>
            /// Variable to set the animation mixing time. This variable lets you do a lerp when transitioning from this animation to another one
            /// </summary>
            public float MixTime;
            /// <summary>
            /// Variable to set the customized timescale of the animation
            /// </summary>
            public float TimeScale;
            /// <summary>
            /// Variable for setting if the animation is add or set
            /// </summary>
            public bool Add;
            /// <summary>
            /// Variable for setting the clearing of the animation at the end
            /// </summary>
            public bool ClearOnEnd;

            /// <summary>
            /// Defaults make a looping, fully weighted, set (not added) request with 0.2 s mix and
            /// normal speed.
            /// </summary>
            public AnimationRequest(CharacterStatus.CharacterAnimationStates animationState, bool loop = true, float delay = 0, float alphaOverride = 1, float mixTime = .2f, float timeScale = 1f, bool add = false, bool clearOnEnd = false)
            {
                AnimationState = animationState;
                Loop = loop;
                Delay = delay;
                AlphaOverride = alphaOverride;
                MixTime = mixTime;
                TimeScale = timeScale;
                Add = add;
                ClearOnEnd = clearOnEnd;
            }
        }
    }
    #endregion
}
