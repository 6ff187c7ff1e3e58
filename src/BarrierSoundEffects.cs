/*
 * Plays three FMOD events for a barrier (lock, unlock and moving) and adjusts how they are heard
 * relative to the camera. Awake creates the instances and caches each event's distance-attenuation
 * parameter ID. It sets the parameter to 1 and the maximum distance to 0, the same values a
 * trigger exit restores. While a collider tagged as the camera sound listener overlaps this
 * object's trigger, a coroutine sets the maximum distance to the listener box width on each tick
 * and flips the parameter by camera visibility. Pause and resume UI events pause and unpause all
 * three instances, and OnDestroy stops and releases them.
 */
using System.Collections;
using DG.Tweening;
using FMODUnity;
using FMOD.Studio;
using MoreMountains.Tools;
using UnityEngine;

namespace SelveRa.EvbeLia
{
    /// <summary>
    /// Required so the 2D trigger callbacks fire and so _collider.bounds can be tested against the
    /// camera planes each tick.
    /// </summary>
    [RequireComponent(typeof(Collider2D))]
    public class BarrierSoundEffects : MonoBehaviour, MMEventListener<UIEvents.PauseGameEvent>, MMEventListener<UIEvents.ResumeGameEvent>
    {
        //FMOD Parameters & Events
        [EventRef] public string _barrierLock = "";
        /// <summary>
        /// Created once in Initialization from the _barrierLock path, started by PlayLockEvent and
        /// released in OnDestroy.
        /// </summary>
        private EventInstance _barrierLockInstance;
        /// <summary>
        /// ID of this event's distance-attenuation parameter, cached so every tick can set it by ID
        /// instead of looking it up by name.
        /// </summary>
        private PARAMETER_ID _barrierLockOnScreenAttenuation;
        /// <summary>
        /// FMOD event path for the unlock sound, read once in Initialization.
        /// </summary>
        [EventRef] public string _barrierUnlock = "";
        private EventInstance _barrierUnlockInstance;
        private PARAMETER_ID _barrierUnlockOnScreenAttenuation;
        /// <summary>
        /// FMOD event path for the sound that plays while the barrier moves.
        /// </summary>
        [EventRef] public string _barrierMoving = "";
        /// <summary>
        /// Started by PlayMovingEvent and stopped with a fade by StopMovingEvent, so the same
        /// instance is reused for each movement.
        /// </summary>
        private EventInstance _barrierMovingInstance;
        private PARAMETER_ID _barrierMovingOnScreenAttenuation;
        //FMOD coroutine
        private Collider2D _collider;
        /// <summary>
        /// Handle of the running UpdateSpatialization loop, kept so a new trigger entry, a trigger
        /// exit or OnDestroy can stop it; it is not cleared after stopping.
        /// </summary>
        private Coroutine _spatializeCoroutine;
        /// <summary>
        /// Maximum distance applied to all three events: 0 outside the listener trigger, and the
        /// listener box width inside it.
        /// </summary>
        private float _maxSpatializeDistance;

        #region In-/ Outbound Methods

