/*
 * Base sound component for a character: Awake caches the character, brain, input, physics and the
 * required Collider2D, and Start calls an empty LateInitialization hook. The Spine event and
 * animation handlers and PlaySound are empty here. Only the type of ground the character stands on
 * is tracked, for overrides that pick sounds from it.
 */
using UnityEngine;
using Spine;
using Spine.Unity;

namespace SelveRa.EvbeLia
{
    [RequireComponent(typeof(Collider2D))]
    public class CharacterSFXController : MonoBehaviour
    {
        #region Variables
        protected Character _character;
        protected AIBrain _brain;
        protected CharacterInputController _characterInputController;
        protected CharacterPhysicsController _characterPhysicsController;
        protected Collider2D _characterCollider;

        protected GroundChangeTrigger.GroundType _standingGround;

        #endregion

        #region Base Methods

        //Automatiza la inicializacion dependiendo del monobehaviour que sea
        protected virtual void Awake()
        {
            Initialization();
        }

        protected virtual void Initialization()
        {
            //variables
            _character = GetComponent<Character>();
            _brain = GetComponent<AIBrain>();
            _characterInputController = GetComponent<CharacterInputController>();
            _characterPhysicsController = GetComponent<CharacterPhysicsController>();
            _characterCollider = GetComponent<Collider2D>();
        }

        protected virtual void Start()
        {
            LateInitialization();
        }

        protected virtual void LateInitialization()
        {
        }

        #endregion

        #region Animations
        public virtual void HandleSpineEvent(TrackEntry trackEntry, Spine.Event e)
        { 
        }

        public virtual void HandleSpineAnimation(TrackEntry trackEntry)
        {
        }

        public virtual void SetStandingGround(GroundChangeTrigger.GroundType type)
        {
            // Repeated calls with the type already stored change nothing.
            if (_standingGround != type)
            {
                _standingGround = type;
            }
        }

        public virtual void PlaySound(FMODEventsAndParameters.RequestableSounds soundName)
        {
            // The base plays nothing for any requested sound.
            return;
        }
        #endregion
    }
}
