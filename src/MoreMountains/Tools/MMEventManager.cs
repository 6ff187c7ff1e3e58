using System;
using System.Collections.Generic;
using MoreMountains.Tools;

namespace MoreMountains.Tools
{
    /// <summary>
    /// Lets event code read or set TriggerEvents without knowing the state type.
    /// </summary>
    public interface MMIStateMachine
    {
        /// If this is set to true, the state machine will trigger events when changing state
        bool TriggerEvents { get; set; }
    }

    /// <summary>
    /// The common base of every MMEventListener&lt;T&gt;, so the manager can keep the listeners of
    /// all event types in one kind of list.
    /// </summary>
    public interface MMEventListenerBase { }

    /// <summary>
    /// A class implements this once for each event struct it wants; OnMMEvent gets the event passed
    /// by value.
    /// </summary>
    public interface MMEventListener<T> : MMEventListenerBase
    {
        /// <summary>
        /// Describes what to do when getting an event of type T
        /// </summary>
        /// <param name="eventType">Event type.</param>
        void OnMMEvent(T eventType);
    }

    /// <summary>
    /// Delivers events to the objects listening to their type. The event structs call TriggerEvent
    /// from their static Trigger methods; listeners subscribe through EventRegister in OnEnable and
    /// unsubscribe in OnDisable.
    /// </summary>
    public static class MMEventManager
    {
        /// Listeners of each event type, in the order they subscribed
        private static readonly Dictionary<Type, List<MMEventListenerBase>> _subscribersList =
            new Dictionary<Type, List<MMEventListenerBase>>();

        /// <summary>
        /// Adds a listener for events of type MMEvent. A listener already subscribed to that type
        /// is not added twice, so it still gets each event once.
        /// </summary>
        public static void AddListener<MMEvent>(MMEventListener<MMEvent> listener) where MMEvent : struct
        {
            Type eventType = typeof(MMEvent);

            if (!_subscribersList.TryGetValue(eventType, out List<MMEventListenerBase> subscribers))
            {
                subscribers = new List<MMEventListenerBase>();
                _subscribersList[eventType] = subscribers;
            }

            // Compared by reference: an engine object may override Equals
            if (IndexOf(subscribers, listener) < 0)
            {
                subscribers.Add(listener);
            }
        }

        /// <summary>
        /// Removes a listener of events of type MMEvent. Removing one that is not subscribed does
        /// nothing.
        /// </summary>
        public static void RemoveListener<MMEvent>(MMEventListener<MMEvent> listener) where MMEvent : struct
        {
            if (!_subscribersList.TryGetValue(typeof(MMEvent), out List<MMEventListenerBase> subscribers))
            {
                return;
            }

            int index = IndexOf(subscribers, listener);
            if (index >= 0)
            {
                subscribers.RemoveAt(index);
            }
        }

        /// <summary>
        /// Sends the event to every listener of its type. The listeners are read from a copy of the
        /// list, so a listener may start or stop listening while the event is delivered: one that
        /// stops before its turn does not get it, one that starts during delivery gets only the
        /// next events.
        /// </summary>
        public static void TriggerEvent<MMEvent>(MMEvent newEvent) where MMEvent : struct
        {
            if (!_subscribersList.TryGetValue(typeof(MMEvent), out List<MMEventListenerBase> subscribers)
                || subscribers.Count == 0)
            {
                return;
            }

            MMEventListenerBase[] listeners = subscribers.ToArray();
            for (int i = 0; i < listeners.Length; i++)
            {
                if (IndexOf(subscribers, listeners[i]) < 0)
                {
                    continue;
                }

                ((MMEventListener<MMEvent>)listeners[i]).OnMMEvent(newEvent);
            }
        }

        private static int IndexOf(List<MMEventListenerBase> subscribers, MMEventListenerBase listener)
        {
            for (int i = 0; i < subscribers.Count; i++)
            {
                if (ReferenceEquals(subscribers[i], listener))
                {
                    return i;
                }
            }

            return -1;
        }
    }

    /// <summary>
    /// The calls listeners use: this.MMEventStartListening&lt;E&gt;() in OnEnable and
    /// this.MMEventStopListening&lt;E&gt;() in OnDisable.
    /// </summary>
    public static class EventRegister
    {
        public static void MMEventStartListening<EventType>(this MMEventListener<EventType> caller) where EventType : struct
        {
            MMEventManager.AddListener<EventType>(caller);
        }

        public static void MMEventStopListening<EventType>(this MMEventListener<EventType> caller) where EventType : struct
        {
            MMEventManager.RemoveListener<EventType>(caller);
        }
    }
}
