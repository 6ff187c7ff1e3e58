/*
 * Casts a vertical column of horizontal rays ahead of the character and classifies what is in
 * front as nothing, a blocking obstacle, a jumpable obstacle or a slope, with a distance and a
 * slope angle. ProcessSensor calibrates once, on flat ground, and then scans on every call.
 * CheckObstacles returns early until calibration has set _calibrated, and for players, the
 * controlled-character layer, the AI-to-death tag, and script, dead or paused modes. Each
 * completed scan is reported through AddObstacleCheck.
 */
using UnityEngine;

namespace SelveRa.EvbeLia {
    [RequireComponent(typeof(Collider2D))]
    public class AIObstacleRaySensor : AISensor {

        //  PRIVATE ATTRIBUTES

        #region PRIVATE ATTRIBUTES

        [Tooltip("The character collider is used to calculates the bounds of the character.")]
        [UnityEngine.SerializeField]
        private Collider2D _characterCollider;

        [Tooltip("The layers of the obstacles.")]
        [UnityEngine.SerializeField]
        private LayerMask _obstacleCollisionMask;

        /// <summary>
        /// The ray count is round(1/(1-accuracy)): 0.9 gives 10 rays and 0.5 gives 2; the range
        /// keeps 1-accuracy above zero.
        /// </summary>
        [Tooltip("The accuracy indicates the number of rays used to scan the gap. 2 rays = 0.5 accuracy, 100 rays = 0.99 accuracy.")]
        [UnityEngine.SerializeField]
        [Range(0.5f, 0.99f)]
        private float _accuracy = 0.9f;

        /// <summary>
        /// The lowest ray sits this far above the ground under the character, so it does not graze
        /// the floor.
        /// </summary>
        [Tooltip("The rays starts from this mininum height.")]
        [UnityEngine.SerializeField]
        [Min(0.01f)]
        private float _minHeight = 0.1f;

        private RaycastHit2D _scannerRay;

        private Vector2 _startPositionRay;

        /// <summary>
        /// _characterHeight is the distance from the transform down to the ground, measured at
        /// calibration; _rayLenght is how far each ray reaches.
        /// </summary>
        private float _rayLenght, _characterHeight;

        private float _differenceForSlope;

        private int _maxForLoop;

        private float _distanceRays;

        private AIStatus.SensorObstacle _tempState;

        /// <summary>
        /// Only a hit updates this, so after a miss it still holds the last hit distance.
        /// </summary>
        private float _previousRayDistance;

        private float _tempDistance;

        private float _tempSlopeAngle;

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

            // Calibrating only on flat ground keeps the downward ray from measuring the height
            // against a slope.
            if (!_calibrated && _aiBrain.AIPerceivedWorld.CollisionInfo.Below && !_aiBrain.AIPerceivedWorld.CollisionInfo.AscendingSlope && !_aiBrain.AIPerceivedWorld.CollisionInfo.DescendingSlope) {
                CalibrateSensor();
            }
            CheckObstacles();

            #region DEBUG

            if (Debugging) Debug.Log("OBSTACLES: " + _aiBrain.AIPerceivedWorld.ObstacleInfo.ActualState.ToString() + " : " + _aiBrain.AIPerceivedWorld.ObstacleInfo.Distance.ToString());

            #endregion
        }

        #endregion

        //  PRIVATE METHODS

        #region PRIVATE METHODS

        private void CalibrateSensor() {
            #region EXCEPTIONS

            try {
                // A ray that hits nothing returns a zero distance, which would put the rays' base
                // at the transform's height.
                _characterHeight = Physics2D.Raycast(transform.position, Vector2.down, 300f, _obstacleCollisionMask).distance;
            } catch {
                throw new UnityException("Error during the calibration of the gap ray sensor. Character ID: " + _aiBrain.AICharacter.CharacterID);
            }

            #endregion

            // Rays reach 10% past the jump length, so obstacles just beyond a jump are still seen.
            _rayLenght = _aiBrain.JumpLenght * 1.1f;
            _maxForLoop = Mathf.RoundToInt(1f / (1f - _accuracy));
            // Example: collider height 1.1, _minHeight 0.1 and accuracy 0.9 give a spacing of 0.1,
            // so 10 rays run from 0.1 to 1.0 above the ground.
            _distanceRays = (1f - _accuracy) * (_characterCollider.bounds.size.y - _minHeight); //Distance between the rays less than the height of the char for accuracy.
            // This is the horizontal step a surface at the maximum slope angle makes per ray
            // spacing; with a 45° limit and spacing 0.1, the threshold is 0.1.
            _differenceForSlope = _distanceRays * (1f / Mathf.Tan(GameConstants.MAX_SLOPE_ANGLE * Mathf.Deg2Rad)); //The difference in magnitude to check if there is a slope or an obstacle.

            _calibrated = true;
        }

