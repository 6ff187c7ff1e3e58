/*
 * Tutorial step for hiding. The prompt shows while the player is in one of several listed action
 * states. The step completes after the cached player Character has stayed in the Hiding state for
 * longer than _hiddenTime. The timer accumulates frame time inside ExternalCompleteEvent, so it
 * advances only when that method is called. It restarts whenever hiding stops or Reset runs.
 */
using UnityEngine;

namespace SelveRa.EvbeLia
{
    public class TutorialHideTrigger : TutorialTrigger
    {

        [Header("External complete event")]
        [SerializeField] float _hiddenTime = 2f;
        Character _seven;
        float _timerHidden;
        protected override void Start()
        {
            base.Start();
            _seven = LevelManager.Instance.PlayerInstance.GetComponent<Character>();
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
            // Any action state not listed here makes the show check false.
            if (_player.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Idle ||
                _player.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Hiding ||
                _player.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.None ||
                _player.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.PrepareHiding ||
                _player.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Walking ||
                _player.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Running)
            {
                return true;
            }
            return false;
        }

        protected override bool ExternalCompleteEvent()
        {
            if (_seven.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Hiding)
            {
                // Example with _hiddenTime 2 and 0.5-second frames: totals of 0.5, 1.0, 1.5 and
                // 2.0 are not above 2, so the fifth call reaches 2.5, returns true and zeroes the
                // timer.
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
