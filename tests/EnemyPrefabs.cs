using Spine.Unity;
using UnityEngine;
using Object = UnityEngine.Object;
using static Host.MasterScene;
using static SelveRa.EvbeLia.Tests.Prefabs;

namespace SelveRa.EvbeLia.Tests
{
    /// <summary>
    /// The game's enemy prefabs (engine assets, absent here), built as the prefabs hold them, in
    /// the style of Prefabs: the components with plain values, blank placeholders for the art.
    /// Each prefab is an inactive root.
    /// </summary>
    public static class EnemyPrefabs
    {
        static readonly int GroundMask = 1 << GameLayersAndTags.L_GROUND;

        /// <summary>
        /// The Sentinel: a walking enemy (layer AICharacter) with an AI brain, its vision (the V2
        /// rays the hunting drive reads), gap, obstacle and path sensors, and the activation,
        /// patrol, hunting, searching and alarm drives.
        /// </summary>
        public static GameObject Sentinel() => Walker("Sentinel", CharacterStatus.CharacterTypes.Sentinel);

        /// <summary>The Hunter: a walking enemy built like the Sentinel.</summary>
        public static GameObject Hunter() => Walker("Hunter", CharacterStatus.CharacterTypes.Hunter);

        /// <summary>The Drone: a flying enemy that moves along the A* graph named DroneGraph.</summary>
        public static GameObject Drone() => Walker("Drone", CharacterStatus.CharacterTypes.Drone);

        public const string DroneGraph = "DroneGraph";

