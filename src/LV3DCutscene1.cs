/*
 * Plays a scripted cutscene when the playable character enters a trigger. It waits for the
 * character to pass two marker positions, then drives post-processing weight tweens, FMOD audio,
 * controller vibration, character mode and animation queues, and flickers two groups of scene
 * objects against each other. LateInitialization collects renderers, lights, particle systems and
 * animators under the old and new container objects and hides the old group. The PlayCutscene
 * coroutine then toggles the two groups through the Activate and Deactivate helpers. ResetElement
 * stops that coroutine and its tweens and restores the colliders and visible groups, so the
 * cutscene can run again.
 */
namespace SelveRa.EvbeLia
{
    using System.Collections;
    using System.Collections.Generic;
    using DG.Tweening;
    using FMOD.Studio;
    using FMODUnity;
    using Unity.Collections;
    using UnityEngine;
    using UnityEngine.Experimental.Rendering.Universal;
    using UnityEngine.Rendering.PostProcessing;

    /*
        DISCO ACTION
    */
    public class LV3DCutscene1 : InteractiveElement
    {
        // PROPERTIES

        #region --VARIABLES--
        [Header("General")]
        [SerializeField]
        private Collider2D _triggerCollider = null!;
        /// <summary>
        /// Enabled only from the end of the headache animation until the closing flicker finishes.
        /// </summary>
        [SerializeField]
        private Collider2D _walkZoneCollider = null!;
        /// <summary>
        /// Enabled for one second after the cutscene ends, then disabled again.
        /// </summary>
        [SerializeField]
        private Collider2D _saveCollider = null!;
        [Space]
        [SerializeField]
        private Transform _preGlitchPosition = null!;
        [SerializeField]
        private Transform _playCutscenePosition = null!;
        [SerializeField]
        [Range(0f, 10f)]
        private float _delayHeadacheEndAniamation = 2f;
        [SerializeField]
        [Range(0f, 30f)]
        private float _walkTime = 10f;

        [Header("Post Processing")]
        #pragma warning disable CS8618
        [SerializeField]
        private PostProcessVolume _ppVolume;
        #pragma warning restore CS8618
        /// <summary>
        /// Only the most recently started post-processing tween is stored, so ResetElement kills
        /// that one.
        /// </summary>
        private Tween? _ppTween;
        [Space]
        [SerializeField]
        [Range(0f,5f)]
        private float _ppPreGlitchDuration = 1f;
        [SerializeField]
        [Range(0f,1f)]
        private float _ppPreGlitchMaxvalue = 0.5f;
        [Space]
        [SerializeField]
        [Range(0f,5f)]
        private float _ppStartDelay = 0.5f;
        [SerializeField]
        [Range(0f,10f)]
        private float _ppStartDuration = 1f;
        [SerializeField]
        [Range(0f,1f)]
        private float _ppStartMaxValue = 1f;
        /// <summary>
        /// Shapes the main tween from 0 to _ppStartMaxValue over _ppStartDuration; when it
        /// completes the weight is snapped to 0 whatever the curve's end value.
        /// </summary>
        [SerializeField]
        private AnimationCurve _ppStartCurve = new AnimationCurve();
        [Space]
        [SerializeField]
        [Range(0f,5f)]
        private float _ppEndDuration = 2f;
        /// <summary>
        /// Also used as the length of the closing vibration wave; like the pre-glitch tween it is
        /// split into two yoyo halves.
        /// </summary>
        [SerializeField]
        [Range(0f,1f)]
        private float _ppEndMaxValue = 1f;
        [SerializeField]
        private AnimationCurve _ppEndCurve = new AnimationCurve();

