using System;
using System.Linq;

using Zennetia.GeoBase.Exceptions;
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Internal.Routing.ContractionHierarchy;
using Zennetia.GeoBase.Concurrency;

namespace Zennetia.GeoBase.Routing
{
	/// <summary>
	/// Supports calculation of matrices of times,distances and costs over local road networks.
	/// </summary>
	internal class LocalRouteMatrix : IDisposable, IContractionHierarchyConfigurableRouteMatrix
	{
		///<summary>
		///The time that is used to calculate the matrices,
		//<para>Setting this overrides the current time</para>
		///</summary>
		public DateTime CurrentTime
		{
			get { return theRoute.CurrentTime; }
			set { theRoute.CurrentTime = value; }
		}

		///<summary>
		///Constructs a new instance of the <see cref="LocalRouteMatrix"/> class.
		///</summary>
		///<param name="initialStops">The initial locations for the matrix
		///<para>Many more locations can be added later. For efficiency the constructor should be passed as many locations as known.</para>
		///<para>Cannot contain any Waypoints.</para>
		///</param>
		///<param name="strategy">The <see cref="RoutingStrategy"/> to use when calculating the matrix.</param>
		///<param name="journalling">Whether or not the loading time of the network should be journaled. This can be used to reduce the loading time on future runs, by loading the network from the journal rather than file.</param>
		///<param name="journalFile">The file in which the network journal should be stored/loaded.</param>
		///<param name="cancelToken">The <see cref="CancellationToken"/> which can be used to cancel the long running portions of this task. If null, an don't-cancel token will be used instead.</param>
		///<param name="customRoutingAccessKeys">The keys to check agains when calculating access permission to segments placed on the network.</param>
		///<exception cref="ArgumentException"><paramref name="journalFile"/> is null or empty and <paramref name="journalling"/> isn't.</exception>
		///<exception cref="FormatException"><paramref name="journalFile"/> is not in a valid format.</exception>
		///<exception cref="WaypointException"><paramref name="initialStops"/> contains a Waypoint.</exception>
		public LocalRouteMatrix(RouteStop[] initialStops, RoutingStrategy strategy, JournalMode journalling, string journalFile, CancellationToken cancelToken, string[] customRoutingAccessKeys)
		{
			// A null token is replaced, so later calls never pass null on.
			_cancelToken = cancelToken ?? new CancellationToken();

			theRoute = new ContractionHierarchyRoute
			{
				Strategy = strategy,
				PersistNetwork = true,
				CustomRoutingAccessKeys = customRoutingAccessKeys
			};

			// Any mode except NoJournal, including Load, records to journalFile.
			if (journalling != JournalMode.None)
			{
				theRoute.RecordJournal = true;
				theRoute.JournalFile = journalFile;
			}
			else
			{
				theRoute.RecordJournal = false;
			}


			// In Load mode the network comes from the journal, and initialStops is neither read
			// nor checked for waypoints.
			if (journalling != JournalMode.Load)
			{
				for (int i = 0; i < initialStops.Length; i++)
				{
					// A waypoint throws partway through, after the earlier stops have already been
					// added to the route.
					if (initialStops[i] is Waypoint)
						throw new WaypointException();

					theRoute.AddStopNoNumber(initialStops[i], i);
				}

				// The constructor passes false, so constraints stay off until VehicleSpec or
				// ObeyConstraints is set.
				UpdateRoute(false, false, false);
			}
			else
			{
				theRoute.LoadJournal(_cancelToken);
			}
		}

		/// <summary>
		/// Clears the calculated data of all of the stops loaded, so that it is recalculated when next requested.
		/// </summary>
		public void RecalculateFull()
		{
			// Clearing the arrays makes the next Times or Distances call for each stop
			// recalculate, because they only calculate when an array is null.
			for (int i = 0; i < theRoute.FullStops.Length; i++)
			{

				theRoute.FullStops[i].costs = null;
				theRoute.FullStops[i].times = null;
				theRoute.FullStops[i].distances = null;
			}
		}

