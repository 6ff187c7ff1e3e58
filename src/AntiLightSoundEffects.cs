/*
 * Keeps three FMOD events (activation, idle and swing) positioned at this object and attenuates
 * them by whether the object is in view of the camera. Awake creates the instances, caches the IDs
 * of their distance-attenuation parameter and of the swing's sound-version parameter, then runs
 * TestOnscreen once with a maximum distance of 0. While a collider tagged as the camera's sound
 * listener overlaps this object, a coroutine repeats TestOnscreen at a fixed interval and uses the
 * listener box width as the maximum distance. When the listener leaves, every instance is reset to
 * the off-screen state. The Play and Stop methods only start or stop the prepared instances, and
 * OnDestroy stops and releases them.
 */
using FMOD.Studio;
using FMODUnity;
using System.Collections;
using UnityEngine;

namespace SelveRa.EvbeLia
{
    [RequireComponent(typeof(Collider2D))]
    public class AntiLightSoundEffects : MonoBehaviour
    {
        [EventRef] public string _activation = "";
        EventInstance _activationInstance;
        /// <summary>
        /// ID of the attenuation parameter on the activation event. Each event's ID is looked up
        /// from that event's own description.
        /// </summary>
        PARAMETER_ID _activationOnScreenAttenuation;

        [EventRef] public string _idle = "";
        EventInstance _idleInstance;
        PARAMETER_ID _idleOnScreenAttenuation;

        [EventRef] public string _swing = "";
        EventInstance _swingInstance;
        PARAMETER_ID _swingOnScreenAttenuation;
        /// <summary>
        /// Swing-only parameter that selects the slow (0) or fast (1) variant.
        /// </summary>
        PARAMETER_ID _swingSoundVersion;

        Collider2D _collider = null;
        Coroutine _spatializeCoroutine = null;
        /// <summary>
        /// Passed to FMOD as each instance's maximum distance. It is 0 when no listener overlaps,
        /// and otherwise the width of the listener box.
        /// </summary>
        float _maxSpatializeDistance = 0;

        private void Awake()
        {
            Initialization();
        }


        /// <summary>
        /// Every instance and parameter ID is set up here, so this must run before any Play call.
        /// </summary>
        private void Initialization()
        {
            _collider = GetComponent<Collider2D>();

            _activationInstance = RuntimeManager.CreateInstance(_activation);
            _activationInstance.set3DAttributes(RuntimeUtils.To3DAttributes(gameObject));
            EventDescription eventActivation;
            _activationInstance.getDescription(out eventActivation);
            PARAMETER_DESCRIPTION onscreenAttenuationDescription;
            // The same description variable is reused for each lookup, and only its id is kept.
            eventActivation.getParameterDescriptionByName(FMODEventsAndParameters.P_DISTANCE_ATTENUATION_ACTIVE, 
                out onscreenAttenuationDescription);
            _activationOnScreenAttenuation = onscreenAttenuationDescription.id;

            _idleInstance = RuntimeManager.CreateInstance(_idle);
            _idleInstance.set3DAttributes(RuntimeUtils.To3DAttributes(gameObject));
            _idleInstance.getDescription(out eventActivation);
            eventActivation.getParameterDescriptionByName(FMODEventsAndParameters.P_DISTANCE_ATTENUATION_ACTIVE,
                out onscreenAttenuationDescription);
            _idleOnScreenAttenuation = onscreenAttenuationDescription.id;

            _swingInstance = RuntimeManager.CreateInstance(_swing);
            _swingInstance.set3DAttributes(RuntimeUtils.To3DAttributes(gameObject));
            _swingInstance.getDescription(out eventActivation);
            eventActivation.getParameterDescriptionByName(FMODEventsAndParameters.P_DISTANCE_ATTENUATION_ACTIVE,
                out onscreenAttenuationDescription);
            _swingOnScreenAttenuation = onscreenAttenuationDescription.id;
            // Second lookup on the swing description, for the sound-version parameter.
            eventActivation.getParameterDescriptionByName(FMODEventsAndParameters.P_SOUND_VERSION,
                out onscreenAttenuationDescription);
            _swingSoundVersion = onscreenAttenuationDescription.id;

            _maxSpatializeDistance = 0;

            // Sets the initial on-screen or off-screen state before any listener has entered.
            TestOnscreen();
        }

        public void PlayActivationEvent()
        {
            _activationInstance.start();
        }

        public void PlayIdleEvent()
        {
            _idleInstance.start();
        }
        public void StopIdleEvent()
        {
            // ALLOWFADEOUT lets the idle event fade out instead of cutting it off.
            _idleInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        }

        /// <summary>
        /// The variant parameter is written just before start, so each swing plays the version
        /// passed in.
        /// </summary>
        public void PlaySwingEvent(bool isFast)
        {
            if (isFast)
            {
                _swingInstance.setParameterByID(_swingSoundVersion, 1);
            }

            else
            {
                _swingInstance.setParameterByID(_swingSoundVersion, 0);
            }

            _swingInstance.start();
        }

