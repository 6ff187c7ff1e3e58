using MoreMountains.Tools;
using System.Collections;
using UnityEngine;

namespace SelveRa.EvbeLia
{
    /// <summary>
    /// Class that manages the spawn of dark light agents v2.
    /// </summary>
    public class DarkLightSpawnerV2 : ObjectSpawner, MMEventListener<GameEvents.CharacterDeathEvent>, MMEventListener<GameEvents.SaveGame>, MMEventListener<GameEvents.LoadGame>, MMEventListener<GameEvents.UnloadScene>, MMEventListener<GameEvents.AlternativeFireExplosion>
    {
        /// <summary>
        /// Indicates if the darklight agent is respawned when he dies (only if the spawn point is not illuminated, it is not in a light zone).
        /// </summary>
        [SerializeField]
        [Tooltip("Indicates if the darklight agent is respawned when he dies (only if the spawn point is not illuminated, it is not in a light zone).")]
        private bool _respawnOnDeath;

        /// <summary>
        /// Indicates if the darklight agent is immidiately active even if not on screen when it is spawned.
        /// </summary>
        [SerializeField]
        [Tooltip("Indicates if the darklight agent is immidiately active even if not on screen when it is spawned.")]
        private bool _activeFromStart;

        /// <summary>
        /// The layer of the light zone.
        /// </summary>
        [SerializeField]
        [Tooltip("The layer of the light zone.")]
        private LayerMask _lightZoneMask;

        /// <summary>
        /// The collider of the dark light source.
        /// </summary>
        [SerializeField]
        [Tooltip("The collider of the dark light source.")]
        private Collider2D _sourceCollider;

        /// <summary>
        /// The dark light path (can be Null).
        /// </summary>
        [SerializeField]
        [Tooltip("The dark light path (can be Null).")]
        private DarkLightPath _darkLightPath;

        /// <summary>
        /// If flagged the darklight spawned cannot die with the alternative fire.
        /// </summary>
        [SerializeField]
        [Tooltip("If flagged the darklight spawned cannot die with the alternative fire.")]
        private bool _invincible;

        /// <summary>
        /// Time that the agent remains in a node.
        /// </summary>        
        [Space]
        [SerializeField]
        [Range(0.001f, 2f)]
        private float _agentMovementPauseTime = 0.3f;

        /// <summary>
        /// Time that the agent takes to travel from one node to another.
        /// </summary>
        [SerializeField]
        [Min(0.0f)]
        private float _agentMovementTime = 0.1f;

        /// <summary>
        /// The number of nodes per dark light agent movement.
        /// </summary>
        [SerializeField]
        [Range(1, 10)]
        private int _numberNodesPerMovement = 1;

        /// <summary>
        /// Traversable graph name.
        /// </summary>
        [HideInInspector]
        [SerializeField]
        private string _traversableGraphName = "TraversableWalkable";
                
        /// <summary>
        /// The visual effects for the source.
        /// </summary>
        [Space]
        [SerializeField]
        private DarkLightSourceVisualEffectsV2 _sourceVfx;

        /// <summary>
        /// Indicates if the position of the agent is illuminated (if it is not spawn point can't be used).
        /// </summary>
        private bool _illuminated;

        /// <summary>
        /// Delay to call the spawn function (needed to wait until graph scan is finish).
        /// </summary>
        private Coroutine _spawnWithDelayCoroutine;

        /// <summary>
        /// Indicates if the darklight is dying with the alternative fire.
        /// </summary>
        private bool _dyingFromAlternativeFire;

        /// <summary>
        /// Coroutine to wait until the agent redpawns because of the alternative fire.
        /// </summary>
        private Coroutine _resetAfterDeathCoroutine;

        /// <summary>
        /// Flag in charge to check if the aStarPath scan is finish.
        /// </summary>
        private bool _isScanning;

        /// <summary>
        /// The number of consecutive frames that the path is not scanning.
        /// </summary>
        private int _numberFrame;
        /// <summary>
        /// The current dark light agent.
        /// </summary>
        private DarkLightAgentV2 _currentAgent;

        /// <summary>
        /// The delay when the game is started in the menu.
        /// </summary>
        private const float _DELAY_START_FROM_MAIN_MENU = 6f;

