using System;
using System.IO;
using Zennetia.GeoBase.Routing;

namespace Zennetia.GeoBase.Internal.Routing.Navigo
{
	/// <summary>
	/// Asks a Navigo service for the route through stops and hands the directions of its reply to
	/// a callback.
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
			throw new NotImplementedException("issue 8");
		}

		public void ProcessResponseStream(Stream stream)
		{
			throw new NotImplementedException("issue 8");
		}
	}
}
