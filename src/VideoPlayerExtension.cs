/*
 * Restarts or resumes a VideoPlayer on the same GameObject whenever this component is enabled, and
 * pauses or stops it on disable, according to the serialized settings. Awake caches the player, so
 * the VideoPlayer must be present before OnEnable runs.
 */
using UnityEngine;
using UnityEngine.Video;

namespace SelveRa.EvbeLia
{
    public class VideoPlayerExtension : MonoBehaviour
    {
        [SerializeField] private bool _restartOnEnable = true;
        [SerializeField] private VideoPlayerAction _actionOnDisable;

        private VideoPlayer _videoPlayer;
        
        [SerializeField, HideInInspector] private float _startAt;

        private void Awake()
        {
            _videoPlayer = GetComponent<VideoPlayer>();
        }

        private void OnEnable()
        {
            if (!_videoPlayer.enabled)
            {
                _videoPlayer.enabled = true;
            }

            // Seeks to _startAt when a restart is requested or the player is not paused; with
            // restart off, a paused player resumes where it stopped.
            if (_restartOnEnable || !_videoPlayer.isPaused)
            {
                _videoPlayer.time = _startAt;
            }
            _videoPlayer.Play();
        }

        private void OnDisable()
        {
            if (_videoPlayer != null && _videoPlayer.clip != null)
            {
                if (_actionOnDisable == VideoPlayerAction.Pause && _videoPlayer.isPlaying)
                {
                    _videoPlayer.Pause();
                }
                else if (_actionOnDisable == VideoPlayerAction.Stop)
                {
                    _videoPlayer.Stop();
                }
            }
        }

    }
}
