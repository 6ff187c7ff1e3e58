/*
 * Animates an activator with DOTween sequences: its button, spear, antenna, halo, lights,
 * particles and a HoloActivators object. Trigger contacts fill _distantCharacters, which speeds up
 * or slows down the holo. Physical collisions fill _nearbyCharacters, which starts or stops the
 * proximity effects. Activate picks a one-shot or a repeatable press animation. Seven and I0b get
 * the success effects, and any other type gets the error flash. A successful one-shot clears
 * _active, so later enter callbacks are ignored. While enabled, the component also listens for
 * AlternativeFireExplosion events.
 */
using System.Collections.Generic;
using DG.Tweening;
using MoreMountains.Tools;
using UnityEngine;
using UnityEngine.Experimental.Rendering.Universal;

namespace SelveRa.EvbeLia
{
    [RequireComponent(typeof(SevenActivatorSoundEffects))]
    public class SevenActivatorVisualEffects : MonoBehaviour, MMEventListener<GameEvents.AlternativeFireExplosion>
    {
        #region variables

        [Header("Holo")] [SerializeField] private HoloActivators _holoActivator;

        [Header("Button")] [SerializeField] private Transform _button;
        [SerializeField] private bool _characterOnTheLeft = true;
        [SerializeField] [Min(0)] private float _holoInDelay = 0.5f;
        [SerializeField] private float _buttonActiveYPosition = -0.093f;
        [SerializeField] [Min(0)] private float _buttonMovementTime = 0.2f;
        [SerializeField] [Min(0)] private float _buttonMovementDelay = 0.5f;

        [Header("Button light")] [SerializeField]
        private SpriteRenderer _buttonLight;

        [SerializeField] [Min(0)] private float _buttonLightSwitchTime = 0.3f;

        [Header("Spear")] [SerializeField] private Transform _spear;
        [SerializeField] private float _spearActiveYPosition = -0.25f;
        [SerializeField] [Min(0)] private float _spearMovementTime = 0.5f;
        [SerializeField] [Min(0)] private float _spearMovementDelay = 0.65f;
        [SerializeField] private AnimationCurve _spearMovementCurve = new AnimationCurve();

        [Header("Antenna")] [SerializeField] private Transform _antenna;
        [SerializeField] [Min(0)] private float _antennaMovementTime = 0.5f;

        [Header("Halo")] [SerializeField] private SpriteRenderer _halo;
        /// <summary>
        /// Stored as 0–255 and divided by 255f when used, so 50 gives an alpha of about 0.196.
        /// </summary>
        [SerializeField] [Range(0,255)] private int _haloMaxAlpha = 50;
        [SerializeField] [Min(0)] private float _haloSwitchTime = 0.5f;

        [Header("Back light")] [SerializeField]
        private SpriteRenderer _backLight;

        [SerializeField] [Min(0)] private float _backLightSwitchTime = 0.5f;
        [SerializeField] [Min(0)] private float _backLightSwitchDelay = 0.5f;

        [SerializeField] private AnimationCurve _backLightSwitchCurve = new AnimationCurve();

        [Header("Particles")] [SerializeField] private ParticleSystem _fireLight;
        [SerializeField] [Min(0)] private float _fireLightDelay = 0.75f;
        [SerializeField] private ParticleSystem _sparks;
        [SerializeField] [Min(0)] private float _sparksDelay = 0.75f;
        [SerializeField] [Range(0f, 1f)] private float _probabilitySparks = 0.5f;
        [SerializeField] private ParticleSystem _pushParticles;
        [SerializeField] [Min(0)] private float _pushParticlesDelay = 0.5f;

        [Header("Wrong character effects")] [SerializeField]
        private ParticleSystem _wrongCharacterParticles;
        [SerializeField] [Min(0)] private float _wrongCharacterLightTimeFlash = 0.4f;
        [SerializeField] [Min(0)] private float _wrongCharacterLightDelay = 0.5f;
        [SerializeField] private Light2D _wrongCharacterLight;

        [Space] [SerializeField] private LayerMask _characterLayerMask;

        [Header("Alternative fire explosion effects")] [SerializeField] [Range(0, 1)]
        private float _explosionParticleProbability = 0.33f;

