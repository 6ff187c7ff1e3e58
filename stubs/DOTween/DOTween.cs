// Stand-in for DOTween (DG.Tweening): the DOTween entry points, DOVirtual and the frame-driven tween manager.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
    public interface IDOTweenInit
    {
        IDOTweenInit SetCapacity(int tweenersCapacity, int sequencesCapacity);
    }

    public class DOTween
    {
        /// <summary>Global time scale applied to every tween.</summary>
        public static float timeScale = 1f;

        sealed class InitSettings : IDOTweenInit
        {
            public IDOTweenInit SetCapacity(int tweenersCapacity, int sequencesCapacity)
            {
                // Tweener and sequence capacities are summed into one list capacity, unlike
                // DOTween, which reserves the two separately; the capacity here only grows, never
                // shrinks.
                TweenManager.SetCapacity(tweenersCapacity + sequencesCapacity);
                return this;
            }
        }

        /// <summary>
        /// Both arguments are ignored in this stub, unlike DOTween, where they turn recycling and
        /// safe mode on or off; each call only returns a new settings object.
        /// </summary>
        public static IDOTweenInit Init(bool? recycleAllByDefault = null, bool? useSafeMode = null) => new InitSettings();

        public static TweenerCore<float, float, FloatOptions> To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
            => new TweenerCore<float, float, FloatOptions>(getter, setter, endValue, duration);

        public static TweenerCore<int, int, NoOptions> To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration)
            => new TweenerCore<int, int, NoOptions>(getter, setter, endValue, duration);

        public static TweenerCore<Vector3, Vector3, VectorOptions> To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
            => new TweenerCore<Vector3, Vector3, VectorOptions>(getter, setter, endValue, duration);

        public static TweenerCore<Color, Color, ColorOptions> To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
            => new TweenerCore<Color, Color, ColorOptions>(getter, setter, endValue, duration);

        /// <summary>Tweens only the alpha of a color.</summary>
        public static TweenerCore<Color, Color, ColorOptions> ToAlpha(DOGetter<Color> getter, DOSetter<Color> setter, float endValue, float duration)
        {
            var t = new TweenerCore<Color, Color, ColorOptions>(getter, setter, new Color(0f, 0f, 0f, endValue), duration);
            t.plugOptions.alphaOnly = true;
            t.adjustEnd = (start, end) => new Color(start.r, start.g, start.b, end.a);
            return t;
        }

        public static Sequence Sequence() => new Sequence();

        public static int Kill(object targetOrId, bool complete = false)
        {
            int n = 0;
            foreach (Tween t in TweenManager.Filter(targetOrId, false))
            {
                t.DoKill(complete);
                n++;
            }
            return n;
        }

        public static bool IsTweening(object targetOrId, bool alsoCheckIfIsPlaying = false)
            => TweenManager.Filter(targetOrId, alsoCheckIfIsPlaying).Count > 0;

        /// <summary>The active tweens with this target, or null if there are none.</summary>
        public static List<Tween> TweensByTarget(object target, bool playingOnly = false)
        {
            List<Tween> list = TweenManager.Filter(target, playingOnly, byId: false);
            return list.Count > 0 ? list : null;
        }

        /// <summary>The active tweens with this id, or null if there are none.</summary>
        public static List<Tween> TweensById(object id, bool playingOnly = false)
        {
            List<Tween> list = TweenManager.Filter(id, playingOnly, byTarget: false);
            return list.Count > 0 ? list : null;
        }
    }

    public static class DOVirtual
    {
        /// <summary>Calls back after a delay (unscaled by default).</summary>
        public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true)
        {
            Sequence s = DOTween.Sequence();
            s.AppendInterval(delay).AppendCallback(callback).SetUpdate(UpdateType.Normal, ignoreTimeScale);
            return s;
        }
    }
}

namespace DG.Tweening.Core
{
    /// <summary>Keeps the root tweens and advances them in the engine loop's PostUpdate.</summary>
    internal static class TweenManager
    {
        static List<Tween> _tweens = new List<Tween>();
        static readonly List<Tween> _pending = new List<Tween>();

        internal static void SetCapacity(int capacity)
        {
            if (capacity > _tweens.Capacity) _tweens.Capacity = capacity;
        }

        internal static void AddTween(Tween t)
        {
            t.createdFrame = Time.frameCount;
            _pending.Add(t);
            // re-subscribing keeps a single handler even if the loop was reset in between
            EngineLoop.PostUpdate -= Update;
            EngineLoop.PostUpdate += Update;
            EngineLoop.OnReset -= Clear;
            EngineLoop.OnReset += Clear;
        }

        /// <summary>Drops every tween without callbacks (the loop was reset).</summary>
        static void Clear()
        {
            foreach (Tween t in _tweens) t.active = false;
            foreach (Tween t in _pending) t.active = false;
            _tweens.Clear();
            _pending.Clear();
            DOTween.timeScale = 1f;
        }

        static void Update()
        {
            float dt = Time.deltaTime * DOTween.timeScale;
            float udt = Time.unscaledDeltaTime * DOTween.timeScale;
            int frame = Time.frameCount;
            foreach (Tween t in _pending)
                if (t.active && !t.isSequenced) _tweens.Add(t);
            _pending.Clear();
            Tween[] current = _tweens.ToArray();
            foreach (Tween t in current)
            {
                // a tween starts in the frame after the one it was created in
                if (!t.active || t.isSequenced || t.updateType == UpdateType.Manual || t.createdFrame >= frame) continue;
                try
                {
                    // Late and Fixed tweens are advanced here with the frame delta, just like
                    // Normal ones, unlike DOTween, which moves them in LateUpdate and in
                    // FixedUpdate with the fixed delta; only Manual tweens are left out.
                    t.Update(t.isIndependentUpdate ? udt : dt);
                }
                catch (Exception e)
                {
                    Debug.LogError(e.ToString());
                }
            }
            _tweens.RemoveAll(t => !t.active || t.isSequenced);
        }

        /// <summary>Active root tweens whose id or target is the given object (none for null).</summary>
        internal static List<Tween> Filter(object targetOrId, bool playingOnly, bool byId = true, bool byTarget = true)
        {
            var result = new List<Tween>();
            if (targetOrId == null) return result;
            foreach (List<Tween> list in new[] { _tweens, _pending })
                foreach (Tween t in list)
                {
                    if (!t.active || t.isSequenced) continue;
                    if (playingOnly && !t.isPlaying) continue;
                    bool match = (byId && t.id != null && t.id.Equals(targetOrId))
                                 || (byTarget && t.target != null && ReferenceEquals(t.target, targetOrId));
                    if (!match) continue;
                    if (!result.Contains(t)) result.Add(t);
                }
            return result;
        }
    }
}
