using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using Object = UnityEngine.Object;
using static SelveRa.EvbeLia.Tests.CutsceneLevel3to5Tests;

namespace SelveRa.EvbeLia.Tests
{
    public partial class Scratch3to5 : GameTest
    {
        [Fact]
        public void S_LV3AMicro1()
        {
            var t = new CutsceneLevel3to5Tests();
            Character p = t.LevelP();
            var c = Build<LV3AMicroInteraction1>(3f);
            Spine.Unity.SkeletonAnimation v = G<Spine.Unity.SkeletonAnimation>(c, "_villager");
            v.transform.position = new Vector3(6, 0, 0);
            AtP(c, "_villagerStartWalkPosition", 5f); AtP(c, "_villagerFinalPosition", 4f);
            Set(c, "_villagerWavingArmsAnimationName", "wave");
            c.gameObject.SetActive(true);
            RunFrames(2);
            WalkP(() => p.transform.position.x > 3f);
            RunUntil(() => v.AnimationName == "wave", 600);
            GameManager.Instance.SaveGame("cp", "");
            WaitForSaves();
            Assert.Equal(1, GameManager.Instance.DynamicLevelSave.Cutscenes[c.GetComponent<UUID>().ID]);
        }
    }
}
