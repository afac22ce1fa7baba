using System;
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
			throw new NotImplementedException("issue 10");
		}

		internal override bool FilterRecord(Record record)
		{
			throw new NotImplementedException("issue 10");
		}
	}
}
