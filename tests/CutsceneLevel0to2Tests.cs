/*
 * Plays the cutscenes of the first levels inside a booted game, from their triggers to their end.
 * Each test registers a builder that fills a level's first scene with ground, trigger-boxed
 * cutscene objects and the objects they reference. StartLevel then boots, installs the prefab
 * pools, sets the start mode of the level entries, starts play and waits for the player. The test
 * drives key and mouse presses, frame runs and direct calls of cutscene steps. It checks the start
 * and end counts in _cutscenes, character modes, the log and what a save event records.
 */
using System;
using System.Collections.Generic;
using Spine.Unity;
using UnityEngine.InputSystem;
using UnityEngine;
using UnityEngine.Experimental.Rendering.Universal;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;
using static Host.MasterScene;
using static SelveRa.EvbeLia.Tests.Prefabs;

namespace SelveRa.EvbeLia.Tests
{
    /// <summary>J27: the cutscenes of levels 0 to 2, built as their scenes hold them and run from their triggers to their end.</summary>
    public partial class CutsceneLevel0to2Tests : GameTest
    {
        /// <summary>
        /// Start and end counts the tests wait on and assert. It is replaced in StartLevel just
        /// before the level is played, so it is null before the first StartLevel call, and each
        /// test reads only its own instance.
        /// </summary>
        CutsceneCounter _cutscenes;

        [Fact]
        public void PrologueRunsFromTheArrivalThroughTheAmbushAndTheCollapseToTheNextLevelsAwakening()
        {
            // These locals are filled inside the builder lambdas when the scenes are built, and
            // are read only after StartLevel or the level change has run those builders.
            LV0ACutscene_2 ambush = null;
            LV0ACutscene_4 collapse = null;
            LV1ACutscene awakening = null;
            // Cutscene mode makes StartLevel skip its wait for Normal mode, since the arrival
            // holds the player in its own scripted state. The start action replaces the default
            // PlayLevel(1) with a new campaign.
            StartLevel(scene =>
            {
                Prefabs.Ground(new Vector2(0f, -0.5f), new Vector2(40f, 1f));
                // The arrival character's prefab (an asset: kept under an inactive folder).
                GameObject folder = new GameObject("Prefabs");
                // The folder is made inactive before the prefab is parented to it. The child then
                // stays inactive in the hierarchy even after its own SetActive(true), so its
                // components do not start up in the scene.
                folder.SetActive(false);
                GameObject i0b = Prefabs.Player();
                i0b.name = "I0b";
                Set(i0b.GetComponent<Character>(), "_characterType", CharacterStatus.CharacterTypes.I0b);
                i0b.transform.SetParent(folder.transform, false);
                // This sets the prefab's own active flag, so copies made from it come out active
                // once they are outside the inactive folder.
                i0b.SetActive(true);
                // A null trigger size gives this object no box collider. The named pairs are
                // written into the component's serialized fields before it is activated.
                Scene<LV0ACutscene_1>(Vector3.zero, null, ("_i0bPrefab", i0b), ("_startTransform", Point(-3f)), ("_endTransform", Point(0f)));
                ambush = Scene<LV0ACutscene_2>(new Vector3(3f, 1f, 0f), new Vector2(1f, 2f));
                collapse = Scene<LV0ACutscene_4>(new Vector3(8f, 0f, 0f), null, ("_aftermathTransform", Point(8f)),
                    ("_darkLightNodes", new List<Transform> { Point(9f), Point(10f), Point(11f) }));
            }, mode: ScenesList.LevelStartMode.Cutscene, pools: () => Prefabs.UseDriveGunPrefab(), start: () => GameManager.Instance.NewCampaign());
            // Index 1 of LevelFirstScenes is level 2's first scene, matching StartLevel's level -
            // 1 indexing. This builder runs only when LoadNextLevel brings that scene in, and then
            // sets awakening.
            SceneManager.RegisterSceneBuilder(Host.MasterScene.LevelFirstScenes[1], scene =>
            {
                Prefabs.Ground(new Vector2(0f, -0.5f), new Vector2(40f, 1f));
                awakening = Scene<LV1ACutscene>(Vector3.zero, null);
            });

            // The arrival: I0b stands in for the player, walks in through the barrier and is handed control.
            RunUntil(() => Player.name == "I0b(Clone)", 300);
            Character i0b = Player;
            // Calls the timeline signal by hand, because no timeline drives the object built here.
            ambush.SignalRestart();   // the ambush timeline's first signal holds it at its start pose
            RunFrames(60 * 12);
            RunUntil(() => i0b.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Normal, 300);
            // The xUnit precision 1 compares both values rounded to one decimal place. For
            // example, x = 0.04 passes and x = 0.06 (rounded to 0.1) fails.
            Assert.Equal(0f, i0b.transform.position.x, 1);
            // The ambush: I0b walks into its zone; the timeline's last signals end it.
            InputSystem.Press("<Keyboard>/d");
            // D is held only until the counter sees the ambush start, then released so I0b stops
            // inside the zone.
            RunUntil(() => _cutscenes.Starts == 1, 300);
            InputSystem.Release("<Keyboard>/d");
            RunFrames(120);
            ambush.SignalRestart();
            // The end count is asserted right after SignalFinish, with no frames run between, so
            // the end has to be counted during this call.
            ambush.SignalFinish();
            Assert.Equal(1, _cutscenes.Ends);
            RunUntil(() => i0b.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Normal, 60 * 16);
            // The collapse, each step called by its timeline; I0b holds the gun of the pickup by then.
            i0b.AddEquipment(EquipmentAbility.InitialEquipmentType.DriveGun);
            collapse.StartEvbeLia();
            RunFrames(60);
            collapse.StartAftermath();
            RunFrames(60);
            collapse.ReviveI0b();
            RunFrames(120);
            collapse.StartMainTitlesSequence();
            RunFrames(30);
            // Loading the next level runs the level-2 builder registered above, and that builder
            // sets awakening.
            collapse.LoadNextLevel();
            // The next level starts with Seven back as the player, charging his light with both equipment buttons.
            RunUntil(() => LevelManager.Instance.ActualLevel == 2 && awakening != null && _cutscenes.Starts == 4, 60 * 10);
            Assert.True(Logged("COMPLETE_PROLOGUE"));
            Assert.Equal(CharacterStatus.CharacterTypes.Seven, Player.GetCharacterType());
            // Both mouse buttons stay pressed for the rest of the test. The wait below allows up
            // to 60 * 70 frames for the fourth end.
            InputSystem.Press("<Mouse>/leftButton");
            InputSystem.Press("<Mouse>/rightButton");
            RunUntil(() => _cutscenes.Ends == 4, 60 * 70);
            Assert.Equal(CharacterStatus.CharacterModes.Normal, Player.CharacterMode.CurrentState);
        }

