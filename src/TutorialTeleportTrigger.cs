/*
 * Shows a tutorial once the teleport wrapper reports active and, with external completion, hides
 * and completes it once the teleport itself is active.
 */
using Cinemachine;
using MoreMountains.Tools;
using UnityEngine;

namespace SelveRa.EvbeLia
{
    public class TutorialTeleportTrigger: TutorialTrigger
    {
        [Header("External show event")]
        [SerializeField] private TeleportActiveWrapper _teleportWrapper;
        [SerializeField] private Teleport _teleport;


        protected override void Start()
        {
            base.Start();

            // This must follow base.Start, which clears the flag back to false.
            _completeWithExternalEvent = true;
        }


        protected override bool ExternalShowEvent()
        {
            return _teleportWrapper.Active;
        }
        
        protected override bool ExternalCompleteEvent()
        {
            return _teleport.Active;
        }
    }
}
