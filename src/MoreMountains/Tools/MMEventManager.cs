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
}
