using UnityEngine;

namespace SelveRa.EvbeLia
{
    /// <summary>
    /// The Scripted Animation Trigger script will run a animation of an animator when an object
    /// on one of the activation layers will get in any of the colliders.
    /// </summary>
    
    [RequireComponent(typeof(Collider2D))]
    public class ScriptedAnimationTrigger : MonoBehaviour, MoreMountains.Tools.MMEventListener<GameEvents.LoadGame>
    {
        [SerializeField] private Animator _animator;
        [SerializeField] private LayerMask _activationMask;

        /// <summary>
        /// Makes the animation fire only once until a save is loaded.
        /// </summary>
        private bool _used;

        private void OnEnable()
        {
            MoreMountains.Tools.EventRegister.MMEventStartListening(this);
        }

        private void OnDisable()
        {
            MoreMountains.Tools.EventRegister.MMEventStopListening(this);
        }

        /// <summary>
        /// Any save load rearms the trigger, whichever scene it belongs to.
        /// </summary>
        public void OnMMEvent(GameEvents.LoadGame eventType)
        {
            _animator.SetBool("Trigger", false);
            _used = false;
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            // True when the entering object's layer bit is already set in the mask.
            if (_activationMask == (_activationMask | (1 << other.gameObject.layer)))
            {
                if (!_used)
                {
                    _animator.SetBool("Trigger", true);
                    _used = true;
                }
            }
        }
    }
}
