using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using Object = UnityEngine.Object;

namespace SelveRa.EvbeLia.Tests
{
    /// <summary>J27 cutscenes of levels 3 to 5, the generic triggers and the final boss fight.</summary>
    public partial class CutsceneLevel3to5Tests : GameTest
    {
        static readonly string[] Spawners = { "_darklightSpawnerLeft", "_darklightSpawnerLeftTop", "_darklightSpawnerCenterTop", "_darklightSpawnerRightTop" };

        [Fact]
        public void FinalBossFightRunsItsFourPhasesToTheMidSave()
        {
            Host.MasterScene.Boot(Application.persistentDataPath);
            RunUntil(() => GameManager.Instance != null && GameManager.Instance.FilesLoaded, 300);
            EnemyPrefabs.UsePrefab(PooledTypes.Types.DarkLightAgent, EnemyPrefabs.DarkLightAgent());
            EnemyPrefabs.UsePrefab(PooledTypes.Types.DarkLightNode, EnemyPrefabs.DarkLightNode());
            Character player = CutsceneTests.StartLevel(() => GameManager.Instance.PlayLevel(1), gun: true);
            player.AddEquipment();
            KeepPlayerStandInsOut(player);
            LV5FinalBossFight fight = Build<LV5FinalBossFight>(1.5f);
            fight.gameObject.AddComponent<UnityEngine.Playables.PlayableDirector>();
            foreach (string f in Spawners) Set(Get<DarkLightSpawnerV2>(fight, f), "_pooledType", PooledTypes.Types.DarkLightAgent);
            foreach (string f in new[] { "_firstPhaseTimeline", "_secondPhaseTimeline", "_thirdPhaseTimeline", "_fourthPhaseTimeline", "_fifthPhaseTimeline" })
                Get<UnityEngine.Timeline.TimelineAsset>(fight, f).duration = 0.5;
            GameObject blob = CutsceneTests.Child(fight.gameObject, "Blob");
            blob.AddComponent<UUID>();
            DarkLightBlob cloud = blob.AddComponent<DarkLightBlob>();
            CutsceneTests.Finish(blob);
            Get<List<DarkLightBlob>>(fight, "_firstPhaseBlobs").Add(cloud);
            fight.gameObject.SetActive(true);
            RunFrames(2);

            Walk(() => player.transform.position.x > 1.2f);
            RunUntil(() => Get<DarkLightSpawnerV2>(fight, "_darklightSpawnerLeftTop").Spawned, 600);
            // The hotspots' light kills each dark light agent the phases spawn.
            for (int i = 0; i < 10 && Get<int>(fight, "_end") == 0; i++)
            {
                foreach (string f in Spawners)
                    Get<DarkLightSpawnerV2>(fight, f).CurrentSpawnedObject?.SetActive(false);
                RunFrames(200);
                if (Logged("START PHASE 2")) Assert.True(cloud.Active);
            }
            Assert.True(Logged("START PHASE 2"));
            GameManager.Instance.SaveGame("checkpoint", "");
            Assert.Equal(1, GameManager.Instance.DynamicLevelSave.Cutscenes[fight.GetComponent<UUID>().ID]);
        }

        // ------------------------------------------------------------------ builders

        /// <summary>The prefab's blank stand-in colliders (on the player's layer) stay out of the trigger zones.</summary>
        static void KeepPlayerStandInsOut(Character player)
        {
            foreach (Collider2D c in player.GetComponentsInChildren<Collider2D>(true))
                if (c.gameObject != player.gameObject && !c.CompareTag(GameLayersAndTags.T_CHARACTER_WEAPON)) c.enabled = false;
        }

        /// <summary>
        /// A scene object holding the cutscene T on a trigger box (inactive until the caller
        /// activates it): its serialized references (also those its custom inspector sets) get blank
        /// placeholders; set the values that matter before activating.
        /// </summary>
        static T Build<T>(float x, float width = 1f) where T : Component
        {
            GameObject go = new GameObject(typeof(T).Name);
            go.SetActive(false);
            go.transform.position = new Vector3(x, 1f, 0f);
            BoxCollider2D box = go.AddComponent<BoxCollider2D>();
            box.size = new Vector2(width, 2f);
            box.isTrigger = true;
            go.AddComponent<UUID>();
            T c = go.AddComponent<T>();
            for (Type t = typeof(T); t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
                    if (f.GetCustomAttribute<HideInInspector>() != null && f.GetCustomAttribute<SerializeField>() != null
                        && typeof(Object).IsAssignableFrom(f.FieldType) && (Object)f.GetValue(c) == null)
                        f.SetValue(c, Placeholder.Invoke(null, new object[] { go, f.Name.TrimStart('_'), f.FieldType }));
            CutsceneTests.Finish(go);
            return c;
        }

        static readonly MethodInfo Placeholder = typeof(Prefabs).GetMethod("Placeholder", BindingFlags.Static | BindingFlags.NonPublic);

        static T Get<T>(object target, string field)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (f != null) return (T)f.GetValue(target);
            }
            throw new MissingFieldException(target.GetType().Name, field);
        }

        static void Set(object target, string field, object value) => TutorialTests.Set(target, field, value);

        static void Walk(Func<bool> until, int frames = 600)
        {
            InputSystem.Press("<Keyboard>/d");
            RunUntil(until, frames);
            InputSystem.Release("<Keyboard>/d");
        }

    }
}
