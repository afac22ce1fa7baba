using System;
using Zennetia.GeoBase.Concurrency;
using Zennetia.GeoBase.Exceptions;
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Repositories;
using Zennetia.GeoBase.Routing;
using Zennetia.GeoBase.Util;

namespace Zennetia.GeoBase
{
	/// <summary>
	///   Provides an interface for retrieving information from spatial databases.
	/// </summary>
	public class DataQuery
	{
		/// <summary>
		/// A simplification level of 0 is what every overload without a simplification argument
		/// passes down.
		/// </summary>
		internal const double NO_SIMPLIFICATION = 0;
		/// <summary>
		/// This is a UTC timestamp pattern with a literal Z suffix, for example
		/// 2000-01-02T03:04:05Z.
		/// </summary>
		internal const string UTCDateTimeFormat = "yyyy-MM-ddTHH:mm:ssZ";

		//
		// Vehicle Speed Limit
		//

		[Unobfuscated]
		public static SpeedLimit QuerySpeedLimit(LatLon location, VehicleSpec spec)
		{
			// Double.MaxValue is passed as the heading when the caller has none, and the current
			// UTC time is used as the time.
			return QuerySpeedLimit(location, Double.MaxValue, spec, DateTime.UtcNow);
		}

		[Unobfuscated]
		public static SpeedLimit QuerySpeedLimit(LatLon location, VehicleSpec spec, DateTime time)
		{
			// Double.MaxValue is passed as the heading when the caller has none.
			return QuerySpeedLimit(location, Double.MaxValue, spec, time);
		}

		/// <summary>
		/// Does not handle one-way roads until heading support is added to the GeoBase database.
		/// </summary>
		[Unobfuscated]
		public static SpeedLimit QuerySpeedLimit(LatLon location, double heading, VehicleSpec spec)
		{
			// The current UTC time is used, so time-dependent limits are evaluated for the moment
			// of the call.
			return QuerySpeedLimit(location, heading, spec, DateTime.UtcNow);
		}
		
		/// <summary>
		/// Does not handle one-way roads until heading support is added to the GeoBase database.
		/// </summary>
		[Unobfuscated]
		public static SpeedLimit QuerySpeedLimit(LatLon location, double heading, VehicleSpec spec, DateTime time)
		{
			// The active repository is checked on every call rather than cached. A repository
			// switch therefore takes effect on the next query. The same rule holds for every
			// routing method in this class.
			if (Repository.IsCurrentRepositoryGeoStream)
			{
				return RemoteDataQuery.QuerySpeedLimit(location, heading, spec, time);
			}

			return LocalDataQuery.QuerySpeedLimit(location, heading, spec, time);
		}

		/// <summary>
		/// Does not handle one-way roads until heading support is added to the GeoBase database.
		/// The speed limits passed in, limits, should be loaded for roads; either with LoadRoadRegSpeedLimits o
		/// LoadHighwaysRegSpeedLimits
		/// </summary>
		[Unobfuscated]
		public static SpeedLimit QuerySpeedLimit(LatLon location, double heading, VehicleSpec spec, DateTime time, Zennetia.GeoBase.RegionalSpeedLimits.RegionalSpeedLimitProfile limits)
		{
			if (Repository.IsCurrentRepositoryGeoStream)
			{
				// Custom regional limit profiles are only applied by the local data query. With
				// the streaming repository this overload always throws instead of falling back to
				// the default limits.
				throw new NotSupportedException(
					"Calling QueryVehicleSpeedLimit with a custom RegionalSpeedLimit is not supported when using a GeoStreamRepository");
			}

			return LocalDataQuery.QuerySpeedLimit(location, heading, spec, time, limits);
		}
		
		/// <summary>
		/// Looks up labels within a supplied bounding box
		/// </summary>
		[Unobfuscated]
		internal static LabelFeature[] QueryLabels(BoundingBox bbox, string tablename)
		{
			return QueryLabels(bbox, tablename, NO_SIMPLIFICATION);
		}

		/// <summary>
		/// Looks up labels within a supplied bounding box
		/// </summary>
		[Unobfuscated]
		internal static LabelFeature[] QueryLabels(BoundingBox bbox, string tablename, double simpMeters)
		{
			return QueryLabels(bbox, tablename, simpMeters, new CancellationToken());
		}

		/// <summary>
		/// Looks up labels within a supplied bounding box
		/// </summary>
		[Unobfuscated]
		internal static LabelFeature[] QueryLabels(BoundingBox bbox, string tablename, double simpMeters, CancellationToken token)
		{
			if (Repository.IsCurrentRepositoryGeoStream)
			{
				// The remote source has no label data through this method, so it gives an empty
				// array rather than throwing. Callers therefore cannot tell "no labels here" apart
				// from "labels unavailable".
				return new LabelFeature[0];
			}

			return LocalDataQuery.QueryLabels(bbox, tablename, simpMeters, token);
		}

