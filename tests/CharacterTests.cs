/*
 * Drives the player prefab and hand-built characters with keyboard presses and frame steps,
 * checking action states, positions and velocities for running, jumping, slopes, ledges, override
 * zones, landing sounds, a drone, a long jump, hiding and melee. PlayerTest supplies the builders:
 * StartPlayer boots and plays the level on a floor of colliders, Body assembles an inactive
 * character that Finish completes and activates, and Zone, Area and Slope add the triggers and
 * ground the abilities react to. A key stays pressed until it is released, so the order of Press,
 * RunFrames and Release decides what each ability sees. Heard listens from construction to
 * Dispose, so it is held with using.
 */
using System.Collections.Generic;
using MoreMountains.Tools;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using Action = SelveRa.EvbeLia.CharacterStatus.CharacterActionStates;
using Mode = SelveRa.EvbeLia.CharacterStatus.CharacterModes;

namespace SelveRa.EvbeLia.Tests
{
    /// <summary>
    /// J15 locomotion, J16 hide, J17 melee: the player prefab, spawned by the game's own level
    /// start on ground made of colliders, driven by keys on the stand-in keyboard
    /// (VesperInputActions "Player" map).
    /// </summary>
    public class CharacterTests : PlayerTest
    {
        // ------------------------------------------------------------------ J15

        [Fact]
        public void PlayerRunsRightJumpsAndLandsFurtherRight()
        {
            Character player = StartPlayer();
            // Right after Play, with no key down, the player is Idle.
            Assert.Equal(Action.Idle, player.CharacterActionState.CurrentState);

            InputSystem.Press("<Keyboard>/d");
            // Thirty frames of d take the player into Running and more than 0.3 units to the
            // right.
            RunFrames(30);
            Assert.Equal(Action.Running, player.CharacterActionState.CurrentState);
            float startX = X(player);
            Assert.True(startX > 0.3f, "x = " + startX);

            InputSystem.Press("<Keyboard>/space");
            // Space stays held through the 30-frame scan of the apex, so the apex above 0.8 is
            // that of a full jump.
            RunFrames(6);
            Assert.Equal(Action.Jumping, player.CharacterActionState.CurrentState);
            float top = 0f;
            // The highest y is sampled every frame, since a single reading could miss the top.
            for (int i = 0; i < 30; i++) { RunFrames(1); top = Mathf.Max(top, Y(player)); }
            InputSystem.Release("<Keyboard>/space");
            Assert.True(top > 0.8f, "apex " + top);

            RunUntil(() => Physics(player).CollisionInformation.Below, 60);
            // d is still held, so five frames after touching the ground the state is back to
            // Running, y sits on the floor top at 0, and the jump has carried him at least 0.8
            // units further right.
            RunFrames(5);
            Assert.Equal(Action.Running, player.CharacterActionState.CurrentState);
            Assert.Equal(0f, Y(player), 2);
            Assert.True(X(player) > startX + 0.8f, "x = " + X(player));
        }

        // ------------------------------------------------------------------ rules J15 rests on

        [Fact]
        public void SlowDownWalksAtHalfSpeedAndLettingGoBringsThePlayerToRest()
        {
            Character player = StartPlayer();
            // Left shift held with a gives Walking instead of Running; IsFlip is -1 while facing
            // left.
            InputSystem.Press("<Keyboard>/leftShift");
            InputSystem.Press("<Keyboard>/a");
            RunFrames(20);
            Assert.Equal(Action.Walking, player.CharacterActionState.CurrentState);
            Assert.True(X(player) < -0.1f, "x = " + X(player));
            Assert.Equal(-1, player.IsFlip());

            InputSystem.Release("<Keyboard>/a");
            RunFrames(60);
            // Sixty frames with no direction must bring the horizontal velocity exactly to 0, not
            // just close to it.
            Assert.Equal(0f, Physics(player).Velocity.x);
            Assert.Equal(Action.Idle, player.CharacterActionState.CurrentState);
        }

