/*
 * Declares the game's event catalogue: an enum of event tags and one payload struct per event, all
 * raised through MoreMountains' MMEventManager. Each struct keeps one static instance of its own
 * type, and its static Trigger method writes the arguments into that instance, stamps EventType
 * and hands it to MMEventManager.TriggerEvent, so raising an event needs no new object.
 * MMEventManager delivers each event to the listeners registered for that struct type, and they
 * read its public fields. A few payloads carry Action delegates instead of data, which listeners
 * invoke to pass results back to whoever raised the event. The constructors, where present, build
 * standalone instances and are not used by Trigger.
 */
using System;
using MoreMountains.Tools;
using UnityEngine;

namespace SelveRa.EvbeLia
{
    /// <summary>
    ///  Event list of the game
    /// </summary>
    public static class GameEvents
    {
        /// <summary>
        /// Tags stored in each payload's EventType. Values take their integers from their position,
        /// starting at 0, so inserting or reordering entries renumbers every later one; any integer
        /// copy of a value kept elsewhere would then name a different entry. ActivateSpawnpoint, as
        /// value 0, is also what EventType reads on any struct here made with default or a
        /// parameterless new, because its setter has then never run.
        /// </summary>
        public enum GameEventTypes
        {
            ActivateSpawnpoint,
            ActivateInteractiveElements,
            ActivateActiveElements,
            CharacterObservation,
            LightdriveEvent,
            LightdriveDistanceEvent,
            ChangeCharacterOnCamera,
            StopFollowingTargetOnCamera,
            StartFollowingTargetOnCamera,
            CharacterDeathEvent,
            SetActiveCheckpoint,
            SetupLightContainer,
            SaveGame,
            PreloadGame,
            LoadGame,
            StopGame,
            StartGame,
            ResetElements,
            ActivateSpawnersFromSettings,
            UnloadScene,
            EnemyAlarmSignal,
            CharacterHideStatusChange,
            UpdateEnemiesOnScreen,
            UpdateHuntingEnemies,
            AlternativeFireExplosion,
            UpdateAstarGraph,
            UpdateAllAstarGraphs,
            ResetAstarGraphs,
            ResumeGame,
            HeyGrassIAmObserved,
            HeyGrassIAmNoLongerObserved,
            StartLevelWithCutscene,
            RegisterControlledCharacter,
            EnterCameraTrigger,
            StayCameraTrigger,
            ExitCameraTrigger,
            DrivegunEventCompleted,
            DarkLightPostProcessEvent,
            ChangeEnemyTrackMood,
            UpdateEnemiesNotReaching,
            ActivateVisuals,
            DeactivateVisuals,
            GoToSpawnPoint,
            GetFirstSpawnPoint,
            GetNextSpawnPoint,
            EnableSpawnPoint,
            FailDriveGunNoBullet,
            FailDriveGunWithBullet,
            ControlProcessFailed,
            ImpactPostProcessEvent,
            SevenUnderLight,
            UpdateAISearching,
            SetAsDarkLightGridNode,
            RemoveAsDarkLightGridNode,
            AstarIsScanning,
            CameraBoundariesEnter,
            CameraBoundariesExit,
            ForceParallaxUpdate,
            PlayerIsDead,
            InputDeviceChange,
            NearDarkLightEvent,
            UpdateDarkLightNear,
            JoyconsSwitchReset
        }

        /// <summary>
        /// Payload for activating a spawn point: a world position plus the UUID string of a camera.
        /// Trigger fills the shared static instance in place, so values from one call stay in it
        /// until the next call replaces them.
        /// </summary>
        public struct ActivateSpawnpoint
        {
            /// <summary>
            /// The private setter means only this struct's own constructor and Trigger can stamp
            /// the tag; listeners can read it but not change it on the instance they get. Every
            /// payload below repeats this pattern.
            /// </summary>
            public GameEventTypes EventType { get; private set; }
            public Vector3 SpawnPointPosition;
            public string CameraUUID;

            /// <summary>
            /// Single reused instance behind Trigger. A static field of the struct's own type is
            /// allowed because statics are not part of the instance layout. It starts as default,
            /// so every field is zero or null until the first Trigger.
            /// </summary>
            static ActivateSpawnpoint e;

            /// <summary>
            /// Builds an independent instance with the tag already set. Trigger does not go through
            /// this constructor, so a new field has to be assigned both here and in Trigger.
            /// </summary>
            public ActivateSpawnpoint(Vector3 spawnPointPosition, string cameraUUID)
            {
                EventType = GameEventTypes.ActivateSpawnpoint;
                SpawnPointPosition = spawnPointPosition;
                CameraUUID = cameraUUID;
            }

            /// <summary>
            /// Overwrites each field of the shared instance before raising it. Nothing is
            /// validated, so a null cameraUUID or any position passes straight to listeners.
            /// </summary>
            public static void Trigger(Vector3 spawnPointPosition, string cameraUUID)
            {
                e.EventType = GameEventTypes.ActivateSpawnpoint;
                e.SpawnPointPosition = spawnPointPosition;
                e.CameraUUID = cameraUUID;
                // Hands the filled instance to MMEventManager, which calls the listeners
                // registered for ActivateSpawnpoint; every Trigger below ends with this same call.
                MMEventManager.TriggerEvent(e);
            }
        }

        /// <summary>
        /// Reports one character observing another, both identified by UUID strings. The observer's
        /// Transform is sent as a reference, so a listener reading it sees the observer's position
        /// at the moment it reads, not a copy taken when the event was raised.
        /// </summary>
        public struct CharacterObservationEvent
        {
            public GameEventTypes EventType { get; private set; }
            public string ObserverUUID;
            public string ObservedUUID;
            public bool ObserverOnCamera;
            /// <summary>
            /// Holds a Transform reference despite the Position in its name. It stays referenced
            /// from the static instance after the call until the next Trigger replaces it.
            /// </summary>
            public Transform ObserverPosition;

            static CharacterObservationEvent e;

