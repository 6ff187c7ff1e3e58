using System;
using System.Collections;
using FMODUnity;
using MoreMountains.Tools;
using UnityEngine;
using Object = System.Object;
using Random = UnityEngine.Random;

namespace SelveRa.EvbeLia {
    
    /// <summary>
    /// The trigger events that start and stop spatialization only reach this component through the
    /// collider it requires.
    /// </summary>
    [RequireComponent (typeof(Collider2D))]
    public class MachinerySoundEffects : MonoBehaviour , MMEventListener<UIEvents.PauseGameEvent>, MMEventListener<UIEvents.ResumeGameEvent> {
        /// <summary>
        /// Each event path is resolved in Awake, so it has to be set before the object is
        /// instantiated.
        /// </summary>
        [EventRef] 
        public string _fullSwitchOn = "";
        
        [EventRef] 
        public string _partialSwitchOn = "";
        
        [EventRef]
        public string _fullSwitchOff = "";
        
        [EventRef]
        public string _partialSwitchOff = "";
        
        [EventRef]
        public string _weaklightSound = "";

        /// <summary>
        /// The outro parameter lets a full switch sound play its ending section without being cut
        /// off.
        /// </summary>
        private FMOD.Studio.EventInstance _fullSwitchOnInstance;
        
        private FMOD.Studio.PARAMETER_ID _FullSwitchOnOnScreenAttenuation;
        
        private FMOD.Studio.PARAMETER_ID _fullSwitchOnOutro;
        

        private FMOD.Studio.EventInstance _partialSwitchOnInstance;
        
        private FMOD.Studio.PARAMETER_ID _partialSwitchOnOnScreenAttenuation;
        
        

        private FMOD.Studio.EventInstance _fullSwitchOffInstance;
        
        private FMOD.Studio.PARAMETER_ID _fullSwitchOffOnScreenAttenuation;
        
        private FMOD.Studio.PARAMETER_ID _fullSwitchOffOutro;
        

        private FMOD.Studio.EventInstance _partialSwitchOffInstance;
        
        private FMOD.Studio.PARAMETER_ID _partialSwitchOffOnScreenAttenuation;

        
        private FMOD.Studio.EventInstance _weaklightInstance;
        
        private FMOD.Studio.PARAMETER_ID _weaklightOnScreenAttenuation;
        
        /// <summary>
        /// This collider's bounds are tested against the camera frustum to decide whether
        /// attenuation is on.
        /// </summary>
        private Collider2D _collider;

        /// <summary>
        /// Only one spatialization loop may run at a time; entering the trigger again replaces it.
        /// </summary>
        private Coroutine _spatializeCoroutine;

        /// <summary>
        /// Zero while the listener is outside; inside, it follows the listener box width.
        /// </summary>
        private float _maxSpatializeDistance;

        private void Awake() {
            Initialization();
        }

