/*
 * Scene element with an on/off state that toggles without any cooldown. It is keyed by its UUID
 * component's ID and persisted in the save's InteractiveElementsDictionary. Awake reads the ID,
 * and Start brings Active in line with InitiallyActive once. Subclasses supply the
 * character-facing Activate(Character) and may override the parameterless toggle. Saving stores
 * Active under the ID; loading restores the initial state, reruns late initialization and then
 * toggles to the saved value. Event subscriptions follow OnEnable and OnDisable unless
 * ForceSaveListening holds them while the object is disabled.
 */
using System.Collections.Generic;
using UnityEngine;
using MoreMountains.Tools;

namespace SelveRa.EvbeLia
{
    [RequireComponent(typeof(UUID))]
    public class InteractiveElement : MonoBehaviour, MMEventListener<GameEvents.SaveGame>, MMEventListener<GameEvents.LoadGame>
    {
        public string ElementID { get; private set; }
        public bool InitiallyActive;
        public bool Active { get; protected set; }

        [SerializeField] protected List<ActiveElement> AttachedElements;

        public bool Initialized => _initialized;
        protected bool _initialized;
        // If True, object has listening from story beginning (to avoid problems in elements without scene load)
        protected bool _forceSaveListening = false;

        protected virtual void Awake()
        {
            Initialization();
        }

        protected virtual void Start()
        {
            LateInitialization();
        }

        protected virtual void Initialization()
        {
            ElementID = GetComponent<UUID>().ID;
        }

        protected virtual void LateInitialization()
        {
            if (!_initialized)
            {
                // Active starts false, so this toggles only when InitiallyActive is true. It goes
                // through the virtual Activate so subclasses can update their visuals as well.
                if (Active != InitiallyActive)
                {
                    Activate();
                }
                _initialized = true;
            }
        }

        /// <summary>
        /// Entry point for a character interacting with the element; the base version does nothing,
        /// and subclasses decide what activation does.
        /// </summary>
        public virtual void Activate(Character activator) { }

        protected virtual void Activate()
        {
            Active = !Active;
        }

        protected virtual void ResetElement()
        {
            // Undoes any toggle made since start, so LoadGame and the LateInitialization that
            // follows begin from InitiallyActive.
            if (Active != InitiallyActive)
            {
                Activate();
            }
            _initialized = false;
        }

        public virtual void ForceSaveListening()
        {
            _forceSaveListening = true;
            this.MMEventStartListening<GameEvents.SaveGame>();
            this.MMEventStartListening<GameEvents.LoadGame>();
        }

        public virtual void ReleaseSaveListening()
        {
            _forceSaveListening = false;
            // A disabled object drops its subscriptions here; an enabled one keeps them until
            // OnDisable runs.
            if (!isActiveAndEnabled)
            {
                this.MMEventStopListening<GameEvents.SaveGame>();
                this.MMEventStopListening<GameEvents.LoadGame>();
            }
        }

        protected virtual void OnEnable()
        {
            if (!_forceSaveListening)
            {
                this.MMEventStartListening<GameEvents.SaveGame>();
                this.MMEventStartListening<GameEvents.LoadGame>();
            }
        }

        protected virtual void OnDisable()
        {
            if (!_forceSaveListening)
            {
                this.MMEventStopListening<GameEvents.SaveGame>();
                this.MMEventStopListening<GameEvents.LoadGame>();
            }
        }

        public virtual void OnMMEvent(GameEvents.SaveGame eventType)
        {
            // If the event is applied to all scenes or if the client request it to this scene
            // Request a specific PathScene because it allows different objects to listen the event in the same scene
            if (eventType.PathScene != "")
            {
                if (!eventType.PathScene.Equals(gameObject.scene.path))
                {
                    return;
                }
            }

            // If client calls this event before the element was awake
            if (!_initialized)
            {
                return;
            }

            // Remove then Add overwrites a value left by an earlier save, since Dictionary.Add
            // throws on an existing key.
            if(eventType.GameSave.InteractiveElementsDictionary.ContainsKey(ElementID))
            {
                eventType.GameSave.InteractiveElementsDictionary.Remove(ElementID);
            }
            eventType.GameSave.InteractiveElementsDictionary.Add(ElementID, Active);
        }

        public virtual void OnMMEvent(GameEvents.LoadGame eventType)
        {
            // If the event is applied to all scenes or if the client request it to this scene
            if (eventType.PathScene != "")
            {
                if (!eventType.PathScene.Equals(gameObject.scene.path))
                {
                    return;
                }
            }

            ResetElement();
            LateInitialization();

            bool state;
            // Without a saved entry the element stays at InitiallyActive; with one, a single
            // toggle is enough because the state is boolean.
            if (eventType.GameSave.InteractiveElementsDictionary.TryGetValue(ElementID, out state))
            {
                if(state != Active)
                {
                    Activate();
                }
            }
        }

        private void OnDrawGizmos()
        {
            if (TryGetComponent(out Collider2D collider))
            {
                ContactFilter2D filter = new ContactFilter2D();
                // The buffer holds ten colliders, so OverlapCollider reports at most ten overlaps.
                Collider2D[] overlappingElements = new Collider2D[10];
                filter.layerMask = LayerMask.GetMask(LayerMask.LayerToName(GameLayersAndTags.L_INTERACTIVE));
                filter.useLayerMask = true;
                int numOverlaps = collider.OverlapCollider(filter, overlappingElements);
                // Overlaps with interactive-layer colliders are shown as an orange X, six units
                // across, plus a line from this element to each overlapping collider.
                if (numOverlaps > 0)
                {
                    Gizmos.color = new Color(1f, 0.5f, 0);
                    Gizmos.DrawLine(transform.position + new Vector3(-3, 3, 0), transform.position + new Vector3(3, -3, 0));
                    Gizmos.DrawLine(transform.position + new Vector3(-3, -3, 0), transform.position + new Vector3(3, 3, 0));
                    for (int i = 0; i < numOverlaps; i++)
                    {
                        Gizmos.DrawLine(transform.position, overlappingElements[i].transform.position);
                    }
                }
            }
        }
    }
}
