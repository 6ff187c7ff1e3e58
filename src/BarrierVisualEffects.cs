/*
 * Drives the barrier's visuals with DOTween fades and coroutines. A main light fades on or off
 * while the BoxCollider2D is switched with it, and container lights fade together. A glow pulse
 * and a flash point light loop their alpha, two particle systems play for a movement, and a roller
 * sprite turns in step with the barrier's travel. The stored tweens are killed before a
 * replacement starts, and container lights are cleared with DOKill, so an earlier fade never keeps
 * running on the same renderer.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace SelveRa.EvbeLia
{
    /// <summary>
    /// Guarantees that Awake finds a BoxCollider2D to switch along with the light.
    /// </summary>
    [RequireComponent(typeof(BoxCollider2D))]
    public class BarrierVisualEffects : MonoBehaviour
    {
        /// <summary>
        /// Shared by SwitchOn and SwitchOff, so the on and off fades take the same time and use the
        /// same curve.
        /// </summary>
        [Header("Main light")]
        [SerializeField]
        [Tooltip("The duration of switching on/off effect of the light.")]
        private float _switchTime = 0.5f;
        [SerializeField]
        [Tooltip("The curve used for the switching on/off effect of the light.")]
        private AnimationCurve _switchCurve = new AnimationCurve();
        [SerializeField]
        [Tooltip("The main light.")]
        private SpriteRenderer _light;
        [Header("Flash point light")]
        [SerializeField]
        [Tooltip("The flash point light.")]
        private SpriteRenderer _flashPointLight;
        [Header("Roller light")]
        [SerializeField]
        private GameObject _rollerLight;

        /// <summary>
        /// These values are target alpha values for DOFade; DoGlow picks one depending on whether
        /// the light is fully off.
        /// </summary>
        [Header("Glow effect")]
        [SerializeField]
        [Min(0)]
        [Tooltip("The minimum intensity of the barrier light during the glow.")]
        private float _minGlowIntensity = 0.75f;
        [SerializeField]
        [Min(0)]
        [Tooltip("The maximum intensity of the barrier light during the glow.")]
        private float _maxGlowIntensity = 1.2f;
        /// <summary>
        /// Inverse of one glow leg in seconds: 0.5 gives 2-second fades.
        /// </summary>
        [SerializeField]
        [Min(0)]
        [Tooltip("The ratio of of the glow effects.")]
        private float _glowRatio = 0.3f;
        [SerializeField]
        [Tooltip("The list of containers lights.")]
        private List<SpriteRenderer> _containerLights = new List<SpriteRenderer>();
        [SerializeField]
        [Min(0.0f)]
        [Tooltip("The time to switch on/off the container lights.")]
        private float _timeSwitchContainerLights = 0.3f;

        [Header("Particle systems")]
        [SerializeField]
        [Tooltip("The particle system after the click movement of barrier.")]
        private ParticleSystem _bottomParticleSystem;
        [SerializeField]
        [Tooltip("The dust particle system during the movement.")]
        private ParticleSystem _dustParticleSystem;

        /// <summary>
        /// Length of one fade leg in Flash; each loop is one leg, so 4 flashes at 0.3 take 1.2
        /// seconds.
        /// </summary>
        [SerializeField]
        [Tooltip("The duration of a flash.")]
        private float _flashDuration = 0.3f;
        [SerializeField]
        [Tooltip("The number of flashes.")]
        private int _numberFlashes = 4;

        /// <summary>
        /// Full turns the roller makes across the whole start-to-final distance in
        /// RotateRollerAsync.
        /// </summary>
        [SerializeField]
        private int _totalRotations = 2;
        /// <summary>
        /// Serialized, but Awake overwrites it with this object's own BoxCollider2D.
        /// </summary>
        [SerializeField]
        private BoxCollider2D _barrierCollider;

        /// <summary>
        /// Kept so a new fade can kill the previous one on the same renderer before it starts.
        /// </summary>
        private Tween _barrierLightTween, _flashPointLightTween;
        /// <summary>
        /// Cached so the roller loop does not allocate a new wait object every frame.
        /// </summary>
        private WaitForEndOfFrame _waitForEndOfFrame = new WaitForEndOfFrame();
        private Coroutine _rotateRollerCoroutine;

        #region Initialization

        private void Awake()
        {
            _barrierCollider = GetComponent<BoxCollider2D>();
        }
        #endregion
        #region Low level methods

        //Fades from 0 to 1 to turn the element on
        public void SwitchOn()
        {
            // The collider is enabled at once, before the fade completes.
            _barrierCollider.enabled = true;

            if (_barrierLightTween != null) { _barrierLightTween.Kill(); }

            _barrierLightTween = _light.DOFade(1f, _switchTime).SetEase(_switchCurve);
        }

        //Fades from 1 to 0 to turn the element off
        public void SwitchOff()
        {
            _barrierCollider.enabled = false;

            if (_barrierLightTween != null) { _barrierLightTween.Kill(); }

            _barrierLightTween = _light.DOFade(0f, _switchTime).SetEase(_switchCurve);
        }
        /// <summary>
        /// DOKill stops any fade still running on each renderer, so rapid on and off calls end at
        /// the last requested alpha.
        /// </summary>
        public void SwitchOnContainerLights()
        {
            foreach (var item in _containerLights)
            {
                item.DOKill();
                item.DOFade(1f, _timeSwitchContainerLights);
            }
        }

        public void SwitchOffContainerLights()
        {
            foreach (var item in _containerLights)
            {
                item.DOKill();
                item.DOFade(0f, _timeSwitchContainerLights);
            }
        }

        #endregion
        #region High level methods
        //Makes the element pulse for a period of time
        public void DoGlow(float time)
        {
            // If the light is fully off (alpha 0), it pulses up to _maxGlowIntensity; otherwise it
            // pulses down to _minGlowIntensity. Each Yoyo loop lasts 1/_glowRatio seconds, and the
            // loop count is time divided by that, truncated: ratio 0.5 and time 6 give 3 loops of
            // 2 s, ending at the target because the count is odd.
            float newIntensity;

            if (_light.color.a == 0f)
            {
                newIntensity = _maxGlowIntensity;
            }
            else
            {
                newIntensity = _minGlowIntensity;
            }
            if (_barrierLightTween != null) { _barrierLightTween.Kill(); }
            _barrierLightTween = _light.DOFade(newIntensity, 1 / _glowRatio).SetLoops((int)(time / (1 / _glowRatio)), LoopType.Yoyo);
        }
        /// <summary>
        /// This method starts the particle systems for the movement of the barrier.
        /// </summary>
        public void SwitchOnParticleSystems(float movementTime)
        {
            // The bottom system's duration is matched to the movement time before it plays; the
            // dust system plays with its own settings.
            var bps = _bottomParticleSystem.main;
            bps.duration = movementTime;

            _bottomParticleSystem.Play();
            _dustParticleSystem.Play();
        }
        #endregion
        /// <summary>
        /// Loops between the current alpha and 1 in Yoyo mode; with an even count such as 4, the
        /// light ends at the alpha it started from.
        /// </summary>
        public void Flash()
        {
            if (_flashPointLightTween != null) { _flashPointLightTween.Kill(); }
            _flashPointLightTween = _flashPointLight.DOFade(1, _flashDuration).SetLoops(_numberFlashes, LoopType.Yoyo);
        }

        /// <summary>
        /// Does nothing without a roller; otherwise it restarts the rotation loop so only one loop
        /// drives the roller.
        /// </summary>
        public void RotateRoller(Transform startPosition, Transform finalPosition, Transform barrier, float direction)
        {
            if (_rollerLight != null)
            {
                if(_rotateRollerCoroutine != null)
                {
                    StopCoroutine(_rotateRollerCoroutine);
                }
                _rotateRollerCoroutine = StartCoroutine(RotateRollerAsync(startPosition, finalPosition, barrier, direction));
            }
        }

        private IEnumerator RotateRollerAsync(Transform startPosition, Transform finalPosition, Transform barrier, float direction)
        {
            // Only reads the barrier's position, which is moved elsewhere; the loop runs until the
            // barrier is within 0.01 units of the final point.
            while (Vector2.Distance(barrier.position, finalPosition.position) > 0.01f)
            {
                // The angle grows linearly with distance travelled: 2 rotations over 4 units with
                // 1 unit travelled and direction 1 give 720 / 4 × 1 = 180 degrees. The sign of
                // direction chooses the spin.
                float angle = 360 * _totalRotations / (Vector2.Distance(finalPosition.position, startPosition.position)) * Vector2.Distance(barrier.position, startPosition.position) * direction;
                _rollerLight.transform.localRotation = Quaternion.Euler(0f, 0f, angle);
                yield return _waitForEndOfFrame;
            }
            // After arrival, the world rotation is reset to zero rather than left at the last
            // frame's local angle.
            _rollerLight.transform.rotation = Quaternion.Euler(0, 0, 0);
            yield return null;
        }
    }
}
