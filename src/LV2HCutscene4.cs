/*
 * Makes a trigger region an on/off switch: a collider on an activation-mask layer entering it
 * starts the generator's periodic impulse, and one leaving stops it, with no one-time guard.
 */
using UnityEngine;

namespace SelveRa.EvbeLia
{
    [RequireComponent(typeof(Collider2D))]
    public class LV2HCutscene4 : MonoBehaviour
    {
        [SerializeField]
        private LV2HCutscene4_ImpulseGenerator _ImpulseGenerator;
        [SerializeField]
        private LayerMask _activationMask;
        

        private void OnTriggerEnter2D(Collider2D other)
        {
            if ((_activationMask & (1 << other.gameObject.layer)) != 0)
                _ImpulseGenerator.StartPeriodicImpulse();
        }
        private void OnTriggerExit2D(Collider2D other)
        {
            if ((_activationMask & (1 << other.gameObject.layer)) != 0)
                _ImpulseGenerator.StopPeriodicImpulse();
        }
    }
}
