using System;
using System.Collections.Generic;

namespace Zennetia.GeoBase.Transactional
{
	/// <summary>
	/// An index of a user table, as the database holds it: a B-tree index or an R-tree virtual
	/// table.
	/// </summary>
	public class Index
	{
		readonly TransactionalRepository _repos;
		readonly string _name;
		readonly string _sql;

		internal Index(TransactionalRepository repos, string name, string sql)
		{
			_repos = repos;
			_name = name;
			_sql = sql;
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

		/// <summary>The records of the indexed table that pass every filter.</summary>
		public IEnumerable<Record> Query(params ColumnFilter[] filters)
		{
			throw new NotImplementedException("issue 10");
		}
	}
}
