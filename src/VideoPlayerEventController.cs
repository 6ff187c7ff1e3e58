/*
 * Pauses and resumes a VideoPlayer in step with the game's pause and resume events, and listens
 * for them only while the component is enabled.
 */
using UnityEngine;
using UnityEngine.Video;
using static SelveRa.EvbeLia.UIEvents;

namespace SelveRa.EvbeLia
{
    public class VideoPlayerEventController : MonoBehaviour, MoreMountains.Tools.MMEventListener<PauseGameEvent>,
        MoreMountains.Tools.MMEventListener<ResumeGameEvent>
    {
        [SerializeField] private VideoPlayer _videoPlayer;

        private void Awake()
        {
            // Replaces the inspector-assigned reference with the VideoPlayer on this same
            // GameObject.
            _videoPlayer = GetComponent<VideoPlayer>();
        }

        private void OnEnable()
        {
            MoreMountains.Tools.EventRegister.MMEventStartListening<PauseGameEvent>(this);
            MoreMountains.Tools.EventRegister.MMEventStartListening<ResumeGameEvent>(this);
        }

        private void OnDisable()
        {
            MoreMountains.Tools.EventRegister.MMEventStopListening<PauseGameEvent>(this);
            MoreMountains.Tools.EventRegister.MMEventStopListening<ResumeGameEvent>(this);
        }

        public void OnMMEvent(PauseGameEvent eventType)
        {
            _videoPlayer.Pause();
        }

        public void OnMMEvent(ResumeGameEvent eventType)
        {
            // Resuming calls Play, which also starts a video that was not playing before the
            // pause.
            _videoPlayer.Play();
        }
    }
}
