using System.Collections.Generic;

namespace Zennetia.GeoBase.Transactional
{
	/// <summary>Rows whose column holds one of the listed values.</summary>
	public class ListFilter<T> : ColumnFilter
	{
		readonly List<T> _values;

		public ListFilter(string column, IEnumerable<T> values) : base(column)
		{
			_values = new List<T>(values);
		}

		internal override string GetWhereClause(string table, DataType dataType)
		{
			// An empty list matches no row.
			if (_values.Count == 0)
				return "0";
			var names = _values.ConvertAll(value => Parameter(value));
			return string.Format("{0} IN ({1})", ColumnIn(table), string.Join(", ", names));
		}

		internal override bool FilterRecord(Record record)
		{
			var value = record[Column];
			return value != null && _values.Exists(listed => CompareValues(value, listed) == 0);
		}
	}
}