            public CharacterObservationEvent(string observerUUID, string observedUUID, bool onCamera,
                Transform observerPosition)
            {
                EventType = GameEventTypes.CharacterObservation;
                ObserverUUID = observerUUID;
                ObservedUUID = observedUUID;
                ObserverOnCamera = onCamera;
                ObserverPosition = observerPosition;
            }

            /// <summary>
            /// Takes its arguments in the same order as the constructor: onCamera lands in
            /// ObserverOnCamera and observerPosition in ObserverPosition.
            /// </summary>
            public static void Trigger(string observerUUID, string observedUUID, bool onCamera,
                Transform observerPosition)
            {
                e.EventType = GameEventTypes.CharacterObservation;
                e.ObserverUUID = observerUUID;
                e.ObservedUUID = observedUUID;
                e.ObserverOnCamera = onCamera;
                e.ObserverPosition = observerPosition;
                MMEventManager.TriggerEvent(e);
            }
        }

        /// <summary>
        /// Lightdrive outcome: a completion status and an event kind, both enums nested in
        /// LightdriveEventStatus, plus an owner layer and a duration. Duration defaults to 0f in
        /// both the constructor and Trigger, so callers that leave it out send zero.
        /// </summary>
        public struct LightdriveEvent
        {
            public GameEventTypes EventType { get; private set; }
            public LightdriveEventStatus.LightdriveCompletionStatus CompletionStatus;
            public LightdriveEventStatus.LightdriveEventType Type;
            /// <summary>
            /// Kept as a plain int with no check that it falls in any layer range.
            /// </summary>
            public int OwnerLayer;
            public float Duration;
            
            static LightdriveEvent e;

            public LightdriveEvent(LightdriveEventStatus.LightdriveCompletionStatus completionStatus,
                LightdriveEventStatus.LightdriveEventType type, int ownerLayer, float duration = 0f)
            {
                EventType = GameEventTypes.LightdriveEvent;
                CompletionStatus = completionStatus;
                Type = type;
                OwnerLayer = ownerLayer;
                Duration = duration;
            }

            /// <summary>
            /// The driveGunMode argument is the value stored in CompletionStatus; callers pass a
            /// LightdriveCompletionStatus under that parameter name.
            /// </summary>
            public static void Trigger(LightdriveEventStatus.LightdriveCompletionStatus driveGunMode,
                LightdriveEventStatus.LightdriveEventType type,
                int ownerLayer,
                float duration = 0f)
            {
                e.EventType = GameEventTypes.LightdriveEvent;
                e.CompletionStatus = driveGunMode;
                e.Type = type;
                e.OwnerLayer = ownerLayer;
                e.Duration = duration;
                MMEventManager.TriggerEvent(e);
            }
        }

        /// <summary>
        /// Pairs two Transforms, a subject and a driver, with a maximum distance. No distance is
        /// computed or compared here: the struct only carries the two references and the limit, so
        /// any comparison against MaxDistance is left to listeners.
        /// </summary>
        public struct LightdriveDistanceEvent
        {
            public GameEventTypes EventType { get; private set; }
            public Transform Subject;
            public Transform Driver;
            public float MaxDistance;

            static LightdriveDistanceEvent e;

            public LightdriveDistanceEvent(Transform subject, Transform driver, float maxDistance)
            {
                EventType = GameEventTypes.LightdriveEvent;
                Subject = subject;
                Driver = driver;
                MaxDistance = maxDistance;
            }

            /// <summary>
            /// Overwrites all three payload fields on each call, so the Transforms from an earlier
            /// call are released from the static instance once a new pair arrives.
            /// </summary>
            public static void Trigger(Transform subject, Transform driver, float maxDistance)
            {
                e.EventType = GameEventTypes.LightdriveEvent;
                e.Subject = subject;
                e.Driver = driver;
                e.MaxDistance = maxDistance;
                MMEventManager.TriggerEvent(e);
            }
        }

        /// <summary>
        /// Carries a drive gun ID and a character ID as strings. There is no constructor, so
        /// Trigger is the only place in this file that fills it, and a parameterless new would
        /// leave both strings null.
        /// </summary>
        public struct FailDriveGunNoBullet
        {
            public GameEventTypes EventType { get; private set; }
            public string DriveGunID;
            public string CharacterID;

            static FailDriveGunNoBullet e;

            public static void Trigger(string driveGunID, string characterID)
            {
                e.EventType = GameEventTypes.FailDriveGunNoBullet;
                e.DriveGunID = driveGunID;
                e.CharacterID = characterID;
                MMEventManager.TriggerEvent(e);
            }
        }

        /// <summary>
        /// Same two string fields as FailDriveGunNoBullet but a separate struct type, so listeners
        /// register for each one on its own and a listener for one never receives the other.
        /// </summary>
        public struct FailDriveGunWithBullet
        {
            public GameEventTypes EventType { get; private set; }
            public string DriveGunID;
            public string CharacterID;

            static FailDriveGunWithBullet e;

            public static void Trigger(string driveGunID, string characterID)
            {
                e.EventType = GameEventTypes.FailDriveGunWithBullet;
                e.DriveGunID = driveGunID;
                e.CharacterID = characterID;
                MMEventManager.TriggerEvent(e);
            }
        }

        /// <summary>
        /// Carries only the character ID string; Trigger overwrites that single field on each call.
        /// </summary>
        public struct ControlProcessFailed
        {
            public GameEventTypes EventType { get; private set; }
            public string CharacterID;

            static ControlProcessFailed e;

            public static void Trigger(string characterID)
            {
                e.EventType = GameEventTypes.FailDriveGunWithBullet;
                e.CharacterID = characterID;
                MMEventManager.TriggerEvent(e);
            }
        }

        /// <summary>
        /// Gives the camera a new GameObject to target. Its tag is ChangeCharacterOnCamera, as the
        /// enum has no entry with this struct's name, so code that matches on EventType must look
        /// for that value.
        /// </summary>
        public struct ChangeTargetOnCamera
        {
            public GameEventTypes EventType { get; private set; }
            public GameObject Target;

