/*
 * Tutorial step that completes when the assigned interactive element's Active flag equals
 * _completeWhenActive. With the flag cleared, it waits for the element to be inactive instead.
 */
using UnityEngine;

namespace SelveRa.EvbeLia
{
    public class TutorialInteractTrigger : TutorialTrigger
    {
        [Header("External complete event")]
        [SerializeField] InteractiveElement _activator;
        [SerializeField] bool _completeWhenActive = true;

        protected override void Start()
        {
            base.Start();
            _completeWithExternalEvent = true;
        }

        protected override bool ExternalCompleteEvent()
        {
            if (_activator.Active == _completeWhenActive) return true;
            return false;
        }
    }
}
