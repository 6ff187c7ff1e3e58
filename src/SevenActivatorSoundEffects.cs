/*
 * Plays five activator sound events through FMOD and keeps their spatial settings in step with a
 * camera listener object. Awake creates one reusable instance per event at this object's position,
 * with its attenuation parameter at 1 and a maximum distance of 0. When a trigger tagged as the
 * camera sound listener enters, a coroutine repeatedly sets the parameter to 0 or 1, depending on
 * whether this object's collider is inside the stored camera planes, and sets the maximum distance
 * to the listener box width. Leaving the trigger stops the coroutine and restores the starting
 * values. Pause and resume UI events pause all five instances, and OnDestroy stops and releases
 * them.
 */
using System.Collections;
using DG.Tweening;
using FMODUnity;
using MoreMountains.Tools;
using Unity.Collections;
using UnityEngine;

namespace SelveRa.EvbeLia
{
    /// <summary>
    /// Needs a Collider2D on the same object, both for the on-screen bounds test and to receive the
    /// trigger callbacks; the two listener interfaces are served by the OnMMEvent overloads below.
    /// </summary>
    public class SevenActivatorSoundEffects : MonoBehaviour, MMEventListener<UIEvents.PauseGameEvent>, MMEventListener<UIEvents.ResumeGameEvent>
    {
        // Declarando eventos das fmod studio events:
        [EventRef]
        public string _activatorActive = "";
        /// <summary>
        /// Each event path has a matching instance and parameter ID, both set once in
        /// Initialization. Every Play call reuses the instance, and later updates set the parameter
        /// by the stored ID.
        /// </summary>
        private FMOD.Studio.EventInstance _activatorActiveInstance;
        private FMOD.Studio.PARAMETER_ID _activatorActiveOnScreenAttenuation;

        [EventRef]
        public string _activatorInactive = "";
        private FMOD.Studio.EventInstance _activatorInactiveInstance;
        private FMOD.Studio.PARAMETER_ID _activatorInactiveOnScreenAttenuation;

        [EventRef]
        public string _activatorOneTime = "";
        private FMOD.Studio.EventInstance _activatorOneTimeInstance;
        private FMOD.Studio.PARAMETER_ID _activatorOneTimeOnScreenAttenuation;

        [EventRef]
        public string _errorActivation = "";
        private FMOD.Studio.EventInstance _errorActivationInstance;
        private FMOD.Studio.PARAMETER_ID _errorActivationOnScreenAttenuation;

        [EventRef]
        public string _activatorEnemy = "";
        private FMOD.Studio.EventInstance _activatorEnemyInstance;
        private FMOD.Studio.PARAMETER_ID _activatorEnemyOnScreenAttenuation;
        
        /// <summary>
        /// Read by the coroutine each tick; its bounds decide whether the sounds count as on
        /// screen.
        /// </summary>
        private Collider2D _collider;
        /// <summary>
        /// Handle of the running UpdateSpatialization loop, kept so that a second enter, an exit or
        /// OnDestroy can stop it.
        /// </summary>
        private Coroutine _spatializeCoroutine;
        /// <summary>
        /// Shared by all five instances as their maximum distance: 0 outside the listener trigger,
        /// and the listener box width while inside it.
        /// </summary>
        private float _maxSpatializeDistance;

        private void Awake() 
        {
            // Runs in Awake, so the instances exist before this component's OnEnable subscribes to
            // pause events that touch them.
            Initialization();
        }

