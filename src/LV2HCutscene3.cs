/*
 * Runs a one-time tremor cutscene with a stumble when a Character on an activation-mask layer
 * first enters this trigger. OnTriggerEnter2D sets the traversed flag and, only if a Character is
 * found, creates the FMOD instances and starts TrembleCoroutine and StartStumbleAnimation side by
 * side. TrembleCoroutine fires two shocks one second apart. The second shock is stronger and
 * starts the column-falling animation, and afterwards sprites tween back to their captured colors.
 * StartStumbleAnimation waits for the character to be grounded and switches it to Script mode. It
 * then queues the stumble animations and shifts the character along X before returning it to
 * Normal mode.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Cinemachine;
using FMODUnity;
using DG.Tweening;
using UnityEngine.Rendering.PostProcessing;

namespace SelveRa.EvbeLia
{
    public class LV2HCutscene3 : MonoBehaviour
    {
        #region Public Variables

        #endregion

        #region Serialized Fields

        /// <summary>
        /// Its "Trigger" bool is set true at the second shock.
        /// </summary>
        [SerializeField]
        private Animator _columnFallingAnimator;

        [Header("Character variables")]
        [SerializeField]
        private LayerMask _activationMask;
        /// <summary>
        /// Disabled in Start, enabled for the length of TrembleCoroutine and disabled at its end.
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
        private List<SpriteRenderer> _lightSprites = new();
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

        float Weight { get { return _volume.weight; } set { _volume.weight = value; } }
  
        /// <summary>
        /// Set on the first matching entry and never cleared, so the sequence can start only once
        /// per component.
        /// </summary>
        private bool _traversed;

        private AnimationStructs.AnimationRequest _interactAnimationRequest = new AnimationStructs.AnimationRequest(
            CharacterStatus.CharacterAnimationStates.InteractWithSevenLever,
            true,
            0f,
            1f,
            0.2f,
            1,
            false,
            false
        );
        /// <summary>
        /// Horizontal distance in world units the character moves during the stumble; the running
        /// value applies if the character is Running once grounded, the walking value otherwise.
        /// </summary>
        [Header("Stumble")]
        [SerializeField]
        private float _stumbleMovementLenghtWalking = 5.8f;
        [SerializeField]
        private float _stumbleMovementLenghtRunning = 6f;
        /// <summary>
        /// Used both as the DOMoveX duration and as the wait before Normal mode is restored.
        /// </summary>
        [SerializeField]
        private float _stumbleAnimationDuration = 1f;

        /// <summary>
        /// This request and _emptyAnimationRequest are queued in that order onto the
        /// OVERRIDE_HIGH_1 track in StartStumbleAnimation.
        /// </summary>
        private AnimationStructs.AnimationRequest _stumbleToIdleAnimationRequest = new AnimationStructs.AnimationRequest(
            CharacterStatus.CharacterAnimationStates.StumbleToIdle,
            false,
            0f,
            1f,
            0.2f,
            1,
            false,
            false
        );
        private AnimationStructs.AnimationRequest _emptyAnimationRequest = new AnimationStructs.AnimationRequest(
            CharacterStatus.CharacterAnimationStates.Empty,
            false,
            0f,
            1f,
            0.2f,
            1,
            true,
            false
        );
        #endregion

        #region Unity Callbacks
        private void Start()
        {
            _forceWalkCollider.enabled = false;
        }


        private void OnTriggerEnter2D(Collider2D other)
        {
            // A non-matching layer leaves _traversed false, so a later matching entry can still
            // start the cutscene.
            if(!_traversed && (_activationMask & (1 << other.gameObject.layer)) != 0)
            {
                _traversed = true;

                // A matching object without a Character still consumes the one-time flag but
                // starts nothing, and no FMOD instances are created.
                if (other.TryGetComponent(out _character))
                {
                    _trembleShortInstance =
                    RuntimeManager.CreateInstance(_trembleShort);

                    _trembleMidInstance =
                    RuntimeManager.CreateInstance(_trembleMid);

                    // Both coroutines run at once; the stumble is not timed against the shocks.
                    StartCoroutine(TrembleCoroutine());
                    StartCoroutine(StartStumbleAnimation(_character));
                }
            }
        }
        #endregion

        private IEnumerator TrembleCoroutine()
        {
            // Captured by list position during the first fade so the restore loops can match each
            // sprite to its own color.
            List<Color> originalHotspotColor = new ();
            List<Color> originalColumnColor = new ();

            int i = 0;
            _impulseSource.GenerateImpulse();

            InputDeviceManager.Instance.DeviceFXManager.
            StartVibrationPulse(InputStatus.VibrationPulseType.HighGrossImpact,
            InputStatus.VibrationPriority.Cutscene,
            2);
            _trembleMidInstance.start();
            _trembleMidInstance.setParameterByName(FMODEventsAndParameters.P_TO_OUTRO, 0, false);
            _trembleShortInstance.start();
            
            _trembleShortInstance.setVolume(1);
            

            // The force-walk collider is on only while the shocks and fades play.
            _forceWalkCollider.enabled = true;

            foreach(SpriteRenderer sprite in _lightSprites)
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
            Weight = 1;
            DOTween.To(()=>Weight, x=> Weight = x, 0, 1);

            yield return new WaitForSeconds(1);

            // Raises the gain by 30% on the definition itself, so a gain of 1 becomes 1.3 and the
            // increase stays on the component afterwards.
            _impulseSource.m_ImpulseDefinition.m_AmplitudeGain *= 1.3f;
            _impulseSource.GenerateImpulse();
            
            InputDeviceManager.Instance.DeviceFXManager.
            StartVibrationPulse(InputStatus.VibrationPulseType.HighGrossImpact,
            InputStatus.VibrationPriority.Cutscene,
            3);

            _trembleShortInstance.start();
            // The second short tremble plays at 0.75 volume, set right after it starts.
            _trembleShortInstance.setVolume(0.75f);
            // The column-falling animation starts together with the second shock.
            _columnFallingAnimator.SetBool("Trigger", true);
            foreach(SpriteRenderer sprite in _lightSprites)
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

            // i advances in step with the foreach, so originalHotspotColor[i] belongs to the same
            // sprite it was captured from.
            i = 0;
            foreach(SpriteRenderer sprite in _lightSprites)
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
            // P_TO_OUTRO is set to 1 after being set to 0 at the start, and the force-walk
            // collider is released while the restore tweens run.
            _trembleMidInstance.setParameterByName(FMODEventsAndParameters.P_TO_OUTRO, 1, false);
            _forceWalkCollider.enabled = false;
            yield return null;
        }

        private IEnumerator StartStumbleAnimation(Character character)
        {
            // Polls once per frame until the character is neither Jumping nor Falling, so the
            // stumble starts on the ground and the Running check below sees the grounded state.
            while (character.CharacterActionState.CurrentState == 
            CharacterStatus.CharacterActionStates.Jumping 
            || character.CharacterActionState.CurrentState == 
            CharacterStatus.CharacterActionStates.Falling)
                yield return new WaitForEndOfFrame();

            // With the defaults, Running gives a shift of 6 and any other state gives 5.8.
            var shift = character.CharacterActionState.CurrentState ==
            CharacterStatus.CharacterActionStates.Running
            ? _stumbleMovementLenghtRunning
            : _stumbleMovementLenghtWalking;

            // NextCharacterMode is only a request, so it is sent again each frame until
            // CharacterMode reports Script; the flip, aim and animation calls below run only after
            // that.
            while (character.CharacterMode.CurrentState != CharacterStatus.CharacterModes.Script)
            {
                character.NextCharacterMode = CharacterStatus.CharacterModes.Script;
                yield return new WaitForEndOfFrame();
            }
            character.SetFlipScriptMode(1, true);
            character.SetAimPoint(0f, 0f, Vector2.zero);

            // Clearing first drops any requests already queued on this track, leaving only
            // stumble-to-idle followed by empty.
            character.NextAnimationDictionary[(int)AnimationConstants.Tracks.OVERRIDE_HIGH_1].Clear();
            character.NextAnimationDictionary[(int)AnimationConstants.Tracks.OVERRIDE_HIGH_1].Add(_stumbleToIdleAnimationRequest);
            character.NextAnimationDictionary[(int)AnimationConstants.Tracks.OVERRIDE_HIGH_1].Add(_emptyAnimationRequest);
            // Moves X relative to the current position: at x = 10 while running, the character
            // ends at 16 after _stumbleAnimationDuration.
            character.transform.DOMoveX(character.transform.position.x + shift, _stumbleAnimationDuration);
            yield return new WaitForSeconds(_stumbleAnimationDuration);

            // The character is handed back to Normal mode only after the move has had its full
            // duration.
            character.NextCharacterMode = CharacterStatus.CharacterModes.Normal;

            yield return null;
        } 
    }
}
