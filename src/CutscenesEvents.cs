/*
 * Declares a cutscene event type and its struct, which carries a strength and a time between
 * impulses and is broadcast through MMEventManager to listeners of that struct type.
 */
using MoreMountains.Tools;
using UnityEngine;

namespace SelveRa.EvbeLia
{
    public static class CutscenesEvents 
    {
        public enum CutscenesEventsTypes
        {
            LV2HChangePeriodicImpulse
        }

        public struct LV2HChangePeriodicImpulse
        {
            public CutscenesEventsTypes EventType { get; private set; }
            public float Strength;
            public float TimeBetweenImpulses;

            static LV2HChangePeriodicImpulse e;

            public LV2HChangePeriodicImpulse(float strength, float timeBetweenImpulses)
            {
                EventType = CutscenesEventsTypes.LV2HChangePeriodicImpulse;
                Strength = strength;
                TimeBetweenImpulses = timeBetweenImpulses;
            }

            /// <summary>
            /// Sets all three fields of the shared static instance before dispatching, so values
            /// from an earlier call never reach listeners.
            /// </summary>
            public static void Trigger(float strength, float timeBetweenImpulses)
            {
                e.EventType = CutscenesEventsTypes.LV2HChangePeriodicImpulse;
                e.Strength = strength;
                e.TimeBetweenImpulses = timeBetweenImpulses;
                MMEventManager.TriggerEvent(e);
            }
        }
    }
}