        [Fact]
        public void SlopesUpToThirtyDegreesAreClimbedSteeperOnesStopThePlayerAndSlideHimDown()
        {
            Character player = StartPlayer();
            // The 20-degree ramp starts at x 1 and rises to about 1.46 at x 5. The -45-degree ramp
            // has its vertical side at x -4.2, 3 high, and its face slopes down to the ground at x
            // -1.2, so walking left from the origin meets the face at x -1.2.
            Slope(new Vector2(1f, 0f), 20f, 4f);
            Slope(new Vector2(-4.2f, 0f), -45f, 3f);

            InputSystem.Press("<Keyboard>/d");
            RunFrames(180);
            Assert.Equal(Action.Running, player.CharacterActionState.CurrentState);
            // After 180 frames of running right the player is well up the 20-degree ramp, above y
            // 0.4.
            Assert.True(Y(player) > 0.4f, "at " + player.transform.position);
            InputSystem.Release("<Keyboard>/d");

            // Back to the start, then left against the 45° slope: stopped at its foot.
            player.transform.position = Vector3.zero;
            RunFrames(60);
            InputSystem.Press("<Keyboard>/a");
            RunFrames(120);
            // Right of -1.3 and below y 0.3 means he stayed at the face's foot at x -1.2 and did
            // not climb it.
            Assert.True(X(player) > -1.3f && Y(player) < 0.3f, "at " + player.transform.position);

            // Put on the steep face, he slides down it instead of standing.
            InputSystem.Release("<Keyboard>/a");
            // At x -3 the face is at y 1.8 (1.8 units from its foot at -1.2), so the player starts
            // 0.6 above the steep part and lands on it.
            player.transform.position = new Vector3(-3f, 2.4f, 0f);
            bool slid = false;
            // Sliding is sampled every frame, since the state may last only briefly.
            for (int i = 0; i < 60; i++) { RunFrames(1); slid |= player.CharacterActionState.CurrentState == Action.Sliding; }
            Assert.True(slid);
            // Ending right of -2.5 shows he moved down the face toward its foot.
            Assert.True(X(player) > -2.5f, "x = " + X(player));
        }

        [Fact]
        public void CoyoteTimeLetsThePlayerJumpJustAfterRunningOffALedgeButNotLater()
        {
            // Each call resets the engine and builds its own level, so the two attempts share
            // nothing: 3 frames after the edge still jumps, 15 no longer does.
            Assert.True(JumpAfterRunningOffALedge(3), "a jump 3 frames after the ledge");
            Assert.False(JumpAfterRunningOffALedge(15), "a jump 15 frames after the ledge");
        }

        [Fact]
        public void LettingGoOfJumpEarlyCutsTheJumpAndAJumpWaitsTheTimeBetweenJumpsAfterLanding()
        {
            Character player = StartPlayer();
            RunFrames(30);   // the time between jumps since the level start
            InputSystem.Press("<Keyboard>/space");
            // Space is released after 3 frames, which cuts the jump; its apex stays under 0.6,
            // against above 0.8 for a held jump.
            RunFrames(3);
            InputSystem.Release("<Keyboard>/space");
            float top = 0f;
            for (int i = 0; i < 30; i++) { RunFrames(1); top = Mathf.Max(top, Y(player)); }
            Assert.True(top < 0.6f, "short jump apex " + top);

            RunUntil(() => Physics(player).CollisionInformation.Below, 60);
            InputSystem.Press("<Keyboard>/space");   // held from the landing on
            RunFrames(20);
            // Twenty frames after landing with space held he is still on the ground, since the
            // time between jumps has not passed.
            Assert.Equal(0f, Y(player), 3);
            // The key is still held, so the jump starts without a new press once the wait is over.
            RunUntil(() => player.CharacterActionState.CurrentState == Action.Jumping, 30);
            top = 0f;
            for (int i = 0; i < 40; i++) { RunFrames(1); top = Mathf.Max(top, Y(player)); }
            Assert.True(top > 0.8f, "held jump apex " + top);
        }

        [Fact]
        public void AFallOfMoreThanThreeSecondsHoldsThePlayerStillUntilTheHardLandingEnds()
        {
            Character player = StartPlayer();
            // Seventy units up gives a fall longer than the three seconds in the test's name.
            player.transform.position = new Vector3(0f, 70f, 0f);
            RunUntil(() => player.CharacterActionState.CurrentState == Action.Falling, 10);
            RunUntil(() => Physics(player).CollisionInformation.Below, 400);
            InputSystem.Press("<Keyboard>/d");
            RunFrames(30);
            // Right after landing, 30 frames of d leave the state Falling and x still at 0: the
            // hard landing holds him in place.
            Assert.Equal(Action.Falling, player.CharacterActionState.CurrentState);
            Assert.Equal(0f, X(player), 3);
            // Only when the hard landing ends does the held d start a run.
            RunUntil(() => player.CharacterActionState.CurrentState == Action.Running, 60);
        }

