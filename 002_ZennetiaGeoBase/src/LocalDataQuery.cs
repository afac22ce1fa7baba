/*
 * Static query layer over local geographic data. Most public entry points first call
 * GeoBaseLicense.CheckCanQuery, then either hand the request to GBMarshalHelper or GBInterop, or
 * walk the current thread's repositories directly. Custom index queries find the SimpleRepository
 * instances that hold the index and read record positions from a BK-tree file or a transactional
 * index. Those positions are then turned into lines, points or polygons. POI queries scan each
 * poi.gbdb transactional repository inside a transaction using location, name and type filters.
 * Link path queries walk link end points depth-first, starting from an origin snapped onto one of
 * the requested links.
 */
using System;
using System.Collections;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Zennetia.GeoBase.RegionalSpeedLimits;
using Zennetia.GeoBase.Concurrency;
using Zennetia.GeoBase.Exceptions;
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Indexes;
using Zennetia.GeoBase.Repositories;
using Zennetia.GeoBase.Util;
using Zennetia.GeoBase.Transactional;
using Zennetia.GeoBase.Routing;
using Index = Zennetia.GeoBase.Transactional.Index;

namespace Zennetia.GeoBase
{
	/// <summary>
	/// A class that contains static methods that query local Geobase data.
	/// </summary>
	static class LocalDataQuery
	{
		/// <summary>
		/// Cap on POIs collected by one QueryPoi call. The check runs after each add, so the
		/// 100001st POI triggers DataQueryLimitReachedException.
		/// </summary>
		const int MaxPoiCount = 100000;

		public static SpeedLimit QuerySpeedLimit(LatLon location, double heading, VehicleSpec spec, DateTime time)
		{
			// Uses RegionalSpeedLimitProfile.Default; neither overload calls
			// GeoBaseLicense.CheckCanQuery.
			return QuerySpeedLimit(location, heading, spec, time, RegionalSpeedLimitProfile.Default);
		}

		public static SpeedLimit QuerySpeedLimit( LatLon location, double heading, VehicleSpec spec, DateTime time, RegionalSpeedLimitProfile limits )
		{
			// The helper takes the profile before the time, which is the reverse of this method's
			// parameter order.
			return GBMarshalHelper.GetSpeedLimit(location, heading, spec, limits, time);
		}
		#region Street Query

		public static Street[] QueryStreets(Rectangle rect, StreetType type, CancellationToken token)
		{
			GeoBaseLicense.CheckCanQuery();

			// Widens only the x range, by 16 units at each end; for example, x1=100 and x2=200
			// become 84 and 216.
			rect.x1 -= 16;
			rect.x2 += 16;

			return GBMarshalHelper.QueryStreets(rect, type, token);
		}

		public static Street[] QueryStreets(LatLon[] points, StreetType type, CancellationToken token)
		{
			GeoBaseLicense.CheckCanQuery();

			// The point-list overload passes its input through without any widening.
			return GBMarshalHelper.QueryStreets( points, type, token );
		}
		#endregion

		#region Polygon Query

		public static Polygon[] QueryPolygons( BoundingBox bbox, string tableName, double simplificationLevel, CancellationToken token )
		{
			GeoBaseLicense.CheckCanQuery();

			// Table names are lowercased with the invariant culture so the lookup does not depend
			// on the current culture's casing rules.
			return GBMarshalHelper.QueryPolygons( bbox, tableName.ToLower(CultureInfo.InvariantCulture), simplificationLevel, token);
		}

		public static Polygon[] QueryPolygonsAtPoint(LatLon loc, string tableName, double simplificationLevel, CancellationToken token)
		{
			GeoBaseLicense.CheckCanQuery();

			// A degenerate box at the point returns every polygon whose bounds touch it. The
			// filter below then keeps only those that actually contain loc.
			Polygon[] polys = QueryPolygons(new BoundingBox(loc, loc), tableName.ToLower(CultureInfo.InvariantCulture), simplificationLevel, token);

			return ArrayUtils.FindAll(polys, delegate( Polygon poly ) { return poly.Contains(loc); } );
		}

		public static Polygon[] FindNearestPolygons( LatLon location, string tableName, double simplificationLevel, CancellationToken token )
		{
			GeoBaseLicense.CheckCanQuery();

			return GBMarshalHelper.FindNearestPolygons(location, tableName.ToLower(CultureInfo.InvariantCulture), simplificationLevel, token );
		}
		#endregion

		#region Points Queries

