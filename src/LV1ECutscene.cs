/*
 * Plays a one-time scripted scene. The player character walks to a first point, plays a look
 * sequence, walks on toward a deer that runs off, and then gets control back. The trigger starts
 * it only for a collider whose layer is in _activationMask and which has a Character, and
 * _traversed limits it to one start. On load for this scene, ResetElement brings the deer back in
 * its drinking loop. The saved Active value then decides whether the trigger, the deer and
 * _traversed mark the scene as played.
 */
using System.Collections;
using static SelveRa.EvbeLia.CharacterStatus;
using DG.Tweening;
using FMOD.Studio;
using FMODUnity;
using Spine.Unity;
using UnityEngine;
using static SelveRa.EvbeLia.AnimationStructs;
using static SelveRa.EvbeLia.InputStatus;

namespace SelveRa.EvbeLia
{
    [RequireComponent(typeof(Collider2D))]
    public class LV1ECutscene : ActiveElement
    {
        [SerializeField]
        private LayerMask _activationMask;
        
        [SerializeField]
        private SkeletonAnimation _deer;

        [SerializeField]
        private AnimationReferenceAsset _deerEscape;

        [SerializeField]
        private AnimationReferenceAsset _deerDrinkingIdle;

        [SerializeField]
        private Transform _position1;
        
        [SerializeField]
        private Transform _position2;
        
        [EventRef]
        public string _cutsceneSound;

        private Character _seven;

        private Collider2D _collider;

        /// <summary>
        /// Set when the trigger fires, and on load set to the restored Active value. While true,
        /// the trigger ignores entries.
        /// </summary>
        private bool _traversed;
        
        private EventInstance _cutsceneSoundInstance;
        
        AnimationRequest _walkAnimationRequest =
            new AnimationRequest(CharacterAnimationStates.WalkForward, true, 0, 1, .2f, 1, false,
                false);
        AnimationRequest _idleAnimationRequest =
            new AnimationRequest(CharacterAnimationStates.Idle, true, 0, 1, .2f, 1, false,
                false);
        
        AnimationRequest _pickLookStartAnimationRequest =
            new AnimationRequest(CharacterAnimationStates.InteractWithAILeverStart, true, 0, 1, .2f, 1, false,
                false);
        AnimationRequest _pickLookIdleAnimationRequest =
            new AnimationRequest(CharacterAnimationStates.InteractWithAILeverIdle, true, 0, 1, .2f, 1, true,
                false);
        AnimationRequest _pickLookEndAnimationRequest =
            new AnimationRequest(CharacterAnimationStates.InteractWithAILeverEnd, true, 0, 1, .2f, 1, false,
                false);

        AnimationRequest _raiseHandStartAnimationRequest =
            new AnimationRequest(CharacterAnimationStates.RaiseHandStart, true, 0, 1, .2f, 1, false,
                false);
        
        AnimationRequest _raiseHandIdleAnimationRequest =
            new AnimationRequest(CharacterAnimationStates.RaiseHandIdle, true, 0, 1, .2f, 1, true,
                false);
        
        AnimationRequest _approachingAnimationRequest =
            new AnimationRequest(CharacterAnimationStates.ApproachingDeer, true, 0, 1, .2f, 1, false,
                false);

        AnimationRequest _idleAddAnimationRequest =
            new AnimationRequest(CharacterAnimationStates.Idle, true, 0, 1, .2f, 1, true,
                false);

        protected override void Initialization()
        {
            base.Initialization();

            // No player is held until the trigger supplies one.
            _seven = null;

            _collider = GetComponent<Collider2D>();
        }

        protected override void LateInitialization()
        {
            if (!_initialized)
            {
                Active = false;

                _initialized = true;
            }
        }

        protected override void ResetElement()
        {
            _initialized = false;
            
            _seven = null;
                
            // ResetElement leaves _traversed unchanged; OnMMEvent sets it after the reset.
            _collider.enabled = true;
            
            _deer.gameObject.SetActive(true);
            
            // Track 0 loops the drinking animation, so the deer stays idle until the escape clip
            // replaces it.
            _deer.AnimationState.SetAnimation(0, _deerDrinkingIdle, true);
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            // Tests the mask bit for the other collider's layer. A collider on layer 8 passes only
            // if the mask has the bit with value 256 set.
            if (!_traversed && (_activationMask & (1 << other.gameObject.layer)) != 0)
            {
                // TryGetComponent writes into _seven. A collider without a Character leaves _seven
                // null, and no switch happens.
                if (other.TryGetComponent(out _seven))
                {
                    _traversed = true;

                    Switch();
                }
            }
        }

