/*
 * Sends a camera impulse to the camera manager using the stored frequency, sustain and decay
 * values. When _vibrateController is set, it also starts a controller vibration whose length is
 * taken from those same values.
 */
using UnityEngine;

namespace SelveRa.EvbeLia
{
    public class CameraProxySignalReceiver : MonoBehaviour
    {
        [SerializeField] private float _impulseFrequencySupport = 1;
        [SerializeField] private float _impulseSustain = 0.2f;
        [SerializeField] private float _impulseDecay = 0.7f;
        [SerializeField] private bool _vibrateController = true;

        /// <summary>
        /// The three setters overwrite the serialized values, so they change only the impulses
        /// played after the call.
        /// </summary>
        public void SetImpulseFrequency(float frequencyGain)
        {
            _impulseFrequencySupport = frequencyGain;
        }

        public void SetImpulseSustain(float impulseSustain)
        {
            _impulseSustain = impulseSustain;
        }

        public void SetImpulseDecay(float impulseDecay)
        {
            _impulseDecay = impulseDecay;
        }

        public void PlayImpulseSignal(float amplitudeGain = 1f)
        {
            CameraManager.Instance.PlayImpulse(amplitudeGain, _impulseFrequencySupport, null, _impulseSustain, _impulseDecay);

            if (_vibrateController)
            {
                // Vibration length is sustain plus half the decay. With the defaults this is 0.2 +
                // 0.7 * 0.5 = 0.55.
                InputDeviceManager.Instance.DeviceFXManager.StartVibrationWave(
                    InputStatus.VibrationWaveType.NormalDecrease,
                    InputStatus.VibrationPriority.Cutscene,
                    _impulseSustain + _impulseDecay * 0.5f);
            }
        }
    }
}
