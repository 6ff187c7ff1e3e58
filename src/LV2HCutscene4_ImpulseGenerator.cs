/*
 * Drives a repeating cutscene camera shake. A coroutine fires a Cinemachine impulse, a controller
 * vibration, optional particles and a short FMOD tremble, then waits TimeBetweenImpulses seconds
 * and repeats. LV2HChangePeriodicImpulse events overwrite the strength and the interval, and the
 * loop reads them on its next pass. Once the interval is under 5 seconds a longer tremble starts,
 * and stopping the loop moves that sound to its outro. A LoadGame event restores the values
 * captured in Awake, but only for instances that don't start on their own.
 */
using UnityEngine;
using Cinemachine;
using System.Collections;
using MoreMountains.Tools;

namespace SelveRa.EvbeLia
{
    public class LV2HCutscene4_ImpulseGenerator : MonoBehaviour, MMEventListener<CutscenesEvents.LV2HChangePeriodicImpulse>, MMEventListener<GameEvents.LoadGame>
    {
        [SerializeField] private CinemachineImpulseSource _impulseGenerator;
        [SerializeField] private ParticleSystem _attachedParticles;
        [SerializeField] private bool _startOnAwake;

        public float TimeBetweenImpulses = 1f;
        public float ImpulseStrength = 1f;

        [Header("Sounds")]
        [FMODUnity.EventRef]
        public string _trembleShort;
        [FMODUnity.EventRef]
        public string _trembleMid;
        private FMOD.Studio.EventInstance _trembleShortInstance;
        private FMOD.Studio.EventInstance _trembleMidInstance;

        /// <summary>
        /// Snapshot of the inspector values taken in Awake, which the LoadGame handler uses to undo
        /// any changes made by events.
        /// </summary>
        private float _originalTimeBetweenImpulses;
        private float _originalImpulseStrength;
        /// <summary>
        /// Keeps the mid tremble from restarting on every impulse; only a LoadGame clears it.
        /// </summary>
        private bool _trembleMidStarted;

        private Coroutine _impulseCoroutine;

        private void Awake()
        {
            _originalTimeBetweenImpulses = TimeBetweenImpulses;
            _originalImpulseStrength = ImpulseStrength;
            _trembleShortInstance = FMODUnity.RuntimeManager.CreateInstance(_trembleShort);
            _trembleMidInstance = FMODUnity.RuntimeManager.CreateInstance(_trembleMid);

            if (_startOnAwake)
            {
                StartPeriodicImpulse();
            }
        }

        /// <summary>
        /// Does nothing while a loop is running, so when _startOnAwake is set the calls from both
        /// Awake and OnEnable produce a single coroutine.
        /// </summary>
        public void StartPeriodicImpulse()
        {
            if (_impulseCoroutine == null)
            {
                _impulseCoroutine = StartCoroutine(PeriodicImpulseCoroutine());
            }
        }

        public void StopPeriodicImpulse()
        {
            if (_impulseCoroutine != null)
            {
                StopCoroutine(_impulseCoroutine);
                _impulseCoroutine = null;
                // Sent only when a loop was actually stopped; the mid tremble instance is moved to
                // its outro, not stopped.
                _trembleMidInstance.setParameterByName(FMODEventsAndParameters.P_TO_OUTRO, 1f);
            }
        }

        private IEnumerator PeriodicImpulseCoroutine()
        {
            while (true)
            {
                // Strength is applied again on every pass, so a value changed by an event takes
                // effect on the next impulse.
                _impulseGenerator.m_ImpulseDefinition.m_AmplitudeGain = ImpulseStrength;
                _impulseGenerator.GenerateImpulse();
                InputDeviceManager.Instance.DeviceFXManager.StartVibrationWave(InputStatus.VibrationWaveType.NormalDecrease, InputStatus.VibrationPriority.Mid,
                                                                               (_impulseGenerator.m_ImpulseDefinition.m_TimeEnvelope.m_SustainTime + _impulseGenerator.m_ImpulseDefinition.m_TimeEnvelope.m_SustainTime) * 0.8f,
                                                                               1f);
                if (_attachedParticles != null)
                    _attachedParticles.Play();
                _trembleShortInstance.start();

                // Example: an event that sets the interval to 3 starts the mid tremble on the next
                // pass, and the flag keeps later passes from calling start again.
                if (TimeBetweenImpulses < 5f && !_trembleMidStarted)
                {
                    _trembleMidInstance.start();
                    _trembleMidInstance.setParameterByName(FMODEventsAndParameters.P_TO_OUTRO, 0f);
                    _trembleMidStarted = true;
                }

                yield return new WaitForSeconds(TimeBetweenImpulses);
            }
        }

        private void OnEnable()
        {
            this.MMEventStartListening<CutscenesEvents.LV2HChangePeriodicImpulse>();
            this.MMEventStartListening<GameEvents.LoadGame>();

            if (_startOnAwake)
            {
                StartPeriodicImpulse();
            }
        }

        private void OnDisable()
        {
            this.MMEventStopListening<CutscenesEvents.LV2HChangePeriodicImpulse>();
            this.MMEventStopListening<GameEvents.LoadGame>();

            StopPeriodicImpulse();
        }

        public void OnMMEvent(CutscenesEvents.LV2HChangePeriodicImpulse eventType)
        {
            ImpulseStrength = eventType.Strength;
            TimeBetweenImpulses = eventType.TimeBetweenImpulses;
        }

        public void OnMMEvent(GameEvents.LoadGame eventType)
        {
            // Instances that start on their own ignore loads and keep their loop and current
            // values.
            if (!_startOnAwake)
            {
                StopPeriodicImpulse();
                ImpulseStrength = _originalImpulseStrength;
                TimeBetweenImpulses = _originalTimeBetweenImpulses;
                _trembleMidStarted = false;
            }
        }
    }
}