        [Fact]
        public void PlayerGrabsALedgeWhileFallingAndClimbsOntoIt()
        {
            Character player = StartPlayer();
            // The wall spans x 0.6 to 2.6 with its top at y 2.5; the grabbable tag is what lets
            // its ledge be caught.
            GameObject wall = Prefabs.Ground(new Vector2(1.6f, 1.25f), new Vector2(2f, 2.5f));
            wall.tag = GameLayersAndTags.T_GRABBABLE;

            InputSystem.Press("<Keyboard>/space");
            // Space is held from the start, so the jump rises beside the wall and the hang is
            // caught on the way down, within 90 frames.
            RunUntil(() => player.CharacterActionState.CurrentState == Action.LedgeHanging, 90);
            InputSystem.Release("<Keyboard>/space");
            RunFrames(20);
            Assert.Equal(Action.LedgeHanging, player.CharacterActionState.CurrentState);
            // While hanging, the top of the player's collider is level with the wall's top at 2.5.
            Assert.Equal(2.5f, Physics(player).GetComponent<BoxCollider2D>().bounds.max.y, 2);

            // Holding w while hanging starts the climb.
            InputSystem.Press("<Keyboard>/w");
            RunUntil(() => player.CharacterActionState.CurrentState == Action.LedgeClimbing, 30);
            InputSystem.Release("<Keyboard>/w");
            // The climb may take up to 180 frames before Idle; ten more frames check that he stays
            // Idle.
            RunUntil(() => player.CharacterActionState.CurrentState == Action.Idle, 180);
            RunFrames(10);
            Assert.Equal(Action.Idle, player.CharacterActionState.CurrentState);
            // After the climb he stands on the wall's top at y 2.5, past its left side at x 0.6.
            Assert.Equal(2.5f, Y(player), 1);
            Assert.True(X(player) > 0.6f, "x = " + X(player));
        }

        [Fact]
        public void OverrideZonesForbidJumpingAndForceWalking()
        {
            Character player = StartPlayer();
            // The no-jump zone spans x -1 to 1 around the start; the force-walk zone spans x 4 to
            // 8.
            GameObject noJump = Zone(new Vector2(0f, 1f), new Vector2(2f, 2f), GameLayersAndTags.T_CHARACTER_OVERRIDE_TRIGGER);
            noJump.AddComponent<CharacterOverrideTrigger>().ForceNoJump = true;
            Zone(new Vector2(6f, 1f), new Vector2(4f, 2f), GameLayersAndTags.T_FORCE_WALK);
            // Forty frames let the player settle and the time between jumps pass, so only the zone
            // can stop the first jump.
            RunFrames(40);

            InputSystem.Press("<Keyboard>/space");
            RunFrames(20);
            InputSystem.Release("<Keyboard>/space");
            // Twenty frames of space inside the no-jump zone leave him on the ground.
            Assert.True(Y(player) < 0.01f, "y = " + Y(player));

            // Out of the zone the same key jumps; into the force-walk zone a run becomes a walk.
            player.transform.position = new Vector3(3f, 0f, 0f);
            RunFrames(40);
            InputSystem.Press("<Keyboard>/space");
            RunFrames(10);
            InputSystem.Release("<Keyboard>/space");
            // At x 3, outside both zones, ten frames of space lift him above 0.2.
            Assert.True(Y(player) > 0.2f, "y = " + Y(player));
            RunUntil(() => Physics(player).CollisionInformation.Below, 90);
            InputSystem.Press("<Keyboard>/d");
            RunFrames(150);
            // Past x 4.2 he is inside the force-walk zone, where the held d gives Walking and not
            // Running.
            Assert.True(X(player) > 4.2f, "x = " + X(player));
            Assert.Equal(Action.Walking, player.CharacterActionState.CurrentState);
        }

