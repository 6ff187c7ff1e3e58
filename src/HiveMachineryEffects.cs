/*
 * Plays a repeating assembly effect: a set of transforms start offset toward corners of the
 * collider's bounds, slide one after another into their resting local positions, then particles, a
 * light flash and a sound mark a teleport before the parts jump back out and the cycle repeats.
 * Initialization shuffles the parts and records their offsets and targets once in Awake,
 * ResetCharacterParts uses both lists to scatter the parts, and OnEnable restarts the coroutine
 * that runs the cycle until OnDisable stops it.
 */
using System.Collections;
using System.Collections.Generic;
using DG.DeExtensions;
using DG.Tweening;
using UnityEngine;

namespace SelveRa.EvbeLia
{
    [RequireComponent(typeof(Collider2D))]
    public class HiveMachineryEffects : MonoBehaviour
    {
        [Header("Objects")]
        [SerializeField] private List<Transform>        _createdCharacterParts;
        [SerializeField] private SpriteRenderer         _teleportLight;
        [SerializeField] private List<ParticleSystem>   _particles;   

        [Header("Timers and variables")]
        [SerializeField] private float _constructionTime = 0.5f;
        [SerializeField] private float _initialDelay = 1f;
        [SerializeField] private float _teleportPreDelay = 1f;
        [SerializeField] private float _teleportPostDelay = 1f;
        [SerializeField] private float _maxLightIntensity = 5f;
        [SerializeField] private float _intensityFalloffTime = 0.6f;
        [SerializeField] private float _maxPartsDistance = 3.5f;

        [FMODUnity.EventRef]
        public string _soundEvent = "";
        private FMOD.Studio.EventInstance _soundEventInstance;
        private FMOD.Studio.PARAMETER_ID  _soundEventOnScreenAttenuation;

        private Coroutine       _characterConstructionCoroutine;
        private Collider2D      _collider;
        
        private List<Vector3> _startingCharacterPartsPositions = new List<Vector3>();
        private List<Vector3> _endingCharacterPartsPositions = new List<Vector3>();

        #region INITS
        private void Awake()
        {
            Initialization();
        }
        private void Initialization()
        {
            _collider = GetComponent<Collider2D>();

            _startingCharacterPartsPositions.Clear();
            _teleportLight.SetAlpha(0f);

            // Shuffles the parts in place by swapping each index with a random one at or after it,
            // and gives each index a random corner offset from the collider's bounds: a 4 by 2
            // collider yields offsets such as (2, -1) or (-2, 1).
            for (int i = 0; i < _createdCharacterParts.Count; i++)
            {
                var temp = _createdCharacterParts[i];
                var randomIndex = Random.Range(i, _createdCharacterParts.Count);
                _createdCharacterParts[i] = _createdCharacterParts[randomIndex];
                _createdCharacterParts[randomIndex] = temp;

                _startingCharacterPartsPositions.Add(
                    new Vector3(_collider.bounds.size.x / 2f * Mathf.Sign(Random.Range(-1f, 1f)),
                        _collider.bounds.size.y / 2f * Mathf.Sign(Random.Range(-1f, 1f))));
            }

            // Resting positions are read after the shuffle, so index i in each list refers to the
            // same part.
            foreach (var part in _createdCharacterParts)
            {
                _endingCharacterPartsPositions.Add(part.localPosition);
            }

            foreach (var particle in _particles)
            {
                particle.Stop();
            }
        
            // Creates one sound instance at this object, reused every cycle, and caches the ID of
            // the distance-attenuation parameter each cycle sets.
            _soundEventInstance = FMODUnity.RuntimeManager.CreateInstance(_soundEvent);
            _soundEventInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(gameObject));
            _soundEventInstance.getDescription(out FMOD.Studio.EventDescription description);
            description.getParameterDescriptionByName(FMODEventsAndParameters.P_DISTANCE_ATTENUATION_ACTIVE,
                out FMOD.Studio.PARAMETER_DESCRIPTION parameterDescription);
            _soundEventOnScreenAttenuation = parameterDescription.id;
        }

        private void ResetCharacterParts()
        {
            for (int i = 0; i < _createdCharacterParts.Count; i++)
            {
                // Each part starts at its resting position plus its corner offset.
                _createdCharacterParts[i].localPosition =
                    _endingCharacterPartsPositions[i] + _startingCharacterPartsPositions[i];
            }
        }
        private void OnEnable()
        {
            _teleportLight.SetAlpha(0f);
            ResetCharacterParts();

            foreach (var particle in _particles)
            {
                particle.Stop();
            }
            // Awake runs before OnEnable, so both position lists exist when ResetCharacterParts
            // reads them.
            _characterConstructionCoroutine = StartCoroutine(CharacterConstructionCoroutine());
        }
        private void OnDisable()
        {
            if(_characterConstructionCoroutine != null)
                StopCoroutine(_characterConstructionCoroutine);
        }

        #endregion

        private IEnumerator CharacterConstructionCoroutine()
        {
            var index = 0;

            // Wait objects are created once and reused for every cycle.
            var teleportPreWait = new WaitForSeconds(_teleportPreDelay);
            var teleportPostWait = new WaitForSeconds(_teleportPostDelay);
            var delayWait = new WaitForSeconds(_initialDelay);
            yield return delayWait;
            while (true)
            {
                index = 0;
                foreach (var part in _createdCharacterParts)
                {
                    // Waiting on each tween makes the parts arrive one at a time, so one assembly
                    // takes _constructionTime times the number of parts.
                    yield return part.DOLocalMove(_endingCharacterPartsPositions[index], _constructionTime)
                        .WaitForCompletion();
                    index++;
                }

                foreach (var particle in _particles)
                {
                    particle.Play();
                }
                yield return teleportPreWait;

                _teleportLight.SetAlpha(_maxLightIntensity);
                // If the collider's bounds intersect the stored camera frustum planes the
                // parameter is set to 0, otherwise 1, before the sound starts.
                if (GeometryUtility.TestPlanesAABB(CameraManager.Instance.StoredCameraInfo.Planes, _collider.bounds))
                {
                    _soundEventInstance.setParameterByID(_soundEventOnScreenAttenuation, 0f);
                }
                else
                {
                    _soundEventInstance.setParameterByID(_soundEventOnScreenAttenuation, 1f);
                }
                _soundEventInstance.start();
            
                foreach (var particle in _particles)
                {
                    particle.Stop();
                }

                // The fade is not awaited: the light dims over _intensityFalloffTime while the
                // parts snap back to their scattered positions, and the post-teleport wait then
                // precedes the next assembly.
                _teleportLight.DOFade(0f, _intensityFalloffTime);

                ResetCharacterParts();
                yield return teleportPostWait;
            }
        }
    }
}
