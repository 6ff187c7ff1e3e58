/*
 * Plays the hunter character's FMOD sounds and keeps their spatial settings in step with the
 * camera. Initialization creates one event instance per configured event path and caches, for each
 * one, the id of its distance-attenuation parameter. For the free and destroy sounds it also
 * caches the id of an outro parameter. Spine animation starts, Spine events and PlaySound requests
 * then pick an instance, refresh its attenuation and position through SetAttenuation, and start
 * it. While a collider tagged as the camera sound listener touches this object, a coroutine keeps
 * setting the maximum distance of three long-running instances to that listener box's width. Pause
 * and resume events pause or unpause two of those instances, disabling stops all three, and
 * destruction stops them and then releases every instance.
 */
using MoreMountains.Tools;
using Spine;
using UnityEngine;


namespace SelveRa.EvbeLia
{
    /// <summary>
    /// The Collider2D is required because SetAttenuation tests its bounds against the camera
    /// frustum. It also receives the collision callbacks that start and stop the spatialization
    /// coroutine.
    /// </summary>
    [RequireComponent(typeof(Collider2D))]
    public class HunterCharacterSFXController : CharacterSFXController, MMEventListener<UIEvents.PauseGameEvent>, MMEventListener<UIEvents.ResumeGameEvent>
    {
        #region References
        /// <summary>
        /// Event paths set in the inspector, one for each sound. Initialization turns each path
        /// into one reusable event instance.
        /// </summary>
        [FMODUnity.EventRef] public string _hunterBarking = "";
        [FMODUnity.EventRef] public string _hunterDeathMindControl = "";
        [FMODUnity.EventRef] public string _hunterFootstepGround = "";
        [FMODUnity.EventRef] public string _hunterFootstepMetal = "";
        [FMODUnity.EventRef] public string _hunterFootstepMud = "";
        [FMODUnity.EventRef] public string _hunterHissing = "";
        [FMODUnity.EventRef] public string _hunterHowling = "";
        [FMODUnity.EventRef] public string _hunterJump = "";
        [FMODUnity.EventRef] public string _hunterLandingGround = "";
        [FMODUnity.EventRef] public string _hunterLandingMetal = "";
        [FMODUnity.EventRef] public string _hunterLandingMud = "";
        [FMODUnity.EventRef] public string _hunterYielp = "";
        [FMODUnity.EventRef] public string _hunterScratching = "";
        [FMODUnity.EventRef] public string _hunterMindControl = "";

        [FMODUnity.EventRef] public string _explosion = "";
        [FMODUnity.EventRef] public string _stunAfterMindControl = "";
        [FMODUnity.EventRef] public string _usingSevenActivator = "";

        [FMODUnity.EventRef] public string _meleeAttack = "";
        [FMODUnity.EventRef] public string _free = "";
        [FMODUnity.EventRef] public string _destroy = "";
        [FMODUnity.EventRef] public string _meleeDeath = "";
        [FMODUnity.EventRef] public string _beingShoot = "";
        [FMODUnity.EventRef] public string _deathByFall = "";
        [FMODUnity.EventRef] public string _fallSound = "";
        [FMODUnity.EventRef] public string _darkLightDeathSound = "";

        /// <summary>
        /// Each sound keeps its instance together with the id of that event's distance-attenuation
        /// parameter. Ids are looked up per event because each event description holds its own
        /// parameter.
        /// </summary>
        private FMOD.Studio.EventInstance _hunterBarkingInstance;
        private FMOD.Studio.PARAMETER_ID _hunterBarkingOnScreenAttenuation;

        private FMOD.Studio.EventInstance _hunterDeathMindControlInstance;
        private FMOD.Studio.PARAMETER_ID _hunterDeathMindControlOnScreenAttenuation;

        private FMOD.Studio.EventInstance _hunterFootstepGroundInstance;
        private FMOD.Studio.PARAMETER_ID _hunterFootstepGroundOnScreenAttenuation;

        private FMOD.Studio.EventInstance _hunterFootstepMetalInstance;
        private FMOD.Studio.PARAMETER_ID _hunterFootstepMetalOnScreenAttenuation;

        private FMOD.Studio.EventInstance _hunterFootstepMudInstance;
        private FMOD.Studio.PARAMETER_ID _hunterFootstepMudOnScreenAttenuation;

