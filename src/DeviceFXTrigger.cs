/*
 * Sets a lighting state while a collider tagged as the camera device FX listener overlaps this
 * trigger, and clears it on exit or destroy. The profile enum's name is passed as the state name
 * to iCUEWrapper, and only after iCUEManager reports it is initialized. A flag records whether the
 * state was set, so the stay callback can restore it and OnDestroy clears it only when needed.
 */
using UnityEngine;

namespace SelveRa.EvbeLia
{
    [RequireComponent(typeof(Collider2D))]
    public class DeviceFXTrigger : MonoBehaviour
    {
        [SerializeField] private iCUEManager.iCUEProfiles _profile;

        private bool _effectEnabled = false;

        private void EnableEffect()
        {
            if (iCUEManager.Instance.Initialized)
            {
                iCUEWrapper.CgSdkSetState(_profile.ToString());
            }
        }

        private void DisableEffect()
        {
            if (iCUEManager.Instance.Initialized)
            {
                iCUEWrapper.CgSdkClearState(_profile.ToString());
            }
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            if (other.CompareTag(GameLayersAndTags.T_CAMERA_DEVICE_FX_LISTENER))
            {
                EnableEffect();
                _effectEnabled = true;
            }
        }

        private void OnTriggerStay2D(Collider2D other)
        {
            // Restores the state when a listener still overlaps but the flag is off, for example
            // after a second listener's exit cleared it while the first remained inside.
            if (!_effectEnabled && other.CompareTag(GameLayersAndTags.T_CAMERA_DEVICE_FX_LISTENER))
            {
                EnableEffect();
                _effectEnabled = true;
            }
        }

        private void OnTriggerExit2D(Collider2D other)
        {
            if (other.CompareTag(GameLayersAndTags.T_CAMERA_DEVICE_FX_LISTENER))
            {
                DisableEffect();
                _effectEnabled = false;
            }
        }

        private void OnDestroy()
        {
            if (iCUEManager.Instance.Initialized)
            {
                // Only a state that this trigger set is cleared, so a trigger that was never
                // entered leaves other lighting states alone.
                if (_effectEnabled)
                {
                    iCUEWrapper.CgSdkClearState(_profile.ToString());
                }
            }
        }
    }
}
