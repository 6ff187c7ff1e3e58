/*
 * Runs Unity cutscenes from levels 3 to 5 frame by frame under xUnit and checks what each one
 * leaves behind. Each test boots the game and usually starts a level with the player. It builds
 * the cutscene on an inactive object with Build, then writes that object's private fields through
 * Field and Set. Only then does it activate the object, so the cutscene's startup code sees the
 * tuned values. The player is moved with Walk, which holds the D key, or with mouse and keyboard
 * presses until a condition holds. The tests then assert on log lines, saved cutscene state, the
 * character mode and positions. KeepPlayerStandInsOut runs after StartLevel, so the player's child
 * colliders cannot set off the trigger boxes.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using Object = UnityEngine.Object;
using static Host.MasterScene;

namespace SelveRa.EvbeLia.Tests
{
    /// <summary>J27 cutscenes of levels 3 to 5, the generic triggers and the final boss fight.</summary>
    public class CutsceneLevel3to5Tests : GameTest
    {
        /// <summary>
        /// Names of the four DarkLightSpawnerV2 fields of LV5FinalBossFight. The final fight test
        /// sets their pooled type and then clears their spawned agents every round.
        /// </summary>
        static readonly string[] Spawners = { "_darklightSpawnerLeft", "_darklightSpawnerLeftTop", "_darklightSpawnerCenterTop", "_darklightSpawnerRightTop" };

        [Fact]
        public void FinalBossFightRunsItsFivePhasesThroughTheMidSaveToTheEnd()
        {
            Boot();
            // Both pooled prefabs are registered before the fight is built, so its spawners can
            // draw agents and nodes from the pool.
            Prefabs.UsePrefab(PooledTypes.Types.DarkLightAgent, EnemyPrefabs.DarkLightAgent());
            Prefabs.UsePrefab(PooledTypes.Types.DarkLightNode, EnemyPrefabs.DarkLightNode());
            Character player = CutsceneTests.StartLevel(() => GameManager.Instance.PlayLevel(1), gun: true);
            player.AddEquipment();
            KeepPlayerStandInsOut(player);
            // The fight's trigger box is centred at x 1.5 with width 1, so it spans x 1.0 to 2.0;
            // walking past 1.2 therefore enters it.
            LV5FinalBossFight fight = Build<LV5FinalBossFight>(1.5f);
            // The PlayableDirector goes on the fight's object while it is still inactive, so the
            // fight's startup code finds it.
            fight.gameObject.AddComponent<UnityEngine.Playables.PlayableDirector>();
            // Each spawner is set to the DarkLightAgent type registered above.
            foreach (string f in Spawners) Set(Field<DarkLightSpawnerV2>(fight, f), "_pooledType", PooledTypes.Types.DarkLightAgent);
            // Each of the five phase timelines is cut to 0.5 s, so all phases fit in the frame
            // budgets below.
            foreach (string f in new[] { "_firstPhaseTimeline", "_secondPhaseTimeline", "_thirdPhaseTimeline", "_fourthPhaseTimeline", "_fifthPhaseTimeline" })
                Field<UnityEngine.Timeline.TimelineAsset>(fight, f).duration = 0.5;
            // The blob is a child of the fight and gets a UUID before its DarkLightBlob component.
            // It is finished and then listed as the fight's only first-phase blob, which the loop
            // checks when phase 2 starts.
            GameObject blob = Prefabs.Child(fight.gameObject, "Blob");
            blob.AddComponent<UUID>();
            DarkLightBlob cloud = blob.AddComponent<DarkLightBlob>();
            Prefabs.Finish(blob);
            Field<List<DarkLightBlob>>(fight, "_firstPhaseBlobs").Add(cloud);
            fight.gameObject.SetActive(true);
            // Two frames let the newly activated fight run its startup before the player moves.
            RunFrames(2);

            Walk(() => player.transform.position.x > 1.2f);
            // Waits up to 600 frames for the left-top spawner to report a spawn, which shows the
            // first phase is under way.
            RunUntil(() => Field<DarkLightSpawnerV2>(fight, "_darklightSpawnerLeftTop").Spawned, 600);
            // The hotspots' light kills each dark light agent the phases spawn.
            for (int i = 0; i < 10 && Field<int>(fight, "_end") == 0; i++)
            {
                // The null-conditional skips a spawner with nothing out. Deactivating each spawned
                // agent stands in for the light killing it, which lets the phase move on.
                foreach (string f in Spawners)
                    Field<DarkLightSpawnerV2>(fight, f).CurrentSpawnedObject?.SetActive(false);
                // The loop runs at most 10 rounds of 200 frames (2000 frames) and stops as soon as
                // _end leaves 0.
                RunFrames(200);
                // Once phase 2 has been logged, the first-phase blob must already be active.
                if (Logged("START PHASE 2")) Assert.True(cloud.Active);
            }
            Assert.True(Logged("START PHASE 2"));
            // The mid save records the fight's progress under its UUID; after phase 2 starts the
            // stored value is 1.
            GameManager.Instance.SaveGame("checkpoint", "");
            Assert.Equal(1, GameManager.Instance.DynamicLevelSave.Cutscenes[fight.GetComponent<UUID>().ID]);

            // Phase 5 goes on at once: Seven, exhausted, walks ten units under the player's hold, falls, and gets up free.
            Set(fight, "_sevenExhaustedWalkRhythmCurve", AnimationCurve.Constant(0f, 1f, 1f));
            Set(fight, "_sevenExhaustedFallsAnimationTime", 0.5f);
            // The player switches to Script mode when phase 5 takes control.
            RunUntil(() => player.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Script, 300);
            // The walk distance is measured from here, once Script mode has begun.
            float start = player.transform.position.x;
            // Holding D pushes the held walk on until the fight sets _end to 2, and the player
            // must have covered at least 10 units by then.
            Walk(() => Field<int>(fight, "_end") == 2, 900);
            Assert.True(player.transform.position.x - start >= 10f);
            // Control must come back within 10 frames of the end. The next save then stores 2 for
            // this fight.
            RunUntil(() => player.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Normal, 10);
            GameManager.Instance.SaveGame("checkpoint", "");
            Assert.Equal(2, GameManager.Instance.DynamicLevelSave.Cutscenes[fight.GetComponent<UUID>().ID]);
        }

        [Fact]
        public void LV3GVisionFlickersThePastWithItsCharactersAndGivesControlBack()
        {
            Boot();
            Character player = CutsceneTests.StartLevel(() => GameManager.Instance.PlayLevel(1), gun: false);
            KeepPlayerStandInsOut(player);
            // The counter's Starts and Ends gate the waits below; it is created before the vision
            // is built.
            var cutscenes = new CutsceneCounter();
            // Centred at x 2 with width 1, the box spans 1.5 to 2.5.
            LV3GCutscene1 vision = Build<LV3GCutscene1>(2f);
            // The androids' skeletons and the animation indices the custom inspector picks from them.
            var civilian = Skeleton("civilian", "pushed", "scared", "scaredLoop", "walk");
            var warrior = Skeleton("warrior", "idle", "pointing", "pointingIdle", "pushing", "walking");
            foreach (string f in new[] { "_civilian1", "_civilian2", "_civilian3" }) Field<Spine.Unity.SkeletonAnimation>(vision, f).skeletonDataAsset = civilian;
            foreach (string f in new[] { "_warrior1", "_warrior2", "_warrior3" }) Field<Spine.Unity.SkeletonAnimation>(vision, f).skeletonDataAsset = warrior;
            string[] indices = { "_civBeingPushedAnimationIndex", "_civBeingScaredAnimationIndex", "_civBeingScaredLoopAnimationIndex", "_civWalkCycleAnimationIndex",
                                 "_warIdleAnimationIndex", "_warPointingAnimationIndex", "_warPointingIdleAnimationIndex", "_warPushingAnimationIndex", "_warWalkingAnimationIndex" };
            // For i below 4 the value is i, otherwise i minus 4. The four civilian indices become
            // 0 to 3 (pushed, scared, scaredLoop, walk). The five warrior indices become 0 to 4
            // (idle, pointing, pointingIdle, pushing, walking), matching the order of each
            // Skeleton call.
            for (int i = 0; i < indices.Length; i++) Set(vision, indices[i], i < 4 ? i : i - 4);
            Set(vision, "_walkTime", 1f);
            Set(vision, "_flickerOldStuffStartDuration", 1f);
            vision.gameObject.SetActive(true);
            // The play position is set after activation but before any frame runs, so the cutscene
            // reads x 2.5 when it starts.
            Field<Transform>(vision, "_playCutscenePosition").position = new Vector3(2.5f, 0f, 0f);
            RunFrames(2);

            // Walking right enters the box; the cutscene must start within 300 frames.
            Walk(() => cutscenes.Starts == 1, 300);
            RunUntil(() => player.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Script, 120);
            // 60 * 20 frames allows up to 20 seconds at 60 frames per second for the whole vision.
            RunUntil(() => cutscenes.Ends == 1, 60 * 20);
            Assert.False(Field<Spine.Unity.SkeletonAnimation>(vision, "_warrior1").GetComponent<MeshRenderer>().enabled);   // the past is gone again
            RunUntil(() => player.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Normal, 10);
            GameManager.Instance.SaveGame("checkpoint", "");
            // The save records the vision as done under its ElementID.
            Assert.True(GameManager.Instance.DynamicLevelSave.InteractiveElementsDictionary[vision.ElementID]);
        }

        [Fact]
        public void LV4BHardLandingTriggerIsArmedAgainByALoadThatDoesNotHoldIt()
        {
            Boot();
            Character player = CutsceneTests.StartLevel(() => GameManager.Instance.PlayLevel(1), gun: false);
            KeepPlayerStandInsOut(player);
            // The box spans x 1.0 to 2.0, so the default walk reaches it.
            LV4BCutscene1 landing = Build<LV4BCutscene1>(1.5f);
            landing.gameObject.SetActive(true);
            RunFrames(2);

            // The walk stops when the landing becomes active; its trigger collider must be off by
            // then.
            Walk(() => landing.Active, 300);
            Assert.False(landing.GetComponent<Collider2D>().enabled);
            // A save made before this element was saved: it loads inactive, so its trigger is armed again.
            GameEvents.LoadGame.Trigger(new LevelSave(), "");
            Assert.False(landing.Active);
            Assert.True(landing.GetComponent<Collider2D>().enabled);
        }

        [Fact]
        public void LV4FLightDropDissolvesTheHumanAndLowersTheAltarToItsEnd()
        {
            Boot();
            Character player = CutsceneTests.StartLevel(() => GameManager.Instance.PlayLevel(1), gun: false);
            KeepPlayerStandInsOut(player);
            // Centred at x 2, the altar's box spans 1.5 to 2.5.
            LV4FCutscene2 altar = Build<LV4FCutscene2>(2f);
            // A single Light2D child becomes the altar's only flare.
            Field<List<UnityEngine.Experimental.Rendering.Universal.Light2D>>(altar, "_flares").Add(Prefabs.Child(altar.gameObject, "Flare").AddComponent<UnityEngine.Experimental.Rendering.Universal.Light2D>());
            altar.Human.skeletonDataAsset = Skeleton("human", "raiseHandsForLight", "raiseHandsForLightIdle");
            Set(altar, "_raiseHandsForLightAnimation", "raiseHandsForLight");
            Set(altar, "_raiseHandsForLightIdleAnimation", "raiseHandsForLightIdle");
            Field<Transform>(altar, "_lightDropEndPosition").position = new Vector3(2f, -1f, 0f);
            // The flare delay and both switch-off timings are 0.5 s each. The linear curve moves
            // the altar evenly from start to end.
            foreach (string f in new[] { "_delayStartFlare", "_altarSwitchOffDelay", "_altarSwitchOffTime" }) Set(altar, f, 0.5f);
            Set(altar, "_altarSwitchOffCurve", AnimationCurve.Linear(0f, 0f, 1f, 1f));
            // The altar top is read before activation so the assertions below follow the same
            // Transform.
            Transform top = Field<Transform>(altar, "_altarTop");
            altar.gameObject.SetActive(true);
            RunFrames(2);

            // The altar's collider turning off marks that the cutscene has fired.
            Walk(() => !altar.GetComponent<Collider2D>().enabled, 300);
            // Up to 600 frames are allowed for the light drop to fall and the human to be
            // deactivated. The human must end on the idle animation and the drop must be hidden.
            RunUntil(() => !altar.Human.gameObject.activeSelf, 600);   // the light drop fell and dissolved the human
            Assert.Equal("raiseHandsForLightIdle", altar.Human.AnimationName);
            Assert.False(Field<Transform>(altar, "_lightDrop").gameObject.activeSelf);
            // The wait ends when the top is within 0.01 of 1 - 6.07 = -5.07. Five more frames
            // follow, then the y must still equal -5.07 to two decimal places.
            RunUntil(() => top.position.y <= 1f - 6.07f + 0.01f, 600);
            RunFrames(5);
            Assert.Equal(1f - 6.07f, top.position.y, 2);
        }

        [Fact]
        public void LV4FLightBulletsAreTakenThenTheAlternativeFireTutorialChargesExplodesAndGivesControlBack()
        {
            Boot();
            Character player = CutsceneTests.StartLevel(() => GameManager.Instance.PlayLevel(1), gun: true);
            // The equipment hand is placed before AddEquipment, so the gun is mounted at that
            // height.
            player.GetComponent<EquipmentAbility>().EquipmentTransform.localPosition = new Vector3(0.3f, 1.2f, 0f);   // the hand, at arm height
            player.AddEquipment();
            DriveGunEquipment gun = (DriveGunEquipment)player.GetEquipment();
            // The companion is initialised before the cutscenes run, since the tutorial drives the
            // gun.
            gun.InitializeCompanion();
            KeepPlayerStandInsOut(player);
            var cutscenes = new CutsceneCounter();
            // The tutorial's object, switched off by cutscene 1's reset, is switched on by the activation trigger Seven crosses first.
            LV4FCutscene4 tutorial = Build<LV4FCutscene4>(2.5f);
            // The camera's object gets a CameraFixedController, and the BoxCollider2D on that
            // object is made a trigger.
            Field<Cinemachine.CinemachineVirtualCamera>(tutorial, "_camera").gameObject.AddComponent<CameraFixedController>().GetComponent<BoxCollider2D>().isTrigger = true;
            foreach (string f in new[] { "_delayFadeToSpawnpoint", "_cameraZoomOutDelay", "_cameraZoomOutTime", "_alternativeFireDelay", "_alternativeFireTime" }) Set(tutorial, f, 0.5f);
            ActivationTrigger activation = Build<ActivationTrigger>(1.5f);
            // The activation mask holds only the playable character's layer bit, so only the
            // player sets it off.
            activation._activationMask = 1 << GameLayersAndTags.L_PLAYABLE_CHARACTER;
            // Every non-public List field of ActivationTrigger gets a new empty list, except names
            // ending in "Delay", which keep their value. This leaves the element lists non-null
            // before one of them is filled.
            foreach (FieldInfo f in typeof(ActivationTrigger).GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
                if (f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>) && !f.Name.EndsWith("Delay"))
                    f.SetValue(activation, System.Activator.CreateInstance(f.FieldType));
            Field<List<GameObject>>(activation, "_gameObjectsToEnable").Add(tutorial.gameObject);
            activation.gameObject.SetActive(true);
            // Cutscene 3 hands out three light bullets on three hotspots (a ripple volume's profile holds the ripple effect).
            LV4FCutscene3 bullets = Build<LV4FCutscene3>(3.5f);
            Field<Transform>(bullets, "_startCutscenePosition").position = new Vector3(10f, 0f, 0f);
            // The ripple volume's profile gets RippleEffect settings before activation.
            Field<UnityEngine.Rendering.PostProcessing.PostProcessVolume>(bullets, "_ppRippleVolume").profile.AddSettings<RippleEffect>();
            var hotspots = new List<LightHotspot>();
            // The three hotspots stand at x 4, 7 and 1, at height 5. Each one is written to its
            // own field, and its collider goes to the matching field with "ContainerCollider"
            // appended.
            foreach (var (field, x) in new[] { ("_lightHotspotC", 4f), ("_lightHotspotR", 7f), ("_lightHotspotL", 1f) })
            {
                LightHotspot hotspot = Hotspot(field, new Vector2(x, 5f));
                Set(bullets, field, hotspot);
                Set(bullets, field + "ContainerCollider", hotspot.GetComponent<Collider2D>());
                hotspots.Add(hotspot);
            }
            bullets.gameObject.SetActive(true);
            RunFrames(2);

            Walk(() => player.transform.position.x > 3.8f, 300);
            // The cutscene has handed out bullets when every hotspot holds exactly one (its
            // maximum) and has its collider on.
            RunUntil(() => hotspots.TrueForAll(h => h.BulletsCount == 1 && h.GetComponent<Collider2D>().enabled), 300);
            Assert.True(tutorial.gameObject.activeSelf);
            // Holding the left button on each hotspot for 70 frames takes its bullet, so the gun
            // ends with 3.
            foreach (LightHotspot h in hotspots) Hold("<Mouse>/leftButton", h.transform.position, 70);
            Assert.Equal(3, gun.GetCurrentBulletCount());
            RunUntil(() => player.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Script, 60);
            // Once Script mode begins, none of the three hotspots may still be active.
            Assert.False(hotspots.Exists(h => h.gameObject.activeSelf));

            // The tutorial: both buttons held charge the alternative fire until it explodes and the bullets fly off.
            RunFrames(60 * 4);
            Assert.Equal(CharacterStatus.CharacterModes.Script, player.CharacterMode.CurrentState);
            // Both buttons are pressed together and held until the alternative fire has used all 3
            // bullets, or for at most 120 frames.
            InputSystem.Press("<Mouse>/leftButton");
            InputSystem.Press("<Mouse>/rightButton");
            RunUntil(() => gun.GetCurrentBulletCount() == 0, 120);
            InputSystem.Release("<Mouse>/leftButton");
            InputSystem.Release("<Mouse>/rightButton");
            // After the cutscene ends, control and a time scale of 1 must both be restored.
            RunUntil(() => cutscenes.Ends == 1, 600);
            Assert.Equal(CharacterStatus.CharacterModes.Normal, player.CharacterMode.CurrentState);
            Assert.Equal(1f, Time.timeScale);
        }

        [Fact]
        public void LV5ECoreEntranceLiftsSevenThroughItsVisionsToTheClosedGround()
        {
            Boot();
            // The agent prefab is registered so the deaths vision's spawner can draw from the
            // pool.
            Prefabs.UsePrefab(PooledTypes.Types.DarkLightAgent, EnemyPrefabs.DarkLightAgent());
            Character player = CutsceneTests.StartLevel(() => GameManager.Instance.PlayLevel(1), gun: true);
            player.AddEquipment();
            KeepPlayerStandInsOut(player);
            var cutscenes = new CutsceneCounter();
            LV5ECutscene1 core = Build<LV5ECutscene1>(1.5f);
            // An empty AttachedElements list is set before activation.
            Set(core, "AttachedElements", new List<ActiveElement>());
            // A constant curve of 1 keeps the ascent speed even; each ascent lasts 1 s.
            Set(core, "_ascentionVelocityCurve", AnimationCurve.Constant(0f, 1f, 1f));
            foreach (string f in new[] { "_firstAscentionTime", "_ascentionAfterGoliathTime", "_ascentionAfterFourTime", "_lastAscentionTime" }) Set(core, f, 1f);
            // Every listed delay and duration, including the misspelled names as the class
            // declares them, is set to 0.3 s.
            foreach (string f in new[] { "_accelerationTime", "_flickerTime", "_goliathProtocolTimelapseDuration", "_goliathTranquilityTimelapseDuration", "_goliathAwakeningTimelaspeDuration",
                                         "_fourCapsuleFallTime", "_fourHologramDelayAfterFall", "_fourTimeAfterHologram", "_fourFiveSizDeathsFlickerTime", "_fourFiveSixDarkLightDelay",
                                         "_lastAscentionFadeOutTime", "_lastAscentionCloseGroundTime" }) Set(core, f, 0.3f);
            // Seven jumps from height 40 to a final height of 42, which the assertion below
            // checks.
            Field<Transform>(core, "_lastAscentionSevenJumpPosition").position = new Vector3(1.5f, 40f, 0f);
            Field<Transform>(core, "_lastAscentionSevenFinalPosition").position = new Vector3(1.5f, 42f, 0f);
            Transform groundL = Field<Transform>(core, "_lastAscentionGroundL");
            // The agent the deaths vision wakes stands spawned under its spawner.
            core.gameObject.SetActive(true);
            RunFrames(2);
            // After startup, one agent is spawned directly from the deaths vision's spawner and
            // kept for the assertion below.
            DarkLightAgentV2 agent = Field<DarkLightSpawnerV2>(core, "_fourFiveSixDarkLightSpawner").SpawnObject().GetComponent<DarkLightAgentV2>();

            Walk(() => cutscenes.Starts == 1, 300);
            // 60 * 30 frames allow up to 30 seconds for the whole core entrance.
            RunUntil(() => cutscenes.Ends == 1, 60 * 30);
            Assert.True(agent.Active);
            // Within one decimal, the left ground must end 6 units to the right of the core at x
            // 1.5, so at about x 7.5.
            Assert.Equal(6f, groundL.position.x - core.transform.position.x, 1);   // the ground closed in
            Assert.True(player.transform.position.y >= 42f);
            RunUntil(() => player.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Normal, 10);
        }

        [Fact]
        public void AnimatorToSpineAppliesAChangeKeyedTogetherWithAnUpdateToggle()
        {
            Boot();
            GameObject go = new GameObject("Android");
            // The object stays inactive while its components are added, so they start only once
            // the skeleton asset is set.
            go.SetActive(false);
            Spine.Unity.SkeletonAnimation skeleton = go.AddComponent<Spine.Unity.SkeletonAnimation>();
            skeleton.skeletonDataAsset = Skeleton("android", "idle", "walk");
            AnimatorToSpine keys = go.AddComponent<AnimatorToSpine>();
            // _maxIndex 1 allows indices 0 and 1, which are idle and walk in the skeleton.
            Set(keys, "_maxIndex", 1);
            go.SetActive(true);
            RunFrames(2);

            // Index and time scale are set first, and UpdateState is set last. One frame later,
            // index 1 has become the walk animation at half speed.
            keys.IndexAnimation = 1;
            keys.TimeScale = 0.5f;
            keys.UpdateState = true;
            RunFrames(1);
            Assert.Equal("walk", skeleton.AnimationName);
            Assert.Equal(0.5f, skeleton.timeScale);
        }

        [Fact]
        public void LV5ETwoVisionEnteredAgainDuringItsDelayDropsTheCapsuleOnce()
        {
            Boot();
            // Centred at x 5, the trigger box spans 4.5 to 5.5.
            LV5ETwoVision vision = Build<LV5ETwoVision>(5f);
            GameObject go = vision.gameObject;
            Set(vision, "_twoCapsule", Prefabs.Child(go, "Capsule").AddComponent<SpriteRenderer>());
            Set(vision, "_twoCapsuleDestination", Prefabs.Child(go, "Destination").transform);
            Set(vision, "_twoHologram", Prefabs.Child(go, "Hologram").transform);
            Set(vision, "_twoHunterAnimator", Prefabs.Child(go, "Hunter").AddComponent<Animator>());
            go.SetActive(true);
            // Counting the impulse manager's generated events before and after the test shows how
            // many impacts the capsule drop produced.
            var impacts = Cinemachine.CinemachineImpulseManager.Instance.m_GeneratedEvents;
            int before = impacts.Count;

            // The walker starts inside the box. It leaves after 30 frames, is out for 2 frames and
            // comes back, so the vision is entered again during its delay.
            GameObject walker = LevelElementTests.Walker(new Vector3(5f, 0f, 0f));
            RunFrames(30);
            walker.transform.position = new Vector3(20f, 0f, 0f);
            RunFrames(2);
            walker.transform.position = new Vector3(5f, 0f, 0f);
            RunFrames(240);
            // Exactly one new impulse event means the capsule fell only once.
            Assert.Equal(1, impacts.Count - before);
        }

        [Fact]
        public void LV5ECoreEntranceV2WaitsForActivationThenRunsItsVisionsAndIsSaved()
        {
            Boot();
            Character player = CutsceneTests.StartLevel(() => GameManager.Instance.PlayLevel(1), gun: true);
            player.AddEquipment();
            ((DriveGunEquipment)player.GetEquipment()).InitializeCompanion();
            KeepPlayerStandInsOut(player);
            var cutscenes = new CutsceneCounter();
            // The core entrance: a solid interactive body Seven touches, then activates between its two marks.
            LV5ECutscene1v2 core = Build<LV5ECutscene1v2>(2f, 2f);
            core.gameObject.layer = GameLayersAndTags.L_INTERACTIVE;
            // With a solid collider on the interactive layer, the player touches the core instead
            // of passing through.
            core.GetComponent<BoxCollider2D>().isTrigger = false;
            Set(core, "AttachedElements", new List<ActiveElement>());
            Field<Transform>(core, "_leftActivatePosition").position = new Vector3(0.5f, 0f, 0f);
            Field<Transform>(core, "_rightActivatePosition").position = new Vector3(3.5f, 0f, 0f);
            Field<Transform>(core, "_sevenAscentionPosition").position = new Vector3(2f, 0f, 0f);
            Field<Transform>(core, "_firstVisionPosition").position = new Vector3(2f, 10f, 0f);
            Field<Transform>(core, "_midVisionsPosition").position = new Vector3(2f, 20f, 0f);
            Field<Transform>(core, "_lastSevenPosition").position = new Vector3(5f, 0f, 0f);
            foreach (string f in new[] { "_visionGoliathCamera", "_visionFourCamera", "_visionSixCamera" })
                Field<Cinemachine.CinemachineVirtualCamera>(core, f).gameObject.AddComponent<BoxCollider2D>().isTrigger = true;
            foreach (string f in new[] { "_firstAscentionCurve", "_midAscentionsCurve", "_enterCoreCurve" }) Set(core, f, AnimationCurve.Linear(0f, 0f, 1f, 1f));
            // Every listed delay, duration and fade time is set to 0.4 s.
            foreach (string f in new[] { "_firstAscentionDelay", "_firstAscentionDuration", "_midAscentionsDuration", "_enterCoreDuration", "_firstVisionDuration",
                                         "_secondVisionDuration", "_thirdVisionDuration", "_fadeWhiteEaseTime", "_fadeWhiteDuration" }) Set(core, f, 0.4f);
            // The CoreAnimator is added before activation so it is watching the cutscene animator
            // from the first frame.
            core.gameObject.AddComponent<CoreAnimator>();
            core.gameObject.SetActive(true);
            RunFrames(2);

            // The cutscene coroutine field is set as soon as the player touches the core. The next
            // 30 frames show that no cutscene starts without the activate key.
            Walk(() => Field<Coroutine>(core, "_cutsceneCoroutine") != null, 300);   // touched: the pulses, waiting
            RunFrames(30);
            Assert.Equal(0, cutscenes.Starts);
            // E is held for 2 frames, and the cutscene must start within 10 frames after that.
            InputSystem.Press("<Keyboard>/e");
            RunFrames(2);
            InputSystem.Release("<Keyboard>/e");
            RunUntil(() => cutscenes.Starts == 1, 10);
            RunUntil(() => cutscenes.Ends == 1, 60 * 15);
            // The player ends at the _lastSevenPosition x of 5, within one decimal.
            Assert.Equal(5f, player.transform.position.x, 1);
            RunUntil(() => player.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Normal, 10);
            GameManager.Instance.SaveGame("checkpoint", "");
            Assert.True(GameManager.Instance.DynamicLevelSave.InteractiveElementsDictionary[core.ElementID]);
        }

        /// <summary>The core entrance's animator controller (an engine asset): the beam state it reaches is tagged BeamVisible.</summary>
        sealed class CoreAnimator : MonoBehaviour
        {
            /// <summary>
            /// When the cutscene sets the ShowBeamCore trigger, the trigger is cleared and BeamCore
            /// is played on the Base Layer. Through reflection, the BeamVisible tag hash is then
            /// written into that layer's state info, and the changed state is stored back in the
            /// animator's m_States dictionary.
            /// </summary>
            void Update()
            {
                Animator a = Field<Animator>(GetComponent<LV5ECutscene1v2>(), "_cutsceneAnimator");
                if (!a.GetTrigger("ShowBeamCore")) return;
                a.ResetTrigger("ShowBeamCore");
                a.Play("BeamCore", a.GetLayerIndex("Base Layer"));
                var states = (System.Collections.IDictionary)typeof(Animator).GetField("m_States", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(a);
                object state = states[a.GetLayerIndex("Base Layer")];
                typeof(AnimatorStateInfo).GetField("m_Tag", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(state, Animator.StringToHash("BeamVisible"));
                states[a.GetLayerIndex("Base Layer")] = state;
            }
        }

        // ------------------------------------------------------------------ builders

        /// <summary>The prefab's blank stand-in colliders (on the player's layer) stay out of the trigger zones.</summary>
        static void KeepPlayerStandInsOut(Character player)
        {
            // Child colliders are searched including inactive ones. Every collider is disabled
            // except those on the player's own object and those tagged as the character weapon.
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
            // The object stays inactive while T is added, so T's startup waits until the caller
            // has set its fields and activated it.
            go.SetActive(false);
            go.transform.position = new Vector3(x, 1f, 0f);
            BoxCollider2D box = go.AddComponent<BoxCollider2D>();
            // The box spans x ± width / 2 and y 0 to 2 around the position at height 1; for
            // example x 1.5 and width 1 give x 1.0 to 2.0.
            box.size = new Vector2(width, 2f);
            box.isTrigger = true;
            go.AddComponent<UUID>();
            T c = go.AddComponent<T>();
            // Each class from T up to MonoBehaviour is visited, each with its own declared fields
            // only. A field gets a Prefabs.Placeholder only if it is both HideInInspector and
            // SerializeField, is a UnityEngine.Object type, and is null by Unity's null check. The
            // object is named after the field without leading underscores, so _camera becomes
            // "camera".
            for (Type t = typeof(T); t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
                    if (f.GetCustomAttribute<HideInInspector>() != null && f.GetCustomAttribute<SerializeField>() != null
                        && typeof(Object).IsAssignableFrom(f.FieldType) && (Object)f.GetValue(c) == null)
                        f.SetValue(c, Prefabs.Placeholder(go, f.Name.TrimStart('_'), f.FieldType));
            // Prefabs.Finish runs only after every field has been filled.
            Prefabs.Finish(go);
            return c;
        }

        /// <summary>A light hotspot of the level scene (a light bullet source, empty and off until a cutscene lights it).</summary>
        static LightHotspot Hotspot(string name, Vector2 position)
        {
            GameObject go = new GameObject(name);
            go.SetActive(false);
            // The light bullet source tag is set while the object is still inactive.
            go.tag = GameLayersAndTags.T_LIGHT_BULLET_SOURCE;
            go.transform.position = position;
            go.AddComponent<UUID>();
            go.AddComponent<BoxCollider2D>().size = new Vector2(1f, 1f);
            LightHotspot hotspot = go.AddComponent<LightHotspot>();
            // A maximum of 1 bullet matches the tutorial test's wait for each hotspot to hold
            // exactly one.
            Set(hotspot, "_maxBulletsCount", 1);
            // Whatever DonutManager the object holds once LightHotspot has been added is used.
            Set(hotspot, "_donutManager", go.GetComponent<DonutManager>());
            Set(hotspot, "AttachedElements", new List<ActiveElement>());
            Prefabs.Finish(go);
            return hotspot;
        }

        /// <summary>A character's skeleton data asset holding the named animations (1 s each).</summary>
        static Spine.Unity.SkeletonDataAsset Skeleton(string name, params string[] animations)
        {
            var asset = ScriptableObject.CreateInstance<Spine.Unity.SkeletonDataAsset>();
            asset.name = name;
            // Each name becomes a 1-second Spine.Animation added to the asset's skeleton data, in
            // the order given.
            foreach (string a in animations) asset.GetSkeletonData(true).Animations.Add(new Spine.Animation(a, 1f));
            return asset;
        }

        static void Walk(Func<bool> until, int frames = 600)
        {
            // D is pressed before RunUntil and released after it. That release happens once the
            // condition holds or the frame budget (600 by default) runs out.
            InputSystem.Press("<Keyboard>/d");
            RunUntil(until, frames);
            InputSystem.Release("<Keyboard>/d");
        }

    }
}
