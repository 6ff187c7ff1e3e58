using System;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

namespace SelveRa.EvbeLia
{
	/// <summary>
	/// Post Processing Stack v2 settings for the shock ripple (drive gun shots, cores, the final
	/// boss). The callers set the centre in viewport coordinates and tween Amount up and back to 0.
	/// </summary>
	[Serializable]
	[PostProcess(typeof(RippleRenderer), PostProcessEvent.AfterStack, "RippleEffect", true)]
	public sealed class RippleEffect : PostProcessEffectSettings
	{
		/// <summary>
		/// Strength of the distortion; 0 leaves the image untouched.
		/// </summary>
		public FloatParameter Amount = new FloatParameter { value = 0f };
		/// <summary>
		/// Centre of the waves on the viewport, 0..1 like WorldToViewportPoint.
		/// </summary>
		[Range(0f, 1f)]
		public FloatParameter CenterX = new FloatParameter { value = .5f };
		[Range(0f, 1f)]
		public FloatParameter CenterY = new FloatParameter { value = .5f };
		public FloatParameter WaveSpeed = new FloatParameter { value = 10f };
	}

	public sealed class RippleRenderer : PostProcessEffectRenderer<RippleEffect>
	{
		/// <summary>
		/// Copies the settings into shader properties and draws one fullscreen pass.
		/// </summary>
		public override void Render(PostProcessRenderContext context)
		{
			// Shader.Find gives null if this hidden shader is missing from the build.
			var sheet = context.propertySheets.Get(Shader.Find("Hidden/PostFX/RippleEffect"));
			sheet.properties.SetFloat("_Amount", settings.Amount);
			sheet.properties.SetFloat("_CenterX", settings.CenterX);
			sheet.properties.SetFloat("_CenterY", settings.CenterY);
			sheet.properties.SetFloat("_WaveSpeed", settings.WaveSpeed);
			context.command.BlitFullscreenTriangle(context.source, context.destination, sheet, 0);
		}
	}
}
