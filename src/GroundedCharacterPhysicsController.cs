/*
 * Moves a gravity-affected character each frame by casting rays from its box collider and
 * reshaping the planned move before applying it. The steps run in this order: a check under both
 * bottom corners turns falling on a too-steep surface into sliding; horizontal rays climb walkable
 * slopes or stop at walls; vertical rays clamp to floors and ceilings; and a ray under the
 * trailing corner snaps the character onto a descending slope. Each step reads the _targetMovement
 * left by the previous one, and the flags it sets (AscendingSlope, SlidingDownMaxSlope) steer the
 * later branches. After the translation, distance travelled is added to level statistics for the
 * playable character. Start must run first to create the raycast helper.
 */
namespace SelveRa.EvbeLia
{
    using UnityEngine;

    /// <summary>
    /// The GroundedCharacterPhysicsController is responsible for handling the movement of characters that are affected by gravity and handling it's collisions.
    /// In this class, we override the base CharacterPhysicsController class to implement our own physics system.
    /// </summary>
    public class GroundedCharacterPhysicsController : CharacterPhysicsController
    {
        private RaycastController _raycastController;

        private Vector2 _targetMovement;
        private float _rayDirectionX;
        private float _rayDirectionY;
        private float _rayLength;

        // Minimun difference between velocity and speed to flip the Bone
        private readonly float MIN_VALUE_FLIP = 0.2f;

        /// <summary>
        /// A surface at least this steep counts as a wall, even while climbing.
        /// </summary>
        private readonly float VERTICAL_ANGLE = 89f;
        /// <summary>
        /// Divisor applied to the distance moved before it is added to level statistics.
        /// </summary>
        private readonly float UNITY_TO_METERS_FACTOR = 3.12f;

        private RaycastHit2D _hitRight;
        private RaycastHit2D _hitLeft;
        private Vector2 _rayOrigin;
        private RaycastHit2D _tempRay;
        /// <summary>
        /// Nearest hit so far in each pass; each pass starts from an infinite-distance sentinel so
        /// the first real hit always wins.
        /// </summary>
        private RaycastHit2D _previousHitX;
        private RaycastHit2D _previousHitY;
        private float _slopeAngle;
        private bool _firstHitSlope;
        /// <summary>
        /// Gap between the collider and a newly met slope, covered flat before the rest of the move
        /// follows the slope.
        /// </summary>
        private float _distanceToSlopeStart;
        private float _targetSlopeMovementX;
        private float _targetSlopeMovementY;
        private float _ascendingTargetSlopeMovementX;
        private RaycastHit2D _hitCheck;

        protected override void Start()
        {
            // Initialize the raycast controller with the provided BoxCollider2D component
            _raycastController = new RaycastController(GetComponent<BoxCollider2D>());

            // Calculate the spacing between rays for collision detection
            _raycastController.CalculateRaySpacing();

            CollisionInformation.IsFlip = 1;
            // Call the Start method on the base Physics Controller class to allow common initialization code
            base.Start();
        }

        /// <summary>
        /// This method is the entry point for initializing the physics calculation process.
        /// It determines whether to perform physics calculations based on the character's state and certain conditions.
        /// </summary>
        public override void ProcessPhysics()
        {
            // && binds tighter than ||, so physics is skipped in Script mode, or when Dead with a
            // DarkLight death type.
            if (_character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Script || _character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Dead && _character.GetLastDeathType() == DieAbility.DeathType.DarkLight)
            {
                return;
            }

            CalculatePhysics();
        }

