/*
 * Gives a falling column its landing effect: Awake creates one FMOD instance from _soundEvent, and
 * each GenerateImpulseOnLanding call fires this GameObject's Cinemachine impulse source, starts
 * that instance and requests a cutscene-priority controller vibration pulse.
 */
using FMODUnity;
using UnityEngine;

namespace SelveRa.EvbeLia
{
    public class LV2HCutscene3_FallingColumn : MonoBehaviour
    {
        FMOD.Studio.EventInstance _soundEventInstance;
        [Header("Sounds")]
        [EventRef]
        public string _soundEvent = "";

        private void Awake()
        {
            _soundEventInstance =
            RuntimeManager.CreateInstance(_soundEvent);
        }

        public void GenerateImpulseOnLanding()
        {
            GetComponent<Cinemachine.CinemachineImpulseSource>().GenerateImpulse();
            _soundEventInstance.start();

            InputDeviceManager.Instance.DeviceFXManager.
                StartVibrationPulse(InputStatus.VibrationPulseType.HighGrossImpact,
                InputStatus.VibrationPriority.Cutscene,
                1);
        }

    }
}
