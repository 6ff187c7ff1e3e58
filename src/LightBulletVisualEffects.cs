using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Experimental.Rendering.Universal;

namespace SelveRa.EvbeLia
{
    /// <summary>
    /// The script that control the visual effects of the light bullet.
    /// </summary>
    public class LightBulletVisualEffects : MonoBehaviour
    {
        /// <summary>
        /// The light center particle system.
        /// </summary>
        [SerializeField, Tooltip("The light center particle system.")]
        private ParticleSystem _lightCenter;

        /// <summary>
        /// The component that emulates with a sprite the light that is hiden for the sorting layer.
        /// </summary>
        [SerializeField]
        private SpriteRenderer _lightCenterFake;

        /// <summary>
        /// The pulse wave particle systems.
        /// </summary>
        [Header("Pulse wave particle systems")]
        [SerializeField]
        private List<ParticleSystem> _pulseWave = new List<ParticleSystem>();

        /// <summary>
        /// The main particle system.
        /// </summary>
        [Header("Main particle system")]
        [SerializeField, Tooltip("The particle system that is always active.")]
        private ParticleSystem _mainParticle;

        /// <summary>
        /// The ray particle system.
        /// </summary>
        [Header("Ray particle system")]
        [SerializeField, Tooltip("The ray particle system.")]
        private ParticleSystem _rayParticle;

        /// <summary>
        /// The force field of the ray particle system.
        /// </summary>
        [SerializeField, Tooltip("The force field of the ray particle system")]
        private ParticleSystemForceField _rayForceField;

        /// <summary>
        /// The power of the particle ray.
        /// </summary>
        [Space]
        [SerializeField, Min(0), Tooltip("The power of the particle ray.")]
        private float _lightRayFactor = 100;

        /// <summary>
        /// The force field of the ray particle system set on the destination to concentrate the particles of the ray.
        /// </summary>
        [SerializeField, Tooltip("The force field of ray particle system set on the destination to concentrate the particles of the ray.")]
        private ParticleSystemForceField _destinationRayForceField;

        /// <summary>
        /// The destination particle system.
        /// </summary>
        [Header("Destination particle system")]
        [SerializeField, Tooltip("The destination particle system.")]
        private ParticleSystem _destinationParticle;

        /// <summary>
        /// The delay on the start of the pulse wave effect.
        /// </summary>
        [SerializeField, Min(0), Tooltip("The delay on the start of the pulse wave effect.")]
        private float _delayPulseWave = 0.65f;

        /// <summary>
        /// The additional particle systems.
        /// </summary>
        [Header("Additional particle systems")]
        [SerializeField]
        private ParticleSystem _additionalParticles;


        [SerializeField]
        private Light2D _bulletLight;

        /// <summary>
        /// The coroutine that control the elimination of the collider related to the bullet current destination.
        /// </summary>
        private Coroutine _removeCollider;

        /// <summary>
        /// Coroutine that control the update of the vector of the destination.
        /// </summary>
        private Coroutine _updateDestinationVectorCoroutine;

        /// <summary>
        /// The delay removing the collider of the bullet.
        /// </summary>
        private const float DELAY_REMOVE_COLLIDER = 0.5f;

        /// <summary>
        /// The original local scale of the bullet.
        /// </summary>
        private Vector3 _originalLocalScale;

        private void Start()
        {
            _originalLocalScale = transform.localScale;
        }

