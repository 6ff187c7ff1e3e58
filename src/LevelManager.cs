/*
 * Runs a level's lifecycle as a single scene-wide instance: it finds player spawnpoints, builds
 * the scene from the loaded level save or from scene settings through game events, then starts the
 * game and spawns or moves the player. When the playable character dies it slows time and fades to
 * black. It then stops the game, respawns the player, reloads the level scene and fades back in,
 * running one restart coroutine at a time. It also routes pooled-object requests by type to the
 * ObjectManager components on the same GameObject, and keeps per-run statistics in TempStats while
 * forwarding each increment to GameManager's general totals.
 */
using System.Collections;
using System.Collections.Generic;
using DG.DeExtensions;
using UnityEngine;
using MoreMountains.Tools;
using SubjectNerd.Utilities;
using Pathfinding;
using DG.Tweening;

namespace SelveRa.EvbeLia {
    public class LevelManager : MonoBehaviour, MMEventListener<GameEvents.CharacterDeathEvent>, MMEventListener<GameEvents.StopGame> {
        /// <summary>
        /// Set by the first Awake; any later instance destroys its own GameObject.
        /// </summary>
        public static LevelManager Instance;

        [Header("Player settings")]
        [SerializeField] private GameObject _playerPrefab;
        [HideInInspector] public GameObject PlayerInstance;
        /// <summary>
        /// Rebuilt by ScanPlayerSpawnpoint and walked in a loop through _spawnpointsEnumerator.
        /// </summary>
        [SerializeField] [Reorderable] private List<PlayerSpawnpoint> _playerSpawnpoints = new List<PlayerSpawnpoint>();
        /// <summary>
        /// Keyed by each LightBulletContainer's UUID and recreated empty on every SetupScene; only
        /// the first container seen for a UUID is kept.
        /// </summary>
        public Dictionary<string, LightBulletContainer> LightBulletSourcesDictionary;

        [Header("Scene management settings")]
        [SerializeField] [Range(0.0f, 5.0f)] private float _timeBeforeReloadingScene = 1.0f;
        [SerializeField] [Range(0.0f, 5.0f)] private float _fadeTime = 1.0f;
        [SerializeField] [Range(0.05f, 1.0f)] private float _timeScaleOnDeath = 0.5f;
        [SerializeField] [Min(0.0f)] private float _slowDownTimeDuration = 10.0f;
        [SerializeField] [Min(0.0f)] private float _slowDownTimeDelay;
        /// <summary>
        /// The Custom and slow-down fields below are the live values the restart coroutine reads;
        /// ResetLoadingTimes copies the serialized defaults back into them in Awake and at the end
        /// of each restart.
        /// </summary>
        [HideInInspector] public float TimeBeforeReloadingSceneCustom = 1.0f;
        [HideInInspector] public float FadeTimeCustom = 1.0f;
        /// <summary>
        /// Seconds of scaled time waited after the level returns to Play before equipment is
        /// granted and the fade-in starts.
        /// </summary>
        [HideInInspector] public float RestartGameTimer = 2.0f;
        [HideInInspector] public float TimeScaleOnDeathCustom = 0.5f;
        [HideInInspector] public float SlowDownTimeDuration = 10.0f;
        [HideInInspector] public float SlowDownTimeDelay;
        /// <summary>
        /// Index passed to GameManager to pick the initial scene and starting bullet count when no
        /// level save exists; Awake sets it to 0.
        /// </summary>
        [HideInInspector] public int ActualLevel;

        /// <summary>
        /// Statistics for the current run, replaced or merged in UpdateStatsOnRestart each time a
        /// scene is set up.
        /// </summary>
        [HideInInspector] public GeneralSave.GameStatistics TempStats;
        /// <summary>
        /// One pooler manager per PooledTypes value, filled in Awake from the ObjectManager
        /// components on this GameObject.
        /// </summary>
        private Dictionary<PooledTypes.Types, ObjectManager> _managersDictionary = new Dictionary<PooledTypes.Types, ObjectManager>();
        /// <summary>
        /// Non-generic enumerator over _playerSpawnpoints; after ScanPlayerSpawnpoint it already
        /// points at the first entry, so Current is valid whenever the list is non-empty.
        /// </summary>
        private IEnumerator _spawnpointsEnumerator;
        /// <summary>
        /// Kept so that a new restart can stop one still in progress.
        /// </summary>
        private Coroutine _restartCoroutine;
        /// <summary>
        /// Cached and reused across yields so no new WaitForEndOfFrame is allocated each frame.
        /// </summary>
        private WaitForEndOfFrame _waitForEndOfFrame = new WaitForEndOfFrame();
        /// <summary>
        /// Set by a player death and cleared at the end of a restart; tells UpdateStatsOnRestart to
        /// count one death.
        /// </summary>
        private bool _playerDeath;

