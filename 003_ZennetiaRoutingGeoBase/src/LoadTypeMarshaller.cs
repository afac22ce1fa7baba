using System;
using Zennetia.Routing.Constraints;

namespace Zennetia.Routing.GeoBase
{
	/// <summary>
	/// Converts load types in both directions. Each case in one method has a matching reverse case
	/// in the other, so round trips keep the value.
	/// </summary>
	internal class LoadTypeMarshaller
	{
		public Zennetia.GeoBase.Routing.LoadType ToGeoBase(LoadType loadType)
		{
			switch (loadType)
			{

				case LoadType.Express:
					return Zennetia.GeoBase.Routing.LoadType.loExpress;
				case LoadType.BicycleMinimumRatio:
					return Zennetia.GeoBase.Routing.LoadType.loBicycleMinimumRatio;
				// Impassable corresponds to the engine's passability class, and FromGeoBase maps
				// it back the same way.
				case LoadType.Impassable:
					return Zennetia.GeoBase.Routing.LoadType.loPassabilityClass;
				case LoadType.RestrictedSpeedClass:
					return Zennetia.GeoBase.Routing.LoadType.loRestrictedSpeedClass;
				case LoadType.RouteType:
					return Zennetia.GeoBase.Routing.LoadType.loRouteType;
				case LoadType.ThroughClass:
					return Zennetia.GeoBase.Routing.LoadType.loThroughClass;
				case LoadType.UnitRestricted:
					return Zennetia.GeoBase.Routing.LoadType.loUnitRestricted;
				case LoadType.VehicleRestricted:
					return Zennetia.GeoBase.Routing.LoadType.loVehicleRestricted;

				case LoadType.AccessIndustrial:
					return Zennetia.GeoBase.Routing.LoadType.loAccessIndustrial;
				case LoadType.AccessRestricted:
					return Zennetia.GeoBase.Routing.LoadType.loAccessRestricted;
				case LoadType.CarryClass:
					return Zennetia.GeoBase.Routing.LoadType.loCarryClass;
				case LoadType.CountMaximum:
					return Zennetia.GeoBase.Routing.LoadType.loCountMaximum;
				case LoadType.CountMinimum:
					return Zennetia.GeoBase.Routing.LoadType.loCountMinimum;
				case LoadType.LimitedAccess:
					return Zennetia.GeoBase.Routing.LoadType.loLimitedAccess;
				case LoadType.MinimumRatio:
					return Zennetia.GeoBase.Routing.LoadType.loMinimumRatio;
				case LoadType.RoadCategory:
					return Zennetia.GeoBase.Routing.LoadType.loRoadCategory;
				case LoadType.RoadClass:
					return Zennetia.GeoBase.Routing.LoadType.loRoadClass;
				case LoadType.RoadDivision:
					return Zennetia.GeoBase.Routing.LoadType.loRoadDivision;
				case LoadType.WeightMaximum:
					return Zennetia.GeoBase.Routing.LoadType.loWeightMaximum;
				case LoadType.WeightMinimum:
					return Zennetia.GeoBase.Routing.LoadType.loWeightMinimum;

				case LoadType.None:
					return Zennetia.GeoBase.Routing.LoadType.loNone;

				// Any load type not listed, in either direction, throws InvalidCastException.
				default:
					var name = Enum.GetName(typeof(LoadType), loadType);
					throw new InvalidCastException("Unhandled enumeration: " + name);
			}
		}

		public LoadType FromGeoBase(Zennetia.GeoBase.Routing.LoadType gbLoadType)
		{
			switch (gbLoadType)
			{

				case Zennetia.GeoBase.Routing.LoadType.loExpress:
					return LoadType.Express;
				case Zennetia.GeoBase.Routing.LoadType.loBicycleMinimumRatio:
					return LoadType.BicycleMinimumRatio;
				case Zennetia.GeoBase.Routing.LoadType.loPassabilityClass:
					return LoadType.Impassable;
				case Zennetia.GeoBase.Routing.LoadType.loRestrictedSpeedClass:
					return LoadType.RestrictedSpeedClass;
				case Zennetia.GeoBase.Routing.LoadType.loRouteType:
					return LoadType.RouteType;
				case Zennetia.GeoBase.Routing.LoadType.loThroughClass:
					return LoadType.ThroughClass;
				case Zennetia.GeoBase.Routing.LoadType.loUnitRestricted:
					return LoadType.UnitRestricted;
				case Zennetia.GeoBase.Routing.LoadType.loVehicleRestricted:
					return LoadType.VehicleRestricted;

				case Zennetia.GeoBase.Routing.LoadType.loAccessIndustrial:
					return LoadType.AccessIndustrial;
				case Zennetia.GeoBase.Routing.LoadType.loAccessRestricted:
					return LoadType.AccessRestricted;
				case Zennetia.GeoBase.Routing.LoadType.loCarryClass:
					return LoadType.CarryClass;
				case Zennetia.GeoBase.Routing.LoadType.loCountMaximum:
					return LoadType.CountMaximum;
				case Zennetia.GeoBase.Routing.LoadType.loCountMinimum:
					return LoadType.CountMinimum;
				case Zennetia.GeoBase.Routing.LoadType.loLimitedAccess:
					return LoadType.LimitedAccess;
				case Zennetia.GeoBase.Routing.LoadType.loMinimumRatio:
					return LoadType.MinimumRatio;
				case Zennetia.GeoBase.Routing.LoadType.loRoadCategory:
					return LoadType.RoadCategory;
				case Zennetia.GeoBase.Routing.LoadType.loRoadClass:
					return LoadType.RoadClass;
				case Zennetia.GeoBase.Routing.LoadType.loRoadDivision:
					return LoadType.RoadDivision;
				case Zennetia.GeoBase.Routing.LoadType.loWeightMaximum:
					return LoadType.WeightMaximum;
				case Zennetia.GeoBase.Routing.LoadType.loWeightMinimum:
					return LoadType.WeightMinimum;

				case Zennetia.GeoBase.Routing.LoadType.loNone:
					return LoadType.None;

				default:
					var name = Enum.GetName(typeof(Zennetia.GeoBase.Routing.LoadType), gbLoadType);
					throw new InvalidCastException("Unhandled enumeration: " + name);
			}
		}
	}
}
