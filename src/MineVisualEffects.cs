/*
 * Drives the mine's visual feedback: lighting transitions when the mine is turned on or off, a
 * revert when a transition is cut short, a wobble when a light bullet hits it, and the explosion.
 * Each transition runs as a coroutine and shares several fields: _transitionTime, the captured
 * pedestal alpha, _isOn, the hit sequence and the lightdrive light tween. Every public Start or
 * Stop entry point first cancels all three transition coroutines, so only one coroutine at a time
 * writes those fields. Awake must run before any other call, because explosions and transitions
 * play sounds through the cached sound component. LateInitialization returns everything to a known
 * pose and sets the on or off state.
 */
using UnityEngine;
using UnityEngine.Experimental.Rendering.Universal;
using DG.Tweening;
using DG.DeExtensions;

namespace SelveRa.EvbeLia
{
    /// <summary>
    /// Guarantees that the sound component fetched in Awake exists on the same object.
    /// </summary>
    [RequireComponent(typeof(MineSoundEffects))]
    public class MineVisualEffects : MonoBehaviour
    {
        //Manager
        private MineSoundEffects _sfx;

        //Variables
        private bool _isOn;

        #region SERIALIZE VARIABLES
        /// <summary>
        /// The revert lasts timer * _revertDuration. For example, a 2 s absorb with 0.1 gives a 0.2
        /// s revert.
        /// </summary>
        [Header("Animation Variables")]
        [Tooltip("The duration of the revert animation is this fraction of the duration of time to absorb/inject.")]
        [SerializeField, Range(0f, 1f)]
        private float _revertDuration = 0.1f;
        /// <summary>
        /// Sets how long the instant on and off transitions last. It is also the threshold for the
        /// swirl sound: only transitions whose timer is strictly greater than this value play it,
        /// so instant transitions stay silent.
        /// </summary>
        [SerializeField, Range(0f, 0.5f)]
        private float _instantOnTimer = 0.25f;
        /// <summary>
        /// Scales the offset between the two insertion points into the local move applied during a
        /// transition. For example, an offset of (10,0,0) * 0.02 moves the graphics by (0.2,0,0).
        /// </summary>
        [SerializeField]
        private float _movementFriction = 0.02f;
        /// <summary>
        /// Scales the vector from the bullet to the mine graphics into the punch displacement.
        /// </summary>
        [SerializeField]
        private float _bulletPunchForce = 0.05f;
        [SerializeField]
        private float _movementDuration = 1.0f;
        /// <summary>
        /// Multiplies only the x component of the bullet-to-mine vector to give the Z punch angle
        /// in degrees.
        /// </summary>
        [SerializeField]
        private float _rotationFriction = 2.5f;
        [SerializeField]
        private float _rotationDuration = 5.0f;
        [SerializeField]
        private int _rotationVibration = 2;
        [SerializeField]
        private int _movementVibration = 1;
        [SerializeField]
        private float _coverMovementDuration = 0.5f;
        [SerializeField]
        private float _lightPedestalMaxIntensity = 1;
        [SerializeField]
        private Transform _mineGraphics;

        /// <summary>
        /// Shared duration for the graphics rotate and move tweens and for the lightdrive light
        /// fades in every transition.
        /// </summary>
        [SerializeField]
        private float _rotationTime = 1;
        /// <summary>
        /// The spike positions are local positions. ActivateOnEffects and DeactivateAllEffects
        /// tween the spikes to them over _spikeMoveTime.
        /// </summary>
        [SerializeField]
        private Vector3 _leftSpikeActivePosition = Vector3.zero;
        [SerializeField]
        private Vector3 _leftSpikeInactivePosition = Vector3.zero;
        [SerializeField]
        private Vector3 _centralSpikeActivePosition = Vector3.zero;
        [SerializeField]
        private Vector3 _centralSpikeInactivePosition = Vector3.zero;
        [SerializeField]
        private Vector3 _rightSpikeActivePosition = Vector3.zero;
        [SerializeField]
        private Vector3 _rightSpikeInactivePosition = Vector3.zero;
        [SerializeField]
        private float _spikeMoveTime = 0.5f;

