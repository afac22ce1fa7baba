using System;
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

		/// <summary>The value of a field; field names are matched in lower case.</summary>
		public object this[string field]
		{
			get
			{
				object value;
				return _values.TryGetValue(field.ToLower(), out value) ? value : null;
			}
			set
			{
				if (!_table.Fields.ContainsKey(field.ToLower()))
					throw new ArgumentException("No such field: " + field);
				_values[field.ToLower()] = value;
			}
		}
	}
}
