/*
 * Drives gamepad rumble and DualSense haptics through one shared priority gate. A start request is
 * dropped when vibration is off in settings or when its priority casts to a lower int than the
 * current one. Otherwise it stops the running effect coroutine and any pending reset, records its
 * priority, then sets fixed speeds, runs a timed pulse, or runs a curve-driven wave. The last
 * computed speeds are kept in two fields even when no motor is driven, so PauseHaptics can silence
 * the pad and ResumeHaptics can restore the current level.
 */
using MoreMountains.Tools;
using System.Collections;
using UnityEngine;
using UnityEngine.InputSystem;
using UniSense;

namespace SelveRa.EvbeLia
{
    public class DeviceFXManager : MonoBehaviour, MMEventListener<GameEvents.JoyconSwitchReset>
    {
        /// <summary>
        /// One cached yield instruction is reused by both effect coroutines, so the per-frame wait
        /// allocates nothing new.
        /// </summary>
        private WaitForEndOfFrame _waitForEndOfFrame = new WaitForEndOfFrame();

        /// <summary>
        /// Elapsed scaled time of the running pulse or wave. Both coroutines share it, and only one
        /// runs at a time because each accepted start request stops the previous coroutine before
        /// launching its own.
        /// </summary>
        private float _supportCoroutineTimer;
        /// <summary>
        /// Phase in the range 0 to 1, read only by looping waves.
        /// </summary>
        private float _supportWaveTimer;
        /// <summary>
        /// Int value of the priority that owns the motors. A request is rejected only when its
        /// value is strictly lower, so an equal priority replaces the current effect. For example,
        /// with 2 stored, a request cast to 1 is dropped, while 2 or 3 takes over.
        /// </summary>
        private int _currentVibrationPriority;

        private Coroutine _vibrationCoroutine;
        private Coroutine _resetCoroutine;

        /// <summary>
        /// Last speeds commanded or computed, stored even while the keyboard is active or the game
        /// is paused. ResumeHaptics reapplies them.
        /// </summary>
        private float _currentMotorSpeedLeft;
        private float _currentMotorSpeedRight;

        private void Awake()
        {
            // Paired with the unsubscribe in OnDestroy, so the listener is removed when this
            // object goes away.
            this.MMEventStartListening<GameEvents.JoyconSwitchReset>();
        }

        public void SetSimpleVibration(float leftMotor, float rightMotor, InputStatus.VibrationPriority priority = InputStatus.VibrationPriority.Cutscene)
        {
            // With vibration off in settings the request returns before anything is stopped, so a
            // running effect keeps going.
            if (!GameManager.Instance.GetVibrationSettings())
            {
                return;
            }

            if ((int)priority < _currentVibrationPriority)
            {
                return;
            }

            // Stopping the pulse or wave coroutine keeps it from overwriting these speeds on its
            // next frame, or from zeroing them when its timer runs out.
            if (_vibrationCoroutine != null)
            {
                StopCoroutine(_vibrationCoroutine);
            }

            // Cancels the pending second zero from ResetVibration, which would otherwise cut these
            // new speeds one frame later.
            if (_resetCoroutine != null)
            {
                StopCoroutine(_resetCoroutine);
            }

            // No timer follows. These speeds and this priority hold until ResetVibration,
            // ResetPriority or another accepted request replaces them, so lower priorities stay
            // blocked meanwhile.
            _currentVibrationPriority = (int)priority;

            // Speeds are sent only when a gamepad exists and the active device is not the
            // keyboard, but they are stored either way.
            if (Gamepad.current != null && InputDeviceManager.Instance.CurrentInputDevice != InputStatus.InputDevice.Keyboard)
            {
                Gamepad.current.SetMotorSpeeds(leftMotor, rightMotor);
            }
            _currentMotorSpeedLeft = leftMotor;
            _currentMotorSpeedRight = rightMotor;
        }

        /// <summary>
        /// Not gated by settings or priority, so it always stops any effect and clears the
        /// priority.
        /// </summary>
        public void ResetVibration()
        {
            if (_vibrationCoroutine != null)
            {
                StopCoroutine(_vibrationCoroutine);
            }

            if (_resetCoroutine != null)
            {
                StopCoroutine(_resetCoroutine);
            }

            _currentVibrationPriority = (int)InputStatus.VibrationPriority.None;

            if (Gamepad.current != null)
            {
                Gamepad.current.SetMotorSpeeds(0, 0);
                // The motors are zeroed now and zeroed again one frame later by this coroutine.
                _resetCoroutine = StartCoroutine(ResetMotorSpeedsWithDelay());
            }
            _currentMotorSpeedLeft = 0.0f;
            _currentMotorSpeedRight = 0.0f;
        }

