/*
 * Keeps a fixed virtual camera on a grid of screen-sized cells and lets it drift a little inside
 * its cell toward the target. A trigger box the size of the view reports when a collider on the
 * target's layer leaves it. FollowTargetOnPosition then moves the stored cell center by whole cell
 * widths and heights and sets _changedCenter. The next ProcessCamera teleports the camera once and
 * clears the flag. On other frames ProcessCamera smooth-damps the camera from the cell center
 * toward the target. Save and load events store and restore the cell center and which camera is
 * active.
 */
using System.Collections;
using Cinemachine;
using MoreMountains.Tools;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace SelveRa.EvbeLia
{
    [RequireComponent(typeof(BoxCollider2D))]
    public class CameraFixedController : CameraBaseController, MMEventListener<GameEvents.SaveGame>,
        MMEventListener<GameEvents.LoadGame>, MMEventListener<GameEvents.ActivateSpawnpoint>
    {
        /// <summary>
        /// Blend between the cell center (0) and the point that would put the target exactly on the
        /// focus-zone edge (1).
        /// </summary>
        [Range(0.0f, 1.0f)]
        public float FollowingPercentage;
        [SerializeField]
        private bool ruleOfThirds = true;
        /// <summary>
        /// Per-frame goal position that ProcessCamera computes and then moves the camera toward.
        /// </summary>
        protected float _newVirtualCameraXPosition;      // New Camera Position X
        protected float _newVirtualCameraYPosition;      // New Camera Position Y
        private BoxCollider2D _virtualCameraCollider;
        /// <summary>
        /// SmoothDamp velocity state; it must stay a field because each call reads and updates it
        /// through the ref.
        /// </summary>
        private Vector3 _cameraCurrentVelocity = Vector3.zero;
        private float _smoothTime = 0.1f;
        /// <summary>
        /// Set by FollowTargetOnPosition and LoadGame so that the next ProcessCamera jumps instead
        /// of smoothing; ProcessCamera clears it after one use.
        /// </summary>
        private bool _changedCenter = false;

        #region "Initialization"

        /// <summary>
        /// Read from the current lens size on every call, so it can differ from
        /// _virtualCameraWidth, which is cached at Initialization and on ResetElements.
        /// </summary>
        public float CameraWidth
        {
            get { return GetComponent<CinemachineVirtualCamera>().m_Lens.OrthographicSize * Camera.main.aspect * 2; }
        }

        public float CameraHeight
        {
            get { return GetComponent<CinemachineVirtualCamera>().m_Lens.OrthographicSize * 2; }
        }

        /// <summary>
        /// Used for the initial calculations
        /// </summary>
        protected override void Initialization()
        {
            base.Initialization();

            _virtualCameraCollider = GetComponent<BoxCollider2D>();
            // The trigger box matches the view size taken at start. It is not resized if the lens
            // size changes later.
            _virtualCameraCollider.size = new Vector2(_virtualCameraWidth, _virtualCameraHeight);
        }

        #endregion

        private void Update()
        {
            if (_virtualCamera.Priority == CameraPriorityConstants.ACTIVE || UpdateOnDisabled)
            {
                if (_isFollowingTarget)
                {
                    ProcessCamera();
                }
            }
        }

        /// <summary>
        /// Used to change the camera target
        /// </summary>
        /// <param name="newTarget">The transform of the new camera target</param>
        protected override void ChangeTarget(Transform newTarget)
        {
            // A new target immediately moves the cell so that it contains that target, but only
            // when this camera is live and following.
            base.ChangeTarget(newTarget.transform);

            if (_virtualCamera.Priority == CameraPriorityConstants.ACTIVE || UpdateOnDisabled)
            {
                if (_isFollowingTarget)
                {
                    FollowTargetOnPosition(_target.position);
                }
            }
        }

        #region "Fixed Camera Calculation"

        /// <summary>
        /// Used for the fixed camera calculations
        /// </summary>
        protected override void ProcessCamera()
        {
            // The base call reads _target.position, so a target must be set by Initialization or
            // ChangeTarget before Update reaches this.
            base.ProcessCamera();

            // _virtualCameraCurrentCenter stays the cell center here; only the transform moves, so
            // the offset never builds up from frame to frame.
            _newVirtualCameraXPosition = _virtualCameraCurrentCenter.x;
            _newVirtualCameraYPosition = _virtualCameraCurrentCenter.y;

            if (Mathf.Abs(_virtualTargetXDistance) > _virtualFocusZoneWidth)
            {
                // This is the point at the focus-zone edge on the target's side. For example:
                // center x 0, view width 20, FocusXPercentage 0.5 give a zone of 5. A target at 12
                // gives 12 - 5 = 7, and FollowingPercentage 0.5 lerps that to 3.5.
                float _distanceToPosition = _target.position.x - _virtualFocusZoneWidth * Mathf.Sign(_target.position.x - _virtualCameraCurrentCenter.x);

                _newVirtualCameraXPosition = Mathf.Lerp(_virtualCameraCurrentCenter.x, _distanceToPosition, FollowingPercentage);
            }

            if (Mathf.Abs(_virtualTargetYDistance) > _virtualFocusZoneHeight)
            {
                float _distanceToPosition = _target.position.y - _virtualFocusZoneHeight * Mathf.Sign(_target.position.y - _virtualCameraCurrentCenter.y);

                _newVirtualCameraYPosition = Mathf.Lerp(_virtualCameraCurrentCenter.y, _distanceToPosition, FollowingPercentage);
            }

            if (!_changedCenter)
            {
                // SmoothDamp with _smoothTime 0.1 keeps z unchanged and eases toward the goal over
                // about a tenth of a second.
                _virtualCamera.transform.position = Vector3.SmoothDamp(_virtualCamera.transform.position, new Vector3(_newVirtualCameraXPosition, _newVirtualCameraYPosition, _virtualCamera.transform.position.z), ref _cameraCurrentVelocity, _smoothTime);
            }
            else
            {
                // AL CAMBIAR DE PANTALLA HACERLO INSTANT
                _virtualCamera.transform.position = new Vector3(_newVirtualCameraXPosition, _newVirtualCameraYPosition, _virtualCamera.transform.position.z);

                _changedCenter = false;
            }
        }
        #endregion

        #region "Trigger Management"

        /// <summary>
        /// Used to calculate the position of the camera at the specific position using the trigger collider
        /// </summary>
        /// <param name="other">The collider with which the trigger has been triggered</param>
        private void OnTriggerExit2D(Collider2D other)
        {
            // Only the layer is compared, so any collider on the target's layer that leaves the
            // box moves the cell.
            if (other.gameObject.layer.Equals(_target.gameObject.layer))
            {
                if (_virtualCamera.Priority == CameraPriorityConstants.ACTIVE || UpdateOnDisabled)
                {
                    if (_isFollowingTarget)
                    {
                        // Collider2D.offset is added to the object's world position to get the
                        // collider's center.
                        FollowTargetOnPosition(other.transform.position + (Vector3)other.offset);
                    }
                }
            }
        }

        /// <summary>
        /// Used to calculate the position of the camera at the specific position
        /// </summary>
        /// <param name="position">The position we want to cover</param>
        public override void FollowTargetOnPosition(Vector3 position, bool smoothly = false)
        {
            // The cell stays the same on any axis where the position is already inside the current
            // view.
            float _newXPosition = _virtualCameraCurrentCenter.x;
            float _newYPosition = _virtualCameraCurrentCenter.y;

            if (_virtualCameraCurrentCenter.x + _virtualCameraWidth / 2 < position.x)
            {
                // Moves right by whole cells. With width 20, center 0 and position 25: floor((25 +
                // 10) / 20) = 1, so the new center is 20 and its cell spans 10 to 30.
                _newXPosition = _virtualCameraCurrentCenter.x + _virtualCameraWidth * Mathf.FloorToInt((position.x - _virtualCameraCurrentCenter.x + _virtualCameraWidth / 2) / _virtualCameraWidth);
            }

            if (_virtualCameraCurrentCenter.x - _virtualCameraWidth / 2 > position.x)
            {
                // Moves left by whole cells. With width 20, center 0 and position -25: ceil((-25 -
                // 10) / 20) = -1, so the new center is -20.
                _newXPosition = _virtualCameraCurrentCenter.x + _virtualCameraWidth * Mathf.CeilToInt((position.x - _virtualCameraCurrentCenter.x - _virtualCameraWidth / 2) / _virtualCameraWidth);
            }

            if (_virtualCameraCurrentCenter.y + _virtualCameraHeight / 2 < position.y)
            {
                // Same stepping as on x, using the height.
                _newYPosition = _virtualCameraCurrentCenter.y + _virtualCameraHeight * Mathf.FloorToInt((position.y - _virtualCameraCurrentCenter.y + _virtualCameraHeight / 2) / _virtualCameraHeight);
            }

            if (_virtualCameraCurrentCenter.y - _virtualCameraHeight / 2 > position.y)
            {
                _newYPosition = _virtualCameraCurrentCenter.y + _virtualCameraHeight * Mathf.CeilToInt((position.y - _virtualCameraCurrentCenter.y - _virtualCameraHeight / 2) / _virtualCameraHeight);
            }

            // Only the stored center changes here; the transform is moved on the next
            // ProcessCamera, which Update runs only while this camera is live and following.
            _virtualCameraCurrentCenter = new Vector2(_newXPosition, _newYPosition);

            _changedCenter = true;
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
            // A non-empty PathScene marks a per-scene load, which this camera ignores; it reacts
            // only to full loads.
            if (eventType.PathScene != "")
            {
                return;
            }

            if (eventType.GameSave.ActiveCameraUUID.Equals(CameraUUID))
            {
                _virtualCamera.Priority = CameraPriorityConstants.ACTIVE;

                // The saved position is the cell center written by SaveGame.
                transform.position = new Vector3(eventType.GameSave.ActiveCameraPosition.X, eventType.GameSave.ActiveCameraPosition.Y, transform.position.z);
                _changedCenter = true;

                if (_target != null)
                {
                    // The snap steps from _virtualCameraCurrentCenter, not from the transform that
                    // was just set.
                    FollowTargetOnPosition(_target.position);
                }
                // The coroutine waits until the brain shows this camera, then fires the parallax
                // event.
                StartCoroutine(ForceParallaxUpdateCoroutine());
            }
            else
            {
                _virtualCamera.Priority = CameraPriorityConstants.DISABLED;
            }
        }

        /// <summary>
        /// Subscribes to SaveGame event used mainly to save the position of the camera
        /// </summary>
        /// <param name="eventType">The data given from the event</param>
        public void OnMMEvent(GameEvents.SaveGame eventType)
        {
            // For a scene-specific save, only cameras in that scene write to the save.
            if (eventType.PathScene != "")
            {
                if (!eventType.PathScene.Equals(gameObject.scene.path))
                {
                    return;
                }
            }

            // The center saved is the cell center, not the smoothed transform position.
            if (_virtualCamera.Priority == CameraPriorityConstants.ACTIVE)
            {
                eventType.GameSave.ActiveCameraUUID = CameraUUID;
                eventType.GameSave.ActiveCameraPosition = new LevelSave.Vector2S(_virtualCameraCurrentCenter.x, _virtualCameraCurrentCenter.y);
            }
            else if(eventType.GameSave.ActiveCameraUUID.Equals(""))
            {
                eventType.GameSave.ActiveCameraUUID = CameraUUID;
                eventType.GameSave.ActiveCameraPosition = new LevelSave.Vector2S(_virtualCameraCurrentCenter.x, _virtualCameraCurrentCenter.y);
            }
        }

        #region "Event Handling"

        /// <summary>
        /// On event callback, moves the camera to the spawnpoint if it belongs to it, otherwise disables it
        /// </summary>
        /// <param name="gameEvent">Game event.</param>
        public override void OnMMEvent(GameEvents.ActivateSpawnpoint gameEvent)
        {
            // The base sets Priority to active or disabled by UUID match before the cell is moved.
            base.OnMMEvent(gameEvent);

            if (gameEvent.CameraUUID.Equals(CameraUUID))
            {
                // Snaps the cell so that it contains the spawn point; the camera jumps there on
                // the next ProcessCamera.
                FollowTargetOnPosition(gameEvent.SpawnPointPosition);
            }
            else
            {
                _virtualCamera.Priority = CameraPriorityConstants.DISABLED;
            }
        }

        private IEnumerator ForceParallaxUpdateCoroutine()
        {
            float currentValue = _virtualCamera.m_Lens.OrthographicSize;

            // Polls once per frame end until Cinemachine's brain reports this object as the live
            // camera. It never exits if this camera is not chosen.
            while (!Camera.main.GetComponent<CinemachineBrain>().ActiveVirtualCamera.VirtualCameraGameObject.Equals(gameObject))
            {
                yield return new WaitForEndOfFrame();
            }

            GameEvents.ForceParallaxUpdate.Trigger();

            yield return new WaitForEndOfFrame();

            // Bumps the lens size by 1 for two frame ends, then restores the value captured at
            // entry.
            _virtualCamera.m_Lens.OrthographicSize = currentValue + 1;

            yield return new WaitForEndOfFrame();

            yield return new WaitForEndOfFrame();
            _virtualCamera.m_Lens.OrthographicSize = currentValue;

            yield return null;
        }
        #endregion
        #endregion
        private void OnDrawGizmos()
        {
        }
    }
}
