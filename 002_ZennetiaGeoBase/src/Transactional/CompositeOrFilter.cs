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
			throw new NotImplementedException("issue 10");
		}

		internal override bool FilterRecord(Record record)
		{
			throw new NotImplementedException("issue 10");
		}
	}
}
