/*
 * Runs a one-shot cutscene when a collider on a layer in the activation mask enters the trigger,
 * or when another element switches it. It disables its own trigger and starts a coroutine. The
 * coroutine flashes the post-processing weight and starts a sound. It then hands control to a
 * cutscene virtual camera, moves that camera and pulses sprites, post-processing weight, camera
 * shake and controller vibration until a set duration passes. Initialization stores the camera's
 * start position and each sprite's start alpha, which ResetElement restores. A load-game event for
 * this scene resets the element and then applies its saved active state.
 */
using System.Collections;
using Cinemachine;
using SelveRa.EvbeLia;
using DG.Tweening;
using FMODUnity;
using static SelveRa.EvbeLia.GameEvents;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

namespace SelveRa.EvbeLia
{
    [RequireComponent(typeof(Collider2D))]
    [RequireComponent(typeof(CinemachineImpulseSource))]
    public class LV2GCutscene1 : ActiveElement
    {
        /// <summary>
        /// Shown only while the timed loop of the cutscene runs; hidden at the loop's end and on
        /// reset.
        /// </summary>
        [SerializeField] private GameObject _visualObjects;

        [SerializeField] private float _delaySwitch;

        [SerializeField] private float _delayStart;
        [SerializeField] private LayerMask _activationMask;

        [Header("Camera")]
        [SerializeField] private CinemachineVirtualCamera _cameraCutscene;

        [SerializeField] private float _cameraMovementDelay;
        /// <summary>
        /// Length of the pulse loop; _duration minus _ppChangeSceneDelay also sets the change-scene
        /// tween's one-way time and the wait after the loop.
        /// </summary>
        [SerializeField] private float _duration = 3;
        /// <summary>
        /// Added to the camera's current world position to form the DOMove target.
        /// </summary>
        [SerializeField] private Vector3 _cameraFinalLocalPosition = Vector3.zero;
        [SerializeField] private float _cameraMovementTime = 5f;
        [SerializeField] private AnimationCurve _cameraMovementCurve = new AnimationCurve();
        private CinemachineBrain _brain;
        private CinemachineImpulseSource _cameraImpulseSource;

        [Space]
        [SerializeField] private float _cameraImpulseDelayCorePulse = 0.5f;

        /// <summary>
        /// Restored on reset so that replaying the cutscene does not stack another movement offset
        /// onto an already moved camera.
        /// </summary>
        private Vector3 _cameraInitialPosition;

        [Header("Core pulses")]
        [SerializeField] private float _corePulseTime = 1f;

        [SerializeField] private AnimationCurve _corePulseCurve = new AnimationCurve();
        [SerializeField] private float _coreDelayBetweenPulses = 1f;
        [SerializeField] private float _ppPulseCoreWeight = 0.1f;
        [SerializeField] private float _ppPulseCoreDelay = 0.15f;

        [Header("Sounds")] [EventRef] public string _soundEvent;

        private FMOD.Studio.EventInstance _soundEventInstance;

        [Space] [SerializeField] private ReflectiveObject[] _reflectiveObjects;

        [Space]
        [Header("Post Processing")]
        [SerializeField]
        private PostProcessVolume _ppVolume;

        [Space]
        [SerializeField] private float _ppChangeSceneWeight = 1f;
        [SerializeField] private float _ppChangeSceneDelay = 13f;
        [SerializeField] private AnimationCurve _ppChangeSceneCurve = new AnimationCurve();

        [Space]
        [SerializeField]
        private float _ppEnterSceneWeight = 1f;

        [SerializeField] private float _ppEnterSceneDelay = 0f;
        [SerializeField] private float _ppEnterSceneTime = 0.5f;
        [SerializeField] private AnimationCurve _ppEnterSceneCurve = new AnimationCurve();

        private Collider2D _triggerCollider;

        /// <summary>
        /// Per-sprite pulse settings: Delay is the insert time inside each pulse sequence, and
        /// InitialAlpha is filled in by Initialization.
        /// </summary>
        [System.Serializable]
        public struct ReflectiveObject
        {
            public SpriteRenderer ObjectSprite;
            [Range(0f, 1f)] public float MaxAlpha;
            public float Delay;
            [HideInInspector] public float InitialAlpha;
        }

