/*
 * Immutable retry settings that hold a limit mode, a remaining count and delays. CanRetry depends
 * only on RetriesRemaining, which reports int.MaxValue when unlimited.
 */
using System;

namespace Zennetia.Navigation.Types
{
    public class RequestRetryState
    {
        public enum RetryLimit { LimitByCount, Unlimited }
        private readonly bool _randomized;
        private readonly RetryLimit _limit;
        private readonly int _remaining;
        private readonly TimeSpan _delay;
        private readonly TimeSpan _maxDelay;
        
        /// <summary>
        /// A count limit of zero makes CanRetry false, and both delays are set to
        /// TimeSpan.MaxValue.
        /// </summary>
        public static RequestRetryState NoRetry()
        {
            return new RequestRetryState(RetryLimit.LimitByCount, 0, TimeSpan.MaxValue, TimeSpan.MaxValue, false);
        }
        
        public RequestRetryState(RetryLimit limit, int remaining, TimeSpan initialDelay, TimeSpan maxDelay,
            bool randomized = false)
        {
            _limit = limit;
            // Under Unlimited the stored count stays 0 and the remaining argument is ignored.
            // RetriesRemaining reports int.MaxValue instead.
            if (limit == RetryLimit.LimitByCount)
            {
                _remaining = remaining;
            }

            _delay = initialDelay;
            _maxDelay = maxDelay;
            _randomized = randomized;
        }

        public int RetriesRemaining => _limit == RetryLimit.Unlimited ? int.MaxValue : _remaining;

        public TimeSpan Delay => _delay;

        /// <summary>
        /// A zero or negative count gives false, for example LimitByCount with -1.
        /// </summary>
        public bool CanRetry => RetriesRemaining > 0;
    }
}