        /// <summary>
        /// Time that the agent remains in a node.
        /// </summary>
        public float AgentMovementPauseTime
        {
            get
            {
                return _agentMovementPauseTime;
            }
            set
            {
                _agentMovementPauseTime = value;
            }
        }
        public float AgentMovementTime
        {
            get
            {
                return _agentMovementTime;
            }
            set
            {
                _agentMovementTime = value;
            }
        }

        public int NumberNodesPerMovement
        {
            get
            {
                return _numberNodesPerMovement;
            }
            set
            {
                _numberNodesPerMovement = value;
            }
        }

        /// <summary>
        /// Waiting time until end of frame.
        /// </summary>
        private WaitForEndOfFrame _waitForEndOfFrame = new WaitForEndOfFrame();
        /// <summary>
        /// UnloadScene is subscribed here and unsubscribed only in OnDestroy, so scene unloads are
        /// still handled while the component is disabled.
        /// </summary>
        protected override void Start()
        {
            base.Start();

            ///If the spawner spawns on start, the source is enabled so that its cuttable.
            if (_spawnOnStart)
            {
                EnableSource();
            }
            else
            {
                // Unlike DarkLightSpawner, a point that does not spawn on start has its source
                // switched off explicitly.
                DisableSource();
            }
            this.MMEventStartListening<GameEvents.UnloadScene>();
        }

        /// <summary>
        /// Helper function that waits until the AStarPath graph is no longer scanning and then spawns the enemy.
        /// </summary>
        /// <param name="fromLoadEvent">Coming from the load event.</param>
        /// <returns></returns>
        public IEnumerator SpawnWhenFinishGraphScans(bool fromLoadEvent)
        {
            // Uses fields, not locals, so a second concurrent coroutine would share and reset the
            // same frame count.
            _isScanning = true;
            _numberFrame = 0;

            yield return _waitForEndOfFrame;
            yield return _waitForEndOfFrame;
            // Needs three consecutive end-of-frame checks with no scan; a scanning frame resets
            // the count to zero.
            while (_numberFrame < 3)
            {
                GameEvents.AstarIsScanning.Trigger((value) => _isScanning = value);
                if (!_isScanning)
                {
                    _numberFrame++;
                }
                else if (_numberFrame != 0)
                {
                    _numberFrame = 0;
                }
                yield return _waitForEndOfFrame;
            }
            ///If the game is starting from the game menu, it takes a little extra time to start to be sure that the main camera is not active in the game menu.
            if (fromLoadEvent && GameManager.Instance.GameState.PreviousState == GameStatus.GameStates.MainMenu)
            {
                yield return new WaitForSeconds(_DELAY_START_FROM_MAIN_MENU);
            }            

            SpawnObject();
            // Cleared after spawning so IsSpawned then depends on _spawned alone.
            _spawnWithDelayCoroutine = null;
            yield break;
        }
        /// <summary>
        /// Helper function that waits until the captured dark light agent has died to reset it. 
        /// </summary>
        /// <returns>A waiting time, depends on the captured dark light death time.</returns>
        private IEnumerator CurrentObjectResetAfterDeath()
        {
            //Waits before resetting the captured dark light agent.
            yield return new WaitForSeconds(_currentAgent.GetDeathTime());
            ResetDarkLightAgent(!_illuminated && _respawnOnDeath && !_dyingFromAlternativeFire);
        }
        
        /// <summary>
        /// Spawns the DarkLightAgent enemy using the pooler and initialize it.
        /// </summary>
        /// <returns> Returns the spawned dark light agent instance.</returns>
        public override GameObject SpawnObject()
        {
            _currentObjectInstance = LevelManager.Instance.RequestObject(PooledTypes.Types.DarkLightAgent, transform, true);
            // z is forced to 0 and the scale to 1 because the pooled object is parented to the
            // spawner and may come back from the pool with a different z or scale.
            _currentObjectInstance.transform.position = new Vector3(transform.position.x, transform.position.y, 0f);
            _currentObjectInstance.transform.localScale = new Vector3(1f, 1f, 1f);
            _currentAgent = _currentObjectInstance.GetComponent<DarkLightAgentV2>();

            _currentAgent.Initialization(spawner: this, _traversableGraphName, _agentMovementPauseTime, _agentMovementTime, _numberNodesPerMovement, _darkLightPath, _invincible);
            //It is actived once the initialization phase is finish.
            if (_activeFromStart)
            {
                // Activate is called only when active from start; otherwise only the flag is
                // cleared.
                _currentAgent.Activate();
            }
            else
            {
                _currentAgent.Active = false;
            }

            _spawned = true;
            EnableSource();
            return _currentObjectInstance;
        }

