/*
 * Runs a one-time scripted fall for the player character near a factory teleport and stores
 * whether it has played. When the player-tagged object on the playable layer enters the trigger, a
 * coroutine waits until the character is within 3 units of _teleportInFactory. It then plays a
 * sound, queues a scared-then-empty animation on animation key 1 and drops the character by
 * _fallDistance over _fallDuration seconds. The character is held in Script mode for 11 seconds,
 * then returned to Normal mode, and the save trigger is enabled. Progress lives in _end (0 not
 * played, 1 done). SaveGame writes it into the save's Cutscenes table under this object's UUID,
 * and LoadGame reads it back to reset the interaction or jump straight to the finished state.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MoreMountains.Tools;

namespace SelveRa.EvbeLia
{
    [RequireComponent(typeof(Collider2D), typeof(UUID))]
    public class LV2CMicroInteraction1 : MonoBehaviour, MMEventListener<GameEvents.LoadGame>, MMEventListener<GameEvents.SaveGame>
    {
        #region Snippets dictionary: global parameters for all Scripted Characters!
        // Define the type of animation, the looping, the starting timestamp, the timescale, and the crossfade duration:
        private AnimationStructs.AnimationRequest _idleAnimationRequest =
            new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.Idle, true, 0f,
            1f, 0.2f,
            1f, false /*isUninterruptible*/, false /*allowDoubleInstantiation*/);

        /// <summary>
        /// Plays once (not looping) on animation key 1 and is always queued right before the empty
        /// request.
        /// </summary>
        private AnimationStructs.AnimationRequest _scaredAnimationRequest =
            new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.ScaredEnteringHive, false, 0f,
            1f, 0.2f,
            1f, false /*isUninterruptible*/, false /*allowDoubleInstantiation*/);

        /// <summary>
        /// Unlike the other two requests, this one is uninterruptible and allows double
        /// instantiation. It follows the scared request on key 1.
        /// </summary>
        private AnimationStructs.AnimationRequest _emptyAnimationRequest =
            new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.Empty, false, 0f,
            1f, 0.2f,
            1f, true/*isUninterruptible*/, true /*allowDoubleInstantiation*/);
        #endregion

        /// <summary>
        /// FMOD event path. A new instance is created each time the coroutine reaches the fall,
        /// placed at the character's position at that moment.
        /// </summary>
        [FMODUnity.EventRef]
        public string _audioEvent = "";

        /// <summary>
        /// One cached yield instruction reused by every end-of-frame wait, so no new one is made
        /// per frame.
        /// </summary>
        private WaitForEndOfFrame _waitForEndOfFrame = new WaitForEndOfFrame();

        /// <summary>
        /// Saved progress value: 0 until the coroutine finishes, 1 afterwards. Only 0 and 1 are
        /// acted on by LoadGame.
        /// </summary>
        private int _end;

        /// <summary>
        /// Total seconds the character is kept scripted. The idle request starts being queued once
        /// the timer passes 10.5.
        /// </summary>
        private float _animationDuration = 11f;

        [SerializeField, Min(0)] private float _fallDuration = 0.5f;
        [SerializeField, Min(0)] private float _fallDistance = 1.43f;

        /// <summary>
        /// Key into GameSave.Cutscenes, read from the UUID component in Start.
        /// </summary>
        private string _uuid;

        /// <summary>
        /// The character that entered the trigger. It is cleared again only by
        /// ResetMicroInteraction.
        /// </summary>
        private Character _seven;
        /// <summary>
        /// Stays set after the coroutine ends, so the trigger cannot restart the interaction until
        /// a load resets it.
        /// </summary>
        private Coroutine _interactionCoroutine;
        private Collider2D _collider;
        /// <summary>
        /// Reference point for the proximity wait: the fall starts once the character is 3 units or
        /// closer to it.
        /// </summary>
        [SerializeField] private Transform _teleportInFactory;

        /// <summary>
        /// Enabled only when the interaction has finished, or when a load reports it finished.
        /// </summary>
        [SerializeField] private Collider2D _saveTrigger;

        private void Start()
        {
            // These cached values are used by the event handlers and by ResetMicroInteraction.
            _collider = GetComponent<Collider2D>();
            _uuid = GetComponent<UUID>().ID;
            _interactionCoroutine = null;
        }

        /// <summary>
        /// Returns to the not-played state: progress 0, entry collider on, save trigger off, and
        /// any running coroutine stopped and forgotten so the trigger can start a new one.
        /// </summary>
        private void ResetMicroInteraction()
        {
            _end = 0;
            _seven = null;
            _collider.enabled = true;
            _saveTrigger.enabled = false;
            if (_interactionCoroutine != null) 
            {
                StopCoroutine(_interactionCoroutine);
            }
            _interactionCoroutine = null;
        }

        private void OnEnable()
        {
            this.MMEventStartListening<GameEvents.LoadGame>();
            this.MMEventStartListening<GameEvents.SaveGame>();
        }

        private void OnDisable()
        {
            this.MMEventStopListening<GameEvents.LoadGame>();
            this.MMEventStopListening<GameEvents.SaveGame>();
        }

        private void OnTriggerEnter2D(Collider2D collision)
        {
            // Both the layer and the tag must match; an object with only one of them is ignored.
            if (collision.gameObject.layer == GameLayersAndTags.L_PLAYABLE_CHARACTER &&
                collision.gameObject.CompareTag(GameLayersAndTags.T_PLAYER))
            {
                // Ignores entries while a run is in progress or already finished.
                if (_interactionCoroutine == null)
                {
                    _seven = collision.gameObject.GetComponent<Character>();
                    _interactionCoroutine = StartCoroutine(PlayMicroInteraction());
                }
            }
        }

        private IEnumerator PlayMicroInteraction()
        {
            //Wait until seven is close
            while (Vector2.Distance(_seven.transform.position, _teleportInFactory.position) > 3)
            {
                yield return _waitForEndOfFrame;
            }

            // Initialize timer and initial y position
            float timer = 0;
            // Captured once so every Lerp frame measures from the same start height rather than
            // the already-lowered position.
            float initialYPosition = _seven.transform.position.y;

            FMOD.Studio.EventInstance _audioInstance = FMODUnity.RuntimeManager.CreateInstance(_audioEvent);
            _audioInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(_seven.transform.position));

            // Add scared + empty animations
            if (!_seven.NextAnimationDictionary.ContainsKey(1))
            {
                // Creates the key-1 list when it is missing, so the Clear and Add calls below can
                // index it.
                _seven.NextAnimationDictionary.Add(1,
                    new List<AnimationStructs.AnimationRequest>());
            }

            // Clearing first drops anything already queued on key 1, so the scared request plays
            // next, followed by empty.
            _seven.NextAnimationDictionary[1].Clear();
            _seven.NextAnimationDictionary[1].Add(_scaredAnimationRequest);
            _seven.NextAnimationDictionary[1].Add(_emptyAnimationRequest);

            _audioInstance.start();

            // Perform fall and line them up again
            while (timer < _animationDuration)
            {
                // Linear fall over the first _fallDuration seconds. With the defaults 0.5 s and
                // 1.43, at timer 0.25 the factor is 0.5 and y is initial minus 0.715.
                if (timer < _fallDuration)
                {
                    _seven.transform.position = new Vector3(_seven.transform.position.x,
                                                            Mathf.Lerp(initialYPosition, initialYPosition - _fallDistance, (float)timer / _fallDuration),
                                                            0);
                }
                else if (_seven.transform.position.y != initialYPosition - _fallDistance)
                {
                    // After the fall window, y is pinned to the exact end height, because the last
                    // Lerp frame lands before the factor reaches 1.
                    _seven.transform.position = new Vector3(_seven.transform.position.x,
                                                            initialYPosition - _fallDistance,
                                                            _seven.transform.position.z);
                }

                // When animation is finished: idle
                if (timer > _animationDuration - 0.5f)
                {
                    // Cleared before adding so repeated frames in the last 0.5 s keep a single
                    // idle request on key 0.
                    _seven.NextAnimationDictionary[0].Clear();
                    _seven.NextAnimationDictionary[0].Add(_idleAnimationRequest);
                }

                // Requests Script mode again whenever either the pending or the current mode
                // differs, so the character stays scripted for the whole duration.
                if (_seven.NextCharacterMode != CharacterStatus.CharacterModes.Script || _seven.CharacterMode.CurrentState != CharacterStatus.CharacterModes.Script)
                {
                    _seven.NextCharacterMode = CharacterStatus.CharacterModes.Script;
                }


                // Game-time timer. The loop exits on the first frame that starts with timer at 11
                // or more.
                timer += Time.deltaTime;
                yield return _waitForEndOfFrame;
            }

            // Queued again after the loop because one frame can jump past the last-0.5 s window.
            // For example, a frame going from 10.4 to 11.1 never runs that branch.
            _seven.NextAnimationDictionary[0].Clear();
            _seven.NextAnimationDictionary[0].Add(_idleAnimationRequest);
            // From here, SaveGame records the interaction as done.
            _end = 1;
            _saveTrigger.enabled = true;

            _seven.NextCharacterMode = CharacterStatus.CharacterModes.Normal;

            yield return _waitForEndOfFrame;

            // Released one frame after control returns. FMOD frees a released instance only once
            // it has stopped, so the sound is not cut off.
            _audioInstance.release();

            yield return null;
        }

        /// <summary>
        /// An empty PathScene applies to every scene; otherwise only this object's scene writes its
        /// entry. Any existing value under the UUID is overwritten.
        /// </summary>
        public void OnMMEvent(GameEvents.SaveGame eventType)
        {
            if (eventType.PathScene != "")
            {
                if (!eventType.PathScene.Equals(gameObject.scene.path))
                {
                    return;
                }
            }

            eventType.GameSave.Cutscenes[_uuid] = _end;
        }

        public void OnMMEvent(GameEvents.LoadGame eventType)
        {
            if (eventType.PathScene != "")
            {
                if (!eventType.PathScene.Equals(gameObject.scene.path))
                {
                    return;
                }
            }

            // A missing key or 0 resets the interaction. A value of 1 restores the finished state
            // without replaying: the entry collider is off so it cannot trigger, and the save
            // trigger is on. Any other value leaves the current state unchanged.
            if (eventType.GameSave.Cutscenes.ContainsKey(_uuid))
            {
                if (eventType.GameSave.Cutscenes[_uuid] == 0)
                {
                    ResetMicroInteraction();
                }
                else if (eventType.GameSave.Cutscenes[_uuid] == 1)
                {
                    _collider.enabled = false;
                    _saveTrigger.enabled = true;
                }
            }
            else
            {
                ResetMicroInteraction();
            }
        }
    }
}
