/*
 * Keeps named counters, timers and gauges and broadcasts every value they report to MetricUpdated
 * subscribers. Metrics are built on first request by name and cached per kind behind their own
 * reader-writer lock, and each forwards its values to FireUpdateSafely tagged with its name. The
 * static constructor also registers four callbacks with the native library, so native code drives
 * the same named metrics.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Zennetia.GeoBase.Util
{
    internal static class PerformanceMonitor
    {

        #region Static Fields

        private static readonly List<Action<string, long>> _subscribers;

        private static readonly ReaderWriterLock _subscriberLock;

        private static readonly ReaderWriterLock _gaugeLock;

        private static readonly ReaderWriterLock _timerLock;

        private static readonly ReaderWriterLock _counterLock;

        private static readonly Dictionary<string, PerformanceGauge> _gauges;

        private static readonly Dictionary<string, PerformanceTimer> _timers;

        private static readonly Dictionary<string, PerformanceCounter> _counters;

        /// <summary>
        /// Milliseconds to wait for any lock; ReaderWriterLock throws ApplicationException when the
        /// wait expires.
        /// </summary>
        private const int LockTimeout = 1000;

        /// <summary>
        /// Held in static fields so the garbage collector cannot reclaim these delegates while
        /// native code holds function pointers to them.
        /// </summary>
        private static readonly ValueCallback _timerCallback;

        private static readonly ValueCallback _gaugeCallback;

        private static readonly NamedCallback _counterIncrementCallback;

        private static readonly NamedCallback _counterDecrementCallback;

        #endregion

        #region Constructor

        static PerformanceMonitor()
        {
            _subscribers = new List<Action<string, long>>();

            _subscriberLock = new ReaderWriterLock();
            _gaugeLock = new ReaderWriterLock();
            _timerLock = new ReaderWriterLock();
            _counterLock = new ReaderWriterLock();

            _gauges = new Dictionary<string, PerformanceGauge>();
            _timers = new Dictionary<string, PerformanceTimer>();
            _counters = new Dictionary<string, PerformanceCounter>();

            _counterIncrementCallback = NativeCounterIncrement;
            _counterDecrementCallback = NativeCounterDecrement;
            _timerCallback = NativeTimerReport;
            _gaugeCallback = NativeGaugeReport;

            // Register native bridges.
            PerformanceInterop.SetCounterIncrementCallback(_counterIncrementCallback);
            PerformanceInterop.SetCounterDecrementCallback(_counterDecrementCallback);
            PerformanceInterop.SetGaugeCallback(_gaugeCallback);
            PerformanceInterop.SetTimerCallback(_timerCallback);
        }

        #endregion

        #region Native Callbacks

        private static void NativeCounterIncrement(string bucket)
        {
            GetCounter(bucket).Increment();
        }

        private static void NativeCounterDecrement(string bucket)
        {
            GetCounter(bucket).Decrement();
        }

        private static void NativeGaugeReport(string bucket, long value)
        {
            GetGauge(bucket).Report(value);
        }

        /// <summary>
        /// The cast is valid because the timer cache only ever holds PerformanceTimer instances
        /// built in GetTimer.
        /// </summary>
        private static void NativeTimerReport(string bucket, long value)
        {
            ((PerformanceTimer)GetTimer(bucket)).Report(value);
        }

        #endregion

        #region Response

        /// <summary>
        /// Calls subscribers in subscription order on the reporting thread under the reader lock;
        /// an exception from one propagates to the reporter and skips the rest for that update.
        /// </summary>
        private static void FireUpdateSafely(string bucket, long value)
        {
            _subscriberLock.AcquireReaderLock(LockTimeout);
            try
            {
                foreach (var subscriber in _subscribers)
                {
                    subscriber(bucket, value);
                }
            }
            finally
            {
                _subscriberLock.ReleaseReaderLock();
            }
        }

        /// <summary>
        /// Handlers live in a list, so adding one twice makes it run twice and remove drops only
        /// its first occurrence.
        /// </summary>
        public static event Action<string, long> MetricUpdated
        {
            add
            {
                _subscriberLock.AcquireWriterLock(LockTimeout);
                try
                {
                    _subscribers.Add(value);
                }
                finally
                {
                    _subscriberLock.ReleaseWriterLock();
                }
            }
            remove
            {
                _subscriberLock.AcquireWriterLock(LockTimeout);
                try
                {
                    _subscribers.Remove(value);
                }
                finally
                {
                    _subscriberLock.ReleaseWriterLock();
                }
            }
        }

        #endregion

        #region Inner Classes

        private class PerformanceGauge : IPerformanceGauge
        {
            private readonly Action<long> _report;
            private long _level;

            public PerformanceGauge(Action<long> report)
            {
                _report = report;
            }

            public void Report(long value)
            {
                // Stores the latest level atomically before forwarding it.
                Interlocked.Exchange(ref _level, value);
                _report(value);
            }
        }

        private class PerformanceTimer : IPerformanceTimer
        {
            private readonly Action<long> _report;

            public PerformanceTimer(Action<long> report)
            {
                _report = report;
            }

            public void Time(Action task)
            {
                var stopwatch = Stopwatch.StartNew();
                task();
                // Reports TimeSpan ticks of 100 nanoseconds; if task throws, nothing is reported.
                _report(stopwatch.Elapsed.Ticks);
            }

            public void Report(long elapsed)
            {
                // Values from native code are forwarded unchanged.
                _report(elapsed);
            }
        }

        private class PerformanceCounter : IPerformanceCounter
        {
            private readonly Action<long> _report;
            private long _count;

            public PerformanceCounter(Action<long> report)
            {
                _report = report;
            }

            public void Increment()
            {
                // Reports the count after the change, e.g. from 2 an increment reports 3;
                // decrements can take it below zero.
                _report(Interlocked.Increment(ref _count));
            }

            public void Decrement()
            {
                _report(Interlocked.Decrement(ref _count));
            }
        }

        #endregion

        #region Delegates

        public delegate void NamedCallback(string bucket);

        public delegate void ValueCallback(string bucket, long value);

        #endregion

        #region Static Methods

        /// <summary>
        /// Returns the cached metric for key, building it only under the writer lock after a second
        /// lookup, so concurrent callers get one shared instance per key.
        /// </summary>
        private static T BuildOrRetrieve<T>(string key, ReaderWriterLock cacheLock, IDictionary<string, T> cache, Func<T> build)
        {
            cacheLock.AcquireReaderLock(LockTimeout);
            try
            {
                T metric;
                if (cache.TryGetValue(key, out metric))
                {
                    return metric;
                }

                // Upgrading can let another writer in first, so the second lookup catches a metric
                // inserted meanwhile, e.g. two threads both missing "x" share whichever instance
                // was built first.
                cacheLock.UpgradeToWriterLock(LockTimeout);
                if (cache.TryGetValue(key, out metric))
                {
                    return metric;
                }

                cache[key] = metric = build();
                return metric;
            }
            finally
            {
                // Frees whichever lock is held at that point, reader or upgraded writer, so one
                // call covers every return path.
                cacheLock.ReleaseLock();
            }
        }

        public static IPerformanceTimer GetTimer(string bucket)
        {
            // The report action captures bucket, so values reach subscribers tagged with the
            // metric's name.
            return BuildOrRetrieve(bucket, _timerLock, _timers, () => new PerformanceTimer(value => FireUpdateSafely(bucket, value)));
        }

        public static IPerformanceCounter GetCounter(string bucket)
        {
            return BuildOrRetrieve(bucket, _counterLock, _counters, () => new PerformanceCounter(value => FireUpdateSafely(bucket, value)));
        }

        public static IPerformanceGauge GetGauge(string bucket)
        {
            return BuildOrRetrieve(bucket, _gaugeLock, _gauges, () => new PerformanceGauge(value => FireUpdateSafely(bucket, value)));
        }

        #endregion

    }
}
