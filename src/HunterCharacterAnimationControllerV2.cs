/*
 * Turns per-track animation requests queued on the owning character into Spine playback on a
 * SkeletonAnimation, then faces and tilts the skeleton to match movement and slope.
 * ProcessAnimation is the per-tick entry point: it drains the character's NextAnimationDictionary
 * through SetAnimationOnTrack, which maps each state to a clip and records what each track now
 * plays in the character's two current-animation dictionaries. SetCharacterFlip reads those
 * recorded states to pick a facing, and plays a flip clip on track 7 whose interruption mirrors
 * the skeleton. ResetAnimations wipes every track, both dictionaries and the flip state, and hides
 * the configured meshes until the next ProcessAnimation shows them again.
 */
using DG.Tweening;
using UnityEngine;
using Spine.Unity;
using System.Collections.Generic;

namespace SelveRa.EvbeLia
{
    /// <summary>
    /// Each AnimationReferenceAsset field below is picked by SetAnimationOnTrack for one or more
    /// animation states.
    /// </summary>
    public class HunterCharacterAnimationControllerV2 : CharacterAnimationController
    {
        [Header("Animations")]
        [SerializeField]
        private SkeletonAnimation _skeletonAnimation = null;
        [SerializeField]
        private AnimationReferenceAsset _idle = null;
        [SerializeField]
        private AnimationReferenceAsset _walkForward = null;
        [SerializeField]
        private AnimationReferenceAsset _runForward = null;
        [SerializeField]
        private AnimationReferenceAsset _jump = null;
        [SerializeField]
        private AnimationReferenceAsset _longJumpIdle = null;
        [SerializeField]
        private AnimationReferenceAsset _fallIdle = null;
        [SerializeField]
        private AnimationReferenceAsset _land = null;
        [SerializeField]
        private AnimationReferenceAsset _landFromHighHeights = null;
        [SerializeField]
        private AnimationReferenceAsset _controlStart = null;
        [SerializeField]
        private AnimationReferenceAsset _controlIdle = null;
        [SerializeField]
        private AnimationReferenceAsset _controlEnd = null;
        [SerializeField]
        private AnimationReferenceAsset _controlIdleMidair = null;
        [SerializeField]
        private AnimationReferenceAsset _suicideStart = null;
        [SerializeField]
        private AnimationReferenceAsset _suicideContinue = null;
        [SerializeField]
        private AnimationReferenceAsset _freeStart = null;
        [SerializeField]
        private AnimationReferenceAsset _freeContinue = null;
        [SerializeField]
        private AnimationReferenceAsset _freeEnd = null;
        [SerializeField]
        private AnimationReferenceAsset _stun = null;
        [SerializeField]
        private AnimationReferenceAsset _dieFromGeneric = null;
        [SerializeField]
        private AnimationReferenceAsset _dieFromCrush = null;
        [SerializeField]
        private AnimationReferenceAsset _dieFromMeleeBack = null;
        [SerializeField]
        private AnimationReferenceAsset _dieFromMeleeFront = null;
        [SerializeField]
        private AnimationReferenceAsset _dieFromDarkLight = null;
        [SerializeField]
        private AnimationReferenceAsset _searchStart = null;
        [SerializeField]
        private AnimationReferenceAsset _searchTurnBack = null;
        [SerializeField]
        private AnimationReferenceAsset _searchFrontEnd = null;
        [SerializeField]
        private AnimationReferenceAsset _searchBackEnd = null;
        [SerializeField]
        private AnimationReferenceAsset _searchFrontIdle = null;
        [SerializeField]
        private AnimationReferenceAsset _searchBackIdle = null;
        [SerializeField]
        private AnimationReferenceAsset _rollingDownSlope = null;
        [SerializeField]
        private AnimationReferenceAsset _crawl = null;
        [SerializeField]
        private AnimationReferenceAsset _howl = null;
        [SerializeField]
        private AnimationReferenceAsset _preHunt = null;
        /// <summary>
        /// HuntIdle picks one of these at random each time it is requested.
        /// </summary>
        [SerializeField]
        private List<AnimationReferenceAsset> _huntIdle = null;
        [SerializeField]
        private AnimationReferenceAsset _melee = null;
        [SerializeField]
        private AnimationReferenceAsset _meleeRun = null;
        [SerializeField]
        private AnimationReferenceAsset _hiss = null;
        [SerializeField]
        private AnimationReferenceAsset _barking = null;
        [SerializeField]
        private AnimationReferenceAsset _flip = null;
        [SerializeField]
        private AnimationReferenceAsset _teleport = null;
        [SerializeField]
        private AnimationReferenceAsset _interactWithSevenLever = null;
        [SerializeField]
        private AnimationReferenceAsset _interactWithAILeverStart = null;
        [SerializeField]
        private AnimationReferenceAsset _interactWithAILeverIdle = null;
        [SerializeField]
        private AnimationReferenceAsset _interactWithAILeverEnd = null;
        [SerializeField]
        private AnimationReferenceAsset _teleportIdle = null;
        [SerializeField]
        private AnimationReferenceAsset _scratchingStart = null;
        [SerializeField]
        private AnimationReferenceAsset _scratchingIdle = null;
        [SerializeField]
        private AnimationReferenceAsset _scratchingEnd = null;
        [SerializeField]
        private AnimationReferenceAsset _stomping = null;
        [SerializeField]
        private AnimationReferenceAsset _celebration = null;

