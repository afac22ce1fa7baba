using System;
using System.Collections.Generic;
using Zennetia.GeoBase.Concurrency;
using Zennetia.GeoBase.Routing;

namespace Zennetia.GeoBase.Internal.Routing.ContractionHierarchy
{
	/// <summary>
	/// The directions the path service gives for a route, with its reply.
	/// </summary>
	[Unobfuscated]
	internal class ContractionHierarchyDirections
	{
		public Directions Directions { get; private set; }

		public PathResponse PathResponse { get; private set; }

		ContractionHierarchyDirections()
		{
			Directions = new Directions();
		}

		/// <summary>
		/// Asks the path service at hostName:port for the route through the route's stops, with
		/// its path and violations: the directions hold the path of the first route's legs, and
		/// no points when it has none.
		/// </summary>
		public ContractionHierarchyDirections(LocalRoute route, string hostName, int port, TimeSpan timeout, Dictionary<string, object> clientProperties, ICancellationStatus cancellationToken)
		{
			object customerId = null;
			if (clientProperties != null)
				clientProperties.TryGetValue("CustomerId", out customerId);
			var stops = ArrayUtils.Concat(new[] { route.Start }, route.Stops, new[] { route.End });
			new Client(hostName, port, timeout, clientProperties).PerformRequest(new PathRequest
			{
				Json = V2Encoding.GetPathRequestJson(route.Strategy, route.VehicleSpec, route.CurrentTime, customerId as long?, true, true, stops),
				OnResponse = response => PathResponse = response,
			}, cancellationToken);

			var points = new List<LatLon>();
			foreach (var leg in PathResponse.Routes[0].Legs ?? new List<PathResponse.RouteLeg>())
				foreach (var point in leg.Path ?? new List<LatLon>())
					if (points.Count == 0 || !points[points.Count - 1].EqualsNoZ(point))
						points.Add(point);
			Directions = new Directions();
			Directions.SetPoints(points.ToArray());
		}

		/// <summary>A path request: its JSON, and the reply handed on unless it is an error.</summary>
		class PathRequest : Request
		{
			public Nii.JSON.JSONObject Json;
			public Action<PathResponse> OnResponse;

			internal override Nii.JSON.JSONObject ToJson()
			{
				return Json;
			}

			internal override void ProcessResponseStream(ResponseStream response)
			{
				PathResponse pathResponse = V2Encoding.GetPathResponseFromJson(ReadJson(response));
				if (pathResponse.Error != null)
					throw new Exceptions.InternalRoutingException(pathResponse.Error.Message);
				OnResponse(pathResponse);
			}
		}

		/// <summary>No route: empty directions and no reply.</summary>
		public static ContractionHierarchyDirections Empty()
		{
			return new ContractionHierarchyDirections();
		}
	}
}
