/*
 * Plays a level's opening cutscene when a StartLevelWithCutscene event arrives. After a fixed
 * wait, the player charges a progress value by holding both equipment buttons; that value drives
 * the force field, camera zoom, bullet lights, particles, controller vibration and a creation
 * sound. Once the charge is full, an explosion plays, the black screen and three curtains fade out
 * in turn, the character wakes, and control is handed back. Awake hides all visuals and creates
 * the FMOD instances before the event can arrive. The event handler then starts CutsceneCoroutine
 * and TutorialCoroutine side by side, and the two share the _reachedNoReturn flag, which ends the
 * tutorial hints.
 */
using System.Collections;
using System.Collections.Generic;
using Cinemachine;
using DG.Tweening;
using FMODUnity;
using MoreMountains.Tools;
using Spine.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.Experimental.Rendering.Universal;

namespace SelveRa.EvbeLia
{
    /// <summary>
    /// Awake reads this component with GetComponent, so the attribute guarantees it is there for
    /// the impulse fired when the charge completes.
    /// </summary>
    [RequireComponent(typeof(CinemachineImpulseSource))]
    public class LV1ACutscene : MonoBehaviour, MMEventListener<GameEvents.StartLevelWithCutscene>
    {
        //--------------------------------
        // SERIALIZED REFERENCES
        //--------------------------------
        #region SERIALIZED REFERENCES

        [Header("Camera")]
        [SerializeField] private CinemachineVirtualCamera _cutsceneCamera;
        /// <summary>
        /// The two cameras swap priorities at the start and end of the cutscene, which is how the
        /// active view is chosen.
        /// </summary>
        [SerializeField] private CinemachineVirtualCamera _gameplayCamera;
        /// <summary>
        /// The weight is snapped to 1 and then tweened to 0 over 0.5 s, twice, giving a brief
        /// post-process flash.
        /// </summary>
        [SerializeField] private PostProcessVolume _volume;
        
        /// <summary>
        /// These renderers start transparent from Awake, are set to opaque black by the event, and
        /// are then faded out one by one, each 6 s after the last.
        /// </summary>
        [Header("Level Lights")]
        [SerializeField] private SpriteRenderer _blackScreen;
        [SerializeField] private SpriteRenderer _curtain_1;
        [SerializeField] private SpriteRenderer _curtain_2;
        [SerializeField] private SpriteRenderer _curtain_3;
        
        [Header("Bullet Particles")]
        [SerializeField] private ParticleSystem _chargeParticles;
        [SerializeField] private ParticleSystem _additionalParticles_1;
        [SerializeField] private ParticleSystem _additionalParticles_2;
        [SerializeField] private ParticleSystemForceField _chargeForceField;
        /// <summary>
        /// Scaled from zero to 100 over 2 s at the explosion, then set back to zero when the tween
        /// completes.
        /// </summary>
        [SerializeField] private Transform _explosionTransform;
        [SerializeField] private Animator _bulletAnimator;
        /// <summary>
        /// Kept inactive from Awake until the charge completes.
        /// </summary>
        [SerializeField] private PeriodicMovement _bulletPeriodicMovement;

        /// <summary>
        /// Shown 15 s after the cutscene starts and hidden again once the charge is complete.
        /// </summary>
        [Header("Tutorial")]
        [SerializeField] private GameObject _actionButtonEquipment1;
        [SerializeField] private GameObject _actionButtonEquipment2;
        
        /// <summary>
        /// Its animation duration, minus 0.05 s, sets how long the cutscene waits before returning
        /// control.
        /// </summary>
        [Header("Seven")]
        [SerializeField] private AnimationReferenceAsset _wakingUpAnimation; 
        
        [Header("Sounds")]
        [EventRef]
        public string _idleLoopSoundEvent;
        [EventRef]
        public string _creationSoundEvent;
        [EventRef]
        public string _creationCompleteSoundEvent;
        /// <summary>
        /// Its "Distance" parameter is set to 1 while the curtains fade.
        /// </summary>
        [SerializeField] private StudioEventEmitter _soundDesignEmitter;
        
