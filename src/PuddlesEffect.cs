/*
 * Defines a post-processing effect for the Post Processing Stack. PuddlesEffect holds the tunable
 * parameters. Each time PuddlesRenderer renders, it copies them into a hidden shader's properties
 * and then draws the source over the destination through that shader's pass 0. The attribute runs
 * the effect before the built-in stack and allows it in the Scene view.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

namespace SelveRa.EvbeLia
{
	[Serializable]
	[PostProcess(typeof(PuddlesRenderer), PostProcessEvent.BeforeStack, "PuddlesEffect", true)]
	public sealed class PuddlesEffect : PostProcessEffectSettings
	{
		public ColorParameter MaskColor = new ColorParameter { value = new Color32(1, 0, 1, 1) };
		/// <summary>
		/// Range attributes only limit the inspector sliders; values assigned from code are not
		/// clamped.
		/// </summary>
		[Range(0, 1)]
		public FloatParameter Height = new FloatParameter{ value = .5f };
		[Range(0, 5)]
		public FloatParameter PondBrightness = new FloatParameter { value = 1 };
		public Vector2Parameter DistortionScale = new Vector2Parameter { value = new Vector2(1, 1) };
		[Range(0, 1)]
		public FloatParameter DistortionFactor = new FloatParameter { value = 0.1f };
		[Range(0, 200)]
		public FloatParameter DistortionSpeed = new FloatParameter { value = 1 };
		[Range(0, .999f)]
		public FloatParameter ZeroChannelSensibility = new FloatParameter { value = .1f };
		[Range(0, .999f)]
		public FloatParameter OneChannelsMaxDifference = new FloatParameter { value = .1f };
	}

	public sealed class PuddlesRenderer : PostProcessEffectRenderer<PuddlesEffect>
	{
		public override void Render(PostProcessRenderContext context)
		{
			// The shader is looked up by name on every Render call, and each property name below
			// must match one the shader declares.
			var sheet = context.propertySheets.Get(Shader.Find("Hidden/PostFX/PuddlesEffect"));

			// Use properties from settings
			sheet.properties.SetColor("_MaskColor", settings.MaskColor);
			sheet.properties.SetFloat("_Height", settings.Height);
			sheet.properties.SetFloat("_PondBrightness", settings.PondBrightness);
			sheet.properties.SetVector("_DistortionScale", settings.DistortionScale);
			sheet.properties.SetFloat("_DistortionFactor", settings.DistortionFactor);
			sheet.properties.SetFloat("_DistortionSpeed", settings.DistortionSpeed);
			sheet.properties.SetFloat("_ZeroChannelSensibility", settings.ZeroChannelSensibility);
			sheet.properties.SetFloat("_OneChannelsMaxDifference", settings.OneChannelsMaxDifference);

			RuntimeUtilities.BlitFullscreenTriangle(context.command, context.source, context.destination, sheet, 0);
		}
	}
}