        private void CheckObstacles() {
            if (!_calibrated || gameObject.CompareTag(GameLayersAndTags.T_PLAYER) || gameObject.CompareTag(GameLayersAndTags.T_AI_TO_DEATH) || gameObject.layer == GameLayersAndTags.L_CONTROLLED_CHARACTER ||
                _aiBrain.AICharacter.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Script || _aiBrain.AICharacter.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Dead ||
                _aiBrain.AICharacter.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Paused) return;

            _tempState = AIStatus.SensorObstacle.None;
            _tempDistance = 0f;
            _previousRayDistance = 0f;
            _tempSlopeAngle = 0f;

            for (var i = 0; i < _maxForLoop; i++) {
                // The ray starts at the front edge of the collider on the facing side, and
                // IsFlip's sign also sets the ray direction.
                _startPositionRay = new Vector2(transform.position.x + _characterCollider.bounds.size.x / 2 * _aiBrain.AIPerceivedWorld.CollisionInfo.IsFlip, transform.position.y - _characterHeight + _minHeight + (i * _distanceRays)); //Check the ray-position
                _scannerRay = Physics2D.Raycast(_startPositionRay, Vector2.right * _aiBrain.AIPerceivedWorld.CollisionInfo.IsFlip, _rayLenght, _obstacleCollisionMask);

                #region DEBUGGING

                if (_scannerRay) Debug.DrawRay(_startPositionRay, Vector2.right * _scannerRay.distance * _aiBrain.AIPerceivedWorld.CollisionInfo.IsFlip, Color.green);
                else Debug.DrawRay(_startPositionRay, Vector2.right * _rayLenght * _aiBrain.AIPerceivedWorld.CollisionInfo.IsFlip, Color.green);

                #endregion

                //Sequence of hit rays: 111100, or 111000, or 111111.
                if (i != 0 && _previousRayDistance > 0f) {
                    // The distance grew by no more than a max-slope step, so the surface is
                    // steeper than allowed and counts as a wall.
                    if (_scannerRay && (_scannerRay.distance - _previousRayDistance) <= _differenceForSlope) { //If the ray has hitted something and is not an ascending slope, so it must be an obstacle
                        // A hit after a miss means the face continues higher up, so it blocks
                        // again.
                        if (_tempState == AIStatus.SensorObstacle.Jumpable) _tempState = AIStatus.SensorObstacle.NotJumpable; //Only to confirm the not jumpable status.
                        else if (_tempState == AIStatus.SensorObstacle.Slope) {
                            _tempState = AIStatus.SensorObstacle.NotJumpable; //The slope is an obstacle.
                            _tempDistance = _scannerRay.distance;
                        } else if (_tempState == AIStatus.SensorObstacle.None) {
                            _tempState = AIStatus.SensorObstacle.NotJumpable;
                            _tempDistance = _scannerRay.distance;
                        }
                    } else if (_scannerRay && (_scannerRay.distance - _previousRayDistance) > _differenceForSlope) { //If the ray has hitted something but the distance changed more than the precision, so it's an ascending slope.
                        // A large jump in distance above a wall means its face ends below this
                        // ray, so it is classed as jumpable.
                        if (_tempState == AIStatus.SensorObstacle.NotJumpable) _tempState = AIStatus.SensorObstacle.Jumpable;
                        else if (_tempState == AIStatus.SensorObstacle.None) {
                            _tempState = AIStatus.SensorObstacle.Slope;
                            _tempDistance = _scannerRay.distance;
                            // Rise over run between two rays: with spacing 0.1 and a distance
                            // change of 0.2, atan2 gives about 26.6°.
                            _tempSlopeAngle = 57.29578f * Mathf.Atan2(_distanceRays, Mathf.Abs(_scannerRay.distance - _previousRayDistance)); //57.29578 == rad to deg conversion.
                        }
                    } else if (!_scannerRay && _tempState == AIStatus.SensorObstacle.NotJumpable) { //Not hitted anything, but was going for an obstacle, so can be jumpable.
                        // An empty ray above a wall means the wall's top is below this height.
                        _tempState = AIStatus.SensorObstacle.Jumpable;
                    }
                }
                if (_scannerRay) _previousRayDistance = _scannerRay.distance; //Check the current distance for future analysis.
            }

            // When nothing is found, the report is None with zero distance and angle.
            _aiBrain.AIPerceivedWorld.AddObstacleCheck(_tempState, _tempDistance, _tempSlopeAngle); //Send the status to the aibrain
        }

        #endregion

    }
}
