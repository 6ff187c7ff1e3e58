/*
 * Runs a one-time cutscene when the playable character enters this object's trigger. A coroutine
 * first waits until the drive gun holds at least three bullets. It then makes the character
 * invincible, pins and zooms out the virtual camera, and fades in tutorial prompts. Next comes a
 * charge phase: one timer rises while both equipment buttons are held and decays when they are
 * released, and that timer drives post-processing, lights, particles, sound and controller
 * feedback. When the timer reaches the charge time, a DOTween explosion sequence plays, the
 * bullets are released, the end animation runs and a real-time slow-motion pass completes before
 * the fixed camera and normal mode are restored.
 */
using UnityEngine;
using UnityEngine.Experimental.Rendering.Universal;
using UnityEngine.Rendering.PostProcessing;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using DG.Tweening;
using DG.DeExtensions;
using FMOD.Studio;
using FMODUnity;
using Cinemachine;

namespace SelveRa.EvbeLia
{
    /// <summary>
    /// Level 4F cutscene 4.
    /// </summary>
    [RequireComponent(typeof(Collider2D))]
    public class LV4FCutscene4 : MonoBehaviour
    {
        [SerializeField]
        private CinemachineVirtualCamera _camera = null;
        /// <summary>
        /// World position the virtual camera jumps to once the bullet condition is met; only its x
        /// and y are used, with z forced to -10.
        /// </summary>
        [SerializeField]
        private Transform _cameraInitialPosition = null;
        [SerializeField]
        private float _cameraInitialSize = 5f;
        [SerializeField]
        private Transform _cameraZoomOutPosition = null;
        [SerializeField]
        private float _cameraZoomOutSize = 4f;
        /// <summary>
        /// Offset inside the zoom sequence before both the move and the size tween start, so the
        /// camera holds still for this long.
        /// </summary>
        [SerializeField]
        private float _cameraZoomOutDelay = 2f;
        [SerializeField]
        private float _cameraZoomOutTime = 10f;
        [SerializeField]
        private AnimationCurve _cameraZoomOutCurve = new AnimationCurve();

        /// <summary>
        /// Enabled only while the camera zoom-out sequence runs, then disabled again once it
        /// completes.
        /// </summary>
        [SerializeField]
        private Collider2D _fadeToSpawnpointCollider = null;
        [Space]
        [SerializeField]
        private List<SpriteRenderer> _tutorialSprites = new List<SpriteRenderer>();
        [SerializeField]
        private List<TextMeshPro> _tutorialTexts = new List<TextMeshPro>();
        [SerializeField]
        private float _delayFadeToSpawnpoint = 1.5f;

        /// <summary>
        /// Seconds to wait after the tutorial prompts fade in before the charge loop starts reading
        /// input.
        /// </summary>
        [SerializeField]
        private float _alternativeFireDelay = 3f;
        /// <summary>
        /// Amount of held-button time the charge timer must accumulate to trigger the explosion;
        /// every charge effect is normalised against it.
        /// </summary>
        [SerializeField]
        private float _alternativeFireTime = 10f;

        [Header("Post-processing")]
        [SerializeField]
        private PostProcessVolume _ppChargeVolume = null;
        [SerializeField]
        private float _ppChargeMaxWeight = 1f;
        [SerializeField]
        private float _ppChargeDelay = 0.2f;
        /// <summary>
        /// Length of the charge window on the charge timer; the volume weight follows the curve
        /// from _ppChargeDelay to _ppChargeDelay plus this value.
        /// </summary>
        [SerializeField]
        private float _ppChargeTime = 4.5f;
        [SerializeField]
        private AnimationCurve _ppChargeCurve = new AnimationCurve();

        [Space]
        [SerializeField]
        private PostProcessVolume _ppExplosionVolume = null;
        /// <summary>
        /// Starting weight of the explosion volume; the explosion tween always begins from this
        /// value and falls to 0.
        /// </summary>
        [SerializeField]
        private float _ppExplosionMaxWeight = 0.5f;
        [SerializeField]
        private float _ppExplosionDelay = 0.1f;
        [SerializeField]
        private float _ppExplosionTime = 4f;
        [SerializeField]
        private AnimationCurve _ppExplosionCurve = new AnimationCurve();

