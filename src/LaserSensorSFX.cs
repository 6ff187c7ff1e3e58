/*
 * Plays two FMOD sounds for a laser sensor, a "moving" one and an "active" one, and keeps their
 * spatial settings in step with the camera. Awake creates both instances, resolves the same
 * attenuation parameter on each, and sets the parameter to 1 and the maximum distance to 0. While
 * a collider tagged as the camera sound listener overlaps this trigger, a coroutine refreshes both
 * instances on a fixed interval. It sets the parameter to 0 when _collider is inside the stored
 * camera planes and 1 when it is not, takes the maximum distance from the listener box width, and
 * updates the position. Leaving the trigger restores the Awake values, pause and resume events
 * pause both instances, and OnDestroy stops and releases them.
 */
#region Using

using FMODUnity;
using FMOD.Studio;
using UnityEngine;
using System.Collections;
using MoreMountains.Tools;
using static SelveRa.EvbeLia.UIEvents;

#endregion

namespace SelveRa.EvbeLia
{
    /// <summary>
    /// Implements the two event listener interfaces so that OnEnable and OnDisable can register and
    /// unregister this component for pause and resume broadcasts.
    /// </summary>
    public class LaserSensorSFX : MonoBehaviour, MMEventListener<PauseGameEvent>, MMEventListener<ResumeGameEvent>
    {
        #region Fields

        /// <summary>
        /// Event path read once in Awake by RuntimeManager.CreateInstance; changing it later has no
        /// effect on the existing instance.
        /// </summary>
        [EventRef]
        public string _laserSensorMoving = "";
        [EventRef]
        public string _laserSensorActive = "";
        /// <summary>
        /// Must be assigned in the inspector, because Initialization reads its gameObject during
        /// Awake with no null check; the coroutine's screen test also uses its bounds.
        /// </summary>
        [SerializeField]
        private Collider2D _collider = default;
        private EventInstance _laserSensorMovingInstance = default;
        /// <summary>
        /// Parameter ID is resolved once in Initialization so later updates can use
        /// setParameterByID instead of a name lookup.
        /// </summary>
        private PARAMETER_ID _laserSensorMovingOnScreenAttenuation = default;
        private EventInstance _laserSensorActiveInstance = default;
        private PARAMETER_ID _laserSensorActiveOnScreenAttenuation = default;

        /// <summary>
        /// Guards the moving instance so repeated PlayMovingEvent calls start it only once. For
        /// example, the calls Play, Play, Stop give one start and one stop.
        /// </summary>
        private bool _isMoving = false;

        /// <summary>
        /// Kept so that trigger enter, trigger exit and OnDestroy can stop the running
        /// spatialization loop.
        /// </summary>
        private Coroutine _spatializeCoroutine = default;
        /// <summary>
        /// Stays 0 until the listener enters, then tracks the listener box width, and goes back to
        /// 0 on exit.
        /// </summary>
        private float _maxSpatializeDistance = 0f;

        #endregion

        #region Methods

        #region FMOD Methods

        /// <summary>
        /// Metod for initialize FMODEvent.
        /// </summary>
        private void Awake()
        {
            Initialization();
        }

