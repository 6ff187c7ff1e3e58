using MoreMountains.Tools;
using System.Collections;
using UnityEngine;

namespace SelveRa.EvbeLia
{
    /// <summary>
    /// Class that manages the spawn of dark light agents in the game.
    /// </summary>
    public class DarkLightSpawner : ObjectSpawner, MMEventListener<GameEvents.CharacterDeathEvent>, MMEventListener<GameEvents.SaveGame>, MMEventListener<GameEvents.LoadGame>, MMEventListener<GameEvents.UnloadScene>, MMEventListener<GameEvents.AlternativeFireExplosion>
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
        /// Movement algorithm speed (number of nodes traveled by second).
        /// </summary>        
        [HideInInspector]
        [SerializeField]
        private float _speedAgent = 1f;

        /// <summary>
        /// Sinusoidal speed spread.
        /// </summary>
        [HideInInspector]
        [SerializeField]
        private float _sinusoidalSpeedSpread = 0.5f;

        /// <summary>
        /// The sinusoidal speed cycle time.
        /// </summary>
        [HideInInspector]
        [SerializeField]
        private float _sinusoidalSpeedCycleTime = 3f;

        /// <summary>
        /// Traversable graph name.
        /// </summary>
        [HideInInspector]        
        [SerializeField]
        private string _traversableGraphName = "TraversableWalkable";

        /// <summary>
        /// The list of abandoned nodes.
        /// </summary>
        private System.Collections.Generic.List<DarkLightNode> _abandonedNodes;

        /// <summary>
        /// The visual effects for the source.
        /// </summary>
        [Space]
        [SerializeField]
        private DarkLightSourceVisualEffects _sourceVfx;

        /// <summary>
        /// Indicates if the position of the agent is illuminated (if it is not spawn point can't be used).
        /// </summary>
        private bool _illuminated;

        /// <summary>
        /// Delay to call the spawn function (needed to wait until graph scan is finish).
        /// </summary>
        private Coroutine _spawnWithDelayCoroutine;

        /// <summary>
        /// The current dark light agent.
        /// </summary>
        private DarkLightAgent _currentAgent;

        /// <summary>
        /// The speed of the agent.
        /// </summary>
        public float SpeedAgent
        {
            get
            {
                return _speedAgent;
            }
            set
            {
                if (value > 0)
                {
                    _speedAgent = value;
                }
            }
        }

        /// <summary>
        /// Sinusoidal speed spread property.
        /// </summary>
        public float SinusoidalSpeedSpread { get { return _sinusoidalSpeedSpread; } }

        /// <summary>
        /// The cycle time that the sinusoidal speed takes to traverse spread.
        /// </summary>
        public float SinusoidalSpeedCycleTime { get { return _sinusoidalSpeedCycleTime; } }

        /// <summary>
        /// Waiting time until end of frame.
        /// </summary>
        private WaitForEndOfFrame _waitForEndOfFrame = new WaitForEndOfFrame();
        /// <summary>
        /// Runs after base.Start, which may already have spawned; the abandoned node list is
        /// created here, so DismissAbandonedNodes before this point would hit a null list.
        /// </summary>
        protected override void Start()
        {
            base.Start();

            _abandonedNodes = new System.Collections.Generic.List<DarkLightNode>();
            ///If the spawner spawns on start, the source is enabled so that its cuttable.
            if (_spawnOnStart)
            {
                EnableSource();
            }
        }

        /// <summary>
        /// Helper function that waits until the AStarPath graph is no longer scanning and then spawns the enemy.
        /// </summary>
        /// <returns></returns>
        public IEnumerator SpawnWhenFinishGraphScans()
        {
            // Starts true so that a callback that never answers keeps the loop waiting instead of
            // counting frames as idle.
            bool isScanning = true;
            int numberFrame = 0;

            // Two end-of-frame waits come before the first query, so a scan started in the same
            // frame as this coroutine has time to report itself.
            yield return _waitForEndOfFrame;
            yield return _waitForEndOfFrame;
            // Spawning needs three consecutive end-of-frame checks with no scan; any frame that
            // reports scanning resets the count to zero, so a scan that restarts delays the spawn
            // again.
            while (numberFrame < 3)
            {
                // The answer comes back through the callback, which overwrites isScanning; with no
                // listener the value keeps its last state.
                GameEvents.AstarIsScanning.Trigger((value) => isScanning = value);
                if (!isScanning)
                {
                    numberFrame++;
                }
                else if (numberFrame != 0)
                {
                    numberFrame = 0;
                }
                yield return _waitForEndOfFrame;
            }

            SpawnObject();
            // Cleared after spawning so IsSpawned then depends on _spawned alone and later stop
            // calls do not act on a finished coroutine.
            _spawnWithDelayCoroutine = null;
            yield break;
        }

