/*
 * Turns this object so that its local x axis points at the player. When configured as an
 * activator, it also calls Switch on the attached elements once the player is within an allowed
 * angle. One coroutine updates the rotation every frame, optionally only while the collider is on
 * camera. A second coroutine, started only for activators, polls the angle every 0.2 seconds.
 * Activation and deactivation use DOTween tweens targeted at this component, so DOTween.Kill(this)
 * cancels any in-flight light transition before a new one starts. ResetElement and the load-game
 * handler restore the light's look to match the base Active flag.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Experimental.Rendering.Universal;
using DG.Tweening;
using SelveRa.EvbeLia;

namespace SelveRa.EvbeLia
{
    [RequireComponent(typeof(Collider2D))]
    public class FollowingRotatingLight : ActiveElement
    {
        [Header("Object properties")]
        [SerializeField]
        private bool _rotateOnlyWhenVisible = true;

        [SerializeField]
        private float _speed = 10;

        [SerializeField]
        private bool _limitAngle = false;

        /// <summary>
        /// Limits are compared with Atan2 output in degrees, which lies between -180 and 180, so a
        /// max above 180 never excludes anything. Both bounds are exclusive.
        /// </summary>
        [SerializeField]
        private float _maxAngle = 360;

        [SerializeField]
        private float _minAngle = 0;

        [SerializeField]
        private Color _inactiveColor = Color.white;
        [SerializeField]
        private Color _queryingColor = Color.yellow;
        [SerializeField]
        private Color _activeColor = Color.green;
        /// <summary>
        /// Seconds between the querying phase and the switch. It is also the wait before switching
        /// back on deactivation.
        /// </summary>
        [Range(0.5f, 5f)]
        [SerializeField]
        private float _activationDelay = 0.5f;

        [Header("Light properties")]
        [SerializeField]
        private bool _isActivator = false;
        [SerializeField]
        private bool _oneWay = false;
        [SerializeField]
        private Light2D _light;

        [Header("Sounds")]
        [FMODUnity.EventRef]
        public string _startSound = "";
        [FMODUnity.EventRef]
        public string _activationSound = "";

        private Collider2D _collider;
        /// <summary>
        /// Z rotation captured at initialization. The light turns back to it when the player is
        /// outside the limits.
        /// </summary>
        private float _startingAngle;

        private Vector3 _vectorToTarget;
        private float _angle;

        private bool _underLight = false;
        private bool _isActive = false;

        private Quaternion _targetRotation;

        private Coroutine _movingLightCoroutine;
        private Coroutine _activatingLightCoroutine;

        private Tween _activationTween = null;

        protected override void Initialization()
        {
            base.Initialization();
            _collider = GetComponent<Collider2D>();
            _startingAngle = transform.eulerAngles.z;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // Rotation runs for every instance, but the activation poll runs only for activators.
            _movingLightCoroutine = StartCoroutine(RotateObjectCoroutine());
            if (_isActivator)
            {
                _activatingLightCoroutine = StartCoroutine(ActivateWhenUnderLightCoroutine());
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            if (_movingLightCoroutine != null)
            {
                StopCoroutine(_movingLightCoroutine);
            }
        }

        protected override void ResetElement()
        {
            base.ResetElement();

            // Only inactive lights are reset to the dim inactive look. An active light keeps its
            // colour and intensity.
            if (!Active)
            {
                _light.color = _inactiveColor;
                _light.intensity = 0.5f;
            }
        }

        private IEnumerator RotateObjectCoroutine()
        {
            WaitForEndOfFrame w = new WaitForEndOfFrame();
            while (true)
            {
                if (_rotateOnlyWhenVisible)
                {
                    // With _rotateOnlyWhenVisible set, off-screen lights keep their last rotation.
                    if (IsOnCamera())
                    {
                        RotateObjectTowardTarget();
                    }
                }
                else
                {
                    RotateObjectTowardTarget();
                }
                yield return w;
            }
        }

        private IEnumerator ActivateWhenUnderLightCoroutine()
        {
            // Activation is polled five times a second rather than every frame.
            WaitForSeconds w = new WaitForSeconds(0.2f);
            while (true)
            {
                CheckActivation();
                yield return w;
            }
        }

        private IEnumerator DelayedDeactivation()
        {
            // Waits _activationDelay, then calls Switch on every attached element, so the switch
            // back comes after the same delay as the switch on.
            WaitForSeconds w = new WaitForSeconds(_activationDelay);

            yield return w;
            foreach (ActiveElement element in AttachedElements)
            {
                element.Switch(this);
            }
        }

        private void RotateObjectTowardTarget()
        {
            if (LevelManager.Instance.PlayerInstance != null)
            {
                _vectorToTarget = LevelManager.Instance.PlayerInstance.transform.position - transform.position;
                // Angle from this object to the player in degrees. For example, a player straight
                // above gives 90 and straight below gives -90.
                _angle = Mathf.Atan2(_vectorToTarget.y, _vectorToTarget.x) * Mathf.Rad2Deg;
                if ((_limitAngle && _minAngle < _angle && _maxAngle > _angle) || !_limitAngle)
                {
                    _targetRotation = Quaternion.AngleAxis(_angle, Vector3.forward);
                    // Slerp by Time.deltaTime * _speed covers a fraction of the remaining turn
                    // each frame, so the light eases in. With speed 10 and 0.016 s frames, that is
                    // 16% of the gap. A factor of 1 or more jumps straight to the target.
                    transform.rotation = Quaternion.Slerp(transform.rotation, _targetRotation, Time.deltaTime * _speed);
                }
                else if (_limitAngle)
                {
                    // Example with limits 0 and 180: a player below the light at -90 is out of
                    // range, so the light turns back to its starting angle.
                    if (_minAngle >= _angle || _maxAngle <= _angle)
                    {
                        _targetRotation = Quaternion.AngleAxis(_startingAngle, Vector3.forward);
                        transform.rotation = Quaternion.Slerp(transform.rotation, _targetRotation, Time.deltaTime * _speed);
                    }
                }
            }
        }

        private void CheckActivation()
        {
            if (LevelManager.Instance.PlayerInstance != null)
            {
                _vectorToTarget = LevelManager.Instance.PlayerInstance.transform.position - transform.position;
                _angle = Mathf.Atan2(_vectorToTarget.y, _vectorToTarget.x) * Mathf.Rad2Deg;
                // Activation requires Active to be false. Without angle limits, any player
                // position qualifies.
                if ((_limitAngle && !Active && _minAngle < _angle && _maxAngle > _angle) || (!_limitAngle && !Active))
                {
                    Active = true;
                    DOTween.Kill(this);
                    FMODUnity.RuntimeManager.PlayOneShotAttached(_startSound, gameObject);
                    // Phase one: over 0.2 s the light turns to the querying colour at full
                    // intensity.
                    DOTween.To(() => _light.color, x => _light.color = x, _queryingColor, 0.2f).SetTarget(this);
                    DOTween.To(() => _light.intensity, x => _light.intensity = x, 1.0f, 0.2f).SetTarget(this);
                    // Phase two starts after _activationDelay. Colour goes to active and intensity
                    // to zero over 0.2 s. Only when the colour tween completes are the attached
                    // elements switched and the sound played, which is 0.7 s after detection with
                    // the default 0.5 s delay. The tween is kept so that deactivation can tell
                    // whether the switch already happened.
                    _activationTween = DOTween.To(() => _light.color, x => _light.color = x, _activeColor, 0.2f).SetTarget(this).SetDelay(_activationDelay).OnComplete(() => {
                        foreach (ActiveElement element in AttachedElements)
                        {
                            element.Switch(this);
                        }
                        FMODUnity.RuntimeManager.PlayOneShotAttached(_activationSound, gameObject);
                    });
                    DOTween.To(() => _light.intensity, x => _light.intensity = x, 0, 0.2f).SetTarget(this).SetDelay(_activationDelay);
                }
                else if (_limitAngle && (_minAngle >= _angle || _maxAngle <= _angle))
                {
                    if (Active && !_oneWay)
                    {
                        Active = false;
                        // A pending activation has not switched the elements yet, so there is
                        // nothing to switch back.
                        bool switched = !_activationTween.IsActive();
                        // Killing here also cancels a pending phase two, so its switch never
                        // fires. The switch back, when needed, goes through DelayedDeactivation
                        // rather than happening at once.
                        DOTween.Kill(this);
                        DOTween.To(() => _light.color, x => _light.color = x, _inactiveColor, 0.2f).SetTarget(this);
                        DOTween.To(() => _light.intensity, x => _light.intensity = x, 0.5f, 0.2f).SetTarget(this);
                        if (switched) StartCoroutine(DelayedDeactivation());
                    }
                }
            }
        }

        private bool IsOnCamera()
        {
            // Tests the collider's bounds against the frustum planes stored by the camera manager.
            return GeometryUtility.TestPlanesAABB(CameraManager.Instance.StoredCameraInfo.Planes, _collider.bounds);
        }

        public override void OnMMEvent(GameEvents.LoadGame eventType)
        {
            base.OnMMEvent(eventType);
            // After a load, an active light is shown in its finished state: active colour and zero
            // intensity, matching the end of phase two.
            if (Active)
            {
                _light.color = _activeColor;
                _light.intensity = 0;
            }
        }
    }
}
