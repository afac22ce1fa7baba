using System;

namespace Zennetia.GeoBase.Transactional
{
	/// <summary>Rows that pass any of the given filters on one column.</summary>
	public class CompositeOrFilter : ColumnFilter
	{
		readonly ColumnFilter[] _filters;

		public CompositeOrFilter(string column, params ColumnFilter[] filters) : base(column)
		{
			_filters = filters;
		}

		internal override string GetWhereClause(string table, DataType dataType)
		{
			// With no filters the clause is "0", which matches no row. FilterRecord agrees, since
			// Array.Exists on an empty array is false.
			if (_filters.Length == 0)
				return "0";
			// Each clause is wrapped in brackets so that an inner AND, as in a point equality,
			// binds before the OR.
			return "(" + string.Join(" OR ", Array.ConvertAll(_filters, filter => "(" + ClauseOf(filter, table, dataType) + ")")) + ")";
		}

		internal override bool FilterRecord(Record record)
		{
			return Array.Exists(_filters, filter => filter.FilterRecord(record));
		}
	}
}
