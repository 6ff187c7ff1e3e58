/*
 * Runs a one-shot timed cutscene when a collider on a layer in the activation mask enters this
 * object's trigger. Switch starts the StartCutscene coroutine, which hands the view to a cutscene
 * virtual camera, shows the cutscene visuals and plays their particles, moves the camera, and
 * drives a DOTween sequence of flashing sentinel lights. Each frame it also fires repeating core
 * pulses (sprite fades, post-processing bumps, camera impulse, controller vibration) and, after a
 * delay, one longer post-processing ramp. The trigger collider and Active always change together:
 * the collider is off while Active is true and on otherwise. A LoadGame event restores that pair
 * from the save data.
 */
using Cinemachine;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

namespace SelveRa.EvbeLia
{
    [RequireComponent(typeof(Collider2D))]
    [RequireComponent(typeof(CinemachineImpulseSource))]
    public class LV2GCutscene3 : ActiveElement
    {
        #region Fields

        [SerializeField] private GameObject _visualObjects;
        [SerializeField] private float _delayStart;
        [SerializeField] private float _duration = 3f;
        [SerializeField] private LayerMask _activationMask;

        [Header("Camera")]
        [SerializeField] private CinemachineVirtualCamera _cameraCutscene;
        /// <summary>
        /// Offset added to the cutscene camera's position at the moment the move starts, not an
        /// absolute target.
        /// </summary>
        [SerializeField] private Vector3 _cameraFinalLocalPosition = Vector3.zero;
        [SerializeField] private float _cameraMovementTime = 5f;
        [SerializeField] private float _cameraMovementDelay;
        [SerializeField] private AnimationCurve _cameraMovementCurve = new ();

        [Space]
        [SerializeField] private float _cameraImpulseDelayCorePulse = 0.5f;
        private CinemachineImpulseSource _cameraImpulseSource;
        private Vector3 _cameraInitialPosition;

        [Header("Core pulses")]
        [SerializeField] private float _corePulseTime = 1f;
        [SerializeField] private AnimationCurve _corePulseCurve = new ();
        /// <summary>
        /// Seconds between core pulses; the check runs once per frame, so the real spacing is this
        /// value rounded up to a frame boundary.
        /// </summary>
        [SerializeField] private float _coreDelayBetweenPulses = 1f;

        [Space]
        [SerializeField] private ReflectiveObject[] _reflectiveObjects;

        [Space]
        [SerializeField] private SentinelLight[] _sentinelLights;

        [Space]
        [Header("Post Processing")]
        [SerializeField] private PostProcessVolume _ppVolume;
        [SerializeField] private float _ppPulseCoreWeight = 0.1f;
        [SerializeField] private float _ppPulseCoreDelay = 0.15f;
        [SerializeField] private float _ppChangeSceneWeight = 1f;
        /// <summary>
        /// Seconds into the pulse loop after which the scene-change post-processing ramp starts;
        /// each leg of that ramp lasts _duration minus this value.
        /// </summary>
        [SerializeField] private float _ppChangeSceneDelay = 13f;
        [SerializeField] private AnimationCurve _ppChangeSceneCurve = new ();

        [Header("Particles")]
        [SerializeField] private System.Collections.Generic.List<ParticleSystem> _starFieldsParticles = new ();

        private CinemachineBrain _brain;
        private Collider2D _triggerCollider;

        private const int _SENTINEL_LIGHTS_TWEEN_ID = 897;

        [System.Serializable]
        public struct ReflectiveObject
        {
            public SpriteRenderer ObjectSprite;
            [Range(0f, 1f)]
            public float MaxAlpha;
            [Min(0f)]
            public float Delay;

            /// <summary>
            /// Filled from the sprite's current alpha in Initialization, not from the Inspector.
            /// </summary>
            [HideInInspector]
            public float InitialAlpha;
        }

        [System.Serializable]
        public struct SentinelLight
        {
            public SpriteRenderer ObjectSprite;
            [Range(0f, 1f)]
            public float MaxAlpha;
            [Min(0f)]
            public float InitialDelay;
            [Min(0f)]
            public float FlashDuration;
            [Min(0f)]
            public float DelayBetweenFlashes;
            [Min(0f)]
            public float SwitchOnAt;
            public AnimationCurve FlashCurve;

            [HideInInspector]
            public float InitialAlpha;
            /// <summary>
            /// Built anew in every StartCutscene run.
            /// </summary>
            [HideInInspector]
            public Sequence TweenSequence;
        }

        #endregion

        #region Methods

        #region Action Methods

