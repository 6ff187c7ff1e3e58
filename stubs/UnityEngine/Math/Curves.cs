// Stand-in for UnityEngine (math): AnimationCurve, Keyframe, WrapMode, Gradient, GradientColorKey, GradientAlphaKey.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Unity's WrapMode also has Once and Clamp, both 1; this stub has only these four members.
    /// </summary>
    public enum WrapMode { Loop = 2, PingPong = 4, Default = 0, ClampForever = 8 }

    [Serializable]
    public struct Keyframe
    {
        public float time;
        public float value;
        public float inTangent;
        public float outTangent;
        public float inWeight;
        public float outWeight;

        public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }
        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent;
            inWeight = 1f / 3f; outWeight = 1f / 3f;
        }
    }

    [Serializable]
    public class AnimationCurve
    {
        /// <summary>
        /// Unity's AnimationCurve exposes keys, length and AddKey; this stub has none of them. Keys
        /// enter only through the constructors and MoveKey.
        /// </summary>
        private List<Keyframe> m_Keys = new List<Keyframe>();

        public WrapMode preWrapMode = WrapMode.ClampForever;
        public WrapMode postWrapMode = WrapMode.ClampForever;

        public AnimationCurve() { }
        public AnimationCurve(params Keyframe[] keys) { if (keys != null) { m_Keys.AddRange(keys); Sort(); } }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd) return new AnimationCurve(new Keyframe(timeStart, valueStart));
            float slope = (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, slope), new Keyframe(timeEnd, valueEnd, slope, 0f));
        }
        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd) return new AnimationCurve(new Keyframe(timeStart, valueStart));
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, 0f), new Keyframe(timeEnd, valueEnd, 0f, 0f));
        }
        public static AnimationCurve Constant(float timeStart, float timeEnd, float value)
            => new AnimationCurve(new Keyframe(timeStart, value, 0f, 0f), new Keyframe(timeEnd, value, 0f, 0f));

        public int MoveKey(int index, Keyframe key)
        {
            if (index < 0 || index >= m_Keys.Count) throw new ArgumentOutOfRangeException(nameof(index));
            m_Keys[index] = key;
            Sort();
            return m_Keys.IndexOf(key);
        }

        private void Sort() { m_Keys.Sort((a, b) => a.time.CompareTo(b.time)); }

        public float Evaluate(float time)
        {
            int n = m_Keys.Count;
            if (n == 0) return 0f;
            if (n == 1) return m_Keys[0].value;
            float start = m_Keys[0].time, end = m_Keys[n - 1].time, len = end - start;
            if (time < start) time = Wrap(time, start, len, preWrapMode);
            else if (time > end) time = Wrap(time, start, len, postWrapMode);
            if (time <= start) return m_Keys[0].value;
            if (time >= end) return m_Keys[n - 1].value;

            int i = 0;
            while (i < n - 2 && time >= m_Keys[i + 1].time) i++;
            Keyframe k0 = m_Keys[i], k1 = m_Keys[i + 1];
            float dt = k1.time - k0.time;
            if (dt <= 0f) return k1.value;
            if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent)) return k0.value;
            float t = (time - k0.time) / dt;
            float t2 = t * t, t3 = t2 * t;
            // Keyframe weights play no part in this Hermite blend. Unity's Keyframe also has a
            // weightedMode, and when it is set Unity uses the weights; this stub's Keyframe has no
            // weightedMode.
            float h00 = 2f * t3 - 3f * t2 + 1f, h10 = t3 - 2f * t2 + t, h01 = -2f * t3 + 3f * t2, h11 = t3 - t2;
            return h00 * k0.value + h10 * dt * k0.outTangent + h01 * k1.value + h11 * dt * k1.inTangent;
        }

        private static float Wrap(float time, float start, float len, WrapMode mode)
        {
            if (len <= 0f) return start;
            switch (mode)
            {
                case WrapMode.Loop: return start + Mathf.Repeat(time - start, len);
                case WrapMode.PingPong: return start + Mathf.PingPong(time - start, len);
                default: return time;
            }
        }
    }

    public enum GradientMode { Blend = 0, Fixed = 1 }

    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    [Serializable]
    public class Gradient
    {
        private GradientColorKey[] m_ColorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        private GradientAlphaKey[] m_AlphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public GradientMode mode = GradientMode.Blend;

        /// <summary>
        /// Unity accepts at most eight keys of each kind in a Gradient; this stub stores as many as
        /// it is given.
        /// </summary>
        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            m_ColorKeys = SortC(colorKeys);
            m_AlphaKeys = SortA(alphaKeys);
        }

        private static GradientColorKey[] SortC(GradientColorKey[] k)
        {
            var c = (GradientColorKey[])(k ?? new GradientColorKey[0]).Clone();
            Array.Sort(c, (a, b) => a.time.CompareTo(b.time));
            return c;
        }
        private static GradientAlphaKey[] SortA(GradientAlphaKey[] k)
        {
            var c = (GradientAlphaKey[])(k ?? new GradientAlphaKey[0]).Clone();
            Array.Sort(c, (a, b) => a.time.CompareTo(b.time));
            return c;
        }

        public Color Evaluate(float time)
        {
            time = Mathf.Clamp01(time);
            Color c = Color.white;
            int n = m_ColorKeys.Length;
            if (n > 0)
            {
                if (time <= m_ColorKeys[0].time) c = m_ColorKeys[0].color;
                else if (time >= m_ColorKeys[n - 1].time) c = m_ColorKeys[n - 1].color;
                else
                {
                    for (int i = 0; i < n - 1; i++)
                    {
                        var a = m_ColorKeys[i]; var b = m_ColorKeys[i + 1];
                        if (time >= a.time && time <= b.time)
                        {
                            if (mode == GradientMode.Fixed) { c = b.color; break; }
                            float f = b.time > a.time ? (time - a.time) / (b.time - a.time) : 1f;
                            c = Color.LerpUnclamped(a.color, b.color, f);
                            break;
                        }
                    }
                }
            }
            float alpha = 1f;
            int m = m_AlphaKeys.Length;
            if (m > 0)
            {
                if (time <= m_AlphaKeys[0].time) alpha = m_AlphaKeys[0].alpha;
                else if (time >= m_AlphaKeys[m - 1].time) alpha = m_AlphaKeys[m - 1].alpha;
                else
                {
                    for (int i = 0; i < m - 1; i++)
                    {
                        var a = m_AlphaKeys[i]; var b = m_AlphaKeys[i + 1];
                        if (time >= a.time && time <= b.time)
                        {
                            if (mode == GradientMode.Fixed) { alpha = b.alpha; break; }
                            float f = b.time > a.time ? (time - a.time) / (b.time - a.time) : 1f;
                            alpha = a.alpha + (b.alpha - a.alpha) * f;
                            break;
                        }
                    }
                }
            }
            c.a = alpha;
            return c;
        }
    }
}
