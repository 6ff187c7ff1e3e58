// Stand-in for Spine (spine-csharp animation runtime): AnimationState with tracks and their events,
// TrackEntry, Animation, Event/EventData, Skeleton, Bone, SkeletonData, Skin, ExposedList. Nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Spine
{
    /// <summary>A list whose backing array is public (Items); Count items of it are in use.</summary>
    public class ExposedList<T> : IEnumerable<T>
    {
        public T[] Items;
        public int Count;

        public ExposedList() : this(4) { }

        public ExposedList(int capacity) { Items = new T[Math.Max(capacity, 1)]; }

        public void Add(T item)
        {
            if (Count == Items.Length) Array.Resize(ref Items, Items.Length * 2);
            Items[Count++] = item;
        }

        public void Clear()
        {
            Array.Clear(Items, 0, Items.Length);
            Count = 0;
        }

        // Grows to at least size items (new ones default).
        internal void EnsureSize(int size)
        {
            if (size > Items.Length) Array.Resize(ref Items, Math.Max(size, Items.Length * 2));
            if (size > Count) Count = size;
        }

        public IEnumerator<T> GetEnumerator()
        {
            for (int i = 0; i < Count; i++) yield return Items[i];
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class EventData
    {
        /// <summary>
        /// A null name becomes an empty string here, where spine-csharp's EventData throws
        /// ArgumentNullException.
        /// </summary>
        public EventData(string name) { Name = name ?? ""; }

        public string Name { get; }
        public int Int { get; set; }
        public float Float { get; set; }
        public string String { get; set; }

        public override string ToString() => Name;
    }

    /// <summary>A user event keyed at Time (seconds) in an animation.</summary>
    public class Event
    {
        public Event(float time, EventData data)
        {
            Time = time;
            Data = data ?? throw new ArgumentNullException(nameof(data));
            Int = data.Int;
            Float = data.Float;
            String = data.String;
        }

        public EventData Data { get; }
        public float Time { get; }
        public int Int { get; set; }
        public float Float { get; set; }
        public string String { get; set; }

        public override string ToString() => Data.Name;
    }

    /// <summary>An animation: a name, a duration in seconds and the user events keyed in it.</summary>
    public class Animation
    {
        /// <summary>
        /// This takes no timelines and keeps only a name, a duration and the Events list. A null
        /// name becomes an empty string, where spine-csharp's Animation throws
        /// ArgumentNullException.
        /// </summary>
        public Animation(string name, float duration)
        {
            Name = name ?? "";
            Duration = duration;
        }

        public string Name { get; }
        public float Duration { get; set; }

        /// <summary>The keyed user events (the stand-in's event timeline).</summary>
        public List<Event> Events { get; } = new List<Event>();

        public override string ToString() => Name;
    }

    public class BoneData
    {
        public string Name { get; }
        public BoneData Parent { get; }
        public float X { get; set; }
        public float Y { get; set; }
        public float Rotation { get; set; }
        public float ScaleX { get; set; } = 1f;
        public float ScaleY { get; set; } = 1f;
    }

    public class Skin
    {
        internal readonly List<Skin> parts = new List<Skin>();

        /// <summary>
        /// A null name becomes an empty string here, where spine-csharp's Skin throws
        /// ArgumentNullException.
        /// </summary>
        public Skin(string name) { Name = name ?? ""; }

        public string Name { get; }

        public void AddSkin(Skin skin)
        {
            // This only records the other skin in parts and skips a null, a duplicate or the skin
            // itself. Spine-csharp's AddSkin copies the other skin's attachments, bones and
            // constraints into this one.
            if (skin != null && skin != this && !parts.Contains(skin)) parts.Add(skin);
        }

        public void Clear() => parts.Clear();

        public override string ToString() => Name;
    }

    public class SkeletonData
    {
        public string Name { get; set; } = "";
        public ExposedList<BoneData> Bones { get; } = new ExposedList<BoneData>();
        public ExposedList<Skin> Skins { get; } = new ExposedList<Skin>();
        public ExposedList<Animation> Animations { get; } = new ExposedList<Animation>();
        public Skin DefaultSkin { get; set; }

        public Animation FindAnimation(string animationName)
        {
            // A null name simply finds nothing here, while spine-csharp's FindAnimation throws
            // ArgumentNullException for it.
            foreach (Animation a in Animations) if (a != null && a.Name == animationName) return a;
            return null;
        }

        public Skin FindSkin(string skinName)
        {
            foreach (Skin s in Skins) if (s != null && s.Name == skinName) return s;
            return null;
        }

        public override string ToString() => Name;
    }

    /// <summary>A bone with its local pose (X, Y, Rotation, scale) and its position in skeleton space (WorldX, WorldY).</summary>
    public class Bone
    {
        public Bone(BoneData data, Skeleton skeleton, Bone parent)
        {
            Data = data ?? throw new ArgumentNullException(nameof(data));
            Skeleton = skeleton;
            Parent = parent;
            SetToSetupPose();
        }

        public BoneData Data { get; }
        public Skeleton Skeleton { get; }
        public Bone Parent { get; }
        public float X { get; set; }
        public float Y { get; set; }
        public float Rotation { get; set; }
        public float ScaleX { get; set; }
        public float ScaleY { get; set; }
        public float WorldX { get; internal set; }
        public float WorldY { get; internal set; }

        public void SetToSetupPose()
        {
            X = Data.X;
            Y = Data.Y;
            Rotation = Data.Rotation;
            ScaleX = Data.ScaleX;
            ScaleY = Data.ScaleY;
        }

        // Positions only: a child bone sits at its parent's position plus its own offset, scaled by the skeleton.
        public void UpdateWorldTransform()
        {
            // A bone's Rotation, ScaleX and ScaleY, and those of its parents, never affect WorldX
            // or WorldY. So a child of a rotated parent is not rotated with it, unlike
            // spine-csharp, which applies the parent's full transform.
            float px = Parent != null ? Parent.WorldX : Skeleton.X;
            float py = Parent != null ? Parent.WorldY : Skeleton.Y;
            WorldX = px + X * Skeleton.ScaleX;
            WorldY = py + Y * Skeleton.ScaleY;
        }

        public override string ToString() => Data.Name;
    }

    /// <summary>A skeleton instance of a SkeletonData: bones with positions, skin, flip (ScaleX/ScaleY), tint.</summary>
    public class Skeleton
    {
        public Skeleton(SkeletonData data)
        {
            Data = data ?? throw new ArgumentNullException(nameof(data));
            Bones = new ExposedList<Bone>(Math.Max(data.Bones.Count, 1));
            foreach (BoneData boneData in data.Bones)
            {
                Bone parent = boneData.Parent == null ? null : FindBone(boneData.Parent.Name);
                Bones.Add(new Bone(boneData, this, parent));
            }
            Skin = data.DefaultSkin;
            UpdateWorldTransform();
        }

        public SkeletonData Data { get; }
        public ExposedList<Bone> Bones { get; }
        public Skin Skin { get; set; }
        public float X { get; set; }
        public float Y { get; set; }
        public float ScaleX { get; set; } = 1f;
        public float ScaleY { get; set; } = 1f;

        public Bone FindBone(string boneName)
        {
            foreach (Bone b in Bones) if (b.Data.Name == boneName) return b;
            return null;
        }

        /// <summary>
        /// This only stores the skin. Spine-csharp's SetSkin also switches slot attachments to
        /// those of the new skin.
        /// </summary>
        public void SetSkin(Skin newSkin) => Skin = newSkin;

        public void SetToSetupPose() => SetBonesToSetupPose();

        public void SetBonesToSetupPose()
        {
            foreach (Bone b in Bones) b.SetToSetupPose();
            UpdateWorldTransform();
        }

        public void UpdateWorldTransform()
        {
            foreach (Bone b in Bones) b.UpdateWorldTransform();
        }
    }

    /// <summary>Mix durations between animations (DefaultMix for every pair).</summary>
    public class AnimationStateData
    {
        public AnimationStateData(SkeletonData skeletonData)
        {
            SkeletonData = skeletonData ?? throw new ArgumentNullException(nameof(skeletonData));
        }

        public SkeletonData SkeletonData { get; }
        public float DefaultMix { get; set; }

        /// <summary>
        /// Every pair gets DefaultMix and there is no SetMix. Spine-csharp first looks up a mix set
        /// for that pair and falls back to DefaultMix only when none is set.
        /// </summary>
        public float GetMix(Animation from, Animation to) => DefaultMix;
    }

    /// <summary>One animation playing (or queued) on a track, with its times and its own events.</summary>
    public class TrackEntry
    {
        internal bool applied;

        public Animation Animation { get; internal set; }
        public int TrackIndex { get; internal set; }
        public TrackEntry Next { get; internal set; }
        public TrackEntry Previous { get; internal set; }
        public bool Loop { get; set; }
        public float Delay { get; set; }
        public float TrackTime { get; set; }
        public float TrackEnd { get; set; } = float.MaxValue;
        public float AnimationStart { get; set; }
        public float AnimationEnd { get; set; }
        public float AnimationLast { get; set; } = -1f;
        public float TimeScale { get; set; } = 1f;
        public float Alpha { get; set; } = 1f;
        public float MixDuration { get; set; }

        /// <summary>The time in the animation for the current TrackTime (wrapped when looping).</summary>
        public float AnimationTime
        {
            get
            {
                if (Loop)
                {
                    float duration = AnimationEnd - AnimationStart;
                    return duration == 0 ? AnimationStart : AnimationStart + TrackTime % duration;
                }
                return Math.Min(TrackTime + AnimationStart, AnimationEnd);
            }
        }

        public event AnimationState.TrackEntryDelegate Start, Interrupt, End, Dispose, Complete;
        public event AnimationState.TrackEntryEventDelegate Event;

        internal void OnStart() => Start?.Invoke(this);
        internal void OnInterrupt() => Interrupt?.Invoke(this);
        internal void OnEnd() => End?.Invoke(this);
        internal void OnDispose() => Dispose?.Invoke(this);
        internal void OnComplete() => Complete?.Invoke(this);
        internal void OnEvent(Event e) => Event?.Invoke(this, e);

        public override string ToString() => Animation == null ? "<none>" : Animation.Name;
    }

    /// <summary>
    /// Tracks of animations advanced by Update(delta): queued entries start when the one before reaches their delay,
    /// Complete fires each time a loop passes the duration (once for a non-looping entry), End fires when an entry is
    /// replaced or cleared (or an empty animation has mixed out), and keyed Events fire as their time is passed.
    /// </summary>
    public class AnimationState
    {
        public delegate void TrackEntryDelegate(TrackEntry trackEntry);
        public delegate void TrackEntryEventDelegate(TrackEntry trackEntry, Event e);

        static readonly Animation EmptyAnimation = new Animation("<empty>", 0f);

        enum Kind { Start, Interrupt, End, Dispose, Complete, Event }

        struct Queued
        {
            public Kind kind;
            public TrackEntry entry;
            public Event e;
        }

        readonly ExposedList<TrackEntry> tracks = new ExposedList<TrackEntry>();
        readonly List<Queued> queue = new List<Queued>();
        bool draining;

        public AnimationState(AnimationStateData data)
        {
            Data = data ?? throw new ArgumentNullException(nameof(data));
        }

        public AnimationStateData Data { get; }
        public ExposedList<TrackEntry> Tracks => tracks;
        public float TimeScale { get; set; } = 1f;

        public event TrackEntryDelegate Start, Interrupt, End, Dispose, Complete;
        public event TrackEntryEventDelegate Event;

        public TrackEntry GetCurrent(int trackIndex)
        {
            if (trackIndex < 0 || trackIndex >= tracks.Count) return null;
            return tracks.Items[trackIndex];
        }

        /// <summary>
        /// A name not found in the skeleton data adds a new 1-second animation through
        /// FindOrAddAnimation, where spine-csharp's SetAnimation throws ArgumentException.
        /// </summary>
        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
            => SetAnimation(trackIndex, FindOrAddAnimation(animationName), loop);

        public TrackEntry SetAnimation(int trackIndex, Animation animation, bool loop)
        {
            if (animation == null) throw new ArgumentNullException(nameof(animation));
            TrackEntry current = ExpandToIndex(trackIndex);
            // With no mixing, the replaced entry always ends at once here. In spine-csharp, an
            // entry that has already been applied is kept as the entry being mixed from, and its
            // End fires only when that mix finishes.
            if (current != null)
            {
                DisposeNext(current);
                QueueEvent(Kind.Interrupt, current);
                QueueEvent(Kind.End, current);
            }
            TrackEntry entry = NewEntry(trackIndex, animation, loop, current);
            SetCurrent(trackIndex, entry);
            Drain();
            return entry;
        }

        public TrackEntry AddAnimation(int trackIndex, Animation animation, bool loop, float delay)
        {
            if (animation == null) throw new ArgumentNullException(nameof(animation));
            TrackEntry last = ExpandToIndex(trackIndex);
            if (last != null)
                while (last.Next != null) last = last.Next;
            TrackEntry entry = NewEntry(trackIndex, animation, loop, last);
            if (last == null)
            {
                SetCurrent(trackIndex, entry);
                Drain();
            }
            else
            {
                last.Next = entry;
                entry.Previous = last;
                if (delay <= 0)
                {
                    float duration = last.AnimationEnd - last.AnimationStart;
                    if (duration != 0)
                    {
                        if (last.Loop) delay += duration * (1 + (int)(last.TrackTime / duration));
                        else delay += Math.Max(duration, last.TrackTime);
                        delay -= Data.GetMix(last.Animation, animation);
                    }
                    else delay = last.TrackTime;
                }
            }
            entry.Delay = delay;
            return entry;
        }

        public TrackEntry SetEmptyAnimation(int trackIndex, float mixDuration)
        {
            TrackEntry entry = SetAnimation(trackIndex, EmptyAnimation, false);
            entry.MixDuration = mixDuration;
            entry.TrackEnd = mixDuration;
            return entry;
        }

        public TrackEntry AddEmptyAnimation(int trackIndex, float mixDuration, float delay)
        {
            if (delay <= 0) delay -= mixDuration;
            TrackEntry entry = AddAnimation(trackIndex, EmptyAnimation, false, delay);
            entry.MixDuration = mixDuration;
            entry.TrackEnd = mixDuration;
            return entry;
        }

        public void ClearTrack(int trackIndex)
        {
            if (trackIndex < 0 || trackIndex >= tracks.Count) return;
            TrackEntry current = tracks.Items[trackIndex];
            if (current == null) return;
            QueueEvent(Kind.End, current);
            DisposeNext(current);
            tracks.Items[trackIndex] = null;
            Drain();
        }

        public void ClearTracks()
        {
            bool wasDraining = draining;
            draining = true;
            for (int i = 0; i < tracks.Count; i++) ClearTrack(i);
            tracks.Clear();
            draining = wasDraining;
            Drain();
        }

        /// <summary>Advances every track by delta seconds (scaled by TimeScale and each entry's TimeScale) and fires the events due.</summary>
        public void Update(float delta)
        {
            delta *= TimeScale;
            for (int i = 0; i < tracks.Count; i++)
            {
                TrackEntry current = tracks.Items[i];
                if (current == null) continue;

                float currentDelta = delta * current.TimeScale;
                if (current.Delay > 0)
                {
                    current.Delay -= currentDelta;
                    if (current.Delay > 0) continue;
                    currentDelta = -current.Delay;
                    current.Delay = 0;
                }

                float last = current.applied ? current.TrackTime : -1f;
                current.TrackTime += currentDelta;
                QueueTimelineEvents(current, last);
                current.applied = true;

                TrackEntry next = current.Next;
                if (next != null)
                {
                    float nextTime = current.TrackTime - next.Delay;
                    if (nextTime >= 0)
                    {
                        next.Delay = 0;
                        next.TrackTime = current.TimeScale == 0 ? 0 : nextTime / current.TimeScale * next.TimeScale;
                        current.Next = null;
                        next.Previous = null;
                        QueueEvent(Kind.Interrupt, current);
                        QueueEvent(Kind.End, current);
                        SetCurrent(i, next);
                    }
                }
                else if (current.TrackTime >= current.TrackEnd)
                {
                    tracks.Items[i] = null;
                    QueueEvent(Kind.End, current);
                }
            }
            Drain();
        }

        // Queues the keyed events and Complete for the time passed since last (-1: first update).
        void QueueTimelineEvents(TrackEntry entry, float last)
        {
            float now = entry.TrackTime;
            float duration = entry.AnimationEnd - entry.AnimationStart;
            List<Event> keyed = entry.Animation.Events;

            if (keyed.Count > 0)
            {
                float from = last < 0 ? 0f : last;
                if (entry.Loop && duration > 0)
                {
                    int firstCycle = (int)Math.Floor(from / duration);
                    int lastCycle = (int)Math.Floor(now / duration);
                    for (int c = firstCycle; c <= lastCycle; c++)
                        QueueKeyed(entry, keyed, c * duration - entry.AnimationStart, from, now, last < 0);
                }
                else if (from <= duration)
                {
                    QueueKeyed(entry, keyed, -entry.AnimationStart, from, Math.Min(now, duration), last < 0);
                }
            }

            bool complete;
            if (entry.Loop)
                complete = duration == 0 ? true : last >= 0 ? Math.Floor(now / duration) > Math.Floor(last / duration) : now >= duration;
            else
                complete = now >= duration && (last < 0 || last < duration);
            entry.AnimationLast = entry.AnimationTime;
            if (complete) QueueEvent(Kind.Complete, entry);
        }

        void QueueKeyed(TrackEntry entry, List<Event> keyed, float offset, float from, float to, bool first)
        {
            var due = new List<Event>();
            foreach (Event e in keyed)
            {
                float t = offset + e.Time;
                if ((t > from || (first && t >= from)) && t <= to) due.Add(e);
            }
            due.Sort((a, b) => a.Time.CompareTo(b.Time));
            foreach (Event e in due) QueueEvent(Kind.Event, entry, e);
        }

        Animation FindOrAddAnimation(string animationName)
        {
            if (string.IsNullOrEmpty(animationName)) throw new ArgumentException("Animation name is empty.", nameof(animationName));
            Animation animation = Data.SkeletonData.FindAnimation(animationName);
            if (animation == null)
            {
                // No skeleton files here: an animation that is not in the data is added with a duration of 1 s.
                animation = new Animation(animationName, 1f);
                Data.SkeletonData.Animations.Add(animation);
            }
            return animation;
        }

        TrackEntry ExpandToIndex(int index)
        {
            if (index < 0) throw new ArgumentOutOfRangeException(nameof(index));
            if (index < tracks.Count) return tracks.Items[index];
            tracks.EnsureSize(index + 1);
            return null;
        }

        TrackEntry NewEntry(int trackIndex, Animation animation, bool loop, TrackEntry last) => new TrackEntry
        {
            TrackIndex = trackIndex,
            Animation = animation,
            Loop = loop,
            AnimationStart = 0,
            AnimationEnd = animation.Duration,
            MixDuration = last == null ? 0 : Data.GetMix(last.Animation, animation),
        };

        void SetCurrent(int index, TrackEntry entry)
        {
            tracks.Items[index] = entry;
            QueueEvent(Kind.Start, entry);
        }

        void DisposeNext(TrackEntry entry)
        {
            TrackEntry next = entry.Next;
            entry.Next = null;
            while (next != null)
            {
                QueueEvent(Kind.Dispose, next);
                next = next.Next;
            }
        }

        void QueueEvent(Kind kind, TrackEntry entry, Event e = null) => queue.Add(new Queued { kind = kind, entry = entry, e = e });

        // Fires the queued events in order: the entry's own listeners, then the state's. Events queued by a
        // listener are fired in the same pass.
        void Drain()
        {
            if (draining) return;
            draining = true;
            try
            {
                for (int i = 0; i < queue.Count; i++)
                {
                    Queued q = queue[i];
                    TrackEntry entry = q.entry;
                    switch (q.kind)
                    {
                        case Kind.Start:
                            entry.OnStart();
                            Start?.Invoke(entry);
                            break;
                        case Kind.Interrupt:
                            entry.OnInterrupt();
                            Interrupt?.Invoke(entry);
                            break;
                        case Kind.End:
                            entry.OnEnd();
                            End?.Invoke(entry);
                            entry.OnDispose();
                            Dispose?.Invoke(entry);
                            break;
                        case Kind.Dispose:
                            entry.OnDispose();
                            Dispose?.Invoke(entry);
                            break;
                        case Kind.Complete:
                            entry.OnComplete();
                            Complete?.Invoke(entry);
                            break;
                        case Kind.Event:
                            entry.OnEvent(q.e);
                            Event?.Invoke(entry, q.e);
                            break;
                    }
                }
            }
            finally
            {
                queue.Clear();
                draining = false;
            }
        }
    }
}