		/// <summary>
		/// Adds a stop to the matrix and returns the index of <paramref name="newStop"/>.
		/// </summary>
		/// <param name="newStop">The stop to add to the matrix. Cannot be a waypoint.</param>
		/// <returns>Index of the requested stop.</returns>
		public int AddStop(RouteStop newStop)
		{
			return AddStops(new[] { newStop })[0];
		}

		///<summary>
		///Adds new stops to the matrix. If any of the stops have duplicate locations to already added stops, that stop number is shared.
		///</summary>
		///<param name="newStops">The new stops to add to the matrix.</param>
		///<returns>An array of int values that store the indexes of the added (or already added) stops, corresponding to those in the newStops array.</returns>
		///<exception cref="WaypointException">Passed in a waypoint when only stops can be passed in.</exception>
		public  int[] AddStops( RouteStop[] newStops )
		{
			int pointsCount = newStops.Length;
			int[] stopNumbers = new int[newStops.Length];
			for ( int i = 0; i < newStops.Length; i++ )
			{
				if (newStops[i] is Waypoint)
					throw new WaypointException();

				// Int32.MaxValue marks a stop with no existing entry at the same location. Any
				// real index is below it, since it comes from the length of FullStops.
				stopNumbers[i] = Int32.MaxValue;
				// This is a linear scan of every loaded stop, so adding n stops to m existing ones
				// costs n*m location comparisons.
				for ( int j = 0; j < theRoute.FullStops.Length; j++ )
				{
					if ( theRoute.FullStops[j].theStop.Location.Equals( newStops[i].Location ) )
					{
						pointsCount--;
						stopNumbers[i] = j;
						break;
					}
				}
			}

			// pointsCount has been reduced once for each stop that matched an existing location,
			// so this array holds exactly the stops still marked with the sentinel.
			RouteStop[] stopsToAdd = new RouteStop[pointsCount];
			int adds = 0;
			for ( int i = 0; i < newStops.Length; i++ )
			{
				if ( stopNumbers[i] == Int32.MaxValue )
				{
					stopsToAdd[adds] = newStops[i];
					// New stops are numbered after the existing ones, in input order. For example,
					// with 5 loaded stops and newStops [A new, B matching index 2, C new], the
					// result is [5, 2, 6] and stopsToAdd is [A, C].
					stopNumbers[i] = theRoute.FullStops.Length + adds;
					adds++;
				}
			}

			theRoute.AddStopsAndUpdateNetwork( RouteTypes.Matrix, stopsToAdd , _cancelToken);
			
			return stopNumbers;
		}

		private void UpdateRoute(bool obeyConstraints, bool quick, bool removeDupes)
		{
			theRoute.NumberStops();
			this.obeyConstraints = obeyConstraints;
			theRoute.LoadNetwork(quick, removeDupes, RouteTypes.Matrix, _cancelToken);
		}

		///<summary>
		///The stops (with waypoints filled in) of the matrix.
		///</summary>
		///<remarks>Waypoints are filled in with the most recent successful guess.</remarks>
		public RouteStop[] Stops
		{
			get
			{
				RouteStop[] stops = new RouteStop[theRoute.FullStops.Length];
				for (int j = 0; j < theRoute.FullStops.Length; j++)
				{
					stops[j] = theRoute.FullStops[j].theStop;
				}
				return stops;
			}
		}

		///<summary>
		///A mechanism for getting the data for the times of a particular stop within the matrix.
		///Where stopNumber refers to the index of the stop within the Stops array.
		///</summary>
		///<param name="stopNumber">The stop within the matrix to return the times for.</param>
		///<param name="maxStops">The maximum number of stops to calculate the times to, -1 specifies no limit.</param>
		///<param name="maxCost">The maximum cost of the distances to calculate.</param>
		///<returns>An array of the times. If a time is Double.MaxValue it means it is unreachable from the starting stop.</returns>
		public double[] Times(int stopNumber, int maxStops, LinkCost maxCost)
		{
			// An index outside FullStops throws IndexOutOfRangeException.
			RouteStopFull rsf = theRoute.FullStops[stopNumber];

			if (rsf.times == null)
			{
				// Results are cached on the stop. maxStops, maxCost and the locations to calculate
				// only take effect on the first call for a stop; later calls return the cached
				// array until it is cleared.
				theRoute.CalculateMatrixHelper(rsf, stopNumber, maxStops, maxCost, obeyConstraints, _locationsToCalculate, _cancelToken);
			}

			return rsf.times;
		}

