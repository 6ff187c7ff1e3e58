/*
 * Trigger zone that sends a new impulse strength and interval to the periodic impulse generator
 * when a collider on a layer in _activationMask enters. By default it fires once, until a LoadGame
 * event re-arms it.
 */
using MoreMountains.Tools;
using UnityEngine;

namespace SelveRa.EvbeLia
{
    [RequireComponent(typeof(Collider2D))]
    public class LV2HCutscene4_ImpulseIncreaser : MonoBehaviour, MMEventListener<GameEvents.LoadGame>
    {
        [SerializeField] private float _newStrength;
        [SerializeField] private float _newTimeBetweenImpulses;
        [SerializeField] private LayerMask _activationMask;
        [SerializeField] private bool _oneTime = true;

        private bool _used;

        private void OnTriggerEnter2D(Collider2D other)
        {
            // Tests the bit for the entering object's layer: layer 8 gives 1 << 8 = 256, and that
            // bit must be set in the mask.
            if ((_activationMask & (1 << other.gameObject.layer)) != 0)
            {
                if (!_used)
                {
                    CutscenesEvents.LV2HChangePeriodicImpulse.Trigger(_newStrength, _newTimeBetweenImpulses);
                }

                // With _oneTime off, _used stays false and every qualifying entry sends the event
                // again.
                if (_oneTime)
                {
                    _used = true;
                }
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
            _used = false;
        }
    }
}
