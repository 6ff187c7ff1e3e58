/*
 * Coordinates full rescans, per-graph rescans and bounded updates of the active A* Pathfinding
 * graphs, and keeps a set of grid nodes retagged as dark-light ground across those rebuilds.
 * Requests arrive as GameEvents and start coroutines that wait on each other. A full scan waits
 * for per-graph scans and updates to drain, a per-graph scan waits for updates, and an update
 * waits for per-graph scans. Per-graph scans and updates are ignored until one full scan has
 * finished, and also while a full scan is pending. After each pass the DarkLightNodeV2 helpers are
 * reset or reconciled, with tag changes queued as pathfinding work items.
 */
using Pathfinding;
using System.Collections;
using System.Collections.Generic;
using MoreMountains.Tools;
using UnityEngine;

namespace SelveRa.EvbeLia
{
    public class AstarGraphManager : MonoBehaviour, MMEventListener<GameEvents.UpdateAstarGraph>, MMEventListener<GameEvents.LoadGame>, 
        MMEventListener<GameEvents.UpdateAllAstarGraphs>, MMEventListener<GameEvents.ResetAstarGraphs>, 
        MMEventListener<GameEvents.SetAsDarkLightGridNode>, MMEventListener<GameEvents.RemoveAsDarkLightGridNode>, 
        MMEventListener<GameEvents.AstarIsScanning>
    {
        /// <summary>
        /// Maps a scene name to indexes into AstarPath.active.data.graphs; a LoadGame for that
        /// scene rescans only those graphs.
        /// </summary>
        [System.Serializable]
        public struct SceneGraphs
        {
            [HideInInspector] public string SceneName;
            [HideInInspector] public bool IsCustomScene;
            [HideInInspector] public List<int> Graphs;
        }

        /// <summary>
        /// Serialized but hidden from the default inspector; ScenesGraphs hands out this same list.
        /// </summary>
        [SerializeField]
        [HideInInspector]
        private List<SceneGraphs> _scenesGraphs = new List<SceneGraphs>();

        public List<AstarGraphManager.SceneGraphs> ScenesGraphs { get { return _scenesGraphs; } }

        /// <summary>
        /// True from the start of a full-scan coroutine, delay included, until its node reset ends.
        /// While true, it blocks ScanGraph and UpdateGraph.
        /// </summary>
        private bool _scanningAllGraphs;
        /// <summary>
        /// Graphs whose per-graph scan has passed its delay and not yet finished.
        /// </summary>
        private List<NavGraph> _scanningGraphs;
        /// <summary>
        /// Number of UpdateGraphAsync coroutines between their UpdateGraphs call and the end of
        /// their tag reconcile.
        /// </summary>
        private int _updatingGraphs;
        /// <summary>
        /// False until a full scan completes, and false again after ResetAstarGraphs. Per-graph
        /// scans and updates do nothing while it is false.
        /// </summary>
        private bool _firstCompleteScan;

        /// <summary>
        /// One DarkLightNodeV2 helper per retagged grid node, created lazily. The helper holds the
        /// node's OriginalTag and the supports that keep the node dark.
        /// </summary>
        private Dictionary<GridNode, DarkLightNodeV2> _customGridNodes;

        /// <summary>
        /// Flag that each coroutine waits on before touching _customGridNodes and holds for the
        /// length of its pass.
        /// </summary>
        private bool _lockCustomGridNodes;

        private WaitForEndOfFrame _waitForEndOfFrame = new WaitForEndOfFrame();

        private const float _DELAY_ON_LOAD = 1f;

        private void Awake()
        {
            _scanningAllGraphs = false;
            _scanningGraphs = new List<NavGraph>();
            _updatingGraphs = 0;
            _firstCompleteScan = false;
            _lockCustomGridNodes = false;
        }

        private new void OnEnable()
        {
            this.MMEventStartListening<GameEvents.UpdateAstarGraph>();
            this.MMEventStartListening<GameEvents.UpdateAllAstarGraphs>();
            this.MMEventStartListening<GameEvents.LoadGame>();
            this.MMEventStartListening<GameEvents.ResetAstarGraphs>();
            this.MMEventStartListening<GameEvents.SetAsDarkLightGridNode>();
            this.MMEventStartListening<GameEvents.RemoveAsDarkLightGridNode>();
            this.MMEventStartListening<GameEvents.AstarIsScanning>();
        }

        private new void OnDisable()
        {
            this.MMEventStopListening<GameEvents.UpdateAstarGraph>();
            this.MMEventStopListening<GameEvents.UpdateAllAstarGraphs>();
            this.MMEventStopListening<GameEvents.LoadGame>();
            this.MMEventStopListening<GameEvents.ResetAstarGraphs>();
            this.MMEventStopListening<GameEvents.SetAsDarkLightGridNode>();
            this.MMEventStopListening<GameEvents.RemoveAsDarkLightGridNode>();
            this.MMEventStopListening<GameEvents.AstarIsScanning>();
        }

        //GET EVENTS 
        public void OnMMEvent(GameEvents.UpdateAstarGraph eventType)
        {
            UpdateGraph(eventType.ObjectBounds);
        }

        /// <summary>
        /// An empty PathScene triggers a full scan. Otherwise the graph indexes from every entry
        /// whose SceneName matches are merged without duplicates, so entries [0, 2] and [2, 3] give
        /// scans of graphs 0, 2 and 3, each through ScanGraph with the one-second delay.
        /// </summary>
        public void OnMMEvent(GameEvents.LoadGame eventType)
        {
            if (eventType.PathScene == "")
            {
                ScanAllGraphs(_DELAY_ON_LOAD);
            }
            else
            {
                List<int> graphsToScan = new List<int>();

                foreach (SceneGraphs sceneGraph in _scenesGraphs)
                {
                    foreach (int graph in sceneGraph.Graphs)
                    {
                        if (sceneGraph.SceneName == eventType.PathScene && !graphsToScan.Contains(graph))
                        {
                            graphsToScan.Add(graph);
                        }
                    }
                }

                foreach (int graph in graphsToScan)
                {
                    ScanGraph(AstarPath.active.data.graphs[graph], _DELAY_ON_LOAD);
                }
            }
        }

        public void OnMMEvent(GameEvents.UpdateAllAstarGraphs eventType)
        {
            ScanAllGraphs(_DELAY_ON_LOAD);
        }

        /// <summary>
        /// Clears the first-scan flag, so later per-graph scans and updates are ignored until a
        /// full scan completes, and discards every dark-light helper.
        /// </summary>
        public void OnMMEvent(GameEvents.ResetAstarGraphs eventType)
        {
            _firstCompleteScan = false;
            ResetDarkLightNodes();
        }

        public void OnMMEvent(GameEvents.SetAsDarkLightGridNode eventType)
        {
            SetAsDarkLightNode(eventType.NewDarkLightNode);
        }

        public void OnMMEvent(GameEvents.RemoveAsDarkLightGridNode eventType)
        {
            RemoveAsDarkLightNode(eventType.OldDarkLightNode, eventType.Instantly);
        }

        /// <summary>
        /// Reports busy through the event's IsScanning callback if any scan, update or A* work item
        /// is in progress.
        /// </summary>
        public void OnMMEvent(GameEvents.AstarIsScanning eventType)
        {
            eventType.IsScanning(IsScanning() || IsUpdatingGraphs() || _scanningAllGraphs || AstarPath.active.isScanning || AstarPath.active.IsAnyWorkItemInProgress);
        }

        public void ScanAllGraphs(float delay)
        {
            StartCoroutine(ScanAllGraphsAsync(delay));
        }

        /// <summary>
        /// The flag is raised before the delay, so requests that arrive during the delay are
        /// rejected. Polling each frame until per-graph scans and updates have drained keeps the
        /// full scan from overlapping them. Afterwards every dark-light helper is discarded and the
        /// first-scan flag is set, which lets per-graph scans and updates through.
        /// </summary>
        private IEnumerator ScanAllGraphsAsync(float delay)
        {
            _scanningAllGraphs = true;

            if (delay > 0)
            {
                yield return new WaitForSeconds(delay);
            }

            while (_scanningGraphs.Count > 0 || _updatingGraphs > 0)
            {
                yield return null;
            }

            AstarPath.active.Scan();

            Debug.Log("Scanned all graphs");

            while (_lockCustomGridNodes)
            {
                yield return _waitForEndOfFrame;
            }

            _lockCustomGridNodes = true;
            ResetDarkLightNodes();
            _lockCustomGridNodes = false;

            _scanningAllGraphs = false;
            _firstCompleteScan = true;

            yield return null;
        }

        public void ScanGraph(NavGraph navGraph, float delay)
        {
            // Rejected while a full scan is pending, before the first full scan, or while this
            // graph is already in the scanning list.
            if(_scanningAllGraphs || _scanningGraphs.Contains(navGraph) || !_firstCompleteScan)
            {
                return;
            }

            StartCoroutine(ScanGraphAsync(navGraph, delay));
        }

        /// <summary>
        /// The graph joins _scanningGraphs only after the delay, so IsScanning does not report it
        /// during the delay. Waiting on _updatingGraphs keeps Scan from running while an update is
        /// being reconciled. Afterwards only helpers whose grid node belongs to this graph are
        /// discarded.
        /// </summary>
        private IEnumerator ScanGraphAsync(NavGraph navGraph, float delay)
        {
            if (delay > 0)
            {
                yield return new WaitForSeconds(delay);
            }

            _scanningGraphs.Add(navGraph);

            while (_updatingGraphs > 0)
            {
                yield return _waitForEndOfFrame;
            }

            AstarPath.active.Scan(navGraph);

            Debug.Log("Scanned a graph");

            _scanningGraphs.Remove(navGraph);

            while (_lockCustomGridNodes)
            {
                yield return _waitForEndOfFrame;
            }

            _lockCustomGridNodes = true;
            ResetDarkLightNodes(navGraph);
            _lockCustomGridNodes = false;

            yield return null;
        }

        public bool IsScanning()
        {
            return _scanningGraphs.Count > 0;
        }

        public bool IsScanning(NavGraph graph)
        {
            return _scanningGraphs.Contains(graph);
        }

        public bool IsScanning(string graphName)
        {
            foreach (NavGraph graph in _scanningGraphs)
            {
                if (graph.name.Equals(graphName))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Same gate as ScanGraph without the per-graph check. Each accepted call runs its own
        /// coroutine, so several updates can overlap.
        /// </summary>
        public void UpdateGraph(Bounds bounds)
        {
            if(_scanningAllGraphs || !_firstCompleteScan)
            {
                return;
            }

            StartCoroutine(UpdateGraphAsync(bounds));
        }

        public bool IsUpdatingGraphs()
        {
            return _updatingGraphs > 0;
        }

        /// <summary>
        /// Waits for per-graph scans, then counts itself in _updatingGraphs so that scans wait for
        /// it. After UpdateGraphs it lets three frame ends pass, reconciles the tags, and then
        /// releases the counter.
        /// </summary>
        private IEnumerator UpdateGraphAsync(Bounds bounds)
        {
            while (_scanningGraphs.Count > 0)
            {
                yield return _waitForEndOfFrame;
            }

            _updatingGraphs++;

            AstarPath.active.UpdateGraphs(bounds);

            yield return _waitForEndOfFrame;
            yield return _waitForEndOfFrame;
            yield return _waitForEndOfFrame;

            while (_lockCustomGridNodes)
            {
                yield return _waitForEndOfFrame;
            }

            _lockCustomGridNodes = true;
            UpdateDarkLightNodes();
            _lockCustomGridNodes = false;

            _updatingGraphs--;

            yield return null;
        }

        /// <summary>
        /// The first support on a grid node takes a pooled DarkLightNodeV2 from LevelManager and
        /// starts it with that node; later supports are added to the same helper. The tag change is
        /// queued as a work item, and only when the node does not already carry the dark-light
        /// ground tag.
        /// </summary>
        private void SetAsDarkLightNode(DarkLightNodeSupport newDarkLightNode)
        {
            if (_customGridNodes == null)
            {
                _customGridNodes = new Dictionary<GridNode, DarkLightNodeV2>();
            }

            if (_customGridNodes.ContainsKey(newDarkLightNode.GridNode))
            {
                _customGridNodes[newDarkLightNode.GridNode].AddNewDarkLightNode(newDarkLightNode);
            }
            else
            {
                _customGridNodes.Add(newDarkLightNode.GridNode, LevelManager.Instance.RequestObject(PooledTypes.Types.DarkLightNode, transform, true).GetComponent<DarkLightNodeV2>());
                _customGridNodes[newDarkLightNode.GridNode].StartNode(newDarkLightNode.GridNode, newDarkLightNode);
                _customGridNodes[newDarkLightNode.GridNode].AddNewDarkLightNode(newDarkLightNode);
            }

            if(newDarkLightNode.GridNode.Tag != GameLayersAndTags.AS_T_DARK_LIGHT_GROUND)
            {
                AstarPath.active.AddWorkItem(delegate
                {
                    newDarkLightNode.GridNode.Tag = GameLayersAndTags.AS_T_DARK_LIGHT_GROUND;
                });
            }
        }

        /// <summary>
        /// When the helper's RemoveDarkLightNode returns false, the stored OriginalTag is queued
        /// back onto the grid node and the entry is dropped. The tag is read into a local first
        /// because the entry is removed before the work item runs.
        /// </summary>
        private void RemoveAsDarkLightNode(DarkLightNodeSupport oldDarkLightNode, bool instantly)
        {
            if (_customGridNodes != null && _customGridNodes.ContainsKey(oldDarkLightNode.GridNode))
            {
                if (!_customGridNodes[oldDarkLightNode.GridNode].RemoveDarkLightNode(oldDarkLightNode, instantly))
                {
                    int tag = _customGridNodes[oldDarkLightNode.GridNode].OriginalTag;
                    AstarPath.active.AddWorkItem(delegate
                    {
                        oldDarkLightNode.GridNode.Tag = (uint)tag;
                    });

                    _customGridNodes.Remove(oldDarkLightNode.GridNode);
                }
            }
        }

        /// <summary>
        /// Runs after a bounded update, which can overwrite tags. A node that still has supports
        /// but lost the dark-light tag has its new tag recorded as OriginalTag and the dark-light
        /// tag queued again. A node with no supports gets its original tag back if it still carries
        /// the dark-light one, and is then removed. Removals are collected first because the
        /// dictionary cannot change while it is being enumerated.
        /// </summary>
        private void UpdateDarkLightNodes()
        {
            if (_customGridNodes == null)
            {
                _customGridNodes = new Dictionary<GridNode, DarkLightNodeV2>();
            }
            else
            {
                List<GridNode> nodesToDelete = new List<GridNode>();

                foreach (GridNode gridNode in _customGridNodes.Keys)
                {
                    if (_customGridNodes[gridNode].GetDarkLightNodeNumber() > 0 && gridNode.Tag != GameLayersAndTags.AS_T_DARK_LIGHT_GROUND)
                    {
                        if(_customGridNodes[gridNode].OriginalTag != (int)gridNode.Tag)
                        {
                            _customGridNodes[gridNode].UpdateOriginalTag((int)gridNode.Tag);
                        }

                        // Copied into a local that the queued delegate captures.
                        GridNode gN = gridNode;

                        AstarPath.active.AddWorkItem(delegate
                        {
                            gN.Tag = GameLayersAndTags.AS_T_DARK_LIGHT_GROUND;
                        });
                    }
                    else if (_customGridNodes[gridNode].GetDarkLightNodeNumber() == 0)
                    {
                        if(gridNode.Tag == GameLayersAndTags.AS_T_DARK_LIGHT_GROUND)
                        {
                            GridNode gN = gridNode;
                            int tag = _customGridNodes[gridNode].OriginalTag;

                            AstarPath.active.AddWorkItem(delegate
                            {
                                gN.Tag = (uint)tag;
                            });
                        }

                        nodesToDelete.Add(gridNode);
                    }
                }

                foreach (GridNode gridNode in nodesToDelete)
                {
                    _customGridNodes.Remove(gridNode);
                }
            }
        }

        /// <summary>
        /// With no graph, every helper is killed and the dictionary cleared; with a graph, only
        /// helpers whose grid node belongs to it are killed and removed. No tag changes are queued
        /// here.
        /// </summary>
        private void ResetDarkLightNodes(NavGraph graph = null)
        {
            if (_customGridNodes == null)
            {
                _customGridNodes = new Dictionary<GridNode, DarkLightNodeV2>();
            }

            if (graph == null)
            {
                foreach(GridNode gridNode in _customGridNodes.Keys)
                {
                    _customGridNodes[gridNode].KillNode(true);
                }

                _customGridNodes.Clear();
            }
            else
            {
                List<GridNode> nodesToDelete = new List<GridNode>();

                foreach (GridNode gridNode in _customGridNodes.Keys)
                {
                    if (gridNode.Graph.Equals(graph))
                    {
                        nodesToDelete.Add(gridNode);
                    }
                }

                foreach (GridNode gridNode in nodesToDelete)
                {
                    _customGridNodes[gridNode].KillNode(true);

                    _customGridNodes.Remove(gridNode);
                }
            }
        }
    }
}