        /// <summary>
        /// Resets the dark light agent and gives it back to the pooler.
        /// </summary>
        /// <param name="respawn">Is it respawned after resetting?</param>
        public void ResetDarkLightAgent(bool respawn = false)
        {
            // Pooling the agent clears _currentAgent, so anything that needs the agent has to run
            // before this call.
            GiveBackToPooler();
            // Cleared again after pooling because EnableSource and DisableSource below also reset
            // it.
            _dyingFromAlternativeFire = false;

            ///If the dark light was waiting for the scan to finish and spawn, the coroutine is stopped.
            if (_spawnWithDelayCoroutine != null)
            {
                StopCoroutine(_spawnWithDelayCoroutine);
                _spawnWithDelayCoroutine = null;
            }
            /// Spawns the darklight again (if it is flagged), If it is not spawned and the source is enabled, it will be spawned when the cut is finished.
            if (respawn)
            {
                EnableSource();
                _spawnWithDelayCoroutine = StartCoroutine(SpawnWhenFinishGraphScans(false));
            }
            else
            {
                DisableSource();
            }
        }

        /// <summary>
        /// Gives the actual dark light agent back to the pooler (ResetDarkLight is called if it was spawned).
        /// </summary>
        public void GiveBackDarkLight()
        {
            ///If the dark light was waiting for the scan to finish and spawn, the coroutine is stopped.
            if (_spawnWithDelayCoroutine != null)
            {
                StopCoroutine(_spawnWithDelayCoroutine);
                _spawnWithDelayCoroutine = null;
            }

            // Also checks that the LevelManager still exists, since this runs from OnDestroy, when
            // the manager may already be destroyed.
            if (_currentAgent != null && !_currentAgent.Equals(null) &&  LevelManager.Instance != null && !LevelManager.Instance.Equals(null))
            {
                GiveBackToPooler();
            }
        }

        ///<summary>
        /// Gives the dark light back to the pooler.
        /// </summary>
        private void GiveBackToPooler()
        {
            // Requires a live _currentAgent. Setting it to null afterwards makes later give-back
            // calls skip it.
            _currentAgent.ResetDarkLight();
            LevelManager.Instance.GiveBackObject(PooledTypes.Types.DarkLightAgent, _currentAgent.gameObject);
            _currentAgent = null;
            _spawned = false;
        }

        /// <summary>
        /// Checks if the spawn point spawned.
        /// </summary>
        /// <returns>True if it spawned.</returns>
        public bool IsSpawned()
        {
            return _spawned || _spawnWithDelayCoroutine != null;
        }

        /// <summary>
        /// Checks if the source is enabled.
        /// </summary>
        /// <returns>True if it is enabled</returns>
        public bool IsSourceActive()
        {
            return _sourceVfx.isActiveAndEnabled;
        }

        public override void OnEnable()
        {
            this.MMEventStartListening<GameEvents.CharacterDeathEvent>();
            this.MMEventStartListening<GameEvents.SaveGame>();
            this.MMEventStartListening<GameEvents.LoadGame>();
            this.MMEventStartListening<GameEvents.AlternativeFireExplosion>();
        }

        public override void OnDisable()
        {
            this.MMEventStopListening<GameEvents.CharacterDeathEvent>();
            this.MMEventStopListening<GameEvents.SaveGame>();
            this.MMEventStopListening<GameEvents.LoadGame>();
            this.MMEventStopListening<GameEvents.AlternativeFireExplosion>();

        }

        /// <summary>
        /// Manages the darklight agent death event.
        /// If it is flagged the spawn point will spawn a new agent when it is not illuminated.
        /// </summary>
        /// <param name="eventType">It contatins the type of character that is dying with the dying character id.</param>
        public void OnMMEvent(GameEvents.CharacterDeathEvent eventType)
        {
            // Throws if _currentObjectInstance is gone while _spawned is still true.
            if (_spawned && eventType.CharacterUUID.Equals(_currentObjectInstance.GetComponent<DarkLightAgentV2>().DarkAgentID))
            {
                //If the death is caused by the alternative fire.
                if (_dyingFromAlternativeFire)
                {
                    ///The agent dissapears from the screen and after a while is returned to the pooler.
                    if (_resetAfterDeathCoroutine != null)
                    {
                        StopCoroutine(_resetAfterDeathCoroutine);
                    }
                    _resetAfterDeathCoroutine = StartCoroutine(CurrentObjectResetAfterDeath());
                }
                else
                {
                    ///The agent is respawned if it is flagged (not in the light zone) and the source is cutted.
                    ResetDarkLightAgent(_respawnOnDeath && !_illuminated);
                }
            }
        }

