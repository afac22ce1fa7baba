using System;

namespace Zennetia.GeoBase.Transactional
{
	/// <summary>Rows whose column lies between a minimum and a maximum.</summary>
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
			throw new NotImplementedException("issue 10");
		}

		internal override bool FilterRecord(Record record)
		{
			throw new NotImplementedException("issue 10");
		}
	}
}
