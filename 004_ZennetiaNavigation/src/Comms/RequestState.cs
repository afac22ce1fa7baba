using System;

namespace Zennetia.Navigation.Comms
{
    /// <summary>
    /// Where a request stands: its status and, after a failure, the error.
    /// </summary>
    public class RequestState
    {
        public CommsRequestStatus Status { get; set; }

        public CommsRequestException Error { get; set; }
    }

    /// <summary>
    /// How long a request stays worth sending after it was made.
    /// </summary>
    public class ExpirationPolicy
    {
        public static readonly ExpirationPolicy Never = new ExpirationPolicy(TimeSpan.MaxValue);

        public ExpirationPolicy(TimeSpan maximumAge)
        {
            MaximumAge = maximumAge;
        }

        public TimeSpan MaximumAge { get; }

        public bool IsExpired(DateTime timeStamp) => MaximumAge != TimeSpan.MaxValue && DateTime.UtcNow - timeStamp > MaximumAge;
    }
}