        [Fact]
        public void GunRackArmsSevenAndTheCoreCutsceneTakesSevenHimselfFromItsZone()
        {
            LV2ECutscene rack = null;
            // Default Normal mode makes StartLevel wait until the player, returned here as seven,
            // is in Normal mode.
            Character seven = StartLevel(scene =>
            {
                Prefabs.Ground(new Vector2(0f, -0.5f), new Vector2(40f, 1f));
                GameObject go = new GameObject("DriveGunRack");
                go.SetActive(false);
                go.layer = GameLayersAndTags.L_INTERACTIVE;
                go.transform.position = new Vector3(0.85f, 1f, 0f);
                go.AddComponent<BoxCollider2D>().size = new Vector2(1f, 2f);
                go.AddComponent<UUID>();
                rack = go.AddComponent<LV2ECutscene>();
                Set(rack, "AttachedElements", new List<ActiveElement>());
                // A mask with only the playable-character layer's bit set, so only that layer's
                // colliders activate the rack.
                Set(rack, "_activationMask", (LayerMask)(1 << GameLayersAndTags.L_PLAYABLE_CHARACTER));
                Set(rack, "_sevenPosition", Point(1f));
                // The room's fixed camera.
                GameObject camera = new GameObject("FixedCamera");
                camera.AddComponent<CameraFixedController>();
                // The virtual camera is read from the camera object after CameraFixedController is
                // added. GetComponent gives null if no such component ended up on it.
                Set(rack, "_camera", camera.GetComponent<Cinemachine.CinemachineVirtualCamera>());
                Finish(go);
                go.SetActive(true);
                Scene<LV2GCutscene4>(new Vector3(4f, 1f, 0f), new Vector2(1f, 2f), ("_activationMask", (LayerMask)(1 << GameLayersAndTags.L_PLAYABLE_CHARACTER)));
            }, pools: () => Prefabs.UseDriveGunPrefab());

            RunFrames(10);
            // E is held for two frames as an interaction press, and the start count is checked at
            // once after release.
            InputSystem.Press("<Keyboard>/e");
            RunFrames(2);
            InputSystem.Release("<Keyboard>/e");
            Assert.Equal(1, _cutscenes.Starts);
            RunUntil(() => _cutscenes.Ends == 1, 60 * 30);
            Assert.True(seven.GetComponent<EquipmentAbility>().CurrentEquipment is DriveGunEquipment);
            Assert.True(Logged("OBTAIN_DRIVEGUN"));
            // A fresh save is filled by the save event. The rack's ElementID entry has to be
            // present and true once the rack's cutscene has run.
            LevelSave save = new LevelSave();
            GameEvents.SaveGame.Trigger(save, "");
            Assert.True(save.InteractiveElementsDictionary[rack.ElementID]);

            // Seven walks into the core's zone: the cutscene takes him (not a part of him) and ends.
            InputSystem.Press("<Keyboard>/d");
            // D is released as soon as the core's cutscene has put Seven in Script mode, so any
            // further walking is the cutscene's own.
            RunUntil(() => seven.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Script, 300);
            InputSystem.Release("<Keyboard>/d");
            RunUntil(() => _cutscenes.Ends == 2, 60 * 10);
            RunUntil(() => seven.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Normal, 300);
            // Fails if Logged reports the text "Exception" during the run.
            Assert.False(Logged("Exception"));
        }