        [Header("Flicker old stuff")]
        [SerializeField]
        private List<GameObject> _flickerOldStuffContainers = new List<GameObject>();
        /// <summary>
        /// Component caches for each group, rebuilt in LateInitialization and iterated by the
        /// Activate and Deactivate helpers.
        /// </summary>
        private List<SpriteRenderer> _flickerOldStuffSprites = new List<SpriteRenderer>();
        private List<MeshRenderer> _flickerOldStuffMeshes = new List<MeshRenderer>();
        private List<Light2D> _flickerOldStuffLights = new List<Light2D>();
        private List<ParticleSystem> _flickerOldStuffParticles = new List<ParticleSystem>();
        private List<Animator> _flickerOldStuffAnimators = new List<Animator>();
        [SerializeField]
        private List<GameObject> _flickerNewStuffContainers = new List<GameObject>();
        private List<SpriteRenderer> _flickerNewStuffSprites = new List<SpriteRenderer>();
        private List<MeshRenderer> _flickerNewStuffMeshes = new List<MeshRenderer>();
        private List<Light2D> _flickerNewStuffLights = new List<Light2D>();
        private List<ParticleSystem> _flickerNewStuffParticles = new List<ParticleSystem>();
        private List<Animator> _flickerNewStuffAnimators = new List<Animator>();
        [FMODUnity.EventRef]
        public string _discoMusicToFlicker = "";
        [FMODUnity.EventRef]
        public string _preStartAudio = "";
        [Space]
        [SerializeField]
        [Range(0f,5f)]
        private float _flickerOldStuffDelay = 0f;
        [SerializeField]
        [Range(0f,5f)]
        private float _flickerOldStuffFlashDuration = 0.3f;
        [SerializeField]
        [Range(0f,2f)]
        private float _flickerOldStuffStartTimeBetweenFlashes = 0.3f;
        [SerializeField]
        [Range(0f,10f)]
        private float _flickerOldStuffStartDuration = 5f;
        [SerializeField]
        private AnimationCurve _flickerOldStuffCurveStart = new AnimationCurve();
        /// <summary>
        /// True while the old group is shown during a flicker loop; each loop sets its starting
        /// value explicitly.
        /// </summary>
        private bool _flickerOldStuffActive = false;
        /// <summary>
        /// Current gap between flashes, rewritten by _flickerOldStuffTween each update and read by
        /// the first flicker loop.
        /// </summary>
        private float _flickerOldStuffTimeBetweenFlashes = 0.3f;
        [Space]
        [SerializeField]
        [Range(0f,5f)]
        private float _flickerOldStuffEndDuration = 1f;
        [SerializeField]
        [Range(0f,2f)]
        private float _flickerOldStuffTimeBetweenFlashesEndCutscene = 0.2f;
        /// <summary>
        /// Stored so ResetElement can kill the gap tween if the cutscene is interrupted.
        /// </summary>
        private Tween? _flickerOldStuffTween;

        // Set Headache animation into seven
        private AnimationStructs.AnimationRequest _headacheStartAnimationRequest = new AnimationStructs.AnimationRequest(
            animationState:             CharacterStatus.CharacterAnimationStates.HeadacheStart,
            loop:                       false,
            delay:                      0f,
            alphaOverride:              1f,
            mixTime:                    0.2f,
            timeScale:                  1f,
            add:                        false,
            clearOnEnd:                 false);

        /// <summary>
        /// Queued right after the HeadacheStart request on the base track; it differs from it by
        /// looping and by having add set.
        /// </summary>
        private AnimationStructs.AnimationRequest _headacheIdleAnimationRequest = new AnimationStructs.AnimationRequest(
            animationState:             CharacterStatus.CharacterAnimationStates.HeadacheIdle,
            loop:                       true,
            delay:                      0f,
            alphaOverride:              1f,
            mixTime:                    0.2f,
            timeScale:                  1f,
            add:                        true,
            clearOnEnd:                 false);
        
        // Set Headache animation into seven
        private AnimationStructs.AnimationRequest _headacheEndAnimationRequest = new AnimationStructs.AnimationRequest(
            animationState:             CharacterStatus.CharacterAnimationStates.HeadacheEnd,
            loop:                       false,
            delay:                      0f,
            alphaOverride:              1f,
            mixTime:                    0.2f,
            timeScale:                  1f,
            add:                        false,
            clearOnEnd:                 false);

        /// <summary>
        /// Sent by SetAndWaitAnimationEnd to any track other than the base track once the awaited
        /// animation has finished.
        /// </summary>
        private AnimationStructs.AnimationRequest _emptyAnimationRequest = new AnimationStructs.AnimationRequest(
            animationState:             CharacterStatus.CharacterAnimationStates.Empty,
            loop:                       false,
            delay:                      0f,
            alphaOverride:              1f,
            mixTime:                    0.2f,
            timeScale:                  1f,
            add:                        true,
            clearOnEnd:                 false);

