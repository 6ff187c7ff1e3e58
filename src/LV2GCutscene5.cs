/*
 * Opens the way once: the first trigger entry marks the element active and disables the force-walk
 * collider, and ResetElement clears Active so it can fire again.
 */
using UnityEngine;

namespace SelveRa.EvbeLia
{
    public class LV2GCutscene5 : ActiveElement
    {
        [SerializeField] private Collider2D _forceWalkCollider;
        
        private Collider2D _triggerCollider;

        protected override void Initialization()
        {
            base.Initialization();
            _triggerCollider = GetComponent<Collider2D>();
        }

        protected override void ResetElement()
        {
            Active = false;
        }

        protected override void Switch()
        {
            if (!Active)
            {
                Active = true;
                _forceWalkCollider.enabled = false;
            }
        }
        
        private void OnTriggerEnter2D(Collider2D other)
        {
            // Any collider entering calls Switch; once Active, Switch does nothing until a reset.
            Switch();
        }
    }
}
