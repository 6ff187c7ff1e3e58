/*
 * Links this element's Active state to the sibling Teleport's power. LateInitialization applies it
 * instantly without sound. Each Switch overload sets Active and then calls SetPowered, so the
 * power change plays its visuals and sounds.
 */
using UnityEngine;

namespace SelveRa.EvbeLia
{
    [RequireComponent(typeof(Teleport))]
    public class TeleportActiveWrapper : ActiveElement
    {
        private Teleport _teleport;

        protected override void Initialization()
        {
            base.Initialization();
            _teleport = GetComponent<Teleport>();
        }

        protected override void LateInitialization()
        {
            base.LateInitialization();
            _teleport.SetInstantPowered(Active);
        }

        public override void Switch(InteractiveElement activator)
        {
            // Copies the activator's state rather than toggling, so the teleporter's power follows
            // its source.
            Active = activator.Active;
            _teleport.SetPowered(Active);
        }

        public override void Switch(ActiveElement activator)
        {
            Active = activator.Active;
            _teleport.SetPowered(Active);
        }

        protected override void Switch()
        {
            base.Switch();
            _teleport.SetPowered(Active);
        }
    } 
}