        [Header("Other")]
        [SerializeField] private Collider2D _saveTrigger;
        
        #endregion
        
        //--------------------------------
        // PRIVATE REFERENCES
        //--------------------------------
        #region PRIVATE REFERENCES
        
        private CinemachineImpulseSource _impulseSource;
        /// <summary>
        /// The player's Character, fetched from LevelManager in Awake; a LevelManager player
        /// instance must exist by then.
        /// </summary>
        private Character _seven;
        /// <summary>
        /// Source of the two equipment button states that the charge loop and the tutorial loop
        /// poll.
        /// </summary>
        private UniversalCharacterInputController _controller;
        
        /// <summary>
        /// Handles returned by StartCoroutine in OnMMEvent.
        /// </summary>
        private Coroutine _coroutine;
        private Coroutine _tutorialCoroutine;
        /// <summary>
        /// Set once the charge loop finishes; it ends the tutorial loop.
        /// </summary>
        private bool _reachedNoReturn;
        
        private FMOD.Studio.EventInstance _idleLoopSoundEventInstance;
        private FMOD.Studio.EventInstance _creationSoundEventInstance;
        /// <summary>
        /// The creation instance is replaced with a fresh one each time the sound restarts during
        /// charging.
        /// </summary>
        private FMOD.Studio.EventInstance _creationCompleteSoundEventInstance;

        [SerializeField] private List<ParticleSystem> _bulletParticles = new List<ParticleSystem>();
        [SerializeField] private List<UnityEngine.Experimental.Rendering.Universal.Light2D> _bulletLights = new List<UnityEngine.Experimental.Rendering.Universal.Light2D>();

        [SerializeField] private List<SpriteRenderer> _tutorialImages = new List<SpriteRenderer>();
        [SerializeField] private List<TextMeshPro> _texts = new List<TextMeshPro>();
        
