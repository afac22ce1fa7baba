/*
 * Keeps one traffic source registration: its URL, the type built from downloaded XML, the current
 * native source and when that data expires. FetchLatestData decides whether to download: nothing
 * happens without a URL or while data is unexpired unless prefetching, and a request starts only
 * when none is running and none started in the last 20 seconds. The response goes through the data
 * delegate, is parsed by the type's XmlReader constructor, replaces Traffic and renews the expiry.
 * A failure enters a failing state that makes callers throw or log, and a retry is queued every 30
 * seconds until one succeeds or no caller has asked for data for 5 minutes. _requestInProgress is
 * unset while a request runs, and blocking callers wait on it.
 */
using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Xml;
using Zennetia.GeoBase.Diagnostics;
using Zennetia.GeoBase.Exceptions;

namespace Zennetia.GeoBase.Traffic
{
    internal class SourceInfo
    {
        /// <summary>
        /// Validity used when validFor is zero.
        /// </summary>
        private static readonly TimeSpan DefaultTimeout = TimeSpan.FromDays(14);
        /// <summary>
        /// Minimum gap between two requests started by FetchLatestData, measured from
        /// _lastRequestToTrafficServerTimestamp.
        /// </summary>
        private static readonly TimeSpan MinimumUrlRequestSpacing = TimeSpan.FromSeconds(20);
        private static readonly TimeSpan TrafficFetchTimeout = TimeSpan.FromSeconds(30);
        /// <summary>
        /// Retries go on only while a FetchLatestData call happened within this span.
        /// </summary>
        private static readonly TimeSpan RetryWindow = TimeSpan.FromMinutes(5);
        /// <summary>
        /// Delay before each queued retry.
        /// </summary>
        private static readonly TimeSpan MinimumTimeBetweenRetries = TimeSpan.FromSeconds(30);
        /// <summary>
        /// _expiryLock guards expiryUTC; _lock guards _traffic, _isFetchFailing and the decision to
        /// start a request.
        /// </summary>
        private readonly object _expiryLock = new object();
        private readonly object _lock = new object();
        /// <summary>
        /// Signaled when idle: Reset when a request starts, Set when its response is handled or it
        /// fails to start. It starts signaled so a first wait returns at once.
        /// </summary>
        private readonly ManualResetEvent _requestInProgress = new ManualResetEvent(true);
        private readonly HandleDataDelegate _dataDelegate;
        private readonly ICredentials _credentials;
        private bool _isFetchFailing;
        /// <summary>
        /// Starts at MinValue so the first spacing check always passes.
        /// </summary>
        private DateTime _lastRequestToTrafficServerTimestamp;

        internal string url;
        internal Type type;

        private INativeTrafficSource _traffic;
        /// <summary>
        /// Zero means DefaultTimeout is used instead.
        /// </summary>
        internal readonly TimeSpan validFor;
        /// <summary>
        /// Starts at construction time, so a new source counts as expired and the first call
        /// fetches.
        /// </summary>
        internal DateTime expiryUTC;

        private readonly object _lastFetchTimestampLock = new object();
        /// <summary>
        /// Time of the last FetchLatestData call, whether or not it fetched; the retry window is
        /// measured from it.
        /// </summary>
        private DateTime _lastFetchTimestamp;

        private readonly object _lastExceptionLock = new object();
        private Exception _lastExceptionOnFetchFromTrafficServer;

        internal INativeTrafficSource Traffic
        {
            get
            {
                lock (_lock)
                {
                    return _traffic;
                }
            }
            set
            {
                lock (_lock)
                {
                    _traffic = value;
                }
            }
        }

        private DateTime LastFetchTimestamp
        {
            get
            {
                lock (_lastFetchTimestampLock)
                {
                    return _lastFetchTimestamp;
                }
            }

            set
            {
                lock (_lastFetchTimestampLock)
                {
                    _lastFetchTimestamp = value;
                }
            }
        }

        private Exception LastExceptionOnFetchFromTrafficServer
        {
            get
            {
                lock (_lastExceptionLock)
                {
                    return _lastExceptionOnFetchFromTrafficServer;
                }
            }

            set
            {
                lock (_lastExceptionLock)
                {
                    _lastExceptionOnFetchFromTrafficServer = value;
                }
            }
        }

        /// <summary>
        /// Stored here for callers that compute a prefetch back-off; this class only keeps the
        /// value.
        /// </summary>
        public int PrefetchFailureDelayFactor { get; set; }

        internal SourceInfo(string url, TimeSpan timeRange, Type type, IGenericTrafficSource traffic,
                            HandleDataDelegate del, ICredentials credentials, ILogger logger)
        {
            this.url = url;
            this.type = type;
            // An in-memory source is wrapped now; a URL source gets Traffic only after its first
            // download.
            if (traffic != null)
                Traffic = NativeTrafficSourceFactory.CreateNativeSource(traffic);
            _dataDelegate = del;
            _lastRequestToTrafficServerTimestamp = DateTime.MinValue;
            validFor = timeRange;
            expiryUTC = DateTime.UtcNow;
            _credentials = credentials;
            Logger = logger;
        }

