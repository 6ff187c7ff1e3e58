/*
 * Plays a drone's FMOD sounds from three sources: Spine animation names in HandleSpineAnimation,
 * sound requests in PlaySound, and a coroutine that runs while the drone touches the collider
 * tagged as the sound-design listener. Initialization creates one instance per event path and
 * looks up each instance's distance-attenuation parameter id, plus an outro parameter id for move,
 * free and destroy. Before each start, SetAttenuation sets that parameter from whether the drone's
 * collider is inside the camera frustum and applies _maxSpatializeDistance, which is non-zero only
 * while the coroutine runs. MoveFly and IdleFly requests only flip _isMoving, and the coroutine
 * reads that flag to drive the move sound.
 */
using MoreMountains.Tools;
using System.Collections;
using UnityEngine;

namespace SelveRa.EvbeLia
{
    /// <summary>
    /// Drone sound effects. Instances are created once and reused; pause, resume, disable and
    /// destroy stop only the four looping ones: move, free, destroy and death by mind control.
    /// Destroy also releases every instance.
    /// </summary>
    [RequireComponent(typeof(Collider2D))]
    public class DroneCharacterSFXController : CharacterSFXController,
        MMEventListener<UIEvents.PauseGameEvent>,
        MMEventListener<UIEvents.ResumeGameEvent>
    {
        #region Inspector
        /// <summary>
        /// Event paths set in the inspector; Initialization turns each one into a single instance,
        /// so every path is read once at startup.
        /// </summary>
        [FMODUnity.EventRef] public string _droneCantReach = "";
        [FMODUnity.EventRef] public string _droneDeathByMeleeBack = "";
        [FMODUnity.EventRef] public string _droneDeathByMeleeFront = "";
        [FMODUnity.EventRef] public string _droneDeathByMindControl = "";
        [FMODUnity.EventRef] public string _droneMove = "";
        [FMODUnity.EventRef] public string _droneMeleeAttack = "";
        [FMODUnity.EventRef] public string _droneStun = "";
        [FMODUnity.EventRef] public string _explosion = "";
        [FMODUnity.EventRef] public string _free = "";
        [FMODUnity.EventRef] public string _destroy = "";
        [FMODUnity.EventRef] public string _droneAlerting = "";
        [FMODUnity.EventRef] public string _droneShotWithDrivegun = "";
        [FMODUnity.EventRef] public string _droneCollision = "";
        [FMODUnity.EventRef] public string _droneCelebrating = "";
        [FMODUnity.EventRef] public string _darkLightDeathSound = "";
        #endregion

        /// <summary>
        /// Each event keeps one instance plus the id of its distance-attenuation parameter; move,
        /// free and destroy also keep the id of their outro parameter.
        /// </summary>
        private FMOD.Studio.EventInstance _droneCantReachInstance;
        private FMOD.Studio.PARAMETER_ID _droneCantReachOnScreenAttenuation;

        private FMOD.Studio.EventInstance _droneDeathByMeleeBackInstance;
        private FMOD.Studio.PARAMETER_ID _droneDeathByMeleeBackOnScreenAttenuation;

        private FMOD.Studio.EventInstance _explosionInstance;
        private FMOD.Studio.PARAMETER_ID _explosionOnScreenAttenuation;

        private FMOD.Studio.EventInstance _freeInstance;
        private FMOD.Studio.PARAMETER_ID _freeOnScreenAttenuation;
        private FMOD.Studio.PARAMETER_ID _freeToOutro;

        private FMOD.Studio.EventInstance _destroyInstance;
        private FMOD.Studio.PARAMETER_ID _destroyOnScreenAttenuation;
        private FMOD.Studio.PARAMETER_ID _destroyToOutro;

        private FMOD.Studio.EventInstance _droneDeathByMeleeFrontInstance;
        private FMOD.Studio.PARAMETER_ID _droneDeathByMeleeFrontOnScreenAttenuation;

        private FMOD.Studio.EventInstance _droneDeathByMindControlInstance;
        private FMOD.Studio.PARAMETER_ID _droneDeathByMindControlOnScreenAttenuation;

        private FMOD.Studio.EventInstance _droneMoveInstance;
        private FMOD.Studio.PARAMETER_ID _droneMoveOnScreenAttenuation;
        private FMOD.Studio.PARAMETER_ID _droneMoveToOutro;

        private FMOD.Studio.EventInstance _droneMeleeAttackInstance;
        private FMOD.Studio.PARAMETER_ID _droneMeleeAttackOnScreenAttenuation;

        private FMOD.Studio.EventInstance _droneStunInstance;
        private FMOD.Studio.PARAMETER_ID _droneStunOnScreenAttenuation;

        private FMOD.Studio.EventInstance _droneAlertingInstance;
        private FMOD.Studio.PARAMETER_ID _droneAlertingOnScreenAttenuation;

        private FMOD.Studio.EventInstance _droneShotWithDrivegunInstance;
        private FMOD.Studio.PARAMETER_ID _droneShotWithDrivegunOnScreenAttenuation;

        private FMOD.Studio.EventInstance _droneCollisionInstance;
        private FMOD.Studio.PARAMETER_ID _droneCollisionOnScreenAttenuation;

        private FMOD.Studio.EventInstance _droneCelebratingInstance;
        private FMOD.Studio.PARAMETER_ID _droneCelebratingOnScreenAttenuation;

        private FMOD.Studio.EventInstance _deathDarkLightInstance;
        private FMOD.Studio.PARAMETER_ID _deathDarkLightOnScreenAttenuation;

        private Collider2D _collider;
        private Coroutine _spatializeCoroutine;
        /// <summary>
        /// Written as the MAXIMUM_DISTANCE property on every SetAttenuation call; it holds the
        /// listener box width while the spatialization coroutine runs and 0 otherwise.
        /// </summary>
        private float _maxSpatializeDistance = 0f;
        /// <summary>
        /// Set only by MoveFly and IdleFly requests; the spatialization coroutine maps true to
        /// outro 0 and false to outro 1 on the move instance.
        /// </summary>
        private bool _isMoving = false;
        private bool _idlePlaying = false;
        private bool _gamePaused = false;
        /// <summary>
        /// Scratch field that receives the move instance's playback state on each coroutine tick.
        /// </summary>
        private FMOD.Studio.PLAYBACK_STATE _tmpPlaybackState;

        protected override void Initialization()
        {
            base.Initialization();

            // These are passed by value, so they only serve as scratch inside SetInstance and
            // SetOutro and stay at their defaults here.
            FMOD.Studio.EventDescription currentDescription = default;
            FMOD.Studio.PARAMETER_DESCRIPTION currentParameter = default;

            SetInstance(_droneCantReach, ref _droneCantReachInstance, ref _droneCantReachOnScreenAttenuation, currentDescription, currentParameter);
            SetInstance(_droneDeathByMeleeBack, ref _droneDeathByMeleeBackInstance, ref _droneDeathByMeleeBackOnScreenAttenuation, currentDescription, currentParameter);
            SetInstance(_explosion, ref _explosionInstance, ref _explosionOnScreenAttenuation, currentDescription, currentParameter);
            SetInstance(_droneDeathByMeleeFront, ref _droneDeathByMeleeFrontInstance, ref _droneDeathByMeleeFrontOnScreenAttenuation, currentDescription, currentParameter);
            SetInstance(_droneDeathByMindControl, ref _droneDeathByMindControlInstance, ref _droneDeathByMindControlOnScreenAttenuation, currentDescription, currentParameter);
            SetInstance(_droneMove, ref _droneMoveInstance, ref _droneMoveOnScreenAttenuation, currentDescription, currentParameter);
            SetInstance(_droneMeleeAttack, ref _droneMeleeAttackInstance, ref _droneMeleeAttackOnScreenAttenuation, currentDescription, currentParameter);
            SetInstance(_droneStun, ref _droneStunInstance, ref _droneStunOnScreenAttenuation, currentDescription, currentParameter);
            SetInstance(_droneAlerting, ref _droneAlertingInstance, ref _droneAlertingOnScreenAttenuation, currentDescription, currentParameter);
            SetInstance(_free, ref _freeInstance, ref _freeOnScreenAttenuation, currentDescription, currentParameter);
            SetInstance(_destroy, ref _destroyInstance, ref _destroyOnScreenAttenuation, currentDescription, currentParameter);
            SetInstance(_droneShotWithDrivegun, ref _droneShotWithDrivegunInstance, ref _droneShotWithDrivegunOnScreenAttenuation, currentDescription, currentParameter);
            SetInstance(_droneCollision, ref _droneCollisionInstance, ref _droneCollisionOnScreenAttenuation, currentDescription, currentParameter);
            SetInstance(_droneCelebrating, ref _droneCelebratingInstance, ref _droneCelebratingOnScreenAttenuation, currentDescription, currentParameter);
            SetInstance(_darkLightDeathSound, ref _deathDarkLightInstance, ref _deathDarkLightOnScreenAttenuation, currentDescription, currentParameter);

            // Must come after the SetInstance calls, because SetOutro reads the description of the
            // instance those calls created.
            SetOutro(ref _droneMoveInstance, currentDescription, ref _droneMoveToOutro, currentParameter);
            SetOutro(ref _freeInstance, currentDescription, ref _freeToOutro, currentParameter);
            SetOutro(ref _destroyInstance, currentDescription, ref _destroyToOutro, currentParameter);

            // SetAttenuation tests this collider's bounds against the camera frustum.
            _collider = GetComponent<Collider2D>();

            // Remains 0 until the drone first touches the listener collider.
            _maxSpatializeDistance = 0f;
        }

        public override void HandleSpineAnimation(Spine.TrackEntry trackEntry)
        {
            // While the character mode is Dead, no animation triggers any sound.
            if(_character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Dead)
            {
                return;
            }

            // Names are checked in order and the first match starts its sound and returns; any
            // other name plays nothing. Both can't-reach animations share one instance.
            if (trackEntry.Animation.Name.Equals(FMODEventsAndParameters.SE_D_CANT_REACH_1) ||
                trackEntry.Animation.Name.Equals(FMODEventsAndParameters.SE_D_CANT_REACH_2))
            {
                SetAttenuation(_droneCantReachInstance, _droneCantReachOnScreenAttenuation);
                // Instances are reused, so starting one that is already playing restarts it rather
                // than layering a second copy.
                _droneCantReachInstance.start();
                return;
            }

            if (trackEntry.Animation.Name.Equals(FMODEventsAndParameters.SE_D_DEATH_MELEE_BACK))
            {
                SetAttenuation(_droneDeathByMeleeBackInstance, _droneDeathByMeleeBackOnScreenAttenuation);
                _droneDeathByMeleeBackInstance.start();
                return;
            }

            if (trackEntry.Animation.Name.Equals(FMODEventsAndParameters.SE_D_DEATH_MELEE_FRONT))
            {
                SetAttenuation(_droneDeathByMeleeFrontInstance, _droneDeathByMeleeFrontOnScreenAttenuation);
                _droneDeathByMeleeFrontInstance.start();
                return;
            }

            if (trackEntry.Animation.Name.Equals(FMODEventsAndParameters.SE_D_DEATH_MIND_CONTROL))
            {
                SetAttenuation(_droneDeathByMindControlInstance, _droneDeathByMindControlOnScreenAttenuation);
                _droneDeathByMindControlInstance.start();
                return;
            }

            if (trackEntry.Animation.Name.Equals(FMODEventsAndParameters.SE_D_MELEE_ATTACK))
            {
                SetAttenuation(_droneMeleeAttackInstance, _droneMeleeAttackOnScreenAttenuation);
                _droneMeleeAttackInstance.start();
                return;
            }

            if (trackEntry.Animation.Name.Equals(FMODEventsAndParameters.SE_D_STUN))
            {
                SetAttenuation(_droneStunInstance, _droneStunOnScreenAttenuation);
                _droneStunInstance.start();
                return;
            }

            if (trackEntry.Animation.Name.Equals(FMODEventsAndParameters.SE_D_BEING_SHOOT))
            {
                SetAttenuation(_droneShotWithDrivegunInstance, _droneShotWithDrivegunOnScreenAttenuation);
                _droneShotWithDrivegunInstance.start();
                return;
            }

            if (trackEntry.Animation.Name.Equals(FMODEventsAndParameters.SE_D_PRE_HUNT))
            {
                SetAttenuation(_droneAlertingInstance, _droneAlertingOnScreenAttenuation);
                _droneAlertingInstance.start();
                return;
            }

            if (trackEntry.Animation.Name.Equals(FMODEventsAndParameters.SE_D_COLLISION))
            {
                SetAttenuation(_droneCollisionInstance, _droneCollisionOnScreenAttenuation);
                _droneCollisionInstance.start();
                return;
            }

            if (trackEntry.Animation.Name.Equals(FMODEventsAndParameters.SE_D_CELEBRATING))
            {
                SetAttenuation(_droneCelebratingInstance, _droneCelebratingOnScreenAttenuation);
                _droneCelebratingInstance.start();
                return;
            }
        }

        /// <summary>
        /// Creates the instance for one event path, places it at this object, and looks up the id
        /// of its distance-attenuation parameter by name through the event description.
        /// </summary>
        private void SetInstance(string _eventRef, ref FMOD.Studio.EventInstance instance, ref FMOD.Studio.PARAMETER_ID parameterId,
            FMOD.Studio.EventDescription currentDescription, FMOD.Studio.PARAMETER_DESCRIPTION currentParameter)
        {
            instance = FMODUnity.RuntimeManager.CreateInstance(_eventRef);
            instance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(this.gameObject));
            instance.getDescription(out currentDescription);
            currentDescription.getParameterDescriptionByName(FMODEventsAndParameters.P_DISTANCE_ATTENUATION_ACTIVE, out currentParameter);
            parameterId = currentParameter.id;
        }

