/*
 * Receives achievement check events through the MoreMountains event system and turns each
 * requested achievement type into an unlock call, and every unlock path reports through Debug.Log.
 * Log reads and player deaths report running totals taken from GameManager, while scared birds are
 * counted here and compared with the number of birds in the current DynamicLevelSave. Listening
 * starts in OnEnable and stops in OnDisable, and a LoadGame event rebuilds the bird count from the
 * saved dictionary so earlier scares count after a reload.
 */
using UnityEngine;
using System;
using MoreMountains.Tools;

namespace SelveRa.EvbeLia
{
    public class AchievementManager : MonoBehaviour, MMEventListener<AchievementEvent.CheckObtain>, MMEventListener<GameEvents.LoadGame>
    {
        /// <summary>
        /// Achievement identifiers; UnlockAchievement prints the member name via Enum.GetName, so
        /// renaming a member changes the logged text. None sits at value 0 and is never passed by
        /// the handlers here.
        /// </summary>
        private enum AchievementNames
        {
            None,
            COMPLETE_PROLOGUE,
            COMPLETE_LEVEL_1,
            COMPLETE_LEVEL_2,
            COMPLETE_LEVEL_3,
            COMPLETE_LEVEL_4,
            COMPLETE_LEVEL_5,
            COMPLETE_GAME,
            REACH_ENDING_A,
            REACH_ENDING_B,
            REACH_ENDING_C,
            UNLOCK_FIRST_LOG,
            UNLOCK_HALF_LOGS,
            UNLOCK_ALL_LOGS,
            CRACK_CORE_CODE,
            OBTAIN_DRIVEGUN,
            FREE_ENEMY,
            TORERO_JUMP,
            SCARE_BIRD,
            FRIENDLY_ANDROID,
            IRON_MICKEY,
            TRUE_LOVE,
            FIND_MAKERS,
            PLAYER_DEATH,
            PROLOGUE_DEATH,
        }
        private enum StatsNames
        {
            UNLOCKED_LOGS,
            WAYS_OF_DEATH,
        }
        public static int TORERO_JUMP_TARGET = 20;

        /// <summary>
        /// Birds scared so far in the loaded save; it goes up by one per ScareBird event and is
        /// recomputed on LoadGame.
        /// </summary>
        private int _currentBirdsScared;
        
        void Start()
        {
        }

        /// <summary>
        /// Logs the enum member's name, so COMPLETE_LEVEL_1 is logged as "You just unlocked:
        /// COMPLETE_LEVEL_1".
        /// </summary>
        private void UnlockAchievement(AchievementNames name)
        {
            Debug.Log("You just unlocked: " + Enum.GetName(typeof(AchievementNames), name));
        }

        /// <summary>
        /// Counts nothing itself; the total shown is whatever GameManager reports at the moment the
        /// ReadLog event arrives.
        /// </summary>
        private void UnlockLogAchievement()
        {
            Debug.Log($"You just unlocked a new Log. You currently have {GameManager.Instance.GetUnlockedLogs()} unlocked Logs.");
        }

        /// <summary>
        /// As with logs, the total comes from GameManager.GetUnlockedDeath at the time of the
        /// PlayerDeath event.
        /// </summary>
        private void UnlockDeathAchievement()
        {
            Debug.Log($"You just unlocked a new way of dying. You currently have {GameManager.Instance.GetUnlockedDeath()} unlocked ways of death.");
        }

        /// <summary>
        /// Counts one scare, then unlocks SCARE_BIRD when the count equals the number of entries in
        /// BirdsActivatedDictionary. With 4 birds in the dictionary and 3 already scared after a
        /// load, the next scare makes the count 4 and unlocks it. DynamicLevelSave must be non-null
        /// when a ScareBird event arrives, since the comparison reads it directly.
        /// </summary>
        private void UnlockBirdAchievement()
        {
            _currentBirdsScared++;
            Debug.Log($"You just scared one bird. You currently have scared{_currentBirdsScared} birds.");

            if (_currentBirdsScared == GameManager.Instance.DynamicLevelSave.BirdsActivatedDictionary.Count)
            {
                UnlockAchievement(AchievementNames.SCARE_BIRD);
            }
        }

        //ENABLE-DISABLE LISTENING
        void OnEnable()
        {
            // Registration is paired with OnDisable so a disabled or destroyed manager stops
            // receiving these events.
            this.MMEventStartListening<AchievementEvent.CheckObtain>();
            this.MMEventStartListening<GameEvents.LoadGame>();
        }
        void OnDisable()
        {
            this.MMEventStopListening<AchievementEvent.CheckObtain>();
            this.MMEventStopListening<GameEvents.LoadGame>();
        }