        /// <summary>
        /// Created in LateInitialization and started in PlayCutscene.
        /// </summary>
        private EventInstance _discoMusicInstance;
        /// <summary>
        /// Taken from the colliding object on trigger entry and cleared in ResetElement;
        /// PlayCutscene and ChangeSevenMode read it without a null check.
        /// </summary>
        private Character? _seven;
        /// <summary>
        /// Handle to the running PlayCutscene, so a new trigger entry or a reset can stop it; it is
        /// set to null shortly before the coroutine ends.
        /// </summary>
        private Coroutine? _cutSceneCoroutine;
        #endregion

        // METHOD
        #region --INTERFACES--
        protected override void LateInitialization()
        {
            base.LateInitialization();

            // Caches are cleared first so that running initialization again does not add each
            // component a second time.
            _flickerOldStuffSprites.Clear();
            _flickerOldStuffLights.Clear();
            _flickerOldStuffParticles.Clear();
            _flickerOldStuffMeshes.Clear();
            _flickerOldStuffAnimators.Clear();
            _flickerNewStuffSprites.Clear();
            _flickerNewStuffLights.Clear();
            _flickerNewStuffParticles.Clear();
            _flickerNewStuffMeshes.Clear();
            _flickerNewStuffAnimators.Clear();

            // Both groups are gathered the same way, from every child of every container,
            // including the container itself.
            foreach (GameObject element in _flickerOldStuffContainers) {
                _flickerOldStuffSprites.AddRange(element.GetComponentsInChildren<SpriteRenderer>());
                _flickerOldStuffLights.AddRange(element.GetComponentsInChildren<Light2D>());
                _flickerOldStuffParticles.AddRange(element.GetComponentsInChildren<ParticleSystem>());
                _flickerOldStuffMeshes.AddRange(element.GetComponentsInChildren<MeshRenderer>());
                _flickerOldStuffAnimators.AddRange(element.GetComponentsInChildren<Animator>());
            }

            foreach (GameObject element in _flickerNewStuffContainers) {
                _flickerNewStuffSprites.AddRange(element.GetComponentsInChildren<SpriteRenderer>());
                _flickerNewStuffLights.AddRange(element.GetComponentsInChildren<Light2D>());
                _flickerNewStuffParticles.AddRange(element.GetComponentsInChildren<ParticleSystem>());
                _flickerNewStuffMeshes.AddRange(element.GetComponentsInChildren<MeshRenderer>());
                _flickerNewStuffAnimators.AddRange(element.GetComponentsInChildren<Animator>());
            }

            // Hiding the old group makes the new group the visible state before the cutscene
            // starts.
            DeactivateOldStuff();

            _discoMusicInstance = FMODUnity.RuntimeManager.CreateInstance(_discoMusicToFlicker);

        }

        protected override void ResetElement() {
            base.ResetElement();
            
            // Stop coroutine
            if (_cutSceneCoroutine != null) {
                // Stops an unfinished cutscene so its loops no longer toggle objects or colliders.
                StopCoroutine(_cutSceneCoroutine);
            }
            _cutSceneCoroutine = null;

            // Back to the pre-cutscene state: the trigger can start the cutscene again, and
            // walking and saving zones are off.
            _triggerCollider.enabled = true;
            _walkZoneCollider.enabled = false;
            _saveCollider.enabled = false;

            // Kill(false) stops the tweens without jumping to their end values, which is why the
            // weight is zeroed explicitly afterwards.
            _flickerOldStuffTween.Kill(false);
            _ppTween.Kill(false);
            _ppVolume.weight = 0f;

            _seven = null;

            // Restores the same visible group as LateInitialization.
            DeactivateOldStuff();
            ActivateNewStuff();
        }

        private void OnTriggerEnter2D(Collider2D collision)
        {

            // Check if this objec collides with the player and if it is not active to play cutscene
            if (collision.gameObject.layer == GameLayersAndTags.L_PLAYABLE_CHARACTER && Active == false) {
                // Stop coroutine
                if (_cutSceneCoroutine != null) {
                    // While Active is false, each entry restarts the cutscene from the beginning
                    // instead of running two copies.
                    StopCoroutine(_cutSceneCoroutine);
                }

                // Get Character seven
                _seven = collision.gameObject.GetComponent<Character>();

                // Launch actions
                _cutSceneCoroutine = this.StartCoroutine(PlayCutscene());
            }
            
        }

        #endregion

        #region --PRIVATE METHODS--