        /// <summary>
        /// With no delegate the response stream is parsed as it arrives; otherwise the delegate's
        /// returned stream is parsed.
        /// </summary>
        internal Stream HandleData(Stream input)
        {
            if (_dataDelegate != null)
                return _dataDelegate(input);
            else return input;
        }

        internal ILogger Logger { get; private set; }

        internal DateTime GetExpiry()
        {
            lock (_expiryLock)
            {
                return expiryUTC;
            }
        }

        /// <summary>
        /// Example: validFor 5 min gives 10 min of grace; validFor 30 min would give 60, capped at
        /// 15.
        /// </summary>
        internal DateTime GraceExpiry
        {
            // Give grace period for up to twice the valid period (up to 15 minutes)
            get
            {
                var maximumGracePeriod = TimeSpan.FromMinutes(15);
                var twiceValidForPeriod = TimeSpan.FromMinutes(2 * validFor.TotalMinutes);
                var gracePeriod = Min(twiceValidForPeriod, maximumGracePeriod);

                return GetExpiry() + gracePeriod;
            }
        }

        internal bool IsExpired
        {
            get
            {
                lock (_expiryLock)
                {
                    return DateTime.UtcNow >= expiryUTC;
                }
            }
        }

        private bool HasRequestedRecently
        {
            // Example: a request started 12 seconds ago blocks another for 8 more seconds.
            get { return (DateTime.UtcNow - _lastRequestToTrafficServerTimestamp) < MinimumUrlRequestSpacing; }
        }

        private bool IsRequestInProgress
        {
            // WaitOne(0) returns at once; false means the event is unset, so a request is running.
            get { return !_requestInProgress.WaitOne(0); }
        }

        internal void FetchLatestData(EventHandler updated, bool blocking, TimeSpan timeout)
        {
            FetchLatestData(updated, blocking, timeout, false);
        }

        internal void FetchLatestData(EventHandler updated, bool blocking, TimeSpan timeout, bool isPrefetch)
        {
            // Recorded even when nothing is fetched, which keeps the retry window open while
            // callers keep asking.
            LastFetchTimestamp = DateTime.UtcNow;

            // Sources added as in-memory objects have an empty URL and never download.
            if (string.IsNullOrEmpty(url))
                return;

            // A prefetch skips this test so data can be renewed before it expires.
            if (!IsExpired && !isPrefetch)
                return;

            lock (_lock)
            {
                // While failing, no request is started here; the queued retry does the fetching,
                // and callers only get the error.
                if (_isFetchFailing)
                {
                    IndicateFailure(blocking);
                    return;
                }

                if (!IsRequestInProgress && !HasRequestedRecently)
                {
                    // Check again now that the lock is held, before performing the request.
                    if (!IsExpired && !isPrefetch)
                        return;

                    // Success raises updated with null sender and args; failure goes to
                    // EnterFailingState. If the request cannot start, the exception leaves this
                    // method.
                    FetchLatestDataAsync(() =>
                        {
                            if (updated != null)
                                updated(null, null);
                        }, EnterFailingState, timeout);
                }
            }

            // The wait has no timeout of its own; the request's timeout aborts it, which still
            // lets the response handler Set the event. If no request was started, it returns at
            // once.
            if (blocking)
            {
                // Wait for a previous or the current request to finish.
                _requestInProgress.WaitOne();

                lock (_lock)
                {
                    if (_isFetchFailing)
                        IndicateFailure(true);
                }
            }
        }

        /// <summary>
        /// Blocking callers get a TrafficException wrapping the last error when there is one;
        /// non-blocking callers only get a log entry.
        /// </summary>
        private void IndicateFailure(bool blocking)
        {
            var exception = LastExceptionOnFetchFromTrafficServer;
            if (exception != null)
            {
                if (blocking)
                {
                    throw new TrafficException("Last request to traffic server failed.", exception);
                }
                else
                {
                    Logger.LogException(exception, "Last request to traffic server failed.");
                }
            }
            else
            {
                if (blocking)
                {
                    throw new TrafficException("Last request to traffic server failed.");
                }
                else
                {
                    Logger.Error("Last request to traffic server failed.");
                }
            }
        }

        /// <summary>
        /// Passed as the async state so the callback can reach the request and its continuations.
        /// </summary>
        private class RequestInfo
        {
            public WebRequest Request;
            public Action OnSuccess;
            public Action<Exception> OnFailure;
        }

