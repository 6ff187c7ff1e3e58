using System.Collections;
using System.Collections.Generic;
using DG.DeExtensions;
using UnityEngine;
using UnityEngine.Experimental.Rendering.Universal;

namespace SelveRa.EvbeLia
{
    /// <summary>
    /// Handles the visual logic for a checkpoint respawn machinery in the game.
    /// This script controls the activation of lights, halos, horns and particle effects
    /// to simulate a checkpoint or respawn machine.
    /// </summary>
    public class LightMachineryVisualEffects : MonoBehaviour
    {
        /// <summary>
        /// The maximum number of bullets that can be loaded into the machine.
        /// </summary>
        private int _maxBulletCount;

        [Header("Lights")]

        /// <summary>
        /// List of light objects used to display the insertion effect.
        /// </summary>
        [SerializeField]
        private List<Light2D> _insertionLightList = new List<Light2D>();

        /// <summary>
        /// List of particle light sprites that are lit during insertion.
        /// </summary>
        [SerializeField]
        private List<SpriteRenderer> _secondaryLightList = new List<SpriteRenderer>();

        /// <summary>
        /// List of particle point lights
        /// </summary>
        [SerializeField]
        private List<Light2D> _flashPointLightList = new List<Light2D>();

        /// <summary>
        /// The main light source for the column.
        /// </summary>
        [SerializeField]
        private Light2D _columnLight;

        /// <summary>
        /// Animation curve for the light activation after the machine is activated.
        /// </summary>
        [SerializeField]
        private AnimationCurve _activeLightPostAnimationCurve;

        /// <summary>
        /// Animation curve for the light deactivation after the machine is deactivated.
        /// </summary>
        [SerializeField]
        private AnimationCurve _inactiveLightPostAnimationCurve;

        /// <summary>
        /// Animation curve for the flash point light after the machine is activated.
        /// </summary>
        [SerializeField]
        private AnimationCurve _flashPointLightAnimationCurve;

        /// <summary>
        /// Max intensity for the light used for the insertion effect
        /// </summary>
        [SerializeField, Range(0, 2)]
        private float _insertionLightMaxIntensity = 1.2f;

        /// <summary>
        /// Max intensity for the light used for the column
        /// </summary>
        [SerializeField, Range(0, 2)]
        private float _columnLightMaxIntensity = 0.5f;

        [Header("Horn")]

        /// <summary>
        /// Transform of the "horn" or emitter part of the machine.
        /// </summary>
        [SerializeField]
        private Transform _horns;

        /// <summary>
        /// Transform for the horns when in the active/up state.
        /// </summary>
        [SerializeField]
        private Transform _hornsActiveTransform;

        /// <summary>
        /// Transform for the horns when in the inactive/down state.
        /// </summary>
        [SerializeField]
        private Transform _hornsInactiveTransform;

        /// <summary>
        /// Animation curve controlling the horn's movement when activating/deactivating.
        /// </summary>
        [SerializeField]
        private AnimationCurve _hornsAnimationCurve;

        /// <summary>
        /// List of main halo sprites for the light effect.
        /// </summary>
        [SerializeField]
        private List<SpriteRenderer> _mainHaloList = new List<SpriteRenderer>();

        /// <summary>
        /// List of secondary halo sprites for the light effect.
        /// </summary>
        [SerializeField]
        private List<SpriteRenderer> _secondaryHaloList = new List<SpriteRenderer>();

        [Header("Particles")]

        /// <summary>
        /// Particle system for the smoke effect when activated.
        /// </summary>
        [SerializeField]
        private ParticleSystem _smoke;

        /// <summary>
        /// Particle system for the light burst effect when activated.
        /// </summary>
        [SerializeField]
        private ParticleSystem _particles;

        /// <summary>
        /// Coroutine reference for managing the visual effect routines.
        /// </summary>
        private Coroutine _vfxCoroutine;

        [Header("Other")]

