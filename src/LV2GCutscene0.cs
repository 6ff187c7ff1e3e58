/*
 * A one-shot cutscene element that is armed when a collider on the activation mask enters its
 * trigger. Switch then disables the trigger and starts StartCutscene. Each frame the coroutine
 * repeats a "core pulse" while the screen relay point is visible: a light flash, a ripple and
 * glitch post-processing tween, a camera impulse, a sound and a controller vibration, all built in
 * one DOTween sequence. Once the character passes the headache point, it is taken into Script mode
 * and walked right, and the next pulse uses the final strengths. At that pulse's peak _finalPulse
 * is set, which plays the headache animations and ends the loop. LoadGame events reset the state
 * and restore Active from the save.
 */
using System.Collections;
using System.Collections.Generic;
using Cinemachine;
using DG.Tweening;
using FMODUnity;
using MoreMountains.Tools;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.Experimental.Rendering.Universal;

namespace SelveRa.EvbeLia
{
    [RequireComponent(typeof(Collider2D))]
    [RequireComponent(typeof(CinemachineImpulseSource))]
    public class LV2GCutscene0 : ActiveElement
    {
        /// <summary>
        /// Checked in OnTriggerEnter2D by turning the entering object's layer into a bit and ANDing
        /// it with this mask.
        /// </summary>
        [SerializeField] private LayerMask _activationMask;
        
        /// <summary>
        /// Seconds after the headache starts before the Empty request is appended to animation slot
        /// 4.
        /// </summary>
        [SerializeField] private float _delayEmptyAnimation = 3.0f;

        [Header("Stumble")]
        [SerializeField] private float _walkVelocity = 2f;

        /// <summary>
        /// Only its x coordinate is used. Control is taken once the character's x is greater than
        /// it.
        /// </summary>
        [SerializeField] private Transform _headachePosition;
        
        private Collider2D _collider;
        
        [Header("Core Impulse")]
        [SerializeField] private Light2D _coreLight;
        
        [SerializeField] private float _coreLightMaxIntensity = 1f;

        [SerializeField] private float _coreLightFinalPulseIntensity = 2f;

        /// <summary>
        /// The flash rises over half of this time and falls over the other half. With 0.5 that is
        /// 0.25 s up and 0.25 s down.
        /// </summary>
        [SerializeField] private float _coreLightFlashTime = 0.5f;

        [SerializeField] private AnimationCurve _coreLightFlashCurve = new AnimationCurve();
        
        /// <summary>
        /// Overwritten while the cutscene runs. The inspector value is kept in
        /// _initialCoreDelayBetweenPulses and restored from there.
        /// </summary>
        [SerializeField] private float _coreDelayBetweenPulses = 1f;

        [Header("Post Processing")]
        [SerializeField] private Transform _screenRelayPosition;

        /// <summary>
        /// Converted to viewport coordinates on each pulse to centre the ripple effect.
        /// </summary>
        [SerializeField] private Transform _corePosition;

        [Space]
        [SerializeField] private PostProcessVolume _ppVolumeGlitch;
        
        /// <summary>
        /// Start offset inside each pulse sequence for the shake, sound, vibration, ripple and
        /// glitch tweens. The light tween starts at 0.
        /// </summary>
        [SerializeField] private float _ppPulseCoreDelayWithLight = 0.1f;

        /// <summary>
        /// Each post-processing tween rises for half of this time and returns to 0 over the other
        /// half.
        /// </summary>
        [SerializeField] private float _ppPulseCoreDuration = 0.5f;

        [SerializeField] private AnimationCurve _ppPulseCoreCurve = new AnimationCurve();

        [Space]
        [SerializeField] private float _ppGlitchPulseCoreWeight = 0.1f;
        
        [SerializeField] private float _ppGlitchFinalPulseCoreWeight = 0.2f;

        [Space]
        [SerializeField] private PostProcessVolume _ppVolumeRipple;

