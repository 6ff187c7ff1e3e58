/*
 * Turns a scene's visual hierarchy on gradually, nearest objects to the player first, and off
 * again gradually, in response to events that carry this object's scene path. Activation walks the
 * container's descendants one per frame, gathers exclusions and waits an initial frame delay. It
 * then builds VisualObject nodes linked to their parents, sorts them by 2D distance to the player
 * and activates them in bunches separated by frame gaps. Deactivation walks the container
 * depth-first, children before parents, and pauses in real time between bunches. Both paths share
 * _indexFrames and _indexObjects, and each handler stops all coroutines before starting its own.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MoreMountains.Tools;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace SelveRa.EvbeLia
{
    public class VisualsActivator : MonoBehaviour, MMEventListener<GameEvents.ActivateVisuals>, MMEventListener<GameEvents.DeactivateVisuals>
    {
        [SerializeField, Tooltip("The gameobject father of all graphic objects.")]
        private GameObject _visualsContainer;

        /// <summary>
        /// Objects kept out of activation; this list is used only when the game was not loaded from
        /// the main menu.
        /// </summary>
        [Space, SerializeField]
        private List<GameObject> _excludeObjects;

        [Space, SerializeField]
        private bool _activeOnStart;

        /// <summary>
        /// Set by ActiveInstantly; skips the initial delay and the bunch pauses of an activation.
        /// It is cleared when activation ends and when deactivation starts.
        /// </summary>
        private bool _instantly = false;

        [Space, SerializeField]
        private bool debugging;
        /// <summary>
        /// Guards both handlers, so a repeated activate or deactivate event for the current state
        /// is ignored.
        /// </summary>
        private bool _active;
        
        // This is the delay in frame from the start of the activation.
        [SerializeField, Tooltip("The delay in frame from the start of the activation.")]
        private int _initialFrameDelay = 5;
        // This is the frame between each banch of objects activated.
        [SerializeField, Tooltip("The frame between each banch of objects activated.")]
        private int _frameRate = 1;
        // This is the number of objects activated together
        [SerializeField, Tooltip("The number of objects activated together")]
        private int _objectsBunch = 1;
        
        /// <summary>
        /// Shared pacing counters: frames waited since the last bunch, and objects handled in the
        /// current bunch. Activation and deactivation both read and reset them.
        /// </summary>
        private int _indexFrames = 0;
        private int _indexObjects = 0;

        /// <summary>
        /// When true, an excluded object's descendants are skipped instead of the object itself.
        /// </summary>
        [SerializeField] private bool _alsoExcludeChildren = true;
        
        /// <summary>
        /// Tree node for one GameObject. Equality and hash use the GameObject, so each GameObject
        /// maps to one node, and ordering uses Distance, so List.Sort puts nearer objects first.
        /// </summary>
        public class VisualObject : IEquatable<VisualObject>, IComparable<VisualObject>
        {
            public GameObject VisualGameObject { get; private set; }
            public VisualObject VisualObjectParent { get; private set; }
            public List<VisualObject> VisualObjectChildrens { get; private set; }

            public float Distance { get; private set; }

            public VisualObject(GameObject vObj, float distance)
            {
                VisualGameObject = vObj;
                VisualObjectParent = null;
                VisualObjectChildrens = new List<VisualObject>();

                Distance = distance;
            }

            public override bool Equals(object other)
            {
                if (other == null || other.Equals(null)) { return false; }

                VisualObject y = other as VisualObject;
                if (y == null || y.Equals(null)) { return false; }

                return Equals(y);
            }

            public bool Equals(VisualObject other)
            {
                if (other == null || other.Equals(null)) { return false; }

                return VisualGameObject.Equals(other.VisualGameObject);
            }

            public override int GetHashCode()
            {
                return VisualGameObject.GetInstanceID();
            }

            /// <summary>
            /// A null other sorts before this node. Equal distances compare as 0, and List.Sort is
            /// unstable, so ties keep no guaranteed order.
            /// </summary>
            public int CompareTo(VisualObject other)
            {
                if(other == null || other.Equals(null))
                {
                    return 1;
                }
                else if (Distance > other.Distance)
                {
                    return 1;
                }
                else if (Distance < other.Distance)
                {
                    return -1;
                }
                return 0;
            }

            public void AddChildren(VisualObject children)
            {
                VisualObjectChildrens.Add(children);
            }

            public void SetParent(VisualObject parent)
            {
                VisualObjectParent = parent;
            }
        }

        /// <summary>
        /// Real-time seconds waited per pacing step during deactivation; the time scale does not
        /// affect it.
        /// </summary>
        private const float _TIMESPAN = 0.03f;
        /// <summary>
        /// With _activeOnStart set, activation runs without waiting for an event.
        /// </summary>
        private void Start()
        {
            _active = false;
            if (_activeOnStart)
            {
                _active = true;
                StartCoroutine(ActivateObjects());
            }
        }
        private void OnEnable()
        {
            this.MMEventStartListening<GameEvents.ActivateVisuals>();
            this.MMEventStartListening<GameEvents.DeactivateVisuals>();
        }
        
        private void OnDisable()
        {
            this.MMEventStopListening<GameEvents.ActivateVisuals>();
            this.MMEventStopListening<GameEvents.DeactivateVisuals>();
        }

        /// <summary>
        /// Acts only for events whose PathScene equals this object's scene path, and only while
        /// inactive. Stopping all coroutines cancels any deactivation still in progress.
        /// </summary>
        public void OnMMEvent(GameEvents.ActivateVisuals eventType)
        {
            if (eventType.PathScene.Equals(gameObject.scene.path) && !_active)
            {
                _active = true;
                StopAllCoroutines();
                StartCoroutine(ActivateObjects());
                Debug.Log("Start visuals activation for scene: " + gameObject.scene.name);
            }
        }
        
        public void OnMMEvent(GameEvents.DeactivateVisuals eventType)
        {
            if (eventType.PathScene.Equals(gameObject.scene.path) && _active)
            {
                _active = false;
                StopAllCoroutines();
                // Deactivation always runs with pacing, even after ActiveInstantly.
                _instantly = false;
                StartCoroutine(DeactivateObject(_visualsContainer));
                Debug.Log("Start visuals deactivation for scene: " + gameObject.scene.name);
            }
        }

        /// <summary>
        /// Takes effect for the next activation, or for a running one from the point the flag is
        /// next read. Starting a deactivation clears it.
        /// </summary>
        public void ActiveInstantly()
        {
            _instantly = true;
        }

        private IEnumerator ActivateObjects()
        {
            WaitForEndOfFrame w = new WaitForEndOfFrame();
            List<Transform> visualTransforms = new List<Transform>();

            // Collects every descendant of the container in preorder; the container itself is not
            // added here.
            foreach(Transform t1 in _visualsContainer.transform)
            {
                yield return StartCoroutine(GetVisualsCoroutine(visualTransforms, t1));
            }

            List<Transform> exceptionTransforms = new List<Transform>();
            // Exclusions are gathered only when the game was not loaded from the main menu, so
            // such a load activates everything.
            if (!GameManager.Instance.LoadFromMainMenu)
            {
                foreach (GameObject g in _excludeObjects)
                {
                    if (_alsoExcludeChildren)
                    {
                        // Adds the excluded object's descendants, not the object itself.
                        foreach (Transform t in g.transform)
                        {
                            yield return StartCoroutine(GetVisualsCoroutine(exceptionTransforms, t));
                        }
                    }
                    else
                    {
                        exceptionTransforms.Add(g.transform);
                    }
                }
            }

            if (debugging) { Debug.Log("(" + gameObject.scene.name + ") Total number of objects: " + visualTransforms.Count + " - START"); }

            _indexFrames = 0;
            // Waits _initialFrameDelay frames, unless the activation is instant or the game was
            // loaded from the main menu.
            while (_indexFrames < _initialFrameDelay && !_instantly && !GameManager.Instance.LoadFromMainMenu)
            {
                yield return w;
                _indexFrames++;
            }

            // The list is built after the delay, so distances use the player's position at that
            // moment.
            List<VisualObject> visualObjects = CreateList(visualTransforms, LevelManager.Instance.PlayerInstance.transform, exceptionTransforms);
            // Starting the frame counter at _frameRate makes the first wait loop fall through, so
            // the first bunch starts at once.
            _indexFrames = _frameRate;
            _indexObjects = 0;

            foreach (VisualObject visualObject in visualObjects)
            {
                yield return StartCoroutine(ActivateObject(visualObject));

                // When the game was loaded from the main menu, no pacing happens, though each
                // ActivateObject call still takes one frame.
                if (!GameManager.Instance.LoadFromMainMenu)
                {
                    // Example with _objectsBunch 3 and _frameRate 1: after three activations the
                    // counters reset and the loop below waits one frame. Between resets,
                    // _indexFrames stays at 1 and no wait happens. Parents activated on a child's
                    // behalf also count toward the bunch.
                    if (_indexObjects >= _objectsBunch && !_instantly)
                    {
                        _indexObjects = 0;
                        _indexFrames = 0;
                    }
                    while (_indexFrames < _frameRate)
                    {
                        yield return w;
                        _indexFrames++;
                    }
                }
            }

            if (debugging) { Debug.Log("(" + gameObject.scene.name + ") - FINISH"); }
            _instantly = false;
            yield return w;
        }

        /// <summary>
        /// Yields one frame before each add, so gathering N transforms spans at least N frames; the
        /// list grows in preorder.
        /// </summary>
        private IEnumerator GetVisualsCoroutine(List<Transform> visualTransforms, Transform t)
        {
            yield return null;
            visualTransforms.Add(t);
            foreach(Transform t2 in t)
            {
                yield return StartCoroutine(GetVisualsCoroutine(visualTransforms, t2));
            }
        }

        /// <summary>
        /// Each match removes its entry from exceptions, so a transform listed once is skipped
        /// once, and the caller's list shrinks as matches occur. A skipped transform can still
        /// enter the result as the ancestor of a kept descendant, because InsertItem adds parents.
        /// </summary>
        private List<VisualObject> CreateList(List<Transform> visualTransforms, Transform player, List<Transform> exceptions)
        {
            List<VisualObject> visualObjects = new List<VisualObject>();
            for (int i = 0; i < visualTransforms.Count; i++)
            {
                if(exceptions.Count > 0)
                {
                    int exceptionIndex = exceptions.IndexOf(visualTransforms[i]);
                    if(exceptionIndex != -1)
                    {
                        exceptions.RemoveAt(exceptionIndex);
                    }
                    else
                    {
                        InsertItem(visualTransforms[i].gameObject, visualObjects, player);
                    }
                }
                else
                {
                    InsertItem(visualTransforms[i].gameObject, visualObjects, player);
                }
            }
            // Sorts by ascending distance, so a parent can end up after its children;
            // ActivateObject handles that order.
            visualObjects.Sort();
            return visualObjects;
        }

        /// <summary>
        /// Returns the existing node if the GameObject is already listed, found by a linear scan.
        /// Otherwise it creates a node and recursively inserts the parent first, stopping at the
        /// container. The container is added as the parent of its direct children, so it ends up in
        /// the list.
        /// </summary>
        private VisualObject InsertItem(GameObject newObject, List<VisualObject> visualObjects, Transform player)
        {
            foreach (VisualObject visualObject in visualObjects){
                if (visualObject.VisualGameObject.Equals(newObject))
                {
                    return visualObject;
                }
            }

            // Vector2.Distance drops z, so depth has no effect on the order.
            VisualObject newVisualObject = new VisualObject(newObject, Vector2.Distance(newObject.transform.position, player.position));
            if (newObject.transform.parent != null && !newObject.transform.parent.Equals(null) && !newObject.Equals(_visualsContainer))
            {
                VisualObject parentVisual = InsertItem(newObject.transform.parent.gameObject, visualObjects, player);
                parentVisual.AddChildren(newVisualObject);
                newVisualObject.SetParent(parentVisual);
            }
            visualObjects.Add(newVisualObject);
            return newVisualObject;
        }

        /// <summary>
        /// Yields a frame, then walks up through inactive ancestors and activates them top-down
        /// before this object, because a child under an inactive parent stays hidden. This is also
        /// how the container turns back on after a deactivation.
        /// </summary>
        private IEnumerator ActivateObject(VisualObject visualObject)
        {
            yield return null;
            if (visualObject.VisualObjectParent != null && !visualObject.VisualObjectParent.Equals(null) && !visualObject.VisualObjectParent.VisualGameObject.activeSelf)
            {
                yield return StartCoroutine(ActivateObject(visualObject.VisualObjectParent));
            }
            _indexObjects++;
            visualObject.VisualGameObject.SetActive(true);
        }
        /// <summary>
        /// Works in post-order: every child turns off, recursively, before its parent, and the
        /// container goes last. Yielding the IEnumerator directly runs each child as a nested
        /// coroutine.
        /// </summary>
        private IEnumerator DeactivateObject(GameObject gameObject)
        {
            for (int i = 0; i < gameObject.transform.childCount; i++)
                yield return DeactivateObject(gameObject.transform.GetChild(i).gameObject);

            // Uses the same bunch pacing as activation, continuing from whatever values the
            // counters held. With _objectsBunch 1 and _frameRate 1, each object waits 0.03 s
            // before turning off.
            if (_indexObjects >= _objectsBunch && !_instantly)
            {
                _indexObjects = 0;
                _indexFrames = 0;
            }
            while (_indexFrames < _frameRate)
            {
                yield return new WaitForSecondsRealtime(_TIMESPAN);
                _indexFrames++;
            }
            gameObject.SetActive(false);
            _indexObjects++;
        }
    }
}