        /// <summary>
        /// Sets up the singleton, then the pooler map and the live loading times; the pooler map is
        /// read from components, so the ObjectManagers must sit on this same GameObject.
        /// </summary>
        private void Awake() {
            if(Instance == null) {
                Instance = this;
            } else {
                Destroy(gameObject);
            }

            ActualLevel = 0;

            _playerDeath = false;
            SetupPoolersDictionary();
            ResetLoadingTimes();
        }

        private void Update() {
            // In debug builds, or when GameManager's debug flag is set, the Alpha4 key cycles to
            // the next spawnpoint.
            if(Debug.isDebugBuild || GameManager.Instance.IsDebug) {
                if(Input.GetKeyDown(KeyCode.Alpha4)) {
                    ActivateNextPlayerSpawnpoint();
                }
            }

            // Run time counts only in the Play state and uses unscaled time, so the death
            // slow-down does not change the rate; nothing is added while paused or loading.
            if(GameManager.Instance.GameState.CurrentState == GameStatus.GameStates.Play) {
                AddTotalTimeStats(Time.unscaledDeltaTime);
            }
        }

        private void SetupPoolersDictionary() {
            ObjectManager[] managers = GetComponents<ObjectManager>();

            foreach(ObjectManager manager in managers) {
                // Dictionary.Add throws on a second ObjectManager with the same ManagerType, so
                // each type may appear only once on this GameObject.
                _managersDictionary.Add(manager.ManagerType, manager);
            }
        }

        /// <summary>
        /// Reuses the existing player, re-enabling it if it is inactive, and instantiates the
        /// prefab at the origin only when the reference is null or destroyed. The character is
        /// reset one frame later, after activation.
        /// </summary>
        public IEnumerator SpawnPlayer() {
            yield return _waitForEndOfFrame;

            if(PlayerInstance == null || PlayerInstance.Equals(null)) {
                PlayerInstance = Instantiate(_playerPrefab, Vector2.zero, Quaternion.identity);
            } else if(!PlayerInstance.activeSelf) {
                PlayerInstance.SetActive(true);
            }

            yield return _waitForEndOfFrame;

            PlayerInstance.GetComponent<Character>().ResetCharacter(true);
        }

        /// <summary>
        /// Spawnpoints are scanned before SetupScene so ActivateFirstPlayerSpawnpoint can fall back
        /// to them. With startWithCutscene true the player is left in Ready mode, and
        /// SetPlayerControl(true) must be called later to give control back.
        /// </summary>
        public IEnumerator StartLevel(bool startWithCutscene = false) {
            ScanPlayerSpawnpoint();
            yield return StartCoroutine(SetupScene());

            StartGame();

            if(startWithCutscene) {
                SetPlayerControl(false);
            }

            LaunchInstantVisualLoading();
        }

        /// <summary>
        /// Collects every object tagged as a player spawnpoint that has a PlayerSpawner, orders
        /// them by GameObject name and primes the enumerator on the first entry; tagged objects
        /// without a PlayerSpawner are skipped.
        /// </summary>
        private void ScanPlayerSpawnpoint() {
            PlayerSpawner ps = null;
            // A struct local, so each Insert or Add stores a copy, and reusing the local across
            // iterations does not alias earlier entries.
            PlayerSpawnpoint playerSpawnpoint;
            _playerSpawnpoints.Clear();
            GameObject[] playerSpawnpoints = GameObject.FindGameObjectsWithTag(GameLayersAndTags.T_PLAYER_SPAWNPOINT);

            foreach(GameObject playerSpawnpointTemp in playerSpawnpoints) {
                if(playerSpawnpointTemp.TryGetComponent(out ps)) {
                    playerSpawnpoint.CameraUUID = ps.CameraUUID;
                    playerSpawnpoint.Transform = ps.transform;

                    if(ps.FirstSpawnPoint) {
                        _playerSpawnpoints.Insert(0, playerSpawnpoint);
                    } else {
                        _playerSpawnpoints.Add(playerSpawnpoint);
                    }
                }
            }

            // Names are compared with string.CompareTo, which compares text rather than numbers;
            // for example Spawn10 sorts before Spawn2.
            _playerSpawnpoints.Sort((s1, s2) => s1.Transform.name.CompareTo(s2.Transform.name));
            _spawnpointsEnumerator = _playerSpawnpoints.GetEnumerator();
            // Moves to index 0; on an empty list MoveNext returns false and Current must not be
            // read, which is why callers check Count first.
            _spawnpointsEnumerator.MoveNext();
        }

