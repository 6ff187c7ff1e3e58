/*
 * Asks the scene manager to keep only a configured list of scenes when a living playable or
 * controlled character enters the trigger. It then raises visual activation and deactivation
 * events for other configured scenes. A loading flag blocks re-entry until the whole sequence
 * finishes, after which the trigger can fire again.
 */
using System.Collections;
using UnityEngine;


namespace SelveRa.EvbeLia
{
    public class KeepScenes : MonoBehaviour
    {
        /// <summary>
        /// These are scene names; the visual events convert each name to its scene path with
        /// SceneManager.GetSceneByName.
        /// </summary>
        [SerializeField][HideInInspector] private System.Collections.Generic.List<string> _sceneList = new System.Collections.Generic.List<string>();
        [SerializeField][HideInInspector] private System.Collections.Generic.List<bool> _sceneListCustom = new System.Collections.Generic.List<bool>();
        [SerializeField][HideInInspector] private System.Collections.Generic.List<string> _sceneToActivateVisuals = new System.Collections.Generic.List<string>();
        [SerializeField][HideInInspector] private System.Collections.Generic.List<bool> _sceneToActivateVisualsCustom = new System.Collections.Generic.List<bool>();
        [SerializeField][HideInInspector] private System.Collections.Generic.List<string> _sceneToDeactivateVisuals = new System.Collections.Generic.List<string>();
        [SerializeField][HideInInspector] private System.Collections.Generic.List<bool> _sceneToDeactivateVisualsCustom = new System.Collections.Generic.List<bool>();

        private bool _loading;
        private void Start()
        {
            _loading = false;
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            if(!_loading)
            { 
                if (other.gameObject.layer == GameLayersAndTags.L_PLAYABLE_CHARACTER || other.gameObject.layer == GameLayersAndTags.L_CONTROLLED_CHARACTER)
                {
                    Character character;

                    if(other.gameObject.TryGetComponent<Character>(out character))
                    {
                        // Dead characters don't start a scene change.
                        if(character.CharacterMode.CurrentState != CharacterStatus.CharacterModes.Dead)
                        {
                            _loading = true;
                            StartCoroutine(LoadScenes());
                        }
                    }
                }
            }
        }

        private IEnumerator LoadScenes()
        {
            bool finished = false;
            // The callback sets finished to whatever result is reported, and the loop below checks
            // it once per frame until it becomes true.
            SceneLevelManager.Instance.KeepOnlyScenes(_sceneList, (result) => finished = result, true, true);

            while(!finished)
            {
                yield return null;
            }

            // Visual events run only after the kept scenes are settled, and activations are raised
            // before deactivations.
            foreach (string scene in _sceneToActivateVisuals)
            {
                GameEvents.ActivateVisuals.Trigger(UnityEngine.SceneManagement.SceneManager.GetSceneByName(scene).path);
            }
            foreach (string scene in _sceneToDeactivateVisuals)
            {
                GameEvents.DeactivateVisuals.Trigger(UnityEngine.SceneManagement.SceneManager.GetSceneByName(scene).path);
            }

            // Clearing the flag lets the next entry run the whole sequence again.
            _loading = false;
        }

        /// <summary>
        /// Draws the editor icon 1.2 units below the object, whereas LoadSceneTrigger draws its
        /// icon 1.2 units above.
        /// </summary>
        private void OnDrawGizmos()
        {
            Gizmos.DrawIcon(transform.position - Vector3.up * 1.2f, "UnloadScene.tif", false);
        }
    }
}
