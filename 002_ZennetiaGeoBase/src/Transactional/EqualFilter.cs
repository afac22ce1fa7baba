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
			throw new NotImplementedException("issue 10");
		}

		internal override bool FilterRecord(Record record)
		{
			throw new NotImplementedException("issue 10");
		}
	}
}