        static GameObject Walker(string name, CharacterStatus.CharacterTypes type)
        {
            bool hunter = type == CharacterStatus.CharacterTypes.Hunter;
            bool drone = type == CharacterStatus.CharacterTypes.Drone;
            GameObject go = new GameObject(name);
            go.SetActive(false);
            go.layer = GameLayersAndTags.L_AI_CHARACTER;
            go.tag = GameLayersAndTags.T_AI_ENEMY_FACTION;

            BoxCollider2D box = go.AddComponent<BoxCollider2D>();
            box.size = new Vector2(0.8f, 2f);
            box.offset = new Vector2(0f, 1f);
            go.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
            go.AddComponent<UUID>();
            go.AddComponent<Pathfinding.Seeker>();

            GameObject skeleton = Child(go, "Skeleton");
            SkeletonAnimation skeletonAnimation = skeleton.AddComponent<SkeletonAnimation>();
            Transform head = Child(skeleton, "Head").transform;
            head.localPosition = new Vector3(0f, 1.7f, 0f);
            // The bones the animation controller overrides.
            foreach (string bone in new[] { OverridableBones.RIGHT_SHOULDER, OverridableBones.SPINEUP, OverridableBones.SPINEDOWN })
            {
                GameObject b = Child(skeleton, bone);
                b.AddComponent<SkeletonUtilityBone>().boneName = bone;
                b.AddComponent<BoneFollower>();
                b.AddComponent<CharacterBoneController>();
            }
            Set(go.AddComponent<FrameRateLimiter>(), "_skeletonAnimation", skeletonAnimation);

            UniversalCharacterInputController input = go.AddComponent<UniversalCharacterInputController>();   // brings the AIBrain
            input.InitialCharacterInputType = InputStatus.InputType.AI;
            AIBrain brain = go.GetComponent<AIBrain>();
            brain.ActiveFromStart = true;
            brain.JumpLenght = 3f;
            brain.JumpHeight = 1.5f;
            brain.JumpDownHeight = 3f;
            brain.GapProximity = 0.5f;
            brain.ObstacleProximity = 0.5f;
            brain.MinDistanceMelee = 1f;
            brain.MagicVisionTime = 1f;
            if (drone) brain.DroneGraphName = DroneGraph;
            go.AddComponent<AISpineAnimationController>();
            go.AddComponent<AIFMODSoundController>();
            if (drone) Set(go.AddComponent<FlyingCharacterPhysicsController>(), "CollisionMask", (LayerMask)GroundMask);
            else Set(go.AddComponent<GroundedCharacterPhysicsController>(), "CollisionMask", (LayerMask)GroundMask);
            if (drone)
            {
                go.AddComponent<DroneCharacterSFXController>();
                Set(go.AddComponent<DroneCharacterAnimationControllerV2>(), "_skeletonAnimation", skeletonAnimation);
            }
            else if (hunter)
            {
                go.AddComponent<HunterCharacterSFXController>();
                Set(go.AddComponent<HunterCharacterAnimationControllerV2>(), "_skeletonAnimation", skeletonAnimation);
            }
            else
            {
                go.AddComponent<SentinelCharacterSFXController>();
                Set(go.AddComponent<SentinelCharacterAnimationControllerV2>(), "_skeletonAnimation", skeletonAnimation);
            }
            go.AddComponent<Character>();
            Set(go.GetComponent<Character>(), "_characterType", type);

            if (drone) go.AddComponent<FlyAbility>();
            else
            {
                go.AddComponent<WalkAbility>();
                go.AddComponent<GravityAbility>();
                go.AddComponent<JumpAbility>();
            }
            GameObject weapon = Child(go, "MeleeCollider");
            weapon.tag = GameLayersAndTags.T_CHARACTER_WEAPON;
            BoxCollider2D weaponBox = weapon.AddComponent<BoxCollider2D>();
            weaponBox.offset = new Vector2(0.8f, 1f);
            weaponBox.size = new Vector2(1f, 1f);
            weaponBox.enabled = false;
            go.AddComponent<MeleeAbility>().MeleeCollider = weaponBox;
            GameObject stomp = Child(go, "MeleeStompCollider");
            stomp.tag = GameLayersAndTags.T_CHARACTER_WEAPON;
            BoxCollider2D stompBox = stomp.AddComponent<BoxCollider2D>();
            stompBox.offset = new Vector2(0.8f, 0f);
            stompBox.enabled = false;
            Set(go.GetComponent<AISpineAnimationController>(), "_meleeStompCollider", stompBox);
            // Killed by Seven's weapon, by controlled characters, by dark light and by the death zones (AI triggers).
            Set(go.AddComponent<DieAbility>(), "_collisionMask", (LayerMask)((1 << GameLayersAndTags.L_PLAYABLE_CHARACTER) | (1 << GameLayersAndTags.L_CONTROLLED_CHARACTER)
                | (1 << GameLayersAndTags.L_DARK_LIGHT) | (1 << GameLayersAndTags.L_AI_TRIGGER)));

            // Sensors, then drives, in the order the brain runs them.
            AIEnemyRaySensorV2 eyes = go.AddComponent<AIEnemyRaySensorV2>();
            Set(eyes, "_hittableMask", (LayerMask)GroundMask);
            Set(eyes, "_enemiesMask", (LayerMask)((1 << GameLayersAndTags.L_PLAYABLE_CHARACTER) | (1 << GameLayersAndTags.L_CONTROLLED_CHARACTER)));
            Set(eyes, "_headTransform", head);
            if (!drone)
            {
                AIGapRaySensor gaps = go.AddComponent<AIGapRaySensor>();
                Set(gaps, "_characterCollider", box);
                Set(gaps, "_obstacleCollisionMask", (LayerMask)GroundMask);
                AIObstacleRaySensor obstacles = go.AddComponent<AIObstacleRaySensor>();
                Set(obstacles, "_characterCollider", box);
                Set(obstacles, "_obstacleCollisionMask", (LayerMask)GroundMask);
            }
            Set(go.AddComponent<AIPathSensor>(), "_collisionMask", (LayerMask)(1 << GameLayersAndTags.L_AI_TRIGGER));
            go.AddComponent<AIActivateOnScreen>();
            go.AddComponent<AIFollowPath>();
            Set(go.AddComponent<AIHunting>(), "_characterCollider", box);
            go.AddComponent<AISearchingV2>();
            go.AddComponent<AISignalEnemy>();

            Finish(go);
            // No fixed path is assigned on the prefab.
            Object.DestroyImmediate(brain.FixedAIPath.gameObject);
            brain.FixedAIPath = null;
            return go;
        }