        /// <summary>
        /// Spawns the DarkLightAgent enemy using the pooler and initialize it.
        /// </summary>
        /// <returns> Returns the spawned dark light agent instance.</returns>
        public override GameObject SpawnObject()
        {
            // The pooled agent is parented to the spawner and placed on its position before
            // Initialization, so setup sees the spawn point position.
            GameObject instance = LevelManager.Instance.RequestObject(PooledTypes.Types.DarkLightAgent, transform, true);
            instance.transform.position = transform.position;
            _currentObjectInstance = instance;
            _currentAgent = instance.GetComponent<DarkLightAgent>();

            _currentAgent.Initialization(spawner: this, _traversableGraphName, _speedAgent, _sinusoidalSpeedSpread, _sinusoidalSpeedCycleTime, _darkLightPath, _invincible);
            //It is actived once the initialization phase is finish.
            _currentAgent.Active = _activeFromStart;

            _spawned = true;
            // The source is enabled on every spawn, even when the source was disabled before.
            EnableSource();
            return _currentObjectInstance;
        }

        /// <summary>
        /// Requests a dark light node for the agent to move on.
        /// </summary>
        /// <param name="parent">The node's parent.</param>
        /// <param name="position">Its position.</param>
        /// <returns>The dark light node instance.</returns>
        public DarkLightNode RequestDarkLightNode(Transform parent, Vector3 position)
        {
            GameObject instance = LevelManager.Instance.RequestObject(PooledTypes.Types.DarkLightNode, parent, false);
            instance.transform.position = position;
            instance.SetActive(true);
            return instance.GetComponent<DarkLightNode>();
        }

        /// <summary>
        /// Gives the dark light node back to the pooler.
        /// </summary>
        /// <param name="node">The dark light node instance.</param>
        public void GiveBackDarkLightNode(DarkLightNode node)
        {
            LevelManager.Instance.GiveBackObject(PooledTypes.Types.DarkLightNode, node.gameObject);
        }

        /// <summary>
        /// Resets the dark light agent and gives it back to the pooler.
        /// </summary>
        /// <param name="respawn">Is it respawned after resetting?</param>
        public void ResetDarkLightAgent(bool respawn = false)
        {
            _currentAgent.ResetDarkLight();
            LevelManager.Instance.GiveBackObject(PooledTypes.Types.DarkLightAgent, _currentObjectInstance);
            DismissAbandonedNodes();
            _spawned = false;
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
                _spawnWithDelayCoroutine = StartCoroutine(SpawnWhenFinishGraphScans());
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

            // The Equals(null) test catches a Unity object that has been destroyed but whose C#
            // reference is still held, which the != null test alone lets through.
            if (_spawned && _currentAgent != null && !_currentAgent.Equals(null))
            {
                _currentObjectInstance.GetComponent<DarkLightAgent>().ResetDarkLight();
                LevelManager.Instance.GiveBackObject(PooledTypes.Types.DarkLightAgent, _currentObjectInstance);
                _spawned = false;
            }
        }

        /// <summary>
        /// Plays Particle System on source cut.
        /// </summary>
        public void PlayEffectsOnCut()
        {
            _sourceVfx.PlayEffectOnCut();
        }

        /// <summary>
        /// Checks if the spawn point spawned.
        /// </summary>
        /// <returns>True if it spawned.</returns>
        public bool IsSpawned()
        {
            // A pending spawn also counts as spawned, so callers do not start a second spawn while
            // the scan wait is running.
            return _spawned || _spawnWithDelayCoroutine != null;
        }

