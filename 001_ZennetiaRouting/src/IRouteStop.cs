/*
 * A route stop: its location, a description and the vehicle leaving it.
 */
using Zennetia.Routing.Vehicle;

namespace Zennetia.Routing
{
	public interface IRouteStop
	{
		Zennetia.GeoBase.LatLon Location { get; }
		string Description { get; }
		IVehicle OutboundVehicle { get; }
	}
}
