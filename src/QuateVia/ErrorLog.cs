using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace QuateVia
{
    /// <summary>
    /// Keeps the errors and exceptions that are logged, with the info lines logged through LogInfo before them,
    /// so that an error report can tell what happened.
    /// </summary>
    public class ErrorLog
    {
        private static ErrorLog _current;

        private readonly List<string> entries = new List<string>();

        public ErrorLog()
        {
            // LogInfo writes to the most recently created log.
            _current = this;
            LogCallbackHandler.RegisterLogCallback(HandleLog);
        }

        private void HandleLog(string condition, string stackTrace, LogType type)
        {
            // Warnings and plain logs are not kept.
            if (type == LogType.Error || type == LogType.Exception || type == LogType.Assert)
            {
                // Locked because LogInfo and GetErrorLog use the same list.
                lock (entries)
                {
                    // Entries are never removed. Times are seconds since startup, for example
                    // "[12.34] Error: ...".
                    entries.Add(string.Format("[{0:F2}] {1}: {2}\n{3}", Time.realtimeSinceStartup, type, condition, stackTrace));
                }
            }
        }

        /// <summary>
        /// Adds a line that is not an error but tells what the game was doing.
        /// </summary>
        public static void LogInfo(string info)
        {
            if (_current == null) return;

            lock (_current.entries)
            {
                _current.entries.Add(string.Format("[{0:F2}] Info: {1}", Time.realtimeSinceStartup, info));
            }
        }

        /// <summary>
        /// Returns the newest entries, at most limit of them, oldest first.
        /// </summary>
        public string GetErrorLog(int limit)
        {
            StringBuilder sb = new StringBuilder();
            lock (entries)
            {
                // With 10 entries and a limit of 3, the loop starts at index 7. A limit of zero or
                // less returns an empty string.
                for (int i = Mathf.Max(0, entries.Count - limit); i < entries.Count; i++)
                {
                    sb.AppendLine(entries[i]);
                }
            }
            return sb.ToString();
        }
    }
}