        /// <summary>
        /// Checks if the source is enabled.
        /// </summary>
        /// <returns>True if it is enabled</returns>
        public bool IsSourceActive()
        {
            // Reports whether the effects object is active and enabled in the hierarchy, not
            // whether the collider is enabled.
            return _sourceVfx.isActiveAndEnabled;
        }

        /// <summary>
        /// Adds a node to the list of abandoned nodes.
        /// </summary>
        /// <param name="node"></param>
        public void AddAbandonedNode(DarkLightNode node)
        {
            ///If the list of abandoned nodes has not been initiated.
            if (_abandonedNodes == null)
            {
                _abandonedNodes = new System.Collections.Generic.List<DarkLightNode>();
            }
            _abandonedNodes.Add(node);
        }

        /// <summary>
        /// Removes a node from the list of abandoned nodes.
        /// </summary>
        /// <param name="node">The node to be removed.</param>
        public void RemoveAbandonedNode(DarkLightNode node)
        {
            if (_abandonedNodes == null)
            {
                return;
            }

            _abandonedNodes.Remove(node);
        }

        public override void OnEnable()
        {
            this.MMEventStartListening<GameEvents.CharacterDeathEvent>();
            this.MMEventStartListening<GameEvents.SaveGame>();
            this.MMEventStartListening<GameEvents.LoadGame>();
            this.MMEventStartListening<GameEvents.UnloadScene>();
            this.MMEventStartListening<GameEvents.AlternativeFireExplosion>();
        }

        public override void OnDisable()
        {
            this.MMEventStopListening<GameEvents.CharacterDeathEvent>();
            this.MMEventStopListening<GameEvents.SaveGame>();
            this.MMEventStopListening<GameEvents.LoadGame>();
            this.MMEventStopListening<GameEvents.UnloadScene>();
            this.MMEventStopListening<GameEvents.AlternativeFireExplosion>();

        }

