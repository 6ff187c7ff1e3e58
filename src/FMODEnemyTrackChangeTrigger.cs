/*
 * Raises ChangeEnemyTrackMood with the configured mood, sound mode and track status when a
 * matching collider enters. It has no one-shot guard, so it fires on every entry.
 */
using UnityEngine;

namespace SelveRa.EvbeLia
{
    [RequireComponent(typeof(Collider2D))]
    public class FMODEnemyTrackChangeTrigger : MonoBehaviour
    {
        public enum TrackMood
        {
            Dreadful,
            Abandoned,
            Alive,
            Nature,
            Tribal,
            Epic,
            DarkLight
        }

        public enum SoundMode
        {
            NormalMode,
            SpecialDarkLight,
            SpecialMuted
        }

        public enum TrackStatus
        {
            OnScreen,
            Searching,
            Chasing,
            Mistery,
            OffScreen,
            Additional,

            None
        }

        [SerializeField]
        private TrackMood _newMood;
        [SerializeField]
        private SoundMode _newMode;
        /// <summary>
        /// Defaults to None rather than to OnScreen, the enum's first value.
        /// </summary>
        [SerializeField]
        private TrackStatus _newTrackStatus = TrackStatus.None;
        [SerializeField]
        private LayerMask _collisionMask;

        private void OnTriggerEnter2D(Collider2D other)
        {
            // The entering object must both be on a layer in _collisionMask and carry the general
            // camera listener tag; either one alone is not enough.
            if (((1 << other.gameObject.layer) & _collisionMask) != 0 && other.gameObject.CompareTag(GameLayersAndTags.T_CAMERA_GENERAL_LISTENER))
            {
                GameEvents.ChangeEnemyTrackMood.Trigger(_newMood, _newMode, _newTrackStatus);
            }
        }
    }
}
