/*
 * Loads a configured list of scenes additively when a collider on a masked layer enters, skipping
 * scenes the scene manager already reports as loaded. The coroutine waits for the load callback
 * and then one more frame. It then optionally raises the load event for the newly loaded scenes
 * and clears the loading flag, so the trigger can fire again.
 */
using System.Collections;
using UnityEngine;

namespace SelveRa.EvbeLia
{
    public class LoadSceneTrigger : MonoBehaviour
    {
        [SerializeField][Tooltip("The list of scenes that will be loaded when the object is triggered.")] private System.Collections.Generic.List<string> _sceneList = new System.Collections.Generic.List<string>(); 
        [SerializeField][Tooltip("Indicates if it will be thrown the load event for the loaded scenes.")] private bool _launchLoadEvent = true;

        [SerializeField][Tooltip("The object layers that active this trigger.")] private LayerMask _collisionMask;


        private bool _loading;
        private bool _loaded;
        private void Start()
        {
            _loading = false;
            _loaded = false;
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            // A collider on layer 5 passes only if bit 32 is set in _collisionMask; _loading
            // blocks a second load while one is running.
            if (!_loading && (_collisionMask & (1 << other.gameObject.layer)) > 0)
            {
                _loading = true;
                StartCoroutine(LoadScenes());
            }
        }

        private IEnumerator LoadScenes()
        {
            // Only missing scenes are loaded and reported, so a repeat entry after everything is
            // loaded passes an empty list.
            System.Collections.Generic.List<string> notLoadedScenes = new System.Collections.Generic.List<string>();

            foreach(string tempPath in _sceneList)
            {
                if(!SceneLevelManager.Instance.SceneAlreadyLoaded(tempPath))
                {
                    notLoadedScenes.Add(tempPath);
                }
            }

            // LoadScenes reports false through the callback before it starts, so the wait below
            // lasts until this load completes.
            SceneLevelManager.Instance.LoadScenes(notLoadedScenes, (bool result) => _loaded = result, UnityEngine.SceneManagement.LoadSceneMode.Additive, false);

            while (!_loaded)
            {
                yield return new WaitForEndOfFrame();
            }

            yield return new WaitForEndOfFrame();

            if(_launchLoadEvent)
            {
                SceneLevelManager.Instance.LaunchLoadEvent(notLoadedScenes);
            }

            _loading = false;
        }


        /// <summary>
        /// Draws the editor icon 1.2 units above the object.
        /// </summary>
        private void OnDrawGizmos()
        {
            Gizmos.DrawIcon(transform.position + Vector3.up * 1.2f, "LoadScene.tif", false);
        }
    }
}
