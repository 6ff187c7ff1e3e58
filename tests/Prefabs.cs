using System;
using System.Collections.Generic;
using System.Reflection;
using Spine.Unity;
using UnityEngine;
using Object = UnityEngine.Object;
using static Host.MasterScene;

namespace SelveRa.EvbeLia.Tests
{
    /// <summary>
    /// The game's character prefabs (engine assets, absent here), built as the prefabs hold them:
    /// the components with plain values, blank placeholders for art (animations, particles,
    /// sprites, lights) and child transforms. Each prefab is an inactive root, so nothing in it
    /// wakes until it is instantiated.
    /// </summary>
    public static class Prefabs
    {
        static readonly int GroundMask = 1 << GameLayersAndTags.L_GROUND;

        /// <summary>The player character, Seven (layer PlayableCharacter, tag Player).</summary>
        public static GameObject Player()
        {
            GameObject go = new GameObject("Player");
            go.SetActive(false);
            go.layer = GameLayersAndTags.L_PLAYABLE_CHARACTER;
            go.tag = GameLayersAndTags.T_PLAYER;

            BoxCollider2D box = go.AddComponent<BoxCollider2D>();
            box.size = new Vector2(0.8f, 2f);
            box.offset = new Vector2(0f, 1f);
            go.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
            go.AddComponent<UUID>();

            // Skeleton with the bones the animation controller overrides.
            GameObject skeleton = Child(go, "Skeleton");
            SkeletonAnimation skeletonAnimation = skeleton.AddComponent<SkeletonAnimation>();
            foreach (string bone in new[] { OverridableBones.RIGHT_SHOULDER, OverridableBones.SPINEUP, OverridableBones.SPINEDOWN,
                                            OverridableBones.LEFT_HAND_IK, OverridableBones.NECK })
            {
                GameObject b = Child(skeleton, bone);
                b.AddComponent<SkeletonUtilityBone>().boneName = bone;
                b.AddComponent<BoneFollower>();
                b.AddComponent<CharacterBoneController>();
            }

            UniversalCharacterInputController input = go.AddComponent<UniversalCharacterInputController>();   // brings the AIBrain
            input.InitialCharacterInputType = InputStatus.InputType.Keyboard;
            go.AddComponent<AIAnimationController>();
            go.AddComponent<AISoundController>();
            Set(go.AddComponent<GroundedCharacterPhysicsController>(), "CollisionMask", (LayerMask)GroundMask);
            go.AddComponent<MainCharacterSFXController>();
            // Brings the EquipmentAbility it requires, and that the Character with its visual effects.
            MainCharacterAnimationControllerV2 animation = go.AddComponent<MainCharacterAnimationControllerV2>();
            Set(animation, "_skeletonAnimation", skeletonAnimation);
            // The lever pulls it picks from (a list of clips, which Finish leaves empty).
            Set(animation, "_interactWithLever", new List<AnimationReferenceAsset> { (AnimationReferenceAsset)Placeholder(go, "interactWithLever", typeof(AnimationReferenceAsset)) });

            Character character = go.GetComponent<Character>();
            Set(character, "_characterType", CharacterStatus.CharacterTypes.Seven);
            Set(character, "_activeOnStart", true);

            go.AddComponent<WalkAbility>();
            GravityAbility gravity = go.AddComponent<GravityAbility>();
            gravity.AirborneMovement = true;
            gravity.Friction = true;   // what stops the player once no key is held
            gravity.FrictionDeceleration = 0.2f;
            go.AddComponent<JumpAbility>();
            LedgeGrabAbility ledgeGrab = go.AddComponent<LedgeGrabAbility>();
            Set(ledgeGrab, "_collisionMask", (LayerMask)GroundMask);
            Set(ledgeGrab, "_climbOffset", new Vector2(0.8f, 0f));   // a body width onto the ledge
            Set(go.AddComponent<HideAbility>(), "_collisionMask", (LayerMask)((1 << GameLayersAndTags.L_DARK_ZONE) | (1 << GameLayersAndTags.L_LIGHT_ZONE)));
            // The weapon: off until an attack, hits the victims' DieAbility through OnCollisionEnter2D.
            GameObject weapon = Child(go, "MeleeCollider");
            weapon.tag = GameLayersAndTags.T_CHARACTER_WEAPON;
            BoxCollider2D weaponBox = weapon.AddComponent<BoxCollider2D>();
            weaponBox.offset = new Vector2(0.8f, 1f);
            weaponBox.size = new Vector2(1f, 1f);
            weaponBox.enabled = false;
            MeleeAbility melee = go.AddComponent<MeleeAbility>();
            melee.MeleeCollider = weaponBox;
            melee.DurationAttack = 0.3f;
            Set(go.AddComponent<InteractionAbility>(), "_collisionMask", (LayerMask)(1 << GameLayersAndTags.L_INTERACTIVE));
            Set(go.AddComponent<DieAbility>(), "_collisionMask",
                (LayerMask)((1 << GameLayersAndTags.L_AI_CHARACTER) | (1 << GameLayersAndTags.L_CONTROLLED_CHARACTER) | (1 << GameLayersAndTags.L_DARK_LIGHT)));
            // Where an enemy gun aims at him; taken over by an enemy, his AI self-destructs after idling.
            Set(go.AddComponent<LightdriveAbility>(), "_insertionPoint", Child(go, "InsertionPoint").transform);
            go.transform.Find("InsertionPoint").localPosition = Vector3.up;
            go.AddComponent<AISuicide>();

            Finish(go);
            // The prefab assigns no fixed path and no lightdrive container collider.
            Object.DestroyImmediate(go.GetComponent<AIBrain>().FixedAIPath.gameObject);
            go.GetComponent<AIBrain>().FixedAIPath = null;
            Object.DestroyImmediate(go.transform.Find("containerCollider").gameObject);
            Set(go.GetComponent<LightdriveAbility>(), "_containerCollider", null);
            return go;
        }

