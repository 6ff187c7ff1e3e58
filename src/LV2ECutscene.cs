/*
 * Plays a one-time cutscene in which a Seven-type character walks to a rack, picks up a drive gun
 * and is given DriveGun equipment. While it runs, a coroutine steps through camera zooms,
 * post-processing weight, particles, shield-border tweens, rack-light flicker, camera impulses and
 * controller vibration. The collision callbacks track which Seven character is in range and fade
 * the interaction prompts in and out. Activate(Character) stores that character and starts the
 * coroutine; the Active flag stops it from starting twice. Initialization must run first, because
 * it creates the FMOD instance and sizes _rackLightTweens. ResetElement puts the rack and
 * drive-gun sprites back so the cutscene can play again.
 */
using Cinemachine;
using DG.Tweening;
using FMOD.Studio;
using FMODUnity;
using UnityEngine;
using TMPro;
using UnityEngine.Experimental.Rendering.Universal;
using System.Collections.Generic;
using UnityEngine.Rendering.PostProcessing;

namespace SelveRa.EvbeLia
{
    /// <summary>
    /// Unity delivers the OnCollisionEnter2D and OnCollisionExit2D messages below through this
    /// object's 2D collider, so one is required on the same GameObject.
    /// </summary>
    [RequireComponent(typeof(Collider2D))]
    public class LV2ECutscene : InteractiveElement
    {
        /// <summary>
        /// Prompt sprites that ShowIcon fades to alpha 1 and HideIcon fades to alpha 0 over
        /// _pressSpriteFadeTime.
        /// </summary>
        [SerializeField]
        private List<SpriteRenderer> _interactSprites = new List<SpriteRenderer>();
        [SerializeField]
        private List<TextMeshPro> _interactTexts = new List<TextMeshPro>();

        /// <summary>
        /// Only collisions with objects on these layers update _seven or the prompts; the bit test
        /// is in OnCollisionEnter2D.
        /// </summary>
        [Header("General")]
        [SerializeField]
        private LayerMask _activationMask;

        [SerializeField]
        private float _pressSpriteFadeTime = 0.5f;

        /// <summary>
        /// Enabled from the moment the equipment is granted until the last frames of the cutscene;
        /// ResetElement disables it again.
        /// </summary>
        [SerializeField]
        private Collider2D _saveTrigger;

        [Header("Seven")]
        [SerializeField]
        private float _walkVelocity = 2f;

        [SerializeField]
        private float _looksCuriousAnimationTime = 3f;

        /// <summary>
        /// Seconds after the pickup animation is requested before the first-touch effects fire; it
        /// is also subtracted from _looksCuriousAnimationTime for the next wait.
        /// </summary>
        [SerializeField]
        private float _firstTouchAfterAnimationStart = 2f;

        [SerializeField]
        private float _pickUpDriveGunAnimationTime = 3f;

        [SerializeField]
        private float _pullDriveGunOutAnimationTime = 3f;

        /// <summary>
        /// Absolute offset in seconds from pickUpAnimationTime at which the rack sprites are
        /// restored and control is handed back.
        /// </summary>
        [SerializeField]
        private float _totalAnimationTime = 2f;

        [Header("Rack")]
        [SerializeField]
        private GameObject _rackForeground;
        [SerializeField]
        private GameObject _rackBackground;

        [Space]
        [SerializeField]
        private GameObject _driveGunSpriteBackground;
        [SerializeField]
        private GameObject _driveGunSpriteForeground;

        [SerializeField]
        private Transform _sevenPosition;

        [Header("Camera")]
        [SerializeField]
        private CinemachineVirtualCamera _camera;
        [SerializeField]
        private float _firstZoomSize = 7f;
        [SerializeField]
        private float _secondZoomSize = 6f;

        [SerializeField]
        private Vector2 _offsetFirstZoomPosition = Vector2.zero;
        [SerializeField]
        private Vector2 _offsetSecondZoomPosition = Vector2.zero;

