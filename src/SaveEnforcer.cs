/*
 * Makes a fixed set of active and interactive elements listen for saves from Awake, and releases
 * them when their scene unloads. It subscribes to UnloadScene events in Start and unsubscribes in
 * OnDestroy.
 */
using System.Collections.Generic;
using UnityEngine;
using MoreMountains.Tools;


namespace SelveRa.EvbeLia
{
    public class SaveEnforcer : MonoBehaviour, MMEventListener<GameEvents.UnloadScene>
    {
        [SerializeField]
        private List<ActiveElement> _activeElements = new List<ActiveElement>();
        [SerializeField]
        private List<InteractiveElement> _interactiveElements = new List<InteractiveElement>();
        /// <summary>
        /// Awake runs before Start, so the elements are made to listen before this component
        /// subscribes to unload events.
        /// </summary>
        private void Awake()
        {
            foreach(ActiveElement tempEl in _activeElements)
            {
                tempEl.ForceSaveListening();
            }

            foreach (InteractiveElement tempEl in _interactiveElements)
            {
                tempEl.ForceSaveListening();
            }
        }

        void Start()
        {
            this.MMEventStartListening<GameEvents.UnloadScene>();
        }

        public void OnMMEvent(GameEvents.UnloadScene eventType)
        {
            // An empty path matches every unload event; otherwise only unloading this object's own
            // scene releases the elements.
            if (eventType.PathScene.Equals("") || eventType.PathScene.Equals(gameObject.scene.path))
            {
                foreach (ActiveElement tempEl in _activeElements)
                {
                    tempEl.ReleaseSaveListening();
                }

                foreach (InteractiveElement tempEl in _interactiveElements)
                {
                    tempEl.ReleaseSaveListening();
                }
            }
        }
        
        private void OnDestroy()
        {
            this.MMEventStopListening<GameEvents.UnloadScene>();
        }


    }
}