		public static PointFeature[] QueryPoints( BoundingBox bbox, string tableName, uint maxPop, CancellationToken token )
		{
			GeoBaseLicense.CheckCanQuery();

			// ToLowerInvariant gives the same result as ToLower(CultureInfo.InvariantCulture) used
			// elsewhere.
			PointFeature[] points = GBMarshalHelper.QueryPoints( bbox, tableName.ToLowerInvariant(), maxPop, token );

			return points;
		}

		public static PointAddress[] QueryPointAddresses( BoundingBox bbox )
		{
			GeoBaseLicense.CheckCanQuery();

			return GBMarshalHelper.QueryPointAddressesDisplay( bbox );
		}

		public static PointFeature[] FindNearestPoints( LatLon location, string tableName, uint minPop, CancellationToken token )
		{
			// Passes 0 as the distance limit; GBMarshalHelper decides how 0 is interpreted.
			return FindNearestPoints( location, tableName.ToLower(CultureInfo.InvariantCulture), minPop, 0, token );
		}

		private static PointFeature[] FindNearestPoints( LatLon location, string tableName, uint minPop, double maxDistanceMeters, CancellationToken token )
		{
			GeoBaseLicense.CheckCanQuery();

			return GBMarshalHelper.FindNearestPoints( location, tableName.ToLower(CultureInfo.InvariantCulture), minPop, maxDistanceMeters, token );
		}

		/// <summary>
		/// Returns null when no candidate is found, because PointFeatureToAddress maps a null
		/// feature to null.
		/// </summary>
		public static Address FindNearbyPopulationCenter( LatLon location, double maxDistanceMeters, uint minPopulation, double sizeFactor, CancellationToken token )
		{
			GeoBaseLicense.CheckCanQuery();

			PointFeature city = null;
			// A sizeFactor of exactly 0 puts all the weight on distance in FindBestCity's formula,
			// so the first result from the "all" table is used directly.
			if (sizeFactor == 0)
			{
				PointFeature[] points = FindNearestPoints(location, "all", minPopulation, maxDistanceMeters, token);
				if (points.Length > 0)
					city = points[0];
			}
			else
				city = FindBestCity( location, maxDistanceMeters, minPopulation, sizeFactor, token );

			return PointFeatureToAddress( city );
		}

		private static PointFeature FindBestCity( LatLon location, double maxDistance, uint minPopulation, double sizeFactor, CancellationToken token )
		{
			PointFeature best = null;

			var bbox = new BoundingBox(location);
			// Moving maxDistance due north gives the matching latitude span in degrees, which is
			// then used to inflate the box around location.
			LatLon maxLoc = MathUtil.MoveAhead( location, 0, maxDistance, DistanceUnit.METERS );
			double latDist = maxLoc.Lat - location.Lat;
			bbox.Inflate( latDist );

			PointFeature[] points = GBMarshalHelper.QueryPoints( bbox, "all", minPopulation, token );

			// Use scale which suggests distance 2.8x further for a city
			// 500 to be the minimum value for population for log
			// 2000000 to be the ~maximum possible population
			const double minLog = 500;
			const double maxLog = 2000000;

			double bestValue = 0;
			double bestDistance = 0;
			double minValueLog = Math.Log( minLog, 2.8 );
			double logRange = Math.Log( maxLog, 2.8 ) - minValueLog;
			foreach (var point in points)
			{
				if (token.IsCancellationRequested)
					throw new DataQueryCanceledException();

				// Cubic falloff of normalized distance. At half of maxDistance this is 0.125, and
				// at maxDistance it is 0. Points in the box corners can lie beyond maxDistance and
				// get a negative factor.
				double distFactor = Math.Pow( 1 - point.DistanceTo( location, DistanceUnit.METERS ) / maxDistance, 3 );
				// Clamps population to 500..2000000, so every log falls inside the scale's range.
				int popClipped = Math.Max( (int)minLog, Math.Min( (int)maxLog, point.Population ) );
				// Maps the clamped population onto 0..1 on a log scale: 500 gives 0, 2000000 gives
				// 1, and about 31623 (the geometric mean) gives 0.5. The log base cancels out of
				// this ratio.
				double popFactor = (Math.Log( popClipped, 2.8 ) - minValueLog ) / logRange;
				// Linear blend weighted by sizeFactor. With sizeFactor 0.5, distFactor 0.125 and
				// popFactor 0.5, the score is 0.3125.
				double value = distFactor * ( 1 - sizeFactor ) + popFactor * sizeFactor;
			
				// bestValue starts at 0, so a point needs a positive score, or a zero score with a
				// positive distance factor, to be chosen; otherwise null is returned. On equal
				// scores the closer point wins.
				if (value > bestValue || (value == bestValue && distFactor > bestDistance))
				{
					bestValue = value;
					bestDistance = distFactor;
					best = point;
				}
			}

			return best;
		}

