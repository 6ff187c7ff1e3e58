using UnityEngine;
using System.Collections.Generic;
using MoreMountains.Tools;
using DG.Tweening;
using DG.DeExtensions;

namespace SelveRa.EvbeLia {
    /// <summary>
    /// <para>It manages all the visual effects of a light donut element associated to a light container element. In general, the visual effects depends on three conditions:
    /// <br>1. If there's a light bullet of not, or if it's normal or weak. Only one of these conditions are prompted at the same time;</br>
    /// <br>2. The player's lightdrive actions on the associated the light container element;</br>
    /// <br>3. The alternative fire (extra) explosion, and the fail of the drive gun's actions.</br>
    /// </para>
    /// <para> A weaklight effects module can be associated to this element to use under the condition 1. and to enhance the visual effects of condition 3., other than the default explosion and alternative fire actions.
    /// </para> 
    /// </summary>
    public class DonutVisualEffects : MonoBehaviour, MMEventListener<GameEvents.AlternativeFireExplosion>, MMEventListener<GameEvents.FailDriveGunNoBullet>, MMEventListener<GameEvents.FailDriveGunWithBullet> {
        #region Attributes
        [Tooltip("The intensity of the donut light when there is no light bullet.")]
        [SerializeField] private float _intensityNoBullet = 1f;

        [Tooltip("The intensity of the donut light when there is a light bullet (normal or weak).")]
        [SerializeField] private float _intensityWithBullet = 1f;

        [Tooltip("The weklight effects modules associated to the donut.")]
        public List<WeaklightEffectsModule> _modules = new List<WeaklightEffectsModule>();

        //Explosion
        [Tooltip("The donut light. Cannot be null.")]
        [SerializeField] private SpriteRenderer _indicator = null;

        [Header("Explosion effects")]
        [SerializeField][Min(0)] private float _explosionEffectsTime = 5f;
        [SerializeField][Min(0)] private float _explosionMinSingleFlashTime = 0.1f;
        [SerializeField][Min(0)] private float _explosionMaxSingleFlashTime = 0.5f;
        [SerializeField] private AnimationCurve _explosionTurnOff = new AnimationCurve();
        [SerializeField] private AnimationCurve _explosionFlashProbability = new AnimationCurve();

        private float _explosionTimer;
        private Tween _explosionTween;
        private float _explosionProbability;
        
        //Lightdrives
        [HideInInspector] public LightBullet Bullet;
        [Tooltip("The light donut circular progress bar component of the light donut sprite.")]
        public LightDonutCircularProgressBar _lightDonutCircularBar;

        private Sequence _tweenSequence;
        private Tweener _tweenSwitchOnOff;
        private bool _switchOnOff;

        [SerializeField][Min(0f)]
        [Tooltip("The time to switch on/off the donut light.")]
        private float _lightChargeIndicatorSwitchTime = 0.2f;

        [SerializeField][Min(0f)]
        [Tooltip("The duration of the weaklight effect.")]
        private float _lightChargeIndicatorFlashTime = 0.2f;

        [SerializeField][Min(0f)]
        [Tooltip("The delay to switch on/off the donut light.")]
        private float _lightChargeIndicatorDelaySwitch = 0f;

        [SerializeField]
        [Tooltip("The donut's collider.")]
        private Collider2D _donutCollider = null;

        [SerializeField]
        [Tooltip("The insertion point of this donut. (If null, it takes the indicator as insertion point)")]
        private Transform _insertionPoint = null;

        //Source donut animations
        [Space]
        [SerializeField][Range(0f, 100f)] private float _sourceDonutPercentage = 50f;
        [SerializeField] private float _sourceNormalRotationPerSecond = 90;
        [SerializeField][Min(0f)] private float _weakLightNormalTime = 30; //it informs a time that the weaklight takes to decrease its progress bar from 100 to 0