        /// <summary>
        /// Fetched in Initialization; EnableSkeleton and DisableSkeleton only toggle its enabled
        /// flag, so they need Initialization to have run first.
        /// </summary>
        private FrameRateLimiter _myFrameRateLimiter = null;
        /// <summary>
        /// Scratch value for TryGetValue in ProcessAnimation; when a track has no entry it receives
        /// the enum's default value.
        /// </summary>
        private CharacterStatus.CharacterAnimationStates _currentAnimationState;
        /// <summary>
        /// Clip chosen by the latest SetAnimationOnTrack call; it stays null for Empty,
        /// DieFromExplosion and any state without a mapping, and that null is what gets stored for
        /// the track.
        /// </summary>
        private AnimationReferenceAsset _nextAnimation = null;
        /// <summary>
        /// Tracks whether the renderers in _meshToDisableOnRestart are on, so ProcessAnimation
        /// re-enables them only after DisableMesh has run.
        /// </summary>
        private bool _meshesEnable = false;
        private int _randomAnimation = 0;
        /// <summary>
        /// Per-call scratch for SetCharacterFlip: the skeleton's ScaleX at the start of the call
        /// and the facing it should end up with.
        /// </summary>
        private float _currentScaleX;
        private float _targetScale;
        /// <summary>
        /// Tween duration in seconds for slope rotation and vertical offset, and the scale applied
        /// to the sine of the slope angle for that offset.
        /// </summary>
        private const float _HUNTER_SLOPE_TIME = 0.2f;
        private const float _HUNTER_SLOPE_MULTIPLIER = 1f;

        [Space]
        [Header("Procedural animations variables")]
        [SerializeField]
        private List<SkeletonUtilityBone> _explodingBones = new List<SkeletonUtilityBone>();
        /// <summary>
        /// Vertical offset range, x as minimum and y as maximum, used by ExplodeSkeleton.
        /// </summary>
        [SerializeField]
        private Vector2 _explosionVerticalRange = Vector2.zero;
        /// <summary>
        /// Horizontal offset range, x as minimum and y as maximum, used by ExplodeSkeleton.
        /// </summary>
        [SerializeField]
        private Vector2 _explosionHorizontalRange = Vector2.zero;
        /// <summary>
        /// Duration in seconds of the explosion move and rotate tweens.
        /// </summary>
        private readonly float _EXPLOSTION_TIME = 3f;
        [Space]
        [Header("Procedural animations variables")]
        [SerializeField]
        List<MeshRenderer> _meshToDisableOnRestart = new List<MeshRenderer>();


        /// <summary>
        /// Reused on every SetCharacterSlopeRotation call; only z is written, so x and y stay 0.
        /// </summary>
        private Vector3 _supportRotationVector = new Vector3(0, 0, 0);

        protected override void Initialization()
        {
            base.Initialization();
            _myFrameRateLimiter = GetComponent<FrameRateLimiter>();

        }

        protected override void LateInitialization()
        {
            base.LateInitialization();

            // Every Spine event and every animation start on any track is forwarded to the SFX
            // controller, so sounds follow the clips this class sets.
            _skeletonAnimation.state.Event += _characterSFXController.HandleSpineEvent;
            _skeletonAnimation.state.Start += _characterSFXController.HandleSpineAnimation;
            // Meshes start visible even if they were turned off in the scene.
            EnableMesh();            
        }

