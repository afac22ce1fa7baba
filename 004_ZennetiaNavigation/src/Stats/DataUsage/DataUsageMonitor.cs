using System;
using System.Threading;

namespace Zennetia.Navigation.Stats.DataUsage
{
    /// <summary>
    /// Has the device's data usage reported for the time it runs: once when stopped (a trip), or
    /// also every interval while it runs (scheduled), each report covering the time since the last.
    /// </summary>
    public class DataUsageMonitor : IDataUsageMonitor
    {
        readonly Func<IDataUsageReporter> _reporter;
        readonly Func<TimeSpan?> _interval;
        readonly object _lock = new object();
        Timer _timer;
        DateTimeOffset _from;

        /// <param name="interval">Null for a monitor that reports only when stopped.</param>
        public DataUsageMonitor(Func<IDataUsageReporter> reporter, Func<TimeSpan?> interval)
        {
            _reporter = reporter;
            _interval = interval;
        }

        public bool IsEnabled { get; private set; }

        public void Start()
        {
            lock (_lock)
            {
                var reporter = _reporter();
                if (IsEnabled || reporter == null || !reporter.IsApiVersionSupported()) return;
                IsEnabled = true;
                _from = DateTimeOffset.UtcNow;
                var interval = _interval();
                if (interval != null) _timer = new Timer(_ => Report(), null, interval.Value, interval.Value);
            }
        }

        public void Stop()
        {
            lock (_lock)
            {
                if (!IsEnabled) return;
                _timer?.Dispose();
                _timer = null;
                Report();
                IsEnabled = false;
            }
        }

        void Report()
        {
            lock (_lock)
            {
                var to = DateTimeOffset.UtcNow;
                _reporter().PrintDataUsage(_from.ToUnixTimeMilliseconds(), to.ToUnixTimeMilliseconds());
                _from = to;
            }
        }
    }
}