        /// <summary>
        /// Looks up the outro parameter id for an instance that already exists; it reads the
        /// description of the instance passed in.
        /// </summary>
        private void SetOutro(ref FMOD.Studio.EventInstance instance,FMOD.Studio.EventDescription currentDescription, ref FMOD.Studio.PARAMETER_ID parameterId, FMOD.Studio.PARAMETER_DESCRIPTION currentParameter)
        {
            instance.getDescription(out currentDescription);
            currentDescription.getParameterDescriptionByName(FMODEventsAndParameters.P_TO_OUTRO, out currentParameter);
            parameterId = currentParameter.id;
        }

        /// <summary>
        /// Sets the attenuation parameter from visibility, then applies the current maximum
        /// distance and position, so each sound starts with the drone's latest state.
        /// </summary>
        private void SetAttenuation(FMOD.Studio.EventInstance instance, FMOD.Studio.PARAMETER_ID parameterId)
        {
            // TestPlanesAABB is false when the collider bounds lie wholly outside the stored
            // camera planes; for example, a drone fully off screen gets 1 and one partly visible
            // gets 0.
            if (!GeometryUtility.TestPlanesAABB(CameraManager.Instance.StoredCameraInfo.Planes, _collider.bounds))
            {
                instance.setParameterByID(parameterId, 1f);
            }

            else
            {
                instance.setParameterByID(parameterId, 0f);
            }            
            
            // Outside listener contact this writes 0; inside, it writes the listener box width
            // sampled by the coroutine.
            instance.setProperty(FMOD.Studio.EVENT_PROPERTY.MAXIMUM_DISTANCE, _maxSpatializeDistance);
            instance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(this.gameObject));
        }

        /// <summary>
        /// Maps a requested sound to its instance; requests that match no branch, including a
        /// repeated MoveFly or IdleFly, do nothing.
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
                // Setting the outro parameter to 0 after starting resets a value left at 1 by an
                // earlier FreeEnd, since the same instance is reused.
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
                // Only changes the parameter; the free instance is not stopped here.
                _freeInstance.setParameterByID(_freeToOutro, 1f);                
            }

            else if (soundName == FMODEventsAndParameters.RequestableSounds.DestroyEnd)
            {
                _destroyInstance.setParameterByID(_destroyToOutro, 1f);
                // Along with the destroy outro, the mind-control death sound is faded out.
                _droneDeathByMindControlInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            }

            else if (soundName == FMODEventsAndParameters.RequestableSounds.ControlEnd)
            {
                // Fades out the shot-with-drivegun sound started by its animation.
                _droneShotWithDrivegunInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            }

            else if (soundName == FMODEventsAndParameters.RequestableSounds.MoveFly && !_isMoving)
            {
                // Only the flag changes here; the move sound itself is started and updated by the
                // spatialization coroutine, which needs listener contact.
                _isMoving = true;
            }
            else if (soundName == FMODEventsAndParameters.RequestableSounds.IdleFly && _isMoving)
            {
                _isMoving = false;
            }

            else if (soundName == FMODEventsAndParameters.RequestableSounds.DarkLight)
            {
                // Starts the dark-light death sound with the same attenuation and position setup
                // as the other one-shot sounds.
                SetAttenuation(_deathDarkLightInstance, _deathDarkLightOnScreenAttenuation);
                _deathDarkLightInstance.start();
            }
        }

        /// <summary>
        /// Runs while the drone touches the listener, once every SOUND_SPATIALIZATION_UPDATE_TIME
        /// seconds, refreshing the four longer sounds and keeping the move instance playing until
        /// the character is Dead.
        /// </summary>
        private IEnumerator UpdateSpatialization(BoxCollider2D boxCollider2D)
        {
            // Created once and reused on every tick to avoid a new allocation per wait.
            WaitForSeconds waitTime = new WaitForSeconds(FMODEventsAndParameters.SOUND_SPATIALIZATION_UPDATE_TIME);

            while (_character.CharacterMode.CurrentState != CharacterStatus.CharacterModes.Dead)
            {
                // The listener box width is re-read each tick, so a resized box takes effect on
                // the next update.
                _maxSpatializeDistance = boxCollider2D.size.x;

                SetAttenuation(_droneMoveInstance, _droneMoveOnScreenAttenuation);
                SetAttenuation(_freeInstance, _freeOnScreenAttenuation);
                SetAttenuation(_destroyInstance, _destroyOnScreenAttenuation);
                SetAttenuation(_droneDeathByMindControlInstance, _droneDeathByMindControlOnScreenAttenuation);

                _droneMoveInstance.getPlaybackState(out _tmpPlaybackState);

                // Restarts the move sound whenever it has stopped, for example after
                // OnCollisionExit2D stopped it on an earlier contact.
                if (_tmpPlaybackState.Equals(FMOD.Studio.PLAYBACK_STATE.STOPPED))
                {
                    _droneMoveInstance.start();
                }

                // Moving keeps the outro at 0; idle sets it to 1 while the instance keeps playing.
                if (_isMoving)
                {
                    _droneMoveInstance.setParameterByID(_droneMoveToOutro, 0f);
                }
                else
                {
                    _droneMoveInstance.setParameterByID(_droneMoveToOutro, 1f);
                }

                yield return waitTime;
            }

            // Reached only once the character is Dead; the move sound fades out and the coroutine
            // ends.
            _droneMoveInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            yield return null;
        }

        private void OnCollisionEnter2D(Collision2D other)
        {
            if (other.gameObject.CompareTag(GameLayersAndTags.T_CAMERA_SOUND_DESIGN_LISTENER))
            {
                // Any earlier coroutine is stopped first, so at most one spatialization loop runs
                // per drone.
                if (_spatializeCoroutine != null)
                {
                    StopCoroutine(_spatializeCoroutine);
                }
                // Passes the listener's BoxCollider2D, whose width becomes the maximum distance.
                _spatializeCoroutine = StartCoroutine(UpdateSpatialization(other.gameObject.GetComponent<BoxCollider2D>()));
            }
        }

        private void OnCollisionExit2D(Collision2D other)
        {
            if (other.gameObject.CompareTag(GameLayersAndTags.T_CAMERA_SOUND_DESIGN_LISTENER))
            {
                if (_spatializeCoroutine != null)
                {
                    StopCoroutine(_spatializeCoroutine);
                }

                // Resetting before the SetAttenuation calls below makes all four instances take a
                // maximum distance of 0.
                _maxSpatializeDistance = 0f;

                SetAttenuation(_droneMoveInstance, _droneMoveOnScreenAttenuation);
                SetAttenuation(_freeInstance, _freeOnScreenAttenuation);
                SetAttenuation(_destroyInstance, _destroyOnScreenAttenuation);
                SetAttenuation(_droneDeathByMindControlInstance, _droneDeathByMindControlOnScreenAttenuation);
                // The move sound fades out; the coroutine restarts it on the next listener
                // contact.
                _droneMoveInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            }
        }

        private void OnEnable()
        {
            // Paired with the StopListening calls in OnDisable so the subscriptions follow the
            // component's enabled state.
            this.MMEventStartListening<UIEvents.PauseGameEvent>();
            this.MMEventStartListening<UIEvents.ResumeGameEvent>();
        }

        private void OnDisable()
        {
            this.MMEventStopListening<UIEvents.PauseGameEvent>();
            this.MMEventStopListening<UIEvents.ResumeGameEvent>();

            // Disabling fades out the four longer sounds; other sounds keep playing to their end.
            _droneMoveInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            _freeInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            _destroyInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            _droneDeathByMindControlInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        }

        /// <summary>
        /// Only these four instances are paused; sounds started from animations or Explosion and
        /// DarkLight requests keep playing during a pause.
        /// </summary>
        public void OnMMEvent(UIEvents.PauseGameEvent eventType)
        {
            _droneMoveInstance.setPaused(true);
            _freeInstance.setPaused(true);
            _destroyInstance.setPaused(true);
            _droneDeathByMindControlInstance.setPaused(true);
        }

        public void OnMMEvent(UIEvents.ResumeGameEvent eventType)
        {
            _droneMoveInstance.setPaused(false);
            _freeInstance.setPaused(false);
            _destroyInstance.setPaused(false);
            _droneDeathByMindControlInstance.setPaused(false);
        }

        private void OnDestroy()
        {
            // The coroutine is stopped before the releases below, so no further tick uses the
            // instances.
            if(_spatializeCoroutine != null)
            {
                StopCoroutine(_spatializeCoroutine);
            }

            _droneMoveInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            _freeInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            _destroyInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            _droneDeathByMindControlInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);

            // Stopping does not release the instances, so each one is released here.
            _droneCantReachInstance.release();
            _droneDeathByMeleeBackInstance.release();
            _explosionInstance.release();
            _freeInstance.release();
            _destroyInstance.release();
            _droneDeathByMeleeFrontInstance.release();
            _droneDeathByMindControlInstance.release();
            _droneMoveInstance.release();
            _droneMeleeAttackInstance.release();
            _droneStunInstance.release();
            _droneAlertingInstance.release();
            _droneShotWithDrivegunInstance.release();
            _droneCollisionInstance.release();
            _droneCelebratingInstance.release();
            _deathDarkLightInstance.release();
            // Leaves the maximum distance at its initial value of 0.
            _maxSpatializeDistance = 0f;
        }
    }
}
