using System;

namespace Zennetia.GeoBase.Transactional
{
	/// <summary>Rows whose text column contains a substring.</summary>
	public class ContainsFilter : ColumnFilter
	{
		readonly string _substring;
		readonly string _escapedSubstring;

		public ContainsFilter(string column, string substring) : this(column, substring, substring)
		{
		}

		/// <param name="escapedSubstring">The substring with the LIKE wildcards escaped.</param>
		public ContainsFilter(string column, string substring, string escapedSubstring) : base(column)
		{
			_substring = substring;
			_escapedSubstring = escapedSubstring;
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