        protected override void Initialization()
        {
            base.Initialization();
            _brain = Camera.main.GetComponent<CinemachineBrain>();
            _cameraImpulseSource = GetComponent<CinemachineImpulseSource>();
            _triggerCollider = GetComponent<Collider2D>();
            _cameraInitialPosition = _cameraCutscene.transform.position;

            _soundEventInstance = RuntimeManager.CreateInstance(_soundEvent);

            // The null test sits in the loop condition, so a null array skips the loop instead of
            // throwing.
            for (int i = 0; _reflectiveObjects != null && i < _reflectiveObjects.Length; i++)
            {
                _reflectiveObjects[i].InitialAlpha = _reflectiveObjects[i].ObjectSprite.color.a;
            }
        }

        protected override void LateInitialization()
        {
            // ResetElement clears _initialized, so after a reset this marks the element inactive
            // once again.
            if (!_initialized)
            {
                Active = false;
                _initialized = true;
            }
        }

        protected override void ResetElement()
        {
            _initialized = false;
            // Stops a running cutscene coroutine, then kills every tween tagged with the volume as
            // its id and the camera's move tween, so none can write to these objects after the
            // reset.
            StopAllCoroutines();
            DOTween.Kill(_ppVolume);
            _cameraCutscene.transform.DOKill();
            _visualObjects.SetActive(false);
            _triggerCollider.enabled = true;
            _cameraCutscene.transform.position = _cameraInitialPosition;
            for (int i = 0; _reflectiveObjects != null && i < _reflectiveObjects.Length; i++)
            {
                _reflectiveObjects[i].ObjectSprite.color = new Color(_reflectiveObjects[i].ObjectSprite.color.r,
                    _reflectiveObjects[i].ObjectSprite.color.g,
                    _reflectiveObjects[i].ObjectSprite.color.b, _reflectiveObjects[i].InitialAlpha);
            }

            _ppVolume.enabled = true;
            _ppVolume.weight = 0f;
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
        /// Toggles the state. Only the activating branch starts the cutscene; deactivating
        /// re-enables the trigger but leaves a running coroutine alone.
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

        private IEnumerator StartCutscene()
        {
            if (_delaySwitch > 0)
            {
                yield return new WaitForSeconds(_delaySwitch);
            }

            // Two yoyo loops raise the weight to _ppEnterSceneWeight and bring it back, so this is
            // a brief flash. The id lets a later DOTween.Kill(_ppVolume) stop it.
            DOTween.To(() => _ppVolume.weight, x => _ppVolume.weight = x, _ppEnterSceneWeight, _ppEnterSceneTime)
                .SetEase(_ppEnterSceneCurve)
                .SetLoops(2, LoopType.Yoyo)
                .SetDelay(_ppEnterSceneDelay)
                .SetId<Tween>(_ppVolume);

            _soundEventInstance.start();
            
            if (_delayStart > 0)
            {
                yield return new WaitForSeconds(_delayStart);
            }

            var duration = 0f;
            var corePulseDelay = 0f;
            var weightTime = 0f;
            Tween ppChangeSceneTween = null;
            // Sets the current camera to the disabled priority so the brain blends to the cutscene
            // camera that is raised next.
            if (_brain.ActiveVirtualCamera != null)
            {
                _brain.ActiveVirtualCamera.Priority = CameraPriorityConstants.DISABLED;
            }

            _cameraCutscene.Priority = CameraPriorityConstants.ACTIVE;
            _visualObjects.SetActive(true);
            _cameraCutscene.transform.DOMove(_cameraCutscene.transform.position + _cameraFinalLocalPosition,
                    _cameraMovementTime)
                .SetEase(_cameraMovementCurve)
                .SetDelay(_cameraMovementDelay);

            // The timers advance by Time.deltaTime once per frame, so the loop lasts about
            // _duration seconds of scaled time.
            while (duration < _duration)
            {
                // The comparison is strict, so with a spacing of 1 and 0.016-second frames the
                // first pulse fires about 1.01 seconds into the loop.
                if (corePulseDelay > _coreDelayBetweenPulses)
                {
                    var sequence = DOTween.Sequence();
                    for (int i = 0; i < _reflectiveObjects.Length; i++)
                    {
                        var index = i;
                        sequence.Insert(_reflectiveObjects[i].Delay,
                            _reflectiveObjects[index].ObjectSprite
                                .DOFade(_reflectiveObjects[index].MaxAlpha, _corePulseTime)
                                .SetEase(_corePulseCurve)
                                .SetLoops(2, LoopType.Yoyo));
                    }

                    // After the change-scene tween exists, pulses leave the volume weight alone so
                    // they do not fight that tween.
                    if (ppChangeSceneTween == null)
                    {
                        sequence.Insert(_ppPulseCoreDelay,
                            DOTween.To(() => _ppVolume.weight, x => _ppVolume.weight = x, _ppPulseCoreWeight, _corePulseTime)
                                .SetEase(_corePulseCurve)
                                .SetLoops(2, LoopType.Yoyo)
                                .SetId<Tween>(_ppVolume));
                    }

                    // The camera shake and the vibration pulse below fire with each core pulse.
                    sequence.InsertCallback(_cameraImpulseDelayCorePulse, _cameraImpulseSource.GenerateImpulse);
                    sequence.Play();
                    InputDeviceManager.Instance.DeviceFXManager.StartVibrationPulse(InputStatus.VibrationPulseType.HighFineImpact, InputStatus.VibrationPriority.Cutscene, 1f);
                    corePulseDelay = 0;
                }

                if (weightTime > _ppChangeSceneDelay)
                {
                    // Kills the enter flash and any pulse weight tween, since they share the
                    // volume id, before taking over the weight. OnComplete pins the weight at 0
                    // after the return swing.
                    DOTween.Kill(_ppVolume);
                    ppChangeSceneTween = DOTween.To(() => _ppVolume.weight, x => _ppVolume.weight = x, _ppChangeSceneWeight, _duration - _ppChangeSceneDelay)
                        .SetEase(_corePulseCurve)
                        .SetLoops(2, LoopType.Yoyo)
                        .OnComplete(() => _ppVolume.weight = 0f)
                        .SetId<Tween>(_ppVolume);
                    // Resetting the timer means this branch can only fire again after another full
                    // _ppChangeSceneDelay.
                    weightTime = 0;
                    InputDeviceManager.Instance.DeviceFXManager.StartVibrationWave(InputStatus.VibrationWaveType.NormalIncrease, InputStatus.VibrationPriority.Cutscene, _duration - _ppChangeSceneDelay, 1f);
                }

                duration += Time.deltaTime;
                corePulseDelay += Time.deltaTime;
                weightTime += Time.deltaTime;

                yield return new WaitForEndOfFrame();
            }

            _visualObjects.SetActive(false);

            // With _duration 20 and delay 13, the change tween starts at 13, peaks at 20 and
            // returns at 27. The loop ends at 20, so waiting 7 seconds disables the volume as the
            // tween finishes.
            yield return new WaitForSeconds(_duration - _ppChangeSceneDelay);
            _ppVolume.enabled = false;
            yield return null;
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            // OR-ing the layer's bit into the mask leaves it unchanged only when that bit is
            // already set. For example, layer 8 adds 256.
            if (_activationMask == (_activationMask | (1 << other.gameObject.layer)))
            {
                Switch();
            }
        }

        public override void OnMMEvent(LoadGame eventType)
        {
            // An empty PathScene applies to every scene; any other path must match this object's
            // scene.
            if (eventType.PathScene != "" && !eventType.PathScene.Equals(gameObject.scene.path))
            {
                return;
            }

            ResetElement();
            LateInitialization();
            bool value;
            // The saved state restores Active and the trigger, with the trigger enabled only when
            // inactive. The cutscene itself is not replayed.
            if (eventType.GameSave.ActiveElementsDictionary.TryGetValue(ElementID, out value))
            {
                Active = value;
                _triggerCollider.enabled = !Active;
            }
        }
    }
}
