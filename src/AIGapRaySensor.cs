using UnityEngine;

namespace SelveRa.EvbeLia {
    /// <summary>
    /// Scans downward rays stepping forward from the leading edge and reports gap state, distance
    /// to the gap and its length to the brain.
    /// </summary>
    [RequireComponent(typeof(Collider2D))]
    public class AIGapRaySensor : AISensor {

        //  PRIVATE ATTRIBUTES

        #region PRIVATE ATTRIBUTES

        [Tooltip("The character collider is used to calculates the bounds of the character.")]
        [UnityEngine.SerializeField]
        private Collider2D _characterCollider;

        [Tooltip("The layers of the obstacles.")]
        [UnityEngine.SerializeField]
        private LayerMask _obstacleCollisionMask;

        [Tooltip("The accuracy indicates the number of rays used to scan the gap. 2 rays = 0.5 accuracy, 100 rays = 0.99 accuracy.")]
        [UnityEngine.SerializeField]
        [Range(0.5f, 0.99f)]
        private float _accuracy = 0.9f;

        private RaycastHit2D _scannerRay;

        private Vector2 _supportVector = new Vector2(0f, 0f);

        private Vector2 _startPositionRay;

        private float _characterHeight;

        private float _differenceForSlope;

        private int _maxForLoop;

        private bool _exitLoop;

        private float _distanceRays;

        private AIStatus.SensorGap _tempState;

        private float _previousRayDistance;

        private float _startGapDistance;

        private float _tempDistance, _tempLenght;

        #endregion


        //  UNITY STATEMENTS

        #region UNITY STATEMENTS

        [Space]
        [Tooltip("Active or not the debug message.")]
        public bool Debugging;
        #endregion


        //  PUBLIC METHODS

        #region PUBLIC METHODS
        public override void ProcessSensor() {
            base.ProcessSensor();

            // Calibrate only while grounded on flat ground, otherwise the measured height would
            // include slope offset.
            if (!_calibrated && _aiBrain.AIPerceivedWorld.CollisionInfo.Below && !_aiBrain.AIPerceivedWorld.CollisionInfo.AscendingSlope && !_aiBrain.AIPerceivedWorld.CollisionInfo.DescendingSlope) {
                CalibrateSensor();
            }
            CheckGap();

            #region DEBUG

            if (Debugging) Debug.Log("GAP: " + _aiBrain.AIPerceivedWorld.GapInfo.ActualState.ToString() + " : " + _aiBrain.AIPerceivedWorld.GapInfo.Distance.ToString());

            #endregion
        }
        #endregion


        //  PRIVATE METHODS

        #region PRIVATE METHODS

        private void CalibrateSensor() {
            #region EXCEPTIONS

            try {
                // Distance from the pivot to the ground below, used to place rays relative to the
                // feet; only valid on flat ground, hence the calibration guard.
                _characterHeight = Physics2D.Raycast(transform.position, Vector2.down, 300f, _obstacleCollisionMask).distance;
            } catch {
                throw new UnityException("Error during the calibration of the gap ray sensor. Character ID: " + _aiBrain.AICharacter.CharacterID);
            }

            #endregion

            // With accuracy 0.9 this gives round(1/0.1) = 10 rays; at the 0.99 maximum it gives
            // 100, which is why accuracy is capped below 1.
            _maxForLoop = Mathf.RoundToInt(1f / (1f - _accuracy));
            // Rays are spread over one jump length, so with JumpLenght 5 and accuracy 0.9 they sit
            // 0.5 apart.
            _distanceRays = (1f - _accuracy) * _aiBrain.JumpLenght;
            // Largest height change between neighbouring rays still counted as a walkable slope
            // rather than a step or drop.
            _differenceForSlope = _distanceRays * Mathf.Tan(GameConstants.MAX_SLOPE_ANGLE * Mathf.Deg2Rad);

            _calibrated = true;
        }

