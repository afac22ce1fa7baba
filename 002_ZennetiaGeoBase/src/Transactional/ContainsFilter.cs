using System.Globalization;

namespace Zennetia.GeoBase.Transactional
{
	/// <summary>Rows whose text column contains a substring, whatever the case and accents.</summary>
	public class ContainsFilter : ColumnFilter
	{
		readonly string _substring;
		readonly string _escapedSubstring;

		public ContainsFilter(string column, string substring) : this(column, substring, StringUtil.EscapeSqlForGlobbing(substring))
		{
		}

		/// <param name="escapedSubstring">
		/// The substring in lower case as a GLOB pattern (StringUtil.EscapeSqlForGlobbing): its
		/// GLOB characters escaped, its quotes doubled for an SQL literal, "?" for any character.
		/// </param>
		public ContainsFilter(string column, string substring, string escapedSubstring) : base(column)
		{
			_substring = substring;
			_escapedSubstring = escapedSubstring;
		}

		internal override string GetWhereClause(string table, DataType dataType)
		{
			// The pattern is bound as a value, so the quotes doubled for a literal are undone.
			return string.Format("lower({0}) GLOB {1}", ColumnIn(table), Parameter("*" + _escapedSubstring.Replace("''", "'") + "*"));
		}

		internal override bool FilterRecord(Record record)
		{
			var value = record[Column] as string;
			return value != null && CultureInfo.InvariantCulture.CompareInfo.IndexOf(value, _substring,
				CompareOptions.IgnoreCase | CompareOptions.IgnoreNonSpace) >= 0;
		}
	}
}
