/*
 * Lets another character's drive gun take control of this character and later lets that control
 * end by freeing or destroying it, while this component acts as a container for at most one light
 * bullet. StartLightdrive switches the character to Script mode and launches LightdriveCoroutine,
 * which waits LightdriveTime and then for TryAddLightBullet to supply a bullet before it records
 * CurrentDriver and swaps the input type. Each ProcessAbility tick reads the free and suicide
 * buttons, reacts to death, starts or cancels the Free and Suicide coroutines, drops the bullet
 * when the driver is beyond MaxControlDistance, and eases the weak-light indicator. Every way
 * control ends goes through RemoveDriver, which restores the original input type and layer, and
 * usually through ReturnControlToDriver, which gives the driver its mode back. The flags
 * _ongoingProcess, _isFreeing, _free, _isSuiciding and _suicided, together with the coroutine
 * handles, decide which process may start at any moment.
 */
using System.Collections;
using UnityEngine;

namespace SelveRa.EvbeLia
{
    /// <summary>
    /// Class to encapsulate the control ability based on lightdrive
    /// </summary>
    [RequireComponent(typeof(LightContainerElementVisualEffects))]
    public class LightdriveAbility : CharacterAbility, LightBulletContainer, MoreMountains.Tools.MMEventListener<UIEvents.CutsceneStart>, MoreMountains.Tools.MMEventListener<UIEvents.CutsceneEnd>
    {
        #region Variables
        #region Private
        /// <summary>
        /// Optional collider, so every use checks for null. Initialization and ResetAbility enable
        /// it, and CheckOnCharacterDeath disables it while the character is in Dead mode.
        /// </summary>
        [SerializeField] private Collider2D _containerCollider = null;

        /// <summary>
        /// LightdriveCoroutine waits this many seconds before it starts polling for a bullet. With
        /// 0, control completes on the first frame a bullet is held.
        /// </summary>
        [Min(0)] [Tooltip("The time necessary to finish the control process.")] public float LightdriveTime = 0f;

        /// <summary>
        /// CheckDriverConnection compares this against the driver-to-character distance every tick.
        /// OnTriggerEnter2D can overwrite it from an AIBorderTrigger, and ResetAbility restores the
        /// value captured in Initialization.
        /// </summary>
        [Min(20)] [Tooltip("The maximum distance for controlling the character.")] public float MaxControlDistance = 20.0f;       
         
        /// <summary>
        /// If left unset, Initialization replaces it with this transform. GetInsertionPoint returns
        /// it whatever argument it receives.
        /// </summary>
        [SerializeField] [Tooltip("The aim point where of enemy drivegun when this character is aimed.")] private Transform _insertionPoint = null;

        /// <summary>
        /// ReturnControlToDriver waits this long only when the driver's collider lies outside the
        /// stored camera planes. Otherwise it waits a single end of frame.
        /// </summary>
        [SerializeField] [Min(0)] [Tooltip("Time before the control is switched back to character after free or destroy")] private float _timeToReturnControlToDriver = 2.0f;

        /// <summary>
        /// SetWeakLightIndicator moves its Percentage, on a 0 to 100 scale, a little each tick
        /// toward a target derived from the held bullet.
        /// </summary>
        [SerializeField] private LightDonutCircularProgressBar _weakLightIndicator = null;
       
        /// <summary>
        /// Both speeds are steps in percentage points applied once per ProcessAbility call and are
        /// not scaled by deltaTime. For example, with a step of 4 the indicator needs 25 ticks to
        /// drain from 100 to 0.
        /// </summary>
        [SerializeField] [Min(0)] private float _weakLightFillingSpeed = 4.0f;
        [SerializeField] [Min(0)] private float _weakLightEmptyingSpeed = 4.0f;
        /// <summary>
        /// Played only on the tick where Time.frameCount equals the value returned by the bullet's
        /// SyncWeaklight.
        /// </summary>
        [SerializeField] private SoundWeakLightEffectsModule _weakLightSound = null;

        /// <summary>
        /// Used as the wait for Suicide, as the longest time Free counts before it completes, and
        /// as the duration passed with most LightdriveEvent triggers.
        /// </summary>
        [SerializeField] [Tooltip("The duration of the Free and Suicide process.")] private float _durationSuicideFreeAction = 1.0f;
        /// <summary>
        /// InstantFreeWithAnimationsAndPostProcessing waits this long between its Ongoing and
        /// Completed Free events.
        /// </summary>
        [SerializeField] [Tooltip("The duration of post processing effects on instant free of character.")] private float _timeDisableEffectsInstantFree = 1.0f;
        /// <summary>
        /// After a completed Free, the coroutine waits this long before it clears the stun
        /// animation and requests Normal mode.
        /// </summary>
        [SerializeField] [Tooltip("The duration of FreeEnd animation plus Stun animation.")] private float _durationFreeEndAndStunAnimation = 5.0f;
        /// <summary>
        /// Wait length of the stun that InstantFreeWithAnimationsAndPostProcessing plays after an
        /// instant free.
        /// </summary>
        [SerializeField] [Tooltip("The duration of Stun animation.")] private float _durationStunAnimation = 4.65f;

        /// <summary>
        /// One shared instance is yielded by every coroutine here. Yielding it resumes the
        /// coroutine after the current frame has been rendered.
        /// </summary>
        readonly WaitForEndOfFrame _waitForEndOfFrame = new WaitForEndOfFrame();

        /// <summary>
        /// Captured from the input controller in Initialization. RemoveDriver switches the input
        /// back to it whenever control ends.
        /// </summary>
        InputStatus.InputType _originalInputType = InputStatus.InputType.AI;
        /// <summary>
        /// StartLightdrive and StopLightdrive may move the object to other layers. RemoveDriver
        /// puts it back on this captured layer.
        /// </summary>
        int _originalLayer = 0;
        /// <summary>
        /// StartLightdrive sets it. StopLightdrive only acts when it is called with this same drive
        /// gun, so a start and its stop are paired by drive gun.
        /// </summary>
        DriveGunEquipment _currentDriveGun = null;
        /// <summary>
        /// StartLightdrive stops any running instance before it starts a new one. Death handling
        /// and ResetAbility also stop it.
        /// </summary>
        Coroutine _lightdriveCoroutine = null; //useful to stop the process
        /// <summary>
        /// FreeOrSuicide stops both the free and the suicide handle before it starts either, so
        /// input never leaves the two processes running together.
        /// </summary>
        Coroutine _freeCoroutine = null; //useful to stop the process
        Coroutine _suicideCoroutine = null; //useful to stop the process
        /// <summary>
        /// Non-null while control is being handed back. CheckDriverConnection skips its
        /// instant-free check during this time, and the coroutine clears the handle itself just
        /// before it ends.
        /// </summary>
        Coroutine _giveBackControlCoroutine = null; //useful to stop the process
         /// <summary>
         /// The only bullet held; null means the container is empty. TryAddLightBullet is the only
         /// place that stores a bullet here.
         /// </summary>
         LightBullet _controllingBullet = null;
        /// <summary>
        /// True from StartLightdrive until LightdriveCoroutine has a bullet or StopLightdrive runs.
        /// While true, RequestLightdriveStatus answers LightdriveControlled and
        /// CheckNotLightDriving returns false.
        /// </summary>
        bool _ongoingProcess = false; //useful to check if the character can recive a new drivegun timeline task

        /// <summary>
        /// GetInput overwrites these every tick, and ResetAbility sets them back to Free.
        /// </summary>
        InputStatus.InputButtonStatus _characterFreeInput = InputStatus.InputButtonStatus.Free;
        InputStatus.InputButtonStatus _characterSuicideInput = InputStatus.InputButtonStatus.Free;
        /// <summary>
        /// The pair _isSuiciding and _isFreeing is true while a held-button process is counting.
        /// _suicided and _free become true once the wait has finished, and either one blocks new
        /// free or suicide input.
        /// </summary>
        bool _isSuiciding = false;
        bool _isFreeing = false;
        bool _suicided = false;
        bool _free = false;
        /// <summary>
        /// Non-null while the instant-free coroutine runs, which keeps CheckDriverConnection from
        /// starting it again on every tick.
        /// </summary>
        Coroutine _instantFreeEffectCoroutine = null;
        #endregion

        /// <summary>
        /// Suicide length used instead of _durationSuicideFreeAction when the character has no
        /// driver and is on the playable layer, which is how the driverless suicide branch for
        /// CharacterTypes.Seven behaves.
        /// </summary>
        const float _SUICIDE_TIME_FOR_SEVEN = 3.0f;
        /// <summary>
        /// Number of ticks CheckPermission keeps blocking after FinishTeleporting. _teleporting is
        /// set to -5 and rises by one per tick, so five ticks later it reaches 0.
        /// </summary>
        const int _FRAME_AFTER_TELEPORTING = 5;