        private SevenActivatorSoundEffects _soundEffects;
        /// <summary>
        /// Only one activation sequence runs at a time. Each new activation kills the previous one
        /// so two tweens never drive the button or spear together.
        /// </summary>
        private Sequence _activationSequence;
        private Sequence _proximitySequence;
        /// <summary>
        /// Objects from trigger overlaps, the outer detection range. These only change the holo
        /// speed.
        /// </summary>
        private List<GameObject> _distantCharacters;
        /// <summary>
        /// Objects from physical contacts. These drive the proximity effects and the halo re-fade
        /// after a normal activation.
        /// </summary>
        private List<GameObject> _nearbyCharacters;
        /// <summary>
        /// Cleared after a one-shot success, or by InstantActive in one-shot mode. While false,
        /// both enter callbacks do nothing.
        /// </summary>
        private bool _active;
        private float _initialButtonLightAlpha;

        /// <summary>
        /// Set from outside. While true, the proximity effects are not stopped even when nobody is
        /// touching.
        /// </summary>
        [HideInInspector] public bool IsInUse;
        private bool _isPlayingProximityEffects;

        #endregion

        #region unity functions

        private void Awake()
        {
            _soundEffects = GetComponent<SevenActivatorSoundEffects>();
            _distantCharacters = new List<GameObject>();
            _nearbyCharacters = new List<GameObject>();
        }

        private void Start()
        {
            _active = true;
            // Captured here so Reset and a failed one-shot can restore the button light. Calling
            // Reset before Start would use 0.
            _initialButtonLightAlpha = _buttonLight.color.a;
            IsInUse = false;
            _isPlayingProximityEffects = false;

            // A scale x that is positive faces the character side to the left, and a negative one
            // to the right. For example, with _characterOnTheLeft and a scale x of -2, it becomes
            // 2.
            if (_characterOnTheLeft && transform.localScale.x < 0)
            {
                transform.localScale = new Vector3(Mathf.Abs(transform.localScale.x), transform.localScale.y,
                    transform.localScale.z);
            }
            else if (!_characterOnTheLeft && transform.localScale.x > 0)
            {
                transform.localScale = new Vector3(-Mathf.Abs(transform.localScale.x), transform.localScale.y,
                    transform.localScale.z);
            }
        }
        #endregion

        #region other functions

        public void Activate(bool active, bool oneshot, CharacterStatus.CharacterTypes characterType)
        {
            if (oneshot)
            {
                ActivateOneShot(active, characterType);
            }
            else
            {
                ActivateNormal(active, characterType);
            }
        }

        /// <summary>
        /// Puts every animated part back to its rest pose and clears the state flags, so a used
        /// one-shot activator reacts to characters again.
        /// </summary>
        public void Reset()
        {
            _holoActivator.Reset();
            _halo.color = new Color(_halo.color.r, _halo.color.g, _halo.color.b, 0);
            _button.localPosition =
                new Vector3(_button.localPosition.x, 0, _button.localPosition.z);
            _spear.localPosition =
                new Vector3(_spear.localPosition.x, 0, _spear.localPosition.z);
            // The antenna rest angle here is always 90, whichever side the character is on.
            _antenna.localRotation = Quaternion.Euler(0, 0, 90);
            _backLight.color = new Color(_backLight.color.r, _backLight.color.g, _backLight.color.b, 0);
            _buttonLight.color = new Color(_buttonLight.color.r, _buttonLight.color.g, _buttonLight.color.b,
                _initialButtonLightAlpha);
            _fireLight.Stop();
            _active = true;
            IsInUse = false;
            _isPlayingProximityEffects = false;
        }

        public bool IsCharacterOnTheLeft()
        {
            return _characterOnTheLeft;
        }

        /// <summary>
        /// Stop proximity effect when no character is nearby
        /// </summary>
        private void Update()
        {
            // This catches the case that OnCollisionExit2D skips: the last character left while
            // IsInUse was true, and IsInUse was cleared later.
            if (IsInUse == false && _nearbyCharacters.Count == 0 && _isPlayingProximityEffects)
            {
                StopProximityEffects();
            }
        }

        /// <summary>
        /// Jumps straight to the activated look without tweens. The one-shot branch also leaves the
        /// activator pressed and inert, since the lists are emptied and _active is cleared.
        /// </summary>
        public void InstantActive(bool oneshot)
        {
            _backLight.color = new Color(_backLight.color.r, _backLight.color.g, _backLight.color.b, 1);
            _fireLight.Play();
            if (oneshot)
            {
                _button.localPosition =
                    new Vector3(_button.localPosition.x, _buttonActiveYPosition, _button.localPosition.z);
                _buttonLight.color = new Color(_buttonLight.color.r, _buttonLight.color.g, _buttonLight.color.b, 0);
                _spear.localPosition = new Vector3(_spear.localPosition.x, _spearActiveYPosition,
                    _spear.localPosition.z);
                _holoActivator.SwitchOffHolo();
                _active = false;
                _distantCharacters.Clear();
                _nearbyCharacters.Clear();
            }
            else
            {
                _holoActivator.Reset();
            }
        }

