/*
 * Moves a freed light character from player input each frame while Active, drifting on a sine
 * float when idle, and resolves collisions itself with raycasts instead of a rigidbody. Update
 * reads the input controller, smooths a target velocity, then calls CalculatePhysics.
 * CalculatePhysics blends any bounce into the step, casts horizontal then vertical rays against
 * CollisionMask, turns each hit into a reflected, weakened velocity, clamps the step to the camera
 * view and translates the transform. SetInputController must be called before Active is set, since
 * Update dereferences the controller. A looping FMOD event plays while the player steers and fades
 * out when idle.
 */
using UnityEngine;

using DG.DeExtensions;

using FMOD.Studio;

using FMODUnity;

namespace SelveRa.EvbeLia
{
    public class LightBulletPhysics : MonoBehaviour
    {
        /// <summary>
        /// Margin in viewport units (0..1) kept between the character and each screen edge; with .1
        /// the character may not move closer than 10% of the view to any side.
        /// </summary>
        [SerializeField] private float _screenBounds = .1f;

        [Header("Fly speed and movement")]
        [SerializeField] private float _flySpeed = 1;
        /// <summary>
        /// Used as the SmoothDamp smooth time in seconds, so a larger value makes the velocity
        /// reach the input target more slowly.
        /// </summary>
        [SerializeField] private float _flyAcceleration = .1f;

        [Space]
        [SerializeField] private float _idleMovementAmplitude = 1;
        [SerializeField] private float _idleMovementFrequency = 1;

        [SerializeField] protected LayerMask CollisionMask = default;

        /// <summary>
        /// On impact the velocity along the hit axis becomes minus the incoming speed times this
        /// factor, so 4 in becomes -2 out with .5.
        /// </summary>
        [SerializeField] private float _bouncingForce = .5f;
        /// <summary>
        /// SmoothDamp time over which the bounce vector decays back to zero.
        /// </summary>
        [SerializeField] private float _bouncingTime = .5f;

        [Header("Sounds")]
        [EventRef]
        public string _i0bFreeLightBulletSound;
        private EventInstance _i0bFreeLightBulletSoundInstance;

        protected Vector2 _velocity;
        protected Vector2 _force;

        private Vector2 _characterFlyInput;

        private InputStatus.InputButtonStatus _slowDownInput;

        /// <summary>
        /// Dead zone: stick input of this magnitude or less counts as no input and switches to idle
        /// floating.
        /// </summary>
        private readonly float _FLY_MIN_INPUT = .1f;

        private Vector2 _targetVelocity;

        private Vector2 _targetVector;
        private Vector2 _flyVelocitySmoothing;

        public bool Active;

        private CharacterInputController _characterInputController;

        private Vector2 _bouncingVector;
        private Vector2 _bouncingSmoothing;
        /// <summary>
        /// Bounce value at the moment of the last impact on each axis, kept as the reference point
        /// for the bounce-to-input blend.
        /// </summary>
        private Vector2 _currentMaxBounce;

        private RaycastController _raycastController;

        private PLAYBACK_STATE _playbackState;

        private void Awake()
        {
            // Initializing sounds
            _i0bFreeLightBulletSoundInstance = RuntimeManager.CreateInstance(_i0bFreeLightBulletSound);
            // The event's 3D position is set only here, from where the object is at creation; the
            // instance is private and this class never moves it afterwards.
            _i0bFreeLightBulletSoundInstance.set3DAttributes(transform.position.To3DAttributes());
        }

        private void OnDestroy()
        {
            _i0bFreeLightBulletSoundInstance.stop(STOP_MODE.ALLOWFADEOUT);
            _i0bFreeLightBulletSoundInstance.release();
        }

        private void Start()
        {
            // Built in Start, which Unity runs before the first Update, so CalculatePhysics always
            // finds it.
            _raycastController = new RaycastController(GetComponent<BoxCollider2D>());
            _raycastController.CalculateRaySpacing();
        }

        public void SetInputController(CharacterInputController inputController)
        {
            _characterInputController = inputController;
        }