        private void Initialization()
        {
            _collider = GetComponent<Collider2D>();
            
            // The instance is created once here, so repeated Play calls reuse it instead of
            // creating a new one each time.
            _activatorActiveInstance = RuntimeManager.CreateInstance(_activatorActive);
            _activatorActiveInstance.set3DAttributes(RuntimeUtils.To3DAttributes(gameObject));
            // These two out variables are reused for all five lookups below; each getDescription
            // and getParameterDescriptionByName pair overwrites them.
            FMOD.Studio.EventDescription eventDescription;
            _activatorActiveInstance.getDescription(out eventDescription);
            FMOD.Studio.PARAMETER_DESCRIPTION parameterDescription;
            // All five events are looked up with this same parameter name, so each event must
            // define a parameter by that name for its stored ID to point at something.
            eventDescription.getParameterDescriptionByName(FMODEventsAndParameters.P_DISTANCE_ATTENUATION_ACTIVE, out parameterDescription);
            _activatorActiveOnScreenAttenuation = parameterDescription.id;

            _activatorInactiveInstance = RuntimeManager.CreateInstance(_activatorInactive);
            _activatorInactiveInstance.set3DAttributes(RuntimeUtils.To3DAttributes(gameObject));
            _activatorInactiveInstance.getDescription(out eventDescription);
            eventDescription.getParameterDescriptionByName(FMODEventsAndParameters.P_DISTANCE_ATTENUATION_ACTIVE, out parameterDescription);
            _activatorInactiveOnScreenAttenuation = parameterDescription.id;

            _activatorOneTimeInstance = RuntimeManager.CreateInstance(_activatorOneTime);
            _activatorOneTimeInstance.set3DAttributes(RuntimeUtils.To3DAttributes(gameObject));
            _activatorOneTimeInstance.getDescription(out eventDescription);
            eventDescription.getParameterDescriptionByName(FMODEventsAndParameters.P_DISTANCE_ATTENUATION_ACTIVE, out parameterDescription);
            _activatorOneTimeOnScreenAttenuation = parameterDescription.id;

            _errorActivationInstance = RuntimeManager.CreateInstance(_errorActivation);
            _errorActivationInstance.set3DAttributes(RuntimeUtils.To3DAttributes(gameObject));
            _errorActivationInstance.getDescription(out eventDescription);
            eventDescription.getParameterDescriptionByName(FMODEventsAndParameters.P_DISTANCE_ATTENUATION_ACTIVE, out parameterDescription);
            _errorActivationOnScreenAttenuation = parameterDescription.id;

            _activatorEnemyInstance = RuntimeManager.CreateInstance(_activatorEnemy);
            _activatorEnemyInstance.set3DAttributes(RuntimeUtils.To3DAttributes(gameObject));
            _activatorEnemyInstance.getDescription(out eventDescription);
            eventDescription.getParameterDescriptionByName(FMODEventsAndParameters.P_DISTANCE_ATTENUATION_ACTIVE, out parameterDescription);
            _activatorEnemyOnScreenAttenuation = parameterDescription.id;

            // Starts in the outside-the-trigger state, which matches the values OnTriggerExit2D
            // restores.
            _maxSpatializeDistance = 0;

            // Value 1 is the off-screen setting, also used by the coroutine when the collider is
            // outside the camera planes and by OnTriggerExit2D.
            _activatorActiveInstance.setParameterByID(_activatorActiveOnScreenAttenuation, 1);
            _activatorInactiveInstance.setParameterByID(_activatorInactiveOnScreenAttenuation, 1);
            _activatorOneTimeInstance.setParameterByID(_activatorOneTimeOnScreenAttenuation, 1);
            _errorActivationInstance.setParameterByID(_errorActivationOnScreenAttenuation, 1);
            _activatorEnemyInstance.setParameterByID(_activatorEnemyOnScreenAttenuation, 1);

            // Applies the 0 maximum distance and refreshes the position. The same pair of calls
            // repeats on each coroutine tick and on exit.
            _activatorActiveInstance.setProperty(FMOD.Studio.EVENT_PROPERTY.MAXIMUM_DISTANCE, _maxSpatializeDistance);
            _activatorActiveInstance.set3DAttributes(RuntimeUtils.To3DAttributes(gameObject));

            _activatorInactiveInstance.setProperty(FMOD.Studio.EVENT_PROPERTY.MAXIMUM_DISTANCE, _maxSpatializeDistance);
            _activatorInactiveInstance.set3DAttributes(RuntimeUtils.To3DAttributes(gameObject));

            _activatorOneTimeInstance.setProperty(FMOD.Studio.EVENT_PROPERTY.MAXIMUM_DISTANCE, _maxSpatializeDistance);
            _activatorOneTimeInstance.set3DAttributes(RuntimeUtils.To3DAttributes(gameObject));

            _errorActivationInstance.setProperty(FMOD.Studio.EVENT_PROPERTY.MAXIMUM_DISTANCE, _maxSpatializeDistance);
            _errorActivationInstance.set3DAttributes(RuntimeUtils.To3DAttributes(gameObject));

            _activatorEnemyInstance.setProperty(FMOD.Studio.EVENT_PROPERTY.MAXIMUM_DISTANCE, _maxSpatializeDistance);
            _activatorEnemyInstance.set3DAttributes(RuntimeUtils.To3DAttributes(gameObject));
        }
        
        // Eventos:
        public void PlayActiveEvent()
        {
            // Starting an FMOD instance that is already playing restarts it, so rapid calls do not
            // layer copies of this sound.
            _activatorActiveInstance.start();
        }

        public void PlayInactiveEvent()
        {
            _activatorInactiveInstance.start();
        }

