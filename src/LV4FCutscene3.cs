/*
 * Runs a one-time scripted scene when the playable character enters this trigger. Once the
 * character is at or left of a start point, the scene caps the drive gun at three bullets and
 * starts a screen ripple. It then spawns three pooled light bullets one after another into three
 * light hotspots and waits for the gun to hold all three. Finally it fades in a text, switches the
 * character to script mode and allows hiding again. Start keeps the hotspot container colliders
 * off, and PlayCutscene turns them on only after CreateLightBullets has raised _bulletsInPosition
 * to 3. The two ripple coroutines at the end share _ppRippleSequence and each play a fade-in then
 * fade-out pulse.
 */
using System.Collections;
using UnityEngine;
using DG.Tweening;
using UnityEngine.Rendering.PostProcessing;
using FMODUnity;
using TMPro;

namespace SelveRa.EvbeLia
{
    /// <summary>
    /// The required collider is the trigger that Start fetches and OnTriggerEnter2D disables after
    /// the first start.
    /// </summary>
    [RequireComponent(typeof(Collider2D))]
    public class LV4FCutscene3 : MonoBehaviour
    {
        /// <summary>
        /// The cutscene holds while the character's x is greater than this transform's x, so a
        /// character already at or left of it starts at once.
        /// </summary>
        [SerializeField] private Transform _startCutscenePosition = default;
        /// <summary>
        /// Uniform x/y scale given to all three lock sprites once every bullet is placed.
        /// </summary>
        [SerializeField] private float _lightHotspotScale = 2.0f;

        [Space]
        [SerializeField] private LightHotspot _lightHotspotC = default;
        [SerializeField] private SpriteRenderer _lightHotspotCLockSprite = default;
        /// <summary>
        /// The three container colliders stay off from Start until all three bullets are in place.
        /// </summary>
        [SerializeField] private Collider2D _lightHotspotCContainerCollider = default;

        [SerializeField] private LightHotspot _lightHotspotL = default;
        [SerializeField] private SpriteRenderer _lightHotspotLLockSprite = default;
        [SerializeField] private Collider2D _lightHotspotLContainerCollider = default;

        [SerializeField] private LightHotspot _lightHotspotR = default;
        [SerializeField] private SpriteRenderer _lightHotspotRLockSprite = default;
        [SerializeField] private Collider2D _lightHotspotRContainerCollider = default;

        [Space]
        [SerializeField] private PostProcessVolume _ppRippleVolume = default;
        [SerializeField] private Transform _rippleEffectPosition = default;

        /// <summary>
        /// Peak Amount for the two ripple-pulse coroutines; PlayCutscene uses its own fixed peak of
        /// 7.5 instead.
        /// </summary>
        [SerializeField] private float _ppRippleAmount = 5f;
        [SerializeField] private float _ppRippleFadeInTime = 0.1f;
        [SerializeField] private float _ppRippleFadeOutTime = 0.1f;

        [SerializeField] private SpriteRenderer _bulletFlashLeft = default;
        [SerializeField] private SpriteRenderer _bulletHaloFlashLeft = default;

        [SerializeField] private SpriteRenderer _bulletFlashCenter = default;
        [SerializeField] private SpriteRenderer _bulletHaloFlashCenter = default;

        [SerializeField] private SpriteRenderer _bulletFlashRight = default;
        [SerializeField] private SpriteRenderer _bulletHaloFlashRight = default;

        [Space]
        [EventRef] public string _bulletSound = "";

        [Space]
        [SerializeField] TextMeshProUGUI _poeticPhrase = default;

        private LightBullet _lightBulletC = default;
        private LightBullet _lightBulletL = default;
        private LightBullet _lightBulletR = default;

        private Collider2D _collider;
        private Character _seven = default;

        /// <summary>
        /// Bullets placed by CreateLightBullets so far, 0 to 3; PlayCutscene polls it before
        /// unlocking the hotspots.
        /// </summary>
        private int _bulletsInPosition = default;

        /// <summary>
        /// Cached so the polling loops reuse one yield instruction instead of allocating one per
        /// frame.
        /// </summary>
        private WaitForEndOfFrame _waitForEndOfFrame = new WaitForEndOfFrame();
        /// <summary>
        /// Each ripple coroutine call overwrites this with a new sequence; an earlier sequence
        /// keeps running on its own.
        /// </summary>
        private Sequence _ppRippleSequence;

