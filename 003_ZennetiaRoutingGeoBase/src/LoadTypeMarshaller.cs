/*
 * Translates load types in both directions between the routing model and the engine. The two
 * switches are mirror images: each of the 21 listed values maps to its corresponding engine value
 * and back, with NonHazardous paired with the engine's None. A round trip through ToGeoBase and
 * FromGeoBase therefore returns the starting value. Any value equal to no case, a combination of
 * values included, reaches the default and throws InvalidCastException.
 */
using System;
using Zennetia.Routing.Constraints;

namespace Zennetia.Routing.GeoBase
{
	internal class LoadTypeMarshaller
	{
		public Zennetia.GeoBase.Routing.LoadType ToGeoBase(LoadType loadType)
		{
			switch (loadType)
			{

				case LoadType.Hazardous:
					return Zennetia.GeoBase.Routing.LoadType.Hazardous;
				case LoadType.Agricultural:
					return Zennetia.GeoBase.Routing.LoadType.Agricultural;
				// HazmatI corresponds to the engine's Hazmat_I, and FromGeoBase maps
				// it back the same way.
				case LoadType.HazmatI:
					return Zennetia.GeoBase.Routing.LoadType.Hazmat_I;
				case LoadType.BuildingMaterials:
					return Zennetia.GeoBase.Routing.LoadType.BuildingMaterials;
				case LoadType.NaturalResource:
					return Zennetia.GeoBase.Routing.LoadType.NaturalResource;
				case LoadType.SanitaryWaste:
					return Zennetia.GeoBase.Routing.LoadType.SanitaryWaste;
				case LoadType.GoodsHarmfulToWater:
					return Zennetia.GeoBase.Routing.LoadType.GoodsHarmfulToWater;
				case LoadType.Coal:
					return Zennetia.GeoBase.Routing.LoadType.Coal;

				case LoadType.Hazmat1:
					return Zennetia.GeoBase.Routing.LoadType.Hazmat_1;
				case LoadType.Hazmat2:
					return Zennetia.GeoBase.Routing.LoadType.Hazmat_2;
				case LoadType.Hazmat3:
					return Zennetia.GeoBase.Routing.LoadType.Hazmat_3;
				case LoadType.Hazmat4:
					return Zennetia.GeoBase.Routing.LoadType.Hazmat_4;
				case LoadType.Hazmat5:
					return Zennetia.GeoBase.Routing.LoadType.Hazmat_5;
				case LoadType.Hazmat6:
					return Zennetia.GeoBase.Routing.LoadType.Hazmat_6;
				case LoadType.Hazmat7:
					return Zennetia.GeoBase.Routing.LoadType.Hazmat_7;
				case LoadType.Hazmat8:
					return Zennetia.GeoBase.Routing.LoadType.Hazmat_8;
				case LoadType.Hazmat9:
					return Zennetia.GeoBase.Routing.LoadType.Hazmat_9;
				case LoadType.Forestry:
					return Zennetia.GeoBase.Routing.LoadType.Forestry;
				case LoadType.Sand:
					return Zennetia.GeoBase.Routing.LoadType.Sand;
				case LoadType.Gravel:
					return Zennetia.GeoBase.Routing.LoadType.Gravel;

				// NonHazardous has no engine value of its own and is sent as None, which
				// FromGeoBase turns back into NonHazardous.
				case LoadType.NonHazardous:
					return Zennetia.GeoBase.Routing.LoadType.None;

				// Enum.GetName returns null for an undefined or combined value, so the message
				// then shows no name.
				default:
					var name = Enum.GetName(typeof(LoadType), loadType);
					throw new InvalidCastException("Unhandled enumeration: " + name);
			}
		}

		/// <summary>
		/// Any case added to ToGeoBase needs its reverse here, or values converted out will throw
		/// when converted back.
		/// </summary>
		public LoadType FromGeoBase(Zennetia.GeoBase.Routing.LoadType gbLoadType)
		{
			switch (gbLoadType)
			{

				case Zennetia.GeoBase.Routing.LoadType.Hazardous:
					return LoadType.Hazardous;
				case Zennetia.GeoBase.Routing.LoadType.Agricultural:
					return LoadType.Agricultural;
				case Zennetia.GeoBase.Routing.LoadType.Hazmat_I:
					return LoadType.HazmatI;
				case Zennetia.GeoBase.Routing.LoadType.BuildingMaterials:
					return LoadType.BuildingMaterials;
				case Zennetia.GeoBase.Routing.LoadType.NaturalResource:
					return LoadType.NaturalResource;
				case Zennetia.GeoBase.Routing.LoadType.SanitaryWaste:
					return LoadType.SanitaryWaste;
				case Zennetia.GeoBase.Routing.LoadType.GoodsHarmfulToWater:
					return LoadType.GoodsHarmfulToWater;
				case Zennetia.GeoBase.Routing.LoadType.Coal:
					return LoadType.Coal;

				case Zennetia.GeoBase.Routing.LoadType.Hazmat_1:
					return LoadType.Hazmat1;
				case Zennetia.GeoBase.Routing.LoadType.Hazmat_2:
					return LoadType.Hazmat2;
				case Zennetia.GeoBase.Routing.LoadType.Hazmat_3:
					return LoadType.Hazmat3;
				case Zennetia.GeoBase.Routing.LoadType.Hazmat_4:
					return LoadType.Hazmat4;
				case Zennetia.GeoBase.Routing.LoadType.Hazmat_5:
					return LoadType.Hazmat5;
				case Zennetia.GeoBase.Routing.LoadType.Hazmat_6:
					return LoadType.Hazmat6;
				case Zennetia.GeoBase.Routing.LoadType.Hazmat_7:
					return LoadType.Hazmat7;
				case Zennetia.GeoBase.Routing.LoadType.Hazmat_8:
					return LoadType.Hazmat8;
				case Zennetia.GeoBase.Routing.LoadType.Hazmat_9:
					return LoadType.Hazmat9;
				case Zennetia.GeoBase.Routing.LoadType.Forestry:
					return LoadType.Forestry;
				case Zennetia.GeoBase.Routing.LoadType.Sand:
					return LoadType.Sand;
				case Zennetia.GeoBase.Routing.LoadType.Gravel:
					return LoadType.Gravel;

				case Zennetia.GeoBase.Routing.LoadType.None:
					return LoadType.NonHazardous;

				// Engine values without a case throw here instead of falling back to NonHazardous,
				// so a new engine load type must be added before it can be read.
				default:
					var name = Enum.GetName(typeof(Zennetia.GeoBase.Routing.LoadType), gbLoadType);
					throw new InvalidCastException("Unhandled enumeration: " + name);
			}
		}
	}
}
