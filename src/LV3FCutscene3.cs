/*
 * Plays a one-time scripted vision when the playable character walks right past two marker
 * positions. Initialization gathers the renderers, particle systems and animators of a "present"
 * and an "old" set of containers, and PlayCutscene then drives everything in order. It pulses the
 * post-processing weight, puts the character into script mode for the headache animations and
 * flickers between the two sets. It then swaps the videos, hands control back for a walk, flickers
 * back and restores the present set. ResetElement stops the coroutine, kills the latest tweens and
 * restores the same state that Initialization and the end of PlayCutscene leave.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using FMODUnity;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.Video;
using Random = UnityEngine.Random;

namespace SelveRa.EvbeLia
{
    public class LV3FCutscene3 : InteractiveElement
    {
        #region variables

        #region serializable fields

        [Header("General")]
        [SerializeField] private Collider2D _triggerCollider;
        /// <summary>
        /// Enabled only for the walk phase after the headache ends, and disabled again when the end
        /// flicker finishes.
        /// </summary>
        [SerializeField] private Collider2D _walkZoneCollider;
        /// <summary>
        /// Enabled for one second at the very end of the cutscene, then disabled again.
        /// </summary>
        [SerializeField] private Collider2D _saveCollider;
        [Space]
        [SerializeField] private Transform _preGlitchPosition;
        /// <summary>
        /// The character must reach this x and also be grounded before the cutscene proper begins.
        /// </summary>
        [SerializeField] private Transform _playCutscenePosition;
        /// <summary>
        /// Pause between the old set becoming fully visible and the headache end animation being
        /// requested.
        /// </summary>
        [SerializeField] [Range(0f, 10f)] private float _delayHeadacheEndAniamation = 2f;
        [SerializeField] [Range(0f, 30f)] private float _walkTime = 10f;

        [Header("Post Processing")]
        [SerializeField] private PostProcessVolume _ppVolume;
        [Space]
        [SerializeField] [Range(0f, 5f)] private float _ppPreGlitchDuration = 1.0f;
        [SerializeField] [Range(0f, 1f)] private float _ppPreGlitchMaxvalue = 0.5f;
        [Space]
        [SerializeField] [Range(0f, 5f)] private float _ppStartDelay = 0.5f;
        [SerializeField] [Range(0f, 10f)] private float _ppStartDuration = 1.0f;
        [SerializeField] [Range(0f, 1f)] private float _ppStartMaxValue = 1f;
        [SerializeField] private AnimationCurve _ppStartCurve = new AnimationCurve();
        [Space]
        [SerializeField] [Range(0f, 5f)] private float _ppEndDuration = 2f;
        [SerializeField] [Range(0f, 1f)] private float _ppEndMaxValue = 1f;
        [SerializeField] private AnimationCurve _ppEndCurve = new AnimationCurve();
        /// <summary>
        /// Holds only the most recent post-processing tween, so ResetElement can kill it.
        /// </summary>
        private Tween _ppTween;

        /// <summary>
        /// The present video normally plays. The old video replaces it while the old set is shown,
        /// and the present video's time is restored afterwards.
        /// </summary>
        [SerializeField] private VideoPlayer _presentVideoPlayer;
        [SerializeField] private VideoPlayer _oldVideoPlayer;

        [Header("Flicker old stuff")]
        [SerializeField] private List<GameObject> _flickerPresentStuffContainers = new List<GameObject>();
        [SerializeField] private List<GameObject> _flickerOldStuffContainers = new List<GameObject>();
        [Space]
        [SerializeField] [Range(0f, 5f)] private float _flickerOldStuffDelay = 2f;
        [SerializeField] [Range(0f, 5f)] private float _flickerOldStuffFlashDuration = 0.3f;
        /// <summary>
        /// Starting gap between flashes; a tween shrinks it to 0 over the start duration, so
        /// flashes come faster and faster.
        /// </summary>
        [SerializeField] [Range(0f, 2f)] private float _flickerOldStuffStartTimeBetweenFlashes = 0.3f;
        [SerializeField] [Range(0f, 10f)] private float _flickerOldStuffStartDuration = 5f;
        [SerializeField] private AnimationCurve _flickerOldStuffCurveStart = new AnimationCurve();
        [Space]
        [SerializeField] [Range(0f, 5f)] private float _flickerOldStuffEndDuration = 1f;
        [SerializeField] [Range(0f, 2f)] private float _flickerOldStuffTimeBetweenFlashesEndCutscene = 0.2f;

        /// <summary>
        /// FMOD event paths played as one-shots at the pre-glitch, start and end moments.
        /// </summary>
        [EventRef] public string _visionPreStartAudio = "";
        [EventRef] public string _vistionStartAudio = "";
        [EventRef] public string _visionEndAudio = "";

        #endregion serializable fields

        private List<SpriteRenderer> _flickerPresentStuffSprites = new List<SpriteRenderer>();
        private List<ParticleSystem> _flickerPresentStuffParticles = new List<ParticleSystem>();
        private List<SpriteRenderer> _flickerOldStuffSprites = new List<SpriteRenderer>();
        private List<Animator> _flickerOldStuffAnimator = new List<Animator>();
        /// <summary>
        /// True while the old set is shown inside a flicker loop; it decides which timer threshold
        /// applies next.
        /// </summary>
        private bool _flickerOldStuffActive = false;
        /// <summary>
        /// Written by _flickerOldStuffTween and read each frame by the start flicker loop.
        /// </summary>
        private float _flickerOldStuffTimeBetweenFlashes;
        private Tween _flickerOldStuffTween;

        /// <summary>
        /// Start and idle are queued together on track 0 once script mode is reached; the end
        /// request is played through SetAndWaitAnimationEnd.
        /// </summary>
        private AnimationStructs.AnimationRequest _headacheStartAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.HeadacheStart, false, 0f, 1f, 0.2f, 1f, false, false);
        private AnimationStructs.AnimationRequest _headacheIdleAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.HeadacheIdle, true, 0f, 1f, 0.2f, 1f, true, false);
        private AnimationStructs.AnimationRequest _headacheEndAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.HeadacheEnd, false, 0f, 1f, 0.2f, 1f, false, false);
        /// <summary>
        /// Queued on a non-base track after its animation ends, clearing that track.
        /// </summary>
        private AnimationStructs.AnimationRequest _emptyAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.Empty, false, 0f, 1f, 0.2f, 1f, true, false);

        /// <summary>
        /// Character that entered the trigger; PlayCutscene reads its position, physics, mode and
        /// animation queues.
        /// </summary>
        private Character _seven;
        /// <summary>
        /// Null when no cutscene is running; used to stop a running one before restarting or
        /// resetting.
        /// </summary>
        private Coroutine _cutSceneCoroutine;

        #endregion variables

        #region class inherited functions

        protected override void Initialization()
        {
            base.Initialization();

            // Cleared first so a repeated Initialization does not add duplicate entries.
            _flickerPresentStuffSprites.Clear();
            _flickerPresentStuffParticles.Clear();
            _flickerOldStuffSprites.Clear();
            _flickerOldStuffAnimator.Clear();


            // GetComponentsInChildren without includeInactive skips components on inactive child
            // GameObjects.
            foreach (GameObject spriteContainer in _flickerPresentStuffContainers)
            {
                _flickerPresentStuffSprites.AddRange(spriteContainer.GetComponentsInChildren<SpriteRenderer>());
            }
            foreach (GameObject spriteContainer in _flickerPresentStuffContainers)
            {
                _flickerPresentStuffParticles.AddRange(spriteContainer.GetComponentsInChildren<ParticleSystem>());
            }
            foreach (GameObject spriteContainer in _flickerOldStuffContainers)
            {
                _flickerOldStuffSprites.AddRange(spriteContainer.GetComponentsInChildren<SpriteRenderer>());
            }
            foreach (GameObject animatorContainer in _flickerOldStuffContainers)
            {
                _flickerOldStuffAnimator.AddRange(animatorContainer.GetComponentsInChildren<Animator>());
            }

            // Start with the old set hidden and frozen so only the present set shows.
            DeactivateOldAnimator();
            DeactivateOldSprites();
        }

        protected override void ResetElement()
        {
            base.ResetElement();
            if (_cutSceneCoroutine != null)
                StopCoroutine(_cutSceneCoroutine);
            _cutSceneCoroutine = null;
            // Re-arms the trigger and closes the walk and save zones, matching the state before
            // the first run.
            _triggerCollider.enabled = true;
            _walkZoneCollider.enabled = false;
            _saveCollider.enabled = false;
            // Killing the tweens first keeps a running tween from writing values after they are
            // reset below.
            _flickerOldStuffTween.Kill();
            _ppTween.Kill();
            _ppVolume.weight = 0f;
            _seven = null;
            // Old sprites are hidden again and the present version is restored.
            DeactivateOldSprites();
            DeactivateOldAnimator();
            ActivatePresentSprites();
            ActivatePresentParticles();
            _presentVideoPlayer.gameObject.SetActive(true);
            _oldVideoPlayer.gameObject.SetActive(false);
        }

        #endregion class inherited functions

        #region collider events

        private void OnTriggerEnter2D(Collider2D collision)
        {
            // Starts only for the playable-character layer and while the element is not Active; a
            // previous run is stopped so only one coroutine drives the scene.
            if (collision.gameObject.layer == GameLayersAndTags.L_PLAYABLE_CHARACTER && !Active)
            {
                if (_cutSceneCoroutine != null)
                    StopCoroutine(_cutSceneCoroutine);
                _seven = collision.gameObject.GetComponent<Character>();
                _cutSceneCoroutine = StartCoroutine(PlayCutscene());
            }
        }

        #endregion collider events

        #region main functions

        private IEnumerator PlayCutscene()
        {
            // Polls every frame rather than using a trigger, so the character can move freely
            // until it crosses the marker.
            while (_seven.transform.position.x < _preGlitchPosition.position.x)
                yield return new WaitForEndOfFrame();

            RuntimeManager.PlayOneShot(_visionPreStartAudio);
            InputDeviceManager.Instance.DeviceFXManager.StartVibrationPulse(InputStatus.VibrationPulseType.HighFineImpact, InputStatus.VibrationPriority.Cutscene, 1f);

            // The getter always returns 0, so the pulse starts from zero regardless of the current
            // weight.
            _ppTween = DOTween.To(() => 0f, x => { _ppVolume.weight = x; }, _ppPreGlitchMaxvalue, _ppPreGlitchDuration / 2).SetLoops(2, LoopType.Yoyo);

            CharacterPhysicsController characterPhysics = _seven.GetComponent<CharacterPhysicsController>();
            // Requiring Below (ground contact) keeps script mode from starting while the character
            // is in the air.
            while (_seven.transform.position.x < _playCutscenePosition.position.x || !characterPhysics.CollisionInformation.Below)
                yield return new WaitForEndOfFrame();

            Activate();
            UIEvents.CutsceneStart.Trigger();
            RuntimeManager.PlayOneShot(_vistionStartAudio);
            // Without the OnComplete reset the weight would stay at _ppStartMaxValue, because this
            // tween has no return loop.
            _ppTween = DOTween.To(() => 0f, x => { _ppVolume.weight = x; }, _ppStartMaxValue, _ppStartDuration).SetEase(_ppStartCurve).SetDelay(_ppStartDelay).OnComplete(() => { _ppVolume.weight = 0f; });

            // Waiting until the mode has actually changed ensures the headache requests are queued
            // under script mode.
            yield return ChangeSevenMode(CharacterStatus.CharacterModes.Script);
            // Clearing first leaves exactly start followed by idle in the track 0 queue.
            _seven.NextAnimationDictionary[0].Clear();
            _seven.NextAnimationDictionary[0].Add(_headacheStartAnimationRequest);
            _seven.NextAnimationDictionary[0].Add(_headacheIdleAnimationRequest);
            yield return new WaitForSeconds(_flickerOldStuffDelay);

            InputDeviceManager.Instance.DeviceFXManager.StartVibrationWave(InputStatus.VibrationWaveType.NormalIncrease, InputStatus.VibrationPriority.Cutscene, _flickerOldStuffStartDuration, 1f);

            float flickerTimer = 0f;
            float flashTimer = 0f;
            _flickerOldStuffActive = false;

            _flickerOldStuffTween = DOTween.To(() => _flickerOldStuffStartTimeBetweenFlashes, x => { _flickerOldStuffTimeBetweenFlashes = x; }, 0, _flickerOldStuffStartDuration).SetEase(_flickerOldStuffCurveStart);
            // Two-state toggle: from present, the old set shows once flashTimer exceeds the
            // current gap; from old, it reverts after the flash duration. With a gap of 0.3 and a
            // flash of 0.3, the first flash starts just over 0.3 s in, and later gaps shrink
            // toward 0.
            while (flickerTimer < _flickerOldStuffStartDuration)
            {
                if (!_flickerOldStuffActive && flashTimer > _flickerOldStuffTimeBetweenFlashes)
                {
                    _flickerOldStuffActive = true;
                    flashTimer = 0f;
                    ActivateOldSprites();
                    DeactivatePresentSprites();
                }
                else if (_flickerOldStuffActive && flashTimer > _flickerOldStuffFlashDuration)
                {
                    _flickerOldStuffActive = false;
                    flashTimer = 0f;
                    DeactivateOldSprites();
                    ActivatePresentSprites();
                }
                // Timers advance after the checks, so a switch happens on the first frame where
                // the elapsed time already exceeds its threshold.
                flashTimer += Time.deltaTime;
                flickerTimer += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }
            // Whatever state the loop ended in, the old set is now shown fully and animated, and
            // present particles stop emitting.
            ActivateOldSprites();
            ActivateOldAnimator();
            DeactivatePresentSprites();
            DeactivatePresentParticles();

            // Saved so the present video resumes at the same point when it is reactivated at the
            // end.
            double videoTime = _presentVideoPlayer.time;
            _presentVideoPlayer.gameObject.SetActive(false);
            _oldVideoPlayer.gameObject.SetActive(true);

            yield return new WaitForSeconds(_delayHeadacheEndAniamation);
            // Blocks until the headache end animation has started on the base track and run for
            // its duration.
            yield return SetAndWaitAnimationEnd(_seven, _headacheEndAnimationRequest, AnimationConstants.Tracks.BASE, CharacterStatus.CharacterAnimationStates.HeadacheEnd);

            // Control returns to the player, who can walk inside the walk zone for _walkTime
            // seconds before the vision ends.
            yield return ChangeSevenMode(CharacterStatus.CharacterModes.Normal);
            _walkZoneCollider.enabled = true;
            yield return new WaitForSeconds(_walkTime);

            InputDeviceManager.Instance.DeviceFXManager.StartVibrationWave(InputStatus.VibrationWaveType.NormalIncrease, InputStatus.VibrationPriority.Cutscene, _ppEndDuration, 1f);
            RuntimeManager.PlayOneShot(_visionEndAudio);
            _ppTween = DOTween.To(() => 0f, x => { _ppVolume.weight = x; }, _ppEndMaxValue, _ppEndDuration / 2).SetEase(_ppEndCurve).SetLoops(2, LoopType.Yoyo);

            flickerTimer = 0f;
            flashTimer = 0f;
            // Starts as true because the old set is already visible, so the first switch returns
            // to present after the flash duration.
            _flickerOldStuffActive = true;

            // Old animators are frozen before flickering back, and they stay disabled afterwards.
            DeactivateOldAnimator();
            while (flickerTimer < _flickerOldStuffEndDuration)
            {
                if (!_flickerOldStuffActive && flashTimer > _flickerOldStuffTimeBetweenFlashesEndCutscene)
                {
                    _flickerOldStuffActive = true;
                    flashTimer = 0f;
                    ActivateOldSprites();
                    DeactivatePresentSprites();
                }
                else if (_flickerOldStuffActive && flashTimer > _flickerOldStuffFlashDuration)
                {
                    _flickerOldStuffActive = false;
                    flashTimer = 0f;
                    DeactivateOldSprites();
                    ActivatePresentSprites();
                }
                flashTimer += Time.deltaTime;
                flickerTimer += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }
            // Final state matches ResetElement: present sprites and particles on, old sprites off.
            ActivatePresentParticles();
            ActivatePresentSprites();
            DeactivateOldSprites();

            _presentVideoPlayer.gameObject.SetActive(true);
            // Time is set after reactivation so the present video continues from where it was
            // hidden.
            _presentVideoPlayer.time = videoTime;
            _oldVideoPlayer.gameObject.SetActive(false);

            _triggerCollider.enabled = false;
            _walkZoneCollider.enabled = false;
            _saveCollider.enabled = true;
            // Cleared before the final wait, so a reset during that last second no longer stops
            // this coroutine and it still disables _saveCollider afterwards.
            _cutSceneCoroutine = null;
            InputDeviceManager.Instance.DeviceFXManager.ResetVibration();
            UIEvents.CutsceneEnd.Trigger();
            yield return new WaitForSeconds(1f);
            _saveCollider.enabled = false;

            yield return null;
        }

        /// <summary>
        /// Re-requests the mode every frame until the character reports it; if it is already in
        /// that mode, nothing is set.
        /// </summary>
        private IEnumerator ChangeSevenMode(CharacterStatus.CharacterModes mode)
        {
            while (_seven.CharacterMode.CurrentState != mode)
            {
                _seven.NextCharacterMode = mode;
                yield return new WaitForEndOfFrame();
            }
            yield return null;
        }

        /// <summary>
        /// Replaces the track's queue with one request and returns as soon as that state is current
        /// on the track; it does not wait for the animation to finish.
        /// </summary>
        private IEnumerator SetAndWaitAnimationStart(Character character, AnimationStructs.AnimationRequest animationRequest, AnimationConstants.Tracks track, CharacterStatus.CharacterAnimationStates animationState)
        {
            character.NextAnimationDictionary[(int)track].Clear();
            character.NextAnimationDictionary[(int)track].Add(animationRequest);

            while (!character.CurrentAnimationStateDictionary.ContainsKey((int)track) || character.CurrentAnimationStateDictionary[(int)track] != animationState)
                yield return new WaitForEndOfFrame();

            yield return null;
        }

        /// <summary>
        /// First waits for the state to become current, then counts frame time until the
        /// animation's Duration passes or the track leaves that state. For a 1.2 s animation it
        /// returns about 1.2 s after the state was first seen.
        /// </summary>
        private IEnumerator SetAndWaitAnimationEnd(Character character, AnimationStructs.AnimationRequest animationRequest, AnimationConstants.Tracks track, CharacterStatus.CharacterAnimationStates animationState)
        {
            float timer = 0f;
            character.NextAnimationDictionary[(int)track].Clear();
            character.NextAnimationDictionary[(int)track].Add(animationRequest);

            while (!character.CurrentAnimationStateDictionary.ContainsKey((int)track) || character.CurrentAnimationStateDictionary[(int)track] != animationState)
                yield return new WaitForEndOfFrame();

            while (character.CurrentAnimationDictionary.ContainsKey((int)track) && character.CurrentAnimationStateDictionary.ContainsKey((int)track) && character.CurrentAnimationStateDictionary[(int)track] == animationState && timer < character.CurrentAnimationDictionary[(int)track].Animation.Duration)
            {
                timer += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }

            // Non-base tracks are emptied afterwards; the base track keeps whatever comes next.
            if (track != AnimationConstants.Tracks.BASE)
            {
                character.NextAnimationDictionary[(int)track].Clear();
                character.NextAnimationDictionary[(int)track].Add(_emptyAnimationRequest);
            }

            yield return null;
        }

        /// <summary>
        /// These helpers toggle only SpriteRenderer.enabled, so the GameObjects stay active.
        /// </summary>
        private void ActivatePresentSprites()
        {
            foreach (SpriteRenderer sprite in _flickerPresentStuffSprites)
            {
                sprite.enabled = true;
            }
        }

        private void DeactivatePresentSprites()
        {
            foreach (SpriteRenderer sprite in _flickerPresentStuffSprites)
            {
                sprite.enabled = false;
            }
        }

        private void ActivatePresentParticles()
        {
            foreach (ParticleSystem particle in _flickerPresentStuffParticles)
            {
                // Play restarts emission on each cached system.
                particle.Play();
            }
        }

        private void DeactivatePresentParticles()
        {
            foreach (ParticleSystem particle in _flickerPresentStuffParticles)
            {
                // Stop with default arguments stops emission and lets live particles run out.
                particle.Stop();
            }
        }

        private void ActivateOldSprites()
        {
            foreach (SpriteRenderer sprite in _flickerOldStuffSprites)
            {
                sprite.enabled = true;
            }
        }

        private void DeactivateOldSprites()
        {
            foreach (SpriteRenderer sprite in _flickerOldStuffSprites)
            {
                sprite.enabled = false;
            }
        }

        /// <summary>
        /// Enabling the old animators lets the old set animate while it is fully shown.
        /// </summary>
        private void ActivateOldAnimator()
        {
            foreach (Animator animator in _flickerOldStuffAnimator)
            {
                animator.enabled = true;
            }
        }

        private void DeactivateOldAnimator()
        {
            foreach (Animator animator in _flickerOldStuffAnimator)
            {
                animator.enabled = false;
            }
        }

        #endregion main functions
    }
}
