using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Spine.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.Video;
using Xunit;
using static Host.MasterScene;
using Object = UnityEngine.Object;

namespace SelveRa.EvbeLia.Tests
{
    /// <summary>J29 achievements, J32 speedrun timer, FPS readout and profiler, frame limiter, screen FX, iCUE, video.</summary>
    public class SystemTests : GameTest
    {
        static int LogCount(string text)
        {
            lock (Debug.Logs) return Debug.Logs.Count(l => l.Contains(text));
        }

        /// <summary>A trigger zone of the given component, and a moving body that enters it on the next physics step.</summary>
        static T Zone<T>(string tag = "Untagged") where T : Component
        {
            var zone = new GameObject("Zone");
            zone.AddComponent<BoxCollider2D>().isTrigger = true;
            T component = zone.AddComponent<T>();
            return component;
        }

        static GameObject Body(string tag = "Untagged")
        {
            var body = new GameObject("Body") { tag = tag };
            body.AddComponent<Rigidbody2D>().gravityScale = 0;
            body.AddComponent<BoxCollider2D>();
            return body;
        }

        // ---- J29 ----

        [Fact]
        public void AchievementTriggerUnlocksOnceAfterItsDelay()
        {
            Boot();
            var trigger = Zone<AchievementTrigger>();
            Set(trigger, "_achievement", AchievementEvent.AchievementTypes.CompleteLevel3);
            Set(trigger, "_delay", 0.5f);
            GameObject body = Body();
            RunFrames(10);
            Assert.False(Logged("You just unlocked"));
            RunFrames(30);
            body.transform.position = new Vector3(10, 0, 0);
            RunFrames(5);
            body.transform.position = Vector3.zero;
            RunFrames(40);
            Assert.Equal(1, LogCount("You just unlocked: COMPLETE_LEVEL_3"));
        }

        [Fact]
        public void BirdCountIsRebuiltOnLoadAndLogAndDeathTotalsComeFromTheSave()
        {
            Boot();
            GameManager.Instance.CreateDynamicLevelSave("", "");
            LevelSave save = GameManager.Instance.DynamicLevelSave;
            save.BirdsActivatedDictionary["a"] = true;
            save.BirdsActivatedDictionary["b"] = false;
            save.BirdsActivatedDictionary["c"] = false;
            AchievementEvent.CheckObtain.Trigger(AchievementEvent.AchievementTypes.ScareBird);
            GameEvents.LoadGame.Trigger(save, "");
            AchievementEvent.CheckObtain.Trigger(AchievementEvent.AchievementTypes.ScareBird);
            Assert.False(Logged("SCARE_BIRD"));
            AchievementEvent.CheckObtain.Trigger(AchievementEvent.AchievementTypes.ScareBird);
            Assert.Equal(1, LogCount("You just unlocked: SCARE_BIRD"));

            GameManager.Instance.UnlockLog(3);
            AchievementEvent.CheckObtain.Trigger(AchievementEvent.AchievementTypes.ReadLog);
            GameManager.Instance.UnlockDeath(DieAbility.DeathType.Fall);
            AchievementEvent.CheckObtain.Trigger(AchievementEvent.AchievementTypes.PlayerDeath);
            Assert.True(Logged("You currently have 1 unlocked Logs."));
            Assert.True(Logged("You currently have 1 unlocked ways of death."));
            WaitForSaves();
        }
    }
}
