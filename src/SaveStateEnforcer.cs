/*
 * Before a game loads, copies saved state onto the elements listed in the inspector so they start
 * in their saved condition. Each listed element is looked up by its UUID component's ID in the
 * matching dictionary of the PreloadGame event's GameSave. Only elements found there are changed.
 * Active and interactive elements get their start flags, light containers get a starting bullet
 * count, and moving platforms receive their saved PlatformInfo.
 */
using System.Collections.Generic;
using UnityEngine;
using MoreMountains.Tools;

namespace SelveRa.EvbeLia
{
    public class SaveStateEnforcer : MonoBehaviour,MoreMountains.Tools.MMEventListener<GameEvents.PreloadGame>
    {
        [SerializeField] List<ActiveElement> _activeElements =new List<ActiveElement>();
        [SerializeField] List<InteractiveElement> _interactiveElements = new List<InteractiveElement>();
        [SerializeField] List<LightContainerElement> _lightContainerElements = new List<LightContainerElement>();
        [SerializeField] List<MovingPlatform> _movingPlatformElements = new List<MovingPlatform>();

        /// <summary>
        /// A scratch reference reused for each element in the loops; it carries nothing between
        /// events.
        /// </summary>
        UUID _uuid;
        void OnEnable()
        {
            this.MMEventStartListening<GameEvents.PreloadGame>();
        }

        void OnDisable()
        {
            this.MMEventStopListening<GameEvents.PreloadGame>();
        }

        /// <summary>
        /// Enforces current state of element when a game is loaded
        /// </summary>
        /// <param name="eventType"></param>
        public void OnMMEvent(GameEvents.PreloadGame eventType)
        {
            // Acts when PathScene is empty, which covers every scene, or when it equals this
            // object's scene path.
            if (eventType.PathScene.Equals("") || eventType.PathScene.Equals(gameObject.scene.path))
            {
                foreach (ActiveElement ae in _activeElements)
                {
                    _uuid = ae.GetComponent<UUID>();
                    // The Count check skips the lookup on an empty dictionary. An element with no
                    // saved entry keeps its inspector value.
                    if (eventType.GameSave.ActiveElementsDictionary.Count > 0
                        && eventType.GameSave.ActiveElementsDictionary.TryGetValue(_uuid.ID, out bool value))
                    {
                        ae.ActiveOnStart = value;
                    }
                }
                foreach (InteractiveElement ie in _interactiveElements)
                {
                    _uuid = ie.GetComponent<UUID>();
                    if (eventType.GameSave.InteractiveElementsDictionary.Count > 0
                        && eventType.GameSave.InteractiveElementsDictionary.TryGetValue(_uuid.ID, out bool value))
                    {
                        ie.InitiallyActive = value;
                    }
                }
                foreach (LightContainerElement lightContainer in _lightContainerElements)
                {
                    _uuid = lightContainer.GetComponent<UUID>();
                    if (eventType.GameSave.LightContainersDictionary.Count > 0
                        && eventType.GameSave.LightContainersDictionary.ContainsKey(_uuid.ID)
                        && eventType.GameSave.LightContainersDictionary.TryGetValue(_uuid.ID, out LevelSave.LightBulletInfo[] bullets))
                    {
                        // Only the number of saved entries is applied, not their contents.
                        // Example: three saved LightBulletInfo entries set BulletsCountOnStart to
                        // 3.
                        lightContainer.BulletsCountOnStart = bullets.Length;
                    }
                }

                foreach (MovingPlatform movingPlatform in _movingPlatformElements)
                {
                    _uuid = movingPlatform.GetComponent<UUID>();
                    if(eventType.GameSave.PlatformDictionary.Count > 0
                        && eventType.GameSave.PlatformDictionary.ContainsKey(_uuid.ID)
                        && eventType.GameSave.PlatformDictionary.TryGetValue(_uuid.ID, out LevelSave.PlatformInfo platformInfo))
                    {
                        // A platform takes its whole saved record through EnforceNewState rather
                        // than a single field.
                        movingPlatform.EnforceNewState(platformInfo);
                    }
                }
            }
        }
    }
}
