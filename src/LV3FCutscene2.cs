/*
 * Runs a one-time scripted scene when the playable character enters this object's 2D trigger. A
 * single coroutine drives the scene in a fixed order. It locks the character into script mode and
 * flashes the flares with a screen ripple while the human raises its hands. It then drops a
 * falling light onto the human and dissolves the human with particles and force fields. Finally it
 * plays the character's waking animation and hands control back. DOTween sequences time the
 * effects, and each step is yielded on before the next begins. Values captured in Start (pivot
 * scale and two positions) are the baselines that later tweens and Reset use.
 */
using UnityEngine;
using Spine.Unity;
using System.Collections;
using DG.Tweening;
using UnityEngine.Experimental.Rendering.Universal;
using System.Collections.Generic;
using UnityEngine.Rendering.PostProcessing;

namespace SelveRa.EvbeLia
{
    /// <summary>
    /// OnTriggerEnter2D below needs a 2D collider on this object to fire.
    /// </summary>
    [RequireComponent(typeof(Collider2D))]
    public class LV3FCutscene2 : MonoBehaviour
    {
        #region Inspector Fields

        /// <summary>
        /// Enabled for only one frame near the end of PlayCutscene, around the character's return
        /// to Normal mode.
        /// </summary>
        [SerializeField] private Collider2D _saveCollider;
        /// <summary>
        /// Seconds to wait after the dissolve and the ripple shut-off before the character starts
        /// waking.
        /// </summary>
        [SerializeField] private float _delayStartWakingAnimation;

        [Space]

        [SerializeField] private float _delayFlare = 2f;
        /// <summary>
        /// Scaled from its Start scale up to Vector3.one and back during the flare flash; its
        /// screen position also sets the ripple centre.
        /// </summary>
        [SerializeField] private Transform _flaresPivot;
        /// <summary>
        /// Every light here is tweened from its current intensity to _flaresMaxValue and then back
        /// to 0.
        /// </summary>
        [SerializeField] private List<Light2D> _flares = new List<Light2D>();
        [SerializeField] private float _flaresMaxValue = 1f;
        /// <summary>
        /// Hold at peak between the end of the fade-in and the start of the fade-out; with the
        /// defaults the fade-out begins at 0.3 + 0.1 = 0.4 s.
        /// </summary>
        [SerializeField] private float _flaresTime = 0.1f;
        [SerializeField] private float _flaresFadeInTime = 0.3f;
        /// <summary>
        /// Also the duration of the ripple shut-off tween; the pivot scales back over
        /// _flaresFadeInTime instead.
        /// </summary>
        [SerializeField] private float _flaresFadeOutTime = 0.3f;

        [Space]
        [SerializeField] private ParticleSystem _startParticles;
        [SerializeField] private ParticleSystem _swarmParticles;

        [Space]
        [SerializeField] private PostProcessVolume _ppRippleVolume;
        /// <summary>
        /// Peak ripple Amount reached at the end of the flare fade-in.
        /// </summary>
        [SerializeField] private float _ppRippleAmount = 5f;

        [Space]
        [SerializeField] private Transform _lightDrop;
        /// <summary>
        /// Only the y coordinate is compared; the light drop falls until it is no longer above this
        /// transform.
        /// </summary>
        [SerializeField] private Transform _lightDropEndPosition;
        [SerializeField] private SpriteRenderer _lightDropFlare;
        /// <summary>
        /// Split into a fade up and a yoyo back, so 0.3 gives 0.15 s each way.
        /// </summary>
        [SerializeField] private float _lightDropFlareFlashTime = 0.3f;
        /// <summary>
        /// Recorded in Start and restored by Reset.
        /// </summary>
        Vector3 _lightDropInitialPosition;
        Tween _lightDropFlareTween;

        [Space]
        [SerializeField] private ParticleSystem _externalExplosion;
        /// <summary>
        /// These three force fields are set to zero by Reset. The dissolve tweens start from
        /// whatever constant value each one holds at that moment.
        /// </summary>
        [SerializeField] private ParticleSystemForceField _externalEsplosionSphereForceFieldL;
        [SerializeField] private ParticleSystemForceField _externalEsplosionSphereForceFieldR;
        [SerializeField] private ParticleSystemForceField _externalEsplosionCylinderForceField;
        /// <summary>
        /// The left sphere gets +X and the right gets -X, so the two push in mirrored directions.
        /// </summary>
        [SerializeField] private float _externalExplosionForceFieldSphereDirectionX = 7f;
        [SerializeField] private float _externalExplosionForceFieldCylinderDirectionY = 7f;
        /// <summary>
        /// Becomes the cylinder field's gravity value, not its direction.
        /// </summary>
        [SerializeField] private float _externalExplosionForceFieldCylinderStrenght = 0.1f;
        /// <summary>
        /// Added on top of _dissolveForceFieldEffectDelay; with the defaults the force fields start
        /// changing 2 + 0.2 = 2.2 s into the dissolve sequence.
        /// </summary>
        [SerializeField] private float _externalExplosionForceFieldChangeValuesDelay = 0.2f;
        [SerializeField] private float _externalExplosionForceFieldChangeValuesTime = 1f;