        [Fact]
        public void TremorsShakeTheLevel2HCorridorAsSevenWalksThroughIt()
        {
            Collider2D walk1 = null, walk2 = null, walk3 = null;
            Light2D hotspot = null;
            SpriteRenderer column = null;
            Animator lamp = null, fall = null, crumble = null;
            LV2HCutscene3_FallingColumn falling = null;
            LV2HCutscene4_ImpulseGenerator generator = null;
            // The int bit mask converts implicitly to LayerMask. One mask value is shared by every
            // cutscene zone in this corridor.
            LayerMask seven = 1 << GameLayersAndTags.L_PLAYABLE_CHARACTER;
            StartLevel(scene =>
            {
                Prefabs.Ground(new Vector2(20f, -0.5f), new Vector2(60f, 1f));
                hotspot = new GameObject("Hotspot").AddComponent<Light2D>();
                column = new GameObject("Column").AddComponent<SpriteRenderer>();
                // Each assignment inside the tuple both builds the forced-walk zone at its x and
                // keeps the collider in a local, so the test can watch it switch on and off.
                Scene<LV2HCutscene1>(new Vector3(2f, 1f, 0f), new Vector2(1f, 2f), ("_activationMask", seven), ("_forceWalkCollider", walk1 = ForceWalk(3f)),
                    ("_hotspotLights", new List<Light2D> { hotspot }));
                lamp = new GameObject("Lamp").AddComponent<Animator>();
                Scene<LV2HCutscene2>(new Vector3(6f, 1f, 0f), new Vector2(1f, 2f), ("_activationMask", seven), ("_forceWalkCollider", walk2 = ForceWalk(7f)),
                    ("_lampAnimator", lamp), ("_columnSprites", new List<SpriteRenderer> { column }));
                // The falling column: its animator calls the landing impulse by an animation event.
                falling = Scene<LV2HCutscene3_FallingColumn>(new Vector3(12f, 3f, 0f), null);
                // The impulse source and the animator are added after Scene has activated the
                // column, so they start up at once on an active object.
                falling.gameObject.AddComponent<Cinemachine.CinemachineImpulseSource>();
                fall = falling.gameObject.AddComponent<Animator>();
                Scene<LV2HCutscene3>(new Vector3(10f, 1f, 0f), new Vector2(1f, 2f), ("_activationMask", seven), ("_forceWalkCollider", walk3 = ForceWalk(11f)),
                    ("_columnFallingAnimator", fall));
                // The shaking hall: its generator, and a step that strengthens and quickens it.
                generator = Scene<LV2HCutscene4_ImpulseGenerator>(new Vector3(18f, 4f, 0f), null);
                // The generator object is handed to the zone cutscene. Its strength is later read
                // to see the increaser's effect.
                Scene<LV2HCutscene4>(new Vector3(18.5f, 1f, 0f), new Vector2(3f, 2f), ("_activationMask", seven), ("_ImpulseGenerator", generator));
                Scene<LV2HCutscene4_ImpulseIncreaser>(new Vector3(18f, 1f, 0f), new Vector2(1f, 2f), ("_activationMask", seven),
                    ("_newStrength", 3f), ("_newTimeBetweenImpulses", 0.5f));
                crumble = new GameObject("Crumble").AddComponent<Animator>();
                Scene<LV2HCutscene5>(new Vector3(21.5f, 1f, 0f), new Vector2(1f, 2f), ("_activationMask", seven), ("_crumbleAnimator", crumble));
            });
            // The impulse manager's generated events are counted before and after steps, to detect
            // when an impulse was emitted.
            var impulses = Cinemachine.CinemachineImpulseManager.Instance.m_GeneratedEvents;

            InputSystem.Press("<Keyboard>/d");
            // Each forced-walk zone has to switch on as Seven reaches it and off again within the
            // frame limit, in corridor order.
            RunUntil(() => walk1.enabled, 300);
            RunUntil(() => !walk1.enabled, 70);
            RunUntil(() => walk2.enabled, 300);
            Assert.True(lamp.GetBool("Trigger"));
            RunUntil(() => !walk2.enabled, 130);
            // The Color comparison uses Unity's == operator, so a color only very close to white
            // also ends the wait.
            RunUntil(() => column.color == Color.white, 120);
            RunUntil(() => walk3.enabled, 300);
            RunUntil(() => Player.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Script, 60);
            // Seven's x is taken when the column scene takes him into Script mode, and his walked
            // distance is measured from here.
            float from = Player.transform.position.x;
            RunUntil(() => fall.GetBool("Trigger"), 70);
            int before = impulses.Count;
            // The column's Animator has no controller assigned, so its animation event is called
            // by hand. Exactly one impulse must be added by it.
            falling.GenerateImpulseOnLanding();
            Assert.Equal(before + 1, impulses.Count);
            RunUntil(() => Player.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Normal, 70);
            // The forced walk has to carry Seven between 5.7 and 6.2 units along x from where the
            // scene took him. For example, a start at 11.0 needs an end between 16.7 and 17.2.
            Assert.InRange(Player.transform.position.x - from, 5.7f, 6.2f);
            RunUntil(() => !walk3.enabled, 70);
            // The hall shakes every second, then every 0.5 s at strength 3 from the step on, and stops once Seven leaves it.
            RunUntil(() => generator.ImpulseStrength == 3f, 300);
            RunUntil(() => crumble.GetBool("Trigger"), 300);
            Assert.Contains(impulses, e => e.m_AmplitudeGain == 3f);
            InputSystem.Release("<Keyboard>/d");
            // With D released, 120 frames must pass with no new impulse events.
            before = impulses.Count;
            RunFrames(120);
            Assert.Equal(before, impulses.Count);
            Assert.False(Logged("Exception"));
        }

