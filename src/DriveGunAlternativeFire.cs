/*
 * Plays a timed charge-and-explosion effect on sprites, particles, post-processing volumes, a wind
 * zone and camera impulses, and briefly slows game time. ActivateAlternativeFire builds one
 * DOTween sequence in which every tween and callback is placed at an absolute offset from
 * activation, then starts one coroutine per slow-motion entry. RevertEffects kills that sequence
 * and plays a short fade-back sequence. Both sequences end in TerminateEffect, which snaps every
 * value back to its resting state. Start must run first, because the reset code restores a scale
 * and a particle size that Start captures.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using DG.DeExtensions;
using Cinemachine;
using UnityEngine.Rendering.PostProcessing;
using InputStatus = SelveRa.EvbeLia.InputStatus;


namespace SelveRa.EvbeLia
{
    public class DriveGunAlternativeFire : MonoBehaviour
    {
        #region Declarations
        #region Structures
        /// <summary>
        /// StartAt is the offset in seconds from the start of the sequence at which GenerateImpulse
        /// fires; entries are only used while _InsertCinemachineImpulses is set.
        /// </summary>
        [System.Serializable]
        public struct CameraImpulse
        {
            public CinemachineImpulseSource CinemachineImpulse;
            [Min(0)]
            public float StartAt;
        }
        /// <summary>
        /// Read by ManageSlowDown; if Duration is shorter than TimeToSlowDown plus TimeToSpeedUp,
        /// the slow-down phase wins, because it is tested first.
        /// </summary>
        [System.Serializable]
        public struct SlowMotion
        {
            [Range(0, 1), Tooltip("Time scale value.")]
            public float TimeValue;
            [Min(0), Tooltip("Start after this number of seconds (in game time).")]
            public float StartAt;
            [Min(0), Tooltip("The duration of slow down (in real time).")]
            public float Duration;
            [Min(0), Tooltip("The time required to change from 1 to the TimeValue (in real time).")]
            public float TimeToSlowDown;
            [Min(0), Tooltip("The time required to change from TimeValue to 1 (in real time).")]
            public float TimeToSpeedUp;
            [Tooltip("The time change curve.")]
            public AnimationCurve SlowDownCurve;
            [Tooltip("The time change curve.")]
            public AnimationCurve SpeedUpCurve;
        }
        #endregion

        [Header("Charge Particles")]
        [SerializeField]
        List<ParticleSystem> _chargeParticles = new();
        [SerializeField]
        float _chargeParticlesDelay = 0;
        [SerializeField]
        float _chargeParticlesDuration = 2f;

        [Header("Glow")]
        [SerializeField]
        SpriteRenderer _glowCharge;
        [SerializeField]
        float _glowChargeDelay = 2f;
        /// <summary>
        /// Each flash is one fade up plus one fade down, so the tween loops twice this many times
        /// in Yoyo mode; with 5 flashes and a 0.5 s switch time the glow lasts 2 × 5 × 0.5 = 5
        /// seconds.
        /// </summary>
        [SerializeField]
        int _glowChargeNumberFlashes = 5;
        [SerializeField]
        float _glowChargeSwitchTime = 0.5f;
        [SerializeField]
        AnimationCurve _glowChargeCurve = new();
        /// <summary>
        /// Alpha is given in 0–255 and divided by 255 for DOFade, which expects 0–1; 255 gives full
        /// opacity.
        /// </summary>
        [SerializeField, Range(0, 255)]
        int _glowChargeMaxAlpha = 255;

        [Header("Flare")]
        [SerializeField]
        SpriteRenderer _flare;
        [SerializeField]
        float _flareDelay = 1;
        [SerializeField]
        float _flareSwitchTime = 0.3f;
        /// <summary>
        /// The flare fades in at _flareDelay and starts fading out at _flareDelay plus this value;
        /// with the defaults it fades in at 1 s and out at 2 s.
        /// </summary>
        [SerializeField]
        float _flareVisibleTime = 1;
        [SerializeField]
        AnimationCurve _flareSwitchCurve = new();
        [SerializeField, Range(0, 255)]
        int _flareMaxAlpha = 255;

        [Header("Flare flash")]
        [SerializeField]
        SpriteRenderer _flareFlash;
        [SerializeField]
        float _flareFlashDelay = 2f;
        /// <summary>
        /// Same Yoyo rule as the glow: the flash tween loops 2 × this count times.
        /// </summary>
        [SerializeField]
        int _flareFlashNumberFlashes = 5;
        [SerializeField]
        float _flareFlashSwitchTime = 0.5f;
        [SerializeField]
        AnimationCurve _flareFlashCurve = new();
        [SerializeField, Range(0, 255)]
        int _flareFlashMaxAlpha = 255;

        [Header("Circle before explosion")]
        [SerializeField]
        SpriteRenderer _circleBeforeExplosion;
        [SerializeField]
        float _circleBeforeExplosionDelay = 1.6f;
        [SerializeField]
        float _circleBeforeExplosionTimeFade = 0.1f;
        [SerializeField]
        float _circleBeforeExplosionTimeScale = 0.3f;
        [SerializeField]
        AnimationCurve _circleBeforeExplosionCurve = new();
        /// <summary>
        /// Divided by 255, so the default 100 gives an alpha of about 0.39.
        /// </summary>
        [SerializeField, Range(0, 255)]
        int _circleBeforeExplosionMaxAlpha = 100;
        [SerializeField]
        float _circleBeforeExplosionRevertTime = 0.3f;
        /// <summary>
        /// Captured in Start because the charge shrinks the circle to zero, and the reset code
        /// needs the full size back.
        /// </summary>
        Vector3 _circleBeforeExplosionInitialScale;

        [Header("Explosion")]
        [SerializeField]
        SpriteRenderer _explosion;
        [SerializeField]
        float _explosionMaxScale = 5f;
        [SerializeField]
        float _explosionDelay = 2f;
        [SerializeField]
        float _explosionTime = 0.2f;
        [SerializeField]
        AnimationCurve _explosionCurve = new();

        [Header("Charge Post-Processing")]
        [SerializeField]
        PostProcessVolume _ppVolumeCharge;
        [SerializeField]
        float _ppVolumeChargeMaxWeight = 1;
        [SerializeField]
        float _ppVolumeChargeDelay = 0.5f;
        [SerializeField]
        float _ppVolumeChargeTime = 2f;
        [SerializeField]
        AnimationCurve _ppVolumeChargeCurve = new();
        [SerializeField]
        float _ppVolumeChargeRevertTime = 0.5f;
        [Header("Explosion Post-Processing")]
        [SerializeField]
        PostProcessVolume _ppVolumeExplosion;
        /// <summary>
        /// The explosion tween's getter returns this field, not the volume's weight, so the weight
        /// jumps to this value and then eases down to 0 over _ppVolumeExplosionTime.
        /// </summary>
        [SerializeField]
        float _ppVolumeExplosionWeight = 2;
        [SerializeField]
        float _ppVolumeExplosionDelay = 2.1f;
        [SerializeField]
        float _ppVolumeExplosionTime = 5f;
        [SerializeField]
        AnimationCurve _ppVolumeExplosionCurve = new();

        [Header("Wind Zone")]
        [SerializeField]
        WindZone _windZone;
        [SerializeField]
        float _windZoneChargeMaxRadius = 50;
        /// <summary>
        /// A negative force reverses the wind direction during the charge, while the explosion
        /// value below is positive.
        /// </summary>
        [SerializeField]
        float _windZoneChargeMaxWindForce = -50;
        [SerializeField]
        float _windZoneChargeTime = 1.9f;
        [SerializeField]
        AnimationCurve _windZoneChargeCurve = new();
        [SerializeField]
        float _windZoneChargeDelay = 0;
        [SerializeField]
        float _windZoneExplosionDelay = 2f;
        [SerializeField]
        float _windZoneExplosionMaxRadius = 50;
        [SerializeField]
        float _windZoneExplosionMaxWindForce = 500;
        [SerializeField]
        float _windZoneExplosionScaleTime = 0.5f;
        [SerializeField]
        AnimationCurve _windZoneExplosionScaleCurve = new();
        [SerializeField]
        float _windZoneExplosionSlowDownTime = 5f;
        [SerializeField]
        AnimationCurve _windZoneExplosionSlowDownCurve = new();

        [Header("Particles after explosion")]
        [SerializeField]
        ParticleSystem _particlesAfterExplosion;
        [SerializeField]
        float _particleAfterExplosionDelay = 3f;
        [SerializeField]
        float _particleAfterExplosionDuration = 5f;
        /// <summary>
        /// Captured in Start so each activation scales from the authored size instead of
        /// compounding the previous scaling.
        /// </summary>
        float _particlesAfterExplosionInitialSize;

        [Header("Slow Motion")]
        [SerializeField]
        bool _InsertSlowMotion = true;
        [SerializeField]
        List<SlowMotion> _slowMotionEffects = new();

        [Header("Cinemachine Impulses")]
        [SerializeField]
        bool _InsertCinemachineImpulses = true;
        [SerializeField]
        List<CameraImpulse> _cinemachineImpulses = new();

        /// <summary>
        /// Only one sequence is kept; each entry point kills the current one before building
        /// another.
        /// </summary>
        Sequence _animationSequence;
        /// <summary>
        /// The orthographic size at which the after-explosion particles keep their authored size.
        /// </summary>
        const float _CAMERA_STANDARD_SIZE = 15;
        /// <summary>
        /// True from activation until the explosion callback at _explosionDelay, or until
        /// TerminateEffect runs.
        /// </summary>
        public bool IsCharging { get; private set; } = false;
        #endregion



        #region UnityFunctions
        /// <summary>
        /// Must run before any activation or reset; until then both captured values are zero.
        /// </summary>
        void Start()
        {
            _circleBeforeExplosionInitialScale = _circleBeforeExplosion.transform.localScale;
            _particlesAfterExplosionInitialSize = _particlesAfterExplosion.main.startSize.constant;
        }
        #endregion



        #region Public Functions
        // Activate alternative fire effect
        public void ActivateAlternativeFire()
        {
            IsCharging = true;

            // Create sequence
            if (_animationSequence != null)
                _animationSequence.Kill();
            // Insert places each tween at an absolute time, so effects with different delays
            // overlap rather than play one after another.
            _animationSequence = DOTween.Sequence();

            // Start charge particles
            for (int i = 0; i < _chargeParticles.Count; i++)
            {
                // Play and Stop are passed as method groups, so each particle system runs for
                // _chargeParticlesDuration starting at _chargeParticlesDelay.
                _animationSequence.InsertCallback(_chargeParticlesDelay, _chargeParticles[i].Play);
                _animationSequence.InsertCallback(_chargeParticlesDelay + _chargeParticlesDuration, _chargeParticles[i].Stop);
            }

            // _flare
            _animationSequence.Insert(_flareDelay, DOTweenModuleSprite.DOFade(_flare, _flareMaxAlpha / 255f, _flareSwitchTime).SetEase(_flareSwitchCurve));
            _animationSequence.Insert(_flareDelay + _flareVisibleTime, DOTweenModuleSprite.DOFade(_flare, 0, _flareSwitchTime).SetEase(_flareSwitchCurve));

            // _flareFlash
            _animationSequence.Insert(_flareFlashDelay, DOTweenModuleSprite.DOFade(_flareFlash, _flareFlashMaxAlpha / 255f, _flareFlashSwitchTime).SetLoops(2 * _flareFlashNumberFlashes, LoopType.Yoyo).SetEase(_flareFlashCurve));

            // _glowCharge
            _animationSequence.Insert(_glowChargeDelay, DOTweenModuleSprite.DOFade(_glowCharge, _glowChargeMaxAlpha / 255f, _glowChargeSwitchTime).SetLoops(2 * _glowChargeNumberFlashes, LoopType.Yoyo).SetEase(_glowChargeCurve));

            // _circleBeforeExplosion
            _animationSequence.Insert(_circleBeforeExplosionDelay, DOTweenModuleSprite.DOFade(_circleBeforeExplosion, _circleBeforeExplosionMaxAlpha / 255f, _circleBeforeExplosionTimeFade));
            _animationSequence.Insert(_circleBeforeExplosionDelay, _circleBeforeExplosion.transform.DOScale(Vector3.zero, _circleBeforeExplosionTimeScale).SetEase(_circleBeforeExplosionCurve));
            // The explosion moment: charging ends and the world position is sent out at the same
            // time as the explosion sprite starts scaling.
            _animationSequence.InsertCallback(_explosionDelay, () =>
            {
                IsCharging = false;
                GameEvents.AlternativeFireExplosion.Trigger(transform.position);
            });

            // _explosion
            _animationSequence.Insert(_explosionDelay, _explosion.transform.DOScale(new Vector3(_explosionMaxScale, _explosionMaxScale, 1), _explosionTime).SetEase(_explosionCurve));
            _animationSequence.Insert(_circleBeforeExplosionDelay, _circleBeforeExplosion.transform.DOScale(Vector3.zero, _circleBeforeExplosionTimeScale).SetEase(_circleBeforeExplosionCurve));

            // _windZone
            _animationSequence.Insert(_windZoneChargeDelay, DOTween.To(() => _windZone.radius, x => _windZone.radius = x, _windZoneChargeMaxRadius, _windZoneChargeTime).SetEase(_windZoneChargeCurve));
            // Radius and wind force share the charge duration and curve, so the zone grows and
            // strengthens together.
            _animationSequence.Insert(_windZoneChargeDelay, DOTween.To(() => _windZone.windMain, x => _windZone.windMain = x, _windZoneChargeMaxWindForce, _windZoneChargeTime).SetEase(_windZoneChargeCurve));
            // At the explosion the radius eases to the explosion radius over the short scale time.
            _animationSequence.Insert(_windZoneExplosionDelay, DOTween.To(() => _windZone.radius, x => _windZone.radius = x, _windZoneExplosionMaxRadius, _windZoneExplosionScaleTime).SetEase(_windZoneExplosionScaleCurve));
            // The getter returns the explosion-force field, so windMain jumps to that force and
            // decays to 0 over the slow-down time.
            _animationSequence.Insert(_windZoneExplosionDelay, DOTween.To(() => _windZoneExplosionMaxWindForce, x => _windZone.windMain = x, 0, _windZoneExplosionSlowDownTime).SetEase(_windZoneExplosionSlowDownCurve));

            // _ppVolumeCharge
            _animationSequence.Insert(_ppVolumeChargeDelay, DOTween.To(() => _ppVolumeCharge.weight, x => _ppVolumeCharge.weight = x, _ppVolumeChargeMaxWeight, _ppVolumeChargeTime).SetEase(_ppVolumeChargeCurve).OnComplete(() =>
            {
                // The charge look is cut off as soon as the ramp ends; with the defaults it ramps
                // from 0.5 s to 2.5 s and then snaps to 0.
                _ppVolumeCharge.weight = 0;
            }));

            // _ppVolumeExplosion
            _animationSequence.Insert(_ppVolumeExplosionDelay, DOTween.To(() => _ppVolumeExplosionWeight, x => _ppVolumeExplosion.weight = x, 0f, _ppVolumeExplosionTime).SetEase(_ppVolumeExplosionCurve));

            // Insert impulses
            if (_InsertCinemachineImpulses)
                for (int i = 0; i < _cinemachineImpulses.Count; i++)
                    _animationSequence.InsertCallback(_cinemachineImpulses[i].StartAt, _cinemachineImpulses[i].CinemachineImpulse.GenerateImpulse);

            // Change particle size depends of camera size
            ParticleSystem.MainModule mainModule = _particlesAfterExplosion.main;
            // Size scales linearly with the camera's orthographic size; an authored size of 2 at
            // an orthographic size of 30 becomes 2 × 30 / 15 = 4.
            mainModule.startSize = new ParticleSystem.MinMaxCurve(_particlesAfterExplosionInitialSize * (CameraManager.Instance.CameraMain.orthographicSize / _CAMERA_STANDARD_SIZE));
            // Set before the sequence plays, so the size reflects the camera at activation, not at
            // the time of the explosion.
            _animationSequence.InsertCallback(_particleAfterExplosionDelay, _particlesAfterExplosion.Play);
            _animationSequence.InsertCallback(_particleAfterExplosionDelay + _particleAfterExplosionDuration, _particlesAfterExplosion.Stop);

            // Set callback when animation completed
            _animationSequence.OnComplete(TerminateEffect);

            // Play
            _animationSequence.Play();

            // DeviceFXManager
            InputDeviceManager.Instance.DeviceFXManager.StartVibrationWave(InputStatus.VibrationWaveType.AlternativeFire, InputStatus.VibrationPriority.High, 5f, 1f);

            // Slow down effects
            if (_InsertSlowMotion)
                SetSlowDownEffects();
        }


        // Revert all alternative fire effect
        public void RevertEffects()
        {
            // If the effect is in progress
            if (_animationSequence != null)
                _animationSequence.Kill();
            // Cancels the ManageSlowDown coroutines, which would otherwise keep writing
            // Time.timeScale after this reset.
            StopAllCoroutines();
            Time.timeScale = 1;

            // Stop effects
            foreach (ParticleSystem particleSystem in _chargeParticles)
                particleSystem.Stop();

            // A fresh sequence animates the remaining values back instead of cutting them.
            _animationSequence = DOTween.Sequence();

            // Only the alpha is cleared; the RGB values are kept for the next activation.
            _glowCharge.color = new Color(_glowCharge.color.r, _glowCharge.color.g, _glowCharge.color.b, 0);
            _flare.color = new Color(_flare.color.r, _flare.color.g, _flare.color.b, 0);
            _flareFlash.color = new Color(_flareFlash.color.r, _flareFlash.color.g, _flareFlash.color.b, 0);

            _windZone.windMain = 0;
            _windZone.radius = 0;

            _circleBeforeExplosion.transform.localScale = _circleBeforeExplosionInitialScale;
            _circleBeforeExplosion.color = _circleBeforeExplosion.color.SetAlpha(0);

            _animationSequence.Insert(0, DOTweenModuleSprite.DOFade(_circleBeforeExplosion, 0, _circleBeforeExplosionRevertTime));
            _animationSequence.Insert(0, _circleBeforeExplosion.transform.DOScale(_circleBeforeExplosionInitialScale, _circleBeforeExplosionRevertTime).SetEase(_circleBeforeExplosionCurve));
            // Fades the charge volume from its current weight, so a revert mid-ramp shrinks
            // smoothly.
            _animationSequence.Insert(0f, DOTween.To(() => _ppVolumeCharge.weight, x => _ppVolumeCharge.weight = x, 0, _ppVolumeChargeRevertTime));

            // Set callback when animation completed
            _animationSequence.OnComplete(TerminateEffect);

            // Play
            _animationSequence.Play();

            // DeviceFXManager
            InputDeviceManager.Instance.DeviceFXManager.ResetVibration();
        }
        #endregion



        #region Private Functions
        // Terminate all alternative fire effect to reset the main parameters without animation
        public void TerminateEffect()
        {
            // Also used as the OnComplete of both sequences, so every run, finished or reverted,
            // ends in this hard reset.
            IsCharging = false;

            // If the effect is in progress
            if (_animationSequence != null)
                _animationSequence.Kill();
            StopAllCoroutines();
            Time.timeScale = 1;

            // Stop effects
            foreach (ParticleSystem particleSystem in _chargeParticles)
                particleSystem.Stop();
            // Only stopped here, not in RevertEffects; the revert sequence still reaches this
            // through OnComplete.
            _particlesAfterExplosion.Stop();

            _glowCharge.color = new Color(_glowCharge.color.r, _glowCharge.color.g, _glowCharge.color.b, 0);
            _flare.color = new Color(_flare.color.r, _flare.color.g, _flare.color.b, 0);
            _flareFlash.color = new Color(_flareFlash.color.r, _flareFlash.color.g, _flareFlash.color.b, 0);

            // DOScale tweens from the current scale, so restoring full size lets the next charge
            // shrink the circle from its authored size.
            _circleBeforeExplosion.transform.localScale = _circleBeforeExplosionInitialScale;
            _circleBeforeExplosion.color = _circleBeforeExplosion.color.SetAlpha(0);

            // Likewise, a zero scale makes the next explosion grow from nothing.
            _explosion.transform.localScale = Vector3.zero;

            _ppVolumeCharge.weight = 0;
            _ppVolumeExplosion.weight = 0;

            _windZone.windMain = 0;
            _windZone.radius = 0;
        }

        // Add slow motion
        void SetSlowDownEffects()
        {
            // All coroutines start at once; each waits its own StartAt. Overlapping entries all
            // write Time.timeScale, so the last one to write in a frame decides it.
            foreach (SlowMotion slowDown in _slowMotionEffects)
                StartCoroutine(ManageSlowDown(slowDown));
        }

        // Slow down
        IEnumerator ManageSlowDown(SlowMotion slowDown)
        {
            // Start after this number of seconds
            yield return new WaitForSeconds(slowDown.StartAt);
            // Elapsed real time within the current ramp; reset to 0 in the steady phase so the
            // speed-up curve starts at its beginning.
            float timerCurve = 0;
            // Total real time spent in this slow motion, measured with realtimeSinceStartup so the
            // slowed time scale does not stretch it.
            float timerSlowDown = 0;
            // -1 means there is no previous timestamp yet, so the first Play frame only records
            // the time.
            float timeSpan = -1;

            while (timerSlowDown < slowDown.Duration)
            {
                // The related to the game...
                // ... time does not run when the game is paused or loading a level
                if (GameManager.Instance.GameState.CurrentState == GameStatus.GameStates.Play)
                {
                    // Deltas are only taken once a previous timestamp exists.
                    if (timeSpan != -1)
                    {
                        // Down
                        if (timerSlowDown < slowDown.TimeToSlowDown)
                        {
                            // A TimeToSlowDown of 0 never enters this branch, so the division
                            // below never divides by zero.
                            timerCurve += Time.realtimeSinceStartup - timeSpan;
                            // With TimeValue 0.2 and a curve value of 0.5, the scale is 1 − 0.8 ×
                            // 0.5 = 0.6; a curve value of 1 reaches 0.2.
                            Time.timeScale = 1 - (1 - slowDown.TimeValue) * slowDown.SlowDownCurve.Evaluate(timerCurve / slowDown.TimeToSlowDown);
                        }
                        // Up
                        else if (timerSlowDown > slowDown.Duration - slowDown.TimeToSpeedUp)
                        {
                            // Entered during the last TimeToSpeedUp seconds; with a value of 0
                            // this branch is never reached, because the loop stops at Duration.
                            timerCurve += Time.realtimeSinceStartup - timeSpan;
                            // With TimeValue 0.2 and a curve value of 0.5, the scale is 0.2 + 0.8
                            // × 0.5 = 0.6; a curve value of 1 returns to normal speed.
                            Time.timeScale = slowDown.TimeValue + (1 - slowDown.TimeValue) * slowDown.SpeedUpCurve.Evaluate(timerCurve / slowDown.TimeToSpeedUp);
                        }
                        // Normal
                        else if (Time.timeScale != slowDown.TimeValue || timerCurve != 0)
                        {
                            // Runs once when the steady phase begins, pinning the target scale and
                            // clearing the ramp timer for the speed-up.
                            timerCurve = 0;
                            Time.timeScale = slowDown.TimeValue;
                        }

                        timerSlowDown += Time.realtimeSinceStartup - timeSpan;
                    }

                    // Updated only in Play frames, so the next delta is measured from the last
                    // Play frame.
                    timeSpan = Time.realtimeSinceStartup;
                }

                // Yields once per frame so each step advances by one frame's real time.
                yield return new WaitForEndOfFrame();
            }

            // Restores normal speed even if the last ramp step stopped short of exactly 1.
            Time.timeScale = 1;
            yield return null;
        }
        #endregion
    }
}