        private void ActivateOneShot(bool active, CharacterStatus.CharacterTypes characterType)
        {
            if (_activationSequence != null)
            {
                _activationSequence.Kill();
            }
            _activationSequence = DOTween.Sequence();
             // With the defaults, the halo and back light fade from 0 to 0.5 s. The button goes
             // down from 0.5 to 0.7 s while its light fades out by 0.8 s. The push particle and
             // holo callback fire at 0.5 s. Fire light and sparks start at 0.75 s, and the spear
             // drops from 0.65 to 1.15 s.
             _activationSequence.Insert(_buttonMovementDelay, _button.DOLocalMoveY(_buttonActiveYPosition, _buttonMovementTime));
             _activationSequence.Insert(_buttonMovementDelay, _buttonLight.DOFade(0, _buttonLightSwitchTime));
             _activationSequence.InsertCallback(_pushParticlesDelay, delegate { _pushParticles.Emit(1); });
             _activationSequence.Insert(_spearMovementDelay,
                 _spear.DOLocalMoveY(_spearActiveYPosition, _spearMovementTime).SetEase(_spearMovementCurve));
             // Only these two character types count as a valid press. Any other type takes the
             // error branch.
             if (characterType == CharacterStatus.CharacterTypes.Seven ||
                 characterType == CharacterStatus.CharacterTypes.I0b)
             {
                 _activationSequence.InsertCallback(_holoInDelay, delegate
                 {
                     _holoActivator.PlayPushEffects(true);
                     if (active)
                     {
                         _soundEffects.PlayActiveEvent();
                     }
                     else
                     {
                         _soundEffects.PlayInactiveEvent();
                     }
                     
                     InputDeviceManager.Instance.DeviceFXManager.StartVibrationPulse(InputStatus.VibrationPulseType.TinyFineImpact, 
                                                                   InputStatus.VibrationPriority.Mid, 1F);
                 });
                 
                 _activationSequence.Insert(0, _halo.DOFade(0, _haloSwitchTime));
                 // Random.Range on floats can return both ends, so with _probabilitySparks at 0.5
                 // the sparks play on about half of the presses.
                 if (Random.Range(0f, 1f) <= _probabilitySparks)
                 {
                     _activationSequence.InsertCallback(_sparksDelay, delegate { _sparks.Play(); });
                 }

                 _activationSequence.Insert(0, _backLight.DOFade(1, _backLightSwitchTime).SetEase(_backLightSwitchCurve));
                 _activationSequence.InsertCallback(_fireLightDelay, delegate { _fireLight.Play(); });
                 // Clearing _active here makes the one-shot final: enter callbacks stop adding
                 // characters until Reset.
                 _active = false;
             }
             else
             {
                 _activationSequence.Insert(_wrongCharacterLightDelay,
                     DOTween.To(() => _wrongCharacterLight.intensity, x => _wrongCharacterLight.intensity = x, 1, _wrongCharacterLightTimeFlash).SetLoops(2, LoopType.Yoyo));
                 _activationSequence.InsertCallback(_wrongCharacterLightDelay, delegate { _wrongCharacterParticles.Play(); _soundEffects.PlayErrorActivationEvent(); });
                 // A failed one-shot undoes the press once the spear would have arrived, at 0.65 +
                 // 0.5 = 1.15 s by default. The button, its light and the spear all return, and
                 // _active stays true.
                 _activationSequence.Insert(_spearMovementDelay + _spearMovementTime, _button.DOLocalMoveY(0, _buttonMovementTime));
                 _activationSequence.Insert(_spearMovementDelay + _spearMovementTime,
                     _buttonLight.DOFade(_initialButtonLightAlpha, _buttonLightSwitchTime));
                 _activationSequence.Insert(_spearMovementDelay + _spearMovementTime,
                     _spear.DOLocalMoveY(0, _spearMovementTime).SetEase(_spearMovementCurve));
             }
             
             _activationSequence.Play();
        }
        