        [Fact]
        public void CoreVisionsChainFromTheHeadacheToSevenRisingAndAreSaved()
        {
            // Each cutscene of the chain is kept, so every one of them can be checked in the save
            // at the end.
            var chain = new List<ActiveElement>();
            Collider2D barrier = null;
            LayerMask seven = 1 << GameLayersAndTags.L_PLAYABLE_CHARACTER;
            StartLevel(scene =>
            {
                Prefabs.Ground(new Vector2(0f, -0.5f), new Vector2(40f, 1f));
                // The core pulses while its screen relay is in view; Seven is walked to his headache.
                chain.Add(Scene<LV2GCutscene0>(new Vector3(2f, 1f, 0f), new Vector2(1f, 2f), ("_activationMask", seven),
                    ("_headachePosition", Point(3f)), ("_screenRelayPosition", Point(1f, 1f)), ("_delayEmptyAnimation", 1f)));
                // Three visions and Seven's rise, each started by its delay once Seven stands in their zone.
                var sprite = new GameObject("Reflection").AddComponent<SpriteRenderer>();
                // Four cutscenes share one zone at x = 4, with start delays 0.5, 3, 5.5 and 8 and
                // duration 2. If counted from one moment, their windows 0.5–2.5, 3–5, 5.5–7.5 and
                // 8–10 do not overlap.
                chain.Add(Scene<LV2GCutscene1>(new Vector3(4f, 1f, 0f), new Vector2(1f, 2f), ("_activationMask", seven), ("_delayStart", 0.5f),
                    ("_duration", 2f), ("_ppChangeSceneDelay", 1.5f), ("_reflectiveObjects", new[] { new LV2GCutscene1.ReflectiveObject { ObjectSprite = sprite, MaxAlpha = 1f } })));
                chain.Add(Scene<LV2GCutscene2>(new Vector3(4f, 1f, 0f), new Vector2(1f, 2f), ("_activationMask", seven), ("_delayStart", 3f),
                    ("_duration", 2f), ("_ppChangeSceneDelay", 1.5f), ("_reflectiveObjects", new[] { new LV2GCutscene2.ReflectiveObject { ObjectSprite = sprite, MaxAlpha = 1f } })));
                chain.Add(Scene<LV2GCutscene3>(new Vector3(4f, 1f, 0f), new Vector2(1f, 2f), ("_activationMask", seven), ("_delayStart", 5.5f),
                    ("_duration", 2f), ("_ppChangeSceneDelay", 1.5f), ("_reflectiveObjects", new[] { new LV2GCutscene3.ReflectiveObject { ObjectSprite = sprite, MaxAlpha = 1f } }),
                    ("_sentinelLights", new[] { new LV2GCutscene3.SentinelLight { ObjectSprite = sprite, MaxAlpha = 1f, FlashDuration = 0.2f, DelayBetweenFlashes = 0.2f, SwitchOnAt = 1f, FlashCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f) } })));
                chain.Add(Scene<LV2GCutscene4>(new Vector3(4f, 1f, 0f), new Vector2(1f, 2f), ("_activationMask", seven), ("_delayStart", 8f),
                    ("_duration", 2f), ("_ppVolumeGlitchChangeSceneDelay", 1.5f), ("_raiseAnimationDuration", 1f),
                    ("_corePulses", new[] { new LV2GCutscene4.CorePulse { Sprites = new List<SpriteRenderer> { sprite }, MaxAlpha = 1f, Duration = 0.5f } })));
                // The barrier is a forced-walk zone at x = 5, handed to the last cutscene, whose
                // trigger box sits at x = 7.
                barrier = ForceWalk(5f);
                chain.Add(Scene<LV2GCutscene5>(new Vector3(7f, 1f, 0f), new Vector2(1f, 2f), ("_forceWalkCollider", barrier)));
            });

            InputSystem.Press("<Keyboard>/d");
            RunUntil(() => _cutscenes.Starts == 1, 300);
            // D is held until the headache cutscene both starts and takes Seven into Script mode.
            // It is then released so the scene can walk him itself.
            RunUntil(() => Player.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Script, 300);
            InputSystem.Release("<Keyboard>/d");
            RunUntil(() => _cutscenes.Ends == 1, 60 * 14);
            Assert.Equal(CharacterStatus.CharacterModes.Normal, Player.CharacterMode.CurrentState);
            InputSystem.Press("<Keyboard>/d");
            // D is pressed again so Seven walks through the vision zone toward the last zone. The
            // test is done with walking once the barrier's collider is off.
            RunUntil(() => !barrier.enabled, 600);
            InputSystem.Release("<Keyboard>/d");
            LevelSave save = new LevelSave();
            GameEvents.SaveGame.Trigger(save, "");
            // Every element of the chain has to be recorded as true in the fresh save.
            Assert.All(chain, c => Assert.True(save.ActiveElementsDictionary[c.ElementID]));
            Assert.False(Logged("Exception"));
        }

