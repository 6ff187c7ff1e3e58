/*
 * Drives a bird that pecks in place until a playable or controlled character touches its trigger,
 * then plays a short jump, flies off in a random direction and shuts itself down once it leaves
 * the camera view. Update dispatches on the _state field: Pecking keeps the flying skeleton
 * hidden, Jump counts down the jump animation and starts two tweens, and Flying moves the
 * transform each frame. CheckBirdVisible toggles the two Spine skeletons' enabled flags by
 * viewport position, and Fly reads the flying skeleton's flag to decide when to disable the bird.
 * Save and load events store whether the bird has left Pecking and restore either a pecking bird
 * or a disabled one.
 */
using System.Collections;
using DG.Tweening;
using MoreMountains.Tools;
using Spine.Unity;
using UnityEngine;

namespace SelveRa.EvbeLia
{
    [RequireComponent(typeof(Collider2D))]
    [RequireComponent(typeof(UUID))]
    public class Bird : MonoBehaviour, MMEventListener<GameEvents.LoadGame>, MMEventListener<GameEvents.SaveGame>
    {
    #region VARIABLES
        public string ElementID { get; private set; }

        /// <summary>
        /// Script is entered when _isInScriptMode is set; in that state Update runs no branch and
        /// skips the viewport checks, and OnEnable registers no save or load listeners.
        /// </summary>
        public enum State { Pecking, Flying, Jump, Disable, Script }

        private State _state;
        [SerializeField] private SkeletonAnimation _peckingBirdSkeleton;
        [SerializeField] private SkeletonAnimation _flyingBirdSkeleton;

        /// <summary>
        /// Half-width of the random pecking playback speed: 0.05 gives a time scale between 0.95
        /// and 1.05, which varies the pecking speed from bird to bird.
        /// </summary>
        [SerializeField] [Range(0, 1f)] private float _pickingAnimationTimeScaleRange = 0.05f;
        /// <summary>
        /// Time scale the flying animation starts at when flight begins; a tween eases it down to 1
        /// over _flyingAnimationDecelerationDuration seconds, after _flightMovementDelay.
        /// </summary>
        [SerializeField] private float _flyingAnimationInitialTimeScale = 4;
        [SerializeField] private float _flyingAnimationDecelerationDuration = 5;
        [SerializeField] private AnimationCurve _flyingAnimationDecelerationCurve = new AnimationCurve();
        [SerializeField] private bool _canFly = true;


        [Space]
        [SerializeField] private bool _isInScriptMode;

        [SerializeField] [HideInInspector] private string _jumpAnimation = "";
        [SerializeField] [HideInInspector] private string _peckingAnimation = "";

        /// <summary>
        /// The flight direction is picked uniformly in degrees between these bounds, with 0
        /// pointing right and 90 up; OnValidate keeps the maximum at or above the minimum.
        /// </summary>
        [SerializeField] [HideInInspector] private float _flightMinAngle;
        [SerializeField] [HideInInspector] private float _flightMaxAngle = 360f;

        /// <summary>
        /// Flight speed range in world units per second, since Fly scales the step by
        /// Time.deltaTime.
        /// </summary>
        [SerializeField] [HideInInspector] private float _flightMinVelocity = 1f;
        [SerializeField] [HideInInspector] private float _flightMaxVelocity = 3f;

        [SerializeField] [HideInInspector] private AnimationCurve _flightAccelerationCurve = new AnimationCurve();
        [SerializeField] [HideInInspector] private float _flightAccelerationDuration = 1f;
        /// <summary>
        /// Delay before both the speed ramp and the animation slowdown begin, counted from the end
        /// of the jump.
        /// </summary>
        [SerializeField] [HideInInspector] private float _flightMovementDelay = 0.2f;
        public float FlightMinAngle => _flightMinAngle;
        public float FlightMaxAngle => _flightMaxAngle;
        public SkeletonAnimation FlyingBirdSkeleton => _flyingBirdSkeleton;
        public SkeletonAnimation PickingBirdSkeleton => _peckingBirdSkeleton;

        /// <summary>
        /// Seconds the jump animation plays on the pecking skeleton before Jump switches to flight.
        /// </summary>
        private float _jumpAnimationDuration = 0.3f;

        /// <summary>
        /// Frame count before which CheckBirdVisible skips the viewport test; both skeleton checks
        /// share it, so at most one test runs per 30 frames.
        /// </summary>
        private int _nextFrame;
        /// <summary>
        /// Margin outside the viewport, in viewport units: a skeleton counts as off screen only
        /// when x or y lies beyond -0.2 or 1.2.
        /// </summary>
        private const float _BORDERS = 0.2f;
        private Vector2 _normalization;

        [FMODUnity.EventRef]
        public string _startFlyingSound = "";

