/*
 * Plays the main character's FMOD sounds in response to Spine animation events and animation
 * starts, and to explicit sound requests from other code. Initialization creates one reusable
 * EventInstance for each event path, and also resolves the parameter IDs that the free and destroy
 * events use to move to their outro. HandleSpineEvent plays footsteps, HandleSpineAnimation maps
 * animation names to sounds, and PlaySound handles named requests. Before each start, the instance
 * is moved to the character's current position. Pause and resume messages pause only the free and
 * destroy events, and OnDestroy stops and releases every created instance.
 */
using System;
using DG.Tweening;
using FMOD.Studio;
using FMODUnity;
using MoreMountains.Tools;
using UnityEngine;
using STOP_MODE = FMOD.Studio.STOP_MODE;

namespace SelveRa.EvbeLia
{
    /// <summary>
    /// Contains the main character's sound events related to walking, jumping, climbing and reacting to certain situations
    /// </summary>
    public class MainCharacterSFXController : CharacterSFXController, MMEventListener<UIEvents.PauseGameEvent>, 
        MMEventListener<UIEvents.ResumeGameEvent>
    {
        //Walking
        [EventRef]
        public string _footstepNormal = "";
        [EventRef]
        public string _footstepMud = "";
        [EventRef]
        public string _footstepMetal= "";
        
        //Jumping
        private FMOD.Studio.EventInstance _footstepNormalInstance;
        private FMOD.Studio.EventInstance _footstepMudInstance;
        private FMOD.Studio.EventInstance _footstepMetalInstance;
        /// <summary>
        /// The one jump instance is started by the jump animations and again by the climbing-up and
        /// climbing-down animations. A second start while it is still playing restarts it rather
        /// than layering a copy.
        /// </summary>
        private FMOD.Studio.EventInstance _jumpInstance;
        [EventRef]
        public string _jump = "";
        
        [EventRef]
        public string _landGround = "";
        [EventRef]
        public string _landMetal = "";
        [EventRef]
        public string _landMud = "";
        
        /// <summary>
        /// Besides playing ground landings, HandleSpineEvent reads this instance's playback state
        /// to hold back footsteps while a ground landing sound is still playing.
        /// </summary>
        private FMOD.Studio.EventInstance _landGroundInstance;
        private FMOD.Studio.EventInstance _landMetalInstance;
        private FMOD.Studio.EventInstance _landMudInstance;
        
        //Climbing Up / Down
        [EventRef]
        public string _climbing = "";
        [EventRef]
        public string _climbingDown = "";
        
        private FMOD.Studio.EventInstance _climbingInstance;
        private FMOD.Studio.EventInstance _climbingDownInstance;
        
        //Hanging
        [EventRef]
        public string _hanging = "";
        
        private FMOD.Studio.EventInstance _hangingInstance;
        
        //Death
        
        /// <summary>
        /// When the character dies due to touching the crystals or melee attacks of the enemies
        /// </summary>
        [EventRef]
        public string _deathByMelee = "";
        [EventRef]
        /// <summary>
        /// When the character dies due to being smashed by screens like the trash compactor
        /// </summary>
        public string _deathByCrusher = "";
        [EventRef]
        /// <summary>
        /// When the character dies due to being caught by an enemy's light when it's in the dark
        /// </summary>
        public string _deathDarkLight = "";
        private FMOD.Studio.EventInstance _deathByMeleeInstance;
        private FMOD.Studio.EventInstance _deathByCrusherInstance;
        private FMOD.Studio.EventInstance _deathByDarkLightInstance;
        [EventRef]
        /// <summary>
        /// Sound of the character getting frozen by KVJ pre-mindcontrol
        /// </summary>
        public string _freezingMindControl = "";
        private FMOD.Studio.EventInstance _freezingMindControlInstance;
        [EventRef]
        /// <summary>
        /// Sound of the character getting mind-controlled by KVJ
        /// </summary>
        public string _reactivatingMindControl = "";
        private FMOD.Studio.EventInstance _reactivatingMindControlInstance;
        [EventRef]
        /// <summary>
        /// Sound when the F.E.M hits the ground during the introduction and also for the ability dash
        /// </summary>
        public string _explosion = "";
        
        private FMOD.Studio.EventInstance _explosionInstance;
        
        
        [EventRef]
        /// <summary>
        /// Sound of the character getting freeing the drone (splitting it)
        /// </summary>
        public string _free = "";
        private FMOD.Studio.EventInstance _freeInstance;
        /// <summary>
        /// Holds the ID of the parameter named by P_TO_OUTRO on the free event. It is resolved once
        /// in Initialization so that PlaySound can set the parameter by ID without a name lookup
        /// each time.
        /// </summary>
        private FMOD.Studio.PARAMETER_ID _freeToOutro;
        
        [EventRef]
        /// <summary>
        /// Sound of the character dissolving and sending a signal to destroy the drone (this sound is played on idle)
        /// </summary>
        public string _destroy = "";
        private FMOD.Studio.EventInstance _destroyInstance;
        /// <summary>
        /// Same role as _freeToOutro, but resolved from the destroy event's own description,
        /// because parameter IDs belong to each event's description.
        /// </summary>
        private FMOD.Studio.PARAMETER_ID _destroyToOutro;
        
        /// <summary>
        /// Sound of the character falling from an unknown height
        /// </summary>
        [EventRef]
        public string _fallSound = "";
        private FMOD.Studio.EventInstance _fallSoundInstance;
        private PARAMETER_ID _fallSoundOnScreenAttenuation;
        
        [EventRef]
        public string _prePrologueSound = "";
        
        [EventRef]
        /// <summary>
        /// Sound when the character starts sliding on a slope
        /// </summary>
        public string _slopeSound = "";
        private FMOD.Studio.EventInstance _slopeSoundInstance;
        private FMOD.Studio.PARAMETER_ID _slopeSoundOnScreenAttenuation;

        [EventRef] 
        public string _introSound = "";
        [EventRef]
        public string _wakingFromFaintingSound = "";
        [EventRef]
        public string _darkLightDeathSound = "";

        public MainCharacterSFXController()
        {
        }

        /// <summary>
        /// This instance is built from _darkLightDeathSound and is started only by the DarkLight
        /// request in PlaySound. _deathByDarkLightInstance is built from _deathDarkLight and is
        /// started by the dark light death animation.
        /// </summary>
        private FMOD.Studio.EventInstance _deathDarkLightInstance;
        
        /// <summary>
        /// Shared scratch field filled by getPlaybackState. It is meaningful only straight after
        /// that call in HandleSpineEvent.
        /// </summary>
        private PLAYBACK_STATE _supportPlayback;

        protected override void Initialization()
        {
            // The base class initializes first, so _character and the ground state the handlers
            // below depend on are set up before any sound can play.
            base.Initialization();
            _footstepNormalInstance = FMODUnity.RuntimeManager.CreateInstance(_footstepNormal);
            // The 3D position set here is only where the instance starts out. Every play path sets
            // the attributes again from gameObject, because the character moves between creation
            // and playback.
            _footstepNormalInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(gameObject));
            
            
            _footstepMudInstance = FMODUnity.RuntimeManager.CreateInstance(_footstepMud);
            _footstepMudInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(gameObject));
            