        [Header("Light pedestal effects")]
        [SerializeField]
        private SpriteRenderer _lightPedestal;
        /// <summary>
        /// Evaluated at the elapsed fraction, from 0 to 1, of a transition. The result is the lerp
        /// factor for the pedestal alpha, and Mathf.Lerp clamps it to the range 0 to 1.
        /// </summary>
        [SerializeField]
        private AnimationCurve _lightPedestalCurve;
        [SerializeField]
        private LightDonutCircularProgressBar _coverLightDonut;

        /// <summary>
        /// Target percentages for the cover donut: 0 when the mine is on, 50 when it is off.
        /// </summary>
        private const int _COVER_ON_VALUE = 0;
        private const int _COVER_OFF_VALUE = 50;

        [Header("Lightdrive Effects")]
        [SerializeField]
        private ParticleSystem _lightdriveParticles;
        [SerializeField]
        private ParticleSystem _lightdriveSparks;
        [SerializeField, Range(0f, 0.5f)]
        private float _explosionFlashTime = 0.2f;
        [SerializeField]
        private Light2D _lightdriveLight;
        /// <summary>
        /// Layers whose trigger contacts make the mine graphics wobble.
        /// </summary>
        [SerializeField]
        private LayerMask _lightbulletMask;

        /// <summary>
        /// Holds the latest hit wobble so that transitions can kill it.
        /// </summary>
        private Sequence _sequence;
        #endregion

        //Explosion references
        [SerializeField]
        private Transform _leftSpike;
        [SerializeField]
        private Transform _centralSpike;
        [SerializeField]
        private Transform _rightSpike;
        [SerializeField]
        private ParticleSystem _groundSmoke;
        [SerializeField]
        private ParticleSystem _explosionSmoke;
        [SerializeField]
        private ParticleSystem _particleFountain;
        [SerializeField]
        private ParticleSystem _verticalSmoke;
        [SerializeField]
        private Light2D _explosionFlashLight;

        //Used to temporize effects
        private Coroutine _turningOnCoroutine;
        /// <summary>
        /// Coroutine handles are kept so that each entry point can stop whichever transition is
        /// running before it starts a new one.
        /// </summary>
        private Coroutine _turningOffCoroutine;
        private Coroutine _revertEffectCoroutine;

        //Tweens
        private Tween _flashExplostionTween;
        /// <summary>
        /// Kept so that a new intensity tween can kill the previous one; otherwise two tweens would
        /// write the same light intensity.
        /// </summary>
        private Tween _lightdriveLightTween;

        //Turning times
        private float _transitionTime;
        /// <summary>
        /// The pedestal alpha captured when a transition starts, used as the lerp start. An
        /// interrupted transition therefore continues from the current alpha instead of jumping.
        /// </summary>
        private float _lightPedestalIntensity;
        private float _endLightPedestalIntensity;

        /// <summary>
        /// Must run before any explosion or transition, because those play sounds through this
        /// component.
        /// </summary>
        private void Awake()
        {
            _sfx = GetComponent<MineSoundEffects>();
        }

        /// <summary>
        /// Stops coroutines, particles and graphics tweens, and resets the graphics pose before
        /// applying the on or off effects. The graphics stay hidden if the mine has exploded, and
        /// the flash light is zeroed so that the next explosion flash starts from 0.
        /// </summary>
        public void LateInitialization(bool active, bool exploded)
        {
            StopAllCoroutines();
            StopParticles();
            _lightdriveParticles.Stop();
            _lightdriveSparks.Stop();
            _mineGraphics.DOKill();
            _mineGraphics.localPosition = Vector3.zero;
            _mineGraphics.localRotation = Quaternion.identity;

            //Effects On or Off
            if (active)
                ActivateOnEffects();
            else
                DeactivateAllEffects();

            //Graphics
            _mineGraphics.gameObject.SetActive(!exploded);

            //Disable lightdrive light
            _lightdriveLight.gameObject.SetActive(false);

            //Tweens
            if (_flashExplostionTween != null)
                _flashExplostionTween.Kill();

            //Explosion lights
            _explosionFlashLight.intensity = 0;
        }
        #region Mine absorb/inject methods
        /// <summary>
        /// Passes the same point as both ends, so the offset is zero and the graphics do not drift.
        /// The duration equals _instantOnTimer, so the swirl sound is skipped.
        /// </summary>
        public void StartInstantOnCoroutine(Transform myInsertionPoint)
        {
            if (_turningOnCoroutine != null)
                StopCoroutine(_turningOnCoroutine);
            if (_turningOffCoroutine != null)
                StopCoroutine(_turningOffCoroutine);
            if (_revertEffectCoroutine != null)
                StopCoroutine(_revertEffectCoroutine);

            _turningOnCoroutine = StartCoroutine(TurningOn(myInsertionPoint.position, myInsertionPoint.position, _instantOnTimer));
        }