		/// <summary>
		/// Returns a location corrected to a nearby road or nearby street number.
		/// </summary>
		/// <param name="location">The location to be corrected.</param>
		/// <returns>The location corrected to the nearby roads.</returns>
		public static CorrectedLocation GetCorrectedLocation(LatLon location, string address)
		{
			if (Repository.IsCurrentRepositoryGeoStream)
			{
				return RemoteDataQuery.GetCorrectedLocation(location, address);
			}

			return LocalDataQuery.GetCorrectedLocation(location, address);
		}
		/// <summary>
		/// Returns a location corrected to a nearby road or nearby street 
		/// </summary>
		/// <param name="location">The location to be corrected.</param>
		/// <returns>The location corrected to the nearby roads.</returns>
		public static CorrectedLocation GetCorrectedLocation(LatLon location, string streetNumber, string streetName)
		{
			if (Repository.IsCurrentRepositoryGeoStream)
			{
				return RemoteDataQuery.GetCorrectedLocation(location, streetNumber, streetName);
			}

			return LocalDataQuery.GetCorrectedLocation(location, streetNumber, streetName);
		}

		/// <summary>
		/// Find all the streets in a bounding box and subsequently see if they are within range.
		/// </summary>
		/// <param name="bbox">The bounding box to search in.</param>
		/// <returns>The found streets.</returns>
		public static Street[] QueryStreets(BoundingBox bbox, StreetType type)
		{
			return QueryStreets(bbox, type, new CancellationToken());
		}

		/// <summary>
		/// Find all the streets in a bounding box and subsequently see if they are within range.
		/// </summary>
		/// <param name="bbox">The bounding box to search in.</param>
		/// <returns>The found streets.</returns>
		public static Street[] QueryStreets(BoundingBox bbox, StreetType type, CancellationToken token)
		{
			if (Repository.IsCurrentRepositoryGeoStream)
			{
				return RemoteDataQuery.QueryStreets(bbox, type, token);
			}

			// The local query takes the rectangle of the box, while the remote query takes the
			// BoundingBox itself.
			return LocalDataQuery.QueryStreets(bbox.Rectangle, type, token);
		}

		/// <summary>
		/// Find all the streets within each of the points.
		/// </summary>
		/// <param name="points">The points to search for streets within.</param>
		/// <returns>The found streets.</returns>
		[Unobfuscated]
		internal static Street[] QueryStreets(LatLon[] points, StreetType type)
		{
			return QueryStreets(points, type, new CancellationToken());
		}

		/// <summary>
		/// Find all the streets within each of the points.
		/// </summary>
		/// <param name="points">The points to search for streets within.</param>
		/// <returns>The found streets.</returns>
		[Unobfuscated]
		internal static Street[] QueryStreets(LatLon[] points, StreetType type, CancellationToken token)
		{
			// The Z level is stripped from every point before either source sees it. Both paths
			// therefore match streets on position alone, whatever level the caller's points carry.
			// The caller's array is not modified; a converted array replaces the local reference.
			points = ArrayUtils.ConvertAll(points, point => point.WithNoZLevel);

			if (Repository.IsCurrentRepositoryGeoStream)
			{
				return RemoteDataQuery.QueryStreets(points, type, token);
			}

			return LocalDataQuery.QueryStreets(points, type, token);
		}

		/// <summary>
		///   Finds the nearest polygon of a specified type.
		/// </summary>
		/// <param name="location">Point to search closest to.</param>
		/// <param name="tableName">Type of the polygon to search for.</param>
		/// <returns>
		///   Nearest polygon of a specified type
		/// </returns>
		public static Polygon[] FindNearestPolygons(LatLon location, string tableName)
		{
			return FindNearestPolygons(location, tableName, NO_SIMPLIFICATION);
		}

		/// <summary>
		///   Finds the nearest polygon of a specified type.
		/// </summary>
		/// <param name="location">Point to search closest to.</param>
		/// <param name="tableName">Type of the polygon to search for.</param>
		/// <returns>
		///   Nearest polygon of a specified type
		/// </returns>
		public static Polygon[] FindNearestPolygons(LatLon location, string tableName, double simplificationLevel)
		{
			return FindNearestPolygons(location, tableName, simplificationLevel, new CancellationToken());
		}

		/// <summary>
		///   Finds the nearest polygon of a specified type.
		/// </summary>
		/// <param name="location">Point to search closest to.</param>
		/// <param name="tableName">Type of the polygon to search for.</param>
		/// <returns>
		///   Nearest polygon of a specified type
		/// </returns>
		public static Polygon[] FindNearestPolygons(LatLon location, string tableName, double simplificationLevel, CancellationToken token)
		{
			if (Repository.IsCurrentRepositoryGeoStream)
			{
				return RemoteDataQuery.FindNearestPolygons(location, tableName, simplificationLevel, token);
			}

			return LocalDataQuery.FindNearestPolygons(location, tableName, simplificationLevel, token);
		}

		/// <summary>
		///   Query the specified table for the closest lines to a coordinate.
		/// </summary>
		/// <param name="location">Location on which to query.</param>
		/// <param name="tableName">Table to query.</param>
		/// <returns>Lines in order, nearest first.</returns>
		public static Line[] FindNearestLines(LatLon location, string tableName)
		{
			return FindNearestLines(location, tableName, NO_SIMPLIFICATION);
		}

