/*
 * Runs a scripted cutscene when the playable character enters the trigger. The character is
 * switched to script mode and lifted upward through a fixed series of phases, each a coroutine
 * that PlayCutscene awaits in turn, with visions shown between them by swapping Cinemachine
 * virtual camera priorities. ManageMainCamera runs alongside the phases, raising and zooming out
 * the main virtual camera until PlayLastAscention sets _stopManageCamera. The ascension phases
 * fire periodic core impulses through EmitCoreImpulse, and PlayFlickerEffects hands the view from
 * the live camera to a target camera. The cutscene ends by closing two ground pieces, returning
 * the character to normal mode and disabling the save trigger.
 */
using Cinemachine;
using DG.DeExtensions;
using DG.Tweening;
using FMODUnity;
using Spine.Unity;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

namespace SelveRa.EvbeLia
{
    /// <summary>
    /// An InteractiveElement whose Active flag gates the start of the cutscene and whose
    /// Initialization hook records the capsule's start position so the Four vision can be replayed.
    /// </summary>
    public class LV5ECutscene1 : InteractiveElement
    {
        /// <summary>
        /// Character that entered the trigger; it is assigned in OnTriggerEnter2D and every phase
        /// moves or queries it, so no phase may run before that assignment.
        /// </summary>
        Character _seven;
        /// <summary>
        /// Handle of the running cutscene, stopped before a new run starts so that two copies never
        /// move the character at once.
        /// </summary>
        Coroutine _cutsceneCoroutine;

        [SerializeField] Collider2D _saveTrigger;

        // Control

        [SerializeField] float _sevenVelocity = 5f;
        /// <summary>
        /// Height above the camera's recorded start at which the zoom-out reaches
        /// _mainCameraMaxSize; with 10, a camera 5 units up sits halfway between the initial size
        /// and the max size.
        /// </summary>
        [SerializeField] float _heightFullZoomOut = 10f;

        // Camera

        [Header("Main camera")]
        [SerializeField] CinemachineVirtualCamera _mainCamera;
        [SerializeField] float _mainCameraMaxSize = 60f;
        /// <summary>
        /// Weight is raised to _ppRippleWeight while an impulse plays and set back to 0 when the
        /// impulse sequence completes.
        /// </summary>
        [SerializeField] PostProcessVolume _ppRippleVolume;
        /// <summary>
        /// Current impulse sequence, killed before each new one so tweens on the same sprites and
        /// ripple never overlap.
        /// </summary>
        Sequence _coreSpriteSequence;

        // Core Impulses

        [Header("Core impulses")]
        [SerializeField] List<CorePulseSprite> _coreSprites = new List<CorePulseSprite>();
        /// <summary>
        /// Length of one full pulse; each fade and ripple tween runs half of it and then yoyos
        /// back.
        /// </summary>
        [SerializeField] float _coreSpritesImpulseTime = 2f;
        [SerializeField] AnimationCurve _coreSpriteImpulseCurve = new AnimationCurve();
        /// <summary>
        /// After the first impulse, the next needs this gap plus the impulse time; with 2, 5 and 2
        /// the impulses in a phase fire at about 2, 9 and 16 seconds.
        /// </summary>
        [SerializeField] float _coreSpriteTimeBetweenImpulses = 5f;
        [SerializeField] float _coreSpriteDelayFirstImpulse = 2f;

        /// <summary>
        /// Ripple amount is tweened from 0 up to _ppRippleAmount and back down, starting
        /// _ppRippleImpulseDelay into the sequence.
        /// </summary>
        [SerializeField] float _ppRippleWeight = 1f;
        [SerializeField] float _ppRippleAmount = 30f;
        [SerializeField] float _ppRippleImpulseTime = 0.5f;
        [SerializeField] float _ppRippleImpulseDelay = .2f;

        // Flick effects

        [Header("Flicker effects")]
        [SerializeField] float _flickerTime = 2f;
        [SerializeField] float _minFlashTime = .03f;
        [SerializeField] float _maxFlashTime = .07f;
        [SerializeField] AnimationCurve _flashTimeCurve = new AnimationCurve();

        // First ascension

        [Header("First ascention")]
        [SerializeField] float _firstAscentionTime = 6f;
        /// <summary>
        /// Until this time the ascension speed follows _ascentionVelocityCurve scaled by
        /// _sevenVelocity; after it the speed is held at _sevenVelocity.
        /// </summary>
        [SerializeField] float _accelerationTime = 4f;
        [SerializeField] AnimationCurve _ascentionVelocityCurve = new AnimationCurve();

        // Goliath