        protected override void Initialization()
        {
            base.Initialization();

            _brain = Camera.main.GetComponent<CinemachineBrain>();
            _cameraImpulseSource = GetComponent<CinemachineImpulseSource>();
            _triggerCollider = GetComponent<Collider2D>();
            _cameraInitialPosition = _cameraCutscene.transform.position;

            // The null check in the condition lets an unassigned array skip the loop.
            for (int i = 0; _reflectiveObjects != null && i < _reflectiveObjects.Length; i++)
            {
                _reflectiveObjects[i].InitialAlpha = _reflectiveObjects[i].ObjectSprite.color.a;
            }

            for (int i = 0; i < _sentinelLights.Length; i++)
            {
                _sentinelLights[i].InitialAlpha = _sentinelLights[i].ObjectSprite.color.a;
            }
        }

        /// <summary>
        /// Runs its body only once after each ResetElement, so Active starts false before any saved
        /// state is applied.
        /// </summary>
        protected override void LateInitialization()
        {
            if (!_initialized)
            {
                Active = false;
                _initialized = true;
            }
        }

        protected override void ResetElement()
        {
            // Clearing the flag lets the next LateInitialization set Active back to false, and
            // re-enabling the trigger allows the cutscene to fire again.
            _initialized = false;
            _triggerCollider.enabled = true;
        }

        #endregion

        #region Switch

        public override void Switch(InteractiveElement activator)
        {
            Switch();
        }

        public override void Switch(ActiveElement activator)
        {
            Switch();
        }

        protected override void Switch()
        {
            if (!Active)
            {
                Active = true;
                // Switch toggles, so the trigger must go off here; otherwise a second entry during
                // the cutscene would flip Active back to false.
                _triggerCollider.enabled = false;
                StartCoroutine(StartCutscene());
            }
            else
            {
                Active = false;
                _triggerCollider.enabled = true;
            }
        }

