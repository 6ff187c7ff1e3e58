// Stand-in for DOTween (DG.Tweening): Tween, Tweener and Sequence, driven by the engine loop's frames.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    public abstract class Tween
    {
        public float timeScale = 1f;
        public bool isBackwards;
        public object id;
        public object target;
        public TweenCallback onPlay, onPause, onRewind, onUpdate, onStepComplete, onComplete, onKill;
        public float easeOvershootOrAmplitude = 1.70158f;
        public float easePeriod;

        internal TweenCallback onStart;
        internal float duration, delay;
        internal int loops = 1;
        internal LoopType loopType = LoopType.Restart;
        internal Ease easeType = Ease.OutQuad;
        internal AnimationCurve customEase;
        internal bool isIndependentUpdate;
        internal UpdateType updateType = UpdateType.Normal;
        internal bool autoKill = true;
        internal bool isSequenced;
        internal bool isPlaying = true;
        internal bool startupDone, playedOnce, delayComplete, isComplete;
        internal float elapsedDelay;
        internal float fullPos;           // elapsed time without the delay, all loops included
        internal int completedLoops;
        internal float seqPos = -1f;      // position (delay included) last given by a parent sequence
        internal int createdFrame;

        public bool active { get; internal set; } = true;

        /// <summary>Time elapsed (all loops, delay excluded); setting it moves the tween there.</summary>
        public float fullPosition
        {
            get => fullPos;
            set => this.Goto(value, isPlaying);
        }

        internal float FullDuration => loops < 0 ? float.PositiveInfinity : duration * loops;
        internal float FiniteFullDuration => loops < 0 ? duration : duration * loops;

        internal float EvaluateEase(float t) => EaseManager.Evaluate(easeType, customEase, t, easeOvershootOrAmplitude, easePeriod);

        /// <summary>Captures the start values (called the first time the tween is rendered).</summary>
        internal abstract void Startup();

        /// <summary>Applies the values for a position inside one loop.</summary>
        internal abstract void Render(int loopIndex, float localPosition);

        internal virtual void OnRewound() { }

        internal virtual void KillNested() { }

        internal bool TargetDestroyed => target is UnityEngine.Object o && o == null;

        /// <summary>Moves to a full position (delay excluded), rendering the values and firing the callbacks.</summary>
        internal void ApplyFull(float fp, bool fireCallbacks)
        {
            if (!startupDone)
            {
                startupDone = true;
                Startup();
            }
            float total = FullDuration;
            if (fp < 0f) fp = 0f;
            if (fp > total || total - fp < 1e-5f) fp = total;   // frame steps summed in float fall short of the end by a hair
            int prevLoops = completedLoops;
            fullPos = fp;
            int loopIndex;
            float local;
            if (duration <= 0f)
            {
                completedLoops = loops < 0 ? 0 : loops;
                loopIndex = Math.Max(0, completedLoops - 1);
                local = 0f;
            }
            else
            {
                int cl = (int)Math.Floor(fp / duration);
                local = fp - cl * duration;
                if (loops >= 0 && cl >= loops)
                {
                    cl = loops;
                    loopIndex = loops - 1;
                    local = duration;
                }
                else loopIndex = cl;
                completedLoops = cl;
            }
            Render(loopIndex, local);
            if (!active) return;
            bool nowComplete = loops >= 0 && fp >= total;
            if (fireCallbacks)
            {
                if (completedLoops > prevLoops && onStepComplete != null) onStepComplete();
                onUpdate?.Invoke();
            }
            if (nowComplete && !isComplete)
            {
                isComplete = true;
                if (fireCallbacks) onComplete?.Invoke();
            }
            else if (!nowComplete) isComplete = false;
        }

        /// <summary>One frame of a root tween (delta already chosen scaled/unscaled).</summary>
        internal void Update(float dt)
        {
            if (!active || !isPlaying) return;
            if (TargetDestroyed)
            {
                DoKill(false);
                return;
            }
            dt *= timeScale;
            if (!isBackwards)
            {
                if (!delayComplete)
                {
                    elapsedDelay += dt;
                    if (elapsedDelay < delay) return;
                    dt = elapsedDelay - delay;
                    elapsedDelay = delay;
                    delayComplete = true;
                }
                if (!playedOnce)
                {
                    playedOnce = true;
                    onStart?.Invoke();
                    onPlay?.Invoke();
                    if (!active || !isPlaying) return;
                }
                ApplyFull(fullPos + dt, true);
            }
            else ApplyFull(fullPos - dt, true);
            if (!active) return;
            if (isComplete && !isBackwards)
            {
                isPlaying = false;
                if (autoKill) DoKill(false);
            }
            else if (isBackwards && fullPos <= 0f)
            {
                isPlaying = false;
                onRewind?.Invoke();
            }
        }

        /// <summary>Position given by a parent sequence, the tween's own delay included.</summary>
        internal void SeqGoto(float pos, bool backwards)
        {
            if (!active) return;
            if (pos == seqPos && startupDone) return;
            seqPos = pos;
            if (pos < delay)
            {
                if (startupDone && (fullPos > 0f || backwards)) ApplyFull(0f, false);
                return;
            }
            if (!playedOnce)
            {
                playedOnce = true;
                onStart?.Invoke();
                onPlay?.Invoke();
            }
            ApplyFull(pos - delay, true);
        }

        internal void DoComplete()
        {
            if (!active || loops < 0 || isComplete) return;
            delayComplete = true;
            elapsedDelay = delay;
            if (!playedOnce)
            {
                playedOnce = true;
                onStart?.Invoke();
            }
            ApplyFull(FullDuration, true);
            isPlaying = false;
            if (active && autoKill && !isSequenced) DoKill(false);
        }

        internal void DoKill(bool complete)
        {
            if (!active) return;
            if (complete) DoComplete();
            if (!active) return;
            active = false;
            isPlaying = false;
            KillNested();
            onKill?.Invoke();
        }

        internal void DoRewind(bool includeDelay, bool play)
        {
            if (!active) return;
            isBackwards = false;
            if (includeDelay)
            {
                elapsedDelay = 0f;
                delayComplete = delay <= 0f;
            }
            if (startupDone)
            {
                // going back to the start does not fire a sequence's inner callbacks
                var seq = this as Sequence;
                if (seq != null) seq.muteCallbacks = true;
                ApplyFull(0f, false);
                if (seq != null) seq.muteCallbacks = false;
            }
            fullPos = 0f;
            completedLoops = 0;
            isComplete = false;
            OnRewound();
            bool wasPlaying = isPlaying;
            isPlaying = play;
            if (play && !wasPlaying && playedOnce) onPlay?.Invoke();
            if (!play) onRewind?.Invoke();
        }
    }

    public abstract class Tweener : Tween
    {
        internal Tweener() { }

        /// <summary>Gives the tween a new start value (and duration, if positive) and rewinds it without pausing it.</summary>
        public abstract Tweener ChangeStartValue(object newStartValue, float newDuration = -1f);
    }
}