        [Fact]
        public void ElevatorRideShowsThreeArmedEnemiesPassingAndTheSecondFallingIntoTheShaft()
        {
            var spawners = new EnemySpawner[3];
            Light2D sight = null;
            StartLevel(scene =>
            {
                Prefabs.Ground(new Vector2(0f, -0.5f), new Vector2(40f, 1f));
                Prefabs.Ground(new Vector2(-6f, 2.5f), new Vector2(20f, 1f));   // the upper floor, the first enemy's
                // Spawns at x = 3, 5 and 7. The first stands at y = 3, on top of the upper floor
                // (its centre is at 2.5 and it is 1 thick); the other two stand at y = 0 on the
                // main ground.
                for (int i = 0; i < 3; i++)
                    spawners[i] = EnemyPrefabs.Spawner(new Vector3(3f + 2f * i, i == 0 ? 3f : 0f, 0f), PooledTypes.Types.Sentinel);
                // Their guard path (layer AITrigger, tag AI Path).
                GameObject path = new GameObject("AIPath");
                path.layer = GameLayersAndTags.L_AI_TRIGGER;
                path.tag = GameLayersAndTags.T_AI_PATH;
                path.transform.position = new Vector3(5f, 2f, 0f);
                path.AddComponent<BoxCollider2D>().size = new Vector2(6f, 6f);
                // A single Basic node at x = 5. The path's 6 by 6 box, centred at (5, 2), covers
                // all three spawn points.
                path.AddComponent<AIPath>().Nodes = new List<AIPathNode> { new AIPathNode { NodeTransform = Point(5f), NodeTypes = new List<AIPathNodeType.NodeType> { AIPathNodeType.NodeType.Basic } } };
                // The elevator shaft on the left: a fall that kills.
                GameObject shaft = new GameObject("DeathFall");
                shaft.layer = GameLayersAndTags.L_AI_TRIGGER;
                shaft.tag = GameLayersAndTags.T_DEATH_FALL;
                shaft.transform.position = new Vector3(-6f, 1f, 0f);
                // The shaft is a trigger at x = -6, left of the spawns, tagged as a death fall,
                // for the enemy that backs into it.
                shaft.AddComponent<BoxCollider2D>().isTrigger = true;
                sight = new GameObject("SightLight").AddComponent<Light2D>();
                LV2ECutsceneElevator elevator = Scene<LV2ECutsceneElevator>(new Vector3(1f, 1f, 0f), new Vector2(1f, 2f),
                    ("_enemy1", spawners[0]), ("_enemy2", spawners[1]), ("_enemy3", spawners[2]), ("_lightSightEnemy2", sight));
                // The sight light starts under the elevator. The test later expects it under the
                // second enemy's equipment.
                sight.transform.SetParent(elevator.transform, false);
            }, pools: () =>
            {
                // Armed sentinels: their equipment mounts the enemy drive gun.
                GameObject sentinel = EnemyPrefabs.Sentinel();
                // The equipment is added before Finish, so Finish sees it when it completes the
                // prefab.
                sentinel.AddComponent<EquipmentAbility>().InitialEquipment = EquipmentAbility.InitialEquipmentType.EnemyDrivegun;
                Finish(sentinel);
                AIBrain brain = sentinel.GetComponent<AIBrain>();   // no fixed path is assigned on the prefab
                // The fixed path object is destroyed before its reference is cleared, so no pooled
                // sentinel carries one.
                Object.DestroyImmediate(brain.FixedAIPath.gameObject);
                brain.FixedAIPath = null;
                Prefabs.UsePrefab(PooledTypes.Types.Sentinel, sentinel);
                Prefabs.UsePrefab(PooledTypes.Types.EnemyDrivegun, Prefabs.DriveGun());
            });
            // The spawned enemies are read right after StartLevel returns, so each spawner must
            // already hold its spawned object by then.
            Character[] enemies = Array.ConvertAll(spawners, s => s.CurrentSpawnedObject.GetComponent<Character>());

            InputSystem.Press("<Keyboard>/d");
            // D is held only until the third enemy is in Script mode, which is taken as the
            // elevator scene having started.
            RunUntil(() => enemies[2].CharacterMode.CurrentState == CharacterStatus.CharacterModes.Script, 120);
            InputSystem.Release("<Keyboard>/d");
            Assert.Equal(1f, sight.intensity);
            Assert.Equal(enemies[1].GetEquipment().transform, sight.transform.parent);
            // The first walks out of view, the second backs into the shaft; the third stays.
            RunUntil(() => enemies[1].CharacterMode.CurrentState == CharacterStatus.CharacterModes.Dead, 300);
            // Two frames run after the second enemy's death before its sight light is expected at
            // zero intensity.
            RunFrames(2);
            Assert.Equal(0f, sight.intensity);
            // The first stops once out of view.
            RunUntil(() => !GeometryUtility.TestPlanesAABB(CameraManager.Instance.StoredCameraInfo.Planes, enemies[0].GetCharacterCollider().bounds), 300);
            float gone = enemies[0].transform.position.x;
            RunFrames(30);
            // Thirty frames later the first enemy's x must match to one decimal place, so it has
            // stopped moving.
            Assert.Equal(gone, enemies[0].transform.position.x, 1);
            Assert.Equal(CharacterStatus.CharacterModes.Script, enemies[2].CharacterMode.CurrentState);
            Assert.False(Logged("Exception"));
        }