        private void Update()
        {
            _i0bFreeLightBulletSoundInstance.getPlaybackState(out _playbackState);

            if (Active)
            {
                _characterFlyInput = _characterInputController.MovementInput;

                _slowDownInput = _characterInputController.SlowDownButton;

                // Starting from the current velocity carries over any bounce set by the last
                // CalculatePhysics, so the smoothing eases out of a rebound rather than snapping.
                _targetVelocity = _velocity;
                _targetVector = Vector2.zero;

                if (Mathf.Abs(_characterFlyInput.magnitude) > _FLY_MIN_INPUT)
                {
                    if (_slowDownInput == InputStatus.InputButtonStatus.Pressed)
                    {
                        // Holding the slow-down button halves the top speed: with _flySpeed 1 and
                        // full input (1, 0) the target is (0.5, 0).
                        _targetVector = _characterFlyInput * (_flySpeed / 2);
                    }
                    else
                    {
                        _targetVector = _characterFlyInput * _flySpeed;
                    }

                    if ((_playbackState != PLAYBACK_STATE.PLAYING) && (_playbackState != PLAYBACK_STATE.STARTING)) // Because 0 is playing, and 3 is starting
                    {
                        _i0bFreeLightBulletSoundInstance.start();
                    }
                }
                else if (Mathf.Abs(_targetVelocity.y) < _idleMovementAmplitude)
                {
                    // The movement on Y has to simulate a floating movement, as if the character was moving by the wind

                    _targetVector.y = Mathf.Sin(Time.time * _idleMovementFrequency) * _idleMovementAmplitude;

                    // Reached only when input is inside the dead zone and vertical speed is under
                    // the amplitude; otherwise the target stays zero on both axes, so the
                    // character slows down first and the sound keeps playing until then.
                    if ((_playbackState == PLAYBACK_STATE.PLAYING) || (_playbackState == PLAYBACK_STATE.STARTING))
                    {
                        _i0bFreeLightBulletSoundInstance.stop(STOP_MODE.ALLOWFADEOUT);
                    }
                }

                // The idle target sets only y, so x decays toward zero while y follows a sine of
                // amplitude _idleMovementAmplitude and period 2π / _idleMovementFrequency seconds,
                // about 6.3 s at the defaults.
                _targetVelocity = Vector2.SmoothDamp(_targetVelocity, _targetVector,
                    ref _flyVelocitySmoothing, _flyAcceleration);

                // The smoothed value becomes the real velocity; CalculatePhysics may overwrite an
                // axis on impact.
                _velocity = _targetVelocity;

                CalculatePhysics();
            }
        }

