/*
 * Acts as the game's single persistent coordinator: it loads the general, campaign and level save
 * files through FileManagement, applies stored settings, and runs the coroutines that move the
 * player between the main menu and levels. Start loads the files, and Update waits until UI texts
 * report loaded before applying language, audio and frame rate once. Every settings setter writes
 * into GeneralSaveData and saves at once, while the statistics adders change it only in memory.
 * The level entry points stop any running setup and start SetupGameCoroutine, which fades to black
 * and loads scenes either from DynamicLevelSave or from the level's scene list.
 * FinishLevelCoroutine then advances the campaign or returns to the menu.
 */
using System.Collections.Generic;
using UnityEngine;
using FMODUnity;
using MoreMountains.Tools;
using System.Collections;
using System;
using DG.Tweening;
using UnityEngine.SceneManagement;
using UnityEngine.InputSystem;

namespace SelveRa.EvbeLia
{
    /// <summary>
    /// Start fetches both required components with GetComponent and calls them without null checks,
    /// so these attributes keep both on the same GameObject.
    /// </summary>
    [RequireComponent(typeof(FileManagement))]
    [RequireComponent(typeof(ScenesList))]
    public class GameManager : MonoBehaviour
    {
        public bool StartWithMainMenu;
        /// <summary>
        /// Assigned in Awake by the first instance to wake; any later instance destroys its own
        /// GameObject.
        /// </summary>
        public static GameManager Instance;
        public SettingsStatus.Language CurrentLanguage;
        [SerializeField]
        private float _fadeTime = 1f;
        /// <summary>
        /// GoToMainMenu keeps only these scenes loaded, and GoToMenuFromSplashScreen loads
        /// whichever of them are not already active.
        /// </summary>
        [SerializeField, TooltipAttribute("The scenes of the main menu.")] private List<string> _mainMenuScenes = new List<string>();

        /// <summary>
        /// Built in Initialize in the MainMenu state; the menu, pause, play and loading flows
        /// switch it with ChangeState.
        /// </summary>
        [HideInInspector]
        public MMStateMachine<GameStatus.GameStates> GameState;

        #region PUBLIC_VARIABLES
        public bool IsDemo { get { return _isDemo; } }
        public bool IsDebug { get { return _isDebug; } }
        #endregion


        #region PRIVATE_VARIABLES
        [SerializeField] private bool _isDemo;
        [SerializeField] private bool _isDebug;
        /// <summary>
        /// Holds the rendering size cached by the last SetupResolution; Update compares it to the
        /// live display size. Starting at 0 means the first fullscreen Update always runs
        /// SetupResolution.
        /// </summary>
        public float _displayHeight = 0;
        public float _displayWidth = 0;
        private ScenesList _levelsStruct;
        private FileManagement _fileManagement;
        /// <summary>
        /// Frame-rate ceiling that SetupFrameRate divides the monitor refresh rate by when VSync is
        /// on.
        /// </summary>
        private const int MAX_FPS = 120;

        /// <summary>
        /// Raised by a scene-loading callback and polled by DestroyPoolersAsync. GoToMainMenu
        /// clears it first so the wait is tied to the new load.
        /// </summary>
        private bool _startResetPoolers;
        /// <summary>
        /// Toggled by the F16 debug key; while true, debug-mode Update turns the Unity logger off
        /// each frame it finds it on.
        /// </summary>
        private bool _disabledConsole;
        /// <summary>
        /// Handle to the running SetupGameCoroutine. Each level entry point stops it before
        /// starting a new one, so two setups never overlap.
        /// </summary>
        private Coroutine _setupGameCoroutine;

        /// <summary>
        /// In-memory level save. CreateDynamicLevelSave fills it, SaveGame writes it to disk,
        /// LoadLevelSave replaces it from disk and DeleteLevelSave clears it. While it is non-null,
        /// SetupGameCoroutine loads from the save file and not from the level's scene list.
        /// </summary>
        public LevelSave DynamicLevelSave { get; private set; }

        /// <summary>
        /// The F15 debug key unlocks log numbers 1 to 25, the same count.
        /// </summary>
        public const int TOT_NUMBER_LOGS = 25;

        /// <summary>
        /// Delayed garbage clean-up started on pause; a second pause restarts it and ResumeGame
        /// stops it.
        /// </summary>
        private Coroutine _clearGarbageCoroutine;
        #endregion

        /// <summary>
        /// False until Update has applied language, audio and frame rate once the UI texts are
        /// loaded; that happens only once.
        /// </summary>
        public bool FilesLoaded { get; private set; }
        /// <summary>
        /// True from the start of SetupGameCoroutine until LevelManager.StartLevel has finished.
        /// </summary>
        public bool LoadFromMainMenu { get; private set; }

        private void Awake()
        {
            // The first instance becomes the singleton; a duplicate destroys its own GameObject.
            if (Instance == null)
            {
                Instance = this;
            }
            else
            {
                Destroy(gameObject);
            }

            Initialize();
        }

        /// <summary>
        /// Runs after every Awake, so the state machine already exists when the files load.
        /// Campaign and level data may stay null if their files are absent.
        /// </summary>
        private void Start()
        {
            _levelsStruct = GetComponent<ScenesList>();
            _fileManagement = GetComponent<FileManagement>();
            _fileManagement.LoadGeneralFile();
            _fileManagement.LoadCampaignFile();
            _fileManagement.LoadLevelFile();

            // Only the general file is created when missing, because Update, the settings getters
            // and most methods here read GeneralSaveData without a null check.
            if (_fileManagement.GeneralSaveData == null)
            {
                _fileManagement.CreateGeneralFile(true);
            }
        }

