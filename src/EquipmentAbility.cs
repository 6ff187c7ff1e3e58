/*
 * Gives a character one pooled piece of equipment and drives it each frame. LateInitialization
 * spawns or restores the equipment from InitialEquipment. A LoadGame event rebuilds it from a
 * LevelSave according to the character type, and RemoveEquipment returns it to the LevelManager
 * pool using that same type mapping. Each ProcessAbility call first advances the exit-from-control
 * animation sequence, then uses or resets the equipment according to the character's mode and
 * action state. Ability messages toggle Active or are forwarded to the equipment, while save, load
 * and scene-unload events keep the equipment in step with the save data and the loaded scenes.
 */
using System;

using MoreMountains.Tools;


using UnityEngine;

namespace SelveRa.EvbeLia
{
    /// <summary>
    /// This class manage the equipment of a character.
    /// This is necessary to add master to the Player Character or the Controlled Equipment.
    /// </summary>
    public class EquipmentAbility : CharacterAbility, MMEventListener<GameEvents.SaveGame>, MMEventListener<GameEvents.LoadGame>, MMEventListener<GameEvents.UnloadScene>
    {
        /// <summary>
        /// The equipment given to the character at initialization.
        /// </summary>
        public enum InitialEquipmentType
        {
            /// <summary>
            /// NoEquipment.
            /// </summary>
            None,
            /// <summary>
            /// Drive Gun.
            /// </summary>
            DriveGun,
            /// <summary>
            /// Enemy Drive Gun.
            /// </summary>
            EnemyDrivegun,
            /// <summary>
            /// Drone Drive Gun.
            /// </summary>
            DroneDrivegun,
        }
        /// <summary>
        /// Null means no equipment. It is filled by LateInitialization or InitializeFromSave and
        /// cleared by RemoveEquipment; CheckPermission skips both use and reset while it is null.
        /// </summary>
        public CharacterEquipment CurrentEquipment { get; protected set; }
        /// <summary>
        /// Anchor for spawned equipment: it is passed to the pool request, and its position,
        /// rotation and scale are copied onto the equipment. Initialization falls back to this
        /// component's own transform when it is left unassigned.
        /// </summary>
        public Transform EquipmentTransform;
        /// <summary>
        /// Chooses the pool type that LateInitialization spawns when nothing is equipped. Only
        /// DriveGun lets the SaveGame handler record HasGun as true.
        /// </summary>
        public InitialEquipmentType InitialEquipment;

        /// <summary>
        /// Seconds spent in the LightDriveControlFinished animation after leaving Control mode; -1
        /// means the exit sequence is armed but has not started.
        /// </summary>
        private float _timerExitControlMode;
        /// <summary>
        /// Request placed on animation layer 0 by CheckControlFinishedAnimation when the character
        /// leaves Control mode; it is built once and reused.
        /// </summary>
        private AnimationStructs.AnimationRequest _lightDriveControlFinishedAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.LightDriveControlFinished, false, 0f, 1f, 0.2f, 1f, false, false);
        /// <summary>
        /// Becomes true only at the end of LateInitialization, so OnEnable reruns
        /// LateInitialization on later enables but not on the first one, before the ability has
        /// connected.
        /// </summary>
        private bool _initialized = false;
        protected override void Initialization()
        {
            base.Initialization();

            if (EquipmentTransform == null)
            {
                EquipmentTransform = this.transform;
            }

            // Cleared here so OnEnable cannot rerun LateInitialization until it has completed
            // once.
            _initialized = false;
        }

