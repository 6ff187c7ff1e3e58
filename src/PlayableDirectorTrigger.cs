/*
 * Drives a three-stage timeline cutscene: the start timeline plays while the element is inactive,
 * the player entering the trigger plays the event timeline, and after its duration the end
 * timeline takes over. Active state is read from ActiveElementsDictionary on LoadGame, which stops
 * any running cutscene, resets the element, applies the saved value and re-runs LateInitialization
 * to show the matching timeline.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Playables;

namespace SelveRa.EvbeLia
{
    [RequireComponent(typeof(Collider2D))]
    public class PlayableDirectorTrigger : ActiveElement
    {
        [Header("Playables")]
        [SerializeField] private PlayableDirector _startPlayable = new PlayableDirector();
        [SerializeField] private PlayableDirector _eventPlayable = new PlayableDirector();
        [SerializeField] private PlayableDirector _endPlayable = new PlayableDirector();

        private Collider2D _collider;
        private Character _seven;
        private Coroutine _coroutine;

        protected override void Initialization()
        {
            base.Initialization();
            
            _collider = GetComponent<Collider2D>();
        }

        protected override void LateInitialization()
        {
            // _initialized keeps this setup from running twice; ResetElement clears it so that a
            // load can apply state again.
            if (_initialized == false)
            {
                _eventPlayable.Stop();
                _endPlayable.Stop();
                _startPlayable.Stop();
            
                if (Active)
                {
                    _endPlayable.Play();
                }
                else
                {
                    _startPlayable.Play();
                }

                // The trigger stays enabled only while the element is inactive, so a cutscene that
                // has already completed cannot be retriggered after loading.
                _collider.enabled = !Active;
            
                _initialized = true;
            }
        }

        protected override void ResetElement()
        {
            Active = false;
            _initialized = false;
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
            if (Active)
            {
                Active = false;
            }
            else
            {
                Active = true;
                    
                // The collider is disabled before the coroutine starts, so further player contacts
                // cannot call Switch while the cutscene runs.
                _collider.enabled = false;
                
                _coroutine = StartCoroutine(CutsceneCoroutine());
            }
        }

        private IEnumerator CutsceneCoroutine()
        {
            _eventPlayable.Play();
            _startPlayable.Stop();
            _endPlayable.Stop();

            // The director's duration is a double in seconds and is cast to float for
            // WaitForSeconds.
            yield return new WaitForSeconds((float)_eventPlayable.duration);
            
            _endPlayable.Play();
            _eventPlayable.Stop();
            _startPlayable.Stop();
            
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
            // An empty PathScene applies the load to every scene; otherwise only elements in the
            // named scene respond.
            if (eventType.PathScene != "")
            {
                if (!eventType.PathScene.Equals(gameObject.scene.path)) return;
            }
            
            if (_coroutine != null)
            {
                StopCoroutine(_coroutine);
            }
            
            ResetElement();
            
            // Without a saved entry, the element keeps the false state set by ResetElement.
            if (eventType.GameSave.ActiveElementsDictionary.TryGetValue(ElementID, out bool value))
            {
                Active = value;
            }
            
            LateInitialization();
        }
    }
}