        /// <summary>
        /// Animation requests queued on the character's animation tracks during the cutscene.
        /// </summary>
        private AnimationStructs.AnimationRequest _inactiveAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.WakingFirstLevel, true, 0f, 1f, 0.2f, 0f);
        private AnimationStructs.AnimationRequest _teleportAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.TeleportingIdle, true, 0f, 1f, 0.2f, 1f);
        private AnimationStructs.AnimationRequest _emptyAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.Empty, false, 0f, 1f, 0.2f, 1f, true);
        private AnimationStructs.AnimationRequest _lightCrushAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.FallDeathCrash, false, 0f, 1f, 0.2f, 1f);
        private AnimationStructs.AnimationRequest _wakingFromFaintingAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.WakingFirstLevel, false, 0f, 1f, 0f, 1f, false, false);
        private AnimationStructs.AnimationRequest _idleAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.Idle, true, 0f, 1f, 0.2f, 1f);

        /// <summary>
        /// Serves as the initial wait in seconds, the charge target, and the starting orthographic
        /// size.
        /// </summary>
        private const float INITIAL_START_TIME = 10f;

        /// <summary>
        /// A single cached yield instruction, reused for every end-of-frame wait.
        /// </summary>
        private WaitForEndOfFrame _waitForEndOfFrame = new WaitForEndOfFrame();

        #endregion
        
        //--------------------------------
        // LOGIC
        //--------------------------------
        #region LOGIC
        
        private void Awake()
        {
            // The player lookup and the instance creation below run here rather than in OnMMEvent,
            // so they happen once.
            _impulseSource = GetComponent<CinemachineImpulseSource>();
            _seven = LevelManager.Instance.PlayerInstance.GetComponent<Character>();
            _controller = _seven.GetComponent<UniversalCharacterInputController>();

            _chargeForceField.gameObject.SetActive(false);
            _bulletPeriodicMovement.IsActive = false;
            
            // Zero-duration fades hide these renderers; OnMMEvent sets them back to opaque black.
            _blackScreen.DOFade(0f, 0f);
            _curtain_1.DOFade(0f, 0f);
            _curtain_2.DOFade(0f, 0f);
            _curtain_3.DOFade(0f, 0f);
            
            foreach (var light in _bulletLights)
            {
                light.intensity = 0f;
            }

            foreach (var particle in _bulletParticles)
            {
                particle.Stop();
            }

            _explosionTransform.localScale = Vector3.zero;

            foreach (var image in _tutorialImages)
            {
                image.DOFade(0f, 0f);
            }
            
            foreach (var text in _texts)
            {
                text.DOFade(0f, 0f);
            }
            
            _actionButtonEquipment1.SetActive(false);
            _actionButtonEquipment2.SetActive(false);
            
            // The idle loop and completion instances are reused, while the creation instance is
            // recreated on each restart.
            _idleLoopSoundEventInstance = RuntimeManager.CreateInstance(_idleLoopSoundEvent);
            _creationSoundEventInstance = RuntimeManager.CreateInstance(_creationSoundEvent);
            _creationCompleteSoundEventInstance = RuntimeManager.CreateInstance(_creationCompleteSoundEvent);
        }
        
        /// <summary>
        /// Listening is tied to the enabled state, so a disabled object never starts the cutscene.
        /// </summary>
        private void OnEnable()
        {
            this.MMEventStartListening<GameEvents.StartLevelWithCutscene>();
        }

        private void OnDisable()
        {
            this.MMEventStopListening<GameEvents.StartLevelWithCutscene>();
        }

        /// <summary>
        /// Makes the screen opaque black first, then starts both coroutines in the same frame.
        /// </summary>
        public void OnMMEvent(GameEvents.StartLevelWithCutscene eventType)
        {
            UIEvents.CutsceneStart.Trigger();
            
            // Color.black has alpha 1, which undoes the transparency set in Awake.
            _blackScreen.color = Color.black;
            _curtain_1.color = Color.black;
            _curtain_2.color = Color.black;
            _curtain_3.color = Color.black;
            
            _coroutine = StartCoroutine(CutsceneCoroutine());
            _tutorialCoroutine = StartCoroutine(TutorialCoroutine());
        }

        private IEnumerator CutsceneCoroutine()
        {
            // Seconds of charge held; it rises while both buttons are held and drains three times
            // as fast otherwise.
            var t = 0f;
            InputDeviceManager.Instance.HideCursorForCutscene();
            
            // Animation Curve for smooth values
            var animationCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

            // FMOD reports the length in milliseconds, so it can be used directly as a timeline
            // position.
            _creationSoundEventInstance.getDescription(out var desc);
            desc.getLength(out var soundLength);
            
            _idleLoopSoundEventInstance.start();
            _cutsceneCamera.Priority = CameraPriorityConstants.ACTIVE;
            _gameplayCamera.Priority = CameraPriorityConstants.DISABLED;
            _chargeParticles.Play();
            
            // The flip is set before and after the end-of-frame wait, keeping it in place around
            // the change to Script mode.
            _seven.SetFlipScriptMode(-1, true);
            
            yield return _waitForEndOfFrame;
            _seven.CharacterMode.ChangeState(CharacterStatus.CharacterModes.Script);
            _seven.NextCharacterMode = CharacterStatus.CharacterModes.Script;
            _seven.NextCharacterState = CharacterStatus.CharacterActionStates.Idle;
            _seven.SetFlipScriptMode(-1, true);
            
            // The player sees only the idle scene for these 10 s before charging becomes possible.
            yield return new WaitForSeconds(INITIAL_START_TIME);

            // The override track is cleared so that the inactive pose is the only request on it.
            _seven.NextAnimationDictionary[(int)AnimationConstants.Tracks.OVERRIDE_HIGH_1].Clear();
            _seven.NextAnimationDictionary[(int)AnimationConstants.Tracks.OVERRIDE_HIGH_1].Add(_inactiveAnimationRequest);
            _chargeForceField.gameObject.SetActive(true);
            InputDeviceManager.Instance.DeviceFXManager.SetDualsenseTriggers(InputStatus.DualsenseTriggerState.BothSoftRumbling);
            
            UIEvents.StartSpeedrunTimer.Trigger();

            // The loop ends only when t reaches 10, so releasing the buttons can hold the cutscene
            // here indefinitely.
            while (t < INITIAL_START_TIME)
            {
                _creationSoundEventInstance.getPlaybackState(out var state);

                // Example: after 6 s held, letting go for 1 s drains 3 s and leaves t at 3.
                if (_controller.EquipmentButton1 == InputStatus.InputButtonStatus.Pressed &&
                _controller.EquipmentButton2 == InputStatus.InputButtonStatus.Pressed)
                {
                    t += Time.deltaTime;
                    // The sound is restarted only if it is not already playing, and it jumps to
                    // the point matching the charge, so at t = 5 it starts halfway through.
                    if(state is not (FMOD.Studio.PLAYBACK_STATE.PLAYING or FMOD.Studio.PLAYBACK_STATE.STARTING))
                    {
                        _creationSoundEventInstance = RuntimeManager.CreateInstance(_creationSoundEvent);
                        _creationSoundEventInstance.start();
                        _creationSoundEventInstance.setTimelinePosition((int)Mathf.Lerp(0, soundLength, (t/INITIAL_START_TIME)));
                    }
                }
                else
                {
                    t -= Time.deltaTime * 3;
                    if(state == FMOD.Studio.PLAYBACK_STATE.PLAYING)
                    {
                        _creationSoundEventInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                    }
                }
                
                // Clamping keeps t from going below zero while the buttons stay released, so the
                // charge always restarts from empty.
                t = Mathf.Max(0f, t);
                
                // Update universe manipulation values as the cutscene progresses.
                _chargeForceField.endRange = Mathf.Lerp(0f, 20, animationCurve.Evaluate((t / INITIAL_START_TIME)));
                _chargeForceField.gravity = Mathf.Lerp(.3f, .7f, animationCurve.Evaluate((t / INITIAL_START_TIME)));
                _cutsceneCamera.m_Lens.OrthographicSize = Mathf.Lerp(INITIAL_START_TIME, 8f, animationCurve.Evaluate((t / INITIAL_START_TIME)));
                InputDeviceManager.Instance.DeviceFXManager.SetSimpleVibration(Mathf.Lerp(0f, 1f, animationCurve.Evaluate((t / INITIAL_START_TIME))), Mathf.Lerp(0f, 1f, animationCurve.Evaluate((t / INITIAL_START_TIME))), InputStatus.VibrationPriority.Cutscene);
            
                foreach (var light in _bulletLights)
                {
                    light.intensity = Mathf.Lerp(0f, .7f, animationCurve.Evaluate((t / INITIAL_START_TIME)));
                }

                // Charge is split into thirds of about 3.33 s, and each third sets its own
                // particle and trigger states. Trigger changes happen only when a particle system
                // actually changes state, with one frame of None in between. At exactly 3.33 or
                // 6.67 no band matches, so nothing changes.
                if (t < INITIAL_START_TIME / 3)
                {
                    if (_additionalParticles_1.isPlaying)
                    {
                        _additionalParticles_1.Stop();
                        InputDeviceManager.Instance.DeviceFXManager.SetDualsenseTriggers(InputStatus.DualsenseTriggerState.None);
                        // This wait happens inside the loop, so the charge skips one frame of
                        // input on each band change.
                        yield return _waitForEndOfFrame;
                        InputDeviceManager.Instance.DeviceFXManager.SetDualsenseTriggers(InputStatus.DualsenseTriggerState.BothSoftRumbling);
                    }

                    foreach (var particle in _bulletParticles)
                    {
                        if (particle.isPlaying)
                        {
                            particle.Stop();
                        }
                    }
                    
                    if (_additionalParticles_2.isPlaying)
                    {
                        _additionalParticles_2.Stop();
                    }
                }

                if (t > (INITIAL_START_TIME / 3) && t < (INITIAL_START_TIME / 3) * 2)
                {
                    if (!_additionalParticles_1.isPlaying)
                    {
                        _additionalParticles_1.Play();
                        InputDeviceManager.Instance.DeviceFXManager.SetDualsenseTriggers(InputStatus.DualsenseTriggerState.None);
                        yield return _waitForEndOfFrame;
                        InputDeviceManager.Instance.DeviceFXManager.SetDualsenseTriggers(InputStatus.DualsenseTriggerState.BothMidRumbling);
                    }
                    
                    if (_additionalParticles_2.isPlaying)
                    {
                        _additionalParticles_2.Stop();
                    }
                }

                if (t > ((INITIAL_START_TIME / 3) * 2))
                {
                    foreach (var particle in _bulletParticles)
                    {
                        if (!particle.isPlaying)
                        {
                            particle.Play();
                        }
                    }

                    if (!_additionalParticles_2.isPlaying)
                    {
                        _additionalParticles_2.Play();
                        InputDeviceManager.Instance.DeviceFXManager.SetDualsenseTriggers(InputStatus.DualsenseTriggerState.None);
                        yield return _waitForEndOfFrame;
                        InputDeviceManager.Instance.DeviceFXManager.SetDualsenseTriggers(InputStatus.DualsenseTriggerState.BothHardRumbling);
                    }
                }

                yield return _waitForEndOfFrame;
            }
            
            // From here on, releasing the buttons no longer matters.
            _reachedNoReturn = true;
            
            // With time at 0.2 and the tween's time scale raised to 5, the 0.5 s fade plays at
            // about normal speed. It takes about 0.5 real seconds, matching the realtime wait
            // below.
            Time.timeScale = 0.2f;
            foreach (var light in _bulletLights)
            {
                DOTween.To(() => light.intensity, x => light.intensity = x, 0f, 0.5f).timeScale *= 5f;
            }

            yield return new WaitForSecondsRealtime(0.5f);
            
            foreach (var light in _bulletLights)
            {
                // Lights jump back up to 1 over 0.2 s as the charge is released.
                DOTween.To(() => light.intensity, x => light.intensity = x, 1f, 0.2f).timeScale = 1f;
            }
            
            _creationCompleteSoundEventInstance.start();
            _idleLoopSoundEventInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            // Normal time is restored before the explosion, so the waits that follow run at normal
            // speed.
            Time.timeScale = 1f;
            
            InputDeviceManager.Instance.DeviceFXManager.SetDualsenseTriggers(InputStatus.DualsenseTriggerState.None);
            InputDeviceManager.Instance.DeviceFXManager.ResetVibration();

            if (_additionalParticles_1.isPlaying)
            {
                _additionalParticles_1.Stop();
            }
            
            if (_additionalParticles_2.isPlaying)
            {
                _additionalParticles_2.Stop();
            }
            
            _bulletPeriodicMovement.IsActive = true;
            _impulseSource.GenerateImpulse();
            // Scales up to 100 over 2 s, then is set back to zero on completion.
            _explosionTransform.DOScale(new Vector3(100f, 100f, 1f), 2f).OnComplete(() => _explosionTransform.localScale = Vector3.zero);
            _chargeForceField.gameObject.SetActive(false);

            _chargeParticles.Stop();
            _volume.weight = 1;
            DOTween.To(() => _volume.weight, x => _volume.weight = x, 0f, 0.5f);
            
            // From here on, each curtain starts its 5 s fade 6 s after the one before it, while
            // the camera widens to 14 over 24 s.
            yield return new WaitForSeconds(4);
            
            DOTween.To(() => _cutsceneCamera.m_Lens.OrthographicSize, x => _cutsceneCamera.m_Lens.OrthographicSize = x, 14f, 24f);
            _blackScreen.DOFade(0f, 5);
            
            yield return new WaitForSeconds(6);
            
            _curtain_1.DOFade(0f, 5);
            
            yield return new WaitForSeconds(6);
            
            _curtain_2.DOFade(0f, 5);
            SoundManager.Instance.FadeInVFX();
            _soundDesignEmitter.EventInstance.setParameterByName("Distance", 1f);
            
            yield return new WaitForSeconds(6);
            
            _curtain_3.DOFade(0f, 5);
            
            yield return new WaitForSeconds(6);
            
            // Sets the bullet animator's "Trigger" bool, 1.5 s before the flash and the wake-up.
            _bulletAnimator.SetBool("Trigger", true);
            
            yield return new WaitForSeconds(1.5f);

            _volume.weight = 1;
            DOTween.To(() => _volume.weight, x => _volume.weight = x, 0f, 0.5f);
            
            _seven.NextAnimationDictionary[(int)AnimationConstants.Tracks.OVERRIDE_HIGH_1].Clear();
            // The wake-up request is queued ahead of the empty request on the script track, and
            // idle is queued on the base track.
            _seven.NextAnimationDictionary[(int)AnimationConstants.Tracks.OVERRIDE_HIGH_1].Add(_wakingFromFaintingAnimationRequest);
            _seven.NextAnimationDictionary[(int)AnimationConstants.Tracks.OVERRIDE_HIGH_1].Add(_emptyAnimationRequest);
            
            _seven.NextAnimationDictionary[(int)AnimationConstants.Tracks.BASE].Add(_idleAnimationRequest);
            
            InputDeviceManager.Instance.DeviceFXManager.StartVibrationPulse(InputStatus.VibrationPulseType.TinyFineImpact, InputStatus.VibrationPriority.Cutscene);

            // Control is handed back 0.05 s before the wake-up animation ends.
            yield return new WaitForSeconds(_wakingUpAnimation.Animation.Duration - 0.05f);
            
            _cutsceneCamera.Priority = CameraPriorityConstants.DISABLED;
            _gameplayCamera.Priority = CameraPriorityConstants.ACTIVE;
            LevelManager.Instance.SetPlayerControl(true);
            
            // The save trigger is open for only this 3 s window.
            _saveTrigger.enabled = true;
            yield return new WaitForSeconds(3);
            _saveTrigger.enabled = false;
            
            yield return _waitForEndOfFrame;
            // The cutscene-end event and cursor restore come one frame after the save trigger
            // closes.
            UIEvents.CutsceneEnd.Trigger();
            InputDeviceManager.Instance.ShowCursorAfterCutscene();
            yield return null;
        }

        /// <summary>
        /// Waits 15 s, 5 s into the charge phase, then once a second shows the hints if both
        /// buttons are not held and hides them if they are. It stops when the charge completes.
        /// </summary>
        private IEnumerator TutorialCoroutine()
        {
            yield return new WaitForSeconds(15);

            _actionButtonEquipment1.SetActive(true);
            _actionButtonEquipment2.SetActive(true);

            // The check runs once a second, so the hints can lag input by up to a second.
            while (!_reachedNoReturn)
            {
                yield return new WaitForSeconds(1f);

                if (!(_controller.EquipmentButton1 == InputStatus.InputButtonStatus.Pressed &&
                    _controller.EquipmentButton2 == InputStatus.InputButtonStatus.Pressed))
                {
                    foreach (var image in _tutorialImages)
                    {
                        // A 1 s fade-in when the buttons are not both held, against a quick 0.2 s
                        // fade-out when they are.
                        image.DOFade(1f, 1f);
                    }

                    foreach (var text in _texts)
                    {
                        text.DOFade(1f, 1f);
                    }
                }

                else
                {
                    foreach (var image in _tutorialImages)
                    {
                        image.DOFade(0f, .2f);
                    }

                    foreach (var text in _texts)
                    {
                        text.DOFade(0f, 0.2f);
                    }
                }
            }

            foreach (var image in _tutorialImages)
            {
                // Killing any running fade-in first stops it from winning over this final
                // fade-out.
                image.DOKill();
                image.DOFade(0f, .2f); //completely remove tutorial space dust
            }

            foreach (var text in _texts)
            {
                text.DOKill();
                text.DOFade(0f, 0.2f);
            }
            
            // Buttons are hidden in the same frame the final fades start.
            _actionButtonEquipment1.SetActive(false);
            _actionButtonEquipment2.SetActive(false);

            yield return null;
        }
        
        #endregion

    }
}
