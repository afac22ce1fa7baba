/*
 * Wraps one database table of a transactional repository. It parses the table's schema into a map
 * of logical fields to data types: a Polygon field is backed by its own column plus four
 * bounding-box columns, and a LatLon field only by an _x and _y column pair. Prepared INSERT and
 * UPDATE statements are rebuilt from that map whenever it changes, and EditRecord binds each
 * field's value into them by parameter name. Reads build SELECT lists from per-type query field
 * objects that know their column names and result positions, and that decode values back into
 * Record dictionaries. Index creation, reads, writes and deletes throw unless the repository is in
 * a transaction.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using Zennetia.GeoBase.Database;
using System.Globalization;
using Zennetia.GeoBase.Exceptions;
using Zennetia.GeoBase.Util;
using Zennetia.GeoBase.Geometry;

namespace Zennetia.GeoBase.Transactional
{
	using Polygon = Zennetia.GeoBase.Geometry.Polygon;

	public class Table : IDisposable
	{
		#region Internal Classes

		// ReSharper disable ClassTooBig
		#region QueryField and derived classes

		internal abstract class QueryField : IQueryField
		{
			/// <summary>
			/// Position of this field's first column in the result row. In full-row reads index 0
			/// holds id, so fields start at 1; single-column aggregates pass 0.
			/// </summary>
			protected int _columnIx;
			/// <summary>
			/// Prefix placed directly before the column name with nothing in between, so it must
			/// carry its own separator (for example "t." gives "t.name"). QueryAll and GetRecord
			/// pass an empty string.
			/// </summary>
			protected string _tableAlias;
			protected string _columnName;
			protected DataType _type;

			/// <summary>
			/// Decodes this field's value from the current row of the statement, reading from
			/// _columnIx onward.
			/// </summary>
			public abstract object GetValue(PreparedStatement query);

			public QueryField(int columnIx, string tableAlias, string columnName, DataType type)
			{
				_columnIx = columnIx;
				_tableAlias = tableAlias;
				_columnName = columnName;
				_type = type;
			}

			public string FieldName { get { return _columnName; } }
			
			public virtual DataType Type { get { return _type; } }
			
			/// <summary>
			/// Column expressions to put in the SELECT list, one by default. GetQueryFields
			/// advances the column index by their count.
			/// </summary>
			public virtual string[] QueryColumns { get { return new[] { "{0}{1}".FormatInvariant(_tableAlias, _columnName) }; } }
		}

		internal class StringField : QueryField
		{
			public StringField(int columnIx, string tableAlias, string columnName)
				: base(columnIx, tableAlias, columnName, DataType.String)
			{
			}
			
			public override object GetValue(PreparedStatement query)
			{
				return query.ReadText(_columnIx);
			}
		}

		internal class TimeField : QueryField
		{
			public TimeField(int columnIx, string tableAlias, string columnName)
				: base(columnIx, tableAlias, columnName, DataType.Time)
			{
			}
			
			public override object GetValue(PreparedStatement query)
			{
				return query.ReadDateTime(_columnIx);
			}
		}

		internal class IntegerField : QueryField
		{
			public IntegerField(int columnIx, string tableAlias, string columnName)
				: base(columnIx, tableAlias, columnName, DataType.Integer)
			{
			}
			
			public override object GetValue(PreparedStatement query)
			{
				return query.ReadInt64(_columnIx);
			}
		}

		internal class PolygonField : QueryField
		{
			public PolygonField(int columnIx, string tableAlias, string columnName)
				: base(columnIx, tableAlias, columnName, DataType.Polygon)
			{
			}
			
			public override object GetValue(PreparedStatement query)
			{
				return query.ReadPolygon(_columnIx);
			}
		}

		internal class LatLonField : QueryField
		{
			public LatLonField(int columnIx, string tableAlias, string columnName)
				: base(columnIx, tableAlias, columnName, DataType.LatLon)
			{
			}
			
			/// <summary>
			/// A LatLon spans two stored columns, name_x and name_y, and has no column of the bare
			/// name.
			/// </summary>
			public override string[] QueryColumns { get { return new[] { "{0}{1}_x".FormatInvariant(_tableAlias, _columnName), "{0}{1}_y".FormatInvariant(_tableAlias, _columnName) }; } }
			
			public override object GetValue(PreparedStatement query)
			{
				// Reads x at _columnIx and y at the next position, matching the order QueryColumns
				// lists them. The Int64 values are cast to uint before FromXY.
				return LatLon.FromXY((uint)query.ReadInt64(_columnIx), (uint)query.ReadInt64(_columnIx + 1));
			}
		}

		#endregion
		// ReSharper restore ClassTooBig

		#endregion

		private string name;
		/// <summary>
		/// Logical field names, lower-cased and with the _x suffix removed for LatLon, mapped to
		/// their types. Every generated statement enumerates this map to list its columns.
		/// </summary>
		private Dictionary<string, DataType> fields;
		private Dictionary<string, Index> indexes;
		private TransactionalRepository repos;
		/// <summary>
		/// Rebuilt by PrepareInsert after every schema change; parameters are named after columns
		/// with an @ prefix.
		/// </summary>
		private PreparedStatement insert;
		private PreparedStatement update;
		/// <summary>
		/// Requires a parenthesised list starting with id INTEGER PRIMARY KEY. Each further "name
		/// type" pair adds one capture to the name and type groups, in schema order. Names and
		/// types may contain only letters, digits and underscores, matched case-insensitively.
		/// </summary>
		private static Regex parseSql = new Regex(@"\(id INTEGER PRIMARY KEY(\s*,\s*(?<column>(?<name>[a-z0-9_]+)\s+(?<type>[a-z0-9_]+)))*\)", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase | RegexOptions.Compiled);

		internal Table(TransactionalRepository p_repos, string p_name, string sql)
		{
			name = p_name;
			repos = p_repos;
			// Match searches anywhere in the text, so leading text such as a CREATE TABLE prefix
			// before the list is accepted.
			Match match = parseSql.Match(sql);
			if (!match.Success) throw new InvalidSchemaException("Malformed table schema. A correct table schema is of the form: \"(id INTEGER PRIMARY KEY, x INTEGER, y INTEGER)\".");

			indexes = new Dictionary<string, Index>();
			fields = new Dictionary<string, DataType>();
			for (int i = 0; i < match.Groups["name"].Captures.Count; i++) {
				DataType type = GetDataType(match.Groups["type"].Captures[i].Value);
				string columnName = match.Groups["name"].Captures[i].Value.ToLower();
				if (type == DataType.LatLon) {
					// A LatLon's first stored column must be the _x one; the suffix is stripped,
					// so pos_x becomes field pos.
					if (!columnName.EndsWith("_x")) {
						throw new InvalidSchemaException(string.Format("Malformed table schema.  Names of columns of type LatLon must end in _x. See column {0}", columnName));
					}
					else {
						columnName = columnName.Substring(0, columnName.Length - 2);
					}
				}
				fields[columnName] = type;
				// Skips the helper columns that follow a geometry field's first column. A Polygon
				// is followed by _minx, _maxx, _miny and _maxy, so four captures are skipped; a
				// LatLon's _y follows its _x, so one is skipped. For example, shape POLYGON plus
				// its four helpers and then n INTEGER yields fields shape and n.
				if (type == DataType.Polygon) {
					i += 4;
				}
				else if (type == DataType.LatLon) {
					i += 1;
				}
			}
			// The statements are prepared only after the field map is complete, since they list
			// its columns.
			PrepareInsert();
			PrepareUpdate();
		}

		#region Fields and Indexes

		public Dictionary<string, DataType> Fields { get { return fields; } }
		/// <summary>
		/// Wraps the same dictionary in a new IndexCollection on each call.
		/// </summary>
		public IndexCollection Indexes { get { return new IndexCollection(indexes); } }

		/// <summary>
		/// TEXT maps to String. Any other type name is parsed against the DataType enum ignoring
		/// case, so INTEGER gives Integer, and an unknown name makes Enum.Parse throw
		/// ArgumentException.
		/// </summary>
		private static DataType GetDataType(string p)
		{
			if (String.Equals(p, "TEXT", StringComparison.OrdinalIgnoreCase)) return DataType.String;
			return (DataType)Enum.Parse(typeof(DataType), p, true);
		}

		#endregion

		internal string Name { get { return name; } }

		#region Indexing Functions

		public Index CreateIndex(string idxname, params IndexColumn[] indexColumn)
		{
			// The name may be changed in place by validation, and the database object is then
			// called gbtxi_ plus that name.
			TransactionalRepository.ValidateName(ref idxname);
			if (!repos.InTransaction) throw new OperationOutsideTransactionException();
			var sqlStatement = "";
			// GetIndexType also checks that every column exists and suits the index kind, so no
			// SQL is run for an invalid request.
			switch (GetIndexType(indexColumn)) {
					
				case IndexType.BTree:
					sqlStatement = CreateScalarIndex(idxname, indexColumn);
					break;
					
				case IndexType.RTree:
					sqlStatement = CreateRTreeIndex(idxname, indexColumn);
					break;
			}
			// The index is created in the database before any Index object is built or registered.
			repos.DB.Execute(sqlStatement);
			repos.VersionBump();

			var newIndex = new Index(repos, "gbtxi_" + idxname, sqlStatement);
			repos.AddIndex("gbtxi_" + idxname, newIndex);
			return newIndex;
		}

		internal void AddIndex(string p, Index ind) 
		{
			indexes.Add(p, ind);
		}

		/// <summary>
		/// The first column decides the kind: a RangedIndexColumn or a geometry column gives RTree,
		/// anything else gives BTree. Every column is then checked against that kind. For example
		/// (LatLon, Integer) gives an RTree, while (Integer, LatLon) gives a BTree and is then
		/// rejected for its geometry column. Column names are matched lower-cased.
		/// </summary>
		IndexType GetIndexType(IndexColumn[] indexColumn)
		{
			if (indexColumn.Length < 1) throw new ArgumentException("An index requires at least one column");
			IndexType type;
			DataType dataType;
			if (indexColumn[0] is RangedIndexColumn) type = IndexType.RTree;

			else {
				if (!fields.TryGetValue(indexColumn[0].Column.ToLower(), out dataType)) throw new TableColumnNameException("Column does not exist: " + indexColumn[0].Column);
				
				if (dataType == DataType.Polygon) type = IndexType.RTree;
				else if (dataType == DataType.LatLon) type = IndexType.RTree;
				else type = IndexType.BTree;
			}
			for (int i = 0; i < indexColumn.Length; i++) {
				if (!fields.TryGetValue(indexColumn[i].Column.ToLower(), out dataType)) throw new TableColumnNameException("Column does not exist: " + indexColumn[i].Column);
				if (type == IndexType.RTree) {
					if (dataType == DataType.String) throw new TableColumnNameException("Spatial indices do not support indexing on strings.");
				}
				else if (type == IndexType.BTree && IsGeometryType(dataType)) throw new TableColumnNameException("B-Tree indices do not support indexing on geometry.");
			}
			return type;
		}

		internal static bool IsGeometryType(DataType dataType)
		{
			return dataType == DataType.LatLon || dataType == DataType.Polygon;
		}
		
		/// <summary>
		/// The types with a natural ordering; ColumnAggregate uses this for MIN and MAX.
		/// </summary>
		internal static bool IsOrderedType(DataType dataType)
		{
			return dataType == DataType.String || dataType == DataType.Time || dataType == DataType.Integer;
		}

		/// <summary>
		/// Builds CREATE VIRTUAL TABLE gbtxi_idx USING rtree(table, id and then each column's
		/// fragment. The fragment is chosen by the column's data type and appended with no
		/// separator, so it must begin with its own.
		/// </summary>
		string CreateRTreeIndex(string idxname, IndexColumn[] indexColumn)
		{
			var createIndex = new StringBuilder();
			createIndex.AppendFormat(CultureInfo.InvariantCulture.NumberFormat, "CREATE VIRTUAL TABLE gbtxi_{0} USING rtree({1}, id", 
					idxname, name);
			for (int i = 0; i < indexColumn.Length; i++) {
				// The lookup cannot miss, because GetIndexType has already checked every column.
				createIndex.Append(indexColumn[i].GetRTreeFields(fields[indexColumn[i].Column.ToLower()]));
			}
			createIndex.Append(")");

			var createIndexStatement = createIndex.ToString();

			return createIndexStatement;
		}

		/// <summary>
		/// Builds CREATE INDEX gbtxi_idx ON table(a,b), with the column names written as the caller
		/// gave them.
		/// </summary>
		string CreateScalarIndex(string idxname, IndexColumn[] indexColumn)
		{
			var createIndex = new StringBuilder();
			createIndex.AppendFormat(CultureInfo.InvariantCulture.NumberFormat, "CREATE INDEX gbtxi_{0} ON {1}", 
					idxname, name);
			string sep = "(";

			for (int i = 0; i < indexColumn.Length; i++) {
				createIndex.AppendFormat(CultureInfo.InvariantCulture.NumberFormat, "{0}{1}", sep, indexColumn[i].Column);
				sep = ",";
			}
			createIndex.Append(")");

			var createIndexStatement = createIndex.ToString();

			return createIndexStatement;
		}

		#endregion

		/// <summary>
		/// Integer and Text get SQL names. Other types are written as their enum name, which
		/// GetDataType parses back when the schema is read.
		/// </summary>
		private string GetDatabaseType(DataType type)
		{
			switch (type) {

				case DataType.Integer:
					return "INTEGER";

				case DataType.Text:
					return "TEXT";

				default:
					return type.ToString();
			}
		}

		/// <summary>
		/// Adds the stored columns for a new field, then records it and rebuilds both statements.
		/// For example, AddField("Pos", LatLon) adds pos_x and pos_y but no pos column, which is
		/// the layout the constructor expects. Unlike the data operations, this does not check for
		/// a transaction.
		/// </summary>
		public void AddField(string colname, DataType dataType)
		{
			// Lower-cases colname in place and throws if the field already exists or the name
			// breaks the repository's naming pattern.
			ValidateColumn(ref colname, false);
			var typename = GetDatabaseType(dataType);
			if (KeepBaseField(dataType)) {
				repos.DB.Execute(String.Format("ALTER TABLE {0} ADD COLUMN {1} {2}", name, colname, typename));
			}
			foreach (var additionalColumn in GetAdditionalColumns(colname, dataType)) {
				// Helper columns are given the same declared type name as the field itself.
				repos.DB.Execute(String.Format("ALTER TABLE {0} ADD COLUMN {1} {2}", name, additionalColumn, typename));
			}
			// Text is recorded as String so reads, writes and defaults use the String handling.
			if (dataType == DataType.Text) dataType = DataType.String;
			fields[colname] = dataType;
			PrepareInsert();
			PrepareUpdate();
		}

		/// <summary>
		/// Helper columns in the order the constructor skips them and EditRecord binds them.
		/// </summary>
		string[] GetAdditionalColumns(string colname, DataType dataType)
		{
			switch (dataType) {

				case DataType.Polygon:
					return new[]{colname+"_minx", colname+"_maxx", colname+"_miny", colname+"_maxy"};

				case DataType.LatLon:
					return new[] { colname + "_x", colname + "_y" };

				default:
					return new string[0];
			}
		}

		#region Query and update Functions

		void PrepareInsert()
		{
			// The previous statement is released before a new one replaces it.
			if (insert != null) insert.Dispose();
			// With no fields no statement is prepared.
			if (fields.Count == 0) return;
			StringBuilder createString = new StringBuilder();
			createString.AppendFormat(CultureInfo.InvariantCulture.NumberFormat, "INSERT INTO {0}", name);
			string sep = "(";
			foreach (string colname in fields.Keys) {
				if (KeepBaseField(fields[colname])) {
					createString.AppendFormat(CultureInfo.InvariantCulture.NumberFormat, "{0}{1}", sep, colname);
					sep = ",";
				}
				foreach (string additionalColumn in GetAdditionalColumns(colname, fields[colname])) {
					createString.AppendFormat(CultureInfo.InvariantCulture.NumberFormat, "{0}{1}", sep, additionalColumn);
					sep = ",";
				}
			}
			createString.Append(") VALUES ");
			sep = "(";
			foreach (string colname in fields.Keys) {
				if (KeepBaseField(fields[colname])) {
					createString.AppendFormat(CultureInfo.InvariantCulture.NumberFormat, "{0}@{1}", sep, colname);
					sep = ",";
				}
				foreach (string additionalColumn in GetAdditionalColumns(colname, fields[colname])) {
					createString.AppendFormat(CultureInfo.InvariantCulture.NumberFormat, "{0}@{1}", sep, additionalColumn);
					sep = ",";
				}
			}
			createString.Append(")");
			insert = repos.DB.Prepare(createString.ToString());
		}

		void PrepareUpdate()
		{
			if (update != null) update.Dispose();
			if (fields.Count == 0) return;
			StringBuilder updateString = new StringBuilder();
			updateString.AppendFormat(CultureInfo.InvariantCulture.NumberFormat, "UPDATE {0}", name);
			updateString.Append(" SET ");
			string sep = "";
			foreach (string colname in fields.Keys) {
				if(KeepBaseField(fields[colname])) {
					updateString.AppendFormat(CultureInfo.InvariantCulture.NumberFormat, "{0}{1}=@{2}", sep, colname, colname);
					sep = ",";
				}
				foreach (string additionalColumn in GetAdditionalColumns(colname, fields[colname])) {
					updateString.AppendFormat(CultureInfo.InvariantCulture.NumberFormat, "{0}{1}=@{2}", sep, additionalColumn, additionalColumn);
					sep = ",";
				}
			}
			updateString.AppendFormat(CultureInfo.InvariantCulture.NumberFormat, " WHERE {0}=@{1}", "id", "id");
			update = repos.DB.Prepare(updateString.ToString());
		}

		/// <summary>
		/// Only LatLon lacks a column named after the field itself.
		/// </summary>
		bool KeepBaseField(DataType dataType)
		{
			if (dataType == DataType.LatLon)
				return false;
			return true;
		}

		/// <summary>
		/// Creates a Record object equivalent to the one in the database, except
		/// it doesn't exist in it (yet)
		/// </summary>
		/// <returns>A new blank record</returns>
		public Record CreateRecord()
		{
			// Every field gets its type's default, so a new record has a key for each column.
			Dictionary<string, object> record = new Dictionary<string, object>();
			foreach (KeyValuePair<string, DataType> field in fields) {
				record[field.Key] = GetDefault(field.Value);
			}
			return new Record(this, record);
		}

		/// <summary>
		/// Polygon defaults to null, which EditRecord stores as NULL.
		/// </summary>
		private object GetDefault(DataType dataType)
		{
			switch (dataType) {
				case DataType.String:
				case DataType.Text:
					return "";
				case DataType.Time:
					return DateTime.MinValue;
				case DataType.Integer:
					return 0L;
				case DataType.Polygon:
					return null;
				case DataType.LatLon:
					return LatLon.Empty;
				default:
					throw new UnexpectedArgumentException("Invalid datatype: " + dataType.ToString());
			}
		}


		/// <summary>
		/// Selects id and then every field's columns; columnIx starts at 1 because id occupies
		/// column 0. Because this is an iterator, the transaction check runs at the first MoveNext,
		/// not at the call. The statement is disposed when enumeration ends or the enumerator is
		/// disposed.
		/// </summary>
		public IEnumerable<Record> QueryAll()
		{
			if (!repos.InTransaction) throw new OperationOutsideTransactionException();
			StringBuilder queryString = new StringBuilder();
			queryString.Append("SELECT id");
			int columnIx = 1;
			var queryFields = GetQueryFields(ref columnIx, "");
			foreach (var field in queryFields) {
				foreach (var colname in field.QueryColumns) {
					queryString.AppendFormat(CultureInfo.InvariantCulture.NumberFormat, ", {0}", colname);
				}
			}
			queryString.AppendFormat(CultureInfo.InvariantCulture.NumberFormat, " FROM {0}", name);
			var query = queryString.ToString();
			using (PreparedStatement stmt = repos.DB.Prepare(query)) {
				while (stmt.Read()) {
					yield return ReadRecord(stmt, queryFields);

				}
			}
		}

		/// <summary>
		/// Uses the same SELECT list as QueryAll, filtered to one rowId, and returns null when no
		/// row matches.
		/// </summary>
		internal Record GetRecord(int rowId)
		{
			if (!repos.InTransaction) throw new OperationOutsideTransactionException();
			StringBuilder queryString = new StringBuilder();
			queryString.Append("SELECT id");
			int columnIx = 1;
			var queryFields = GetQueryFields(ref columnIx, "");
			foreach (var field in queryFields) {
				foreach (var colname in field.QueryColumns) {
					queryString.AppendFormat(CultureInfo.InvariantCulture.NumberFormat, ", {0}", colname);
				}
			}
			queryString.AppendFormat(CultureInfo.InvariantCulture.NumberFormat, " FROM {0}", name);
			queryString.AppendFormat(CultureInfo.InvariantCulture.NumberFormat, " WHERE rowId = {0}", rowId);

			Record record = null;

			var query = queryString.ToString();
			using (PreparedStatement stmt = repos.DB.Prepare(query)) {
				if (stmt.Read()) {
					record = ReadRecord(stmt, queryFields);
				}
			}

			return record;
		}

		internal object Min(string field)
		{
			return ColumnAggregate(field, "MIN");
		}

		internal object Max(string field)
		{
			return ColumnAggregate(field, "MAX");
		}

		/// <summary>
		/// Reads the single aggregate result at column 0 through the field's own decoder. The
		/// column name is matched exactly against the lower-case keys, and an unknown name throws
		/// ArgumentException.
		/// </summary>
		internal object ColumnAggregate(string column, string operation)
		{
			if (!repos.InTransaction) throw new OperationOutsideTransactionException();
			var foundField = GetQueryField(0, "", column);
			if (!IsOrderedType(foundField.Type) && foundField.QueryColumns.Length != 1) throw new ArgumentException(operation + " is only available for fields of type Integer, String, and Time");
			var query = string.Format("SELECT {0}({1}) from {2}", operation, foundField.QueryColumns[0], name);

			object result = null;
			using (var stmt = repos.DB.Prepare(query)) {
				// Returns null when no row is read.
				if (stmt.Read()) result = foundField.GetValue(stmt);
			}
			return result;
		}

		/// <summary>
		/// The id is read from column 0, and each field decodes its own columns at the positions
		/// GetQueryFields assigned.
		/// </summary>
		internal Record ReadRecord(PreparedStatement query, List<IQueryField> fields)
		{
			var id = query.ReadInt64(0);
			var record = new Dictionary<string, object>();
			foreach (var field in fields) {
				record[field.FieldName] = field.GetValue(query);
			}
			return new Record(this, record, id);
		}

		/// <summary>
		/// Advances columnIx by each field's column count, so positions match the SELECT list, and
		/// hands it back for the caller to continue from. For example, starting at 1 with {name,
		/// pos:LatLon, n}, name gets 1, pos gets 2 and 3, and n gets 4, leaving columnIx at 5.
		/// </summary>
		internal List<IQueryField> GetQueryFields(ref int columnIx, string tableAlias)
		{
			var queryFields = new List<IQueryField>();
			foreach (var field in Fields) {
				var queryField = GetQueryField(columnIx, tableAlias, field.Key, field.Value);
				queryFields.Add(queryField);
				columnIx += queryField.QueryColumns.Length;
			}
			return queryFields;
		}

		internal IQueryField GetQueryField(int columnIx, string tableAlias, string columnName)
		{
			DataType type;
			if (!Fields.TryGetValue(columnName, out type)) throw new ArgumentException("No such field");
			return GetQueryField(columnIx, tableAlias, columnName, type);
		}
		
		/// <summary>
		/// There is no Text case here; the constructor and AddField record Text columns as String.
		/// </summary>
		internal IQueryField GetQueryField(int columnIx, string tableAlias, string columnName, DataType type)
		{
			switch (type) {
				case DataType.String:
					return new StringField(columnIx, tableAlias, columnName);

				case DataType.Time:
					return new TimeField(columnIx, tableAlias, columnName);

				case DataType.Integer:
					return new IntegerField(columnIx, tableAlias, columnName);

				case DataType.Polygon:
					return new PolygonField(columnIx, tableAlias, columnName);

				case DataType.LatLon:
					return new LatLonField(columnIx, tableAlias, columnName);
				default:
					throw new ArgumentException("Unhandled DataType");
			}
		}

		internal interface IQueryField
		{
			string FieldName { get; }
			DataType Type { get; }
			string[] QueryColumns { get; }
			object GetValue(PreparedStatement query);
		}

		/// <summary>
		/// Runs the insert and then reads the last inserted row id into record.Id.
		/// </summary>
		public void Insert(Record record)
		{
			EditRecord(record, insert);
			long id = 0;
			repos.DB.GetLastInsertRowId(ref id);
			record.Id = id;
		}
		
		public void Update(Record record)
		{
			if (record.Id != null) {
				update.Bind("id", (Int64)record.Id);
				EditRecord(record, update);
			}
			else {
				throw new InvalidOperationException("Record needs to be inserted before it can be updated");
			}
		}
		
		/// <summary>
		/// Binds each field by parameter name and runs the statement. A null value binds NULL to
		/// the parameter named after the field and skips the type-specific binding.
		/// </summary>
		private void EditRecord(Record record, PreparedStatement statement)
		{
			if (!repos.InTransaction) throw new OperationOutsideTransactionException();
			foreach (KeyValuePair<string, DataType> field in fields) {
				if (record[field.Key] == null) {
					statement.BindNull(field.Key);
					continue;
				}
				switch (field.Value) {
					case DataType.String:
						statement.Bind(field.Key, (string)record[field.Key]);
						break;
					case DataType.Time:
						statement.Bind(field.Key, (DateTime)record[field.Key]);
						break;
					case DataType.Integer:
						statement.Bind(field.Key, (long)record[field.Key]);
						break;
					case DataType.Polygon:
						// A Polygon is stored as a serialized value under the field name, plus its
						// bounding box in the four helper parameters that GetAdditionalColumns
						// names.
						var poly = (Polygon)record[field.Key];
						var bbox = poly.BoundingBox;
						statement.Bind(field.Key, insert.WritePolygon(poly));
						statement.Bind(field.Key+"_minx", bbox.Rectangle.x1);
						statement.Bind(field.Key+"_maxx", bbox.Rectangle.x2);
						statement.Bind(field.Key+"_miny", bbox.Rectangle.y1);
						statement.Bind(field.Key+"_maxy", bbox.Rectangle.y2);
						break;
					case DataType.LatLon:
						// A LatLon is stored as its raw _x and _y values.
						statement.Bind(field.Key + "_x", ((LatLon)record[field.Key])._x);
						statement.Bind(field.Key + "_y", ((LatLon)record[field.Key])._y);
						break;
				}
			}
			statement.Run();
		}

		#endregion

		#region Delete Functions

		public void DeleteAll()
		{
			if (!repos.InTransaction) throw new OperationOutsideTransactionException();
			repos.DB.Execute("DELETE FROM "+name);
		}

		/// <summary>
		/// An empty call runs no query. Each record becomes an ID='n' term joined with OR, so ids 3
		/// and 7 give DELETE FROM t WHERE ID='3' OR ID='7'. A record without an Id throws while the
		/// condition is built, before anything is deleted.
		/// </summary>
		public void Delete(params Record[] records)
		{
			if (!repos.InTransaction) throw new OperationOutsideTransactionException();
			if (records.Length == 0) return;
			var recordsToDelete = ArrayUtils.ConvertAll(records, (record) => {
				if (record.Id != null) return String.Format("ID='{0}'", record.Id);
				throw new InvalidOperationException("Record needs an Id to be deletable.");
			});
			var queryCondition = String.Join(" OR ", recordsToDelete);

			repos.DB.Execute(String.Format("DELETE FROM {0} WHERE {1}", name, queryCondition));
		}
		
		public void Delete(IEnumerable<Record> records)
		{
			// Copies the sequence into an array so it is enumerated only once.
			Delete(new List<Record>(records).ToArray());
		}
		#endregion

		#region Internal DB helper functions

		/// <summary>
		/// Lower-cases colname in place. shouldExist chooses whether an existing or a missing name
		/// is the error, and the name must then pass the repository's naming pattern.
		/// </summary>
		internal void ValidateColumn(ref string colname, bool shouldExist)
		{
			colname = colname.ToLower();
			if (fields.ContainsKey(colname) != shouldExist)
				throw new TableColumnNameException(shouldExist ? "Could not find column with this name" : "Column with this name already exists");

			if (!TransactionalRepository.NameCheck.Match(colname).Success)
				throw new TableColumnNameException("Column name must consist entirely of alpha numeric characters, and underscores");
		}

		#endregion

		#region IDisposable Implementation

		bool disposed = false;

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		~Table()
		{
			Dispose(false);
		}

		/// <summary>
		/// The finalizer path only sets the flag; the prepared statements are released only by an
		/// explicit Dispose call.
		/// </summary>
		void Dispose(bool disposing)
		{
			if (disposed) return;

			disposed = true;


			if (disposing) {
				if (insert != null) insert.Dispose();
				if (update != null) update.Dispose();
			}
		}

		#endregion
		
		/// <summary>
		/// Checks a value against the column's type and normalizes it in place. The column is
		/// matched exactly, so callers must pass the lower-case name.
		/// </summary>
		internal void ValidateValue(string column, ref object value)
		{
			DataType dataType;
			if (!fields.TryGetValue(column, out dataType)) throw new TableColumnNameException("Unknown column: " + column);
			
			switch (dataType) {
				case DataType.String:
				case DataType.Text:
					// A null value becomes an empty string, and any other value becomes its
					// ToString.
					value = (value??"").ToString();
					break;
				case DataType.Time:
					if (!(value is DateTime)) {
						throw new UnexpectedArgumentException("Time fields must be populated with DateTime objects");
					}
					break;
				case DataType.Integer:
					if (!(value is int || value is uint || value is long || value is ulong || value is short || value is ushort || value is byte)) {
						throw new UnexpectedArgumentException("Integer fields must be populated with integral values");
					}
					// Widens any accepted integral type to long (int 5 becomes 5L), matching the
					// long cast in EditRecord. A ulong above long.MaxValue makes Convert.ToInt64
					// throw OverflowException.
					value = Convert.ToInt64(value);
					break;
				case DataType.Polygon:
					if (!(value is Polygon)) {
						throw new UnexpectedArgumentException("Polygon fields must be populated with Polygon objects");
					}
					else {
						// The outer ring and every inner ring need at least three points.
						Polygon poly = (Polygon)value;
						if (poly.OuterRing.Points.Length < 3)
							throw new UnexpectedArgumentException("Polygon must have at least 3 points");

						foreach (Polygon.Ring ring in poly.InnerRings) {
							if (ring.Points.Length < 3)
								throw new UnexpectedArgumentException("Polygon must have at least 3 points");

						}
					}
					break;
				case DataType.LatLon:
					if (!(value is LatLon)) {
						throw new UnexpectedArgumentException("LatLon fields must be populated with LatLon objects");
					}
					break;
				default:
					throw new UnexpectedArgumentException("Invalid data type");
			}
		}
	}
}
