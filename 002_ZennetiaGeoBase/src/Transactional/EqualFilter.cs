using System;

namespace Zennetia.GeoBase.Transactional
{
	/// <summary>Rows whose column equals a value.</summary>
	public class EqualFilter : ColumnFilter
	{
		readonly object _value;

		public EqualFilter(string column, object value) : base(column)
		{
			_value = value;
		}

		internal override string GetWhereClause(string table, DataType dataType)
		{
			switch (dataType)
			{
				case DataType.LatLon:
					var point = (LatLon)_value;
					// A point is matched on its two integer columns, name_x and name_y, both of
					// which must be equal.
					return string.Format("{0} = {1} AND {2} = {3}", ColumnIn(table, "_x"), Parameter((long)point._x),
						ColumnIn(table, "_y"), Parameter((long)point._y));
				case DataType.Polygon:
					throw new NotSupportedException("Polygon fields can't be compared for equality");
				default:
					return string.Format("{0} = {1}", ColumnIn(table), Parameter(_value));
			}
		}

		internal override bool FilterRecord(Record record)
		{
			var value = record[Column];
			// Null equals only null.
			if (value == null || _value == null)
				return value == _value;
			// Points use their own Equals. CompareValues would try to convert them to double.
			if (value is LatLon)
				return value.Equals(_value);
			// 3 and 3.0 are equal, but "3" against 3 is compared as text.
			return CompareValues(value, _value) == 0;
		}
	}
}
