/*
 * Hides a list of vision scenes two or three seconds after start, then plays them one by one in
 * list order when something enters this object's 2D trigger. Each scene's object and optional
 * animator are switched on together, held for its duration, then switched off before the next one
 * begins. Each trigger entry starts its own playback coroutine, so playbacks can overlap.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

namespace SelveRa.EvbeLia
{
    public class LV5EGoliathVision : MonoBehaviour
    {
        #region INTERNAL STRUCT
        /// <summary>
        /// One step of the vision; Animator may be left empty and is then skipped, while
        /// SceneObject is used without a check.
        /// </summary>
        [System.Serializable]
        public struct Scene
        {
            public GameObject SceneObject;
            public Animator Animator;
            public float Duration;
        }
        #endregion

        #region EDITOR FIELDS
        [SerializeField] private List<Scene> _scenes = new List<Scene>();
        #endregion

        #region UNITY METHODS

        void Start()
        {
            StartCoroutine(StartWithDelay());
        }

        IEnumerator StartWithDelay()
        {
            // The integer overload excludes its max, so the wait is 2 or 3 whole seconds.
            yield return new WaitForSeconds(Random.Range(2, 4));

            foreach (var scene in _scenes)
            {
                scene.SceneObject.SetActive(false);
                if (scene.Animator != null)
                {
                    scene.Animator.enabled = false;
                }
            }
        }

        private void OnTriggerEnter2D(Collider2D collision)
        {
            StartCoroutine(PlayGoliathDeaths());
        }

        IEnumerator PlayGoliathDeaths()
        {
            foreach (var scene in _scenes)
            {
                scene.SceneObject.SetActive(true);
                if (scene.Animator != null)
                {
                    scene.Animator.enabled = true;
                }
                yield return new WaitForSeconds(scene.Duration);
                scene.SceneObject.SetActive(false);
                if (scene.Animator != null)
                {
                    scene.Animator.enabled = false;
                }
            }
            yield return null;
        }

        #endregion
    }
}