		/// <summary>
		///   Query the specified table for the closest lines to a coordinate.
		/// </summary>
		/// <param name="location">Location on which to query.</param>
		/// <param name="tableName">Table to query.</param>
		/// <param name="simplificationLevel">Simplification level</param>
		/// <returns>Lines in order, nearest first.</returns>
		public static Line[] FindNearestLines(LatLon location, string tableName, double simplificationLevel)
		{
			return FindNearestLines(location, tableName, simplificationLevel, new CancellationToken());
		}

		/// <summary>
		///   Query the specified table for the closest lines to a coordinate.
		/// </summary>
		/// <param name="location">Location on which to query.</param>
		/// <param name="tableName">Table to query.</param>
		/// <param name="simplificationLevel">Simplification level.</param>
		/// <returns>Lines in order, nearest first.</returns>
		public static Line[] FindNearestLines(LatLon location, string tableName, double simplificationLevel, CancellationToken token)
		{
			if (Repository.IsCurrentRepositoryGeoStream)
			{
				return RemoteDataQuery.FindNearestLines(location, tableName, simplificationLevel, token);
			}

			return LocalDataQuery.FindNearestLines(location, tableName, simplificationLevel, token);
		}

		/// <summary>
		///   Query the specified table for the nearest locations
		/// </summary>
		/// <param name="location">Location on with to query.</param>
		/// <param name="tableName">Table to query.</param>
		/// <returns>PointFeatures in order, nearest first.</returns>
		public static PointFeature[] FindNearestPoints(LatLon location, string tableName)
		{
			return FindNearestPoints(location, tableName, new CancellationToken());
		}

		/// <summary>
		///   Query the specified table for the nearest locations
		/// </summary>
		/// <param name="location">Location on with to query.</param>
		/// <param name="tableName">Table to query.</param>
		/// <returns>PointFeatures in order, nearest first.</returns>
		public static PointFeature[] FindNearestPoints(LatLon location, string tableName, CancellationToken token)
		{
			if (Repository.IsCurrentRepositoryGeoStream)
			{
				return RemoteDataQuery.FindNearestPoints(location, tableName, token);
			}

			// The local point query has an extra argument that this overload always fixes at 0.
			// The remote query has no such argument.
			return LocalDataQuery.FindNearestPoints(location, tableName, 0, token);
		}

		/// <summary>
		/// Find a BasePop location near a given coordinate.
		/// </summary>
		/// <param name="location">Coordinate to search around</param>
		/// <param name="maxDistanceMeters">Max distance (metres)</param>
		/// <param name="minPopulation">Min population</param>
		/// <returns>Population centre</returns>
		public static Address FindNearbyPopulationCenter(LatLon location, double maxDistanceMeters, uint minPopulation)
		{
			return FindNearbyPopulationCenter(location, maxDistanceMeters, minPopulation, new CancellationToken());
		}

		/// <summary>
		/// Find a BasePop location near a given coordinate.
		/// </summary>
		/// <param name="location">Coordinate to search around</param>
		/// <param name="maxDistanceMeters">Max distance (metres)</param>
		/// <param name="minPopulation">Min population</param>
		/// <returns>Population centre</returns>
		public static Address FindNearbyPopulationCenter(LatLon location, double maxDistanceMeters, uint minPopulation, CancellationToken token)
		{
			if (Repository.IsCurrentRepositoryGeoStream)
			{
				// A size factor of 0.0 selects the nearest population centre rather than the
				// largest one in range.
				return RemoteDataQuery.FindNearbyPopulationCenter(location, maxDistanceMeters, minPopulation, 0.0, token);
			}

			return LocalDataQuery.FindNearbyPopulationCenter(location, maxDistanceMeters, minPopulation, 0.0, token);
		}

		/// <summary>
		/// Find a BasePop location near a given coordinate.
		/// </summary>
		/// <param name="location">Coordinate to search around</param>
		/// <param name="maxDistanceMeters">Max distance (metres)</param>
		/// <param name="minPopulation">Min population</param>
		/// <param name="sizeFactor">If 0, will find nearest BasePop location, otherwise
		/// will find largest within the range size*(1-sizeFactor).</param>
		/// <returns>Population centre address</returns>
		public static Address FindNearbyPopulationCenter(LatLon location,
		                                                 double maxDistanceMeters,
		                                                 uint minPopulation,
		                                                 double sizeFactor)
		{
			return FindNearbyPopulationCenter(location, maxDistanceMeters, minPopulation, sizeFactor, new CancellationToken());
		}

		/// <summary>
		/// Find a BasePop location near a given coordinate.
		/// </summary>
		/// <param name="location">Coordinate to search around</param>
		/// <param name="maxDistanceMeters">Max distance (metres)</param>
		/// <param name="minPopulation">Min population</param>
		/// <param name="sizeFactor">If 0, will find nearest BasePop location, otherwise
		/// will find largest within the range size*(1-sizeFactor).</param>
		/// <returns>Population centre address</returns>
		public static Address FindNearbyPopulationCenter(LatLon location,
		                                                 double maxDistanceMeters,
		                                                 uint minPopulation,
		                                                 double sizeFactor,
		                                                 CancellationToken token)
		{
			if (Repository.IsCurrentRepositoryGeoStream)
			{
				return RemoteDataQuery.FindNearbyPopulationCenter(location, maxDistanceMeters, minPopulation, sizeFactor, token);
			}

			return LocalDataQuery.FindNearbyPopulationCenter(location, maxDistanceMeters, minPopulation, sizeFactor, token);
		}

