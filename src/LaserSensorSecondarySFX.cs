#region Using

using FMODUnity;
using FMOD.Studio;
using UnityEngine;

#endregion

namespace SelveRa.EvbeLia
{
    /// <summary>
    /// Plays the disintegrate sound when a living character touches this trap, with the on-screen
    /// state read once at the moment it starts.
    /// </summary>
    public class LaserSensorSecondarySFX : MonoBehaviour
    {
        #region Fields

        private Collider2D _collider = default;

        [EventRef]
        public string _lightningDisintegrate = "";
        private EventInstance _lightningDisintegrateInstance = default;
        private PARAMETER_ID _lightningDisintegrateOnScreenAttenuation = default;

        #endregion

        #region Methods

        #region FMOD Methods

        /// <summary>
        /// Metod for initialize FMODEvent.
        /// </summary>
        private void Awake()
        {
            // Needs a Collider2D on the same object; without one the sound always plays as off
            // screen.
            _collider = GetComponent<Collider2D>();

            Initialization();
        }

        /// <summary>
        /// Metod for initialize FMODEvent.
        /// </summary>
        private void Initialization()
        {
            // Initialize the disintegrate event.
            _lightningDisintegrateInstance = RuntimeManager.CreateInstance(_lightningDisintegrate);
            _lightningDisintegrateInstance.set3DAttributes(gameObject.To3DAttributes());
            _lightningDisintegrateInstance.getDescription(out EventDescription descriptionLightningDisintegrate);
            descriptionLightningDisintegrate.getParameterDescriptionByName(FMODEventsAndParameters.P_DISTANCE_ATTENUATION_ACTIVE, out PARAMETER_DESCRIPTION idLightningDisintegrateParameter);
            _lightningDisintegrateOnScreenAttenuation = idLightningDisintegrateParameter.id;
        }

        /// <summary>
        /// Method for start the disintegrate event.
        /// </summary>
        public void PlayDisintegrateEvent()
        {
            // Check if the event is on screen.
            if (_collider != null && GeometryUtility.TestPlanesAABB(CameraManager.Instance.StoredCameraInfo.Planes, _collider.bounds))
            {
                // The on-screen value is sampled once before start and is not updated while the
                // sound plays.
                _lightningDisintegrateInstance.setParameterByID(_lightningDisintegrateOnScreenAttenuation, 0);
            }
            else
            {
                _lightningDisintegrateInstance.setParameterByID(_lightningDisintegrateOnScreenAttenuation, 1);
            }

            _lightningDisintegrateInstance.start();
        }

        /// <summary>
        /// Method that check the collider trigger.
        /// </summary>
        private void OnTriggerEnter2D(Collider2D other)
        {
            // Check if the character was in the trap.
            if (other.TryGetComponent(out Character character) && character.CharacterMode.CurrentState != CharacterStatus.CharacterModes.Dead)
            {
                // A character already dead does not trigger the sound again.
                PlayDisintegrateEvent();
            }
        }

        /// <summary>
        /// Method that release the disintegrate event.
        /// </summary>
        private void OnDestroy()
        {
            _lightningDisintegrateInstance.release();
        }

        #endregion

        #endregion
    }
}