        private void ActivateNormal(bool active, CharacterStatus.CharacterTypes characterType)
        {
            if (_activationSequence != null)
            {
                _activationSequence.Kill();
            }
            _activationSequence = DOTween.Sequence();
             _activationSequence.Insert(_buttonMovementDelay, _button.DOLocalMoveY(_buttonActiveYPosition, _buttonMovementTime));
             _activationSequence.InsertCallback(_pushParticlesDelay, delegate { _pushParticles.Emit(1); });
             // Two yoyo loops send the spear down and back up. By default it runs from 0.65 to
             // 1.65 s, so the press can be repeated.
             _activationSequence.Insert(_spearMovementDelay,
                 _spear.DOLocalMoveY(_spearActiveYPosition, _spearMovementTime).SetEase(_spearMovementCurve)
                     .SetLoops(2, LoopType.Yoyo));
             
             if (characterType == CharacterStatus.CharacterTypes.Seven ||
                 characterType == CharacterStatus.CharacterTypes.I0b)
             {
                 _activationSequence.Insert(0, _halo.DOFade(0, _haloSwitchTime));
                 
                 _activationSequence.InsertCallback(_holoInDelay, delegate
                 {
                     _holoActivator.PlayPushEffects(false);
                     if (active)
                     {
                         _soundEffects.PlayActiveEvent();
                     }
                     else
                     {
                         _soundEffects.PlayInactiveEvent();
                     }
                 });
                 
                 if (active)
                 {
                     _activationSequence.Insert(_backLightSwitchDelay,
                         _backLight.DOFade(1, _backLightSwitchTime).SetEase(_backLightSwitchCurve));
                     _activationSequence.InsertCallback(_fireLightDelay, delegate { _fireLight.Play(); });
                 }
                 else
                 {
                     _activationSequence.Insert(_backLightSwitchDelay,
                         _backLight.DOFade(0, _backLightSwitchTime).SetEase(_backLightSwitchCurve));
                     // This stop runs at once when the sequence is built, not at a point on the
                     // timeline.
                     _fireLight.Stop();
                 }

                 // Duration is taken before the button-return tween is added. With the defaults
                 // the spear yoyo ends last at 1.65 s, so the halo check runs when the press
                 // animation ends.
                 var duration = _activationSequence.Duration();
                 _activationSequence.InsertCallback(duration , delegate
                 {
                     // The halo is faded back in only if someone is still touching, since it was
                     // faded out at the start of the press.
                     if (_nearbyCharacters.Count > 0)
                     {
                         _halo.DOFade(_haloMaxAlpha / 255f, _haloSwitchTime);
                     }
                 });
             }
             else
             {
                 _activationSequence.Insert(_wrongCharacterLightDelay, DOTween.To(() => _wrongCharacterLight.intensity,
                     x => _wrongCharacterLight.intensity = x, 1, _wrongCharacterLightTimeFlash).SetLoops(2, LoopType.Yoyo));
                 _activationSequence.InsertCallback(_wrongCharacterLightDelay, delegate { _wrongCharacterParticles.Play(); _soundEffects.PlayErrorActivationEvent(); });
             }
             
             // The button comes back up when the spear reaches its lowest point, 1.15 s by
             // default, for both valid and wrong characters.
             _activationSequence.Insert(_spearMovementDelay + _spearMovementTime, _button.DOLocalMoveY(0, _buttonMovementTime));
             _activationSequence.Play();
        }

        private void PlayProximityEffects()
        {
            if (_proximitySequence != null)
            {
                _proximitySequence.Kill();
            }
            _proximitySequence = DOTween.Sequence();
            _proximitySequence.Insert(0,
                _antenna.transform.DORotate(Vector3.zero, _antennaMovementTime, RotateMode.Fast));
            for (int i = 0; i < _nearbyCharacters.Count; i++)
            {
                // The halo fades in only when a nearby object is on the playable-character layer.
                // Setting i to Count ends the loop after the first match, so at most one halo
                // tween is added.
                if (_nearbyCharacters[i].layer == GameLayersAndTags.L_PLAYABLE_CHARACTER)
                {
                    _proximitySequence.Insert(0,
                        _halo.DOFade(_haloMaxAlpha / 255f, _haloSwitchTime));
                    i = _nearbyCharacters.Count;
                }
            }

            _proximitySequence.Play();
            _holoActivator.GoOut();
            _isPlayingProximityEffects = true;
        }