        /// <summary>
        /// Properties of an explosion light.
        /// </summary>
        [System.Serializable]
        public struct ExplosionRayLight
        {
            /// <summary>
            /// Each light ramps up on the charge timer, not on wall time, so releasing the buttons
            /// dims it again as the timer decays.
            /// </summary>
            public Light2D Light;
            public float Delay;
            public float MaxIntensity;
            public float SwitchTime;
            public AnimationCurve SwitchCurve;
        }

        [Header("Alternative fire lights")]
        [SerializeField]
        private List<ExplosionRayLight> _rayLights = new List<ExplosionRayLight>();

        [Space]

        [Header("Alternative fire effects")]
        [SerializeField]
        private List<ParticleSystem> _explosionParticles = new List<ParticleSystem>();
        [SerializeField]
        private SpriteRenderer _explosionSprite = null;
        [SerializeField]
        private float _explosionSpriteMaxScale = 30f;
        [SerializeField]
        private float _explosionSpriteDelay = 0.1f;
        [SerializeField]
        private float _explosionSpriteTime = 0.5f;
        [SerializeField]
        private AnimationCurve _explosionSpriteCurve = new AnimationCurve();
        /// <summary>
        /// Radius the wind zone grows to over _windZoneScaleTime once the explosion sequence
        /// reaches _windZoneDelay.
        /// </summary>
        [SerializeField]
        private float _windZoneMaxScale = 50f;
        /// <summary>
        /// Main wind strength at the start of the explosion; it is tweened down to 0 over
        /// _windZoneSlowDownTime.
        /// </summary>
        [SerializeField]
        private float _windZoneMaxForce = 500f;
        [SerializeField]
        private float _windZoneScaleTime = 0.5f;
        [SerializeField]
        private AnimationCurve _windZoneScaleCurve = new AnimationCurve();
        [SerializeField]
        private float _windZoneSlowDownTime = 5f;
        [SerializeField]
        private AnimationCurve _windZoneSlowDownCurve = new AnimationCurve();

        [Space]
        [SerializeField]
        private CinemachineImpulseSource _cinemachineImpulseSource = null;
        /// <summary>
        /// Time within the explosion sequence at which the camera impulse fires.
        /// </summary>
        [SerializeField]
        private float _cinemachineImpulseDelay = 0.3f;

        [Space]
        [SerializeField]
        private ParticleSystem _floatingParticles = null;
        [SerializeField]
        private float _floatingParticlesDelay = 2f;
        [SerializeField]
        private float _floatingParticlesDuration = 10f;
        
        /// <summary>
        /// Properties of the time slow down.
        /// </summary>
        [System.Serializable]
        public struct SlowMotion
        {
            [Tooltip("Time scale value.")]
            [Range(0f, 1f)]
            public float TimeValue;
            [Tooltip("Start after this number of seconds (in game time).")]
            [Min(0f)]
            public float StartAt;
            [Tooltip("The duration of slow down (in real time).")]
            [Min(0f)]
            public float Duration;
            [Tooltip("The time required to change from 1 to the TimeValue (in real time).")]
            [Min(0f)]
            public float TimeToSlowDown;
            [Tooltip("The time required to change from TimeValue to 1 (in real time).")]
            [Min(0f)]
            public float TimeToSpeedUp;
            [Tooltip("The time change curve.")]
            public AnimationCurve SlowDownCurve;
            [Tooltip("The time change curve.")]
            public AnimationCurve SpeedUpCurve;
        }
        /// <summary>
        /// Slow-motion settings used after the end-of-fire animation; StartAt is waited in scaled
        /// time, the other durations in real time.
        /// </summary>
        [SerializeField]
        private SlowMotion _slowMotionExplosion;

        [Header("Sounds")]
        [EventRef]
        public string _firstAlternativeSound;
        [EventRef]
        public string _firstAlternativeCompleteSoundEvent;

        /// <summary>
        /// Replaced with a fresh instance whenever the charge sound must restart, so it does not
        /// always hold the instance made in Awake.
        /// </summary>
        private EventInstance _firstAlternativeSoundInstance;
        private EventInstance _firstAlternativeCompleteSoundInstance;
        /// <summary>
        /// Disabled after the first player contact so the cutscene coroutine cannot start twice.
        /// </summary>
        private Collider2D _collider = null;
        private Character _seven;
        private DriveGunEquipment _driveGun;
        private Coroutine _cutsceneCoroutine;
        private Sequence _cameraZoomSequence;
        private Sequence _explosionSequence;