        /// <summary>
        /// Time after activation before showing additional effects.
        /// </summary>
        [SerializeField]
        private float _postActivationTime = 0.5f;

        /// <summary>
        /// Delay before activating secondary lights.
        /// </summary>
        [SerializeField]
        private float _secondaryLightActivationDelay = 0.2f;

        /// <summary>
        /// Time to activate the secondary lights after the delay.
        /// </summary>
        [SerializeField]
        private float _secondaryLightActivationTime = 0.5f;

        /// <summary>
        /// Reverse time for deactivating or reversing the effects.
        /// </summary>
        [SerializeField]
        private float _reverseTime = 0.2f;

        /// <summary>
        /// Max intensity for halos
        /// </summary>
        [SerializeField, Range(0, 1)]
        private float _halosMaxIntensity = 0.5f;

        [Header("Sounds")]

        /// <summary>
        /// The full sound fx combner component
        /// </summary>
        [SerializeField]
        private MachinerySoundEffects _sfx;

        /// <summary>
        /// the range of lights for each bullet
        /// </summary>
        int _secondaryLightRange = 1;

        /// <summary>
        /// the range of halos for each bullet
        /// </summary>
        int _secondaryHalosRange = 1;

        /// <summary>
        /// Sets the maximum bullet count of the machine and computes the range of lights and halos for each bullet
        /// </summary>
        public void SetMaxBulletCount(int count)
        {
            _maxBulletCount = count;
            // Integer division: with 7 sprites and 3 bullets each bullet gets 2, and the 7th
            // sprite is never included in any per-bullet range. A count of zero throws
            // DivideByZeroException.
            _secondaryLightRange = _secondaryLightList.Count / count;
            _secondaryHalosRange = _secondaryHaloList.Count / count;
        }
        /// <summary>
        /// Starts the activation of the visual effects for the checkpoint machinery.
        /// This includes lights, horn movements, smoke, and particle effects.
        /// </summary>
        /// <param name="lightdriveTime">Time in seconds that the activation effect lasts.</param>
        /// <param name="finalBulletCount">Bullet count reached once the activation is done.</param>
        /// <param name="withSound">Flag that signals the use of sound effects</param>
        public void StartActivation(float lightdriveTime, int finalBulletCount, bool withSound = true)
        {
            // Only one effect routine runs at a time; a new request cancels the previous one
            // mid-fade, and the next routine starts from whatever values it left.
            if (_vfxCoroutine != null) StopCoroutine(_vfxCoroutine);
            if (gameObject.activeInHierarchy)
                _vfxCoroutine = StartCoroutine(ActivateCoroutine(lightdriveTime, _secondaryLightList.GetRange(0, _secondaryLightRange * finalBulletCount), _insertionLightList[finalBulletCount - 1], _flashPointLightList[finalBulletCount - 1], _mainHaloList[0], _secondaryHaloList.GetRange(0, _secondaryHalosRange * finalBulletCount), finalBulletCount == _maxBulletCount, withSound));
            else InstantActivation(finalBulletCount);
        }

        /// <summary>
        /// Reverses an ongoing activation of the visual effects for the checkpoint machinery.
        /// </summary>
        /// <param name="lightdriveTime">Time in seconds of the interrupted activation.</param>
        /// <param name="finalBulletCount">Bullet count after the activation is reversed.</param>
        public void StopActivation(float lightdriveTime, int finalBulletCount)
        {
            if (_vfxCoroutine != null) StopCoroutine(_vfxCoroutine);
            if (gameObject.activeInHierarchy)
                _vfxCoroutine = StartCoroutine(ReverseActivationCoroutine(_insertionLightList[finalBulletCount], _flashPointLightList[finalBulletCount], _mainHaloList[0], finalBulletCount + 1 == _maxBulletCount));
            else InstantActivation(finalBulletCount);
        }

