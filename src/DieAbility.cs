/*
 * Detects and carries out the death of a character. Unity collision and trigger callbacks, suicide
 * messages from other abilities and a debug toggle record a pending death by setting a can-die
 * flag and a death type. The per-tick ProcessAbility pass then turns that pending request into the
 * Dead mode. CheckPermission gates the work on the character's current mode. CheckDeath first
 * sweeps dark light nodes touched in earlier frames, then picks animations, visual effects and a
 * delayed impact coroutine by death type, notifies connected abilities and raises game events. The
 * _isDead flag makes a death apply once, until ResetAbility clears it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SelveRa.EvbeLia
{
    /// <summary>
    /// Check for collisions to detect death to the main character and calls method to warn other abilities about it's death.
    /// </summary>
    [RequireComponent(typeof(Collider2D))]
    public class DieAbility : CharacterAbility
    {
        /// <summary>
        /// Different types of deaths for the chracater to communicate between objects and abilities.
        /// </summary>
        public enum DeathType
        {
            /// <summary>
            /// ResetAbility stores None. CheckDeath sends None, and any value without its own
            /// branch, to the dissolve effect with no sound.
            /// </summary>
            None = 0,
            Fall = 1,
            Suicide = 2,
            Crush = 3,
            MineExplosion = 4,
            Lightning = 5,
            DarkLight = 6,
            Melee = 7
        }

        /// <summary>
        /// Custom reloading times for the different deaths.
        /// </summary>
        [Serializable]
        public struct CustomReload
        {
            /// <summary>
            /// CheckCustomReload compares the death being applied against this field and uses only
            /// the first entry that matches; later entries with the same type are ignored.
            /// </summary>
            public DeathType Death;
            public float TimeBeforeReloadingScene;
            public float FadeTime;
            /// <summary>
            /// The value is copied as-is to the level manager; the Range attribute only limits the
            /// inspector slider to 0..1.
            /// </summary>
            [Range(0.0f, 1.0f)] public float TimeScaleOnDeath;
            public float SlowDownTimeDelay;
            public float SlowDownTimeDuration;
        }

        /// <summary>
        /// Pairs a touched dark light node with the frame on which the touch was recorded, so the
        /// sweep in CheckDeath can wait before deciding whether the node kills.
        /// </summary>
        private struct DarkLightNodeKiller
        {
            public DarkLightNodeV2 Node;
            public int Frame;
        }
        
        [SerializeField] [Tooltip("The strength of the camera impulse when dying")]
        private float _cameraImpulseStrength = 2f;

        #region Visual effects variables

        /// <summary>
        /// CheckDeath copies this into the Delay of the suicide end request when a suicide death is
        /// applied.
        /// </summary>
        [SerializeField] private float _suicideAnimationDuration = 1f;

        /// <summary>
        /// The animation requests are built once per component and reused for every death; only the
        /// suicide end request's Delay is changed at runtime.
        /// </summary>
        private AnimationStructs.AnimationRequest _suicideStartAnimationRequest = new AnimationStructs.AnimationRequest(
            CharacterStatus.CharacterAnimationStates.SuicideStart, false, 0, 1, 0.2f, 1);

        private AnimationStructs.AnimationRequest _suicideIdleAnimationRequest = new AnimationStructs.AnimationRequest(
            CharacterStatus.CharacterAnimationStates.SuicideIdle, true, 0, 1, 0.2f, 1);

        private AnimationStructs.AnimationRequest _suicideEndAnimationRequest = new AnimationStructs.AnimationRequest(
            CharacterStatus.CharacterAnimationStates.SuicideEnd, false, 0, 1, 0.2f, 1);

        private AnimationStructs.AnimationRequest _dieFromCrushAnimationRequest = new AnimationStructs.AnimationRequest(
            CharacterStatus.CharacterAnimationStates.DieFromCrush, false, 0, 1, 0.2f, 1);

        private AnimationStructs.AnimationRequest _dieFromMeleeBackAnimationRequest = new AnimationStructs.AnimationRequest(
            CharacterStatus.CharacterAnimationStates.DieFromMeleeBack, false, 0, 1, 0.2f, 1);
        
        private AnimationStructs.AnimationRequest _dieFromMeleeFrontAnimationRequest = new AnimationStructs.AnimationRequest(
            CharacterStatus.CharacterAnimationStates.DieFromMeleeFront, false, 0, 1, 0.2f, 1);
        
        #endregion

        #region Custom reload

        /// <summary>
        /// These are per-death-type overrides for the reload sequence. They are looked up only when
        /// one of the two player character types dies.
        /// </summary>
        [Header("Reload Custom")] [SerializeField]
        private List<CustomReload> _customReloads = new List<CustomReload>();

        #endregion

        /// <summary>
        /// A layer passes when OR-ing its bit into the mask leaves the mask unchanged. For example,
        /// layer 8 passes only if bit 256 is already set in the mask.
        /// </summary>
        [SerializeField]
        [Tooltip("The layer of the collider that can kill the character (melee object, death collider, ...).")]
        private LayerMask _collisionMask;
        /// <summary>
        /// Cached in Initialization. PerformImpactEffects tests its bounds against the camera
        /// frustum when a non-player character dies.
        /// </summary>
        private Collider2D _characterCollider;
        /// <summary>
        /// Marks a pending death request. Collisions, triggers, suicide messages, the dark light
        /// sweep and the debug toggle set it, and CheckDeath consumes it. Only Initialization and
        /// ResetAbility clear it.
        /// </summary>
        private bool _canDie;
        /// <summary>
        /// World position of the object that landed the melee hit. CheckDeath uses it to aim the
        /// melee and fragmentation effects.
        /// </summary>
        private Vector2 _killerPosition;
        /// <summary>
        /// Each new hit overwrites the death type, so when several sources fire before the next
        /// CheckDeath, the last value written is the one applied.
        /// </summary>
        private DeathType _deathType;
        /// <summary>
        /// When true, both physics callbacks return at once. Suicide messages, the debug toggle and
        /// dark light nodes already recorded can still cause a death.
        /// </summary>
        private bool _invincible;
        // Indicates the last reason of the character's death.
        public DeathType LastDeathType => _deathType;

        /// <summary>
        /// The node list must exist before any collision callback, sweep or ResetAbility runs,
        /// because all of them use it.
        /// </summary>
        protected override void Initialization()
        {
            base.Initialization();
            _characterCollider = GetComponent<Collider2D>();
            _simulateDeath = false;
            _isDead = false;
            _darkLightNodes = new List<DarkLightNodeKiller>();
            _invincible = false;
        }

        /// <summary>
        /// Registration is done in the late pass. CheckDeath later broadcasts Died through
        /// SendMessageToConnectedAbilites.
        /// </summary>
        protected override void LateInitialization()
        {
            ConnectAbility();
        }

        /// <summary>
        /// A death is only applied from this per-tick path, through CheckPermission and CheckDeath,
        /// and never directly inside the physics callbacks.
        /// </summary>
        public override void ProcessAbility()
        {
            base.ProcessAbility();
            CheckPermission();
        }
        
        /// <summary>
        /// Resets variables of die ability.
        /// </summary>
        /// <param name="Instantly"></param>
        public override void ResetAbility(bool Instantly = false)
        {
            // Instantly is not used: every flag is cleared at once, including _isDead, so the
            // character can die again. Recorded dark light nodes are dropped, and _killerPosition
            // keeps its last value.
            _canDie = false;
            _isDead = false;
            _deathType = DeathType.None;
            _simulateDeath = false;
            _darkLightNodes.Clear();
            _invincible = false;
        }

        /// <summary>
        /// START OLD SWITCH CODE (EXTERNAL SCRIPT SUPPROT)
        /// Calling this method will mark die ability to simulate death, that is used when an external script determines that player has died, but the death shouldn't be systemized.
        /// </summary>
        public void SimulateNextDeath()
        {
            // This only suppresses the global CharacterDeathEvent in CheckDeath. Animations,
            // effects, ability messages and the player-only events still run. The flag stays set
            // until ResetAbility.
            _simulateDeath = true;
        }
        // END OLD SWITCH CODE

        #region Debugging

        [Header("Debugging")] [SerializeField] private DeathType DeathTypeDebugging;
        /// <summary>
        /// An inspector toggle. CheckPermission turns it into a pending death of type
        /// DeathTypeDebugging and switches it back off, so it fires once.
        /// </summary>
        [SerializeField] private bool KillCharacterDebugging;

        #endregion

        /// <summary>
        /// Dark light nodes touched by this character, with at most one entry per node because of
        /// the ContainsNode check before each add.
        /// </summary>
        private List<DarkLightNodeKiller> _darkLightNodes;
        /// <summary>
        /// Scratch values, written only inside OnCollisionEnter2D while a node entry is being
        /// built.
        /// </summary>
        private DarkLightNodeV2 _darkLightNodeSupport;
        private DarkLightNodeKiller _darkLightNodeKiller;
        private bool _simulateDeath;
        /// <summary>
        /// Set after CheckDeath has applied a death. While set, it blocks further deaths and all
        /// collision and trigger handling until ResetAbility.
        /// </summary>
        private bool _isDead;
        /// <summary>
        /// Loop index for the dark light sweep, kept as a field and reset to 0 at the start of each
        /// sweep.
        /// </summary>
        private int _counter;

        /// <summary>
        /// Checks the death permission for the main character. It only allows in case of a normal character state.
        /// </summary>
        private void CheckPermission()
        {
            // Dead, Paused and None skip everything, including the debug toggle, which then stays
            // armed until the character is back in a live mode.
            if (_character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Dead ||
                _character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Paused ||
                _character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.None)
            {
                return;
            }

            // Debug
            if (KillCharacterDebugging)
            {
                _canDie = true;
                _deathType = DeathTypeDebugging;
                KillCharacterDebugging = false;
            }

            // Modes not named in either check do nothing here. A pending _canDie is kept and
            // applied on a later tick, once the mode is Normal, Control, Ready or Script.
            if (_character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Normal ||
                _character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Control ||
                _character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Ready ||
                _character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Script)
            {
                CheckDeath();
            }
        }

        /// <summary>
        /// Checks if the dieAbility lets the man character die or not.
        /// </summary>
        private void CheckDeath()
        {
            // The sweep runs before the pending check, so a node touched in an earlier frame can
            // set _canDie and be applied in this same call.
            CheckCollisionsWithDarkLightNodes();

            // _canDie is never cleared here, so _isDead is what stops this block from running on
            // every later tick.
            if (_canDie && !_isDead)
            {
                // Dead is requested as the next mode rather than set now. Until the switch
                // happens, _isDead keeps this block from repeating.
                _character.NextCharacterMode = CharacterStatus.CharacterModes.Dead;
                _character.NextCharacterState = CharacterStatus.CharacterActionStates.None;

                // Only the two player character types get the reload overrides, the progression
                // unlock, the achievement check, the player-death event and the peripheral
                // lighting event.
                if (_character.GetCharacterType() == CharacterStatus.CharacterTypes.Seven ||
                    _character.GetCharacterType() == CharacterStatus.CharacterTypes.I0b)
                {
                    // START OLD SWITCH CODE (PROGRESSION SYSTEM SUPPORT)
                    CheckCustomReload(_deathType);
                    
                    GameManager.Instance.UnlockDeath(_deathType);
                    AchievementEvent.CheckObtain.Trigger(AchievementEvent.AchievementTypes.PlayerDeath);
                    GameEvents.PlayerIsDead.Trigger();
                    // END OLD SWITCH CODE

                    if (iCUEManager.Instance.Initialized)
                    {
                        // The peripheral lighting event runs only when its manager reports that it
                        // is initialised. It uses one profile for dark light deaths and a shared
                        // profile for every other type.
                        if (_deathType == DeathType.DarkLight)
                        {
                            iCUEWrapper.CgSdkSetEvent(iCUEManager
                                .iCUEProfiles
                                .SDKL_ShockBlue
                                .ToString());
                        }
                        else
                        {
                            iCUEWrapper.CgSdkSetEvent(iCUEManager.iCUEProfiles
                                .SDKL_SparksWhite
                                .ToString());
                        }
                    }
                }

                // Each branch picks effects for one death type and starts PerformImpactEffects
                // with its own sound. Only Fall passes a delay, of one second.
                if (_deathType == DeathType.Suicide)
                {
                    _suicideEndAnimationRequest.Delay = _suicideAnimationDuration;
                    // Slot 4 of the next-animation dictionary is cleared and refilled, so the
                    // death animations replace whatever was queued in that slot.
                    _character.NextAnimationDictionary[4].Clear();
                    _character.NextAnimationDictionary[4].Add(_suicideStartAnimationRequest);
                    _character.NextAnimationDictionary[4].Add(_suicideIdleAnimationRequest);

                    _characterVisualEffects.ExplodeSuicide(_character.HasEquipment());
                    StartCoroutine(PerformImpactEffects(0, FMODEventsAndParameters.RequestableSounds.Explosion));
                }
                else if (_deathType == DeathType.Lightning)
                {
                    _characterVisualEffects.DissolveParticlesCharacter(0);
                    StartCoroutine(PerformImpactEffects(0, FMODEventsAndParameters.RequestableSounds.None));
                }
                else if (_deathType == DeathType.Crush)
                {
                    // Drones explode instead of playing the crush animation, but they keep the
                    // same fall sound.
                    if (_character.GetCharacterType() == CharacterStatus.CharacterTypes.Drone)
                    {
                        _characterVisualEffects.ExplodeSuicide(_character.HasEquipment());
                        StartCoroutine(PerformImpactEffects(0, FMODEventsAndParameters.RequestableSounds.DeathFall));
                    }
                    else
                    {
                        // START OLD SWITCH CODE
                        _character.NextAnimationDictionary[4].Clear();
                        _character.NextAnimationDictionary[4].Add(_dieFromCrushAnimationRequest);
                        StartCoroutine(PerformImpactEffects(0, FMODEventsAndParameters.RequestableSounds.DeathFall));
                        // END OLD SWITCH CODE
                    }
                }
                else if (_deathType == DeathType.Fall)
                {
                    // Fall adds no visual effect here. The impact, sound, camera shake and
                    // vibration follow after one second.
                    StartCoroutine(PerformImpactEffects(1, FMODEventsAndParameters.RequestableSounds.DeathFall));
                }
                else if (_deathType == DeathType.Melee)
                {
                    // Melee effects and the explosion sound are started for every character type,
                    // before the drone and non-drone paths split.
                    _characterVisualEffects.StartMeleeEffects(_killerPosition);
                    StartCoroutine(PerformImpactEffects(0, FMODEventsAndParameters.RequestableSounds.Explosion));

                    if (_character.GetCharacterType() == CharacterStatus.CharacterTypes.Drone)
                    {
                        _characterVisualEffects.ExplodeSuicide(_character.HasEquipment());
                    }
                    else
                    {
                        // Non-drone victims fragment relative to the killer's position. A front or
                        // back death animation is then chosen by comparing facing with the
                        // killer's x position.
                        _characterVisualEffects.FragmentationDeath(_killerPosition, _character.HasEquipment());
                        _character.NextAnimationDictionary[4].Clear();

                        // START OLD SWITCH CODE (NOT WORKING PROPERLY)
                        if ((_character.IsFlip() > 0 && _killerPosition.x > transform.position.x) ||
                            (_character.IsFlip() < 0 && _killerPosition.x < transform.position.x))
                        {
                            _character.NextAnimationDictionary[4].Add(_dieFromMeleeFrontAnimationRequest);
                        }
                        else
                        {
                            _character.NextAnimationDictionary[4].Add(_dieFromMeleeBackAnimationRequest);
                        }
                        // END OLD SWITCH CODE
                    }
                }
                else if (_deathType == DeathType.DarkLight)
                {
                    _characterVisualEffects.PlayDarkLightDeathEffect();
                    StartCoroutine(PerformImpactEffects(0, FMODEventsAndParameters.RequestableSounds.DarkLight));
                }
                else if (_deathType == DeathType.MineExplosion)
                {
                    _characterVisualEffects.ExplodeMine(_character.HasEquipment());
                    StartCoroutine(PerformImpactEffects(0, FMODEventsAndParameters.RequestableSounds.Explosion));
                }
                else
                {
                    // None, and any type without its own branch, dissolves the character with no
                    // sound.
                    _characterVisualEffects.DissolveParticlesCharacter(0);
                    StartCoroutine(PerformImpactEffects(0, FMODEventsAndParameters.RequestableSounds.None));
                }

                // Connected abilities are told about the death before _isDead is set.
                _character.SendMessageToConnectedAbilites(this, CharacterMessages.AbilityMessages.Died);
                if (!_simulateDeath)
                {
                    // Skipped once SimulateNextDeath has been called. The flag is not cleared
                    // here, so every later death is also kept silent until ResetAbility.
                    GameEvents.CharacterDeathEvent.Trigger(this.gameObject, _character.CharacterID);
                }

                _isDead = true;
            }
        }
        
        /// <summary>
        /// Called when receives a message from other object.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        public override CharacterMessages.AbilityMessages SendAbilityMessage(CharacterAbility sender,
            CharacterMessages.AbilityMessages message)
        {
            // Only RequestDieFromSuicide is handled. It records a pending suicide even while the
            // character is invincible, and CheckDeath's _isDead check decides whether it takes
            // effect. Every message gets NoAnswer back.
            if (message == CharacterMessages.AbilityMessages.RequestDieFromSuicide)
            {
                _canDie = true;
                _deathType = DeathType.Suicide;
            }

            return CharacterMessages.AbilityMessages.NoAnswer;
        }

        /// <summary>
        /// Turning this on only stops new collision and trigger deaths; a death already pending is
        /// not cleared.
        /// </summary>
        public void SetInvincibility(bool invincible)
        {
            _invincible = invincible;
        }

        /// <summary>
        /// Performs these effects after a death. They are the same as coroutine to see if something is meant to happen later after some delay.
        /// </summary>
        /// <param name="delay">Delay for the function.</param>
        /// <param name="sound">The pending sound to be played</param>
        private IEnumerator PerformImpactEffects(float delay = 0f,
            FMODEventsAndParameters.RequestableSounds sound = FMODEventsAndParameters.RequestableSounds.None)
        {
            yield return new WaitForSeconds(delay);

            // Player deaths always trigger the post-process impact. Other characters trigger it
            // only if their collider bounds intersect the camera frustum planes stored by the
            // camera manager.
            if (_character.GetCharacterType() == CharacterStatus.CharacterTypes.Seven ||
                _character.GetCharacterType() == CharacterStatus.CharacterTypes.I0b)
            {
                GameEvents.ImpactPostProcessEvent.Trigger();
            }
            else // If the enemy dies inside the rendering boundaries it makes impact.
            {
                if (GeometryUtility.TestPlanesAABB(CameraManager.Instance.StoredCameraInfo.Planes,
                    _characterCollider.bounds))
                {
                    // START OLD SWITCH CODE
                    GameEvents.ImpactPostProcessEvent.Trigger();
                    // END OLD SWITCH CODE
                }
            }

            // START OLD SWITCH CODE
            _characterSFXController.PlaySound(sound);
            
            // The camera impulse plays for every death, at the character's position, whether or
            // not the character is on screen.
            CameraManager.Instance.PlayImpulse(_cameraImpulseStrength, 1, transform.position, 0.2f, 0.7f);
            
            // Controller vibration starts only when the dying object is on the playable or
            // controlled character layer.
            if (_character.gameObject.layer == GameLayersAndTags.L_PLAYABLE_CHARACTER ||
                _character.gameObject.layer == GameLayersAndTags.L_CONTROLLED_CHARACTER)
            {
                InputDeviceManager.Instance.DeviceFXManager.StartVibrationPulse(
                    InputStatus.VibrationPulseType.HighGrossImpact, InputStatus.VibrationPriority.High, 1);
            }
            // END OLD SWITCH CODE

            yield return null;
        }

        /// <summary>
        /// Called when two rigidbodys collide with each other.
        /// </summary>
        /// <param name="other">Other.</param>
        private void OnCollisionEnter2D(Collision2D other)
        {
            if (_invincible)
            {
                return;
            }
            
            // Contacts from layers outside the mask, or any contact once a death has been applied,
            // are ignored.
            if (_collisionMask == (_collisionMask | 1 << other.gameObject.layer) && !_isDead) // Then the object that collided can kill.
            {
                // START OLD SWITCH CODE
                if (!other.otherCollider.CompareTag(GameLayersAndTags.T_CHARACTER_WEAPON) &&
                    other.collider.CompareTag(GameLayersAndTags.T_CHARACTER_WEAPON))
                {
                    // Check if collided objects are from different layers. (should be)
                    if ((other.gameObject.layer == GameLayersAndTags.L_AI_CHARACTER &&
                        (gameObject.layer == GameLayersAndTags.L_PLAYABLE_CHARACTER ||
                        gameObject.layer == GameLayersAndTags.L_CONTROLLED_CHARACTER)) ||
                        (other.gameObject.layer == GameLayersAndTags.L_PLAYABLE_CHARACTER ||
                        other.gameObject.layer == GameLayersAndTags.L_CONTROLLED_CHARACTER) &&
                        gameObject.layer == GameLayersAndTags.L_AI_CHARACTER)
                    {
                        if (_character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Normal ||
                            _character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Control ||
                            _character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Ready ||
                            _character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Script)
                        {
                            _canDie = true;
                            _deathType = DeathType.Melee;
                            // Stores the other object's position for the melee effects in
                            // CheckDeath.
                            _killerPosition = other.transform.position;
                            
                            // When an AI dies to a player-side weapon, the level's kill count
                            // rises by one at the moment of the hit, before the death itself is
                            // applied.
                            if ((other.gameObject.layer == GameLayersAndTags.L_PLAYABLE_CHARACTER ||
                                other.gameObject.layer == GameLayersAndTags.L_CONTROLLED_CHARACTER) &&
                                gameObject.layer == GameLayersAndTags.L_AI_CHARACTER)
                            {
                                LevelManager.Instance.AddKillsStats(1);
                            }
                        }
                    }
                }
                else if (!other.otherCollider.CompareTag(GameLayersAndTags.T_CHARACTER_WEAPON) && 
                    other.collider.gameObject.layer == GameLayersAndTags.L_DARK_LIGHT)
                {
                    if (other.collider.CompareTag(GameLayersAndTags.T_DARK_LIGHT_NODE) ||
                        other.collider.CompareTag(GameLayersAndTags.T_DARK_LIGHT_AGENT) ||
                        other.collider.CompareTag(GameLayersAndTags.T_DARK_LIGHT_BLOB))
                    {
                        if (_character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Normal ||
                            _character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Control ||
                            _character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Ready ||
                            _character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Script)
                        {
                            // Nodes do not kill on contact. They are recorded with the current
                            // frame and judged later by the sweep. Blobs kill at once, and other
                            // tags that passed the check set nothing here.
                            if (other.gameObject.CompareTag(GameLayersAndTags.T_DARK_LIGHT_NODE))
                            {
                                _darkLightNodeSupport = other.gameObject.GetComponent<DarkLightNodeV2>();

                                if (_darkLightNodeSupport != null)
                                {
                                    // Repeated contacts with a node already in the list keep its
                                    // first recorded frame.
                                    if (!ContainsNode(_darkLightNodeSupport))
                                    {
                                        _darkLightNodeKiller = new DarkLightNodeKiller
                                        {
                                            Node = _darkLightNodeSupport,
                                            Frame = Time.frameCount
                                        };

                                        _darkLightNodes.Add(_darkLightNodeKiller);
                                    }
                                }
                            }
                            else if (other.gameObject.CompareTag(GameLayersAndTags.T_DARK_LIGHT_BLOB))
                            {
                                _canDie = true;
                                _deathType = DeathType.DarkLight;
                            }
                        }
                    }
                }
                // END OLD SWITCH CODE
            }
        }

        /// <summary>
        /// Called when another collider enters the trigger.
        /// </summary>
        /// <param name="other"></param>
        private void OnTriggerEnter2D(Collider2D other)
        {
            if (_invincible)
            {
                return;
            }
            
            // Each hazard tag sets its death type and returns, so one trigger contact records one
            // death. Drones are not affected by fall zones.
            if (_collisionMask == (_collisionMask | 1 << other.gameObject.layer) && !_isDead) // Then the object that collided can kill.
            {
                if (other.gameObject.CompareTag(GameLayersAndTags.T_DEATH_FALL) && 
                    _character.GetCharacterType() != CharacterStatus.CharacterTypes.Drone)
                {
                    if (_character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Normal ||
                        _character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Control ||
                        _character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Ready ||
                        _character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Script)
                    {
                        _canDie = true;
                        _deathType = DeathType.Fall;
                        return;
                    }
                }

                if (other.gameObject.CompareTag(GameLayersAndTags.T_DEATH_CRUSH))
                {
                    if (_character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Normal ||
                        _character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Control ||
                        _character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Ready ||
                        _character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Script)
                    {
                        _canDie = true;
                        _deathType = DeathType.Crush;
                        return;
                    }
                }

                if (other.gameObject.CompareTag(GameLayersAndTags.T_DEATH_LIGHTNING))
                {
                    if (_character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Normal ||
                        _character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Control ||
                        _character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Ready ||
                        _character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Script)
                    {
                        _canDie = true;
                        _deathType = DeathType.Lightning;
                        return;
                    }
                }

                // The lightning sensor tag records the same Lightning death as a direct strike.
                if (other.gameObject.CompareTag(GameLayersAndTags.T_DEATH_LIGHTNING_SENSOR))
                {
                    if (_character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Normal ||
                        _character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Control ||
                        _character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Ready ||
                        _character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Script)
                    {
                        _canDie = true;
                        _deathType = DeathType.Lightning;
                        return;
                    }
                }

                if (other.gameObject.CompareTag(GameLayersAndTags.T_DEATH_MINE))
                {
                    if (_character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Normal ||
                        _character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Control ||
                        _character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Ready ||
                        _character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Script)
                    {
                        _canDie = true;
                        _deathType = DeathType.MineExplosion;
                        return;
                    }
                }

                if (other.gameObject.CompareTag(GameLayersAndTags.T_DEATH_MINE))
                {
                    _canDie = true;
                }
            }
        }

        // START OLD SWITCH CODE
        private void CheckCustomReload(DeathType deathType)
        {
            // A linear search; the first match wins. With no match, the level manager keeps
            // whatever values it already holds.
            foreach (var cr in _customReloads)
            {
                if (deathType == cr.Death)
                {
                    LevelManager.Instance.TimeBeforeReloadingSceneCustom = cr.TimeBeforeReloadingScene;
                    LevelManager.Instance.FadeTimeCustom = cr.FadeTime;
                    LevelManager.Instance.TimeScaleOnDeathCustom = cr.TimeScaleOnDeath;
                    LevelManager.Instance.SlowDownTimeDelay = cr.SlowDownTimeDelay;
                    LevelManager.Instance.SlowDownTimeDuration = cr.SlowDownTimeDuration;
                    break;
                }
            }
        }

        /// <summary>
        /// A linear search over the recorded entries, comparing each stored node with the given
        /// one.
        /// </summary>
        private bool ContainsNode(DarkLightNodeV2 node)
        {
            foreach (DarkLightNodeKiller nodeKiller in _darkLightNodes)
            {
                if(nodeKiller.Node == node)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The sweep walks the list in place. Removing an entry shifts the later ones down, so the
        /// index is stepped back before the shared increment, and the same slot is checked again.
        /// </summary>
        private void CheckCollisionsWithDarkLightNodes()
        {
            _counter = 0;

            while(_counter < _darkLightNodes.Count)
            {
                // Example: a node recorded at frame 100 is skipped at frame 101, since the
                // difference is 1, and is judged from frame 102 on.
                if(Time.frameCount - _darkLightNodes[_counter].Frame > 1)
                {
                    // A node reporting a number above zero kills and ends the sweep, leaving the
                    // remaining entries in place. A node reporting zero or less has its entry
                    // dropped.
                    if(_darkLightNodes[_counter].Node.GetDarkLightNodeNumber() > 0)
                    {
                        _canDie = true;
                        _deathType = DeathType.DarkLight;
                        return;
                    }
                    else
                    {
                        _darkLightNodes.RemoveAt(_counter);
                        _counter--;
                    }
                }

                _counter++;
            }
        }
        // END OLD SWITCH CODE
    }
}