        /// <summary>
        /// Manages the darklight agent death event.
        /// If it is flagged the spawn point will spawn a new agent when it is not illuminated.
        /// </summary>
        /// <param name="eventType">It contatins the type of character that is dying with the dying character id.</param>
        public void OnMMEvent(GameEvents.CharacterDeathEvent eventType)
        {
            // Only reacts to the death of this spawner's own agent; deaths of other characters are
            // matched against its ID and ignored.
            if (_spawned && eventType.CharacterUUID.Equals(_currentObjectInstance.GetComponent<DarkLightAgent>().DarkAgentID))
            {
                // The order matters: the agent is reset and returned to the pool first, then its
                // nodes are dismissed, and only then can a respawn start, so the new spawn never
                // finds the old agent's state.
                _currentObjectInstance.GetComponent<DarkLightAgent>().ResetDarkLight();
                LevelManager.Instance.GiveBackObject(PooledTypes.Types.DarkLightAgent, _currentObjectInstance);
                DismissAbandonedNodes();
                _spawned = false;
                ///If the dark light was waiting for the scan to finish and spawn, the coroutine is stopped.
                if (_spawnWithDelayCoroutine != null)
                {
                    StopCoroutine(_spawnWithDelayCoroutine);
                    _spawnWithDelayCoroutine = null;
                }

                /// Spawns the darklight again (if it is flagged), If it is not spawned and the source is enabled, it will be spawned when the cut is finished.
                if (_respawnOnDeath && !_illuminated)
                {
                    EnableSource();
                    _spawnWithDelayCoroutine = StartCoroutine(SpawnWhenFinishGraphScans());
                }
                else
                {
                    // When the point is lit or respawn is off, the source is turned off so it
                    // cannot be cut.
                    DisableSource();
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

            // Removing the key first turns Add into an overwrite; Remove on a missing key only
            // returns false, and Add alone would throw on a repeated save.
            eventType.GameSave.EnemySpawnersDictionary.Remove(SpawnerUUID);

            // A spawn still waiting on the scan counts as spawned.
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

            ///If the dark light was waiting for the scan to finish and spawn, the coroutine is stopped.
            if (_spawnWithDelayCoroutine != null)
            {
                StopCoroutine(_spawnWithDelayCoroutine);
                _spawnWithDelayCoroutine = null;
            }
            //It will check if the spawner has been spawned from the save game and it was flagged.
            bool spawnerSpawned;
            // A missing key keeps the current _spawnOnStart, so spawners absent from the save
            // behave as set in the scene.
            if (eventType.GameSave.EnemySpawnersDictionary.TryGetValue(SpawnerUUID, out spawnerSpawned))
            {
                _spawnOnStart = spawnerSpawned;
            }
            // The existing agent is returned before the new spawn, otherwise two agents would
            // exist for one point.
            if (_spawned)
            {
                _currentObjectInstance.GetComponent<DarkLightAgent>().ResetDarkLight();
                LevelManager.Instance.GiveBackObject(PooledTypes.Types.DarkLightAgent, _currentObjectInstance);
                DismissAbandonedNodes();
                _spawned = false;
            }

            // A lit point does not spawn even when the save says it spawned.
            if (_spawnOnStart && !_illuminated)
            {
                EnableSource();
                _spawnWithDelayCoroutine = StartCoroutine(SpawnWhenFinishGraphScans());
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

            // Any pending spawn is stopped before the base class applies the settings, so a spawn
            // queued under the old settings cannot finish afterwards.
            base.OnMMEvent(eventType);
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
            if (eventType.PathScene == "" || eventType.PathScene.Equals(gameObject.scene.path))
            {
                ///If the dark light was waiting for the scan to finish and spawn, the coroutine is stopped.
                if (_spawnWithDelayCoroutine != null)
                {
                    StopCoroutine(_spawnWithDelayCoroutine);
                    _spawnWithDelayCoroutine = null;
                }
                // Equals(null) filters out an agent destroyed together with the scene.
                if (_spawned && _currentAgent != null && !_currentAgent.Equals(null))
                {
                    _currentAgent.ResetDarkLight();
                    LevelManager.Instance.GiveBackObject(PooledTypes.Types.DarkLightAgent, _currentAgent.gameObject);
                    DismissAbandonedNodes();
                    _currentAgent = null;
                    _spawned = false;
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
                //The source dies with a stellar burst vfx.
                _sourceVfx.KillSource();
            }
        }

        protected override void OnDrawGizmos()
        {
            Gizmos.DrawIcon(transform.position, "darklightIcon.tiff", false);
        }

        private void OnCollisionEnter2D(Collision2D other)
        {
            // True when the layer's bit is already set in the mask. For example, layer 8 gives bit
            // 256, and OR-ing 256 into the mask leaves it unchanged only if bit 8 was set.
            if (_lightZoneMask == (_lightZoneMask | (1 << other.gameObject.layer)))
            {
                _illuminated = true;
            }
        }

        /// <summary>
        /// Leaving any single light-zone collider clears the flag, even if other light zones still
        /// overlap.
        /// </summary>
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
            _sourceVfx.PlaySourceEffects();
        }

        /// <summary>
        /// Disables the collider of the dark light source and stops the particle systems.
        /// </summary>
        public void DisableSource()
        {
            _sourceCollider.enabled = false;
            _sourceVfx.StopSourceEffects();
        }

        /// <summary>
        /// Checks if the spawn point is on camera.
        /// </summary>
        /// <returns>True if it is in the camera.</returns>
        private bool IsOnCamera()
        {
            // Viewport coordinates run from 0 to 1 across the screen; the z depth is dropped, so a
            // point behind the camera can still pass.
            Vector2 renderingRange = CameraManager.Instance.CameraMain.WorldToViewportPoint(transform.position);
            return renderingRange.x >= 0f && renderingRange.x <= 1f && renderingRange.y >= 0f && renderingRange.y <= 1f;
        }

        /// <summary>
        /// Dismiss the remaining nodes (if there aren't enought dissapeared nodes, the last ones will stay).
        /// </summary>
        private void DismissAbandonedNodes()
        {
            // Each KillChildren call must take index 0 out of the list through
            // RemoveAbandonedNode; if it does not, this loop never ends.
            while (_abandonedNodes.Count > 0)
            {
                _abandonedNodes[0].KillChildren(true);
            }
        }

        /// <summary>
        /// Empty on purpose so that base OnDestroy does not run.
        /// </summary>
        protected override void OnDestroy()
        {
        }
    }
}