        private float _flightAngle;
        private float _flightNormalVelocity;
        /// <summary>
        /// Current speed, ramped by _movementAccelerationTween from 0 to _flightNormalVelocity.
        /// </summary>
        private float _flightActualVelocity;
        private Tween _movementAccelerationTween;
        private Vector2 _direction;

        /// <summary>
        /// Position captured during late initialization and restored by ResetBird.
        /// </summary>
        private Vector3 _initialPosition;

        private Tween _animationDecelerationTween;

        private float _timerJumpAnimation;
        private Coroutine _activateSkeletonCoroutine;

        private Collider2D _collider;

        /// <summary>
        /// Set at the end of LateInitCoroutine; Update, trigger handling, ResetBird and
        /// ActivateSkeleton all wait on it.
        /// </summary>
        private bool _lateInitialized;

        #endregion

        #region INITS
        private void Awake()
        {
            // Key for the save dictionary, so birds sharing an ID would overwrite each other's
            // saved entry.
            ElementID = GetComponent<UUID>().ID;
        }

        private void Start()
        {
            StartCoroutine(LateInitCoroutine());
        }
        private IEnumerator LateInitCoroutine()
        {
            _nextFrame = 0;
            _collider = gameObject.GetComponent<Collider2D>();
            // One frame passes before the state is set; a LoadGame handled in between may already
            // have set Disable, which the checks below keep.
            yield return null;
            if (!_isInScriptMode)
            {
                if (_state != State.Disable)
                    _state = State.Pecking;
                _peckingBirdSkeleton.gameObject.SetActive(false);
                // Random 0.1 to 2 s stagger, then ActivateSkeleton adds a further 0 to 0.75 s, so
                // pecking skeletons appear at different times.
                yield return new WaitForSeconds(Random.Range(0.1f, 2f));
                if (_state != State.Disable)
                    _activateSkeletonCoroutine = StartCoroutine(ActivateSkeleton(Random.Range(0f, 0.75f)));
                yield return null;
                _flyingBirdSkeleton.gameObject.SetActive(false);
                // The reset position is captured only here, after the random wait.
                _initialPosition = transform.position;

                _flyingBirdSkeleton.timeScale = 1f;
                _peckingBirdSkeleton.timeScale = Random.Range(1f - _pickingAnimationTimeScaleRange, 1f + _pickingAnimationTimeScaleRange);
            }
            else
            {
                // Script-mode birds skip all skeleton setup and remain in Script.
                _state = State.Script;
            }
            _lateInitialized = true;
            yield return null;
        }
        private IEnumerator ActivateSkeleton(float delay)
        {
            // Waiting for late init keeps the skeleton hidden until state and position are set;
            // only then does the delay run.
            while (!_lateInitialized)
            {
                yield return null;
            }
            yield return new WaitForSeconds(delay);
            _peckingBirdSkeleton.gameObject.SetActive(true);
        }
        private void ResetBird()
        {
            // Before late init nothing has been captured, so a reset would move the bird to the
            // default zero position.
            if (!_lateInitialized)
                return;

            if (_state != State.Script)
            {
                // Kills both tweens and any pending activation so none keeps writing speed, time
                // scale or visibility into the restored pecking state.
                if (_movementAccelerationTween != null)
                    _movementAccelerationTween.Kill();

                if (_animationDecelerationTween != null)
                    _animationDecelerationTween.Kill();

                if (_activateSkeletonCoroutine != null)
                    StopCoroutine(_activateSkeletonCoroutine);

                _state = State.Pecking;

                _collider.enabled = true;
                _peckingBirdSkeleton.gameObject.SetActive(false);
                _activateSkeletonCoroutine = StartCoroutine(ActivateSkeleton(Random.Range(0f, 0.75f)));

                _flyingBirdSkeleton.gameObject.SetActive(false);
                _flyingBirdSkeleton.timeScale = 1f;
                _peckingBirdSkeleton.timeScale = Random.Range(1f - _pickingAnimationTimeScaleRange, 1f + _pickingAnimationTimeScaleRange);

                transform.position = _initialPosition;
                _timerJumpAnimation = 0f;
                // Puts back the pecking animation that TakeFlight replaced with the jump
                // animation.
                _peckingBirdSkeleton.AnimationName = _peckingAnimation;
            }
        }

        private void OnEnable()
        {
            if (!_isInScriptMode)
            {
                this.MMEventStartListening<GameEvents.SaveGame>();
                this.MMEventStartListening<GameEvents.LoadGame>();
            }
        }
        private void OnDisable()
        {
            if (!_isInScriptMode)
            {
                this.MMEventStopListening<GameEvents.SaveGame>();
                this.MMEventStopListening<GameEvents.LoadGame>();
            }
        }