        //Drive gun fail
        [Header("Drive gun fail no bullets")]
        [SerializeField] private bool _ignoreOtherFailDriveGunEffects = false;
        [SerializeField] private bool _ignoreThisFailDriveGunEffects = false;
        [SerializeField] private ParticleSystem _failDriveGunBulletParticles = null;
        [SerializeField][Min(0f)] private float _failFlashTime = 0.15f;
        [SerializeField][Min(0f)] private int _failNumberFlashes = 2;

        private float _initialAlphaIndicator;
        private float _durationInsertionEffects;

        private float _percentageWeakLight;
        private string _containerID;

        private Tween _failDriveGunTween;
        private bool _playingFailDriveGunEffects;

        private const float _PERCENTAGE_MAX_STEP = 1f; //used to regulate the animation for the donut animations
        #endregion

        #region Methods
        #region Override MonoBehaviour
        private void Awake() {
            _explosionTimer = -1;
            // The starting alpha is used later to decide which level to restore after an
            // explosion.
            _initialAlphaIndicator = _indicator.color.a;
            _durationInsertionEffects = 0f;
            _playingFailDriveGunEffects = false;

            foreach (WeaklightEffectsModule module in _modules) {
                // Modules need the indicator before any effect plays, and they are given it here
                // in Awake.
                module.SetIndicator(_indicator);
            }
        }

        internal void Reset() {
            if (_tweenSequence != null && _tweenSequence.IsActive()) {
                _tweenSequence.Kill(false);
                _tweenSequence = null;
            }
        }

