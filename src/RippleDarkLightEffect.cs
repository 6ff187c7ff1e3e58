using System;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

namespace SelveRa.EvbeLia
{
	/// <summary>
	/// Post Processing Stack v2 settings for the ripple of a dark light event. DarkLightPostProcessing
	/// sets the centre in viewport coordinates and tweens Amount up and back.
	/// </summary>
	[Serializable]
	[PostProcess(typeof(RippleDarkLightRenderer), PostProcessEvent.AfterStack, "RippleDarkLightEffect", true)]
	public sealed class RippleDarkLightEffect : PostProcessEffectSettings
	{
		/// <summary>
		/// Strength of the distortion; 0 leaves the image untouched.
		/// </summary>
		public FloatParameter Amount = new FloatParameter { value = 0f };
		/// <summary>
		/// Centre of the ripple on the viewport, 0..1 like WorldToViewportPoint.
		/// </summary>
		[Range(0f, 1f)]
		public FloatParameter CenterX = new FloatParameter { value = .5f };
		[Range(0f, 1f)]
		public FloatParameter CenterY = new FloatParameter { value = .5f };
	}

	public sealed class RippleDarkLightRenderer : PostProcessEffectRenderer<RippleDarkLightEffect>
	{
		/// <summary>
		/// Copies the settings into shader properties and draws one fullscreen pass.
		/// </summary>
		public override void Render(PostProcessRenderContext context)
		{
			// Shader.Find gives null if this hidden shader is missing from the build.
			var sheet = context.propertySheets.Get(Shader.Find("Hidden/PostFX/RippleDarkLightEffect"));
			sheet.properties.SetFloat("_Amount", settings.Amount);
			sheet.properties.SetFloat("_CenterX", settings.CenterX);
			sheet.properties.SetFloat("_CenterY", settings.CenterY);
			context.command.BlitFullscreenTriangle(context.source, context.destination, sheet, 0);
		}
	}
}
