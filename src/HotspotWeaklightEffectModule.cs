/*
 * Adds a hotspot's light response to a weak light bullet, plus a per-frame source pulse.
 * PerformEffect, given a bullet and a shared DOTween sequence, may play a sound and inserts timed
 * tweens that dim and narrow the cone: some short flashes leading up to the bullet's
 * WeaklightDelay, then one main flash. Update, only in the Play state, emits one particle from
 * each source pulse system on the frame Child.SyncWeaklight returns, when Child is a weak bullet
 * not owned by ContainerElement.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Experimental.Rendering.Universal;

namespace SelveRa.EvbeLia
{
    /// <summary>
    /// Represents the effect of a spotlight on the path.
    /// </summary>
    public class HotspotWeaklightEffectModule : WeaklightEffectsModule
    {
        #region fields

        [Tooltip("The cone light of the hotspot.")]
        [SerializeField]
        private Light2D _cone;

        #region Emitter
        [Header("Sounds")]
        [SerializeField] private FMODUnity.StudioEventEmitter _emitter;

        #endregion

        #region source pulse
        [Tooltip("The particle systems of the source pulse.")]
        [SerializeField]
        private List<ParticleSystem> _sourcePulseParticles = new List<ParticleSystem>();
        #endregion
        #region light flashes

        [Tooltip("The percentage of the cone light angle when the effect is performed.")]
        [Range(0f, 1f)]
        [SerializeField]
        private float _percentageConeAngleMainFlash = 0.5f;

        [Tooltip("The percentage of the cone light intensity when the effect is performed.")]
        [Range(0f, 1f)]
        [SerializeField]
        private float _percentageConeIntensityMainFlash = 0.5f;

        [Tooltip("The number of mini flashes before the principal effect.")]
        [Min(0f)]
        [SerializeField]
        private int _numberSecondaryFlash = 3;

        [Tooltip("The percentage of the cone light angle when a mini flash is performed.")]
        [Range(0f, 1f)]
        [SerializeField]
        private float _percentageConeAngleSecondaryFlash = 0.5f;

        [Tooltip("The percentage of the cone light intensity when a mini flash is performed.")]
        [Range(0f, 1f)]
        [SerializeField]
        private float _percentageConeIntensitySecondaryFlash = 0.5f;

        [Tooltip("The duration of a mini flash.")]
        [Min (0f)]
        [SerializeField]
        private float _secondaryConeFlashTime = 0.1f;
        [Tooltip("The time between the mini flashes and the from the last mini flash and the principal effect.")]
        
        [Min(0f)]
        [SerializeField]
        private float _secondaryConeFlashTimespan = 0.1f;
        
        [Tooltip("The mininum delay between two main principal effects to have at least a mini flash.")]
        [Min (0f)]
        [SerializeField]
        private float _minDelayForSecondaryConeFlash = 1f;
    

        #endregion
        #endregion

        /// <summary>
        /// Called to perform the weaklight effect of the bullet at the weaklight of the bullet.
        /// </summary>
        /// <param name="bullet"> The weaklight bullet on the shadow path.</param>
        /// <param name="switchTime"> The switch time to fix by the bullet.</param>
        public override void PerformEffect(LightBullet bullet, float switchTime, Sequence tweenSequence)
        {
            // Rejects both a null reference and an object whose Equals reports null before the
            // bullet or container is read.
            if (bullet != null && !bullet.Equals(null) && ContainerElement != null && !ContainerElement.Equals(null))
            {
                var hotspotType = bullet.Type;
                var source = bullet.OriginalSource;
                var owner = bullet.ActualOwner;
                var element = ContainerElement;
                
                if (hotspotType == LightBulletStatus.LightBulletType.Weak)
                {
                    
                    // The sound plays when the bullet has no actual owner or its original source
                    // is not this container, and only if the emitter's override max distance is
                    // positive.
                    if (owner == null || !source.Equals(element))
                    {
                        if (_emitter.OverrideMaxDistance > 0f)
                        {
                            _emitter.Play();
                        }
                    }
                }
            }
            // when bullet opens the walls for a while, there is a mini flash to make the player see the hotspot is is near
            for (int i = 1; i <= _numberSecondaryFlash; i++)
            {
                // Flash i starts i × (flash time + gap) before WeaklightDelay and is kept only if
                // that lead is less than WeaklightDelay − _minDelayForSecondaryConeFlash. With
                // 0.1, 0.1, delay 1.5 and minimum 1, leads 0.2 and 0.4 pass and 0.6 fails, so two
                // flashes start at 1.3 and 1.1.
                if (i * (_secondaryConeFlashTime +  _secondaryConeFlashTimespan) < bullet.WeaklightDelay - _minDelayForSecondaryConeFlash)
                {
                    // Each tween reaches the scaled value in half the flash time and yoyos back,
                    // so one flash lasts _secondaryConeFlashTime. The target comes from the cone's
                    // value when PerformEffect runs, and inserting at 0 leaves all timing to
                    // SetDelay.
                    tweenSequence.Insert(0f, DOTween.To(() => _cone.intensity, x => _cone.intensity = x, _cone.intensity * _percentageConeIntensitySecondaryFlash, _secondaryConeFlashTime /2).SetLoops(2, LoopType.Yoyo).SetDelay(bullet.WeaklightDelay - i * (_secondaryConeFlashTime + _secondaryConeFlashTimespan)));
                    tweenSequence.Insert(0f, DOTween.To(() => _cone.pointLightOuterAngle, x => _cone.pointLightOuterAngle = x, _cone.pointLightOuterAngle * _percentageConeAngleSecondaryFlash , _secondaryConeFlashTime / 2).SetLoops(2, LoopType.Yoyo).SetDelay(bullet.WeaklightDelay- i * (_secondaryConeFlashTime + _secondaryConeFlashTimespan)));
                }
            }

            // change the angle of the spotlight cone (a large flash)
            tweenSequence.Insert(0f, DOTween.To(() => _cone.pointLightOuterAngle, x => _cone.pointLightOuterAngle = x, _cone.pointLightOuterAngle* _percentageConeAngleMainFlash, switchTime).SetLoops(2, LoopType.Yoyo).SetDelay(bullet.WeaklightDelay));
            // In the main flash, both cone values reach their scaled targets over switchTime,
            // starting at WeaklightDelay, then return over another switchTime, for 2 × switchTime
            // in all.
            tweenSequence.Insert(0f, DOTween.To(() => _cone.intensity, x => _cone.intensity= x, _cone.intensity* _percentageConeIntensityMainFlash, switchTime).SetLoops(2, LoopType.Yoyo).SetDelay(bullet.WeaklightDelay));

        }

        private void Update()
        {
            // Outside the Play state no source pulse is emitted.
            if (GameManager.Instance.GameState.CurrentState != GameStatus.GameStates.Play) return;
            SourcePulse();
        }

        private void SourcePulse()
        {
            // Here the owner check reads Child.ActualOwner, under the local name source.
            if (Child != null && !Child.Equals(null) && ContainerElement != null && !ContainerElement.Equals(null))
            {
                var hotspotType = Child.Type;
                var source = Child.ActualOwner;
                var element = ContainerElement;
                
                if (hotspotType == LightBulletStatus.LightBulletType.Weak)
                {
                    if (source == null || !source.Equals(element))
                    {
                        // A pulse fires only on the exact frame SyncWeaklight returns, so each
                        // system emits at most one particle per Update.
                        var currentFrame = Time.frameCount;
                        var syncedFrame = Child.SyncWeaklight();
                        if (currentFrame == syncedFrame)
                        {
                            foreach (var sourcePulseParticle in _sourcePulseParticles)
                            {
                                // Particle Emitter
                                sourcePulseParticle.Emit(1);
                            }
                        }
                    }
                }
            }
        }
    }
}
