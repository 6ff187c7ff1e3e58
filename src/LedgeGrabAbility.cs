/*
 * Lets a character grab ledges whose colliders are tagged grabbable, hang from them, climb up, let
 * go, or step off a grabbable platform edge into a hang. Each ProcessAbility call takes one
 * snapshot of movement, jump and melee input. It then picks work by action state: drop-down checks
 * on the ground, grab raycasts while falling, climb or release input while hanging, and the
 * finishing move after a climb. Climbs and drop-downs run as coroutines that shift the
 * BoxCollider2D offset along with the animation and set _climbed or clear _dropping for later
 * frames to read. SendAbilityMessage stops those coroutines and restores the collider when the
 * character dies, suicides or is freed.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace SelveRa.EvbeLia
{
    /// <summary>
    /// The BoxCollider2D is fetched once in Initialization. Its bounds place every raycast origin,
    /// and its offset is moved by both coroutines and later put back from the offsets saved at
    /// start.
    /// </summary>
    [RequireComponent(typeof(GravityAbility))]
    [RequireComponent(typeof(BoxCollider2D))]
    public class LedgeGrabAbility : CharacterAbility
    {
        /// <summary>
        /// Layers that every ledge raycast tests against, so a ledge on any other layer is never
        /// found.
        /// </summary>
        [SerializeField]
        private LayerMask _collisionMask = default;

        /// <summary>
        /// Read only by LedgeClimbCoroutine. How far it has risen since the climb began is added to
        /// the collider's initial y offset on each frame.
        /// </summary>
        [SerializeField]
        private Transform _referenceTransform = null;

        /// <summary>
        /// Applied when a climb finishes: x is mirrored by IsFlip and y is added on top of the
        /// collider height. For example, (0.2, 0.1) with height 1.5 and IsFlip -1 moves the
        /// character by (-0.2, 1.6).
        /// </summary>
        [SerializeField]
        private Vector2 _climbOffset = Vector2.zero;

        /// <summary>
        /// Added to the snapped hang position, both when a falling grab tweens the character and
        /// when a drop-down ends.
        /// </summary>
        [SerializeField]
        private Vector2 _dropDownOffset = Vector2.zero;

        /// <summary>
        /// Sets where the upward clearance ray starts: this far inward from the leading top edge.
        /// If that ray hits anything within _DISTANCE_NO_HIT, the diagonal corner grab is refused.
        /// </summary>
        [SerializeField, Tooltip("The maximum distance from the grabbable ground corner that allows Seven to jump and grab a platform from under it.")]
        private float _maxDistanceToGrabAtTop = 1;

        /// <summary>
        /// Sets how far out from each side of the collider the downward gap probe starts. A side
        /// counts as open only when that probe hits nothing within _DISTANCE_NO_HIT.
        /// </summary>
        [SerializeField, Tooltip("The maximum distance from a gap that allows Seven to drop down a ledge on a grabbable ground.")]
        private float _maxDistanceToDropDown = 1;

        /// <summary>
        /// Seconds after a drop-down starts during which holding down does not release the hang.
        /// This keeps the same down input that started the drop from also letting go.
        /// </summary>
        [SerializeField]
        private float _timespanInputDown = 0.75f;

        // Animations
        private AnimationStructs.AnimationRequest _idleAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.Idle, true);
        /// <summary>
        /// Animation requests are queued into NextAnimationDictionary[0]. The coroutines then wait
        /// until the matching state shows up in CurrentAnimationStateDictionary[0].
        /// </summary>
        private AnimationStructs.AnimationRequest _preHangingAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.PreHanging, false, 0, 1, 0);
        private AnimationStructs.AnimationRequest _midPreHangingAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.MidPreHanging, false, 0, 1, 0);
        private AnimationStructs.AnimationRequest _postHangingAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.Hang, true, 0, 1, 0, 1, true);
        private AnimationStructs.AnimationRequest _hangingAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.Hang, true);
        private AnimationStructs.AnimationRequest _climbingAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.Climb, false, 0, 1, 0);
        private AnimationStructs.AnimationRequest _droppingDownAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.DropDown, false, 0, 1, 0);
        private AnimationStructs.AnimationRequest _walkAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.WalkForward, true);
        /// <summary>
        /// A single cached instance that every coroutine yields on, so no new object is allocated
        /// each frame.
        /// </summary>
        private readonly WaitForEndOfFrame _waitForEndOfFrame = new WaitForEndOfFrame();

        private BoxCollider2D _characterCollider;
        /// <summary>
        /// Top corner of the ledge being hung from: the near x edge of its collider and its max y.
        /// </summary>
        private Vector2 _currentLedgePosition;
        /// <summary>
        /// Gates PerformLedgeHang. It is set when the character stands on ground or finishes a
        /// drop-down, and cleared on release, death or freeing. After letting go, the character
        /// therefore cannot regrab until it has touched ground again.
        /// </summary>
        private bool _activeGrab = false;
        /// <summary>
        /// Position of _referenceTransform when the current climb started.
        /// </summary>
        private Vector3 _actionStartPosition;
        /// <summary>
        /// Set at the end of either coroutine. Together with the LedgeClimbing state it makes
        /// CheckPermission run PerformClimbFinish.
        /// </summary>
        private bool _climbed;
        /// <summary>
        /// True while DropDownLedgeCoroutine runs. It blocks a new drop-down and stops the hang
        /// input checks in CheckPermission.
        /// </summary>
        private bool _dropping;
        /// <summary>
        /// Collider offset captured in Initialization. Reset, death and freeing all restore the
        /// collider to it.
        /// </summary>
        private float _colliderInitialXOffset;
        private float _colliderInitialYOffset;
        /// <summary>
        /// Stays non-null from the start of a climb until PerformClimbFinish or a reset.
        /// CheckPermission uses this to avoid starting a second climb.
        /// </summary>
        private Coroutine _climbCoroutine;
        private Coroutine _dropDownCoroutine;
        /// <summary>
        /// Time.time when the last drop-down started, compared against _timespanInputDown.
        /// </summary>
        private float _timerInputDown;
        /// <summary>
        /// Replies to RequestLightdriveStatus. When they contain LightdriveControlled, the final
        /// position moves after climbs and drop-downs are skipped.
        /// </summary>
        private List<CharacterMessages.AbilityMessages> _messageList;
        /// <summary>
        /// Time.time of the last ResumeGame message. A melee press within _TIME_AFTER_RESUME_GAME
        /// seconds of it does not release the hang.
        /// </summary>
        private float _resumeGameTime;
        /// <summary>
        /// Vertical stick threshold: above 0.7 starts a climb, and below -0.7 starts a drop-down or
        /// releases a hang.
        /// </summary>
        private const float _MIN_INPUT_VALUE = 0.7f;
        /// <summary>
        /// Length of the horizontal and diagonal grab rays and of FindGrabbableGround's sideways
        /// ray. Also the margin above the collider top in the reach check for grabs from below.
        /// </summary>
        private const float _MAX_DISTANCE = 0.8f;
        /// <summary>
        /// Length of the three downward rays under the feet that look for the ground the character
        /// stands on.
        /// </summary>
        private const float _MAX_DISTANCE_FOR_DROP = 0.6f;
        /// <summary>
        /// Length of the clearance rays. A hit within this distance means there is no gap beside
        /// the character, or that something is overhead.
        /// </summary>
        private const float _DISTANCE_NO_HIT = 1f;
        /// <summary>
        /// Small step past the ground's side, so the sideways ray starts outside that ground
        /// collider.
        /// </summary>
        private const float _MIN_DISTANCE_COLLIDER = 0.001f;
        /// <summary>
        /// How far inside the platform edge the character is walked before the drop animation
        /// starts.
        /// </summary>
        private const float _DISTANCE_TO_BORDER_DROP_DOWN = 0.3f;
        /// <summary>
        /// Seconds spent walking to that point.
        /// </summary>
        private const float _TIME_TO_POSITION_DROP_DOWN = 0.2f;
        private const float _TIME_AFTER_RESUME_GAME = 0.25f;

        // pdd variables
        private Vector2 _pddRayOriginLeft;
        /// <summary>
        /// Origins and hits reused by PerformDropDown: three downward rays under the feet (left,
        /// center, right) and one clearance ray beyond each side.
        /// </summary>
        private Vector2 _pddRayOriginRight;
        private Vector2 _pddRayOriginCenter;
        private Vector2 _pddRayOriginLeftDistance;
        private Vector2 _pddRayOriginRightDistance;
        private RaycastHit2D _pddHitVerticalLeft;
        private RaycastHit2D _pddHitVerticalRight;
        private RaycastHit2D _pddHitVerticalCenter;
        private RaycastHit2D _pddHitVerticalLeftDistance;
        private RaycastHit2D _pddHitVerticalRightDistance;
        /// <summary>
        /// The grabbable edge chosen on each side. After PerformDropDown's checks, at most one of
        /// the two is set.
        /// </summary>
        private RaycastHit2D _pddFinalRayL;
        private RaycastHit2D _pddFinalRayR;

        // fgg variables
        private RaycastHit2D _fggHitGrabbable;
        /// <summary>
        /// Origin and hit of FindGrabbableGround's sideways ray, stored in fields and reused on
        /// each call.
        /// </summary>
        private Vector2 _fggRayOrigin;

        //plh variables
        private RaycastHit2D _plhHitVerticalForDistance;
        /// <summary>
        /// The grab rays: horizontal at the collider top and at half height, diagonal up and
        /// backwards from the top corner, and an upward clearance ray. _plhFinalRay holds whichever
        /// hit is chosen.
        /// </summary>
        private RaycastHit2D _plhHitVerticalOnCorner;
        private RaycastHit2D _plhHitHorizontalTop;
        private RaycastHit2D _plhHitHorizontalLow;
        private RaycastHit2D _plhFinalRay;
        private Vector2 _plhRayOriginTop;
        private Vector2 _plhRayOriginLow;
        private Vector2 _plhRayOriginVerticalForDistance;
        /// <summary>
        /// Collider bounds shrunk by one skin width on each side. They are used for the origins
        /// only when IsFlip is 1.
        /// </summary>
        private Bounds _plhBounds;

        /// <summary>
        /// Input copied once per frame, so every check in that frame sees the same values. Jump
        /// acts as an extra climb button and melee as an extra release button.
        /// </summary>
        private Vector2 _characterLedgeInput;
        private InputStatus.InputButtonStatus _characterAltClimbInput;
        private InputStatus.InputButtonStatus _characterAltFallInput;

        /// <summary>
        /// Caches the collider and its starting offset, which every later restore returns to.
        /// </summary>
        protected override void Initialization()
        {
            base.Initialization();

            _characterCollider = GetComponent<BoxCollider2D>();
            _colliderInitialXOffset = _characterCollider.offset.x;
            _colliderInitialYOffset = _characterCollider.offset.y;
            _climbed = false;
            _dropping = false;
            _timerInputDown = 0;
            _climbCoroutine = null;
        }

        /// <summary>
        /// _resumeGameTime starts at zero, so melee release is allowed once _TIME_AFTER_RESUME_GAME
        /// seconds of game time have passed.
        /// </summary>
        protected override void LateInitialization()
        {
            base.LateInitialization();
            ConnectAbility();
            _resumeGameTime = 0f;
        }

        /// <summary>
        /// Re-enables the ability, restores the full collider offset and stops a running climb.
        /// Only the climb coroutine is stopped here, and the Instantly argument is not read.
        /// </summary>
        public override void ResetAbility(bool Instantly = false)
        {
            Active = true;
            _characterCollider.offset = new Vector2(_colliderInitialXOffset, _colliderInitialYOffset);
            if (_climbCoroutine != null)
            {
                StopCoroutine(_climbCoroutine);
            }
            _climbCoroutine = null;
        }

        public override void ProcessAbility()
        {
            base.ProcessAbility();
            // Input must be read first because every step in CheckPermission uses the snapshot.
            GetInput();
            CheckPermission();
        }

        private void GetInput()
        {
            _characterLedgeInput = _characterInputController.MovementInput;
            _characterAltClimbInput = _characterInputController.Jump;
            _characterAltFallInput = _characterInputController.Melee;
        }

        private void CheckPermission()
        {
            // No ledge logic runs while the character is scripted, dead, controlled, ready, paused
            // or in None mode. DropDownLedgeCoroutine switches to Script mode itself, so
            // these checks stop while it runs, and the coroutine drives the character instead.
            if (_character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Script ||
                _character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Dead ||
                _character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Control ||
                _character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Ready ||
                _character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Paused ||
                _character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.None)
            {
                return;
            }

            // The state checks below are separate ifs rather than else-ifs. PerformDropDown also
            // re-arms _activeGrab whenever the character is on ground.
            if (_character.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Idle ||
                _character.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Walking ||
                _character.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Running)
            {
                PerformDropDown();
            }

            if (_character.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Falling)
            {
                PerformLedgeHang();
            }

            // Hang input is ignored while a drop-down is still positioning the character or a
            // climb is already running.
            if (_character.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.LedgeHanging &&
                !_dropping &&
                _climbCoroutine == null)
            {
                PerformLedgeClimb();
            }

            // Reached after LedgeClimbCoroutine sets _climbed while the state is still
            // LedgeClimbing.
            if (_character.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.LedgeClimbing &&
                _climbed)
            {
                PerformClimbFinish();
            }
        }

        /// <summary>
        /// Runs each falling frame, looking for a grabbable ledge ahead of the leading top corner.
        /// A hit is chosen in this order: the top horizontal ray, then the half-height ray (each
        /// only if grabbable), then the diagonal corner ray when the upward clearance ray is clear.
        /// The diagonal counts if its hit is grabbable, or if FindGrabbableGround finds grabbable
        /// within reach beside the ground it hit. On a hit, velocity is zeroed and the character is
        /// tweened so its collider's top leading corner meets the ledge corner. It then requests
        /// LedgeHanging.
        /// </summary>
        private void PerformLedgeHang()
        {
            _plhFinalRay = new RaycastHit2D();
            // These first origins use the left edge of the full bounds. Only the debug rays read
            // them unless a grab is armed.
            _plhRayOriginTop = new Vector2(_characterCollider.bounds.min.x, _characterCollider.bounds.max.y);
            _plhRayOriginLow = new Vector2(_characterCollider.bounds.min.x, _characterCollider.bounds.max.y - _characterCollider.size.y / 2);
            _plhRayOriginVerticalForDistance = new Vector2(_characterCollider.bounds.min.x + _maxDistanceToGrabAtTop, _characterCollider.bounds.max.y);
            _plhBounds = _characterCollider.bounds;
            _plhBounds.Expand(GameConstants.SKIN_WIDTH * -2);

            Debug.DrawRay(_plhRayOriginTop, Vector2.right * _characterPhysicsController.CollisionInformation.IsFlip * 300, Color.white);
            Debug.DrawRay(_plhRayOriginLow, Vector2.right * _characterPhysicsController.CollisionInformation.IsFlip * 300, Color.magenta);

            // Nothing is cast until _activeGrab has been set by touching ground or finishing a
            // drop-down.
            if (_activeGrab)
            {
                // With IsFlip 1 the rays point right, so the origins move to the right edge of the
                // shrunk bounds. The clearance origin moves inward to the left.
                if (_characterPhysicsController.CollisionInformation.IsFlip == 1)
                {
                    _plhRayOriginTop = new Vector2(_plhBounds.max.x, _plhBounds.max.y);
                    _plhRayOriginLow = new Vector2(_plhBounds.max.x, _plhBounds.max.y - _characterCollider.size.y / 2);
                    _plhRayOriginVerticalForDistance = new Vector2(_plhBounds.max.x - _maxDistanceToGrabAtTop, _plhBounds.max.y);
                }

                // FilterColliders lets a grabbable hit anywhere along the ray win over a
                // non-grabbable one. The clearance ray uses a plain Raycast because any hit
                // refuses the grab.
                _plhHitHorizontalTop = FilterColliders(Physics2D.RaycastAll(_plhRayOriginTop, Vector2.right * _characterPhysicsController.CollisionInformation.IsFlip, _MAX_DISTANCE, _collisionMask));
                _plhHitVerticalOnCorner = FilterColliders(Physics2D.RaycastAll(_plhRayOriginTop, Vector2.up + Vector2.left * _characterPhysicsController.CollisionInformation.IsFlip, _MAX_DISTANCE, _collisionMask));
                _plhHitVerticalForDistance = Physics2D.Raycast(_plhRayOriginVerticalForDistance, Vector2.up, _DISTANCE_NO_HIT, _collisionMask);
                _plhHitHorizontalLow = FilterColliders(Physics2D.RaycastAll(_plhRayOriginLow, Vector2.right * _characterPhysicsController.CollisionInformation.IsFlip, _MAX_DISTANCE, _collisionMask));

                if (_plhHitHorizontalTop && _plhHitHorizontalTop.transform.CompareTag(GameLayersAndTags.T_GRABBABLE))
                {
                    _plhFinalRay = _plhHitHorizontalTop;
                }
                else if (_plhHitHorizontalLow && _plhHitHorizontalLow.transform.CompareTag(GameLayersAndTags.T_GRABBABLE))
                {
                    _plhFinalRay = _plhHitHorizontalLow;
                }
                else if (_plhHitVerticalOnCorner && !_plhHitVerticalForDistance)
                {
                    if (_plhHitVerticalOnCorner.transform.CompareTag(GameLayersAndTags.T_GRABBABLE))
                    {
                        _plhFinalRay = _plhHitVerticalOnCorner;
                    }
                    else
                    {
                        // Passing false for fromTopOfGround applies the reach check, so grabbable
                        // ground found above the character counts only when it is close enough
                        // overhead.
                        _plhFinalRay = FindGrabbableGround(_plhHitVerticalOnCorner, _characterPhysicsController.CollisionInformation.IsFlip == 1, false);
                    }
                }

                if (_plhFinalRay)
                {
                    _characterPhysicsController.Velocity = Vector2.zero;

                    // Facing right, the x target places the collider's right edge on the ledge's
                    // left edge. For example, a ledge min x of 10 with the collider's right edge
                    // 0.4 ahead of the pivot gives pivot x 9.6. The y target likewise puts the
                    // collider top on the ledge top before _dropDownOffset is added.
                    if (_characterPhysicsController.CollisionInformation.IsFlip == 1)
                    {
                        _currentLedgePosition = new Vector2(_plhFinalRay.transform.GetComponent<Collider2D>().bounds.min.x,
                            _plhFinalRay.transform.GetComponent<Collider2D>().bounds.max.y);
                        _character.transform.DOMove(new Vector2(_currentLedgePosition.x - (_characterCollider.bounds.max.x - _character.transform.position.x),
                                                                _currentLedgePosition.y - (_characterCollider.bounds.max.y - _character.transform.position.y)) + _dropDownOffset,
                                                                _plhHitHorizontalLow ?
                                                                0.1f : 0.1f);
                    }
                    else
                    {
                        // Facing left, the collider's left edge is placed on the ledge's right
                        // edge in the same way.
                        _currentLedgePosition = new Vector2(_plhFinalRay.transform.GetComponent<Collider2D>().bounds.max.x,
                            _plhFinalRay.transform.GetComponent<Collider2D>().bounds.max.y);
                        _character.transform.DOMove(new Vector2(_currentLedgePosition.x + (_character.transform.position.x - _characterCollider.bounds.min.x),
                                                                  _currentLedgePosition.y - (_characterCollider.bounds.max.y - _character.transform.position.y)) + _dropDownOffset,
                                                                  _plhHitHorizontalLow ?
                                                                  0.1f : 0.1f);
                    }


                    _character.NextCharacterState = CharacterStatus.CharacterActionStates.LedgeHanging;
                    // Layer 0 is cleared, then a pre-hang variant and the hang request are queued.
                    // The variant depends on which horizontal ray hit anything at all, not on
                    // which hit was chosen.
                    _character.NextAnimationDictionary[0].Clear();

                    if (_plhHitHorizontalTop)
                    {
                        _character.NextAnimationDictionary[0].Add(_preHangingAnimationRequest);
                        _character.NextAnimationDictionary[0].Add(_postHangingAnimationRequest);
                    }
                    else if (_plhHitHorizontalLow)
                    {
                        _character.NextAnimationDictionary[0].Add(_midPreHangingAnimationRequest);
                        _character.NextAnimationDictionary[0].Add(_postHangingAnimationRequest);
                    }
                    else
                    {
                        _character.NextAnimationDictionary[0].Add(_preHangingAnimationRequest);
                        _character.NextAnimationDictionary[0].Add(_postHangingAnimationRequest);
                    }

                    // Controller vibration is only requested for characters on the playable or
                    // controlled layers.
                    if (_character.gameObject.layer == GameLayersAndTags.L_PLAYABLE_CHARACTER ||
                        _character.gameObject.layer == GameLayersAndTags.L_CONTROLLED_CHARACTER)
                    {
                        InputDeviceManager
                            .Instance
                            .DeviceFXManager
                            .StartVibrationPulse(InputStatus.VibrationPulseType.Low, InputStatus.VibrationPriority.Low, 1);
                    }
                }
            }
        }

        /// <summary>
        /// Runs each hanging frame. While Active, up past the threshold or a jump press starts a
        /// climb, and the method returns so the same frame cannot also release. Otherwise the hang
        /// is released by clearing _activeGrab and requesting state None. Release needs down held
        /// more than _timespanInputDown after the last drop-down started, or a melee press more
        /// than _TIME_AFTER_RESUME_GAME after resuming. For example, with a drop at t=10 and a
        /// timespan of 0.75, down still hangs at t=10.5 and releases at t=10.8.
        /// </summary>
        private void PerformLedgeClimb()
        {
            if (Active)
            {
                if (_characterLedgeInput.y > _MIN_INPUT_VALUE || _characterAltClimbInput == InputStatus.InputButtonStatus.Down)
                {
                    _climbed = false;
                    _climbCoroutine = StartCoroutine(LedgeClimbCoroutine());
                    return;
                }
            }

            if ((_characterLedgeInput.y < -_MIN_INPUT_VALUE &&
                Time.time - _timerInputDown > _timespanInputDown) ||
                (_characterAltFallInput == InputStatus.InputButtonStatus.Down &&
                Time.time - _resumeGameTime > _TIME_AFTER_RESUME_GAME))
            {
                _activeGrab = false;
                _character.NextCharacterState = CharacterStatus.CharacterActionStates.None;
            }
        }

        /// <summary>
        /// Ends a climb by requesting Idle and restoring the collider's y offset (x is kept). It
        /// clears the handle so a later climb can start. Unless an ability reports
        /// LightdriveControlled, it then moves the character up by the collider height plus
        /// _climbOffset.y and forward by _climbOffset.x.
        /// </summary>
        private void PerformClimbFinish()
        {
            _character.NextCharacterState = CharacterStatus.CharacterActionStates.Idle;
            _characterCollider.offset = new Vector2(_characterCollider.offset.x, _colliderInitialYOffset);
            _climbCoroutine = null;

            _messageList = _character.SendMessageToConnectedAbilites(null, CharacterMessages.AbilityMessages.RequestLightdriveStatus);
            if (!_messageList.Contains(CharacterMessages.AbilityMessages.LightdriveControlled))
            {
                _character.transform.position += new Vector3(_climbOffset.x * _characterPhysicsController.CollisionInformation.IsFlip,
                    _characterCollider.size.y + _climbOffset.y,
                    0);
            }
        }

        /// <summary>
        /// First waits until Climb is the current layer-0 animation. Then, each frame for that
        /// animation's duration, it keeps LedgeClimbing requested and raises the collider offset by
        /// how far _referenceTransform has risen since the start. For example, a reference moving
        /// from y 2.0 to 2.6 with an initial y offset of 0.5 gives an offset of 1.1. The transform
        /// is only moved later, by PerformClimbFinish.
        /// </summary>
        private IEnumerator LedgeClimbCoroutine()
        {
            float internaltimer = 0;
            _actionStartPosition = _referenceTransform.position;

            _character.NextAnimationDictionary[0].Clear();
            _character.NextAnimationDictionary[0].Add(_climbingAnimationRequest);

            while (_character.CurrentAnimationStateDictionary[0] != CharacterStatus.CharacterAnimationStates.Climb)
            {
                yield return _waitForEndOfFrame;
            }

            while (_character.CurrentAnimationStateDictionary[0] == CharacterStatus.CharacterAnimationStates.Climb &&
                internaltimer < _character.CurrentAnimationDictionary[0].Animation.Duration)
            {
                _character.NextCharacterState = CharacterStatus.CharacterActionStates.LedgeClimbing;
                _characterCollider.offset = new Vector2(_characterCollider.offset.x,
                    _colliderInitialYOffset + _referenceTransform.position.y - _actionStartPosition.y);
                internaltimer += Time.deltaTime;
                yield return _waitForEndOfFrame;
            }

            // Queuing idle and setting _climbed hands control to PerformClimbFinish on a later
            // ProcessAbility call.
            _character.NextAnimationDictionary[0].Clear();
            _character.NextAnimationDictionary[0].Add(_idleAnimationRequest);
            _climbed = true;
            yield return null;
        }

        /// <summary>
        /// Runs on ground each frame. With down held past the threshold, it casts three rays under
        /// the feet and one clearance ray beyond each side. A side whose clearance ray hits nothing
        /// is an open gap. For each open side it seeks a grabbable edge, trying the ray on that
        /// side first, then the center, then the far one. If both sides qualify, only the side the
        /// character faces (IsFlip) is kept. Left starts the coroutine with -1 and right with 1. If
        /// both clearance rays hit, nothing happens.
        /// </summary>
        private void PerformDropDown()
        {
            if (_characterPhysicsController.CollisionInformation.Below)
            {
                _activeGrab = true;
            }

            // _dropping blocks a second drop while the coroutine runs, but the re-arm of
            // _activeGrab above still happens.
            if (_dropping)
            {
                return;
            }

            _pddFinalRayL = new RaycastHit2D();
            _pddFinalRayR = new RaycastHit2D();

            if (_characterLedgeInput.y < -_MIN_INPUT_VALUE)
            {
                _pddRayOriginLeft = new Vector2(_characterCollider.bounds.min.x, _characterCollider.bounds.min.y);
                _pddRayOriginRight = new Vector2(_characterCollider.bounds.max.x, _characterCollider.bounds.min.y);
                _pddRayOriginCenter = new Vector2(_characterCollider.bounds.center.x, _characterCollider.bounds.min.y);
                _pddRayOriginLeftDistance = new Vector2(_characterCollider.bounds.min.x - _maxDistanceToDropDown, _characterCollider.bounds.min.y);
                _pddRayOriginRightDistance = new Vector2(_characterCollider.bounds.max.x + _maxDistanceToDropDown, _characterCollider.bounds.min.y);

                _pddHitVerticalLeft = FilterColliders(Physics2D.RaycastAll(_pddRayOriginLeft, Vector2.down, _MAX_DISTANCE_FOR_DROP, _collisionMask));
                _pddHitVerticalRight = FilterColliders(Physics2D.RaycastAll(_pddRayOriginRight, Vector2.down, _MAX_DISTANCE_FOR_DROP, _collisionMask));
                _pddHitVerticalCenter = FilterColliders(Physics2D.RaycastAll(_pddRayOriginCenter, Vector2.down, _MAX_DISTANCE_FOR_DROP, _collisionMask));
                _pddHitVerticalLeftDistance = Physics2D.Raycast(_pddRayOriginLeftDistance, Vector2.down, _DISTANCE_NO_HIT, _collisionMask);
                _pddHitVerticalRightDistance = Physics2D.Raycast(_pddRayOriginRightDistance, Vector2.down, _DISTANCE_NO_HIT, _collisionMask);

                if (_pddHitVerticalLeftDistance == false &&
                    _pddHitVerticalRightDistance == false)
                {
                    _pddFinalRayL = FindGrabbableGround(_pddHitVerticalLeft, true, true);
                    if (!_pddFinalRayL)
                    {
                        _pddFinalRayL = FindGrabbableGround(_pddHitVerticalCenter, true, true);
                        if (!_pddFinalRayL)
                        {
                            _pddFinalRayL = FindGrabbableGround(_pddHitVerticalRight, true, true);
                        }
                    }

                    _pddFinalRayR = FindGrabbableGround(_pddHitVerticalRight, false, true);
                    if (!_pddFinalRayR)
                    {
                        _pddFinalRayR = FindGrabbableGround(_pddHitVerticalCenter, false, true);
                        if (!_pddFinalRayR)
                        {
                            _pddFinalRayR = FindGrabbableGround(_pddHitVerticalLeft, false, true);
                        }
                    }

                    // IsFlip 1 keeps the right edge and otherwise the left one, so the character
                    // drops off the side it faces.
                    if (_pddFinalRayL && _pddFinalRayR)
                    {
                        if (_characterPhysicsController.CollisionInformation.IsFlip == 1)
                        {
                            _pddFinalRayL = new RaycastHit2D();
                        }
                        else
                        {
                            _pddFinalRayR = new RaycastHit2D();
                        }
                    }
                }
                else if (_pddHitVerticalLeftDistance == false)
                {
                    _pddFinalRayL = FindGrabbableGround(_pddHitVerticalLeft, true, true);
                    if (!_pddFinalRayL)
                    {
                        _pddFinalRayL = FindGrabbableGround(_pddHitVerticalCenter, true, true);
                        if (!_pddFinalRayL)
                        {
                            _pddFinalRayL = FindGrabbableGround(_pddHitVerticalRight, true, true);
                        }
                    }
                }
                else if (_pddHitVerticalRightDistance == false)
                {
                    _pddFinalRayR = FindGrabbableGround(_pddHitVerticalRight, false, true);
                    if (!_pddFinalRayR)
                    {
                        _pddFinalRayR = FindGrabbableGround(_pddHitVerticalCenter, false, true);
                        if (!_pddFinalRayR)
                        {
                            _pddFinalRayR = FindGrabbableGround(_pddHitVerticalLeft, false, true);
                        }
                    }
                }

                if (_pddFinalRayL)
                {
                    _dropping = true;
                    // Stamped so the down input that started this drop cannot release the hang
                    // until _timespanInputDown has passed.
                    _timerInputDown = Time.time;
                    _dropDownCoroutine = StartCoroutine(DropDownLedgeCoroutine(-1, _pddFinalRayL.collider.GetComponent<Collider2D>()));
                }
                else if (_pddFinalRayR)
                {
                    _dropping = true;
                    _timerInputDown = Time.time;
                    _dropDownCoroutine = StartCoroutine(DropDownLedgeCoroutine(1, _pddFinalRayR.collider.GetComponent<Collider2D>()));
                }
                return;
            }
        }

        /// <summary>
        /// Turns a ray hit into a grabbable hit. An empty hit gives an empty result, and a hit
        /// tagged grabbable is returned as is. For ground on L_GROUND, a ray is cast sideways from
        /// just past that ground's top left or right corner (chosen by toLeft), and a grabbable hit
        /// there is returned. When fromTopOfGround is false, that grabbable also needs its bottom
        /// below the collider top plus _MAX_DISTANCE. With a top of 4.0, a bottom at 4.5 passes and
        /// 5.0 fails. Anything else gives an empty hit.
        /// </summary>
        private RaycastHit2D FindGrabbableGround(RaycastHit2D verticalRay, bool toLeft, bool fromTopOfGround)
        {
            if (!verticalRay)
            {
                return new RaycastHit2D();
            }
            else if (verticalRay.collider.CompareTag(GameLayersAndTags.T_GRABBABLE))
            {
                return verticalRay;
            }
            else if (verticalRay.collider.gameObject.layer == GameLayersAndTags.L_GROUND)
            {
                // Stepping _MIN_DISTANCE_COLLIDER past the ground's edge starts the ray outside
                // that ground collider.
                _fggRayOrigin = new Vector2(toLeft ? verticalRay.collider.bounds.min.x - _MIN_DISTANCE_COLLIDER : verticalRay.collider.bounds.max.x + _MIN_DISTANCE_COLLIDER, verticalRay.collider.bounds.max.y);
                _fggHitGrabbable = FilterColliders(Physics2D.RaycastAll(_fggRayOrigin, toLeft ? Vector2.left : Vector2.right, _MAX_DISTANCE, _collisionMask));

                if (_fggHitGrabbable)
                {
                    if (_fggHitGrabbable.collider.CompareTag(GameLayersAndTags.T_GRABBABLE))
                    {
                        if (!fromTopOfGround)
                        {
                            if (_characterCollider.bounds.max.y + _MAX_DISTANCE > _fggHitGrabbable.collider.bounds.min.y)
                            {
                                return _fggHitGrabbable;
                            }
                        }
                        else
                        {
                            return _fggHitGrabbable;
                        }
                    }
                }
            }

            return new RaycastHit2D();
        }

        /// <summary>
        /// Reduces RaycastAll's results to one hit. It takes the first non-empty hit, then replaces
        /// it with the first later hit tagged grabbable if the current pick is not grabbable. For
        /// example, [wall, ledge] and [ledge, wall] both give the ledge. A null or empty array
        /// returns an empty RaycastHit2D, which tests false.
        /// </summary>
        private RaycastHit2D FilterColliders(RaycastHit2D[] rays)
        {
            RaycastHit2D prefferedRay = new RaycastHit2D();

            if (rays == null || rays.Length == 0)
            {
                return prefferedRay;
            }

            for (int i = 0; i < rays.Length; i++)
            {
                if (!prefferedRay && rays[i])
                {
                    prefferedRay = rays[i];
                }
                else if (!prefferedRay.collider.CompareTag(GameLayersAndTags.T_GRABBABLE) &&
                         rays[i].collider.CompareTag(GameLayersAndTags.T_GRABBABLE))
                {
                    prefferedRay = rays[i];
                }
            }
            return prefferedRay;
        }

        /// <summary>
        /// Drives a drop-down in Script mode. It walks the character near the edge and turns it
        /// around (-isFlip). While DropDown plays, it slides the collider offset down and past the
        /// edge, then waits through a Hang. It then restores the offset and snaps the transform so
        /// the collider hangs from the edge corner. Finally it returns to Normal mode, sets
        /// _climbed, clears _dropping and re-arms _activeGrab. isFlip 1 means the platform's right
        /// edge and -1 its left edge.
        /// </summary>
        private IEnumerator DropDownLedgeCoroutine(int isFlip, Collider2D ground)
        {
            float timer = 0;
            _climbed = false;

            _character.NextCharacterMode = CharacterStatus.CharacterModes.Script;
            _character.NextCharacterState = CharacterStatus.CharacterActionStates.Running;

            // get position
            _currentLedgePosition = isFlip == 1 ?
                new Vector2(ground.bounds.max.x,
                    ground.bounds.max.y) :
                new Vector2(ground.bounds.min.x,
                    ground.bounds.max.y);

            // script movement to middle of platform edge
            float x;
            // Each frame lerps from the current x, not the starting x, with t = timer / 0.2. Each
            // step therefore covers part of the remaining distance, and the walk can end short of
            // the target because the last t stays below 1.
            while (timer < _TIME_TO_POSITION_DROP_DOWN)
            {
                if (isFlip == 1)
                {
                    x = Mathf.Lerp(_character.transform.position.x, ground.bounds.max.x - _DISTANCE_TO_BORDER_DROP_DOWN, timer / _TIME_TO_POSITION_DROP_DOWN);
                }
                else
                {
                    x = Mathf.Lerp(_character.transform.position.x, ground.bounds.min.x + _DISTANCE_TO_BORDER_DROP_DOWN, timer / _TIME_TO_POSITION_DROP_DOWN);
                }

                _character.transform.position = new Vector3(x, _character.transform.position.y, _character.transform.position.z);
                _character.NextAnimationDictionary[0].Clear();
                _character.NextAnimationDictionary[0].Add(_walkAnimationRequest);
                timer += Time.deltaTime;
                yield return _waitForEndOfFrame;
            }

            // The character is flipped to -isFlip, the side opposite the edge, before the drop
            // animation is queued.
            _character.SetFlipScriptMode(-isFlip, true);
            yield return _waitForEndOfFrame;

            // play animation until condition
            _character.NextAnimationDictionary[0].Clear();
            _character.NextAnimationDictionary[0].Add(_droppingDownAnimationRequest);
            _character.NextCharacterState = CharacterStatus.CharacterActionStates.LedgeHanging;

            // save initial collider offset
            var initialOffset = _characterCollider.offset;
            var finalOffset = new Vector2();
            x = initialOffset.x;
            float y = initialOffset.y;

            // Example for isFlip 1: pivot x 8.7, ledge x 9.0, width 0.6 and offset (0, 0.9) give a
            // final offset of (0 + 0.6 - 0.3, 0.9 - 1.8) = (0.3, -0.9).
            if (isFlip == 1)
            {
                finalOffset = new Vector2(initialOffset.x + _characterCollider.bounds.size.x - (_currentLedgePosition.x - transform.position.x),
                                          initialOffset.y - _characterCollider.bounds.size.y);
            }
            else
            {
                finalOffset = new Vector2(initialOffset.x - _characterCollider.bounds.size.x - (_currentLedgePosition.x - transform.position.x),
                                          initialOffset.y - _characterCollider.bounds.size.y);
            }

            // divide timelapses for x and y movement
            float timeX = Mathf.Abs(finalOffset.x - initialOffset.x) /
                          (System.Math.Abs(finalOffset.x - initialOffset.x) +
                          Mathf.Abs(finalOffset.y - initialOffset.y)) *
                          _character.CurrentAnimationDictionary[0].Animation.Duration;
            float timeY = Mathf.Abs(finalOffset.y - initialOffset.y) /
                          (Mathf.Abs(finalOffset.x - initialOffset.x) +
                          Mathf.Abs(finalOffset.y - initialOffset.y)) *
                          _character.CurrentAnimationDictionary[0].Animation.Duration;

            timer = 0;
            while (_character.CurrentAnimationStateDictionary[0] != CharacterStatus.CharacterAnimationStates.DropDown)
            {
                yield return _waitForEndOfFrame;
            }

            // The Lightdrive status is asked again each frame, and the slide stops early once
            // LightdriveControlled appears.
            _messageList = _character.SendMessageToConnectedAbilites(null, CharacterMessages.AbilityMessages.RequestLightdriveStatus);
            while (_character.CurrentAnimationStateDictionary[0] == CharacterStatus.CharacterAnimationStates.DropDown &&
                  (timer < _character.CurrentAnimationDictionary[0].Animation.Duration &&
                    !_messageList.Contains(CharacterMessages.AbilityMessages.LightdriveControlled)))
            {
                if (timer < timeX)
                {
                    x = Mathf.Lerp(initialOffset.x, finalOffset.x, timer / timeX);
                }
                else if (timer < timeY)
                {
                    y = Mathf.Lerp(initialOffset.y, finalOffset.y, timer / timeY);
                }

                _characterCollider.offset = new Vector2(x, y);
                timer += Time.deltaTime;
                _messageList = _character.SendMessageToConnectedAbilites(null, CharacterMessages.AbilityMessages.RequestLightdriveStatus);
                yield return _waitForEndOfFrame;
            }

            // The wait below continues only while Hang is the current layer-0 state.
            _character.NextAnimationDictionary[0].Clear();
            _character.NextAnimationDictionary[0].Add(_hangingAnimationRequest);

            while (_character.CurrentAnimationStateDictionary[0] == CharacterStatus.CharacterAnimationStates.Hang)
            {
                yield return _waitForEndOfFrame;
            }

            // The offset is restored before the snap below, which reads the collider bounds.
            _characterCollider.offset = initialOffset;

            _messageList = _character.SendMessageToConnectedAbilites(null, CharacterMessages.AbilityMessages.RequestLightdriveStatus);
            if (!_messageList.Contains(CharacterMessages.AbilityMessages.LightdriveControlled))
            {
                // The character now faces back toward the platform. A right edge therefore uses
                // the ledge's max x with the collider's left edge, mirroring PerformLedgeHang's
                // facing-left case.
                if (isFlip == 1)
                {
                    _currentLedgePosition = new Vector2(ground.bounds.max.x, ground.bounds.max.y);
                    _character.transform.position = new Vector2(_currentLedgePosition.x + (_character.transform.position.x - _characterCollider.bounds.min.x),
                                                               _currentLedgePosition.y - (_characterCollider.bounds.max.y - _character.transform.position.y)) + _dropDownOffset;
                }
                else
                {
                    _currentLedgePosition = new Vector2(ground.bounds.min.x, ground.bounds.max.y);
                    _character.transform.position = new Vector2(_currentLedgePosition.x - (_characterCollider.bounds.max.x - _character.transform.position.x),
                                                                   _currentLedgePosition.y - (_characterCollider.bounds.max.y - _character.transform.position.y)) + _dropDownOffset;
                }
            }

            // One more end-of-frame yield, after Normal mode has been requested, comes before the
            // flags change. _climbed does not trigger PerformClimbFinish here because the state is
            // LedgeHanging.
            _characterPhysicsController.Velocity = Vector2.zero;
            _character.NextCharacterMode = CharacterStatus.CharacterModes.Normal;
            yield return _waitForEndOfFrame;
            _climbed = true;
            _dropping = false;
            _activeGrab = true;

            yield return null;
        }
        /// <summary>
        /// Suiciding or Freeing disables the ability, releases the hang, restores the y offset and
        /// stops the coroutines. If a drop-down was running, it also returns to Normal mode and
        /// restores both offsets. StopSuicide or StopFree re-enables the ability. Died releases the
        /// grab, restores both offsets and stops the coroutines, but leaves Active and the state as
        /// they are. ResumeGame stamps the time. Every message returns NoAnswer.
        /// </summary>
        public override CharacterMessages.AbilityMessages SendAbilityMessage(CharacterAbility sender, CharacterMessages.AbilityMessages message)
        {
            if (message == CharacterMessages.AbilityMessages.Suiciding ||
                message == CharacterMessages.AbilityMessages.Freeing)
            {
                Active = false;
                _activeGrab = false;
                _character.NextCharacterState = CharacterStatus.CharacterActionStates.None;
                _characterCollider.offset = new Vector2(_characterCollider.offset.x, _colliderInitialYOffset);

                if (_climbCoroutine != null)
                {
                    StopCoroutine(_climbCoroutine);
                    _climbCoroutine = null;
                }

                if (_dropDownCoroutine != null)
                {
                    StopCoroutine(_dropDownCoroutine);
                    _dropDownCoroutine = null;
                    _dropping = false;
                    _character.NextCharacterMode = CharacterStatus.CharacterModes.Normal;
                    _characterCollider.offset = new Vector2(_colliderInitialXOffset, _colliderInitialYOffset);
                }
            }
            else if (message == CharacterMessages.AbilityMessages.StopSuicide ||
                     message == CharacterMessages.AbilityMessages.StopFree)
            {
                Active = true;
            }
            else if (message == CharacterMessages.AbilityMessages.Died)
            {
                _activeGrab = false;
                _characterCollider.offset = new Vector2(_colliderInitialXOffset, _colliderInitialYOffset);

                if (_climbCoroutine != null)
                {
                    StopCoroutine(_climbCoroutine);
                }

                if (_dropDownCoroutine != null)
                {
                    StopCoroutine(_dropDownCoroutine);
                    _dropping = false;
                }
            }
            else if (message == CharacterMessages.AbilityMessages.ResumeGame)
            {
                _resumeGameTime = Time.time;
            }

            return CharacterMessages.AbilityMessages.NoAnswer;
        }
    }
}
