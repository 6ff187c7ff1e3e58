/*
 * Drives one Spine bone's override weight and its z rotation. Awake caches the BoneFollower and
 * SkeletonUtilityBone on the same object, and every other method relies on them. The override
 * alpha can be set at once, faded by a one-second DOTween tween, or faded by a coroutine over
 * _timeToStopOverride. StartOverride and StopOverride cancel only the coroutine, and the two
 * Smooth methods only kill each other's tween. Each Update eases the bone's world z angle while a
 * nonzero target rotation is set.
 */
using System.Collections;
using UnityEngine;
using Spine.Unity;
using DG.Tweening;

namespace SelveRa.EvbeLia
{
    public class CharacterBoneController : MonoBehaviour
    {
        [SerializeField] float _boneAcceleration = .05f;
        [SerializeField] bool _debugging;
        [SerializeField] float _timeToStopOverride = .2f;
        public string BoneName { get; private set; }
        public bool ActiveOverride { get; private set; }
        public float OriginalLocalAngle { get; private set; }

        private BoneFollower _boneFollower;
        private SkeletonUtilityBone _skeletonUtilityBone;
        private float _supportAngle;
        private float _smoothedAngle;
        private float _boneAccelerationSmoothing;

        private float _targetRotation;
        private float _currentBoneAcceleration;
        private Tween _startOverrideTween;
        private Tween _stopOverrideTween;
        private Coroutine _stopOverrideCoroutine;

        private void Awake()
        {
            Initialization();
        }

        private void Initialization()
        {
            _boneFollower = GetComponent<BoneFollower>();
            _skeletonUtilityBone = GetComponent<SkeletonUtilityBone>();
            // Captured once at Awake; later rotations never update it.
            OriginalLocalAngle = transform.localEulerAngles.z;
            BoneName = gameObject.name;
            // Reflects the override alpha as of Awake only; none of the methods below reassign it.
            ActiveOverride = _skeletonUtilityBone.overrideAlpha > 0f;
            _targetRotation = 0;
        }

        private void Update()
        {
            SmoothRotateAngle();
        }

        public void SetBoneFollower(SkeletonRenderer renderer, string bone)
        {
            _boneFollower.enabled = true;
            _boneFollower.skeletonRenderer = renderer;
            _boneFollower.SetBone(bone);
            // Runs after the renderer and bone name are assigned, so the follower rebuilds against
            // the new skeleton.
            _boneFollower.HandleRebuildRenderer(renderer);
        }

        public void UnsetBoneFollower()
        {
            _boneFollower.enabled = false;
        }

        public void SetTargetRotation(float angle)
        {
            _targetRotation = angle;
        }

        #region CoroutineOverride

        ///<summary>
        ///Disables the override without tweening it. Stops coroutine if still active
        ///</summary>
        public void StopOverride()
        {
            if (_stopOverrideCoroutine != null)
            {
                StopCoroutine(_stopOverrideCoroutine);
                _stopOverrideCoroutine = null;
            }
            _skeletonUtilityBone.overrideAlpha = 0f;
            // Zeroing the offset stops the per-frame rotation in SmoothRotateAngle as well.
            _targetRotation = 0f;
        }

        public void StartOverride()
        {
            if (_stopOverrideCoroutine != null)
            {
                StopCoroutine(_stopOverrideCoroutine);
                _stopOverrideCoroutine = null;
            }
            _skeletonUtilityBone.overrideAlpha = 1f;
        }

        public void StopOverrideWithCoroutine()
        {
            // Skips the call when the alpha is already zero or a fade is running, so a repeated
            // call neither restarts nor stacks fades.
            if (_skeletonUtilityBone.overrideAlpha > 0f && _stopOverrideCoroutine == null)
            {
                _stopOverrideCoroutine = StartCoroutine(SmoothStopOverrideCoroutine());
            }
        }

        #endregion

        #region TweenOverride
        ///<summary>
        ///Smoothly starts/stop the bone override to override the overriden bone reference
        ///</summary>
        public void SmoothStartOverride()
        {
            _stopOverrideTween?.Kill();
            if (_skeletonUtilityBone.overrideAlpha < 1f)
            {
                // A new tween starts only when none exists or the previous one has stopped
                // playing; a killed tween no longer plays, so it is replaced.
                if (_startOverrideTween == null || _startOverrideTween != null && !_startOverrideTween.IsPlaying())
                {
                    _startOverrideTween = DOTween.To(() => _skeletonUtilityBone.overrideAlpha, x => _skeletonUtilityBone.overrideAlpha = x, 1f, 1f);
                }
            }
        }

        public void SmoothStopOverride()
        {
            _startOverrideTween?.Kill();
            if (_skeletonUtilityBone.overrideAlpha > 0f)
            {
                if (_stopOverrideTween == null || _stopOverrideTween != null && !_stopOverrideTween.IsPlaying())
                {
                    _stopOverrideTween = DOTween.To(() => _skeletonUtilityBone.overrideAlpha, x => _skeletonUtilityBone.overrideAlpha = x, 0f, 1f);
                }
            }
        }
        #endregion

        #region SmoothRotation
        private void SmoothRotateAngle()
        {
            _supportAngle = transform.rotation.eulerAngles.z;
            // Near-zero offsets leave the transform untouched. The damp target is always the
            // current angle plus the offset, so the bone keeps turning while the offset is nonzero
            // instead of settling.
            if (Mathf.Abs(_targetRotation) > 1e-09f)
            {
                _smoothedAngle = Mathf.SmoothDampAngle(_supportAngle, _supportAngle + _targetRotation, ref _boneAccelerationSmoothing, _boneAcceleration);
                transform.rotation = Quaternion.Euler(0, 0, _smoothedAngle);
            }
        }
        #endregion
        #region Coroutines
        private IEnumerator SmoothStopOverrideCoroutine()
        {
            WaitForEndOfFrame w = new WaitForEndOfFrame();
            float timer = 0f;
            float initialAlpha = _skeletonUtilityBone.overrideAlpha;
            // Clears the offset first so the bone stops turning while its weight fades.
            _targetRotation = 0f;

            while (timer < _timeToStopOverride)
            {
                // With initial alpha 1 and _timeToStopOverride 0.2, alpha is 0.5 after 0.1 s. The
                // last step may stay above zero, so StopOverride below sets it to exactly 0.
                _skeletonUtilityBone.overrideAlpha = Mathf.Lerp(initialAlpha, 0, timer / _timeToStopOverride);
                timer += Time.deltaTime;
                yield return w;
            }

            StopOverride();
            _stopOverrideCoroutine = null;
            yield return null;
        }
        #endregion
    }
}