        public void StartDeactivation(float lightdriveTime, int finalBulletCount, bool withSound = true)
        {
            if (_vfxCoroutine != null) StopCoroutine(_vfxCoroutine);
            if (gameObject.activeInHierarchy)
                _vfxCoroutine = StartCoroutine(DeactivateCoroutine(lightdriveTime,
                _secondaryLightList.GetRange(_secondaryLightList.Count - ((_maxBulletCount - finalBulletCount) * _secondaryLightRange), _secondaryLightRange * (_maxBulletCount - finalBulletCount)),
                _insertionLightList[finalBulletCount],
                _flashPointLightList[finalBulletCount],
                _mainHaloList[0],
                _secondaryHaloList.GetRange(_secondaryHaloList.Count - ((_maxBulletCount - finalBulletCount) * _secondaryHalosRange), _secondaryHalosRange * (_maxBulletCount - finalBulletCount)),
                finalBulletCount + 1 == _maxBulletCount, withSound));
            else InstantActivation(finalBulletCount);
        }

        public void StopDeactivation(float lightdriveTime, int finalBulletCount)
        {
            if (_vfxCoroutine != null) StopCoroutine(_vfxCoroutine);
            if (gameObject.activeInHierarchy)
                _vfxCoroutine = StartCoroutine(ReverseDeactivationCoroutine(_insertionLightList[finalBulletCount - 1], _flashPointLightList[finalBulletCount - 1], _mainHaloList[0], finalBulletCount == _maxBulletCount));
            else InstantActivation(finalBulletCount);
        }

        public void InstantActivation(int finalBulletCount)
        {
            // A full count is checked before zero, so with a max of zero the full state wins.
            if (finalBulletCount == _maxBulletCount) FullActivation();
            else if (finalBulletCount == 0) FullDeactivation();
            else PartialActivation(finalBulletCount);
        }

        private void FullActivation()
        {
            foreach (Light2D light in _insertionLightList) light.intensity = _insertionLightMaxIntensity;
            foreach (SpriteRenderer light in _secondaryLightList) light.SetAlpha(1);
            foreach (Light2D light in _flashPointLightList)
            {
                light.intensity = 0;
                // Flash lights are only meant to be seen during the post-activation flash, so
                // every instant state turns them off.
                light.gameObject.SetActive(false);
            }
            _columnLight.intensity = _columnLightMaxIntensity;
            _horns.localPosition = _hornsActiveTransform.localPosition;
            foreach (SpriteRenderer halo in _mainHaloList) halo.color = new Color(halo.color.r, halo.color.g, halo.color.b, _halosMaxIntensity);
            foreach (SpriteRenderer halo in _secondaryHaloList) halo.color = new Color(halo.color.r, halo.color.g, halo.color.b, _halosMaxIntensity);
            _smoke.Play();
            _particles.Play();
        }

        private void FullDeactivation()
        {
            foreach (Light2D light in _insertionLightList) light.intensity = 0;
            foreach (SpriteRenderer light in _secondaryLightList) light.SetAlpha(0);
            foreach (Light2D light in _flashPointLightList)
            {
                light.intensity = 0;
                light.gameObject.SetActive(false);
            }
            _columnLight.intensity = 0;
            _horns.localPosition = _hornsInactiveTransform.localPosition;
            foreach (SpriteRenderer halo in _mainHaloList) halo.color = new Color(halo.color.r, halo.color.g, halo.color.b, 0);
            foreach (SpriteRenderer halo in _secondaryHaloList) halo.color = new Color(halo.color.r, halo.color.g, halo.color.b, 0);
            _smoke.Stop();
            _particles.Stop();
        }

