/*
 * Defines the achievement identifiers and the CheckObtain event that carries one of them through
 * MMEventManager to every listener registered for that struct type. The static Trigger rewrites
 * one shared instance and dispatches it, while the constructor builds an instance directly.
 */
using MoreMountains.Tools;
using UnityEngine;

namespace SelveRa.EvbeLia
{
    public static class AchievementEvent
    {
        public enum AchievementTypes
        {
            None, CompletePrologue, CompleteLevel1, CompleteLevel2, CompleteLevel3, CompleteLevel4, CompleteLevel5, CompleteGame, ReachEndingA, ReachEndingB, ReachEndingC, ReadLog, CrackCoreCode, ObtainDrivegun, FreeEnemy,
            ToreroJump, ScareBird, FriendlyAndroid, IronMickey, TrueLove, FindMakers, PlayerDeath, PrologueDeath
        }

        public struct CheckObtain
        {
            public AchievementTypes AchievementType { get; private set; }

            /// <summary>
            /// Shared instance that each Trigger call overwrites and dispatches, instead of
            /// building a new value.
            /// </summary>
            static CheckObtain e;

            public CheckObtain(AchievementTypes achievementType)
            {
                this.AchievementType = achievementType;
            }

            public static void Trigger(AchievementTypes achievementType)
            {
                e.AchievementType = achievementType;
                MMEventManager.TriggerEvent(e);
            }
        }
    }
}
