/*
 * Drives the visual state of a light hotspot: a 2D cone light, a falling particle swarm, a
 * particle force field, a secondary lightdrive light with particles, and DOTween shakes of a
 * graphics transform. The turn-on, turn-off and revert entry points first stop whichever of the
 * three stored transition coroutines are running, then start one new coroutine. TurningOn lerps
 * the cone toward the shape captured by Initialization, TurningOff lerps it to zero, and
 * RevertTurning returns it to whatever _isOn records. Initialization should run before any
 * transition so _startConeInfo holds the lit cone shape. An explosion sets two flags that make the
 * transitions skip their light and movement work until the explosion effects finish.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Experimental.Rendering.Universal;

namespace SelveRa.EvbeLia
{
    public class LightHotspotVisualEffects : MonoBehaviour
    {
        /// <summary>
        /// Struct containing useful informations when lerping lights.
        /// </summary>
        public struct LightConeInfo
        {
            /// <summary>
            /// Radii are recorded by Set but UpdateLightCone never reads them, so transitions only
            /// animate angles and intensity.
            /// </summary>
            public float ConeInnerAngle { get; private set; }
            public float ConeOuterAngle { get; private set; }
            public float ConeInnerRadius { get; private set; }
            public float ConeOuterRadius { get; private set; }
            public float ConeIntensity { get; private set; }

            /// <summary>
            /// Being a struct, Set mutates the variable it is called on, so calling it on the
            /// _startConeInfo field updates that field in place.
            /// </summary>
            public void Set(Light2D light)
            {
                ConeInnerAngle = light.pointLightInnerAngle;
                ConeOuterAngle = light.pointLightOuterAngle;
                ConeInnerRadius = light.pointLightInnerRadius;
                ConeOuterRadius = light.pointLightOuterRadius;
                ConeIntensity = light.intensity;
            }

            /// <summary>
            /// Zeroed values serve as the fully dark target for turning off.
            /// </summary>
            public void Reset()
            {
                ConeInnerAngle = 0.0f;
                ConeOuterAngle = 0.0f;
                ConeInnerRadius = 0.0f;
                ConeOuterRadius = 0.0f;
                ConeIntensity = 0.0f;
            }
        }

        [SerializeField, Tooltip("The particle systems for the effect of when drive gun aims to this container.")]
        private List<ParticleSystem> _aimLockEffect = new List<ParticleSystem>();

        /// <summary>
        /// Seconds TurningOn waits after the cone finishes before ActivateOnEffects starts the
        /// swarm.
        /// </summary>
        [SerializeField, Min(0.0f)] 
        private float _delayActivationLightSwarm = 1.0f;

        /// <summary>
        /// Gravity given to the force field on activation and the end value of TurningOff's gravity
        /// ramp.
        /// </summary>
        [SerializeField]
        private float _maxSwarmGravity = 0.25f;

        /// <summary>
        /// RevertTurning lasts timer times this value, e.g. a 2 s timer with 0.1 gives a 0.2 s
        /// revert.
        /// </summary>
        [Header("Animation Variables"), SerializeField, Tooltip("The duration of the revert animation is this fraction of the duration of time to absorb/inject."), Range(0.0f, 1.0f)] 
        private float _revertDuration = 0.1f;

        /// <summary>
        /// Used as the transition length by both instant entry points, so those transitions take at
        /// most 0.5 s.
        /// </summary>
        [SerializeField, Range(0.0f, 0.5f)] 
        private float _instantOnTimer = 0.25f;

        /// <summary>
        /// Scales the to-from vector into a local offset, e.g. a direction of (10, 0, 0) with 0.02
        /// nudges the graphics 0.2 units.
        /// </summary>
        [SerializeField] private float _movementFriction = 0.02f;

        [SerializeField] private float _bulletPunchForce = 0.05f;

        [SerializeField] private float _movementDuration = 1.0f;

        /// <summary>
        /// Multiplies the x offset between graphics and bullet into a z-axis punch angle.
        /// </summary>
        [SerializeField] private float _rotationFriction = 2.5f;

        [SerializeField] private float _rotationDuration = 5.0f;

        [SerializeField] private int _rotationVibration = 2;

        [SerializeField] private int _movementVibration = 1;
        /// <summary>
        /// Duration shared by the graphics move and rotate tweens and the lightdrive light fades.
        /// </summary>
        [SerializeField] private float _rotationTime = 1.0f;
        
        [SerializeField] private Transform _hotspotGraphics;
        
        /// <summary>
        /// Set true near the end of TurningOn and by ActivateOnEffects, false by TurningOff and
        /// DeactivateAllEffects; revert and explosion code read it to choose their end state.
        /// </summary>
        private bool _isOn = false;

        /// <summary>
        /// Initialization method for the animated object
        /// </summary>
        public void Initialization()
        {
            // Capturing only once keeps a later call, made after the cone has been dimmed, from
            // overwriting the lit reference shape with dark values.
            if (!_coneInitialized)
            {
                _startConeInfo.Set(_lightCone);
                _coneInitialized = true;
            }
        }

        /// <summary>
        /// Late initialization for the animated object
        /// </summary>
        /// <param name="active">Activation status at the start of the game.</param>
        public void LateInitialization(bool active)
        {
            // Clearing both flags lets later transitions animate the cone and graphics again even
            // if an explosion was interrupted.
            _explosionMovementEffects = false;
            _explosionLightEffects = false;
            _lightdriveLight.gameObject.SetActive(false);

            // Stops transition and explosion coroutines alike; DOTween tweens already running are
            // not affected by this.
            StopAllCoroutines();
            

            // ActivateOnEffects copies _startConeInfo, so without prior Initialization the cone
            // would be set to zeros.
            if (active)
            {
                ActivateOnEffects();
            } else
            {
                DeactivateAllEffects();
            }
        }

        /// <summary>
        /// Start an instant on coroutine
        /// </summary>
        /// <param name="myInsertionPoint">The glowing point</param>
        public void StartInstantOnCoroutine(Transform myInsertionPoint)
        {
            // Stopping all three first keeps two coroutines from writing the cone and force field
            // in the same frame.
            if (_turningOnCoroutine != null)
            {
                StopCoroutine(_turningOnCoroutine);
            }

            if (_turningOffCoroutine != null)
            {
                StopCoroutine(_turningOffCoroutine);
            }

            if (_revertEffectCoroutine != null)
            {
                StopCoroutine(_revertEffectCoroutine);
            }

            // Passing the same position as both ends gives a zero direction, so the graphics'
            // local move target is zero and the force field's endRange is 1.
            _turningOnCoroutine = StartCoroutine(TurningOn(myInsertionPoint.position, myInsertionPoint.position, _instantOnTimer));
        }

        /// <summary>
        /// Same as the instant-on path but runs TurningOff, again with equal endpoints.
        /// </summary>
        public void StartInstantOffCoroutine(Transform myInsertionPoint)
        {
            if (_turningOnCoroutine != null)
            {
                StopCoroutine(_turningOnCoroutine);
            }

            if (_turningOffCoroutine != null)
            {
                StopCoroutine(_turningOffCoroutine);
            }

            if (_revertEffectCoroutine != null)
            {
                StopCoroutine(_revertEffectCoroutine);
            }

            _turningOffCoroutine = StartCoroutine(TurningOff(myInsertionPoint.position, myInsertionPoint.position, _instantOnTimer));
        }

        /// <summary>
        /// Absorb turns the hotspot off toward the other insertion point; Release turns it on with
        /// this hotspot's point as target. Any other mode only stops the running coroutines.
        /// </summary>
        public void StartVisualEffectCoroutine(DriveGunStatus.GunModes status, Transform otherInsertionPoint, Transform myInsertionPoint, float timer)
        {
            if (_turningOnCoroutine != null)
            {
                StopCoroutine(_turningOnCoroutine);
            }

            if (_turningOffCoroutine != null)
            {
                StopCoroutine(_turningOffCoroutine);
            }

            if (_revertEffectCoroutine != null)
            {
                StopCoroutine(_revertEffectCoroutine);
            }

            if (status == DriveGunStatus.GunModes.Absorb)
            {
                _turningOffCoroutine = StartCoroutine(TurningOff(otherInsertionPoint.position, myInsertionPoint.position, timer));
            }
            else if (status == DriveGunStatus.GunModes.Release)
            {
                _turningOnCoroutine = StartCoroutine(TurningOn(myInsertionPoint.position, otherInsertionPoint.position, timer));
            }
        }

        /// <summary>
        /// Only timer is used: it sizes the revert, while status and both transforms are ignored.
        /// </summary>
        public void StopVisualEffectCoroutine(DriveGunStatus.GunModes status, Transform otherInsertionPoint, Transform myInsertionPoint, float timer)
        {
            if (_turningOnCoroutine != null)
            {
                StopCoroutine(_turningOnCoroutine);
            }

            if (_turningOffCoroutine != null)
            {
                StopCoroutine(_turningOffCoroutine);
            }

            if (_revertEffectCoroutine != null)
            {
                StopCoroutine(_revertEffectCoroutine);
            }

            _revertEffectCoroutine = StartCoroutine(RevertTurning(timer));
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            // OR-ing the layer bit into the mask leaves it unchanged only when that bit is already
            // set, so this tests mask membership; hits are ignored during explosion movement.
            if (_lightbulletMask == (_lightbulletMask | (1 << other.gameObject.layer)) && !_explosionMovementEffects)
            {
                // Rotates the graphics back to zero over 0.5 s while punching them away from the
                // bullet, e.g. an offset of (2, 1) with force 0.05 punches by (0.1, 0.05).
                _sequence = DOTween.Sequence()
                    .Append(_hotspotGraphics.DORotate(Vector3.zero, 0.5f))
                    .Insert(0, _hotspotGraphics.DOPunchPosition((_hotspotGraphics.position - other.transform.position) * _bulletPunchForce, _movementDuration, _movementVibration))
                    .Insert(0, _hotspotGraphics.DOPunchRotation(Vector3.forward * (_hotspotGraphics.position - other.transform.position).x * _rotationFriction, _rotationDuration, _rotationVibration));
            }
        }

        /// <summary>
        /// Grows the cone from its current shape to the captured lit shape over timer seconds.
        /// </summary>
        private IEnumerator TurningOn(Vector3 to, Vector3 from, float timer)
        {
            float transitionTime = 0;
            // Left zeroed while explosion lighting runs; the final lerp at fraction 1 still lands
            // on the end values because Mathf.Lerp returns the end there.
            LightConeInfo startLightConeStatus = new LightConeInfo();

            if (!_explosionLightEffects)
            {
                startLightConeStatus.Set(_lightCone);
            }

            // Places the force field at the target with full gravity.
            ActivateForceFieldOnTransform(to, from);

            if (!_explosionMovementEffects)
            {
                // Killing existing tweens on the graphics stops them from competing with the new
                // move and rotate.
                _hotspotGraphics.DOKill();
                if (_sequence != null)
                {
                    _sequence.Kill();
                }

                _hotspotGraphics.DOLocalRotate(Vector3.zero, _rotationTime);
                _hotspotGraphics.DOLocalMove((to - from)*_movementFriction, _rotationTime);
            }

            _lightdriveParticles.Play();
            _lightdriveSparks.Play();
            _lightdriveLight.gameObject.SetActive(true);

            // Fades the lightdrive light up to 1 while the loop below runs.
            DOTween.To(() => _lightdriveLight.intensity, x => _lightdriveLight.intensity = x, 1.0f, _rotationTime);

            while (transitionTime < timer)
            {
                // A bullet hit during the transition creates a new sequence; killing it each frame
                // keeps its punch from fighting the transition's move.
                if (_sequence != null && !_explosionMovementEffects)
                {
                    _sequence.Kill();
                }

                if (!_explosionLightEffects)
                {
                    // The curve takes the elapsed fraction, e.g. 0.25 s into a 1 s timer evaluates
                    // at 0.25.
                    UpdateLightCone(_lightCone, startLightConeStatus, _startConeInfo, _lightConeCurve.Evaluate(transitionTime / timer));
                }

                // With a timer of zero or less the loop is skipped and the cone jumps straight to
                // its end values.
                transitionTime += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }

            _lightdriveParticles.Stop();
            _lightdriveSparks.Stop();


            if (!_explosionMovementEffects)
            {
                _hotspotGraphics.DOLocalMove(Vector3.zero, _rotationTime);
            }
            
            // Set before the swarm delay, so a revert started during the delay returns to the lit
            // state.
            _isOn = true;
            DOTween.To(() => _lightdriveLight.intensity, x => _lightdriveLight.intensity = x, 0.0f, _rotationTime).OnComplete(() => { _lightdriveLight.gameObject.SetActive(false); } );
            // The loop's last frame stops short of fraction 1, so this sets the exact end shape.
            UpdateLightCone(_lightCone, startLightConeStatus, _startConeInfo, 1.0f);

            // After the delay, ActivateOnEffects disables the force field and starts the falling
            // swarm.
            yield return new WaitForSeconds(_delayActivationLightSwarm);

            ActivateOnEffects();
            yield return null;
        }

        /// <summary>
        /// Shrinks the cone to zero while the force field, placed at the other point, gains
        /// gravity.
        /// </summary>
        private IEnumerator TurningOff(Vector3 to, Vector3 from, float timer)
        {
            float transitionTime = 0;
            LightConeInfo startLightConeStatus = new LightConeInfo();
            LightConeInfo endLightConeStatus = new LightConeInfo();

            if (!_explosionLightEffects)
            {
                startLightConeStatus.Set(_lightCone);
            }

            // A new struct is already zero; Reset states that the end target is fully dark.
            endLightConeStatus.Reset();
            
            ActivateForceFieldOnTransform(to, from);

            if (!_explosionMovementEffects)
            {
                _hotspotGraphics.DOKill();
                if (_sequence != null)
                {
                    _sequence.Kill();
                }

                // Turns the graphics about z so the cone's up direction points along to minus
                // from.
                _hotspotGraphics.DORotate(new Vector3(0.0f, 0.0f, Vector3.SignedAngle(_lightCone.transform.up, to - from, Vector3.forward)), _rotationTime);
                _hotspotGraphics.DOLocalMove((to - from) * _movementFriction, _rotationTime);
            }

            _lightdriveParticles.Play();
            _lightdriveSparks.Play();
            _lightdriveLight.gameObject.SetActive(true);

            DOTween.To(() => _lightdriveLight.intensity, x => _lightdriveLight.intensity = x, 1.0f, _rotationTime);

            while (transitionTime < timer)
            {
                if (_sequence != null && !_explosionMovementEffects)
                {
                    _sequence.Kill();
                }

                if (!_explosionLightEffects)
                {
                    UpdateLightCone(_lightCone, startLightConeStatus, endLightConeStatus, _lightConeCurve.Evaluate(transitionTime / timer));
                }

                // Ramps gravity from 0 to the maximum, overriding the full value just set, e.g.
                // 0.25 max at halfway gives 0.125.
                _forceField.gravity = Mathf.Lerp(0.0f, _maxSwarmGravity, transitionTime / timer);

                transitionTime += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }


            // Unlike TurningOn, the graphics return to rest here even while explosion movement
            // runs.
            _hotspotGraphics.DOLocalRotate(Vector3.zero, _rotationTime);
            _hotspotGraphics.DOLocalMove(Vector3.zero, _rotationTime);

            _lightdriveParticles.Stop();
            _lightdriveSparks.Stop();

            _isOn = false;
            DOTween.To(() => _lightdriveLight.intensity, x => _lightdriveLight.intensity = x, 0.0f, _rotationTime).OnComplete(() => { _lightdriveLight.gameObject.SetActive(false); });
            UpdateLightCone(_lightCone, startLightConeStatus, endLightConeStatus, 1.0f);

            // Hides the swarm and resets the force field; the cone is zeroed again.
            DeactivateAllEffects();
            yield return null;
        }

        /// <summary>
        /// Brings the cone back to the state _isOn records, lit shape or dark, over a fraction of
        /// timer.
        /// </summary>
        private IEnumerator RevertTurning(float timer)
        {
            float transitionTime = 0;
            LightConeInfo startLightConeStatus = new LightConeInfo();
            LightConeInfo endLightConeStatus = new LightConeInfo();

            if (!_explosionLightEffects)
            {
                startLightConeStatus.Set(_lightCone);
            }

            if (!_explosionMovementEffects)
            {
                _hotspotGraphics.DOKill();
                if (_sequence != null)
                {
                    _sequence.Kill();
                }

                _hotspotGraphics.DOLocalRotate(Vector3.zero, _rotationTime);
                _hotspotGraphics.DOLocalMove(Vector3.zero, _rotationTime);
            }

            _lightdriveParticles.Stop();
            _lightdriveSparks.Stop();

            if (!_explosionLightEffects)
            {
                // Skipped during explosion lighting, so the lightdrive light keeps its current
                // intensity then.
                DOTween.To(() => _lightdriveLight.intensity, x => _lightdriveLight.intensity = x, 0.0f, _rotationTime).OnComplete(() => { _lightdriveLight.gameObject.SetActive(false); });
            }
            

            if (_isOn)
            {
                // Copies the lit shape as the target, since the struct is a value type.
                endLightConeStatus = _startConeInfo;
            }
            else
            {
                endLightConeStatus.Reset();
            }

            // A zero product skips the loop, so the division inside it is never evaluated.
            while (transitionTime < timer * _revertDuration)
            {
                if (!_explosionLightEffects)
                {
                    UpdateLightCone(_lightCone, startLightConeStatus, endLightConeStatus, _lightConeCurve.Evaluate(transitionTime / (timer * _revertDuration)));
                }

                transitionTime += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }

            if (!_explosionLightEffects)
            {
                UpdateLightCone(_lightCone, startLightConeStatus, endLightConeStatus, 1.0f);
            }

            // Applies the full end state, including swarm and force field, once the lerp finishes.
            if (_isOn)
            {
                ActivateOnEffects();
            }
            else
            {
                DeactivateAllEffects();
            }
            yield return null;
        }

        /// <summary>
        /// Movement flag clears when the explosion sequence completes; light flag clears after the
        /// flash loop. While set, transitions leave graphics and cone alone.
        /// </summary>
        private bool _explosionMovementEffects;
        private bool _explosionLightEffects;

        /// <summary>
        /// Returns the flash duration so the caller knows how long the effect lasts; running
        /// transitions are not stopped.
        /// </summary>
        public float StartAlternativeFireEffects(Vector2 position)
        {
            _explosionMovementEffects = true;
            _explosionLightEffects = true;
            StartCoroutine(StartExplosionEffects(position));

            return _explosionFlashesTime;
        }

        [Header("Explosion Effects")]

        [SerializeField, Min(0.0f)] private float _explosionDelayFactor = 0.05f;

        [SerializeField, Min(0.0f)] private float _explosionMinPunchForceOnPosition = 1.0f;
        [SerializeField, Min(0.0f)] private float _explosionMaxPunchForceOnPosition = 1.0f;

        [SerializeField, Min(0.0f)] private float _explosionMinPunchForceOnRotation = 100.0f;

        [SerializeField, Min(0.0f)] private int _explosionMinPositionVibration = 2;
        /// <summary>
        /// Integer Random.Range excludes its maximum, so 2 and 4 give a vibration of 2 or 3.
        /// </summary>
        [SerializeField, Min(0.0f)] private int _explosionMaxPositionVibration = 4;

        [SerializeField, Min(0.0f)] private int _explosionMinRotationVibration = 5;
        [SerializeField, Min(0.0f)] private int _explosionMaxRotationVibration = 8;

        [SerializeField, Min(0.0f)] private float _explosionMinRotationTime = 3.75f;
        [SerializeField, Min(0.0f)] private float _explosionMaxRotationTime = 4.25f;
        /// <summary>
        /// Length of the flash loop and of the probability decay.
        /// </summary>
        [SerializeField, Min(0.0f)] private float _explosionFlashesTime = 5.0f;
        [SerializeField, Min(0.0f)] private float _explosionMinSingleFlashTime = 0.1f;
        [SerializeField, Min(0.0f)] private float _explosionMaxSingleFlashTime = 0.5f;

        [SerializeField] private AnimationCurve _explosionTurnOff = new AnimationCurve();
        /// <summary>
        /// Ease for the probability tween, shaping how quickly flashes become rare.
        /// </summary>
        [SerializeField] private AnimationCurve _explosionFlashProbability = new AnimationCurve();

        /// <summary>
        /// Shakes the graphics after a distance-based delay and flickers the cone while the flash
        /// probability decays.
        /// </summary>
        private IEnumerator StartExplosionEffects(Vector2 explosionOrigin)
        {
            float timer = 0.0f;
            float probability = 1.0f;
            Tween flashTween = null;

            if (_sequence != null)
            {
                _sequence.Kill();
            }

            _sequence = DOTween.Sequence();
            // Farther hotspots start shaking later, so the shake appears to travel outward.
            float delay = _explosionDelayFactor * (explosionOrigin - (Vector2)_hotspotGraphics.position).magnitude;
            _sequence.Insert(delay, _hotspotGraphics.DOPunchPosition((_hotspotGraphics.position - (Vector3)explosionOrigin) * Random.Range(_explosionMinPunchForceOnPosition, 
                                                                                                                                             _explosionMaxPunchForceOnPosition),
                                                                                                                                             _movementDuration, 
                                                                                                                                             Random.Range(_explosionMinPositionVibration, 
                                                                                                                                                          _explosionMaxPositionVibration), 
                                                                                                                                             1.0f, 
                                                                                                                                             false));

            // Rotation strength always uses the minimum setting; only duration and vibration are
            // random.
            _sequence.Insert(delay, _hotspotGraphics.DOPunchRotation(Vector3.forward * _explosionMinPunchForceOnRotation, 
                                                                     Random.Range(_explosionMinRotationTime, _explosionMaxRotationTime), 
                                                                     Random.Range(_explosionMinRotationVibration, _explosionMaxRotationVibration), 
                                                                     1.0f));

            // Probability starts at 1 and tweens to 0 from the sequence's start.
            _sequence.Insert(0.0f, DOTween.To(() => probability, x => probability = x, 0.0f, _explosionFlashesTime).SetEase(_explosionFlashProbability));

            // The sequence ends after its longest part, either the delayed punches or the flash
            // decay.
            _sequence.OnComplete(() => { _explosionMovementEffects = false; } );
            _sequence.Play();

            while (timer < _explosionFlashesTime)
            {
                // An active flash is cut when the hotspot is off. Since && binds tighter than ||,
                // a new flash is tried when none exists yet, or when the last one ended and the
                // hotspot is on.
                if (flashTween != null && flashTween.active && !_isOn)
                {
                    flashTween.Kill();
                }
                else if (flashTween == null || !flashTween.active && _isOn)
                {
                    var rand = Random.Range(0.0f, 1.0f);
                    // Excluding exactly 1 skips the first frame; flashes then fire with chance
                    // equal to probability, so they thin out. Each dims for random time times (1 -
                    // probability), e.g. 0.3 s at 0.8 gives 0.06 s, then yoyos back.
                    if (rand <= probability && probability < 1.0f)
                    {
                        flashTween = DOTween.To(() => _lightCone.intensity,
                                                x => _lightCone.intensity = x, 
                                                0.0f, 
                                                Random.Range(_explosionMinSingleFlashTime, _explosionMaxSingleFlashTime) * (1.0f - probability))
                                            .SetEase(_explosionTurnOff)
                                            .SetLoops(2, LoopType.Yoyo);
                    }
                }

                timer += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }

            // Restores the cone and swarm to the state _isOn records after flicker.
            if (_isOn)
            {
                ActivateOnEffects();
            }
            else
            {
                DeactivateAllEffects();
            }

            _explosionLightEffects = false;
            yield return null;
        }

        /// <summary>
        /// Mathf.Lerp clamps the fraction to 0–1, so curve values outside that range hold at the
        /// ends.
        /// </summary>
        private void UpdateLightCone(Light2D light, LightConeInfo startInfo, LightConeInfo endInfo, float lerpPercentage)
        {
            light.pointLightInnerAngle = Mathf.Lerp(startInfo.ConeInnerAngle, endInfo.ConeInnerAngle, lerpPercentage);
            light.pointLightOuterAngle = Mathf.Lerp(startInfo.ConeOuterAngle, endInfo.ConeOuterAngle, lerpPercentage);
            light.intensity = Mathf.Lerp(startInfo.ConeIntensity, endInfo.ConeIntensity, lerpPercentage);
        }

        private void ActivateForceFieldOnTransform(Vector3 to, Vector3 from)
        {
            _forceField.gameObject.SetActive(true);
            _forceField.transform.position = to;
            _forceField.gravity = _maxSwarmGravity;
            // Reaches one unit past the source, e.g. points 3 units apart give an endRange of 4.
            _forceField.endRange = Vector3.Distance(to, from) + 1;
        }

        /// <summary>
        /// Returns the force field to its parent's origin with no pull, ready for the next
        /// activation.
        /// </summary>
        private void DisableAndResetForceField()
        {
            _forceField.gameObject.SetActive(false);
            _forceField.transform.localPosition = Vector3.zero;
            _forceField.gravity = 0.0f;
            _forceField.endRange = 0.0f;
        }

        [Header("Falling Lightswarm Effects")]
        [SerializeField]
        private ParticleSystem _lightSwarmFalling;

        [SerializeField]
        private ParticleSystemForceField _forceField;

        [Header("Lightcone effects")]

        [SerializeField] 
        private Light2D _lightCone;

        [SerializeField]
        private AnimationCurve _lightConeCurve = new AnimationCurve();

        /// <summary>
        /// Lit cone shape captured once by Initialization; every on-state restore copies from it.
        /// </summary>
        private LightConeInfo _startConeInfo;
        
        private bool _coneInitialized = false;

        [Header("Lightdrive Effects")]

        [SerializeField] 
        private ParticleSystem _lightdriveParticles;

        

        [SerializeField] 
        private ParticleSystem _lightdriveSparks;

        [SerializeField] 
        private Light2D _lightdriveLight;

        [SerializeField]
        private LayerMask _lightbulletMask;

        /// <summary>
        /// Shared by bullet punches and explosions; each kills the old one before making a new one.
        /// </summary>
        private Sequence _sequence;

        /// <summary>
        /// Handles let each entry point stop an earlier transition before starting another.
        /// </summary>
        private Coroutine _turningOnCoroutine = null;
        private Coroutine _turningOffCoroutine = null;
        private Coroutine _revertEffectCoroutine = null;



        /// <summary>
        /// Snaps everything to the lit state without animation: force field off, swarm playing,
        /// cone at the captured shape.
        /// </summary>
        private void ActivateOnEffects()
        {
            DisableAndResetForceField();
            _lightSwarmFalling.gameObject.SetActive(true);
            _lightSwarmFalling.Play();
            _lightCone.intensity = _startConeInfo.ConeIntensity;
            _lightCone.pointLightInnerAngle = _startConeInfo.ConeInnerAngle;
            _lightCone.pointLightOuterAngle = _startConeInfo.ConeOuterAngle;

            _lightCone.intensity = _startConeInfo.ConeIntensity;

            _isOn = true;
        }

        /// <summary>
        /// Snaps everything to the dark state: force field off, swarm hidden, cone angles and
        /// intensity zero.
        /// </summary>
        private void DeactivateAllEffects()
        {
            DisableAndResetForceField();
            _lightSwarmFalling.gameObject.SetActive(false);
            _lightSwarmFalling.Stop();
            _lightCone.intensity = 0.0f;
            _lightCone.pointLightInnerAngle = 0.0f;
            _lightCone.pointLightOuterAngle = 0.0f;

            _lightCone.intensity = 0.0f;

            _isOn = false;
        }
    }
}