        /// <summary>
        /// Mirror of the instant-on path: zero offset, _instantOnTimer duration, no swirl sound.
        /// </summary>
        public void StartInstantOffCoroutine(Transform myInsertionPoint)
        {
            if (_turningOnCoroutine != null)
                StopCoroutine(_turningOnCoroutine);
            if (_turningOffCoroutine != null)
                StopCoroutine(_turningOffCoroutine);
            if (_revertEffectCoroutine != null)
                StopCoroutine(_revertEffectCoroutine);

            _turningOffCoroutine = StartCoroutine(TurningOff(myInsertionPoint.position, myInsertionPoint.position, _instantOnTimer));
        }

        /// <summary>
        ///     Starts the effect when the mine gun is used to on or off the mine.
        /// </summary>
        /// <param name="status">The gun mode: absorb turns the mine off, release turns it on.</param>
        /// <param name="otherInsertionPoint">The point where the mine gun is drawn on the mine.</param>
        /// <param name="myInsertionPoint">The start point for the mine gun appearance.</param>
        /// <param name="timer">The duration of the absorb/inject.</param>
        public void StartVisualEffectCoroutine(DriveGunStatus.GunModes status, Transform otherInsertionPoint, Transform myInsertionPoint, float timer)
        {
            // All running transitions are cancelled before the new one starts. Absorb calls
            // TurningOff(other, my), which moves the graphics by (other - my) * _movementFriction.
            // Release calls TurningOn(my, other), which moves them the opposite way. Any other
            // mode only cancels and starts nothing.
            if (_turningOnCoroutine != null)
                StopCoroutine(_turningOnCoroutine);
            if (_turningOffCoroutine != null)
                StopCoroutine(_turningOffCoroutine);
            if (_revertEffectCoroutine != null)
                StopCoroutine(_revertEffectCoroutine);

            //Turn off or on
            if (status == DriveGunStatus.GunModes.Absorb)
                _turningOffCoroutine = StartCoroutine(TurningOff(otherInsertionPoint.position, myInsertionPoint.position, timer));
            else if (status == DriveGunStatus.GunModes.Release)
                _turningOnCoroutine = StartCoroutine(TurningOn(myInsertionPoint.position, otherInsertionPoint.position, timer));
        }

        /// <summary>
        /// Cancels any transition and starts a revert whose length derives from timer alone.
        /// </summary>
        public void StopVisualEffectCoroutine(DriveGunStatus.GunModes status, Transform otherInsertionPoint, Transform myInsertionPoint, float timer)
        {
            if (_turningOnCoroutine != null)
                StopCoroutine(_turningOnCoroutine);
            if (_turningOffCoroutine != null)
                StopCoroutine(_turningOffCoroutine);
            if (_revertEffectCoroutine != null)
                StopCoroutine(_revertEffectCoroutine);

            _revertEffectCoroutine = StartCoroutine(RevertTurning(timer));
        }

