/*
 * Base physics state for a character: a CollisionInfo record of contacts, slopes, platform and
 * facing flags, plus a velocity and an external force vector. Start caches sibling components and
 * sets PhysicsInitialized, so the flag is still false while other components run Awake.
 * ProcessPhysics is empty in the base. ResetPhysics zeroes motion through the virtual properties,
 * clears the collision flags and restores the facing value to 1.
 */
using UnityEngine;

namespace SelveRa.EvbeLia
{
    public class CharacterPhysicsController : MonoBehaviour
    {
        #region Variables        
        public struct CollisionInfo
        {
            #region Colisiones
            public bool Above;
            public bool Below;
            public bool Left;
            public bool Right;
            public bool AscendingSlope;
            public bool DescendingSlope;
            public bool SlidingDownMaxSlope;
            public float SlopeAngle;
            public float SlopeSignedAngle;
            public float SlopeAngleOld;
            public Vector2 SlopeNormal;
            public Vector2 MoveAmountOld;
            #endregion

            /// <summary>
            /// ResetPhysics sets this to 1; CollisionInfo.Reset leaves it unchanged.
            /// </summary>
            public int IsFlip;

            public bool FallingThroughPlatform;
            public bool StandingOnPlatform;
            public bool Bounced;

            /// <summary>
            /// Clears contact and slope data but first copies SlopeAngle into SlopeAngleOld, so the
            /// previous angle survives one reset; MoveAmountOld, IsFlip and the platform flags are
            /// kept.
            /// </summary>
            public void Reset()
            {
                Above = Below = Left = Right = false;
                AscendingSlope = DescendingSlope = SlidingDownMaxSlope = Bounced = false;
                SlopeNormal = Vector2.zero;

                SlopeAngleOld = SlopeAngle;
                SlopeSignedAngle = 0;
                SlopeAngle = 0;
            }
        }

        /// <summary>
        /// This is a public field rather than a property, so CollisionInformation.Reset() changes
        /// this struct in place instead of a returned copy.
        /// </summary>
        [HideInInspector] public CollisionInfo CollisionInformation;

        [HideInInspector] public bool PhysicsInitialized { get { return _physicsInitialized; } }

        [HideInInspector] public virtual Vector2 Velocity
        {
            get { return _velocity; }
            set { _velocity = value; }
        }

        [HideInInspector] public virtual Vector2 Force
        {
            get { return _force; }
            set { _force = value; }
        }

        [SerializeField] protected LayerMask CollisionMask;

        protected Character _character;
        protected CharacterInputController _characterInputController;
        protected CharacterPhysicsController _characterPhysicsController;

        protected bool _physicsInitialized;

        protected Vector2 _velocity;
        //Cuando recibe jumppad o cualquier otra cosa recibe una fuerza
        protected Vector2 _force;

        #endregion

        protected virtual void Start()
        {
            Initialization();
        }

        protected virtual void Initialization()
        {
            _character = GetComponent<Character>();
            _characterInputController = GetComponent<CharacterInputController>();
            _characterPhysicsController = GetComponent<CharacterPhysicsController>();

            _physicsInitialized = true;
        }

        public virtual void ProcessPhysics()
        {
        }

        public virtual void ResetPhysics()
        {
            // Writes through the virtual properties, so subclass overrides of Velocity and Force
            // see the reset.
            Velocity = Vector2.zero;
            Force = Vector2.zero;
            CollisionInformation.Reset();
            CollisionInformation.IsFlip = 1;
        }
    }
}
