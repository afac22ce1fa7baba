/*
 * Wraps a native routing engine behind a managed object that owns a native handle, RoutingPtr: the
 * constructor creates it, almost every method passes it to RoutingInterop, and Dispose frees it.
 * InitNetwork, InitNetworkForDirections or ReplayJournal first build the native network from the
 * FullStops structs, which are copied out to native code and back. CalculateRoute then runs the
 * search and copies leg violations and discarded access paths into a Directions object. It walks
 * the chain of IntersectionAppearance objects back from the end to produce a distance and, through
 * GetDirections and GetDirectionsEx, a list of waypoints and links. Managed Intersection objects
 * are kept in RoutingNetwork, which is checked before the native side is asked. GC memory pressure
 * follows native memory: ApplyPressure adds an estimate before a native build, and
 * CorrectAppliedPressure replaces it with the measured usage afterwards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Zennetia.GeoBase.Diagnostics;
using Zennetia.GeoBase.Exceptions;
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Internal.Routing;
using Zennetia.GeoBase.InternalAPI.Routing.AccessPath;
using Zennetia.GeoBase.USA.Routing.DirectionsGenerationHelperClasses;
using Zennetia.GeoBase.Util;
using Zennetia.GeoBase.Concurrency;

namespace Zennetia.GeoBase.Routing
{
	[JSONSerializable]
	internal partial class NativeRouting : IRouting, IDisposable
	{
		/// <summary>
		/// Lock object for appliedPressure, so that concurrent ApplyPressure and
		/// CorrectAppliedPressure calls keep the running pressure total consistent.
		/// </summary>
		private object _padlock = new object();
		/// <summary>
		/// Bytes currently reported to the GC through AddMemoryPressure. Dispose removes this
		/// amount.
		/// </summary>
		private ulong appliedPressure;

		/// <summary>
		/// Backing field for Strategy. CalculateRoute overwrites it with the strategy it is given.
		/// </summary>
		private RoutingStrategy strat;


		/// <summary>
		/// A weak reference, so setting Directions does not keep that Directions object alive.
		/// </summary>
		internal WeakReference weakDirsRef;


		///<summary>The amount of the progress bar that is a given calculation.</summary>
		/// <remarks>This is iportant so that when the close proximity core is used,
		/// time can be spent on the close proximity stuff without the network copy.</remarks>
		public const double RouteWeight = 100.0;

		///<summary>The amount of the progress bar that is a given calculation.</summary>
		public const double RouteInitNetworkWeight = 40.0;

		///<summary>The amount of the progress bar that taken up when not using the close proximity method.</summary>
		public const double RouteOptimizeWeight = 40.0;

		///<summary>The amount of the progress bar that taken up when not using the close proximity method.</summary>
		public const double RouteCalculationWeightNoOptimize = 60.0;

		///<summary>The amount of the progress bar that taken up when using the close proximity method.</summary>
		public const double RouteCalculationWeightOptimize = 20.0;


		/// <summary>
		/// Converts Route.MemoryLimit from megabytes to bytes for the native route call; for
		/// example, 256 MB becomes 268435456 bytes.
		/// </summary>
		private const int BytesPerMegaByte = 1048576; // 1024 * 1024

		/// <summary>
		/// Creates a .NET object, and allocates memory for the native routing object.
		/// </summary>
		public NativeRouting()
		{
			// The native object must exist before CurrentTime is assigned on the next line,
			// because that setter forwards to RoutingPtr.
			RoutingPtr = RoutingInterop.CreateRouting();
			CurrentTime = DateTime.Now;

			// The managed intersection cache is built around this instance and is consulted by
			// every intersection lookup below.
			routingNetwork = new Network(this);
			weakDirsRef = null;
			_directionsForPoints = new DirectionsForPoints();
		}

		/// <summary>
		/// A simple conditional prohibition for a link, gets updated with time during calculation.
		/// </summary>
		private struct SimpleConditionBlock
		{
         #pragma warning disable 169
			public byte BlockType;
			public int BlockValue;
			public IntPtr Next;
         #pragma warning restore 169
		}

		/// <summary>
		/// Marshalling struct for calling the native addLinkConstraint function.
		/// </summary>
		[StructLayout(LayoutKind.Sequential), MakeNativeStruct("LinkConstraintData_gen.h", "LinkConstraintDataGenerated", "LinkConstraintDataGenerated")]
		private struct UnmanagedLinkConstraintData
		{
         #pragma warning disable 169
			/// <summary>
			/// Sequential layout keeps the field order identical to the generated native header, so
			/// reordering or inserting fields would misalign the native struct.
			/// </summary>
			public LatLon startLocation;
			public LatLon endLocation;
			/// <summary>
			/// Declared to native code as a uint64 pointer; numIds is a ushort, so any count it
			/// carries is at most 65535.
			/// </summary>
			[CustomNativeType("uint64* ")]
			public IntPtr ids;
			[CustomNativeType("SimpleConditionBlock* ")]
			public IntPtr blocks;
			public uint speedMph;
			public uint PenaltyCentiseconds;
			public ushort numIds;
			/// <summary>
			/// Holds Flags values: the named flags use bits 10 to 15, and the Unused mask covers
			/// bits 0 to 9.
			/// </summary>
			public ushort flags;
			public bool isDynamic;
         #pragma warning restore 169

			/// <summary>
			/// Flags used by addLinkConstraint, the values here are copied from Routing.h
			/// </summary>
			[MakeNativeEnum("LinkConstraintFlags_gen.h", "LinkConstraintFlags", "LcdFlag_")]
			public enum Flags
			{
				/// <summary>
				/// Each named flag is a single bit, so they can be OR-ed into the ushort flags
				/// field; for example, Preferred | Restricted gives 0xC000.
				/// </summary>
				Preferred = 1 << 15,
				Restricted = 1 << 14,
				Permitted = 1 << 13,
				New = 1 << 12,
				RoadEdit = 1 << 11,
				TruckRepo = 1 << 10,
				Unused = 0x3FF
			}
		}

		/// <summary>
		/// InitNetwork, InitNetworkForDirections and ReplayJournal read Strategy.UnmanagedStrategy,
		/// so Strategy must be set before they are called.
		/// </summary>
		public RoutingStrategy Strategy
		{
			get { return strat; }
			set { strat = value; }
		}

		/// <summary>
		/// Update the directions object used in the following route cacluations.
		/// <remarks>Don't use this if using multiple threads.</remarks>
		/// </summary>
		
		[Obsolete]
		public Directions Directions
		{
			// Returns null if no Directions was ever assigned or if the target has already been
			// collected.
			get { return weakDirsRef == null || !weakDirsRef.IsAlive ? null : weakDirsRef.Target as Directions; }
	        // Each assignment wraps a new WeakReference; assigning null gives a reference whose
	        // Target is null, so the getter then returns null.
	        set { weakDirsRef = new WeakReference(value); }
		}


		/// <summary>
		/// Is the journal being recorded?
		/// </summary>
		bool recordJournal = false;

		/// <summary>
		/// Set whether to record which route stops were added to the routing object.
		/// <remarks>Enable this if you want to be able to use a LiveRoute laster.</remarks>
		/// </summary>
		public bool RecordJournal
		{
			// The managed copy is only a cache; the setter below also pushes the value to the
			// native object as 1 or 0.
			get { return recordJournal; }
			set
			{
				recordJournal = value;
				RoutingInterop.RoutingSetRecordJournal(RoutingPtr,value ? 1 : 0);
			}
		}


		#region Journal and resuming

		/// <summary>
		/// A journal of the route stops used and replayed from the file.
		/// <remarks>Use this if you want to use a LiveRoute object after your app has quit.</remarks>
		/// </summary>
		public string JournalFile
		{
			// Write-only: the path goes straight to the native object and is not kept on the
			// managed side.
			set { RoutingInterop.RoutingSetJournalFile(RoutingPtr, value); }
		}


		#endregion

		RouteProgress progress;
		/// <summary>
		/// Holds the delegate handed to native code. Keeping it in a field stops the GC from
		/// collecting it while native code can still call it.
		/// </summary>
		ProgressDelegate innerProgress;

		public RouteProgress RouteProgress
		{
			get { return progress; }
			set
			{
				progress = value;
				// Assigning null also removes the native callback, so the core stops reporting
				// progress.
				if (progress == null) {
					RoutingInterop.RoutingSetRouteProgress(RoutingPtr, null);
					return;
				} else {
					// The delegate is created once and reused on every later assignment, so native
					// code always gets the same instance.
					if (innerProgress == null) {
						innerProgress = ProgressCallback;
					}
					RoutingInterop.RoutingSetRouteProgress(RoutingPtr, innerProgress);
				}
			}
		}

		///<summary>Used for route optimization, the offset for the total progress bar.</summary>
		public double ProgressOffset { get; set; }

		/// <summary>
		/// The share of the progress bar taken by the current calculation.
		/// </summary>
		public double SegmentWeight
		{
			get { return segmentWeight; }
			set { segmentWeight = value; }
		}

		public bool GotDirections { get; set; }

		/// <summary>
		/// Defaults to 1, so until it is set, native progress of 0..1 maps to ProgressOffset +
		/// 0..1.
		/// </summary>
		double segmentWeight = 1;


		/// <summary>
		/// The native core calls back to this routine to update the progress bar.
		/// </summary>
		/// <param name="complete">The progress between 0..1</param>
		/// <param name="doing">The string of whatever the core is doing</param>
		void ProgressCallback(double complete, IntPtr doing)
		{
			// Scales native progress into the overall bar. For example, with ProgressOffset 40,
			// SegmentWeight 60 and complete 0.5, percent is 70. Results outside 0..RouteWeight
			// (0..100) are clamped.
			double percent = ProgressOffset + (complete * SegmentWeight);
			GBDebug.AssertAndRecover(percent >= 0, delegate { percent = 0; });
			GBDebug.AssertAndRecover(percent <= RouteWeight, delegate { percent = RouteWeight; });
            // progress is not null here, because the callback is only registered while
            // RouteProgress holds a value. doing is an ANSI string owned by native code.
            progress.Invoke(percent, GBMarshal.PtrToStringAnsi(doing));
		}

		/// <summary>
		/// A cache of previously calculated intersection descriptions, so that we don't have to reconstruct them each time
		/// <remarks>Only use this on one thread ever, in one routing instance.</remarks>
		/// </summary>
		public Dictionary<IntersectionAppearance, IntersectionDescription> InterDescs { get; set; }


		public IntPtr RoutingPtr
		{
			get { return routingPtr; }
			set { routingPtr = value; }
		}


		/// <summary>
		/// IntPtr.Zero until the constructor creates the native object; Dispose sets it back to
		/// zero.
		/// </summary>
		IntPtr routingPtr = IntPtr.Zero;


		/// <summary>
		/// The finalizer path frees only the native object, because managed members may already
		/// have been finalized.
		/// </summary>
		~NativeRouting()
		{
			Dispose(false);
		}
		
      IntersectionAppearance _startAppearance;

		public IntersectionAppearance StartAppearance {
			get
			{
				return _startAppearance;
			}
			set
			{
				_startAppearance = value;
			}
		}

      bool disposed;
		/// <summary>
		/// Deallocates the memory of the object before the .NET class goes out of scope.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			// After an explicit Dispose, the finalizer is suppressed so the native object is not
			// deleted a second time.
			GC.SuppressFinalize(this);
		}

		public void Dispose(bool disposing)
		{
			// The disposed flag makes repeated calls do nothing.
			if (disposed)
				return;
			
			// Managed members (each FullStops entry and the points helper) are disposed only on
			// the explicit path.
			if (disposing) {
				// dispose managed resources here

				if (FullStops != null) {
					for (int i = 0; i < FullStops.Length; i++) {
						FullStops[i].Dispose();
					}
					FullStops = null;
				}

				_directionsForPoints.Dispose();
			}
			
			// free native resources here
			RoutingInterop.DeleteRouting(RoutingPtr);
			// The handle is zeroed after DeleteRouting, so the property no longer exposes a freed
			// pointer.
			RoutingPtr = IntPtr.Zero;
		    // Removes exactly the pressure last recorded, so the GC total returns to what it was
		    // before this object added any.
		    if (appliedPressure > 0) {
		        GC.RemoveMemoryPressure(Convert.ToInt64(appliedPressure));
		    }
			disposed = true;
		}


		/// <summary>
		/// Calculate the constraints. 
		/// </summary>
		/// <returns>a list of ConstraintLinks objects</returns>
		public List<ConstraintLinks> GetConstraints(LatLon startLoc, uint timeSinceStart100ths, TimeZone tz)
		{
			// Asks only for valid constraints.
			return GetConstraints(startLoc, timeSinceStart100ths, tz, true);
		}

		/// <summary>
		/// Calculate the constraints, optionally including invalid ones.
		/// </summary>
		public List<ConstraintLinks> GetConstraints(LatLon startLoc, uint timeSinceStart100ths, TimeZone tz, bool validConstraints)
		{
			// The native call fills constraintPtr with a core-owned buffer. MarshalConstraints
			// must read it before RoutingFreeConstraints releases it.
			IntPtr constraintPtr = new IntPtr();
			RoutingInterop.RoutingGetConstraints(RoutingPtr, startLoc, ref constraintPtr, timeSinceStart100ths, ref tz, validConstraints);
			
			List<ConstraintLinks> retVal = MarshalConstraints(constraintPtr);
			//Release the memory allocated in the core.
			RoutingInterop.RoutingFreeConstraints(RoutingPtr, constraintPtr);
			
			return retVal;

		}

		/// <summary>
		/// Checks the managed cache first, then makes a query-only native lookup that creates
		/// nothing. It returns null when no intersection exists at the point, unlike
		/// GetIntersection(LatLon), which creates one.
		/// </summary>
		public virtual Intersection QueryIntersection(LatLon point)
		{
			var inter = RoutingNetwork.GetExistingIntersection(point);
			if (inter != null) {
                return inter;
            }

		    IntPtr interPtr = RoutingInterop.RoutingQueryIntersectionAtPoint(RoutingPtr, point);
            if (interPtr == IntPtr.Zero) {
                return null;
			}
		    inter =  GetIntersection(interPtr);
		    return inter;
		}

		/// <summary>
		/// Gets the intersection for the given native pointer.
		/// </summary>
		public Intersection QueryIntersection(IntPtr ptr)
		{
			// Goes through GetIntersection(IntPtr), so the result is also registered in
			// RoutingNetwork.
			var inter = GetIntersection(ptr);
			return inter;
		}

        public void EnsureIntersectionExists(LatLon loc)
        {
            // Makes sure a native intersection exists at loc without building a managed
            // Intersection for it.
            RoutingInterop.RoutingEnsureIntersectionExists(RoutingPtr, loc);
        }
		
		public static RouteFlag GetRouteFlag(FeatureInfo street, int flag)
		{
			// Finds the repository for the street's file and lets it expand the compact flag value
			// into a full RouteFlag.
			var repo = Repositories.SimpleRepository.FindRepository(street.file);
			return repo.GetFullFlags(flag);
		}

		/// <summary>
		/// OBSOLETE: Pretty much doesn't do anything anymore
		/// </summary>
		[Obsolete("This hasn't done anything for several years, should remove soon.")]
		public int AddRouteStop(RouteStop aStop, LatLon other, bool quick)
		{
			// Returns 0 on every call and never touches the native object.
			return 0;
		}

		#region Routing Algorithms

		/// <summary>
		/// This is used in optimize routes.
		/// </summary>

		public unsafe void AddStopNode(RouteStop stop, CancellationToken cancelToken)
		{
		    // A null token is replaced with a fresh one so that a Handle can still be passed to
		    // native code.
		    cancelToken = cancelToken ?? new CancellationToken();

			// Adds an estimated 100000 bytes of GC pressure before the native call;
			// CorrectAppliedPressure afterwards replaces the estimate with the measured native
			// usage.
			ApplyPressure(100000);

            // The struct is copied into a local so its address can be taken for the native call
            // without pinning.
            var unmanagedStop = new RouteStopFull(stop).UnmanagedStop;
			RoutingInterop.RoutingAddStopNode(RoutingPtr, &unmanagedStop, stop.FullStopIndex, stop is Waypoint, cancelToken.Handle);
		    // Only the token's Handle reaches native code, so KeepAlive stops the GC from
		    // collecting the token before the call returns.
		    GC.KeepAlive(cancelToken);
			CorrectAppliedPressure();
		}

		public void CalculateFullMatrixCosts(RouteStopFull[] stops, RoutingStrategy strat, bool calcTimeDist, int startIndex, int rowCount, CancellationToken cancelToken)
		{
			// Fills rows startIndex through startIndex+rowCount-1 with no stop limit, an infinite
			// cost limit and constraints ignored; for example, startIndex 2 and rowCount 3 compute
			// rows 2, 3 and 4.
			for (int i = startIndex; i < startIndex + rowCount; i++) {
				CalculateMatrix(stops, stops[i], i, strat, calcTimeDist, int.MaxValue, LinkCost.Infinite, false, null, cancelToken);
			}
		}

		public RouteStopFull[] FullStops { get; set; }


        public LinkedList<VirtualIntersection> Virtuals
        {
            get {
                // A new list is built on every read, and an entry that is not a
                // VirtualIntersection becomes null through the as cast.
                var list = new LinkedList<VirtualIntersection>();
                foreach(Intersection i in RoutingNetwork.GetVirtualIntersections() ) {
                    list.AddLast(i as VirtualIntersection);
                }
                return list;
            }
        }

		#endregion

		/// <summary>
		/// The current time used when deciding whether a link is forbidden (When restrictions are based on time of day.)
		/// This is also the virtual system time used during a simulation.
		/// </summary>
		public DateTime CurrentTime
		{
			get {
				double processedSeconds;
				// The native object stores time as seconds since the Unix epoch; the value is
				// converted back to a UTC DateTime.
				RoutingInterop.RoutingGetCurrentTime(RoutingPtr, out processedSeconds);
				return ConvertRoutingTime(processedSeconds);
			}
			set { 
				RoutingInterop.RoutingSetCurrentTime(RoutingPtr, ConvertRoutingTime(value));
			}
		}

		// Note: a double seems to have plenty of bits to represent a reasonable timespan at a rough
		// second resolution.
        public static double ConvertRoutingTime(DateTime value)
		{
			// The value is converted to UTC before subtracting, so local and UTC inputs for the
			// same instant give the same seconds; for example, 1970-01-02 00:00 UTC gives 86400.
			var epoch = new DateTime(1970,1,1,0,0,0,DateTimeKind.Utc);
            return value.ToUniversalTime().Subtract(epoch).TotalSeconds;
		}

        public static DateTime ConvertRoutingTime(double secondsToAdd)
		{
			var epoch = new DateTime(1970,1,1,0,0,0,DateTimeKind.Utc);
			// The result is always a UTC DateTime, so CurrentTime reads back as UTC even if it was
			// set with a local time.
			return epoch.AddSeconds(secondsToAdd);
		}

		#region U-turn enforcement

		/// <summary>
		/// Allows the ability to remember U-turns that should be forbidden once the core has calculated them.
		/// </summary>
		public List<ConstraintInfo> RememberedIllegalUTurns { get; set; }


		// Checks for existing violations that apply to the constraint being built.
		public bool RememberIllegalUturn(ConstraintInfo cinfo, ConstraintLinks[] knownViolations)
		{
			if (RememberedIllegalUTurns == null) {
				// The list is created on first use if nothing has set it yet.
				RememberedIllegalUTurns = new List<ConstraintInfo>();
			}

			// A ConstraintInfo already remembered is neither added nor reapplied, and the method
			// returns false.
			if (RememberedIllegalUTurns.Contains(cinfo))
				return false;

			// A constraint matching a known violation is also skipped; knownViolations must not be
			// null.
			foreach (var t in knownViolations) {
				if (cinfo.EqualsTo(t))
					return false;
			}

			RememberedIllegalUTurns.Add(cinfo);
			// Only newly remembered constraints are pushed to the native object; true tells the
			// caller that one was added.
			cinfo.ApplyToRouting(RoutingPtr);
			return true;
		}

		#endregion
		/// <summary>
		/// Calls the native route calculation and builds directions from the result.
		/// MemoryLimit is in Megabytes.
		/// Throws RouteCanceledException when the calculation was aborted.
		/// </summary>
		public double CalculateRoute(Directions dir, RoutingStrategy strat, int startLegIndex, int numberOfLegs, TimeSpan startTimeOffset,
		                             RouteTypes routeType, LinkCost maxCost, out TimeSpan time, out IntersectionAppearance startApp, out IntersectionAppearance endApp,
		                             bool illegal_retry, CancellationToken cancelToken)
		{

			// The out parameter is assigned first, so timeVal starts at 0 seconds.
			time = new TimeSpan(0);

			// FullStops must cover index startLegIndex + numberOfLegs; for example, startLegIndex
			// 1 with numberOfLegs 2 routes from stop 1 to stop 3.
			RouteStop start = FullStops[startLegIndex].theStop;
			RouteStop end = FullStops[startLegIndex + numberOfLegs].theStop;


			Strategy = strat;
			double timeVal = time.TotalSeconds;
			var memoryLimitInBytes = Route.MemoryLimit * BytesPerMegaByte;
			IntPtr startAppPtr = IntPtr.Zero;
			IntPtr endAppPtr = IntPtr.Zero;

            // Cleared before each calculation; CullRoute sets it to true again.
            BeenCulled = false;

			IntPtr constraintPtr = IntPtr.Zero;
			int constraintLegToLegLength;
			// Native code fills startAppPtr, endAppPtr, timeVal and a core-owned constraint
			// buffer, plus its leg-to-leg length.
			RunResult result = (RunResult)RoutingInterop.RoutingCalculateRoute(RoutingPtr,
			                                                                   strat.UnmanagedStrategy,
			                                                                   startLegIndex,
			                                                                   numberOfLegs,
			                                                                   (int)startTimeOffset.TotalSeconds,
			                                                                   routeType,
			                                                                   maxCost,
			                                                                   memoryLimitInBytes,
			                                                                   ref startAppPtr,
			                                                                   ref endAppPtr,
			                                                                   ref timeVal,
			                                                                   illegal_retry,
			                                                                   ref constraintPtr,
			                                                                   out constraintLegToLegLength, 
                                                                               cancelToken.Handle);
			GC.KeepAlive(cancelToken);
			// Checked before any output is read; both out appearances are set to null so they are
			// assigned before the throw.
			if (result == RunResult.RunAborted) {
				startApp = endApp = null;
				throw new RouteCanceledException();
			}
			// Each leg's violations are appended as one new row of legToLegViolations and then
			// flattened into m_Violations. On a retry, the previous attempt's last row is removed
			// first, so the retry replaces that row instead of adding a new one.
			if (dir != null) {
				List<ConstraintLinks> legViols = MarshalConstraints(constraintPtr);
				if (illegal_retry) //This will remove all the information about the previous runs wrong u-turns, since we're not going to get to the actual turn-off points.
					dir.legToLegViolations = ArrayUtils.RemoveAt(dir.legToLegViolations, dir.legToLegViolations.Length - 1); //just the last one
				if (dir.legToLegViolations == null)
					dir.legToLegViolations = new ConstraintLinks[0][];
				dir.legToLegViolations = ArrayUtils.Append(dir.legToLegViolations, legViols.ToArray());
				dir.m_Violations = ArrayUtils.Concat(dir.legToLegViolations);
				dir.m_allViolations = dir.m_Violations;
				// Time-penalty violations are removed only when U-turns are allowed with a nonzero
				// internal penalty.
				if (strat.AllowUTurns && strat.InternalUTurnPenaltyCentiseconds != 0) {
					dir.RemoveTimePenaltyViolations();
				}

				dir._discardedAPs = ExtractDiscardedAPs();
			}
			// The constraint buffer is freed whether or not dir consumed it, and before any of the
			// exceptions below are thrown.
			if (constraintPtr != IntPtr.Zero) 
				RoutingInterop.RoutingFreeConstraints(RoutingPtr, constraintPtr);

			// Brings in virtual intersections created during the search, so that the appearances
			// read below have managed counterparts.
			GrabVirtuals();

			// The native time value is divided by RouteWeight (100); for example, 36000 becomes
			// 360 seconds.
			time = TimeSpan.FromSeconds(timeVal / RouteWeight);

			if (result == 0)
				throw new RouteNotFoundException(start.Location, end.Location);
			if (result == RunResult.ReachedMaxCost)
				throw new RouteExceedsCostException(start.Location, end.Location);

		    startApp = GetIntersectionAppearance(startAppPtr);
            endApp = GetIntersectionAppearance(endAppPtr);
			if (dir != null)
				dir.StartAppearance = startApp;

			// An end appearance with Prohibited cost is reported as if no route existed.
			if (endApp.Cost == LinkCost.Prohibited)
				throw new RouteNotFoundException(start.Location, end.Location);
			//Reset the links of the real intersections along the route, then initialize them again.
			for (IntersectionAppearance intApp = endApp; intApp.Route != null; intApp = intApp.Route) {
				if (!(intApp is VirtualIntersectionAppearance)) {
					intApp.Inter.ResetLinks();
				}
			}
			// InitLinks runs only on appearances strictly between end and start. For a chain
			// E->C->B->S, E, C and B are reset, and only C and B are initialized again.
			var interApp = endApp.Route;
			if (interApp != null) {
				for (; interApp.Route != null; interApp = interApp.Route) {
					interApp.Inter.InitLinks();
				}						
			}

			double distanceMeters = GetDirections(dir, start, end, startApp, endApp,cancelToken);
            return distanceMeters;
		}


		/// <summary>
		/// Groups the native discarded access-path entries by StopIdx, putting each entry in the
		/// approach or the departure array of its stop; the result follows the dictionary's value
		/// order.
		/// </summary>
		unsafe Directions.StopIdxAndDiscardedAccessPathIdxs[] ExtractDiscardedAPs() {
			var stopInfoByStopIdx = new Dictionary<int, Directions.StopIdxAndDiscardedAccessPathIdxs>();
			{
				// The native count is an unsigned pointer-sized value; Convert.ToInt32 throws if
				// it exceeds int.MaxValue.
				int numDiscardedAPs = Convert.ToInt32(RoutingInterop.RoutingGetNumberOfDiscardedAPEntries(RoutingPtr).ToUInt64());	
				for (int i = 0; i < numDiscardedAPs; i++) {
					var ptrToEntry = RoutingInterop.RoutingGetDiscardedAPsPtr(RoutingPtr, i);
					// Copies the entry struct out of native memory before any further native
					// calls.
					var entry = *(DiscardedAPEntryUnmanaged*)ptrToEntry.ToPointer();
					// The first entry for a stop creates its record with empty arrays, so the
					// Concat calls below always have an array to extend.
					if (! stopInfoByStopIdx.ContainsKey (entry.StopIdx)) {
						stopInfoByStopIdx[entry.StopIdx] = new Directions.StopIdxAndDiscardedAccessPathIdxs();
						stopInfoByStopIdx[entry.StopIdx].StopIdx = entry.StopIdx;
						stopInfoByStopIdx[entry.StopIdx].DiscardedApproachIdxAndReasons = new Directions.AccessPathFailure[0];
						stopInfoByStopIdx[entry.StopIdx].DiscardedDepartureIdxAndReasons = new Directions.AccessPathFailure[0];
					}
					Directions.AccessPathFailure newFailure = new Directions.AccessPathFailure();
					newFailure.PathIdx = entry.PathIdx;
					newFailure.Reason = entry.Reason;
					// A 512-byte buffer is allocated for each message and freed as soon as it has
					// been decoded as UTF-8.
					var ptrToMessageBuffer = GBMarshal.AllocHGlobal(512);
					RoutingInterop.RoutingGetDiscardedAPMessage(RoutingPtr, i, ptrToMessageBuffer, 512);
					newFailure.Message = StringUtil.UTF8PtrToString(ptrToMessageBuffer);
					GBMarshal.FreeHGlobal(ptrToMessageBuffer);
					if (entry.Approach) {
						stopInfoByStopIdx[entry.StopIdx].DiscardedApproachIdxAndReasons = ArrayUtils.ToArray(ArrayUtils.Concat(stopInfoByStopIdx[entry.StopIdx].DiscardedApproachIdxAndReasons, new Directions.AccessPathFailure[] { newFailure }));
					} else {
						stopInfoByStopIdx[entry.StopIdx].DiscardedDepartureIdxAndReasons = ArrayUtils.ToArray(ArrayUtils.Concat(stopInfoByStopIdx[entry.StopIdx].DiscardedDepartureIdxAndReasons, new Directions.AccessPathFailure[] { newFailure }));
					}

				}								
			}
			return ArrayUtils.ToArray(stopInfoByStopIdx.Values);
		}

		/// <summary>
		/// Builds a straight-line route: appearances at both stop locations with end linked back to
		/// start, and, if dir is given, a waypoint, one synthetic link and a waypoint. It returns
		/// the meter distance between the two locations.
		/// </summary>
		double CalculateDirectRoute(Directions dir, RouteStop start, RouteStop end, 
		                            out IntersectionAppearance startApp, out IntersectionAppearance endApp)
		{
			startApp = IntersectionAppearance.ConstructIntersectionAppearance(start.Location, GetIntersection(start.Location), this);
			endApp = IntersectionAppearance.ConstructIntersectionAppearance(end.Location, GetIntersection(end.Location), this);
			endApp.Route = startApp;

			if (dir != null) {
				// The cast requires the start appearance's intersection to be a
				// VirtualIntersection, or it throws InvalidCastException.
				VirtualIntersection vInter = (VirtualIntersection)startApp.Inter;
				AddressEx addr = new AddressEx(vInter.GeoCodeAddress.m_gba);

				dir.AddWaypoint(start, addr, startApp, startApp);

				// The names, category and country are copied after the start waypoint is added, so
				// only the link and the end waypoint carry them.
				addr.Names = vInter.GeoCodeAddress.Names;
				addr.CatName = vInter.GeoCodeAddress.CatName;
				addr.Country = vInter.GeoCodeAddress.Country;

				LatLon[] points = new[] {end.Location};
                var link = new Intersection.Link();
                // The synthetic link gets an implied speed limit of 0 and runs from the start
                // location to the end location.
                link.flags.ImpliedSpeedLimit = 0;
				link.Start = startApp.Location;
				link.End = endApp.Location;
                link.RoutingNetwork = startApp.RoutingNetwork;
				dir.AddLink(points, addr, startApp, endApp, link);
				dir.AddWaypoint(end, addr, endApp, endApp);
			}

			DistanceMeter meter = new DistanceMeter();
			meter.Add(start.Location);
			meter.Add(end.Location);
			return meter.Distance(DistanceUnit.METERS);
		}


        /// <summary>
        /// Adds an estimated amount before a native build; CorrectAppliedPressure later adjusts it
        /// to the real figure.
        /// </summary>
        private void ApplyPressure(ulong amount)
        {
            lock (_padlock)
            {
                GC.AddMemoryPressure(Convert.ToInt64(amount));
                appliedPressure += amount;
                
            }
        }
 
        /// <summary>
        /// Moves the reported pressure to the measured native usage. For example, with 1100000
        /// applied and 3000000 measured, it adds 1900000; with 500000 measured, it removes 600000
        /// instead.
        /// </summary>
        private void CorrectAppliedPressure()
        {
            lock (_padlock)
            {
                ulong newMemoryUsage = GetMemoryUsage();
                if (newMemoryUsage > appliedPressure)
                {
                    GC.AddMemoryPressure(Convert.ToInt64(newMemoryUsage - appliedPressure));
                }
                else if (newMemoryUsage < appliedPressure)
                {
                    GC.RemoveMemoryPressure(Convert.ToInt64(appliedPressure - newMemoryUsage));
                }
                appliedPressure = newMemoryUsage;
            }
        }

		public ulong GetMemoryUsage()
		{
			// Total native memory usage in bytes, converted from a pointer-sized value.
			var total = RoutingInterop.RoutingGetTotalMemoryUsage(RoutingPtr).ToUInt64();
			return total;
		}

		public double GetDirections(Directions dir, RouteStop start, RouteStop end, IntersectionAppearance startApp,
		                                  IntersectionAppearance endApp)
		{
            // Uses a fresh token, so callers of this overload cannot cancel it.
            CancellationToken cancelled = new CancellationToken();
            return GetDirections(dir, start, end, startApp, endApp, cancelled);
		}

		public double GetDirections(Directions dir, RouteStop start, RouteStop end, IntersectionAppearance startApp,
		                                  IntersectionAppearance endApp, CancellationToken cancelToken)
		{
			if (cancelToken == null)
			    cancelToken = new CancellationToken();

			int count = 0;
			double distanceMeters = 0;
			// The first pass counts the appearances and sums the distance. RouteTo.distance is
			// doubled, which matches LengthBiMeters storing half the meter length; without
			// RouteTo, the straight-line distance to the predecessor is used.
			for (var ia = endApp; ia != null; ia = ia.Route) {
				if (cancelToken.IsCancellationRequested)
					throw new RouteCanceledException();

				if (ia.Route != null) {
					if (ia.RouteTo != null)
						distanceMeters += ia.RouteTo.distance*2.0;
					else
						distanceMeters += ia.Location.DistanceTo(ia.Route.Location, DistanceUnit.METERS);
				}
				++count;
			}
			// The second pass fills the array from the back, so route[0] is the start and the last
			// element is the end.
			var route = new IntersectionAppearance[count];
			for (var ia = endApp; ia != null; ia = ia.Route) {
                if (cancelToken.IsCancellationRequested)
                    throw new RouteCanceledException();
                
				// count is decremented before each store, so after the first pass it ends at 0
				// exactly when the start is placed.
				count--;
				route[count] = ia;
			}
			if (dir != null) {
				GetDirectionsEx(dir, route, start, end, cancelToken);
	        }
			return distanceMeters;
		}

		/// <summary>
		/// Tries to create wkt string of the given list of intersections to later try and visualize
		/// how routing is behaving
		/// </summary>
		public static void DumpIntersections(string fileName, IntersectionAppearance[] route, bool full)
		{
			// Writes one WKT LINESTRING for each consecutive pair of appearances, longitude before
			// latitude as WKT x y order. route needs at least one element.
			FileStream fs = new FileStream(fileName, FileMode.Create);
			StreamWriter sw = new StreamWriter(fs);
			IntersectionAppearance prev = route[0];
			for (int i = 1; i < route.Length; ++i) {
				sw.WriteLine(
					"LINESTRING(" + prev.Location.Lon + " " + prev.Location.Lat
					+ ", " + route[i].Location.Lon + " " + route[i].Location.Lat + ")");
				prev = route[i];
			}
			sw.Flush();
			fs.Close();
		}

		public uint LengthBiMeters(IList<LatLon> points)
		{
			DistanceMeter meter = new DistanceMeter();
			meter.AddPoints(points);
			// Meter length halved and truncated to uint; for example, 101 m gives 50.
			return (uint)(meter.Distance(DistanceUnit.METERS) / 2.0);
		}

		public void GetDirectionsEx(Directions dir, IntersectionAppearance[] route, RouteStop start, RouteStop end)
		{
            // Uses a fresh token, so callers of this overload cannot cancel it.
            CancellationToken cancelled = new CancellationToken();
            GetDirectionsEx(dir, route, start, end, cancelled);
		}

        public void GetDirectionsEx(Directions dir, IntersectionAppearance[] route, RouteStop start, 
            RouteStop end, CancellationToken cancelToken)
        {
			if (cancelToken == null)
				cancelToken = new CancellationToken();
			// The first waypoint uses the start stop; once a virtual start waypoint has been
			// emitted, first switches to end for the final waypoint.
			var first = start;
			// Reused for every superlink lookup; points are stored as x,y pairs, so 4096 entries
			// hold up to 2048 points.
			var pointBuf = new uint[4096];

			for (var i = 0; i < route.Length - 1; i++) {
				var start_int = route[i];

				VirtualIntersection vInter = start_int.Inter as VirtualIntersection;


				var next = route[i + 1];

				var temp_link = start_int.UnderlyingIntersectionLinkTo(next);
				if (cancelToken.IsCancellationRequested)
					throw new RouteCanceledException();

				// With no underlying link between the pair, a waypoint is added instead of a link
				// and the pair is skipped.
				if (temp_link == null) {
					dir.AddWaypoint(first, null, start_int, next);
					continue;
				}

				var link_street = temp_link.Street;
				var link_linkNo = temp_link.LinkNo;
				
				// The start waypoint is emitted only for a virtual appearance while dir.m_Current
				// is still null; if this appearance's own intersection is not virtual, the far end
				// of the link is used.
				if (start_int is VirtualIntersectionAppearance && dir.m_Current==null) {
					vInter = vInter ?? (VirtualIntersection)temp_link.Other;

					AddressEx addr = new AddressEx(vInter.GeoCodeAddress.m_gba);
					dir.AddWaypoint(first, addr,start_int, start_int);
					first = end;
				}



				// An off-street link gets a single point at next; its address comes from whichever
				// end is virtual, or is empty when neither is.
				if (temp_link.LinkId == Intersection.Link.OffStreetLinkId) {
					LatLon[] points = { next.Location };
					if (start_int.Inter is VirtualIntersection || temp_link.Other is VirtualIntersection) {
						vInter = start_int.Inter as VirtualIntersection ?? (VirtualIntersection)temp_link.Other;

						AddressEx addr = new AddressEx(vInter.GeoCodeAddress.m_gba)
						                 	{
						                 		Names = vInter.GeoCodeAddress.Names,
						                 		CatName = vInter.GeoCodeAddress.CatName,
						                 		Country = vInter.GeoCodeAddress.Country
						                 	};
						dir.AddLink(points, addr, start_int, next, temp_link);
					} else {
						var addr = new AddressEx();
						dir.AddLink(points, addr, start_int, next, temp_link);
                    }

				} else if (!start_int.isRealIntersection() || !next.isRealIntersection()) {
					// One end is virtual. Geometry comes from that virtual intersection's
					// PointsToEnd, the link distance is recomputed in half-meters, and the address
					// is queried with a null point buffer.
					vInter = start_int.isRealIntersection() ? (VirtualIntersection)next.Inter : (VirtualIntersection)start_int.Inter;

					LatLon[] virtualpts =
                        vInter.PointsToEnd(
                                link_street, link_linkNo, 
                                start_int.Inter,
                                next.Inter);

					temp_link.distance = LengthBiMeters(virtualpts);

					
					var info = new GBMarshalHelper.gb_address();
					
					var points = 0;
					RouteMarshalHelper.GeoBaseQueryLinkInfo(link_street, link_linkNo, ref info, null, ref points);
					AddressEx addr = GBMarshalHelper.gb_addressToAddressEx(info);
					dir.AddLink(virtualpts, addr, start_int, next, temp_link);
				} else {
					// The link is a superlink - find its underlying nodelinks to get the linestring
					LatLon[] points = new LatLon[] { };

					GBMarshalHelper.gb_address info;
					// Both ends are real, so the underlying geometry and address come from
					// FindUnderlyingLink using the shared buffer.
					FindUnderlyingLink(link_street, link_linkNo, pointBuf, out points, out info);
					
					AddressEx addr = GBMarshalHelper.gb_addressToAddressEx(info);
					dir.AddLink(points, addr, start_int, next, temp_link);
				}

			}
			var last = route[route.Length - 1];
			// The final waypoint gets an address only when the last appearance is virtual; route
			// must not be empty.
			AddressEx endAddr = last is VirtualIntersectionAppearance ? new AddressEx(((VirtualIntersection)last.Inter).GeoCodeAddress.m_gba) : null;
			dir.AddWaypoint(first, endAddr, last, last);
		}
        public unsafe void InitNetworkForDirections(RouteStopFull[] fullStops, LatLon[] points, CancellationToken cancelToken)
        {
            // Clears the managed per-network state and sets progress to the init-network share
            // before the native build.
            ResetNetwork();

            var unmanagedStops = RouteStopFullToUnmanaged(fullStops);

            RoutingNetwork.Clear();
            // fixed pins the array so native code gets a stable pointer; native code can change
            // the structs, which are then copied back.
            fixed (RouteStopFullUnmanaged* unmanagedStopsPinned = unmanagedStops) {
                RoutingInterop.RoutingInitNetworkForDirections(routingPtr,
                     unmanagedStopsPinned,
                    fullStops.Length,
                    Strategy.UnmanagedStrategy,
                    ArrayUtils.ConvertAll(points, pt => pt.AsInt64),
                    points.Length,
                    cancelToken.Handle);
            }
            // CopyBackUnmanagedStops loops over FullStops, so FullStops must be set and must be no
            // longer than fullStops.
            CopyBackUnmanagedStops(unmanagedStops);
			GC.KeepAlive(cancelToken);
        }


	    /// <summary>
	    /// Holds state across BuildDirLinksFromPoints calls; ClearNativeNetwork clears its stored
	    /// addresses and Dispose disposes it.
	    /// </summary>
	    readonly DirectionsForPoints _directionsForPoints;

		public void BuildDirLinksFromPoints(Directions directions, bool lookupViolations, RouteStopFull[] stops, CancellationToken cancelToken)
		{
	
			// GetDirectionsEx is passed in as the routine that turns the built appearances into
			// directions.
			_directionsForPoints.BuildIntersectionAppearances(this, directions, lookupViolations, stops, cancelToken, GetDirectionsEx);
			
		}


		#region Super's
		
		private bool FindUnderlyingLink(FeatureInfo link_street,
		                                UInt16 link_linkNo, uint[] points, out LatLon[] p, out GBMarshalHelper.gb_address addr)
		{
			addr = new GBMarshalHelper.gb_address();
			var length = 0;
			// Native code writes interleaved x,y values into points and the point count into
			// length.
			var gotUnderlyingLink = RouteMarshalHelper.GeoBaseQueryLinkInfo(link_street, link_linkNo, ref addr, points, ref length);

			// p is sized from length even on failure, and in that case it holds only default
			// values.
			p = new LatLon[length];
			if (!gotUnderlyingLink)
				return false;
			
			var i2 = 0;
			for (int i = 0; i < length * 2; i += 2) {
				// Pairs are read two at a time; for example, length 2 reads points[0] to points[3]
				// into p[0] and p[1].
				p[i2++] = LatLon.FromXY(points[i], points[i + 1]);
			}
			return true;
		}

		/// <summary>
		/// True only when both intersections are virtual and the underlying geometry runs from one
		/// to the other, in either direction.
		/// </summary>
		bool VirtualsAtLinkEnds(Intersection inter1, Intersection inter2, FeatureInfo link_street, UInt16 link_linkNo)
		{
			//If both intersections are virtuals, then it's possible we're skipping the underlying link
			if (!(inter1 is VirtualIntersection) || !(inter2 is VirtualIntersection))
				return false;
			var points = new uint[4096];
			LatLon[] pts = new LatLon[] { };

			GBMarshalHelper.gb_address addr;
			var success = FindUnderlyingLink(link_street, link_linkNo, points, out pts, out addr);

			if (!success)
				return false;
			//If the first point of the underlying link is at the start of the link, and the last point of the link
			//is at the end of the link, then this is one of those weird virtual - super - virtual cases.
			if ((pts[0].Equals(inter1.Location) && pts[pts.Length - 1].Equals(inter2.Location))
				|| (pts[pts.Length - 1].Equals(inter1.Location) && pts[0].Equals(inter2.Location)))
				return true;
			
			return false;
		}

		#endregion

        public void StitchMultiCountrySuperlinksTogether()
        {
            // A fresh token means the caller cannot cancel this native pass.
            var cancelled = new CancellationToken();
            RoutingInterop.RoutingStitchMultiCountrySuperLinks(routingPtr,cancelled.Handle);
        }

        public void CalculateMatrix(RouteStopFull[] stops, RouteStopFull aStop, int stopNum, RoutingStrategy strat, bool calcTimeDist, int maxStops, LinkCost maxCost, bool obeyConstraints, LatLon[] locationsToCalculate, CancellationToken cancelToken)
		{
			// The stop structs are copied into an array for the native call; only aStop's struct
			// is written back afterwards.
			var ptrs = new RouteStopFullUnmanaged[stops.Length];
			
			for (var i = 0; i < stops.Length; i++) {
				ptrs[i] = stops[i].UnmanagedStop;
			}
			var indexesToCalculate = GetIndexesToCalculate(stops, locationsToCalculate);
			// Native code receives a zero length when there is no index filter.
			var length = indexesToCalculate == null ? 0 : indexesToCalculate.Length;
			var res = aStop.UnmanagedStop;
			RoutingInterop.RoutingCalculateMatrix(RoutingPtr, ptrs, ptrs.Length, ref res, stopNum, strat.UnmanagedStrategy,
			                                  calcTimeDist, maxStops, maxCost, obeyConstraints, indexesToCalculate, length, cancelToken.Handle);
			GC.KeepAlive(cancelToken);
			// The updated struct is stored on aStop before res is handed to RoutingFreeStopCosts.
			aStop.UnmanagedStop = res;

			RoutingInterop.RoutingFreeStopCosts(ref res, calcTimeDist);
			
			// A negative cost on the diagonal means the calculation was canceled.
			if (stops[stopNum].costs[stopNum] < 0) {
				throw new RouteCanceledException();
			}
		}	
		
		/// <summary>
		/// Returns the indexes of stops whose location is in the set, in stop order; for example,
		/// stops at A, B, C with locations {C, A} give [0, 2]. A null input gives null.
		/// </summary>
		static int[] GetIndexesToCalculate(RouteStopFull[] stops, LatLon[] locationsToCalculate) {
			if (locationsToCalculate == null) return null;

			var indexGlobal = new Set<LatLon>(locationsToCalculate);
			var indexesToCalculate = new System.Collections.Generic.List<int>();

			for (int i=0; i<stops.Length; ++i) {
				if (indexGlobal.Contains(stops[i].theStop.Location)) {
					indexesToCalculate.Add(i);
				}
			}

			return indexesToCalculate.ToArray();
		}


		public Intersection GetIntersection(LatLon point)
		{
			var inter = RoutingNetwork.GetExistingIntersection(point);
			if (inter != null) {
                return inter;
            }

			// Unlike QueryIntersection, this creates the native intersection if none exists; zero
			// is returned only when even that fails.
			var interPtr = RoutingInterop.RoutingGetOrCreateIntersectionAtPoint(RoutingPtr, point);
            if (interPtr == IntPtr.Zero) {
                return null;
            }
			inter = GetIntersection(interPtr);
		    return inter;
		}

		/// <summary>
		/// Get the links of the given intersection, used when restricting U-turns in a build of directions.
		/// </summary>
		public unsafe IntPtr GetIntersectionLinks(IntPtr ptr)
		{
			var unmanaged = new IntersectionUnmanaged();
			RoutingInterop.RoutingGetIntersection(RoutingPtr, ptr, ref unmanaged);
            // Returns a raw pointer into native memory taken from the copied intersection struct.
            return new IntPtr(unmanaged.links);
		}

		public IntersectionAppearance GetIntersectionAppearance(IntPtr ptr)
		{
			var unmanaged = new IntersectionAppearanceUnmanaged();
			RoutingInterop.RoutingGetIntersectionAppearance(RoutingPtr, ptr, ref unmanaged);
			// The managed appearance is built from a copy of the native struct.
			var managed = IntersectionAppearance.ConstructFromUnmanaged(this, unmanaged);
			return managed;
		}

        public unsafe Intersection GetIntersection(IntPtr ptr)
        {
        	var unmanaged = new IntersectionUnmanaged();
            RoutingInterop.RoutingGetIntersection(RoutingPtr, ptr, ref unmanaged);
			// AddIntersection registers the managed object in RoutingNetwork, so later lookups by
			// location find it.
			var managed = RoutingNetwork.AddIntersection(this, unmanaged);
			return managed;
        }

        [Obsolete("Unused, should remove")]
        public void BuildStopNodes(RouteStopFull[] fullStops)
        {
            // Sets progress to span the full bar before building the stop nodes.
            ProgressOffset =0;
            SegmentWeight = RouteWeight;
            var unmanagedStops = new RouteStopFullUnmanaged[fullStops.Length];
            for (int i = 0; i < fullStops.Length; i++) {
                unmanagedStops[i] = fullStops[i].UnmanagedStop;
            }
            RoutingInterop.RoutingBuildStopNodes(RoutingPtr, unmanagedStops, unmanagedStops.Length);
        }

        /// <param name="quick">only makes a routing network around the 
        /// route points in question, rather than the entire extent of the data.</param>
		public unsafe void InitNetwork(RouteStopFull[] fullStops, bool quick, RouteTypes routeType, CancellationToken cancelToken)
		{
            // Resets the managed state, adds an estimated 1000000 bytes of pressure, clears the
            // managed cache, builds the native network from pinned stop structs, copies them back
            // and then corrects the pressure.
            cancelToken = cancelToken ?? new CancellationToken();
			
			ResetNetwork();
			ApplyPressure(1000000);
			RouteStopFullUnmanaged[] unmanagedStops = RouteStopFullToUnmanaged(fullStops);
			

			RoutingNetwork.Clear();
			fixed (RouteStopFullUnmanaged* unmanagedStopsPinned = unmanagedStops) {
				RoutingInterop.RoutingInitNetwork(RoutingPtr,
				                                  unmanagedStopsPinned,
				                                  fullStops.Length,
				                                  Strategy.UnmanagedStrategy,
				                                  quick,
				                                  routeType,
                                                  cancelToken.Handle
				                                  );
			}
			CopyBackUnmanagedStops(unmanagedStops);
			GC.KeepAlive(cancelToken);
			CorrectAppliedPressure();
		}

	    /// <summary>
	    /// Adds street links to the existing network without resetting or clearing it, and without
	    /// copying the stops back.
	    /// </summary>
	    public unsafe void AddStreetLinksAroundLocations(RouteTypes routeType, RouteStopFull[] fullStops, bool quick, CancellationToken cancelToken)
        {
            cancelToken = cancelToken ?? new CancellationToken();
            ApplyPressure(1000000);
            var unmanagedStops = RouteStopFullToUnmanaged(fullStops);
            fixed (RouteStopFullUnmanaged* unmanagedStopsPinned = unmanagedStops) {
                RoutingInterop.RoutingAddStreetLinksAroundLocations(RoutingPtr,
                    routeType,
                    unmanagedStopsPinned,
                    fullStops.Length,
                    quick,
                    cancelToken.Handle
                );
            }
            GC.KeepAlive(cancelToken);
            CorrectAppliedPressure();
        }

        private RouteStopFullUnmanaged[] RouteStopFullToUnmanaged(RouteStopFull[] stops)
        {
            var unmanagedStops = new RouteStopFullUnmanaged[stops.Length];

            for (var i = 0; i < stops.Length; i++) {
                unmanagedStops[i] = stops[i].UnmanagedStop;
            }
            return unmanagedStops;
        }
		
		/// <summary>
		/// Clears the intersection-description cache and the remembered U-turns. Progress is set to
		/// offset 0 and weight 40, so native progress of 0..1 reports as 0..40.
		/// </summary>
		private void ResetNetwork()
		{
			if (InterDescs != null)
				InterDescs.Clear();
			RememberedIllegalUTurns = new List<ConstraintInfo>();
			ProgressOffset = 0;
			SegmentWeight = NativeRouting.RouteInitNetworkWeight;
            BeenCulled = false;
		}

		private void CopyBackUnmanagedStops(RouteStopFullUnmanaged[] unmanagedStops)
		{         
          for (int i = 0; i < FullStops.Length; i++) {
              // A null entry gets a placeholder RouteStopFull so that it can receive its struct.
              if (FullStops[i] == null) {
                  FullStops[i] = new RouteStopFull(new RouteStop());
              }
              FullStops[i].UnmanagedStop = unmanagedStops[i];
          }
		}

		/// <summary>
		/// Called to replay a given journal of route stops.
		/// </summary>
		public void ReplayJournal(CancellationToken cancelToken)
		{
		    cancelToken = cancelToken ?? new CancellationToken();

			RoutingNetwork.Clear();
			int count;
			// The native replay reports the number of stops, and FullStops is reallocated to that
			// many null entries.
			RoutingInterop.RoutingReplayJournal(RoutingPtr, Strategy.UnmanagedStrategy, out count, cancelToken.Handle);
		    GC.KeepAlive(cancelToken);

			FullStops = new RouteStopFull[count];
			
			var unmanagedFullStops = new RouteStopFullUnmanaged[FullStops.Length];
	        // Pinned so native code can write the stop structs into the array; the handle is freed
	        // in finally even if the call throws.
	        var stopsHandle = GCHandle.Alloc(unmanagedFullStops, GCHandleType.Pinned);
            try
            {
                RoutingInterop.RoutingGetFullStops(RoutingPtr, stopsHandle.AddrOfPinnedObject());
            }
            finally
            {
                stopsHandle.Free();
            }
		  
			// The null entries become placeholder stops filled from the native structs.
			this.CopyBackUnmanagedStops(unmanagedFullStops);
			CorrectAppliedPressure();
		}
		public void ResumeJournal()
		{
			// Forwards straight to the native object.
			RoutingInterop.RoutingResumeJournal(RoutingPtr);
		}

		public void EndJournal()
		{
            // Every FullStops entry must be non-null; its current struct is sent to native code to
            // close the journal.
            var unmanagedStops = new RouteStopFullUnmanaged[FullStops.Length];
            for (var i = 0; i < FullStops.Length; i++) {
                unmanagedStops[i] = FullStops[i].UnmanagedStop;
            }
            var stopsHandle = GCHandle.Alloc(unmanagedStops, GCHandleType.Pinned);
            try
            {
                RoutingInterop.RoutingEndJournal(RoutingPtr, stopsHandle.AddrOfPinnedObject(), unmanagedStops.Length);
            }
            finally
            {
                stopsHandle.Free();
            }
		}

		/// <summary>
		/// Does nothing with either argument.
		/// </summary>
		public void DumpNetwork(string p, bool p_2)
		{
		}

		public void ClearNetwork()
		{
			// Removes the managed intersections and clears the native network.
			RoutingNetwork.Clear();
			RoutingInterop.RoutingClearNetwork(RoutingPtr);
		}
		

		public void ClearNativeNetwork()
		{
		    // Managed intersections are kept but marked as having invalid native pointers before
		    // the native network is cleared.
		    RoutingNetwork.MarkInvalidPtrs();
		    RoutingInterop.RoutingClearNetwork(RoutingPtr);
		    _directionsForPoints.ClearStoredGbas();
		}

		public VehicleSpec VehicleSpec
		{
			get
			{
				VehicleSpec spec;
				RoutingInterop.RoutingGetVehicleSpec(RoutingPtr, out spec);
				return spec;
			}
			set
			{
				//These tempoary measures are to help repair the wrong stuff being stored in the spec.
				if (value.VehicleType == 0)
					value.VehicleType = VehicleType.Auto;
				// A VehicleType of 0 has already been replaced with Auto when the spec reaches the
				// native object.
				RoutingInterop.RoutingSetVehicleSpec(RoutingPtr, value);
			}
			
		}

		/// <summary>
		/// Forwards the reset type to native code; unlike the private ResetNetwork(), it does not
		/// touch the managed state.
		/// </summary>
		public void ResetNetwork(RouteResetType type)
		{
			RoutingInterop.RoutingResetNetwork(RoutingPtr, type);
		}

		public void GrabVirtuals()
		{
			// When the native and managed virtual counts differ, it fetches numVirtuals minus the
			// known count, registers each through QueryIntersection and initializes its links; if
			// native has fewer virtuals, nothing is fetched.
			int numVirtuals = RoutingInterop.RoutingGetNumVirtuals(RoutingPtr);
			if (numVirtuals != RoutingNetwork.GetVirtualIntersections().Count) {
				for (int known = RoutingNetwork.GetVirtualIntersections().Count, num = 0; num < numVirtuals - known; num++) {
					IntPtr ptr = IntPtr.Zero;
					RoutingInterop.RoutingGetVirtual(RoutingPtr, num, ref ptr);
					Intersection creation = QueryIntersection(ptr);
					creation.InitLinks();
				}
			}
		}

		/// <summary>
		/// Set to true by CullRoute; set back to false by ResetNetwork and at the start of
		/// CalculateRoute.
		/// </summary>
		bool beenCulled;

		public bool BeenCulled
		{
			get { return beenCulled; }
			set { beenCulled = value; }
		}

		Network routingNetwork;

        public Network RoutingNetwork
        {
            get { return routingNetwork; }
            set { routingNetwork = value; }
        }

        public void CullRoute(IntersectionAppearance startIntersectionAppearance,
		    IntersectionAppearance finalIntersectionAppearance, 
		    CancellationToken cancelled)
        {
			// Passes the appearances' ptr fields by reference so the native cull can update them
			// in place; KeepAlive holds the token until the call returns.
			CullRoute(ref startIntersectionAppearance.ptr, ref finalIntersectionAppearance.ptr, cancelled.Handle);
		    GC.KeepAlive(cancelled);
        }
        
        public void CullRoute(ref IntPtr startPtr, ref IntPtr endPtr, IntPtr cancelled)
        {
            // Marks the managed pointers invalid before the native network is culled, as
            // ClearNativeNetwork does before clearing.
            RoutingNetwork.MarkInvalidPtrs();
            RoutingInterop.RoutingCullRoute(RoutingPtr, ref startPtr,
                ref endPtr, cancelled);
            BeenCulled = true;
        }


        public unsafe RouteCalcInfo GetCalcInfo()
        {
            var t = new RouteCalcInfo();
            // Native code writes into the local struct through its address; a local needs no
            // pinning.
            RoutingInterop.RoutingGetCalcInfo(RoutingPtr, new IntPtr(&t));
            return t;
        }

		public void RoutingGetIntersectionInfo(LatLon latLon, ref GBMarshalHelper.gb_address gba, 
                                               ref GBMarshalHelper.geocode_extra_info gei)
        {
            // Forwards straight to native code, which fills gba and gei for the location.
            RoutingInterop.RoutingGetIntersectionInfo(RoutingPtr, latLon, ref gba, ref gei);
        }

	  /// <summary>
	  /// Signature of the native RouteProgress callback: complete is progress from 0 to 1, and
	  /// doing points to a native ANSI string.
	  /// </summary>
	  [DeclareNativeType("RouteProgress")]
		public delegate void ProgressDelegate(double complete, IntPtr doing);
	}
}
