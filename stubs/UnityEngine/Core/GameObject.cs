// Stand-in for UnityEngine (engine core): GameObject.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Keeps a GameObject's components in one list with its Transform first, registers objects made
    /// through the public constructors with EngineLoop, and walks the Transform tree for child,
    /// parent and name-path searches that skip inactive objects. AddComponent first adds any types
    /// named by RequireComponent-style attributes, using the in-progress list to stop requirement
    /// cycles. Turning a Transform into a RectTransform swaps the new component into the
    /// Transform's list slot and into the hierarchy.
    /// </summary>
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_ActiveSelf = true;
        internal int m_Layer;
        internal string m_Tag = "Untagged";
        internal int m_SceneHandle;
        internal bool m_Live;          // registered with the engine (false while Instantiate builds a clone)
        string m_GOName;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, Type.EmptyTypes) { }

        public GameObject(string name, params Type[] components) : this(name, true)
        {
            EngineLoop.RegisterGameObject(this);
            if (components != null)
                foreach (Type t in components)
                    if (t != null && t != typeof(Transform)) AddComponent(t);
        }

        // Engine-internal: a bare object with its Transform, not yet registered (used by Instantiate).
        internal GameObject(string name, bool withTransform)
        {
            m_GOName = name ?? "";
            m_SceneHandle = SceneManager.ActiveHandleForNewObjects;
            if (withTransform) m_Transform = (Transform)CreateComponentInstance(typeof(Transform));
            if (m_Transform != null) m_Components.Add(m_Transform);
        }

        internal override string GetNameInternal() => m_GOName;
        internal override void SetNameInternal(string value) => m_GOName = value ?? "";

        internal Component CreateComponentInstance(Type t)
        {
            GameObject prev = Component.s_Constructing;
            Component.s_Constructing = this;
            try
            {
                var c = (Component)Activator.CreateInstance(t, true);
                c.m_GameObject = this;
                return c;
            }
            finally { Component.s_Constructing = prev; }
        }

        public Transform transform => m_Transform;
        public GameObject gameObject => this;

        /// <summary>
        /// Any int is stored here; Unity rejects a layer outside 0 to 31 with an error.
        /// </summary>
        public int layer { get => m_Layer; set => m_Layer = value; }
        /// <summary>
        /// Any non-empty string becomes the tag, and null or empty gives Untagged; Unity throws for
        /// a tag that is not defined in its tag list.
        /// </summary>
        public string tag { get => m_Tag; set => m_Tag = string.IsNullOrEmpty(value) ? "Untagged" : value; }
        public bool isStatic { get; set; }
        public bool CompareTag(string tag) => m_Tag == tag;

        public Scene scene
        {
            get
            {
                Transform root = m_Transform != null ? m_Transform.root : null;
                int h = root != null ? root.gameObject.m_SceneHandle : m_SceneHandle;
                return new Scene(h);
            }
        }

        public bool activeSelf => m_ActiveSelf;

        public bool activeInHierarchy
        {
            get
            {
                if (m_Destroyed || !m_ActiveSelf) return false;
                Transform p = m_Transform?.m_Parent;
                return p == null || p.gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            // A destroyed object ignores the call here, where Unity throws a
            // MissingReferenceException.
            if (m_Destroyed || m_ActiveSelf == value) return;
            bool was = activeInHierarchy;
            m_ActiveSelf = value;
            bool now = activeInHierarchy;
            if (was != now) EngineLoop.HierarchyActiveChanged(this, now);
        }

        // ---- components ----
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (m_Destroyed || componentType == null) return null;
            if (componentType == typeof(Transform)) return m_Transform;
            if (componentType.IsAbstract || !typeof(Component).IsAssignableFrom(componentType))
            {
                Debug.LogError("AddComponent: cannot add component of type " + componentType.Name);
                return null;
            }
            if (componentType == typeof(RectTransform) || componentType.IsSubclassOf(typeof(RectTransform)))
            {
                if (m_Transform is RectTransform) return m_Transform;
                var rt = (RectTransform)CreateComponentInstance(componentType);
                rt.CopyFrom(m_Transform);
                int i = m_Components.IndexOf(m_Transform);
                m_Components[i] = rt;
                m_Transform.ReplaceWith(rt);
                m_Transform = rt;
                EngineLoop.ComponentAdded(rt);
                return rt;
            }
            // A type already being added here is not added again: requirements may form a cycle.
            m_Adding.Add(componentType);
            try
            {
                foreach (Type req in RequiredTypes(componentType))
                    if (GetComponent(req) == null && !req.IsAbstract && !req.IsInterface
                        && !m_Adding.Exists(t => req.IsAssignableFrom(t))) AddComponent(req);
            }
            finally { m_Adding.Remove(componentType); }
            Component c = CreateComponentInstance(componentType);
            m_Components.Add(c);
            EngineLoop.ComponentAdded(c);
            return c;
        }

        readonly List<Type> m_Adding = new List<Type>();

        static readonly Dictionary<Type, Type[]> s_Required = new Dictionary<Type, Type[]>();

        internal static Type[] RequiredTypes(Type t)
        {
            lock (s_Required)
            {
                if (s_Required.TryGetValue(t, out Type[] r)) return r;
                var list = new List<Type>();
                foreach (object a in t.GetCustomAttributes(true))
                {
                    Type at = a.GetType();
                    if (at.Name != "RequireComponentAttribute" && at.Name != "RequireComponent") continue;
                    foreach (string f in new[] { "m_Type0", "m_Type1", "m_Type2" })
                    {
                        object v = at.GetField(f)?.GetValue(a) ?? at.GetProperty(f)?.GetValue(a);
                        if (v is Type rt && !list.Contains(rt)) list.Add(rt);
                    }
                }
                r = list.ToArray();
                s_Required[t] = r;
                return r;
            }
        }

        public T GetComponent<T>()
        {
            foreach (Component c in m_Components) if (c is T t && !c.m_Destroyed) return t;
            return default;
        }

        public Component GetComponent(Type type)
        {
            if (type == null) return null;
            foreach (Component c in m_Components) if (type.IsInstanceOfType(c) && !c.m_Destroyed) return c;
            return null;
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            GetComponents(list);
            return list.ToArray();
        }

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            foreach (Component c in m_Components) if (c is T t && !c.m_Destroyed) results.Add(t);
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return default;
            T self = GetComponent<T>();
            if (self != null) return self;
            foreach (Transform child in m_Transform.m_Children.ToArray())
            {
                T r = child.gameObject.GetComponentInChildren<T>(includeInactive);
                if (r != null) return r;
            }
            return default;
        }

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            CollectInChildren(list, includeInactive);
            return list.ToArray();
        }

        void CollectInChildren<T>(List<T> list, bool includeInactive, Type filter = null)
        {
            if (!includeInactive && !activeInHierarchy) return;
            foreach (Component c in m_Components)
                if (!c.m_Destroyed && c is T t && (filter == null || filter.IsInstanceOfType(c))) list.Add(t);
            foreach (Transform child in m_Transform.m_Children.ToArray())
                child.gameObject.CollectInChildren(list, includeInactive, filter);
        }

        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (Transform t = m_Transform; t != null; t = t.m_Parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
                T r = t.gameObject.GetComponent<T>();
                if (r != null) return r;
            }
            return default;
        }

        // ---- finding ----
        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (name.Contains("/"))
            {
                bool rooted = name.StartsWith("/");
                string path = name.TrimStart('/');
                int slash = path.IndexOf('/');
                string first = slash < 0 ? path : path.Substring(0, slash);
                foreach (GameObject go in EngineLoop.AllGameObjects())
                {
                    if (!go.activeInHierarchy || go.name != first) continue;
                    if (rooted && go.transform.m_Parent != null) continue;
                    if (slash < 0) return go;
                    Transform r = go.transform.Find(path.Substring(slash + 1));
                    if (r != null && r.gameObject.activeInHierarchy) return r.gameObject;
                }
                return null;
            }
            foreach (GameObject go in EngineLoop.AllGameObjects())
                if (go.activeInHierarchy && go.name == name) return go;
            return null;
        }

        /// <summary>
        /// An undefined tag just matches nothing here, where Unity throws.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            var list = new List<GameObject>();
            foreach (GameObject go in EngineLoop.AllGameObjects())
                if (go.activeInHierarchy && go.m_Tag == tag) list.Add(go);
            return list.ToArray();
        }
    }
}
