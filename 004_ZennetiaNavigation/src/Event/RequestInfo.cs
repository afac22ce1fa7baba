using System;

namespace Zennetia.Navigation.Event
{
    /// <summary>
    /// A request posted through IEventBus.Request: the request itself, who sent it and when it
    /// times out.
    /// </summary>
    public class RequestInfo
    {
        public RequestInfo(EventBusRequest request, object sender, DateTime expiresAt)
        {
            Request = request;
            Sender = sender;
            ExpiresAt = expiresAt;
        }

        public EventBusRequest Request { get; }

        public object Sender { get; }

        public DateTime ExpiresAt { get; }
    }

    /// <summary>
    /// Posted by the bus when a request got no reply (EndOfStream) before its timeout.
    /// </summary>
    public class RequestTimeout : IEventBusReply
    {
        public RequestTimeout(EventBusRequest request)
        {
            Request = request;
        }

        public EventBusRequest Request { get; }

        public bool EndOfStream => true;
    }

    /// <summary>
    /// Posted when the server's reply to a request failed: the request ends at once with its error,
    /// as it would at its timeout.
    /// </summary>
    public class RequestFailed : RequestTimeout
    {
        public RequestFailed(EventBusRequest request, Exception error) : base(request)
        {
            Error = error;
        }

        public Exception Error { get; }
    }
}