		/// <summary>
		/// Returns all indexed objects returned by an index query in all tables.
		/// </summary>
		/// <param name="index">The name of the index to query.</param>
		/// <param name="query">The index query.</param>
		/// <returns>An array of matching indexed objects.</returns>
		public static GISObject[] QueryIndex(string index, object query)
		{
			// Without a condition, the query is an EQUALS match.
			return QueryIndex(index, QueryType.EQUALS, query);
		}

		/// <summary>
		/// Returns all indexed objects returned by a specific table index query.
		/// </summary>
		/// <param name="index">The name of the index to query.</param>
		/// <param name="table">The name of the spatial table containing the index</param>
		/// <param name="query">The index query.</param>
		/// <returns>An array of matching indexed objects.</returns>
		public static GISObject[] QueryIndex(string index, string table, object query)
		{
			return QueryIndex(index, table, QueryType.EQUALS, query);
		}

		/// <summary>
		/// Returns all indexed objects returned by an index query in all tables.
		/// </summary>
		/// <param name="index">The name of the index to query.</param>
		/// <param name="condition">The query condition type to perform.</param>
		/// <param name="query">The index query.</param>
		/// <returns>An array of matching indexed objects.</returns>
		public static GISObject[] QueryIndex(string index, QueryType condition, object query)
		{
			// A null table means the index is queried across all tables.
			return QueryIndex(index, null, condition, query, NO_SIMPLIFICATION);
		}

		/// <summary>
		/// Returns all indexed objects returned by an specific table index query.
		/// </summary>
		/// <param name="index">The name of the index to query.</param>
		/// <param name="table">The name of the spatial table containing the index</param>
		/// <param name="condition">The query condition type to perform.</param>
		/// <param name="query">The index query.</param>
		/// <returns>An array of matching indexed objects.</returns>
		public static GISObject[] QueryIndex(string index, string table, QueryType condition, object query)
		{
			return QueryIndex(index, table, condition, query, NO_SIMPLIFICATION);
		}

		/// <summary>
		/// Returns all indexed objects returned by an index query in all tables.
		/// </summary>
		/// <param name="index">The name of the index to query.</param>
		/// <param name="condition">The query condition type to perform.</param>
		/// <param name="query">The index query.</param>
		/// <param name="simplificationLevel">The simplification level to use.</param>
		/// <returns>An array of matching indexed objects.</returns>
		public static GISObject[] QueryIndex(string index, QueryType condition, object query, double simplificationLevel)
		{
			return QueryIndex(index, null, condition, query, simplificationLevel);
		}

		/// <summary>
		/// Returns all indexed objects returned by an specific table index query.
		/// </summary>
		/// <param name="index">The name of the index to query.</param>
		/// <param name="table">The name of the spatial table containing the index</param>
		/// <param name="condition">The query condition type to perform.</param>
		/// <param name="query">The index query.</param>
		/// <param name="simplificationLevel">The simplification level to use.</param>
		/// <returns>An array of matching indexed objects.</returns>
		public static GISObject[] QueryIndex(string index, string table, QueryType condition, object query, double simplificationLevel)
		{
			return QueryIndex(index, table, condition, query, simplificationLevel, new CancellationToken());
		}

		/// <summary>
		/// Returns all indexed objects returned by an specific table index query.
		/// </summary>
		/// <param name="index">The name of the index to query.</param>
		/// <param name="table">The name of the spatial table containing the index</param>
		/// <param name="condition">The query condition type to perform.</param>
		/// <param name="query">The index query.</param>
		/// <param name="simplificationLevel">The simplification level to use.</param>
		/// <returns>An array of matching indexed objects.</returns>
		public static GISObject[] QueryIndex(string index, string table, QueryType condition, object query, double simplificationLevel, CancellationToken token)
		{
			if (Repository.IsCurrentRepositoryGeoStream)
			{
				return RemoteDataQuery.QueryIndex(index, table, condition, query, simplificationLevel, token);
			}

			return LocalDataQuery.QueryIndex(index, table, condition, query, simplificationLevel, token);
		}

		/// <summary>
		/// Returns all indexed polygons objects returned an specific query.
		/// </summary>
		/// <param name="bbox">The bounding box to search the index in.</param>
		/// <param name="tableName">The name of the spatial table containing the index</param>
		/// <returns>An array of matching indexed polygon objects.</returns>
		public static Polygon[] QueryPolygons(BoundingBox bbox, string tableName)
		{
			return QueryPolygons(bbox, tableName, NO_SIMPLIFICATION);
		}

		/// <summary>
		/// Returns all indexed polygons objects returned an specific query.
		/// </summary>
		/// <param name="bbox">The bounding box to search the index in.</param>
		/// <param name="tableName">The name of the spatial table containing the index</param>
		/// <param name="simplificationLevel">The simplification level to use.</param>
		/// <returns>An array of matching indexed polygon objects.</returns>
		public static Polygon[] QueryPolygons(BoundingBox bbox, string tableName, double simplificationLevel)
		{
			return QueryPolygons(bbox, tableName, simplificationLevel, new CancellationToken());
		}

