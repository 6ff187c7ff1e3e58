/*
 * Drives the look of a teleporter through its power and activation stages using DOTween fades and
 * particle systems. Powered and Shutdown fade the halos, lights and bottom light over
 * _poweringTime, while InstantPowered and InstantShutdown set comparable alphas at once.
 * ActivateAntenna and DeactivateAntenna swing both antennas and raise or lower the bottom light.
 * ActivateTeleport starts endless pulses that DeactivateTeleport, given the same element ID,
 * stops. DoTeleportEffect plays a separate flash and smoke burst at any world position.
 */
using UnityEngine;
using UnityEngine.Experimental.Rendering.Universal;
using System.Collections.Generic;
using DG.Tweening;
using DG.DeExtensions;

namespace SelveRa.EvbeLia
{
    public class TeleportVisualEffects : MonoBehaviour
    {
        [Header("Halos")]
        [SerializeField] List<SpriteRenderer> _halos;
        [SerializeField] SpriteRenderer _upperHaloLeft;
        [SerializeField] SpriteRenderer _upperHaloRight;

        [Header("Particles")]
        [SerializeField] ParticleSystem _frontParticles;
        [SerializeField] ParticleSystem _BackParticles;
        [SerializeField] ParticleSystem _lightShards;
        [SerializeField] ParticleSystem _teleportFlashParticles;
        [SerializeField] ParticleSystem _groundSmoke;

        [Header("Lights")]
        [SerializeField] List<SpriteRenderer> _activeLights;
        [SerializeField] SpriteRenderer _upperLightLeft;
        [SerializeField] SpriteRenderer _upperLightRight;
        [SerializeField] SpriteRenderer _bottomLight;
        [SerializeField] Light2D _teleportFlashLight;
        /// <summary>
        /// Halo alpha used by every powered-on state; the halo tweens and assignments below change
        /// only alpha and keep each sprite's own RGB.
        /// </summary>
        [Range(0,1)]
        [SerializeField] float _maxHalosAlpha = 1f;
        [SerializeField] float _upperLightPulseTime = 1f;
        [SerializeField] float _bottomLightMaxIntensity = 1f;
        [SerializeField] float _bottomLightMinIntensity = 0.2f;
        [SerializeField] float _teleportFlashLightMaxIntensity = 5f;
        [SerializeField] float _teleportFlashLightTime = 0.3f;

        [Header("Antennas")]
        [SerializeField] Transform _leftAntenna;
        [SerializeField] Transform _RightAntenna;
        [Header("Activation Variables")]
        [SerializeField] float _preActivationTime = 0.5f;
        [SerializeField] float _poweringTime = 1f;

        Coroutine _activationCoroutine;
        /// <summary>
        /// The left antenna turns to +90° around z and the right to -90°, so they open in mirror
        /// image; deactivation returns both to zero.
        /// </summary>
        readonly Vector3 _ANTENNA_ROTATION = new Vector3(0f, 0f, 90f);
        /// <summary>
        /// Appended to the element ID to name the pulse tweens, so DOTween.Kill on that name stops
        /// only the pulses of teleporters using that ID.
        /// </summary>
        readonly string _TWEEN_IDENTIFIER = "HaloTween";


        public void InstantPowered()
        {
            foreach (SpriteRenderer sprite in _halos)
            {
                // A new Color is built because SpriteRenderer.color returns a struct copy; with
                // _maxHalosAlpha 0.6, a white halo becomes (1, 1, 1, 0.6).
                sprite.color = new Color(sprite.color.r, sprite.color.g, sprite.color.b, _maxHalosAlpha);
            }
            _upperHaloLeft.color = new Color(_upperHaloLeft.color.r, _upperHaloLeft.color.g, _upperHaloLeft.color.b, _maxHalosAlpha);
            _upperHaloRight.color = new Color(_upperHaloRight.color.r, _upperHaloRight.color.g, _upperHaloRight.color.b, _maxHalosAlpha);

            foreach (SpriteRenderer sprite in _activeLights)
            {
                sprite.SetAlpha(1f);
            }
            _upperLightRight.SetAlpha(1f);
            _upperLightLeft.SetAlpha(1f);
            _bottomLight.SetAlpha(_bottomLightMinIntensity);

            _BackParticles.Play();
        }

