using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Zennetia.Navigation.Logging
{
    /// <summary>
    /// The app's log: each entry is one time-stamped line, kept in a bounded in-memory tail and
    /// appended to the log file once the app has named one (LogFilePath).
    /// </summary>
    public static class Logger
    {
        const int TailSize = 500;
        static readonly object _lock = new object();
        static readonly Queue<string> _tail = new Queue<string>();

        /// <summary>The file the log is appended to; null keeps the log in memory only.</summary>
        public static string LogFilePath { get; set; }

        /// <summary>The most recent entries, oldest first.</summary>
        public static IList<string> Tail
        {
            get { lock (_lock) return _tail.ToList(); }
        }

        public static void Log(string format, params object[] args) => Write(LogType.Generic, "INFO", Format(format, args));

        public static void Log(LogType logType, string format, params object[] args) => Write(logType, "INFO", Format(format, args));

        public static void Debug(string format, params object[] args) => Write(LogType.Generic, "DEBUG", Format(format, args));

        public static void LogException(Exception exception, LogSeverity severity, string description = null, IDictionary extraData = null)
            => LogException(LogType.Generic, exception, severity, description, extraData);

        public static void LogException(LogType logType, Exception exception, LogSeverity severity, string description = null, IDictionary extraData = null)
        {
            var text = description == null ? "" : description + " ";
            if (extraData != null)
            {
                foreach (DictionaryEntry entry in extraData) text += $"[{entry.Key}={entry.Value}] ";
            }
            Write(logType, severity.ToString().ToUpperInvariant(), text + exception);
        }

        public static void Track(string id, string key, string value) => Write(LogType.Generic, "TRACK", $"{id}: {key}={value}");

        static string Format(string format, object[] args)
        {
            // Messages are often already formatted (interpolated) and may hold braces.
            return args == null || args.Length == 0 ? format : string.Format(format, args);
        }

        static void Write(LogType logType, string level, string message)
        {
            var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {level} [{logType}] {message}";
            lock (_lock)
            {
                _tail.Enqueue(line);
                while (_tail.Count > TailSize) _tail.Dequeue();
                if (LogFilePath != null)
                {
                    try { File.AppendAllText(LogFilePath, line + Environment.NewLine); }
                    catch (IOException) { }
                }
            }
        }
    }
}
