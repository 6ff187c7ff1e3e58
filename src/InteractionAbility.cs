/*
 * Lets the character activate an interactive element it is touching when the activate button is
 * pressed, and tracks teleports it starts. Collision callbacks on masked layers store the touched
 * collider. ProcessAbility samples input and, in allowed modes and action states, StartInteraction
 * activates that element on a press. For a powered Teleport, connected abilities are told
 * teleporting started. CheckPermission then sends FinishTeleporting on the first later frame the
 * teleport is no longer teleporting. Messages about suiciding or freeing turn the ability off and
 * back on.
 */
using UnityEngine;

namespace SelveRa.EvbeLia
{
    [RequireComponent(typeof(Collider2D))]
    // ReSharper disable once RedundantExtendsListEntry
    public class InteractionAbility : CharacterAbility
    {
#pragma warning disable

        [SerializeField] private LayerMask _collisionMask;
        private InputStatus.InputButtonStatus _characterInteractionInput = InputStatus.InputButtonStatus.Free;
        /// <summary>
        /// Holds only the most recently entered masked collider; any masked exit sets it to null.
        /// </summary>
        private Collider2D _currentInteractiveElement = null;
        /// <summary>
        /// Non-null from a StartTeleporting message until FinishTeleporting is sent or the ability
        /// is reset.
        /// </summary>
        private Teleport _teleport = null;
        private InteractiveElement _interactiveElement;

#pragma warning restore

        protected override void Initialization()
        {
            base.Initialization();
        }
        protected override void LateInitialization()
        {
            base.LateInitialization();
            ConnectAbility();
        }
        public override void ProcessAbility()
        {
            base.ProcessAbility();

            GetInput();
            CheckPermission();
        }
        // ReSharper disable once RedundantOverriddenMember
        public override void ResetAbility(bool Instantly = false)
        {
            base.ResetAbility(Instantly);
            // Clearing the teleport means no FinishTeleporting is sent for a teleport in progress
            // at reset.
            _teleport = null;
        }
        private void GetInput()
        {
            _characterInteractionInput = _characterInputController.Activate;
        }
        private void CheckPermission()
        {
            if (
                _character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Script ||
                _character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Dead ||
                _character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Control ||
                _character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Ready ||
                _character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Paused ||
                _character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.None
               ) return;

            if (
                _character.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Idle ||
                _character.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Walking ||
                _character.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Running ||
                _character.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Flying
               )
            {
                StartInteraction();
            }

            // Runs in any action state but not in the excluded modes, so finishing waits until the
            // mode allows processing.
            if(_teleport != null && !_teleport.Teleporting)
            {
                _character.SendMessageToConnectedAbilites(this, CharacterMessages.AbilityMessages.FinishTeleporting);
                _teleport = null;
            }
        }
        private void StartInteraction()
        {
            if (Active && _currentInteractiveElement != null && _characterInteractionInput == InputStatus.InputButtonStatus.Down)
            {
                // Activate is called before the teleport check, so an unpowered Teleport is still
                // activated.
                _interactiveElement = _currentInteractiveElement.GetComponent<InteractiveElement>();
                _interactiveElement.Activate(_character);

                if(_interactiveElement is Teleport teleport)
                {
                    if(teleport.Powered)
                    {
                        // Only powered teleports start the teleport message exchange.
                        _character.SendMessageToConnectedAbilites(this, CharacterMessages.AbilityMessages.StartTeleporting);
                        _teleport = teleport;
                    }
                }
            }
        }
        private void OnCollisionEnter2D(Collision2D other)
        {
            if (_collisionMask == (_collisionMask | (1 << other.gameObject.layer)))
            {
                _currentInteractiveElement = other.collider;
            }
        }
        private void OnCollisionExit2D(Collision2D other)
        {
            if (_collisionMask == (_collisionMask | (1 << other.gameObject.layer)))
            {
                _currentInteractiveElement = null;
            }
        }
        public override CharacterMessages.AbilityMessages SendAbilityMessage(CharacterAbility sender, CharacterMessages.AbilityMessages message)
        {
            // Suiciding or freeing disables interaction until the matching stop message arrives.
            if (message == CharacterMessages.AbilityMessages.Suiciding || message == CharacterMessages.AbilityMessages.Freeing) Active = false;
            else if (message == CharacterMessages.AbilityMessages.StopSuicide || message == CharacterMessages.AbilityMessages.StopFree) Active = true;

            return CharacterMessages.AbilityMessages.NoAnswer;
        }
    }
}
