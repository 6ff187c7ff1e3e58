/*
 * Plays the teleporter's start, end, on and off sounds from four FMOD event instances created once
 * in Awake. Before each play, a camera frustum test sets an on-screen attenuation parameter: 0 on
 * screen, 1 off screen. The maximum distance becomes the camera's sound-design collider size while
 * a tagged listener is touching the object, and 0 otherwise. Pause and resume UI events pause all
 * four instances. OnDestroy stops them with a fade-out and then releases them.
 */
using MoreMountains.Tools;
using FMODUnity;
using FMOD.Studio;
using UnityEngine;
using FMODEventsAndParameters = SelveRa.EvbeLia.FMODEventsAndParameters;

namespace SelveRa.EvbeLia
{
    [RequireComponent(typeof(Collider2D))]
    public class TeleportSoundEffects : MonoBehaviour, MMEventListener<UIEvents.PauseGameEvent>, MMEventListener<UIEvents.ResumeGameEvent>
    {
        /// <summary>
        /// Event paths set in the Inspector. Each one creates a single instance in Initialization,
        /// and that instance is reused for every play.
        /// </summary>
        [EventRef] public string _teleportStart = "";
        private EventInstance _teleportStartInstance;
        /// <summary>
        /// The parameter ID is cached at startup so that each play sets the parameter by ID instead
        /// of by name.
        /// </summary>
        private PARAMETER_ID _teleportStartOnScreenAttenuation;

        [EventRef] public string _teleportEnd = "";
        private EventInstance _teleportEndInstance;
        private PARAMETER_ID _teleportEndOnScreenAttenuation;

        [EventRef] public string _teleportOn = "";
        private EventInstance _teleportOnInstance;
        private PARAMETER_ID _teleportOnOnScreenAttenuation;
        [EventRef] public string _teleportOff = "";
        private EventInstance _teleportOffInstance;
        private PARAMETER_ID _teleportOffOnScreenAttenuation;

        /// <summary>
        /// Its bounds are what TestOnScreen checks against the camera planes.
        /// </summary>
        private Collider2D _collider;

        /// <summary>
        /// True while a listener-tagged object is colliding with this one; it starts false.
        /// </summary>
        private bool _hearable;

        /// <summary>
        /// Awake runs before OnEnable, so the instances exist before the pause and resume
        /// subscriptions can deliver events.
        /// </summary>
        private void Awake()
        {
            Initialization();
        }

        private void Initialization()
        {
            _collider = GetComponent<Collider2D>();

            //TELEPORT START
            _teleportStartInstance = RuntimeManager.CreateInstance(_teleportStart);
            // Initial placement only. The 3D attributes are set again from the current transform
            // before each play.
            _teleportStartInstance.set3DAttributes(RuntimeUtils.To3DAttributes(gameObject));
            _teleportStartInstance.getDescription(out EventDescription startDescription);
            // The same named parameter is looked up in each of the four events.
            startDescription.getParameterDescriptionByName(FMODEventsAndParameters.P_DISTANCE_ATTENUATION_ACTIVE, out PARAMETER_DESCRIPTION startOnScreenParameterDescription);
            _teleportStartOnScreenAttenuation = startOnScreenParameterDescription.id;

            //TELEPORT END
            _teleportEndInstance = RuntimeManager.CreateInstance(_teleportEnd);
            _teleportEndInstance.set3DAttributes(RuntimeUtils.To3DAttributes(gameObject));
            _teleportEndInstance.getDescription(out EventDescription endDescription);
            endDescription.getParameterDescriptionByName(FMODEventsAndParameters.P_DISTANCE_ATTENUATION_ACTIVE, out PARAMETER_DESCRIPTION endOnScreenParameterDescription);
            _teleportEndOnScreenAttenuation = endOnScreenParameterDescription.id;

            //TELEPORT ON
            _teleportOnInstance = RuntimeManager.CreateInstance(_teleportOn);
            _teleportOnInstance.set3DAttributes(RuntimeUtils.To3DAttributes(gameObject));
            _teleportOnInstance.getDescription(out EventDescription onDescription);
            onDescription.getParameterDescriptionByName(FMODEventsAndParameters.P_DISTANCE_ATTENUATION_ACTIVE, out PARAMETER_DESCRIPTION onOnScreenParameterDescription);
            _teleportOnOnScreenAttenuation = onOnScreenParameterDescription.id;

            //TELEPORT OFF
            _teleportOffInstance = RuntimeManager.CreateInstance(_teleportOff);
            _teleportOffInstance.set3DAttributes(RuntimeUtils.To3DAttributes(gameObject));
            _teleportOffInstance.getDescription(out EventDescription offDescription);
            offDescription.getParameterDescriptionByName(FMODEventsAndParameters.P_DISTANCE_ATTENUATION_ACTIVE, out PARAMETER_DESCRIPTION offOnScreenParameterDescription);
            _teleportOffOnScreenAttenuation = offOnScreenParameterDescription.id;

            _hearable = false;
        }

