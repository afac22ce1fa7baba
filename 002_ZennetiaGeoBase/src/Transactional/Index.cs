using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using Zennetia.GeoBase.Exceptions;

namespace Zennetia.GeoBase.Transactional
{
	/// <summary>
	/// An index of a user table, as the database holds it: a B-tree index or an R-tree virtual
	/// table. It joins its table's index collection when it is made.
	/// </summary>
	public class Index
	{
		/// <summary>The table an index statement names: "ON table(" or "rtree(table, key, columns...)".</summary>
		static readonly Regex IndexedTable = new Regex(@"\bON\s+(?<table>[a-z0-9_]+)\s*\(|USING\s+rtree\s*\(\s*(?<table>[a-z0-9_]+)\s*,\s*(?<key>[a-z0-9_]+)(?<columns>(\s*,\s*[a-z0-9_]+)*)\s*\)",
			RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

		readonly TransactionalRepository _repos;
		readonly string _name;
		readonly string _sql;
		readonly Table _table;
		/// <summary>The columns an R-tree holds, and the name of its key column.</summary>
		readonly List<string> _rtreeColumns = new List<string>();
		readonly string _rtreeKey;

		internal Index(TransactionalRepository repos, string name, string sql)
		{
			_repos = repos;
			_name = name;
			_sql = sql;
			var match = sql == null ? Match.Empty : IndexedTable.Match(sql);
			if (!match.Success)
				return;
			var tableName = match.Groups["table"].Value.ToLower();
			if (tableName.StartsWith("gbtx_"))
				repos.Tables.TryGetTable(tableName.Substring(5), out _table);
			if (match.Groups["key"].Success)
			{
				_rtreeKey = match.Groups["key"].Value.ToLower();
				foreach (var column in match.Groups["columns"].Value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
					_rtreeColumns.Add(column.Trim().ToLower());
			}
			if (_table != null)
				_table.AddIndex(name, this);
		}

		internal string Name { get { return _name; } }

		/// <summary>An R-tree when the index is a virtual rtree table, else a B-tree.</summary>
		internal IndexType Type
		{
			get
			{
				return _sql != null && _sql.IndexOf("USING rtree", StringComparison.OrdinalIgnoreCase) >= 0
					? IndexType.RTree
					: IndexType.BTree;
			}
		}

		/// <summary>
		/// The records of the indexed table that pass every filter, read inside the open
		/// transaction as they are enumerated. An R-tree narrows the rows by the filters on the
		/// columns it holds; the database uses a B-tree index by itself.
		/// </summary>
		public IEnumerable<Record> Query(params ColumnFilter[] filters)
		{
			if (!_repos.InTransaction)
				throw new OperationOutsideTransactionException();
			if (_table == null)
				throw new InvalidSchemaException("The index " + _name + " belongs to no table of the repository.");

			var columnIx = 1;
			var fields = _table.GetQueryFields(ref columnIx, "t.");
			var sql = new StringBuilder("SELECT t.id");
			foreach (var field in fields)
				foreach (var column in field.QueryColumns)
					sql.Append(", ").Append(column);
			sql.AppendFormat(" FROM {0} t", _table.Name);
			if (Type == IndexType.RTree)
				sql.AppendFormat(" JOIN {0} i ON i.{1} = t.id", _name, _rtreeKey);

			var separator = " WHERE ";
			foreach (var filter in filters)
			{
				DataType dataType;
				if (!_table.Fields.TryGetValue(filter.Column.ToLower(), out dataType))
					throw new TableColumnNameException("Unknown column: " + filter.Column);
				filter.Parameters.Clear();
				sql.Append(separator).Append("(").Append(filter.GetWhereClause(HoldsColumn(filter.Column) ? "i" : "t", dataType)).Append(")");
				separator = " AND ";
			}

			using (var statement = _repos.DB.Prepare(sql.ToString()))
			{
				foreach (var filter in filters)
					filter.BindParameters(statement);
				while (statement.Read())
				{
					var record = _table.ReadRecord(statement, fields);
					if (Array.TrueForAll(filters, filter => filter.FilterRecord(record)))
						yield return record;
				}
			}
		}

		/// <summary>Whether this is an R-tree holding the field (or the columns it is stored in).</summary>
		bool HoldsColumn(string field)
		{
			field = field.ToLower();
			return Type == IndexType.RTree && _rtreeColumns.Exists(column => column == field || column.StartsWith(field + "_"));
		}
	}
}
