/*
 * Holds the string names of overridable bones as static fields, mostly names ending in Override
 * plus two bone names, for code elsewhere to look them up.
 */
using UnityEngine;

namespace SelveRa.EvbeLia
{
    public static class OverridableBones
    {
        public static string RIGHT_SHOULDER = "RightShoulderOverride";
        public static string LEFT_HAND_IK = "LeftHandIKOverride";
        public static string SPINEUP = "SpineUpOverride";
        public static string SPINEDOWN = "SpineDownOverride";
        public static string NECK = "NeckOverride";
        public static string LEFT_HAND_FINGER = "Sev_finger_1_r";
        public static string EYE = "Sev_eye";
    }
}
