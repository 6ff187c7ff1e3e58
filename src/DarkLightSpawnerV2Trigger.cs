/*
 * Same trigger logic for DarkLightSpawnerV2: on entry of a collider whose layer is in
 * _activationMask, each unspawned spawner spawns, or, when _kill is set, each spawned one gives
 * back its dark light.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelveRa.EvbeLia
{
    [RequireComponent(typeof(Collider2D))]
    public class DarkLightSpawnerV2Trigger : MonoBehaviour
    {
        [SerializeField]
        private List<DarkLightSpawnerV2> _spawners;
        [SerializeField]
        private LayerMask _activationMask;
        [SerializeField]
        private bool _kill;

        private void OnTriggerEnter2D(Collider2D other)
        {
            // The layer number is turned into a single bit and tested against the mask; a layer
            // outside the mask leaves the spawners untouched.
            if (((1 << other.gameObject.layer) & _activationMask) != 0)
            {
                foreach (DarkLightSpawnerV2 spawner in _spawners)
                {
                    if (!_kill && !spawner.Spawned)
                    {
                        spawner.SpawnObject();
                    }
                    else if (_kill && spawner.Spawned)
                    {
                        spawner.GiveBackDarkLight();
                    }
                }
            }
        }

        private void OnDrawGizmos()
        {
            Gizmos.color = Color.white;
            // Red gizmo lines mark kill triggers, white ones spawn triggers.
            if (_kill)
            {
                Gizmos.color = Color.red;
            }
            foreach (DarkLightSpawnerV2 spawner in _spawners)
            {
                Gizmos.DrawLine(transform.position, spawner.transform.position);
            }
        }
    }
}