        /// <summary>
        /// Manages the game save.
        /// </summary>
        /// <param name="eventType">The event to save the game with the save uuid, whether the enemy has spawned the dark light, 
        /// given a third dark light spawn points are excluded.</param>
        public void OnMMEvent(GameEvents.SaveGame eventType)
        {
            /// If the event has a scene path, only the spawners of that scene are saved.
            if (eventType.PathScene != "")
            {
                if (!eventType.PathScene.Equals(gameObject.scene.path))
                {
                    return;
                }
            }
            // Removing the existing key first lets a repeated save replace the value instead of
            // throwing on Add.
            if (eventType.GameSave.EnemySpawnersDictionary.ContainsKey(SpawnerUUID))
            {
                eventType.GameSave.EnemySpawnersDictionary.Remove(SpawnerUUID);
            }
            
            eventType.GameSave.EnemySpawnersDictionary.Add(SpawnerUUID, IsSpawned());
        }

        /// <summary>
        /// Manages the game load.
        /// </summary>
        /// <param name="eventType">The load game event, it contains the save game.</param>
        public void OnMMEvent(GameEvents.LoadGame eventType)
        {
            /// If the event has a scene path, only the spawners of that scene are loaded.
            if (eventType.PathScene != "")
            {
                if (!eventType.PathScene.Equals(gameObject.scene.path))
                {
                    return;
                }
            }

            ///If the dark light dying coroutine was active.
            if (_resetAfterDeathCoroutine != null)
            {
                // The handle is not cleared after stopping, so later checks still see it as
                // non-null and call stop again, which has no effect.
                StopCoroutine(_resetAfterDeathCoroutine);
            }

            ///If the dark light was waiting for the scan to finish and spawn, the coroutine is stopped.
            if (_spawnWithDelayCoroutine != null)
            {
                StopCoroutine(_spawnWithDelayCoroutine);
                _spawnWithDelayCoroutine = null;
            }
            //It will check if the spawner has been spawned from the save game and it was flagged.
            bool spawnerSpawned;
            // A missing key keeps the current _spawnOnStart value.
            if (eventType.GameSave.EnemySpawnersDictionary.TryGetValue(SpawnerUUID, out spawnerSpawned))
            {            
                _spawnOnStart = spawnerSpawned;
            }
            //If the spawner spawned the dark light it is destroyed.
            if (_spawned)
            {
                GiveBackToPooler();
            }
            //The agent is respawned if it is flagged spawn on start (not in the light zone) and the source is cutted.
            if (_spawnOnStart && !_illuminated)
            {
                EnableSource();
                // Passing true enables the menu delay.
                _spawnWithDelayCoroutine = StartCoroutine(SpawnWhenFinishGraphScans(true));
            }
            else
            {
                DisableSource();
            }

        }

        /// <summary>
        /// It sets if the spawner is actived in function of the menu settings and activate or deactivate it.
        /// </summary>
        /// <param name="eventType"> True if the spawn point is flagged.</param>
        public override void OnMMEvent(GameEvents.ActivateSpawnersFromSettings eventType)
        {
            if (_spawnWithDelayCoroutine != null)
            {

                StopCoroutine(_spawnWithDelayCoroutine);
                _spawnWithDelayCoroutine = null;
            }

            base.OnMMEvent(eventType);

            ///If the captured dark light was dying.
            if (_resetAfterDeathCoroutine != null)
            {
                StopCoroutine(_resetAfterDeathCoroutine);
            }

            if (_spawnOnStart)
            {
                ///If the spawner is activated the source is enabled.
                EnableSource();
            }
        }

