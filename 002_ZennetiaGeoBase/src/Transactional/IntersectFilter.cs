using System;

namespace Zennetia.GeoBase.Transactional
{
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
			throw new NotImplementedException("issue 10");
		}

		internal override bool FilterRecord(Record record)
		{
			throw new NotImplementedException("issue 10");
		}
	}
}
