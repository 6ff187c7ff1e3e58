/*
 * Switches an AI brain from waiting for activation to ready once its collider lies inside the
 * stored camera frustum during play. A warm-up of one second must pass first. Each ProcessDrive
 * call runs the base drive and then this check. Initialization and ResetDrive zero the warm-up
 * timer, so a reset character waits the full second again.
 */
using UnityEngine;

namespace SelveRa.EvbeLia {
    [RequireComponent(typeof(Collider2D))]
    public class AIActivateOnScreen : AIDrive {

        //  PRIVATE ATTRIBUTES

        #region PRIVATE ATTRIBUTES

        private Collider2D _collider;

        /// <summary>
        /// Adds Time.deltaTime each call only while it is at or below _SETUP_CAMERA_TIME, so it
        /// stops just above one second.
        /// </summary>
        private float _timerDelayActivation;

        private const float _SETUP_CAMERA_TIME = 1f;

        #endregion


        //  INITILIZATIONS AND GETTERS

        #region INITILIZATIONS AND GETTERS

        protected override void Initialization() {
            base.Initialization();
            _collider = GetComponent<Collider2D>();
            _timerDelayActivation = 0f;
        }

        public override void ResetDrive() {
            base.ResetDrive();
            _timerDelayActivation = 0f;
        }

        #endregion


        //  PUBLIC METHODS

        #region PUBLIC METHODS

        public override void ProcessDrive() {
            base.ProcessDrive();
            CheckPermission();
        }

        #endregion


        //  PRIVATE METHODS

        #region PRIVATE METHODS

        private void CheckPermission() {
            ActivateOnScreen();
        }

        private void ActivateOnScreen() {
            // All four conditions must hold; at 60 fps the timer passes 1 second after about 61
            // calls, and until then only the else branch runs.
            if (_aiBrain.AIActionState.CurrentState == AIStatus.AIActionStates.WaitActivation && GameManager.Instance.GameState.CurrentState == GameStatus.GameStates.Play && GeometryUtility.TestPlanesAABB(CameraManager.Instance.StoredCameraInfo.Planes, _collider.bounds) && _timerDelayActivation > _SETUP_CAMERA_TIME) {
                _aiBrain.NextAIActionState = AIStatus.AIActionStates.Ready;
            } else if (_timerDelayActivation <= _SETUP_CAMERA_TIME) {
                _timerDelayActivation += Time.deltaTime;
            }
        }

        #endregion

    }
}
