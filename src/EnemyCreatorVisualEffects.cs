/*
 * Drives the enemy creator's printer motion, lights and particles through coroutines started by
 * public calls. Start captures the original glow colors once and puts every effect in its idle
 * state. ResetPrinter stops the tracked coroutines and reruns that setup. Printer, side-light and
 * spawn animations each keep one coroutine handle. Each starter stops the coroutine running in its
 * slot first, so a new animation replaces the previous one instead of running beside it and
 * writing the same renderers.
 */
using System.Collections;
using System.Collections.Generic;
using DG.DeExtensions;
using UnityEngine;
using UnityEngine.Experimental.Rendering.Universal;

namespace SelveRa.EvbeLia
{
    [RequireComponent(typeof(EnemyCreatorSoundEffects))]

    /// <summary>
    /// Represents the enemy creator visual effects when Iris uses it.
    /// </summary>
    public class EnemyCreatorVisualEffects:  MonoBehaviour
    {
        #region fields
        // An epsilon value used to determine if two positions are at the same place or not. 
        private const float SMALLEST_DISTANCE = 0.01f;

        #region appearence
        [SerializeField]
        private ParticleSystem _particles;
        
        [SerializeField]
        private ParticleSystem _fog;

    #endregion
        #region enemy spawn
        [SerializeField]
        private float _spawnedEffectsTime = 1f;
        
        [SerializeField]
        private ParticleSystem _spawnedParticles;
        
        [SerializeField]
        private float _maxSpawnedLightIntensity = 0.6f;

        [SerializeField]
        private Light2D _spawnedLight;

        [SerializeField]
        private AnimationCurve _spawnedAnimationCurve;
        #endregion
        #region visual effects printer
        [SerializeField]
        private Transform _printer;
        
        [SerializeField]
        private Transform _printerTop;
        
        [SerializeField]
        private Transform _printerBottom;
        
        [SerializeField]
        private float _stopMoveSmoothTime = 0.3f;
        /// <summary>
        /// Destination for the SmoothDamp return in DeactivatePrinterCoroutine; it is set to the
        /// bottom anchor both at setup and when deactivation starts.
        /// </summary>
        private Vector3 _printerTargetPosition;
        /// <summary>
        /// Velocity state that SmoothDamp reads and updates each frame; it is a field so it carries
        /// over between frames of the return movement.
        /// </summary>
        private Vector3 _printerCurrentVelocity;

        [SerializeField]
        private SpriteRenderer _printerLight;
        
        [SerializeField]
        private float _printerDeactivationTime = 0.5f;
        /// <summary>
        /// Glow colors captured from the scene at the first Start; the fades scale their alpha and
        /// later restore them at full strength.
        /// </summary>
        private Color _printerGlowOriginalColor;
        private Color _printerBackGlowOriginalColor;
        /// <summary>
        /// Set after the first Start so a later ResetPrinter keeps the captured colors instead of
        /// re-reading glow colors whose alpha has already been faded to zero.
        /// </summary>
        private bool _originalColorsCaptured;
        /// <summary>
        /// Scratch colors: copies of the originals whose alpha the fade loops change before
        /// assigning them to the renderers.
        /// </summary>
        private Color _printerSupportGlowColor;
        private Color _printerSupportBackGlowColor;

        [SerializeField]
        private SpriteRenderer _printerGlow; 
        
        [SerializeField]
        private SpriteRenderer _printerBackGlow;
        
        [SerializeField] 
        private ParticleSystem _printerFog;
        
        [SerializeField]
        private AnimationCurve _printerCurve;

        #endregion

        #region side lights

        [SerializeField]
        private SpriteRenderer _sideLightLeft;

        [SerializeField]
        private SpriteRenderer _sideLightRight;
        
        [SerializeField]
        private float _sideLightActivationTime = 1f;

        [SerializeField]
        private float _sideLightErrorTime = 1f;
        
        [SerializeField]
        private float _pulseFrequency = 4f;
        
        [SerializeField]
        private float _errorPulseFrequency = 3f; 
        
        [SerializeField]
        private SpriteRenderer _sideLightLeftGlow;

