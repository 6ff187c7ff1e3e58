/*
 * Drives three FMOD sounds for a moving platform, all placed at this object: a start one-shot, a
 * moving loop and an end one-shot. Awake creates the instances and caches the ID of each one's
 * distance-attenuation parameter, plus the moving event's to-outro parameter; the public Play,
 * Stop and End methods then trigger them. While the object tagged as the camera sound listener
 * overlaps this collider, a coroutine periodically sets each event's maximum distance to the
 * listener box width. It also turns attenuation off while the collider is in the camera view.
 * Pause and resume UI events pause the instances, and OnDestroy stops and releases them.
 */
using System.Collections;
using FMOD.Studio;
using MoreMountains.Tools;
using UnityEngine;

namespace SelveRa.EvbeLia
{
    [RequireComponent(typeof(Collider2D))]
    public class MovingPlatformSoundEffects : MonoBehaviour,
        MMEventListener<UIEvents.PauseGameEvent>,
        MMEventListener<UIEvents.ResumeGameEvent>
    {
        /// <summary>
        /// Event paths set in the inspector are read once in Awake, so changing them later does not
        /// affect the instances already created.
        /// </summary>
        [FMODUnity.EventRef]
        public string _movingPlatformStart = "";
        [FMODUnity.EventRef]
        public string _movingPlatformMoving = "";
        [FMODUnity.EventRef]
        public string _movingPlatformEnd = "";
        
        private EventInstance _movingPlatformStartInstance;
        /// <summary>
        /// Parameter IDs are looked up once by name so that later updates can set them by ID.
        /// </summary>
        private PARAMETER_ID _movingPlatformStartOnScreenAttenuation;

        private EventInstance _movingPlatformMovingInstance;
        private PARAMETER_ID _movingPlatformMovingOnScreenAttenuation;
        private PARAMETER_ID _movingPlatformToOutro;

        private EventInstance _movingPlatformEndInstance;
        private PARAMETER_ID _movingPlatformEndOnScreenAttenuation;
        
        /// <summary>
        /// Its bounds are tested against the camera planes; RequireComponent ensures a Collider2D
        /// is present.
        /// </summary>
        private Collider2D _collider;
        private Coroutine _spatializeCoroutine;
        /// <summary>
        /// Zero while the listener is outside the trigger, and the listener box width while it is
        /// inside.
        /// </summary>
        private float _maxSpatializeDistance;

        private void Awake()
        {
            Initialization();
        }

        private void Initialization()
        {
            _collider = GetComponent<Collider2D>();
            
            // Each instance gets the same setup: create it from its path, place it at this object,
            // then read the ID of its distance-attenuation parameter from the event description.
            _movingPlatformStartInstance = FMODUnity.RuntimeManager.CreateInstance(_movingPlatformStart);
            _movingPlatformStartInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(gameObject));
            _movingPlatformStartInstance.getDescription(out var startMovingPlatformEventDescription);
            startMovingPlatformEventDescription.getParameterDescriptionByName(FMODEventsAndParameters.P_DISTANCE_ATTENUATION_ACTIVE, out var startMovingPlatformParameterDescription);
            _movingPlatformStartOnScreenAttenuation = startMovingPlatformParameterDescription.id;

            _movingPlatformMovingInstance = FMODUnity.RuntimeManager.CreateInstance(_movingPlatformMoving);
            _movingPlatformMovingInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(gameObject));
            _movingPlatformMovingInstance.getDescription(out var movingPlatformEventDescription);
            movingPlatformEventDescription.getParameterDescriptionByName(FMODEventsAndParameters.P_DISTANCE_ATTENUATION_ACTIVE, out var movingPlatformParameterDescription);
            _movingPlatformMovingOnScreenAttenuation = movingPlatformParameterDescription.id;
            // Only the moving event has the to-outro parameter looked up.
            movingPlatformEventDescription.getParameterDescriptionByName(FMODEventsAndParameters.P_TO_OUTRO, out var movingPlatformToOutroParameterDescription);
            _movingPlatformToOutro = movingPlatformToOutroParameterDescription.id;
            
