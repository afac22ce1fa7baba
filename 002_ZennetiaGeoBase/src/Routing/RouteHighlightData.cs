using System;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Routing
{
	/// <summary>
	/// What a GeoStream server needs to highlight a route (RouteHighlightDataSurrogate writes it):
	/// the stops, or the URL of data that holds them, the strategy and the departure time.
	/// </summary>
	[Unobfuscated]
	internal class RouteHighlightData
	{
		public string DataUrl;
		public RouteStop[] Stops;
		public RoutingStrategy Strategy;
		public DateTime CurrentTime;

		public RouteHighlightData()
		{
		}

		public RouteHighlightData(RouteBase route)
		{
			DataUrl = string.Empty;
			Stops = route.Stops;
			Strategy = route.Strategy;
			CurrentTime = route.CurrentTime;
		}

		public RouteHighlightData(string dataUrl, RoutingStrategy strategy, string[] customRoutingAccessKeys)
		{
			DataUrl = dataUrl;
			Stops = new RouteStop[0];
			Strategy = strategy;
			CurrentTime = DateTime.Now;
			if (customRoutingAccessKeys != null)
				Strategy.CustomRoutingAccessKeys = new Set<string>(customRoutingAccessKeys);
		}
	}
}
