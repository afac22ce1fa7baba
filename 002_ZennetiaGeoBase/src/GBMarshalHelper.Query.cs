using System;
using System.Collections.Generic;
using Zennetia.GeoBase.Concurrency;
using Zennetia.GeoBase.RegionalSpeedLimits;
using Zennetia.GeoBase.Routing;

namespace Zennetia.GeoBase
{
	// Data queries over the map data.
	internal partial class GBMarshalHelper
	{
		/// <summary>Reads one feature of a native query result.</summary>
		unsafe delegate T FromNativeFeature<T>(NativeFeature* feature);

		/// <summary>A native feature query: its handle (for GeoBaseEndQuery) and its NativeList of NativeFeature*.</summary>
		delegate void NativeFeatureQuery(out IntPtr handle, out IntPtr results);

		internal static unsafe Street QueryStreet(FeatureInfo street)
		{
			var native = GBInterop.GeoBaseLookupStreet(street);
			try
			{
				// The result is freed even when the Street constructor throws.
				return new Street(*native);
			}
			finally
			{
				GBInterop.GeoBaseFreeStreetResult(new IntPtr(native));
			}
		}

		internal static unsafe Street[] QueryStreets(Rectangle rect, StreetType type, CancellationToken token)
		{
			void* road;
			int count = GBInterop.GeoBaseQueryStreets(out road, ref rect, (int)type, token.Handle);
			return ReadStreets(road, count);
		}

		internal static unsafe Street[] QueryStreets(LatLon[] points, StreetType type, CancellationToken token)
		{
			void* road;
			int count;
			// The points are pinned only for the duration of the call.
			fixed (LatLon* pointsPtr = points)
				count = GBInterop.GeoBaseQueryStreetsAtPoints(out road, new IntPtr(pointsPtr), points.Length, (int)type, token.Handle);
			return ReadStreets(road, count);
		}

		/// <summary>The streets of a native street query, which is then cleaned up.</summary>
		static unsafe Street[] ReadStreets(void* road, int count)
		{
			try
			{
				var streets = new Street[count];
				var street = (gb_street*)road;
				// The native streets form a chain walked with GeoBaseNextStreet, while cleanup is
				// given the first record, road, and not the advanced pointer.
				for (int i = 0; i < count; i++)
				{
					streets[i] = new Street(*street);
					street = GBInterop.GeoBaseNextStreet(street);
				}
				return streets;
			}
			finally
			{
				GBInterop.GeoBaseCleanupQueryStreets((gb_street*)road);
			}
		}

		/// <summary>The points of a native line string.</summary>
		internal static unsafe LatLon[] ReadPoints(NativeLineString* line)
		{
			var points = new LatLon[line->num_points];
			for (int i = 0; i < points.Length; i++)
				points[i] = line->points[i];
			return points;
		}

		/// <summary>The features of a native feature query, which is then ended.</summary>
		static unsafe T[] ReadFeatures<T>(NativeFeatureQuery query, FromNativeFeature<T> read)
		{
			IntPtr handle, results;
			// The query runs before the try, so a failing query is not ended here. Every feature
			// is read before GeoBaseEndQuery.
			query(out handle, out results);
			try
			{
				return ReadList((NativeList*)results, read);
			}
			finally
			{
				GBInterop.GeoBaseEndQuery(handle);
			}
		}

		/// <summary>The features of a NativeList of NativeFeature*.</summary>
		static unsafe T[] ReadList<T>(NativeList* list, FromNativeFeature<T> read)
		{
			// A null result list reads as no features.
			var features = new T[list == null ? 0 : list->count];
			for (int i = 0; i < features.Length; i++)
				features[i] = read((NativeFeature*)list->items[i]);
			return features;
		}

		static unsafe Polygon ReadPolygon(NativeFeature* feature) { return new Polygon(feature); }

		static unsafe Line ReadLine(NativeFeature* feature) { return new Line(feature); }

		static unsafe PointFeature ReadPoint(NativeFeature* feature) { return new PointFeature(feature); }

		static unsafe PointAddress ReadPointAddress(NativeFeature* feature) { return new PointAddress(feature); }

		static unsafe LabelFeature ReadLabel(NativeFeature* feature) { return new LabelFeature(feature); }

