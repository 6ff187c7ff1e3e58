/*
 * Stores per-level settings serialized on a component and answers lookups by level number. Each
 * getter scans the list in order and returns the first entry whose Level matches, so if two
 * entries share a level number the earlier one wins. A level with no entry gets a fallback: null
 * scenes, Normal start mode, zero bullets or a new empty pooler list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelveRa.EvbeLia
{
    public class ScenesList : MonoBehaviour
    {
        public enum LevelStartMode
        {
            Normal,
            Cutscene
        }
        
        /// <summary>
        /// Serialized with the component but hidden from the default Inspector.
        /// </summary>
        [SerializeField, HideInInspector]
        private List<ScenesLevel> _levels = new List<ScenesLevel>();

        [System.Serializable]
        public struct ScenesLevel
        {
            [HideInInspector]
            public int Level;
            [HideInInspector]
            public List<string> InitialScenes;
            [HideInInspector]
            public List<bool> AreCustomScenes;
            [HideInInspector]
            public LevelStartMode StartMode;
            [HideInInspector]
            public int MaxBulletCountOnStart;
            [HideInInspector]
            public List<PooledTypes.Types> LevelPoolers;
        }

        /// <summary>
        /// Returns the entry's own list reference, so a caller that changes it changes the stored
        /// settings. Returns null when no entry matches, so callers must check for null.
        /// </summary>
        public List<string> GetScenes(int level)
        {
            foreach (var l in _levels)
            {
                if (l.Level == level)
                {
                    return l.InitialScenes;
                }
            }
            return null;
        }

        public LevelStartMode GetStartMode(int level)
        {
            foreach (var l in _levels)
            {
                if (l.Level == level)
                {
                    return l.StartMode;
                }
            }
            return LevelStartMode.Normal;
        }

        /// <summary>
        /// Counts entries, not the highest level number: entries for levels 1, 2 and 5 give 3.
        /// </summary>
        public int GetNumberLevels()
        {
            return _levels.Count;
        }

        /// <summary>
        /// Exposes the live list itself, not a copy.
        /// </summary>
        public List<ScenesLevel> Levels => _levels;

        public int GetMaxBulletOnStart(int level)
        {
            foreach (var l in _levels)
            {
                if (l.Level == level)
                {
                    return l.MaxBulletCountOnStart;
                }
            }
            return 0;
        }

        public List<PooledTypes.Types> GetLevelPoolers(int level)
        {
            foreach (var l in _levels)
            {
                if (l.Level == level)
                {
                    return l.LevelPoolers;
                }
            }
            // Returns a fresh list on each miss, so callers can iterate the result without a null
            // check.
            return new List<PooledTypes.Types>();
        }
    }
}
