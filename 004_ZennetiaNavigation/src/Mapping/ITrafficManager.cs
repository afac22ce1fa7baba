/*
 * Receives navigation and map events and keeps a record of them. These include view changes, route
 * calculation and generation, segment changes, live status, pan, pinch and zoom gestures, traffic
 * toggles, and map and guidance modes. The record can be read back as a string, logged, cleared or
 * reset.
 */
using System;
using System.Collections.Generic;

namespace Zennetia.Navigation.Mapping
{
    public interface ITrafficManager
    {
        void SetPolicyRouteSegment(List<PolicyWindowOnSpeed> policy);

        void OnEnterView(ViewType viewType);

        void OnCalculateRoute();

        /// <summary>
        /// Takes the route's endpoints, its total distance in meters, its total time and its number
        /// of segments.
        /// </summary>
        void OnRouteGenerated(string startLocation, string destination, double totalDistanceMeters, TimeSpan totalTime,
            int countSegements);

        void OnRoutingStopped();

        void RouteSegmentChanged(string currentStep, string nextStep, double distanceMeters, TimeSpan time);

        /// <summary>
        /// Speeds are in km per hour. The distances and times cover the destination, the current
        /// segment and the current maneuver.
        /// </summary>
        void UpdateStatus(double speedLimitKmph, double vehicleSpeedKmph, double distanceToDestination,
            TimeSpan timeToDestination, double totalDistanceCurrentSegment, double distanceToCurrentManeuver,
            TimeSpan timeToCurrentManeuver);

        /// <summary>
        /// Takes whether traffic is turned on at the moment of the call.
        /// </summary>
        void ManageTraffic(bool isTrafficTurnedOnCurrently);

        void OnStartPanMap();

        void OnPanMap();

        void OnStopPanMap();

        void OnStartPinchMap();

        void OnPinchMap(double zoomLevel);

        void OnStopPinchMap();

        void OnUserZoomIn();

        void OnUserZoomOut();

        void OnZoomLevelChanged(double zoomLevel);

        void OnUserTurnOnTraffic();

        void OnUserTurnOffTraffic();

        void ClearEvents();

        void Reset();

        void SetMapMode(bool isFollowingVehicle);

        void SetGuidanceViewMode(bool isSafetyViewMode);

        string GetEventsString();

        void LogEvents();
    }
}
