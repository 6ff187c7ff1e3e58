// Stand-in for UnityEngine (engine core): Object, HideFlags, ScriptableObject.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Gives every object an increasing instance ID and makes a destroyed object compare equal to
    /// null and test false. Objects other than GameObjects and Components are held weakly in a
    /// list, which is pruned of dead entries whenever it reaches twice its last live count, and at
    /// least 1024. Destruction, cloning and searches are passed on to EngineLoop and Cloner.
    /// HideFlags has only None and HideAndDontSave, unlike Unity's full set of flags.
    /// </summary>
    [Flags]
    public enum HideFlags { None = 0, HideAndDontSave = 61 }

    public class Object
    {
        static int s_NextInstanceID;
        // Every object that is not a GameObject or Component (assets: ScriptableObjects, materials, sprites...), held weakly.
        static readonly List<WeakReference<Object>> s_AssetRefs = new List<WeakReference<Object>>();
        static int s_AssetPruneAt = 1024;

        internal static void AddAsset(Object o)
        {
            lock (s_AssetRefs)
            {
                if (s_AssetRefs.Count >= s_AssetPruneAt)
                {
                    s_AssetRefs.RemoveAll(w => !w.TryGetTarget(out Object x) || x.m_Destroyed);
                    s_AssetPruneAt = Math.Max(1024, s_AssetRefs.Count * 2);
                }
                s_AssetRefs.Add(new WeakReference<Object>(o));
            }
        }

        internal static List<Object> LiveAssets()
        {
            var list = new List<Object>();
            lock (s_AssetRefs)
                foreach (WeakReference<Object> w in s_AssetRefs)
                    if (w.TryGetTarget(out Object x) && !x.m_Destroyed) list.Add(x);
            return list;
        }

        internal static void ClearAssets()
        {
            lock (s_AssetRefs) s_AssetRefs.Clear();
        }

        internal int m_InstanceID;
        internal bool m_Destroyed;
        internal bool m_DestroyPending;
        string m_Name = "";

        public Object()
        {
            m_InstanceID = ++s_NextInstanceID;
            if (!(this is GameObject) && !(this is Component)) AddAsset(this);
        }

        internal static int NextInstanceID() => ++s_NextInstanceID;

        public string name
        {
            get => GetNameInternal();
            set => SetNameInternal(value);
        }

        internal virtual string GetNameInternal() => m_Name;
        internal virtual void SetNameInternal(string value) => m_Name = value ?? "";

        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() => m_InstanceID;

        public override string ToString() => name + " (" + GetType().FullName + ")";

        internal static bool IsNull(Object o) => o is null || o.m_Destroyed;

        public static bool operator ==(Object x, Object y)
        {
            bool xn = IsNull(x), yn = IsNull(y);
            if (xn || yn) return xn && yn;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) => !(x == y);

        public static implicit operator bool(Object exists) => !IsNull(exists);

        // ---- destruction ----
        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            EngineLoop.ScheduleDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);

        /// <summary>
        /// allowDestroyingAssets is ignored, so assets are destroyed too; Unity refuses to destroy
        /// an asset unless it is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (IsNull(obj)) return;
            EngineLoop.DestroyNow(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            if (IsNull(target)) return;
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            go = go.transform.root.gameObject;
            SceneManagement.SceneManager.MoveToDontDestroyOnLoad(go);
        }

        // Called by the engine when the object is really destroyed (assets and components may override).
        internal virtual void OnEngineDestroyed() { }

        // ---- instantiation ----
        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original, null, false, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Clone(original, parent, false, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Cloner.Clone(original, null, false, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Cloner.Clone(original, parent, false, position, rotation);

        internal Object ShallowCopy() => (Object)MemberwiseClone();

        // ---- finding ----
        public static T FindObjectOfType<T>() where T : Object => FindObjectOfType<T>(false);

        public static T FindObjectOfType<T>(bool includeInactive) where T : Object
        {
            foreach (Object o in EngineLoop.EnumerateObjects(typeof(T), includeInactive, false)) return (T)o;
            return null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType<T>(false);

        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
        {
            var list = new List<T>();
            foreach (Object o in EngineLoop.EnumerateObjects(typeof(T), includeInactive, false)) list.Add((T)o);
            return list.ToArray();
        }

        public static Object[] FindObjectsOfType(Type type) => FindObjectsOfType(type, false);

        public static Object[] FindObjectsOfType(Type type, bool includeInactive)
        {
            var list = new List<Object>();
            foreach (Object o in EngineLoop.EnumerateObjects(type, includeInactive, false)) list.Add(o);
            return list.ToArray();
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = "";
            EngineLoop.SendAssetMessage(so, "Awake");
            EngineLoop.SendAssetMessage(so, "OnEnable");
            return so;
        }
    }
}