        protected override void Switch()
        {
            if (!Active)
            {
                Active = true;

                // The trigger is disabled, so later entries do nothing once the scene has started.
                _collider.enabled = false;
                
                UIEvents.CutsceneStart.Trigger();
                
                InputDeviceManager.Instance.HideCursorForCutscene();
                
                StartCoroutine(CutsceneCoroutine());
            }
            else
            {
                Active = false;
            }
        }

        private IEnumerator CutsceneCoroutine()
        {
            _seven.SetFlipScriptMode(1, true);
            
            // A new FMOD instance is created and started on each run.
            _cutsceneSoundInstance = RuntimeManager.CreateInstance(_cutsceneSound);
            
            _cutsceneSoundInstance.start();
            
            yield return new WaitForEndOfFrame();
            
            // The Ready mode is applied at once and also requested as the next mode, with Idle as
            // the next action state.
            _seven.CharacterMode.ChangeState(CharacterModes.Ready);
            _seven.NextCharacterMode = CharacterModes.Ready;
            _seven.NextCharacterState = CharacterActionStates.Idle;

            _seven.SetFlipScriptMode(1, false);
            
            yield return new WaitForEndOfFrame();
            
            _seven.NextAnimationDictionary[0].Clear();
            _seven.NextAnimationDictionary[0].Add(_idleAnimationRequest);
            
            _seven.NextAnimationDictionary[0].Clear();
            _seven.NextAnimationDictionary[0].Add(_walkAnimationRequest);
            
            // The coroutine waits for the full 2 s linear move to _position1's x; only x changes.
            yield return _seven.transform.DOMoveX(_position1.position.x, 2f).SetEase(Ease.Linear).WaitForCompletion();
            
            // Requests from here on are added without clearing, so each queues after what is
            // already under key 0.
            _seven.NextAnimationDictionary[0].Add(_idleAnimationRequest);
            
            yield return new WaitForSeconds(1f);
            
            _seven.NextAnimationDictionary[0].Add(_pickLookStartAnimationRequest);
            _seven.NextAnimationDictionary[0].Add(_pickLookIdleAnimationRequest);

            yield return new WaitForSeconds(4f);
            
            _seven.NextAnimationDictionary[0].Add(_pickLookEndAnimationRequest);
            _seven.NextAnimationDictionary[0].Add(_idleAddAnimationRequest);
            
            yield return new WaitForSeconds(1f);
            
            _seven.NextAnimationDictionary[0].Add(_walkAnimationRequest);
            
            // Not awaited. The deer escape starts 1.3 s into this 3.4 s move, and the approaching
            // request is added at 3 s, 0.4 s before the move ends.
            _seven.transform.DOMoveX(_position2.position.x, 3.4f);
            
            yield return new WaitForSeconds(1.3f);

            // The escape clip replaces the drinking loop on track 0 and plays once.
            _deer.AnimationState.SetAnimation(0, _deerEscape, false);
            
            yield return new WaitForSeconds(1.7f);
            
            _seven.NextAnimationDictionary[0].Add(_approachingAnimationRequest);
            _seven.NextAnimationDictionary[0].Add(_idleAddAnimationRequest);

            InputDeviceManager.Instance.DeviceFXManager.StartVibrationPulse(VibrationPulseType.TinyFineImpact,
                VibrationPriority.Cutscene);
            
            // After 11 s the deer object is hidden and the player is given control back.
            yield return new WaitForSeconds(11f);

            _deer.gameObject.SetActive(false);

            _seven.SetFlipScriptMode(1, true);
            
            LevelManager.Instance.SetPlayerControl(true);
            
            UIEvents.CutsceneEnd.Trigger();
            
            InputDeviceManager.Instance.ShowCursorAfterCutscene();
        }
        
        public override void OnMMEvent(GameEvents.LoadGame eventType)
        {
            if (eventType.PathScene != "")
            {
                if (!eventType.PathScene.Equals(gameObject.scene.path))
                {
                    return;
                }
            }

            ResetElement();
            
            LateInitialization();

            // Both branches set the trigger, the deer and _traversed from Active. With no saved
            // entry, Active is false: the trigger is on, the deer shown and the scene can play
            // again. A saved true hides the deer and disables the trigger.
            if (eventType.GameSave.ActiveElementsDictionary.TryGetValue(ElementID, out var active))
            {
                Active = active;

                _collider.enabled = !Active;
                _deer.gameObject.SetActive(!Active);

                _traversed = Active;
            }
            else
            {
                Active = false;

                _collider.enabled = !Active;
                _deer.gameObject.SetActive(!Active);

                _traversed = Active;
            }
        }
    }
}
