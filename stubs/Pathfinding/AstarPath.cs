// Stand-in for A* Pathfinding (namespace Pathfinding): AstarPath, Seeker, Path and the A* search, run on the engine loop's frames.
using System;
using System.Collections.Generic;
using Pathfinding;
using UnityEngine;

/// <summary>The pathfinding system: scans graphs, runs graph updates, work items and path requests in the frame after they are asked for.</summary>
public class AstarPath : MonoBehaviour
{
    public static AstarPath active;

    public AstarData data = new AstarData();

    public bool isScanning { get; private set; }

    /// <summary>True while work items wait to run.</summary>
    public bool IsAnyWorkItemInProgress => PathProcessor.WorkItemCount > 0;

    private void Awake()
    {
        active = this;
        PathProcessor.Hook();
    }

    private void OnDestroy()
    {
        if (active == this) active = null;
    }

    /// <summary>Rebuilds every graph now.</summary>
    public void Scan()
    {
        Scan(data.graphs);
    }

    public void Scan(NavGraph graphToScan)
    {
        if (graphToScan != null) Scan(new[] { graphToScan });
    }

    public void Scan(NavGraph[] graphsToScan)
    {
        isScanning = true;
        try
        {
            foreach (NavGraph g in graphsToScan)
            {
                if (g == null) continue;
                g.active = this;
                g.ScanInternal();
            }
        }
        finally
        {
            isScanning = false;
        }
    }

    /// <summary>Queues a walkability update of the nodes inside the bounds (applied on the next frame).</summary>
    public void UpdateGraphs(Bounds bounds)
    {
        PathProcessor.Hook();
        PathProcessor.GraphUpdates.Enqueue(bounds);
    }

    /// <summary>Queues a callback run on the next frame, when no path is being searched.</summary>
    public void AddWorkItem(Action callback)
    {
        if (callback == null) return;
        PathProcessor.Hook();
        PathProcessor.WorkItems.Enqueue(callback);
    }

    public NNInfo GetNearest(Vector3 position) => GetNearest(position, false, GraphMask.everything);

    internal NNInfo GetNearest(Vector3 position, bool walkableOnly, GraphMask mask)
    {
        GraphNode best = null;
        float bestDist = float.PositiveInfinity;
        foreach (NavGraph g in data.graphs)
        {
            if (g == null || !mask.Contains((int)g.graphIndex)) continue;
            GraphNode n = g.Nearest(position, walkableOnly);
            if (n == null) continue;
            Vector3 p = (Vector3)n.position;
            float d = (p - position).sqrMagnitude;
            if (d < bestDist)
            {
                bestDist = d;
                best = n;
            }
        }
        return new NNInfo(best, best != null ? (Vector3)best.position : position);
    }
}

namespace Pathfinding
{
    /// <summary>The graphs of the scene.</summary>
    public class AstarData
    {
        public NavGraph[] graphs = new NavGraph[0];

        /// <summary>Adds a new graph of the type (e.g. typeof(GridGraph)).</summary>
        public NavGraph AddGraph(Type type)
        {
            var graph = (NavGraph)Activator.CreateInstance(type);
            graph.graphIndex = (uint)graphs.Length;
            graph.name = type.Name;
            graph.active = AstarPath.active;
            var list = new List<NavGraph>(graphs) { graph };
            graphs = list.ToArray();
            return graph;
        }
    }

    public delegate void OnPathDelegate(Path p);

    /// <summary>Which graphs a search may use (bit i = graph i).</summary>
    [Serializable]
    public struct GraphMask
    {
        public int value;

        public GraphMask(int value) { this.value = value; }

        public static GraphMask everything => new GraphMask(-1);

        public bool Contains(int graphIndex) => ((value >> graphIndex) & 1) != 0;

        /// <summary>The mask of the graph with this name in the active AstarPath (empty if there is none).</summary>
        public static GraphMask FromGraphName(string graphName)
        {
            if (AstarPath.active != null)
                foreach (NavGraph g in AstarPath.active.data.graphs)
                    if (g != null && g.name == graphName) return new GraphMask(1 << (int)g.graphIndex);
            return new GraphMask(0);
        }
    }

