/*
 * Drives a node's look through three optional particle systems (white, noise and smoke), each
 * behind a null check so any of them can be left unassigned. Start caches the smoke lifetime and
 * the white and smoke simulation speeds. KillNode then stops the systems looping, puts them under
 * gravity and turns on collision. ResetAndStopParticleSystems undoes those changes, using the
 * cached values where they exist, and stops everything. StartParticles plays the systems,
 * SetDirection turns them toward a direction, and SetInvicibility switches whether the smoke
 * responds to force fields.
 */
using UnityEngine;

namespace SelveRa.EvbeLia
{
    public class DarkLightNodeVisualEffects : MonoBehaviour
    {
        [SerializeField]
        [Tooltip("The particle system of the white particles effect")]
        private ParticleSystem _whiteParticle;
        [SerializeField]
        [Tooltip("The particle system of the black particles effect.")]
        private ParticleSystem _noiseParticle;
        [SerializeField]
        [Tooltip("The particle system of the smoke effect.")]
        private ParticleSystem _smokeParticle;

        /// <summary>
        /// Becomes the gravityModifier of the white and noise systems in KillNode; the reset sets
        /// gravity back to 0 rather than to a cached value.
        /// </summary>
        [SerializeField]
        [Tooltip("The gravity curve that is applied to the particles when the node is killed.")]
        private ParticleSystem.MinMaxCurve _gravityCurve;
        /// <summary>
        /// In KillNode the white and smoke simulation speeds are multiplied by this, so a speed of
        /// 1 becomes 2.5; the noise system keeps its speed.
        /// </summary>
        [SerializeField]
        [Tooltip("The simulation speed of the smoke particle systems are multipled by this factor.")]
        private float _speedFactorParticlesOnDeath = 2.5f;
        /// <summary>
        /// Replaces the smoke startLifetime in KillNode; the value from before is kept in
        /// _initialLifeTimeSmoke.
        /// </summary>
        [SerializeField]
        [Tooltip("The life time of smoke particle systems on death.")]
        private ParticleSystem.MinMaxCurve _smokeLifeTimeOnDeath = 2f;

        private ParticleSystem.MinMaxCurve _initialLifeTimeSmoke;
        /// <summary>
        /// -1 marks that no white system was present in Start; ResetAndStopParticleSystems checks
        /// for this value.
        /// </summary>
        private float _initialSimulationSpeedWhiteParticles;
        private float _initialSimulationSpeedSmokeParticles;



        // Start is called before the first frame update
        void Start()
        {
            // These values are read once, before KillNode can change them, so the reset can return
            // to the values set on the component.
            if (_smokeParticle != null)
            {
                _initialLifeTimeSmoke = _smokeParticle.main.startLifetime;
            }

            if (_whiteParticle != null)
            {
                _initialSimulationSpeedWhiteParticles = _whiteParticle.main.simulationSpeed;
            }
            else
            {
                // -1 is the marker that no speed was captured.
                _initialSimulationSpeedWhiteParticles = -1;
            }

            if (_smokeParticle != null)
            {
                _initialSimulationSpeedSmokeParticles = _smokeParticle.main.simulationSpeed;
            }
            else
            {
                _initialSimulationSpeedSmokeParticles = -1;
            }
        }

        /// <summary>
        /// Starts the particle systems of the node.
        /// </summary>
        public void StartParticles()
        {
            if (_smokeParticle != null)
            {
                _smokeParticle.Play();
            }
            if (_whiteParticle != null)
            {
                _whiteParticle.Play();
            }
            if (_noiseParticle != null)
            {
                _noiseParticle.Play();
            }
        }

        /// <summary>
        /// Defines the direction in which the node is facing. 
        /// It rotates the particle systems accordingly.
        /// </summary>
        /// <param name="direction">The direction the node shall face.</param>
        public void SetDirection(Vector3 direction)
        {
            if (_smokeParticle != null)
            {
                // The angle is sign(y) × acos(x) in degrees, which needs x in [-1, 1], so a unit
                // vector is expected. For example, (0, -1) gives -90, and (-1, 0) gives 180
                // because Mathf.Sign(0) is 1. Rotate adds to the current rotation, so calling
                // SetDirection twice sums the two angles instead of replacing the first.
                _smokeParticle.transform.Rotate(0, 0, Mathf.Sign(direction.y) * Mathf.Acos(direction.x) * Mathf.Rad2Deg);
            }
            if (_whiteParticle != null)
            {
                _whiteParticle.transform.Rotate(0, 0, Mathf.Sign(direction.y) * Mathf.Acos(direction.x) * Mathf.Rad2Deg);
            }
            if (_noiseParticle != null)
            {
                _noiseParticle.transform.Rotate(0, 0, Mathf.Sign(direction.y) * Mathf.Acos(direction.x) * Mathf.Rad2Deg);
            }
        }