		/// <summary>
		/// Returns all indexed polygons objects returned an specific query.
		/// </summary>
		/// <param name="bbox">The bounding box to search the index in.</param>
		/// <param name="tableName">The name of the spatial table containing the index</param>
		/// <param name="simplificationLevel">The simplification level to use.</param>
		/// <returns>An array of matching indexed polygon objects.</returns>
		public static Polygon[] QueryPolygons(BoundingBox bbox, string tableName, double simplificationLevel,
		                                      CancellationToken token)
		{
			if (Repository.IsCurrentRepositoryGeoStream)
			{
				return RemoteDataQuery.QueryPolygons(bbox, tableName, simplificationLevel, token);
			}

			return LocalDataQuery.QueryPolygons(bbox, tableName, simplificationLevel, token);
		}

		/// <summary>
		/// Returns all indexed polygons objects returned an specific query.
		/// </summary>
		/// <param name="loc">The coordinate to search around.</param>
		/// <param name="tableName">The name of the spatial table containing the index</param>
		/// <returns>An array of matching indexed polygon objects.</returns>
		public static Polygon[] QueryPolygonsAtPoint(LatLon loc, string tableName)
		{
			return QueryPolygonsAtPoint(loc, tableName, NO_SIMPLIFICATION);
		}

		/// <summary>
		/// Returns all indexed polygons objects returned an specific query.
		/// </summary>
		/// <param name="loc">The coordinate to search around.</param>
		/// <param name="tableName">The name of the spatial table containing the index</param>
		/// <param name="simplificationLevel">The simplification level to use.</param>
		/// <returns>An array of matching indexed polygon objects.</returns>
		public static Polygon[] QueryPolygonsAtPoint(LatLon loc, string tableName, double simplificationLevel)
		{
			return QueryPolygonsAtPoint(loc, tableName, simplificationLevel, new CancellationToken());
		}

		/// <summary>
		/// Returns all indexed polygons objects returned an specific query.
		/// </summary>
		/// <param name="loc">The coordinate to search around.</param>
		/// <param name="tableName">The name of the spatial table containing the index</param>
		/// <param name="simplificationLevel">The simplification level to use.</param>
		/// <returns>An array of matching indexed polygon objects.</returns>
		public static Polygon[] QueryPolygonsAtPoint(LatLon loc, string tableName, double simplificationLevel,
		                                             CancellationToken token)
		{
			if (Repository.IsCurrentRepositoryGeoStream)
			{
				return RemoteDataQuery.QueryPolygonsAtPoint(loc, tableName, simplificationLevel, token);
			}

			return LocalDataQuery.QueryPolygonsAtPoint(loc, tableName, simplificationLevel, token);
		}

		/// <summary>
		/// Returns all indexed point objects returned by an specific query.
		/// </summary>
		/// <param name="bbox">The bounding box to search the index in.</param>
		/// <param name="tableName">The name of the spatial table containing the index</param>
		/// <returns>An array of matching indexed point objects.</returns>
		public static PointFeature[] QueryPoints(BoundingBox bbox, string tableName)
		{
			return QueryPoints(bbox, tableName, new CancellationToken());
		}

		/// <summary>
		/// Returns all indexed point objects returned by an specific query.
		/// </summary>
		/// <param name="bbox">The bounding box to search the index in.</param>
		/// <param name="tableName">The name of the spatial table containing the index</param>
		/// <returns>An array of matching indexed point objects.</returns>
		public static PointFeature[] QueryPoints(BoundingBox bbox, string tableName, CancellationToken token)
		{
			if (Repository.IsCurrentRepositoryGeoStream)
			{
				return RemoteDataQuery.QueryPoints(bbox, tableName, token);
			}

			// The extra local argument is always 0 here as well, the same as in FindNearestPoints.
			return LocalDataQuery.QueryPoints(bbox, tableName, 0, token);
		}

		/// <summary>
		/// Returns all indexed line objects returned by an specific query.
		/// </summary>
		/// <param name="bbox">The bounding box to search the index in.</param>
		/// <param name="tableName">The name of the spatial table containing the index</param>
		/// <param name="simplificationLevel">The simplification level to use.</param>
		/// <returns>An array of matching indexed line objects.</returns>
		public static Line[] QueryLines(BoundingBox bbox, string tableName, double simplificationLevel)
		{
			return QueryLines(bbox, tableName, simplificationLevel, new CancellationToken());
		}

		/// <summary>
		/// Returns all indexed line objects returned by an specific query.
		/// </summary>
		/// <param name="bbox">The bounding box to search the index in.</param>
		/// <param name="tableName">The name of the spatial table containing the index</param>
		/// <returns>An array of matching indexed line objects.</returns>
		public static Line[] QueryLines(BoundingBox bbox, string tableName)
		{
			return QueryLines(bbox, tableName, NO_SIMPLIFICATION);
		}

