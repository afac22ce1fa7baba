namespace Zennetia.GeoBase.Transactional
{
	/// <summary>
	/// A condition on one column of a table, given to Index.Query: the SQL that selects the
	/// matching rows, and the check of a record read back.
	/// </summary>
	public abstract class ColumnFilter
	{
		protected string m_column;

		protected ColumnFilter(string column)
		{
			m_column = column;
		}

		/// <summary>The filtered column.</summary>
		public string Column { get { return m_column; } }

		internal abstract string GetWhereClause(string table, DataType dataType);

		internal abstract bool FilterRecord(Record record);
	}
}
