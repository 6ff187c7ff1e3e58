/*
 * Turns activations of this element into creator build requests and re-arms its own flag when a
 * game is loaded. Every Switch overload, whatever started it, forwards to the sibling
 * EnemyCreatorEngine. That engine decides whether a build may start or an error is shown instead.
 */
using UnityEngine;

using MoreMountains.Tools;

namespace SelveRa.EvbeLia
{
    [RequireComponent(typeof(EnemyCreatorEngine))]
    public class EnemyCreatorActiveElement : ActiveElement
    {
        #region Non-Serialized Fields
        private EnemyCreatorEngine _enemyCreatorEngine;
        #endregion

        #region ActiveElement Methods
        protected override void Initialization()
        {
            base.Initialization();
            // Cached here so the Switch overloads need no lookup; the RequireComponent attribute
            // puts the engine on the same object.
            _enemyCreatorEngine = GetComponent<EnemyCreatorEngine>();
        }
        protected override void LateInitialization()
        {
            if (!_initialized)
            {
                _initialized = true;
            }

        }
        protected override void ResetElement()
        {
            _initialized = false;
        }

        public override void Switch(InteractiveElement activator)
        {
            _enemyCreatorEngine.TryStartBuildAndSpawn();

        }
        public override void Switch(ActiveElement activator)
        {
            _enemyCreatorEngine.TryStartBuildAndSpawn();
        }

        protected override void Switch()
        {
            _enemyCreatorEngine.TryStartBuildAndSpawn();
        }

        public override void OnMMEvent(GameEvents.LoadGame eventType)
        {
            // An empty PathScene applies the load to every scene; otherwise only the element in
            // the named scene resets.
            if (eventType.PathScene != "")
            {
                if (!eventType.PathScene.Equals(gameObject.scene.path)) { return; }
            }
            ResetElement();
            LateInitialization();
        }
        #endregion
    }
}
