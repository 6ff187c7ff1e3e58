/*
 * One-shot trigger that sets the crumble animator's "Trigger" bool the first time a collider on a
 * masked layer enters. Every LoadGame clears the flag and the bool, so the crumble can play again.
 */
using MoreMountains.Tools;
using UnityEngine;

namespace SelveRa.EvbeLia
{
    public class LV2HCutscene5 : MonoBehaviour, MMEventListener<GameEvents.LoadGame>
    {
        [SerializeField]    private Animator    _crumbleAnimator;
        [SerializeField]    private LayerMask   _activationMask;


        private bool    _traversed  = false;

        private void OnTriggerEnter2D(Collider2D other)
        {
            // _traversed is checked first, so later entries are ignored even when the layer
            // matches.
            if (!_traversed && (_activationMask.value & (1 << other.gameObject.layer)) != 0)
            {
                _traversed = true;
                _crumbleAnimator.SetBool("Trigger", true);
            }
        }

        private void OnEnable()
        {
            this.MMEventStartListening<GameEvents.LoadGame>();
        }

        private void OnDisable()
        {
            this.MMEventStopListening<GameEvents.LoadGame>();
        }

        public void OnMMEvent(GameEvents.LoadGame eventType)
        {
            _traversed = false;
            _crumbleAnimator.SetBool("Trigger", false);
        }
    }
}
