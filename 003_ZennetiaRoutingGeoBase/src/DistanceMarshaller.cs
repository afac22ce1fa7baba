using System;
using Zennetia.GeoBase.Navigation;
using DistanceValue = Zennetia.GeoBase.Routing.DistanceValue;

namespace Zennetia.Routing.GeoBase
{
	internal class DistanceMarshaller
	{
		public Distance FromGeoBase(DistanceValue gbDistance)
		{
			// ImperialFeetAndMiles and Unknown are both read as metres; any other unlisted unit
			// throws.
			switch (gbDistance.Units)
			{
				case UnitSystem.Imperial:
					return new Distance(Distance.Unit.Mile, gbDistance.Value);
				case UnitSystem.Metric:
					return new Distance(Distance.Unit.Kilometre, gbDistance.Value);
				case UnitSystem.ImperialFeetAndMiles:
				case UnitSystem.Unknown:
					return new Distance(Distance.Unit.Meter, gbDistance.Value);
				default:
					throw new InvalidCastException("Unhandled unit system: " + gbDistance.Units);
			}
		}
	}
}
