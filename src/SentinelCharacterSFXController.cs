/*
 * Plays FMOD Studio sound events for a sentinel character, triggered by Spine animation events, by
 * Spine animation starts and by explicit sound requests from other code. Initialization creates
 * one event instance per configured event path and caches the ID of that event's
 * distance-attenuation parameter, plus an outro parameter ID for the free and destroy events.
 * Every playback goes through SetAttenuation, which writes the on-screen flag, the maximum
 * distance and the current position before the instance starts. While the object touches the
 * camera sound-listener collider, a coroutine keeps the free, destroy and drivegun-shot instances
 * updated with the listener box width as their maximum distance. Pause and resume events pause
 * those same three instances, and OnDestroy stops and releases every created instance.
 */
using SelveRa.EvbeLia;
using FMODUnity;
using MoreMountains.Tools;
using System.Collections;
using UnityEngine;

namespace SelveRa.EvbeLia
{
    /// <summary>
    /// SetAttenuation reads this collider's bounds for the on-screen test, and the collision
    /// callbacks below need a collider on this object to fire.
    /// </summary>
    [RequireComponent(typeof(Collider2D))]
    public class SentinelCharacterSFXController : CharacterSFXController, MMEventListener<UIEvents.PauseGameEvent>, MMEventListener<UIEvents.ResumeGameEvent>
    {
        /// <summary>
        /// Event paths chosen in the inspector through the EventRef picker; each path is turned
        /// into one reusable instance during Initialization.
        /// </summary>
        [EventRef] public string _sentinelFootstepGround = "";
        [EventRef] public string _sentinelFootstepMetal = "";
        [EventRef] public string _sentinelFootstepMud = "";

        /// <summary>
        /// Running footsteps, chosen over the walking set when the footstep event comes from a run
        /// animation.
        /// </summary>
        [EventRef] public string _sentinelRunGround = "";
        [EventRef] public string _sentinelRunMetal = "";
        [EventRef] public string _sentinelRunMud = "";

        /// <summary>
        /// Landing sounds, played when the landing animation starts, picked by the current ground
        /// type.
        /// </summary>
        [EventRef] public string _sentinelLandingGround = "";
        [EventRef] public string _sentinelLandingMetal = "";
        [EventRef] public string _sentinelLandingMud = "";

        [EventRef] public string _sentinelMeleeAttack = "";
        [EventRef] public string _sentinelStunAfterMindControl = "";

        /// <summary>
        /// The shot, free and destroy sounds are the ones kept spatialized, paused and resumed as a
        /// group further down.
        /// </summary>
        [EventRef] public string _sentinelShotWithDrivegun = "";
        [EventRef] public string _sentinelBeingDestroyed = "";
        [EventRef] public string _deathByMelee = "";
        [EventRef] public string _explosion = "";
        [EventRef] public string _free = "";
        [EventRef] public string _destroy = "";
        [EventRef] public string _deathByFall = "";

        [EventRef] public string _sentinelAlerting = "";
        [EventRef] public string _fallSound = "";
        [EventRef] public string _cannotReach = "";
        [EventRef] public string _celebrate = "";

        [EventRef] public string _darkLightDeathSound = "";

        /// <summary>
        /// Each instance is paired with the ID of its distance-attenuation parameter, so
        /// SetAttenuation can set the value by ID without looking it up by name on every play.
        /// </summary>
        private FMOD.Studio.EventInstance _sentinelFootstepGroundInstance;
        private FMOD.Studio.PARAMETER_ID _sentinelFootstepGroundOnScreenAttenuation;
        private FMOD.Studio.EventInstance _sentinelFootstepMetalInstance;
        private FMOD.Studio.PARAMETER_ID _sentinelFootstepMetalOnScreenAttenuation;
        private FMOD.Studio.EventInstance _sentinelFootstepMudInstance;
        private FMOD.Studio.PARAMETER_ID _sentinelFootstepMudOnScreenAttenuation;