        private void CalculatePhysics()
        {
            _targetMovement = _velocity * Time.deltaTime;

            _raycastController.UpdateRaycastOrigins();

            CollisionInformation.Reset();
            CollisionInformation.MoveAmountOld = _targetMovement;

            // The steep-slope check only runs when not moving upward; the ray reaches the fall
            // distance plus two skin widths.
            if (_targetMovement.y <= 0)
            {
                _rayLength = Mathf.Abs(_targetMovement.y) + GameConstants.SKIN_WIDTH * 2;
                _hitRight = Physics2D.Raycast(_raycastController.Origins.bottomRight, Vector2.down, _rayLength, (int)CollisionMask);
                _hitLeft = Physics2D.Raycast(_raycastController.Origins.bottomLeft, Vector2.down, _rayLength, (int)CollisionMask);

                // Sliding applies when exactly one corner hits, or when both hit surfaces with
                // identical normals. The second call receives the move already reshaped by the
                // first.
                if (_hitRight ^ _hitLeft || (_hitRight && _hitLeft && _hitRight.normal == _hitLeft.normal))
                {
                    _targetMovement = SlideDownMaxSlope(_hitRight, _targetMovement);
                    _targetMovement = SlideDownMaxSlope(_hitLeft, _targetMovement);
                }
            }

            // The threshold is 0.2 units per second, so small residual movement keeps the last
            // facing.
            if (Mathf.Abs(_targetMovement.x) > MIN_VALUE_FLIP * Time.deltaTime)
            {
                CollisionInformation.IsFlip = (int)Mathf.Sign(_targetMovement.x);
            }

            // The rays follow the facing rather than the move sign, so they keep probing the last
            // direction even when horizontal motion is near zero.
            _rayDirectionX = CollisionInformation.IsFlip;
            _previousHitX = new RaycastHit2D { distance = float.PositiveInfinity };
            _firstHitSlope = false;

            // A very short move still casts rays of twice the skin width, so contact is detected
            // while nearly still.
            if (Mathf.Abs(_targetMovement.x) < GameConstants.SKIN_WIDTH)
            {
                _rayLength = 2f * GameConstants.SKIN_WIDTH;
            }
            else
            {
                _rayLength = Mathf.Abs(_targetMovement.x) + GameConstants.SKIN_WIDTH;
            }

            for (int i = 0; i < _raycastController.HorizontalRayCount; i++)
            {
                _rayOrigin = _rayDirectionX == -1 ? _raycastController.Origins.bottomLeft : _raycastController.Origins.bottomRight;
                // Rays are raised by the planned vertical move, so they test where the character
                // will be.
                _rayOrigin += Vector2.up * (_raycastController.HorizontalRaySpacing * i + _targetMovement.y);
                _tempRay = Physics2D.Raycast(_rayOrigin, Vector2.right * _rayDirectionX, _rayLength, (int)CollisionMask);

                Debug.DrawRay(_rayOrigin, Vector2.right * _rayDirectionX, Color.red);

                // Zero-distance hits (rays starting inside a collider) are ignored, and only a hit
                // nearer than the previous one is handled.
                if (_tempRay && _tempRay.distance != 0 && _tempRay.distance < _previousHitX.distance)
                {
                    _slopeAngle = Vector2.Angle(_tempRay.normal, Vector2.up);


                    // Only the first walkable slope hit in a frame turns horizontal motion into
                    // climbing.
                    if (!_firstHitSlope && _slopeAngle <= GameConstants.MAX_SLOPE_ANGLE)
                    {
                        _distanceToSlopeStart = 0;
                        _targetSlopeMovementX = _targetMovement.x;
                        _ascendingTargetSlopeMovementX = Mathf.Abs(_targetSlopeMovementX);

                        _firstHitSlope = true;

                        // When the slope angle changed and there is input, the flat gap to the
                        // slope is removed before projecting. For example, with a move of 0.1, a
                        // hit at 0.04 and a skin of 0.01, the gap is 0.03 and 0.07 remains to
                        // climb.
                        if (_slopeAngle != CollisionInformation.SlopeAngleOld && _characterInputController.MovementInput != Vector2.zero)
                        {
                            _distanceToSlopeStart = _tempRay.distance - GameConstants.SKIN_WIDTH;
                            _targetSlopeMovementX -= _distanceToSlopeStart * _rayDirectionX;
                            _ascendingTargetSlopeMovementX = Mathf.Abs(_targetSlopeMovementX);
                        }

                        // The remainder is laid along the slope: at 30°, 0.07 gives x ≈ 0.061 and
                        // y = 0.035, and then the flat gap is added back to x.
                        _targetSlopeMovementX = Mathf.Cos(_slopeAngle * Mathf.Deg2Rad) * _ascendingTargetSlopeMovementX * Mathf.Sign(_targetMovement.x);
                        _targetSlopeMovementY = Mathf.Sin(_slopeAngle * Mathf.Deg2Rad) * _ascendingTargetSlopeMovementX;

                        _targetMovement.x = _targetSlopeMovementX + _distanceToSlopeStart * _rayDirectionX;
                        // The climb height only replaces y when it is higher, so an upward jump is
                        // not cut down by the slope.
                        if (_targetMovement.y < _targetSlopeMovementY)
                        {
                            _targetMovement.y = _targetSlopeMovementY;
                        }

                        CollisionInformation.Below = true;
                        CollisionInformation.AscendingSlope = true;
                        CollisionInformation.SlopeAngle = _slopeAngle;
                        CollisionInformation.SlopeSignedAngle = Vector2.SignedAngle(_tempRay.normal, Vector2.up);
                        CollisionInformation.SlopeNormal = _tempRay.normal;
                    }
                    else if (_slopeAngle <= GameConstants.MAX_SLOPE_ANGLE && !CollisionInformation.SlidingDownMaxSlope && !CollisionInformation.AscendingSlope ||
                          _slopeAngle >= VERTICAL_ANGLE && !CollisionInformation.SlidingDownMaxSlope)
                    {
                        // A downward probe from the same origin; the horizontal move is clamped to
                        // the wall only when the surface below has a different normal from the
                        // wall hit.
                        _hitCheck = Physics2D.Raycast(_rayOrigin, Vector2.up * -1, Mathf.Abs(_targetMovement.y) + GameConstants.SKIN_WIDTH, (int)CollisionMask);
                        Debug.DrawRay(_rayOrigin, Vector2.up * -1, Color.white);

                        if (_hitCheck.normal != _tempRay.normal)
                        {
                            _targetMovement.x = (_tempRay.distance - GameConstants.SKIN_WIDTH) * _rayDirectionX;
                        }

                        CollisionInformation.Left = _rayDirectionX == -1;
                        CollisionInformation.Right = _rayDirectionX == 1;
                    }
                    else if (_slopeAngle > GameConstants.MAX_SLOPE_ANGLE && !CollisionInformation.SlidingDownMaxSlope)
                    {
                        _targetMovement.x = 0;
                        CollisionInformation.Left = _rayDirectionX == -1;
                        CollisionInformation.Right = _rayDirectionX == 1;
                    }
                    _previousHitX = _tempRay;
                }
            }

            // When there is no vertical motion, the rays point down so ground contact is still
            // detected every frame.
            _rayDirectionY = _targetMovement.y != 0 ? Mathf.Sign(_targetMovement.y) : -1;
            _rayLength = Mathf.Abs(_targetMovement.y) + GameConstants.SKIN_WIDTH + GameConstants.VERTICAL_COLLISION_MINIMUM_VALUE;
            _previousHitY = new RaycastHit2D { distance = float.PositiveInfinity };

            for (int i = 0; i < _raycastController.VerticalRayCount; i++)
            {
                _rayOrigin = _rayDirectionY == -1 ? _raycastController.Origins.bottomLeft : _raycastController.Origins.topLeft;
                _rayOrigin += Vector2.right * (_raycastController.VerticalRaySpacing * i + _targetMovement.x);
                _tempRay = Physics2D.Raycast(_rayOrigin, Vector2.up * _rayDirectionY, _rayLength, (int)CollisionMask);

                Debug.DrawRay(_rayOrigin, Vector2.up * _rayLength * _rayDirectionY, Color.red);

                if (_tempRay)
                {
                    if (_tempRay.distance != 0 && _tempRay.distance < _previousHitY.distance)
                    {
                        // The move is clamped to stop one skin width short of the surface.
                        _targetMovement.y = (_tempRay.distance - GameConstants.SKIN_WIDTH) * _rayDirectionY;

                        
                        // When climbing into a ceiling, x is recomputed from the reduced y to stay
                        // on the slope line: at 45°, y = 0.02 gives x = 0.02.
                        if (CollisionInformation.AscendingSlope && _rayDirectionY == 1)
                        {
                            _targetMovement.x = _targetMovement.y / Mathf.Tan(CollisionInformation.SlopeAngle * Mathf.Deg2Rad) * Mathf.Sign(_targetMovement.x);
                        }
                        _previousHitY = _tempRay;
                    }
                    // Contact flags are set for any hit, including zero-distance overlaps, while
                    // only nonzero hits change the movement.
                    CollisionInformation.Below = _rayDirectionY == -1;
                    CollisionInformation.Above = _rayDirectionY == 1;

                    if (CollisionInformation.Below)
                    {
                        // The floor normal overwrites the slope angle, so later readers see the
                        // ground actually under the character.
                        CollisionInformation.SlopeAngle = Vector2.Angle(_tempRay.normal, Vector2.up);
                        CollisionInformation.SlopeSignedAngle = Vector2.SignedAngle(_tempRay.normal, Vector2.up);
                    }
                }
            }

            // The descend check runs only when not rising, moving horizontally, and neither
            // climbing nor sliding.
            if (CollisionInformation.MoveAmountOld.y <= 0 && CollisionInformation.MoveAmountOld.x != 0 
                && !CollisionInformation.AscendingSlope && !CollisionInformation.SlidingDownMaxSlope)
            {
                // The ray starts from the corner opposite the ray direction and has unlimited
                // length; it counts only if it is nearer than any vertical hit.
                _rayOrigin = _rayDirectionX == -1 ? _raycastController.Origins.bottomRight : _raycastController.Origins.bottomLeft;
                _tempRay = Physics2D.Raycast(_rayOrigin, -Vector2.up, Mathf.Infinity, (int)CollisionMask);

                if (_tempRay && _tempRay.distance < _previousHitY.distance)
                {
                    _slopeAngle = Vector2.Angle(_tempRay.normal, Vector2.up);
                    // The slope must be walkable, not flat, and must fall away in the direction of
                    // travel, meaning the normal's x sign matches the move sign.
                    if (_slopeAngle != 0 && _slopeAngle <= GameConstants.MAX_SLOPE_ANGLE && Mathf.Sign(_tempRay.normal.x) == Mathf.Sign(_targetMovement.x))
                    {
                        // Snaps only when the surface is within the drop the slope would produce:
                        // at 30°, a move of 0.1 allows up to about 0.058 plus skin.
                        if (_tempRay.distance - GameConstants.SKIN_WIDTH <= Mathf.Tan(_slopeAngle * Mathf.Deg2Rad) * Mathf.Abs(_targetMovement.x))
                        {
                            // x is shortened first and then y drops by tan times the new x: at
                            // 30°, 0.1 becomes x ≈ 0.087 and y falls by 0.05.
                            _targetMovement.x = Mathf.Cos(_slopeAngle * Mathf.Deg2Rad) * _targetMovement.x;
                            _targetMovement.y -= Mathf.Tan(_slopeAngle * Mathf.Deg2Rad) * Mathf.Abs(_targetMovement.x);
                            CollisionInformation.SlopeAngle = _slopeAngle;
                            CollisionInformation.SlopeSignedAngle = Vector2.SignedAngle(_tempRay.normal, Vector2.up);
                            CollisionInformation.DescendingSlope = true;
                            CollisionInformation.Below = true;
                            CollisionInformation.SlopeNormal = _tempRay.normal;
                        }
                    }
                }
            }

            transform.Translate(_targetMovement);

            // Only the playable character records distance, and only for real movement while it is
            // not dead; 0.312 units adds 0.1.
            if (gameObject.layer.Equals(GameLayersAndTags.L_PLAYABLE_CHARACTER))
            {
                if (LevelManager.Instance != null && _targetMovement.magnitude > 0.001f 
                    && _character.CharacterMode.CurrentState != CharacterStatus.CharacterModes.Dead)
                {
                    LevelManager.Instance.AddTotalDistanceStats(_targetMovement.magnitude / UNITY_TO_METERS_FACTOR);
                }
            }
        }

