/*
 * Drives a Spine skeleton for a flying drone character by turning queued animation-state requests
 * into Spine track entries, and keeps the character's per-track state and animation dictionaries
 * in step with what was set. ProcessAnimation is the per-frame entry point: it drains
 * _character.NextAnimationDictionary through SetAnimationOnTrack, then calls SetSpineOverride to
 * release the aiming bone overrides and, unless a flip is underway, SetCharacterFlip to turn the
 * skeleton toward the aim or movement direction. A flip either negates the skeleton's ScaleX at
 * once or plays a flip animation on track 7, and the negation happens when that entry is
 * interrupted. Death by crush or explosion scatters chosen bones with DOTween instead of playing
 * an animation, and ResetAnimations undoes this along with all track, pose and flip state.
 */
using DG.Tweening;
using Spine;
using Spine.Unity;
using System.Collections.Generic;
using UnityEngine;

namespace SelveRa.EvbeLia
{
    public class DroneCharacterAnimationControllerV2 : CharacterAnimationController
    {  
        /// <summary>
        /// Animation assets assigned in the inspector, picked by SetAnimationOnTrack from the
        /// requested state; a null field makes that state set nothing on its track.
        /// </summary>
        [Header("Animations")]
        [SerializeField]
        private SkeletonAnimation _skeletonAnimation;

        [SerializeField]
        private AnimationReferenceAsset _idle;
        [SerializeField]
        private AnimationReferenceAsset _flyForward;
        [SerializeField]
        private AnimationReferenceAsset _flyBackward;
        [SerializeField]
        private AnimationReferenceAsset _flyUp;
        [SerializeField]
        private AnimationReferenceAsset _flyDown;
        [SerializeField]
        private AnimationReferenceAsset _collision;
        [SerializeField]
        private AnimationReferenceAsset _stun;
        [SerializeField]
        private AnimationReferenceAsset _suicideStart;
        [SerializeField]
        private AnimationReferenceAsset _suicideContinue;
        [SerializeField]
        private AnimationReferenceAsset _dieFromGeneric;
        [SerializeField]
        private AnimationReferenceAsset _dieFromMeleeBack;
        [SerializeField]
        private AnimationReferenceAsset _dieFromMeleeFront;
        [SerializeField]
        private AnimationReferenceAsset _flip;
        [SerializeField]
        private AnimationReferenceAsset _melee;
        [SerializeField]
        private AnimationReferenceAsset _searchFrontStart;
        [SerializeField]
        private AnimationReferenceAsset _searchFrontIdle;
        [SerializeField]
        private AnimationReferenceAsset _searchBackStart;
        [SerializeField]
        private AnimationReferenceAsset _searchBackIdle;
        [SerializeField]
        private AnimationReferenceAsset _searchBackEnd;
        [SerializeField]
        private AnimationReferenceAsset _searchFrontEnd;
        /// <summary>
        /// These play for the InteractWithAILeverStart, Idle and End states and for
        /// InteractWithSevenLever, through the first matching branches of SetAnimationOnTrack.
        /// </summary>
        [SerializeField]
        private AnimationReferenceAsset _usingActivatorStart;
        [SerializeField]
        private AnimationReferenceAsset _usingActivatorIdle;
        [SerializeField]
        private AnimationReferenceAsset _usingActivatorEnd;
        [SerializeField]
        private AnimationReferenceAsset _usingSevenActivator;
        [SerializeField]
        private AnimationReferenceAsset _freeingStart;
        [SerializeField]
        private AnimationReferenceAsset _freeingEnd;
        [SerializeField]
        private AnimationReferenceAsset _freeingIdle;
        [SerializeField]
        private AnimationReferenceAsset _preHunt;
        [SerializeField]
        private AnimationReferenceAsset _controlStart;
        [SerializeField]
        private AnimationReferenceAsset _controlIdle;
        [SerializeField]
        private AnimationReferenceAsset _controlEnd;
        [SerializeField]
        private AnimationReferenceAsset _interactWithSevenLever;
        [SerializeField]
        private AnimationReferenceAsset _interactWithAILeverStart;
        [SerializeField]
        private AnimationReferenceAsset _interactWithAILeverIdle;
        [SerializeField]
        private AnimationReferenceAsset _interactWithAILeverEnd;
        [SerializeField]
        private AnimationReferenceAsset _celebration;

