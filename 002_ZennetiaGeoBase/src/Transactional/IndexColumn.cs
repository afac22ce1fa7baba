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

		/// <summary>
		/// The R-tree dimension columns for this column, each after a comma: the box of a polygon,
		/// the two coordinates of a point, or the column itself.
		/// </summary>
		internal virtual string GetRTreeFields(DataType dataType)
		{
			var column = Column.ToLower();
			switch (dataType)
			{
				case DataType.Polygon:
					return string.Format(", {0}_minx, {0}_maxx, {0}_miny, {0}_maxy", column);
				case DataType.LatLon:
					return string.Format(", {0}_x, {0}_y", column);
				default:
					return ", " + column;
			}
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