        private void PartialActivation(int finalBulletCount)
        {
            // Everything is reset first so the lit ranges below start from a known dark state,
            // whatever the previous state was.
            foreach (Light2D light in _insertionLightList) light.intensity = 0;
            foreach (SpriteRenderer light in _secondaryLightList) light.SetAlpha(0);
            foreach (Light2D light in _flashPointLightList)
            {
                light.intensity = 0;
                light.gameObject.SetActive(false);
            }
            foreach (Light2D light in _insertionLightList.GetRange(0, finalBulletCount)) light.intensity = _insertionLightMaxIntensity;
            foreach (SpriteRenderer light in _secondaryLightList.GetRange(0, finalBulletCount * _secondaryLightRange)) light.SetAlpha(1);
            _columnLight.intensity = 0;
            _horns.localPosition = _hornsInactiveTransform.localPosition;
            foreach (SpriteRenderer halo in _mainHaloList) halo.color = new Color(halo.color.r, halo.color.g, halo.color.b, 0);
            foreach (SpriteRenderer halo in _secondaryHaloList) halo.color = new Color(halo.color.r, halo.color.g, halo.color.b, 0);
            foreach (SpriteRenderer halo in _secondaryHaloList.GetRange(0, finalBulletCount * _secondaryHalosRange)) halo.color = new Color(halo.color.r, halo.color.g, halo.color.b, _halosMaxIntensity);
            _smoke.Stop();
            _particles.Stop();
        }

        /// <summary>
        /// Coroutine responsible for animating the activation effect of the machinery, including light intensity, 
        /// halo fading, and horn movement. After the light and horn animations, it triggers smoke and particle effects.
        /// </summary>
        /// <param name="time">The total time duration for the activation process.</param>
        /// <param name="secondaryLights">List of light sprites to be activated.</param>
        /// <param name="secondaryHalos">List of halo sprites to be animated during activation.</param>
        /// <returns>Yields control back to Unity for timing and render synchronization.</returns>
        private IEnumerator ActivateCoroutine(float time, List<SpriteRenderer> secondaryLights, Light2D insertionLight, Light2D flashLight, SpriteRenderer mainHalo, List<SpriteRenderer> secondaryHalos, bool isFull, bool withSound)
        {
            int i = 0;
            float timer = 0f;
            Vector3 hornsStartPosition = _horns.localPosition;
            List<float> secondaryInitialIntensity = new List<float>();
            if (withSound) _sfx.PlayFullSwitchOnEvent();

            // Starting alphas are stored per sprite so the fade below never dims a sprite that was
            // already brighter than the curve.
            foreach (SpriteRenderer halo in secondaryLights)
                secondaryInitialIntensity.Add(halo.color.a);

            // The loop exits as soon as the timer passes time, so the last frame's value can fall
            // short of the target; the assignments after the loop snap to the exact end values. A
            // time of zero or less skips the loop entirely.
            while (timer < time)
            {
                insertionLight.intensity = timer / time * _insertionLightMaxIntensity;

                // Horns only rise when this load fills the machine; a partial load leaves them in
                // place.
                if (isFull) _horns.localPosition = Vector3.Lerp(hornsStartPosition, _hornsActiveTransform.localPosition, _hornsAnimationCurve.Evaluate(timer / time));

                timer += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }
            if (isFull) _horns.localPosition = _hornsActiveTransform.localPosition;
            insertionLight.intensity = _insertionLightMaxIntensity;
            if (withSound) _sfx.EndFullSwitchOnEvent();

            if (isFull)
            {
                timer = 0f;
                flashLight.gameObject.SetActive(true);
                while (timer < _postActivationTime)
                {
                    _columnLight.intensity = _activeLightPostAnimationCurve.Evaluate(timer / _postActivationTime) * _columnLightMaxIntensity;
                    // The flash curve is sampled backwards, from 1 down to 0, over the
                    // post-activation time.
                    flashLight.intensity = _flashPointLightAnimationCurve.Evaluate(1 - (timer / _postActivationTime));
                    mainHalo.color = new Color(mainHalo.color.r, mainHalo.color.g, mainHalo.color.b, (timer / _postActivationTime) * _halosMaxIntensity);
                    timer += Time.deltaTime;
                    yield return new WaitForEndOfFrame();
                }
                // Smoke and particles only start once the column has fully lit.
                _smoke.Play();
                _particles.Play();
                _columnLight.intensity = _columnLightMaxIntensity;
                flashLight.intensity = 0;
                flashLight.gameObject.SetActive(false);
            }

            // Extra delay before starting smaller lights to signal that the column is turned on
            yield return new WaitForSeconds(_secondaryLightActivationDelay);
            timer = 0f;

            while (timer < _secondaryLightActivationTime)
            {
                foreach (SpriteRenderer light in secondaryLights)
                {
                    // Don't fade lights if they are bigger that actual lower limit
                    light.SetAlpha(Mathf.Clamp(_activeLightPostAnimationCurve.Evaluate(timer / _postActivationTime), secondaryInitialIntensity[i], 1));
                    i++;
                }

                foreach (var halo in secondaryHalos)
                {
                    // Don't fade halos if they are bigger that actual lower limit
                    halo.color = new Color(halo.color.r, halo.color.g, halo.color.b, Mathf.Max((timer / _postActivationTime) * _halosMaxIntensity, halo.color.a));
                }
                timer += Time.deltaTime;
                i = 0;
                yield return new WaitForEndOfFrame();
            }

            foreach (SpriteRenderer light in secondaryLights) light.SetAlpha(1);
            yield return null;
        }