        [Fact]
        public void ACurveWalkZoneSetsTheSpeedByTheCurveOverItsAnimation()
        {
            Character player = StartPlayer();
            // The zone spans x 0 to 6, so the player stands in it from the start.
            GameObject zone = Zone(new Vector2(3f, 1f), new Vector2(6f, 2f), GameLayersAndTags.T_CHARACTER_OVERRIDE_TRIGGER);
            CharacterOverrideTrigger sneak = zone.AddComponent<CharacterOverrideTrigger>();
            sneak.CurveWalk = true;
            sneak.CurveBasedWalkSpeed = 2f;
            // The speed factor goes 0.2, up to 1 halfway, back to 0.2 over the animation, and the
            // start curve is the same curve.
            sneak.CurveBasedWalkCurve = new AnimationCurve(new Keyframe(0f, 0.2f), new Keyframe(0.5f, 1f), new Keyframe(1f, 0.2f));
            sneak.CurveBasedWalkStartCurve = sneak.CurveBasedWalkCurve;
            sneak.CurveBasedWalkAnimation = Clip(FMODEventsAndParameters.SE_M_SNEAKY_WALK);
            sneak.CurveBasedWalkIdleAnimation = Clip(FMODEventsAndParameters.SE_M_SNEAKY_WALK_IDLE);
            RunFrames(5);

            InputSystem.Press("<Keyboard>/d");
            float fastest = 0f, slowest = float.MaxValue;
            for (int i = 0; i < 120; i++)
            {
                RunFrames(1);
                // The first 30 frames are skipped, so the start of the walk does not count as its
                // slowest moment.
                if (i < 30) continue;
                fastest = Mathf.Max(fastest, Physics(player).Velocity.x);
                slowest = Mathf.Min(slowest, Physics(player).Velocity.x);
            }
            Assert.Equal(Action.Walking, player.CharacterActionState.CurrentState);
            Assert.True(fastest > 0.7f && fastest <= 1f, "fastest " + fastest);   // half the zone's speed at the curve's top
            // The slowest speed under 0.3 shows that the speed follows the curve's low ends and
            // does not stay fixed.
            Assert.True(slowest < 0.3f, "slowest " + slowest);
            Assert.True(X(player) > 0.5f, "x = " + X(player));
        }

        [Fact]
        public void LandingOnMetalGroundPlaysTheMetalLandingSound()
        {
            Boot();
            GameObject prefab = Prefabs.UsePlayerPrefabOnGround();
            // Set is given member names as strings, so each string must match the component's
            // member name exactly.
            Host.MasterScene.Set(prefab.GetComponent<MainCharacterAnimationControllerV2>(), "_landNoGun", Clip(FMODEventsAndParameters.SE_M_NOGUN_LANDING));
            MainCharacterSFXController sfx = prefab.GetComponent<MainCharacterSFXController>();
            // The two landing events get distinct paths, so Playing can tell which one was
            // started.
            sfx._landGround = "event:/land/ground";
            sfx._landMetal = "event:/land/metal";
            // The metal zone spans x 3 to 7 and reacts only to the playable character layer; the
            // player is moved to x 5, inside it, before jumping.
            GameObject metal = Zone(new Vector2(5f, 1f), new Vector2(4f, 2f), "Untagged");
            GroundChangeTrigger trigger = metal.AddComponent<GroundChangeTrigger>();
            Host.MasterScene.Set(trigger, "_newTipe", GroundChangeTrigger.GroundType.Metal);
            Host.MasterScene.Set(trigger, "_collisionMask", (LayerMask)(1 << GameLayersAndTags.L_PLAYABLE_CHARACTER));
            Character player = Play();
            player.transform.position = new Vector3(5f, 0f, 0f);
            RunFrames(40);

            InputSystem.Press("<Keyboard>/space");
            RunFrames(5);
            InputSystem.Release("<Keyboard>/space");
            RunUntil(() => Playing("event:/land/metal"), 120);
            // The ground landing event must not be playing, so only the metal one came with this
            // landing.
            Assert.False(Playing("event:/land/ground"));
        }

        /// <summary>
        /// Scans every instance created through the FMOD runtime manager for one whose event path
        /// matches and whose playback state is PLAYING; an instance whose FMOD calls fail does not
        /// match.
        /// </summary>
        static bool Playing(string path) => FMODUnity.RuntimeManager.CreatedInstances.Exists(i =>
            i.getDescription(out var d) == FMOD.RESULT.OK && d.getPath(out string p) == FMOD.RESULT.OK && p == path
            && i.getPlaybackState(out var state) == FMOD.RESULT.OK && state == FMOD.Studio.PLAYBACK_STATE.PLAYING);