    /// <summary>A path request and its result: the nodes and their positions, or an error.</summary>
    public class Path
    {
        public List<Vector3> vectorPath = new List<Vector3>();
        public List<GraphNode> path = new List<GraphNode>();
        public bool error;
        public string errorLog = "";
        public OnPathDelegate callback;

        internal bool done;
        internal bool canceled;

        internal void Fail(string message)
        {
            error = true;
            errorLog += message;
            vectorPath.Clear();
            path.Clear();
        }
    }

    public class ABPath : Path
    {
        public Vector3 startPoint;
        public Vector3 endPoint;
        internal GraphMask graphMask = GraphMask.everything;
        internal int traversableTags = -1;

        public static ABPath Construct(Vector3 start, Vector3 end, OnPathDelegate callback = null)
            => new ABPath { startPoint = start, endPoint = end, callback = callback };
    }

    /// <summary>Asks for paths for its object and calls back when one is found.</summary>
    public class Seeker : MonoBehaviour
    {
        public OnPathDelegate pathCallback;
        public GraphMask graphMask = GraphMask.everything;
        /// <summary>Bit i set: nodes with tag i may be crossed.</summary>
        public int traversableTags = -1;

        Path _current;
        OnPathDelegate _tmpCallback;

        public Path StartPath(Vector3 start, Vector3 end) => StartPath(start, end, null);

        /// <summary>Queues a search from start to end; the callback and pathCallback get the path on a later frame.</summary>
        public Path StartPath(Vector3 start, Vector3 end, OnPathDelegate callback)
        {
            if (_current != null && !_current.done) CancelCurrentPathRequest();
            ABPath p = ABPath.Construct(start, end, OnPathComplete);
            p.graphMask = graphMask;
            p.traversableTags = traversableTags;
            _tmpCallback = callback;
            _current = p;
            PathProcessor.Hook();
            PathProcessor.Requests.Enqueue(p);
            return p;
        }

        void OnPathComplete(Path p)
        {
            if (p != _current || this == null) return;
            OnPathDelegate tmp = _tmpCallback;
            _tmpCallback = null;
            tmp?.Invoke(p);
            pathCallback?.Invoke(p);
        }

        public bool IsDone() => _current == null || _current.done;

        public Path GetCurrentPath() => _current;

        /// <summary>Drops the pending request: it ends with an error and no callback.</summary>
        public void CancelCurrentPathRequest(bool pool = true)
        {
            if (_current == null || _current.done) return;
            _current.canceled = true;
            _current.Fail("Canceled by script (Seeker.CancelCurrentPathRequest)");
            _current.done = true;
        }
    }

    /// <summary>Runs the queued work items, graph updates and path searches in the loop's PostUpdate.</summary>
    internal static class PathProcessor
    {
        internal static readonly Queue<Action> WorkItems = new Queue<Action>();
        internal static readonly Queue<Bounds> GraphUpdates = new Queue<Bounds>();
        internal static readonly Queue<ABPath> Requests = new Queue<ABPath>();
        static bool s_RunningWorkItem;

        internal static int WorkItemCount => WorkItems.Count + (s_RunningWorkItem ? 1 : 0);

        internal static void Hook()
        {
            EngineLoop.PostUpdate -= Process;
            EngineLoop.PostUpdate += Process;
            EngineLoop.OnReset -= Clear;
            EngineLoop.OnReset += Clear;
        }

        static void Clear()
        {
            WorkItems.Clear();
            GraphUpdates.Clear();
            Requests.Clear();
            s_RunningWorkItem = false;
            AstarPath.active = null;
        }