        private IEnumerator PlayCutscene()
        {
            // Init events

            EventInstance _preStartInstance = FMODUnity.RuntimeManager.CreateInstance(_preStartAudio);

            // The check is only on x, so the wait ends once the character is at or to the right of
            // the marker.
            while (_seven.transform.position.x < _preGlitchPosition.position.x)
            {
                yield return new WaitForEndOfFrame();
            }

            // When seven is already in place, play pre-start sound and post-processing
            _preStartInstance.start();

            // Vibration
            InputDeviceManager.Instance.DeviceFXManager.StartVibrationPulse(
                InputStatus.VibrationPulseType.HighFineImpact,
                InputStatus.VibrationPriority.Cutscene,
                1f
            );
            
            // The getter always returns 0, so each loop runs from 0 to the maximum; with the
            // defaults the weight reaches 0.5 after 0.5 s and returns to 0 after 1 s.
            _ppTween = DOTween.To(
                    () => 0f,
                    x => _ppVolume.weight = x,
                    _ppPreGlitchMaxvalue,
                    _ppPreGlitchDuration / 2
                )
                .SetLoops(2, LoopType.Yoyo);


            // Fetched once and used only for the grounded test below.
            CharacterPhysicsController characterPhysics = _seven.GetComponent<CharacterPhysicsController>();
            // Both conditions must hold on the same frame: at or past the marker and touching
            // ground below.
            while (_seven.transform.position.x < _playCutscenePosition.position.x || !characterPhysics.CollisionInformation.Below)
            {
                yield return new WaitForEndOfFrame();
            }

            // When Seven reaches the cutscene position, start actual cutscene
            Activate();
            UIEvents.CutsceneStart.Trigger();

            // Start disco music
            _discoMusicInstance.start();


            // With the defaults the weight stays put for 0.5 s, follows the curve from 0 to 1 over
            // 1 s, then is set to 0 by OnComplete.
            _ppTween = DOTween.To(
                    () => 0f,
                    x => _ppVolume.weight = x,
                    _ppStartMaxValue,
                    _ppStartDuration
                )
                .SetEase(_ppStartCurve)
                .SetDelay(_ppStartDelay)
                .OnComplete(() => _ppVolume.weight = 0f);
            
            
            // Blocks until the character actually reports the Script mode before animations are
            // queued.
            yield return ChangeSevenMode(CharacterStatus.CharacterModes.Script);

            // Replaces whatever the base track had queued with HeadacheStart followed by the
            // looping HeadacheIdle.
            _seven.NextAnimationDictionary[(int)AnimationConstants.Tracks.BASE].Clear();
            _seven.NextAnimationDictionary[(int)AnimationConstants.Tracks.BASE].Add(_headacheStartAnimationRequest);
            _seven.NextAnimationDictionary[(int)AnimationConstants.Tracks.BASE].Add(_headacheIdleAnimationRequest);

            
            yield return new WaitForSeconds(_flickerOldStuffDelay);

            // Flicker his stuff
            InputDeviceManager.Instance.DeviceFXManager.StartVibrationWave(
                InputStatus.VibrationWaveType.NormalIncrease,
                InputStatus.VibrationPriority.Cutscene,
                _flickerOldStuffStartDuration,
                1f
            );

            // flashTimer measures the current flash or gap, flickerTimer the whole loop; both are
            // frame-time counters.
            float flickerTimer = 0f;
            float flashTimer = 0f;
            _flickerOldStuffActive = false;

            // Makes flashes come closer together over the loop; with the defaults the gap shrinks
            // from 0.3 s to 0 over 5 s along the curve.
            _flickerOldStuffTween = DOTween.To(
                    () => _flickerOldStuffStartTimeBetweenFlashes,
                    x => _flickerOldStuffTimeBetweenFlashes = x,
                    0f,
                    _flickerOldStuffStartDuration
                )
                .SetEase(_flickerOldStuffCurveStart);

            // Each frame at most one switch happens: a hidden old group is shown once the gap is
            // exceeded, a shown one is hidden once the flash duration is exceeded; near the end
            // the gap is about 0, so new-group intervals last only about a frame.
            while (flickerTimer < _flickerOldStuffStartDuration)
            {
                if (_flickerOldStuffActive == false && flashTimer > _flickerOldStuffTimeBetweenFlashes) {
                    _flickerOldStuffActive = true;
                    flashTimer = 0f;
                    ActivateOldStuff();
                    DeactivateNewStuff();

                } else if (_flickerOldStuffActive && flashTimer > _flickerOldStuffFlashDuration) {
                    _flickerOldStuffActive = false;
                    flashTimer = 0f;
                    DeactivateOldStuff();
                    ActivateNewStuff();
                }

                // Timers advance after the check, so the very first frame compares against 0 and
                // never switches.
                flashTimer += Time.deltaTime;
                flickerTimer += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }

            // Force Old Stuff activate to end up with Old Stuff - disco on!
            ActivateOldStuff();
            DeactivateNewStuff();


            // End headache animation with some delay
            yield return new WaitForSeconds(_delayHeadacheEndAniamation);
            // Blocks until HeadacheEnd has started and then played for its duration on the base
            // track.
            yield return SetAndWaitAnimationEnd(
                _seven,
                _headacheEndAnimationRequest,
                AnimationConstants.Tracks.BASE,
                CharacterStatus.CharacterAnimationStates.HeadacheEnd
            );
            // Returns the character to Normal mode so the player regains control.
            yield return ChangeSevenMode(CharacterStatus.CharacterModes.Normal);

            
            // Make player able to walk
            _walkZoneCollider.enabled = true;
            yield return new WaitForSeconds(_walkTime);

            // End Cutscene
            // Flicker ending cutscene
            InputDeviceManager.Instance.DeviceFXManager.StartVibrationWave(
                InputStatus.VibrationWaveType.NormalIncrease,
                InputStatus.VibrationPriority.Cutscene,
                _ppEndDuration,
                1f
            );

            // Same yoyo shape as the pre-glitch tween; with the defaults the weight rises to 1
            // over 1 s and falls over 1 s along _ppEndCurve.
            _ppTween = DOTween.To(
                    () => 0f,
                    x => _ppVolume.weight = x,
                    _ppEndMaxValue,
                    _ppEndDuration / 2
                )
                .SetEase(_ppEndCurve)
                .SetLoops(2, LoopType.Yoyo);

            flickerTimer = 0f;
            flashTimer = 0f;
            // Starts true because the old group is visible here; with the defaults the old group
            // shows for about 0.3 s, the new one for 0.2 s, repeating for 1 s.
            _flickerOldStuffActive = true;

            while (flickerTimer < _flickerOldStuffEndDuration)
            {
                if (_flickerOldStuffActive == false && flashTimer > _flickerOldStuffTimeBetweenFlashesEndCutscene)
                {
                    _flickerOldStuffActive = true;
                    flashTimer = 0f;
                    ActivateOldStuff();
                    DeactivateNewStuff();
                }
                else if (_flickerOldStuffActive && flashTimer > _flickerOldStuffFlashDuration)
                {
                    _flickerOldStuffActive = false;
                    flashTimer = 0f;
                    DeactivateOldStuff();
                    ActivateNewStuff();
                }

                flashTimer += Time.deltaTime;
                flickerTimer += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }

            // Disable old stuff, enable new stuff
            DeactivateOldStuff();
            ActivateNewStuff();

            
            // Change checkpoint position
            _triggerCollider.enabled = false;
            _walkZoneCollider.enabled = false;
            _saveCollider.enabled = true;


            // From here on ResetElement has no handle left to stop the remaining steps.
            _cutSceneCoroutine = null;
            InputDeviceManager.Instance.DeviceFXManager.ResetVibration();

            // End disco
            UIEvents.CutsceneEnd.Trigger();

            // Keeps the save collider enabled for one second.
            yield return new WaitForSeconds(1);

            _saveCollider.enabled = false;
            // Releases this run's pre-start instance; the disco music instance is not touched
            // here.
            _preStartInstance.release();

            yield return null;
        }

