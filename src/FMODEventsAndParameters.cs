/*
 * Collects, as public static fields, the audio event names, local and global parameter names and
 * mixer bus paths used by sound code, plus a list of sounds that can be requested. Event names are
 * grouped by owner: main character, helper, sentinel and drone. The event fields hold bare names,
 * while the bus fields hold full "bus:/" paths. No field is const or readonly, so any code can
 * reassign one at runtime, and every reader then sees the new value. Several names repeat across
 * groups, so a lookup by string alone can't tell which group a sound came from.
 */
namespace SelveRa.EvbeLia
{
    /// <summary>
    /// Every member is static, so an instance of this class carries no data of its own.
    /// </summary>
    public class FMODEventsAndParameters
    {
        /// <summary>
        /// The enum is separate from the string fields. Nothing here maps a member to an event
        /// name, so adding a member links it to no sound.
        /// </summary>
        public enum RequestableSounds
        {
            /// <summary>
            /// None is the first member, so it has the value 0 and is what
            /// default(RequestableSounds) gives.
            /// </summary>
            None,
            /// <summary>
            /// The members take consecutive values from Explosion at 1 up to DarkLight at 13, so
            /// reordering or inserting members changes the stored numbers.
            /// </summary>
            Explosion,
            Free,
            Destroy,
            FreeEnd,
            DestroyEnd,
            ControlEnd,
            MoveFly,
            IdleFly,
            DeadFly,
            DeathFall,
            SlopeStart,
            SlopeEnd,
            /// <summary>
            /// The enum has fourteen members in all, counting None.
            /// </summary>
            DarkLight
        }


        /******************************************************EVENTS NAMES*****************
         ******************************************************EVENTS NAMES*****************
         ******************************************************EVENTS NAMES**************** */
        #region MAIN_CHARACTER
        public static string
            SE_M_FOOTSTEP = "step",
            SE_M_NOGUN_JUMP = "nogun_jump1",
            SE_M_NOGUN_JUMP_2 = "nogun_jump2",
            SE_M_JUMP_IDLE_START = "jump1",
            SE_M_JUMP_RUN_START = "jump2",
            SE_M_LANDING = "landing",
            SE_M_NOGUN_LANDING = "nogun_falling",
            SE_M_NOGUN_LANDING_HIGHER = "falling_down_higher_distance",
            SE_M_NOGUN_LANDING_HIGHEST = "falling_down_higher_distance2",
            SE_M_CLIMBING = "climbing",
            SE_M_NOGUN_CLIMBING = "nogun_climbing",
            SE_M_CLIMBING_DOWN = "climbing_down",
            SE_M_HANGING_INBETWEEN = "hanging_inbetween",
            SE_M_HANGING_INBETWEEN_TORSO = "hanging_inbetween_torso2",
            SE_M_HANGING = "hanging",
            SE_M_DIE_FROM_GENERIC = "death_drive_gun2",
            SE_M_NOGUN_DIE_FROM_GENERIC = "nogoun_death_drivegun2",
            SE_M_DIE_FROM_MELEE_BACK = "death_melee2",
            SE_M_NOGUN_DIE_FROM_MELEE_BACK = "nogun_death_melee2",
            SE_M_DIE_FROM_MELEE_FRONT = "death_melee1",
            SE_M_NOGUN_DIE_FROM_MELEE_FRONT = "nogun_death_melee1",
            SE_M_DIE_FROM_DARK_LIGHT = "death_dark_light",
            SE_M_FREEZING = "freezing",
            SE_M_REACTIVATION = "reactivation",
            SE_M_DIE_FALL = "death_fall",
            SE_M_LIMPING_WALK = "si_alza_claudicante_camminata",
            SE_M_LIMPING_WALK_START = "si_alza_claudicante_start",
            SE_M_LIMPING_WALK_IDLE = "si_alza_claudicante_idle",
            SE_M_LIMPING_WALK_IDLE_2 = "si_alza_claudicante_idle2",
            SE_M_STORM_WALK = "storm_walkcycle",
            SE_M_STORM_IDLE_2 = "storm_idle",
            SE_M_SNEAKY_WALK = "nogun_walkcycle_sneaky3",
            SE_M_SNEAKY_WALK_IDLE = "nogun_walkcycle_sneaky1",
            SE_M_SNEAKY_WALK_IDLE_2 = "nogun_walkcycle_sneaky5",
            SE_M_SNEAKY_WALK_START = "nogun_walkcycle_sneaky2",
            SE_M_SI_ALZA_CLAUDICANTE_ACTIVATOR = "si_alza_claudicante_activator",
            SE_M_INTRO = "Intro",
            SE_M_WAKING_FROM_FAINTING = "waking_from_fainting";       
        #endregion