        /// <summary>
        /// The dark light agent (pooled as DarkLightAgent): layer DarkLight, tag Dark Light Agent,
        /// with its A* seeker, visual and sound effects.
        /// </summary>
        public static GameObject DarkLightAgent()
        {
            GameObject go = new GameObject("DarkLightAgent");
            go.SetActive(false);
            go.layer = GameLayersAndTags.L_DARK_LIGHT;
            go.tag = GameLayersAndTags.T_DARK_LIGHT_AGENT;
            BoxCollider2D box = go.AddComponent<BoxCollider2D>();
            box.size = new Vector2(0.5f, 0.5f);
            box.isTrigger = true;
            go.AddComponent<Pathfinding.Seeker>();
            go.AddComponent<DarkLightAgentSoundEffects>();
            DarkLightAgentV2 agent = go.AddComponent<DarkLightAgentV2>();   // brings its visual effects and UUID
            Set(agent, "_groundAndSevenMask", (LayerMask)(GroundMask | (1 << GameLayersAndTags.L_PLAYABLE_CHARACTER)));
            Set(agent, "_boundsCollider", box);
            Finish(go);
            return go;
        }

        /// <summary>
        /// A node of the dark light trail (pooled as DarkLightNode): layer DarkLight, tag Dark
        /// Light Node; light (layer LightZone) cuts it.
        /// </summary>
        public static GameObject DarkLightNode()
        {
            GameObject go = new GameObject("DarkLightNode");
            go.SetActive(false);
            go.layer = GameLayersAndTags.L_DARK_LIGHT;
            go.tag = GameLayersAndTags.T_DARK_LIGHT_NODE;
            go.AddComponent<UUID>();
            BoxCollider2D box = go.AddComponent<BoxCollider2D>();
            box.size = new Vector2(1f, 1f);
            DarkLightNodeV2 node = go.AddComponent<DarkLightNodeV2>();
            Set(node, "_collider", box);
            Set(node, "_lightLayerMask", (LayerMask)(1 << GameLayersAndTags.L_LIGHT_ZONE));
            Set(node, "_pgGroundMask", (LayerMask)GroundMask);
            Finish(go);
            return go;
        }

        /// <summary>
        /// An enemy creator (a level object, built the same way): the engine that prints an
        /// enemy of the pooled type when its active element is switched, with its effects.
        /// Inactive until placed.
        /// </summary>
        public static EnemyCreatorEngine EnemyCreator(PooledTypes.Types type, Vector3 position)
        {
            GameObject go = new GameObject("EnemyCreator");
            go.SetActive(false);
            go.transform.position = position;
            go.AddComponent<BoxCollider2D>().isTrigger = true;
            EnemyCreatorEngine engine = go.AddComponent<EnemyCreatorEngine>();   // brings its effects and UUID
            Set(engine, "_pooledType", type);
            Set(engine, "_spawnOnStart", false);
            Set(engine, "_activeFromStart", true);
            Set(engine, "_buildTime", 1f);
            go.AddComponent<EnemyCreatorActiveElement>();
            Finish(go);
            return engine;
        }

        /// <summary>An enemy spawner as the level scene holds it: its UUID, the pooled type, spawn on start.</summary>
        public static EnemySpawner Spawner(Vector3 position, PooledTypes.Types type, bool respawnOnDeath = false)
        {
            GameObject go = new GameObject("EnemySpawner");
            go.SetActive(false);
            go.transform.position = position;
            go.AddComponent<UUID>();
            EnemySpawner spawner = go.AddComponent<EnemySpawner>();
            Set(spawner, "_pooledType", type);
            Set(spawner, "_respawnOnDeath", respawnOnDeath);
            Set(spawner, "_activeFromStart", true);
            go.SetActive(true);
            return spawner;
        }

        /// <summary>The edge marker the camera shows for a threat near the screen (pooled as CameraThreat).</summary>
        public static GameObject CameraThreat()
        {
            GameObject go = new GameObject("CameraThreat");
            go.SetActive(false);
            go.AddComponent<CameraThreatVFX>();
            Finish(go);
            return go;
        }
    }
}
