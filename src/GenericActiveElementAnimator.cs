using System.Collections;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace SelveRa.EvbeLia
{
    /// <summary>
    /// The script that controls the transition between the inactive and active state of the level generic active element.
    /// </summary>
    [RequireComponent(typeof(PlayableDirector))]
    public class GenericActiveElementAnimator : ActiveElement
    {
        /// <summary>
        /// The timeline asset played when the element transitions from the inactive to active state.
        /// </summary>
        [SerializeField]
        private TimelineAsset _activationTimeline;

        /// <summary>
        /// The timeline that is continuously played when the element is in the active state.
        /// </summary>
        [SerializeField]
        private TimelineAsset _activeLoopTimeline;

        /// <summary>
        /// The component that controls the playing of the timeline assets.
        /// </summary>
        private PlayableDirector _playableDirector;

        /// <summary>
        /// Whether the activation timeline has been played at least once or not.
        /// </summary>
        private bool _played;

        /// <summary>
        /// The initialization of the level object.
        /// </summary>
        protected override void Initialization()
        {
            base.Initialization();
            _playableDirector = GetComponent<PlayableDirector>();
        }

        protected override void ResetElement()
        {
            base.ResetElement();
            // Stopping coroutines first keeps a pending DelayActiveLoop from starting the loop
            // timeline after the reset.
            StopAllCoroutines();
            _playableDirector.time = 0;
            _played = false;
            _playableDirector.Stop();
            // Evaluate applies time zero to the bound objects right away, so they show the first
            // frame while the director is stopped.
            _playableDirector.Evaluate();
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
            Active = !Active;

            if (Active && !_played)
            {
                // DirectorWrapMode.None lets the activation timeline stop on its own; the
                // coroutine below then hands over to the loop timeline.
                _playableDirector.Play(_activationTimeline, DirectorWrapMode.None);
                StartCoroutine(DelayActiveLoop());
            }
            else if (Active && _played)
            {
                // Reached only when the activation timeline already ran once, so the assignment
                // leaves the flag unchanged.
                _played = true;
                _playableDirector.Stop();
                _playableDirector.playableAsset = _activationTimeline;
                // Jumping to the end of the activation timeline and evaluating it shows its final
                // pose at once, without replaying the start animation.
                _playableDirector.time = _activationTimeline.duration;
                _playableDirector.Evaluate();

                if (_activeLoopTimeline != null)
                {
                    _playableDirector.Play(_activeLoopTimeline, DirectorWrapMode.Loop);
                }
            }
        }

        /// <summary>
        /// The coroutine that manage the controlled play of the active loop timeline.
        /// </summary>
        /// <returns> Yield instruction.</returns>
        private IEnumerator DelayActiveLoop()
        {
            // The wait matches the activation timeline length, so the loop starts as the
            // activation finishes; it runs on scaled time.
            yield return new WaitForSeconds((float)_activationTimeline.duration);
            _played = true;

            if (_activeLoopTimeline != null)
            {
                _playableDirector.Play(_activeLoopTimeline, DirectorWrapMode.Loop);
            }
        }

        public override void OnMMEvent(GameEvents.SaveGame eventType)
        {
            // An empty scene path applies the event to every scene; otherwise only elements in the
            // named scene react.
            if (eventType.PathScene != "") { if (!eventType.PathScene.Equals(gameObject.scene.path)) { return; } }

            if (!_initialized) return;

            // Removing any earlier entry first keeps Add from throwing on a duplicate key when the
            // game is saved more than once.
            if (eventType.GameSave.ActiveElementsDictionary.ContainsKey(ElementID))
            {
                eventType.GameSave.ActiveElementsDictionary.Remove(ElementID);
            }

            eventType.GameSave.ActiveElementsDictionary.Add(ElementID, Active);
        }

        public override void OnMMEvent(GameEvents.LoadGame eventType)
        {
            if (eventType.PathScene != "") { if (!eventType.PathScene.Equals(gameObject.scene.path)) { return; } }

            // The element is first returned to its inactive state, so the saved value decides the
            // final state whatever state it had before the load.
            ResetElement();
            LateInitialization();

            if (eventType.GameSave.ActiveElementsDictionary.TryGetValue(ElementID, out var eventValue))
            {
                if (eventValue != Active)
                {
                    // Setting the flag to the saved value makes Switch take the branch that jumps
                    // straight to the active pose instead of playing the activation animation.
                    _played = eventValue;
                    Switch();
                }
            }
        }
    }
}