        [SerializeField]
        private float _minZoomInTime = .5f;
        [SerializeField]
        private float _secondZoomTime = 3f;

        [SerializeField]
        private float _zoomOutTime = 1f;

        [Header("Post Processing")]
        [SerializeField]
        private PostProcessVolume _ppVolume;
        [SerializeField]
        private ParticleSystem _shieldParticleIntense;
        [SerializeField]
        private ParticleSystem _shieldParticleFirstTouch;
        /// <summary>
        /// Kept parallel to _rackLights: slot i holds the current flash tween of light i, or null
        /// before that light has flashed.
        /// </summary>
        private List<Tween> _rackLightTweens;

        [SerializeField]
        private float _ppWeightFirstTouch = .5f;
        [SerializeField]
        private float _ppTimeFirstTouch = 5f;

        [SerializeField]
        private AnimationCurve _ppInsertArmCurve = new AnimationCurve();
        [SerializeField]
        private AnimationCurve _ppRemoveArmCurve = new AnimationCurve();

        [Space]
        [SerializeField]
        private SpriteRenderer _firstTouchFlashLight;
        [SerializeField]
        private SpriteRenderer _touchFlashLight;

        [Header("Camera impulses")]
        [SerializeField]
        private CinemachineImpulseSource _cinemachineImpulseFirstTouch;
        [SerializeField]
        private CinemachineImpulseSource _cinemachineImpulse;
        /// <summary>
        /// Together with _delayBetweenImpulses this sets the impulse loop count (int)(_timeImpulses
        /// / _delayBetweenImpulses); the defaults give roughly 60 loops, each firing one impulse
        /// after 0.1 s.
        /// </summary>
        [SerializeField]
        private float _timeImpulses = 6f;
        [SerializeField]
        private float _delayBetweenImpulses = .1f;

        [Header("Particles")]
        [SerializeField]
        private List<ParticleEffect> _dirtDriveGun = new List<ParticleEffect>();
        /// <summary>
        /// Seconds measured from pickUpAnimationTime, not from the end of the preceding step.
        /// </summary>
        [SerializeField]
        private float _dirtDriveGunStartAt = 22f;

        /// <summary>
        /// A particle system that is moved to the character's current equipment position plus
        /// OffsetPosition before it is played.
        /// </summary>
        [System.Serializable]
        public struct ParticleEffect
        {
            public ParticleSystem Particle;
            public Vector2 OffsetPosition;
        }

        [Header("2D Lights")]
        [SerializeField]
        private List<Light2D> _rackLights = new List<Light2D>();
        /// <summary>
        /// Chance, tested once per frame for each light that is not flashing, that a new flash
        /// starts on that light.
        /// </summary>
        [SerializeField, Range(0, 1)]
        private float _rackLightFlashProbability = .1f;
        /// <summary>
        /// Intensity a flashing rack light tweens to before yoyoing back to its previous value.
        /// </summary>
        [SerializeField]
        private float _rackLightFlashAlpha = 3f;
        [SerializeField]
        private float _rackLightMinFlashTime = .25f;
        [SerializeField]
        private float _rackLightMaxFlashTime = .5f;
        [SerializeField]
        private float _touchFlashLightMaxAlpha = 1f;
        [SerializeField]
        private float _firstTouchFlashTime = .2f;
        [SerializeField]
        private float _touchFlashTime = .2f;
        [SerializeField]
        private AnimationCurve _touchFlashCurve = new AnimationCurve();

        [Header("Shield Border")]
        [SerializeField]
        private GameObject _shieldCircularBorderTop;
        [SerializeField]
        private GameObject _shieldLineBorder;
        [SerializeField]
        private GameObject _shieldCircularBorderBottom;

        /// <summary>
        /// The top and bottom circular borders scale to these values over
        /// _shieldCircularTopEffectTime when the shield opens.
        /// </summary>
        [SerializeField]
        private Vector3 _shieldCircularTopFinalScale = Vector3.one;
        [SerializeField]
        private float _shieldCircularTopEffectTime = .25f;
        [SerializeField]
        private Vector3 _shieldCircularBottomFinalScale = Vector3.one;

