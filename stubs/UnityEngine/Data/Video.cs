// Stand-in for UnityEngine.Video: VideoPlayer (its time runs in the loop; nothing is decoded or shown) and VideoClip.
using System.Collections.Generic;

namespace UnityEngine.Video
{
    public enum VideoSource { VideoClip = 0 }

    public sealed class VideoClip : Object
    {
        /// <summary>The clip's length in seconds (there are no imported clips here: whoever makes one sets it).</summary>
        public double length { get; set; }
    }

    /// <summary>
    /// Plays a clip: while playing (and active), its time advances each frame by the real frame time times
    /// playbackSpeed; at the clip's length it raises loopPointReached, then loops or stops.
    /// </summary>
    public sealed class VideoPlayer : Behaviour, IDataTicked
    {
        public delegate void EventHandler(VideoPlayer source);

        VideoClip m_Clip;
        double m_Time;
        bool m_Playing;
        bool m_Paused;
        bool m_Prepared;

        public VideoPlayer() { DataLoop.Register(this); }

        public event EventHandler prepareCompleted;
        public event EventHandler started;
        public event EventHandler loopPointReached;

        public VideoSource source { get; set; } = VideoSource.VideoClip;

        public VideoClip clip
        {
            get => m_Clip;
            set
            {
                if (ReferenceEquals(m_Clip, value)) return;
                m_Clip = value;
                source = VideoSource.VideoClip;
                ResetPlayback();
            }
        }

        public bool isLooping { get; set; }
        public float playbackSpeed { get; set; } = 1f;

        public bool isPlaying => m_Playing;
        public bool isPaused => m_Paused;

        /// <summary>The length of what is played (a url's length is not known here: 0).</summary>
        public double length => source == VideoSource.VideoClip && m_Clip != null ? m_Clip.length : 0d;

        public double time
        {
            get => m_Time;
            set
            {
                m_Time = value < 0d ? 0d : value;
                double len = length;
                if (len > 0d && m_Time > len) m_Time = len;
            }
        }

        public void Prepare()
        {
            if (m_Prepared) return;
            m_Prepared = true;
            prepareCompleted?.Invoke(this);
        }

        public void Play()
        {
            DataLoop.Register(this);
            if (m_Playing) return;
            Prepare();
            bool resumed = m_Paused;
            m_Playing = true;
            m_Paused = false;
            if (!resumed) started?.Invoke(this);
        }

        public void Pause()
        {
            if (!m_Playing && !m_Prepared) Prepare();
            m_Playing = false;
            m_Paused = true;
        }

        /// <summary>Stops playback: the time goes back to 0 and the player is no longer prepared.</summary>
        public void Stop() => ResetPlayback();

        void ResetPlayback()
        {
            m_Playing = false;
            m_Paused = false;
            m_Prepared = false;
            m_Time = 0d;
        }

        bool IDataTicked.Tick()
        {
            if (this == null) return false;
            if (!m_Playing || !isActiveAndEnabled) return true;
            m_Time += Time.unscaledDeltaTime * playbackSpeed;
            double len = length;
            if (len <= 0d || m_Time < len) return true;
            if (isLooping)
            {
                m_Time %= len;
                loopPointReached?.Invoke(this);
            }
            else
            {
                m_Time = len;
                m_Playing = false;
                loopPointReached?.Invoke(this);
            }
            return true;
        }
    }
}