        [Fact]
        public void TheFirstEnemysSceneIsArmedAgainByALoadThatDoesNotHoldIt()
        {
            LV1CCutsceneEnemy scene1C = null;
            StartLevel(scene =>
            {
                Prefabs.Ground(new Vector2(0f, -0.5f), new Vector2(40f, 1f));
                EnemySpawner spawner = EnemyPrefabs.Spawner(new Vector3(14f, 0f, 0f), PooledTypes.Types.Sentinel);
                scene1C = Scene<LV1CCutsceneEnemy>(new Vector3(1.5f, 1f, 0f), new Vector2(1f, 2f), ("_enemySpawner", spawner),
                    ("_searchPoint", Point(9f)), ("_hidePoint", Point(4f)), ("_forceWalkCollider", ForceWalk(3f)));
            }, pools: () => Prefabs.UsePrefab(PooledTypes.Types.Sentinel, EnemyPrefabs.Sentinel()));
            // The trigger collider is taken from the scene's own object, made by Scene from its
            // size argument.
            Collider2D trigger = scene1C.GetComponent<Collider2D>();
            InputSystem.Press("<Keyboard>/d");
            RunUntil(() => _cutscenes.Starts == 1, 120);
            InputSystem.Release("<Keyboard>/d");
            // Once started, the scene is active and its trigger collider is off, so it cannot
            // start again.
            Assert.True(scene1C.Active);
            Assert.False(trigger.enabled);

            // An empty save holds no entry for this scene, so the load must set it inactive and
            // turn its trigger back on.
            GameEvents.LoadGame.Trigger(new LevelSave(), "");
            Assert.False(scene1C.Active);
            Assert.True(trigger.enabled);
        }

        [Fact]
        public void HuntersReactToSevenOnceUntilALoadReArmsTheirZone()
        {
            Animator hunter = null;
            StartLevel(scene =>
            {
                Prefabs.Ground(new Vector2(0f, -0.5f), new Vector2(40f, 1f));
                hunter = new GameObject("HunterAnimator").AddComponent<Animator>();
                Scene<LV2ACutscene1>(new Vector3(1.5f, 1f, 0f), new Vector2(1f, 2f), ("_activationMask", (LayerMask)(1 << GameLayersAndTags.L_PLAYABLE_CHARACTER)),
                    ("_hunterAnimators", new List<Animator> { hunter }));
            });
            InputSystem.Press("<Keyboard>/d");
            RunUntil(() => hunter.GetBool("Trigger"), 120);
            InputSystem.Release("<Keyboard>/d");
            // An empty save is loaded after the hunters have reacted, and their animator's Trigger
            // must be cleared by it.
            GameEvents.LoadGame.Trigger(new LevelSave(), "");
            Assert.False(hunter.GetBool("Trigger"));
            // Seven goes back out and in: the zone reacts again.
            Player.transform.position = new Vector3(-3f, 0f, 0f);
            RunFrames(5);
            Player.transform.position = new Vector3(1.5f, 0f, 0f);
            RunUntil(() => hunter.GetBool("Trigger"), 10);
        }