        /// <summary>
        /// Loads from the level save when there is one, otherwise builds from scene settings, then
        /// updates the run statistics; with no GameManager it only clears the light source map.
        /// </summary>
        private IEnumerator SetupScene() {
            LightBulletSourcesDictionary = new Dictionary<string, LightBulletContainer>();

            if(GameManager.Instance != null) {
                GameManager.Instance.LoadLevelSave();

                if(GameManager.Instance.DynamicLevelSave != null) {
                    yield return StartCoroutine(SetupSceneFromGameSave(GameManager.Instance.DynamicLevelSave, ""));
                    // Statistics are merged only after the scene events have run, and the death
                    // flag counts this restart as one death.
                    UpdateStatsOnRestart(GameManager.Instance.DynamicLevelSave, _playerDeath);
                } else {
                    yield return StartCoroutine(SetupSceneFromSceneSettings(""));
                    // With no save, TempStats starts again from zero.
                    UpdateStatsOnRestart(null, _playerDeath);
                }
            }

            yield return null;
        }

        /// <summary>
        /// Sends PreloadGame with the save and waits two frames so listeners can build scene
        /// objects, then registers light bullet sources. It then sends LoadGame so listeners can
        /// apply the saved state; the false flag separates this path from the scene-settings one,
        /// which passes true.
        /// </summary>
        private IEnumerator SetupSceneFromGameSave(LevelSave save, string scenePath) {
            GameEvents.PreloadGame.Trigger(save, scenePath, false);
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();

            // FindGameObjectsWithTag returns only active objects, so sources disabled at this
            // point are not registered; every tagged object must carry a LightBulletContainer.
            GameObject[] lightSources = GameObject.FindGameObjectsWithTag(GameLayersAndTags.T_LIGHT_BULLET_SOURCE);

            foreach(GameObject lightSource in lightSources) {
                if(!LightBulletSourcesDictionary.ContainsKey(lightSource.GetComponent<LightBulletContainer>().GetUUID())) {
                    LightBulletSourcesDictionary.Add(lightSource.GetComponent<LightBulletContainer>().GetUUID(), lightSource.GetComponent<LightBulletContainer>());
                }
            }

            GameEvents.LoadGame.Trigger(save, scenePath);
        }

        /// <summary>
        /// Builds the level from its scene with an empty LevelSave, waiting a frame between steps
        /// so each event's listeners finish first. The steps run in order: preload, light source
        /// registration, player placement, spawner activation, clearing the active checkpoint, and
        /// rebuilding the A* graphs last, once the scene content is in place.
        /// </summary>
        private IEnumerator SetupSceneFromSceneSettings(string scenePath) {
            GameEvents.PreloadGame.Trigger(new LevelSave(), scenePath, true);
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            // Waits three frames here, one more than the save path.
            yield return new WaitForEndOfFrame();

            GameObject[] lightSources = GameObject.FindGameObjectsWithTag(GameLayersAndTags.T_LIGHT_BULLET_SOURCE);

            foreach(GameObject lightSource in lightSources) {
                if(!LightBulletSourcesDictionary.ContainsKey(lightSource.GetComponent<LightBulletContainer>().GetUUID())) {
                    LightBulletSourcesDictionary.Add(lightSource.GetComponent<LightBulletContainer>().GetUUID(), lightSource.GetComponent<LightBulletContainer>());
                }
            }

            ActivateFirstPlayerSpawnpoint();
            yield return new WaitForEndOfFrame();

            GameEvents.ActivateSpawnersFromSettings.Trigger(scenePath);
            yield return new WaitForEndOfFrame();

            GameEvents.SetActiveCheckpoint.Trigger("");
            yield return new WaitForEndOfFrame();

            GameEvents.UpdateAllAstarGraphs.Trigger();
        }

