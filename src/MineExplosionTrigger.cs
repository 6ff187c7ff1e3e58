/*
 * Sets off its registered mine when a collider on one of _activationMask's layers enters its
 * trigger.
 */
using UnityEngine;

namespace SelveRa.EvbeLia
{
    [RequireComponent(typeof(Collider2D))]
    public class MineExplosionTrigger : MonoBehaviour
    {
        #region VARIABLES

        [SerializeField]
        private LayerMask _activationMask;

        private Mine _registeredMine;

        #endregion

        public void RegisterMine(Mine mine)
        {
            _registeredMine = mine;
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            // OR-ing the layer bit into the mask leaves the mask unchanged only when that bit is
            // already set. For example, layer 8 passes only if bit 8 is on.
            if (_activationMask == (_activationMask | (1 << other.gameObject.layer)))
            {
                if (_registeredMine != null)
                {
                    _registeredMine.StartExplosion();
                }
            }
        }
    }
}
