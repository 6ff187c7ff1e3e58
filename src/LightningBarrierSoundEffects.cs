/*
 * Plays two FMOD events for a barrier: a static event that can be started and stopped, and a
 * disintegrate event that is started. Both instances are created in Awake and released in
 * OnDestroy. They start with the on-screen attenuation parameter at 1 and a maximum distance of 0.
 * While a collider tagged as the sound-design listener overlaps the barrier, a coroutine runs
 * every frame: it sets the maximum distance to the listener box's width and the parameter to 0
 * when the barrier is inside the camera view, or 1 when it is not. When the listener leaves, the
 * starting values are restored.
 */
using UnityEngine;
using FMODUnity;
using FMOD.Studio;
using System.Collections;

namespace SelveRa.EvbeLia
{
    [RequireComponent(typeof(Collider2D))]
    public class LightningBarrierSoundEffects : MonoBehaviour
    {
        #region References
        //References
        private EventInstance _lightningDisintegrateInstance;
        /// <summary>
        /// Parameter ID found by name once in Initialization, so every later update sets the value
        /// by ID.
        /// </summary>
        private PARAMETER_ID _lightningDisintegrateOnScreenAttenuation;
        private EventInstance _lightningStaticInstance;
        private PARAMETER_ID _lightningStaticOnScreenAttenuation;
        private Collider2D _collider;
        /// <summary>
        /// Handle of the running spatialization loop, kept so a new trigger entry or an exit can
        /// stop it first and two loops never write to the same instances.
        /// </summary>
        private Coroutine _spatializeCoroutine;
        #endregion
        #region Properties
        //Properties
        [EventRef] public string _lightningDisintegrate = ""; 
        /// <summary>
        /// Event paths that Awake turns into instances, so they must be set before the object
        /// awakes.
        /// </summary>
        [EventRef] public string _lightningStatic = "";
        #endregion
        #region Specific Variables
        //Specific Variables
        private float _maxSpatializeDistance;
        #endregion

        #region Unity Methods
        private void Awake()
        {
            Initialization();
        }
        #endregion

        #region Initialization
        /// <summary>
        /// Each instance must exist before its description is read, because the parameter ID comes
        /// from that description.
        /// </summary>
        private void Initialization()
        {
            _collider = GetComponent<Collider2D>();
            _lightningDisintegrateInstance = RuntimeManager.CreateInstance(_lightningDisintegrate);
            _lightningDisintegrateInstance.set3DAttributes(RuntimeUtils.To3DAttributes(gameObject));

            // These description locals are filled for the disintegrate event and then reused for
            // the static event below.
            EventDescription eventDescDeployment;
            _lightningDisintegrateInstance.getDescription(out eventDescDeployment);
            PARAMETER_DESCRIPTION parameterDescDeployment;
            eventDescDeployment.getParameterDescriptionByName(FMODEventsAndParameters.P_DISTANCE_ATTENUATION_ACTIVE, out parameterDescDeployment);
            _lightningDisintegrateOnScreenAttenuation = parameterDescDeployment.id;

            _lightningStaticInstance = RuntimeManager.CreateInstance(_lightningStatic);
            _lightningStaticInstance.set3DAttributes(RuntimeUtils.To3DAttributes(gameObject));

            _lightningStaticInstance.getDescription(out eventDescDeployment);            
            eventDescDeployment.getParameterDescriptionByName(FMODEventsAndParameters.P_DISTANCE_ATTENUATION_ACTIVE, out parameterDescDeployment);
            _lightningStaticOnScreenAttenuation = parameterDescDeployment.id;

            // Same starting state that OnTriggerExit2D restores: parameter at 1 and maximum
            // distance 0, until a listener enters.
            _maxSpatializeDistance = 0f;
            _lightningDisintegrateInstance.setParameterByID(_lightningDisintegrateOnScreenAttenuation, 1f);
            _lightningStaticInstance.setParameterByID(_lightningStaticOnScreenAttenuation, 1f);

            // MAXIMUM_DISTANCE overrides the event's own maximum distance for this instance only.
            _lightningDisintegrateInstance.setProperty(EVENT_PROPERTY.MAXIMUM_DISTANCE, _maxSpatializeDistance);          
            _lightningDisintegrateInstance.set3DAttributes(RuntimeUtils.To3DAttributes(gameObject));

            _lightningStaticInstance.setProperty(EVENT_PROPERTY.MAXIMUM_DISTANCE, _maxSpatializeDistance);
            _lightningStaticInstance.set3DAttributes(RuntimeUtils.To3DAttributes(gameObject));
        }
        #endregion

        #region Public Methods
        public void PlayLightningStaticEvent()
        {
            _lightningStaticInstance.start();
        }
        /// <summary>
        /// ALLOWFADEOUT lets the event play its fade-out before stopping; it does not cut off at
        /// once.
        /// </summary>
        public void StopLightningStaticEvent()
        {
            _lightningStaticInstance.stop(STOP_MODE.ALLOWFADEOUT);
        }

