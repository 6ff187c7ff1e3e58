/*
 * Animates a moving platform as it switches on and off. Switching on fades the node lights to
 * full. When the first light's fade ends, the node rises to _nodeHeight, and its particles, the
 * sparks and a delayed shield-light tween start. Switching off stops the particles, shrinks the
 * shield and fades the lights, and then lowers the node to the height stored in Start when the
 * first fade ends. Both public methods take an instantly flag that sets end values directly, and
 * each begins by killing the tweens tagged with the game object, so a new request interrupts an
 * unfinished one.
 */
using DG.DeExtensions;
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Experimental.Rendering.Universal;

namespace SelveRa.EvbeLia
{
    /// <summary>
    /// Drives the platform node, its lights, particles and the two shield lights; the node light and
    /// node movement tweens carry the game object as id, so DOTween.Kill(gameObject) stops them.
    /// </summary>
    [RequireComponent(typeof(MovingPlatformSoundEffects))]
    public class MovingPlatformVisualEffects : MonoBehaviour
    {
        [Header("Platform node")]
        [SerializeField, Tooltip("The platform node game object.")] Transform _nodeTransform = default;
        [SerializeField, Tooltip("The height of the platform node when the moving platform is active.")] float _nodeHeight = 5;
        [SerializeField, Tooltip("The movement time for the node to go up and down.")] float _nodeMovementTime = 2;
        [SerializeField, Tooltip("The curve of the node movement.")] AnimationCurve _nodeMovementCurve = new AnimationCurve();
        [SerializeField, Tooltip("The particle system of the levitation effect under the node.")] ParticleSystem _levitationParticle = default;

        [Header("Platform node components")]
        [SerializeField, Tooltip("All the particle systems that will be activated when the node reaches the top positon.")] 
        List<ParticleSystem> _nodeParticleSystems = new List<ParticleSystem>();
        [SerializeField, Tooltip("All the lights that will be activated when the platform is active.")] List<Light2D> _nodeLights 
            = new List<Light2D>();
        [SerializeField, Tooltip("The time to switch on/off the lights.")] float _nodeEffectsSwitchTime = 0.5f;
        [SerializeField, Tooltip("The curve of the switch on/off of the node lights.")] AnimationCurve _nodeEffectsSwitchCurve 
            = new AnimationCurve();

        [Header("Shield")]
        [SerializeField, Tooltip("The left shield light.")] Light2D _shieldLightL = default;
        [SerializeField, Tooltip("The right shield light.")] Light2D _shieldLightR = default;
        [SerializeField, Tooltip("The final scale from the platform of the shield light when the platform is active.")] float _maxShieldLightScale = 3.3f;
        [SerializeField, Tooltip("The final height from the platform of the shield light when the platform is active.")] float _maxShieldLightHeight = 1;
        [SerializeField, Tooltip("The curve of the switch on light shield (inlcludes the effect on intensity, y scale and " + 
            "local position).")] AnimationCurve _switchOnLightShieldCurve = new AnimationCurve();
        [SerializeField, Tooltip("The time to switch on the light shield.")] float _switchOnLightShieldTime = 2;
        [SerializeField, Tooltip("The delay from when the node reaches the top and when the light shield is activated.")] 
        float _shieldLightDelay = 1.5f;

        [Space]
        [SerializeField, Tooltip("The object of the sparks.")] GameObject _sparksObject = default;

        /// <summary>
        /// Local y of the node before any movement, read in Start. MoveNodeDown returns the node to
        /// this height.
        /// </summary>
        private float _initialNodeHeight = 0;

        /// <summary>
        /// Pending delayed shield switch-on, kept so SwitchOffNode can cancel it before it starts
        /// tweening.
        /// </summary>
        private Coroutine _switchOnShieldLightCoroutine = null;


        private void Start()
        {
            if(_nodeTransform != null)
            {
                _initialNodeHeight = _nodeTransform.localPosition.y;
            }
        }


