using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Zennetia.GeoBase.Exceptions;
using Zennetia.GeoBase.Internal.Routing.ContractionHierarchy;
using Zennetia.GeoBase.Nii.JSON;
using Zennetia.GeoBase.Routing;

namespace Zennetia.GeoBase.Internal.Routing.Navigo
{
	/// <summary>
	/// Asks a Navigo service for the route through stops and hands the directions of its reply to
	/// a callback. The request names the caller's configuration and its password and lists the
	/// stops as the path service takes them: {"ConfigId", "Password", "Stops"}; the reply is the
	/// path service's (V2Encoding): an error, or the route's legs with their time, distance and
	/// path.
	/// </summary>
	internal class NavigoRouteRequest : INavigoRequest
	{
		readonly RouteStop[] _stops;
		readonly string _configId;
		readonly string _password;
		readonly Action<Directions> _onDirections;

		public NavigoRouteRequest(RouteStop[] stops, string configId, string password, Action<Directions> onDirections)
		{
			_stops = stops;
			_configId = configId;
			_password = password;
			_onDirections = onDirections;
		}

		public int Timeout { get; set; }

		public void WriteToStream(Stream stream)
		{
			JSONObject json = new JSONObject();
			json.put("ConfigId", _configId);
			json.put("Password", _password);
			json.put("Stops", V2Encoding.EncodeStops(_stops));
			byte[] bytes = Encoding.UTF8.GetBytes(json.ToString());
			stream.Write(bytes, 0, bytes.Length);
		}

		/// <summary>
		/// Directions with the route's path, leg times and leg distances; an error in the reply
		/// throws.
		/// </summary>
		public void ProcessResponseStream(Stream stream)
		{
			PathResponse response;
			using (var reader = new StreamReader(stream, Encoding.UTF8, true, 4096, true))
				response = V2Encoding.GetPathResponseFromJson(new JSONObject(reader.ReadToEnd()));
			if (response.Error != null)
				throw new InternalRoutingException(response.Error.Message);

			Directions directions = new Directions();
			List<LatLon> points = new List<LatLon>();
			List<PathResponse.RouteLeg> legs = response.Routes[0].Legs;
			for (int i = 0; i < legs.Count; i++)
			{
				directions.UpdateTimesAndDistances(i, legs[i].Duration, legs[i].DistanceMeters, DistanceUnit.METERS);
				foreach (LatLon point in legs[i].Path ?? new List<LatLon>())
					if (points.Count == 0 || !points[points.Count - 1].EqualsNoZ(point))
						points.Add(point);
			}
			directions.SetPoints(points.ToArray());
			_onDirections(directions);
		}
	}
}