        #region Getters and Setters
        /// <summary>
        /// Property to access the driver of this character
        /// </summary>
        public Character CurrentDriver { get; protected set; } = null;

        /// <summary>
        /// Initialization fetches it, and the RequireComponent attribute on the class guarantees
        /// the component is present.
        /// </summary>
        private LightContainerElementVisualEffects _vfx = null;

        /// <summary>
        /// Makes the death-time VFX shutdown in CheckOnCharacterDeath run once per life.
        /// ResetAbility clears it again.
        /// </summary>
        bool _disableVfxForDeath = false;

        /// <summary>
        /// Set and cleared by the cutscene events. It only blocks the driverless suicide branch in
        /// FreeOrSuicide.
        /// </summary>
        bool _isInCutscene = false;
        #endregion
        #endregion

        #region Initialization
        /// <summary>
        /// Overridden to initialize references (once and after the character has been initialized)
        /// </summary>
        protected override void Initialization()
        {
            base.Initialization();
            ExecutionOrder = GameConstants.EXECUTION_ORDER_END;

            // Reads from the input controller set up by the base class, so it must run after
            // base.Initialization.
            _originalInputType = _characterInputController.InitialCharacterInputType;
            _originalLayer = gameObject.layer;            
            // Falls back to this character's own transform, so GetInsertionPoint never returns an
            // unassigned field.
            _insertionPoint = _insertionPoint != null ? _insertionPoint : transform;
            _suicided = false;
            _instantFreeEffectCoroutine = null;
            _ongoingProcess = false;
            _vfx = GetComponent<LightContainerElementVisualEffects>();
            _disableVfxForDeath = false;
            if (_containerCollider != null)
            {
                _containerCollider.enabled = true;
            }
            // Snapshot that lets ResetAbility undo an override applied by an AIBorderTrigger.
            _initialMaxControlDistance = MaxControlDistance;

            // 0 means no teleport. 1 means a teleport is in progress, and a negative value counts
            // the ticks left before input is accepted again.
            _teleporting = 0;
        }

        /// <summary>
        /// Overridden to be sure that everything is configured (after the character it has been initialized)
        /// </summary>
        protected override void LateInitialization()
        {
            ConnectAbility();
        }
        #endregion

        #region On Every Tick Methods
        /// <summary>
        /// Overridden to process ability (each frame)
        /// </summary>
        public override void ProcessAbility()
        {
            base.ProcessAbility();

            // GetInput runs first so that FreeOrSuicide, reached through CheckPermission, sees
            // this tick's buttons. CheckDriverConnection then runs with any flags a process set
            // during this tick.
            GetInput();
            CheckOnCharacterDeath();
            CheckPermission();
            CheckDriverConnection();
            SetWeakLightIndicator();
        }

        /// <summary>
        /// Method to get the player's input by lightdrive buttons
        /// </summary>
        private void GetInput() //Implicit dependency with InputManagement
        {
            // These copies are what FreeOrSuicide reads, so a process only reacts to buttons from
            // the latest tick.
            _characterFreeInput = _characterInputController.Free;
            _characterSuicideInput = _characterInputController.Suicide;
        }

        /// <summary>
        /// Method to check if the character is dead, so we can to disable components
        /// </summary>
        private void CheckOnCharacterDeath()
        {
            // Runs on every tick while the character is in Dead mode. The enabled check and
            // _disableVfxForDeath make each shutdown step happen once.
            if (_character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Dead)
            {
                if (_containerCollider != null && _containerCollider.enabled)
                {
                    _containerCollider.enabled = false;                    
                }
                if (!_disableVfxForDeath)
                {
                    _vfx.StopAimLockEffect();
                    _vfx.StopAimLockBackLightEffect();
                    // StopChanges stays true until ResetAbility or a Free or InstantFree clears
                    // it.
                    _vfx.StopChanges = true;
                    _disableVfxForDeath = true;
                }                
            }
        }

        private int _teleporting = 0;

        /// <summary>
        /// Method to check permissions for using drivearm ability
        /// </summary>
        private void CheckPermission() //Implicit dependency with GunManagement
        {
            // Cooldown after a teleport: from -5 the value climbs by one per tick to 0. A positive
            // value is left untouched until FinishTeleporting arrives.
            if (_teleporting<0)
            {
                _teleporting++;
            }

            // In any of these modes, or at any teleport value other than 0, free and suicide input
            // is neither started nor cancelled on this tick.
            if (_character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Script ||
                _character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Dead ||
                _character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Control ||
                _character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Ready ||
                _character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Paused ||
                _character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.None ||
                _teleporting != 0)
            {
                return;
            }

            // Only these action states reach FreeOrSuicide. In states such as Jumping or Falling,
            // releasing a held button does not cancel a running Free or Suicide either.
            if (_character.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Idle ||
                _character.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Walking ||
                _character.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Running ||
                _character.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Freeing ||
                _character.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Suiciding ||
                _character.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Flying ||
                _character.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Hiding)
            {
                FreeOrSuicide();
            }            
        }

        /// <summary>
        /// Method to kill or release the character
        /// </summary>
        private void CheckDriverConnection()
        {            
            // Example: with MaxControlDistance 20 and the driver 25 units away, the held bullet is
            // sent off with a null owner through ChangeOwnerAndMove.
            if (CurrentDriver != null && _controllingBullet != null && (MaxControlDistance < Vector2.Distance(transform.position, CurrentDriver.transform.position)))
            {
                _controllingBullet.ChangeOwnerAndMove(null);
            }
            // A driver is still set but no bullet is held, no free or suicide has completed, and
            // no hand-back is pending, so control was lost outside the normal release paths and
            // the instant-free path takes over.
            if (CurrentDriver != null && _controllingBullet == null && !_free && !_suicided && _giveBackControlCoroutine == null)
            {                
                // A suicide that has already finished its wait gets StopSuicide's full cleanup.
                // One that is still counting is simply stopped, so it cannot finish after control
                // is gone.
                if (_suicideCoroutine != null)
                {
                    if (_suicided)
                    {
                        StopSuicide();
                    }
                    else
                    {
                        StopCoroutine(_suicideCoroutine);
                        _suicideCoroutine = null;
                    }
                }
                // The guard keeps the instant-free coroutine from being started again on later
                // ticks while it is running or while a free is under way.
                if (_instantFreeEffectCoroutine == null && !_isFreeing && !_free)
                {
                    Debug.LogWarning("instantfree - infamous bug check");
                    _instantFreeEffectCoroutine = StartCoroutine(InstantFreeWithAnimationsAndPostProcessing());
                }
            }
        }
        /// <summary>
        /// Moves the indicator by at most one step per tick. With no bullet or a Normal bullet it
        /// drains toward 0; otherwise it moves toward 100 * GetTimeLeft / WeaklightTime.
        /// </summary>
        private void SetWeakLightIndicator()
        {
            if (_controllingBullet == null)
            {
                if(_weakLightIndicator.Percentage != 0)
                {
                    // Steps down only while the result stays positive and otherwise clamps to 0.
                    // For example, 3 with a step of 4 becomes 0, not -1.
                    if(_weakLightIndicator.Percentage - _weakLightEmptyingSpeed > 0)
                    {
                        _weakLightIndicator.Percentage -= _weakLightEmptyingSpeed;
                        return;
                    }
                    _weakLightIndicator.Percentage = 0;
                }
                return;
            }

            // A Normal bullet is treated like having no bullet, so the indicator drains the same
            // way.
            if(_controllingBullet.Type == LightBulletStatus.LightBulletType.Normal)
            {
                if (_weakLightIndicator.Percentage != 0)
                {
                    if (_weakLightIndicator.Percentage - _weakLightEmptyingSpeed > 0)
                    {
                        _weakLightIndicator.Percentage -= _weakLightEmptyingSpeed;
                        return;
                    }
                    _weakLightIndicator.Percentage = 0;
                }
                return;
            }

            // Example: target 50, Percentage 40, fill step 4 gives 44. At 48, 52 is not below 50
            // and 44 is not above 50, so the value snaps to exactly 50.
            if (_weakLightIndicator.Percentage + _weakLightFillingSpeed < (100 * _controllingBullet.GetTimeLeft() / _controllingBullet.WeaklightTime))
            {
                _weakLightIndicator.Percentage += _weakLightFillingSpeed;
            }
            else if(_weakLightIndicator.Percentage - _weakLightEmptyingSpeed > (100 * _controllingBullet.GetTimeLeft() / _controllingBullet.WeaklightTime))
            {
                _weakLightIndicator.Percentage -= _weakLightEmptyingSpeed;
            }
            else
            {
                _weakLightIndicator.Percentage = 100 * _controllingBullet.GetTimeLeft() / _controllingBullet.WeaklightTime; 
            }
            // The sound starts only on the single frame whose number equals SyncWeaklight's return
            // value.
            if(Time.frameCount == _controllingBullet.SyncWeaklight())
            {
                _weakLightSound.PerformEffect(_controllingBullet, _controllingBullet.WeaklightTime, null);
            }
        }
        /// <summary>
        /// Method to set the process of killing or release the character based on input
        /// </summary>
        private void FreeOrSuicide()
        {
            // Free needs a driver, no free or suicide running or completed, and demo mode off.
            // Because of the else-if chain, Free wins when both buttons are pressed on the same
            // tick.
            if (_characterFreeInput == InputStatus.InputButtonStatus.Pressed && CurrentDriver != null && !_isFreeing && !_isSuiciding && !_free && !_suicided && !GameManager.Instance.IsDemo)
            {
                // Stale handles are stopped before the new coroutine starts, so only one process
                // handle is live at a time.
                if (_suicideCoroutine != null)
                {
                    StopCoroutine(_suicideCoroutine);
                    _suicideCoroutine = null;
                }
                if (_freeCoroutine != null)
                {
                    StopCoroutine(_freeCoroutine);
                    _freeCoroutine = null;
                }

                _freeCoroutine = StartCoroutine(Free());
                // Freeing is one of the action states CheckPermission accepts, so FreeOrSuicide
                // keeps running and can see the button being released.
                _character.NextCharacterState = CharacterStatus.CharacterActionStates.Freeing;
            }
            else if (_characterSuicideInput == InputStatus.InputButtonStatus.Pressed && CurrentDriver != null && !_isSuiciding && !_isFreeing && !_suicided && !_free)
            {
                if (_suicideCoroutine != null)
                {
                    StopCoroutine(_suicideCoroutine);
                    _suicideCoroutine = null;
                }
                if (_freeCoroutine != null)
                {
                    StopCoroutine(_freeCoroutine);
                    _freeCoroutine = null;
                }

                // Same guards as Free except the demo check, so suicide with a driver is still
                // allowed in demo mode.
                _suicideCoroutine = StartCoroutine(Suicide());
                _character.NextCharacterState = CharacterStatus.CharacterActionStates.Suiciding;
            }            
            else if(_characterSuicideInput == InputStatus.InputButtonStatus.Pressed && _character.GetCharacterType() == CharacterStatus.CharacterTypes.Seven && CurrentDriver == null && !_isInCutscene && !_isSuiciding && !_isFreeing && !_suicided && !_free)
            {
                if (_suicideCoroutine != null)
                {
                    StopCoroutine(_suicideCoroutine);
                    _suicideCoroutine = null;
                }
                if (_freeCoroutine != null)
                {
                    StopCoroutine(_freeCoroutine);
                    _freeCoroutine = null;
                }

                _suicideCoroutine = StartCoroutine(Suicide());
                _character.NextCharacterState = CharacterStatus.CharacterActionStates.Suiciding;
            }

            // Releasing the button before the wait ends cancels the suicide. Once _suicided is
            // true the coroutine is past its wait, and a release no longer cancels it.
            if (_characterSuicideInput == InputStatus.InputButtonStatus.Free && _isSuiciding && !_suicided && !_free)
            {
                StopSuicide();
            }

            // Same cancel rule for Free. Demo mode blocks the cancel just as it blocks the start.
            if (_characterFreeInput == InputStatus.InputButtonStatus.Free && _isFreeing && !_suicided && !_free && !GameManager.Instance.IsDemo)
            {
                StopFree();
            }
        }
        #endregion

