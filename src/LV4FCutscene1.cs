/*
 * Plays a cutscene when the playable character enters this trigger while the element is inactive;
 * the collider is then disabled so it fires once until ResetElement. The coroutine spawns two dark
 * light agents and makes the character's next death simulated. Once the character is Dead, it
 * sends the agents along the final path, fades to white, moves and resets the character and frees
 * the companion. It then waits for Script and then Normal mode, spawns the final dark lights, and
 * plays a raise-after-fall animation in Script mode before returning to Normal. The helper
 * coroutines poll at each end of frame until the character's mode or animation track reaches the
 * requested state.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SelveRa.EvbeLia
{
    [RequireComponent(typeof(Collider2D))]
    public class LV4FCutscene1 : InteractiveElement
    {
        /// <summary>
        /// Set when the character enters the trigger and used by every step of the cutscene.
        /// </summary>
        private Character _seven;
        private Collider2D _collider;
        [SerializeField] private List<DarkLightSpawnerV2> _darklightFinalSpawners = new List<DarkLightSpawnerV2>();
        [SerializeField] private DarkLightSpawnerV2 _darklightSpawnerL;
        [SerializeField] private DarkLightSpawnerV2 _darklightSpawnerR;
        [SerializeField] private DarkLightPath _darkLightFinalPath;
        [SerializeField] private float _fadeOutTime = 2f;
        [SerializeField] private float _delayFadeOut = 3f;
        [Space] [SerializeField] private Transform _positionToFadeout;
        [SerializeField] private GameObject _cutsceneLV4F4;

        private AnimationStructs.AnimationRequest _idleAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.Idle, true, 0f, 1f, 0.2f, 1f);
        private AnimationStructs.AnimationRequest _raiseAfterFallAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.RaiseAfterFall, false, 0f, 1f, 0.2f, 1f);
        /// <summary>
        /// Queued after the raise animation so that the override track is released.
        /// </summary>
        private AnimationStructs.AnimationRequest _emptyAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.Empty, false, 0f, 1f, 0.2f, 1f, true, true);
        /// <summary>
        /// Cached once and reused by every polling loop, instead of allocating a new wait each
        /// frame.
        /// </summary>
        private WaitForEndOfFrame _waitForEndOfFrame = new WaitForEndOfFrame();

        private Coroutine _mainCutSceneCoroutine;

        protected override void LateInitialization()
        {
            base.LateInitialization();
            _collider = GetComponent<Collider2D>();
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            if (other.gameObject.layer == GameLayersAndTags.L_PLAYABLE_CHARACTER && !Active)
            {
                _seven = other.gameObject.GetComponent<Character>();
                _mainCutSceneCoroutine = StartCoroutine(PlayCutscene());
                // Together with the Active check, disabling the collider stops the cutscene from
                // starting again; ResetElement turns it back on.
                _collider.enabled = false;
            }
        }

        protected override void ResetElement()
        {
            base.ResetElement();
            _cutsceneLV4F4.SetActive(false);
            _collider.enabled = true;
        }

        private IEnumerator PlayCutscene()
        {
            Activate();
            UIEvents.CutsceneStart.Trigger();
            
            var darkLightAgentL = _darklightSpawnerL.SpawnObject().GetComponent<DarkLightAgentV2>();
            var darkLightAgentR = _darklightSpawnerR.SpawnObject().GetComponent<DarkLightAgentV2>();

            // The next death is simulated and the loop below waits for the Dead state. If that
            // state never comes, the cutscene waits forever.
            _seven.gameObject.GetComponent<DieAbility>().SimulateNextDeath();

            while (_seven.CharacterMode.CurrentState != CharacterStatus.CharacterModes.Dead)
            {
                yield return _waitForEndOfFrame;
            }
            
            darkLightAgentL.SetDarkLightPath(_darkLightFinalPath);
            darkLightAgentR.SetDarkLightPath(_darkLightFinalPath);
            
            // With the defaults, the agents move for 3 s, then the 2 s white fade runs, so the
            // character is moved 5 s after death.
            yield return new WaitForSeconds(_delayFadeOut);
            
            UIEvents.CameraFadeEvent.Trigger(UIEvents.UIEventTypes.FadeToColor, Color.white, _fadeOutTime);

            yield return new WaitForSeconds(_fadeOutTime);

            GameEvents.StopFollowingTargetOnCamera.Trigger();
            
            // The move happens while the screen is fully white, so the jump is hidden.
            _seven.transform.position = _positionToFadeout.position;
            _seven.ResetCharacter(false);
            SoundManager.Instance.SetEnemyMusic(false);
            
            ((DriveGunEquipment)_seven.GetEquipment()).FreeCompanion();

            // Both states are awaited in order. A Normal state seen before Script does not end the
            // first loop.
            while (_seven.CharacterMode.CurrentState != CharacterStatus.CharacterModes.Script)
            {
                yield return _waitForEndOfFrame;
            }

            while (_seven.CharacterMode.CurrentState != CharacterStatus.CharacterModes.Normal)
            {
                yield return _waitForEndOfFrame;
            }

            yield return new WaitForSeconds(1f);

            foreach (var darkLightSpawner in _darklightFinalSpawners)
            {
                darkLightSpawner.SpawnObject();
            }
            
            // Script mode is forced so the scripted flip and animation can run.
            yield return ChangeSevenMode(CharacterStatus.CharacterModes.Script);

            _seven.SetFlipScriptMode(-1, true);

            yield return SetAndWaitAnimationEnd(_seven, _raiseAfterFallAnimationRequest, AnimationConstants.Tracks.OVERRIDE_MID_1, CharacterStatus.CharacterAnimationStates.RaiseAfterFall);
            
            yield return ChangeSevenMode(CharacterStatus.CharacterModes.Normal);

            yield return null;
        }

        private IEnumerator ChangeSevenMode(CharacterStatus.CharacterModes mode)
        {
            // The request is written again every frame, since the character may not switch on the
            // first frame.
            while (_seven.CharacterMode.CurrentState != mode)
            {
                _seven.NextCharacterMode = mode;
                yield return _waitForEndOfFrame;
            }

            yield return null;
        }
        
        private IEnumerator SetAndWaitAnimationStart(Character character, AnimationStructs.AnimationRequest animationRequest, AnimationConstants.Tracks track, CharacterStatus.CharacterAnimationStates animationState)
        {
            // Clearing the queue first leaves this request as the only one on the track.
            character.NextAnimationDictionary[(int)track].Clear();
            character.NextAnimationDictionary[(int)track].Add(animationRequest);
            while (!character.CurrentAnimationStateDictionary.ContainsKey((int)track) || character.CurrentAnimationStateDictionary[(int)track] != animationState)
            {
                yield return _waitForEndOfFrame;
            }

            yield return null;
        }

        private IEnumerator SetAndWaitAnimationEnd(Character character, AnimationStructs.AnimationRequest animationRequest, AnimationConstants.Tracks track, CharacterStatus.CharacterAnimationStates animationState)
        {
            float timer = 0f;
            
            character.NextAnimationDictionary[(int)track].Clear();
            character.NextAnimationDictionary[(int)track].Add(animationRequest);
            while (!character.CurrentAnimationStateDictionary.ContainsKey((int)track) || character.CurrentAnimationStateDictionary[(int)track] != animationState)
            {
                yield return _waitForEndOfFrame;
            }

            // The loop stops when the clip's Duration has passed, when the track leaves this
            // state, or when either dictionary loses the track. For example, a 1.5 s clip at 60
            // fps runs about 90 frames.
            while (character.CurrentAnimationDictionary.ContainsKey((int)track) && character.CurrentAnimationStateDictionary.ContainsKey((int)track) && (character.CurrentAnimationStateDictionary[(int)track] == animationState && timer < character.CurrentAnimationDictionary[(int)track].Animation.Duration ))
            {
                // The timer starts only once the state is confirmed, so the time spent waiting for
                // the start does not count toward Duration.
                timer += Time.deltaTime;
                yield return _waitForEndOfFrame;
            }
            
            character.NextAnimationDictionary[(int)track].Clear(); 
            // The empty request hands the override track back after the clip ends.
            character.NextAnimationDictionary[(int)track].Add(_emptyAnimationRequest);
            
            // Adds one more second before the caller returns the character to Normal.
            yield return new WaitForSeconds(1f);
            
            yield return null;
        }
    }
}
