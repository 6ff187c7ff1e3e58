/*
 * Wraps a StudioEventEmitter on a 2D trigger: after a random start-up delay it can enable a
 * distance-attenuation parameter, then reacts to camera listener colliders. The general listener
 * activates a list of volume-trigger objects on entry, after initialization and two end-of-frame
 * waits, and deactivates them on exit. The sound-design listener starts a loop that sets
 * attenuation from the camera frustum and sizes the max distance from the listener box. Listener
 * entries that arrive before setup finishes are kept in _pendingSoundListener and replayed at its
 * end.
 */
using System.Collections;
using System.Collections.Generic;
using FMOD.Studio;
using FMODUnity;
using MoreMountains.Tools;
using UnityEngine;
using UnityEngine.Serialization;

namespace SelveRa.EvbeLia
{
    [RequireComponent(typeof(StudioEventEmitter))]
    [RequireComponent(typeof(Collider2D))]
    public class FMODEventEmitterController : MonoBehaviour, 
        MMEventListener<UIEvents.PauseGameEvent>,
        MMEventListener<UIEvents.ResumeGameEvent>
    {
        /// <summary>
        /// When true, OnDestroy stops the emitter, but only if setup had finished.
        /// </summary>
        [SerializeField] private bool _endOnDestroy = true;
        
        private StudioEventEmitter _emitter;
        private Collider2D _eventCollider;
        [SerializeField] private bool _isPausable;
        [SerializeField] private bool _isSpatialized;
        [SerializeField] private bool _instantSpatializationUpdate;

        /// <summary>
        /// Set at the end of AwakeCoroutine; the pause, resume, trigger and destroy handlers use it
        /// to avoid touching the emitter or collider before they are fetched.
        /// </summary>
        private bool _initialized;
        
        private Coroutine _spatializeCoroutine;
        /// <summary>
        /// Sound-design listener that entered during setup; cleared if it leaves before setup ends.
        /// </summary>
        private BoxCollider2D _pendingSoundListener;
        
        [Space]
        [SerializeField] private List<GameObject> _volumeTriggers = new List<GameObject>();
        [SerializeField] private float _delayVolumeTriggersActivation = 1;
        private Coroutine _volumesCoroutine;
        
        #region Awake Initialization
        
        /// <summary>
        /// Setup runs as a coroutine because it waits a random delay and several frames.
        /// </summary>
        private void Awake()
        {
            StartCoroutine(AwakeCoroutine());
        }

        private IEnumerator AwakeCoroutine()
        {
            _emitter = GetComponent<StudioEventEmitter>();
            
            // Volume triggers start inactive and are activated only by ActivateVolumeTrigger after
            // the general listener enters.
            foreach (GameObject go in _volumeTriggers)
            {
                go.SetActive(false);
            }

            // Waits a random 0.1 to 2 seconds, and _initialized stays false for that span.
            yield return new WaitForSeconds(Random.Range(0.1f, 2f));
            
            _eventCollider = GetComponent<Collider2D>();
            
            yield return null;

            // Max distance stays 0 until a sound-design listener is present, and the attenuation
            // parameter starts at 1.
            if (_isSpatialized)
            {
                _emitter.OverrideAttenuation = true;
                _emitter.OverrideMaxDistance = 0;
                _emitter.EventInstance.getDescription(out EventDescription des);
                des.getParameterDescriptionByName(FMODEventsAndParameters.P_DISTANCE_ATTENUATION_ACTIVE, out PARAMETER_DESCRIPTION p);
                PARAMETER_ID ID = p.id;
                _emitter.EventInstance.setParameterByID(ID, 1);
            }
            
            yield return null;

            _initialized = true;

            // Replays a listener entry that arrived before initialization, since OnTriggerEnter2D
            // only recorded it then.
            if (_pendingSoundListener != null)
                _spatializeCoroutine = StartCoroutine(UpdateSpatialization(_pendingSoundListener));

            yield return null;
        }

        /// <summary>
        /// Waits for setup, then two end-of-frame steps, before activating every volume trigger.
        /// </summary>
        IEnumerator ActivateVolumeTrigger()
        {
            while (!_initialized)
            {
                yield return null;
            }
            
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            
            foreach (GameObject go in _volumeTriggers)
            {
                go.SetActive(true);
            }
        }

        #endregion

        #region Event Listeners
        
        private void OnEnable()
        {
            if (_isPausable)
            {
                this.MMEventStartListening<UIEvents.PauseGameEvent>();
                this.MMEventStartListening<UIEvents.ResumeGameEvent>();
            }
        }

        private void OnDisable()
        {
            if (_isPausable)
            {
                this.MMEventStopListening<UIEvents.PauseGameEvent>();
                this.MMEventStopListening<UIEvents.ResumeGameEvent>();
            }
            
            // Disabling also hides the volume triggers, whether or not they had been activated.
            foreach (GameObject go in _volumeTriggers)
            {
                go.SetActive(false);
            }
        }
        
        /// <summary>
        /// Only a playing emitter is paused; a stopped one is left as is.
        /// </summary>
        public void OnMMEvent(UIEvents.PauseGameEvent eventType)
        {
            if (!_initialized) return;
            if (_emitter.IsPlaying())
            {
                _emitter.EventInstance.setPaused(true);
            }
        }
        
        public void OnMMEvent(UIEvents.ResumeGameEvent eventType)
        {
            if (!_initialized) return;
            if (_emitter.IsPlaying())
            {
                _emitter.EventInstance.setPaused(false);
            }
        }

        #endregion
        
        /// <summary>
        /// A general-listener entry restarts activation from scratch, so two quick entries never
        /// run two activation coroutines.
        /// </summary>
        private void OnTriggerEnter2D(Collider2D other)
        {
            if (other.CompareTag(GameLayersAndTags.T_CAMERA_GENERAL_LISTENER))
            {
                if(_volumesCoroutine != null) StopCoroutine(_volumesCoroutine);
                if(_volumeTriggers.Count > 0)
                    _volumesCoroutine = StartCoroutine(ActivateVolumeTrigger());
            }
            
            if (!_initialized)
            {
                // A collider with the sound-design tag must be a BoxCollider2D, or this cast
                // throws.
                if (other.CompareTag(GameLayersAndTags.T_CAMERA_SOUND_DESIGN_LISTENER) && _isSpatialized)
                    _pendingSoundListener = (BoxCollider2D)other;
                return;
            }
            
            if (other.CompareTag(GameLayersAndTags.T_CAMERA_SOUND_DESIGN_LISTENER) && _isSpatialized)
            {
                if(_spatializeCoroutine != null) StopCoroutine(_spatializeCoroutine);
                _spatializeCoroutine = StartCoroutine(UpdateSpatialization((BoxCollider2D)other));
            }
        }

        private void OnTriggerExit2D(Collider2D other)
        {
            // Runs before the _initialized check so a listener that leaves during setup is not
            // replayed later.
            if (other == _pendingSoundListener) _pendingSoundListener = null;
            if (other.CompareTag(GameLayersAndTags.T_CAMERA_GENERAL_LISTENER))
            {
                if(_volumesCoroutine != null) StopCoroutine(_volumesCoroutine);
                foreach (GameObject go in _volumeTriggers)
                {
                    go.SetActive(false);
                }
            }
            
            if (!_initialized) return;
            
            if (other.CompareTag(GameLayersAndTags.T_CAMERA_SOUND_DESIGN_LISTENER) && _isSpatialized)
            {
                if(_spatializeCoroutine != null) StopCoroutine(_spatializeCoroutine);
                // Max distance goes back to 0 once the listener box is gone.
                _emitter.OverrideMaxDistance = 0;
            }
        }
        
        /// <summary>
        /// Loops until stopped: the parameter is 0 while the collider bounds intersect the stored
        /// camera planes and 1 otherwise. Max distance follows the listener box width, e.g. a
        /// 20-unit-wide box gives 20.
        /// </summary>
        private IEnumerator UpdateSpatialization(BoxCollider2D collider)
        {
            _emitter.EventInstance.getDescription(out EventDescription des);
            des.getParameterDescriptionByName(FMODEventsAndParameters.P_DISTANCE_ATTENUATION_ACTIVE, out PARAMETER_DESCRIPTION p);
            PARAMETER_ID ID = p.id;
            
            WaitForSeconds wait = new WaitForSeconds(FMODEventsAndParameters.SOUND_SPATIALIZATION_UPDATE_TIME);
            WaitForEndOfFrame waitFrame = new WaitForEndOfFrame();

            while (true)
            {
                if (GeometryUtility.TestPlanesAABB(CameraManager.Instance.StoredCameraInfo.Planes, _eventCollider.bounds))
                {
                    _emitter.EventInstance.setParameterByID(ID, 0);
                }
                else
                {
                    _emitter.EventInstance.setParameterByID(ID, 1);
                }
                
                _emitter.OverrideMaxDistance = collider.size.x;

                // Updates every frame when instant, otherwise every
                // SOUND_SPATIALIZATION_UPDATE_TIME seconds.
                if (_instantSpatializationUpdate)
                {
                    yield return waitFrame;
                }
                else
                {
                    yield return wait;
                }
            }
        }

        private void OnDestroy()
        {
            if (!_initialized) return;
            
            if(_spatializeCoroutine != null) StopCoroutine(_spatializeCoroutine);

            if (_endOnDestroy)
            {
                _emitter.Stop();
            }
        }
    }
}
