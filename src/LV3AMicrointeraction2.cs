/*
 * Cutscene element that plays once, when an object tagged as the player enters its trigger or
 * another element switches it on. It disables its own trigger, plays a positioned FMOD sound and a
 * PlayableDirector timeline, and enables a walk-zone collider for the length of the villager's
 * animation, then hides the villager. Its Active flag is the saved state: on load, an active
 * element comes back with the villager hidden and the trigger off, and an inactive one with both
 * restored.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Playables;
using Spine.Unity;

namespace SelveRa.EvbeLia
{
    [RequireComponent(typeof(Collider2D))]
    public class LV3AMicrointeraction2 : ActiveElement
    {
        [FMODUnity.EventRef] public string _audioEvent = "";

        [SerializeField]    private SkeletonAnimation       _villagerSkeleton;
        [SerializeField]    private AnimationReferenceAsset _villagerCutscene;
        [SerializeField]    private Collider2D              _walkZoneCollider;

        private PlayableDirector _playableDirector;
        private Collider2D _collider;
        private Coroutine _cutsceneCoroutine;
        
        private Character _seven;

        protected override void Initialization()
        {
            base.Initialization();
            _walkZoneCollider.enabled   = false;
            _collider                   = GetComponent<Collider2D>();
            _playableDirector           = GetComponent<PlayableDirector>();
        }

        /// <summary>
        /// _initialized makes the Active = false default apply only once; ResetElement clears it so
        /// the next call applies it again.
        /// </summary>
        protected override void LateInitialization()
        {
            if (!_initialized)
            {
                Active          = false;
                _initialized    = true;
            }
        }

        protected override void ResetElement()
        {
            _initialized                = false;
            _walkZoneCollider.enabled   = false;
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
        /// Switching on starts the cutscene; switching off only clears the flag and does not stop a
        /// running coroutine or timeline.
        /// </summary>
        protected override void Switch()
        {
            if (!Active)
            {
                Active              = true;
                _collider.enabled   = false;
                _cutsceneCoroutine  = StartCoroutine(CutsceneCoroutine());
            }
            else
            {
                Active              = false;
            }
        }

        private IEnumerator CutsceneCoroutine()
        {
            FMOD.Studio.EventInstance _audioInstance = FMODUnity.RuntimeManager.CreateInstance(_audioEvent);
            _audioInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(_villagerSkeleton.transform.position));
            _audioInstance.start();
            // Releasing right after start lets FMOD free the instance once playback ends, so no
            // handle is kept.
            _audioInstance.release();
            _walkZoneCollider.enabled = true;
            _playableDirector.Play();

            // The wait length comes from the villager's animation asset, not from the timeline.
            yield return new WaitForSeconds(_villagerCutscene.Animation.Duration);

            _villagerSkeleton.gameObject.SetActive(false);
            _walkZoneCollider.enabled = false;
            yield return null;
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            if (other.CompareTag(GameLayersAndTags.T_PLAYER))
            {
                Switch();
            }
        }

        public override void OnMMEvent(GameEvents.LoadGame eventType)
        {
            if (eventType.PathScene != "")
            {
                if (!eventType.PathScene.Equals(gameObject.scene.path))
                {
                    return;
                }
            }

            // Stopped first, so a half-played cutscene can't hide the villager after the load.
            if (_cutsceneCoroutine != null)
            {
                StopCoroutine(_cutsceneCoroutine);
                _cutsceneCoroutine = null;
            }

            // Calling ResetElement and then LateInitialization forces Active to false, so an
            // element with no saved entry loads as not played.
            ResetElement();
            LateInitialization();

            if (eventType.GameSave.ActiveElementsDictionary.TryGetValue(ElementID, out bool activeState))
            {
                Active              = activeState;
            }
            // An active state means the scene has played: trigger off and villager
            // hidden.
            _collider.enabled   = !Active;
            _villagerSkeleton.gameObject.SetActive(!Active);
        }
    }
}
