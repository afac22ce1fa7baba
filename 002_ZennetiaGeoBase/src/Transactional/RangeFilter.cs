namespace Zennetia.GeoBase.Transactional
{
	/// <summary>Rows whose column lies between a minimum and a maximum, both included.</summary>
	public class RangeFilter : ColumnFilter
	{
		readonly object _min;
		readonly object _max;

		public RangeFilter(string column, object min, object max) : base(column)
		{
			_min = min;
			_max = max;
		}

		internal override string GetWhereClause(string table, DataType dataType)
		{
			// Both ends are included. With min greater than max, no row matches.
			return string.Format("{0} >= {1} AND {0} <= {2}", ColumnIn(table), Parameter(_min), Parameter(_max));
		}

		internal override bool FilterRecord(Record record)
		{
			var value = record[Column];
			// A null value is outside every range.
			return value != null && CompareValues(value, _min) >= 0 && CompareValues(value, _max) <= 0;
		}
	}
}
