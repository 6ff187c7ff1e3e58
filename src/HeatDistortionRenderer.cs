/*
 * Draws the heat distortion by copying the effect's settings into a property sheet for the hidden
 * shader. It then blits the source image to the destination through pass 0 of that shader.
 */
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

namespace SelveRa.EvbeLia {
    public sealed class HeatDistortionRenderer : PostProcessEffectRenderer<HeatDistortionEffect>
    {
        public override void Render(PostProcessRenderContext context)
        {
            var sheet = context.propertySheets.Get(Shader.Find("Hidden/PostFX/HeatDistortionEffect"));
            sheet.properties.SetFloat("_NoiseStrengthX", settings.NoiseStrengthX);
            sheet.properties.SetFloat("_NoiseStrengthY", settings.NoiseStrengthY);
            sheet.properties.SetFloat("_Speed", settings.Speed);
            // HeightScreenOnScreen is sent under the shader name _HeightEffectOnScreen. Each
            // string here must match a property name in the shader.
            sheet.properties.SetFloat("_HeightEffectOnScreen", settings.HeightScreenOnScreen);
            sheet.properties.SetTexture("_NoiseTexture",settings.NoiseTexture);
            context.command.BlitFullscreenTriangle(context.source, context.destination, sheet, 0);
        }
    }
}
