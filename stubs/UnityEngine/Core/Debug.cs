// Stand-in for UnityEngine (engine core): Debug, ILogger/Logger, LogType, UnityException.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum LogType { Error = 0, Warning = 2, Log = 3, Exception = 4 }

    public interface ILogger
    {
        bool logEnabled { get; set; }
    }

    public class Logger : ILogger
    {
        public bool logEnabled { get; set; } = true;
        public LogType filterLogType { get; set; } = LogType.Log;

        public bool IsLogTypeAllowed(LogType logType)
        {
            if (!logEnabled) return false;
            if (logType == LogType.Exception) return true;
            if (filterLogType == LogType.Exception) return false;
            return logType <= filterLogType;
        }

        public void Log(LogType logType, object message)
        {
            if (IsLogTypeAllowed(logType)) Debug.Write(logType, message?.ToString() ?? "Null");
        }
    }

    public static class Debug
    {
        /// <summary>Every line logged (also written to the console), e.g. "Warning: text". Tests read it.</summary>
        public static readonly List<string> Logs = new List<string>();
        /// <summary>Whether the lines also go to the console.</summary>
        public static bool WriteToConsole = true;
        /// <summary>Lines drawn with DrawLine/DrawRay during the run (nothing is rendered).</summary>
        public static int LinesDrawn;

        public static ILogger unityLogger { get; } = new Logger();
        /// <summary>
        /// This stub has a setter, unlike Unity, where Debug.isDebugBuild is read-only.
        /// </summary>
        public static bool isDebugBuild { get; set; } = true;

        internal static void Write(LogType type, string text)
        {
            string line = (type == LogType.Log ? "" : type + ": ") + text;
            lock (Logs) Logs.Add(line);
            if (WriteToConsole)
            {
                if (type == LogType.Log || type == LogType.Warning) Console.Out.WriteLine(line);
                else Console.Error.WriteLine(line);
            }
        }

        static void Emit(LogType type, object message)
        {
            var l = unityLogger as Logger;
            if (l != null) l.Log(type, message);
            else if (unityLogger.logEnabled) Write(type, message?.ToString() ?? "Null");
        }

        static string Ctx(object message, Object context)
            => (message?.ToString() ?? "Null") + (context is null ? "" : " [" + SafeName(context) + "]");

        static string SafeName(Object o)
        {
            try { return o.name; } catch { return o.GetType().Name; }
        }

        public static void Log(object message) => Emit(LogType.Log, message);
        public static void LogWarning(object message) => Emit(LogType.Warning, message);
        public static void LogError(object message) => Emit(LogType.Error, message);
        public static void LogException(Exception exception) => LogException(exception, null);

        public static void LogException(Exception exception, Object context)
        {
            if (!unityLogger.logEnabled) return;
            string text = exception == null ? "Null" : exception.GetType().FullName + ": " + exception.Message + "\n" + exception.StackTrace;
            Write(LogType.Exception, Ctx(text, context));
        }

        public static void DrawLine(Vector3 start, Vector3 end) => LinesDrawn++;
        public static void DrawLine(Vector3 start, Vector3 end, Color color) => LinesDrawn++;
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) => LinesDrawn++;
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) => LinesDrawn++;
    }

    public class UnityException : Exception
    {
        public UnityException() : base("A Unity Runtime error occurred!") { }
        public UnityException(string message) : base(message) { }
    }
}
