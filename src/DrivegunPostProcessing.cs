/*
 * Plays a screen ripple through a post-process volume each time a completed drivegun event happens
 * inside the main camera's view. Awake takes the ripple setting from the volume's profile, and
 * listening follows OnEnable and OnDisable. An accepted event centres the ripple on its viewport
 * position and sets the volume weight to 1. It then tweens the amount out to _rippleAmount and
 * back and sets the weight to 0 when the tween completes. There is no cooldown, so every visible
 * event starts a tween.
 */
using UnityEngine;
using DG.Tweening;
using MoreMountains.Tools;
using UnityEngine.Rendering.PostProcessing;

namespace SelveRa.EvbeLia
{
    public class DrivegunPostProcessing : MonoBehaviour, MMEventListener<GameEvents.DrivegunEventCompleted>
    {
        #region Fields

        // Serialize
        [SerializeField] private float _rippleAmount = 10f;
        [SerializeField] private float _rippleDuration = 1f;
        private PostProcessVolume _ppEffectVolume;
        private RippleEffect _rippleEffect;

        #endregion

        #region MonoBehaviour Callbacks

        private void Awake()
        {
            _ppEffectVolume = GetComponent<PostProcessVolume>();
            _rippleEffect = _ppEffectVolume.profile.GetSetting<RippleEffect>();
        }

        private void OnEnable()
        {
            this.MMEventStartListening<GameEvents.DrivegunEventCompleted>();
        }

        private void OnDisable()
        {
            this.MMEventStopListening<GameEvents.DrivegunEventCompleted>();
        }
        #endregion

        #region Private Callbacks
        public void OnMMEvent(GameEvents.DrivegunEventCompleted eventType)
        {
            if (IsOnCamera(eventType.EventPosition))
            {
                // The centre is stored in viewport units, running from 0 to 1 across the view.
                _rippleEffect.CenterX.value = CameraManager.Instance.CameraMain.WorldToViewportPoint(eventType.EventPosition).x;
                _rippleEffect.CenterY.value = CameraManager.Instance.CameraMain.WorldToViewportPoint(eventType.EventPosition).y;
                _ppEffectVolume.weight = 1;
                // SetLoops(2, Yoyo) plays forward and then backward, so with the defaults the
                // amount reaches 10 after 1 second and returns to its start after 2.
                DOTween.To(() => _rippleEffect.Amount.value, x => _rippleEffect.Amount.value = x, _rippleAmount, _rippleDuration).SetLoops(2, LoopType.Yoyo).OnComplete(() =>
                {
                    _ppEffectVolume.weight = 0;
                });
            }
        }

        private bool IsOnCamera(Vector3 position)
        {
            Vector2 viewportPoint = CameraManager.Instance.CameraMain.WorldToViewportPoint(position);
            return (viewportPoint.x >= 0 && viewportPoint.x <= 1) && (viewportPoint.y >= 0 && viewportPoint.y <= 1);
        }
        #endregion
    }
}