        [Fact]
        public void AKeyboardDrivenDroneFliesWhereTheKeysPointAndBouncesOffAWall()
        {
            Boot();
            Prefabs.UsePlayerPrefabOnGround();
            Prefabs.Ground(new Vector2(-6f, 5f), new Vector2(1f, 6f));   // a wall right of the drone
            // A flying body with keyboard input, so the drone is moved by the same keys as the
            // player.
            GameObject body = Body("Drone", new Vector2(-10f, 4f), GameLayersAndTags.L_CONTROLLED_CHARACTER, CharacterStatus.CharacterTypes.Drone, InputStatus.InputType.Keyboard, true);
            // The fly speed of 3 sets how fast the keys move the drone.
            Host.MasterScene.Set(body.AddComponent<FlyAbility>(), "_flySpeed", 3f);
            Character drone = Finish(body);
            Play();
            Assert.Equal(Mode.Normal, drone.CharacterMode.CurrentState);

            InputSystem.Press("<Keyboard>/w");
            RunFrames(30);
            Assert.Equal(Action.Flying, drone.CharacterActionState.CurrentState);
            // Thirty frames of w lift it from y 4 to above 5, in the Flying state.
            Assert.True(Y(drone) > 5f, "y = " + Y(drone));
            InputSystem.Release("<Keyboard>/w");
            RunFrames(40);
            // Forty frames after w is released it is Idle again.
            Assert.Equal(Action.Idle, drone.CharacterActionState.CurrentState);

            InputSystem.Press("<Keyboard>/d");
            bool bounced = false;
            for (int i = 0; i < 90; i++)
            {
                RunFrames(1);
                // A bounce counts when the collision flag is set and the x velocity has turned
                // negative, away from the wall.
                bounced |= Physics(drone).CollisionInformation.Bounced && Physics(drone).Velocity.x < 0f;
                // The wall's left side is at x -6.5 and the drone's box is 0.8 wide, so its center
                // must stay left of -6.89 on every frame: it never enters the wall.
                Assert.True(X(drone) < -6.5f - 0.39f, "x = " + X(drone));
            }
            Assert.True(bounced);
        }

        [Fact]
        public void ALongJumpLeapsAFixedVectorTheWayTheCharacterFaces()
        {
            Boot();
            Prefabs.UsePlayerPrefab();
            // A floor from x -60 to 20 leaves room for the leftward leap.
            Prefabs.Ground(new Vector2(-20f, -0.5f), new Vector2(80f, 1f));
            // The abilities are added while the body is inactive, so they are in place when Finish
            // wakes it.
            GameObject body = Body("Hunter", new Vector2(-10f, 0f), GameLayersAndTags.L_CONTROLLED_CHARACTER, CharacterStatus.CharacterTypes.Hunter, InputStatus.InputType.Keyboard, false);
            body.AddComponent<WalkAbility>();
            body.AddComponent<GravityAbility>();
            body.AddComponent<LongJumpAbility>();
            Character hunter = Finish(body);
            Play();
            RunFrames(30);   // the time between jumps since the level start

            InputSystem.Press("<Keyboard>/a");
            RunFrames(10);
            // A short press of a turns the hunter to face left, so the leap goes left.
            InputSystem.Release("<Keyboard>/a");
            float startX = X(hunter);
            InputSystem.Press("<Keyboard>/space");
            RunFrames(3);
            InputSystem.Release("<Keyboard>/space");
            Assert.Equal(Action.Jumping, hunter.CharacterActionState.CurrentState);
            // The leap's x velocity is the fixed -20, checked to one decimal, in the direction he
            // faces.
            Assert.Equal(-20f, Physics(hunter).Velocity.x, 1);
            RunUntil(() => Physics(hunter).CollisionInformation.Below, 120);
            // He lands more than 10 units left of where the leap started.
            Assert.True(X(hunter) < startX - 10f, "x = " + X(hunter));
        }

        // ------------------------------------------------------------------ J16

        [Fact]
        public void HidingInADarkZoneSetsTheHiddenTagUntilTheKeyIsLetGo()
        {
            // using stops the listener at the test's end, so later tests' events are not recorded.
            using var heard = new Heard<GameEvents.CharacterHideStatusChange>();
            Character player = StartPlayer();
            // The dark area covers the player's start, x -2 to 2 and y -0.5 to 2.5, and is a solid
            // collider, not a trigger.
            Area(new Vector2(0f, 1f), new Vector2(4f, 3f), GameLayersAndTags.L_DARK_ZONE);
            RunFrames(5);
            // Standing in the dark raises CharacterHideStatusChange with CanHide set, before any
            // key is pressed.
            Assert.Contains(heard.Events, e => e.CanHide);

            InputSystem.Press("<Keyboard>/c");
            RunFrames(5);
            Assert.True(player.GetComponent<HideAbility>().Hidden);
            Assert.Equal(Action.Hiding, player.CharacterActionState.CurrentState);
            // Holding c in the dark hides him: the Hidden flag, the Hiding state and the hidden
            // tag all switch on together.
            Assert.Equal(GameLayersAndTags.T_PLAYER_HIDDEN, player.tag);

            InputSystem.Release("<Keyboard>/c");
            RunFrames(3);
            Assert.False(player.GetComponent<HideAbility>().Hidden);
            Assert.Equal(GameLayersAndTags.T_PLAYER, player.tag);
            // Letting go of c restores the player tag and Idle within three frames.
            Assert.Equal(Action.Idle, player.CharacterActionState.CurrentState);
        }

