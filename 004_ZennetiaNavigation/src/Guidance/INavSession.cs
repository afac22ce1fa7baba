/*
 * Declares a disposable navigation session with a route id, a status and a GPS source. It
 * navigates from RouteArgs, stops, and makes announcements.
 */
using System;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Navigation;
using Zennetia.Navigation.Types;

namespace Zennetia.Navigation.Guidance
{
    /// <summary>
    /// silentMode is a Func&lt;bool&gt;, so its value is read each time it is invoked rather than
    /// fixed when the session is created.
    /// </summary>
    public delegate INavSession NavSessionFactory(Guid routeId, IVehicleStatus vehicleStatus, Func<bool> silentMode);

    public interface INavSession : IDisposable
    {
        Guid Id { get; }

        NavStatus NavStatus { get; }

        IGps Gps { get; set; }

        NavStartPointState Navigate(RouteArgs routeArgs);

        void Stop();

        double GetTotalDistanceRemaining(DistanceUnit distanceUnit);

        void AnnounceCurrentInstruction();

        void AnnounceNextInstruction();

        void AnnouncePendingSiteNote();

        void Initialize();

        void UpdateNavStatus();
    }
}