        /// <summary>
        /// Weight applied to the ripple volume while the relay point is visible. It is set back to
        /// 0 when the point is off screen or the headache starts.
        /// </summary>
        [SerializeField] private float _ppRippleWeight = 1f;
        
        [SerializeField] private float _ppRipplePulseCoreAmount = 10f;

        [SerializeField] private float _ppRippleFinalPulseCoreAmount = 20f;

        [Header("Sound")]
        [EventRef] 
        public string _rippleSoundEvent;
        
        /// <summary>
        /// Filled by TryGetSettings on each pulse. The ripple tween writes its Amount.
        /// </summary>
        private RippleEffect _rippleEffect;

        private Character _character;

        /// <summary>
        /// Becomes true when the headache animation starts, which also ends the cutscene loop.
        /// </summary>
        private bool _headache = false;
        
        /// <summary>
        /// Set when the character is first taken into Script mode. It selects the final pulse
        /// strengths and schedules the _finalPulse callback.
        /// </summary>
        private bool _sevenInPosition = false;

        /// <summary>
        /// Set by a callback at the peak of the final-strength pulse. On the next loop iteration it
        /// triggers the headache branch.
        /// </summary>
        private bool _finalPulse = false;

        /// <summary>
        /// Seconds since the last pulse started. It keeps growing while the relay point is off
        /// camera, so a pulse fires as soon as the point becomes visible again.
        /// </summary>
        private float _corePulseTimer = 0f;

        private CinemachineImpulseSource _cameraImpulseSource;

        private Sequence _corePulseSequence;

        private Sequence _emptyAnimationCallback;

        private float _initialCoreDelayBetweenPulses;
        
        private FMOD.Studio.EventInstance _rippleSoundEventInstance;
        
        /// <summary>
        /// Appended to slot 4 ahead of the headache idle request when the headache begins.
        /// </summary>
        private AnimationStructs.AnimationRequest _headacheStartAnimationRequest = new AnimationStructs.AnimationRequest(
                CharacterStatus.CharacterAnimationStates.HeadacheStart,
                false,
                0f,
                1f,
                0.2f,
                1f,
                false,
                false
        );
        
        private AnimationStructs.AnimationRequest _headacheIdleAnimationRequest = new AnimationStructs.AnimationRequest(
            CharacterStatus.CharacterAnimationStates.HeadacheIdle,
            true,
            0f,
            1f,
            0.2f,
            1f,
            true,
            false
        );
        
        private AnimationStructs.AnimationRequest _idleAnimationRequest = new AnimationStructs.AnimationRequest(
            CharacterStatus.CharacterAnimationStates.Idle,
            true,
            0f,
            1f,
            0.2f,
            1f,
            false,
            false
        );

        private AnimationStructs.AnimationRequest _walkAnimationRequest = new AnimationStructs.AnimationRequest(
            CharacterStatus.CharacterAnimationStates.WalkForward,
            true,
            0f,
            1f,
            0.2f,
            1f,
            false,
            false
        );
        
        /// <summary>
        /// Appended to slot 4 by the delayed callback scheduled when the headache starts.
        /// </summary>
        private AnimationStructs.AnimationRequest _emptyAnimationRequest = new AnimationStructs.AnimationRequest(
            CharacterStatus.CharacterAnimationStates.Empty,
            false,
            0f,
            1f,
            0.0f,
            1f,
            true,
            false
        );
        
        protected override void Initialization()
        {
            base.Initialization();
            // The RequireComponent attribute guarantees that this lookup finds the impulse source.
            _cameraImpulseSource = GetComponent<CinemachineImpulseSource>();
            _character = null;
            _headache = false;
            _sevenInPosition = false;
            _finalPulse = false;
            _corePulseTimer = 0;
            // Saves the inspector delay so that ResetElement and the final pulse can restore it
            // after StartCutscene has changed it.
            _initialCoreDelayBetweenPulses = _coreDelayBetweenPulses;
            _collider = GetComponent<Collider2D>();
            
            // One FMOD instance is created here and restarted by every pulse.
            _rippleSoundEventInstance = RuntimeManager.CreateInstance(_rippleSoundEvent);
        }

