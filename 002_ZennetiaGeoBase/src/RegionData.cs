using System;
using System.Collections.Generic;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase
{
	/// <summary>
	/// A region the drill-down geocoder found: one name, with the region elements of each
	/// repository's geocoder that carry it.
	/// </summary>
	public class RegionData : IComparable, ISearchResult
	{
		readonly Func<bool> _searchNeighbouringRegions;
		readonly RegionElement _element;

		internal RegionData(RegionElement element, Func<bool> searchNeighbouringRegions)
		{
			_element = element;
			_searchNeighbouringRegions = searchNeighbouringRegions;
			regionsRepresented = new Dictionary<IndividualDrillDownGeoCoder, List<RegionElement>>
			{
				{ element.Owner, new List<RegionElement> { element } }
			};
		}

		/// <summary>The elements carrying the region, by the geocoder they belong to.</summary>
		internal Dictionary<IndividualDrillDownGeoCoder, List<RegionElement>> regionsRepresented;

		public string Name
		{
			get { return _element.Displayname; }
		}

		/// <summary>The level as the drill-down geocoder's callers count it, 0 the largest.</summary>
		public int Level
		{
			get { return _element.UserVisibleLevel; }
		}

		/// <summary>The level of the region in its data, 0 the smallest (DrillDownGeoCoder flips it).</summary>
		public int UserVisibleLevel
		{
			get { return _element.Level; }
		}

		/// <summary>The regions with one name joined into one region each.</summary>
		internal static RegionData[] Combine(RegionData[] regions, Func<bool> searchNeighbouringRegions)
		{
			var combined = new List<RegionData>();
			var byName = new Dictionary<string, RegionData>();
			foreach (var region in regions)
			{
				RegionData joined;
				if (!byName.TryGetValue(region.Name, out joined))
				{
					byName[region.Name] = joined = new RegionData(region._element, searchNeighbouringRegions);
					combined.Add(joined);
				}
				foreach (var elements in region.regionsRepresented)
					foreach (var element in elements.Value)
						joined.Add(element);
			}
			return combined.ToArray();
		}

		/// <summary>Adds an element carrying the region, once.</summary>
		void Add(RegionElement element)
		{
			List<RegionElement> elements;
			if (!regionsRepresented.TryGetValue(element.Owner, out elements))
				regionsRepresented[element.Owner] = elements = new List<RegionElement>();
			if (!elements.Contains(element))
				elements.Add(element);
		}

		/// <summary>The regions the region lies in and the region, from the top level down.</summary>
		internal RegionData[] GetWholeSet()
		{
			var set = new List<RegionData>();
			for (var region = this; region != null; region = region.Parent())
				set.Insert(0, region);
			return set.ToArray();
		}

		/// <summary>The region the elements lie in, or null at the top.</summary>
		RegionData Parent()
		{
			RegionData parent = null;
			foreach (var elements in regionsRepresented.Values)
				foreach (var element in elements)
				{
					var up = element.Parent;
					if (up == null)
						continue;
					if (parent == null)
						parent = new RegionData(up, _searchNeighbouringRegions);
					else
						parent.Add(up);
				}
			return parent;
		}

		/// <summary>The streets of the region the name matches, added to streets.</summary>
		internal SearchResult GetStreets(string streetName, int limit, RequestContext.Token token, List<DDGCStreetData> streets)
		{
			var result = SearchResult.SearchCompleted;
			foreach (var elements in regionsRepresented)
			{
				var found = elements.Key.ExtractStreetsFromRID(streetName, limit, token, streets, elements.Value, null, false, null,
					_searchNeighbouringRegions());
				if (found != SearchResult.SearchCompleted)
					result = found;
			}
			return result;
		}

		/// <summary>By name, in ordinal order.</summary>
		public int CompareTo(object obj)
		{
			var other = obj as RegionData;
			return other == null ? 1 : string.CompareOrdinal(Name, other.Name);
		}

		/// <summary>True when the name starts with the query, ignoring case.</summary>
		public bool MatchesQuery(string query)
		{
			return Name.StartsWith(query ?? string.Empty, StringComparison.OrdinalIgnoreCase);
		}

		public override string ToString()
		{
			return Name;
		}
	}
}
