using Cinemachine;
using MoreMountains.Tools;
using UnityEngine;

namespace SelveRa.EvbeLia
{
    /// <summary>
    /// Base for the virtual cameras. It works in two frames: the virtual camera's own lens, and the
    /// physical main camera that shows whichever virtual camera Cinemachine has made live.
    /// </summary>
    [RequireComponent(typeof(CinemachineVirtualCamera))]
    [RequireComponent(typeof(UUID))]
    public class CameraBaseController : MonoBehaviour, MMEventListener<GameEvents.ActivateSpawnpoint>,
        MMEventListener<GameEvents.ChangeTargetOnCamera>, MMEventListener<GameEvents.StopFollowingTargetOnCamera>,
        MMEventListener<GameEvents.StartFollowingTargetOnCamera>, MMEventListener<GameEvents.ResetElements>
    {
        /// <summary>
        /// Share of the half-height the target may leave the center before the camera reacts. At 0
        /// any offset counts, and at 1 the zone reaches the screen edge.
        /// </summary>
        [Range(0.0f, 1.0f)]
        public float FocusXPercentage;
        [Range(0.0f, 1.0f)]
        public float FocusYPercentage;
        public bool UpdateOnDisabled;
        public string CameraUUID { get; private set; }
        // The camera calculations
        protected bool _isFollowingTarget = true;
        protected Camera _realCamera;                               // Physical Camera
        protected Vector2 _realCameraCurrentCenter;                 // Physical Camera Center
        protected float _realCameraHeight;                          // Physical Camera Height
        protected float _realCameraWidth;                           // Physical Camera Width
        protected float _realFocusZoneHeight;                       // Focus zone of the player
        protected float _realFocusZoneWidth;                        // Focus zone of the player
        protected float _realTargetXDistance;                       // Distance from target X position  to camera center
        protected float _realTargetYDistance;                       // Distance from target Y position to camera center
        protected CinemachineVirtualCamera _virtualCamera;          // Virtual Camera
        protected Transform _target;                                // Virtual Camera Target

        protected Vector2 _virtualCameraInitialCenter;              // Initial Virutal Camera Center
        protected float _virtualCameraInitialHeight;                // Initial Virtual Camera Height
        protected float _virtualCameraInitialWidth;                 // Initial Virtual Camera Width

        protected Vector2 _virtualCameraCurrentCenter;              // Virtual Camera Center
        protected float _virtualCameraHeight;                       // Virtual Camera Height
        protected float _virtualCameraWidth;                        // Virtual Camera Width
        protected float _virtualFocusZoneHeight;                    // (Focus zone of the player) * FocusYPercentage
        protected float _virtualFocusZoneWidth;                     // (Focus zone of the player) * FocusXPercentage
        protected float _virtualTargetXDistance;                    // Distance from target X position to Camera center
        protected float _virtualTargetYDistance;                    // Distance from target Y position to Camera center

        /// <summary>
        /// Used to set the UUID and the CinemachineVirtualCamera
        /// </summary>
        private void Awake()
        {
            // Cached once so that spawn, save and load events can match this camera by ID.
            CameraUUID = GetComponent<UUID>().ID;

            _virtualCamera = GetComponent<CinemachineVirtualCamera>();

            // These two subscriptions last from Awake until OnDestroy, unlike those made in
            // OnEnable. A disabled camera still hears follow and stop commands, so it resumes in
            // the right state.
            EventRegister.MMEventStartListening<GameEvents.StopFollowingTargetOnCamera>(this);
            EventRegister.MMEventStartListening<GameEvents.StartFollowingTargetOnCamera>(this);
        }

        /// <summary>
        /// Used to make the initial calculations and initialization
        /// </summary>
        private void Start()
        {
            Initialization();
        }

        /// <summary>
        /// Used for the initial calculations
        /// </summary>
        protected virtual void Initialization()
        {
            // Camera.main has to exist by Start, or the next line throws. The width always uses
            // the main camera's aspect, because a virtual camera has no aspect of its own.
            _realCamera = Camera.main;
            _realCameraCurrentCenter = _realCamera.transform.position;
            // An orthographic size is half the visible height. A size of 5 at 16:9 gives a height
            // of 10 and a width of about 17.78.
            _realCameraHeight = 2f * _realCamera.orthographicSize;
            _realCameraWidth = _realCameraHeight * _realCamera.aspect;

            _virtualCameraInitialCenter = _virtualCamera.transform.position;
            _virtualCameraInitialHeight = 2f * _virtualCamera.m_Lens.OrthographicSize;
            _virtualCameraInitialWidth = _virtualCameraInitialHeight * _realCamera.aspect;

            _virtualCameraCurrentCenter = _virtualCameraInitialCenter;
            _virtualCameraHeight = 2f * _virtualCamera.m_Lens.OrthographicSize;
            _virtualCameraWidth = _virtualCameraHeight * _realCamera.aspect;

            // _target stays null when no player exists yet. ProcessCamera reads _target without a
            // check, so a target must be set before the first Update.
            if (LevelManager.Instance != null && LevelManager.Instance.PlayerInstance != null)
            {
                _target = LevelManager.Instance.PlayerInstance.transform;
            }
        }

        /// <summary>
        /// Used for the basic processing of the camera
        /// Has to be called before the safetyBound calculations
        /// </summary>
        protected virtual void ProcessCamera()
        {
            // The zone is a half-extent. A height of 10 with FocusYPercentage 0.4 gives 2, so the
            // target may drift 2 units above or below the center.
            _virtualFocusZoneHeight = _virtualCameraHeight / 2f * FocusYPercentage;
            _virtualFocusZoneWidth = _virtualCameraWidth / 2f * FocusXPercentage;

            // The sign runs from camera to target, so a positive value means the target is left of
            // or below the center.
            _virtualTargetXDistance = _virtualCameraCurrentCenter.x - _target.position.x;
            _virtualTargetYDistance = _virtualCameraCurrentCenter.y - _target.position.y;

            _realFocusZoneHeight = _realCameraHeight / 2f * FocusYPercentage;
            _realFocusZoneWidth = _realCameraWidth / 2f * FocusXPercentage;

            _realTargetXDistance = _realCameraCurrentCenter.x - _target.position.x;
            _realTargetYDistance = _realCameraCurrentCenter.y - _target.position.y;
        }

        public virtual void FollowTargetOnPosition(Vector3 position, bool smoothly = false)
        {
        }

        /// <summary>
        /// Used to change the camera target
        /// </summary>
        /// <param name="newTarget">The transform of the new camera target</param>
        protected virtual void ChangeTarget(Transform newTarget)
        {
            _target = newTarget;
        }

        #region "Event Handling"

        /// <summary>
        /// Used to register the component to the event
        /// </summary>
        protected virtual void OnEnable()
        {
            EventRegister.MMEventStartListening<GameEvents.ActivateSpawnpoint>(this);
            EventRegister.MMEventStartListening<GameEvents.ChangeTargetOnCamera>(this);
            EventRegister.MMEventStartListening<GameEvents.ResetElements>(this);
        }

        /// <summary>
        /// Used to unregister the component to the event
        /// </summary>
        protected virtual void OnDisable()
        {
            EventRegister.MMEventStopListening<GameEvents.ActivateSpawnpoint>(this);
            EventRegister.MMEventStopListening<GameEvents.ChangeTargetOnCamera>(this);
            EventRegister.MMEventStopListening<GameEvents.ResetElements>(this);
        }

        /// <summary>
        /// On event callback, activates this camera if the spawnpoint belongs to it, otherwise disables it
        /// </summary>
        /// <param name="gameEvent">Game event.</param>
        public virtual void OnMMEvent(GameEvents.ActivateSpawnpoint gameEvent)
        {
            // Every camera sees every spawn event. Exactly one goes active and the rest drop to
            // the disabled priority, and the brain then blends to the winner.
            if (gameEvent.CameraUUID.Equals(CameraUUID))
            {
                _virtualCamera.Priority = CameraPriorityConstants.ACTIVE;
            }
            else
            {
                _virtualCamera.Priority = CameraPriorityConstants.DISABLED;
            }
        }

        /// <summary>
        /// On event callback, changes the target of the camera
        /// </summary>
        /// <param name="gameEvent">Game event.</param>
        public virtual void OnMMEvent(GameEvents.ChangeTargetOnCamera gameEvent)
        {
            ChangeTarget(gameEvent.Target.transform);
        }

        /// <summary>
        /// On event callback, stops the camera from following the target
        /// </summary>
        /// <param name="gameEvent">Game event.</param>
        public virtual void OnMMEvent(GameEvents.StopFollowingTargetOnCamera gameEvent)
        {
            _isFollowingTarget = false;
        }

        /// <summary>
        /// On event callback, make the camera follow the target again
        /// </summary>
        /// <param name="gameEvent">Game event.</param>
        public virtual void OnMMEvent(GameEvents.StartFollowingTargetOnCamera gameEvent)
        {
            _isFollowingTarget = true;
        }

        /// <summary>
        /// On event callback, resets the camera to its initial size and position
        /// </summary>
        /// <param name="gameEvent">Game event.</param>
        public virtual void OnMMEvent(GameEvents.ResetElements gameEvent)
        {
            // The transform is not moved here. A subclass moves it from these values on its next
            // update.
            _virtualCameraCurrentCenter = _virtualCameraInitialCenter;
            _virtualCameraHeight = _virtualCameraInitialHeight;
            _virtualCameraWidth = _virtualCameraInitialWidth;
        }

        #endregion

        #region OnDestroy
        private void OnDestroy()
        {
            EventRegister.MMEventStopListening<GameEvents.StopFollowingTargetOnCamera>(this);
            EventRegister.MMEventStopListening<GameEvents.StartFollowingTargetOnCamera>(this);
        }
        #endregion
    }
}