        private void Update() {
            // Nothing animates outside Play, and timers such as the explosion timer also pause.
            if (GameManager.Instance.GameState.CurrentState != GameStatus.GameStates.Play) {
                return;
            }

            if (_durationInsertionEffects > 0) {
                _durationInsertionEffects -= Time.deltaTime;
            }

            //Explosion
            if (_explosionTimer >= 0) {
                if (_explosionTween == null || !_explosionTween.active) {
                    // Flashes start only while the probability is below 1, so nothing flickers on
                    // the event frame itself, where it is set to exactly 1. A lower probability
                    // makes each flash both likelier and longer through the (1 - probability)
                    // factor, e.g. a probability of 0.25 and a base time of 0.4 give a 0.3 s fade.
                    if (UnityEngine.Random.Range(0f, 1f) <= _explosionProbability && _explosionProbability < 1) {
                        // Each flash fades out and back in (two yoyo loops), so the alpha returns
                        // to its starting value before the next one can begin.
                        _explosionTween = 
                            _indicator.DOFade(0f, UnityEngine.Random.Range(_explosionMinSingleFlashTime, _explosionMaxSingleFlashTime) * (1 - _explosionProbability))
                            .SetEase(_explosionTurnOff)
                            .SetLoops(2, LoopType.Yoyo)
                            .SetId(_indicator);
                    }
                }
                _explosionTimer += Time.deltaTime;
                if (_explosionTimer > _explosionEffectsTime) {
                    // At timeout the alpha is forced back to the resting level, because a killed
                    // flash can leave the indicator half faded.
                    _explosionTween.Kill();
                    
                    // The with-bullet level is kept when the indicator started at that level or
                    // still holds a bullet; otherwise it drops to the no-bullet level.
                    if (_initialAlphaIndicator == _intensityWithBullet || Bullet != null && !Bullet.Equals(null)) {
                        _indicator.SetAlpha(_intensityWithBullet);
                    } else {
                        _indicator.SetAlpha(_intensityNoBullet);
                    }

                    // -1 marks the explosion as finished; any value of 0 or more makes this branch
                    // take precedence over the fail and bullet logic.
                    _explosionTimer = -1;
                }
            } else if (_playingFailDriveGunEffects) {
                // The fail flag stays set until its tween ends or dies, so the bullet logic cannot
                // start its own fades over the flashes.
                if (_failDriveGunTween == null || !_failDriveGunTween.active) {
                    _playingFailDriveGunEffects = false;
                    if (_failDriveGunTween != null) {
                        _failDriveGunTween.Kill();
                    }
                }
            } else {
                if (Bullet != null && !Bullet.Equals(null)) {//Se tem bala
                    if (Bullet.Type == LightBulletStatus.LightBulletType.Weak) {//Se a bala eh weak
                        if (Bullet.OriginalSourceID != null && Bullet.OriginalSourceID.Equals(_containerID)) {//Se eh source onde pegou a weak
                            if (_lightDonutCircularBar.Percentage != _sourceDonutPercentage) {//Se o preenchimento tah diferente do source
                                _lightDonutCircularBar.Percentage = _sourceDonutPercentage;
                            }
                            // The spin speed scales with _weakLightNormalTime / WeaklightTime, so
                            // a weaklight that lasts half as long spins twice as fast. A
                            // WeaklightTime of zero would divide by zero.
                            _indicator.transform.localRotation = Quaternion.Euler(0f, 0f, _indicator.transform.localRotation.eulerAngles.z + _sourceNormalRotationPerSecond * (_weakLightNormalTime / Bullet.WeaklightTime) * Time.deltaTime);//roda a rueda do source
                        } else {//Se nao eh source onde a weak foi jogada
                            if (_indicator.transform.localRotation.eulerAngles.z != 0f) {//Se a luz nao tah na horizontal
                                _indicator.transform.localRotation = Quaternion.Euler(0f, 0f, 0f); //poem a luz i horizontal
                            }
                            // This is the remaining weaklight time as a percentage of its total,
                            // e.g. 6 s left of 30 s gives 20.
                            _percentageWeakLight = Bullet.GetTimeLeft() / Bullet.WeaklightTime * 100;

                            // Filling moves at most _PERCENTAGE_MAX_STEP per frame, capped at the
                            // target. Draining moves only when the bar is more than one step above
                            // the target, which stops it jittering around the target.
                            if (_lightDonutCircularBar.Percentage < _percentageWeakLight) {//Se eh carregamento da bala, ah velocidade maxima
                                _lightDonutCircularBar.Percentage = Mathf.Min(_percentageWeakLight, _lightDonutCircularBar.Percentage + _PERCENTAGE_MAX_STEP);
                            } else if (_lightDonutCircularBar.Percentage - _percentageWeakLight > _PERCENTAGE_MAX_STEP) {//Se eh descarregamento da bala, segue o decrescimo natural dela
                                _lightDonutCircularBar.Percentage = Mathf.Max(0f, _lightDonutCircularBar.Percentage - _PERCENTAGE_MAX_STEP);
                            }
                        }
                    } else if (Bullet.Type == LightBulletStatus.LightBulletType.Normal) {//Se a bala eh normal
                        if (_lightDonutCircularBar.Percentage < 100) {
                            _lightDonutCircularBar.Percentage = Mathf.Min(100f, _lightDonutCircularBar.Percentage + _PERCENTAGE_MAX_STEP);
                        }
                    }

                    // _switchOnOff records the fade target most recently requested, so a fade is
                    // started only when the bullet state changes.
                    if (_switchOnOff == false) {//switch light on
                        if (_tweenSwitchOnOff != null) {
                            _tweenSwitchOnOff.Kill();
                        }
                        _tweenSwitchOnOff = _indicator.DOFade(_intensityWithBullet, _lightChargeIndicatorSwitchTime).SetId(_indicator).SetDelay(_lightChargeIndicatorDelaySwitch);
                        _switchOnOff = true;

                        //play the first effect for each vfx module
                        if (_modules != null) {
                            foreach (WeaklightEffectsModule module in _modules) {
                                // Only the duration returned by the last module is kept; it blocks
                                // the periodic weaklight effect until it runs out.
                                _durationInsertionEffects = module.PlayFirstEffect(_tweenSwitchOnOff);
                            }
                        }
                    } else if (Bullet.Type == LightBulletStatus.LightBulletType.Weak &&
                        (_tweenSwitchOnOff == null || !_tweenSwitchOnOff.IsActive()) &&
                        _durationInsertionEffects <= 0 &&
                        (_tweenSequence == null || !_tweenSequence.IsActive()) &&
                            Time.frameCount == Bullet.SyncWeaklight()) { 

                        // A fresh sequence is built each time, and every module appends its effect
                        // to it before it plays.
                        _tweenSequence = DOTween.Sequence();

                        //play the normal effect for each vfx module
                        if (_modules != null) {
                            foreach (WeaklightEffectsModule module in _modules) {
                                module.PerformEffect(Bullet, _lightChargeIndicatorFlashTime, _tweenSequence);
                            }
                        }

                        _tweenSequence.Play();
                    }
                } else {
                    if (_indicator.transform.localRotation.eulerAngles.z != 0f) {//Se a luz nao tah na horizontal
                        _indicator.transform.localRotation = Quaternion.Euler(0f, 0f, 0f); //poem a luz i horizontal
                    }
                    
                    // With no bullet the ring refills to 100 instead of emptying, while the alpha
                    // fade dims it.
                    if (_lightDonutCircularBar.Percentage < 100) {//Se eh descarregamento da bala, segue o decrescimo natural dela
                        _lightDonutCircularBar.Percentage = Mathf.Min(100f, _lightDonutCircularBar.Percentage + _PERCENTAGE_MAX_STEP);
                    }

                    if (_tweenSequence != null && _tweenSequence.IsActive()) {
                        _tweenSequence.Kill();
                        _tweenSequence = null;
                    }

                    // Besides turning off after a switch, this resets an alpha left off the
                    // no-bullet level, for example after an explosion or fail flash. It does so
                    // only when no tween is running on the indicator.
                    if (_switchOnOff == true || (_indicator.color.a != _intensityNoBullet && (_tweenSwitchOnOff == null || !_tweenSwitchOnOff.IsActive()) && !DOTween.IsTweening(_indicator))) {//turn off
                        if (_tweenSwitchOnOff != null) {
                            _tweenSwitchOnOff.Kill();
                        }
                        _tweenSwitchOnOff = _indicator.DOFade(_intensityNoBullet, _lightChargeIndicatorSwitchTime).SetId(_indicator);
                        _switchOnOff = false;
                    }
                }
            }
        }
        #endregion

