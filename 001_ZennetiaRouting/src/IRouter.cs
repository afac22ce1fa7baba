/*
 * Routing contracts. IPath describes a computed route, IResolvable wraps a setting that may be
 * unset, and IRouter offers three queries of growing detail over the same ordered stops.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Zennetia.Routing.Vehicle;
using System.Threading;

namespace Zennetia.Routing
{
	public interface IPath
	{
		IEnumerable<Zennetia.GeoBase.LatLon> Points { get; }
		TimeAndDistance TotalTimeAndDistance { get; }
		IEnumerable<TimeAndDistance> StopToStopTimeAndDistances { get; }
		IEnumerable<PathSegment> StopToStopSegments { get; }
		DateTimeOffset StartTimestamp { get; }
	}

	/// <summary>
	/// Read ResolvedValue only when IsResolved is true. GetResolvedValueOrDefault covers the unset
	/// case.
	/// </summary>
	public interface IResolvable<T>
	{
		bool IsResolved { get; }

		T ResolvedValue { get; }

		/// <summary>
		/// Gets the resolved value when there is one, otherwise returns the given default value.
		/// </summary>
		T GetResolvedValueOrDefault(T defaultValue);
	}

	/// <summary>
	/// All three calls share the strategy, start time, caller and request ids, use case,
	/// cancellation token and stops. Only GetDirections also takes a unit system and a culture for
	/// the instructions.
	/// </summary>
	public interface IRouter
	{
		ITimeAndDistance GetTotalTimeAndDistance(IRoutingStrategy routingStrategy, DateTimeOffset routeStartTimestamp, string customerId, string driverId, string unitId, string requestId, string useCase, CancellationToken cancellationToken, params IRouteStop[] stops);
		IPath GetPath(IRoutingStrategy routingStrategy, DateTimeOffset routeStartTimestamp, string customerId, string driverId, string unitId, string requestId, string useCase, CancellationToken cancellationToken, params IRouteStop[] stops);
		IDirections GetDirections(IRoutingStrategy routingStrategy, DateTimeOffset routeStartTimestamp, UnitSystem unitSystem, CultureInfo culture, string customerId, string driverId, string unitId, string requestId, string useCase, CancellationToken cancellationToken, params IRouteStop[] stops);
	}
}
