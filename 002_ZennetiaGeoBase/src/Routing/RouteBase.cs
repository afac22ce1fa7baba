/*
 * Models a route as an optional start stop, an ordered list of intermediate stops and an optional
 * end stop, and leaves the path computation (Calculate, GetPath, cost matrices, highlights) to
 * subclasses. Every change to the stops first rejects duplicates and, unless validation is
 * disabled, unroutable stops. It then clears the calculated flag and NetworkValid and renumbers
 * all stops through NumberStops. Convenience overloads of Calculate, GetDirections and
 * GetTimeAndDistance supply Settings.Units, a fresh CancellationToken or LinkCost.Infinite before
 * delegating. The route creates and owns a default RoutingStrategy and disposes it, but gives up
 * ownership once a different strategy is assigned.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using Zennetia.GeoBase.Concurrency;
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Navigation;

namespace Zennetia.GeoBase.Routing
{
	/// <summary>
	/// A heavyweight route.
	/// </summary>
	[JSONSerializable(SerializeAs = "Zennetia.GeoBase.Routing.Route")]
	internal abstract class RouteBase : IRoute, IDisposable
	{
		/// <summary>
		/// Start and end are kept outside m_Stops; AddStop and the FullStopIndex helpers use index
		/// -1 for the start and m_Stops.Count for the end.
		/// </summary>
		protected internal RouteStop m_start;
		protected internal RouteStop m_end;
		private bool m_calculated;
		internal RouteTypes NetworkValidType;
		internal IRouteCostProvider m_RouteCostProvider;
		protected internal Directions directions;
		/// <summary>
		/// Hash of the strategy's custom access keys from the last change, so assigning an equal
		/// set does not force a recalculation.
		/// </summary>
		protected int _previousHash;
		private bool _disposed;
		protected bool _persistNetwork;
		internal DirectionsCompletionRequest _directionsCompletion;
		private string _contractionHierarchyServerHostName;
		private int _contractionHierarchyServerPort;
		protected bool _useContractionHierarchies;
		protected Dictionary<string, object> _contractionHierarchiesClientInformation;
		protected internal List<RouteStop> m_Stops = new List<RouteStop>();
		protected bool _contractionHierarchyAllowFallback = true;
		protected bool _contractionHierarchyAllowDetour = true;
		protected TimeSpan _contractionHierarchiesTimeout = TimeSpan.MaxValue;
		/// <summary>
		/// The default strategy is owned; once Strategy is assigned a different instance this flag
		/// becomes false and never returns to true.
		/// </summary>
		private RoutingStrategy _strategy = new RoutingStrategyFastest();
		private bool _strategyIsOwnedByMe = true;

		protected internal abstract bool NetworkValid { get; set; }

		public abstract VehicleSpec VehicleSpec { get; set; }

		public abstract DateTime CurrentTime { get; set; }

		protected abstract void ValidateStop(RouteStop stop, RouteStop prev, RouteStop next);

		public abstract void Calculate(UnitSystem units, IAsyncDirectionsHandler handler, CancellationToken cancelToken);

		public abstract Directions GetQuickDirections(CancellationToken cancelToken);

		public abstract Directions GetPath(CancellationToken cancelToken);

		[EditorBrowsable(EditorBrowsableState.Never)]
		public abstract LogicalStreetLink[] GetPathLogicalStreetLinks();

		[EditorBrowsable(EditorBrowsableState.Never)]
		public abstract LogicalStreetLink[] GetPathLogicalStreetLinks(CancellationToken cancelToken);

		public abstract void GetTimeAndDistance(DistanceUnit units, out double distance, out TimeSpan time, LinkCost maxCost);

		public abstract void GetTimeAndDistance(DistanceUnit units, out double distance, out TimeSpan time, LinkCost maxCost, CancellationToken cancelToken);

		public abstract double[][] CalculateCostMatrix(CancellationToken cancelToken);

		public abstract Directions GetRouteHighlight();

		public abstract Directions GetRouteHighlight(CancellationToken cancelToken);

		public abstract Directions GetRouteHighlight(string dataUrl);

		public abstract Directions GetRouteHighlight(string dataUrl, CancellationToken cancelToken);

		public abstract void CreateConstraint(ulong fromLink, ulong[] linkids, int length, LatLon startLoc, LatLon firstInterLoc, LatLon endLoc);

		protected internal virtual bool bCalculated
		{
			get { return m_calculated; }
			// Clearing the flag also drops the cached directions, so GetDirections cannot hand
			// back a result computed for older stops.
			set
			{
				m_calculated = value;
				if (!m_calculated)
					directions = null;
			}
		}

		/// <summary>
		/// A stop gets a count added to its location's _y when its location repeats an earlier
		/// stop's, capped at 15. The count rises only when the previous stop's location, ignoring
		/// overlay, differs. Example: locations A, B, A give 0, 0, 1, while A, A gives 0, 0.
		/// </summary>
		internal void AddOverlayToDuplicatedRouteStops()
		{
			Dictionary<LatLon, uint> overlays = new Dictionary<LatLon, uint>();
			LatLon previous = LatLon.Empty;
			for (int i = 0; i < Stops.Length; i++)
			{
				if (!overlays.ContainsKey(Stops[i].Location))
				{
					overlays[Stops[i].Location] = 0u;
				}
				else if (previous.WithNoOverlay != Stops[i].Location.WithNoOverlay && overlays[Stops[i].Location] < 15u)
				{
					overlays[Stops[i].Location] = overlays[Stops[i].Location] + 1u;
				}
				LatLon location = Stops[i].Location;
				// The lookup still uses the unmodified location, because the stop is only updated
				// on the next line.
				location._y = overlays[Stops[i].Location] + Stops[i].Location._y;
				Stops[i].Location = location;
				previous = Stops[i].Location;
			}
		}

		/// <summary>
		/// Numbers run from 1 through start, intermediates and end. Example: start, two stops and
		/// end give 1, 2, 3, 4; without a start the stops get 1, 2 and the end gets 3.
		/// </summary>
		internal void NumberStops()
		{
			int number = 1;
			if (Start != null)
				Start.StopNumber = number++;
			for (int i = 0; i < m_Stops.Count; i++)
				m_Stops[i].StopNumber = number++;
			if (End != null)
				End.StopNumber = number++;
		}

		public bool DisableValidationOnAddStop { get; set; }

		[OptionalMember]
		[Serialize]
		internal virtual string[] CustomRoutingAccessKeys
		{
			// The getter copies the strategy's key set into a new array. The setter replaces that
			// set and forces a recalculation only when its hash differs from the last one.
			get { return ArrayUtils.ToArray<string>(Strategy.CustomRoutingAccessKeys); }
			set
			{
				Strategy.CustomRoutingAccessKeys = new Set<string>(value);
				int hash = Strategy.CustomRoutingAccessKeys.GetHashCode();
				if (hash != _previousHash)
				{
					ForceRecalculate();
					_previousHash = hash;
				}
			}
		}

		/// <summary>
		/// Create a new <c>Route</c>.
		/// </summary>
		internal RouteBase() { }
		
		/// <summary>
		/// Initialize a new instance of the <see cref="RouteBase"/> class.
		/// </summary>
		/// <param name="start">The start of the route (may be <c>null</c>).</param>
		/// <param name="end">The end of the route (may be <c>null</c>).</param>
		internal RouteBase(RouteStop start, RouteStop end)
            :this()
		{
			// Both go through the property setters, so duplicate checks and numbering apply, and
			// End is checked against the start that was just set.
			Start = start;
			End = end;
		}

#region Disposable Pattern
        /// <summary>
        /// Disposes of this route and releases its resources.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Repeated calls do nothing. The strategy is disposed only on the explicit path and
            // only if this route still owns it.
            if (_disposed)
                return;

            if (disposing)
            {
                if(_strategyIsOwnedByMe)
                    _strategy.Dispose();
            }

            _disposed = true;
        }

        /// <summary>
        /// Disposes of this route and releases its resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~RouteBase()
        {
            Dispose(false);
        }
#endregion

		/// <summary>
		/// Walks back from the index before currentIndex to the nearest intermediate with a
		/// non-empty location. If none is found, it returns the lower bound unchecked: -1 (the
		/// start) when there is a start, else 0. Example: start present, stops [empty, B],
		/// currentIndex 1 gives -1.
		/// </summary>
		internal int PreviousFullStopIndex(int currentIndex)
		{
			int lowest = Start == null ? 0 : -1;
			int index = currentIndex - 1;
			for (; index > lowest; index--)
			{
				if (m_Stops[index].Location != LatLon.Empty)
					break;
			}
			return index;
		}

		/// <summary>
		/// Mirror of PreviousFullStopIndex. The upper bound is m_Stops.Count (the end) when there
		/// is an end, else the last index, and it is returned unchecked.
		/// </summary>
		internal int NextFullStopIndex(int currentIndex)
		{
			int highest = End == null ? m_Stops.Count - 1 : m_Stops.Count;
			int index = currentIndex + 1;
			for (; index < highest; index++)
			{
				if (m_Stops[index].Location != LatLon.Empty)
					break;
			}
			return index;
		}
		
		/// <summary>
		/// The first stop on the route.
		/// </summary>
		/// <calculated>No</calculated>
		/// <returns>The start <see cref="RouteStop"/>, or <c>null</c> if there is no start location.</returns>
        [Serialize]
		public virtual RouteStop Start
		{
			get { return m_start; }
			set
			{
                // A Break may only be an intermediate stop.
                if (value is Break)
                    throw new Exceptions.BreakStartEndException();

				if (value != null)
				{
					if (value == End || m_Stops.Contains(value))
						throw new Exceptions.DuplicateRouteStopException(value);
				}

				// Unlike VerifyStopToAdd, a stop with an empty location is still checked for
				// routability here.
				if (!DisableValidationOnAddStop && value != null && !value.IsRoutable())
					throw new Exceptions.RouteStopTooFarAwayException(value);
				
				bCalculated = false;
				NetworkValid = false;
				m_start = value;
				if (value != null)
					value.Start = true;
				NumberStops();
			}
		}
		/// <summary>
		/// The intermediate stops on the route.
		/// </summary>
		/// <calculated>No</calculated>
		[Serialize]
		public virtual RouteStop[] Stops
		{
			// A copy of the list, so changing the array leaves the route unchanged, though the
			// stop objects are shared.
			get { return m_Stops.ToArray(); }
		}

		/// <summary>
		/// The last stop on the route
		/// </summary>
		/// <calculated>No</calculated>
		/// <returns>The end <see cref="RouteStop"/>, or <c>null</c> if there is no end location.</returns>
        [Serialize]
		public virtual RouteStop End
		{
			get { return m_end; }
			set 
			{
                if (value is Break)
                    throw new Exceptions.BreakStartEndException();

				if (value != null)
				{
					if (value == Start || m_Stops.Contains(value))
						throw new Exceptions.DuplicateRouteStopException(value);
				}
				if (!DisableValidationOnAddStop && value != null && !value.IsRoutable())
					throw new Exceptions.RouteStopTooFarAwayException(value);

				bCalculated = false;
				NetworkValid = false;
				m_end = value;
				if (value != null)
					value.End = true;
				NumberStops();
			}
		}

        /// <summary>
        /// By default routes dispose the <see cref="RoutingStrategy"/> they use.
        /// Set this property to false to persist the <see cref="RoutingStrategy"/>.
        /// </summary>
        public bool PersistNetwork { get { return _persistNetwork; } set { _persistNetwork = value; } }

		[Serialize(StartAtVersion = "4.82.1.0")]
		[OptionalMember]
		internal DirectionsCompletionRequest DirectionsCompletion
		{
			// An unset request reads as DirectionsCompletionRequest.Full.
			get { return _directionsCompletion ?? DirectionsCompletionRequest.Full; }
			set { _directionsCompletion = value; }
		}

		[Serialize]
		[OptionalMember]
		public string ContractionHierarchyServerHostName
		{
			get { return _contractionHierarchyServerHostName; }
			set
			{
				// Forces recalculation even when the same host name is assigned again.
				ForceRecalculate();
				_contractionHierarchyServerHostName = value;
			}
		}

		[Serialize]
		[OptionalMember]
		public int ContractionHierarchyServerPort
		{
			get { return _contractionHierarchyServerPort; }
			set
			{
				ForceRecalculate();
				_contractionHierarchyServerPort = value;
			}
		}

		[Serialize(StartAtVersion = "4.79.0.0")]
		[OptionalMember]
		internal virtual bool ContractionHierarchyAllowFallback
		{
			get { return _contractionHierarchyAllowFallback; }
			set { _contractionHierarchyAllowFallback = value; }
		}

		[Serialize(StartAtVersion = "4.79.0.0")]
		[OptionalMember]
		internal virtual bool ContractionHierarchyAllowDetour
		{
			get { return _contractionHierarchyAllowDetour; }
			set { _contractionHierarchyAllowDetour = value; }
		}

		[Serialize(StartAtVersion = "4.79.0.0")]
		[OptionalMember]
		public virtual bool UseContractionHierarchies
		{
			get { return _useContractionHierarchies; }
			set
			{
				// Only an actual change forces recalculation.
				if (value != _useContractionHierarchies)
				{
					_useContractionHierarchies = value;
					ForceRecalculate();
				}
			}
		}

		[Serialize(StartAtVersion = "4.79.0.0")]
		[OptionalMember]
		public virtual TimeSpan ContractionHierarchiesTimeout
		{
			get { return _contractionHierarchiesTimeout; }
			set
			{
				// Timeout changes do not force recalculation.
				if (value != _contractionHierarchiesTimeout)
					_contractionHierarchiesTimeout = value;
			}
		}

		[Serialize(StartAtVersion = "4.80.0.0")]
		[OptionalMember]
		internal virtual Dictionary<string, object> ContractionHierarchiesClientProperties
		{
			get { return _contractionHierarchiesClientInformation; }
			set
			{
				if (value != _contractionHierarchiesClientInformation)
					_contractionHierarchiesClientInformation = value;
			}
		}

		/// <summary>
		/// Places the stop beside its geographically nearest located stop instead of appending,
		/// then renumbers.
		/// </summary>
		public virtual void AddStop(RouteStop stop)
		{
			VerifyStopToAdd(stop);
			// count includes start and end when present, and first and last widen the search range
			// to -1 and m_Stops.Count to cover them.
			int count = StopCount;
			int first = 0;
			int last = m_Stops.Count - 1;
			if (Start != null)
			{
				count++;
				first = -1;
			}
			if (End != null)
			{
				count++;
				last = m_Stops.Count;
			}
			// With fewer than two stops overall, or a stop without a location, there is nothing to
			// compare against, so the stop is appended.
			if (count < 2 || stop.Location == LatLon.Empty)
			{
				m_Stops.Add(stop);
			}
			else
			{
				int nearest = 0;
				double nearestDistance = double.MaxValue;
				int insertAt, prevIndex, nextIndex;
				// Stops with empty locations are skipped, and distances are compared in radians.
				for (int i = first; i <= last; i++)
				{
					RouteStop candidate;
					if (i == -1)
						candidate = Start;
					else if (i == m_Stops.Count)
						candidate = End;
					else
						candidate = m_Stops[i];
					if (candidate.Location != LatLon.Empty)
					{
						double distance = stop.Location.DistanceTo(candidate.Location, DistanceUnit.RADIANS);
						if (distance < nearestDistance)
						{
							nearest = i;
							nearestDistance = distance;
						}
					}
				}
				prevIndex = PreviousFullStopIndex(nearest);
				nextIndex = NextFullStopIndex(nearest);
				// If the nearest stop is intermediate, the new stop goes before it when closer to
				// the previous located stop, else at nextIndex. Example: stops A, B, C with
				// nearest B and A closer than C give A, new, B, C.
				if (nearest > first && nearest < last)
				{
					RouteStop prev = prevIndex >= 0 ? m_Stops[prevIndex] : Start;
					RouteStop next = nextIndex < m_Stops.Count ? m_Stops[nextIndex] : End;
					double toPrev = stop.Location.DistanceTo(prev.Location, DistanceUnit.RADIANS);
					double toNext = stop.Location.DistanceTo(next.Location, DistanceUnit.RADIANS);
					insertAt = toPrev < toNext ? nearest : nextIndex;
				}
				else if (nearest == first)
				{
					// If the nearest stop is the start, the new stop becomes the first
					// intermediate.
					if (nearest == -1)
					{
						insertAt = 0;
					}
					else
					{
						// The nearest stop is the first intermediate and there is no start. If the
						// new stop is farther from the next stop than the current one is, it goes
						// in front and becomes first. Example: current-to-next 10, stop-to-next 12
						// gives insertAt = nearest.
						RouteStop current = m_Stops[nearest];
						RouteStop next = nextIndex < m_Stops.Count ? m_Stops[nextIndex] : End;
						double currentToNext = current.Location.DistanceTo(next.Location, DistanceUnit.RADIANS);
						double stopToNext = stop.Location.DistanceTo(next.Location, DistanceUnit.RADIANS);
						insertAt = stopToNext > currentToNext ? nearest : nextIndex;
					}
				}
				else if (nearest == last)
				{
					// If the nearest stop is the end, the new stop is appended just before it.
					if (nearest == m_Stops.Count)
					{
						insertAt = nearest;
					}
					else
					{
						// Mirror case for the last intermediate with no end: if the new stop is
						// farther from the previous stop than the current one is, it goes after it
						// and becomes last.
						RouteStop current = m_Stops[nearest];
						RouteStop prev = prevIndex >= 0 ? m_Stops[prevIndex] : Start;
						double currentToPrev = current.Location.DistanceTo(prev.Location, DistanceUnit.RADIANS);
						double stopToPrev = stop.Location.DistanceTo(prev.Location, DistanceUnit.RADIANS);
						insertAt = stopToPrev > currentToPrev ? nextIndex : nearest;
					}
				}
				else
				{
					throw new Exceptions.InternalRoutingException("Serious bug!");
				}
				m_Stops.Insert(insertAt, stop);
			}
			// bCalculated was already cleared in VerifyStopToAdd.
			NumberStops();
			NetworkValid = false;
		}

		protected void ValidateStop(RouteStop stop)
		{
			ValidateStop(stop, null, null);
		}

		internal void VerifyStopToAdd(RouteStop stop)
		{
			VerifyStopToAdd(stop, -1);
		}

		/// <summary>
		/// stopIndex is only passed into the exceptions; the one-argument overload reports -1.
		/// Passing the checks also invalidates the calculated state and network before any
		/// insertion.
		/// </summary>
		internal void VerifyStopToAdd(RouteStop stop, int stopIndex)
		{
			if (stop != null)
			{
				if (stop == Start || stop == End || m_Stops.Contains(stop))
					throw new Exceptions.DuplicateRouteStopException(stop, stopIndex);
			}
			if (!DisableValidationOnAddStop && stop != null && stop.Location != LatLon.Empty && !stop.IsRoutable())
				throw new Exceptions.RouteStopTooFarAwayException(stop, stopIndex);
			bCalculated = false;
			NetworkValid = false;
		}

		public virtual void AddStop(RouteStop stop, int at)
		{
			AddStopNoNumber(stop, at);
			NumberStops();
		}

		/// <summary>
		/// Skips renumbering so AddStops can insert several stops and number once; callers must
		/// call NumberStops afterwards.
		/// </summary>
		internal virtual void AddStopNoNumber(RouteStop stop, int at)
		{
			VerifyStopToAdd(stop, at);
			m_Stops.Insert(at, stop);
		}

		public virtual void AddStops(params RouteStop[] stops)
		{
			for (int i = 0; i < stops.Length; i++)
				AddStopNoNumber(stops[i], StopCount);
			NumberStops();
		}

		public virtual void Calculate()
		{
			Calculate(Settings.Units, null, new CancellationToken());
		}

		public virtual void Calculate(CancellationToken cancelToken)
		{
			Calculate(Settings.Units, null, cancelToken);
		}

		public virtual void Calculate(UnitSystem units)
		{
			Calculate(units, null, new CancellationToken());
		}

		public virtual void Calculate(UnitSystem units, CancellationToken cancelToken)
		{
			Calculate(units, null, cancelToken);
		}

		public virtual void Calculate(UnitSystem units, IAsyncDirectionsHandler handler)
		{
			Calculate(units, handler, new CancellationToken());
		}

		public virtual Directions GetQuickDirections()
		{
			return GetQuickDirections(new CancellationToken());
		}

		public virtual Directions GetPath()
		{
			return GetPath(new CancellationToken());
		}

		public virtual void GetTimeAndDistance(DistanceUnit units, out double distance, out TimeSpan time)
		{
			// LinkCost.Infinite is passed as maxCost, meaning no cost limit is applied by this
			// overload.
			GetTimeAndDistance(units, out distance, out time, LinkCost.Infinite, new CancellationToken());
		}

		public virtual void GetTimeAndDistance(DistanceUnit units, out double distance, out TimeSpan time, CancellationToken cancelToken)
		{
			GetTimeAndDistance(units, out distance, out time, LinkCost.Infinite, cancelToken);
		}

		public virtual double[][] CalculateCostMatrix()
		{
			return CalculateCostMatrix(new CancellationToken());
		}

		/// <summary>
		/// Removes only intermediates; start and end stay, and Clear removes them through their
		/// setters.
		/// </summary>
		public virtual void ClearStops()
		{
			NetworkValid = false;
			m_Stops.Clear();
			NumberStops();
		}

		public virtual void Clear()
		{
			ClearStops();
			// The chained assignment sets End first, then Start, and each setter renumbers.
			Start = End = null;
		}

		public virtual int StopCount
		{
			get { return m_Stops.Count; }
		}

		public virtual RouteStop GetStop(int number)
		{
			return m_Stops[number];
		}

		/// <summary>
		/// Start and end are removed by setting the property to null, and intermediates are matched
		/// by reference.
		/// </summary>
		public virtual void DeleteStop(RouteStop aStop)
		{
			try
			{
				bCalculated = false;
				NetworkValid = false;
				if (Start != null && aStop == Start)
				{
					Start = null;
					return;
				}
				if (End != null && aStop == End)
				{
					End = null;
					return;
				}
				for (int i = 0; i < m_Stops.Count; i++)
				{
					if (m_Stops[i] == aStop)
					{
						m_Stops.RemoveAt(i);
						return;
					}
				}
			}
			finally
			{
				// Renumbering runs on every path, including just before StopNotFoundException when
				// nothing matched.
				NumberStops();
			}
			throw new Exceptions.StopNotFoundException("Stop not found");
		}

		public virtual bool Calculated
		{
			get { return bCalculated; }
		}

		/// <summary>
		/// Also discards cached directions through bCalculated.
		/// </summary>
		public virtual void ForceRecalculate()
		{
			bCalculated = false;
		}

		protected void UpdateCustomRoutingAccessKeys()
		{
			// Round-trips the keys through the property setter so its hash comparison decides
			// whether to recalculate.
			CustomRoutingAccessKeys = ArrayUtils.ToArray<string>(Strategy.CustomRoutingAccessKeys);
		}

		public virtual Directions GetDirections()
		{
			Calculate(Settings.Units, null, new CancellationToken());
			// Returns whatever directions holds after Calculate.
			return directions;
		}

		public virtual Directions GetDirections(CancellationToken cancelToken)
		{
			Calculate(Settings.Units, null, cancelToken);
			return directions;
		}

		public Directions GetDirections(UnitSystem units)
		{
			return GetDirections(units, null, null, new CancellationToken());
		}

		public Directions GetDirections(UnitSystem units, CancellationToken cancelToken)
		{
			return GetDirections(units, null, null, cancelToken);
		}

		public Directions GetDirections(string culture)
		{
			return GetDirections(Settings.Units, culture, null, new CancellationToken());
		}

		public Directions GetDirections(string culture, CancellationToken cancelToken)
		{
			return GetDirections(Settings.Units, culture, null, cancelToken);
		}

		public Directions GetDirections(UnitSystem units, string culture)
		{
			return GetDirections(units, culture, null, new CancellationToken());
		}

		public Directions GetDirections(UnitSystem units, string culture, CancellationToken cancelToken)
		{
			return GetDirections(units, culture, null, cancelToken);
		}

		public Directions GetDirections(UnitSystem units, string culture, IAsyncDirectionsHandler handler)
		{
			return GetDirections(units, culture, handler, new CancellationToken());
		}

		public Directions GetDirections(UnitSystem units, string culture, IAsyncDirectionsHandler handler, CancellationToken cancelToken)
		{
			GetDirectionsImpl(units, culture, handler, cancelToken);
			// The culture is applied only when the languages directory exists and has at least one
			// subdirectory.
			if (directions != null && culture != null && System.IO.Directory.Exists(Settings.GetLangsPath()) && System.IO.Directory.GetDirectories(Settings.GetLangsPath()).Length != 0)
				directions.SetCulture(culture);
			if (handler != null)
			{
				// The handler is notified once with the finished result, and UncommittedIndex
				// reads directions.Count, so directions must be set when a handler is given.
				handler.OnDirectionsCompleted(new AsyncDirectionsEventArgs
				{
					Directions = directions,
					IsCompleted = true,
					UncommittedIndex = directions.Count
				});
			}
			return directions;
		}

		public Directions GetDirectionsAsync(UnitSystem units, string culture)
		{
			return null;
		}

		/// <summary>
		/// The base implementation only calculates; subclasses can override this step while
		/// GetDirections still applies culture and notifies the handler.
		/// </summary>
		protected virtual void GetDirectionsImpl(UnitSystem units, string culture, IAsyncDirectionsHandler handler, CancellationToken cancelToken)
		{
			Calculate(units, handler, cancelToken);
		}

		public void OptimizeStops()
		{
			// Uses no start time, no options and a single thread.
			OptimizeStops(DateTime.MinValue, OptimizeStopOptions.None, 1);
		}

		public OptimizeResult OptimizeStops(DateTime startTime)
		{
			return OptimizeStops(startTime, OptimizeStopOptions.UseWindows, 1);
		}

		internal virtual OptimizeResult OptimizeStops(DateTime StartTime, OptimizeStopOptions options, int numberThreads)
		{
			// Only the time-window option requires the license check. The base implementation then
			// clears the calculated flag and returns null.
			if (options == OptimizeStopOptions.UseWindows)
				GeoBaseLicense.CheckCanUseRouteTimeWindows();
			bCalculated = false;
			return null;
		}

		[Serialize]
		public RoutingStrategy Strategy
		{
			get { return _strategy; }
			set
			{
				// Replacing the owned default disposes it, and later strategies are never disposed
				// by this route. Reassigning the same instance keeps ownership.
				if (_strategyIsOwnedByMe && _strategy != value)
				{
					_strategy.Dispose();
					_strategyIsOwnedByMe = false;
				}
				_strategy = value;
				// Resyncs the key hash so a strategy with different access keys forces a
				// recalculation.
				UpdateCustomRoutingAccessKeys();
			}
		}
    }
}