        /// <summary>
        /// Starts the injection of the effects.
        /// </summary>
        /// <param name="to"> The destination of the bullet.</param>
        /// <param name="time"> Time used for the effects.</param>
        public void StartInjectEffect(Transform to, float time)
        {
            Collider2D collider = null;
            // Of the children on the particle-collider layer, the last one found wins; if none is
            // found, the trigger slot receives null.
            foreach (var col in to.GetComponentsInChildren<Collider2D>(true))
            {
                if (col.gameObject.layer == GameLayersAndTags.L_PARTICLE_COLLIDER) collider = col;
            }

            // A pending delayed cleanup from an earlier shot is cancelled, and its collider reset
            // runs now, so it cannot clear the trigger set up below.
            if (_removeCollider != null)
            {
                StopCoroutine(_removeCollider);
                RemoveCollider();
            }

            // Scale and rotation are reset first, so the sign of lossyScale.y below depends only
            // on the parents' scale.
            transform.localScale = Vector3.one;
            transform.rotation = Quaternion.identity;
            // LookRotation with forward as the view axis turns the field's local up axis toward
            // the destination in the 2D plane.
            _rayForceField.transform.rotation = Quaternion.LookRotation(Vector3.forward, to.position - transform.position);
            // The pull grows with distance: a target 3 units away with a factor of 100 gives a
            // directionY of 300, negated when the parent flips the Y scale.
            _rayForceField.directionY = Mathf.Sign(transform.lossyScale.y) * Vector3.Distance(to.position, transform.position) * _lightRayFactor;

            if (_updateDestinationVectorCoroutine != null) StopCoroutine(_updateDestinationVectorCoroutine);
            _updateDestinationVectorCoroutine = StartCoroutine(UpdateDestinationVectorCoroutine(to, time));

            _rayParticle.trigger.SetCollider(0, collider);
            // Parenting to the destination keeps the concentrating field and the destination
            // particles on a target that moves; StopEffects and RemoveEffectsWithDelay move them
            // back under the bullet.
            _destinationRayForceField.transform.SetParent(to);
            _destinationRayForceField.transform.localPosition = Vector3.zero;
            _destinationRayForceField.gameObject.SetActive(true);
            _rayParticle.Play();


            _destinationParticle.transform.SetParent(to);
            _destinationParticle.transform.localPosition = Vector3.zero;
            _destinationParticle.Play();
        }

        /// <summary>
        /// Starts the end effects of the bullet impelled.
        /// </summary>
        /// <param name="to"> The destination of the bullet.</param>
        public void StartEndInjectEffect(Transform to)
        {
            _additionalParticles.Play();
            // The angle is measured from straight down, so a destination directly below the
            // particles gives zero rotation.
            _additionalParticles.transform.eulerAngles = new Vector3(0, 0, Vector3.SignedAngle(Vector3.down, to.position - _additionalParticles.transform.position, Vector3.forward));
        }

        /// <summary>
        /// The coroutine that update the vectors of the ray break and pull force field of the bullet visual effect.
        /// </summary>
        /// <param name="to">The destination of the bullet.</param>
        /// <param name="time">The execution time of the coroutine.</param>
        /// <returns> Yield instructions.</returns>
        private IEnumerator UpdateDestinationVectorCoroutine(Transform to, float time)
        {
            float timer = 0f;
            // The same direction and strength are recomputed every frame for the given duration,
            // so the ray keeps following a moving target. A zero or negative time skips the loop.
            while (timer < time)
            {
                transform.localScale = Vector3.one;
                transform.rotation = Quaternion.identity;
                _rayForceField.transform.rotation = Quaternion.LookRotation(Vector3.forward, to.position - transform.position);
                _rayForceField.directionY = Mathf.Sign(transform.lossyScale.y) * Vector3.Distance(to.position, transform.position) * _lightRayFactor;

                // Scaled delta time is used, so the tracking lasts longer in game-time terms when
                // time scale is reduced.
                timer += Time.deltaTime;

                yield return new WaitForEndOfFrame();
            }

            yield return null;
        }

        /// <summary>
        /// Stops the effects of the bullet.
        /// </summary>
        /// <param name="pulseWave"> Whether the pulse wave effect is played or not.</param>
        /// <param name="littleTrails"> Whether the little trails of the little trail effect are played or not.</param>
        public void StopEffects(bool pulseWave, bool littleTrails)
        {
            // A zero directionY removes the pull right away, while the ray particles already
            // emitted fade out after Stop.
            _rayForceField.directionY = 0;
            _destinationRayForceField.transform.SetParent(transform);
            _destinationRayForceField.transform.localPosition = Vector3.zero;
            _destinationRayForceField.gameObject.SetActive(false);
            _rayParticle.Stop();

            if (_removeCollider != null) StopCoroutine(_removeCollider);
            // Coroutines cannot start on an inactive object, so when disabled, the delayed cleanup
            // and pulse wave are skipped and the destination particles stay under the destination.
            if (isActiveAndEnabled) _removeCollider = StartCoroutine(RemoveEffectsWithDelay(DELAY_REMOVE_COLLIDER));

            if (pulseWave && isActiveAndEnabled) StartCoroutine(StartPulseWaveEffect());
        }