namespace DG.Tweening.Core
{
    /// <summary>Value arithmetic for a tweened type.</summary>
    internal abstract class ValueOps<T>
    {
        public abstract T Sub(T a, T b);
        public abstract T Lerp(T start, T change, float f);
        public virtual T Round(T v) => v;

        public static readonly ValueOps<T> Instance = (ValueOps<T>)Create();

        static object Create()
        {
            Type t = typeof(T);
            if (t == typeof(float)) return new FloatOps();
            if (t == typeof(int)) return new IntOps();
            if (t == typeof(Vector2)) return new Vector2Ops();
            if (t == typeof(Vector3)) return new Vector3Ops();
            if (t == typeof(Vector4)) return new Vector4Ops();
            if (t == typeof(Color)) return new ColorOps();
            // Only these types can be tweened here, unlike DOTween, whose plugins also cover types
            // such as double, long, Rect and string; another type fails as soon as its TweenerCore
            // is created, because this static initializer throws.
            throw new NotSupportedException("No tween arithmetic for " + t);
        }
    }

    internal sealed class FloatOps : ValueOps<float>
    {
        public override float Sub(float a, float b) => a - b;
        public override float Lerp(float s, float c, float f) => s + c * f;
        public override float Round(float v) => (float)Math.Round(v);
    }

    internal sealed class IntOps : ValueOps<int>
    {
        public override int Sub(int a, int b) => a - b;
        public override int Lerp(int s, int c, float f) => (int)Math.Round(s + c * (double)f);
    }