        private FMOD.Studio.EventInstance _sentinelRunGroundInstance;
        private FMOD.Studio.PARAMETER_ID _sentinelRunGroundOnScreenAttenuation;
        private FMOD.Studio.EventInstance _sentinelRunMetalInstance;
        private FMOD.Studio.PARAMETER_ID _sentinelRunMetalOnScreenAttenuation;
        private FMOD.Studio.EventInstance _sentinelRunMudInstance;
        private FMOD.Studio.PARAMETER_ID _sentinelRunMudOnScreenAttenuation;

        private FMOD.Studio.EventInstance _explosionInstance;
        private FMOD.Studio.PARAMETER_ID _explosionOnScreenAttenuation;

        private FMOD.Studio.EventInstance _freeInstance;
        private FMOD.Studio.PARAMETER_ID _freeOnScreenAttenuation;
        /// <summary>
        /// Outro parameter for the free event: PlaySound sets it to 0 when the sound starts and to
        /// 1 on FreeEnd.
        /// </summary>
        private FMOD.Studio.PARAMETER_ID _freeToOutro;

        private FMOD.Studio.EventInstance _destroyInstance;
        private FMOD.Studio.PARAMETER_ID _destroyOnScreenAttenuation;
        /// <summary>
        /// Outro parameter for the destroy event, driven the same way by Destroy and DestroyEnd.
        /// </summary>
        private FMOD.Studio.PARAMETER_ID _destroyToOutro;


        private FMOD.Studio.EventInstance _sentinelLandingGroundInstance;
        private FMOD.Studio.PARAMETER_ID _sentinelLandingGroundOnScreenAttenuation;
        private FMOD.Studio.EventInstance _sentinelLandingMetalInstance;
        private FMOD.Studio.PARAMETER_ID _sentinelLandingMetalOnScreenAttenuation;
        private FMOD.Studio.EventInstance _sentinelLandingMudInstance;
        private FMOD.Studio.PARAMETER_ID _sentinelLandingMudOnScreenAttenuation;

        private FMOD.Studio.EventInstance _sentinelMeleeAttackInstance;
        private FMOD.Studio.PARAMETER_ID _sentinelMeleeAttackOnScreenAttenuation;

        private FMOD.Studio.EventInstance _sentinelStunAfterMindControlInstance;
        private FMOD.Studio.PARAMETER_ID _sentinelStunAfterMindControlOnScreenAttenuation;

        private FMOD.Studio.EventInstance _sentinelShotWithDrivegunInstance;
        private FMOD.Studio.PARAMETER_ID _sentinelShotWithDrivegunOnScreenAttenuation;

        private FMOD.Studio.EventInstance _sentinelBeinDestroyedInstance;
        private FMOD.Studio.PARAMETER_ID _sentinelBeinDestroyedOnScreenAttenuation;

        private FMOD.Studio.EventInstance _sentinelDeathByMeleeInstance;
        private FMOD.Studio.PARAMETER_ID _sentinelDeathByMeleeOnScreenAttenuation;

        private FMOD.Studio.EventInstance _deathByFallInstance;
        private FMOD.Studio.PARAMETER_ID _deathByFallOnScreenAttenuation;

        //Otros sonidos a tener en cuenta
        private FMOD.Studio.EventInstance _sentinelAlertingInstance;
        private FMOD.Studio.PARAMETER_ID _sentinelAlertingOnScreenAttenuation;
        private FMOD.Studio.EventInstance _fallSoundInstance;
        private FMOD.Studio.PARAMETER_ID _fallSoundOnScreenAttenuation;
        private FMOD.Studio.EventInstance _cannotReachInstance;
        private FMOD.Studio.PARAMETER_ID _cannotReachOnScreenAttenuation;
        private FMOD.Studio.EventInstance _celebrateInstance;
        private FMOD.Studio.PARAMETER_ID _celebrateOnScreenAttenuation;

        private FMOD.Studio.EventInstance _deathDarkLightInstance;
        private FMOD.Studio.PARAMETER_ID _deathDarkLightOnScreenAttenuation;