        [Fact]
        public void HunterBreaksThePlatformUnderSevenWhoWakesUpBelow()
        {
            LV2DCutscene1 breaking = null;
            EnemySpawner spawner = null;
            // Two masks: Seven's layer for the cutscene zones and the hunter's AI layer for the
            // motion sensor. The breaking scene takes both.
            LayerMask sevenMask = 1 << GameLayersAndTags.L_PLAYABLE_CHARACTER, hunterMask = 1 << GameLayersAndTags.L_AI_CHARACTER;
            StartLevel(scene =>
            {
                // The right ledge spans x 2 to 10. The lower floor, centred at y = -34, is where
                // Seven lands.
                Prefabs.Ground(new Vector2(6f, -0.5f), new Vector2(8f, 1f));
                Prefabs.Ground(new Vector2(0f, -34f), new Vector2(40f, 1f));
                // The moving platform Seven stands on, with its shield (off until it closes).
                GameObject platform = new GameObject("MovingPlatform");
                // The platform floor spans x -2 to 2 with its top at y = 0, and is parented
                // keeping its world position.
                Transform floor = Prefabs.Ground(new Vector2(0f, -0.5f), new Vector2(4f, 1f)).transform;
                floor.SetParent(platform.transform, true);
                // Builds one part of the platform's shield at a world rectangle, parented to the
                // platform. Its collider starts off and is returned for the scene to switch on.
                Collider2D Shield(float x, float y, float w, float h)
                {
                    GameObject part = Prefabs.Ground(new Vector2(x, y), new Vector2(w, h));
                    part.transform.SetParent(platform.transform, true);
                    part.GetComponent<Collider2D>().enabled = false;
                    return part.GetComponent<Collider2D>();
                }
                // The shield is a top 4 wide at y = 2.6 and two 2.5-high sides at x = ±2.1, boxing
                // the 4-wide floor. The 12-wide zone centred at x = 3 spans -3 to 9.
                breaking = Scene<LV2DCutscene1>(new Vector3(3f, 1f, 0f), new Vector2(12f, 2f), ("_activationMask", (LayerMask)(sevenMask | hunterMask)),
                    ("_platform", platform.transform), ("_platformTopCollider", Shield(0f, 2.6f, 4f, 0.2f)),
                    ("_platformLeftCollider", Shield(-2.1f, 1.25f, 0.2f, 2.5f)), ("_platformRightCollider", Shield(2.1f, 1.25f, 0.2f, 2.5f)),
                    ("_maxPositionHunter", Point(4f)), ("_rightHunterPositionScript", Point(6f)), ("_rightHunterPosition", Point(3f)));
                // The hunter patrols towards the platform and passes a motion sensor that starts the cutscene.
                GameObject sensor = new GameObject("MotionSensor");
                // The sensor is built inactive, like the Scene objects, so its components start up
                // only after Finish and the field sets.
                sensor.SetActive(false);
                sensor.transform.position = new Vector3(6.5f, 1f, 0f);
                sensor.AddComponent<BoxCollider2D>().isTrigger = true;
                sensor.AddComponent<UUID>();
                sensor.AddComponent<MotionSensorSFX>();
                Set(sensor.AddComponent<MotionSensor>(), "_activationMask", hunterMask);
                // The breaking cutscene is listed as the sensor's attached element, so the hunter
                // passing the sensor reaches it.
                Set(sensor.GetComponent<MotionSensor>(), "AttachedElements", new List<ActiveElement> { breaking });
                Finish(sensor);
                sensor.SetActive(true);
                spawner = EnemyPrefabs.Spawner(new Vector3(8f, 0f, 0f), PooledTypes.Types.Hunter);
                GameObject path = new GameObject("AIPath");
                path.layer = GameLayersAndTags.L_AI_TRIGGER;
                path.tag = GameLayersAndTags.T_AI_PATH;
                path.transform.position = new Vector3(6f, 1f, 0f);
                path.AddComponent<BoxCollider2D>().size = new Vector2(6f, 2f);
                // Nodes at x = 8 and 4 make the hunter patrol from its spawn toward the platform.
                // It crosses the sensor at x = 6.5 on the way.
                path.AddComponent<AIPath>().Nodes = new List<AIPathNode> { Node(8f), Node(4f) };
                // Below: Seven, fallen with the platform, faints and wakes up; a human flips him over.
                var human = new GameObject("Human").AddComponent<SkeletonAnimation>();
                GameObject camera = new GameObject("SpawnCamera");
                camera.AddComponent<CameraFixedController>();
                var fade = new GameObject("FadeToSpawnpoint").AddComponent<FadeToSpawnpointTrigger>();
                // The fade sends the player to (0, -30), just above the lower floor and inside the
                // wake-up zone centred at (0, -28).
                Set(fade, "_destinationTransform", Point(0f, -30f));
                fade.NewVirtualCamera = camera.GetComponent<Cinemachine.CinemachineVirtualCamera>();
                GameObject save = new GameObject("SaveTrigger");
                // The save trigger's collider starts disabled and is handed to the wake-up
                // cutscene.
                save.AddComponent<BoxCollider2D>().enabled = false;
                Scene<LV2DCutscene2>(new Vector3(0f, -28f, 0f), new Vector2(4f, 2f), ("_activationMask", sevenMask), ("_humanSkeleton", human),
                    ("_flipAnimation", Anim("Flip", 1f)), ("_idleAnimation", Anim("Idle", 1f)), ("_wakingFromFaintingAnimation", Anim("WakingFromFainting", 1.5f)),
                    ("_trigger", fade), ("_saveTrigger", save.GetComponent<Collider2D>()));
            }, pools: () => Prefabs.UsePrefab(PooledTypes.Types.Hunter, EnemyPrefabs.Hunter()));
            // The hunter is read once StartLevel has returned, so the spawner must have spawned it
            // by then.
            Character hunter = spawner.CurrentSpawnedObject.GetComponent<Character>();

            RunUntil(() => _cutscenes.Starts == 1, 600);
            RunUntil(() => hunter.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Script, 600);
            RunUntil(() => _cutscenes.Ends == 1, 60 * 40);
            // -25 lies well below the ledge and above the lower floor's top at -33.5, so only the
            // fall puts the player there.
            Assert.True(Player.transform.position.y < -25f);   // fallen with the platform to the floor below
            RunUntil(() => Player.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Normal, 60);
            LevelSave levelSave = new LevelSave();
            GameEvents.SaveGame.Trigger(levelSave, "");
            Assert.True(levelSave.ActiveElementsDictionary[breaking.ElementID]);
            Assert.False(Logged("Exception"));
        }

