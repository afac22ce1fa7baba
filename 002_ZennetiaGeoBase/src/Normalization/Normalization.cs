using System.Collections.Generic;

namespace Zennetia.GeoBase.Normalization
{
	/// <summary>
	/// The spellings of one name in one culture: its main spelling and its aliases.
	/// </summary>
	internal class Normalization
	{
		readonly CultureString _default;
		readonly List<CultureString> _aliases = new List<CultureString>();

		public Normalization(CultureString defaultName)
		{
			_default = defaultName;
		}

		public CultureString Default { get { return _default; } }

		public IEnumerable<CultureString> Aliases { get { return _aliases; } }

		/// <summary>Adds a spelling in this normalization's culture; a known one is skipped.</summary>
		public void AddAlias(string name)
		{
			var alias = new CultureString(name, _default.Culture);
			if (alias != _default && !_aliases.Contains(alias))
				_aliases.Add(alias);
		}
	}
}