        private void Start()
        {
            _collider = GetComponent<Collider2D>();

            _bulletsInPosition = 0;

            _lightHotspotCContainerCollider.enabled = false;
            _lightHotspotLContainerCollider.enabled = false;
            _lightHotspotRContainerCollider.enabled = false;
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            // Colliders on other layers are ignored and leave the trigger armed.
            if (other.gameObject.layer == GameLayersAndTags.L_PLAYABLE_CHARACTER)
            {
                _seven = other.gameObject.GetComponent<Character>();

                StartCoroutine(PlayCutscene());

                // Disabled right after the coroutine starts, so a second entry cannot start the
                // scene again.
                _collider.enabled = false;
            }
        }

        private IEnumerator PlayCutscene()
        {
            // Polls once per frame; nothing below runs until the character has moved far enough
            // left.
            while (_seven.transform.position.x > _startCutscenePosition.position.x)
            {
                yield return null;
            }

            // Hiding is blocked for the whole scene and re-allowed by the CanHide message at the
            // end.
            _seven.SendMessageToConnectedAbilites(null, CharacterMessages.AbilityMessages.CannotHide);

            DriveGunEquipment driveGun = _seven.gameObject.GetComponentInChildren<DriveGunEquipment>();
            // A cap of three matches the three hotspots and the count of 3 that
            // WaitSevenTakeBullets waits for.
            driveGun.SetMaxBullet(3);
            driveGun.BlockAlternativeFire();

            #region //////////////// Post process Ripple effect Animations

            // If the profile has no RippleEffect, the center and starting Amount are left as they
            // were.
            if (_ppRippleVolume.profile.TryGetSettings(out RippleEffect ppRippleEffect))
            {
                // Viewport coordinates are clamped so an off-screen ripple point pins to the
                // nearest edge; for example, a viewport x of 1.3 becomes 1.
                Vector2 rippleCenter = CameraManager.Instance.CameraMain.WorldToViewportPoint(_rippleEffectPosition.position);
                rippleCenter.x = Mathf.Clamp(rippleCenter.x, 0, 1);
                rippleCenter.y = Mathf.Clamp(rippleCenter.y, 0, 1);

                ppRippleEffect.CenterX.value = rippleCenter.x;
                ppRippleEffect.CenterY.value = rippleCenter.y;
                ppRippleEffect.Amount.value = 0;
            }

            // Weight 1 makes the volume apply in full while the ripple runs.
            _ppRippleVolume.weight = 1;

            // Ramps Amount from its current value to 7.5 over 0.5s without waiting; bullet
            // creation takes about 1.25s plus a few frames, so the ramp finishes first.
            DOTween.To(() => ppRippleEffect.Amount.value, x => ppRippleEffect.Amount.value = x, 7.5f, 0.5f);

            #endregion

            // Blocks until CreateLightBullets has placed all three bullets.
            yield return StartCoroutine(CreateLightBullets()); //Cria e entrega todas as balas

            // Fades Amount back to 0 over 0.75s; weight drops to 0 only on completion, so the fade
            // stays visible.
            DOTween.To(() => ppRippleEffect.Amount.value, x => ppRippleEffect.Amount.value = x, 0f, 0.75f).OnComplete(() => _ppRippleVolume.weight = 0);

            // CreateLightBullets has already counted to 3 before returning, so this wait passes on
            // its first check.
            while (_bulletsInPosition < 3)
            {
                yield return _waitForEndOfFrame;
            }

            // The hotspots become interactable only from this point.
            _lightHotspotCContainerCollider.enabled = true;
            _lightHotspotLContainerCollider.enabled = true;
            _lightHotspotRContainerCollider.enabled = true;

            // The lock sprites are scaled only now that the hotspots are unlocked.
            _lightHotspotCLockSprite.transform.localScale = new Vector3(_lightHotspotScale, _lightHotspotScale, 1);
            _lightHotspotLLockSprite.transform.localScale = new Vector3(_lightHotspotScale, _lightHotspotScale, 1);
            _lightHotspotRLockSprite.transform.localScale = new Vector3(_lightHotspotScale, _lightHotspotScale, 1);

            #region //////////IN-GAME TEXT

            // The text fades in two seconds after the unlock and finishes 0.5s later.
            yield return new WaitForSeconds(2);

            _poeticPhrase.DOFade(1, 0.5f);

            // Resumes once the gun holds three bullets and the hotspots are hidden.
            yield return WaitSevenTakeBullets(driveGun);

            // Starts a constant low vibration at cutscene priority; nothing here stops it.
            InputDeviceManager.Instance.DeviceFXManager.StartVibrationWave(InputStatus.VibrationWaveType.ConstantLow, InputStatus.VibrationPriority.Cutscene);

            // Both the current mode and the queued next mode are set to Script.
            _seven.CharacterMode.ChangeState(CharacterStatus.CharacterModes.Script);
            _seven.NextCharacterMode = CharacterStatus.CharacterModes.Script;

            // Waits one frame after the mode change before sending CanHide.
            yield return null;

            //Allow _seven to use its abilities
            _seven.SendMessageToConnectedAbilites(null, CharacterMessages.AbilityMessages.CanHide);

            #endregion
        }

