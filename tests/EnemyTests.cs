using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;
using Xunit;

namespace SelveRa.EvbeLia.Tests
{
    /// <summary>J21 enemy AI, J22 enemy spawning, J23 dark light.</summary>
    public class EnemyTests : GameTest
    {
        const string Level = "LV0A";   // the first scene of level 1

        /// <summary>Boots, uses the player prefab and starts level 1, whose scene the builder fills; runs until the player plays.</summary>
        Character StartLevel(Action<Scene> buildLevel)
        {
            SceneManager.RegisterSceneBuilder(Level, buildLevel);
            Boot();
            Prefabs.UsePlayerPrefab();
            GameManager.Instance.PlayLevel(1);
            RunUntil(() => LevelManager.Instance.PlayerInstance.activeSelf
                && LevelManager.Instance.PlayerInstance.GetComponent<Character>().CharacterMode.CurrentState == CharacterStatus.CharacterModes.Normal, 600);
            return LevelManager.Instance.PlayerInstance.GetComponent<Character>();
        }

        static GameObject Place(GameObject prefab, Vector3 position)
        {
            GameObject go = Object.Instantiate(prefab, position, Quaternion.identity);
            go.SetActive(true);
            return go;
        }

        /// <summary>
        /// A ground patrol path (layer AITrigger, tag AI Path) over the nodes' x positions at
        /// height y; its collider covers them, so an enemy inside takes it.
        /// </summary>
        static AIPath PatrolPath(float y, params float[] xs)
        {
            GameObject go = new GameObject("AIPath");
            go.layer = GameLayersAndTags.L_AI_TRIGGER;
            go.tag = GameLayersAndTags.T_AI_PATH;
            float min = Mathf.Min(xs), max = Mathf.Max(xs);
            go.transform.position = new Vector3((min + max) / 2f, y + 1f, 0f);
            go.AddComponent<BoxCollider2D>().size = new Vector2(max - min + 2f, 2f);
            AIPath path = go.AddComponent<AIPath>();
            path.Nodes = new System.Collections.Generic.List<AIPathNode>();
            foreach (float x in xs)
            {
                var node = new GameObject("Node");
                node.transform.SetParent(go.transform, false);
                node.transform.position = new Vector3(x, y, 0f);
                path.Nodes.Add(new AIPathNode { NodeTransform = node.transform, NodeTypes = new System.Collections.Generic.List<AIPathNodeType.NodeType> { AIPathNodeType.NodeType.Basic } });
            }
            return path;
        }

        [Fact]
        public void PatrollingSentinelSeesThePlayerAndHuntsHim()
        {
            AIBrain sentinel = null;
            Character player = StartLevel(scene =>
            {
                Prefabs.Ground(new Vector2(0f, -0.5f), new Vector2(40f, 1f));
                PatrolPath(0f, 5f, 11f);
                GameObject prefab = EnemyPrefabs.Sentinel();
                Set(prefab.GetComponent<Character>(), "_activeOnStart", true);
                // Faces right, away from the player: it sees him once its patrol turns it round.
                sentinel = Place(prefab, new Vector3(7f, 0f, 0f)).GetComponent<AIBrain>();
            });
            var states = new System.Collections.Generic.List<string>();
            for (int i = 0; i < 300; i++) { RunFrames(1); string st = sentinel.AIActionState.CurrentState + " x=" + sentinel.transform.position.x.ToString("F2") + " mode=" + sentinel.AICharacter.CharacterMode.CurrentState; if (states.Count == 0 || !states[^1].Contains(":" + sentinel.AIActionState.CurrentState + " ")) states.Add(i + ":" + st); if (i % 30 == 0) states.Add(i + "!" + st + " act=" + sentinel.AICharacter.CharacterActionState.CurrentState + " h=" + sentinel.AIOutputController.HorizontalMovementOutput+ " f=" + sentinel.AIPerceivedWorld.CollisionInfo.IsFlip); }
            lock (Debug.Logs) foreach (var l in new System.Collections.Generic.HashSet<string>(Debug.Logs)) Console.WriteLine("LOG " + l.Replace("\n", " || "));
            foreach (var s in states) Console.WriteLine("ST " + s);
            RunUntil(() => sentinel.AIActionState.CurrentState == AIStatus.AIActionStates.Hunting, 600);
        }

        static void Set(object target, string field, object value) => Host.MasterScene.Set(target, field, value);

        public override void Dispose()
        {
            SceneManager.RegisterSceneBuilder(Level, null);
            base.Dispose();
        }
    }
}
