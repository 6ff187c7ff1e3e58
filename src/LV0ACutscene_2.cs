/*
 * Plays a cutscene when a player-tagged collider enters this trigger. It starts a timeline and
 * runs a coroutine that takes over the character, runs it right for a fixed time and queues a
 * throw-to-the-ground animation before returning normal mode. _active blocks re-triggering until a
 * LoadGame event calls ResetElements, which also stops the coroutine and undoes the Z shift
 * applied by SignalFinish. SignalRestart pauses the timeline and, from its second call on, ends
 * the cutscene UI.
 */
using System.Collections;
using MoreMountains.Tools;
using UnityEngine;
using UnityEngine.Playables;

namespace SelveRa.EvbeLia
{
    [RequireComponent(typeof(Collider2D))]
    public class LV0ACutscene_2 : MonoBehaviour,
        MMEventListener<GameEvents.LoadGame>
    {
        #region FIELDS AND PROPERTIES
        [SerializeField] private PlayableDirector _playableDirector;

        /// <summary>
        /// Together these set the scripted run distance: with the defaults, 5 units/s for 0.75 s
        /// moves the character about 3.75 units right.
        /// </summary>
        [SerializeField][Min(0)] private float _i0bSpeed = 5f;
        [SerializeField][Min(0)] private float _i0bRunDuration = 0.75f;

        [Space]
        [SerializeField] private Transform _originalSentinelPivot1;
        [SerializeField] private Transform _originalSentinelPivot2;

        [SerializeField] private Transform _corruptedSentinelPivot1;
        [SerializeField] private Transform _corruptedSentinelPivot2;

        private Character _i0b;
        private bool _active;
        private Coroutine _cutsceneCoroutine;

        private Vector3 _oS1StartPosition;
        private Vector3 _oS2StartPosition;
        private Vector3 _cS1StartPosition;
        private Vector3 _cS2StartPosition;

        /// <summary>
        /// Fixed waits used by the coroutine: one after a scripted flip, and one after queuing the
        /// throw animation before normal mode returns.
        /// </summary>
        private const float _FLIP_ANIMATION_DURATION = 0.333f;
        private const float _JUMP_ANIMATION_DURATION = 15.3f;

        private bool _firstTime;
        #endregion FIELDS AND PROPERTIES

        #region INITIALIZATION
        /// <summary>
        /// Records the starting world positions of the four sentinel pivots and marks the next
        /// SignalRestart call as the first.
        /// </summary>
        private void Start()
        {
            _firstTime = true;
            _oS1StartPosition = _originalSentinelPivot1.position;
            _oS2StartPosition = _originalSentinelPivot2.position;
            _cS1StartPosition = _corruptedSentinelPivot1.position;
            _cS2StartPosition = _corruptedSentinelPivot2.position;
        }

        private void ResetElements()
        {
            _i0b = null;
            _active = false;

            if (_cutsceneCoroutine != null)
            { StopCoroutine(_cutsceneCoroutine); }

            // Undoes SignalFinish by subtracting the current Z. After one finish Z is -15, and
            // after two it is -30; either way it returns to 0.
            if (transform.position.z != 0f)
            { transform.position = transform.position - (Vector3.forward * transform.position.z); }
        }
        #endregion INITIALIZATION

        #region OCCURRANCES

        private void OnTriggerEnter2D(Collider2D other)
        {
            // _active is set once the cutscene starts and is cleared only by ResetElements, so
            // later player contacts do nothing until then.
            if (other.CompareTag(GameLayersAndTags.T_PLAYER) && !_active)
            {
                UIEvents.CutsceneStart.Trigger();
                InputDeviceManager.Instance.HideCursorForCutscene();
                _playableDirector.Play();

                // The character comes from the collider that entered, so the coroutine drives
                // whichever player object touched the trigger.
                _i0b = other.gameObject.GetComponent<Character>();
                _cutsceneCoroutine = StartCoroutine(StartSentinelAiming());
                _active = true;
            }
        }

        private IEnumerator StartSentinelAiming()
        {
            float timer = 0;

            // Waits out any jump or fall, so script mode is only requested once the character is
            // in neither airborne state.
            while (_i0b.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Falling || _i0b.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Jumping)
            { yield return null; }

            _i0b.NextCharacterMode = CharacterStatus.CharacterModes.Script;

            yield return null;

            // A character facing -1 is turned to +1 and given the flip duration before running;
            // one already facing +1 starts at once.
            if (_i0b.IsFlip() == -1)
            {
                _i0b.SetFlipScriptMode(1, true);
                yield return new WaitForSeconds(_FLIP_ANIMATION_DURATION);
            }

            _i0b.NextCharacterState = CharacterStatus.CharacterActionStates.Running;

            _i0b.NextAnimationDictionary[0].Clear();
            _i0b.NextAnimationDictionary[0].Add(new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.RunForward, true, 0f, 1f, 0.2f, 1f, false, false));

            while (timer < _i0bRunDuration)
            {
                // Movement uses frame time and the timer is checked before each step, so the last
                // frame can carry the total slightly past speed times duration.
                _i0b.transform.position += Vector3.right * _i0bSpeed * Time.deltaTime;
                timer += Time.deltaTime;
                yield return null;
            }

            _i0b.NextAnimationDictionary[0].Clear();
            _i0b.NextAnimationDictionary[0].Add(new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.Idle, true, 0f, 1f, 0.2f, 1f, false, false));
            // Layer 7 gets the throw followed by an Empty request, while layer 0 returns to idle.
            _i0b.NextAnimationDictionary[7].Clear();
            _i0b.NextAnimationDictionary[7].Add(new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.ThrowOnTheGround, false, 0f, 1f, 0.2f, 1f, false, false));
            _i0b.NextAnimationDictionary[7].Add(new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.Empty, false, 0f, 1f, 0.2f, 1f, true, true));

            yield return new WaitForSeconds(_JUMP_ANIMATION_DURATION);
            _i0b.NextCharacterState = CharacterStatus.CharacterActionStates.Idle;
            _i0b.NextCharacterMode = CharacterStatus.CharacterModes.Normal;
        }

        #endregion OCCURRANCES

        #region EVENT SUBSCRIPTIONS 

        #region OnEnable / OnDisable
        private void OnEnable()
        {
            this.MMEventStartListening<GameEvents.LoadGame>();
        }

        private void OnDisable()
        {
            this.MMEventStopListening<GameEvents.LoadGame>();
        }
        #endregion OnEnable / OnDisable

        public void SignalRestart()
        {
            // The timeline is paused on every call; the first call does nothing else but clear
            // _firstTime.
            _playableDirector.Pause();

            //IF IT'S NOT THE FIRST TIME THE CUTSCENE IS RUNNING WE RESUME THE GAME
            if (!_firstTime)
            {
                UIEvents.CutsceneEnd.Trigger();
                InputDeviceManager.Instance.ShowCursorAfterCutscene();
            }
            else
            {
                _firstTime = false;
            }
        }

        public void SignalFinish()
        {
            // Each call pushes this object 15 units along negative Z; ResetElements on LoadGame
            // brings Z back to 0.
            transform.position = transform.position + (Vector3.forward * -15f);
        }

        public void OnMMEvent(GameEvents.LoadGame eventType)
        {
            ResetElements();
        }
        #endregion EVENT SUBSCRIPTIONS 
    }
}