        /// <summary>
        /// Bones that ExplodeSkeleton switches to Override mode and tweens away; ResetAnimations
        /// returns them to Follow mode.
        /// </summary>
        [Header("Procedural animations variables")]
        [SerializeField]
        private List<SkeletonUtilityBone> _explodingBones = new List<SkeletonUtilityBone>();

        /// <summary>
        /// Random vertical offset range for each exploding bone, read as x = minimum and y =
        /// maximum world units added to the bone's current Y; the zero default moves nothing.
        /// </summary>
        [SerializeField]
        private Vector2 _explosionVerticalRange = Vector2.zero;

        /// <summary>
        /// Random horizontal offset range, x = minimum and y = maximum, added to each exploding
        /// bone's current X.
        /// </summary>
        [SerializeField]
        private Vector2 _explosionHorizontalRange = Vector2.zero;

        [Space]
        [Header("Procedural animations variables")]

        [SerializeField]
        private List<MeshRenderer> _meshToDisableOnRestart = new List<MeshRenderer>();

        /// <summary>
        /// Duration in seconds of every explosion tween in ExplodeSkeleton.
        /// </summary>
        private readonly float _EXPLOSTION_TIME = 3.0f;

        /// <summary>
        /// Component toggled by EnableSkeleton and DisableSkeleton, fetched once in Initialization.
        /// </summary>
        private FrameRateLimiter _myFrameRateLimiter;
        /// <summary>
        /// Bone override controllers taken from OverridenBones in LateInitialization;
        /// SetSpineOverride calls them without a null check, so all three keys are expected to be
        /// present.
        /// </summary>
        private CharacterBoneController _shoulderController;
        private CharacterBoneController _spineUpController;
        private CharacterBoneController _spineDownController;
        /// <summary>
        /// Scratch value for ProcessAnimation; it gets the enum default when a track has no
        /// recorded state.
        /// </summary>
        private CharacterStatus.CharacterAnimationStates _currentAnimationState;
        /// <summary>
        /// Scratch result of the state lookup in SetAnimationOnTrack; it stays null for Clear,
        /// Empty, explosion, teleport and unmapped states, and that null is what gets recorded for
        /// the track.
        /// </summary>
        private AnimationReferenceAsset _nextAnimation;
        /// <summary>
        /// Tracks whether _meshToDisableOnRestart is shown, so ProcessAnimation re-enables the
        /// meshes only once after a reset.
        /// </summary>
        private bool _meshesEnable;
        /// <summary>
        /// Scratch values rewritten on each SetCharacterFlip call: the current ScaleX, the ScaleX
        /// the drone should face, and whether to snap instead of playing the flip animation.
        /// </summary>
        private float _currentScaleX;
        private float _targetScale;
        private bool _skipFlipAnimation;

        protected override void Initialization()
        {
            base.Initialization();

            _myFrameRateLimiter = GetComponent<FrameRateLimiter>();
        }

        protected override void LateInitialization()
        {
            base.LateInitialization();

            // Spine events and animation starts are forwarded to the sound controller, so sounds
            // follow whatever this class puts on the tracks.
            _skeletonAnimation.AnimationState.Event += _characterSFXController.HandleSpineEvent;
            _skeletonAnimation.AnimationState.Start += _characterSFXController.HandleSpineAnimation;

            OverridenBones.TryGetValue(OverridableBones.RIGHT_SHOULDER, out _shoulderController);
            OverridenBones.TryGetValue(OverridableBones.SPINEUP, out _spineUpController);
            OverridenBones.TryGetValue(OverridableBones.SPINEDOWN, out _spineDownController);

            // Meshes start visible, which also sets _meshesEnable for ProcessAnimation.
            EnableMesh();
        }

