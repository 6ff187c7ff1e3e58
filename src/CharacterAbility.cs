/*
 * Base for character abilities: on Awake it caches the Character, input and physics components
 * that the RequireComponent attributes guarantee, plus the optional animation, visual-effect and
 * sound components. It then marks itself initialized and active, at the start execution order, and
 * Start calls an empty LateInitialization hook for subclasses. ProcessAbility and ResetAbility
 * refuse to run until that Awake step has finished. ConnectAbility and DisconnectAbility hand this
 * ability to the owning Character, so they need the reference cached in Initialization.
 */
using UnityEngine;

namespace SelveRa.EvbeLia
{
    [RequireComponent(typeof(Character))]
    [RequireComponent(typeof(CharacterInputController))]
    [RequireComponent(typeof(CharacterPhysicsController))]
    public class CharacterAbility : MonoBehaviour
    {
        #region Variables

        public bool Active { get; protected set; }
        public int ExecutionOrder { get; protected set; }

        [HideInInspector] public bool AbilityInitialized { get { return _abilityInitialized; } }

        protected Character _character;
        protected CharacterInputController _characterInputController;
        protected CharacterPhysicsController _characterPhysicsController;
        /// <summary>
        /// Animation, visual-effect and sound components are not required by the attributes above,
        /// so these three fields are null when the object lacks them.
        /// </summary>
        protected CharacterAnimationController _characterAnimatorController;
        protected CharacterVisualEffects _characterVisualEffects;
        protected CharacterSFXController _characterSFXController;

        protected bool _abilityInitialized;

        #endregion

        #region Base Methods

        protected virtual void Awake()
        {
            Initialization();
        }

        protected virtual void Initialization()
        {
            _character = GetComponent<Character>();
            _characterInputController = GetComponent<CharacterInputController>();
            _characterPhysicsController = GetComponent<CharacterPhysicsController>();
            _characterAnimatorController = GetComponent<CharacterAnimationController>();
            _characterVisualEffects = GetComponent<CharacterVisualEffects>();
            _characterSFXController = GetComponent<CharacterSFXController>();

            _abilityInitialized = true;
            
            // These two values are set together with the initialized flag, so a subclass that
            // calls base.Initialization gets an active ability at the starting order.
            ExecutionOrder = GameConstants.EXECUTION_ORDER_START;
            Active = true;
        }

        protected virtual void Start()
        {
            LateInitialization();
        }

        protected virtual void LateInitialization()
        {

        }

        #endregion

        #region Ability Methods

        public virtual void ProcessAbility()
        {
            // Guards against calls that arrive before Awake has cached the components; the base
            // has nothing further to do.
            if (!_abilityInitialized) return;

        }

        public virtual void ResetAbility(bool Instantly = false)
        {
            if (!_abilityInitialized) return;

            // Re-enables the ability; the guard above stops a reset before initialization from
            // changing Active.
            Active = true;
        }

        public virtual CharacterMessages.AbilityMessages SendAbilityMessage(CharacterAbility sender, CharacterMessages.AbilityMessages message)
        {
            // The base answers NoAnswer to every message, with or without a sender; overrides
            // decide what to reply.
            return CharacterMessages.AbilityMessages.NoAnswer;
        }

        public virtual CharacterMessages.AbilityMessages SendAbilityMessage(CharacterMessages.AbilityMessages message)
        {
            return CharacterMessages.AbilityMessages.NoAnswer;
        }

        protected virtual void ConnectAbility()
        {
            _character.ConnectAbility(this);
        }

        protected virtual void DisconnectAbility()
        {
            _character.DisconnectAbility(this);
        }

        #endregion
    }
}
