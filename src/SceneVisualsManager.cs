/*
 * Turns a scene's visual objects on and off gradually over several frames, in response to
 * StartGame, LoadGame and UnloadScene events. Each VisualContainer binds a root GameObject to the
 * scene names it serves. In Start, the root and all its descendants are flattened into
 * VisualsList, minus any excluded children. Activation and deactivation each run as a queue of
 * coroutines ordered by a ticket Token, so only one container is processed at a time per
 * direction. Each pass caps how many objects it switches per frame. Containers shared with a scene
 * that is still loaded are kept active when another scene unloads.
 */
using SelveRa.EvbeLia;
using DG.Tweening;
using MoreMountains.Tools;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace SelveRa.EvbeLia
{
    public class SceneVisualsManager : MonoBehaviour, MMEventListener<GameEvents.LoadGame>, MMEventListener<GameEvents.UnloadScene>, MMEventListener<GameEvents.StartGame>
    {
        [SerializeField, HideInInspector]
        private List<VisualContainer> _visualsContainers = new List<VisualContainer>();

        /// <summary>
        /// Objects switched on per frame during play; LoadGame or StartGame events with a scene
        /// path use this smaller rate.
        /// </summary>
        [SerializeField, HideInInspector]
        private int _visualsActivatedPerFrameInGame = 10;

        /// <summary>
        /// Objects switched on per frame in whole-game activation, when the event carries no scene
        /// path.
        /// </summary>
        [SerializeField, HideInInspector]
        private int _visualsActivatedPerFrameOnLoad = 100;

        [SerializeField, HideInInspector]
        private int _visualsDeactivatedPerFrame = 50;

        /// <summary>
        /// Ticket counters: ReservationToken hands out the next ticket number, and ActualToken is
        /// the ticket currently allowed to run.
        /// </summary>
        private Token _activationToken;
        private Token _deactivationToken;

        private void Start()
        {
            for (int index = 0; index < _visualsContainers.Count; index++)
            {
                VisualContainer container = _visualsContainers[index];
                // VisualContainer is a struct, so the element is copied, given a new list and
                // written back; assigning through the indexer directly would not compile.
                container.VisualsList = new List<GameObject>();
                _visualsContainers[index] = container;
                CreateList(index, _visualsContainers[index].Container);
            }
            
            _activationToken = new Token { ActualToken = 0, ReservationToken = 0 };
            _deactivationToken = new Token { ActualToken = 0, ReservationToken = 0 };

            EventRegister.MMEventStartListening<GameEvents.UnloadScene>(this);
        }

        private void OnEnable()
        {
            EventRegister.MMEventStartListening<GameEvents.StartGame>(this);
            EventRegister.MMEventStartListening<GameEvents.LoadGame>(this);
        }

        private void OnDisable()
        {
            EventRegister.MMEventStopListening<GameEvents.StartGame>(this);
            EventRegister.MMEventStopListening<GameEvents.LoadGame>(this);
        }

        public void OnMMEvent(GameEvents.LoadGame eventType)
        {
            if (eventType.PathScene != "")
            {
                Scene currentLoadingScene = SceneManager.GetSceneByPath(eventType.PathScene);
                foreach (int sceneIndex in IndexesByScene(currentLoadingScene.name))
                    ActivateVisuals(sceneIndex, true);
            }
            else
            {
                // Without a scene path, each entry of the save's activeScenesPaths is matched
                // against the containers' SceneNames, and the faster on-load rate is used.
                foreach (string sceneFile in eventType.GameSave.activeScenesPaths)
                {
                    foreach (int sceneIndex in IndexesByScene(sceneFile))
                        ActivateVisuals(sceneIndex, false);
                }
            }
        }

        public void OnMMEvent(GameEvents.UnloadScene eventType)
        {
            List<int> indexesUsed;
            // The UnloadScene event is raised while the scene is still loaded, so it appears in
            // this list and is removed before the shared-container check.
            List<string> scenesKeeped = SceneLevelManager.Instance.GetActiveScenes();
            
            if (eventType.PathScene != "")
            {
                scenesKeeped.Remove(SceneManager.GetSceneByPath(eventType.PathScene).name);
                indexesUsed = IndexesByScene(SceneManager.GetSceneByPath(eventType.PathScene).name);
                bool founded;
                // Drops containers that also list a scene still loaded. For example, a container
                // with SceneNames A and B stays active when A unloads while B remains loaded. The
                // index-- after RemoveAt keeps the next entry from being skipped.
                for (int index = 0; index < indexesUsed.Count; index++)
                {
                    founded = false;
                    for (int scenesIndex = 0; scenesIndex < scenesKeeped.Count && !founded; scenesIndex++)
                    {
                        if (_visualsContainers[indexesUsed[index]].SceneNames.Contains(scenesKeeped[scenesIndex]))
                        {
                            indexesUsed.RemoveAt(index);
                            index--;
                            founded = true;
                        }
                    }
                }

                foreach (int sceneIndex in indexesUsed)
                    DeactivateVisuals(sceneIndex);
            }
            else
            {
                // An empty path deactivates every container.
                for (int sceneIndex = 0; sceneIndex < _visualsContainers.Count; sceneIndex++)
                    DeactivateVisuals(sceneIndex);
            }
        }

        public void OnMMEvent(GameEvents.StartGame eventType)
        {
            // When a level file exists, StartGame activates nothing.
            if (GameManager.Instance.HasLevelFile()) return;
            if (eventType.PathScene != "")
            {
                Scene currentLoadingScene = SceneManager.GetSceneByPath(eventType.PathScene);
                foreach (int sceneIndex in IndexesByScene(currentLoadingScene.name))
                    ActivateVisuals(sceneIndex, true);
            }
            else
            {
                List<int> visualsIndex = GetIndexesOfFirstsScenes();
                foreach (int sceneIndex in visualsIndex)
                {
                    ActivateVisuals(sceneIndex, false);
                }
            }
        }

        private List<int> IndexesByScene(string sceneName)
        {
            List<int> result = new List<int>();
            for (int index = 0; index < _visualsContainers.Count; index++)
            {
                if (_visualsContainers[index].SceneNames.Contains(sceneName))
                    result.Add(index);
            }
            return result;
        }

        private List<int> GetIndexesOfFirstsScenes()
        {
            List<int> result = new List<int>();
            for (int index = 0; index < _visualsContainers.Count; index++)
            {
                if (_visualsContainers[index].IsTheFirstScene)
                    result.Add(index);
            }
            return result;
        }

        private void ActivateVisuals(int index, bool inGame)
        {
            // The root's activeSelf acts as the already-on check, so a container whose root is
            // already active is not queued again.
            if (index < 0) return;

            if (_visualsContainers[index].Container.activeSelf) return;
            // The coroutine takes the current ticket before the counter advances. For example, two
            // calls get tickets 0 and 1, and the second waits until the first finishes and raises
            // ActualToken to 1.
            StartCoroutine(ActivateVisualsAsync(index, _activationToken.ReservationToken, inGame));
            _activationToken.ReservationToken++;
        }

        private IEnumerator ActivateVisualsAsync(int index, int myToken, bool inGame)
        {
            WaitForEndOfFrame delay = new WaitForEndOfFrame();
            int visualActivated = 0;
            int visualsPerFrame = inGame ? _visualsActivatedPerFrameInGame : _visualsActivatedPerFrameOnLoad;

            while (myToken != _activationToken.ActualToken)
            {
                yield return delay;
            }

            for (int i = 0; i < _visualsContainers[index].VisualsList.Count; i++)
            {
                _visualsContainers[index].VisualsList[i].SetActive(true);
                visualActivated++;
                // With 25 objects at 10 per frame, the pass yields after the 10th and 20th objects
                // and ends on the third frame.
                if (visualActivated >= visualsPerFrame)
                {
                    yield return delay;
                    visualActivated = 0;
                }
            }

            // Advancing ActualToken only after the whole list is done releases the next queued
            // container.
            _activationToken.ActualToken++;
            yield return null;
        }

        private void DeactivateVisuals(int index)
        {
            if (index < 0) return;

            // A root that is already inactive is treated as already off and not queued.
            if (!_visualsContainers[index].Container.activeSelf) return;
            StartCoroutine(DeactivateVisualsAsync(index, _deactivationToken.ReservationToken));
            _deactivationToken.ReservationToken++;
        }

        private IEnumerator DeactivateVisualsAsync(int index, int myToken)
        {
            int visualDeactivated = 0;
            while (myToken != _deactivationToken.ActualToken)
            {
                yield return new WaitForEndOfFrame();
            }

            // The list runs backwards, so the root, first in the list unless excluded, is switched
            // off last and its activeSelf stays true until the pass ends.
            for (int i = _visualsContainers[index].VisualsList.Count - 1; i >= 0; i--)
            {
                _visualsContainers[index].VisualsList[i].SetActive(false);
                visualDeactivated++;
                if (visualDeactivated >= _visualsDeactivatedPerFrame)
                {
                    yield return new WaitForEndOfFrame();
                    visualDeactivated = 0;
                }
            }

            _deactivationToken.ActualToken++;
            yield return null;
        }

        private void CreateList(int index, GameObject container)
        {
            // Builds the list depth-first with the root first. An excluded object is left out, and
            // its descendants are still visited unless AlsoExcludeChildren is set.
            ChildExcluded childExcluded = IsAnExcludedChild(container, index);
            if (childExcluded.Child == null)
                _visualsContainers[index].VisualsList.Add(container);

            if (childExcluded.Child == null || !childExcluded.AlsoExcludeChildren)
            {
                for (int i = 0; i < container.transform.childCount; i++)
                    CreateList(index, container.transform.GetChild(i).gameObject);
            }
        }

        private ChildExcluded IsAnExcludedChild(GameObject child, int index)
        {
            foreach (ChildExcluded childExcluded in _visualsContainers[index].ChildrenExcluded)
            {
                if (childExcluded.Child.Equals(child))
                {
                    return childExcluded;
                }
            }
            // A null Child signals that the object is not excluded.
            return new ChildExcluded { Child = null , AlsoExcludeChildren = false };
        }

        [System.Serializable]
        public struct VisualContainer
        {
            [SerializeField, HideInInspector]
            public GameObject Container;

            [SerializeField, HideInInspector]
            public List<ChildExcluded> ChildrenExcluded;

            [SerializeField, HideInInspector]
            public List<string> SceneNames;

            [SerializeField, HideInInspector]
            public bool IsTheFirstScene;

            [SerializeField, HideInInspector]
            public List<bool> AreScenesCustom;

            [HideInInspector]
            public List<GameObject> VisualsList;

        }

        [System.Serializable]
        public struct ChildExcluded
        {
            public GameObject Child;

            public bool AlsoExcludeChildren;
        }

        /// <summary>
        /// A struct held in fields and changed in place through those fields, so every coroutine
        /// sees the same counters.
        /// </summary>
        public struct Token
        {
            public int ActualToken;

            public int ReservationToken;
        }
    }
}
