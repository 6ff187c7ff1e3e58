using UnityEngine;
using DG.DeExtensions;

namespace SelveRa.EvbeLia
{
    /// <summary>
    /// Counts allowed objects on the trigger so that several overlapping objects give one press and
    /// one release.
    /// </summary>
    [RequireComponent(typeof(PressurePlateVisualEffects))]
    [RequireComponent(typeof(Collider2D))]
    public class PressurePlate : InteractiveElement
    {
        /// <summary>
        /// When set, activation forces Active to _monoActionOverride instead of toggling.
        /// </summary>
        [SerializeField] bool _monoAction;
        [SerializeField] bool _monoActionOverride;

        [Tooltip("The gameobject layers that can active the pressure plate.")]
        [SerializeField] LayerMask _activationMask;

        PressurePlateVisualEffects _visualEffects;
        int _bystanders;


        protected override void Initialization()
        {
            base.Initialization();
            _visualEffects = GetComponent<PressurePlateVisualEffects>();
        }

        protected override void ResetElement()
        {
            base.ResetElement();
            _bystanders = 0;
        }


        /// <summary>
        /// Normal mode toggles through the base and switches every attached element. Mono mode only
        /// switches elements whose state differs, so repeated presses leave them unchanged. The
        /// press animation plays before the logic runs; a load toggles only the plate's own state.
        /// </summary>
        void Activate(bool withEffects)
        {
            if (withEffects) { _visualEffects.Press(); }
            if (!_monoAction)
            {
                base.Activate();
                foreach (ActiveElement element in AttachedElements)
                {
                    element.Switch(this);
                }
            }
            else
            {
                Active = _monoActionOverride;
                foreach (ActiveElement element in AttachedElements)
                {
                    if (element.Active != Active)
                    {
                        element.Switch(this);
                    }
                }
            }
        }

        /// <summary>
        /// Only the release visual runs here; attached elements are not switched back on exit.
        /// </summary>
        protected void Deactivate()
        {
            _visualEffects.Release();
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            // The layer passes when OR-ing its bit into the mask leaves the mask unchanged,
            // meaning the bit is already set.
            if (_activationMask == (_activationMask | (1 << other.gameObject.layer)))
            {
                _bystanders++;

                // Only the first arrival activates; later ones just raise the count.
                if (_bystanders == 1)
                {
                    Activate(true);
                }
            }
        }

        private void OnTriggerExit2D(Collider2D other)
        {
            if (_activationMask == (_activationMask | (1 << other.gameObject.layer)))
            {
                // An object that was already on the plate when the element was reset is not counted.
                if (_bystanders == 0) { return; }
                _bystanders--;

                // Releases only once the last allowed object has left.
                if (_bystanders == 0)
                {
                    Deactivate();
                }
            }
        }

        private void OnDrawGizmos()
        {
            Gizmos.color = Color.gray;

            foreach (ActiveElement element in AttachedElements)
            {
                Gizmos.DrawLine(transform.position, element.transform.position);
            }
        }
    }
}
