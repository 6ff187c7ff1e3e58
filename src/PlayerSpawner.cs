/*
 * Marks a player spawn point that becomes the current one when a playable character enters its
 * trigger, and that answers EnableSpawnPoint events by checking its scene-enabling activators.
 * Spawn points are identified everywhere by the integer Position, not by reference. OnValidate
 * keeps the first entries of the scene lists tied to the spawner's own scene. The trigger collider
 * is switched on only in debug builds or when GameManager reports debug mode.
 */
using MoreMountains.Tools;
using UnityEngine;

namespace SelveRa.EvbeLia
{
    public class PlayerSpawner : MonoBehaviour, MMEventListener<GameEvents.EnableSpawnPoint>
    {
        /// <summary>
        /// The spawn point counts as enabled once any one of these activators reports its
        /// activation as executed.
        /// </summary>
        [SerializeField, HideInInspector]
        private System.Collections.Generic.List<ActivationTrigger> _sceneEnablingActivators = new System.Collections.Generic.List<ActivationTrigger>();

        [SerializeField, HideInInspector]
        public bool IgnoreInManager = false;

        [SerializeField, HideInInspector]
        public System.Collections.Generic.List<string> ActiveScenes = new System.Collections.Generic.List<string>();

        [SerializeField, HideInInspector]
        private System.Collections.Generic.List<bool> _customScenes = new System.Collections.Generic.List<bool>();

        [SerializeField, HideInInspector]
        public UUID CameraUUID;

        [SerializeField, HideInInspector]
        public bool FirstSpawnPoint = false;
        
        [SerializeField, HideInInspector]
        public int Position;

        private Collider2D _collider;
        private bool _enabled;

        private void Start()
        {
            _collider = GetComponent<Collider2D>();
            // With the collider off, OnTriggerEnter2D cannot fire, so walking in sets the spawn
            // point only in debug builds or debug mode.
            if (_collider != null)
                _collider.enabled = Debug.isDebugBuild || GameManager.Instance.IsDebug;
        }

        private void OnEnable()
        {
            EventRegister.MMEventStartListening<GameEvents.EnableSpawnPoint>(this);
        }

        private void OnDisable()
        {
            EventRegister.MMEventStopListening<GameEvents.EnableSpawnPoint>(this);
        }

        protected virtual void OnDrawGizmos()
        {
            Gizmos.DrawIcon(transform.position, "playerIcon.tiff");
        }

        /// <summary>
        /// Ensures both lists exist and are non-empty, then forces entry 0 to this object's own
        /// scene name and to false; entries after index 0 are left as edited.
        /// </summary>
        private void OnValidate()
        {
            if (ActiveScenes is null)
                ActiveScenes = new System.Collections.Generic.List<string>();

            if (_customScenes is null)
                _customScenes = new System.Collections.Generic.List<bool>();

            if (ActiveScenes.Count < 1)
                ActiveScenes.Add(gameObject.scene.name);

            if (_customScenes.Count < 1)
                _customScenes.Add(false);

            if (!ActiveScenes[0].Equals(gameObject.scene.name))
                ActiveScenes[0] = gameObject.scene.name;

            if (_customScenes[0])
                _customScenes[0] = false;
        }

        private void OnTriggerEnter2D(Collider2D collision)
        {
            if (collision.gameObject.layer == GameLayersAndTags.L_PLAYABLE_CHARACTER)
            {
                UIEvents.SetActualSpawnPoint.Trigger(Position);
            }
        }

        public void OnMMEvent(GameEvents.EnableSpawnPoint eventType)
        {
            // The match is by Position, so any spawner with the same number counts. With no
            // activators the event does nothing.
            if (eventType.PlayerSpawnerReference.Position == Position && _sceneEnablingActivators.Count > 0)
            {
                _enabled = false;
                foreach (ActivationTrigger activator in _sceneEnablingActivators)
                {
                    // A logical OR across all activators: with two activators where only the
                    // second has executed, _enabled ends true and nothing is activated.
                    _enabled = _enabled || activator.IsActivationExecuted();
                }
                // When no activator has executed, only the first one in the list is activated,
                // with false passed to Activate.
                if (!_enabled)
                    _sceneEnablingActivators[0].Activate(false);
            }
        }
    }
}
