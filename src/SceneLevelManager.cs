/*
 * Loads and unloads Unity scenes additively through coroutines and reports completion through
 * Action<bool> callbacks. Each public entry point first calls its callback with false and later
 * calls it with true, so callers poll a captured flag until it turns true. KeepOnlyScenes and
 * LoadLevel build on this: they save and announce scenes that are about to go, unload them, load
 * the missing ones, and then run the LevelManager setup for each new scene. The manager's own
 * scene is excluded from GetActiveScenes and is never unloaded, and scenes in _alwaysLoadedScenes
 * survive bulk unloads.
 */
using MoreMountains.Tools;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace SelveRa.EvbeLia
{
    public class SceneLevelManager : MonoBehaviour
    {
        #region Variables

        #region Object

        /// <summary>
        /// The first instance to run Awake claims this; any later one destroys its whole
        /// GameObject.
        /// </summary>
        public static SceneLevelManager Instance;

        #endregion

        #region Public

        public static string MASTER_SCENE = "MasterScene";

        /// <summary>
        /// True from a KeepOnlyScenes call until its coroutine finishes, which also covers the
        /// KeepOnlyScenes step inside LoadLevel.
        /// </summary>
        public bool WaitLoading { get; private set; }

        #endregion

        #region Private

        [Tooltip("The scenes loaded at the start of the game.")]
        [SerializeField]
        private List<string> initialLevelScenes;

        /// <summary>
        /// Only UnloadScenesAsync consults this list; the single-scene UnloadScene does not.
        /// </summary>
        [Tooltip("Scenes never to unload")]
        [SerializeField]
        private List<string> _alwaysLoadedScenes;

        private const float _TIMESPAN = 0.03f;

        /// <summary>
        /// One cached real-time wait of _TIMESPAN seconds is shared by every coroutine here, so
        /// polling is unaffected by Time.timeScale.
        /// </summary>
        private WaitForSecondsRealtime _waitForSecondsRealtime = new WaitForSecondsRealtime(_TIMESPAN);

        #endregion

        #endregion

        #region Main Methods

        private void Awake()
        {
            if (Instance == null)
                Instance = this;
            else
                Destroy(gameObject);
            WaitLoading = false;
        }

        private void Start()
        {
            bool sceneLoaded = false;
            // Initial scenes load additively one after another, since LoadScenes defaults to
            // parallel false.
            LoadScenes(initialLevelScenes, result => sceneLoaded = result, LoadSceneMode.Additive);
        }

        #endregion

        #region Custom Methods

        private IEnumerator LoadSceneAsync(string sceneName, LoadSceneMode loadSceneMode, Action<bool> finished)
        {
            AsyncOperation operation = SceneManager.LoadSceneAsync(sceneName, loadSceneMode);

            while (!operation.isDone)
            {
                yield return _waitForSecondsRealtime;
            }

            // The extra wait after isDone gives the scene a moment to run its startup before the
            // callback reports completion.
            yield return _waitForSecondsRealtime;
            finished(true);
            yield return null;

        }

        private IEnumerator LoadScenesAsync(List<string> scenesNames, LoadSceneMode loadSceneMode, bool parallel, Action<bool> finished)
        {
            List<AsyncOperation> operations = new List<AsyncOperation>();

            // LoadScenes never reaches this for an empty list, because it reports completion
            // directly in that case.
            if (scenesNames.Count == 0)
            {
                throw new UnityException("The list of scenes is empty.");
            }

            foreach (string scene in scenesNames)
            {
                AsyncOperation operation = SceneManager.LoadSceneAsync(scene, loadSceneMode);

                // In sequential mode each load finishes before the next one starts, so the later
                // polling loop is skipped.
                if (!parallel)
                {
                    while (!operation.isDone)
                    {
                        yield return _waitForSecondsRealtime;
                    }
                }
                operations.Add(operation);
            }

            // Starting at 1 forces at least one polling pass in parallel mode. For example, with
            // three loads where two are done, the count is 1 and polling goes on.
            int operationsRunning = parallel ? 1 : 0;

            while (operationsRunning > 0)
            {
                yield return _waitForSecondsRealtime;

                operationsRunning = 0;

                foreach (AsyncOperation operation in operations)
                {
                    if (!operation.isDone)
                        operationsRunning++;
                }
            }

            yield return _waitForSecondsRealtime;
            finished(true);
            yield return null;
        }

        private IEnumerator UnloadSceneAsync(string sceneName, UnloadSceneOptions unloadSceneOptions, Action<bool> finished)
        {
            // Asking to unload the manager's own scene skips the unload but still reports success.
            if (!sceneName.Equals(this.gameObject.scene.name))
            {
                AsyncOperation operation = SceneManager.UnloadSceneAsync(sceneName, unloadSceneOptions);

                while (!operation.isDone)
                {
                    yield return _waitForSecondsRealtime;
                }

                yield return _waitForSecondsRealtime;
            }

            finished(true);
            yield return null;
        }

        private IEnumerator UnloadScenesAsync(List<string> scenesNames, UnloadSceneOptions unloadSceneOptions, bool parallel, Action<bool> finished)
        {
            List<AsyncOperation> operations = new List<AsyncOperation>();

            foreach (string scene in scenesNames)
            {
                // The manager's scene and the always-loaded scenes are skipped silently, and an
                // empty or fully skipped list still finishes with true.
                if (scene.Equals(this.gameObject.scene.name) || _alwaysLoadedScenes.Contains(scene))
                    continue;

                AsyncOperation operation = SceneManager.UnloadSceneAsync(scene, unloadSceneOptions);

                if (!parallel)
                {
                    while (!operation.isDone)
                    {
                        yield return _waitForSecondsRealtime;
                    }
                }
                operations.Add(operation);
            }

            int operationsRunning = parallel ? 1 : 0;

            while (operationsRunning > 0)
            {
                yield return _waitForSecondsRealtime;

                operationsRunning = 0;

                foreach (AsyncOperation operation in operations)
                {
                    if (!operation.isDone)
                        operationsRunning++;
                }
            }

            yield return _waitForSecondsRealtime;
            finished(true);
            yield return null;
        }

        private IEnumerator KeepOnlyScenesAsync(List<string> scenesNames, Action<bool> finished, bool saveEvent, bool loadEvent)
        {
            List<string> scenesToUnload = new List<string>();
            List<string> scenesToLoad = new List<string>();

            bool unloaded = false, loaded = false;

            // GetActiveScenes leaves out the manager's scene, so it is never marked for unloading.
            foreach (string scene in GetActiveScenes())
            {
                if (!scenesNames.Contains(scene))
                    scenesToUnload.Add(scene);
            }

            // Saving and the UnloadScene event happen while the scenes are still loaded, because
            // both handlers look the scene up and act only on loaded scenes.
            if (saveEvent)
                LaunchSaveEvent(scenesToUnload);
            
            LaunchUnloadEvent(scenesToUnload);
            // The wait gives UnloadScene listeners, such as spawners handing objects back to
            // pools, time to react before the scenes go away.
            yield return _waitForSecondsRealtime;

            UnloadScenes(scenesToUnload, result => unloaded = result, UnloadSceneOptions.UnloadAllEmbeddedSceneObjects);

            while (!unloaded)
            {
                yield return _waitForSecondsRealtime;
            }

            foreach (string scene in scenesNames)
            {
                // The missing scenes are recomputed after the unload, so scenes that were kept
                // stay loaded and are not loaded twice.
                if (!GetActiveScenes().Contains(scene))
                    scenesToLoad.Add(scene);
            }

            LoadScenes(scenesToLoad, result => loaded = result);

            while (!loaded)
            {
                yield return _waitForSecondsRealtime;
            }

            // The load event runs after loading because LaunchLoadEvent skips scenes that are not
            // yet loaded.
            if (loadEvent)
                LaunchLoadEvent(scenesToLoad);

            finished(true);
            // WaitLoading is cleared only after the callback has already reported true.
            WaitLoading = false;
        }

        private IEnumerator LoadLevelAsync(List<string> levelScenes, Action<bool> finished, bool saveEvent, bool loadEvent, bool reloadScenes)
        {
            bool sceneLoaded = false, sceneUnloaded = false;

            List<string> loadedScenes = GetActiveScenes();

            // Waits until a LevelManager exists, since ResetPoolers and the load events depend on
            // it.
            while (LevelManager.Instance == null)
            {
                yield return _waitForSecondsRealtime;
            }

            if (reloadScenes)
            {
                LaunchUnloadEvent(loadedScenes);
                // The reload path unloads every active scene except the manager's and the
                // always-loaded ones, in parallel, and without saving them, then resets the
                // poolers before KeepOnlyScenes loads the level again.
                UnloadScenes(loadedScenes, result => sceneUnloaded = result, UnloadSceneOptions.UnloadAllEmbeddedSceneObjects, true);

                while (!sceneUnloaded)
                {
                    yield return _waitForSecondsRealtime;
                }

                LevelManager.Instance.ResetPoolers(true);
            }

            KeepOnlyScenes(levelScenes, result => sceneLoaded = result, saveEvent, loadEvent);

            while (!sceneLoaded)
            {
                yield return _waitForSecondsRealtime;
            }
            finished(true);
            yield return null;
        }

        #endregion

        #region Scenes Manager

        public void LoadScene(string sceneName, Action<bool> loaded, LoadSceneMode loadSceneMode = LoadSceneMode.Additive)
        {
            // This and the other entry points report false synchronously, so a caller's flag is
            // reset before the coroutine can set it to true.
            loaded(false);
            StartCoroutine(LoadSceneAsync(sceneName, loadSceneMode, result => loaded(result)));
        }

        public void LoadScenes(List<string> scenesNames, Action<bool> loaded, LoadSceneMode loadSceneMode = LoadSceneMode.Additive, bool parallel = false)
        {
            loaded(false);
            // An empty list completes immediately, with false and then true in the same call.
            if (scenesNames.Count > 0)
            {
                StartCoroutine(LoadScenesAsync(scenesNames, loadSceneMode, parallel, result => loaded(result)));
            }
            else
            {
                loaded(true);
            }
        }

        public void UnloadScene(string sceneName, Action<bool> unloaded, UnloadSceneOptions unloadSceneOptions = UnloadSceneOptions.UnloadAllEmbeddedSceneObjects)
        {
            unloaded(false);
            StartCoroutine(UnloadSceneAsync(sceneName, unloadSceneOptions, result => unloaded(result)));
        }

        /// <summary>
        /// Unlike LoadScenes, this defaults to parallel, starting every unload before it polls.
        /// </summary>
        public void UnloadScenes(List<string> scenesNames, Action<bool> unloaded, UnloadSceneOptions unloadSceneOptions = UnloadSceneOptions.UnloadAllEmbeddedSceneObjects, bool parallel = true)
        {
            unloaded(false);
            StartCoroutine(UnloadScenesAsync(scenesNames, unloadSceneOptions, parallel, result => unloaded(result)));
        }

        public void KeepOnlyScenes(List<string> scenesNames, Action<bool> finished, bool saveEvent = true, bool loadEvent = true)
        {
            WaitLoading = true;
            finished(false);
            StartCoroutine(KeepOnlyScenesAsync(scenesNames, result => finished(result), saveEvent, loadEvent));
        }

        public void LoadLevel(List<string> levelScenes, Action<bool> loaded, bool saveEvent = true, bool loadEvent = true, bool reloadScenes = false)
        {
            loaded(false);
            StartCoroutine(LoadLevelAsync(levelScenes, result => loaded(result), saveEvent, loadEvent, reloadScenes));
        }

        public void LoadLevelFromSaveFile(Action<bool> loaded, bool saveEvent = true, bool loadEvent = true)
        {
            // Without a save, the initial scenes load with a full reload; with one, the saved
            // scene list loads without reloading.
            if (GameManager.Instance.DynamicLevelSave == null)
                LoadLevel(initialLevelScenes, result => loaded(result), saveEvent, loadEvent, true);

            else
                LoadLevel(new List<string>(GameManager.Instance.DynamicLevelSave.activeScenesPaths), result => loaded(result), saveEvent, loadEvent);
        }

        public void LaunchLoadEvent(string sceneName)
        {
            Scene scene = SceneManager.GetSceneByName(sceneName);
            // GetSceneByName returns an invalid scene for names that are not loaded, so unknown or
            // already unloaded names are ignored here and in the other Launch methods.
            if (scene.IsValid() && scene.isLoaded)
            {
                StartCoroutine(LevelManager.Instance.SetupNewScene(scene.path));
            }
        }

        public void LaunchLoadEvent(List<string> scenesNames)
        {
            foreach (string sceneName in scenesNames)
            {
                LaunchLoadEvent(sceneName);
            }
        }

        public void LaunchSaveEvent(string sceneName)
        {
            Scene scene = SceneManager.GetSceneByName(sceneName);
            if (scene.IsValid() && scene.isLoaded)
            {
                // Saves under an empty first argument with the scene's path.
                GameManager.Instance.SaveGame("", scene.path);
            }
        }

        public void LaunchSaveEvent(List<string> scenesNames)
        {
            foreach (string sceneName in scenesNames)
            {
                LaunchSaveEvent(sceneName);
            }
        }

        public void LaunchUnloadEvent(string sceneName)
        {
            Scene scene = SceneManager.GetSceneByName(sceneName);
            if (scene.IsValid() && scene.isLoaded)
            {
                GameEvents.UnloadScene.Trigger(scene.path);
            }
        }

        public void LaunchUnloadEvent(List<string> scenesNames)
        {
            foreach (string sceneName in scenesNames)
            {
                LaunchUnloadEvent(sceneName);
            }
        }

        public bool SceneAlreadyLoaded(string sceneName)
        {
            Scene scene = SceneManager.GetSceneByName(sceneName);
            return scene.IsValid() && scene.isLoaded;
        }

        public List<string> GetActiveScenes()
        {
            var list = new List<string>();
            // Walks every scene the SceneManager knows and keeps only the valid, loaded ones other
            // than the manager's own scene.
            for (var i = 0; i < SceneManager.sceneCount; i++)
            {
                var current = SceneManager.GetSceneAt(i);
                if (current.IsValid() && current.isLoaded)
                {
                    
                    if (current.name != gameObject.scene.name)
                        list.Add(current.name);
                }
            }

            return list;

        }

        #endregion
    }
}
