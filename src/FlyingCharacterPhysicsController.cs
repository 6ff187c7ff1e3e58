/*
 * Moves a flying character each frame without gravity, casting rays from its box collider and
 * bouncing it back off whatever it hits. The horizontal pass runs before the vertical pass. When a
 * ray hits, the velocity component on that axis is reversed and scaled, and the result is stored
 * as a bounce. Over the following frames the bounce decays toward zero and is blended back into
 * normal velocity. Collision flags and facing are written into CollisionInformation. Start must
 * run before ProcessPhysics, since it creates the raycast helper.
 */
namespace SelveRa.EvbeLia
{
    using UnityEngine;

    /// <summary>
    /// The FlyingCharacterPhysicsController is responsible for handling the movement of flying characters and handling it's collisions.
    /// In this class, we override the base CharacterPhysicsController class to implement our own physics system.
    /// </summary>
    public class FlyingCharacterPhysicsController : CharacterPhysicsController
    {
        /// <summary>
        /// Share of the incoming velocity sent back on impact: with 0.5, a horizontal velocity of
        /// -4 into a left wall becomes a bounce of 2.
        /// </summary>
        [SerializeField]
        private float _bouncingForce = 0.5f;

        /// <summary>
        /// Smoothing time passed to Vector2.SmoothDamp as the bounce decays toward zero.
        /// </summary>
        [SerializeField]
        private float _bouncingTime = 0.5f;

        private RaycastController _raycastController;

        private Vector2 _targetMovement;
        private float _rayDirectionX;
        private float _rayDirectionY;
        private float _rayLength;

        /// <summary>
        /// Speed threshold in units per second, scaled by deltaTime when it is compared with the
        /// per-frame movement.
        /// </summary>
        private readonly float MIN_VALUE_FLIP = 1.7f;

        private RaycastHit2D _previousHit;
        private Vector2 _rayOrigin;
        private RaycastHit2D _tempRay;

        /// <summary>
        /// Current bounce velocity per axis; SmoothDamp shrinks it every frame and a new impact
        /// overwrites it.
        /// </summary>
        private Vector2 _bouncingVector;
        private Vector2 _bouncingSmoothing;
        /// <summary>
        /// Bounce value at the moment of impact, so the current bounce subtracted from it measures
        /// how far the bounce has decayed.
        /// </summary>
        private Vector2 _currentMaxBounce;

        protected override void Start()
        {
            // Initialize the raycast controller with the provided BoxCollider2D component
            _raycastController = new RaycastController(GetComponent<BoxCollider2D>());

            // Calculate the spacing between rays for collision detection
            _raycastController.CalculateRaySpacing();

            // Starts facing +1 before the base initialisation runs.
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

            // Blends from the bounce toward normal velocity; Lerp clamps t to 0..1, so a bounce of
            // 2 decayed to 1.5 gives t = 0.5, halfway between them.
            if (_bouncingVector.x > 0.1f)
            {
                _targetMovement.x = Mathf.Lerp(_bouncingVector.x * Time.deltaTime, _velocity.x * Time.deltaTime, _currentMaxBounce.x - _bouncingVector.x);
            }

            if (_bouncingVector.y > 0.1f)
            {
                _targetMovement.y = Mathf.Lerp(_bouncingVector.y * Time.deltaTime, _velocity.y * Time.deltaTime, _currentMaxBounce.y - _bouncingVector.y);
            }

            // The decay runs every frame, whether or not the blend above applied.
            _bouncingVector = Vector2.SmoothDamp(_bouncingVector, Vector2.zero, ref _bouncingSmoothing, _bouncingTime);

            _raycastController.UpdateRaycastOrigins();

            CollisionInformation.Reset();
            CollisionInformation.MoveAmountOld = _targetMovement;

            // At 60 fps the threshold is about 0.028 units per frame, so tiny drifts don't flip
            // the facing.
            if (Mathf.Abs(_targetMovement.x) > MIN_VALUE_FLIP * Time.deltaTime)
            {
                CollisionInformation.IsFlip = (int)Mathf.Sign(_targetMovement.x);
            }

            _rayDirectionX = Mathf.Sign(_targetMovement.x);
            _previousHit = new RaycastHit2D { distance = float.PositiveInfinity };

            // A very short move still casts rays of twice the skin width, so contact with a wall
            // is detected while nearly still.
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
                // Rays are raised by the planned vertical move, so they test the height the
                // character is about to reach.
                _rayOrigin += Vector2.up * (_raycastController.HorizontalRaySpacing * i + _targetMovement.y);
                _tempRay = Physics2D.Raycast(_rayOrigin, Vector2.right * _rayDirectionX, _rayLength, (int)CollisionMask);

                Debug.DrawRay(_rayOrigin, Vector2.right * _rayDirectionX, Color.red);

                // A zero distance means the ray started inside a collider and is ignored. Only the
                // first hit of this frame reverses velocity.
                if (_tempRay && _tempRay.distance != 0 && float.IsPositiveInfinity(_previousHit.distance))
                {
                    // The sentinel distance is replaced by the first hit, so later rays in this
                    // frame cannot reverse velocity again.
                    _bouncingVector.x = -_velocity.x * _bouncingForce;
                    _currentMaxBounce.x = _bouncingVector.x;
                    _velocity.x = _bouncingVector.x;
                    _targetMovement.x = _bouncingVector.x * Time.deltaTime;
                    CollisionInformation.Left = _rayDirectionX == -1;
                    CollisionInformation.Right = _rayDirectionX == 1;
                    CollisionInformation.Bounced = true;
                    _previousHit = _tempRay;
                }
            }

            _rayDirectionY = Mathf.Sign(_targetMovement.y);
            _rayLength = Mathf.Abs(_targetMovement.y) + GameConstants.SKIN_WIDTH + GameConstants.VERTICAL_COLLISION_MINIMUM_VALUE;
            _previousHit = new RaycastHit2D { distance = float.PositiveInfinity };

            for (int i = 0; i < _raycastController.VerticalRayCount; i++)
            {
                _rayOrigin = _rayDirectionY == -1 ? _raycastController.Origins.bottomLeft : _raycastController.Origins.topLeft;
                // This uses the horizontal move already corrected by a bounce above, so the
                // vertical rays are cast from the final horizontal position.
                _rayOrigin += Vector2.right * (_raycastController.VerticalRaySpacing * i + _targetMovement.x);
                _tempRay = Physics2D.Raycast(_rayOrigin, Vector2.up * _rayDirectionY, _rayLength, (int)CollisionMask);

                Debug.DrawRay(_rayOrigin, Vector2.up * _rayLength * _rayDirectionY, Color.red);

                if (_tempRay && _tempRay.distance != 0 && float.IsPositiveInfinity(_previousHit.distance))
                {
                    _bouncingVector.y = 0;
                    // Same bounce rule as the horizontal pass: a falling velocity of -3 with force
                    // 0.5 becomes an upward bounce of 1.5.
                    _bouncingVector.y = -_velocity.y * _bouncingForce;
                    _currentMaxBounce.y = _bouncingVector.y;
                    _velocity.y = _bouncingVector.y;
                    _targetMovement.y = _bouncingVector.y * Time.deltaTime;
                    CollisionInformation.Below = _rayDirectionY == -1;
                    CollisionInformation.Above = _rayDirectionY == 1;
                    CollisionInformation.Bounced = true;
                    _previousHit = _tempRay;
                }
            }

            // Move the object
            transform.Translate(_targetMovement);
        }
    }
}
