using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Threading;
using Zennetia.GeoBase.Diagnostics;
using Zennetia.GeoBase.Exceptions;

namespace Zennetia.GeoBase.Traffic
{
    /// <summary>
    /// Handles the downloading of traffic data from a server, caching it, and periodically checking for updates.
    /// </summary>
    public class TrafficFetcher
    {
        /// <summary>
        /// Lower bound on the delay between proactive prefetches of one source.
        /// </summary>
        private static readonly TimeSpan MinimumDelayBetweenTrafficPrefetches = TimeSpan.FromSeconds(10);
        internal List<SourceInfo> sources;
        private static readonly TimeSpan DefaultTrafficFetchTimeout = TimeSpan.FromMinutes(5);


        public TrafficFetcher()
        {
            sources = new List<SourceInfo>();
        }

        public event EventHandler TrafficUpdated;

        /// <summary>
        /// Retrieves a <see cref="Traffic"/> object containing cached traffic data.
        /// </summary>
        /// <returns>A <see cref="Traffic"/> object.</returns>
        public Traffic GetLatestTraffic()
        {
            return GetLatestTraffic(TimeSpan.FromMilliseconds(-1));
        }

        /// <summary>
        /// Retrieves a <see cref="Traffic"/> object containing cached traffic data.
        /// </summary>
        /// <param name="routingTime">
        ///   Value indicating when the traffic will be used.  It is not uncommon for
        ///   'now' to be slightly different to the time that will be passed to
        ///   <see cref="RouteCalculator"/>.CalculateRoute to get the route.  If that is
        ///   the case, then this value should be passed in instead of doing work
        ///   internally.
        /// </param>
        /// <returns>A <see cref="Traffic"/> object.</returns>
        [Obsolete("RoutingTime is not used, please use GetLatestTraffic()")]
        public Traffic GetLatestTraffic(DateTime routingTime)
        {
            return GetLatestTraffic();
        }

        /// <summary>
        /// Most routes are calculated nearly with the same time as the traffic request is generated. This
        /// method is faster since it doesn't need to request traffic before calculating the route.
        /// It will still request new traffic data after the previous Traffic object that was requested expires.
        /// </summary>
        public Traffic GetLatestTrafficAsync()
        {
            return GetLatestTrafficAsync(DefaultTrafficFetchTimeout);
        }

        internal Traffic GetLatestTrafficAsync(TimeSpan timeout)
        {
            Traffic t;

            // Takes whatever each source holds now; sources with no data yet are left out, and
            // fetches for expired ones start afterwards.
            var sourceData = sources.ConvertAll(input => input.Traffic);

            // Remove null values
            IGenericTrafficSource[] trafficSources = sourceData.FindAll(traffic => traffic != null).ToArray();
            t = new Traffic(trafficSources, GetExpiry());

            foreach (var source in sources)
            {
                source.FetchLatestData(TrafficUpdated, false, timeout);
            }

            return t;
        }

        /// <summary>
        /// Most routes are calculated nearly with the same time as the traffic request is generated. This
        /// method is faster since it doesn't need to request traffic before calculating the route.
        /// It will still request new traffic data after the previous Traffic object that was requested expires.
        /// </summary>
        /// <param name="RoutingTime">
        /// This parameter is not used.
        /// </param>
        [Obsolete("RoutingTime is not used, please use GetLatestTrafficAsync()")]
        public Traffic GetLatestTrafficAsync(DateTime RoutingTime)
        {
            return GetLatestTrafficAsync();
        }

