/*
 * Tutorial step for absorbing light with the drive gun. The prompt shows while the player has
 * equipment and is not in Script mode. It hides when the equipment is gone or the gun's current
 * hit is one of the listed lights. The step completes once the gun holds at least one bullet. The
 * player Character is cached from LevelManager in Start.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelveRa.EvbeLia
{
    public class TutorialDriveGunAbsorb : TutorialTrigger
    {
        /// <summary>
        /// Objects that count as target lights when the drive gun's current hit lands on them.
        /// </summary>
        [SerializeField] List<GameObject> _aimedLights = new List<GameObject>();
        Character _seven;
        protected override void Start()
        {
            base.Start();
            _seven = LevelManager.Instance.PlayerInstance.GetComponent<Character>();
            _completeWithExternalEvent = true;
        }

        /// <summary>
        /// Aiming at a listed light returns false here, while the hide check returns true for the
        /// same hit.
        /// </summary>
        protected override bool ExternalShowEvent()
        {
            if (_seven == null) return false;
            if (_seven.HasEquipment() && _seven.CharacterMode.CurrentState != CharacterStatus.CharacterModes.Script)
            {
                if (_seven.GetEquipment().TryGetComponent<DriveGunEquipment>(out DriveGunEquipment driveGun) && driveGun.GetCurrentHit())
                {
                    foreach (GameObject l in _aimedLights)
                    {
                        if (driveGun.GetCurrentHit().collider.gameObject.Equals(l))
                        {
                            return false;
                        }
                    }
                }
                // Reached when the equipment is not a drive gun, when there is no current hit, or
                // when the hit is on an object not in the list.
                return true;
            }
            return false;
        }

        protected override bool ExternalHideEvent()
        {
            if (_seven == null) return true;
            if (_seven.HasEquipment())
            {
                if (_seven.GetEquipment().TryGetComponent<DriveGunEquipment>(out DriveGunEquipment driveGun) && driveGun.GetCurrentHit())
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
            // Having no equipment hides the prompt.
            return true;
        }

        protected override bool ExternalCompleteEvent()
        {
            // Completion needs only a bullet count above zero, not a hit on a listed light.
            if (_seven.HasEquipment() && _seven.GetEquipment().TryGetComponent<DriveGunEquipment>(out DriveGunEquipment driveGun))
            {
                if (driveGun.GetCurrentBulletCount() > 0) return true;
            }
            return false;
        }
    }
}