        /// <summary>
        /// Because of yield return null, the zero command is repeated only after the next frame's
        /// Update.
        /// </summary>
        private IEnumerator ResetMotorSpeedsWithDelay()
        {
            yield return null;
            if (Gamepad.current != null)
            {
                Gamepad.current.SetMotorSpeeds(0, 0);
            }
        }

        /// <summary>
        /// Opens the priority gate without touching the motors. A lower-priority request can then
        /// take over while the current speeds keep running.
        /// </summary>
        public void ResetPriority()
        {
            _currentVibrationPriority = (int)InputStatus.VibrationPriority.None;
        }

        /// <summary>
        /// The pulse type's int value indexes VibrationPulsePresets. Both strengths are scaled by
        /// gainMultiplier and applied at once, and a coroutine turns them off after the preset's
        /// PulseTime.
        /// </summary>
        public void StartVibrationPulse(InputStatus.VibrationPulseType pulseType, InputStatus.VibrationPriority priority, float gainMultiplier = 1.0f)
        {
            if (!GameManager.Instance.GetVibrationSettings())
            {
                return;
            }

            if ((int)priority < _currentVibrationPriority)
            {
                return;
            }

            if(_vibrationCoroutine != null)
            {
                StopCoroutine(_vibrationCoroutine);
            }

            if(_resetCoroutine != null)
            {
                StopCoroutine(_resetCoroutine);
            }

            _currentVibrationPriority = (int)priority;

            if (Gamepad.current != null && InputDeviceManager.Instance.CurrentInputDevice != InputStatus.InputDevice.Keyboard)
            {
                Gamepad.current.SetMotorSpeeds(
                InputStatus.VibrationPulsePresets[(int)pulseType].LeftMotorStrength * gainMultiplier,
                InputStatus.VibrationPulsePresets[(int)pulseType].RightMotorStrength * gainMultiplier);
            }
            _currentMotorSpeedLeft = InputStatus.VibrationPulsePresets[(int)pulseType].LeftMotorStrength * gainMultiplier;
            _currentMotorSpeedRight = InputStatus.VibrationPulsePresets[(int)pulseType].RightMotorStrength * gainMultiplier;

            // For example, a PulseTime of 0.2 at a steady 60 frames per second ends after about 12
            // frames.
            _vibrationCoroutine = StartCoroutine(VibrationPulseCoroutine(InputStatus.VibrationPulsePresets[(int)pulseType].PulseTime));
        }

        /// <summary>
        /// Counts Time.deltaTime, which follows Time.timeScale, so the pulse lasts that much game
        /// time. The end step zeroes the motors, the stored speeds and the priority, unless a newer
        /// request stopped the coroutine first.
        /// </summary>
        private IEnumerator VibrationPulseCoroutine(float time)
        {
            _supportCoroutineTimer = 0.0f;

            while (_supportCoroutineTimer < time)
            {
                _supportCoroutineTimer += Time.deltaTime;
                yield return _waitForEndOfFrame;
            }

            if (Gamepad.current != null && InputDeviceManager.Instance.CurrentInputDevice != InputStatus.InputDevice.Keyboard)
            {
                Gamepad.current.SetMotorSpeeds(0, 0);
            }
            _currentMotorSpeedLeft = 0.0f;
            _currentMotorSpeedRight = 0.0f;
            _currentVibrationPriority = (int)InputStatus.VibrationPriority.None;
            yield return null;
        }

