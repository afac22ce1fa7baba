/*
 * Reverse geocodes the vehicle's location into a full street address, or returns null when the
 * location is invalid. The geocoder call runs through the given execution context.
 */
using Zennetia.GeoBase;
using Zennetia.GeoBase.Navigation;

namespace Zennetia.Navigation
{
	public static class StreetAddressResolver
	{
		// For vehicle positions, the max distance from the vehicle position to the road to consider it valid.
		private const double _maxStreetDistanceMeters = 500;

		public static GeoCodeFull ResolveStreetAddress(VehiclePosition vehiclePosition, bool useHeading, IExecutionContext rgcExecutionContext)
		{
			LatLon loc = vehiclePosition.Position.location;
			GeoCodeFull streetAddress = null;

			if (loc.IsValid)
			{
				ReverseGeoCodeArgs rgcArgs = new ReverseGeoCodeArgs(loc)
				{
					MaxDistance = MathUtil.ConvertUnits(_maxStreetDistanceMeters, DistanceUnit.METERS, DistanceUnit.FEET),
					CrossStreetDist = 0.0,
					UseRoadWidth = true,
					Global = false
				};

				// Heading and speed are passed only when the caller asks for them and the vehicle
				// is above its moving threshold. A parked vehicle is matched by location alone.
				if (useHeading && vehiclePosition.IsMoving())
				{
					rgcArgs.Heading = vehiclePosition.Position.heading;
					rgcArgs.Speed = vehiclePosition.Position.speed;
				}

				streetAddress = rgcExecutionContext.Execute(() => GeoCoder.ReverseGeoCodeFull(rgcArgs));
			}

			return streetAddress;
		}
	}
}
