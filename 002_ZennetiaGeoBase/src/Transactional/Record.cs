using System.Collections.Generic;

namespace Zennetia.GeoBase.Transactional
{
	/// <summary>
	/// One row of a user table: its field values by field name, and its id once it is in the
	/// database.
	/// </summary>
	public class Record
	{
		readonly Table _table;
		readonly Dictionary<string, object> _values;

		internal Record(Table table, Dictionary<string, object> values)
		{
			_table = table;
			_values = values;
		}

		internal Record(Table table, Dictionary<string, object> values, long id)
			: this(table, values)
		{
			Id = id;
		}

		/// <summary>The row id; null until the record is inserted.</summary>
		public long? Id { get; internal set; }

		/// <summary>
		/// The value of a field; field names are matched in lower case. A value set is checked
		/// against the field's type and kept in the form the table stores (Table.ValidateValue).
		/// </summary>
		public object this[string field]
		{
			get
			{
				object value;
				return _values.TryGetValue(field.ToLower(), out value) ? value : null;
			}
			set
			{
				var column = field.ToLower();
				_table.ValidateValue(column, ref value);
				_values[column] = value;
			}
		}
	}
}