        /// <summary>
        /// Cached in Initialization; its bounds are tested against the camera frustum planes.
        /// </summary>
        private Collider2D _collider;
        /// <summary>
        /// Handle of the running UpdateSpatialization loop, kept so a new contact or the end of a
        /// contact can stop the previous loop.
        /// </summary>
        private Coroutine _spatializeCoroutine;
        /// <summary>
        /// Written to each instance's MAXIMUM_DISTANCE property in SetAttenuation. It stays 0
        /// outside listener contact and becomes the listener box width while the coroutine runs.
        /// </summary>
        private float _maxSpatializeDistance;

        /// <summary>
        /// Runs the base setup first, then builds every instance and caches its parameter IDs. It
        /// must run before any play call, since SetAttenuation needs _collider and the instances
        /// must exist.
        /// </summary>
        protected override void Initialization()
        {
            base.Initialization();
            // The helpers take these structs by value and refill their own copies through out, so
            // the two locals act only as scratch arguments shared by all calls.
            FMOD.Studio.EventDescription currentDescription = new FMOD.Studio.EventDescription();
            FMOD.Studio.PARAMETER_DESCRIPTION currentParameter = new FMOD.Studio.PARAMETER_DESCRIPTION();

            SetInstance(_sentinelFootstepGround, ref _sentinelFootstepGroundInstance, ref _sentinelFootstepGroundOnScreenAttenuation, currentDescription, currentParameter);
            SetInstance(_sentinelFootstepMetal, ref _sentinelFootstepMetalInstance, ref _sentinelFootstepMetalOnScreenAttenuation, currentDescription, currentParameter);
            SetInstance(_sentinelFootstepMud, ref _sentinelFootstepMudInstance, ref _sentinelFootstepMudOnScreenAttenuation, currentDescription, currentParameter);

            SetInstance(_sentinelRunGround, ref _sentinelRunGroundInstance, ref _sentinelRunGroundOnScreenAttenuation, currentDescription, currentParameter);
            SetInstance(_sentinelRunMetal, ref _sentinelRunMetalInstance, ref _sentinelRunMetalOnScreenAttenuation, currentDescription, currentParameter);
            SetInstance(_sentinelRunMud, ref _sentinelRunMudInstance, ref _sentinelRunMudOnScreenAttenuation, currentDescription, currentParameter);

            SetInstance(_sentinelLandingGround, ref _sentinelLandingGroundInstance, ref _sentinelLandingGroundOnScreenAttenuation, currentDescription, currentParameter);
            SetInstance(_sentinelLandingMetal, ref _sentinelLandingMetalInstance, ref _sentinelLandingMetalOnScreenAttenuation, currentDescription, currentParameter);
            SetInstance(_sentinelLandingMud, ref _sentinelLandingMudInstance, ref _sentinelLandingMudOnScreenAttenuation, currentDescription, currentParameter);

            SetInstance(_explosion, ref _explosionInstance, ref _explosionOnScreenAttenuation, currentDescription, currentParameter);
            SetInstance(_sentinelMeleeAttack, ref _sentinelMeleeAttackInstance, ref _sentinelMeleeAttackOnScreenAttenuation, currentDescription, currentParameter);
            SetInstance(_sentinelStunAfterMindControl, ref _sentinelStunAfterMindControlInstance, ref _sentinelStunAfterMindControlOnScreenAttenuation, currentDescription, currentParameter);
            SetInstance(_sentinelShotWithDrivegun, ref _sentinelShotWithDrivegunInstance, ref _sentinelShotWithDrivegunOnScreenAttenuation, currentDescription, currentParameter);
            SetInstance(_sentinelBeingDestroyed, ref _sentinelBeinDestroyedInstance, ref _sentinelBeinDestroyedOnScreenAttenuation, currentDescription, currentParameter);
            SetInstance(_deathByMelee, ref _sentinelDeathByMeleeInstance, ref _sentinelDeathByMeleeOnScreenAttenuation, currentDescription, currentParameter);
            SetInstance(_deathByFall, ref _deathByFallInstance, ref _deathByFallOnScreenAttenuation, currentDescription, currentParameter);
            SetInstance(_free, ref _freeInstance, ref _freeOnScreenAttenuation, currentDescription, currentParameter);
            SetInstance(_destroy, ref _destroyInstance, ref _destroyOnScreenAttenuation, currentDescription, currentParameter);
            SetInstance(_sentinelAlerting, ref _sentinelAlertingInstance, ref _sentinelAlertingOnScreenAttenuation, currentDescription, currentParameter);
            SetInstance(_fallSound, ref _fallSoundInstance, ref _fallSoundOnScreenAttenuation, currentDescription, currentParameter);
            SetInstance(_cannotReach, ref _cannotReachInstance, ref _cannotReachOnScreenAttenuation, currentDescription, currentParameter);
            SetInstance(_celebrate, ref _celebrateInstance, ref _celebrateOnScreenAttenuation, currentDescription, currentParameter);

            SetInstance(_darkLightDeathSound, ref _deathDarkLightInstance, ref _deathDarkLightOnScreenAttenuation, currentDescription, currentParameter);

            // SetOutro reads the description from an existing instance, so it has to follow the
            // SetInstance calls for free and destroy.
            SetOutro(ref _freeInstance, currentDescription, ref _freeToOutro, currentParameter);
            SetOutro(ref _destroyInstance, currentDescription, ref _destroyToOutro, currentParameter);

            _collider = GetComponent<Collider2D>();
            // Starts with no spatialization distance until the camera listener collider is
            // touched.
            _maxSpatializeDistance = 0f;
        }