		private static Address PointFeatureToAddress( PointFeature point )
		{
			if (point == null)
				return null;

			// Reverse geocodes the feature's own point, then adjusts which level carries the
			// feature's name.
			Address ret = GeoCoder.ReverseGeoCode( point.Point );

			// Only use region code if point does not match city, subregion, or commune
			bool returnSubRegion = false;
			// If the reverse-geocoded city already equals the feature name, it is kept. Otherwise
			// a matching first subregion is flagged, and in every other case City is overwritten
			// with the feature name.
			if (ret.City != point.Name)
			{
				if (!ArrayUtils.IsNullOrEmpty( ret.SubRegions ) && ret.SubRegions[0] == point.Name)
					returnSubRegion = true;
				else
					ret.City = point.Name;
			}

			// Passes the flag chosen above into the stripping step.
			ret.StripNonRegionInformation( returnSubRegion );
			return ret;
		}
		#endregion

		#region Line Queries
		public static Line[] QueryLines( BoundingBox bbox, string tableName, double simpMeters, CancellationToken token )
		{
			GeoBaseLicense.CheckCanQuery();

			return GBMarshalHelper.QueryLines( bbox, tableName.ToLower(CultureInfo.InvariantCulture), simpMeters, token );
		}

		public static Line[] FindNearestLines(LatLon location, string tableName, double simpMeters, CancellationToken token)
		{
			GeoBaseLicense.CheckCanQuery();

			return GBMarshalHelper.FindNearestLines(location, tableName.ToLower(CultureInfo.InvariantCulture), simpMeters, token);
		}
		#endregion

		#region Index Queries
		public static GISObject[] QueryIndex(string index, string tableName, object query, double simMeters)
		{
			// Uses the EQUALS condition and a fresh token. tableName is passed through, so null
			// searches every table that carries the index.
			CancellationToken token = new CancellationToken();
			return QueryIndex(index, tableName, QueryType.EQUALS, query, simMeters, token );
		}

		public static PointAddress[] QueryPointAddresses( ulong linkId )
		{
			// Country.Unknown is forwarded unchanged to GBMarshalHelper.GetLinkPointAddresses.
			return QueryPointAddresses( linkId, Country.Unknown );
		}

		public static PointAddress[] QueryPointAddresses( ulong linkId, Country country )
		{
			GeoBaseLicense.CheckCanQuery();

			return GBMarshalHelper.GetLinkPointAddresses( linkId, country );
		}

		public static GISObject[] QueryIndex( string index, string tableName, QueryType condition, object query, double simpMeters, CancellationToken token )
		{
			GeoBaseLicense.CheckCanQuery();

			index = index.ToLower();

			List<GISObject> list = new List<GISObject>();
			// Only simple repositories with at least one table carrying this index are returned.
			// With none, an empty array results.
			List<SimpleRepository> repos = FindAllIndex( index, Repository.CurrentThreadRepository );

			if (repos.Count == 0)
				return list.ToArray();

			foreach (SimpleRepository repo in repos)
			{
				List<string> tables;

				// A null tableName expands to every table in this repository that has the index;
				// otherwise only the named table is queried.
				if (tableName == null)
					tables = FindTablesWithIndex( index, repo );
				else
					tables = new List<string>( new []{ tableName } );

				foreach (string table in tables)
				{
					// Tables this repository does not define are skipped, so a named table
					// contributes results only from repositories that contain it.
					if (repo.CustomTables.ContainsKey( table.ToLower(CultureInfo.InvariantCulture) ))
						list.AddRange( QueryTableIndex( table.ToLower(CultureInfo.InvariantCulture), index, condition, query, simpMeters, repo, token ) );
				}
			}

			return list.ToArray();
		}

		private static object NormalizeQuery( object query, CustomIndex index )
		{
			// Only string queries are normalized by the index; other query objects pass through
			// unchanged.
			if (index != null && query is string)
				query = index.Normalize( (string)query );
			return query;
		}

