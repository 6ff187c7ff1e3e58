using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace SelveRa.EvbeLia.Tests
{
    /// <summary>J15 character locomotion (the player prefab, spawned by the game's own level start).</summary>
    public class CharacterTests : GameTest
    {
        [Fact]
        public void PlayerRunsRightOnTheGroundWhileMoveRightIsHeld()
        {
            Boot();
            Prefabs.UsePlayerPrefab();
            Prefabs.Ground(new Vector2(0f, -0.5f), new Vector2(40f, 1f));
            GameManager.Instance.PlayLevel(1);
            RunUntil(() => LevelManager.Instance.PlayerInstance.activeSelf
                && LevelManager.Instance.PlayerInstance.GetComponent<Character>().CharacterMode.CurrentState == CharacterStatus.CharacterModes.Normal, 600);
            Assert.Equal(GameStatus.GameStates.Play, GameManager.Instance.GameState.CurrentState);
            Character player = LevelManager.Instance.PlayerInstance.GetComponent<Character>();
            RunFrames(10);
            Assert.Equal(CharacterStatus.CharacterActionStates.Idle, player.CharacterActionState.CurrentState);
            float startX = player.transform.position.x;

            InputSystem.Press("<Keyboard>/d");
            RunFrames(30);
            Assert.Equal(CharacterStatus.CharacterActionStates.Running, player.CharacterActionState.CurrentState);
            Assert.True(player.transform.position.x > startX + 0.4f, "x = " + player.transform.position.x);
            Assert.Equal(0f, player.transform.position.y, 2);
            Assert.True(player.GetComponent<CharacterPhysicsController>().CollisionInformation.Below);
        }

        [Fact]
        public void PlayerComesToRestWhenMoveRightIsLetGo()
        {
            Boot();
            Prefabs.UsePlayerPrefab();
            Prefabs.Ground(new Vector2(0f, -0.5f), new Vector2(60f, 1f));
            GameManager.Instance.PlayLevel(1);
            RunUntil(() => LevelManager.Instance.PlayerInstance.activeSelf
                && LevelManager.Instance.PlayerInstance.GetComponent<Character>().CharacterMode.CurrentState == CharacterStatus.CharacterModes.Normal, 600);
            Character player = LevelManager.Instance.PlayerInstance.GetComponent<Character>();
            InputSystem.Press("<Keyboard>/d");
            RunFrames(30);
            InputSystem.Release("<Keyboard>/d");
            // No input: the walk keeps the speed and the ground friction takes it away.
            RunFrames(300);
            Assert.True(Mathf.Abs(player.GetComponent<CharacterPhysicsController>().Velocity.x) < 0.1f,
                "v = " + player.GetComponent<CharacterPhysicsController>().Velocity + " " + player.GetComponent<CharacterInputController>().MovementInput);
        }
    }
}
