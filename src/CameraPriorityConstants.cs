/*
 * Priority values that the camera triggers give to Cinemachine virtual cameras to choose which one
 * is live.
 */
using UnityEngine;

namespace SelveRa.EvbeLia
{    
    public static class CameraPriorityConstants
    {
        public static int DISABLED = 0;
        public static int SCRIPTED = 50;
        public static int ACTIVE = 100;
    }
}