        private FMOD.Studio.EventInstance _hunterHissingInstance;
        private FMOD.Studio.PARAMETER_ID _hunterHissingOnScreenAttenuation;

        private FMOD.Studio.EventInstance _hunterHowlingInstance;
        private FMOD.Studio.PARAMETER_ID _hunterHowlingOnScreenAttenuation;

        private FMOD.Studio.EventInstance _hunterJumpInstance;
        private FMOD.Studio.PARAMETER_ID _hunterJumpOnScreenAttenuation;

        private FMOD.Studio.EventInstance _hunterLandingGroundInstance;
        private FMOD.Studio.PARAMETER_ID _hunterLandingGroundOnScreenAttenuation;

        private FMOD.Studio.EventInstance _hunterLandingMetalInstance;
        private FMOD.Studio.PARAMETER_ID _hunterLandingMetalOnScreenAttenuation;

        private FMOD.Studio.EventInstance _hunterLandingMudInstance;
        private FMOD.Studio.PARAMETER_ID _hunterLandingMudOnScreenAttenuation;

        private FMOD.Studio.EventInstance _hunterYielpInstance;
        private FMOD.Studio.PARAMETER_ID _hunterYielpOnScreenAttenuation;

        private FMOD.Studio.EventInstance _hunterScratchingInstance;
        private FMOD.Studio.PARAMETER_ID _hunterScratchingOnScreenAttenuation;

        private FMOD.Studio.EventInstance _hunterMindControlInstance;
        private FMOD.Studio.PARAMETER_ID _hunterMindControlOnScreenAttenuation;

        private FMOD.Studio.EventInstance _explosionInstance;
        private FMOD.Studio.PARAMETER_ID _explosionOnScreenAttenuation;

        private FMOD.Studio.EventInstance _stunAfterMindControlInstance;
        private FMOD.Studio.PARAMETER_ID _stunAfterMindControlOnScreenAttenuation;

        private FMOD.Studio.EventInstance _usingSevenActivatorInstance;
        private FMOD.Studio.PARAMETER_ID _usingSevenActivatorOnScreenAttenuation;

        private FMOD.Studio.EventInstance _meleeAttackInstance;
        private FMOD.Studio.PARAMETER_ID _meleeAttackOnScreenAttenuation;

        private FMOD.Studio.EventInstance _freeInstance;
        private FMOD.Studio.PARAMETER_ID _freeOnScreenAttenuation;
        /// <summary>
        /// Id of the free event's outro parameter. PlaySound writes 0 to it when the sound starts
        /// and 1 when the sound should move to its outro.
        /// </summary>
        private FMOD.Studio.PARAMETER_ID _freeToOutro;

        private FMOD.Studio.EventInstance _destroyInstance;
        private FMOD.Studio.PARAMETER_ID _destroyOnScreenAttenuation;
        /// <summary>
        /// Id of the destroy event's outro parameter, handled the same way as the free event's
        /// outro.
        /// </summary>
        private FMOD.Studio.PARAMETER_ID _destroyToOutro;

        private FMOD.Studio.EventInstance _meleeDeathInstance;
        private FMOD.Studio.PARAMETER_ID _meleeDeathOnScreenAttenuation;

        private FMOD.Studio.EventInstance _beingShootInstance;
        private FMOD.Studio.PARAMETER_ID _beingShootOnScreenAttenuation;

        private FMOD.Studio.EventInstance _deathByFallInstance;
        private FMOD.Studio.PARAMETER_ID _deathByFallOnScreenAttenuation;

        private FMOD.Studio.EventInstance _fallSoundInstance;
        private FMOD.Studio.PARAMETER_ID _fallSoundOnScreenAttenuation;

        private FMOD.Studio.EventInstance _deathDarkLightInstance;
        private FMOD.Studio.PARAMETER_ID _deathDarkLightOnScreenAttenuation;

        /// <summary>
        /// Cached in Initialization and read by every SetAttenuation call for the on-screen test.
        /// </summary>
        private Collider2D _collider;