        /// <summary>
        /// Makes the smoke and white particle systems flow down and fade out.
        /// Basically kills the particles.
        /// </summary>
        public void KillNode()
        {
            if (_whiteParticle != null)
            {
                ParticleSystem.MainModule settingModuleWhite = _whiteParticle.main;
                ParticleSystem.NoiseModule noiseModuleWhite = _whiteParticle.noise;
                ParticleSystem.CollisionModule collisionModuleWhite = _whiteParticle.collision;

                // Turning looping off lets the current particles run out. Gravity pulls them down,
                // noise no longer perturbs their motion, and collision is turned on.
                settingModuleWhite.loop = false;
                settingModuleWhite.gravityModifier = _gravityCurve;
                // Only the white and smoke systems are sped up; ResetAndStopParticleSystems
                // restores or divides these two and leaves the noise system's speed alone.
                settingModuleWhite.simulationSpeed *= _speedFactorParticlesOnDeath;
                noiseModuleWhite.enabled = false;
                collisionModuleWhite.enabled = true;
            }
            if (_noiseParticle != null)
            {
                ParticleSystem.MainModule settingModuleNoise = _noiseParticle.main;
                ParticleSystem.NoiseModule noiseModuleNoise = _noiseParticle.noise;
                ParticleSystem.CollisionModule collisionModuleNoise = _noiseParticle.collision;

                settingModuleNoise.loop = false;
                settingModuleNoise.gravityModifier = _gravityCurve;
                noiseModuleNoise.enabled = false;
                collisionModuleNoise.enabled = true;

            }
            if (_smokeParticle != null)
            {
                ParticleSystem.MainModule settingModuleSmoke = _smokeParticle.main;

                settingModuleSmoke.simulationSpeed *= _speedFactorParticlesOnDeath;
                // Newly emitted smoke gets a constant lifetime, and with looping off the system
                // winds down.
                settingModuleSmoke.startLifetime = _smokeLifeTimeOnDeath;
                settingModuleSmoke.loop = false;
            }
        }

        /// <summary>
        /// Resets the particles systems to their initial states and stops them.
        /// </summary>
        public void ResetAndStopParticleSystems()
        {
            if (_whiteParticle != null)
            {
                ParticleSystem.MainModule settingModuleWhite = _whiteParticle.main;
                ParticleSystem.NoiseModule noiseModuleWhite = _whiteParticle.noise;
                ParticleSystem.VelocityOverLifetimeModule velocityModuleWhite = _whiteParticle.velocityOverLifetime;
                ParticleSystem.CollisionModule collisionModuleWhite = _whiteParticle.collision;

                settingModuleWhite.loop = true;
                settingModuleWhite.gravityModifier = 0;

                // The usual path restores the speed cached in Start. Otherwise it divides out the
                // KillNode factor, for example 2.5 / 2.5 = 1, which only matches the starting
                // speed if KillNode ran exactly once before.
                if (_initialSimulationSpeedWhiteParticles != -1)
                {
                    settingModuleWhite.simulationSpeed = _initialSimulationSpeedWhiteParticles;
                }
                else
                {
                    settingModuleWhite.simulationSpeed /= _speedFactorParticlesOnDeath;
                }

                noiseModuleWhite.enabled = true;
                // velocityOverLifetime is enabled here even though KillNode does not touch it, so
                // the white system always ends the reset with that module on.
                velocityModuleWhite.enabled = true;
                collisionModuleWhite.enabled = false;

                // The system is stopped after its settings are restored, so the next
                // StartParticles plays with the looping, gravity-free setup.
                _whiteParticle.Stop();
            }
            if (_noiseParticle != null)
            {
                ParticleSystem.MainModule settingModuleNoise = _noiseParticle.main;
                ParticleSystem.NoiseModule noiseModuleNoise = _noiseParticle.noise;
                ParticleSystem.CollisionModule collisionModuleNoise = _noiseParticle.collision;

                settingModuleNoise.loop = true;
                settingModuleNoise.gravityModifier = 0;
                noiseModuleNoise.enabled = true;
                collisionModuleNoise.enabled = false;

                _noiseParticle.Stop();
            }
            if (_smokeParticle != null)
            {
                ParticleSystem.MainModule settingModuleSmoke = _smokeParticle.main;

                // Restores the lifetime cached in Start; if there was no smoke system then, this
                // is the default MinMaxCurve.
                settingModuleSmoke.startLifetime = _initialLifeTimeSmoke;

                if (_initialSimulationSpeedSmokeParticles != -1)
                {
                    settingModuleSmoke.simulationSpeed = _initialSimulationSpeedSmokeParticles;
                }
                else
                {

                    settingModuleSmoke.simulationSpeed /= _speedFactorParticlesOnDeath;
                }
                settingModuleSmoke.loop = true;

                _smokeParticle.Stop();
            }
        }

        /// <summary>
        /// Defines whether the node should be invincible or not.
        /// </summary>
        /// <param name="invincible">True for invincibility, false otherwise.</param>
        public void SetInvicibility(bool invincible)
        {
            // Disabling external forces while invincible keeps force fields from acting on the
            // smoke; turning invincibility off re-enables them.
            if (_smokeParticle != null)
            {
                ParticleSystem.ExternalForcesModule externalForcesModuleSmoke = _smokeParticle.externalForces;
                externalForcesModuleSmoke.enabled = !invincible;
            }
        }
    }
}
