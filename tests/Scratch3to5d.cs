using System;
using System.Collections.Generic;
using System.Reflection;
using MoreMountains.Tools;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using Xunit.Abstractions;
using Object = UnityEngine.Object;

namespace SelveRa.EvbeLia.Tests
{
    public partial class CutsceneLevel3to5Tests
    {
        sealed class Counter : MMEventListener<UIEvents.CutsceneStart>, MMEventListener<UIEvents.CutsceneEnd>
        {
            public int Starts, Ends;
            public void OnMMEvent(UIEvents.CutsceneStart e) => Starts++;
            public void OnMMEvent(UIEvents.CutsceneEnd e) => Ends++;
            public Counter() { this.MMEventStartListening<UIEvents.CutsceneStart>(); this.MMEventStartListening<UIEvents.CutsceneEnd>(); }
        }

        static Character Level(Action pools = null, bool gun = true)
        {
            Host.MasterScene.Boot(Application.persistentDataPath);
            RunUntil(() => GameManager.Instance != null && GameManager.Instance.FilesLoaded, 300);
            EnemyPrefabs.UsePrefab(PooledTypes.Types.DarkLightAgent, EnemyPrefabs.DarkLightAgent());
            EnemyPrefabs.UsePrefab(PooledTypes.Types.DarkLightNode, EnemyPrefabs.DarkLightNode());
            pools?.Invoke();
            Character player = CutsceneTests.StartLevel(() => GameManager.Instance.PlayLevel(1), gun);
            if (gun) player.AddEquipment();
            KeepPlayerStandInsOut(player);
            return player;
        }

        static void Log(string s) => Console.WriteLine(s);

        [Fact]
        public void S_LV5CMicro()
        {
            Character p = Level();
            var c = Build<LV5CMicroInteraction1>(2f);
            GameObject sp = new GameObject("Spawner"); sp.SetActive(false); sp.AddComponent<UUID>();
            var spawner = sp.AddComponent<DarkLightSpawnerV2>();
            CutsceneTests.Finish(sp);
            Set(spawner, "_pooledType", PooledTypes.Types.DarkLightAgent);
            Set(spawner, "_spawnOnStart", false);
            sp.SetActive(true);
            Get<List<DarkLightSpawnerV2>>(c, "_darkLightSpawners").Add(spawner);
            var sprite = CutsceneTests.Child(c.gameObject, "Lightning1").AddComponent<SpriteRenderer>();
            Get<List<SpriteRenderer>>(c, "_firstLightningSprites").Add(sprite);
            Set(c, "_darkLightSpawnerDelayActivation", 2f);
            c.gameObject.SetActive(true);
            Get<Transform>(c, "_finalLightningPosition").position = new Vector3(3f, 0, 0);
            RunFrames(2);
            Walk(() => Get<GameObject>(c, "_firstLightningAnimator").activeSelf, 300);
            sprite.color = new Color(1, 1, 1, 0);  // the lightning animation fades it
            Walk(() => p.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Script, 300);
            Log("script at " + p.transform.position);
            RunUntil(() => p.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Normal, 900);
            Assert.True(spawner.Spawned);
            GameManager.Instance.SaveGame("checkpoint", "");
            Assert.Equal(1, GameManager.Instance.DynamicLevelSave.Cutscenes[c.GetComponent<UUID>().ID]);
        }
    }
}
namespace SelveRa.EvbeLia.Tests
{
    public partial class CutsceneLevel3to5Tests
    {
        static void DumpErrors() { lock (Debug.Logs) foreach (var l in Debug.Logs) if (l.Contains("Exception") || l.Contains("rror")) Console.WriteLine("LOG: " + l.Substring(0, Math.Min(l.Length, 600))); }

