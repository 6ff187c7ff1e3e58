/*
 * Plays the bridge's opening and closing FMOD events and adjusts their attenuation while a camera
 * listener overlaps the bridge. SetupSfx must be called first: it stores the BridgePlate, takes
 * its Collider2D and builds both event instances with their parameter IDs. The Play and End
 * methods switch between the two events and drive each one's outro parameter. A coroutine started
 * on collision with the tagged listener keeps the 3D position, maximum distance and on-screen
 * parameter up to date until the listener leaves. Pause and resume UI events pause both instances,
 * and OnDestroy stops and releases them.
 */
using System.Collections;
using FMODUnity;
using JetBrains.Annotations;
using MoreMountains.Tools;
using UnityEngine;

namespace SelveRa.EvbeLia 
{
    public class BridgeSoundEffects : MonoBehaviour, MMEventListener<UIEvents.PauseGameEvent>, MMEventListener<UIEvents.ResumeGameEvent>
    {
        #region FMOD
        
        // Events
        [FMODUnity.EventRef]
        [UsedImplicitly]
        public string _bridgeOpening = "";
        [FMODUnity.EventRef] [UsedImplicitly] 
        public string _bridgeClosing = "";

        // Instances
        private FMOD.Studio.EventInstance _bridgeOpeningInstance;
        /// <summary>
        /// Parameter IDs are looked up once by name in Initialization and reused for every later
        /// set call.
        /// </summary>
        private FMOD.Studio.PARAMETER_ID _bridgeOpeningOnScreenAttenuation;
        private FMOD.Studio.PARAMETER_ID _bridgeOpeningToOutro;
        
        private FMOD.Studio.EventInstance _bridgeClosingInstance;
        private FMOD.Studio.PARAMETER_ID _bridgeClosingOnScreenAttenuation;
        private FMOD.Studio.PARAMETER_ID _bridgeClosingToOutro;
        
        #endregion

        private BridgePlate _myObject;
        private Collider2D _collider;

        private Coroutine _spatializeCoroutine;
        private float _maxSpatializeDistance;

        #region Initialization

        /// <summary>
        /// Releases the instances of any earlier setup before Initialization replaces them with new
        /// ones.
        /// </summary>
        internal void SetupSfx(BridgePlate bridgePlate)
        {
            _myObject = bridgePlate;
            _bridgeOpeningInstance.release();
            _bridgeClosingInstance.release();
            Initialization();
        }
        
        /// <summary>
        /// Get Data Object references
        /// Create instance
        /// Get parameters references
        /// Set parameters by default
        /// </summary>
        private void Initialization()
        {
            // The collider comes from the plate's GameObject, not this one; UpdateSpatialization
            // tests its bounds against the camera.
            _collider = _myObject.GetComponent<Collider2D>();
            // Opening instance creation and 3D attributes
            _bridgeOpeningInstance = RuntimeManager.CreateInstance(_bridgeOpening);
            _bridgeOpeningInstance.set3DAttributes(_myObject.gameObject.To3DAttributes());
            
            // Get parameters
            _bridgeOpeningInstance.getDescription(out var eventDescription);
            eventDescription.getParameterDescriptionByName(FMODEventsAndParameters.P_DISTANCE_ATTENUATION_ACTIVE, out var attenuationOnOffParamDesc);
            _bridgeOpeningOnScreenAttenuation = attenuationOnOffParamDesc.id;
            eventDescription.getParameterDescriptionByName(FMODEventsAndParameters.P_TO_OUTRO, out var toOutroParamDesc);
            _bridgeOpeningToOutro = toOutroParamDesc.id;
            
            // Closing instance creation and 3D attributes
            _bridgeClosingInstance = RuntimeManager.CreateInstance(_bridgeClosing);
            _bridgeClosingInstance.set3DAttributes(_myObject.gameObject.To3DAttributes());
            
            // Get parameters
            _bridgeClosingInstance.getDescription(out eventDescription);
            eventDescription.getParameterDescriptionByName(FMODEventsAndParameters.P_DISTANCE_ATTENUATION_ACTIVE, out attenuationOnOffParamDesc);
            _bridgeClosingOnScreenAttenuation = attenuationOnOffParamDesc.id;
            eventDescription.getParameterDescriptionByName(FMODEventsAndParameters.P_TO_OUTRO, out toOutroParamDesc);
            _bridgeClosingToOutro = toOutroParamDesc.id;
            
            // Set parameters by default
            _bridgeOpeningInstance.setParameterByID(_bridgeOpeningOnScreenAttenuation, 1);
            // Both events start in the off-screen state (1); UpdateSpatialization switches them to
            // 0 while the plate is inside the camera's planes.
            _bridgeClosingInstance.setParameterByID(_bridgeClosingOnScreenAttenuation, 1);
        
            // Init spatial distance to zero
            _maxSpatializeDistance = 0;
        }
        
        #endregion

        #region Sound Design API

        /// <summary>
        /// Stops the closing event with a fade-out before starting the opening one, and resets the
        /// outro parameter to 0 because EndOpeningEvent may have left it at 1.
        /// </summary>
        public void PlayOpeningEvent()
        {
            _bridgeClosingInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            _bridgeOpeningInstance.start();
            _bridgeOpeningInstance.setParameterByID(_bridgeOpeningToOutro, 0);
        }

        /// <summary>
        /// Mirror of PlayOpeningEvent for the closing event.
        /// </summary>
        public void PlayClosingEvent()
        {
            _bridgeOpeningInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            _bridgeClosingInstance.start();
            _bridgeClosingInstance.setParameterByID(_bridgeClosingToOutro, 0);
        }

