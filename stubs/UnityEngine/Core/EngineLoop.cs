// Stand-in for UnityEngine (engine core): the player loop the engine runs (host API: EngineLoop.RunFrame, events, Reset).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineLoop
    {
        /// <summary>The frame step: every RunFrame advances unscaled time by this much.</summary>
        public const float FrameStep = 1f / 60f;

        /// <summary>Each frame, before FixedUpdate/Update (input devices and actions refresh).</summary>
        public static event Action EarlyUpdate;
        /// <summary>Each fixed step, after the scripts' FixedUpdate (physics integration and its messages).</summary>
        public static event Action PhysicsStep;
        /// <summary>Each frame after Update and coroutines, before LateUpdate (tweens, animation tracks, directors...).</summary>
        public static event Action PostUpdate;
        /// <summary>Raised by Reset after everything was destroyed, so stand-ins can drop their own state.</summary>
        public static event Action OnReset;

        static readonly List<GameObject> s_GameObjects = new List<GameObject>();
        static readonly List<Component> s_Components = new List<Component>();
        static readonly List<Component> s_PendingStart = new List<Component>();
        static readonly List<Object> s_PendingDestroy = new List<Object>();
        static readonly List<(Object obj, float time)> s_DelayedDestroy = new List<(Object, float)>();
        static bool s_ComponentsDirty;

        // ---------------------------------------------------------------- frame
        public static void RunFrame()
        {
            Time.BeginFrame(FrameStep);
            SceneManager.ProcessOperations();
            Raise(EarlyUpdate, "EarlyUpdate");
            RunPendingStarts();

            while (Time.NextFixedStep())
            {
                Broadcast("FixedUpdate");
                Raise(PhysicsStep, "PhysicsStep");
                CoroutineRunner.StepFixed();
                Time.EndFixedStep();
            }

            RunPendingStarts();
            Broadcast("Update");
            CoroutineRunner.StepUpdate();
            Raise(PostUpdate, "PostUpdate");
            Broadcast("LateUpdate");
            // This stub calls OnGUI once per frame with no GUI event, unlike Unity, which can call
            // it several times a frame, such as for layout, repaint and input events.
            Broadcast("OnGUI");
            RunDestroys();
            CoroutineRunner.StepEndOfFrame();
            Screen.ApplyRequestedMode();
            CompactComponents();
        }

        static void Raise(Action a, string what)
        {
            if (a == null) return;
            foreach (Action d in a.GetInvocationList())
            {
                try { d(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        /// <summary>Calls the (private) method `method` on every enabled MonoBehaviour of go, with arg when it takes one.</summary>
        public static void SendMessageTo(GameObject go, string method, object arg)
        {
            SendMessageInternal(go, method, arg, true);
        }

        internal static bool SendMessageInternal(GameObject go, string method, object arg, bool onlyEnabled)
        {
            if (Object.IsNull(go)) return false;
            bool any = false;
            Type argType = arg?.GetType();
            foreach (Component c in go.m_Components.ToArray())
            {
                if (c.m_Destroyed || !(c is MonoBehaviour mb)) continue;
                if (onlyEnabled && !mb.m_Enabled) continue;
                MethodInfo m = FindMethod(c.GetType(), method, argType, true);
                if (m == null) continue;
                any = true;
                Call(c, m, m.GetParameters().Length == 0 ? null : new[] { arg });
            }
            return any;
        }

        // Sends an application message (OnApplicationFocus(bool), OnApplicationQuit) to every running MonoBehaviour.
        internal static void SendToAll(string method, object arg)
        {
            foreach (Component c in s_Components.ToArray())
            {
                if (c.m_Destroyed || !c.m_Running || !(c is MonoBehaviour)) continue;
                MethodInfo m = FindMethod(c.GetType(), method, arg?.GetType(), arg != null);
                if (m != null) Call(c, m, m.GetParameters().Length == 0 ? null : new[] { arg });
            }
        }

        /// <summary>Destroys everything and resets time, scenes, coroutines and logs (tests call it between tests).</summary>
        public static void Reset()
        {
            foreach (GameObject go in s_GameObjects.ToArray())
                if (!go.m_Destroyed && go.transform != null && go.transform.m_Parent == null) DestroyNow(go);
            foreach (GameObject go in s_GameObjects.ToArray()) if (!go.m_Destroyed) DestroyNow(go);
            foreach (Object a in Object.LiveAssets()) a.m_Destroyed = true;
            Object.ClearAssets();
            s_GameObjects.Clear();
            s_Components.Clear();
            s_ByType.Clear();
            s_Version++;
            s_PendingStart.Clear();
            s_PendingDestroy.Clear();
            s_DelayedDestroy.Clear();
            CoroutineRunner.Clear();
            Time.ResetTime();
            SceneManager.ResetScenes();
            Application.ResetState();
            Debug.Logs.Clear();
            Raise(OnReset, "OnReset");
        }

        // ---------------------------------------------------------------- registry
        internal static void RegisterGameObject(GameObject go)
        {
            if (go.m_Live) return;
            go.m_Live = true;
            s_GameObjects.Add(go);
            foreach (Component c in go.m_Components) RegisterComponent(c);
        }

        static void RegisterComponent(Component c)
        {
            s_Components.Add(c);
            s_Version++;
        }

        internal static IEnumerable<GameObject> AllGameObjects()
        {
            foreach (GameObject go in s_GameObjects.ToArray())
                if (!go.m_Destroyed) yield return go;
        }

        internal static IEnumerable<Object> EnumerateObjects(Type type, bool includeInactive, bool includeAssets)
        {
            if (type == typeof(GameObject) || type == typeof(Object))
                foreach (GameObject go in s_GameObjects.ToArray())
                    if (!go.m_Destroyed && (includeInactive || go.activeInHierarchy)) yield return go;
            if (type != typeof(GameObject))
            {
                foreach (Component c in ComponentsOfType(type))
                    if (!c.m_Destroyed && c.m_GameObject != null && c.m_GameObject.m_Live
                        && (includeInactive || c.m_GameObject.activeInHierarchy)) yield return c;
                if (includeAssets || typeof(ScriptableObject).IsAssignableFrom(type))
                    foreach (Object a in Object.LiveAssets())
                        if (type.IsInstanceOfType(a)) yield return a;
            }
        }

        // Components by type, rebuilt when components were added or destroyed (physics queries ask often).
        static int s_Version;
        static readonly Dictionary<Type, (int version, Component[] list)> s_ByType = new Dictionary<Type, (int, Component[])>();

        static Component[] ComponentsOfType(Type type)
        {
            if (s_ByType.TryGetValue(type, out var e) && e.version == s_Version) return e.list;
            var list = new List<Component>();
            foreach (Component c in s_Components)
                if (!c.m_Destroyed && type.IsInstanceOfType(c)) list.Add(c);
            Component[] arr = list.ToArray();
            s_ByType[type] = (s_Version, arr);
            return arr;
        }

        static void CompactComponents()
        {
            if (!s_ComponentsDirty) return;
            s_ComponentsDirty = false;
            s_Components.RemoveAll(c => c.m_Destroyed);
            s_GameObjects.RemoveAll(g => g.m_Destroyed);
        }

        // ---------------------------------------------------------------- lifecycle
        internal static void ComponentAdded(Component c)
        {
            GameObject go = c.m_GameObject;
            if (!go.m_Live) return;
            RegisterComponent(c);
            if (go.activeInHierarchy) Activate(c);
        }

        static void Activate(Component c)
        {
            GameObject go = c.m_GameObject;
            if (c.m_Destroyed || !go.activeInHierarchy) return;
            if (!c.m_Awoken)
            {
                c.m_Awoken = true;
                CallMessage(c, "Awake");
            }
            if (c.m_Destroyed || !go.activeInHierarchy) return;
            if (c.EngineEnabled && !c.m_Running)
            {
                c.m_Running = true;
                CallMessage(c, "OnEnable");
                if (!c.m_Started && !s_PendingStart.Contains(c)) s_PendingStart.Add(c);
            }
        }

        static void Deactivate(Component c)
        {
            if (c.m_Running)
            {
                c.m_Running = false;
                c.OnEngineDisabling();
                CallMessage(c, "OnDisable");
            }
        }

        internal static void HierarchyActiveChanged(GameObject go, bool active)
        {
            if (!go.m_Live) return;
            if (active) ActivateTree(go);
            else DeactivateTree(go);
        }

        internal static void ActivateTree(GameObject go)
        {
            if (go.m_Destroyed || !go.activeInHierarchy) return;
            foreach (Component c in go.m_Components.ToArray()) Activate(c);
            foreach (Transform t in go.m_Transform.m_Children.ToArray())
                if (t.gameObject.m_ActiveSelf) ActivateTree(t.gameObject);
        }

        static void DeactivateTree(GameObject go)
        {
            if (go.m_Destroyed) return;
            foreach (Component c in go.m_Components.ToArray())
            {
                Deactivate(c);
                if (c is MonoBehaviour mb) mb.StopAllCoroutines();
            }
            foreach (Transform t in go.m_Transform.m_Children.ToArray())
                if (t.gameObject.m_ActiveSelf) DeactivateTree(t.gameObject);
        }

        internal static void BehaviourEnabledChanged(Behaviour b)
        {
            GameObject go = b.m_GameObject;
            if (!go.m_Live || !go.activeInHierarchy) return;
            if (b.m_Enabled) Activate(b);
            else Deactivate(b);
        }

        static void RunPendingStarts()
        {
            if (s_PendingStart.Count == 0) return;
            Component[] list = s_PendingStart.ToArray();
            s_PendingStart.Clear();
            foreach (Component c in list)
            {
                if (c.m_Destroyed || c.m_Started) continue;
                // As in the engine, an object destroyed before its Start (e.g. in Awake) gets no Start.
                if (c.m_DestroyPending || c.m_GameObject.m_DestroyPending) continue;
                if (!c.m_Running) continue; // started when enabled again
                c.m_Started = true;
                object r = CallMessage(c, "Start");
                if (r is IEnumerator routine && c is MonoBehaviour mb && !mb.m_Destroyed && mb.m_GameObject.activeInHierarchy)
                    CoroutineRunner.Start(mb, routine);
            }
        }

        static void Broadcast(string message)
        {
            CompactComponents();
            Component[] list = s_Components.ToArray();
            foreach (Component c in list)
            {
                if (!c.m_Running || !c.m_Started || c.m_Destroyed) continue;
                MethodInfo m = FindMethod(c.GetType(), message, null, false);
                if (m == null) continue;
                if (!c.m_GameObject.activeInHierarchy) continue;
                Call(c, m, null);
            }
        }

        static object CallMessage(Component c, string message)
        {
            MethodInfo m = FindMethod(c.GetType(), message, null, false);
            return m == null ? null : Call(c, m, null);
        }

        internal static void SendAssetMessage(Object o, string message)
        {
            MethodInfo m = FindMethod(o.GetType(), message, null, false);
            if (m == null) return;
            try { m.Invoke(o, BindingFlags.DoNotWrapExceptions, null, null, null); }
            catch (Exception e) { Debug.LogException(e, o); }
        }

        internal static object Call(Component c, MethodInfo m, object[] args)
        {
            try { return m.Invoke(c, BindingFlags.DoNotWrapExceptions, null, args, null); }
            catch (Exception e) { Debug.LogException(e, c); return null; }
        }

        // ---------------------------------------------------------------- reflection cache
        static readonly Dictionary<(Type, string, Type, bool), MethodInfo> s_Methods = new Dictionary<(Type, string, Type, bool), MethodInfo>();
        const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        /// <summary>The most derived instance method `name` of type (base types searched too): with one parameter
        /// accepting argType when allowArg, else without parameters.</summary>
        internal static MethodInfo FindMethod(Type type, string name, Type argType, bool allowArg)
        {
            var key = (type, name, argType, allowArg);
            lock (s_Methods)
            {
                if (s_Methods.TryGetValue(key, out MethodInfo cached)) return cached;
                MethodInfo found = null;
                for (Type t = type; t != null && t != typeof(object) && found == null; t = t.BaseType)
                {
                    MethodInfo noArg = null, withArg = null;
                    foreach (MethodInfo m in t.GetMethods(Declared))
                    {
                        if (m.Name != name || m.IsGenericMethodDefinition) continue;
                        ParameterInfo[] ps = m.GetParameters();
                        if (ps.Length == 0) noArg = noArg ?? m;
                        else if (allowArg && ps.Length == 1)
                        {
                            Type pt = ps[0].ParameterType;
                            if (argType == null ? !pt.IsValueType || Nullable.GetUnderlyingType(pt) != null : pt.IsAssignableFrom(argType))
                                withArg = withArg ?? m;
                        }
                    }
                    found = withArg ?? noArg;
                }
                s_Methods[key] = found;
                return found;
            }
        }

        // ---------------------------------------------------------------- destroy
        internal static void ScheduleDestroy(Object obj, float t)
        {
            if (t > 0f) { s_DelayedDestroy.Add((obj, Time.time + t)); return; }
            if (!obj.m_DestroyPending)
            {
                obj.m_DestroyPending = true;
                s_PendingDestroy.Add(obj);
            }
        }

        static void RunDestroys()
        {
            for (int i = s_DelayedDestroy.Count - 1; i >= 0; i--)
            {
                if (s_DelayedDestroy[i].time <= Time.time)
                {
                    Object o = s_DelayedDestroy[i].obj;
                    s_DelayedDestroy.RemoveAt(i);
                    if (!o.m_DestroyPending) { o.m_DestroyPending = true; s_PendingDestroy.Add(o); }
                }
            }
            int guard = 0;
            while (s_PendingDestroy.Count > 0 && guard++ < 100)
            {
                Object[] list = s_PendingDestroy.ToArray();
                s_PendingDestroy.Clear();
                foreach (Object o in list) DestroyNow(o);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj.m_Destroyed) return;
            switch (obj)
            {
                case GameObject go: DestroyGameObject(go); break;
                case Transform t when t.m_GameObject != null && !t.m_GameObject.m_Destroyed:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    obj.m_DestroyPending = false;
                    break;
                case Component c: DestroyComponent(c); break;
                default:
                    obj.m_Destroyed = true;
                    SendAssetMessage(obj, "OnDisable");
                    SendAssetMessage(obj, "OnDestroy");
                    obj.OnEngineDestroyed();
                    break;
            }
        }

        static void DestroyComponent(Component c)
        {
            if (c.m_Destroyed) return;
            if (c is MonoBehaviour mb) { mb.StopAllCoroutines(); }
            if (c.m_GameObject != null && c.m_GameObject.m_Live)
            {
                Deactivate(c);
                if (c.m_Awoken) CallMessage(c, "OnDestroy");
            }
            c.m_Destroyed = true;
            c.m_GameObject?.m_Components.Remove(c);
            s_ComponentsDirty = true;
            s_Version++;
            c.OnEngineDestroyed();
        }

        static void DestroyGameObject(GameObject go)
        {
            if (go.m_Destroyed) return;
            var all = new List<GameObject>();
            Collect(go, all);
            if (go.m_Live)
            {
                // OnDisable for everything running, then OnDestroy for everything that woke.
                foreach (GameObject g in all)
                    foreach (Component c in g.m_Components.ToArray())
                    {
                        if (c is MonoBehaviour mb) { mb.StopAllCoroutines(); }
                        Deactivate(c);
                    }
                foreach (GameObject g in all)
                    foreach (Component c in g.m_Components.ToArray())
                        if (c.m_Awoken && !c.m_Destroyed) CallMessage(c, "OnDestroy");
            }
            Transform t = go.m_Transform;
            if (t != null && t.m_Parent != null) { t.m_Parent.m_Children.Remove(t); }
            foreach (GameObject g in all)
            {
                foreach (Component c in g.m_Components.ToArray())
                {
                    if (c is MonoBehaviour mb) { mb.StopAllCoroutines(); }
                    c.m_Destroyed = true;
                    c.m_Running = false;
                    c.OnEngineDestroyed();
                }
                g.m_Destroyed = true;
                g.OnEngineDestroyed();
            }
            s_ComponentsDirty = true;
            s_Version++;
        }

        static void Collect(GameObject go, List<GameObject> all)
        {
            all.Add(go);
            if (go.m_Transform == null) return;
            foreach (Transform c in go.m_Transform.m_Children.ToArray()) Collect(c.gameObject, all);
        }
    }
}
