using System.Collections.Generic;
using UnityEngine;

namespace SelveRa.EvbeLia {
    /// <summary>
    /// The pool an ObjectManager builds for one prefab. Clones live inactive under the container;
    /// an object is free again once it is back there inactive, which is what
    /// ObjectManager.GiveObject does without telling the pooler.
    /// </summary>
    public class ObjectPooler {
        private readonly GameObject _prefab;
        private readonly int _initialCount;
        private readonly int _increment;
        private readonly Transform _container;

        // Every object this pooler made, handed out or not
        private readonly List<GameObject> _objects = new List<GameObject>();

        public ObjectPooler(GameObject prefab, int initialCount, int increment, Transform container) {
            _prefab = prefab;
            _initialCount = initialCount;
            // A pool that runs dry always grows by at least one object.
            _increment = Mathf.Max(1, increment);
            _container = container;

            AddClones(_prefab, _initialCount);
        }

        /// <summary>
        /// Adds one clone of a variant of the pooled prefab; it is handed out like the others.
        /// </summary>
        public void ForceObjectInPooler(GameObject variant) {
            AddClones(variant, 1);
        }

        /// <summary>
        /// Hands out a free object, left under the container.
        /// </summary>
        public GameObject GetObject(bool active) {
            GameObject o = TakeFreeObject();
            o.SetActive(active);
            return o;
        }

        /// <summary>
        /// Hands out a free object moved under parent, keeping its local placement, so it sits at
        /// the parent's origin.
        /// </summary>
        public GameObject GetObject(Transform parent, bool active) {
            GameObject o = TakeFreeObject();
            o.transform.SetParent(parent, false);
            o.SetActive(active);
            return o;
        }

        /// <summary>
        /// Takes back every object, wherever it is, as ObjectManager.GiveObject does for one.
        /// </summary>
        public void GiveBackAllObjects() {
            RemoveDestroyedObjects();

            foreach(GameObject o in _objects) {
                o.SetActive(false);
                o.transform.SetParent(_container);
                o.transform.position = _container.position;
            }
        }

        /// <summary>
        /// Destroys every object of the pool; with instantiateNewClones the initial clones are made
        /// again, otherwise the pool stays empty until it is asked for an object.
        /// </summary>
        public void ResetPooler(bool instantiateNewClones) {
            foreach(GameObject o in _objects) {
                if(o != null) {
                    Object.Destroy(o);
                }
            }
            _objects.Clear();

            if(instantiateNewClones) {
                AddClones(_prefab, _initialCount);
            }
        }

        private GameObject TakeFreeObject() {
            RemoveDestroyedObjects();

            foreach(GameObject o in _objects) {
                if(!o.activeSelf && o.transform.parent == _container) {
                    return o;
                }
            }

            // Nothing free: the pool grows, and the first new clone is handed out.
            int first = _objects.Count;
            AddClones(_prefab, _increment);
            return _objects[first];
        }

        private void AddClones(GameObject original, int count) {
            for(int i = 0; i < count; i++) {
                GameObject o = Object.Instantiate(original, _container);
                o.SetActive(false);
                o.transform.position = _container.position;
                _objects.Add(o);
            }
        }

        private void RemoveDestroyedObjects() {
            // A destroyed object compares equal to null.
            _objects.RemoveAll(o => o == null);
        }
    }
}
