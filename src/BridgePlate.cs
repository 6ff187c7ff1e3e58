/*
 * Drives a pressure plate's lights, particles and small downward movement from the characters
 * standing on or near it. ActivatePlate records the plate's resting position, fades in the bottom
 * light, flashes once and enables both colliders. DeactivatePlate fades the bottom light out,
 * disables the colliders, forgets tracked characters and puts the plate back. The trigger
 * callbacks keep a list of character colliders, and Update walks that list each frame while the
 * game is in the Play state. From that list it sets the neon alpha from the strongest request,
 * lowers or raises the plate, and starts or stops the particles; the left and right halos fade
 * independently through their own sequences.
 */
using System.Collections.Generic;
using DG.DeExtensions;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using DOTween = DG.Tweening.DOTween;

namespace SelveRa.EvbeLia 
{
    public class BridgePlate : MonoBehaviour
    {
        [SerializeField] [Range(0,1)] [Tooltip("The max alpha value of the bottom light.")]
        private float _bottomLightSwitchMaxValue = 1;
        [SerializeField] [Range(0,3)] [Tooltip("The time to turn on/off the bottom light.")]
        private float _bottomLightSwitchTime = .3f;
        [SerializeField] [Tooltip("The switch curve of bottom light.")]
        private AnimationCurve _bottomLightSwitchCurve = new AnimationCurve();
        [SerializeField] [Range(0,1)] [Tooltip("The max alpha value of the flash light.")]
        private float _flashLightMaxValue = 1;
        [SerializeField] [Range(0, 1)] [Tooltip("The time to turn on/off the flash light.")]
        private float _flashLightTime = .3f;
        [SerializeField] [Tooltip("The switch curve for the flash light.")]
        private AnimationCurve _flashLightCurve = new AnimationCurve();
        [SerializeField] [Range(0,1)] [Tooltip("The max alpha value of the left and right lights.")]
        private float _lRSwitchMaxValue = 1;
        [SerializeField] [Range(0, 3)] [Tooltip("The time to turn on/off the left/right halo lights.")]
        private float _lRHaloSwitchTime = .3f;
        [SerializeField] [Tooltip("The switch curve for the left/right halo lights.")]
        private AnimationCurve _lRSwitchCurve = new AnimationCurve();
        [SerializeField] [Range(0,1)] [Tooltip("The max alpha value of the pressure neon light.")]
        private float _pressureNeonMaxValue = 1;
        [SerializeField] [Tooltip("The mininum distance to any character to activate the pressure particles.")]
        private float _distanceForParticles = 2.5f;

        [Header("Bottom light")]
        [SerializeField] [Tooltip("The bottom light sprite renderer.")]
        private SpriteRenderer _bottomLight;
        [Header("Flash light")]
        [SerializeField] [Tooltip("The sprite renderer for the flash.")]
        private SpriteRenderer _flashLight;
        [Header("Left/Right lights")]
        [SerializeField] [Tooltip("The sprite renderer for the left halo.")]
        private SpriteRenderer _leftHalo;
        [SerializeField] [Tooltip("The sprite renderer for the right halo.")]
        private SpriteRenderer _rightHalo;
        [Header("Pressure lights")]
        [SerializeField] [Tooltip("The neon light sprite renderer.")]
        private SpriteRenderer _pressureNeon;
        [SerializeField] [Tooltip("The light 2D for the neon halo.")]
        private SpriteRenderer _pressureNeonHalo;
        
        [SerializeField] [Tooltip("The particles system on the plate when a character is near it.")]
        private ParticleSystem _pressureParticleSystem;
        
        [Header("Plate movement on pressure")]
        [SerializeField] [Range(0, 0.55f)] [Tooltip("How much the plate lowers when a character is on it.")]
        private float _plateMovement = 0.05f;
        
        [SerializeField] [Tooltip("The pressure collider of the plate.")]
        private Collider2D _pressureCollider;
        [SerializeField] [Tooltip("The ground collider of the plate.")]
        private Collider2D _groundCollider;
        
        /// <summary>
        /// Each light group owns one sequence so that a new fade can kill the one still running on
        /// the same renderers instead of both tweening the alpha at once.
        /// </summary>
        private Sequence _activationSequence;

        private Sequence _activationLeftSequence;

        private Sequence _activationRightSequence;

        /// <summary>
        /// True between ActivatePlate and DeactivatePlate; Update and DeactivatePlate rely on it to
        /// know that _originalPosition has been recorded.
        /// </summary>
        private bool _active;

        /// <summary>
        /// Per-frame scratch values written by Update: the intensity one character asks for, the
        /// highest of those in the pass, and that character's horizontal distance to the plate
        /// centre.
        /// </summary>
        private float _intensity;
        private float _maxIntensity;

        private float _distance;
        /// <summary>
        /// World position recorded by ActivatePlate; the pushed-down position is always derived
        /// from it, so the plate moves by at most _plateMovement.
        /// </summary>
        private Vector3 _originalPosition;

        /// <summary>
        /// Set during an Update pass once any character presses the plate, so characters checked
        /// later in the same pass do not lift it back up.
        /// </summary>
        private bool _pushed;

