using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using Xunit.Abstractions;
using Action = SelveRa.EvbeLia.CharacterStatus.CharacterActionStates;

namespace SelveRa.EvbeLia.Tests
{
    /// <summary>
    /// J15 character locomotion: the player prefab, spawned by the game's own level start on ground
    /// made of colliders, driven by keys on the stand-in keyboard (VesperInputActions "Player" map).
    /// </summary>
    public class CharacterTests : GameTest
    {
        readonly ITestOutputHelper _out;
        public CharacterTests(ITestOutputHelper output) { _out = output; }

        // ------------------------------------------------------------------ J15

        [Fact]
        public void PlayerRunsRightJumpsAndLandsFurtherRight()
        {
            Character player = StartPlayer();
            Assert.Equal(Action.Idle, player.CharacterActionState.CurrentState);

            InputSystem.Press("<Keyboard>/d");
            RunFrames(30);
            Assert.Equal(Action.Running, player.CharacterActionState.CurrentState);
            float startX = X(player);
            Assert.True(startX > 0.3f, "x = " + startX);

            InputSystem.Press("<Keyboard>/space");
            RunFrames(6);
            InputSystem.Release("<Keyboard>/space");
            Assert.Equal(Action.Jumping, player.CharacterActionState.CurrentState);
            float top = 0f;
            for (int i = 0; i < 30; i++) { RunFrames(1); top = Mathf.Max(top, Y(player)); }
            Assert.True(top > 0.6f, "apex " + top);

            RunUntil(() => Physics(player).CollisionInformation.Below, 60);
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
            InputSystem.Press("<Keyboard>/leftShift");
            InputSystem.Press("<Keyboard>/a");
            RunFrames(20);
            Assert.Equal(Action.Walking, player.CharacterActionState.CurrentState);
            Assert.True(X(player) < -0.1f, "x = " + X(player));
            Assert.Equal(-1, player.IsFlip());

            InputSystem.Release("<Keyboard>/a");
            RunFrames(60);
            Assert.Equal(0f, Physics(player).Velocity.x);
            Assert.Equal(Action.Idle, player.CharacterActionState.CurrentState);
        }

        [Fact]
        public void SlopesUpToThirtyDegreesAreClimbedSteeperOnesStopThePlayerAndSlideHimDown()
        {
            Character player = StartPlayer();
            Slope(new Vector2(1f, 0f), 20f, 4f);
            Slope(new Vector2(-4.2f, 0f), -45f, 3f);

            InputSystem.Press("<Keyboard>/d");
            RunFrames(180);
            Assert.Equal(Action.Running, player.CharacterActionState.CurrentState);
            Assert.True(Y(player) > 0.4f, "at " + player.transform.position);
            InputSystem.Release("<Keyboard>/d");

            // Back to the start, then left against the 45° slope: stopped at its foot.
            player.transform.position = Vector3.zero;
            RunFrames(60);
            InputSystem.Press("<Keyboard>/a");
            RunFrames(120);
            Assert.True(X(player) > -1.3f && Y(player) < 0.3f, "at " + player.transform.position);

            // Put on the steep face, he slides down it instead of standing.
            InputSystem.Release("<Keyboard>/a");
            player.transform.position = new Vector3(-3f, 2.4f, 0f);
            bool slid = false;
            for (int i = 0; i < 60; i++) { RunFrames(1); slid |= player.CharacterActionState.CurrentState == Action.Sliding; }
            Assert.True(slid);
            Assert.True(X(player) > -2.5f, "x = " + X(player));
        }

        [Fact]
        public void CoyoteTimeLetsThePlayerJumpJustAfterRunningOffALedgeButNotLater()
        {
            Assert.True(JumpAfterRunningOffALedge(3), "a jump 3 frames after the ledge");
            Assert.False(JumpAfterRunningOffALedge(15), "a jump 15 frames after the ledge");
        }

        [Fact]
        public void PlayerGrabsALedgeWhileFallingAndClimbsOntoIt()
        {
            Character player = StartPlayer();
            GameObject wall = Prefabs.Ground(new Vector2(1.6f, 1.25f), new Vector2(2f, 2.5f));
            wall.tag = GameLayersAndTags.T_GRABBABLE;

            InputSystem.Press("<Keyboard>/space");
            RunUntil(() => player.CharacterActionState.CurrentState == Action.LedgeHanging, 90);
            InputSystem.Release("<Keyboard>/space");
            RunFrames(20);
            Assert.Equal(Action.LedgeHanging, player.CharacterActionState.CurrentState);
            Assert.Equal(2.5f, Physics(player).GetComponent<BoxCollider2D>().bounds.max.y, 2);

            InputSystem.Press("<Keyboard>/w");
            RunUntil(() => player.CharacterActionState.CurrentState == Action.LedgeClimbing, 30);
            InputSystem.Release("<Keyboard>/w");
            RunUntil(() => player.CharacterActionState.CurrentState == Action.Idle, 180);
            RunFrames(10);
            Assert.Equal(Action.Idle, player.CharacterActionState.CurrentState);
            Assert.Equal(2.5f, Y(player), 1);
            Assert.True(X(player) > 0.6f, "x = " + X(player));
        }

