/*
 * Vehicle profile for routing in which every attribute is resolvable, so any type, dimension,
 * count, weight or load list may be unset. Callers test IsResolved before use.
 */
using System.Collections.Generic;

namespace Zennetia.Routing.Vehicle
{
	public interface IVehicle
	{
		IResolvable<VehicleType> Type { get; }
		IResolvable<Distance> Height { get; }
		IResolvable<Distance> Length { get; }
		IResolvable<Distance> Width { get; }
		IResolvable<Distance> KingpinToLastAxle { get; }
		IResolvable<int> NumberOfAxles { get; }
		IResolvable<int> NumberOfTrailers { get; }
		IResolvable<int> NumberOfWheels { get; }
		IResolvable<Weight> GrossWeight { get; }
		IResolvable<Weight> UnladenWeight { get; }
		IResolvable<IEnumerable<ILoadSpec>> Loads { get; }
	}
}
