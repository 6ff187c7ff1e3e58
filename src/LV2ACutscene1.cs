/*
 * Starts a set of hunter animators once, when something on the activation layers enters the
 * trigger, by setting their "Trigger" bool. A LoadGame event clears that bool on every animator
 * and re-arms the trigger so it can fire again.
 */
using System.Collections.Generic;
using UnityEngine;
using MoreMountains.Tools;

namespace SelveRa.EvbeLia
{
    public class LV2ACutscene1 : MonoBehaviour, MMEventListener<GameEvents.LoadGame>
    {
        [SerializeField] private List<Animator> _hunterAnimators = new List<Animator>();

        [SerializeField] private LayerMask _activationMask;

        /// <summary>
        /// Set by the first matching entry and cleared only by OnMMEvent, which makes the trigger
        /// one-shot per load.
        /// </summary>
        private bool _used;

        private void OnEnable() => this.MMEventStartListening<GameEvents.LoadGame>();

        private void OnDisable() => this.MMEventStopListening<GameEvents.LoadGame>();

        private void OnTriggerEnter2D(Collider2D other)
        {
            // The mask test passes only when the entering object's layer bit is already part of
            // _activationMask.
            if (!_used && 
                (_activationMask == (_activationMask | (1 << other.gameObject.layer))))
            {
                _used = true;

                foreach (Animator hunterAnim in _hunterAnimators)
                {
                    hunterAnim.SetBool("Trigger", true);
                }
            }
        }

        public void OnMMEvent(GameEvents.LoadGame eventType)
        {
            foreach (Animator hunterAnim in _hunterAnimators)
            {
                hunterAnim.SetBool("Trigger", false);
            }
            _used = false;
        }
    }
}