        /// <summary>
        /// Instances are created here so the Play methods and the pause handlers have valid handles
        /// from the start.
        /// </summary>
        private void Awake()
        {
            Initialization();
        }
        private void Initialization()
        {
            //OffScreenAttenuation
            _collider = GetComponent<Collider2D>();

            // Position is set here and again on every spatialization tick and on trigger exit,
            // because the barrier can move.
            _barrierLockInstance = RuntimeManager.CreateInstance(_barrierLock);
            _barrierLockInstance.set3DAttributes(RuntimeUtils.To3DAttributes(gameObject.transform.position));
            // Parameter IDs belong to each event's description, so every event looks up its own ID
            // under the same shared parameter name.
            EventDescription description;
            _barrierLockInstance.getDescription(out description);
            PARAMETER_DESCRIPTION parameterDescription;
            description.getParameterDescriptionByName(FMODEventsAndParameters.P_DISTANCE_ATTENUATION_ACTIVE, out parameterDescription);
            _barrierLockOnScreenAttenuation = parameterDescription.id;

            _barrierUnlockInstance = RuntimeManager.CreateInstance(_barrierUnlock);
            _barrierUnlockInstance.set3DAttributes(RuntimeUtils.To3DAttributes(gameObject.transform.position));
            _barrierUnlockInstance.getDescription(out description);
            description.getParameterDescriptionByName(FMODEventsAndParameters.P_DISTANCE_ATTENUATION_ACTIVE, out parameterDescription);
            _barrierUnlockOnScreenAttenuation = parameterDescription.id;

            _barrierMovingInstance = RuntimeManager.CreateInstance(_barrierMoving);
            _barrierMovingInstance.set3DAttributes(RuntimeUtils.To3DAttributes(gameObject.transform.position));
            _barrierMovingInstance.getDescription(out description);
            description.getParameterDescriptionByName(FMODEventsAndParameters.P_DISTANCE_ATTENUATION_ACTIVE, out parameterDescription);
            _barrierMovingOnScreenAttenuation = parameterDescription.id;

            //Distance Spatialization
            _maxSpatializeDistance = 0.0f;

            // Every event starts with the parameter at 1, the same value used when the barrier is
            // off camera or the listener has left.
            _barrierLockInstance.setParameterByID(_barrierLockOnScreenAttenuation, 1, false);
            _barrierUnlockInstance.setParameterByID(_barrierUnlockOnScreenAttenuation, 1, false);
            _barrierMovingInstance.setParameterByID(_barrierMovingOnScreenAttenuation, 1, false);

            // A maximum distance of 0 matches what OnTriggerExit2D restores, so the state before
            // the first entry and after each exit is identical.
            _barrierLockInstance.setProperty(EVENT_PROPERTY.MAXIMUM_DISTANCE, _maxSpatializeDistance);
            _barrierLockInstance.set3DAttributes(RuntimeUtils.To3DAttributes(gameObject.transform.position));

            _barrierUnlockInstance.setProperty(EVENT_PROPERTY.MAXIMUM_DISTANCE, _maxSpatializeDistance);
            _barrierUnlockInstance.set3DAttributes(RuntimeUtils.To3DAttributes(gameObject.transform.position));

            _barrierMovingInstance.setProperty(EVENT_PROPERTY.MAXIMUM_DISTANCE, _maxSpatializeDistance);
            _barrierMovingInstance.set3DAttributes(RuntimeUtils.To3DAttributes(gameObject.transform.position));
        }
        /// <summary>
        /// Starting an FMOD instance that is already playing restarts it; the three instances are
        /// independent, so lock, unlock and moving sounds can overlap.
        /// </summary>
        public void PlayUnlockEvent()
        {
            _barrierUnlockInstance.start();
        }
        public void PlayLockEvent()
        {
            _barrierLockInstance.start();
        }
        public void PlayMovingEvent()
        {
            _barrierMovingInstance.start();
        }
        /// <summary>
        /// ALLOWFADEOUT lets the event's authored fade play out instead of cutting the sound at
        /// once.
        /// </summary>
        public void StopMovingEvent()
        {
            _barrierMovingInstance.stop(STOP_MODE.ALLOWFADEOUT);
        }
        /// <summary>
        /// Loops until a trigger exit, a new entry or OnDestroy stops it. Each pass re-reads the
        /// listener box width: for example, a box 20 units wide gives all three events a maximum
        /// distance of 20 on that pass.
        /// </summary>
        private IEnumerator UpdateSpatialization(BoxCollider2D boxCollider2D)
        {
            // One WaitForSeconds is created and reused for every pass instead of allocating a new
            // one each tick.
            WaitForSeconds w = new WaitForSeconds(FMODEventsAndParameters.SOUND_SPATIALIZATION_UPDATE_TIME);
            while (true)
            {
                //Update maximum distance
                _maxSpatializeDistance = boxCollider2D.size.x;

                //evaluate off-screen-attenuation parameter
                if (GeometryUtility.TestPlanesAABB(CameraManager.Instance.StoredCameraInfo.Planes, _collider.bounds))
                {
                    //on camera
                    _barrierLockInstance.setParameterByID(_barrierLockOnScreenAttenuation, 0f);
                    _barrierUnlockInstance.setParameterByID(_barrierUnlockOnScreenAttenuation, 0f);
                    _barrierMovingInstance.setParameterByID(_barrierMovingOnScreenAttenuation, 0f);
                }
                else
                {
                    //not on camera
                    _barrierLockInstance.setParameterByID(_barrierLockOnScreenAttenuation, 1f);
                    _barrierUnlockInstance.setParameterByID(_barrierUnlockOnScreenAttenuation, 1f);
                    _barrierMovingInstance.setParameterByID(_barrierMovingOnScreenAttenuation, 1f);
                }

                //Update spatialization distance
                _barrierLockInstance.setProperty(EVENT_PROPERTY.MAXIMUM_DISTANCE, _maxSpatializeDistance);
                _barrierLockInstance.set3DAttributes(RuntimeUtils.To3DAttributes(gameObject.transform.position));

                _barrierUnlockInstance.setProperty(EVENT_PROPERTY.MAXIMUM_DISTANCE, _maxSpatializeDistance);
                _barrierUnlockInstance.set3DAttributes(RuntimeUtils.To3DAttributes(gameObject.transform.position));

                _barrierMovingInstance.setProperty(EVENT_PROPERTY.MAXIMUM_DISTANCE, _maxSpatializeDistance);
                _barrierMovingInstance.set3DAttributes(RuntimeUtils.To3DAttributes(gameObject.transform.position));

                // Visibility and distance changes are picked up only once per
                // SOUND_SPATIALIZATION_UPDATE_TIME seconds.
                yield return w;
            }
        }
        /// <summary>
        /// Only the tagged camera listener matters. Any earlier loop is stopped first so two loops
        /// never write to the same instances, then a new loop starts with the listener's
        /// BoxCollider2D.
        /// </summary>
        private void OnTriggerEnter2D(Collider2D other)
        {
            if (other.gameObject.CompareTag(GameLayersAndTags.T_CAMERA_SOUND_DESIGN_LISTENER))
            {
                if(_spatializeCoroutine != null)
                {
                    StopCoroutine(_spatializeCoroutine);
                }
                _spatializeCoroutine = StartCoroutine(UpdateSpatialization(other.gameObject.GetComponent<BoxCollider2D>()));
            }
        }