        /// <summary>
        /// Requests the mode again every frame until CurrentState matches; if it already matches,
        /// only the final yield happens.
        /// </summary>
        private IEnumerator ChangeSevenMode(CharacterStatus.CharacterModes mode) {
            while (_seven.CharacterMode.CurrentState != mode) {
                _seven.NextCharacterMode = mode;
                yield return new WaitForEndOfFrame();
            }
            yield return null;
        }

        /// <summary>
        /// Replaces the track's queue with the single request and waits, without a timeout, until
        /// the track's current state equals the given state.
        /// </summary>
        private IEnumerator SetAndWaitAnimationStart(Character character, AnimationStructs.AnimationRequest animationRequest, AnimationConstants.Tracks track, CharacterStatus.CharacterAnimationStates animationState) {
            character.NextAnimationDictionary[(int)track].Clear();
            character.NextAnimationDictionary[(int)track].Add(animationRequest);
            while (
                character.CurrentAnimationStateDictionary.ContainsKey((int)track) == false ||
                character.CurrentAnimationStateDictionary[(int)track] != animationState)
            {
                yield return new WaitForEndOfFrame();
            }
            yield return null;
        }

        /// <summary>
        /// Two phases: wait until the given state becomes current on the track, then count frame
        /// time until the animation's duration has passed.
        /// </summary>
        private IEnumerator SetAndWaitAnimationEnd(Character character, AnimationStructs.AnimationRequest animationRequest, AnimationConstants.Tracks track, CharacterStatus.CharacterAnimationStates animationState) {
            float timer = 0f;
            character.NextAnimationDictionary[(int)track].Clear();
            character.NextAnimationDictionary[(int)track].Add(animationRequest);
            while (
                character.CurrentAnimationStateDictionary.ContainsKey((int)track) == false ||
                character.CurrentAnimationStateDictionary[(int)track] != animationState)
            {
                yield return new WaitForEndOfFrame();
            }

            // The second wait also ends early if the track's entries disappear or its state
            // changes to anything else.
            while (
                character.CurrentAnimationDictionary.ContainsKey((int)track) &&
                character.CurrentAnimationStateDictionary.ContainsKey((int)track) &&
                character.CurrentAnimationStateDictionary[(int)track] == animationState &&
                timer < character.CurrentAnimationDictionary[(int)track].Animation.Duration)
            {
                timer = timer + Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }

            // Sets previous animation again for base track
            if (track != AnimationConstants.Tracks.BASE)
            {
                character.NextAnimationDictionary[(int)track].Clear();
                character.NextAnimationDictionary[(int)track].Add(_emptyAnimationRequest);
            }

            yield return null;
        }