        /// <summary>
        /// Manages the scene unloading.
        /// </summary>
        /// <param name="eventType">It has the scene path to check if it is unloading the spawner scene.</param>
        public override void OnMMEvent(GameEvents.UnloadScene eventType)
        {
            //Event didn't occur or belongs to the same scene.
            if (eventType.PathScene.Equals("") || eventType.PathScene.Equals(gameObject.scene.path))
            {
                ///If the dark light was waiting for the scan to finish and spawn, the coroutine is stopped.
                if (_spawnWithDelayCoroutine != null)
                {
                    StopCoroutine(_spawnWithDelayCoroutine);
                    _spawnWithDelayCoroutine = null;
                }
                //If the captured dark light was dying because of the alternative fire.
                if (_resetAfterDeathCoroutine != null)
                {
                    StopCoroutine(_resetAfterDeathCoroutine);
                }
                //If there is a current dark light agent.
                if (_currentAgent != null && !_currentAgent.Equals(null))
                {
                    GiveBackToPooler();
                }
            }
        }

        /// <summary>
        /// Manages the alternative fire explosion event, the dark source dies.
        /// </summary>
        /// <param name="eventType">Contains the explosion position.</param>
        public void OnMMEvent(GameEvents.AlternativeFireExplosion eventType)
        {
            //If the spawn point is in the main camera.
            if (IsOnCamera())
            {
                ///If the dark light was waiting for the scan to finish and spawn, the coroutine is stopped.
                if (_spawnWithDelayCoroutine != null)
                {
                    StopCoroutine(_spawnWithDelayCoroutine);
                    _spawnWithDelayCoroutine = null;
                }
                //The source dies and the dark light spawned dies too.
                KillSource();
            }
        }

        protected override void OnDrawGizmos()
        {
            Gizmos.DrawIcon(transform.position, "darklightIcon.tiff", false);
        }

        private void OnCollisionEnter2D(Collision2D other)
        {
            if (_lightZoneMask == (_lightZoneMask | (1 << other.gameObject.layer)))
            {
                _illuminated = true;
            }
        }

        private void OnCollisionExit2D(Collision2D other)
        {
            if (_lightZoneMask == (_lightZoneMask | (1 << other.gameObject.layer)))
            {
                _illuminated = false;
            }
        }

        /// <summary>
        /// Enables the collider of the dark light source and activates the particle systems.
        /// </summary>
        public void EnableSource()
        {
            _sourceCollider.enabled = true;
            // Any pending alternative fire death reset is cancelled, so a respawned source is not
            // reset later.
            _dyingFromAlternativeFire = false;
            _sourceVfx.SwitchOn();
            ///If the captured dark light was dying because of the alternative fire it is stopped.
            if (_resetAfterDeathCoroutine != null)
            {
                // Stopping does not null the handle, and that does no harm because stopping a
                // finished coroutine has no effect.
                StopCoroutine(_resetAfterDeathCoroutine);
            }
        }
        /// <summary>
        /// Kills the source with a vfx effect.
        /// </summary>
        public void KillSource()
        {
            // KillSource does not stop the reset coroutine, because the death path started that
            // coroutine and relies on it.
            _sourceCollider.enabled = false;
            _dyingFromAlternativeFire = true;
            _sourceVfx.KillSource();
        }     

        /// <summary>
        /// Disables the collider of the dark light source and stops the particle systems.
        /// </summary>
        public void DisableSource()
        {
            _sourceCollider.enabled = false;
            _dyingFromAlternativeFire = false;
            _sourceVfx.SwitchOff();

            ///If the captured dark light was dying because of the alternative fire it is stopped.
            if (_resetAfterDeathCoroutine != null)
            {
                StopCoroutine(_resetAfterDeathCoroutine);
            }
        }

        /// <summary>
        /// Checks if the spawn point is on camera.
        /// </summary>
        /// <returns>True if it is in the camera.</returns>
        private bool IsOnCamera()
        {
            Vector2 renderingRange = CameraManager.Instance.CameraMain.WorldToViewportPoint(transform.position);
            return renderingRange.x >= 0f && renderingRange.x <= 1f && renderingRange.y >= 0f && renderingRange.y <= 1f;
        }

        protected override void OnDestroy()
        {
            // Coroutines are stopped first so a pending spawn cannot run after the give-back.
            StopAllCoroutines();
            GiveBackDarkLight();
            this.MMEventStopListening<GameEvents.UnloadScene>();
        }
    }
}