        private AnimationStructs.AnimationRequest _alternativeFireEndAnimationRequest =
            new AnimationStructs.AnimationRequest
            (
                CharacterStatus.CharacterAnimationStates.AlternativeFireEnd,
                false,
                0,
                1,
                0.2f,
                1,
                false,
                false
            );
        private AnimationStructs.AnimationRequest _emptyAnimationRequest =
            new AnimationStructs.AnimationRequest(
                CharacterStatus.CharacterAnimationStates.Empty,
                false,
                0,
                1,
                0.2f,
                1,
                true,
                true
                );

        /// <summary>
        /// One cached yield instruction shared by every frame-wait loop below, so no new object is
        /// allocated each frame.
        /// </summary>
        private WaitForEndOfFrame _waitForEndOfFrame = new WaitForEndOfFrame();

        [SerializeField]
        private WindZone _windZone = null;
        [SerializeField]
        private float _windZoneDelay = 0f;

        #region Monobehaviour Callbacks

        private void Awake()
        {
            // Both sound instances are created up front; the complete sound is started once after
            // the charge loop ends.
            _firstAlternativeSoundInstance = RuntimeManager.CreateInstance(_firstAlternativeSound);
            _firstAlternativeCompleteSoundInstance = RuntimeManager.CreateInstance(_firstAlternativeCompleteSoundEvent);
        }

        private void Start()
        {
            _collider = GetComponent<Collider2D>();

            // Prompts start fully transparent and are faded in only after the camera zoom
            // finishes.
            foreach (SpriteRenderer s in _tutorialSprites)
            {
                s.SetAlpha(0);
            }
            foreach (TextMeshPro t in _tutorialTexts)
            {
                t.SetAlpha(0);
            }
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            // Only objects on the playable-character layer start the cutscene; the Character
            // component is cached for every later coroutine.
            if (other.gameObject.layer == GameLayersAndTags.L_PLAYABLE_CHARACTER)
            {
                _seven = other.gameObject.GetComponent<Character>();

                _cutsceneCoroutine = StartCoroutine(PlayCutscene());
                _collider.enabled = false;
            }
        }

        #endregion

        #region Cutscene

        /// <summary>
        /// Plays the cutscene.
        /// </summary>
        private IEnumerator PlayCutscene()
        {
            // The equipment is cast directly to the drive gun type, so the cutscene depends on the
            // character carrying that equipment.
            _driveGun = (DriveGunEquipment)_seven.GetEquipment();
            DieAbility dieAbility = _seven.GetComponent<DieAbility>();
            CameraFixedController cameraFixedController = _camera.gameObject.GetComponent<CameraFixedController>();

            // Polls every frame until the gun holds three or more bullets; until then nothing else
            // in the cutscene happens.
            while (_driveGun.GetCurrentBulletCount() < 3)
            {
                yield return _waitForEndOfFrame;
            }

            SoundManager.Instance.SetEnemyMusic(false);
            dieAbility.SetInvincibility(true);
            // The fixed controller is turned off so it does not fight the manual position and
            // tweens below; it is turned back on after the charge phase.
            cameraFixedController.enabled = false;
            _camera.transform.position = new Vector3(_cameraInitialPosition.position.x, _cameraInitialPosition.position.y, -10f);
            _camera.m_Lens.OrthographicSize = _cameraInitialSize;

            yield return new WaitForSeconds(_delayFadeToSpawnpoint);

            SoundManager.Instance.MuteVFX();
            _fadeToSpawnpointCollider.enabled = true;

            // The move and the size tween are inserted at the same offset, so pan and zoom run in
            // parallel with the same easing curve.
            _cameraZoomSequence = DOTween.Sequence();
            _cameraZoomSequence.Insert(_cameraZoomOutDelay, _camera.transform.DOMove(_cameraZoomOutPosition.position, _cameraZoomOutTime).SetEase(_cameraZoomOutCurve));
            _cameraZoomSequence.Insert(_cameraZoomOutDelay, DOTween.To(() => _camera.m_Lens.OrthographicSize, x => _camera.m_Lens.OrthographicSize = x, _cameraZoomOutSize, _cameraZoomOutTime).SetEase(_cameraZoomOutCurve));
            _cameraZoomSequence.Play();

            // A fixed two-second wait, separate from the sequence timing, before the gun sprites
            // are hidden and the companion is switched to script mode at the gun's position.
            yield return new WaitForSeconds(2f);

            _driveGun.DisableSprites();
            _driveGun.GetCompanion().ChangeToMode(DriveGunCompanion.CompanionMode.Script);
            _driveGun.GetCompanion().transform.position = _driveGun.transform.position;

            SoundManager.Instance.FadeInVFX();

            // Waits until the zoom sequence has fully finished before the tutorial prompts fade
            // in.
            yield return _cameraZoomSequence.WaitForCompletion();

            _fadeToSpawnpointCollider.enabled = false;
            foreach (SpriteRenderer s in _tutorialSprites)
            {
                s.DOFade(1, 1f);
            }
            foreach (TextMeshPro t in _tutorialTexts)
            {
                t.DOFade(1, 1f);
            }

            // Blocks until the player has completed the charge, the explosion has played and the
            // slow motion has finished.
            yield return ActivateAlternativeFire();

            cameraFixedController.enabled = true;
            // Invincibility is dropped only after the character has actually reached normal mode.
            yield return ChangeSevenMode(CharacterStatus.CharacterModes.Normal);

            dieAbility.SetInvincibility(false);

            // Short pause before notifying listeners that the cutscene has ended.
            yield return new WaitForSeconds(0.3f);
            UIEvents.CutsceneEnd.Trigger();

            yield return null;
        }