        #region Getters, Setters and Other Gets
        /// <summary>
        /// Gets the indicator component of the donut.
        /// </summary>
        /// <returns>The indicator component.</returns>
        public SpriteRenderer GetIndicator() {
            return _indicator;
        }

        /// <summary>
        /// Gets this donut' collider.
        /// </summary>
        /// <returns>The collider for the donut.</returns>
        public Collider2D GetDonutCollider() {
            return _donutCollider;
        }


        /// <summary>
        /// Gets the insertion position of the donut.
        /// </summary>
        /// <returns>The transform component represneting the insertion position of the donut.</returns>
        public Transform GetInsertionPoint() {
            // Falls back to the indicator's transform when no insertion point is set.
            if (_insertionPoint == null) {
                return _indicator.transform;
            }
            return _insertionPoint;
        }

        /// <summary>
        /// Sets the container ID.
        /// </summary>
        /// <param name="containerID">The ID of the associated light container.</param>
        public void SetContainerID(string containerID) {
            _containerID = containerID;
        }
        #endregion

        #region Events
        protected void OnEnable() {
            this.MMEventStartListening<GameEvents.AlternativeFireExplosion>();
            this.MMEventStartListening<GameEvents.FailDriveGunNoBullet>();
            this.MMEventStartListening<GameEvents.FailDriveGunWithBullet>();
        }

        protected void OnDisable() {
            this.MMEventStopListening<GameEvents.AlternativeFireExplosion>();
            this.MMEventStopListening<GameEvents.FailDriveGunNoBullet>();
            this.MMEventStopListening<GameEvents.FailDriveGunWithBullet>();
        }

        public void OnMMEvent(GameEvents.AlternativeFireExplosion eventType) {
            if (IsOnCamera()) {
                _explosionTimer = 0f;
                _explosionProbability = 1f;
                // The flash probability eases from 1 down to 0 over the whole explosion time,
                // following the _explosionFlashProbability curve.
                DOTween.To(() => _explosionProbability, x => _explosionProbability = x, 0f, _explosionEffectsTime).SetEase(_explosionFlashProbability);

                if (_playingFailDriveGunEffects) {
                    _playingFailDriveGunEffects = false;
                }
                // An explosion overrides any fail flash in progress, because the explosion branch
                // takes precedence in Update.
                if (_failDriveGunTween != null) {
                    _failDriveGunTween.Kill();
                }
            }
        }

