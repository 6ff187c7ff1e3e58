/*
 * Plays or stops a StudioEventEmitter in step with the element's Active flag. Both public Switch
 * overloads flip Active and play the event whatever the new value. The parameterless Switch flips
 * Active and plays only when _persistent is set and the element has become active; otherwise it
 * stops the emitter.
 */
using FMODUnity;
using UnityEngine;

namespace SelveRa.EvbeLia
{
    [RequireComponent(typeof(StudioEventEmitter))]
    public class FMODActiveElementEventTrigger : ActiveElement
    {
        [SerializeField]
        private bool _persistent;

        private StudioEventEmitter _emitter;

        protected override void Initialization()
        {
            base.Initialization();
            _emitter = GetComponent<StudioEventEmitter>();
        }

        public override void Switch(InteractiveElement activator)
        {
            Active = !Active;
            _emitter.Play();
        }

        public override void Switch(ActiveElement activator)
        {
            Active = !Active;
            _emitter.Play();
        }

        protected override void Switch()
        {
            Active = !Active;
            if (_persistent && Active)
            {
                _emitter.Play();
            }
            else
            {
                _emitter.Stop();
            }
        }
    }
}
