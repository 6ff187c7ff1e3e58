// Stand-in for UnityEngine (engine core): what Object.Instantiate does (clone a hierarchy, copy fields, remap references).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal static class Cloner
    {
        sealed class RefEq : IEqualityComparer<object>
        {
            public static readonly RefEq Instance = new RefEq();
            public new bool Equals(object a, object b) => ReferenceEquals(a, b);
            public int GetHashCode(object o) => RuntimeHelpers.GetHashCode(o);
        }

        internal static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            if (Object.IsNull(parent)) parent = null;

            GameObject sourceGo = original as GameObject ?? (original as Component)?.m_GameObject;
            if (sourceGo == null) return CloneAsset(original);

            var map = new Dictionary<object, object>(RefEq.Instance);
            var pairs = new List<(Component src, Component dst)>();
            GameObject root = BuildTree(sourceGo, map, pairs);
            root.name = sourceGo.name + "(Clone)";

            foreach (var (src, dst) in pairs) CopyComponent(src, dst, map);

            // Place the root.
            Transform st = sourceGo.m_Transform, rt = root.m_Transform;
            if (parent == null)
            {
                rt.m_LocalPosition = st.position;
                rt.m_LocalRotation = st.rotation;
                rt.m_LocalScale = st.m_LocalScale;
                root.m_SceneHandle = SceneManager.ActiveHandleForNewObjects;
            }
            else
            {
                rt.m_Parent = parent;
                parent.m_Children.Add(rt);
                if (worldPositionStays && position == null)
                {
                    rt.position = st.position;
                    rt.rotation = st.rotation;
                }
            }
            if (position.HasValue) rt.position = position.Value;
            if (rotation.HasValue) rt.rotation = rotation.Value;

            // Register everything, then wake the active objects.
            var all = new List<GameObject>();
            Collect(root, all);
            foreach (GameObject g in all) EngineLoop.RegisterGameObject(g);
            if (root.activeInHierarchy) EngineLoop.ActivateTree(root);

            return (Object)map[original];
        }

        static void Collect(GameObject go, List<GameObject> all)
        {
            all.Add(go);
            foreach (Transform c in go.m_Transform.m_Children) Collect(c.gameObject, all);
        }

        static GameObject BuildTree(GameObject src, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            var go = new GameObject(src.name, false)
            {
                m_ActiveSelf = src.m_ActiveSelf,
                m_Layer = src.m_Layer,
                m_Tag = src.m_Tag,
                isStatic = src.isStatic,
                hideFlags = src.hideFlags,
            };
            map[src] = go;
            foreach (Component c in src.m_Components)
            {
                if (c.m_Destroyed) continue;
                Component d = go.CreateComponentInstance(c.GetType());
                go.m_Components.Add(d);
                map[c] = d;
                if (d is Transform dt)
                {
                    var stf = (Transform)c;
                    go.m_Transform = dt;
                    dt.CopyFrom(stf);
                    if (dt is RectTransform drt && stf is RectTransform srt) drt.CopyRectFrom(srt);
                }
                else pairs.Add((c, d));
            }
            foreach (Transform child in src.m_Transform.m_Children)
            {
                GameObject cg = BuildTree(child.gameObject, map, pairs);
                cg.m_Transform.m_Parent = go.m_Transform;
                go.m_Transform.m_Children.Add(cg.m_Transform);
            }
            return go;
        }

        static Object CloneAsset(Object original)
        {
            // Unlike Unity, which carries only serialized fields into a cloned asset, every field
            // survives here: ShallowCopy takes them all and CopyFields, with all set, deep-copies
            // reference fields whether serialized or not.
            Object copy = original.ShallowCopy();
            copy.m_InstanceID = Object.NextInstanceID();
            copy.m_Destroyed = false;
            copy.m_DestroyPending = false;
            var map = new Dictionary<object, object>(RefEq.Instance) { [original] = copy };
            CopyFields(original, copy, original.GetType(), map, true);
            copy.name = original.name + "(Clone)";
            Object.AddAsset(copy);
            return copy;
        }

        static void CopyComponent(Component src, Component dst, Dictionary<object, object> map)
        {
            if (src is Behaviour sb && dst is Behaviour db) db.m_Enabled = sb.m_Enabled;
            CopyFields(src, dst, src.GetType(), map, false);
        }

        static readonly HashSet<Type> s_EngineBases = new HashSet<Type>
        {
            typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform), typeof(RectTransform), typeof(GameObject),
        };

        const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        sealed class FieldPlan
        {
            public FieldInfo Field;
            public bool Serialized;    // what the engine serialises: public or [SerializeField], not [NonSerialized]
            public bool PlainData;     // value type without references, or string
        }

        static readonly Dictionary<Type, List<FieldPlan>> s_Plans = new Dictionary<Type, List<FieldPlan>>();

        static List<FieldPlan> PlanFor(Type type)
        {
            lock (s_Plans)
            {
                if (s_Plans.TryGetValue(type, out List<FieldPlan> plan)) return plan;
                plan = new List<FieldPlan>();
                for (Type t = type; t != null && t != typeof(object) && !s_EngineBases.Contains(t); t = t.BaseType)
                {
                    bool standIn = IsStandIn(t);
                    foreach (FieldInfo f in t.GetFields(Declared))
                    {
                        if (f.IsLiteral || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                        bool serialized = standIn || ((f.IsPublic || HasAttr(f, "SerializeField") || HasAttr(f, "SerializeReference")) && !f.IsNotSerialized);
                        plan.Add(new FieldPlan { Field = f, Serialized = serialized, PlainData = IsPlain(f.FieldType) });
                    }
                }
                s_Plans[type] = plan;
                return plan;
            }
        }

        // Stand-in types (the engine's own components keep all their state when cloned).
        static bool IsStandIn(Type t)
        {
            string ns = t.Namespace ?? "";
            if (ns.StartsWith("SelveRa") || ns.StartsWith("MoreMountains")) return false;
            return t.Assembly == typeof(Object).Assembly;
        }

        static bool HasAttr(FieldInfo f, string name)
        {
            foreach (object a in f.GetCustomAttributes(false))
            {
                string n = a.GetType().Name;
                if (n == name || n == name + "Attribute") return true;
            }
            return false;
        }

        static readonly Dictionary<Type, bool> s_Plain = new Dictionary<Type, bool>();

        static bool IsPlain(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal)) return true;
            if (!t.IsValueType) return false;
            lock (s_Plain)
            {
                if (s_Plain.TryGetValue(t, out bool p)) return p;
                s_Plain[t] = true; // recursion guard
                p = true;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    if (!IsPlain(f.FieldType)) { p = false; break; }
                s_Plain[t] = p;
                return p;
            }
        }

        static void CopyFields(object src, object dst, Type type, Dictionary<object, object> map, bool all)
        {
            foreach (FieldPlan fp in PlanFor(type))
            {
                FieldInfo f = fp.Field;
                object v = f.GetValue(src);
                object nv;
                // Unlike Unity, which copies only serialized fields of a component, non-serialized
                // fields holding plain data, a struct or an engine Object are copied here as well;
                // only other non-serialized references keep the clone's own value.
                if (fp.PlainData || v == null) nv = v;
                else if (v is Object o) nv = Remap(o, map);
                else if (fp.Serialized || all || f.FieldType.IsValueType) nv = DeepCopy(v, map);
                else continue; // engine-unserialised reference state: the clone keeps its own (initialiser) value
                if (v == null && !fp.Serialized && !all && !fp.PlainData) continue;
                f.SetValue(dst, nv);
            }
        }

        static object Remap(Object o, Dictionary<object, object> map)
            => map.TryGetValue(o, out object m) ? m : o;

        static object DeepCopy(object v, Dictionary<object, object> map)
        {
            if (v == null) return null;
            Type t = v.GetType();
            if (IsPlain(t)) return v;
            if (v is Object o) return Remap(o, map);
            if (v is Delegate || v is Type || v is MemberInfo) return v;
            if (!t.IsValueType && map.TryGetValue(v, out object done)) return done;

            if (t.IsArray)
            {
                var src = (Array)v;
                Type et = t.GetElementType();
                var arr = Array.CreateInstance(et, src.Length);
                map[v] = arr;
                if (IsPlain(et)) Array.Copy(src, arr, src.Length);
                else for (int i = 0; i < src.Length; i++) arr.SetValue(DeepCopy(src.GetValue(i), map), i);
                return arr;
            }
            if (t.IsGenericType)
            {
                Type gd = t.GetGenericTypeDefinition();
                if (gd == typeof(List<>))
                {
                    var list = (IList)Activator.CreateInstance(t);
                    map[v] = list;
                    foreach (object e in (IList)v) list.Add(DeepCopy(e, map));
                    return list;
                }
                // Dictionaries are deep-copied here, though Unity does not serialize them, so in
                // Unity the clone's dictionary keeps its initialised value.
                if (gd == typeof(Dictionary<,>))
                {
                    var dict = (IDictionary)Activator.CreateInstance(t);
                    map[v] = dict;
                    foreach (DictionaryEntry e in (IDictionary)v) dict[DeepCopy(e.Key, map)] = DeepCopy(e.Value, map);
                    return dict;
                }
            }
            if (t.IsValueType)
            {
                object boxed = RuntimeHelpers.GetUninitializedObject(t);
                CopyFields(v, boxed, t, map, true);
                return boxed;
            }
            if (t.IsSerializable || IsStandIn(t))
            {
                object copy;
                try { copy = Activator.CreateInstance(t, true); }
                catch { copy = RuntimeHelpers.GetUninitializedObject(t); }
                map[v] = copy;
                CopyFields(v, copy, t, map, true);
                return copy;
            }
            // Such an object ends up shared by original and clone; Unity does not serialize a
            // class lacking [Serializable], so there the clone's field keeps its initialised
            // value.
            return v; // other plain classes are shared
        }
    }
}
