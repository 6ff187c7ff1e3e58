// Stand-in for UnityEngine (engine data holders): the per-frame hook that advances directors, videos, particles, trails and UI fades.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    // Something the engine advances once a frame, after Update and the coroutines.
    internal interface IDataTicked
    {
        // Returns false once the item is finished (or its object destroyed), so it is dropped.
        bool Tick();
    }

    internal static class DataLoop
    {
        static readonly List<IDataTicked> s_Items = new List<IDataTicked>();
        static readonly HashSet<IDataTicked> s_Set = new HashSet<IDataTicked>();
        static bool s_Hooked;

        internal static void Register(IDataTicked item)
        {
            if (item == null) return;
            Hook();
            if (s_Set.Add(item)) s_Items.Add(item);
        }

        // Raised when the engine is reset (after everything was destroyed): the data holders drop their static state.
        internal static event Action Cleared;

        internal static void Hook()
        {
            if (s_Hooked) return;
            s_Hooked = true;
            EngineLoop.PostUpdate += Run;
            EngineLoop.OnReset += Clear;
        }

        static void Clear()
        {
            s_Items.Clear();
            s_Set.Clear();
            Cleared?.Invoke();
        }

        internal static void Unregister(IDataTicked item)
        {
            if (item != null && s_Set.Remove(item)) s_Items.Remove(item);
        }

        static void Run()
        {
            if (s_Items.Count == 0) return;
            IDataTicked[] items = s_Items.ToArray();
            foreach (IDataTicked item in items)
            {
                if (!s_Set.Contains(item)) continue;
                bool keep;
                try { keep = item.Tick(); }
                catch (Exception e) { Debug.LogException(e); keep = true; }
                if (!keep) Unregister(item);
            }
        }
    }
}
