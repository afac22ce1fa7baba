using System;

namespace Zennetia.GeoBase.Routing
{
	/// <summary>
	/// The matrix RouteMatrix drives on the local path (LocalRouteMatrix), including where its
	/// contraction-hierarchy server is.
	/// </summary>
	internal interface IContractionHierarchyConfigurableRouteMatrix : IDisposable
	{
		int AddStop(RouteStop newStop);
		int[] AddStops(RouteStop[] newStops);
		void RecalculateFull();
		RouteStop[] Stops { get; }
		double[] Times(int stopNumber, int maxStops, LinkCost maxCost);
		double[] Distances(int stopNumber, int maxStops, LinkCost maxCost);
		RoutingStrategy Strategy { set; }
		DateTime CurrentTime { get; set; }
		VehicleSpec VehicleSpec { get; set; }
		bool ObeyConstraints { set; }
		LatLon[] LocationsToCalculate { set; }
		string ContractionHierarchyServerHostName { get; set; }
		int ContractionHierarchyServerPort { get; set; }
	}
}
