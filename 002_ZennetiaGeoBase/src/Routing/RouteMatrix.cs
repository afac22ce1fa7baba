/*
 * RouteMatrix wraps an internal matrix implementation, rm, and forwards stop additions, distance
 * and time queries and settings to it. All public constructors lead into the internal one, which
 * checks the route matrix licence, refuses GeoStream repositories and builds a LocalRouteMatrix.
 * RouteMatrix's own queries and property accessors are bracketed by BeginQuery and FinishQuery,
 * which share the pending flag. A call that arrives while another is in progress fails at once
 * with RouteBusyException instead of waiting. The derived
 * ContractionHierarchyConfigurableRouteMatrix adds server host and port settings that read and
 * write rm directly.
 */
using System;
using Zennetia.GeoBase.Concurrency;
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Repositories;


namespace Zennetia.GeoBase.Routing
{
    public class RouteMatrix : IRouteMatrix
    {
        /// <summary>
        /// Typed as the contraction hierarchy interface and kept internal so the derived class can
        /// reach the host and port settings through the same object the queries use.
        /// </summary>
        internal IContractionHierarchyConfigurableRouteMatrix rm;

        /// <summary> Initializes an empty RouteMatrix. </summary>
        public RouteMatrix(RouteStop[] InitialStops, RoutingStrategy Strategy)
            : this(InitialStops, Strategy, JournalMode.None, string.Empty, null, null) { }

        /// <summary> Constructor that automatically keeps track of calculations. Use Load() to recover calculations. </summary>
        public RouteMatrix(RouteStop[] InitialStops, RoutingStrategy Strategy, string journalFile)
            : this(InitialStops, Strategy, JournalMode.Save, journalFile, null, null) { }

        /// <summary> Constructor that automatically reads in calculations.</summary>
        public RouteMatrix(RoutingStrategy Strategy, string journalFile)
            : this(null, Strategy, JournalMode.Load, journalFile, null, null) { }

        /// <summary> Initializes an empty RouteMatrix. </summary>
        public RouteMatrix(RouteStop[] InitialStops, RoutingStrategy Strategy, CancellationToken cancelToken)
            : this(InitialStops, Strategy, JournalMode.None, string.Empty, cancelToken, null) { }

        /// <summary> Constructor that automatically keeps track of calculations. Use Load() to recover calculations. </summary>
        public RouteMatrix(RouteStop[] InitialStops, RoutingStrategy Strategy, string journalFile, CancellationToken cancelToken)
            : this(InitialStops, Strategy, JournalMode.Save, journalFile, cancelToken, null) { }

        /// <summary> Constructor that automatically reads in calculations.</summary>
        public RouteMatrix(RoutingStrategy Strategy, string journalFile, CancellationToken cancelToken)
            : this(null, Strategy, JournalMode.Load, journalFile, cancelToken, null) { }

        /// <summary>
        /// Guards only the test and set of pending in BeginQuery, so two callers cannot both see it
        /// clear.
        /// </summary>
        private readonly object _padlock = new object();

        /// <param name="customRoutingAccessKeys">
        /// Used to specify routing access keys that should be considered as part 
        /// of the routing during this Route Matrices calculations.
        /// </param>
        internal RouteMatrix(RouteStop[] InitialStops, RoutingStrategy Strategy, JournalMode journalling, string journalFile, CancellationToken cancelToken, string[] customRoutingAccessKeys)
        {
            // Runs before any repository check, so an unlicensed caller is refused on both local
            // and GeoStream repositories.
            GeoBaseLicense.CheckCanUseRouteMatrices();

            if (Repository.IsCurrentRepositoryGeoStream)
            {
                // Journalling and cancellation are rejected first with their own messages;
                // otherwise the caller would only see the general refusal below.
                if (journalling != JournalMode.None) { throw new NotSupportedException("Journalling is only supported for local Route Matrices"); }
                if (cancelToken != null) { throw new NotSupportedException("Cancellation of RouteMatrix is not supported over GeoStream"); }
                // rm has no GeoStream implementation, so the matrix is refused rather than left
                // without one.
                throw new NotSupportedException("Route Matrices are only supported for local repositories");
            }
            else
            {
                // Supplies a fresh token when none was given, so LocalRouteMatrix always receives
                // a non-null one.
                cancelToken = cancelToken ?? new CancellationToken();

                // A null key list becomes an empty array, so the local matrix never sees null
                // keys.
                rm = new LocalRouteMatrix(InitialStops, Strategy, journalling, journalFile, cancelToken, customRoutingAccessKeys ?? new string[0]);
            }
        }
        public int AddStop(RouteStop newStop)
        {
            BeginQuery();
            try { return rm.AddStop(newStop); }
            catch { throw; }
            finally { FinishQuery(); }
        }
        private void BeginQuery()
        {
            lock (_padlock)
            {
                // A second call during a pending one is rejected rather than queued, so callers
                // must serialise their own access or handle RouteBusyException.
                if (pending) { throw new RouteBusyException(); }

                pending = true;
            }
        }
        private void FinishQuery()
        {
            // Called from finally blocks, so a call that throws still clears the busy state and
            // the matrix stays usable.
            pending = false;
        }