        [SerializeField]
        private SpriteRenderer _sideLightRightGlow;
        /// <summary>
        /// Taken from the right glow only and applied to both side glows.
        /// </summary>
        private Color _sideLightGlowOriginalColor;
        private Color _sideLightSupportGlowColor;
        #endregion

        #region coroutines
        /// <summary>
        /// One handle per animation slot, kept so the next call in that slot, or ResetPrinter, can
        /// stop it.
        /// </summary>
        private Coroutine _printerCoroutine;
        private Coroutine _sideLightsCoroutine;
        private Coroutine _spawnEffectsCoroutine;
        #endregion

        #endregion
        /// <summary>
        /// Called in the first frame.
        /// </summary>
        private void Start()
        {
            // The initializers run before the flag is set because two of them read
            // _originalColorsCaptured to decide whether to capture colors.
            InitializeEnemyCreator();
            InitializePrinter();
            InitializeSideLights();
            _originalColorsCaptured = true;
        }

        private void InitializeEnemyCreator()
        {
            _particles.Stop();
            _fog.Stop();
            _spawnedParticles.Stop();
           _spawnedLight.intensity = 0f;
           // The light is zeroed and disabled so it stays off until SpawnEffectsCoroutine enables
           // it.
           _spawnedLight.gameObject.SetActive(false);
        }

        private void InitializePrinter()
        {
            // The printer is snapped to the bottom anchor, where the rise in
            // ActivatePrinterCoroutine begins.
            _printerTargetPosition = _printerBottom.position;
            _printer.position = _printerBottom.position;
            if (!_originalColorsCaptured)
            {
                _printerGlowOriginalColor = _printerGlow.color;
                _printerBackGlowOriginalColor = _printerBackGlow.color;
            }
            _printerSupportBackGlowColor = _printerBackGlow.color;
            _printerLight.SetAlpha(0f);
            // Subtracting a color that holds only the current alpha leaves RGB unchanged and sets
            // alpha to 0; for example (1, 0.5, 0.2, 0.8) becomes (1, 0.5, 0.2, 0).
            _printerGlow.color -= new Color(0f, 0f, 0f, _printerGlow.color.a);
            _printerBackGlow.color -= new Color(0f, 0f, 0f, _printerBackGlow.color.a);
            _printerFog.Stop();
            // Clear removes fog particles still alive after Stop, so a reset leaves no printer fog
            // on screen.
            _printerFog.Clear();
        }

        private void InitializeSideLights()
        {
            if (!_originalColorsCaptured)
            {
                // Read before DeactivateSideLightsInstantly zeroes the glow alpha, which would
                // otherwise be captured as transparent.
                _sideLightGlowOriginalColor = _sideLightRightGlow.color;
            }
            DeactivateSideLightsInstantly();
        }

        /// <summary>
        /// Called to activate side lights instantly.
        /// </summary>
        public void ActivateSideLightsInstantly()
        {
            _sideLightLeft.SetAlpha(1f);
            _sideLightRight.SetAlpha(1f);
            _sideLightRightGlow.color = _sideLightGlowOriginalColor;
            _sideLightLeftGlow.color = _sideLightGlowOriginalColor;
        }

        /// <summary>
        /// Called to deactivate side lights instantly.
        /// </summary>
        public void DeactivateSideLightsInstantly()
        {
            _sideLightLeft.SetAlpha(0f);
            _sideLightRight.SetAlpha(0f);
            _sideLightRightGlow.color -= new Color(0f, 0f, 0f, _sideLightRightGlow.color.a);
            _sideLightLeftGlow.color -= new Color(0f, 0f, 0f, _sideLightLeftGlow.color.a);
        }
        /// <summary>
        /// Called to prepare the printer activation.
        /// </summary>
        /// <param name="time"> The time to prepare the printer.</param>
        public void PreparePrinterActivation(float time)
        {
            // Stopping first keeps an earlier printer animation from writing the same position and
            // colors during the same frames.
            if (_printerCoroutine != null) StopCoroutine(_printerCoroutine);
            _printerCoroutine = StartCoroutine(PreparePrinterActivationCoroutine(time));

            if (_sideLightsCoroutine != null) StopCoroutine(_sideLightsCoroutine);
            // The side lights fade in alongside the printer, but over _sideLightActivationTime
            // rather than time.
            _sideLightsCoroutine = StartCoroutine(ActivateSideLightsCoroutine());
        }

