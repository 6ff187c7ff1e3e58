/*
 * Plays a three-stage DOTween sequence that opens two covers, lowers a machinery object and closes
 * the covers again, and can also snap everything back to its starting pose. Awake records the
 * starting cover angles and machinery height, which the closing stage of HideMachinery and all of
 * ResetElements reuse, so Awake must run before either public method. Both public methods kill the
 * running sequence first, so at most one animation drives these transforms at a time.
 */
using UnityEngine;
using DG.Tweening;

namespace SelveRa.EvbeLia
{
    /// <summary>
    /// GiantBarrierMachinery class that handles the movement of giant doors and manholes.
    /// </summary>
    public class GiantBarrierMachinery : MonoBehaviour
    {
        [Tooltip("The collider of the barrier machinery.")]
        [SerializeField] private Collider2D _colliderMachinery = null;
        [SerializeField] private float _lowerOf = 5f;
        [SerializeField] private float _rotateOf = 90f;
        [SerializeField] private float _coverRotationTime = 2f;
        [SerializeField] private float _machineryMovementTime = 5f;
        [Space]
        [Header("Game objects")]
        [SerializeField] private GameObject _machinery = null;
        [SerializeField] private GameObject _manholeCoverRight = null;
        [SerializeField] private GameObject _manholeCoverLeft = null;

        /// <summary>
        /// The running animation, kept so that a later call can kill it before starting a new one
        /// or resetting.
        /// </summary>
        private Sequence _movementSequence = null;
        private float _initialAngleL;
        private float _initialAngleR;
        private float _initialHeightMachinery;

        private void Awake()
        {
            _initialAngleL = _manholeCoverLeft.transform.localRotation.eulerAngles.z;
            _initialAngleR = _manholeCoverRight.transform.localRotation.eulerAngles.z;
            _initialHeightMachinery = _machinery.transform.localPosition.y;
        }

        public void HideMachinery()
        {
            _colliderMachinery.enabled = false;

            if(_movementSequence != null)
            {
                _movementSequence.Kill();
            }

            _movementSequence = DOTween.Sequence();
            // The opening rotations are relative to the current angle: left by +_rotateOf and
            // right by -_rotateOf, both inserted at time 0 so the covers swing apart together.
            _movementSequence.Insert(0, _manholeCoverLeft.transform.DOLocalRotate(new Vector3(0f, 0f, _manholeCoverLeft.transform.localRotation.eulerAngles.z + _rotateOf), _coverRotationTime));
            _movementSequence.Insert(0, _manholeCoverRight.transform.DOLocalRotate(new Vector3(0f, 0f, _manholeCoverRight.transform.localRotation.eulerAngles.z - _rotateOf), _coverRotationTime));

            // Duration is read after each stage so the next stage starts when the previous one
            // ends. With cover time 2 and movement time 5, the covers open over 0-2, the machinery
            // lowers over 2-7 and the covers close over 7-9.
            float length = _movementSequence.Duration();
            
            _movementSequence.Insert(length, _machinery.transform.DOLocalMoveY(_machinery.transform.localPosition.y - _lowerOf, _machineryMovementTime));

            length = _movementSequence.Duration();

            // Closing targets the angles stored in Awake instead of applying _rotateOf in reverse.
            _movementSequence.Insert(length, _manholeCoverLeft.transform.DOLocalRotate(new Vector3(0f, 0f, _initialAngleL), _coverRotationTime));
            _movementSequence.Insert(length, _manholeCoverRight.transform.DOLocalRotate(new Vector3(0f, 0f, _initialAngleR), _coverRotationTime));
        }

        public void ResetElements()
        {
            _colliderMachinery.enabled = true;

            if(_movementSequence != null)
            {
                _movementSequence.Kill();
            }

            // Only the height is restored; X and Z keep their current values.
            _machinery.transform.localPosition = new Vector3(_machinery.transform.localPosition.x, _initialHeightMachinery, _machinery.transform.localPosition.z);
            _manholeCoverLeft.transform.localRotation = Quaternion.Euler(_manholeCoverLeft.transform.localRotation.x, _manholeCoverLeft.transform.localRotation.y, _initialAngleL);
            _manholeCoverRight.transform.localRotation = Quaternion.Euler(_manholeCoverRight.transform.localRotation.x, _manholeCoverRight.transform.localRotation.y, _initialAngleR);
        }
    }
}