        public void SwitchOnNode(bool instantly = false)
        {
            bool first = false;

            // Without a node nothing changes, including the lights and particles.
            if (_nodeTransform == null)
            {
                return;
            }

            // Stops light fades and node movement still running from an earlier call. The shield
            // tweens carry no id and are not matched here.
            DOTween.Kill(gameObject);
            // Sets the shield lights' local y, and z, to 0, which is where the shield rise starts.
            _shieldLightL.transform.localPosition = new Vector3(_shieldLightL.transform.localPosition.x, 0, 0);
            _shieldLightR.transform.localPosition = new Vector3(_shieldLightR.transform.localPosition.x, 0, 0);
            _levitationParticle.Play();

            // The node movement hangs off this loop, so with an empty _nodeLights list the node
            // never rises and neither the particles nor the shield start.
            foreach (Light2D light in _nodeLights)
            {
                if (instantly)
                {
                    light.intensity = 1;
                    // Runs once per light, and each instant move sets the same end values.
                    MoveNodeUp(true);
                }

                else
                {
                    if (!first)
                    {
                        // Only the first light's fade carries the OnComplete. All fades share one
                        // duration, so the node starts rising as the lights reach full, after 0.5
                        // s with the defaults.
                        DOTween.To(() => light.intensity, x => light.intensity = x, 1, _nodeEffectsSwitchTime).SetId(gameObject).SetEase(_nodeEffectsSwitchCurve).
                            OnComplete(() => MoveNodeUp());
                        first = true;
                    }

                    else
                    {
                        DOTween.To(() => light.intensity, x => light.intensity = x, 1, _nodeEffectsSwitchTime).SetId(gameObject).SetEase(_nodeEffectsSwitchCurve);
                    }
                }
            }
        }

        public void SwitchOffNode(bool instantly)
        {
            bool first = false;

            if (_nodeTransform == null)
            {
                return;
            }

            // Cancels a shield switch-on still waiting out its delay, so it cannot raise the
            // shield after the switch-off.
            if(_switchOnShieldLightCoroutine != null)
            {
                StopCoroutine(_switchOnShieldLightCoroutine);
            }

            if(_sparksObject != null)
            {
                _sparksObject.SetActive(false);
            }

            DOTween.Kill(gameObject);
            SwitchOffParticles();
            // The shield starts shrinking at once, in parallel with the light fade.
            SwitchOffShieldLight(instantly);

            foreach (Light2D light in _nodeLights)
            {
                if (instantly)
                {
                    light.intensity = 0;
                    MoveNodeDown(true);
                }

                else
                {
                    if (!first)
                    {
                        // As in SwitchOnNode, the end of the first light's fade lowers the node.
                        // With an empty list the node stays where it is.
                        DOTween.To(() => light.intensity, x => light.intensity = x, 0, _nodeEffectsSwitchTime).SetId(gameObject).SetEase(_nodeEffectsSwitchCurve).
                            OnComplete(() => MoveNodeDown());
                        first = true;
                    }

                    else
                    {
                        DOTween.To(() => light.intensity, x => light.intensity = x, 0, _nodeEffectsSwitchTime).SetId(gameObject).SetEase(_nodeEffectsSwitchCurve);
                    }
                }
            }
        }


        private void MoveNodeUp(bool instantly = false)
        {
            if (!instantly)
            {
                // The particles and the shield coroutine below start right away, not when the rise
                // ends.
                _nodeTransform.DOLocalMoveY(_nodeHeight, _nodeMovementTime).SetId(gameObject).SetEase(_nodeMovementCurve);
            }
            
            else
            {
                // SetY returns a copy of the vector with only y changed.
                _nodeTransform.localPosition = _nodeTransform.localPosition.SetY(_nodeHeight);
            }

            SwitchOnParticles(instantly);
        }

        private void MoveNodeDown(bool instantly = false)
        {
            if (!instantly)
            {
                _nodeTransform.DOLocalMoveY(_initialNodeHeight, _nodeMovementTime).SetId(gameObject).SetEase(_nodeMovementCurve);
            }

            else
            {
                _nodeTransform.localPosition = _nodeTransform.localPosition.SetY(_initialNodeHeight);
            }
        }

