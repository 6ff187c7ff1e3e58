/*
 * Keeps sets of string ids for AI that are on screen, hunting, unable to reach or searching, and
 * for dark lights that are near. After every add or remove it broadcasts the new size of that set
 * through a GameEvents trigger. Each list is kept free of duplicates by a Contains check, so an id
 * counts once however often it is added. The dark-light set also drives an iCUEManager state: the
 * state is set when the first id arrives and cleared when the last one leaves.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelveRa.EvbeLia
{
    public class AdaptiveAISoundManager : MonoBehaviour
    {
        /// <summary>
        /// Counts are of distinct ids, read straight from the backing lists.
        /// </summary>
        public int AIOnScreen
        {
            get
            {
                return _AIsOnScreen.Count;
            }
        }

        public int AIsHunting
        {
            get
            {
                return _AIsHunting.Count;
            }
        }

        public int AIsCannotReach
        {
            get
            {
                return _AIsCannotReach.Count;
            }
        }

        public int AIsSearching
        {
            get
            {
                return _AIsSearching.Count;
            }
        }

        public int DarkLightNear
        {
            get
            {
                return _darkLightNear.Count;
            }
        }

        /// <summary>
        /// Lists used as sets; callers must pass the same id string on add and remove for an entry
        /// to leave.
        /// </summary>
        private List<string> _AIsOnScreen = new List<string>();
        private List<string> _AIsHunting = new List<string>();
        private List<string> _AIsCannotReach = new List<string>();
        private List<string> _AIsSearching = new List<string>();
        private List <string> _darkLightNear = new List<string>();

        /// <summary>
        /// The event fires even when the id was already present, so listeners may receive the same
        /// count twice in a row.
        /// </summary>
        public void AddToEnemiesOnScreen(string id)
        {
            if (!_AIsOnScreen.Contains(id))
            {
                _AIsOnScreen.Add(id);
            }

            GameEvents.UpdateEnemiesOnScreen.Trigger(_AIsOnScreen.Count);
        }

        public void RemoveFromEnemiesOnScreen(string id)
        {
            if (_AIsOnScreen.Contains(id))
            {
                _AIsOnScreen.Remove(id);
            }

            GameEvents.UpdateEnemiesOnScreen.Trigger(_AIsOnScreen.Count);
        }

        public void AddHuntingAI(string id)
        {
            if (!_AIsHunting.Contains(id))
            {
                _AIsHunting.Add(id);
            }

            GameEvents.UpdateEnemiesHunting.Trigger(_AIsHunting.Count);
        }

        public void RemoveHuntingAI(string id)
        {
            if (_AIsHunting.Contains(id))
            {
                _AIsHunting.Remove(id);
            }

            GameEvents.UpdateEnemiesHunting.Trigger(_AIsHunting.Count);
        }

        public void AddAICannotReach(string id)
        {
            if (!_AIsCannotReach.Contains(id))
            {
                _AIsCannotReach.Add(id);
            }

            GameEvents.UpdateEnemiesNotReaching.Trigger(_AIsCannotReach.Count);
        }

        public void RemoveAICannotReach(string id)
        {
            if (_AIsCannotReach.Contains(id))
            {
                _AIsCannotReach.Remove(id);
            }

            GameEvents.UpdateEnemiesNotReaching.Trigger(_AIsCannotReach.Count);
        }

        public void AddAISearching(string id)
        {
            if (!_AIsSearching.Contains(id))
            {
                _AIsSearching.Add(id);
            }

            GameEvents.UpdateAISearching.Trigger(_AIsSearching.Count);
        }

        public void RemoveAISearching(string id)
        {
            if (_AIsSearching.Contains(id))
            {
                _AIsSearching.Remove(id);
            }

            GameEvents.UpdateAISearching.Trigger(_AIsSearching.Count);
        }

        public void AddDarkLightNear(string id)
        {
            if(!_darkLightNear.Contains(id))
            {
                _darkLightNear.Add(id);
            }

            GameEvents.UpdateDarkLightNear.Trigger(_darkLightNear.Count);

            // Only the move from zero to one id sets the SDKL_SparksPurple state; adding a second
            // or third id leaves the state as it is.
            if (iCUEManager.Instance.Initialized && _darkLightNear.Count == 1)
            {
                iCUEWrapper.CgSdkSetState(iCUEManager.iCUEProfiles.SDKL_SparksPurple.ToString());
            }
        }

        public void RemoveDarkLightNear(string id)
        {
            if(_darkLightNear.Contains(id))
            {
                _darkLightNear.Remove(id);
            }

            GameEvents.UpdateDarkLightNear.Trigger(_darkLightNear.Count);

            // Clears the state once the set is empty. This also happens when an unknown id is
            // removed while the set is already empty.
            if (iCUEManager.Instance.Initialized && _darkLightNear.Count < 1)
            {
                iCUEWrapper.CgSdkClearState(iCUEManager.iCUEProfiles.SDKL_SparksPurple.ToString());
            }
        }

        /// <summary>
        /// Empties all five sets at once, re-broadcasts zero for the hunting, not-reaching and
        /// dark-light counts, then clears the lighting state if iCUEManager is initialized.
        /// </summary>
        public void ResetEnemiesOnScreen()
        {
            _AIsOnScreen.Clear();
            _AIsHunting.Clear();
            _AIsCannotReach.Clear();
            _AIsSearching.Clear();
            _darkLightNear.Clear();

            GameEvents.UpdateEnemiesHunting.Trigger(_AIsHunting.Count);
            GameEvents.UpdateEnemiesNotReaching.Trigger(_AIsCannotReach.Count);
            GameEvents.UpdateDarkLightNear.Trigger(_darkLightNear.Count);

            if (iCUEManager.Instance.Initialized)
            {
                iCUEWrapper.CgSdkClearState(iCUEManager.iCUEProfiles.SDKL_SparksPurple.ToString());
            }
        }
    }
}
