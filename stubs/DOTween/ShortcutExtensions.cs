// Stand-in for DOTween (DG.Tweening): the shortcut extensions (Transform, RectTransform, SpriteRenderer, UI, TextMeshPro, Material).
using System;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    internal static class Shortcut
    {
        internal static TweenerCore<float, float, FloatOptions> MakeFloat(object target, DOGetter<float> g, DOSetter<float> s, float end, float duration)
        {
            var t = new TweenerCore<float, float, FloatOptions>(g, s, end, duration);
            t.target = target;
            return t;
        }

        internal static TweenerCore<Vector3, Vector3, VectorOptions> MakeVector3(object target, DOGetter<Vector3> g, DOSetter<Vector3> s, Vector3 end, float duration, bool snapping)
        {
            var t = new TweenerCore<Vector3, Vector3, VectorOptions>(g, s, end, duration);
            t.target = target;
            t.snapping = snapping;
            t.plugOptions.snapping = snapping;
            return t;
        }

        internal static TweenerCore<Color, Color, ColorOptions> MakeColor(object target, DOGetter<Color> g, DOSetter<Color> s, Color end, float duration)
        {
            var t = new TweenerCore<Color, Color, ColorOptions>(g, s, end, duration);
            t.target = target;
            return t;
        }

        /// <summary>Tweens the alpha only of a color property (the other channels keep their current values).</summary>
        internal static TweenerCore<Color, Color, ColorOptions> Fade(object target, DOGetter<Color> g, DOSetter<Color> s, float endAlpha, float duration)
        {
            var t = DOTween.ToAlpha(g, s, endAlpha, duration);
            t.target = target;
            t.setter = c =>
            {
                Color current = g();
                current.a = c.a;
                s(current);
            };
            return t;
        }

        /// <summary>Tweens one axis of a Vector3 property.</summary>
        internal static TweenerCore<float, float, FloatOptions> Axis(object target, Func<Vector3> g, Action<Vector3> s, int axis, float end, float duration, bool snapping)
        {
            var t = MakeFloat(target, () =>
            {
                Vector3 p = g();
                return axis == 0 ? p.x : axis == 1 ? p.y : p.z;
            }, v =>
            {
                Vector3 p = g();
                if (axis == 0) p.x = v;
                else if (axis == 1) p.y = v;
                else p.z = v;
                s(p);
            }, end, duration);
            t.snapping = snapping;
            t.toStartValue = o => { Vector3 p = (Vector3)o; return axis == 0 ? p.x : axis == 1 ? p.y : p.z; };
            return t;
        }

        /// <summary>Euler rotation: Fast takes the shortest way, FastBeyond360 the given angles, the AxisAdd modes add them.</summary>
        internal static TweenerCore<Quaternion, Vector3, QuaternionOptions> Rotation(object target, DOGetter<Quaternion> g, DOSetter<Quaternion> s, Vector3 end, float duration, RotateMode mode)
        {
            var t = new TweenerCore<Quaternion, Vector3, QuaternionOptions>(g, s, end, duration, q => q.eulerAngles, v => Quaternion.Euler(v));
            t.target = target;
            t.plugOptions.rotateMode = mode;
            t.adjustEnd = (start, e) =>
            {
                switch (mode)
                {
                    case RotateMode.Fast:
                        return new Vector3(start.x + ShortestDelta(start.x, e.x), start.y + ShortestDelta(start.y, e.y), start.z + ShortestDelta(start.z, e.z));
                    // Both add modes sum the Euler angles here and so behave alike, unlike
                    // DOTween, which rotates by the added angles about the world axes or the local
                    // axes respectively.
                    case RotateMode.WorldAxisAdd:
                    case RotateMode.LocalAxisAdd:
                        return new Vector3(start.x + e.x, start.y + e.y, start.z + e.z);
                    default:
                        return e;
                }
            };
            return t;
        }

        static float ShortestDelta(float from, float to)
        {
            float d = (to - from) % 360f;
            if (d > 180f) d -= 360f;
            else if (d < -180f) d += 360f;
            return d;
        }

        /// <summary>A punch: shakes around the start value along the punch vector and comes back to it.</summary>
        internal static TweenerCore<Vector3, Vector3, VectorOptions> Punch(object target, DOGetter<Vector3> g, DOSetter<Vector3> s, Vector3 punch, float duration, int vibrato, float elasticity, bool snapping)
        {
            // The punch here is a damped sine evaluated each frame with a Linear ease, unlike
            // DOTween, which builds a punch as a path of waypoints with their own durations.
            var t = MakeVector3(target, g, s, punch, duration, snapping);
            t.easeType = Ease.Linear;
            if (elasticity < 0f) elasticity = 0f;
            if (elasticity > 1f) elasticity = 1f;
            int halfSwings = Math.Max(1, vibrato);
            t.adjustEnd = (start, p) => new Vector3(start.x + p.x, start.y + p.y, start.z + p.z);
            t.evaluate = (start, end, e) =>
            {
                float f = (1f - e) * (float)Math.Sin(e * Math.PI * halfSwings);
                if (f < 0f) f *= elasticity;
                return new Vector3(start.x + (end.x - start.x) * f, start.y + (end.y - start.y) * f, start.z + (end.z - start.z) * f);
            };
            return t;
        }
    }

    public static class ShortcutExtensions
    {
        // Transform

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
            => Shortcut.MakeVector3(target, () => target.position, v => target.position = v, endValue, duration, snapping);

        /// <summary>
        /// Returns a float tweener over one axis, unlike DOTween, whose DOMoveX/Y/Z, local-move and
        /// scale-axis shortcuts return a Vector3 tweener constrained to that axis; ChangeStartValue
        /// here takes a Vector3 and keeps its matching axis.
        /// </summary>
        public static TweenerCore<float, float, FloatOptions> DOMoveX(this Transform target, float endValue, float duration, bool snapping = false)
            => Shortcut.Axis(target, () => target.position, v => target.position = v, 0, endValue, duration, snapping);

        public static TweenerCore<float, float, FloatOptions> DOMoveY(this Transform target, float endValue, float duration, bool snapping = false)
            => Shortcut.Axis(target, () => target.position, v => target.position = v, 1, endValue, duration, snapping);

        public static TweenerCore<float, float, FloatOptions> DOMoveZ(this Transform target, float endValue, float duration, bool snapping = false)
            => Shortcut.Axis(target, () => target.position, v => target.position = v, 2, endValue, duration, snapping);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
            => Shortcut.MakeVector3(target, () => target.localPosition, v => target.localPosition = v, endValue, duration, snapping);

        public static TweenerCore<float, float, FloatOptions> DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
            => Shortcut.Axis(target, () => target.localPosition, v => target.localPosition = v, 0, endValue, duration, snapping);

        public static TweenerCore<float, float, FloatOptions> DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
            => Shortcut.Axis(target, () => target.localPosition, v => target.localPosition = v, 1, endValue, duration, snapping);

        public static TweenerCore<float, float, FloatOptions> DOLocalMoveZ(this Transform target, float endValue, float duration, bool snapping = false)
            => Shortcut.Axis(target, () => target.localPosition, v => target.localPosition = v, 2, endValue, duration, snapping);

        public static TweenerCore<Quaternion, Vector3, QuaternionOptions> DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
            => Shortcut.Rotation(target, () => target.rotation, q => target.rotation = q, endValue, duration, mode);

        public static TweenerCore<Quaternion, Vector3, QuaternionOptions> DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
            => Shortcut.Rotation(target, () => target.localRotation, q => target.localRotation = q, endValue, duration, mode);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, Vector3 endValue, float duration)
            => Shortcut.MakeVector3(target, () => target.localScale, v => target.localScale = v, endValue, duration, false);

        public static TweenerCore<float, float, FloatOptions> DOScaleX(this Transform target, float endValue, float duration)
            => Shortcut.Axis(target, () => target.localScale, v => target.localScale = v, 0, endValue, duration, false);

        public static TweenerCore<float, float, FloatOptions> DOScaleY(this Transform target, float endValue, float duration)
            => Shortcut.Axis(target, () => target.localScale, v => target.localScale = v, 1, endValue, duration, false);

        public static Tweener DOPunchPosition(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f, bool snapping = false)
            => Shortcut.Punch(target, () => target.localPosition, v => target.localPosition = v, punch, duration, vibrato, elasticity, snapping);

        public static Tweener DOPunchRotation(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
            => Shortcut.Punch(target, () => target.localEulerAngles, v => target.localRotation = Quaternion.Euler(v), punch, duration, vibrato, elasticity, false);

        // Any component / material: kill the tweens that have it as target or id

        public static int DOKill(this Component target, bool complete = false) => DOTween.Kill(target, complete);

        // RectTransform

        public static TweenerCore<Vector2, Vector2, VectorOptions> DOSizeDelta(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            var t = new TweenerCore<Vector2, Vector2, VectorOptions>(() => target.sizeDelta, v => target.sizeDelta = v, endValue, duration);
            t.target = target;
            t.snapping = snapping;
            return t;
        }

        // Material

        public static TweenerCore<float, float, FloatOptions> DOFloat(this Material target, float endValue, int propertyID, float duration)
            => Shortcut.MakeFloat(target, () => target.GetFloat(propertyID), v => target.SetFloat(propertyID, v), endValue, duration);
    }

    public static class DOTweenModuleSprite
    {
        public static TweenerCore<Color, Color, ColorOptions> DOColor(this SpriteRenderer target, Color endValue, float duration)
            => Shortcut.MakeColor(target, () => target.color, c => target.color = c, endValue, duration);

        public static TweenerCore<Color, Color, ColorOptions> DOFade(this SpriteRenderer target, float endValue, float duration)
            => Shortcut.Fade(target, () => target.color, c => target.color = c, endValue, duration);
    }

    public static class DOTweenModuleUI
    {
        public static TweenerCore<Color, Color, ColorOptions> DOFade(this Graphic target, float endValue, float duration)
            => Shortcut.Fade(target, () => target.color, c => target.color = c, endValue, duration);
    }

    public static class ShortcutExtensionsTMPText
    {
        public static TweenerCore<Color, Color, ColorOptions> DOFade(this TMPro.TMP_Text target, float endValue, float duration)
            => Shortcut.Fade(target, () => target.color, c => target.color = c, endValue, duration);
    }
}
