/*
 * Keeps a target object active while a collider on one of the chosen layers overlaps this trigger.
 * The trigger callbacks only set a flag, and Update applies it.
 */
using UnityEngine;

namespace SelveRa.EvbeLia
{
    [RequireComponent(typeof(Collider2D))]
    public class GameObjectActivationTrigger : MonoBehaviour
    {
        [SerializeField] private LayerMask _activationMask;
        [SerializeField] private GameObject _myObject;

        private bool _shouldBeActive;

        private void Awake()
        {
            _shouldBeActive = false;
        }

        private void Update()
        {
            if (_shouldBeActive && !_myObject.activeSelf)
            {
                _myObject.SetActive(true);
            }

            if(!_shouldBeActive && _myObject.activeSelf)
            {
                _myObject.SetActive(false);
            }
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            // OR-ing in the layer bit leaves the mask unchanged only when the layer is already in
            // it. Mask 0b100 passes layer 2, but layer 3 gives 0b1100 and fails.
            if ((_activationMask | (1<<other.gameObject.layer)) == _activationMask)
            {
                _shouldBeActive = true;
            }
        }

        private void OnTriggerExit2D(Collider2D other)
        {
            if ((_activationMask | (1<<other.gameObject.layer)) == _activationMask)
            {
                _shouldBeActive = false;
            }
        }
        
        /// <summary>
        /// Sets the flag again while the object is inactive. So an object switched off after one of
        /// several overlapping colliders left comes back while another still overlaps.
        /// </summary>
        private void OnTriggerStay2D(Collider2D other)
        {
            if ((_activationMask | (1<<other.gameObject.layer)) == _activationMask)
            {
                if (!_myObject.activeSelf)
                {
                    _shouldBeActive = true;
                }
            }
        }
        
    }
}