        /// <summary>
        /// A Basic path node at (x, 0), with a fresh transform made for each call.
        /// </summary>
        static AIPathNode Node(float x) => new AIPathNode { NodeTransform = Point(x), NodeTypes = new List<AIPathNodeType.NodeType> { AIPathNodeType.NodeType.Basic } };

        /// <summary>An animation reference of the skeleton art, with the animation's duration.</summary>
        static AnimationReferenceAsset Anim(string name, float duration)
        {
            // The asset exists only in memory for the test. Its Spine animation carries just a
            // name and a duration.
            var asset = ScriptableObject.CreateInstance<AnimationReferenceAsset>();
            asset.Animation = new Spine.Animation(name, duration);
            return asset;
        }

        // ------------------------------------------------------------------ builders

        /// <summary>Boots, uses the player prefab, starts the level whose first scene the builder fills; runs until the level has started.</summary>
        Character StartLevel(Action<Scene> build, int level = 1, ScenesList.LevelStartMode mode = ScenesList.LevelStartMode.Normal, Action pools = null, Action start = null)
        {
            // The builder is registered before Boot, for the first scene of the given level. For
            // example, level 1 uses index 0.
            SceneManager.RegisterSceneBuilder(Host.MasterScene.LevelFirstScenes[level - 1], build);
            Boot();
            Prefabs.UsePlayerPrefab();
            // Pools are installed after the player prefab and before play starts, so the scene's
            // spawners find their prefabs.
            pools?.Invoke();
            // The level list asset's start mode of the level.
            var levels = Field<List<ScenesList.ScenesLevel>>(GameManager.Instance.GetComponent<ScenesList>(), "_levels");
            // Sets the mode of this level and every later entry. Starting at level 1 with three
            // entries changes indices 0, 1 and 2, so the next level also starts in the given mode.
            // Each entry is read, changed and written back, which is needed when ScenesLevel is a
            // value type, since changing the copy alone would leave the list unchanged.
            for (int i = level - 1; i < levels.Count; i++)
            {
                ScenesList.ScenesLevel entry = levels[i];
                entry.StartMode = mode;
                levels[i] = entry;
            }
            // A new counter is made before play starts, so the cutscenes of the level's first
            // frames are counted.
            _cutscenes = new CutsceneCounter();
            (start ?? (() => GameManager.Instance.PlayLevel(level)))();
            // Waits up to 600 frames for the Play state and an active player instance before any
            // test input.
            RunUntil(() => GameManager.Instance.GameState.CurrentState == GameStatus.GameStates.Play && LevelManager.Instance.PlayerInstance.activeSelf, 600);
            // In cutscene start modes the player is left scripted, so only a Normal start waits
            // for Normal mode.
            if (mode == ScenesList.LevelStartMode.Normal)
                RunUntil(() => Player.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Normal, 600);
            // The main camera is put at (0, 0, -10) after the start.
            CameraManager.Instance.CameraMain.transform.position = new Vector3(0f, 0f, -10f);
            return Player;
        }

        /// <summary>
        /// A scene object with the cutscene component T: a trigger box (when size is given), its UUID, the given
        /// serialized values, then blank placeholders for what else it references. Active when returned.
        /// </summary>
        static T Scene<T>(Vector3 position, Vector2? trigger, params (string field, object value)[] values) where T : Component
        {
            // The object is named after the component type and kept inactive while built. Its
            // components' start-up then runs only at activation, once every field is set.
            GameObject go = new GameObject(typeof(T).Name);
            go.SetActive(false);
            go.transform.position = position;
            if (trigger != null)
            {
                BoxCollider2D box = go.AddComponent<BoxCollider2D>();
                box.size = trigger.Value;
                box.isTrigger = true;
            }
            go.AddComponent<UUID>();
            T c = go.AddComponent<T>();
            // An ActiveElement gets an empty attached-elements list, which any value pair for that
            // field then replaces.
            if (c is ActiveElement) Set(c, "AttachedElements", new List<ActiveElement>());
            // Pairs are written in the given order, so a repeated field name keeps its last value.
            foreach (var (field, value) in values) Set(c, field, value);
            Finish(go);
            go.SetActive(true);
            return c;
        }

        /// <summary>A forced-walk zone (a character trigger) the tremors switch on.</summary>
        static Collider2D ForceWalk(float x)
        {
            // The zone is a 1 by 2 trigger at (x, 1) on the character-trigger layer with the
            // force-walk tag. It is left active and returned as its collider.
            GameObject go = new GameObject("ForceWalk");
            go.layer = GameLayersAndTags.L_CHARACTER_TRIGGER;
            go.tag = GameLayersAndTags.T_FORCE_WALK;
            go.transform.position = new Vector3(x, 1f, 0f);
            BoxCollider2D box = go.AddComponent<BoxCollider2D>();
            box.size = new Vector2(1f, 2f);
            box.isTrigger = true;
            return box;
        }

        /// <summary>
        /// A bare transform at (x, y, 0), made new on each call and left without a parent. It
        /// serves as a target position the cutscenes read.
        /// </summary>
        static Transform Point(float x, float y = 0f)
        {
            var t = new GameObject("Point").transform;
            t.position = new Vector3(x, y, 0f);
            return t;
        }
    }
}
