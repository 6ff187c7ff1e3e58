/*
 * Plays a one-shot cutscene once the playable character enters this object's trigger. A coroutine
 * runs flares with a post-process ripple, drops a light under hand-coded gravity, then plays
 * dissolve and explosion effects that drive particle force fields, and finally lowers the altar
 * top and stops its particles. Start caches the pivot scale and the start positions that the
 * tweens and Reset depend on. Each phase waits for the previous one by yielding on DOTween
 * sequences or nested coroutines. The trigger collider is switched off when the cutscene starts
 * and only Reset switches it back on.
 */
using DG.Tweening;
using Spine.Unity;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Experimental.Rendering.Universal;
using UnityEngine.Rendering.PostProcessing;

namespace SelveRa.EvbeLia
{
    /// <summary>
    /// The collider is fetched in Start and disabled on entry, so the cutscene is triggered once
    /// per arming.
    /// </summary>
    [RequireComponent(typeof(Collider2D))]
    public class LV4FCutscene2 : MonoBehaviour
    {
        /// <summary>
        /// Seconds between the trigger entry and the start of the animation, flares, ripple and
        /// start particles.
        /// </summary>
        [SerializeField] private float _delayStartFlare = 2f;
        [SerializeField] private List<Light2D> _flares = new List<Light2D>();
        [SerializeField] private float _flaresMaxValue = 1f;
        [SerializeField] private float _flaresTime = .1f;
        /// <summary>
        /// Flare timing: intensity rises for the fade-in time, holds for _flaresTime, then falls;
        /// with the defaults the fall starts at 0.3 + 0.1 = 0.4 s and ends at 0.7 s.
        /// </summary>
        [SerializeField] private float _flaresFadeInTime = .3f;
        [SerializeField] private float _flaresFadeOutTime = .3f;
        /// <summary>
        /// Scaled up to Vector3.one and back to its starting scale; its world position also sets
        /// the ripple's screen centre.
        /// </summary>
        [SerializeField] private Transform _flaresPivot;
        [SerializeField] private float _ppRippleAmount = 5f;

        [Space]
        [SerializeField] private ParticleSystem _startParticles;
        [SerializeField] private ParticleSystem _swarmParticles;
        
        [Space]
        [SerializeField] private PostProcessVolume _ppRippleVolume;

        [Space]
        [SerializeField] private Transform _lightDrop;
        [SerializeField] private Transform _lightDropEndPosition;
        [SerializeField] private SpriteRenderer _lightDropFlare;
        /// <summary>
        /// Length of one full flash: the fade up takes half of it and the Yoyo loop brings alpha
        /// back down in the other half.
        /// </summary>
        [SerializeField] private float _lightDropFlareFlashTime = .3f;
        private Vector3 _lightDropInitialPosition;
        private Tween _lightDropFlareTween;

        [Space]
        [SerializeField] private Light2D _dissolveLight;
        [SerializeField] private float _dissolveLightValue = 1f;
        [SerializeField] private float _dissolveLightTime = .2f;

        [Space]
        [SerializeField] private ParticleSystem _dissolveParticles;
        /// <summary>
        /// Offset inside the dissolve sequence before the particles rise and the force fields start
        /// changing.
        /// </summary>
        [SerializeField] private float _dissolveForceFieldEffectDelay = 2f;
        [SerializeField] private float _dissolveParticlesYMovement = 5f;
        [SerializeField] private float _dissolveParticlesMovementDuration = 3f;
        [SerializeField] private AnimationCurve _dissolveParticlesMovementCurve = new AnimationCurve();

        [Space]
        [SerializeField] private ParticleSystem _externalExplosion;
        [SerializeField] private ParticleSystemForceField _externalEsplosionSphereForceFieldL;
        [SerializeField] private ParticleSystemForceField _externalEsplosionSphereForceFieldR;
        [SerializeField] private ParticleSystemForceField _externalEsplosionCylinderForceField;
        [SerializeField] private float _externalExplosionForceFieldSphereDirectionX = 7f;
        [SerializeField] private float _externalExplosionForceFieldCylinderDirectionY = 7f;
        [SerializeField] private float _externalExplosionForceFieldCylinderStrenght = .1f;
        [SerializeField] private float _externalExplosionForceFieldChangeValuesDelay = .2f;
        [SerializeField] private float _externalExplosionForceFieldChangeValuesTime = 1f;

        [Space]
        [SerializeField] private Transform _altarTop;
        /// <summary>
        /// Distance the altar top is lowered, subtracted from its y position at the moment the
        /// tween is created.
        /// </summary>
        [SerializeField] private float _altarOffPositionY = 6.07f;
        [SerializeField] private float _altarSwitchOffDelay = 5f;
        [SerializeField] private float _altarSwitchOffTime = 3f;
        [SerializeField] private AnimationCurve _altarSwitchOffCurve = new AnimationCurve();
        [SerializeField] private List<ParticleSystem> _altarParticles = new List<ParticleSystem>();