    internal sealed class Vector2Ops : ValueOps<Vector2>
    {
        public override Vector2 Sub(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        public override Vector2 Lerp(Vector2 s, Vector2 c, float f) => new Vector2(s.x + c.x * f, s.y + c.y * f);
        public override Vector2 Round(Vector2 v) => new Vector2((float)Math.Round(v.x), (float)Math.Round(v.y));
    }

    internal sealed class Vector3Ops : ValueOps<Vector3>
    {
        public override Vector3 Sub(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public override Vector3 Lerp(Vector3 s, Vector3 c, float f) => new Vector3(s.x + c.x * f, s.y + c.y * f, s.z + c.z * f);
        public override Vector3 Round(Vector3 v) => new Vector3((float)Math.Round(v.x), (float)Math.Round(v.y), (float)Math.Round(v.z));
    }

    internal sealed class Vector4Ops : ValueOps<Vector4>
    {
        public override Vector4 Sub(Vector4 a, Vector4 b) => new Vector4(a.x - b.x, a.y - b.y, a.z - b.z, a.w - b.w);
        public override Vector4 Lerp(Vector4 s, Vector4 c, float f) => new Vector4(s.x + c.x * f, s.y + c.y * f, s.z + c.z * f, s.w + c.w * f);
        public override Vector4 Round(Vector4 v) => new Vector4((float)Math.Round(v.x), (float)Math.Round(v.y), (float)Math.Round(v.z), (float)Math.Round(v.w));
    }

    internal sealed class ColorOps : ValueOps<Color>
    {
        public override Color Sub(Color a, Color b) => new Color(a.r - b.r, a.g - b.g, a.b - b.b, a.a - b.a);
        public override Color Lerp(Color s, Color c, float f) => new Color(s.r + c.r * f, s.g + c.g * f, s.b + c.b * f, s.a + c.a * f);
    }

    /// <summary>A tween of one value from its current value (read at start) to an end value.</summary>
    public class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct
    {
        public T2 startValue, endValue, changeValue;
        public TPlugOptions plugOptions;
        public DOGetter<T1> getter;
        public DOSetter<T1> setter;

        internal Func<T1, T2> toEndType;
        internal Func<T2, T1> toValueType;
        internal Func<T2, T2, T2> adjustEnd;        // (start, end) -> end, at start-up (rotation modes)
        internal Func<T2, T2, float, T2> evaluate;   // (start, end, eased t) -> value (punches)
        internal bool snapping;
        internal Func<object, T2> toStartValue;     // a start value given as another type (the Vector3 of a one-axis move)
        readonly ValueOps<T2> _ops = ValueOps<T2>.Instance;

        internal TweenerCore(DOGetter<T1> getter, DOSetter<T1> setter, T2 endValue, float duration,
            Func<T1, T2> toEndType = null, Func<T2, T1> toValueType = null)
        {
            this.getter = getter;
            this.setter = setter;
            this.endValue = endValue;
            this.duration = duration < 0f ? 0f : duration;
            this.toEndType = toEndType ?? (v => (T2)(object)v);
            this.toValueType = toValueType ?? (v => (T1)(object)v);
            TweenManager.AddTween(this);
        }

        internal override void Startup()
        {
            try
            {
                startValue = toEndType(getter());
            }
            catch (Exception e)
            {
                SafeModeKill(e);
                return;
            }
            if (adjustEnd != null) endValue = adjustEnd(startValue, endValue);
            changeValue = _ops.Sub(endValue, startValue);
        }

        public override Tweener ChangeStartValue(object newStartValue, float newDuration = -1f)
        {
            // A sequenced tween is returned unchanged without any message, and a start value of
            // the wrong type throws an InvalidCastException, unlike DOTween, which logs an error
            // in both cases and leaves the tween as it was.
            if (!active || isSequenced) return this;
            if (newDuration > 0f) duration = newDuration;
            startValue = toStartValue != null ? toStartValue(newStartValue) : (T2)newStartValue;
            changeValue = _ops.Sub(endValue, startValue);
            startupDone = true;
            DoRewind(false, isPlaying);
            return this;
        }

        internal override void Render(int loopIndex, float localPosition)
        {
            if (!active) return;
            float t = duration > 0f ? localPosition / duration : 1f;
            if (loopType == LoopType.Yoyo && (loopIndex & 1) == 1) t = 1f - t;
            float e = EvaluateEase(t);
            T2 value = evaluate != null
                ? evaluate(startValue, endValue, e)
                : _ops.Lerp(startValue, changeValue, loopType == LoopType.Incremental ? e + loopIndex : e);
            if (snapping) value = _ops.Round(value);
            if (TargetDestroyed) return;
            try
            {
                setter(toValueType(value));
            }
            catch (Exception e2)
            {
                SafeModeKill(e2);
            }
        }

