using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Zennetia.Navigation.Logging;

namespace Zennetia.Navigation.Comms
{
    /// <summary>
    /// One request to a server whose answer is read into TData. RequestAsync sends it on a worker
    /// thread; RequestAsyncCompleted then reports the result, the error or the cancel.
    /// </summary>
    public class CommsRequest<TData> : ICommsRequest<TData>, IManageable
    {
        readonly HttpMethod _method;
        readonly string _resourcePath;
        readonly IDictionary<string, string> _parameters;
        readonly string _body;
        readonly Func<string, TData> _read;
        /// <summary>
        /// Each request has one source, and a cancel cannot be undone. A cancelled request run
        /// again stops at once.
        /// </summary>
        readonly CancellationTokenSource _cancellation = new CancellationTokenSource();

        public CommsRequest(IServer server, HttpMethod method, string resourcePath, IDictionary<string, string> parameters,
            string body, Func<string, TData> read, RequestPriority priority = RequestPriority.MediumPriority)
        {
            Server = server;
            _method = method;
            _resourcePath = resourcePath;
            _parameters = parameters;
            _body = body;
            _read = read;
            Priority = priority;
        }

        public event Action<ICommsRequest, CommsRequestStatus> StateChanged;
        public event Action<ICommsRequest> RequestRetry;
        public event Action<ICommsRequest> RequestRetryAfterAutoLogin;
        public event Action<ICommsRequest> RequestDeactivate;
        public event Action<ICommsRequest> RequestComplete;
        public event RequestAsyncCompletedEventHandler<TData> RequestAsyncCompleted;

        public int PersistenceId { get; set; }

        /// <summary>
        /// Set when the request object is made, not when it is sent.
        /// </summary>
        public DateTime TimeStamp { get; } = DateTime.UtcNow;

        public ExpirationPolicy ExpirationPolicy { get; set; } = ExpirationPolicy.Never;

        public IServer Server { get; set; }

        public RequestPriority Priority { get; }

        public RequestInfo RequestInfo { get; private set; }

        /// <summary>
        /// The value is in milliseconds. Zero or less means HttpTransport waits without a time
        /// limit.
        /// </summary>
        public int Timeout { get; set; } = 30000;

        public bool IsPaused => false;

        public RequestState State { get; set; } = new RequestState();

        public FuncIsFixableAuthenticationIssue IsFixableAuthenticationIssue { get; set; }

        public void RequestAsync()
        {
            // The task is discarded. Completion is reported only through RequestAsyncCompleted and
            // RequestComplete.
            Task.Run(() => Run());
        }

        /// <summary>Sends the request on the calling thread and reports its outcome.</summary>
        public void Run()
        {
            SetStatus(CommsRequestStatus.Running);
            try
            {
                var text = HttpTransport.Send(Server, _method, _resourcePath, _parameters, _body, Timeout, _cancellation.Token);
                RequestInfo = new RequestInfo { ContentLength = text.Length, CurrentPosition = text.Length, RetryCount = RequestInfo.RetryCount };
                var result = _read(text);
                // Complete is set only after _read succeeds. A read failure lands in the general
                // catch as an Error.
                SetStatus(CommsRequestStatus.Complete);
                Complete(new AsyncCompletedEventArgs<TData>(result, null, false));
            }
            catch (OperationCanceledException)
            {
                // HttpTransport lets this through only for this request's own cancel, because it
                // turns timeouts into a CommsRequestException.
                SetStatus(CommsRequestStatus.Cancelled);
                Complete(new AsyncCompletedEventArgs<TData>(default(TData), null, true));
            }
            catch (Exception e)
            {
                Logger.Log($"Request {Server.Name} {_resourcePath} failed: {e.Message}");
                var commsError = e as CommsRequestException;
                // Null for any other exception, which replaces an earlier error.
                State.Error = commsError;
                if (commsError != null && commsError.Error == CommsRequestError.Unauthorized
                    && IsFixableAuthenticationIssue != null && IsFixableAuthenticationIssue(this, commsError))
                {
                    // Neither completion event fires and the status stays Running. The retry
                    // decides what happens next.
                    RequestRetryAfterAutoLogin?.Invoke(this);
                    return;
                }
                SetStatus(CommsRequestStatus.Error);
                Complete(new AsyncCompletedEventArgs<TData>(default(TData), e, false));
            }
        }

        /// <summary>
        /// Completes the request as cancelled, not as an error, if the send is still under way.
        /// </summary>
        public void Cancel()
        {
            _cancellation.Cancel();
        }

        public void FireRequestCompleteEvent()
        {
            RequestComplete?.Invoke(this);
        }

        void Complete(AsyncCompletedEventArgs<TData> args)
        {
            try
            {
                // A throwing handler is only logged, so RequestComplete still fires after it.
                RequestAsyncCompleted?.Invoke(this, args);
            }
            catch (Exception e)
            {
                Logger.LogException(e, LogSeverity.Error, $"Completion handler of {Server.Name} {_resourcePath} failed.");
            }
            FireRequestCompleteEvent();
        }

        void SetStatus(CommsRequestStatus status)
        {
            State.Status = status;
            StateChanged?.Invoke(this, status);
        }
    }
}