		internal static unsafe Polygon[] QueryPolygons(BoundingBox bbox, string tableName, double simplificationLevel, CancellationToken token)
		{
			var rect = bbox.Rectangle;
			// The rectangle is copied to a local because a property cannot be passed by ref.
			return ReadFeatures((out IntPtr handle, out IntPtr results) =>
				GBInterop.GeoBaseQueryPolygons(out handle, out results, tableName, simplificationLevel, ref rect, token.Handle), ReadPolygon);
		}

		internal static unsafe Polygon[] FindNearestPolygons(LatLon location, string tableName, double simplificationLevel, CancellationToken token)
		{
			return ReadFeatures((out IntPtr handle, out IntPtr results) =>
				GBInterop.GeoBaseQueryPolygonsNearest(out handle, out results, tableName, simplificationLevel, location, token.Handle), ReadPolygon);
		}

		/// <summary>The points of the table in the box with at least population inhabitants.</summary>
		internal static unsafe PointFeature[] QueryPoints(BoundingBox bbox, string tableName, uint population, CancellationToken token)
		{
			var rect = bbox.Rectangle;
			return ReadFeatures((out IntPtr handle, out IntPtr results) =>
				GBInterop.GeoBaseQueryPoints(out handle, out results, tableName, population, ref rect, token.Handle), ReadPoint);
		}

		/// <summary>The points of the table nearest first, within maxDistanceMeters (0: any distance).</summary>
		internal static unsafe PointFeature[] FindNearestPoints(LatLon location, string tableName, uint minPopulation, double maxDistanceMeters, CancellationToken token)
		{
			return ReadFeatures((out IntPtr handle, out IntPtr results) =>
				GBInterop.GeoBaseQueryPointsNearest(out handle, out results, tableName, minPopulation, maxDistanceMeters, location, token.Handle), ReadPoint);
		}

		/// <summary>The point addresses whose display location lies in the box.</summary>
		internal static unsafe PointAddress[] QueryPointAddressesDisplay(BoundingBox bbox)
		{
			var rect = bbox.Rectangle;
			return ReadFeatures((out IntPtr handle, out IntPtr results) =>
				GBInterop.GeoBaseQueryPointAddressesDisplay(out handle, out results, ref rect), ReadPointAddress);
		}

		/// <summary>The point addresses of the link, where it lies in the country (Unknown: any).</summary>
		internal static unsafe PointAddress[] GetLinkPointAddresses(ulong linkId, Country country)
		{
			using (var allocator = new Geocoding.GeocoderAllocator())
				return ReadList((NativeList*)GBInterop.GetPointAddressListInterop(allocator.Native, linkId, (int)country), ReadPointAddress);
		}

		internal static unsafe Line[] QueryLines(BoundingBox bbox, string tableName, double simpMeters, CancellationToken token)
		{
			var rect = bbox.Rectangle;
			return ReadFeatures((out IntPtr handle, out IntPtr results) =>
				GBInterop.GeoBaseQueryLines(out handle, out results, tableName, simpMeters, ref rect, token.Handle), ReadLine);
		}

		internal static unsafe Line[] FindNearestLines(LatLon location, string tableName, double simpMeters, CancellationToken token)
		{
			return ReadFeatures((out IntPtr handle, out IntPtr results) =>
				GBInterop.GeoBaseQueryLinesNearest(out handle, out results, tableName, simpMeters, location, token.Handle), ReadLine);
		}

		/// <summary>The features of a custom table of the repository at the positions its index gave.</summary>
		internal static unsafe Line[] QueryCustomLines(uint[] positions, string tableName, uint repositoryId, double simpMeters, CancellationToken token)
		{
			return ReadFeatures((out IntPtr handle, out IntPtr results) =>
				GBInterop.GeoBaseQueryCustomLinesOffsets(out handle, out results, tableName, simpMeters, repositoryId, positions, positions.Length, token.Handle), ReadLine);
		}

		internal static unsafe PointFeature[] QueryCustomPoints(uint[] positions, string tableName, uint repositoryId, CancellationToken token)
		{
			return ReadFeatures((out IntPtr handle, out IntPtr results) =>
				GBInterop.GeoBaseQueryCustomPointsOffsets(out handle, out results, tableName, repositoryId, positions, positions.Length, token.Handle), ReadPoint);
		}