		/// <summary>
		/// Returns all indexed line objects returned by an specific query.
		/// </summary>
		/// <param name="bbox">The bounding box to search the index in.</param>
		/// <param name="tableName">The name of the spatial table containing the index</param>
		/// <param name="simplificationLevel">The simplification level to use.</param>
		/// <returns>An array of matching indexed line objects.</returns>
		public static Line[] QueryLines(BoundingBox bbox, string tableName, double simplificationLevel,
		                                CancellationToken token)
		{
			if (Repository.IsCurrentRepositoryGeoStream)
			{
				return RemoteDataQuery.QueryLines(bbox, tableName, simplificationLevel, token);
			}

			return LocalDataQuery.QueryLines(bbox, tableName, simplificationLevel, token);
		}

		/// <summary>
		/// Query Points of Interest (POI) which lie within a BoundingBox
		/// </summary>
		public static Poi[] QueryPoi(BoundingBox bbox)
		{
			// Null types and a null name substring are passed through to the underlying query
			// unchanged.
			return QueryPoi(bbox, null, null);
		}
		/// <summary>
		/// Query Points of Interest (POI) within a BoundingBox
		/// </summary>
		/// <param name="bbox">BoundingBox to query for POI.</param>
		/// <param name="type">The types of POI to query for.</param>
		/// <param name="nameSubstring">A string to search for in the POI's name.</param>
		/// <returns>An array of POI which were contained in the given BoundingBox.</returns>
		public static Poi[] QueryPoi(BoundingBox bbox, PoiType[] type, string nameSubstring)
		{
			return QueryPoi(bbox, type, nameSubstring, new CancellationToken());
		}

		/// <summary>
		/// Query Points of Interest (POI) within a BoundingBox
		/// </summary>
		/// <param name="bbox">BoundingBox to query for POI.</param>
		/// <param name="type">The types of POI to query for.</param>
		/// <param name="nameSubstring">A string to search for in the POI's name.</param>
		/// <param name="token">A token that can be used to cancel the async request</param>
		/// <returns>An array of POI which were contained in the given BoundingBox.</returns>
		public static Poi[] QueryPoi(BoundingBox bbox, PoiType[] type, string nameSubstring, CancellationToken token)
		{
			if (Repository.IsCurrentRepositoryGeoStream)
			{
				return RemoteDataQuery.QueryPoi(bbox, type, nameSubstring, token);
			}

			return LocalDataQuery.QueryPoi(bbox, type, nameSubstring, token);
		}

		/// <summary>
		/// This is the return type of the incremental POI callback. ShouldStop ends the search, and
		/// ReachedPreliminaryLimit returns the results at once.
		/// </summary>
		internal enum PoiSearchState {ShouldStop, ReachedPreliminaryLimit, Searching}
		/// <summary>
		/// Query Points of Interest (POI) within a BoundingBox
		/// </summary>
		/// <param name="bbox">BoundingBox to query for POI.</param>
		/// <param name="type">The types of POI to query for.</param>
		/// <param name="nameSubstring">A string to search for in the POI's name.</param>
		/// <param name="incrementalCallback">Called for every poi in turn, this call can stop the search by returning ShouldStop. 
		/// ReachedPreliminaryLimit causes the results to be returned immediately.</param>
		/// <param name="maxSearches">Max search count.</param>
		/// <param name="searchCountries">The countries to search in or if Country.MaxValue every country is searched.</param>
		/// <returns>An array of POI which were contained in the given BoundingBox.</returns>
		internal static Poi[] QueryPoiWithCenterBias(BoundingBox bbox, PoiType[] type, string nameSubstring, Country[] searchCountries,
			Func<Poi, PoiSearchState> incrementalCallback, int maxSearches)
		{
			if (Repository.IsCurrentRepositoryGeoStream)
			{
				// The incremental callback and center-biased search exist only on the local path.
				// With the streaming repository this always throws before any POI is read.
				throw new NotSupportedException(
					"Calling QueryPoi with an incremental callback is not supported when using a GeoStreamRepository");
			}

			return LocalDataQuery.QueryPoiWithCenterBias(bbox, type, nameSubstring, searchCountries, incrementalCallback, maxSearches);
		}

		/// <summary>
		/// Begins an asynchronous Poi query with the specified parameters and delegate. 
		/// </summary>
		/// <param name="bbox">BoundingBox to query for POI.</param>
		/// <param name="type">The types of POI to query for.</param>
		/// <param name="nameSubstring">A string to search for in the POI's name.</param>
		/// <param name="resultsCallback">An optional AsyncCallback delegate.</param>
		/// <param name="state">A user-provided object that distinguishes this invocation from other asynchronous invocations.</param>
		/// <returns>An IAsyncResult that represents the asynchronous operation, which could still be pending.</returns>
		public static IAsyncResult BeginQueryPoi(BoundingBox bbox, PoiType[] type, string nameSubstring, AsyncCallback resultsCallback,
			object state)
		{
			// The query is started before the handle is returned. Results are then collected
			// through EndQueryPoi and stopped through AbortQueryPoi or
			// AbortQueryPoiAsynchronously.
			var async = new PoiAsyncResult(resultsCallback, state);
			async.BeginQuery(bbox, type, nameSubstring);

			return async;
		}