        /// <summary>
        /// The disintegrate instance is started here and stopped only in OnDestroy.
        /// </summary>
        public void PlayLightningDisintegrateEvent()
        {
            _lightningDisintegrateInstance.start();
        }
        #endregion

        #region Collision
        /// <summary>
        /// Runs until StopCoroutine ends it and yields once per frame after rendering. The width of
        /// the listener's box becomes the maximum distance; for example, a box with size.x of 20
        /// gives a maximum distance of 20 on both events.
        /// </summary>
        private IEnumerator UpdateSpatialization(BoxCollider2D boxCollider2D)
        {
            WaitForEndOfFrame w = new WaitForEndOfFrame();
            while (true) 
            {
                _maxSpatializeDistance = boxCollider2D.size.x;

                // Tests the barrier's world bounds against the stored camera frustum planes: 0
                // while visible on screen, 1 while off-screen.
                if (GeometryUtility.TestPlanesAABB(CameraManager.Instance.StoredCameraInfo.Planes, _collider.bounds))
                {
                    _lightningDisintegrateInstance.setParameterByID(_lightningDisintegrateOnScreenAttenuation, 0f);
                    _lightningStaticInstance.setParameterByID(_lightningStaticOnScreenAttenuation, 0f);
         
                }
                else 
                {
                    _lightningDisintegrateInstance.setParameterByID(_lightningDisintegrateOnScreenAttenuation, 1f);
                    _lightningStaticInstance.setParameterByID(_lightningStaticOnScreenAttenuation, 1f);
                }

                // Both instances also get the barrier's current position on every pass, so they
                // follow it if it moves.
                _lightningDisintegrateInstance.setProperty(EVENT_PROPERTY.MAXIMUM_DISTANCE, _maxSpatializeDistance);
                _lightningDisintegrateInstance.set3DAttributes(RuntimeUtils.To3DAttributes(gameObject));

                _lightningStaticInstance.setProperty(EVENT_PROPERTY.MAXIMUM_DISTANCE, _maxSpatializeDistance);
                _lightningStaticInstance.set3DAttributes(RuntimeUtils.To3DAttributes(gameObject));
                // One WaitForEndOfFrame object is created before the loop and reused on every
                // pass.
                yield return w;
                
            }
        }
        private void OnTriggerEnter2D(Collider2D other)
        {                        
            // Only the listener tag starts spatialization; other colliders are ignored.
            if (other.gameObject.CompareTag(GameLayersAndTags.T_CAMERA_SOUND_DESIGN_LISTENER))
            {                
                // A second entry stops the old loop before starting a new one.
                if (_spatializeCoroutine != null)
                {
                    StopCoroutine(_spatializeCoroutine);
                }

                // The loop reads the listener's BoxCollider2D, so the listener object is expected
                // to carry one.
                _spatializeCoroutine = StartCoroutine(UpdateSpatialization(other.gameObject.GetComponent<BoxCollider2D>()));
            }
        }
        private void OnTriggerExit2D(Collider2D other)
        {            
            if (other.gameObject.CompareTag(GameLayersAndTags.T_CAMERA_SOUND_DESIGN_LISTENER))
            {
                if (_spatializeCoroutine != null)
                {
                    StopCoroutine(_spatializeCoroutine);
                }

                // Stops the loop and puts both events back to the starting state from
                // Initialization.
                _maxSpatializeDistance = 0f;
                _lightningDisintegrateInstance.setParameterByID(_lightningDisintegrateOnScreenAttenuation, 1f);
                _lightningStaticInstance.setParameterByID(_lightningStaticOnScreenAttenuation, 1f);

                _lightningDisintegrateInstance.setProperty(EVENT_PROPERTY.MAXIMUM_DISTANCE, _maxSpatializeDistance);
                _lightningDisintegrateInstance.set3DAttributes(RuntimeUtils.To3DAttributes(gameObject));

                _lightningStaticInstance.setProperty(EVENT_PROPERTY.MAXIMUM_DISTANCE, _maxSpatializeDistance);
                _lightningStaticInstance.set3DAttributes(RuntimeUtils.To3DAttributes(gameObject));
            }
        }
        #endregion

        #region Disable
        /// <summary>
        /// The loop is stopped, then both events stop with fade-out before release; FMOD frees a
        /// released instance once it has stopped.
        /// </summary>
        private void OnDestroy()
        {
            if (_spatializeCoroutine != null)
            {
                StopCoroutine(_spatializeCoroutine);
            }

            _lightningDisintegrateInstance.stop(STOP_MODE.ALLOWFADEOUT);
            _lightningStaticInstance.stop(STOP_MODE.ALLOWFADEOUT);
            _lightningDisintegrateInstance.release();
            _lightningStaticInstance.release();
        }
        #endregion
    }

}