        /// <summary>
        /// Resets the resolution first, then sets the VSync divider and target rate from the saved
        /// VSync flag.
        /// </summary>
        private void SetupFrameRate()
        {
            SetupResolution(Display.main.renderingWidth, Display.main.renderingHeight);
            if (_fileManagement.GeneralSaveData.VSync)
            {
                // refreshRate is an int, so the division is integer division. At 144 Hz, 144 / 120
                // = 1, giving vSyncCount 1 and target 144. At 240 Hz, 240 / 120 = 2, giving
                // vSyncCount 2 and target 480.
                if (Screen.currentResolution.refreshRate > MAX_FPS)
                {
                    QualitySettings.vSyncCount = Mathf.FloorToInt(Screen.currentResolution.refreshRate / MAX_FPS);
                    Application.targetFrameRate = Screen.currentResolution.refreshRate * QualitySettings.vSyncCount;
                }
                else
                {
                    QualitySettings.vSyncCount = 1;
                    Application.targetFrameRate = Screen.currentResolution.refreshRate;
                }
            }
            else
            {
                // With VSync off, a target of -1 asks for the platform's default frame rate
                // instead of a fixed cap.
                QualitySettings.vSyncCount = 0;
                Application.targetFrameRate = -1;
            }
        }

        /// <summary>
        /// Picks a resolution between 1.6:1 and 1.9:1 that fits inside the given size; when nothing
        /// matches it keeps the current screen resolution.
        /// </summary>
        private void SetupResolution(int maxWidth, int maxHeight)
        {
            Resolution highestAvaiableResolution = Screen.currentResolution;
            foreach (var resolution in Screen.resolutions)
            {
                // Both bounds are exclusive. 1920x1080 (1.78) qualifies, 1920x1200 (exactly 1.6)
                // does not, and 2560x1080 (2.37) does not.
                if ((resolution.width / (float)resolution.height) > 1.6f && (resolution.width / (float)resolution.height) < 1.9f)
                {
                    if (resolution.width <= maxWidth && resolution.height <= maxHeight)
                    {
                        // Each match overwrites the previous one, so the last fitting entry in
                        // Screen.resolutions order wins.
                        highestAvaiableResolution = resolution;
                    }
                }
            }
            Screen.SetResolution(highestAvaiableResolution.width, highestAvaiableResolution.height, Screen.fullScreen, Screen.currentResolution.refreshRate);
            UIEvents.ChangeGrainSetting.Trigger(GameManager.Instance.GetGrainSettings());
            // Caching the rendering size stops Update from calling this again until the display
            // size actually changes.
            _displayHeight = Display.main.renderingHeight;
            _displayWidth = Display.main.renderingWidth;
        }

        private void Initialize()
        {
            // Also sets the game to MainMenu and marks files as not yet applied, because Update
            // applies them later.
            GameState = new MMStateMachine<GameStatus.GameStates>(gameObject, true);
            GameState.ChangeState(GameStatus.GameStates.MainMenu);
            FilesLoaded = false;

            // Tells DOTween to allocate room for 2000 tweeners and 100 sequences up front.
            DOTween.Init().SetCapacity(2000, 100);
        }

        private void InitializeLanguage()
        {
            // The demo always starts in English and ignores the saved language.
            if (!_isDemo)
            {
                CurrentLanguage = _fileManagement.GeneralSaveData.Language;
            }
            else
            {
                CurrentLanguage = SettingsStatus.Language.en;
            }
            // Fires after CurrentLanguage is set, so listeners that refresh text can read the new
            // value.
            UIEvents.ChangeLanguage.Trigger();
        }

        private void InitializeAudio()
        {
            // In this class, FMOD bus volumes are set only here, once the files are applied.
            // ChangeAudioSettings stores values without touching the buses.
            RuntimeManager.GetBus("bus:/Master").setVolume(_fileManagement.GeneralSaveData.MasterVolume);
            RuntimeManager.GetBus("bus:/Master/Music").setVolume(_fileManagement.GeneralSaveData.MusicVolume);
            RuntimeManager.GetBus("bus:/Master/VFX").setVolume(_fileManagement.GeneralSaveData.VfxVolume);

        }

        public float GetVFXVolume()
        {
            return _fileManagement.GeneralSaveData.VfxVolume;
        }

        /// <summary>
        /// Updates the in-memory language, notifies the UI, then persists the choice to the general
        /// file.
        /// </summary>
        public void ChangeLanguage(SettingsStatus.Language language)
        {
            CurrentLanguage = language;
            UIEvents.ChangeLanguage.Trigger();
            _fileManagement.GeneralSaveData.Language = CurrentLanguage;
            _fileManagement.SaveGeneralFile();
        }

        public void ChangeVibrationSettings(bool vibration)
        {
            _fileManagement.GeneralSaveData.UseVibration = vibration;
            _fileManagement.SaveGeneralFile();
        }

        public bool GetVibrationSettings()
        {
            return _fileManagement.GeneralSaveData.UseVibration;
        }
        /// <summary>
        /// Stores and saves the three volumes. Applying them to the live mixer is left to other
        /// code.
        /// </summary>
        public void ChangeAudioSettings(float masterVolume, float musicVolume, float vfxVolume)
        {
            _fileManagement.GeneralSaveData.MasterVolume = masterVolume;
            _fileManagement.GeneralSaveData.MusicVolume = musicVolume;
            _fileManagement.GeneralSaveData.VfxVolume = vfxVolume;
            _fileManagement.SaveGeneralFile();
        }

