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

        /// <summary>
        /// Unlike Unity, this stub logs no warning when a MonoBehaviour is made with new, where
        /// Unity warns. The new component's game object is whatever s_Constructing holds on this
        /// thread.
        /// </summary>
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
        public bool TryGetComponent<T>(out T component) => m_GameObject.TryGetComponent(out component);
        public T[] GetComponents<T>() => m_GameObject.GetComponents<T>();
        public T GetComponentInChildren<T>() => m_GameObject.GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => m_GameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => m_GameObject.GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => m_GameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => m_GameObject.GetComponentInParent<T>(false);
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

        // ---- coroutines ----
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            // In this stub a null routine only logs an error and returns null, unlike Unity, which
            // throws a NullReferenceException.
            if (routine == null) { Debug.LogError("StartCoroutine: routine is null"); return null; }
            if (m_Destroyed || m_GameObject == null || !m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            return CoroutineRunner.Start(this, routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine == null) return;
            if (routine.m_Owner == this) CoroutineRunner.Stop(routine);
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in m_Coroutines.ToArray()) CoroutineRunner.Stop(c);
        }
    }
}