        /// <summary>
        /// Open-state scale and local Y of the line border; _shieldLineFinalYPosition is the local
        /// Y it moves to when the shield closes.
        /// </summary>
        [SerializeField]
        private float _shieldLineOpenXScale = .12f;
        [SerializeField]
        private float _shieldLineOpenYScale = 0.3875f;
        [SerializeField]
        private float _shieldLineOpenYPosition = 1.036243f;
        [SerializeField]
        private float _shieldLineFinalYPosition = 0.15f;
        [SerializeField]
        private float _shieldLineEffectTime = .5f;
        [SerializeField]
        private AnimationCurve _shieldLineEffectCurve = new AnimationCurve();

        [Header("Sounds")]
        [EventRef]
        public string _soundEvent;

        /// <summary>
        /// Set on collision by a Seven-type character, or by Activate(Character); ShowIcon does
        /// nothing while it is null.
        /// </summary>
        private Character _seven;

        private Coroutine _coroutine;

        /// <summary>
        /// Captured when the cutscene starts so the final zoom-out can return the camera to its
        /// starting size and position.
        /// </summary>
        private float _initialZoomSize;
        private Vector3 _initialCameraPosition;

        private EventInstance _soundEventInstance;

        /// <summary>
        /// If the character is closer than this on X, the walk is skipped and walkAnimationTime
        /// stays 0.
        /// </summary>
        private const float _MIN_DISTANCE_DESTINATION = 0.1f;

        private Sequence _cinemachineImpulseSequence;

        /// <summary>
        /// Creates the FMOD instance from _soundEvent once, so the cutscene only has to call start
        /// on it.
        /// </summary>
        protected override void Initialization()
        {
            base.Initialization();

            _rackLightTweens = new List<Tween>();

            _soundEventInstance = RuntimeManager.CreateInstance(_soundEvent);


            // Pads the list with one null per rack light, so the flicker loops can index
            // _rackLightTweens[j] without going out of range.
            for (int i = 0; i < _rackLights.Count; i++)
            {
                _rackLightTweens.Add(null);
            }
        }

        /// <summary>
        /// Marks the element as used without running the cutscene, and hides both drive-gun sprites
        /// as they are after the pickup.
        /// </summary>
        protected override void Activate()
        {
            if (!Active)
            {
                Active = true;

                _driveGunSpriteBackground.SetActive(false);
                _driveGunSpriteForeground.SetActive(false);
            }
        }

        /// <summary>
        /// Puts the drive-gun sprites, the rack layers and the save trigger back to their
        /// pre-cutscene state and clears Active, so Activate(Character) can run again.
        /// </summary>
        protected override void ResetElement()
        {
            Active = false;
            _driveGunSpriteForeground.SetActive(true);
            _driveGunSpriteBackground.SetActive(true);
            _rackForeground.SetActive(false);
            _rackBackground.SetActive(true);
            _saveTrigger.enabled = false;
        }

        /// <summary>
        /// The Active guard keeps a second interaction from starting another CutsceneCoroutine
        /// while one is running or after it has finished.
        /// </summary>
        public override void Activate(Character activator)
        {
            if (!Active)
            {
                _seven = activator;
                Active = true;
                _coroutine = StartCoroutine(CutsceneCoroutine());
            }
        }