		private static List<GISObject> QueryTableIndex( string dataTableName, string index, QueryType condition, object query, double simpMeters, SimpleRepository sr, CancellationToken token )
		{
			List<GISObject> objs = new List<GISObject>();

			List<uint> positions = new List<uint>();
			string indexPath = string.Empty;

			CustomIndex cIndex = sr.CustomTables[dataTableName].Indices[index];
			query = NormalizeQuery( query, cIndex );

			#region Query Data

			// BK-tree indexes live in a separate file named "<table>.<index>.user.idx" and support
			// equality queries only.
			if (cIndex.Type.ToLower() == "bktree")
			{
				if (!condition.Equals(QueryType.EQUALS))
					throw new ArgumentException("BKTrees can only be queried with the QueryType.EQUALS condition.");

				indexPath = string.Format( "{0}.{1}.user.idx", dataTableName, index );

				BKTree tree = new BKTree( indexPath );

				// The tree can return several matching keys; positions from all of them are merged
				// into one list.
				Dictionary<string, List<uint>> bkSearchResults = tree.Query( query.ToString() );
				foreach (List<uint> values in bkSearchResults.Values)
					positions.AddRange( values );
			}
			else
			{
				indexPath = string.Format( "{0}!{1}.{2}.user.idx", sr.FileName, dataTableName, index );
				using (var indexRepo = new TransactionalRepository( indexPath, true, FileAccess.Read ))
				using (new EnsureTransaction(indexRepo))
				{
					ColumnFilter[] filt = new[] { CreateFilter( condition, query ) };
					IEnumerable records = indexRepo.Tables[index].Indexes[index].Query(filt);

					foreach (Record r in records)
						positions.Add( uint.Parse( r["position"].ToString() ) );
				}
			}
			#endregion

			#region Make Data Objects
			uint repoId = sr.Id;
			// The table's geometry type selects the builder. A type that matches no case leaves
			// the list empty.
			switch ( sr.CustomTables[dataTableName.ToLower(CultureInfo.InvariantCulture)].Type.ToLower() )
			{
					case "multilinestring":
					case "line":
						objs.AddRange(GBMarshalHelper.QueryCustomLines( positions.ToArray(), dataTableName, repoId, simpMeters, token) );
			break;
										
					case "point":
					case "multipoint":
						objs.AddRange(GBMarshalHelper.QueryCustomPoints( positions.ToArray(), dataTableName, repoId, token) );
			break;

					case "polygon":
					 	objs.AddRange(GBMarshalHelper.QueryCustomPolygons( positions.ToArray(), dataTableName, repoId, simpMeters, token) );
			break;
			}
			#endregion
			
			return objs;
		}

		private static List<SimpleRepository> GetSimpleRepositories(Repository repo)
		{
			// Flattens nested MultiRepository trees depth-first into their SimpleRepository
			// leaves; other repository kinds are ignored.
			var repos = new List<SimpleRepository>();
			if (repo is MultiRepository)
			{
				MultiRepository mr = (MultiRepository)repo;
				foreach (Repository r in mr)
				{
					repos.AddRange( GetSimpleRepositories( r ) );
				}
			}
			else if (repo is SimpleRepository)
				repos.Add( (SimpleRepository)repo );

			return repos;
		}

		private static List<string> FindTablesWithIndex( string index, SimpleRepository sr )
		{
			List<string> list = new List<string>();

			// Collects table names whose Indices map holds the index key exactly as given, which
			// is lowercase when called from QueryIndex.
			foreach (CustomTable ct in sr.CustomTables.Values)
			{
				if (ct.Indices.ContainsKey( index ))
					list.Add( ct.Name );
			}

			return list;

		}

		internal static ColumnFilter CreateFilter( QueryType condition, object query )
		{
			// Every filter targets the index's "key" column. Condition values not handled below
			// return null.
			ColumnFilter filt = null;

			switch (condition)
			{
				case QueryType.CONTAINS:
					// CONTAINS casts the query to string, so any other query type throws
					// InvalidCastException here.
					filt = new ContainsFilter("key", (string)query );
					break;
				case QueryType.EQUALS:
					filt = new EqualFilter("key", query );
					break;
				case QueryType.GREATER:
					// GREATER becomes a range from the query up to double.MaxValue, and LESS
					// becomes a range from 0 up to the query.
					filt = new RangeFilter("key", query, double.MaxValue );
					break;
				case QueryType.LESS:
					filt = new RangeFilter("key", 0, query );
					break;
			}

			return filt;
		}

		internal static List<SimpleRepository> FindAllIndex( string index, Repository repos )
		{
			List<SimpleRepository> list = new List<SimpleRepository>();

			// Recurses through nested MultiRepository children and concatenates what each branch
			// returns.
			if (repos is MultiRepository)
			{
				MultiRepository mr = (MultiRepository)(repos);

				foreach (Repository r in mr)
				{
					if ((r is SimpleRepository) || (r is MultiRepository))
						list.AddRange( FindAllIndex( index, r ) );
				}

				return list;
			}

			if (repos is SimpleRepository)
			{
				SimpleRepository sr = (SimpleRepository)(repos);

				foreach (CustomTable ct in sr.CustomTables.Values)
				{
					if (ct.Indices.ContainsKey( index ))
					{
						// Several tables in one repository may carry the index; the Contains check
						// adds that repository only once.
						if (!list.Contains( sr ))
							list.Add( sr );
					}
				}

			}
			return list;
		}
		#endregion

