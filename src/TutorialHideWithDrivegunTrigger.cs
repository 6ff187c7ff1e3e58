/*
 * Tutorial step for hiding while carrying charge. The prompt shows whenever the player's current
 * equipment is a drive gun holding at least one bullet. The step completes after the player stays
 * Hiding for longer than _hiddenTime. The equipment is looked up again on every show check, so a
 * gun equipped after Start is still seen.
 */
using UnityEngine;

namespace SelveRa.EvbeLia
{
    public class TutorialHideWithDrivegunTrigger : TutorialTrigger
    {

        [Header("External complete event")]
        [SerializeField] float _hiddenTime = 2f;
        Character _seven;
        EquipmentAbility _ability;
        DriveGunEquipment _equipment;
        float _timerHidden;
        protected override void Start()
        {
            base.Start();
            _seven = LevelManager.Instance.PlayerInstance.GetComponent<Character>();
            _ability = _seven.GetComponent<EquipmentAbility>();
            // The as cast leaves _equipment null when the current equipment is not a drive gun,
            // and the show check treats null as do-not-show.
            _equipment = _ability.CurrentEquipment as DriveGunEquipment;
            _timerHidden = 0f;
            _completeWithExternalEvent = true;
        }

        public override void Reset()
        {
            base.Reset();
            _timerHidden = 0f;
        }
        protected override bool ExternalShowEvent()
        {
            _ability = _seven.GetComponent<EquipmentAbility>();
            _equipment = _ability.CurrentEquipment as DriveGunEquipment;
            if (_equipment != null)
            {
                if (_equipment.GetCurrentBulletCount() > 0) return true;
            }
            return false;
        }

        protected override bool ExternalCompleteEvent()
        {
            if (_seven.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Hiding)
            {
                // Same timing as TutorialHideTrigger: the total must be strictly above
                // _hiddenTime, and it resets to zero on success and on any call made while not
                // hiding.
                _timerHidden += Time.deltaTime;
                if (_timerHidden > _hiddenTime)
                {
                    _timerHidden = 0f;
                    return true;
                }
            }
            else
            {
                if (_timerHidden != 0f) _timerHidden = 0f;
            }
            return false;
        }
    }
}
