/*
 * Animates a sensor's sprite light and particles over 0.2-second tweens. Activate either fades the
 * sprite out and stops the particles (one-time sensors) or tints it to the active colour.
 * Deactivate restores full alpha, the inactive colour and the particles, unless a one-time sensor
 * has been used.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;

namespace SelveRa.EvbeLia
{
    public class MotionSensorVisualEffects : MonoBehaviour
    {
        #region Properties
        [SerializeField] private SpriteRenderer _spriteLight;
        [SerializeField] private List<ParticleSystem> _particles = new List<ParticleSystem>();
        [SerializeField] private Color _activeColor = Color.green, _inactiveColor = Color.white;
        #endregion

        public void Activate(bool _oneTime)
        {
            if (_oneTime)
            {
                _spriteLight.DOFade(0, 0.2f);
                foreach (ParticleSystem item in _particles)
                {
                    item.Stop();
                }
            }
            else
            {
                _spriteLight.DOColor(_activeColor, 0.2f);
            }            
        }
        /// <summary>
        /// When oneTimeUsed is true, nothing happens, so a used one-time sensor stays faded with
        /// its particles stopped.
        /// </summary>
        public void Deactivate(bool oneTimeUsed)
        {
            if (!oneTimeUsed)
            {
                _spriteLight.DOFade(1, 0.2f);
                _spriteLight.DOColor(_inactiveColor, 0.2f);
                foreach (ParticleSystem item in _particles)
                {
                    item.Play();
                }
            }
        }
    }
}