            static ChangeTargetOnCamera e;

            public ChangeTargetOnCamera(GameObject newTarget)
            {
                EventType = GameEventTypes.ChangeCharacterOnCamera;
                Target = newTarget;
            }

            public static void Trigger(GameObject newTarget)
            {
                e.EventType = GameEventTypes.ChangeCharacterOnCamera;
                e.Target = newTarget;
                MMEventManager.TriggerEvent(e);
            }
        }

        /// <summary>
        /// Payload-free signal: only the tag is set, so raising it is the whole message. Nothing
        /// here ties it to StartFollowingTargetOnCamera below; the two can be raised in any order
        /// or count.
        /// </summary>
        public struct StopFollowingTargetOnCamera
        {
            public GameEventTypes EventType { get; private set; }


            static StopFollowingTargetOnCamera e;

            public static void Trigger()
            {
                e.EventType = GameEventTypes.StopFollowingTargetOnCamera;
                MMEventManager.TriggerEvent(e);
            }
        }

        /// <summary>
        /// Counterpart of StopFollowingTargetOnCamera, also carrying nothing but its tag.
        /// </summary>
        public struct StartFollowingTargetOnCamera
        {
            public GameEventTypes EventType { get; private set; }


            static StartFollowingTargetOnCamera e;

            public static void Trigger()
            {
                e.EventType = GameEventTypes.StartFollowingTargetOnCamera;
                MMEventManager.TriggerEvent(e);
            }
        }

        /// <summary>
        /// Reports a death with both the GameObject and its UUID string, so listeners can act on
        /// the object or look the character up by ID. The GameObject stays referenced by the static
        /// instance until the next death event, even if Unity destroys it meanwhile, in which case
        /// Unity's comparison with null returns true for it.
        /// </summary>
        public struct CharacterDeathEvent
        {
            public GameEventTypes EventType { get; private set; }
            public GameObject Target;
            public string CharacterUUID;

            static CharacterDeathEvent e;

            public CharacterDeathEvent(GameObject target, string characterUUID)
            {
                EventType = GameEventTypes.CharacterDeathEvent;
                Target = target;
                CharacterUUID = characterUUID;
            }

            public static void Trigger(GameObject target, string characterUUID)
            {
                e.EventType = GameEventTypes.CharacterDeathEvent;
                e.Target = target;
                e.CharacterUUID = characterUUID;
                MMEventManager.TriggerEvent(e);
            }
        }

        /// <summary>
        /// Names the active checkpoint by UUID string only. Nothing checks that the UUID exists or
        /// differs from the one sent last time, so repeating it raises the event again.
        /// </summary>
        public struct SetActiveCheckpoint
        {
            public GameEventTypes EventType { get; private set; }
            public string CheckpointUUID;

            static SetActiveCheckpoint e;

            public SetActiveCheckpoint(string checkpointUUID)
            {
                EventType = GameEventTypes.SetActiveCheckpoint;
                CheckpointUUID = checkpointUUID;
            }

            public static void Trigger(string checkpointUUID)
            {
                e.EventType = GameEventTypes.SetActiveCheckpoint;
                e.CheckpointUUID = checkpointUUID;
                MMEventManager.TriggerEvent(e);
            }
        }

        /// <summary>
        /// Sets up a light container identified by a string ID with a bullet count.
        /// ContainedBullets is an int passed through unchanged, so zero or negative counts reach
        /// listeners as given.
        /// </summary>
        public struct SetupLightContainer
        {
            public GameEventTypes EventType { get; private set; }
            public string LightContainerID;
            public int ContainedBullets;

            static SetupLightContainer e;

            public SetupLightContainer(string lightContainerID, int containedBullets)
            {
                EventType = GameEventTypes.SetupLightContainer;
                LightContainerID = lightContainerID;
                ContainedBullets = containedBullets;
            }

            public static void Trigger(string lightContainerID, int containedBullets)
            {
                e.EventType = GameEventTypes.SetupLightContainer;
                e.LightContainerID = lightContainerID;
                e.ContainedBullets = containedBullets;
                MMEventManager.TriggerEvent(e);
            }
        }

        /// <summary>
        /// Requests a graph update limited to an area. ObjectBounds is a UnityEngine.Bounds of
        /// center and size; for example center (0,0,0) with size (4,2,0) spans x from -2 to 2 and y
        /// from -1 to 1.
        /// </summary>
        public struct UpdateAstarGraph
        {
            public GameEventTypes EventType { get; private set; }

            public Bounds ObjectBounds;

            static UpdateAstarGraph e;

            public UpdateAstarGraph(Bounds bounds)
            {
                EventType = GameEventTypes.UpdateAstarGraph;
                ObjectBounds = bounds;
            }

            public static void Trigger(Bounds bounds)
            {
                e.EventType = GameEventTypes.UpdateAstarGraph;
                e.ObjectBounds = bounds;

                MMEventManager.TriggerEvent(e);
            }
        }

        /// <summary>
        /// Carries no bounds, unlike UpdateAstarGraph, so this request has no area attached; only
        /// the tag is set.
        /// </summary>
        public struct UpdateAllAstarGraphs
        {
            public GameEventTypes EventType { get; private set; }

            static UpdateAllAstarGraphs e;
            
            public static void Trigger()
            {
                e.EventType = GameEventTypes.UpdateAllAstarGraphs;
                MMEventManager.TriggerEvent(e);
            }
        }

        /// <summary>
        /// Tag-only signal with no arguments.
        /// </summary>
        public struct ResetAstarGraphs
        {
            public GameEventTypes EventType { get; private set; }

            static ResetAstarGraphs e;

            public static void Trigger()
            {
                e.EventType = GameEventTypes.ResetAstarGraphs;
                MMEventManager.TriggerEvent(e);
            }
        }

        /// <summary>
        /// Sends one DarkLightNodeSupport reference to listeners. It pairs with
        /// RemoveAsDarkLightGridNode, which sends a node the same way plus an Instantly flag.
        /// </summary>
        public struct SetAsDarkLightGridNode
        {
            public GameEventTypes EventType { get; private set; }
            public DarkLightNodeSupport NewDarkLightNode;