        [Fact]
        public void S_LV4D()
        {
            Character p = Level();
            var counter = new Counter();
            var c = Build<LV4DCutsceneActivator1>(5f);
            var sealedB = Get<LV4DCutsceneSealedBarrier>(c, "_sealedBarrier");
            Get<AnimationClip>(sealedB, "_partialOpen").length = 2f;
            Get<AnimationClip>(sealedB, "_fullOpen").length = 3f;
            c.gameObject.SetActive(true);
            RunFrames(2);
            c.Switch((InteractiveElement)null);
            Assert.Equal(1, counter.Starts);
            RunUntil(() => counter.Ends == 1, 60 * 15);
            DumpErrors();
            Assert.True(Get<Animator>(sealedB, "_sealedBarrierAnimator").GetBool("Partial Open"));
            Log("barrier " + Get<Barrier>(c, "_barrier").GetState());
            GameManager.Instance.SaveGame("checkpoint", "");
            Assert.True(GameManager.Instance.DynamicLevelSave.ActiveElementsDictionary[c.ElementID]);
        }
    }
}
namespace SelveRa.EvbeLia.Tests
{
    public partial class CutsceneLevel3to5Tests
    {
        /// <summary>A skeleton data asset holding the named animations (durations as the art holds them).</summary>
        static Spine.Unity.SkeletonDataAsset Skeleton(string name, params (string, float)[] animations)
        {
            var asset = ScriptableObject.CreateInstance<Spine.Unity.SkeletonDataAsset>();
            asset.name = name;
            foreach (var (n, d) in animations) asset.GetSkeletonData(true).Animations.Add(new Spine.Animation(n, d));
            return asset;
        }

