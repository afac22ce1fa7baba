using System;
using System.Collections.Generic;
using System.Threading;
using Zennetia.GeoBase.Database;

namespace Zennetia.GeoBase.Transactional
{
	/// <summary>
	/// A condition on one column of a table, given to Index.Query: the SQL that selects the
	/// matching rows, and the check of a record read back.
	/// </summary>
	public abstract class ColumnFilter
	{
		protected string m_column;

		static int s_parameterCount;

		protected ColumnFilter(string column)
		{
			m_column = column;
		}

		/// <summary>The filtered column.</summary>
		public string Column { get { return m_column; } }

		/// <summary>
		/// The values the where clause last written names, by parameter name; Index.Query clears
		/// them before it asks for the clause and binds them after.
		/// </summary>
		internal readonly Dictionary<string, object> Parameters = new Dictionary<string, object>();

		/// <summary>A new parameter holding value: its name as the SQL writes it.</summary>
		protected string Parameter(object value)
		{
			var name = "gbtxp" + Interlocked.Increment(ref s_parameterCount);
			Parameters[name] = value;
			return "@" + name;
		}

		/// <summary>The where clause of another filter, whose parameters become this filter's.</summary>
		protected string ClauseOf(ColumnFilter filter, string table, DataType dataType)
		{
			filter.Parameters.Clear();
			var clause = filter.GetWhereClause(table, dataType);
			foreach (var parameter in filter.Parameters)
				Parameters[parameter.Key] = parameter.Value;
			return clause;
		}

		internal void BindParameters(PreparedStatement statement)
		{
			foreach (var parameter in Parameters)
			{
				var value = parameter.Value;
				if (value == null)
					statement.BindNull(parameter.Key);
				else if (value is string)
					statement.Bind(parameter.Key, (string)value);
				else if (value is DateTime)
					statement.Bind(parameter.Key, (DateTime)value);
				else if (value is double || value is float || value is decimal)
					statement.Bind(parameter.Key, Convert.ToDouble(value));
				else
					statement.Bind(parameter.Key, Convert.ToInt64(value));
			}
		}

		/// <summary>The SQL column of a field, as the table alias names it.</summary>
		protected string ColumnIn(string table, string suffix = "")
		{
			return string.IsNullOrEmpty(table) ? m_column.ToLower() + suffix : table + "." + m_column.ToLower() + suffix;
		}

		/// <summary>Compares two field values: numbers by value, text ordinally, times by time.</summary>
		internal static int CompareValues(object a, object b)
		{
			if (a is string || b is string)
				return string.CompareOrdinal(Convert.ToString(a), Convert.ToString(b));
			if (a is DateTime || b is DateTime)
				return Convert.ToDateTime(a).CompareTo(Convert.ToDateTime(b));
			return Convert.ToDouble(a).CompareTo(Convert.ToDouble(b));
		}

		internal abstract string GetWhereClause(string table, DataType dataType);

		internal abstract bool FilterRecord(Record record);
	}
}