        /// <summary>
        /// Asks GetFirstSpawnPoint listeners for a spawner reference and position. If no reference
        /// with a non-empty ID comes back, it uses the current entry of the scanned list and
        /// advances the enumerator; with no spawnpoints at all, the player and main camera go to
        /// the origin.
        /// </summary>
        private void ActivateFirstPlayerSpawnpoint() {
            SpawnPointManager.PlayerSpawnerReference spawnerReference = new SpawnPointManager.PlayerSpawnerReference();
            Vector3 position = Vector3.zero;
            // The results are read right after Trigger returns, so a listener must call these
            // callbacks during the Trigger call; otherwise the defaults remain.
            GameEvents.GetFirstSpawnPoint.Trigger((SpawnPointManager.PlayerSpawnerReference result) => spawnerReference = result, (Vector3 result) => position = result);

            if(spawnerReference.ID != null && spawnerReference.ID != "") {
                GameEvents.ActivateSpawnpoint.Trigger(position, spawnerReference.CameraID);
            } else {
                if(_playerSpawnpoints.Count > 0) {
                    GameEvents.ActivateSpawnpoint.Trigger(((PlayerSpawnpoint)_spawnpointsEnumerator.Current).Transform.position, ((PlayerSpawnpoint)_spawnpointsEnumerator.Current).CameraUUID.ID);
                    
                    // Wraps around: after the last entry the enumerator resets and moves to index
                    // 0, so three entries are visited in the order 0, 1, 2, 0.
                    if(!_spawnpointsEnumerator.MoveNext()) {
                        _spawnpointsEnumerator.Reset();
                        _spawnpointsEnumerator.MoveNext();
                    }
                } else {
                    // PlayerInstance must already exist when no spawnpoint is found.
                    PlayerInstance.transform.position = new Vector3(0, 0, 0);
                    CameraManager.Instance.CameraMain.transform.position = new Vector3(0, 0, 0);
                }
            }
        }

        /// <summary>
        /// First offers GoToNextSpawnPoint to listeners; only if none reports success through the
        /// callback does it step through the scanned list, the same way as
        /// ActivateFirstPlayerSpawnpoint.
        /// </summary>
        private void ActivateNextPlayerSpawnpoint() {
            bool done = false;
            GameEvents.GoToNextSpawnPoint.Trigger((bool result) => done = result);
            if(!done) {
                if(_playerSpawnpoints.Count > 0) {
                    GameEvents.ActivateSpawnpoint.Trigger(((PlayerSpawnpoint)_spawnpointsEnumerator.Current).Transform.position, ((PlayerSpawnpoint)_spawnpointsEnumerator.Current).CameraUUID.ID);

                    if(!_spawnpointsEnumerator.MoveNext()) {
                        _spawnpointsEnumerator.Reset();
                        _spawnpointsEnumerator.MoveNext();
                    }
                } else {
                    PlayerInstance.transform.position = new Vector3(0, 0, 0);
                    CameraManager.Instance.CameraMain.transform.position = new Vector3(0, 0, 0);
                }
            }
        }

        public void StartGame(string scenePath = "") {
            GameEvents.StartGame.Trigger(scenePath);
        }

        /// <summary>
        /// Makes every active object with the visuals-activator tag and a VisualsActivator
        /// component show its visuals at once after a level starts.
        /// </summary>
        private void LaunchInstantVisualLoading() {
            GameObject[] visualsActivator = GameObject.FindGameObjectsWithTag(GameLayersAndTags.T_VISUALS_ACTIVATOR);
            VisualsActivator va;

            foreach(GameObject activatorTemp in visualsActivator) {
                if(activatorTemp.TryGetComponent(out va)) {
                    va.ActiveInstantly();
                }
            }
        }

        /// <summary>
        /// Sets up an added scene: from the level save if one exists, otherwise only its spawners
        /// are activated from settings. The game then starts for that path, and spawnpoints are
        /// rescanned so they include the new scene's, which also restarts cycling at the first
        /// entry.
        /// </summary>
        public IEnumerator SetupNewScene(string scenePath) {
            if(GameManager.Instance != null && GameManager.Instance.DynamicLevelSave != null) {
                yield return StartCoroutine(SetupSceneFromGameSave(GameManager.Instance.DynamicLevelSave, scenePath));
            } else {
                GameEvents.ActivateSpawnersFromSettings.Trigger(scenePath);
            }

            StartGame(scenePath);
            ScanPlayerSpawnpoint();

            yield return null;
        }

