/*
 * Drives a barrier's particle, light and force-field effects with DOTween tweens. ActivateEffects
 * and DeactivateEffects swap which particle list plays and fade emitter lights between two
 * intensities. OpenBarrier and CloseBarrier tween two force fields' gravity to _maxGravity or zero
 * in parallel, and each kills the other's sequence first. InstantCloseBarrier zeroes the gravity
 * at once. PlayCollisionEffects flashes a light that fades out and plays collision and smoke
 * particles.
 */
using System.Collections.Generic;
using Cinemachine;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Experimental.Rendering.Universal;

namespace SelveRa.EvbeLia
{
  public class ContextualBarrierVisualEffects : MonoBehaviour
  {
    [Header("Open/close")]
    [SerializeField] [Tooltip("The particle force field for the top emitter particle system.")]
    private ParticleSystemForceField _topForceField;
    [SerializeField] [Tooltip("The particle force field for the bottom emitter particle system.")]
    private ParticleSystemForceField _bottomForceField;

    [Header("Emitter Particles and Lights")]
    [SerializeField] [Tooltip("The list of particle systems that starts when the barrier is active.")]
    private List<ParticleSystem> _particleActiveEffects = new List<ParticleSystem>();

    [SerializeField] [Tooltip("The list of particle systems that starts when the barrier is deactivated.")]
    private List<ParticleSystem> _particleNotActiveEffects = new List<ParticleSystem>();

    [SerializeField] [Tooltip("The list of lights connected to the barrier.")]
    private List<Light2D> _emitterLights = new List<Light2D>();

    /// <summary>
    /// Fade targets for the emitter lights: ActivateEffects goes to max and DeactivateEffects to
    /// min, each over _emitterLightActivationTime seconds.
    /// </summary>
    [SerializeField] private float _emitterLightMaxIntensity = 1f;
    [SerializeField] private float _emitterLightMinIntensity = 0.5f;
    [SerializeField] private float _emitterLightActivationTime = 0.5f;
    [SerializeField] [Tooltip("The gravity value for the force fields.")]
    private float _maxGravity = 0.7f;
    [SerializeField] [Tooltip("The time to change the gravity value of force fields.")]
    private float _openingTime = 1f;
    [SerializeField] [Tooltip("The curve followed to change the grvity value of force fields.")]
    private AnimationCurve _openingCurve = new AnimationCurve();

    [SerializeField]
    private ParticleSystem _collisionParticles = new ParticleSystem();
    [SerializeField]
    private ParticleSystem _smokeParticles = new ParticleSystem();
    [SerializeField]
    private float _collisionTime = 1f;
    [SerializeField]
    private float _collisionLightMaxIntensity = 1f;
    [Header("Collision Particles and lights")]
    [SerializeField]
    private Light2D _collisionLight;


    /// <summary>
    /// Set by the open and close calls even when no tween is started, so it reports the last
    /// request rather than the current gravity.
    /// </summary>
    public bool IsOpen { get; private set; }
    private Sequence _openSequence;
    private Sequence _closeSequence;


    /// <summary>
    /// Leaves collision and smoke particles cleared and stopped and marks the barrier closed;
    /// force-field gravity is left untouched.
    /// </summary>
    public void LateInitialization()
    {
      _collisionParticles.Clear();
      _collisionParticles.Stop();
      _smokeParticles.Clear();
      _smokeParticles.Stop();
      IsOpen = false;
    }

    public void ActivateEffects()
    {
      foreach (var particle in _particleActiveEffects)
        particle.Play();
      foreach (var particle in _particleNotActiveEffects)
        particle.Stop();

      foreach (var light in _emitterLights)
      {
        // Each light tweens from its current intensity; with the defaults it reaches 1 over 0.5 s.
        DOTween.To(() => light.intensity,
                   x => light.intensity = x,
                   _emitterLightMaxIntensity,
                   _emitterLightActivationTime);
      }
    }

    public void DeactivateEffects()
    {
      foreach (var particle in _particleActiveEffects)
        particle.Stop();
      foreach (var particle in _particleNotActiveEffects)
        particle.Play();

      foreach (var light in _emitterLights)
      {
        DOTween.To(() => light.intensity,
                   x => light.intensity = x,
                   _emitterLightMinIntensity,
                   _emitterLightActivationTime);
      }
    }


