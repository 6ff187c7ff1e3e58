using UnityEngine;
using Xunit;
namespace SelveRa.EvbeLia.Tests
{
    public class ScratchTests : GameTest
    {
        [Fact]
        public void CharacterBare()
        {
            Boot();
            var go = new GameObject("P") { layer = 8, tag = "Player" };
            go.SetActive(false);
            go.AddComponent<BoxCollider2D>();
            go.AddComponent<Rigidbody2D>();
            var c = go.AddComponent<Character>();
            LevelElementTests.Wake(go);
            RunFrames(3);
            foreach (var l in Debug.Logs) System.Console.WriteLine("LOG " + l);
            System.Console.WriteLine("MODE " + c.CharacterMode.CurrentState);
        }
    }
}