        /// <summary>
        /// Colliders of characters inside the trigger, one entry each; filled by OnTriggerEnter2D
        /// and emptied by OnTriggerExit2D and DeactivatePlate.
        /// </summary>
        private List<Collider2D> _characterOnPlate;
        private const float _OFFSET_JUMP = 0.06f; // Offset used to detect when a character is jumping on the plate

        #region Unity Events

        void Awake()
        {
            _characterOnPlate = new List<Collider2D>();
            _active = false;
        }

        void Update()
        {
            // Pressure light managment and effects.
            if(GameManager.Instance.GameState.CurrentState != GameStatus.GameStates.Play)
                return;
            if (_active && _characterOnPlate.Count > 0 )
            {
                // Reset each pass so the neon follows only this frame's strongest request;
                // starting at zero also means a negative intensity from a character beyond the
                // pressure collider's half width never raises it.
                _maxIntensity = 0;
                _pushed = false;
                foreach (Collider2D coll in _characterOnPlate)
                {
                    // Calculate the distance between the edge of the plate and the character
                    // If this distance is inferior to the size of the plate, we know that the character is on it.
                    _distance = Mathf.Abs(coll.transform.position.x - transform.position.x);
                    // A character counts as on top when its nearest side lies within the ground
                    // collider's half width. Example: ground width 2 (half 1), character width 0.5
                    // (half 0.25), distance 1.2 gives 1.2 - 0.25 = 0.95 < 1, so it is on top.
                    if (_distance - coll.bounds.size.x / 2 < _groundCollider.bounds.size.x / 2)
                    {
                        // Light max intesity when a character is on top
                        _intensity = _pressureNeonMaxValue;
                        // Get the feet position of the character and compare it to the plate to know if the character
                        // is pushing the plate to push it down
                        if (coll.transform.position.y + coll.offset.y - coll.bounds.size.y / 2 <
                            transform.position.y + _OFFSET_JUMP + _groundCollider.bounds.size.y / 2)
                        {
                            // The feet test compares the bottom of the character's collider,
                            // shifted by its offset, with the top of the ground collider plus
                            // _OFFSET_JUMP, so a character resting on the plate presses it while
                            // one in the air above does not. Moving only from the resting position
                            // keeps the plate from sinking further every frame.
                            if (transform.position == _originalPosition) 
                            {
                                transform.position = _originalPosition + Vector3.down * _plateMovement;
                            }
                            _pushed = true;
                        }
                        else
                        {
                            // Only lift the plate when no earlier character in this pass has
                            // pushed it.
                            if(transform.position != _originalPosition && !_pushed)
                            {
                                transform.position = _originalPosition;
                            }
                        }
                    }
                    else
                    {
                        // Calculate light intensity for each character near the plate depending of their distance
                        _intensity = _pressureNeonMaxValue -
                                     _pressureNeonMaxValue / (_pressureCollider.bounds.size.x / 2) * _distance;
                        
                        // reset plate position
                        if(transform.position != _originalPosition && !_pushed)
                        {
                            transform.position = _originalPosition;
                        }
                    }
                    

                    // Off the plate, intensity falls linearly from _pressureNeonMaxValue at the
                    // centre to zero at the pressure collider's edge: max 1, collider width 4
                    // (half 2) and distance 1.5 give 1 - 1/2 × 1.5 = 0.25. Keeping the largest
                    // value lets the nearest character decide the light.
                    if (_intensity > _maxIntensity)
                    {
                        _maxIntensity = _intensity;
                    }

                    // Each character in the list can start or stop the system, so the state left
                    // at the end of the pass is set by the last character checked.
                    if (_distance <= _distanceForParticles)
                    {
                        // Play is only called when stopped or paused, so a system that is already
                        // playing is not restarted every frame.
                        if (_pressureParticleSystem.isStopped || _pressureParticleSystem.isPaused)
                            _pressureParticleSystem.Play();
                    }
                    else
                    {
                        if (_distance > _distanceForParticles && _pressureParticleSystem.isPlaying)
                            _pressureParticleSystem.Stop();
                    }
                        
                }

                _pressureNeon.SetAlpha(_maxIntensity);
                _pressureNeonHalo.SetAlpha(_maxIntensity);
            }
            else
            {
                // Runs when the plate is inactive or nobody is in the trigger; the check skips the
                // calls once everything is already off.
                if (_pressureNeon.color.a != 0 || _pressureNeonHalo.color.a != 0 ||
                    _pressureParticleSystem.isPlaying || _pressureParticleSystem.isPaused)
                {
                    _pressureNeon.SetAlpha(0);
                    _pressureNeonHalo.SetAlpha(0);
                    _pressureParticleSystem.Stop();
                }
            }
        }
        #endregion

        #region API

