/*
 * Sends routing queries to a remote server instead of computing them locally. Each query goes
 * through QueryHelper, which serializes the route itself to the "Route.ashx" target using a
 * JSONCall and maps a server-side abort to RouteCanceledException. Results from direction queries
 * are cached in directions, with bCalculated as the flag. Every stop or endpoint change clears
 * bCalculated, so the next query goes back to the server. Queries run one at a time under
 * _queryLock. AbortComputation, fired from a token's cancel handler, aborts the pending call only
 * while _cancellationLock is held.
 */
using System;
using System.Collections.Generic;
using Zennetia.GeoBase.GeoStream;
using Zennetia.GeoBase.GeoStream.Server;
using Zennetia.GeoBase.Navigation;
using Zennetia.GeoBase.Repositories;
using Zennetia.GeoBase.Exceptions;
using Zennetia.GeoBase.Concurrency;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Routing
{
	/// <summary>
	/// The route is serialized under the local route's type name, so it can be passed straight to
	/// QueryHelper as a server argument.
	/// </summary>
	[JSONSerializable(SerializeAs = "Zennetia.GeoBase.Routing.Route")]
	class RemoteRoute : RouteBase
	{
		#region Variables

		#region Server method constants
		
		// Method constant names, do not rename/obfuscate these without modifications to the server code
		const string SERVER_METHOD_NORMAL = "GetDirectionsStateless";
		/// <summary>
		/// Used by GetDirectionsNavigation together with GeoStreamMode.Navigation;
		/// GetDirectionsWork uses SERVER_METHOD_NORMAL by default.
		/// </summary>
		const string SERVER_METHOD_NAVIGATION = "GetDirectionsStatelessNavigation";
		#endregion

		// Used to lock resources for potential aborts due to cancellation tokens
		private object _padlock = new object();

		// Object used to abort our RPC call. NOTE: This could be a GeoStreamTransport in the future, allowing us 
		// to specifically abort the connection if needed.
		JSONCall m_pendingJsonCall;

		/// <summary>
		/// Used to make sure that we only ever process a single query at any time.
		/// </summary>
		private readonly SingleUserLock<RouteBusyException> _queryLock = new SingleUserLock<RouteBusyException>();
		/// <summary>
		/// _queryLock is held around every server query, including OptimizeStops. _cancellationLock
		/// is held only around the queries that take a caller's token, and AbortComputation acts
		/// only while it is held.
		/// </summary>
		private readonly SingleUserLock<RouteBusyException> _cancellationLock = new SingleUserLock<RouteBusyException>();
		#endregion

		#region methods
		#region constructors & initialization
		/// <summary/>
		public RemoteRoute()
		{
		}
		/// <summary/>
		public RemoteRoute( RouteStop start, RouteStop end ) : base( start, end )
		{
		}
		#endregion
		#region Navigation calls
		/// <summary>
		/// Invoke to abort the current GetDirections or OptimizeStops operation, potentially leaving the request
		/// in an invalid state.
		/// </summary>
		internal void AbortComputation()
		{
			// Taken under the same lock QueryHelper uses when it assigns m_pendingJsonCall, so an
			// abort can't interleave with that assignment.
			lock (_padlock)
			{
				// Outside a cancellable query, a cancel request does nothing.
				if (_cancellationLock.IsLocked)
				{
					if (m_pendingJsonCall != null)
					{
						m_pendingJsonCall.Abort();
					}
				}
			}

		}
		#endregion

		#region Stops handling
		/// <summary/>
		public override void AddStop( RouteStop stop )
		{
			// Any stop change clears the cache flag, so the next directions call asks the server
			// again.
			bCalculated = false;
			base.AddStop( stop );
		}
		/// <summary/>
		public override void AddStop( RouteStop stop, int at )
		{
			bCalculated = false;
			base.AddStop( stop, at );
		}
		#endregion

		#region Calculation
		/// <summary/>
		public override void Calculate( UnitSystem units, IAsyncDirectionsHandler handler )
		{
			// The new token is referenced nowhere else, so this call can't be cancelled from
			// outside.
			Calculate( units, handler, new CancellationToken() );
		}
		/// <summary/>
		public override void Calculate( UnitSystem units, IAsyncDirectionsHandler handler, CancellationToken cancelToken )
		{
			// The handler is not passed on; the query runs synchronously and its result is kept in
			// directions.
			GetDirectionsWork( units, null, cancelToken );
		}
		/// <summary/>
		public override void ForceRecalculate()
		{
			base.ForceRecalculate();
		}

		/// <summary/>
		protected override void ValidateStop( RouteStop stop, RouteStop prev, RouteStop next )
		{
		}

		/// <remarks>
		/// Note, RouteStop objects are added to the end of the route path and not automatically numbered.
		/// </remarks>
		/// <summary/>
		public override double[][] CalculateCostMatrix()
		{
			return CalculateCostMatrix(new CancellationToken());
		}

		/// <summary/>
		public override double[][] CalculateCostMatrix( CancellationToken cancelToken )
		{
			if (cancelToken == null)
				cancelToken = new CancellationToken();

			using (_queryLock.Get())
			using (_cancellationLock.Get())
			{
				// With fewer than two stops there is nothing to cost, so null is returned without
				// contacting the server.
				if ( StopCount < 2 )
					return null;

				// The reply is a jagged array of boxed numbers, one inner array per row.
				object[] rawresult = (object[])QueryHelper( "Route.ashx", "CalculateCostMatrixStateless", GeoStreamMode.NotSpecified, cancelToken, this );

				// Convert the MSAjax style results into a double[][]
				double[][] costs = new double[rawresult.Length][];
				for ( int i=0; i<rawresult.Length; i++ )
				{
					costs[i] = new double[((object[])rawresult[i]).Length];
					for ( int j=0; j<((object[])rawresult[i]).Length; j++ )
					{
						costs[i][j] = Convert.ToDouble(((object[])rawresult[i])[j]);
					}
				}
				return costs;
			}
		}
		#endregion

		#region Web Service Call Helper
		/// <summary>
		/// The shorter overloads fill in a new token, NotSpecified mode or an empty argument list,
		/// then reach the full overload.
		/// </summary>
		object QueryHelper(string target, string method)
		{
			return QueryHelper(target, method, new CancellationToken());
		}

		object QueryHelper(string target, string method, object[] args)
		{
			return QueryHelper(target, method, new CancellationToken(), args);
		}

		object QueryHelper(string target, string method, CancellationToken cancelToken)
		{
			return QueryHelper(target, method, GeoStreamMode.NotSpecified, cancelToken);
		}

		object QueryHelper(string target, string method, CancellationToken cancelToken, params object[] args)
		{
			return QueryHelper(target, method, GeoStreamMode.NotSpecified, cancelToken, args);
		}

		object QueryHelper(string target, string method, GeoStreamMode gsMode, CancellationToken cancelToken)
		{
			return QueryHelper(target, method, gsMode, cancelToken, new object[]{});
		}

		/// <summary>
		/// Every server query ends up here.
		/// </summary>
		object QueryHelper(string target, string method, GeoStreamMode gsMode, CancellationToken cancelToken, params object[] args)
		{
			if (cancelToken == null)
				cancelToken = new CancellationToken();

			lock (_padlock)
			{
				// Cancelling the token calls AbortComputation, which aborts whatever call is
				// pending at that moment.
				cancelToken.CancelHandler += (sender, eventArgs) => AbortComputation();

				// We store the 'pending' jsonCall so that we may abort it at any time.
				m_pendingJsonCall = new JSONCall(target);

				// If we had already been cancelled at creation, rudely abort
				if (cancelToken.IsCancellationRequested)
				{
					// The call is never invoked if the token was already cancelled.
					m_pendingJsonCall = null;
					throw new RouteCanceledException();
				}
			}
			
			// The `as` cast yields null when the current thread's repository is not a
			// GeoStreamRepository.
			GeoStreamRepository currentRepository = Repository.CurrentThreadRepository as GeoStreamRepository;
			try
			{
				// Invoke blocks until the reply arrives; an abort from another thread surfaces as
				// GeoStreamRequestAbortedException.
				return m_pendingJsonCall.Invoke(currentRepository, method, gsMode, args);
			}
			catch (GeoStreamRequestAbortedException)
			{
				throw new RouteCanceledException();
			}
			finally
			{
				// Cleared whether the call succeeds or fails, so a later cancel finds nothing to
				// abort.
				m_pendingJsonCall = null;
			}
		}
		#endregion
		#region Stops handling
		void OptimizeStopsOld()
		{
			// The server returns the stops in their new order, and they replace m_Stops wholesale
			// before being renumbered.
			var rawresult = (object[])QueryHelper("Route.ashx", "OptimizeStateless", GeoStreamMode.NotSpecified, new CancellationToken(), this);
			var newOrganizedStops = new List<RouteStop>(rawresult.Length);
			foreach (RouteStop s in rawresult)
			{
				newOrganizedStops.Add(s);
			}
			
			m_Stops.Clear();
			m_Stops.AddRange(newOrganizedStops);
			NumberStops();

			bCalculated = false;
		}

		/// <summary/>
		internal override OptimizeResult OptimizeStops(DateTime startTime, OptimizeStopOptions options, int numberThreads)
		{
			// Only the query lock is held here; the tokens are created locally, so this operation
			// can't be cancelled.
			using (_queryLock.Get())
			{
				// A thread count of 1 is always passed, whatever the caller asked for.
				base.OptimizeStops(startTime, options, 1); // Ignore thread count, remote doesnt support multithreading

				if ( options == OptimizeStopOptions.None )
				{
					// With no options, the older call is used and no OptimizeResult is available.
					OptimizeStopsOld();
					return null; // No optimize information for old style result.
				}


				var result = (OptimizeResult)QueryHelper("Route.ashx", "OptimizeStatelessWithWindows",
					new CancellationToken(), this, startTime, options);

				if (result != null)
				{
					var newOrganizedStops = new List<RouteStop>(result.m_stops.Length);

					for (int i = 0; i < result.m_stops.Length; i++)
					{
						// The result includes Start and End when they are set, but those live
						// outside m_Stops, so the first and last entries are skipped. For example,
						// with both set and five entries, only entries 1 to 3 are mapped back.
						if ((m_start == null || i != 0) &&
							(m_end == null || i != result.m_stops.Length - 1))
						{
							var optimizedStop = result.m_stops[i];

							// Stops are comparing two Optimize() resultant Routes should not be taken based on StopNumber, but
							// rather the order of the Optimize result.
							var stop = m_Stops.Find((RouteStop s) => s.EqualsIgnoreStopNumber(optimizedStop.RouteStop));

							// Each matched stop is removed from m_Stops, so two equal stops map to
							// two distinct objects instead of Find returning the first one twice.
							newOrganizedStops.Add(stop);
							m_Stops.Remove(stop);
						}
					}

					// Calling Clear() would nuke our Start/End
					m_Stops.Clear();
					// Only the matched stops are kept, in the server's order, then renumbered.
					m_Stops.AddRange(newOrganizedStops);
					NumberStops();
				}

				bCalculated = false;

				return result;
			}
		}
		/// <summary/>
		public override void Clear()
		{
			base.Clear();
			bCalculated = false;
		}
		/// <summary/>
		public override void ClearStops()
		{
			base.ClearStops();
			bCalculated = false;
		}
		/// <summary/>
		public override void DeleteStop( RouteStop aStop )
		{
			// A stop that is neither in m_Stops nor an endpoint is ignored.
			int nStop = m_Stops.IndexOf( aStop );
			if ( nStop != -1 || aStop == Start || aStop == End )
			{
				base.DeleteStop( aStop );

				// Only stops with valid locations affect directions.
				if ( aStop.Location != LatLon.Empty )
					bCalculated = false;
			}
		}
		/// <summary/>
		public override RouteStop End
		{
			get { return base.End; }
			set
			{
				base.End = value;
				bCalculated = false;
			}
		}
		/// <summary/>
		public override RouteStop Start
		{
			get { return base.Start; }
			set
			{
				base.Start = value;
				bCalculated = false;
			}
		}

		#endregion
		#region Stateless Route Calculations
		/// <summary/>
		public override Directions GetQuickDirections(CancellationToken cancelToken)
		{
			if (cancelToken == null)
				cancelToken = new CancellationToken();

			UpdateCustomRoutingAccessKeys();
			using (_queryLock.Get())
			using (_cancellationLock.Get())
			{
				
				// Cached directions are returned until a stop or endpoint change clears
				// bCalculated.
				if ( bCalculated && directions != null )
					return directions;


				object obj = QueryHelper( "Route.ashx", "GetQuickDirectionsStateless", GeoStreamMode.NotSpecified, cancelToken, this );
				Directions calcresult = (Directions)obj;

				directions = calcresult;
				// Remote marks the directions as produced by the server.
				directions.Remote = true;
				bCalculated = true;
				return directions;
			}
		}

		/// <summary/>
		public override Directions GetPath( CancellationToken cancelToken )
		{
			if (cancelToken == null)
				cancelToken = new CancellationToken();

			UpdateCustomRoutingAccessKeys();
			using (_queryLock.Get())
			using (_cancellationLock.Get())
			{
				if ( bCalculated && directions != null )
					return directions;

				object obj = QueryHelper( "Route.ashx", "GetPathStateless", GeoStreamMode.NotSpecified, cancelToken, this );
				Directions calcresult = (Directions)obj;

				directions = calcresult;
				directions.Remote = true;
				bCalculated = true;
				return directions;
			}
		}
		/// <summary/>
		public override LogicalStreetLink[] GetPathLogicalStreetLinks()
		{
			return GetPathLogicalStreetLinks(new CancellationToken());
		}
		/// <summary/>
		public override LogicalStreetLink[] GetPathLogicalStreetLinks(CancellationToken cancelToken)
		{
			if (cancelToken == null)
				cancelToken = new CancellationToken();

			UpdateCustomRoutingAccessKeys();
			
			using (_queryLock.Get())
			using (_cancellationLock.Get())
			{
				
				// The reply is an object array whose elements are cast one by one into a typed
				// array.
				object[] result = (object[])QueryHelper("Route.ashx", "GetPathLogicalStreetLinks",
				                                        GeoStreamMode.NotSpecified, cancelToken, this);

				LogicalStreetLink[] Links = new LogicalStreetLink[result.Length];
				for (int i = 0; i < result.Length; ++i)
				{
					var link = (LogicalStreetLink)result[i];

					Links[i] = link;
				}

				return Links;
			}
		}


		/// <summary/>
		public override void GetTimeAndDistance( DistanceUnit units, out double distance, out TimeSpan time, LinkCost maxCost )
		{
			GetTimeAndDistance( units, out distance, out time, maxCost, new CancellationToken() );
		}
		/// <summary/>
		public override void GetTimeAndDistance( DistanceUnit units, out double distance, out TimeSpan time, LinkCost maxCost, CancellationToken cancelToken )
		{
			if (cancelToken == null)
				cancelToken = new CancellationToken();

			UpdateCustomRoutingAccessKeys();
			using (_queryLock.Get())
			using (_cancellationLock.Get())
			{
				JSONRoute.TimeAndDistance obj = new JSONRoute.TimeAndDistance();

				// The units go as an int along with maxCost; this overload always uses
				// NotSpecified mode.
				obj = (JSONRoute.TimeAndDistance)QueryHelper("Route.ashx", "GetTimeAndDistanceStateless", cancelToken, this, (int)units, maxCost);
				distance = obj.distance;
				time = obj.time;
			}

		}
		/// <summary/>
		public override Directions GetRouteHighlight()
		{
			return GetRouteHighlight( new CancellationToken() );
		}
		/// <summary/>
		public override Directions GetRouteHighlight( CancellationToken cancelToken )
		{
			// Returns any cached directions before building highlight data; no token or lock is
			// used for this check.
			if ( bCalculated && directions != null )
				return directions;

			RouteHighlightData data = new RouteHighlightData( this );

			return GetRouteHighlight( data, cancelToken );
		}

		/// <summary/>
		public override Directions GetRouteHighlight( string dataUrl )
		{
			return GetRouteHighlight( dataUrl, new CancellationToken() );
		}

		/// <summary/>
		public override Directions GetRouteHighlight( string dataUrl, CancellationToken cancelToken )
		{
			// The highlight request combines the given URL with the route's current strategy and
			// access keys.
			RouteHighlightData data = new RouteHighlightData(dataUrl, Strategy, CustomRoutingAccessKeys);

			return GetRouteHighlight( data, cancelToken );
		}

		Directions GetRouteHighlight( RouteHighlightData data, CancellationToken cancelToken )
		{
			if (cancelToken == null)
				cancelToken = new CancellationToken();

			using (_queryLock.Get())
			using (_cancellationLock.Get())
			{
				object obj = QueryHelper("Route.ashx", "GetRouteHighlightStateless", GeoStreamMode.NotSpecified, cancelToken, data);
				// Cached under _padlock, like the other directions results.
				lock (_padlock)
				{
					Directions calcresult = (Directions) obj;

					directions = calcresult;
					directions.Remote = true;
					bCalculated = true;
					return directions;
				}
			}
			
		}
		/// <summary/>
		public override Directions GetDirections()
		{
			return GetDirections(new CancellationToken());
		}
		/// <summary/>
		public override Directions GetDirections(CancellationToken cancelToken)
		{
			return GetDirectionsWork(Settings.Units, null, cancelToken);
		}

		/// <summary/>
		public Directions GetDirectionsNavigation()
		{
			return GetDirectionsNavigation(new CancellationToken());
		}
		
		/// <summary/>
		public Directions GetDirectionsNavigation(CancellationToken cancellationToken)
		{
			return GetDirectionsWork(Settings.Units, null, SERVER_METHOD_NAVIGATION, GeoStreamMode.Navigation, cancellationToken);
		}

		/// <summary/>
		protected override void GetDirectionsImpl(UnitSystem units, string culture, IAsyncDirectionsHandler handler, CancellationToken cancelToken)
		{
			GetDirectionsWork(units, culture, cancelToken);
		}

		/// <summary/>
		public Directions GetDirectionsWork(UnitSystem? units, string culture, CancellationToken cancelToken)
		{
			return GetDirectionsWork(units, culture, SERVER_METHOD_NORMAL, GeoStreamMode.NotSpecified, cancelToken);
		}

		#endregion
		#region GetDirections helper methods

		internal Directions GetDirectionsWork(UnitSystem? units, string culture, string serverMethod, GeoStreamMode geoStreamMode, CancellationToken cancelToken)
		{
			if (cancelToken == null)
				cancelToken = new CancellationToken();

			//Update any access keys the route might have for custom routing, and store them in the car (we want to save them as much as possible).
			UpdateCustomRoutingAccessKeys();

			using ( _queryLock.Get() )
			using ( _cancellationLock.Get() )
			{
				if (bCalculated && directions != null)
				{
					// The cache is reused only for the same units; for example, directions cached
					// in one unit system are fetched again when a different one is requested.
					if (directions.Units == units)
						return directions;
				}

				object result;
				// Culture is sent only when it is given, so the server receives either two or
				// three arguments.
				if (culture == null)
					result = QueryHelper( "Route.ashx", serverMethod, geoStreamMode, cancelToken, this, units);
				else
					result = QueryHelper( "Route.ashx", serverMethod, geoStreamMode, cancelToken, this, units, culture);

				lock ( _padlock )
				{
					directions = (Directions)result;
					// A null reply is stored as well; because the cache check also needs
					// directions to be non-null, the next call queries the server again.
					if (directions != null)
						directions.Remote = true;

					bCalculated = true;
					return directions;
				}
			}
		}
		#endregion
		#region IXmlSerializable Members
		/// <summary/>
		public override RouteStop GetStop(int number)
		{
			return base.GetStop(number);
		}
		#endregion
		#endregion

		#region properties
		/// <summary>
		/// Stored directly and serialized with the route, so the server sees the vehicle in each
		/// query.
		/// </summary>
		[Serialize]
		VehicleSpec vehicleSpec;

		/// <summary/>
		[Serialize]
		public override DateTime CurrentTime
		{
			get { return m_Time; }
			set { m_Time = value; }
		}
		/// <summary/>
		[Serialize]
		public override VehicleSpec VehicleSpec
		{
			get { return vehicleSpec; }
			// A spec with the truck flag triggers the license check before it is stored.
			set
			{
				// Not exactly CanSafelyUse since a restricted License will thrown on truck stuff, 
				// but that is the cost of altering the VehicleSpec vs reading.
				if ((value.VehicleType & VehicleType.Truck) > 0)
					GeoBaseLicense.CheckCanUseTruckAttributes();

				vehicleSpec = value;
			}
		}
		/// <summary/>
		public override void CreateConstraint(ulong fromLink, ulong[] linkids, int length, LatLon startLoc, LatLon firstInterLoc, LatLon endLoc)
		{
			throw new NotSupportedException( "CreateConstraint is not supported over GeoStream" );
		}
		
		/// <summary>
		/// Defaults to the local time when the route object is created.
		/// </summary>
		DateTime m_Time = DateTime.Now;

		/// <summary>
		/// Network validity should be ignored in remote routes.
		/// </summary>
		internal protected override bool NetworkValid
		{
			get 
			{
				// Always reports invalid, and the setter ignores assignments.
				return false;
			}
			set
			{
				// do nothing
			}
		}

		#endregion
	}
}