        /// <summary>
        /// Stops the loop and puts all three events back to the Initialization values (parameter 1,
        /// maximum distance 0) at the current position.
        /// </summary>
        private void OnTriggerExit2D(Collider2D other)
        {
            if (other.gameObject.CompareTag(GameLayersAndTags.T_CAMERA_SOUND_DESIGN_LISTENER))
            {
                if (_spatializeCoroutine != null)
                {
                    StopCoroutine(_spatializeCoroutine);
                }

                _barrierLockInstance.setParameterByID(_barrierLockOnScreenAttenuation, 1f);
                _barrierUnlockInstance.setParameterByID(_barrierUnlockOnScreenAttenuation, 1f);
                _barrierMovingInstance.setParameterByID(_barrierMovingOnScreenAttenuation, 1f);

                _maxSpatializeDistance = 0;

                _barrierLockInstance.setProperty(EVENT_PROPERTY.MAXIMUM_DISTANCE, _maxSpatializeDistance);
                _barrierLockInstance.set3DAttributes(RuntimeUtils.To3DAttributes(gameObject.transform.position));

                _barrierUnlockInstance.setProperty(EVENT_PROPERTY.MAXIMUM_DISTANCE, _maxSpatializeDistance);
                _barrierUnlockInstance.set3DAttributes(RuntimeUtils.To3DAttributes(gameObject.transform.position));

                _barrierMovingInstance.setProperty(EVENT_PROPERTY.MAXIMUM_DISTANCE, _maxSpatializeDistance);
                _barrierMovingInstance.set3DAttributes(RuntimeUtils.To3DAttributes(gameObject.transform.position));
            }
        }
        #endregion
        #region Game Pause System
        /// <summary>
        /// Listening follows the enabled state, so a disabled barrier neither pauses nor resumes
        /// its sounds; OnDisable unregisters both listeners.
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
        /// <summary>
        /// Pausing keeps each instance's playback position, so ResumeGameEvent continues playback
        /// instead of restarting it.
        /// </summary>
        public void OnMMEvent(UIEvents.PauseGameEvent eventType)
        {
            _barrierLockInstance.setPaused(true);
            _barrierUnlockInstance.setPaused(true);
            _barrierMovingInstance.setPaused(true);
        }

        public void OnMMEvent(UIEvents.ResumeGameEvent eventType)
        {
            _barrierLockInstance.setPaused(false);
            _barrierUnlockInstance.setPaused(false);
            _barrierMovingInstance.setPaused(false);
        }
        /// <summary>
        /// The coroutine is stopped first so it cannot touch instances after release; release lets
        /// FMOD free each instance once its fade-out ends.
        /// </summary>
        private void OnDestroy()
        {
            if (_spatializeCoroutine != null)
            {
                StopCoroutine(_spatializeCoroutine);
            }
            _barrierLockInstance.stop(STOP_MODE.ALLOWFADEOUT);
            _barrierUnlockInstance.stop(STOP_MODE.ALLOWFADEOUT);
            _barrierMovingInstance.stop(STOP_MODE.ALLOWFADEOUT);
            _barrierLockInstance.release();
            _barrierUnlockInstance.release();
            _barrierMovingInstance.release();
        }
        #endregion
    }
}
