/*
 * Moves a character from this teleporter to a destination transform in a scripted sequence. The
 * sequence walks the character to a local X point on the pad, plays the teleport and idle
 * animations with a small lift, and hides the character while the delay runs. It then places the
 * character at the destination and switches the camera. Before each stage it checks whether the
 * character is being controlled or is dead, and on an abort it undoes what has been set so far.
 * Power comes from the sibling TeleportActiveWrapper, while the sibling visual and sound
 * components play all effects. A ResetElements event stops a sequence that is in progress.
 */
using DG.Tweening;
using MoreMountains.Tools;
using System.Collections;
using UnityEngine;
using GameLayersAndTags = SelveRa.EvbeLia.GameLayersAndTags;
using InputStatus = SelveRa.EvbeLia.InputStatus;
using CameraPriorityConstants = SelveRa.EvbeLia.CameraPriorityConstants;
using CharacterStatus = SelveRa.EvbeLia.CharacterStatus;
using CinemachineBrain = Cinemachine.CinemachineBrain;
using CinemachineVirtualCamera = Cinemachine.CinemachineVirtualCamera;
using AnimationStructs = SelveRa.EvbeLia.AnimationStructs;

namespace SelveRa.EvbeLia
{
    [RequireComponent(typeof(Collider2D))]
    [RequireComponent(typeof(TeleportActiveWrapper))]
    [RequireComponent(typeof(TeleportVisualEffects))]
    [RequireComponent(typeof(TeleportSoundEffects))]
    public class Teleport : InteractiveElement, MMEventListener<GameEvents.ResetElements>
    {
        /// <summary>
        /// True from a successful Activate until FinishTeleporting runs, whether the sequence
        /// completes or aborts.
        /// </summary>
        public bool Teleporting { get; private set; }

        /// <summary>
        /// Added to the destination's world position when the character is placed, so a destination
        /// at (10,3,0) with offset (0,1,0) lands the character at (10,4,0).
        /// </summary>
        [SerializeField] private Vector3 _destinationOffset = Vector3.zero;
        [SerializeField] private bool HardCameraTransition = true;
        /// <summary>
        /// Seconds the character holds the TeleportingIdle animation before it vanishes.
        /// </summary>
        [SerializeField] private float _preTeleportDelay = 1f;
        /// <summary>
        /// Seconds the character stays hidden between vanishing and reappearing at the destination.
        /// </summary>
        [SerializeField] private float _teleportDelay = 1f;

        [Header("Destination variables")]
        [SerializeField] private Transform _destination;
        [SerializeField] private CinemachineVirtualCamera _destinationCamera;

        [Header("Activation variables")]
        [SerializeField, Range(-2f, 2f)] private float _characterRelativeTargetPosition;
        /// <summary>
        /// Only objects whose layer bit is in this mask light the antenna on collision.
        /// </summary>
        [SerializeField] private LayerMask _characterMask;
        /// <summary>
        /// Seconds spent easing the character toward _characterRelativeTargetPosition.
        /// </summary>
        private readonly float TIME_TO_POSITION = 0.5f;

