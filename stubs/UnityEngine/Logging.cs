// Stand-in for Unity's Debug and Application: own code for the headless run, not Unity's.
// What is logged is printed to the console and raised to Application's log events.
using System;

namespace UnityEngine
{
    public enum LogType
    {
        Error,
        Assert,
        Warning,
        Log,
        Exception
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;

        public static bool isPlaying
        {
            get { return true; }
        }

        public static bool isQuitting { get; internal set; }

        /// <summary>
        /// Where the game keeps its data: the folder QUATEVIA_DATA names, else the user's local application data.
        /// </summary>
        public static string persistentDataPath { get; internal set; } = DefaultDataPath();

        internal static string DefaultDataPath()
        {
            string setting = Environment.GetEnvironmentVariable("QUATEVIA_DATA");
            return string.IsNullOrEmpty(setting) ? System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "QuateVia") : setting;
        }

        internal static void Raise(string condition, string stackTrace, LogType type)
        {
            if (logMessageReceivedThreaded != null) logMessageReceivedThreaded(condition, stackTrace, type);
            if (logMessageReceived != null) logMessageReceived(condition, stackTrace, type);
        }
    }

    public static class Debug
    {
        /// <summary>
        /// Always true here. In Unity it is false in release builds that are not development
        /// builds.
        /// </summary>
        public static bool isDebugBuild
        {
            get { return true; }
        }

        private static void Write(LogType type, string message, string stackTrace)
        {
            string prefix = type == LogType.Log ? "" : "[" + type + "] ";
            Host.output.WriteLine(prefix + message);
            Application.Raise(message, stackTrace, type);
        }

        public static void Log(object message)
        {
            Write(LogType.Log, message == null ? "Null" : message.ToString(), Environment.StackTrace);
        }

        /// <summary>
        /// The context is dropped, as in the LogWarning and LogError overloads below. Unity uses it
        /// to link the message to that object in the editor.
        /// </summary>
        public static void Log(object message, Object context)
        {
            Log(message);
        }

        public static void LogWarning(object message)
        {
            Write(LogType.Warning, message == null ? "Null" : message.ToString(), Environment.StackTrace);
        }

        public static void LogWarning(object message, Object context)
        {
            LogWarning(message);
        }

        public static void LogError(object message)
        {
            Write(LogType.Error, message == null ? "Null" : message.ToString(), Environment.StackTrace);
        }

        public static void LogError(object message, Object context)
        {
            LogError(message);
        }

        public static void LogErrorFormat(string format, params object[] args)
        {
            LogError(string.Format(format, args));
        }

        public static void LogException(Exception exception)
        {
            Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "");
        }

        /// <summary>
        /// Draws nothing and ignores every argument, whereas Unity draws the line in the Scene
        /// view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color = default(Color), float duration = 0f, bool depthTest = true)
        {
        }
    }
}