        /// <summary>
        /// Normal gives the player control and Ready withholds it; both the current mode and
        /// NextCharacterMode are set to the same value.
        /// </summary>
        public void SetPlayerControl(bool isInControl) {
            if(isInControl) {
                PlayerInstance.GetComponent<Character>().CharacterMode.ChangeState(CharacterStatus.CharacterModes.Normal);
                PlayerInstance.GetComponent<Character>().NextCharacterMode = CharacterStatus.CharacterModes.Normal;
            } else {
                PlayerInstance.GetComponent<Character>().CharacterMode.ChangeState(CharacterStatus.CharacterModes.Ready);
                PlayerInstance.GetComponent<Character>().NextCharacterMode = CharacterStatus.CharacterModes.Ready;
            }
        }

        /// <summary>
        /// This class also listens for StopGame, so the same trigger starts RemovePlayer here.
        /// </summary>
        private void StopGame() {
            GameEvents.StopGame.Trigger();
        }

        private IEnumerator ResetElements() {
            GameEvents.ResetElements.Trigger();
            yield return null;
        }

        /// <summary>
        /// Entry point for a restart, also used on player death: resumes the game and UI, stops any
        /// restart already running and starts a new one, so a second death restarts the sequence
        /// from its beginning.
        /// </summary>
        public void RestartFromGameSave() {
            GameManager.Instance.ResumeGame();
            UIEvents.ResumeGameEvent.Trigger();

            if(_restartCoroutine != null) {
                StopCoroutine(_restartCoroutine);
            }

            _restartCoroutine = StartCoroutine(RestartFromGameSaveAsync());
        }