        /// <summary>
        /// Runs the cutscene as timed stages: walk and first zoom, pickup request, first touch,
        /// closer zoom with the shield effects, equipment grant, pull-out, zoom-out, dirt
        /// particles, then return of control.
        /// </summary>
        private System.Collections.IEnumerator CutsceneCoroutine()
        {
            UIEvents.CutsceneStart.Trigger();
            InputDeviceManager.Instance.HideCursorForCutscene();
            HideIcon();
            _initialZoomSize = _camera.m_Lens.OrthographicSize;
            _initialCameraPosition = _camera.transform.position;
            // The fixed camera controller is switched off while tweens move the camera, and is
            // switched back on when the zoom-out move completes.
            var cameraFixedController = _camera.GetComponent<CameraFixedController>();
            if (cameraFixedController != null) cameraFixedController.enabled = false;
            _seven.NextCharacterMode = CharacterStatus.CharacterModes.Script;

            // Only X is compared; the character is flipped to face the rack position (-1 if it is
            // to the right of it, otherwise 1) before walking.
            float distance = Mathf.Abs(_seven.transform.position.x - _sevenPosition.transform.position.x);
            if (_seven.transform.position.x > _sevenPosition.transform.position.x) _seven.SetFlipScriptMode(-1, false);
            else _seven.SetFlipScriptMode(1, false);

            float walkAnimationTime = 0f;
            float pickUpAnimationTime = 0f;
            if (distance > _MIN_DISTANCE_DESTINATION)
            {
                _seven.NextAnimationDictionary[0].Clear();
                _seven.NextAnimationDictionary[0].Add(new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.WalkForward, true));
                // Linear walk time is distance over speed, so a 4-unit gap at the default speed of
                // 2 takes 2 s.
                walkAnimationTime = distance / _walkVelocity;
                _seven.transform.DOMoveX(_sevenPosition.position.x, walkAnimationTime).SetEase(Ease.Linear);
            }
            // The first zoom lasts the longer of the walk and _minZoomInTime: a 0.2 s walk still
            // gets a 0.5 s zoom, although the coroutine waits only 0.2 s.
            if (walkAnimationTime < _minZoomInTime)
            {
                DOTween.To(() => _camera.m_Lens.OrthographicSize, x => _camera.m_Lens.OrthographicSize = x, _firstZoomSize, _minZoomInTime);
                _camera.transform.DOMove(new Vector3(_sevenPosition.position.x + _offsetFirstZoomPosition.x, _sevenPosition.position.y + _offsetFirstZoomPosition.y, _camera.transform.position.z), _minZoomInTime);
            }
            else
            {
                DOTween.To(() => _camera.m_Lens.OrthographicSize, x => _camera.m_Lens.OrthographicSize = x, _firstZoomSize, walkAnimationTime);
                _camera.transform.DOMove(new Vector3(_sevenPosition.position.x + _offsetFirstZoomPosition.x, _sevenPosition.position.y + _offsetFirstZoomPosition.y, _camera.transform.position.z), walkAnimationTime);
            }

            // When the walk was skipped this waits 0 s, so the idle request follows straight away
            // while the zoom tween keeps running.
            yield return new WaitForSeconds(walkAnimationTime);

            _seven.NextAnimationDictionary[0].Clear();
            _seven.NextAnimationDictionary[0].Add(new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.Idle, true));
            _seven.SetFlipScriptMode(-1,false);
            _rackBackground.SetActive(false);
            _rackForeground.SetActive(true);
            _soundEventInstance.start();
            // Lets a frame pass between the idle request and the pickup request that replaces it.
            yield return new WaitForEndOfFrame();

