/*
 * Plays a one-time tremor sequence the first time a collider on a layer in the activation mask
 * enters this trigger. OnTriggerEnter2D sets the traversed flag, creates the two FMOD event
 * instances and, if the entering object has a Character, starts TrembleCoroutine. The coroutine
 * runs two shocks one second apart and then restores the scene. Each shock fires the Cinemachine
 * impulse, a controller vibration pulse and the short tremble sound, fades hotspot lights and
 * sprites toward clear, plays the particle systems and flashes the post-process weight from 1 back
 * to 0. The force-walk collider is enabled only while the sequence runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Cinemachine;
using FMODUnity;
using DG.Tweening;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.Experimental.Rendering.Universal;

namespace SelveRa.EvbeLia
{
    public class LV2HCutscene2 : MonoBehaviour
    {
        #region Public Variables

        #endregion

        #region Serialized Fields

        /// <summary>
        /// Its "Trigger" bool is set true at the first shock and is not reset in this class.
        /// </summary>
        [SerializeField]
        private Animator _lampAnimator;

        /// <summary>
        /// Layers whose colliders can start the cutscene, tested bit by bit in OnTriggerEnter2D.
        /// </summary>
        [Header("Character variables")]
        [SerializeField]
        private LayerMask _activationMask;
        /// <summary>
        /// Disabled in Start, enabled at the first shock and disabled again at the end of
        /// TrembleCoroutine.
        /// </summary>
        [SerializeField]
        private Collider2D _forceWalkCollider;
        #endregion

        #region Private and Protected Variables
        [Header("Camera Variables")]
        [SerializeField]
        private CinemachineImpulseSource _impulseSource;
        [SerializeField]
        private PostProcessVolume _volume;

        [Header("Environment Variables")]
        [SerializeField]
        private List<Light2D> _hotspotLights = new();
        [SerializeField]
        private List<SpriteRenderer> _hotspotSprites = new();
        [SerializeField]
        private List<SpriteRenderer> _columnSprites = new();
        [SerializeField]
        private List<ParticleSystem> _particleSystems = new();

        [Header("Sounds")]

        [EventRef]
        public string _trembleShort;
        [EventRef]
        public string _trembleMid;

        private Character _character;

        FMOD.Studio.EventInstance _trembleShortInstance;
        FMOD.Studio.EventInstance _trembleMidInstance;

        /// <summary>
        /// Wraps the volume weight in a property so DOTween.To can read and write it through getter
        /// and setter lambdas.
        /// </summary>
        float Weight { get { return _volume.weight; } set { _volume.weight = value; } }
  
        /// <summary>
        /// Set on the first matching entry and never cleared, so the cutscene runs at most once per
        /// component, even if that entering object had no Character.
        /// </summary>
        private bool _traversed;
        #endregion

        #region Unity Callbacks
        private void Start()
        {
            _forceWalkCollider.enabled = false;
        }


        private void OnTriggerEnter2D(Collider2D other)
        {
            // Layer test: for layer 8, 1 << 8 is 256, and the AND is non-zero only if bit 256 is
            // set in the mask.
            if(!_traversed && (_activationMask & (1 << other.gameObject.layer)) != 0)
            {
                _traversed = true;

                _trembleShortInstance =
                RuntimeManager.CreateInstance(_trembleShort);

                _trembleMidInstance =
                RuntimeManager.CreateInstance(_trembleMid);

                // The instances above are created whether or not a Character is found, but only a
                // Character starts the coroutine.
                if (other.TryGetComponent(out _character))
                {
                    StartCoroutine(TrembleCoroutine(_character));
                }
            }
        }
        #endregion

        private IEnumerator TrembleCoroutine(Character _character)
        {
            // Sprite colors are captured by list position during the first fade, so the restore
            // loops can return each sprite to its own color; the sprite lists must keep their
            // order and length until then.
            List<Color> originalHotspotColor = new ();
            List<Color> originalColumnColor = new ();

            int i = 0;
            _impulseSource.GenerateImpulse();

            InputDeviceManager.Instance.DeviceFXManager.
            StartVibrationPulse(InputStatus.VibrationPulseType.HighGrossImpact,
            InputStatus.VibrationPriority.Cutscene,
            1f);
            _trembleMidInstance.start();
            _trembleMidInstance.setParameterByName(FMODEventsAndParameters.P_TO_OUTRO, 0, false);
            _trembleShortInstance.start();
            
            _trembleShortInstance.setVolume(1);
            _lampAnimator.SetBool("Trigger", true);


            _forceWalkCollider.enabled = true;

            // Each light fades to 0 after a random 0 to 0.3 s delay, so the lights go out of step,
            // and OutFlash makes the value flash as it falls instead of easing smoothly.
            foreach(Light2D light in _hotspotLights)
            {
                DOTween.To(()=>light.intensity, x=> light.intensity = x, 0, UnityEngine.Random.Range(1f,2f)).
                SetEase(Ease.OutFlash, 10, 0.3f).
                SetDelay(UnityEngine.Random.Range(0,0.3f));
            }

            foreach(SpriteRenderer sprite in _hotspotSprites)
            {
                originalHotspotColor.Add(sprite.color);
                sprite.DOColor(Color.clear, UnityEngine.Random.Range(1,2)).
                SetEase(Ease.OutFlash, 10, 0.3f).
                SetDelay(UnityEngine.Random.Range(0,0.3f));
            }
                
            foreach(SpriteRenderer sprite in _columnSprites)
            {
                originalColumnColor.Add(sprite.color);
                sprite.DOColor(Color.clear, UnityEngine.Random.Range(1,2)).
                SetEase(Ease.OutFlash, 6, 0.3f).
                SetDelay(UnityEngine.Random.Range(0,0.3f));
            }

            foreach(ParticleSystem psystem in _particleSystems)
            {
                psystem.Play();
            }
            // The weight jumps to full and tweens back to 0 over one second, matching the wait
            // that follows.
            Weight = 1;
            DOTween.To(()=>Weight, x=> Weight = x, 0, 1);

            yield return new WaitForSeconds(1);

            // Halves the gain on the impulse definition itself, so the second shock is weaker and
            // the halved value stays on the component afterwards.
            _impulseSource.m_ImpulseDefinition.m_AmplitudeGain /= 2;
            _impulseSource.GenerateImpulse();
            _trembleShortInstance.setVolume(0.5f);
            _trembleShortInstance.start();
            
            InputDeviceManager.Instance.DeviceFXManager.
            StartVibrationPulse(InputStatus.VibrationPulseType.HighGrossImpact,
            InputStatus.VibrationPriority.Cutscene,
            1f);

            // The second wave fades the same lights and sprites again, with shorter 0.5 to 1.5 s
            // durations.
            foreach(Light2D light in _hotspotLights)
            {
                DOTween.To(()=>light.intensity, x=> light.intensity = x, 0, UnityEngine.Random.Range(0.5f,1.5f)).
                SetEase(Ease.OutFlash, 10, 0.3f).
                SetDelay(UnityEngine.Random.Range(0,0.3f));
            }

            foreach(SpriteRenderer sprite in _hotspotSprites)
            {
                sprite.DOColor(Color.clear, UnityEngine.Random.Range(0.5f,1.5f)).
                SetEase(Ease.OutFlash, 10, 0.3f).
                SetDelay(UnityEngine.Random.Range(0,0.3f));
            }
                
            foreach(SpriteRenderer sprite in _columnSprites)
            {
                sprite.DOColor(Color.clear, UnityEngine.Random.Range(0.5f,1.5f)).
                SetEase(Ease.OutFlash, 6, 0.3f).
                SetDelay(UnityEngine.Random.Range(0,0.3f));
            }

            foreach(ParticleSystem psystem in _particleSystems)
            {
                psystem.Play();
            }
            Weight = 1;
            DOTween.To(()=>Weight, x=> Weight = x, 0, 1);

            yield return new WaitForSeconds(1);

            // Restore phase: lights tween back to intensity 1, not to a captured value, because
            // only sprite colors were recorded.
            foreach(Light2D light in _hotspotLights)
            {
                DOTween.To(()=>light.intensity, x=> light.intensity = x, 1, UnityEngine.Random.Range(0.5f,1.5f)).
                SetDelay(UnityEngine.Random.Range(0,0.3f));
            }

            // i advances in step with the foreach, so originalHotspotColor[i] is the color
            // captured from this same sprite.
            i = 0;
            foreach(SpriteRenderer sprite in _hotspotSprites)
            {
                sprite.DOColor(originalHotspotColor[i], UnityEngine.Random.Range(0.5f,1.5f)).
                SetDelay(UnityEngine.Random.Range(0,0.3f));
                i+=1;
            }

            i = 0;
            foreach(SpriteRenderer sprite in _columnSprites)
            {
                sprite.DOColor(originalColumnColor[i], UnityEngine.Random.Range(0.5f,1.5f)).
                SetDelay(UnityEngine.Random.Range(0,0.3f));
                i+=1;
            }

            // P_TO_OUTRO goes from the 0 set at the start to 1, and the force-walk collider is
            // released while the restore tweens are still running.
            _trembleMidInstance.setParameterByName(FMODEventsAndParameters.P_TO_OUTRO, 1, false);
            _forceWalkCollider.enabled = false;
            yield return null;
        }
    }
}