        /// <summary>
        /// Death sequence: the camera stops following and time slows, and after
        /// TimeBeforeReloadingSceneCustom scaled seconds the screen fades for FadeTimeCustom. The
        /// game is then set to Loading, stopped and cleaned, the player respawned, elements reset
        /// and the level scene reloaded. Once the scene reports loaded, the level starts in
        /// cutscene mode, the camera follows the player again, and Play resumes before the fade-in
        /// and the return of control.
        /// </summary>
        private IEnumerator RestartFromGameSaveAsync() {
            bool sceneLoaded = false;
            bool isSlowDownDone = false;
            bool isFadeDone = false;

            // Stays -1 when restarting from a save, so no drive gun is granted; otherwise it takes
            // the level's starting bullet count.
            int maxBulletDriveGun = -1;

            float timerSlowDown = 0.0f;
            float timer = 0.0f;

            UIEvents.CutsceneStart.Trigger();
            GameEvents.StopFollowingTargetOnCamera.Trigger();

            // The timer uses scaled time, so the slow-down stretches the real wait; for example,
            // with 1 s before reload, a 1 s fade and a 0.5 scale held throughout, the loop takes
            // about 4 real seconds.
            while(timer < TimeBeforeReloadingSceneCustom + FadeTimeCustom) {
                // Works on unscaled time. Once SlowDownTimeDelay has passed at normal speed, the
                // scale drops to TimeScaleOnDeathCustom and timerSlowDown restarts; after
                // SlowDownTimeDuration more seconds the scale returns to 1 and does not drop again
                // during this restart.
                if(Time.timeScale == 1 && timerSlowDown >= SlowDownTimeDelay && !isSlowDownDone) {
                    timerSlowDown = 0.0f;
                    Time.timeScale = TimeScaleOnDeathCustom;
                } else if(Time.timeScale != 1 && timerSlowDown >= SlowDownTimeDuration && !isSlowDownDone) {
                    Time.timeScale = 1;
                    isSlowDownDone = true;
                }

                // The fade starts once, when the scaled timer passes the reload delay, and lasts
                // exactly the loop time that remains.
                if(timer >= TimeBeforeReloadingSceneCustom && !isFadeDone) {
                    UIEvents.CameraFadeEvent.Trigger(UIEvents.UIEventTypes.FadeToColor, Color.black, FadeTimeCustom);
                    isFadeDone = true;
                }

                // Timers advance only in the Play state, so a pause holds the whole sequence.
                if(GameManager.Instance.GameState.CurrentState == GameStatus.GameStates.Play) {
                    timer += Time.deltaTime;
                    timerSlowDown += Time.unscaledDeltaTime;
                }
                
                yield return _waitForEndOfFrame;
            }

            // Graphs are reset and the state set to Loading before stopping, so Update stops
            // adding run time from here on.
            GameEvents.ResetAstarGraphs.Trigger();

            GameManager.Instance.GameState.ChangeState(GameStatus.GameStates.Loading);

            yield return _waitForEndOfFrame;
            StopGame();

            yield return _waitForEndOfFrame;
            // Restores normal speed in case the loop ended before the slow-down finished, as it
            // does with the default 10 s duration.
            Time.timeScale = 1;

            yield return _waitForEndOfFrame;
            yield return GameManager.Instance.ClearGarbage(0);

            yield return _waitForEndOfFrame;
            // SpawnPlayer must run after RemovePlayer, started by the StopGame event, has disabled
            // the player; the waits in between give it those frames, and SpawnPlayer then
            // re-enables the same instance.
            yield return StartCoroutine(SpawnPlayer());

            yield return StartCoroutine(ResetElements());

            yield return _waitForEndOfFrame;

            if(GameManager.Instance.DynamicLevelSave != null) {
                // Either way the callback sets sceneLoaded, which is polled every frame below; a
                // false result keeps the loop waiting.
                SceneLevelManager.Instance.LoadLevelFromSaveFile((bool result) => sceneLoaded = result, true);
            } else {
                SceneLevelManager.Instance.LoadLevel(GameManager.Instance.GetInitialsLevelsScenes(ActualLevel), (bool result) => sceneLoaded = result);
                maxBulletDriveGun = GameManager.Instance.GetMaxBulletOnStart(ActualLevel);
            }

            while(!sceneLoaded) {
                yield return _waitForEndOfFrame;
            }

            // Passing true keeps the player in Ready mode until control is restored after the
            // fade-in.
            yield return StartCoroutine(StartLevel(true));

            GameEvents.ChangeTargetOnCamera.Trigger(PlayerInstance);
            GameEvents.StartFollowingTargetOnCamera.Trigger();
            yield return _waitForEndOfFrame;
            yield return _waitForEndOfFrame;
            iCUEWrapper.CgSdkClearAllEvents();
            GameManager.Instance.GameState.ChangeState(GameStatus.GameStates.Play);
            SoundManager.Instance.FadeInVFX();
            UIEvents.StartSpeedrunTimer.Trigger();
            // Scaled seconds, counted after Play resumes and the speedrun timer starts.
            yield return new WaitForSeconds(RestartGameTimer);

            // Only a start without a save and with a positive starting count grants the drive gun,
            // and 2 or more bullets also set up its companion; 1 bullet gives the gun alone, 3
            // give the gun and companion.
            if(maxBulletDriveGun > 0 && PlayerInstance.TryGetComponent(out Character playerCharacter)) {
                playerCharacter.AddEquipment(EquipmentAbility.InitialEquipmentType.DriveGun);

                if(playerCharacter.GetEquipment() is DriveGunEquipment driveGun) {
                    driveGun.SetMaxBullet(maxBulletDriveGun);

                    if(maxBulletDriveGun >= 2) {
                        driveGun.InitializeCompanion();
                    }
                }
            }

            UIEvents.CameraFadeEvent.Trigger(UIEvents.UIEventTypes.FadeFromColor, Color.black, FadeTimeCustom);

            yield return _waitForEndOfFrame;

            // Control returns one frame after the fade-in begins.
            SetPlayerControl(true);

            _restartCoroutine = null;
            // Restores the serialized loading times so custom values apply only to the restart
            // that used them.
            ResetLoadingTimes();

            _playerDeath = false;

            UIEvents.CutsceneEnd.Trigger();
        }

