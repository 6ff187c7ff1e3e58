// Stand-in for UnityEngine.Events: UnityAction and UnityEvent (runtime listeners only).
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public abstract class UnityEventBase
    {
        // Listeners added at run time belong to this event object only (a copy of the object made by
        // Instantiate starts without them, as in the engine), so they are kept outside its fields.
        static readonly ConditionalWeakTable<UnityEventBase, List<Delegate>> s_Listeners = new ConditionalWeakTable<UnityEventBase, List<Delegate>>();

        List<Delegate> m_Listeners
        {
            get => s_Listeners.TryGetValue(this, out List<Delegate> l) ? l : new List<Delegate>();
            set => s_Listeners.AddOrUpdate(this, value);
        }

        internal void Add(Delegate d)
        {
            if (d == null) return;
            var l = new List<Delegate>(m_Listeners) { d };
            m_Listeners = l;
        }

        // The listeners as they were when Invoke started (a listener may add or remove others).
        internal List<Delegate> Snapshot() => m_Listeners;
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);

        public void Invoke()
        {
            foreach (Delegate d in Snapshot()) ((UnityAction)d)();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);

        public void Invoke(T0 arg0)
        {
            foreach (Delegate d in Snapshot()) ((UnityAction<T0>)d)(arg0);
        }
    }
}