        /// <summary>
        /// Handle of the running spatialization coroutine, if one is running. It is stopped before
        /// a new one starts, so at most one runs at a time.
        /// </summary>
        private Coroutine _spatializeCoroutine;
        /// <summary>
        /// Written into each instance's MAXIMUM_DISTANCE property by SetAttenuation. It is 0 until
        /// a camera listener collider is touching this object, and it goes back to 0 when that
        /// contact ends or the object is destroyed.
        /// </summary>
        private float _maxSpatializeDistance;
        #endregion

        #region Init
        protected override void Initialization()
        {
            // Base initialization runs first, so the character reference and ground-type state
            // used by the handlers below are set up by the base class.
            base.Initialization();

            // Create Event Instances
            FMOD.Studio.EventDescription description = new FMOD.Studio.EventDescription();
            // These two structs are passed by value into SetInstance and SetOutro, so each call
            // fills only its own copy. The locals here serve as scratch storage.
            FMOD.Studio.PARAMETER_DESCRIPTION parameter = new FMOD.Studio.PARAMETER_DESCRIPTION();

            // Every configured sound gets its instance here, once, and the same instance is
            // restarted each time the sound plays. All 24 instances created here are released in
            // OnDestroy.
            SetInstance(_hunterFootstepGround, ref _hunterFootstepGroundInstance, ref _hunterFootstepGroundOnScreenAttenuation, description, parameter);
            SetInstance(_hunterFootstepMetal, ref _hunterFootstepMetalInstance, ref _hunterFootstepMetalOnScreenAttenuation, description, parameter);
            SetInstance(_hunterFootstepMud, ref _hunterFootstepMudInstance, ref _hunterFootstepMudOnScreenAttenuation, description, parameter);
            SetInstance(_hunterLandingGround, ref _hunterLandingGroundInstance, ref _hunterLandingGroundOnScreenAttenuation, description, parameter);
            SetInstance(_hunterLandingMetal, ref _hunterLandingMetalInstance, ref _hunterLandingMetalOnScreenAttenuation, description, parameter);
            SetInstance(_hunterLandingMud, ref _hunterLandingMudInstance, ref _hunterLandingMudOnScreenAttenuation, description, parameter);
            SetInstance(_hunterBarking, ref _hunterBarkingInstance, ref _hunterBarkingOnScreenAttenuation, description, parameter);
            SetInstance(_hunterDeathMindControl, ref _hunterDeathMindControlInstance, ref _hunterDeathMindControlOnScreenAttenuation, description, parameter);
            SetInstance(_hunterHissing, ref _hunterHissingInstance, ref _hunterHissingOnScreenAttenuation, description, parameter);
            SetInstance(_hunterHowling, ref _hunterHowlingInstance, ref _hunterHowlingOnScreenAttenuation, description, parameter);
            SetInstance(_hunterJump, ref _hunterJumpInstance, ref _hunterJumpOnScreenAttenuation, description, parameter);
            SetInstance(_hunterYielp, ref _hunterYielpInstance, ref _hunterYielpOnScreenAttenuation, description, parameter);
            SetInstance(_hunterScratching, ref _hunterScratchingInstance, ref _hunterScratchingOnScreenAttenuation, description, parameter);
            SetInstance(_hunterMindControl, ref _hunterMindControlInstance, ref _hunterMindControlOnScreenAttenuation, description, parameter);
            SetInstance(_explosion, ref _explosionInstance, ref _explosionOnScreenAttenuation, description, parameter);
            SetInstance(_meleeAttack, ref _meleeAttackInstance, ref _meleeAttackOnScreenAttenuation, description, parameter);
            SetInstance(_free, ref _freeInstance, ref _freeOnScreenAttenuation, description, parameter);
            SetInstance(_destroy, ref _destroyInstance, ref _destroyOnScreenAttenuation, description, parameter);
            SetInstance(_meleeDeath, ref _meleeDeathInstance, ref _meleeDeathOnScreenAttenuation, description, parameter);
            SetInstance(_beingShoot, ref _beingShootInstance, ref _beingShootOnScreenAttenuation, description, parameter);
            SetInstance(_deathByFall, ref _deathByFallInstance, ref _deathByFallOnScreenAttenuation, description, parameter);
            SetInstance(_stunAfterMindControl, ref _stunAfterMindControlInstance, ref _stunAfterMindControlOnScreenAttenuation, description, parameter);
            SetInstance(_fallSound, ref _fallSoundInstance, ref _fallSoundOnScreenAttenuation, description, parameter);
            SetInstance(_darkLightDeathSound, ref _deathDarkLightInstance, ref _deathDarkLightOnScreenAttenuation, description, parameter);

            // This must run after the SetInstance calls for the free and destroy sounds, because
            // SetOutro reads the parameter from the instance's description. Before those calls the
            // instances do not exist yet.
            SetOutro(ref _freeInstance, description, ref _freeToOutro, parameter);
            SetOutro(ref _destroyInstance, description, ref _destroyToOutro, parameter);

            _collider = GetComponent<Collider2D>();
            // Starts at 0, so sounds triggered before any contact with the listener get a maximum
            // distance of 0.
            _maxSpatializeDistance = 0f;
        }
        #endregion

