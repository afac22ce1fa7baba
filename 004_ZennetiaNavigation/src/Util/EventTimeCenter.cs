/*
 * Rate-limits an action: OccurAtMinimumPeriod runs it only when more than the period has passed
 * since its last run, and otherwise runs the optional fallback.
 */
using Zennetia.Navigation.Abstractions;
using System;

namespace Zennetia.Navigation.Util
{
    public class EventTimeCenter
    {
        private readonly TimeService _timeService;
        /// <summary>
        /// Tick zero makes the first call run the action for any realistic current time.
        /// </summary>
        private DateTime lastOccurred = new DateTime(0);
        public EventTimeCenter(TimeService timeService = null)
        {
            _timeService = timeService ?? new TimeService();
        }

        public void OccurAtMinimumPeriod(TimeSpan period, Action action, Action orElse = null)
        {
            var now = _timeService.UtcNow;
            if (now.Subtract(lastOccurred) > period)
            {
                // The timestamp moves only when the action runs, so skipped calls do not extend
                // the wait.
                lastOccurred = now;
                action();
            }
            else
            {
                orElse?.Invoke();
            }
        }
    }
}
