/*
 * Tutorial step for taking control of an enemy with the drive gun. Each frame, the object
 * currently spawned by the EnemyCreatorEngine is cached as _enemy before the base update runs. The
 * step completes once that enemy is on the controlled-character layer. The prompt shows only while
 * the gun holds bullets and campaign completion matches _isFree, and it hides when the gun is
 * empty. Reset, ResetElements and StartGame clear the cached enemy.
 */
using UnityEngine;

namespace SelveRa.EvbeLia
{
    public class TutorialDriveGunControlTrigger : TutorialTrigger
    {
        [SerializeField] Vector2 _offsetPosition = Vector2.zero;
        [Header("External complete event")]
        [SerializeField] EnemyCreatorEngine _enemyCreator = null;
        Character _enemy;
        Character _seven;
        /// <summary>
        /// True limits this tutorial to a completed campaign; false limits it to an uncompleted
        /// one.
        /// </summary>
        [SerializeField] bool _isFree = false;
        protected override void Start()
        {
            base.Start();
            _enemy = null;
            _seven = LevelManager.Instance.PlayerInstance.GetComponent<Character>();
            _completeWithExternalEvent = true;
        }

        public override void Reset()
        {
            base.Reset();
            _enemy = null;
        }

        protected override bool ExternalShowEvent()
        {
            // Together, the two campaign checks require _isFree to equal IsCampaignCompleted()
            // before anything else is tested.
            if (!_isFree && GameManager.Instance.IsCampaignCompleted()) return false;
            if (_isFree && !GameManager.Instance.IsCampaignCompleted()) return false;
            if (_seven == null) return false;
            if (_seven.HasEquipment() && _seven.GetEquipment().TryGetComponent<DriveGunEquipment>(out DriveGunEquipment driveGun))
            {
                if (driveGun.GetCurrentBulletCount() > 0) return true;
            }
            return false;
        }

        protected override bool ExternalHideEvent()
        {
            if (_seven == null) return false;
            if (_seven.HasEquipment() && _seven.GetEquipment().TryGetComponent<DriveGunEquipment>(out DriveGunEquipment driveGun))
            {
                // A count below one hides the prompt. A player without a drive gun neither shows
                // nor hides it here.
                if (driveGun.GetCurrentBulletCount() < 1) return true;
            }
            return false;
        }

        protected override bool ExternalCompleteEvent()
        {
            if (_enemy != null && _enemy.gameObject.layer == GameLayersAndTags.L_CONTROLLED_CHARACTER) return true;
            return false;
        }

        protected override void Update()
        {
            // Refreshed before base.Update runs. While the creator has no current spawn, the
            // previous reference is kept.
            if (_enemyCreator.CurrentSpawnedObject != null) _enemy = _enemyCreator.CurrentSpawnedObject.GetComponent<Character>();
            base.Update();
        }

        public override void OnMMEvent(GameEvents.ResetElements e)
        {
            base.OnMMEvent(e);
            _enemy = null;
        }

        public override void OnMMEvent(GameEvents.StartGame e)
        {
            base.OnMMEvent(e);
            _enemy = null;
        }
    }
}
