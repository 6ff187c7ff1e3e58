/*
 * Plays the campaign flow end to end through the game's own managers: levels are described with
 * Level, whose builder runs when the scene is loaded, then a test boots, starts through
 * GameManager or a menu, drives the player with held keys and waits with RunUntil frame limits
 * before checking the managers and the save files read back through FileManagement. The builders
 * at the end make the pieces a level needs, setting private serialized fields with Set. Scene
 * LV(n-1)A holds level n: level 1 is LV0A, level 2 LV1A, level 6 LV5A.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Cinemachine;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;
using static Host.MasterScene;

namespace SelveRa.EvbeLia.Tests
{
    /// <summary>
    /// J3 main menu, J4 level setup and scene streaming, J5 checkpoints, J6 death and restart,
    /// J7 spawn points, J14 level end (the player prefab, the game's own level flow).
    /// </summary>
    public class CampaignTests : GameTest
    {
        [Fact]
        public void NewGameFromTheMainMenuStartsTheCampaignAtLevelOne()
        {
            Boot();
            // UsePlayer runs before the menu so the new campaign spawns the adjusted player
            // prefab.
            UsePlayer();
            Level("LV0A", root => { });
            MainMenu menu = BuildMainMenu(out Button continueButton);
            // With no saves yet, Continue must be disabled once the menu is open.
            RunUntil(() => MenuOpen(menu), 400);
            Assert.False(continueButton.interactable);

            // After the new game, the campaign file is re-read from disk: level 1, valid, no
            // deaths, and no level save yet because no checkpoint was passed; level 1 runs in
            // LV0A.
            menu.NewAventure();
            RunUntil(PlayerInControl, 600);
            WaitForSaves();
            FileManagement files = Object.FindObjectOfType<FileManagement>();
            files.LoadCampaignFile();
            Assert.Equal(1, files.CampaignSaveData.ActualLevel);
            Assert.True(files.CampaignSaveData.Valid);
            Assert.Equal(0, files.CampaignSaveData.Statistics.Deaths);
            Assert.False(File.Exists(Path.Combine(SaveFolder, "LevelSave.save")));
            Assert.True(GameManager.Instance.IsLevelUnlocked(1));
            Assert.Equal(GameStatus.GameStates.Play, GameManager.Instance.GameState.CurrentState);
            Assert.Equal(1, LevelManager.Instance.ActualLevel);
            Assert.Contains("LV0A", SceneLevelManager.Instance.GetActiveScenes());
        }

        [Fact]
        public void PassingACheckpointSavesTheLevelAndContinueReturnsThere()
        {
            // The checkpoint's trigger is 1 wide and centred on x = 3; walking stops as soon as
            // the level save file exists.
            Level("LV0A", root => Checkpoint(root, "checkpoint-1", 3f));
            StartCampaign();
            RunWalkingRightUntil(() => File.Exists(Path.Combine(SaveFolder, "LevelSave.save")));
            InputSystem.Release("<Keyboard>/d");
            // WaitForSaves lets the write finish before the file is read back.
            WaitForSaves();
            FileManagement files = Object.FindObjectOfType<FileManagement>();
            files.LoadLevelFile();
            LevelSave save = files.LevelSaveData;
            Assert.Equal("checkpoint-1", save.CheckpointUUID);
            Assert.Equal(1, save.Level);
            // The message carries the saved x when the check fails.
            Assert.True(save.PlayerPosition.X > 3f, "x = " + save.PlayerPosition.X);
            Assert.Contains("LV0A", save.activeScenesPaths);

            // Reset and Boot start a new world, and Continue must place the player at the saved x
            // to 2 decimal places in level 1.
            EngineLoop.Reset();
            Boot();
            UsePlayer();
            GameManager.Instance.Continue();
            RunUntil(PlayerInControl, 600);
            Vector3 position = LevelManager.Instance.PlayerInstance.transform.position;
            Assert.Equal(save.PlayerPosition.X, position.x, 2);
            Assert.Equal(1, LevelManager.Instance.ActualLevel);
        }

        /// <summary>
        /// Serializable type whose OnDeserialized callback sets the static Made, so a test can tell
        /// whether an object of it was ever rebuilt from a stream.
        /// </summary>
        [Serializable]
        public sealed class OtherData
        {
            public static bool Made;
            [OnDeserialized] void OnDeserialized(StreamingContext context) => Made = true;
        }

        [Fact]
        public void ALevelFileOfAnotherTypeIsRefusedBeforeThatTypeIsMade()
        {
            Boot();
            // A BinaryFormatter stream of OtherData is written under the level save's file name;
            // loading must leave LevelSaveData null and Made false, so no OtherData was built.
            using (FileStream stream = File.Create(Path.Combine(SaveFolder, "LevelSave.save")))
                new BinaryFormatter().Serialize(stream, new OtherData());
            FileManagement files = Object.FindObjectOfType<FileManagement>();
            files.LoadLevelFile();
            Assert.Null(files.LevelSaveData);
            Assert.False(OtherData.Made);
        }

        [Fact]
        public void FallingToDeathRestartsFromTheCheckpointAndCountsTheDeath()
        {
            Level("LV0A", root =>
            {
                Checkpoint(root, "checkpoint-1", 2f);
                // The pit is a death-fall zone on layer 0 at x = 6, past the checkpoint at 2;
                // UsePlayer added layer 0 to the player's death mask.
                Zone(root, "Pit", GameLayersAndTags.T_DEATH_FALL, 0, 6f);
            });
            StartCampaign();
            Character player = Player;
            // Hold right until the character is dead, then wait for the Loading state and for
            // control to return.
            RunWalkingRightUntil(() => player.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Dead);
            InputSystem.Release("<Keyboard>/d");
            RunUntil(() => GameManager.Instance.GameState.CurrentState == GameStatus.GameStates.Loading, 600);
            RunUntil(PlayerInControl, 900);

            WaitForSaves();
            FileManagement files = Object.FindObjectOfType<FileManagement>();
            // LevelSaveData is taken from memory, not re-read; the restarted player must stand at
            // its x, and the death is counted in the level's temporary stats, in the general save
            // and as an unlocked Fall death.
            float savedX = files.LevelSaveData.PlayerPosition.X;
            // Player is read again rather than reusing the reference taken before the death.
            player = Player;
            Assert.Equal(savedX, player.transform.position.x, 2);
            Assert.Equal(1, LevelManager.Instance.TempStats.Deaths);
            Assert.Equal(1, files.GeneralSaveData.Statistics.Deaths);
            Assert.Contains(DieAbility.DeathType.Fall, files.GeneralSaveData.UnlockedDeaths);
        }

        [Fact]
        public void FinishingALevelOfTheCampaignStartsTheNextOne()
        {
            // The exit zone at x = 3 carries the FinishLevelTrigger.
            Level("LV0A", root => Zone(root, "Exit", "Untagged", 0, 3f).AddComponent<FinishLevelTrigger>());
            StartCampaign();
            RunWalkingRightUntil(() => GameManager.Instance.GameState.CurrentState == GameStatus.GameStates.Loading);
            InputSystem.Release("<Keyboard>/d");
            // Level 2 runs in LV1A; LV0A must be unloaded and the campaign file must say level 2
            // and stay valid.
            RunUntil(() => PlayerInControl() && LevelManager.Instance.ActualLevel == 2, 900);
            WaitForSaves();
            FileManagement files = Object.FindObjectOfType<FileManagement>();
            files.LoadCampaignFile();
            Assert.Equal(2, files.CampaignSaveData.ActualLevel);
            Assert.True(files.CampaignSaveData.Valid);
            Assert.Contains("LV1A", SceneLevelManager.Instance.GetActiveScenes());
            Assert.DoesNotContain("LV0A", SceneLevelManager.Instance.GetActiveScenes());
            Assert.True(GameManager.Instance.IsLevelUnlocked(2));
        }

        [Fact]
        public void FinishingTheLastLevelCompletesTheCampaign()
        {
            StartCampaign();
            FileManagement files = Object.FindObjectOfType<FileManagement>();
            // Setting ActualLevel to 6 in memory makes Continue start level 6, in LV5A.
            files.CampaignSaveData.ActualLevel = 6;
            GameManager.Instance.Continue();
            RunUntil(() => PlayerInControl() && LevelManager.Instance.ActualLevel == 6, 600);
            // Finishing the last level returns to the main menu; 60 more frames and WaitForSaves
            // pass before the campaign is checked as completed and no longer valid, in memory and
            // in the file.
            GameManager.Instance.FinishLevel(0.1f);
            RunUntil(() => GameManager.Instance.GameState.CurrentState == GameStatus.GameStates.MainMenu, 300);
            RunFrames(60);
            WaitForSaves();
            Assert.True(GameManager.Instance.IsCampaignCompleted());
            Assert.False(GameManager.Instance.IsCampaignValid());
            Assert.Contains("MainMenu", SceneLevelManager.Instance.GetActiveScenes());
            Assert.DoesNotContain("LV5A", SceneLevelManager.Instance.GetActiveScenes());
            files.LoadCampaignFile();
            Assert.False(files.CampaignSaveData.Valid);
        }

        [Fact]
        public void WalkingThroughTheLevelStreamsScenesAndTurnsTheirVisualsOn()
        {
            // Filled by the scene builders when LV0A and LV0B load, not when Level is called, so
            // each is used only after its scene exists.
            GameObject backdrop = null, lv0bVisuals = null;
            Level("LV0A", root =>
            {
                // Reaching x = 2 in LV0A loads LV0B; the visuals manager ties the backdrop
                // container to LV0B, so the backdrop turns on once LV0B is loaded.
                LoadSceneTrigger load = Zone(root, "Load LV0B", "Untagged", 0, 2f).AddComponent<LoadSceneTrigger>();
                Set(load, "_sceneList", new List<string> { "LV0B" });
                Set(load, "_collisionMask", (LayerMask)(1 << GameLayersAndTags.L_PLAYABLE_CHARACTER));
                SceneVisualsManager visuals = new GameObject("SceneVisualsManager").AddComponent<SceneVisualsManager>();
                visuals.transform.SetParent(root.transform, false);
                backdrop = Visuals(root, "Backdrop");
                Set(visuals, "_visualsContainers", new List<SceneVisualsManager.VisualContainer> { new SceneVisualsManager.VisualContainer
                {
                    Container = backdrop, ChildrenExcluded = new List<SceneVisualsManager.ChildExcluded>(),
                    SceneNames = new List<string> { "LV0B" }, AreScenesCustom = new List<bool> { false },
                } });
            });
            Level("LV0B", root =>
            {
                // In LV0B, x = 5 unloads LV0A and x = 8 keeps only LV0B and LV0C and turns on
                // LV0B's visuals through the tagged VisualsActivator.
                UnloadSceneTrigger unload = Zone(root, "Unload LV0A", "Untagged", 0, 5f).AddComponent<UnloadSceneTrigger>();
                Set(unload, "_sceneList", new List<string> { "LV0A" });
                Set(unload, "_collisionMask", (LayerMask)(1 << GameLayersAndTags.L_PLAYABLE_CHARACTER));
                KeepScenes keep = Zone(root, "Keep LV0B LV0C", "Untagged", 0, 8f).AddComponent<KeepScenes>();
                Set(keep, "_sceneList", new List<string> { "LV0B", "LV0C" });
                Set(keep, "_sceneToActivateVisuals", new List<string> { "LV0B" });
                GameObject activatorObject = new GameObject("VisualsActivator") { tag = GameLayersAndTags.T_VISUALS_ACTIVATOR };
                activatorObject.transform.SetParent(root.transform, false);
                lv0bVisuals = Visuals(root, "Visuals");
                Set(activatorObject.AddComponent<VisualsActivator>(), "_visualsContainer", lv0bVisuals);
            });
            Level("LV0C", root => { });
            StartCampaign();

            RunWalkingRightUntil(() => SceneLevelManager.Instance.SceneAlreadyLoaded("LV0B") && backdrop.activeSelf);
            // The backdrop's first child must be on too, though Visuals built it inactive.
            Assert.True(backdrop.transform.GetChild(0).gameObject.activeSelf);
            RunUntil(() => !SceneLevelManager.Instance.SceneAlreadyLoaded("LV0A"), 600);
            RunUntil(() => SceneLevelManager.Instance.SceneAlreadyLoaded("LV0C") && lv0bVisuals.transform.GetChild(0).gameObject.activeSelf, 900);
            InputSystem.Release("<Keyboard>/d");
            // The active scenes must be exactly LV0B then LV0C, with no load still waiting.
            Assert.Equal(new List<string> { "LV0B", "LV0C" }, SceneLevelManager.Instance.GetActiveScenes());
            Assert.False(SceneLevelManager.Instance.WaitLoading);

            // The level's pools hand an object out and take it back.
            Transform holder = new GameObject("Holder").transform;
            // A requested bullet is active under the holder; given back it is inactive under its
            // pool's container, and the next request returns that same object, while type None
            // throws UnityException.
            GameObject pooled = LevelManager.Instance.RequestObject(PooledTypes.Types.LightBullet, holder);
            Assert.True(pooled.activeSelf);
            Assert.Same(holder, pooled.transform.parent);
            LevelManager.Instance.GiveBackObject(PooledTypes.Types.LightBullet, pooled);
            Assert.False(pooled.activeSelf);
            Assert.Same(LevelManager.Instance.GetPoolerContainer(PooledTypes.Types.LightBullet), pooled.transform.parent);
            Assert.Same(pooled, LevelManager.Instance.RequestObject(PooledTypes.Types.LightBullet, holder));
            Assert.Throws<UnityException>(() => LevelManager.Instance.RequestObject(PooledTypes.Types.None));
        }

        [Fact]
        public void TheLevelStartsAtTheFirstSpawnPointAndWarpsMoveThePlayer()
        {
            Transform destination = null;
            Level("LV0A", root =>
            {
                // spawn-a has position 0 at x = -3, spawn-b position 1 at x = 1 and is marked
                // first, so the campaign starts at x = 1 although spawn-a has the lower position.
                Spawner(root, "spawn-a", 0, -3f, false);
                Spawner(root, "spawn-b", 1, 1f, true);
                CinemachineVirtualCamera current = VirtualCamera(root, "cam-1", CameraPriorityConstants.ACTIVE);
                // Entering the warp at x = 4 moves the player to the destination at x = 20 and
                // makes cam-2, which starts disabled, active.
                FadeToSpawnpointTrigger fade = Zone(root, "Warp", "Untagged", 0, 4f).AddComponent<FadeToSpawnpointTrigger>();
                destination = new GameObject("Destination").transform;
                destination.SetParent(root.transform, false);
                destination.position = new Vector3(20f, 0f, 0f);
                Set(fade, "_destinationTransform", destination);
                Set(fade, "_activationMask", (LayerMask)(1 << GameLayersAndTags.L_PLAYABLE_CHARACTER));
                fade.NewVirtualCamera = VirtualCamera(root, "cam-2", CameraPriorityConstants.DISABLED);
            });
            // StartCampaign is not used because it calls NewCampaign itself, which must come after
            // the spawner list below is set.
            Boot();
            UsePlayer();
            SpawnPointManager manager = Object.FindObjectOfType<SpawnPointManager>();
            // The manager's references repeat both spawners' ids and positions, all in LV0A with
            // camera cam-1.
            Set(manager, "_playerSpawners", new List<SpawnPointManager.PlayerSpawnerReference>
            {
                new SpawnPointManager.PlayerSpawnerReference { ID = "spawn-a", Name = "spawn-a", Position = 0, ActiveScenes = new List<string> { "LV0A" }, CameraID = "cam-1" },
                new SpawnPointManager.PlayerSpawnerReference { ID = "spawn-b", Name = "spawn-b", Position = 1, ActiveScenes = new List<string> { "LV0A" }, CameraID = "cam-1" },
            });
            GameManager.Instance.NewCampaign();
            RunUntil(PlayerInControl, 600);
            Character player = Player;
            Assert.Equal(1f, player.transform.position.x, 2);

            // Debug key 4 (a debug build) warps to the next spawn point, wrapping round to the first.
            Input.SetKey(KeyCode.Alpha4, true);
            // One frame with Alpha4 held is enough; from position 1 the warp wraps to position 0,
            // so after the Script mode and a return to control the player is at x = -3.
            RunFrames(1);
            Input.SetKey(KeyCode.Alpha4, false);
            RunUntil(() => player.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Script, 60);
            RunUntil(PlayerInControl, 600);
            Assert.Equal(-3f, player.transform.position.x, 2);

            // Walking right from -3 reaches the warp zone at 4; 30 frames later the player is at x
            // = 20 to one decimal.
            RunWalkingRightUntil(() => player.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Script);
            InputSystem.Release("<Keyboard>/d");
            RunFrames(30);
            Assert.Equal(20f, player.transform.position.x, 1);
            Assert.Equal(CameraPriorityConstants.ACTIVE, Object.FindObjectOfType<FadeToSpawnpointTrigger>().NewVirtualCamera.Priority);
        }

        [Fact]
        public void ContinueIsOfferedOnlyWithAValidCampaignOrALevelFile()
        {
            Boot();
            MainMenu menu = BuildMainMenu(out Button continueButton);
            Menu other = new GameObject("Other").AddComponent<Menu>();
            FileManagement files = Object.FindObjectOfType<FileManagement>();
            // Each check calls ShowMenu first and reads interactable after it, so every answer
            // follows the file state at that moment.
            bool Offered()
            {
                menu.ShowMenu(other);
                return continueButton.interactable;
            }
            // No files gives no; a campaign file, yes; the same campaign marked invalid in memory,
            // no; a level file added, yes again though the campaign is invalid.
            Assert.False(Offered());
            files.CreateCampaignFile();
            Assert.True(Offered());
            files.CampaignSaveData.Valid = false;
            Assert.False(Offered());
            files.CreateLevelFile("checkpoint-1", new List<string> { "LV0A" });
            Assert.True(Offered());
        }

        [Fact]
        public void PlayingALevelOverAValidCampaignAsksFirstAndLeavesTheCampaign()
        {
            StartCampaign();
            LevelsMenu levels = BuildLevelsMenu(out ConfirmMenu confirm);
            RunFrames(2);
            levels.ShowMenu();
            RunUntil(() => MenuOpen(levels), 120);

            // Asking for level 3 over a valid campaign opens the confirm popup first, and the
            // level stays 1 until yes is chosen.
            levels.PlayLevel(3);
            RunUntil(() => MenuOpen(confirm), 120);
            Assert.Equal(1, LevelManager.Instance.ActualLevel);
            confirm.SetYes();
            // After yes, level 3 runs in LV2A and the campaign is no longer valid.
            RunUntil(() => PlayerInControl() && LevelManager.Instance.ActualLevel == 3, 900);
            Assert.False(GameManager.Instance.IsCampaignValid());
            Assert.Contains("LV2A", SceneLevelManager.Instance.GetActiveScenes());
            Assert.True(GameManager.Instance.IsLevelUnlocked(3));

            // Finishing a level played on its own goes back to the main menu.
            GameManager.Instance.FinishLevel(0.1f);
            RunUntil(() => GameManager.Instance.GameState.CurrentState == GameStatus.GameStates.MainMenu, 300);
            Assert.Equal(1, GameManager.Instance.GetCampaignLevel());
            Assert.False(GameManager.Instance.IsCampaignCompleted());
        }

        [Fact]
        public void ACheckpointDoesNotSaveWhileAnEnemyHuntsUnlessItAlwaysSaves()
        {
            Level("LV0A", root =>
            {
                Checkpoint(root, "checkpoint-1", 2f);
                // checkpoint-1's 1-wide box spans x 1.5 to 2.5; checkpoint-2 at x = 5 always
                // saves.
                Set(Checkpoint(root, "checkpoint-2", 5f), "_alwaysSave", true);
            });
            StartCampaign();
            SoundManager.Instance.AISoundManager.AddHuntingAI("hunter");
            Transform player = LevelManager.Instance.PlayerInstance.transform;
            // Past x = 3.5 the player has crossed checkpoint-1, yet 2 frames later there is no
            // level file; the save that finally appears belongs to checkpoint-2.
            RunWalkingRightUntil(() => player.position.x > 3.5f);
            RunFrames(2);
            Assert.False(GameManager.Instance.HasLevelFile());
            RunUntil(() => GameManager.Instance.HasLevelFile(), 300);
            InputSystem.Release("<Keyboard>/d");
            Assert.Equal("checkpoint-2", GameManager.Instance.DynamicLevelSave.CheckpointUUID);
        }

        // ------------------------------------------------------------------ builders


        readonly System.Collections.Generic.List<string> _levels = new System.Collections.Generic.List<string>();

        /// <summary>A level scene: ground from x = -10 to 30 and what `build` adds under its inactive root.</summary>
        void Level(string name, System.Action<GameObject> build)
        {
            // _levels keeps the names this test registered, which StartCampaign checks.
            _levels.Add(name);
            // The builder runs when the scene is loaded, not now, so anything build assigns is set
            // only then.
            UnityEngine.SceneManagement.SceneManager.RegisterSceneBuilder(name, scene =>
            {
                GameObject root = new GameObject(name + " root");
                // The root stays inactive while its content is added and FillSerializedDefaults
                // runs, and is activated last, so the components start with their fields filled.
                root.SetActive(false);
                // Ground centred on (10, -0.5), 40 by 1: it spans x -10 to 30 with its top at y =
                // 0.
                Prefabs.Ground(new Vector2(10f, -0.5f), new Vector2(40f, 1f)).transform.SetParent(root.transform, true);
                build(root);
                Prefabs.FillSerializedDefaults(root);
                root.SetActive(true);
            });
        }

        /// <summary>The player prefab, whose DieAbility also meets the scene's death zones (layer Default).</summary>
        static void UsePlayer()
        {
            GameObject prefab = Prefabs.UsePlayerPrefab();
            DieAbility die = prefab.GetComponent<DieAbility>();
            LayerMask mask = Field<LayerMask>(die, "_collisionMask");
            // OR-ing 1 sets the layer 0 bit and keeps the others: a mask of 256 becomes 257.
            Set(die, "_collisionMask", (LayerMask)(mask.value | 1));
        }

        void StartCampaign()
        {
            Boot();
            UsePlayer();
            // An empty LV0A is registered only when the test did not register its own.
            if (!_levels.Contains("LV0A")) Level("LV0A", root => { });
            GameManager.Instance.NewCampaign();
            RunUntil(PlayerInControl, 600);
        }

        static void RunWalkingRightUntil(System.Func<bool> condition)
        {
            // The key stays held when this returns, so callers release it; the limit is 600
            // frames.
            InputSystem.Press("<Keyboard>/d");
            RunUntil(condition, 600);
        }

        /// <summary>
        /// A trigger box 1 wide and 3 tall centred on (x, 1), covering y -0.5 to 2.5 above the
        /// ground's top at 0.
        /// </summary>
        static GameObject Zone(GameObject root, string name, string tag, int layer, float x)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(root.transform, false);
            go.transform.position = new Vector3(x, 1f, 0f);
            go.tag = tag;
            go.layer = layer;
            BoxCollider2D box = go.AddComponent<BoxCollider2D>();
            box.size = new Vector2(1f, 3f);
            box.isTrigger = true;
            return go;
        }

        static SaveGameTrigger Checkpoint(GameObject root, string id, float x)
        {
            GameObject go = Zone(root, "Checkpoint " + id, "Untagged", 0, x);
            // This UUID id is what a level save records as CheckpointUUID.
            Set(go.AddComponent<UUID>(), "_id", id);
            SaveGameTrigger trigger = go.AddComponent<SaveGameTrigger>();
            // Only the playable-character layer activates it; the icon child's SpriteRenderer
            // fills _icon.
            Set(trigger, "_activationMask", (LayerMask)(1 << GameLayersAndTags.L_PLAYABLE_CHARACTER));
            GameObject icon = new GameObject("Icon");
            icon.transform.SetParent(go.transform, false);
            Set(trigger, "_icon", icon.AddComponent<SpriteRenderer>());
            return trigger;
        }

        /// <summary>An inactive container of visuals with two inactive children.</summary>
        static GameObject Visuals(GameObject root, string name)
        {
            GameObject container = new GameObject(name);
            container.transform.SetParent(root.transform, false);
            for (int i = 0; i < 2; i++)
            {
                GameObject child = new GameObject(name + " " + i);
                child.transform.SetParent(container.transform, false);
                // Both children and the container start inactive, so a test can see each one being
                // turned on.
                child.SetActive(false);
            }
            container.SetActive(false);
            return container;
        }

        static void Spawner(GameObject root, string id, int position, float x, bool first)
        {
            GameObject go = new GameObject(id) { tag = GameLayersAndTags.T_PLAYER_SPAWNPOINT };
            go.transform.SetParent(root.transform, false);
            go.transform.position = new Vector3(x, 0f, 0f);
            Set(go.AddComponent<UUID>(), "_id", id);
            PlayerSpawner spawner = go.AddComponent<PlayerSpawner>();
            spawner.Position = position;
            spawner.FirstSpawnPoint = first;
            spawner.ActiveScenes = new List<string> { "LV0A" };
            spawner.CameraUUID = GameObject.Find("cam-1")?.GetComponent<UUID>();
        }

        static CinemachineVirtualCamera VirtualCamera(GameObject root, string id, int priority)
        {
            GameObject go = new GameObject(id);
            go.transform.SetParent(root.transform, false);
            CinemachineVirtualCamera vcam = go.AddComponent<CinemachineVirtualCamera>();
            vcam.Priority = priority;
            // This UUID id is what spawner references name as CameraID.
            Set(go.AddComponent<UUID>(), "_id", id);
            go.AddComponent<CameraBaseController>();
            return vcam;
        }

        /// <summary>The levels menu of the main menu scene, with its confirm popup.</summary>
        static LevelsMenu BuildLevelsMenu(out ConfirmMenu confirm)
        {
            GameObject root = new GameObject("LevelsMenu");
            // Built inactive so Prefabs.Finish completes the menu before it starts; the confirm
            // menu is read afterwards, and both inner _menu objects are hidden so nothing starts
            // open.
            root.SetActive(false);
            LevelsMenu menu = root.AddComponent<LevelsMenu>();
            Prefabs.Finish(root);
            confirm = Field<ConfirmMenu>(menu, "_confirmMenu");
            Field<GameObject>(menu, "_menu").SetActive(false);
            Field<GameObject>(confirm, "_menu").SetActive(false);
            root.SetActive(true);
            return menu;
        }

        /// <summary>
        /// Open means shown and past its opening frame, as IsJustOpened reports.
        /// </summary>
        static bool MenuOpen(Menu menu) => MenuTests.Shown(menu) && !menu.IsJustOpened();

        /// <summary>The main menu scene's menu, with its buttons, confirm popup and levels menu.</summary>
        static MainMenu BuildMainMenu(out Button continueButton)
        {
            GameObject root = new GameObject("MainMenu");
            root.SetActive(false);
            MainMenu menu = root.AddComponent<MainMenu>();
            continueButton = new GameObject("Continue").AddComponent<Button>();
            continueButton.transform.SetParent(root.transform, false);
            Button newGame = new GameObject("NewGame").AddComponent<Button>();
            newGame.transform.SetParent(root.transform, false);
            // The continue button is both the first selection and the button whose interactable
            // state tests read; new game is the second selection and the new-campaign button.
            Set(menu, "_firstSelection", continueButton);
            Set(menu, "_continueButton", continueButton);
            Set(menu, "_secondSelection", newGame);
            Set(menu, "_newCampaignButton", newGame);
            Prefabs.Finish(root);
            Field<GameObject>(menu, "_menu").SetActive(false);
            root.SetActive(true);
            return menu;
        }
    }
}
