/*
 * Computes routes, cost and time matrices and stop orders on a native routing engine held in the
 * `routing` field. Stops flow from Start, Stops and End through CreateFullStops into FullStops
 * (located stops only) and AllStops. LoadNetwork then builds the native network once per route
 * type, and Calculate splits the route into super legs at waypoints, running CalculateSuperLeg on
 * each with optional directions optimisation and retries. The busy flag `calculating`, guarded by
 * `_padlock`, is set by BeginCalculating and cleared by FinishCalculating in a finally block.
 * NetworkValid, FullStops and `directions` are shared between these calculations and reused until
 * invalidated.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Runtime.CompilerServices;
using Zennetia.GeoBase.Concurrency;
using Zennetia.GeoBase.Diagnostics;
using Zennetia.GeoBase.Exceptions;
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Internal.Routing;
using Zennetia.GeoBase.Internationalization;
using Zennetia.GeoBase.Navigation;
using Zennetia.GeoBase.Traffic;
using Zennetia.GeoBase.Util;

namespace Zennetia.GeoBase.Routing
{
    [JSONSerializable]
    internal class LocalRoute : RouteBase
    {
        public LocalRoute(RouteStop start, RouteStop end)
            : base(start, end) { }

        public LocalRoute() { }

        /// <summary>
        /// Parameterless callback so CalculateWithoutTraffic can wrap any matrix computation; the
        /// lambdas passed in capture locals, because a lambda cannot assign the caller's out
        /// parameters directly.
        /// </summary>
        private delegate void CalcuationDelegate();

        /// <summary>
        /// FullMatrix computes one row for every full stop starting at index 0; Row computes
        /// exactly one row, at the index given by rowIndex.
        /// </summary>
        protected enum CalculateMatrixMode
        {
            FullMatrix,
            Row,
        }

        /// <summary>
        /// Bit flags that Calculate tests separately with &amp;, so they can be combined:
        /// DO_OPTIMIZE | GET_DIRECTIONS is 0x3 and enables both, while NONE (0x0) asks for neither.
        /// </summary>
        internal enum CalculateMode : byte
        {
            NONE = 0x0,

            DO_OPTIMIZE = 0x1,

            GET_DIRECTIONS = 0x2,
        }

        /// <summary>
        /// Native engine owned by this route: every network, matrix, journal and route call goes
        /// through it, and Dispose(true) releases it. Several members cast it to NativeRouting, so
        /// its concrete type must stay NativeRouting.
        /// </summary>
        internal readonly IRouting routing = new NativeRouting();

        /// <summary>The links the router must keep the route on.</summary>
        internal unsafe IList<ulong> BondedLinks
        {
            set
            {
                // A null value becomes an empty array, so the native call then receives a length
                // of 0. The array is pinned by `fixed` only for the duration of the native call,
                // so the garbage collector cannot move it while pLinks is read.
                var links = new List<ulong>(value ?? new ulong[0]).ToArray();
                fixed (ulong* pLinks = links)
                    RoutingInterop.RoutingSetBondedLinks(routing.RoutingPtr, pLinks, links.Length);
            }
        }

        internal override string[] CustomRoutingAccessKeys
        {
            get { return base.CustomRoutingAccessKeys; }
            set
            {
                // _previousHash is read before and after the base setter; the native keys are
                // pushed and the network is discarded only when the two values differ, so
                // assigning the same keys again keeps an already loaded network.
                var prevHash = _previousHash;
                base.CustomRoutingAccessKeys = value;
                var newHash = _previousHash;
				if (prevHash != newHash)
                {
                    RouteMarshalHelper.RoutingSetCustomRoutingAccessKeys(routing.RoutingPtr,
                        Route.ConvertCustomRoutingAccessKeysFromStrings(value));
                    // Marking the network invalid makes the next LoadNetwork rebuild it with the
                    // new access keys instead of returning early.
                    if (NetworkValid)
                    {
                        NetworkValid = false;
                        routing.ClearNetwork();
                    }
                }
            }
        }

        /// <summary>
        /// Stops that have a location, in route order: Start, then the located entries of Stops,
        /// then End, with consecutive duplicates dropped when CreateFullStops is asked to. Each
        /// stop's FullStopIndex points into this array, or is -1 when the stop was left out.
        /// </summary>
        internal RouteStopFull[] FullStops;

        /// <summary>
        /// Every stop in route order, including stops with no location and duplicates left out of
        /// FullStops; OptimizeStops works from this array.
        /// </summary>
        [Serialize]
        private RouteStop[] AllStops;

        /// <summary>
        /// Stored here and pushed to the native router only inside Calculate, which applies every
        /// entry before legs are computed; Clear replaces the list with an empty one.
        /// </summary>
        internal List<ConstraintInfo> Constraints = new List<ConstraintInfo>();

        internal void AddConstraint(ulong firstLinkId, List<ulong> LinkIds, LatLon startLocation, LatLon firstInterLocation,
            LatLon endLocation)
        {
            // The constraint is built as a SpeedLimitConstraint with argument 0u, filled with the
            // link and location data, stored in Constraints, and followed by a call to
            // ForceRecalculate.
            ConstraintInfo constraint = new SpeedLimitConstraint(0u);
            constraint.SetInfo(firstLinkId, LinkIds, startLocation, firstInterLocation, endLocation, true);
            Constraints.Add(constraint);
            ForceRecalculate();
        }

        /// <summary>
        /// Busy flag: it is set under _padlock by BeginCalculating and by the CalculateMatrixHelper
        /// overload that takes a stop, and cleared by FinishCalculating. While it is set, a second
        /// calculation, Clear or Dispose(true) throws RouteBusyException.
        /// </summary>
        bool calculating;

        private readonly object _padlock = new object();
        /// <summary>
        /// Volatile so a Dispose call on any thread sees that an earlier call finished, and returns
        /// early instead of releasing the native engine twice.
        /// </summary>
        private volatile bool disposed;

        protected internal override bool bCalculated
        {
            get
            {
                return base.bCalculated;
            }
            set
            {
                base.bCalculated = value;
                // Setting false drops the native weak reference to the previous directions.
                // Calculate therefore assigns the new weak reference before it sets this to true,
                // because setting true does not touch weakDirsRef.
                if (!value)
                    ((NativeRouting)routing).weakDirsRef = new WeakReference(null);
            }
        }

        public bool RecordJournal
        {
            get { return routing.RecordJournal; }
            set { routing.RecordJournal = value; }
        }

        public string JournalFile
        {
            set { routing.JournalFile = value; }
        }

        public override VehicleSpec VehicleSpec
        {
            get { return routing.VehicleSpec; }
            set
            {
                // The truck licence check runs before the assignment, so if it throws, the router
                // keeps its previous vehicle spec.
                if ((value.VehicleType & VehicleType.Truck) != 0)
                    GeoBaseLicense.CheckCanUseTruckAttributes();
                routing.VehicleSpec = value;
            }
        }

        public RouteProgress RouteProgress
        {
            get { return routing.RouteProgress; }
            set { routing.RouteProgress = value; }
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void CreateConstraint(ulong fromLink, ulong[] linkids, int length, LatLon startLoc,
            LatLon firstInterLoc, LatLon endLoc)
        {
            // The ids are copied into a new list, so later changes to the caller's array do not
            // alter the stored constraint.
            AddConstraint(fromLink, new List<ulong>(linkids), startLoc, firstInterLoc, endLoc);
        }



        /// <summary>
        /// Steps through permutations in lexicographic order, starting from the sorted array and
        /// reusing that same array for every callback, so a callback that keeps a permutation must
        /// copy it. It needs at least two elements. The `&gt;=` comparisons skip equal values, so
        /// an array with repeated values yields each distinct arrangement once.
        /// </summary>
        void Permute(int[] arr, PermuRet yield)
        {
            Array.Sort(arr);

            var length = arr.Length;

            while (true)
            {
                yield(arr);

                // Finds the rightmost position a with arr[a] < arr[a+1]. Everything to its right
                // is in descending order, and if no such position exists, the last permutation has
                // already been yielded.
                var a = length - 2;
                while (arr[a] >= arr[a + 1])
                {
                    if (a == 0)
                    {
                        return;
                    }
                    a--;
                }

                // Reversing the descending suffix makes it ascending, and swapping arr[a] with the
                // first larger suffix element gives the next permutation. For example, 1,3,2 has
                // a=0; reversing gives 1,2,3, b=1, and the swap gives 2,1,3.
                Array.Reverse(arr, a + 1, length - a - 1);

                var b = a + 1;
                while (arr[a] >= arr[b])
                {
                    b++;
                }

                var tmp = arr[a];
                arr[a] = arr[b];
                arr[b] = tmp;
            }
        }

        internal ulong GetMemoryUsage()
        {
            return routing.GetMemoryUsage();
        }

        /// <summary>
        /// Full cost and time matrices computed with the traffic speed override stripped from the
        /// strategy. Temporary locals carry the results out of the lambda.
        /// </summary>
        internal void CalculateCostAndTimeMatrixWithoutTraffic(out double[][] costMatrix, out double[][] timeMatrix)
        {
            double[][] tempCostMatrix = null;
            double[][] tempTimeMatrix = null;
            CalculateWithoutTraffic(() => CalculateMatrix(out tempCostMatrix, out tempTimeMatrix, CalculateMatrixMode.FullMatrix, -1));
            costMatrix = tempCostMatrix;
            timeMatrix = tempTimeMatrix;
        }

        /// <summary>
        /// CurrentTime is switched to `time` so the native router costs this row for that moment,
        /// then set back to the saved value. In Row mode the result has a single row, which is why
        /// element 0 is returned.
        /// </summary>
        internal void CalculateMatrixRowAtTime(out double[] costMatrixRow, out double[] timeMatrixRow, DateTime time, int rowIndex)
        {
            var previousCurrentTime = CurrentTime;
            CurrentTime = time;

            double[][] costTemp;
            double[][] timeTemp;
            CalculateMatrix(out costTemp, out timeTemp, CalculateMatrixMode.Row, rowIndex);
            costMatrixRow = costTemp[0];
            timeMatrixRow = timeTemp[0];

            CurrentTime = previousCurrentTime;
        }

        /// <summary>
        /// Runs the calculation with the traffic link-speed override removed from the strategy,
        /// then puts back the saved override. The override is only restored if one existed, even
        /// when the calculation throws.
        /// </summary>
        private void CalculateWithoutTraffic(CalcuationDelegate calculation)
        {
            //Store traffic settings to restore at the end of the method
            var linkSpeedOverride = TrafficInterop.TrafficGetLinkSpeedOverride(Strategy.UnmanagedStrategy);

            //Remove traffic settings to calculate standard matrix
            TrafficRouting.RemoveTrafficFromRouteStrategy(Strategy);

            try
            {
                calculation();
            }
            finally
            {
                //Restore traffic settings
                if (linkSpeedOverride != IntPtr.Zero)
                    TrafficInterop.TrafficSetLinkSpeedOverride(linkSpeedOverride, Strategy.UnmanagedStrategy);
            }
        }


        /// <summary>
        /// DateTime.MinValue is passed as the time, and the call runs inside
        /// CalculateWithoutTraffic, so the row has neither traffic overrides nor the route's own
        /// CurrentTime.
        /// </summary>
        internal void CalculateMatrixRowWithoutTraffic(out double[] costMatrixRow, out double[] timeMatrixRow, int rowIndex)
        {
            double[] tempCostMatrixRow = null;
            double[] tempTimeMatrixRow = null;
            CalculateWithoutTraffic(() => CalculateMatrixRowAtTime(out tempCostMatrixRow, out tempTimeMatrixRow, DateTime.MinValue, rowIndex));
            costMatrixRow = tempCostMatrixRow;
            timeMatrixRow = tempTimeMatrixRow;
        }

        /// <summary>
        /// Only the cost half of the full matrix is returned; the time matrix computed alongside it
        /// is discarded.
        /// </summary>
        public override double[][] CalculateCostMatrix(CancellationToken cancelToken)
        {
            double[][] timeMat;
            double[][] costMat;
            CalculateMatrix(out costMat, out timeMat, CalculateMatrixMode.FullMatrix, -1, cancelToken);
            return costMat;
        }

        private void CalculateMatrix(out double[][] costMatrix, out double[][] timeMatrix, CalculateMatrixMode mode,
            int rowIndex)
        {
            CalculateMatrix(out costMatrix, out timeMatrix, mode, rowIndex, new CancellationToken());
        }

        /// <summary>
        /// Holds the busy flag for the whole call and loads a Matrix network without duplicate
        /// removal. The native call fills the costs and times of each RouteStopFull from startAt,
        /// and the rows are then read back from FullStops. For example, Row mode with rowIndex 3 on
        /// six full stops uses startAt 3 and total 1; FullMatrix uses startAt 0 and total 6.
        /// </summary>
        protected virtual void CalculateMatrix(out double[][] costMatrix, out double[][] timeMatrix, CalculateMatrixMode mode, int rowIndex, CancellationToken cancelToken)
        {
            BeginCalculating();
            try
            {
                LoadNetwork(false, false, RouteTypes.Matrix, cancelToken);
                if (FullStops.Length > 1)
                {
                    var startAt = mode == CalculateMatrixMode.Row ? rowIndex : 0;
                    var total = mode == CalculateMatrixMode.Row ? 1 : FullStops.Length;
                    routing.CalculateFullMatrixCosts(FullStops, Strategy, true, startAt, total, cancelToken);
                    var costMat = new double[total][];
                    var timeMat = new double[total][];
                    for (var i = 0; i < total; i++)
                    {
                        costMat[i] = FullStops[startAt + i].costs;
                        timeMat[i] = FullStops[startAt + i].times;
                    }
                    timeMatrix = timeMat;
                    costMatrix = costMat;
                }
                else
                {
                    // With one full stop or none there is no pair to cost, so both matrices come
                    // back null.
                    timeMatrix = null;
                    costMatrix = null;
                }
            }
            finally
            {
                FinishCalculating();
            }
        }

        //Helpers for HORatio - Should only be used internally
        internal void CalculateMatrixHelper(CancellationToken cancelToken)
        {
            routing.CalculateFullMatrixCosts(FullStops, Strategy, true, 0, FullStops.Length, cancelToken);
        }

        internal virtual void CalculateMatrixHelper(RouteStopFull stop, int stopNum, int maxStops, LinkCost maxCost, bool obeyConstraints, LatLon[] locationsToCalculate, CancellationToken cancelToken)
        {
            // Cancellation is checked inside the lock before the flag is set, so a cancelled token
            // throws without leaving the route marked busy. After the flag is set, the finally
            // block always clears it.
            lock (_padlock)
            {
                if (calculating)
                {
                    throw new RouteBusyException();
                }
                if (cancelToken.IsCancellationRequested)
                {
                    throw new RouteCanceledException();
                }
                calculating = true;
            }
            try
            {
                routing.CalculateMatrix(FullStops, stop, stopNum, Strategy, true, maxStops, maxCost, obeyConstraints, locationsToCalculate, cancelToken);
            }
            finally
            {
                FinishCalculating();
            }
        }


        /// <summary>
        /// Throws WaypointException as soon as any entry of Stops is a Waypoint; it is used before
        /// stop optimisation and for route types whose bit 2 is set.
        /// </summary>
        private void CheckForWaypoints()
        {
            foreach (var stop in Stops)
                if (stop is Waypoint)
                    throw new WaypointException();
        }

        /// <summary>
        /// Picks an optimisation mode, handles the zero- and one-stop cases directly, and runs a
        /// genetic search over AllStops using a cost provider matched to the mode. It then rebuilds
        /// m_Stops in the optimised order, keeping Start and End in their own fields, and rebuilds
        /// FullStops with duplicates removed.
        /// </summary>
        internal override OptimizeResult OptimizeStops(DateTime StartTime, OptimizeStopOptions options, int numberThreads)
        {
            // base.OptimizeStops ensures network loaded and can also throw several exceptions before doing any heavy work.
            base.OptimizeStops(StartTime, options, numberThreads);
            CheckForWaypoints();
            // When a traffic speed override is set on the strategy, window-based optimisation is
            // upgraded to timed traffic. The check that follows can still reduce the mode to None.
            if (TrafficInterop.TrafficGetLinkSpeedOverride(Strategy.UnmanagedStrategy) != IntPtr.Zero
                && options == OptimizeStopOptions.UseWindows)
            {
                options = OptimizeStopOptions.UseTimedTraffic;
            }

            // Built without removing duplicates, so every stop, including breaks with no location,
            // takes part in the optimisation.
            CreateFullStops(false, true);

            // If every stop has neither a valid WindowStart nor a valid WindowEnd, the mode
            // becomes None, even when it was just switched to UseTimedTraffic.
            if (Array.TrueForAll(AllStops, delegate(RouteStop stop)
            {
                return (!OptimizeResult.IsTimeValid(stop.WindowStart) && !OptimizeResult.IsTimeValid(stop.WindowEnd));
            }))
            {
                // none of the stops have windows set - so don't optimize based on windows
                options = OptimizeStopOptions.None;
            }

            if (AllStops.Length == 0)
            {
                return null;
            }

            // A single stop needs no search: it is returned as the only optimised stop, timed at
            // its own WindowStart.
            if (AllStops.Length == 1)
            {
                return new OptimizeResult(new[]
                         {
                             new OptimizedStop(AllStops[0], AllStops[0].WindowStart)
                         });
            }

            // Reached only with two or more stops; a route made only of location-less stops has
            // nothing to cost between.
            if (Array.TrueForAll(AllStops, delegate(RouteStop stop)
            {
                return stop.Location == LatLon.Empty;
            }))
            {
                throw new ArgumentException("Cannot optimize Route made up only of Breaks with no location");
            }

            // Only timed traffic uses the multi-threaded RouteCostProvider with numberThreads;
            // every other mode uses SimpleRouteCostProvider. The provider is kept in
            // m_RouteCostProvider, and its worker threads are stopped once the search returns.
            if (options == OptimizeStopOptions.UseTimedTraffic)
            {
                m_RouteCostProvider = new RouteCostProvider(this, numberThreads);
            }

            else
            {
                m_RouteCostProvider = new SimpleRouteCostProvider(this);
            }


            // The list holds the route's own stop objects, so converting the windows to UTC here
            // rewrites WindowStart and WindowEnd on the stops themselves.
            var list = new List<RouteStop>();
            for (var count = 0; count < AllStops.Length; count++)
            {
                list.Add(AllStops[count]);
                list[count].WindowStart = list[count].WindowStart.ToUniversalTime();
                list[count].WindowEnd = list[count].WindowEnd.ToUniversalTime();
            }

            var GA = new TspGA(list.ToArray(), StartTime.ToUniversalTime(), m_RouteCostProvider, Strategy, options);



            var optimized =
                GA.BestSolution(m_start != null, m_end != null
                    , 5 //This is 100% engine specific, do not change this for one instance without testing all and also Panda+Brute.
                    );

            m_RouteCostProvider.StopWorkerThreads();

            m_Stops.Clear();
            // The search result includes the fixed Start and End, which stay in their own fields,
            // so they are left out here. For example, with both set and five optimised entries,
            // only indices 1 to 3 go back into m_Stops.
            for (int i = 0; i < optimized.Count; i++)
            {
                if ((i != 0 || m_start == null) && ((i + 1) != optimized.Count || m_end == null))
                {
                    m_Stops.Add(optimized[i].RouteStop);
                }
            }

            NumberStops();
            

            // Renumbering comes first so the new order is reflected; FullStops is then rebuilt
            // with consecutive duplicate locations removed.
            CreateFullStops(true, true);

            var result = new OptimizeResult(optimized.ToArray());
            return result;
        }

        /// <summary>
        /// A stop with a location where reverse geocoding finds no street throws
        /// NoStreetDataException, while a stop with an empty location passes. A waypoint is snapped
        /// onto the street, which changes the waypoint itself.
        /// </summary>
        protected override void ValidateStop(RouteStop stop, RouteStop prev, RouteStop next)
        {
            if (stop != null)
            {
                var addrFull = GBMarshalHelper.ReverseGeoCodeFull(new ReverseGeoCodeArgs(stop.Location), GBMarshalHelper.ZLevelInfo.AddZLevel);
                if (null == addrFull && stop.Location != LatLon.Empty)
                {
                    throw new NoStreetDataException("Can not find route to this stop (no street data in this location)", stop);
                }
                var wayPoint = stop as Waypoint;
                if (wayPoint != null)
                {
                    wayPoint.SnapToStreet();
                }
            }
        }

        /// <summary>
        /// Adds stops to an already loaded network instead of reloading it. The new stops are
        /// appended and FullStops is rebuilt without duplicate removal, then only the new stops get
        /// native stop nodes and surrounding street links. When journaling, this update is recorded
        /// between ResumeJournal and EndJournal, and routing.FullStops is refreshed only in that
        /// case.
        /// </summary>
        internal void AddStopsAndUpdateNetwork(RouteTypes routeType, RouteStop[] stops, CancellationToken cancelToken)
        {
            var box = new BoundingBox();
            foreach (var stop in FullStops)
            {
                box.Add(stop.theStop.Location);
            }
            m_Stops.AddRange(stops);
            CreateFullStops(false);
            if (RecordJournal)
            {
                routing.ResumeJournal();
            }
            foreach (var stop in stops)
            {
                routing.AddStopNode(stop, cancelToken);

            }
            routing.AddStreetLinksAroundLocations(routeType, ArrayUtils.ConvertAll<RouteStop, RouteStopFull>(stops, stop => new RouteStopFull(stop)), false, cancelToken);
            if (RecordJournal)
            {
                routing.FullStops = FullStops;
                routing.EndJournal();
            }
        }

        /// <summary>
        /// Start takes index 0 when present. Location-less stops keep FullStopIndex -1 and appear
        /// only in AllStops. `dupe` starts true so the first located middle stop is never compared.
        /// For example, with removeDupes, Start A, Stops [A, B, B, no-location, B] and End B give
        /// FullStops [A, A, B] and seven AllStops entries.
        /// </summary>
        protected void CreateFullStops(bool removeDupes, bool performValidation = true)
        {
            var fullStopsList = new List<RouteStopFull>();
            var allStopsList = new List<RouteStop>();
            var count = 0;

            if (Start != null)
            {
                if (performValidation)
                {
                    ValidateStop(Start);
                }
                Start.FullStopIndex = count++;
                fullStopsList.Add(new RouteStopFull(Start));
                allStopsList.Add(Start);
            }
            var dupe = true;

            for (int i = 0; i < Stops.Length; i++)
            {
                // The neighbours passed to validation are the nearest stops with a full-stop
                // position on either side, falling back to Start or End at the ends of the list.
                var prevFullStop = PreviousFullStopIndex(i);
                RouteStop prev = prevFullStop >= 0 ? Stops[prevFullStop] : Start;
                var nextFullStop = NextFullStopIndex(i);
                RouteStop next = nextFullStop < Stops.Length ? Stops[nextFullStop] : End;

                var stop = Stops[i];

                if (performValidation)
                {
                    ValidateStop(stop, prev, next);
                }

                allStopsList.Add(stop);
                stop.FullStopIndex = -1;
                if (stop.Location != LatLon.Empty)
                {
                    // A stop is dropped only when it matches the last entry already in FullStops,
                    // so only consecutive repeats are removed and the dropped stop keeps
                    // FullStopIndex -1.
                    if (removeDupes && !dupe && stop.Location.Equals(fullStopsList[fullStopsList.Count - 1].theStop.Location))
                    {
                        continue;
                    }
                    dupe = false;
                    stop.FullStopIndex = count++;
                    fullStopsList.Add(new RouteStopFull(stop));
                }
            }

            if (End != null)
            {
                if (performValidation)
                {
                    ValidateStop(End);
                }
                allStopsList.Add(End);
                // End is always added to AllStops, but it goes into FullStops only if duplicates
                // are kept, nothing precedes it, or its location differs from the last full stop.
                if (!removeDupes || (count == 0 || !End.Location.Equals(fullStopsList[fullStopsList.Count - 1].theStop.Location)))
                {
                    End.FullStopIndex = count++;
                    fullStopsList.Add(new RouteStopFull(End));
                }
            }
            FullStops = fullStopsList.ToArray();
            AllStops = allStopsList.ToArray();
        }

        /// <summary>
        /// Returns early when the network is already valid for the same route type, in which case
        /// FullStops is not rebuilt either, so changes to stops must clear NetworkValid to take
        /// effect. Highlight networks skip stop validation.
        /// </summary>
        internal virtual void LoadNetwork(bool quick, bool removeDupes, RouteTypes routeType, CancellationToken cancelToken)
        {
            if (NetworkValid && NetworkValidType == routeType)
            {
                return;
            }
            // Cleared before rebuilding, which also drops the native weak reference to old
            // directions.
            bCalculated = false;

            var performValidation = routeType != RouteTypes.Highlight;
            CreateFullStops(removeDupes, performValidation);
            // Fewer than two located stops, for example after duplicates are removed, cannot form
            // a leg.
            if (FullStops == null || FullStops.Length < 2)
            {
                throw new NotEnoughStopsException("Must have two or more different stops to route");
            }

            try
            {
                routing.Strategy = Strategy;
                routing.FullStops = FullStops;
                routing.InitNetwork(FullStops, quick, routeType, cancelToken);
            }
            catch
            {
                // On any failure the stop arrays and the native network are reset, so the next
                // LoadNetwork starts from scratch instead of reusing a half-built network.
                FullStops = null;
                routing.FullStops = null;
                NetworkValid = false;
                routing.ClearNetwork();
                throw;
            }
            NetworkValid = true;
            NetworkValidType = routeType;
        }

        /// <summary>
        /// Replays a recorded journal into the native router and adopts its FullStops. m_Stops is
        /// rebuilt from exactly those full stops, so it afterwards holds one stop per full stop.
        /// </summary>
        public void LoadJournal(CancellationToken cancelToken)
        {
            routing.Strategy = Strategy;
            routing.ReplayJournal(cancelToken);
            FullStops = routing.FullStops;
            m_Stops = new List<RouteStop>(FullStops.Length);
            foreach (var fs in FullStops)
            {
                m_Stops.Add(fs.theStop);
            }
        }

        internal DirectionsGenerator BeginGenerator()
        {
            var gen = directions.BeginGenerator(routing, new TimeSpan());
            // Start and final appearances are copied onto the generator only for a two-stop route.
            if (FullStops.Length == 2)
            {
                gen.StartAppearance = directions.StartAppearance;
                gen.FinalAppearance = directions.FinalAppearance;
            }
            return gen;
        }

        private void BeginCalculating()
        {
            // The check and the set happen under one lock, so two threads cannot both pass. Every
            // caller pairs this with FinishCalculating in a finally block.
            lock (_padlock)
            {
                if (calculating)
                {
                    throw new RouteBusyException();
                }
                calculating = true;
            }
        }

        /// <summary>
        /// Clears the busy flag; overrides must keep clearing it, or the route stays busy for good.
        /// </summary>
        protected virtual void FinishCalculating()
        {
            calculating = false;
        }

        internal void Calculate(CalculateMode mode, RouteTypes routeType, out TimeSpan totaltime, out double totaldist,
            LinkCost maxCost, IAsyncDirectionsHandler handler)
        {
            Calculate(mode, routeType, out totaltime, out totaldist, maxCost, handler, null, new CancellationToken());
        }

        internal void Calculate(CalculateMode mode, RouteTypes routeType, out TimeSpan totaltime, out double totaldist,
            LinkCost maxCost, IAsyncDirectionsHandler handler, CancellationToken cancelToken)
        {
            Calculate(mode, routeType, out totaltime, out totaldist, maxCost, handler, null, cancelToken);
        }

        /// <summary>
        /// Builds the network (quick when not optimising, duplicates removed) and applies the
        /// constraints. It then computes each super leg on a freshly reset network and sums time
        /// and distance. Directions are created only when requested, and the appearances of
        /// consecutive super legs are linked. Between super legs, the average time of the full stop
        /// where the next one starts is added; for super legs 0–2 and 2–4 that is
        /// FullStops[2].AverageTime.
        /// </summary>
        internal void Calculate(CalculateMode mode, RouteTypes routeType, out TimeSpan totaltime, out double totaldist,
            LinkCost maxCost, IAsyncDirectionsHandler handler, MessagesBundle messagesBundle, CancellationToken cancelToken)
        {
            IStopwatch sw = StopwatchFactory.CreateStopwatch();
            sw.Start();
            var doOptimize = (mode & CalculateMode.DO_OPTIMIZE) != 0;
            var getDirections = (mode & CalculateMode.GET_DIRECTIONS) != 0;


            // Route types with bit 2 set do not accept waypoints.
            if (((int)routeType & 2) > 0)
            {
                CheckForWaypoints();
            }

            try
            {
                routing.Strategy = Strategy;
                AddOverlayToDuplicatedRouteStops();
                LoadNetwork(!doOptimize, true, routeType, cancelToken);
                routing.InterDescs = null;
                routing.FullStops = FullStops;

                foreach (var constraint in Constraints)
                {
                    constraint.ApplyToRouting(routing.RoutingPtr);
                }

                bool legalRoute = false;
                // The retry budget is passed by ref, so retries used by one super leg reduce those
                // left for the next; 25 is shared by the whole route.
                var retryCount = 25;
                totaltime = new TimeSpan();
                totaldist = 0;
                var superLegs = GetSuperLegs(routeType);
                var startAppearances = new IntersectionAppearance[superLegs.Count];
                var endAppearances = new IntersectionAppearance[superLegs.Count];
                IntersectionAppearance StartAppearance = null;
                IntersectionAppearance FinalAppearance = null;
                // Progress reporting starts at 40; each super leg adds its share, as traced in
                // CalculateSuperLeg.
                routing.ProgressOffset = 40;
                directions = null;
                if (getDirections)
                {
                    directions = new Directions(messagesBundle: messagesBundle);
                }
                routing.GotDirections = getDirections;

                for (int i = 0; i < superLegs.Count; i++)
                {
                    if (cancelToken.IsCancellationRequested)
                    {
                        throw new RouteCanceledException();
                    }
                    // Each super leg starts from a fully reset network so search state from the
                    // previous one is not carried over.
                    routing.ResetNetwork(RouteResetType.Full);
                    DirectionLink oldLink = null;
                    if (getDirections)
                    {
                        oldLink = directions.m_Current;
                    }
                    double lsdist;
                    TimeSpan lstime;
                    legalRoute = CalculateSuperLeg(superLegs[i].StartLegIndex, superLegs[i].NumberOfLegs, ref retryCount, doOptimize, getDirections, totaltime, routeType, maxCost, handler, out lsdist, out lstime, out StartAppearance, out FinalAppearance, cancelToken);
                    // An illegal super leg stops the loop, and later legs are not computed or
                    // added to the totals.
                    if (!legalRoute)
                    {
                        break;
                    }
                    totaltime = totaltime.Add(lstime);
                    if (i < superLegs.Count - 1)
                    {
                        var idx = superLegs[i].StartLegIndex + superLegs[i].NumberOfLegs;
                        totaltime += FullStops[idx].theStop.AverageTime;
                    }

                    totaldist += lsdist;
                    startAppearances[i] = StartAppearance;
                    endAppearances[i] = FinalAppearance;
                    if (i != 0)
                    {
                        // Each later super leg's start appearance is linked to the end appearance
                        // of the super leg before it.
                        startAppearances[i].Route = endAppearances[i - 1];
                    }
                    if (directions != null)
                    {
                        directions.UpdateTimesAndDistances(i, lstime, lsdist, DistanceUnit.METERS);
                    }
                }
                if (legalRoute)
                {
                    // A highlight returns no appearances; other route types start with the first
                    // super leg's start appearance.
                    if (routeType != RouteTypes.Highlight)
                    {
                        StartAppearance = startAppearances[0];
                    }
                    else
                    {
                        StartAppearance = null;
                        FinalAppearance = null;
                    }
                    routing.StartAppearance = StartAppearance;
                    if (directions != null)
                    {
                        directions.StartAppearance = StartAppearance;
                        directions.FinalAppearance = FinalAppearance;
                        directions.Optimised = doOptimize;
                    }
                    if (RouteProgress != null)
                    {
                        RouteProgress(100, "Route Complete");
                    }
                }
                ((NativeRouting)routing).weakDirsRef = new WeakReference(directions);
                bCalculated = true;
            }
            catch (RouteCanceledException)
            {
                throw;
            }
            // Timing is logged only when the calculation returns normally; over 60 s the seconds
            // are logged, so 95,400 ms becomes 95.
            sw.Stop();
            if (sw.ElapsedMilliseconds > 60*1000)
            {
                LogLongRoute((int)sw.ElapsedMilliseconds / 1000);
            }
        }

        /// <summary>
        /// Logging errors are caught and reported at Info level, so a failure to log cannot turn a
        /// finished route into an exception.
        /// </summary>
        void LogLongRoute(int elaspedSeconds)
        {
            try
            {
                Log.Warn("Route took {0}s to complete - details on next line", elaspedSeconds);
            }
            catch (Exception ex)
            {
                Log.Info("Serializing route to log failed: " + ex.Message);
            }
        }


        /// <summary>
        /// GET_DIRECTIONS is always added to the mode, the cost limit is Infinite, and the totals
        /// are discarded.
        /// </summary>
        internal void Calculate(CalculateMode mode, RouteTypes routeType, IAsyncDirectionsHandler handler, MessagesBundle messagesBundle, CancellationToken cancelToken)
        {
            double ignoredDistance;
            TimeSpan ignoredDuration;
            Calculate(mode | CalculateMode.GET_DIRECTIONS, routeType, out ignoredDuration, out ignoredDistance, 
                                    LinkCost.Infinite, handler, messagesBundle, cancelToken);
        }


        public override void Calculate(UnitSystem units, IAsyncDirectionsHandler handler)
        {
            Calculate(units, handler, new CancellationToken());
        }

        public override void Calculate(UnitSystem units, IAsyncDirectionsHandler handler, CancellationToken cancelToken)
        {
            UpdateCustomRoutingAccessKeys();
            // Already calculated with the same units: optimised directions are returned as they
            // are, and unoptimised ones with a generator are only optimised in place, without
            // recalculating the route.
            if (bCalculated && directions != null && directions.Units == units)
            {
                if (directions.Optimised)
                {
                    return;
                }
                else if (directions.Generator != null)
                {
                    directions.Optimise(routing, new TimeSpan(), null, null, null, handler, 0, FullStops, DirectionsCompletion, cancelToken);
                    if (handler != null)
                    {
                        handler.OnDirectionsCompleted(
                            new AsyncDirectionsEventArgs { Directions = directions, UncommittedIndex = directions.Count });
                    }
                    return;
                }
            }

            BeginCalculating();
            try
            {
                // A full calculation with optimisation; the overload adds GET_DIRECTIONS, so
                // directions are always produced here.
                Calculate(CalculateMode.DO_OPTIMIZE, RouteTypes.PointToPoint, handler, null, cancelToken);
                if (directions != null)
                {
                    directions.Units = units;
                }
            }
            finally
            {
                // Unless PersistNetwork is set, the native network is dropped after every
                // calculation, even a failed one, and the next call reloads it.
                if (!PersistNetwork)
                {
                    NetworkValid = false;
                    routing.ClearNativeNetwork();
                }
                FinishCalculating();
            }
        }

        public override void Clear()
        {
            // The busy flag is read without the lock here, so a calculation that starts
            // immediately afterwards is not blocked.
            if (calculating)
            {
                throw new RouteBusyException();
            }
            base.Clear();
            routing.ClearNetwork();
            Constraints = new List<ConstraintInfo>();
        }

        public override void GetTimeAndDistance(DistanceUnit units, out double distance, out TimeSpan time, LinkCost maxCost)
        {
            GetTimeAndDistance(units, out distance, out time, maxCost, new CancellationToken());
        }

        /// <summary>
        /// The token here is a reference type, so a null token is replaced. No directions are
        /// built, the distance is converted from meters, and the result, network flag and native
        /// network are all discarded, so every call rebuilds the network.
        /// </summary>
        public override void GetTimeAndDistance(DistanceUnit units, out double distance, out TimeSpan time, LinkCost maxCost, CancellationToken cancelToken)
        {
            cancelToken = cancelToken ?? new CancellationToken();
            BeginCalculating();
            try
            {
                routing.Strategy = Strategy;
                Calculate(CalculateMode.NONE, RouteTypes.PointToPoint, out time, out distance, maxCost, handler: null, cancelToken: cancelToken);
                distance = MathUtil.ConvertUnits(distance, DistanceUnit.METERS, units);
                bCalculated = false;
                NetworkValid = false;
                routing.ClearNetwork();
            }
            catch
            {
                throw;
            }
            finally
            {
                FinishCalculating();
            }
        }

        public override Directions GetQuickDirections(CancellationToken cancelToken)
        {
            BeginCalculating();
            try
            {
                routing.Strategy = Strategy;
                // Mode NONE, but the overload adds GET_DIRECTIONS, so directions are built without
                // optimisation and the network stays loaded.
                Calculate(CalculateMode.NONE, RouteTypes.PointToPoint, handler: null, messagesBundle: null, cancelToken:cancelToken);
                return directions;
            }
            catch
            {
                throw;
            }
            finally
            {
                FinishCalculating();
            }
        }

        public override Directions GetPath(CancellationToken cancelToken)
        {
            var dirs = GetDirections(cancelToken);
            // Replacing the list with an empty one keeps the path but leaves no direction entries
            // to count.
            dirs.directs = new ArrayList(); // Clear the links array so that directions are not counted.
            return dirs;
        }

        /// <summary>
        /// Consecutive direction links on the same street link collapse into one entry: link ids 5,
        /// 5, 7, 5 give three entries, for 5, 7 and 5.
        /// </summary>
        internal static LogicalStreetLink[] GetLogicalStreetLinksFromDirections(Directions directions)
        {
            var lStreetLinks = new List<LogicalStreetLink>();
            var prevLink = 0UL;
            foreach (var dirLink in directions.GetDirectionLinks())
            {
                var streetLink = dirLink.GetStreetLink();
                if (streetLink.LinkId != prevLink)
                {
                    lStreetLinks.Add(LogicalStreetLink.Get(streetLink));
                }
                prevLink = streetLink.LinkId;
            }
            return lStreetLinks.ToArray();
        }

        public override LogicalStreetLink[] GetPathLogicalStreetLinks()
        {
            var dirs = GetQuickDirections();
            return GetLogicalStreetLinksFromDirections(dirs);
        }

        public override LogicalStreetLink[] GetPathLogicalStreetLinks(CancellationToken cancelToken)
        {
            var dirs = GetQuickDirections(cancelToken);
            return GetLogicalStreetLinksFromDirections(dirs);
        }

        public override Directions GetRouteHighlight()
        {
            return GetRouteHighlight(new CancellationToken());
        }

        /// <summary>
        /// The network is loaded first without duplicate removal. Calculate's own LoadNetwork call
        /// then returns early, because the network is already valid for Highlight, so duplicates
        /// stay in FullStops.
        /// </summary>
        private void CalculateRouteHighlight(CancellationToken cancelToken)
        {
            LoadNetwork(true, false, RouteTypes.Highlight, cancelToken);
            Calculate(CalculateMode.NONE, RouteTypes.Highlight, handler: null, messagesBundle: null, cancelToken:cancelToken);
        }

        /// <summary>
        /// Holds the busy flag while the highlight is computed and returns the directions Calculate
        /// stored.
        /// </summary>
        public override Directions GetRouteHighlight(CancellationToken cancelToken)
        {
            cancelToken = cancelToken ?? new CancellationToken();
            BeginCalculating();
            try
            {
                routing.Strategy = Strategy;
                CalculateRouteHighlight(cancelToken);
                return directions;
            }
            catch
            {
                throw;
            }
            finally
            {
                FinishCalculating();
            }
        }

        /// <summary>
        /// Replaces Stops with distance clusters, then drops stops whose time since the previous
        /// stop falls within the threshold, adding their time to the next kept stop. The original
        /// stops are returned so the caller can restore them. With both thresholds set to -1 here,
        /// every stop forms its own cluster and is kept whenever its TimeSincePreviousStop is 0 or
        /// more.
        /// </summary>
        private RouteStop[] RemoveCloseStops()
        {
            var origStops = Stops;

            int timeThreshold = 10;
            timeThreshold = -1;
            double clusterThreshold = 10; // Specified in meters
            clusterThreshold = -1;
            var clusteredStops = ClusterStopsByDistance(origStops, clusterThreshold);
            ClearStops();
            var extraTimeFromRemovedStops = 0;
            var isLastAddedStopNew = false;
            var first = true;
            foreach (var stop in clusteredStops)
            {
                // Example with a threshold of 10 and times 0, 3, 4, 20: the first stop is kept, 3
                // and 4 are dropped (extra becomes 7), and 20 > 10 - 7, so that stop is kept with
                // time 27.
                if (first || (stop.TimeSincePreviousStop > timeThreshold - extraTimeFromRemovedStops))
                {
                    stop.TimeSincePreviousStop += extraTimeFromRemovedStops;
                    extraTimeFromRemovedStops = 0;
                    m_Stops.Add(stop);
                    isLastAddedStopNew = true;
                    first = false;
                }
                else
                {
                    extraTimeFromRemovedStops += stop.TimeSincePreviousStop;
                    isLastAddedStopNew = false;
                }
            }
            // If the last cluster was dropped it is appended anyway, so the route still ends at
            // the last location; the time carried over from dropped stops is not added to it.
            if (!isLastAddedStopNew && clusteredStops.Count > 0)
            {
                // We didn't end on a newly added stop, so need to add last of the stops
                var lastStop = clusteredStops[clusteredStops.Count - 1];
                m_Stops.Add(lastStop);
            }
            NumberStops();
            return origStops;
        }

        /// <summary>
        /// Groups consecutive stops that lie within maxCircleRadius of a moving centre. Each group
        /// becomes a clone of its middle member, carrying the sum of the group's
        /// TimeSincePreviousStop. An empty input gives an empty list.
        /// </summary>
        private List<RouteStop> ClusterStopsByDistance(RouteStop[] inputStops, double maxCircleRadius)
        {
            var retList = new List<RouteStop>();
            if (inputStops.Length == 0)
            {
                return retList;
            }
            var stopCandidates = new List<RouteStop>();
            RouteStop newRouteStop;
            RouteStop furthestRouteStop;
            RouteStop currentStop;
            double midPointLocationValue = 0;
            double circleRadius = 0;
            int bestCandidateSumTime;
            double interpolationFactor;
            int centralStopIndex;
            int firstUnusedStop = 0;
            int indexStartCandidate = 1;
            currentStop = inputStops[0];
            stopCandidates.Add(currentStop);
            bestCandidateSumTime = currentStop.TimeSincePreviousStop;
            var circleEnteredLocation = currentStop.Location;
            for (var i = 1; i < inputStops.Length; i++)
            {
                currentStop = inputStops[i];
                circleRadius = currentStop.Location.QuickDistanceTo(circleEnteredLocation, DistanceUnit.METERS);
                if (circleRadius > maxCircleRadius)
                {
                    // Stop is outside cluster, close cluster and add new stop position as the last added
                    centralStopIndex = Convert.ToInt32(Math.Floor((double)stopCandidates.Count / 2));
                    var count = stopCandidates.Count;
                    furthestRouteStop = stopCandidates[centralStopIndex];
                    newRouteStop = furthestRouteStop.Clone(); // This could be the first or last stop - need to clone to be safe.
                    newRouteStop.TimeSincePreviousStop = bestCandidateSumTime;
                    retList.Add(newRouteStop);
                    stopCandidates.Clear();
                    midPointLocationValue = 0;
                    stopCandidates.Add(currentStop);
                    bestCandidateSumTime = currentStop.TimeSincePreviousStop;
                    circleEnteredLocation = currentStop.Location;
                    // The stop that opened the new cluster becomes its first candidate, and the
                    // centre restarts at its location.
                    firstUnusedStop = i + 1;
                }
                else if (circleRadius > midPointLocationValue)
                {
                    // Radius 8 with midpoint 0 gives midpoint 4 and factor 0.5; a later radius of
                    // 6 gives midpoint 5 and factor 1 - 5/6 ≈ 0.17. The radius is always above the
                    // midpoint here, which is at least 0, so the division never divides by zero.
                    midPointLocationValue = (circleRadius + midPointLocationValue) / 2;
                    interpolationFactor = (1 - (midPointLocationValue / circleRadius));

                    circleEnteredLocation = MathUtil.Interpolate(circleEnteredLocation, currentStop.Location, interpolationFactor);

                    bestCandidateSumTime += currentStop.TimeSincePreviousStop;
                    stopCandidates.Add(currentStop);
                }
                else
                {
                    bestCandidateSumTime += currentStop.TimeSincePreviousStop;
                    stopCandidates.Add(currentStop);
                }
            }
            // The last open cluster is closed after the loop; it always has at least one
            // candidate, because the input is non-empty.
            centralStopIndex = Convert.ToInt32(Math.Floor((double)stopCandidates.Count / 2));
            var count1 = stopCandidates.Count;
            furthestRouteStop = stopCandidates[centralStopIndex];
            newRouteStop = furthestRouteStop.Clone(); // This could be the first or last stop - need to clone to be safe.
            newRouteStop.TimeSincePreviousStop = bestCandidateSumTime;
            retList.Add(newRouteStop);
            stopCandidates.Clear();
            midPointLocationValue = 0;
            return retList;
        }

        public override Directions GetRouteHighlight(string dataUrl)
        {
            return GetRouteHighlight(dataUrl, new CancellationToken());
        }

        /// <summary>
        /// Local routing has no remote source, so both URL overloads end here and always throw
        /// NotSupportedException.
        /// </summary>
        public override Directions GetRouteHighlight(string dataUrl, CancellationToken cancelToken)
        {
            throw new NotSupportedException("Cannot obtain route highlight data from URL when routing in local mode.");
        }

        /// <summary>
        /// Stored on the native router; CalculateMatrixRowAtTime switches it temporarily for one
        /// row.
        /// </summary>
        public override DateTime CurrentTime
        {
            get
            {
                return routing.CurrentTime;
            }
            set
            {
                routing.CurrentTime = value;
            }
        }

        /// <summary>
        /// A repeated call returns at once. If a calculation is running during explicit disposal,
        /// it throws before anything is released and `disposed` stays false, so a later call can
        /// still dispose.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            //they call it a few times in ios, it must be silly.
            if (disposed)
                return;
            if (disposing)
            {
                if (calculating)
                {
                    throw new RouteBusyException();
                }
                routing.Dispose();
            }
            base.Dispose(disposing);
            disposed = true;
        }

        internal List<ConstraintLinks> GetConstraints(LatLon latLon, TimeZone tz, bool validOnly)
        {
            return routing.GetConstraints(latLon, 0, tz, validOnly);
        }

        /// <summary>
        /// Computes one super leg, retrying when directions optimisation rejects the result.
        /// Progress is shared across legs: with five full stops and optimisation, each leg adds
        /// 20/4 = 5 plus 40/4 = 10, so 40 + 4 × 15 reaches 100. Without optimisation each leg adds
        /// 60/4 = 15. A highlight is one super leg whose 60 is not divided.
        /// </summary>
        bool CalculateSuperLeg(int startLegIndex, int numberOfLegs, ref int retriesLeft, bool doOptimize, bool getDirections, TimeSpan startTimeOffset,
            RouteTypes routeType, LinkCost maxCost, IAsyncDirectionsHandler handler, out double dist, out TimeSpan time, out IntersectionAppearance startApp, out IntersectionAppearance endApp, CancellationToken cancelToken)
        {
            cancelToken = cancelToken ?? new CancellationToken();

            double  myOptPart, myCalcPart;
            var startStop = FullStops[startLegIndex].theStop;
            var endStop = FullStops[startLegIndex + numberOfLegs].theStop;
            bool legalRoute = false;

            if (doOptimize)
            {
                myOptPart = 20;
                myCalcPart = 40;
            }
            else
            {
                myOptPart = 60;
                myCalcPart = 0;
            }

            if (routeType != RouteTypes.Highlight)
            {
                myOptPart = myOptPart / (FullStops.Length - 1);
            }
            myCalcPart = myCalcPart / (FullStops.Length - 1);

            var progressDesc = string.Format("Routing from {0:0.0000},{1:0.0000} to {2:0.0000},{3:0.0000}", startStop.Location.Lat, startStop.Location.Lon, endStop.Location.Lat, endStop.Location.Lon);

            var firstPass = false;
            var optimised = true;
            // Each pass computes the route. Only when directions are optimised can a pass be
            // rejected, in which case its directions are rolled back and, while retries remain and
            // no return is requested, the leg is computed again with firstPass set.
            while (true)
            {
                routing.SegmentWeight = myOptPart;
                if (RouteProgress != null)
                {
                    RouteProgress(routing.ProgressOffset, progressDesc);
                }
                DirectionLink oldLink = null;
                var dirCount = 0;

                if (getDirections)
                {
                    oldLink = directions.m_Current;
                    dirCount = directions.directs.Count;
                }

                if (directions != null)
                {
                    // On a retry, the previous attempt's direction links for this leg are cleared
                    // before a fresh leg is added.
                    if (firstPass)
                    {
                        directions.ClearLastLegDirLinks();
                    }
                    directions.AddLegForDirLinks();
                }

                if (cancelToken.IsCancellationRequested)
                {
                    throw new RouteCanceledException();
                }

                try
                {
                    dist = routing.CalculateRoute(directions, Strategy, startLegIndex, numberOfLegs, startTimeOffset, routeType, maxCost, out time, out startApp, out endApp, firstPass, cancelToken);
                }
                catch (RouteCanceledException)
                {
                    throw;
                }
                catch
                {
                    //If route wasn't cancelled, mark this network invalid as we had an internal exception. 
                    NetworkValid = false;
                    throw;
                }

                routing.ProgressOffset += myOptPart;
                routing.SegmentWeight = myCalcPart;
                if (cancelToken.IsCancellationRequested)
                {
                    throw new RouteCanceledException();
                }

                //Don't throw here - it will leave the network in a bad state, e.g. caused by road closure
                //checks above will throw if things are dodgy. We need to set retvalue false when sent return requested from protected method
                bool jumpOutRequested = cancelToken.IsReturnRequested();

                // Without both directions and optimisation, `optimised` stays true and the loop
                // ends after one pass.
                if (getDirections && doOptimize)
                {
                    optimised = directions.Optimise(routing, startTimeOffset, RouteProgress, oldLink, progressDesc, handler, startLegIndex, FullStops, DirectionsCompletion, cancelToken);
                    jumpOutRequested = cancelToken.IsReturnRequested();

                    //Successful if we optimised or retries exceeded (so just do as best we can) or retries requested by user
                    optimised = optimised || jumpOutRequested || retriesLeft == 0;
                    HandleIntersectionDescriptionManagement(directions, optimised);

                    if (optimised)
                    {
                        if (handler != null)
                        {
                            handler.OnDirectionsCommitted(new AsyncDirectionsEventArgs { Directions = directions, UncommittedIndex = directions.Count });
                        }
                    }
                    else
                    {
                        // A rejected pass removes the directions it added, restores the previous
                        // current link, cuts the link chain after it and clears cached points; the
                        // handler is told only when something was actually removed.
                        var dirsToRemove = directions.directs.Count - dirCount;
                        directions.directs.RemoveRange(dirCount, dirsToRemove);
                        directions.m_Current = oldLink;
                        if (oldLink != null && oldLink.Next!=null)
                        {
                            oldLink.Next.Prev = null;
                            oldLink.Next = null;
                        }
                        directions.ClearPointsCache();
                        if (handler != null && dirsToRemove > 0)
                        {
                            handler.OnDirectionsClearUncommitted(
                                new AsyncDirectionsEventArgs { Directions = directions, UncommittedIndex = directions.Count });
                        }
                    }
                }

                if (optimised)
                {
                    routing.ProgressOffset += myCalcPart;
                    break;
                }

                //Retry if they had 'dodgy' route and can have retries left
                if (retriesLeft == 0 | jumpOutRequested)
                {
                    break;
                }
                // The optimisation share is taken back so the next pass adds it again, for example
                // from 45 back to 40 with a share of 5.
                routing.ProgressOffset -= myOptPart;
                retriesLeft--;
                firstPass = true;
            }

            legalRoute = optimised;
            return legalRoute;
        }

        /// <summary>
        /// For a legal run, the last serialized intersection description is linked to the
        /// generator's first description, unless the first entry's `last` already points to it. For
        /// a rejected run, the references from that run are removed, and Directions.Generator is
        /// not read.
        /// </summary>
        private void HandleIntersectionDescriptionManagement(Directions directions, bool legal)
        {
            if (legal)
            {
                var first = directions.Generator.FirstDesc;
                if (directions.SerializedIntersectionDescription[0].last != first)
                {
                    var last = directions.SerializedIntersectionDescription[directions.SerializedIntersectionDescription.Length - 1];
                    last.m_next = first;
                    first.m_last = last;
                }
            }
            else
            {
                directions.RemoveReferencesToIntersectionDescriptionsForLastKnownRun();
            }
        }

        /// <summary>
        /// The first and last full stops must not be waypoints. A highlight is one super leg
        /// covering every leg; otherwise a new super leg starts at each non-waypoint intermediate
        /// stop. For example, [S, W, X, W, E] gives super legs starting at 0 and 2, and each
        /// waypoint adds one to its super leg's NumberOfLegs.
        /// </summary>
        private List<RouteSuperLeg> GetSuperLegs(RouteTypes routeType)
        {
            var superLegs = new List<RouteSuperLeg>();
            var superleg = new RouteSuperLeg(0);
            if (FullStops[0].theStop is Waypoint || FullStops[FullStops.Length - 1].theStop is Waypoint)
            {
                throw new WaypointStartEndException();
            }

            if (routeType == RouteTypes.Highlight)
            {   // One big superleg
                superleg.NumberOfLegs = FullStops.Length - 1;
                superLegs.Add(superleg);
            }
            else
            {   // Split at waypoints
                for (int i = 1; i < FullStops.Length - 1; i++)
                {
                    if (FullStops[i].theStop is Waypoint)
                    {
                        superleg.NumberOfLegs++;
                    }
                    else
                    {
                        superLegs.Add(superleg);
                        superleg = new RouteSuperLeg(i);
                    }
                }
                superLegs.Add(superleg);
                return superLegs;
            }
            return superLegs;
        }

        protected internal override bool NetworkValid
        {
            get
            {
                // Even when the stored flag is true, the network counts as invalid once the native
                // router reports it has been culled.
                return m_networkValid && !routing.BeenCulled;
            }
            set
            {
                m_networkValid = value;
            }
        }

        bool m_networkValid;

        internal Zennetia.GeoBase.Internal.Routing.RouteCalcInfo CalcInfo
        {
            get { return routing.GetCalcInfo(); }
        }

        /// <summary>
        /// Always throws InvalidOperationException, so overrides that do not throw must replace
        /// this method entirely.
        /// </summary>
        public virtual void SetContractionHierarchyBehaviorProperties(bool allowsFallback, bool allowsDetour)
        {
            throw new InvalidOperationException("Behavior properties are immutable");
        }

        /// <summary>
        /// Receives the same array for every permutation, which Permute changes in place after each
        /// call.
        /// </summary>
        private delegate void PermuRet(int[] arr);
    }
}