        [Space]
        [SerializeField] private Light2D _dissolveLight;
        [SerializeField] private float _dissolveLightValue = 1f;
        /// <summary>
        /// The light goes up over half this time and back over the other half, and the human is
        /// hidden at the midpoint (0.1 s with the default).
        /// </summary>
        [SerializeField] private float _dissolveLightTime = 0.2f;
        /// <summary>
        /// Also the moment the dissolve particles begin to rise.
        /// </summary>
        [SerializeField] private float _dissolveForceFieldEffectDelay = 2f;
        [Space]
        [SerializeField] private ParticleSystem _dissolveParticles;
        /// <summary>
        /// Added to the y recorded in Start, so the target height does not depend on where the
        /// particles are now.
        /// </summary>
        [SerializeField] private float _dissolveParticlesYMovement = 5f;
        [SerializeField] private float _dissolveParticlesMovementDuration = 3f;
        [SerializeField] private AnimationCurve _dissolveParticlesMovementCurve = new AnimationCurve();

        [Space]
        [SerializeField] private SkeletonAnimation _human;
        /// <summary>
        /// These are Spine animation names, looked up in the human's skeleton data. PlayCutscene
        /// reads the duration of the raise-hands animation, so that name must exist in the
        /// skeleton.
        /// </summary>
        [SerializeField, HideInInspector] private string _raiseHandsForLightAnimation = "";
        [SerializeField, HideInInspector] private string _raiseHandsForLightIdleAnimation = "";

        [Space]
        [FMODUnity.EventRef] public string _lightdropApperanceSound = "";
        [FMODUnity.EventRef] public string _humanLightdroppingSound = "";
        [FMODUnity.EventRef] public string _humanAltarSound = "";

        #endregion

        #region Unity Callbacks

        void Start()
        {
            // Captured before any tween runs so that later code can restore these baselines.
            _flaresPivotInitialScale = _flaresPivot.localScale;
            _lightDropInitialPosition = _lightDrop.transform.position;

            _dissolveParticlesInitialPosition = _dissolveParticles.transform.position;
        }

        /// <summary>
        /// Unity calls a method named Reset from the editor; nothing in this class calls it. It
        /// puts the light drop, the human and the three force fields back to their starting values.
        /// </summary>
        private void Reset()
        {
            _lightDrop.transform.position = _lightDropInitialPosition;
            _human.gameObject.SetActive(true);
            _externalEsplosionSphereForceFieldL.directionX = new ParticleSystem.MinMaxCurve(0f);
            _externalEsplosionSphereForceFieldR.directionX = new ParticleSystem.MinMaxCurve(0f);
            _externalEsplosionCylinderForceField.directionY = new ParticleSystem.MinMaxCurve(0f);
            _externalEsplosionCylinderForceField.gravity = new ParticleSystem.MinMaxCurve(0f);
        }

        private void OnTriggerEnter2D(Collider2D collision)
        {
            // Checking the coroutine for null stops a second entry from restarting the scene. The
            // field is never cleared, so the scene plays at most once per component.
            if (collision.gameObject.layer == GameLayersAndTags.L_PLAYABLE_CHARACTER && _cutsceneCoroutine == null)
            {
                _seven = collision.gameObject.GetComponent<Character>();
                _cutsceneCoroutine = StartCoroutine(PlayCutscene());
            }
        }

        #endregion

        #region Coroutines

