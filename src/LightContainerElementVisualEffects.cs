/*
 * Fades the lock sprite and the aim-lock backlight of a light container in and out with DOTween.
 * Both renderers are hidden at once in Awake. Each has its own tween, which is killed before a new
 * fade begins. The public StopChanges flag freezes all four fade methods in whatever state the
 * renderers are in.
 */
using UnityEngine;
using DG.Tweening;

namespace SelveRa.EvbeLia
{
    /// <summary>
    /// Define the visual effects of the light container.
    /// </summary>
    public class LightContainerElementVisualEffects : MonoBehaviour
    {
        /// <summary>
        /// While true, every effect method returns without touching the renderers; it is set from
        /// other code.
        /// </summary>
        [HideInInspector]
        public bool StopChanges;
        #region Serialized Fields
        [Header("Lock effect")]
        [SerializeField]
        [Tooltip("The sprite for the lock effect.")]
        private SpriteRenderer _lockSprite;
        [SerializeField]
        [Tooltip("The alpha of the lock sprite when the sight is on the element.")]
        private float _lockSpriteMaxAlpha = 1;
        [SerializeField]
        [Tooltip("The time to switch on/off the lock effect.")]
        private float _lockSwitchTime = 0.5f;
        [SerializeField]
        private SpriteRenderer _aimLockBacklight = new SpriteRenderer();
        #endregion
        #region Non-Serialized Fields
        private Tween _lockSpriteTween;
        private Tween _aimLockBacklightTween;
        #endregion

        #region MonoBehaviour Methods
        private void Awake()
        {
            if (_lockSprite != null)
            {
                // A zero-length fade sets alpha to 0 straight away, so both renderers start
                // hidden.
                _lockSprite.DOFade(0, 0);
            }
            if (_aimLockBacklight != null)
            {
                _aimLockBacklight.DOFade(0, 0);
            }
        }
        #endregion
        #region Effect Methods
        public void StartAimLockEffect()
        {
            // A null sprite or a set StopChanges makes the call do nothing.
            if(StopChanges || _lockSprite == null) { return; }
            if (_lockSprite != null)
            {
                // Killing the running tween keeps a half-done fade in the other direction from
                // fighting the new one, which starts from the current alpha.
                _lockSpriteTween.Kill();
            }
            _lockSpriteTween = _lockSprite.DOFade(_lockSpriteMaxAlpha, _lockSwitchTime);
        }

        public void StopAimLockEffect()
        {
            if(StopChanges || _lockSprite == null) { return; }
            if (_lockSprite != null)
            {
                _lockSpriteTween.Kill();
            }
            _lockSpriteTween = _lockSprite.DOFade(0, _lockSwitchTime);
        }
        public void StartAimLockBackLightEffect()
        {
            if (StopChanges || _aimLockBacklight == null) { return; }
            if (_aimLockBacklightTween != null)
            {
                _aimLockBacklightTween.Kill();
            }
            // The backlight reuses the lock sprite's maximum alpha and switch time, fading to 1
            // over 0.5 seconds with the defaults.
            _aimLockBacklightTween = _aimLockBacklight.DOFade(_lockSpriteMaxAlpha, _lockSwitchTime);
        }

        public void StopAimLockBackLightEffect()
        {
            if (StopChanges || _aimLockBacklight == null) { return; }
            if (_aimLockBacklightTween != null)
            {
                _aimLockBacklightTween.Kill();
            }
            _aimLockBacklightTween = _aimLockBacklight.DOFade(0, _lockSwitchTime);
        }

        #endregion
    }
}
