/*
 * Drives a Spine-animated object that waits in a T-pose, starts a looping flower animation after a
 * delay, plays a shy animation when the playable character enters its trigger, and takes off and
 * flies away when the character leaves. Update and the trigger callbacks share timestamp fields,
 * each -1 while idle, which Update compares with the duration of the animation that was started to
 * switch to its looping follow-up. Start caches components and the spawn position and calls
 * ResetMantar, which a matching LoadGame event calls again to restore everything.
 */
using UnityEngine;
using MoreMountains.Tools;
using Spine.Unity;
using static SelveRa.EvbeLia.GameLayersAndTags;
using FMODUnity;

namespace SelveRa.EvbeLia
{
    [RequireComponent(typeof(SkeletonAnimation))]
    [RequireComponent(typeof(Collider2D))]
    [RequireComponent(typeof(MeshRenderer))]
    public class Mantar : MonoBehaviour, MMEventListener<GameEvents.LoadGame>
    {
        private SkeletonAnimation _skeletonAnimation = null;
        private Collider2D _collider = null;
        private MeshRenderer _meshRenderer = null;

        #region Skeleton animation
        /// <summary>
        /// Playback speed of the flower animation; it also scales the start delay, so 0.5 halves
        /// both the speed and the wait.
        /// </summary>
        [SerializeField, HideInInspector]
        private float _timeScaleFlower = 1f;
        /// <summary>
        /// When true the start delay is random within the flower animation's duration; when false
        /// _phase is used as the delay before scaling.
        /// </summary>
        [SerializeField, HideInInspector]
        private bool _randomPhase = true;
        [SerializeField, HideInInspector]
        private float _phase;
        [SerializeField, HideInInspector]
        private float _minVelocity = 0f;
        [SerializeField, HideInInspector]
        private float _maxVelocity;

        /// <summary>
        /// Used only when _directionRelativeToWorld is true; it is normalized first, so only its
        /// angle matters, and a zero vector means no movement.
        /// </summary>
        [SerializeField, HideInInspector]
        private Vector2 _direction = Vector2.up;
        [SerializeField, HideInInspector]
        private bool _directionRelativeToWorld = true;

        /// <summary>
        /// Each index selects an entry of the skeleton data's Animations.Items, so it has to stay
        /// within that list's count.
        /// </summary>
        [SerializeField, HideInInspector]
        private int _tPoseAnimationIndex = 0;
        [SerializeField, HideInInspector]
        private int _flowerAnimationIndex;
        [SerializeField, HideInInspector]
        private int _shyAnimationIndex;
        [SerializeField, HideInInspector]
        private int _shyIdleAnimationIndex;
        [SerializeField, HideInInspector]
        private int _takeOffAnimationIndex;
        [SerializeField, HideInInspector]
        private int _flyIdleAnimationIndex;

        private Vector3 _initialPosition;
        private bool _flying = false;
        /// <summary>
        /// _shyTime, _takeOffTime and _timeDelay hold the Time.time at which a phase started, or -1
        /// when that phase is not being timed.
        /// </summary>
        private float _shyTime;
        private float _takeOffTime;
        private float _velocity = 0f;
        private float _timeDelay = 0f;
        private float _delay = 0f;
        #endregion

        #region Sound
        [EventRef] public string _shySound = "";
        [EventRef] public string _flySound = "";
        #endregion

        #region Unity Functions
        void Start()
        {
            _skeletonAnimation = GetComponent<SkeletonAnimation>();
            _meshRenderer = GetComponent<MeshRenderer>();
            _collider = GetComponent<Collider2D>();

            // Captured before the first reset so every later reset returns here, even after flying
            // away.
            _initialPosition = this.transform.position;
            ResetMantar();
        }

        private void ResetMantar()
        {
            this.transform.position = _initialPosition;
            _skeletonAnimation.AnimationName = _skeletonAnimation.skeletonDataAsset.GetAnimationStateData().SkeletonData.Animations.Items[_tPoseAnimationIndex].Name;
            _skeletonAnimation.loop = true;
            _flying = false;
            _shyTime = -1f;
            _takeOffTime = -1f;
            _meshRenderer.enabled = true;
            _collider.enabled = true;
            // Example: with _minVelocity 1 and _maxVelocity 3, a draw of 2 moves the object 2
            // units per second once flying.
            _velocity = UnityEngine.Random.Range(_minVelocity, _maxVelocity);
            _timeDelay = Time.time;
            if (_randomPhase)
            {
                // Example: a 2 second flower animation with _timeScaleFlower 0.5 gives a delay
                // between 0 and 1 second.
                _delay = UnityEngine.Random.Range(0f, _skeletonAnimation.skeletonDataAsset.GetAnimationStateData().SkeletonData.Animations.Items[_flowerAnimationIndex].Duration) * _timeScaleFlower;
            }
            else
            {
                _delay = _phase * _timeScaleFlower;
            }
        }
        private void OnEnable()
        {
            // Listening follows the enabled state, so a disabled Mantar ignores LoadGame events.
            this.MMEventStartListening<GameEvents.LoadGame>();
        }

        private void OnDisable()
        {
            this.MMEventStopListening<GameEvents.LoadGame>();
        }

        private void OnTriggerEnter2D(Collider2D collision)
        {
            // Only objects on the playable character layer start the shy and fly transitions.
            if (collision.gameObject.layer == L_PLAYABLE_CHARACTER)
            {
                GoToShy();
            }
        }

