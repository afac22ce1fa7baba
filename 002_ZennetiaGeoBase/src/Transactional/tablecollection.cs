using System;
using System.Collections.Generic;

namespace Zennetia.GeoBase.Transactional
{
	/// <summary>
	/// A read-only view over the repository's table dictionary, where every key is "gbtx_" plus the
	/// lowercased table name.
	/// </summary>
	public class TableCollection
	{
		private Dictionary<string, Table> tables;
		
		internal TableCollection(Dictionary<string, Table> tabs)
		{
			tables = tabs;
		}

		/// <summary>
		/// Returns a list of all the names of available tables
		/// </summary>
		public List<string> Names
		{
			get
			{
				var names = new List<string>();
				foreach (var key in tables.Keys) {
					// Strips the five-character "gbtx_" prefix. The list is a new copy each time.
					names.Add(key.Substring(5));
				}
				return names;
			}
		}

		/// <summary>
		/// Returns the table of a given name
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public Table this[string name]
		{
			get {
				// The name is matched case-insensitively. An unknown name throws
				// KeyNotFoundException.
				return tables["gbtx_"+name.ToLower()];
			}
		}

		/// <summary>
		///		Similar to <see cref="this[string]"/> however returns false if the table doesn't exist rather than throwing an exception.
		/// </summary>
		/// <param name="name"> Table name </param>
		/// <param name="result"> Resulting table object </param>
		/// <returns> true/false depending on if table exists </returns>
		public bool TryGetTable(string name, out Table result)
		{
			return tables.TryGetValue("gbtx_"+name.ToLower(), out result);
		}
	}
}
