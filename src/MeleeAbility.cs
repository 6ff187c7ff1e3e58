/*
 * Runs a timed melee attack. On each ProcessAbility call the melee input is cached first;
 * CheckPermission then cancels a running attack if the ability was deactivated or the mode became
 * Dead, Control or Paused. In allowed modes and action states, PerformMeleeAttack starts an attack
 * on a Down input or ends it after DurationAttack seconds. Starting enables MeleeCollider,
 * requests the Melee action state and queues an animation on entry 4 chosen from what entry 0 is
 * playing, and ResetMelee undoes the collider and the state. Separately, a hit from this
 * character's weapon-tagged collider on an AI character sends StartIllegalAction and schedules
 * FinishIllegalAction DurationIllegalAction seconds after the latest such hit.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace SelveRa.EvbeLia
{
    public class MeleeAbility : CharacterAbility
    {
        public Collider2D MeleeCollider; // Référence au collider de l'attaque mêlée
        public float DurationAttack; // Durée de l'attaque
        public float DurationIllegalAction; // Durée de l'action illégale
        AnimationStructs.AnimationRequest _meleeAnimationRequest = new AnimationStructs.AnimationRequest(
            CharacterStatus.CharacterAnimationStates.Melee,
            false, 
            0, 
            1, 
            0.2f,
            1,
            false,
            false
        );
        
        AnimationStructs.AnimationRequest _meleeRunAnimationRequest = new AnimationStructs.AnimationRequest(
            CharacterStatus.CharacterAnimationStates.MeleeRun,
            false, 
            0, 
            1, 
            0.2f,
            1,
            false,
            false
        );
        
        /// <summary>
        /// Queued after either melee request on entry 4; unlike those, its last two arguments are
        /// true.
        /// </summary>
        private AnimationStructs.AnimationRequest _emptyAnimationRequest = new AnimationStructs.AnimationRequest(
            CharacterStatus.CharacterAnimationStates.Empty,
            false,
            0,
            1,
            0.2f,
            1,
            true,
            true);
        
        private bool _isAttacking; // Indique si l'attaque mêlée est en cours
        private float _startAttack; // Moment où l'attaque a commencé
        
        /// <summary>
        /// Read once per call before CheckPermission, so every check within one call sees the same
        /// status.
        /// </summary>
        InputStatus.InputButtonStatus _characterMeleeInput;
        /// <summary>
        /// Handle to the pending FinishIllegalAction delay, kept so a new hit can stop the wait and
        /// restart it.
        /// </summary>
        private Coroutine _resetIllegalActionCoroutine;
        #region Initialization

        protected override void Initialization()
        {
            base.Initialization();
        }

        protected override void LateInitialization()
        {
            base.LateInitialization();

            ConnectAbility();
        }
        #endregion

        public override void ProcessAbility()
        {
            base.ProcessAbility();

            // Order matters: the input must be cached before PerformMeleeAttack tests it.
            GetInput();
            CheckPermission();
        }

        void GetInput()
        {
            _characterMeleeInput = _characterInputController.Melee;
        }
        
        /// <summary>
        /// Le joueur doit être dans un état actif pour pratiquer l'attaque mêlée.
        /// </summary>
        void CheckPermission()
        {
            // Cancel the attack if the conditions changed
            if (_isAttacking || MeleeCollider.enabled)
            {
                // Only these conditions cancel an attack under way; an enabled collider counts as
                // an attack even if the flag is already clear.
                if (!Active ||
                    _character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Dead ||
                    _character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Control ||
                    _character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Paused) ResetMelee();
            }
            
            // Script, Ready and None block starting an attack and, because they skip
            // PerformMeleeAttack, an attack under way then neither times out nor is cancelled
            // until the mode changes.
            if (
                !Active ||
                _character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Dead ||
                _character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Script ||
                _character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Control ||
                _character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Ready ||
                _character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Paused ||
                _character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.None) return;

            // Melee is listed so that a running attack keeps reaching PerformMeleeAttack and its
            // timeout check.
            if (_character.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Idle ||
                _character.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Walking ||
                _character.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Running ||
                _character.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Jumping ||
                _character.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Falling ||
                _character.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Melee ||
                _character.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Flying)
            {
                PerformMeleeAttack();
            }
        }

        void PerformMeleeAttack()
        {
            
            // Vérifie si l'attaque mêlée est demandée
            if (!_isAttacking && _characterMeleeInput == InputStatus.InputButtonStatus.Down)
            {
                // Démarre l'attaque
                _isAttacking = true;
                // Time.time is scaled game time; for example, with DurationAttack 0.3 and a start
                // at 10.0, the attack ends on the first call after 10.3.
                _startAttack = Time.time;
                // Only a Down status starts an attack, and not while one is running, so a held
                // button does not chain attacks.
                MeleeCollider.enabled = true;

                // Change l'état de l'animation
                _character.NextCharacterState = CharacterStatus.CharacterActionStates.Melee;

                SetAnimation();
            }

            // Vérifie si l'attaque mêlée est en cours
            if (_isAttacking && Time.time - _startAttack > DurationAttack)
            {
                // Arrête l'attaque en cours
                ResetMelee();
            }
        }

        private void SetAnimation()
        {
            // The running variant is chosen only when entry 0 currently plays RunForward; in both
            // cases entry 4 is cleared first and the Empty request follows.
            if (_character.CurrentAnimationStateDictionary[0] == CharacterStatus.CharacterAnimationStates.RunForward)
            {
                _character.NextAnimationDictionary[4].Clear();
                _character.NextAnimationDictionary[4].Add(_meleeRunAnimationRequest);
                _character.NextAnimationDictionary[4].Add(_emptyAnimationRequest);
            }
            else
            {
                _character.NextAnimationDictionary[4].Clear();
                _character.NextAnimationDictionary[4].Add(_meleeAnimationRequest);
                _character.NextAnimationDictionary[4].Add(_emptyAnimationRequest);
            }
        }

        void ResetMelee()
        {
            // Clears both conditions CheckPermission tests; the action state returns to Idle only
            // if it is still Melee, leaving any other state set in the meantime untouched.
            _isAttacking = false;
            MeleeCollider.enabled = false;
            
            // Remet l'état du joueur à normal
            if (_character.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Melee)
                _character.NextCharacterState = CharacterStatus.CharacterActionStates.Idle;
        }
        
        ///<summary>
        /// Deactivates the attack while the character is suiciding, freeing or dead, and reactivates it when suiciding or freeing stops.
        /// </summary>
        /// <param name="sender">Player that send the message.</param>
        /// <param name="message">Message to send.</param>
        /// <returns></returns>
        public override CharacterMessages.AbilityMessages SendAbilityMessage(CharacterAbility sender, CharacterMessages.AbilityMessages message)
        {
            // Died also deactivates, but only StopSuicide or StopFree set Active back to true.
            if (message == CharacterMessages.AbilityMessages.Suiciding ||
                message == CharacterMessages.AbilityMessages.Freeing ||
                message == CharacterMessages.AbilityMessages.Died)
            {
                // A running attack is then cancelled on the next ProcessAbility through
                // CheckPermission.
                Active = false;
            }
            else if (message == CharacterMessages.AbilityMessages.StopSuicide ||
                     message == CharacterMessages.AbilityMessages.StopFree)
            {
                Active = true;
            }
            return CharacterMessages.AbilityMessages.NoAnswer;
        }
        
        private void OnCollisionEnter2D(Collision2D other)
        {
            // In Collision2D, otherCollider is this object's own collider, so the hit must come
            // from this character's weapon-tagged collider, on a controlled character, into an AI
            // character.
            if (other.otherCollider.CompareTag(GameLayersAndTags.T_CHARACTER_WEAPON) &&
                gameObject.layer == GameLayersAndTags.L_CONTROLLED_CHARACTER &&
                other.gameObject.layer == GameLayersAndTags.L_AI_CHARACTER)
            {
                // Sent on every qualifying hit, even while an earlier illegal action is still
                // pending.
                _character.SendMessageToConnectedAbilites(this, CharacterMessages.AbilityMessages.StartIllegalAction, null);
                // Restarting the delay ties the finish to the latest hit: with
                // DurationIllegalAction 2 and hits at 0 and 1.5 s, Start is sent twice and Finish
                // once, at 3.5 s.
                if (_resetIllegalActionCoroutine != null)
                {
                    StopCoroutine(_resetIllegalActionCoroutine);
                }
                _resetIllegalActionCoroutine = StartCoroutine(ResetIllegalAction(DurationIllegalAction));
            }
        }
        
        private IEnumerator ResetIllegalAction(float delay)
        {
            // WaitForSeconds uses scaled time; a coroutine stopped during this wait never sends
            // its FinishIllegalAction.
            yield return new WaitForSeconds(delay);
            _character.SendMessageToConnectedAbilites(this, CharacterMessages.AbilityMessages.FinishIllegalAction, null);
        }
    }
}
