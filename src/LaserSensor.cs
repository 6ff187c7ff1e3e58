/*
 * Drives a laser that sweeps back and forth along a rail path and becomes lethal only while
 * characters inside its activation trigger are moving. The trigger callbacks add and remove
 * colliders in a detection dictionary. While the element is Active, Update calls CheckMovements
 * each frame in Play state. It turns the laser on, enabling the death collider and swapping
 * particle sets, when a tracked character moves, and resets the deactivation timer. When no
 * movement is seen for longer than _delayToDeactivation, the laser switches off again. Separately,
 * MoveLaser eases the laser between 0 and the path length, pausing at each end. SetupObjects sizes
 * colliders, rail effects, emitters and particles from the rail count and height; initialization,
 * reset and OnValidate all call it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelveRa.EvbeLia
{
    /// <summary>
    /// LaserSensor class that handles the laser functions.
    /// </summary>
    [RequireComponent(typeof(LaserSensorVisualEffects))]
    [RequireComponent(typeof(LaserSensorSFX))]
    public class LaserSensor : ActiveElement
    {
        [Header("General")]
        [Tooltip("Indicates if the bridge will open from left to right.")]
        [SerializeField] private bool _leftToRight = true;
        [Header("Laser settings")]
        [Tooltip("The character layers that is detected.")]
        [SerializeField] private LayerMask _characterLayerMask = default;
        [Tooltip("The laser will start at this percentage of path.")]
        [SerializeField, Range(0, 1)] private float _startAt = default;
        [Tooltip("The number of laser rails.")]
        [Range(1, 100)] [SerializeField] private int _numberRails = 10;
        [Tooltip("The height of the laser.")]
        [Range(0, 30)] [SerializeField] private float _height = 5f;
        [Tooltip("The activation collider width will be equal the lenght of the path plus this value.")]
        [Range(0, 100)] [SerializeField] private float _oversizeActivationCollider = 1f;

        [Space]
        [Tooltip("The laser object.")]
        [SerializeField] private Transform _laser = default;
        [Tooltip("The sprite of a rail.")]
        [SerializeField] private Renderer _railSample = default;
        [Tooltip("The holo sprite of the rail (it will be rescaled to fit the lenght of the path).")]
        [SerializeField] private Transform _topRailEffect = default;
        [Tooltip("The noen sprite of the rail (it will be rescaled to fit the lenght of the path).")]
        [SerializeField] private Transform _bottomRailEffect = default;
        [Tooltip("The particle systems shape height of the laser will be equal to the laser height plus this value.")]
        [SerializeField] private float _offsetYParticles = default;

        [Tooltip("The laser collider that kills the characters.")]
        [SerializeField] private BoxCollider2D _deathCollider = default;
        [Tooltip("The laser collider that detects the characters.")]
        [SerializeField] private BoxCollider2D _activationCollider = default;
        [Tooltip("The game object of the top emitter.")]
        [SerializeField] private GameObject _topEmitter = default;
        [Tooltip("The game object of the bottom emitter.")]
        [SerializeField] private GameObject _bottomEmitter = default;
        [Header("Laser visual objects")]
        [Tooltip("The particles systems of the laser when it is active.")]
        [SerializeField] private List<ParticleSystem> _laserActivatedParticles = new List<ParticleSystem>();
        [Tooltip("The particles systems of the laser when it is not active.")]
        [SerializeField] private List<ParticleSystem> _laserDeactivatedParticles = new List<ParticleSystem>();

        [Header("Movement")]
        [Tooltip("The laser speed.")]
        [SerializeField, Range(0.05f, 10)] private float _speed = 0.5f;
        [Tooltip("The acceleration and deceleration curve of the laser speed.")]
        [SerializeField] private AnimationCurve _movementCurve = new AnimationCurve();
        [Tooltip("The distance from the start/destination point in which the laser accelerates/decelerates.")]
        [SerializeField] private float _easeDistance = 1f;
        [Tooltip("The time before the laser restart to move.")]
        [SerializeField] private float _delayOnRestart = 2f;
        [Tooltip("The delay from the last movement and the laser deactivation.")]
        [SerializeField] private float _delayToDeactivation = 0.5f;

        /// <summary>
        /// Time since movement was last seen while the laser is on. It is reset to 0 by every
        /// detected movement and compared with _delayToDeactivation in Update.
        /// </summary>
        private float _timerDeactivation;
        /// <summary>
        /// Time spent paused at an endpoint. The laser moves only once this exceeds
        /// _delayOnRestart.
        /// </summary>
        private float _timerDelayRestart;
        private bool _laserActive = false;
        /// <summary>
        /// Signed speed: its sign is the current direction along X, and its magnitude never drops
        /// below _MIN_SPEED.
        /// </summary>
        private float _actualSpeed;
        /// <summary>
        /// Path length set by SetupObjects. The laser travels between local X 0 and +_lenght, or 0
        /// and -_lenght when moving right to left.
        /// </summary>
        private float _lenght;
        private Character _currentCharacter;
        private CharacterInputController _characterInputController;
        private LaserSensorVisualEffects _laserVfx;
        private LaserSensorSFX _sfx;
        /// <summary>
        /// Tracked colliders with the position stored when they were last added or seen moving.
        /// </summary>
        private Dictionary<Collider2D, Vector3?> _characterDetected;
        /// <summary>
        /// Per-frame changes to _characterDetected, collected during CheckMovements. A null value
        /// means the collider must be removed; any other value replaces its stored position.
        /// </summary>
        private Dictionary<Collider2D, Vector3?> _characterDetectedUpdate;
        /// <summary>
        /// Lower bound added to every computed speed, so the laser never stalls even where the
        /// movement curve evaluates to 0; it is also reused as the gizmo sphere radius.
        /// </summary>
        private const float _MIN_SPEED = 0.05f;

        protected override void Initialization()
        {
            base.Initialization();

            _laserVfx = GetComponent<LaserSensorVisualEffects>();
            _sfx = GetComponent<LaserSensorSFX>();
            _characterDetected = new Dictionary<Collider2D, Vector3?>();
            _characterDetectedUpdate = new Dictionary<Collider2D, Vector3?>();
        }
        
        protected override void LateInitialization()
        {
            base.LateInitialization();

            SetupObjects();
            _topRailEffect.gameObject.SetActive(false);
            _bottomRailEffect.gameObject.SetActive(false);
            _laserActive = false;
            // The initial sign follows the sweep direction, so the first move heads away from the
            // start point.
            _actualSpeed = _leftToRight ? _MIN_SPEED : -_MIN_SPEED;
            // Starting the timer at _delayOnRestart, rather than 0, skips the full endpoint pause:
            // movement begins on the second MoveLaser call.
            _timerDelayRestart = _delayOnRestart;
            _timerDeactivation = 0f;
            DeactivateLaser();
        }

        protected override void ResetElement()
        {
            base.ResetElement();

            SetupObjects();
            _laserActive = false;
            _actualSpeed = _leftToRight ? _MIN_SPEED : -_MIN_SPEED;
            _timerDelayRestart = _delayOnRestart;
            _timerDeactivation = 0f;
            DeactivateLaser();
        }

        private void Update()
        {
            // Outside Play state, neither timers nor movement advance, so the laser freezes in
            // place.
            if (GameManager.Instance.GameState.CurrentState != GameStatus.GameStates.Play) { return; }

            if(_laserActive)
            {
                // The deactivation check runs before CheckMovements. A character still moving this
                // frame resets the timer just afterwards, but only once the laser has already been
                // switched off if the delay was exceeded.
                _timerDeactivation += Time.deltaTime;

                if(_timerDeactivation > _delayToDeactivation)
                {
                    DeactivateLaser();
                }
            }

            if(Active)
            {
                CheckMovements();
                MoveLaser();
            }
        }

        private void CheckMovements()
        {
            // Changes are gathered in a second dictionary and applied after the loop, so
            // _characterDetected is not modified while its keys are being enumerated.
            _characterDetectedUpdate.Clear();

            foreach (Collider2D collider in _characterDetected.Keys)
            {
                // A collider touching the death collider is queued for removal and triggers the
                // death effects. It is skipped for the rest of the checks, so it cannot reactivate
                // the laser this frame.
                if(collider.IsTouching(_deathCollider))
                {
                    _characterDetectedUpdate.Add(collider, null);
                    _laserVfx.PlayDeathEffects();
                    continue;
                }

                // Drone case: a flying, idle or flipping drone counts as moving only when its
                // movement input is non-zero. An idle drone with zero input falls through to the
                // general check below, which also ignores it.
                if(collider.TryGetComponent(out _currentCharacter) && _currentCharacter.GetCharacterType() == CharacterStatus.CharacterTypes.Drone)
                {
                    if(_currentCharacter.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Flying || _currentCharacter.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Idle
                        || _currentCharacter.IsFlipping())
                    {
                        if(_currentCharacter.TryGetComponent(out _characterInputController))
                        {
                            if(_characterInputController.MovementInput.magnitude != 0)
                            {
                                if (!_laserActive)
                                {
                                    ActivateLaser();
                                }

                                _timerDeactivation = 0f;
                                // Storing a non-null position keeps the collider tracked and marks
                                // it as seen moving this frame.
                                _characterDetectedUpdate.Add(collider, collider.transform.position);

                                continue;
                            }
                        }
                    }
                }

                // General case: any non-idle or flipping character counts as moving, except while
                // ledge hanging, preparing to hide or hiding. A character that matches none of
                // these is left tracked with no update.
                if (collider.TryGetComponent(out _currentCharacter))
                {
                    if (_currentCharacter.CharacterActionState.CurrentState != CharacterStatus.CharacterActionStates.Idle || _currentCharacter.IsFlipping())
                    {
                        if (_currentCharacter.CharacterActionState.CurrentState != CharacterStatus.CharacterActionStates.LedgeHanging && _currentCharacter.CharacterActionState.CurrentState != CharacterStatus.CharacterActionStates.Hiding
                            && _currentCharacter.CharacterActionState.CurrentState != CharacterStatus.CharacterActionStates.PrepareHiding)
                        {
                            // A flying drone with no movement input is not treated as moving, even
                            // though its state is not idle.
                            if(_currentCharacter.GetCharacterType() == CharacterStatus.CharacterTypes.Drone && _currentCharacter.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Flying)
                            {
                                if(_currentCharacter.TryGetComponent(out _characterInputController))
                                {
                                    if(_characterInputController.MovementInput.magnitude == 0)
                                    {
                                        continue;
                                    }
                                }
                            }

                            if (!_laserActive)
                            {
                                ActivateLaser();
                            }

                            _timerDeactivation = 0f;
                            _characterDetectedUpdate.Add(collider, collider.transform.position);
                        }
                    }
                }
            }

            // Applies the queued changes. Null entries drop the collider; other entries overwrite
            // or add its stored position.
            foreach (Collider2D collider in _characterDetectedUpdate.Keys)
            {
                if(_characterDetectedUpdate[collider] == null)
                {
                    _characterDetected.Remove(collider);
                    continue;
                }

                _characterDetected[collider] = _characterDetectedUpdate[collider];
            }
        }

        private void MoveLaser()
        {
            // With one rail the path length is 0, so the laser stays at its start.
            if (_numberRails == 1) { return; }

            if (_leftToRight)
            {
                // Reaching the far end while moving forward reverses to the minimum backward speed
                // and restarts the pause timer. Reaching 0 while moving backward does the mirror
                // case.
                if (_laser.localPosition.x >= _lenght && _actualSpeed > 0)
                {
                    _actualSpeed = -_MIN_SPEED;
                    _timerDelayRestart = 0f;
                }
                else if (_laser.localPosition.x <= 0 && _actualSpeed < 0)
                {
                    _actualSpeed = _MIN_SPEED;
                    _timerDelayRestart = 0f;
                }                
                else if (_laser.localPosition.x <= _easeDistance)
                {
                    // Within _easeDistance of the start, speed follows the curve at the fraction
                    // of that distance covered. For example, with _easeDistance 1 at X 0.5, a
                    // curve value of 0.3 gives a magnitude of 0.35. The sign keeps the current
                    // direction.
                    _actualSpeed = Mathf.Sign(_actualSpeed) * (_movementCurve.Evaluate(_laser.localPosition.x / _easeDistance) + _MIN_SPEED);
                }
                else if (_lenght - _laser.localPosition.x <= _easeDistance)
                {
                    // The same easing near the far end, using the remaining distance to _lenght as
                    // the curve input.
                    _actualSpeed = Mathf.Sign(_actualSpeed) * (_movementCurve.Evaluate((_lenght - _laser.localPosition.x) / _easeDistance) + _MIN_SPEED);
                }
                else if(Mathf.Abs(_actualSpeed) != _speed + _MIN_SPEED)
                {
                    // Mid-path, the magnitude is set to _speed plus _MIN_SPEED, and only when it
                    // differs.
                    _actualSpeed = Mathf.Sign(_actualSpeed) * (_speed + _MIN_SPEED);
                }
            }
            else
            {
                // Mirror of the left-to-right rules with negative positions: the path runs from 0
                // down to -_lenght, and dividing by -_easeDistance keeps the curve input positive.
                if (_laser.localPosition.x <= -_lenght && _actualSpeed < 0)
                {
                    _actualSpeed = _MIN_SPEED;
                    _timerDelayRestart = 0f;
                }
                else if (_laser.localPosition.x >= 0 && _actualSpeed > 0)
                {
                    _actualSpeed = -_MIN_SPEED;
                    _timerDelayRestart = 0f;
                }
                else if (_laser.localPosition.x >= -_easeDistance)
                {
                    _actualSpeed = Mathf.Sign(_actualSpeed) * (_movementCurve.Evaluate(_laser.localPosition.x / -_easeDistance) + _MIN_SPEED);
                }
                else if (-_lenght - _laser.localPosition.x >= -_easeDistance)
                {
                    _actualSpeed = Mathf.Sign(_actualSpeed) * (_movementCurve.Evaluate((-_lenght - _laser.localPosition.x) / -_easeDistance) + _MIN_SPEED);
                }
                else if (Mathf.Abs(_actualSpeed) != _speed)
                {
                    _actualSpeed = Mathf.Sign(_actualSpeed) * (_speed + _MIN_SPEED);
                }
            }

            // Movement happens only after the endpoint pause has elapsed. While paused, the moving
            // sound is stopped and the timer advances instead.
            if (_timerDelayRestart > _delayOnRestart)
            {
                _laser.localPosition += Vector3.right * _actualSpeed * Time.deltaTime;
                _sfx.PlayMovingEvent();
            }
            else
            {
                _timerDelayRestart += Time.deltaTime;
                _sfx.StopMovingEvent();
            }
        }

        private void SetupObjects()
        {
            // The path spans the distance between the first and last rail. For example, 10 rails
            // each 0.5 wide give a length of 4.5.
            _lenght = (_numberRails - 1) * _railSample.bounds.size.x;
            // The trigger covers the whole path plus the oversize margin; with the example above
            // and a margin of 1, it is 5.5 wide and centred by the offset below.
            _activationCollider.size = new Vector2(_lenght + _oversizeActivationCollider, _height);
            _deathCollider.size = new Vector2(_deathCollider.size.x, _height);

            // The rail effects are scaled in X by the rail count and centred over the path, above
            // and below the laser at half its height.
            _topRailEffect.localScale = new Vector3(_numberRails, _topRailEffect.localScale.y, _topRailEffect.localScale.z);
            _bottomRailEffect.localScale = new Vector3(_numberRails, _bottomRailEffect.localScale.y, _bottomRailEffect.localScale.z);

            if (_leftToRight)
            {
                // The laser is placed at _startAt of the path from this object, to the right or to
                // the left depending on the sweep direction.
                _laser.position = transform.position + Vector3.right * _lenght * _startAt;
                _activationCollider.offset = new Vector2(_lenght / 2, 0);
                _topRailEffect.localPosition = new Vector3(_lenght / 2, _height / 2);
                _bottomRailEffect.localPosition = new Vector3(_lenght / 2, -_height / 2);
            }
            else
            {
                _laser.position = transform.position + Vector3.left * _lenght * _startAt;
                _activationCollider.offset = new Vector2(-_lenght / 2, 0);
                _topRailEffect.localPosition = new Vector3(-_lenght / 2, _height / 2);
                _bottomRailEffect.localPosition = new Vector3(-_lenght / 2, -_height / 2);
            }

            _topEmitter.transform.localPosition = new Vector2(_topEmitter.transform.localPosition.x, _height / 2);
            // The bottom emitter takes the top emitter's X, so both stay vertically aligned at the
            // two ends of the laser.
            _bottomEmitter.transform.localPosition = new Vector2(_topEmitter.transform.localPosition.x, -_height / 2);

            foreach (ParticleSystem particle in _laserActivatedParticles)
            {
                ParticleSystem.ShapeModule particleShape = particle.shape;
                // Particle shapes span the laser height plus _offsetYParticles. All systems are
                // stopped here, and ActivateLaser or DeactivateLaser picks which set plays.
                particleShape.scale = new Vector3(particleShape.scale.x, _height + _offsetYParticles, particleShape.scale.z);
                particle.Stop();
            }

            foreach (ParticleSystem particle in _laserDeactivatedParticles)
            {
                ParticleSystem.ShapeModule particleShape = particle.shape;
                particleShape.scale = new Vector3(particleShape.scale.x, _height + _offsetYParticles, particleShape.scale.z);
                particle.Stop();
            }
        }

        /// <summary>
        /// Turns the lethal state on: the death collider is enabled, the active sound plays, and
        /// the active particles replace the inactive ones.
        /// </summary>
        private void ActivateLaser()
        {
            _laserActive = true;
            _deathCollider.enabled = true;
            _sfx.PlayActiveEvent();

            foreach (ParticleSystem particle in _laserActivatedParticles)
            {
                particle.Play();
            }

            foreach (ParticleSystem particle in _laserDeactivatedParticles)
            {
                particle.Stop();
            }
        }

        /// <summary>
        /// Reverses ActivateLaser: the death collider is disabled, the active sound stops, and the
        /// inactive particles play.
        /// </summary>
        private void DeactivateLaser()
        {
            _laserActive = false;
            _deathCollider.enabled = false;
            _sfx.StopActiveEvent();

            foreach (ParticleSystem particle in _laserActivatedParticles)
            {
                particle.Stop();
            }

            foreach (ParticleSystem particle in _laserDeactivatedParticles)
            {
                particle.Play();
            }
        }

        /// <summary>
        /// Both public Switch overloads ignore the activator and run the same toggle.
        /// </summary>
        public override void Switch(ActiveElement activator)
        {
            Switch();
        }

        public override void Switch(InteractiveElement activator)
        {
            Switch();
        }

        protected override void Switch()
        {
            base.Switch();
            // Tracked colliders are cleared on every toggle, so detections from before the switch
            // are not carried over.
            _characterDetected.Clear();

            if (Active)
            {
                // The activation trigger is enabled only while Active, which stops new detections
                // while the element is off.
                _activationCollider.enabled = true;
                _laserVfx.TurnOnLaser();

            }
            else
            {
                _activationCollider.enabled = false;
                _laserVfx.TurnOffLaser();
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // The laser always starts harmless when the component is enabled.
            DeactivateLaser();
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            // The bit test passes only when the collider's layer is in _characterLayerMask. A
            // collider already tracked is not added again, so repeated enter events cannot add a
            // duplicate key.
            if((_characterLayerMask & (1 << other.gameObject.layer)) == (1 << other.gameObject.layer) && !_characterDetected.ContainsKey(other))
            {
                _characterDetected.Add(other, other.transform.position);

                // Entering while Active switches the laser on at once, even before any movement
                // check, and restarts the deactivation delay.
                if (Active)
                {
                    _timerDeactivation = 0f;

                    if (!_laserActive)
                    {
                        ActivateLaser();
                    }
                }
            }
        }

        private void OnTriggerExit2D(Collider2D other)
        {
            if((_characterLayerMask & (1 << other.gameObject.layer)) == (1 << other.gameObject.layer))
            {
                // Removing an untracked collider is harmless, since Dictionary.Remove just returns
                // false.
                _characterDetected.Remove(other);
            }
        }

        private void OnValidate()
        {
            // Running SetupObjects on every inspector change keeps colliders, effects and _lenght
            // in step with the settings, which the gizmos below rely on.
            SetupObjects();
        }

        private void OnDrawGizmos()
        {
            Gizmos.color = Color.cyan;
            // A sphere marks the path start; with more than one rail, a second sphere marks the
            // end.
            Gizmos.DrawSphere(transform.position, _MIN_SPEED);

            if (_leftToRight)
            {
                if(_numberRails > 1)
                {
                    Gizmos.DrawSphere(transform.position + Vector3.right * _lenght, _MIN_SPEED);
                    // The lines trace the laser edges at half the height and the rail edges at
                    // half of the height plus the rail sample height.
                    Gizmos.DrawLine(transform.position + Vector3.up * (_height / 2), transform.position + Vector3.right * _lenght + Vector3.up * (_height / 2));
                    Gizmos.DrawLine(transform.position + Vector3.up * (_height + _railSample.bounds.size.y) / 2, transform.position + Vector3.right * _lenght + Vector3.up * (_height + _railSample.bounds.size.y) / 2);
                    Gizmos.DrawLine(transform.position + Vector3.down * (_height / 2), transform.position + Vector3.right * _lenght + Vector3.down * (_height / 2));
                    Gizmos.DrawLine(transform.position + Vector3.down * (_height + _railSample.bounds.size.y) / 2, transform.position + Vector3.right * _lenght + Vector3.down * (_height + _railSample.bounds.size.y) / 2);
                }
                else
                {
                    // With one rail there is no path, so only short rail-edge lines from one unit
                    // left to one unit right are drawn.
                    Gizmos.DrawLine(transform.position + Vector3.left + Vector3.up * (_height + _railSample.bounds.size.y) / 2, transform.position + Vector3.right + Vector3.up * (_height + _railSample.bounds.size.y) / 2);
                    Gizmos.DrawLine(transform.position + Vector3.left + Vector3.down * (_height + _railSample.bounds.size.y) / 2, transform.position + Vector3.right + Vector3.down * (_height + _railSample.bounds.size.y) / 2);
                }
                
                // The three lines form an arrow pointing in the sweep direction.
                Gizmos.DrawLine(transform.position + new Vector3(0, 0.5f, 0), transform.position + new Vector3(0.5f, 0.5f, 0));
                Gizmos.DrawLine(transform.position + new Vector3(0.25f, 0.75f, 0), transform.position + new Vector3(0.5f, 0.5f, 0));
                Gizmos.DrawLine(transform.position + new Vector3(0.25f, 0.25f, 0), transform.position + new Vector3(0.5f, 0.5f, 0));
            }
            else
            {
                if (_numberRails > 1)
                {
                    Gizmos.DrawSphere(transform.position + Vector3.left * _lenght, _MIN_SPEED);
                    Gizmos.DrawLine(transform.position + Vector3.up * (_height / 2), transform.position + Vector3.left * _lenght + Vector3.up * (_height / 2));
                    Gizmos.DrawLine(transform.position + Vector3.up * (_height + _railSample.bounds.size.y) / 2, transform.position + Vector3.left * _lenght + Vector3.up * (_height + _railSample.bounds.size.y) / 2);
                    Gizmos.DrawLine(transform.position + Vector3.down * (_height / 2), transform.position + Vector3.left * _lenght + Vector3.down * (_height / 2));
                    Gizmos.DrawLine(transform.position + Vector3.down * (_height + _railSample.bounds.size.y) / 2, transform.position + Vector3.left * _lenght + Vector3.down * (_height + _railSample.bounds.size.y) / 2);
                }
                else
                {
                    Gizmos.DrawLine(transform.position + Vector3.left + Vector3.up * (_height + _railSample.bounds.size.y) / 2, transform.position + Vector3.right + Vector3.up * (_height + _railSample.bounds.size.y) / 2);
                    Gizmos.DrawLine(transform.position + Vector3.left + Vector3.down * (_height + _railSample.bounds.size.y) / 2, transform.position + Vector3.right + Vector3.down * (_height + _railSample.bounds.size.y) / 2);
                }

                // The same arrow, mirrored to point left.
                Gizmos.DrawLine(transform.position + new Vector3(0, 0.5f, 0), transform.position + new Vector3(-0.5f, 0.5f, 0));
                Gizmos.DrawLine(transform.position + new Vector3(-0.25f, 0.75f, 0), transform.position + new Vector3(-0.5f, 0.5f, 0));
                Gizmos.DrawLine(transform.position + new Vector3(-0.25f, 0.25f, 0), transform.position + new Vector3(-0.5f, 0.5f, 0));
            }
        }
    }
}
