/*
 * Plays the gun's sound effects through FMOD Studio at this object's position. Start creates one
 * reusable event instance per serialized event path and caches the parameter ids that later calls
 * set, so every Play, End and Stop method must run after Start. The shot, fail and companion Play
 * methods move their instance to the current transform position. They then set a
 * distance-attenuation parameter from whether the collider's bounds fall inside the camera planes
 * stored by CameraManager, and start the instance. The shot's outro parameter is reset to 0 on
 * each play and raised to 1 by EndShotEvent. OnDestroy hands every instance back to FMOD.
 */
using UnityEngine;
using FMOD;
using FMOD.Studio;

namespace SelveRa.EvbeLia
{
    public class DriveGunSoundEffects : MonoBehaviour
    {
        #region SerializedFields
        /// <summary>
        /// Event paths are assigned in the inspector, and Start turns each into exactly one
        /// instance.
        /// </summary>
        [FMODUnity.EventRef]
        public string _shot = "";
        [FMODUnity.EventRef]
        public string _failLightdrive = "";
        [FMODUnity.EventRef]
        public string _alternativeFirePreparation = "";
        [FMODUnity.EventRef]
        public string _alternativeFireExplosion = "";
        [FMODUnity.EventRef]
        public string _companionSwitchOn = "";
        [FMODUnity.EventRef]
        public string _companionSwitchOff = "";
        /// <summary>
        /// Only the world-space bounds of this collider are read, to decide whether the gun is
        /// inside the stored camera planes.
        /// </summary>
        [SerializeField]
        private Collider2D _collider;
        #endregion SerializedFields

        #region EventInstances
        /// <summary>
        /// Instances are created once and restarted on each play, so a second play while one is
        /// sounding reuses the same instance instead of layering a new one.
        /// </summary>
        private FMOD.Studio.EventInstance _shotInstance;
        /// <summary>
        /// Parameter ids are looked up once in Start so each play sets values by id rather than by
        /// name.
        /// </summary>
        private FMOD.Studio.PARAMETER_ID _shotDistanceAttenuation;
        private FMOD.Studio.PARAMETER_ID _shotToOutro;
        private FMOD.Studio.EventInstance _failLightdriveInstance;
        private FMOD.Studio.PARAMETER_ID _failLightdriveDistanceAttenuation;
        private FMOD.Studio.EventInstance _alternativeFirePreparationInstance;
        private FMOD.Studio.EventInstance _alternativeFireExplosionInstance;
        private FMOD.Studio.EventInstance _companionSwitchOnInstance;
        private FMOD.Studio.PARAMETER_ID _companionSwitchOnDistanceAttenuation;
        private FMOD.Studio.EventInstance _companionSwitchOffInstance;
        private FMOD.Studio.PARAMETER_ID _companionSwitchOffDistanceAttenuation;
        #endregion EventInstances

        private void Start()
        {
            #region EventInstances
            _shotInstance = FMODUnity.RuntimeManager.CreateInstance(_shot);
            // An initial 3D position is set at creation; every Play method sets it again because
            // the object may have moved since Start.
            _shotInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(transform.position));
            // One description and one parameter-description variable are reused for every event
            // below, and each lookup overwrites them.
            EventDescription eventDescription;
            _shotInstance.getDescription(out eventDescription);
            PARAMETER_DESCRIPTION parameterDescription;
            eventDescription.getParameterDescriptionByName(FMODEventsAndParameters.P_DISTANCE_ATTENUATION_ACTIVE,out  parameterDescription);
            _shotDistanceAttenuation = parameterDescription.id;
            // Both shot parameter ids come from the same description, read before it is
            // overwritten by the next event.
            eventDescription.getParameterDescriptionByName(FMODEventsAndParameters.P_TO_OUTRO, out parameterDescription);
            _shotToOutro = parameterDescription.id;

            _failLightdriveInstance = FMODUnity.RuntimeManager.CreateInstance(_failLightdrive);
            _failLightdriveInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(transform.position));
            _failLightdriveInstance.getDescription(out eventDescription);
            eventDescription.getParameterDescriptionByName(FMODEventsAndParameters.P_DISTANCE_ATTENUATION_ACTIVE, out parameterDescription);
            _failLightdriveDistanceAttenuation = parameterDescription.id;

