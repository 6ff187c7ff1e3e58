/*
 * Holds a priority, a gain and a wave duration set through plain int and float setters. It
 * forwards start and reset calls to InputDeviceManager's DeviceFXManager with those values. Int
 * arguments are cast straight to the vibration enums, so they must match the enum values.
 */
using UnityEngine;

namespace SelveRa.EvbeLia
{
    public class DeviceProxySignalReceiver : MonoBehaviour
    {
        [SerializeField] private InputStatus.VibrationPriority _priority = InputStatus.VibrationPriority.Cutscene;
        [SerializeField] private float _gainMultiplier = 1.0f;
        /// <summary>
        /// The default of -1 makes waves started here loop until a reset or another accepted
        /// request stops them.
        /// </summary>
        [SerializeField] private float _waveDuration = -1f;
        public void SetVibrationPriority(int priority)
        {
            _priority = (InputStatus.VibrationPriority)priority;
        }

        public void SetVibrationGainMultiplier(float gain)
        {
            _gainMultiplier = gain;
        }

        public void SetWaveDuration(float duration)
        {
            _waveDuration = duration;
        }

        public void StartDeviceVibration(int pulseType)
        {
            InputDeviceManager.Instance.DeviceFXManager.StartVibrationPulse((InputStatus.VibrationPulseType)pulseType, _priority, _gainMultiplier);
        }

        public void StartDeviceWave(int waveType)
        {
            InputDeviceManager.Instance.DeviceFXManager.StartVibrationWave((InputStatus.VibrationWaveType)waveType, _priority, _waveDuration, _gainMultiplier);
        }

        /// <summary>
        /// The same value drives both motors at the stored priority. The level holds until a reset
        /// or a replacing request.
        /// </summary>
        public void SetSimpleVibration(float value)
        {
            InputDeviceManager.Instance.DeviceFXManager.SetSimpleVibration(value, value, _priority);
        }

        public void ResetVibration()
        {
            InputDeviceManager.Instance.DeviceFXManager.ResetVibration();
        }
    }
}