        /// <summary>
        /// Called for Spine animation events. It only reacts to the footstep event and plays a walk
        /// or run variant that matches the surface in _standingGround.
        /// </summary>
        public override void HandleSpineEvent(Spine.TrackEntry trackEntry, Spine.Event e)
        {
            // A dead sentinel makes no footstep sounds, even if its animation still fires events.
            if (_character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Dead)
            {
                return;
            }

            // Walk and walk-back animations take the walking footstep set. A ground type other
            // than Normal, Metal or Mud plays nothing.
            if (e.Data.Name == FMODEventsAndParameters.SE_S_FOOTSTEP)
            {
                if (trackEntry.Animation.Name.Equals(FMODEventsAndParameters.SE_S_WALK) || trackEntry.Animation.Name.Equals(FMODEventsAndParameters.SE_S_WALK_BACK))
                {
                    if (_standingGround == GroundChangeTrigger.GroundType.Normal)
                    {
                        SetAttenuation(_sentinelFootstepGroundInstance, _sentinelFootstepGroundOnScreenAttenuation);
                        _sentinelFootstepGroundInstance.start();
                    }
                    else if (_standingGround == GroundChangeTrigger.GroundType.Metal)
                    {
                        SetAttenuation(_sentinelFootstepMetalInstance, _sentinelFootstepMetalOnScreenAttenuation);
                        _sentinelFootstepMetalInstance.start();
                    }
                    else if (_standingGround == GroundChangeTrigger.GroundType.Mud)
                    {
                        SetAttenuation(_sentinelFootstepMudInstance, _sentinelFootstepMudOnScreenAttenuation);
                        _sentinelFootstepMudInstance.start();
                    }
                }
            }

            // The same footstep event is checked again so that run and run-back animations take
            // the running set; the name of the playing animation decides which of the two blocks
            // produces sound.
            if (e.Data.Name == FMODEventsAndParameters.SE_S_FOOTSTEP)
            {
                if (trackEntry.Animation.Name.Equals(FMODEventsAndParameters.SE_S_RUN) || trackEntry.Animation.Name.Equals(FMODEventsAndParameters.SE_S_RUN_BACK))
                {
                    if (_standingGround == GroundChangeTrigger.GroundType.Normal)
                    {
                        SetAttenuation(_sentinelRunGroundInstance, _sentinelRunGroundOnScreenAttenuation);
                        _sentinelRunGroundInstance.start();
                    }
                    else if (_standingGround == GroundChangeTrigger.GroundType.Metal)
                    {
                        SetAttenuation(_sentinelRunMetalInstance, _sentinelRunMetalOnScreenAttenuation);
                        _sentinelRunMetalInstance.start();
                    }
                    else if (_standingGround == GroundChangeTrigger.GroundType.Mud)
                    {
                        SetAttenuation(_sentinelRunMudInstance, _sentinelRunMudOnScreenAttenuation);
                        _sentinelRunMudInstance.start();
                    }
                }
            }
        }

