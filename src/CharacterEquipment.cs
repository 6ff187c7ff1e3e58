using UnityEngine;
using System.Runtime.CompilerServices;
using Cinemachine;
using MoreMountains.Tools;
using UnityEngine.Rendering.Universal;

namespace SelveRa.EvbeLia
{
    /// <summary>
    /// Needs a UUID component, whose ID becomes EquipmentUUID in Initialization.
    /// </summary>
    [RequireComponent(typeof(UUID))]
    /// <summary>
    /// A base class for the equipment a character can use.
    /// This is an empty shell, and should be extended by concrete equipment types.
    /// </summary>
    public class CharacterEquipment : MonoBehaviour
    {
        /// <summary>
        /// A reference to the CharacterInputController
        /// </summary>
        protected CharacterInputController _characterInputController;
        /// <summary>
        /// A reference to the CharacterAnimationController
        /// </summary>
        protected CharacterAnimationController _characterAnimationController;
        /// <summary>
        /// A reference to the CharacterPhysicsController
        /// </summary>
        protected CharacterPhysicsController _characterPhysicsController;

        /// <summary>
        /// Set when a save provides the state, so Start does not overwrite it with the default
        /// level state.
        /// </summary>
        protected bool _overrideLateInit;

        /// <summary>
        /// The equipment initialized status. This can be used by other equipment types to determine if another 
        /// equipment type is ready to be worked with.
        /// </summary>
        [HideInInspector]
        public bool EquipmentInitialized => _characterBound;

        /// <summary>
        /// Set once by BindCharacter and never cleared in this class, so a second bind to a
        /// different owner is ignored.
        /// </summary>
        protected bool _characterBound;

        public string EquipmentUUID { get; private set; }
        /// <summary>
        /// The Character that will be using the equipment.
        /// </summary>
        public Character Character { get; protected set; }

        /// <summary>
        /// On Awake we do our initialization
        /// </summary>
        private void Awake()
        {
            // Overrides must call the base Initialization, or EquipmentUUID stays null.
            Initialization();
        }

        private void Start()
        {
            // Runs in Start, after all Awake calls, so OverrideLateInitialization must be called
            // before the first frame to take effect.
            LateInitialization();
        }

        /// <summary>
        /// Override this method to initialize the equipment
        /// </summary>
        protected virtual void Initialization()
        {
            EquipmentUUID = GetComponent<UUID>().ID;
        }

        protected virtual void LateInitialization()
        {
            if (_overrideLateInit)
            {
                return;
            }
            // A plain level start restores the default state with the argument true.
            RestoreFromInitialization(true);
        }

        /// <summary>
        /// The save is not read here; subclasses restore from it, and the flag only skips the
        /// default restore.
        /// </summary>
        public virtual void OverrideLateInitialization(LevelSave save)
        {
            _overrideLateInit = true;
        }

        /// <summary>
        /// sets the initial state of the equipment when the level is loaded.
        /// </summary>
        public virtual void RestoreFromInitialization(bool chargeDriveGun)
        {
            return;
        }
        /// <summary>
        /// Handles the binding of the equipment to a character.
        /// </summary>
        public virtual void BindCharacter(Character owner)
        {
            if (!_characterBound)
            {
                Character = owner;
                // Missing controllers on the owner leave these references null, yet the equipment
                // is still marked bound.
                _characterInputController = owner.GetComponent<CharacterInputController>();
                _characterAnimationController = owner.GetComponent<CharacterAnimationController>();
                _characterPhysicsController = owner.GetComponent<CharacterPhysicsController>();
                _characterBound = true;
            }
        }
        /// <summary>
        /// Handles the unbinding of the equipment from a character.
        /// </summary>
        public virtual void UnbindCharacter()
        {
            if (!_characterBound)
            {
                return;
            }
        }
        /// <summary>
        /// sets the equipment to be used. Can be used to initiate the equipment or go through its functionality.
        /// </summary>
        public virtual void UseEquipment()
        {
            if (!_characterBound)
            {
                return;
            }
        }

        public virtual void ResetUsage()
        {
            if (!_characterBound)
            {
                return;
            }
        }

        public virtual void ResetEquipment(bool Instantly = false)
        {
            // Sprites are enabled even when no character is bound, before the bind check.
            EnableSprite();
            if (!_characterBound)
            {
                return;
            }
        }

        public virtual CharacterMessages.AbilityMessages ReceiveMessage(CharacterAbility sender, CharacterMessages.AbilityMessages message)
        {
            // Equipment that does not answer returns NoAnswer by default.
            return CharacterMessages.AbilityMessages.NoAnswer;
        }

        protected virtual void SendMessage()
        {

        }

        public virtual void DisableSprites()
        {

        }

        public virtual void EnableSprite()
        {

        }

        public virtual void SetEquipmentGraphics(bool active)
        {
            
        }
    }
}