        /// <summary>
        /// Called to activate the printer.
        /// </summary>
        /// <param name="time"> The time to activate the printer. </param>
        public void ActivatePrinter(float time)
        {
            if (_printerCoroutine != null) StopCoroutine(_printerCoroutine);
            _printerCoroutine = StartCoroutine(ActivatePrinterCoroutine(time));
  
            if (_sideLightsCoroutine != null) StopCoroutine(_sideLightsCoroutine);
            // The side lights pulse for the same duration as the printer rise.
            _sideLightsCoroutine = StartCoroutine(SideLightsPulseCoroutine(time));
        }

        /// <summary>
        /// Called to deactivate the printer.
        /// </summary>
        public void DeactivatePrinter()
        {
            if (_printerCoroutine != null) StopCoroutine(_printerCoroutine);
            // Only the printer slot is replaced; whatever side-light coroutine is running keeps
            // going.
            _printerCoroutine = StartCoroutine(DeactivatePrinterCoroutine());
        }

        /// <summary>
        /// Called to start the spawn effects when enemy is created.
        /// </summary>
        public void StartSpawnEffects()
        {
            if (_spawnEffectsCoroutine != null) StopCoroutine(_spawnEffectsCoroutine);
            _spawnEffectsCoroutine = StartCoroutine(SpawnEffectsCoroutine());
        }

        /// <summary>
        /// Called to deactivate the side lights after the enemy is spawned.
        /// </summary>
        public void DeactivateSideLights()
        {
            if (_sideLightsCoroutine != null) StopCoroutine(_sideLightsCoroutine);
            _sideLightsCoroutine = StartCoroutine(DeactivateSideLightsCoroutine());
        }

        /// <summary>
        /// Called to notify there is an error (not enough color to spawn enemy).
        /// </summary>
        public void NotifyError()
        {
            StartCoroutine(NotifyErrorSideLightsCoroutine());
        }

        /// <summary>
        /// Called to reset the printer of the enemy creator.
        /// </summary>
        public void ResetPrinter()
        {
            if (_sideLightsCoroutine != null) StopCoroutine(_sideLightsCoroutine);
            if (_spawnEffectsCoroutine != null) StopCoroutine(_spawnEffectsCoroutine);
            if (_printerCoroutine != null) StopCoroutine(_printerCoroutine);
            // Start is reused to restore the idle state; colors are not re-captured because
            // _originalColorsCaptured is already true.
            Start();
        }

        #region Coroutines
        // Coroutine to prepare the printer activation.
        private IEnumerator PreparePrinterActivationCoroutine(float time)
        {
            var timer = 0f;
            // The scratch colors start from the originals, and only their alpha changes in the
            // loop.
            _printerSupportGlowColor = _printerGlowOriginalColor;
            _printerSupportBackGlowColor = _printerBackGlowOriginalColor;
            while (timer < time)
            {
                // The fraction timer / time scales the alpha: with time 2 and timer 0.5, the light
                // is at 0.25 and each glow at 0.25 of its original alpha. If time is 0 or less,
                // the loop is skipped and the final values below apply at once.
                _printerLight.SetAlpha(timer / time);
                _printerSupportGlowColor.a = (timer / time) * _printerGlowOriginalColor.a;
                _printerSupportBackGlowColor.a = (timer / time) * _printerBackGlowOriginalColor.a;
                _printerGlow.color = _printerSupportGlowColor;
                _printerBackGlow.color = _printerSupportBackGlowColor;
                timer += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }

            // Final values are set after the loop because the fraction on the last frame stays
            // below 1.
            _printerLight.SetAlpha(1f);
            _printerGlow.color = _printerGlowOriginalColor;
            _printerBackGlow.color = _printerBackGlowOriginalColor;

            yield return null;
        }

        // Coroutine to activate the printer.
        private IEnumerator ActivatePrinterCoroutine(float time)
        {
            var timer = 0f;
            // Particles and fog start once at the beginning of the rise;
            // DeactivatePrinterCoroutine stops them.
            _particles.Play();
            _fog.Play();
            _printerFog.Play();
            while (timer < time)
            {
                // Position follows the curve value at the progress fraction, so the curve shapes
                // the motion from the bottom (0) to the top (1); Vector3.Lerp clamps values
                // outside 0..1.
                _printer.position = Vector3.Lerp(_printerBottom.position, _printerTop.position, _printerCurve.Evaluate(timer / time));
                timer += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }
            yield return null;
        }

