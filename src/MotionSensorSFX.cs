/*
 * Holds one FMOD event instance for sensor activation, created in Awake and released in OnDestroy.
 * Trigger entry and exit by the sound-design listener flip _hearable. Each PlayActivatedEvent call
 * first sets the attenuation parameter (0 on screen, 1 off screen) and the maximum distance (the
 * listener collider size from CameraManager when hearable, else 0), then updates the position and
 * starts the event. These settings are worked out only when the event plays, not every frame.
 */
using UnityEngine;
using FMODUnity;
using FMOD.Studio;

namespace SelveRa.EvbeLia
{
    [RequireComponent(typeof(Collider2D))]
    public class MotionSensorSFX : MonoBehaviour
    {
        #region References
        //References
        [EventRef]public string _sensorActivated = "";        
        private EventInstance _sensorActivatedInstance;
        /// <summary>
        /// Parameter ID found by name once in Initialization.
        /// </summary>
        private PARAMETER_ID _sensorActivatedOnScreenAttenuation;    
        #endregion
        #region Properties
        private Collider2D _collider;
        #endregion
        #region Specific Variables
        /// <summary>
        /// True while the listener's collider overlaps this sensor.
        /// </summary>
        private bool _hearable;
        #endregion
        #region Unity Methods
        private void Awake()
        {
            Initialization();
        }
        private void OnDestroy()
        {
            // Released without a stop call, so an instance that is still playing is freed once it
            // ends.
            _sensorActivatedInstance.release();
        }
        #endregion
        #region Initialization
        private void Initialization()
        {
            _collider = GetComponent<Collider2D>();
            _sensorActivatedInstance = RuntimeManager.CreateInstance(_sensorActivated);
            _sensorActivatedInstance.set3DAttributes(RuntimeUtils.To3DAttributes(gameObject));

            EventDescription eventDescDeployment;
            _sensorActivatedInstance.getDescription(out eventDescDeployment);
            PARAMETER_DESCRIPTION parameterDescDeployment;
            eventDescDeployment.getParameterDescriptionByName(FMODEventsAndParameters.P_DISTANCE_ATTENUATION_ACTIVE, out parameterDescDeployment);
            _sensorActivatedOnScreenAttenuation = parameterDescDeployment.id;

            // Starts as not hearable until a trigger entry says otherwise.
            _hearable = false;
        }

        #endregion
        #region PublicMethods      
        private void SetOnscreenAttenuation()
        {
            // Checks the sensor's bounds against the camera frustum planes: 0 when visible, 1 when
            // not.
            if (GeometryUtility.TestPlanesAABB(CameraManager.Instance.StoredCameraInfo.Planes, _collider.bounds))
            {
                _sensorActivatedInstance.setParameterByID(_sensorActivatedOnScreenAttenuation, 0f);
            }
            else
            {                
                _sensorActivatedInstance.setParameterByID(_sensorActivatedOnScreenAttenuation, 1f);
            }

            if (_hearable)
            {            
                // While hearable, the reach of the sound comes from the listener collider's size;
                // otherwise it is 0.
                _sensorActivatedInstance.setProperty(EVENT_PROPERTY.MAXIMUM_DISTANCE, CameraManager.Instance.GetSoundDesignColliderSize());
            }
            else
            {
                _sensorActivatedInstance.setProperty(EVENT_PROPERTY.MAXIMUM_DISTANCE, 0f);
            }

            // Sets the position last, so the event plays from where the sensor is now.
            _sensorActivatedInstance.set3DAttributes(RuntimeUtils.To3DAttributes(gameObject));
        }
        public void PlayActivatedEvent()
        {
            SetOnscreenAttenuation();
            
            _sensorActivatedInstance.start();
        }
        #endregion
        #region Triggers
        private void OnTriggerEnter2D(Collider2D other)
        {
            if (other.gameObject.CompareTag(GameLayersAndTags.T_CAMERA_SOUND_DESIGN_LISTENER))
            {
                _hearable = true;
            }
        }
        private void OnTriggerExit2D(Collider2D other)
        {
            if (other.gameObject.CompareTag(GameLayersAndTags.T_CAMERA_SOUND_DESIGN_LISTENER))
            {
                _hearable = false;
            }
        }
        #endregion
    }
}
