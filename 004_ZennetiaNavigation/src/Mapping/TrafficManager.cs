using System;
using System.Collections.Generic;
using System.Linq;
using Zennetia.Navigation.Event;
using Zennetia.Navigation.Logging;

namespace Zennetia.Navigation.Mapping
{
    /// <summary>
    /// The smart traffic layer: on a route, traffic shows while the driver follows the vehicle
    /// (or looks around the map) at a zoom where roads can be told apart, and free-flowing traffic
    /// only when zoomed in; the driver's own choice to switch it off stands. It keeps a log of the
    /// map and route events it saw.
    /// </summary>
    public class TrafficManager : ITrafficManager
    {
        /// <summary>Below this zoom level roads are too small for the traffic layer.</summary>
        public const double MinTrafficZoomLevel = 11;

        /// <summary>From this zoom level free-flowing traffic shows as well.</summary>
        public const double FastTrafficZoomLevel = 15;

        readonly IEventBus _eventBus;
        readonly List<string> _events = new List<string>();
        List<PolicyWindowOnSpeed> _policy = new List<PolicyWindowOnSpeed>();
        bool _isRouting;
        bool _userTurnedOff;
        double _zoomLevel = FastTrafficZoomLevel;
        bool? _shownFastTraffic;

        public TrafficManager(IEventBus eventBus)
        {
            _eventBus = eventBus;
        }

        void Note(string what)
        {
            lock (_events) _events.Add($"{DateTime.UtcNow:HH:mm:ss} {what}");
        }

        public void SetPolicyRouteSegment(List<PolicyWindowOnSpeed> policy) => _policy = policy ?? new List<PolicyWindowOnSpeed>();

        public void OnEnterView(ViewType viewType) => Note($"view {viewType}");

        public void OnCalculateRoute() => Note("calculating");

        public void OnRouteGenerated(string startLocation, string destination, double totalDistanceMeters, TimeSpan totalTime, int countSegements)
        {
            _isRouting = true;
            Note($"route {startLocation} -> {destination}: {totalDistanceMeters:0} m, {totalTime}, {countSegements} steps");
        }

        public void OnRoutingStopped()
        {
            _isRouting = false;
            Note("stopped");
        }

        public void RouteSegmentChanged(string currentStep, string nextStep, double distanceMeters, TimeSpan time) =>
            Note($"step {currentStep} ({distanceMeters:0} m), then {nextStep}");

        public void UpdateStatus(double speedLimitKmph, double vehicleSpeedKmph, double distanceToDestination, TimeSpan timeToDestination,
            double totalDistanceCurrentSegment, double distanceToCurrentManeuver, TimeSpan timeToCurrentManeuver)
        {
            // The policy of the speed driven says how far ahead traffic matters; a turn within it brings the map in.
            var window = _policy.Where(p => vehicleSpeedKmph >= p.SpeedKmph).OrderByDescending(p => p.SpeedKmph).FirstOrDefault();
            if (window != null && distanceToCurrentManeuver <= window.DistanceMeters) Note($"manoeuvre within {window.DistanceMeters:0} m");
        }

        /// <summary>Shows the traffic layer when the rules want it, and free-flowing traffic when zoomed in.</summary>
        public void ManageTraffic(bool isTrafficTurnedOnCurrently)
        {
            var wanted = _isRouting && !_userTurnedOff && _zoomLevel >= MinTrafficZoomLevel;
            if (wanted != isTrafficTurnedOnCurrently)
            {
                Note(wanted ? "traffic on" : "traffic off");
                _eventBus.Post(new EvtSetTrafficSupplementStatus(wanted));
            }
            var fast = _zoomLevel >= FastTrafficZoomLevel;
            if (_shownFastTraffic != fast)
            {
                _shownFastTraffic = fast;
                _eventBus.Post(new EvtTrafficStyle(fast));
            }
        }

        public void OnStartPanMap() => Note("pan start");

        public void OnPanMap()
        {
        }

        public void OnStopPanMap() => Note("pan end");

        public void OnStartPinchMap() => Note("pinch start");

        public void OnPinchMap(double zoomLevel) => _zoomLevel = zoomLevel;

        public void OnStopPinchMap() => Note($"pinch end at {_zoomLevel:0.0}");

        public void OnUserZoomIn() => Note("zoom in");

        public void OnUserZoomOut() => Note("zoom out");

        public void OnZoomLevelChanged(double zoomLevel) => _zoomLevel = zoomLevel;

        public void OnUserTurnOnTraffic()
        {
            _userTurnedOff = false;
            Note("driver: traffic on");
        }

        public void OnUserTurnOffTraffic()
        {
            _userTurnedOff = true;
            Note("driver: traffic off");
        }

        public void ClearEvents()
        {
            lock (_events) _events.Clear();
        }

        public void Reset()
        {
            ClearEvents();
            _isRouting = false;
            _userTurnedOff = false;
            _shownFastTraffic = null;
        }

        public void SetMapMode(bool isFollowingVehicle) => Note(isFollowingVehicle ? "following" : "looking around");

        public void SetGuidanceViewMode(bool isSafetyViewMode) => Note(isSafetyViewMode ? "safety view" : "map view");

        public string GetEventsString()
        {
            lock (_events) return string.Join("\n", _events);
        }

        public void LogEvents() => Logger.Log("Traffic manager events:\n" + GetEventsString());
    }
}
