// Stand-in for DOTween (DG.Tweening): the settings, control and Sequence extensions on Tween.
using System.Collections;
using UnityEngine;

namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion) where T : Tween
        {
            if (t != null) t.autoKill = autoKillOnCompletion;
            return t;
        }

        public static T SetId<T>(this T t, object objectId) where T : Tween
        {
            if (t != null) t.id = objectId;
            return t;
        }

        public static T SetTarget<T>(this T t, object target) where T : Tween
        {
            if (t != null) t.target = target;
            return t;
        }

        /// <summary>
        /// Only a count of 0 is changed, to 1. DOTween also turns any count below -1 into -1
        /// (infinite), but this stub keeps such a count as given.
        /// </summary>
        public static T SetLoops<T>(this T t, int loops) where T : Tween
        {
            if (t != null) t.loops = loops == 0 ? 1 : loops;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            if (t == null) return t;
            t.loops = loops == 0 ? 1 : loops;
            t.loopType = loopType;
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            if (t == null) return t;
            t.easeType = ease;
            t.customEase = null;
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease, float amplitude, float period) where T : Tween
        {
            if (t == null) return t;
            t.SetEase(ease);
            t.easeOvershootOrAmplitude = amplitude;
            t.easePeriod = period;
            return t;
        }

        public static T SetEase<T>(this T t, AnimationCurve animCurve) where T : Tween
        {
            if (t == null) return t;
            t.easeType = Ease.INTERNAL_Custom;
            t.customEase = animCurve;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            if (t == null) return t;
            t.delay = delay < 0f ? 0f : delay;
            t.delayComplete = t.delay <= 0f;
            return t;
        }

        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween
        {
            if (t != null) t.isIndependentUpdate = isIndependentUpdate;
            return t;
        }

        public static T SetUpdate<T>(this T t, UpdateType updateType, bool isIndependentUpdate = false) where T : Tween
        {
            if (t == null) return t;
            t.updateType = updateType;
            t.isIndependentUpdate = isIndependentUpdate;
            return t;
        }

        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null) t.onStart = action;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null) t.onComplete = action;
            return t;
        }

        // Sequences

        public static Sequence Append(this Sequence s, Tween t)
        {
            s?.AddTween(s.duration, t);
            return s;
        }

        public static Sequence Insert(this Sequence s, float atPosition, Tween t)
        {
            s?.AddTween(atPosition, t);
            return s;
        }

        public static Sequence AppendInterval(this Sequence s, float interval)
        {
            s?.AppendTime(interval);
            return s;
        }

        public static Sequence AppendCallback(this Sequence s, TweenCallback callback)
        {
            if (s != null && callback != null) s.AddCallback(s.duration, callback);
            return s;
        }

        public static Sequence InsertCallback(this Sequence s, float atPosition, TweenCallback callback)
        {
            if (s != null && callback != null) s.AddCallback(atPosition, callback);
            return s;
        }
    }

    public static class TweenExtensions
    {
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t == null || !t.active) return;
            t.DoKill(complete);
        }

        public static T Pause<T>(this T t) where T : Tween
        {
            if (t == null || !t.active || !t.isPlaying) return t;
            t.isPlaying = false;
            t.onPause?.Invoke();
            return t;
        }

        public static T Play<T>(this T t) where T : Tween
        {
            if (t == null || !t.active || t.isPlaying) return t;
            if (t.isBackwards ? t.fullPos <= 0f : t.isComplete) return t;
            t.isPlaying = true;
            if (t.playedOnce) t.onPlay?.Invoke();
            return t;
        }

        public static void Restart(this Tween t, bool includeDelay = true, float changeDelayTo = -1f)
        {
            if (t == null || !t.active || t.isSequenced) return;
            if (changeDelayTo >= 0f) t.delay = changeDelayTo;
            t.DoRewind(includeDelay, true);
        }

        /// <summary>Sends the tween to a position (delay excluded, loops included).</summary>
        public static void Goto(this Tween t, float to, bool andPlay = false)
        {
            if (t == null || !t.active || t.isSequenced) return;
            t.delayComplete = true;
            t.elapsedDelay = t.delay;
            if (!t.playedOnce)
            {
                t.playedOnce = true;
                t.onStart?.Invoke();
            }
            t.ApplyFull(to, true);
            if (!t.active) return;
            t.isPlaying = andPlay && !t.isComplete;
            if (t.isComplete && t.autoKill) t.DoKill(false);
        }

        public static bool IsActive(this Tween t) => t != null && t.active;

        public static bool IsPlaying(this Tween t) => t != null && t.active && t.isPlaying;

        /// <summary>
        /// A killed tween still reports its last isComplete value here. DOTween returns false, with
        /// a warning, for a tween that is no longer active.
        /// </summary>
        public static bool IsComplete(this Tween t) => t != null && t.isComplete;

        public static float Duration(this Tween t, bool includeLoops = true)
        {
            if (t == null) return 0f;
            return includeLoops ? t.FullDuration : t.duration;
        }

        /// <summary>A yield instruction that waits until the tween completes or is killed.</summary>
        public static CustomYieldInstruction WaitForCompletion(this Tween t) => new TweenWait(t, w => w.active && !w.isComplete);

        sealed class TweenWait : CustomYieldInstruction
        {
            readonly Tween _tween;
            readonly System.Func<Tween, bool> _wait;

            public TweenWait(Tween tween, System.Func<Tween, bool> wait)
            {
                _tween = tween;
                _wait = wait;
            }

            public override bool keepWaiting => _tween != null && _wait(_tween);
        }
    }
}