        #region LightBulletContainer Interface
        /// <summary>
        /// Method to remove the bullet from the compatible object and then to keep it this object. 
        /// Required for Shoot Mode System
        /// </summary>
        /// <returns>the bullet removed</returns>
        public LightBullet TryRemoveLightBullet()
        {
            // Hands the held bullet to the caller and empties the container. When the container is
            // empty it throws a UnityException instead of returning null, so callers should check
            // GetBullet first.
            if (_controllingBullet != null)
            {
                LightBullet lightBullet = _controllingBullet;
                _controllingBullet = null;
                return lightBullet;
            }
            throw new UnityException("No Lightbullet available for character with UUID: " + _character.CharacterID);
        }

        /// <summary>
        /// Method to remove a specific bullet
        /// </summary>
        /// <param name="bullet">the bullet that wants to be removed</param>
        /// <returns>true if the bullet was removed and false if the bullet wasn't in the container</returns>
        public bool TryRemoveLightBullet(LightBullet bullet)
        {
            // Returns false if no bullet is held.
            if (_controllingBullet != null && _controllingBullet.Equals(bullet))
            {
                // Only the exact held bullet is removed. Any other bullet leaves the container
                // unchanged.
                _controllingBullet = null;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Method to check if one bullet can be added to this container and to add it if is possible.
        /// Required for Shoot Mode System
        /// </summary>
        /// <param name="bullet">the bullet that wants to be added to this container</param>
        /// <returns>true if the container doesn't have bullet and false if the container does have bullet</returns>
        public bool TryAddLightBullet(LightBullet bullet)
        {
            // An empty container always accepts the bullet.
            if (_controllingBullet == null)
            {
                _controllingBullet = bullet;
                return true;
            }
            else
            {
                // When full, a character that is not tagged as the player swaps bullets: the old
                // one is sent back to its OriginalSource and the new one is held. The
                // player-tagged character refuses and returns false.
                if (!gameObject.CompareTag(GameLayersAndTags.T_PLAYER))
                {
                    _controllingBullet.ChangeOwnerAndMove(_controllingBullet.OriginalSource);
                    _controllingBullet = bullet;
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Method to get the bullet for viewing or performing some action without change its container
        /// </summary>
        /// <returns>the bullet that this container keeps</returns>
        public LightBullet GetBullet()
        {            
            return _controllingBullet;
        }

        /// <summary>
        /// Method to check if the container contains the bullet
        /// </summary>
        /// <param name="bullet"> the bullet that wants to be checked</param>
        /// <returns>true if the bullet is in the container or false in other case</returns>
        public bool ContainsBullet(LightBullet bullet)
        {
            // Equals is called on the argument, so the argument must not be null.
            return bullet.Equals(_controllingBullet);
        }

        /// <summary>
        /// Method to obtain the insertion point of the container to insert the bullet
        /// </summary>
        /// <param name="empty"> true if insertion point should be the empty container or false if should be for when the bullet is in the container </param>
        /// <returns>the insertion point </returns>
        public Transform GetInsertionPoint(bool empty = true)
        {
            // The empty flag is ignored, so the same point is used whether or not a bullet is
            // held.
            return _insertionPoint;
        }

        /// <summary>
        /// Method to obtain the UUID of the container
        /// </summary>
        /// <returns>the UUID </returns>
        public string GetUUID()
        {
            // The container's UUID is simply the owning character's ID.
            return _character.CharacterID;
        }

        /// <summary>
        /// Starts the aim-lock visual on request from outside. It does not change any lightdrive
        /// state.
        /// </summary>
        public void SetAimLock()
        {
            _vfx.StartAimLockEffect();
        }

        public void StopAimLock()
        {
            _vfx.StopAimLockEffect();
        }

        /// <summary>
        /// Interface member with no effect in this container.
        /// </summary>
        public void SetChild(LightBullet bullet)
        { }
        #endregion

        #region AbilityCommunication
        /// <summary>
        /// Overridden to communicate with other ability and return information
        /// </summary>
        /// <param name="sender">CharacterAbility that request the Message</param>
        /// <param name="message">the message status</param>
        /// <returns>a value required as an answer</returns>
        public override CharacterMessages.AbilityMessages SendAbilityMessage(CharacterAbility sender, CharacterMessages.AbilityMessages message)
        {
            // Death while driven sends a Completed Destroy event, cancels every process, then runs
            // InstantFree to release the bullet and hand control back.
            if (message == CharacterMessages.AbilityMessages.Died && (CurrentDriver != null))
            {
                GameEvents.LightdriveEvent.Trigger(LightdriveEventStatus.LightdriveCompletionStatus.Completed, LightdriveEventStatus.LightdriveEventType.Destroy, _character.gameObject.layer, _durationSuicideFreeAction);
                if (_suicideCoroutine != null)
                {
                    // A process that has already completed its wait gets its full Stop method with
                    // events and animation reset. One still counting is only stopped.
                    if (_suicided)
                    {
                        StopSuicide();
                    }
                    else
                    {
                        StopCoroutine(_suicideCoroutine);
                        _suicideCoroutine = null;
                    }
                }
                if (_freeCoroutine != null)
                {
                    if (_free)
                    {
                        StopFree();
                    }
                    else
                    {
                        StopCoroutine(_freeCoroutine);
                        _freeCoroutine = null;
                    }
                }
                if (_lightdriveCoroutine != null)
                {
                    StopCoroutine(_lightdriveCoroutine);
                    _lightdriveCoroutine = null;
                }
                InstantFree();
            }
            else if (message == CharacterMessages.AbilityMessages.RequestLightdriveStatus)
            {
                // Unity's Equals treats a destroyed object as equal to null, so a destroyed driver
                // counts as no driver here.
                if ((CurrentDriver != null && !CurrentDriver.Equals(null)) || _ongoingProcess)
                {
                    return CharacterMessages.AbilityMessages.LightdriveControlled;
                }
                else
                {
                    return CharacterMessages.AbilityMessages.LightdriveNormal;
                }
            }
            else if (message == CharacterMessages.AbilityMessages.StartTeleporting)
            {
                // Keeps CheckPermission blocked for the whole teleport until FinishTeleporting
                // arrives.
                _teleporting = 1;
            }
            else if (message == CharacterMessages.AbilityMessages.FinishTeleporting)
            {
                // Starts the post-teleport cooldown at -5, which CheckPermission counts up to 0.
                _teleporting = -_FRAME_AFTER_TELEPORTING;
            }
            // Every other message, and Died when there is no driver, gets NoAnswer.
            return CharacterMessages.AbilityMessages.NoAnswer;
        }

        public override void ResetAbility(bool Instantly = false)
        {
            // Restores the input type and layer but starts no ReturnControlToDriver, so the former
            // driver's mode is not handed back by a reset.
            RemoveDriver();
            if (_controllingBullet != null)
            {
                // An instant reset destroys the bullet. Otherwise the bullet is sent off with a
                // null owner.
                if (Instantly)
                {
                    GetBullet().ResetAndDestroy();
                }
                else
                {
                    GetBullet().ChangeOwnerAndMove(null);
                }
                // Cleared here whatever the bullet call did to the container.
                _controllingBullet = null;
            }

            // Every coroutine is stopped so that none resumes later against the state this reset
            // clears.
            if (_giveBackControlCoroutine != null)
            {
                StopCoroutine(_giveBackControlCoroutine);
                _giveBackControlCoroutine = null;
            }
            if (_instantFreeEffectCoroutine != null)
            {
                StopCoroutine(_instantFreeEffectCoroutine);
                _instantFreeEffectCoroutine = null;
            }
            if (_suicideCoroutine != null)
            {
                StopCoroutine(_suicideCoroutine);
                _suicideCoroutine = null;
            }
            if (_freeCoroutine != null)
            {
                StopCoroutine(_freeCoroutine);
                _freeCoroutine = null;
            }
            if (_lightdriveCoroutine != null)
            {
                StopCoroutine(_lightdriveCoroutine);
                _lightdriveCoroutine = null;
            }
            _isSuiciding = false;
            _isFreeing = false;
            _suicided = false;
            _free = false;
            _suicided = false;
            _ongoingProcess = false;
            _characterFreeInput = InputStatus.InputButtonStatus.Free;
            _characterSuicideInput = InputStatus.InputButtonStatus.Free;
            // Undoes the death-time VFX shutdown so effects work again for the next life.
            _vfx.StopAimLockEffect();
            _vfx.StopAimLockBackLightEffect();
            _vfx.StopChanges = false;
            _disableVfxForDeath = false;
            if (_containerCollider != null)
            {
                _containerCollider.enabled = true;
            }
            // Drops any AIBorderTrigger override by restoring the Initialization value.
            MaxControlDistance = _initialMaxControlDistance;

            _teleporting = 0;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Method to clean the character if the level is reloaded
        /// </summary>
        public void RemoveBulletAndDriver()
        {
            // Unlike ResetAbility, this leaves coroutines, flags and the _controllingBullet field
            // as they are and only sends the bullet away.
            RemoveDriver();
            if (_controllingBullet != null)
            {
                GetBullet().ChangeOwnerAndMove(null);
            }
        }

        /// <summary>
        /// Method to start the lightdrive process
        /// </summary>
        /// <param name="driver">character which uses the process</param>
        /// <param name="driveGun">the drivegun component in use</param>
        /// <param name="newInputType">the new input type for the character in use</param>
        public void StartLightdrive(Character driver, DriveGunEquipment driveGun, InputStatus.InputType newInputType)
        {
            // Set at once so that RequestLightdriveStatus reports controlled during the whole
            // LightdriveTime wait.
            _ongoingProcess = true;

            _currentDriveGun = driveGun;

            // A pending suicide or free is cancelled. A completed one gets its full Stop method;
            // one still counting is stopped and the connected abilities are told directly.
            if (_suicideCoroutine != null)
            {
                if (_suicided)
                {
                    StopSuicide();
                }
                else
                {
                    StopCoroutine(_suicideCoroutine);
                    _suicideCoroutine = null;
                    _character.SendMessageToConnectedAbilites(this, CharacterMessages.AbilityMessages.StopSuicide);
                }
            }

            if (_freeCoroutine != null)
            {
                if (_free)
                {
                    StopFree();
                }
                else
                {
                    StopCoroutine(_freeCoroutine);
                    _freeCoroutine = null;
                    _character.SendMessageToConnectedAbilites(this, CharacterMessages.AbilityMessages.StopFree);
                }
            }

            // If a bullet is already held, the connected abilities are told to InstantFree before
            // the new takeover starts.
            if (_controllingBullet != null)
            {
                _character.SendMessageToConnectedAbilites(this, CharacterMessages.AbilityMessages.InstantFree);
            }

            // Script mode makes CheckPermission return early, so free and suicide input is ignored
            // until the mode changes.
            _character.NextCharacterMode = CharacterStatus.CharacterModes.Script;
            _character.NextCharacterState = CharacterStatus.CharacterActionStates.None;
            _character.NextAnimationDictionary[(int)AnimationConstants.Tracks.OVERRIDE_MID_1].Clear();

            // Grounded characters and drones play control start then control idle over a base
            // idle. Airborne characters only get the midair loop.
            if (_characterPhysicsController.CollisionInformation.Below || _character.GetCharacterType() == CharacterStatus.CharacterTypes.Drone)
            {
                _character.NextAnimationDictionary[(int)AnimationConstants.Tracks.BASE].Clear();
                _character.NextAnimationDictionary[(int)AnimationConstants.Tracks.BASE].Add(_idleAnimationRequest);
                _character.NextAnimationDictionary[(int)AnimationConstants.Tracks.OVERRIDE_MID_1].Add(_controlStartAnimationRequest);
                _character.NextAnimationDictionary[(int)AnimationConstants.Tracks.OVERRIDE_MID_1].Add(_controlIdleAnimationRequest);
            }
            else
            {
                _character.NextAnimationDictionary[(int)AnimationConstants.Tracks.OVERRIDE_MID_1].Add(_controlIdleMidairAnimationRequest);
            }
            // The character is stopped in place for the takeover.
            _characterPhysicsController.Velocity = Vector2.zero;

            if (_lightdriveCoroutine != null)
            {
                StopCoroutine(_lightdriveCoroutine);
                _lightdriveCoroutine = null;
            }
            // Any earlier takeover coroutine is stopped so the new driver's coroutine is the only
            // one running.
            _lightdriveCoroutine = StartCoroutine(LightdriveCoroutine(driver, newInputType));

            // When the player or a controlled character drives a non-player, this counts as an
            // illegal action and the object moves to the controlled-character layer until
            // RemoveDriver restores _originalLayer.
            if (IsThePlayerAndControlledCharacter(driver) && !IsThePlayer(_character))
            {
                _character.SendMessageToConnectedAbilites(this, CharacterMessages.AbilityMessages.StartIllegalAction);
                gameObject.layer = GameLayersAndTags.L_CONTROLLED_CHARACTER;
                GameEvents.RegisterControlledCharacter.Trigger(_character);
            }
        }

        /// <summary>
        /// Method to stop the lightdrive process
        /// </summary>
        /// <param name="driveGun">the drivegun component in use which calling the stop process</param>
        public void StopLightdrive(DriveGunEquipment driveGun)
        {
            // Only the drive gun that started the process can stop it. Equals is called on the
            // argument, so the argument must not be null.
            if (driveGun.Equals(_currentDriveGun))
            {                
                if (_lightdriveCoroutine != null)
                {
                    StopCoroutine(_lightdriveCoroutine);
                    _lightdriveCoroutine = null;
                }
                // Clears only the in-progress state. A CurrentDriver already set by
                // LightdriveCoroutine stays in place.
                _ongoingProcess = false;
                _currentDriveGun = null;

                _characterSFXController.PlaySound(FMODEventsAndParameters.RequestableSounds.ControlEnd);

                // A dead character keeps its mode and animations. Only the process state and the
                // sound above are touched.
                if (_character.CharacterMode.CurrentState != CharacterStatus.CharacterModes.Dead)
                {
                    // If this character is itself controlling someone with its own drive gun, it
                    // returns to Control mode instead of Normal.
                    if (_character.HasEquipment() && ((DriveGunEquipment)_character.GetEquipment()).IsControllingSomeone)
                    {
                        _character.NextCharacterMode = CharacterStatus.CharacterModes.Control;
                        // On the playable layer the lightdrive control animations play. Any other
                        // layer gets idle in both track and state.
                        if (_character.gameObject.layer == GameLayersAndTags.L_PLAYABLE_CHARACTER)
                        {
                            _character.NextAnimationDictionary[(int)AnimationConstants.Tracks.BASE].Clear();
                            _character.NextAnimationDictionary[(int)AnimationConstants.Tracks.BASE].Add(_lightDriveControlStartAnimationRequest);
                            _character.NextAnimationDictionary[(int)AnimationConstants.Tracks.BASE].Add(_lightDriveControlIdleAnimationRequest);
                        }
                        else
                        {
                            _character.NextAnimationDictionary[(int)AnimationConstants.Tracks.BASE].Clear();
                            _character.NextAnimationDictionary[(int)AnimationConstants.Tracks.BASE].Add(_idleAnimationRequest);
                            _character.NextCharacterState = CharacterStatus.CharacterActionStates.Idle;
                        }
                    }
                    else
                    {
                        _character.NextCharacterMode = CharacterStatus.CharacterModes.Normal;
                    }
                    _character.NextAnimationDictionary[(int)AnimationConstants.Tracks.OVERRIDE_MID_1].Clear();
                    _character.NextAnimationDictionary[(int)AnimationConstants.Tracks.OVERRIDE_MID_1].Add(_controlEmptyAnimationRequest);

                    // A non-player is moved to the AI layer here rather than to _originalLayer and
                    // ends its illegal action.
                    if (!IsThePlayer(_character))
                    {
                        gameObject.layer = GameLayersAndTags.L_AI_CHARACTER;
                        _character.SendMessageToConnectedAbilites(this, CharacterMessages.AbilityMessages.FinishIllegalAction);
                    }
                }                
            }
        }

        /// <summary>
        /// Method to check if the character isn't using lightdrive
        /// </summary>
        /// <returns>true if the character isn't performing a lightdrive process</returns>
        public bool CheckNotLightDriving()
        {
            // Returns false while a process is running, while dead, or while a player-layer
            // character has a drive gun or driver. A non-player with a driver counts as not
            // lightdriving once the process has ended.
            if (_ongoingProcess || 
                _character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Dead || 
                (_currentDriveGun != null && !_currentDriveGun.Equals(null) && IsThePlayer(_character)) || 
                (CurrentDriver != null && !CurrentDriver.Equals(null) && IsThePlayer(_character)))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Method to get the character using the driveGun in this moment
        /// </summary>
        /// <returns>character using the driveGun</returns>
        public Character GetDriveGunUser()
        {
            // Non-null only between StartLightdrive and StopLightdrive or RemoveDriver.
            if (_currentDriveGun != null)
            {
                return _currentDriveGun.Character;
            }
            return null;
        }

        /// <summary>
        /// Method to check if the lightdrive process is ongoing
        /// </summary>
        /// <returns>true if the lightdrive process is ongoing or false if not</returns>
        public bool IsOnGoingProcess()
        {
            return _ongoingProcess;
        }
        /// <summary>
        /// Method to check if the character isn't dead
        /// </summary>
        /// <returns>true if the character isn't dead or false if the character is dead</returns>
        public bool IsCharacterAlive()
        {
            return !(_character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Dead);
        }
        #endregion

        #region Specific Functions
        /// <summary>
        /// Destroy Lightdrive Process Coroutine
        /// </summary>
        /// <returns></returns>
        private IEnumerator Suicide()
        {
            // _isSuiciding blocks new free and suicide starts from here on. _suicided only becomes
            // true after the wait.
            _isSuiciding = true;
            _suicided = false;

            _character.SendMessageToConnectedAbilites(this, CharacterMessages.AbilityMessages.Suiciding);

            // Events are raised only for a driverless suicide, a player or controlled driver, or
            // when this is the player.
            if (CurrentDriver == null || IsThePlayerAndControlledCharacter(CurrentDriver) || IsThePlayer(_character))
            {
                GameEvents.LightdriveEvent.Trigger(LightdriveEventStatus.LightdriveCompletionStatus.Ongoing, LightdriveEventStatus.LightdriveEventType.Destroy,
                    _character.gameObject.layer, ((CurrentDriver == null) && IsThePlayer(_character)) ? _SUICIDE_TIME_FOR_SEVEN : _durationSuicideFreeAction);
            }

            _character.NextAnimationDictionary[(int)AnimationConstants.Tracks.OVERRIDE_MID_1].Clear();
            _character.NextAnimationDictionary[(int)AnimationConstants.Tracks.OVERRIDE_MID_1].Add(_suicideStartAnimationRequest);
            _character.NextAnimationDictionary[(int)AnimationConstants.Tracks.OVERRIDE_MID_1].Add(_suicideIdleAnimationRequest);
            _character.NextAnimationDictionary[(int)AnimationConstants.Tracks.BASE].Clear();
            _character.NextAnimationDictionary[(int)AnimationConstants.Tracks.BASE].Add(_idleAnimationRequest);
            _characterSFXController.PlaySound(FMODEventsAndParameters.RequestableSounds.Destroy);

            // Controller vibration only runs for a character on the playable or controlled layer.
            if (_character.gameObject.layer == GameLayersAndTags.L_PLAYABLE_CHARACTER || _character.gameObject.layer == GameLayersAndTags.L_CONTROLLED_CHARACTER)
            {
                InputDeviceManager.Instance.DeviceFXManager.StartVibrationWave(InputStatus.VibrationWaveType.NormalIncrease,
                    InputStatus.VibrationPriority.High, (CurrentDriver == null) && IsThePlayer(_character) ? _SUICIDE_TIME_FOR_SEVEN : _durationSuicideFreeAction, 1.0f);
            }

            // StopSuicide can end the coroutine during this wait, so nothing after it runs for a
            // cancelled suicide.
            yield return new WaitForSeconds((CurrentDriver == null) && IsThePlayer(_character) ? _SUICIDE_TIME_FOR_SEVEN : _durationSuicideFreeAction);
            _isSuiciding = false;
            _suicided = true;

            if (CurrentDriver == null || IsThePlayerAndControlledCharacter(CurrentDriver) || IsThePlayer(_character))
            {
                GameEvents.LightdriveEvent.Trigger(LightdriveEventStatus.LightdriveCompletionStatus.Completed, LightdriveEventStatus.LightdriveEventType.Destroy,
                    _character.gameObject.layer, ((CurrentDriver == null) && IsThePlayer(_character)) ? _SUICIDE_TIME_FOR_SEVEN : _durationSuicideFreeAction);
                GameEvents.StopFollowingTargetOnCamera.Trigger();
            }

            // Characters not on AI input are held in Script mode while the death request goes out.
            if (_characterInputController.CharacterInputType != InputStatus.InputType.AI)
            {
                _character.NextCharacterMode = CharacterStatus.CharacterModes.Script;
            }
            _characterSFXController.PlaySound(FMODEventsAndParameters.RequestableSounds.DestroyEnd);

            _vfx.StopAimLockEffect();
            _vfx.StopAimLockBackLightEffect();
            _vfx.StopChanges = true;

            if (_character.gameObject.layer == GameLayersAndTags.L_PLAYABLE_CHARACTER || _character.gameObject.layer == GameLayersAndTags.L_CONTROLLED_CHARACTER)
            {
                InputDeviceManager.Instance.DeviceFXManager.ResetVibration();
            }
            
            // The bullet is released before the character asks to die.
            if (GetBullet() != null)
            {
                GetBullet().ChangeOwnerAndMove(null);
            }
            // With a driver still set, Normal mode and None state are requested after the Script
            // request above.
            if (CurrentDriver != null)
            {
                _character.NextCharacterMode = CharacterStatus.CharacterModes.Normal;
                _character.NextCharacterState = CharacterStatus.CharacterActionStates.None;
            }
            // The actual death is left to whichever connected ability handles
            // RequestDieFromSuicide.
            _character.SendMessageToConnectedAbilites(this, CharacterMessages.AbilityMessages.StopSuicide);
            _character.SendMessageToConnectedAbilites(this, CharacterMessages.AbilityMessages.RequestDieFromSuicide);            

            _suicided = false;            
        }

        /// <summary>
        /// Release Lightdrive Process Coroutine
        /// </summary>
        /// <returns></returns>
        private IEnumerator Free()
        {
            // The player checks are captured before anything else, because later in this coroutine
            // RemoveDriver clears CurrentDriver and restores the layer. Free only starts when a
            // driver exists.
            float timer = 0;
            bool isDriverThePlayerAndControlled = IsThePlayerAndControlledCharacter(CurrentDriver);
            bool isCharacterThePlayer = IsThePlayer(_character);
            _isFreeing = true;
            _free = false;

            _character.SendMessageToConnectedAbilites(this, CharacterMessages.AbilityMessages.Freeing);
            if (isDriverThePlayerAndControlled || isCharacterThePlayer)
            {
                GameEvents.LightdriveEvent.Trigger(LightdriveEventStatus.LightdriveCompletionStatus.Ongoing, LightdriveEventStatus.LightdriveEventType.Free,
                    _character.gameObject.layer, _durationSuicideFreeAction);
            }
            if (_character.gameObject.layer == GameLayersAndTags.L_PLAYABLE_CHARACTER || _character.gameObject.layer == GameLayersAndTags.L_CONTROLLED_CHARACTER)
            {
                InputDeviceManager.Instance.DeviceFXManager.StartVibrationWave(InputStatus.VibrationWaveType.FineIncrease,
                    InputStatus.VibrationPriority.High, _durationSuicideFreeAction, 1.0f);
            }

            _character.NextAnimationDictionary[(int)AnimationConstants.Tracks.OVERRIDE_MID_1].Clear();
            _character.NextAnimationDictionary[(int)AnimationConstants.Tracks.OVERRIDE_MID_1].Add(_freeStartAnimationRequest);
            _character.NextAnimationDictionary[(int)AnimationConstants.Tracks.OVERRIDE_MID_1].Add(_freeContinueAnimationRequest);
            _character.NextAnimationDictionary[(int)AnimationConstants.Tracks.BASE].Clear();
            _character.NextAnimationDictionary[(int)AnimationConstants.Tracks.BASE].Add(_idleAnimationRequest);
            _characterSFXController.PlaySound(FMODEventsAndParameters.RequestableSounds.Free);

            // Ends early if the bullet leaves the container. For example, 1 second at 60 fps takes
            // about 60 frames.
            while (timer < _durationSuicideFreeAction && GetBullet() != null)
            {
                timer += Time.deltaTime;
                yield return _waitForEndOfFrame;
            }
            // _free stays true until the stun wait ends, which blocks free and suicide input and
            // CheckDriverConnection's instant free.
            _isFreeing = false;
            _free = true;

            if (isDriverThePlayerAndControlled || isCharacterThePlayer)
            {
                GameEvents.LightdriveEvent.Trigger(LightdriveEventStatus.LightdriveCompletionStatus.Completed, LightdriveEventStatus.LightdriveEventType.Free,
                    _character.gameObject.layer, _durationSuicideFreeAction);
                GameEvents.StopFollowingTargetOnCamera.Trigger();
            }
            _character.NextCharacterMode = CharacterStatus.CharacterModes.Script;
            _characterSFXController.PlaySound(FMODEventsAndParameters.RequestableSounds.FreeEnd);

            if (GetBullet() != null)
            {
                GetBullet().ChangeOwnerAndMove(null);
            }
            if (CurrentDriver != null)
            {
                // RemoveDriver returns the former driver, and that driver is handed to
                // ReturnControlToDriver.
                _giveBackControlCoroutine = StartCoroutine(ReturnControlToDriver(RemoveDriver()));
            }

            _character.NextAnimationDictionary[(int)AnimationConstants.Tracks.OVERRIDE_MID_1].Clear();
            _character.NextAnimationDictionary[(int)AnimationConstants.Tracks.OVERRIDE_MID_1].Add(_freeEndAnimationRequest);
            _character.NextAnimationDictionary[(int)AnimationConstants.Tracks.OVERRIDE_MID_1].Add(_stunAnimationRequest);                        

            _vfx.StopChanges = false;
            _vfx.StopAimLockEffect();
            _vfx.StopAimLockBackLightEffect();

            // LevelManager may not exist, so the stat is only counted when an instance is present.
            if (LevelManager.Instance != null)
            {
                LevelManager.Instance.AddEnemiesFreedStats(1);
            }
            // Completing a free is what unlocks the free button in the GameManager.
            if (!GameManager.Instance.IsFreeButtonUnlocked())
            {
                GameManager.Instance.UnlockFreeButton();
            }

            _character.SendMessageToConnectedAbilites(this, CharacterMessages.AbilityMessages.StopFree);            

            if (_character.gameObject.layer == GameLayersAndTags.L_PLAYABLE_CHARACTER || _character.gameObject.layer == GameLayersAndTags.L_CONTROLLED_CHARACTER)
            {
                InputDeviceManager.Instance.DeviceFXManager.ResetVibration();
            }

            AchievementEvent.CheckObtain.Trigger(AchievementEvent.AchievementTypes.FreeEnemy);

            // The character stays in the stun animation for this wait before returning to Normal
            // mode.
            yield return new WaitForSeconds(_durationFreeEndAndStunAnimation);

            _character.NextAnimationDictionary[(int)AnimationConstants.Tracks.OVERRIDE_MID_1].Clear();
            _character.NextAnimationDictionary[(int)AnimationConstants.Tracks.OVERRIDE_MID_1].Add(_freeEmptyAnimationRequest);
            _character.NextCharacterMode = CharacterStatus.CharacterModes.Normal;
            _character.NextCharacterState = CharacterStatus.CharacterActionStates.None;


            // Cleared last, so the character stays blocked from new free or suicide input until
            // the stun has ended.
            _free = false;
        }
        /// <summary>
        /// Lightdrive Process Coroutine
        /// </summary>
        /// <param name="driver">character which uses the process</param>
        /// <param name="newInputType">the new input type for the character in use</param>
        IEnumerator LightdriveCoroutine(Character driver, InputStatus.InputType newInputType)
        {
            // Set again here because StartLightdrive is not the only path that can leave it
            // cleared before the coroutine runs.
            _ongoingProcess = true;

            yield return new WaitForSeconds(LightdriveTime);

            // Polls once per frame with no timeout. Only a bullet arriving or StopCoroutine ends
            // this loop.
            while (_controllingBullet == null)
            {
                yield return null;
            }
            
            // All process flags are cleared once the bullet is held, so free and suicide can be
            // started afresh for the new driver.
            _ongoingProcess = false;
            _isSuiciding = false;
            _isFreeing = false;
            _suicided = false;
            _free = false;
            _suicided = false;

            // A previous driver gets its hand-back before the new one is recorded.
            if (CurrentDriver != null)
            {
                _giveBackControlCoroutine = StartCoroutine(ReturnControlToDriver(CurrentDriver));
            }
            CurrentDriver = driver;
            // The new input type is applied in the same step as the new driver is recorded.
            _characterInputController.ChangeInputType(newInputType);

            // If the character died during the takeover, control is handed back straight away.
            if (_character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Dead)
            {                
                if (!gameObject.CompareTag(GameLayersAndTags.T_AI_TO_DEATH))
                {
                    _character.SendMessageToConnectedAbilites(this, CharacterMessages.AbilityMessages.FinishIllegalAction);
                }
                _giveBackControlCoroutine = StartCoroutine(ReturnControlToDriver(CurrentDriver));
            }
            else
            {
                _vfx.StartAimLockEffect();                
                _vfx.StartAimLockBackLightEffect();
                _vfx.StopChanges = true;
                // A non-player driving a non-player tags the object T_AI_TO_DEATH. That tag then
                // suppresses the FinishIllegalAction messages below.
                if (!IsThePlayerAndControlledCharacter(CurrentDriver) && !IsThePlayer(_character))
                {
                    gameObject.tag = GameLayersAndTags.T_AI_TO_DEATH;
                }                
                // When the player or a controlled character is the driver, the camera switches to
                // follow this character.
                if (IsThePlayerAndControlledCharacter(CurrentDriver))
                {
                    GameEvents.ChangeTargetOnCamera.Trigger(gameObject);
                }

                if (_characterPhysicsController.CollisionInformation.Below || _character.GetCharacterType() == CharacterStatus.CharacterTypes.Drone)
                {
                    _character.NextAnimationDictionary[(int)AnimationConstants.Tracks.OVERRIDE_MID_1].Clear();
                    _character.NextAnimationDictionary[(int)AnimationConstants.Tracks.OVERRIDE_MID_1].Add(_controlEndAnimationRequest);                    
                    // Waits until the mid override track is actually playing ControlEnd, then
                    // waits for that animation's duration.
                    while (!_character.CurrentAnimationStateDictionary.ContainsKey((int)AnimationConstants.Tracks.OVERRIDE_MID_1)
                        || _character.CurrentAnimationStateDictionary[(int)AnimationConstants.Tracks.OVERRIDE_MID_1] 
                        != CharacterStatus.CharacterAnimationStates.ControlEnd)
                    {
                        yield return _waitForEndOfFrame;
                    }
                    yield return new WaitForSeconds(_character.CurrentAnimationDictionary[(int)AnimationConstants.Tracks.OVERRIDE_MID_1].Animation.Duration);
                }
                // One extra frame so the state checked below reflects the finished animation.
                yield return _waitForEndOfFrame;

                // Death is checked again because the character may have died during the animation
                // waits.
                if (_character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Dead)
                {
                    if (!gameObject.CompareTag(GameLayersAndTags.T_AI_TO_DEATH))
                    {
                        _character.SendMessageToConnectedAbilites(this, CharacterMessages.AbilityMessages.FinishIllegalAction);
                    }
                }
                else
                {
                    _character.NextCharacterMode = CharacterStatus.CharacterModes.Normal;
                    _character.NextAnimationDictionary[(int)AnimationConstants.Tracks.OVERRIDE_MID_1].Clear();
                    _character.NextAnimationDictionary[(int)AnimationConstants.Tracks.OVERRIDE_MID_1].Add(_controlEmptyAnimationRequest);
                    if (!gameObject.CompareTag(GameLayersAndTags.T_AI_TO_DEATH))
                    {
                        _character.SendMessageToConnectedAbilites(this, CharacterMessages.AbilityMessages.FinishIllegalAction);
                    }
                }
            }
        }
        #endregion

        #region Lightdrive Interruption Functions
        /// <summary>
        /// Times the post processing effects when free/destroy a character that is not being controlled
        /// </summary>
        /// <returns></returns>
        private IEnumerator InstantFreeWithAnimationsAndPostProcessing()
        {
            // The Ongoing and Completed Free events frame the post-processing for a character that
            // lost control without a normal free.
            GameEvents.LightdriveEvent.Trigger(LightdriveEventStatus.LightdriveCompletionStatus.Ongoing, LightdriveEventStatus.LightdriveEventType.Free, _character.gameObject.layer, _timeDisableEffectsInstantFree);

            yield return new WaitForSeconds(_timeDisableEffectsInstantFree);

            GameEvents.LightdriveEvent.Trigger(LightdriveEventStatus.LightdriveCompletionStatus.Completed, LightdriveEventStatus.LightdriveEventType.Free, _character.gameObject.layer, _timeDisableEffectsInstantFree);
            
            // InstantFree releases the bullet, removes the driver and starts the hand-back before
            // any stun plays.
            InstantFree();

            // The stun is skipped unless the character is in Normal mode and on the ground. The
            // handle is still cleared on that early exit.
            if (_character.CharacterMode.CurrentState != CharacterStatus.CharacterModes.Normal ||
                _character.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Sliding ||
                _character.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Falling ||
                _character.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Jumping)
            {
                _instantFreeEffectCoroutine = null;
                yield break;
            }        
            // Script mode is requested one frame before the stun animation is queued.
            _character.NextCharacterMode = CharacterStatus.CharacterModes.Script;
            yield return null;
            _character.NextAnimationDictionary[(int)AnimationConstants.Tracks.OVERRIDE_MID_1].Clear();
            _character.NextAnimationDictionary[(int)AnimationConstants.Tracks.OVERRIDE_MID_1].Add(_stunImmidiatelyAnimationRequest);

            // After this wait the stun is replaced by the empty animation and Normal mode is
            // requested.
            yield return new WaitForSeconds(_durationStunAnimation);

            _character.NextAnimationDictionary[(int)AnimationConstants.Tracks.OVERRIDE_MID_1].Clear();
            _character.NextAnimationDictionary[(int)AnimationConstants.Tracks.OVERRIDE_MID_1].Add(_freeEmptyAnimationRequest);
            _character.NextCharacterMode = CharacterStatus.CharacterModes.Normal;
            _instantFreeEffectCoroutine = null;
        }

        /// <summary>
        /// Method to stop the suicide process
        /// </summary>
        private void StopSuicide()
        {
            // Used both to cancel a held suicide and to clean up one that has completed. It resets
            // the flags and animation and sends an Interrupted Destroy event.
            if (_suicideCoroutine != null)
            {
                StopCoroutine(_suicideCoroutine);
                _suicideCoroutine = null;
            }

            _isSuiciding = false;
            _suicided = false;
            _character.NextAnimationDictionary[(int)AnimationConstants.Tracks.OVERRIDE_MID_1].Clear();
            _character.NextAnimationDictionary[(int)AnimationConstants.Tracks.OVERRIDE_MID_1].Add(_suicideEmptyAnimationRequest);
            _character.SendMessageToConnectedAbilites(this, CharacterMessages.AbilityMessages.StopSuicide);

            // Picks the same duration rule as Suicide, so the event carries the length the process
            // would have used.
            GameEvents.LightdriveEvent.Trigger(LightdriveEventStatus.LightdriveCompletionStatus.Interrupted, LightdriveEventStatus.LightdriveEventType.Destroy,
                _character.gameObject.layer, (CurrentDriver == null) && IsThePlayer(_character) ? _SUICIDE_TIME_FOR_SEVEN : _durationSuicideFreeAction);
            _characterSFXController.PlaySound(FMODEventsAndParameters.RequestableSounds.DestroyEnd);

            _character.NextCharacterState = CharacterStatus.CharacterActionStates.None;

            if (_character.gameObject.layer == GameLayersAndTags.L_PLAYABLE_CHARACTER || _character.gameObject.layer == GameLayersAndTags.L_CONTROLLED_CHARACTER)
            {
                InputDeviceManager.Instance.DeviceFXManager.ResetVibration();
            }
        }

        /// <summary>
        /// Method to stop the free process
        /// </summary>
        private void StopFree()
        {
            // Same cleanup as StopSuicide, but for Free, with an Interrupted Free event.
            if (_freeCoroutine != null)
            {
                StopCoroutine(_freeCoroutine);
                _freeCoroutine = null;
            }

            
            _isFreeing = false;
            _free = false;
            _character.NextAnimationDictionary[(int)AnimationConstants.Tracks.OVERRIDE_MID_1].Clear();
            _character.NextAnimationDictionary[(int)AnimationConstants.Tracks.OVERRIDE_MID_1].Add(_freeEmptyAnimationRequest);
            _character.SendMessageToConnectedAbilites(this, CharacterMessages.AbilityMessages.StopFree);

            GameEvents.LightdriveEvent.Trigger(LightdriveEventStatus.LightdriveCompletionStatus.Interrupted, LightdriveEventStatus.LightdriveEventType.Free, _character.gameObject.layer, _durationSuicideFreeAction);
            _characterSFXController.PlaySound(FMODEventsAndParameters.RequestableSounds.FreeEnd);

            _character.NextCharacterState = CharacterStatus.CharacterActionStates.None;

            if (_character.gameObject.layer == GameLayersAndTags.L_PLAYABLE_CHARACTER || _character.gameObject.layer == GameLayersAndTags.L_CONTROLLED_CHARACTER)
            {
                InputDeviceManager.Instance.DeviceFXManager.ResetVibration();
            }
        }

        /// <summary>
        /// Method to free and destroy the controlled character
        /// </summary>
        private void InstantFree()
        {
            // Order matters: the bullet is sent off first, then the driver is removed and control
            // is handed back.
            LightBullet lightBullet = GetBullet();
            if (lightBullet != null)
            {
                lightBullet.ChangeOwnerAndMove(null);
            }

            // The null check comes first because IsThePlayerAndControlledCharacter reads the
            // driver's layer.
            if (CurrentDriver != null && IsThePlayerAndControlledCharacter(CurrentDriver))
            {
                GameEvents.LightdriveEvent.Trigger(LightdriveEventStatus.LightdriveCompletionStatus.Completed, LightdriveEventStatus.LightdriveEventType.Free, _character.gameObject.layer, _durationSuicideFreeAction);
                GameEvents.StopFollowingTargetOnCamera.Trigger();
            }
            Character formerDriver = RemoveDriver();
            // The hand-back only starts when there was a driver to give control to.
            if (formerDriver != null)
            {
                _giveBackControlCoroutine = StartCoroutine(ReturnControlToDriver(formerDriver));
            }

            // Lets the VFX change again and stops both aim-lock effects after control ends.
            _vfx.StopChanges = false;
            _vfx.StopAimLockEffect();
            _vfx.StopAimLockBackLightEffect();
        }
        #endregion

        #region Cleanning Methods
        /// <summary>
        /// Method to give back the control to driver
        /// </summary>
        /// <param name="driver">character which have the control</param>
        private IEnumerator ReturnControlToDriver(Character driver)
        {
            // A driver whose collider is outside the stored camera frustum waits
            // _timeToReturnControlToDriver. A visible driver, or one with no Collider2D, waits one
            // frame.
            if (driver.TryGetComponent<Collider2D>(out Collider2D driverCollider) && !GeometryUtility.TestPlanesAABB(CameraManager.Instance.StoredCameraInfo.Planes, driverCollider.bounds))
            {
                yield return new WaitForSeconds(_timeToReturnControlToDriver);
            }
            else
            {
                yield return _waitForEndOfFrame;
            }

            // A driver in Control mode is sent back to Normal. Any other mode is kept as it is.
            driver.NextCharacterMode = (driver.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Control) ?
                                        CharacterStatus.CharacterModes.Normal : driver.CharacterMode.CurrentState;

            // The camera goes back to the stored camera and follows the driver again.
            if (IsThePlayerAndControlledCharacter(driver))
            {
                CameraManager.Instance.ActivateStoredCamera();
                GameEvents.StartFollowingTargetOnCamera.Trigger();
                GameEvents.ChangeTargetOnCamera.Trigger(driver.gameObject);
                GameEvents.LightdriveEvent.Trigger(LightdriveEventStatus.LightdriveCompletionStatus.Completed, LightdriveEventStatus.LightdriveEventType.Free,
                    _character.gameObject.layer, _durationSuicideFreeAction);
            }
            // Cleared before the kill stat so that CheckDriverConnection can act again on the next
            // tick.
            _giveBackControlCoroutine = null;

            // A kill is counted only when this character is dead, not on the playable layer, and a
            // LevelManager exists.
            if (_character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Dead)
            {
                if (_character.gameObject.layer != GameLayersAndTags.L_PLAYABLE_CHARACTER && LevelManager.Instance != null)
                {
                    LevelManager.Instance.AddKillsStats(1);
                }
            }
        }

        /// <summary>
        /// Method to remove the driver
        /// </summary>
        /// <returns>returns the driver</returns>
        private Character RemoveDriver()
        {
            // Returns the former driver, which may be null. It does not start the hand-back
            // itself; callers decide that.
            Character formerDriver = CurrentDriver;
            CurrentDriver = null;
            _currentDriveGun = null;
            _characterInputController.ChangeInputType(_originalInputType);
            gameObject.layer = _originalLayer;
            return formerDriver;
        }

        /// <summary>
        /// Method to check if the driver has the controlled character layer
        /// </summary>
        /// <param name="driver">driver to check</param>
        /// <returns>true if the driver has the controlled character layer or false in other case</returns>
        private bool IsThePlayerAndControlledCharacter(Character driver)
        {
            // True for a character on either the playable or the controlled layer. The argument
            // must not be null because its layer is read.
            if (driver.gameObject.layer == GameLayersAndTags.L_PLAYABLE_CHARACTER || driver.gameObject.layer == GameLayersAndTags.L_CONTROLLED_CHARACTER)
            {
                return true;
            }
            return false;
        }

        private bool IsThePlayer(Character driver)
        {
            // True only for the playable layer.
            if (driver.gameObject.layer == GameLayersAndTags.L_PLAYABLE_CHARACTER)
            {
                return true;
            }
            return false;
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            // Only AI trigger objects are considered. A MaxControlDistance of -1 in the border
            // instructions leaves the current value unchanged.
            if (other.gameObject.layer == GameLayersAndTags.L_AI_TRIGGER)
            {
                if (other.gameObject.TryGetComponent<AIBorderTrigger>(out AIBorderTrigger trigger) && trigger.borderInfo.Instructions.MaxControlDistance != -1)
                {
                    MaxControlDistance = trigger.borderInfo.Instructions.MaxControlDistance;
                }
            }
        }
        #endregion

        #region Handle Cutscene
        void OnEnable()
        {
            // Subscribes on enable and unsubscribes in OnDisable, so cutscene tracking only runs
            // while the component is active.
            MoreMountains.Tools.EventRegister.MMEventStartListening<UIEvents.CutsceneStart>(this);
            MoreMountains.Tools.EventRegister.MMEventStartListening<UIEvents.CutsceneEnd>(this);
        }

        void OnDisable()
        {
            MoreMountains.Tools.EventRegister.MMEventStopListening<UIEvents.CutsceneStart>(this);
            MoreMountains.Tools.EventRegister.MMEventStopListening<UIEvents.CutsceneEnd>(this);
        }

        /// <summary>
        /// Only the driverless suicide branch of FreeOrSuicide reads this flag.
        /// </summary>
        public void OnMMEvent(UIEvents.CutsceneStart eventType)
        {
            _isInCutscene = true;
        }

        public void OnMMEvent(UIEvents.CutsceneEnd eventType)
        {
            _isInCutscene = false;
        }
        #endregion

        #region Conditional Methods
        private void OnDrawGizmos()
        {
            if (CurrentDriver != null)
            {
                // Draws the control radius around the driver only while there is a driver.
                Gizmos.DrawWireSphere(CurrentDriver.transform.position, MaxControlDistance);
            }
            Gizmos.color = Color.gray;
        }
        #endregion

        /// <summary>
        /// Initialization captures it, and ResetAbility restores MaxControlDistance from it.
        /// </summary>
        private float _initialMaxControlDistance = 0;

        #region Animation Variables
        /// <summary>
        /// Prebuilt requests added to NextAnimationDictionary tracks. Grounded and drone takeovers
        /// use start then idle, and airborne takeovers use the midair request.
        /// </summary>
        AnimationStructs.AnimationRequest _controlStartAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.ControlStart, 
            false, 0, 1.0f, 0.2f, 1f, false, false);
        AnimationStructs.AnimationRequest _controlIdleAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.ControlIdle, 
            true, 0, 1.0f, 0.0f, 1f, true, false);
        AnimationStructs.AnimationRequest _controlIdleMidairAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.ControlMidair, 
            true, 0, 1.0f, 0.0f, 1f, true, false);
        AnimationStructs.AnimationRequest _controlEndAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.ControlEnd, 
            false, 0, 1.0f, 0.2f, 1f, false, false);
        /// <summary>
        /// All three empty requests use the same Empty state and arguments. They end a control,
        /// suicide or free override.
        /// </summary>
        AnimationStructs.AnimationRequest _controlEmptyAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.Empty, 
            false, 0, 1.0f, 0.2f, 1f, false, true);

        AnimationStructs.AnimationRequest _suicideStartAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.SuicideStart, 
            false, 0, 1.0f, 0.2f, 1f, false, false);
        AnimationStructs.AnimationRequest _suicideIdleAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.SuicideIdle, 
            true, 0, 1.0f, 0.0f, 1f, true, false);
        AnimationStructs.AnimationRequest _suicideEmptyAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.Empty, 
            false, 0, 1.0f, 0.2f, 1f, false, true);

