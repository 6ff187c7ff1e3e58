/*
 * Runs enemy AI, spawning and dark light scenarios in play, asserting on AI states, deaths and
 * saves. Each level test registers a scene builder for its level's first scene and calls
 * StartLevel, which boots, pools prefabs, plays the level and runs frames until the player is in
 * control. The test then drives frames, keyboard keys and game events. Enemies come from
 * EnemyPrefabs and are placed as copies of an inactive prefab; paths, zones, spawners, graphs and
 * lights are built inline, with Set writing their serialized fields. Tests that register as
 * listeners share _deaths and _nearestDarkLight through the two OnMMEvent handlers. A few tests
 * drive the perception and walking classes directly, with no level.
 */
using System;
using Spine.Unity;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;
using static Host.MasterScene;
using Xunit;

namespace SelveRa.EvbeLia.Tests
{
    /// <summary>J21 enemy AI, J22 enemy spawning, J23 dark light.</summary>
    public class EnemyTests : GameTest, MoreMountains.Tools.MMEventListener<GameEvents.CharacterDeathEvent>,
        MoreMountains.Tools.MMEventListener<GameEvents.NearDarkLightEvent>
    {
        /// <summary>
        /// Starts at positive infinity, so the first NearDarkLightEvent always lowers it. A test
        /// that never registers this listener leaves it infinite.
        /// </summary>
        float _nearestDarkLight = float.PositiveInfinity;

        /// <summary>
        /// Keeps the running minimum, so a larger later distance never overwrites a close approach:
        /// reports of 3.2, then 1.4, then 2.0 leave 1.4.
        /// </summary>
        public void OnMMEvent(GameEvents.NearDarkLightEvent e) => _nearestDarkLight = Mathf.Min(_nearestDarkLight, e.CurrentDistance);

        /// <summary>
        /// The CharacterUUID of each character whose death event arrived after a test registered
        /// for deaths. Tests poll it with Contains to wait for one death, and one test clears it
        /// between phases.
        /// </summary>
        readonly System.Collections.Generic.List<string> _deaths = new System.Collections.Generic.List<string>();

        /// <summary>
        /// Appends with no check for duplicates, so a character reported twice appears twice; the
        /// Contains checks the tests use are not affected.
        /// </summary>
        public void OnMMEvent(GameEvents.CharacterDeathEvent e) => _deaths.Add(e.CharacterUUID);

        /// <summary>
        /// Indexed from zero, while StartLevel's level number counts from one: level 2 reads
        /// Levels[1].
        /// </summary>
        static readonly string[] Levels = Host.MasterScene.LevelFirstScenes;

        /// <summary>Boots, uses the player prefab and starts the level, whose first scene the builder fills; runs until the player plays.</summary>
        Character StartLevel(Action<Scene> buildLevel, Action eachFrame = null, Action pools = null, int level = 1)
        {
            // Registered before Boot, so the level's first scene is filled by this builder when it
            // loads. The builder's captured variables (brains, spawners) are assigned only once
            // that happens.
            SceneManager.RegisterSceneBuilder(Levels[level - 1], buildLevel);
            Boot();
            Prefabs.UsePlayerPrefab();
            // The camera threat marker is pooled for every level, before the test's own pools.
            Prefabs.UsePrefab(PooledTypes.Types.CameraThreat, EnemyPrefabs.CameraThreat());
            // Runs after Boot and the player prefab but before PlayLevel. Pool prefabs and A*
            // graphs added here already exist when the level scene is built and its spawners
            // start.
            pools?.Invoke();
            // Plays the level with the given one-based number; its first scene is the one
            // registered above.
            GameManager.Instance.PlayLevel(level);
            // Each frame of the wait pins the camera, runs the test's hook and checks
            // PlayerInControl, with 600 as the budget.
            RunUntil(() =>
            {
                // Pinned on every frame of the wait, so the view stays on the origin while the
                // level starts. The tests choose their placements against that view, such as "on
                // screen" or "far off".
                HoldCamera();
                // Lets a test sample from the level's first frames, before StartLevel returns. The
                // patrol test records its brain's states here so the opening Patrolling state is
                // not missed.
                eachFrame?.Invoke();
                return PlayerInControl();
            }, 600);
            // Pinned once more, so the test's own frames also start from the origin view.
            HoldCamera();
            return Player;
        }

        /// <summary>The live virtual camera holds the main camera over the origin, in front of the level plane.</summary>
        static void HoldCamera() => CameraManager.Instance.CameraMain.transform.position = new Vector3(0f, 0f, -10f);

        static GameObject Place(GameObject prefab, Vector3 position)
        {
            // The EnemyPrefabs roots are inactive, so the copy is made inactive with its position
            // already set, and its components start only when it is switched on. The prefab itself
            // stays inactive and can be placed again, as the search test does twice.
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
            // AITrigger is the layer the enemies' AIPath sensor masks, so the path's collider is
            // what that sensor detects.
            go.layer = GameLayersAndTags.L_AI_TRIGGER;
            go.tag = GameLayersAndTags.T_AI_PATH;
            // Worked example for nodes at x 2 and 5.5 at y 0: min 2 and max 5.5 put the object at
            // (3.75, 1), and its box is 5.5 by 2. The box spans x 1 to 6.5 and y 0 to 2, so a
            // Sentinel at (4, 0) stands inside it.
            float min = Mathf.Min(xs), max = Mathf.Max(xs);
            // Raised by one so that the 2-high box reaches from the nodes' height y up to y + 2,
            // around a standing character.
            go.transform.position = new Vector3((min + max) / 2f, y + 1f, 0f);
            // One unit of margin on each side: the width is the node span plus 2.
            go.AddComponent<BoxCollider2D>().size = new Vector2(max - min + 2f, 2f);
            AIPath path = go.AddComponent<AIPath>();
            // A fresh list, so the path holds only the nodes given here, in the order of xs.
            path.Nodes = new System.Collections.Generic.List<AIPathNode>();
            foreach (float x in xs)
            {
                var node = new GameObject("Node");
                // Parented without keeping the world position, then placed in world space on the
                // next line, so the node sits exactly at (x, y) whatever the path's position.
                node.transform.SetParent(go.transform, false);
                node.transform.position = new Vector3(x, y, 0f);
                // Each node has the single type Basic.
                path.Nodes.Add(new AIPathNode { NodeTransform = node.transform, NodeTypes = new System.Collections.Generic.List<AIPathNodeType.NodeType> { AIPathNodeType.NodeType.Basic } });
            }
            return path;
        }

        /// <summary>The states the brain went through, each once, in order, recorded while frames run.</summary>
        static Action Record(Func<AIBrain> brain, System.Collections.Generic.List<AIStatus.AIActionStates> states) => () =>
        {
            // The getter is read each time, because the brain is assigned inside the scene
            // builder, after Record has been created. Until then it returns null and nothing is
            // recorded.
            AIBrain b = brain();
            // A state is appended only when it differs from the last one recorded, so Patrolling,
            // Patrolling, Alerting gives [Patrolling, Alerting]. A state met again after others is
            // appended again.
            if (b != null && b.AIActionState != null && (states.Count == 0 || states[^1] != b.AIActionState.CurrentState))
                states.Add(b.AIActionState.CurrentState);
        };

        // ------------------------------------------------------------------ J21 enemy AI

        [Fact]
        public void PatrollingSentinelSeesThePlayerHuntsHimDownAndKillsHim()
        {
            // Shared by the builder lambda and by Record's getter, so both see the brain once the
            // level scene has been built.
            AIBrain sentinel = null;
            var states = new System.Collections.Generic.List<AIStatus.AIActionStates>();
            // Passed to StartLevel as the per-frame hook and called again in the later wait, so
            // states are recorded from the level's first frames to the player's death.
            Action record = Record(() => sentinel, states);
            Character player = StartLevel(scene =>
            {
                Prefabs.Ground(new Vector2(0f, -0.5f), new Vector2(40f, 1f));
                // A ground path from x 2 to 5.5 whose collider contains the sentinel's spot at x
                // 4.
                PatrolPath(0f, 2f, 5.5f);
                GameObject prefab = EnemyPrefabs.Sentinel();
                // Set on the prefab before placing, so the copy is active on start.
                Set(prefab.GetComponent<Character>(), "_activeOnStart", true);
                // Faces right, away from the player: it sees him once its patrol turns it round.
                sentinel = Place(prefab, new Vector3(4f, 0f, 0f)).GetComponent<AIBrain>();
            }, record);
            MoreMountains.Tools.MMEventManager.AddListener<GameEvents.CharacterDeathEvent>(this);
            // Registers for deaths only once the level has started. Then it keeps recording until
            // the player's death event arrives, with a budget of 900.
            RunUntil(() => { record(); return _deaths.Contains(player.CharacterID); }, 900);

            // Takes the first Alerting together with the state before it and the state after it:
            // they must be Patrolling, Alerting, Hunting. If Alerting is missing or comes first,
            // the start index is below zero, GetRange throws and the test fails.
            Assert.Equal(new[] { AIStatus.AIActionStates.Patrolling, AIStatus.AIActionStates.Alerting, AIStatus.AIActionStates.Hunting },
                states.GetRange(states.IndexOf(AIStatus.AIActionStates.Alerting) - 1, 3));
            // Attacking may come at any point in the sequence. The death type shows that the kill
            // was by melee.
            Assert.Contains(AIStatus.AIActionStates.Attacking, states);
            Assert.Equal(DieAbility.DeathType.Melee, player.GetComponent<DieAbility>().LastDeathType);
            // The sentinel started at x 4, so ending within 1 unit of the origin shows that it
            // walked in to strike.
            Assert.True(Mathf.Abs(sentinel.transform.position.x) <= 1f, "killed at arm's length: x = " + sentinel.transform.position.x);
        }

        [Fact]
        public void ASentinelInTheLevelLetsTheIntroScreenHideAndEscapePause()
        {
            StartLevel(scene =>
            {
                Prefabs.Ground(new Vector2(0f, -0.5f), new Vector2(40f, 1f));
                GameObject prefab = EnemyPrefabs.Sentinel();
                Set(prefab.GetComponent<Character>(), "_activeOnStart", true);
                // The copy's position is the only difference from the other tests' placements.
                Place(prefab, new Vector3(15f, 0f, 0f));   // far off, facing away
            });
            // Its animation controller kills its not yet started override tweens each frame.
            RunUntil(() => !Object.FindObjectOfType<LoadingScreen>().IsShowingScreen, 900);
            // Escape is pressed only after the loading screen has hidden. Two frames then pass
            // before the game state is read.
            InputSystem.Press("<Keyboard>/escape");
            RunFrames(2);
            Assert.Equal(GameStatus.GameStates.Pause, GameManager.Instance.GameState.CurrentState);
        }

        [Fact]
        public void ASearchWhoseHeadNeverTurnedBackEndsWithTheFrontClip()
        {
            AIBrain sentinel = null;
            Character caller = null;
            StartLevel(scene =>
            {
                Prefabs.Ground(new Vector2(0f, -0.5f), new Vector2(40f, 1f));
                GameObject prefab = EnemyPrefabs.Sentinel();
                Set(prefab.GetComponent<Character>(), "_activeOnStart", true);
                // Set on the prefab before either copy is placed, so both copies may turn their
                // heads while searching.
                prefab.GetComponent<AIBrain>().CanRotateHeadOnSearch = true;
                sentinel = Place(prefab, new Vector3(5f, 0f, 0f)).GetComponent<AIBrain>();   // on screen, facing away
                // The second copy of the same prefab; it only serves as the sender of the alarm.
                caller = Place(prefab, new Vector3(9f, 0f, 0f)).GetComponent<Character>();  // ahead of it
            });
            // The assertions below look up animation state names with Logged, and this flag is
            // turned on for them.
            sentinel.GetComponent<SentinelCharacterAnimationControllerV2>().Debugging = true;
            sentinel.GetComponent<AIEnemyRaySensorV2>().enabled = false;   // sees no one: the alarm only sends it searching
            // The alarm names the caller and the player. With its eyes disabled, the sentinel can
            // learn of him in no other way.
            GameEvents.EnemyAlarmSignal.Trigger(caller, Player);
            // Searching is expected within 5 frames of the alarm, and the whole search must end
            // within 300 frames.
            RunUntil(() => sentinel.AIActionState.CurrentState == AIStatus.AIActionStates.Searching, 5);
            RunUntil(() => sentinel.AIActionState.CurrentState != AIStatus.AIActionStates.Searching, 300);
            // Two more frames, so that the end clip is chosen and logged before the checks.
            RunFrames(2);
            // The search must log its start clip and its front end clip, and never the back end
            // clip, because the head never turned back.
            Assert.True(Logged(nameof(CharacterStatus.CharacterAnimationStates.SearchStart)));
            Assert.True(Logged(nameof(CharacterStatus.CharacterAnimationStates.SearchFrontEnd)));
            Assert.False(Logged(nameof(CharacterStatus.CharacterAnimationStates.SearchBackEnd)));
        }

        [Fact]
        public void AHiddenPlayerIsUnseenUntilHeLeavesHiding()
        {
            Character player = StartLevel(scene =>
            {
                Prefabs.Ground(new Vector2(0f, -0.5f), new Vector2(40f, 1f));
                // A 2 by 2 box on layer DarkZone, centred at (0, 1); it spans x -1 to 1 and y 0 to
                // 2, just above the ground.
                GameObject shadow = new GameObject("DarkZone");
                shadow.layer = GameLayersAndTags.L_DARK_ZONE;
                shadow.transform.position = new Vector3(0f, 1f, 0f);
                shadow.AddComponent<BoxCollider2D>().size = new Vector2(2f, 2f);
            });
            // Ten frames pass before c is pressed. While c is held, the player counts as hidden
            // once his tag has become the hidden tag.
            RunFrames(10);
            InputSystem.Press("<Keyboard>/c");
            RunUntil(() => player.CompareTag(GameLayersAndTags.T_PLAYER_HIDDEN), 120);

            // Built and placed only after he is hidden, so the sentinel never has a chance to see
            // him before he hides.
            GameObject prefab = EnemyPrefabs.Sentinel();
            Set(prefab.GetComponent<Character>(), "_activeOnStart", true);
            AIBrain sentinel = Place(prefab, new Vector3(-5f, 0f, 0f)).GetComponent<AIBrain>();   // facing the player
            // For 120 frames the sentinel faces the hidden player: it must keep patrolling and
            // hold no current enemy.
            RunFrames(120);
            Assert.Equal(AIStatus.AIActionStates.Patrolling, sentinel.AIActionState.CurrentState);
            Assert.Null(sentinel.AIPerceivedWorld.HuntingInfo.GetCurrentEnemy());

            // Releasing c ends the hiding. Within 30 frames the sentinel must be alerting, with
            // the player as its enemy.
            InputSystem.Release("<Keyboard>/c");
            RunUntil(() => sentinel.AIActionState.CurrentState == AIStatus.AIActionStates.Alerting, 30);
            Assert.Same(player, sentinel.AIPerceivedWorld.HuntingInfo.GetCurrentEnemy());
        }

        [Fact]
        public void PerceivedGapsAndObstaclesAreTheMajorityOfTheLastThreeSamples()
        {
            // A bare perceived world outside any scene. Reset prepares it before any sample is
            // added.
            var world = new AIPerceivedWorld();
            world.Reset();
            // On the ground and facing with IsFlip 1. The later change of IsFlip is what drops the
            // samples.
            world.CollisionInfo.Below = true;
            world.CollisionInfo.IsFlip = 1;

            // The gap state is the vote of the last three samples, as the assertions trace:
            // [NotJumpable] gives NotJumpable, [NotJumpable, None] stays NotJumpable, and
            // [NotJumpable, None, None] gives None by two to one.
            world.AddGapCheck(AIStatus.SensorGap.NotJumpable, 2f, 4f);
            Assert.Equal(AIStatus.SensorGap.NotJumpable, world.GapInfo.ActualState);
            world.AddGapCheck(AIStatus.SensorGap.None, 0f, 0f);      // a tie goes to the later value
            Assert.Equal(AIStatus.SensorGap.NotJumpable, world.GapInfo.ActualState);
            world.AddGapCheck(AIStatus.SensorGap.None, 0f, 0f);
            Assert.Equal(AIStatus.SensorGap.None, world.GapInfo.ActualState);
            // The distance stays at 2, from the NotJumpable sample, even though None won, because
            // the None samples pass 0.
            Assert.Equal(2f, world.GapInfo.Distance);                 // the last real measure is kept
            // The window becomes [None, None, NotJumpable] and None still wins two to one. The
            // next sample makes it [None, NotJumpable, NotJumpable], and NotJumpable wins.
            world.AddGapCheck(AIStatus.SensorGap.NotJumpable, 3f, 5f);   // the first sample leaves the window
            Assert.Equal(AIStatus.SensorGap.None, world.GapInfo.ActualState);
            world.AddGapCheck(AIStatus.SensorGap.NotJumpable, 3f, 5f);
            Assert.Equal(AIStatus.SensorGap.NotJumpable, world.GapInfo.ActualState);

            // Turning round drops the old samples.
            world.CollisionInfo.IsFlip = -1;
            // After the flip only this one None sample counts. The distance falls to 0, not to the
            // 3 kept from before.
            world.AddGapCheck(AIStatus.SensorGap.None, 0f, 0f);
            Assert.Equal(AIStatus.SensorGap.None, world.GapInfo.ActualState);
            Assert.Equal(0f, world.GapInfo.Distance);

            // The slope angle counts only while the vote says Slope.
            world.AddObstacleCheck(AIStatus.SensorObstacle.Slope, 4f, 30f);
            // With one Slope sample, Slope leads and its angle of 30 is taken.
            Assert.Equal(30f, world.ObstacleInfo.SlopeAngle);
            // Two Jumpable samples outvote Slope two to one. The angle then drops to 0, because
            // Slope no longer leads.
            world.AddObstacleCheck(AIStatus.SensorObstacle.Jumpable, 2f, 0f);
            world.AddObstacleCheck(AIStatus.SensorObstacle.Jumpable, 2f, 0f);
            Assert.Equal(AIStatus.SensorObstacle.Jumpable, world.ObstacleInfo.ActualState);
            Assert.Equal(0f, world.ObstacleInfo.SlopeAngle);
        }

        [Fact]
        public void AWalkingEnemyStopsAtTheEdgeOfAGapItCannotCross()
        {
            // Inactive, so AIBrain does not initialise when it is added, and the test can set the
            // brain's fields and world by hand.
            var go = new GameObject("Walker");
            go.SetActive(false);
            AIBrain brain = go.AddComponent<AIBrain>();
            brain.GapProximity = 0.5f;
            // A fresh world, so the samples below are the only ones it holds.
            brain.AIPerceivedWorld = new AIPerceivedWorld();
            AIPerceivedWorld world = brain.AIPerceivedWorld;
            world.Reset();
            world.CollisionInfo.Below = true;
            world.CollisionInfo.IsFlip = 1;
            // The obstacle window ends as [Jumpable, None, None]. The vote is None, so the wall
            // seen earlier no longer counts.
            world.AddObstacleCheck(AIStatus.SensorObstacle.Jumpable, 8f, 0f);   // a wall seen far ahead earlier
            world.AddObstacleCheck(AIStatus.SensorObstacle.None, 0f, 0f);
            world.AddObstacleCheck(AIStatus.SensorObstacle.None, 0f, 0f);
            // Three NotJumpable gap samples at distance 0.3, which is under the GapProximity of
            // 0.5, so the gap counts as being at the enemy's feet.
            for (int i = 0; i < 3; i++) world.AddGapCheck(AIStatus.SensorGap.NotJumpable, 0.3f, 4f);
            // Collects the movement decision that Move writes.
            var output = new AIOutputController(brain);
            // Matches the perceived world: on the ground and facing with IsFlip 1.
            var collision = new CharacterPhysicsController.CollisionInfo { Below = true, IsFlip = 1 };

            // The destination lies beyond the gap at the enemy's feet: it stops there.
            Assert.False(new ManagementWalkingToDestination(brain).Move(new Vector2(5f, 0f), Vector2.zero, collision, false, output));
            // Move returned false for a destination at x 5, and the horizontal output must be 0:
            // no step is taken toward it.
            Assert.Equal(0f, output.HorizontalMovementOutput);
        }

        [Fact]
        public void AnAlertedEnemysAlarmShowsThePlayerToAnotherFacingAway()
        {
            AIBrain watcher = null, other = null;
            Character player = StartLevel(scene =>
            {
                Prefabs.Ground(new Vector2(0f, -0.5f), new Vector2(40f, 1f));
                // Two copies of the Hunter, which is built like the Sentinel.
                GameObject prefab = EnemyPrefabs.Hunter();
                Set(prefab.GetComponent<Character>(), "_activeOnStart", true);
                watcher = Place(prefab, new Vector3(-7f, 0f, 0f)).GetComponent<AIBrain>();   // faces the player
                other = Place(prefab, new Vector3(6f, 0f, 0f)).GetComponent<AIBrain>();      // has its back to him
            });
            // Waits, with a budget of 300, until the copy with its back to the player has a
            // current enemy.
            RunUntil(() => other.AIPerceivedWorld.HuntingInfo.GetCurrentEnemy() != null, 300);
            Assert.Same(player, other.AIPerceivedWorld.HuntingInfo.GetCurrentEnemy());
            // Its flip value is still 1 when it first knows him, so it has not turned round to see
            // him itself.
            Assert.Equal(1, other.AICharacter.IsFlip());
            // The watcher has the same enemy and is still alerting.
            Assert.Same(player, watcher.AIPerceivedWorld.HuntingInfo.GetCurrentEnemy());
            Assert.Equal(AIStatus.AIActionStates.Alerting, watcher.AIActionState.CurrentState);
        }

        [Fact]
        public void AnEnemyKilledWhileStunnedByTheAlternativeFireDoesNotWakeUp()
        {
            AIBrain sentinel = null;
            Character player = StartLevel(scene =>
            {
                Prefabs.Ground(new Vector2(0f, -0.5f), new Vector2(40f, 1f));
                GameObject prefab = EnemyPrefabs.Sentinel();
                Set(prefab.GetComponent<Character>(), "_activeOnStart", true);
                sentinel = Place(prefab, new Vector3(6f, 0f, 0f)).GetComponent<AIBrain>();   // has its back to the player
            });
            // Ten frames pass so the level is running before the explosion.
            RunFrames(10);
            // The explosion happens at the player's position. The state is read before any frame
            // runs, so the sleep must take effect during Trigger itself.
            GameEvents.AlternativeFireExplosion.Trigger(player.transform.position);
            Assert.Equal(AIStatus.AIActionStates.Sleeping, sentinel.AIActionState.CurrentState);

            // It falls into a death zone while it sleeps.
            GameObject pit = new GameObject("DeathFall");
            pit.layer = GameLayersAndTags.L_AI_TRIGGER;
            pit.tag = GameLayersAndTags.T_DEATH_FALL;
            // A default 1 by 1 trigger centred one unit above the sentinel's feet overlaps its
            // body. AITrigger is in the collision mask of the prefab's DieAbility, and the tag
            // marks a death fall.
            pit.transform.position = sentinel.transform.position + Vector3.up;
            pit.AddComponent<BoxCollider2D>().isTrigger = true;
            // Waits up to 60 frames for the sentinel to be dead.
            RunUntil(() => sentinel.AICharacter.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Dead, 60);
            RunFrames(120);   // past the wake delay
            // Having died asleep, it must end Paused and not wake into another state.
            Assert.Equal(AIStatus.AIActionStates.Paused, sentinel.AIActionState.CurrentState);
        }

        [Fact]
        public void HuntingDroneFliesAlongItsOwnAStarGraph()
        {
            AIBrain drone = null;
            Character player = StartLevel(scene =>
            {
                Prefabs.Ground(new Vector2(0f, -0.5f), new Vector2(40f, 1f));
                GameObject prefab = EnemyPrefabs.Drone();
                Set(prefab.GetComponent<Character>(), "_activeOnStart", true);
                // A flying enemy placed at (-7, 1), above the ground.
                drone = Place(prefab, new Vector3(-7f, 1f, 0f)).GetComponent<AIBrain>();
            }, pools: () =>
            {
                DarkLightGraph(new Vector3(0f, 2f, 0f), 24, 6);   // another graph of the level
                // DroneGraph is added second, so it is not the first graph. The final assertion,
                // that every path node is on it, shows that the drone's seeker keeps to its named
                // graph.
                var graph = (Pathfinding.GridGraph)AstarPath.active.data.AddGraph(typeof(Pathfinding.GridGraph));
                graph.name = EnemyPrefabs.DroneGraph;
                // Centred at y 2.25 with 24 by 6 nodes. Ground on layer Ground blocks nodes by
                // collision.
                graph.center = new Vector3(0f, 2.25f, 0f);
                graph.width = 24;
                graph.depth = 6;
                graph.collision.mask = 1 << GameLayersAndTags.L_GROUND;
            });
            // Waits for hunting, records x, then runs 120 frames: the drone must move right by
            // more than 0.3.
            RunUntil(() => drone.AIActionState.CurrentState == AIStatus.AIActionStates.Hunting, 300);
            float startX = drone.transform.position.x;
            RunFrames(120);

            Assert.Same(player, drone.AIPerceivedWorld.HuntingInfo.GetCurrentEnemy());
            Assert.True(drone.transform.position.x > startX + 0.3f, "x = " + drone.transform.position.x);
            // The seeker's current path must have no error, and each of its nodes must belong to
            // DroneGraph.
            Pathfinding.Path path = drone.Seeker.GetCurrentPath();
            Assert.False(path.error);
            Assert.All(path.path, node => Assert.Equal(EnemyPrefabs.DroneGraph, node.Graph.name));
        }

        [Fact]
        public void ArmedHunterTakesOverThePlayerWhoSelfDestructsAfterIdling()
        {
            AIBrain hunter = null;
            Character player = StartLevel(scene =>
            {
                Prefabs.Ground(new Vector2(0f, -0.5f), new Vector2(40f, 1f));
                GameObject prefab = EnemyPrefabs.Hunter();
                Set(prefab.GetComponent<Character>(), "_activeOnStart", true);
                // Its enemy drive gun, mounted at arm height; its eyes aim it.
                GameObject mount = new GameObject("Equipment");
                // A child of the prefab, so each placed copy carries its own mount.
                mount.transform.SetParent(prefab.transform, false);
                mount.transform.localPosition = new Vector3(0.3f, 1.2f, 0f);
                EquipmentAbility equipment = prefab.AddComponent<EquipmentAbility>();
                equipment.InitialEquipment = EquipmentAbility.InitialEquipmentType.EnemyDrivegun;
                equipment.EquipmentTransform = mount.transform;
                // The eyes aim from the mount. MaxDistanceDriveGun sets the range at 8, with the
                // hunter at x -6.
                Set(prefab.GetComponent<AIEnemyRaySensorV2>(), "_drivegunTransform", mount.transform);
                prefab.GetComponent<AIBrain>().MaxDistanceDriveGun = 8f;
                hunter = Place(prefab, new Vector3(-6f, 0f, 0f)).GetComponent<AIBrain>();
            }, pools: () =>
            {
                // The enemy drive gun pool starts with one bullet; light bullets are pooled too.
                Set(Prefabs.UsePrefab(PooledTypes.Types.EnemyDrivegun, Prefabs.DriveGun()).GetComponent<DriveGunEquipment>(), "_bulletsOnStart", 1);
                Prefabs.UseLightBulletPrefab();
            });
            // Waits, with a budget of 400, until the hunter is the one driving the player and the
            // player is back in Normal mode.
            RunUntil(() => player.GetComponent<LightdriveAbility>().CurrentDriver == hunter.AICharacter
                && player.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Normal, 400);
            // The driven player now runs on AI input and still carries the player tag.
            Assert.Equal(InputStatus.InputType.AI, player.GetComponent<CharacterInputController>().CharacterInputType);
            Assert.True(player.CompareTag(GameLayersAndTags.T_PLAYER));

            // His own AI now idles and then destroys him.
            RunUntil(() => player.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Dead, 400);
            // The death type must be Suicide.
            Assert.Equal(DieAbility.DeathType.Suicide, player.GetComponent<DieAbility>().LastDeathType);
            // Rounded to one decimal, the hunter is still at -6, where it was placed. This xUnit
            // overload rounds both values, so -5.96 passes and -5.94, which rounds to -5.9, fails.
            Assert.Equal(-6f, hunter.transform.position.x, 1);
        }

        // ------------------------------------------------------------------ J22 spawning, zones, fauna

        [Fact]
        public void SpawnerSpawnsItsEnemyAndRespawnsItAfterItsDeath()
        {
            EnemySpawner spawner = null;
            StartLevel(scene =>
            {
                Prefabs.Ground(new Vector2(0f, -0.5f), new Vector2(40f, 1f));
                // The spawner at x 6 respawns its enemy on death. The Sentinel pool is filled in
                // the pools step.
                spawner = EnemyPrefabs.Spawner(new Vector3(6f, 0f, 0f), PooledTypes.Types.Sentinel, true);
            }, pools: () => Prefabs.UsePrefab(PooledTypes.Types.Sentinel, EnemyPrefabs.Sentinel()));
            // The spawner has already spawned during StartLevel: the assertions run with no
            // further frames.
            Character sentinel = spawner.CurrentSpawnedObject.GetComponent<Character>();
            Assert.True(spawner.Spawned);
            Assert.True(sentinel.IsActive());
            // Equal to one decimal place: x must round to 6.0.
            Assert.Equal(6f, sentinel.transform.position.x, 1);

            // It falls into a death zone.
            MoreMountains.Tools.MMEventManager.AddListener<GameEvents.CharacterDeathEvent>(this);
            // A death zone built like the one in the stunned test: a default 1 by 1 AITrigger over
            // the enemy's body.
            GameObject pit = new GameObject("DeathFall");
            pit.layer = GameLayersAndTags.L_AI_TRIGGER;
            pit.tag = GameLayersAndTags.T_DEATH_FALL;
            pit.transform.position = sentinel.transform.position + Vector3.up;
            pit.AddComponent<BoxCollider2D>().isTrigger = true;
            // Waits up to 60 frames for the death event. The pit is then destroyed, so the enemy
            // respawned at the same spot is not killed again.
            RunUntil(() => _deaths.Contains(sentinel.CharacterID), 60);
            Object.Destroy(pit);
            Assert.Equal(CharacterStatus.CharacterModes.Dead, sentinel.CharacterMode.CurrentState);

            // After the pooling back time the spawner gives it back and spawns a live one.
            RunUntil(() => spawner.CurrentSpawnedObject != null && spawner.CurrentSpawnedObject.GetComponent<Character>().CharacterMode.CurrentState == CharacterStatus.CharacterModes.Normal, 180);
            Character respawned = spawner.CurrentSpawnedObject.GetComponent<Character>();
            // After 30 frames the new enemy must be active, at x 6 and patrolling.
            RunFrames(30);
            Assert.True(respawned.IsActive());
            Assert.Equal(6f, respawned.transform.position.x, 1);
            Assert.Equal(AIStatus.AIActionStates.Patrolling, respawned.GetComponent<AIBrain>().AIActionState.CurrentState);

            // The save keeps the spawner's spawned flag.
            LevelSave save = new LevelSave();
            // The save is triggered with an empty second argument. The spawner's flag is read
            // under its SpawnerUUID and must be true.
            GameEvents.SaveGame.Trigger(save, "");
            Assert.True(save.EnemySpawnersDictionary[spawner.SpawnerUUID]);
        }

        [Fact]
        public void EnemyZoneWakesItsEnemyWhileThePlayerIsInside()
        {
            EnemySpawner spawner = null;
            Character player = StartLevel(scene =>
            {
                Prefabs.Ground(new Vector2(0f, -0.5f), new Vector2(40f, 1f));
                spawner = EnemyPrefabs.Spawner(new Vector3(8f, 0f, 0f), PooledTypes.Types.Sentinel, false);
                // Not active from the start, so only the zone below switches its enemy on and off.
                Set(spawner, "_activeFromStart", false);
                GameObject zone = new GameObject("EnemyZone");
                zone.SetActive(false);
                // Worked numbers: a 6 by 4 box centred at (6, 1) spans x 3 to 9 and y -1 to 3, so
                // the spawner at x 8 lies inside.
                zone.transform.position = new Vector3(6f, 1f, 0f);
                BoxCollider2D box = zone.AddComponent<BoxCollider2D>();
                box.isTrigger = true;
                box.size = new Vector2(6f, 4f);
                // One entry, naming this spawner.
                Set(zone.AddComponent<EnemyZone>(), "_enemies", new System.Collections.Generic.List<EnemyZone.Enemy> { new EnemyZone.Enemy { Spawner = spawner } });
                // Activated only after its field is set, so the zone starts with its enemy list.
                zone.SetActive(true);
            }, pools: () => Prefabs.UsePrefab(PooledTypes.Types.Sentinel, EnemyPrefabs.Sentinel()));
            // The spawner has already put out its enemy during StartLevel, but the enemy is not
            // active yet.
            Character sentinel = spawner.CurrentSpawnedObject.GetComponent<Character>();
            AIBrain brain = sentinel.GetComponent<AIBrain>();
            // After 60 frames with the player outside the zone, the enemy is inactive and waiting
            // for activation.
            RunFrames(60);
            Assert.False(sentinel.IsActive());
            Assert.Equal(AIStatus.AIActionStates.WaitActivation, brain.AIActionState.CurrentState);

            // The player walks into the zone: the enemy wakes and, on screen, starts.
            InputSystem.Press("<Keyboard>/d");
            // d is held, with a budget of 300, until the enemy turns active, which is when the
            // player is in the zone.
            RunUntil(() => sentinel.IsActive(), 300);
            InputSystem.Release("<Keyboard>/d");
            // The brain must then leave WaitActivation within 120 frames.
            RunUntil(() => brain.AIActionState.CurrentState != AIStatus.AIActionStates.WaitActivation, 120);

            // He walks out: after the zone's delay the enemy sleeps again.
            InputSystem.Press("<Keyboard>/a");
            // He walks left to x below 2, one unit past the zone's left edge at 3.
            RunUntil(() => player.transform.position.x < 2f, 300);
            InputSystem.Release("<Keyboard>/a");
            // After 100 frames, enough for the zone's delay, the enemy must be inactive.
            RunFrames(100);
            Assert.False(sentinel.IsActive());
        }

        [Fact]
        public void EnemyCreatorPrintsOneEnemyWhenSwitched()
        {
            EnemyCreatorEngine creator = null;
            StartLevel(scene =>
            {
                Prefabs.Ground(new Vector2(0f, -0.5f), new Vector2(40f, 1f));
                // The creator at x 6 is activated here, since EnemyCreator returns it inactive.
                creator = EnemyPrefabs.EnemyCreator(PooledTypes.Types.Sentinel, new Vector3(6f, 0f, 0f));
                creator.gameObject.SetActive(true);
            }, pools: () => Prefabs.UsePrefab(PooledTypes.Types.Sentinel, EnemyPrefabs.Sentinel()));
            // Built with _spawnOnStart false, so nothing has been printed yet.
            Assert.False(creator.Spawned);

            // Its lever switches it: after the build the enemy comes out and patrols.
            EnemyCreatorActiveElement element = creator.GetComponent<EnemyCreatorActiveElement>();
            // The null is cast to select the overload that takes an ActiveElement, so the switch
            // has no source element.
            element.Switch((ActiveElement)null);
            // The build time is 1; the wait for the spawn has a budget of 180 frames.
            RunUntil(() => creator.Spawned, 180);
            GameObject enemy = creator.CurrentSpawnedObject;
            // The printed enemy must reach Patrolling within 60 frames.
            RunUntil(() => enemy.GetComponent<AIBrain>().AIActionState.CurrentState == AIStatus.AIActionStates.Patrolling, 60);
            Assert.True(enemy.GetComponent<Character>().IsActive());
            Assert.Equal(6f, enemy.transform.position.x, 1);

            // While it lives, switching again prints no other.
            element.Switch((ActiveElement)null);
            // 180 frames, well past the build time, and the creator must still hold the same
            // object.
            RunFrames(180);
            Assert.Same(enemy, creator.CurrentSpawnedObject);
            LevelSave save = new LevelSave();
            GameEvents.SaveGame.Trigger(save, "");
            // The save marks the creator spawned under its SpawnerUUID.
            Assert.True(save.EnemySpawnersDictionary[creator.SpawnerUUID]);
        }

        /// <summary>A pecking bird as the level scene holds it: a trigger, its pecking and flying skeletons.</summary>
        static Bird PeckingBird(Vector3 position)
        {
            GameObject go = new GameObject("Bird");
            // Inactive while its fields are set, then switched on at the end, so the Bird starts
            // with them.
            go.SetActive(false);
            go.transform.position = position;
            go.AddComponent<CircleCollider2D>().isTrigger = true;
            go.AddComponent<UUID>();
            Bird bird = go.AddComponent<Bird>();
            // Each skeleton child is named after the field it fills.
            foreach (string part in new[] { "_peckingBirdSkeleton", "_flyingBirdSkeleton" })
            {
                GameObject skeleton = new GameObject(part);
                skeleton.transform.SetParent(go.transform, false);
                Set(bird, part, skeleton.AddComponent<SkeletonAnimation>());
            }
            // Flight angles from 45 to 135 degrees, with linear acceleration and deceleration
            // curves.
            Set(bird, "_flightMinAngle", 45f);
            Set(bird, "_flightMaxAngle", 135f);
            Set(bird, "_flightAccelerationCurve", AnimationCurve.Linear(0f, 0f, 1f, 1f));
            Set(bird, "_flyingAnimationDecelerationCurve", AnimationCurve.Linear(0f, 0f, 1f, 1f));
            go.SetActive(true);
            return bird;
        }

        [Fact]
        public void BirdTakesOffWhenThePlayerComesAndStaysFlownThroughSaves()
        {
            Bird bird = null;
            Character player = StartLevel(scene =>
            {
                Prefabs.Ground(new Vector2(0f, -0.5f), new Vector2(40f, 1f));
                // The bird at (3, 0.3), right of the origin, in level 2.
                bird = PeckingBird(new Vector3(3f, 0.3f, 0f));
            }, level: 2);
            GameManager.Instance.CreateDynamicLevelSave("", "");   // a checkpoint passed
            // 150 frames pass, then d is held until the scare message appears in the log, with a
            // budget of 300.
            RunFrames(150);
            InputSystem.Press("<Keyboard>/d");
            RunUntil(() => Logged("You just scared one bird"), 300);
            InputSystem.Release("<Keyboard>/d");
            RunFrames(120);
            // After 120 more frames the unlock message must have been logged, and the bird must be
            // above y 1, up from 0.3.
            Assert.True(Logged("You just unlocked: SCARE_BIRD"));
            Assert.True(bird.transform.position.y > 1f, "the bird flies off: " + bird.transform.position);

            LevelSave save = new LevelSave();
            GameEvents.SaveGame.Trigger(save, "");
            // The save marks the bird as activated under its ElementID.
            Assert.True(save.BirdsActivatedDictionary[bird.ElementID]);
            // Loading that save keeps it gone, and so does the next save.
            GameEvents.LoadGame.Trigger(save, "");
            // After that save is loaded, the bird's collider is disabled.
            Assert.False(bird.GetComponent<Collider2D>().enabled);
            LevelSave next = new LevelSave();
            // A save taken after the load still marks the bird.
            GameEvents.SaveGame.Trigger(next, "");
            Assert.True(next.BirdsActivatedDictionary[bird.ElementID]);
        }

        /// <summary>
        /// A flying bird as its pooled prefab holds it: a Spine skeleton with its flight animation
        /// and two skins, and the combined skin its stream fills.
        /// </summary>
        static GameObject FlyingBirdPrefab()
        {
            GameObject go = new GameObject("FlyingBird");
            go.SetActive(false);
            // The asset is created in memory. One animation and two skins are added to its
            // skeleton data directly, so skin index 0 is red and index 1 is blue.
            SkeletonDataAsset asset = ScriptableObject.CreateInstance<SkeletonDataAsset>();
            Spine.SkeletonData data = asset.GetSkeletonData(false);
            data.Animations.Add(new Spine.Animation("fly", 1f));
            data.Skins.Add(new Spine.Skin("red"));
            data.Skins.Add(new Spine.Skin("blue"));
            go.AddComponent<SkeletonAnimation>().skeletonDataAsset = asset;
            // CombinedSkin, from the Spine examples, is the component whose skinsToCombine the
            // test reads.
            go.AddComponent<Spine.Unity.Examples.CombinedSkin>();
            return go;
        }

        [Fact]
        public void ActivationTriggerStartsAStreamOfBirdGroupsThatCrossToTheEndBoxAndGoBackToThePool()
        {
            CharacterStreamGenerator stream = null;
            StartLevel(scene =>
            {
                Prefabs.Ground(new Vector2(0f, -0.5f), new Vector2(40f, 1f));
                GameObject go = new GameObject("BirdStream");
                go.SetActive(false);
                // The start box is on the stream's own object; the end box is on a separate
                // object.
                BoxCollider2D start = go.AddComponent<BoxCollider2D>(), end = new GameObject("End").AddComponent<BoxCollider2D>();
                start.isTrigger = end.isTrigger = true;
                // With the stream at the origin, the 2 by 2 start box spans x -6 to -4 and y 5 to
                // 7. The end box at (5, 6) spans x 4 to 6.
                start.offset = new Vector2(-5f, 6f);
                start.size = end.size = new Vector2(2f, 2f);
                end.transform.position = new Vector3(5f, 6f, 0f);
                stream = go.AddComponent<CharacterStreamGenerator>();
                // Finish runs while the object is inactive, before the private fields are set.
                Prefabs.Finish(go);
                // Not active on start, so only the activation trigger starts the stream.
                Set(stream, "_activeOnStart", false);
                Set(stream, "_modelCharacter", PooledTypes.Types.FlyingBird);
                // Min and max are both 4, so each bird flies at 4, against a normal velocity of 2.
                // The asserted time scale of 2 matches 4 / 2.
                Set(stream, "_minVelocity", 4f);
                Set(stream, "_maxVelocity", 4f);
                Set(stream, "_normalVelocity", 2f);
                // Groups of exactly two birds, two spawns and half a second between groups, so the
                // test expects four birds in all.
                Set(stream, "_minGroupSize", 2);
                Set(stream, "_maxGroupSize", 2);
                Set(stream, "_minTimeBetweenGroups", 0.5f);
                Set(stream, "_maxTimeBetweenGroups", 0.5f);
                Set(stream, "_minNumberSpawns", 2);
                Set(stream, "_maxNumberSpawns", 2);
                Set(stream, "_generatorBox", start);
                Set(stream, "_endBox", end);
                // One skin group listing indexes 0 and 1, which are red and blue.
                Set(stream, "_skinGroups", new System.Collections.Generic.List<CharacterStreamGenerator.SkinGroup> { new CharacterStreamGenerator.SkinGroup { SkinIndexes = new System.Collections.Generic.List<int> { 0, 1 } } });
                go.SetActive(true);
                // The ActivationTrigger at x 1.5 reacts to the player layer and enables this
                // stream.
                Zone<ActivationTrigger>(1.5f, zone => Set(zone, "_characterStreamGeneratorToEnable", new System.Collections.Generic.List<CharacterStreamGenerator> { stream }));
            }, pools: () => Prefabs.UsePrefab(PooledTypes.Types.FlyingBird, FlyingBirdPrefab()));
            // Birds are counted as the SkeletonAnimation components under the stream's object.
            SkeletonAnimation[] Birds() => stream.GetComponentsInChildren<SkeletonAnimation>();
            RunFrames(60);
            // After 60 frames, with the player not yet moving, there are no birds.
            Assert.Empty(Birds());

            // The player starts it: a group of two comes out of the generator box.
            InputSystem.Press("<Keyboard>/d");
            // d is held until exactly two birds are present, with a budget of 300.
            RunUntil(() => Birds().Length == 2, 300);
            InputSystem.Release("<Keyboard>/d");
            foreach (SkeletonAnimation bird in Birds())
            {
                // Each bird of the first group starts inside the generator box, with time scale 2,
                // the fly animation on track 0, and one skin that is red or blue.
                Assert.True(stream.GeneratorBox.bounds.Contains(bird.transform.position), "starts in its box: " + bird.transform.position);
                Assert.Equal(2f, bird.timeScale);
                Assert.Equal("fly", bird.AnimationState.GetCurrent(0).Animation.Name);
                Assert.Contains(Assert.Single(bird.GetComponent<Spine.Unity.Examples.CombinedSkin>().skinsToCombine), new[] { "red", "blue" });
            }

            // Two groups in all fly to the end box and go back to the pool.
            var seen = new System.Collections.Generic.HashSet<SkeletonAnimation>(Birds());
            // The count starts at the two birds already seen.
            int spawned = 2;
            float farthest = float.MinValue;
            for (int frame = 0; frame < 600; frame++)
            {
                RunFrames(1);
                var now = new System.Collections.Generic.HashSet<SkeletonAnimation>(Birds());
                foreach (SkeletonAnimation bird in now)
                {
                    // Each frame is compared only with the frame before, so a bird object that
                    // left and came back counts again as a new spawn.
                    if (!seen.Contains(bird)) spawned++;
                    farthest = Mathf.Max(farthest, bird.transform.position.x);
                }
                seen = now;
            }
            // Four birds in all, the farthest past x 3.5, near the end box that begins at 4, and
            // none left after 600 frames.
            Assert.Equal(4, spawned);
            Assert.True(farthest > 3.5f, "farthest x " + farthest);
            Assert.Empty(Birds());
        }

        // ------------------------------------------------------------------ J23 dark light

        /// <summary>
        /// The level's walkable grid for the dark light (the graph DarkLightSpawnerV2 names), in the
        /// master scene's A* object as the level data holds it; ground makes its nodes unwalkable.
        /// </summary>
        static Pathfinding.GridGraph DarkLightGraph(Vector3 center, int width, int depth)
        {
            // Added to the data of the active A* object.
            var graph = (Pathfinding.GridGraph)AstarPath.active.data.AddGraph(typeof(Pathfinding.GridGraph));
            graph.name = "TraversableWalkable";
            graph.center = center;
            graph.width = width;
            graph.depth = depth;
            // Ground blocks nodes, using a collision diameter of 0.9.
            graph.collision.mask = 1 << GameLayersAndTags.L_GROUND;
            graph.collision.diameter = 0.9f;
            return graph;
        }

        /// <summary>A dark light spawner as the level scene holds it: its source collider and effects.</summary>
        static DarkLightSpawnerV2 DarkLightSpawner(Vector3 position)
        {
            // Inactive while it is set up, and switched on at the end.
            GameObject go = new GameObject("DarkLightSpawner");
            go.SetActive(false);
            go.transform.position = position;
            go.AddComponent<UUID>();
            DarkLightSpawnerV2 spawner = go.AddComponent<DarkLightSpawnerV2>();
            Set(spawner, "_activeFromStart", true);
            Set(spawner, "_lightZoneMask", (LayerMask)(1 << GameLayersAndTags.L_LIGHT_ZONE));
            // The source collider is a default circle on the spawner itself.
            Set(spawner, "_sourceCollider", go.AddComponent<CircleCollider2D>());
            GameObject source = new GameObject("SourceVFX");
            source.transform.SetParent(go.transform, false);
            // The source effects sit on a child.
            Set(spawner, "_sourceVfx", source.AddComponent<DarkLightSourceVisualEffectsV2>());
            go.SetActive(true);
            return spawner;
        }

        [Fact]
        public void DarkLightAgentGrowsItsTrailAlongAnAStarPathToThePlayer()
        {
            DarkLightSpawnerV2 spawner = null;
            Character player = StartLevel(scene =>
            {
                Prefabs.Ground(new Vector2(0f, -0.5f), new Vector2(40f, 1f));
                // The V2 spawner at (-6, 1).
                spawner = DarkLightSpawner(new Vector3(-6f, 1f, 0f));
            }, pools: () =>
            {
                // A walkable grid 20 by 6 centred at (0, 2), built before the level plays.
                DarkLightGraph(new Vector3(0f, 2f, 0f), 20, 6);
                Prefabs.UsePrefab(PooledTypes.Types.DarkLightAgent, EnemyPrefabs.DarkLightAgent());
                Prefabs.UsePrefab(PooledTypes.Types.DarkLightNode, EnemyPrefabs.DarkLightNode());
            });
            // The spawner has already put out its agent during StartLevel.
            DarkLightAgentV2 agent = spawner.CurrentSpawnedObject.GetComponent<DarkLightAgentV2>();
            // The player's dark light sense: a trigger circle on a child of his.
            GameObject sense = new GameObject("DarkLightDistance");
            sense.SetActive(false);
            // On the player's own layer.
            sense.layer = player.gameObject.layer;
            sense.transform.SetParent(player.transform, false);
            sense.transform.localPosition = Vector3.up;
            CircleCollider2D senseCircle = sense.AddComponent<CircleCollider2D>();
            senseCircle.isTrigger = true;
            // A trigger circle of radius 4, one unit above his feet. The NearDarkLightEvent
            // listener is registered after it is switched on.
            senseCircle.radius = 4f;
            sense.AddComponent<DarkLightDistanceController>();
            sense.SetActive(true);
            MoreMountains.Tools.MMEventManager.AddListener<GameEvents.NearDarkLightEvent>(this);
            // The agent starts exactly at the spawner's position, and active.
            Assert.Equal(new Vector3(-6f, 1f, 0f), agent.transform.position);
            Assert.True(agent.Active);

            // It follows its A* path to the player, leaving a trail of dark nodes on the grid, and its touch kills him.
            MoreMountains.Tools.MMEventManager.AddListener<GameEvents.CharacterDeathEvent>(this);
            // Waits up to 900 frames for the player's death event.
            RunUntil(() => _deaths.Contains(player.CharacterID), 900);
            Assert.Equal(DieAbility.DeathType.DarkLight, player.GetComponent<DieAbility>().LastDeathType);
            // The sense must have reported the dark light closer than 2.
            Assert.True(_nearestDarkLight < 2f, "nearest dark light sensed at " + _nearestDarkLight);
            var trail = new System.Collections.Generic.List<DarkLightNodeSupport>();
            // Walks from the current node through its fathers up to the root, so the list runs
            // from current to root.
            for (DarkLightNodeSupport node = agent.GetCurrentNode(); node != null; node = node.FatherNode) trail.Add(node);
            Assert.Same(agent.GetRootNode(), trail[^1]);
            // At least five nodes. Each node's grid node carries the dark light ground tag, and
            // consecutive nodes lie under 1.5 apart, so each step is to a neighbour: 1 straight,
            // about 1.41 diagonally on a unit grid.
            Assert.True(trail.Count >= 5, "trail of " + trail.Count);
            for (int i = 0; i < trail.Count; i++)
            {
                Assert.Equal(GameLayersAndTags.AS_T_DARK_LIGHT_GROUND, trail[i].GridNode.Tag);
                if (i > 0) Assert.True(Vector3.Distance((Vector3)trail[i].GridNode.position, (Vector3)trail[i - 1].GridNode.position) < 1.5f);
            }
            // Every DarkLightNodeV2 in the scene is on this chain.
            Assert.Equal(trail.Count, Object.FindObjectsOfType<DarkLightNodeV2>().Length);
        }

        static int TrailLength(DarkLightAgentV2 agent)
        {
            // Counts from the current node toward the root and stops at the first node that is not
            // alive. A cut trail counts only the part still attached, and a null current node
            // gives 0.
            int n = 0;
            for (DarkLightNodeSupport node = agent.GetCurrentNode(); node != null && node.Alive; node = node.FatherNode) n++;
            return n;
        }

        /// <summary>A light (layer LightZone) of the given size put down at the position.</summary>
        static GameObject Light(Vector3 position, float size)
        {
            // A square box of the given side on the LightZone layer, with a kinematic body.
            GameObject light = new GameObject("Light");
            light.layer = GameLayersAndTags.L_LIGHT_ZONE;
            light.transform.position = position;
            light.AddComponent<BoxCollider2D>().size = new Vector2(size, size);
            light.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
            return light;
        }

        [Fact]
        public void DarkLightAgentWaitingToRespawnIsSavedAsSpawnedAndComesBackOnLoad()
        {
            DarkLightSpawnerV2 spawner = null;
            StartLevel(scene =>
            {
                Prefabs.Ground(new Vector2(0f, -0.5f), new Vector2(40f, 1f));
                spawner = DarkLightSpawner(new Vector3(-8f, 1f, 0f));
            }, pools: () =>
            {
                // A 24 by 6 grid, wider than in the trail test.
                DarkLightGraph(new Vector3(0f, 2f, 0f), 24, 6);
                Prefabs.UsePrefab(PooledTypes.Types.DarkLightAgent, EnemyPrefabs.DarkLightAgent());
                Prefabs.UsePrefab(PooledTypes.Types.DarkLightNode, EnemyPrefabs.DarkLightNode());
            });
            // Spawned at start.
            Assert.True(spawner.Spawned);

            // Given back with a respawn pending: the save taken meanwhile counts it as spawned.
            spawner.ResetDarkLightAgent(true);
            Assert.False(spawner.Spawned);
            LevelSave save = new LevelSave();
            GameEvents.SaveGame.Trigger(save, "");
            // The save still records the spawner as spawned.
            Assert.True(save.EnemySpawnersDictionary[spawner.SpawnerUUID]);

            // Loading that save brings it back.
            GameEvents.LoadGame.Trigger(save, "");
            // After the load, the spawner spawns again within 600 frames, and the agent is active.
            RunUntil(() => spawner.Spawned, 600);
            Assert.True(spawner.CurrentSpawnedObject.activeSelf);
        }

        [Fact]
        public void LightOnTheTrailRootKillsTheAgentWhichRespawnsUnlessItsSpawnerIsLit()
        {
            DarkLightSpawnerV2 spawner = null;
            StartLevel(scene =>
            {
                Prefabs.Ground(new Vector2(0f, -0.5f), new Vector2(40f, 1f));
                spawner = DarkLightSpawner(new Vector3(-8f, 1f, 0f));
                // Respawns after its agent dies.
                Set(spawner, "_respawnOnDeath", true);
            }, pools: () =>
            {
                DarkLightGraph(new Vector3(0f, 2f, 0f), 24, 6);
                Prefabs.UsePrefab(PooledTypes.Types.DarkLightAgent, EnemyPrefabs.DarkLightAgent());
                Prefabs.UsePrefab(PooledTypes.Types.DarkLightNode, EnemyPrefabs.DarkLightNode());
            });
            MoreMountains.Tools.MMEventManager.AddListener<GameEvents.CharacterDeathEvent>(this);
            DarkLightAgentV2 agent = spawner.CurrentSpawnedObject.GetComponent<DarkLightAgentV2>();
            // Waits until the live trail has at least three nodes.
            RunUntil(() => TrailLength(agent) >= 3, 600);

            // A small light on the root, clear of the spawner: the agent dies and a new one starts.
            GameObject light = Light((Vector3)agent.GetRootNode().GridNode.position, 0.2f);
            // The agent must die within 10 frames. The light is removed so that it does not kill
            // the respawned agent.
            RunUntil(() => _deaths.Contains(agent.DarkAgentID), 10);
            Object.Destroy(light);
            // A new agent with a live trail of at least two nodes.
            RunUntil(() => spawner.CurrentSpawnedObject != null && TrailLength(spawner.CurrentSpawnedObject.GetComponent<DarkLightAgentV2>()) >= 2, 600);
            agent = spawner.CurrentSpawnedObject.GetComponent<DarkLightAgentV2>();
            Assert.False(agent.Dead);

            // A light over the root and the spawner: the agent dies for good.
            _deaths.Clear();
            // A 2 by 2 light on the spawner covers both the root and the source. It stays in
            // place.
            Light(spawner.transform.position, 2f);
            RunUntil(() => _deaths.Contains(agent.DarkAgentID), 10);
            RunFrames(120);
            // After 120 frames the spawner is not spawned.
            Assert.False(spawner.IsSpawned());
        }

        [Fact]
        public void BlownBreakableWallOpensTheGraphAndLetsItsDarkLightOut()
        {
            DarkLightSpawnerV2 spawner = null;
            DarkLightExplosionTriggerActiveElement breakable = null;
            Pathfinding.GridGraph graph = null;
            StartLevel(scene =>
            {
                Prefabs.Ground(new Vector2(0f, -0.5f), new Vector2(40f, 1f));
                spawner = DarkLightSpawner(new Vector3(-8f, 1f, 0f));
                // Does not spawn on start, so the agent comes out only when the wall is blown.
                Set(spawner, "_spawnOnStart", false);
                // Ground 1 by 4 at (-5, 2), spanning x -5.5 to -4.5 and y 0 to 4, between the
                // spawner at -8 and the origin.
                GameObject wall = Prefabs.Ground(new Vector2(-5f, 2f), new Vector2(1f, 4f));
                // The rubble starts hidden.
                GameObject rubble = new GameObject("Rubble");
                rubble.SetActive(false);
                GameObject go = new GameObject("BreakableWall");
                go.SetActive(false);
                go.transform.position = new Vector3(-5f, 2f, 0f);
                go.AddComponent<UUID>();
                BoxCollider2D panel = go.AddComponent<BoxCollider2D>();
                panel.isTrigger = true;
                // A 2 by 4 trigger panel covering the wall.
                panel.size = new Vector2(2f, 4f);
                breakable = go.AddComponent<DarkLightExplosionTriggerActiveElement>();
                Set(breakable, "_intactWalls", new System.Collections.Generic.List<GameObject> { wall });
                Set(breakable, "_destroyedWalls", new System.Collections.Generic.List<GameObject> { rubble });
                Set(breakable, "_darkLightSpawner", spawner);
                Set(breakable, "_foregroundPanel", panel);
                // An empty particle list, so there are no effects to play.
                Set(breakable, "_explosionParticles", new System.Collections.Generic.List<ParticleSystem>());
                go.SetActive(true);
            }, pools: () =>
            {
                graph = DarkLightGraph(new Vector3(0f, 2f, 0f), 24, 6);
                Prefabs.UsePrefab(PooledTypes.Types.DarkLightAgent, EnemyPrefabs.DarkLightAgent());
                Prefabs.UsePrefab(PooledTypes.Types.DarkLightNode, EnemyPrefabs.DarkLightNode());
            });
            // The node nearest (-5, 1.5), which lies inside the wall.
            Pathfinding.GraphNode AtWall() => AstarPath.active.GetNearest(new Vector3(-5f, 1.5f, 0f)).node;
            // Waits for the graph's nodes and the scan message in the log.
            RunUntil(() => graph.nodes != null && Logged("Scanned all graphs"), 120);
            // Before the blast the wall's node is blocked and nothing has spawned.
            Assert.False(AtWall().Walkable);
            Assert.False(spawner.IsSpawned());

            // After the switch the node must turn walkable within 120 frames, and the spawner must
            // be spawned.
            breakable.Switch((ActiveElement)null);
            RunUntil(() => AtWall().Walkable, 120);
            Assert.True(spawner.IsSpawned());
            LevelSave save = new LevelSave();
            GameEvents.SaveGame.Trigger(save, "");
            // The save records the breakable under its UUID ID as true.
            Assert.True(save.ActiveElementsDictionary[breakable.GetComponent<UUID>().ID]);
        }

        /// <summary>A dark light blob as the level scene holds it (layer DarkLight, tag Dark Light Blob), on from the start.</summary>
        static DarkLightBlob Blob(Vector3 position)
        {
            GameObject go = new GameObject("DarkLightBlob");
            go.SetActive(false);
            go.layer = GameLayersAndTags.L_DARK_LIGHT;
            go.tag = GameLayersAndTags.T_DARK_LIGHT_BLOB;
            go.transform.position = position;
            go.AddComponent<UUID>();
            BoxCollider2D box = go.AddComponent<BoxCollider2D>();
            // A 1 by 2 box; the blob is given an empty array of little nodes and a linear fade
            // curve.
            box.size = new Vector2(1f, 2f);
            DarkLightBlob blob = go.AddComponent<DarkLightBlob>();
            blob.ActiveOnStart = true;
            Set(blob, "_collider", box);
            Set(blob, "_sfx", go.AddComponent<DarkLightAgentSoundEffects>());
            Set(blob, "_lnNodes", new DarkLightBlob.LittleNode[0]);
            Set(blob, "_deathFadeCurve", AnimationCurve.Linear(0f, 0f, 1f, 1f));
            go.SetActive(true);
            return blob;
        }

        [Fact]
        public void DarkLightBlobKillsOnTouchAndAlternativeFireClearsTheOnesOnScreen()
        {
            DarkLightBlob near = null, far = null;
            Character player = StartLevel(scene =>
            {
                // Ground 60 wide, so it reaches under the far blob at -20.
                Prefabs.Ground(new Vector2(0f, -0.5f), new Vector2(60f, 1f));
                // The near blob is at x 2, right of the player; the far one is at -20, away from
                // the origin view.
                near = Blob(new Vector3(2f, 1f, 0f));
                far = Blob(new Vector3(-20f, 1f, 0f));
            });
            // On from the start.
            Assert.True(near.Active);
            MoreMountains.Tools.MMEventManager.AddListener<GameEvents.CharacterDeathEvent>(this);
            RunFrames(10);
            // d is held until the player's death event, with a budget of 240.
            InputSystem.Press("<Keyboard>/d");
            RunUntil(() => _deaths.Contains(player.CharacterID), 240);
            InputSystem.Release("<Keyboard>/d");
            Assert.Equal(DieAbility.DeathType.DarkLight, player.GetComponent<DieAbility>().LastDeathType);

            // Alternative fire at his position. After 60 frames the near blob is off and its
            // collider disabled, while the far blob is untouched.
            GameEvents.AlternativeFireExplosion.Trigger(player.transform.position);
            RunFrames(60);
            Assert.False(near.Active);
            Assert.False(near.GetComponent<Collider2D>().enabled);
            Assert.True(far.Active);
            Assert.True(far.GetComponent<Collider2D>().enabled);
        }

        [Fact]
        public void AmbientSpriteStaysDarkWhileAnyDarkLightIsInItsZone()
        {
            // Boots with no level.
            Boot();
            GameObject zone = new GameObject("Ambient");
            zone.SetActive(false);
            zone.transform.position = new Vector3(100f, 0f, 0f);   // off the menu camera, whose threat markers only a level pools
            zone.AddComponent<BoxCollider2D>().isTrigger = true;
            zone.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
            SpriteRenderer sprite = zone.AddComponent<SpriteRenderer>();
            // A material with a null shader is set as the shared material. Reading
            // Renderer.material then gives the renderer its own instance, kept as original for the
            // comparisons.
            sprite.sharedMaterial = new Material((Shader)null);
            Material original = sprite.material, dark = new Material((Shader)null);
            DarkLightAmbientEffect effect = zone.AddComponent<DarkLightAmbientEffect>();
            Set(effect, "_spriteRenderer", sprite);
            Set(effect, "_darkLightAmbientMaterial", dark);
            zone.SetActive(true);
            // Uses the prefab object itself, not a copy, placed x units right of the zone and
            // switched on.
            GameObject DarkNode(float x)
            {
                GameObject node = EnemyPrefabs.DarkLightNode();
                node.transform.position = new Vector3(100f + x, 0f, 0f);
                node.SetActive(true);
                return node;
            }
            // Two rounds, to show the effect darkens again after it has cleared. Nodes at 100 and
            // 100.2 lie in the zone's default 1 by 1 box (x 99.5 to 100.5): dark while both are
            // in, still dark with one, original with none.
            for (int round = 0; round < 2; round++)
            {
                GameObject a = DarkNode(0f), b = DarkNode(0.2f);
                RunFrames(2);
                Assert.Same(dark, sprite.material);
                // Moved to 110, out of the zone.
                a.transform.position = new Vector3(110f, 0f, 0f);
                RunFrames(2);
                Assert.Same(dark, sprite.material);
                b.transform.position = new Vector3(110f, 0f, 0f);
                RunFrames(2);
                Assert.Same(original, sprite.material);
            }
        }

        // ------------------------------------------------------------------ J23 dark light, first generation

        /// <summary>
        /// The first generation's pools: a level that uses DarkLightSpawner pools its agent and
        /// node prefabs under the same keys as the second generation.
        /// </summary>
        static void UseV1DarkLightPrefabs()
        {
            // The first-generation agent has the same layer, tag and 0.5 trigger box as the
            // second.
            GameObject agent = new GameObject("DarkLightAgent");
            agent.SetActive(false);
            agent.layer = GameLayersAndTags.L_DARK_LIGHT;
            agent.tag = GameLayersAndTags.T_DARK_LIGHT_AGENT;
            BoxCollider2D bounds = agent.AddComponent<BoxCollider2D>();
            bounds.size = new Vector2(0.5f, 0.5f);
            bounds.isTrigger = true;
            agent.AddComponent<Pathfinding.Seeker>();
            Set(agent.AddComponent<DarkLightAgent>(), "_boundsCollider", bounds);   // brings its visual effects and UUID
            Prefabs.Finish(agent);
            // Registered under the same pool key as the V2 agent.
            Prefabs.UsePrefab(PooledTypes.Types.DarkLightAgent, agent);

            GameObject node = new GameObject("DarkLightNode");
            node.SetActive(false);
            node.layer = GameLayersAndTags.L_DARK_LIGHT;
            node.tag = GameLayersAndTags.T_DARK_LIGHT_NODE;
            node.AddComponent<UUID>();
            // The node box is 0.5 by 0.5, half the V2 node's side.
            node.AddComponent<BoxCollider2D>().size = new Vector2(0.5f, 0.5f);
            Set(node.AddComponent<DarkLightNode>(), "_lightLayerMask", (LayerMask)(1 << GameLayersAndTags.L_LIGHT_ZONE));   // brings its visual effects
            // Finished while inactive, then pooled under the DarkLightNode key.
            Prefabs.Finish(node);
            Prefabs.UsePrefab(PooledTypes.Types.DarkLightNode, node);
        }

        /// <summary>A first-generation dark light spawner as the level scene holds it: its source collider and effects.</summary>
        static DarkLightSpawner DarkLightSpawnerV1(Vector3 position, bool spawnOnStart = true)
        {
            GameObject go = new GameObject("DarkLightSpawner");
            go.SetActive(false);
            go.transform.position = position;
            go.AddComponent<UUID>();
            DarkLightSpawner spawner = go.AddComponent<DarkLightSpawner>();
            // spawnOnStart chooses whether the agent comes out when the level starts.
            Set(spawner, "_spawnOnStart", spawnOnStart);
            Set(spawner, "_lightZoneMask", (LayerMask)(1 << GameLayersAndTags.L_LIGHT_ZONE));
            Set(spawner, "_sourceCollider", go.AddComponent<CircleCollider2D>());
            // Finished before it is switched on, unlike the V2 spawner.
            Prefabs.Finish(go);
            go.SetActive(true);
            return spawner;
        }

        static System.Collections.Generic.List<DarkLightNode> TrailV1(DarkLightAgent agent)
        {
            var trail = new System.Collections.Generic.List<DarkLightNode>();
            // Stops at the first dead node, so the list holds only the live part, from current to
            // root.
            for (DarkLightNode node = agent.GetCurrentNode(); node != null && node.Alive; node = node.FatherNode) trail.Add(node);
            return trail;
        }

        [Fact]
        public void FirstGenerationAgentGrowsItsTrailAlongAnAStarPathToThePlayer()
        {
            DarkLightSpawner spawner = null;
            Character player = StartLevel(scene =>
            {
                Prefabs.Ground(new Vector2(0f, -0.5f), new Vector2(40f, 1f));
                spawner = DarkLightSpawnerV1(new Vector3(-6f, 1f, 0f));
            }, pools: () =>
            {
                DarkLightGraph(new Vector3(0f, 2f, 0f), 20, 6);
                UseV1DarkLightPrefabs();
            });
            DarkLightAgent agent = spawner.CurrentSpawnedObject.GetComponent<DarkLightAgent>();
            // The source is active.
            Assert.True(spawner.IsSourceActive());
            // Waits up to 900 frames until the agent is past x -1, 5 units from its start.
            RunUntil(() => agent.transform.position.x > -1f, 900);

            System.Collections.Generic.List<DarkLightNode> trail = TrailV1(agent);
            Assert.Same(agent.GetRootNode(), trail[^1]);
            Assert.True(trail.Count >= 5, "trail of " + trail.Count);
            for (int i = 1; i < trail.Count; i++)
            {
                // Each node's children include the node before it in the list.
                Assert.Contains(trail[i - 1], trail[i].ChildrenNodes);
                // Original positions under 1.5 apart, so each step is to a neighbour.
                Assert.True(Vector2.Distance(trail[i].OriginalPosition, trail[i - 1].OriginalPosition) < 1.5f);
            }
        }

        [Fact]
        public void FirstGenerationLightCutsTheTrailBackAndOnTheRootKillsTheAgentWhichRespawnsUnlessLit()
        {
            DarkLightSpawner spawner = null;
            StartLevel(scene =>
            {
                Prefabs.Ground(new Vector2(0f, -0.5f), new Vector2(40f, 1f));
                spawner = DarkLightSpawnerV1(new Vector3(-8f, 1f, 0f));
                Set(spawner, "_respawnOnDeath", true);
                // Shrinks the source circle to radius 0.1, so a light near the root can stay clear
                // of it.
                spawner.GetComponent<CircleCollider2D>().radius = 0.1f;
            }, pools: () =>
            {
                DarkLightGraph(new Vector3(0f, 2f, 0f), 24, 6);
                UseV1DarkLightPrefabs();
            });
            MoreMountains.Tools.MMEventManager.AddListener<GameEvents.CharacterDeathEvent>(this);
            DarkLightAgent agent = spawner.CurrentSpawnedObject.GetComponent<DarkLightAgent>();
            // Waits for six live nodes.
            RunUntil(() => TrailV1(agent).Count >= 6, 900);

            // A light on a node of the trail cuts it there: the agent goes back to the node before.
            System.Collections.Generic.List<DarkLightNode> trail = TrailV1(agent);
            // The list runs from current to root, so trail[Count - 4] is fourth from the root end:
            // with six nodes it is index 2. Its father is trail[^3].
            DarkLightNode cut = trail[trail.Count - 4];
            GameObject light = Light(cut.transform.position, 0.1f);
            // One frame later the cut node is dead, and the agent's current node is the cut node's
            // father, or the root if it had none.
            RunFrames(1);
            Assert.False(cut.Alive);
            Assert.Equal(cut.FatherNode == null ? trail[^1] : trail[^3], agent.GetCurrentNode());
            Object.Destroy(light);

            // A light on the root's edge, clear of the small source: the agent dies and a new one starts.
            light = Light(agent.GetRootNode().transform.position + new Vector3(0.28f, 0f, 0f), 0.1f);
            RunUntil(() => _deaths.Contains(agent.DarkAgentID), 10);
            Object.Destroy(light);
            // The respawn must come within 60 frames; the new agent stands at (-8, 1).
            RunUntil(() => spawner.CurrentSpawnedObject != null && spawner.Spawned, 60);
            agent = spawner.CurrentSpawnedObject.GetComponent<DarkLightAgent>();
            Assert.False(agent.Dead);
            Assert.Equal(new Vector3(-8f, 1f, 0f), agent.transform.position);
            RunUntil(() => TrailV1(agent).Count >= 2, 600);

            // A light over the root and the spawner: the agent dies for good and the source goes out.
            _deaths.Clear();
            // A 2 by 2 light on the spawner, which stays in place.
            Light(spawner.transform.position, 2f);
            RunUntil(() => _deaths.Contains(agent.DarkAgentID), 10);
            RunFrames(120);
            Assert.False(spawner.IsSpawned());
            // The source collider is disabled and no first-generation nodes remain.
            Assert.False(spawner.GetComponent<CircleCollider2D>().enabled);
            Assert.Empty(Object.FindObjectsOfType<DarkLightNode>());
        }

        [Fact]
        public void FirstGenerationAgentFollowsItsDarkLightPathThenHuntsThePlayer()
        {
            DarkLightSpawner spawner = null;
            StartLevel(scene =>
            {
                Prefabs.Ground(new Vector2(0f, -0.5f), new Vector2(40f, 1f));
                spawner = DarkLightSpawnerV1(new Vector3(-8f, 1f, 0f));
                GameObject route = new GameObject("DarkLightPath");
                DarkLightPath path = route.AddComponent<DarkLightPath>();
                // The agent hunts once it reaches the end of the path.
                Set(path, "_huntAtTheEnd", true);
                foreach (Vector3 point in new[] { new Vector3(-7f, 4f, 0f), new Vector3(-4f, 4f, 0f) })
                {
                    Transform at = new GameObject("Node").transform;
                    at.SetParent(route.transform, false);
                    at.position = point;
                    // Nodes at (-7, 4) and (-4, 4), each with a pause time of -1, added to the
                    // list that GetNodes returns.
                    path.GetNodes().Add(new DarkLightPath.DarkLightNode { Position = at, AgentMovementPauseTime = -1f });
                }
                Set(spawner, "_darkLightPath", path);
            }, pools: () =>
            {
                DarkLightGraph(new Vector3(0f, 2f, 0f), 24, 6);
                UseV1DarkLightPrefabs();
            });
            Transform agent = spawner.CurrentSpawnedObject.transform;
            // The highest y is tracked every frame until the agent passes x -1.
            float highest = agent.position.y;
            RunUntil(() =>
            {
                highest = Mathf.Max(highest, agent.position.y);
                return agent.position.x > -1f;
            }, 1200);
            // It climbed above 3.3, toward the path's height of 4, and then came down below 2 to
            // hunt.
            Assert.True(highest > 3.3f, "highest y " + highest);
            Assert.True(agent.position.y < 2f, "down to the player: " + agent.position);
        }

        [Fact]
        public void AlternativeFireKillsTheFirstGenerationAgentOnScreenUnlessItsSpawnerMakesItInvincible()
        {
            DarkLightSpawner mortal = null, invincible = null;
            Character player = StartLevel(scene =>
            {
                Prefabs.Ground(new Vector2(0f, -0.5f), new Vector2(40f, 1f));
                // Mortal at x -7, respawning on death; invincible at x 7.
                mortal = DarkLightSpawnerV1(new Vector3(-7f, 1f, 0f));
                Set(mortal, "_respawnOnDeath", true);
                invincible = DarkLightSpawnerV1(new Vector3(7f, 1f, 0f));
                Set(invincible, "_invincible", true);
            }, pools: () =>
            {
                DarkLightGraph(new Vector3(0f, 2f, 0f), 24, 6);
                UseV1DarkLightPrefabs();
            });
            MoreMountains.Tools.MMEventManager.AddListener<GameEvents.CharacterDeathEvent>(this);
            DarkLightAgent agent = mortal.CurrentSpawnedObject.GetComponent<DarkLightAgent>(), other = invincible.CurrentSpawnedObject.GetComponent<DarkLightAgent>();
            // Both trails reach three live nodes.
            RunUntil(() => TrailV1(agent).Count >= 3 && TrailV1(other).Count >= 3, 600);

            // The mortal agent must die within 10 frames of the explosion.
            GameEvents.AlternativeFireExplosion.Trigger(player.transform.position);
            RunUntil(() => _deaths.Contains(agent.DarkAgentID), 10);
            RunFrames(60);
            // After 60 frames the invincible agent is not dead and keeps its trail of three or
            // more.
            Assert.DoesNotContain(other.DarkAgentID, _deaths);
            Assert.True(TrailV1(other).Count >= 3);
            // Its spawner, not lit, sends a new one.
            Assert.True(mortal.Spawned);
            // The new agent's trail is a single node.
            Assert.Single(TrailV1(mortal.CurrentSpawnedObject.GetComponent<DarkLightAgent>()));
        }

        /// <summary>A trigger zone (player layer) with the given component, as the level scene holds it.</summary>
        static T Zone<T>(float x, Action<T> setup) where T : Component
        {
            // Named after the component type, at (x, 1), with a default 1 by 1 trigger.
            GameObject go = new GameObject(typeof(T).Name);
            go.SetActive(false);
            go.transform.position = new Vector3(x, 1f, 0f);
            go.AddComponent<UUID>();
            go.AddComponent<BoxCollider2D>().isTrigger = true;
            T zone = go.AddComponent<T>();
            // Reacts only to the playable character layer.
            Set(zone, "_activationMask", (LayerMask)(1 << GameLayersAndTags.L_PLAYABLE_CHARACTER));
            // The setup runs before Finish and activation, so the zone starts with its fields.
            setup(zone);
            Prefabs.Finish(go);
            go.SetActive(true);
            return zone;
        }

        [Fact]
        public void FirstGenerationSpawnerTriggersSpawnAndRemoveTheAgentAndTheSaveKeepsWhichIsOut()
        {
            DarkLightSpawner spawner = null;
            StartLevel(scene =>
            {
                Prefabs.Ground(new Vector2(0f, -0.5f), new Vector2(40f, 1f));
                spawner = DarkLightSpawnerV1(new Vector3(-8f, 1f, 0f), spawnOnStart: false);
                var spawners = new System.Collections.Generic.List<DarkLightSpawner> { spawner };
                Zone<DarkLightSpawnerTrigger>(1.5f, zone => Set(zone, "_spawners", spawners));
                // The zone at 1.5 spawns and the one at 3 kills; both name the same spawner list.
                Zone<DarkLightSpawnerTrigger>(3f, zone => { Set(zone, "_spawners", spawners); Set(zone, "_kill", true); });
            }, pools: () =>
            {
                DarkLightGraph(new Vector3(0f, 2f, 0f), 24, 6);
                UseV1DarkLightPrefabs();
            });
            // Nothing is out before the player moves.
            Assert.False(spawner.Spawned);
            InputSystem.Press("<Keyboard>/d");
            // d is held; the spawner spawns at (-8, 1) once he reaches the first zone.
            RunUntil(() => spawner.Spawned, 120);
            Assert.Equal(new Vector3(-8f, 1f, 0f), spawner.CurrentSpawnedObject.transform.position);
            LevelSave save = new LevelSave();
            GameEvents.SaveGame.Trigger(save, "");
            // The save taken then marks the spawner true.
            Assert.True(save.EnemySpawnersDictionary[spawner.SpawnerUUID]);

            // He keeps walking into the kill zone. The agent is put away and a new save marks the
            // spawner false.
            RunUntil(() => !spawner.Spawned, 300);
            InputSystem.Release("<Keyboard>/d");
            Assert.False(spawner.CurrentSpawnedObject.activeSelf);
            LevelSave after = new LevelSave();
            GameEvents.SaveGame.Trigger(after, "");
            Assert.False(after.EnemySpawnersDictionary[spawner.SpawnerUUID]);

            // Loading the earlier save brings it back once the graphs are scanned.
            GameEvents.LoadGame.Trigger(save, "");
            // Loading the earlier save spawns the agent again within 300 frames, and it is active.
            RunUntil(() => spawner.Spawned, 300);
            Assert.True(spawner.CurrentSpawnedObject.activeSelf);
        }

        [Fact]
        public void ActivationTriggerResetsItsFirstGenerationDarkLightToTheSpawner()
        {
            DarkLightSpawner spawner = null;
            StartLevel(scene =>
            {
                Prefabs.Ground(new Vector2(0f, -0.5f), new Vector2(40f, 1f));
                spawner = DarkLightSpawnerV1(new Vector3(-8f, 1f, 0f));
                // An ActivationTrigger at x 2 that resets this spawner's dark light.
                Zone<ActivationTrigger>(2f, zone => Set(zone, "_darklightToReset", new System.Collections.Generic.List<DarkLightSpawner> { spawner }));
            }, pools: () =>
            {
                DarkLightGraph(new Vector3(0f, 2f, 0f), 24, 6);
                UseV1DarkLightPrefabs();
            });
            DarkLightAgent agent = spawner.CurrentSpawnedObject.GetComponent<DarkLightAgent>();
            // Waits for four live nodes, then d is held until the reset puts the agent away.
            RunUntil(() => TrailV1(agent).Count >= 4, 600);
            InputSystem.Press("<Keyboard>/d");
            RunUntil(() => !spawner.Spawned, 300);
            InputSystem.Release("<Keyboard>/d");
            // No first-generation nodes remain after the reset.
            Assert.Empty(Object.FindObjectsOfType<DarkLightNode>());

            // Within 30 frames a new agent is out at the spawner, with a single-node trail.
            RunUntil(() => spawner.Spawned, 30);
            agent = spawner.CurrentSpawnedObject.GetComponent<DarkLightAgent>();
            Assert.Equal(new Vector3(-8f, 1f, 0f), agent.transform.position);
            Assert.Single(TrailV1(agent));
        }
    }
}
