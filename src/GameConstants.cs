/*
 * Holds static tuning values for slopes, collision skin and run input, plus three execution-order
 * numbers. They aren't const, so they can be changed at runtime.
 */
using UnityEngine;


namespace SelveRa.EvbeLia
{
    //Statics variabls game
    public static class GameConstants
    {
        public static float MAX_SLOPE_ANGLE = 30.0000f; 
        public static float MIN_SLOPE_HUNT = 10.0000f;
        public static float SKIN_WIDTH = 0.15f;
        public static float VERTICAL_COLLISION_MINIMUM_VALUE = 0.05f;
        public static float MIN_RUN_INPUT = 0.5f;
        public static int EXECUTION_ORDER_END = 100;
        /// <summary>
        /// The order runs START 0, MID 50, END 100.
        /// </summary>
        public static int EXECUTION_ORDER_START = 0;
        public static int EXECUTION_ORDER_MID = 50;

    }
}