        /// <summary>
        /// Retrieves a <see cref="Traffic"/> object containing cached traffic data.
        /// </summary>
        /// <param name="timeout">The maximum amount of time to wait for a server response before giving up.</param>
        /// <returns>A <see cref="Traffic"/> object.</returns>
        public Traffic GetLatestTraffic(TimeSpan timeout)
        {
            var startTime = DateTime.UtcNow;
            // Synchronous callers are serialised on this instance; a negative timeout waits for
            // the lock indefinitely.
            if (!Monitor.TryEnter(this, timeout))
                throw new TimeoutException("Timed out waiting for lock");

            try
            {
                if (sources.Count == 0)
                    return new Traffic(new IGenericTrafficSource[0], GetExpiry());

                // A zero timeout means return cached data and fetch in the background.
                if (timeout.Ticks == 0)
                    return GetLatestTrafficAsync(timeout);

                // Time spent waiting for the lock is taken off the fetch timeout, with at least 1
                // ms kept so zero does not become the cached-data path. Example: 5 s timeout, 2 s
                // waiting for the lock, leaves 3 s.
                if (timeout.TotalMilliseconds > 0)
                {
                    var diff = DateTime.UtcNow - startTime;
                    timeout -= diff;
                    if (timeout.TotalMilliseconds < 1)
                        timeout = TimeSpan.FromMilliseconds(1);
                }

                return GetLatestTrafficSync(timeout);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Retrieves a <see cref="Traffic"/> object containing cached traffic data.
        /// </summary>
        /// <param name="routingTime">
        ///   Value indicating when the traffic will be used.  It is not uncommon for
        ///   'now' to be slightly different to the time that will be passed to
        ///   <see cref="RouteCalculator"/>.CalculateRoute to get the route.  If that is
        ///   the case, then this value should be passed in instead of doing work
        ///   internally.
        /// </param>
        /// <param name="timeout">The maximum amount of time to wait for a server response before giving up.</param>
        /// <returns>A <see cref="Traffic"/> object.</returns>
        [Obsolete("RoutingTime is not used, please use GetLatestTraffic(TimeSpan timeout)")]
        public Traffic GetLatestTraffic(DateTime routingTime, TimeSpan timeout)
        {
            return GetLatestTraffic(timeout);
        }

        /// <summary>
        /// Fetches all sources in parallel and waits for every one, up to the timeout.
        /// </summary>
        private Traffic GetLatestTrafficSync(TimeSpan timeout)
        {
            var sourceData = new INativeTrafficSource[sources.Count];
            int remainingSources = sources.Count;
            var fetchExceptions = new List<Exception>();
            var failedSources = new List<SourceInfo>();

            var mre = new System.Threading.ManualResetEvent(false);

            for (int iSource = 0; iSource < sources.Count; iSource++)
            {
                int closureTrap = iSource;
                // Exceptions are caught inside the delegate, so the continuation always runs and
                // every source still counts down.
                Action mi = () =>
                {
                    var source = sources[closureTrap];
                    try
                    {
                        source.FetchLatestData(TrafficUpdated, true, timeout);
                    }
                    catch (Exception ex)
                    {
                        lock (fetchExceptions)
                        {
                            fetchExceptions.Add(ex);
                            failedSources.Add(source);
                        }
                        sources[closureTrap].Logger.LogException(ex, "Exception fetching traffic");
                    }
                };
                System.Threading.Tasks.Task.Run(mi).ContinueWith(res =>
                    {
                        // The source's current data is recorded even after a failure, so older
                        // cached data can still be used.
                        sourceData[closureTrap] = sources[closureTrap].Traffic;

                        // The last source to finish releases the waiting thread.
                        if (System.Threading.Interlocked.Decrement(ref remainingSources) == 0)
                            mre.Set();
                    });
            }

            if (!mre.WaitOne(timeout, false))
            {
                throw new TimeoutException(string.Format("Timed out after {0:0.00} seconds\n{1}",
                    timeout.TotalSeconds, GetUpdateFailMessage(sourceData)));
            }

            if (fetchExceptions.Count > 0)
            {
                foreach (var failedSource in failedSources)
                {
                    // A failed source is tolerated only while it still has data and is within its
                    // grace period; otherwise the whole call fails with the first error.
                    if (failedSource.Traffic == null || DateTime.UtcNow > failedSource.GraceExpiry)
                    {
                        throw new TrafficException(string.Format("Error fetching traffic\n{0}", GetUpdateFailMessage(sourceData)), fetchExceptions[0]);
                    }
                }
            }

            var trafficSources = ArrayUtils.FindAll(sourceData, source => source != null);
            return new Traffic(trafficSources, GetExpiry());
        }

        /// <summary>
        /// Lists sources that have no data, by parser type and URL where there is one.
        /// </summary>
        private string GetUpdateFailMessage(IList<INativeTrafficSource> sourceData)
        {
            lock (sourceData)
            {
                var failBuilder = new StringBuilder();
                for (int i = 0; i < sources.Count; i++)
                {
                    if (sourceData[i] == null)
                    {
                        var source = sources[i];
                        failBuilder.AppendFormat("Failed to update {0}", source.type.FullName);
                        if (!string.IsNullOrEmpty(source.url))
                            failBuilder.AppendFormat(" from {0}", source.url);
                        failBuilder.AppendLine();
                    }
                }
                return failBuilder.ToString();
            }
        }

        /// <summary>Adds the specified traffic source.</summary>
        public void AddSource(IGenericTrafficSource trafficSource)
        {
            AddSource(trafficSource, TimeSpan.Zero);
        }

        // Expiry overrides the expiry for the underlying source
        public void AddSource(IGenericTrafficSource trafficSource, TimeSpan expiry)
        {
            // An empty URL marks a source that is never downloaded; a zero expiry means
            // DefaultTimeout is used once it is refreshed.
            sources.Add(new SourceInfo("", expiry, trafficSource.GetType(), trafficSource, null, null, Log.Logger));
        }

        // Passing null to zipFunction causes the data to be returned as-is
        public void AddSource(string url, Type type, TimeSpan expiry, HandleDataDelegate zipFunction)
        {
            AddSource(url, type, expiry, zipFunction, null);
        }

        public void AddSource(string url, Type type, TimeSpan expiry, HandleDataDelegate zipFunction,
                              ICredentials credentials)
        {
            AddSource(url, type, expiry, zipFunction, credentials, Log.Logger);
        }

        internal void AddSource(string url, Type type, TimeSpan expiry, HandleDataDelegate zipFunction,
                              ICredentials credentials, ILogger logger)
        {
            sources.Add(new SourceInfo(url, expiry, type, null, zipFunction, credentials, logger));
        }

        /// <summary>Inserts the specified <see cref="ITrafficSource" /> into the collection at the specified index.</summary>
        /// <param name="source"><see cref="ITrafficSource" /> to add.</param>
        /// <param name="pos">A zero-based integer that provides a 1-dimensional lower bound for indexing.</param>
        public void InsertSource(ITrafficSource source, int pos)
        {
            var si = new SourceInfo("", TimeSpan.Zero, null, source, null, null, Log.Logger);
            // The type is null here, so GetSourcesByType and the failure message do not handle
            // this entry by type.
            sources.Insert(pos, si);
        }

        /// <summary>
        /// Retrieves the last <see cref="ITrafficSource" /> that refers to the specified URL.
        /// </summary>
        public ITrafficSource GetSourceByURL(string url)
        {
            ITrafficSource res = null;
            foreach (var si in sources)
            {
                // The last match wins when several sources share a URL.
                if (si.url == url)
                {
                    res = (ITrafficSource)si.Traffic;
                }
            }
            return res;
        }

        /// <summary>
        /// Removes every <see cref="ITrafficSource" /> that refers to the specified URL.
        /// </summary>
        public void RemoveSourcesByUrl(string trafficSourceUrl)
        {
            sources.RemoveAll(_si => _si.url == trafficSourceUrl);
        }

        /// <summary>
        /// Gets a list of the traffic sources whose type matches the specified Type.
        /// </summary>
        public List<ITrafficSource> GetSourcesByType(Type type)
        {
            var res = new List<ITrafficSource>();
            foreach (var si in sources)
            {
                if (si.type == type) res.Add((ITrafficSource)si.Traffic);
            }
            return res;
        }

        /// <summary>
        /// Removes every <see cref="ITrafficSource" /> that represents specified type.
        /// </summary>
        public void RemoveSourcesByType(Type trafficSourceType)
        {
            sources.RemoveAll(_si => _si.type == trafficSourceType);
        }

        /// <summary>
        /// Earliest expiry across all sources, or DateTime.MaxValue when there are none.
        /// </summary>
        public DateTime GetExpiry()
        {
            DateTime res = DateTime.MaxValue;
            foreach (var si in sources)
            {
                var expiry = si.GetExpiry();
                if (expiry < res) res = expiry;
            }
            return res;
        }

        internal void InitProactiveFetching(TimeSpan fetchTimeout)
        {
            // Each source gets its own prefetch chain on the thread pool.
            foreach (var source in sources)
            ThreadPool.QueueUserWorkItem(state =>
            {
                FetchTrafficAndScheduleNextPrefetch(source, fetchTimeout);
            });
        }

        private void FetchTrafficAndScheduleNextPrefetch(SourceInfo source, TimeSpan fetchTimeout)
        {
            var prefetchWindow = TimeSpan.FromSeconds(30);
            var maxPrefetchRetryDelay = TimeSpan.FromMinutes(2);

            TimeSpan nextPrefetchDelay;
            try
            {
                source.FetchLatestData(TrafficUpdated, true, fetchTimeout, true);

                // The next prefetch is aimed 30 seconds before expiry, with at least 10 seconds
                // between prefetches.
                var timeTillPrefetch = source.GetExpiry() - DateTime.UtcNow - prefetchWindow;

                nextPrefetchDelay = timeTillPrefetch > MinimumDelayBetweenTrafficPrefetches
                                    ? timeTillPrefetch
                                    : MinimumDelayBetweenTrafficPrefetches;

                source.PrefetchFailureDelayFactor = 0;
            }
            catch (Exception ex)
            {
                source.Logger.LogException(ex, "Exception pre-fetching traffic");
                // Backoff on failure goes 1, 2, 4 and so on up to 64 seconds, then stays at the
                // 2-minute cap; one success resets it.
                var delay = TimeSpan.FromSeconds(Math.Pow(2, source.PrefetchFailureDelayFactor));
                if (delay > maxPrefetchRetryDelay)
                {
                    nextPrefetchDelay = maxPrefetchRetryDelay;
                }
                else
                {
                    nextPrefetchDelay = delay;
                    source.PrefetchFailureDelayFactor++;
                }
            }

            Timer nextPrefetchTimer = null;
            // One-shot timer that starts the next cycle and disposes itself, so each source has
            // one pending prefetch at a time.
            nextPrefetchTimer = new Timer(state =>
                {
                    FetchTrafficAndScheduleNextPrefetch(source, fetchTimeout);
                    nextPrefetchTimer.Dispose();
                }, null, nextPrefetchDelay, TimeSpan.FromMilliseconds(-1));
        }
    }
}