        /// <summary>
        /// Sets the sorting layer based on the destination tag.
        /// </summary>
        /// <param name="destination"> The destination of the bullet.</param>
        public void SetSortingLayer(Transform destination)
        {
            int layerID;

            // For characters and the donut machinery, the Light2D is hidden and the fake sprite
            // stands in for it, because the draw order is moved to the target's layer.
            if (destination.CompareTag(GameLayersAndTags.T_PLAYER))
            {
                layerID = SortingLayer.NameToID(GameLayersAndTags.SL_PLAYABLE_CHARACTER_MID);
                _bulletLight.intensity = 0;
                _lightCenterFake.enabled = true;
            }
            else if (destination.CompareTag(GameLayersAndTags.T_AI_ENEMY_FACTION) || destination.CompareTag(GameLayersAndTags.T_AI_PLAYER_FACTION))
            {
                layerID = SortingLayer.NameToID(GameLayersAndTags.SL_NON_PLAYABLE_CHARACTER_MID);
                _bulletLight.intensity = 0;
                _lightCenterFake.enabled = true;
            }
            else if (destination.CompareTag(GameLayersAndTags.T_MACHINERY_DONUT))
            {
                layerID = SortingLayer.NameToID(GameLayersAndTags.SL_GAME_ELEMENT_BACKGROUND);
                _bulletLight.intensity = 0;
                _lightCenterFake.enabled = true;
            }
            else
            {
                layerID = SortingLayer.NameToID(GameLayersAndTags.SL_DEFAULT);
                _bulletLight.intensity = 1;
                _lightCenterFake.enabled = false;
            }

            // Every renderer of the bullet gets the same layer, so its parts keep their order
            // relative to each other.
            _lightCenter.GetComponent<ParticleSystemRenderer>().sortingLayerID = layerID;
            _mainParticle.GetComponent<ParticleSystemRenderer>().sortingLayerID = layerID;
            _rayParticle.GetComponent<ParticleSystemRenderer>().sortingLayerID = layerID;
            _destinationParticle.GetComponent<ParticleSystemRenderer>().sortingLayerID = layerID;
            _lightCenterFake.sortingLayerID = layerID;
        }

        /// <summary>
        /// Resets the sorting layer to the default.
        /// </summary>
        public void ResetSortingLayer()
        {
            int layerID = SortingLayer.NameToID(GameLayersAndTags.SL_DEFAULT);
            _bulletLight.intensity = 1;
            _lightCenterFake.enabled = false;

            _lightCenter.GetComponent<ParticleSystemRenderer>().sortingLayerID = layerID;
            _mainParticle.GetComponent<ParticleSystemRenderer>().sortingLayerID = layerID;
            _rayParticle.GetComponent<ParticleSystemRenderer>().sortingLayerID = layerID;
            _destinationParticle.GetComponent<ParticleSystemRenderer>().sortingLayerID = layerID;
            _lightCenterFake.sortingLayerID = layerID;
        }

        /// <summary>
        /// Removes the collider associated with the bullet destination.
        /// </summary>
        private void RemoveCollider()
        {
            // This clears the main particle trigger, although StartInjectEffect sets the collider
            // on the ray particle trigger.
            _mainParticle.trigger.SetCollider(0, null);
            _removeCollider = null;
        }

        /// <summary>
        /// Starts of the pulse wave effect.
        /// </summary>
        /// <returns> Yield instructions.</returns>
        private IEnumerator StartPulseWaveEffect()
        {
            yield return new WaitForSeconds(_delayPulseWave);

            foreach (var pulseWaveParticle in _pulseWave)
            {
                pulseWaveParticle.Play();
            }
        }

        /// <summary>
        /// Deactivates the destination particle system after a delay.
        /// </summary>
        /// <param name="time"> The amount of seconds that wait the system to be deactivated.</param>
        /// <returns> Yield instructions.</returns>
        private IEnumerator RemoveEffectsWithDelay(float time)
        {
            yield return new WaitForSeconds(time);
            RemoveCollider();
            _destinationParticle.transform.SetParent(transform);
            _destinationParticle.transform.localPosition = Vector3.zero;
            // The destination particles get the bullet's scale from Start, not Vector3.one.
            _destinationParticle.transform.localScale = _originalLocalScale;
            _destinationParticle.Stop();
        }
    }
}