        //GET EVENTS 
        public void OnMMEvent(AchievementEvent.CheckObtain eventType)
        {
            // One branch per AchievementTypes value. ReadLog, PlayerDeath and ScareBird go to the
            // counting helpers instead of a fixed achievement, and any type without a branch is
            // ignored.
            if (eventType.AchievementType == AchievementEvent.AchievementTypes.CompletePrologue)
            {
                UnlockAchievement(AchievementNames.COMPLETE_PROLOGUE);
            }
            else if (eventType.AchievementType == AchievementEvent.AchievementTypes.CompleteLevel1)
            {
                UnlockAchievement(AchievementNames.COMPLETE_LEVEL_1);
            }
            else if(eventType.AchievementType == AchievementEvent.AchievementTypes.CompleteLevel2)
            {
                UnlockAchievement(AchievementNames.COMPLETE_LEVEL_2);
            }
            else if(eventType.AchievementType == AchievementEvent.AchievementTypes.CompleteLevel3)
            {
                UnlockAchievement(AchievementNames.COMPLETE_LEVEL_3);
            }
            else if(eventType.AchievementType == AchievementEvent.AchievementTypes.CompleteLevel4)
            {
                UnlockAchievement(AchievementNames.COMPLETE_LEVEL_4);
            }
            else if (eventType.AchievementType == AchievementEvent.AchievementTypes.CompleteLevel5)
            {
                UnlockAchievement(AchievementNames.COMPLETE_LEVEL_5);
            }
            else if (eventType.AchievementType == AchievementEvent.AchievementTypes.CompleteGame)
            {
                UnlockAchievement(AchievementNames.COMPLETE_GAME);
            }
            else if (eventType.AchievementType == AchievementEvent.AchievementTypes.ReachEndingA)
            {
                UnlockAchievement(AchievementNames.REACH_ENDING_A);
            }
            else if (eventType.AchievementType == AchievementEvent.AchievementTypes.ReachEndingB)
            {
                UnlockAchievement(AchievementNames.REACH_ENDING_B);
            }
            else if (eventType.AchievementType == AchievementEvent.AchievementTypes.ReachEndingC)
            {
                UnlockAchievement(AchievementNames.REACH_ENDING_C);
            }
            else if (eventType.AchievementType == AchievementEvent.AchievementTypes.ReadLog)
            {
                UnlockLogAchievement();
            }
            else if (eventType.AchievementType == AchievementEvent.AchievementTypes.PlayerDeath)
            {
                UnlockDeathAchievement();
            }
            else if (eventType.AchievementType == AchievementEvent.AchievementTypes.CrackCoreCode)
            {
                UnlockAchievement(AchievementNames.CRACK_CORE_CODE);
            }
            else if (eventType.AchievementType == AchievementEvent.AchievementTypes.ObtainDrivegun)
            {
                UnlockAchievement(AchievementNames.OBTAIN_DRIVEGUN);
            }
            else if (eventType.AchievementType == AchievementEvent.AchievementTypes.FreeEnemy)
            {
                UnlockAchievement(AchievementNames.FREE_ENEMY);
            }
            else if (eventType.AchievementType == AchievementEvent.AchievementTypes.ToreroJump)
            {
                UnlockAchievement(AchievementNames.TORERO_JUMP);
            }
            else if (eventType.AchievementType == AchievementEvent.AchievementTypes.ScareBird)
            {
                UnlockBirdAchievement();
            }
            else if (eventType.AchievementType == AchievementEvent.AchievementTypes.FriendlyAndroid)
            {
                UnlockAchievement(AchievementNames.FRIENDLY_ANDROID);
            }
            else if (eventType.AchievementType == AchievementEvent.AchievementTypes.IronMickey)
            {
                UnlockAchievement(AchievementNames.IRON_MICKEY);
            }
            else if (eventType.AchievementType == AchievementEvent.AchievementTypes.TrueLove)
            {
                UnlockAchievement(AchievementNames.TRUE_LOVE);
            }
            else if (eventType.AchievementType == AchievementEvent.AchievementTypes.FindMakers)
            {
                UnlockAchievement(AchievementNames.FIND_MAKERS);
            }
            else if (eventType.AchievementType == AchievementEvent.AchievementTypes.PrologueDeath)
            {
                UnlockAchievement(AchievementNames.PROLOGUE_DEATH);
            }
        }

        /// <summary>
        /// Rebuilds the bird counter from the save: it restarts at zero and counts entries whose
        /// value is true, so {a: true, b: false, c: true} gives 2. If DynamicLevelSave is null, the
        /// previous count is kept.
        /// </summary>
        public void OnMMEvent(GameEvents.LoadGame eventType)
        {
            if (GameManager.Instance.DynamicLevelSave != null)
            {
                _currentBirdsScared = 0;

                foreach (var bird in GameManager.Instance.DynamicLevelSave.BirdsActivatedDictionary)
                {
                    if (bird.Value)
                    {
                        _currentBirdsScared++;
                    }
                }
            }
        }
    }
}