        [Space]
        [SerializeField] private SpriteRenderer _darkSprite;
        /// <summary>
        /// Given in 0–255 colour steps and divided by 255 before use, so -30 lowers alpha by about
        /// 0.118 (from 1 to about 0.882).
        /// </summary>
        [SerializeField, Range(-255, 255)] private float _darkSpriteIncrement = -30f;
        [SerializeField] private float _darkSpriteIncrementTime = .3f;

        [Space]
        [SerializeField] private SkeletonAnimation _human;
        /// <summary>
        /// When false the animation names are not assigned, but the wait still uses the length of
        /// the raise-hands animation.
        /// </summary>
        [SerializeField] private bool _playCompleteAnimation = true;
        [HideInInspector, SerializeField] private string _raiseHandsForLightAnimation = "";
        [HideInInspector, SerializeField] private string _raiseHandsForLightIdleAnimation = "";
        public SkeletonAnimation Human => _human;
        public string RaiseHandsForLightAnimation => _raiseHandsForLightAnimation;
        public string RaiseHandsForLightIdleAnimation => _raiseHandsForLightIdleAnimation;


        [Space, FMODUnity.EventRef]
        public string _lightdropApperanceSound = "";
        [FMODUnity.EventRef]
        public string _humanLightdroppingSound = "";
        [FMODUnity.EventRef]
        public string _humanAltarSound = "";



        private Sequence _flaresSequence;
        private Sequence _dissolveSequence;
        private Vector3 _flaresPivotInitialScale;
        private RippleEffect _ppRippleEffect;
        private Tween _altartSwitchOffTween;
        private Collider2D _collider;
        private Coroutine _cutsceneCoroutine;
        /// <summary>
        /// One instance is reused on every frame of the wait loops instead of a new yield object
        /// each frame.
        /// </summary>
        private WaitForEndOfFrame _waitForEndOfFrame = new WaitForEndOfFrame();
        private Vector3 _dissolveParticlesInitialPosition;

        /// <summary>
        /// Scale and positions are captured here so they are the scene-authored values before any
        /// tween moves them.
        /// </summary>
        void Start()
        {
            _flaresPivotInitialScale = _flaresPivot.localScale;
            _lightDropInitialPosition = _lightDrop.transform.position;

            _collider = GetComponent<Collider2D>();
            _dissolveParticlesInitialPosition = _dissolveParticles.transform.position;
        }

        /// <summary>
        /// Puts the scene back to its pre-cutscene state; it needs Start to have run, since it uses
        /// the cached positions and collider.
        /// </summary>
        private void Reset()
        {
            _lightDrop.transform.position = _lightDropInitialPosition;
            _human.gameObject.SetActive(true);

            // The force-field tweens start from each field's current constant, so they are zeroed
            // to make the next run start from zero.
            _externalEsplosionSphereForceFieldL.directionX = new ParticleSystem.MinMaxCurve(0);
            _externalEsplosionSphereForceFieldR.directionX = new ParticleSystem.MinMaxCurve(0);
            _externalEsplosionCylinderForceField.directionY = new ParticleSystem.MinMaxCurve(0);
            _externalEsplosionCylinderForceField.gravity = new ParticleSystem.MinMaxCurve(0);

            _dissolveParticles.transform.position = _dissolveParticlesInitialPosition;

            // Re-arms the trigger so the cutscene can play again.
            _collider.enabled = true;
        }

        private void OnTriggerEnter2D(Collider2D collision)
        {
            if (collision.gameObject.layer == GameLayersAndTags.L_PLAYABLE_CHARACTER)
            {
                _cutsceneCoroutine = StartCoroutine(PlayCutscene());
                // Disabled right away so a second entry cannot start another coroutine while this
                // one runs.
                _collider.enabled = false;
            }
        }