        /// <summary>
        /// Runs until a trigger exit or OnDestroy stops it. Reading the size on each tick follows
        /// changes to the listener box.
        /// </summary>
        IEnumerator UpdateSpatialization(BoxCollider2D boxCollider2D)
        {
            // One WaitForSeconds object is reused for every tick.
            WaitForSeconds w = new WaitForSeconds(FMODEventsAndParameters.SOUND_SPATIALIZATION_UPDATE_TIME);

            while (true)
            {
                _maxSpatializeDistance = boxCollider2D.size.x;

                TestOnscreen();
                yield return w;
            }
        }

        private void TestOnscreen()
        {
            // Tests this object's collider bounds against the stored camera frustum planes. Inside
            // the view sets attenuation 0 on all three events, and outside sets 1.
            if (GeometryUtility.TestPlanesAABB(CameraManager.Instance.StoredCameraInfo.Planes, _collider.bounds))
            {
                _activationInstance.setParameterByID(_activationOnScreenAttenuation, 0);
                _idleInstance.setParameterByID(_idleOnScreenAttenuation, 0);
                _swingInstance.setParameterByID(_swingOnScreenAttenuation, 0);
            }

            else
            {
                _activationInstance.setParameterByID(_activationOnScreenAttenuation, 1);
                _idleInstance.setParameterByID(_idleOnScreenAttenuation, 1);
                _swingInstance.setParameterByID(_swingOnScreenAttenuation, 1);
            }

            // Maximum distance and 3D position are pushed on every call, so the instances follow
            // the object if it moves.
            _activationInstance.setProperty(FMOD.Studio.EVENT_PROPERTY.MAXIMUM_DISTANCE, _maxSpatializeDistance);
            _activationInstance.set3DAttributes(RuntimeUtils.To3DAttributes(gameObject));
            _idleInstance.setProperty(FMOD.Studio.EVENT_PROPERTY.MAXIMUM_DISTANCE, _maxSpatializeDistance);
            _idleInstance.set3DAttributes(RuntimeUtils.To3DAttributes(gameObject));
            _swingInstance.setProperty(FMOD.Studio.EVENT_PROPERTY.MAXIMUM_DISTANCE, _maxSpatializeDistance);
            _swingInstance.set3DAttributes(RuntimeUtils.To3DAttributes(gameObject));
        }

        #region <---- COLLIDER METHODS ---->

        // when a listener goes inside the owner collider
        private void OnTriggerEnter2D(Collider2D other)
        {
            if (other.gameObject.CompareTag(GameLayersAndTags.T_CAMERA_SOUND_DESIGN_LISTENER))
            {
                // A second listener entry replaces the running coroutine rather than adding
                // another one.
                if (_spatializeCoroutine != null)
                {
                    StopCoroutine(_spatializeCoroutine);
                }

                _spatializeCoroutine = StartCoroutine(UpdateSpatialization(other.gameObject.GetComponent<BoxCollider2D>()));
            }
        }

        // when a listener goes outside the owner collider
        private void OnTriggerExit2D(Collider2D other)
        {
            if (other.gameObject.CompareTag(GameLayersAndTags.T_CAMERA_SOUND_DESIGN_LISTENER))
            {
                if (_spatializeCoroutine != null)
                {
                    StopCoroutine(_spatializeCoroutine);
                }

                // Writes the same values as the off-screen case of TestOnscreen with a maximum
                // distance of 0.
                _activationInstance.setParameterByID(_activationOnScreenAttenuation, 1);
                _idleInstance.setParameterByID(_idleOnScreenAttenuation, 1);
                _swingInstance.setParameterByID(_swingOnScreenAttenuation, 1);
                _maxSpatializeDistance = 0;
                _activationInstance.setProperty(FMOD.Studio.EVENT_PROPERTY.MAXIMUM_DISTANCE, _maxSpatializeDistance);
                _activationInstance.set3DAttributes(RuntimeUtils.To3DAttributes(gameObject));
                _idleInstance.setProperty(FMOD.Studio.EVENT_PROPERTY.MAXIMUM_DISTANCE, _maxSpatializeDistance);
                _idleInstance.set3DAttributes(RuntimeUtils.To3DAttributes(gameObject));
                _swingInstance.setProperty(FMOD.Studio.EVENT_PROPERTY.MAXIMUM_DISTANCE, _maxSpatializeDistance);
                _swingInstance.set3DAttributes(RuntimeUtils.To3DAttributes(gameObject));
            }
        }

        #endregion


        /// <summary>
        /// The coroutine is stopped first so it cannot set parameters on instances that are about
        /// to be released.
        /// </summary>
        private void OnDestroy()
        {
            if (_spatializeCoroutine != null)
            {
                StopCoroutine(_spatializeCoroutine);
            }

            // Instances are stopped with fade-out and then released.
            _activationInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            _idleInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            _swingInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            _activationInstance.release();
            _idleInstance.release();
            _swingInstance.release();
        }

    }
}