        /// <summary>
        /// A duration of -1 makes the wave loop until another accepted request, ResetVibration or
        /// OnDestroy stops it. Any other value is the run time in scaled seconds.
        /// </summary>
        public void StartVibrationWave(InputStatus.VibrationWaveType waveType, InputStatus.VibrationPriority priority, float duration = -1.0f, float gainMultiplier = 1.0f)
        {
            if (!GameManager.Instance.GetVibrationSettings())
            {
                return;
            }

            if ((int)priority < _currentVibrationPriority)
            {
                return;
            }

            if (_vibrationCoroutine != null)
            {
                StopCoroutine(_vibrationCoroutine);
            }

            if (_resetCoroutine != null)
            {
                StopCoroutine(_resetCoroutine);
            }

            _currentVibrationPriority = (int)priority;

            // StartCoroutine runs the coroutine up to its first yield right away, so the first
            // wave level is applied within this call.
            _vibrationCoroutine = StartCoroutine(VibrationWaveCoroutine(InputStatus.VibrationWavePresets[(int)waveType], duration, gainMultiplier, 0));
        }

        /// <summary>
        /// The leftRight argument is not read. While the game is paused the motors are left off,
        /// and only the stored speeds follow the wave.
        /// </summary>
        private IEnumerator VibrationWaveCoroutine(InputStatus.VibrationWavePreset vibrationWavePreset, float duration, float gainMultiplier, int leftRight)
        {
            _supportCoroutineTimer = 0.0f;
            _supportWaveTimer = 0.0f;

            // A duration of 0, or any negative value other than -1, fails this test at once, so
            // the wave goes straight to the zeroing steps.
            while (_supportCoroutineTimer < duration || duration == -1.0f)
            {
                // In the looping branch the curve is sampled at a phase that wraps every 1 / Speed
                // seconds. The phase is updated after sampling, so the first frame uses phase 0.
                if (duration == -1.0f)
                {
                    if (Gamepad.current != null && InputDeviceManager.Instance.CurrentInputDevice != InputStatus.InputDevice.Keyboard
                        && GameManager.Instance.GameState.CurrentState != GameStatus.GameStates.Pause)
                    {
                        // Each motor value is a Lerp between the preset's minimum and maximum at
                        // the curve value, then scaled by gainMultiplier. Mathf.Lerp clamps its t
                        // to the range 0 to 1.
                        Gamepad.current.SetMotorSpeeds(
                            Mathf.Lerp(
                                vibrationWavePreset.MinleftStrength,
                                vibrationWavePreset.MaxLeftStrength,
                                vibrationWavePreset.Curve.Evaluate(_supportWaveTimer)) * gainMultiplier,
                            Mathf.Lerp(
                                vibrationWavePreset.MinRightStrength,
                                vibrationWavePreset.MaxRightStrength,
                                vibrationWavePreset.Curve.Evaluate(_supportWaveTimer)) * gainMultiplier);
                    }
                    _currentMotorSpeedLeft = Mathf.Lerp(
                                vibrationWavePreset.MinleftStrength,
                                vibrationWavePreset.MaxLeftStrength,
                                vibrationWavePreset.Curve.Evaluate(_supportWaveTimer)) * gainMultiplier;
                    _currentMotorSpeedRight = Mathf.Lerp(
                                vibrationWavePreset.MinRightStrength,
                                vibrationWavePreset.MaxRightStrength,
                                vibrationWavePreset.Curve.Evaluate(_supportWaveTimer)) * gainMultiplier;

                    _supportCoroutineTimer += Time.deltaTime;
                    // For example, Speed 2 with 0.8 seconds elapsed gives 1.6, which Mathf.Repeat
                    // wraps to phase 0.6.
                    _supportWaveTimer = Mathf.Repeat(_supportCoroutineTimer * vibrationWavePreset.Speed, 1.0f);
                }
                else
                {
                    // The finite branch samples the curve once over the whole run at elapsed /
                    // duration, so 0.5 seconds of 2 samples 0.25. The last sample stays below 1,
                    // because the loop exits once the elapsed time reaches the duration.
                    if (Gamepad.current != null && InputDeviceManager.Instance.CurrentInputDevice != InputStatus.InputDevice.Keyboard
                        && GameManager.Instance.GameState.CurrentState != GameStatus.GameStates.Pause)
                    {
                        Gamepad.current.SetMotorSpeeds(
                            Mathf.Lerp(
                                vibrationWavePreset.MinleftStrength,
                                vibrationWavePreset.MaxLeftStrength,
                                vibrationWavePreset.Curve.Evaluate(
                                    _supportCoroutineTimer / duration)) * gainMultiplier,
                            Mathf.Lerp(
                                vibrationWavePreset.MinRightStrength,
                                vibrationWavePreset.MaxRightStrength,
                                vibrationWavePreset.Curve.Evaluate(
                                    _supportCoroutineTimer / duration)) * gainMultiplier);
                    }
                    _currentMotorSpeedLeft = Mathf.Lerp(
                                vibrationWavePreset.MinleftStrength,
                                vibrationWavePreset.MaxLeftStrength,
                                vibrationWavePreset.Curve.Evaluate(
                                    _supportCoroutineTimer / duration)) * gainMultiplier;
                    _currentMotorSpeedRight = Mathf.Lerp(
                                vibrationWavePreset.MinRightStrength,
                                vibrationWavePreset.MaxRightStrength,
                                vibrationWavePreset.Curve.Evaluate(
                                    _supportCoroutineTimer / duration)) * gainMultiplier;

                    _supportCoroutineTimer += Time.deltaTime;
                }
                yield return _waitForEndOfFrame;
            }

            // On exit the motors are zeroed without the keyboard check, and the stored speeds with
            // them.
            if (Gamepad.current != null)
            {
                Gamepad.current.SetMotorSpeeds(0, 0);
            }
            _currentMotorSpeedLeft = 0.0f;
            _currentMotorSpeedRight = 0.0f;
            _currentVibrationPriority = (int)InputStatus.VibrationPriority.None;
            yield return null;
        }

