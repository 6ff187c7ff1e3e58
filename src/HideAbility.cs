/*
 * Toggles a hidden state from the hide button, after asking connected abilities whether they block
 * hiding until a discharge completes. ProcessAbility samples input and, in allowed modes and
 * action states, runs StartHiding. StartHiding reads the shared message list, which holds replies
 * to its requests and incoming messages, to decide when ChangeHideStatus flips Hidden. Collision
 * callbacks on masked layers track whether the character is in light or in a hiding zone and raise
 * hide-status events. Observation events record the last frame an observer saw the character on
 * camera. The hidden tag and sound effect apply only when the character is hidden, in a hiding
 * zone, out of light and unobserved.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MoreMountains.Tools;
using SelveRa.EvbeLia;
using Debug = UnityEngine.Debug;

namespace SelveRa.EvbeLia
{
    /// <summary>
    /// A Collider2D is required because the collision callbacks below drive the light and
    /// hiding-zone flags.
    /// </summary>
    [RequireComponent(typeof(Collider2D))]
    // ReSharper disable once RedundantExtendsListEntry
    public class HideAbility : CharacterAbility, MMEventListener<GameEvents.CharacterObservationEvent>
    {
#pragma warning disable

        [SerializeField] private LayerMask _collisionMask;
        private InputStatus.InputButtonStatus _characterHideInput = InputStatus.InputButtonStatus.Free;
        /// <summary>
        /// Flipped only by ChangeHideStatus and cleared by a reset; the hidden tag additionally
        /// needs the zone and camera conditions.
        /// </summary>
        public bool Hidden { get; protected set; } = false;
        private AnimationStructs.AnimationRequest _idleAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.Idle, true, 0, 1);
        private AnimationStructs.AnimationRequest _hideAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.Hide, false, 0, 1, 0, 1);
        private AnimationStructs.AnimationRequest _exitShadowAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.Empty, false, 0, 1, 0.2f, 1, true, true);
        /// <summary>
        /// Frame of the last observation event for this character with the observer on camera;
        /// StartHiding compares it with Time.frameCount.
        /// </summary>
        private int _frameLastObserverOnCamera;
        private bool _isInLightZone;
        private bool _isInHidingZone;
        /// <summary>
        /// Holds both replies to outgoing requests and single incoming messages; StartHiding reads
        /// it across frames, so an entry stays until the list is replaced or cleared.
        /// </summary>
        private List<CharacterMessages.AbilityMessages> _messageList;
        private bool _enemyOnCamera;
        /// <summary>
        /// Result code of one OnCollisionStay2D call, as noted where it is assigned.
        /// </summary>
        private int _eventOnCollisionStay;

#pragma warning restore

        protected override void Initialization()
        {
            base.Initialization();
            _frameLastObserverOnCamera = 0;
            _messageList = new List<CharacterMessages.AbilityMessages>();
            _enemyOnCamera = false;
        }
        protected override void LateInitialization()
        {
            ConnectAbility();
        }
        // ReSharper disable once RedundantOverriddenMember
        public override void ResetAbility(bool Instantly = false)
        {
            // A delayed reset waits until the end of the current frame before clearing state.
            if (!Instantly) StartCoroutine(ResetWithDelay());
            else ResetInstantly();
        }
        public override void ProcessAbility()
        {
            base.ProcessAbility();

            GetInput();
            CheckPermission();
        }
        private void GetInput()
        {
            _characterHideInput = _characterInputController.Hide;
        }
        private void CheckPermission()
        {
            // Hiding is processed only in modes not listed here.
            if (
            _character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Script ||
            _character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Dead ||
            _character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Control ||
            _character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Ready ||
            _character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Paused ||
            _character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.None
            ) return;

            if (
                _character.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Idle ||
                _character.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Walking ||
                _character.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Running ||
                _character.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Hiding ||
                _character.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.PrepareHiding
                )
            {
                StartHiding();
            }
        }
        private void StartHiding()
        {
            // True when the last observation was this frame or the previous one: seen at frame
            // 100, it holds at frame 101 but not at 102.
            _enemyOnCamera = _frameLastObserverOnCamera >= Time.frameCount - 1;

            if (Active && !Hidden)
            {
                if(_characterHideInput == InputStatus.InputButtonStatus.Down)
                {
                    // Asks connected abilities for permission; their replies replace the message
                    // list.
                    _messageList = _character.SendMessageToConnectedAbilites(this, CharacterMessages.AbilityMessages.RequestHiding);

                    // A blocking reply moves the character to PrepareHiding and requests a
                    // discharge; the list is then replaced by the discharge replies, which the
                    // approval check below reads.
                    if (_messageList.Contains(CharacterMessages.AbilityMessages.BlockHiding))
                    {
                        _character.NextCharacterState = CharacterStatus.CharacterActionStates.PrepareHiding;
                        _messageList = _character.SendMessageToConnectedAbilites(this, CharacterMessages.AbilityMessages.RequestDischarge);
                    }
                    // Approval, or a no-equipment reply, hides on the same frame as the press.
                    if (_messageList.Contains(CharacterMessages.AbilityMessages.ApproveHiding) || _messageList.Contains(CharacterMessages.AbilityMessages.NoEquipment))
                    {
                        ChangeHideStatus();
                    }
                }
                else if (_characterHideInput == InputStatus.InputButtonStatus.Pressed)
                {
                    // While the button is held, hiding waits for DischargeCompleted, which the
                    // one-argument SendAbilityMessage places in the list.
                    if (_messageList.Contains(CharacterMessages.AbilityMessages.DischargeCompleted))
                    {
                        ChangeHideStatus();
                    }
                }
                else if (_characterHideInput == InputStatus.InputButtonStatus.Up)
                {
                    // Releasing the button cancels the discharge and returns the character to
                    // Idle.
                    _character.SendMessageToConnectedAbilites(this, CharacterMessages.AbilityMessages.StopDischarge);
                    _character.NextCharacterState = CharacterStatus.CharacterActionStates.Idle;
                }
            }
            else
            {
                if(Hidden)
                {
                    // Unhides when the button is no longer held, or when another ability has
                    // deactivated this one.
                    if (_characterHideInput != InputStatus.InputButtonStatus.Pressed || !Active)
                    {
                        ChangeHideStatus();
                    }

                    // Re-evaluated every frame while hidden, because the zone flags and camera
                    // observation change independently of the toggle.
                    gameObject.tag = (Hidden && !_isInLightZone && _isInHidingZone && !_enemyOnCamera) ? (GameLayersAndTags.T_PLAYER_HIDDEN) : (GameLayersAndTags.T_PLAYER);
                    SoundManager.Instance.SetHideEffect(Hidden && !_isInLightZone && _isInHidingZone && !_enemyOnCamera);
                }
                else
                {
                    // Reached only when the ability is inactive and not hidden; it clears a
                    // leftover PrepareHiding.
                    if (_character.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.PrepareHiding)
                    {
                        _character.NextCharacterState = CharacterStatus.CharacterActionStates.Idle;
                    }
                }
            }
        }
        private void ChangeHideStatus()
        {
            // Entering requests idle on layer 0 and the hide animation on layer 4; leaving
            // requests the exit-shadow animation on layer 4 only.
            Hidden = !Hidden;
            _character.NextCharacterState = Hidden ? CharacterStatus.CharacterActionStates.Hiding : CharacterStatus.CharacterActionStates.Idle;

            if (Hidden)
            {
                _character.NextAnimationDictionary[0].Clear();
                _character.NextAnimationDictionary[0].Add(_idleAnimationRequest);
                _character.NextAnimationDictionary[4].Clear();
                _character.NextAnimationDictionary[4].Add(_hideAnimationRequest);
            }
            else
            {
                _character.NextAnimationDictionary[4].Clear();
                _character.NextAnimationDictionary[4].Add(_exitShadowAnimationRequest);
            }

            gameObject.tag = (Hidden && !_isInLightZone && _isInHidingZone && !_enemyOnCamera) ? (GameLayersAndTags.T_PLAYER_HIDDEN) : (GameLayersAndTags.T_PLAYER);
            SoundManager.Instance.SetHideEffect(Hidden && !_isInLightZone && _isInHidingZone && !_enemyOnCamera);
            // Velocity is zeroed on both entry and exit. The message list is cleared so a stale
            // DischargeCompleted cannot toggle again on the next held frame.
            _characterPhysicsController.Velocity = Vector2.zero;
            _messageList.Clear();
        }
        public override CharacterMessages.AbilityMessages SendAbilityMessage(CharacterMessages.AbilityMessages message)
        {
            // Replaces the list instead of appending, so only the latest incoming message is kept.
            _messageList = new List<CharacterMessages.AbilityMessages>() { message };
            return CharacterMessages.AbilityMessages.NoAnswer;
        }

        private IEnumerator ResetWithDelay()
        {
            yield return new WaitForEndOfFrame();
            ResetInstantly();
        }
        private void ResetInstantly()
        {
            // The zone flags are not reset here; they keep following collision contacts.
            _frameLastObserverOnCamera = 0;
            _messageList = new List<CharacterMessages.AbilityMessages>();
            Hidden = false;
            gameObject.tag = GameLayersAndTags.T_PLAYER;
            Active = true;
            SoundManager.Instance.SetHideEffect(false);
        }
        public override CharacterMessages.AbilityMessages SendAbilityMessage(CharacterAbility sender, CharacterMessages.AbilityMessages message)
        {
            // Deactivating the ability while hidden makes StartHiding unhide on its next call.
            if (message == CharacterMessages.AbilityMessages.Suiciding || message == CharacterMessages.AbilityMessages.Freeing || message == CharacterMessages.AbilityMessages.CannotHide) Active = false;
            else if (message == CharacterMessages.AbilityMessages.StopSuicide || message == CharacterMessages.AbilityMessages.StopFree || message == CharacterMessages.AbilityMessages.CanHide) Active = true;

            return CharacterMessages.AbilityMessages.NoAnswer;
        }
        private void OnCollisionEnter2D(Collision2D other)
        {
            // Layer test: OR-ing the layer's bit into the mask leaves the mask unchanged only if
            // that bit is already set; for example, layer 9 is bit 512.
            if (_collisionMask == (_collisionMask | (1 << other.gameObject.layer)))
            {
                if(other.gameObject.layer == GameLayersAndTags.L_LIGHT_ZONE)
                {
                    _isInLightZone = true;
                    // Entering light while in a hiding zone reports not hidden; SevenUnderLight is
                    // raised on every light entry.
                    if (_isInHidingZone) GameEvents.CharacterHideStatusChange.Trigger(false);
                    GameEvents.SevenUnderLight.Trigger(true);
                }
                else if(other.gameObject.layer == GameLayersAndTags.L_DARK_ZONE)
                {
                    _isInHidingZone = true;
                    // Entering a dark zone reports hidden only if the character is unlit and
                    // unobserved.
                    if (!_isInLightZone && !_enemyOnCamera) GameEvents.CharacterHideStatusChange.Trigger(true);
                }
            }
        }

        private void OnCollisionStay2D(Collision2D other)
        {
            if (_collisionMask == (_collisionMask | (1 << other.gameObject.layer)))
            {
                _eventOnCollisionStay = 0; // 1 Not hiding / 2 Hiding
                // An observer on camera forces code 1, whichever zone this contact belongs to.
                if (_enemyOnCamera) _eventOnCollisionStay = 1;

                if (other.gameObject.layer == GameLayersAndTags.L_LIGHT_ZONE)
                {
                    _isInLightZone = true;
                    if (_isInHidingZone) _eventOnCollisionStay = 1;
                }
                else if (other.gameObject.layer == GameLayersAndTags.L_DARK_ZONE && !other.gameObject.CompareTag(GameLayersAndTags.T_DARK_ZONE_GRASS))
                {
                    // Dark zones tagged as grass are skipped here, but still set and clear the
                    // flag on enter and exit.
                    _isInHidingZone = true;
                    // Code 2 requires no light, no observer and no earlier code 1.
                    if (!_isInLightZone && !_enemyOnCamera && _eventOnCollisionStay != 1) _eventOnCollisionStay = 2;
                }
                
                // Events fire on every stay callback, so listeners receive repeated updates while
                // contact lasts; code 0 raises nothing.
                if(_eventOnCollisionStay == 1) GameEvents.CharacterHideStatusChange.Trigger(false);
                else if(_eventOnCollisionStay == 2) GameEvents.CharacterHideStatusChange.Trigger(true);
            }
        }
        private void OnCollisionExit2D(Collision2D other)
        {
            if (_collisionMask == (_collisionMask | (1 << other.gameObject.layer)))
            {
                if (other.gameObject.layer == GameLayersAndTags.L_LIGHT_ZONE)
                {
                    _isInLightZone = false;
                    // Leaving light restores hidden status only if the character is still in a
                    // hiding zone and unobserved.
                    if (_isInHidingZone && !_enemyOnCamera) GameEvents.CharacterHideStatusChange.Trigger(true);
                    GameEvents.SevenUnderLight.Trigger(false);
                }
                else if (other.gameObject.layer == GameLayersAndTags.L_DARK_ZONE)
                {
                    _isInHidingZone = false;
                    // Leaving a dark zone always reports not hidden.
                    GameEvents.CharacterHideStatusChange.Trigger(false);
                }
            }
        }
        private void OnEnable()
        {
            // Paired with OnDisable, so a disabled ability stops recording observations.
            this.MMEventStartListening<GameEvents.CharacterObservationEvent>();
        }
        private void OnDisable()
        {
            this.MMEventStopListening<GameEvents.CharacterObservationEvent>();
        }
        public void OnMMEvent(GameEvents.CharacterObservationEvent eventType)
        {
            // Matches the event against this object's UUID component, which is looked up again on
            // every event.
            if (this.GetComponent<UUID>().ID.Equals(eventType.ObservedUUID) && eventType.ObserverOnCamera)
            {
                _frameLastObserverOnCamera = Time.frameCount;
            }
        }
    }
}
