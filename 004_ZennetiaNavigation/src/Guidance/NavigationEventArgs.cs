using System;
using System.Collections.Immutable;
using System.Linq;
using LanguageExt;
using Zennetia.GeoBase;
using static Zennetia.Navigation.Guidance.NavigatorStateAutomata;

namespace Zennetia.Navigation.Guidance
{
    /// <summary>The navigation state changed; a failed route carries its error.</summary>
    public class StateChangedEventArgs
    {
        public StateChangedEventArgs(State state, Exception error = null)
        {
            State = state;
            Error = error;
        }

        public State State { get; }

        public Exception Error { get; }
    }

    /// <summary>A route failed to calculate.</summary>
    public class RouteFailedEventArgs : EventArgs
    {
        public RouteFailedEventArgs(Exception error)
        {
            Error = error;
        }

        public Exception Error { get; }
    }

    /// <summary>The vehicle left or rejoined the route by a segment the navigator inferred (in a yard).</summary>
    public class InferredSegmentChangedEventArgs
    {
        public InferredSegmentChangedEventArgs(LatLon[] inferredSegment)
        {
            InferredSegment = inferredSegment ?? new LatLon[0];
        }

        public LatLon[] InferredSegment { get; }
    }

    /// <summary>
    /// The vehicle's progress as the navigator last computed it: where it is, how far and how long
    /// to the destination.
    /// </summary>
    public class NavStatus
    {
        public NavStatus(IVehicleStatus vehicleStatus, double etaDistanceRadians, TimeSpan etaTime)
        {
            VehicleStatus = vehicleStatus;
            EtaDistanceRadians = etaDistanceRadians;
            EtaTime = etaTime;
        }

        public IVehicleStatus VehicleStatus { get; }

        public double EtaDistanceRadians { get; }

        public TimeSpan EtaTime { get; }
    }

    /// <summary>
    /// The status the navigation manager reports: its state, the vehicle's progress and, when
    /// known, the distances to the current and next steps.
    /// </summary>
    public class NavigatorStatusEventArgs
    {
        public NavigatorStatusEventArgs(State state, NavStatus navStatus, Option<NavMovementList> movements)
        {
            State = state;
            VehicleStatus = navStatus?.VehicleStatus;
            EtaDistanceRadians = navStatus?.EtaDistanceRadians ?? 0;
            EtaTime = navStatus?.EtaTime ?? TimeSpan.Zero;
            CurrentDistanceRadians = movements.Bind(m => Prelude.Optional(m.CurrentMovementEvent)).Map(e => e.RemainingDistanceInRadians).IfNone(0);
            NextDistanceRadians = movements.Bind(m => Prelude.Optional(m.NextMovementEvent)).Map(e => e.RemainingDistanceInRadians).IfNone(0);
        }

        public State State { get; }

        public IVehicleStatus VehicleStatus { get; }

        public double EtaDistanceRadians { get; }

        public TimeSpan EtaTime { get; }

        public double CurrentDistanceRadians { get; }

        public double NextDistanceRadians { get; }

        /// <summary>A route is being driven (on or off its course).</summary>
        public bool IsRouteGenerated => State == State.OnCourse || State == State.OffCourse;
    }

    /// <summary>A stretch of the route (one guidance step): its road and points.</summary>
    public class RouteSection
    {
        public RouteSection(string road, LatLon[] points)
        {
            Road = road;
            Points = points;
            BoundingBox = new BoundingBox();
            foreach (var point in points) BoundingBox.Add(point);
        }

        public string Road { get; }

        public LatLon[] Points { get; }

        public BoundingBox BoundingBox { get; }

        public string GetPointsString() => string.Join(";", Points.Select(p => p.ToString()));
    }

    /// <summary>
    /// The route the navigation manager drives (or none): where it starts and ends, its steps,
    /// total distance and time.
    /// </summary>
    public class RouteChangedEventArgs
    {
        public static readonly RouteChangedEventArgs Empty = new RouteChangedEventArgs(Guid.Empty, false, Prelude.None, Prelude.None, Prelude.None, new LatLon[0], 0, TimeSpan.Zero);

        public RouteChangedEventArgs(Guid routeId, bool isNavigating, Option<INavSite> destination,
            Option<GeoCodeFull> startAddressGeocodeFull, Option<NavDirections> directions, LatLon[] points,
            double totalDistance, TimeSpan totalTime)
        {
            RouteId = routeId;
            IsNavigating = isNavigating;
            Destination = destination;
            StartAddressGeocodeFull = startAddressGeocodeFull;
            Points = points;
            TotalDistance = totalDistance;
            TotalTime = totalTime;
            Diections = directions.Map(d => d.Select((step, i) => (i, step))
                .ToImmutableSortedDictionary(s => s.i, s => new RouteSection(s.step.Street, s.step.Points ?? new LatLon[0])));
        }

        public Guid RouteId { get; }

        public bool IsNavigating { get; }

        public Option<INavSite> Destination { get; }

        public Option<GeoCodeFull> StartAddressGeocodeFull { get; }

        /// <summary>The route's sections, one per guidance step, by the step's index.</summary>
        public Option<ImmutableSortedDictionary<int, RouteSection>> Diections { get; }

        public LatLon[] Points { get; }

        /// <summary>In metres.</summary>
        public double TotalDistance { get; }

        public TimeSpan TotalTime { get; }

        public bool IsEmpty() => Points.Length == 0;
    }
}