        protected override void LateInitialization()
        {
            // Also reached through AddEquipment and OnEnable, so this method runs repeatedly over
            // the object's life.
            ConnectAbility();

            // Existing equipment is only restored, never replaced, so a later AddEquipment with a
            // different type keeps the current equipment.
            if (CurrentEquipment != null)
            {
                CurrentEquipment.RestoreFromInitialization(true);
            }
            else if (CurrentEquipment == null && InitialEquipment == InitialEquipmentType.DriveGun)
            {
                // Each spawn branch follows the same order: take an object from the pool, copy the
                // anchor's pose and scale, bind it to this character, then restore it.
                // InitialEquipment None matches no branch and leaves CurrentEquipment null.
                CurrentEquipment = LevelManager.Instance.RequestObject(PooledTypes.Types.DriveGun, EquipmentTransform, true).GetComponent<CharacterEquipment>();
                CurrentEquipment.transform.position = EquipmentTransform.position;
                CurrentEquipment.transform.rotation = EquipmentTransform.rotation;
                CurrentEquipment.transform.localScale = EquipmentTransform.localScale;
                CurrentEquipment.BindCharacter(_character);
                CurrentEquipment.RestoreFromInitialization(true);
            }
            else if (CurrentEquipment == null && InitialEquipment == InitialEquipmentType.EnemyDrivegun)
            {
                CurrentEquipment = LevelManager.Instance.RequestObject(PooledTypes.Types.EnemyDrivegun, EquipmentTransform, true).GetComponent<CharacterEquipment>();
                CurrentEquipment.transform.position = EquipmentTransform.position;
                CurrentEquipment.transform.rotation = EquipmentTransform.rotation;
                CurrentEquipment.transform.localScale = EquipmentTransform.localScale;
                CurrentEquipment.BindCharacter(_character);
                CurrentEquipment.RestoreFromInitialization(true);
            }
            else if (CurrentEquipment == null && InitialEquipment == InitialEquipmentType.DroneDrivegun)
            {
                CurrentEquipment = LevelManager.Instance.RequestObject(PooledTypes.Types.DroneDrivegun, EquipmentTransform, true).GetComponent<CharacterEquipment>();
                CurrentEquipment.transform.position = EquipmentTransform.position;
                CurrentEquipment.transform.rotation = EquipmentTransform.rotation;
                CurrentEquipment.transform.localScale = EquipmentTransform.localScale;
                CurrentEquipment.BindCharacter(_character);
                CurrentEquipment.RestoreFromInitialization(true);
            }

            // Arms the exit-from-control sequence, so leaving Control mode after this point plays
            // the finished animation once.
            _timerExitControlMode = -1f;

            _initialized = true;

            // UnloadScene is registered here and removed only in OnDestroy, so unloading still
            // returns the equipment to the pool while this component is disabled. SaveGame and
            // LoadGame instead follow OnEnable and OnDisable.
            this.MMEventStartListening<GameEvents.UnloadScene>();
        }

        private void InitializeFromSave(LevelSave save)
        {
            // Three cases: a gun in the save with nothing equipped spawns one, a gun in both keeps
            // the existing equipment, and no gun in the save removes the current equipment. With
            // no gun in either, nothing changes.
            if (save.HasGun && CurrentEquipment == null)
            {
                // The pool type comes from the character type rather than from InitialEquipment:
                // Seven and I0b get DriveGun, Sentinel gets EnemyDrivegun and Drone gets
                // DroneDrivegun. RemoveEquipment uses the same mapping to give the object back.
                if (_character.GetCharacterType() == CharacterStatus.CharacterTypes.Seven || _character.GetCharacterType() == CharacterStatus.CharacterTypes.I0b)
                {
                    // InitialEquipment is rewritten so that later saves and LateInitialization
                    // calls see the type that was actually spawned.
                    InitialEquipment = InitialEquipmentType.DriveGun;
                    CurrentEquipment = LevelManager.Instance.RequestObject(PooledTypes.Types.DriveGun, EquipmentTransform, true).GetComponent<CharacterEquipment>();

                }
                else if (_character.GetCharacterType() == CharacterStatus.CharacterTypes.Sentinel)
                {
                    InitialEquipment = InitialEquipmentType.EnemyDrivegun;
                    CurrentEquipment = LevelManager.Instance.RequestObject(PooledTypes.Types.EnemyDrivegun, EquipmentTransform, true).GetComponent<CharacterEquipment>();

                }
                else if (_character.GetCharacterType() == CharacterStatus.CharacterTypes.Drone)
                {
                    InitialEquipment = InitialEquipmentType.DroneDrivegun;
                    CurrentEquipment = LevelManager.Instance.RequestObject(PooledTypes.Types.DroneDrivegun, EquipmentTransform, true).GetComponent<CharacterEquipment>();
                }

                CurrentEquipment.transform.position = EquipmentTransform.position;
                CurrentEquipment.transform.rotation = EquipmentTransform.rotation;
                CurrentEquipment.transform.localScale = EquipmentTransform.localScale;
                CurrentEquipment.BindCharacter(_character);
                // Saved state is applied through OverrideLateInitialization, instead of the
                // RestoreFromInitialization call used for fresh spawns.
                CurrentEquipment.OverrideLateInitialization(save);
            }
            else if (save.HasGun && CurrentEquipment != null)
            {
                CurrentEquipment.OverrideLateInitialization(save);
            }
            else if (!save.HasGun && CurrentEquipment != null)
            {
                RemoveEquipment();
            }
        }