		/// <summary>
		/// Handles the end of an asynchronous Poi query.
		/// </summary>
		/// <param name="handle">The IAsyncResult that represents the asynchronous method.</param>
		/// <param name="searchComplete">Used to determined if the async operation has completed. </param>
		/// <returns>An array of poi contained in the bounding box specified when the query was initiated.</returns>
		public static Poi[] EndQueryPoi(IAsyncResult handle, out bool searchComplete)
		{
			// Only handles created by BeginQueryPoi are accepted. Any other IAsyncResult, or null,
			// throws InvalidAsyncResult.
			var async = handle as PoiAsyncResult;
			if (async == null)
			{
				throw new InvalidAsyncResult("IAsyncResult object not a valid Poi query");
			}

			// This may return only part of the results. searchComplete reports whether more are
			// still to come, so callers can call again with the same handle.
			return async.GetNextResult(out searchComplete);
		}

		/// <summary>
		/// Abort the PoI query initiated by BeginQueryPoi in progress associated with handle and waits for it to finish. 
		/// </summary>
		/// <param name="handle">The IAsyncResult that represents the asynchronous method.</param>
		public static void AbortQueryPoi(IAsyncResult handle)
		{
			var async = handle as PoiAsyncResult;
			if (async == null)
			{
				throw new InvalidAsyncResult("IAsyncResult object not a valid Poi query");
			}

			// Passing true waits for the running query to finish before returning.
			// AbortQueryPoiAsynchronously passes false and returns without waiting.
			async.CancelQuery(true);
		}

		/// <summary>
		/// Tell the PoI query initiated by BeginQueryPoi in progress associated with handle to abort.
		/// </summary>
		/// <param name="handle">The IAsyncResult that represents the asynchronous method.</param>
		public static void AbortQueryPoiAsynchronously(IAsyncResult handle)
		{
			var async = handle as PoiAsyncResult;
			if (async == null)
			{
				throw new InvalidAsyncResult("IAsyncResult object not a valid Poi query");
			}

			// Passing false returns without waiting, so the query may still be running when this
			// call returns.
			async.CancelQuery(false);
		}
		
		/// <summary>
		/// Query a bounding box for streetlinks with street name information.
		/// </summary>
		public static StreetLink[] QueryLinks(BoundingBox bbox)
		{
			return QueryLinks(bbox, new CancellationToken());
		}

		/// <summary>
		/// Query a bounding box for streetlinks with street name information.
		/// </summary>
		public static StreetLink[] QueryLinks(BoundingBox bbox, CancellationToken token)
		{
			if (Repository.IsCurrentRepositoryGeoStream)
			{
				return RemoteDataQuery.QueryLinks(bbox, token);
			}

			return LocalDataQuery.QueryLinks(bbox.Rectangle, token);
		}

		/// <summary>
		/// Queries the streetlinks along a path from the origin, as described by the given arguments.
		/// </summary>
		internal static StreetLink[] QueryLinksOnPath(QueryLinksOnPathArgs args)
		{
			return QueryLinksOnPath(args, new CancellationToken());
		}

		/// <summary>
		/// Queries the streetlinks along a path from the origin, as described by the given arguments.
		/// </summary>
		internal static StreetLink[] QueryLinksOnPath(QueryLinksOnPathArgs args, CancellationToken token)
		{
			if (Repository.IsCurrentRepositoryGeoStream)
			{
				return RemoteDataQuery.QueryLinksOnPath(args, token);
			}

			// The local query takes the origin, links and search type separately, while the remote
			// query takes the whole args object.
			return LocalDataQuery.QueryLinksOnPath(args.Origin, args.Links, args.Type, token);
		}

		/// <summary>
		/// Query a list of LinkIds for their streetlink data
		/// </summary>
		public static StreetLink[] QueryLinksOnPath(LatLon origin, ulong[] linkIds)
		{
			return QueryLinksOnPath(origin, linkIds, new CancellationToken());
		}

		/// <summary>
		/// Query a list of LinkIds for their streetlink data
		/// </summary>
		public static StreetLink[] QueryLinksOnPath(LatLon origin, ulong[] linkIds, CancellationToken token)
		{
			if (Repository.IsCurrentRepositoryGeoStream)
			{
				return RemoteDataQuery.QueryLinksOnPath(origin, linkIds, token);
			}

			// A plain list of link ids is searched as a path only, with no wider search around it.
			return LocalDataQuery.QueryLinksOnPath(origin, linkIds, QueryLinksOnPathArgs.SearchType.SearchPathOnly, token);
		}

		/// <summary>
		/// Execute many queries for streetlinks
		/// </summary>
		public static StreetLink[][] BulkQueryLinks(BoundingBox[] bboxes)
		{
			// With the default, the batch size equals the number of boxes, so the remote query
			// gets all of them in one batch. For example, 40 boxes gives a batch size of 40. A
			// null array throws NullReferenceException here before any query runs.
			return BulkQueryLinks(bboxes, bboxes.Length);
		}

		/// <summary>
		/// Execute many queries for streetlinks, allows the batch size to be specified
		/// </summary>
		public static StreetLink[][] BulkQueryLinks(BoundingBox[] bboxes, int batchSize)
		{
			return BulkQueryLinks(bboxes, batchSize, new CancellationToken());
		}

