// Stand-in for the Limitless Glitch post-processing effects (LimitlessGlitch1/2/6/7/8): effect settings holding the parameters the game drives.
using System;
using UnityEngine.Rendering.PostProcessing;

[Serializable]
public sealed class LimitlessGlitch1 : PostProcessEffectSettings
{
    public FloatParameter amount = new FloatParameter { value = 1f };
}

[Serializable]
public sealed class LimitlessGlitch2 : PostProcessEffectSettings
{
    public FloatParameter intensity = new FloatParameter { value = 1f };
}

[Serializable]
public sealed class LimitlessGlitch6 : PostProcessEffectSettings
{
    public FloatParameter amount = new FloatParameter { value = 1f };
}

[Serializable]
public sealed class LimitlessGlitch7 : PostProcessEffectSettings
{
    public FloatParameter Fade = new FloatParameter { value = 1f };
}

[Serializable]
public sealed class LimitlessGlitch8 : PostProcessEffectSettings
{
    public FloatParameter alpha = new FloatParameter { value = 1f };
}
