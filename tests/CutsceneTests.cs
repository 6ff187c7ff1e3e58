using System.Collections.Generic;
using System.Reflection;
using MoreMountains.Tools;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace SelveRa.EvbeLia.Tests
{
    /// <summary>J27 cutscenes and J28 the final choice and endings, run by the game's own level loop.</summary>
    public class CutsceneTests : GameTest, MMEventListener<UIEvents.CutsceneStart>, MMEventListener<UIEvents.CutsceneEnd>
    {
        int _starts, _ends;
        public void OnMMEvent(UIEvents.CutsceneStart e) => _starts++;
        public void OnMMEvent(UIEvents.CutsceneEnd e) => _ends++;

        [Fact]
        public void DriveGunPickupWalksPicksUpArmsWithOneBulletAndIsSaved()
        {
            Character player = StartLevelWithPlayer(gun: true);
            // The drive gun lying on the ground, interacted with through the Activate button.
            GameObject pickup = new GameObject("DriveGunPickup");
            pickup.SetActive(false);
            pickup.layer = GameLayersAndTags.L_INTERACTIVE;
            pickup.transform.position = new Vector3(0.85f, 1f, 0f);
            pickup.AddComponent<BoxCollider2D>().size = new Vector2(1f, 2f);
            pickup.AddComponent<UUID>();
            LV0ACutscene_3 cutscene = pickup.AddComponent<LV0ACutscene_3>();
            Set(cutscene, "AttachedElements", new List<ActiveElement>());
            Set(cutscene, "_activationMask", (LayerMask)(1 << GameLayersAndTags.L_PLAYABLE_CHARACTER));
            Set(cutscene, "_driveGunSprite", Child(pickup, "DriveGunSprite"));
            Transform spot = Child(pickup, "SevenPosition").transform;
            spot.position = new Vector3(1f, 0f, 0f);
            Set(cutscene, "_sevenPosition", spot);
            Set(cutscene, "_pickUpDriveGunAnimationTime", 0.5f);
            Set(cutscene, "_pullDriveGunOutAnimationTime", 0.5f);
            pickup.SetActive(true);
            RunFrames(2);
            this.MMEventStartListening<UIEvents.CutsceneStart>();
            this.MMEventStartListening<UIEvents.CutsceneEnd>();

            InputSystem.Press("<Keyboard>/e");
            RunFrames(2);
            InputSystem.Release("<Keyboard>/e");
            Assert.Equal(1, _starts);
            RunUntil(() => player.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Script, 10);
            RunUntil(() => _ends == 1, 300);
            Assert.Equal(1f, player.transform.position.x, 1);
            Assert.False(pickup.transform.Find("DriveGunSprite").gameObject.activeSelf);
            DriveGunEquipment gun = player.GetComponent<EquipmentAbility>().CurrentEquipment as DriveGunEquipment;
            Assert.NotNull(gun);
            Assert.Equal(1, gun.GetCurrentBulletCount());
            RunUntil(() => player.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Normal, 10);

            GameManager.Instance.SaveGame("checkpoint", "");
            Assert.True(GameManager.Instance.DynamicLevelSave.InteractiveElementsDictionary[cutscene.ElementID]);
        }

        // ------------------------------------------------------------------ builders

        /// <summary>Boots, starts level 1 with the player prefab on a floor and waits for control.</summary>
        static Character StartLevelWithPlayer(bool gun = false)
        {
            Host.MasterScene.Boot(Application.persistentDataPath);
            RunUntil(() => GameManager.Instance != null && GameManager.Instance.FilesLoaded, 300);
            Prefabs.UsePlayerPrefab();
            if (gun)
            {
                // The gun prefab holds its weaklight module.
                GameObject gunPrefab = Prefabs.UseDriveGunPrefab();
                gunPrefab.AddComponent<DriveGunWeaklightModule>();
                Finish(gunPrefab);
                // The light bullet prefab of its pool.
                foreach (ObjectManager manager in LevelManager.Instance.GetComponents<ObjectManager>())
                    if (manager.ManagerType == PooledTypes.Types.LightBullet)
                    {
                        var bullet = (GameObject)typeof(ObjectManager).GetField("_objectPrefab", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(manager);
                        bullet.AddComponent<LightBullet>();
                        Finish(bullet);
                    }
            }
            Prefabs.Ground(new Vector2(0f, -0.5f), new Vector2(40f, 1f));
            GameManager.Instance.PlayLevel(1);
            Character player = null;
            RunUntil(() => (player = LevelManager.Instance.PlayerInstance.GetComponent<Character>()).gameObject.activeSelf
                && player.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Normal, 600);
            RunFrames(5);
            return player;
        }

        /// <summary>Blank placeholders for what a prefab built here references (as Prefabs does).</summary>
        static void Finish(GameObject prefab) =>
            typeof(Prefabs).GetMethod("Finish", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { prefab });

        static GameObject Child(GameObject parent, string name)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        static void Set(object target, string field, object value) => TutorialTests.Set(target, field, value);

        public override void Dispose()
        {
            this.MMEventStopListening<UIEvents.CutsceneStart>();
            this.MMEventStopListening<UIEvents.CutsceneEnd>();
            base.Dispose();
        }
    }
}