		#region Poi Queries

	    public static Poi[] QueryPoi( BoundingBox rect, PoiType[] type, string nameSubstring, CancellationToken token )
		{
            // No country restriction and no incremental callback.
            return QueryPoi(rect, type, nameSubstring, null, null, token);
		}

        public static Poi[] QueryPoiWithCenterBias(BoundingBox rect, PoiType[] types, string nameSubstring, Country[] searchCountries, Func<Poi, DataQuery.PoiSearchState> incrementalCallback, int maxSearches)
        {
            #region Setup searches

            // Scale factors run from smallest to largest, so the box around rect is searched in
            // growing steps that end at factor 1.0.
            List<double> scaleFactors = ScaleFactorsForPoiQuery(rect, maxSearches);
            Poi[] currentResults = new Poi[0];
            bool searchedEntireArea = true;

            #endregion Setup searches

            #region Do the searches

            #region Inflate the bounding box and search for more POIs

            foreach (double scaleFactor in scaleFactors)
            {
                BoundingBox boundingBoxToSearch = new BoundingBox(rect);
                boundingBoxToSearch.InflateBy(scaleFactor);

                // Captured by the callback so the loop below can see whether the caller asked to
                // stop.
                DataQuery.PoiSearchState searchState = DataQuery.PoiSearchState.Searching;
                Poi[] nextResults = QueryPoi(boundingBoxToSearch, types, nameSubstring, searchCountries,
                    poi =>
                    {
                        // POIs already collected by an earlier, smaller box (same location and
                        // name) are skipped silently, and the scan continues without reporting
                        // them again.
                        bool inMostRecentSearch = ArrayUtils.Exists(currentResults, existingPoi =>
                            existingPoi.Location.Equals(poi.Location) && existingPoi.Name == poi.Name);
                        if (inMostRecentSearch)
                            return true;
                        searchState = incrementalCallback(poi);
                        // Returning false makes QueryPoi stop scanning early and return what it
                        // has collected so far.
                        return searchState == DataQuery.PoiSearchState.Searching;
                    }
                    , new CancellationToken());
                // An empty pass leaves currentResults unchanged.
                searchedEntireArea = nextResults.Length != 0;
                if (searchedEntireArea)
                {
                    // The first non-empty pass is taken whole. Later passes append only POIs whose
                    // location and name are not already present.
                    currentResults = currentResults.Length != 0 ? ArrayUtils.Concat(currentResults, ArrayUtils.FindAll(nextResults, p => !ArrayUtils.Exists(currentResults, e => e.Location.Equals(p.Location) && e.Name == p.Name))) : nextResults;
                }
                // Any state other than Searching ends the whole search at once with the
                // accumulated results.
                if (searchState != DataQuery.PoiSearchState.Searching)
                    return currentResults;
            }

            #endregion Inflate the bounding box and search for more POIs

            #endregion

            return currentResults;
        }

        private static List<double> ScaleFactorsForPoiQuery(BoundingBox rect, int maxSearches)
        {
            List<double> scaleFactors = new List<double>();
            double smallestADimension = Math.Min(rect.Width, rect.Height);
            scaleFactors.Add(1.0);
            // Extra factors are added only when more than one search is allowed and the shorter
            // side of rect exceeds 0.05.
            if (maxSearches > 1 && smallestADimension > 0.05)
            {
                // With maxSearches 5 the divisor is 3, giving 1, 1/3, 1/9, 1/27, 1/81. After
                // reversing, the order is 1/81 up to 1.
                double inflateFactor = 1.0 + 10.0 / maxSearches;
                double scaleFactor = 1.0;
                for (int i = 0; i < maxSearches - 1; i++)
                {
                    scaleFactor = scaleFactor / inflateFactor;
                    scaleFactors.Add(scaleFactor);
                }
            }
            scaleFactors.Reverse();
            return scaleFactors;
        }

