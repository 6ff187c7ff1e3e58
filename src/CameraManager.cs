/*
 * Keeps one scene-wide manager that drives the main camera's Cinemachine brain. It snapshots the
 * active virtual camera with its controller, position and frustum so that camera can be brought
 * back later, picks per-level blend settings and fires camera-shake impulses. Each frame it
 * recomputes the main camera's frustum planes and, during play, passes any change of orthographic
 * size to the sound, threat and particle managers so their outer boundaries follow the view. It
 * also listens for enter, stay and exit camera-trigger events to track which trigger the camera is
 * in. StoreCurrentCameraInfo must run before ActivateStoredCamera, which reads the stored camera
 * and controller.
 */
using System.Collections.Generic;
using Cinemachine;
using DG.DeExtensions;
using MoreMountains.Tools;
using UnityEngine;

namespace SelveRa.EvbeLia
{
    [RequireComponent(typeof(CinemachineBrain))]
    [RequireComponent(typeof(CinemachineImpulseSource))]
    public class CameraManager : MonoBehaviour, MMEventListener<GameEvents.EnterCameraTrigger>,
        MMEventListener<GameEvents.StayCameraTrigger>, MMEventListener<GameEvents.ExitCameraTrigger>
    {
        /// <summary>
        /// Set by the first instance to wake; any later instance destroys its own game object.
        /// CameraResolution reaches the main camera through this.
        /// </summary>
        public static CameraManager Instance;

        [Header("Sound Collisions")]
        [SerializeField] private BoxCollider2D _generalListener;
        [SerializeField] private CameraSoundDesignManager _soundDesignManager;
        [Header("Threat Manager")]
        [SerializeField] private CameraThreatManager _cameraThreatManager;
        [Header("Particles Manager")]
        [SerializeField] private ParticleSystemGeneralManager _cameraParticlesManager;

        [Header("Virtual Camera Blends")]
        [SerializeField] private List<CinemachineBlenderSettings> _levelBlends = new List<CinemachineBlenderSettings>();
        
        /// <summary>
        /// Filled by StoreCurrentCameraInfo. StoredPlanes is the frustum at the moment of storing,
        /// while Planes is overwritten every frame by Update.
        /// </summary>
        private CameraInfo _storedCameraInfo;
        public CameraInfo StoredCameraInfo => _storedCameraInfo;
        /// <summary>
        /// Null while the camera is inside no trigger.
        /// </summary>
        public string ActiveCameraTriggerUUID { get; private set; } = null;
        private CinemachineBrain _brain;
        private CinemachineImpulseSource _impulseSource;

        /// <summary>
        /// Starts at 0, so the first play-state frame with a nonzero size always broadcasts it.
        /// </summary>
        private float _lastOrtographicSize;

        private Camera _cameraMain;
        public Camera CameraMain => _cameraMain;

        public struct CameraInfo
        {
            public ICinemachineCamera VirtualCamera;
            public CameraBaseController Controller;
            public Vector3 Position;
            public Plane[] StoredPlanes;
            public Plane[] Planes;

        }

        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
            }
            else
            {
                Destroy(gameObject);
            }

            // The brain and impulse source are looked up on the main camera, not on this
            // component's own object.
            _cameraMain = Camera.main;
            _brain = _cameraMain.GetComponent<CinemachineBrain>();
            _impulseSource = _cameraMain.GetComponent<CinemachineImpulseSource>();
            
