/*
 * Runs a weather sequence while the playable character is inside this object's trigger. Entering
 * starts a coroutine that raises wind and snow particles, the storm sound, gamepad vibration and a
 * camera impulse, and leaving starts one that fades everything to zero and stops it. StartStorm
 * and EndStorm each stop every coroutine and kill the tweens targeted at this object first, so the
 * two sequences never run at once and re-entering restarts from the calm values. The particle
 * module structs fetched in each coroutine are captured by the tween lambdas, which write straight
 * into the particle systems. _characterTrigger is switched on only while a storm holds full
 * strength.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.Rendering.Universal;

using FMODUnity;

using FMOD.Studio;

namespace SelveRa.EvbeLia
{
    public class StormEvent : ActiveElement
    {
        [Header("Storm Settings")]
        [SerializeField] private float _timeBeforeFirstStorm = 15;
        /// <summary>
        /// Pause between storms; zero switches to a single storm that does not end on its own.
        /// </summary>
        [SerializeField] private float _timeBetweenStorms = 5;
        /// <summary>
        /// Length of one storm: a third ramps up and two thirds hold full strength, so 10 gives
        /// 3.33 s and 6.67 s.
        /// </summary>
        [SerializeField] private float _timeStorm = 10;

        [Space]
        [SerializeField] private float _maxWindSpeed = 20;
        [SerializeField] private float _minWindSpeed = 10;

        [Space]
        [SerializeField] private float _maxWindRate = 10;
        [SerializeField] private float _minWindRate = 3;

        [Space]
        [SerializeField] private float _maxSnowRate = 100;
        [SerializeField] private float _minSnowRate = 10;

        [Space]
        [SerializeField] private float _maxSnowSpeed = -10;
        [SerializeField] private float _minSnowSpeed = -3;

        [Header("Particle Systems")]
        [SerializeField] private ParticleSystem _windParticles;
        [SerializeField] private ParticleSystem _snowParticlesHorizontal;
        [SerializeField] private ParticleSystem _snowParticlesVertical;
        [SerializeField] private ParticleSystem _fogParticles;

        [Header("Sounds")]
        [EventRef]
        public string _stormSound = "";

        [Header("Character Collider")]
        [SerializeField] private Collider2D _characterTrigger;

        [Header("Camera Shake")]
        [SerializeField] private float _cameraGain = 6;
        [SerializeField] private float _cameraFrequency = .001f;
        [SerializeField] private float _cameraDecay = 4;

        private EventInstance _soundEvent;

        protected override void Initialization()
        {
            base.Initialization();

            // Created before ResetElement runs, because ResetElement stops this instance.
            _soundEvent = RuntimeManager.CreateInstance(_stormSound);

            ResetElement();
        }

        protected override void ResetElement()
        {
            // Returns to the calm state: trigger off, horizontal and vertical snow and wind
            // stopped, storm sound fading out.
            _characterTrigger.enabled = false;

            _snowParticlesHorizontal.Stop();
            _snowParticlesVertical.Stop();

            _windParticles.Stop();

            _soundEvent.stop(STOP_MODE.ALLOWFADEOUT);
        }

        private void StartStorm()
        {
            // Clearing coroutines and this object's tweens lets a new entry override a running end
            // fade or an earlier storm loop.
            StopAllCoroutines();
            DOTween.Kill(this);
            StartCoroutine(StormCoroutine());
        }

        private void EndStorm()
        {
            StopAllCoroutines();
            DOTween.Kill(this);
            StartCoroutine(EndStormCoroutine());
        }

        private IEnumerator StormCoroutine()
        {
            var windMain = _windParticles.main;
            var windEmission = _windParticles.emission;

            var snowHorizontalEmission = _snowParticlesHorizontal.emission;
            var snowVerticalEmission = _snowParticlesVertical.emission;

            var snowHorizontalForce = _snowParticlesHorizontal.forceOverLifetime;
            var snowVerticalForce = _snowParticlesVertical.forceOverLifetime;

            // The explicit reset to minimum values is needed because EndStormCoroutine leaves
            // every multiplier at zero.
            windMain.startSpeedMultiplier = _minWindSpeed;
            windEmission.rateOverTimeMultiplier = _minWindRate;
            snowHorizontalEmission.rateOverTimeMultiplier = _minSnowRate;
            snowVerticalEmission.rateOverTimeMultiplier = _minSnowRate;
            snowHorizontalForce.xMultiplier = _minSnowSpeed;
            snowVerticalForce.xMultiplier = _minSnowSpeed;

            _snowParticlesHorizontal.Play();

            _windParticles.Play();

            // Only wind and horizontal snow play during this wait; vertical snow, fog and sound
            // begin with the first storm.
            yield return new WaitForSeconds(_timeBeforeFirstStorm);

            // Any nonzero pause runs the endless loop below, so the code after it is reached only
            // when the pause is zero.
            if (_timeBetweenStorms != 0)
            {
                while (true)
                {
                    _snowParticlesVertical.Play();
                    _fogParticles.Play();
                    _soundEvent.start();

                    // Each ramp lasts a third of _timeStorm and is tagged with SetTarget(this) so
                    // StartStorm and EndStorm can kill it.
                    DOTween.To(() => windMain.startSpeedMultiplier, x => windMain.startSpeedMultiplier = x, _maxWindSpeed, _timeStorm / 3f).SetTarget(this);
                    DOTween.To(() => windEmission.rateOverTimeMultiplier, x => windEmission.rateOverTimeMultiplier = x, _maxWindRate, _timeStorm / 3f).SetTarget(this);

                    DOTween.To(() => snowHorizontalEmission.rateOverTimeMultiplier, x => snowHorizontalEmission.rateOverTimeMultiplier = x, _maxSnowRate, _timeStorm / 3f).SetTarget(this);
                    DOTween.To(() => snowVerticalEmission.rateOverTimeMultiplier, x => snowVerticalEmission.rateOverTimeMultiplier = x, _maxSnowRate, _timeStorm / 3f).SetTarget(this);

                    DOTween.To(() => snowHorizontalForce.xMultiplier, x => snowHorizontalForce.xMultiplier = x, _maxSnowSpeed, _timeStorm / 3f).SetTarget(this);
                    DOTween.To(() => snowVerticalForce.xMultiplier, x => snowVerticalForce.xMultiplier = x, _maxSnowSpeed, _timeStorm / 3f).SetTarget(this);

                    InputDeviceManager.Instance.DeviceFXManager.StartVibrationWave
                        (InputStatus.VibrationWaveType.NormalIncrease, InputStatus.VibrationPriority.Cutscene, _timeStorm / 3f, .5f);

                    yield return new WaitForSeconds(_timeStorm / 3f);

                    // Vibration is held at a constant level through the two-thirds hold phase.
                    InputDeviceManager.Instance.DeviceFXManager.SetSimpleVibration(.5f, .5f, InputStatus.VibrationPriority.Cutscene);

                    // The camera impulse lasts exactly as long as the hold phase.
                    CameraManager.Instance.PlayImpulse(_cameraGain, _cameraFrequency, null, _timeStorm * 2 / 3f, _cameraDecay);
                    _characterTrigger.enabled = true;

                    // With the defaults one cycle is 10 s of storm, 1 s settling and 5 s pause, 16
                    // s in all.
                    yield return new WaitForSeconds(_timeStorm * 2 / 3f);

                    InputDeviceManager.Instance.DeviceFXManager.StartVibrationWave
                        (InputStatus.VibrationWaveType.NormalDecrease, InputStatus.VibrationPriority.Cutscene, 1, 1);

                    // These 0.2 s calm-down tweens have no target set, so DOTween.Kill(this) does
                    // not stop them; they run to their end even if the character leaves.
                    DOTween.To(() => windMain.startSpeedMultiplier, x => windMain.startSpeedMultiplier = x, _minWindSpeed, .2f);
                    DOTween.To(() => windEmission.rateOverTimeMultiplier, x => windEmission.rateOverTimeMultiplier = x, _minWindRate, .2f);

                    DOTween.To(() => snowHorizontalEmission.rateOverTimeMultiplier, x => snowHorizontalEmission.rateOverTimeMultiplier = x, _minSnowRate, .2f);
                    DOTween.To(() => snowVerticalEmission.rateOverTimeMultiplier, x => snowVerticalEmission.rateOverTimeMultiplier = x, _minSnowRate, .2f);

                    DOTween.To(() => snowHorizontalForce.xMultiplier, x => snowHorizontalForce.xMultiplier = x, _minSnowSpeed, .2f);
                    DOTween.To(() => snowVerticalForce.xMultiplier, x => snowVerticalForce.xMultiplier = x, _minSnowSpeed, .2f);

                    _snowParticlesVertical.Stop();
                    _fogParticles.Stop();
                    _soundEvent.stop(STOP_MODE.ALLOWFADEOUT);

                    // Waits past the calm-down tweens and the one-second vibration decrease before
                    // resetting vibration and turning the trigger off.
                    yield return new WaitForSeconds(1f);

                    InputDeviceManager.Instance.DeviceFXManager.ResetVibration();
                    _characterTrigger.enabled = false;

                    yield return new WaitForSeconds((_timeBetweenStorms));
                }
            }

            // Single-storm path: the ramp spans the whole _timeStorm and the coroutine ends at
            // full strength with the trigger on, which lasts until EndStorm.
            _snowParticlesVertical.Play();
            _fogParticles.Play();
            _soundEvent.start();

            DOTween.To(() => windMain.startSpeedMultiplier, x => windMain.startSpeedMultiplier = x, _maxWindSpeed, _timeStorm).SetTarget(this);
            DOTween.To(() => windEmission.rateOverTimeMultiplier, x => windEmission.rateOverTimeMultiplier = x, _maxWindRate, _timeStorm).SetTarget(this);

            DOTween.To(() => snowHorizontalEmission.rateOverTimeMultiplier, x => snowHorizontalEmission.rateOverTimeMultiplier = x, _maxSnowRate, _timeStorm).SetTarget(this);
            DOTween.To(() => snowVerticalEmission.rateOverTimeMultiplier, x => snowVerticalEmission.rateOverTimeMultiplier = x, _maxSnowRate, _timeStorm).SetTarget(this);

            DOTween.To(() => snowHorizontalForce.xMultiplier, x => snowHorizontalForce.xMultiplier = x, _maxSnowSpeed, _timeStorm).SetTarget(this);
            DOTween.To(() => snowVerticalForce.xMultiplier, x => snowVerticalForce.xMultiplier = x, _maxSnowSpeed, _timeStorm).SetTarget(this);

            InputDeviceManager.Instance.DeviceFXManager.StartVibrationWave
                (InputStatus.VibrationWaveType.NormalIncrease, InputStatus.VibrationPriority.Cutscene, _timeStorm, .5f);

            yield return new WaitForSeconds(_timeStorm);

            InputDeviceManager.Instance.DeviceFXManager.SetSimpleVibration(.5f, .5f, InputStatus.VibrationPriority.Cutscene);
            _characterTrigger.enabled = true;
        }

        private IEnumerator EndStormCoroutine()
        {
            var windMain = _windParticles.main;
            var windEmission = _windParticles.emission;

            var snowHorizontalEmission = _snowParticlesHorizontal.emission;
            var snowVerticalEmission = _snowParticlesVertical.emission;

            var snowHorizontalForce = _snowParticlesHorizontal.forceOverLifetime;
            var snowVerticalForce = _snowParticlesVertical.forceOverLifetime;

            // Disabled first, so the trigger is off as soon as the character leaves.
            _characterTrigger.enabled = false;

            // Unlike the calm-down in StormCoroutine, everything fades to zero rather than to the
            // minimum values.
            DOTween.To(() => windMain.startSpeedMultiplier, x => windMain.startSpeedMultiplier = x, 0f, .2f).SetTarget(this);
            DOTween.To(() => windEmission.rateOverTimeMultiplier, x => windEmission.rateOverTimeMultiplier = x, 0f, .2f).SetTarget(this);

            DOTween.To(() => snowHorizontalEmission.rateOverTimeMultiplier, x => snowHorizontalEmission.rateOverTimeMultiplier = x, 0f, .2f).SetTarget(this);
            DOTween.To(() => snowVerticalEmission.rateOverTimeMultiplier, x => snowVerticalEmission.rateOverTimeMultiplier = x, 0f, .2f).SetTarget(this);

            DOTween.To(() => snowHorizontalForce.xMultiplier, x => snowHorizontalForce.xMultiplier = x, 0f, .2f).SetTarget(this);
            DOTween.To(() => snowVerticalForce.xMultiplier, x => snowVerticalForce.xMultiplier = x, 0f, .2f).SetTarget(this);

            // The systems are stopped only after this wait, well past the 0.2 s fades, so Stop is
            // called once emission has reached zero.
            yield return new WaitForSeconds(1f);

            InputDeviceManager.Instance.DeviceFXManager.ResetVibration();

            _snowParticlesHorizontal.Stop();
            _snowParticlesVertical.Stop();
            _windParticles.Stop();
            _fogParticles.Stop();

            _soundEvent.stop(STOP_MODE.ALLOWFADEOUT);

            yield return null;
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            // Only objects on the playable character layer start or end the storm; other colliders
            // are ignored.
            if (other.gameObject.layer == GameLayersAndTags.L_PLAYABLE_CHARACTER)
            {
                StartStorm();
            }
        }

        private void OnTriggerExit2D(Collider2D other)
        {
            if (other.gameObject.layer == GameLayersAndTags.L_PLAYABLE_CHARACTER)
            {
                EndStorm();
            }
        }

        private void OnDestroy()
        {
            // Stop then release frees the FMOD instance along with the object.
            _soundEvent.stop(STOP_MODE.ALLOWFADEOUT);
            _soundEvent.release();
        }
    }
}