        public void InstantShutdown()
        {
            foreach (SpriteRenderer sprite in _halos)
            {
                sprite.color = new Color(sprite.color.r, sprite.color.g, sprite.color.b, 0f);
            }
            _upperHaloLeft.color = new Color(_upperHaloLeft.color.r, _upperHaloLeft.color.g, _upperHaloLeft.color.b, 0f);
            _upperHaloRight.color = new Color(_upperHaloRight.color.r, _upperHaloRight.color.g, _upperHaloRight.color.b, 0f);

            foreach (SpriteRenderer sprite in _activeLights)
            {
                sprite.SetAlpha(0f);
            }
            _upperLightRight.SetAlpha(0f);
            _upperLightLeft.SetAlpha(0f);
            _bottomLight.SetAlpha(0f);

            // Stop halts emission rather than clearing, so particles already emitted can finish
            // their lifetimes.
            _BackParticles.Stop();
        }

        /// <summary>
        /// Each fade starts from the sprite's current alpha and lasts _poweringTime; unlike
        /// InstantPowered, which leaves the bottom light at _bottomLightMinIntensity, this ends it
        /// at full alpha.
        /// </summary>
        public void Powered()
        {
            foreach (SpriteRenderer sprite in _halos)
            {
                sprite.DOColor(new Color(sprite.color.r, sprite.color.g, sprite.color.b, _maxHalosAlpha), _poweringTime);
            }
            _upperHaloLeft.DOColor(new Color(_upperHaloLeft.color.r, _upperHaloLeft.color.g, _upperHaloLeft.color.b, _maxHalosAlpha), _poweringTime);
            _upperHaloRight.DOColor(new Color(_upperHaloRight.color.r, _upperHaloRight.color.g, _upperHaloRight.color.b, _maxHalosAlpha), _poweringTime);

            foreach (SpriteRenderer sprite in _activeLights)
            {
                sprite.DOFade(1f, _poweringTime);
            }
            _upperLightRight.DOFade(1f, _poweringTime);
            _upperLightLeft.DOFade(1f, _poweringTime);
            _bottomLight.DOFade(1f, _poweringTime);

            _BackParticles.Play();
        }

        public void Shutdown()
        {
            foreach (SpriteRenderer sprite in _halos)
            {
                sprite.DOColor(new Color(sprite.color.r, sprite.color.g, sprite.color.b, 0f), _poweringTime);
            }
            _upperHaloLeft.DOColor(new Color(_upperHaloLeft.color.r, _upperHaloLeft.color.g, _upperHaloLeft.color.b, 0f), _poweringTime);
            _upperHaloRight.DOColor(new Color(_upperHaloRight.color.r, _upperHaloRight.color.g, _upperHaloRight.color.b, 0f), _poweringTime);

            foreach (SpriteRenderer sprite in _activeLights)
            {
                sprite.DOFade(0f, _poweringTime);
            }
            _upperLightRight.DOFade(0f, _poweringTime);
            _upperLightLeft.DOFade(0f, _poweringTime);
            _bottomLight.DOFade(0f, _poweringTime);

            _BackParticles.Stop();
        }

        /// <summary>
        /// Runs over _preActivationTime; the bottom light rises to _bottomLightMaxIntensity, which
        /// here is a SpriteRenderer alpha, not a Light2D intensity.
        /// </summary>
        public void ActivateAntenna()
        {
            _leftAntenna.DOLocalRotate(_ANTENNA_ROTATION, _preActivationTime);
            _RightAntenna.DOLocalRotate(-_ANTENNA_ROTATION, _preActivationTime);
            _bottomLight.DOFade(_bottomLightMaxIntensity, _preActivationTime);

            _lightShards.Play();
        }

