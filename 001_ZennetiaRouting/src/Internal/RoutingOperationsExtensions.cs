/*
 * Extension methods that unpack argument objects into the positional parameters of IRouter and
 * IHistoryFitter calls. Each operation has two overloads: one taking a request id and use case,
 * which spreads the argument fields in the callee's order with the cancellation token just before
 * the stops or GPS points, copied to an array as the last argument; and an obsolete one without
 * them, which forwards to the first with null for both.
 */
namespace Zennetia.Routing.Internal
{
    using System.Linq;
    using System.Threading;

    public static class RoutingOperationsExtensions
    {
        /// <summary>
        /// Forwards with null requestId and useCase.
        /// </summary>
        [System.Obsolete]
        public static ITimeAndDistance GetTotalTimeAndDistance(this IRouter router, RoutingArguments arguments, CancellationToken cancellationToken) =>
            router.GetTotalTimeAndDistance(arguments, null, null, cancellationToken);

        /// <summary>
        /// Stops are copied with ToArray because the router takes them as an array in last
        /// position, after the request id, use case and token.
        /// </summary>
        public static ITimeAndDistance GetTotalTimeAndDistance(this IRouter router, RoutingArguments arguments, string requestId, string useCase, CancellationToken cancellationToken) =>
            router.GetTotalTimeAndDistance(
                arguments.RoutingStrategy,
                arguments.RouteStartTimestamp,
                arguments.CustomerId,
                arguments.DriverId,
                arguments.UnitId,
                requestId,
                useCase,
                cancellationToken,
                arguments.Stops.ToArray()
            );

        /// <summary>
        /// Forwards with null requestId and useCase.
        /// </summary>
        [System.Obsolete]
        public static IPath GetPath(this IRouter router, RoutingArguments arguments, CancellationToken cancellationToken) =>
            router.GetPath(arguments, null, null, cancellationToken);

        public static IPath GetPath(this IRouter router, RoutingArguments arguments, string requestId, string useCase, CancellationToken cancellationToken) =>
            router.GetPath(
                arguments.RoutingStrategy,
                arguments.RouteStartTimestamp,
                arguments.CustomerId,
                arguments.DriverId,
                arguments.UnitId,
                requestId,
                useCase,
                cancellationToken,
                arguments.Stops.ToArray()
            );

        /// <summary>
        /// Forwards with null requestId and useCase.
        /// </summary>
        [System.Obsolete]
        public static IDirections GetDirections(this IRouter router, DirectionsArguments arguments, CancellationToken cancellationToken) =>
            router.GetDirections(arguments, null, null, cancellationToken);

        /// <summary>
        /// Directions also pass the unit system and culture, placed between the start time and the
        /// customer id.
        /// </summary>
        public static IDirections GetDirections(this IRouter router, DirectionsArguments arguments, string requestId, string useCase, CancellationToken cancellationToken) =>
            router.GetDirections(
                arguments.RoutingStrategy,
                arguments.RouteStartTimestamp,
                arguments.UnitSystem,
                arguments.Culture,
                arguments.CustomerId,
                arguments.DriverId,
                arguments.UnitId,
                requestId,
                useCase,
                cancellationToken,
                arguments.Stops.ToArray()
            );

        /// <summary>
        /// Forwards with null requestId and useCase.
        /// </summary>
        [System.Obsolete]
        public static IPath GetFittedHistory(this IHistoryFitter historyFitter, FittedHistoryArguments arguments, CancellationToken cancellationToken) =>
            historyFitter.GetFittedHistory(arguments, null, null, cancellationToken);

        /// <summary>
        /// History fitting passes the vehicle right after the strategy, and GPS points in place of
        /// stops as the last argument.
        /// </summary>
        public static IPath GetFittedHistory(this IHistoryFitter historyFitter, FittedHistoryArguments arguments, string requestId, string useCase, CancellationToken cancellationToken) =>
            historyFitter.GetFittedHistory(
                arguments.RoutingStrategy,
                arguments.Vehicle,
                arguments.RouteStartTimestamp,
                arguments.CustomerId,
                arguments.DriverId,
                arguments.UnitId,
                requestId,
                useCase,
                cancellationToken,
                arguments.GpsPoints.ToArray()
            );

        /// <summary>
        /// Forwards with null requestId and useCase.
        /// </summary>
        [System.Obsolete]
        public static IFittedPath GetFittedHistoryWithOnOffStreetDistance(this IHistoryFitter historyFitter, FittedHistoryOnOffStreetArguments arguments, CancellationToken cancellationToken) =>
            historyFitter.GetFittedHistoryWithOnOffStreetDistance(arguments, null, null, cancellationToken);

        /// <summary>
        /// Same argument order as GetFittedHistory, but takes the on/off-street arguments and
        /// returns an IFittedPath.
        /// </summary>
        public static IFittedPath GetFittedHistoryWithOnOffStreetDistance(this IHistoryFitter historyFitter, FittedHistoryOnOffStreetArguments arguments, string requestId, string useCase, CancellationToken cancellationToken) =>
            historyFitter.GetFittedHistoryWithOnOffStreetDistance(
                arguments.RoutingStrategy,
                arguments.Vehicle,
                arguments.RouteStartTimestamp,
                arguments.CustomerId,
                arguments.DriverId,
                arguments.UnitId,
                requestId,
                useCase,
                cancellationToken,
                arguments.GpsPoints.ToArray()
            );
    }
}
