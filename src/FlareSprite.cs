/*
 * Fades the alpha of up to three sprites with DOTween when any collider enters or leaves this
 * object's trigger. Entering fades each enabled sprite over _transitionTime, and leaving fades
 * each one back to its own on value. The _flareOn flag is shared with Update. While it is true,
 * Update also sets the lens sprite's alpha every frame from its horizontal distance to the main
 * sprite.
 */
using DG.DeExtensions;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Experimental.Rendering.Universal;

namespace SelveRa.EvbeLia
{
    [RequireComponent(typeof(Collider2D))]
    public class FlareSprite : MonoBehaviour
    {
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
        /// The on values are alpha targets between 0 and 1, used by the fades on trigger exit.
        /// </summary>
        [SerializeField]
        [Range(0.0f, 1.0f)]
        private float _directOnIntensity = 1.0f;
        [SerializeField]
        [Range(0.0f, 1.0f)]
        private float _lensOnIntensity = 1.0f;

        [SerializeField]
        private float _maxFlareDistance = 10.0f;

        [Header("Main Light")]
        [SerializeField]
        private SpriteRenderer _mainLight = null;

        [Header("Direct Flare")]
        [SerializeField]
        private SpriteRenderer _directFlare = null;

        [Header("Lens Flare")]
        [SerializeField]
        private SpriteRenderer _lensFlare = null;

        private bool _flareOn = true;

        // Update is called once per frame
        void Update()
        {
            // Example with _maxFlareDistance 10: sprites 3 units apart horizontally give alpha 1 -
            // 0.3 = 0.7, and 10 or more units give 0. This also writes the lens alpha while the
            // lens fade started on trigger exit is still running.
            if (_flareOn && _lensFlare)
            {
                _lensFlare.SetAlpha(Mathf.Clamp(1 - Mathf.Abs(_lensFlare.transform.position.x - _mainLight.transform.position.x) / _maxFlareDistance, 0, 1));
            }
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            // Cancelling tween

            DOTween.Kill(this);

            // Changing intensities of lights

            if (_mainLight && _mainLight.enabled)
            {
                // Only present, enabled sprites are faded. Disabled sprites keep their current
                // alpha.
                _mainLight.DOFade(_mainOffIntensity, _transitionTime);
            }

            if(_directFlare && _directFlare.enabled)
            {
                _directFlare.DOFade(_mainOffIntensity, _transitionTime);
            }

            if (_lensFlare && _lensFlare.enabled)
            {
                _lensFlare.DOFade(_mainOffIntensity, _transitionTime);
            }

            // Cleared so that Update stops setting the lens alpha while the sprites are dimmed.
            _flareOn = false;
        }

        private void OnTriggerExit2D(Collider2D other)
        {
            // Cancelling tween

            DOTween.Kill(this);

            // Changing intensities of lights

            if (_mainLight && _mainLight.enabled)
            {
                _mainLight.DOFade(_mainOnIntensity, _transitionTime);
            }

            if (_directFlare && _directFlare.enabled)
            {
                _directFlare.DOFade(_directOnIntensity, _transitionTime);
            }

            if (_lensFlare && _lensFlare.enabled)
            {
                _lensFlare.DOFade(_lensOnIntensity, _transitionTime);
            }

            _flareOn = true;
        }
    }
}
