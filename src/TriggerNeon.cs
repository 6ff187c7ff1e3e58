/*
 * Fades a Light2D toward an on intensity when any collider enters the trigger and, if _onExit is
 * set, toward an off intensity when one leaves. Each fade starts from the light's current
 * intensity and follows _mainCurve over _transitionTime, and starting a fade stops the one running
 * so only one writes the intensity at a time.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Experimental.Rendering.Universal;

namespace SelveRa.EvbeLia
{
    [RequireComponent(typeof(Collider2D))]
    public class TriggerNeon : MonoBehaviour
    {
        [Header("General")]
        [SerializeField] private float _transitionTime = 1f;

        [Header("Main Light")]
        [SerializeField] private Light2D _mainLight;
        [SerializeField] [Range(0, 1f)] private float _mainOnIntensity = 1f;
        [SerializeField] [Range(0, 1f)] private float _mainOffIntensity;
        [SerializeField] private AnimationCurve _mainCurve = new AnimationCurve();

        [SerializeField] private bool _onExit;

        private Coroutine _switchOnCoroutine;
        private Coroutine _switchOffCoroutine;

        private void OnTriggerEnter2D(Collider2D other)
        {
            if (_mainLight)
            {
                if (_switchOnCoroutine != null)
                    StopCoroutine(_switchOnCoroutine);
                if (_switchOffCoroutine != null)
                    StopCoroutine(_switchOffCoroutine);
                _switchOnCoroutine = StartCoroutine(SwitchOn(_mainLight, _mainLight.intensity, _mainOnIntensity, _mainCurve));
            }
        }
        private void OnTriggerExit2D(Collider2D other)
        {
            if (_switchOffCoroutine != null)
                StopCoroutine(_switchOffCoroutine);
            // Exits from an already disabled collider are ignored, and SwitchOff checks again
            // after the end of the frame in case the collider is disabled later that frame.
            if (_mainLight && _onExit && other.enabled)
                _switchOffCoroutine = StartCoroutine(SwitchOff(_mainLight, _mainLight.intensity, _mainOffIntensity, _mainCurve, other));
        }
        private IEnumerator SwitchOn(Light2D light, float from, float to, AnimationCurve curve)
        {
            float timer = 0;
            while (timer < _transitionTime)
            {
                // Example: from 0.2 to 1 with the curve at 0.5 gives 0.6; the intensity is then
                // set exactly to the target because the last frame can end before the timer
                // reaches _transitionTime.
                light.intensity = Mathf.Lerp(from, to, curve.Evaluate(timer / _transitionTime));
                timer += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }
            light.intensity = to;

            yield return null;
        }
        private IEnumerator SwitchOff(Light2D light, float from, float to, AnimationCurve curve, Collider2D other)
        {
            float timer = 0;

            yield return new WaitForEndOfFrame();

            if (other.enabled)
            {
                // The on fade is stopped only after the recheck, so a cancelled switch-off leaves
                // it running.
                if (_switchOnCoroutine != null)
                    StopCoroutine(_switchOnCoroutine);

                while (timer < _transitionTime)
                {
                    light.intensity = Mathf.Lerp(from, to, curve.Evaluate(timer / _transitionTime));
                    timer += Time.deltaTime;
                    yield return new WaitForEndOfFrame();
                }
                light.intensity = to;
            }
            yield return null;
        }
    }
}
