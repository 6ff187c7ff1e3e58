using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Experimental.Rendering.Universal;

namespace SelveRa.EvbeLia
{
	/// <summary>
	/// Fades the emitter dot lights and plays the death flash; every entry point kills the tweens
	/// already running so two fades never drive the same light at once.
	/// </summary>
	public class LaserSensorVisualEffects : MonoBehaviour 
	{
		#region Fields

		//The switch dot light time.
		[SerializeField, Tooltip("The switch dot light time.")]
		private float _switchLightTime = 0.5f;
		//The switch dot light curve.
		[SerializeField, Tooltip("The switch dot light curve.")]
		private AnimationCurve _switchLightCurve = new AnimationCurve();
		//The dot light sprite of top emitter.
		[SerializeField, Tooltip("The dot light sprite of top emitter.")]
		private SpriteRenderer _lightTopEmitter = default;
		//The dot light sprite of bottom emitter.
		[SerializeField, Tooltip("The dot light sprite of bottom emitter.")]
		private SpriteRenderer _lightBottomEmitter = default;

		[Header("Death effects")]
		//The particles systems of death effects.
		[SerializeField, Tooltip("The particles systems of death effects.")]
		private List<ParticleSystem> _deathParticles = new List<ParticleSystem>();
		//The flash light of death effects.
		[SerializeField, Tooltip("The flash light of death effects.")]
		private Light2D _deathFlash = default;
		//The switch off time of flash light.
		[SerializeField, Tooltip("The switch off time of flash light.")]
		private float _deathFlashTime = 0.3f;

		//The tween of switch curve.
		private Sequence _switchSequence = null;
		//The tween of death curve.
		private Tween _deathTween = null;

		#endregion 

		#region Methods

		/// <summary>
		/// Method that hides the death flash.
		/// </summary>
		private void Awake()
		{
			// The flash stays hidden until a death effect turns it on.
			_deathFlash.gameObject.SetActive(false);
		}

		/// <summary>
		/// Method that plays the death effects.
		/// </summary>
		public void PlayDeathEffects()
		{
			// Play the death particles.
			for (int i = 0; i < _deathParticles.Count; i++)
			{
				_deathParticles[i].Play();
			}

			// Kill if the tween is playing.
			if (_deathTween != null)
			{
				// A flash still fading is cut off and reset before the new one starts at full
				// intensity.
				_deathTween.Kill();
				_deathFlash.intensity = 0f;
				_deathFlash.gameObject.SetActive(false);
			}

			// Kill tween.
			if (_switchSequence != null)
			{
				// A death also stops any on or off fade, leaving the emitter lights at whatever
				// alpha they had reached.
				_switchSequence.Kill();
			}

			// Set the setup.
			_deathFlash.gameObject.SetActive(true);
			// Each flash restarts at intensity 1 and fades to 0 over the flash time, e.g. 0.3
			// seconds by default, then hides itself.
			_deathFlash.intensity = 1f;

			// Do tween.
			_deathTween = DOTween.To(() => { return _deathFlash.intensity; }, (float x) => { _deathFlash.intensity = x; }, 0f, _deathFlashTime).OnComplete(() => { _deathFlash.gameObject.SetActive(false); });
		}

		/// <summary>
		/// Method that switch on the laser.
		/// </summary>
		public void TurnOnLaser()
		{
			//Kill tween.
			if (_switchSequence != null)
			{
				// Killing leaves the lights at their current alpha, so the new fade starts from
				// there instead of from fully off.
				_switchSequence.Kill();
			}

			// Kill if the tween is playing.
			if (_deathTween != null)
			{
				// Switching the laser on or off also cancels a death flash in progress and hides
				// it right away.
				_deathTween.Kill();
				_deathFlash.intensity = 0f;
				_deathFlash.gameObject.SetActive(false);
			}

			// Create the sequence.
			_switchSequence= DOTween.Sequence();
			// Both emitters are inserted at time 0 so they fade together over the same duration
			// and curve.
			_switchSequence.Insert(0.0f, _lightBottomEmitter.DOFade(1f, _switchLightTime).SetEase(_switchLightCurve));
			_switchSequence.Insert(0.0f, _lightTopEmitter.DOFade(1f, _switchLightTime).SetEase(_switchLightCurve));
			_switchSequence.Play();
		}

		/// <summary>
		/// Method that switch off the laser.
		/// </summary>
		public void TurnOffLaser()
		{
			// Kill tween.
			if (_switchSequence != null)
			{
				_switchSequence.Kill();
			}

			// Kill if the tween is playing.
			if (_deathTween != null)
			{
				_deathTween.Kill();
				_deathFlash.intensity = 0f;
				_deathFlash.gameObject.SetActive(false);
			}

			// Create the sequence.
			_switchSequence = DOTween.Sequence();
			// Same as turning on, but fading both emitters to alpha 0.
			_switchSequence.Insert(0.0f, _lightBottomEmitter.DOFade(0f, _switchLightTime).SetEase(_switchLightCurve));
			_switchSequence.Insert(0.0f, _lightTopEmitter.DOFade(0f, _switchLightTime).SetEase(_switchLightCurve));
			_switchSequence.Play();
		}

		#endregion
	}
}
