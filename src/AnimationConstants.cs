/*
 * Collects shared animation values: track numbers, blend alphas, mix times, and the names used by
 * the drive gun and target animators.
 */
using UnityEngine;

namespace SelveRa.EvbeLia
{
    public static class AnimationConstants
    {
        //Tracks
        public enum Tracks
        {
            BASE,    //track index 0
            OVERRIDE_LOW_1,  //track index 1
            OVERRIDE_LOW_2,  //track index 2
            OVERRIDE_LOW_3,  //track index 3
            OVERRIDE_MID_1,  //track index 4
            OVERRIDE_MID_2,  //track index 5
            OVERRIDE_MID_3,  //track index 6
            OVERRIDE_HIGH_1,  //track index 7
            OVERRIDE_HIGH_2,  //track index 8
            OVERRIDE_HIGH_3,  //track index 9
        }
        /// <summary>
        /// The track numbers step by ten in three bands, low from 0, mid from 50 and high from 100,
        /// each ordered base, one-shot, cloaking, override-set and override-add; for example
        /// OVERRIDE_ADD_MID_TRACK is 50 plus 40, which gives 90.
        /// </summary>
        public const int BASE_LOW_TRACK = 0;
        public const int ONE_SHOT_LOW_TRACK = 10;
        public const int CLOAKING_LOW_TRACK = 20;
        public const int OVERRIDE_SET_LOW_TRACK = 30;
        public const int OVERRIDE_ADD_LOW_TRACK = 40;

        public const int BASE_MID_TRACK = 50;
        public const int ONE_SHOT_MID_TRACK = 60;
        public const int CLOAKING_MID_TRACK = 70;
        public const int OVERRIDE_SET_MID_TRACK = 80;
        public const int OVERRIDE_ADD_MID_TRACK = 90;

        public const int BASE_HIGH_TRACK = 100;
        public const int ONE_SHOT_HIGH_TRACK = 110;
        public const int CLOAKING_HIGH_TRACK = 120;
        public const int OVERRIDE_SET_HIGH_TRACK = 130;
        public const int OVERRIDE_ADD_HIGH_TRACK = 140;

        /// <summary>
        /// Same number as CLOAKING_LOW_TRACK, and MELEE_BODY_TRACK below equals
        /// OVERRIDE_SET_LOW_TRACK, so each pair addresses one track.
        /// </summary>
        public const int MELEE_ARM_TRACK = 20;
        public const int MELEE_BODY_TRACK = 30;

        //Alpha
        public const float ALPHA_ZERO = 0.0f;
        /// <summary>
        /// Weights rise in quarter steps from ALPHA_ZERO at 0 to ALPHA_FULL at 1.
        /// </summary>
        public const float ALPHA_LOW = 0.25f;
        public const float ALPHA_MEDIUM = 0.5f;
        public const float ALPHA_HIGH = 0.75f;
        public const float ALPHA_FULL = 1.0f;

        //MixTime
        public const float NORMAL_MIX_TIME = 0.2f;
        /// <summary>
        /// Each step halves the one before: 0.2, 0.1, 0.05, then zero for no blending.
        /// </summary>
        public const float MID_MIX_TIME = 0.1f;
        public const float SHORT_MIX_TIME = 0.05f;
        public const float NO_MIX_TIME = 0.0f;

        //AnimatorParameters
        public const string AC_TRIGGER = "Trigger";
        public const string AC_PARTIAL_OPEN = "Partial Open";
        public const string AC_FULL_OPEN = "Full Open";
        public const string AC_RESET = "Reset";

        //Aimsight Animator;
        public enum AimsightStatus { None, Invisible, Unlocked, EnemyLocked, MachineryLocked, LightLocked, Lightdriving }

        /// <summary>
        /// Has the same text as ANIM_TARGET_VISIBLE below.
        /// </summary>
        public const string ANIM_DRIVEGUN_VISIBLE = "Visible";
        public const string ANIM_DRIVEGUN_LOCKLIGHT = "LockLight";
        public const string ANIM_DRIVEGUN_LOCKENEMY = "LockEnemy";
        public const string ANIM_DRIVEGUN_LOCKMACHINERY = "LockMachinery";
        public const string ANIM_DRIVEGUN_LIGHTDRIVING = "Lightdriving";
        public const string ANIM_DRIVEGUN_WEAKLIGHT = "WeakLight";

        public const string ANIM_TARGET_VISIBLE = "Visible";
        public const string ANIM_TARGET_LOCKED = "Locked";
        public const string AS_TARGET_INVISIBLE = "Invisible";
        public const string AS_TARGET_TURN_VISIBLE = "Turn Visible";
    }
}