        private IEnumerator PlayCutscene()
        {
            // Keeps asking for Script mode until the character reports it, then turns it to face
            // -1 and waits for its Idle animation to start.
            yield return ChangeSevenMode(CharacterStatus.CharacterModes.Script);
            _seven.SetFlipScriptMode(-1, true);
            yield return SetAndWaitAnimationStart(_seven, _idleAnimationRequest, AnimationConstants.Tracks.BASE, CharacterStatus.CharacterAnimationStates.Idle);
            yield return new WaitForSeconds(_delayFlare);

            _human.AnimationName = _raiseHandsForLightAnimation;

            float timeStartRisingHand = Time.time;
            // The threshold is 95% of the raise-hands animation length; a 2 s clip gives 1.9 s. It
            // is measured from timeStartRisingHand, so time spent on the flare sequence counts
            // toward it.
            float timeRisingHandAnimation = _human.SkeletonDataAsset.GetSkeletonData(true).FindAnimation(_raiseHandsForLightAnimation).Duration * 0.95f;

            _flaresSequence = DOTween.Sequence();
            _ppRippleVolume.weight = 1f;
            // WorldToViewportPoint gives 0..1 screen coordinates, which centre the ripple on the
            // flare pivot.
            if (_ppRippleVolume.profile.TryGetSettings<RippleEffect>(out _ppRippleEffect))
            {
                _ppRippleEffect.CenterX.value = CameraManager.Instance.CameraMain.WorldToViewportPoint(_flaresPivot.position).x;
                _ppRippleEffect.CenterY.value = CameraManager.Instance.CameraMain.WorldToViewportPoint(_flaresPivot.position).y;
            }
            // Each pass inserts the ripple, scale and callback tweens again at the same times.
            // With several flares these overlap rather than chain.
            for (int i = 0; i < _flares.Count; i++)
            {
                // Each lambda needs its own copy of the index; capturing i would leave every
                // closure reading _flares.Count after the loop ends.
                int j = i;
                // The getter returns 0, so the ripple always ramps from 0 up to _ppRippleAmount,
                // whatever its previous value.
                _flaresSequence.Insert(0, DOTween.To(() => { return 0; }, (x) => { _ppRippleEffect.Amount.value = x; }, _ppRippleAmount, _flaresFadeInTime));
                _flaresSequence.Insert(0, _flaresPivot.DOScale(Vector3.one, _flaresFadeInTime));
                _flaresSequence.Insert(0, DOTween.To(() => { return _flares[j].intensity; }, (x) => _flares[j].intensity = x, _flaresMaxValue, _flaresFadeInTime));
                _flaresSequence.Insert(_flaresFadeInTime + _flaresTime, DOTween.To(() => { return _flares[j].intensity; }, (x) => _flares[j].intensity = x, 0, _flaresFadeOutTime));
                _flaresSequence.Insert(_flaresFadeInTime + _flaresTime, _flaresPivot.DOScale(_flaresPivotInitialScale, _flaresFadeInTime));
                // Both start and end are 0, so this holds the ripple at 0 from the fade-out start
                // rather than easing it down.
                _flaresSequence.Insert(_flaresFadeInTime + _flaresTime, DOTween.To(() => { return 0; }, (x) => { _ppRippleEffect.Amount.value = x; }, 0, _flaresFadeOutTime));
                // The swarm particles start and the light drop appears at the moment the flares
                // begin fading out.
                _flaresSequence.InsertCallback(_flaresFadeInTime + _flaresTime, _swarmParticles.Play);
                _flaresSequence.InsertCallback(_flaresFadeInTime + _flaresTime, () => { _lightDrop.gameObject.SetActive(true); });
            }
            _flaresSequence.Play();
            _startParticles.Play();
            // This vibration keeps running through the drop and the dissolve; ResetVibration after
            // the waking delay is the call here that stops it.
            InputDeviceManager.Instance.DeviceFXManager.StartVibrationWave(InputStatus.VibrationWaveType.ConstantLow, InputStatus.VibrationPriority.Cutscene, -1);
            FMODUnity.RuntimeManager.PlayOneShot(this._lightdropApperanceSound, transform.position);
            yield return _flaresSequence.WaitForCompletion();
            
            // Waits out whatever remains of the raise-hands animation; if the flares took longer,
            // the loop is skipped.
            while(Time.time - timeStartRisingHand < timeRisingHandAnimation)
            {
                yield return _waitForEndOfFrame;
            }
            _human.AnimationName = _raiseHandsForLightIdleAnimation;
            yield return PlayLightDrop();

            InputDeviceManager.Instance.DeviceFXManager.StartVibrationPulse(InputStatus.VibrationPulseType.HighGrossImpact, InputStatus.VibrationPriority.Cutscene);
            FMODUnity.RuntimeManager.PlayOneShot(this._humanLightdroppingSound, transform.position);
            yield return PlayDissolveEffects();

            _ppRippleVolume.weight = 0f;
            yield return new WaitForSeconds(_delayStartWakingAnimation);
            
            InputDeviceManager.Instance.DeviceFXManager.ResetVibration();
            _seven.SetFlipScriptMode(1, true);
            // The character turns to face 1, and the waking animation plays on the override track
            // until it finishes.
            yield return SetAndWaitAnimationEnd(_seven, _wakingFromFaintingAnimationRequest, AnimationConstants.Tracks.OVERRIDE_MID_1, CharacterStatus.CharacterAnimationStates.WakingFromFainting);
            
            // The save collider is on for the mode change and switched off again at the next end
            // of frame.
            _saveCollider.enabled = true;
            yield return ChangeSevenMode(CharacterStatus.CharacterModes.Normal);

            yield return _waitForEndOfFrame;
            _saveCollider.enabled = false;

            UIEvents.CutsceneEnd.Trigger();
            InputDeviceManager.Instance.ShowCursorAfterCutscene();
            yield return null;
        }