            static SetAsDarkLightGridNode e;

            public static void Trigger(DarkLightNodeSupport newDarkLightNode)
            {
                e.EventType = GameEventTypes.SetAsDarkLightGridNode;
                e.NewDarkLightNode = newDarkLightNode;
              
                MMEventManager.TriggerEvent(e);
            }
        }

        /// <summary>
        /// Instantly is a plain bool chosen by the caller; this struct applies no timing, so
        /// whether removal is immediate or delayed is decided by the listeners that read it.
        /// </summary>
        public struct RemoveAsDarkLightGridNode
        {
            public GameEventTypes EventType { get; private set; }
            public DarkLightNodeSupport OldDarkLightNode;
            public bool Instantly;

            static RemoveAsDarkLightGridNode e;

            public static void Trigger(DarkLightNodeSupport oldDarkLightNode, bool instantly)
            {
                e.EventType = GameEventTypes.RemoveAsDarkLightGridNode;
                e.OldDarkLightNode = oldDarkLightNode;
                e.Instantly = instantly;
              
                MMEventManager.TriggerEvent(e);
            }
        }

        /// <summary>
        /// Works as a query: instead of reporting a state it carries an Action&lt;bool&gt;, and a
        /// listener that knows the scan state answers by invoking it. If no listener is registered
        /// the callback is never called, and with several listeners it can be called once per
        /// listener, so a caller cannot count on exactly one answer.
        /// </summary>
        public struct AstarIsScanning
        {
            public GameEventTypes EventType { get; private set; }
            /// <summary>
            /// The delegate, and any object it captures, stays referenced from the static instance
            /// until the next Trigger replaces it.
            /// </summary>
            public Action<bool> IsScanning;

            static AstarIsScanning e;

            public static void Trigger(Action<bool> isScanning)
            {
                e.EventType = GameEventTypes.AstarIsScanning;
                e.IsScanning = isScanning;
              
                MMEventManager.TriggerEvent(e);
            }
        }

        /// <summary>
        /// Carries a PlayerSpawnerReference, the type nested in SpawnPointManager, as its only
        /// payload.
        /// </summary>
        public struct GoToSpawnPoint
        {
            public GameEventTypes EventType { get; private set; }

            static GoToSpawnPoint e;

            /// <summary>
            /// Here the field holds the reference itself; in GetFirstSpawnPoint a field of the same
            /// name holds an Action that receives one.
            /// </summary>
            public SpawnPointManager.PlayerSpawnerReference PlayerSpawnerReference;

            public static void Trigger(SpawnPointManager.PlayerSpawnerReference playerSpawnerReference)
            {
                e.EventType = GameEventTypes.GoToSpawnPoint;
                e.PlayerSpawnerReference = playerSpawnerReference;
                MMEventManager.TriggerEvent(e);
            }
        }

        /// <summary>
        /// Two-callback query: a listener replies with the spawner reference through
        /// PlayerSpawnerReference and with a position through Position. Trigger stores whatever
        /// delegates it gets, null included, without checks, and either may go uncalled if no
        /// listener answers.
        /// </summary>
        public struct GetFirstSpawnPoint
        {
            public GameEventTypes EventType { get; private set; }

            static GetFirstSpawnPoint e;

            public Action<SpawnPointManager.PlayerSpawnerReference> PlayerSpawnerReference;
            public Action<Vector3> Position;

            /// <summary>
            /// Both delegates are written before the event is raised, so a listener sees the pair
            /// from the same call.
            /// </summary>
            public static void Trigger(Action<SpawnPointManager.PlayerSpawnerReference> playerSpawnerReference, Action<Vector3> position)
            {
                e.EventType = GameEventTypes.GetFirstSpawnPoint;
                e.PlayerSpawnerReference = playerSpawnerReference;
                e.Position = position;
                MMEventManager.TriggerEvent(e);
            }
        }

        /// <summary>
        /// Request with a completion callback: a listener passes a bool back through Done when it
        /// has handled the step. The struct is tagged GetNextSpawnPoint, the enum entry for this
        /// step.
        /// </summary>
        public struct GoToNextSpawnPoint
        {
            public GameEventTypes EventType { get; private set; }

            static GoToNextSpawnPoint e;

            public Action<bool> Done;

            public static void Trigger(Action<bool> done)
            {
                e.EventType = GameEventTypes.GetNextSpawnPoint;
                e.Done = done;
                MMEventManager.TriggerEvent(e);
            }
        }

        /// <summary>
        /// Same payload as GoToSpawnPoint, one PlayerSpawnerReference, under its own struct type
        /// and tag, so the two reach different listeners.
        /// </summary>
        public struct EnableSpawnPoint
        {
            public GameEventTypes EventType { get; private set; }

            static EnableSpawnPoint e;

            public SpawnPointManager.PlayerSpawnerReference PlayerSpawnerReference;

            public static void Trigger(SpawnPointManager.PlayerSpawnerReference playerSpawnerReference)
            {
                e.EventType = GameEventTypes.EnableSpawnPoint;
                e.PlayerSpawnerReference = playerSpawnerReference;
                MMEventManager.TriggerEvent(e);
            }
        }

        /// <summary>
        /// Carries a LevelSave together with the path of the scene it belongs to.
        /// </summary>
        public struct SaveGame
        {
            public GameEventTypes EventType { get; private set; }

            static SaveGame e;

            public LevelSave GameSave;
            public string PathScene;

            public SaveGame(LevelSave save, string pathScene)
            {
                EventType = GameEventTypes.SaveGame;
                GameSave = save;
                PathScene = pathScene;
            }

            public static void Trigger(LevelSave save, string pathScene)
            {
                e.EventType = GameEventTypes.SaveGame;
                e.GameSave = save;
                e.PathScene = pathScene;
                MMEventManager.TriggerEvent(e);
            }
        }

