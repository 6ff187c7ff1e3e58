/*
 * Positions and scales a background element from the main camera's position and orthographic size
 * to give a parallax effect, in edit mode as well as play mode. SetupParallaxCamera finds the main
 * camera and the ParallaxCamera on the brain's live virtual camera. Setup runs on enable, in
 * Start, on ForceParallaxUpdate, and in each LateUpdate until both references are found.
 * LateUpdate does nothing until Start has run. The position is computed directly from the camera's
 * current position each frame rather than accumulated.
 */
using UnityEngine;
using Cinemachine;
using MoreMountains.Tools;

namespace SelveRa.EvbeLia
{
    [ExecuteInEditMode]
    public class ParallaxElement : MonoBehaviour, MMEventListener<GameEvents.ForceParallaxUpdate>
    {
        /// <summary>
        /// Becomes a sign of +1 or -1 multiplied into both position axes.
        /// </summary>
        public bool MoveInOppositeDirection = true;
        [Range(-15f, 1f)]
        public float HorizontalSpeed;
        [Range(-15f, 1f)]
        public float VerticalSpeed;
        /// <summary>
        /// Must be nonzero. When the camera's orthographic size equals this value, the element's
        /// scale is 1.
        /// </summary>
        public float FullParallaxSize;

        /// <summary>
        /// _previosCameraSizeRatio holds the last orthographic size used for scaling. Comparing
        /// against it skips rescaling on frames where the size is unchanged.
        /// </summary>
        protected Vector3 _previousCameraPosition;
        protected bool _previousMoveParallax;
        protected ParallaxCamera _parallaxCamera;
        protected Transform _cameraTransform;
        protected float _previosCameraSizeRatio;

        private float _direction;
        private float _sizeRatio;
        private float _newSize;
        private Vector3 _tempPos;
        private Vector3 _tempScale;
        private float _sizeParallax;
        private bool _lateInitialized;
        private UnityEngine.Camera _camera;

        #region ScriptLyfeCicle

        protected virtual void OnEnable()
        {
            // Because of ExecuteInEditMode this also runs in the editor.
            this.MMEventStartListening<GameEvents.ForceParallaxUpdate>();

            SetupParallaxCamera();
        }

        private void OnDisable()
        {
            this.MMEventStopListening<GameEvents.ForceParallaxUpdate>();
        }

        private void Start()
        {
            SetupParallaxCamera();
            // The scaling factor is copied from HorizontalSpeed once. Later changes to
            // HorizontalSpeed move the element but do not change how it scales.
            _sizeParallax = HorizontalSpeed;
            _lateInitialized = true;
        }

        protected virtual void LateUpdate()
        {
            if (!_lateInitialized)
            {
                return;
            }

            // Before a live virtual camera with a ParallaxCamera exists, setup is retried every frame.
            if (_cameraTransform == null || _parallaxCamera == null)
            {
                SetupParallaxCamera();
                return;
            }

            // When the flag turns back on, the stored camera position is resynced to the current
            // one.
            if (_parallaxCamera.MoveParallax && !_previousMoveParallax)
            {
                _previousCameraPosition = _cameraTransform.position;
            }

            _previousMoveParallax = _parallaxCamera.MoveParallax;

            // Only in edit mode does a false MoveParallax freeze the element. In play mode the
            // flag does not stop movement.
            if (!Application.isPlaying)
            {
                if (!_parallaxCamera.MoveParallax)
                {
                    return;
                }
            }            

            _direction = MoveInOppositeDirection ? 1f : -1f; //> 0 => oppositeDirection, else otherWise

            _sizeRatio = UnityEngine.Camera.main.orthographicSize / FullParallaxSize;
            // Example: orthographic size 6 with FullParallaxSize 5 gives a ratio of 1.2. With
            // HorizontalSpeed 0.5 the new size is (1.2 - 1) * 0.5 + 1 = 1.1.
            _newSize = (_sizeRatio - 1) * _sizeParallax + 1;

            _tempPos = transform.position;

            // Example: camera x 10, speed 0.5, new size 1.1, direction +1 gives 10 * (1 - 1.1 +
            // 0.55) = 4.5. A speed of 1 makes the factor 1 at any size, so the element follows the
            // camera exactly.
            _tempPos.x = _cameraTransform.position.x * (1 - _newSize + _newSize * HorizontalSpeed) * _direction;
            _tempPos.y = _cameraTransform.position.y * (1 - _newSize + _newSize * VerticalSpeed) * _direction;

            transform.position = _tempPos;

            _previousCameraPosition = _cameraTransform.position;

            // Scale is applied uniformly to x and y, and only when the orthographic size differs
            // from the last one applied.
            if (_previosCameraSizeRatio != UnityEngine.Camera.main.orthographicSize)
            {
                _tempScale = transform.localScale;

                _tempScale.x = _newSize;
                _tempScale.y = _newSize;
                                
                transform.localScale = _tempScale;
                

                _previosCameraSizeRatio = UnityEngine.Camera.main.orthographicSize;
            }
        }

        private void SetupParallaxCamera()
        {
            _camera = UnityEngine.Camera.main;

            // The main camera must carry a CinemachineBrain. Setup is abandoned while no virtual
            // camera is live.
            if (_camera == null || _camera.GetComponent<CinemachineBrain>().ActiveVirtualCamera == null)
            {
                return;
            }

            _cameraTransform = _camera.transform;
            // Can assign null when the live virtual camera has no ParallaxCamera; LateUpdate then
            // retries setup.
            _parallaxCamera = _camera.GetComponent<CinemachineBrain>().ActiveVirtualCamera.VirtualCameraGameObject.GetComponent<ParallaxCamera>();

            if (_cameraTransform != null && _parallaxCamera != null)
            {
                _previousCameraPosition = _cameraTransform.position;
                _previosCameraSizeRatio = UnityEngine.Camera.main.orthographicSize;
            }

            // Set to 0 on every call, so the next LateUpdate always reapplies the scale.
            _previosCameraSizeRatio = 0f;
        }

        #endregion

        #region EventSection

        /// <summary>
        /// Listener of the <c>ForceParallaxUpdate</c> event;
        /// Reloads the parallax setup from the current camera.
        /// </summary>
        /// <param name="eventType">The event sent of <c>ForceParallaxUpdate</c> type</param>
        public void OnMMEvent(GameEvents.ForceParallaxUpdate eventType)
        {
            // Because setup zeroes the stored size, the next LateUpdate also reapplies the scale.
            SetupParallaxCamera();
        }

        #endregion
    }
}