        public override void ProcessAbility()
        {
            base.ProcessAbility();
            CheckPermission();
        }

        #region COMMONS
        /// <summary>
        /// Checks if this ability can be activated, then uses or resets the equipment.
        /// </summary>
        private void CheckPermission()
        {
            // Runs before the mode checks below, so the exit animation timer keeps advancing even
            // while the character is paused or has no mode.
            CheckControlFinishedAnimation();

            if (_character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Paused || _character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.None)
            {
                return;
            }

            // Active is cleared by Suiciding, Freeing and Died messages, which stops both use and
            // reset here.
            if (CurrentEquipment == null || !Active)
            {
                return;
            }

            // If movements not allowed, we reset the bullet cooldown
            if (_character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Script ||
                _character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Dead ||
                _character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Control ||
                _character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Ready)
            {
                // Modes that block movement reset usage on every frame, so no cooldown carries
                // over when the character returns to normal play.
                ResetUsage();
            }

            // In case we are allowed to use it, we use the equipment
            else if (_character.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Idle || _character.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Walking ||
            _character.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Running || _character.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Flying ||
            _character.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.UsingEquipment)
            {
                // UsingEquipment is an allowed state, so the equipment keeps working while
                // CheckControlFinishedAnimation holds the character in that state.
                UseEquipment();
            }
            else
            {
                // Every other action state also resets usage each frame.
                ResetUsage();
            }
        }

        public void SetEquipmentGraphics(bool active)
        {
            // The Equals(null) check also catches an equipment object that Unity has already
            // destroyed while this reference still points to it.
            if (CurrentEquipment != null && !CurrentEquipment.Equals(null))
            {
                CurrentEquipment.SetEquipmentGraphics(active);
            }
        }

        /// <summary>
        /// Use the equipment. 
        /// </summary>
        private void UseEquipment()
        {
            CurrentEquipment.UseEquipment();
        }

        /// <summary>
        /// Reset the equipment usage. 
        /// </summary>
        private void ResetUsage()
        {
            CurrentEquipment.ResetUsage();
        }

        /// <summary>
        /// Reset the equipment. 
        /// </summary>
        private void ResetEquipment(bool Instantly = false)
        {
            CurrentEquipment.ResetEquipment(Instantly);
        }

        /// <summary>
        /// Lets scripted sequences fire the equipment, because CheckPermission resets usage instead
        /// of using it while the character is in Script mode.
        /// </summary>
        public void UseEquipmentInScriptMode()
        {
            if (_character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Script)
            {
                CurrentEquipment.UseEquipment();
            }
        }

        public override void ResetAbility(bool Instantly = false)
        {
            base.ResetAbility(false);
            // Forcing Active back to true means a reset also undoes an earlier Died, Suiciding or
            // Freeing message.
            Active = true;

            if (CurrentEquipment != null && !CurrentEquipment.Equals(null))
            {
                ResetEquipment(Instantly);
            }
        }

        public void RemoveEquipment()
        {
            // The steps run in this order: reset and unbind while the reference is valid, give the
            // object back to the pool that matches the character type, then drop the reference so
            // CheckPermission stops driving it.
            CurrentEquipment.ResetEquipment(false);           
            CurrentEquipment.UnbindCharacter();

            if (_character.GetCharacterType() == CharacterStatus.CharacterTypes.Seven || _character.GetCharacterType() == CharacterStatus.CharacterTypes.I0b)
            {
                LevelManager.Instance.GiveBackObject(PooledTypes.Types.DriveGun, CurrentEquipment.gameObject);
            }
            else if (_character.GetCharacterType() == CharacterStatus.CharacterTypes.Sentinel)
            {
                LevelManager.Instance.GiveBackObject(PooledTypes.Types.EnemyDrivegun, CurrentEquipment.gameObject);
            }
            else if (_character.GetCharacterType() == CharacterStatus.CharacterTypes.Drone)
            {
                LevelManager.Instance.GiveBackObject(PooledTypes.Types.DroneDrivegun, CurrentEquipment.gameObject);
            }

            CurrentEquipment = null;
        }