        /// <summary>
        /// Metod for initialize FMODEvent.
        /// </summary>
        private void Initialization()
        {
            // Initialize the movingment without distance attenuation.
            _laserSensorMovingInstance = RuntimeManager.CreateInstance(_laserSensorMoving);
            _laserSensorMovingInstance.set3DAttributes(_collider.gameObject.To3DAttributes());
            _laserSensorMovingInstance.getDescription(out EventDescription descriptionLasserMoving);
            // Both events are looked up with the same parameter name, so each event description
            // must define it for the ID to be meaningful.
            descriptionLasserMoving.getParameterDescriptionByName(FMODEventsAndParameters.P_DISTANCE_ATTENUATION_ACTIVE, out PARAMETER_DESCRIPTION idLaserMovingParameter);
            _laserSensorMovingOnScreenAttenuation = idLaserMovingParameter.id;

            // Initialize the active without distance attenuation.
            _laserSensorActiveInstance = RuntimeManager.CreateInstance(_laserSensorActive);
            _laserSensorActiveInstance.set3DAttributes(_collider.gameObject.To3DAttributes());
            // Reuses the out variables from the moving lookup; the values are overwritten with the
            // active event's description and parameter.
            _laserSensorActiveInstance.getDescription(out descriptionLasserMoving);
            descriptionLasserMoving.getParameterDescriptionByName(FMODEventsAndParameters.P_DISTANCE_ATTENUATION_ACTIVE, out idLaserMovingParameter);
            _laserSensorActiveOnScreenAttenuation = idLaserMovingParameter.id;

            // Create the distance configuration.
            _maxSpatializeDistance = 0f;

            // Set the centered position.
            _laserSensorMovingInstance.setParameterByID(_laserSensorMovingOnScreenAttenuation, 1);
            _laserSensorActiveInstance.setParameterByID(_laserSensorActiveOnScreenAttenuation, 1);
            
            // Set the default distance.
            _laserSensorMovingInstance.setProperty(EVENT_PROPERTY.MAXIMUM_DISTANCE, _maxSpatializeDistance);
            // Replaces the collider-based position set above with this object's position, which
            // the coroutine and the exit handler also use.
            _laserSensorMovingInstance.set3DAttributes(gameObject.To3DAttributes());
            _laserSensorActiveInstance.setProperty(EVENT_PROPERTY.MAXIMUM_DISTANCE, _maxSpatializeDistance);
            _laserSensorActiveInstance.set3DAttributes(gameObject.To3DAttributes());
        }

        /// <summary>
        /// Method for start the middle event.
        /// </summary>
        public void PlayMovingEvent()
        {
            if (!_isMoving)
            {
                _isMoving = true;
                _laserSensorMovingInstance.start();
            }
        }

        /// <summary>
        /// Method for start the ending event.
        /// </summary>
        public void PlayActiveEvent()
        {
            // Has no flag, unlike PlayMovingEvent, so each call starts the active instance again.
            _laserSensorActiveInstance.start();
        }

        /// <summary>
        /// Method for stop the middle event.
        /// </summary>
        public void StopMovingEvent()
        {
            if (_isMoving)
            {
                _isMoving = false;
                _laserSensorMovingInstance.stop(STOP_MODE.ALLOWFADEOUT);
            }
        }

        /// <summary>
        /// Method for stop the ending event.
        /// </summary>
        public void StopActiveEvent()
        {
            _laserSensorActiveInstance.stop(STOP_MODE.ALLOWFADEOUT);
        }

        /// <summary>
        /// Method that update the spatialization for start event.
        /// </summary>
        private IEnumerator UpdateSpatialization(BoxCollider2D boxCollider2D)
        {
            // Create the update delay.
            WaitForSeconds w = new WaitForSeconds(FMODEventsAndParameters.SOUND_SPATIALIZATION_UPDATE_TIME);
            // Runs until StopCoroutine is called from the trigger handlers or OnDestroy, with one
            // refresh per SOUND_SPATIALIZATION_UPDATE_TIME. For example, a listener box 20 units
            // wide gives a maximum distance of 20.
            while (true)
            {
                // Set the information.
                _maxSpatializeDistance = boxCollider2D.size.x;

                // Check if the event is on screen.
                if (_collider != null && GeometryUtility.TestPlanesAABB(CameraManager.Instance.StoredCameraInfo.Planes, _collider.bounds))
                {
                    // Bounds that intersect the camera planes count as on screen and get 0;
                    // everything else, including a missing _collider, gets 1.
                    _laserSensorMovingInstance.setParameterByID(_laserSensorMovingOnScreenAttenuation, 0);
                    _laserSensorActiveInstance.setParameterByID(_laserSensorActiveOnScreenAttenuation, 0);
                }
                else
                {
                    _laserSensorMovingInstance.setParameterByID(_laserSensorMovingOnScreenAttenuation, 1);
                    _laserSensorActiveInstance.setParameterByID(_laserSensorActiveOnScreenAttenuation, 1);
                }

                // Set the distance.
                _laserSensorMovingInstance.setProperty(EVENT_PROPERTY.MAXIMUM_DISTANCE, _maxSpatializeDistance);
                // Position is resent on each tick so a moving sensor keeps its sound in place.
                _laserSensorMovingInstance.set3DAttributes(gameObject.To3DAttributes());
                _laserSensorActiveInstance.setProperty(EVENT_PROPERTY.MAXIMUM_DISTANCE, _maxSpatializeDistance);
                _laserSensorActiveInstance.set3DAttributes(gameObject.To3DAttributes());

                // Wait the delay.
                yield return w;
            }
        }

