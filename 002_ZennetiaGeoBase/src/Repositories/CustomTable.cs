using System.Collections.Generic;

namespace Zennetia.GeoBase.Repositories
{
	/// <summary>
	/// A custom data table a repository carries (SimpleRepository.CustomTables): its name, the
	/// kind of its features and its indices by name.
	/// </summary>
	public class CustomTable
	{
		public CustomTable(string name, string type)
		{
			Name = name;
			Type = type;
			Indices = new Dictionary<string, CustomIndex>();
		}

		public string Name { get; private set; }

		/// <summary>The kind of feature: "point", "line", "multilinestring", "polygon"...</summary>
		public string Type { get; private set; }

		public Dictionary<string, CustomIndex> Indices { get; private set; }
	}
}