        #region HELPER
        /// <summary>
        /// Helper names overlap with other groups: "landing" also appears in the main character and
        /// sentinel groups, "being_shoot_1", "runcycle" and "melee_attack_run" also appear in the
        /// sentinel group, and SE_H_SCRATCHING_IDLE and SE_H_SCRACTHING spell their names
        /// differently.
        /// </summary>
        public static string 
            SE_H_FOOTSTEP  =  "step_front",
            SE_H_BARKING = "barking",
            SE_H_DEATH_MIND_CONTROL = "death_mind_control2",
            SE_H_STUN = "stun2",
            SE_H_HOWLING = "howling",
            SE_H_JUMP = "jump",
            SE_H_LANDING = "landing",
            SE_H_SCRATCHING_IDLE = "scracthing_idle",
            SE_H_SCRACTHING = "scratching1",
            SE_H_PRESTATE = "pre_state",
            SE_H_PRESTATE_2 = "pre_state2",
            SE_H_MELEE_ATTACK = "melee_attack_2",
            SE_H_MELEE_RUN = "melee_attack_run",
            SE_H_BEING_SHOOT = "being_shoot_1",
            SE_H_DEATH_DARK_LIGHT = "dark_light2",
            SE_H_FREEING = "freeing1",
            SE_H_WALKING = "walkcycke2",
            SE_H_RUNNING = "runcycle",
            SE_H_DEATH_MELEE = "death_by_melee",
            SE_H_DEATH_BY_FALL = "falling_from_higher";
        #endregion

        #region SENTINEL
        /// <summary>
        /// Sentinel names share strings with the drone group ("melee_attack", "stun", "pre_hunt"
        /// and both "can't_reach_sev" names), so changing one of these strings here doesn't change
        /// the drone's copy.
        /// </summary>
        public static string
            SE_S_FOOTSTEP = "step1",
            SE_S_WALK = "walkcycle",
            SE_S_WALK_BACK = "walking_back",
            SE_S_RUN = "runcycle",
            SE_S_RUN_BACK = "running_back",
            SE_S_LANDING = "landing",
            SE_S_MELEE_ATTACK = "melee_attack",
            SE_S_MELEE_ATTACK_RUN = "melee_attack_run",
            SE_S_STUN = "stun",
            SE_S_BEING_SHOOT = "being_shoot_1",
            SE_S_DEATH_MIND_CONTROL = "death_mind_control1",
            SE_S_DEATH_MELEE_FRONT = "death_melee4",
            SE_S_DEATH_MELEE_BACK = "death_melee5",
            SE_S_DEATH_BY_FALL = "death_from_falling",
            SE_S_PRE_HUNT = "pre_hunt",
            SE_S_CANT_REACH_1 = "can't_reach_sev1",
            SE_S_CANT_REACH_2 = "can't_reach_sev2" ,
            SE_S_CELEBRATING = "celebrating";
        #endregion

        #region DRONE
        /// <summary>
        /// SE_D_CELEBRATING is "celebrating(real)", which differs from the sentinel's
        /// "celebrating". Both drone "can't_reach" names match the sentinel's values exactly.
        /// </summary>
        public static string
            SE_D_BEING_SHOOT = "being_shoot_2",
            SE_D_CANT_REACH_1 = "can't_reach_sev1",
            SE_D_CANT_REACH_2 = "can't_reach_sev2",
            SE_D_COLLISION = "collision",
            SE_D_DEATH_MELEE_BACK = "death_melee_back",
            SE_D_DEATH_MELEE_FRONT = "death_melee_front",
            SE_D_DEATH_MIND_CONTROL = "death_mind_control",
            SE_D_FLYING_1 = "flying1",
            SE_D_FLYING_2 = "flying2",
            SE_D_FLYING_3 = "flying3",
            SE_D_FLYING_4 = "flying4",
            SE_D_FREEING_1 = "freeing_idle",
            SE_D_IDLE = "idle",
            SE_D_MELEE_ATTACK = "melee_attack",
            SE_D_STUN = "stun",
            SE_D_PRE_HUNT = "pre_hunt",
            SE_D_CELEBRATING ="celebrating(real)";
        #endregion

        /******************************************************PARAMETERS NAMES*************
         ******************************************************PARAMETERS NAMES*************
         ******************************************************PARAMETERS NAMES*************/
        #region PARAMETERS
        public static string 
            P_DISTANCE_ATTENUATION_ACTIVE = "DistanceAttenuationActive",
            P_TO_OUTRO = "ToOutro",
            P_ENEMY_PRESENCE="EnemyPresence",
            P_SOUND_VERSION ="SoundVersion",
            P_DISTANCE="Distance";
        #endregion
        /******************************************************GLOBAL PARAMETERS NAMES**
         ******************************************************GLOBAL PARAMETERS NAMES**
         ******************************************************GLOBAL PARAMETERS NAMES*/
        #region GLOBAL PARAMETERS
        public static string
            GP_ZERO_LIGHT_DISTORTION = "ZeroLightDistortion",
            GP_IS_CHARACTER_HIDING = "IsCharacterHiding",
            GP_ENEMY_MUSIC_MUTABLE = "EnemyMusicMutable",
            GP_MUTE_ON_PAUSE = "MuteOnPause",
            GP_AMBIENT_MUSIC_MUTABLE= "AmbientMusicMutable";
        #endregion

        /// <summary>
        /// The bus paths nest: Music and VFX sit under Master, so anything applied to BUS_MASTER
        /// covers the other two.
        /// </summary>
        public static string BUS_MASTER = "bus:/Master", BUS_MUSIC = "bus:/Master/Music", BUS_VFX = "bus:/Master/VFX";


        /// <summary>
        /// This is a plain float, so it can also be changed at runtime. No unit is stated here.
        /// </summary>
        public static float SOUND_SPATIALIZATION_UPDATE_TIME = 0.2f;
    }
}
