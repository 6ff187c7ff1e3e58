/*
 * Runs a barrier whose death collider is on while the barrier is Active, and which opens when an
 * AI or controlled character is inside. The trigger callbacks keep _characters up to date, and
 * each frame Update drops any tracked collider that touches the death collider. Switching on
 * enables the death collider and then checks whether to open. Switching off closes the barrier at
 * once.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelveRa.EvbeLia
{
    [RequireComponent(typeof(ContextualBarrierVisualEffects))]
    public class ContextualBarrier : ActiveElement
    {
        [SerializeField] private LayerMask _collisionMask;
        [SerializeField] private Collider2D _deathCollider;

        private ContextualBarrierVisualEffects _vfx;
        /// <summary>
        /// Holds the colliders on _collisionMask layers that are inside the trigger, each added
        /// once. A collider leaves the list when it exits or touches the death collider.
        /// </summary>
        private List<Collider2D> _characters;
        /// <summary>
        /// Set on the first touching collider each frame, so several hits in one frame play the
        /// collision effects once.
        /// </summary>
        private bool _characterKilled;
        
        protected override void Initialization()
        {
            base.Initialization();
            _vfx = GetComponent<ContextualBarrierVisualEffects>();
            _characters = new List<Collider2D>();
        }
        
        protected override void LateInitialization()
        {
            base.LateInitialization();

            // Applies the starting state before _vfx.LateInitialization runs.
            if (Active){
                SwitchOn();
            }
            else{
                SwitchOff();
            }

            _vfx.LateInitialization();
        }
        
        private void Update()
        {
            if(_deathCollider.enabled)
            {
                _characterKilled = false;
                for (int i = 0; i < _characters.Count; i++)
                {
                    if (_characters[i].IsTouching(_deathCollider))
                    {
                        // Stepping i back after RemoveAt keeps the element that shifted into slot
                        // i from being skipped.
                        _characters.RemoveAt(i);
                        i--;
                        if (!_characterKilled)
                        {
                            _vfx.PlayCollisionEffects();
                        }
                        _characterKilled = true;
                    }
                }
            }
        }
        
        protected override void Switch()
        {
            // Active is read only after base.Switch() has run, so the state base.Switch() leaves
            // decides between on and off.
            base.Switch();
            if (Active){
                SwitchOn();
            }
            else{
                SwitchOff();
            }
        }
        
        public override void Switch(ActiveElement activator)
        {
            Switch();
        }

        public override void Switch(InteractiveElement activator)
        {
            Switch();
        }
        
        private void SwitchOn()
        {
            _vfx.ActivateEffects();
            _deathCollider.enabled = true;
            // The death collider is enabled first. CheckToOpen may then disable it again if a
            // matching character is already inside.
            CheckToOpen();
        }
        
        private void SwitchOff()
        {
            _vfx.DeactivateEffects();
            _vfx.InstantCloseBarrier();
            _deathCollider.enabled = false;
        }
        
        private void CheckToOpen()
        {
            // Only the layer of each tracked collider matters here, so a collider on another
            // _collisionMask layer leaves the barrier closed.
            if (!_vfx.IsOpen)
            {
                foreach (var character in _characters)
                {
                    if (character.gameObject.layer == GameLayersAndTags.L_AI_CHARACTER ||
                        character.gameObject.layer == GameLayersAndTags.L_CONTROLLED_CHARACTER)
                    {
                        _deathCollider.enabled = false;
                        _vfx.OpenBarrier();
                    }
                }
            }
        }
        
        private void CheckToClose()
        {
            bool characterDetected = false;
            if (_vfx.IsOpen)
            {
                foreach (var character in _characters)
                {
                    if (character.gameObject.layer == GameLayersAndTags.L_AI_CHARACTER ||
                        character.gameObject.layer == GameLayersAndTags.L_CONTROLLED_CHARACTER)
                    {
                        characterDetected = true;
                    }
                }

                // The barrier closes and the death collider comes back only once no AI or
                // controlled character remains in the list.
                if (!characterDetected)
                {
                    _deathCollider.enabled = true;
                    _vfx.CloseBarrier();
                }
            }
        }

        #region trigger/collision functions

        private void OnTriggerEnter2D(Collider2D other)
        {
            // OR-ing the layer bit into the mask leaves it unchanged only when that bit is already
            // set. For layer 8, 1 << 8 = 256 must already be in _collisionMask.
            if (_collisionMask == (_collisionMask | (1 << other.gameObject.layer)))
            {
                if (!_characters.Contains(other))
                {
                    _characters.Add(other);
                }

                if (Active)
                {
                    CheckToOpen();
                }
            }
        }

        private void OnTriggerExit2D(Collider2D other)
        {
            if (_collisionMask == (_collisionMask | (1 << other.gameObject.layer)))
            {
                _characters.Remove(other);
                if (Active)
                {
                    CheckToClose();
                }
            }
        }
        
        #endregion
    }
}