        #region Singular POI search code
        public static Poi[] QueryPoi( BoundingBox rect, PoiType[] types, string nameSubstring, Country[] searchCountries, Func<Poi, bool> incrementalCallback, CancellationToken token)
        {
            GeoBaseLicense.CheckCanQuery();

            List<ColumnFilter> filters = GetPoiQueryFilters( rect, types, nameSubstring );

            // The cast throws InvalidCastException if the thread's repository is not a
            // LocalRepository.
            LocalRepository currentRepo = (LocalRepository)Repository.CurrentThreadRepository;
            List<Poi> allResults = new List<Poi>();

            // One transactional poi.gbdb repository per selected country and area; each is scanned
            // in turn.
            TransactionalRepository[] transactions = currentRepo.GetTransactionals( "poi.gbdb", true, searchCountries, rect );
            bool cancelled = false;
            foreach (TransactionalRepository repo in transactions)
            {
                if (token.IsCancellationRequested)
                    throw new DataQueryCanceledException();

                try
                {
                    Index index = repo.Indexes["poiByLocationType"];

                    // Records are enumerated inside the transaction, and it is ended even when the
                    // callback stops the scan.
                    repo.BeginTransaction();
                    IEnumerable<Record> results = index.Query(filters.ToArray());

                    foreach (Record record in results)
                    {
                        Poi poi = PoiFromRecord(record);
                        allResults.Add(poi);

                        // The callback runs after the POI is added, so a POI it rejects is still
                        // part of the returned array.
                        if (incrementalCallback != null && !incrementalCallback(poi))
                        {
                            cancelled = true;
                            break;
                        }

                        if (allResults.Count > MaxPoiCount)
                            throw new DataQueryLimitReachedException("Too many results returned by POI query. Try querying a smaller area");
                    }

                    repo.EndTransaction();
                    if (cancelled)
                        break;

                    if (token.IsCancellationRequested)
                        throw new DataQueryCanceledException();
                }
                catch (Exception e)
                {
                    // Any failure, including cancellation and the result limit, aborts an open
                    // transaction before the exception propagates.
                    if (repo.InTransaction)
                        repo.AbortTransaction();
                    throw e;
                }
            }

            return allResults.ToArray();
        }

        private static List<ColumnFilter> GetPoiQueryFilters(BoundingBox rect, PoiType[] types, string nameSubstring)
        {
            List<ColumnFilter> filters = new List<ColumnFilter>();

            // A null rect adds no location filter.
            if (rect != null)
                filters.Add(new IntersectFilter("location", rect));

            if (!string.IsNullOrEmpty(nameSubstring))
            {
                string nameSubstringEscaped = nameSubstring;
                // Builds a pattern form of the name: escaped for globbing, accented characters
                // replaced by the "?" wildcard, and any remaining characters outside 0x20..0x7F
                // removed.
                nameSubstringEscaped = StringUtil.EscapeSqlForGlobbing(nameSubstringEscaped);
                StringUtil.ReplaceAccentedCharsWithWildcard(ref nameSubstringEscaped, "?");
                nameSubstringEscaped = Regex.Replace(nameSubstringEscaped, @"[^\u0020-\u007F]", string.Empty);

                // The plain form is passed to ContainsFilter alongside the escaped pattern.
                nameSubstring = StringUtil.RemoveNonAccentedNonAsciiChars(nameSubstring);
                filters.Add(new ContainsFilter("name", nameSubstring, nameSubstringEscaped ));
            }

            if (types != null && types.Length != 0)
            {
                int[] intTypes = ArrayUtils.ConvertAll<PoiType, int>(types, delegate(PoiType type) { return (int)type; });
                ColumnFilter typeFilter = new ListFilter<int>("type", intTypes);

                if (ArrayUtils.Contains(types, PoiType.Restaurant))
                {
                    // Restaurant also matches stored types 5801..5899. PoiFromRecord maps every
                    // type from 5800 to 5899 back to Restaurant.
                    ColumnFilter restaurantFilter = new RangeFilter("type", 5801, 5899);
                    typeFilter = new CompositeOrFilter( "type", typeFilter, restaurantFilter );
                }

                filters.Add(typeFilter);
            }

            return filters;
        }

        private static Poi PoiFromRecord( Record record )
        {
            Poi poi = new Poi();
            // The record's "type" value must be a boxed long, or this unboxing cast throws.
            long type = (long)record["type"];

            // Integer division drops the last two digits; for example, 5834 gives 5800, so the POI
            // becomes a restaurant with FoodType 5834 minus (int)PoiType.Restaurant.
            if ((int)((type / 100) * 100) == 5800)
            {
                poi.Type = PoiType.Restaurant;
                poi.FoodType = (PoiRestaurantType)((int)type - (int)poi.Type);
            }
            else
            {
                poi.Type = (PoiType)type;
                poi.FoodType = PoiRestaurantType.UNKNOWN;
            }

            poi.Location = (LatLon)record["location"];
            poi.Name = (string)record["name"];
            poi.Phone = (string)record["phone"];

            return poi;
        }

        #endregion
        #endregion