        private IEnumerator PlayCutscene()
        {
            yield return new WaitForSeconds(_delayStartFlare);

            if (_playCompleteAnimation)
            {
                _human.AnimationName = _raiseHandsForLightAnimation;
            }

            float animStartTime = Time.time;
            // The wait below ends at 95% of the clip length, measured from animStartTime; a 2 s
            // clip gives 1.9 s.
            float animDuration = _human.SkeletonDataAsset.GetSkeletonData(true).FindAnimation(_raiseHandsForLightAnimation).Duration * .95f;


            _flaresSequence = DOTween.Sequence();

            // The ripple volume is fully on during the flares and set back to 0 once the animation
            // wait ends.
            _ppRippleVolume.weight = 1f;
            if (_ppRippleVolume.profile.TryGetSettings(out _ppRippleEffect))
            {
                // Ripple centre in viewport coordinates (0–1 across the screen) taken from the
                // flare pivot's world position.
                _ppRippleEffect.CenterX.value = CameraManager.Instance.CameraMain.WorldToViewportPoint(_flaresPivot.position).x;
                _ppRippleEffect.CenterY.value = CameraManager.Instance.CameraMain.WorldToViewportPoint(_flaresPivot.position).y;
            }

            // Every flare gets tweens at the same two offsets: 0 for the fade-in, and fade-in plus
            // hold for the fade-out, when the swarm particles start and the light drop appears.
            for (int i = 0; i < _flares.Count; i++)
            {
                _flaresSequence.Insert(0f, DOTween.To(() => { return 0f; }, x => { _ppRippleEffect.Amount.value = x; }, _ppRippleAmount, _flaresFadeInTime));
                _flaresSequence.Insert(0f, _flaresPivot.DOScale(Vector3.one, _flaresFadeInTime));

                // A copy of the loop counter is captured so that each lambda reads its own flare;
                // the for-loop variable is shared across iterations and would hold the final
                // count.
                int index = i;
                _flaresSequence.Insert(0f, DOTween.To(() => { return _flares[index].intensity; }, x => { _flares[index].intensity = x; }, _flaresMaxValue, _flaresFadeInTime));
                _flaresSequence.Insert(_flaresFadeInTime + _flaresTime, DOTween.To(() => { return _flares[index].intensity; }, x => { _flares[index].intensity = x; }, 0f, _flaresFadeOutTime));
                _flaresSequence.Insert(_flaresFadeInTime + _flaresTime, _flaresPivot.DOScale(_flaresPivotInitialScale, _flaresFadeInTime));
                _flaresSequence.Insert(_flaresFadeInTime + _flaresTime, DOTween.To(() => { return 0; }, x => { _ppRippleEffect.Amount.value = x; }, 0, _flaresFadeOutTime));
                _flaresSequence.InsertCallback(_flaresFadeInTime + _flaresTime, _swarmParticles.Play);
                _flaresSequence.InsertCallback(_flaresFadeInTime + _flaresTime, () => { _lightDrop.gameObject.SetActive(true); });
            }

            _flaresSequence.Play();
            _startParticles.Play();
            InputDeviceManager.Instance.DeviceFXManager.StartVibrationPulse(InputStatus.VibrationPulseType.MidFineImpact, InputStatus.VibrationPriority.Cutscene, 1);

            FMODUnity.RuntimeManager.PlayOneShot(_lightdropApperanceSound, transform.position);


            // Waits for the flare sequence first, then for any remaining animation time; if the
            // flares outlast the animation the loop below exits at once.
            yield return _flaresSequence.WaitForCompletion();

            while (Time.time - animStartTime < animDuration)
            {
                yield return _waitForEndOfFrame;
            }


            if (_playCompleteAnimation)
            {
                _human.AnimationName = _raiseHandsForLightIdleAnimation;
            }
            _ppRippleVolume.weight = 0f;

            // Yielding the nested coroutine pauses this one until the light has finished falling.
            yield return PlayLightDrop();

            InputDeviceManager.Instance.DeviceFXManager.StartVibrationPulse(InputStatus.VibrationPulseType.HighGrossImpact, InputStatus.VibrationPriority.Cutscene, 1);

            FMODUnity.RuntimeManager.PlayOneShot(_humanLightdroppingSound, transform.position);

            yield return PlayDissolveEffects();

            yield return new WaitForSeconds(_altarSwitchOffDelay);

            // DOMoveY moves to an absolute target, so the target is worked out here from the
            // altar's current height.
            _altartSwitchOffTween = _altarTop.DOMoveY(_altarTop.position.y - _altarOffPositionY, _altarSwitchOffTime).SetEase(_altarSwitchOffCurve);

            FMODUnity.RuntimeManager.PlayOneShot(_humanAltarSound, transform.position);

            foreach (var item in _altarParticles)
            {
                item.Stop();
            }

            // The cutscene coroutine ends only after the altar has finished lowering.
            yield return _altartSwitchOffTween.WaitForCompletion();
            yield return null;
        }