		internal static unsafe Polygon[] QueryCustomPolygons(uint[] positions, string tableName, uint repositoryId, double simpMeters, CancellationToken token)
		{
			return ReadFeatures((out IntPtr handle, out IntPtr results) =>
				GBInterop.GeoBaseQueryCustomPolygonsOffsets(out handle, out results, tableName, simpMeters, repositoryId, positions, positions.Length, token.Handle), ReadPolygon);
		}

		/// <summary>The constraints of the map data that start at the point.</summary>
		internal static ConstraintLinks[] QueryConstraintsAtPoint(LatLon point)
		{
			IntPtr handle, results;
			GBInterop.GeoBaseQueryConstraintsAtPoint(out handle, out results, point);
			try
			{
				// The constraints are marshalled into an array before the query is ended.
				return NativeRouting.MarshalConstraints(results).ToArray();
			}
			finally
			{
				GBInterop.GeoBaseEndQuery(handle);
			}
		}

		/// <summary>The labels of the table that meet the box.</summary>
		internal static unsafe LabelFeature[] QueryLabelFeatures(BoundingBox bbox, string tableName, double simpMeters, CancellationToken token)
		{
			var rect = bbox.Rectangle;
			return ReadFeatures((out IntPtr handle, out IntPtr results) =>
				GBInterop.GeoBaseQueryLabels(out handle, out results, tableName, simpMeters, ref rect, token.Handle), ReadLabel);
		}

		/// <summary>
		/// The ramps that end in the box: for each such end, the end and both ends of the ramp.
		/// </summary>
		internal static RampEnds[] QueryRampEnds(BoundingBox bbox)
		{
			var rampEnds = new List<RampEnds>();
			// A fresh token, so this street query cannot be cancelled from outside.
			foreach (var street in QueryStreets(bbox.Rectangle, StreetType.ALL, new CancellationToken()))
			{
				// Streets with no points are skipped, since Points[0] would throw for them.
				if (!Street.IsRampFromFlags(street.Flags) || street.Points.Length == 0)
					continue;
				var ends = new[] { street.Points[0], street.Points[street.Points.Length - 1] };
				// A ramp with both ends in the box is added twice, once per end. So is a one-point
				// ramp, whose two ends are the same point.
				foreach (var end in ends)
					if (bbox.Contains(end))
						rampEnds.Add(new RampEnds(end, ends));
			}
			return rampEnds.ToArray();
		}

		internal static SpeedLimit GetSpeedLimit(LatLon location, double heading, VehicleSpec spec, RegionalSpeedLimitProfile limits, DateTime time)
		{
			double speed;
			SpeedUnit units;
			SpeedLimitSource source;
			// With no profile, the native side is given a null pointer.
			GBInterop.GetSpeedLimit(location, heading, spec, limits == null ? IntPtr.Zero : limits.NativeRegionalSpeedLimits,
				(long)NativeRouting.ConvertRoutingTime(time), out speed, out units, out source);
			return ToSpeedLimit(speed, units, source);
		}

		internal static SpeedLimit GetSpeedLimit(FeatureInfo street, uint linkNo, bool forwards, VehicleSpec spec, RegionalSpeedLimitProfile limits, DateTime time)
		{
			double speed;
			SpeedUnit units;
			SpeedLimitSource source;
			GBInterop.GetSpeedLimitFromLink(street, linkNo, forwards ? 1 : 0, spec, limits == null ? IntPtr.Zero : limits.NativeRegionalSpeedLimits,
				(long)NativeRouting.ConvertRoutingTime(time), out speed, out units, out source);
			return ToSpeedLimit(speed, units, source);
		}

		/// <summary>An Invalid source is no limit: the default SpeedLimit.</summary>
		static SpeedLimit ToSpeedLimit(double speed, SpeedUnit units, SpeedLimitSource source)
		{
			// An Invalid source means there is no limit, so the default SpeedLimit is returned.
			if (source == SpeedLimitSource.Invalid)
				return new SpeedLimit();
			// Math.Round rounds halves to even: 52.5 gives 52 and 53.5 gives 54.
			return new SpeedLimit((int)Math.Round(speed), units, source);
		}

		/// <summary>The native form of a regional speed limit profile (its JSON).</summary>
		internal static IntPtr GetRegionalSpeedProfile(string json)
		{
			return GBInterop.GeoBaseParseRegionalSpeedProfile(json);
		}
	}
}