        /// <summary>
        /// Same save and scene path as LoadGame with a LevelStart flag added, which the caller
        /// sets.
        /// </summary>
        public struct PreloadGame
        {
            public GameEventTypes EventType { get; private set; }

            static PreloadGame e;

            public LevelSave GameSave;
            public string PathScene;
            public bool LevelStart;

            public PreloadGame(LevelSave save, string pathScene, bool levelStart)
            {
                EventType = GameEventTypes.LoadGame;
                GameSave = save;
                PathScene = pathScene;
                LevelStart = levelStart;
            }

            /// <summary>
            /// Sends the save, the scene path and LevelStart together, overwriting all three on the
            /// shared instance.
            /// </summary>
            public static void Trigger(LevelSave save, string pathScene, bool levelStart)
            {
                e.EventType = GameEventTypes.PreloadGame;
                e.GameSave = save;
                e.PathScene = pathScene;
                e.LevelStart = levelStart;
                MMEventManager.TriggerEvent(e);
            }
        }

        /// <summary>
        /// Save plus scene path, the same shape as SaveGame; the two differ only in struct type and
        /// tag, and the struct type decides which listeners receive each.
        /// </summary>
        public struct LoadGame
        {
            public GameEventTypes EventType { get; private set; }

            static LoadGame e;

            public LevelSave GameSave;
            public string PathScene;

            public LoadGame(LevelSave save, string pathScene)
            {
                EventType = GameEventTypes.LoadGame;
                GameSave = save;
                PathScene = pathScene;
            }

            public static void Trigger(LevelSave save, string pathScene)
            {
                e.EventType = GameEventTypes.LoadGame;
                e.GameSave = save;
                e.PathScene = pathScene;
                MMEventManager.TriggerEvent(e);
            }
        }

        /// <summary>
        /// Tag-only signal; no scene or save is attached.
        /// </summary>
        public struct StopGame
        {
            public GameEventTypes EventType { get; private set; }


            static StopGame e;

            public static void Trigger()
            {
                e.EventType = GameEventTypes.StopGame;
                MMEventManager.TriggerEvent(e);
            }
        }

        /// <summary>
        /// Carries only the scene path string to start from.
        /// </summary>
        public struct StartGame
        {
            public GameEventTypes EventType { get; private set; }

            static StartGame e;

            public string PathScene;

            public StartGame(string pathScene)
            {
                EventType = GameEventTypes.StartGame;
                PathScene = pathScene;
            }

            public static void Trigger(string pathScene)
            {
                e.EventType = GameEventTypes.StartGame;
                e.PathScene = pathScene;
                MMEventManager.TriggerEvent(e);
            }
        }

        /// <summary>
        /// Tag-only signal with no arguments.
        /// </summary>
        public struct ResetElements
        {
            public GameEventTypes EventType { get; private set; }


            static ResetElements e;

            public static void Trigger()
            {
                e.EventType = GameEventTypes.ResetElements;
                MMEventManager.TriggerEvent(e);
            }
        }

        /// <summary>
        /// Carries one scene path; the constructor and Trigger name the argument scenePath while
        /// the field is PathScene.
        /// </summary>
        public struct ActivateSpawnersFromSettings
        {
            public GameEventTypes EventType { get; private set; }

            static ActivateSpawnersFromSettings e;

            public string PathScene;

            public ActivateSpawnersFromSettings(string scenePath)
            {
                EventType = GameEventTypes.ActivateSpawnersFromSettings;
                PathScene = scenePath;
            }

            public static void Trigger(string scenePath)
            {
                e.EventType = GameEventTypes.ActivateSpawnersFromSettings;
                e.PathScene = scenePath;
                MMEventManager.TriggerEvent(e);
            }
        }

        /// <summary>
        /// Carries the path of the scene to unload, the same string-path shape used by StartGame
        /// and the save and load events.
        /// </summary>
        public struct UnloadScene
        {
            public GameEventTypes EventType { get; private set; }

            static UnloadScene e;

            public string PathScene;

            public UnloadScene(string scenePath)
            {
                EventType = GameEventTypes.UnloadScene;
                PathScene = scenePath;
            }

            public static void Trigger(string scenePath)
            {
                e.EventType = GameEventTypes.UnloadScene;
                e.PathScene = scenePath;
                MMEventManager.TriggerEvent(e);
            }
        }

        /// <summary>
        /// Carries one scene path string under its own struct type.
        /// </summary>
        public struct ActivateVisuals
        {
            public GameEventTypes EventType { get; private set; }

            static ActivateVisuals e;

            public string PathScene;

            public ActivateVisuals(string scenePath)
            {
                EventType = GameEventTypes.UnloadScene;
                PathScene = scenePath;
            }

            public static void Trigger(string scenePath)
            {
                e.EventType = GameEventTypes.UnloadScene;
                e.PathScene = scenePath;
                MMEventManager.TriggerEvent(e);
            }
        }

        /// <summary>
        /// Same single scene path field as ActivateVisuals, under its own struct type.
        /// </summary>
        public struct DeactivateVisuals
        {
            public GameEventTypes EventType { get; private set; }

            static DeactivateVisuals e;

            public string PathScene;

            public DeactivateVisuals(string scenePath)
            {
                EventType = GameEventTypes.UnloadScene;
                PathScene = scenePath;
            }

            public static void Trigger(string scenePath)
            {
                e.EventType = GameEventTypes.UnloadScene;
                e.PathScene = scenePath;
                MMEventManager.TriggerEvent(e);
            }
        }

        /// <summary>
        /// Pairs a tracker Character with an enemy Character; either can be null, as nothing checks
        /// the references before they are raised.
        /// </summary>
        public struct EnemyAlarmSignal
        {
            public GameEventTypes EventType { get; private set; }
            public Character Tracker;
            public Character Enemy;

            static EnemyAlarmSignal e;

            public EnemyAlarmSignal(Character tracker, Character enemy)
            {
                EventType = GameEventTypes.EnemyAlarmSignal;
                Tracker = tracker;
                Enemy = enemy;
            }