        /// <summary>
        /// Every instance starts in the "heard everywhere" state with a maximum distance of zero,
        /// the same state OnTriggerExit2D restores.
        /// </summary>
        private void Initialization() {
            _collider = GetComponent<Collider2D>();
            
            _fullSwitchOnInstance = RuntimeManager.CreateInstance(_fullSwitchOn);
            _fullSwitchOnInstance.set3DAttributes(gameObject.To3DAttributes()); //Set the 3D attributes of the emitter of the sound.
            
            // One description and one parameter description are reused for every lookup, so each
            // id has to be copied out before the next lookup overwrites it.
            FMOD.Studio.EventDescription eventDescription;
            _fullSwitchOnInstance.getDescription(out eventDescription);
            
            FMOD.Studio.PARAMETER_DESCRIPTION parameterDescription;
            
            eventDescription.getParameterDescriptionByName(FMODEventsAndParameters.P_DISTANCE_ATTENUATION_ACTIVE, out parameterDescription);
            _FullSwitchOnOnScreenAttenuation = parameterDescription.id; //Parameter of on-screen attenuation for outer object in this attenuation model.

            // Only the two full switch events are looked up for an outro parameter; the partial
            // and weak light sounds have none.
            eventDescription.getParameterDescriptionByName(FMODEventsAndParameters.P_TO_OUTRO, out parameterDescription);
            _fullSwitchOnOutro = parameterDescription.id;
            

            _partialSwitchOnInstance = RuntimeManager.CreateInstance(_partialSwitchOn);
            _partialSwitchOnInstance.set3DAttributes(gameObject.To3DAttributes()); //Set the 3D attributes of the emitter of the sound.
            
            _partialSwitchOnInstance.getDescription(out eventDescription);
            
            eventDescription.getParameterDescriptionByName(FMODEventsAndParameters.P_DISTANCE_ATTENUATION_ACTIVE, out parameterDescription);
            _partialSwitchOnOnScreenAttenuation = parameterDescription.id; //Parameter of on-screen attenuation for outer object in this attenuation model.
            

            _fullSwitchOffInstance = RuntimeManager.CreateInstance(_fullSwitchOff);
            _fullSwitchOffInstance.set3DAttributes(gameObject.To3DAttributes()); //Set the 3D attributes of the emitter of the sound.
            
            _fullSwitchOffInstance.getDescription(out eventDescription);
            
            eventDescription.getParameterDescriptionByName(FMODEventsAndParameters.P_DISTANCE_ATTENUATION_ACTIVE, out parameterDescription);
            _fullSwitchOffOnScreenAttenuation = parameterDescription.id; //Parameter of on-screen attenuation for outer object in this attenuation model.
            
            eventDescription.getParameterDescriptionByName(FMODEventsAndParameters.P_TO_OUTRO, out parameterDescription);
            _fullSwitchOffOutro = parameterDescription.id;


            _partialSwitchOffInstance = RuntimeManager.CreateInstance(_partialSwitchOff);
            _partialSwitchOffInstance.set3DAttributes(gameObject.To3DAttributes()); //Set the 3D attributes of the emitter of the sound.
            
            _partialSwitchOffInstance.getDescription(out eventDescription);
            
            eventDescription.getParameterDescriptionByName(FMODEventsAndParameters.P_DISTANCE_ATTENUATION_ACTIVE, out parameterDescription);
            _partialSwitchOffOnScreenAttenuation = parameterDescription.id; //Parameter of on-screen attenuation for outer object in this attenuation model.
            
            
            _weaklightInstance = RuntimeManager.CreateInstance(_weaklightSound);
            _weaklightInstance.set3DAttributes(gameObject.To3DAttributes()); //Set the 3D attributes of the emitter of the sound.
            
            _weaklightInstance.getDescription(out eventDescription);
            
            eventDescription.getParameterDescriptionByName(FMODEventsAndParameters.P_DISTANCE_ATTENUATION_ACTIVE, out parameterDescription);
            _weaklightOnScreenAttenuation = parameterDescription.id; //Parameter of on-screen attenuation for outer object in this attenuation model.
            

            // Zero goes with attenuation value 1, which turns distance attenuation off, so the
            // distance is unused until the listener enters.
            _maxSpatializeDistance = 0;

            _fullSwitchOnInstance.setParameterByID(_FullSwitchOnOnScreenAttenuation,1); //By default the attenuation is disabled so the sound is heard everywhere.
            _partialSwitchOnInstance.setParameterByID(_partialSwitchOnOnScreenAttenuation,1); //By default the attenuation is disabled so the sound is heard everywhere.
            _fullSwitchOffInstance.setParameterByID(_fullSwitchOffOnScreenAttenuation,1); //By default the attenuation is disabled so the sound is heard everywhere.
            _partialSwitchOffInstance.setParameterByID(_partialSwitchOffOnScreenAttenuation,1); //By default the attenuation is disabled so the sound is heard everywhere.
            _weaklightInstance.setParameterByID(_weaklightOnScreenAttenuation,1); //By default the attenuation is disabled so the sound is heard everywhere.

            
            _fullSwitchOnInstance.setProperty(FMOD.Studio.EVENT_PROPERTY.MAXIMUM_DISTANCE,_maxSpatializeDistance); //Maximum distance for this attenuation model.
            _fullSwitchOnInstance.set3DAttributes(gameObject.To3DAttributes()); //Set 3D attributes of the attenuation model emitter.
            
            _partialSwitchOnInstance.setProperty(FMOD.Studio.EVENT_PROPERTY.MAXIMUM_DISTANCE,_maxSpatializeDistance); //Maximum distance for this attenuation model.
            _partialSwitchOnInstance.set3DAttributes(gameObject.To3DAttributes()); //Set 3D attributes of the attenuation model emitter.
            
            _fullSwitchOffInstance.setProperty(FMOD.Studio.EVENT_PROPERTY.MAXIMUM_DISTANCE,_maxSpatializeDistance); //Maximum distance for this attenuation model.
            _fullSwitchOffInstance.set3DAttributes(gameObject.To3DAttributes()); //Set 3D attributes of the attenuation model emitter.
            
            _partialSwitchOffInstance.setProperty(FMOD.Studio.EVENT_PROPERTY.MAXIMUM_DISTANCE,_maxSpatializeDistance); //Maximum distance for this attenuation model.
            _partialSwitchOffInstance.set3DAttributes(gameObject.To3DAttributes()); //Set 3D attributes of the attenuation model emitter.

            
            _weaklightInstance.setProperty(FMOD.Studio.EVENT_PROPERTY.MAXIMUM_DISTANCE,_maxSpatializeDistance); //Maximum distance for this attenuation model.
            _weaklightInstance.set3DAttributes(gameObject.To3DAttributes()); //Set 3D attributes of the attenuation model emitter.

        }
        