            _footstepMetalInstance = FMODUnity.RuntimeManager.CreateInstance(_footstepMetal);
            _footstepMetalInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(gameObject));
            
            _jumpInstance = FMODUnity.RuntimeManager.CreateInstance(_jump);
            _jumpInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(gameObject));
            
            _landGroundInstance = FMODUnity.RuntimeManager.CreateInstance(_landGround);
            _landGroundInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(gameObject));
            
            _landMetalInstance = FMODUnity.RuntimeManager.CreateInstance(_landMetal);
            _landMetalInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(gameObject));
            
            _landMudInstance = FMODUnity.RuntimeManager.CreateInstance(_landMud);
            _landMudInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(gameObject));
            
            _climbingInstance = FMODUnity.RuntimeManager.CreateInstance(_climbing);
            _climbingInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(gameObject));
            
            _climbingDownInstance = FMODUnity.RuntimeManager.CreateInstance(_climbingDown);
            _climbingDownInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(gameObject));
            
            _hangingInstance = FMODUnity.RuntimeManager.CreateInstance(_hanging);
            _hangingInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(gameObject));
            
            _deathByMeleeInstance = FMODUnity.RuntimeManager.CreateInstance(_deathByMelee);
            _deathByMeleeInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(gameObject));
            
            _deathByCrusherInstance = FMODUnity.RuntimeManager.CreateInstance(_deathByCrusher);
            _deathByCrusherInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(gameObject));
            
            _deathByDarkLightInstance = FMODUnity.RuntimeManager.CreateInstance(_deathDarkLight);
            _deathByDarkLightInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(gameObject));
            
            _freezingMindControlInstance = FMODUnity.RuntimeManager.CreateInstance(_freezingMindControl);
            _freezingMindControlInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(gameObject));
            
            _reactivatingMindControlInstance = FMODUnity.RuntimeManager.CreateInstance(_reactivatingMindControl);
            _reactivatingMindControlInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(gameObject));
            
            _explosionInstance = FMODUnity.RuntimeManager.CreateInstance(_explosion);
            _explosionInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(gameObject));
            
            _fallSoundInstance = FMODUnity.RuntimeManager.CreateInstance(_fallSound);
            _fallSoundInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(gameObject));
           
            
            _slopeSoundInstance = FMODUnity.RuntimeManager.CreateInstance(_slopeSound);
            _slopeSoundInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(gameObject));
         
            _deathDarkLightInstance = FMODUnity.RuntimeManager.CreateInstance(_darkLightDeathSound);
            _deathDarkLightInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(gameObject));
            
            _freeInstance = FMODUnity.RuntimeManager.CreateInstance(_free);
            _freeInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(gameObject));
            // Parameter IDs can only be read from the event's description, so the description is
            // fetched first and then searched by parameter name.
            EventDescription freeEventDescription;
            _freeInstance.getDescription(out freeEventDescription);
            PARAMETER_DESCRIPTION freeParameterDescription;
            freeEventDescription.getParameterDescriptionByName(FMODEventsAndParameters.P_TO_OUTRO, out freeParameterDescription);
            _freeToOutro = freeParameterDescription.id;
            
            _destroyInstance = FMODUnity.RuntimeManager.CreateInstance(_destroy);
            _destroyInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(gameObject));
            // The local description variables are reused for the destroy event. They are
            // overwritten before _destroyToOutro is read, so nothing from the free event leaks
            // into it.
            _destroyInstance.getDescription(out freeEventDescription);
            freeEventDescription.getParameterDescriptionByName(FMODEventsAndParameters.P_TO_OUTRO, out freeParameterDescription);
            _destroyToOutro = freeParameterDescription.id;
        }
        
        /// <summary>
        /// Handles keyed Spine events, as opposed to animation starts, and acts only on the
        /// footstep event. The surface is chosen from _standingGround: Normal, Mud and Metal each
        /// have their own instance, and any other ground type plays nothing.
        /// </summary>
        public override void HandleSpineEvent(Spine.TrackEntry trackEntry, Spine.Event e)
        {
            // No character sounds play once the character mode is Dead. This keeps footsteps fired
            // by a death animation's keys from sounding.
            if (_character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Dead) return;
            
            if (e.Data.Name.Equals(FMODEventsAndParameters.SE_M_FOOTSTEP) && _character.CharacterMode.CurrentState != CharacterStatus.CharacterModes.Dead)
            {
                // The footstep is skipped entirely if the ground landing event is still playing.
                // For example, a footstep key that fires just after a landing on Normal ground
                // stays silent. Only the ground landing instance is checked here, not the mud or
                // metal landings.
                _landGroundInstance.getPlaybackState(out _supportPlayback);
                if (_supportPlayback == FMOD.Studio.PLAYBACK_STATE.PLAYING) return;
                    if (_standingGround == GroundChangeTrigger.GroundType.Normal)
                {
                    _footstepNormalInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(gameObject));
                    _footstepNormalInstance.start();
                }
                else if (_standingGround == GroundChangeTrigger.GroundType.Mud)
                {
                    _footstepMudInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(gameObject));
                    _footstepMudInstance.start();
                }
                else if (_standingGround == GroundChangeTrigger.GroundType.Metal)
                {
                    _footstepMetalInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(gameObject));
                    _footstepMetalInstance.start();
                }
            }
        }
        
        /// <summary>
        /// Called with the track entry of an animation that starts. The animation's name picks one
        /// branch of the chain below, and at most one branch runs per call. Names that match no
        /// branch produce no sound.
        /// </summary>
        public override void HandleSpineAnimation(
            Spine.TrackEntry trackEntry)
        {
            if (_character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Dead) return;

            // Two jump animations have a gun and two do not, so all four names map to the same
            // jump sound.
            if (trackEntry.Animation.Name.Equals(FMODEventsAndParameters.SE_M_JUMP_IDLE_START) ||
                trackEntry.Animation.Name.Equals(FMODEventsAndParameters.SE_M_NOGUN_JUMP) || 
                trackEntry.Animation.Name.Equals(FMODEventsAndParameters.SE_M_NOGUN_JUMP_2) ||
                trackEntry.Animation.Name.Equals(FMODEventsAndParameters.SE_M_JUMP_RUN_START))

            {
                _jumpInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(gameObject));
                _jumpInstance.start();
            } else if (trackEntry.Animation.Name.Equals(FMODEventsAndParameters.SE_M_LANDING) ||
                       trackEntry.Animation.Name.Equals(FMODEventsAndParameters.SE_M_NOGUN_LANDING) || 
                       trackEntry.Animation.Name.Equals(FMODEventsAndParameters.SE_M_NOGUN_LANDING_HIGHER) || 
                       trackEntry.Animation.Name.Equals(FMODEventsAndParameters.SE_M_NOGUN_LANDING_HIGHEST))
            {
                // Landing sounds follow the same ground-type choice as footsteps. The ground type
                // is read when the landing animation starts, so it must already have been updated
                // by the time the character touches down.
                if (_standingGround == GroundChangeTrigger.GroundType.Normal)
                {
                    _landGroundInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(gameObject));
                    _landGroundInstance.start();
                }
                else if (_standingGround == GroundChangeTrigger.GroundType.Mud)
                {
                    _landMudInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(gameObject));
                    _landMudInstance.start();
                }
                else if (_standingGround == GroundChangeTrigger.GroundType.Metal)
                {
                    _landMetalInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(gameObject));
                    _landMetalInstance.start();
                }
            }
            else if (trackEntry.Animation.Name.Equals(FMODEventsAndParameters.SE_M_NOGUN_CLIMBING) ||
                     trackEntry.Animation.Name.Equals(FMODEventsAndParameters.SE_M_CLIMBING))
            {
                // Climbing up plays the climbing sound and also the jump sound on top of it.
                _climbingInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(gameObject));
                _climbingInstance.start();
                
                _jumpInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(gameObject));
                _jumpInstance.start();
            }
            else if (trackEntry.Animation.Name.Equals(FMODEventsAndParameters.SE_M_CLIMBING_DOWN))
            {
               _climbingDownInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(gameObject));
               _climbingDownInstance.start();
               
                _jumpInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(gameObject));
                _jumpInstance.start();
            }
            else if (trackEntry.Animation.Name.Equals(FMODEventsAndParameters.SE_M_HANGING_INBETWEEN) ||
                     trackEntry.Animation.Name.Equals(FMODEventsAndParameters.SE_M_HANGING_INBETWEEN_TORSO))
            {
                // Both hanging-in-between animations, with and without the torso variant, share
                // one hanging instance.
                _hangingInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(gameObject));
                _hangingInstance.start();
            }
                        
            else if (trackEntry.Animation.Name.Equals(FMODEventsAndParameters.SE_M_DIE_FROM_GENERIC) ||
                     trackEntry.Animation.Name.Equals(FMODEventsAndParameters.SE_M_NOGUN_DIE_FROM_GENERIC) ||
                     trackEntry.Animation.Name.Equals(FMODEventsAndParameters.SE_M_DIE_FROM_MELEE_BACK) ||
                     trackEntry.Animation.Name.Equals(FMODEventsAndParameters.SE_M_NOGUN_DIE_FROM_MELEE_BACK) ||
                     trackEntry.Animation.Name.Equals(FMODEventsAndParameters.SE_M_DIE_FROM_MELEE_FRONT) ||
                     trackEntry.Animation.Name.Equals(FMODEventsAndParameters.SE_M_NOGUN_DIE_FROM_MELEE_FRONT))
            {
                // All six generic and melee death animations, with and without a gun, play the
                // same melee death event.
                _deathByMeleeInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(gameObject));
                _deathByMeleeInstance.start();
            }
            else if (trackEntry.Animation.Name.Equals(FMODEventsAndParameters.SE_M_DIE_FROM_DARK_LIGHT))
            {
                _deathByDarkLightInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(gameObject));
                _deathByDarkLightInstance.start();
            }
            else if (trackEntry.Animation.Name.Equals(FMODEventsAndParameters.SE_M_DIE_FALL))
            {
                // The fall death animation plays the crusher death event. The separate fall sound
                // is played only through the DeathFall request in PlaySound.
                _deathByCrusherInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(gameObject));
                _deathByCrusherInstance.start();
            }
            else if (trackEntry.Animation.Name.Equals(FMODEventsAndParameters.SE_M_FREEZING))
            {
                _freezingMindControlInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(gameObject));
                _freezingMindControlInstance.start();
            }
            else if (trackEntry.Animation.Name.Equals(FMODEventsAndParameters.SE_M_REACTIVATION))
            {
                _reactivatingMindControlInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(gameObject));
                _reactivatingMindControlInstance.start();
            }
            else if (trackEntry.Animation.Name.Equals(FMODEventsAndParameters.SE_M_SI_ALZA_CLAUDICANTE_ACTIVATOR))
            {
                // These one-shots are created, started and released by the runtime manager in a
                // single call. They are not held in fields, so they are not stopped in OnDestroy
                // and do not respond to the pause events.
                FMODUnity.RuntimeManager.PlayOneShot(_prePrologueSound);
            }
            
            else if (trackEntry.Animation.Name.Equals(FMODEventsAndParameters.SE_M_INTRO))
            {
                FMODUnity.RuntimeManager.PlayOneShot(_introSound);
            }
            else if (trackEntry.Animation.Name.Equals(FMODEventsAndParameters.SE_M_WAKING_FROM_FAINTING))
            {
                // Unlike the two one-shots above, this one is attached to gameObject, so it
                // follows the character while it plays.
                FMODUnity.RuntimeManager.PlayOneShotAttached(_wakingFromFaintingSound, gameObject);
            }
            
        }
        
        /// <summary>
        /// Lets other code ask for sounds that no animation triggers. Free and Destroy each come as
        /// a start request followed later by an end request. Free or Destroy starts its event with
        /// the outro parameter at 0, and FreeEnd or DestroyEnd then sets that parameter to 1 on the
        /// instance that is already running.
        /// </summary>
        public override void PlaySound(FMODEventsAndParameters.RequestableSounds soundName)
        {
            if (soundName == FMODEventsAndParameters.RequestableSounds.Explosion)
            {
                _explosionInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(gameObject));
                _explosionInstance.start();
            } else if (soundName == FMODEventsAndParameters.RequestableSounds.Free)
            {
                _freeInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(gameObject));
                // The outro parameter is reset to 0 before every start, so a value of 1 left from
                // the previous FreeEnd does not send a new play straight into its outro.
                _freeInstance.setParameterByID(_freeToOutro, 0);
                _freeInstance.start();
            }else if (soundName == FMODEventsAndParameters.RequestableSounds.Destroy)
            {
                _destroyInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(gameObject));
                _destroyInstance.setParameterByID(_destroyToOutro, 0);
                _destroyInstance.start();
            }else if (soundName == FMODEventsAndParameters.RequestableSounds.FreeEnd)
            {
                // Only the parameter changes here; the event is neither restarted nor moved.
                // Sending FreeEnd before any Free request changes the parameter on an instance
                // that is not playing.
                _freeInstance.setParameterByID(_freeToOutro, 1);
            }else if (soundName == FMODEventsAndParameters.RequestableSounds.DestroyEnd)
            {
                _destroyInstance.setParameterByID(_destroyToOutro, 1);
            }
            else if (soundName == FMODEventsAndParameters.RequestableSounds.DeathFall)
            {
                _fallSoundInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(gameObject));
                _fallSoundInstance.start();

            } else if (soundName == FMODEventsAndParameters.RequestableSounds.SlopeStart)
            {
                // The slope sound keeps playing until a SlopeEnd request arrives. A second
                // SlopeStart in between restarts the same instance rather than adding another.
                _slopeSoundInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(gameObject));
                _slopeSoundInstance.start();
            }
            else if (soundName == FMODEventsAndParameters.RequestableSounds.SlopeEnd)
            {
                // ALLOWFADEOUT lets the event finish its fade or release section instead of
                // cutting off at once.
                _slopeSoundInstance.stop(STOP_MODE.ALLOWFADEOUT);
            }
            else if (soundName == FMODEventsAndParameters.RequestableSounds.DarkLight)
            {
                // The DarkLight request plays its own event, apart from the dark light death
                // animation's sound.
                _deathDarkLightInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(gameObject));
                _deathDarkLightInstance.start();
            }
            
        }

        /// <summary>
        /// Each registration here is matched by a removal in OnDisable. While the component is
        /// disabled, pause and resume messages are not received, so the free and destroy events
        /// keep their current pause state.
        /// </summary>
        private void OnEnable()
        {
            
            this.MMEventStartListening<UIEvents.PauseGameEvent>();
            this.MMEventStartListening<UIEvents.ResumeGameEvent>();
        

        }

        /// <summary>
        /// Stopping listening on disable stops the static event manager from keeping a reference to
        /// this component and calling it after it is disabled or destroyed.
        /// </summary>
        private void OnDisable()
        {

        
            this.MMEventStopListening<UIEvents.PauseGameEvent>();
            this.MMEventStopListening<UIEvents.ResumeGameEvent>();
        }

        /// <summary>
        /// Releases every instance created in Initialization. One-shot sounds are not held in
        /// fields and are not touched here.
        /// </summary>
        private void OnDestroy()
        {
            StopAndRelease(_footstepNormalInstance);
            StopAndRelease(_footstepMudInstance);
            StopAndRelease(_footstepMetalInstance);
            StopAndRelease(_jumpInstance);
            StopAndRelease(_landGroundInstance);
            StopAndRelease(_landMetalInstance);
            StopAndRelease(_landMudInstance);
            StopAndRelease(_climbingInstance);
            StopAndRelease(_climbingDownInstance);
            StopAndRelease(_hangingInstance);
            StopAndRelease(_deathByMeleeInstance);
            StopAndRelease(_deathByCrusherInstance);
            StopAndRelease(_deathByDarkLightInstance);
            StopAndRelease(_freezingMindControlInstance);
            StopAndRelease(_reactivatingMindControlInstance);
            StopAndRelease(_explosionInstance);
            StopAndRelease(_fallSoundInstance);
            StopAndRelease(_slopeSoundInstance);
            StopAndRelease(_deathDarkLightInstance);
            StopAndRelease(_freeInstance);
            StopAndRelease(_destroyInstance);
        }

        /// <summary>
        /// EventInstance is a handle struct, so passing it by value still acts on the same
        /// underlying FMOD instance.
        /// </summary>
        private static void StopAndRelease(FMOD.Studio.EventInstance instance)
        {
            // The stop comes before the release so that a playing instance fades out first. The
            // release then frees it once playback has ended, and the handle must not be used again
            // after that.
            instance.stop(STOP_MODE.ALLOWFADEOUT);
            instance.release();
        }

        /// <summary>
        /// Only the free and destroy events are paused, because they can run for long stretches
        /// that have to line up with game time. The footstep, landing, death and other instances
        /// keep playing through a pause.
        /// </summary>
        public void OnMMEvent(UIEvents.PauseGameEvent eventType)
        {
            _freeInstance.setPaused(true);
            _destroyInstance.setPaused(true);
        }

        /// <summary>
        /// Resumes exactly the two instances paused above. Resuming an instance that was never
        /// paused leaves it unchanged.
        /// </summary>
        public void OnMMEvent(UIEvents.ResumeGameEvent eventType)
        {
            _freeInstance.setPaused(false);
            _destroyInstance.setPaused(false);
        }
    }
}