        #region Events
        public override void HandleSpineEvent(TrackEntry trackEntry, Spine.Event e)
        {
            // Once the character is dead, no further sounds start from Spine events.
            if (_character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Dead)
                return;

            // A footstep picks its sound from the ground type last recorded in _standingGround.
            // Any ground type other than Normal, Metal or Mud plays nothing.
            if (e.Data.Name.Equals(FMODEventsAndParameters.SE_H_FOOTSTEP))
            {
                if (_standingGround == GroundChangeTrigger.GroundType.Normal)
                {
                    SetAttenuation(_hunterFootstepGroundInstance, _hunterFootstepGroundOnScreenAttenuation);
                    _hunterFootstepGroundInstance.start();
                }
                else if (_standingGround == GroundChangeTrigger.GroundType.Metal)
                {
                    SetAttenuation(_hunterFootstepMetalInstance, _hunterFootstepMetalOnScreenAttenuation);
                    _hunterFootstepMetalInstance.start();
                }
                else if (_standingGround == GroundChangeTrigger.GroundType.Mud)
                {
                    SetAttenuation(_hunterFootstepMudInstance, _hunterFootstepMudOnScreenAttenuation);
                    _hunterFootstepMudInstance.start();
                }
            }
        }
        public override void HandleSpineAnimation(TrackEntry trackEntry)
        {
            // Dead characters also ignore animation-start triggers.
            if (_character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Dead)
                return;

            // The animation name selects the sound, and the first matching branch wins. Scratching
            // and hissing are each triggered by two different animation names, and names with no
            // branch play nothing.
            if (trackEntry.Animation.Name.Equals(FMODEventsAndParameters.SE_H_BARKING))
            {
                SetAttenuation(_hunterBarkingInstance, _hunterBarkingOnScreenAttenuation);
                _hunterBarkingInstance.start();
            }
            else if (trackEntry.Animation.Name.Equals(FMODEventsAndParameters.SE_H_JUMP))
            {
                SetAttenuation(_hunterJumpInstance, _hunterJumpOnScreenAttenuation);
                _hunterJumpInstance.start();
            }
            else if (trackEntry.Animation.Name.Equals(FMODEventsAndParameters.SE_H_LANDING))
            {
                // Landing uses the same ground-type selection as footsteps, with separate landing
                // events for each surface.
                if (_standingGround == GroundChangeTrigger.GroundType.Normal)
                {
                    SetAttenuation(_hunterLandingGroundInstance, _hunterLandingGroundOnScreenAttenuation);
                    _hunterLandingGroundInstance.start();
                }
                else if (_standingGround == GroundChangeTrigger.GroundType.Metal)
                {
                    SetAttenuation(_hunterLandingMetalInstance, _hunterLandingMetalOnScreenAttenuation);
                    _hunterLandingMetalInstance.start();
                }
                else if (_standingGround == GroundChangeTrigger.GroundType.Mud)
                {
                    SetAttenuation(_hunterLandingMudInstance, _hunterLandingMudOnScreenAttenuation);
                    _hunterLandingMudInstance.start();
                }
            }
            else if (trackEntry.Animation.Name.Equals(FMODEventsAndParameters.SE_H_SCRACTHING) || trackEntry.Animation.Name.Equals(FMODEventsAndParameters.SE_H_SCRATCHING_IDLE))
            {
                SetAttenuation(_hunterScratchingInstance, _hunterScratchingOnScreenAttenuation);
                _hunterScratchingInstance.start();
            }
            else if (trackEntry.Animation.Name.Equals(FMODEventsAndParameters.SE_H_HOWLING))
            {
                SetAttenuation(_hunterHowlingInstance, _hunterHowlingOnScreenAttenuation);
                _hunterHowlingInstance.start();
            }
            else if (trackEntry.Animation.Name.Equals(FMODEventsAndParameters.SE_H_PRESTATE) || trackEntry.Animation.Name.Equals(FMODEventsAndParameters.SE_H_PRESTATE_2))
            {
                SetAttenuation(_hunterHissingInstance, _hunterHissingOnScreenAttenuation);
                _hunterHissingInstance.start();
            }
            else if (trackEntry.Animation.Name.Equals(FMODEventsAndParameters.SE_H_MELEE_ATTACK))
            {
                SetAttenuation(_meleeAttackInstance, _meleeAttackOnScreenAttenuation);
                _meleeAttackInstance.start();
            }
            else if (trackEntry.Animation.Name.Equals(FMODEventsAndParameters.SE_H_DEATH_MELEE))
            {
                SetAttenuation(_meleeDeathInstance, _meleeDeathOnScreenAttenuation);
                _meleeDeathInstance.start();
            }
            else if (trackEntry.Animation.Name.Equals(FMODEventsAndParameters.SE_H_BEING_SHOOT))
            {
                SetAttenuation(_beingShootInstance, _beingShootOnScreenAttenuation);
                _beingShootInstance.start();
            }
            else if (trackEntry.Animation.Name.Equals(FMODEventsAndParameters.SE_H_DEATH_BY_FALL))
            {
                SetAttenuation(_deathByFallInstance, _deathByFallOnScreenAttenuation);
                _deathByFallInstance.start();
            }
            else if (trackEntry.Animation.Name.Equals(FMODEventsAndParameters.SE_H_STUN))
            {
                SetAttenuation(_stunAfterMindControlInstance, _stunAfterMindControlOnScreenAttenuation);
                _stunAfterMindControlInstance.start();
            }
        }
        #endregion