        public override void ProcessAnimation()
        {
            // After ResetAnimations hid the meshes, the first processed frame shows them again.
            if (!_meshesEnable)
            {
                EnableMesh();
            }

            // Requests are applied in list order per track, so a later request in the same frame
            // can replace or queue after an earlier one on that track.
            foreach (int k in _character.NextAnimationDictionary.Keys)
            {
                foreach(AnimationStructs.AnimationRequest animation in _character.NextAnimationDictionary[k])
                {
                    if (Debugging)
                    {
                        Debug.Log(animation.AnimationState);
                    }

                    _character.CurrentAnimationStateDictionary.TryGetValue(k, out _currentAnimationState);
                    // A request is skipped only when the track already records that same state;
                    // for example, a second Idle request on track 0 while track 0 holds Idle does
                    // nothing, but Idle after FlyingForward is set again. The ContainsKey test
                    // covers the case where TryGetValue fell back to the enum default.
                    if (_currentAnimationState != animation.AnimationState || !_character.CurrentAnimationDictionary.ContainsKey(k))
                    {
                        SetAnimationOnTrack(animation.AnimationState, k, animation.Loop, animation.Delay, animation.AlphaOverride, animation.MixTime, animation.TimeScale, animation.Add, animation.ClearOnEnd);
                    }
                }
                // Only the list is emptied, not the key, so the dictionary is not modified while
                // its keys are enumerated.
                _character.NextAnimationDictionary[k].Clear();
            }

            SetSpineOverride();
            // While the flip animation on track 7 is playing, no new flip is started; FlipSkeleton
            // clears IsFlipping when that entry is interrupted.
            if (!IsFlipping)
            {
                SetCharacterFlip();
            }
        }

        public override void ResetAnimations()
        {
            // Pending requests are dropped first, so nothing queued before the reset is replayed
            // by the next ProcessAnimation.
            foreach(List<AnimationStructs.AnimationRequest> animationRequests in _character.NextAnimationDictionary.Values)
            {
                animationRequests.Clear();
            }

            AimDirection = 0;
            UnfreezeAnimation();
            IsFlipping = false;
            // ScaleX and AnimationFlip go back to facing right, and IsFlipping is cleared so a
            // flip cut short by the reset does not block later flips.
            _skeletonAnimation.skeleton.ScaleX = 1.0f;
            AnimationFlip = false;
            // Tracks are cleared before the setup pose is applied, and the dictionaries are
            // emptied to match, so every state request after the reset counts as new in
            // ProcessAnimation.
            _skeletonAnimation.AnimationState.ClearTracks();
            _skeletonAnimation.skeleton.SetToSetupPose();
            _character.CurrentAnimationStateDictionary.Clear();
            _character.CurrentAnimationDictionary.Clear();

            // Undoes ExplodeSkeleton by letting the bones follow the skeleton again.
            foreach (SkeletonUtilityBone skeletonUtilityBone in _explodingBones)
            {
                skeletonUtilityBone.mode = SkeletonUtilityBone.Mode.Follow;
            }

            DisableMesh();
        }

