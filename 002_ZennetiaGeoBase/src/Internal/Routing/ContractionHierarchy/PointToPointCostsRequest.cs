using System;
using Zennetia.GeoBase.InternalAPI.Routing;
using Zennetia.GeoBase.Nii.JSON;
using Zennetia.GeoBase.Routing;

namespace Zennetia.GeoBase.Internal.Routing.ContractionHierarchy
{
	/// <summary>
	/// Asks the path service for the legs between consecutive stops and hands the reply to a
	/// handler.
	/// </summary>
	[Unobfuscated]
	internal class PointToPointCostsRequest : Request
	{
		readonly RouteStop[] _stops;
		readonly RoutingStrategy _strategy;
		readonly VehicleSpec _vehicleSpec;
		readonly Action<PathResponse> _handler;
		readonly DateTime _startTime;
		readonly long? _customerId;
		readonly CostType[] _costTypes;

		public PointToPointCostsRequest(RouteStop[] stops, RoutingStrategy strategy, VehicleSpec vehicleSpec, Action<PathResponse> handler, DateTime startTime, long? customerId, CostType[] costTypes)
		{
			_stops = stops;
			_strategy = strategy;
			_vehicleSpec = vehicleSpec;
			_handler = handler;
			_startTime = startTime;
			_customerId = customerId;
			_costTypes = costTypes;
		}

		internal override JSONObject ToJson()
		{
			// The two false flags leave out the path and violations that the directions request
			// asks for, so only the leg figures come back.
			return V2Encoding.GetPathRequestJson(_strategy, _vehicleSpec, _startTime, _customerId, false, false, _stops);
		}

		internal override void ProcessResponseStream(ResponseStream response)
		{
			PathResponse pathResponse = V2Encoding.GetPathResponseFromJson(ReadJson(response));
			// Throwing here means the handler only ever sees replies without a top-level error.
			if (pathResponse.Error != null)
				throw new Exceptions.InternalRoutingException(pathResponse.Error.Message);
			_handler(pathResponse);
		}
	}
}
