/*
 * Holds activator animation parameter names as static strings, grouped in a nested class.
 */
using UnityEngine;

namespace SelveRa.EvbeLia
{
    public static class AnimationParameters
    {
        public static class ActivatorParameters
        {
            public static string B_SwitchOneTime = "SwitchOneTime";
            public static string B_SwitchState = "SwitchState";
        }
    }
}
