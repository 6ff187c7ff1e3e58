/*
 * Runs a one-time scripted cutscene when the playable character enters this object's trigger. The
 * trigger handler stores the entering Character in _seven, which every coroutine below reads, and
 * starts PlayCutscene. PlayCutscene runs two phases in order. First, PlayRaiseAnimation waits for
 * the character to leave Normal mode, switches it to Script mode, plays the raise-after-fall
 * animation, and returns it to Normal. Then, once the character has walked left of
 * _altar1TriggerPosition, PlayAltar1Scene slides the altar figure in, raises it with the altar
 * top, starts the particles, and moves the figure into its raised-hands animation. Start must have
 * cached _collider before the first trigger event.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using FMODUnity;
using Spine.Unity;
using UnityEngine;

namespace SelveRa.EvbeLia
{
    /// <summary>
    /// The attribute makes sure a Collider2D exists, so the GetComponent call in Start finds one.
    /// </summary>
    [RequireComponent(typeof(Collider2D))]
    public class LV3FCutscene1 : MonoBehaviour
    {
        [SerializeField] private Transform _altar1Top = null;
        [SerializeField] private Transform _altar1TriggerPosition = null;
        [SerializeField] private SkeletonAnimation _altar1Human = null;
        [SerializeField] private List<ParticleSystem> _altarParticles = new List<ParticleSystem>();
        /// <summary>
        /// This is an offset added to the current Y of the altar top and of the figure, not an
        /// absolute height.
        /// </summary>
        [SerializeField] private float _altar1TopActivePositionY = 6.07f;
        /// <summary>
        /// Speed in world units per second at which the figure moves left toward the altar top.
        /// </summary>
        [SerializeField] private float _altar1HumanVelocity = 3f;
        /// <summary>
        /// Spine animation names assigned to _altar1Human; they are hidden in the inspector and
        /// exposed by the read-only properties at the end.
        /// </summary>
        [SerializeField, HideInInspector] private string _raiseHandsAnimation = "";
        [SerializeField, HideInInspector] private string _idleAnimation = "";
        [SerializeField, HideInInspector] private string _idleToRaiseHandsAnimation = "";
        
        [EventRef] public string _altarMovingSound = "";
        
        private AnimationStructs.AnimationRequest _raiseAfterFallAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.RaiseAfterFall, false, 0f, 1f, .2f, 1f, false, true);
        /// <summary>
        /// Queued after the raise animation finishes so the override track is given an empty
        /// request.
        /// </summary>
        private AnimationStructs.AnimationRequest _emptyAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.Empty, false, 0f, 1f, .2f, 1f, true, true);
        /// <summary>
        /// One cached instance is reused for every per-frame wait, so the loops do not allocate a
        /// new one each frame.
        /// </summary>
        private WaitForEndOfFrame _waitForEndOfFrame = new WaitForEndOfFrame();
        private Character _seven = null;
        private Collider2D _collider = null;
        private Sequence _altar1Sequence = null;

        protected void Start()
        {
            _collider = GetComponent<Collider2D>();
        }

        private void OnTriggerEnter2D(Collider2D collision)
        {
            if (collision.gameObject.layer == GameLayersAndTags.L_PLAYABLE_CHARACTER)
            {
                _seven = collision.gameObject.GetComponent<Character>();
                // Disabling the trigger stops later overlaps from starting the cutscene a second
                // time.
                _collider.enabled = false;
                StartCoroutine(PlayCutscene());
            }
        }
        
        private IEnumerator PlayCutscene()
        {
            yield return PlayRaiseAnimation();
            
            // Polls each frame until the character is left of the trigger point; if it is already
            // left, the loop is skipped.
            while (_seven.transform.position.x > _altar1TriggerPosition.position.x)
            {
                yield return _waitForEndOfFrame;
            }
            yield return PlayAltar1Scene();
            
            yield return null;
        }

        private IEnumerator PlayRaiseAnimation()
        {
            UIEvents.CutsceneStart.Trigger();
            InputDeviceManager.Instance.HideCursorForCutscene();
            // Waits for something else to move the character out of Normal mode; the cutscene does
            // not continue until that happens.
            while (_seven.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Normal)
            {
                yield return _waitForEndOfFrame;
            }

            yield return new WaitForSeconds(1f);
                
            yield return ChangeSevenMode(CharacterStatus.CharacterModes.Script);
            _seven.SetFlipScriptMode(-1, true);
            yield return SetAndWaitAnimationEnd(_seven, _raiseAfterFallAnimationRequest, AnimationConstants.Tracks.OVERRIDE_MID_1, CharacterStatus.CharacterAnimationStates.RaiseAfterFall);
            yield return ChangeSevenMode(CharacterStatus.CharacterModes.Normal);
            yield return null;
        }

        private IEnumerator PlayAltar1Scene()
        {
            _altar1Human.gameObject.SetActive(true);
            // Moves velocity × deltaTime per frame and stops on the first frame at or past the
            // target. This can overshoot by one step, for example 3 × 1/60 = 0.05 units at 60 fps.
            while (_altar1Human.transform.position.x > _altar1Top.position.x)
            {
                _altar1Human.transform.position += Vector3.left * Time.deltaTime * _altar1HumanVelocity;
                yield return _waitForEndOfFrame;
            }
            _altar1Human.AnimationName = _idleAnimation;
            
            _altar1Sequence = DOTween.Sequence();
            // Both tweens start at time 0 with the same offset and duration, so the figure rises
            // with the altar top over 2 seconds.
            _altar1Sequence.Insert(0f, _altar1Top.DOMoveY(_altar1Top.position.y + _altar1TopActivePositionY, 2f));
            _altar1Sequence.Insert(0f, _altar1Human.transform.DOMoveY(_altar1Human.transform.position.y + _altar1TopActivePositionY, 2f));
            _altar1Sequence.Play();
            RuntimeManager.PlayOneShot(_altarMovingSound, transform.position);

            yield return _altar1Sequence.WaitForCompletion();

            foreach (ParticleSystem particle in _altarParticles)
            {
                particle.Play();
            }
            
            _altar1Human.AnimationName = _idleToRaiseHandsAnimation;
            
            // Switches after 70% of the transition clip, for example 1.4 s for a 2 s clip, instead
            // of waiting for the clip to end.
            float duration = _altar1Human.SkeletonDataAsset.GetSkeletonData(true).FindAnimation(_idleToRaiseHandsAnimation).Duration * .7f;
            float timer = 0f;
            
            while (timer < duration)
            {
                timer += Time.deltaTime;
                yield return _waitForEndOfFrame;
            }

            _altar1Human.AnimationName = _raiseHandsAnimation;
            yield return null;
        }

        private IEnumerator ChangeSevenMode(CharacterStatus.CharacterModes mode)
        {
            // The mode request is written again every frame until the character reports the
            // requested mode.
            while (_seven.CharacterMode.CurrentState != mode)
            {
                _seven.NextCharacterMode = mode;
                yield return _waitForEndOfFrame;
            }

            yield return null;
        }
        
        private IEnumerator SetAndWaitAnimationEnd(Character character, AnimationStructs.AnimationRequest animationRequest, AnimationConstants.Tracks track, CharacterStatus.CharacterAnimationStates animationState)
        {
            float timer = 0f;
            // Clearing first makes this request the only pending one on the track.
            character.NextAnimationDictionary[(int)track].Clear();
            character.NextAnimationDictionary[(int)track].Add(animationRequest);
            // The first loop waits until the track actually reports the requested state.
            while (!character.CurrentAnimationStateDictionary.ContainsKey((int)track) ||
                   character.CurrentAnimationStateDictionary[(int)track] != animationState)
            {
                yield return _waitForEndOfFrame;
            }
            
            // The second loop ends when the clip's duration has elapsed by deltaTime, or earlier
            // if the track's state changes or the track's entry disappears.
            while (character.CurrentAnimationDictionary.ContainsKey((int)track) &&
                   character.CurrentAnimationStateDictionary.ContainsKey((int)track) &&
                   character.CurrentAnimationStateDictionary[(int)track] == animationState &&
                   timer < character.CurrentAnimationDictionary[(int)track].Animation.Duration)
            {
                timer += Time.deltaTime;
                yield return _waitForEndOfFrame;
            }
            character.NextAnimationDictionary[(int)track].Clear();
            // Replaces the finished request with the empty one. The following one-second wait
            // delays the caller's switch back to Normal mode.
            character.NextAnimationDictionary[(int)track].Add(_emptyAnimationRequest);
            
            yield return new WaitForSeconds(1f);
            yield return null;
        }

        /// <summary>
        /// Read-only access to the altar figure and the hidden animation names.
        /// </summary>
        public SkeletonAnimation Altar1Human
        {
            get => _altar1Human;
        }

        public string RaiseHandsAnimation
        {
            get => _raiseHandsAnimation;
        }

        public string IdleAnimation
        {
            get => _idleAnimation;
        }

        public string IdleToRaiseHandsAnimation
        {
            get => _idleToRaiseHandsAnimation;
        }

    }
}
