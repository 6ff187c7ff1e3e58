/*
 * Runs the opening arrival of the I0b character. When a level starts with a cutscene, it spawns
 * the I0b prefab where the current player stands, hides that player object and makes I0b the
 * level's player. A coroutine then scripts the entrance before handing control back. A LoadGame
 * event performs the same swap but gives control at once, while StopGame hands the player slot and
 * camera back and destroys the spawned I0b. A death on the playable-character layer reports the
 * prologue death achievement.
 */
using System.Collections;
using DG.DeExtensions;
using MoreMountains.Tools;
using UnityEngine;

namespace SelveRa.EvbeLia
{
    public class LV0ACutscene_1 : MonoBehaviour,
        MMEventListener<GameEvents.StartLevelWithCutscene>,
        MMEventListener<GameEvents.StopGame>,
        MMEventListener<GameEvents.LoadGame>,
        MMEventListener<GameEvents.CharacterDeathEvent>
    {
        #region FIELDS AND PROPERTIES
        [SerializeField] private GameObject _i0bPrefab;
        [SerializeField] private Transform _startTransform;
        [SerializeField] private Transform _endTransform;
        [SerializeField] private Barrier _barrier;
        [SerializeField] private Collider2D _saveCollider;
        [SerializeField] private Spine.Unity.AnimationReferenceAsset _entranceAnimation;

        private GameObject _i0bInstance;
        private GameObject _sevenInstance;
        private Character _i0bCharacter;

        /// <summary>
        /// Layer 0 queue entries used by the arrival coroutine, which clears the queue before
        /// adding one, so only that request is pending.
        /// </summary>
        private AnimationStructs.AnimationRequest _introAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.i0BEntranceCutscene, false, 0f, 1f, 0.2f, 1f, false, false);
        private AnimationStructs.AnimationRequest _idleAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.Idle, true, 0f, 1f, 0.2f, 1f, false, false);
        private AnimationStructs.AnimationRequest _pickLookStartAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.InteractWithAILeverStart, true, 0f, 1f, 0.2f, 1f, false, false);
        private AnimationStructs.AnimationRequest _pickLookIdleAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.InteractWithAILeverIdle, true, 0f, 1f, 0.2f, 1f, true, false);
        private AnimationStructs.AnimationRequest _pickLookEndAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.InteractWithAILeverEnd, true, 0f, 1f, 0.2f, 1f, false, false);
        private AnimationStructs.AnimationRequest _idleAddAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.Idle, true, 0f, 1f, 0.2f, 1f, true, false);



        #endregion FIELDS AND PROPERTIES

        #region EVENT SUBSCRIPTIONS 

        #region OnEnable / OnDisable
        private void OnEnable()
        {
            // Each listener started here is stopped in OnDisable, so a disabled object reacts to
            // none of the four events.
            this.MMEventStartListening<GameEvents.StartLevelWithCutscene>();
            this.MMEventStartListening<GameEvents.StopGame>();
            this.MMEventStartListening<GameEvents.LoadGame>();
            this.MMEventStartListening<GameEvents.CharacterDeathEvent>();
        }

        private void OnDisable()
        {
            this.MMEventStopListening<GameEvents.StartLevelWithCutscene>();
            this.MMEventStopListening<GameEvents.StopGame>();
            this.MMEventStopListening<GameEvents.LoadGame>();
            this.MMEventStopListening<GameEvents.CharacterDeathEvent>();
        }
        #endregion OnEnable / OnDisable

        public void OnMMEvent(GameEvents.StartLevelWithCutscene eventType)
        {
            // I0b is spawned before PlayerInstance is reassigned, so the position read here still
            // belongs to the original player object.
            _i0bInstance = Instantiate(_i0bPrefab, LevelManager.Instance.PlayerInstance.transform.position, Quaternion.identity);
            _i0bCharacter = _i0bInstance.GetComponent<Character>();
            _sevenInstance = LevelManager.Instance.PlayerInstance;

            // The original player is only deactivated and kept in _sevenInstance, so StopGame can
            // hand the player slot back to it.
            _sevenInstance.SetActive(false);
            LevelManager.Instance.PlayerInstance = _i0bInstance;

            StartCoroutine(I0bArrivalCoroutine());
        }

        public void OnMMEvent(GameEvents.LoadGame eventType)
        {
            // Stops an arrival still in progress so its timed steps cannot run over the loaded
            // state, and turns the save collider back on in case the coroutine was interrupted
            // while it was off.
            StopAllCoroutines();
            _saveCollider.enabled = true;
            _i0bInstance = Instantiate(_i0bPrefab, LevelManager.Instance.PlayerInstance.transform.position, Quaternion.identity);
            _i0bCharacter = _i0bInstance.GetComponent<Character>();
            _sevenInstance = LevelManager.Instance.PlayerInstance;

            _sevenInstance.SetActive(false);
            LevelManager.Instance.PlayerInstance = _i0bInstance;

            // Unlike the cutscene path, control and camera go to I0b at once, with no entrance
            // sequence and no speedrun timer start.
            GameEvents.RegisterControlledCharacter.Trigger(_i0bCharacter);
            GameEvents.ChangeTargetOnCamera.Trigger(_i0bInstance);
            LevelManager.Instance.SetPlayerControl(true);
        }

        private IEnumerator I0bArrivalCoroutine()
        {
            SoundManager.Instance.FadeInVFX();
            _i0bInstance.transform.position = _startTransform.position;

            LevelManager.Instance.SetPlayerControl(false);

            // Traced with a 3 s entrance clip: the barrier switches at 8 s and the intro is queued
            // at 12 s. Idle is queued at about 14.8 s and control returns at about 15.3 s, plus a
            // frame.
            yield return new WaitForSeconds(8f);
            _barrier.ForceBarrierSwitch();

            yield return new WaitForSeconds(4f);
            _i0bCharacter.NextAnimationDictionary[0].Clear();
            _i0bCharacter.NextAnimationDictionary[0].Add(_introAnimationRequest);

            yield return new WaitForEndOfFrame();

            // Only X is moved to the end mark, one frame after the intro request was queued; Y and
            // Z keep their current values.
            _i0bCharacter.transform.position = _i0bCharacter.transform.position.SetX(_endTransform.position.x);

            // Waiting 0.2 s less than the clip means idle is queued shortly before the entrance
            // animation's length has elapsed.
            yield return new WaitForSeconds(_entranceAnimation.Animation.Duration - 0.2f);
            _i0bCharacter.NextAnimationDictionary[0].Clear();
            _i0bCharacter.NextAnimationDictionary[0].Add(_idleAnimationRequest);
            GameEvents.ChangeTargetOnCamera.Trigger(_i0bInstance);
            // This is the second forced switch of the same barrier, so across the sequence it is
            // switched twice.
            _barrier.ForceBarrierSwitch();
            // The save collider is off for half a second and ends enabled, the same state LoadGame
            // and StopGame leave it in.
            _saveCollider.enabled = false;
            yield return new WaitForSeconds(0.5f);
            _saveCollider.enabled = true;
            LevelManager.Instance.SetPlayerControl(true);
            UIEvents.StartSpeedrunTimer.Trigger();

            yield return null;
        }

        public void OnMMEvent(GameEvents.StopGame eventType)
        {
            StopAllCoroutines();
            _saveCollider.enabled = true;
            // Hands the player slot and camera target back to the stored original player before
            // destroying the spawned I0b.
            LevelManager.Instance.PlayerInstance = _sevenInstance;
            GameEvents.ChangeTargetOnCamera.Trigger(_sevenInstance);
            Destroy(_i0bInstance);
        }

        public void OnMMEvent(GameEvents.CharacterDeathEvent eventType)
        {
            // Only deaths whose target is on the playable-character layer count; any other death
            // is ignored.
            if (eventType.Target.layer == GameLayersAndTags.L_PLAYABLE_CHARACTER)
            {
                AchievementEvent.CheckObtain.Trigger(AchievementEvent.AchievementTypes.PrologueDeath);
            }
        }
        #endregion EVENT SUBSCRIPTIONS 
    }
}