        private void CheckGap() {
            // Player-driven, dying, scripted, dead or paused characters get no gap update, so the
            // brain keeps the last reported state.
            if (!_calibrated || gameObject.CompareTag(GameLayersAndTags.T_PLAYER) || gameObject.CompareTag(GameLayersAndTags.T_AI_TO_DEATH) || gameObject.layer == GameLayersAndTags.L_CONTROLLED_CHARACTER ||
                _aiBrain.AICharacter.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Script || _aiBrain.AICharacter.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Dead ||
                _aiBrain.AICharacter.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Paused) return;

            _tempState = AIStatus.SensorGap.None;
            _previousRayDistance = 0f;
            _tempDistance = 0f;
            _tempLenght = 0f;
            _startGapDistance = 0f;

            _exitLoop = false;
            // Loop stops early once a flat landing is found after the gap.
            for (var i = 0; i < _maxForLoop && !_exitLoop; i++) {
                // IsFlip is used as a direction sign so rays step ahead of the facing side.
                _supportVector.x = transform.position.x + (_characterCollider.bounds.size.x / 2 + (i * _distanceRays)) * _aiBrain.AIPerceivedWorld.CollisionInfo.IsFlip; //Check the ray-position
                // Rays start JumpHeight above the feet, so a hit at distance 0 means ground at
                // that height or above.
                _supportVector.y = transform.position.y - _characterHeight + _aiBrain.JumpHeight;
                _startPositionRay = _supportVector;

                _scannerRay = Physics2D.Raycast(_startPositionRay, Vector2.down, _aiBrain.JumpHeight / 2f + _aiBrain.JumpDownHeight, _obstacleCollisionMask);
                #region DEBUGGING

                if (_scannerRay) Debug.DrawRay(_startPositionRay, Vector2.down * _scannerRay.distance, Color.blue);
                else Debug.DrawRay(_startPositionRay, Vector2.down * (_aiBrain.JumpDownHeight + _aiBrain.JumpHeight / 2f), Color.blue);

                #endregion

                // The first ray only seeds _previousRayDistance; classification needs a neighbour
                // to compare with.
                if (i != 0) {
                    if (_scannerRay && _scannerRay.distance == 0f) { //Hit at height=JumpHeight, means that there is a flat surface in this point.
                        if (_tempState == AIStatus.SensorGap.JumpableForward && Mathf.Abs(_scannerRay.distance - _previousRayDistance) > _differenceForSlope) _tempState = AIStatus.SensorGap.NotJumpable;
                        else if (_tempState == AIStatus.SensorGap.JumpableForwardDown && Mathf.Abs(_scannerRay.distance - _previousRayDistance) > _differenceForSlope) _tempState = AIStatus.SensorGap.JumpableDown;

                        _exitLoop = true; //Exit from the loop. We have finished to check the gap.
                    } else if (_scannerRay && Mathf.Abs(_scannerRay.distance - _aiBrain.JumpHeight / 2f) <= _aiBrain.JumpHeight) { //Found the solution at the lower height (jump height), or the higher height (down jump height).
                        if (_tempState == AIStatus.SensorGap.NotJumpable) {
                            _tempState = AIStatus.SensorGap.JumpableForward; //There is at least a gap then the character is not jumpable
                            _tempLenght = i * _distanceRays - _startGapDistance;
                        } else if (_tempState == AIStatus.SensorGap.JumpableDown) { //There is at least a gap then the character is not jumpable, the down path has a gap and the distance is not 0
                            _tempState = AIStatus.SensorGap.JumpableForwardDown;
                            _tempLenght = i * _distanceRays - _startGapDistance;
                        } else if (_tempState == AIStatus.SensorGap.None && _previousRayDistance > _aiBrain.JumpHeight * 2f) { //Else I didn't find any gap yet, so there is gap (I'm on a cliff edge). 
                            _tempState = AIStatus.SensorGap.JumpableForwardDown;
                            _tempLenght = i * _distanceRays - _startGapDistance;
                        }
                    } else if (_scannerRay && Mathf.Abs(_scannerRay.distance - _aiBrain.JumpHeight / 2f) > _aiBrain.JumpHeight && Mathf.Abs(_scannerRay.distance - _previousRayDistance) > _differenceForSlope) { //The ground under is farther than the jump height.
                        if (_tempState == AIStatus.SensorGap.NotJumpable) { //The solution is not anymore jumpable. There is a gap.
                            _tempState = AIStatus.SensorGap.JumpableForward;
                            _tempLenght = i * _distanceRays - _startGapDistance;
                        } else if (_tempState == AIStatus.SensorGap.None) { //The solution must be down... but no gap found upper, so no gap at all jump down solution.
                            _tempState = AIStatus.SensorGap.JumpableDown;
                            _tempDistance = _characterCollider.bounds.size.x / 2 + (i * _distanceRays);
                        } else if (_tempState == AIStatus.SensorGap.JumpableDown && _scannerRay.distance - _previousRayDistance < 0) { //I'm going down away from the collider.
                            _tempState = AIStatus.SensorGap.JumpableForwardDown;
                            _tempLenght = (_characterCollider.bounds.size.x / 2 + (i * _distanceRays)) - _tempDistance;
                        }
                    } else if (!_scannerRay) { //Out of range... there is a gap.
                        if (_tempState == AIStatus.SensorGap.None) { //The solution was not jumpable at all. No distance from character.
                            _tempState = AIStatus.SensorGap.NotJumpable;
                            _tempDistance = _characterCollider.bounds.size.x / 2 + (i * _distanceRays);
                            // Gap start is kept without the half-width so length later measures
                            // only the gap itself.
                            _startGapDistance = i * _distanceRays;
                        } else if (_tempState == AIStatus.SensorGap.JumpableForward) { //The solution was jumpable. But now there is gap.
                            _tempState = AIStatus.SensorGap.NotJumpable;
                        } else if (_tempState == AIStatus.SensorGap.JumpableForwardDown) { //The solution was jumpable. But now there is gap.
                            _tempState = AIStatus.SensorGap.JumpableDown;
                        }
                    }
                }
                // Misses leave the previous distance unchanged, so comparisons after a gap use the
                // last ground seen.
                if (_scannerRay) _previousRayDistance = _scannerRay.distance; //Check the current distance for future analysis.
            }

            _aiBrain.AIPerceivedWorld.AddGapCheck(_tempState, _tempDistance, _tempLenght); //Send the status to the aibrain
        }
        #endregion

    }
}
