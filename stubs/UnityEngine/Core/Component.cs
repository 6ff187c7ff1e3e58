// Stand-in for UnityEngine (engine core): Component, Behaviour, MonoBehaviour.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        [ThreadStatic] internal static GameObject s_Constructing;

        internal GameObject m_GameObject;
        // Engine lifecycle state.
        internal bool m_Awoken;
        internal bool m_Started;
        internal bool m_Running;      // OnEnable called and OnDisable not since
        internal int m_Order;         // registration order

        public Component() { m_GameObject = s_Constructing; }

        public GameObject gameObject => m_GameObject;
        public Transform transform => m_GameObject?.m_Transform;

        internal override string GetNameInternal() => m_GameObject != null ? m_GameObject.name : "";
        internal override void SetNameInternal(string value) { if (m_GameObject != null) m_GameObject.name = value; }

        public string tag { get => m_GameObject.tag; set => m_GameObject.tag = value; }
        public bool CompareTag(string tag) => m_GameObject.CompareTag(tag);

        // Whether the engine treats this component as switched on (Behaviour.enabled; always true otherwise).
        internal virtual bool EngineEnabled => true;

        // Called by the engine as the component stops running (disabled, deactivated or destroyed), before OnDisable.
        internal virtual void OnEngineDisabling() { }

        public T GetComponent<T>() => m_GameObject.GetComponent<T>();
        public Component GetComponent(Type type) => m_GameObject.GetComponent(type);
        public Component GetComponent(string type) => m_GameObject.GetComponent(type);
        public bool TryGetComponent<T>(out T component) => m_GameObject.TryGetComponent(out component);
        public bool TryGetComponent(Type type, out Component component) => m_GameObject.TryGetComponent(type, out component);
        public T[] GetComponents<T>() => m_GameObject.GetComponents<T>();
        public void GetComponents<T>(List<T> results) => m_GameObject.GetComponents(results);
        public Component[] GetComponents(Type type) => m_GameObject.GetComponents(type);
        public T GetComponentInChildren<T>() => m_GameObject.GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => m_GameObject.GetComponentInChildren<T>(includeInactive);
        public Component GetComponentInChildren(Type type, bool includeInactive = false) => m_GameObject.GetComponentInChildren(type, includeInactive);
        public T[] GetComponentsInChildren<T>() => m_GameObject.GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => m_GameObject.GetComponentsInChildren<T>(includeInactive);
        public void GetComponentsInChildren<T>(List<T> results) => m_GameObject.GetComponentsInChildren(false, results);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) => m_GameObject.GetComponentsInChildren(includeInactive, results);
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => m_GameObject.GetComponentsInChildren(type, includeInactive);
        public T GetComponentInParent<T>() => m_GameObject.GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive) => m_GameObject.GetComponentInParent<T>(includeInactive);
        public Component GetComponentInParent(Type type) => m_GameObject.GetComponentInParent(type);
        public T[] GetComponentsInParent<T>() => m_GameObject.GetComponentsInParent<T>(false);
        public T[] GetComponentsInParent<T>(bool includeInactive) => m_GameObject.GetComponentsInParent<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        internal bool m_Enabled = true;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (m_GameObject != null && !m_Destroyed) EngineLoop.BehaviourEnabledChanged(this);
            }
        }

        internal override bool EngineEnabled => m_Enabled;

        public bool isActiveAndEnabled => m_Enabled && !m_Destroyed && m_GameObject != null && m_GameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal readonly List<Coroutine> m_Coroutines = new List<Coroutine>();

        public bool useGUILayout { get; set; } = true;

        public static void print(object message) => Debug.Log(message);

        // ---- coroutines ----
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) { Debug.LogError("StartCoroutine: routine is null"); return null; }
            if (m_Destroyed || m_GameObject == null || !m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            return CoroutineRunner.Start(this, routine, null);
        }

        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);

        public Coroutine StartCoroutine(string methodName, object value)
        {
            var m = EngineLoop.FindMethod(GetType(), methodName, value == null ? null : value.GetType(), true);
            if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            var routine = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value });
            if (m_Destroyed || m_GameObject == null || !m_GameObject.activeInHierarchy) return null;
            return CoroutineRunner.Start(this, routine, methodName);
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine == null) return;
            if (routine.m_Owner == this) CoroutineRunner.Stop(routine);
        }

        public void StopCoroutine(IEnumerator routine)
        {
            if (routine == null) return;
            foreach (Coroutine c in m_Coroutines.ToArray())
                if (ReferenceEquals(c.m_Routine, routine)) CoroutineRunner.Stop(c);
        }

        public void StopCoroutine(string methodName)
        {
            foreach (Coroutine c in m_Coroutines.ToArray())
                if (c.m_MethodName == methodName) CoroutineRunner.Stop(c);
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in m_Coroutines.ToArray()) CoroutineRunner.Stop(c);
        }

        // ---- invoke ----
        public void Invoke(string methodName, float time) => EngineLoop.AddInvoke(this, methodName, time, -1f);

        public void InvokeRepeating(string methodName, float time, float repeatRate) => EngineLoop.AddInvoke(this, methodName, time, repeatRate);

        public void CancelInvoke() => EngineLoop.CancelInvoke(this, null);

        public void CancelInvoke(string methodName) => EngineLoop.CancelInvoke(this, methodName);

        public bool IsInvoking() => EngineLoop.IsInvoking(this, null);

        public bool IsInvoking(string methodName) => EngineLoop.IsInvoking(this, methodName);
    }
}