        // Coroutine to deactivate the printer.
        private IEnumerator DeactivatePrinterCoroutine()
        {
            var timer = 0f;
            _particles.Stop();
            _fog.Stop();
            _printerFog.Stop();
            _printerTargetPosition = _printerBottom.position;
            _printerSupportGlowColor = _printerGlowOriginalColor;
            _printerSupportBackGlowColor = _printerBackGlowOriginalColor;
            // The first phase glides back to the bottom until within SMALLEST_DISTANCE, and the
            // approach slows as it nears the target; the glow fade waits for this loop to end.
            while ((_printerTargetPosition - _printer.position).magnitude > SMALLEST_DISTANCE)
            {
                _printer.position = Vector3.SmoothDamp(_printer.position, _printerTargetPosition, ref _printerCurrentVelocity, _stopMoveSmoothTime);
                yield return new WaitForEndOfFrame();
            }
            while (timer < _printerDeactivationTime)
            {
                // The second phase mirrors the fade-in: with _printerDeactivationTime 0.5 and
                // timer 0.125, the factor 1 − 0.25 = 0.75 scales the light and glow alphas.
                _printerLight.SetAlpha(1f - (timer/ _printerDeactivationTime));
                _printerSupportGlowColor.a = (1f - (timer / _printerDeactivationTime)) * _printerGlowOriginalColor.a;
                _printerSupportBackGlowColor.a = (1f - (timer/ _printerDeactivationTime)) * _printerBackGlowOriginalColor.a;
                _printerGlow.color = _printerSupportGlowColor;
                _printerBackGlow.color = _printerSupportBackGlowColor;
                timer += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }
            _printerLight.SetAlpha(0f);
            // The main glow's alpha is cleared after the loop, where the last fade step ends
            // slightly above 0.
            _printerGlow.color -= new Color(0f, 0f, 0f, _printerGlow.color.a);
            yield return null;
        }

        // Coroutin eto activate spawn effects
        private IEnumerator SpawnEffectsCoroutine()
        {
            var timer = 0f;
            _spawnedParticles.Play();
            // The light object is enabled only for the length of the effect and disabled again
            // after the loop.
            _spawnedLight.gameObject.SetActive(true);
            while  (timer < _spawnedEffectsTime)
            {
                // The curve output scales the maximum: a curve value of 0.5 with
                // _maxSpawnedLightIntensity 0.6 gives intensity 0.3.
                _spawnedLight.intensity = _spawnedAnimationCurve.Evaluate(timer / _spawnedEffectsTime) * _maxSpawnedLightIntensity;
                timer += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }
            _spawnedLight.intensity = 0f;
            _spawnedLight.gameObject.SetActive(false);
            yield return null;
        }

        // Coroutine to activate side lights.
        private IEnumerator ActivateSideLightsCoroutine()
        {
            var timer = 0f;
            _sideLightSupportGlowColor = _sideLightGlowOriginalColor;
            while (timer < _sideLightActivationTime)
            {
                // Linear fade-in: with _sideLightActivationTime 1 and timer 0.4, the sprites are
                // at alpha 0.4 and the glows at 0.4 of their original alpha.
                _sideLightLeft.SetAlpha(timer / _sideLightActivationTime);
                _sideLightRight.SetAlpha(timer / _sideLightActivationTime);
                _sideLightSupportGlowColor.a = (timer / _sideLightActivationTime) * _sideLightGlowOriginalColor.a;
                _sideLightLeftGlow.color = _sideLightSupportGlowColor;
                _sideLightRightGlow.color = _sideLightSupportGlowColor;
                timer += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }
            _sideLightLeft.SetAlpha(1f);
            _sideLightRight.SetAlpha(1f);
            _sideLightLeftGlow.color = _sideLightGlowOriginalColor;
            _sideLightRightGlow.color = _sideLightGlowOriginalColor;
            yield return null;
        }

