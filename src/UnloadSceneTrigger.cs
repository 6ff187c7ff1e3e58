/*
 * Unloads a set list of scenes when a body on a matching layer enters this 2D trigger. The enter
 * callback starts a coroutine guarded by _unloading. The coroutine keeps only the scenes
 * SceneLevelManager reports as loaded, optionally fires their save event, then fires the unload
 * event, requests the unload and waits for the callback to set _unloaded.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace SelveRa.EvbeLia
{
    public class UnloadSceneTrigger : MonoBehaviour
    {
        [SerializeField, Tooltip("The list of scenes that will be unloaded when this object will be triggered.")] 
        private List<string> _sceneList = new List<string>();
        [SerializeField, Tooltip("The object layers that active this trigger.")] 
        private LayerMask _collisionMask;
        [SerializeField, Tooltip("Indicates if it will be thrown the save event for the loaded scenes.")] 
        private bool _launchSaveEvent = true;
        
        /// <summary>
        /// _unloading blocks new triggers while a coroutine runs; _unloaded holds the result passed
        /// to the unload callback.
        /// </summary>
        private bool _unloading;
        private bool _unloaded;

        private void Start()
        {
            _unloading = false;
            _unloaded = false;
        }
        
        private void OnTriggerEnter2D(Collider2D other)
        {
            if (!_unloading)
            {
                // Because << binds tighter than |, the layer bit is OR-ed into the mask and must
                // leave it unchanged: layer 8 against a mask of 256 passes.
                if (_collisionMask.value == (_collisionMask.value | 1 << other.gameObject.layer))
                {
                    _unloading = true;
                    StartCoroutine(UnloadScenes());
                }
            }
        }


        private IEnumerator UnloadScenes()
        {
            // Only the scenes loaded in game
            var scenesToUnload = new List<string>();
            
            foreach (var scene in _sceneList)
            {
                if (SceneLevelManager.Instance.SceneAlreadyLoaded(scene))
                {
                    scenesToUnload.Add(scene);
                }
            }

            // First at all I need to call the save event from the scenes to be unloaded
            if (_launchSaveEvent)
            {
                // Saving runs before the unload event and the unload, while the scenes are still
                // loaded.
                SceneLevelManager.Instance.LaunchSaveEvent(scenesToUnload);
            }

            SceneLevelManager.Instance.LaunchUnloadEvent(scenesToUnload);

            // Unload game additive scenes
            SceneLevelManager.Instance.UnloadScenes(scenesToUnload, (result) => _unloaded = result, UnloadSceneOptions.UnloadAllEmbeddedSceneObjects, true);

            // Polls once per frame until the callback passes true; a false result keeps the loop
            // waiting.
            while(!_unloaded)
            {
                yield return new WaitForEndOfFrame();
            }

            yield return new WaitForEndOfFrame();
            _unloading = false;
        }


        private void OnDrawGizmos()
        {
            // The icon sits 1.2 units below the object, so it does not cover other icons drawn at
            // the object's position.
            Gizmos.DrawIcon(transform.position - Vector3.up * 1.2f, "UnloadScene.tif", false);
        }
    }
}
