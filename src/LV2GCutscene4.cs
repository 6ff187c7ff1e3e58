/*
 * Plays a one-time scripted sequence when a body on an allowed layer enters the trigger. The
 * character is put into Script mode and idled, and the cutscene virtual camera takes priority and
 * drifts by an offset. A DOTween sequence replays each CorePulse's sprite fades, camera impulses
 * and volume pulses. After _duration it queues the raise animation, hands priority back to the
 * camera that was live before, and raises CutsceneEnd once the character is back in Normal mode.
 * Active and the trigger collider move together, and a LoadGame event resets the element and
 * restores Active from the save.
 */
using System.Collections;
using System.Collections.Generic;
using Cinemachine;
using DG.Tweening;
using FMODUnity;
using UnityEngine;
using static SelveRa.EvbeLia.GameEvents;
using static SelveRa.EvbeLia.UIEvents;
using UnityEngine.Rendering.PostProcessing;

namespace SelveRa.EvbeLia
{
    [RequireComponent(typeof(Collider2D))]
    [RequireComponent(typeof(CinemachineImpulseSource))]
    public class LV2GCutscene4 : ActiveElement
    {
        /// <summary>
        /// Enabled for the cutscene and disabled again when the camera is handed back.
        /// </summary>
        [SerializeField] private GameObject _visualObjects;
        [SerializeField] private float _delayStart;
        [SerializeField] private LayerMask _activationMask;
        [Header("General Post Processing")]
        [SerializeField] private PostProcessVolume _ppVolumeGeneral;
        [SerializeField] private PostProcessVolume _ppVolumeGlitch;

        /// <summary>
        /// Seconds from the camera switch to the hand-back, and also the end point the glitch
        /// volume tween is timed against.
        /// </summary>
        [SerializeField] private float _duration = 3f;

        [Header("Camera")]
        [SerializeField] private CinemachineVirtualCamera _cameraCutscene;
        [SerializeField] private float _cameraMovementDelay;
        private Vector3 _cameraInitialPosition;

        [Header("Core Pulses")]
        [SerializeField] private CorePulse[] _corePulses;
        
