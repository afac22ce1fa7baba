/*
 * Logging and timing contracts. ILogger writes trace, debug, info, warning and error messages plus
 * incoming and outgoing traffic, and its With methods return an ILogger, so category and request
 * can be chained. LogType levels are bit flags, and IStopwatch reports elapsed time as seconds,
 * milliseconds or a TimeSpan.
 */
using System;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Diagnostics {
    public interface ILogger {
        ILogger WithCategory(string category);
        ILogger WithRequest(string requestId, RequestStringDelegate req);
        void LogException(Exception ex);
        void LogException(Exception ex, string message, params object[] formatArgs);
        void Trace(string message, params object[] formatArgs);
        void Debug(string message, params object[] formatArgs);
        void Info(string message, params object[] formatArgs);
        void Incoming(string message, params object[] formatArgs);
        void Outgoing(string message, params object[] formatArgs);
        void Warn(string message, params object[] formatArgs);
        void Error(string message, params object[] formatArgs);
        void WriteEntry(LogEntry entry);
    }

    [Unobfuscated]
    internal interface IStopwatch {
        void Start();
        void Stop();
        void Reset();

        bool IsRunning {
            get;
        }

        double ElapsedSeconds {
            get;
        }

        double ElapsedMilliseconds {
            get;
        }

        TimeSpan Elapsed {
            get;
        }
    }

    public enum LogDirection {
        None = 0,
        Incoming = 1,
        Outgoing = 2,
    }

    public delegate void LogEventHandler(LogEntry ev);

    [Flags]
    public enum LogType {
        None = 0,
        Trace = 1,
        Debug = 2,
        Info = 4,
        Warn = 8,
        Error = 16,
    }

    internal enum RequestLoggerMode {
        Normal = 0,
        ExceptionOnly = 1,
    }

    /// <summary>
    /// Produces a request's text when called, and WithRequest takes one alongside the request id.
    /// </summary>
    public delegate string RequestStringDelegate();
}
