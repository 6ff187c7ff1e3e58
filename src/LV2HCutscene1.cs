/*
 * Plays a one-time tremble the first time a body on an allowed layer enters, but only if that body
 * has a Character. It fires a camera impulse, a sound, a controller vibration pulse and a
 * post-processing flash. It tweens lights and sprites with randomized timing while the force-walk
 * collider is enabled for one second.
 */
using FMODUnity;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using FMOD.Studio;
using UnityEngine.Experimental.Rendering.Universal;
using UnityEngine.Rendering.PostProcessing;
using Cinemachine;

namespace SelveRa.EvbeLia
{
    public class LV2HCutscene1: MonoBehaviour
    {
        [Header("Character variables")]
        [SerializeField] private LayerMask _activationMask;
        [SerializeField] private Collider2D _forceWalkCollider;
        
        [Header("Environment Variables")]
        [SerializeField] private List<Light2D> _hotspotLights = new List<Light2D>();
        [SerializeField] private List<SpriteRenderer> _hologramSprites = new List<SpriteRenderer>();
        [SerializeField] private List<SpriteRenderer> _spriteLights = new List<SpriteRenderer>();
        [SerializeField] private List<ParticleSystem> _particleSystems = new List<ParticleSystem>();

        [Header("Camera Variables")] 
        [SerializeField] private CinemachineImpulseSource _impulseSource;
        [SerializeField] private PostProcessVolume _volume;
        
        [Header("Sounds")]
        [EventRef] public string _soundEvent;
        
        private Character _character;

        private EventInstance _soundEventInstance;
        private bool _traversed = false;
        
        private void Start()
        {
            // The force-walk collider stays off except for the one second the tremble coroutine
            // enables it.
            _forceWalkCollider.enabled = false;
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            // _traversed makes this fire once per object lifetime, even when the entering body has
            // no Character.
            if (_traversed == false && _activationMask == (_activationMask | (1 << other.gameObject.layer)))
            {
                _traversed = true;
                _soundEventInstance = RuntimeManager.CreateInstance(_soundEvent);
                if (other.TryGetComponent(out _character))
                {
                    StartCoroutine(TrembleCoroutine(_character));
                }
            }
        }
        
        private IEnumerator TrembleCoroutine(Character _character)
        {
            _impulseSource.GenerateImpulse();
            _soundEventInstance.start();
            InputDeviceManager.Instance.DeviceFXManager.StartVibrationPulse(InputStatus.VibrationPulseType.HighGrossImpact, InputStatus.VibrationPriority.Cutscene);
            _forceWalkCollider.enabled = true;
            foreach (var light in _hotspotLights)
            {
                // Each light rises to intensity 4 over a random 1 to 2 seconds after a random
                // delay of up to 0.3 seconds, so the lights do not move in step; the period and
                // amplitude set next shape the OutFlash ease.
                Tween lightTween = DOTween.To(() => light.intensity, x => light.intensity = x, 4,
                        Random.Range(1f, 2f)).SetDelay(Random.Range(0, 0.3f)).SetEase(Ease.OutFlash);
                lightTween.easePeriod = 0.3f;
                lightTween.easeOvershootOrAmplitude = 10f;
            }
            foreach (var hologramSprite in _hologramSprites)
            {
                // Holograms fade to Color.clear, which is fully transparent, with the same random
                // timing.
                Tween hologramTween = hologramSprite.DOColor(Color.clear, Random.Range(1f, 2f)).SetDelay(Random.Range(0, 0.3f)).SetEase(Ease.OutFlash);
                hologramTween.easePeriod = 0.3f;
                hologramTween.easeOvershootOrAmplitude = 10f;
            }
            
            foreach (var light in _spriteLights)
            {
                Tween spriteLightTween = light.DOColor(Color.clear, Random.Range(1f, 2f)).SetDelay(Random.Range(0, 0.3f)).SetEase(Ease.OutFlash);
                spriteLightTween.easePeriod = 0.3f;
                // Sprite lights use a smaller amplitude than the lights and holograms.
                spriteLightTween.easeOvershootOrAmplitude = 2f;
            }

            foreach (var particleSystem in _particleSystems)
            {
                particleSystem.Play();
            }
            // Snapping the weight to 1 and fading it to 0 over 0.3 seconds gives a brief flash.
            _volume.weight = 1;
            DOTween.To(() => _volume.weight, x => _volume.weight = x, 0, 0.3f)
                ;
            yield return new WaitForSeconds(1);
            // Turns the force-walk collider off one second after the tremble begins, while the
            // tweens may still be running.
            _forceWalkCollider.enabled = false; 
            yield return null;
        }
    }
}
