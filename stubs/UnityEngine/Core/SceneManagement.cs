// Stand-in for UnityEngine.SceneManagement (engine core): Scene, SceneManager, LoadSceneMode, UnloadSceneOptions.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// Scenes are records with handles. LoadSceneAsync creates the record at once, but
    /// ProcessOperations only loads it at the start of a later frame and only once
    /// allowSceneActivation is true. Loading runs the builder registered for the scene's name, with
    /// new objects going to that scene, then updates the active scene and raises sceneLoaded;
    /// Single mode first unloads every other loaded scene. Unloading destroys the scene's root
    /// objects, completes its pending loads and raises sceneUnloaded only if the scene was loaded.
    /// Handle -1 is the DontDestroyOnLoad scene, which never unloads.
    /// </summary>
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    [Flags]
    public enum UnloadSceneOptions { None = 0, UnloadAllEmbeddedSceneObjects = 1 }

    public struct Scene : IEquatable<Scene>
    {
        readonly int m_Handle;

        internal Scene(int handle) { m_Handle = handle; }

        internal SceneManager.SceneData Data => SceneManager.GetData(m_Handle);
        SceneManager.SceneData Known => SceneManager.GetKnownData(m_Handle);

        public int handle => m_Handle;
        public string name => Known?.Name;
        public string path => Known?.Path;
        public bool isLoaded => Data != null && Data.IsLoaded;

        public bool IsValid() => Data != null;

        public GameObject[] GetRootGameObjects()
        {
            var list = new List<GameObject>();
            GetRootGameObjects(list);
            return list.ToArray();
        }

        public void GetRootGameObjects(List<GameObject> rootGameObjects)
        {
            rootGameObjects.Clear();
            if (Data == null) return;
            foreach (GameObject go in EngineLoop.AllGameObjects())
                if (go.transform.m_Parent == null && go.m_SceneHandle == m_Handle) rootGameObjects.Add(go);
        }

        public bool Equals(Scene other) => m_Handle == other.m_Handle;
        public override bool Equals(object obj) => obj is Scene s && Equals(s);
        public override int GetHashCode() => m_Handle;
        public static bool operator ==(Scene a, Scene b) => a.m_Handle == b.m_Handle;
        public static bool operator !=(Scene a, Scene b) => a.m_Handle != b.m_Handle;
        public override string ToString() => name ?? "";
    }

    public static class SceneManager
    {
        internal sealed class SceneData
        {
            public int Handle;
            public string Name;
            public string Path;
            public int BuildIndex;
            public bool IsLoaded;
        }

        sealed class Operation
        {
            public AsyncOperation Op;
            public bool Load;
            public string Name;
            public LoadSceneMode Mode;
            public int Handle;
            public int RequestFrame;
        }

        /// <summary>Scene names in build order (buildIndex, LoadScene(int), sceneCountInBuildSettings). Host/tests set it.</summary>
        public static readonly List<string> BuildScenes = new List<string>();
        /// <summary>Folder part of the scene paths ("Assets/Scenes/Name.unity").</summary>
        public static string ScenePathPrefix = "Assets/Scenes/";

        static readonly List<SceneData> s_Scenes = new List<SceneData>();
        static readonly Dictionary<string, Action<Scene>> s_Builders = new Dictionary<string, Action<Scene>>();
        static readonly List<Operation> s_Ops = new List<Operation>();
        static readonly SceneData s_DontDestroy = new SceneData { Handle = -1, Name = "DontDestroyOnLoad", Path = "", BuildIndex = -1, IsLoaded = true };
        static int s_NextHandle;
        static int s_Active;
        static int s_Building;   // scene being built (new objects go there), 0 when none

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;
        public static event Action<Scene, Scene> activeSceneChanged;

        static SceneManager() { ResetScenes(); }

        /// <summary>Host API: `build` is called each time the scene `name` loads, to create its objects.</summary>
        public static void RegisterSceneBuilder(string name, Action<Scene> build)
        {
            if (build == null) s_Builders.Remove(name);
            else s_Builders[name] = build;
        }

        internal static int ActiveHandleForNewObjects => s_Building != 0 ? s_Building : s_Active;

        static readonly Dictionary<int, SceneData> s_Known = new Dictionary<int, SceneData>();

        // Any scene ever made (names stay readable after unload).
        internal static SceneData GetKnownData(int handle)
        {
            if (handle == -1) return s_DontDestroy;
            return s_Known.TryGetValue(handle, out SceneData d) ? d : null;
        }

        internal static SceneData GetData(int handle)
        {
            if (handle == -1) return s_DontDestroy;
            foreach (SceneData d in s_Scenes) if (d.Handle == handle) return d;
            return null;
        }

        internal static void ResetScenes()
        {
            s_Scenes.Clear();
            s_Known.Clear();
            s_Ops.Clear();
            s_Builders.Clear();
            s_Building = 0;
            SceneData first = NewScene("Untitled");
            first.IsLoaded = true;
            s_Active = first.Handle;
        }

        static SceneData NewScene(string name)
        {
            var d = new SceneData
            {
                Handle = ++s_NextHandle,
                Name = name,
                Path = ScenePathPrefix + name + ".unity",
                BuildIndex = BuildScenes.IndexOf(name),
            };
            s_Scenes.Add(d);
            s_Known[d.Handle] = d;
            return d;
        }

        internal static void MoveToDontDestroyOnLoad(GameObject go) { go.m_SceneHandle = -1; }

        // ---- queries ----
        public static int sceneCount => s_Scenes.Count;

        public static Scene GetActiveScene() => new Scene(s_Active);

        public static Scene GetSceneAt(int index)
        {
            if (index < 0 || index >= s_Scenes.Count) throw new ArgumentException("Invalid scene index " + index);
            return new Scene(s_Scenes[index].Handle);
        }

        public static Scene GetSceneByName(string name)
        {
            foreach (SceneData d in s_Scenes) if (d.Name == name || d.Path == name) return new Scene(d.Handle);
            return default;
        }

        public static Scene GetSceneByPath(string scenePath)
        {
            foreach (SceneData d in s_Scenes) if (d.Path == scenePath) return new Scene(d.Handle);
            return default;
        }

        // ---- loading ----

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            // Any name is accepted, and a name with no builder loads as an empty scene; Unity logs
            // an error and returns null for a scene it cannot load.
            string name = sceneName;
            if (name != null && name.EndsWith(".unity"))
                name = System.IO.Path.GetFileNameWithoutExtension(name);
            SceneData d = NewScene(name);
            var op = new AsyncOperation();
            s_Ops.Add(new Operation { Op = op, Load = true, Name = name, Mode = mode, Handle = d.Handle, RequestFrame = Time.frameCount });
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName, UnloadSceneOptions options) => UnloadSceneAsync(GetSceneByName(sceneName), options);

        public static AsyncOperation UnloadSceneAsync(Scene scene, UnloadSceneOptions options)
        {
            var op = new AsyncOperation();
            SceneData d = GetData(scene.handle);
            if (d == null || d == s_DontDestroy)
            {
                Debug.LogWarning("UnloadSceneAsync: scene is not valid");
                op.Complete();
                return op;
            }
            s_Ops.Add(new Operation { Op = op, Load = false, Name = d.Name, Handle = d.Handle, RequestFrame = Time.frameCount });
            return op;
        }

        // Called at the start of each frame: operations requested in an earlier frame complete now.
        internal static void ProcessOperations()
        {
            if (s_Ops.Count == 0) return;
            foreach (Operation o in s_Ops.ToArray())
            {
                if (o.RequestFrame >= Time.frameCount) continue;
                if (o.Load && !o.Op.allowSceneActivation) continue;
                s_Ops.Remove(o);
                if (o.Load) DoLoad(o);
                else DoUnload(o.Handle);
                o.Op.Complete();
            }
        }

        static void DoLoad(Operation o)
        {
            SceneData d = GetData(o.Handle);
            if (d == null) return;
            if (o.Mode == LoadSceneMode.Single)
                foreach (SceneData other in s_Scenes.ToArray())
                    if (other != d && other.IsLoaded) DoUnload(other.Handle);
            int prevBuilding = s_Building;
            s_Building = d.Handle;
            d.IsLoaded = true;
            try
            {
                if (s_Builders.TryGetValue(d.Name, out Action<Scene> build))
                {
                    try { build(new Scene(d.Handle)); }
                    catch (Exception e) { Debug.LogException(e); }
                }
            }
            finally { s_Building = prevBuilding; }
            Scene scene = new Scene(d.Handle);
            if (o.Mode == LoadSceneMode.Single || GetData(s_Active) == null)
            {
                Scene old = new Scene(s_Active);
                s_Active = d.Handle;
                RaiseActiveChanged(old, scene);
            }
            Action<Scene, LoadSceneMode> h = sceneLoaded;
            if (h != null)
                foreach (Action<Scene, LoadSceneMode> x in h.GetInvocationList())
                {
                    try { x(scene, o.Mode); }
                    catch (Exception e) { Debug.LogException(e); }
                }
        }

        static void DoUnload(int handle)
        {
            SceneData d = GetData(handle);
            if (d == null || d == s_DontDestroy) return;
            foreach (GameObject go in new Scene(handle).GetRootGameObjects()) EngineLoop.DestroyNow(go);
            s_Scenes.Remove(d);
            bool wasLoaded = d.IsLoaded;
            d.IsLoaded = false;
            foreach (Operation pending in s_Ops.ToArray())
                if (pending.Handle == handle && pending.Load) { s_Ops.Remove(pending); pending.Op.Complete(); }
            // Unloading the last loaded scene leaves the active handle at 0 and raises no
            // activeSceneChanged event, whereas Unity refuses to unload the last loaded scene.
            if (s_Active == handle)
            {
                Scene old = new Scene(handle);
                SceneData next = s_Scenes.Find(s => s.IsLoaded);
                s_Active = next != null ? next.Handle : 0;
                if (next != null) RaiseActiveChanged(old, new Scene(next.Handle));
            }
            if (!wasLoaded) return;
            Action<Scene> h = sceneUnloaded;
            if (h != null)
                foreach (Action<Scene> x in h.GetInvocationList())
                {
                    try { x(new Scene(handle)); }
                    catch (Exception e) { Debug.LogException(e); }
                }
        }

        static void RaiseActiveChanged(Scene old, Scene now)
        {
            Action<Scene, Scene> h = activeSceneChanged;
            if (h == null) return;
            foreach (Action<Scene, Scene> x in h.GetInvocationList())
            {
                try { x(old, now); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }
}
