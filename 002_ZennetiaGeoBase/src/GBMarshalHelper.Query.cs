using System;
using Zennetia.GeoBase.Concurrency;
using Zennetia.GeoBase.RegionalSpeedLimits;
using Zennetia.GeoBase.Routing;

namespace Zennetia.GeoBase
{
	// Data queries over the map data.
	internal partial class GBMarshalHelper
	{
		internal static Street QueryStreet(FeatureInfo street)
		{
			throw new NotImplementedException("issue 10");
		}

		internal static Street[] QueryStreets(Rectangle rect, StreetType type, CancellationToken token)
		{
			throw new NotImplementedException("issue 10");
		}

		internal static Street[] QueryStreets(LatLon[] points, StreetType type, CancellationToken token)
		{
			throw new NotImplementedException("issue 10");
		}

		internal static Polygon[] QueryPolygons(BoundingBox bbox, string tableName, double simplificationLevel, CancellationToken token)
		{
			throw new NotImplementedException("issue 10");
		}

		internal static Polygon[] FindNearestPolygons(LatLon location, string tableName, double simplificationLevel, CancellationToken token)
		{
			throw new NotImplementedException("issue 10");
		}

		internal static PointFeature[] QueryPoints(BoundingBox bbox, string tableName, uint population, CancellationToken token)
		{
			throw new NotImplementedException("issue 10");
		}

		internal static PointFeature[] FindNearestPoints(LatLon location, string tableName, uint minPopulation, double maxDistanceMeters, CancellationToken token)
		{
			throw new NotImplementedException("issue 10");
		}

		internal static PointAddress[] QueryPointAddressesDisplay(BoundingBox bbox)
		{
			throw new NotImplementedException("issue 10");
		}

		internal static PointAddress[] GetLinkPointAddresses(ulong linkId, Country country)
		{
			throw new NotImplementedException("issue 10");
		}

		internal static Line[] QueryLines(BoundingBox bbox, string tableName, double simpMeters, CancellationToken token)
		{
			throw new NotImplementedException("issue 10");
		}

		internal static Line[] FindNearestLines(LatLon location, string tableName, double simpMeters, CancellationToken token)
		{
			throw new NotImplementedException("issue 10");
		}

		internal static Line[] QueryCustomLines(uint[] positions, string tableName, uint repositoryId, double simpMeters, CancellationToken token)
		{
			throw new NotImplementedException("issue 10");
		}

		internal static PointFeature[] QueryCustomPoints(uint[] positions, string tableName, uint repositoryId, CancellationToken token)
		{
			throw new NotImplementedException("issue 10");
		}

		internal static Polygon[] QueryCustomPolygons(uint[] positions, string tableName, uint repositoryId, double simpMeters, CancellationToken token)
		{
			throw new NotImplementedException("issue 10");
		}

		internal static ConstraintLinks[] QueryConstraintsAtPoint(LatLon point)
		{
			throw new NotImplementedException("issue 10");
		}

		internal static LabelFeature[] QueryLabelFeatures(BoundingBox bbox, string tableName, double simpMeters, CancellationToken token)
		{
			throw new NotImplementedException("issue 10");
		}

		internal static RampEnds[] QueryRampEnds(BoundingBox bbox)
		{
			throw new NotImplementedException("issue 10");
		}

		internal static SpeedLimit GetSpeedLimit(LatLon location, double heading, VehicleSpec spec, RegionalSpeedLimitProfile limits, DateTime time)
		{
			throw new NotImplementedException("issue 10");
		}

		internal static SpeedLimit GetSpeedLimit(FeatureInfo street, uint linkNo, bool forwards, VehicleSpec spec, RegionalSpeedLimitProfile limits, DateTime time)
		{
			throw new NotImplementedException("issue 10");
		}

		/// <summary>The native form of a regional speed limit profile (its JSON).</summary>
		internal static IntPtr GetRegionalSpeedProfile(string json)
		{
			throw new NotImplementedException("issue 10");
		}
	}
}
