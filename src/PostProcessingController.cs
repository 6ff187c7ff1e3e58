/*
 * Drives the screen post-processing for gameplay states by blending a stack of runtime volumes
 * over the volume on this object. Awake builds one global volume per effect profile at rising
 * priorities, and most of them start at weight 0. Event handlers registered through EventRegister
 * then start coroutines or DOTween tweens that move those weights and the glitch settings of the
 * profiles over time. The glitch fields are shared scratch references that each coroutine
 * re-fetches from its own profile, so they point at whichever profile was fetched last.
 * ResetPostProcess runs on awake, game start, load, element reset and main menu; it stops
 * everything, zeroes every weight and restores time scale and vibration.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using TMPro;
using MoreMountains.Tools;
using DG.Tweening;

namespace SelveRa.EvbeLia
{
    /// <summary>
    /// The required volume is the base layer. Its priority anchors the offsets used in Awake, and
    /// its profile must hold ColorGrading and Grain, because the brightness and grain updates write
    /// to them without null checks.
    /// </summary>
    [RequireComponent(typeof(PostProcessVolume))]
    public class PostProcessingController : MonoBehaviour, MMEventListener<GameEvents.LightdriveEvent>, MMEventListener<GameEvents.LightdriveDistanceEvent>, MMEventListener<GameEvents.StartGame>, MMEventListener<GameEvents.CharacterHideStatusChange>, MMEventListener<GameEvents.CharacterObservationEvent>, MMEventListener<UIEvents.UpdateBrightnessSettings>, MMEventListener<GameEvents.LoadGame>, MMEventListener<UIEvents.MainMenu>, MMEventListener<GameEvents.ImpactPostProcessEvent>, MMEventListener<UIEvents.ChangeGrainSetting>, MMEventListener<GameEvents.NearDarkLightEvent>, MMEventListener<GameEvents.ResetElements>
    {
        /// <summary>
        /// Base brightness for the global grading. UpdateBrightnessSettings adds an offset of -25
        /// to +25 to it, taken from the gamma setting.
        /// </summary>
        [SerializeField] private float _originalGlobalBrithness = -50.0f;
        [SerializeField] private float _timeToApplyControlProfile = 0.3f;
        /// <summary>
        /// Fraction of an action's duration after which the full control volume starts building up.
        /// With 0.8, the last 20% of a control action raises that weight from 0 toward 0.2.
        /// </summary>
        [SerializeField][Range(0.0f, 1.0f)] private float _appliancePrecentageDuringActions = 0.8f;
        [SerializeField] private float _originalControlBrightness = -15.0f;
        [SerializeField] private AnimationCurve _controlOngoingCurve = new AnimationCurve();
        [SerializeField] private AnimationCurve _freeOngoingCurve = new AnimationCurve();
        [SerializeField][Range(0.0f, 2.0f)] private float _timeToApplyFreeProfile = 1.0f;
        [SerializeField] private AnimationCurve _destroyOngoingCurve = new AnimationCurve();
        /// <summary>
        /// Distance effects begin once the subject is past this fraction of the maximum distance.
        /// _distanceOngoingAmount is the resting glitch8 alpha below that threshold, and
        /// _distanceMultiplier scales both glitch values above it.
        /// </summary>
        [SerializeField][Range(0.0f, 1.0f)] private float _distanceMinPercentage = 0.75f;
        [SerializeField][Range(0.0f, 0.1f)] private float _distanceOngoingAmount = 0.01f;
        [SerializeField][Range(0.0f, 10.0f)] private float _distanceMultiplier = 2.0f;
        [SerializeField] private float _timeToApplyVignette = 0.3f;
        [SerializeField] private float _originalHidingBrightness = -50.0f;
        /// <summary>
        /// The hunted volume fades in and out over _ppHuntedTimeToApply seconds and waits
        /// _ppHuntedDelayEndEffects seconds after observation stops before fading out. Each glitch
        /// fades from the start value over _ppHuntedGlitchDuration, then waits
        /// _ppHuntedGlitchCoolDown seconds.
        /// </summary>
        [SerializeField] private float _ppHuntedTimeToApply = 0.3f;
        [SerializeField] private float _ppHuntedDelayEndEffects = 5.0f;
        [SerializeField][Range(0.0f, 1.0f)] private float _ppHuntedGlitchStartFade = 0.5f;
        [SerializeField] private float _ppHuntedGlitchDuration = 1.0f;
        [SerializeField] private float _ppHuntedGlitchCoolDown = 5.0f;

        [Space(20)]
        [SerializeField][Range(0.0f, 200.0f)] private float _glitch1MaxAmount = 1.6f;
        [SerializeField][Range(0.0f, 1.0f)] private float _glitch2MaxIntensity = 0.8f;
        [SerializeField][Range(0.0f, 200.0f)] private float _glitch6MaxAmount = 15.0f;
        [SerializeField][Range(0.0f, 1.0f)] private float _glitch8MaxAlpha = 1.0f;

        [Space(20)]
        [SerializeField] [Range(0.0f, 1f)] private float _revertTime = 0.5f;
        [SerializeField] private float _impactDuration = 1.0f;

        private ColorGrading _globalColorGrading = null;
        private Grain _globalGrain = null;

        [SerializeField] private PostProcessProfile _ppControlFullProfile;
        private ColorGrading _controlColorGrading;

        [Space(20)]
        [SerializeField] private PostProcessProfile _ppControlOngoingProfile;

        [Space(20)]
        [SerializeField] private PostProcessProfile _ppFreeOngoingProfile;

        [Space(20)]
        [SerializeField] private PostProcessProfile _ppDestroyOngoingProfile;

        [Space(20)]
        [SerializeField] private PostProcessProfile _ppDistanceProfile;

        [Space(20)]
        [SerializeField] private PostProcessProfile _ppHidingProfile;
        private ColorGrading _hidingColorGrading;

        [Space(20)]
        [SerializeField] private PostProcessProfile _ppHuntedProfile;

        [Space(20)]
        [SerializeField] private PostProcessProfile _ppImpactProfile;

        [Space(20)]
        [SerializeField] private PostProcessProfile _ppDarkLightNearProfile;

        /// <summary>
        /// Shared across every coroutine and reassigned by their TryGetSettings calls, so a value
        /// here is only meaningful right after the coroutine using it has fetched it.
        /// </summary>
        private LimitlessGlitch1 _glitch1 = null;
        private LimitlessGlitch2 _glitch2 = null;
        private LimitlessGlitch6 _glitch6 = null;
        private LimitlessGlitch8 _glitch8 = null;

        private PostProcessVolume _globalPPVolume = null;
        private PostProcessVolume _ppControlFullVolume = null;
        private PostProcessVolume _ppControlOngoingVolume = null;
        private PostProcessVolume _ppFreeOngoingVolume = null;
        private PostProcessVolume _ppDestroyOngoingVolume = null;
        private PostProcessVolume _ppDistanceVolume = null;
        private PostProcessVolume _ppHidingVolume = null;
        private PostProcessVolume _ppHuntedVolume = null;
        private PostProcessVolume _ppImpactVolume = null;
        private PostProcessVolume _ppDarkLightVolume = null;

        /// <summary>
        /// Handles kept so that a new event can stop the earlier run of the same kind before
        /// starting another.
        /// </summary>
        private Coroutine _ongoingPostProcessCoroutine;
        private Coroutine _completionPostProcessCoroutine;
        private Coroutine _revertControlCoroutine;
        private Coroutine _revertFreeCoroutine;
        private Coroutine _revertDestroyCoroutine;
        private Coroutine _distanceCoroutine;

        /// <summary>
        /// Tween handles. The hiding handles are checked for an active tween before starting
        /// another; all four are killed in ResetPostProcess.
        /// </summary>
        private Tween _ppInDarkZoneTween;
        private Tween _ppOutDarkZoneTween;
        private Tween _ppImpactTween;
        private Tween _ppHuntedAberrationTween;

        /// <summary>
        /// Frame number of the most recent observation event. The hunting loop compares it with the
        /// current frame to tell whether the character is still being observed.
        /// </summary>
        private int _frameLastObservationEvent = 0;

        private Coroutine _huntingEffectsCoroutine;

        #region Public Methods

        /// <summary>
        /// Order matters here. The runtime volumes must exist before ResetPostProcess writes their
        /// weights, and the ColorGrading lookups must succeed before UpdateBrightnessSettings
        /// dereferences them.
        /// </summary>
        private void Awake()
        {
            _globalPPVolume = GetComponent<PostProcessVolume>();
            // The priority offsets set the blending order: hiding +1, full control +2, distance
            // and hunted +3, the three ongoing action volumes and impact +4, near dark light +5. A
            // higher layer overrides the settings it shares with a lower one.
            _ppControlFullVolume = PostProcessManager.instance.QuickVolume(GameLayersAndTags.L_POSTPROCESSING, _globalPPVolume.priority + 2, _ppControlFullProfile.settings.ToArray());
            _ppControlFullVolume.weight = 0;
            _ppControlOngoingVolume = PostProcessManager.instance.QuickVolume(GameLayersAndTags.L_POSTPROCESSING, _globalPPVolume.priority + 4, _ppControlOngoingProfile.settings.ToArray());
            _ppControlOngoingVolume.weight = 0;
            _ppFreeOngoingVolume = PostProcessManager.instance.QuickVolume(GameLayersAndTags.L_POSTPROCESSING, _globalPPVolume.priority + 4, _ppFreeOngoingProfile.settings.ToArray());
            _ppFreeOngoingVolume.weight = 0;
            _ppDestroyOngoingVolume = PostProcessManager.instance.QuickVolume(GameLayersAndTags.L_POSTPROCESSING, _globalPPVolume.priority + 4, _ppDestroyOngoingProfile.settings.ToArray());
            _ppDestroyOngoingVolume.weight = 0;
            // The distance and hunted volumes keep their full default weight here;
            // ResetPostProcess at the end of Awake zeroes them.
            _ppDistanceVolume = PostProcessManager.instance.QuickVolume(GameLayersAndTags.L_POSTPROCESSING, _globalPPVolume.priority + 3, _ppDistanceProfile.settings.ToArray());
            _ppHidingVolume = PostProcessManager.instance.QuickVolume(GameLayersAndTags.L_POSTPROCESSING, _globalPPVolume.priority + 1, _ppHidingProfile.settings.ToArray());
            _ppHuntedVolume = PostProcessManager.instance.QuickVolume(GameLayersAndTags.L_POSTPROCESSING, _globalPPVolume.priority + 3, _ppHuntedProfile.settings.ToArray());
            _ppImpactVolume = PostProcessManager.instance.QuickVolume(GameLayersAndTags.L_POSTPROCESSING, _globalPPVolume.priority + 4, _ppImpactProfile.settings.ToArray());
            _ppImpactVolume.weight = 0;
            _ppDarkLightVolume = PostProcessManager.instance.QuickVolume(GameLayersAndTags.L_POSTPROCESSING, _globalPPVolume.priority + 5, _ppDarkLightNearProfile.settings.ToArray());
            _ppDarkLightVolume.weight = 0;

            _globalPPVolume.profile.TryGetSettings<ColorGrading>(out _globalColorGrading);
            _globalPPVolume.profile.TryGetSettings<Grain>(out _globalGrain);

            _ppControlFullProfile.TryGetSettings(out _controlColorGrading);

            _ppHidingProfile.TryGetSettings(out _hidingColorGrading);

            // Applies the stored gamma before the first frame so the base brightness already
            // matches the user setting.
            UpdateBrightnessSettings();
            ResetPostProcess();
        }

        private void OnEnable()
        {
            // Each listener here must have a matching stop call in OnDisable so a disabled
            // controller receives none of these events.
            EventRegister.MMEventStartListening<GameEvents.LightdriveEvent>(this);
            EventRegister.MMEventStartListening<GameEvents.LightdriveDistanceEvent>(this);
            EventRegister.MMEventStartListening<GameEvents.CharacterHideStatusChange>(this);
            EventRegister.MMEventStartListening<GameEvents.StartGame>(this);
            EventRegister.MMEventStartListening<GameEvents.LoadGame>(this);
            EventRegister.MMEventStartListening<GameEvents.CharacterObservationEvent>(this);
            EventRegister.MMEventStartListening<UIEvents.UpdateBrightnessSettings>(this);
            EventRegister.MMEventStartListening<UIEvents.MainMenu>(this);
            EventRegister.MMEventStartListening<GameEvents.ImpactPostProcessEvent>(this);
            EventRegister.MMEventStartListening<UIEvents.ChangeGrainSetting>(this);
            EventRegister.MMEventStartListening<GameEvents.NearDarkLightEvent>(this);
            EventRegister.MMEventStartListening<GameEvents.ResetElements>(this);
        }

        private void OnDisable()
        {
            // Mirrors OnEnable; keep the two lists in step when adding an event type.
            EventRegister.MMEventStopListening<GameEvents.LightdriveEvent>(this);
            EventRegister.MMEventStopListening<GameEvents.LightdriveDistanceEvent>(this);
            EventRegister.MMEventStopListening<GameEvents.CharacterHideStatusChange>(this);
            EventRegister.MMEventStopListening<GameEvents.StartGame>(this);
            EventRegister.MMEventStopListening<GameEvents.LoadGame>(this);
            EventRegister.MMEventStopListening<GameEvents.CharacterObservationEvent>(this);
            EventRegister.MMEventStopListening<UIEvents.UpdateBrightnessSettings>(this);
            EventRegister.MMEventStopListening<UIEvents.MainMenu>(this);
            EventRegister.MMEventStopListening<GameEvents.ImpactPostProcessEvent>(this);
            EventRegister.MMEventStopListening<UIEvents.ChangeGrainSetting>(this);
            EventRegister.MMEventStopListening<GameEvents.NearDarkLightEvent>(this);
            EventRegister.MMEventStopListening<GameEvents.ResetElements>(this);
        }

        /// <summary>
        /// Routes each lightdrive action by type (Control, Free, Destroy) and by status (Ongoing,
        /// Completed, Interrupted) to the matching coroutine, filtered by the owner's layer.
        /// </summary>
        public void OnMMEvent(GameEvents.LightdriveEvent eventType)
        {
            // Any lightdrive event cancels the running ongoing coroutine first, so at most one
            // ongoing animation runs; the branches below may start a new one.
            if (_ongoingPostProcessCoroutine != null) StopCoroutine(_ongoingPostProcessCoroutine);
            // A completed action of any type also ends the distance loop. That loop slows time and
            // drives vibration, so both are restored here along with the distance weight.
            if (_distanceCoroutine != null && eventType.CompletionStatus == LightdriveEventStatus.LightdriveCompletionStatus.Completed)
            {
                StopCoroutine(_distanceCoroutine);
                _ppDistanceVolume.weight = 0;
                Time.timeScale = 1;
                InputDeviceManager.Instance.DeviceFXManager.ResetVibration();
            }

            // For Control, playable and AI owners get the animation that also builds the full
            // control volume; a controlled owner gets the partial one, which only animates
            // glitches.
            if (eventType.Type == LightdriveEventStatus.LightdriveEventType.Control)
            {
                if (eventType.CompletionStatus == LightdriveEventStatus.LightdriveCompletionStatus.Ongoing)
                {
                    if (eventType.OwnerLayer == GameLayersAndTags.L_PLAYABLE_CHARACTER || eventType.OwnerLayer == GameLayersAndTags.L_AI_CHARACTER)
                    {
                        // A revert still running would keep writing the same glitch settings and
                        // the full control weight, so it is stopped before the new ongoing run
                        // starts.
                        if (_revertControlCoroutine != null)
                        {
                            StopCoroutine(_revertControlCoroutine);
                        }
                        _ongoingPostProcessCoroutine = StartCoroutine(ControlOngoingCoroutine(eventType.Duration));
                    }
                    else if (eventType.OwnerLayer == GameLayersAndTags.L_CONTROLLED_CHARACTER)
                    {
                        if (_revertControlCoroutine != null)
                        {
                            StopCoroutine(_revertControlCoroutine);
                        }
                        _ongoingPostProcessCoroutine = StartCoroutine(PartialControlOngoingCoroutine(eventType.Duration));
                    }
                }
                else if (eventType.CompletionStatus == LightdriveEventStatus.LightdriveCompletionStatus.Completed)
                {
                    if (eventType.OwnerLayer == GameLayersAndTags.L_PLAYABLE_CHARACTER || eventType.OwnerLayer == GameLayersAndTags.L_AI_CHARACTER)
                    {
                        if (_ongoingPostProcessCoroutine != null)
                        {
                            StopCoroutine(_ongoingPostProcessCoroutine);
                        }
                        _completionPostProcessCoroutine = StartCoroutine(ControlCompletedCoroutine());
                    }
                }
                else if (eventType.CompletionStatus == LightdriveEventStatus.LightdriveCompletionStatus.Interrupted)
                {
                    // Interruptions revert for any owner layer. RevertControlCoroutine chooses the
                    // target weight from the layer it is given.
                    if (_revertControlCoroutine != null)
                    {
                        StopCoroutine(_revertControlCoroutine);
                    }
                    _revertControlCoroutine = StartCoroutine(RevertControlCoroutine(eventType.OwnerLayer));
                }
            }
            else if (eventType.Type == LightdriveEventStatus.LightdriveEventType.Free)
            {
                if (eventType.CompletionStatus == LightdriveEventStatus.LightdriveCompletionStatus.Ongoing)
                {
                    // Free actions are animated only for playable and controlled owners.
                    if (eventType.OwnerLayer == GameLayersAndTags.L_PLAYABLE_CHARACTER || eventType.OwnerLayer == GameLayersAndTags.L_CONTROLLED_CHARACTER)
                    {
                        if (_revertFreeCoroutine != null)
                        {
                            StopCoroutine(_revertFreeCoroutine);
                        }
                        _ongoingPostProcessCoroutine = StartCoroutine(FreeOngoingCoroutine(eventType.Duration));
                    }
                }
                else if (eventType.CompletionStatus == LightdriveEventStatus.LightdriveCompletionStatus.Completed)
                {
                    if (eventType.OwnerLayer == GameLayersAndTags.L_PLAYABLE_CHARACTER || eventType.OwnerLayer == GameLayersAndTags.L_CONTROLLED_CHARACTER)
                    {
                        if (_ongoingPostProcessCoroutine != null)
                        {
                            StopCoroutine(_ongoingPostProcessCoroutine);
                        }
                        _completionPostProcessCoroutine = StartCoroutine(FreeCompletedCoroutine());
                    }
                }
                else if (eventType.OwnerLayer == GameLayersAndTags.L_PLAYABLE_CHARACTER || eventType.CompletionStatus == LightdriveEventStatus.LightdriveCompletionStatus.Interrupted)
                {
                    if (_revertFreeCoroutine != null)
                    {
                        StopCoroutine(_revertFreeCoroutine);
                    }
                    _revertFreeCoroutine = StartCoroutine(RevertFreeCoroutine());
                }
            }
            else if (eventType.Type == LightdriveEventStatus.LightdriveEventType.Destroy)
            {
                if (eventType.CompletionStatus == LightdriveEventStatus.LightdriveCompletionStatus.Ongoing)
                {
                    // isPlayer is true only for the playable layer. For the controlled layer, the
                    // destroy coroutines also move the full control volume.
                    if (eventType.OwnerLayer == GameLayersAndTags.L_CONTROLLED_CHARACTER || eventType.OwnerLayer == GameLayersAndTags.L_PLAYABLE_CHARACTER)
                    {
                        if (_revertDestroyCoroutine != null)
                        {
                            StopCoroutine(_revertDestroyCoroutine);
                        }
                        _ongoingPostProcessCoroutine = StartCoroutine(DestroyOngoingCoroutine(eventType.Duration, eventType.OwnerLayer == GameLayersAndTags.L_PLAYABLE_CHARACTER));
                    }
                }
                else if (eventType.CompletionStatus == LightdriveEventStatus.LightdriveCompletionStatus.Completed)
                {
                    if (eventType.OwnerLayer == GameLayersAndTags.L_CONTROLLED_CHARACTER || eventType.OwnerLayer == GameLayersAndTags.L_PLAYABLE_CHARACTER)
                    {
                        if (_ongoingPostProcessCoroutine != null)
                        {
                            StopCoroutine(_ongoingPostProcessCoroutine);
                        }
                        _completionPostProcessCoroutine = StartCoroutine(DestroyCompletedCoroutine(eventType.OwnerLayer == GameLayersAndTags.L_PLAYABLE_CHARACTER));
                    }
                }
                else if (eventType.CompletionStatus == LightdriveEventStatus.LightdriveCompletionStatus.Interrupted)
                {
                    if (_revertDestroyCoroutine != null)
                    {
                        StopCoroutine(_revertDestroyCoroutine);
                    }
                    _revertDestroyCoroutine = StartCoroutine(RevertDestroyCoroutine(eventType.OwnerLayer == GameLayersAndTags.L_PLAYABLE_CHARACTER));
                }
            }

            // Every lightdrive event fades the hiding vignette out, unless a fade-out tween is
            // already active.
            if (_ppHidingVolume.weight != 0)
            {
                if (_ppOutDarkZoneTween == null || !_ppOutDarkZoneTween.active)
                {
                    _ppOutDarkZoneTween = DOTween.To(
                        () => _ppHidingVolume.weight,
                        x => _ppHidingVolume.weight = x,
                        0,
                        _timeToApplyVignette);
                }
            }
        }

        /// <summary>
        /// The gamma setting maps linearly onto -25..+25, and that offset is added to each base
        /// brightness. Mathf.Lerp clamps its input, so values outside 0..1 give the ends. With the
        /// default -50 and a gamma of 0.75, global brightness becomes -50 + 12.5 = -37.5.
        /// </summary>
        private void UpdateBrightnessSettings()
        {
            _globalColorGrading.brightness.value = _originalGlobalBrithness + Mathf.Lerp(-25, 25.0f, GameManager.Instance.GetGammaSettings());
            _hidingColorGrading.brightness.value = _originalHidingBrightness + Mathf.Lerp(-25, 25.0f, GameManager.Instance.GetGammaSettings());
            _controlColorGrading.brightness.value = _originalControlBrightness + Mathf.Lerp(-25, 25.0f, GameManager.Instance.GetGammaSettings());
        }

        /// <summary>
        /// A new distance event replaces any running loop. Weight and time scale are reset first so
        /// the restart begins from normal speed.
        /// </summary>
        public void OnMMEvent(GameEvents.LightdriveDistanceEvent eventType)
        {
            if (_distanceCoroutine != null)
            {
                StopCoroutine(_distanceCoroutine);
                _ppDistanceVolume.weight = 0;
                Time.timeScale = 1;
            }
            _distanceCoroutine = StartCoroutine(DistanceCoroutine(eventType.Subject, eventType.Driver, eventType.MaxDistance));
        }

        public void OnMMEvent(GameEvents.CharacterHideStatusChange eventType)
        {
            // Each direction tweens only when the weight is not already at its target and no tween
            // of that direction is active, so repeated events do not restart a fade in progress.
            if (eventType.CanHide && _ppHidingVolume.weight != 1.0f)
            {
                if (_ppInDarkZoneTween == null || !_ppInDarkZoneTween.active)
                {
                    _ppInDarkZoneTween = DOTween.To(
                        () => _ppHidingVolume.weight,
                        x => _ppHidingVolume.weight = x,
                        1.0f,
                        _timeToApplyVignette);
                }
            }
            else if (!eventType.CanHide && _ppHidingVolume.weight != 0)
            {
                if (_ppOutDarkZoneTween == null || !_ppOutDarkZoneTween.active)
                {
                    _ppOutDarkZoneTween = DOTween.To(
                        () => _ppHidingVolume.weight,
                        x => _ppHidingVolume.weight = x,
                        0,
                        _timeToApplyVignette);
                }
            }
        }

        /// <summary>
        /// The hunting loop is started once. After that it only watches this frame stamp, so
        /// observation events must keep arriving every frame for the effect to stay on.
        /// </summary>
        public void OnMMEvent(GameEvents.CharacterObservationEvent eventType)
        {
            if (_huntingEffectsCoroutine == null)
            {
                _huntingEffectsCoroutine = StartCoroutine(PlayHuntingEffects());
            }
            _frameLastObservationEvent = Time.frameCount;
        }

        public void OnMMEvent(GameEvents.StartGame eventType)
        {
            // Only a start with an empty scene path resets the effects.
            if (eventType.PathScene != "") return;
            ResetPostProcess();
        }

        public void OnMMEvent(GameEvents.LoadGame eventType)
        {
            // Resets when the load names no scene or names the scene this object belongs to; loads
            // for other scenes are ignored.
            if (eventType.PathScene != "")
            {
                if (!eventType.PathScene.Equals(gameObject.scene.path)) return;
            }

            ResetPostProcess();
        }

        public void OnMMEvent(GameEvents.ResetElements eventType)
        {
            ResetPostProcess();
        }

        public void OnMMEvent(UIEvents.UpdateBrightnessSettings eventType)
        {
            UpdateBrightnessSettings();
        }

        public void OnMMEvent(UIEvents.MainMenu eventType)
        {
            ResetPostProcess();
        }

        public void OnMMEvent(GameEvents.ImpactPostProcessEvent eventType)
        {
            // Snaps the impact volume to full weight, then tweens it to 0 over _impactDuration.
            _ppImpactVolume.weight = 1;
            _ppImpactTween = DOTween.To(
                        () => _ppImpactVolume.weight,
                        x => _ppImpactVolume.weight = x,
                        0,
                        _impactDuration);
        }

        public void OnMMEvent(UIEvents.ChangeGrainSetting eventType)
        {
            UpdateGrainSettings();
        }

        public void OnMMEvent(GameEvents.NearDarkLightEvent eventType)
        {
            // Inside the range the weight reduces to CurrentDistance / MaxDistance, so it rises
            // toward 1 near the edge and drops to 0 at or beyond it. With MaxDistance 10 and
            // CurrentDistance 4, the weight is 1 - 6/10 = 0.4.
            if (eventType.MaxDistance > eventType.CurrentDistance)
            {
                _ppDarkLightVolume.weight = 1 - (eventType.MaxDistance - eventType.CurrentDistance) / eventType.MaxDistance;
            }
            else
            {
                _ppDarkLightVolume.weight = 0;
            }
        }

        #endregion

        #region Private Methods

        private void UpdateGrainSettings()
        {
            // Grain intensity and size both scale with screen width up to 3840 pixels and are
            // clamped beyond that. A 1920-wide display gets 0.5 * 0.75 = 0.375 for each. The
            // enabled flag follows the user's grain setting.
            _globalGrain.intensity.value = Mathf.Lerp(0, 0.75f, Mathf.InverseLerp(0, 3840, Screen.currentResolution.width));
            _globalGrain.size.value = Mathf.Lerp(0, 0.75f, Mathf.InverseLerp(0, 3840, Screen.currentResolution.width));
            _globalGrain.enabled.value = GameManager.Instance.GetGrainSettings();
        }

        private void ResetPostProcess()
        {
            // StopAllCoroutines also stops the hunting and distance loops. Their handles are not
            // nulled here, apart from the hunting one below and the distance one.
            StopAllCoroutines();
            // A non-null handle means the distance loop may have left time slowed and vibration
            // running, so those are restored before the handle is cleared.
            if (_distanceCoroutine != null)
            {
                Time.timeScale = 1;
                InputDeviceManager.Instance.DeviceFXManager.ResetVibration();
                _distanceCoroutine = null;
            }
            // Tweens are not coroutines, so they must be killed separately; otherwise they would
            // keep writing weights after the zeroing below.
            if (_ppOutDarkZoneTween != null) _ppOutDarkZoneTween.Kill();
            if (_ppInDarkZoneTween != null) _ppInDarkZoneTween.Kill();
            if (_ppImpactTween != null) _ppImpactTween.Kill();
            if (_ppHuntedAberrationTween != null) _ppHuntedAberrationTween.Kill();

            _ppControlFullVolume.weight = 0;
            _ppControlOngoingVolume.weight = 0;
            _ppFreeOngoingVolume.weight = 0;
            _ppDistanceVolume.weight = 0;
            _ppDestroyOngoingVolume.weight = 0;
            _ppHidingVolume.weight = 0;
            _ppHuntedVolume.weight = 0;
            _ppImpactVolume.weight = 0;
            _ppDarkLightVolume.weight = 0;
            // Clearing the stamp and the handle lets the next observation event start a fresh
            // hunting loop from zero.
            _frameLastObservationEvent = 0;
            _huntingEffectsCoroutine = null;

            // The SDKL_TVNoise state is cleared only when the manager reports Initialized.
            if (iCUEManager.Instance.Initialized)
            {
                iCUEWrapper.CgSdkClearState(iCUEManager.iCUEProfiles.SDKL_TVNoise.ToString());
            }

            // Reapplies grain last, in case the resolution or the setting changed since the
            // previous reset.
            UpdateGrainSettings();
        }

        #endregion

        #region Coroutines

        /// <summary>
        /// The control curve is sampled at elapsed / duration, mapping the whole action onto 0..1.
        /// Past the appliance fraction, the full control weight rises as elapsed / duration minus
        /// that fraction, and Mathf.Max keeps it from dropping below a weight already reached. With
        /// 0.8, at 90% of the action the weight is 0.1.
        /// </summary>
        private IEnumerator ControlOngoingCoroutine(float duration)
        {
            float timer = 0;
            _ppControlOngoingVolume.weight = 1;
            if (_ppControlOngoingVolume.profile.TryGetSettings(out _glitch6)) _glitch6.amount.value = 0f;
            // glitch8 starts at 0.1 alpha until the first curve sample in the loop overwrites it.
            if (_ppControlOngoingVolume.profile.TryGetSettings(out _glitch8)) _glitch8.alpha.value = 0.1f;

            while (timer < duration)
            {
                if (_glitch6 != null) _glitch6.amount.value = _controlOngoingCurve.Evaluate(timer / duration) * _glitch6MaxAmount;
                if (_glitch8 != null) _glitch8.alpha.value = _controlOngoingCurve.Evaluate(timer / duration) * _glitch8MaxAlpha;
                if (timer / duration > _appliancePrecentageDuringActions)
                {
                    _ppControlFullVolume.weight = Mathf.Max(_ppControlFullVolume.weight, timer / duration - _appliancePrecentageDuringActions);
                }
                // Elapsed time is scaled deltaTime, so this progress also slows while the distance
                // loop has reduced the time scale.
                timer += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }
            // Only the ongoing volume is cleared. The full control weight is left for
            // ControlCompletedCoroutine to finish or for a revert to undo.
            _ppControlOngoingVolume.weight = 0;
            yield return null;
        }

        /// <summary>
        /// Same glitch animation as ControlOngoingCoroutine, but it never touches the full control
        /// volume.
        /// </summary>
        private IEnumerator PartialControlOngoingCoroutine(float duration)
        {
            float timer = 0;
            _ppControlOngoingVolume.weight = 1;
            if (_ppControlOngoingVolume.profile.TryGetSettings(out _glitch6)) _glitch6.amount.value = 0f;
            if (_ppControlOngoingVolume.profile.TryGetSettings(out _glitch8)) _glitch8.alpha.value = 0.1f;

            while (timer < duration)
            {
                if (_glitch6 != null) _glitch6.amount.value = _controlOngoingCurve.Evaluate(timer / duration) * _glitch6MaxAmount;
                if (_glitch8 != null) _glitch8.alpha.value = _controlOngoingCurve.Evaluate(timer / duration) * _glitch8MaxAlpha;

                timer += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }
            _ppControlOngoingVolume.weight = 0;
            yield return null;
        }

        /// <summary>
        /// The full control weight follows 1 minus the free curve, so the control look fades out as
        /// the curve rises; glitch1 is only zeroed at the start. The free volume stays at weight 1
        /// after the loop until FreeCompletedCoroutine, RevertFreeCoroutine or a reset clears it.
        /// </summary>
        private IEnumerator FreeOngoingCoroutine(float duration)
        {
            float timer = 0;
            _ppFreeOngoingVolume.weight = 1;
            if (_ppFreeOngoingVolume.profile.TryGetSettings(out _glitch1)) _glitch1.amount.value = 0f;
            if (_ppFreeOngoingVolume.profile.TryGetSettings(out _glitch6)) _glitch6.amount.value = 0f;

            while (timer < duration)
            {
                if (_glitch6 != null) _glitch6.amount.value = _freeOngoingCurve.Evaluate(timer / duration) * _glitch6MaxAmount;
                _ppControlFullVolume.weight = 1 - _freeOngoingCurve.Evaluate(timer / duration);
                timer += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }
            _ppControlFullVolume.weight = 0;
            yield return null;
        }

        /// <summary>
        /// glitch2 intensity runs from 1 toward _glitch2MaxIntensity as the free curve rises, while
        /// glitch8 alpha follows the control curve.
        /// </summary>
        private IEnumerator DestroyOngoingCoroutine(float duration, bool isPlayer)
        {
            float timer = 0;
            _ppDestroyOngoingVolume.weight = 1;
            if (_ppDestroyOngoingVolume.profile.TryGetSettings(out _glitch2)) _glitch2.intensity.value = 0f;
            if (_ppDestroyOngoingVolume.profile.TryGetSettings(out _glitch8)) _glitch8.alpha.value = 0f;

            while (timer < duration)
            {
                if (_glitch2 != null) _glitch2.intensity.value = Mathf.Lerp(1, _glitch2MaxIntensity, _freeOngoingCurve.Evaluate(timer / duration));
                if (_glitch8 != null) _glitch8.alpha.value = _controlOngoingCurve.Evaluate(timer / duration) * _glitch8MaxAlpha;
                // Here the timer advances before the appliance check, so the check already sees
                // this frame's time.
                timer += Time.deltaTime;
                // For a non-player owner, the full control weight drops after the appliance
                // fraction. With 0.8, it goes from 1 down to about 0.8 by the end.
                if (!isPlayer && timer / duration > _appliancePrecentageDuringActions)
                {
                    _ppControlFullVolume.weight = 1 - (timer / duration - _appliancePrecentageDuringActions);
                }
                yield return new WaitForEndOfFrame();
            }
            _ppDestroyOngoingVolume.weight = 0;
            yield return null;
        }

        /// <summary>
        /// Runs only when the hunted profile holds both LimitlessGlitch7 and ChromaticAberration.
        /// In that case it loops every frame until StopAllCoroutines in ResetPostProcess ends it.
        /// </summary>
        private IEnumerator PlayHuntingEffects()
        {
            if (_ppHuntedVolume.profile.TryGetSettings(out LimitlessGlitch7 glitch) && _ppHuntedVolume.profile.TryGetSettings(out ChromaticAberration abberration))
            {
                // Aberration intensity swings between its current value and 0.2, taking 0.6 s each
                // way, with endless yoyo loops; only ResetPostProcess kills it.
                _ppHuntedAberrationTween = DOTween.To(
                    () => abberration.intensity.value,
                    x => abberration.intensity.value = x,
                    0.2f,
                    0.6f)
                    .SetEase(Ease.InOutQuad)
                    .SetLoops(-1, LoopType.Yoyo);

                // Per-second rates. With 0.3 s to apply, the weight moves about 3.33 per second,
                // so 0 to 1 takes 0.3 s. With a start fade of 0.5 and a duration of 1, the glitch
                // fade drops 0.5 per second and lasts 1 s.
                float stepWeight = 1 / _ppHuntedTimeToApply;
                float stepGlitchFade = _ppHuntedGlitchStartFade / _ppHuntedGlitchDuration;
                // Starting the cooldown at its full value lets the first glitch fire on the first
                // frame in which Fade is 0.
                float timerCoolDownGlitch = _ppHuntedGlitchCoolDown;
                float timerEnd = 0;

                bool startEffect = false;
                bool endEffect = false;
                bool glitchEffect = false;

                while (true)
                {
                    // No stamp for this frame or the previous one means observation has stopped.
                    // The end phase then begins once, and only while the volume is visible.
                    if (_frameLastObservationEvent < Time.frameCount - 1 && !endEffect && _ppHuntedVolume.weight > 0)
                    {
                        endEffect = true;
                        timerEnd = 0;
                    }
                    else if (_frameLastObservationEvent >= Time.frameCount - 1)
                    {
                        if (endEffect)
                        {
                            endEffect = false;
                        }
                        if (!glitchEffect)
                        {
                            glitchEffect = true;
                            timerCoolDownGlitch = _ppHuntedGlitchCoolDown;
                        }
                        if (!startEffect && _ppHuntedVolume.weight < 1)
                        {
                            startEffect = true;
                        }
                    }

                    if (startEffect)
                    {
                        // Clamped at 1, so the exact comparison below can end the fade-in.
                        _ppHuntedVolume.weight = Mathf.Min(_ppHuntedVolume.weight + stepWeight * Time.deltaTime, 1);
                        if (_ppHuntedVolume.weight == 1)
                        {
                            startEffect = false;
                        }
                    }
                    if (endEffect)
                    {
                        // The end phase first waits _ppHuntedDelayEndEffects seconds (5 by
                        // default), then fades out at the fade-in rate. A new observation during
                        // the wait clears endEffect and keeps the effect up.
                        if (timerEnd < _ppHuntedDelayEndEffects)
                        {
                            timerEnd += Time.deltaTime;
                        }
                        else
                        {
                            // Once fading out, further fade-in and glitches are stopped.
                            if (startEffect) startEffect = false;
                            if (glitchEffect) glitchEffect = false;
                            _ppHuntedVolume.weight = Mathf.Max(_ppHuntedVolume.weight - stepWeight * Time.deltaTime, 0);
                            if (_ppHuntedVolume.weight == 0)
                            {
                                endEffect = false;
                            }
                        }
                    }
                    if (glitchEffect)
                    {
                        // Glitch cycle. While Fade is above 0 it decays and the cooldown is held
                        // at 0. Once Fade reaches 0, the cooldown counts up, and when it exceeds
                        // _ppHuntedGlitchCoolDown, Fade is set back to the start value. With
                        // defaults, each glitch fades over 1 s and the next starts about 5 s
                        // later.
                        if (glitch.Fade.value > 0)
                        {
                            glitch.Fade.value = Mathf.Max(glitch.Fade.value - stepGlitchFade * Time.deltaTime, 0);
                            if (timerCoolDownGlitch != 0) timerCoolDownGlitch = 0;
                        }
                        else
                        {
                            timerCoolDownGlitch += Time.deltaTime;
                            if (timerCoolDownGlitch > _ppHuntedGlitchCoolDown)
                            {
                                glitch.Fade.value = _ppHuntedGlitchStartFade;
                            }
                        }
                    }
                    yield return new WaitForEndOfFrame();
                }
            }
            yield return null;
        }

        private IEnumerator ControlCompletedCoroutine()
        {
            // The timer starts at 1 minus the appliance fraction and is compared against
            // _timeToApplyControlProfile in seconds. With 0.8 and 0.3, the weight starts at 0.2 /
            // 0.3 ≈ 0.67 and reaches 1 after about 0.1 s.
            float timer = 1 - _appliancePrecentageDuringActions;
            if (_ppControlOngoingVolume.profile.TryGetSettings(out _glitch8)) _glitch8.alpha.value = 0f;
            if (_ppControlOngoingVolume.profile.TryGetSettings(out _glitch6)) _glitch6.amount.value = 0f;

            while (timer < _timeToApplyControlProfile)
            {
                _ppControlFullVolume.weight = (timer / _timeToApplyControlProfile);
                timer += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }
            // Forced to 1 because the last loop frame ends just short of it.
            _ppControlFullVolume.weight = 1;

            if (_glitch6 != null) _glitch6.amount.value = 0;
            if (_glitch8 != null) _glitch8.alpha.value = 0;

            // Sets the SDKL_TVNoise state only when the manager reports Initialized. Free and
            // destroy completions and resets clear the same state.
            if (iCUEManager.Instance.Initialized)
            {
                iCUEWrapper.CgSdkSetState(iCUEManager.iCUEProfiles.SDKL_TVNoise.ToString());
            }
            yield return null;
        }

        /// <summary>
        /// Unlike the other loops, glitch1 and glitch6 are used here without null checks, so the
        /// free profile must hold both.
        /// </summary>
        private IEnumerator FreeCompletedCoroutine()
        {
            float timer = 0;
            if (_ppFreeOngoingVolume.profile.TryGetSettings(out _glitch1)) _glitch1.amount.value = 0f;
            if (_ppFreeOngoingVolume.profile.TryGetSettings(out _glitch6)) _glitch6.amount.value = 0f;

            while (timer < _timeToApplyFreeProfile)
            {
                _glitch1.amount.value = (1 - _freeOngoingCurve.Evaluate(timer / _timeToApplyControlProfile)) * _glitch1MaxAmount;
                _glitch6.amount.value = (1 - _freeOngoingCurve.Evaluate(timer / _timeToApplyControlProfile)) * _glitch6MaxAmount;
                // The full control weight follows 1 minus the free curve over
                // _timeToApplyFreeProfile. All weights and glitch values are zeroed after the
                // loop.
                _ppControlFullVolume.weight = 1 - _freeOngoingCurve.Evaluate(timer / _timeToApplyFreeProfile);
                timer += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }
            _ppControlFullVolume.weight = 0;
            _ppFreeOngoingVolume.weight = 0;
            _glitch1.amount.value = 0;
            _glitch6.amount.value = 0;
            if (iCUEManager.Instance.Initialized)
            {
                iCUEWrapper.CgSdkClearState(iCUEManager.iCUEProfiles.SDKL_TVNoise.ToString());
            }
            yield return null;
        }

        private IEnumerator DestroyCompletedCoroutine(bool isPlayer)
        {
            // For a non-player owner, the full control weight fades from 1 - 0.2 / 0.3 ≈ 0.33 to 0
            // with default values. A player owner just waits _timeToApplyControlProfile seconds.
            // Both paths then clear the destroy and full control volumes.
            float timer = 1 - _appliancePrecentageDuringActions;

            if (!isPlayer)
            {
                while (timer < _timeToApplyControlProfile)
                {
                    _ppControlFullVolume.weight = 1 - (timer / _timeToApplyControlProfile);
                    timer += Time.deltaTime;
                    yield return new WaitForEndOfFrame();
                }
            }
            else
            {
                yield return new WaitForSeconds(_timeToApplyControlProfile);
            }
            _ppDestroyOngoingVolume.weight = 0;
            _ppControlFullVolume.weight = 0;

            if (iCUEManager.Instance.Initialized)
            {
                iCUEWrapper.CgSdkClearState(iCUEManager.iCUEProfiles.SDKL_TVNoise.ToString());
            }

            yield return null;
        }

        /// <summary>
        /// Lerps from the values captured at the interruption back toward rest along the control
        /// curve over _revertTime. The full control weight targets 0 for the playable layer and 1
        /// for the controlled layer, and stays unchanged for other layers. No values are written
        /// after the loop, so they keep the last frame's sample.
        /// </summary>
        private IEnumerator RevertControlCoroutine(int ownerLayer)
        {
            float timer = 0;
            _ppControlOngoingVolume.profile.TryGetSettings(out _glitch6);
            _ppControlOngoingVolume.profile.TryGetSettings(out _glitch8);
            float glitch6InitialValue = 0;
            float glitch8InitialValue = 0;
            // Captured before the loop so the lerp starts from whatever the interrupted run left.
            float controlVolumeInitialWeight = _ppControlFullVolume.weight;
            if (_ppControlOngoingVolume.profile.TryGetSettings(out _glitch6)) glitch6InitialValue = _glitch6.amount.value;
            if (_ppControlOngoingVolume.profile.TryGetSettings(out _glitch8)) glitch8InitialValue = _glitch8.alpha.value;

            while (timer < _revertTime)
            {
                if (_glitch6 != null) _glitch6.amount.value = Mathf.Lerp(glitch6InitialValue, 0, _controlOngoingCurve.Evaluate(timer / _revertTime));
                if (_glitch8 != null) _glitch8.alpha.value = Mathf.Lerp(glitch8InitialValue, 0, _controlOngoingCurve.Evaluate(timer / _revertTime));
                if (ownerLayer == GameLayersAndTags.L_PLAYABLE_CHARACTER)
                {
                    _ppControlFullVolume.weight = Mathf.Lerp(controlVolumeInitialWeight, 0, _controlOngoingCurve.Evaluate(timer / _revertTime));
                }
                else if (ownerLayer == GameLayersAndTags.L_CONTROLLED_CHARACTER)
                {
                    _ppControlFullVolume.weight = Mathf.Lerp(controlVolumeInitialWeight, 1, _controlOngoingCurve.Evaluate(timer / _revertTime));
                }
                timer += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }

            yield return null;
        }

        /// <summary>
        /// glitch2 returns to 1, which is its resting value in DestroyOngoingCoroutine, and glitch8
        /// returns to 0. For a non-player owner, the full control weight goes back to 1 and is
        /// forced there after the loop.
        /// </summary>
        private IEnumerator RevertDestroyCoroutine(bool isPlayer)
        {
            float timer = 0;
            float glitch2InitialValue = 0;
            float glitch8InitialValue = 0;
            float controlVolumeInitialWeight = _ppControlFullVolume.weight;
            if (_ppDestroyOngoingVolume.profile.TryGetSettings(out _glitch2)) glitch2InitialValue = _glitch2.intensity.value;
            if (_ppDestroyOngoingVolume.profile.TryGetSettings(out _glitch8)) glitch8InitialValue = _glitch8.alpha.value;

            while (timer < _revertTime)
            {
                if (_glitch2 != null) _glitch2.intensity.value = Mathf.Lerp(glitch2InitialValue, 1, _controlOngoingCurve.Evaluate(timer / _revertTime));
                if (_glitch8 != null) _glitch8.alpha.value = Mathf.Lerp(glitch8InitialValue, 0, _controlOngoingCurve.Evaluate(timer / _revertTime));
                if (!isPlayer) _ppControlFullVolume.weight = Mathf.Lerp(controlVolumeInitialWeight, 1, _controlOngoingCurve.Evaluate(timer / _revertTime));
                timer += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }

            if (!isPlayer) _ppControlFullVolume.weight = 1;
            _ppDestroyOngoingVolume.weight = 0;
            yield return null;
        }

        /// <summary>
        /// glitch1 moves toward 1 and glitch6 toward 0 while the full control weight returns to 1.
        /// The free volume is cleared at the end.
        /// </summary>
        private IEnumerator RevertFreeCoroutine()
        {
            float timer = 0;
            // One cached WaitForEndOfFrame is reused for every frame of the loop.
            WaitForEndOfFrame eof = new WaitForEndOfFrame();
            _ppFreeOngoingVolume.profile.TryGetSettings(out _glitch1);
            _ppFreeOngoingVolume.profile.TryGetSettings(out _glitch6);
            float glitch1InitialValue = 0;
            float glitch6InitialValue = 0;
            float controlVolumeInitialWeight = _ppControlFullVolume.weight;
            if (_ppFreeOngoingVolume.profile.TryGetSettings(out _glitch1)) glitch1InitialValue = _glitch1.amount.value;
            if (_ppFreeOngoingVolume.profile.TryGetSettings(out _glitch6)) glitch6InitialValue = _glitch6.amount.value;

            while (timer < _revertTime)
            {
                if (_glitch1 != null) _glitch1.amount.value = Mathf.Lerp(glitch1InitialValue, 1, _controlOngoingCurve.Evaluate(timer / _revertTime));
                if (_glitch6 != null) _glitch6.amount.value = Mathf.Lerp(glitch6InitialValue, 0, _controlOngoingCurve.Evaluate(timer / _revertTime));
                _ppControlFullVolume.weight = Mathf.Lerp(controlVolumeInitialWeight, 1, _controlOngoingCurve.Evaluate(timer / _revertTime));
                timer += Time.deltaTime;
                yield return eof;
            }

            _ppControlFullVolume.weight = 1;
            _ppFreeOngoingVolume.weight = 0;
            yield return null;
        }

        /// <summary>
        /// Loops until stopped by a new distance event, a completed lightdrive event or a reset.
        /// Outside the Play state it skips the update, keeping the last time scale and glitch
        /// values.
        /// </summary>
        private IEnumerator DistanceCoroutine(Transform subject, Transform driver, float MaxDistance)
        {
            WaitForEndOfFrame eof = new WaitForEndOfFrame();
            bool wasGoingOutside = false;
            // Clamped so the divisions below cannot divide by zero when MaxDistance is 0 or
            // negative.
            float maxDistance = Mathf.Max(0.000001f, MaxDistance);
            if (_ppDistanceVolume.profile.TryGetSettings(out _glitch6)) _glitch6.amount.value = 0f;
            if (_ppDistanceVolume.profile.TryGetSettings(out _glitch8)) _glitch8.alpha.value = _distanceOngoingAmount;

            _ppDistanceVolume.weight = 1;

            while (true)
            {
                if (GameManager.Instance.GameState.CurrentState == GameStatus.GameStates.Play)
                {
                    float distance = Vector3.Distance(subject.position, driver.position);
                    if (distance / maxDistance > _distanceMinPercentage)
                    {
                        // Remaps the band from the threshold to the maximum onto 0..1, clamped
                        // beyond. With a maximum of 10 and a threshold of 0.75, a distance of 8.75
                        // gives (8.75 - 7.5) / 2.5 = 0.5.
                        float percentage = Mathf.Clamp01((distance - maxDistance * _distanceMinPercentage) / (maxDistance * (1.0f - _distanceMinPercentage)));
                        if (_glitch6 != null) _glitch6.amount.value = _controlOngoingCurve.Evaluate(percentage) * _glitch6MaxAmount * _distanceMultiplier;
                        if (_glitch8 != null) _glitch8.alpha.value = _controlOngoingCurve.Evaluate(percentage) * _glitch8MaxAlpha * _distanceMultiplier;
                        InputDeviceManager.Instance.DeviceFXManager.SetSimpleVibration(percentage, percentage, InputStatus.VibrationPriority.High);
                        // Time slows to half speed at the edge: a percentage of 0.5 gives a time
                        // scale of 0.75. Every loop here that advances by deltaTime slows with it.
                        Time.timeScale = 1 - percentage * 0.5f;
                        wasGoingOutside = true;
                    }
                    else
                    {
                        if (_glitch6 != null) _glitch6.amount.value = 0;
                        if (_glitch8 != null) _glitch8.alpha.value = _distanceOngoingAmount;
                        // Vibration is reset only on the frame the subject comes back inside the
                        // threshold, not on every frame spent inside.
                        if (wasGoingOutside)
                        {
                            InputDeviceManager.Instance.DeviceFXManager.ResetVibration();
                        }
                        Time.timeScale = 1;
                        wasGoingOutside = false;
                    }
                }

                yield return eof;
            }
        }


        #endregion
    }
}