        public void AddEquipment(InitialEquipmentType equipmentType)
        {
            // Sets the type and reruns LateInitialization, which spawns only when nothing is
            // equipped; the debug key goes through this method.
            InitialEquipment = equipmentType;
            LateInitialization();
        }

        public override CharacterMessages.AbilityMessages SendAbilityMessage(CharacterAbility sender, CharacterMessages.AbilityMessages message)
        {
            // Suiciding and Freeing only disable the ability; they are not forwarded to the
            // equipment.
            if (message == CharacterMessages.AbilityMessages.Suiciding || message == CharacterMessages.AbilityMessages.Freeing)
            {
                Active = false;
                return CharacterMessages.AbilityMessages.NoAnswer;
            }
            if (message == CharacterMessages.AbilityMessages.Died)
            {
                // On Died, the equipment is reset without the instant flag before the ability is
                // disabled.
                if (CurrentEquipment != null && !CurrentEquipment.Equals(null))
                {
                    ResetEquipment(false);
                }
                Active = false;
                return CharacterMessages.AbilityMessages.NoAnswer;
            }
            if (message == CharacterMessages.AbilityMessages.StopSuicide || message == CharacterMessages.AbilityMessages.StopFree)
            {
                // StopSuicide and StopFree re-enable the ability, undoing Suiciding or Freeing.
                Active = true;
                return CharacterMessages.AbilityMessages.NoAnswer;
            }
            if (message == CharacterMessages.AbilityMessages.InstantFree)
            {
                // InstantFree is forwarded like any other message, but without equipment it
                // answers NoAnswer instead of NoEquipment.
                if (CurrentEquipment != null)
                {
                    return CurrentEquipment.ReceiveMessage(sender, message);
                }
                else
                {
                    return CharacterMessages.AbilityMessages.NoAnswer;
                }
            }
            if (CurrentEquipment != null)
            {
                return CurrentEquipment.ReceiveMessage(sender, message);
            }
            else
            {
                // Tells the sender that no equipment is present to handle the message.
                return CharacterMessages.AbilityMessages.NoEquipment;
            }         
        }

        /// <summary>
        /// After leaving control mode the light drive plays its control finished animation, then the character state is released.
        /// </summary>
        private void CheckControlFinishedAnimation()
        {
            // Only the playable character runs the exit sequence.
            if (_character.gameObject.layer != GameLayersAndTags.L_PLAYABLE_CHARACTER)
            {
                return;
            }
            // On the first frame after leaving Control, PreviousState is Control and the timer is
            // still -1. The character is moved to UsingEquipment, layer 0 is replaced by the
            // finished animation, and the timer starts at 0 so this block does not run again.
            if (_character.CharacterMode.PreviousState == CharacterStatus.CharacterModes.Control && _timerExitControlMode == -1)
            {
                _character.NextCharacterState = CharacterStatus.CharacterActionStates.UsingEquipment;
                _timerExitControlMode = 0f;
                _character.NextAnimationDictionary[0].Clear();
                _character.NextAnimationDictionary[0].Add(_lightDriveControlFinishedAnimationRequest);
            }

            // While layer 0 shows the finished animation, time accumulates; once it passes the
            // animation's duration, the action state is released to None. For a 0.5 s clip at 60
            // fps this takes about 31 frames.
            if (_character.CurrentAnimationStateDictionary.ContainsKey(0) && _character.CurrentAnimationStateDictionary[0] == CharacterStatus.CharacterAnimationStates.LightDriveControlFinished)
            {
                _timerExitControlMode += Time.deltaTime;

                if (_timerExitControlMode > _character.CurrentAnimationDictionary[0].Animation.Duration)
                {
                    _character.NextCharacterState = CharacterStatus.CharacterActionStates.None;
                }
            }

            // Re-entering Control re-arms the sequence for the next exit.
            if (_character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Control && _timerExitControlMode != -1)
            {
                _timerExitControlMode = -1f;
            }
        }
        #endregion
        #region EVENTS

        void OnEnable()
        {
            this.MMEventStartListening<GameEvents.SaveGame>();
            this.MMEventStartListening<GameEvents.LoadGame>();
            if (_initialized)
            {
                LateInitialization();
            }
        }