            // The alternative-fire events get no parameter lookup, and their Play methods only
            // update position before starting.
            _alternativeFirePreparationInstance = FMODUnity.RuntimeManager.CreateInstance(_alternativeFirePreparation);
            _alternativeFirePreparationInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(transform.position));

            _alternativeFireExplosionInstance = FMODUnity.RuntimeManager.CreateInstance(_alternativeFireExplosion);
            _alternativeFireExplosionInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(transform.position));

            _companionSwitchOnInstance = FMODUnity.RuntimeManager.CreateInstance(_companionSwitchOn);
            _companionSwitchOnInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(transform.position));
            _companionSwitchOnInstance.getDescription(out eventDescription);
            eventDescription.getParameterDescriptionByName(FMODEventsAndParameters.P_DISTANCE_ATTENUATION_ACTIVE, out parameterDescription);
            _companionSwitchOnDistanceAttenuation = parameterDescription.id;

            _companionSwitchOffInstance = FMODUnity.RuntimeManager.CreateInstance(_companionSwitchOff);
            _companionSwitchOffInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(transform.position));
            _companionSwitchOffInstance.getDescription(out eventDescription);
            eventDescription.getParameterDescriptionByName(FMODEventsAndParameters.P_DISTANCE_ATTENUATION_ACTIVE, out parameterDescription);
            _companionSwitchOffDistanceAttenuation = parameterDescription.id;
            #endregion EventInstances
        }

        public void PlayShotEvent()
        {
            _shotInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(transform.position));
            // TestPlanesAABB is true when the bounds are inside the planes, even partly, giving 0.
            // A collider wholly outside, for example off-screen to the left, gives false and sets
            // the parameter to 1.
            if (!GeometryUtility.TestPlanesAABB(CameraManager.Instance.StoredCameraInfo.Planes, _collider.bounds))
            {
                _shotInstance.setParameterByID(_shotDistanceAttenuation, 1);
            }
            else
            {
                _shotInstance.setParameterByID(_shotDistanceAttenuation, 0);
            }
            // The outro parameter is cleared before start so a value of 1 left by an earlier
            // EndShotEvent does not carry into the new shot.
            _shotInstance.setParameterByID(_shotToOutro, 0);

            _shotInstance.start();
        }

        public void EndShotEvent()
        {
            // Only the parameter changes here; the instance is not stopped, and how the outro ends
            // is left to the event's own content.
            _shotInstance.setParameterByID(_shotToOutro, 1);
        }

        /// <summary>
        /// Same pattern as PlayShotEvent, with a distance-attenuation parameter but no outro
        /// parameter.
        /// </summary>
        public void PlayFailEvent()
        {
            _failLightdriveInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(transform.position));
            if (!GeometryUtility.TestPlanesAABB(CameraManager.Instance.StoredCameraInfo.Planes, _collider.bounds))
            {
                _failLightdriveInstance.setParameterByID(_failLightdriveDistanceAttenuation, 1);
            }
            else
            {
                _failLightdriveInstance.setParameterByID(_failLightdriveDistanceAttenuation, 0);
            }

            _failLightdriveInstance.start();
        }

        public void PlayAlternativeFirePreparation()
        {
            _alternativeFirePreparationInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(transform.position));
            _alternativeFirePreparationInstance.start();
        }

        public void StopAlternativeFirePreparation()
        {
            // ALLOWFADEOUT lets the event play out its fade instead of cutting off immediately.
            _alternativeFirePreparationInstance.stop(STOP_MODE.ALLOWFADEOUT);
        }

        public void PlayAlternativeFireExplosion()
        {
            _alternativeFireExplosionInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(transform.position));
            _alternativeFireExplosionInstance.start();
        }

        /// <summary>
        /// Position comes from this component's transform, and the visibility test matches
        /// PlayShotEvent.
        /// </summary>
        public void PlayCompanionSwitchOn(Transform t)
        {
            _companionSwitchOnInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(transform.position));
            if (!GeometryUtility.TestPlanesAABB(CameraManager.Instance.StoredCameraInfo.Planes, _collider.bounds))
            {
                _companionSwitchOnInstance.setParameterByID(_companionSwitchOnDistanceAttenuation, 1);
            }
            else
            {
                _companionSwitchOnInstance.setParameterByID(_companionSwitchOnDistanceAttenuation, 0);
            }

            _companionSwitchOnInstance.start();
        }

        /// <summary>
        /// Mirrors PlayCompanionSwitchOn with the switch-off instance and its own cached parameter
        /// id.
        /// </summary>
        public void PlayCompanionSwitchOff(Transform t)
        {
            _companionSwitchOffInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(transform.position));
            if (!GeometryUtility.TestPlanesAABB(CameraManager.Instance.StoredCameraInfo.Planes, _collider.bounds))
            {
                _companionSwitchOffInstance.setParameterByID(_companionSwitchOffDistanceAttenuation, 1);
            }
            else
            {
                _companionSwitchOffInstance.setParameterByID(_companionSwitchOffDistanceAttenuation, 0);
            }

            _companionSwitchOffInstance.start();
        }

        private void OnDestroy()
        {
            // The preparation loop is stopped with fade-out; every instance is released.
            _shotInstance.release();
            // The stop comes before the releases below because FMOD destroys a released instance
            // only after it has stopped.
            _alternativeFirePreparationInstance.stop(STOP_MODE.ALLOWFADEOUT);
            _failLightdriveInstance.release();
            _alternativeFirePreparationInstance.release();
            _alternativeFireExplosionInstance.release();
            _companionSwitchOnInstance.release();
            _companionSwitchOffInstance.release();
        }
    }
}