            // Time origin for the later absolute waits on _dirtDriveGunStartAt and
            // _totalAnimationTime.
            pickUpAnimationTime = Time.time;
            _seven.NextAnimationDictionary[0].Clear();
            _seven.NextAnimationDictionary[0].Add(new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.PickUpDriveGun, false));

            yield return new WaitForSeconds(_firstTouchAfterAnimationStart);
            _cinemachineImpulseFirstTouch.GenerateImpulse();
            // With two yoyo loops the weight rises to _ppWeightFirstTouch over _ppTimeFirstTouch
            // seconds and then falls back over the same time.
            DOTween.To(() => _ppVolume.weight, x => _ppVolume.weight = x, _ppWeightFirstTouch, _ppTimeFirstTouch).SetLoops(2, LoopType.Yoyo);
            _shieldParticleFirstTouch.Play();
            _firstTouchFlashLight.DOFade(_touchFlashLightMaxAlpha, _firstTouchFlashTime).SetLoops(2, LoopType.Yoyo);
            InputDeviceManager.Instance.DeviceFXManager.StartVibrationPulse(InputStatus.VibrationPulseType.TinyFineImpact, InputStatus.VibrationPriority.Cutscene, 1f);

            // Finishes the curious-look phase measured from the pickup request: with the defaults,
            // 3 - 2 = 1 s more.
            yield return new WaitForSeconds(_looksCuriousAnimationTime - _firstTouchAfterAnimationStart);

            _shieldParticleFirstTouch.Stop();
            _camera.transform.DOMove(new Vector3(_sevenPosition.position.x + _offsetSecondZoomPosition.x, _sevenPosition.position.y + _offsetSecondZoomPosition.y, _camera.transform.position.z), _secondZoomTime);
            DOTween.To(() => _camera.m_Lens.OrthographicSize, x => _camera.m_Lens.OrthographicSize = x, _secondZoomSize, _secondZoomTime);

            // The inner sequence fires one impulse after _delayBetweenImpulses; restarting it the
            // computed number of times spaces the impulses evenly over about _timeImpulses
            // seconds.
            _cinemachineImpulseSequence = DOTween.Sequence().InsertCallback(_delayBetweenImpulses, _cinemachineImpulse.GenerateImpulse);
            var seq = DOTween.Sequence().Insert(0f, _cinemachineImpulseSequence.SetLoops((int)(_timeImpulses/_delayBetweenImpulses), LoopType.Restart)).Play();

            // Weight climbs to full over the pickup phase, shaped by _ppInsertArmCurve, and is
            // brought back to 0 after the equipment is granted.
            DOTween.To(() => _ppVolume.weight, x => _ppVolume.weight = x, 1f, _pickUpDriveGunAnimationTime).SetEase(_ppInsertArmCurve);
            _shieldParticleIntense.Play();
            InputDeviceManager.Instance.DeviceFXManager.StartVibrationWave(InputStatus.VibrationWaveType.ConstantLow, InputStatus.VibrationPriority.Cutscene, -1f);
            _shieldCircularBorderTop.SetActive(true);
            _shieldLineBorder.SetActive(true);
            _shieldCircularBorderBottom.SetActive(true);
            _shieldCircularBorderTop.transform.DOScale(_shieldCircularTopFinalScale, _shieldCircularTopEffectTime);
            _shieldCircularBorderBottom.transform.DOScale(_shieldCircularBottomFinalScale, _shieldCircularTopEffectTime);
            _shieldLineBorder.transform.DOScaleX(_shieldLineOpenXScale, _shieldCircularTopEffectTime);
            _shieldLineBorder.transform.DOScaleY(_shieldLineOpenYScale, _shieldLineEffectTime).SetEase(_shieldLineEffectCurve);
            _shieldLineBorder.transform.DOLocalMoveY(_shieldLineOpenYPosition, _shieldLineEffectTime).SetEase(_shieldLineEffectCurve);
            // The bottom circular border is deactivated once its move finishes, so only the top
            // border and the line remain for the closing tweens.
            _shieldCircularBorderBottom.transform.DOLocalMoveY(.29f, _shieldLineEffectTime).SetEase(_shieldLineEffectCurve).OnComplete(() => _shieldCircularBorderBottom.SetActive(false));
            _touchFlashLight.DOFade(_touchFlashLightMaxAlpha, _touchFlashTime).SetLoops(2, LoopType.Yoyo);

            

            // The counter grows by each frame's deltaTime, so this loop lasts about
            // _pickUpDriveGunAnimationTime seconds of game time, one pass per frame.
            for (float i = 0; i < _pickUpDriveGunAnimationTime; i += Time.deltaTime)
            {
                for (int lightIndex = 0; lightIndex < _rackLights.Count && lightIndex < _rackLightTweens.Count; lightIndex++)
                {
                    // A fresh copy per pass is needed because the lambdas below capture the
                    // variable, and the for-loop index would already have moved on by the time the
                    // tween runs.
                    int j = lightIndex;
                    // A light can start a new flash only when it has no tween yet or its previous
                    // tween is no longer active, so flashes on one light never overlap.
                    if (_rackLightTweens[j] == null || !_rackLightTweens[j].IsActive())
                    {
                        if (Random.Range(0f, 1f) <= _rackLightFlashProbability)
                        {
                            _rackLightTweens[j] = DOTween.To(() => _rackLights[j].intensity, x => _rackLights[j].intensity = x, _rackLightFlashAlpha, Random.Range(_rackLightMinFlashTime, _rackLightMaxFlashTime)).SetLoops(2, LoopType.Yoyo);
                        }
                    }
                }
                yield return new WaitForEndOfFrame();
            }

            // The rack's drive-gun sprites are hidden in the same frame that the equipment is
            // added to the character.
            _driveGunSpriteBackground.SetActive(false);
            _driveGunSpriteForeground.SetActive(false);
            _seven.AddEquipment(EquipmentAbility.InitialEquipmentType.DriveGun);
            _seven.SetAimPoint(0f, 0f, new Vector2(0f, 0f));
            _saveTrigger.enabled = true;
            // The camera moves back out to the first-zoom framing over _secondZoomTime while the
            // pull-out phase plays.
            _camera.transform.DOMove(new Vector3(_sevenPosition.position.x + _offsetFirstZoomPosition.x, _sevenPosition.position.y + _offsetFirstZoomPosition.y, _camera.transform.position.z), _secondZoomTime);
            DOTween.To(() => _camera.m_Lens.OrthographicSize, x => _camera.m_Lens.OrthographicSize = x, _firstZoomSize, _secondZoomTime);

            DOTween.To(() => _ppVolume.weight, x => _ppVolume.weight = x, 0f, _pullDriveGunOutAnimationTime).SetEase(_ppRemoveArmCurve);

            _touchFlashLight.DOFade(_touchFlashLightMaxAlpha, _touchFlashTime).SetLoops(2, LoopType.Yoyo);

            // Same per-frame random flicker as in the pickup phase, lasting
            // _pullDriveGunOutAnimationTime seconds.
            for (float i = 0; i < _pullDriveGunOutAnimationTime; i += Time.deltaTime)
            {
                for (int lightIndex = 0; lightIndex < _rackLights.Count && lightIndex < _rackLightTweens.Count; lightIndex++)
                {
                    int j = lightIndex;
                    if (_rackLightTweens[j] == null || !_rackLightTweens[j].IsActive())
                    {
                        if (Random.Range(0f, 1f) <= _rackLightFlashProbability)
                        {
                            _rackLightTweens[j] = DOTween.To(() => _rackLights[j].intensity, x => _rackLights[j].intensity = x, _rackLightFlashAlpha, Random.Range(_rackLightMinFlashTime, _rackLightMaxFlashTime)).SetLoops(2, LoopType.Yoyo);
                        }
                    }
                }
                yield return new WaitForEndOfFrame();
            }

            _shieldParticleIntense.Stop();
            InputDeviceManager.Instance.DeviceFXManager.ResetVibration();
            // The shield closes: the top border shrinks to zero in X and Y, and the line collapses
            // in Y while moving to _shieldLineFinalYPosition.
            _shieldCircularBorderTop.transform.DOScale(new Vector3(0, 0, 1), _shieldCircularTopEffectTime);
            _shieldLineBorder.transform.DOScaleY(0f, _shieldLineEffectTime).SetEase(_shieldLineEffectCurve);
            _shieldLineBorder.transform.DOLocalMoveY(_shieldLineFinalYPosition, _shieldLineEffectTime).SetEase(_shieldLineEffectCurve);
            DOTween.To(() => _camera.m_Lens.OrthographicSize, x => _camera.m_Lens.OrthographicSize = x, _initialZoomSize, _zoomOutTime);
            _camera.transform.DOMove(_initialCameraPosition, _zoomOutTime).OnComplete(() => cameraFixedController.enabled = true);

            // Waits until _dirtDriveGunStartAt seconds after the pickup request; with the defaults
            // about 2 + 1 + 3 + 3 = 9 s have passed, so this waits about 13 s.
            yield return new WaitForSeconds(_dirtDriveGunStartAt - (Time.time - pickUpAnimationTime));
            foreach (var ParticleEffect in _dirtDriveGun)
            {
                // Each effect is placed at the position the equipment has at this moment, then
                // played; it is not moved afterwards.
                ParticleEffect.Particle.transform.position = _seven.GetComponent<EquipmentAbility>().CurrentEquipment.transform.position + (Vector3)ParticleEffect.OffsetPosition;
                ParticleEffect.Particle.Play();
            }

            _seven.GetComponentInChildren<DriveGunWeaklightModule>().PlayFirstEffect(null);

            // Another absolute offset from pickUpAnimationTime; if that time has already passed,
            // the wait ends on the next frame.
            yield return new WaitForSeconds(_totalAnimationTime - (Time.time - pickUpAnimationTime));

            _rackBackground.SetActive(true);
            _rackForeground.SetActive(false);

            // Normal mode is requested first, and a frame later the aim point is set slightly to
            // the left, so the aim change comes after the mode switch.
            _seven.NextCharacterMode = CharacterStatus.CharacterModes.Normal;
            yield return new WaitForEndOfFrame();

            _seven.SetAimPoint(0f, 0f, new Vector2(-0.01f, 0f));
            _saveTrigger.enabled = false;
            // The achievement check, the cutscene-end event and the cursor restore all come one
            // frame after the save trigger is disabled.
            yield return new WaitForEndOfFrame();
            AchievementEvent.CheckObtain.Trigger(AchievementEvent.AchievementTypes.ObtainDrivegun);
            UIEvents.CutsceneEnd.Trigger();
            InputDeviceManager.Instance.ShowCursorAfterCutscene();
            yield return null;
        }

        /// <summary>
        /// Does nothing until a Seven-type character has been recorded, so other masked colliders
        /// cannot show the prompt.
        /// </summary>
        private void ShowIcon()
        {
            if (_seven == null) return;

            foreach (var interactSprite in _interactSprites)
            {
                interactSprite.DOFade(1f, _pressSpriteFadeTime);
            }

            foreach (var interactText in _interactTexts)
            {
                interactText.DOFade(1f, _pressSpriteFadeTime);
            }
        }

        private void HideIcon()
        {
            foreach (var interactSprite in _interactSprites)
            {
                interactSprite.DOFade(0f, _pressSpriteFadeTime);
            }

            foreach (var interactText in _interactTexts)
            {
                interactText.DOFade(0f, _pressSpriteFadeTime);
            }
        }

        /// <summary>
        /// The layer is in the mask when OR-ing its bit leaves the mask unchanged; for layer 8 the
        /// bit is 1 &lt;&lt; 8 = 256.
        /// </summary>
        private void OnCollisionEnter2D(Collision2D other)
        {
            if (_activationMask == (_activationMask | (1 << other.gameObject.layer)))
            {
                var characterScript = other.gameObject.GetComponent<Character>();
                // Only a Seven-type Character is stored; ShowIcon is still called for any masked
                // collider while inactive, but it returns early unless _seven is already set.
                if (characterScript != null) if (characterScript.GetCharacterType() == CharacterStatus.CharacterTypes.Seven) _seven = other.gameObject.GetComponent<Character>();
                if (!Active) ShowIcon();
            }
        }

        private void OnCollisionExit2D(Collision2D other)
        {
            // Uses the same mask test as OnCollisionEnter2D; the prompt is hidden only when the
            // leaving object is a Seven-type character.
            if (_activationMask == (_activationMask | (1 << other.gameObject.layer)))
            {
                var characterScript = other.gameObject.GetComponent<Character>();
                if (characterScript != null) if (characterScript.GetCharacterType() == CharacterStatus.CharacterTypes.Seven) HideIcon();
                // While not Active, any collider on a masked layer clears _seven on exit, even
                // one that is not Seven.
                if (!Active) _seven = null;
            }
        }
    }
}