        /// <summary>
        /// The player's drive gun, as the DriveGun pool makes it: the equipment with its donut
        /// indicators, effects, muzzle, alternative fire and weaklight module.
        /// </summary>
        public static GameObject DriveGun()
        {
            GameObject go = new GameObject("DriveGun");
            go.SetActive(false);
            go.layer = GameLayersAndTags.L_EQUIPMENT;
            DriveGunEquipment gun = go.AddComponent<DriveGunEquipment>();
            Set(gun, "_insertionPoint", Child(go, "InsertionPoint").transform);
            Set(gun, "_donutManager", go.AddComponent<DonutManager>());
            go.AddComponent<DriveGunVisualEffects>();
            go.AddComponent<DriveGunSoundEffects>();
            Set(gun, "_alternativeFire", Child(go, "AlternativeFire").AddComponent<DriveGunAlternativeFire>());
            go.AddComponent<DriveGunWeaklightModule>();
            Finish(go);
            return go;
        }

        /// <summary>A static box of ground the grounded physics collides with.</summary>
        public static GameObject Ground(Vector2 center, Vector2 size)
        {
            GameObject go = new GameObject("Ground");
            go.layer = GameLayersAndTags.L_GROUND;
            go.isStatic = true;
            go.transform.position = center;
            go.AddComponent<BoxCollider2D>().size = size;
            return go;
        }

        /// <summary>
        /// Makes Prefabs.Player() the LevelManager's player prefab of a booted game, in the
        /// scene's prefab folder, and the parked player instance the scene holds an instance of it.
        /// </summary>
        public static GameObject UsePlayerPrefab()
        {
            LevelManager levelManager = LevelManager.Instance;
            FieldInfo field = typeof(LevelManager).GetField("_playerPrefab", BindingFlags.Instance | BindingFlags.NonPublic);
            GameObject old = (GameObject)field.GetValue(levelManager);
            GameObject prefab = Player();
            prefab.transform.SetParent(old.transform.parent, false);
            field.SetValue(levelManager, prefab);

            Object.Destroy(levelManager.PlayerInstance);
            GameObject player = Object.Instantiate(prefab, Vector3.zero, Quaternion.identity, levelManager.transform);
            player.name = "Player";
            player.SetActive(false);
            levelManager.PlayerInstance = player;
            return prefab;
        }

        /// <summary>UsePlayerPrefab, and a floor of ground for him from x = -20 to 20 (its top at y = 0).</summary>
        public static GameObject UsePlayerPrefabOnGround()
        {
            GameObject prefab = UsePlayerPrefab();
            Ground(new Vector2(0f, -0.5f), new Vector2(40f, 1f));
            return prefab;
        }

        /// <summary>Builds level 1's object pools as its start does, for level parts built in a booted game (the camera marks them from its pool).</summary>
        public static void UseLevelPools()
            => LevelManager.Instance.SetupLevelObjectPoolers(GameManager.Instance.GetComponent<ScenesList>().GetLevelPoolers(1));

        /// <summary>
        /// Makes Prefabs.DriveGun() the prefab of the LevelManager's DriveGun pool. Call it before
        /// the level starts (GameManager.PlayLevel...), which builds the level's pools from their
        /// prefabs; EquipmentAbility then mounts a gun from that pool on its EquipmentTransform.
        /// </summary>
        public static GameObject UseDriveGunPrefab() => UsePrefab(PooledTypes.Types.DriveGun, DriveGun());