        /// <summary>
        /// The outro is reset to 0 before start, so a replay after EndFullSwitchOnEvent does not
        /// jump straight to the ending.
        /// </summary>
        public void PlayFullSwitchOnEvent() {      
            _fullSwitchOnInstance.setParameterByID(_fullSwitchOnOutro,0); 
            _fullSwitchOnInstance.start();
        }
        
        /// <summary>
        /// This only moves the event to its outro section; StopFullSwitchOnEvent is what actually
        /// stops it.
        /// </summary>
        public void EndFullSwitchOnEvent() {      
            _fullSwitchOnInstance.setParameterByID(_fullSwitchOnOutro,1); 
        }

        public void StopFullSwitchOnEvent() {
            _fullSwitchOnInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        }


        /// <summary>
        /// There are no End or Stop methods for the partial sounds, so they play to their natural
        /// end.
        /// </summary>
        public void PlayPartialSwitchOnEvent() {
            _partialSwitchOnInstance.start();
        }
        
        
        
        public void PlayFullSwitchOffEvent() {      
            _fullSwitchOffInstance.setParameterByID(_fullSwitchOffOutro,0); 
            _fullSwitchOffInstance.start();
        }
        
        public void EndFullSwitchOffEvent() {      
            _fullSwitchOffInstance.setParameterByID(_fullSwitchOffOutro,1); 
        }

        public void PlayPartialSwitchOffEvent() {
            _partialSwitchOffInstance.start();
        }

        public void StopFullSwitchOffEvent() {
            _fullSwitchOffInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        }