        // Coroutine to deactivate side lights.
        private IEnumerator DeactivateSideLightsCoroutine()
        {
            var timer = 0f;
            _sideLightSupportGlowColor = _sideLightGlowOriginalColor;
            while (timer < _sideLightActivationTime)
            {
                // Reverse of the activation fade, using _sideLightActivationTime as its duration.
                _sideLightLeft.SetAlpha(1f - (timer / _sideLightActivationTime));
                _sideLightRight.SetAlpha(1f - (timer / _sideLightActivationTime));
                _sideLightSupportGlowColor.a = (1f - (timer / _sideLightActivationTime)) * _sideLightGlowOriginalColor.a;
                _sideLightLeftGlow.color = _sideLightSupportGlowColor;
                _sideLightRightGlow.color = _sideLightSupportGlowColor;
                timer += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }
            _sideLightLeft.SetAlpha(0f);
            _sideLightRight.SetAlpha(0f);
            _sideLightRightGlow.color -= new Color(0f, 0f, 0f, _sideLightRightGlow.color.a);
            _sideLightLeftGlow.color -= new Color(0f, 0f, 0f,_sideLightLeftGlow.color.a);
            yield return null;
        }

        // Coroutine to make the side lights pulse.
        private IEnumerator SideLightsPulseCoroutine(float time)
        {
            var timer = 0f;
            _sideLightSupportGlowColor = _sideLightGlowOriginalColor;
            while (timer < time)
            {
                // The sprites follow a falling sawtooth with period _sideLightActivationTime /
                // _pulseFrequency. With 1 and 4 the period is 0.25 s, and at timer 0.1 Repeat(0.4,
                // 1) = 0.4 gives alpha 0.6.
                _sideLightLeft.SetAlpha(1f - Mathf.Repeat(timer * _pulseFrequency/ _sideLightActivationTime, 1f));
                _sideLightRight.SetAlpha(1f - Mathf.Repeat(timer * _pulseFrequency / _sideLightActivationTime, 1f));
                // The glow uses its own sawtooth on _pulseFrequency × (1 − timer /
                // _sideLightActivationTime): with the same values at timer 0.1, Repeat(3.6, 1) =
                // 0.6, so the glow is at 0.6 of its original alpha.
                _sideLightSupportGlowColor.a = Mathf.Repeat(_pulseFrequency *(1f - timer / _sideLightActivationTime), 1f) * _sideLightGlowOriginalColor.a;
                _sideLightLeftGlow.color = _sideLightSupportGlowColor;
                _sideLightRightGlow.color = _sideLightSupportGlowColor;
                timer += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }
            // When the pulse ends, the sprites and glows are held fully on.
            _sideLightLeft.SetAlpha(1f);
            _sideLightRight.SetAlpha(1f);
            _sideLightRightGlow.color = _sideLightGlowOriginalColor;
            _sideLightLeftGlow.color = _sideLightGlowOriginalColor;
            yield return null;
        }

        // Corouintin to notify error.
        private IEnumerator NotifyErrorSideLightsCoroutine()
        {
            var timer = 0f;
            while (timer < _sideLightErrorTime)
            {
                // The sprites follow a rising sawtooth with period _sideLightActivationTime /
                // _errorPulseFrequency: with 1 and 3, at timer 0.5 Repeat(1.5, 1) gives alpha 0.5.
                // The glow below uses _pulseFrequency instead.
                _sideLightLeft.SetAlpha(Mathf.Repeat(timer * _errorPulseFrequency/_sideLightActivationTime, 1f));
                _sideLightRight.SetAlpha(Mathf.Repeat(timer * _errorPulseFrequency / _sideLightActivationTime, 1f));
                _sideLightSupportGlowColor.a = Mathf.Repeat(_pulseFrequency * (timer / _sideLightActivationTime), 1f) * _sideLightGlowOriginalColor.a;
                _sideLightLeftGlow.color = _sideLightSupportGlowColor;
                _sideLightRightGlow.color = _sideLightSupportGlowColor;
                timer += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }
            // Only the sprites are set back to full alpha when the error pulse ends.
            _sideLightLeft.SetAlpha(1f);
            _sideLightRight.SetAlpha(1f);


        }
        #endregion
    }
}