        /// <summary>
        /// Maps a requested state to an animation asset, then sets it (add false) or queues it
        /// after the current entry (add true) on the given track. It applies mixTime, alpha and
        /// time scale to the new entry and records the state and asset for that track in the
        /// character's dictionaries.
        /// </summary>
        public void SetAnimationOnTrack(CharacterStatus.CharacterAnimationStates state, int track, bool loop, float delay, float alphaOverride, float mixTime, float timeScale, bool add, bool clearOnEnd)
        {
            _nextAnimation = null;
            // Clear wipes the track and forgets its dictionary entries, so the track's next
            // request is always applied by ProcessAnimation.
            if (state == CharacterStatus.CharacterAnimationStates.Clear)
            {
                _skeletonAnimation.AnimationState.ClearTrack(track);
                ClearDictionaryEntry(track);
                return;
            }

            if (state == CharacterStatus.CharacterAnimationStates.Idle)
            {
                _nextAnimation = _idle;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.FlyingForward)
            {
                _nextAnimation = _flyForward;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.FlyingBackward)
            {
                _nextAnimation = _flyBackward;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.FlyingUp)
            {
                _nextAnimation = _flyUp;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.FlyingDown)
            {
                _nextAnimation = _flyDown;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.Collision)
            {
                _nextAnimation = _collision;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.InteractWithAILeverStart)
            {
                _nextAnimation = _usingActivatorStart;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.InteractWithAILeverIdle)
            {
                _nextAnimation = _usingActivatorIdle;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.InteractWithAILeverEnd)
            {
                _nextAnimation = _usingActivatorEnd;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.InteractWithSevenLever)
            {
                _nextAnimation = _usingSevenActivator;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.Melee)
            {
                // Melee and MeleeRun share one asset; SetSpineOverride looks for it by name on
                // every track.
                _nextAnimation = _melee;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.MeleeRun)
            {
                _nextAnimation = _melee;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.ShootStart)
            {
                // Shooting states reuse the idle animation.
                _nextAnimation = _idle;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.ShootIdle)
            {
                _nextAnimation = _idle;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.FreeStart)
            {
                _nextAnimation = _freeingStart;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.FreeContinue)
            {
                _nextAnimation = _freeingIdle;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.FreeEnd)
            {
                _nextAnimation = _freeingEnd;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.ControlEnd)
            {
                _nextAnimation = _stun;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.SuicideStart)
            {
                _nextAnimation = _suicideStart;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.SuicideIdle)
            {
                _nextAnimation = _suicideContinue;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.PreHunt)
            {
                _nextAnimation = _preHunt;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.Stun)
            {
                _nextAnimation = _stun;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.DieFromGeneric)
            {
                _nextAnimation = _dieFromGeneric;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.DieFromMeleeBack)
            {
                _nextAnimation = _dieFromMeleeBack;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.DieFromMeleeFront)
            {
                _nextAnimation = _dieFromMeleeFront;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.DieFromCrush)
            {
                // Both crush and explosion deaths scatter the bones instead of setting an
                // animation; _nextAnimation stays null, so only the state is recorded.
                ExplodeSkeleton();
            }
            else if (state == CharacterStatus.CharacterAnimationStates.DieFromExplosion)
            {
                ExplodeSkeleton();
            }
            else if (state == CharacterStatus.CharacterAnimationStates.Teleport)
            {
                // Teleport states empty the track but still record their state, unlike Clear,
                // which removes the entry.
                _skeletonAnimation.AnimationState.ClearTrack(track);
            }
            else if (state == CharacterStatus.CharacterAnimationStates.TeleportingIdle)
            {
                _skeletonAnimation.AnimationState.ClearTrack(track);
            }
            else if (state == CharacterStatus.CharacterAnimationStates.SearchStart)
            {
                _nextAnimation = _searchFrontStart;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.SearchFrontIdle)
            {
                _nextAnimation = _searchFrontIdle;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.SearchTurnBack)
            {
                _nextAnimation = _searchBackStart;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.SearchBackIdle)
            {
                _nextAnimation = _searchBackIdle;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.SearchBackEnd)
            {
                _nextAnimation = _searchBackEnd;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.SearchFrontEnd)
            {
                _nextAnimation = _searchFrontEnd;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.Flip)
            {
                _nextAnimation = _flip;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.ControlStart)
            {
                _nextAnimation = _controlStart;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.ControlIdle)
            {
                _nextAnimation = _controlIdle;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.ControlEnd)
            {
                _nextAnimation = _controlEnd;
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
            else if (state == CharacterStatus.CharacterAnimationStates.InteractWithSevenLever)
            {
                _nextAnimation = _interactWithSevenLever;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.EnemyCelebrating)
            {
                _nextAnimation = _celebration;
            }

            TrackEntry requestedEntry = null;
            // Empty fades the track out over mixTime: set replaces the current entry at once,
            // while add queues the fade after delay seconds.
            if (state == CharacterStatus.CharacterAnimationStates.Empty & !add)
            {
                requestedEntry = _skeletonAnimation.AnimationState.SetEmptyAnimation(track, mixTime);
            }
            else if (state == CharacterStatus.CharacterAnimationStates.Empty & add)
            {
                requestedEntry = _skeletonAnimation.AnimationState.AddEmptyAnimation(track, mixTime, delay);
            }
            else if (state == CharacterStatus.CharacterAnimationStates.Clear)
            {
                _skeletonAnimation.AnimationState.ClearTrack(track);
            }
            else if (!add && _nextAnimation != null)
            {
                requestedEntry = _skeletonAnimation.AnimationState.SetAnimation(track, _nextAnimation, loop);
            }
            else if(_nextAnimation != null)
            {
                requestedEntry = _skeletonAnimation.AnimationState.AddAnimation(track, _nextAnimation, loop, delay);
            }
            // MixDuration is set after SetAnimation or AddAnimation, so the requested mixTime
            // replaces the default mix for this entry.
            if (requestedEntry != null)
            {
                requestedEntry.MixDuration = mixTime;
            }

            // The End handler goes on the track's current entry, which for an added request is the
            // entry playing before it; when that entry ends the track's dictionary entries are
            // removed.
            if (clearOnEnd && _skeletonAnimation.AnimationState.GetCurrent(track) != null)
            {
                _skeletonAnimation.AnimationState.GetCurrent(track).End += ClearDictionaryEntry;
            }

            // The alpha and time scale go on the entry just set or added, even when an added
            // entry is queued and not current yet.
            if (requestedEntry != null)
            {
                requestedEntry.Alpha = alphaOverride;
                requestedEntry.TimeScale = timeScale;
            }

            // The state is recorded even when no entry was created, such as for an unmapped state
            // or a null asset, which keeps ProcessAnimation from sending the same request again.
            _character.CurrentAnimationStateDictionary[track] = state;
            _character.CurrentAnimationDictionary[track] = _nextAnimation;
        }

        /// <summary>
        /// Decides which way the drone should face and flips it. In Script mode a nonzero
        /// FlipVariableScriptMode sets the target; otherwise movement and idle states take
        /// AimDirection when it is nonzero and the physics controller's IsFlip value when it is
        /// zero.
        /// </summary>
        public void SetCharacterFlip()
        {
            _currentScaleX = _skeletonAnimation.skeleton.ScaleX;
            _targetScale = _skeletonAnimation.skeleton.ScaleX;
            _skipFlipAnimation = false;

            // A zero FlipVariableScriptMode in Script mode falls through to the state-based rules
            // below.
            if(_character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Script && FlipVariableScriptMode != 0)
            {
                _targetScale = FlipVariableScriptMode;
            }
            else
            {
                // Every recorded track is checked, and states outside the listed ones leave the
                // target at the current scale; if no track holds a listed state, no flip happens.
                foreach(CharacterStatus.CharacterAnimationStates characterAnimationState in _character.CurrentAnimationStateDictionary.Values)
                {
                    switch (characterAnimationState)
                    {
                        case CharacterStatus.CharacterAnimationStates.Idle:
                        case CharacterStatus.CharacterAnimationStates.FlyingForward:
                        case CharacterStatus.CharacterAnimationStates.FlyingBackward:
                        case CharacterStatus.CharacterAnimationStates.FlyingUp:
                        case CharacterStatus.CharacterAnimationStates.FlyingDown:
                        case CharacterStatus.CharacterAnimationStates.InteractWithSevenLever:
                            {
                                // A nonzero aim turns the drone toward the aim with an instant
                                // snap rather than the flip animation.
                                if(AimDirection != 0)
                                {
                                    _targetScale = AimDirection;
                                    _skipFlipAnimation = true;
                                }
                                else
                                {
                                    _targetScale = _characterPhysicsController.CollisionInformation.IsFlip;
                                }
                            }
                            break;
                        default:
                            break;
                    }
                }
            }

            // For example, with ScaleX at 1 while idle and AimDirection at -1, the target is -1,
            // so the drone flips; with ScaleX already -1 nothing happens.
            if (_targetScale != _currentScaleX)
            {
                if (!IsFlipping)
                {
                    if (_skipFlipAnimation)
                    {
                        // The instant snap needs the aim point more than 1 unit from zero on X; a
                        // smaller value leaves the drone as it is, and the check runs again next
                        // frame.
                        if(Mathf.Abs(AimPoint.x) > 1)
                        {
                            // Negating ScaleX, rather than assigning the target, toggles the
                            // facing, and AnimationFlip mirrors the new sign.
                            _skeletonAnimation.skeleton.ScaleX = -_skeletonAnimation.skeleton.ScaleX;
                            AnimationFlip = _skeletonAnimation.skeleton.ScaleX < 0;
                        }
                    }
                    else
                    {
                        // Track 7 is cleared, the flip animation is set with a 0.05 s mix, and an
                        // Empty entry is queued behind it. When the queued Empty replaces the flip
                        // entry, Interrupt calls FlipSkeleton to negate ScaleX. Because clearOnEnd
                        // attaches to the flip entry, the end of the flip also removes track 7
                        // from the dictionaries.
                        IsFlipping = true;
                        SetAnimationOnTrack(CharacterStatus.CharacterAnimationStates.Clear, 7, false, 0, 1, 0, 1, false, false);
                        SetAnimationOnTrack(CharacterStatus.CharacterAnimationStates.Flip, 7, false, 0, 1, 0.05f, 1, false, false);
                        _skeletonAnimation.AnimationState.GetCurrent(7).Interrupt += FlipSkeleton;
                        SetAnimationOnTrack(CharacterStatus.CharacterAnimationStates.Empty, 7, false, 0, 1, 0, 1, true, true);
                    }
                }
            }
        }

        /// <summary>
        /// Releases the shoulder and spine bone overrides when aiming should not drive them: when
        /// AimDirection is zero while any track holds a recorded state, when a track holds a state
        /// outside the listed movement and shooting ones, or when any track plays the melee
        /// animation.
        /// </summary>
        public void SetSpineOverride()
        {
            foreach(CharacterStatus.CharacterAnimationStates characterAnimationState in _character.CurrentAnimationStateDictionary.Values)
            {
                // Listed states keep the overrides only while AimDirection is nonzero; for
                // example, FlyingForward with AimDirection 1 is skipped, but with AimDirection 0
                // it releases them.
                if((characterAnimationState == CharacterStatus.CharacterAnimationStates.Clear ||
                characterAnimationState == CharacterStatus.CharacterAnimationStates.Empty ||
                characterAnimationState == CharacterStatus.CharacterAnimationStates.Idle ||
                characterAnimationState == CharacterStatus.CharacterAnimationStates.FlyingUp ||
                characterAnimationState == CharacterStatus.CharacterAnimationStates.FlyingDown ||
                characterAnimationState == CharacterStatus.CharacterAnimationStates.FlyingForward ||
                characterAnimationState == CharacterStatus.CharacterAnimationStates.FlyingBackward ||
                characterAnimationState == CharacterStatus.CharacterAnimationStates.RunForward ||
                characterAnimationState == CharacterStatus.CharacterAnimationStates.WalkForward ||
                characterAnimationState == CharacterStatus.CharacterAnimationStates.RunBackward ||
                characterAnimationState == CharacterStatus.CharacterAnimationStates.WalkBackward ||
                characterAnimationState == CharacterStatus.CharacterAnimationStates.ShootStart ||
                characterAnimationState == CharacterStatus.CharacterAnimationStates.ShootIdle ||
                characterAnimationState == CharacterStatus.CharacterAnimationStates.Collision) && AimDirection != 0)
                {
                    continue;
                }

                _shoulderController.StopOverride();
                _spineUpController.SmoothStopOverride();
                _spineDownController.SmoothStopOverride();
                // The overrides are released once, and the loop then stops.
                break;
            }

            foreach(TrackEntry trackEntry in _skeletonAnimation.AnimationState.Tracks)
            {
                // The comparison uses the asset's object name, so the melee asset must carry the
                // same name as its Spine animation for this check to match.
                if(trackEntry != null && trackEntry.Animation.Name.Equals(_melee.name))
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
            // A zero time scale stops every track from advancing without clearing it, so
            // UnfreezeAnimation resumes from the same point.
            _skeletonAnimation.timeScale = 0f;
        }

        public override void UnfreezeAnimation()
        {
            _skeletonAnimation.timeScale = 1f;
        }

        /// <summary>
        /// Clears all tracks so animation no longer poses the bones, then hands each listed bone to
        /// its transform and tweens it away.
        /// </summary>
        private void ExplodeSkeleton()
        {
            _skeletonAnimation.AnimationState.ClearTracks();

            foreach (SkeletonUtilityBone b in _explodingBones)
            {
                // In Override mode the transform drives the bone, so the tweens below move the
                // bone in the skeleton.
                b.mode = SkeletonUtilityBone.Mode.Override;

                // Each bone moves by its own random offset from its current position over
                // _EXPLOSTION_TIME seconds, easing out. For example, a range of (1, 3) lifts a
                // bone at y = 2 to somewhere between 3 and 5.
                b.transform.DOMoveY(b.transform.position.y + UnityEngine.Random.Range(_explosionVerticalRange.x, _explosionVerticalRange.y), _EXPLOSTION_TIME).SetEase(Ease.OutCubic);
                b.transform.DOMoveX(b.transform.position.x + UnityEngine.Random.Range(_explosionHorizontalRange.x, _explosionHorizontalRange.y), _EXPLOSTION_TIME).SetEase(Ease.OutCubic);
                // The integer Random.Range gives a whole number of degrees from -360 up to 359
                // around the Y axis, applied over the same duration without easing set.
                b.transform.DORotate(new Vector3(0, UnityEngine.Random.Range(-360, 360)), _EXPLOSTION_TIME);
            }
        }

        /// <summary>
        /// Spine End handler form: removes the track that the ending entry was on.
        /// </summary>
        private void ClearDictionaryEntry(TrackEntry e)
        {
            _character.CurrentAnimationStateDictionary.Remove(e.TrackIndex);
            _character.CurrentAnimationDictionary.Remove(e.TrackIndex);
        }

        /// <summary>
        /// Form used by the Clear request, keyed by track number.
        /// </summary>
        private void ClearDictionaryEntry(int track)
        {
            _character.CurrentAnimationStateDictionary.Remove(track);
            _character.CurrentAnimationDictionary.Remove(track);
        }

        /// <summary>
        /// Interrupt handler for the flip entry on track 7: it ends the flip state and toggles the
        /// facing, so the skeleton turns at the moment the flip animation is replaced.
        /// </summary>
        private void FlipSkeleton(TrackEntry e)
        {
            IsFlipping = false;
            _skeletonAnimation.skeleton.ScaleX = -_skeletonAnimation.skeleton.ScaleX;
            AnimationFlip = _skeletonAnimation.skeleton.ScaleX < 0;
        }

        private void EnableMesh()
        {
            foreach (MeshRenderer m in _meshToDisableOnRestart)
            {
                m.enabled = true;
            }
            _meshesEnable = true;
        }

        private void DisableMesh()
        {
            foreach (MeshRenderer m in _meshToDisableOnRestart)
            {
                m.enabled = false;
            }
            _meshesEnable = false;
        }

        /// <summary>
        /// Both methods only toggle the FrameRateLimiter component and skip the write when it is
        /// already in the requested state.
        /// </summary>
        public override void EnableSkeleton()
        {
            if(!_myFrameRateLimiter.enabled)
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
}
