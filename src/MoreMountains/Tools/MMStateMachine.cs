using System;
using UnityEngine;

namespace MoreMountains.Tools
{
    /// <summary>
    /// Keeps the current and previous state of an object. Character, AIBrain and GameManager create
    /// one per state enum with new MMStateMachine&lt;T&gt;(gameObject, true) and call ChangeState.
    /// </summary>
    public class MMStateMachine<T> : MMIStateMachine where T : struct, IComparable, IConvertible, IFormattable
    {
        /// If this is set to true, the state machine will trigger events when changing state
        public bool TriggerEvents { get; set; }
        /// the current state
        public T CurrentState { get; protected set; }
        /// the state before the last change
        public T PreviousState { get; protected set; }

        /// the object this state machine belongs to
        protected GameObject _target;

        public MMStateMachine(GameObject target, bool triggerEvents)
        {
            _target = target;
            TriggerEvents = triggerEvents;
        }

        /// <summary>
        /// Makes newState the current state. Asking for the state it is already in changes nothing,
        /// so PreviousState keeps the last different state.
        /// </summary>
        public virtual void ChangeState(T newState)
        {
            if (newState.Equals(CurrentState))
            {
                return;
            }

            PreviousState = CurrentState;
            CurrentState = newState;
        }
    }
}