        void SafeModeKill(Exception e)
        {
            if (!TargetDestroyed) Debug.LogWarning("DOTween: a tween's getter/setter failed and the tween was killed: " + e.Message);
            active = false;
            isPlaying = false;
        }
    }
}

namespace DG.Tweening
{
    public sealed class Sequence : Tween
    {
        sealed class Entry
        {
            public float time;
            public Tween tween;
            public TweenCallback callback;
        }

        readonly List<Entry> _entries = new List<Entry>();
        float _lastP = -1f;
        int _renderedLoop = -1;
        internal bool muteCallbacks;

        internal Sequence()
        {
            easeType = Ease.Linear;
            TweenManager.AddTween(this);
        }

        internal void AddTween(float time, Tween t)
        {
            if (t == null || t == this) return;
            t.isSequenced = true;
            if (t.loops < 0) t.loops = 1;
            _entries.Add(new Entry { time = time, tween = t });
            float end = time + t.delay + t.FiniteFullDuration;
            if (end > duration) duration = end;
        }

        internal void AddCallback(float time, TweenCallback cb)
        {
            _entries.Add(new Entry { time = time, callback = cb });
            if (time > duration) duration = time;
        }

        internal void AppendTime(float interval) => duration += interval;

        internal override void Startup() { }

        internal override void OnRewound()
        {
            for (int i = _entries.Count - 1; i >= 0; i--)
            {
                Tween t = _entries[i].tween;
                if (t != null && t.active && t.startupDone) t.SeqGoto(0f, true);
            }
            _lastP = -1f;
            _renderedLoop = -1;
        }

        internal override void KillNested()
        {
            foreach (Entry e in _entries)
                if (e.tween != null && e.tween.active)
                {
                    e.tween.KillNested();
                    e.tween.active = false;
                    e.tween.isPlaying = false;
                }
        }

        internal override void Render(int loopIndex, float localPosition)
        {
            float p = localPosition;
            if (loopType == LoopType.Yoyo && (loopIndex & 1) == 1) p = duration - p;
            if (easeType != Ease.Linear && duration > 0f) p = duration * EvaluateEase(p / duration);
            if (_renderedLoop >= 0 && loopIndex != _renderedLoop)
            {
                if (loopIndex > _renderedLoop)
                {
                    // finish the loop that was playing, then start the new one from its beginning
                    bool prevReversed = loopType == LoopType.Yoyo && (_renderedLoop & 1) == 1;
                    MoveTo(prevReversed ? 0f : duration);
                    if (loopType != LoopType.Yoyo)
                    {
                        for (int i = _entries.Count - 1; i >= 0; i--)
                        {
                            Tween t = _entries[i].tween;
                            if (t != null && t.active && t.startupDone) t.SeqGoto(0f, true);
                        }
                        _lastP = -1f;
                    }
                }
                else
                {
                    bool prevReversed = loopType == LoopType.Yoyo && (_renderedLoop & 1) == 1;
                    MoveTo(prevReversed ? duration : 0f);
                    if (loopType != LoopType.Yoyo) _lastP = duration + 1f;
                }
            }
            _renderedLoop = loopIndex;
            MoveTo(p);
        }

        void MoveTo(float p)
        {
            bool forward = p >= _lastP;
            float last = _lastP;
            _lastP = p;
            int n = _entries.Count;
            for (int k = 0; k < n && active; k++)
            {
                Entry e = _entries[forward ? k : n - 1 - k];
                if (e.callback != null)
                {
                    bool cross = forward ? (last < e.time && e.time <= p) : (p <= e.time && e.time < last);
                    if (cross && !muteCallbacks) e.callback();
                    continue;
                }
                Tween t = e.tween;
                if (t == null || !t.active) continue;
                float childFull = t.delay + t.FiniteFullDuration;
                float cp = p - e.time;
                if (cp < 0f)
                {
                    if (forward || !t.startupDone) continue;
                    cp = 0f;
                }
                if (cp > childFull) cp = childFull;
                t.SeqGoto(cp, !forward);
            }
        }
    }
}
