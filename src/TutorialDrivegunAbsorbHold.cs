/*
 * Tutorial step for holding absorb on a light. The prompt shows only while the player's drive gun
 * is hitting one of the listed lights, and it hides otherwise, including when the player or
 * equipment is missing. The step completes once the gun holds at least one bullet. It reverses
 * TutorialDriveGunAbsorb, which shows while not aiming at those lights.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelveRa.EvbeLia
{
    public class TutorialDrivegunAbsorbHold : TutorialTrigger
    {
        [SerializeField] List<GameObject> _aimedLights = new List<GameObject>();
        Character _seven;
        protected override void Start()
        {
            base.Start();
            _seven = LevelManager.Instance.PlayerInstance.GetComponent<Character>();
            _completeWithExternalEvent = true;
        }

        /// <summary>
        /// Show and hide are exact opposites for the same frame state: a hit on a listed light
        /// gives show true and hide false, and anything else gives the reverse.
        /// </summary>
        protected override bool ExternalShowEvent()
        {
            if (_seven == null) return false;
            if (_seven.HasEquipment() && _seven.GetEquipment().TryGetComponent<DriveGunEquipment>(out DriveGunEquipment driveGun) && driveGun.GetCurrentHit())
            {
                foreach (GameObject l in _aimedLights)
                {
                    if (driveGun.GetCurrentHit().collider.gameObject.Equals(l))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        protected override bool ExternalHideEvent()
        {
            if (_seven == null) return true;
            if (_seven.HasEquipment() && _seven.GetEquipment().TryGetComponent<DriveGunEquipment>(out DriveGunEquipment driveGun) && driveGun.GetCurrentHit())
            {
                foreach (GameObject l in _aimedLights)
                {
                    if (driveGun.GetCurrentHit().collider.gameObject.Equals(l))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        protected override bool ExternalCompleteEvent()
        {
            if (_seven.HasEquipment() && _seven.GetEquipment().TryGetComponent<DriveGunEquipment>(out DriveGunEquipment driveGun))
            {
                // Completion does not require aiming; any bullet in the gun counts.
                if (driveGun.GetCurrentBulletCount() > 0) return true;
            }
            return false;
        }
    }
}
