/*
 * Holds two FMOD event instances, a spikes swirl and an explosion, created in Awake and released
 * in OnDestroy. Before each start, TestOnScreen sets both distance-attenuation parameters to 0
 * when the collider's bounds lie inside the stored camera planes and to 1 otherwise. It then sets
 * the maximum distance to the sound-design collider size or to 0, and refreshes the 3D position.
 * Collisions with objects tagged as the camera sound-design listener set _hearable, and their exit
 * clears it.
 */
using FMOD.Studio; 
using UnityEngine;

namespace SelveRa.EvbeLia
{
    [RequireComponent(typeof(Collider2D))]
    public class MineSoundEffects : MonoBehaviour
    {
        /// <summary>
        /// Event paths set in the inspector; Initialization passes them to CreateInstance in Awake.
        /// </summary>
        [FMODUnity.EventRef] public string _spikesSwirl = "";
        [FMODUnity.EventRef] public string _mineExplosion = "";

        private EventInstance _spikesSwirlInstance;
        private PARAMETER_ID _SpikesSwirlOnScreenAttenuation;
        
        private EventInstance _mineExplosionInstance;
        private PARAMETER_ID _mineExplosionOnScreenAttenuation;

        private Collider2D _collider;

        /// <summary>
        /// False until a listener collision. While it is false, TestOnScreen sets the maximum
        /// distance to 0.
        /// </summary>
        private bool _hearable;
        
        #region CORE BEHAVIOUR

        private void Awake()
        {
            Initialization();
        }

        private void OnDestroy()
        {
            _spikesSwirlInstance.release();
            _mineExplosionInstance.release();
        }

        private void Initialization()
        {
            _collider = GetComponent<Collider2D>();
            
            _spikesSwirlInstance = FMODUnity.RuntimeManager.CreateInstance(_spikesSwirl);
            _spikesSwirlInstance.set3DAttributes(
                FMODUnity.RuntimeUtils.To3DAttributes(gameObject));

            // The same description variable is reused for the explosion event below; each
            // parameter ID is looked up by the same name on that event's own description.
            EventDescription _spikesSwirlEventDescription;
            _spikesSwirlInstance.getDescription(out _spikesSwirlEventDescription);
            
            _spikesSwirlEventDescription.getParameterDescriptionByName(
                FMODEventsAndParameters.P_DISTANCE_ATTENUATION_ACTIVE, out var spikesParameterDescriptionOnScreen);
            
            _SpikesSwirlOnScreenAttenuation = spikesParameterDescriptionOnScreen.id;

            _mineExplosionInstance = FMODUnity.RuntimeManager.CreateInstance(_mineExplosion);
            _mineExplosionInstance.set3DAttributes(
                FMODUnity.RuntimeUtils.To3DAttributes(gameObject));

            _mineExplosionInstance.getDescription(out _spikesSwirlEventDescription);
            _spikesSwirlEventDescription.getParameterDescriptionByName(
                FMODEventsAndParameters.P_DISTANCE_ATTENUATION_ACTIVE, out var explosionParameterDescriptionOnScreen);

            _mineExplosionOnScreenAttenuation = explosionParameterDescriptionOnScreen.id;
        }

        private void TestOnScreen()
        {
            // Tests the collider's bounds against the camera planes stored by CameraManager.
            if (GeometryUtility.TestPlanesAABB(CameraManager.Instance.StoredCameraInfo.Planes, _collider.bounds))
            {
                _spikesSwirlInstance.setParameterByID(_SpikesSwirlOnScreenAttenuation, 0);
                _mineExplosionInstance.setParameterByID(_mineExplosionOnScreenAttenuation, 0);
            }
            else
            {
                _spikesSwirlInstance.setParameterByID(_SpikesSwirlOnScreenAttenuation, 1);
                _mineExplosionInstance.setParameterByID(_mineExplosionOnScreenAttenuation, 1);
            }

            if (_hearable)
            {
                _spikesSwirlInstance.setProperty(EVENT_PROPERTY.MAXIMUM_DISTANCE, CameraManager.Instance.GetSoundDesignColliderSize());
                _mineExplosionInstance.setProperty(EVENT_PROPERTY.MAXIMUM_DISTANCE, CameraManager.Instance.GetSoundDesignColliderSize());
            }
            else
            {
                _spikesSwirlInstance.setProperty(EVENT_PROPERTY.MAXIMUM_DISTANCE, 0);
                _mineExplosionInstance.setProperty(EVENT_PROPERTY.MAXIMUM_DISTANCE, 0);
            }

            // The position is refreshed before each play, so a mine that has moved is heard from
            // where it is now.
            _spikesSwirlInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(gameObject));
            _mineExplosionInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(gameObject));
        }
        
        #endregion

        /// <summary>
        /// The on-screen state and the distance are recomputed right before start, so they match
        /// the moment of playing.
        /// </summary>
        public void PlaySpikesSwirlEvent()
        {
            TestOnScreen();
            _spikesSwirlInstance.start();
        }
        
        public void PlayMineExplosionEvent()
        {
            TestOnScreen();
            _mineExplosionInstance.start();
        }

        /// <summary>
        /// Only contacts with the listener tag change _hearable.
        /// </summary>
        private void OnCollisionEnter2D(Collision2D other)
        {
            if (other.gameObject.CompareTag(GameLayersAndTags.T_CAMERA_SOUND_DESIGN_LISTENER))
            {
                _hearable = true;
            }
        }

        private void OnCollisionExit2D(Collision2D other)
        {
            if (other.gameObject.CompareTag(GameLayersAndTags.T_CAMERA_SOUND_DESIGN_LISTENER))
            {
                _hearable = false;
            }
        }
    }
}