        private System.Collections.IEnumerator StartCutscene()
        {
            if (_delayStart > 0f)
            {
                yield return new WaitForSeconds(_delayStart);
            }

            float elapsedTime = 0f;
            float coreElapsedTime = 0f;
            float ppElapsedTime = 0f;

            Tween ppTween = null;
            Sequence sequence = DOTween.Sequence();

            // Lowering whichever camera is live and raising the cutscene camera makes the brain
            // switch to the cutscene view.
            if (_brain.ActiveVirtualCamera != null)
            {
                _brain.ActiveVirtualCamera.Priority = CameraPriorityConstants.DISABLED;
            }

            _cameraCutscene.Priority = CameraPriorityConstants.ACTIVE;
            _visualObjects.SetActive(true);

            foreach (var particles in _starFieldsParticles)
            {
                particles.Play();
            }

            // Example: a camera at (0,0,-10) with an offset of (0,5,0) moves to (0,5,-10) over
            // _cameraMovementTime seconds, after _cameraMovementDelay.
            _cameraCutscene.transform.DOMove(_cameraCutscene.transform.position + _cameraFinalLocalPosition, _cameraMovementTime)
                .SetDelay(_cameraMovementDelay)
                .SetEase(_cameraMovementCurve);

            for (int i = 0; i < _sentinelLights.Length; i++)
            {
                int index = i;
                // One flash cycle per light: wait DelayBetweenFlashes, fade to MaxAlpha over
                // FlashDuration, then yoyo back, so one cycle lasts DelayBetweenFlashes + 2 ×
                // FlashDuration.
                _sentinelLights[index].TweenSequence = DOTween.Sequence()
                    .Insert(0f, _sentinelLights[index].ObjectSprite.DOFade(_sentinelLights[index].MaxAlpha, _sentinelLights[index].FlashDuration)
                        .SetEase(_sentinelLights[index].FlashCurve)
                        .SetLoops(2, LoopType.Yoyo)
                        .SetDelay(_sentinelLights[index].DelayBetweenFlashes));

                // The repeat count fills the span from InitialDelay to SwitchOnAt with whole
                // cycles, truncated. Example: InitialDelay 1, SwitchOnAt 7, DelayBetweenFlashes 1
                // and FlashDuration 0.5 give 6 / 2 = 3 cycles.
                sequence.Insert(_sentinelLights[index].InitialDelay, _sentinelLights[index].TweenSequence
                    .SetLoops((int)((_sentinelLights[index].SwitchOnAt - _sentinelLights[index].InitialDelay) /
                    (_sentinelLights[index].DelayBetweenFlashes + (_sentinelLights[index].FlashDuration * 2)))));
                // At SwitchOnAt the light fades up without a yoyo, so it stays at MaxAlpha.
                sequence.Insert(_sentinelLights[index].SwitchOnAt, _sentinelLights[index].ObjectSprite.DOFade(_sentinelLights[index].MaxAlpha, _sentinelLights[index].FlashDuration)
                    .SetEase(_sentinelLights[index].FlashCurve));
            }

            sequence.Play();

            // Each pass is one frame, and the three timers all advance by that frame's deltaTime.
            while (elapsedTime < _duration)
            {
                // Scene-change ramp: post-processing weight rises to _ppChangeSceneWeight and
                // falls back, each leg lasting _duration minus _ppChangeSceneDelay. For example,
                // 16 and 13 give 3 s up and 3 s down.
                if (ppElapsedTime > _ppChangeSceneDelay)
                {
                    // Kills any core-pulse weight tweens, which share the volume as their id, so
                    // that they do not fight the ramp.
                    DOTween.Kill(_ppVolume);

                    ppTween = DOTween.To(() => _ppVolume.weight, x => _ppVolume.weight = x, _ppChangeSceneWeight, _duration - _ppChangeSceneDelay)
                                        .SetEase(_corePulseCurve)
                                        .SetLoops(2 , LoopType.Yoyo)
                                        .OnComplete(() => {
                                            // The weight ends at exactly zero once the ramp is
                                            // done, whatever the curve leaves.
                                            _ppVolume.weight = 0f;
                                        })
                                        .SetId(_ppVolume);

                    ppElapsedTime = 0f;

                    InputDeviceManager.Instance.DeviceFXManager.StartVibrationWave(InputStatus.VibrationWaveType.NormalIncrease, InputStatus.VibrationPriority.Cutscene, _duration - _ppChangeSceneDelay + 1f, 1f);
                }

                // Core pulse: each reflective object fades to its MaxAlpha and back after its own
                // Delay, followed by a camera impulse and a controller rumble.
                if (coreElapsedTime > _coreDelayBetweenPulses)
                {
                    Sequence reflectSequence = DOTween.Sequence();

                    for (int i = 0; i < _reflectiveObjects.Length; i++)
                    {
                        int index = i;
                        reflectSequence.Insert(_reflectiveObjects[index].Delay,
                            _reflectiveObjects[index].ObjectSprite.DOFade(_reflectiveObjects[index].MaxAlpha, _corePulseTime)
                                .SetEase(_corePulseCurve)
                                .SetLoops(2, LoopType.Yoyo));
                    }

                    // After the scene-change ramp has started, ppTween is set, and pulses no
                    // longer touch the post-processing weight.
                    if (ppTween == null)
                    {
                        reflectSequence.Insert(_ppPulseCoreDelay, DOTween.To(() => _ppVolume.weight, x => _ppVolume.weight = x, _ppPulseCoreWeight, _corePulseTime)
                            .SetEase(_corePulseCurve)
                            .SetLoops(2, LoopType.Yoyo)
                            .SetId(_ppVolume));
                    }

                    // Delayed camera shake inside the pulse, relative to the pulse's start.
                    reflectSequence.InsertCallback(_cameraImpulseDelayCorePulse, _cameraImpulseSource.GenerateImpulse);

                    reflectSequence.Play();

                    InputDeviceManager.Instance.DeviceFXManager.StartVibrationPulse(InputStatus.VibrationPulseType.HighFineImpact, InputStatus.VibrationPriority.Cutscene, 1f);

                    coreElapsedTime = 0f;
                }

                // Timers count frame time, so they follow Time.timeScale.
                elapsedTime += Time.deltaTime;
                coreElapsedTime += Time.deltaTime;
                ppElapsedTime += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }

            // This disables the brain's current camera, which is normally the cutscene camera, so
            // the view goes back to other cameras.
            if (_brain.ActiveVirtualCamera != null)
            {
                _brain.ActiveVirtualCamera.Priority = CameraPriorityConstants.DISABLED;
            }

            _visualObjects.SetActive(false);

            // Waits one leg of the scene-change ramp before switching the volume off. With 16 and
            // 13, that is 3 s.
            yield return new WaitForSeconds(_duration - _ppChangeSceneDelay);

            _ppVolume.enabled = false;

            yield return null;
        }

        #endregion

        private void OnTriggerEnter2D(Collider2D other)
        {
            // Layer test against the mask bits. Example: an object on layer 8 checks bit 1 << 8 =
            // 256.
            if ((_activationMask & (1 << other.gameObject.layer)) != 0)
            {
                Switch();
            }
        }

        #region Listening Events

        public override void OnMMEvent(GameEvents.LoadGame eventType)
        {
            // An empty PathScene applies the load to every scene; otherwise only the element in
            // the matching scene reacts.
            if (eventType.PathScene != "")
                if (!eventType.PathScene.Equals(this.gameObject.scene.path))
                    return;

            this.ResetElement();
            LateInitialization();

            // Restores the saved Active state and keeps the trigger as its opposite, so a cutscene
            // already played does not fire again.
            if (eventType.GameSave.ActiveElementsDictionary.TryGetValue(this.ElementID, out bool savedActive))
            {
                Active = savedActive;
                _triggerCollider.enabled = !Active;
            }
        }

        #endregion

        #endregion
    }
}
