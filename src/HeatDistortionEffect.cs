/*
 * Settings for a full-screen heat distortion post-processing effect that runs after the
 * post-processing stack. HeatDistortionRenderer draws it and passes each parameter below to the
 * shader.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

namespace SelveRa.EvbeLia
{
	[Serializable]
	[PostProcess(typeof(HeatDistortionRenderer), PostProcessEvent.AfterStack, "HeatDistortionEffect", true)]
	public sealed class HeatDistortionEffect : PostProcessEffectSettings
	{
		public FloatParameter
				  NoiseStrengthX = new FloatParameter {value = .5f},
				  NoiseStrengthY = new FloatParameter {value = .5f},
				  Speed = new FloatParameter {value = 5f};

		/// <summary>
		/// This value is limited to the range 0 to 1 in the inspector and defaults to 0.15.
		/// </summary>
		[Range(0f, 1f)] public FloatParameter HeightScreenOnScreen = new FloatParameter {value = .15f};

		public TextureParameter NoiseTexture = new TextureParameter {value = null};
	}
}