            // Stops the general listener collider and the sound design manager's collider from
            // colliding with each other.
            Physics2D.IgnoreCollision(_generalListener, _soundDesignManager.GetComponent<Collider2D>());
        }

        private void Update()
        {
            // Runs before the state check, so the live frustum stays current in every game state.
            _storedCameraInfo.Planes = GeometryUtility.CalculateFrustumPlanes(_cameraMain);

            if (GameManager.Instance.GameState.CurrentState == GameStatus.GameStates.Play)
            {
                // Boundaries are pushed only on change. If the size goes from 5 to 6, the three
                // managers get 6 once, and nothing more is sent until it changes again.
                if (_lastOrtographicSize == _cameraMain.orthographicSize) return;
                _lastOrtographicSize = _cameraMain.orthographicSize;
                _soundDesignManager.SetOuterBoundariesSize(_lastOrtographicSize);
                _cameraThreatManager.SetOuterBoundariesSize(_lastOrtographicSize);
                _cameraParticlesManager.SetOuterBoundariesSize(_lastOrtographicSize);
            }
        }
        
        /// <summary>
        /// With no argument, the brain's currently active virtual camera is stored.
        /// </summary>
        public void StoreCurrentCameraInfo(ICinemachineCamera camera = null)
        {
            if (camera == null)
            {
                _storedCameraInfo.VirtualCamera = _brain.ActiveVirtualCamera;
                _storedCameraInfo.Position = _brain.ActiveVirtualCamera.VirtualCameraGameObject.transform.position;
                _storedCameraInfo.StoredPlanes = GeometryUtility.CalculateFrustumPlanes(_cameraMain);
            }
            else
            {
                _storedCameraInfo.VirtualCamera = camera;
                _storedCameraInfo.Position = camera.VirtualCameraGameObject.transform.position;
                _storedCameraInfo.StoredPlanes = GeometryUtility.CalculateFrustumPlanes(_cameraMain);
            }
            
            // The controller is taken from the camera that was just stored, whether it was passed in
            // or is the brain's active camera.
            if (_storedCameraInfo.VirtualCamera.VirtualCameraGameObject.TryGetComponent(out _storedCameraInfo.Controller))
            {
                return;
            }

            // The stored camera and position are already overwritten by the time this throws.
            throw new UnityException("Camera without controller detected!");

        }
        
        public void ActivateStoredCamera()
        {
            // The active camera is lowered before the stored one is raised. If both are the same
            // camera, the second assignment wins and it stays active.
            _brain.ActiveVirtualCamera.Priority = CameraPriorityConstants.DISABLED;
            _storedCameraInfo.VirtualCamera.Priority = CameraPriorityConstants.ACTIVE;
            _storedCameraInfo.Controller.FollowTargetOnPosition(_storedCameraInfo.Position, false);
        }

        /// <summary>
        /// Level is 1-based. With three blends, level 3 uses index 2, while level 4 only logs a
        /// message.
        /// </summary>
        public void SetupLevelBlends(int level)
        {
            if (_levelBlends.Count >= level)
            {
                _brain.m_CustomBlends = _levelBlends[level-1];
                return;
            }

            Debug.Log("No blend available");
        }

        public float GetSoundDesignColliderSize()
        {
            return _soundDesignManager.SoundDesignSize;
        }

        protected virtual void OnEnable()
        {
            this.MMEventStartListening<GameEvents.EnterCameraTrigger>();
            this.MMEventStartListening<GameEvents.StayCameraTrigger>();
            this.MMEventStartListening<GameEvents.ExitCameraTrigger>();
        }

        protected virtual void OnDisable()
        {
            this.MMEventStopListening<GameEvents.EnterCameraTrigger>();
            this.MMEventStopListening<GameEvents.StayCameraTrigger>();
            this.MMEventStopListening<GameEvents.ExitCameraTrigger>();
        }

        public void OnMMEvent(GameEvents.EnterCameraTrigger eventType)
        {
            ActiveCameraTriggerUUID = eventType.CameraTriggerUUID;
        }
        
        /// <summary>
        /// Stay fills only an empty slot. After the camera leaves one of two overlapping triggers,
        /// the next stay event from the other trigger restores its identifier.
        /// </summary>
        public void OnMMEvent(GameEvents.StayCameraTrigger eventType)
        {
            if (ActiveCameraTriggerUUID == null)
            {
                ActiveCameraTriggerUUID = eventType.CameraTriggerUUID;
            }
        }
        
        public void OnMMEvent(GameEvents.ExitCameraTrigger eventType)
        {
            // Clears only on a matching identifier, so leaving an older trigger does not erase the
            // one entered later.
            if (ActiveCameraTriggerUUID != null && ActiveCameraTriggerUUID.Equals(eventType.CameraTriggerUUID))
            {
                ActiveCameraTriggerUUID = null;
            }
        }

        public void PlayImpulse(float amplitudeGain = 1f, float frequencyGain = 1f, Vector3? position = null, float sustain = 0.2f, float decay = 0.7f)
        {
            // These values are written onto the shared impulse definition and remain until the
            // next call overwrites them.
            _impulseSource.m_ImpulseDefinition.m_AmplitudeGain = amplitudeGain;
            _impulseSource.m_ImpulseDefinition.m_FrequencyGain = frequencyGain;
            _impulseSource.m_ImpulseDefinition.m_TimeEnvelope.m_SustainTime = sustain;
            _impulseSource.m_ImpulseDefinition.m_TimeEnvelope.m_DecayTime = decay;
            
            // Without a position, the impulse comes from the source's own location; otherwise it
            // comes from the given point with a downward velocity.
            if (position.Equals(null))
            {
                _impulseSource.GenerateImpulse();
            }
            else
            {
                _impulseSource.GenerateImpulseAt(position.Value, Vector3.down);
            }

        }
    }
}