        #region Sets
        /// <summary>
        /// Creates the event instance from its path and places it at this object's current
        /// position. It then finds the event's distance-attenuation parameter by name and stores
        /// that parameter's id through parameterId for later setParameterByID calls.
        /// </summary>
        private void SetInstance(string _eventRef, ref FMOD.Studio.EventInstance instance, ref FMOD.Studio.PARAMETER_ID parameterId, FMOD.Studio.EventDescription currentDescription, FMOD.Studio.PARAMETER_DESCRIPTION currentParameter)
        {
            instance = FMODUnity.RuntimeManager.CreateInstance(_eventRef);
            instance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(gameObject));

            instance.getDescription(out currentDescription);
            currentDescription.getParameterDescriptionByName(FMODEventsAndParameters.P_DISTANCE_ATTENUATION_ACTIVE, out currentParameter);
            parameterId = currentParameter.id;
        }

        /// <summary>
        /// Expects an instance that SetInstance has already created. It looks up the outro
        /// parameter in that event's description and stores its id through parameterId.
        /// </summary>
        private void SetOutro(ref FMOD.Studio.EventInstance instance,
                                FMOD.Studio.EventDescription currentDescription,
                                ref FMOD.Studio.PARAMETER_ID parameterId,
                                FMOD.Studio.PARAMETER_DESCRIPTION currentParameter)
        {
            instance.getDescription(out currentDescription);
            currentDescription.getParameterDescriptionByName(FMODEventsAndParameters.P_TO_OUTRO, out currentParameter);
            parameterId = currentParameter.id;
        }