        private IEnumerator ChangeSevenMode(CharacterStatus.CharacterModes mode)
        {
            // Requests the mode again every frame until CurrentState matches, with no timeout.
            while (!(_seven.CharacterMode.CurrentState == mode))
            {
                _seven.NextCharacterMode = mode;
                yield return _waitForEndOfFrame;
            }
            yield return null;
        }

        private IEnumerator SetAndWaitAnimationStart(Character character, AnimationStructs.AnimationRequest animationRequest, AnimationConstants.Tracks track, CharacterStatus.CharacterAnimationStates animationState)
        {
            // Clearing first leaves this request as the only one queued on the track.
            character.NextAnimationDictionary[(int)track].Clear();
            character.NextAnimationDictionary[(int)track].Add(animationRequest);

            // Waits until the track exists in the state dictionary and reports the requested
            // state.
            while (!character.CurrentAnimationStateDictionary.ContainsKey((int)track) || character.CurrentAnimationStateDictionary[(int)track] != animationState)
            { 
                yield return _waitForEndOfFrame; 
            }

            yield return null;
        }
        private IEnumerator SetAndWaitAnimationEnd(Character character, AnimationStructs.AnimationRequest animationRequest, AnimationConstants.Tracks track, CharacterStatus.CharacterAnimationStates animationState)
        {
            float timer = 0f;

            character.NextAnimationDictionary[(int)track].Clear();
            character.NextAnimationDictionary[(int)track].Add(animationRequest);

            while (!character.CurrentAnimationStateDictionary.ContainsKey((int)track) || character.CurrentAnimationStateDictionary[(int)track] != animationState)
            { yield return _waitForEndOfFrame; }

            // Ends when the state changes, the track disappears, or the accumulated deltaTime
            // reaches the clip's duration.
            while (character.CurrentAnimationDictionary.ContainsKey((int)track) && character.CurrentAnimationStateDictionary.ContainsKey((int)track) && character.CurrentAnimationStateDictionary[(int)track].Equals(animationState) && timer < character.CurrentAnimationDictionary[(int)track].Animation.Duration)
            {
                timer += Time.deltaTime;
                yield return _waitForEndOfFrame;
            }

            // Queues the Empty request to clear the track, then waits one more second before
            // returning.
            character.NextAnimationDictionary[(int)track].Clear();
            character.NextAnimationDictionary[(int)track].Add(_emptyAnimationRequest);
            yield return new WaitForSeconds(1);

            yield return null;
        }

        private IEnumerator PlayLightDrop()
        {
            float _velocity = 0f;
            // The first flash starts before the fall begins.
            _lightDropFlareTween = _lightDropFlare.DOFade(1f, _lightDropFlareFlashTime / 2).SetLoops(2, LoopType.Yoyo);

            while (_lightDrop.transform.position.y > _lightDropEndPosition.position.y)
            {
                // The light drop accelerates at 9.81 units/s². After 1 s its speed is 9.81 and it
                // has fallen about 4.9 units, since velocity is updated before position each
                // frame.
                _velocity += 9.81f * Time.deltaTime;
                _lightDrop.transform.position += Vector3.down * _velocity * Time.deltaTime;
                // Starts a new flash whenever the last one has finished, so the flare keeps
                // pulsing for the whole fall.
                if (_lightDropFlareTween == null || !_lightDropFlareTween.IsPlaying())
                    _lightDropFlareTween = _lightDropFlare.DOFade(1f, _lightDropFlareFlashTime / 2).SetLoops(2, LoopType.Yoyo);
                yield return _waitForEndOfFrame;
            }
            // The light drop is hidden where it stops, without being snapped to the end position.
            _lightDrop.gameObject.SetActive(false);
            yield return null;
        }