        /// <summary>
        /// These request instances are reused: each stage clears layer 0 of the character's
        /// NextAnimationDictionary and adds one of them.
        /// </summary>
        private AnimationStructs.AnimationRequest _teleportAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.Teleport, false, 0f, 1f, 0.2f, 1f, false, false);
        private AnimationStructs.AnimationRequest _teleportIdleAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.TeleportingIdle, true, 0f, 1f, 0.2f, 1f, false, false);
        private AnimationStructs.AnimationRequest _walkAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.WalkForward, true, 0f, 1f, 0.2f, 1f, false, false);

        /// <summary>
        /// One cached yield instruction, shared by every coroutine here.
        /// </summary>
        private WaitForEndOfFrame _waitForEndOfFrame = new WaitForEndOfFrame();
        private CinemachineBrain _brain;
        private CameraBaseController _controller;
        private TeleportVisualEffects _visualEffects;
        private TeleportSoundEffects _soundEffects;

        /// <summary>
        /// Set only by SetPowered and SetInstantPowered; Activate and the antenna both require it.
        /// </summary>
        private bool _powered;
        /// <summary>
        /// Kept so OnMMEvent can stop the running sequence.
        /// </summary>
        private Coroutine _currentActivatorCoroutine;
        private Tween _liftTween;

        protected override void Initialization()
        {
            base.Initialization();

            _brain = Camera.main.GetComponent<CinemachineBrain>();
            // Left null if _destinationCamera is unset, since ChangeCameraAfterTeleporting
            // allows a null camera.
            _controller = _destinationCamera != null ? _destinationCamera.GetComponent<CameraBaseController>() : null;
            _visualEffects = GetComponent<TeleportVisualEffects>();
            _soundEffects = GetComponent<TeleportSoundEffects>();
            Teleporting = false;

            // Kills a lift tween left over from a previous run when the element is initialized
            // again.
            if (_liftTween != null) _liftTween.Kill();
        }

        public override void Activate(Character activator)
        {
            // A null activator is treated as an error, so callers must always pass the character.
            if (activator == null) { throw new UnityException("Nobody activated this Teleport with UUID: " + ElementID); }

            // Without a destination or power the call does nothing. Active is toggled here, and
            // FinishTeleporting toggles it back on every exit path.
            if (_destination != null && _powered)
            {
                Active = !Active;
                Teleporting = true;

                _currentActivatorCoroutine = StartCoroutine(ScriptedActivation(activator));
            }
        }

        /// <summary>
        /// Applies power with the instant visual change and no sound; TeleportActiveWrapper calls
        /// it at LateInitialization.
        /// </summary>
        public void SetInstantPowered(bool powered)
        {
            _powered = powered;

            if (powered)
            {
                _visualEffects.InstantPowered();
            }
            else
            {
                _visualEffects.InstantShutdown();
            }
        }

        /// <summary>
        /// Applies power with the animated visuals and the on or off sound, for changes made during
        /// play.
        /// </summary>
        public void SetPowered(bool powered)
        {
            _powered = powered;

            if (powered)
            {
                _visualEffects.Powered();
                _soundEffects.PlayTeleportOnEvent();
            }
            else
            {
                _visualEffects.Shutdown();
                _soundEffects.PlayTeleportOffEvent();
            }
        }

        private IEnumerator ScriptedActivation(Character activator)
        {
            // Characters without an OriginalParent are returned under the LevelManager's
            // transform.
            Transform originalParent = activator.OriginalParent == null ? LevelManager.Instance.transform : activator.OriginalParent;
            // Parenting keeps the world position and makes the local-space moves in the later
            // stages relative to the pad.
            activator.transform.SetParent(transform, true);
            activator.NextCharacterMode = CharacterStatus.CharacterModes.Script;
            // Yields to the end of the frame before the first abort check, after the Script mode
            // request.
            yield return _waitForEndOfFrame;

            if (IsCharacterInControlOrDeath(activator))
            {
                FinishTeleporting(activator);
                activator.transform.SetParent(originalParent, true);
                yield break;
            }

            //STEP 1: Character positionate on center
            yield return StartCoroutine(ShiftCharacterToCenter(activator));

            // The first two aborts happen before any effects start, so only Active, Teleporting
            // and the parent need restoring.
            if (IsCharacterInControlOrDeath(activator))
            {
                FinishTeleporting(activator);
                activator.transform.SetParent(originalParent, true);
                yield break;
            }

            //STEP 2: Play animations and delay teleport
            _visualEffects.ActivateTeleport(ElementID);
            _soundEffects.PlayTeleportStartEvent();
            yield return StartCoroutine(SetTeleportRequestAnimation(activator));

            if (IsCharacterInControlOrDeath(activator))
            {
                _visualEffects.DeactivateTeleport(ElementID);
                FinishTeleporting(activator);
                activator.transform.SetParent(originalParent, true);
                // Stops the upward lift so it does not keep moving the aborted character.
                _liftTween.Kill();
                yield break;
            }

            yield return StartCoroutine(SetTeleportIdleAnimation(activator));

            if (IsCharacterInControlOrDeath(activator))
            {
                _visualEffects.DeactivateTeleport(ElementID);
                FinishTeleporting(activator);
                activator.transform.SetParent(originalParent, true);
                yield break;
            }

            //STEP 3: Fire particle system and move character
            _visualEffects.DoTeleportEffect(activator.transform.position);
            _visualEffects.DeactivateTeleport(ElementID);
            GameEvents.StopFollowingTargetOnCamera.Trigger();
            activator.transform.position = new Vector3(activator.transform.position.x, activator.transform.position.y, -20f);
            if (activator.TryGetComponent<Collider2D>(out var collider)) { collider.enabled = false; }
            // Vibration fires only for characters on the playable or controlled layers.
            if (activator.gameObject.layer == GameLayersAndTags.L_PLAYABLE_CHARACTER || activator.gameObject.layer == GameLayersAndTags.L_CONTROLLED_CHARACTER)
            {
                InputDeviceManager.Instance.DeviceFXManager.StartVibrationPulse(InputStatus.VibrationPulseType.MidImpact, InputStatus.VibrationPriority.High);
            }

            yield return new WaitForSeconds(_teleportDelay);

            // Setting the position also replaces the z of -20 with the destination's z plus the
            // offset's z.
            activator.transform.position = _destination.position + _destinationOffset;
            // Reparenting happens before the camera switch and the two end-of-frame yields. The
            // collider and arrival effects follow only after those yields.
            activator.transform.SetParent(originalParent, true);
            ChangeCameraAfterTeleporting(activator);
            yield return _waitForEndOfFrame;
            yield return _waitForEndOfFrame;

            if (activator.TryGetComponent<Collider2D>(out collider)) { collider.enabled = true; }
            _visualEffects.DoTeleportEffect(activator.transform.position);
            _soundEffects.PlayTeleportEndEvent(activator);
            if (activator.gameObject.layer == GameLayersAndTags.L_PLAYABLE_CHARACTER || activator.gameObject.layer == GameLayersAndTags.L_CONTROLLED_CHARACTER)
            {
                InputDeviceManager.Instance.DeviceFXManager.StartVibrationPulse(InputStatus.VibrationPulseType.MidImpact, InputStatus.VibrationPriority.High);
            }

            // Normal mode is requested only if nothing has taken the character over or killed it
            // during the sequence.
            if (!IsCharacterInControlOrDeath(activator))
            {
                activator.NextCharacterMode = CharacterStatus.CharacterModes.Normal;
            }

            FinishTeleporting(activator);

            // Attached elements are switched, with this teleporter as the activator, only after a
            // completed teleport, never on an abort.
            foreach (var element in AttachedElements)
            {
                element.Switch(this);
            }
        }

        /// <summary>
        /// Each frame this lerps from the current local X, not the starting X, so the approach
        /// eases out. Example: x=2, target 0, at timer 0.25 t is 0.5, giving x=1. The loop ends
        /// after TIME_TO_POSITION even if the target is not reached.
        /// </summary>
        private IEnumerator ShiftCharacterToCenter(Character activator)
        {
            var timer = 0f;

            if (IsCharacterInControlOrDeath(activator)) yield break;

            activator.NextCharacterState = CharacterStatus.CharacterActionStates.Running;

            while (timer < TIME_TO_POSITION && !IsCharacterInControlOrDeath(activator))
            {
                var desiredX = Mathf.Lerp(activator.transform.localPosition.x, _characterRelativeTargetPosition, timer / TIME_TO_POSITION);
                activator.transform.localPosition = new Vector3(desiredX, activator.transform.localPosition.y, activator.transform.localPosition.z);
                // The walk request is re-sent every frame so that the walk animation stays
                // requested.
                activator.NextAnimationDictionary[0].Clear();
                activator.NextAnimationDictionary[0].Add(_walkAnimationRequest);

                timer += Time.deltaTime;
                yield return _waitForEndOfFrame;
            }
        }

        /// <summary>
        /// Requests the Teleport animation and waits until layer 0 reports it. It then lifts the
        /// character 0.5 local units over that animation's duration and waits until the duration
        /// has passed or the state changes.
        /// </summary>
        private IEnumerator SetTeleportRequestAnimation(Character activator)
        {
            float timer = 0f;

            if (!IsCharacterInControlOrDeath(activator))
            {
                activator.NextCharacterState = CharacterStatus.CharacterActionStates.Interacting;
                activator.NextAnimationDictionary[0].Clear();
                activator.NextAnimationDictionary[0].Add(_teleportAnimationRequest);
                // Keeps waiting while layer 0 has no state yet, which is unlike the idle wait in
                // SetTeleportIdleAnimation.
                while (!activator.CurrentAnimationStateDictionary.ContainsKey(0) || activator.CurrentAnimationStateDictionary[0] != CharacterStatus.CharacterAnimationStates.Teleport)
                {
                    if (IsCharacterInControlOrDeath(activator)) break;

                    yield return _waitForEndOfFrame;
                }
            }

            if (!IsCharacterInControlOrDeath(activator))
            {
                // If the first wait ended in an abort, this block is skipped and no new tween is
                // created.
                _liftTween = activator.transform.DOLocalMoveY(activator.transform.localPosition.y + 0.5f, activator.CurrentAnimationDictionary[0].Animation.Duration);
                while (activator.CurrentAnimationStateDictionary.ContainsKey(0)
                    && activator.CurrentAnimationStateDictionary[0] == CharacterStatus.CharacterAnimationStates.Teleport
                    && timer < activator.CurrentAnimationDictionary[0].Animation.Duration)
                {
                    if (IsCharacterInControlOrDeath(activator)) break;

                    timer += Time.deltaTime;
                    yield return _waitForEndOfFrame;
                }
            }
        }

        /// <summary>
        /// Requests TeleportingIdle and waits for it. It then holds while that state lasts, up to
        /// _preTeleportDelay seconds.
        /// </summary>
        private IEnumerator SetTeleportIdleAnimation(Character activator)
        {
            var timer = 0f;

            if (!IsCharacterInControlOrDeath(activator))
            {
                activator.NextAnimationDictionary[0].Clear();
                activator.NextAnimationDictionary[0].Add(_teleportIdleAnimationRequest);

                // This wait also ends if layer 0 has no state at all.
                while (activator.CurrentAnimationStateDictionary.ContainsKey(0) && activator.CurrentAnimationStateDictionary[0] != CharacterStatus.CharacterAnimationStates.TeleportingIdle)
                {
                    if (IsCharacterInControlOrDeath(activator)) { break; };

                    yield return _waitForEndOfFrame;
                }

                while (activator.CurrentAnimationStateDictionary.ContainsKey(0) 
                    && activator.CurrentAnimationStateDictionary[0] == CharacterStatus.CharacterAnimationStates.TeleportingIdle 
                    && timer < _preTeleportDelay)
                {
                    if (IsCharacterInControlOrDeath(activator)) { break; };

                    timer += Time.deltaTime;
                    yield return _waitForEndOfFrame;
                }
            }
        }

        /// <summary>
        /// Takes effect only when a destination camera is assigned and the character is on the
        /// playable or controlled layer. It drops the currently active virtual camera to DISABLED
        /// and raises the destination camera to ACTIVE.
        /// </summary>
        private void ChangeCameraAfterTeleporting(Character activator)
        {
            if (_destinationCamera != null)
            {
                if (activator.gameObject.layer == GameLayersAndTags.L_PLAYABLE_CHARACTER || activator.gameObject.layer == GameLayersAndTags.L_CONTROLLED_CHARACTER)
                {
                    if (_brain.ActiveVirtualCamera != null) _brain.ActiveVirtualCamera.Priority = CameraPriorityConstants.DISABLED;

                    _destinationCamera.Priority = CameraPriorityConstants.ACTIVE;

                    // With a hard transition, the destination camera's controller is sent to the
                    // character's new position.
                    if (HardCameraTransition) _controller.FollowTargetOnPosition(activator.transform.position);

                    // Pairs with the StopFollowingTargetOnCamera trigger sent when the character
                    // vanished.
                    GameEvents.StartFollowingTargetOnCamera.Trigger();
                }
            }
        }

        /// <summary>
        /// The single abort test used by every stage: the character is in a control process or its
        /// mode is Dead.
        /// </summary>
        private bool IsCharacterInControlOrDeath(Character character)
        {
            return character.IsCharacterInCotrolProcess() || character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Dead;
        }

        /// <summary>
        /// Undoes Activate's toggle of Active and clears Teleporting. Each run must call it exactly
        /// once, or Active ends up inverted.
        /// </summary>
        private void FinishTeleporting(Character character)
        {
            Active = !Active;
            Teleporting = false;
            character.NextCharacterState = CharacterStatus.CharacterActionStates.None;
        }

        private void OnCollisionEnter2D(Collision2D other)
        {
            // OR-ing the layer bit into the mask leaves the mask unchanged only if the bit was
            // already set. Example: layer 8 with bit 8 in the mask passes, and a layer outside the
            // mask fails.
            if (_characterMask == (_characterMask | (1 << other.gameObject.layer)) && _powered)
            {
                _visualEffects.ActivateAntenna();
            }
        }

        private void OnCollisionExit2D(Collision2D other)
        {
            // The antenna is switched off on exit whatever the power state.
            if (_characterMask == (_characterMask | (1 << other.gameObject.layer)))
            {
                _visualEffects.DeactivateAntenna();
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            this.MMEventStartListening<GameEvents.ResetElements>();
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            this.MMEventStopListening<GameEvents.ResetElements>();
        }

        /// <summary>
        /// Stops a running sequence and deactivates the teleport visuals. The stored coroutine
        /// handle is left as it is.
        /// </summary>
        public void OnMMEvent(GameEvents.ResetElements eventType)
        {
            if (_currentActivatorCoroutine != null)
            {
                StopCoroutine(_currentActivatorCoroutine);
                _visualEffects.DeactivateTeleport(ElementID);
            }
        }

        /// <summary>
        /// Draws a gray line to the destination in the editor, or a red 4x4 cross when no
        /// destination is set.
        /// </summary>
        private void OnDrawGizmos()
        {
            if (_destination != null)
            {
                Gizmos.color = Color.gray;
                Gizmos.DrawLine(transform.position, _destination.position);
            }
            else
            {
                Gizmos.color = Color.red;
                Gizmos.DrawLine(transform.position + new Vector3(-2, 2), transform.position + new Vector3(2, -2));
                Gizmos.DrawLine(transform.position + new Vector3(-2, -2), transform.position + new Vector3(2, 2));
            }
        }

        public bool Powered { get => _powered; }
    }
}