        private void FetchLatestDataAsync(Action onSuccess, Action<Exception> onFailure, TimeSpan timeout)
        {
            // Both happen before the request is created, so one that fails to start still holds
            // off others for 20 seconds.
            _lastRequestToTrafficServerTimestamp = DateTime.UtcNow;
            _requestInProgress.Reset();

            try
            {
                var request = WebRequest.Create(url);
                request.Credentials = _credentials;

                var info = new RequestInfo
                {
                    Request = request,
                    OnSuccess = onSuccess,
                    OnFailure = onFailure
                };

                var asyncResult = request.BeginGetResponse(HandleAsyncResponse, info);

                RegisteredWaitHandle registeredWaitHandle = null;
                // Fires once, either when the response arrives or after timeout; on timeout the
                // request is aborted, and both ways the registration is removed.
                registeredWaitHandle = ThreadPool.RegisterWaitForSingleObject(asyncResult.AsyncWaitHandle, (state, timedOut) =>
                {
                    try
                    {
                        if (timedOut)
                        {
                            var webRequest = state as WebRequest;
                            if (webRequest != null)
                                request.Abort();
                        }

                        // Regardless, if we were signaled or timed out, unregister.
                        registeredWaitHandle.Unregister(asyncResult.AsyncWaitHandle);
                    }
                    catch (Exception ex)
                    {
                        Logger.LogException(ex, "An unexpected exception occurred when cleaning up traffic request.");
                    }
                }, request, timeout, true); // Call only once, do not repeat.
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "An unexpected exception occured when making a request to the traffic server.");
                // The event is Set again so waiting callers are not stuck, then the caller gets
                // the exception.
                _requestInProgress.Set();
                throw;
            }
        }

        private void HandleAsyncResponse(IAsyncResult asyncResult)
        {
            var requestInfo = asyncResult.AsyncState as RequestInfo;
            if (requestInfo == null)
            {
                Logger.Error("Exception handling traffic response");
                return;
            }

            var onSuccess = requestInfo.OnSuccess;
            var onFailure = requestInfo.OnFailure;

            try
            {
                // HTTP errors, aborts and parse errors all land in the catch and reach onFailure.
                var response = requestInfo.Request.EndGetResponse(asyncResult);
                HandleResponse(response);

                if (onSuccess != null)
                    onSuccess();
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "Exception handling traffic response");
                onFailure(ex);
            }
            finally
            {
                // By now the failing state is already set on failure, so a blocking waiter that
                // wakes sees it.
                _requestInProgress.Set();
            }
        }

        /// <summary>
        /// One-shot timer: a period of -1 disables repeats, and the callback disposes the timer
        /// when done.
        /// </summary>
        private void QueueRefetch()
        {
            Timer retryTimer = null;
            retryTimer = new Timer(state =>
            {
                try
                {
                FetchLatestDataAsync(ExitFailingState, exception =>
                {
                    string logMessage = "Traffic fetch failed.";
                    // Example: last caller 3 minutes ago means retry again; 6 minutes ago means
                    // give up and clear the failure.
                    TimeSpan timeSinceLastFetch = DateTime.UtcNow - LastFetchTimestamp;
                    if (timeSinceLastFetch <= RetryWindow)
                    {
                        logMessage += " Retrying.";
                        EnterFailingState(exception);
                    }
                    else
                    {
                        logMessage += string.Format(" Last request for traffic {0} seconds ago. Forgetting failure.", timeSinceLastFetch.TotalSeconds);
                        ExitFailingState();
                    }

                    Logger.LogException(exception, logMessage);
                }, TrafficFetchTimeout);
                }
                catch (Exception)
                {
                    // The exception was already logged when the request failed to start.
                    ExitFailingState();
                }
                finally
                {
                    retryTimer.Dispose();
                }
            }, null, MinimumTimeBetweenRetries, TimeSpan.FromMilliseconds(-1));
        }

        /// <summary>
        /// Each failure queues exactly one further retry, so at most one retry chain follows from
        /// it.
        /// </summary>
        private void EnterFailingState(Exception exception)
        {
            lock (_lock)
            {
                _isFetchFailing = true;
                LastExceptionOnFetchFromTrafficServer = exception;
                QueueRefetch();
            }
        }

        private void ExitFailingState()
        {
            lock (_lock)
            {
                _isFetchFailing = false;
                LastExceptionOnFetchFromTrafficServer = null;
            }
        }

        private void HandleResponse(WebResponse response)
        {
            using (Stream stream = response.GetResponseStream())
            {
                using (XmlReader reader = XmlReader.Create(HandleData(stream)))
                {
                    // GetConstructor returns null when the type has no XmlReader constructor; the
                    // Invoke then throws, which HandleAsyncResponse treats as a failed fetch.
                    ConstructorInfo cInfo = type.GetConstructor(new[]
                                                                    {
                                                                        typeof(XmlReader)
                                                                    });
                    // The constructor does all the parsing while the stream is still open.
                    var source = (IGenericTrafficSource)cInfo.Invoke(new object[]
                                                                         {
                                                                             reader
                                                                         });
                    UpdateExpiryTime();
                    
                    Traffic = NativeTrafficSourceFactory.CreateNativeSource(source);
                }
            }

            UpdateExpiryTime();
        }

        private void UpdateExpiryTime()
        {
            // Example: validFor 0 gives now + 14 days; validFor 2 min gives now + 2 min.
            TimeSpan ts = validFor;
            if (validFor == TimeSpan.Zero)
                ts = DefaultTimeout;
            lock (_expiryLock)
            {
                expiryUTC = DateTime.UtcNow + ts;
            }
        }

        /// <summary>
        /// When the two are equal the second is returned.
        /// </summary>
        private TimeSpan Min(TimeSpan timespan1, TimeSpan timespan2)
        {
            if (timespan1 < timespan2)
                return timespan1;
            return timespan2;
        }
    }
}
