using System.Collections.Generic;

namespace Zennetia.GeoBase.Transactional
{
	/// <summary>
	/// A read-only view over a dictionary of indexes, where every key is "gbtxi_" plus the
	/// lowercased index name.
	/// </summary>
	public class IndexCollection
	{
		private Dictionary<string, Index> indexes;

		internal IndexCollection(Dictionary<string, Index> idxs)
		{
			indexes = idxs;
		}

		/// <summary>
		/// The names of the indexes, without their prefix.
		/// </summary>
		public List<string> Names
		{
			get
			{
				var names = new List<string>();
				foreach (var key in indexes.Keys)
				{
					if (key.StartsWith("gbtxi_"))
						names.Add(key.Substring(6));
				}
				return names;
			}
		}

		/// <summary>
		/// The index of a given name, matched case-insensitively; an unknown name throws
		/// KeyNotFoundException.
		/// </summary>
		public Index this[string name]
		{
			get { return indexes["gbtxi_" + name.ToLower()]; }
		}
	}
}
