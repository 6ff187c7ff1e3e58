// Stand-in for UnityEngine (engine core): coroutines and yield instructions (Coroutine, WaitForSeconds, ..., AsyncOperation).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        internal IEnumerator m_Routine;
        internal bool m_Done;
        internal CoroutineRunner.Wait m_Wait;
        internal float m_ResumeTime;
        internal int m_ResumeFrame;
        internal AsyncOperation m_Async;
        internal Coroutine m_Child;                 // nested routine this one waits for (stopped with it)
        internal readonly List<Coroutine> m_Waiters = new List<Coroutine>();

        internal Coroutine() { }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float m_WaitUntilTime = -1f;
        public float waitTime { get; set; }

        public WaitForSecondsRealtime(float time) { waitTime = time; }

        public override bool keepWaiting
        {
            get
            {
                if (m_WaitUntilTime < 0f) m_WaitUntilTime = Time.realtimeSinceStartup + waitTime;
                bool wait = Time.realtimeSinceStartup < m_WaitUntilTime;
                if (!wait) m_WaitUntilTime = -1f;
                return wait;
            }
        }

        public override void Reset() { m_WaitUntilTime = -1f; }
    }

    /// <summary>
    /// Unlike Unity's AsyncOperation, this stub has no progress or completed event. m_Completed is
    /// never set here, so Complete only raises isDone.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
        bool m_IsDone;
        bool m_AllowSceneActivation = true;
        Action<AsyncOperation> m_Completed;

        public bool isDone => m_IsDone;

        public bool allowSceneActivation
        {
            get => m_AllowSceneActivation;
            set => m_AllowSceneActivation = value;
        }


        internal void Complete()
        {
            if (m_IsDone) return;
            m_IsDone = true;
            Action<AsyncOperation> c = m_Completed;
            m_Completed = null;
            if (c == null) return;
            try { c(this); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }

    internal static class CoroutineRunner
    {
        /// <summary>
        /// StepUpdate, StepFixed and StepEndOfFrame never resume the Routine wait. Only Finish or
        /// Stop on the awaited routine resumes its waiters.
        /// </summary>
        internal enum Wait { NextFrame, Seconds, Fixed, EndOfFrame, Async, Routine }

        static readonly List<Coroutine> s_All = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { m_Owner = owner, m_Routine = routine };
            owner.m_Coroutines.Add(c);
            s_All.Add(c);
            Step(c);
            return c;
        }

        internal static void Clear()
        {
            foreach (Coroutine c in s_All) c.m_Done = true;
            s_All.Clear();
        }

        internal static void Stop(Coroutine c)
        {
            if (c.m_Done) return;
            c.m_Done = true;
            c.m_Owner?.m_Coroutines.Remove(c);
            s_All.Remove(c);
            if (c.m_Child != null) Stop(c.m_Child);
            // Routines waiting on a stopped one go on next frame.
            foreach (Coroutine w in c.m_Waiters)
                if (!w.m_Done) { w.m_Wait = Wait.NextFrame; w.m_ResumeFrame = Time.frameCount + 1; w.m_Child = null; }
            c.m_Waiters.Clear();
        }

        static void Finish(Coroutine c)
        {
            c.m_Done = true;
            c.m_Owner?.m_Coroutines.Remove(c);
            s_All.Remove(c);
            Coroutine[] waiters = c.m_Waiters.ToArray();
            c.m_Waiters.Clear();
            foreach (Coroutine w in waiters)
            {
                if (w.m_Done) continue;
                w.m_Child = null;
                if (OwnerAlive(w)) Step(w);
            }
        }

        static bool OwnerAlive(Coroutine c)
        {
            MonoBehaviour o = c.m_Owner;
            return !o.m_Destroyed && o.m_GameObject != null && o.m_GameObject.activeInHierarchy;
        }

        static void Step(Coroutine c)
        {
            while (!c.m_Done)
            {
                bool moved;
                try { moved = c.m_Routine.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e, c.m_Owner);
                    Finish(c);
                    return;
                }
                if (c.m_Done) return; // stopped from inside
                if (!moved) { Finish(c); return; }
                if (!SetWait(c, c.m_Routine.Current)) return;
            }
        }

        // Returns true when the routine goes on at once.
        static bool SetWait(Coroutine c, object y)
        {
            c.m_ResumeFrame = Time.frameCount + 1;
            switch (y)
            {
                case null:
                    c.m_Wait = Wait.NextFrame; return false;
                case WaitForSeconds s:
                    c.m_Wait = Wait.Seconds; c.m_ResumeTime = Time.time + s.m_Seconds; return false;
                case WaitForFixedUpdate _:
                    c.m_Wait = Wait.Fixed; return false;
                case WaitForEndOfFrame _:
                    c.m_Wait = Wait.EndOfFrame; return false;
                case AsyncOperation op:
                    if (op.isDone) { c.m_Wait = Wait.NextFrame; return false; }
                    c.m_Wait = Wait.Async; c.m_Async = op; return false;
                case Coroutine other:
                    if (other.m_Done || other == c) return true;
                    c.m_Wait = Wait.Routine;
                    other.m_Waiters.Add(c);
                    return false;
                case IEnumerator nested:
                    {
                        var child = new Coroutine { m_Owner = c.m_Owner, m_Routine = nested };
                        c.m_Owner.m_Coroutines.Add(child);
                        s_All.Add(child);
                        Step(child);
                        if (child.m_Done) return true;   // ended at once: go on now
                        c.m_Wait = Wait.Routine;
                        c.m_Child = child;
                        child.m_Waiters.Add(c);
                        return false;
                    }
                default:
                    c.m_Wait = Wait.NextFrame; return false;
            }
        }

        internal static void StepUpdate()
        {
            if (s_All.Count == 0) return;
            foreach (Coroutine c in s_All.ToArray())
            {
                if (c.m_Done || !OwnerAlive(c)) continue;
                switch (c.m_Wait)
                {
                    case Wait.NextFrame:
                        if (Time.frameCount >= c.m_ResumeFrame) Step(c);
                        break;
                    case Wait.Seconds:
                        if (Time.frameCount >= c.m_ResumeFrame && Time.time >= c.m_ResumeTime) Step(c);
                        break;
                    case Wait.Async:
                        if (c.m_Async.isDone) { c.m_Async = null; Step(c); }
                        break;
                }
            }
        }

        internal static void StepFixed() => StepKind(Wait.Fixed);
        internal static void StepEndOfFrame() => StepKind(Wait.EndOfFrame);

        static void StepKind(Wait kind)
        {
            if (s_All.Count == 0) return;
            foreach (Coroutine c in s_All.ToArray())
                if (!c.m_Done && c.m_Wait == kind && OwnerAlive(c)) Step(c);
        }
    }
}