        public void ChangeGammaSettings(float gammaValue)
        {
            _fileManagement.GeneralSaveData.GammaValue = gammaValue;
            _fileManagement.SaveGeneralFile();
        }

        public float GetGammaSettings()
        {
            return _fileManagement.GeneralSaveData.GammaValue;
        }

        public void ChangeGrainSettings(bool grainSetting)
        {
            _fileManagement.GeneralSaveData.GrainEffect = grainSetting;
            _fileManagement.SaveGeneralFile();
        }

        public bool GetGrainSettings()
        {
            return _fileManagement.GeneralSaveData.GrainEffect;
        }

        /// <summary>
        /// SetupFrameRate reads the VSync flag from GeneralSaveData, so the flag must be stored
        /// before the call.
        /// </summary>
        public void ChangeVSyncSettings(bool vsyncSetting)
        {
            _fileManagement.GeneralSaveData.VSync = vsyncSetting;
            SetupFrameRate();
            _fileManagement.SaveGeneralFile();
        }

        public bool GetVSyncSettings()
        {
            return _fileManagement.GeneralSaveData.VSync;
        }

        public void ChangeSpeedrunSettings(bool speedrunSetting)
        {
            _fileManagement.GeneralSaveData.SpeedrunSetting = speedrunSetting;
            _fileManagement.SaveGeneralFile();
        }

        internal bool GetSpeedrunSettings()
        {
            return _fileManagement.GeneralSaveData.SpeedrunSetting;
        }

        /// <summary>
        /// Rebuilds the saved map from scratch and stores only bindings that have an override path,
        /// keyed by binding id. An override that was removed therefore disappears from the file,
        /// and with no overrides the map ends up empty.
        /// </summary>
        public void SaveKeyBinding()
        {
            _fileManagement.GeneralSaveData.InputControlBindings = new Dictionary<Guid, string>();
            foreach (var inputMap in InputDeviceManager.Instance.CharacterInputAction.asset.actionMaps)
            {
                foreach (var binding in inputMap.bindings)
                {
                    if (!string.IsNullOrEmpty(binding.overridePath))
                    {
                        _fileManagement.GeneralSaveData.InputControlBindings[binding.id] = binding.overridePath;
                    }
                }
            }

            _fileManagement.SaveGeneralFile();
        }

        public Dictionary<Guid, string> GetInputBinding()
        {
            return _fileManagement.GeneralSaveData.InputControlBindings;
        }

        /// <summary>
        /// Clears the saved bindings and writes the file before InputDeviceManager reapplies
        /// bindings.
        /// </summary>
        public void ResetAllKeyBindings()
        {
            _fileManagement.GeneralSaveData.ResetKeyBindings();
            _fileManagement.SaveGeneralFile();
            InputDeviceManager.Instance.SetControlBindings();
        }

        /// <summary>
        /// Resets only the given device on the live actions, then snapshots every remaining
        /// override. Overrides for other devices stay in the save.
        /// </summary>
        public void ResetKeyBindings(InputStatus.InputDevice inputDevice)
        {
            InputDeviceManager.Instance.ResetKeyBindings(inputDevice);
            SaveKeyBinding();
        }

        /// <summary>
        /// The Contains guard keeps each number once, so GetUnlockedLogs counts distinct logs. The
        /// file is saved even when the log was already unlocked.
        /// </summary>
        public void UnlockLog(int logNumber)
        {
            if (!_fileManagement.GeneralSaveData.UnlockedLogs.Contains(logNumber))
            {
                _fileManagement.GeneralSaveData.UnlockedLogs.Add(logNumber);
            }
            _fileManagement.SaveGeneralFile();
        }

        public bool IsLogUnlocked(int logNumber)
        {
            return _fileManagement.GeneralSaveData.UnlockedLogs.Contains(logNumber);
        }

        public int GetUnlockedLogs()
        {
            return _fileManagement.GeneralSaveData.UnlockedLogs.Count;
        }

        /// <summary>
        /// Same guarded add-then-save pattern as UnlockLog, with death types instead of log
        /// numbers.
        /// </summary>
        public void UnlockDeath(DieAbility.DeathType death)
        {
            if (!_fileManagement.GeneralSaveData.UnlockedDeaths.Contains(death))
            {
                _fileManagement.GeneralSaveData.UnlockedDeaths.Add(death);
            }
            _fileManagement.SaveGeneralFile();
        }

        public bool IsDeathUnlocked(DieAbility.DeathType death)
        {
            return _fileManagement.GeneralSaveData.UnlockedDeaths.Contains(death);
        }
        public int GetUnlockedDeath()
        {
            return _fileManagement.GeneralSaveData.UnlockedDeaths.Count;
        }

        /// <summary>
        /// Unlike the other unlocks, this is neither saved to disk nor guarded: without a level
        /// save it is kept in the dynamic save until the next checkpoint, and it can add duplicates
        /// if Tutorials is a list.
        /// </summary>
        public void SetTutorialAsPlayed(int tutorialID)
        {
            if (_fileManagement.LevelSaveData == null)
            {
                if (DynamicLevelSave == null)
                {
                    DynamicLevelSave = new LevelSave();
                }
                DynamicLevelSave.Tutorials.Add(tutorialID);
                return;
            }
            _fileManagement.LevelSaveData.Tutorials.Add(tutorialID);
        }

        /// <summary>
        /// Reads only LevelSaveData. A tutorial recorded in DynamicLevelSave while no level save
        /// exists reports false here.
        /// </summary>
        public bool IsTutorialPlayed(int tutorialID)
        {
            return _fileManagement.LevelSaveData != null && _fileManagement.LevelSaveData.Tutorials.Contains(tutorialID);
        }