        [Fact]
        public void HidingOutOfTheDarkUnderALightOrSeenOnCameraKeepsThePlayerTag()
        {
            using var light = new Heard<GameEvents.SevenUnderLight>();
            Character player = StartPlayer();
            InputSystem.Press("<Keyboard>/c");
            RunFrames(5);
            Assert.True(player.GetComponent<HideAbility>().Hidden);
            Assert.Equal(GameLayersAndTags.T_PLAYER, player.tag);   // no dark zone

            Area(new Vector2(0f, 1f), new Vector2(4f, 3f), GameLayersAndTags.L_DARK_ZONE);
            RunFrames(5);
            // The dark zone added under him makes the same hiding switch to the hidden tag.
            Assert.Equal(GameLayersAndTags.T_PLAYER_HIDDEN, player.tag);

            // The light area, x -1 to 1, overlaps the dark one around the player, so he stands
            // under both.
            GameObject lamp = Area(new Vector2(0f, 1f), new Vector2(2f, 3f), GameLayersAndTags.L_LIGHT_ZONE);
            RunFrames(5);
            Assert.Contains(light.Events, e => e.IsUnderLight);
            Assert.Equal(GameLayersAndTags.T_PLAYER, player.tag);
            lamp.transform.position = new Vector3(10f, 1f, 0f);   // the light moves off
            RunFrames(5);
            Assert.Contains(light.Events, e => !e.IsUnderLight);
            Assert.Equal(GameLayersAndTags.T_PLAYER_HIDDEN, player.tag);

            // An observation of the player's CharacterID with true sets the player tag on the next
            // frame; within three more frames the hidden tag is back.
            GameEvents.CharacterObservationEvent.Trigger("sentinel", player.CharacterID, true, null);
            RunFrames(1);
            Assert.Equal(GameLayersAndTags.T_PLAYER, player.tag);
            RunFrames(3);
            Assert.Equal(GameLayersAndTags.T_PLAYER_HIDDEN, player.tag);
        }

        // ------------------------------------------------------------------ J17

        [Fact]
        public void MeleeKillsAnEnemyInReachAndCountsTheKill()
        {
            using var deaths = new Heard<GameEvents.CharacterDeathEvent>();
            Boot();
            Prefabs.UsePlayerPrefabOnGround();
            // The near enemy at x 1.2 is within melee reach; the far one at x 3 is not.
            Character near = Enemy(new Vector2(1.2f, 0f));
            Character far = Enemy(new Vector2(3f, 0f));
            Character player = Play();
            Assert.Equal(Mode.Normal, near.CharacterMode.CurrentState);
            // Kills is read before the attack, so the check is relative to what the level had
            // already counted.
            int kills = LevelManager.Instance.TempStats.Kills;

            InputSystem.Press("<Keyboard>/f");
            RunFrames(2);
            InputSystem.Release("<Keyboard>/f");
            // The melee collider is on while the attack runs; 30 frames later it is off and the
            // player is Idle.
            Assert.True(player.GetComponent<MeleeAbility>().MeleeCollider.enabled);
            RunFrames(30);

            Assert.Equal(Mode.Dead, near.CharacterMode.CurrentState);
            Assert.Equal(DieAbility.DeathType.Melee, near.GetComponent<DieAbility>().LastDeathType);
            // The death event carries the victim's CharacterID.
            Assert.Contains(deaths.Events, e => e.CharacterUUID == near.CharacterID);
            Assert.Equal(kills + 1, LevelManager.Instance.TempStats.Kills);
            Assert.Equal(Mode.Normal, far.CharacterMode.CurrentState);
            Assert.False(player.GetComponent<MeleeAbility>().MeleeCollider.enabled);
            Assert.Equal(Action.Idle, player.CharacterActionState.CurrentState);
        }

        [Fact]
        public void AnEnemyWeaponKillsThePlayerWithoutCountingAKill()
        {
            Boot();
            Prefabs.UsePlayerPrefabOnGround();
            Character enemy = Enemy(new Vector2(1.2f, 0f));
            Character player = Play();
            int kills = LevelManager.Instance.TempStats.Kills;
            // Enemy leaves this weapon off; turning it on puts its box, offset 0.8 to the left of
            // the enemy at 1.2, at x 0.4 over the player.
            BoxCollider2D weapon = enemy.transform.Find("Weapon").GetComponent<BoxCollider2D>();
            weapon.enabled = true;
            RunFrames(10);
            Assert.Equal(Mode.Dead, player.CharacterMode.CurrentState);
            Assert.Equal(DieAbility.DeathType.Melee, player.GetComponent<DieAbility>().LastDeathType);
            // A player death by an enemy weapon leaves Kills unchanged.
            Assert.Equal(kills, LevelManager.Instance.TempStats.Kills);
        }
    }