        [Header("Goliath vision")]
        [SerializeField] CinemachineVirtualCamera _goliathVirtualCamera;
        /// <summary>
        /// Only one of the three timelapse objects is active at a time; PlayCutscene enables the
        /// protocol one and PlayVisionGoliath switches to the next two behind black fades.
        /// </summary>
        [SerializeField] GameObject _goliathProtocolTimelapse;
        [SerializeField] float _goliathProtocolTimelapseDuration = 4f;
        [SerializeField] GameObject _goliathTranquilityTimelapse;
        [SerializeField] float _goliathTranquilityTimelapseDuration = 4f;
        [SerializeField] GameObject _goliathAwakeningTimelapse;
        [SerializeField] float _goliathAwakeningTimelaspeDuration = 4f;
        /// <summary>
        /// Enabled one by one at random moments within the first second of the awakening timelapse.
        /// </summary>
        [SerializeField] List<SkeletonAnimation> _goliathEnemyAwakening = new List<SkeletonAnimation>();
        /// <summary>
        /// Total length of each black transition; the fade to black and the fade back each take
        /// half.
        /// </summary>
        [SerializeField] float _goliathFadeBlackDuration = .3f;
        [SerializeField] Animator _goliathNoakAnimator;
        [SerializeField] Animator _goliathStarFieldAnimatior;

        // Ascention after goliath

        [Header("Ascention after goliath")]
        [SerializeField] float _ascentionAfterGoliathTime = 5f;

        // Four's arrival

        [Header("Four's arrival vision")]
        [SerializeField] CinemachineVirtualCamera _fourVirtualCamera;
        /// <summary>
        /// Impulse generated at the moment the capsule reaches its destination.
        /// </summary>
        [SerializeField] CinemachineImpulseSource _fourCinemachineImpulse;
        [SerializeField] SpriteRenderer _fourCapsule;
        [SerializeField] Transform _fourCapsuleDestination;
        [SerializeField] float _fourCapsuleFallTime = 1f;
        [SerializeField] AnimationCurve _fourCapsuleFallCurve = new AnimationCurve();
        [SerializeField] Color _fourCapsuleColor = Color.white;
        [SerializeField] List<ParticleSystem> _fourSmokes = new List<ParticleSystem>();
        /// <summary>
        /// Offset from impact at which the smokes play; with a fall time of 1 and -0.5 they start
        /// at 0.5 seconds, before impact.
        /// </summary>
        [SerializeField] float _delayFourSmokesOnImpact = -.5f;
        [SerializeField] Transform _fourHologram;
        [SerializeField] Animator _fourHunterAnimator;
        [SerializeField] float _fourHologramTimeScale = .2f;
        [SerializeField] float _fourCapsuleSwitchTime = 1f;
        /// <summary>
        /// Absolute time in the sequence at which the hologram scale and capsule color tweens
        /// start; with 3.5 and a fall of 1 that is 2.5 seconds after impact.
        /// </summary>
        [SerializeField] float _fourHologramDelayAfterFall = 3.5f;
        [SerializeField] float _fourTimeAfterHologram = 5f;
        Sequence _fourSequence;
        /// <summary>
        /// Inspector toggle: Update clears it and replays the Four vision from a reset state.
        /// </summary>
        [SerializeField] bool _fourVisionDebugging;
        Coroutine _fourVisionCoroutine;
        /// <summary>
        /// Captured in Initialization and restored by ResetVisionFour.
        /// </summary>
        Vector3 _fourCapsuleInitialPosition;

        // Ascention after Four's arrival

        [Header("Ascention after Four's arrival vision")]
        [SerializeField] float _ascentionAfterFourTime = 5f;

        // 4, 5 and 6 Deaths

        [Header("Four, Five and Six deaths")]
        [SerializeField] CinemachineVirtualCamera _fourFiveSixDeathsVirtualCamera;
        [SerializeField] SpriteRenderer _fourFiveSixDeathsSpriteOfFour;
        [SerializeField] SpriteRenderer _fourFiveSixDeathsSpriteOfSix;
        /// <summary>
        /// With min and max flash time both 0.25, every flash lasts 0.25 seconds whatever the curve
        /// returns.
        /// </summary>
        [SerializeField] float _fourFiveSizDeathsFlickerTime = 4f;
        [SerializeField] float _fourFiveSizDeathsFlickerMinFlashTime = .25f;
        [SerializeField] float _fourFiveSizDeathsFlickerMaxFlashTime = .25f;
        [SerializeField] DarkLightSpawnerV2 _fourFiveSixDarkLightSpawner;
        /// <summary>
        /// Wait after the agent is activated before flickering back to the main camera.
        /// </summary>
        [SerializeField] float _fourFiveSixDarkLightDelay = 3f;

        // Last ascention