        public void UnlockFreeButton()
        {
            _fileManagement.GeneralSaveData.FreeButtonUnlocked = true;
            _fileManagement.SaveGeneralFile();
        }

        public bool IsFreeButtonUnlocked()
        {
            return _fileManagement.GeneralSaveData.FreeButtonUnlocked;
        }

        private void Update()
        {
            // Runs once, on the first frame the UI texts are ready. The language event would
            // otherwise fire before any texts exist to refresh.
            if (!FilesLoaded && UITextsManager.Instance != null && UITextsManager.Instance.TextsLoaded)
            {
                InitializeLanguage();
                InitializeAudio();
                SetupFrameRate();
                FilesLoaded = true;
            }
            // Only fullscreen mode follows display-size changes; windowed size changes are left
            // alone.
            if ((_displayWidth != Display.main.renderingWidth || _displayHeight != Display.main.renderingHeight) && Screen.fullScreen)
            {
                SetupResolution(Display.main.renderingWidth, Display.main.renderingHeight);
            }

            // The debug keys below are active in development builds or when the inspector debug
            // flag is set.
            if (Debug.isDebugBuild || IsDebug)
            {
                if (_disabledConsole && Debug.unityLogger.logEnabled)
                {
                    Debug.unityLogger.logEnabled = false;
                }
                if (Input.GetKeyDown(KeyCode.Alpha2))
                {
                    ReloadCurrentScene();
                }
                else if (Input.GetKeyDown(KeyCode.Alpha5))
                {
                    DeleteLevelSave();
                }
                else if (Input.GetKeyDown(KeyCode.F6))
                {
                    // Halving from 1 gives 0.5, then 0.25, and so on. No lower bound is applied.
                    Time.timeScale /= 2;
                    Debug.Log("TIME: " + Time.timeScale);
                }
                else if (Input.GetKeyDown(KeyCode.F7))
                {
                    // Doubling is capped at 100: from 64 the next press would give 128, so the
                    // scale becomes 100 instead.
                    if (Time.timeScale * 2 > 100)
                    {
                        Time.timeScale = 100;
                    }
                    else
                    {
                        Time.timeScale *= 2;
                    }
                    Debug.Log("TIME: " + Time.timeScale);
                }
                else if (Input.GetKeyDown(KeyCode.F8))
                {
                    Time.timeScale = 1;
                    Debug.Log("TIME: " + Time.timeScale);
                }
                else if (Input.GetKeyDown(KeyCode.F11))
                {
                    UIEvents.ShowHideFPS.Trigger();
                }
                else if (Input.GetKeyDown(KeyCode.F13))
                {
                    UIEvents.ShowSpawnPointMenu.Trigger();
                }
                else if (Input.GetKeyDown(KeyCode.F15))
                {
                    // i runs 0 to 4 and j runs 1 to 5, so i * 5 + j covers log numbers 1 to 25
                    // exactly once.
                    for (int i = 0; i < 5; i++)
                    {
                        for (int j = 1; j <= 5; j++)
                        {
                            if (!IsLogUnlocked(i * 5 + j))
                            {
                                UnlockLog(i * 5 + j);
                            }
                        }
                    }
                }
                else if (Input.GetKeyDown(KeyCode.F16))
                {
                    _disabledConsole = !_disabledConsole;
                }
                // This check is outside the else-if chain, so it can fire in the same frame as
                // another debug key.
                if (Input.GetKeyDown(KeyCode.F18))
                {
                    _fileManagement.GeneralSaveData.CampaignComplete = !_fileManagement.GeneralSaveData.CampaignComplete;
                    _fileManagement.SaveGeneralFile();
                }
            }
        }

        /// <summary>
        /// Saves progress and statistics, restores normal time, stops gameplay, then unloads every
        /// non-menu scene. Pooler clean-up waits until that unload reports back.
        /// </summary>
        public void GoToMainMenu()
        {
            _startResetPoolers = false;
            _fileManagement.SaveGeneralFile();
            LevelManager.Instance.SaveTempStats();
            // Restores normal time, because pause sets the scale to 0 and the game could reach the
            // menu from a paused state.
            Time.timeScale = 1.0f;


            GameEvents.StopGame.Trigger();
            GameEvents.ResetElements.Trigger();
            UIEvents.MainMenu.Trigger();
            GameState.ChangeState(GameStatus.GameStates.MainMenu);

            // The callback result sets _startResetPoolers, which releases the DestroyPoolersAsync
            // coroutine started below.
            SceneLevelManager.Instance.KeepOnlyScenes(_mainMenuScenes, (result) => _startResetPoolers = result, true, true);

            SoundManager.Instance.ResetMixer();
            InputDeviceManager.Instance.ShowCursorAfterCutscene();
            UIManager.Instance.ShowFrameMenuLines(0, true);

            StartCoroutine(DestroyPoolersAsync());
        }


        /// <summary>
        /// Copies the menu scene list and removes scenes already active, so only missing menu
        /// scenes are requested.
        /// </summary>
        public void GoToMenuFromSplashScreen()
        {
            List<string> scenes = new List<string>(_mainMenuScenes);
            foreach (var scene in SceneLevelManager.Instance.GetActiveScenes())
            {
                scenes.Remove(scene);
            }
            UIManager.Instance.EnableSpeedrunTimer();
            SceneLevelManager.Instance.LoadScenes(scenes, (result) => _startResetPoolers = result, LoadSceneMode.Single, false);
        }