        /// <summary>
        /// Must run before each start so the event reflects where the hunter is now. The frustum
        /// planes come from the camera manager's stored info and are tested against this collider's
        /// bounds.
        /// </summary>
        private void SetAttenuation(FMOD.Studio.EventInstance instance, FMOD.Studio.PARAMETER_ID parameterId)
        {
            // The result is true when the collider's bounds box intersects the stored camera
            // frustum planes, meaning at least part of the hunter is in view.
            bool vizible = GeometryUtility.TestPlanesAABB(CameraManager.Instance.StoredCameraInfo.Planes, _collider.bounds);

            // Off screen the attenuation parameter is set to 1, and on screen it is set to 0. For
            // example, a hunter standing fully outside the camera view plays its next footstep
            // with the parameter at 1.
            if (!vizible)
                instance.setParameterByID(parameterId, 1f);
            else
                instance.setParameterByID(parameterId, 0f);

            // Uses whatever distance the spatialization coroutine last stored. For example, with a
            // listener box 20 units wide the limit is 20, and with no contact it is 0.
            instance.setProperty(FMOD.Studio.EVENT_PROPERTY.MAXIMUM_DISTANCE, _maxSpatializeDistance);
            // Moves the event to the object's current transform, because the instance was only
            // positioned once at creation.
            instance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(gameObject));
        }

        /// <summary>
        /// Handles sounds that other code asks for by enum value rather than through Spine
        /// animation. Values with no branch here do nothing.
        /// </summary>
        public override void PlaySound(FMODEventsAndParameters.RequestableSounds soundName)
        {
            if (soundName == FMODEventsAndParameters.RequestableSounds.Explosion)
            {
                SetAttenuation(_explosionInstance, _explosionOnScreenAttenuation);
                _explosionInstance.start();
            }
            else if (soundName == FMODEventsAndParameters.RequestableSounds.Free)
            {
                SetAttenuation(_freeInstance, _freeOnScreenAttenuation);
                _freeInstance.start();
                // The outro parameter is reset to 0 after the start, so a replay does not keep the
                // 1 left by an earlier FreeEnd request.
                _freeInstance.setParameterByID(_freeToOutro, 0f);
            }
            else if (soundName == FMODEventsAndParameters.RequestableSounds.Destroy)
            {
                SetAttenuation(_destroyInstance, _destroyOnScreenAttenuation);
                _destroyInstance.start();
                _destroyInstance.setParameterByID(_destroyToOutro, 0f);
            }
            else if (soundName == FMODEventsAndParameters.RequestableSounds.FreeEnd)
            {
                // Only moves the running free event to its outro by setting the parameter to 1.
                // The instance is not stopped here.
                _freeInstance.setParameterByID(_freeToOutro, 1f);
            }
            else if (soundName == FMODEventsAndParameters.RequestableSounds.DestroyEnd)
            {
                _destroyInstance.setParameterByID(_destroyToOutro, 1f);
                // Besides sending the destroy event to its outro, this fades out the mind-control
                // death instance.
                _hunterDeathMindControlInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            }
            else if (soundName == FMODEventsAndParameters.RequestableSounds.ControlEnd)
            {
                // Ends the being-shot sound with a fade-out rather than a hard cut.
                _beingShootInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            }
            else if (soundName == FMODEventsAndParameters.RequestableSounds.DeathFall)
            {
                SetAttenuation(_fallSoundInstance, _fallSoundOnScreenAttenuation);
                _fallSoundInstance.start();
            }
            else if (soundName == FMODEventsAndParameters.RequestableSounds.DarkLight)
            {
                SetAttenuation(_deathDarkLightInstance, _deathDarkLightOnScreenAttenuation);
                _deathDarkLightInstance.start();
            }
        }
        #endregion

        #region Updates Sound on screen
        /// <summary>
        /// Runs while the character is alive. Each pass copies the listener box's width into
        /// _maxSpatializeDistance, reapplies attenuation and position to the free, destroy and
        /// being-shot instances, which can keep playing while the hunter moves, and then waits.
        /// </summary>
        private System.Collections.IEnumerator UpdateSpatialization(BoxCollider2D boxCollider2D)
        {
            // A single WaitForSeconds object is reused for every pass instead of allocating a new
            // one on each loop.
            WaitForSeconds w = new WaitForSeconds(FMODEventsAndParameters.SOUND_SPATIALIZATION_UPDATE_TIME);
            // The state is checked before every pass, so the loop ends on its own once the
            // character dies.
            while (_character.CharacterMode.CurrentState != CharacterStatus.CharacterModes.Dead)
            {
                _maxSpatializeDistance = boxCollider2D.size.x;

                SetAttenuation(_freeInstance, _freeOnScreenAttenuation);
                SetAttenuation(_destroyInstance, _destroyOnScreenAttenuation);
                SetAttenuation(_beingShootInstance, _beingShootOnScreenAttenuation);
                yield return w;
            }
            yield return null;
        }
        #endregion

        #region Helpers
        private void OnCollisionEnter2D(Collision2D other)
        {
            // Only the collider tagged as the camera sound listener starts the coroutine. That
            // object is expected to carry a BoxCollider2D, whose width the coroutine reads on
            // every pass.
            if (other.gameObject.CompareTag(GameLayersAndTags.T_CAMERA_SOUND_DESIGN_LISTENER))
            {
                // Stops any earlier coroutine first, so repeated contacts never leave two
                // coroutines writing _maxSpatializeDistance.
                if (_spatializeCoroutine != null)
                    StopCoroutine(_spatializeCoroutine);

                _spatializeCoroutine = StartCoroutine(UpdateSpatialization(other.gameObject.GetComponent<BoxCollider2D>()));
            }
        }

        private void OnCollisionExit2D(Collision2D other)
        {
            // When contact with the listener ends, the updates stop and the maximum distance goes
            // back to 0.
            if (other.gameObject.CompareTag(GameLayersAndTags.T_CAMERA_SOUND_DESIGN_LISTENER))
            {
                if (_spatializeCoroutine != null)
                    StopCoroutine(_spatializeCoroutine);

                _maxSpatializeDistance = 0f;

                // The three long-running instances are refreshed right away so they pick up the
                // zero distance without waiting for a new trigger.
                SetAttenuation(_freeInstance, _freeOnScreenAttenuation);
                SetAttenuation(_destroyInstance, _destroyOnScreenAttenuation);
                SetAttenuation(_beingShootInstance, _beingShootOnScreenAttenuation);
            }
        }
        #endregion

        #region MMEvents
        private void OnEnable()
        {
            // Subscribes to pause and resume events only while the component is enabled, matching
            // the unsubscribe in OnDisable.
            this.MMEventStartListening<UIEvents.PauseGameEvent>();
            this.MMEventStartListening<UIEvents.ResumeGameEvent>();
        }

        private void OnDisable()
        {
            this.MMEventStopListening<UIEvents.PauseGameEvent>();
            this.MMEventStopListening<UIEvents.ResumeGameEvent>();

            // Disabling fades out the three sounds that can keep playing, so they do not go on
            // while the hunter is inactive.
            _freeInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            _destroyInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            _beingShootInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        }

        public void OnMMEvent(UIEvents.PauseGameEvent eventType)
        {
            // Only the free and destroy instances pause with the game. Other instances are left
            // running.
            _freeInstance.setPaused(true);
            _destroyInstance.setPaused(true);
        }

        public void OnMMEvent(UIEvents.ResumeGameEvent eventType)
        {
            // Resuming unpauses the same two instances that the pause handler paused.
            _freeInstance.setPaused(false);
            _destroyInstance.setPaused(false);
        }

        private void OnDestroy()
        {
            // Stops the spatialization coroutine so it does not touch instances after they are
            // released below.
            if (_spatializeCoroutine != null)
                StopCoroutine(_spatializeCoroutine);

            // These are faded out before release. An FMOD instance marked for release is destroyed
            // once it has stopped, so a sound still playing can finish its fade.
            _freeInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            _destroyInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            _beingShootInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);

            // Releases every instance created in Initialization. None of them may be used after
            // this point.
            _hunterBarkingInstance.release();
            _hunterDeathMindControlInstance.release();
            _hunterFootstepGroundInstance.release();
            _hunterFootstepMetalInstance.release();
            _hunterFootstepMudInstance.release();
            _hunterHissingInstance.release();
            _hunterHowlingInstance.release();
            _hunterJumpInstance.release();
            _hunterLandingGroundInstance.release();
            _hunterLandingMetalInstance.release();
            _hunterLandingMudInstance.release();
            _hunterYielpInstance.release();
            _hunterScratchingInstance.release();
            _hunterMindControlInstance.release();
            _explosionInstance.release();
            _stunAfterMindControlInstance.release();
            _meleeAttackInstance.release();
            _freeInstance.release();
            _destroyInstance.release();
            _meleeDeathInstance.release();
            _beingShootInstance.release();
            _deathByFallInstance.release();
            _fallSoundInstance.release();
            _deathDarkLightInstance.release();

            // Resets the shared distance as well, in line with the collision-exit handler.
            _maxSpatializeDistance = 0f;
        }
        #endregion
    }

}