        public int[] AddStops(RouteStop[] newStops)
        {
            BeginQuery();
            try { return rm.AddStops(newStops); }
            catch { throw; }
            finally { FinishQuery(); }
        }

        /// <summary>
        /// Forwards with int.MaxValue stops and LinkCost.Infinite cost as the limits.
        /// </summary>
        public double[] Distances(int stopNumber) { return Distances(stopNumber, int.MaxValue, LinkCost.Infinite); }

        public double[] Distances(int stopNumber, int maxStops, LinkCost maxCost)
        {
            BeginQuery();
            try
            {
                return rm.Distances(stopNumber, maxStops, maxCost);
            }
            catch { throw; }
            finally
            {
                FinishQuery();
            }
        }

        public void RecalculateFull()
        {
            BeginQuery();
            try { rm.RecalculateFull(); }
            finally { FinishQuery(); }
        }

        public RouteStop[] Stops
        {
            get
            {
                BeginQuery();
                var retVal = rm.Stops;
                FinishQuery();
                return retVal;
            }
        }

        /// <summary>
        /// Same limits as the parameterless Distances overload, but for travel times.
        /// </summary>
        public double[] Times(int stopNumber) { return Times(stopNumber, int.MaxValue, LinkCost.Infinite); }

        public double[] Times(int stopNumber, int maxStops, LinkCost maxCost)
        {
            BeginQuery();
            try
            {
                return rm.Times(stopNumber, maxStops, maxCost);
            }
            catch { throw; }
            finally
            {
                FinishQuery();
            }
        }

        public RoutingStrategy Strategy
        {
            set
            {
                BeginQuery();
                rm.Strategy = value;
                FinishQuery();
            }
        }

        public DateTime CurrentTime
        {
            set
            {
                BeginQuery();
                rm.CurrentTime = value;
                FinishQuery();
            }
        }

        public VehicleSpec VehicleSpec 
        {
            get
            {
                BeginQuery();
                VehicleSpec ret = rm.VehicleSpec;
                FinishQuery();
                return ret;
            }
            set { BeginQuery(); try { rm.VehicleSpec = value; } finally { FinishQuery(); } } 
        }

        public bool ObeyConstraints
        {
            set
            {
                BeginQuery();
                rm.ObeyConstraints = value;
                FinishQuery();
            }
        }

        public LatLon[] LocationsToCalculate
        {
            set
            {
                BeginQuery();
                rm.LocationsToCalculate = value;
                FinishQuery();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Makes repeated Dispose calls harmless, so rm.Dispose runs at most once.
            if(_disposed) { return; }

            if (disposing)
            {
                // rm is disposed only on the explicit path, when disposing is true.
                rm.Dispose();
            }

            _disposed = true;
        }

        private bool pending;
        private bool _disposed;
    }

    /// <summary>
    /// Always built without journalling and with a null cancel token; the caller's routing access
    /// keys pass through to the local matrix.
    /// </summary>
    internal class ContractionHierarchyConfigurableRouteMatrix : RouteMatrix, ICHConfigurable
    {
        internal ContractionHierarchyConfigurableRouteMatrix(RouteStop[] routeStops, RoutingStrategy strategy, string[] customRoutingAccessKeys)
            : base(routeStops, strategy, JournalMode.None, string.Empty, null, customRoutingAccessKeys)
        {
        }

        /// <summary>
        /// The host and port are stored by rm; this class keeps no copy of its own.
        /// </summary>
        public string ContractionHierarchyServerHostName
        {
            get { return rm.ContractionHierarchyServerHostName; }
            set { rm.ContractionHierarchyServerHostName = value; }
        }

        public int ContractionHierarchyServerPort
        {
            get { return rm.ContractionHierarchyServerPort; }
            set { rm.ContractionHierarchyServerPort = value; }
        }
    }
}