        /// <summary>
        /// Called when a Spine animation starts and maps the animation name to a one-shot sound.
        /// The else-if chain stops at the first matching name, and an animation that is not listed
        /// plays nothing.
        /// </summary>
        public override void HandleSpineAnimation(Spine.TrackEntry trackEntry)
        {
            // Same guard as the event handler: no animation-start sounds once the character is
            // dead.
            if (_character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Dead)
            {
                return;
            }

            // Landing is the only animation-start case that also depends on the ground type.
            if (trackEntry.Animation.Name.Equals(FMODEventsAndParameters.SE_S_LANDING))
            {
                if (_standingGround == GroundChangeTrigger.GroundType.Normal)
                {
                    SetAttenuation(_sentinelLandingGroundInstance, _sentinelLandingGroundOnScreenAttenuation);
                    _sentinelLandingGroundInstance.start();
                }
                else if (_standingGround == GroundChangeTrigger.GroundType.Metal)
                {
                    SetAttenuation(_sentinelLandingMetalInstance, _sentinelLandingMetalOnScreenAttenuation);
                    _sentinelLandingMetalInstance.start();
                }
                else if (_standingGround == GroundChangeTrigger.GroundType.Mud)
                {
                    SetAttenuation(_sentinelLandingMudInstance, _sentinelLandingMudOnScreenAttenuation);
                    _sentinelLandingMudInstance.start();
                }
            }
            else if (trackEntry.Animation.Name.Equals(FMODEventsAndParameters.SE_S_MELEE_ATTACK) || trackEntry.Animation.Name.Equals(FMODEventsAndParameters.SE_S_MELEE_ATTACK_RUN))
            {
                SetAttenuation(_sentinelMeleeAttackInstance, _sentinelMeleeAttackOnScreenAttenuation);
                _sentinelMeleeAttackInstance.start();
            }
            else if (trackEntry.Animation.Name.Equals(FMODEventsAndParameters.SE_S_STUN))
            {
                SetAttenuation(_sentinelStunAfterMindControlInstance, _sentinelStunAfterMindControlOnScreenAttenuation);
                _sentinelStunAfterMindControlInstance.start();
            }
            else if (trackEntry.Animation.Name.Equals(FMODEventsAndParameters.SE_S_BEING_SHOOT))
            {
                SetAttenuation(_sentinelShotWithDrivegunInstance, _sentinelShotWithDrivegunOnScreenAttenuation);
                _sentinelShotWithDrivegunInstance.start();
            }
            else if (trackEntry.Animation.Name.Equals(FMODEventsAndParameters.SE_S_DEATH_MIND_CONTROL))
            {
                SetAttenuation(_sentinelBeinDestroyedInstance, _sentinelBeinDestroyedOnScreenAttenuation);
                _sentinelBeinDestroyedInstance.start();
            }
            else if (trackEntry.Animation.Name.Equals(FMODEventsAndParameters.SE_S_DEATH_MELEE_BACK) || trackEntry.Animation.Name.Equals(FMODEventsAndParameters.SE_S_DEATH_MELEE_FRONT))
            {
                SetAttenuation(_sentinelDeathByMeleeInstance, _sentinelDeathByMeleeOnScreenAttenuation);
                _sentinelDeathByMeleeInstance.start();
            }
            else if (trackEntry.Animation.Name.Equals(FMODEventsAndParameters.SE_S_DEATH_BY_FALL))
            {
                SetAttenuation(_deathByFallInstance, _deathByFallOnScreenAttenuation);
                _deathByFallInstance.start();
            }
            else if (trackEntry.Animation.Name.Equals(FMODEventsAndParameters.SE_S_PRE_HUNT))
            {
                SetAttenuation(_sentinelAlertingInstance, _sentinelAlertingOnScreenAttenuation);
                _sentinelAlertingInstance.start();
            }
            else if (trackEntry.Animation.Name.Equals(FMODEventsAndParameters.SE_S_CANT_REACH_1) || trackEntry.Animation.Name.Equals(FMODEventsAndParameters.SE_S_CANT_REACH_2))
            {
                SetAttenuation(_cannotReachInstance, _cannotReachOnScreenAttenuation);
                _cannotReachInstance.start();
            }
            else if (trackEntry.Animation.Name.Equals(FMODEventsAndParameters.SE_S_CELEBRATING))
            {
                SetAttenuation(_celebrateInstance, _celebrateOnScreenAttenuation);
                _celebrateInstance.start();
            }
        }

