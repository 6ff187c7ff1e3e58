/*
 * Counts objects on the character layers inside this trigger and keeps the animator's
 * CharacterClosed flag true while at least one is there. The flag is set only when the count moves
 * between zero and one.
 */
using UnityEngine;

namespace SelveRa.EvbeLia
{
    public class MovingPlatformProximityTrigger : MonoBehaviour
    {
        [SerializeField]
        private Animator _animator;
        [SerializeField]
        private LayerMask _charactersMask;
        [SerializeField]
        [HideInInspector]
        private int _numberCharacters = 0;
        
        private const string _ANIMATOR_PARAMETER_CHARACTER_CLOSED = "CharacterClosed";
        
        private void OnDisable()
        {
            // The count is zeroed on disable without changing the animator flag.
            _numberCharacters = 0;
        }

        private void OnTriggerEnter2D(Collider2D collision)
        {
            // A collider on layer 8 gives bit 256 and passes only if that bit is set in
            // _charactersMask.
            if((_charactersMask & 1 << collision.gameObject.layer) == 1 << collision.gameObject.layer )
            {
                if (_numberCharacters == 0)
                {
                    _animator.SetBool(_ANIMATOR_PARAMETER_CHARACTER_CLOSED, true);
                }
        
                _numberCharacters++;
            }
        }

        private void OnTriggerExit2D(Collider2D collision)
        {
            if((_charactersMask & 1 << collision.gameObject.layer) == 1 << collision.gameObject.layer )
            {
                _numberCharacters--;
                if (_numberCharacters == 0)
                {
                    _animator.SetBool(_ANIMATOR_PARAMETER_CHARACTER_CLOSED, false);
                }
                else if (_numberCharacters < 0)
                {
                    // An exit without a matching counted enter, such as one after the reset in
                    // OnDisable, would drive the count below zero, so it is clamped back to zero.
                    _numberCharacters = 0;
                }
            }
        }
    }
}
