/*
 * Swaps a sprite's material to a dark-light material while the object overlaps a trigger on the
 * dark-light layer. It restores the material captured in Start once the object has left every such
 * trigger. A counter of overlapping zones links the enter and exit callbacks, so moving between
 * adjacent or nested zones does not swap the material back early.
 */
using UnityEngine;

namespace SelveRa.EvbeLia
{
    public class DarkLightAmbientEffect : MonoBehaviour
    {
        [SerializeField] private SpriteRenderer _spriteRenderer;
        [SerializeField] private Material _darkLightAmbientMaterial;

        Material _originalMaterial;

        int _colliders;

        private void Start()
        {
            _originalMaterial = _spriteRenderer.material;
            _colliders = 0;
        }

        private void OnTriggerEnter2D(Collider2D collision)
        {
            if (collision.gameObject.layer == GameLayersAndTags.L_DARK_LIGHT)
            {
                // Each entered zone raises the count and each exit lowers it; the swap happens
                // on the first one.
                if (!_spriteRenderer.material.Equals(_darkLightAmbientMaterial))
                {
                    _spriteRenderer.material = _darkLightAmbientMaterial;
                }
                _colliders++;
            }
        }

        private void OnTriggerExit2D(Collider2D collision)
        {
            if(collision.gameObject.layer == GameLayersAndTags.L_DARK_LIGHT)
            {
                _colliders--;

                // Only the last exit restores the material: with two overlapping zones the count
                // goes 2, then 1, then 0, and the swap back happens at 0.
                if (_colliders == 0)
                {
                    _spriteRenderer.material = _originalMaterial;
                }
            }
        }
    }
}
