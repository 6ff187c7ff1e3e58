// Stand-in for UnityEngine (engine data holders): ParticleSystem and its modules, MinMaxCurve/MinMaxGradient, ParticleSystemRenderer, ParticleSystemForceField.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }
    public enum ParticleSystemCurveMode { Constant = 0, Curve = 1, TwoConstants = 3 }
    public enum ParticleSystemGradientMode { Color = 0, TwoColors = 2, TwoGradients = 3 }
    public enum ParticleSystemSimulationSpace { Local = 0, World = 1 }

    /// <summary>
    /// Unlike Unity's, this renderer draws nothing and has no particle settings of its own.
    /// </summary>
    public sealed class ParticleSystemRenderer : Renderer
    {
    }

    public sealed class ParticleSystemForceField : Behaviour
    {
        /// <summary>
        /// The force field values are only kept here, and no particle system reads them, unlike
        /// Unity's force fields, which push the particles in their range.
        /// </summary>
        public float endRange { get; set; } = 1f;
        public ParticleSystem.MinMaxCurve directionX { get; set; } = 0f;
        public ParticleSystem.MinMaxCurve directionY { get; set; } = 0f;
        public ParticleSystem.MinMaxCurve gravity { get; set; } = 0f;
    }

    /// <summary>
    /// A particle system kept as data: Play/Stop/Pause drive isPlaying; while playing it emits at its emission rate, and
    /// every particle (emitted that way or by Emit) ages and moves each frame until its lifetime runs out.
    /// As in the engine, a particle system always comes with its renderer.
    /// </summary>
    [RequireComponent(typeof(ParticleSystemRenderer))]
    public sealed class ParticleSystem : Component, IDataTicked
    {
        // ------------------------------------------------------------------ curves and gradients
        [Serializable]
        public struct MinMaxCurve
        {
            ParticleSystemCurveMode m_Mode;
            float m_CurveMultiplier;
            AnimationCurve m_CurveMin;
            AnimationCurve m_CurveMax;
            float m_ConstantMin;
            float m_ConstantMax;

            public MinMaxCurve(float constant)
            {
                m_Mode = ParticleSystemCurveMode.Constant;
                m_CurveMultiplier = 0f; m_CurveMin = null; m_CurveMax = null;
                m_ConstantMin = 0f; m_ConstantMax = constant;
            }

            public float constant { get => m_ConstantMax; set => m_ConstantMax = value; }

            /// <summary>The value at normalised time `time`; lerpFactor picks between the two bounds of a random mode.</summary>
            public float Evaluate(float time, float lerpFactor)
            {
                switch (m_Mode)
                {
                    case ParticleSystemCurveMode.Constant: return m_ConstantMax;
                    case ParticleSystemCurveMode.TwoConstants: return m_ConstantMin + (m_ConstantMax - m_ConstantMin) * lerpFactor;
                    case ParticleSystemCurveMode.Curve: return m_CurveMax != null ? m_CurveMax.Evaluate(time) * m_CurveMultiplier : 0f;
                    default:
                        float a = m_CurveMin != null ? m_CurveMin.Evaluate(time) : 0f;
                        float b = m_CurveMax != null ? m_CurveMax.Evaluate(time) : 0f;
                        return (a + (b - a) * lerpFactor) * m_CurveMultiplier;
                }
            }

            // The scalar the modules' "...Multiplier" properties read and write.
            internal float Scalar
            {
                get => m_Mode == ParticleSystemCurveMode.Constant || m_Mode == ParticleSystemCurveMode.TwoConstants ? m_ConstantMax : m_CurveMultiplier;
            }

            internal MinMaxCurve WithScalar(float value)
            {
                MinMaxCurve c = this;
                switch (m_Mode)
                {
                    case ParticleSystemCurveMode.Constant: c.m_ConstantMax = value; break;
                    case ParticleSystemCurveMode.TwoConstants:
                        c.m_ConstantMin = m_ConstantMax != 0f ? m_ConstantMin * (value / m_ConstantMax) : value;
                        c.m_ConstantMax = value;
                        break;
                    default: c.m_CurveMultiplier = value; break;
                }
                return c;
            }

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        [Serializable]
        public struct MinMaxGradient
        {
            ParticleSystemGradientMode m_Mode;
            Gradient m_GradientMin;
            Gradient m_GradientMax;
            Color m_ColorMin;
            Color m_ColorMax;

            public MinMaxGradient(Color color)
            {
                m_Mode = ParticleSystemGradientMode.Color;
                m_GradientMin = null; m_GradientMax = null;
                m_ColorMin = Color.black; m_ColorMax = color;
            }

            public Color Evaluate(float time, float lerpFactor)
            {
                switch (m_Mode)
                {
                    case ParticleSystemGradientMode.Color: return m_ColorMax;
                    case ParticleSystemGradientMode.TwoColors: return Color.Lerp(m_ColorMin, m_ColorMax, lerpFactor);
                    case ParticleSystemGradientMode.TwoGradients:
                        Color a = m_GradientMin != null ? m_GradientMin.Evaluate(time) : Color.black;
                        Color b = m_GradientMax != null ? m_GradientMax.Evaluate(time) : Color.black;
                        return Color.Lerp(a, b, lerpFactor);
                    default: return m_GradientMax != null ? m_GradientMax.Evaluate(lerpFactor) : Color.white;
                }
            }

            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }

        public struct Particle
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public Vector3 rotation3D { get; set; }
            public Vector3 angularVelocity3D { get; set; }
            public float startLifetime { get; set; }
            public float remainingLifetime { get; set; }
            public float startSize { get; set; }
            public Color32 startColor { get; set; }
            public uint randomSeed { get; set; }
        }

        // ------------------------------------------------------------------ module data (kept by the system)
        sealed class ModuleData
        {
            // main
            public float duration = 5f;
            public bool loop = true;
            public bool prewarm;
            public MinMaxCurve startDelay = 0f;
            public MinMaxCurve startLifetime = 5f;
            public MinMaxCurve startSpeed = 5f;
            public MinMaxCurve startSize = 1f;
            public MinMaxCurve startRotation = 0f;
            public MinMaxGradient startColor = Color.white;
            public MinMaxCurve gravityModifier = 0f;
            public ParticleSystemSimulationSpace simulationSpace = ParticleSystemSimulationSpace.Local;
            public float simulationSpeed = 1f;
            public bool useUnscaledTime;
            public int maxParticles = 1000;
            // emission
            public bool emissionEnabled = true;
            public MinMaxCurve rateOverTime = 10f;
            // shape
            public bool shapeEnabled = true;
            public Vector3 shapePosition = Vector3.zero;
            public Vector3 shapeRotation = Vector3.zero;
            public Vector3 shapeScale = Vector3.one;
            // noise
            public bool noiseEnabled;
            // collision
            public bool collisionEnabled;
            // velocity over lifetime
            public bool velocityEnabled;
            public MinMaxCurve velocityX = 0f, velocityY = 0f, velocityZ = 0f;
            // force over lifetime
            public bool forceEnabled;
            public MinMaxCurve forceX = 0f, forceY = 0f, forceZ = 0f;
            // external forces
            public bool externalForcesEnabled;
            public Component[] triggerColliders = new Component[0];
        }

        public struct MainModule
        {
            readonly ParticleSystem m_PS;
            internal MainModule(ParticleSystem ps) { m_PS = ps; }
            ModuleData D => m_PS.m_Data;

            /// <summary>
            /// The new duration is taken even while the system plays; Unity refuses that with an
            /// error until the system has stopped and its particles are gone.
            /// </summary>
            public float duration { get => D.duration; set => D.duration = Math.Max(0.05f, value); }
            public bool loop { get => D.loop; set => D.loop = value; }
            /// <summary>
            /// Only stored here: play starts at time zero with no particles, whereas Unity prewarms
            /// a looping system by simulating one full cycle first.
            /// </summary>
            public bool prewarm { get => D.prewarm; set => D.prewarm = value; }
            public MinMaxCurve startLifetime { get => D.startLifetime; set => D.startLifetime = value; }
            public float startSpeedMultiplier { get => D.startSpeed.Scalar; set => D.startSpeed = D.startSpeed.WithScalar(value); }
            public MinMaxCurve startSize { get => D.startSize; set => D.startSize = value; }
            public MinMaxCurve gravityModifier { get => D.gravityModifier; set => D.gravityModifier = value; }
            public float simulationSpeed { get => D.simulationSpeed; set => D.simulationSpeed = value; }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem m_PS;
            internal EmissionModule(ParticleSystem ps) { m_PS = ps; }
            ModuleData D => m_PS.m_Data;

            public float rateOverTimeMultiplier { get => D.rateOverTime.Scalar; set => D.rateOverTime = D.rateOverTime.WithScalar(value); }
        }

        public struct ShapeModule
        {
            readonly ParticleSystem m_PS;
            internal ShapeModule(ParticleSystem ps) { m_PS = ps; }
            ModuleData D => m_PS.m_Data;

            public Vector3 position { get => D.shapePosition; set => D.shapePosition = value; }
            public Vector3 scale { get => D.shapeScale; set => D.shapeScale = value; }
        }

        public struct NoiseModule
        {
            readonly ParticleSystem m_PS;
            internal NoiseModule(ParticleSystem ps) { m_PS = ps; }
            ModuleData D => m_PS.m_Data;

            /// <summary>
            /// This flag is only stored and never read by Tick, and so are the collision, external
            /// forces and trigger settings below; in Unity these modules move, collide or report
            /// particles.
            /// </summary>
            public bool enabled { get => D.noiseEnabled; set => D.noiseEnabled = value; }
        }

        public struct CollisionModule
        {
            readonly ParticleSystem m_PS;
            internal CollisionModule(ParticleSystem ps) { m_PS = ps; }

            public bool enabled { get => m_PS.m_Data.collisionEnabled; set => m_PS.m_Data.collisionEnabled = value; }
        }

        public struct VelocityOverLifetimeModule
        {
            readonly ParticleSystem m_PS;
            internal VelocityOverLifetimeModule(ParticleSystem ps) { m_PS = ps; }
            ModuleData D => m_PS.m_Data;

            public bool enabled { get => D.velocityEnabled; set => D.velocityEnabled = value; }
            public MinMaxCurve x { get => D.velocityX; set => D.velocityX = value; }
        }

        public struct ForceOverLifetimeModule
        {
            readonly ParticleSystem m_PS;
            internal ForceOverLifetimeModule(ParticleSystem ps) { m_PS = ps; }
            ModuleData D => m_PS.m_Data;

            public float xMultiplier { get => D.forceX.Scalar; set => D.forceX = D.forceX.WithScalar(value); }
        }

        public struct ExternalForcesModule
        {
            readonly ParticleSystem m_PS;
            internal ExternalForcesModule(ParticleSystem ps) { m_PS = ps; }

            public bool enabled { get => m_PS.m_Data.externalForcesEnabled; set => m_PS.m_Data.externalForcesEnabled = value; }
        }

        public struct TriggerModule
        {
            readonly ParticleSystem m_PS;
            internal TriggerModule(ParticleSystem ps) { m_PS = ps; }
            ModuleData D => m_PS.m_Data;

            public void SetCollider(int index, Component collider)
            {
                if (index < 0) throw new IndexOutOfRangeException("ParticleSystem.TriggerModule.SetCollider: index " + index);
                Component[] c = D.triggerColliders;
                if (index >= c.Length)
                {
                    if (collider == null) return;
                    Array.Resize(ref c, index + 1);
                }
                else c = (Component[])c.Clone();
                c[index] = collider;
                int n = c.Length;
                while (n > 0 && c[n - 1] == null) n--;
                if (n != c.Length) Array.Resize(ref c, n);
                D.triggerColliders = c;
            }
        }

        // ------------------------------------------------------------------ state
        ModuleData m_Data = new ModuleData();
        readonly List<Particle> m_Particles = new List<Particle>();
        bool m_Playing;
        bool m_Paused;
        bool m_Emitting;
        float m_Time;
        float m_DelayLeft;
        float m_EmitAccumulator;
        System.Random m_Random;

        public ParticleSystem() { DataLoop.Register(this); }

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public ShapeModule shape => new ShapeModule(this);
        public NoiseModule noise => new NoiseModule(this);
        public CollisionModule collision => new CollisionModule(this);
        public VelocityOverLifetimeModule velocityOverLifetime => new VelocityOverLifetimeModule(this);
        public ForceOverLifetimeModule forceOverLifetime => new ForceOverLifetimeModule(this);
        public ExternalForcesModule externalForces => new ExternalForcesModule(this);
        public TriggerModule trigger => new TriggerModule(this);

        public bool isPlaying => m_Playing;
        public bool isPaused => m_Paused;
        public bool isStopped => !m_Playing && !m_Paused;
        public uint randomSeed { get; set; }

        // ---- play / stop (overloads, not optional parameters: src passes Play and Stop as callbacks) ----
        public void Play() => Play(true);

        public void Play(bool withChildren)
        {
            foreach (ParticleSystem ps in Targets(withChildren)) ps.PlaySelf();
        }

        public void Stop() => Stop(true, ParticleSystemStopBehavior.StopEmitting);
        public void Stop(bool withChildren) => Stop(withChildren, ParticleSystemStopBehavior.StopEmitting);

        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            foreach (ParticleSystem ps in Targets(withChildren)) ps.StopSelf(stopBehavior);
        }

        public void Pause() => Pause(true);

        public void Pause(bool withChildren)
        {
            foreach (ParticleSystem ps in Targets(withChildren))
            {
                if (!ps.m_Playing && ps.m_Particles.Count == 0) continue;
                ps.m_Playing = false;
                ps.m_Paused = true;
            }
        }

        public void Clear() => Clear(true);

        public void Clear(bool withChildren)
        {
            foreach (ParticleSystem ps in Targets(withChildren)) ps.m_Particles.Clear();
        }

        /// <summary>Emits `count` particles now, whether the system is playing or not.</summary>
        public void Emit(int count)
        {
            DataLoop.Register(this);
            for (int i = 0; i < count; i++) EmitOne();
        }

        public int GetParticles(Particle[] particles) => GetParticles(particles, particles != null ? particles.Length : 0, 0);

        public int GetParticles(Particle[] particles, int size, int offset)
        {
            if (particles == null) throw new ArgumentNullException(nameof(particles));
            int n = Math.Min(Math.Min(size, particles.Length), m_Particles.Count - offset);
            for (int i = 0; i < n; i++) particles[i] = m_Particles[offset + i];
            return Math.Max(0, n);
        }

        IEnumerable<ParticleSystem> Targets(bool withChildren)
        {
            if (!withChildren || gameObject == null) return new[] { this };
            var list = new List<ParticleSystem>();
            list.Add(this);
            foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>(true))
                if (!ReferenceEquals(ps, this)) list.Add(ps);
            return list;
        }

        void PlaySelf()
        {
            DataLoop.Register(this);
            if (m_Playing) return;
            if (!m_Paused)
            {
                m_Time = 0f;
                m_EmitAccumulator = 0f;
                m_DelayLeft = Math.Max(0f, m_Data.startDelay.Evaluate(0f, NextRandom()));
            }
            m_Paused = false;
            m_Playing = true;
            m_Emitting = true;
        }

        void StopSelf(ParticleSystemStopBehavior behavior)
        {
            m_Playing = false;
            m_Paused = false;
            m_Emitting = false;
            m_Time = 0f;
            if (behavior == ParticleSystemStopBehavior.StopEmittingAndClear) m_Particles.Clear();
        }

        float NextRandom()
        {
            // Every random draw comes from one generator, seeded once from randomSeed, which is 0
            // unless set. So systems repeat the same values, and a later change of randomSeed is
            // ignored. Unity by default picks a new seed each time a system plays.
            m_Random ??= new System.Random(unchecked((int)randomSeed));
            return (float)m_Random.NextDouble();
        }

        void EmitOne()
        {
            if (m_Particles.Count >= m_Data.maxParticles) return;
            float t = m_Data.duration > 0f ? m_Time / m_Data.duration : 0f;
            float life = Math.Max(0f, m_Data.startLifetime.Evaluate(t, NextRandom()));
            float speed = m_Data.startSpeed.Evaluate(t, NextRandom());
            // Every particle starts at shapePosition and moves along the forward axis of
            // shapeRotation with no spread, and shapeScale is never read, unlike Unity's default
            // cone shape.
            Vector3 localPos = m_Data.shapeEnabled ? m_Data.shapePosition : Vector3.zero;
            Quaternion localRot = m_Data.shapeEnabled ? Quaternion.Euler(m_Data.shapeRotation) : Quaternion.identity;
            Vector3 dir = localRot * Vector3.forward;
            Vector3 pos = localPos;
            if (m_Data.simulationSpace == ParticleSystemSimulationSpace.World && transform != null)
            {
                pos = transform.TransformPoint(localPos);
                dir = transform.rotation * dir;
            }
            var p = new Particle
            {
                position = pos,
                velocity = dir * speed,
                rotation3D = new Vector3(0f, 0f, m_Data.startRotation.Evaluate(t, NextRandom()) * Mathf.Rad2Deg),
                startLifetime = life,
                remainingLifetime = life,
                startSize = m_Data.startSize.Evaluate(t, NextRandom()),
                startColor = m_Data.startColor.Evaluate(t, NextRandom()),
                randomSeed = (uint)(NextRandom() * uint.MaxValue),
            };
            m_Particles.Add(p);
        }

        bool IDataTicked.Tick()
        {
            if (this == null) return false;
            if (gameObject == null || !gameObject.activeInHierarchy || m_Paused) return true;
            if (!m_Playing && m_Particles.Count == 0) return true;

            float dt = (m_Data.useUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime) * m_Data.simulationSpeed;
            if (dt <= 0f) return true;

            // Particles that reached the end of their life were reported once with 0 remaining: now they go.
            m_Particles.RemoveAll(p => p.remainingLifetime <= 0f);

            if (m_Playing) Advance(dt);

            float t = m_Data.duration > 0f ? m_Time / m_Data.duration : 0f;
            // Gravity here is a fixed 9.81 downward, scaled by the modifier, where Unity scales
            // Physics.gravity. Random ranges for gravity, force and velocity use their midpoint
            // (0.5) for every particle, where Unity draws a value per particle.
            Vector3 gravity = new Vector3(0f, -9.81f, 0f) * m_Data.gravityModifier.Evaluate(t, 0.5f);
            Vector3 force = m_Data.forceEnabled
                ? new Vector3(m_Data.forceX.Evaluate(t, 0.5f), m_Data.forceY.Evaluate(t, 0.5f), m_Data.forceZ.Evaluate(t, 0.5f))
                : Vector3.zero;
            for (int i = 0; i < m_Particles.Count; i++)
            {
                Particle p = m_Particles[i];
                float age = p.startLifetime > 0f ? 1f - p.remainingLifetime / p.startLifetime : 1f;
                Vector3 extra = m_Data.velocityEnabled
                    ? new Vector3(m_Data.velocityX.Evaluate(age, 0.5f), m_Data.velocityY.Evaluate(age, 0.5f), m_Data.velocityZ.Evaluate(age, 0.5f))
                    : Vector3.zero;
                p.velocity += (gravity + force) * dt;
                p.position += (p.velocity + extra) * dt;
                p.rotation3D += p.angularVelocity3D * dt;
                p.remainingLifetime = Math.Max(0f, p.remainingLifetime - dt);
                m_Particles[i] = p;
            }

            // A non-looping system that finished emitting stops once its last particle is gone.
            if (m_Playing && !m_Emitting && m_Particles.Count == 0)
            {
                m_Playing = false;
                m_Time = 0f;
            }
            return true;
        }

        void Advance(float dt)
        {
            if (m_DelayLeft > 0f)
            {
                m_DelayLeft -= dt;
                if (m_DelayLeft > 0f) return;
                dt = -m_DelayLeft;
                m_DelayLeft = 0f;
            }
            if (!m_Emitting) return;
            m_Time += dt;
            if (m_Data.emissionEnabled)
            {
                float t = m_Data.duration > 0f ? Math.Min(1f, m_Time / m_Data.duration) : 0f;
                m_EmitAccumulator += Math.Max(0f, m_Data.rateOverTime.Evaluate(t, 0.5f)) * dt;
                while (m_EmitAccumulator >= 1f)
                {
                    m_EmitAccumulator -= 1f;
                    EmitOne();
                }
            }
            if (m_Time >= m_Data.duration)
            {
                if (m_Data.loop) m_Time = m_Data.duration > 0f ? m_Time % m_Data.duration : 0f;
                else
                {
                    m_Time = m_Data.duration;
                    m_Emitting = false;
                }
            }
        }
    }
}