            public static void Trigger(Character tracker, Character enemy)
            {
                e.EventType = GameEventTypes.EnemyAlarmSignal;
                e.Tracker = tracker;
                e.Enemy = enemy;
                MMEventManager.TriggerEvent(e);
            }
        }

        /// <summary>
        /// Broadcasts a single bool, CanHide. The payload holds no character reference, so
        /// listeners cannot tell from it which character the change applies to.
        /// </summary>
        public struct CharacterHideStatusChange
        {
            public GameEventTypes EventType { get; private set; }
            public bool CanHide;

            static CharacterHideStatusChange e;

            public CharacterHideStatusChange(bool canHide)
            {
                EventType = GameEventTypes.CharacterHideStatusChange;
                CanHide = canHide;
            }

            public static void Trigger(bool canHide)
            {
                e.EventType = GameEventTypes.CharacterHideStatusChange;
                e.CanHide = canHide;
                MMEventManager.TriggerEvent(e);
            }
        }

        /// <summary>
        /// Sends one int count exactly as given; nothing clamps it, so a negative value would reach
        /// listeners unchanged.
        /// </summary>
        public struct UpdateEnemiesOnScreen
        {
            public GameEventTypes EventType { get; private set; }
            public int EnemiesOnScreen;

            static UpdateEnemiesOnScreen e;

            public UpdateEnemiesOnScreen(int enemiesOnScreen)
            {
                EventType = GameEventTypes.UpdateEnemiesOnScreen;
                EnemiesOnScreen = enemiesOnScreen;
            }

            public static void Trigger(int enemiesOnScreen)
            {
                e.EventType = GameEventTypes.UpdateEnemiesOnScreen;
                e.EnemiesOnScreen = enemiesOnScreen;
                MMEventManager.TriggerEvent(e);
            }
        }

        /// <summary>
        /// The struct name and enum entry differ in word order: this struct is tagged
        /// UpdateHuntingEnemies.
        /// </summary>
        public struct UpdateEnemiesHunting
        {
            public GameEventTypes EventType { get; private set; }
            public int EnemiesHunting;

            static UpdateEnemiesHunting e;

            public UpdateEnemiesHunting(int huntingEnemies)
            {
                EventType = GameEventTypes.UpdateHuntingEnemies;
                EnemiesHunting = huntingEnemies;
            }

            public static void Trigger(int huntingEnemies)
            {
                e.EventType = GameEventTypes.UpdateHuntingEnemies;
                e.EnemiesHunting = huntingEnemies;
                MMEventManager.TriggerEvent(e);
            }
        }

        /// <summary>
        /// The origin is a Vector2, unlike the Vector3 positions used elsewhere here; passing a
        /// Vector3 to Trigger goes through Unity's implicit conversion, which drops z.
        /// </summary>
        public struct AlternativeFireExplosion
        {
            public GameEventTypes EventType { get; private set; }
            public Vector2 ExplosionOrigin;

            static AlternativeFireExplosion e;

            public AlternativeFireExplosion(Vector2 explosionOrigin)
            {
                EventType = GameEventTypes.AlternativeFireExplosion;
                ExplosionOrigin = explosionOrigin;
            }

            public static void Trigger(Vector2 explosionOrigin)
            {
                e.EventType = GameEventTypes.AlternativeFireExplosion;
                e.ExplosionOrigin = explosionOrigin;
                MMEventManager.TriggerEvent(e);
            }
        }

        /// <summary>
        /// Tag-only signal with no fields beyond EventType.
        /// </summary>
        public struct ResumeGame
        {
            public GameEventTypes EventType { get; private set; }
            
            static ResumeGame e;

            public static void Trigger()
            {
                e.EventType = GameEventTypes.ResumeGame;
                MMEventManager.TriggerEvent(e);
            }
        }

        /// <summary>
        /// Payload-free: listeners learn only that the state changed, not who is observed or by
        /// whom. HeyGrassIAmNoLongerObserved below is its counterpart, and nothing here keeps the
        /// two balanced.
        /// </summary>
        public struct HeyGrassIAmObserved
        {
            public GameEventTypes EventType { get; private set; }
            
            static HeyGrassIAmObserved e;

            public static void Trigger()
            {
                e.EventType = GameEventTypes.HeyGrassIAmObserved;
                MMEventManager.TriggerEvent(e);
            }
        }
        
        public struct HeyGrassIAmNoLongerObserved
        {
            public GameEventTypes EventType { get; private set; }
            
            static HeyGrassIAmNoLongerObserved e;

            public static void Trigger()
            {
                e.EventType = GameEventTypes.HeyGrassIAmNoLongerObserved;
                MMEventManager.TriggerEvent(e);
            }
        }
        
        /// <summary>
        /// Tag-only signal with no arguments.
        /// </summary>
        public struct StartLevelWithCutscene
        {
            public GameEventTypes EventType { get; private set; }
            
            static StartLevelWithCutscene e;

            public static void Trigger()
            {
                e.EventType = GameEventTypes.StartLevelWithCutscene;
                MMEventManager.TriggerEvent(e);
            }
        }

        /// <summary>
        /// Hands listeners one Character reference, which stays held by the static instance until
        /// the next registration replaces it.
        /// </summary>
        public struct RegisterControlledCharacter
        {
            public GameEventTypes EventType { get; private set; }
            public Character Character;

            static RegisterControlledCharacter e;

            public RegisterControlledCharacter(Character character)
            {
                EventType = GameEventTypes.RegisterControlledCharacter;
                Character = character;
            }

            public static void Trigger(Character character)
            {
                e.EventType = GameEventTypes.RegisterControlledCharacter;
                e.Character = character;
                MMEventManager.TriggerEvent(e);
            }
        }
        
        /// <summary>
        /// The Enter, Stay and Exit camera trigger events share one shape, a trigger UUID string,
        /// and differ only in struct type and tag. Raising Stay over and over allocates nothing,
        /// since each call rewrites the same static instance.
        /// </summary>
        public struct EnterCameraTrigger
        {
            public GameEventTypes EventType { get; private set; }
            public string CameraTriggerUUID;

