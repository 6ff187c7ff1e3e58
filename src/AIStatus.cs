/*
 * Nests three enumerations in one static class: the action states of an AI, and the kinds of gap
 * and obstacle a sensor reports.
 */
namespace SelveRa.EvbeLia
{
    public static class AIStatus
    {
        public enum AIActionStates
        {
            Ready,
            Paused,
            WaitActivation,
            Patrolling,
            Alerting,
            Hunting,
            Attacking,
            Searching,
            Sleeping
        };
        public enum SensorGap
        {
            /// <summary>
            /// None is value zero, so an unset SensorGap field reads as None.
            /// </summary>
            None,
            JumpableForward,
            NotJumpable,
            JumpableDown,
            JumpableForwardDown
        }
        public enum SensorObstacle
        {
            None,
            Jumpable,
            NotJumpable,
            Slope,
        }
    }
}
