/*
 * Runs a hiding sequence when the player enters this element's trigger. An enemy taken from a
 * spawner is walked to a search point and plays a search animation. Meanwhile the player is made
 * to flinch, walk to a hiding point and hold the hide input for ten seconds. The trigger caches
 * the player's components and calls Switch, which disables the trigger and starts both coroutines
 * side by side. On load for this scene, the element re-arms and then takes its played state from
 * the save.
 */
using static SelveRa.EvbeLia.CharacterStatus;
using DG.Tweening;
using FMOD.Studio;
using FMODUnity;
using Spine.Unity;
using System.Collections;
using UnityEngine;
using static SelveRa.EvbeLia.AnimationStructs;
using static SelveRa.EvbeLia.InputStatus;

namespace SelveRa.EvbeLia
{
    [RequireComponent(typeof(Collider2D))]
    public class LV1CCutsceneEnemy : ActiveElement
    {
        /// <summary>
        /// The enemy is its current instance, taken when the sequence starts, so the spawner must
        /// already hold one.
        /// </summary>
        [SerializeField]
        private EnemySpawner _enemySpawner;

        /// <summary>
        /// The player is walked right until its x reaches this point.
        /// </summary>
        [SerializeField]
        private Transform _hidePoint;

        /// <summary>
        /// The enemy is walked left until its x reaches this point.
        /// </summary>
        [SerializeField]
        private Transform _searchPoint;

        [SerializeField]
        private AnimationReferenceAsset _sevenJumpscare;

        [SerializeField]
        private AnimationReferenceAsset _sevenSneakyIdleToIdle;

        /// <summary>
        /// Enabled only while the player is walked to and held at the hiding point. It is off after
        /// initialization, after a reset and once the hide ends.
        /// </summary>
        [SerializeField]
        private Collider2D _forceWalkCollider;

        [EventRef]
        public string _audioEvent = "";

        private Character _seven;

        private MainCharacterAnimationControllerV2 _animationController;

        private Collider2D _collider;

        private UniversalCharacterInputController _sevenInputController;

        AnimationRequest _enemyAlertStart =
            new AnimationRequest(CharacterAnimationStates.SearchStart, false, 0, 1, .2f, 1, false,
                false);
        
        AnimationRequest _enemyAlertIdle =
            new AnimationRequest(CharacterAnimationStates.SearchFrontIdle, true, 0, 1, .2f, 1, true,
                false);
        
        AnimationRequest _enemyAlertEnd =
            new AnimationRequest(CharacterAnimationStates.SearchFrontEnd, false, 0, 1, 0, 1, false,
                false);
        
        AnimationRequest _searchEmptyAnimationRequest =
            new AnimationRequest(CharacterAnimationStates.Empty, false, 0, 1, .2f, 1, true,
                true);
        
        AnimationRequest _sevenJumpscareAnimation =
            new AnimationRequest(CharacterAnimationStates.Jumpscare, false, 0, 1, .2f, 1, false,
                false);
        
        AnimationRequest _sevenJumpscareToSneakyAnimation =
            new AnimationRequest(CharacterAnimationStates.JumpscareToSneaky, false, 0, 1, 0, 1, true,
                true);
        
        AnimationRequest _sevenSneakyWalkToSneakyIdleAnimation =
            new AnimationRequest(CharacterAnimationStates.SneakyWalkToSneakyIdle, false, 0, 1, .2f, 1, false,
                false);
        
        AnimationRequest _sevenSneakyIdleAnimation =
            new AnimationRequest(CharacterAnimationStates.SneakyIdle, true, 0, 1, 0, 1, true,
                false);
        
        AnimationRequest _sevenSneakyIdleToIdleAnimation =
            new AnimationRequest(CharacterAnimationStates.SneakyIdleToIdle, false, 0, 1, .2f, 1, false,
                false);

        protected override void Initialization()
        {
            base.Initialization();

            // The required trigger collider that starts the sequence.
            _collider = GetComponent<Collider2D>();
            
            _forceWalkCollider.enabled = false;
        }

        protected override void LateInitialization()
        {
            if (!_initialized)
            {
                Active = false;

                // The trigger is armed with it, also again after a load that leaves the scene unplayed.
                _collider.enabled = true;

                _initialized = true;
            }
        }

        protected override void ResetElement()
        {
            // Clearing _initialized lets the next LateInitialization re-arm the trigger and set
            // Active to false.
            _initialized = false;
            
            _forceWalkCollider.enabled = false;
        }

        public override void Switch(InteractiveElement activator)
        {
            Switch();
        }

        public override void Switch(ActiveElement activator)
        {
            Switch();
        }

        protected override void Switch()
        {
            if (!Active)
            {
                Active = true;

                // A disabled collider raises no trigger events, so further player entries cannot
                // reach Switch while the sequence is active.
                _collider.enabled = false;

                StartCoroutine(FirstEnemyCoroutine());

                StartCoroutine(SevenHidingCoroutine());
            }
            else
            {
                // Reached only through the switch overloads while active, since the trigger is off
                // then.
                Active = false;
            }
        }