        /// <summary>
        /// Changes the character's mode and waits until it is completed.
        /// </summary>
        private IEnumerator ChangeSevenMode(CharacterStatus.CharacterModes mode)
        {
            // Requests the target mode again on every frame until the character reports it as
            // current, so the request keeps applying after a frame where it was not taken.
            while (_seven.CharacterMode.CurrentState != mode)
            {
                _seven.NextCharacterMode = mode;
                yield return _waitForEndOfFrame;
            }

            yield return null;
        }

        /// <summary>
        /// Enqueues the animation request and waits for its completion.
        /// </summary>
        private IEnumerator SetAndWaitAnimationEnd(Character character, AnimationStructs.AnimationRequest animationRequest, AnimationConstants.Tracks track, CharacterStatus.CharacterAnimationStates animationState)
        {
            float timer = 0;

            // Clearing the track queue first leaves the new request as its only pending entry.
            character.NextAnimationDictionary[(int)track].Clear();
            character.NextAnimationDictionary[(int)track].Add(animationRequest);

            // First waits for the requested state to appear on the track, since the request is
            // taken on a later frame.
            while (!character.CurrentAnimationStateDictionary.ContainsKey((int)track) || character.CurrentAnimationStateDictionary[(int)track] != animationState)
            {
                yield return _waitForEndOfFrame;
            }

            // Then counts scaled time until the clip's duration is reached, stopping early if the
            // track leaves that state or its entry disappears.
            while (character.CurrentAnimationDictionary.ContainsKey((int)track) && character.CurrentAnimationStateDictionary.ContainsKey((int)track) &&
                character.CurrentAnimationStateDictionary[(int)track] == animationState && timer < character.CurrentAnimationDictionary[(int)track].Animation.Duration)
            {
                timer += Time.deltaTime;
                yield return _waitForEndOfFrame;
            }

            // An empty request is queued afterwards to release the track, then the coroutine waits
            // one more second.
            character.NextAnimationDictionary[(int)track].Clear();
            character.NextAnimationDictionary[(int)track].Add(_emptyAnimationRequest);
            yield return new WaitForSeconds(1f);

            yield return null;
        }

