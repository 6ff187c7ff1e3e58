/*
 * Nests language and tutorial enums in a static class, beside a separate video player action enum;
 * en comes first, so it is the default language.
 */
using UnityEngine;

namespace SelveRa.EvbeLia
{
    public static class SettingsStatus
    {
        public enum Language
        {
            en, //english
            it, //italian
            kr, //korean
            de, //German
            fr, //French
            es, //Español
        }

        public enum TutorialID
        {
            Interact,
            Hide,
            Teleport,
            DriveGunAbsorb,
            DriveGunRelease,
            DriveGunControl,
            DestroyByControl,
            LoreContainer,
            HideWithDrivegun,
            DrivegunAbsorbHold,
            DrivegunReleaseHold,
            DrivegunAlternativeFire,
            EnemyInteract,
            DrivegunReleasePrologue,
            /// <summary>
            /// None is value 14, not zero, so an unset TutorialID reads as Interact rather than
            /// None.
            /// </summary>
            None,
            WeakLight,
            HideUnderLight,
            Companion,
            LaserSensor,
            MeleeAttack,
            TutorialDrivegunPreFree,
            TutorialDrivegunFree
        }
    }

    /// <summary>
    /// Marked serializable, unlike the other enums here; None is value zero, so it is the default.
    /// </summary>
    [System.Serializable]
    public enum VideoPlayerAction
    {
        None,
        Stop,
        Pause
    }
}