    /// <summary>Shared builders: the level with the player prefab on ground made of colliders, zones, a minimal enemy.</summary>
    public abstract class PlayerTest : GameTest
    {

        /// <summary>Boots, lets the level spawn the player prefab on a floor of colliders, and waits until he stands in Normal mode.</summary>
        protected Character StartPlayer()
        {
            Boot();
            Prefabs.UsePlayerPrefabOnGround();
            return Play();
        }

        /// <summary>
        /// Returns whether a jump pressed a given number of frames after the player starts to fall
        /// off a floor edge at x 0 is taken. It resets the engine first, so one test can call it
        /// more than once.
        /// </summary>
        protected bool JumpAfterRunningOffALedge(int framesAfter)
        {
            EngineLoop.Reset();
            Boot();
            Prefabs.UsePlayerPrefab();
            Prefabs.Ground(new Vector2(-5f, -0.5f), new Vector2(10f, 1f));   // ends at x = 0
            Character player = Play();
            player.transform.position = new Vector3(-1f, 0f, 0f);
            InputSystem.Press("<Keyboard>/d");
            // Running right from x -1 reaches the edge; the Falling state marks the moment the
            // floor ends.
            RunUntil(() => player.CharacterActionState.CurrentState == Action.Falling, 120);
            RunFrames(framesAfter);
            InputSystem.Press("<Keyboard>/space");
            RunFrames(2);
            // Both the Jumping state and an upward velocity are required, so a state change
            // without lift does not count.
            bool jumped = player.CharacterActionState.CurrentState == Action.Jumping && Physics(player).Velocity.y > 0f;
            InputSystem.Release("<Keyboard>/space");
            InputSystem.Release("<Keyboard>/d");
            return jumped;
        }

        /// <summary>A ramp of ground rising (angle > 0) or falling from foot over width.</summary>
        protected static GameObject Slope(Vector2 foot, float angle, float width)
        {
            var go = new GameObject("Slope") { layer = GameLayersAndTags.L_GROUND, isStatic = true };
            go.transform.position = foot;
            // The height is width times the tangent of the angle: 4 units at 20 degrees give about
            // 1.46, 3 units at 45 give 3.
            float h = width * Mathf.Tan(Mathf.Abs(angle) * Mathf.Deg2Rad);
            // A rising ramp has its high corner at the far end, a falling one at the foot, so a
            // negative angle puts the vertical side at the foot's x.
            go.AddComponent<PolygonCollider2D>().points = angle > 0
                ? new[] { Vector2.zero, new Vector2(width, 0f), new Vector2(width, h) }
                : new[] { Vector2.zero, new Vector2(width, 0f), new Vector2(0f, h) };
            return go;
        }

        /// <summary>A character trigger zone (layer CharacterTrigger) with a tag.</summary>
        protected static GameObject Zone(Vector2 center, Vector2 size, string tag)
        {
            // Placed on the CharacterTrigger layer with the given tag, and named after that tag.
            var go = new GameObject(tag) { layer = GameLayersAndTags.L_CHARACTER_TRIGGER, tag = tag };
            go.transform.position = center;
            BoxCollider2D box = go.AddComponent<BoxCollider2D>();
            box.size = size;
            box.isTrigger = true;
            return go;
        }

        /// <summary>A blank Spine clip asset of a name.</summary>
        protected static Spine.Unity.AnimationReferenceAsset Clip(string name)
        {
            // An AnimationReferenceAsset whose only content is the name.
            var clip = ScriptableObject.CreateInstance<Spine.Unity.AnimationReferenceAsset>();
            clip.name = name;
            return clip;
        }

        protected static CharacterPhysicsController Physics(Character c) => c.GetComponent<CharacterPhysicsController>();
        protected static float X(Character c) => c.transform.position.x;
        protected static float Y(Character c) => c.transform.position.y;