        /// <summary>
        /// Calling it again kills the running fade and records the plate's current position as the
        /// new resting position.
        /// </summary>
        public void ActivatePlate()
        {
            if (_activationSequence != null)
                _activationSequence.Kill();

            _activationSequence = DOTween.Sequence();

            // Turn on bridge button's bottom light
            _activationSequence.Insert(0,_bottomLight.DOFade(_bottomLightSwitchMaxValue,_bottomLightSwitchTime)
                .SetEase(_bottomLightSwitchCurve));

            // Turn on flash light
            _activationSequence.Insert(0, _flashLight.DOFade(_flashLightMaxValue, _flashLightTime / 2)
                .SetEase(_flashLightCurve).SetLoops(2, LoopType.Yoyo));
            
            // The flash tween lasts half of _flashLightTime and yoyos twice, so it rises to
            // _flashLightMaxValue and falls back within the full _flashLightTime, starting at time
            // 0 together with the bottom light.
            _activationSequence.Play();
            
            // Get plate original position
            _originalPosition = transform.position;

            _pressureCollider.enabled = true;
            _groundCollider.enabled = true;
            _active = true;
        }

        /// <summary>
        /// Only the bottom light is faded here; the flash light and the halos are left as they are.
        /// </summary>
        public void DeactivatePlate()
        {
            if (_activationSequence != null)
                _activationSequence.Kill();

            _activationSequence = DOTween.Sequence();

            // Turn off bridge button's bottom light
            _activationSequence.Insert(0, _bottomLight.DOFade(0, _bottomLightSwitchTime)
                .SetEase(_bottomLightSwitchCurve));
            
            _activationSequence.Play();
            
            _pressureCollider.enabled = false;
            _groundCollider.enabled = false;

            // Clear the list of character on plate when deactivated
            if (_characterOnPlate != null)
                _characterOnPlate.Clear();
            
            // Reset plate position
            if (_active){
                // Only restored when the plate was active, since _originalPosition is only
                // recorded by ActivatePlate.
                transform.position = _originalPosition;
            }
            
            _active = false;
        }

        /// <summary>
        /// The four halo methods share one pattern: kill that side's running sequence, then fade
        /// its renderer to _lRSwitchMaxValue or to zero over _lRHaloSwitchTime using
        /// _lRSwitchCurve.
        /// </summary>
        public void ActivateLeftLight()
        {
            if (_activationLeftSequence != null)
                _activationLeftSequence.Kill();
            
            _activationLeftSequence = DOTween.Sequence();

            _activationLeftSequence.Insert(0, _leftHalo.DOFade(_lRSwitchMaxValue, _lRHaloSwitchTime)
                .SetEase(_lRSwitchCurve));
            _activationLeftSequence.Play();
        }

        public void DeactivateLeftLight()
        {
            if (_activationLeftSequence != null)
                _activationLeftSequence.Kill();
            
            _activationLeftSequence = DOTween.Sequence();

            _activationLeftSequence.Insert(0, _leftHalo.DOFade(0, _lRHaloSwitchTime)
                .SetEase(_lRSwitchCurve));
            _activationLeftSequence.Play();
        }

        public void ActivateRightLight()
        {
            if (_activationRightSequence != null)
                _activationRightSequence.Kill();
            
            _activationRightSequence = DOTween.Sequence();

            _activationRightSequence.Insert(0, _rightHalo.DOFade(_lRSwitchMaxValue, _lRHaloSwitchTime)
                .SetEase(_lRSwitchCurve));
            _activationRightSequence.Play();
        }

        public void DeactivateRightLight()
        {
            if (_activationRightSequence != null)
                _activationRightSequence.Kill();
            
            _activationRightSequence = DOTween.Sequence();

            _activationRightSequence.Insert(0, _rightHalo.DOFade(0, _lRHaloSwitchTime)
                .SetEase(_lRSwitchCurve));
            _activationRightSequence.Play();
        }

        #endregion

        #region Triggers

        /// <summary>
        /// Adds a collider to the list when a character is on the plate.
        /// </summary>
        void OnTriggerEnter2D(Collider2D collision)
        {
            // A character is a player, an IA or a controlled character.
            // Characters are identified by their layer.
            // Then, it is added to the list of character on the plate.
            if (collision.gameObject.layer == GameLayersAndTags.L_PLAYABLE_CHARACTER 
                || collision.gameObject.layer == GameLayersAndTags.L_CONTROLLED_CHARACTER
                || collision.gameObject.layer == GameLayersAndTags.L_AI_CHARACTER)
            {
                // Contains keeps one entry per collider, so a repeated enter does not make Update
                // count the character twice.
                if (!_characterOnPlate.Contains(collision))
                {
                    _characterOnPlate.Add(collision);
                }
            }

        }

        /// <summary>
        /// Removes a collider to the list when a character is off the plate.
        /// </summary>
        void OnTriggerExit2D(Collider2D collision)
        {
            // A character is a player, an IA or a controlled character.
            // Characters are identified by their layer.
            // Then, it is removed from the list of character on the plate.
            if (collision.gameObject.layer == GameLayersAndTags.L_PLAYABLE_CHARACTER 
                || collision.gameObject.layer == GameLayersAndTags.L_CONTROLLED_CHARACTER
                || collision.gameObject.layer == GameLayersAndTags.L_AI_CHARACTER)
            {
                // Removing a collider that is not in the list leaves the list unchanged.
                _characterOnPlate.Remove(collision);
            }
        }

        #endregion
    }
}
