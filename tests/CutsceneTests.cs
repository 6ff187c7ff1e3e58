/*
 * Plays the drive gun pickup cutscene and the final Free/Destroy choice through the game's real
 * level loop, pressing keyboard and mouse controls and checking positions, equipment, save data,
 * animator floats and the campaign state. Each setup builds its objects inactive, fills their
 * serialized fields by name and activates them only at the end, so the components wake with every
 * setting in place. _cutscenes is replaced right after each setup, and each test reads its Starts
 * and Ends from that fresh instance. In the final room, FinalRoomAnimator polls the shared
 * animator every frame, plays the states the cutscene scripts ask for by trigger and calls back
 * into the cutscene once a hold timer passes 2.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Xunit;
using Object = UnityEngine.Object;
using static Host.MasterScene;
using static SelveRa.EvbeLia.Tests.Prefabs;

namespace SelveRa.EvbeLia.Tests
{
    /// <summary>J27 cutscenes and J28 the final choice and endings, run by the game's own level loop.</summary>
    public class CutsceneTests : GameTest
    {
        /// <summary>
        /// Counts cutscene starts and ends; a new one is made at the end of DriveGunPickup and of
        /// ReachTheChoice, after the setup frames.
        /// </summary>
        CutsceneCounter _cutscenes;

        [Fact]
        public void DriveGunPickupWalksPicksUpArmsWithOneBulletAndIsSaved()
        {
            Character player = StartLevelWithPlayer(gun: true);
            // The walk spot at x = 1 lies inside the pickup's box, which spans x 0.35 to 1.35
            // (centre 0.85, width 1).
            LV0ACutscene_3 cutscene = DriveGunPickup(1f);
            GameObject pickup = cutscene.gameObject;

            // E held for two frames is the Activate input, and exactly one cutscene start must
            // follow it.
            InputSystem.Press("<Keyboard>/e");
            RunFrames(2);
            InputSystem.Release("<Keyboard>/e");
            Assert.Equal(1, _cutscenes.Starts);
            // The player enters Script mode first, then the cutscene has up to 300 frames to end.
            RunUntil(() => player.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Script, 10);
            RunUntil(() => _cutscenes.Ends == 1, 300);
            // Precision 1 rounds both sides to one decimal, so x = 0.96 passes as 1.0 while x =
            // 0.94 fails as 0.9.
            Assert.Equal(1f, player.transform.position.x, 1);
            // The gun sprite lying on the ground is hidden once picked up, and the equipped drive
            // gun holds one bullet.
            Assert.False(pickup.transform.Find("DriveGunSprite").gameObject.activeSelf);
            DriveGunEquipment gun = player.GetComponent<EquipmentAbility>().CurrentEquipment as DriveGunEquipment;
            Assert.NotNull(gun);
            Assert.Equal(1, gun.GetCurrentBulletCount());
            // Control goes back to Normal mode after the cutscene ends.
            RunUntil(() => player.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Normal, 10);

            // After a save, the dynamic level save holds the pickup's element id with the value
            // true.
            GameManager.Instance.SaveGame("checkpoint", "");
            Assert.True(GameManager.Instance.DynamicLevelSave.InteractiveElementsDictionary[cutscene.ElementID]);
        }

        [Fact]
        public void DriveGunPickupKeepsSevenWhenHisWalkLeavesThePickup()
        {
            Character player = StartLevelWithPlayer(gun: true);
            // The spot Seven walks to lies beyond the pickup's box, so the walk ends the contact.
            DriveGunPickup(3f);

            InputSystem.Press("<Keyboard>/e");
            RunFrames(2);
            InputSystem.Release("<Keyboard>/e");
            // The longer walk to x = 3 gets a 400-frame limit instead of 300.
            RunUntil(() => _cutscenes.Ends == 1, 400);
            Assert.Equal(3f, player.transform.position.x, 1);
            // Leaving the box partway through the cutscene does not cancel the pickup: the drive
            // gun is still equipped.
            Assert.True(player.GetComponent<EquipmentAbility>().CurrentEquipment is DriveGunEquipment);
            RunUntil(() => player.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Normal, 10);
        }

        /// <summary>The drive gun lying on the ground, interacted with through the Activate button; Seven walks to x = spotX.</summary>
        LV0ACutscene_3 DriveGunPickup(float spotX)
        {
            // Kept inactive while components are added and fields set, so Awake and OnEnable run
            // only at SetActive(true), with every field in place.
            GameObject pickup = new GameObject("DriveGunPickup");
            pickup.SetActive(false);
            pickup.layer = GameLayersAndTags.L_INTERACTIVE;
            // The 1×2 box centred at (0.85, 1) spans x 0.35 to 1.35 and y 0 to 2.
            pickup.transform.position = new Vector3(0.85f, 1f, 0f);
            pickup.AddComponent<BoxCollider2D>().size = new Vector2(1f, 2f);
            pickup.AddComponent<UUID>();
            LV0ACutscene_3 cutscene = pickup.AddComponent<LV0ACutscene_3>();
            Set(cutscene, "AttachedElements", new List<ActiveElement>());
            // The activation mask holds only the playable character layer.
            Set(cutscene, "_activationMask", (LayerMask)(1 << GameLayersAndTags.L_PLAYABLE_CHARACTER));
            Set(cutscene, "_driveGunSprite", Child(pickup, "DriveGunSprite"));
            // SevenPosition is a child, but its world position is then set to (spotX, 0), whatever
            // the pickup's position.
            Transform spot = Child(pickup, "SevenPosition").transform;
            spot.position = new Vector3(spotX, 0f, 0f);
            Set(cutscene, "_sevenPosition", spot);
            // Both animation times are a short 0.5 s.
            Set(cutscene, "_pickUpDriveGunAnimationTime", 0.5f);
            Set(cutscene, "_pullDriveGunOutAnimationTime", 0.5f);
            pickup.SetActive(true);
            // Two frames let the activated components run their start-up before the counter is
            // made.
            RunFrames(2);
            _cutscenes = new CutsceneCounter();
            return cutscene;
        }


        [Fact]
        public void FreeIsRefusedAfterKillsAndDestroyEndsTheCampaignThroughTheCredits()
        {
            // With one recorded kill, Free must be refused.
            FinalRoom room = ReachTheChoice(kills: 1);

            // Free is refused (a kill): a refusal sentence instead of the freeing hold.
            InputSystem.Press("<Keyboard>/x");
            RunFrames(20);
            InputSystem.Release("<Keyboard>/x");
            // TimerFree stays at 0, so no freeing hold began, and the free sentence shows the
            // first refusal text of the menu texts.
            Assert.Equal(0f, room.Animator.GetFloat("TimerFree"));
            Assert.Equal(UITextsManager.Instance.GetTextMenu(UIIdMenuTexts.FreeSentence[0]), room.FreeSentence.text);
            // Ninety frames pass before Destroy; FinalRoomAnimator hides the sentence one second
            // of game time after ShowFreeSentence.
            RunFrames(90);
            // Holding Destroy chooses ending B: the credits, the destroy sentence, then the campaign is complete.
            InputSystem.Press("<Keyboard>/r");
            // R is held until the credits become active; once TimerDestroy passes 2,
            // FinalRoomAnimator calls SetDestroy and DestroyStartFadeToBlack.
            RunUntil(() => room.Credits.gameObject.activeSelf, 600);
            InputSystem.Release("<Keyboard>/r");
            RunUntil(() => UIManager.Instance.LastSentenceVisible, 1200);
            // The campaign is still not complete while the last sentence shows; completion comes
            // only after the confirm below.
            Assert.False(GameManager.Instance.IsCampaignCompleted());
            // Submit on the selected return button (what the UI input module sends on Confirm).
            EventSystem events = EventSystem.current;
            ExecuteEvents.Execute(events.currentSelectedGameObject, new BaseEventData(events), ExecuteEvents.submitHandler);
            RunUntil(() => GameManager.Instance.IsCampaignCompleted(), 600);
            Assert.True(_cutscenes.Ends >= 1);
        }

        [Fact]
        public void FreeIsHeldToTheFreeingEndingOnAValidCampaignWithoutKills()
        {
            // With no kills, Free is accepted and its hold timer rises within 10 frames.
            FinalRoom room = ReachTheChoice(kills: 0);
            InputSystem.Press("<Keyboard>/x");
            RunUntil(() => room.Animator.GetFloat("TimerFree") > 0f, 10);
            RunUntil(() => room.LightBulletAnimatorPivot.activeSelf, 300);   // the freeing ending (C) has begun
            // The refusal sentence stays empty; its text is passed as the failure message.
            Assert.True(string.IsNullOrEmpty(room.FreeSentence.text), room.FreeSentence.text);
        }

        /// <summary>
        /// A saved campaign at the last level with the given kills; Seven activates the capsule,
        /// walks in and gives her light (release button held) until the Free/Destroy choice.
        /// </summary>
        FinalRoom ReachTheChoice(int kills)
        {
            // A fresh campaign file is set to level LevelFirstScenes.Length, the last level, so
            // Continue starts there.
            Boot();
            FileManagement files = GameManager.Instance.GetComponent<FileManagement>();
            files.CreateCampaignFile();
            files.CampaignSaveData.ActualLevel = Host.MasterScene.LevelFirstScenes.Length;
            // The statistics are read into a local, given the kill count and assigned back as a
            // whole.
            GeneralSave.GameStatistics stats = files.CampaignSaveData.Statistics;
            stats.Kills = kills;
            files.CampaignSaveData.Statistics = stats;
            // The room is built before the level starts, so it is in place when Continue runs.
            FinalRoom room = FinalRoom.Build();
            Character player = StartLevel(() => GameManager.Instance.Continue(), gun: true);
            // The gun is added and its companion initialized here, on top of what the level start
            // gives.
            player.AddEquipment();
            player.GetEquipment().GetComponent<DriveGunEquipment>().InitializeCompanion();
            _cutscenes = new CutsceneCounter();

            // E activates the capsule cutscene, which must report one start.
            InputSystem.Press("<Keyboard>/e");
            RunFrames(2);
            InputSystem.Release("<Keyboard>/e");
            Assert.Equal(1, _cutscenes.Starts);
            // Waits up to 120 frames for the walk into the capsule to reach x ≥ 1.2.
            RunUntil(() => player.transform.position.x >= 1.2f, 120);
            // The right mouse button is held as the release button until the room's TimerNoInput
            // float goes above 0, for at most 1500 frames; that is where the choice is reached.
            InputSystem.Press("<Mouse>/rightButton");
            RunUntil(() => room.Animator.GetFloat("TimerNoInput") > 0f, 1500);
            InputSystem.Release("<Mouse>/rightButton");
            return room;
        }

        // ------------------------------------------------------------------ builders

        /// <summary>Boots, starts level 1 with the player prefab on a floor and waits for control.</summary>
        static Character StartLevelWithPlayer(bool gun = false)
        {
            Boot();
            return StartLevel(() => GameManager.Instance.PlayLevel(1), gun);
        }

        /// <summary>The player prefab (with its eye bone) on a floor; starts the level and waits for control.</summary>
        internal static Character StartLevel(System.Action start, bool gun)
        {
            // For both the ground prefab and the level manager's player instance, an EYE child is
            // made under Skeleton, holding a SkeletonUtilityBone with that bone name.
            foreach (GameObject seven in new[] { Prefabs.UsePlayerPrefabOnGround(), LevelManager.Instance.PlayerInstance })
                Child(seven.transform.Find("Skeleton").gameObject, OverridableBones.EYE).AddComponent<Spine.Unity.SkeletonUtilityBone>().boneName = OverridableBones.EYE;
            if (gun)
            {
                // Tests with a gun also need the drive gun and light bullet prefabs in place
                // before the level plays.
                Prefabs.UseDriveGunPrefab();
                Prefabs.UseLightBulletPrefab();
            }
            return Play(start);
        }

        /// <summary>
        /// The final room of the last level: the capsule (part 1), Seven's sacrifice (part 2) and
        /// the choice, sharing the room's animator, whose controller asset is FinalRoomAnimator.
        /// </summary>
        sealed class FinalRoom
        {
            public Animator Animator;
            public LV5EFinalCutscene Cutscene;
            public TMPro.TextMeshPro FreeSentence;
            public FinalCredits Credits;
            public GameObject LightBulletAnimatorPivot;

            public static FinalRoom Build()
            {
                // Built inactive so every component gets its fields before it wakes; all three
                // cutscene parts share the one Animator added here.
                var room = new FinalRoom();
                GameObject root = new GameObject("FinalRoom");
                root.SetActive(false);
                room.Animator = root.AddComponent<Animator>();
                GameObject capsule = Child(root, "Capsule");
                // The capsule sits at x = -2; both cutscene boxes are 2×2 centred at (0, 1),
                // spanning x -1 to 1 and y 0 to 2.
                capsule.transform.position = new Vector3(-2f, 0f, 0f);
                Spine.Unity.SkeletonAnimation i0b = Child(root, "I0b").AddComponent<Spine.Unity.SkeletonAnimation>();
                GameObject p1 = Child(root, "CutscenePart1");
                p1.transform.position = new Vector3(0f, 1f, 0f);
                p1.AddComponent<BoxCollider2D>().size = new Vector2(2f, 2f);
                LV5EFinalCutscenePart1 part1 = p1.AddComponent<LV5EFinalCutscenePart1>();
                Set(part1, "_animator", room.Animator);
                Set(part1, "_capsule", capsule.transform);
                LV5EFinalCutscenePart2 part2 = Child(root, "CutscenePart2").AddComponent<LV5EFinalCutscenePart2>();
                Set(part2, "_animator", room.Animator);
                Set(part2, "_cutscenePart1", part1);
                Set(part2, "_capsule", capsule.transform);
                Set(part2, "_i0b", i0b);
                GameObject c = Child(root, "FinalCutscene");
                // Only FinalCutscene goes on the interactive layer; part 1 has a box but keeps the
                // default layer.
                c.layer = GameLayersAndTags.L_INTERACTIVE;
                c.transform.position = new Vector3(0f, 1f, 0f);
                c.AddComponent<BoxCollider2D>().size = new Vector2(2f, 2f);
                c.AddComponent<UUID>();
                room.Cutscene = c.AddComponent<LV5EFinalCutscene>();
                Set(room.Cutscene, "AttachedElements", new List<ActiveElement>());
                Set(room.Cutscene, "_animator", room.Animator);
                Set(room.Cutscene, "_cutscenePart1", part1);
                Set(room.Cutscene, "_cutscenePart2", part2);
                Set(room.Cutscene, "_i0b", i0b);
                // The four timings are set to 0.5 s each.
                foreach (string field in new[] { "_desCutsceneDuration", "_desFadeToCutsceneTime", "_conFadeToBlackTime", "_logFadeToBlackTime" })
                    Set(room.Cutscene, field, 0.5f);
                GameObject bullet = Child(root, "FreeLightBullet");
                bullet.AddComponent<BoxCollider2D>();
                Set(room.Cutscene, "_freeLightBulletPhysics", bullet.AddComponent<LightBulletPhysics>());
                // FREE and SUICIDE are the actions behind the Free and Destroy prompts.
                Set(room.Cutscene, "_freeActionButtonImage", ButtonImage(root, "FreeButton", InputStatus.InputActions.FREE));
                Set(room.Cutscene, "_destroyActionButtonImage", ButtonImage(root, "DestroyButton", InputStatus.InputActions.SUICIDE));
                // The helper component gets the room so its Update can reach the animator and the
                // cutscene.
                root.AddComponent<FinalRoomAnimator>().Room = room;
                Finish(root);
                // These three are read back from the cutscene's own fields after Finish(root), not
                // built here.
                room.FreeSentence = Field<TMPro.TextMeshPro>(room.Cutscene, "_freeSentenceText");
                room.Credits = Field<FinalCredits>(room.Cutscene, "_finalCredits");
                // The credits start hidden; the destroy test waits for them to become active.
                room.Credits.gameObject.SetActive(false);
                room.LightBulletAnimatorPivot = Field<GameObject>(room.Cutscene, "_lightBulletAnimatorPivot");
                // The capsule layer starts in CapsuleOpen before the room is activated.
                room.Animator.Play("CapsuleOpen", room.Animator.GetLayerIndex("Capsule"));
                root.SetActive(true);
                return room;
            }
        }

        /// <summary>
        /// The final room's animator controller (an engine asset): its transitions on the
        /// triggers and hold timers the scripts set, and the animation events it calls.
        /// </summary>
        /// <summary>A prompt glyph with the images, sprites and texts its inspector assigns.</summary>
        static ActionButtonImage ButtonImage(GameObject parent, string name, InputStatus.InputActions action)
        {
            // Each private instance field of ActionButtonImage whose type is a Component and that
            // carries HideInInspector gets a new child named after the field, holding a component
            // of the field's type; public fields and fields of other types are left alone.
            GameObject go = Child(parent, name);
            ActionButtonImage button = go.AddComponent<ActionButtonImage>();
            button.Action = action;
            foreach (FieldInfo f in typeof(ActionButtonImage).GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
                if (typeof(Component).IsAssignableFrom(f.FieldType) && f.GetCustomAttribute<HideInInspector>() != null)
                    f.SetValue(button, Child(go, f.Name).AddComponent(f.FieldType));
            return button;
        }

        /// <summary>
        /// Each frame it consumes the triggers the cutscene scripts set on the shared animator and
        /// plays the matching states, and it calls the cutscene back when a hold timer passes 2.
        /// </summary>
        sealed class FinalRoomAnimator : MonoBehaviour
        {
            public FinalRoom Room;
            /// <summary>
            /// Seconds left before the free sentence is hidden, set to 1 by ShowFreeSentence.
            /// </summary>
            float _sentence;

            void Update()
            {
                Animator a = Room.Animator;
                LV5EFinalCutscene c = Room.Cutscene;
                if (Take(a, "CloseCapsule")) a.Play("CapsuleClosedWithSeven", a.GetLayerIndex("Capsule"));
                if (Take(a, "BulletFromSeven")) a.Play("BulletIdle1", a.GetLayerIndex("Bullet"));
                if (Take(a, "RotateCore")) a.Play("Finish", a.GetLayerIndex("Core"));
                // BulletToInjector also wakes I0b for part 2 before the bullet layer finishes.
                if (Take(a, "BulletToInjector")) { c.WakeUpI0bPart2(); a.Play("Finish", a.GetLayerIndex("Bullet")); }
                // Example: at 0.016 s per frame the count drops below 0 on the 63rd frame after
                // ShowFreeSentence, and FreeSentenceNotVisible is called once; the > 0 check
                // blocks any later call.
                if (Take(a, "ShowFreeSentence")) _sentence = 1f;
                else if (_sentence > 0f && (_sentence -= Time.deltaTime) <= 0f) c.FreeSentenceNotVisible();
                // These checks run on every frame the float stays above 2, not just once.
                if (a.GetFloat("TimerFree") > 2f) c.SetFree();
                if (a.GetFloat("TimerDestroy") > 2f) { c.SetDestroy(); c.DestroyStartFadeToBlack(); }
            }

            /// <summary>
            /// Reads a trigger and resets it, so each trigger that is set is handled in only one
            /// Update.
            /// </summary>
            static bool Take(Animator a, string trigger)
            {
                if (!a.GetTrigger(trigger)) return false;
                a.ResetTrigger(trigger);
                return true;
            }
        }
    }
}
