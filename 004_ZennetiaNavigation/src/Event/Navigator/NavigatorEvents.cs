using System;
using Zennetia.Navigation.Guidance;

namespace Zennetia.Navigation.Event.Navigator
{
    /// <summary>
    /// What a navigation session's navigator reports (NavEventType), for the route it runs. The
    /// navigation manager takes them to its state and events.
    /// </summary>
    public class NavigatorEvent
    {
        public NavigatorEvent(Guid routeId, NavEventType eventType, Exception error = null)
        {
            RouteId = routeId;
            EventType = eventType;
            Error = error;
        }

        public Guid RouteId { get; }

        public NavEventType EventType { get; }

        /// <summary>Why the route failed (route failures only).</summary>
        public Exception Error { get; }
    }

    /// <summary>The vehicle reached the destination of the route.</summary>
    public class Arrived : NavigatorEvent
    {
        public Arrived(Guid routeId) : base(routeId, NavEventType.Arrived)
        {
        }
    }

    /// <summary>The navigator has a new route (or none): its steps, points, length and time.</summary>
    public class NavigatorRouteChanged : NavigatorEvent
    {
        public NavigatorRouteChanged(Guid routeId, NavDirections directions, GeoBase.LatLon[] points, double totalDistanceMeters, TimeSpan totalTime)
            : base(routeId, NavEventType.RouteChanged)
        {
            Directions = directions;
            Points = points ?? new GeoBase.LatLon[0];
            TotalDistanceMeters = totalDistanceMeters;
            TotalTime = totalTime;
        }

        public NavDirections Directions { get; }

        public GeoBase.LatLon[] Points { get; }

        public double TotalDistanceMeters { get; }

        public TimeSpan TotalTime { get; }
    }

    /// <summary>The step the vehicle drives towards changed.</summary>
    public class NavigatorMovementsChanged : NavigatorEvent
    {
        public NavigatorMovementsChanged(Guid routeId, NavMovementList movements) : base(routeId, NavEventType.MovementListChanged)
        {
            Movements = movements;
        }

        public NavMovementList Movements { get; }
    }

    /// <summary>The vehicle drives on (or left) a segment the navigator inferred in a yard.</summary>
    public class NavigatorInferredSegmentChanged : NavigatorEvent
    {
        public NavigatorInferredSegmentChanged(Guid routeId, GeoBase.LatLon[] segment) : base(routeId, NavEventType.InferredSegmentChanged)
        {
            Segment = segment;
        }

        public GeoBase.LatLon[] Segment { get; }
    }
}

namespace Zennetia.Navigation.Event
{
    /// <summary>A route is being calculated.</summary>
    public class RouteCalculating : Navigator.NavigatorEvent
    {
        public RouteCalculating(Guid routeId) : base(routeId, NavEventType.RouteCalculating)
        {
        }
    }

    /// <summary>A message about the route to show (and speak) on the guidance, by translation key.</summary>
    public class RouteInfoAvailable
    {
        public RouteInfoAvailable(string routeInfoMessageKey)
        {
            RouteInfoMessageKey = routeInfoMessageKey;
        }

        public string RouteInfoMessageKey { get; }

        public bool HasContent => !string.IsNullOrEmpty(RouteInfoMessageKey);
    }

    /// <summary>A preference changed (its key), for the services that follow it.</summary>
    public class PreferenceChanged
    {
        public PreferenceChanged(string key)
        {
            Key = key;
        }

        public string Key { get; }
    }

    /// <summary>The guidance view came on screen.</summary>
    public class GuidanceStarted
    {
    }

    /// <summary>The guidance view left the screen.</summary>
    public class GuidanceComplete
    {
    }
}
