/*
 * Repeatedly plays an FMOD event through an emitter while the camera's listener is inside this
 * object's trigger, waiting a random time between plays. Entering starts the loop coroutine and
 * exiting stops it, while _isPlaying keeps a second enter from starting a parallel loop.
 */
using System.Collections;
using FMODUnity;
using UnityEngine;

namespace SelveRa.EvbeLia
{
    [RequireComponent(typeof(Collider2D))]
    public class LoopFMODEventRandomDelay : MonoBehaviour
    {
        [SerializeField] private Vector2 _randomRange = Vector2.zero;
        [SerializeField] private StudioEventEmitter _emitter;
        [SerializeField] private PlayEvent _playEvent;

        private Coroutine _coroutine;
        private bool _isPlaying;

        private void OnTriggerEnter2D(Collider2D other)
        {
            if (_playEvent == PlayEvent.Trigger && !_isPlaying && other.CompareTag(GameLayersAndTags.T_CAMERA_GENERAL_LISTENER))
            {
                _coroutine = StartCoroutine(LoopEventRandomDelayCoroutine());
            }
        }

        private void OnTriggerExit2D(Collider2D other)
        {
            if (_playEvent == PlayEvent.Trigger && _coroutine != null && other.CompareTag(GameLayersAndTags.T_CAMERA_GENERAL_LISTENER))
            {
                StopCoroutine(_coroutine);
            }

            _isPlaying = false;
        }

        private IEnumerator LoopEventRandomDelayCoroutine()
        {
            // The delay is drawn from x to y of _randomRange; with the default (0, 0) the inner
            // wait is skipped and the event replays every frame.
            float random = Random.Range(_randomRange.x, _randomRange.y);
            
            float timer = 0f;
            _isPlaying = true;

            while (true)
            {
                _emitter.Play();
            
                while (timer < random)
                {
                    // Unscaled time keeps the delay counting while the time scale is paused or
                    // slowed; for example, a 2.5 s delay needs about 150 frames at 60 fps.
                    timer += Time.unscaledDeltaTime;
                    yield return new WaitForEndOfFrame();
                }

                random = Random.Range(_randomRange.x, _randomRange.y);
                timer = 0f;

                yield return null;
            }
        }

        private enum PlayEvent
        {
            Start,
            Trigger
        }
    }
}