            static EnterCameraTrigger e;

            public EnterCameraTrigger(string cameraTriggerUUID)
            {
                EventType = GameEventTypes.EnterCameraTrigger;
                CameraTriggerUUID = cameraTriggerUUID;
            }

            public static void Trigger(string cameraTriggerUUID)
            {
                e.EventType = GameEventTypes.EnterCameraTrigger;
                e.CameraTriggerUUID = cameraTriggerUUID;
                
                MMEventManager.TriggerEvent(e);
            }
        }
        
        /// <summary>
        /// Same UUID-only payload as EnterCameraTrigger, under its own type and tag.
        /// </summary>
        public struct StayCameraTrigger
        {
            public GameEventTypes EventType { get; private set; }
            public string CameraTriggerUUID;

            static StayCameraTrigger e;

            public StayCameraTrigger(string cameraTriggerUUID)
            {
                EventType = GameEventTypes.StayCameraTrigger;
                CameraTriggerUUID = cameraTriggerUUID;
            }

            public static void Trigger(string cameraTriggerUUID)
            {
                e.EventType = GameEventTypes.StayCameraTrigger;
                e.CameraTriggerUUID = cameraTriggerUUID;
                
                MMEventManager.TriggerEvent(e);
            }
        }

        /// <summary>
        /// Same UUID-only payload as EnterCameraTrigger, under its own type and tag.
        /// </summary>
        public struct ExitCameraTrigger
        {
            public GameEventTypes EventType { get; private set; }
            public string CameraTriggerUUID;

            static ExitCameraTrigger e;

            public ExitCameraTrigger(string cameraTriggerUUID)
            {
                EventType = GameEventTypes.ExitCameraTrigger;
                CameraTriggerUUID = cameraTriggerUUID;
            }

            public static void Trigger(string cameraTriggerUUID)
            {
                e.EventType = GameEventTypes.ExitCameraTrigger;
                e.CameraTriggerUUID = cameraTriggerUUID;
                
                MMEventManager.TriggerEvent(e);
            }
        }

        /// <summary>
        /// Reports completion at a world position given as a Vector3.
        /// </summary>
        public struct DrivegunEventCompleted
        {
            public GameEventTypes EventType { get; private set; }
            public Vector3 EventPosition;

            static DrivegunEventCompleted e;

            public DrivegunEventCompleted(Vector3 eventPosition)
            {
                EventType = GameEventTypes.DrivegunEventCompleted;
                EventPosition = eventPosition;
            }

            public static void Trigger(Vector3 eventPosition)
            {
                e.EventType = GameEventTypes.DrivegunEventCompleted;
                e.EventPosition = eventPosition;
                MMEventManager.TriggerEvent(e);
            }
        }

        /// <summary>
        /// Same Vector3 position payload as DrivegunEventCompleted, but a separate type, so each
        /// reaches only its own listeners.
        /// </summary>
        public struct DarkLightPostProcessEvent
        {
            public GameEventTypes EventType { get; private set; }
            public Vector3 EventPosition;

            static DarkLightPostProcessEvent e;

            public DarkLightPostProcessEvent(Vector3 eventPosition)
            {
                EventType = GameEventTypes.DarkLightPostProcessEvent;
                EventPosition = eventPosition;
            }

            public static void Trigger(Vector3 eventPosition)
            {
                e.EventType = GameEventTypes.DarkLightPostProcessEvent;
                e.EventPosition = eventPosition;
                MMEventManager.TriggerEvent(e);
            }
        }

        /// <summary>
        /// Carries three enum values nested in FMODEnemyTrackChangeTrigger: a mood, a sound mode
        /// and a status. The constructor assigns mode before mood; the order has no effect, since
        /// each field is set on its own and all three are set on every call.
        /// </summary>
        public struct ChangeEnemyTrackMood
        {
            public GameEventTypes EventType { get; private set; }
            public FMODEnemyTrackChangeTrigger.TrackMood NewMood;
            public FMODEnemyTrackChangeTrigger.SoundMode NewMode;
            public FMODEnemyTrackChangeTrigger.TrackStatus NewStatus;

            static ChangeEnemyTrackMood e;

            public ChangeEnemyTrackMood(FMODEnemyTrackChangeTrigger.TrackMood newMood, FMODEnemyTrackChangeTrigger.SoundMode newMode, FMODEnemyTrackChangeTrigger.TrackStatus newStatus)
            {
                EventType = GameEventTypes.ChangeEnemyTrackMood;
                NewMode = newMode;
                NewMood = newMood;
                NewStatus = newStatus;
            }

            public static void Trigger(FMODEnemyTrackChangeTrigger.TrackMood newMood, FMODEnemyTrackChangeTrigger.SoundMode newMode, FMODEnemyTrackChangeTrigger.TrackStatus newStatus)
            {
                e.EventType = GameEventTypes.ChangeEnemyTrackMood;
                e.NewMood = newMood;
                e.NewMode = newMode;
                e.NewStatus = newStatus;
                MMEventManager.TriggerEvent(e);
            }
        }

        /// <summary>
        /// Sends one int count as given, without clamping.
        /// </summary>
        public struct UpdateEnemiesNotReaching
        {
            public GameEventTypes EventType { get; private set; }
            public int NonReachingEnemies;

            static UpdateEnemiesNotReaching e;

            public UpdateEnemiesNotReaching(int nonReachingEnemies)
            {
                EventType = GameEventTypes.UpdateEnemiesNotReaching;
                NonReachingEnemies = nonReachingEnemies;
            }

            public static void Trigger(int nonReachingEnemies)
            {
                e.EventType = GameEventTypes.UpdateEnemiesNotReaching;
                e.NonReachingEnemies = nonReachingEnemies;
                MMEventManager.TriggerEvent(e);
            }
        }
        
        /// <summary>
        /// Tag-only signal with no arguments.
        /// </summary>
        public struct ImpactPostProcessEvent
        {
            public GameEventTypes EventType { get; private set; }

