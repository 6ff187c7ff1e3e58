/*
 * On a weak light bullet, plays the weak-light sound through the referenced MachinerySoundEffects,
 * then dims the column, pedestal and insertion lights and fades the core halo's alpha, each rising
 * back to where it started. PerformEffect does not play the tweens itself; it inserts them all at
 * time zero of the caller's sequence, so they run side by side once that sequence plays, each
 * after the bullet's WeaklightDelay.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Experimental.Rendering.Universal;

namespace SelveRa.EvbeLia {
    public class MachineryWeaklightEffectModule : WeaklightEffectsModule {
        /// <summary>
        /// A null column light just skips its tween.
        /// </summary>
        [Header("Column light")]
        [SerializeField]
        [Tooltip("The column light 2D (can be null for multicharge machinery).")]
        private Light2D _columnLight;

        [SerializeField]
        [Range(0,1)]
        [Tooltip("The percentage of the column light intensity when the effect is performed.")]
        private float _percentageColumnLightFlash = 0.2f;
        
        /// <summary>
        /// Each pedestal light is checked for null on its own, and both use the same percentage.
        /// </summary>
        [Header("Pedestal lights")]
        [SerializeField]
        [Tooltip("The pedestal left light 2D (can be null for multicharge machinery).")]
        private Light2D _pedestalLightL;
        
        [SerializeField]
        [Tooltip("The pedestal right light 2D (can be null for multicharge machinery).")]
        private Light2D _pedestalLightR;
        
        [SerializeField]
        [Range(0,1)]
        [Tooltip("The percentage of the pedestal light intensity when the effect is performed.")]
        private float _percentagePedestalLights = 0.5f;
        
        /// <summary>
        /// The insertion light and core halo are tweened with no null check, so both must be
        /// assigned.
        /// </summary>
        [Header("Insertion point light")]
        [SerializeField] 
        [Tooltip("The insertion light 2D")]
        private Light2D _insertionLight;
        
        /// <summary>
        /// With no Range and a default of 0, the insertion light fades fully to zero and back
        /// unless set; a value above 1 brightens it instead.
        /// </summary>
        [SerializeField]
        [Tooltip("The percentage of the insertion light intensity when the effect is performed.")]
        private float _percentageInsertionLight;
        
        [Header("The core light halo.")]
        [SerializeField] 
        private SpriteRenderer _coreLightHalo;
        
        /// <summary>
        /// An absolute alpha target, not a fraction of the current alpha like the light
        /// percentages.
        /// </summary>
        [SerializeField] 
        [Range(0, 1)] 
        [Tooltip("The alpha of the core light halo when the effect is performed.")]
        private float _minAlphaLightHalo = 0.5f;
        
        [Header("Sounds")]
        [SerializeField]
        private MachinerySoundEffects _sfx;

        public override void PerformEffect(LightBullet bullet, float switchTime,
            Sequence tweenSequence) {
            if (bullet != null
                && !bullet.Equals(null)
                && ContainerElement != null
                && !ContainerElement.Equals(null)
                && bullet.Type == LightBulletStatus.LightBulletType.Weak) {
                // The sound is skipped only when the bullet has an owner and its original source
                // is this module's container.
                if (bullet.ActualOwner == null || !bullet.OriginalSource.Equals(ContainerElement)) {
                    _sfx.PlayWeakLightSound();
                }
                
            }

            
            if (_columnLight != null) {
                // The target is read when this runs: intensity 2 at 0.2 dims to 0.4 over
                // switchTime, and the 2-loop Yoyo brings it back to 2 over another switchTime.
                tweenSequence.Insert(0,DOTween.To(() => _columnLight.intensity, x => _columnLight.intensity = x, _columnLight.intensity * _percentageColumnLightFlash, switchTime)
                    .SetLoops(2, LoopType.Yoyo).SetDelay(bullet.WeaklightDelay));
            }
        
            
            //Pedestal light
            if (_pedestalLightL != null) {
                tweenSequence.Insert(0,DOTween.To(() => _pedestalLightL.intensity, x => _pedestalLightL.intensity = x, _pedestalLightL.intensity * _percentagePedestalLights, switchTime)
                    .SetLoops(2, LoopType.Yoyo).SetDelay(bullet.WeaklightDelay));
            }

            if (_pedestalLightR != null) {
                tweenSequence.Insert(0,DOTween.To(() => _pedestalLightR.intensity, x => _pedestalLightR.intensity = x, _pedestalLightR.intensity * _percentagePedestalLights, switchTime)
                    .SetLoops(2, LoopType.Yoyo).SetDelay(bullet.WeaklightDelay));
            }
        
            //Insertion point
            tweenSequence.Insert(0,DOTween.To(() => _insertionLight.intensity, x => _insertionLight.intensity = x, _insertionLight.intensity * _percentageInsertionLight, switchTime)
                .SetLoops(2, LoopType.Yoyo).SetDelay(bullet.WeaklightDelay));
        
            //Core Halo
            tweenSequence.Insert(0,DOTween.ToAlpha(() => _coreLightHalo.color, x => _coreLightHalo.color = x, _minAlphaLightHalo, switchTime)
                .SetLoops(2, LoopType.Yoyo).SetDelay(bullet.WeaklightDelay));
        }
    }
}
