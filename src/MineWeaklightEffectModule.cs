/*
 * Reacts to a light bullet hitting the mine. It plays the emitter's sound only for a weak bullet
 * that has no owner or comes from a source other than the container, and only when the emitter's
 * override max distance is positive. In every case it dims the cone light inside the caller's
 * sequence.
 */
using UnityEngine;
using UnityEngine.Experimental.Rendering.Universal;
using DG.Tweening;
using FMODUnity;

namespace SelveRa.EvbeLia
{
    public class MineWeaklightEffectModule : WeaklightEffectsModule
    {
        #region Serialized variables
        [SerializeField, Tooltip("The cone light of the mine.")]
        private Light2D _lightCone;
        [SerializeField, Tooltip("The percentage of the light sight intensity when the effect is performed.")]
        private float _percentageLightConeIntensityFlash = 0.5f;
        #endregion

        #region Sound variables
        [SerializeField, Header("Sounds")]
        private StudioEventEmitter _emitter = null;
        #endregion

        #region Public methods
        #region Warning methods
        /// <summary>
        /// The cone tween is inserted outside the checks. It dims to intensity *
        /// _percentageLightConeIntensityFlash over switchTime, then the yoyo loop restores it,
        /// after bullet.WeaklightDelay. For example, intensity 2 at 0.5 dips to 1 and returns.
        /// </summary>
        public override void PerformEffect(LightBullet bullet, float switchTime, Sequence tweenSequence)
        {
            //Checks the bullet and the container
            if (bullet != null && !bullet.Equals(null) && ContainerElement != null && !ContainerElement.Equals(null))
            {
                //If the type is correct
                if (bullet.Type == LightBulletStatus.LightBulletType.Weak)
                {
                    //If the owner is null, the shot is from the mine
                    //Should also not be from the weak light gun
                    if (bullet.ActualOwner == null || !bullet.OriginalSource.Equals(ContainerElement))
                        if (_emitter.OverrideMaxDistance > 0)
                            _emitter.Play();
                }
            }
            //Animation tween
            tweenSequence.Insert(0f, DOTween.To(() => _lightCone.intensity,
                                x => _lightCone.intensity = x, _lightCone.intensity * _percentageLightConeIntensityFlash, switchTime)
                                .SetLoops(2, LoopType.Yoyo)
                                .SetDelay(bullet.WeaklightDelay));
        }
        #endregion

        #endregion
    }
}