        #region Explosion methods
        /// <summary>
        ///     Used when the mine explodes
        /// </summary>
        public void StartExplosion()
        {
            //Smokes
            _groundSmoke.Play();
            // Starts all four smoke and fountain systems, hides the graphics and sets the pedestal
            // alpha straight to 0 (lerp factor 1).
            _explosionSmoke.Play();
            _particleFountain.Play();
            _verticalSmoke.Play();

            //Graphics
            _mineGraphics.gameObject.SetActive(false);

            //Lighs
            UpdateLightPedestal(_lightPedestal, _lightPedestal.color.a, 0f, 1.0f);

            //SFX
            _sfx.PlayMineExplosionEvent();

            //Tweens
            if (_flashExplostionTween != null)
                _flashExplostionTween.Kill();
            // Raises the flash intensity to 1 over half of _explosionFlashTime, then the yoyo loop
            // brings it back. For example, 0.2 s gives 0.1 s up and 0.1 s down.
            _flashExplostionTween = DOTween.To(() => _explosionFlashLight.intensity,
                x => _explosionFlashLight.intensity = x, 1, _explosionFlashTime / 2f)
                .SetLoops(2, LoopType.Yoyo);

        }
        #endregion
        #endregion

        #region Mine bullet collisions methods
        /// <summary>
        ///     Moves the mine graphic thanks to the collision of a bullet.
        /// </summary>
        /// <param name="other">The bullet.</param>
        private void OnTriggerEnter2D(Collider2D other)
        {
            // Converts the layer index into a bit and tests it against the mask. For example,
            // layer 8 gives 256.
            if (((1 << other.gameObject.layer) & _lightbulletMask) != 0)
            {
                // Three tweens run in parallel from time 0: a reset rotation over 0.5 s, a
                // position punch along the bullet-to-mine vector, and a Z rotation punch. For
                // example, an x offset of 2 with friction 2.5 gives a 5 degree punch.
                _sequence = DOTween.Sequence()
                    .Append(_mineGraphics.DORotate(Vector3.zero, 0.5f, RotateMode.Fast))
                    .Insert(0, _mineGraphics.DOPunchPosition((_mineGraphics.position - other.transform.position) * _bulletPunchForce,
                            _movementDuration, _movementVibration))
                    .Insert(0, _mineGraphics.DOPunchRotation(Vector3.forward * (_mineGraphics.position - other.transform.position).x * _rotationFriction, _rotationDuration, _rotationVibration));
            }
        }
        #endregion

        #region Private coroutine methods
        /// <summary>
        /// Moves the graphics by (to - from) * _movementFriction and fades the lightdrive light in.
        /// Each frame it lerps the pedestal alpha from the captured start toward the maximum. After
        /// timer seconds it fades the light out, returns the graphics and applies the full on
        /// state.
        /// </summary>
        private System.Collections.IEnumerator TurningOn(Vector3 to, Vector3 from, float timer)
        {
            _transitionTime = 0.0f;
            _lightPedestalIntensity = _lightPedestal.color.a;

            //Tween kill
            _mineGraphics.DOKill();
            if (_sequence != null)
                _sequence.Kill();

            //Animations activation
            _mineGraphics.DOLocalRotate(Vector3.zero, _rotationTime, RotateMode.Fast);
            _mineGraphics.DOLocalMove((to - from) * _movementFriction, _rotationTime);

            //Particles
            _lightdriveParticles.Play();
            _lightdriveSparks.Play();

            //Lights
            _lightdriveLight.gameObject.SetActive(true);
            //Turn on
            if (_lightdriveLightTween != null)
                _lightdriveLightTween.Kill();
            _lightdriveLightTween = DOTween.To(() => _lightdriveLight.intensity,
                x => _lightdriveLight.intensity = x, 1, _rotationTime);

            //Animation duration
            while (_transitionTime < timer)
            {
                // Kills any hit wobble started during the transition, so a bullet cannot shake the
                // graphics while they are being moved.
                if (_sequence != null)
                    _sequence.Kill();

                //Updates the lerping of the intensity
                UpdateLightPedestal(_lightPedestal, _lightPedestalIntensity, _lightPedestalMaxIntensity, _lightPedestalCurve.Evaluate(_transitionTime / timer));

                // The loop exits on the first frame where the summed deltaTime reaches timer. The
                // last evaluated fraction is therefore below 1, which is why alpha is set again
                // after the loop.
                _transitionTime += Time.deltaTime;
                yield return null;
            }

            //Particle reset
            _lightdriveParticles.Stop();
            _lightdriveSparks.Stop();

            //Turn off
            if (_lightdriveLightTween != null)
                _lightdriveLightTween.Kill();
            // Hides the light object only once its fade to 0 completes.
            _lightdriveLightTween = DOTween.To(() => _lightdriveLight.intensity,
                x => _lightdriveLight.intensity = x, 0, _rotationTime).OnComplete(() => _lightdriveLight.gameObject.SetActive(false));

            _mineGraphics.DOLocalMove(Vector3.zero, _rotationTime);

            _isOn = true;

            // Forces the exact maximum, since the loop never evaluates the curve at 1.
            UpdateLightPedestal(_lightPedestal, _lightPedestalIntensity, _lightPedestalMaxIntensity, 1f);

            //Effects on
            ActivateOnEffects();

            //If not the first activation
            if (timer > _instantOnTimer)
            {
                //SFX
                _sfx.PlaySpikesSwirlEvent();
            }
            //Return control
            yield return null;
        }

