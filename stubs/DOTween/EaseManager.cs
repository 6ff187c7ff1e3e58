// Stand-in for DOTween (DG.Tweening): the ease equations (Penner eases, Back/Elastic overshoot and period, Flash).
using System;
using UnityEngine;

namespace DG.Tweening.Core
{
    internal static class EaseManager
    {
        const float PiOver2 = (float)(Math.PI / 2);
        const float TwoPi = (float)(Math.PI * 2);

        /// <summary>Eased percentage for a linear percentage t (0..1).</summary>
        public static float Evaluate(Ease ease, AnimationCurve curve, float t, float overshoot, float period)
        {
            if (t <= 0f && ease != Ease.INTERNAL_Custom) return 0f;
            if (t >= 1f && ease != Ease.INTERNAL_Custom && ease < Ease.Flash) return 1f;
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return 1f - (float)Math.Cos(t * PiOver2);
                case Ease.OutSine: return (float)Math.Sin(t * PiOver2);
                case Ease.InOutSine: return -0.5f * ((float)Math.Cos(Math.PI * t) - 1f);
                case Ease.InQuad: return t * t;
                case Ease.Unset:
                case Ease.OutQuad: return -t * (t - 2f);
                case Ease.InOutQuad: return t < 0.5f ? 2f * t * t : -1f + (4f - 2f * t) * t;
                case Ease.InCubic: return t * t * t;
                case Ease.OutCubic: { float u = t - 1f; return u * u * u + 1f; }
                case Ease.InOutCubic: return t < 0.5f ? 4f * t * t * t : (t - 1f) * (2f * t - 2f) * (2f * t - 2f) + 1f;
                case Ease.InQuart: return t * t * t * t;
                case Ease.OutQuart: { float u = t - 1f; return 1f - u * u * u * u; }
                case Ease.InOutQuart: { if (t < 0.5f) return 8f * t * t * t * t; float u = t - 1f; return 1f - 8f * u * u * u * u; }
                case Ease.InQuint: return t * t * t * t * t;
                case Ease.OutQuint: { float u = t - 1f; return 1f + u * u * u * u * u; }
                case Ease.InOutQuint: { if (t < 0.5f) return 16f * t * t * t * t * t; float u = t - 1f; return 1f + 16f * u * u * u * u * u; }
                case Ease.InExpo: return (float)Math.Pow(2, 10 * (t - 1f));
                case Ease.OutExpo: return 1f - (float)Math.Pow(2, -10 * t);
                case Ease.InOutExpo:
                    return t < 0.5f ? 0.5f * (float)Math.Pow(2, 20 * t - 10) : 1f - 0.5f * (float)Math.Pow(2, -20 * t + 10);
                case Ease.InCirc: return 1f - (float)Math.Sqrt(1f - t * t);
                case Ease.OutCirc: { float u = t - 1f; return (float)Math.Sqrt(1f - u * u); }
                case Ease.InOutCirc:
                    return t < 0.5f ? 0.5f * (1f - (float)Math.Sqrt(1f - 4f * t * t))
                                    : 0.5f * ((float)Math.Sqrt(1f - (2f * t - 2f) * (2f * t - 2f)) + 1f);
                case Ease.InElastic: return Elastic(t, overshoot, period, 0);
                case Ease.OutElastic: return Elastic(t, overshoot, period, 1);
                case Ease.InOutElastic: return Elastic(t, overshoot, period, 2);
                case Ease.InBack: return t * t * ((overshoot + 1f) * t - overshoot);
                case Ease.OutBack: { float u = t - 1f; return u * u * ((overshoot + 1f) * u + overshoot) + 1f; }
                case Ease.InOutBack:
                {
                    float s = overshoot * 1.525f;
                    float u = t * 2f;
                    if (u < 1f) return 0.5f * (u * u * ((s + 1f) * u - s));
                    u -= 2f;
                    return 0.5f * (u * u * ((s + 1f) * u + s) + 2f);
                }
                case Ease.InBounce: return 1f - OutBounce(1f - t);
                case Ease.OutBounce: return OutBounce(t);
                case Ease.InOutBounce: return t < 0.5f ? 0.5f * (1f - OutBounce(1f - 2f * t)) : 0.5f * OutBounce(2f * t - 1f) + 0.5f;
                case Ease.Flash: return Flash(t, overshoot, period);
                case Ease.InFlash: return Flash(t * t, overshoot, period);
                case Ease.OutFlash: return Flash(-t * (t - 2f), overshoot, period);
                case Ease.InOutFlash: return Flash(t < 0.5f ? 2f * t * t : -1f + (4f - 2f * t) * t, overshoot, period);
                case Ease.INTERNAL_Zero: return 1f;
                // The curve is sampled at t itself, unlike DOTween, which scales t by the time of
                // the curve's last key, so a curve that does not end at time 1 plays differently
                // here; a null curve gives linear t.
                case Ease.INTERNAL_Custom: return curve != null ? curve.Evaluate(t) : t;
            }
            return t;
        }

        static float OutBounce(float t)
        {
            if (t < 1f / 2.75f) return 7.5625f * t * t;
            if (t < 2f / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
            if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
            t -= 2.625f / 2.75f;
            return 7.5625f * t * t + 0.984375f;
        }

        // mode 0 = in, 1 = out, 2 = in-out. The amplitude is easeOvershootOrAmplitude, the period easePeriod (0 = default).
        static float Elastic(float t, float amplitude, float period, int mode)
        {
            if (period == 0f) period = mode == 2 ? 0.3f * 1.5f : 0.3f;
            float s;
            if (amplitude < 1f) { amplitude = 1f; s = period / 4f; }
            else s = period / TwoPi * (float)Math.Asin(1f / amplitude);
            if (mode == 0)
            {
                t -= 1f;
                return -(amplitude * (float)Math.Pow(2, 10 * t) * (float)Math.Sin((t - s) * TwoPi / period));
            }
            if (mode == 1)
                return amplitude * (float)Math.Pow(2, -10 * t) * (float)Math.Sin((t - s) * TwoPi / period) + 1f;
            float u = t * 2f - 1f;
            if (u < 0f)
                return -0.5f * (amplitude * (float)Math.Pow(2, 10 * u) * (float)Math.Sin((u - s) * TwoPi / period));
            return amplitude * (float)Math.Pow(2, -10 * u) * (float)Math.Sin((u - s) * TwoPi / period) * 0.5f + 1f;
        }

        // Flashes between start (0) and end (1): easeOvershootOrAmplitude is the number of flashes (an even number
        // ends on the start value, an odd one on the end value), easePeriod (-1..1) makes the flashes weaker (<0) or
        // stronger (>0) as the tween goes on.
        static float Flash(float t, float overshoot, float period)
        {
            int steps = Math.Max(1, (int)Math.Ceiling(overshoot));
            float stepDuration = 1f / steps;
            int index = Math.Min(steps - 1, (int)(t / stepDuration));
            float local = (t - index * stepDuration) / stepDuration;
            float value = index % 2 == 0 ? local : 1f - local;
            float final = steps % 2 == 1 ? 1f : 0f;
            float amplitude = Math.Max(0f, 1f + period * t);
            value = final + (value - final) * amplitude;
            return value;
        }
    }
}