        [Header("Last ascention")]
        [SerializeField] CinemachineVirtualCamera _lastAscentionFinalCamera;
        /// <summary>
        /// The character is teleported to the jump position once the fade to white completes, then
        /// rises until reaching the final position's height.
        /// </summary>
        [SerializeField] Transform _lastAscentionSevenJumpPosition;
        [SerializeField] Transform _lastAscentionSevenFinalPosition;
        [SerializeField] float _lastAscentionTime = 5f;
        [SerializeField] float _lastAscentionFadeOutTime = 2f;
        [SerializeField] Transform _lastAscentionGroundL;
        [SerializeField] Transform _lastAscentionGroundR;
        /// <summary>
        /// Each ground piece moves this far toward the other: the left one by plus this amount on
        /// x, the right one by minus.
        /// </summary>
        [SerializeField] float _lastAscentionGroudShiftX = 6f;
        [SerializeField] float _lastAscentionCloseGroundTime = 1f;
        Sequence _lastAscentionSequence;
        /// <summary>
        /// Set only in PlayLastAscention, where it ends the ManageMainCamera loop.
        /// </summary>
        bool _stopManageCamera;

        // Sounds

        [Header("Sounds")]
        [EventRef]
        public string _cutsceneSound = "";

        // Animations

        AnimationStructs.AnimationRequest _teleportAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.Teleport, false, 0, 1f, .2f, 1f, false, false);
        /// <summary>
        /// Queued on animation layer 0 after the teleport request in PlayCutscene.
        /// </summary>
        AnimationStructs.AnimationRequest _teleportIdleAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.TeleportingIdle, true, 0, 1, .2f, 1f, true, false);
        
        /// <summary>
        /// Recorded on each trigger entry; ManageMainCamera measures height gained and interpolates
        /// the lens size from these values.
        /// </summary>
        Vector3 _mainCameraInitialPosition;
        float _mainCameraInitialSize;

        /// <summary>
        /// Calls the base setup first, then stores the capsule position that ResetVisionFour
        /// restores.
        /// </summary>
        protected override void Initialization()
        {
            base.Initialization();
            InitializeVisionFour();
        }

        /// <summary>
        /// Debug path for the Four vision: stops any previous replay and resets the capsule and
        /// smokes before starting again, so replays start from the same state.
        /// </summary>
        void Update()
        {
            if (_fourVisionDebugging)
            {
                _fourVisionDebugging = false;
                if (_fourVisionCoroutine != null) StopCoroutine(_fourVisionCoroutine);
                ResetVisionFour();
                _fourVisionCoroutine = StartCoroutine(PlayVisionFour());
            }
        }

        /// <summary>
        /// Starts only for the playable layer while the element is not Active, capturing the camera
        /// baseline before the cutscene so zoom is measured from this point.
        /// </summary>
        void OnTriggerEnter2D(Collider2D collision)
        {
            if (collision.gameObject.layer == GameLayersAndTags.L_PLAYABLE_CHARACTER && !Active)
            {
                if (_cutsceneCoroutine != null) StopCoroutine(_cutsceneCoroutine);
                _mainCameraInitialPosition = _mainCamera.transform.position;
                _mainCameraInitialSize = _mainCamera.m_Lens.OrthographicSize;
                _seven = collision.gameObject.GetComponent<Character>();
                _cutsceneCoroutine = StartCoroutine(PlayCutscene());
            }
        }

        /// <summary>
        /// Drives the whole cutscene in order; each phase is awaited, so a phase that never ends
        /// holds back every later step.
        /// </summary>
        IEnumerator PlayCutscene()
        {
            // Wait for Seven not to be in falling state, not in jumping state 

            while(_seven.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Falling || _seven.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Jumping)
            {
                // Polls once per frame until the character is neither falling nor jumping, so the
                // scripted rise does not begin in those states.
                yield return new WaitForEndOfFrame();
            }

            // Set seven to script mode, deactivate his inputs

            yield return ChangeSevenMode(CharacterStatus.CharacterModes.Script);

            UIEvents.CutsceneStart.Trigger();

            // Play animation teleport 

            _seven.NextAnimationDictionary[0].Clear();
            // The queue is cleared first so earlier requests do not play before the teleport and
            // its idle loop.
            _seven.NextAnimationDictionary[0].Add(_teleportAnimationRequest);
            _seven.NextAnimationDictionary[0].Add(_teleportIdleAnimationRequest);

            _goliathProtocolTimelapse.SetActive(true);
            _goliathTranquilityTimelapse.SetActive(false);
            _goliathAwakeningTimelapse.SetActive(false);
            RuntimeManager.PlayOneShot(_cutsceneSound, Vector3.zero);

            // Start ascention coroutine + flikering camera before the end

            GameEvents.StopFollowingTargetOnCamera.Trigger();
            // Not awaited: it runs beside all phases until _stopManageCamera is set.
            StartCoroutine(ManageMainCamera());
            yield return PlayFirstAscention();

            // Vision Goliath

            yield return PlayVisionGoliath();

            // Ascention after goliath

            yield return PlayAscentionAfterGoliath();

            // Play vision four

            yield return PlayVisionFour();

            // Ascention after four

            yield return PlayAscentionAfterFour();

            // Enemies 4 5 & 6 Deaths

            yield return PlayVisionFourFiveSixDeaths();

            // Last Ascention Final

            yield return PlayLastAscention();

            // Disabled only once the final ascension and mode change have finished.
            _saveTrigger.enabled = false;
            UIEvents.CutsceneEnd.Trigger();

            yield return null;
        }

        /// <summary>
        /// Re-requests the mode every frame until the character reports it, so it never finishes if
        /// the character never takes that mode.
        /// </summary>
        IEnumerator ChangeSevenMode(CharacterStatus.CharacterModes mode)
        {
            while (_seven.CharacterMode.CurrentState != mode)
            {
                _seven.NextCharacterMode = mode;
                yield return new WaitForEndOfFrame();
            }

            yield return null;
        }

        /// <summary>
        /// Camera height only ratchets upward, following the character when it is higher; the lens
        /// size is then derived from height gained, checked once per frame until stopped.
        /// </summary>
        IEnumerator ManageMainCamera()
        {
            while (!_stopManageCamera)
            {
                // Main camera goes up with seven, but don't goes down

                if(_seven.transform.position.y > _mainCamera.transform.position.y) _mainCamera.transform.position = _mainCamera.transform.position.SetY(_seven.transform.position.y);

                // Then zoom the camera out progressively until a certain height is reached

                if(_mainCamera.transform.position.y - _mainCameraInitialPosition.y < _heightFullZoomOut)
                {
                    // With an initial size of 20, max 60 and full zoom height 10, a camera 2.5
                    // units up gives a ratio of 0.25 and a size of 20 + 0.25 × 40 = 30.
                    _mainCamera.m_Lens.OrthographicSize = Mathf.Lerp(_mainCameraInitialSize, _mainCameraMaxSize, (_mainCamera.transform.position.y - _mainCameraInitialPosition.y) / _heightFullZoomOut);
                }
                else if(_mainCamera.m_Lens.OrthographicSize != _mainCameraMaxSize)
                {
                    // Past the full zoom height the size is snapped once to the maximum and left
                    // there.
                    _mainCamera.m_Lens.OrthographicSize = _mainCameraMaxSize;
                }

                yield return new WaitForEndOfFrame();
            }

            yield return null;
        }

        /// <summary>
        /// Note the parameter order: maxFlashTime comes before minFlashTime, and every caller
        /// passes them in that order.
        /// </summary>
        IEnumerator PlayFlickerEffects(CinemachineVirtualCamera newCamera, float flickerTime, float maxFlashTime, float minFlashTime)
        {
            // Get the actual camera that is active

            ICinemachineCamera actualCamera = CameraManager.Instance.CameraMain.GetComponent<CinemachineBrain>().ActiveVirtualCamera;

            // Init parameters for the flicking

            float timerFlicker = 0f;
            float timerFlash = 0f;
            // Flash length runs inverted along the curve: a curve value of 0 gives maxFlashTime
            // and 1 gives minFlashTime. With 0.03 and 0.07, a value of 0.5 gives 0.07 - 0.5 *
            // 0.04 = 0.05.
            float flashTime = maxFlashTime - _flashTimeCurve.Evaluate(timerFlicker / flickerTime) * (maxFlashTime - minFlashTime);

            // Update the flicking

            while (timerFlicker < flickerTime)
            {
                timerFlash += Time.deltaTime;
                timerFlicker += Time.deltaTime;

                // Each time a flash length elapses, the view swaps between the two cameras.
                if (timerFlash > flashTime)
                {
                    // The swap direction is chosen from the old camera's priority, so the two
                    // cameras always hold opposite priorities.
                    if(actualCamera.Priority == CameraPriorityConstants.ACTIVE)
                    {
                        actualCamera.Priority = CameraPriorityConstants.DISABLED;
                        newCamera.Priority = CameraPriorityConstants.ACTIVE;
                    }
                    else
                    {
                        actualCamera.Priority = CameraPriorityConstants.ACTIVE;
                        newCamera.Priority = CameraPriorityConstants.DISABLED;
                    }
                    timerFlash = 0;
                    // Recomputed after every swap from overall progress, so flash length follows
                    // the curve across the flicker.
                    flashTime = maxFlashTime - _flashTimeCurve.Evaluate(timerFlicker / flickerTime) * (maxFlashTime - minFlashTime);
                }

                yield return new WaitForEndOfFrame();
            }

            // Restore parameters

            actualCamera.Priority = CameraPriorityConstants.DISABLED;
            newCamera.Priority = CameraPriorityConstants.ACTIVE;

            yield return null;
        }

        /// <summary>
        /// Starts one core pulse: a ripple on the post-process volume and an alpha pulse on each
        /// core sprite, all in one DOTween sequence.
        /// </summary>
        void EmitCoreImpulse()
        {
            // Ripple Postprocessing

            RippleEffect _rippleEffect = null;

            _ppRippleVolume.weight = _ppRippleWeight;

            // Killed without completing, so the old sequence's OnComplete does not reset the
            // volume weight set just above.
            if (_coreSpriteSequence != null) _coreSpriteSequence.Kill(false);

            _coreSpriteSequence = DOTween.Sequence();

            // If the profile has no RippleEffect, _rippleEffect stays null and the ripple tween
            // setter has nothing to write to.
            _ppRippleVolume.profile.TryGetSettings<RippleEffect>(out _rippleEffect);

            // The getter always returns 0, so each ripple starts from 0, rises to _ppRippleAmount
            // in half the impulse time, and yoyos back to 0.
            _coreSpriteSequence.Insert(_ppRippleImpulseDelay, DOTween.To(() => 0, x => _rippleEffect.Amount.value = x, _ppRippleAmount, _ppRippleImpulseTime / 2)
                .SetLoops(2, LoopType.Yoyo));

            // Core Impulse & Fade

            for (int i = 0; i < _coreSprites.Count; i++)
            {
                // Copy of the loop index for use inside the sequence.
                var j = i;

                // Each sprite is reset to its minimum alpha first, so every pulse starts from the
                // same level even if a killed pulse left it mid-fade.
                _coreSprites[j].Sprite.SetAlpha(_coreSprites[j].MinAlpha / 255);

                // MaxAlpha is stored on a 0–255 scale and DOFade expects 0–1, hence the division.
                // MinAlpha is scaled the same way for SetAlpha.
                _coreSpriteSequence.Insert(0, _coreSprites[j].Sprite.DOFade(_coreSprites[j].MaxAlpha / 255, _coreSpritesImpulseTime / 2)
                    .SetEase(_coreSpriteImpulseCurve)
                    .SetLoops(2, LoopType.Yoyo));
            }

            // Runs once the longest tween ends, turning the ripple volume off until the next
            // impulse.
            _coreSpriteSequence.OnComplete(() =>
            {
                _ppRippleVolume.weight = 0f;
            });

            _coreSpriteSequence.Play();
        } 

        /// <summary>
        /// First rise: speed eases in along the curve, core impulses fire on their timer, and a
        /// flicker toward the Goliath camera starts near the end.
        /// </summary>
        IEnumerator PlayFirstAscention()
        {
            // Move Seven until _ascentionTime is reach

            bool firstImpulse = true;

            float sevenVelocity = 0f;

            float timer = 0f;
            float timerImpulse = 0f;
            
            Coroutine _flickerCoroutine = null;

            while (timer < _firstAscentionTime)
            {
                // Velocity Management

                if(timer < _accelerationTime)
                {
                    // With an acceleration time of 4, at 2 seconds the speed is the curve's value
                    // at 0.5 times _sevenVelocity.
                    sevenVelocity = _ascentionVelocityCurve.Evaluate(timer / _accelerationTime) * _sevenVelocity;
                }
                else if (sevenVelocity != _sevenVelocity)
                {
                    sevenVelocity = _sevenVelocity;
                }

                // Ascention Management

                _seven.transform.position += Vector3.up * sevenVelocity * Time.deltaTime;
                timer += Time.deltaTime;
                timerImpulse += Time.deltaTime;

                // Flick effect before the end

                if (_flickerCoroutine == null && timer > _firstAscentionTime - _flickerTime)
                {
                    _flickerCoroutine = StartCoroutine(PlayFlickerEffects(_goliathVirtualCamera, _flickerTime, _maxFlashTime, _minFlashTime)); 
                }

                // Impulse Management

                if (firstImpulse && timerImpulse > _coreSpriteDelayFirstImpulse)
                {
                    timerImpulse = 0f;
                    firstImpulse = false;
                    EmitCoreImpulse();
                }
                else if(!firstImpulse && timerImpulse > _coreSpriteTimeBetweenImpulses + _coreSpritesImpulseTime)
                {
                    timerImpulse = 0f;
                    EmitCoreImpulse();
                }

                yield return new WaitForEndOfFrame();
            }

            yield return null;
        }

        /// <summary>
        /// Constant-speed rise with the same impulse timing, ending with a flicker that hands the
        /// view to the Four camera.
        /// </summary>
        IEnumerator PlayAscentionAfterGoliath()
        {
            // Play Core impulse with Ploop and HFALs

            bool firstImpulse = true;
            
            float timerImpulse = 0f;
            float timer = 0f;

            Coroutine _flickerCoroutine = null;

            while (timer < _ascentionAfterGoliathTime)
            {
                // Ascention

                _seven.transform.position += Vector3.up * _sevenVelocity * Time.deltaTime;
                timer += Time.deltaTime;
                timerImpulse += Time.deltaTime;

                // Flick effects

                if (_flickerCoroutine == null && timer > _ascentionAfterGoliathTime - _flickerTime)
                {
                    _flickerCoroutine = StartCoroutine(PlayFlickerEffects(_fourVirtualCamera, _flickerTime, _maxFlashTime, _minFlashTime));
                }

                // Impulse Management

                if (firstImpulse && timerImpulse > _coreSpriteDelayFirstImpulse)
                {
                    timerImpulse = 0f;
                    firstImpulse = false;
                    EmitCoreImpulse();
                }
                else if (!firstImpulse && timerImpulse > _coreSpriteTimeBetweenImpulses + _coreSpritesImpulseTime)
                {
                    timerImpulse = 0f;
                    EmitCoreImpulse();
                }

                yield return new WaitForEndOfFrame();
            }
        }

        /// <summary>
        /// Constant-speed rise with impulses and no flicker; its loop length is
        /// _ascentionAfterFourTime minus _flickerTime, so with 5 and 2 it lasts 3 seconds.
        /// </summary>
        IEnumerator PlayAscentionAfterFour()
        {
            // Play Core impulse with Ploop and HFALs

            bool firstImpulse = true;

            float timerImpulse = 0f;
            float timer = 0f;

            while (timer < _ascentionAfterFourTime - _flickerTime)
            {
                // Ascention

                _seven.transform.position += Vector3.up * _sevenVelocity * Time.deltaTime;
                timer += Time.deltaTime;
                timerImpulse += Time.deltaTime;

                // Impulse Management

                if (firstImpulse && timerImpulse > _coreSpriteDelayFirstImpulse)
                {
                    timerImpulse = 0f;
                    firstImpulse = false;
                    EmitCoreImpulse();
                }
                else if (!firstImpulse && timerImpulse > _coreSpriteTimeBetweenImpulses + _coreSpritesImpulseTime)
                {
                    timerImpulse = 0f;
                    EmitCoreImpulse();
                }

                yield return new WaitForEndOfFrame();
            }
        }

        /// <summary>
        /// Final rise: fades to white, teleports the character to the jump spot, switches to the
        /// final camera, rises to the target height, then closes the ground.
        /// </summary>
        IEnumerator PlayLastAscention()
        {
            float timer = 0f;
            bool fadeOut = false;

            while (timer < _lastAscentionTime)
            {
                _seven.transform.position += Vector3.up * _sevenVelocity * Time.deltaTime;
                timer += Time.deltaTime;

                // The fade check follows the yield using the updated timer; with 5 and 2 the fade
                // starts on the first frame the timer passes 3 and runs for the last 2 seconds.
                yield return new WaitForEndOfFrame();

                // Start the camera fade to white

                if(!fadeOut && _lastAscentionTime - timer < _lastAscentionFadeOutTime)
                {
                    UIEvents.CameraFadeEvent.Trigger(UIEvents.UIEventTypes.FadeToColor, Color.white, _lastAscentionFadeOutTime);
                    fadeOut = true;
                }
            }

            // Deactivate Follow mode camera and activate the _lastAscentionFinalCamera, teleport the player at the right spot from where it will go down

            if(_seven.GetEquipment() is DriveGunEquipment)
            {
                ((DriveGunEquipment)_seven.GetEquipment()).TeleportCompanionWithCharacter(_lastAscentionSevenJumpPosition.position);
            }

            _seven.transform.position = _lastAscentionSevenJumpPosition.position;

            // Start camera fade from white

            UIEvents.CameraFadeEvent.Trigger(UIEvents.UIEventTypes.FadeFromColor, Color.white, _lastAscentionFadeOutTime);
            // ManageMainCamera is stopped before the final camera takes over, so it no longer
            // moves or zooms the main camera.
            _stopManageCamera = true;
            // The camera live at this moment is lowered so _lastAscentionFinalCamera, raised next,
            // becomes the active one.
            CameraManager.Instance.CameraMain.GetComponent<CinemachineBrain>().ActiveVirtualCamera.Priority = CameraPriorityConstants.DISABLED;
            _lastAscentionFinalCamera.Priority = CameraPriorityConstants.ACTIVE;
            GameEvents.StartFollowingTargetOnCamera.Trigger();

            // Move up to the final position

            while (_seven.transform.position.y < _lastAscentionSevenFinalPosition.position.y)
            {
                _seven.transform.position += Vector3.up * _sevenVelocity * Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }

            // move the ground to create the new level shape

            // Kill the last tween if it is still running

            if (_lastAscentionSequence != null) _lastAscentionSequence.Kill(false);

            // Create a new sequence

            _lastAscentionSequence = DOTween.Sequence();

            // Target x positions are read when the sequence is built, so each piece moves by
            // exactly the shift from where it stands now.
            _lastAscentionSequence.Insert(0, _lastAscentionGroundL.DOMoveX(_lastAscentionGroundL.transform.position.x + _lastAscentionGroudShiftX, _lastAscentionCloseGroundTime));
            _lastAscentionSequence.Insert(0, _lastAscentionGroundR.DOMoveX(_lastAscentionGroundR.transform.position.x - _lastAscentionGroudShiftX, _lastAscentionCloseGroundTime));

            // Play the sequence and wait for completion

            _lastAscentionSequence.Play();
            yield return _lastAscentionSequence.WaitForCompletion();
            // The character returns to normal mode only after the ground has closed.
            yield return ChangeSevenMode(CharacterStatus.CharacterModes.Normal);
        }

        #region Goliath

        /// <summary>
        /// Plays three timelapses in order, separated by black fades, and ends with a flicker back
        /// to the main camera.
        /// </summary>
        IEnumerator PlayVisionGoliath()
        {
            // Noak's arrival

            _goliathNoakAnimator.SetTrigger("Activation");
            // The protocol timelapse plays for its full duration before the first fade.
            yield return new WaitForSeconds(_goliathProtocolTimelapseDuration);

            // Transition

            UIEvents.CameraFadeEvent.Trigger(UIEvents.UIEventTypes.FadeToColor, Color.black, _goliathFadeBlackDuration / 2f);
            // Timelapses are swapped only after the fade to black has completed, so the swap stays
            // hidden.
            yield return new WaitForSeconds(_goliathFadeBlackDuration / 2f);
            _goliathProtocolTimelapse.SetActive(false);
            _goliathTranquilityTimelapse.SetActive(true);
            UIEvents.CameraFadeEvent.Trigger(UIEvents.UIEventTypes.FadeFromColor, Color.black, _goliathFadeBlackDuration / 2f);
            yield return new WaitForSeconds(_goliathFadeBlackDuration / 2f);
            yield return new WaitForEndOfFrame();

            // Starfield animation

            _goliathStarFieldAnimatior.SetTrigger("Activation");
            yield return new WaitForSeconds(_goliathTranquilityTimelapseDuration);

            // Transition

            UIEvents.CameraFadeEvent.Trigger(UIEvents.UIEventTypes.FadeToColor, Color.black, _goliathFadeBlackDuration / 2f);
            yield return new WaitForSeconds(_goliathFadeBlackDuration / 2f);
            _goliathTranquilityTimelapse.SetActive(false);
            _goliathAwakeningTimelapse.SetActive(true);

            // Goliath enemies awakening + banana peel

            Sequence _seqAwakeningEnemies = DOTween.Sequence();

            for (int i = 0; i < _goliathEnemyAwakening.Count; i++)
            {
                var j = i;

                // Each enemy animation is enabled at a random time between 0 and 1 second into the
                // sequence.
                _seqAwakeningEnemies.InsertCallback(Random.Range(0f, 1f), () =>
                {
                    _goliathEnemyAwakening[j].enabled = true;
                });
            }

            _seqAwakeningEnemies.Play();

            // Waits one frame after starting the sequence before fading back in from black.
            yield return new WaitForEndOfFrame();

            UIEvents.CameraFadeEvent.Trigger(UIEvents.UIEventTypes.FadeFromColor, Color.black, _goliathFadeBlackDuration / 2f);
            yield return new WaitForSeconds(_goliathFadeBlackDuration / 2f);

            // Wait for end of timelapse

            yield return new WaitForSeconds(_goliathAwakeningTimelaspeDuration);

            // Timelapse flick

            yield return StartCoroutine(PlayFlickerEffects(_mainCamera, _flickerTime, _maxFlashTime, _minFlashTime));

            yield return null;
        }
        #endregion

        #region Vision 4

        /// <summary>
        /// Drops the capsule onto its destination with smoke and a camera impulse, then grows the
        /// hologram and recolors the capsule before flickering back to the main camera.
        /// </summary>
        IEnumerator PlayVisionFour()
        {
            // Stop by security the last sequence played

            if (_fourSequence != null) _fourSequence.Kill(false);

            // Hunter teleportation animation

            _fourHunterAnimator.SetTrigger("Activation");

            // Create and play tween sequence for the capsule

            _fourCapsule.color = Color.black;

            _fourSequence = DOTween.Sequence();

            _fourSequence.Insert(0, _fourCapsule.transform.DOMove(_fourCapsuleDestination.position, _fourCapsuleFallTime).SetEase(_fourCapsuleFallCurve));

            for(int i = 0; i < _fourSmokes.Count; i++)
            {
                // Each smoke system is scheduled separately, all at the same time relative to
                // impact.
                _fourSequence.InsertCallback(_fourCapsuleFallTime + _delayFourSmokesOnImpact, _fourSmokes[i].Play);
            }

            _fourSequence.InsertCallback(_fourCapsuleFallTime, _fourCinemachineImpulse.GenerateImpulse);
            _fourSequence.Insert(_fourHologramDelayAfterFall, _fourHologram.DOScaleX(1, _fourHologramTimeScale));
            _fourSequence.Insert(_fourHologramDelayAfterFall, _fourCapsule.DOColor(_fourCapsuleColor, _fourCapsuleSwitchTime));

            _fourSequence.Play();

            // The sequence lasts until its latest tween ends, usually the hologram or color tween
            // starting at _fourHologramDelayAfterFall.
            yield return _fourSequence.WaitForCompletion();

            // After completion, wait before camera flick

            yield return new WaitForSeconds(_fourTimeAfterHologram);

            // Timelapse flick
            yield return StartCoroutine(PlayFlickerEffects(_mainCamera, _flickerTime, _maxFlashTime, _minFlashTime));

            yield return null;
        }

        void InitializeVisionFour()
        {
            _fourCapsuleInitialPosition = _fourCapsule.transform.position;
        }

        /// <summary>
        /// Restores the capsule's start position and stops the smokes so the debug path in Update
        /// can replay the vision.
        /// </summary>
        void ResetVisionFour()
        {
            _fourCapsule.transform.position = _fourCapsuleInitialPosition;

            foreach (ParticleSystem smoke in _fourSmokes)
            {
                smoke.Stop();
            }
        }
        #endregion

        /// <summary>
        /// Shows the deaths vision while flickering to its camera, swaps which sprite is shown
        /// partway through, then triggers a dark light agent and flickers back to the main camera.
        /// </summary>
        IEnumerator PlayVisionFourFiveSixDeaths()
        {
            float timer = 0;
            _fourFiveSixDeathsSpriteOfFour.enabled = true;
            _fourFiveSixDeathsSpriteOfSix.enabled = false;

            // Not awaited: the flicker runs on its own timer beside the loop below, which lasts
            // just as long.
            StartCoroutine(PlayFlickerEffects(_fourFiveSixDeathsVirtualCamera, _fourFiveSizDeathsFlickerTime, _fourFiveSizDeathsFlickerMaxFlashTime, _fourFiveSizDeathsFlickerMinFlashTime));

            while(timer < _fourFiveSizDeathsFlickerTime)
            {
                timer += Time.deltaTime;

                // The sprite swap happens once, past the halfway point, on a frame when the deaths
                // camera is disabled, so it occurs while the flicker shows the other camera.
                if(timer > _fourFiveSizDeathsFlickerTime / 2 && _fourFiveSixDeathsVirtualCamera.Priority == CameraPriorityConstants.DISABLED && _fourFiveSixDeathsSpriteOfFour.enabled)
                {
                    _fourFiveSixDeathsSpriteOfFour.enabled = false;
                    _fourFiveSixDeathsSpriteOfSix.enabled = true;
                }

                yield return new WaitForEndOfFrame();
            }

            // Both sprites are hidden once the flicker ends.
            _fourFiveSixDeathsSpriteOfFour.enabled = false;
            _fourFiveSixDeathsSpriteOfSix.enabled = false;

            // GetComponentInChildren finds the first agent under the spawner, and only that agent
            // is activated.
            _fourFiveSixDarkLightSpawner.GetComponentInChildren<DarkLightAgentV2>().Activate();

            yield return new WaitForSeconds(_fourFiveSixDarkLightDelay);

            yield return StartCoroutine(PlayFlickerEffects(_mainCamera, _flickerTime, _maxFlashTime, _minFlashTime));

            // The extra wait runs after the flicker has already ended.
            yield return new WaitForSeconds(_flickerTime);

            yield return null;
        }

        /// <summary>
        /// Alpha bounds for one core sprite, kept on a 0 to 255 scale and divided by 255 in
        /// EmitCoreImpulse.
        /// </summary>
        [System.Serializable]
        public struct CorePulseSprite
        {
            public SpriteRenderer Sprite;
            [Range(0, 255)]
            public float MinAlpha;
            [Range(0, 255)]
            public float MaxAlpha;
        }
    }
}
