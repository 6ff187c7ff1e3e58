/*
 * Gives the drive gun to a character that enters this trigger on one of the listed layers and
 * carries an EquipmentAbility, then hides the pickup's sprite.
 */
using UnityEngine;

namespace SelveRa.EvbeLia
{
    [RequireComponent(typeof(Collider2D))]
    public class DrivegunPickup : MonoBehaviour
    {
        [SerializeField]
        private LayerMask _layermask;
        [SerializeField]
        private SpriteRenderer _sprite;

        private EquipmentAbility _ability;

        private void OnTriggerEnter2D(Collider2D other)
        {
            // The mask test passes only when the entering layer's bit is already set: a mask of
            // 0b0100 with layer 2 gives 4 | 4 == 4, so it passes.
            if ((_layermask == (_layermask | (1 << other.gameObject.layer))) &&
                other.gameObject.TryGetComponent(out _ability))
            {
                if (_ability.CurrentEquipment == null)
                {
                    _ability.AddEquipment(EquipmentAbility.InitialEquipmentType.DriveGun);
                }

                // The sprite is hidden even when the character already had equipment. The collider
                // stays enabled, so a later entry runs the same check again.
                _sprite.enabled = false;
            }
        }
    }
}
