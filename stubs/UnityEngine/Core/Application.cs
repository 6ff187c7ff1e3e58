// Stand-in for UnityEngine (engine core): Application, Screen, Display, Resolution, QualitySettings, SystemInfo, Cursor, Profiler.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese,
        Finnish, French, German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian,
        Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish
    }

    public static class Application
    {
        static string s_PersistentDataPath;

        /// <summary>The save folder. The host sets it; tests give each run its own temporary folder.</summary>
        public static string persistentDataPath
        {
            get
            {
                if (string.IsNullOrEmpty(s_PersistentDataPath))
                    s_PersistentDataPath = Path.Combine(Path.GetTempPath(), "engine-standin-persistent");
                Directory.CreateDirectory(s_PersistentDataPath);
                return s_PersistentDataPath;
            }
            set => s_PersistentDataPath = value;
        }

        public static bool isPlaying { get; set; } = true;
        /// <summary>
        /// Fixed at false in this stub, unlike Unity, where it is true when running inside the
        /// editor.
        /// </summary>
        public static bool isEditor => false;
        static bool s_Focused = true;

        /// <summary>Window focus; the host sets it, and a change sends OnApplicationFocus(bool) to the scripts.</summary>
        public static bool isFocused
        {
            get => s_Focused;
            set
            {
                if (s_Focused == value) return;
                s_Focused = value;
                EngineLoop.SendToAll("OnApplicationFocus", value);
            }
        }
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        public static string version { get; set; } = "1.0";
        public static int targetFrameRate { get; set; } = -1;

        /// <summary>Every url passed to OpenURL.</summary>
        public static readonly List<string> OpenedURLs = new List<string>();
        /// <summary>Set by Quit.</summary>
        public static bool QuitRequested { get; private set; }

        public static event Action quitting;

        /// <summary>
        /// Nothing is opened here, unlike Unity, which hands the url to the system; the url is only
        /// recorded in OpenedURLs.
        /// </summary>
        public static void OpenURL(string url) => OpenedURLs.Add(url);

        public static void Quit() => Quit(0);

        /// <summary>
        /// The process never exits in this stub, unlike a Unity player, which closes: the call only
        /// sets QuitRequested, sends OnApplicationQuit and raises quitting, and exitCode is
        /// ignored.
        /// </summary>
        public static void Quit(int exitCode)
        {
            if (QuitRequested) return;
            QuitRequested = true;
            EngineLoop.SendToAll("OnApplicationQuit", null);
            try { quitting?.Invoke(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        internal static void ResetState()
        {
            QuitRequested = false;
            OpenedURLs.Clear();
            s_Focused = true;
            targetFrameRate = -1;
        }
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }

        public override string ToString() => width + " x " + height + " @ " + refreshRate + "Hz";
    }

    public static class Screen
    {
        static int s_Width = 1920, s_Height = 1080;

        public static int width => s_Width;
        public static int height => s_Height;
        static bool s_FullScreen = true;
        static bool? s_RequestedFullScreen;

        /// <summary>As in the engine, a mode change asked for here or by SetResolution takes effect at the end of the frame.</summary>
        public static bool fullScreen { get => s_FullScreen; set => s_RequestedFullScreen = value; }

        /// <summary>The monitor's mode (host sets it).</summary>
        public static Resolution currentResolution { get; set; } = new Resolution { width = 1920, height = 1080, refreshRate = 60 };

        /// <summary>The modes the monitor offers (host sets them).</summary>
        public static Resolution[] resolutions { get; set; } =
        {
            new Resolution { width = 1280, height = 720, refreshRate = 60 },
            new Resolution { width = 1600, height = 900, refreshRate = 60 },
            new Resolution { width = 1920, height = 1080, refreshRate = 60 },
        };

        /// <summary>
        /// preferredRefreshRate is ignored here, unlike Unity, which asks the display for that
        /// rate.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate)
        {
            s_Width = width;
            s_Height = height;
            fullScreen = fullscreen;
            Display.main.SetRendering(width, height);
        }

        internal static void ApplyRequestedMode()
        {
            if (s_RequestedFullScreen is bool requested) s_FullScreen = requested;
            s_RequestedFullScreen = null;
        }

        /// <summary>Host API: sets the window size without a mode change.</summary>
        public static void SetSize(int width, int height) { s_Width = width; s_Height = height; }
    }

    public class Display
    {
        public static Display main { get; } = new Display();

        public int renderingWidth { get; set; } = 1920;
        public int renderingHeight { get; set; } = 1080;
        public int systemWidth { get; set; } = 1920;
        public int systemHeight { get; set; } = 1080;

        internal void SetRendering(int w, int h) { renderingWidth = w; renderingHeight = h; }
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
    }

    public static class SystemInfo
    {
        public static string deviceModel { get; set; } = "PC";
        public static string graphicsDeviceName { get; set; } = "Stand-in Graphics Device";
        public static int graphicsMemorySize { get; set; } = 4096;
        public static string operatingSystem { get; set; } = Environment.OSVersion.ToString();
        public static int processorCount { get; set; } = Environment.ProcessorCount;
        public static int processorFrequency { get; set; } = 3000;
        public static string processorType { get; set; } = "Stand-in CPU";
        public static int systemMemorySize { get; set; } = 16384;
    }

    public enum CursorMode { Auto = 0, ForceSoftware = 1 }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        /// <summary>The texture last passed to SetCursor.</summary>
        public static Texture2D CurrentTexture { get; private set; }
        public static Vector2 CurrentHotspot { get; private set; }

        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
        {
            CurrentTexture = texture;
            CurrentHotspot = hotspot;
        }
    }
}

namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        /// <summary>
        /// Reports only the managed heap size from the .NET garbage collector, whereas Unity's
        /// figure is the memory its own allocators hold.
        /// </summary>
        public static long GetTotalAllocatedMemoryLong() => GC.GetTotalMemory(false);
    }
}
