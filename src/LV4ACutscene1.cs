/*
 * Plays a one-time tremor when an object on a layer in the activation mask enters the trigger. The
 * tremor adds a camera impulse, a sound, flickering 2D lights, fading holograms and sprite lights,
 * particle bursts and a post-processing flash. A force-walk collider is enabled for one second
 * during it. _traversed keeps the tremor from ever starting twice.
 */
using System.Collections;
using System.Collections.Generic;
using Cinemachine;
using UnityEngine;
using UnityEngine.Experimental.Rendering.Universal;
using Light2D = UnityEngine.Experimental.Rendering.Universal.Light2D;
using DG;
using DG.Tweening;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.Serialization;

namespace SelveRa.EvbeLia
{
    public class LV4ACutscene1 : MonoBehaviour
    {
        [Header("Environment Variables")]
        [SerializeField]
        private List<Light2D> _2dLights = new List<Light2D>();
        
        [SerializeField] 
        private List<SpriteRenderer> _holograms = new List<SpriteRenderer>(); 
        
        [SerializeField]
        private List<SpriteRenderer> _spriteLights = new List<SpriteRenderer>();
        
        [SerializeField] 
        private List<ParticleSystem> _particleSystems = new List<ParticleSystem>();
        
        [Header("Character variables")] 
        
        [SerializeField] 
        private LayerMask _activationMask;

        [SerializeField] 
        private Collider2D _forceWalkCollider;
        
        [Header("Camera Variables")]
        [SerializeField] 
        private CinemachineImpulseSource _impulseSource;
        
        [SerializeField]
        private PostProcessVolume _volume;

        [Header("Sounds")] 
        [FMODUnity.EventRef]
        public string _soundEvent;
        
        private Character _character;
        private FMOD.Studio.EventInstance _soundEventInstance;

        private bool _traversed;

        private void Start()
        {
            // The force-walk collider stays off until the tremor turns it on.
            _forceWalkCollider.enabled = false;
        }

        void OnTriggerEnter2D(Collider2D other)
        {
            // The mask test checks the entering object's layer bit. For layer 8 the bit is 256,
            // and the test passes only when the mask has that bit set.
            if (!_traversed && (_activationMask & 1 << other.gameObject.layer) == 1 << other.gameObject.layer)
            {
                _traversed = true;
                // The sound instance is created on activation even when the object has no
                // Character, in which case the coroutine that starts it never runs.
                _soundEventInstance = FMODUnity.RuntimeManager.CreateInstance(_soundEvent);    
                
                if (other.TryGetComponent(out _character))
                {
                    StartCoroutine(TrembleCoroutine(_character));
                }
            }

        }
        
        IEnumerator TrembleCoroutine(Character _character)
        {
            _impulseSource.GenerateImpulse();
            _soundEventInstance.start();
            _forceWalkCollider.enabled = true;

            foreach (Light2D light in _2dLights)
            {
                // Each light heads toward intensity 4 over a random 1 to 2 seconds after up to 0.3
                // seconds' delay, so the lights flicker out of step; the period and amplitude set
                // next shape the flash ease.
                var sequence = DOTween.To(() => light.intensity, x => light.intensity = x, 4,
                    Random.Range(1f, 2)).SetDelay(Random.Range(0, 0.3f))
                    .SetEase(Ease.OutFlash);
                sequence.easePeriod = 0.3f;
                sequence.easeOvershootOrAmplitude = 10;
            }

            foreach (SpriteRenderer sprite in _holograms)
            {
                // Random.Range with int arguments excludes its maximum, so these fades to
                // transparent always take 1 second; only the delay varies.
                var sequence = sprite.DOColor(Color.clear, Random.Range(1, 2)).SetDelay(Random.Range(0, 0.3f))
                    .SetEase(Ease.OutFlash);
                sequence.easePeriod = 0.3f;
                sequence.easeOvershootOrAmplitude = 10;
                
            }
            
            foreach (SpriteRenderer sprite in _spriteLights)
            {
                var sequence = sprite.DOColor(Color.clear, Random.Range(1, 2)).SetDelay(Random.Range(0, 0.3f))
                    .SetEase(Ease.OutFlash);
                sequence.easePeriod = 0.3f;
                sequence.easeOvershootOrAmplitude = 2;
            }

            foreach (ParticleSystem particleSystem in _particleSystems)
            {
                particleSystem.Play();
            }

            // The volume jumps to full weight and fades back to 0 over 0.3 seconds, giving a brief
            // flash.
            _volume.weight = 1;
            
            DOTween.To(()=> _volume.weight, x=> _volume.weight = x, 0, 0.3f);
            
           // Forced walking lasts one second from the start of the tremor, separate from the
           // longer light and sprite tweens.
           yield return new WaitForSeconds(1f); 
           _forceWalkCollider.enabled = false;
            yield return null;
        }
    }
}