        /// <summary>
        /// Coroutine responsible for animating the deactivation effect of the machinery, including light intensity, 
        /// halo fading, and horn movement.
        /// </summary>
        /// <param name="time">The total time duration for the deactivation process.</param>
        /// <param name="secondaryLights">List of light sprites to be deactivated.</param>
        /// <param name="secondaryHalos">List of halo sprites to be faded during deactivation.</param>
        /// <returns>Yields control back to Unity for timing and render synchronization.</returns>
        private IEnumerator DeactivateCoroutine(float time, List<SpriteRenderer> secondaryLights, Light2D insertionLight, Light2D flashLight, SpriteRenderer mainHalos, List<SpriteRenderer> secondaryHalos, bool wasFull, bool withSound)
        {
            int i = 0;
            float timer = 0f;
            Vector3 hornsStartPosition = _horns.localPosition;
            List<float> secondaryInitialIntensity = new List<float>();

            foreach (SpriteRenderer halo in secondaryLights)
                secondaryInitialIntensity.Add(halo.color.a);

            // Particles stop at once when unloading starts; smoke stops only after the insertion
            // light has faded.
            _particles.Stop();
            flashLight.intensity = 0;
            flashLight.gameObject.SetActive(false);
            if (withSound) _sfx.PlayFullSwitchOffEvent();

            if (wasFull)
            {
                while (timer < time)
                {
                    _columnLight.intensity = (1 - (timer / time)) * _columnLightMaxIntensity;
                    // The halo fade is timed by _postActivationTime while the loop runs for time,
                    // so the halo may not reach zero by the loop's end, or may clamp to zero
                    // early.
                    mainHalos.color = new Color(mainHalos.color.r, mainHalos.color.g, mainHalos.color.b, (1 - (timer / _postActivationTime)) * _halosMaxIntensity);
                    timer += Time.deltaTime;
                    yield return new WaitForEndOfFrame();
                }
                _columnLight.intensity = 0;
            }
            if (withSound) _sfx.EndFullSwitchOffEvent();

            timer = 0f;

            while (timer < _postActivationTime)
            {
                insertionLight.intensity = _inactiveLightPostAnimationCurve.Evaluate(1 - (timer / _postActivationTime)) * _insertionLightMaxIntensity;
                // hornsStartPosition was captured before the column fade, so the horns move from
                // wherever the interrupted routine left them.
                if (wasFull) _horns.localPosition = Vector3.Lerp(hornsStartPosition, _hornsInactiveTransform.localPosition, _hornsAnimationCurve.Evaluate(timer / _postActivationTime));
                timer += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }
            insertionLight.intensity = 0;
            if (wasFull) _horns.localPosition = _hornsInactiveTransform.localPosition;
            _smoke.Stop();
            timer = 0f;

            // Extra delay before starting smaller lights to signal that the column is turned off
            yield return new WaitForSeconds(_secondaryLightActivationDelay);

            while (timer < _secondaryLightActivationTime)
            {
                foreach (SpriteRenderer light in secondaryLights)
                {
                    // Animate lights towards 0 but don't exceed their initial value
                    light.SetAlpha(Mathf.Clamp(_activeLightPostAnimationCurve.Evaluate(1 - (timer / _postActivationTime)), 0, secondaryInitialIntensity[i]));
                    i++;
                }

                foreach (var halo in secondaryHalos)
                {
                    // Animate halos towards 0 but don't exceed their current value
                    halo.color = new Color(halo.color.r, halo.color.g, halo.color.b, Mathf.Clamp((1 - (timer / _postActivationTime)) * _halosMaxIntensity, 0, halo.color.a));
                }
                timer += Time.deltaTime;
                i = 0;
                yield return new WaitForEndOfFrame();
            }

            // Force a full off state regardless of where the curve ended.
            foreach (SpriteRenderer light in secondaryLights) light.SetAlpha(0);
            yield return null;
        }