        /// <summary>
        /// Redirects a downward move along a slope steeper than the walkable limit; hits that miss,
        /// start inside a collider or are walkable leave the move unchanged.
        /// </summary>
        private Vector2 SlideDownMaxSlope(RaycastHit2D hit, Vector2 targetMovement)
        {
            if (hit && hit.distance != 0)
            {
                _slopeAngle = Vector2.Angle(hit.normal, Vector2.up);

                if (_slopeAngle > GameConstants.MAX_SLOPE_ANGLE)
                {
                    // The horizontal push follows the normal's x sign, which is downhill. At 60°
                    // with y = -0.1, x becomes 0.05 toward downhill and y becomes about -0.087.
                    targetMovement.x = Mathf.Abs(targetMovement.y) * Mathf.Cos(_slopeAngle * Mathf.Deg2Rad) * Mathf.Sign(hit.normal.x);
                    targetMovement.y *= Mathf.Sin(_slopeAngle * Mathf.Deg2Rad);

                    CollisionInformation.SlopeAngle = _slopeAngle;
                    CollisionInformation.SlopeSignedAngle = Vector2.SignedAngle(hit.normal, Vector2.up);
                    CollisionInformation.SlidingDownMaxSlope = true;
                    CollisionInformation.Below = true;
                    CollisionInformation.SlopeNormal = hit.normal;
                }
            }
            return targetMovement;
        }
    }
}