        private IEnumerator PlayDissolveEffects()
        {
            _dissolveParticles.Play();
            _externalExplosion.Play();

            _dissolveSequence = DOTween.Sequence();
            _dissolveSequence.Insert(0, DOTween.To(() => { return _dissolveLight.intensity; },
                    (x) => { _dissolveLight.intensity = x; }, _dissolveLightValue, _dissolveLightTime / 2).SetLoops(2, LoopType.Yoyo));
            // Moves to an absolute target y taken from the Start position, easing along the
            // configured curve.
            _dissolveSequence.Insert(_dissolveForceFieldEffectDelay, _dissolveParticles.transform.DOMoveY(_dissolveParticlesInitialPosition.y + _dissolveParticlesYMovement, _dissolveParticlesMovementDuration, false).SetEase(_dissolveParticlesMovementCurve));
            _dissolveSequence.Insert(_dissolveForceFieldEffectDelay + _externalExplosionForceFieldChangeValuesDelay, DOTween.To(() => { return _externalEsplosionSphereForceFieldL.directionX.constant; },
                    (x) => { _externalEsplosionSphereForceFieldL.directionX = new ParticleSystem.MinMaxCurve(x); }, _externalExplosionForceFieldSphereDirectionX, _externalExplosionForceFieldChangeValuesTime));
            _dissolveSequence.Insert(_dissolveForceFieldEffectDelay + _externalExplosionForceFieldChangeValuesDelay, DOTween.To(() => { return _externalEsplosionSphereForceFieldR.directionX.constant; },
                    (x) => { _externalEsplosionSphereForceFieldR.directionX = new ParticleSystem.MinMaxCurve(x); }, -_externalExplosionForceFieldSphereDirectionX, _externalExplosionForceFieldChangeValuesTime));
            _dissolveSequence.Insert(_dissolveForceFieldEffectDelay + _externalExplosionForceFieldChangeValuesDelay, DOTween.To(() => { return _externalEsplosionCylinderForceField.directionY.constant; },
                    (x) => { _externalEsplosionCylinderForceField.directionY = new ParticleSystem.MinMaxCurve(x); }, _externalExplosionForceFieldCylinderDirectionY, _externalExplosionForceFieldChangeValuesTime));
            _dissolveSequence.Insert(_dissolveForceFieldEffectDelay + _externalExplosionForceFieldChangeValuesDelay, DOTween.To(() => { return _externalEsplosionCylinderForceField.gravity.constant; },
                    (x) => { _externalEsplosionCylinderForceField.gravity = new ParticleSystem.MinMaxCurve(x); }, _externalExplosionForceFieldCylinderStrenght, _externalExplosionForceFieldChangeValuesTime));
            // Fires at the peak of the light flash, so the human vanishes at full brightness.
            _dissolveSequence.InsertCallback(_dissolveLightTime / 2f, () => { _human.gameObject.SetActive(false); });

            _dissolveSequence.Play();
            yield return _dissolveSequence.WaitForCompletion();

            yield return null;
        }

        #endregion

        #region Private Fields

        Sequence _flaresSequence;
        Sequence _dissolveSequence;
        Character _seven;
        AnimationStructs.AnimationRequest _idleAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.Idle, true, 0f, 1f, 0.2f, 1f, false, false);
        AnimationStructs.AnimationRequest _wakingFromFaintingAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.WakingFromFainting, false, 0f, 1f, 0.2f, 1f, false, false);
        AnimationStructs.AnimationRequest _emptyAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.Empty, false, 0f, 1f, 0.2f, 1f, true, true);
        /// <summary>
        /// One instance is shared by every yield in this class.
        /// </summary>
        WaitForEndOfFrame _waitForEndOfFrame = new WaitForEndOfFrame();
        Vector3 _flaresPivotInitialScale;
        RippleEffect _ppRippleEffect;
        Coroutine _cutsceneCoroutine;
        Vector3 _dissolveParticlesInitialPosition;

        #endregion

        #region Properties

        /// <summary>
        /// Read-only access to the human and the two hidden animation names.
        /// </summary>
        public SkeletonAnimation Human { get => _human; }
        public string RaiseHandsForLightAnimation { get => _raiseHandsForLightAnimation; }
        public string RaiseHandsForLightIdleAnimation { get => _raiseHandsForLightIdleAnimation; }
        #endregion
    }
}
