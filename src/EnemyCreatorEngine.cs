/*
 * Drives an enemy spawner that builds its enemy in timed stages before spawning it. A build runs
 * as one coroutine that steps the visual and sound components, spawns from the pool, then wakes
 * the character and its AI in order. The coroutine handle and _spawning together block a second
 * build. Death events return the instance to the pool and may start a new build, saves record
 * whether the creator is spawned or building, and loads cancel any build and flush pending pool
 * returns through the loading flag.
 */
using System.Collections;

using UnityEngine;

using MoreMountains.Tools;

namespace SelveRa.EvbeLia
{
    /// <summary>
    /// Create enemies on demand depending of spawner.
    /// </summary>
    [RequireComponent(typeof(EnemyCreatorVisualEffects))]
    public class EnemyCreatorEngine : EnemySpawner
    {
        #region Serialized Fields
        [SerializeField]
        private float _prepareBuildTime = 0.5f;
        [SerializeField]
        private float _buildTime = 5;
        [SerializeField]
        private float _spawnEffectDelay = 0.3f;
        #endregion
        #region Non-Serialized Fields
        /// <summary>
        /// Set by a load so that pending PoolBackCoroutine loops return their objects at once; a
        /// death event clears it.
        /// </summary>
        private bool loading;
        private EnemyCreatorVisualEffects _visualEffects;
        private EnemyCreatorSoundEffects _sfx;
        private Coroutine _buildAndSpawnCoroutine;
        /// <summary>
        /// True from a build's start until just after SpawnObject, and saved as spawned state, so a
        /// creator that is mid-build reloads as spawned.
        /// </summary>
        private bool _spawning;
        #endregion

        #region MonoBehaviour

        protected override void Awake()
        {
            base.Awake();
            _visualEffects = GetComponent<EnemyCreatorVisualEffects>();
            _sfx = GetComponent<EnemyCreatorSoundEffects>();
        }
        protected override void Start()
        {
            base.Start();
            loading = false;
            if (_spawnOnStart)
            {
                _visualEffects.ActivateSideLightsInstantly();
            }
            else
            {
                _visualEffects.DeactivateSideLightsInstantly();
            }
        }

        #endregion
        /// <summary>
        /// Start build and spawn a character.
        /// </summary>
        public void TryStartBuildAndSpawn()
        {
            // A build starts only if there is no live spawned instance and no build in progress;
            // otherwise the visual component shows an error instead.
            if ((_currentObjectInstance == null || !_currentObjectInstance.activeInHierarchy || !_spawned) &&
                (_buildAndSpawnCoroutine==null || !_spawning))
            {
                _spawning = true;
                if (_buildAndSpawnCoroutine != null)
                {
                    // Stops a handle left from a build that already passed SpawnObject, so only
                    // one build coroutine runs.
                    StopCoroutine(_buildAndSpawnCoroutine);
                }
                _buildAndSpawnCoroutine = StartCoroutine(BuildAndSpawnCoroutine());
            }
            else
            {
                _visualEffects.NotifyError();
            }
           
        }
        private IEnumerator BuildAndSpawnCoroutine()
        {
            _visualEffects.PreparePrinterActivation(_prepareBuildTime);
            // With the defaults, the enemy appears 0.5 + 5 + 0.3 = 5.8 seconds after the request.
            yield return new WaitForSeconds(_prepareBuildTime);
            _visualEffects.ActivatePrinter(_buildTime);
            _sfx.PlayMovingEvent();
            yield return new WaitForSeconds(_buildTime);
            _visualEffects.StartSpawnEffects();
            _visualEffects.DeactivatePrinter();
            _sfx.StopMovingEvent();
            _sfx.PlaySpawnEvent();
            yield return new WaitForSeconds(_spawnEffectDelay);
            SpawnObject();
            // Cleared right after spawning, before the handle is nulled at the end, so saves stop
            // counting the build from here.
            _spawning = false;
            _currentObjectInstance.GetComponent<AIBrain>().ResetAI();
            // Two end-of-frame waits come between the AI reset and PlayCharacter, and half a
            // second more passes before the AI plays.
            yield return _waitForTheEndOfFrame;
            yield return _waitForTheEndOfFrame;
            _currentObjectInstance.GetComponent<Character>().PlayCharacter();
            yield return new WaitForSeconds(0.5f);
            _currentObjectInstance.GetComponent<AIBrain>().PlayAI();
            _buildAndSpawnCoroutine = null;
            yield return null;
        }