        /// <summary>
        /// Method that start the spatialization of start.
        /// </summary>
        private void OnTriggerEnter2D(Collider2D other)
        {
            // Triggers from any other tag are ignored.
            if (other.gameObject.CompareTag(GameLayersAndTags.T_CAMERA_SOUND_DESIGN_LISTENER))
            {
                // Stops any earlier loop first so only one coroutine writes to the instances.
                if (_spatializeCoroutine != null)
                    StopCoroutine(_spatializeCoroutine);

                // The listener object needs a BoxCollider2D, since the loop reads its size on
                // every tick.
                _spatializeCoroutine = StartCoroutine(UpdateSpatialization(other.gameObject.GetComponent<BoxCollider2D>()));
            }
        }

        /// <summary>
        /// Method that stop the spatialization of start.
        /// </summary>
        private void OnTriggerExit2D(Collider2D other)
        {
            if (other.gameObject.CompareTag(GameLayersAndTags.T_CAMERA_SOUND_DESIGN_LISTENER))
            {
                if (_spatializeCoroutine != null)
                    StopCoroutine(_spatializeCoroutine);

                // Restores exactly the values Initialization set, so the sounds behave the same as
                // before the listener entered.
                _maxSpatializeDistance = 0f;
                _laserSensorMovingInstance.setParameterByID(_laserSensorMovingOnScreenAttenuation, 1);
                _laserSensorActiveInstance.setParameterByID(_laserSensorActiveOnScreenAttenuation, 1);

                _laserSensorMovingInstance.setProperty(EVENT_PROPERTY.MAXIMUM_DISTANCE, _maxSpatializeDistance);
                _laserSensorMovingInstance.set3DAttributes(gameObject.To3DAttributes());
                _laserSensorActiveInstance.setProperty(EVENT_PROPERTY.MAXIMUM_DISTANCE, _maxSpatializeDistance);
                _laserSensorActiveInstance.set3DAttributes(gameObject.To3DAttributes());
            }
        }

        #endregion

        #region Events Methods

        /// <summary>
        /// Metod for initialize the method listener.
        /// </summary>
        private void OnEnable()
        {
            // Paired with OnDisable so a disabled sensor receives no pause or resume events.
            this.MMEventStartListening<PauseGameEvent>();
            this.MMEventStartListening<ResumeGameEvent>();
        }

        /// <summary>
        /// Metod for deactivate the method listener.
        /// </summary>
        private void OnDisable()
        {
            this.MMEventStopListening<PauseGameEvent>();
            this.MMEventStopListening<ResumeGameEvent>();
        }

        /// <summary>
        /// Metod for pause the game.
        /// </summary>
        public void OnMMEvent(PauseGameEvent eventType)
        {
            // Pausing rather than stopping keeps the playback position, so the resume handler
            // continues from the same point.
            _laserSensorMovingInstance.setPaused(true);
            _laserSensorActiveInstance.setPaused(true);
        }

        /// <summary>
        /// Metod for resume the game.
        /// </summary>
        public void OnMMEvent(ResumeGameEvent eventType)
        {
            _laserSensorMovingInstance.setPaused(false);
            _laserSensorActiveInstance.setPaused(false);
        }

        #endregion

        #region Destroy Methods

        /// <summary>
        /// Method for destroy.
        /// </summary>
        private void OnDestroy()
        {
            // The event instances are stopped with fade-out and then released here.
            if (_spatializeCoroutine != null)
                StopCoroutine(_spatializeCoroutine);

            // Each instance is stopped before release; FMOD frees a released instance only after
            // it stops, so the fade-out can still finish.
            _laserSensorMovingInstance.stop(STOP_MODE.ALLOWFADEOUT);
            _laserSensorActiveInstance.stop(STOP_MODE.ALLOWFADEOUT);
            _laserSensorMovingInstance.release();
            _laserSensorActiveInstance.release();
        }

        #endregion

        #endregion
    }
}
