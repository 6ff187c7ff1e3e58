/*
 * Drives a large barrier between closed and open, moving two emitters, swapping a closed laser for
 * an opening laser, toggling a sound trigger collider and playing an FMOD opening sound. Switch
 * reads Active after base.Switch to pick a branch: active restores the closed look, inactive after
 * initialization plays the timed opening, and inactive before initialization snaps open silently.
 * While a tagged listener overlaps this object's trigger, a coroutine refreshes the sound's
 * maximum distance and on-screen attenuation parameter; leaving, disabling or destroying stops
 * that refresh. UI pause and resume events pause the sound instance.
 */
using System.Collections;
using FMOD.Studio;
using FMODUnity;
using UnityEngine;
using UnityEngine.Serialization;
using MoreMountains.Tools;

namespace SelveRa.EvbeLia
{
    public class GiantBarrier : ActiveElement,
    MMEventListener<UIEvents.PauseGameEvent>, MMEventListener<UIEvents.ResumeGameEvent>
    {
        [Space]
        [SerializeField] private float _delayBoltParticles = 8f;
        [Tooltip("The top emitter.")] [SerializeField] private GiantBarrierEmitter _topEmitter;
        [Tooltip("The bottom emitter.")] [SerializeField] private GiantBarrierEmitter _bottomEmitter;
        [Tooltip("The lightining laser on when the barrier is closed.")] [SerializeField] private ParticleSystem _closeLaser;
        [Tooltip("The lighting laser used when the barrier is opening.")] [SerializeField] private ParticleSystem _openingLaser;

        [Space]
        [FMODUnity.EventRef]
        public string _barrierOpening;

        /// <summary>
        /// Enabled while the barrier is closed or reset, disabled once it is open.
        /// </summary>
        [SerializeField] public Collider2D _soundCollider;
        
        private GiantBarrierMachinery _barrierMachinery;
        private EventInstance _barrierOpeningInstance;
        private PARAMETER_ID _barrierOpeningOnScreenAttenuation;
        private Coroutine _delayCoroutine;
        private Coroutine _spatializeCoroutine;
        /// <summary>
        /// Maximum distance given to the FMOD event: zero while no listener overlaps, otherwise the
        /// listener box width.
        /// </summary>
        private float _maxSpatializeDistance;
        private Collider2D _myCollider;

        protected override void Initialization()
        {
            base.Initialization ();

            _barrierMachinery = GetComponent<GiantBarrierMachinery>();
            _myCollider = GetComponent<Collider2D>();
            // The instance is created once here and released in OnDestroy, so everything that
            // touches it assumes Initialization has already run.
            _barrierOpeningInstance = RuntimeManager.CreateInstance(_barrierOpening);
            _barrierOpeningInstance.set3DAttributes(RuntimeUtils.To3DAttributes(gameObject));

            EventDescription _description;
            _barrierOpeningInstance.getDescription(out _description);

            PARAMETER_DESCRIPTION _paramDescription;
            // The parameter id is looked up by name once so that TestOnScreen can set it by id on
            // every refresh.
            _description.getParameterDescriptionByName(FMODEventsAndParameters.P_DISTANCE_ATTENUATION_ACTIVE, out _paramDescription);
            _barrierOpeningOnScreenAttenuation = _paramDescription.id;

            _soundCollider.enabled = true;

            // Starts with a zero maximum distance and pushes an initial on-screen value before any
            // listener arrives.
            _maxSpatializeDistance = 0;
            TestOnScreen();
        }

        protected override void LateInitialization()
        {
            // Runs only once; _initialized is still false during the Switch below, which matters
            // for the branch Switch takes when it finds Active false.
            if (!_initialized)
            {
                if (ActiveOnStart && !Active)
                {
                    Switch();
                }
                else if (ActiveOnStart)
                {
                    ResetElement();
                }
                _initialized = true;
            }
        }

        protected override void ResetElement()
        {
            // Cancels a pending laser swap so it cannot switch the lasers to open after the
            // barrier has been reset to closed.
            if (_delayCoroutine != null)
            {
                StopCoroutine(_delayCoroutine);
            }
            _soundCollider.enabled = true;
            _topEmitter.ResetPosition();
            _bottomEmitter.ResetPosition();
            _closeLaser.Play();
            _openingLaser.Stop();
        }

        public override void Switch(ActiveElement activator)
        {
            Switch();
        }

        public override void Switch(InteractiveElement activator)
        {
            Switch();
        }

        protected override void Switch()
        {
            base.Switch();
            if (Active)
            {
                // The closed state resets emitters and lasers, and also the machinery when that
                // component is present.
                ResetElement();
                if (_barrierMachinery != null)
                {
                    _barrierMachinery.ResetElements();
                }
            }
            else if (_initialized)
            {
                // The animated opening only happens after LateInitialization; the sound starts at
                // once, and the lasers change later in ActiveParticlesWithDelay.
                _topEmitter.OpenBarrier();
                _bottomEmitter.OpenBarrier();
                _barrierOpeningInstance.start();
                // Restarting the delay means that repeated openings lead to a single laser swap,
                // timed from the latest opening.
                if (_delayCoroutine != null)
                {
                    StopCoroutine(_delayCoroutine);
                }
                _delayCoroutine = StartCoroutine(ActiveParticlesWithDelay());
                if (_barrierMachinery != null)
                {
                    _barrierMachinery.HideMachinery();
                }
            }
            else
            {
                // Before initialization the barrier snaps open with no sound, and the lasers and
                // collider change right away.
                _topEmitter.InstantOpen();
                _bottomEmitter.InstantOpen();
                _closeLaser.Stop();
                _openingLaser.Play();
                _soundCollider.enabled = false;
            }
        }

        private IEnumerator ActiveParticlesWithDelay()
        {
            yield return new WaitForSeconds(_delayBoltParticles);
            _closeLaser.Stop();
            _openingLaser.Play();
            _soundCollider.enabled = false;
        }

        private IEnumerator UpdateSpatialization(BoxCollider2D boxCollider2D)
        {
            // One WaitForSeconds is reused for every loop pass instead of a new one each time.
            WaitForSeconds w = new(FMODEventsAndParameters.SOUND_SPATIALIZATION_UPDATE_TIME);
            while (true)
            {
                // Reads the listener box width on every pass, so a box resized to 20 units wide
                // gives a maximum distance of 20 on the next refresh.
                _maxSpatializeDistance = boxCollider2D.size.x;
                TestOnScreen();
                yield return w;
            }
        }

        private void TestOnScreen()
        {
            // Tests the collider bounds against the stored camera frustum planes: the parameter is
            // 0 when the bounds are inside the frustum and 1 when they are outside.
            if (GeometryUtility.TestPlanesAABB(CameraManager.Instance.StoredCameraInfo.Planes, _myCollider.bounds))
            {
                _barrierOpeningInstance.setParameterByID(_barrierOpeningOnScreenAttenuation, 0);
            }
            else
            {
                _barrierOpeningInstance.setParameterByID(_barrierOpeningOnScreenAttenuation, 1);
            }
            _barrierOpeningInstance.setProperty(EVENT_PROPERTY.MAXIMUM_DISTANCE, _maxSpatializeDistance);
            _barrierOpeningInstance.set3DAttributes(RuntimeUtils.To3DAttributes(gameObject));
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            // Only the collider tagged as the sound design listener starts the refresh; any
            // earlier refresh is stopped first so that just one runs.
            if (other.gameObject.CompareTag(GameLayersAndTags.T_CAMERA_SOUND_DESIGN_LISTENER))
            {
                if (_spatializeCoroutine != null)
                {
                    StopCoroutine(_spatializeCoroutine);
                }
                _spatializeCoroutine = StartCoroutine(UpdateSpatialization(other.gameObject.GetComponent<BoxCollider2D>()));
            }
        }

        private void OnTriggerExit2D(Collider2D other)
        {
            if (other.gameObject.CompareTag(GameLayersAndTags.T_CAMERA_SOUND_DESIGN_LISTENER))
            {
                if (_spatializeCoroutine != null)
                {
                    StopCoroutine(_spatializeCoroutine);
                }
                // Leaving sets the maximum distance back to zero, the same value used when no
                // listener overlaps.
                _maxSpatializeDistance = 0;
                _barrierOpeningInstance.setProperty(EVENT_PROPERTY.MAXIMUM_DISTANCE, _maxSpatializeDistance);
                _barrierOpeningInstance.set3DAttributes(RuntimeUtils.To3DAttributes(gameObject));
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            this.MMEventStartListening<UIEvents.PauseGameEvent>();
            this.MMEventStartListening<UIEvents.ResumeGameEvent>();
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            this.MMEventStopListening<UIEvents.PauseGameEvent>();
            this.MMEventStopListening<UIEvents.ResumeGameEvent>();
            // Disabling undoes the listener refresh in the same way as OnTriggerExit2D, so a
            // re-enabled barrier waits for a new overlap.
            if (_spatializeCoroutine != null)
            {
                StopCoroutine(_spatializeCoroutine);
            }
            _maxSpatializeDistance = 0;
            _barrierOpeningInstance.setProperty(EVENT_PROPERTY.MAXIMUM_DISTANCE, _maxSpatializeDistance);
            _barrierOpeningInstance.set3DAttributes(RuntimeUtils.To3DAttributes(gameObject));
        }

        public void OnMMEvent(UIEvents.PauseGameEvent eventType)
        {
            _barrierOpeningInstance.setPaused(true);
        }

        public void OnMMEvent(UIEvents.ResumeGameEvent eventType)
        {
            _barrierOpeningInstance.setPaused(false);
        }

        private void OnDestroy()
        {
            if (_spatializeCoroutine != null)
            {
                StopCoroutine(_spatializeCoroutine);
            }
            // Stops the sound with a fade-out, then releases the instance created in
            // Initialization.
            _barrierOpeningInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            _barrierOpeningInstance.release();
        }
    }
}
