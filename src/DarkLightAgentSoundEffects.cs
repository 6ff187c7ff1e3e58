/*
 * Owns an agent's move and death FMOD events and keeps their 3D position, on-screen attenuation
 * and maximum distance updated while a camera sound listener trigger overlaps this object.
 * OnTriggerEnter2D starts the periodic update coroutine and OnTriggerExit2D stops it and sets both
 * events to off-screen with a zero maximum distance. Pause and resume UI events pause both
 * instances, with the listening tied to OnEnable and OnDisable. For walls, the move sound also
 * starts and stops with that overlap.
 */
using MoreMountains.Tools;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SelveRa.EvbeLia
{
    public class DarkLightAgentSoundEffects : MonoBehaviour, 
        MMEventListener<UIEvents.PauseGameEvent>,
        MMEventListener<UIEvents.ResumeGameEvent>
    {
        /// <summary>
        /// When true, the move event starts on entering the listener trigger and fades out on
        /// leaving it, besides PlayMoveEvent and StopMoveEvent.
        /// </summary>
        [SerializeField] private bool _isWall;

        [FMODUnity.EventRef]
        public string _agentMove = "";
        [FMODUnity.EventRef]
        public string _agentDeath = "";
    
        private FMOD.Studio.EventInstance _agentMoveInstance;
        private FMOD.Studio.PARAMETER_ID _agentMoveOnScreenAttenuation;
        private FMOD.Studio.EventInstance _agentDeathInstance;
        private FMOD.Studio.PARAMETER_ID _agentDeathOnScreenAttenuation;

        /// <summary>
        /// This object's box, used for the frustum test; the listener's box supplies the maximum
        /// distance instead.
        /// </summary>
        private BoxCollider2D _collider;

        private Coroutine _spatializeCoroutine;
        /// <summary>
        /// Holds the listener box's width while overlapping and 0 after leaving.
        /// </summary>
        private float _maxSpatializeDistance;

        /// <summary>
        /// Both events start with attenuation 1, the same value used off screen, until the listener
        /// overlaps.
        /// </summary>
        private void Awake()
        {
            _collider = GetComponent<BoxCollider2D>();

            _agentMoveInstance = FMODUnity.RuntimeManager.CreateInstance(_agentMove);
            _agentMoveInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(gameObject));
            FMOD.Studio.EventDescription eventMoveDescription;
            FMOD.Studio.PARAMETER_DESCRIPTION paramDescMove;
            _agentMoveInstance.getDescription(out eventMoveDescription);
            eventMoveDescription.getParameterDescriptionByName(FMODEventsAndParameters.P_DISTANCE_ATTENUATION_ACTIVE, out paramDescMove);
            _agentMoveOnScreenAttenuation = paramDescMove.id;

            _agentDeathInstance = FMODUnity.RuntimeManager.CreateInstance(_agentDeath);
            _agentDeathInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(gameObject));
            FMOD.Studio.EventDescription eventDeathDescription;
            FMOD.Studio.PARAMETER_DESCRIPTION paramDescDeath;
            _agentDeathInstance.getDescription(out eventDeathDescription);
            eventDeathDescription.getParameterDescriptionByName(FMODEventsAndParameters.P_DISTANCE_ATTENUATION_ACTIVE, out paramDescDeath);
            _agentDeathOnScreenAttenuation = paramDescDeath.id;

            _agentMoveInstance.setParameterByID(_agentMoveOnScreenAttenuation, 1, false);
            _agentDeathInstance.setParameterByID(_agentDeathOnScreenAttenuation, 1, false);
            _maxSpatializeDistance = 0;
        }

        /// <summary>
        /// Refreshes the 3D position after Awake, once the object has been placed.
        /// </summary>
        private void Start()
        {
            _agentMoveInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(gameObject));
            _agentDeathInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(gameObject));
        }

        public void PlayMoveEvent()
        {
            _agentMoveInstance.start();
        }

        public void StopMoveEvent()
        {
            _agentMoveInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        }

        public void PlayDeathEvent()
        {
            _agentDeathInstance.start();
        }

        /// <summary>
        /// Loops until stopped, every SOUND_SPATIALIZATION_UPDATE_TIME seconds. Each pass rereads
        /// the listener box's width as the maximum distance, sets attenuation to 0 when this object
        /// is in the camera frustum and 1 otherwise, and pushes the current position.
        /// </summary>
        private IEnumerator UpdateSpatialization(BoxCollider2D boxCollider2D)
        {
            WaitForSeconds w = new WaitForSeconds(FMODEventsAndParameters.SOUND_SPATIALIZATION_UPDATE_TIME);
            while(true)
            {
                _maxSpatializeDistance = boxCollider2D.size.x;
                if (GeometryUtility.TestPlanesAABB(CameraManager.Instance.StoredCameraInfo.Planes, _collider.bounds))
                {
                    _agentMoveInstance.setParameterByID(_agentMoveOnScreenAttenuation, 0, false);
                    _agentDeathInstance.setParameterByID(_agentDeathOnScreenAttenuation, 0, false);
                }
                else
                {
                    _agentMoveInstance.setParameterByID(_agentMoveOnScreenAttenuation, 1, false);
                    _agentDeathInstance.setParameterByID(_agentDeathOnScreenAttenuation, 1, false);
                }
                _agentMoveInstance.setProperty(FMOD.Studio.EVENT_PROPERTY.MAXIMUM_DISTANCE, _maxSpatializeDistance);
                _agentMoveInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(gameObject));

                _agentDeathInstance.setProperty(FMOD.Studio.EVENT_PROPERTY.MAXIMUM_DISTANCE, _maxSpatializeDistance);
                _agentDeathInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(gameObject));

                yield return w;
            }
        }
    
        /// <summary>
        /// Stops any running update coroutine before starting a new one, so only one ever runs.
        /// </summary>
        private void OnTriggerEnter2D(Collider2D other)
        {
            if (other.gameObject.CompareTag(GameLayersAndTags.T_CAMERA_SOUND_DESIGN_LISTENER))
            {
                if (_spatializeCoroutine != null)
                {
                    StopCoroutine(_spatializeCoroutine);
                }
                if(_isWall)
                {
                    _agentMoveInstance.start();
                }
                _spatializeCoroutine  = StartCoroutine(UpdateSpatialization(other.GetComponent<BoxCollider2D>()));

            }
        }

        /// <summary>
        /// Sets the maximum distance to 0 along with off-screen attenuation and pushes a final
        /// position, so the events stop tracking until the next overlap.
        /// </summary>
        private void OnTriggerExit2D(Collider2D other)
        {
            if (other.gameObject.CompareTag(GameLayersAndTags.T_CAMERA_SOUND_DESIGN_LISTENER))
            {
                if (_spatializeCoroutine != null)
                {
                    StopCoroutine(_spatializeCoroutine);
                }
                _maxSpatializeDistance = 0;
                if (_isWall)
                {
                    _agentMoveInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                }
                _agentMoveInstance.setParameterByID(_agentMoveOnScreenAttenuation, 1, false);
                _agentDeathInstance.setParameterByID(_agentDeathOnScreenAttenuation, 1, false);
                _agentMoveInstance.setProperty(FMOD.Studio.EVENT_PROPERTY.MAXIMUM_DISTANCE, _maxSpatializeDistance);
                _agentMoveInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(gameObject));

                _agentDeathInstance.setProperty(FMOD.Studio.EVENT_PROPERTY.MAXIMUM_DISTANCE, _maxSpatializeDistance);
                _agentDeathInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(gameObject));
            }
        }

        /// <summary>
        /// Subscribes to pause and resume only while enabled.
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
            _agentMoveInstance.setPaused(true);
            _agentDeathInstance.setPaused(true);       
        }

        public void OnMMEvent(UIEvents.ResumeGameEvent eventType)
        {
            _agentMoveInstance.setPaused(false);
            _agentDeathInstance.setPaused(false);
        }

        /// <summary>
        /// Fades both events and releases their instances; they are not used after this.
        /// </summary>
        private void OnDestroy()
        {
            if(_spatializeCoroutine != null)
            {
                StopCoroutine(_spatializeCoroutine);
            }
            _agentMoveInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            _agentDeathInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            _agentMoveInstance.release();
            _agentDeathInstance.release();
        }
    }
}
