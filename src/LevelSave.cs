/*
 * Snapshot of a level checkpoint for saving. It holds camera state, player position and gun state,
 * per-object state keyed by string identifiers, loaded scene paths, soundtracks, tutorials and
 * temporary statistics. The constructor fills every collection with an empty instance and takes
 * the level number from LevelManager when one exists. GetClone builds a new snapshot and copies
 * every field, using the static helpers so the copy gets its own lists, arrays and dictionaries,
 * and struct entries in them are copied by value. These public helpers are also used by
 * GeneralSave.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SelveRa.EvbeLia
{
    [Serializable]
    public class LevelSave
    {
        public string FileVersion;

        public string CheckpointUUID;

        public int Level;

        public string ActiveCameraUUID;
        public Vector2S ActiveCameraPosition;

        public List<string> CameraTriggersUsed;
        public List<DollyCamera> DollyCameras;

        public Vector2S PlayerPosition;

        public int CurrentGunCharge;
        public int MaxGunCharge;
        public bool HasGun;
        public bool HasKilled;

        public LightBulletInfo[] PlayerDriveGunCharges;

        public Dictionary<String, bool> EnemySpawnersDictionary;
        public Dictionary<String, LightBulletInfo[]> LightContainersDictionary;

        public Dictionary<String, bool> ActiveElementsDictionary;
        public Dictionary<String, bool> InteractiveElementsDictionary;
        public Dictionary<String, bool> BirdsActivatedDictionary;

        public Dictionary<String, PlatformInfo> PlatformDictionary;

        public Dictionary<String, List<LightBulletInfo>> EnemyBulletSources;

        public Dictionary<String, int> Cutscenes;
        public Dictionary<string, VisibilityTrigger> VisibilityTriggers;

        public List<string> activeScenesPaths;
        public List<string> CurrentMainSoundTracks;

        public List<int> Tutorials;

        public GeneralSave.GameStatistics TempStats;

        public LevelSave()
        {
            FileVersion = "0.0.8";
            CheckpointUUID = "";

            // Falls back to level 0 when no LevelManager instance exists.
            if (LevelManager.Instance != null)
            {
                Level = LevelManager.Instance.ActualLevel;
            }
            else
            {
                Level = 0;
            }

            ActiveCameraUUID = "";
            ActiveCameraPosition = new Vector2S(0, 0);
            DollyCameras = new List<DollyCamera>();
            CameraTriggersUsed = new List<string>();

            PlayerPosition = new Vector2S(0, 0);

            CurrentGunCharge = 0;
            MaxGunCharge = 0;
            HasGun = false;
            HasKilled = false;
            // Null by default; CloneArray maps null to null, so a clone keeps it null.
            PlayerDriveGunCharges = null;

            LightContainersDictionary = new Dictionary<string, LightBulletInfo[]>();

            EnemySpawnersDictionary = new Dictionary<string, bool>();
            ActiveElementsDictionary = new Dictionary<string, bool>();
            BirdsActivatedDictionary = new Dictionary<string, bool>();
            InteractiveElementsDictionary = new Dictionary<string, bool>();

            PlatformDictionary = new Dictionary<string, PlatformInfo>();

            activeScenesPaths = new List<string>();

            EnemyBulletSources = new Dictionary<string, List<LightBulletInfo>>();

            CurrentMainSoundTracks = new List<string>();

            Tutorials = new List<int>();

            TempStats = new GeneralSave.GameStatistics();

            Cutscenes = new Dictionary<string, int>();
            VisibilityTriggers = new Dictionary<string, VisibilityTrigger>();
        }

        public LevelSave GetClone()
        {
            // Every field is assigned below, so the constructor's defaults, including the
            // LevelManager lookup, are all replaced.
            LevelSave clone = new LevelSave();

            clone.FileVersion = FileVersion;

            clone.CheckpointUUID = CheckpointUUID;
            clone.Level = Level;
            clone.ActiveCameraUUID = ActiveCameraUUID;
            // Vector2S is a struct, so positions are copied by value.
            clone.ActiveCameraPosition = ActiveCameraPosition;
            clone.CameraTriggersUsed = CloneList(CameraTriggersUsed);
            clone.DollyCameras = CloneList(DollyCameras);

            clone.PlayerPosition = PlayerPosition;
            clone.CurrentGunCharge = CurrentGunCharge;
            clone.MaxGunCharge = MaxGunCharge;
            clone.HasGun = HasGun;
            clone.HasKilled = HasKilled;
            clone.PlayerDriveGunCharges = CloneArray(PlayerDriveGunCharges);

            clone.EnemySpawnersDictionary = CloneDictionarySimple(EnemySpawnersDictionary);
            // Dictionaries whose values are arrays or lists need the nested helpers;
            // CloneDictionarySimple would give the clone the same arrays as the original.
            clone.LightContainersDictionary = CloneDictionaryArray(LightContainersDictionary);

            clone.ActiveElementsDictionary = CloneDictionarySimple(ActiveElementsDictionary);
            clone.InteractiveElementsDictionary = CloneDictionarySimple(InteractiveElementsDictionary);
            clone.BirdsActivatedDictionary = CloneDictionarySimple(BirdsActivatedDictionary);

            clone.PlatformDictionary = CloneDictionarySimple(PlatformDictionary);

            clone.EnemyBulletSources = CloneDictionaryList(EnemyBulletSources);

            clone.Cutscenes = CloneDictionarySimple(Cutscenes);
            clone.VisibilityTriggers = CloneDictionarySimple(VisibilityTriggers);

            clone.activeScenesPaths = CloneList(activeScenesPaths);

            clone.CurrentMainSoundTracks = CloneList(CurrentMainSoundTracks);

            clone.Tutorials = CloneList(Tutorials);

            // GameStatistics is a struct, so the clone gets its own counters.
            clone.TempStats = TempStats;

            return clone;
        }

        /// <summary>
        /// Makes a shallow copy: a new list with the same elements in the same order. The list must
        /// not be null, since foreach on null throws NullReferenceException.
        /// </summary>
        public static List<T> CloneList<T>(List<T> list)
        {
            List<T> clone = new List<T>();

            foreach (T t in list)
            {
                clone.Add(t);
            }

            return clone;
        }

        /// <summary>
        /// Copies element by element into a new array of the same length; unlike the other helpers,
        /// it accepts null and returns null.
        /// </summary>
        public static T[] CloneArray<T>(T[] array)
        {
            if (array == null)
            {
                return null;
            }

            T[] clone = new T[array.Length];

            for (int i = 0; i < array.Length; ++i)
            {
                clone[i] = array[i];
            }

            return clone;
        }

        /// <summary>
        /// Copies each key/value pair into a new dictionary. Values are assigned, so struct values
        /// are copied and reference values are shared. The source must not be null.
        /// </summary>
        public static Dictionary<K, V> CloneDictionarySimple<K, V>(Dictionary<K, V> dictionary)
        {
            Dictionary<K, V> clone = new Dictionary<K, V>();

            foreach (K key in dictionary.Keys)
            {
                clone.Add(key, dictionary[key]);
            }

            return clone;
        }

        /// <summary>
        /// Each array value is copied through CloneArray, so null arrays stay null and other arrays
        /// are not shared with the source.
        /// </summary>
        public static Dictionary<K, T[]> CloneDictionaryArray<K, T>(Dictionary<K, T[]> dictionary)
        {
            Dictionary<K, T[]> clone = new Dictionary<K, T[]>();

            foreach (K key in dictionary.Keys)
            {
                clone.Add(key, CloneArray(dictionary[key]));
            }

            return clone;
        }

        /// <summary>
        /// Each list value is copied through CloneList, so a null list value would throw here.
        /// </summary>
        public static Dictionary<K, List<T>> CloneDictionaryList<K, T>(Dictionary<K, List<T>> dictionary)
        {
            Dictionary<K, List<T>> clone = new Dictionary<K, List<T>>();

            foreach (K key in dictionary.Keys)
            {
                clone.Add(key, CloneList(dictionary[key]));
            }

            return clone;
        }

        /// <summary>
        /// A plain float pair used for stored positions, marked Serializable like the rest of the
        /// save.
        /// </summary>
        [Serializable]
        public struct Vector2S
        {
            public float X;
            public float Y;

            public Vector2S(float x, float y)
            {
                X = x;
                Y = y;
            }
        }

        [Serializable]
        public struct DollyCamera
        {
            public string CameraUUID;
            
            //Path stuff
            public float PathPosition;
        }

        /// <summary>
        /// Per-bullet record; arrays and lists of it are stored per source or container key.
        /// </summary>
        [Serializable]
        public struct LightBulletInfo
        {
            public String SourceID;
            public LightBulletStatus.LightBulletType Type;
            public float MaxTimer;

        }

        /// <summary>
        /// Stored state of a moving platform: its position, current and previous index, direction
        /// flag and active flag.
        /// </summary>
        [Serializable]
        public struct PlatformInfo
        {
            public Vector2S Position;

            public int CurrentIndex;
            public int PreviousIndex;
            public bool IsInverse;
            public bool IsActive;
        }

        [Serializable]
        public struct VisibilityTrigger
        {
            public bool ActivationExecuted;

            public bool DeactivationExecuted;

            public bool ColliderEnable;
        }
    }

}