            _movingPlatformEndInstance = FMODUnity.RuntimeManager.CreateInstance(_movingPlatformEnd);
            _movingPlatformEndInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(gameObject));
            _movingPlatformEndInstance.getDescription(out var endMovingPlatformEventDescription);
            endMovingPlatformEventDescription.getParameterDescriptionByName(FMODEventsAndParameters.P_DISTANCE_ATTENUATION_ACTIVE, out var endMovingPlatformParameterDescription);
            _movingPlatformEndOnScreenAttenuation = endMovingPlatformParameterDescription.id;
            
            // The starting state matches what OnTriggerExit2D restores: attenuation parameter 1,
            // maximum distance 0 and position refreshed.
            _maxSpatializeDistance = 0;
            _movingPlatformMovingInstance.setParameterByID(_movingPlatformMovingOnScreenAttenuation, 1f);
            _movingPlatformStartInstance.setParameterByID(_movingPlatformStartOnScreenAttenuation, 1f);
            _movingPlatformEndInstance.setParameterByID(_movingPlatformEndOnScreenAttenuation, 1f);
            _movingPlatformMovingInstance.setProperty(EVENT_PROPERTY.MAXIMUM_DISTANCE, _maxSpatializeDistance);
            _movingPlatformMovingInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(gameObject));
            _movingPlatformStartInstance.setProperty(EVENT_PROPERTY.MAXIMUM_DISTANCE, _maxSpatializeDistance);
            _movingPlatformStartInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(gameObject));
            _movingPlatformEndInstance.setProperty(EVENT_PROPERTY.MAXIMUM_DISTANCE, _maxSpatializeDistance);
            _movingPlatformEndInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(gameObject));
        }

        /// <summary>
        /// Starts the one-shot from its current state; the same instance is reused on every call
        /// rather than created anew.
        /// </summary>
        public void PlayStartEvent()
        {
            _movingPlatformStartInstance.start();
        }
        
        public void PlayEndEvent()
        {
            _movingPlatformEndInstance.start();
        }
        
        /// <summary>
        /// The to-outro parameter is cleared before starting so that an earlier
        /// EndMovingPlatformEvent does not carry over into the new run of the loop.
        /// </summary>
        public void PlayMovingPlatformEvent()
        {
            _movingPlatformMovingInstance.setParameterByID(_movingPlatformToOutro, 0f);
            _movingPlatformMovingInstance.start();
        }
        
        /// <summary>
        /// Stops the loop with a fade-out, unlike EndMovingPlatformEvent, which leaves it playing
        /// and only sets the to-outro parameter to 1.
        /// </summary>
        public void StopMovingPlatformEvent()
        {
            _movingPlatformMovingInstance.stop(STOP_MODE.ALLOWFADEOUT);
        }
        
        public void EndMovingPlatformEvent()
        {
            _movingPlatformMovingInstance.setParameterByID(_movingPlatformToOutro, 1f);
        }
        
        /// <summary>
        /// Runs until stopped by the trigger callbacks or OnDestroy, repeating every
        /// SOUND_SPATIALIZATION_UPDATE_TIME seconds; the WaitForSeconds is created once and reused
        /// for every wait.
        /// </summary>
        private IEnumerator UpdateSpatialization(BoxCollider2D boxCollider2D)
        {
            WaitForSeconds w = new WaitForSeconds(FMODEventsAndParameters.SOUND_SPATIALIZATION_UPDATE_TIME);
            while (true)
            {
                // Set Max Spatialization Distance
                _maxSpatializeDistance = boxCollider2D.size.x;

                // The maximum distance follows the listener box width, read again on each pass so
                // a resized box is picked up. Attenuation is set to 0 when this collider's bounds
                // lie inside or cross the camera planes stored in CameraManager, and to 1
                // otherwise.
                if (GeometryUtility.TestPlanesAABB(CameraManager.Instance.StoredCameraInfo.Planes, _collider.bounds))
                {
                    _movingPlatformMovingInstance.setParameterByID(_movingPlatformMovingOnScreenAttenuation, 0f);
                    _movingPlatformStartInstance.setParameterByID(_movingPlatformStartOnScreenAttenuation, 0f);
                    _movingPlatformEndInstance.setParameterByID(_movingPlatformEndOnScreenAttenuation, 0f);
                }
                else
                {
                    _movingPlatformMovingInstance.setParameterByID(_movingPlatformMovingOnScreenAttenuation, 1f);
                    _movingPlatformStartInstance.setParameterByID(_movingPlatformStartOnScreenAttenuation, 1f);
                    _movingPlatformEndInstance.setParameterByID(_movingPlatformEndOnScreenAttenuation, 1f);
                }
                // Position is pushed again on each pass so the sound follows the platform as it
                // moves.
                _movingPlatformMovingInstance.setProperty(EVENT_PROPERTY.MAXIMUM_DISTANCE, _maxSpatializeDistance);
                _movingPlatformMovingInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(gameObject));
                _movingPlatformStartInstance.setProperty(EVENT_PROPERTY.MAXIMUM_DISTANCE, _maxSpatializeDistance);
                _movingPlatformStartInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(gameObject));
                _movingPlatformEndInstance.setProperty(EVENT_PROPERTY.MAXIMUM_DISTANCE, _maxSpatializeDistance);
                _movingPlatformEndInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(gameObject));
                yield return w;
            }
        }

        /// <summary>
        /// Expects the listener object to carry a BoxCollider2D, which the coroutine reads on each
        /// pass. Any running loop is stopped first so only one runs per platform.
        /// </summary>
        private void OnTriggerEnter2D(Collider2D other)
        {
            if (other.gameObject.CompareTag(GameLayersAndTags.T_CAMERA_SOUND_DESIGN_LISTENER))
            {
                if (_spatializeCoroutine != null)
                {
                    StopCoroutine(_spatializeCoroutine);
                }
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

                // Restores the starting state from Initialization: maximum distance 0 and
                // attenuation 1 on all three events.
                _maxSpatializeDistance = 0;
                _movingPlatformMovingInstance.setParameterByID(_movingPlatformMovingOnScreenAttenuation, 1f);
                _movingPlatformStartInstance.setParameterByID(_movingPlatformStartOnScreenAttenuation, 1f);
                _movingPlatformEndInstance.setParameterByID(_movingPlatformEndOnScreenAttenuation, 1f);
                _movingPlatformMovingInstance.setProperty(EVENT_PROPERTY.MAXIMUM_DISTANCE, _maxSpatializeDistance);
                _movingPlatformMovingInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(gameObject));
                _movingPlatformStartInstance.setProperty(EVENT_PROPERTY.MAXIMUM_DISTANCE, _maxSpatializeDistance);
                _movingPlatformStartInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(gameObject));
                _movingPlatformEndInstance.setProperty(EVENT_PROPERTY.MAXIMUM_DISTANCE, _maxSpatializeDistance);
                _movingPlatformEndInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(gameObject));
            }
        }

        #region Set UI Pause/Resume Sound States

        /// <summary>
        /// Listening is tied to enable and disable so that a disabled component receives no pause
        /// or resume events.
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
        /// Pauses rather than stops, so resuming continues each sound from where it was.
        /// </summary>
        public void OnMMEvent(UIEvents.PauseGameEvent eventType)
        {
            _movingPlatformMovingInstance.setPaused(true);
            _movingPlatformStartInstance.setPaused(true);
            _movingPlatformEndInstance.setPaused(true);
        }

        public void OnMMEvent(UIEvents.ResumeGameEvent eventType)
        {
            _movingPlatformMovingInstance.setPaused(false);
            _movingPlatformStartInstance.setPaused(false);
            _movingPlatformEndInstance.setPaused(false);
        }

        #endregion

        /// <summary>
        /// Instances are stopped with fade-out and then released here.
        /// </summary>
        private void OnDestroy()
        {
            // The loop is stopped before the instances it writes to are released.
            if (_spatializeCoroutine != null)
            {
                StopCoroutine(_spatializeCoroutine);
            }
            _movingPlatformMovingInstance.stop(STOP_MODE.ALLOWFADEOUT);
            _movingPlatformStartInstance.stop(STOP_MODE.ALLOWFADEOUT);
            _movingPlatformEndInstance.stop(STOP_MODE.ALLOWFADEOUT);
            // Release follows stop; FMOD destroys a released instance only once it has stopped, so
            // the fade-out can still finish.
            _movingPlatformMovingInstance.release();
            _movingPlatformStartInstance.release();
            _movingPlatformEndInstance.release();
        }
    }
}