        /// <summary>
        /// Creates the instance for an event path, gives it the object's current 3D position and
        /// stores the ID of its distance-attenuation parameter through the ref argument. The
        /// instance is only prepared here; nothing is started.
        /// </summary>
        private void SetInstance(string _eventRef, ref FMOD.Studio.EventInstance instance, ref FMOD.Studio.PARAMETER_ID parameterId, FMOD.Studio.EventDescription currentDescription, FMOD.Studio.PARAMETER_DESCRIPTION currentParameter)
        {
            instance = RuntimeManager.CreateInstance(_eventRef);
            instance.set3DAttributes(RuntimeUtils.To3DAttributes(gameObject));
            instance.getDescription(out currentDescription);
            currentDescription.getParameterDescriptionByName(FMODEventsAndParameters.P_DISTANCE_ATTENUATION_ACTIVE, out currentParameter);
            parameterId = currentParameter.id;
        }

        /// <summary>
        /// Looks up the outro parameter on an instance that already exists and stores its ID
        /// through the ref argument.
        /// </summary>
        private void SetOutro(ref FMOD.Studio.EventInstance instance, FMOD.Studio.EventDescription currentDescription, ref FMOD.Studio.PARAMETER_ID parameterId, FMOD.Studio.PARAMETER_DESCRIPTION currentParameter)
        {
            instance.getDescription(out currentDescription);
            currentDescription.getParameterDescriptionByName(FMODEventsAndParameters.P_TO_OUTRO, out currentParameter);
            parameterId = currentParameter.id;
        }

        /// <summary>
        /// Before a start, sets the attenuation parameter to 0 when the collider bounds touch the
        /// stored camera frustum planes, and to 1 otherwise. It also applies the current maximum
        /// distance and moves the instance to the object's position. For example, a sentinel fully
        /// outside the view while the listener box is 20 units wide gets parameter 1 and maximum
        /// distance 20; out of contact, the distance is 0.
        /// </summary>
        private void SetAttenuation(FMOD.Studio.EventInstance instance, FMOD.Studio.PARAMETER_ID parameterId)
        {
            if (GeometryUtility.TestPlanesAABB(CameraManager.Instance.StoredCameraInfo.Planes, _collider.bounds))
            {
                instance.setParameterByID(parameterId, 0);
            }
            else
            {
                instance.setParameterByID(parameterId, 1);
            }

            // Distance and position are refreshed on every call, so a reused instance always plays
            // from where the sentinel is now, not from where it was created.
            instance.setProperty(FMOD.Studio.EVENT_PROPERTY.MAXIMUM_DISTANCE, _maxSpatializeDistance);
            instance.set3DAttributes(RuntimeUtils.To3DAttributes(gameObject));
        }

