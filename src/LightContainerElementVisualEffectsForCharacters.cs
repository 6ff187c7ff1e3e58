/*
 * Adds a failure effect to the container's visuals. While enabled, it listens for
 * FailDriveGunWithBullet events and plays a particle burst when the conditions below hold.
 */
using UnityEngine;

using MoreMountains.Tools;

namespace SelveRa.EvbeLia
{
    public class LightContainerElementVisualEffectsForCharacters : LightContainerElementVisualEffects,
                                                                   MMEventListener<GameEvents.FailDriveGunWithBullet>
    {
        #region Serialized Fields
        [Header("Fail drivegun effects")]
        [SerializeField]
        private UUID _characterUUID;
        [SerializeField]
        private ParticleSystem _failDriveGunParticles;

        #endregion

        private void OnEnable()
        {
            this.MMEventStartListening();
        }
        private void OnDisable()
        {
            this.MMEventStopListening();
        }

        #region MMEvents Methods
        public void OnMMEvent(GameEvents.FailDriveGunWithBullet eventType)
        {
            // Plays only when this object is on the AI character layer, the event's character id
            // differs from _characterUUID, StopChanges is off and the transform is in view.
            if (gameObject.layer == GameLayersAndTags.L_AI_CHARACTER &&
                !eventType.CharacterID.Equals(_characterUUID.ID) && !StopChanges && IsOnCamera())
            {
                _failDriveGunParticles.Play();
            }
        }
        #endregion

        /// <summary>
        /// Check if the container is entirely on camera.
        /// </summary>
        private bool IsOnCamera()
        {
            // Only the transform position is tested: viewport (0.5, 1.0) counts as on camera,
            // while (1.02, 0.5) does not.
            Vector2 screenPoint = CameraManager.Instance.CameraMain.WorldToViewportPoint(transform.position);
            return screenPoint.x>=0 && screenPoint.x <= 1 && screenPoint.y >= 0 && screenPoint.y <= 1;
        }
    }
}
