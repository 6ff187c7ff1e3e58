/*
 * Plays a one-time scripted sequence when an object on the activation layers whose Character type
 * is Seven enters this object's trigger collider. A coroutine puts that character into script mode
 * and queues idle. It plays a flip on a separate Spine skeleton while the controller vibrates,
 * then hands the character to the fade trigger. Afterwards it queues the waking animation, briefly
 * enables a save trigger and returns control to the player. The _cutsceneStarted flag keeps the
 * sequence from starting twice.
 */
using UnityEngine;
using System.Collections;
using Spine.Unity;
using Spine;

namespace SelveRa.EvbeLia
{
    /// <summary>
    /// Cutscene 2 of the level 2D. Lv.7 getting up from fainting.
    /// </summary>
    [RequireComponent(typeof(Collider2D))]
    public class LV2DCutscene2 : MonoBehaviour
    {
        [Header("Character variables")]
        [SerializeField] private LayerMask _activationMask;
        [SerializeField] private SkeletonAnimation _humanSkeleton;
        [SerializeField] private AnimationReferenceAsset _flipAnimation;
        [SerializeField] private AnimationReferenceAsset _idleAnimation;
        [SerializeField] private AnimationReferenceAsset _wakingFromFaintingAnimation;
        [SerializeField] private Collider2D _saveTrigger;

        [Header("Camera variables")]
        [SerializeField] private FadeToSpawnpointTrigger _trigger;

        /// <summary>
        /// Each request is queued on layer 0 of the character's NextAnimationDictionary; only the
        /// idle request loops.
        /// </summary>
        private AnimationStructs.AnimationRequest _idleAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.Idle, true, 0f, 1f, 0.2f, 1f, false, false);
        private AnimationStructs.AnimationRequest _wakingFromFaintingAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.WakingFromFainting, false, 0f, 1f, 0.2f, 1f, false, false);
        private AnimationStructs.AnimationRequest _stumbleToIdleAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.StumbleToIdle, false, 0f, 1f, 0.2f, 1f, false, false);
        private AnimationStructs.AnimationRequest _emptyAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.Empty, false, 0f, 1f, 0.2f, 1f, true, false);


        private IEnumerator CutsceneCoroutine(Character character)
        {
            character.NextCharacterMode = CharacterStatus.CharacterModes.Script;
            // Waits until the end of the frame so the script-mode request is in place before the
            // animation queue is rewritten.
            yield return new WaitForEndOfFrame();

            //Idle into flip
            character.NextAnimationDictionary[0].Clear();
            character.NextAnimationDictionary[0].Add(_idleAnimationRequest);
            character.SetFlipScriptMode(-1, false);
            character.NextCharacterState = CharacterStatus.CharacterActionStates.Idle;
            yield return new WaitForSeconds(1f);

            // The flip plays on the separate human skeleton, not through the character's animation
            // queue.
            _humanSkeleton.AnimationState.SetAnimation(0, _flipAnimation, false);
            // At 0.8 the flip runs slower than authored, taking 1.25 times its clip length.
            _humanSkeleton.AnimationState.GetCurrent(0).TimeScale = 0.8f;
            InputDeviceManager.Instance.DeviceFXManager.StartVibrationWave(InputStatus.VibrationWaveType.ConstantLow, InputStatus.VibrationPriority.Cutscene, -1f, 1f);
            // Waits for this specific track entry to finish before replacing it with the looping
            // idle, whose entry gets its own time scale reset to 1.
            yield return new WaitForSpineAnimationComplete(_humanSkeleton.AnimationState.GetCurrent(0), false);
            _humanSkeleton.AnimationState.SetAnimation(0, _idleAnimation, true);
            _humanSkeleton.AnimationState.GetCurrent(0).TimeScale = 1f;

            _trigger.ActivateTrigger(character);

            // The vibration started before the flip keeps running through this wait until
            // ResetVibration.
            yield return new WaitForSeconds(5.5f);

            InputDeviceManager.Instance.DeviceFXManager.ResetVibration();

            //Waking up from fainting
            character.NextAnimationDictionary[0].Clear();
            character.NextAnimationDictionary[0].Add(_wakingFromFaintingAnimationRequest);
            // The wait matches the waking clip's length at normal speed, read from the reference
            // asset.
            yield return new WaitForSeconds(_wakingFromFaintingAnimation.Animation.Duration);

            // The save trigger is on for only 0.3 seconds, then turned off again.
            _saveTrigger.enabled = true;
            yield return new WaitForSeconds(0.3f);
            _saveTrigger.enabled = false;

            // Control returns to the player only after the save window closes.
            character.NextCharacterMode = CharacterStatus.CharacterModes.Normal;

            SoundManager.Instance.SetEnemyMusic(true);

            UIEvents.CutsceneEnd.Trigger();
            InputDeviceManager.Instance.ShowCursorAfterCutscene();

            yield return null;
        }

        private bool _cutsceneStarted = false;

        //TRIGGERS
        private void OnTriggerEnter2D(Collider2D other)
        {
            // Layer test: bit N of the mask must be set for layer N, e.g. layer 8 passes only if
            // value & 256 is non-zero. Only the Seven character type starts the cutscene, and
            // it starts only once.
            if (!_cutsceneStarted && (_activationMask.value & (1 << other.gameObject.layer)) != 0 && other.GetComponent<Character>().GetCharacterType() == CharacterStatus.CharacterTypes.Seven)
            {
                // Set before the coroutine starts so further trigger entries during the cutscene
                // are ignored.
                _cutsceneStarted = true;
                StartCoroutine(CutsceneCoroutine(other.GetComponent<Character>()));
            }
        }
    }
}