        static void Process()
        {
            int n = WorkItems.Count;
            for (int i = 0; i < n && WorkItems.Count > 0; i++)
            {
                Action item = WorkItems.Dequeue();
                s_RunningWorkItem = true;
                try { item(); }
                catch (Exception e) { Debug.LogException(e); }
                finally { s_RunningWorkItem = false; }
            }

            while (GraphUpdates.Count > 0)
            {
                Bounds b = GraphUpdates.Dequeue();
                if (AstarPath.active == null) continue;
                foreach (NavGraph g in AstarPath.active.data.graphs) g?.UpdateArea(b);
            }

            n = Requests.Count;
            for (int i = 0; i < n && Requests.Count > 0; i++)
            {
                ABPath p = Requests.Dequeue();
                if (p.canceled) continue;
                Search(p);
                p.done = true;
                try { p.callback?.Invoke(p); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        static bool Traversable(ABPath p, GraphNode n) => n.Walkable && ((p.traversableTags >> (int)n.Tag) & 1) != 0;

        static float Cost(GraphNode a, GraphNode b)
        {
            Int3 d = new Int3(a.position.x - b.position.x, a.position.y - b.position.y, a.position.z - b.position.z);
            return (float)Math.Sqrt((double)d.x * d.x + (double)d.y * d.y + (double)d.z * d.z);
        }

        /// <summary>A* from the walkable node nearest the start to the one nearest the end.</summary>
        static void Search(ABPath p)
        {
            AstarPath astar = AstarPath.active;
            if (astar == null)
            {
                p.Fail("No AstarPath object in the scene");
                return;
            }
            GraphNode start = NearestTraversable(astar, p, p.startPoint);
            GraphNode end = NearestTraversable(astar, p, p.endPoint);
            if (start == null || end == null)
            {
                p.Fail("Could not find a walkable node close to the start or end point");
                return;
            }
            if (start.Graph != end.Graph)
            {
                p.Fail("The start and end nodes are in different graphs");
                return;
            }

            var open = new PriorityQueue<GraphNode, float>();
            var g = new Dictionary<GraphNode, float> { [start] = 0f };
            var parent = new Dictionary<GraphNode, GraphNode>();
            var closed = new HashSet<GraphNode>();
            var neighbours = new List<GraphNode>(8);
            open.Enqueue(start, Cost(start, end));
            bool found = false;
            while (open.Count > 0)
            {
                GraphNode current = open.Dequeue();
                if (!closed.Add(current)) continue;
                if (current == end)
                {
                    found = true;
                    break;
                }
                neighbours.Clear();
                current.GetNeighbours(neighbours);
                foreach (GraphNode nb in neighbours)
                {
                    if (closed.Contains(nb) || !Traversable(p, nb)) continue;
                    float cost = g[current] + Cost(current, nb);
                    if (g.TryGetValue(nb, out float old) && old <= cost) continue;
                    g[nb] = cost;
                    parent[nb] = current;
                    open.Enqueue(nb, cost + Cost(nb, end));
                }
            }
            if (!found)
            {
                p.Fail("No path to the end point: it is not reachable from the start point");
                return;
            }
            var nodes = new List<GraphNode>();
            for (GraphNode n = end; n != null; n = parent.TryGetValue(n, out GraphNode pn) ? pn : null) nodes.Add(n);
            nodes.Reverse();
            p.path = nodes;
            p.vectorPath = nodes.ConvertAll(n => (Vector3)n.position);
        }

        static GraphNode NearestTraversable(AstarPath astar, ABPath p, Vector3 point)
        {
            GraphNode best = null;
            float bestDist = float.PositiveInfinity;
            foreach (NavGraph graph in astar.data.graphs)
            {
                if (graph == null || !p.graphMask.Contains((int)graph.graphIndex)) continue;
                GraphNode direct = graph.Nearest(point, false);
                if (direct != null && Traversable(p, direct))
                {
                    float d = ((Vector3)direct.position - point).sqrMagnitude;
                    if (d < bestDist) { bestDist = d; best = direct; }
                    continue;
                }
                foreach (GraphNode n in graph.AllNodes)
                {
                    if (!Traversable(p, n)) continue;
                    float d = ((Vector3)n.position - point).sqrMagnitude;
                    if (d < bestDist) { bestDist = d; best = n; }
                }
            }
            return best;
        }
    }
}