        private IEnumerator FirstEnemyCoroutine()
        {
            UIEvents.CutsceneStart.Trigger();
            
            InputDeviceManager.Instance.HideCursorForCutscene();
            
            Character enemy = _enemySpawner.GetCurrentObjectInstance().GetComponent<Character>();
            
            UniversalCharacterInputController enemyInputController = enemy.GetComponent<UniversalCharacterInputController>();
            
            // The enemy is put under scripted input with its inputs cleared before a movement
            // vector is fed to it.
            enemyInputController.ChangeInputType(InputType.Script);
            
            enemyInputController.ResetInput();

            // Vector2.left / 2 is (-0.5, 0): half input to the left.
            enemyInputController.MovementInput = Vector2.left/2;

            // Checked each frame. The loop ends once the enemy's x is at or left of the search
            // point.
            while (enemy.transform.position.x > _searchPoint.position.x)
            {
                yield return new WaitForEndOfFrame();
            }

            enemyInputController.MovementInput = Vector2.zero;
            
            yield return new WaitForSeconds(.2f);
            
            // The start request and a looping idle are queued under key 1 for 4 s. They are then
            // replaced by the end request and an empty one.
            enemy.NextAnimationDictionary[1].Clear();
            enemy.NextAnimationDictionary[1].Add(_enemyAlertStart);
            enemy.NextAnimationDictionary[1].Add(_enemyAlertIdle);

            yield return new WaitForSeconds(4f);
            
            enemy.NextAnimationDictionary[1].Clear();
            enemy.NextAnimationDictionary[1].Add(_enemyAlertEnd);
            enemy.NextAnimationDictionary[1].Add(_searchEmptyAnimationRequest);
            
            yield return new WaitForSeconds(1f);
            
            // Aim held down and to the left, (-1, -1), for 4 s, before all input is reset and the
            // enemy's normal input type is restored.
            enemyInputController.AimInput = new Vector2(-1, -1);
            
            yield return new WaitForSeconds(4f);
            
            enemyInputController.ResetInput();
            
            enemyInputController.ResetInputType();
            
            yield return null;
        }

        private IEnumerator SevenHidingCoroutine()
        {
            // Expects _seven and _sevenInputController to have been cached by OnTriggerEnter2D
            // before Switch runs.
            _sevenInputController.ChangeInputType(InputType.Script);
            
            _sevenInputController.ResetInput();
            
            // A new FMOD instance is placed at the player's position on each run and released at
            // the end of this coroutine.
            EventInstance _audioInstance = RuntimeManager.CreateInstance(_audioEvent);
            
            _audioInstance.set3DAttributes(RuntimeUtils.To3DAttributes(_seven.transform.position));
            
            _audioInstance.start();
            
            _seven.NextAnimationDictionary[2].Clear();
            _seven.NextAnimationDictionary[2].Add(_sevenJumpscareAnimation);
            _seven.NextAnimationDictionary[2].Add(_searchEmptyAnimationRequest);

            // Walking starts half a second before the jumpscare clip ends. A 1.5 s clip gives a 1
            // s wait.
            yield return new WaitForSeconds(_sevenJumpscare.Animation.Duration - .5f);
            
            _forceWalkCollider.enabled = true;
            
            _sevenInputController.MovementInput = Vector2.right;
            
            // Full right input, checked each frame, until the player's x reaches the hide point.
            while (_seven.transform.position.x < _hidePoint.position.x)
            {
                yield return new WaitForEndOfFrame();
            }
            
            InputDeviceManager.Instance.DeviceFXManager.StartVibrationPulse(VibrationPulseType.TinyFineImpact,
                VibrationPriority.Cutscene);
            
            _seven.NextAnimationDictionary[2].Clear();
            _seven.NextAnimationDictionary[2].Add(_sevenSneakyWalkToSneakyIdleAnimation);
            _seven.NextAnimationDictionary[2].Add(_sevenSneakyIdleAnimation);

            _sevenInputController.MovementInput = Vector2.zero;

            // Movement is zeroed for one frame, then Hide is Down for one frame and Pressed after
            // that. This gives the input controller a press followed by a hold, released as Free
            // after 10 s.
            yield return new WaitForEndOfFrame();
            
            _sevenInputController.Hide = InputButtonStatus.Down;

            yield return new WaitForEndOfFrame();
            
            _sevenInputController.Hide = InputButtonStatus.Pressed;
            
            yield return new WaitForSeconds(10);
            
            _sevenInputController.Hide = InputButtonStatus.Free;
            
            _seven.NextAnimationDictionary[2].Clear();
            _seven.NextAnimationDictionary[2].Add(_sevenSneakyIdleToIdleAnimation);
            _seven.NextAnimationDictionary[2].Add(_searchEmptyAnimationRequest);

            // The force-walk collider goes off as the player leaves the hidden pose.
            _forceWalkCollider.enabled = false;
            
            // Waits the length of the sneaky-idle-to-idle clip, so control returns only after that
            // animation.
            yield return new WaitForSeconds(_sevenSneakyIdleToIdle.Animation.Duration);
            
            _sevenInputController.ResetInputType();

            // Pairs with the CutsceneStart raised in FirstEnemyCoroutine.
            UIEvents.CutsceneEnd.Trigger();
            
            InputDeviceManager.Instance.ShowCursorAfterCutscene();
            
            _audioInstance.release();
            
            yield return null;
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            if (other.CompareTag(GameLayersAndTags.T_PLAYER))
            {
                _seven = other.GetComponent<Character>();

                _animationController = other.GetComponent<MainCharacterAnimationControllerV2>();
                
                _sevenInputController = other.GetComponent<UniversalCharacterInputController>();
                
                Switch();
            }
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

            // With a saved entry, the played state is restored and the trigger stays on only if
            // the sequence has not been played. With no entry, LateInitialization has already left
            // it inactive with the trigger on.
            if (eventType.GameSave.ActiveElementsDictionary.TryGetValue(ElementID, out var active))
            {
                Active = active;

                _collider.enabled = !Active;
            }
        }
    }
}