        public void PlayOneTimeEvent()
        {
            _activatorOneTimeInstance.start();
        }

        public void PlayErrorActivationEvent()
        {
            _errorActivationInstance.start();
        }

        public void PlayActivatorEnemyEvent()
        {
            _activatorEnemyInstance.start();
        }

        // pra evitar ficar dando Update e desperdiçando processamento, executa cada x tempo (variável na FMOD Event) essa checagem da câmera:
        private IEnumerator UpdateSpatialization(BoxCollider2D boxCollider2D)
        {
            // The wait object is built once and yielded on every loop, so a tick allocates no new
            // wait; the interval is a shared constant.
            WaitForSeconds waitForSeconds = new WaitForSeconds(FMODEventsAndParameters.SOUND_SPATIALIZATION_UPDATE_TIME);
            while (true)
            {
                // Re-read every tick, so a resized listener box takes effect within one interval.
                // For example, a box 20 units wide gives every instance a maximum distance of 20.
                // The listener object must carry a BoxCollider2D for this read to work.
                _maxSpatializeDistance = boxCollider2D.size.x;
                // Tests this object's collider bounds against the cached camera frustum planes.
                // Partial overlap also counts as on screen, so a collider half inside the view
                // still gets 0.
                if (GeometryUtility.TestPlanesAABB(CameraManager.Instance.StoredCameraInfo.Planes, _collider.bounds))
                {
                    // On screen, all five parameters go to 0 together, so the sounds share one
                    // attenuation state.
                    _activatorActiveInstance.setParameterByID(_activatorActiveOnScreenAttenuation, 0);
                    _activatorInactiveInstance.setParameterByID(_activatorInactiveOnScreenAttenuation, 0);
                    _activatorOneTimeInstance.setParameterByID(_activatorOneTimeOnScreenAttenuation, 0);
                    _errorActivationInstance.setParameterByID(_errorActivationOnScreenAttenuation, 0);
                    _activatorEnemyInstance.setParameterByID(_activatorEnemyOnScreenAttenuation, 0);
                }
                else
                {
                    _activatorActiveInstance.setParameterByID(_activatorActiveOnScreenAttenuation, 1);
                    _activatorInactiveInstance.setParameterByID(_activatorInactiveOnScreenAttenuation, 1);
                    _activatorOneTimeInstance.setParameterByID(_activatorOneTimeOnScreenAttenuation, 1);
                    _errorActivationInstance.setParameterByID(_errorActivationOnScreenAttenuation, 1);
                    _activatorEnemyInstance.setParameterByID(_activatorEnemyOnScreenAttenuation, 1);
                }

                // The position is refreshed on every tick, so a moving activator keeps its sounds
                // at its current location.
                _activatorActiveInstance.setProperty(FMOD.Studio.EVENT_PROPERTY.MAXIMUM_DISTANCE, _maxSpatializeDistance);
                _activatorActiveInstance.set3DAttributes(RuntimeUtils.To3DAttributes(gameObject));

                _activatorInactiveInstance.setProperty(FMOD.Studio.EVENT_PROPERTY.MAXIMUM_DISTANCE, _maxSpatializeDistance);
                _activatorInactiveInstance.set3DAttributes(RuntimeUtils.To3DAttributes(gameObject));

                _activatorOneTimeInstance.setProperty(FMOD.Studio.EVENT_PROPERTY.MAXIMUM_DISTANCE, _maxSpatializeDistance);
                _activatorOneTimeInstance.set3DAttributes(RuntimeUtils.To3DAttributes(gameObject));

                _errorActivationInstance.setProperty(FMOD.Studio.EVENT_PROPERTY.MAXIMUM_DISTANCE, _maxSpatializeDistance);
                _errorActivationInstance.set3DAttributes(RuntimeUtils.To3DAttributes(gameObject));

                _activatorEnemyInstance.setProperty(FMOD.Studio.EVENT_PROPERTY.MAXIMUM_DISTANCE, _maxSpatializeDistance);
                _activatorEnemyInstance.set3DAttributes(RuntimeUtils.To3DAttributes(gameObject));
                // The loop never ends by itself; this class stops it on trigger exit, on a repeat
                // enter and in OnDestroy.
                yield return waitForSeconds;
            }
        }

