/*
 * Fits GPS traces to roads for a vehicle and routing strategy. The plain form returns a path.
 * Given per-point odometer deltas, the second form also splits on-street from off-street distance.
 * In both calls the points come last, as params.
 */
using System;
using Zennetia.Routing.Vehicle;
using Zennetia.Routing.Internal;
using System.Threading;

namespace Zennetia.Routing
{
	public interface IHistoryFitter
	{
		IPath GetFittedHistory(IRoutingStrategy routingStrategy, IVehicle vehicle, DateTimeOffset routeStartTimestamp, string customerId, string driverId, string unitId, string requestId, string useCase, CancellationToken cancellationToken, params IGpsPoint[] gpsPoints);
		IFittedPath GetFittedHistoryWithOnOffStreetDistance(IRoutingStrategy routingStrategy, IVehicle vehicle, DateTimeOffset routeStartTimestamp, string customerId, string driverId, string unitId, string requestId, string useCase, CancellationToken cancellationToken, params IGpsPointWithDeltaOdometer[] gpsPoints);
	}
}