        [Fact]
        public void OverrideZonesForbidJumpingAndForceWalking()
        {
            Character player = StartPlayer();
            GameObject noJump = Zone(new Vector2(0f, 1f), new Vector2(2f, 2f), GameLayersAndTags.T_CHARACTER_OVERRIDE_TRIGGER);
            noJump.AddComponent<CharacterOverrideTrigger>().ForceNoJump = true;
            Zone(new Vector2(6f, 1f), new Vector2(4f, 2f), GameLayersAndTags.T_FORCE_WALK);
            RunFrames(40);

            InputSystem.Press("<Keyboard>/space");
            RunFrames(20);
            InputSystem.Release("<Keyboard>/space");
            Assert.True(Y(player) < 0.01f, "y = " + Y(player));

            // Out of the zone the same key jumps; into the force-walk zone a run becomes a walk.
            player.transform.position = new Vector3(3f, 0f, 0f);
            RunFrames(40);
            InputSystem.Press("<Keyboard>/space");
            RunFrames(10);
            InputSystem.Release("<Keyboard>/space");
            Assert.True(Y(player) > 0.2f, "y = " + Y(player));
            RunUntil(() => Physics(player).CollisionInformation.Below, 90);
            InputSystem.Press("<Keyboard>/d");
            RunFrames(150);
            Assert.True(X(player) > 4.2f, "x = " + X(player));
            Assert.Equal(Action.Walking, player.CharacterActionState.CurrentState);
        }

        // ------------------------------------------------------------------ builders

        /// <summary>Boots, lets the level spawn the player prefab on a floor of colliders, and waits until he stands in Normal mode.</summary>
        Character StartPlayer()
        {
            Boot();
            Prefabs.UsePlayerPrefab();
            Prefabs.Ground(new Vector2(0f, -0.5f), new Vector2(40f, 1f));
            return Play();
        }

        Character Play()
        {
            GameManager.Instance.PlayLevel(1);
            RunUntil(() => LevelManager.Instance.PlayerInstance.activeSelf
                && LevelManager.Instance.PlayerInstance.GetComponent<Character>().CharacterMode.CurrentState == CharacterStatus.CharacterModes.Normal, 600);
            Assert.Equal(GameStatus.GameStates.Play, GameManager.Instance.GameState.CurrentState);
            RunFrames(10);
            return LevelManager.Instance.PlayerInstance.GetComponent<Character>();
        }

        bool JumpAfterRunningOffALedge(int framesAfter)
        {
            EngineLoop.Reset();
            Boot();
            Prefabs.UsePlayerPrefab();
            Prefabs.Ground(new Vector2(-5f, -0.5f), new Vector2(10f, 1f));   // ends at x = 0
            Character player = Play();
            player.transform.position = new Vector3(-1f, 0f, 0f);
            InputSystem.Press("<Keyboard>/d");
            RunUntil(() => player.CharacterActionState.CurrentState == Action.Falling, 120);
            RunFrames(framesAfter);
            InputSystem.Press("<Keyboard>/space");
            RunFrames(2);
            bool jumped = player.CharacterActionState.CurrentState == Action.Jumping && Physics(player).Velocity.y > 0f;
            InputSystem.Release("<Keyboard>/space");
            InputSystem.Release("<Keyboard>/d");
            return jumped;
        }

        /// <summary>A ramp of ground rising (angle > 0) or falling from foot over width.</summary>
        static GameObject Slope(Vector2 foot, float angle, float width)
        {
            var go = new GameObject("Slope") { layer = GameLayersAndTags.L_GROUND, isStatic = true };
            go.transform.position = foot;
            float h = width * Mathf.Tan(Mathf.Abs(angle) * Mathf.Deg2Rad);
            go.AddComponent<PolygonCollider2D>().points = angle > 0
                ? new[] { Vector2.zero, new Vector2(width, 0f), new Vector2(width, h) }
                : new[] { Vector2.zero, new Vector2(width, 0f), new Vector2(0f, h) };
            return go;
        }

        /// <summary>A character trigger zone (layer CharacterTrigger) with a tag.</summary>
        static GameObject Zone(Vector2 center, Vector2 size, string tag)
        {
            var go = new GameObject(tag) { layer = GameLayersAndTags.L_CHARACTER_TRIGGER, tag = tag };
            go.transform.position = center;
            BoxCollider2D box = go.AddComponent<BoxCollider2D>();
            box.size = size;
            box.isTrigger = true;
            return go;
        }

        static CharacterPhysicsController Physics(Character c) => c.GetComponent<CharacterPhysicsController>();
        static float X(Character c) => c.transform.position.x;
        static float Y(Character c) => c.transform.position.y;
    }
}