        /// <summary>
        /// Polls once per frame end until the scene callback raises the flag, then destroys the
        /// level poolers and resets the player.
        /// </summary>
        public IEnumerator DestroyPoolersAsync()
        {
            while (!_startResetPoolers)
            {
                yield return new WaitForEndOfFrame();
            }
            LevelManager.Instance.DestroyPoolersAndResetPlayer();
            yield return null;
        }

        /// <summary>
        /// A fadeTime of -1 is a sentinel that FinishLevelCoroutine replaces with _fadeTime.
        /// </summary>
        public void FinishLevel(float fadeTime = -1)
        {
            StartCoroutine(FinishLevelCoroutine(fadeTime));
        }

        public bool HasCampaignFile()
        {
            return _fileManagement.CampaignSaveData != null;
        }

        public bool HasLevelFile()
        {
            return _fileManagement.LevelSaveData != null;
        }
        public bool IsCampaignCompleted()
        {
            return _fileManagement.GeneralSaveData.CampaignComplete;
        }

        public bool IsCampaignValid()
        {
            return _fileManagement.CampaignSaveData != null && _fileManagement.CampaignSaveData.Valid;
        }
        /// <summary>
        /// Returns -1 when there is no campaign file.
        /// </summary>
        public int GetCampaignLevel()
        {
            if (HasCampaignFile())
            {
                return _fileManagement.CampaignSaveData.ActualLevel;
            }
            else
            {
                return -1;
            }
        }

        public bool IsLevelUnlocked(int level)
        {
            return _fileManagement.GeneralSaveData.UnlockedLevels.Contains(level);
        }