		/// <summary>
		/// Execute many queries for streetlinks, allows the batch size to be specified
		/// </summary>
		public static StreetLink[][] BulkQueryLinks(BoundingBox[] bboxes, int batchSize, CancellationToken token)
		{
			if (Repository.IsCurrentRepositoryGeoStream)
			{
				return RemoteDataQuery.BulkQueryLinks(bboxes, batchSize, token);
			}

			// The local branch runs one QueryLinks per box in input order, so result i belongs to
			// bboxes[i]. batchSize is ignored here and only reaches the remote query. The token is
			// handed to each QueryLinks call rather than checked between boxes here.
			return ArrayUtils.ConvertAll(bboxes, bbox => QueryLinks(bbox, token));
		}

		/// <summary>
		/// Finds the constraints that exist at a given point.
		/// You probably want to provide some context to the point as this query is most useful
		/// when the point is next to a road that has constraints on it from a given direction.
		/// </summary>
		public static ConstraintLinks[] QueryConstraintsAtPoint(LatLon point)
		{
			if (Repository.IsCurrentRepositoryGeoStream)
			{
				return RemoteDataQuery.QueryConstraintsAtPoint(point);
			}

			return LocalDataQuery.QueryConstraintsAtPoint(point);
		}

		/// <summary>
		/// Finds the constraints that exist at a given point, in context of a given link.
		/// </summary>
		public static ConstraintLinks[] QueryConstraintsAtLink(LatLon[] points, ulong linkId)
		{
			if (Repository.IsCurrentRepositoryGeoStream)
			{
				return RemoteDataQuery.QueryConstraintsAtLink(points, linkId);
			}

			return LocalDataQuery.QueryConstraintsAtLink(points, linkId);
		}

		/// <summary>
		/// Finds the constraints that exist at a given point, in context of a given streetLink.
		/// </summary>
		public static ConstraintLinks[] QueryConstraintsAtLink(StreetLink link)
		{
			// Only the two end points of the link are passed, so intermediate shape points play no
			// part in the constraint lookup.
			return QueryConstraintsAtLink(new[] {link.FirstPoint, link.LastPoint}, link.LinkId);
		}

		/// <summary>
		/// Finds the constraints that exist at a given point, in context of a given streetLink.
		/// </summary>
		public static ConstraintLinks[] QueryConstraintsAtLink(LogicalStreetLink link)
		{
			// The point list is the first point of every sub-link, followed by the end point of
			// the whole logical link. For example, three sub-links give four points: three starts
			// and one end. This is what the link-based query is given as the path.
			return QueryConstraintsAtLink(ArrayUtils.Append(ArrayUtils.ConvertAll(link.Links, streetLink => streetLink.FirstPoint),
			                                                link.EndPoint),
			                              link.LinkId);
		}

		/// <summary>
		/// Finds the constraints that exist at a given point, in context of a given linkId encountered at a given position in a RouteResult.
		/// </summary>
		public static ConstraintLinks[] QueryConstraintsAtLink(QueryConstraintsArgs args)
		{
			if (Repository.IsCurrentRepositoryGeoStream)
			{
				return RemoteDataQuery.QueryConstraintsAtLink(args);
			}

			// The args overload carries the position in a route result, unlike the point-list
			// overload.
			return LocalDataQuery.QueryConstraintsAtLink(args);
		}

		/// <summary>
		/// Execute many queries for constraints at links.
		/// </summary>
		public static ConstraintLinks[][] BulkQueryConstraintsAtLink(QueryConstraintsArgs[] args)
		{
			// With the default, the batch size equals the number of args, so the remote query gets
			// all of them in one batch. A null array throws NullReferenceException here before any
			// query runs.
			return BulkQueryConstraintsAtLink(args, args.Length);
		}

		/// <summary>
		/// Execute many queries for constraints at links, allows the batch size to be specified.
		/// </summary>
		public static ConstraintLinks[][] BulkQueryConstraintsAtLink(QueryConstraintsArgs[] args, int batchSize)
		{
			return BulkQueryConstraintsAtLink(args, batchSize, new CancellationToken());
		}

		/// <summary>
		/// Execute many queries for constraints at links, allows the batch size to be specified.
		/// </summary>
		public static ConstraintLinks[][] BulkQueryConstraintsAtLink(QueryConstraintsArgs[] args, int batchSize, CancellationToken token)
		{
			if (Repository.IsCurrentRepositoryGeoStream)
			{
				return RemoteDataQuery.BulkQueryConstraintsAtLink(args, batchSize, token);
			}

			// The local branch runs each query in turn and checks the token before each one, so
			// cancelling stops before the next query starts and throws DataQueryCanceledException.
			// The query already running finishes, and partial results are discarded. batchSize is
			// ignored on this branch; only the remote query receives it.
			return ArrayUtils.ConvertAll(args, arg =>
			                                   	{
			                                   		if (token.IsCancellationRequested)
			                                   		{
			                                   			throw new DataQueryCanceledException();
			                                   		}
			                                   		return QueryConstraintsAtLink(arg);
			                                   	});
		}
	}
}
