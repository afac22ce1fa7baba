using System;

namespace Zennetia.Navigation.RouteReporting
{
    /// <summary>Whether NavMon took what was sent, or why not.</summary>
    public abstract class SendResult
    {
        protected SendResult(bool accepted, Exception error)
        {
            Accepted = accepted;
            Error = error;
        }

        public bool Accepted { get; }

        public Exception Error { get; }
    }

    /// <summary>The outcome of an ETA update.</summary>
    public class SendEtaResult : SendResult
    {
        public SendEtaResult(bool accepted, Exception error) : base(accepted, error)
        {
        }
    }

    /// <summary>The outcome of a batch of positions.</summary>
    public class SendPositionsResult : SendResult
    {
        public SendPositionsResult(bool accepted, Exception error) : base(accepted, error)
        {
        }
    }

    /// <summary>The outcome of sending a route.</summary>
    public class SendRouteResult : SendResult
    {
        public SendRouteResult(bool accepted, Exception error) : base(accepted, error)
        {
        }
    }
}