        /// <summary>
        /// Activates the alternative fire.
        /// </summary>
        private IEnumerator ActivateAlternativeFire()
        {
            float slowDownTimer = 0f;
            CharacterInputController sevenControl = _seven.gameObject.GetComponent<CharacterInputController>();
            // The event length, which FMOD reports in milliseconds, maps charge progress to a
            // timeline position when the sound restarts mid-charge.
            _firstAlternativeSoundInstance.getDescription(out EventDescription eventDescription);
            eventDescription.getLength(out int fullLength);

            yield return new WaitForSeconds(_alternativeFireDelay);

            // Soft trigger rumble marks the start of the charge; inside the loop vibration rises
            // linearly with progress, for example to 0.5 on both motors at half the charge time.
            InputDeviceManager.Instance.DeviceFXManager.SetDualsenseTriggers(InputStatus.DualsenseTriggerState.BothSoftRumbling);
            while (slowDownTimer < _alternativeFireTime)
            {
                InputDeviceManager.Instance.DeviceFXManager.SetSimpleVibration(Mathf.Lerp(0, 1, slowDownTimer / _alternativeFireTime),
                    Mathf.Lerp(0, 1, slowDownTimer / _alternativeFireTime), InputStatus.VibrationPriority.Cutscene);
                _firstAlternativeSoundInstance.getPlaybackState(out PLAYBACK_STATE pbstate);
                // Only holding both equipment buttons advances the timer; any other input
                // combination falls to the decay branch.
                if (sevenControl.EquipmentButton1 == InputStatus.InputButtonStatus.Pressed && sevenControl.EquipmentButton2 == InputStatus.InputButtonStatus.Pressed)
                {
                    slowDownTimer += Time.deltaTime;

                    foreach (ParticleSystem p in _explosionParticles)
                    {
                        if (!p.isPlaying)
                        {
                            p.Play();
                        }
                    }

                    // When the charge sound has stopped or is sustaining, a new instance starts
                    // and jumps to the matching point; for example, 5 of 10 seconds charged on an
                    // 8000 ms event gives position 4000.
                    if (pbstate == PLAYBACK_STATE.STOPPED || pbstate == PLAYBACK_STATE.SUSTAINING)
                    {
                        _firstAlternativeSoundInstance = RuntimeManager.CreateInstance(_firstAlternativeSound);
                        _firstAlternativeSoundInstance.start();
                        _firstAlternativeSoundInstance.setTimelinePosition((int)Mathf.Lerp(0, fullLength, slowDownTimer / _alternativeFireTime));
                    }

                    // Inside the charge window the volume weight follows the curve; for example,
                    // with delay 0.2 and time 4.5, a timer of 2.45 evaluates the curve at 0.5.
                    if (slowDownTimer > _ppChargeDelay && slowDownTimer <= _ppChargeDelay + _ppChargeTime)
                    {
                        _ppChargeVolume.weight = _ppChargeCurve.Evaluate((slowDownTimer - _ppChargeDelay) / _ppChargeTime) * _ppChargeMaxWeight;
                        InputDeviceManager.Instance.DeviceFXManager.SetDualsenseTriggers(InputStatus.DualsenseTriggerState.None);
                    }
                    else if (slowDownTimer < _ppChargeDelay && _ppChargeVolume.weight > 0)
                    {
                        _ppChargeVolume.weight = 0;

                        yield return _waitForEndOfFrame;

                        InputDeviceManager.Instance.DeviceFXManager.SetDualsenseTriggers(InputStatus.DualsenseTriggerState.BothHardRumbling);
                    }
                    else if (slowDownTimer > _ppChargeDelay + _ppChargeTime && _ppChargeVolume.weight < _ppChargeMaxWeight)
                    {
                        _ppChargeVolume.weight = _ppChargeMaxWeight;

                        yield return _waitForEndOfFrame;

                        InputDeviceManager.Instance.DeviceFXManager.SetDualsenseTriggers(InputStatus.DualsenseTriggerState.BothHardRumbling);
                    }
                }
                else
                {
                    // Releasing the buttons drains the timer four times faster than it fills,
                    // clamped at 0: 2 seconds of charge empties in 0.5 seconds of release.
                    if (slowDownTimer > 0)
                    {
                        slowDownTimer -= Time.deltaTime * 4;
                        if (slowDownTimer < 0)
                        {
                            slowDownTimer = 0;
                        }

                        // The charge sound is cut immediately while the timer drains, so the
                        // restart branch above resumes it at the matching point on the next press.
                        if (pbstate == PLAYBACK_STATE.PLAYING)
                        {
                            _firstAlternativeSoundInstance.stop(STOP_MODE.IMMEDIATE);
                        }
                    }

                    foreach (ParticleSystem p in _explosionParticles)
                    {
                        if (p.isPlaying)
                        {
                            p.Stop();
                        }
                    }
                }
                // Runs on every frame whether the buttons are held or not, so the lights follow
                // the timer in both directions. Example: Delay 1 and SwitchTime 2 with the timer
                // at 2 give intensity equal to the curve at 0.5 times MaxIntensity.
                foreach (ExplosionRayLight r in _rayLights)
                {
                    if (slowDownTimer >= r.Delay && slowDownTimer <= r.Delay + r.SwitchTime)
                    {
                        r.Light.intensity = r.SwitchCurve.Evaluate((slowDownTimer - r.Delay) / r.SwitchTime) * r.MaxIntensity;
                    }
                    else if (slowDownTimer < r.Delay && r.Light.intensity > 0)
                    {
                        r.Light.intensity = 0;
                    }
                    else if (slowDownTimer > r.Delay + r.SwitchTime && r.Light.intensity < r.MaxIntensity)
                    {
                        r.Light.intensity = r.MaxIntensity;
                    }
                }
                
                // Keeps the timer non-negative before the next loop check.
                slowDownTimer = Mathf.Max(slowDownTimer, 0);
                yield return _waitForEndOfFrame;
            }

            // From here the charge is complete: the triggers are released and a single strong
            // pulse marks the explosion.
            InputDeviceManager.Instance.DeviceFXManager.SetDualsenseTriggers(InputStatus.DualsenseTriggerState.None);
            InputDeviceManager.Instance.DeviceFXManager.StartVibrationPulse(InputStatus.VibrationPulseType.HighGrossImpact
                    , InputStatus.VibrationPriority.Cutscene, 1f);

            foreach (SpriteRenderer s in _tutorialSprites)
            {
                s.DOFade(0, 0.2f);
            }
            foreach (TextMeshPro t in _tutorialTexts)
            {
                t.DOFade(0, 0.2f);
            }
            // The charge volume is cleared at once because the separate explosion volume takes
            // over the visual flash.
            _ppChargeVolume.weight = 0;

            GameEvents.AlternativeFireExplosion.Trigger(_seven.transform.position);

            _explosionSequence = DOTween.Sequence();
            // All explosion tweens run in one sequence, each at its own offset, so their timings
            // are set only by the serialized delays.
            _explosionSequence.Insert(_explosionSpriteDelay, _explosionSprite.transform.DOScale(new Vector3(_explosionSpriteMaxScale, _explosionSpriteMaxScale, 1), _explosionSpriteTime).SetEase(_explosionSpriteCurve));
            _explosionSequence.Insert(_windZoneDelay, DOTween.To(() => _windZone.radius, x => _windZone.radius = x,
                _windZoneMaxScale, _windZoneScaleTime).SetEase(_windZoneScaleCurve));
            // The getter returns the constant field, so the wind strength starts from
            // _windZoneMaxForce no matter the current windMain.
            _explosionSequence.Insert(_windZoneDelay, DOTween.To(() => _windZoneMaxForce, x => _windZone.windMain = x,
                0, _windZoneSlowDownTime).SetEase(_windZoneSlowDownCurve));
            _explosionSequence.Insert(_ppExplosionDelay, DOTween.To(() => _ppExplosionMaxWeight, x => _ppExplosionVolume.weight = x,
                0, _ppExplosionTime).SetEase(_ppExplosionCurve));
            // The sprite is hidden right when its scale tween ends.
            _explosionSequence.InsertCallback(_explosionSpriteDelay + _explosionSpriteTime, () => _explosionSprite.enabled = false);
            for (int i = 0; i < _rayLights.Count; i++)
            {
                // A per-pass copy of the loop index keeps each lambda bound to its own light
                // rather than the loop variable's final value.
                int index = i;
                // Each ray light fades from its current intensity to 0 over 0.2 seconds, starting
                // with the sprite scale.
                _explosionSequence.Insert(_explosionSpriteDelay, DOTween.To(() => _rayLights[index].Light.intensity, x => _rayLights[index].Light.intensity = x, 0, 0.2f));
            }
            _explosionSequence.InsertCallback(_cinemachineImpulseDelay, _cinemachineImpulseSource.GenerateImpulse);

            var main = _floatingParticles.main;
            // Particle start size is scaled by the main camera's orthographic size; for example, a
            // constant of 0.1 with size 4 becomes 0.4.
            main.startSize = new ParticleSystem.MinMaxCurve(main.startSize.constant * CameraManager.Instance.CameraMain.orthographicSize);
            _explosionSequence.InsertCallback(_floatingParticlesDelay, _floatingParticles.Play);
            _explosionSequence.InsertCallback(_floatingParticlesDelay + _floatingParticlesDuration, _floatingParticles.Stop);
            _explosionSequence.Play();

            _firstAlternativeCompleteSoundInstance.start();

            // Each pass takes a bullet from the gun and hands it to no owner; the loop ends once
            // the gun reports zero bullets.
            while (_driveGun.GetCurrentBulletCount() > 0)
            {
                _driveGun.GetBullet().ChangeOwnerAndMove(null);
            }
            
            _driveGun.EnableSprite();
            _driveGun.GetCompanion().ChangeToMode(DriveGunCompanion.CompanionMode.Normal);

            // Alternative fire is unblocked before the end animation, which then runs on the base
            // track until it completes.
            _driveGun.UnblockAlternativeFire();
            yield return SetAndWaitAnimationEnd(_seven, _alternativeFireEndAnimationRequest, AnimationConstants.Tracks.BASE, CharacterStatus.CharacterAnimationStates.AlternativeFireEnd);

            // Slow motion starts only after the end animation and its one-second tail.
            yield return ManageSlowDown(_slowMotionExplosion);

            yield return null;
        }