        /// <summary>
        /// A minimal enemy (an AI-layer Sentinel Character) standing at a point, as a level holds it:
        /// grounded physics, gravity, a DieAbility killed by the player's weapon, and a weapon of its
        /// own ("Weapon", off).
        /// </summary>
        protected static Character Enemy(Vector2 at)
        {
            // A null input gives the plain CharacterInputController, so the keyboard does not move
            // the enemy.
            GameObject go = Body("Enemy", at, GameLayersAndTags.L_AI_CHARACTER, CharacterStatus.CharacterTypes.Sentinel, null, false);
            go.tag = GameLayersAndTags.T_AI_ENEMY_FACTION;
            go.AddComponent<GravityAbility>();
            // The die ability reacts only to colliders on the playable and controlled character
            // layers, which is how the player's melee kills it.
            Host.MasterScene.Set(go.AddComponent<DieAbility>(), "_collisionMask",
                (LayerMask)((1 << GameLayersAndTags.L_PLAYABLE_CHARACTER) | (1 << GameLayersAndTags.L_CONTROLLED_CHARACTER)));
            // The weapon child shares the enemy's layer and carries the weapon tag; it is disabled
            // until a test enables it.
            var weapon = new GameObject("Weapon") { layer = go.layer, tag = GameLayersAndTags.T_CHARACTER_WEAPON };
            weapon.transform.SetParent(go.transform, false);
            BoxCollider2D weaponBox = weapon.AddComponent<BoxCollider2D>();
            weaponBox.offset = new Vector2(-0.8f, 1f);
            weaponBox.enabled = false;
            return Finish(go);
        }

        /// <summary>
        /// The body of a character other than the player (inactive until Finish): collider, kinematic
        /// body, input (none, or the keyboard as when the player drives it), grounded or flying
        /// physics, plain animation, effects and sound parts, and the Character.
        /// </summary>
        protected static GameObject Body(string name, Vector2 at, int layer, CharacterStatus.CharacterTypes type, InputStatus.InputType? input, bool flying)
        {
            var go = new GameObject(name);
            // The body stays inactive while components are added, so their startup runs only after
            // Finish activates it with every field set.
            go.SetActive(false);
            go.layer = layer;
            go.transform.position = at;
            BoxCollider2D box = go.AddComponent<BoxCollider2D>();
            // Grounded bodies are 0.8 by 2 with the box raised by 1, so its bottom is at the
            // position; flying ones are 0.8 square centered on it.
            box.size = new Vector2(0.8f, flying ? 0.8f : 2f);
            box.offset = new Vector2(0f, flying ? 0f : 1f);
            go.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
            go.AddComponent<UUID>();
            if (input == null) go.AddComponent<CharacterInputController>();
            else
            {
                go.AddComponent<UniversalCharacterInputController>().InitialCharacterInputType = input.Value;   // brings the AIBrain
                go.AddComponent<AIAnimationController>();
                go.AddComponent<AISoundController>();
                if (flying) go.AddComponent<Pathfinding.Seeker>();   // the flying AI's paths
            }
            CharacterPhysicsController physics = flying ? go.AddComponent<FlyingCharacterPhysicsController>() : go.AddComponent<GroundedCharacterPhysicsController>();
            // The physics collides only with the ground layer.
            Host.MasterScene.Set(physics, "CollisionMask", (LayerMask)(1 << GameLayersAndTags.L_GROUND));
            go.AddComponent<CharacterAnimationController>();
            go.AddComponent<CharacterSFXController>();
            Character character = go.AddComponent<Character>();   // brings its visual effects
            Host.MasterScene.Set(character, "_characterType", type);
            // The character type and active-on-start flag are set by member name, so the strings
            // must match its members exactly.
            Host.MasterScene.Set(character, "_activeOnStart", true);
            return go;
        }

        protected static Character Finish(GameObject body)
        {
            // Prefabs.Finish runs while the body is still inactive, before SetActive wakes it.
            Prefabs.Finish(body);
            body.SetActive(true);
            return body.GetComponent<Character>();
        }

        /// <summary>A non-trigger area on a layer (dark zone, light zone...), as the hide ability meets them.</summary>
        protected static GameObject Area(Vector2 center, Vector2 size, int layer)
        {
            // A solid collider, unlike the trigger made by Zone.
            var go = new GameObject("Area" + layer) { layer = layer };
            go.transform.position = center;
            go.AddComponent<BoxCollider2D>().size = size;
            return go;
        }

        /// <summary>Records the events of a type raised until disposed.</summary>
        protected sealed class Heard<T> : MMEventListener<T>, System.IDisposable where T : struct
        {
            public readonly List<T> Events = new List<T>();
            public Heard() { this.MMEventStartListening<T>(); }
            /// <summary>
            /// Each event raised while listening is added in order; Events is never cleared.
            /// </summary>
            public void OnMMEvent(T e) => Events.Add(e);
            public void Dispose() => this.MMEventStopListening<T>();
        }
    }
}
