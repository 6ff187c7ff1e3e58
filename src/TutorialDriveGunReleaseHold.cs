/*
 * Tutorial step for holding fire on the machinery. The prompt shows only while the player carries
 * a bullet, aims the drive gun at the machinery, and the gun is not in Secure mode. It hides
 * whenever the gun is not hitting the machinery, and the step completes once the machinery is
 * Active.
 */
using UnityEngine;

namespace SelveRa.EvbeLia
{
    public class TutorialDriveGunReleaseHold : TutorialTrigger
    {
        [Header("External complete event")]
        [SerializeField] LightContainerElement _machinery = null;
        protected override void Start()
        {
            base.Start();
            _completeWithExternalEvent = true;
        }

        protected override bool ExternalShowEvent()
        {
            if (_player == null) return false;
            if (_player.HasEquipment() && _player.GetEquipment().TryGetComponent<DriveGunEquipment>(out DriveGunEquipment driveGun) && _player.GetEquipment().TryGetComponent<DriveGunEquipment>(out driveGun) && driveGun.GetBullet() != null)
            {
                if (driveGun.GetCurrentHit())
                {
                    if (driveGun.GetCurrentHit().collider.gameObject.Equals(_machinery.gameObject))
                    {
                        // In Secure mode the method falls through to false, even when the gun is
                        // aimed at the machinery with a bullet loaded.
                        if(driveGun.GunMode.CurrentState != DriveGunStatus.GunModes.Secure) return true;
                    }
                }
            }
            return false;
        }

        protected override bool ExternalHideEvent()
        {
            if (_player == null) return true;
            // Unlike the show check, hiding ignores whether a bullet is loaded and the gun mode;
            // only the hit target matters.
            if (_player.HasEquipment() && _player.GetEquipment().TryGetComponent<DriveGunEquipment>(out DriveGunEquipment driveGun) && driveGun.GetCurrentHit())
            {
                if (driveGun.GetCurrentHit().collider.gameObject.Equals(_machinery.gameObject))
                {
                    return false;
                }
            }
            return true;
        }

        protected override bool ExternalCompleteEvent()
        {
            return _machinery.Active;
        }
    }
}
