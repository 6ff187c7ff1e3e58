/*
 * Gives the brain a path to follow whenever its perceived world has none. A fixed path takes
 * priority. Otherwise it uses the first overlapping collider tagged as an AI path whose air or
 * ground type suits the brain's flying or walking. Leaving contact with the current path's object
 * resets the path info, so the next ProcessSensor call searches again.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelveRa.EvbeLia {
    [RequireComponent(typeof(Collider2D))]
    public class AIPathSensor : AISensor {

        //  PRIVATE ATTRIBUTES

        #region PRIVATE ATTRIBUTES

        [UnityEngine.SerializeField]
        private LayerMask _collisionMask;

        /// <summary>
        /// A reusable buffer for OverlapCollider results, created in Initialization.
        /// </summary>
        private List<Collider2D> _otherColliders;

        private Collider2D _aiCollider;

        private ContactFilter2D _contactFilter;

        private AIPath _path;

        #endregion


        //  INITILIZATIONS AND GETTERS

        #region INITILIZATIONS AND GETTERS

        protected override void Initialization() {
            base.Initialization();
            _otherColliders = new List<Collider2D>();
            _aiCollider = GetComponent<Collider2D>();
            _contactFilter = new ContactFilter2D();
            _contactFilter.SetLayerMask(_collisionMask);
        }

        #endregion

        //  PUBLIC METHODS

        #region PUBLIC METHODS

        public override void ProcessSensor() {
            base.ProcessSensor();

            if (_aiBrain.AIPerceivedWorld.AIPathInfo.CurrentAIPath == null) {
                // The Equals(null) test also rejects a destroyed Unity object, which compares
                // equal to null.
                if (_aiBrain.FixedAIPath != null && !_aiBrain.FixedAIPath.Equals(null)) {
                    _aiBrain.AIPerceivedWorld.AIPathInfo.CurrentAIPath = _aiBrain.FixedAIPath;
                    return;
                }

                _aiCollider.OverlapCollider(_contactFilter, _otherColliders);

                foreach (Collider2D col in _otherColliders) {
                    if (col.CompareTag(GameLayersAndTags.T_AI_PATH)) {
                        _path = col.transform.GetComponent<AIPath>();
                        // A path is accepted only if the brain can travel it: air paths need
                        // CanFly and ground paths need CanWalk. The break keeps the first match.
                        if ((_path.AirPath && _aiBrain.CanFly) || (!_path.AirPath && _aiBrain.CanWalk)) {
                            _aiBrain.AIPerceivedWorld.AIPathInfo.CurrentAIPath = _path;
                            break;
                        }
                    }
                }
            }
        }

        private void OnCollisionExit2D(Collision2D other) {
            // The path info is reset only when the object left is the path currently held;
            // touching and leaving other paths changes nothing.
            if (other.gameObject.layer == GameLayersAndTags.L_AI_TRIGGER && other.gameObject.CompareTag(GameLayersAndTags.T_AI_PATH) && other.gameObject.GetComponent<AIPath>() != null && other.gameObject.GetComponent<AIPath>().Equals(_aiBrain.AIPerceivedWorld.AIPathInfo.CurrentAIPath)) {
                _aiBrain.AIPerceivedWorld.AIPathInfo.Reset();
            }
        }
        #endregion

    }
}
