/*
 * Tutorial step for releasing a held light into a machine with the drive gun. The prompt shows
 * while the player carries a bullet and is not aiming at the machinery. It hides while the gun is
 * hitting the machinery or the player has no equipment. The step completes once the machinery
 * reports Active.
 */
using UnityEngine;

namespace SelveRa.EvbeLia
{
    public class TutorialDriveGunRelease : TutorialTrigger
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
            // GetBullet must be non-null, so the prompt only appears while something is loaded.
            if (_player.HasEquipment() && _player.GetEquipment().TryGetComponent<DriveGunEquipment>(out DriveGunEquipment driveGun) && driveGun.GetBullet() != null)
            {
                if (driveGun.GetCurrentHit())
                {
                    if (driveGun.GetCurrentHit().collider.gameObject.Equals(_machinery.gameObject))
                    {
                        return false;
                    }
                }
                // Reached when there is no hit or the hit is on anything other than the machinery.
                return true;
            }
            return false;
        }

        protected override bool ExternalHideEvent()
        {
            // A missing player hides the prompt rather than showing it.
            if (_player == null) return true;
            if (_player.HasEquipment())
            {
                if (_player.GetEquipment().TryGetComponent<DriveGunEquipment>(out DriveGunEquipment driveGun) && driveGun.GetCurrentHit())
                {
                    if (driveGun.GetCurrentHit().collider.gameObject.Equals(_machinery.gameObject))
                    {
                        return true;
                    }
                }
                return false;
            }
            return true;
        }

        protected override bool ExternalCompleteEvent()
        {
            return _machinery.Active;
        }
    }
}
