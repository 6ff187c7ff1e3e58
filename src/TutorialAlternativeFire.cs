/*
 * Tutorial trigger that counts as complete once the assigned cloud collider has been disabled;
 * Start opts into external completion after the base setup.
 */
using UnityEngine;

namespace SelveRa.EvbeLia
{
    public class TutorialAlternativeFire : TutorialTrigger
    {
        [SerializeField] Collider2D _darklightCloudCollier = null;
        protected override void Start()
        {
            base.Start();
            _completeWithExternalEvent = true;
        }

        protected override bool ExternalCompleteEvent()
        {
            if (_darklightCloudCollier.enabled == false) return true;
            return false;
        }
    }
}
