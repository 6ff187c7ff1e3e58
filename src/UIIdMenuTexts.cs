using System;

namespace SelveRa.EvbeLia
{
    /// <summary>
    /// Ids of the menu texts in Resources/MenuXML/Menu.xml. A label stores a Keys value and asks
    /// UITextsManager for textKeysArray[(int)key], so the XML id of each text is the name of its
    /// Keys value. Some callers index textKeysArray by number (StatisticsMenu 73-85, the locked
    /// log label 54): those values must keep their place.
    /// </summary>
    public static class UIIdMenuTexts
    {
        public enum Keys
        {
            // Main menu
            NEW_GAME,                           // 0
            CONTINUE,
            PLAY_A_LEVEL,
            READ_A_LOG,
            SETTINGS,
            CREDITS,
            EXIT,
            BACK,
            // Confirmation
            YES,
            NO,
            NEW_CAMPAIGN_MESSAGE,               // 10
            DOUBLE_CONFIRM_MESSAGE,
            CONFIRM_DELETE_SAVE_DATA_MESSAGE,
            // Pause menu
            RESUME,
            RESTART_CHECKPOINT,
            RESTART_LEVEL,
            MAIN_MENU,
            LOGS,
            // Settings
            CONTROLS,
            KEYBOARD,
            GAMEPAD,                            // 20
            VIDEO,
            AUDIO,
            LANGUAGE,
            STATISTICS,
            DELETE_SAVE_DATA,
            MASTER_VOLUME,
            MUSIC_VOLUME,
            EFFECTS_VOLUME,
            FULLSCREEN,
            RESOLUTION,                         // 30
            VSYNC,
            BRIGHTNESS,
            GRAIN,
            SPEEDRUN_TIMER,
            VIBRATION,
            RESET_TO_DEFAULT,
            // Controls (InputStatus.InputActions)
            MOVE_UP,
            MOVE_LEFT,
            MOVE_DOWN,
            MOVE_RIGHT,                         // 40
            AIM,
            ACTIVATE,
            HIDE,
            JUMP,
            SUICIDE,
            MELEE,
            SLOW_DOWN,
            EQUIPMENT_BUTTON_1,
            EQUIPMENT_BUTTON_2,
            FREE,                               // 50
            PRESS_A_KEY,
            // Logs
            LOG,
            PAGE,
            LOCKED,                             // 54, TextUIElementV2LogMenu
            // Levels
            LEVEL_0,
            LEVEL_1,
            LEVEL_2,
            LEVEL_3,
            LEVEL_4,
            LEVEL_5,                            // 60
            // Languages (SettingsStatus.Language)
            LANGUAGE_EN,
            LANGUAGE_IT,
            LANGUAGE_KR,
            LANGUAGE_DE,
            LANGUAGE_FR,
            LANGUAGE_ES,
            LOADING,
            ON,
            OFF,
            // Final choice
            DESTROY,                            // 70
            DESTROY_SENTENCE,
            CONTROL_SENTENCE,
            // Statistics (StatisticsMenu)
            TOTAL_TIME,                         // 73
            KILLS,
            DEATHS,
            ENEMIES_FREED,
            CONTROLLED_ENEMIES,
            TOTAL_DISTANCE,
            ABSORBED_BULLETS,
            RELEASED_BULLETS,                   // 80
            ALTERNATIVE_FIRES,
            TORERO_JUMPS,
            CAMPAIGN_COMPLETED,
            CAMPAIGN_NOT_COMPLETED,
            CAMPAIGN_LEVEL,                     // 85
            GENERAL_STATISTICS,
            CAMPAIGN_STATISTICS,
        }

        /// <summary>
        /// Menu pages a UISelector can follow; NONE (the default) follows every page.
        /// </summary>
        public enum MenuPageID
        {
            NONE,
        }

        /// <summary>
        /// The XML id of each Keys value, in the order of Keys.
        /// </summary>
        public static string[] textKeysArray = Enum.GetNames(typeof(Keys));

        /// <summary>
        /// The sentences shown in turn when the player refuses to choose at the end, before the
        /// Free prompt turns into Destroy.
        /// </summary>
        public static string[] FreeSentence = { "FREE_SENTENCE_1", "FREE_SENTENCE_2", "FREE_SENTENCE_3" };
    }
}
