/*
 * Controls a light source's visuals: 2D lights that flash at random while the source is active,
 * plus smoke and white particle systems. Awake takes a snapshot of each system's settings.
 * PlaySourceEffects restores those snapshots, plays the systems and sets the active flag that
 * Update checks each frame before starting flash tweens. KillSource speeds the smoke up, stops
 * looping and kills the tweens, while StopSourceEffects stops the systems and runs Reset.
 * PlayEffectOnCut uses a tween to raise the per-frame flash probability for a while.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Experimental.Rendering.Universal;
using DG.Tweening;

namespace SelveRa.EvbeLia
{
    public class DarkLightSourceVisualEffects : MonoBehaviour
    {
        [SerializeField]
        private List<Light2D> _lights = new List<Light2D>();
        /// <summary>
        /// Holds one tween slot per light, matched by index; Update pads it with nulls up to the
        /// light count, and KillSource empties it.
        /// </summary>
        private List<Tween> _lightTweens = new List<Tween>();
        [SerializeField]
        private List<Color> _lightColors = new List<Color>();
        [SerializeField]
        [Min(0)]
        private float _flashMaxIntensity = 0.75f;
        [SerializeField]
        [Min(0)]
        private float _minFlashDuration = 0.1f;
        [SerializeField]
        [Min(0)]
        private float _maxFlashDuration = 0.3f;
        /// <summary>
        /// This is the chance, each frame and for each idle light, of starting a flash, so the rate
        /// depends on frame rate: at 0.001 and 60 frames per second, a light flashes about once
        /// every 17 seconds.
        /// </summary>
        [SerializeField]
        [Range(0, 1)]
        private float _probabilityFlash = 0.001f;
        [SerializeField]
        [Min(0)]
        private float _spreadPosition = 1;
        [SerializeField]
        [Min(1)]
        private int _maxNumberFlashes = 3;

        [Space]
        [SerializeField]
        [Range(0, 1)]
        private float _probabilityOnCut = 1;
        [SerializeField]
        [Min(0)]
        private float _cutEffectsDuration = 3;

        private bool _sourceActive = false;
        [Space]
        [SerializeField]
        private List<ParticleSystem> _smokeParticleSystems = new List<ParticleSystem>();
        /// <summary>
        /// Serves as the fixed start value of the PlayEffectOnCut tween, so each cut begins from
        /// the value set on the component.
        /// </summary>
        private float _initialProbability;
        private ParticleSystem.MinMaxCurve _initialLifeTimeSmoke;

        [SerializeField]
        private ParticleSystem _whiteParticleSystem;
        private List<InitializationParticles> _initializationSmokeParticles;

        [Min(0)]
        [SerializeField]
        private float _speedFactorParticlesOnDeath = 2.5f;
        [Min(0)]
        [SerializeField]
        private float _smokeLifeTimeOnDeath = 2f;

        private InitializationParticles _initializationWhiteParticles;

        private void Awake()
        {
            if (_smokeParticleSystems.Count > 0)
            {
                // Only the first smoke system's lifetime is read, and Reset writes it back to
                // every smoke system.
                _initialLifeTimeSmoke = _smokeParticleSystems[0].main.startLifetime;
            }
            _initialProbability = _probabilityFlash;

            // Initializing particle systems.
            _initializationSmokeParticles = new List<InitializationParticles>();
            foreach (var particle in _smokeParticleSystems)
            {
                _initializationSmokeParticles.Add(new InitializationParticles(particle));
            }
            // The white system shares this list with the smoke systems, so PlaySourceEffects
            // restores and plays it as well.
            _initializationSmokeParticles.Add(new InitializationParticles(_whiteParticleSystem));
        }

        /// <summary>
        /// Updates the light system.
        /// </summary>
        private void Update()
        {
            if (!_sourceActive)
            {
                return;
            }
            // Padding here covers lights added after the first frame and refills the list after
            // KillSource clears it.
            while (_lightTweens.Count < _lights.Count)
            {
                _lightTweens.Add(null);
            }
            for (int i = 0; i < _lights.Count; i++)
            {
                // The lambdas below need a copy of i: the for loop's i is a single variable shared
                // by all iterations, so capturing it directly would make every tween use its final
                // value.
                int iCount = i;
                if (_lightTweens[iCount] == null || !_lightTweens[iCount].IsActive())
                {
                    // New flashes only start on lights that have no running tween.
                    if (Random.Range(0, 1f) < _probabilityFlash)
                    {
                        // The light is moved to a random spot in a square of ±_spreadPosition
                        // around its parent.
                        _lights[iCount].transform.localPosition = new Vector3(Random.Range(-_spreadPosition, _spreadPosition), Random.Range(-_spreadPosition, _spreadPosition), 0);
                        // The int overload of Random.Range excludes the upper bound, so the index
                        // is always valid, but at least one colour is needed.
                        _lights[iCount].color = _lightColors[Random.Range(0, _lightColors.Count)];
                        // The tween goes from the current intensity to _flashMaxIntensity over
                        // half a random duration, then loops in Yoyo mode 2 × _maxNumberFlashes
                        // times. That is an even count, so it ends back at the start value. For
                        // example, a duration of 0.2 with 3 flashes gives six legs of 0.1 s, which
                        // is three flashes in 0.6 s.
                        _lightTweens[iCount] = DOTween.To(() => _lights[iCount].intensity, x => _lights[iCount].intensity = x, _flashMaxIntensity, Random.Range(_minFlashDuration, _maxFlashDuration) / 2)
                                                            .SetLoops(2 * _maxNumberFlashes, LoopType.Yoyo);
                    }
                }
            }
        }

        /// <summary>
        /// Starts the source particle effects and allows the lights to flash.
        /// </summary>
        public void PlaySourceEffects()
        {
            foreach (var particle in _initializationSmokeParticles)
            {
                // Undoes any speed, lifetime and loop changes from KillSource before playing
                // again.
                particle.ResetParticles();
                particle.Particles.Play();
            }
            ParticleSystem.CollisionModule whiteCollision = _whiteParticleSystem.collision;
            whiteCollision.enabled = true;
            _sourceActive = true;
        }

        /// <summary>
        /// Stops the flashing effects and returns the lights to their original value.
        /// </summary>
        public void StopSourceEffects()
        {
            _sourceActive = false;
            foreach (ParticleSystem particle in _smokeParticleSystems)
            {
                particle.Stop();
            }
            _whiteParticleSystem.Stop();
            // Unity also calls a method named Reset in the editor when the component is added or
            // reset from the Inspector.
            Reset();
        }

        /// <summary>
        /// Kills the different visualial effects.
        /// </summary>
        public void KillSource()
        {
            foreach (ParticleSystem particle in _smokeParticleSystems)
            {
                ParticleSystem.MainModule mainModuleSmoke = particle.main;

                mainModuleSmoke.simulationSpeed *= _speedFactorParticlesOnDeath;
                mainModuleSmoke.startLifetime = _smokeLifeTimeOnDeath;
                mainModuleSmoke.loop = false;
            }

            if (_whiteParticleSystem != null)
            {
                ParticleSystem.MainModule mainModuleWhite = _whiteParticleSystem.main;
                ParticleSystem.CollisionModule collisionModule = _whiteParticleSystem.collision;

                mainModuleWhite.loop = false;
                collisionModule.enabled = true;
            }

            // Clearing the flag first stops Update from starting new tweens; the killed tweens are
            // dropped and every light's intensity is forced to 0.
            _sourceActive = false;
            for (int i = 0; i < _lightTweens.Count; i++)
            {
                if (_lightTweens[i] != null)
                {
                    _lightTweens[i].Kill();
                }
            }
            _lightTweens.Clear();
            foreach (var light in _lights)
            {
                light.intensity = 0;
            }
        }

        /// <summary>
        /// Resets the various visual effects to their initial values and deactivates the lights.
        /// </summary>
        private void Reset()
        {
            foreach (ParticleSystem particle in _smokeParticleSystems)
            {
                ParticleSystem.MainModule mainModuleSmoke = particle.main;

                // Divides out one KillSource multiplication, for example 2.5 / 2.5 = 1. Smoke
                // looping is left false and white collision is left on; PlaySourceEffects later
                // restores these from the Awake snapshots.
                mainModuleSmoke.simulationSpeed /= _speedFactorParticlesOnDeath;
                mainModuleSmoke.startLifetime = _initialLifeTimeSmoke;
                mainModuleSmoke.loop = false;
            }

            if (_whiteParticleSystem != null)
            {
                ParticleSystem.MainModule mainModuleWhite = _whiteParticleSystem.main;
                ParticleSystem.CollisionModule collisionModule = _whiteParticleSystem.collision;

                mainModuleWhite.loop = false;
                collisionModule.enabled = true;
            }
        }

        /// <summary>
        /// Plays the effect when the light source is cut.
        /// </summary>
        public void PlayEffectOnCut()
        {
            // The getter always returns _initialProbability, so each call starts from the value
            // set on the component, rises to _probabilityOnCut in half the duration and falls back
            // in the other half. For example, a duration of 3 goes from 0.001 to 1 in 1.5 s and
            // back in 1.5 s; near 1, almost every idle light starts a flash each frame.
            DOTween.To(() => _initialProbability, x => _probabilityFlash = x, _probabilityOnCut, _cutEffectsDuration / 2).SetLoops(2, LoopType.Yoyo);
        }

        /// <summary>
        /// Takes a snapshot of a system's main simulation speed, start lifetime and loop flag when
        /// constructed; ResetParticles writes them back to that same system.
        /// </summary>
        public struct InitializationParticles
        {
            public ParticleSystem Particles;
            private float _simulationSpeed;
            private ParticleSystem.MinMaxCurve _startLifeTime;
            private bool _looping;

            public InitializationParticles(ParticleSystem particleSystem)
            {
                Particles = particleSystem;
                _simulationSpeed = particleSystem.main.simulationSpeed;
                _startLifeTime = particleSystem.main.startLifetime;
                _looping = particleSystem.main.loop;
            }

            public void ResetParticles()
            {
                ParticleSystem.MainModule mainModule = Particles.main;
                mainModule.simulationSpeed = _simulationSpeed;
                mainModule.startLifetime = _startLifeTime;
                mainModule.loop = _looping;
            }
        }
    }
}
