/*
 * Shrinks a cover sprite to zero along one axis when any collider enters this object's trigger,
 * animating the scale over _transitionTime with a curve. Only trigger entry is handled, so the
 * cover never grows back here. A second entry restarts the shrink from the current scale.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SelveRa.EvbeLia
{
    [RequireComponent(typeof(Collider2D))]
    public class LineNeon : MonoBehaviour
    {
        /// <summary>
        /// When true, the Y scale is used, and otherwise the X scale. This choice applies both to
        /// the start value and to every frame of the animation.
        /// </summary>
        [SerializeField]
        private bool _vertical = false;

        [Header("General")]
        [SerializeField]
        private float _transitionTime = 1;

        [SerializeField]
        private AnimationCurve _scaleCurve = new AnimationCurve();

        [Header("Main Light")]
        [SerializeField]
        private SpriteRenderer _cover = null;

        private Coroutine _coverCoroutine = null;

        private void OnTriggerEnter2D(Collider2D other)
        {
            // Cancelling previous coroutines

            if (_coverCoroutine != null)
            {
                // Stops a running shrink so that two coroutines never write the cover's scale at
                // once.
                StopCoroutine(_coverCoroutine);
            }

            // Changing cover scale

            if (_cover)
            {
                if (_vertical)
                {
                    _coverCoroutine = StartCoroutine(ChangeCoverScale(_cover, _cover.transform.localScale.y, 0, _scaleCurve));
                }
                else
                {
                    _coverCoroutine = StartCoroutine(ChangeCoverScale(_cover, _cover.transform.localScale.x, 0, _scaleCurve));
                }
            }
        }

        // Change cover scale from first value to second in certain seconds according to curve set in inspector
        private IEnumerator ChangeCoverScale(SpriteRenderer cover, float from, float to, AnimationCurve curve)
        {
            float timer = 0;
            // Example with 1 s and 0.3 s frames: the curve is sampled at 0, 0.3, 0.6 and 0.9, then
            // the loop ends and the exact target is written below. With _transitionTime at zero or
            // less, the loop is skipped.
            while (timer < _transitionTime)
            {
                if (_vertical)
                {
                    // Only the chosen axis changes. The other two components are re-read each
                    // frame, so outside changes to them are kept.
                    cover.transform.localScale = new Vector3(cover.transform.localScale.x, Mathf.Lerp(from, to, curve.Evaluate(timer / _transitionTime)), cover.transform.localScale.z);
                }
                else
                {
                    cover.transform.localScale = new Vector3(Mathf.Lerp(from, to, curve.Evaluate(timer / _transitionTime)), cover.transform.localScale.y, cover.transform.localScale.z);
                }
                timer += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }
            if (_vertical)
            {
                cover.transform.localScale = new Vector3(cover.transform.localScale.x, to, cover.transform.localScale.z);
            }
            else
            {
                cover.transform.localScale = new Vector3(to, cover.transform.localScale.y, cover.transform.localScale.z);
            }
            yield return null;
        }
    }
}
