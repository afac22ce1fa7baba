using System.Collections.Generic;

namespace Zennetia.GeoBase.Repositories
{
	/// <summary>
	/// An index of a custom table: its kind ("bktree" or a table index) and the normalization of
	/// the keys it holds.
	/// </summary>
	public class CustomIndex
	{
		public CustomIndex(string type)
		{
			Type = type;
			Normalizers = new List<QueryNormalizer>();
		}

		public string Type { get; private set; }

		/// <summary>The replacements that turn a query key into a stored key, in order.</summary>
		internal List<QueryNormalizer> Normalizers { get; private set; }

		/// <summary>A query key in the form the index stores its keys.</summary>
		public string Normalize(string key)
		{
			foreach (var normalizer in Normalizers)
				key = normalizer.Replace(key);
			return key;
		}
	}
}