		///<summary>
		///A mechanism for getting the data for the distances of a particular stop within the matrix.
		///Where stopNumber refers to the index of the stop within the Stops array.
		///</summary>
		///<param name="stopNumber">The stop within the matrix to return the distances for.</param>
		///<param name="maxStops">The maximum number of stops to calculate the times to, -1 specifies no limit.</param>
		///<param name="maxCost">The maximum cost of the distances to calculate.</param>
		///<returns>An array of the distances. If a distance is Double.MaxValue it means it is unreachable from the starting stop.</returns>
		public double[] Distances(int stopNumber, int maxStops, LinkCost maxCost)
		{
			RouteStopFull rsf = theRoute.FullStops[stopNumber];

			if (rsf.distances == null)
			{
				theRoute.CalculateMatrixHelper(rsf, stopNumber, maxStops, maxCost, obeyConstraints, _locationsToCalculate, _cancelToken);
			}

			return rsf.distances;
		}

		///<summary>
		///The <see cref="RoutingStrategy"/> used.
		///</summary>
		///<remarks>Setting the routing strategy causes all calculated times of to be recalculated.</remarks>
		public RoutingStrategy Strategy
		{
			set
			{
				theRoute.Strategy = value;
				// The strategy changes every cost, so all cached rows are dropped.
				RecalculateFull();
			}

		}

		///<summary>
		///The <see cref="VehicleSpec"/> used for calculating the times.
		///</summary>
		///<remarks><see cref="ObeyConstraints"/> is set to true after this is set.</remarks>
		///<exception cref="LicenseException">The current license does not support truck attributes</exception>
		public VehicleSpec VehicleSpec
		{
			get { return theRoute.VehicleSpec; }
			set
			{
				// The license is checked before the spec is stored, so a failed check leaves the
				// previous spec in place.
				if ((value.VehicleType & VehicleType.Truck) != 0)
				{
					GeoBaseLicense.CheckCanUseTruckAttributes();
				}

				theRoute.VehicleSpec = value;
				// since the vehicle spec was set by the user, we need to consider constraints
				ObeyConstraints = true;
			}
		}


		///<summary>
		///Whether or not the routes between the stops should obey the constraints, that is, route around bridges that might not be able to handle the vehicles weight.
		///</summary>
		///<remarks>Setting the <see cref="ObeyConstraints"/> causes all calculable times of to be recalculated.</remarks>
		public bool ObeyConstraints
		{
			set
			{
				obeyConstraints = value;
				// Cached rows were calculated with the old setting and must be cleared.
				RecalculateFull();
			}
		}

		public LatLon[] LocationsToCalculate
		{
			// Rows that are already cached are not recalculated with the new locations.
			set { _locationsToCalculate = value; }
		}


		private readonly CancellationToken _cancelToken;

		private LatLon[] _locationsToCalculate;

		#region IDisposable



		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			// Repeated calls do nothing, so the route is disposed only once.
			if (_disposed)
			{
				return;
			}

			if (disposing)
			{
				theRoute.Dispose();
			}

			_disposed = true;
		}

		#endregion


		#region CH Debug Stuff

		/// <summary>
		/// For automated tests, the host name of the CH server.
		/// </summary>
		public string ContractionHierarchyServerHostName
		{
			get { return theRoute.ContractionHierarchyServerHostName; }
			set { theRoute.ContractionHierarchyServerHostName = value; }
		}

		/// <summary>
		/// For automated tests, the port number on which to connect to the CH server.
		/// </summary>
		public int ContractionHierarchyServerPort
		{
			get { return theRoute.ContractionHierarchyServerPort; }
			set { theRoute.ContractionHierarchyServerPort = value; }
		}

		#endregion

		private bool _disposed;

		private readonly LocalRoute theRoute;



		private bool obeyConstraints;
	}
}