		#region Link Queries
		public static unsafe StreetLink[] QueryLinks(Rectangle rect, CancellationToken token)
		{
			GeoBaseLicense.CheckCanQuery();

			// x1 needs to be multiple of 16
			rect.x1 &= 0xfffffff0;

			// x2 needs to be one less than a multiple of 16
			rect.x2 |= 0x0f;

			int queryResultCount = 0;
			FeatureInfo[] queryResults = new FeatureInfo[64];

			// The buffer starts at 64 entries and grows fourfold (64, 256, 1024 and so on) while
			// below 2^30. A negative count after the native call makes the loop retry with the
			// larger buffer.
			for (int testCount = queryResults.Length; testCount < (1024 * 1024 * 1024); testCount <<= 2)
			{
				if (testCount > queryResults.Length)
					queryResults = new FeatureInfo[testCount];

				// The native call reads the buffer capacity from this value and writes back the
				// number of results.
				queryResultCount = testCount;

				// Pins the array so it cannot move while native code writes into it.
				fixed (FeatureInfo* resultPointer = &queryResults[0])
				{
					GBInterop.GeoBaseQueryLinks(ref rect, resultPointer, ref queryResultCount, token.Handle);
				}

				if (queryResultCount >= 0)
					break;
			}

			// allocate enough space for 3 links per street.
			List<StreetLink> linkList = new List<StreetLink>(queryResultCount * 3);
			BoundingBox queryRect = new BoundingBox(rect);

			for (int i = 0; i < queryResultCount; i++)
			{
				if (token.IsCancellationRequested)
					throw new DataQueryCanceledException();

				// Each result is expanded to its whole street, and only links whose own point
				// bounds intersect the rounded rectangle are kept.
				Street tempStreet = GBMarshalHelper.QueryStreet(queryResults[i]);

				foreach (StreetLink tempLink in tempStreet.Links)
					if (queryRect.Intersects(new BoundingBox(tempLink.Points)))
						linkList.Add(tempLink);
			}

			return linkList.ToArray();
		}

        internal static StreetLink[] QueryLinksOnPath(LatLon origin, ulong[] linkIds, QueryLinksOnPathArgs.SearchType repairType, CancellationToken token)
        {
            // Depth-first walk over link end points. Each stack entry pairs a point with the
            // number of consecutive hops taken over links not in linkIds.
            Set<ulong> links = new Set<ulong>(linkIds);
            Set<StreetLink> foundLinks = new Set<StreetLink>();

            Set<LatLon> visited = new Set<LatLon>();
            Stack<KeyValuePair<LatLon, int>> toVisit = new Stack<KeyValuePair<LatLon, int>>();

            origin = FixOriginIfRequired(origin, links, token);

            // When no requested link lies near the origin, nothing is pushed and an empty array is
            // returned.
            if (origin != LatLon.Empty)
                toVisit.Push(new KeyValuePair<LatLon, int>(origin, 0));

            Dictionary<LatLon, Set<StreetLink>> linksAtPoint = new Dictionary<LatLon, Set<StreetLink>>();

            while (toVisit.Count > 0)
            {

                if (token.IsCancellationRequested)
                    throw new DataQueryCanceledException();

                KeyValuePair<LatLon, int> point = toVisit.Pop();

                // Each end point is expanded only once, which also stops the walk from cycling.
                if (visited.Contains(point.Key))
                    continue;

                visited.Add(point.Key);

                // linksAtPoint keeps growing across iterations; links found at earlier points stay
                // registered under both of their ends.
                AddLinksAroundPoint(point.Key, ref linksAtPoint);

                if (linksAtPoint.ContainsKey(point.Key))
                {
                    foreach (StreetLink l in linksAtPoint[point.Key])
                    {
                        if (links.Contains(l.LinkId))
                        {
                            foundLinks.Add(l);
                            // Reaching a requested link resets the hop count to 0 at its far end.
                            toVisit.Push(new KeyValuePair<LatLon, int>(l.GetOtherEnd(point.Key), 0));
                        }
                        else if (repairType == QueryLinksOnPathArgs.SearchType.SearchNearbyLinks && point.Value < 3)
                        {
                            toVisit.Push(new KeyValuePair<LatLon, int>(l.GetOtherEnd(point.Key), point.Value + 1));
                        }
                    }
                }
            }

            return foundLinks.ToArray();
        }

