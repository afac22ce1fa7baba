/*
 * Logging front end: formatted messages with an optional LogType, debug and exception variants,
 * memory and timing notes, and key-value tracking.
 */
using System.Collections.Generic;
using Xamarin.Forms.Internals;

namespace Zennetia.Navigation.Logging
{
    public interface ILogger
    {
        void Log(string format, params object[] args);

        /// <summary>
        /// When the first argument is a LogType, calls bind to this overload instead of treating it
        /// as a params value.
        /// </summary>
        void Log(LogType logType, string format, params object[] args);

        void Debug(string format, params object[] args);

        void Debug(LogType logType, string format, params object[] args);

        void LogException(string format, params object[] args);

        void LogException(LogType logType, string format, params object[] args);

        void LogMemoryUsage(LogType logType, string message);

        void LogTiming(LogType logType, string message);

        void Track(string id, string key, string value);

        void Track(string id, Dictionary<string, string> keyValues);
    }
}