        /// <summary>
        /// The state's int value indexes DualsenseGamepadPresets. Other pad types ignore this call,
        /// and no settings, priority or keyboard check applies.
        /// </summary>
        public void SetDualsenseTriggers(InputStatus.DualsenseTriggerState state)
        {
            if (Gamepad.current != null)
            {
                if (Gamepad.current is DualSenseGamepadHID dualSense)
                {
                    dualSense.SetGamepadState(InputStatus.DualsenseGamepadPresets[(int)state]);
                }
            }
        }

        /// <summary>
        /// Zeroes the motors but keeps the stored speeds, so ResumeHaptics can restore them.
        /// DualSense haptics are paused only while the active device is not the keyboard.
        /// </summary>
        public void PauseHaptics()
        {
            if (Gamepad.current != null)
            {
                Gamepad.current.SetMotorSpeeds(0, 0);
            }

            if (Gamepad.current != null)
            {
                if (Gamepad.current is DualSenseGamepadHID dualSense && InputDeviceManager.Instance.CurrentInputDevice != InputStatus.InputDevice.Keyboard)
                {
                    dualSense.PauseHaptics();
                }
            }

        }

        /// <summary>
        /// Reapplies the stored speeds without the keyboard check used by the start methods.
        /// </summary>
        public void ResumeHaptics()
        {
            if (Gamepad.current != null)
            {
                // Restores the last stored speeds, which are zero after a finished pulse or wave,
                // or a reset.
                Gamepad.current.SetMotorSpeeds(_currentMotorSpeedLeft, _currentMotorSpeedRight);
            }

            if (Gamepad.current != null)
            {
                if (Gamepad.current is DualSenseGamepadHID dualSense && InputDeviceManager.Instance.CurrentInputDevice != InputStatus.InputDevice.Keyboard)
                {
                    dualSense.ResumeHaptics();
                }
            }
        }

        /// <summary>
        /// Acts on DualSense pads only. The plain motor speeds and the stored values are left as
        /// they are.
        /// </summary>
        public void ResetHaptics()
        {
            if (Gamepad.current != null)
            {
                if (Gamepad.current is DualSenseGamepadHID dualSense)
                {
                    dualSense.ResetHaptics();
                }
            }
        }

        public void OnMMEvent(GameEvents.JoyconSwitchReset eventType)
        {
        }

        private void OnDestroy()
        {
            this.MMEventStopListening<GameEvents.JoyconSwitchReset>();
            // Coroutines are stopped before the zeroing below, so none resumes and drives the
            // motors afterwards.
            if (_vibrationCoroutine != null)
            {
                StopCoroutine(_vibrationCoroutine);
            }
            if (_resetCoroutine != null)
            {
                StopCoroutine(_resetCoroutine);
            }
            // Every connected gamepad is zeroed, not only the current one, so a pad that stopped
            // being current keeps no rumble.
            foreach (Gamepad gamepad in Gamepad.all)
            {
                gamepad.SetMotorSpeeds(0, 0);
                if (gamepad is DualSenseGamepadHID dualSense)
                {
                    dualSense.ResetHaptics();
                }
            }
        }
    }
}