        /// <summary>
        /// The weak light sound is not paused with the game, unlike the other four.
        /// </summary>
        public void PlayWeakLightSound() {
            _weaklightInstance.start();
        }
        
        
        /// <summary>
        /// Refreshed every SOUND_SPATIALIZATION_UPDATE_TIME seconds instead of every frame. The
        /// distance follows the listener box width each pass, so a listener box 20 units wide gives
        /// a maximum distance of 20.
        /// </summary>
        private IEnumerator UpdateSpatialization(BoxCollider2D boxCollider2D) {
            WaitForSeconds waitForSeconds = new WaitForSeconds(FMODEventsAndParameters.SOUND_SPATIALIZATION_UPDATE_TIME);
            
            // The loop only ends when OnTriggerExit2D or OnDestroy stops the coroutine.
            while (true) {
                _maxSpatializeDistance = boxCollider2D.size.x ;
                
                // Attenuation turns on (value 0) only while the machine's bounds are inside the
                // camera frustum; off screen the sounds go back to being heard everywhere.
                if (GeometryUtility.TestPlanesAABB(CameraManager.Instance.StoredCameraInfo.Planes, _collider.bounds)) {
                    _fullSwitchOnInstance.setParameterByID(_FullSwitchOnOnScreenAttenuation, 0);
                    _partialSwitchOnInstance.setParameterByID(_partialSwitchOnOnScreenAttenuation, 0);
                    _fullSwitchOffInstance.setParameterByID(_fullSwitchOffOnScreenAttenuation, 0);
                    _partialSwitchOffInstance.setParameterByID(_partialSwitchOffOnScreenAttenuation, 0);
                    _weaklightInstance.setParameterByID(_weaklightOnScreenAttenuation, 0);
                }
                else {
                    _fullSwitchOnInstance.setParameterByID(_FullSwitchOnOnScreenAttenuation, 1);
                    _partialSwitchOnInstance.setParameterByID(_partialSwitchOnOnScreenAttenuation, 1);
                    _fullSwitchOffInstance.setParameterByID(_fullSwitchOffOnScreenAttenuation, 1);
                    _partialSwitchOffInstance.setParameterByID(_partialSwitchOffOnScreenAttenuation, 1);
                    _weaklightInstance.setParameterByID(_weaklightOnScreenAttenuation, 1);
                }

                // The 3D attributes are resent on every pass, so a moving machine keeps its
                // emitter position up to date.
                _fullSwitchOnInstance.setProperty(FMOD.Studio.EVENT_PROPERTY.MAXIMUM_DISTANCE, _maxSpatializeDistance); //Maximum distance for this attenuation model.
                _fullSwitchOnInstance.set3DAttributes(gameObject.To3DAttributes()); //Set 3D attributes of the attenuation model emitter.            
                
                _partialSwitchOnInstance.setProperty(FMOD.Studio.EVENT_PROPERTY.MAXIMUM_DISTANCE,_maxSpatializeDistance); //Maximum distance for this attenuation model.
                _partialSwitchOnInstance.set3DAttributes(gameObject.To3DAttributes()); //Set 3D attributes of the attenuation model emitter.
                
                _fullSwitchOffInstance.setProperty(FMOD.Studio.EVENT_PROPERTY.MAXIMUM_DISTANCE,_maxSpatializeDistance); //Maximum distance for this attenuation model.
                _fullSwitchOffInstance.set3DAttributes(gameObject.To3DAttributes()); //Set 3D attributes of the attenuation model emitter.
                
                _partialSwitchOffInstance.setProperty(FMOD.Studio.EVENT_PROPERTY.MAXIMUM_DISTANCE,_maxSpatializeDistance); //Maximum distance for this attenuation model.
                _partialSwitchOffInstance.set3DAttributes(gameObject.To3DAttributes()); //Set 3D attributes of the attenuation model emitter.
                
                _weaklightInstance.setProperty(FMOD.Studio.EVENT_PROPERTY.MAXIMUM_DISTANCE,_maxSpatializeDistance); //Maximum distance for this attenuation model.
                _weaklightInstance.set3DAttributes(gameObject.To3DAttributes()); //Set 3D attributes of the attenuation model emitter.

                yield return waitForSeconds;
            }
        }

        
        /// <summary>
        /// Any earlier loop is stopped first, so two loops never fight over the same parameters.
        /// </summary>
        private void OnTriggerEnter2D(Collider2D other)
        {
            if (other.gameObject.CompareTag(GameLayersAndTags.T_CAMERA_SOUND_DESIGN_LISTENER)) {
                if (_spatializeCoroutine!=null)
                    StopCoroutine(_spatializeCoroutine);
                
                // If the tagged object has no BoxCollider2D, GetComponent returns null and the
                // loop fails at its first read.
                _spatializeCoroutine = StartCoroutine(UpdateSpatialization(other.gameObject.GetComponent<BoxCollider2D>()));
            }
        }
        