        #endregion

        private void Update()
        {
            if (!_lateInitialized)
                return;

            // Jump and Flying are tested after Pecking in the same frame, but Pecking never
            // changes the state, so at most one branch runs.
            if (_state == State.Pecking)
            {
                Pecking();
            }

            if (_state == State.Jump)
            {
                Jump();
            }

            else if (_state == State.Flying)
            {
                Fly();
            }

            // Disabled and scripted birds skip the viewport checks, so their skeleton flags stay
            // as last set.
            if (_state != State.Script && _state != State.Disable)
                CheckBirdVisible();
        }
        private void Pecking()
        {
            if (_flyingBirdSkeleton.gameObject.activeSelf)
                _flyingBirdSkeleton.gameObject.SetActive(false);
        }
        private void Jump()
        {
            // The timer is checked before it is advanced, so with 0.3 s the switch happens on the
            // first frame after 0.3 s of jump time has accumulated.
            if (_timerJumpAnimation >= _jumpAnimationDuration)
            {
                _state = State.Flying;
                FMODUnity.RuntimeManager.PlayOneShot(_startFlyingSound);
                _flightActualVelocity = 0f;

                if (_movementAccelerationTween != null)
                    _movementAccelerationTween.Kill();

                // Speed ramps from 0 to the speed picked in TakeFlight over
                // _flightAccelerationDuration, eased by the curve; any older tween is killed first
                // so two tweens never write the same field.
                _movementAccelerationTween = DOTween.To(() => _flightActualVelocity, (x) => _flightActualVelocity = x, _flightNormalVelocity, _flightAccelerationDuration)
                    .SetDelay(_flightMovementDelay).SetEase(_flightAccelerationCurve);

                _peckingBirdSkeleton.gameObject.SetActive(false);
                _flyingBirdSkeleton.gameObject.SetActive(true);
                _flyingBirdSkeleton.enabled = true;
                // The skeleton starts fast at _flyingAnimationInitialTimeScale (default 4) and the
                // tween below eases it to normal speed 1.
                _flyingBirdSkeleton.timeScale = _flyingAnimationInitialTimeScale;

                if (_animationDecelerationTween != null)
                    _animationDecelerationTween.Kill();

                _animationDecelerationTween = DOTween
                    .To(() => _flyingBirdSkeleton.timeScale, (x) => _flyingBirdSkeleton.timeScale = x, 1, _flyingAnimationDecelerationDuration)
                    .SetDelay(_flightMovementDelay).SetEase(_flyingAnimationDecelerationCurve);
            }
            _timerJumpAnimation += Time.deltaTime;
        }
        private void Fly()
        {
            // CheckBirdVisible disables the flying skeleton once the bird is past the border
            // margin, and that flag ends the flight here; the move below still runs this frame.
            if (!_flyingBirdSkeleton.enabled)
            {
                _state = State.Disable;
                _flyingBirdSkeleton.gameObject.SetActive(false);
                _collider.enabled = false;
            }
            // Example: direction (0, 1), speed 2 and deltaTime 0.02 move the bird 0.04 units up.
            transform.position += ((Vector3)_direction * _flightActualVelocity * Time.deltaTime);
        }
        private void CheckBirdVisible()
        {
            // Each skeleton is enabled when its viewport point is inside the widened rectangle and
            // disabled when outside, so off-screen skeletons get no Unity updates; a viewport x of
            // 1.15 counts as inside, 1.25 as outside.
            if (_peckingBirdSkeleton.gameObject.activeSelf)
            {
                if (!_peckingBirdSkeleton.enabled)
                {
                    if (Time.frameCount >= _nextFrame)
                    {
                        _normalization = CameraManager.Instance.CameraMain.WorldToViewportPoint(transform.position);
                        if (_normalization.x < 1 + _BORDERS && _normalization.x > 0 - _BORDERS && _normalization.y < 1 + _BORDERS && _normalization.y > 0 - _BORDERS)
                        {
                            _peckingBirdSkeleton.enabled = true;
                        }

                        _nextFrame = Time.frameCount + 30;
                    }
                }
                else
                {
                    if (Time.frameCount >= _nextFrame)
                    {
                        _normalization = CameraManager.Instance.CameraMain.WorldToViewportPoint(transform.position);
                        if (_normalization.x > 1 + _BORDERS || _normalization.x < 0 - _BORDERS || _normalization.y > 1 + _BORDERS || _normalization.y < 0 - _BORDERS)
                        {
                            _peckingBirdSkeleton.enabled = false;
                        }

                        _nextFrame = Time.frameCount + 30;
                    }
                }
            }

            if (_flyingBirdSkeleton.gameObject.activeSelf)
            {
                if (!_flyingBirdSkeleton.enabled)
                {
                    if (Time.frameCount >= _nextFrame)
                    {
                        _normalization = CameraManager.Instance.CameraMain.WorldToViewportPoint(transform.position);
                        if (_normalization.x < 1 + _BORDERS && _normalization.x > 0 - _BORDERS && _normalization.y < 1 + _BORDERS && _normalization.y > 0 - _BORDERS)
                        {
                            _flyingBirdSkeleton.enabled = true;
                        }                        
                        _nextFrame = Time.frameCount + 30;

                    }
                }
                else
                {
                    if (Time.frameCount >= _nextFrame)
                    {
                        _normalization = CameraManager.Instance.CameraMain.WorldToViewportPoint(transform.position);
                        if (_normalization.x > 1 + _BORDERS || _normalization.x < 0 - _BORDERS || _normalization.y > 1 + _BORDERS || _normalization.y < 0 - _BORDERS)
                        {
                            _flyingBirdSkeleton.enabled = false;
                        }

                        _nextFrame = Time.frameCount + 30;
                    }
                }
            }
        }

