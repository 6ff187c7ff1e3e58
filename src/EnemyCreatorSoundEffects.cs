/*
 * Plays the creator's two FMOD events, a spawn sound and a moving sound, and attenuates them by
 * whether the creator is on screen. Both event instances are created once in Awake, with the id of
 * their distance-attenuation parameter cached, and both are released in OnDestroy. The moving
 * sound stays at attenuation 1 and zero maximum distance until a collider tagged as the camera
 * sound listener enters the trigger. A coroutine then refreshes its on-screen parameter, maximum
 * distance and position on a fixed interval until the listener leaves. Pause and resume events
 * only pause the moving sound.
 */
using System.Collections;

using UnityEngine;

using MoreMountains.Tools;
using FMODUnity;
using FMOD.Studio;

namespace SelveRa.EvbeLia
{
    [RequireComponent(typeof(Collider2D))]
    public class EnemyCreatorSoundEffects : MonoBehaviour, MMEventListener<UIEvents.PauseGameEvent>,
                                             MMEventListener<UIEvents.ResumeGameEvent>
    {
        #region Serialized Fields
        [EventRef]
        public string _creatorSpawning = "";
        [EventRef]
        public string _creatorMoving = "";
        #endregion
        #region Non-Serialized Fields
        private EventInstance _creatorSpawningInstance;
        /// <summary>
        /// Parameter ids are looked up once so later updates set them by id rather than by name.
        /// </summary>
        private PARAMETER_ID _creatorSpawningOnScreenAttenuation;
        private EventInstance _creatorMovingInstance;
        private PARAMETER_ID _creatorMovingOnScreenAttenuation;
        Collider2D _collider;
        private Coroutine _spatializeCoroutine;
        /// <summary>
        /// Maximum distance for the moving sound: 0 while no listener overlaps, the listener box
        /// width while one does.
        /// </summary>
        private float _maxSpatializeDistance;
        #endregion
        #region MonoBehaviour

        private void Awake()
        {
            Initialization();
        }
        private void Initialization()
        {
            _collider = GetComponent<Collider2D>();
            _creatorSpawningInstance = RuntimeManager.CreateInstance(_creatorSpawning);
            _creatorSpawningInstance.set3DAttributes(RuntimeUtils.To3DAttributes(gameObject));
            // The id of the parameter named by
            // FMODEventsAndParameters.P_DISTANCE_ATTENUATION_ACTIVE is read from the event's
            // description.
            _creatorSpawningInstance.getDescription(out EventDescription eventDescription);
            eventDescription.getParameterDescriptionByName(FMODEventsAndParameters.P_DISTANCE_ATTENUATION_ACTIVE, out PARAMETER_DESCRIPTION parameterDescription);
            _creatorSpawningOnScreenAttenuation = parameterDescription.id;
            _creatorMovingInstance = RuntimeManager.CreateInstance(_creatorMoving);
            _creatorMovingInstance.set3DAttributes(RuntimeUtils.To3DAttributes(gameObject));
            _creatorMovingInstance.getDescription(out eventDescription);
            eventDescription.getParameterDescriptionByName(FMODEventsAndParameters.P_DISTANCE_ATTENUATION_ACTIVE, out parameterDescription);
            _creatorMovingOnScreenAttenuation = parameterDescription.id;
            // The moving sound starts out as if off screen, with attenuation 1 and maximum
            // distance 0, until a listener enters.
            _maxSpatializeDistance = 0;
            _creatorMovingInstance.setParameterByID(_creatorMovingOnScreenAttenuation,1, false);
            _creatorMovingInstance.setProperty(EVENT_PROPERTY.MAXIMUM_DISTANCE, _maxSpatializeDistance);
            _creatorMovingInstance.set3DAttributes(RuntimeUtils.To3DAttributes(gameObject));


        }
        public void PlaySpawnEvent()
        {
            // The collider's bounds are tested against the stored camera frustum planes; bounds
            // touching the view set the parameter to 0, otherwise it is set to 1.
            if (GeometryUtility.TestPlanesAABB(CameraManager.Instance.StoredCameraInfo.Planes, _collider.bounds))
            {
                _creatorSpawningInstance.setParameterByID(_creatorSpawningOnScreenAttenuation, 0, false);
            }
            else
            {
                _creatorSpawningInstance.setParameterByID(_creatorSpawningOnScreenAttenuation, 1, false);
            }
            // Each call reuses the single spawn instance made in Initialization.
            _creatorSpawningInstance.start();
        }
        public void PlayMovingEvent()
        {
            _creatorMovingInstance.start();
        }
        public void StopMovingEvent()
        {
            // ALLOWFADEOUT lets the event's fade-out play instead of cutting the sound off.
            _creatorMovingInstance.stop(STOP_MODE.ALLOWFADEOUT);
        }

        IEnumerator UpdateSpatialization(BoxCollider2D boxCollider2D)
        {
            // One WaitForSeconds object is reused for every tick of the loop.
            WaitForSeconds w = new WaitForSeconds(FMODEventsAndParameters.SOUND_SPATIALIZATION_UPDATE_TIME);
            // Runs until it is stopped by the trigger exit, a new trigger enter or OnDestroy.
            while (true)
            {
                // Read on each tick, so a listener box of width 20 gives a maximum distance of 20
                // and a resized box takes effect on the next tick.
                _maxSpatializeDistance = boxCollider2D.size.x;
                if (GeometryUtility.TestPlanesAABB(CameraManager.Instance.StoredCameraInfo.Planes, _collider.bounds))
                {
                    _creatorMovingInstance.setParameterByID(_creatorMovingOnScreenAttenuation, 0, false);
                }
                else
                {
                    _creatorMovingInstance.setParameterByID(_creatorMovingOnScreenAttenuation, 1, false);
                }
                _creatorMovingInstance.setProperty(EVENT_PROPERTY.MAXIMUM_DISTANCE, _maxSpatializeDistance);
                _creatorMovingInstance.set3DAttributes(RuntimeUtils.To3DAttributes(this.gameObject));
                yield return w;
            }
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            if (other.gameObject.CompareTag(GameLayersAndTags.T_CAMERA_SOUND_DESIGN_LISTENER))
            {
                // A previous loop is stopped so only one refresh coroutine runs at a time.
                if(_spatializeCoroutine != null)
                {
                    StopCoroutine(_spatializeCoroutine);
                }
                // The listener object must carry a BoxCollider2D, since its width drives the
                // maximum distance.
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

                // Restores the off-screen state set in Initialization.
                _creatorMovingInstance.setParameterByID(_creatorMovingOnScreenAttenuation, 1, false);
                _maxSpatializeDistance = 0;
                _creatorMovingInstance.setProperty(EVENT_PROPERTY.MAXIMUM_DISTANCE, _maxSpatializeDistance);
                _creatorMovingInstance.set3DAttributes(RuntimeUtils.To3DAttributes(this.gameObject));
            }
        }

        #endregion
        #region MM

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
        /// Only the moving sound is paused; the spawn sound plays on.
        /// </summary>
        public void OnMMEvent(UIEvents.PauseGameEvent eventType)
        {
            _creatorMovingInstance.setPaused(true);
        }

        public void OnMMEvent(UIEvents.ResumeGameEvent eventType)
        {
            _creatorMovingInstance.setPaused(false);
        }

        private void OnDestroy()
        {
            // Stops the refresh loop and releases both instances so FMOD can free them once their
            // fade-outs end.
            if(_spatializeCoroutine != null)
            {
                StopCoroutine(_spatializeCoroutine);
            }
            _creatorMovingInstance.stop(STOP_MODE.ALLOWFADEOUT);
            _creatorMovingInstance.release();
            _creatorSpawningInstance.stop(STOP_MODE.ALLOWFADEOUT);
            _creatorSpawningInstance.release();
        }
        #endregion
    }
}