        /// <summary>
        /// The virtual camera that was live when the cutscene started, restored at the end; if it
        /// is null, no camera is raised to ACTIVE on hand-back.
        /// </summary>
        private ICinemachineCamera _cameraLevel;
        private CinemachineBrain _brain; 
        private Collider2D _triggerCollider;
        private Character _seven;
        /// <summary>
        /// Requests queued into animation slots: idle at the start, then raise followed by the
        /// empty request once the pulses end.
        /// </summary>
        private AnimationStructs.AnimationRequest _idleAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.Idle, true);
        private AnimationStructs.AnimationRequest _raiseAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.RaiseAfterFall);
        private AnimationStructs.AnimationRequest _emptyAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.Empty, false, 0, 1f, 0.2f, 1,  true);
        
        protected override void Initialization()
        {
            base.Initialization();
            _brain = Camera.main.GetComponent<CinemachineBrain>();
            _triggerCollider = GetComponent<Collider2D>();
            _cameraInitialPosition = _cameraCutscene.transform.position;
        }

        protected override void LateInitialization()
        {
            // Sets Active to false only once per reset: ResetElement clears _initialized, and
            // OnMMEvent calls the two in that order.
            if (!_initialized)
            {
                Active = false;
                _initialized = true;
            }
        }
        
        protected override void ResetElement()
        {
            _initialized = false;
            _triggerCollider.enabled = true;
        }
        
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
                _triggerCollider.enabled = false;
                // Stored before the cutscene camera is raised, so the hand-back can restore the
                // camera the level was using.
                _cameraLevel = _brain.ActiveVirtualCamera;
                _seven.NextCharacterMode = CharacterStatus.CharacterModes.Script;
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
            yield return new WaitForEndOfFrame();
            
            _seven.NextCharacterState = CharacterStatus.CharacterActionStates.Idle;
            _seven.NextAnimationDictionary[0].Clear();
            _seven.NextAnimationDictionary[0].Add(_idleAnimationRequest);
            
            if (_delayStart > 0)
                yield return new WaitForSeconds(_delayStart);
            
            // The live camera is dropped to DISABLED and the cutscene camera raised to ACTIVE, so
            // the brain switches to the cutscene camera by priority.
            if (_brain.ActiveVirtualCamera != null)
            {
                _brain.ActiveVirtualCamera.Priority = CameraPriorityConstants.DISABLED;
            }

            _cameraCutscene.Priority = CameraPriorityConstants.ACTIVE;
            
            _visualObjects.SetActive(true);

            // The offset is added to the camera's current position: from (0, 0, -10) with an
            // offset of (2, 1, 0), the camera ends at (2, 1, -10) after _cameraMovementTime
            // seconds.
            _cameraCutscene.transform.DOMove(_cameraCutscene.transform.position + _cameraFinalLocalPosition, _cameraMovementTime)
                .SetDelay(_cameraMovementDelay)
                .SetEase(_cameraMovementCurve);

            Sequence corePulseSequence = DOTween.Sequence();
            for (int i = 0; i < _corePulses.Length;i++)
            {
                int j = i; // To make sure DoTween creates the closure correctly
                foreach (SpriteRenderer sprite in _corePulses[j].Sprites)
                {
                    // Each sprite fades to MaxAlpha over Duration and, with two Yoyo loops, back
                    // again; with StartAt 1 and Duration 0.5, it peaks at 1.5 s and returns by 2 s
                    // on the sequence timeline.
                    corePulseSequence.Insert(_corePulses[j].StartAt, sprite.DOFade(_corePulses[j].MaxAlpha, _corePulses[j].Duration)
                        .SetEase(_corePulses[j].Curve).SetLoops(2,LoopType.Yoyo));
                }
            
                if (_corePulses[j].CameraImpulseSource != null)
                {
                    // The impulse fires at StartAt plus CameraImpulseDelay seconds on the sequence
                    // timeline.
                    corePulseSequence.InsertCallback(_corePulses[j].StartAt+_corePulses[j].CameraImpulseDelay,
                        _corePulses[j].CameraImpulseSource.GenerateImpulse);
                }

                if (_corePulses[j].PPVolume != null)
                {
                    // The pulse volume's weight goes to PostProcessingWeight and back, each leg
                    // lasting PostProcessingDuration.
                    corePulseSequence.Insert(_corePulses[j].StartAt, DOTween.To(() => _corePulses[j].PPVolume.weight,
                        (x) => _corePulses[j].PPVolume.weight = x, _corePulses[j].PostProcessingWeight,
                        _corePulses[j].PostProcessingDuration).SetEase(_corePulses[j].PostProcessingCurve).SetLoops(2,LoopType.Yoyo));
                }
            }

            corePulseSequence.Play();
            
            DOTween.To(() => _ppVolumeGeneral.weight, x => _ppVolumeGeneral.weight = x, _ppVolumeGeneralWeight, _ppVolumeGeneralTimeSwitch);

            // Rises after the delay and falls back, each leg lasting _duration minus the delay:
            // with _duration 14 and a delay of 10.5, the weight peaks at 14 s and returns by 17.5
            // s, then is forced to 0.
            DOTween.To(() => _ppVolumeGlitch.weight, x => _ppVolumeGlitch.weight = x, _ppVolumeGlitchWeight, _duration-_ppVolumeGlitchChangeSceneDelay)
                .SetDelay(_ppVolumeGlitchChangeSceneDelay)
                .SetLoops(2, LoopType.Yoyo)
                .SetId(_ppVolumeGlitch)
                .OnComplete(() =>
                {
                    _ppVolumeGlitch.weight = 0f;
                });
            
            yield return new WaitForSeconds(_duration);

            InputDeviceManager.Instance.DeviceFXManager.StartVibrationWave(InputStatus.VibrationWaveType.NormalIncrease, InputStatus.VibrationPriority.Cutscene, _duration-_ppVolumeGlitchChangeSceneDelay);
                
            // Slot 4 is cleared first, so it holds just the raise request followed by the empty
            // request.
            _seven.NextAnimationDictionary[4].Clear();
            _seven.NextAnimationDictionary[4].Add(_raiseAnimationRequest);
            _seven.NextAnimationDictionary[4].Add(_emptyAnimationRequest);

            yield return new WaitForEndOfFrame();
            
            // At this point the live camera is normally the cutscene camera; it is disabled and
            // the stored level camera is raised back to ACTIVE.
            if (_brain.ActiveVirtualCamera != null)
            {
                _brain.ActiveVirtualCamera.Priority = CameraPriorityConstants.DISABLED;
            }
            
            if (_cameraLevel != null)
            {
                _cameraLevel.Priority = CameraPriorityConstants.ACTIVE;
            }
            
            DOTween.To(() => _ppVolumeGeneral.weight, x => _ppVolumeGeneral.weight = x, 0f, _ppVolumeGeneralTimeSwitch);
                
            _visualObjects.SetActive(false);

            yield return new WaitForSeconds(_raiseAnimationDuration);

            _seven.NextCharacterMode = CharacterStatus.CharacterModes.Normal;

            // Polls once per frame until the requested Normal mode is current, so CutsceneEnd is
            // raised only after control is back.
            while (_seven.CharacterMode.CurrentState != CharacterStatus.CharacterModes.Normal)
            {
                yield return new WaitForEndOfFrame();
            }
            
            CutsceneEnd.Trigger();
            InputDeviceManager.Instance.ShowCursorAfterCutscene();
            yield return null;
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            // True when the layer's bit is already in the mask: for layer 8, 1 << 8 is 256, and
            // ORing 256 into a mask that holds it leaves the mask unchanged.
            if (_activationMask == (_activationMask | (1 << other.gameObject.layer)))
            {
                _seven = other.GetComponent<Character>();
                Switch();
            }
        }

        public override void OnMMEvent(LoadGame eventType)
        {
            // An empty PathScene applies the load to every scene; otherwise only an element in the
            // named scene reacts.
            if (eventType.PathScene != "")
            {
                if (!eventType.PathScene.Equals(gameObject.scene.path))
                {
                    return;
                }
            }

            ResetElement();
            LateInitialization();
            
            bool isActive;
            if (eventType.GameSave.ActiveElementsDictionary.TryGetValue(ElementID, out isActive))
            {
                Active = isActive;
                // A saved active state keeps the trigger off, so a cutscene that already played
                // does not run again.
                _triggerCollider.enabled = !Active;
            }
        }

        [System.Serializable]
        public struct CorePulse
        {
            public List<SpriteRenderer> Sprites;
            public float MaxAlpha;
            public float StartAt;
            public float Duration;
            public AnimationCurve Curve;
            
            [Space]
            public CinemachineImpulseSource CameraImpulseSource;
            public float CameraImpulseDelay;

            [Space]
            public PostProcessVolume PPVolume;

            public float PostProcessingWeight;
            public float PostProcessingDuration;
            public float PostProcessingDelay;
            public AnimationCurve PostProcessingCurve;
        }

        /// <summary>
        /// Target weights and fade times for the two cutscene volumes; the glitch delay also
        /// shortens the glitch tween and the vibration wave.
        /// </summary>
        [SerializeField] private float _ppVolumeGeneralWeight = 1f;
        [SerializeField] private float _ppVolumeGeneralTimeSwitch = 1f;
        [SerializeField] private float _ppVolumeGlitchWeight = 1f;
        [SerializeField] private float _ppVolumeGlitchChangeSceneDelay = 10.5f;

        [SerializeField] private Vector3 _cameraFinalLocalPosition = Vector3.zero;
        [SerializeField] private float _cameraMovementTime = 5f;
        [SerializeField] private AnimationCurve _cameraMovementCurve = new AnimationCurve();

        [SerializeField] private float _raiseAnimationDuration = 5.8f;
    }
}
