/*
 * Plays a screen ripple through a post-process volume when a dark-light event lands inside the
 * main camera's view, at most once per cooldown. Awake takes the ripple setting from the volume's
 * profile, OnEnable and OnDisable start and stop listening for the event, and Update counts the
 * cooldown down. Each accepted event centres the ripple on the event's viewport position and
 * raises the volume weight. It then tweens the ripple amount out and back and finally drops the
 * weight to zero.
 */
using UnityEngine;
using DG.Tweening;
using MoreMountains.Tools;
using UnityEngine.Rendering.PostProcessing;

namespace SelveRa.EvbeLia
{
    public class DarkLightPostProcessing : MonoBehaviour, MMEventListener<GameEvents.DarkLightPostProcessEvent>
    {
        #region Fields

        // Serialize
        [SerializeField] private float _rippleAmount = 10f;
        [SerializeField] private float _rippleDuration = 1f;
        [SerializeField] private float _rippleCooldownTimer = 5f;
        private PostProcessVolume _ppEffectVolume;
        private RippleDarkLightEffect _rippleEffect;

        // Private
        private float _timer;

        #endregion

        #region MonoBehaviour Callbacks

        private void Awake()
        {
            _ppEffectVolume = GetComponent<PostProcessVolume>();
            _rippleEffect = _ppEffectVolume.profile.GetSetting<RippleDarkLightEffect>();
        }

        private void Update()
        {
            // Counts down only while positive, so the timer can end slightly below zero, which
            // still passes the check in OnMMEvent.
            if (_timer > 0)
                _timer -= Time.deltaTime;
        }

        private void OnEnable()
        {
            this.MMEventStartListening<GameEvents.DarkLightPostProcessEvent>();
        }

        private void OnDisable()
        {
            this.MMEventStopListening<GameEvents.DarkLightPostProcessEvent>();
        }
        #endregion

        #region Private Callbacks
        public void OnMMEvent(GameEvents.DarkLightPostProcessEvent eventType)
        {
            // Events off screen or during the cooldown are dropped, not queued.
            if (IsOnCamera(eventType.EventPosition) && _timer <= 0)
            {
                _timer = _rippleCooldownTimer;
                _rippleEffect.CenterX.value = CameraManager.Instance.CameraMain.WorldToViewportPoint(eventType.EventPosition).x;
                _rippleEffect.CenterY.value = CameraManager.Instance.CameraMain.WorldToViewportPoint(eventType.EventPosition).y;
                _ppEffectVolume.weight = 1;
                // Two yoyo loops run from the current amount to _rippleAmount and back, each
                // taking _rippleDuration. With the defaults of 10, 1 and a 5 second cooldown, the
                // ripple lasts 2 seconds and the next one is accepted 5 seconds after this one
                // starts.
                DOTween.To(() => _rippleEffect.Amount.value, x => _rippleEffect.Amount.value = x, _rippleAmount, _rippleDuration).SetLoops(2, LoopType.Yoyo).OnComplete(() =>
                {
                    _ppEffectVolume.weight = 0;
                });
            }
        }

        private bool IsOnCamera(Vector3 position)
        {
            Vector2 viewportPoint = CameraManager.Instance.CameraMain.WorldToViewportPoint(position);
            // Viewport coordinates run from 0 to 1 across the view, so points on the border count
            // as visible; the Vector2 conversion drops the depth value.
            return (viewportPoint.x >= 0 && viewportPoint.x <= 1) && (viewportPoint.y >= 0 && viewportPoint.y <= 1);
        }
        #endregion
    }
}
