using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Zennetia.Navigation.Logging
{
    /// <summary>
    /// Writes log messages to their caches on a worker thread while it runs (Count: those still
    /// to write), reads a cache back, and hands exceptions on to the exception reporter.
    /// </summary>
    public class LogCenter : ILogCenter
    {
        /// <summary>
        /// Unbounded: Log never blocks, and messages pile up while the worker is stopped.
        /// </summary>
        readonly BlockingCollection<(ILoggingCache Target, string Message)> _queue = new BlockingCollection<(ILoggingCache, string)>();
        readonly IExceptionReporter _exceptionReporter;
        CancellationTokenSource _running;

        public LogCenter(IExceptionReporter exceptionReporter = null)
        {
            _exceptionReporter = exceptionReporter;
        }

        public int Count => _queue.Count;

        public bool IsRunning => _running != null;

        /// <summary>
        /// Messages are queued even when stopped and get written after the next Start.
        /// </summary>
        public void Log(ILoggingCache target, string message) => _queue.Add((target, message));

        public string Read(ILoggingCache target, int sizeInBytes) => target.Read(sizeInBytes);

        public void SendExceptionOffboard(Exception exception, LogSeverity severity, string description = null, IDictionary extraData = null, [CallerMemberName] string caller = "")
        {
            // The local log line carries the caller's name. The reporter, when there is one, gets
            // the bare description.
            Logger.LogException(exception, severity, $"{caller}: {description}", extraData);
            _exceptionReporter?.Report(exception, severity, description, extraData);
        }

        public void Clear()
        {
            // Drops every message not yet written.
            while (_queue.TryTake(out _)) { }
        }

        public void Start()
        {
            if (_running != null) return;
            // The thread captures this run's token, so after Stop and Start the old thread ends on
            // its own token while a new one runs.
            var running = _running = new CancellationTokenSource();
            new Thread(() =>
            {
                try
                {
                    // Cancel ends the loop through OperationCanceledException. Messages still
                    // queued stay for the next Start.
                    foreach (var (target, message) in _queue.GetConsumingEnumerable(running.Token)) target.Write(message);
                }
                catch (OperationCanceledException) { }
            }) { IsBackground = true, Name = "LogCenter" }.Start();
        }

        public void Stop()
        {
            _running?.Cancel();
            _running = null;
        }
    }
}
