/*
 * Spawns one enemy from _spawner the first time a collider on a layer in _activationMask enters,
 * then starts its character and AI. A LoadGame event rearms it.
 */
using MoreMountains.Tools;
using UnityEngine;

namespace SelveRa.EvbeLia
{
    [RequireComponent(typeof(Collider2D))]
    public class EnemySpawnerTrigger : MonoBehaviour, MMEventListener<GameEvents.LoadGame>
    {
        [SerializeField]
        private EnemySpawner _spawner;
        [SerializeField]
        private LayerMask _activationMask;
        /// <summary>
        /// Set on the first activation so later entries do nothing until the next load.
        /// </summary>
        private bool _used;

        private void OnTriggerEnter2D(Collider2D other)
        {
            if (!_used && ((1 << other.gameObject.layer) & _activationMask) != 0)
            {
                _used = true;
                GameObject enemy = _spawner.SpawnObject();
                enemy.GetComponent<Character>().PlayCharacter();
                enemy.GetComponent<AIBrain>().PlayAI();
            }
        }

        private void OnEnable()
        {
            // Receives LoadGame events only while enabled.
            this.MMEventStartListening();
        }

        private void OnDisable()
        {
            this.MMEventStopListening();
        }

        public void OnMMEvent(GameEvents.LoadGame eventType)
        {
            _used = false;
        }
    }
}