        AnimationStructs.AnimationRequest _freeStartAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.FreeStart, 
            false, 0, 1.0f, 0.2f, 1f, false, false);
        AnimationStructs.AnimationRequest _freeContinueAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.FreeContinue, 
            true, 0, 1.0f, 0.0f, 1f, true, false);
        AnimationStructs.AnimationRequest _freeEndAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.FreeEnd, 
            true, 0, 1.0f, 0.0f, 1.0f, false, false);
        AnimationStructs.AnimationRequest _freeEmptyAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.Empty, 
            false, 0, 1.0f, 0.2f, 1f, false, true);

        /// <summary>
        /// The two stun requests differ in one constructor flag. Free queues the first after
        /// FreeEnd, and the instant-free path uses the second.
        /// </summary>
        AnimationStructs.AnimationRequest _stunAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.Stun, 
            false, 0, 1.0f, 0.2f, 1f, true, true);
        AnimationStructs.AnimationRequest _stunImmidiatelyAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.Stun, 
            false, 0, 1.0f, 0.2f, 1f, false, true);

        /// <summary>
        /// Used by StopLightdrive when a playable-layer character returns to Control mode.
        /// </summary>
        AnimationStructs.AnimationRequest _lightDriveControlStartAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.LightDriveControlStart, 
            false, 0, 1.0f, 0.2f, 1f, false, false);
        AnimationStructs.AnimationRequest _lightDriveControlIdleAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.LightDriveControlIdle,
            true, 0, 1.0f, 0.2f, 1f, false, false);

        /// <summary>
        /// Base-track idle queued under the takeover, suicide and free overrides.
        /// </summary>
        AnimationStructs.AnimationRequest _idleAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.Idle, 
            true, 0, 1.0f, 0.2f, 1f, false, false);
        #endregion
    }
}
