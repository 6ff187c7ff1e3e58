/*
 * Pulses either a Light2D's intensity or a SpriteRenderer's alpha by sampling an animation curve,
 * choosing the target once in Awake from _useRealLight. Each coroutine sets a rest value, waits an
 * initial delay, then repeats a cycle of a pause followed by a burst of one or more curve periods,
 * returning to the rest value after each burst. Timing accumulates Time.deltaTime and advances
 * once per end of frame.
 */
using System.Collections;
using DG.DeExtensions;
using UnityEngine;
using UnityEngine.Experimental.Rendering.Universal;

namespace SelveRa.EvbeLia
{
    [RequireComponent(typeof(SpriteRenderer))]
    public class PulsingLight : MonoBehaviour
    {
        [SerializeField] private float _pulseTime = 1f;
        [SerializeField] private int   _burstsRepetition = 1;
        [SerializeField] private float _timeBetweenBursts;
        [SerializeField] private float _initialDelay;
        [SerializeField] private bool  _pulseRandomness;
        [SerializeField] private AnimationCurve _pulseCurve;
        [SerializeField] private bool           _reverseCurve;
        [SerializeField] private bool _useRealLight;

        private Light2D        _light;

        private SpriteRenderer _lightSprite;
        private float          _maxAlpha;

        private void Awake()
        {
            if (_useRealLight)
            {
                _light = GetComponent<Light2D>();
            }
            else
            {
                _lightSprite = GetComponent<SpriteRenderer>();
                _maxAlpha    = _lightSprite.color.a;
                // Sets the curve's second key to (1, starting alpha), so Evaluate(1) returns the
                // alpha set in the editor; the curve needs at least two keys.
                _pulseCurve.MoveKey(1, new Keyframe(1f, _maxAlpha));
            }
        }

        private void Start()
        {
            if (_useRealLight)
            {
                StartCoroutine(PulseRealLightCoroutine());
            }
            else
            {
                StartCoroutine(PulseCoroutine());
            }
        }

        #region COROUTINES

        private IEnumerator PulseCoroutine()
        {
            float timer = 0;
            // Rest value is the curve at 1, or at 0 when reversed, matching where each burst ends.
            if (!_reverseCurve)
                _lightSprite.SetAlpha(_pulseCurve.Evaluate(1f));
            if (_reverseCurve)
                _lightSprite.SetAlpha(_pulseCurve.Evaluate(0f));
            while (timer < _initialDelay)
            {
                timer += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }

            timer = 0f;
            if (!_pulseRandomness)
            {
                while (true)
                {
                    // Pause between bursts; with _timeBetweenBursts at 0 the burst starts at once.
                    while (timer < _timeBetweenBursts)
                    {
                        timer += Time.deltaTime;
                        yield return new WaitForEndOfFrame();
                    }
                    timer = 0f;

                    // Burst length is _pulseTime times _burstsRepetition. Example: a 1 s pulse
                    // with 3 repetitions runs 3 s, and at timer 2.25 the phase is 0.25, or 0.75
                    // when reversed.
                    while (timer < _pulseTime * _burstsRepetition)
                    {
                        if (!_reverseCurve)
                            _lightSprite.SetAlpha(_pulseCurve.Evaluate(Mathf.Repeat(timer, _pulseTime)/ _pulseTime));
                        if (_reverseCurve)
                            _lightSprite.SetAlpha(_pulseCurve.Evaluate(1 - Mathf.Repeat(timer, _pulseTime)/ _pulseTime));
                        timer += Time.deltaTime;
                        yield return new WaitForEndOfFrame();
                    }
                    // Snaps back to the rest value because the last frame of a burst can stop
                    // short of the curve's end.
                    if (!_reverseCurve)
                        _lightSprite.SetAlpha(_pulseCurve.Evaluate(1f));
                    if (_reverseCurve)
                        _lightSprite.SetAlpha(_pulseCurve.Evaluate(0f));
                    timer = 0f;
                    yield return new WaitForEndOfFrame();
                }
            }
        }

        private IEnumerator PulseRealLightCoroutine()
        {
            float timer = 0;
            if (!_reverseCurve)
                _light.intensity = _pulseCurve.Evaluate(1f);
            if (_reverseCurve)
                _light.intensity = _pulseCurve.Evaluate(0f);
            while (timer < _initialDelay)
            {
                timer += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }

            timer = 0f;
            if (!_pulseRandomness)
            {
                while (true)
                {
                    while (timer < _timeBetweenBursts)
                    {
                        timer += Time.deltaTime;
                        yield return new WaitForEndOfFrame();
                    }
                    timer = 0f;

                    while (timer < _pulseTime * _burstsRepetition)
                    {
                        // Curve values are used directly as intensity here; the key change in
                        // Awake applies only to the sprite path.
                        if (!_reverseCurve)
                            _light.intensity = _pulseCurve.Evaluate(Mathf.Repeat(timer, _pulseTime)/ _pulseTime);
                        if (_reverseCurve)
                            _light.intensity = _pulseCurve.Evaluate(1 - Mathf.Repeat(timer, _pulseTime)/ _pulseTime);

                        timer += Time.deltaTime;
                        yield return new WaitForEndOfFrame();
                    }
                    if (!_reverseCurve)
                        _light.intensity = _pulseCurve.Evaluate(1f);
                    if (_reverseCurve)
                        _light.intensity = _pulseCurve.Evaluate(0f);
                    timer = 0f;
                    yield return new WaitForEndOfFrame();
                }
            }
        }
        #endregion
    }
}
