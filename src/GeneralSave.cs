using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

namespace SelveRa.EvbeLia
{
    [Serializable]
    public class GeneralSave
    {
        public string FileVersion;
        public SettingsStatus.Language Language;

        public bool GrainEffect;
        public bool VSync;

        public float GammaValue;

        public float MasterVolume;
        public float MusicVolume;
        public float VfxVolume;

        public bool UseVibration;

        public bool CampaignComplete;

        public List<int> UnlockedLevels;
        public List<int> UnlockedLogs;
        public List<DieAbility.DeathType> UnlockedDeaths;
        public GameStatistics Statistics;

        public bool FreeButtonUnlocked;

        public Dictionary<Guid, string> InputControlBindings;

        public bool SpeedrunSetting;

        public GeneralSave()
        {
            FileVersion = "0.1.3";
            ResetSettings();
            ResetGameSaveData();
            ResetKeyBindings();
            Statistics = new GameStatistics();
            InputControlBindings = new Dictionary<Guid, string>();
        }

        public void ResetGameSaveData()
        {
            CampaignComplete = false;
            UnlockedLevels = new List<int>();
            UnlockedLogs = new List<int>();
            UnlockedDeaths = new List<DieAbility.DeathType>();
            Statistics = new GameStatistics();
            InputControlBindings = new Dictionary<Guid, string>();

            FreeButtonUnlocked = false;
        }

        public void ResetSettings()
        {
            if (Application.systemLanguage == SystemLanguage.Italian)
            {
                Language = SettingsStatus.Language.it;
            }
            else if (Application.systemLanguage == SystemLanguage.German)
            {
                Language = SettingsStatus.Language.de;
            }
            else if (Application.systemLanguage == SystemLanguage.French)
            {
                Language = SettingsStatus.Language.fr;
            }
            else if (Application.systemLanguage == SystemLanguage.Spanish)
            {
                Language = SettingsStatus.Language.es;
            }
            else if (Application.systemLanguage == SystemLanguage.Korean)
            {
                Language = SettingsStatus.Language.kr;
            }
            else
            {
                Language = SettingsStatus.Language.en;
            }

            UseVibration = true;
            GrainEffect = false;
            SpeedrunSetting = false;

#if !UNITY_WEBGL
            VSync = false;
#else
            VSync = true;
#endif

            GammaValue = 0.5f;

            MasterVolume = 1;
            MusicVolume = 1;
            VfxVolume = 1;

            InputControlBindings = new Dictionary<Guid, string>();
        }

        public void ResetKeyBindings()
        {
            InputControlBindings = new Dictionary<Guid, string>();
            VesperInputActions actions = new VesperInputActions();
            foreach (InputActionMap map in actions.asset.actionMaps)
            {
                map.RemoveAllBindingOverrides();
            }
        }

        private int FindBindingForControllerType(ref VesperInputActions inputActions, InputStatus.InputActions action, string deviceName, string bindingName = null)
        {
            if (action == InputStatus.InputActions.MOVE)
            {
                for (int i = 0; i < inputActions.Player.Move.bindings.Count; i++)
                {
                    InputBinding tempBinding = inputActions.Player.Move.bindings[i];

                    if (bindingName != null)
                    {
                        if (!tempBinding.isComposite && tempBinding.name != null && tempBinding.name.ToLower().Equals(bindingName))
                        {
                            return i;
                        }
                    }

                    if (!tempBinding.isComposite && tempBinding.effectivePath.ToLower().Contains(deviceName))
                    {
                        return i;
                    }
                }
            }

            return -1;
        }

        [Serializable]
        public struct GameStatistics
        {
            public float TotalTime;

            public int Kills;
            public int Deaths;

            public int EnemiesFreed;
            public int ControlledEnemies;

            public float TotalDistance;
            public int AbsorbedBullets;
            public int ReleasedBullets;

            public int AlternativeFires;
            public int ToreroJumps;

            public void AddStatistics(GameStatistics tempStats)
            {
                this.TotalTime += tempStats.TotalTime;
                this.Kills += tempStats.Kills;
                this.Deaths += tempStats.Deaths;
                this.EnemiesFreed += tempStats.EnemiesFreed;
                this.ControlledEnemies += tempStats.ControlledEnemies;
                this.TotalDistance += tempStats.TotalDistance;
                this.AbsorbedBullets += tempStats.AbsorbedBullets;
                this.ReleasedBullets += tempStats.ReleasedBullets;
                this.AlternativeFires += tempStats.AlternativeFires;
                this.ToreroJumps += tempStats.ToreroJumps;
            }
        }

        public GeneralSave GetClone()
        {
            GeneralSave clone = new GeneralSave();

            clone.FileVersion = this.FileVersion;

            clone.Language = this.Language;

            //Graphics
            clone.GrainEffect = this.GrainEffect;
            clone.SpeedrunSetting = this.SpeedrunSetting;
            clone.VSync = this.VSync;

            clone.GammaValue = this.GammaValue;

            //Audio
            clone.MasterVolume = this.MasterVolume;
            clone.MusicVolume = this.MusicVolume;
            clone.VfxVolume = this.VfxVolume;

            //Controls
            clone.UseVibration = this.UseVibration;

            //Game
            clone.CampaignComplete = this.CampaignComplete;
            clone.UnlockedLevels = LevelSave.CloneList(this.UnlockedLevels);
            clone.UnlockedLogs = LevelSave.CloneList(this.UnlockedLogs);
            clone.UnlockedDeaths = LevelSave.CloneList(this.UnlockedDeaths);
            clone.Statistics = this.Statistics;
            clone.FreeButtonUnlocked = this.FreeButtonUnlocked;

            clone.InputControlBindings = LevelSave.CloneDictionarySimple(this.InputControlBindings);

            return clone;
        }
    }
}
