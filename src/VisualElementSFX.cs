/*
 * Plays an FMOD event for this object and tells it every frame whether the object's collider is
 * inside the camera view. It does this through a parameter whose id is looked up once in Awake.
 * When _playOnEnable is set, playback follows enable and disable. When _stopOnDestroy is set,
 * destruction stops the event.
 */
using UnityEngine;

namespace SelveRa.EvbeLia
{
    [RequireComponent(typeof(Collider2D))]
    public class VisualElementSFX : MonoBehaviour
    {
        [FMODUnity.EventRef]
        public string _sfx = "";

        [SerializeField]
        private bool _playOnEnable = true;
        [SerializeField]
        private bool _stopOnDestroy = true;

        private FMOD.Studio.EventInstance _sfxInstance;
        private FMOD.Studio.PARAMETER_ID _sfxOnScreenAttenuation;

        private Collider2D _collider;

        // Use this for initialization
        void Awake()
        {
            _collider = GetComponent<Collider2D>();
            _sfxInstance = FMODUnity.RuntimeManager.CreateInstance(_sfx);
            // The 3D attributes are set once, from the object's position at Awake.
            _sfxInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(gameObject));

            FMOD.Studio.EventDescription eventDesc;
            _sfxInstance.getDescription(out eventDesc);

            FMOD.Studio.PARAMETER_DESCRIPTION parameterDesc;
            // The parameter is resolved by name only once, so that Update can set it by id every
            // frame.
            eventDesc.getParameterDescriptionByName(FMODEventsAndParameters.P_DISTANCE_ATTENUATION_ACTIVE, out parameterDesc);

            _sfxOnScreenAttenuation = parameterDesc.id;
        }

        private void OnEnable()
        {
            if (_playOnEnable)
            {
                PlayEvent();
            }
        }

        private void OnDisable()
        {
            if (_playOnEnable)
            {
                StopEvent();
            }
        }

        private void OnDestroy()
        {
            if (_stopOnDestroy)
            {
                StopEvent();
            }
        }

        // Update is called once per frame
        void Update()
        {
            // The parameter is 0 while the collider bounds intersect the stored camera frustum,
            // and 1 while the object is off-screen.
            if(GeometryUtility.TestPlanesAABB(CameraManager.Instance.StoredCameraInfo.Planes, _collider.bounds))
            {
                _sfxInstance.setParameterByID(_sfxOnScreenAttenuation, 0);
            }
            else
            {
                _sfxInstance.setParameterByID(_sfxOnScreenAttenuation, 1);
            }
        }

        public void PlayEvent()
        {
            _sfxInstance.start();
        }

        public void StopEvent()
        {
            // Stops with fade-out, letting the event's own release play rather than cutting it
            // off.
            _sfxInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        }
    }
}
