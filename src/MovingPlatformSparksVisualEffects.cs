/*
 * Plays a sparks effect when an object on _collisionMask enters this trigger, at most once per
 * _timeBetweenSparks seconds. The effect is placed at a random height within the collider.
 */
using UnityEngine;

namespace SelveRa.EvbeLia
{
    public class MovingPlatformSparksVisualEffects : MonoBehaviour
    {
        [Tooltip("The minimum time between each sparks effect.")]
        [SerializeField]
        private float _timeBetweenSparks = 1f;
        
        [Tooltip("The particle system of the sparks.")]
        [SerializeField]
        private ParticleSystem _sparksParticleSystem;
        
        [Tooltip("The layers of the objects that can activate the effect.")]
        [SerializeField]
        private LayerMask _collisionMask;

        private Collider2D _collider;
        private float _timer;

        private void Start()
        {
            _collider = GetComponent<Collider2D>();
        }
        
        private void Update()
        {
            // The timer grows only until it passes the interval, so it does not rise without
            // bound. It starts at zero, so the first spark needs the full interval to pass.
            if(_timer <= _timeBetweenSparks)
            {
                _timer += Time.deltaTime;
            }
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            if(_timer > _timeBetweenSparks && (_collisionMask & 1 << other.gameObject.layer) == 1 << other.gameObject.layer )
            {
                _timer = 0;
                
                // Keeps the local x, picks y between minus and plus half the collider's
                // world-space height (a height of 2 gives -1 to 1), and sets z to zero.
                _sparksParticleSystem.transform.localPosition = new Vector3(_sparksParticleSystem.transform.localPosition.x,
                    Random.Range(-_collider.bounds.size.y / 2, _collider.bounds.size.y / 2),
                    0);
                
                _sparksParticleSystem.Play();
            }
        }
    }
}