        /// <summary>
        /// Same flow as TurningOn, but the pedestal fades toward 0 and the graphics rotation is
        /// reset only after the loop, so the graphics keep their tilt while the mine drains.
        /// </summary>
        private System.Collections.IEnumerator TurningOff(Vector3 to, Vector3 from, float timer)
        {
            _transitionTime = 0.0f;
            _lightPedestalIntensity = _lightPedestal.color.a;

            //Tween kill and animations activation
            _mineGraphics.DOKill();
            if (_sequence != null)
                _sequence.Kill();
            // The graphics shift toward the gun's insertion point by (to - from) *
            // _movementFriction.
            _mineGraphics.DOLocalMove((to - from) * _movementFriction, _rotationTime);

            //Particle process
            _lightdriveParticles.Play();
            _lightdriveSparks.Play();

            //Light turn on
            //Lights
            _lightdriveLight.gameObject.SetActive(true);
            //Turn on
            if (_lightdriveLightTween != null)
                _lightdriveLightTween.Kill();
            _lightdriveLightTween = DOTween.To(() => _lightdriveLight.intensity,
                x => _lightdriveLight.intensity = x, 1, _rotationTime);

            //Animation duration
            while (_transitionTime < timer)
            {
                if (_sequence != null)
                    _sequence.Kill();

                //Updates the lerping of the intensity                
                UpdateLightPedestal(_lightPedestal, _lightPedestalIntensity, 0f, _lightPedestalCurve.Evaluate(_transitionTime / timer));

                _transitionTime += Time.deltaTime;
                yield return null;
            }

            //Rotation to zero
            _mineGraphics.DOLocalRotate(Vector3.zero, _rotationTime, RotateMode.Fast);

            //Mine graphics to zero
            _mineGraphics.DOLocalMove(Vector3.zero, _rotationTime);

            //Particle stop
            _lightdriveParticles.Stop();
            _lightdriveSparks.Stop();

            //Light turn off
            if (_lightdriveLightTween != null)
                _lightdriveLightTween.Kill();
            _lightdriveLightTween = DOTween.To(() => _lightdriveLight.intensity,
                x => _lightdriveLight.intensity = x, 0, _rotationTime).OnComplete(() => _lightdriveLight.gameObject.SetActive(false));

            // _isOn is set here and again in DeactivateAllEffects. RevertTurning reads it as the
            // last completed state.
            _isOn = false;

            //Final light updater
            UpdateLightPedestal(_lightPedestal, _lightPedestalIntensity, 0f, 1.0f);

            //Effects off
            DeactivateAllEffects();

            //If not the first activation
            if (timer > _instantOnTimer)
            {
                _sfx.PlaySpikesSwirlEvent();
            }
            //Return control
            yield return null;
        }

