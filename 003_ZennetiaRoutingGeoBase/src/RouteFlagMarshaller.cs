using System.Collections.Generic;
using Zennetia.GeoBase.Routing;
using Zennetia.Routing.Vehicle;

namespace Zennetia.Routing.GeoBase
{
	internal class RouteFlagMarshaller
	{
		/// <summary>
		/// Returns the flags lazily, in a fixed order; nothing is evaluated until the result is
		/// enumerated.
		/// </summary>
		public IEnumerable<RoadFlags> RoadFlagsFromGeoBase(RouteFlag gbFlags)
		{
			if (gbFlags.BRIDGE)
			{
				yield return RoadFlags.Bridge;
			}

			if (gbFlags.CONTRACC)
			{
				yield return RoadFlags.ControlledAccess;
			}

			// A ramp that also has an exit number is reported only as HighwayExitRamp, not as
			// HighwayEntranceRamp.
			if (gbFlags.RAMP)
			{
				if (!gbFlags.EXITNUMBER)
				{
					yield return RoadFlags.HighwayEntranceRamp;
				}
			}

			if (gbFlags.EXITNUMBER)
			{
				yield return RoadFlags.HighwayExitRamp;
			}

			if (gbFlags.INTERINTER)
			{
				yield return RoadFlags.IntersectionInternal;
			}

			// PedestrianFerry and VehicleFerry are only reported when FERRY_TYPE is not 'H'.
			if (gbFlags.FERRY_TYPE != 'H')
			{
				if (gbFlags.AR_PEDEST)
				{
					yield return RoadFlags.PedestrianFerry;
				}
			}

			if (gbFlags.PRIVATE)
			{
				yield return RoadFlags.Private;
			}

			if (gbFlags.ROUNDABOUT)
			{
				yield return RoadFlags.Roundabout;
			}

			if (gbFlags.TUNNEL)
			{
				yield return RoadFlags.Tunnel;
			}

			if (!gbFlags.PAVED)
			{
				yield return RoadFlags.Unpaved;
			}

			if (gbFlags.FERRY_TYPE != 'H')
			{
				if (gbFlags.AR_AUTO || gbFlags.AR_BUS || gbFlags.AR_CARPOOL
						|| gbFlags.AR_DELIV || gbFlags.AR_EMERVEH || gbFlags.AR_TAXIS
						|| gbFlags.AR_TRAFF || gbFlags.AR_TRUCK)
				{
					yield return RoadFlags.VehicleFerry;
				}
			}
		}

		/// <summary>
		/// Any truck access flag yields every truck type listed here. Unknown is returned only
		/// when no specific vehicle type matched but delivery, pedestrian or through-traffic access
		/// is set.
		/// </summary>
		public IEnumerable<VehicleType> VehicleTypesFromGeoBase(RouteFlag gbFlags)
		{
			var plainStreet = true;
			if (gbFlags.AR_AUTO || gbFlags.AR_CARPOOL)
			{
				yield return VehicleType.Automobile;
				plainStreet = false;
			}

			if (gbFlags.AR_BUS)
			{
				yield return VehicleType.Bus;
				plainStreet = false;
			}

			if (gbFlags.AR_EMERVEH)
			{
				yield return VehicleType.Emergency;
				plainStreet = false;
			}

			if (gbFlags.AR_TRUCK)
			{
				// Specific truck types can not be read from gbflags
				yield return VehicleType.StraightTruck;
				yield return VehicleType.StandardSingleTruck;
				yield return VehicleType.StandardDoubleTruck;
				yield return VehicleType.IntermediateDoubleTruck;
				yield return VehicleType.LongDoubleTruck;
				yield return VehicleType.StandardTripleTruck;
				plainStreet = false;
			}

			if (gbFlags.AR_TAXIS)
			{
				yield return VehicleType.Taxi;
				plainStreet = false;
			}

			if (plainStreet && (gbFlags.AR_DELIV || gbFlags.AR_PEDEST || gbFlags.AR_TRAFF))
			{
				yield return VehicleType.Unknown;
			}
		}
	}
}