        #region //////////// Strike Bullets Animations

        /// <summary>
        /// Checks once per frame until the gun holds 3 bullets, hiding each hotspot whose
        /// BulletsCount reaches 0. When the loop ends, all three hotspots are hidden, including any
        /// still holding a bullet.
        /// </summary>
        IEnumerator WaitSevenTakeBullets(DriveGunEquipment driveGun)
        {

            while (driveGun.GetCurrentBulletCount() < 3)
            {
                //Desabilita o hotspot de cada bala que ja foi usada
                if(_lightHotspotC.BulletsCount == 0)
                    _lightHotspotC.gameObject.SetActive(false);
                if(_lightHotspotL.BulletsCount == 0)
                    _lightHotspotL.gameObject.SetActive(false);
                if(_lightHotspotR.BulletsCount == 0)
                    _lightHotspotR.gameObject.SetActive(false);

                yield return _waitForEndOfFrame;
            }

            _lightHotspotC.gameObject.SetActive(false);
            _lightHotspotL.gameObject.SetActive(false);
            _lightHotspotR.gameObject.SetActive(false);

            yield return null;
        }

        /// <summary>
        /// Places bullets in the order C, R, L. For each: play the sound, fade both flash sprites
        /// to 1 and back (0.3s each way), wait 0.2s, activate the hotspot, bind a pooled bullet to
        /// it, wait a frame, then count it. The pauses between bullets are 0.4s and 0.25s.
        /// </summary>
        IEnumerator CreateLightBullets()
        {
            #region ////// Cria bala 1

            // The sound is attached to the center flash sprite's object, so it plays at that
            // position.
            RuntimeManager.PlayOneShotAttached(_bulletSound, _bulletFlashCenter.gameObject);

            // Two yoyo loops fade up then back down, 0.6s in total, without being awaited.
            _bulletFlashCenter.DOFade(1, 0.3f).SetLoops(2, LoopType.Yoyo);
            _bulletHaloFlashCenter.DOFade(1, 0.3f).SetLoops(2, LoopType.Yoyo);

            yield return new WaitForSeconds(0.2f);

            // The hotspot is activated before the bullet is added to it.
            _lightHotspotC.gameObject.SetActive(true);

            // A light bullet is taken from the level pool and bound to hotspot C before being
            // added to it.
            _lightBulletC = LevelManager.Instance.RequestObject(PooledTypes.Types.LightBullet).GetComponent<LightBullet>();
            _lightBulletC.SetLightBullet(LightBulletStatus.LightBulletType.Normal, default, _lightHotspotC);
            _lightHotspotC.TryAddLightBullet(_lightBulletC);

            // One frame passes before the bullet counts as in position.
            yield return null;

            _bulletsInPosition++;

            //Wait some seconds and starts creating the next light bullet
            yield return new WaitForSeconds(0.4f);

            #endregion

            #region ////// Cria bala 2

            RuntimeManager.PlayOneShotAttached(_bulletSound, _bulletFlashRight.gameObject);

            _bulletFlashRight.DOFade(1, 0.3f).SetLoops(2, LoopType.Yoyo);
            _bulletHaloFlashRight.DOFade(1, 0.3f).SetLoops(2, LoopType.Yoyo);

            yield return new WaitForSeconds(0.2f);

            _lightHotspotR.gameObject.SetActive(true);

            _lightBulletR = LevelManager.Instance.RequestObject(PooledTypes.Types.LightBullet).GetComponent<LightBullet>();
            _lightBulletR.SetLightBullet(LightBulletStatus.LightBulletType.Normal, default, _lightHotspotR);
            _lightHotspotR.TryAddLightBullet(_lightBulletR);

            yield return null;

            _bulletsInPosition++;

            //Wait some seconds and starts creating the next light bullet
            yield return new WaitForSeconds(0.25f);

            #endregion

            #region ////// Cria bala 3

            RuntimeManager.PlayOneShotAttached(_bulletSound, _bulletFlashLeft.gameObject);

            _bulletFlashLeft.DOFade(1, 0.3f).SetLoops(2, LoopType.Yoyo);
            _bulletHaloFlashLeft.DOFade(1, 0.3f).SetLoops(2, LoopType.Yoyo);

            yield return new WaitForSeconds(0.2f);
            
            _lightHotspotL.gameObject.SetActive(true);

            _lightBulletL = LevelManager.Instance.RequestObject(PooledTypes.Types.LightBullet).GetComponent<LightBullet>();
            _lightBulletL.SetLightBullet(LightBulletStatus.LightBulletType.Normal, default, _lightHotspotL);
            _lightHotspotL.TryAddLightBullet(_lightBulletL);

            yield return null;

            _bulletsInPosition++;

            #endregion

            yield return null;
        }

