// Stand-in for UnityEngine (2D physics): Rigidbody2D and its enums (velocity and gravity integration, no collision response).
using System;

namespace UnityEngine
{
    public enum RigidbodyType2D { Dynamic = 0, Kinematic = 1, Static = 2 }

    [Flags]
    public enum RigidbodyConstraints2D { None = 0, FreezePositionX = 1, FreezePositionY = 2, FreezeRotation = 4 }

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
        public RigidbodyConstraints2D constraints;

        private bool m_Sleeping;
        private Vector2 m_Force;
        private float m_Torque;
        private Vector2? m_MovePosition;
        private float? m_MoveRotation;

        // Removing the body ends the contacts whose sides then have no body left.
        internal override void OnEngineDisabling() => Physics2D.EndContacts((a, b) => Physics2D.BodyWithout(a, this) == null && Physics2D.BodyWithout(b, this) == null);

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

        /// <summary>One fixed step: forces and gravity into velocity (dynamic only), velocity into position.</summary>
        internal void Step(float dt)
        {
            if (!simulated || bodyType == RigidbodyType2D.Static) { m_Force = Vector2.zero; m_Torque = 0f; m_MovePosition = null; m_MoveRotation = null; return; }

            if (bodyType == RigidbodyType2D.Dynamic && !m_Sleeping)
            {
                velocity += (Physics2D.gravity * gravityScale + m_Force / Math.Max(mass, 1e-6f)) * dt;
                velocity *= 1f / (1f + drag * dt);
                // Torque is divided by mass rather than by rotational inertia as in Unity, so
                // bodies of equal mass spin up alike whatever their shape and size.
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