        /// <summary>
        /// Handles sounds requested by other code rather than by animation. Free and Destroy start
        /// looping-style events whose End requests move them into their outro, and ControlEnd fades
        /// the drivegun-shot sound. Values with no branch do nothing.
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
                // The outro parameter is reset to 0 after every start, so a replay after an
                // earlier FreeEnd does not begin in the outro.
                _freeInstance.setParameterByID(_freeToOutro, 0);
            }
            else if (soundName == FMODEventsAndParameters.RequestableSounds.Destroy)
            {
                SetAttenuation(_destroyInstance, _destroyOnScreenAttenuation);
                _destroyInstance.start();
                _destroyInstance.setParameterByID(_destroyToOutro, 0);
            }
            else if (soundName == FMODEventsAndParameters.RequestableSounds.FreeEnd)
            {
                // Only flips the parameter; the running free instance is left to finish through
                // its outro.
                _freeInstance.setParameterByID(_freeToOutro, 1);
            }
            else if (soundName == FMODEventsAndParameters.RequestableSounds.DestroyEnd)
            {
                _destroyInstance.setParameterByID(_destroyToOutro, 1);
                // Ending destruction also fades out the being-destroyed sound that the
                // death-by-mind-control animation started.
                _sentinelBeinDestroyedInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            }
            else if (soundName == FMODEventsAndParameters.RequestableSounds.ControlEnd)
            {
                // Fades out the shot sound started by the being-shot animation, letting it finish
                // with its fade-out.
                _sentinelShotWithDrivegunInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            }
            else if(soundName == FMODEventsAndParameters.RequestableSounds.DeathFall)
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

        /// <summary>
        /// Repeats every SOUND_SPATIALIZATION_UPDATE_TIME seconds until the character is dead. On
        /// each tick it takes the listener box width as the maximum distance and refreshes the
        /// three long-running instances, so a box 30 units wide gives them a maximum distance of
        /// 30. Other instances pick up the value the next time they start.
        /// </summary>
        private IEnumerator UpdateSpatialization(BoxCollider2D boxCollider2D)
        {
            // One WaitForSeconds object is reused for every tick instead of being allocated on
            // each pass.
            WaitForSeconds w = new WaitForSeconds(FMODEventsAndParameters.SOUND_SPATIALIZATION_UPDATE_TIME);

            while (_character.CharacterMode.CurrentState != CharacterStatus.CharacterModes.Dead)
            {
                // The width is read again on each tick, so a listener box that changes size is
                // picked up at the next update.
                _maxSpatializeDistance = boxCollider2D.size.x;

                SetAttenuation(_freeInstance, _freeOnScreenAttenuation);
                SetAttenuation(_destroyInstance, _destroyOnScreenAttenuation);
                SetAttenuation(_sentinelShotWithDrivegunInstance, _sentinelShotWithDrivegunOnScreenAttenuation);
                yield return w;
            }

            yield return null;
        }

        /// <summary>
        /// Contact with the camera sound-design listener starts spatialization; other collisions
        /// are ignored.
        /// </summary>
        private void OnCollisionEnter2D(Collision2D other)
        {
            if (other.gameObject.CompareTag(GameLayersAndTags.T_CAMERA_SOUND_DESIGN_LISTENER))
            {
                // Stops any earlier loop first, so that only one coroutine writes
                // _maxSpatializeDistance at a time.
                if (_spatializeCoroutine != null)
                {
                    StopCoroutine(_spatializeCoroutine);
                }

                // Expects the listener object to carry a BoxCollider2D, whose width the coroutine
                // reads.
                _spatializeCoroutine = StartCoroutine(UpdateSpatialization(other.gameObject.GetComponent<BoxCollider2D>()));
            }
        }

        /// <summary>
        /// Leaving the listener stops the loop and drops the maximum distance back to 0.
        /// </summary>
        private void OnCollisionExit2D(Collision2D other)
        {
            if (other.gameObject.CompareTag(GameLayersAndTags.T_CAMERA_SOUND_DESIGN_LISTENER))
            {
                if (_spatializeCoroutine != null)
                {
                    StopCoroutine(_spatializeCoroutine);
                }

                // Resetting here and pushing 0 to the three instances right away keeps them from
                // holding the last width until their next start.
                _maxSpatializeDistance = 0f;
                SetAttenuation(_freeInstance, _freeOnScreenAttenuation);
                SetAttenuation(_destroyInstance, _destroyOnScreenAttenuation);
                SetAttenuation(_sentinelShotWithDrivegunInstance, _sentinelShotWithDrivegunOnScreenAttenuation);
            }
        }

