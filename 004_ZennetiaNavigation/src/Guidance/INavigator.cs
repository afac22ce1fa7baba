/*
 * Declares a route navigator. It reports route progress, course changes and failures through
 * events, and exposes position, timing, distances and the movement list. It accepts route
 * requests, deviation thresholds, repositories and announcement subscriptions.
 */
using System;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Navigation;
using Zennetia.Navigation.Types;

namespace Zennetia.Navigation.Guidance
{
    public interface INavigator
    {
        event EventHandler RouteChanged;

        event EventHandler RouteCalculating;

        event EventHandler OnCourse;

        event EventHandler InferredSegmentChanged;

        event EventHandler OffCourseInYard;

        event EventHandler MovementListChanged;

        event EventHandler Arrived;

        /// <summary>
        /// OffCourse uses EventHandler&lt;EventArgs&gt;. The three failure events below pass
        /// RouteFailedEventArgs, and the rest use plain EventHandler.
        /// </summary>
        event EventHandler<EventArgs> OffCourse;

        event EventHandler<RouteFailedEventArgs> RouteFailed;

        event EventHandler<RouteFailedEventArgs> IntermittentRouteFailure;

        event EventHandler<RouteFailedEventArgs> LimitedRetriesRouteFailure;

        bool AllowUTurns { get; set; }

        IGps Gps { get; set; }

        double Heading { get; }

        LatLon Location { get; }

        Position Position { get; }

        TimeSpan TotalTimeRemaining { get; }

        TimeSpan TotalTime { get; }

        NavMovementList MovementList { get; }

        NavDirections Directions { get; }

        LatLon[] InferredSegment { get; }

        /// <summary>
        /// Dispose is declared here rather than inherited from IDisposable, so a variable typed as
        /// INavigator cannot be used in a using statement without a cast.
        /// </summary>
        void Dispose();

        /// <summary>
        /// Total distance is held in radians, while GetTotalDistanceRemaining takes a DistanceUnit
        /// for its result.
        /// </summary>
        double TotalDistanceRadians { get; }

        double GetTotalDistanceRemaining(DistanceUnit unit);

        /// <summary>
        /// Both amounts are given in the unit passed as the first argument, one for the unaligned
        /// case and one for the aligned case.
        /// </summary>
        void SetDeviationThreshold(DistanceUnit unit, double unalignedAmount, double alignedAmount);

        void SetRepository(Zennetia.GeoBase.Repositories.GeoStreamRepository gsRepo, Zennetia.GeoBase.Repositories.LocalRepository localRepo);

        void SetDisplayNameMode(DisplayNameMode displayNameMode);

        NavStartPointState Navigate(RouteArgs routeArgs);

        void Stop();

        void AnnounceCurrentInstruction();

        void AnnounceNextInstruction();

        void AnnouncePendingSiteNote();

        void SubscribeNotificationNote();

        void SubscribeNotificationDeparture();

        void SubscribeNotificationBeforeTurnTime(TimeSpan announceTime);

        /// <summary>
        /// The earliest and latest distances form a window measured in distanceUnit.
        /// </summary>
        void SubscribeNotificationBeforeTurnDistance(double earliestDistance, double latestDistance, DistanceUnit distanceUnit);

        void UnsubscribeTurnNotifications();

        double GetDistanceOfCurrentMovement(DistanceUnit unit);

        double GetDistanceOfNextMovement(DistanceUnit unit);

        TimeSpan GetTimeOfCurrentMovement();

        TimeSpan GetTimeOfNextMovement();
    }
}