        /// <summary>
        /// Old values are captured before TempStats is replaced. Without a save, statistics restart
        /// from zero and no death is counted. With a save, total time, deaths and jumps take the
        /// larger of the saved and in-memory values, then a death adds one: 12 in memory, 10 saved
        /// and a death give 13.
        /// </summary>
        private void UpdateStatsOnRestart(LevelSave save, bool characterDeath) {
            int deaths = TempStats.Deaths;
            float time = TempStats.TotalTime;
            int jumps = TempStats.ToreroJumps;

            if(save == null) {
                TempStats = new GeneralSave.GameStatistics();
            } else {
                TempStats = save.TempStats;

                if(time > TempStats.TotalTime) {
                    TempStats.TotalTime = time;
                }

                if(deaths > TempStats.Deaths) {
                    TempStats.Deaths = deaths;
                }

                if(jumps > TempStats.ToreroJumps) {
                    TempStats.ToreroJumps = jumps;
                }

                if(characterDeath) {
                    TempStats.Deaths++;
                    GameManager.Instance.AddDeathsStatsToGeneral(1);
                }
            }
        }

        /// <summary>
        /// Listening follows the enabled state, so a disabled manager ignores deaths and stops.
        /// </summary>
        private void OnEnable() {
            this.MMEventStartListening<GameEvents.CharacterDeathEvent>();
            this.MMEventStartListening<GameEvents.StopGame>();
        }

        private void OnDisable() {
            this.MMEventStopListening<GameEvents.CharacterDeathEvent>();
            this.MMEventStopListening<GameEvents.StopGame>();
        }

        public void OnMMEvent(GameEvents.CharacterDeathEvent eventType) {
            // Only a character on the playable layer starts a restart; other deaths are ignored.
            if(eventType.Target.layer == GameLayersAndTags.L_PLAYABLE_CHARACTER) {
                _playerDeath = true;
                RestartFromGameSave();
            }
        }

        public void OnMMEvent(GameEvents.StopGame eventType) {
            StartCoroutine(RemovePlayer());
        }

        /// <summary>
        /// Moves the player to the origin and disables it one frame later, each step after an
        /// end-of-frame wait.
        /// </summary>
        private IEnumerator RemovePlayer() {
            yield return _waitForEndOfFrame;
            PlayerInstance.transform.position = new Vector3(0, 0, 0);

            yield return _waitForEndOfFrame;
            PlayerInstance.SetActive(false);

            yield return _waitForEndOfFrame;
        }

        // Methods to manage different managers of poolers
        public GameObject RequestObject(PooledTypes.Types objectType, Transform parent = null, bool active = true) {
            ObjectManager manager;
            // Each lookup in these pooler methods throws UnityException for a type with no
            // ObjectManager on this GameObject, rather than returning null.
            if(_managersDictionary.TryGetValue(objectType, out manager)) {
                return manager.RequestObject(parent, active);
            } else {
                throw new UnityException("No pooler for objectType: " + objectType);
            }
        }

        public void GiveBackObject(PooledTypes.Types objectType, GameObject go) {
            ObjectManager manager;
            if(_managersDictionary.TryGetValue(objectType, out manager)) {
                manager.GiveObject(go);
            } else {
                throw new UnityException("No pooler for objectType: " + objectType);
            }
        }

        public void GiveBackAllObjects(PooledTypes.Types objectType) {
            ObjectManager manager;
            if(_managersDictionary.TryGetValue(objectType, out manager)) {
                manager.GiveBackAllObject();
            } else {
                throw new UnityException("No pooler for objectType: " + objectType);
            }
        }

        /// <summary>
        /// Replaces the player with a new instance parented to this manager, then resets every
        /// pooler and asks each to create new clones.
        /// </summary>
        public void ResetPoolers(bool playerActive) {
            Destroy(PlayerInstance);
            PlayerInstance = Instantiate(_playerPrefab, Vector2.zero, Quaternion.identity, transform);
            PlayerInstance.SetActive(playerActive);

            foreach(PooledTypes.Types manager in _managersDictionary.Keys) {
                _managersDictionary[manager].ResetPooler(true);
            }

            Debug.Log("Poolers and player reset");
        }

        public Transform GetPoolerContainer(PooledTypes.Types pooler) {
            // The indexer throws KeyNotFoundException for a type with no ObjectManager.
            return _managersDictionary[pooler].Container.transform;
        }