            static ImpactPostProcessEvent e;

            public static void Trigger()
            {
                e.EventType = GameEventTypes.ImpactPostProcessEvent;
                MMEventManager.TriggerEvent(e);
            }
        }

        /// <summary>
        /// Sends a single bool, IsUnderLight. Sending the same value twice raises two events, as
        /// nothing compares it with the previous state.
        /// </summary>
        public struct SevenUnderLight
        {
            public GameEventTypes EventType { get; private set; }
            public bool IsUnderLight;

            static SevenUnderLight e;

            public static void Trigger(bool isUnderLight)
            {
                e.EventType = GameEventTypes.SevenUnderLight;
                e.IsUnderLight = isUnderLight;
                MMEventManager.TriggerEvent(e);
            }
        }

        /// <summary>
        /// Sends one int count as given, without clamping.
        /// </summary>
        public struct UpdateAISearching
        {
            public GameEventTypes EventType { get; private set; }
            public int AISearching;

            static UpdateAISearching e;

            public UpdateAISearching(int aiSearching)
            {
                EventType = GameEventTypes.UpdateAISearching;
                AISearching = aiSearching;
            }

            public static void Trigger(int aiSearching)
            {
                e.EventType = GameEventTypes.UpdateAISearching;
                e.AISearching = aiSearching;
                MMEventManager.TriggerEvent(e);
            }
        }

        /// <summary>
        /// Passes the boundary BoxCollider2D and the GameObject that entered it.
        /// CameraBoundariesExit below has the same two fields under its own type.
        /// </summary>
        public struct CameraBoundariesEnter
        {
            public GameEventTypes EventType { get; private set; }
            public BoxCollider2D Collider;
            public GameObject Other;

            static CameraBoundariesEnter e;

            public CameraBoundariesEnter(BoxCollider2D collider, GameObject other)
            {
                EventType = GameEventTypes.CameraBoundariesEnter;
                Collider = collider;
                Other = other;
            }

            /// <summary>
            /// Overwrites both references on the shared instance each call, so the collider and
            /// object from the previous entry are no longer held once a new one arrives.
            /// </summary>
            public static void Trigger(BoxCollider2D collider, GameObject other)
            {
                e.EventType = GameEventTypes.CameraBoundariesEnter;
                e.Collider = collider;
                e.Other = other;
                MMEventManager.TriggerEvent(e);
            }
        }

        public struct CameraBoundariesExit
        {
            public GameEventTypes EventType { get; private set; }
            public BoxCollider2D Collider;
            public GameObject Other;

            static CameraBoundariesExit e;

            public CameraBoundariesExit(BoxCollider2D collider, GameObject other)
            {
                EventType = GameEventTypes.CameraBoundariesExit;
                Collider = collider;
                Other = other;
            }

            public static void Trigger(BoxCollider2D collider, GameObject other)
            {
                e.EventType = GameEventTypes.CameraBoundariesExit;
                e.Collider = collider;
                e.Other = other;
                MMEventManager.TriggerEvent(e);
            }
        }
        
        /// <summary>
        /// Tag-only signal with no arguments.
        /// </summary>
        public struct ForceParallaxUpdate
        {
            public GameEventTypes EventType { get; private set; }

            static ForceParallaxUpdate e;

            public static void Trigger()
            {
                e.EventType = GameEventTypes.ForceParallaxUpdate;
                MMEventManager.TriggerEvent(e);
            }
        }
        
        /// <summary>
        /// Tag-only, unlike CharacterDeathEvent, which names the character; the two are separate
        /// types and are raised independently.
        /// </summary>
        public struct PlayerIsDead
        {
            public GameEventTypes EventType { get; private set; }

            static PlayerIsDead e;

            public static void Trigger()
            {
                e.EventType = GameEventTypes.PlayerIsDead;
                MMEventManager.TriggerEvent(e);
            }
        }

        /// <summary>
        /// Carries a device from Unity's Input System package, named with its full namespace
        /// because the file has no using directive for it.
        /// </summary>
        public struct InputDeviceChange
        {
            public GameEventTypes EventType { get; private set; }
            public UnityEngine.InputSystem.InputDevice NewInputDevice;

            static InputDeviceChange e;

            public static void Trigger(UnityEngine.InputSystem.InputDevice newInputDevice)
            {
                e.EventType = GameEventTypes.InputDeviceChange;
                e.NewInputDevice = newInputDevice;
                MMEventManager.TriggerEvent(e);
            }
        }
        
        /// <summary>
        /// Sends a maximum and a current distance as two floats. No ratio is computed and
        /// CurrentDistance is not checked against MaxDistance, so a current of 12 with a max of 10
        /// is sent as is.
        /// </summary>
        public struct NearDarkLightEvent
        {
            public GameEventTypes EventType { get; private set; }
            public float MaxDistance;
            public float CurrentDistance;

            static NearDarkLightEvent e;

            public static void Trigger(float maxDistance, float currentDistance)
            {
                e.EventType = GameEventTypes.NearDarkLightEvent;
                e.MaxDistance = maxDistance;
                e.CurrentDistance = currentDistance;
                MMEventManager.TriggerEvent(e);
            }
        }
        
        /// <summary>
        /// Sends one int count as given, without clamping.
        /// </summary>
        public struct UpdateDarkLightNear
        {
            public GameEventTypes EventType { get; private set; }
            public int CurrentDarkLightCount;

            static UpdateDarkLightNear e;

            public static void Trigger(int currentDarkLightCount)
            {
                e.EventType = GameEventTypes.UpdateDarkLightNear;
                e.CurrentDarkLightCount = currentDarkLightCount;
                MMEventManager.TriggerEvent(e);
            }
        }

        /// <summary>
        /// Trigger here assigns nothing to the static instance and raises it as it stands.
        /// </summary>
        public struct JoyconSwitchReset
        {
            public GameEventTypes EventType { get; private set; }
            
            static JoyconSwitchReset e;

            public static void Trigger()
            {
                MMEventManager.TriggerEvent(e);
            }
        }
    }
}
