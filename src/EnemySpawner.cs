using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MoreMountains.Tools;

namespace SelveRa.EvbeLia
{
    /// <summary>
    /// Spawner for Enemies, can set off respawning them when they die out.
    /// </summary>
    public class EnemySpawner : ObjectSpawner, MMEventListener<GameEvents.CharacterDeathEvent>,
        MMEventListener<GameEvents.SaveGame>, MMEventListener<GameEvents.LoadGame>
    {
        /// <summary>
        /// When true, PoolAndRespawnCoroutine spawns a new instance right after the dead one goes
        /// back to the pool.
        /// </summary>
        [SerializeField] protected bool _respawnOnDeath;
        /// <summary>
        /// Seconds between the current instance's death event and its return to the pool.
        /// </summary>
        [SerializeField] protected float _poolingBackTime = 1f;

        [SerializeField] protected bool _activeFromStart;

        /// <summary>
        /// Kept so a load can stop a pending pool-and-respawn. Otherwise that coroutine would later
        /// give back an instance the load has already returned.
        /// </summary>
        private Coroutine _poolBackCoroutine;
        /// <summary>
        /// Cached once and reused for every end-of-frame yield in the respawn coroutine.
        /// </summary>
        protected WaitForEndOfFrame _waitForTheEndOfFrame = new WaitForEndOfFrame();

        public override GameObject SpawnObject()
        {
            //Spawn the instance from the pool
            base.SpawnObject();

            if (_currentObjectInstance.GetComponent<Character>().GetCharacterType() == CharacterStatus.CharacterTypes.Drone)
            {
                // Only drones are moved onto the spawner here. Other character types keep the
                // position they had after the base spawn.
                _currentObjectInstance.transform.position = this.transform.position;
            }

            _currentObjectInstance.GetComponent<AIBrain>().ActiveFromStart = _activeFromStart;

            if (_currentObjectInstance.TryGetComponent<Character>(out Character character))
            {
                // ContainsEnemy in EnemyZone matches a spawned character to this spawner by this
                // ID.
                character.SetEnemySpawnerID(SpawnerUUID);

                character.SetOriginalParent(transform);

                //Make sure the prefab status is states.idle after resetting the character instance
                character.PlayCharacter();

                // The same flag was already copied to AIBrain.ActiveFromStart above, so the brain
                // and the character start in the same state.
                if (_activeFromStart)
                {
                    //Activate the character from start
                    character.SetActive();
                }
                else
                {
                    character.SetNotActive();
                }
            }

            return _currentObjectInstance;
        }

        #region MMEventListener

        /// <summary>
        /// Listening follows the enable state, so a disabled spawner ignores deaths, saves and
        /// loads.
        /// </summary>
        public override void OnEnable()
        {
            base.OnEnable();
            this.MMEventStartListening<GameEvents.CharacterDeathEvent>();
            this.MMEventStartListening<GameEvents.SaveGame>();
            this.MMEventStartListening<GameEvents.LoadGame>();
        }

        public override void OnDisable()
        {
            base.OnDisable();
            this.MMEventStopListening<GameEvents.CharacterDeathEvent>();
            this.MMEventStopListening<GameEvents.SaveGame>();
            this.MMEventStopListening<GameEvents.LoadGame>();
        }

        virtual public void OnMMEvent(GameEvents.CharacterDeathEvent eventType)
        {
            // Death events are raised for every character, so only the death of this spawner's
            // current instance starts the pooling.
            if (_spawned && eventType.CharacterUUID.Equals(_currentObjectInstance.GetComponent<Character>().CharacterID))
            {
                _poolBackCoroutine = StartCoroutine(PoolAndRespawnCoroutine());
            }
        }

        virtual public void OnMMEvent(GameEvents.SaveGame eventType)
        {
            // An empty PathScene means the event applies to every loaded scene. Otherwise only
            // spawners in the named scene react.
            if (!eventType.PathScene.Equals(""))
            {
                if (!eventType.PathScene.Equals(gameObject.scene.path))
                {
                    return;
                }
            }
            // Dictionary.Add throws on a duplicate key, so the old entry is removed first and
            // repeated saves overwrite it. The stored value says whether an instance was alive at
            // save time.
            eventType.GameSave.EnemySpawnersDictionary.Remove(SpawnerUUID);

            eventType.GameSave.EnemySpawnersDictionary.Add(SpawnerUUID, _spawned);
        }

        virtual public void OnMMEvent(GameEvents.LoadGame eventType)
        {
            if (!eventType.PathScene.Equals(""))
            {
                if (!eventType.PathScene.Equals(gameObject.scene.path))
                {
                    return;
                }
            }

            // The saved flag replaces _spawnOnStart, so a spawner whose enemy was gone at save
            // time stays empty after the load. With no entry, the serialized value is kept.
            if (eventType.GameSave.EnemySpawnersDictionary.TryGetValue(SpawnerUUID, out bool value))
            {
                _spawnOnStart = value;
            }

            // Any existing instance is returned before a new spawn, which keeps each spawner at
            // most one live instance.
            if (_spawned)
            {
                //I need to stop the pooling back coroutine of the character
                if (_poolBackCoroutine != null)
                {
                    StopCoroutine(_poolBackCoroutine);
                }
                GiveBackCurrentObjectInstance(instantly: false);
            }

            if (_spawnOnStart)
            {
                SpawnObject();
            }
        }

        /// <summary>
        /// Resets here are instant and done directly, and equipment is left on the instance.
        /// </summary>
        public override void OnMMEvent(GameEvents.ActivateSpawnersFromSettings eventType)
        {
            if (!eventType.PathScene.Equals(""))
            {
                if (!eventType.PathScene.Equals(gameObject.scene.path))
                {
                    return;
                }
            }

            if (_spawned)
            {
                _currentObjectInstance.GetComponent<Character>().ResetCharacter(Instantly: true);
                _currentObjectInstance.GetComponent<AIBrain>().ResetAI();
                _currentObjectInstance.GetComponent<AIBrain>().ResetToPrefabValues();

                LevelManager.Instance.GiveBackObject(_pooledType, _currentObjectInstance);
                _currentObjectInstance = null;

                _spawned = false;
            }

            if (_spawnOnStart)
            {
                SpawnObject();
            }
        }

        public override void OnMMEvent(GameEvents.UnloadScene eventType)
        {
            //If it's this level whose unloaded, or it's all the level to be unloaded
            if (eventType.PathScene.Equals("") || eventType.PathScene.Equals(gameObject.scene.path))
            {
                // The second check uses Unity's overloaded equality, under which a destroyed
                // GameObject equals null even though the C# reference is not null. Destroyed
                // instances are therefore skipped.
                if (_currentObjectInstance != null && !_currentObjectInstance.Equals(null))
                {
                    GiveBackCurrentObjectInstance(instantly: true);
                }
            }
        }
        #endregion

        #region Public Methods
        /* Method to give back the instantiated object to the pool, and call all the necessary resets on the Character and AIBrain*/
        public void GiveBackCurrentObjectInstance(bool instantly)
        {
            //If it's a character I have to set all to nonactive to avoid wrong references in other scripts. 
            if (_currentObjectInstance.TryGetComponent<Character>(out Character character))
            {
                // Requires a non-null current instance. Afterwards the spawner holds no instance
                // and _spawned is false, so later death events for the old character are ignored.
                character.ResetCharacter(instantly);
                character.RemoveEquipment();
            }
            if (_currentObjectInstance.TryGetComponent<AIBrain>(out AIBrain aiBrain))
            {
                aiBrain.ResetToPrefabValues();
                aiBrain.ResetAI();
            }

            // The reference is cleared right after the return, so this spawner never touches the
            // pooled object again.
            LevelManager.Instance.GiveBackObject(_pooledType, _currentObjectInstance);

            _currentObjectInstance = null;

            _spawned = false;
        }

        /* Method to get the game object after spawning it*/
        public GameObject GetCurrentObjectInstance()
        {
            return _currentObjectInstance;
        }
        #endregion

        #region Protected Methods
        protected override void OnDrawGizmos()
        {
            Gizmos.DrawIcon(this.transform.position, "enemyIcon.tiff", false);
        }

        /// <summary>
        /// Waits _poolingBackTime, pools the dead instance, and respawns only when _respawnOnDeath
        /// is set.
        /// </summary>
        private IEnumerator PoolAndRespawnCoroutine()
        {
            yield return new WaitForSeconds(_poolingBackTime);

            GiveBackCurrentObjectInstance(instantly: false);

            //If I have to respawn
            if (_respawnOnDeath)
            {
                SpawnObject();
                yield return _waitForTheEndOfFrame; //To avoid any eventual error. 

                // Two frame ends pass after the spawn, so PlayCharacter and PlayAI run on a later
                // frame than SpawnObject.
                yield return _waitForTheEndOfFrame;

                //Awake then the Character, after calling destroy on equipments, and the AIBrain so then the AIBrain can have all the useful components
                _currentObjectInstance.GetComponent<Character>().PlayCharacter();
                _currentObjectInstance.GetComponent<AIBrain>().PlayAI();
            }

            yield return null;
        }
        #endregion
    }

}