        /// <summary>
        /// Sets the outro parameter to 1 on the opening instance; PlayOpeningEvent puts it back to
        /// 0 on the next start.
        /// </summary>
        public void EndOpeningEvent()
        {
            _bridgeOpeningInstance.setParameterByID(_bridgeOpeningToOutro, 1);
        }

        public void EndClosingEvent()
        {
            _bridgeClosingInstance.setParameterByID(_bridgeClosingToOutro, 1);
        }
        
        #endregion

        /// <summary>
        /// Loops every SOUND_SPATIALIZATION_UPDATE_TIME seconds until stopped. The maximum distance
        /// follows the listener box's width, read again on each pass so size changes are picked up.
        /// The on-screen parameter is 0 while the plate collider's bounds intersect the stored
        /// camera planes and 1 otherwise.
        /// </summary>
        private IEnumerator UpdateSpatialization(BoxCollider2D boxCollider2D)
        {
            WaitForSeconds spatializeWait = new WaitForSeconds(FMODEventsAndParameters.SOUND_SPATIALIZATION_UPDATE_TIME);
            while (true)
            {
                _maxSpatializeDistance = boxCollider2D.size.x;
                // With no collider found on the plate, both events are treated as off-screen.
                if(_collider != null && GeometryUtility.TestPlanesAABB(CameraManager.Instance.StoredCameraInfo.Planes, _collider.bounds)) 
                {
                    _bridgeOpeningInstance.setParameterByID(_bridgeOpeningOnScreenAttenuation, 0);
                    _bridgeClosingInstance.setParameterByID(_bridgeClosingOnScreenAttenuation, 0);
                }
                else
                {
                    _bridgeOpeningInstance.setParameterByID(_bridgeOpeningOnScreenAttenuation, 1);
                    _bridgeClosingInstance.setParameterByID(_bridgeClosingOnScreenAttenuation, 1);
                }
                _bridgeOpeningInstance.setProperty(FMOD.Studio.EVENT_PROPERTY.MAXIMUM_DISTANCE, _maxSpatializeDistance);
                _bridgeOpeningInstance.set3DAttributes(_myObject.gameObject.To3DAttributes());
                
                _bridgeClosingInstance.setProperty(FMOD.Studio.EVENT_PROPERTY.MAXIMUM_DISTANCE, _maxSpatializeDistance);
                _bridgeClosingInstance.set3DAttributes(_myObject.gameObject.To3DAttributes());

                yield return spatializeWait;
            }
        }

        private void OnCollisionEnter2D(Collision2D other)
        {
            if (other.gameObject.CompareTag(GameLayersAndTags.T_CAMERA_SOUND_DESIGN_LISTENER))
            {
                // Stopping the previous coroutine keeps a single spatialization loop running.
                if(_spatializeCoroutine != null)
                    StopCoroutine(_spatializeCoroutine);
                _spatializeCoroutine = StartCoroutine(UpdateSpatialization(other.gameObject
                    .GetComponent<BoxCollider2D>()));
            }
        }

        private void OnCollisionExit2D(Collision2D other)
        {
            if (other.gameObject.CompareTag(GameLayersAndTags.T_CAMERA_SOUND_DESIGN_LISTENER))
            {
                if(_spatializeCoroutine != null)
                    StopCoroutine(_spatializeCoroutine);
                
                // Restores the off-screen state that Initialization set, with a maximum distance
                // of zero, once the listener no longer touches the bridge.
                _bridgeOpeningInstance.setParameterByID(_bridgeOpeningOnScreenAttenuation, 1);
                _bridgeClosingInstance.setParameterByID(_bridgeClosingOnScreenAttenuation, 1);
                _maxSpatializeDistance = 0;
                _bridgeOpeningInstance.setProperty(FMOD.Studio.EVENT_PROPERTY.MAXIMUM_DISTANCE, _maxSpatializeDistance);
                _bridgeOpeningInstance.set3DAttributes(_myObject.gameObject.To3DAttributes());
                _bridgeClosingInstance.setProperty(FMOD.Studio.EVENT_PROPERTY.MAXIMUM_DISTANCE, _maxSpatializeDistance);
                _bridgeClosingInstance.set3DAttributes(_myObject.gameObject.To3DAttributes());
            }
        }

        /// <summary>
        /// Pause and resume events are only received while this component is enabled.
        /// </summary>
        private void OnEnable()
        {
            this.MMEventStartListening<UIEvents.PauseGameEvent>();
            this.MMEventStartListening<UIEvents.ResumeGameEvent>();
        }

        private void OnDisable()
        {
            this.MMEventStopListening<UIEvents.PauseGameEvent>();
            this.MMEventStopListening<UIEvents.ResumeGameEvent>();
        }

        public void OnMMEvent(UIEvents.PauseGameEvent eventType)
        {
            _bridgeOpeningInstance.setPaused(true);
            _bridgeClosingInstance.setPaused(true);
        }

        public void OnMMEvent(UIEvents.ResumeGameEvent eventType)
        {
            _bridgeOpeningInstance.setPaused(false);
            _bridgeClosingInstance.setPaused(false);
        }

        /// <summary>
        /// Stopping with a fade-out comes before release so the events end smoothly; release then
        /// lets FMOD free the instances once they have stopped.
        /// </summary>
        private void OnDestroy()
        {
            if (_spatializeCoroutine != null)
                StopCoroutine(_spatializeCoroutine);
            
            // Stopping all events.
            _bridgeOpeningInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            _bridgeClosingInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            _bridgeOpeningInstance.release();
            _bridgeClosingInstance.release();
        }
    }
}