        // Pra ativar/desativar a espacialização:
        private void OnTriggerEnter2D(Collider2D other) 
        {
            // Only the tagged camera listener starts spatialization; any other collider entering
            // is ignored.
            if(other.gameObject.CompareTag(GameLayersAndTags.T_CAMERA_SOUND_DESIGN_LISTENER))
            {
                if(_spatializeCoroutine != null)
                {
                    // Stops any earlier loop before starting a new one, so two loops never write
                    // to the same instances.
                    StopCoroutine(_spatializeCoroutine);
                }
                _spatializeCoroutine = StartCoroutine(UpdateSpatialization(other.gameObject.GetComponent<BoxCollider2D>()));
            }    
        }

        private void OnTriggerExit2D(Collider2D other) 
        {
            if(other.gameObject.CompareTag(GameLayersAndTags.T_CAMERA_SOUND_DESIGN_LISTENER))
            {
                if(_spatializeCoroutine != null)
                {
                    StopCoroutine(_spatializeCoroutine);
                }
                // Leaving the listener area restores the Initialization values, parameter 1 and
                // maximum distance 0, after the loop has been stopped so it cannot overwrite them.
                _activatorActiveInstance.setParameterByID(_activatorActiveOnScreenAttenuation, 1);
                _activatorInactiveInstance.setParameterByID(_activatorInactiveOnScreenAttenuation, 1);
                _activatorOneTimeInstance.setParameterByID(_activatorOneTimeOnScreenAttenuation, 1);
                _errorActivationInstance.setParameterByID(_errorActivationOnScreenAttenuation, 1);
                _activatorEnemyInstance.setParameterByID(_activatorEnemyOnScreenAttenuation, 1);

                _maxSpatializeDistance = 0;

                _activatorActiveInstance.setProperty(FMOD.Studio.EVENT_PROPERTY.MAXIMUM_DISTANCE, _maxSpatializeDistance);
                _activatorActiveInstance.set3DAttributes(RuntimeUtils.To3DAttributes(gameObject));

                _activatorInactiveInstance.setProperty(FMOD.Studio.EVENT_PROPERTY.MAXIMUM_DISTANCE, _maxSpatializeDistance);
                _activatorInactiveInstance.set3DAttributes(RuntimeUtils.To3DAttributes(gameObject));

                _activatorOneTimeInstance.setProperty(FMOD.Studio.EVENT_PROPERTY.MAXIMUM_DISTANCE, _maxSpatializeDistance);
                _activatorOneTimeInstance.set3DAttributes(RuntimeUtils.To3DAttributes(gameObject));

                _errorActivationInstance.setProperty(FMOD.Studio.EVENT_PROPERTY.MAXIMUM_DISTANCE, _maxSpatializeDistance);
                _errorActivationInstance.set3DAttributes(RuntimeUtils.To3DAttributes(gameObject));

                _activatorEnemyInstance.setProperty(FMOD.Studio.EVENT_PROPERTY.MAXIMUM_DISTANCE, _maxSpatializeDistance);
                _activatorEnemyInstance.set3DAttributes(RuntimeUtils.To3DAttributes(gameObject));
            }    
        }

        // Eventos de pause de jogo:
        private void OnEnable()
        {
            // Subscription follows the enabled state, so a disabled component ignores pause and
            // resume events.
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
            // Pausing keeps each instance's playback position, so a resume continues the sound
            // rather than restarting it.
            _activatorActiveInstance.setPaused(true);
            _activatorInactiveInstance.setPaused(true);
            _activatorOneTimeInstance.setPaused(true);
            _errorActivationInstance.setPaused(true);
            _activatorEnemyInstance.setPaused(true);
        }

        public void OnMMEvent(UIEvents.ResumeGameEvent eventType) 
        {
            // Unpauses all five, whether or not a pause event reached them first.
            _activatorActiveInstance.setPaused(false);
            _activatorInactiveInstance.setPaused(false);
            _activatorOneTimeInstance.setPaused(false);
            _errorActivationInstance.setPaused(false);
            _activatorEnemyInstance.setPaused(false);
        }   

        // Stop de eventos caso o objeto seja destruído:
        private void OnDestroy() 
        {
            // The loop is stopped first so it does not set parameters on the instances released
            // below.
            if(_spatializeCoroutine != null)
            {
                StopCoroutine(_spatializeCoroutine);
            }
            // ALLOWFADEOUT lets a sound that is still playing end with its fade instead of cutting
            // off.
            _activatorActiveInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            _activatorInactiveInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            _activatorOneTimeInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            _errorActivationInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            _activatorEnemyInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            // Release follows stop so each instance is freed once it finishes; the handles must
            // not be used after this.
            _activatorActiveInstance.release();
            _activatorInactiveInstance.release();
            _activatorOneTimeInstance.release();
            _errorActivationInstance.release();
            _activatorEnemyInstance.release();
        }
    }
}
