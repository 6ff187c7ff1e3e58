using UnityEngine;
using DG.Tweening;
using UnityEngine.Experimental.Rendering.Universal;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using FMODUnity;
using FMOD.Studio;

namespace SelveRa.EvbeLia
{
    /// <summary>
    /// Drive gun feedback when a held light charge weakens: dims and narrows the light sight,
    /// pulses vibration and plays a positioned sound.
    /// </summary>
    public class DriveGunWeaklightModule : WeaklightEffectsModule
    {
        [EventRef] public string _weaklightSound = "";
        private EventInstance _weaklightSoundInstance;

        [SerializeField][Tooltip("The light sight of the drivegun.")]
        private Light2D _lightSight;
        [SerializeField][Range(0, 1)][Tooltip("The percentage of the cone light sight angle when the effect is performed.")]
        private float _percentageConeAngleFlash = 0.8f;
        [SerializeField][Range(0, 1)][Tooltip("The percentage of the light sight intensity when the effect is performed.")]
        private float _percentageConeIntensityFlash = 0.5f;
        [SerializeField][Min(0)][Tooltip("The duration of a single flash of the glow effect when the drive gun absorb the first donut.")]
        private float _glowFlashTime = .5f;
        [SerializeField][Min(0)][Tooltip("The number of flashes of the glow effect when the drive gun absorb the first donut.")]
        private int _glowNumberFlashes = 4;

        private Tween _insertionGlowTween;


        void Awake()
        {
            // One FMOD instance is created per module and reused, so each weaklight restarts the
            // same sound instead of spawning new ones.
            _weaklightSoundInstance = RuntimeManager.CreateInstance(_weaklightSound);
            _weaklightSoundInstance.set3DAttributes(RuntimeUtils.To3DAttributes(transform.position));
        }

        private void OnDestroy()
        {
            _weaklightSoundInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
            _weaklightSoundInstance.release();
        }

        /// <summary>
        /// Modifies the light sight when the drivegun weaklights a bullet.
        /// 
        /// The TweenSequence increases from the current value of the parameter to 
        /// the current value multiplied by a percentage.
        /// </summary>
        /// <param name="switchTime">Duration of the Tween.</param>
        public override void PerformEffect(LightBullet bullet, float switchTime, Sequence tweenSequence)
        {
            // Modifies the current cone angle sight of the drivegun
            tweenSequence.Insert(0, DOTween.To(
                                        () => _lightSight.pointLightOuterAngle,
                                        x => _lightSight.pointLightOuterAngle = x,
                                        _lightSight.pointLightOuterAngle * _percentageConeAngleFlash,
                                        switchTime).SetLoops(2, LoopType.Yoyo).SetDelay(bullet.WeaklightDelay));
            // Modifies the current cone intensity sight of the drivegun
            tweenSequence.Insert(0, DOTween.To(
                                        () => _lightSight.intensity,
                                        x => _lightSight.intensity = x,
                                        _lightSight.intensity * _percentageConeIntensityFlash,
                                        switchTime).SetLoops(2, LoopType.Yoyo).SetDelay(bullet.WeaklightDelay));
            // Vibration and sound fire immediately when the effect is queued, not after the
            // bullet's weaklight delay applied to the tweens.
            InputDeviceManager.Instance.DeviceFXManager.StartVibrationPulse(InputStatus.VibrationPulseType.TinyFineImpact, InputStatus.VibrationPriority.None, 1);
            // Position is refreshed before each start because the gun moves after Awake.
            _weaklightSoundInstance.set3DAttributes(RuntimeUtils.To3DAttributes(transform.position));
            _weaklightSoundInstance.start();
        }

        /// <summary>
        /// Plays the glow effect of the indicator when the drivegun absorb the first donut.
        /// </summary> 
        public override float PlayFirstEffect(Tween tweenSwitchOn)
        {
            // Returns zero when there is no indicator or no flashes, so callers add no extra wait.
            float delay = 0;
            // The Equals(null) check also catches a destroyed Unity object that is not a true C#
            // null.
            if (Indicator != null && !Indicator.Equals(null) && _glowNumberFlashes > 0)
            {
                // Waiting for the whole SwitchOn tween duration keeps the glow from overlapping
                // the switch animation.
                if(tweenSwitchOn != null && tweenSwitchOn.IsActive())
                {
                    // Delays the start of the glow from the last SwitchOn tween interpolation
                    delay = tweenSwitchOn.Duration();
                }
                // Fades the donut indicator in and out
                _insertionGlowTween = Indicator.DOFade(0, _glowFlashTime)
                                        .SetLoops(_glowNumberFlashes * 2, LoopType.Yoyo)
                                        .SetDelay(delay)
                                        .SetId(Indicator);
                // Each flash is one fade out plus one fade back, so the total is flashes times
                // time times two plus the delay; with 4 flashes of 0.5 s and no delay this is 4
                // seconds.
                return _glowNumberFlashes * _glowFlashTime * 2 + delay;
            }
            else return 0;
        }
    }
}