        private void StopProximityEffects()
        {
            if (_proximitySequence != null)
            {
                _proximitySequence.Kill();
            }
            _proximitySequence = DOTween.Sequence();
            // The antenna rest angle follows the side: 90 for a character on the left, -90 for the
            // right.
            if (_characterOnTheLeft)
            {
                _proximitySequence.Insert(0,
                    _antenna.transform.DORotate(new Vector3(0, 0, 90), _antennaMovementTime, RotateMode.Fast));
            }
            else
            {
                _proximitySequence.Insert(0,
                    _antenna.transform.DORotate(new Vector3(0, 0, -90), _antennaMovementTime, RotateMode.Fast));
            }
            _proximitySequence.Insert(0,
                _halo.DOFade(0, _haloSwitchTime));
            _proximitySequence.Play();
            _holoActivator.GoFlat();
            _isPlayingProximityEffects = false;
        }

        private bool IsOnCamera()
        {
            // Viewport coordinates run from 0 to 1 across the camera view, so this is true when
            // the pivot is inside the screen rectangle. Depth is dropped by the Vector2
            // conversion.
            Vector2 position = CameraManager.Instance.CameraMain.WorldToViewportPoint(transform.position);
            return position.x >= 0 && position.x <= 1 && position.y >= 0 && position.y <= 1;
        }

        #endregion

        #region trigger/collision functions

        private void OnTriggerEnter2D(Collider2D other)
        {
            // The same layer-bit test as in the collision handlers. _active also gates entry, so a
            // finished one-shot ignores new characters.
            if (_characterLayerMask == (_characterLayerMask | (1 << other.gameObject.layer)) &&
                _active)
            {
                if (!_distantCharacters.Contains(other.gameObject))
                {
                    _distantCharacters.Add(other.gameObject);
                }

                // SpeedUp runs when the count becomes 1, which is the first character in range.
                // SlowDown runs when the count drops back to 0.
                if (_distantCharacters.Count == 1)
                {
                    _holoActivator.SpeedUp();
                }
            }
        }

        private void OnTriggerExit2D(Collider2D other)
        {
             if (_characterLayerMask == (_characterLayerMask | (1 << other.gameObject.layer)) &&
                _active)
            {
                _distantCharacters.Remove(other.gameObject);
                if (_distantCharacters.Count == 0)
                {
                    _holoActivator.SlowDown();
                }
            }
        }

        private void OnCollisionEnter2D(Collision2D other)
        {
            if (_characterLayerMask == (_characterLayerMask | (1 << other.gameObject.layer)) &&
                _active)
            {
                if (!_nearbyCharacters.Contains(other.gameObject))
                {
                    _nearbyCharacters.Add(other.gameObject);
                }
                // The proximity effects start only for the first contact and only if they are not
                // already running.
                if (_nearbyCharacters.Count == 1 && !_isPlayingProximityEffects)
                {
                    PlayProximityEffects();
                }
            }
        }

        private void OnCollisionExit2D(Collision2D other)
        {
            // Unlike the enter handler, this is not gated on _active, so contacts can still be
            // removed and the effects stopped after a one-shot.
            if (_characterLayerMask == (_characterLayerMask | (1 << other.gameObject.layer)))
            {
                _nearbyCharacters.Remove(other.gameObject);
                if (_nearbyCharacters.Count == 0 && !IsInUse && _isPlayingProximityEffects)
                {
                    StopProximityEffects();
                }
            }
        }
        
        #endregion
        
        #region editor function
        /// <summary>
        /// Unity calls this when inspector values change, so the flip from Start is visible while
        /// editing.
        /// </summary>
        private void OnValidate()
        {
            if (_characterOnTheLeft && transform.localScale.x < 0)
            {
                transform.localScale = new Vector3(Mathf.Abs(transform.localScale.x), transform.localScale.y,
                    transform.localScale.z);
            }
            else if (!_characterOnTheLeft && transform.localScale.x > 0)
            {
                transform.localScale = new Vector3(-Mathf.Abs(transform.localScale.x), transform.localScale.y,
                    transform.localScale.z);
            }
        }
        #endregion
        
        #region MMEvent
        
        protected void OnEnable()
        {
            // Registration is paired with OnDisable, so a disabled activator does not react to
            // explosions.
            EventRegister.MMEventStartListening<GameEvents.AlternativeFireExplosion>(this);
        }

        protected void OnDisable()
        {
            EventRegister.MMEventStopListening<GameEvents.AlternativeFireExplosion>(this);
        }
        
        public void OnMMEvent(GameEvents.AlternativeFireExplosion eventType)
        {
            if (IsOnCamera())
            {
                // Only on-screen activators react, each with its own roll. At 0.33, about a third
                // of the visible ones play the particles.
                if (Random.Range(0f, 1f) <= _explosionParticleProbability)
                {
                    _wrongCharacterParticles.Play();
                }
            }
        }
        
        #endregion
    }
}