        protected override void LateInitialization()
        {
            // ResetElement clears _initialized, so after each load this sets Active to false again
            // before the saved state is applied.
            if (!_initialized)
            {
                Active = false;

                _initialized = true;
            }
        }

        protected override void ResetElement()
        {
            _initialized = false;
            _character = null;
            _headache = false;
            _corePulseTimer = 0;
            _collider.enabled = true;
            _finalPulse = false;
            _sevenInPosition = false;
            // Restores the pulse interval, which StartCutscene may have shortened to 0 or to the
            // time left in a running sequence.
            _coreDelayBetweenPulses = _initialCoreDelayBetweenPulses;
        }

        public override void Switch(InteractiveElement activator)
        {
            Switch();
        }

        public override void Switch(ActiveElement activator)
        {
            Switch();
        }

        /// <summary>
        /// Activating disables the trigger so it cannot fire again. Deactivating only clears
        /// Active, which makes StartCutscene leave its loop on the next check and run its closing
        /// steps.
        /// </summary>
        protected override void Switch()
        {
            if (!Active)
            {
                Active = true;
                
                _collider.enabled = false;
                
                StartCoroutine(StartCutscene());
            }
            else
            {
                Active = false;
            }
        }

        private IEnumerator StartCutscene()
        {
            // Raised as soon as the cutscene starts, before the character has reached the headache
            // point.
            UIEvents.CutsceneStart.Trigger();
            
            while (Active && !_headache)
            {
                // _character comes from OnTriggerEnter2D, which runs before Switch, so it is set
                // by the time the coroutine reaches this line.
                if (_character.transform.position.x > _headachePosition.position.x)
                {
                    // Control is taken only on a frame when the character is grounded and not yet
                    // in Script mode. Because the mode change is applied later, this branch can
                    // run for several frames and recompute the delay each time.
                    if (!_headache && _character.CharacterMode.CurrentState != CharacterStatus.CharacterModes.Script 
                        && _character.CharacterActionState.CurrentState != CharacterStatus.CharacterActionStates.Falling
                        && _character.CharacterActionState.CurrentState !=
                        CharacterStatus.CharacterActionStates.Jumping)
                    {
                        _character.NextCharacterMode = CharacterStatus.CharacterModes.Script;
                        _character.NextAnimationDictionary[0].Clear();
                        _character.NextAnimationDictionary[0].Add(_walkAnimationRequest);
                        _sevenInPosition = true;

                        if (_corePulseSequence != null && !_corePulseSequence.IsComplete())
                        {
                            // Makes the next pulse fire just after the running sequence would end.
                            // For example, with a duration of 1.0 and a position of 0.4, the delay
                            // becomes 0.66 s, measured against the timer that has been running
                            // since that pulse started.
                            _coreDelayBetweenPulses = (_corePulseSequence.Duration(true) - _corePulseSequence.fullPosition) * 1.1f;
                        }
                        else
                        {
                            // With no sequence running, a delay of 0 means the final-strength
                            // pulse fires on the next frame the relay point is visible.
                            _coreDelayBetweenPulses = 0f;
                        }
                    }
                    else if (!_headache)
                    {
                        // Reached while in Script mode, or while the character is still airborne.
                        // In both cases the walk continues until the final pulse's callback fires.
                        if (!_finalPulse)
                        {
                            _character.SetFlipScriptMode(1, true);
                            _character.SetAimPoint(0f, 0f, Vector2.zero);
                            // Appends one more walk request every frame, without clearing the
                            // slot.
                            _character.NextAnimationDictionary[0].Add(_walkAnimationRequest);
                            // At the default of 2 units per second this is about 0.033 units per
                            // frame at 60 fps.
                            _character.transform.position +=  Vector3.right * _walkVelocity * Time.deltaTime;
                        }
                        else
                        {
                            // Setting this ends the loop after the current iteration, so no
                            // further pulses start.
                            _headache = true;
                            _character.SetFlipScriptMode(1, true);
                            _character.SetAimPoint(0f, 0f, Vector2.zero);
                            _character.NextAnimationDictionary[0].Clear();
                            _character.NextAnimationDictionary[0].Add(_idleAnimationRequest);
                            _character.NextAnimationDictionary[4].Clear();
                            _character.NextAnimationDictionary[4].Add(_headacheStartAnimationRequest);
                            _character.NextAnimationDictionary[4].Add(_headacheIdleAnimationRequest);
                            InputDeviceManager.Instance.DeviceFXManager.StartVibrationWave(InputStatus.VibrationWaveType.NormalIncrease,
                                    InputStatus.VibrationPriority.Cutscene, 5f);

                            // The Empty request is added after _delayEmptyAnimation seconds
                            // through a DOTween callback, independent of this coroutine.
                            _emptyAnimationCallback = DOTween.Sequence().InsertCallback(_delayEmptyAnimation, 
                                () => _character.NextAnimationDictionary[4].Add(_emptyAnimationRequest));
                        }
                    }
                }

                // The equality checks mean each branch writes only when the weight needs to
                // change. On the headache frame, a visible relay point already at full weight
                // drops to 0.
                if ((IsOnCamera(_screenRelayPosition.position) && _ppVolumeRipple.weight != _ppRippleWeight))
                {
                    _ppVolumeRipple.weight = _ppRippleWeight;
                }
                else if ((!IsOnCamera(_screenRelayPosition.position)) || (_headache))
                {
                    if (_ppVolumeRipple.weight == _ppRippleWeight)
                    {
                        _ppVolumeRipple.weight = 0f;
                    }
                }

                // With a delay of 1 s, pulses start roughly once per second, each one on the first
                // visible frame after the delay has passed.
                if (_corePulseTimer > _coreDelayBetweenPulses && IsOnCamera(_screenRelayPosition.position)
                                                              && !_headache) 
                {
                    _corePulseTimer = 0f;
                    // Killing the previous sequence cuts off any unfinished tweens. The light
                    // tween reads its current intensity, so a new flash starts from wherever the
                    // old one stopped.
                    _corePulseSequence?.Kill();

                    _corePulseSequence = DOTween.Sequence();
                    
                    if (_cameraImpulseSource != null)
                    {
                        // Screen shake
                        _corePulseSequence.InsertCallback(_ppPulseCoreDelayWithLight,
                            () =>
                            {
                                _cameraImpulseSource.GenerateImpulse();
                                _rippleSoundEventInstance.start();
                                InputDeviceManager.Instance.DeviceFXManager.StartVibrationPulse(
                                    InputStatus.VibrationPulseType.HighFineImpact,
                                    InputStatus.VibrationPriority.Cutscene, 1f);
                            }
                        );
                    }
                    
                    if (_ppVolumeRipple != null)
                    {
                        if (_ppVolumeRipple.profile.TryGetSettings(out _rippleEffect))
                        {
                            // Viewport coordinates run from 0 to 1 across the screen, so the
                            // ripple is centred on the core's on-screen position.
                            _rippleEffect.CenterX.value = CameraManager.Instance.CameraMain.WorldToViewportPoint(_corePosition.position).x;
                            _rippleEffect.CenterY.value = CameraManager.Instance.CameraMain.WorldToViewportPoint(_corePosition.position).y;
                        }
                        
                        // Rises from 0 to the target and yoyos back to 0. With the defaults it
                        // rises from 0.1 s to 0.35 s and falls back by 0.6 s.
                        _corePulseSequence.Insert(_ppPulseCoreDelayWithLight,
                            DOTween.To(() => 0f, 
                                        x => _rippleEffect.Amount.value = x, 
                                        (_sevenInPosition) ? _ppRippleFinalPulseCoreAmount : _ppRipplePulseCoreAmount,
                                        _ppPulseCoreDuration / 2
                            ).SetEase(_ppPulseCoreCurve).SetLoops(2, LoopType.Yoyo)
                        ); 
                    }

                    if (_ppVolumeGlitch != null)
                    {
                        _corePulseSequence.Insert(_ppPulseCoreDelayWithLight,
                            DOTween.To(() => 0f, 
                                        x => _ppVolumeGlitch.weight = x, 
                                        (_sevenInPosition) ? _ppGlitchFinalPulseCoreWeight : _ppGlitchPulseCoreWeight,
                                        _ppPulseCoreDuration / 2
                            ).SetEase(_ppPulseCoreCurve).SetLoops(2, LoopType.Yoyo)
                        );
                    }

                    _corePulseSequence.Insert(0f,
                        DOTween.To(() => _coreLight.intensity, 
                                    x => _coreLight.intensity = x, 
                                    (_sevenInPosition) ? _coreLightFinalPulseIntensity : _coreLightMaxIntensity,
                                    _coreLightFlashTime / 2
                        ).SetEase(_coreLightFlashCurve).SetLoops(2, LoopType.Yoyo)
                    ); 

                    if (_sevenInPosition)
                    {
                        // Fires at the ripple and glitch peak: 0.1 + 0.5 / 2 = 0.35 s with the
                        // defaults.
                        _corePulseSequence.InsertCallback(_ppPulseCoreDelayWithLight + _ppPulseCoreDuration / 2, () =>
                        {
                            _finalPulse = true;
                        });
                    }

                    _corePulseSequence.Play();

                    if (_sevenInPosition)
                    {
                        // Once the final-strength pulse is built, the interval goes back to its
                        // inspector value.
                        _coreDelayBetweenPulses = _initialCoreDelayBetweenPulses;
                    }
                }

                _corePulseTimer += Time.deltaTime;

                yield return new WaitForEndOfFrame();
            }

            // Reached whether the loop ended because of the headache or because of deactivation.
            // The core light is switched off 5 s later.
            InputDeviceManager.Instance.HideCursorForCutscene();
            yield return new WaitForSeconds(5f);
            _coreLight.intensity = 0f;
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            // For example, layer 8 gives 1 << 8 = 256. This passes only if bit 8 is set in the
            // mask.
            if ((1 << other.gameObject.layer & _activationMask) != 0)
            {
                _character = other.GetComponent<Character>();
                Switch();
            }
        }

        public override void OnMMEvent(GameEvents.LoadGame eventType)
        {
            // Avoid resetting in scenes that aren't loaded as active during cheat.
            if (eventType.PathScene != "")
            {
                if (!eventType.PathScene.Equals(gameObject.scene.path))
                {
                    return;
                }
            }
            
            ResetElement();
            
            LateInitialization();

            // The saved state overrides the false set by LateInitialization. The trigger is
            // enabled only when the element is inactive, so a cutscene saved as played stays
            // untriggerable, and its coroutine is not restarted.
            if (eventType.GameSave.ActiveElementsDictionary.TryGetValue(ElementID, out var activeState))
            {
                Active = activeState;
                _collider.enabled = !Active;
            }
        }

        private bool IsOnCamera(Vector3 position)
        {
            // The Vector2 conversion drops z, so only the x and y viewport bounds of 0 to 1
            // inclusive are checked, not the depth.
            Vector2 viewPosition = CameraManager.Instance.CameraMain.WorldToViewportPoint(position);
            if (viewPosition.x >= 0.0f && viewPosition.x <= 1.0f && viewPosition.y >= 0.0f && viewPosition.y <= 1.0f)
                return true;
                
            return false;
        }
    }
}
