/*
 * Slides a pressure plate's button with DOTween between a released and a pressed world position,
 * both recorded once at Start; Press and Release only move the button and leave both lights as
 * Start set them.
 */
using UnityEngine;
using UnityEngine.Experimental.Rendering.Universal;
using DG.Tweening;

namespace SelveRa.EvbeLia
{
    public class PressurePlateVisualEffects : MonoBehaviour
    {
        [SerializeField] Transform _button;
        [SerializeField] Transform _pressedTransform;
        [SerializeField] float _timeToMove = .3f;
        [SerializeField] Light2D _baseLight, _pressedLight;

        Vector3 _releasePosition, _pressedPosition;

        private void Start()
        {
            InitializePressurePlate();
        }

        void InitializePressurePlate()
        {
            _button.transform.localPosition = Vector3.zero;
            _releasePosition = _button.transform.position;
            _pressedPosition = _pressedTransform.position;
            _baseLight.intensity = 1f;
            _pressedLight.intensity = 0f;
        }

        public void Press()
        {
            // Killing the running tween lets a press cut off a release midway, and the new move
            // starts wherever the button stopped.
            _button.DOKill();
            _button.DOMove(_pressedPosition, _timeToMove);
        }

        public void Release()
        {
            _button.DOKill();
            _button.DOMove(_releasePosition, _timeToMove);
        }
    }
}