        private void TakeFlight()
        {
            _state = State.Jump;
            // Example: an angle of 90 gives direction (0, 1), straight up; 180 gives (-1, 0).
            _flightAngle = Random.Range(_flightMinAngle, _flightMaxAngle);
            _direction = new Vector2(Mathf.Cos(_flightAngle * Mathf.Deg2Rad), Mathf.Sin(_flightAngle * Mathf.Deg2Rad));
            _flightNormalVelocity = Random.Range(_flightMinVelocity, _flightMaxVelocity);
            _timerJumpAnimation = 0f;
            // The pecking skeleton plays the jump animation at normal speed; Jump swaps to the
            // flying skeleton after _jumpAnimationDuration.
            _peckingBirdSkeleton.AnimationName = _jumpAnimation;
            _peckingBirdSkeleton.timeScale = 1f;

            if (LevelManager.Instance.ActualLevel == 2)
            {
                AchievementEvent.CheckObtain.Trigger(AchievementEvent.AchievementTypes.ScareBird);
            }
        }

        private void OnTriggerEnter2D(Collider2D collision)
        {
            if (!_lateInitialized)
                return;

            // Only the two character layers scare the bird, and only while it pecks with _canFly
            // set, so contacts during a jump or flight are ignored.
            if (collision.gameObject.layer == GameLayersAndTags.L_PLAYABLE_CHARACTER || collision.gameObject.layer == GameLayersAndTags.L_CONTROLLED_CHARACTER)
            {
                if (_state == State.Pecking && _canFly)
                {
                    TakeFlight();
                }
            }
        }

        public void OnMMEvent(GameEvents.SaveGame eventType)
        {
            // An empty PathScene applies the save to every scene; otherwise only birds in the
            // scene at that path respond.
            if (eventType.PathScene != "")
            {
                if (!eventType.PathScene.Equals(gameObject.scene.path))
                {
                    return;
                }
            }
            // Remove before Add replaces an existing entry, since Add throws on a duplicate key;
            // the stored flag is true for any state other than Pecking.
            eventType.GameSave.BirdsActivatedDictionary.Remove(ElementID);
            eventType.GameSave.BirdsActivatedDictionary.Add(ElementID, _state != State.Pecking);
        }

        public void OnMMEvent(GameEvents.LoadGame eventType)
        {
            if (eventType.PathScene != "")
            {
                if (!eventType.PathScene.Equals(gameObject.scene.path))
                {
                    return;
                }
            }
            // The bird is reset first; a true saved flag then turns it off entirely, while a false
            // or missing entry leaves it pecking.
            ResetBird();
            if (eventType.GameSave.BirdsActivatedDictionary.TryGetValue(ElementID, out var activatedValue))
            {
                if (activatedValue)
                {
                    if (_movementAccelerationTween != null)
                        _movementAccelerationTween.Kill();

                    if (_animationDecelerationTween != null)
                        _animationDecelerationTween.Kill();

                    if (_activateSkeletonCoroutine != null)
                        StopCoroutine(_activateSkeletonCoroutine);

                    _flyingBirdSkeleton.gameObject.SetActive(false);
                    _peckingBirdSkeleton.gameObject.SetActive(false);
                    _collider.enabled = false;
                    _state = State.Disable;
                }
            }
        }

        private void OnValidate()
        {
            // Inspector-time clamp that raises each maximum to its minimum when set below it.
            if (_flightMaxAngle < _flightMinAngle)
            {
                _flightMaxAngle = _flightMinAngle;
            }

            if (_flightMaxVelocity < _flightMinVelocity)
            {
                _flightMaxVelocity = _flightMinVelocity;
            }
        }
    }
}
