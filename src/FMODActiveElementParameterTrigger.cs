/*
 * Fires the parameters of a StudioParameterTrigger when the element switches. Both public Switch
 * overloads flip Active and always trigger. The parameterless Switch flips Active and triggers
 * only when _persistent is set and Active is now true; otherwise it does nothing beyond the flip.
 */
using FMODUnity;
using UnityEngine;

namespace SelveRa.EvbeLia
{
    [RequireComponent(typeof(StudioParameterTrigger))]
    public class FMODActiveElementParameterTrigger : ActiveElement
    {
        [SerializeField]
        private bool _persistent;

        private StudioParameterTrigger _parameterTrigger;

        protected override void Initialization()
        {
            base.Initialization();
            _parameterTrigger = GetComponent<StudioParameterTrigger>();
        }

        public override void Switch(InteractiveElement activator)
        {
            Active = !Active;
            _parameterTrigger.TriggerParameters();
        }

        public override void Switch(ActiveElement activator)
        {
            Active = !Active;
            _parameterTrigger.TriggerParameters();
        }

        protected override void Switch()
        {
            Active = !Active;
            if (_persistent && Active)
            {
                _parameterTrigger.TriggerParameters();
            }
        }
    }
}
