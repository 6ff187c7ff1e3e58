/*
 * Fades a heat distortion post-processing volume in when the component is enabled and out when it
 * is disabled, using DOTween. Each change animates both the volume's weight and the effect's
 * HeightScreenOnScreen over the same time and curve. With the defaults, on enable the weight rises
 * from 0 to 1 and the height from 0 to 0.1 over 5 seconds, and on disable both fall back to 0.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

namespace SelveRa.EvbeLia {
	public class HeatDistortionEffectTrigger : MonoBehaviour
	{
		[SerializeField] private PostProcessVolume _ppVolume;

		[SerializeField] [Range(0.0f, 1f)] private float _ppMaxWeight = 1.0f;
		[SerializeField] [Range(0.0f, 1f)] private float _ppMaxHeight = 0.1f;

		[Space]
		[SerializeField] [Min(0f)] private float _enableTime = 5f;
		[SerializeField] private AnimationCurve _enableCurve = new AnimationCurve();
		[Space]
		[SerializeField] [Min(0f)] private float _disableTime = 5f;
		[SerializeField] private AnimationCurve _disableCurve = new AnimationCurve();

		private Tween _tween;
		private HeatDistortionEffect _heatDistortionEffect;

		private void OnEnable()
		{
			_ppVolume.weight = 0;
			_tween?.Kill();
			_tween = DOTween.To(() => _ppVolume.weight, x => _ppVolume.weight = x, _ppMaxWeight, _enableTime)
				.SetEase(_enableCurve);

			if (_ppVolume != null)
			{
				if (_ppVolume.profile.TryGetSettings(out _heatDistortionEffect))
				{
					_heatDistortionEffect.HeightScreenOnScreen.value = 0;
					// The getter always returns 0, so the height tween starts from 0 rather than
					// from the current value, matching the reset just above.
					_tween = DOTween.To(() => 0, x => _heatDistortionEffect.HeightScreenOnScreen.value = x, _ppMaxHeight, _enableTime)
						.SetEase(_enableCurve);
				}
			}
		}
		private void OnDisable()
		{
			// The weight is set to its full value first, so the fade-out always covers the whole
			// range from _ppMaxWeight down to 0.
			_ppVolume.weight = _ppMaxWeight;
			_tween?.Kill();
			_tween = DOTween.To(() => _ppVolume.weight, x => _ppVolume.weight = x, 0, _disableTime)
				.SetEase(_disableCurve);

			if (_ppVolume != null)
			{
				if (_ppVolume.profile.TryGetSettings(out _heatDistortionEffect))
				{
					_heatDistortionEffect.HeightScreenOnScreen.value = _ppMaxHeight;
					_tween = DOTween.To(() => _ppMaxHeight, x => _heatDistortionEffect.HeightScreenOnScreen.value = x, 0, _disableTime)
						.SetEase(_disableCurve);
				}
			}
		}
	}
}