        private static LatLon FixOriginIfRequired(
            LatLon origin,
            Set<ulong> linksToFind,
            CancellationToken token)
        {
            // Searches a small box (inflated by 0.0005) around the origin for links that end near
            // it.
            var queryBox = new BoundingBox(origin);
            queryBox.Inflate(0.0005);
            StreetLink[] locationlinks = QueryLinks(queryBox.Rectangle, token);

            var closestEndPoint = LatLon.Empty;
            var closestDistance = double.MaxValue;

            foreach (StreetLink link in locationlinks)
            {
                if (linksToFind.Contains(link.LinkId))
                {
                    // Normal case. The origin point is already correct.
                    if (link.FirstPoint == origin || link.LastPoint == origin)
                    {
                        return origin;
                    }

                    // Ride is not on a street link at the origin. We should use the nearest end as an origin instead.
                    if (link.FirstPoint.DistanceTo(origin, DistanceUnit.METERS) < closestDistance)
                    {
                        closestDistance = link.FirstPoint.DistanceTo(origin, DistanceUnit.METERS);
                        closestEndPoint = link.FirstPoint;
                    }
                    if (link.LastPoint.DistanceTo(origin, DistanceUnit.METERS) < closestDistance)
                    {
                        closestDistance = link.LastPoint.DistanceTo(origin, DistanceUnit.METERS);
                        closestEndPoint = link.LastPoint;
                    }
                }
            }

            return closestEndPoint;
        }
    
        private static void AddLinksAroundPoint(LatLon point, ref Dictionary<LatLon, Set<StreetLink>> links)
        {
            // Queries streets at the point with its Z level removed and uses a fresh token, so
            // this step cannot be cancelled.
            Street[] streets = QueryStreets( new[] { point.WithNoZLevel }, StreetType.ALL, new CancellationToken() );
			foreach (Street street in streets)
				foreach (StreetLink link in street.Links)
				{
					if (!links.ContainsKey(link.FirstPoint))
						links[link.FirstPoint] = new Set<StreetLink>();

					if (!links.ContainsKey(link.LastPoint))
						links[link.LastPoint] = new Set<StreetLink>();

					// Each link is registered under both of its end points; the Set ignores a link
					// that is added again.
					links[link.FirstPoint].Add(link);
					links[link.LastPoint].Add(link);
				}
        }

		public static ConstraintLinks[] QueryConstraintsAtPoint(LatLon point)
		{
			GeoBaseLicense.CheckCanQuery();

			return GBMarshalHelper.QueryConstraintsAtPoint(point);
		}

        public static ConstraintLinks[] QueryConstraintsAtLink(LatLon[] points, ulong linkId)
        {
            GeoBaseLicense.CheckCanQuery();

            var constraints = new List<ConstraintLinks>();

            foreach (LatLon point in points)
            {
                foreach (ConstraintLinks constraint in QueryConstraintsAtPoint(point))
                {
                    // Keeps only constraints starting from linkId. Results from the points are
                    // concatenated in point order.
                    if (constraint.fromLinkId == linkId)
                        constraints.Add(constraint);
                }
            }

            return constraints.ToArray();
        }

        public static ConstraintLinks[] QueryConstraintsAtLink(QueryConstraintsArgs args)
        {
            return QueryConstraintsAtLink(args.Points, args.LinkId);
        }

		public static CorrectedLocation GetCorrectedLocation(
			LatLon tentativeLocation, string address)
		{
			// Neither overload makes a license check; the work is left to CorrectedLocation's
			// constructors.
			return new CorrectedLocation(tentativeLocation, address);
		}

		public static CorrectedLocation GetCorrectedLocation(
			LatLon tentativeLocation, string streetNumber, string addressWithoutNumber)
		{
			return new CorrectedLocation(
				tentativeLocation, streetNumber, addressWithoutNumber);
		}
		#endregion

		#region LabelFeature Queries
		public static LabelFeature[] QueryLabels(BoundingBox bbox, string tablename, double simpMeters, CancellationToken token)
		{
			GeoBaseLicense.CheckCanQuery();

			// The table name is passed as given, without lowercasing.
			return GBMarshalHelper.QueryLabelFeatures(bbox, tablename, simpMeters, token);
		}
		#endregion

		#region Internal Classes
        internal class LinkQueryHandler
		{
            private System.Collections.ArrayList _links;

            /// <summary>
            /// Each read builds a new StreetLink array from the ArrayList.
            /// </summary>
            internal StreetLink[] Links { get { return (StreetLink[])this._links.ToArray(typeof(StreetLink)); } }
			/// <summary>
			/// Constructor.
			/// </summary>
			internal LinkQueryHandler()
			{
			this._links = new System.Collections.ArrayList();
			}

			/// <summary>
			/// handles  Link query. Adds link to the list.
			/// </summary>
			/// <param name="linkid">Link id of found link.</param>
			/// <param name="linkno">Record number of found road.</param>
		internal void HandleLink(FeatureInfo linkid, uint linkno)
			{
			// Converts the found feature and record number into a StreetLink and appends it in
			// call order.
			_links.Add(LocalStreetLink.GetStreetLink(linkid, linkno));
			}
		}
		#endregion
	}
}