        void OnDisable()
        {
            this.MMEventStopListening<GameEvents.SaveGame>();
            this.MMEventStopListening<GameEvents.LoadGame>();
        }

        public void OnMMEvent(GameEvents.SaveGame eventType)
        {
            // An empty PathScene addresses every scene; otherwise only a character in the named
            // scene answers.
            if (eventType.PathScene != "")
            {
                if (!eventType.PathScene.Equals(gameObject.scene.path))
                {
                    return;
                }
            }


            // Only the player-tagged character writes HasGun, and only a DriveGun counts, so other
            // equipment types are saved as no gun.
            if (_character.CompareTag(GameLayersAndTags.T_PLAYER))
            {
                eventType.GameSave.HasGun = (CurrentEquipment != null && InitialEquipment == InitialEquipmentType.DriveGun);
            }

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


            // Player-tagged characters rebuild their equipment from the save; other characters
            // keep what they have.
            if (_character.CompareTag(GameLayersAndTags.T_PLAYER))
            {
                InitializeFromSave(eventType.GameSave);
            }

        }
        public void OnMMEvent(GameEvents.UnloadScene eventType)
        {
            // An empty PathScene means every scene is unloading, so the equipment goes back to the
            // pool in that case as well as on a matching path.
            if (eventType.PathScene.Equals("") || eventType.PathScene.Equals(gameObject.scene.path))
            {
                if (CurrentEquipment != null)
                {
                    RemoveEquipment();
                }
            }

        }

        void OnDestroy()
        {
            this.MMEventStopListening<GameEvents.UnloadScene>();
        }
        #endregion

        #region DEBUG FUNTIONS
        private void Update()
        {
            // Debug controls, read only in development builds or when GameManager's debug flag is
            // set, and only for the playable character.
            if (Debug.isDebugBuild || GameManager.Instance.IsDebug)
            {
                if (_character.gameObject.layer != GameLayersAndTags.L_PLAYABLE_CHARACTER)
                {
                    return;
                }
                // Key 9 toggles between adding a DriveGun and removing whatever is equipped.
                if (Input.GetKeyDown(KeyCode.Alpha9) && CurrentEquipment == null)
                {
                    AddEquipment(InitialEquipmentType.DriveGun);
                }
                else if (Input.GetKeyDown(KeyCode.Alpha9) && CurrentEquipment != null)
                {
                    RemoveEquipment();
                }

                if (Input.GetKeyDown(KeyCode.PageDown) || Input.GetKeyDown(KeyCode.T))
                {
                    if (CurrentEquipment != null)
                    {
                        DriveGunEquipment drivegun = (DriveGunEquipment)CurrentEquipment;
                        // PageDown or T lowers the bullet maximum by one, never below 1. If the
                        // gun is full, one light bullet is removed first so the count fits the new
                        // maximum: max 3 with 3 bullets becomes max 2 with 2.
                        if (drivegun.GetMaxBullet() > 1)
                        {
                            if (drivegun.GetCurrentBulletCount() == drivegun.GetMaxBullet())
                            {
                                drivegun.TryRemoveLightBullet().ChangeOwnerAndMove(null);
                            }

                            drivegun.SetMaxBullet(drivegun.GetMaxBullet() - 1);
                            // Dropping to a single bullet hides the companion.
                            if(drivegun.GetMaxBullet() == 1)
                            {
                                drivegun.HideCompanion();
                            }
                            Debug.Log("Current drivegun max bullet: " + drivegun.GetMaxBullet());
                        }

                    }
                }
                if (Input.GetKeyDown(KeyCode.PageUp) || Input.GetKeyDown(KeyCode.Y))
                {
                    if (CurrentEquipment != null)
                    {
                        DriveGunEquipment drivegun = (DriveGunEquipment)CurrentEquipment;
                        // PageUp or Y raises the maximum by one, up to 3. Reaching 2 from 1
                        // initializes the companion, mirroring the hide at 1 above.
                        if (drivegun.GetMaxBullet() < 3)
                        {
                            drivegun.SetMaxBullet(((DriveGunEquipment)CurrentEquipment).GetMaxBullet() + 1);
                            if (drivegun.GetMaxBullet() == 2)
                            {
                                drivegun.InitializeCompanion();
                            }
                            Debug.Log("Current drivegun max bullet: " + drivegun.GetMaxBullet());
                        }
                    }
                }
                
            }
            
        }
        #endregion

    }
}