        public override void ProcessAnimation()
        {
            // After ResetAnimations hides the meshes, they stay hidden until the next animation
            // tick turns them back on here.
            if (!_meshesEnable)
                EnableMesh();
            

            // A script-mode facing override is dropped once the character leaves Script mode, so
            // SetCharacterFlip returns to reading movement states.
            if (_character.CharacterMode.CurrentState != CharacterStatus.CharacterModes.Script && FlipVariableScriptMode != 0)
            {
                FlipVariableScriptMode = 0;
            }

            // The dictionary key is the Spine track index; each list holds the requests queued for
            // that track since the last tick.
            foreach (KeyValuePair<int, List<AnimationStructs.AnimationRequest>> entry in _character.NextAnimationDictionary)
            {
                foreach (AnimationStructs.AnimationRequest item in entry.Value)
                {
                    if (Debugging)
                        if (entry.Key != 0)
                            Debug.Log($"{item.AnimationState} {entry.Key}");


                    // A request is skipped when the same state is already recorded for its track.
                    // It is still applied when the track has no entry, for instance right after a
                    // reset or a Clear.
                    _character.CurrentAnimationStateDictionary.TryGetValue(entry.Key, out _currentAnimationState);
                    if (_currentAnimationState != item.AnimationState || !_character.CurrentAnimationDictionary.ContainsKey(entry.Key))
                    {
                        SetAnimationOnTrack(item.AnimationState, entry.Key, item.Loop, item.Delay, item.AlphaOverride, item.MixTime, item.TimeScale, item.Add, item.ClearOnEnd);
                    }
                }
                // Draining each list here stops requests from being replayed on the next tick; any
                // that were skipped as duplicates are dropped too.
                entry.Value.Clear();
            }

            // While a flip clip is playing, facing is not re-evaluated; FlipSkeleton clears
            // IsFlipping when the flip ends.
            if (!IsFlipping)
            {
                SetCharacterFlip();
            }

            // Runs every tick, so each call starts fresh rotate and move tweens toward the current
            // slope.
            SetCharacterSlopeRotation();
        }

        public override void ResetAnimations()
        {
            // Pending requests are dropped but the per-track lists stay in the dictionary.
            foreach (KeyValuePair<int, List<AnimationStructs.AnimationRequest>> entry in _character.NextAnimationDictionary)
            {

                entry.Value.Clear();
            }

            // Clears any aim override so SetCharacterFlip falls back to the physics facing.
            AimDirection = 0;

            UnfreezeAnimation();
            IsFlipping = false;

            // Facing returns to ScaleX 1 and AnimationFlip is set to match, keeping the two
            // consistent with what FlipSkeleton would produce.
            _skeletonAnimation.skeleton.ScaleX = 1;
            AnimationFlip = false;

            _skeletonAnimation.AnimationState.ClearTracks();
            // Clearing the tracks leaves bones posed by the last frame, so the setup pose is
            // restored explicitly.
            _skeletonAnimation.skeleton.SetToSetupPose();

            // With both dictionaries empty, ProcessAnimation treats every later request as new,
            // whatever state it carries.
            _character.CurrentAnimationStateDictionary.Clear();
            _character.CurrentAnimationDictionary.Clear();

            // Undoes ExplodeSkeleton: bones go back to following the animated skeleton instead of
            // overriding it.
            foreach (SkeletonUtilityBone bone in _explodingBones)
            {
                bone.mode = SkeletonUtilityBone.Mode.Follow;
            }
            DisableMesh();
        }