        public void DeactivateAntenna()
        {
            _leftAntenna.DOLocalRotate(Vector3.zero, _preActivationTime);
            _RightAntenna.DOLocalRotate(Vector3.zero, _preActivationTime);
            _bottomLight.DOFade(_bottomLightMinIntensity, _preActivationTime);

            _lightShards.Stop();
        }

        /// <summary>
        /// The element ID must match the one later passed to DeactivateTeleport, since the
        /// upper-light tweens are found again by the combined ID.
        /// </summary>
        public void ActivateTeleport(string elementID)
        {
            _frontParticles.Play();
            // SetLoops(-1) repeats forever with DOTween's default restart loop, so each light
            // fades from its current alpha to zero and snaps back every _upperLightPulseTime
            // seconds.
            _upperLightLeft.DOFade(0f,_upperLightPulseTime).SetLoops(-1).SetId(elementID + _TWEEN_IDENTIFIER);
            _upperLightRight.DOFade(0f, _upperLightPulseTime).SetLoops(-1).SetId(elementID + _TWEEN_IDENTIFIER);
            // The halo pulses get no ID; DeactivateTeleport stops them by killing every tween on
            // these two renderers instead.
            _upperHaloLeft.DOColor(new Color(_upperHaloLeft.color.r, _upperHaloLeft.color.g, _upperHaloLeft.color.b, 0f), _upperLightPulseTime).SetLoops(-1);
            _upperHaloRight.DOColor(new Color(_upperHaloRight.color.r, _upperHaloRight.color.g, _upperHaloRight.color.b, 0f), _upperLightPulseTime).SetLoops(-1);
        }

        public void DeactivateTeleport(string elementID)
        {
            _frontParticles.Stop();
            // The ID-tagged light pulses are killed first so the fades back to full alpha below do
            // not compete with a looping tween.
            DOTween.Kill(elementID + _TWEEN_IDENTIFIER);
            // DOKill on a renderer removes all of its tweens, including any power fade still
            // running on these halos.
            _upperHaloLeft.DOKill();
            _upperHaloRight.DOKill();
            _upperLightLeft.DOFade(1f, _upperLightPulseTime);
            _upperLightRight.DOFade(1f, _upperLightPulseTime);
            _upperHaloLeft.DOColor(new Color(_upperHaloLeft.color.r, _upperHaloLeft.color.g, _upperHaloLeft.color.b, _maxHalosAlpha), _upperLightPulseTime);
            _upperHaloRight.DOColor(new Color(_upperHaloRight.color.r, _upperHaloRight.color.g, _upperHaloRight.color.b, _maxHalosAlpha), _upperLightPulseTime);
        }

        /// <summary>
        /// Light, flash particles and smoke are moved to the given world position before playing,
        /// so one set of objects serves every teleport.
        /// </summary>
        public void DoTeleportEffect(Vector3 position)
        {
            _teleportFlashLight.gameObject.SetActive(true);
            _teleportFlashLight.transform.position = position;
            _teleportFlashParticles.transform.position = position;
            _groundSmoke.transform.position = position;
            _teleportFlashLight.intensity = _teleportFlashLightMaxIntensity;
            _teleportFlashParticles.Play();
            _groundSmoke.Play();
            // Tweens the flash from _teleportFlashLightMaxIntensity to zero; with 5 over 0.3 s it
            // drops about 16.7 per second, then the light object is switched off.
            DOTween.To(() => _teleportFlashLight.intensity, x => _teleportFlashLight.intensity = x, 0f, _teleportFlashLightTime)
                .OnComplete(() => _teleportFlashLight.gameObject.SetActive(false));
        }
    }
}