        private void OnTriggerExit2D(Collider2D collision)
        {
            if (collision.gameObject.layer == L_PLAYABLE_CHARACTER)
            {
                Fly();
            }
        }

        private void Update()
        {
            // Example: a reset at 10.0 with a 0.75 delay starts the flower loop at 10.75; GoToShy
            // disarms this timer if the player arrives sooner.
            if (_timeDelay != -1f && Time.time - _timeDelay >= _delay)
            {
                _skeletonAnimation.loop = true;
                _skeletonAnimation.timeScale = _timeScaleFlower;
                _skeletonAnimation.AnimationName = _skeletonAnimation.skeletonDataAsset.GetAnimationStateData().SkeletonData.Animations.Items[_flowerAnimationIndex].Name;
                _timeDelay = -1f;
            }
            // The take-off wait is measured against the take-off animation's duration. The
            // take-off branch is checked first, so it wins when both timers are armed.
            if (_takeOffTime != -1f && Time.time - _takeOffTime >= _skeletonAnimation.skeletonDataAsset.GetAnimationStateData().SkeletonData.Animations.Items[_takeOffAnimationIndex].Duration)
            {
                _skeletonAnimation.loop = true;
                _skeletonAnimation.AnimationName = _skeletonAnimation.skeletonDataAsset.GetAnimationStateData().SkeletonData.Animations.Items[_flyIdleAnimationIndex].Name;
                _takeOffTime = -1f;
            }
            else if (_shyTime != -1f && Time.time - _shyTime >= _skeletonAnimation.skeletonDataAsset.GetAnimationStateData().SkeletonData.Animations.Items[_shyAnimationIndex].Duration)
            {
                // Shy duration is compared in plain seconds, which matches playback because
                // GoToShy sets timeScale to 1.
                _skeletonAnimation.loop = true;
                _skeletonAnimation.AnimationName = _skeletonAnimation.skeletonDataAsset.GetAnimationStateData().SkeletonData.Animations.Items[_shyIdleAnimationIndex].Name;
                _shyTime = -1f;
            }

            if (_flying)
            {
                if (_directionRelativeToWorld)
                {
                    this.transform.position = this.transform.position + ((Vector3)_direction.normalized) * _velocity * Time.deltaTime;
                }
                else
                {
                    this.transform.position = this.transform.position + transform.up * _velocity * Time.deltaTime;
                }
                // Once the collider bounds fall outside the stored camera planes the renderer is
                // hidden, but movement continues until ResetMantar moves it back.
                if (!GeometryUtility.TestPlanesAABB(CameraManager.Instance.StoredCameraInfo.Planes, _collider.bounds))
                {
                    _meshRenderer.enabled = false;
                }
            }
        }
        #endregion

        #region Private Functions

        /// <summary>
        /// Plays the shy animation at normal speed; the configured flower time scale is kept for
        /// later blooms.
        /// </summary>
        private void GoToShy()
        {
            _skeletonAnimation.timeScale = 1f;
            _skeletonAnimation.loop = false;
            _skeletonAnimation.AnimationName = _skeletonAnimation.skeletonDataAsset.GetAnimationStateData().SkeletonData.Animations.Items[_shyAnimationIndex].Name;
            _shyTime = Time.time;
            // Cancels a pending flower start so Update cannot replace the shy animation with the
            // flower loop.
            _timeDelay = -1f;
            RuntimeManager.PlayOneShotAttached(_shySound, gameObject);
        }

        private void Fly()
        {
            _skeletonAnimation.loop = false;
            _skeletonAnimation.AnimationName = _skeletonAnimation.skeletonDataAsset.GetAnimationStateData().SkeletonData.Animations.Items[_takeOffAnimationIndex].Name;
            // Clearing the shy timer stops a late shy-idle switch from replacing the take-off
            // animation.
            _shyTime = -1f;
            _takeOffTime = Time.time;
            _flying = true;
            // A disabled collider gets no trigger callbacks, so the flying object ignores the
            // player until ResetMantar re-enables it.
            _collider.enabled = false;
            RuntimeManager.PlayOneShotAttached(_flySound, gameObject);
        }
        #endregion

        #region MMEventListener<GameEvents.LoadGame> implementation
        public virtual void OnMMEvent(GameEvents.LoadGame eventType)
        {
            // An empty PathScene resets every listening Mantar; otherwise only those whose scene
            // path equals it are reset.
            if (eventType.PathScene != "")
            {
                if (!eventType.PathScene.Equals(this.gameObject.scene.path))
                {
                    return;
                }
            }

            ResetMantar();
        }
        #endregion

        #region Getters
        public float TimeScaleFlower => _timeScaleFlower;
        public bool RandomPhase => _randomPhase;
        public float Phase => _phase;
        public float MinVelocity => _minVelocity;
        public float MaxVelocity => _maxVelocity;
        public Vector2 Direction => _direction;
        public bool DirectionRelativeToWorld => _directionRelativeToWorld;

        public int TPoseAnimationIndex => _tPoseAnimationIndex;
        public int FlowerAnimationIndex => _flowerAnimationIndex;
        public int ShyAnimationIndex => _shyAnimationIndex;
        public int ShyIdleAnimationIndex => _shyIdleAnimationIndex;
        public int TakeOffAnimationIndex => _takeOffAnimationIndex;
        public int FlyIdleAnimationIndex => _flyIdleAnimationIndex;
        #endregion
    }
}
