/*
 * A comms request with an int identity, lifecycle events, a timestamp, an expiration policy, a
 * priority, and a settable server, state, timeout and auth-fix predicate. The generic form adds a
 * typed completion event. Newtonsoft.Json skips Server, RequestInfo, IsPaused and State when
 * serializing, so those are not part of a serialized request.
 */
using Newtonsoft.Json;
using System;
using Zennetia.Navigation.Persistence;

namespace Zennetia.Navigation.Comms
{
    public interface ICommsRequest : IIdentifiable<int>
    {
        event Action<ICommsRequest, CommsRequestStatus> StateChanged;
        event Action<ICommsRequest> RequestRetry;
        event Action<ICommsRequest> RequestRetryAfterAutoLogin;
        event Action<ICommsRequest> RequestDeactivate;
        event Action<ICommsRequest> RequestComplete;

        DateTime TimeStamp { get; }
        ExpirationPolicy ExpirationPolicy { get; }

        [JsonIgnore]
        IServer Server { get; set; }

        RequestPriority Priority { get; }

        [JsonIgnore]
        RequestInfo RequestInfo { get; }

        int Timeout { get; set; }

        [JsonIgnore]
        bool IsPaused { get; }

        [JsonIgnore]
        RequestState State { get; set; }

        FuncIsFixableAuthenticationIssue IsFixableAuthenticationIssue { get; set; }

        void RequestAsync();

        void Cancel();

        void FireRequestCompleteEvent();
    }

    public interface ICommsRequest<TData> : ICommsRequest
    {
        event RequestAsyncCompletedEventHandler<TData> RequestAsyncCompleted;
    }

    /// <summary>
    /// A struct, so the RequestInfo property hands back a copy, and changes made to that copy never
    /// reach the request.
    /// </summary>
    public struct RequestInfo
    {
        public int RetryCount { get; set; }

        public long ContentLength { get; set; }

        public long CurrentPosition { get; set; }

        /// <summary>
        /// Integer percent, multiplied before dividing, so position 512 of 2048 gives 25; a
        /// ContentLength of 0 throws DivideByZeroException.
        /// </summary>
        public long Progress => 100 * CurrentPosition / ContentLength;
    }
}
