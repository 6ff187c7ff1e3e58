/*
 * On Awake, gives each fill and stroke sprite pair one shared random "_RandomSeed" shader value,
 * so different node pairs get their own seeds.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SelveRa.EvbeLia
{
    public class DarkLightCharacterDeathNode : MonoBehaviour
    {
        [Serializable]
        public struct NodeSprites
        {
            public SpriteRenderer FillSprite;
            public SpriteRenderer StrokeSprite;
        }

        [SerializeField] public List<NodeSprites> _nodes;

        private void Awake()
        {
            MaterialPropertyBlock propBlock = new MaterialPropertyBlock();
            foreach (var nodeSprites in _nodes)
            {
                // Integer Range excludes its max, so seeds run from 0 to 999.
                int offset = UnityEngine.Random.Range(0, 1000);
                propBlock.SetInt("_RandomSeed", offset);

                nodeSprites.FillSprite.SetPropertyBlock(propBlock);
                nodeSprites.StrokeSprite.SetPropertyBlock(propBlock);
            }
        }
    }
}
