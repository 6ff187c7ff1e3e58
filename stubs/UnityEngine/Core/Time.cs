// Stand-in for UnityEngine (engine core): Time, driven by EngineLoop.RunFrame.
namespace UnityEngine
{
    public static class Time
    {
        static float s_TimeScale = 1f;
        static float s_FixedDeltaTime = EngineLoop.FrameStep;
        static float s_DeltaTime, s_UnscaledDeltaTime, s_Time, s_UnscaledTime, s_FixedTime, s_Realtime;
        static int s_FrameCount;
        static bool s_InFixedStep;

        public static float time => s_InFixedStep ? s_FixedTime : s_Time;
        public static float deltaTime => s_InFixedStep ? s_FixedDeltaTime : s_DeltaTime;
        public static float unscaledTime => s_UnscaledTime;
        public static float unscaledDeltaTime => s_UnscaledDeltaTime;
        public static int frameCount => s_FrameCount;
        public static float realtimeSinceStartup => s_Realtime;

        public static float timeScale
        {
            get => s_TimeScale;
            set => s_TimeScale = value < 0f ? 0f : value;
        }

        public static float fixedDeltaTime
        {
            get => s_FixedDeltaTime;
            set => s_FixedDeltaTime = value <= 0.0001f ? 0.0001f : value;
        }

        internal static void BeginFrame(float step)
        {
            s_FrameCount++;
            s_UnscaledDeltaTime = step;
            s_UnscaledTime += step;
            // In this stub realtimeSinceStartup grows by the simulated frame step; in Unity it
            // follows wall-clock time.
            s_Realtime += step;
            s_DeltaTime = step * s_TimeScale;
            s_Time += s_DeltaTime;
        }

        // True while another fixed step fits into the scaled time of this frame.
        internal static bool NextFixedStep()
        {
            if (s_FixedTime + s_FixedDeltaTime > s_Time + 1e-5f) return false;
            s_FixedTime += s_FixedDeltaTime;
            s_InFixedStep = true;
            return true;
        }

        internal static void EndFixedStep() { s_InFixedStep = false; }


        internal static void ResetTime()
        {
            s_TimeScale = 1f;
            s_FixedDeltaTime = EngineLoop.FrameStep;
            s_DeltaTime = s_UnscaledDeltaTime = s_Time = s_UnscaledTime = s_FixedTime = s_Realtime = 0f;
            s_FrameCount = 0;
            s_InFixedStep = false;
        }
    }
}
