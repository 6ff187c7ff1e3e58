/*
 * Switches a barrier's visuals between an active state and an inactive state. Each switch plays
 * one list of particle systems, stops the other, and uses DOTween to move each emitter light from
 * its current intensity to the maximum or minimum. PlayCollisionEffects flashes the collision
 * light to full and fades it to zero while playing the collision and smoke particles;
 * LateInitialization clears and stops those two systems. In the editor, OnDrawGizmos draws a red
 * cross when any entry in the three lists is missing.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Experimental.Rendering.Universal;

namespace SelveRa.EvbeLia
{
    public class LightningBarrierVisualEffects : MonoBehaviour
    {
        #region Properties
        //Properties
        [Header("Emitter Particles and Lights")]
        [SerializeField][Tooltip("The list of particle systems that starts when the barrier is active.")] private List<ParticleSystem> _particleActiveEffects = new List<ParticleSystem>();
        [SerializeField][Tooltip("The list of particle systems that starts when the barrier is deactivated.")] private List<ParticleSystem> _particleNotActiveEffects = new List<ParticleSystem>();
        [SerializeField][Tooltip("The list of lights connected to the barrier.")] private List<Light2D> _emitterLights = new List<Light2D>();
        /// <summary>
        /// Intensity that emitter lights tween to in ActivateEffects; the minimum below is the
        /// target in DeactivateEffects.
        /// </summary>
        [SerializeField] private float _emitterLightMaxIntensity = 1f;
        [SerializeField] private float _emitterLightMinIntensity = 0.5f;
        /// <summary>
        /// Tween length in seconds, used in both directions.
        /// </summary>
        [SerializeField] private float _emitterLightActivationTime = 0.5f;

        [Header("Collision Particles and lights")]
        [SerializeField] private Light2D _collisionLight;
        [SerializeField] private ParticleSystem _collisionParticles = new ParticleSystem();
        [SerializeField] private ParticleSystem _smokeParticles = new ParticleSystem();
        /// <summary>
        /// Seconds the collision light takes to fade from its maximum to zero.
        /// </summary>
        [SerializeField] private float _collisionTime = 1f;
        [SerializeField] private float _collisionLightMaxIntensity = 1f;
        #endregion

        /// <summary>
        /// Clearing removes live particles and stopping halts emission, so nothing shows until
        /// PlayCollisionEffects.
        /// </summary>
        public void LateInitialization()
        {
            _collisionParticles.Clear();
            _collisionParticles.Stop();
            _smokeParticles.Clear();
            _smokeParticles.Stop();
        }
        public void ActivateEffects()
        {
            DOTween.Kill(this);

            foreach (ParticleSystem item in _particleActiveEffects)
            {
                item.Play();
            }

            foreach (ParticleSystem item in _particleNotActiveEffects)
            {
                item.Stop();
            }

            foreach (Light2D light in _emitterLights)
            {
                // The tween starts from the light's current intensity, so a switch halfway through
                // continues from that value; for example, 0.7 moves to 1 over 0.5 seconds.
                DOTween.To(() => light.intensity, x => light.intensity = x, _emitterLightMaxIntensity, _emitterLightActivationTime);
            }
        }
        public void DeactivateEffects()
        {
            DOTween.Kill(this);

            foreach (ParticleSystem item in _particleActiveEffects)
            {
                item.Stop();
            }

            foreach (ParticleSystem item in _particleNotActiveEffects)
            {
                item.Play();
            }

            foreach (Light2D light in _emitterLights)
            {
                // Same tween toward the minimum intensity.
                DOTween.To(() => light.intensity, x => light.intensity = x, _emitterLightMinIntensity, _emitterLightActivationTime);
            }
        }

        public void PlayCollisionEffects()
        {
            // Intensity jumps to the maximum at once; the tween below then brings it to 0 over
            // _collisionTime seconds.
            _collisionLight.intensity = _collisionLightMaxIntensity;
            DOTween.To(()=> _collisionLight.intensity, x=> _collisionLight.intensity = x, 0, _collisionTime);
            _collisionParticles.Play();
            _smokeParticles.Play();
          
        }
        private void OnDrawGizmos()
        {
            // Set when any list entry is null; the collision light and systems are not checked.
            bool unset = false;
            foreach (ParticleSystem item in _particleActiveEffects)
            {
                if (item == null)
                {
                    unset = true;
                }
            }
            foreach (ParticleSystem item in _particleNotActiveEffects)
            {
                if (item == null)
                {
                    unset = true;
                }
            }
            foreach (Light2D light in _emitterLights)
            {
                if (light == null)
                {
                    unset = true;
                }
            }

            // Draws two diagonals 4 units across, centred on the object, so unset references stand
            // out in the scene view.
            if (unset)
            {
                Gizmos.color = Color.red;
                Gizmos.DrawLine(transform.position + new Vector3(-2f, 2f, 0f), transform.position + new Vector3(2f, -2f, 0f));
                Gizmos.DrawLine(transform.position + new Vector3(2f, 2f, 0f), transform.position + new Vector3(-2f, -2f, 0f));
            }
        }
    }
}