        private void SwitchOnParticles(bool instantly = false)
        {
            foreach (ParticleSystem system in _nodeParticleSystems)
            {
                system.Play();
            }

            // With default values, a non-instant switch-on runs like this: lights fade from 0 to
            // 0.5 s, the node rises from 0.5 to 2.5 s, and the shield waits 1.5 s and then grows
            // from 2.0 to 4.0 s.
            if(!instantly)
            {
                _switchOnShieldLightCoroutine = StartCoroutine(SwitchOnShieldLight());
            }

            else
            {
                _shieldLightL.transform.localScale = _shieldLightL.transform.localScale.SetY(_maxShieldLightScale);
                _shieldLightR.transform.localScale = _shieldLightR.transform.localScale.SetY(_maxShieldLightScale);
                _shieldLightL.transform.localPosition = _shieldLightL.transform.localPosition.SetY(_maxShieldLightHeight);
                _shieldLightR.transform.localPosition = _shieldLightR.transform.localPosition.SetY(_maxShieldLightHeight);
                _shieldLightL.intensity = 1;
                _shieldLightR.intensity = 1;
            }

            // The sparks are shown whenever the particles start, whether instant or not.
            if(_sparksObject != null)
            {
                _sparksObject.SetActive(true);
            }
        }

        private void SwitchOffParticles()
        {
            foreach (ParticleSystem system in _nodeParticleSystems)
            {
                system.Stop();
            }
        }

        /// <summary>
        /// Scale and height reach their targets over _switchOnLightShieldTime, while intensity
        /// reaches 1 in 80 percent of that time, 1.6 s of 2 s. All use the same curve and set no
        /// tween id.
        /// </summary>
        private IEnumerator SwitchOnShieldLight()
        {
            yield return new WaitForSeconds(_shieldLightDelay);
            _shieldLightL.transform.DOScaleY(_maxShieldLightScale, _switchOnLightShieldTime).SetEase(_switchOnLightShieldCurve);
            _shieldLightR.transform.DOScaleY(_maxShieldLightScale, _switchOnLightShieldTime).SetEase(_switchOnLightShieldCurve);
            _shieldLightL.transform.DOLocalMoveY(_maxShieldLightHeight, _switchOnLightShieldTime).SetEase(_switchOnLightShieldCurve);
            _shieldLightR.transform.DOLocalMoveY(_maxShieldLightHeight, _switchOnLightShieldTime).SetEase(_switchOnLightShieldCurve);
            DOTween.To(() => _shieldLightL.intensity, x => _shieldLightL.intensity = x, 1, _switchOnLightShieldTime * 0.8f).
                SetEase(_switchOnLightShieldCurve);
            DOTween.To(() => _shieldLightR.intensity, x => _shieldLightR.intensity = x, 1, _switchOnLightShieldTime * 0.8f).
                SetEase(_switchOnLightShieldCurve);
        }
        /// <summary>
        /// Uses the switch-on duration for the way down too. The tweened path sets no ease, so
        /// DOTween's default applies, and the instant path zeroes scale y, local y and intensity
        /// directly.
        /// </summary>
        private void SwitchOffShieldLight(bool instantly = false)
        {
            if (!instantly)
            {
                _shieldLightL.transform.DOScaleY(0, _switchOnLightShieldTime);
                _shieldLightR.transform.DOScaleY(0, _switchOnLightShieldTime);
                _shieldLightL.transform.DOLocalMoveY(0, _switchOnLightShieldTime);
                _shieldLightR.transform.DOLocalMoveY(0, _switchOnLightShieldTime);
                DOTween.To(() => _shieldLightL.intensity, x => _shieldLightL.intensity = x, 0, _switchOnLightShieldTime * 0.8f);
                DOTween.To(() => _shieldLightR.intensity, x => _shieldLightR.intensity = x, 0, _switchOnLightShieldTime * 0.8f);
            }
                
            else
            {
                _shieldLightL.transform.localScale = _shieldLightL.transform.localScale.SetY(0);
                _shieldLightR.transform.localScale = _shieldLightR.transform.localScale.SetY(0);
                _shieldLightL.transform.localPosition = _shieldLightL.transform.localPosition.SetY(0);
                _shieldLightR.transform.localPosition = _shieldLightR.transform.localPosition.SetY(0);
                _shieldLightL.intensity = 0;
                _shieldLightR.intensity = 0;
            }
        }
    }
}
