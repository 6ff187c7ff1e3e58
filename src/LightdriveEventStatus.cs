/*
 * Lists what a lightdrive event does, Control, Free or Destroy, and its completion status: Start,
 * Ongoing, Completed or Interrupted.
 */
using UnityEngine;

namespace SelveRa.EvbeLia
{
    public static class LightdriveEventStatus
    {
        public enum LightdriveEventType
        {
            Control,
            Free,
            Destroy
        }

        public enum LightdriveCompletionStatus
        {
            Start,
            Ongoing,
            Completed,
            Interrupted
        }
    }
}
