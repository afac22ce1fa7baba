using System;
using Zennetia.GeoBase.Concurrency;
namespace Zennetia.GeoBase.Routing
{
	/// <summary>
	/// Calculates travel times and distances between route stops.
	/// </summary>
	public interface IRouteMatrix : IDisposable
	{
		/// <summary>Adds the stop to the matrix.</summary>
		int AddStop(RouteStop newStop);

		/// <summary>Adds the stops to the matrix.</summary>
		int[] AddStops(RouteStop[] newStops);

		/// <summary>Gets the distances to other stops.</summary>
		double[] Distances(int stopNumber, int maxStops, LinkCost maxCost);

		/// <summary>
		/// Forces recalculation of network from disk.
		/// </summary>
		void RecalculateFull();

		/// <summary>Gets the stops.</summary>
		RouteStop[] Stops { get; }

		/// <summary>Gets the times to other stops.</summary>
		double[] Times(int stopNumber, int maxStops, LinkCost maxCost);

		/// <summary>Sets the strategy.</summary>
		RoutingStrategy Strategy { set; }

		/// <summary>Sets the vehicle specifications.</summary>
		VehicleSpec VehicleSpec { get; set; }

		/// <summary>Obey the constraints.</summary>
		bool ObeyConstraints { set; }

		/// <summary>Sets the current time.</summary>
		DateTime CurrentTime { set; }

		/// <summary>Sets the locations to calculate.</summary>
		LatLon[] LocationsToCalculate { set; }
	}
}