        #region MMEventListener Methods
        public override void OnMMEvent(GameEvents.CharacterDeathEvent eventType)
        {
            if (loading)
            {
                loading=false;
            }
            // Only the death of this creator's current instance counts, and clearing _spawned
            // keeps a repeated event for the same character from pooling it twice.
            if (_spawned && eventType.CharacterUUID.Equals(_currentObjectInstance.GetComponent<Character>().CharacterID))
            {
                _spawned = false;
                // The dead instance stays in the scene until _poolingBackTime has passed or a load
                // starts.
                StartCoroutine(PoolBackCoroutine(_currentObjectInstance, Time.time));
                if (_respawnOnDeath)
                {
                    TryStartBuildAndSpawn();
                }
                else
                {
                    _visualEffects.DeactivateSideLights();
                }
            }
        }
        public override void OnMMEvent(GameEvents.SaveGame eventType)
        {
            if (eventType.PathScene != "")
            {
                if (!eventType.PathScene.Equals(gameObject.scene.path)) { return; }
            }
            // Dictionary.Add throws on an existing key, so the old entry for this spawner is
            // removed first to overwrite it.
            eventType.GameSave.EnemySpawnersDictionary.Remove(SpawnerUUID);
            eventType.GameSave.EnemySpawnersDictionary.Add(SpawnerUUID, _spawned || _spawning);
        }
        public override void OnMMEvent(GameEvents.LoadGame eventType)
        {
            // The base handler runs before the scene filter, so it sees loads for every scene.
            base.OnMMEvent(eventType);

            if (eventType.PathScene != "")
            {
                if (!eventType.PathScene.Equals(gameObject.scene.path)) { return; }
            }

            // Makes any PoolBackCoroutine still waiting hand its object back on its next check.
            loading = true;
            if (_buildAndSpawnCoroutine != null)
            {
                _spawning = false;
                StopCoroutine(_buildAndSpawnCoroutine);
                _buildAndSpawnCoroutine = null;
                // Stopping the coroutine skips its own StopMovingEvent call, so the moving sound
                // is stopped here.
                _sfx.StopMovingEvent();
            }
            _visualEffects.ResetPrinter();
            // Side lights snap to the same state Start gives them, chosen by _spawnOnStart.
            if (!_spawnOnStart)
            {
                _visualEffects.DeactivateSideLightsInstantly();
            }
            else
            {
                _visualEffects.ActivateSideLightsInstantly();
            }
        }
        #endregion
        /// <summary>
        /// Back the spawned object to the pool after a while.
        /// </summary>
        private IEnumerator PoolBackCoroutine(GameObject objectInstance, float startTime)
        {
            // Checked at each end of frame; with _poolingBackTime 3 and a death at time 10, the
            // object goes back at the first check from time 13 on, or sooner if a load sets
            // loading.
            while (Time.time - startTime < _poolingBackTime && !loading)
            {
                yield return _waitForTheEndOfFrame;
            }
            if (objectInstance.TryGetComponent<Character>(out Character character))
            {
                character.ResetCharacter(false);
                character.RemoveEquipment();
            }
            if (objectInstance.TryGetComponent<AIBrain>(out AIBrain brain))
            {
                brain.ResetAI();
                brain.ResetToPrefabValues();
            }
            // The object is handed back to the pool under _pooledType only after the Character and
            // AIBrain resets.
            LevelManager.Instance.GiveBackObject(_pooledType, objectInstance);
            yield return null;
        }
    }
}
