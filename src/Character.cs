/*
 * Runs one character's per-frame loop and links it to game-wide events. Each frame in the Play
 * state it processes input, then the abilities in ExecutionOrder, then physics, then commits the
 * state, then runs animation. Abilities and other scripts write NextCharacterState and
 * NextCharacterMode, and ProcessState applies them after abilities and physics have run, so the
 * new state becomes current only late in the frame. Turning a character off is deferred:
 * SetNotActive only raises a flag, and CheckToDisable turns it off once the character reaches a
 * calm state. Start, stop, reset, save, load and spawnpoint events change the mode, reset the
 * character or move the player, and helpers find specific abilities by type in the ability list.
 */
using CharacterAction = SelveRa.EvbeLia.CharacterStatus.CharacterActionStates;
using CharacterMode = SelveRa.EvbeLia.CharacterStatus.CharacterModes;

using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.InputSystem;

using MoreMountains.Tools;
using Spine;
using Spine.Unity;
using SelveRa.EvbeLia;
using System.Linq;
using System.Collections.Concurrent;
using ThreadPriority = System.Threading.ThreadPriority;

namespace SelveRa.EvbeLia {
    [RequireComponent(typeof(CharacterInputController))]
    [RequireComponent(typeof(CharacterPhysicsController))]
    [RequireComponent(typeof(CharacterAnimationController))]
    [RequireComponent(typeof(CharacterVisualEffects))]
    [RequireComponent(typeof(CharacterSFXController))]
    [RequireComponent(typeof(UUID))]
    public class Character : 
        MonoBehaviour, 
        MMEventListener<GameEvents.SaveGame>, 
        MMEventListener<GameEvents.LoadGame>, 
        MMEventListener<GameEvents.ActivateSpawnpoint>, 
        MMEventListener<GameEvents.StartGame>,
        MMEventListener<GameEvents.StopGame>,
        MMEventListener<GameEvents.ResetElements> {
        // Properties public for all character-related scripts//

        // Character State Machine Properties
        [HideInInspector]
        public MMStateMachine<CharacterAction> CharacterActionState;
        /// <summary>
        /// Target action state that ProcessState applies to CharacterActionState every active Play
        /// frame. Setting only CharacterActionState is overwritten by this value in the same frame.
        /// </summary>
        [HideInInspector]
        public CharacterAction NextCharacterState;
        [HideInInspector]
        public MMStateMachine<CharacterMode> CharacterMode;
        /// <summary>
        /// Target mode that ProcessState applies every active Play frame. Writers that need a mode
        /// to persist set this and the state machine together.
        /// </summary>
        [HideInInspector]
        public CharacterMode NextCharacterMode;

        // Animation Dictionary
        [HideInInspector]
        public SortedDictionary<int, List<AnimationStructs.AnimationRequest>>
            NextAnimationDictionary = new SortedDictionary<int, List<AnimationStructs.AnimationRequest>>();
        /// <summary>
        /// Keyed by animation track as int. Initialization gives every AnimationConstants.Tracks
        /// value an empty request list, so lookups by any defined track find a list.
        /// SortedDictionary iterates in ascending track order.
        /// </summary>
        [HideInInspector]
        public SortedDictionary<int, CharacterStatus.CharacterAnimationStates>
            CurrentAnimationStateDictionary = new SortedDictionary<int, CharacterStatus.CharacterAnimationStates>();
        [HideInInspector]
        public SortedDictionary<int, AnimationReferenceAsset>
            CurrentAnimationDictionary = new SortedDictionary<int, AnimationReferenceAsset>();

        // Current Animation Properties
        [HideInInspector]
        public AnimationReferenceAsset CurrentPrimaryAnimation;
        [HideInInspector]
        public AnimationReferenceAsset CurrentSecondaryAnimation;
        [HideInInspector]
        public CharacterStatus.CharacterAnimationStates
            CurrentPrimaryAnimationState;
        [HideInInspector]
        public CharacterStatus.CharacterAnimationStates
            CurrentSecondaryAnimationState;

        // Character Identification
        [SerializeField] private CharacterStatus.CharacterTypes
            _characterType;
        /// <summary>
        /// Read from the UUID component in Awake, so it is set before any Start or event handler
        /// runs.
        /// </summary>
        public string CharacterID { get; private set; }
        /// <summary>
        /// Cleared in Awake and in ResetCharacter. It is set only through SetEnemySpawnerID.
        /// </summary>
        public string EnemySpawnerID { get; private set; }
        /// <summary>
        /// Parent that ResetCharacter reattaches to. Start fills it with the LevelManager transform
        /// if nothing set it earlier.
        /// </summary>
        public Transform OriginalParent {get; private set;}

        // Parts of character
        private CharacterInputController _characterInputController;
        private CharacterPhysicsController _characterPhysicsController;
        private CharacterAnimationController
            _characterAnimationController;
        private CharacterVisualEffects _characterVisualEffects;
        private CharacterSFXController _characterSFXController;
        /// <summary>
        /// All CharacterAbility components on the object, sorted by ExecutionOrder in Start. The
        /// by-type helpers below scan this list and stop at the first match.
        /// </summary>
        private List<CharacterAbility> _characterAbilities;
        /// <summary>
        /// Abilities that opted in through ConnectAbility to receive broadcast messages. It holds
        /// no duplicates.
        /// </summary>
        private List<CharacterAbility> _connectedCharacterAbilities;


        /// <summary>
        /// When false, Awake still takes the deferred disable path, so the skeleton and equipment
        /// graphics switch off at the first frame the character is in a calm state.
        /// </summary>
        [SerializeField] private bool _activeOnStart;
        private bool _active;
        /// <summary>
        /// Pending deactivation. It is read by EveryFrame and IsActive, and cleared only by
        /// SetActive.
        /// </summary>
        private bool _disableAsSoonAsPossible;

        /// <summary>
        /// When true, debug logging prints only when the mode or action state changes from the last
        /// printed pair.
        /// </summary>
        [SerializeField] private bool _dontSpamLog = true;
        [SerializeField] private bool _debugging;

        // Don't touch that!!
        private CharacterStatus.CharacterModes _lastCharacterModeDebugging;
        private CharacterStatus.CharacterActionStates _lastActionStateDebugging;

        private Collider2D _collider;

        /// <summary>
        /// Together with _resumeMessage this makes PauseGame and ResumeGame go out once per
        /// transition instead of every frame.
        /// </summary>
        private bool _pauseMessage;
        /// <summary>
        /// Starts true so the first Play frame does not broadcast ResumeGame without a prior pause.
        /// </summary>
        private bool _resumeMessage;

        protected virtual void Awake() {
            Initialization();
        }

        private void Initialization()
        {
            // Requires a UUID component on the object, which RequireComponent enforces.
            CharacterID = this.GetComponent<UUID>().ID;

            // May be null if the object has no Collider2D. ResetCharacter enables it without a
            // check.
            _collider = GetComponent<Collider2D>();
            EnemySpawnerID = null;

            // Both state machines are created here before any event or ability can read
            // CurrentState.
            CharacterActionState = new MMStateMachine<CharacterAction>(gameObject, true);
            CharacterMode = new MMStateMachine<CharacterMode>(gameObject, true);

            _characterInputController = GetComponent<CharacterInputController>();
            _characterPhysicsController = GetComponent<CharacterPhysicsController>();
            _characterAnimationController = GetComponent<CharacterAnimationController>();
            _characterVisualEffects = GetComponent<CharacterVisualEffects>();
            _characterSFXController = GetComponent<CharacterSFXController>();
            // Captures the abilities in component order. Start re-sorts them by ExecutionOrder.
            _characterAbilities = new List<CharacterAbility>(
                GetComponents<CharacterAbility>());
            _connectedCharacterAbilities = new List<CharacterAbility>();

            // Pause has not been announced yet, and a resume is treated as already sent.
            _pauseMessage = false;
            _resumeMessage = true;

            foreach (
                AnimationConstants.Tracks track
                in (AnimationConstants
                    .Tracks[])Enum.GetValues(
                    typeof(AnimationConstants.Tracks))) {
                NextAnimationDictionary[(int)track] =
                    new List<AnimationStructs.AnimationRequest>();
            }

            // Preset to the opposite of _activeOnStart so SetNotActive sees _active true and
            // raises the deferred flag. For example, with _activeOnStart false, _active becomes
            // true, then _disableAsSoonAsPossible becomes true, and CheckToDisable later clears
            // _active.
            _active = !_activeOnStart;
            if (_activeOnStart) {
                SetActive();
            } else {
                SetNotActive();
            }
        }

        /// <summary>
        /// Sorting happens here, not in Awake, so ExecutionOrder values set by other components'
        /// Awake are in place. List.Sort is not stable, so abilities with equal ExecutionOrder can
        /// run in any relative order.
        /// </summary>
        protected virtual void Start()
        {
            _characterAbilities.Sort(
                delegate (CharacterAbility a, CharacterAbility b)
                { return a.ExecutionOrder.CompareTo(b.ExecutionOrder); });

            // Keeps a parent that was given before Start, for example by a spawner. Otherwise it
            // reparents under the LevelManager.
            if(OriginalParent == null)
            {
                SetOriginalParent(LevelManager.Instance.transform);
            }
        }

        /// <summary>
        /// Inactive characters skip everything, including the pause and resume broadcasts.
        /// </summary>
        private void Update() {
            if (_active == false) return;

            // Outside Play, nothing is processed. PauseGame goes out once on entering Pause. Any
            // non-Play state clears _resumeMessage, so the next Play frame sends ResumeGame even
            // if the state was not Pause.
            if (GameManager.Instance.GameState.CurrentState != GameStatus.GameStates.Play) {
                if (GameManager.Instance.GameState.CurrentState == GameStatus.GameStates.Pause && !_pauseMessage) {
                    _pauseMessage = true;
                    SendMessageToConnectedAbilites(null, CharacterMessages.AbilityMessages.PauseGame);
                }
                if (_resumeMessage) {
                    _resumeMessage = false;
                }
                return;
            }
            // Runs on the first Play frame after a non-Play period. It rearms the pause message
            // and sends ResumeGame with a null sender.
            if (GameManager.Instance.GameState.CurrentState == GameStatus.GameStates.Play && !_resumeMessage) {
                _resumeMessage = true;
                _pauseMessage = false;
                SendMessageToConnectedAbilites(null, CharacterMessages.AbilityMessages.ResumeGame);
            }
            EveryFrame();
        }

        /// <summary>
        /// The order matters: abilities see this frame's input, physics uses what abilities
        /// requested, state is committed after both, and animation reads the committed state.
        /// </summary>
        private void EveryFrame()
        {
            // Checked before processing, so a character that qualifies is turned off here but
            // still finishes this frame's pipeline.
            if (_active == true && _disableAsSoonAsPossible) {
                CheckToDisable();
            }
            ProcessInput();
            ProcessAbilities();
            ProcessPhysics();
            ProcessState();
            ProcessAnimation();

            if (_debugging) {
                if (!_dontSpamLog) {
                    Debug.Log("Character: " + CharacterMode.CurrentState +
                        " " + CharacterActionState.CurrentState);
                } else {
                    if (!CharacterMode.CurrentState.Equals(_lastCharacterModeDebugging) ||
                        !CharacterActionState.CurrentState.Equals(_lastActionStateDebugging)) {
                        Debug.Log("Character: " + CharacterMode.CurrentState + " " + CharacterActionState.CurrentState);
                        _lastCharacterModeDebugging = CharacterMode.CurrentState;
                        _lastActionStateDebugging = CharacterActionState.CurrentState;
                    }
                }
            }
        }

        private void ProcessInput()
        {
            // Each stage is skipped until its controller reports it is initialized.
            if (_characterInputController.Initialized)
            {
                _characterInputController.ProcessInput();
            }
        }

        /// <summary>
        /// Runs enabled, initialized abilities in the sorted order. Fly and Gravity take turns
        /// through their enabled flags.
        /// </summary>
        private void ProcessAbilities() {
            foreach (CharacterAbility ability in _characterAbilities) {
                if (ability.enabled &&
                    ability.AbilityInitialized) { ability.ProcessAbility(); }
            }
        }

        private void ProcessPhysics() {
            if(_characterPhysicsController.PhysicsInitialized)
            {
                _characterPhysicsController.ProcessPhysics();
            }
        }

        /// <summary>
        /// Applies the Next values every frame, so a direct ChangeState elsewhere lasts only if the
        /// matching Next field is set too.
        /// </summary>
        private void ProcessState() {
            CharacterActionState.ChangeState(NextCharacterState);
            CharacterMode.ChangeState(NextCharacterMode);
        }

        private void ProcessAnimation() {
            if (_characterAnimationController.AnimationInitialized) {
                _characterAnimationController.ProcessAnimation();
            }
        }

        /// <summary>
        /// Disabled or uninitialized abilities are not reset.
        /// </summary>
        public void ResetAbilites(bool Instantly = default) {
            foreach (CharacterAbility ability in _characterAbilities) {
                if (ability.enabled &&
                    ability.AbilityInitialized) { ability.ResetAbility(Instantly); }
            }
        }

        public void ResetPhysics() {
            _characterPhysicsController.ResetPhysics();
        }

        /// <summary>
        /// Returns the physics-side flip value that SetFlipScriptMode can overwrite when inPhysics
        /// is true.
        /// </summary>
        public int IsFlip() {
            return _characterPhysicsController.CollisionInformation.IsFlip;
        }

        public bool IsFlipping() {
            return _characterAnimationController.IsFlipping;
        }

        /// <summary>
        /// Reports false as soon as a deactivation is pending, even though Update keeps running
        /// until CheckToDisable succeeds.
        /// </summary>
        public bool IsActive() {
            return _active && _disableAsSoonAsPossible == false;
        }

        /// <summary>
        /// Cancels any pending deactivation and shows the skeleton and equipment again. The null
        /// check covers calls made before Awake has fetched the controller.
        /// </summary>
        public void SetActive() {
            _active = true;
            _disableAsSoonAsPossible = false;
            if (_characterAnimationController != null) _characterAnimationController.EnableSkeleton();
            SetEquipmentGraphics(true);
        }

        /// <summary>
        /// Does nothing if already inactive. Otherwise it only flags the character, and the actual
        /// switch-off waits for CheckToDisable.
        /// </summary>
        public void SetNotActive() {
            if (_active == true) {
                _disableAsSoonAsPossible = true;
            }
        }

        public void FreezeAnimation()
        {
            _characterAnimationController.FreezeAnimation();
        }

        public void UnfreezeAnimation()
        {
            _characterAnimationController.UnfreezeAnimation();
        }

        /// <summary>
        /// Turns off only in Normal mode while idle, walking, running, flying or in None. For
        /// example, Normal plus Walking disables the character, while Normal plus any other action
        /// state, or any other mode, leaves it running and the flag stays set.
        /// </summary>
        public void CheckToDisable()
        {
            if (CharacterMode.CurrentState == CharacterStatus.CharacterModes.Normal &&
                (CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Idle ||
                CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Walking ||
                CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Running ||
                CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Flying ||
                CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.None)) {
                _active = false;
                if (_characterAnimationController != null) _characterAnimationController.DisableSkeleton();
                SetEquipmentGraphics(false);
            }
        }

        public Collider2D GetCharacterCollider() { return _collider; }

        public CharacterStatus.CharacterTypes GetCharacterType()
        {
            return _characterType;
        }

        /// <summary>
        /// Uses the first LightdriveAbility only. It returns null when the character has none.
        /// </summary>
        public Character GetCharacterDriver() {
            foreach (CharacterAbility ability in _characterAbilities) {
                if (ability is LightdriveAbility lightdriveAbility) {
                    return lightdriveAbility.GetDriveGunUser();
                }
            }
            return null;
        }

        /// <summary>
        /// Uses the first LightdriveAbility only. It returns false when the character has none.
        /// </summary>
        public bool IsCharacterInCotrolProcess() {
            foreach (CharacterAbility ability in _characterAbilities) {
                if (ability is LightdriveAbility lightdriveAbility) {
                    return lightdriveAbility.IsOnGoingProcess();
                }
            }
            return false;
        }

        /// <summary>
        /// Falls back to the character's own transform when no LightdriveAbility exists.
        /// </summary>
        public Transform GetInsertionPoint() {
            foreach (CharacterAbility ability in _characterAbilities) {
                if (ability is LightdriveAbility lightDriveAbility) {
                    return lightDriveAbility.GetInsertionPoint(true);
                }
            }
            return this.transform;
        }

        /// <summary>
        /// Reads the first DieAbility. It returns DeathType.None when the character has none.
        /// </summary>
        internal DieAbility.DeathType GetLastDeathType() {
            foreach (CharacterAbility ability in _characterAbilities) {
                if (ability is DieAbility dieAbility) {
                    return dieAbility.LastDeathType;
                }
            }
            return DieAbility.DeathType.None;
        }

        public bool HasEquipment() {
            return GetEquipment() != null;
        }

        /// <summary>
        /// Applies to every EquipmentAbility, not just the first.
        /// </summary>
        public void SetEquipmentGraphics(bool active) {
            foreach (CharacterAbility ability in _characterAbilities) {
                if (ability is EquipmentAbility equipmentAbility) {
                    equipmentAbility.SetEquipmentGraphics(active);
                }
            }
        }

        /// <summary>
        /// Returns the first EquipmentAbility's CurrentEquipment. It is null when there is no such
        /// ability or that ability holds nothing.
        /// </summary>
        public CharacterEquipment GetEquipment() {
            foreach (CharacterAbility ability in _characterAbilities) {
                if (ability is EquipmentAbility equipmentAbility) {
                    return equipmentAbility.CurrentEquipment;
                }
            }
            return null;
        }

        /// <summary>
        /// Every EquipmentAbility receives the equipment. The type defaults to DriveGun.
        /// </summary>
        public void AddEquipment(EquipmentAbility.InitialEquipmentType equipmentType = EquipmentAbility.InitialEquipmentType.DriveGun) {
            foreach (CharacterAbility ability in _characterAbilities) {
                if (ability is EquipmentAbility equipmentAbility) {
                    equipmentAbility.AddEquipment(equipmentType);
                }
            }
        }

        /// <summary>
        /// Skips equipment abilities that hold nothing.
        /// </summary>
        public void RemoveEquipment() {
            foreach (CharacterAbility ability in _characterAbilities) {
                if (ability is EquipmentAbility equipmentAbility && equipmentAbility.CurrentEquipment != null) {
                    equipmentAbility.RemoveEquipment();
                }
            }
        }

        public void UseEquipmentInScriptMode() {
            foreach (CharacterAbility ability in _characterAbilities) {
                if (ability is EquipmentAbility equipmentAbility) {
                    equipmentAbility.UseEquipmentInScriptMode();
                }
            }
        }

        public void SetAimPoint(float minAimLength, float middleAimLength, Vector2 aimPoint) {
            _characterAnimationController.SetAimDirection(
                minAimLength,
                middleAimLength,
                aimPoint);
        }

        public void StopAimThisFrame() {
            _characterAnimationController.ForceStopAimThisFrame();
        }

        /// <summary>
        /// Writes the flip to the animation controller. It also writes the physics flip used by
        /// IsFlip only when inPhysics is true.
        /// </summary>
        public void SetFlipScriptMode(int flip, bool inPhysics = false) {
            _characterAnimationController.FlipVariableScriptMode = flip;
            if (inPhysics) { _characterPhysicsController.CollisionInformation.IsFlip = flip; }
        }

        /// <summary>
        /// Same as SetFlipScriptMode, and also sets FlipTiredScriptMode on the animation
        /// controller.
        /// </summary>
        public void SetFlipTiredScriptMode(int flip, bool inPhysics = false) {
            _characterAnimationController.FlipVariableScriptMode = flip;
            _characterAnimationController.FlipTiredScriptMode = true;
            if (inPhysics) { _characterPhysicsController.CollisionInformation.IsFlip = flip; }
        }

        /// <summary>
        /// Sets the animation-side flip to 0 only. FlipTiredScriptMode and the physics flip keep
        /// their values.
        /// </summary>
        public void ResetFlipScriptMode() {
            SetFlipScriptMode(0);
        }

        /// <summary>
        /// Connecting twice is ignored, so a connected ability receives each broadcast once.
        /// </summary>
        public void ConnectAbility(CharacterAbility ability)
        {
            if(!_connectedCharacterAbilities.Contains(ability))
            {
                _connectedCharacterAbilities.Add(ability);
            }
        }

        public void DisconnectAbility(CharacterAbility ability) { _connectedCharacterAbilities.Remove(ability); }

        /// <summary>
        /// With a receiver, only that ability is sent the message, whether or not it is connected,
        /// enabled or initialized. Without one, each enabled, initialized connected ability is sent
        /// it in connection order. Replies come back in the same order. CheckAbilityMessage then
        /// runs in both cases.
        /// </summary>
        public List<CharacterMessages.AbilityMessages> SendMessageToConnectedAbilites(
            CharacterAbility sender,
            CharacterMessages.AbilityMessages message,
            CharacterAbility receiver = null) {
            List<CharacterMessages.AbilityMessages> messages = new List<CharacterMessages.AbilityMessages>();
            if (receiver != null) {
                messages.Add(receiver.SendAbilityMessage(sender, message));
            } else {
                foreach (CharacterAbility ability in _connectedCharacterAbilities) {
                    if (ability.enabled &&
                        ability.AbilityInitialized) {
                        messages.Add(ability.SendAbilityMessage(sender, message));
                    }
                }
            }
            CheckAbilityMessage(message);
            return messages;
        }

        /// <summary>
        /// Acts only when both a FlyAbility and a GravityAbility exist. If several of a type exist,
        /// the last one in the list is the one switched.
        /// </summary>
        private void CheckAndEnableFlyAbility() {
            FlyAbility flyAbility = null;
            GravityAbility gravityAbility = null;
            foreach (CharacterAbility ability in _characterAbilities) {
                if (ability as FlyAbility != null) { flyAbility = ability as FlyAbility; }
                else if (ability as GravityAbility != null) { gravityAbility = ability as GravityAbility; }
            }
            if (flyAbility != null && gravityAbility != null) {
                flyAbility.enabled = true;
                gravityAbility.enabled = false;
            }
        }

        /// <summary>
        /// Reverse of CheckAndEnableFlyAbility: flight off, gravity on, again only when both
        /// abilities exist.
        /// </summary>
        private void CheckAndDisableFlyAbility() {
            FlyAbility flyAbility = null;
            GravityAbility gravityAbility = null;
            foreach (CharacterAbility ability in _characterAbilities) {
                if (ability as FlyAbility != null) { flyAbility = ability as FlyAbility; }
                else if (ability as GravityAbility != null) { gravityAbility = ability as GravityAbility; }
            }
            if (flyAbility != null && gravityAbility != null) {
                flyAbility.enabled = false;
                gravityAbility.enabled = true;
            }
        }

        // Check to execute a actions depending of the status of the ability
        private void CheckAbilityMessage(CharacterMessages.AbilityMessages message)
        {
            // A Died message switches the character from flying to gravity, whoever sent it.
            if(message == CharacterMessages.AbilityMessages.Died)
            {
                CheckAndDisableFlyAbility();
            }
        }

        /// <summary>
        /// Puts the character back into a neutral state for reuse.
        /// </summary>
        public void ResetCharacter(bool Instantly = default) {
            EnemySpawnerID = null;
            // A controlled character first goes back to the AI layer. The tag checks then see the
            // new layer, so it ends up tagged as AI enemy faction.
            if (gameObject.layer == GameLayersAndTags.L_CONTROLLED_CHARACTER) {
                gameObject.layer = GameLayersAndTags.L_AI_CHARACTER;
            }
            if (gameObject.layer == GameLayersAndTags.L_PLAYABLE_CHARACTER) {
                gameObject.tag = GameLayersAndTags.T_PLAYER;
            }
            if (gameObject.layer == GameLayersAndTags.L_AI_CHARACTER) {
                gameObject.tag = GameLayersAndTags.T_AI_ENEMY_FACTION;
            } 

            // Sets both the current and the Next values so the following ProcessState does not
            // restore the old mode or action.
            CharacterMode.ChangeState(CharacterStatus.CharacterModes.None);
            NextCharacterMode = CharacterStatus.CharacterModes.None;
            CharacterActionState.ChangeState(CharacterStatus.CharacterActionStates.None);
            NextCharacterState = CharacterStatus.CharacterActionStates.None;

            ResetPhysics();
            _characterVisualEffects.ResetCharacterVisualEffects();
            _characterAnimationController.ResetAnimations();
            // Runs before ResetAbilites because that call skips disabled abilities. With both
            // present, FlyAbility is now enabled and gets reset, and GravityAbility is skipped.
            CheckAndEnableFlyAbility();
            ResetAbilites(Instantly);
            _characterInputController.ResetInputType();

            // Reattaches to the saved parent and turns the collider back on.
            transform.SetParent(OriginalParent);
            _collider.enabled = true;
        }
        /// <summary>
        /// Both fields are set so the Normal mode persists through ProcessState.
        /// </summary>
        public void PlayCharacter() {
            CharacterMode.ChangeState(CharacterStatus.CharacterModes.Normal);
            NextCharacterMode = CharacterStatus.CharacterModes.Normal;
        }

        /// <summary>
        /// Both fields are set so the Ready mode persists through ProcessState.
        /// </summary>
        public void ReadyCharacter() {
            CharacterMode.ChangeState(CharacterStatus.CharacterModes.Ready);
            NextCharacterMode = CharacterStatus.CharacterModes.Ready;
        }

        /// <summary>
        /// Both fields are set so the Paused mode persists through ProcessState.
        /// </summary>
        private void PauseCharacter() {
            CharacterMode.ChangeState(CharacterStatus.CharacterModes.Paused);
            NextCharacterMode = CharacterStatus.CharacterModes.Paused;
        }

        public void SetEnemySpawnerID(string ID)
        {
            EnemySpawnerID = ID;
        }

        /// <summary>
        /// Also reparents right away, and ResetCharacter returns the character to this transform
        /// later.
        /// </summary>
        public void SetOriginalParent(Transform originalParent)
        {
            OriginalParent = originalParent;
            transform.SetParent(originalParent);
        }

        #region Event Management
        /// <summary>
        /// Registers for the six game events while the component is enabled. OnDisable mirrors this
        /// list.
        /// </summary>
        void OnEnable() {
            EventRegister.MMEventStartListening<GameEvents.SaveGame>(this);
            EventRegister.MMEventStartListening<GameEvents.StartGame>(this);
            EventRegister.MMEventStartListening<GameEvents.StopGame>(this);
            EventRegister.MMEventStartListening<GameEvents.LoadGame>(this);
            EventRegister.MMEventStartListening<GameEvents.ResetElements>(this);
            EventRegister.MMEventStartListening<GameEvents.ActivateSpawnpoint>(this);
        }

        void OnDisable() {
            EventRegister.MMEventStopListening<GameEvents.SaveGame>(this);
            EventRegister.MMEventStopListening<GameEvents.StartGame>(this);
            EventRegister.MMEventStopListening<GameEvents.StopGame>(this);
            EventRegister.MMEventStopListening<GameEvents.LoadGame>(this);
            EventRegister.MMEventStopListening<GameEvents.ResetElements>(this);
            EventRegister.MMEventStopListening<GameEvents.ActivateSpawnpoint>(this);
        }

        /// <summary>
        /// Handles only events whose PathScene is empty, and only a player-tagged character writes
        /// its position into the save.
        /// </summary>
        public void OnMMEvent(GameEvents.SaveGame eventType) {
            if(eventType.PathScene != "") { return; }
            if (gameObject.CompareTag(GameLayersAndTags.T_PLAYER)) {
                eventType.GameSave.PlayerPosition =
                new LevelSave.Vector2S(transform.position.x, transform.position.y);
            }
        }

        /// <summary>
        /// Uses the same filter as saving. Only the player's position is restored.
        /// </summary>
        public void OnMMEvent(GameEvents.LoadGame eventType) {
            if(eventType.PathScene != "") { return; }
            if (gameObject.CompareTag(GameLayersAndTags.T_PLAYER)) {
                transform.position = new Vector2(
                    eventType.GameSave.PlayerPosition.X,
                    eventType.GameSave.PlayerPosition.Y);
            }
        }

        /// <summary>
        /// The companion is teleported first, while the character still stands at its old position,
        /// then the player moves to the spawnpoint.
        /// </summary>
        public void OnMMEvent(GameEvents.ActivateSpawnpoint eventType) {
            if (gameObject.CompareTag(GameLayersAndTags.T_PLAYER)) {
                if (GetEquipment() is DriveGunEquipment equipment) {
                    equipment.TeleportCompanionWithCharacter(eventType.SpawnPointPosition);
                }
                transform.position = eventType.SpawnPointPosition;
            }
        }

        /// <summary>
        /// An event with a PathScene starts only characters in that scene. An event without one
        /// starts every character.
        /// </summary>
        public void OnMMEvent(GameEvents.StartGame eventType) {
            if(eventType.PathScene != "") {
                if(!eventType.PathScene.Equals(gameObject.scene.path)) { return; }
            }
            PlayCharacter();
        }

        /// <summary>
        /// Every listening character is paused, with no scene filter.
        /// </summary>
        public void OnMMEvent(GameEvents.StopGame eventType) {
            PauseCharacter();
        }

        /// <summary>
        /// Resets with Instantly left at its default value.
        /// </summary>
        public void OnMMEvent(GameEvents.ResetElements eventType) {
            ResetCharacter();
        }
        #endregion Event Management
    } // end character class
} // end namespace 
