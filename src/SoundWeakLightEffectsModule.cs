/*
 * Plays a weak-light reaction as a controller vibration and a positioned FMOD sound. The sound
 * instance is created once in Awake and released in OnDestroy. Each PerformEffect moves it to the
 * current position and starts it, ignoring the bullet, switch time and sequence it receives.
 */
using UnityEngine;
using FMODUnity;
using FMOD.Studio;
using DG.Tweening;

namespace SelveRa.EvbeLia
{
    /// <summary>
    /// Weak light effects played with sound.
    /// </summary>
    public class SoundWeakLightEffectsModule : WeaklightEffectsModule
    {
        [EventRef]
        public string _weaklightSound = "";
        private EventInstance _weaklightSoundInstance;

        #region MonoBehaviour

        private void Awake()
        {
            _weaklightSoundInstance = RuntimeManager.CreateInstance(_weaklightSound);
            _weaklightSoundInstance.set3DAttributes(RuntimeUtils.To3DAttributes(transform.position));
        }

        private void OnDestroy()
        {
            // IMMEDIATE cuts the sound with no fade before the instance is released.
            _weaklightSoundInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
            _weaklightSoundInstance.release();
        }

        #endregion
        #region WeaklightEffectsModule

        public override void PerformEffect(LightBullet bullet, float switchTime, Sequence tweenSequence)
        {
            InputDeviceManager.Instance.DeviceFXManager.StartVibrationPulse(InputStatus.VibrationPulseType.
                                                                            TinyFineImpact, InputStatus.
                                                                            VibrationPriority.None, 1);
            // The position is refreshed on each call, since the object may have moved since Awake.
            _weaklightSoundInstance.set3DAttributes(RuntimeUtils.To3DAttributes(transform.position));
            _weaklightSoundInstance.start();
        }
       
        #endregion
    }
}
