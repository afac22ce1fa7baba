/*
 * Runs an action synchronously and reports its duration, optionally raising a one-time callback if
 * it outlasts a limit.
 */
using System;
using System.Diagnostics;
using System.Timers;

namespace Zennetia.GeoBase.Util
{
    internal static class DelegateUtil
    {
        internal static void TimedAction(Action action, Action<TimeSpan> onComplete)
        {
            var timer = Stopwatch.StartNew();
            action();
            onComplete(timer.Elapsed);
        }

        internal static void TimedAction(Action action, Action<TimeSpan> onComplete, TimeSpan maxTime, Action onMaxTimeExceeded)
        {
            var maxTimeTimer = new Timer(maxTime.TotalMilliseconds)
            {
                AutoReset = false
            };
            // Fires on a thread-pool thread while the action is still running and does not stop
            // it; stopping before onComplete keeps it from firing later.
            maxTimeTimer.Elapsed += (source, args) => onMaxTimeExceeded();
            maxTimeTimer.Start();

            TimedAction(action, time =>
            {
                maxTimeTimer.Stop();
                onComplete(time);
            });
        }
    }
}
