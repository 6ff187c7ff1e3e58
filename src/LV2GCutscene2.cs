/*
 * Runs a one-shot cutscene when a collider on the activation layers enters the trigger, or when
 * another element switches it. The coroutine hands control to the cutscene camera, drifts it, and
 * starts the star-field particles. While it runs, it fires periodic core pulses: sprite fades, a
 * post-processing weight bump, a camera impulse and controller vibration. Once the change-scene
 * delay passes, it starts a longer post-processing fade with a vibration wave. Loading a game
 * resets the camera, sprite alphas, volume and particles, then reapplies the saved active state.
 * Initialization must run first, since the reset relies on the position and alphas it caches.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using MoreMountains.Tools;
using Cinemachine;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

namespace SelveRa.EvbeLia
{
    /// <summary>
    /// Both required components are fetched with GetComponent in Initialization, so they must sit
    /// on the same GameObject.
    /// </summary>
    [RequireComponent(typeof(Collider2D))]
    [RequireComponent(typeof(CinemachineImpulseSource))]
    public class LV2GCutscene2 : ActiveElement
    {
        #region Variables
        [SerializeField] private GameObject _visualObjects;
        /// <summary>
        /// _duration bounds the main pulse loop, and _duration minus _ppChangeSceneDelay sets both
        /// the change-scene fade length and the wait after the loop.
        /// </summary>
        [SerializeField] private float _duration = 3f, _delayStart;
        [SerializeField] private LayerMask _activationMask;
        private CinemachineImpulseSource _cameraImpulseSource;
        [Header("Camera")]
        [SerializeField] private CinemachineVirtualCamera _cameraCutscene;
        private Vector3 _cameraInitialPosition;
        [SerializeField] private Vector3 _cameraFinalLocalPosition = Vector3.zero;
        [SerializeField] private float _cameraMovementDelay, _cameraMovementTime = 5f;
        [SerializeField] private AnimationCurve _cameraMovementCurve = new AnimationCurve();

        [Space]
        [SerializeField] private ReflectiveObject[] _reflectiveObjects;
        [Space]
        [SerializeField] private float _cameraImpulseDelayCorePulse = 0.5f;
        [Header("Core pulses")]
        [SerializeField] private float _corePulseTime = 1f;
        [SerializeField] private AnimationCurve _corePulseCurve = new AnimationCurve();
        [SerializeField] private float _coreDelayBetweenPulses = 1f;
        [Space]
        [Header("Post Processing")]
        [SerializeField] private PostProcessVolume _ppVolume;
        /// <summary>
        /// Pulse values drive the small per-pulse volume bump, while the change-scene pair sets the
        /// later large fade's target weight and the time into the loop before it starts.
        /// </summary>
        [SerializeField] private float _ppPulseCoreWeight = 0.1f, _ppPulseCoreDelay = 0.15f, _ppChangeSceneWeight = 1f, _ppChangeSceneDelay = 13f;
        [SerializeField] private AnimationCurve _ppChangeSceneCurve = new AnimationCurve();
        [Header("Particles")]
        [SerializeField] private List<ParticleSystem> _starFieldsParticles = new List<ParticleSystem>();
        private CinemachineBrain _brain;
        private Collider2D _triggerCollider;
        #endregion
        #region Interface methods
        #region ActiveElement
        protected override void Initialization()
        {
            base.Initialization();

            _brain = Camera.main.GetComponent<CinemachineBrain>();
            _cameraImpulseSource = GetComponent<CinemachineImpulseSource>();
            _triggerCollider = GetComponent<Collider2D>();
            // World position is cached here so ResetElement can put the camera back after the
            // cutscene's relative move.
            _cameraInitialPosition = _cameraCutscene.transform.position;

            // The null check sits in the loop condition, so an unassigned array is skipped.
            // Elements are written by index because ReflectiveObject is a struct, and a foreach
            // copy would lose the stored alpha.
            for (int i = 0; _reflectiveObjects != null && i < _reflectiveObjects.Length; i++)
            {
                _reflectiveObjects[i].InitialAlpha = _reflectiveObjects[i].ObjectSprite.color.a;
            }
        }
        protected override void LateInitialization()
        {
            // Active is forced off only once per reset cycle, because ResetElement clears
            // _initialized before this runs again.
            if (!_initialized)
            {
                Active = false;

                _initialized = true;
            }
        }
        protected override void ResetElement()
        {
            _initialized = false;
            StopAllCoroutines();
            // Kills every tween tagged with the volume as its id, which covers both the pulse
            // bumps and the change-scene fade.
            DOTween.Kill(_ppVolume);
            _cameraCutscene.transform.DOKill();
            _visualObjects.SetActive(false);
            _triggerCollider.enabled = true;
            _cameraCutscene.transform.position = _cameraInitialPosition;
            for (int i = 0; _reflectiveObjects != null && i < _reflectiveObjects.Length; i++)
            {
                _reflectiveObjects[i].ObjectSprite.color = new Color(_reflectiveObjects[i].ObjectSprite.color.r,
                    _reflectiveObjects[i].ObjectSprite.color.g, _reflectiveObjects[i].ObjectSprite.color.b, _reflectiveObjects[i].InitialAlpha);
            }

            _ppVolume.enabled = true;
            _ppVolume.weight = 0f;

            foreach (ParticleSystem particle in _starFieldsParticles)
            {
                particle.Stop();
            }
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
        /// Activating disables the trigger so the cutscene cannot restart. Deactivating only
        /// re-enables the trigger and leaves any running coroutine alone.
        /// </summary>
        protected override void Switch()
        {
            if (!Active)
            {
                Active = true;
                _triggerCollider.enabled = false;
                StartCoroutine(StartCutscene());
            }
            else
            {
                Active = false;
                _triggerCollider.enabled = true;
            }
        }
        #endregion
        #region AIActuator
        private IEnumerator StartCutscene()
        {
            if (_delayStart > 0)
            {
                yield return new WaitForSeconds(_delayStart);
            }
            // Change priority to camera cutscene
            if (_brain.ActiveVirtualCamera != null)
            {
                // Dropping the current camera's priority lets the cutscene camera win the brain's
                // blend.
                _brain.ActiveVirtualCamera.Priority = CameraPriorityConstants.DISABLED;
            }
            _cameraCutscene.Priority = CameraPriorityConstants.ACTIVE;
            _visualObjects.SetActive(true);

            // The target is the offset added to the camera's position at this moment, so the move
            // is relative.
            _cameraCutscene.transform.DOMove(_cameraCutscene.transform.position + _cameraFinalLocalPosition, _cameraMovementTime).SetDelay(_cameraMovementDelay).SetEase(_cameraMovementCurve);

            float currentTimeCutscene = 0f;
            float currentTimeCorePulses = 0f;
            float currentTimeChangeScene = 0f;
            Tween ppChangeSceneTween = null;

            foreach (ParticleSystem particle in _starFieldsParticles)
            {
                particle.Play();
            }

            // All three timers grow by deltaTime each frame and are checked with a strict
            // greater-than. With a 1 second pulse delay at 60 fps, the first pulse lands on about
            // the 61st frame.
            while (currentTimeCutscene < _duration)
            {
                if (currentTimeChangeScene > _ppChangeSceneDelay)
                {
                    // Pulse tweens on the volume are killed first so they do not fight the fade.
                    // The fade yoyos to the target weight and back, then snaps to 0 on completion.
                    // Its timer resets, so it can fire again if the loop is still running.
                    DOTween.Kill(_ppVolume);
                    ppChangeSceneTween = DOTween.To(() => _ppVolume.weight, x => _ppVolume.weight = x, _ppChangeSceneWeight, _duration - _ppChangeSceneDelay).SetEase(_corePulseCurve).SetLoops(2, LoopType.Yoyo).OnComplete(() => { _ppVolume.weight = 0f; }).SetId(_ppVolume);
                    currentTimeChangeScene = 0f;

                    InputDeviceManager.Instance.DeviceFXManager.StartVibrationWave(InputStatus.VibrationWaveType.NormalIncrease, InputStatus.VibrationPriority.Cutscene, _duration - _ppChangeSceneDelay, 1f);
                }
                if (currentTimeCorePulses > _coreDelayBetweenPulses)
                {
                    Sequence sequence = DOTween.Sequence();
                    for (int i = 0; i < _reflectiveObjects.Length; i++)
                    {
                        // Each sprite fades to its MaxAlpha and back at its own Delay offset,
                        // taking twice _corePulseTime in total.
                        sequence.Insert(_reflectiveObjects[i].Delay, _reflectiveObjects[i].ObjectSprite.DOFade(_reflectiveObjects[i].MaxAlpha, _corePulseTime).SetEase(_corePulseCurve).SetLoops(2, LoopType.Yoyo));
                    }
                    // After the change-scene fade exists, pulses leave the volume weight to that
                    // tween.
                    if (ppChangeSceneTween == null)
                    {
                        sequence.Insert(_ppPulseCoreDelay, DOTween.To(() => _ppVolume.weight, x => _ppVolume.weight = x, _ppPulseCoreWeight, _corePulseTime).SetEase(_corePulseCurve).SetLoops(2, LoopType.Yoyo).SetId(_ppVolume));
                    }
                    sequence.InsertCallback(_cameraImpulseDelayCorePulse, _cameraImpulseSource.GenerateImpulse);
                    sequence.Play();

                    InputDeviceManager.Instance.DeviceFXManager.StartVibrationPulse(InputStatus.VibrationPulseType.HighFineImpact, InputStatus.VibrationPriority.Cutscene, 1f);

                    currentTimeCorePulses = 0f;
                }

                currentTimeCutscene += Time.deltaTime;
                currentTimeCorePulses += Time.deltaTime;
                currentTimeChangeScene += Time.deltaTime;

                yield return new WaitForEndOfFrame();
            }

            // Visuals hide as soon as the loop ends, and the volume is disabled only after the
            // fade duration has also elapsed.
            _visualObjects.SetActive(false);

            yield return new WaitForSeconds(_duration - _ppChangeSceneDelay);

            _ppVolume.enabled = false;

            yield return null;
        }
        #endregion

        #region Events
        private void OnTriggerEnter2D(Collider2D other)
        {
            // ORing the layer's bit into the mask leaves it unchanged only when the bit is already
            // set. For example, layer 8 gives bit 256, which must already be in the mask.
            if (_activationMask == (_activationMask | (1 << other.gameObject.layer)))
            {
                Switch();
            }
        }
        public override void OnMMEvent(GameEvents.LoadGame eventType)
        {
            // An empty path applies the load to every scene; otherwise only the element in the
            // matching scene responds.
            if (eventType.PathScene != "")
            {
                if (!eventType.PathScene.Equals(gameObject.scene.path)) return;
            }

            ResetElement();

            LateInitialization();

            // A saved state overrides the reset default, and the trigger stays enabled only when
            // the element is inactive.
            if (eventType.GameSave.ActiveElementsDictionary.TryGetValue(ElementID, out bool value))
            {
                Active = value;
                _triggerCollider.enabled = !Active;
            }
        }
        #endregion
        #endregion
        #region Internal Classes
        /// <summary>
        /// InitialAlpha is hidden from the inspector because Initialization fills it from the
        /// sprite's starting colour.
        /// </summary>
        [System.Serializable]
        public struct ReflectiveObject
        {
            public SpriteRenderer ObjectSprite;
            [Range(0f, 1f)] public float MaxAlpha;
            public float Delay;
            [HideInInspector] public float InitialAlpha;
        }
        #endregion
    }
}