        #endregion

        #region ///////////////////// Post process effects LERP

        /// <summary>
        /// Plays one ripple pulse. Amount rises from 0 to _ppRippleAmount over the fade-in time,
        /// and the fade back to 0 starts at fade-in plus fade-out time. With the defaults of 0.1
        /// each, it rises over 0 to 0.1s, holds until 0.2s and falls until 0.3s. The volume is then
        /// switched off.
        /// </summary>
        IEnumerator StartRippleEffect()
        {
            _ppRippleVolume.weight = 1;

            // Unlike PlayCutscene, this sets only the center here, because the first tween sets
            // the starting Amount.
            if (_ppRippleVolume.profile.TryGetSettings(out RippleEffect ppRippleEffect))
            {
                Vector2 rippleCenter = CameraManager.Instance.CameraMain.WorldToViewportPoint(_rippleEffectPosition.position);
                rippleCenter.x = Mathf.Clamp(rippleCenter.x, 0, 1);
                rippleCenter.y = Mathf.Clamp(rippleCenter.y, 0, 1);

                ppRippleEffect.CenterX.value = rippleCenter.x;
                ppRippleEffect.CenterY.value = rippleCenter.y;
            }

            _ppRippleSequence = DOTween.Sequence();

            // The getter always returns 0, so the rise starts from 0 whatever Amount held before.
            _ppRippleSequence.Insert(0, DOTween.To(() => 0f, x => ppRippleEffect.Amount.value = x, _ppRippleAmount, _ppRippleFadeInTime));
            _ppRippleSequence.Insert(_ppRippleFadeInTime + _ppRippleFadeOutTime, DOTween.To(() => ppRippleEffect.Amount.value, x => ppRippleEffect.Amount.value = x, 0, _ppRippleFadeOutTime));

            // Waits until both tweens in the sequence have completed.
            yield return _ppRippleSequence.WaitForCompletion();

            _ppRippleVolume.weight = 0;

            yield return null;
        }

        /// <summary>
        /// Runs the same pulse as StartRippleEffect step for step, including switching the volume
        /// off when the sequence completes.
        /// </summary>
        IEnumerator StopRippleEffect()
        {
            _ppRippleVolume.weight = 1;

            if (_ppRippleVolume.profile.TryGetSettings(out RippleEffect ppRippleEffect))
            {
                Vector2 rippleCenter = CameraManager.Instance.CameraMain.WorldToViewportPoint(_rippleEffectPosition.position);
                rippleCenter.x = Mathf.Clamp(rippleCenter.x, 0, 1);
                rippleCenter.y = Mathf.Clamp(rippleCenter.y, 0, 1);

                ppRippleEffect.CenterX.value = rippleCenter.x;
                ppRippleEffect.CenterY.value = rippleCenter.y;
            }

            _ppRippleSequence = DOTween.Sequence();

            _ppRippleSequence.Insert(0, DOTween.To(() => 0f, x => ppRippleEffect.Amount.value = x, _ppRippleAmount, _ppRippleFadeInTime));
            _ppRippleSequence.Insert(_ppRippleFadeInTime + _ppRippleFadeOutTime, DOTween.To(() => ppRippleEffect.Amount.value, x => ppRippleEffect.Amount.value = x, 0, _ppRippleFadeOutTime));

            yield return _ppRippleSequence.WaitForCompletion();

            _ppRippleVolume.weight = 0;

            yield return null;
        }
        #endregion
    }
}