        /// <summary>
        /// Triggers fail drive gun no bullet effects when the event is sent.
        /// </summary>
        /// <param name="eventType">Event with the gun reference.</param>
        public void OnMMEvent(GameEvents.FailDriveGunNoBullet eventType) {
            // Other donuts that hold a bullet play particles when a gun with no bullet fails
            // elsewhere. Only donuts visible on camera react.
            if (!_ignoreOtherFailDriveGunEffects && Bullet != null && !Bullet.Equals(null) && !eventType.DriveGunID.Equals(_containerID) && IsOnCamera()) {
                _failDriveGunBulletParticles.Play();
            }

            if (!_ignoreThisFailDriveGunEffects && eventType.DriveGunID.Equals(_containerID)) {
                if (_failDriveGunTween != null) {
                    _failDriveGunTween.Kill();
                }
                _playingFailDriveGunEffects = true;

                // A dim indicator flashes up to the with-bullet level and a lit one flashes down
                // to 0. 2 * _failNumberFlashes yoyo loops make whole flashes that end at the
                // starting alpha.
                if (_indicator.color.a == _intensityNoBullet) {
                    _failDriveGunTween =
                        _indicator.DOFade(_intensityWithBullet, _failFlashTime)
                        .SetLoops(2 * _failNumberFlashes, LoopType.Yoyo);
                } else {
                    // The alpha is snapped first, so the flash always begins from a known level.
                    _indicator.SetAlpha(_intensityWithBullet);

                    _failDriveGunTween =
                        _indicator.DOFade(0f, _failFlashTime)
                        .SetLoops(2 * _failNumberFlashes, LoopType.Yoyo);
                }
            }
        }

        /// <summary>
        /// Triggers fail drive gun with bullet effects when the event is sent.
        /// </summary>
        /// <param name="eventType">Event with the gun reference.</param>
        public void OnMMEvent(GameEvents.FailDriveGunWithBullet eventType) {
            if (!_ignoreOtherFailDriveGunEffects) {
                // This is the reverse of the no-bullet case: empty visible donuts play particles
                // when another gun fails while holding a bullet.
                if (Bullet == null || Bullet.Equals(null)) {
                    if (!eventType.DriveGunID.Equals(_containerID) && IsOnCamera()) {
                        _failDriveGunBulletParticles.Play();
                    }
                }
            }
            
            if (!_ignoreThisFailDriveGunEffects && eventType.DriveGunID.Equals(_containerID)) {
                if (_failDriveGunTween != null) {
                    _failDriveGunTween.Kill();
                }
                _playingFailDriveGunEffects = true;

                if (_indicator.color.a == _intensityNoBullet) {
                    _failDriveGunTween =
                        _indicator.DOFade(_intensityWithBullet, _failFlashTime)
                        .SetLoops(2 * _failNumberFlashes, LoopType.Yoyo);
                } else {
                    _indicator.SetAlpha(_intensityWithBullet);
                    
                    _failDriveGunTween =
                        _indicator.DOFade(0f, _failFlashTime)
                        .SetLoops(2 * _failNumberFlashes, LoopType.Yoyo);
                }
            }
        }
        #endregion

        /// <summary>
        /// Checks if this donut is on camera.
        /// </summary>
        /// <returns>True if the donut is on camera, false otherwise.</returns>
        private bool IsOnCamera() {
            Vector2 normalizedPosition = CameraManager.Instance.CameraMain.WorldToViewportPoint(transform.position);
            // The viewport test uses only the donut's own position, so a donut whose centre is
            // just off screen counts as off camera.
            if (normalizedPosition.x >= 0 && normalizedPosition.x <= 1 && normalizedPosition.y >= 0 && normalizedPosition.y <= 1) {
                return true;
            }
            return false;
        }
        #endregion
    }
}
