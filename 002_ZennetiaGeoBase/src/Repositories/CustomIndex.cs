using System;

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
		}

		public string Type { get; private set; }

		/// <summary>A query key in the form the index stores its keys.</summary>
		public string Normalize(string key)
		{
			throw new NotImplementedException("issue 10");
		}
	}
}
