/*
 * Plays a timed cutscene when something enters this object's 2D trigger. After a set delay a
 * hunter animation starts and a capsule falls onto a destination point. Smoke, a camera impulse
 * and controller vibration mark the impact, then a hologram widens while the capsule fades to a
 * new colour. One DOTween sequence, kept in a field, holds the timed parts, and each new entry
 * kills any sequence an earlier entry left running.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

namespace SelveRa.EvbeLia
{
    public class LV5ETwoVision : MonoBehaviour
    {
        #region EDITOR FIELDS
        [SerializeField] private float _delay = 1.5f;

        [SerializeField] private SpriteRenderer _twoCapsule = null;
        [SerializeField] private Transform _twoCapsuleDestination = null;
        [SerializeField] private Transform _twoHologram = null;
        [SerializeField] private Animator _twoHunterAnimator = null;

        [SerializeField] private float _twoCapsuleFallTime = 1f;
        [SerializeField] private AnimationCurve _twoCapsuleFallCurve = new AnimationCurve();
        [SerializeField] private Color _twoCapsuleColor = Color.white;

        [SerializeField] private List<ParticleSystem> _twoSmokes = new List<ParticleSystem>();
        [SerializeField] private float _delayTwoSmokesOnImpact = -.5f;

        [SerializeField] private float _twoHologramTimeScale = 0.2f;

        [SerializeField] private float _twoCapsuleSwitchTime = 1f;
        [SerializeField] private float _twoHologramDelayAfterFall = 3.5f;
        [SerializeField] private float _twoTimeAfterHologram = 5f;
        #endregion

        #region PRIVATE FIELDS
        private Sequence _fourSequence;
        #endregion

        #region UNITY METHODS

        private void OnTriggerEnter2D(Collider2D collision)
        {
            StartCoroutine(PlayVisionTwo());
        }

        private IEnumerator PlayVisionTwo()
        {
            _fourSequence?.Kill();

            // With the fixed 1.5 second wait below, the capsule sequence starts _delay seconds
            // after entry; at the default of 1.5 this wait is zero and the animator trigger fires
            // at once.
            yield return new WaitForSeconds(_delay - 1.5f);
            _twoHunterAnimator.SetTrigger("Activation");

            yield return new WaitForSeconds(1.5f);
            _twoCapsule.color = Color.black;
            // Again here, for a sequence that an earlier entry built during this run's wait.
            _fourSequence?.Kill();
            _fourSequence = DOTween.Sequence();

            _fourSequence.Insert(0f, _twoCapsule.transform.DOMove(_twoCapsuleDestination.position, _twoCapsuleFallTime).SetEase(_twoCapsuleFallCurve));

            for (int i = 0; i < _twoSmokes.Count; i++)
            {
                // Fires at fall time plus the offset, so with defaults (1 + -0.5) every smoke
                // starts at 0.5 s, before the capsule lands.
                _fourSequence.InsertCallback(_twoCapsuleFallTime + _delayTwoSmokesOnImpact, _twoSmokes[i].Play);
            }

            _fourSequence.InsertCallback(_twoCapsuleFallTime, () =>
            {
                CameraManager.Instance.PlayImpulse(100f, 5f, null, 0.2f, 0.7f);
                InputDeviceManager.Instance.DeviceFXManager.StartVibrationPulse(InputStatus.VibrationPulseType.HighGrossImpact, InputStatus.VibrationPriority.Cutscene, 1f);
            });

            // Both tweens start at the same time, 3.5 s by default, so the sequence runs until 3.5
            // + 1 = 4.5 s, the end of the longer colour fade.
            _fourSequence.Insert(_twoHologramDelayAfterFall, _twoHologram.DOScaleX(1f, _twoHologramTimeScale));
            _fourSequence.Insert(_twoHologramDelayAfterFall, _twoCapsule.DOColor(_twoCapsuleColor, _twoCapsuleSwitchTime));

            _fourSequence.Play();

            yield return _fourSequence.WaitForCompletion();

            yield return new WaitForSeconds(_twoTimeAfterHologram);
            yield return null;
        }
        #endregion
    }
}