    /// <summary>
    /// Killing the close sequence first keeps two sequences from writing gravity at once. A new
    /// open sequence is built only when none is active and a field is not yet at _maxGravity. Both
    /// tweens start at time 0, so by default both fields go from 0 to 0.7 together over 1 s.
    /// </summary>
    public void OpenBarrier()
    {
      if (_closeSequence != null)
        _closeSequence.Kill();
      if (_openSequence == null || !_openSequence.active)
      {
        if (_topForceField.gravity.constant != _maxGravity || _bottomForceField.gravity.constant != _maxGravity)
        {
          _openSequence = DOTween.Sequence();
          // Gravity is read through its constant and written back as a new constant MinMaxCurve on
          // each tween step.
          _openSequence.Insert(0f, DOTween.To( () => _topForceField.gravity.constant,
                      x => _topForceField.gravity = new ParticleSystem.MinMaxCurve(x),
                      _maxGravity,
                      _openingTime));
          _openSequence.Insert(0f, DOTween.To( () => _bottomForceField.gravity.constant,
                      x => _bottomForceField.gravity = new ParticleSystem.MinMaxCurve(x),
                      _maxGravity,
                      _openingTime));
        }
      }
      IsOpen = true;
    }


    /// <summary>
    /// Mirror of OpenBarrier, tweening both fields toward zero gravity instead.
    /// </summary>
    public void CloseBarrier()
    {
      if (_openSequence != null)
        _openSequence.Kill();
      if (_closeSequence == null || !_closeSequence.active)
      {
        if (_topForceField.gravity.constant != 0f || _bottomForceField.gravity.constant != 0f)
        {
          _closeSequence = DOTween.Sequence();
          _closeSequence.Insert(0f, DOTween.To( () => _topForceField.gravity.constant,
                      x => _topForceField.gravity = new ParticleSystem.MinMaxCurve(x),
                      0f,
                      _openingTime));
          _closeSequence.Insert(0f, DOTween.To( () => _bottomForceField.gravity.constant,
                      x => _bottomForceField.gravity = new ParticleSystem.MinMaxCurve(x),
                      0f,
                      _openingTime));
        }
      }
      IsOpen = false;
    }

    /// <summary>
    /// Both sequences are killed before zeroing, so no running tween can overwrite the zero on a
    /// later frame.
    /// </summary>
    public void InstantCloseBarrier()
    {
      if (_openSequence != null)
        _openSequence.Kill();
      if (_closeSequence != null)
        _closeSequence.Kill();

      _topForceField.gravity = new ParticleSystem.MinMaxCurve(0f);
      _bottomForceField.gravity = new ParticleSystem.MinMaxCurve(0f);
      IsOpen = false;
    }


    /// <summary>
    /// The light jumps to full intensity and then fades to 0 over _collisionTime (1 s by default).
    /// </summary>
    public void PlayCollisionEffects()
    {
      _collisionLight.intensity = _collisionLightMaxIntensity;
      DOTween.To(() => _collisionLight.intensity,
                 x => _collisionLight.intensity = x,
                 0f,
                 _collisionTime);
      
      

      _collisionParticles.Play();
      _smokeParticles.Play();
    }


    /// <summary>
    /// In the editor, a red X four units across marks the object when any entry in the particle or
    /// light lists is null.
    /// </summary>
    private void OnDrawGizmos()
    {
      bool missingReferences = false;

      foreach (var particle in _particleActiveEffects)
      {
        if (particle == null)
          missingReferences = true;
      }
      foreach (var particle in _particleNotActiveEffects)
      {
        if (particle == null)
          missingReferences = true;
      }
      foreach (var light in _emitterLights)
      {
        if (light == null)
          missingReferences = true;
      }

      if (missingReferences)
      {
        Gizmos.color = Color.red;
        Gizmos.DrawLine(transform.position + new Vector3(-2, 2, 0), transform.position + new Vector3(2, -2, 0));
        Gizmos.DrawLine(transform.position + new Vector3(2, 2, 0), transform.position + new Vector3(-2, -2, 0));
      }
    }
  }
}
