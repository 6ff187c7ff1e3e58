/*
 * Sets the ground type on the CharacterSFXController of characters inside this trigger. Enter and
 * stay both require the other collider's layer to be in _collisionMask and a player or AI faction
 * tag. Stay applies the value again each physics step while the overlap lasts.
 */
using UnityEngine;

namespace SelveRa.EvbeLia
{
    [RequireComponent(typeof(Collider2D))]
    public class GroundChangeTrigger : MonoBehaviour
    {
        public enum GroundType
        {
            Normal,
            Mud,
            Metal,
        }
        
        [SerializeField] private GroundType _newTipe;
        [SerializeField] private LayerMask _collisionMask;

        private void OnTriggerEnter2D(Collider2D other)
        {
            // True only when the layer's bit is already in the mask. Example: layer 8 is bit 256,
            // and OR-ing it in leaves the mask unchanged only if bit 256 was set.
            if (_collisionMask == (_collisionMask | (1 << other.gameObject.layer)))
            {
                if (other.CompareTag(GameLayersAndTags.T_PLAYER) || 
                    other.CompareTag(GameLayersAndTags.T_AI_ENEMY_FACTION) || 
                    other.CompareTag(GameLayersAndTags.T_AI_PLAYER_FACTION))
                {
                    // Every collider with one of these tags must carry a CharacterSFXController,
                    // or this call throws.
                    other.GetComponent<CharacterSFXController>().SetStandingGround(_newTipe);
                }
            }
        }
        
        private void OnTriggerStay2D(Collider2D other)
        {
            if (_collisionMask == (_collisionMask | (1 << other.gameObject.layer)))
            {
                if (other.CompareTag(GameLayersAndTags.T_PLAYER) || 
                    other.CompareTag(GameLayersAndTags.T_AI_ENEMY_FACTION) || 
                    other.CompareTag(GameLayersAndTags.T_AI_PLAYER_FACTION))
                {
                    other.GetComponent<CharacterSFXController>().SetStandingGround(_newTipe);
                }
            }
        }
    }
}
