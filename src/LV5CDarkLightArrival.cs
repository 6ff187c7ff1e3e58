/*
 * Runs a scripted moment for the player character through two calls made from elsewhere.
 * SevenKeepsRunning starts a cutscene, waits until the character is neither jumping nor falling,
 * then switches its input controller to scripted input that walks right. SevenReactsToDarkLight
 * stops that walk coroutine, gives input back, blocks player control and queues a reaction
 * animation followed by an empty request. After the reaction clip's duration it restores control
 * and ends the cutscene. The two coroutines share only the _runningCoroutine handle, so the
 * reaction cancels a walk only if it is called after the run call.
 */
using System.Collections;
using DG.DeExtensions;
using Spine.Unity;
using UnityEngine;

namespace SelveRa.EvbeLia
{
    public class LV5CDarkLightArrival : MonoBehaviour
    {
        [SerializeField] private AnimationReferenceAsset _darkLightReaction;

        /// <summary>
        /// One cached instance is yielded on every frame of the landing wait, so no new one is
        /// allocated per frame.
        /// </summary>
        private WaitForEndOfFrame _waitForEndOfFrame = new WaitForEndOfFrame();
        private AnimationStructs.AnimationRequest _darkLightReactionRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.DarkLightReaction, false, 0f, 1f, 0.2f, 1f, false, false);
        private AnimationStructs.AnimationRequest _emptyAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.Empty, false, 0f, 1f, 0.2f, 1f, true, false);
        private Coroutine _runningCoroutine;

        /// <summary>
        /// Called from outside; each call starts a new coroutine, and SevenReactsToDarkLight stops
        /// the one started last.
        /// </summary>
        public void SevenKeepsRunning()
        {
            _runningCoroutine = StartCoroutine(SevenKeepsRunningCoroutine());
        }

        public void SevenReactsToDarkLight()
        {
            // Stopping matters while the walk coroutine is still waiting for landing. Left
            // running, it would later switch input back to Script and push right, undoing the
            // reset below.
            if (_runningCoroutine != null)
            {
                StopCoroutine(_runningCoroutine);
                _runningCoroutine = null;
            }
            StartCoroutine(SevenReactsToDarkLightCoroutine());
        }

        private IEnumerator SevenKeepsRunningCoroutine()
        {
            var seven = LevelManager.Instance.PlayerInstance.GetComponent<Character>();
            CharacterInputController sevenInput = seven.GetComponent<UniversalCharacterInputController>();
            UIEvents.CutsceneStart.Trigger();
            
            // Any state other than Jumping or Falling ends the wait, so scripted input takes over
            // only once neither state holds.
            while (seven.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Jumping 
                   || seven.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Falling)
            {
                yield return _waitForEndOfFrame;
            }
            
            // Order: Script input type first, then a reset, then rightward movement. The character
            // keeps walking right until SevenReactsToDarkLight resets input.
            sevenInput.ChangeInputType(InputStatus.InputType.Script);
            sevenInput.ResetInput();
            sevenInput.MovementInput = Vector2.right;

            yield return null;
        }
        
        private IEnumerator SevenReactsToDarkLightCoroutine()
        {
            var seven = LevelManager.Instance.PlayerInstance.GetComponent<Character>();
            var sevenInput = seven.GetComponent<UniversalCharacterInputController>();
            
            // Clears the scripted rightward movement and restores the input type before player
            // control is disabled.
            sevenInput.ResetInput();
            sevenInput.ResetInputType();
                
            LevelManager.Instance.SetPlayerControl(false);

            // Pending requests on key 0 are dropped, so the reaction plays next, followed by the
            // empty request.
            seven.NextAnimationDictionary[0].Clear();
            seven.NextAnimationDictionary[0].Add(_darkLightReactionRequest);
            seven.NextAnimationDictionary[0].Add(_emptyAnimationRequest);
            
            // The wait length comes from the serialized Spine asset, not from the queued request,
            // and runs in scaled time.
            yield return new WaitForSeconds(_darkLightReaction.Animation.Duration);
            
            LevelManager.Instance.SetPlayerControl(true);
            UIEvents.CutsceneEnd.Trigger();
            yield return null;
        }
    }
}