        /// <summary>
        /// A free end needs a valid campaign with zero kills in both the saved campaign statistics
        /// and the current level's temporary statistics. For example, a campaign with 0 saved kills
        /// and 1 kill in the current run returns false.
        /// </summary>
        public bool IsFreeEndAvailable()
        {
            if (!IsCampaignValid())
            {
                return false;
            }
             
            if (_fileManagement.CampaignSaveData.Statistics.Kills > 0)
            {
                return false;
            }

            if (DynamicLevelSave != null && DynamicLevelSave.TempStats.Kills > 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Replaces any campaign with a fresh file. Deleting the level save leaves DynamicLevelSave
        /// null, so setup loads the campaign's first level from its scene list.
        /// </summary>
        public void NewCampaign()
        {
            if (_setupGameCoroutine != null)
            {
                StopCoroutine(_setupGameCoroutine);
            }
            _fileManagement.CampaignSaveData = null;
            _fileManagement.CreateCampaignFile(true);
            DeleteLevelSave();
            _setupGameCoroutine = StartCoroutine(SetupGameCoroutine(_fileManagement.CampaignSaveData.ActualLevel, false));
        }

        /// <summary>
        /// Prefers a level save, which resumes at its checkpoint, and then a valid campaign. With
        /// neither, nothing starts, although any running setup has already been stopped.
        /// </summary>
        public void Continue()
        {
            if (_setupGameCoroutine != null)
            {
                StopCoroutine(_setupGameCoroutine);
            }
            LoadLevelSave();
            if (HasLevelFile())
            {
                _setupGameCoroutine = StartCoroutine(SetupGameCoroutine(_fileManagement.LevelSaveData.Level, false));
            }
            else if (IsCampaignValid())
            {
                _setupGameCoroutine = StartCoroutine(SetupGameCoroutine(_fileManagement.CampaignSaveData.ActualLevel, false));
            }
        }

        /// <summary>
        /// Marking the campaign invalid sends the end of this level down FinishLevelCoroutine's
        /// return-to-menu branch, and it makes AddStatsToCampaign ignore this run.
        /// </summary>
        public void PlayLevel(int level)
        {
            if (_setupGameCoroutine != null)
            {
                StopCoroutine(_setupGameCoroutine);
            }
            if (HasCampaignFile())
            {
                _fileManagement.CampaignSaveData.Valid = false;
            }
            DeleteLevelSave();
            _setupGameCoroutine = StartCoroutine(SetupGameCoroutine(level, false));
        }

        /// <summary>
        /// Passes reloadScenes true and deletes the level save, so the level restarts from its
        /// beginning rather than from the last checkpoint.
        /// </summary>
        public void RestartCurrentLevel()
        {
            if (_setupGameCoroutine != null)
            {
                StopCoroutine(_setupGameCoroutine);
            }
            _fileManagement.SaveGeneralFile();
            GameEvents.ResetElements.Trigger();
            UIEvents.StopSpeedrunTimer.Trigger();
            DeleteLevelSave();
            _setupGameCoroutine = StartCoroutine(SetupGameCoroutine(LevelManager.Instance.ActualLevel, true));
        }

        /// <summary>
        /// Removes level and campaign progress, resets game data in the general save, and writes
        /// the general file, which is kept.
        /// </summary>
        public void DeleteGameSaveData()
        {
            if (_setupGameCoroutine != null)
            {
                StopCoroutine(_setupGameCoroutine);
            }

            DeleteLevelSave();
            _fileManagement.DeleteCampaignFile();
            _fileManagement.CampaignSaveData = null;
            _fileManagement.GeneralSaveData.ResetGameSaveData();
            _fileManagement.SaveGeneralFile();
        }

        public void ResetSettings()
        {
            if (_setupGameCoroutine != null)
            {
                StopCoroutine(_setupGameCoroutine);
            }
            _fileManagement.GeneralSaveData.ResetSettings();
            _fileManagement.SaveGeneralFile();
        }

        /// <summary>
        /// On false the ref argument is left as the caller passed it.
        /// </summary>
        public bool GetCampaignStats(ref GeneralSave.GameStatistics statistics)
        {
            if (_fileManagement.CampaignSaveData != null)
            {
                statistics = _fileManagement.CampaignSaveData.Statistics;
                return true;
            }
            return false;
        }

        public bool GetGeneralStats(ref GeneralSave.GameStatistics statistics)
        {
            if (_fileManagement.GeneralSaveData != null)
            {
                statistics = _fileManagement.GeneralSaveData.Statistics;
                return true;
            }
            return false;
        }

        public int GetNumberLevels()
        {
            return _levelsStruct.GetNumberLevels();
        }

        public void SetFirstBootFinished()
        {
            NewCampaign();
        }

        /// <summary>
        /// Only a valid campaign collects statistics, so runs started from PlayLevel are not
        /// counted.
        /// </summary>
        public void AddStatsToCampaign(GeneralSave.GameStatistics statistics)
        {
            if (_fileManagement.CampaignSaveData != null && _fileManagement.CampaignSaveData.Valid)
            {
                _fileManagement.CampaignSaveData.Statistics.AddStatistics(statistics);
            }
        }

        /// <summary>
        /// None of the statistics adders save the file. The totals reach disk on the next
        /// SaveGeneralFile, for example in GoToMainMenu or NextLevel.
        /// </summary>
        public void AddStatsToGeneral(GeneralSave.GameStatistics statistics)
        {
            if (_fileManagement.GeneralSaveData != null)
            {
                _fileManagement.GeneralSaveData.Statistics.AddStatistics(statistics);
            }
        }

        public void AddTotalTimeStatsToGeneral(float time)
        {
            if (_fileManagement.GeneralSaveData != null)
            {
                _fileManagement.GeneralSaveData.Statistics.TotalTime += time;
            }
        }

        public void AddKillsStatsToGeneral(int kills)
        {
            if (_fileManagement.GeneralSaveData != null)
            {
                _fileManagement.GeneralSaveData.Statistics.Kills += kills;
            }
        }

        public void AddDeathsStatsToGeneral(int deaths)
        {
            if (_fileManagement.GeneralSaveData != null)
            {
                _fileManagement.GeneralSaveData.Statistics.Deaths += deaths;
            }
        }

        public void AddEnemiesFreedStatsToGeneral(int enemiesFreed)
        {
            if (_fileManagement.GeneralSaveData != null)
            {
                _fileManagement.GeneralSaveData.Statistics.EnemiesFreed += enemiesFreed;
            }
        }

        public void AddControlledEnemiesStatsToGeneral(int controlledEnemies)
        {
            if (_fileManagement.GeneralSaveData != null)
            {
                _fileManagement.GeneralSaveData.Statistics.ControlledEnemies += controlledEnemies;
            }
        }

        public void AddTotalDistanceStatsToGeneral(float totalDistance)
        {
            if (_fileManagement.GeneralSaveData != null)
            {
                _fileManagement.GeneralSaveData.Statistics.TotalDistance += totalDistance;
            }
        }

        public void AddAbsorbedBulletsStatsToGeneral(int absorbedBullets)
        {
            if (_fileManagement.GeneralSaveData != null)
            {
                _fileManagement.GeneralSaveData.Statistics.AbsorbedBullets += absorbedBullets;
            }
        }


        public void AddReleasedBulletsStatsToGeneral(int releasedBullets)
        {
            if (_fileManagement.GeneralSaveData != null)
            {
                _fileManagement.GeneralSaveData.Statistics.ReleasedBullets += releasedBullets;
            }
        }

        public void AddAlternativeFiresStatsToGeneral(int alternativeFires)
        {
            if (_fileManagement.GeneralSaveData != null)
            {
                _fileManagement.GeneralSaveData.Statistics.AlternativeFires += alternativeFires;
            }
        }

        public void AddToreroJumpsStatsToGeneral(int toreroJumps)
        {
            if (_fileManagement.GeneralSaveData != null)
            {
                _fileManagement.GeneralSaveData.Statistics.ToreroJumps += toreroJumps;
            }
        }

        /// <summary>
        /// The clean-up must wait in real time, because the time scale is 0 here. Pausing again
        /// restarts its two-second delay.
        /// </summary>
        public void PauseGame()
        {
            GameState.ChangeState(GameStatus.GameStates.Pause);
            Time.timeScale = 0.0f;
            if (_clearGarbageCoroutine != null)
            {
                StopCoroutine(_clearGarbageCoroutine);
            }
            _clearGarbageCoroutine = StartCoroutine(ClearGarbage(2));
        }
        /// <summary>
        /// Cancels a clean-up that has not run yet, so a quick resume avoids the collection pause
        /// during play.
        /// </summary>
        public void ResumeGame()
        {
            GameState.ChangeState(GameStatus.GameStates.Play);
            GameEvents.ResumeGame.Trigger();
            Time.timeScale = 1.0f;
            if (_clearGarbageCoroutine != null)
            {
                StopCoroutine(_clearGarbageCoroutine);
            }
        }

        /// <summary>
        /// The dynamic save, and the SaveGame event inside it, is always built. Only a non-empty
        /// checkpoint ID makes it the level save and writes it to disk.
        /// </summary>
        public void SaveGame(string checkpointID, string scenePath)
        {
            //Create Level Save
            CreateDynamicLevelSave(checkpointID, scenePath);

            if (checkpointID == "" || checkpointID == null)
            {
                return;
            }
            _fileManagement.LevelSaveData = DynamicLevelSave;
            _fileManagement.SaveLevelFile();
        }

        /// <summary>
        /// Writes the current dynamic save without firing the SaveGame event, and only when a level
        /// save already exists.
        /// </summary>
        public void SaveGameWithNoEvents()
        {
            if (_fileManagement.LevelSaveData != null && DynamicLevelSave != null)
            {
                _fileManagement.LevelSaveData = DynamicLevelSave;
                _fileManagement.SaveLevelFile();
            }
        }

        /// <summary>
        /// Creates the dynamic save if needed and lets SaveGame listeners fill it. It then replaces
        /// the active scene list and takes the current temporary statistics.
        /// </summary>
        public void CreateDynamicLevelSave(string checkpointID, string scenePath)
        {
            if (DynamicLevelSave == null)
            {
                DynamicLevelSave = new LevelSave();
            }
            // The checkpoint ID is recorded only when no scene path is given and the ID is
            // non-empty; otherwise the previous CheckpointUUID is kept.
            if (scenePath == "" && checkpointID !=null && checkpointID !="")
            {
                DynamicLevelSave.CheckpointUUID = checkpointID;
            }
            GameEvents.SaveGame.Trigger(DynamicLevelSave, scenePath);
            DynamicLevelSave.activeScenesPaths.Clear();
            DynamicLevelSave.activeScenesPaths.AddRange(SceneLevelManager.Instance.GetActiveScenes());
            DynamicLevelSave.TempStats = LevelManager.Instance.TempStats;
        }


        /// <summary>
        /// After this, DynamicLevelSave and LevelSaveData point to the same object, or both are
        /// null when no file was loaded.
        /// </summary>
        public void LoadLevelSave()
        {
            _fileManagement.LoadLevelFile();
            DynamicLevelSave = _fileManagement.LevelSaveData;
        }

        /// <summary>
        /// Clears the file and both in-memory references, so the next setup loads the level from
        /// its scene list.
        /// </summary>
        public void DeleteLevelSave()
        {
            _fileManagement.DeleteLevelFile();
            _fileManagement.LevelSaveData = null;
            DynamicLevelSave = null;
        }

        /// <summary>
        /// Unlocks the level, fades to black, loads scenes from the dynamic save or the level list,
        /// waits for the load, starts the level and fades back in. isAlreadyBlack skips the
        /// fade-out when the caller has already faded the screen.
        /// </summary>
        public IEnumerator SetupGameCoroutine(int level, bool reloadScenes, bool isAlreadyBlack = false)
        {
            bool finished = false;
            int maxBulletDriveGun = -1;
            ScenesList.LevelStartMode startMode = ScenesList.LevelStartMode.Normal;

            LoadFromMainMenu = true;

            // Waits one frame before touching time scale and UI.
            yield return null;
            // WaitForSeconds below uses scaled time, so a time scale left at 0 by pause would
            // stall this coroutine.
            Time.timeScale = 1.0f;
            UIManager.Instance.ShowIntroScreen(level, 0);
            GameEvents.StopFollowingTargetOnCamera.Trigger();
            if (!_isDemo)
            {
                if(!_fileManagement.GeneralSaveData.UnlockedLevels.Contains(level))
                {
                    _fileManagement.GeneralSaveData.UnlockedLevels.Add(level);
                    _fileManagement.SaveGeneralFile();
                }
            }
            else
            {
                // The demo unlocks level 2 whatever level was requested.
                if (!_fileManagement.GeneralSaveData.UnlockedLevels.Contains(2))
                {
                    _fileManagement.GeneralSaveData.UnlockedLevels.Add(2);
                    _fileManagement.SaveGeneralFile();
                }
            }
            yield return new WaitForEndOfFrame();
            if (!isAlreadyBlack)
            {
                UIEvents.CameraFadeEvent.Trigger(UIEvents.UIEventTypes.FadeToColor, Color.black, _fadeTime);
            }
            SoundManager.Instance.MuteVFX();
            yield return new WaitForSeconds(_fadeTime);
            GameState.ChangeState(GameStatus.GameStates.Play);
            // SpawnPlayer runs in parallel and is not awaited here.
            StartCoroutine(LevelManager.Instance.SpawnPlayer());

            // A dynamic save overrides the level argument: its own Level is used, and neither a
            // start mode nor a drive gun limit is taken from the level list.
            if (DynamicLevelSave != null)
            {
                LevelManager.Instance.ActualLevel = Instance.DynamicLevelSave.Level;
                LevelManager.Instance.SetupLevelObjectPoolers(_levelsStruct.GetLevelPoolers(LevelManager.Instance.ActualLevel));
                CameraManager.Instance.SetupLevelBlends(Instance.DynamicLevelSave.Level);

                SceneLevelManager.Instance.LoadLevelFromSaveFile((result) => finished = result, false, false);
                startMode = ScenesList.LevelStartMode.Normal;
                maxBulletDriveGun = -1;
            }
            else
            {
                LevelManager.Instance.ActualLevel = level;
                LevelManager.Instance.SetupLevelObjectPoolers(_levelsStruct.GetLevelPoolers(level));
                CameraManager.Instance.SetupLevelBlends(level);
                SceneLevelManager.Instance.LoadLevel(_levelsStruct.GetScenes(level), (result) => finished = result, false, false, reloadScenes);
                startMode = _levelsStruct.GetStartMode(level);
                maxBulletDriveGun = _levelsStruct.GetMaxBulletOnStart(level);
            }

            // The load callback sets finished, so this loop blocks until the scenes report loaded.
            while (!finished)
            {
                yield return new WaitForEndOfFrame();
            }

            yield return StartCoroutine(LevelManager.Instance.StartLevel(true));
            LoadFromMainMenu = false;
            yield return new WaitForEndOfFrame();


            // A Normal start gives control and starts the speedrun timer right away. Any other
            // mode hands off to a cutscene through the event.
            if (startMode == ScenesList.LevelStartMode.Normal)
            {
                SoundManager.Instance.FadeInVFX();
                yield return new WaitForEndOfFrame();
                LevelManager.Instance.SetPlayerControl(true);
                UIEvents.StartSpeedrunTimer.Trigger();
            }
            else
            {
                GameEvents.StartLevelWithCutscene.Trigger();
            }

            // Values of -1 or 0 add nothing. A limit of 1 gives the drive gun only, and 2 or more
            // also initialises its companion.
            if (maxBulletDriveGun > 0)
            {
                if (LevelManager.Instance.PlayerInstance.TryGetComponent(out Character characterScript))
                {
                    characterScript.AddEquipment(EquipmentAbility.InitialEquipmentType.DriveGun);
                    if (characterScript.GetEquipment() is DriveGunEquipment equipment)
                    {
                        equipment.SetMaxBullet(maxBulletDriveGun);
                        if(maxBulletDriveGun >= 2)
                        {
                            equipment.InitializeCompanion();
                        }
                    }
                }
            }
            yield return new WaitForEndOfFrame();
            UIEvents.CameraFadeEvent.Trigger(UIEvents.UIEventTypes.FadeFromColor, Color.black, _fadeTime);
            UIManager.Instance.HideIntroScreen();
        }

        /// <summary>
        /// Fades out, stops the game, then either sets up the next campaign level or returns to the
        /// main menu.
        /// </summary>
        IEnumerator FinishLevelCoroutine(float fadeTime)
        {
            UIEvents.CutsceneStart.Trigger();
            UIEvents.StopSpeedrunTimer.Trigger();
            // Time scale is reset before the scaled WaitForSeconds, so the fade wait cannot stall
            // at scale 0.
            Time.timeScale = 1.0f;
            if (fadeTime == -1)
            {
                fadeTime = _fadeTime;
            }
            UIEvents.CameraFadeEvent.Trigger(UIEvents.UIEventTypes.FadeToColor, Color.black, fadeTime);
            yield return new WaitForSeconds(fadeTime);
            GameState.ChangeState(GameStatus.GameStates.Loading);
            GameEvents.StopGame.Trigger();
            GameEvents.ResetElements.Trigger();
            UIEvents.CutsceneEnd.Trigger();
            InputDeviceManager.Instance.ShowCursorAfterCutscene();
            // Only a valid campaign advances. A null scene list for the following level is taken
            // as the end of the campaign.
            if (HasCampaignFile() && _fileManagement.CampaignSaveData.Valid)
            {
                if (_levelsStruct.GetScenes(LevelManager.Instance.ActualLevel + 1) != null)
                {
                    NextLevel();
                    // The screen is already black from this coroutine, so isAlreadyBlack is true
                    // and setup skips its own fade-out.
                    _setupGameCoroutine = StartCoroutine(SetupGameCoroutine(_fileManagement.CampaignSaveData.ActualLevel, true, true));
                }
                else
                {
                    FinishCampaign();
                    GoToMainMenu();
                }
            }
            else
            {
                // Runs started with PlayLevel, or any invalid campaign, end here: the level save
                // is dropped and the game returns to the menu.
                _fileManagement.SaveGeneralFile();
                DeleteLevelSave();
                GoToMainMenu();
            }

        }

        /// <summary>
        /// Increments ActualLevel before saving, because FinishLevelCoroutine reads it right after
        /// to start the next level. Deleting the level save makes that level load from its scene
        /// list.
        /// </summary>
        void NextLevel()
        {
            _fileManagement.SaveGeneralFile();
            _fileManagement.CampaignSaveData.ActualLevel++;
            AddStatsToCampaign(LevelManager.Instance.TempStats);
            _fileManagement.SaveCampaignFile();
            DeleteLevelSave();
        }

        /// <summary>
        /// Marks the campaign complete, counts the last level's statistics, then invalidates the
        /// campaign so Continue will not resume it.
        /// </summary>
        void FinishCampaign()
        {
            _fileManagement.GeneralSaveData.CampaignComplete = true;
            _fileManagement.SaveGeneralFile();
            _fileManagement.CampaignSaveData.ActualLevel++;
            AddStatsToCampaign(LevelManager.Instance.TempStats);
            _fileManagement.CampaignSaveData.Valid = false;
            _fileManagement.SaveCampaignFile();
            DeleteLevelSave();
        }

        /// <summary>
        /// Waits in real time, so it still runs while paused. It unloads unused assets, waits one
        /// frame, then forces a garbage collection.
        /// </summary>
        public IEnumerator ClearGarbage(float initialDelay)
        {
            yield return new WaitForSecondsRealtime(initialDelay);
            Resources.UnloadUnusedAssets();
            yield return null;
            GC.Collect();
        }

        /// <summary>
        /// Reads CampaignSaveData without a null check, so a campaign file must exist before
        /// calling this.
        /// </summary>
        public List<string> GetInitialsLevelsScenes()
        {
            return _levelsStruct.GetScenes(_fileManagement.CampaignSaveData.ActualLevel);
        }

        public List<string> GetInitialsLevelsScenes(int level)
        {
            return _levelsStruct.GetScenes(level);
        }

        public int GetMaxBulletOnStart(int level)
        {
            return _levelsStruct.GetMaxBulletOnStart(level);
        }

        /// <summary>
        /// Handler for the Alpha2 debug key; it restarts from the game save through LevelManager.
        /// </summary>
        void ReloadCurrentScene()
        {
            LevelManager.Instance.RestartFromGameSave();
        }

    }
}
