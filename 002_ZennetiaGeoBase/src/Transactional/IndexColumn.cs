using System;

namespace Zennetia.GeoBase.Transactional
{
	/// <summary>
	/// A column of a table taken into an index (Table.CreateIndex).
	/// </summary>
	public class IndexColumn
	{
		public IndexColumn(string column)
		{
			Column = column;
		}

		/// <summary>The name of the indexed column.</summary>
		public string Column { get; private set; }

		/// <summary>The R-tree dimension columns for this column, each after a comma.</summary>
		internal virtual string GetRTreeFields(DataType dataType)
		{
			throw new NotImplementedException("issue 10");
		}
	}

	/// <summary>
	/// A scalar column indexed by range in an R-tree.
	/// </summary>
	public class RangedIndexColumn : IndexColumn
	{
		public RangedIndexColumn(string column)
			: base(column)
		{
		}
	}
}