        private void CalculatePhysics()
        {
            // Calculate the velocity based on the user input
            Vector2 deltaMove = _velocity * Time.deltaTime;

            // While the bounce is above 0.1 either way, the move blends from bounce toward input
            // as the bounce decays; the lerp factor is clamped to 0..1, so early frames are mostly
            // bounce.
            if (Mathf.Abs(_bouncingVector.x) > .1f)
            {
                // Example: hitting a wall at x speed 4 with force .5 gives a bounce and reference
                // of -2; once the bounce has decayed to -1.7 the factor is 0.3, and at -1 the
                // factor reaches 1 and the move is pure input.
                deltaMove.x = Mathf.Lerp(_bouncingVector.x * Time.deltaTime,
                    _velocity.x * Time.deltaTime, Mathf.Abs(_currentMaxBounce.x - _bouncingVector.x));
            }

            if (Mathf.Abs(_bouncingVector.y) > .1f)
            {
                deltaMove.y = Mathf.Lerp(_bouncingVector.y * Time.deltaTime,
                    _velocity.y * Time.deltaTime, Mathf.Abs(_currentMaxBounce.y - _bouncingVector.y));
            }

            // Decayed after the blend, so this frame's step uses the bounce as it stood at the
            // start of the step.
            _bouncingVector = Vector2.SmoothDamp(_bouncingVector, Vector2.zero, ref _bouncingSmoothing, _bouncingTime);

            _raycastController.UpdateRaycastOrigins();

            float directionX = Mathf.Sign(deltaMove.x);
            // The ray reaches the full step plus the skin, so a wall is found before the collider
            // moves into it.
            float rayLengthX = Mathf.Abs(deltaMove.x) + GameConstants.SKIN_WIDTH;

            RaycastHit2D closestHitX = new RaycastHit2D();
            closestHitX.distance = Mathf.Infinity;
            // Copied before the loop because a hit overwrites _velocity.x; every hit then reflects
            // the same incoming speed instead of a second ray flipping the sign back.
            float incomingVelocityX = _velocity.x;

            if (Mathf.Abs(deltaMove.x) < GameConstants.SKIN_WIDTH)
            {
                // When the step is shorter than the skin, the ray is lengthened to two skins so
                // contact is still detected while nearly still.
                rayLengthX = 2 * GameConstants.SKIN_WIDTH;
            }

            for (int i = 0; i < _raycastController.HorizontalRayCount; i++)
            {
                // Horizontal rays start on the leading side and are shifted by this step's y move,
                // so they test where the body will be vertically.
                Vector2 rayOriginX = (directionX == -1 ? _raycastController.Origins.bottomLeft
                                    : _raycastController.Origins.bottomRight) + Vector2.up * (_raycastController.HorizontalRaySpacing * i + deltaMove.y);

                RaycastHit2D hitX = Physics2D.Raycast(rayOriginX, Vector2.right * directionX, rayLengthX, CollisionMask);
                Debug.DrawRay(rayOriginX, Vector2.right * directionX, Color.red);

                // Zero-distance hits are ignored, and only a hit nearer than the nearest so far
                // replaces the bounce and the step.
                if (hitX && hitX.distance != 0 && hitX.distance < closestHitX.distance)
                {
                    _bouncingVector.x = 0;
                    _bouncingVector.x = -incomingVelocityX * _bouncingForce;

                    _currentMaxBounce.x = _bouncingVector.x;
                    _velocity.x = _bouncingVector.x;

                    // The step on this axis becomes the rebound, so the body moves away from the
                    // wall this frame rather than into it.
                    deltaMove.x = _bouncingVector.x * Time.deltaTime;

                    closestHitX = hitX;
                }
            }

            float directionY = Mathf.Sign(deltaMove.y);
            float rayLengthY = Mathf.Abs(deltaMove.y) + GameConstants.SKIN_WIDTH + GameConstants.VERTICAL_COLLISION_MINIMUM_VALUE;

            RaycastHit2D closestHitY = new RaycastHit2D();
            closestHitY.distance = Mathf.Infinity;
            float incomingVelocityY = _velocity.y;

            for (int i = 0; i < _raycastController.VerticalRayCount; i++)
            {
                // Vertical rays run along the bottom or top edge and are shifted by the x step as
                // already corrected by the horizontal pass.
                Vector2 rayOriginY = (directionY == -1 ? _raycastController.Origins.bottomLeft
                                    : _raycastController.Origins.topLeft) + Vector2.right * (_raycastController.VerticalRaySpacing * i + deltaMove.x);

                RaycastHit2D hitY = Physics2D.Raycast(rayOriginY, Vector2.up * directionY, rayLengthY, CollisionMask);
                Debug.DrawRay(rayOriginY, Vector2.up * rayLengthY * directionY, Color.red);

                // Same rule as the horizontal pass, reflecting incomingVelocityY captured before
                // the loop.
                if (hitY && hitY.distance != 0 && hitY.distance < closestHitY.distance)
                {
                    _bouncingVector.y = 0;
                    _bouncingVector.y = -incomingVelocityY * _bouncingForce;

                    _currentMaxBounce.y = _bouncingVector.y;
                    _velocity.y = _bouncingVector.y;

                    deltaMove.y = _bouncingVector.y * Time.deltaTime;

                    closestHitY = hitY;
                }
            }

            // Clamping runs after collisions, so it may zero a rebound step while _velocity still
            // holds the bounced value.
            deltaMove = SetInBounds(deltaMove);

            transform.Translate(deltaMove);
        }

        /// <summary>
        /// Cancels the movement on any axis that would take the character past the screen bounds
        /// </summary>
        /// <param name="movement"> The current movement </param>
        private Vector2 SetInBounds(Vector2 movement)
        {
            // Tests the position after the move in viewport space, where 0 and 1 are the camera
            // edges.
            Vector2 viewportPoint = CameraManager.Instance.CameraMain.
                WorldToViewportPoint((Vector2)transform.position + movement);

            // An axis is zeroed only when it moves toward an edge past the margin; moving away is
            // always allowed, so a body already outside the margin can come back. Example: margin
            // .1, next x at 0.05 while moving left cancels the x step.
            if (movement.x < 0 && viewportPoint.x < _screenBounds)
            {
                movement = movement.SetX(0);
            }

            if (movement.x > 0 && viewportPoint.x > 1 - _screenBounds)
            {
                movement = movement.SetX(0);
            }

            if (movement.y < 0 && viewportPoint.y < _screenBounds)
            {
                movement = movement.SetY(0);
            }

            if (movement.y > 0 && viewportPoint.y > 1 - _screenBounds)
            {
                movement = movement.SetY(0);
            }

            return movement;
        }
    }
}
