/*
 * Activates a visual container and all its descendants when the scene starts, spreading the work
 * across frames in preorder. A PreloadGame event with an empty PathScene finishes the activation
 * in a single frame. Nothing in this class deactivates objects.
 */
using System.Collections;
using System.Collections.Generic;
using MoreMountains.Tools;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace SelveRa.EvbeLia
{
    public class VisualsActivatorV2 : MonoBehaviour, MMEventListener<GameEvents.PreloadGame>
    {
        [SerializeField, Tooltip("The gameobject father of all graphic objects.")]
        private GameObject _visualsContainer;

        // This is the number of objects activated each frame
        [SerializeField, Tooltip("The number of objects activated each frame")]
        private int _objectsBunch = 1;

        private int _objectCount = 0;

        private void Start()
        {
            StartCoroutine(ActivateObjects());
        }

        private IEnumerator ActivateObjects()
        {
            _objectCount = 0;
            
            // The container is enabled first, so each child is active in the hierarchy as soon as
            // it is switched on.
            _visualsContainer.SetActive(true);
            foreach(Transform t in _visualsContainer.transform)
            {
                yield return StartCoroutine(ActivateVisualsCoroutine(t));
            }
        }

        /// <summary>
        /// The check is greater-than and the counter resets to 0, so a frame passes after every
        /// _objectsBunch + 1 objects. With _objectsBunch 1, two objects turn on per frame.
        /// </summary>
        private IEnumerator ActivateVisualsCoroutine(Transform t)
        {
            t.gameObject.SetActive(true);
            _objectCount++;
            if (_objectCount > _objectsBunch)
            {
                _objectCount = 0;
                yield return null;
            }
            foreach(Transform t2 in t)
            {
                yield return StartCoroutine(ActivateVisualsCoroutine(t2));
            }
        }

        private void ActivateVisualsInstant(Transform t)
        {
            t.gameObject.SetActive(true);
            foreach (Transform t2 in t)
            {
                ActivateVisualsInstant(t2);
            }
        }

        private void OnEnable()
        {
            this.MMEventStartListening<GameEvents.PreloadGame>();
        }

        private void OnDisable()
        {
            this.MMEventStopListening<GameEvents.PreloadGame>();
        }

        public void OnMMEvent(GameEvents.PreloadGame eventType)
        {
            // Any non-empty PathScene is ignored. Otherwise the gradual coroutine is stopped and
            // the whole hierarchy is enabled at once.
            if (eventType.PathScene != "") { return; }
            StopAllCoroutines();

            _visualsContainer.SetActive(true);
            foreach (Transform t in _visualsContainer.transform)
            {
                ActivateVisualsInstant(t);
            }
        }
    }
}
