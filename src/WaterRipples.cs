/*
 * Pushes ripple and reflection settings to a sprite's shader through a MaterialPropertyBlock, so
 * each water sprite can use different values while sharing one material. The block is applied
 * once, from a coroutine started in Start, after a random wait.
 */
using UnityEngine;

namespace SelveRa.EvbeLia
{
    public class WaterRipples : MonoBehaviour
    {
        [SerializeField, Min(0f)] private float _ripplesFactor = 10f;
        [SerializeField] private Vector2 _ripplesScale = new Vector2(1f, 20f);
        [SerializeField, Range(0, 20)] private float _ripplesSpeed = 3;
        [SerializeField] private Vector2 _reflectionsScale = new Vector2(1, 20);
        [SerializeField, Range(0, 20)] private float _reflectionsSpeed = 3;
        [SerializeField, Range(0, 1)] private float _wavesBrightness = 1;
        
        [SerializeField] private SpriteRenderer _sprite;

        private void Start()
        {
            StartCoroutine(SetPropertyBlock());
        }

        private System.Collections.IEnumerator SetPropertyBlock()
        {
            // Random.Range with int arguments excludes the maximum, so the wait is a whole 2 or 3
            // seconds before the shader receives any of these values.
            yield return new WaitForSeconds(Random.Range(2, 4));
            var block = new MaterialPropertyBlock();
            block.SetFloat("_RipplesFactor", _ripplesFactor);
            block.SetVector("_RipplesScale", _ripplesScale);
            block.SetFloat("_RipplesSpeed", _ripplesSpeed);
            block.SetVector("_ReflectionsScale", _reflectionsScale);
            block.SetFloat("_ReflectionSpeed", _reflectionsSpeed);
            block.SetFloat("_WavesBrightness", _wavesBrightness);
            _sprite.SetPropertyBlock(block);
        }
    }    
}
