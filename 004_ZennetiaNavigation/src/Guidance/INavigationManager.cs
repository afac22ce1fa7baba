/*
 * Declares a navigation manager. It holds the optional route start and destination, vehicle data,
 * state and status, and raises five change events. It accepts queued destination and stop
 * requests, suspension, arrival finalisation and announcements.
 */
using System;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Navigation;
using Zennetia.GeoBase.Routing;
using Zennetia.Navigation.Types;
using static Zennetia.Navigation.Guidance.NavigatorStateAutomata;
using LanguageExt;

namespace Zennetia.Navigation.Guidance
{
    public interface INavigationManager : IDisposable
    {
        event Action<NavigatorStatusEventArgs> NavStatusChanged;

        event Action<NavMovementList> MovementListChanged;

        event Action<RouteChangedEventArgs> RouteChanged;

        event Action<StateChangedEventArgs> StateChanged;

        event Action<InferredSegmentChangedEventArgs> InferredSegmentChanged;

        Option<INavSite> RouteStart { get; }

        string NextRouteType { get; set; }

        Option<INavSite> Destination { get; set; }

        bool IsNearDestination { get; }

        bool SilentMode { get; set; }

        RouteChangedEventArgs Route { get; }

        /// <summary>
        /// State resolves to the nested NavigatorStateAutomata.State through the using static
        /// directive.
        /// </summary>
        State State { get; }

        NavStatus NavStatus { get; }

        VehicleSpec VehicleSpec { get; }

        IVehicleStatus VehicleStatus { get; }

        bool IsNavigating { get; set; }

        IGps Gps { get; }

        DateTime RouteStartTime { get; }

        /// <summary>
        /// destination and vehicleId are Options, so either can be passed as none; keepStart
        /// defaults to false.
        /// </summary>
        void QueueSetDestination(Option<INavSite> destination, Option<string> vehicleId, bool keepStart = false);

        void QueueStop();

        void FinalizeArrival();

        void Suspend();

        void Unsuspend();

        NavMovementList GetMovementList();

        void AnnounceCurrentInstruction();

        void AnnounceNextInstruction();

        void AnnouncePendingSiteNote();

        void Initialize();

        bool IsInitialized { get; }
    }

    /// <summary>
    /// Has a member named after each INavigator event plus NavigationStatusUpdated. Arrived is zero
    /// and the default.
    /// </summary>
    public enum NavEventType
    {
        Arrived,
        OffCourseInYard,
        RouteCalculating,
        OffCourse,
        OnCourse,
        RouteChanged,
        RouteFailed,
        IntermittentRouteFailure,
        LimitedRetriesRouteFailure,
        InferredSegmentChanged,
        MovementListChanged,
        NavigationStatusUpdated
    }
}