        /// <summary>
        /// Subscribes to the UI pause and resume events while the component is enabled; OnDisable
        /// removes both subscriptions.
        /// </summary>
        private void OnEnable()
        {
            this.MMEventStartListening<UIEvents.PauseGameEvent>();
            this.MMEventStartListening<UIEvents.ResumeGameEvent>();
        }

        /// <summary>
        /// Unsubscribes from both events and refreshes the three long-running instances with the
        /// current position and distance. It does not reset _maxSpatializeDistance the way the exit
        /// and destroy paths do.
        /// </summary>
        private void OnDisable()
        {
            this.MMEventStopListening<UIEvents.PauseGameEvent>();
            this.MMEventStopListening<UIEvents.ResumeGameEvent>();

            SetAttenuation(_freeInstance, _freeOnScreenAttenuation);
            SetAttenuation(_destroyInstance, _destroyOnScreenAttenuation);
            SetAttenuation(_sentinelShotWithDrivegunInstance, _sentinelShotWithDrivegunOnScreenAttenuation);
        }

        /// <summary>
        /// Pauses only the free, destroy and drivegun-shot instances, the ones that can outlast a
        /// short one-shot.
        /// </summary>
        public void OnMMEvent(UIEvents.PauseGameEvent eventType)
        {
            _freeInstance.setPaused(true);
            _destroyInstance.setPaused(true);
            _sentinelShotWithDrivegunInstance.setPaused(true);
        }

        /// <summary>
        /// Resumes the same three instances paused above.
        /// </summary>
        public void OnMMEvent(UIEvents.ResumeGameEvent eventType)
        {
            _freeInstance.setPaused(false);
            _destroyInstance.setPaused(false);
            _sentinelShotWithDrivegunInstance.setPaused(false);
        }

        /// <summary>
        /// Runs the same reset as leaving the listener, then stops each of the 23 instances created
        /// in Initialization immediately and releases it.
        /// </summary>
        private void OnDestroy()
        {
            //esto es para cuando se reinicia la escena por si muere en el momento del contacto y se queda enchufado a la pimba
            if (_spatializeCoroutine != null)
            {
                StopCoroutine(_spatializeCoroutine);
            }

            // Sets distance 0 on the three spatialized instances before they are stopped.
            _maxSpatializeDistance = 0f;
            SetAttenuation(_freeInstance, _freeOnScreenAttenuation);
            SetAttenuation(_destroyInstance, _destroyOnScreenAttenuation);
            SetAttenuation(_sentinelShotWithDrivegunInstance, _sentinelShotWithDrivegunOnScreenAttenuation);

            // The array lists every instance that SetInstance created; an instance added there
            // must be added here too, or it is never released.
            foreach (FMOD.Studio.EventInstance instance in new FMOD.Studio.EventInstance[] {
                _sentinelFootstepGroundInstance, _sentinelFootstepMetalInstance, _sentinelFootstepMudInstance,
                _sentinelRunGroundInstance, _sentinelRunMetalInstance, _sentinelRunMudInstance,
                _sentinelLandingGroundInstance, _sentinelLandingMetalInstance, _sentinelLandingMudInstance,
                _explosionInstance, _freeInstance, _destroyInstance,
                _sentinelMeleeAttackInstance, _sentinelStunAfterMindControlInstance, _sentinelShotWithDrivegunInstance,
                _sentinelBeinDestroyedInstance, _sentinelDeathByMeleeInstance, _deathByFallInstance,
                _sentinelAlertingInstance, _fallSoundInstance, _cannotReachInstance, _celebrateInstance,
                _deathDarkLightInstance })
            {
                instance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
                // Release comes after an immediate stop, so the instance is silent before FMOD
                // frees it.
                instance.release();
            }
        }
    }
}
