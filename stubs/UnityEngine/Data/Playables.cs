// Stand-in for UnityEngine.Playables and UnityEngine.Timeline: PlayableDirector (its time runs in the loop), PlayableAsset, TimelineAsset.
using System;

namespace UnityEngine.Playables
{
    public enum PlayState { Paused = 0, Playing = 1 }
    public enum DirectorWrapMode { Hold = 0, Loop = 1, None = 2 }
    public enum DirectorUpdateMode { DSPClock = 0, GameTime = 1, Manual = 3 }

    public abstract class PlayableAsset : ScriptableObject
    {
        /// <summary>The asset's length in seconds (there are no authored tracks here: whoever makes one sets it).</summary>
        public virtual double duration { get; set; }
    }

    /// <summary>
    /// Plays a playable asset: while playing, its time advances each frame (after Update) by the game's delta time
    /// (or the unscaled one); at the asset's duration it holds, loops, or stops and raises `stopped` (wrap mode None).
    /// </summary>
    public class PlayableDirector : Behaviour, IDataTicked
    {
        PlayableAsset m_Asset;
        double m_Time;
        bool m_GraphValid;
        PlayState m_State = PlayState.Paused;

        public event Action<PlayableDirector> played;
        public event Action<PlayableDirector> paused;
        public event Action<PlayableDirector> stopped;

        public PlayableDirector() { DataLoop.Register(this); }

        public PlayableAsset playableAsset
        {
            get => m_Asset;
            set
            {
                if (ReferenceEquals(m_Asset, value)) return;
                bool wasPlaying = m_State == PlayState.Playing;
                m_Asset = value;
                m_GraphValid = false;
                m_Time = initialTime;
                if (wasPlaying) m_State = PlayState.Paused;
            }
        }

        public DirectorWrapMode extrapolationMode { get; set; } = DirectorWrapMode.Hold;
        public DirectorUpdateMode timeUpdateMode { get; set; } = DirectorUpdateMode.GameTime;
        public double initialTime { get; set; }
        public double time { get => m_Time; set => m_Time = value; }
        public double duration => m_Asset != null ? m_Asset.duration : 0d;
        public PlayState state => m_State;

        public void Play()
        {
            if (m_Asset == null) return;
            DataLoop.Register(this);
            if (m_State == PlayState.Playing) return;
            m_GraphValid = true;
            m_State = PlayState.Playing;
            played?.Invoke(this);
        }

        public void Play(PlayableAsset asset)
        {
            playableAsset = asset;
            Play();
        }

        public void Play(PlayableAsset asset, DirectorWrapMode mode)
        {
            extrapolationMode = mode;
            Play(asset);
        }

        public void Pause()
        {
            if (m_State != PlayState.Playing) return;
            m_State = PlayState.Paused;
            paused?.Invoke(this);
        }

        /// <summary>Stops playback: the time goes back to the initial time and `stopped` is raised.</summary>
        public void Stop()
        {
            bool wasRunning = m_GraphValid || m_State == PlayState.Playing;
            m_GraphValid = false;
            m_State = PlayState.Paused;
            m_Time = initialTime;
            if (wasRunning) stopped?.Invoke(this);
        }

        /// <summary>Applies the asset at the current time (nothing is animated here: the time is all there is).</summary>
        public void Evaluate()
        {
            if (m_Asset != null) m_GraphValid = true;
        }

        bool IDataTicked.Tick()
        {
            if (this == null) return false;
            if (m_State != PlayState.Playing) return true;
            if (!isActiveAndEnabled || timeUpdateMode == DirectorUpdateMode.Manual) return true;
            double dt = timeUpdateMode == DirectorUpdateMode.GameTime ? Time.deltaTime : Time.unscaledDeltaTime;
            m_Time += dt;
            double d = duration;
            if (m_Time < d) return true;
            switch (extrapolationMode)
            {
                case DirectorWrapMode.Hold:
                    m_Time = d;
                    break;
                case DirectorWrapMode.Loop:
                    m_Time = d > 0d ? m_Time % d : 0d;
                    break;
                default:
                    Stop();
                    break;
            }
            return true;
        }
    }
}

namespace UnityEngine.Timeline
{
    public class TimelineAsset : UnityEngine.Playables.PlayableAsset
    {
    }
}
