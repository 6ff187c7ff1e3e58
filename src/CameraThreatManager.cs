/*
 * Tracks each object whose collider enters a trigger box slightly larger than the camera view, and
 * gives it a pooled CameraThreatVFX that marks its direction on the box edge. The _trackedThreats
 * dictionary is the state shared by the enter and exit handlers, which add and remove single
 * entries, and the StartGame and StopGame handlers, which reset and return every entry at once.
 * SetOuterBoundariesSize must be called to fit the box to the camera's orthographic size. The same
 * collider is handed to every VFX, so each VFX reads the box's current bounds every frame.
 */
using DG.Tweening;
using MoreMountains.Tools;
using System.Collections.Generic;
using UnityEngine;

namespace SelveRa.EvbeLia
{
    [RequireComponent(typeof(BoxCollider2D))]
    public class CameraThreatManager : MonoBehaviour, MMEventListener<GameEvents.StartGame>, MMEventListener<GameEvents.StopGame>
    {
        /// <summary>
        /// Added once to the total width and height, not to each side.
        /// </summary>
        [SerializeField] private float _outerBoundariesSpace = 6;
            
        private Vector2 _supportVector = new Vector2(0, 0);
        /// <summary>
        /// Keyed by GameObject, so several colliders on one object share a single VFX entry.
        /// </summary>
        private Dictionary<GameObject, CameraThreatVFX> _trackedThreats;
        private BoxCollider2D _outerBoundaries;
        /// <summary>
        /// Scratch reference reused by the trigger handlers.
        /// </summary>
        private CameraThreatVFX _tmpCameraThreatVFX;

        private void Awake()
        {
            _trackedThreats = new Dictionary<GameObject, CameraThreatVFX>();
            _outerBoundaries = GetComponent<BoxCollider2D>();
        }

        public void SetOuterBoundariesSize(float lastOrtographicSize)
        {
            // Same sizing as the view: orthographic size 5 at 16:9 with the default margin gives
            // about 17.8 + 6 = 23.8 by 10 + 6 = 16.
            _supportVector.x = lastOrtographicSize * CameraManager.Instance.CameraMain.aspect * 2 + _outerBoundariesSpace;
            _supportVector.y = lastOrtographicSize * 2 + _outerBoundariesSpace;

            _outerBoundaries.size = _supportVector;
        }

        #region EventsSection

        /// <summary>
        /// Game events are only received while the component is enabled.
        /// </summary>
        private void OnEnable()
        {
            this.MMEventStartListening<GameEvents.StartGame>();
            this.MMEventStartListening<GameEvents.StopGame>();
        }

        private void OnDisable()
        {
            this.MMEventStopListening<GameEvents.StartGame>();
            this.MMEventStopListening<GameEvents.StopGame>();
        }

        #endregion

        #region TriggerSection

        private void OnTriggerEnter2D(Collider2D other)
        {
            // The ContainsKey check keeps a second collider of an already tracked object from
            // taking another pooled VFX.
            if (!_trackedThreats.ContainsKey(other.gameObject))
            {
                // The VFX is requested under this transform and centred on it. It then moves to
                // the box edge on its first Update after setup.
                _tmpCameraThreatVFX = LevelManager.Instance.RequestObject
                    (PooledTypes.Types.CameraThreat, transform, true).GetComponent<CameraThreatVFX>();
                _tmpCameraThreatVFX.transform.localPosition = Vector3.zero;
                _tmpCameraThreatVFX.SetupCameraThreat(other.gameObject, _outerBoundaries);
                _trackedThreats.Add(other.gameObject, _tmpCameraThreatVFX);
            }
        }

        private void OnTriggerExit2D(Collider2D other)
        {
            if (_trackedThreats.ContainsKey(other.gameObject) && _trackedThreats.TryGetValue(other.gameObject, out _tmpCameraThreatVFX))
            {
                // Reset clears the tracked object before the VFX goes back to the pool, so it
                // stops updating and is hidden.
                _tmpCameraThreatVFX.Reset();
                LevelManager.Instance.GiveBackObject
                    (PooledTypes.Types.CameraThreat, _tmpCameraThreatVFX.gameObject);
                _trackedThreats.Remove(other.gameObject);
            }
        }

        #endregion

        #region EventSection

        /// <summary>
        /// Each VFX is reset before the whole pool type is returned. The dictionary is cleared
        /// afterwards so that later exit callbacks find nothing left to return.
        /// </summary>
        public void OnMMEvent(GameEvents.StartGame eventType)
        {
            foreach(CameraThreatVFX cameraThreat in _trackedThreats.Values)
            {
                cameraThreat.Reset();
            }

            LevelManager.Instance.GiveBackAllObjects(PooledTypes.Types.CameraThreat);
            _trackedThreats.Clear();
        }

        /// <summary>
        /// Same cleanup as on StartGame.
        /// </summary>
        public void OnMMEvent(GameEvents.StopGame eventType)
        {
            foreach (CameraThreatVFX cameraThreat in _trackedThreats.Values)
            {
                cameraThreat.Reset();
            }

            LevelManager.Instance.GiveBackAllObjects(PooledTypes.Types.CameraThreat);
            _trackedThreats.Clear();
        }

        #endregion
    }
}