        /// <summary>
        /// Shows the old group by enabling renderers, lights and animators and restarting particle
        /// systems.
        /// </summary>
        private void ActivateOldStuff() {
            foreach (SpriteRenderer element in _flickerOldStuffSprites) {
                element.enabled = true;
            }
            foreach (MeshRenderer element in _flickerOldStuffMeshes) {
                element.enabled = true;
            }
            foreach (Light2D element in _flickerOldStuffLights) {
                element.enabled = true;
            }
            foreach (ParticleSystem element in _flickerOldStuffParticles) {
                element.Play();
            }
            foreach (Animator element in _flickerOldStuffAnimators) {
                element.enabled = true;
            }
        }

        /// <summary>
        /// Same steps as ActivateOldStuff, applied to the new group's caches.
        /// </summary>
        private void ActivateNewStuff() {
            foreach (SpriteRenderer element in _flickerNewStuffSprites) {
                element.enabled = true;
            }
            foreach (MeshRenderer element in _flickerNewStuffMeshes) {
                element.enabled = true;
            }
            foreach (Light2D element in _flickerNewStuffLights) {
                element.enabled = true;
            }
            foreach (ParticleSystem element in _flickerNewStuffParticles) {
                element.Play();
            }
            foreach (Animator element in _flickerNewStuffAnimators) {
                element.enabled = true;
            }
        }

        /// <summary>
        /// Animators are disabled first, then renderers and lights; particles stop with
        /// StopEmittingAndClear, including child systems, so no particles stay on screen.
        /// </summary>
        private void DeactivateOldStuff() {
            foreach (Animator element in _flickerOldStuffAnimators) {
                element.enabled = false;
            }
            foreach (SpriteRenderer element in _flickerOldStuffSprites) {
                element.enabled = false;
            }
            foreach (MeshRenderer element in _flickerOldStuffMeshes) {
                element.enabled = false;
            }
            foreach (Light2D element in _flickerOldStuffLights) {
                element.enabled = false;
            }
            foreach (ParticleSystem element in _flickerOldStuffParticles) {
                element.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            }
        }

        /// <summary>
        /// Same steps as DeactivateOldStuff, applied to the new group's caches.
        /// </summary>
        private void DeactivateNewStuff() {
            foreach (Animator element in _flickerNewStuffAnimators) {
                element.enabled = false;
            }
            foreach (SpriteRenderer element in _flickerNewStuffSprites) {
                element.enabled = false;
            }
            foreach (MeshRenderer element in _flickerNewStuffMeshes) {
                element.enabled = false;
            }
            foreach (Light2D element in _flickerNewStuffLights) {
                element.enabled = false;
            }
            foreach (ParticleSystem element in _flickerNewStuffParticles) {
                element.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            }
        }

        #endregion
    }
}
