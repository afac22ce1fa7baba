/*
 * Attributes of one street: road flags, allowed vehicles, on-street status, functional class,
 * travel directions, names and administrative areas.
 */
using System.Collections.Generic;

namespace Zennetia.Routing {
	public interface IStreetInfo
	{
		IEnumerable<RoadFlags> Flags { get; }
		IEnumerable<VehicleType> AllowedVehicles { get; }

		bool OnStreet { get; }
		uint FunctionalClass { get; }
		bool TravelForward { get; }
		bool TravelBackward { get; }
		IEnumerable<string> Names { get; }
		string PrimaryName { get; }
		string City { get; }
		string Region { get; }
		string County { get; }
	}
}