        [Fact]
        public void S_LV3G()
        {
            Character p = Level();
            var counter = new Counter();
            var c = Build<LV3GCutscene1>(2f);
            var civ = Skeleton("civilian", ("pushed", 0.5f), ("scared", 0.5f), ("scaredLoop", 1f), ("walk", 1f));
            var war = Skeleton("warrior", ("idle", 1f), ("pointing", 0.5f), ("pointingIdle", 1f), ("pushing", 0.5f), ("walking", 1f));
            foreach (string f in new[] { "_civilian1", "_civilian2", "_civilian3" }) Get<Spine.Unity.SkeletonAnimation>(c, f).skeletonDataAsset = civ;
            foreach (string f in new[] { "_warrior1", "_warrior2", "_warrior3" }) Get<Spine.Unity.SkeletonAnimation>(c, f).skeletonDataAsset = war;
            Set(c, "_civBeingPushedAnimationIndex", 0); Set(c, "_civBeingScaredAnimationIndex", 1); Set(c, "_civBeingScaredLoopAnimationIndex", 2); Set(c, "_civWalkCycleAnimationIndex", 3);
            Set(c, "_warIdleAnimationIndex", 0); Set(c, "_warPointingAnimationIndex", 1); Set(c, "_warPointingIdleAnimationIndex", 2); Set(c, "_warPushingAnimationIndex", 3); Set(c, "_warWalkingAnimationIndex", 4);
            Set(c, "_walkTime", 1f); Set(c, "_flickerOldStuffStartDuration", 1f); Set(c, "_warrior1Push1Delay", 0.5f); Set(c, "_warrior1Push2Delay", 0.5f);
            Set(c, "_warrior3Push1Delay", 0.5f); Set(c, "_warrior3Push2Delay", 0.5f);
            var old = CutsceneTests.Child(c.gameObject, "Old"); old.AddComponent<SpriteRenderer>();
            Get<List<GameObject>>(c, "_flickerOldStuffContainers").Add(old);
            c.gameObject.SetActive(true);
            Get<Transform>(c, "_preGlitchPosition").position = new Vector3(2f, 0, 0);
            Get<Transform>(c, "_playCutscenePosition").position = new Vector3(2.5f, 0, 0);
            RunFrames(2);
            Walk(() => counter.Starts == 1, 300);
            for (int i = 0; i < 20 && counter.Ends == 0; i++) { RunFrames(60); Log($"{i} {p.CharacterMode.CurrentState} {p.CharacterActionState.CurrentState} {string.Join(",", p.CurrentAnimationStateDictionary)} x={p.transform.position.x}"); }
            DumpErrors();
            Assert.Equal(1, counter.Ends);
            Assert.Equal(CharacterStatus.CharacterModes.Normal, p.CharacterMode.CurrentState);
            GameManager.Instance.SaveGame("checkpoint", "");
            Assert.True(GameManager.Instance.DynamicLevelSave.InteractiveElementsDictionary[c.ElementID]);
        }
    }
}
namespace SelveRa.EvbeLia.Tests
{
    public partial class CutsceneLevel3to5Tests
    {
        /// <summary>The scene's curves (0 to 1 over the normalised time) on every curve field left empty.</summary>
        static void Curves(object c)
        {
            for (Type t = c.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
                    if (f.FieldType == typeof(AnimationCurve) && (f.GetValue(c) == null || ((AnimationCurve)f.GetValue(c)).length == 0))
                        f.SetValue(c, AnimationCurve.Linear(0f, 0f, 1f, 1f));
        }

        [Fact]
        public void S_LV3D2()
        {
            Character p = Level();
            var counter = new Counter();
            var c = Build<LV3DCutscene2>(2f);
            Curves(c);
            c.gameObject.SetActive(true);
            Get<Transform>(c, "_sevenPositionToStartCutscene").position = new Vector3(1f, 0, 0);
            Get<GameObject>(c, "_six").transform.position = new Vector3(-1f, 6f, 0);
            Get<Transform>(c, "_sixFinalPosition").position = new Vector3(-1f, 0f, 0);
            Get<Transform>(c, "_sixHead").position = new Vector3(-1.5f, 0.5f, 0);
            Get<Transform>(c, "_companionFirstPositionOnCamera").position = new Vector3(0f, 4f, 0);
            Get<Transform>(c, "_companionToSixPosition").position = new Vector3(-1f, 2f, 0);
            Get<Transform>(c, "_companionToSevenPosition1").position = new Vector3(1f, 3f, 0);
            Get<Transform>(c, "_companionToSevenPosition2").position = new Vector3(2f, 2.5f, 0);
            RunFrames(2);
            Walk(() => counter.Starts == 1, 300);
            for (int i = 0; i < 60 && counter.Ends == 0; i++) { RunFrames(60); if (i % 5 == 0) Log($"{i} {p.CharacterMode.CurrentState} {p.CharacterActionState.CurrentState} {string.Join(",", p.CurrentAnimationStateDictionary)} x={p.transform.position.x}"); }
            DumpErrors();
            Assert.Equal(1, counter.Ends);
            RunFrames(5);
            Assert.Equal(CharacterStatus.CharacterModes.Normal, p.CharacterMode.CurrentState);
            GameManager.Instance.SaveGame("checkpoint", "");
            Assert.True(GameManager.Instance.DynamicLevelSave.InteractiveElementsDictionary[c.ElementID]);
        }
    }
}
namespace SelveRa.EvbeLia.Tests
{
    public partial class CutsceneLevel3to5Tests
    {
        [Fact]
        public void S_LV3B()
        {
            Character p = Level(pools: () =>
            {
                GameObject drone = EnemyPrefabs.Drone();
                drone.AddComponent<EquipmentAbility>().InitialEquipment = EquipmentAbility.InitialEquipmentType.DroneDrivegun;
                drone.GetComponent<AIBrain>().MaxDistanceDriveGun = 6f;
                EnemyPrefabs.UsePrefab(PooledTypes.Types.Drone, drone);
                GameObject droneGun = EnemyPrefabs.UsePrefab(PooledTypes.Types.DroneDrivegun, Prefabs.DriveGun());
                Set(droneGun.GetComponent<DriveGunEquipment>(), "_bulletsOnStart", 1);
                Set(droneGun.GetComponent<DriveGunEquipment>(), "_maxBullets", 1);
            });
            var c = Build<LV3BCutscene1>(2f);
            var villager = Get<Spine.Unity.SkeletonAnimation>(c, "_villager");
            villager.transform.position = new Vector3(-2f, 0f, 0f);
            Set(c, "_villagerRunAnimationName", "run"); Set(c, "_villagerStartControlAnimationName", "startControl"); Set(c, "_villagerIdleControlAnimationName", "idleControl");
            Set(c, "_villagerEndControlAnimationName", "endControl"); Set(c, "_villagerStartSuicideAnimationName", "startSuicide"); Set(c, "_villagerIdleSuicideAnimationName", "idleSuicide");
            Set(c, "_villagerAfraidAnimationName", "afraid");
            villager.skeletonDataAsset = Skeleton("villager", ("run", 1f), ("startControl", 1f), ("idleControl", 1f), ("endControl", 1f), ("startSuicide", 1f), ("idleSuicide", 1f), ("afraid", 1f));
            EnemySpawner spawner = Get<EnemySpawner>(c, "_enemySpawner");
            spawner.transform.position = new Vector3(4f, 3f, 0f);
            Set(spawner, "_pooledType", PooledTypes.Types.Drone);
            Set(spawner, "_spawnOnStart", false);
            Set(spawner, "_activeFromStart", true);
            Curves(c);
            c.gameObject.SetActive(true);
            RunFrames(2);
            Walk(() => spawner.Spawned, 300);
            Character drone = spawner.CurrentSpawnedObject.GetComponent<Character>();
            for (int i = 0; i < 40; i++) { RunFrames(30); Log($"{i} drone {drone.CharacterMode.CurrentState} x={drone.transform.position.x} villager x={villager.transform.position.x} {villager.AnimationName} end={Get<int>(c, "_end")}"); if (Get<int>(c, "_end") != 0) break; }
            DumpErrors();
            GameManager.Instance.SaveGame("checkpoint", "");
            Assert.Equal(1, GameManager.Instance.DynamicLevelSave.Cutscenes[c.GetComponent<UUID>().ID]);
        }
    }
}
namespace SelveRa.EvbeLia.Tests
{
    public partial class CutsceneLevel3to5Tests
    {
        [Fact]
        public void S_LV4F()
        {
            Character p = Level(pools: () => typeof(EnemyTests).GetMethod("DarkLightGraph", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { new Vector3(0f, 2f, 0f), 30, 6 }));
            var counter = new Counter();
            var f1 = Build<LV4FCutscene1>(2f);
            foreach (string f in new[] { "_darklightSpawnerL", "_darklightSpawnerR" })
            {
                Set(Get<DarkLightSpawnerV2>(f1, f), "_pooledType", PooledTypes.Types.DarkLightAgent);
                Set(Get<DarkLightSpawnerV2>(f1, f), "_spawnOnStart", false);
                Set(Get<DarkLightSpawnerV2>(f1, f), "_activeFromStart", true);
            }
            var f4 = Build<LV4FCutscene4>(12f);
            Set(f1, "_cutsceneLV4F4", f4.gameObject);
            Set(f1, "_delayFadeOut", 0.5f); Set(f1, "_fadeOutTime", 0.5f);
            // The fade-to-spawnpoint zone the respawn point stands in.
            var fade = Build<FadeToSpawnpointTrigger>(18f);
            Set(fade, "_activationMask", (LayerMask)(1 << GameLayersAndTags.L_PLAYABLE_CHARACTER));
            Set(fade, "_timeToReturnNormalMode", 0.5f);
            GameObject cam = new GameObject("FixedCamera"); cam.AddComponent<CameraFixedController>();
            fade.NewVirtualCamera = cam.GetComponent<Cinemachine.CinemachineVirtualCamera>();
            fade.gameObject.SetActive(true);
            f1.gameObject.SetActive(true);
            f4.gameObject.SetActive(true);
            Get<DarkLightSpawnerV2>(f1, "_darklightSpawnerL").transform.position = new Vector3(-3f, 1f, 0f);
            Get<DarkLightSpawnerV2>(f1, "_darklightSpawnerR").transform.position = new Vector3(9f, 1f, 0f);
            Get<Transform>(f1, "_positionToFadeout").position = new Vector3(18f, 0f, 0f);
            Get<Transform>(fade, "_destinationTransform").position = new Vector3(17f, 0f, 0f);
            RunFrames(2);
            Log("f4 active after start: " + f4.gameObject.activeSelf);
            Walk(() => counter.Starts == 1, 300);
            for (int i = 0; i < 30; i++) { RunFrames(30); if (i == 9) InputSystem.Release("<Keyboard>/d"); Log($"{i} {p.CharacterMode.CurrentState} {p.CharacterActionState.CurrentState} {string.Join(",", p.CurrentAnimationStateDictionary)} x={p.transform.position.x}"); }
            DumpErrors();
            Log("f4 active: " + f4.gameObject.activeSelf);
            GameManager.Instance.SaveGame("checkpoint", "");
            Assert.True(GameManager.Instance.DynamicLevelSave.InteractiveElementsDictionary[f1.ElementID]);
        }
    }
}
