/*
 * Fades up to three 2D lights (a main light, a direct flare and a lens flare) between an on and an
 * off intensity whenever any collider enters or leaves this object's trigger. Each light has its
 * own coroutine handle, and both trigger handlers stop all running fades before starting new ones,
 * so this component never runs two fades on one light at once. The _flareOn flag is shared with
 * Update. While it is true, Update also sets the lens flare intensity every frame from the lens
 * flare's horizontal distance to the main light.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Experimental.Rendering.Universal;

namespace SelveRa.EvbeLia
{
    [RequireComponent(typeof(Collider2D))]
    public class FlareLight : MonoBehaviour
    {
        /// <summary>
        /// Duration in seconds of every fade. At zero or below, ChangeIntensity skips its loop and
        /// snaps straight to the target.
        /// </summary>
        [Header("General")]
        [SerializeField]
        private float _transitionTime = 0.2f;

        [SerializeField]
        [Range(0.0f, 1.0f)]
        private float _mainOnIntensity = 0.4f;
        [SerializeField]
        [Range(0.0f, 1.0f)]
        private float _mainOffIntensity = 0.4f;
        /// <summary>
        /// Curves are sampled with normalized time from 0 to 1, and their output is the Lerp
        /// factor. A curve value of 0 gives the starting intensity and 1 gives the target.
        /// </summary>
        [SerializeField]
        private AnimationCurve _mainCurve = new AnimationCurve();
        [SerializeField]
        [Range(0.0f, 1.0f)]
        private float _directOnIntensity = 1.0f;
        [SerializeField]
        private AnimationCurve _directCurve = new AnimationCurve();
        [SerializeField]
        [Range(0.0f, 1.0f)]
        private float _lensOnIntensity = 1.0f;
        [SerializeField]
        private AnimationCurve _lensCurve = new AnimationCurve();

        /// <summary>
        /// Horizontal distance at which the distance-driven lens intensity reaches zero. It is used
        /// as a divisor in Update.
        /// </summary>
        [SerializeField]
        private float _maxFlareDistance = 10.0f;

        [Header("Main Light")]
        [SerializeField]
        private Light2D _mainLight = null;

        private Coroutine _mainCoroutine = null;

        [Header("Direct Flare")]
        [SerializeField]
        private Light2D _directFlare = null;
        [SerializeField]
        [Range(0.0f, 1.0f)]
        private float _directOffIntensity = 0;

        private Coroutine _directCoroutine = null;

        [Header("Lens Flare")]
        [SerializeField]
        private Light2D _lensFlare = null;
        [SerializeField]
        [Range(0.0f, 1.0f)]
        private float _lensOffIntensity = 0;

        private Coroutine _lensCoroutine = null;

        private bool _flareOn = true;

        // Update is called once per frame
        void Update()
        {
            // Runs only while the flare is on, so after a trigger enter the fade to the off
            // intensity is not overwritten. Example with _maxFlareDistance 10: an x offset of 4
            // gives 1 - 0.4 = 0.6, and any offset of 10 or more clamps to 0.
            if (_flareOn && _lensFlare)
            {
                _lensFlare.intensity = Mathf.Clamp(1 - Mathf.Abs(_lensFlare.transform.position.x - _mainLight.transform.position.x) / _maxFlareDistance, 0, 1);
            }
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            // Cancelling all previous coroutines

            if (_mainCoroutine != null)
            {
                // Stopping before restarting keeps two fades from writing the same light. The
                // handle is cleared so that a light skipped below does not keep a stale one.
                StopCoroutine(_mainCoroutine);
                _mainCoroutine = null;
            }

            if (_directCoroutine != null)
            {
                StopCoroutine(_directCoroutine);
                _directCoroutine = null;
            }

            if (_lensCoroutine != null)
            {
                StopCoroutine(_lensCoroutine);
                _lensCoroutine = null;
            }

            // Changing intensities of lights

            if (_mainLight && _mainLight.isActiveAndEnabled)
            {
                // Each fade starts from the light's current intensity, so an interrupted fade
                // continues from where it stopped instead of jumping. Lights that are missing or
                // inactive are not faded.
                _mainCoroutine = StartCoroutine(ChangeIntensity(_mainLight, _mainLight.intensity, _mainOffIntensity, _mainCurve));
            }

            if(_directFlare && _directFlare.isActiveAndEnabled)
            {
                _directCoroutine = StartCoroutine(ChangeIntensity(_directFlare, _directFlare.intensity, _directOffIntensity, _directCurve));
            }

            if (_lensFlare && _lensFlare.isActiveAndEnabled)
            {
                _lensCoroutine = StartCoroutine(ChangeIntensity(_lensFlare, _lensFlare.intensity, _lensOffIntensity, _lensCurve));
            }

            // Cleared so that Update stops driving the lens flare while it fades to its off value.
            _flareOn = false;
        }

        private void OnTriggerExit2D(Collider2D other)
        {
            // Cancelling all previous coroutines

            if (_mainCoroutine != null)
            {
                StopCoroutine(_mainCoroutine);
                _mainCoroutine = null;
            }

            if(_directCoroutine != null)
            {
                StopCoroutine(_directCoroutine);
                _directCoroutine = null;
            }

            if(_lensCoroutine != null)
            {
                StopCoroutine(_lensCoroutine);
                _lensCoroutine = null;
            }

            // Changing intensities of lights

            if (_mainLight && _mainLight.isActiveAndEnabled)
            {
                _mainCoroutine = StartCoroutine(ChangeIntensity(_mainLight, _mainLight.intensity, _mainOnIntensity, _mainCurve));
            }

            if (_directFlare && _directFlare.isActiveAndEnabled)
            {
                _directCoroutine = StartCoroutine(ChangeIntensity(_directFlare, _directFlare.intensity, _directOnIntensity, _directCurve));
            }

            if (_lensFlare && _lensFlare.isActiveAndEnabled)
            {
                _lensCoroutine = StartCoroutine(ChangeIntensity(_lensFlare, _lensFlare.intensity, _lensOnIntensity, _lensCurve));
            }

            // From here on, Update writes the lens intensity every frame alongside the lens fade.
            // Once the fade ends, the distance rule alone sets it.
            _flareOn = true;
        }

        // Change intensity from first value to second in certain seconds according to curve set in inspector
        private IEnumerator ChangeIntensity(Light2D light, float from, float to, AnimationCurve curve)
        {
            // The timer advances by frame time, and each step samples the curve at timer /
            // _transitionTime, then waits for end of frame. Example with 0.2 s and 0.05 s frames:
            // the factors are 0, 0.25, 0.5 and 0.75, then the loop exits. The line after the loop
            // sets the exact target, because the last sample never reaches 1.
            float timer = 0;
            while (timer < _transitionTime)
            {
                light.intensity = Mathf.Lerp(from, to, curve.Evaluate(timer / _transitionTime));
                timer += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }
            light.intensity = to;
            yield return null;
        }
    }
}