        private IEnumerator ReverseActivationCoroutine(Light2D insertionLight, Light2D flashPointLight, SpriteRenderer mainHalo, bool wasActivating)
        {
            float timer = 0f;
            Vector3 hornsStartPosition = _horns.localPosition;
            // The current intensity is the cap, so a half-lit light fades down from where it is
            // and never jumps up first.
            float initialIntensity = insertionLight.intensity;
            flashPointLight.intensity = 0;
            flashPointLight.gameObject.SetActive(false);
            // The sound is stopped here, not ended, since the switch-on was cut short.
            _sfx.StopFullSwitchOnEvent();

            while (timer < _reverseTime)
            {
                // Lower intensity but don't exceed current value
                insertionLight.intensity = Mathf.Clamp((1 - (timer / _reverseTime)) * _insertionLightMaxIntensity, 0, initialIntensity);
                if (wasActivating)
                {
                    _horns.localPosition = Vector3.Lerp(hornsStartPosition, _hornsInactiveTransform.localPosition, _hornsAnimationCurve.Evaluate(timer / _reverseTime));
                    mainHalo.color = new Color(mainHalo.color.r, mainHalo.color.g, mainHalo.color.b, Mathf.Clamp((1 - (timer / _reverseTime)) * _halosMaxIntensity, 0, mainHalo.color.a));
                }
                timer += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }
            // Only the horns and insertion light are snapped; the main halo keeps whatever alpha
            // the clamped fade left.
            if (wasActivating)
                _horns.localPosition = _hornsInactiveTransform.localPosition;
            insertionLight.intensity = 0;
            yield return null;
        }

        private IEnumerator ReverseDeactivationCoroutine(Light2D insertionLight, Light2D flashPointLight, SpriteRenderer mainHalo, bool wasDeactivating)
        {
            float timer = 0f;
            // The column fades up from its interrupted level; the clamp keeps it from dropping
            // below that starting point.
            float initialIntensity = _columnLight.intensity;
            flashPointLight.intensity = 0;
            flashPointLight.gameObject.SetActive(false);
            _sfx.StopFullSwitchOffEvent();

            while (timer < _reverseTime)
            {
                if (wasDeactivating)
                {
                    // Increase intensity but don't go below current value
                    _columnLight.intensity = Mathf.Clamp(((timer / _reverseTime) * _columnLightMaxIntensity), initialIntensity, _columnLightMaxIntensity);
                    mainHalo.color = new Color(mainHalo.color.r, mainHalo.color.g, mainHalo.color.b, Mathf.Clamp((timer / _reverseTime) * _halosMaxIntensity, mainHalo.color.a, _halosMaxIntensity));
                }
                timer += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }
            if (wasDeactivating) _columnLight.intensity = _columnLightMaxIntensity;
            // Particles restart unconditionally, undoing the Stop issued at the start of the
            // deactivation.
            _particles.Play();
            yield return null;
        }
    }
}