        /// <summary>The light bullet, as the LightBullet pool's prefab holds it.</summary>
        public static GameObject LightBullet()
        {
            GameObject go = new GameObject("LightBullet");
            go.SetActive(false);
            go.layer = GameLayersAndTags.L_LIGHT_BULLET;
            CircleCollider2D trigger = go.AddComponent<CircleCollider2D>();
            trigger.isTrigger = true;
            trigger.radius = 0.2f;
            go.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
            Set(go.AddComponent<LightBullet>(), "SpeedAccelerationCurve", AnimationCurve.Linear(0f, 0f, 1f, 1f));
            Finish(go);
            return go;
        }

        public static GameObject UseLightBulletPrefab() => UsePrefab(PooledTypes.Types.LightBullet, LightBullet());

        /// <summary>Makes the prefab the one the LevelManager pools for the type (before the level start builds the pools).</summary>
        public static GameObject UsePrefab(PooledTypes.Types type, GameObject prefab)
        {
            foreach (ObjectManager manager in LevelManager.Instance.GetComponents<ObjectManager>())
            {
                if (manager.ManagerType != type) continue;
                FieldInfo field = typeof(ObjectManager).GetField("_objectPrefab", BindingFlags.Instance | BindingFlags.NonPublic);
                prefab.transform.SetParent(((GameObject)field.GetValue(manager)).transform.parent, false);
                field.SetValue(manager, prefab);
            }
            return prefab;
        }

        // ------------------------------------------------------------------ helpers

        internal static GameObject Child(GameObject parent, string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            go.layer = parent.layer;
            return go;
        }

        /// <summary>
        /// What deserializing the prefab gives the fields left unset (as the host does for the
        /// scene), then a blank placeholder for every asset or part the prefab would reference.
        /// </summary>
        internal static void Finish(GameObject root)
        {
            var done = new HashSet<Component>();
            while (true)
            {
                var pending = new List<Component>();
                foreach (Component c in root.GetComponentsInChildren<Component>(true))
                    if (c != null && done.Add(c)) pending.Add(c);
                if (pending.Count == 0) break;
                // Sprite renderers show their (blank) art.
                foreach (Component c in pending)
                    if (c is SpriteRenderer sr && sr.sprite == null) sr.sprite = Sprite.CreatePlaceholder(c.name);
                foreach (Component c in pending)
                {
                    Host.MasterScene.FillFields(c, 0);
                    Placeholders(c);
                }
            }
        }

        /// <summary>What deserializing the scene gives the fields left unset (as the host does for the scene), without placeholders.</summary>
        internal static void FillSerializedDefaults(GameObject root) => Host.MasterScene.FillSerializedDefaults(root);

        static void Placeholders(Component c)
        {
            for (Type t = c.GetType(); t != null && t.Assembly == typeof(Character).Assembly; t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsStatic || f.IsInitOnly || !typeof(Object).IsAssignableFrom(f.FieldType)) continue;
                    if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    if (f.GetCustomAttribute<HideInInspector>() != null) continue;
                    if ((Object)f.GetValue(c) != null) continue;
                    object value = Placeholder(c.gameObject, f.Name.TrimStart('_'), f.FieldType);
                    if (value != null) f.SetValue(c, value);
                }
            }
        }

        internal static object Placeholder(GameObject owner, string name, Type type)
        {
            if (type == typeof(GameObject)) return Child(owner, name);
            if (type == typeof(Transform)) return Child(owner, name).transform;
            if (type == typeof(Collider2D)) type = typeof(BoxCollider2D);
            if (typeof(Component).IsAssignableFrom(type))
            {
                if (type.IsAbstract) return null;
                GameObject part = Child(owner, name);
                // A referenced prefab (an asset) is kept inactive, as prefabs are.
                if (name.EndsWith("Prefab", StringComparison.OrdinalIgnoreCase)) part.SetActive(false);
                // A blank collider stands on a neutral layer: it must not touch zones as its owner.
                if (typeof(Collider2D).IsAssignableFrom(type)) part.layer = 0;
                return part.AddComponent(type);
            }
            if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                ScriptableObject asset = ScriptableObject.CreateInstance(type);
                asset.name = name;
                return asset;
            }
            if (type == typeof(Sprite)) return Sprite.CreatePlaceholder(name);
            if (type == typeof(Shader)) return Shader.Find(name);
            if (type == typeof(Material)) return new Material(Shader.Find(name)) { name = name };
            ConstructorInfo ctor = type.GetConstructor(Type.EmptyTypes);
            if (ctor == null) return null;
            var obj = (Object)ctor.Invoke(null);
            obj.name = name;
            return obj;
        }
    }
}