        /// <summary>
        /// Like ResetPoolers, but the new player starts inactive and poolers are reset without new
        /// clones.
        /// </summary>
        public void DestroyPoolersAndResetPlayer() {
            Destroy(PlayerInstance);
            PlayerInstance = Instantiate(_playerPrefab, Vector2.zero, Quaternion.identity, transform);
            PlayerInstance.SetActive(false);

            foreach(PooledTypes.Types manager in _managersDictionary.Keys) {
                _managersDictionary[manager].ResetPooler(false);
            }
        }

        /// <summary>
        /// Resets everything first, then builds fresh pools only for the types listed for this
        /// level.
        /// </summary>
        public void SetupLevelObjectPoolers(List<PooledTypes.Types> levelPoolers) {
            DestroyPoolersAndResetPlayer();

            foreach(PooledTypes.Types manager in _managersDictionary.Keys) {
                if(levelPoolers.Contains(manager)) {
                    _managersDictionary[manager].SetupPooler();
                }
            }
        }

        private void ResetLoadingTimes() {
            TimeBeforeReloadingSceneCustom = _timeBeforeReloadingScene;
            FadeTimeCustom = _fadeTime;
            TimeScaleOnDeathCustom = _timeScaleOnDeath;
            SlowDownTimeDuration = _slowDownTimeDuration;
            SlowDownTimeDelay = _slowDownTimeDelay;
        }

        /// <summary>
        /// Adds to the run total and to GameManager's general total; every Add*Stats method below
        /// follows this pattern.
        /// </summary>
        public void AddTotalTimeStats(float time) {
            TempStats.TotalTime += time;
            GameManager.Instance.AddTotalTimeStatsToGeneral(time);
        }

        /// <summary>
        /// Copies into the level save only the three fields that UpdateStatsOnRestart merges back,
        /// then saves even when there is no level save.
        /// </summary>
        public void SaveTempStats() {
            if(GameManager.Instance.DynamicLevelSave != null) {
                GameManager.Instance.DynamicLevelSave.TempStats.TotalTime = TempStats.TotalTime;
                GameManager.Instance.DynamicLevelSave.TempStats.Deaths = TempStats.Deaths;
                GameManager.Instance.DynamicLevelSave.TempStats.ToreroJumps = TempStats.ToreroJumps;
            }
            GameManager.Instance.SaveGameWithNoEvents();
        }

        public void AddKillsStats(int kills) {
            TempStats.Kills += kills;
            GameManager.Instance.AddKillsStatsToGeneral(kills);
        }

        public void AddDeathsStats(int deaths) {
            TempStats.Deaths += deaths;
            GameManager.Instance.AddDeathsStatsToGeneral(deaths);
        }

        public void AddEnemiesFreedStats(int enemiesFreed) {
            TempStats.EnemiesFreed += enemiesFreed;
            GameManager.Instance.AddEnemiesFreedStatsToGeneral(enemiesFreed);
        }

        public void AddControlledEnemiesStats(int controlledEnemies) {
            TempStats.ControlledEnemies += controlledEnemies;
            GameManager.Instance.AddControlledEnemiesStatsToGeneral(controlledEnemies);
        }

        public void AddTotalDistanceStats(float totalDistance) {
            TempStats.TotalDistance += totalDistance;
            GameManager.Instance.AddTotalDistanceStatsToGeneral(totalDistance);
        }

        public void AddAbsorbedBulletsStats(int absorbedBullets) {
            TempStats.AbsorbedBullets += absorbedBullets;
            GameManager.Instance.AddAbsorbedBulletsStatsToGeneral(absorbedBullets);
        }

        public void AddReleasedBulletsStats(int releasedBullets) {
            TempStats.ReleasedBullets += releasedBullets;
            GameManager.Instance.AddReleasedBulletsStatsToGeneral(releasedBullets);
        }

        public void AddAlternativeFiresStats(int alternativeFires) {
            TempStats.AlternativeFires += alternativeFires;
            GameManager.Instance.AddAlternativeFiresStatsToGeneral(alternativeFires);
        }

        public void AddToreroJumpsStats(int toreroJumps) {
            TempStats.ToreroJumps += toreroJumps;
            GameManager.Instance.AddToreroJumpsStatsToGeneral(toreroJumps);
        }

        /// <summary>
        /// One scanned spawnpoint: its transform gives the position, and the camera UUID names the
        /// camera to activate with it.
        /// </summary>
        [System.Serializable]
        public struct PlayerSpawnpoint {
            public Transform Transform;
            public UUID CameraUUID;
        }
    }
}
