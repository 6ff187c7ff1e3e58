/*
 * Owns one pool of GameObjects for a single PooledTypes value. Awake creates a container child
 * named after the type, and SetupPooler builds an ObjectPooler under it from the prefab, the
 * initial count and the growth increment, then forces each listed variant into the pool. Requests
 * and bulk returns go through that pooler, so SetupPooler must run first.
 */
using System.Collections.Generic;
using UnityEngine;
using SubjectNerd.Utilities;

namespace SelveRa.EvbeLia {
    public class ObjectManager : MonoBehaviour {
        public GameObject Container { get; private set; }
        public PooledTypes.Types ManagerType;

        [SerializeField] [Reorderable] private List<GameObject> _objectVariantsToLoad = new List<GameObject>();
        [SerializeField] private GameObject _objectPrefab;
        [SerializeField] private int _numberInitialOjbects = 1;
        [SerializeField] private int _ojbectPoolerIncrement = 1;

        private ObjectPooler _objectPooler;

        private void Awake() {
            Container = new GameObject(System.Enum.GetName(typeof(PooledTypes.Types), ManagerType));
            Container.transform.SetParent(transform);
            Container.transform.position = Vector3.zero;
        }

        public void SetupPooler() {
            _objectPooler = new ObjectPooler(_objectPrefab, _numberInitialOjbects, _ojbectPoolerIncrement, Container.transform);

            foreach(GameObject go in _objectVariantsToLoad) {
                _objectPooler.ForceObjectInPooler(go);
            }
        }

        public GameObject RequestObject(Transform parent = null, bool active = true) {
            if(parent != null) {
                return _objectPooler.GetObject(parent, active);
            }

            return _objectPooler.GetObject(active);
        }

        public void GiveBackAllObject() {
            _objectPooler.GiveBackAllObjects();
        }

        /// <summary>
        /// Returns an object by disabling it and parking it under the container at its position,
        /// without calling the pooler.
        /// </summary>
        public void GiveObject(GameObject o) {
            o.SetActive(false);
            o.transform.SetParent(Container.transform);
            o.transform.position = Container.transform.position;
        }

        /// <summary>
        /// Does nothing before SetupPooler; after a reset the variants are forced in again.
        /// </summary>
        public void ResetPooler(bool instantiateNewClones) {
            if(_objectPooler != null) {
                _objectPooler.ResetPooler(instantiateNewClones);

                foreach(GameObject go in _objectVariantsToLoad) {
                    _objectPooler.ForceObjectInPooler(go);
                }
            }
        }
    }
}
