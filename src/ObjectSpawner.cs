/*
 * Places one pooled object at the spawner's position and keeps track of it, so it can be handed
 * back to the LevelManager pool when it is replaced, when its scene unloads or when the spawner is
 * destroyed. Instances come from LevelManager.Instance.RequestObject, and Spawned and
 * CurrentSpawnedObject report the current one. A spawn happens in Start, on an
 * ActivateSpawnersFromSettings event, or through an outside call. The ActivateSpawnersFromSettings
 * event hands back the old instance before spawning a fresh one. An empty scene path in either
 * event applies it to every spawner.
 */
using MoreMountains.Tools;
using System;
using DG.Tweening;
using UnityEngine;

namespace SelveRa.EvbeLia
{
    [RequireComponent(typeof(UUID))]
    public class ObjectSpawner : MonoBehaviour, MMEventListener<GameEvents.ActivateSpawnersFromSettings>, MMEventListener<GameEvents.UnloadScene>
    {
        #region Variables

        #region Public

        /// <summary>
        /// Read from the required UUID component in Awake, so it is only set from Awake onward.
        /// </summary>
        public string SpawnerUUID { get; protected set; }
        public bool Spawned => _spawned;

        public GameObject CurrentSpawnedObject => _currentObjectInstance;

        /// <summary>
        /// SpawnObject adds this to the spawner's position; SpawnObjectOnPosition ignores it.
        /// </summary>
        public Vector3 _spawnOffset = Vector3.zero;

        #endregion

        #region Protected

        [SerializeField] protected PooledTypes.Types _pooledType;

        /// <summary>
        /// When false, Start and ActivateSpawnersFromSettings never spawn, and only an outside call
        /// to SpawnObject or SpawnObjectOnPosition does.
        /// </summary>
        [SerializeField] protected bool _spawnOnStart = true;

        #endregion

        #region Private

        protected bool _spawned = false;

        protected GameObject _currentObjectInstance;

        #endregion

        #endregion

        #region Main Methods

        protected virtual void Awake()
        {
            SpawnerUUID = GetComponent<UUID>().ID;
        }

        protected virtual void Start()
        {
            // The _spawned check skips this spawn when another path has already produced an
            // instance before Start ran.
            if (_spawnOnStart && !_spawned)
                SpawnObject();
            // UnloadScene listening is tied to Start and OnDestroy rather than to OnEnable and
            // OnDisable, so a disabled spawner still gives back its instance when its scene
            // unloads.
            EventRegister.MMEventStartListening<GameEvents.UnloadScene>(this);
        }

        public virtual GameObject SpawnObject()
        {
            _currentObjectInstance = RequestObjectInstance();
            _currentObjectInstance.transform.position = transform.position + _spawnOffset;
            _currentObjectInstance.SetActive(true);
            _spawned = true;
            return _currentObjectInstance;
        }

        public virtual void SpawnObjectOnPosition(Vector3 position)
        {
            _currentObjectInstance = RequestObjectInstance();
            _currentObjectInstance.transform.position = position;
            _currentObjectInstance.SetActive(true);
            _spawned = true;
        }

        protected virtual GameObject RequestObjectInstance()
        {
            return LevelManager.Instance.RequestObject(_pooledType, transform, false);
        }

        protected virtual void OnDrawGizmos()
        {
            Gizmos.DrawIcon(transform.position, "poolIcon.tiff");
        }

        protected virtual void OnDestroy()
        {
            // The instance or the LevelManager may already be destroyed during teardown, and
            // Equals(null) is also true for destroyed Unity objects, so the instance goes back to
            // the pool only when both still exist.
            if (_currentObjectInstance != null && !_currentObjectInstance.Equals(null) && LevelManager.Instance != null && !LevelManager.Instance.Equals(null))
                LevelManager.Instance.GiveBackObject(_pooledType, _currentObjectInstance);
            EventRegister.MMEventStopListening<GameEvents.UnloadScene>(this);
        }

        public virtual void OnEnable()
        {
            EventRegister.MMEventStartListening<GameEvents.ActivateSpawnersFromSettings>(this);
        }

        public virtual void OnDisable()
        {
            EventRegister.MMEventStopListening<GameEvents.ActivateSpawnersFromSettings>(this);
        }

        public virtual void OnMMEvent(GameEvents.ActivateSpawnersFromSettings eventType)
        {
            // An empty PathScene targets every spawner, and any other value targets only spawners
            // whose scene path matches.
            if (eventType.PathScene != "")
            {
                if (!eventType.PathScene.Equals(gameObject.scene.path))
                    return;
            }

            // The old instance goes back to the pool first, so re-activating never keeps two
            // objects out for one spawner.
            if (_spawned)
            {
                LevelManager.Instance.GiveBackObject(_pooledType, _currentObjectInstance);
                _currentObjectInstance = null;
                _spawned = false;
            }

            if (_spawnOnStart)
                SpawnObject();
        }

        public virtual void OnMMEvent(GameEvents.UnloadScene eventType)
        {
            // Clears the spawned state even when the instance was already destroyed, so a later
            // Start or activation can spawn again.
            if (eventType.PathScene.Equals("") || eventType.PathScene.Equals(gameObject.scene.path))
            {
                if (_currentObjectInstance != null && !_currentObjectInstance.Equals(null))
                    LevelManager.Instance.GiveBackObject(_pooledType, _currentObjectInstance);
                _currentObjectInstance = null;
                _spawned = false;
            }
        }
        #endregion
    }
}
