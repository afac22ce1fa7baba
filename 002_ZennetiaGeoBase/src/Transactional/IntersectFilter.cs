using System;

namespace Zennetia.GeoBase.Transactional
{
	using Polygon = Zennetia.GeoBase.Geometry.Polygon;

	/// <summary>Rows whose geometry column meets a bounding box.</summary>
	public class IntersectFilter : ColumnFilter
	{
		readonly BoundingBox _bbox;

		public IntersectFilter(string column, BoundingBox bbox) : base(column)
		{
			_bbox = bbox;
		}

		internal override string GetWhereClause(string table, DataType dataType)
		{
			var rect = _bbox.Rectangle;
			switch (dataType)
			{
				case DataType.LatLon:
					// A point matches when both coordinates lie in the box, edges included.
					return string.Format("{0} >= {1} AND {0} <= {2} AND {3} >= {4} AND {3} <= {5}",
						ColumnIn(table, "_x"), Parameter((long)rect.x1), Parameter((long)rect.x2),
						ColumnIn(table, "_y"), Parameter((long)rect.y1), Parameter((long)rect.y2));
				// Box min <= rect max and box max >= rect min on both axes. This holds when the
				// boxes only touch.
				case DataType.Polygon:
					// The polygon's box columns meet the box.
					return string.Format("{0} <= {1} AND {2} >= {3} AND {4} <= {5} AND {6} >= {7}",
						ColumnIn(table, "_minx"), Parameter((long)rect.x2), ColumnIn(table, "_maxx"), Parameter((long)rect.x1),
						ColumnIn(table, "_miny"), Parameter((long)rect.y2), ColumnIn(table, "_maxy"), Parameter((long)rect.y1));
				default:
					throw new NotSupportedException("Cannot have an IntersectFilter on a column of type " + dataType);
			}
		}

		internal override bool FilterRecord(Record record)
		{
			// This is the exact test behind the coarse SQL match.
			var value = record[Column];
			if (value is LatLon)
				return _bbox.Contains((LatLon)value);
			var polygon = value as Polygon;
			// Any value that is neither a LatLon nor a Polygon, null included, fails.
			return polygon != null && polygon.Intersects(_bbox);
		}
	}
}
