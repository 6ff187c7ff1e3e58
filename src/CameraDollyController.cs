using System.Collections;
using Cinemachine;
using MoreMountains.Tools;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace SelveRa.EvbeLia
{
    /// <summary>
    /// Dolly camera. It moves along a CinemachineSmoothPath, and each integer path position is a
    /// waypoint with its own lens size in WaypointOrtographicSize.
    /// </summary>
    [RequireComponent(typeof(CinemachineVirtualCamera))]
    public class CameraDollyController : CameraBaseController, MMEventListener<GameEvents.SaveGame>,
        MMEventListener<GameEvents.LoadGame>
    {
        [Range(1.0f, 100.0f)]
        public float cameraMovementFriction;
        /// <summary>
        /// One entry per waypoint. The array must not be empty, because the index clamp below would
        /// then give -1.
        /// </summary>
        public float[] WaypointOrtographicSize;
        // Dolly Camera necessary references
        private int _currentWaypointIndex;
        private float _waypointCompletionPercentage;
        private CinemachineSmoothPath _cinemachineSmoothPath;
        private CinemachineTrackedDolly _dolly;

        #region "Initialization"

        /// <summary>
        /// Used for the initial calculations
        /// </summary>
        protected override void Initialization()
        {
            base.Initialization();

            _cinemachineSmoothPath = GetComponent<CinemachineSmoothPath>();
            _dolly = _virtualCamera.GetCinemachineComponent<CinemachineTrackedDolly>();
        }

        #endregion


        /// <summary>
        /// Runs only in the Play state, so the camera freezes during pauses and menus.
        /// </summary>
        private void Update()
        {
            if (_isFollowingTarget && GameManager.Instance.GameState.CurrentState == GameStatus.GameStates.Play)
            {
                if (_virtualCamera.Priority == CameraPriorityConstants.ACTIVE || UpdateOnDisabled)
                {
                    ProcessCamera();
                }
            }
        }

        #region "Dolly Camera Calculation"

        /// <summary>
        /// Calculates the position of the camera
        /// </summary>
        protected override void ProcessCamera()
        {
            // Refreshed before the base calculation so the real distances use this frame's
            // physical position.
            _realCameraCurrentCenter = _realCamera.transform.position;

            base.ProcessCamera();

            // Works in distance units, so the step below is in world units and not in path
            // segments.
            float currentCalculatedPosition = _dolly.m_Path.FromPathNativeUnits(_dolly.m_PathPosition,
                CinemachineSmoothPath.PositionUnits.Distance);
            //Calculates the position of the camera
            if (Mathf.Abs(_realTargetXDistance) > _realFocusZoneWidth ||
                Mathf.Abs(_realTargetYDistance) > _realFocusZoneHeight)
            {
                float distanceToMovePlayerXAxis = Mathf.Abs(_realTargetXDistance) - _realFocusZoneWidth;
                float distanceToMovePlayerYAxis = Mathf.Abs(_realTargetYDistance) - _realFocusZoneHeight;

                // Only the axis that is further out of the zone drives the dolly, and its sign
                // decides whether to move forward or back along the path. This assumes the path
                // runs toward positive x or y.
                float distanceToMove = distanceToMovePlayerXAxis > distanceToMovePlayerYAxis
                    ? distanceToMovePlayerXAxis
                    : distanceToMovePlayerYAxis;

                float signToMove = distanceToMovePlayerXAxis > distanceToMovePlayerYAxis
                    ? Mathf.Sign(_target.transform.position.x - _realCameraCurrentCenter.x)
                    : Mathf.Sign(_target.transform.position.y - _realCameraCurrentCenter.y);

                // Each frame covers a tenth of the overshoot. An overshoot of 3 moves the dolly
                // 0.3 along the path.
                currentCalculatedPosition = currentCalculatedPosition + (distanceToMove / 10) * signToMove;
            }

            _dolly.m_PathPosition = _dolly.m_Path.ToNativePathUnits(currentCalculatedPosition,
                CinemachineSmoothPath.PositionUnits.Distance);

            // Now we know in how many waypoints we lay
            _currentWaypointIndex = Mathf.Clamp(Mathf.FloorToInt(_dolly.m_PathPosition), 0,
                WaypointOrtographicSize.Length - 1);

            // Now we know how much percentage of the waypoint have we reach
            _waypointCompletionPercentage = _dolly.m_PathPosition - _currentWaypointIndex;

            // Now we can calculate the new scale, if it is the last waypoint, there is no next waypoint
            // Then we put the ending scale of the waypoint
            if (_currentWaypointIndex == WaypointOrtographicSize.Length - 1)
            {
                // After the last waypoint there is nothing to blend toward, so the last size is
                // held.
                _waypointCompletionPercentage = 1;
                _virtualCamera.m_Lens.OrthographicSize = WaypointOrtographicSize[_currentWaypointIndex];

                // This reads the physical camera, which may still show the previous frame's lens
                // until the brain updates.
                _realCameraHeight = 2f * _realCamera.orthographicSize;
                _realCameraWidth = _realCameraHeight * _realCamera.aspect;
                return;
            }

            // We calculate the scale between the waypoint and the next waypoint
            _virtualCamera.m_Lens.OrthographicSize = Mathf.Lerp(WaypointOrtographicSize[_currentWaypointIndex],
                WaypointOrtographicSize[_currentWaypointIndex + 1], _waypointCompletionPercentage);

            _realCameraHeight = 2f * _realCamera.orthographicSize;
            _realCameraWidth = _realCameraHeight * _realCamera.aspect;
        }

        /// <summary>
        /// Used to calculate the position of the camera at the specific position
        /// </summary>
        /// <param name="position">The position we want to cover</param>
        public override void FollowTargetOnPosition(Vector3 position, bool smoothly = false)
        {
            _realCameraCurrentCenter = _realCamera.transform.position;

            base.ProcessCamera();

            // Jumps straight to the path point nearest the position and skips the gradual step
            // used in ProcessCamera.
            _dolly.m_PathPosition = _dolly.m_Path.FindClosestPoint(position, 0, -1, 100);

            // Now we know in how many waypoints we lay
            _currentWaypointIndex = Mathf.Clamp(Mathf.FloorToInt(_dolly.m_PathPosition), 0,
                WaypointOrtographicSize.Length - 1);

            // Now we know how much percentage of the waypoint have we reach
            _waypointCompletionPercentage = _dolly.m_PathPosition - _currentWaypointIndex;

            // Now we can calculate the new scale, if it is the last waypoint, there is no next waypoint
            // Then we put the ending scale of the waypoint
            if (_currentWaypointIndex == WaypointOrtographicSize.Length - 1)
            {
                _waypointCompletionPercentage = 1;
                _virtualCamera.m_Lens.OrthographicSize = WaypointOrtographicSize[_currentWaypointIndex];
                _realCameraHeight = 2f * _realCamera.orthographicSize;
                _realCameraWidth = _realCameraHeight * _realCamera.aspect;
                return;
            }

            // We calculate the scale between the waypoint and the next waypoint
            _virtualCamera.m_Lens.OrthographicSize = Mathf.Lerp(WaypointOrtographicSize[_currentWaypointIndex],
                WaypointOrtographicSize[_currentWaypointIndex + 1], _waypointCompletionPercentage);

            _realCameraHeight = 2f * _realCamera.orthographicSize;
            _realCameraWidth = _realCameraHeight * _realCamera.aspect;
        }

        private void OnDrawGizmos()
        {
        }

        #endregion

        #region "Event Handling"

        /// <summary>
        /// Used to register the component to the event
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();

            EventRegister.MMEventStartListening<GameEvents.SaveGame>(this);
            EventRegister.MMEventStartListening<GameEvents.LoadGame>(this);
        }

        /// <summary>
        /// Used to unregister the component to the event
        /// </summary>
        protected override void OnDisable()
        {
            base.OnDisable();

            EventRegister.MMEventStopListening<GameEvents.SaveGame>(this);
            EventRegister.MMEventStopListening<GameEvents.LoadGame>(this);
        }

        /// <summary>
        /// Subscribes to LoadGame event used mainly to make the location of the camera the same as the GameSave
        /// </summary>
        /// <param name="eventType">The data given from the event</param>
        public void OnMMEvent(GameEvents.LoadGame eventType)
        {
            // Only a full load, with an empty PathScene, restores cameras. Loads scoped to one
            // scene are ignored.
            if (eventType.PathScene != "")
            {
                return;
            }

            if (eventType.GameSave.ActiveCameraUUID.Equals(CameraUUID))
            {
                _virtualCamera.Priority = CameraPriorityConstants.ACTIVE;

                // Z is kept so the camera's depth offset survives the restore.
                transform.position = new Vector3(eventType.GameSave.ActiveCameraPosition.X,
                    eventType.GameSave.ActiveCameraPosition.Y, transform.position.z);
                StartCoroutine(ForceParallaxUpdateCoroutine());
            }
            else
            {
                _virtualCamera.Priority = CameraPriorityConstants.DISABLED;
            }

            // Every dolly camera gets back its saved path position (the dolly places the camera
            // from it). It is matched by UUID from the list each dolly camera wrote on save.
            foreach (LevelSave.DollyCamera dollyCamera in eventType.GameSave.DollyCameras)
            {
                if (dollyCamera.CameraUUID.Equals(CameraUUID))
                {
                    _dolly.m_PathPosition = dollyCamera.PathPosition;
                }
            }
        }

        /// <summary>
        /// Subscribes to SaveGame event used mainly to save the position of the camera
        /// </summary>
        /// <param name="eventType">The data given from the event</param>
        public void OnMMEvent(GameEvents.SaveGame eventType)
        {
            // A scene-scoped save is handled only by cameras in that scene. An empty PathScene
            // saves every camera.
            if (eventType.PathScene != "")
            {
                if (!eventType.PathScene.Equals(gameObject.scene.path))
                {
                    return;
                }
            }

            if (_virtualCamera.Priority == CameraPriorityConstants.ACTIVE)
            {
                eventType.GameSave.ActiveCameraUUID = CameraUUID;
                eventType.GameSave.ActiveCameraPosition = new LevelSave.Vector2S(transform.position.x,
                    transform.position.y);
            }
            else if (eventType.GameSave.ActiveCameraUUID.Equals(""))
            {
                // Fallback when no camera holds the active priority: whichever camera the brain is
                // actually showing is recorded as active.
                if (_realCamera.GetComponent<CinemachineBrain>().ActiveVirtualCamera.VirtualCameraGameObject
                    .GetComponent<UUID>().ID.Equals(CameraUUID))
                {
                    eventType.GameSave.ActiveCameraUUID = CameraUUID;
                    eventType.GameSave.ActiveCameraPosition = new LevelSave.Vector2S(transform.position.x,
                        transform.position.y);
                }
            }

            // Every dolly camera adds its entry, active or not, so LoadGame can restore each path
            // position.
            eventType.GameSave.DollyCameras.Add(new LevelSave.DollyCamera()
                { CameraUUID = CameraUUID, PathPosition = _dolly.m_PathPosition });
        }

        /// <summary>
        /// Waits until the brain has made this camera live, then fires the parallax update. It also
        /// nudges the lens size up by 1 for two frames and back, which forces parallax listeners to
        /// recalculate.
        /// </summary>
        private IEnumerator ForceParallaxUpdateCoroutine()
        {
            float currentValue = _virtualCamera.m_Lens.OrthographicSize;

            while (!Camera.main.GetComponent<CinemachineBrain>().ActiveVirtualCamera.VirtualCameraGameObject.Equals(
                    gameObject))
            {
                yield return new WaitForEndOfFrame();
            }

            GameEvents.ForceParallaxUpdate.Trigger();

            yield return new WaitForEndOfFrame();

            _virtualCamera.m_Lens.OrthographicSize = currentValue + 1;

            yield return new WaitForEndOfFrame();

            yield return new WaitForEndOfFrame();
            _virtualCamera.m_Lens.OrthographicSize = currentValue;

            yield return null;
        }

        #endregion
    }
}
