/*
 * Defines navigation route calculators. The base interface tracks position, exposes the current
 * Directions with vehicle and message settings, and calculates or recalculates a route between two
 * stops. An async extension adds a readiness flag and an async recalculation. Two small interfaces
 * expose a path service connection and a route start time.
 */
using System;
using Zennetia.GeoBase.Concurrency;
using Zennetia.GeoBase.Internationalization;
using Zennetia.GeoBase.Routing;

namespace Zennetia.GeoBase.Navigation
{
    /// <summary>
    /// Calculates and recalculates routes for navigation.
    /// </summary>
    public interface IRouteCalculator : IDisposable
    {
        Directions Directions { get; }

        VehicleSpec VehicleSpec { get; set; }

        MessagesBundle MessagesBundle { get; set; }

        void UpdatePosition(Position pos);

        bool RecalculateRoute(RouteStop start, RouteStop dest, RoutingStrategy strategy, RouteProgress routeProgress);

        void CancelRouteCalculation();

        /// <summary>
        /// The CancellationToken here resolves to the library's Concurrency namespace, not
        /// System.Threading.
        /// </summary>
        bool CalculateRoute(RouteStop start, RouteStop dest, RoutingStrategy strategy, RouteProgress routeProgress,
            CancellationToken cancellationToken);
    }

    /// <summary>
    /// A route calculator that can recalculate routes asynchronously.
    /// </summary>
    public interface IAsyncRouteCalculator : IRouteCalculator, IDisposable
    {
        bool IsReady { get; }

        bool RecalculateRouteAsync(RouteStop start, RouteStop dest, RoutingStrategy strategy, RouteProgress routeProgress);
    }

    public interface IHasPathServiceConnector
    {
        PathServiceConnection PathServiceConnection { get; set; }
    }

    public interface IHasRouteStartTime
    {
        DateTime RouteStartTime { get; set; }
    }
}
