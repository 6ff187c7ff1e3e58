// Stand-in for UnityEngine (2D physics): Rigidbody2D and its enums (velocity and gravity integration, no collision response).
using System;

namespace UnityEngine
{
    public enum RigidbodyType2D { Dynamic = 0, Kinematic = 1, Static = 2 }

    [Flags]
    public enum RigidbodyConstraints2D { None = 0, FreezePositionX = 1, FreezePositionY = 2, FreezeRotation = 4, FreezePosition = 3, FreezeAll = 7 }

    public enum ForceMode2D { Force = 0, Impulse = 1 }

    public enum RigidbodyInterpolation2D { None = 0, Interpolate = 1, Extrapolate = 2 }

    public enum CollisionDetectionMode2D { Discrete = 0, Continuous = 1 }

    public enum RigidbodySleepMode2D { NeverSleep = 0, StartAwake = 1, StartAsleep = 2 }

    public class Rigidbody2D : Component
    {
        static Rigidbody2D() { Physics2D.Init(); }

        public RigidbodyType2D bodyType = RigidbodyType2D.Dynamic;
        public Vector2 velocity;
        public float angularVelocity;
        public float gravityScale = 1f;
        public float mass = 1f;
        public float drag;
        public float angularDrag = 0.05f;
        public bool simulated = true;
        public bool useFullKinematicContacts;
        public RigidbodyConstraints2D constraints;
        public RigidbodyInterpolation2D interpolation;
        public CollisionDetectionMode2D collisionDetectionMode;
        public RigidbodySleepMode2D sleepMode = RigidbodySleepMode2D.StartAwake;
        public PhysicsMaterial2D sharedMaterial;

        private bool m_Sleeping;
        private Vector2 m_Force;
        private float m_Torque;
        private Vector2? m_MovePosition;
        private float? m_MoveRotation;

        // Removing the body ends the contacts whose sides then have no body left.
        internal override void OnEngineDisabling() => Physics2D.EndContacts((a, b) => Physics2D.BodyWithout(a, this) == null && Physics2D.BodyWithout(b, this) == null);

        public bool isKinematic
        {
            get => bodyType == RigidbodyType2D.Kinematic;
            set => bodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic;
        }

        public bool freezeRotation
        {
            get => (constraints & RigidbodyConstraints2D.FreezeRotation) != 0;
            set => constraints = value ? constraints | RigidbodyConstraints2D.FreezeRotation : constraints & ~RigidbodyConstraints2D.FreezeRotation;
        }

        public Vector2 position
        {
            get => transform.position;
            set { Vector3 p = transform.position; transform.position = new Vector3(value.x, value.y, p.z); }
        }

        public float rotation
        {
            get => transform.eulerAngles.z;
            set { Vector3 e = transform.eulerAngles; transform.eulerAngles = new Vector3(e.x, e.y, value); }
        }

        public Vector2 worldCenterOfMass => position;

        public void MovePosition(Vector2 position) { m_MovePosition = position; m_Sleeping = false; }
        public void MoveRotation(float angle) { m_MoveRotation = angle; m_Sleeping = false; }
        public void MoveRotation(Quaternion rotation) { m_MoveRotation = rotation.eulerAngles.z; m_Sleeping = false; }

        public void AddForce(Vector2 force) => AddForce(force, ForceMode2D.Force);
        public void AddForce(Vector2 force, ForceMode2D mode)
        {
            if (bodyType != RigidbodyType2D.Dynamic) return;
            if (mode == ForceMode2D.Impulse) velocity += force / Math.Max(mass, 1e-6f);
            else m_Force += force;
            m_Sleeping = false;
        }
        public void AddTorque(float torque, ForceMode2D mode = ForceMode2D.Force)
        {
            if (bodyType != RigidbodyType2D.Dynamic) return;
            if (mode == ForceMode2D.Impulse) angularVelocity += torque / Math.Max(mass, 1e-6f) * Mathf.Rad2Deg;
            else m_Torque += torque;
            m_Sleeping = false;
        }
        public void AddRelativeForce(Vector2 relativeForce, ForceMode2D mode = ForceMode2D.Force)
            => AddForce((Vector2)(transform.rotation * (Vector3)relativeForce), mode);

        public Vector2 GetPointVelocity(Vector2 point) => velocity;

        public void Sleep() { m_Sleeping = true; velocity = Vector2.zero; angularVelocity = 0f; }
        public void WakeUp() { m_Sleeping = false; }
        public bool IsSleeping() => m_Sleeping;
        public bool IsAwake() => !m_Sleeping;

        public bool IsTouching(Collider2D collider)
        {
            foreach (Collider2D mine in Physics2D.LiveColliders())
                if (mine.attachedRigidbody == this && mine.IsTouching(collider)) return true;
            return false;
        }

        /// <summary>One fixed step: forces and gravity into velocity (dynamic only), velocity into position.</summary>
        internal void Step(float dt)
        {
            if (!simulated || bodyType == RigidbodyType2D.Static) { m_Force = Vector2.zero; m_Torque = 0f; m_MovePosition = null; m_MoveRotation = null; return; }

            if (bodyType == RigidbodyType2D.Dynamic && !m_Sleeping)
            {
                velocity += (Physics2D.gravity * gravityScale + m_Force / Math.Max(mass, 1e-6f)) * dt;
                velocity *= 1f / (1f + drag * dt);
                angularVelocity += m_Torque / Math.Max(mass, 1e-6f) * Mathf.Rad2Deg * dt;
                angularVelocity *= 1f / (1f + angularDrag * dt);
            }
            m_Force = Vector2.zero; m_Torque = 0f;

            if ((constraints & RigidbodyConstraints2D.FreezePositionX) != 0) velocity.x = 0f;
            if ((constraints & RigidbodyConstraints2D.FreezePositionY) != 0) velocity.y = 0f;
            if ((constraints & RigidbodyConstraints2D.FreezeRotation) != 0) angularVelocity = 0f;

            if (m_MovePosition.HasValue)
            {
                position = m_MovePosition.Value;
                m_MovePosition = null;
            }
            else if (!m_Sleeping && velocity != Vector2.zero)
            {
                position = position + velocity * dt;
            }

            if (m_MoveRotation.HasValue) { rotation = m_MoveRotation.Value; m_MoveRotation = null; }
            else if (!m_Sleeping && angularVelocity != 0f) rotation = rotation + angularVelocity * dt;
        }
    }
}