        /// <summary>
        /// Falls with velocity increased by 9.81 units/s² each frame (about 9.81 units/s and 4.9
        /// units travelled after one second), until its y reaches or passes the end marker; there
        /// is no clamp, so the last step can go past it before it is hidden.
        /// </summary>
        private IEnumerator PlayLightDrop()
        {
            float velocity = 0f;

            _lightDropFlareTween = _lightDropFlare.DOFade(1f, _lightDropFlareFlashTime / 2).SetLoops(2, LoopType.Yoyo);

            while (_lightDrop.transform.position.y > _lightDropEndPosition.position.y)
            {
                velocity += 9.81f * Time.deltaTime;

                _lightDrop.transform.position += Vector3.down * velocity * Time.deltaTime;

                // The flash is restarted whenever the previous one stops, so the flare keeps
                // pulsing for the whole fall.
                if (_lightDropFlareTween == null || !_lightDropFlareTween.IsPlaying())
                {
                    _lightDropFlareTween = _lightDropFlare.DOFade(1f, _lightDropFlareFlashTime / 2).SetLoops(2, LoopType.Yoyo);
                }
                yield return _waitForEndOfFrame;
            }

            // Hidden instead of snapped back; Reset restores its starting position.
            _lightDrop.gameObject.SetActive(false);
            yield return null;
        }

        /// <summary>
        /// Starts the dissolve and explosion particles, then runs one sequence that flashes the
        /// light, darkens the sprite, hides the human, lifts the dissolve particles and ramps the
        /// force fields, returning when the sequence completes.
        /// </summary>
        private IEnumerator PlayDissolveEffects()
        {
            _dissolveParticles.Play();
            _externalExplosion.Play();

            _dissolveSequence = DOTween.Sequence();

            if (_darkSprite != null)
            {
                // Target alpha is relative to the sprite's alpha when the sequence is built.
                _dissolveSequence.Insert(0f, _darkSprite.DOFade(_darkSprite.color.a + (_darkSpriteIncrement / 255), _darkSpriteIncrementTime));
            }

            // The Yoyo loop rises to the target over half the time and returns to the starting
            // intensity over the other half.
            _dissolveSequence.Insert(0f, DOTween.To(() => { return _dissolveLight.intensity; }, x => { _dissolveLight.intensity = x; }, _dissolveLightValue, _dissolveLightTime / 2f).SetLoops(2, LoopType.Yoyo));

            // The target is measured from the position cached in Start, not from the current one.
            _dissolveSequence.Insert(_dissolveForceFieldEffectDelay, _dissolveParticles.transform.DOMoveY(_dissolveParticlesInitialPosition.y + _dissolveParticlesYMovement, _dissolveParticlesMovementDuration).SetEase(_dissolveParticlesMovementCurve));
            // The left and right spheres get opposite X directions (+value and -value), pushing
            // particles in mirrored directions.
            _dissolveSequence.Insert(_dissolveForceFieldEffectDelay + _externalExplosionForceFieldChangeValuesDelay, DOTween.To(() => { return _externalEsplosionSphereForceFieldL.directionX.constant; }, x => { _externalEsplosionSphereForceFieldL.directionX = new ParticleSystem.MinMaxCurve(x); }, _externalExplosionForceFieldSphereDirectionX, _externalExplosionForceFieldChangeValuesTime));
            _dissolveSequence.Insert(_dissolveForceFieldEffectDelay + _externalExplosionForceFieldChangeValuesDelay, DOTween.To(() => { return _externalEsplosionSphereForceFieldR.directionX.constant; }, x => { _externalEsplosionSphereForceFieldR.directionX = new ParticleSystem.MinMaxCurve(x); }, -_externalExplosionForceFieldSphereDirectionX, _externalExplosionForceFieldChangeValuesTime));
            _dissolveSequence.Insert(_dissolveForceFieldEffectDelay + _externalExplosionForceFieldChangeValuesDelay, DOTween.To(() => { return _externalEsplosionCylinderForceField.directionY.constant; }, x => { _externalEsplosionCylinderForceField.directionY = new ParticleSystem.MinMaxCurve(x); }, _externalExplosionForceFieldCylinderDirectionY, _externalExplosionForceFieldChangeValuesTime));
            _dissolveSequence.Insert(_dissolveForceFieldEffectDelay + _externalExplosionForceFieldChangeValuesDelay, DOTween.To(() => { return _externalEsplosionCylinderForceField.gravity.constant; }, x => { _externalEsplosionCylinderForceField.gravity = new ParticleSystem.MinMaxCurve(x); }, _externalExplosionForceFieldCylinderStrenght, _externalExplosionForceFieldChangeValuesTime));

            // The human is hidden at the peak of the light flash, halfway through
            // _dissolveLightTime.
            _dissolveSequence.InsertCallback(_dissolveLightTime / 2f, () => { _human.gameObject.SetActive(false); });

            _dissolveSequence.Play();

            yield return _dissolveSequence.WaitForCompletion();

            yield return null;
        }
    }
}
