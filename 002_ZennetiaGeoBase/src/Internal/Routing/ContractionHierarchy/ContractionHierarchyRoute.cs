/*
 * Routes between stops through a remote contraction-hierarchy (CH) service when
 * UseContractionHierarchies is set, and through the base class's native Dijkstra routing otherwise
 * or on fallback. The route keeps one unmanaged router behavior installed on the native routing
 * object. Operations that must use Dijkstra install a temporary Dijkstra behavior and restore the
 * stored one in a finally block. With CH on, native code calls back into GetPath through the
 * stored delegate; GetPath builds a LocalRoute for the segment, gets CH or detour directions, and
 * copies points, link ids and functional classes into unmanaged buffers tracked in chPtrList.
 * Those buffers and the detour cache are released when calculation finishes or the route is
 * disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Zennetia.GeoBase.Concurrency;
using Zennetia.GeoBase.Diagnostics;
using Zennetia.GeoBase.Exceptions;
using Zennetia.GeoBase.InternalAPI.Routing;
using Zennetia.GeoBase.Navigation;
using Zennetia.GeoBase.Routing;
using Zennetia.GeoBase.Util;

namespace Zennetia.GeoBase.Internal.Routing.ContractionHierarchy
{
	[JSONSerializable]
	unsafe internal class ContractionHierarchyRoute : LocalRoute
	{
		/// <summary>
		/// Callback shape for native code. The returned pointer holds points ending in a zero slot,
		/// and length excludes that slot. linkLength is the link count minus one, so it is -1 when
		/// there are no links or the call failed.
		/// </summary>
		[DeclareNativeType("RouteContractionHierarchyRouteFunc")]
		internal delegate IntPtr ContractionHierarchyRouteDelegate(LatLon start, LatLon end, bool useCh, double seconds, IntPtr constraints, out int length,
																   out RunResult result, out IntPtr outLinkIds, out IntPtr outFunctionClasses,
																   out int linkLength, IntPtr cancelHandle);

		/// <summary>
		/// Key looked up in ContractionHierarchiesClientProperties by TryGetCustomerId.
		/// </summary>
		private const string CustomerId = "CustomerId";

		/// <summary>
		/// Pair with value equality, so start/end locations can key chDetours. Both components are
		/// compared with Equals.
		/// </summary>
		private class ComparablePair<T1, T2> : Pair<T1, T2>
		{
			public ComparablePair(T1 a, T2 b) : base(a, b) { }

			public static bool operator ==(ComparablePair<T1, T2> c1, ComparablePair<T1, T2> c2)
			{
				return c1.first.Equals(c2.first) && c1.second.Equals(c2.second);
			}

			public static bool operator !=(ComparablePair<T1, T2> c1, ComparablePair<T1, T2> c2)
			{
				return !(c1 == c2);
			}

			public override bool Equals(object c2)
			{
				// The type check makes Equals return false for null or other types before the ==
				// operator dereferences anything.
				return c2 is ComparablePair<T1, T2> && this == (c2 as ComparablePair<T1, T2>);
			}

			public override int GetHashCode()
			{
				// Example: component hashes 1 and 2 give (13*7 + 1)*7 + 2 = 646.
				int hash = 13;
				hash = hash * 7 + first.GetHashCode();
				hash = hash * 7 + second.GetHashCode();
				return hash;
			}
		}

		private static readonly ILogger Logger = Log.WithCategory("ContractionHierarchyRoute");
		private bool disposed;
		/// <summary>
		/// Unmanaged buffers handed to native code by GetPath. They must stay allocated until
		/// FreeChRoutes runs from FinishCalculating or Dispose.
		/// </summary>
		private List<IntPtr> chPtrList = new List<IntPtr>();
		/// <summary>
		/// Start/end pairs already sent to GetDetourDirections since the last clear, mapped to the
		/// route time at which each was requested.
		/// </summary>
		private Dictionary<ComparablePair<LatLon, LatLon>, DateTime> chDetours = new Dictionary<ComparablePair<LatLon, LatLon>, DateTime>();
		/// <summary>
		/// Kept in a field so the same delegate instance is passed to every CH behavior and stays
		/// reachable for as long as this route lives.
		/// </summary>
		private ContractionHierarchyRouteDelegate chDelegate;
		/// <summary>
		/// Behavior currently wanted on the native router. Every temporary Dijkstra swap in this
		/// class restores it afterwards.
		/// </summary>
		private AbstractRouterBehavior behavior;

		public ContractionHierarchyRoute()
		{
			// Both constructors start with a Dijkstra behavior. A CH behavior is only created once
			// the UseContractionHierarchies setter sees a changed value.
			chDelegate = GetPath;
			behavior = new RouterBehaviorDijkstra();
			RoutingInterop.RoutingSetBehavior(this.routing.RoutingPtr, this.behavior.UnmanagedBehavior);
		}

		public ContractionHierarchyRoute(RouteStop start, RouteStop end)
				: base(start, end)
		{
			this.chDelegate = GetPath;
			this.behavior = new RouterBehaviorDijkstra();
			RoutingInterop.RoutingSetBehavior(this.routing.RoutingPtr, this.behavior.UnmanagedBehavior);
		}

		public override bool UseContractionHierarchies
		{
			set
			{
				// An unchanged value returns early, so the behavior is not rebuilt and no
				// recalculation is forced.
				if (this._useContractionHierarchies == value)
				{
					return;
				}
				this.ForceRecalculate();
				this._useContractionHierarchies = value;
				if (value)
				{
					// A new CH behavior is built around the same callback delegate, then receives
					// the current fallback and detour flags.
					this.behavior = new RouterBehaviorContractionHierarchy(chDelegate);
					UpdateDetourAndFallback();
				}
				else
				{
					behavior = new RouterBehaviorDijkstra();
				}

				// The chosen behavior only takes effect once it is installed on the native routing
				// object.
				RoutingInterop.RoutingSetBehavior(this.routing.RoutingPtr, this.behavior.UnmanagedBehavior);
			}
		}

		internal override bool ContractionHierarchyAllowFallback
		{
			set
			{
				if (this._contractionHierarchyAllowFallback == value)
				{
					return;
				}
				this._contractionHierarchyAllowFallback = value;
				// The flags are pushed to the unmanaged behavior only while CH is active. Turning
				// CH on later copies them through UpdateDetourAndFallback.
				if (this.UseContractionHierarchies)
				{
					this.UpdateDetourAndFallback();
				}
				this.ForceRecalculate();
			}
		}

		internal override bool ContractionHierarchyAllowDetour
		{
			set
			{
				if (this._contractionHierarchyAllowDetour == value)
				{
					return;
				}
				this._contractionHierarchyAllowDetour = value;
				if (this.UseContractionHierarchies)
				{
					this.UpdateDetourAndFallback();
				}
				this.ForceRecalculate();
			}
		}

		private void UpdateDetourAndFallback()
		{
			// Copies both flag fields onto whatever behavior is currently stored.
			RoutingInterop.BehaviorSetProperties(behavior.UnmanagedBehavior, this._contractionHierarchyAllowFallback, this._contractionHierarchyAllowDetour);
		}

		/// <summary>
		/// Highlights are always computed with Dijkstra. The finally block reinstalls the stored
		/// behavior even when the base call throws.
		/// </summary>
		public override Directions GetRouteHighlight(CancellationToken cancelToken)
		{
			try
			{
				using (RouterBehaviorDijkstra d = new RouterBehaviorDijkstra())
				{
					RoutingInterop.RoutingSetBehavior(this.routing.RoutingPtr, d.UnmanagedBehavior);
					return base.GetRouteHighlight(cancelToken);
				}
			}
			catch (Exception)
			{
				throw;
			}
			finally
			{
				RoutingInterop.RoutingSetBehavior(this.routing.RoutingPtr, this.behavior.UnmanagedBehavior);
			}
		}

		internal override void LoadNetwork(bool quick, bool removeDupes, RouteTypes routeType, CancellationToken cancelToken)
		{
			// A null token is replaced with a fresh one. Both route types then reach
			// base.LoadNetwork with the same arguments.
			cancelToken = cancelToken ?? new CancellationToken();
			if (routeType == RouteTypes.PointToPoint)
			{
				base.LoadNetwork(quick, removeDupes, routeType, cancelToken);
				return;
			}
			base.LoadNetwork(quick, removeDupes, routeType, cancelToken);
		   
		}
		
		~ContractionHierarchyRoute()
		{
			// The finalizer passes false, so only the unmanaged CH buffers are freed; the behavior
			// is disposed only on an explicit Dispose.
			this.Dispose(false);
		}

		protected override void Dispose(bool disposing)
		{
			// The disposed flag makes repeated calls do nothing, so buffers are never freed twice.
			if (!disposed)
			{
				if (disposing)
				{
					this.behavior.Dispose();
				}
				this.FreeChRoutes();
				disposed = true;
				base.Dispose(disposing);
			}
		}

		/// <summary>
		/// Gets the CH directions.
		/// </summary>
		/// <param name="aRoute">A route.</param>
		/// <param name="result">The result.</param>
		/// <returns>CHRouteResult.</returns>
		internal ContractionHierarchyDirections GetCHDirections(LocalRoute aRoute, out RunResult result, ICancellationStatus cancellationToken)
		{
			// Each CH request starts with an empty detour cache.
			this.chDetours.Clear();
			// With CH off, the server is not contacted and callers get empty directions with
			// NoRoutesFound.
			if (!this.UseContractionHierarchies)
			{
				result = RunResult.NoRoutesFound;
				return ContractionHierarchyDirections.Empty();
			}

			// The server host, port, timeout, client properties and cancellation token all go to
			// the directions constructor.
			var directionsAndLinks = new ContractionHierarchyDirections(aRoute, ContractionHierarchyServerHostName, ContractionHierarchyServerPort, ContractionHierarchiesTimeout, ContractionHierarchiesClientProperties, cancellationToken);

			// An empty point list is reported as NoRoutesPossible, which is distinct from the
			// NoRoutesFound used for errors.
			if (directionsAndLinks.Directions.Points.Length == 0)
			{
				result = RunResult.NoRoutesPossible;
			}
			else
			{
				result = RunResult.FoundRoute;
			}
			return directionsAndLinks;
		}

		/// <summary>
		/// Gets the detour directions.
		/// </summary>
		/// <param name="aRoute">A route.</param>
		/// <param name="result">The result.</param>
		/// <returns>Directions.</returns>
		private Directions GetDetourDirections(LocalRoute aRoute, IntPtr voidConstraints, out RunResult result)
		{
			// The cache key is the segment's start and end location only, so the same pair with
			// different constraints counts as seen.
			var constraintPair = new ComparablePair<LatLon, LatLon>(aRoute.Start.Location, aRoute.End.Location);
			DateTime temp;
			if (this.chDetours.TryGetValue(constraintPair, out temp))
			{
				//We know there is no route, don't calculate again
				result = RunResult.NoRoutesFound;
				return new Directions();
			}
			else
			{
				// The pair is recorded before routing, so a second request for it returns
				// NoRoutesFound whatever the first outcome was.
				this.chDetours.Add(constraintPair, aRoute.CurrentTime);
			}
			Directions detourDirections;
			// Each constraint violation reported by native code becomes a constraint on aRoute
			// before it is recalculated.
			List<ConstraintLinks> violations = NativeRouting.MarshalConstraints(voidConstraints);

			foreach (ConstraintLinks violation in violations)
			{
				aRoute.AddConstraint(
					violation.fromLinkId,
					new List<ulong>(violation.links),
					violation.startLocation,
					violation.endLocation,
					violation.endLocation
					);
			}
			// Forces the route to be recomputed with the newly added constraints.
			aRoute.ForceRecalculate();
			try
			{
				string culture = System.Threading.Thread.CurrentThread.CurrentCulture.Name;
				detourDirections = aRoute.GetDirections(culture);
			}
			catch (RouteNotFoundException e)
			{
				Logger.LogException(e, "No detour found");
				result = RunResult.NoRoutesFound;
				return new Directions();
			}
			// A route through a prohibited link is still returned, but flagged ReachedMaxCost.
			if (detourDirections.FinalAppearance.Cost.ProhibitedLink == true)
			{
				result = RunResult.ReachedMaxCost;
				return detourDirections;
			}
			if (detourDirections.Violations.Length != 0)
			{
				bool noEvilViolation = true;
				// Threshold in centiseconds: the U-turn penalty if U-turns are allowed either way,
				// raised to the crossing penalty when crossing is not forbidden and that penalty
				// is larger. With neither, it stays 0 and any positive penalty fails.
				uint uTurnPenalty = 0;

				if (this.Strategy.AllowUTurn(true) || this.Strategy.AllowUTurn(false))
				{
					uTurnPenalty = this.Strategy.InternalUTurnPenaltyCentiseconds;
				}

				if (Strategy.RoadCrossingBehavior != RoadCrossingBehavior.Forbidden && this.Strategy.InternalCrossingTurnPenaltyCentiseconds > uTurnPenalty)
				{
					uTurnPenalty = this.Strategy.InternalCrossingTurnPenaltyCentiseconds;
				}
				foreach (var violation in detourDirections.Violations)
				{
					// Multiplying centiseconds by 10 gives milliseconds. Example: threshold 3000
					// cs is 30000 ms, so a 45 s violation penalty fails, as does any zero-speed
					// violation.
					if (violation.milesPerHour == 0 || violation.TimePenalty.TotalMilliseconds > uTurnPenalty * 10.0)
					{
						noEvilViolation = false;
						break;
					}
				}
				if (!noEvilViolation)
				{
					result = RunResult.ReachedMaxCost;
					return detourDirections;
				}
			}
			result = RunResult.FoundRoute;
			return detourDirections;
		}

		/// <summary>
		/// Generates a local route to directions. It assumes the full stops are correct, along with VehicleSpec, Strategy and suchlike.
		/// </summary>
		/// <param name="start">The start.</param>
		/// <param name="end">The end.</param>
		/// <param name="legDurationSoFar">The leg duration so far.</param>
		/// <returns></returns>
		internal LocalRoute GenerateLocalRouteForPS(LatLon start, LatLon end, double legDurationSoFar)
		{
			// The segment route shares this route's access keys, strategy and vehicle spec.
			LocalRoute localRoute = new LocalRoute(new RouteStop(start), new RouteStop(end))
									{
										CustomRoutingAccessKeys = this.CustomRoutingAccessKeys
									};
			localRoute.Strategy = Strategy;
			localRoute.VehicleSpec = VehicleSpec;
			// Example: CurrentTime 08:00 and legDurationSoFar 900 gives a segment time of 08:15.
			localRoute.CurrentTime = CurrentTime.AddSeconds(legDurationSoFar);
			this.CopyAccessPathsToMatchingStops(localRoute);
			return localRoute;
		}

		/// <summary>
		/// Generates a CH route.
		/// </summary>
		/// <param name="start">The start.</param>
		/// <param name="end">The end.</param>
		/// <param name="useCh">if set to <c>true</c> [use CH].</param>
		/// <param name="seconds">The leg duration so far.</param>
		/// <param name="voidConstraints">The constraints.</param>
		/// <param name="length">The length.</param>
		/// <param name="result">The result.</param>
		/// <returns></returns>
		private IntPtr GetPath(LatLon start,
				LatLon end,
				bool useCh,
				double seconds,
				IntPtr voidConstraints,
				out int length,
				out RunResult result,
				out IntPtr outLinkIds,
				out IntPtr outFunctionClasses,
				out int linkLength,
				IntPtr cancelHandle)
		{
			// Wraps the native cancel handle so managed calls can observe cancellation.
			ICancellationStatus cancelToken = new NativeCancellationToken(cancelHandle);
			// These outputs are set before the try block, so the catch block only has to set the
			// remaining ones.
			length = 0;
			result = RunResult.NoRoutesFound;
			try
			{
				long[] points;
				long[] linkIds = new long[0];
				int[] functionClasses = new int[0];

				// The segment route is disposed once its points, links and classes are extracted.
				using (LocalRoute aRoute = GenerateLocalRouteForPS(start,end, seconds))
				{
					Directions directions;
					if (useCh)
					{
						directions = GetCHDirections(aRoute, out result, cancelToken).Directions;
						// One slot more than the point count leaves room for the zero terminator.
						points = new long[directions.Points.Length + 1];
						if (directions.LinkIds != null)
						{
							// Link ids are reinterpreted from ulong to long for the native side.
							linkIds = ArrayUtils.ConvertAll<ulong, long>(directions.LinkIds, a => (long)a);
						}
						if (directions.FunctionalClasses != null)
						{
							functionClasses = ArrayUtils.ConvertAll<string, int>(directions.FunctionalClasses,
																				 a => ConvertFunctionClassToInt(a));
						}
						for (int i = 0; i < directions.Points.Length; i++)
						{
							points[i] = (long)directions.Points[i].AsInt64;
						}
					}
					else
					{
						directions = GetDetourDirections(aRoute, voidConstraints, out result);
						var directionLinks = directions.GetDirectionLinks();

						// L links give L+2 slots: L first points, the last point of the final
						// link, then the terminator. Zero links give a single terminator slot.
						// Example: 3 links give 5 slots.
						points = new long[(directionLinks.Length != 0) ? directionLinks.Length + 2 : 1];
						// With a one-slot array the bound is -1, so the loop is skipped.
						for (int i = 0; i < points.Length - 2; i++)
						{
							points[i] = (long)directionLinks[i].FirstPoint.AsInt64;
						}
						//if there was at least 1 point, use last point of last link, else 0 will do
						if (points.Length > 2)
						{
							// With 3 links, slot 3 takes the last point of link 2.
							points[points.Length - 2] = (long)directionLinks[points.Length - 3].LastPoint.AsInt64;
						}
					}
				}//using
				// Zero marks the end of the point list for the native reader.
				points[points.Length - 1] = 0;

				length = points.Length - 1;

				// Size is element size times count, including the terminator. The buffer is listed
				// in chPtrList so it is freed later rather than here.
				IntPtr outPoints = Marshal.AllocHGlobal(Marshal.SizeOf(points[0]) * points.Length);
				Marshal.Copy(points, 0, outPoints, points.Length);
				chPtrList.Add(outPoints);

				// An empty array has no first element to size from, so IntPtr.Zero is returned
				// instead.
				if (functionClasses.Length > 0)
				{
					IntPtr outFClasses = Marshal.AllocHGlobal(Marshal.SizeOf(functionClasses[0]) * functionClasses.Length);
					Marshal.Copy(functionClasses, 0, outFClasses, functionClasses.Length);
					chPtrList.Add(outFClasses);
					outFunctionClasses = outFClasses;
				}
				else
				{
					outFunctionClasses = IntPtr.Zero;
				}

				if (linkIds.Length > 0)
				{
					IntPtr outLinks = Marshal.AllocHGlobal(Marshal.SizeOf(linkIds[0]) * linkIds.Length);
					Marshal.Copy(linkIds, 0, outLinks, linkIds.Length);
					chPtrList.Add(outLinks);
					outLinkIds = outLinks;
				}
				else
				{
					outLinkIds = IntPtr.Zero;
				}
				// Gives -1 when there are no link ids, matching the failure value.
				linkLength = linkIds.Length - 1;
				return outPoints;
			}
			catch (Exception e)
			{
				// Any exception becomes NoRoutesFound with a zero pointer; length keeps the 0 set
				// before the try block.
				Logger.LogException(e);
				result = RunResult.NoRoutesFound;
				outLinkIds = IntPtr.Zero;
				outFunctionClasses = IntPtr.Zero;
				linkLength = -1;
			}
			return IntPtr.Zero;
		}

		private static int ConvertFunctionClassToInt(string functionalClass)
		{
			// Known class names map to 0 through 4; anything else maps to -1.
			switch (functionalClass)
			{
				case "Super": return 0;
				case "Major": return 1;
				case "Secondary": return 2;
				case "Arterial": return 3;
				case "Surface": return 4;
				default: return -1;
			}
		}

		private void CopyAccessPathsToMatchingStops(LocalRoute aRoute)
		{
			// Start, intermediate stops and end of both routes are compared by location.
			var origStops = ArrayUtils.Concat(new[] {Start}, Stops, new[] {End});
			var newStops = ArrayUtils.Concat(new[] {aRoute.Start}, aRoute.Stops, new[] {aRoute.End});

			foreach(var origStop in origStops)
			{
				foreach (var newStop in newStops)
				{
					if(origStop.Location == newStop.Location)
					{
						// Every matching pair is copied, so when two original stops share a
						// location, the later one's approaches and departures win.
						newStop.Approaches = origStop.Approaches;
						newStop.Departures = origStop.Departures;
					}
				}
			}
		}

		private void FreeChRoutes()
		{
			// Each buffer is freed once, then the list is cleared so a later call cannot free it
			// again. The detour cache is reset at the same time.
			foreach (IntPtr chPtr in chPtrList)
				Marshal.FreeHGlobal(chPtr);
			chPtrList.Clear();
			chDetours.Clear();
		}

		protected override void FinishCalculating()
		{
			// The native side has finished with the buffers before calculation completes, so they
			// can be released here.
			FreeChRoutes();
			base.FinishCalculating();
		}

		/// <summary>
		/// Tries to get the customer id.
		/// </summary>
		/// <returns>Nullable&lt;System.Int64&gt;.</returns>
		private long? TryGetCustomerId()
		{
			long? customerId = null;
			if(this.ContractionHierarchiesClientProperties!=null &&
				this.ContractionHierarchiesClientProperties.ContainsKey(CustomerId))
			{
				// A missing key, null properties, or a value not boxed as long (for example an
				// int) all give null.
				customerId = this.ContractionHierarchiesClientProperties[CustomerId] as long?;
			}
			return customerId;
		}

		internal override void CalculateMatrixHelper(RouteStopFull stop, int stopNum, int maxStops, LinkCost maxCost, bool obeyConstraints, LatLon[] locationsToCalculate, CancellationToken cancelToken)
		{
			// Matrix rows are always computed with Dijkstra, whatever UseContractionHierarchies
			// says.
			CalculateMatrixHelperDijkstra(stop, stopNum, maxStops, maxCost, obeyConstraints, locationsToCalculate, cancelToken);
		}

		private void CalculateMatrixHelperDijkstra(RouteStopFull stop, int stopNum, int maxStops, LinkCost maxCost, bool obeyConstraints, LatLon[] locationsToCalculate, CancellationToken cancelToken)
		{
			try
			{
				using (RouterBehaviorDijkstra d = new RouterBehaviorDijkstra())
				{
					RoutingInterop.RoutingSetBehavior(this.routing.RoutingPtr, d.UnmanagedBehavior);
					base.CalculateMatrixHelper(stop, stopNum, maxStops, maxCost, obeyConstraints, locationsToCalculate, cancelToken);
				}
			}
			finally
			{
				// Restores the stored behavior even if the base calculation throws.
				RoutingInterop.RoutingSetBehavior(this.routing.RoutingPtr, this.behavior.UnmanagedBehavior);
			}
		}

		private void GetTimeAndDistanceDijkstra(DistanceUnit units, out double distance, out TimeSpan time, LinkCost maxCost, CancellationToken cancelToken)
		{
			try
			{
				using (RouterBehaviorDijkstra d = new RouterBehaviorDijkstra())
				{
					RoutingInterop.RoutingSetBehavior(this.routing.RoutingPtr, d.UnmanagedBehavior);
					base.GetTimeAndDistance(units, out distance, out time, maxCost, cancelToken);
				}
			}
			finally
			{
				RoutingInterop.RoutingSetBehavior(this.routing.RoutingPtr, this.behavior.UnmanagedBehavior);
			}
		}

		public override void GetTimeAndDistance(DistanceUnit units, out double distance, out TimeSpan time, LinkCost maxCost, CancellationToken cancelToken)
		{
			if (!this.UseContractionHierarchies)
			{
				GetTimeAndDistanceDijkstra(units, out distance, out time, maxCost, cancelToken);
			}
			else
			{
				try
				{
					// Full stops must exist before the request is built from them.
					CreateFullStops(false, true);
					Client client = new Client(ContractionHierarchyServerHostName,
											   ContractionHierarchyServerPort,
											   ContractionHierarchiesTimeout,
											   ContractionHierarchiesClientProperties);
					var sumTime = new TimeSpan();
					double sumDistance = 0;
					var maybeCustomerId = TryGetCustomerId();
					PointToPointCostsRequest request = new PointToPointCostsRequest(ArrayUtils.ConvertAll(FullStops, s => s.theStop), Strategy, VehicleSpec,
																					response =>
																					{
																						// The service must return one leg per consecutive
																						// stop pair. Example: 3 stops require 2 legs.
																						if (response.Routes[0].Legs.Count != FullStops.Length - 1)
																						{
																							throw new InternalRoutingException("Incorrect CH response length");
																						}

																						for (int i = 0; i < FullStops.Length - 1; i++)
																						{
																							// Example: legs of 1000 m and 2500 m with kilometers
																							// as units sum to 3.5.
																							sumDistance += MathUtil.ConvertUnits(response.Routes[0].Legs[i].DistanceMeters,
																																 DistanceUnit.METERS,
																																 units);
																							sumTime += response.Routes[0].Legs[i].Duration;
																						}
																					},
																					CurrentTime,
																					maybeCustomerId,
																					new CostType[] {CostType.Distance, CostType.Time, CostType.Penalty});
					client.PerformRequest(request, cancelToken);
					// The sums filled in by the response callback are read only after
					// PerformRequest returns.
					distance = sumDistance;
					time = sumTime;
				}
				catch (Exception e)
				{
					// On failure, Dijkstra is used only when fallback is allowed; otherwise the
					// error propagates.
					if (this._contractionHierarchyAllowFallback)
					{
						Logger.Warn("ContractionHierarchyRoute Fallback");
						GetTimeAndDistanceDijkstra(units, out distance, out time, maxCost, cancelToken);
					}
					else
					{
						throw e;
					}
					
				}
			}
		}

		private void CalculateMatrixDijkstra(out double[][] costMatrix, out double[][] timeMatrix, CalculateMatrixMode mode, Int32 rowIndex, CancellationToken cancelToken)
		{
			try
			{
				using (RouterBehaviorDijkstra d = new RouterBehaviorDijkstra())
				{
					RoutingInterop.RoutingSetBehavior(this.routing.RoutingPtr, d.UnmanagedBehavior);
					base.CalculateMatrix(out costMatrix, out timeMatrix, mode, rowIndex, cancelToken);
				}
			}
			catch(Exception)
			{
				throw;
			}
			finally
			{
				RoutingInterop.RoutingSetBehavior(this.routing.RoutingPtr, this.behavior.UnmanagedBehavior);
			}
		}

		protected override void CalculateMatrix(out Double[][] costMatrix, out Double[][] timeMatrix, CalculateMatrixMode mode, Int32 rowIndex, CancellationToken cancelToken)
		{
			// The full matrix is always computed with Dijkstra.
			CalculateMatrixDijkstra(out costMatrix, out timeMatrix, mode, rowIndex, cancelToken);
		}

		protected override void GetDirectionsImpl(Zennetia.GeoBase.Navigation.UnitSystem units, string culture, IAsyncDirectionsHandler handler, CancellationToken cancelToken)
		{
			if (!UseContractionHierarchies)
			{
				base.GetDirectionsImpl(units, culture, handler, cancelToken);
				return;
			}

			routing.Strategy = Strategy;
			var startTime = CurrentTime;
			// The route is marked not calculated before the CH attempt.
			bCalculated = false;
			CreateFullStops(false, true);
			routing.FullStops = FullStops;
			// Fewer than two full stops cannot form a leg.
			if (FullStops == null || FullStops.Length < 2)
			{
				throw new NotEnoughStopsException("Must have two or more different stops to route");
			}
			ContractionHierarchyDirections fullDirectionsAndLinks = null;
			RunResult result = RunResult.NoRoutesFound;
			bool validOutput = false;
			try
			{
				fullDirectionsAndLinks = GetCHDirections(this, out result, cancelToken);
				directions = fullDirectionsAndLinks.Directions;
				directions.Units = units;
			}
			catch (Exception e)
			{
				// Server errors are logged and turned into NoRoutesFound, so the fallback below
				// can still run.
				Logger.LogException(e);
				result = RunResult.NoRoutesFound;
			}

			if (result == RunResult.FoundRoute)
			{
				//U-Turn Penalty doesnt work with CH router, so therefore set it to 0 so there is no ridiculous computation for directions
				uint tempUTurnPenalty = Strategy.InternalUTurnPenaltyCentiseconds;
				// The original penalty is restored in the finally block, whether direction
				// building succeeds or throws.
				Strategy.InternalUTurnPenaltyCentiseconds = 0;
				try
				{
					try
					{
						routing.InitNetworkForDirections(FullStops, directions.Points, cancelToken);
					}
					catch
					{
						// A failed network build clears stops and network before rethrowing, so no
						// half-built state remains.
						FullStops = null;
						routing.FullStops = null;
						NetworkValid = false;
						routing.ClearNetwork();
						throw;
					}
					NetworkValid = true;
					NetworkValidType = RouteTypes.PointToPoint;
					routing.GotDirections = true;
					// True when any leg of the first returned route carries violations.
					bool passThroughViolations = fullDirectionsAndLinks.PathResponse != null 
													&& fullDirectionsAndLinks.PathResponse.Routes[0].Legs.Any(leg => leg.Violations.Count > 0);
					routing.BuildDirLinksFromPoints(directions, passThroughViolations, FullStops, cancelToken);
					// Moves the route's clock to the arrival time of the built directions.
					CurrentTime = startTime + directions.GetTotalTime();

					validOutput = directions.Optimise(routing,
													  TimeSpan.Zero,
													  null,/*Datagram variable which contains detourConstraints (CH related)*/
													  null,/*Datagram variable which contains detourLinks (CH related)*/
													  null,/*New Directions received after optimisation if no routes are found. (CH related)*/
													  handler,
													  0,
													  FullStops,
													  DirectionsCompletion,
													  cancelToken);
				}
				finally
				{
					Strategy.InternalUTurnPenaltyCentiseconds = tempUTurnPenalty;
					// The native network built for this pass is always discarded afterwards.
					NetworkValid = false;
					routing.ClearNativeNetwork();
				}
			}

			// Fallback covers NoRoutesPossible, NoRoutesFound and directions that failed Optimise.
			if (ContractionHierarchyAllowFallback == true && validOutput == false)
			{
				Logger.Warn("ContractionHierarchyRoute Fallback");
				try
				{
					routing.ClearNetwork();
					this.NetworkValid = false;
					using (RouterBehaviorDijkstra d = new RouterBehaviorDijkstra())
					{
						RoutingInterop.RoutingSetBehavior(this.routing.RoutingPtr, d.UnmanagedBehavior);
						base.GetDirectionsImpl(units, culture, handler, cancelToken);
					}
				}
				finally
				{
					RoutingInterop.RoutingSetBehavior(this.routing.RoutingPtr, this.behavior.UnmanagedBehavior);
				}
			}
			else if (result == RunResult.NoRoutesFound)
			{
				throw new RouteNotFoundException(FullStops[0].theStop.Location,
												 FullStops[FullStops.Length - 1].theStop.Location);
			}
		}

		public override Directions GetDirections()
		{
			return this.GetDirections(new CancellationToken());
		}

		public override Directions GetDirections(CancellationToken cancelToken)
		{
			// Runs with no culture and no async handler, then returns the directions field set by
			// the implementation.
			GetDirectionsImpl(Settings.Units, null, null, cancelToken);
			return directions;
		}

		public override Directions GetQuickDirections()
		{
			return this.GetQuickDirections(new CancellationToken());
		}

		public override Directions GetQuickDirections(CancellationToken cancelToken)
		{
			if (!this.UseContractionHierarchies)
			{
				// With CH off, the base quick directions are used unchanged.
				return base.GetQuickDirections(cancelToken);
			}
			CreateFullStops(true, true);

			if (FullStops == null || FullStops.Length < 2)
			{
				throw new NotEnoughStopsException("Must have two or more different stops to route");
			}

			try
			{
				RunResult result = RunResult.NoRoutesFound;
				// The run result is ignored; only an exception leads to fallback, so empty CH
				// directions are returned as they are.
				directions = GetCHDirections(this, out result, cancelToken).Directions;
				return directions;
			}
			catch (Exception e)
			{
				Logger.LogException(e);
				if (this.ContractionHierarchyAllowFallback)
				{
					Logger.Warn("ContractionHierarchyRoute Fallback");
					try
					{
						using (RouterBehaviorDijkstra d = new RouterBehaviorDijkstra())
						{
							RoutingInterop.RoutingSetBehavior(this.routing.RoutingPtr, d.UnmanagedBehavior);
							return base.GetQuickDirections(cancelToken);
						}
					}
					finally
					{
						RoutingInterop.RoutingSetBehavior(this.routing.RoutingPtr, this.behavior.UnmanagedBehavior);
					}
				}
				// Without fallback, any CH error is reported as no route between the first and
				// last stop.
				throw new RouteNotFoundException(FullStops[0].theStop.Location,
													 FullStops[FullStops.Length - 1].theStop.Location);
			}
		}
	}
}