        /// <summary>
        /// Everything is restored to the state set up in Initialization, so sounds outside the
        /// trigger are heard everywhere again.
        /// </summary>
        private void OnTriggerExit2D(Collider2D other)
        {
            if (other.gameObject.CompareTag(GameLayersAndTags.T_CAMERA_SOUND_DESIGN_LISTENER)) {
                if (_spatializeCoroutine!=null)
                    StopCoroutine(_spatializeCoroutine);
                
                _fullSwitchOnInstance.setParameterByID(_FullSwitchOnOnScreenAttenuation,1); //By default the attenuation is disabled so the sound is heard everywhere.
                _partialSwitchOnInstance.setParameterByID(_partialSwitchOnOnScreenAttenuation,1); //By default the attenuation is disabled so the sound is heard everywhere.
                _fullSwitchOffInstance.setParameterByID(_fullSwitchOffOnScreenAttenuation,1); //By default the attenuation is disabled so the sound is heard everywhere.
                _partialSwitchOffInstance.setParameterByID(_partialSwitchOffOnScreenAttenuation,1); //By default the attenuation is disabled so the sound is heard everywhere.
                _weaklightInstance.setParameterByID(_weaklightOnScreenAttenuation,1); //By default the attenuation is disabled so the sound is heard everywhere.

                _maxSpatializeDistance = 0;
                
                _fullSwitchOnInstance.setProperty(FMOD.Studio.EVENT_PROPERTY.MAXIMUM_DISTANCE,_maxSpatializeDistance); //Maximum distance for this attenuation model.
                _fullSwitchOnInstance.set3DAttributes(gameObject.To3DAttributes()); //Set 3D attributes of the attenuation model emitter.
                
                _partialSwitchOnInstance.setProperty(FMOD.Studio.EVENT_PROPERTY.MAXIMUM_DISTANCE,_maxSpatializeDistance); //Maximum distance for this attenuation model.
                _partialSwitchOnInstance.set3DAttributes(gameObject.To3DAttributes()); //Set 3D attributes of the attenuation model emitter.
                
                _fullSwitchOffInstance.setProperty(FMOD.Studio.EVENT_PROPERTY.MAXIMUM_DISTANCE,_maxSpatializeDistance); //Maximum distance for this attenuation model.
                _fullSwitchOffInstance.set3DAttributes(gameObject.To3DAttributes()); //Set 3D attributes of the attenuation model emitter.
                
                _partialSwitchOffInstance.setProperty(FMOD.Studio.EVENT_PROPERTY.MAXIMUM_DISTANCE,_maxSpatializeDistance); //Maximum distance for this attenuation model.
                _partialSwitchOffInstance.set3DAttributes(gameObject.To3DAttributes()); //Set 3D attributes of the attenuation model emitter.


                _weaklightInstance.setProperty(FMOD.Studio.EVENT_PROPERTY.MAXIMUM_DISTANCE,_maxSpatializeDistance); //Maximum distance for this attenuation model.
                _weaklightInstance.set3DAttributes(gameObject.To3DAttributes()); //Set 3D attributes of the attenuation model emitter.

            }
        }

        /// <summary>
        /// Listening is tied to enable state, so a disabled machine ignores pause and resume.
        /// </summary>
        private void OnEnable() {
            this.MMEventStartListening<UIEvents.PauseGameEvent>();
            this.MMEventStartListening<UIEvents.ResumeGameEvent>();
        }

        private void OnDisable() {
            this.MMEventStopListening<UIEvents.PauseGameEvent>();
            this.MMEventStopListening<UIEvents.ResumeGameEvent>();
        }
        
        public void OnMMEvent(UIEvents.PauseGameEvent eventType) {
            _fullSwitchOnInstance.setPaused(true);
            _partialSwitchOnInstance.setPaused(true);
            _fullSwitchOffInstance.setPaused(true);
            _partialSwitchOffInstance.setPaused(true);
        }

        public void OnMMEvent(UIEvents.ResumeGameEvent eventType) {
            _fullSwitchOnInstance.setPaused(false);
            _partialSwitchOnInstance.setPaused(false);
            _fullSwitchOffInstance.setPaused(false);
            _partialSwitchOffInstance.setPaused(false);
        }

        /// <summary>
        /// All five instances get an allow-fadeout stop so their sounds tail off, then are released.
        /// </summary>
        private void OnDestroy() {
            if (_spatializeCoroutine!=null)
                StopCoroutine(_spatializeCoroutine);

            _fullSwitchOnInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            _partialSwitchOnInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            _fullSwitchOffInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            _partialSwitchOffInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            _weaklightInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);

            _fullSwitchOnInstance.release();
            _partialSwitchOnInstance.release();
            _fullSwitchOffInstance.release();
            _partialSwitchOffInstance.release();
            _weaklightInstance.release();
        }
    }
}