        /// <summary>
        /// Maps an animation state to a clip and sets it on the track, or queues it after the
        /// current entry when add is true. Delay applies only when queuing; mixTime, alphaOverride
        /// and timeScale are written to the resulting entry. clearOnEnd removes the track's
        /// recorded state when the currently playing entry ends.
        /// </summary>
        public void SetAnimationOnTrack(CharacterStatus.CharacterAnimationStates state, int track, bool loop, float delay, float alphaOverride, float mixTime, float timeScale, bool add, bool clearOnEnd)
        {
            _nextAnimation = null;

            // Clear empties the track and forgets its recorded state, then returns before anything
            // is recorded, so the track counts as having no animation.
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
            else if (state == CharacterStatus.CharacterAnimationStates.WalkForward)
            {
                _nextAnimation = _walkForward;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.RunForward)
            {
                _nextAnimation = _runForward;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.WalkBackward)
            {
                // Backward movement reuses the forward clips; facing comes from SetCharacterFlip,
                // not from the clip.
                _nextAnimation = _walkForward;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.RunBackward)
            {
                _nextAnimation = _runForward;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.JumpRunStart)
            {
                _nextAnimation = _jump;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.LongJumpIdle)
            {
                _nextAnimation = _longJumpIdle;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.FallIdle)
            {
                _nextAnimation = _fallIdle;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.Land)
            {
                _nextAnimation = _land;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.LandHighHeights)
            {
                _nextAnimation = _landFromHighHeights;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.LandVeryHighHeights)
            {
                // Very high landings share the high landing clip.
                _nextAnimation = _landFromHighHeights;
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
            else if (state == CharacterStatus.CharacterAnimationStates.FreeStart)
            {
                _nextAnimation = _freeStart;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.FreeContinue)
            {
                _nextAnimation = _freeContinue;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.FreeEnd)
            {
                _nextAnimation = _freeEnd;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.Stun)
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
            else if (state == CharacterStatus.CharacterAnimationStates.DieFromGeneric)
            {
                _nextAnimation = _dieFromGeneric;        
            }
            else if (state == CharacterStatus.CharacterAnimationStates.DieFromCrush)
            {
                _nextAnimation = _dieFromCrush;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.DieFromExplosion)
            {
                // No clip is chosen here, so no Spine call follows; the state is still recorded
                // for the track with a null animation.
                ExplodeSkeleton();
            }
            else if (state == CharacterStatus.CharacterAnimationStates.DieFromMeleeBack)
            {
                _nextAnimation = _dieFromMeleeBack;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.DieFromMeleeFront)
            {
                _nextAnimation = _dieFromMeleeFront;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.SearchStart)
            {
                _nextAnimation = _searchStart;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.SearchTurnBack)
            {
                _nextAnimation = _searchTurnBack;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.SearchFrontEnd)
            {
                _nextAnimation = _searchFrontEnd;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.SearchBackEnd)
            {
                _nextAnimation = _searchBackEnd;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.SearchFrontIdle)
            {
                _nextAnimation = _searchFrontIdle;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.SearchBackIdle)
            {
                _nextAnimation = _searchBackIdle;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.RollingDownSlope)
            {
                _nextAnimation = _rollingDownSlope;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.Crawl)
            {
                _nextAnimation = _crawl;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.Howl)
            {
                _nextAnimation = _howl;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.PreHunt)
            {
                _nextAnimation = _preHunt;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.Melee)
            {
                _nextAnimation = _melee;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.MeleeRun)
            {
                _nextAnimation = _meleeRun;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.Hiss)
            {
                _nextAnimation = _hiss;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.Barking)
            {
                _nextAnimation = _barking;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.Flip)
            {
                _nextAnimation = _flip;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.Teleport)
            {
                _nextAnimation = _teleport;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.TeleportingIdle)
            {
                _nextAnimation = _teleportIdle;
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
            else if (state == CharacterStatus.CharacterAnimationStates.ScratchingStart)
            {
                _nextAnimation = _scratchingStart;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.ScratchingIdle)
            {
                _nextAnimation = _scratchingIdle;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.ScratchingEnd)
            {
                _nextAnimation = _scratchingEnd;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.Stomp)
            {
                _nextAnimation = _stomping;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.EnemyCelebrating)
            {
                _nextAnimation = _celebration;
            }
            else if (state == CharacterStatus.CharacterAnimationStates.HuntIdle)
            {
                // The integer overload of Random.Range excludes its upper bound, so with three
                // clips the index is 0, 1 or 2.
                _randomAnimation = UnityEngine.Random.Range(0, _huntIdle.Count);
                _nextAnimation = _huntIdle[_randomAnimation];
            }

            // Stays null for Clear, and for unmapped states that are not Empty, so the entry
            // settings below are then skipped.
            Spine.TrackEntry requestedEntry = null;
            if (state == CharacterStatus.CharacterAnimationStates.Empty && !add)
            {
                // Empty mixes the track out to the setup pose over mixTime instead of cutting it.
                requestedEntry = _skeletonAnimation.AnimationState.SetEmptyAnimation(track, mixTime);
            }
            else if ((state == CharacterStatus.CharacterAnimationStates.Empty) && add)
            {
                // Queued empty animations start after the current entry, offset by delay, then mix
                // out over mixTime.
                requestedEntry = _skeletonAnimation.AnimationState.AddEmptyAnimation(track, mixTime, delay);
            }
            else if (state == CharacterStatus.CharacterAnimationStates.Clear)
            {
                _skeletonAnimation.AnimationState.ClearTrack(track);
            }
            else if (!add && _nextAnimation != null)
            {
                // Replaces the track's current entry right away; loop decides whether it repeats.
                requestedEntry = _skeletonAnimation.AnimationState.SetAnimation(track, _nextAnimation, loop);
            }
            else if (_nextAnimation != null)
            {
                // Queued behind whatever the track is playing, starting after delay.
                requestedEntry = _skeletonAnimation.AnimationState.AddAnimation(track, _nextAnimation, loop, delay);
            }
            if (requestedEntry != null)
            {
                // Overrides the mix duration Spine would take from the skeleton data defaults.
                requestedEntry.MixDuration = mixTime;
            }

            if (clearOnEnd)
            {
                // GetCurrent returns the entry playing now, so with add this hooks the entry ahead
                // of the queued one: the recorded state is dropped when that earlier entry ends.
                _skeletonAnimation.AnimationState.GetCurrent(track).End += ClearDictionaryEntry;
            }

            if (requestedEntry != null)
            {
                requestedEntry.Alpha = alphaOverride;
                requestedEntry.TimeScale = timeScale;
            }

            // The state is recorded even when no clip was found, with a null animation, so a
            // repeat request for that state is skipped by ProcessAnimation.
            _character.CurrentAnimationStateDictionary[track] = state;
            _character.CurrentAnimationDictionary[track] = _nextAnimation;
        }

        /// <summary>
        /// Chooses a facing of 1 or -1 and, if it differs from the current ScaleX, plays the flip
        /// clip on track 7 and defers the mirroring to FlipSkeleton.
        /// </summary>
        public void SetCharacterFlip()
        {
            _currentScaleX = _skeletonAnimation.skeleton.ScaleX;
            // Starting from the current scale means no flip happens unless a branch below picks a
            // different value.
            _targetScale = _skeletonAnimation.skeleton.ScaleX;
            // In Script mode a nonzero FlipVariableScriptMode forces the facing outright.
            if (_character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Script && FlipVariableScriptMode != 0)
            {
                _targetScale = FlipVariableScriptMode;
            }
            else
            {
                // Every recorded track state is checked; when several match, the last one in the
                // dictionary's enumeration order sets the target.
                foreach (CharacterStatus.CharacterAnimationStates entry in _character.CurrentAnimationStateDictionary.Values)
                {
                    switch (entry)
                    {
                        case CharacterStatus.CharacterAnimationStates.Idle:
                        case CharacterStatus.CharacterAnimationStates.WalkForward:
                        case CharacterStatus.CharacterAnimationStates.RunForward:
                        case CharacterStatus.CharacterAnimationStates.InteractWithSevenLever:
                            // On the ground, a nonzero AimDirection wins over the physics facing,
                            // so the character can face an aim while moving.
                            if (AimDirection != 0)
                            {
                                _targetScale = AimDirection;
                            }
                            else
                            {
                                _targetScale = _characterPhysicsController.CollisionInformation.IsFlip;
                            }

                            break;
                        // Airborne and hanging states always use the physics facing and ignore the
                        // aim.
                        case CharacterStatus.CharacterAnimationStates.JumpRunStart:
                        case CharacterStatus.CharacterAnimationStates.Hang:
                        case CharacterStatus.CharacterAnimationStates.Climb:
                            _targetScale = _characterPhysicsController.CollisionInformation.IsFlip;
                            break;
                    }
                }
            }

            // Example: ScaleX is 1 and IsFlip reports -1, so the flip clip plays on track 7; when
            // it is interrupted FlipSkeleton sets ScaleX to -1 and AnimationFlip to true.
            if (_targetScale != _currentScaleX && !IsFlipping)
            {
                IsFlipping = true;
                // Track 7 is cleared first so the flip clip replaces anything left there instead
                // of blending into it.
                SetAnimationOnTrack(CharacterStatus.CharacterAnimationStates.Clear, 7, false, 0f, 1f, 0, 1f, false, false);
                SetAnimationOnTrack(CharacterStatus.CharacterAnimationStates.Flip, 7, false, 0f, 1f, 0.05f, 1f, false, false);
                // The queued empty animation starting at the end of the flip clip interrupts it,
                // and that is when the skeleton is mirrored.
                _skeletonAnimation.AnimationState.GetCurrent(7).Interrupt += FlipSkeleton;
                // Queues the mix-out after the flip; clearOnEnd drops track 7's recorded state
                // once the flip entry ends.
                SetAnimationOnTrack(CharacterStatus.CharacterAnimationStates.Empty, 7, false, 0f, 1f, 0, 1f, true, true);
            }
        }

        /// <summary>
        /// Tilts the skeleton against the signed slope angle and lowers it by the sine of the
        /// unsigned angle, both tweened over _HUNTER_SLOPE_TIME.
        /// </summary>
        public void SetCharacterSlopeRotation()
        {
            _supportRotationVector.z = -_characterPhysicsController.CollisionInformation.SlopeSignedAngle;
            // RotateMode.Fast turns along the shortest path to the target angle.
            _skeletonAnimation.transform.DORotate(_supportRotationVector, _HUNTER_SLOPE_TIME, RotateMode.Fast);
            // Degrees are converted to radians for Mathf.Sin. Flat ground gives y -1; a 30 degree
            // slope gives -1 - 0.5 * 1 = -1.5.
            _skeletonAnimation.transform.DOLocalMoveY(-1f - Mathf.Sin(_characterPhysicsController.CollisionInformation.SlopeAngle * (Mathf.PI / 180)) * _HUNTER_SLOPE_MULTIPLIER, _HUNTER_SLOPE_TIME);
        }

        public override void FreezeAnimation()
        {
            // A time scale of 0 holds every track on its current frame without clearing anything;
            // UnfreezeAnimation restores normal speed.
            _skeletonAnimation.timeScale = 0f;
        }

        public override void UnfreezeAnimation()
        {
            _skeletonAnimation.timeScale = 1f;
        }

        /// <summary>
        /// Replaces animation with a procedural burst: all tracks are cleared and each listed bone
        /// is set to Override so its tweened transform drives the skeleton bone.
        /// </summary>
        private void ExplodeSkeleton()
        {
            _skeletonAnimation.AnimationState.ClearTracks();
            foreach (SkeletonUtilityBone bone in _explodingBones)
            {
                bone.mode = SkeletonUtilityBone.Mode.Override;
                // Each bone drifts by its own random offset inside the configured ranges; OutExpo
                // makes most of the motion happen early in the three seconds.
                bone.transform.DOMoveY(bone.transform.position.y + UnityEngine.Random.Range(_explosionVerticalRange.x, _explosionVerticalRange.y), _EXPLOSTION_TIME).SetEase(Ease.OutExpo);
                bone.transform.DOMoveX(bone.transform.position.x + UnityEngine.Random.Range(_explosionHorizontalRange.x, _explosionHorizontalRange.y), _EXPLOSTION_TIME).SetEase(Ease.OutExpo);
                // The integer Range gives a whole-degree Y rotation from -360 up to 359.
                bone.transform.DORotate(new Vector3(0, UnityEngine.Random.Range(-360, 360)), _EXPLOSTION_TIME);
            }
        }

        /// <summary>
        /// Matches the Spine TrackEntry event signature, so it can be attached to End in
        /// SetAnimationOnTrack; it forgets whatever is recorded for that entry's track.
        /// </summary>
        private void ClearDictionaryEntry(Spine.TrackEntry e)
        {
            _character.CurrentAnimationStateDictionary.Remove(e.TrackIndex);
            _character.CurrentAnimationDictionary.Remove(e.TrackIndex);
        }

        /// <summary>
        /// Used by the Clear path, where only a track index is available.
        /// </summary>
        private void ClearDictionaryEntry(int track)
        {
            _character.CurrentAnimationStateDictionary.Remove(track);
            _character.CurrentAnimationDictionary.Remove(track);
        }

        /// <summary>
        /// Called on the flip entry's Interrupt: it ends the flip, mirrors ScaleX, and sets
        /// AnimationFlip to true whenever the result faces negative X.
        /// </summary>
        private void FlipSkeleton(Spine.TrackEntry e)
        {
            IsFlipping = false;
            _skeletonAnimation.skeleton.ScaleX = -_skeletonAnimation.skeleton.ScaleX;
            AnimationFlip = (_skeletonAnimation.skeleton.ScaleX < 0);
        }

        private void EnableMesh()
        {
            // The flag is set after the loop; ProcessAnimation checks it on every tick.
            foreach(MeshRenderer mesh in _meshToDisableOnRestart)
            {
                mesh.enabled = true;
            }
            _meshesEnable = true;
        }

        /// <summary>
        /// Called from ResetAnimations; the next ProcessAnimation turns the meshes back on.
        /// </summary>
        private void DisableMesh()
        {
            foreach (MeshRenderer mesh in _meshToDisableOnRestart)
            {
                mesh.enabled = false;
            }
            _meshesEnable = false;
        }

        /// <summary>
        /// Enables the FrameRateLimiter only when it is off; DisableSkeleton does the reverse.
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
}
