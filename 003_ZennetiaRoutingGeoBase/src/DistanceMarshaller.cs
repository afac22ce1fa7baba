/*
 * Turns an engine distance into a routing distance by picking the unit from its unit system,
 * passing the numeric value through unchanged.
 */
using System;
using Zennetia.GeoBase.Navigation;
using DistanceValue = Zennetia.GeoBase.Routing.DistanceValue;

namespace Zennetia.Routing.GeoBase
{
	internal class DistanceMarshaller
	{
		public Distance FromGeoBase(DistanceValue gbDistance)
		{
			// Both imperial systems hold miles and Unknown holds metres (DistanceValue's primary
			// units); any other unlisted unit throws.
			switch (gbDistance.Units)
			{
				case Zennetia.GeoBase.Navigation.UnitSystem.ImperialFeet:
					return new Distance(Distance.Unit.Miles, gbDistance.Value);
				case Zennetia.GeoBase.Navigation.UnitSystem.Metric:
					// Metric values are taken as kilometres, so a value of 3 becomes 3 km;
					// unlisted unit systems throw InvalidCastException naming the system.
					return new Distance(Distance.Unit.Kilometers, gbDistance.Value);
				case Zennetia.GeoBase.Navigation.UnitSystem.ImperialYards:
					return new Distance(Distance.Unit.Miles, gbDistance.Value);
				case Zennetia.GeoBase.Navigation.UnitSystem.Unknown:
					return new Distance(Distance.Unit.Meters, gbDistance.Value);
				default:
					throw new InvalidCastException("Unhandled unit system: " + gbDistance.Units);
			}
		}
	}
}