        #endregion

        #region Alternative Fire Slow Motion

        /// <summary>
        /// Changes the time scale with a curve for each parameter.
        /// </summary>
        private IEnumerator ManageSlowDown(SlowMotion slowDown)
        {
            // WaitForSeconds uses scaled time, so StartAt counts game seconds, as its tooltip
            // states.
            yield return new WaitForSeconds(slowDown.StartAt);

            float timerCurve = 0f;
            float timerSlowDown = 0f;
            // -1 marks that no timestamp has been taken yet, so the first Play frame only records
            // the time and advances nothing.
            float timeSpan = -1f;

            while (timerSlowDown < slowDown.Duration)
            {
                // Timers advance only in frames where the game state is Play; timeSpan still holds
                // the last recorded timestamp.
                if (GameManager.Instance.GameState.CurrentState == GameStatus.GameStates.Play)
                {
                    if (timeSpan != -1)
                    {
                        if (timerSlowDown < slowDown.TimeToSlowDown)
                        {
                            timerCurve += Time.realtimeSinceStartup - timeSpan;
                            // Ease-in. With TimeValue 0.2 and the curve giving 0.5, the time scale
                            // is 1 - 0.8 * 0.5 = 0.6.
                            Time.timeScale = 1 - (1 - slowDown.TimeValue) * slowDown.SlowDownCurve.Evaluate(timerCurve / slowDown.TimeToSlowDown);
                        }
                        else if (timerSlowDown > slowDown.Duration - slowDown.TimeToSpeedUp)
                        {
                            timerCurve += Time.realtimeSinceStartup - timeSpan;
                            // Ease-out from TimeValue back to 1 on the speed-up curve, whose timer
                            // was reset to 0 in the hold phase.
                            Time.timeScale = slowDown.TimeValue + (1 - slowDown.TimeValue) * slowDown.SpeedUpCurve.Evaluate(timerCurve / slowDown.TimeToSpeedUp);
                        }
                        else if (Time.timeScale != slowDown.TimeValue || timerCurve != 0f)
                        {
                            timerCurve = 0f;
                            Time.timeScale = slowDown.TimeValue;
                        }

                        // Elapsed real time is added on each Play frame, so the slow-motion
                        // duration does not depend on the slowed time scale.
                        timerSlowDown += Time.realtimeSinceStartup - timeSpan;
                    }
                    timeSpan = Time.realtimeSinceStartup;
                }

                yield return _waitForEndOfFrame;
            }

            // The time scale is forced back to 1 once the duration has passed, whatever the last
            // curve value was.
            Time.timeScale = 1f;

            yield return null;
        }

        #endregion
    }
}