        /// <summary>
        ///     Returns the graphics to its original position if possible.
        /// </summary>
        /// <param name="timer">The duration of the absorb/inject; the revert lasts a fraction of it.</param>
        private System.Collections.IEnumerator RevertTurning(float timer)
        {
            // The pedestal fades from its current alpha back toward the last completed state: the
            // maximum if _isOn, otherwise 0.
            _transitionTime = 0;
            _lightPedestalIntensity = _lightPedestal.color.a;
            _endLightPedestalIntensity = 0;

            //Kill tweens
            _mineGraphics.DOKill();
            if (_sequence != null)
                _sequence.Kill();
            _mineGraphics.DOLocalRotate(Vector3.zero, _rotationTime, RotateMode.Fast);
            _mineGraphics.DOLocalMove(Vector3.zero, _rotationTime);

            _lightdriveParticles.Stop();
            _lightdriveSparks.Stop();

            //Light turn off
            if (_lightdriveLightTween != null)
                _lightdriveLightTween.Kill();
            _lightdriveLightTween = DOTween.To(() => _lightdriveLight.intensity,
                x => _lightdriveLight.intensity = x, 0, _rotationTime).OnComplete(() => _lightdriveLight.gameObject.SetActive(false));

            //Revert depending on if it is on or off.
            if (_isOn)
                _endLightPedestalIntensity = _lightPedestalMaxIntensity;

            // The loop lasts timer * _revertDuration. If that product is 0, the loop is skipped
            // and only the final set below applies.
            while (_transitionTime < timer * _revertDuration)
            {
                UpdateLightPedestal(_lightPedestal, _lightPedestalIntensity, _endLightPedestalIntensity,
                    _lightPedestalCurve.Evaluate(_transitionTime / (timer * _revertDuration)));

                _transitionTime += Time.deltaTime;

                yield return null;
            }

            UpdateLightPedestal(_lightPedestal, _lightPedestalIntensity, _endLightPedestalIntensity, 1.0f);

            // Reapplies the full on or off effects to match the last completed state, since the
            // cancelled transition never reached its end.
            if (_isOn)
                ActivateOnEffects();
            else
                DeactivateAllEffects();

            yield return null;
        }

        #region Mine coroutine methods
        /// <summary>
        /// Mathf.Lerp clamps lerpPercentage to the range 0 to 1. For example, from 0.2 to 1 at 0.5
        /// gives 0.6.
        /// </summary>
        private void UpdateLightPedestal(SpriteRenderer light, float startIntensity, float endIntensity, float lerpPercentage)
        {
            light.SetAlpha(Mathf.Lerp(startIntensity, endIntensity, lerpPercentage));
        }

        /// <summary>
        /// The pedestal jumps to full alpha at once while the spikes and cover donut tween. These
        /// tweens are not stored, so nothing here kills them.
        /// </summary>
        private void ActivateOnEffects()
        {
            _lightPedestal.SetAlpha(_lightPedestalMaxIntensity);
            _leftSpike.DOLocalMove(_leftSpikeActivePosition, _spikeMoveTime);
            _centralSpike.DOLocalMove(_centralSpikeActivePosition, _spikeMoveTime);
            _rightSpike.DOLocalMove(_rightSpikeActivePosition, _spikeMoveTime);

            DOTween.To(() => _coverLightDonut.Percentage, x => _coverLightDonut.Percentage = x, _COVER_ON_VALUE, _coverMovementDuration);

            _isOn = true;
        }

        /// <summary>
        /// Mirror of ActivateOnEffects: alpha 0, spikes to inactive positions, donut to 50.
        /// </summary>
        private void DeactivateAllEffects()
        {
            _lightPedestal.SetAlpha(0);
            _leftSpike.DOLocalMove(_leftSpikeInactivePosition, _spikeMoveTime);
            _centralSpike.DOLocalMove(_centralSpikeInactivePosition, _spikeMoveTime);
            _rightSpike.DOLocalMove(_rightSpikeInactivePosition, _spikeMoveTime);
            DOTween.To(() => _coverLightDonut.Percentage, x => _coverLightDonut.Percentage = x, _COVER_OFF_VALUE, _coverMovementDuration);

            _isOn = false;
        }
        #endregion
        #endregion
        #region Explosion methods
        /// <summary>
        /// Clear removes particles already alive and Stop halts emission, so no leftover smoke
        /// shows after a reset.
        /// </summary>
        private void StopParticles()
        {
            _groundSmoke.Clear();
            _groundSmoke.Stop();
            _explosionSmoke.Clear();
            _explosionSmoke.Stop();
            _particleFountain.Clear();
            _particleFountain.Stop();
            _verticalSmoke.Clear();
            _verticalSmoke.Stop();
        }
        #endregion
    }
}