        /// <summary>
        /// Prepares the start, on and off instances only. The end instance is prepared separately
        /// in PlayTeleportEndEvent.
        /// </summary>
        private void TestOnScreen()
        {
            // Uses the camera planes stored by CameraManager, tested against this teleporter's
            // collider bounds.
            if (GeometryUtility.TestPlanesAABB(CameraManager.Instance.StoredCameraInfo.Planes, _collider.bounds))
            {
                _teleportStartInstance.setParameterByID(_teleportStartOnScreenAttenuation, 0f);
                _teleportOnInstance.setParameterByID(_teleportOnOnScreenAttenuation, 0f);
                _teleportOffInstance.setParameterByID(_teleportOffOnScreenAttenuation, 0f);
            }
            else
            {
                _teleportStartInstance.setParameterByID(_teleportStartOnScreenAttenuation, 1f);
                _teleportOnInstance.setParameterByID(_teleportOnOnScreenAttenuation, 1f);
                _teleportOffInstance.setParameterByID(_teleportOffOnScreenAttenuation, 1f);
            }

            // When nothing is listening, the maximum distance is 0 instead of the collider size.
            if (_hearable)
            {
                _teleportStartInstance.setProperty(EVENT_PROPERTY.MAXIMUM_DISTANCE, CameraManager.Instance.GetSoundDesignColliderSize());
                _teleportOnInstance.setProperty(EVENT_PROPERTY.MAXIMUM_DISTANCE, CameraManager.Instance.GetSoundDesignColliderSize());
                _teleportOffInstance.setProperty(EVENT_PROPERTY.MAXIMUM_DISTANCE, CameraManager.Instance.GetSoundDesignColliderSize());
            }
            else
            {
                _teleportStartInstance.setProperty(EVENT_PROPERTY.MAXIMUM_DISTANCE, 0f);
                _teleportOnInstance.setProperty(EVENT_PROPERTY.MAXIMUM_DISTANCE, 0f);
                _teleportOffInstance.setProperty(EVENT_PROPERTY.MAXIMUM_DISTANCE, 0f);
            }

            // Refreshed before playing in case the object has moved since the last play.
            _teleportStartInstance.set3DAttributes(RuntimeUtils.To3DAttributes(gameObject));
            _teleportOnInstance.set3DAttributes(RuntimeUtils.To3DAttributes(gameObject));
            _teleportOffInstance.set3DAttributes(RuntimeUtils.To3DAttributes(gameObject));
        }

        public void PlayTeleportStartEvent()
        {
            TestOnScreen();
            _teleportStartInstance.start();
        }

        public void PlayTeleportOnEvent()
        {
            TestOnScreen();
            _teleportOnInstance.start();
        }

        public void PlayTeleportOffEvent()
        {
            TestOnScreen();
            _teleportOffInstance.start();
        }

        /// <summary>
        /// The on-screen test uses the arriving character's collider rather than the teleporter's.
        /// A character without a Collider2D gets the off-screen value of 1. The instance is still
        /// positioned at this teleporter.
        /// </summary>
        public void PlayTeleportEndEvent(Character character)
        {
            if (character.TryGetComponent<Collider2D>(out var characterCollider) && GeometryUtility.TestPlanesAABB(CameraManager.Instance.StoredCameraInfo.Planes, characterCollider.bounds))
            {
                _teleportEndInstance.setParameterByID(_teleportEndOnScreenAttenuation, 0f);
            }
            else
            {
                _teleportEndInstance.setParameterByID(_teleportEndOnScreenAttenuation, 1f);
            }
            if (_hearable)
            {
                _teleportEndInstance.setProperty(EVENT_PROPERTY.MAXIMUM_DISTANCE, CameraManager.Instance.GetSoundDesignColliderSize());
            }
            else
            {
                _teleportEndInstance.setProperty(EVENT_PROPERTY.MAXIMUM_DISTANCE, 0f);
            }

            _teleportEndInstance.set3DAttributes(RuntimeUtils.To3DAttributes(gameObject));
            _teleportEndInstance.start();
        }

        /// <summary>
        /// Contact with an object tagged as the camera's sound-design listener makes these sounds
        /// hearable until the contact ends.
        /// </summary>
        private void OnCollisionEnter2D(Collision2D other)
        {
            if (other.gameObject.CompareTag(GameLayersAndTags.T_CAMERA_SOUND_DESIGN_LISTENER))
            {
                _hearable = true;
            }
        }

        private void OnCollisionExit2D(Collision2D other)
        {
            if (other.gameObject.CompareTag(GameLayersAndTags.T_CAMERA_SOUND_DESIGN_LISTENER))
            {
                _hearable = false;
            }
        }

        /// <summary>
        /// Subscriptions are paired with OnDisable, so a disabled object receives no pause or
        /// resume events.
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
        /// Pausing does not stop the events, so ResumeGameEvent continues them from where they
        /// were.
        /// </summary>
        public void OnMMEvent(UIEvents.PauseGameEvent eventType)
        {
            _teleportStartInstance.setPaused(true);
            _teleportOnInstance.setPaused(true);
            _teleportOffInstance.setPaused(true);
            _teleportEndInstance.setPaused(true);
        }

        public void OnMMEvent(UIEvents.ResumeGameEvent eventType)
        {
            _teleportStartInstance.setPaused(false);
            _teleportOnInstance.setPaused(false);
            _teleportOffInstance.setPaused(false);
            _teleportEndInstance.setPaused(false);
        }

        /// <summary>
        /// Each instance is stopped with a fade-out and then released.
        /// </summary>
        private void OnDestroy()
        {
            _teleportStartInstance.stop(STOP_MODE.ALLOWFADEOUT);
            _teleportOnInstance.stop(STOP_MODE.ALLOWFADEOUT);
            _teleportOffInstance.stop(STOP_MODE.ALLOWFADEOUT);
            _teleportEndInstance.stop(STOP_MODE.ALLOWFADEOUT);
            _teleportStartInstance.release();
            _teleportOnInstance.release();
            _teleportOffInstance.release();
            _teleportEndInstance.release();
            _hearable = false;
        }
    }
}
