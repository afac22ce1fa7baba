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

		/// <summary>The level of the region in its data, 0 the smallest.</summary>
		public int Level
		{
			get { return _element.Level; }
		}

		/// <summary>The level as the user sees it, 0 the largest.</summary>
		public int UserVisibleLevel
		{
			get { return _element.UserVisibleLevel; }
		}

		/// <summary>The regions with one name joined into one region each.</summary>
		internal static RegionData[] Combine(RegionData[] regions, Func<bool> searchNeighbouringRegions)
		{
			throw new NotImplementedException("issue 9");
		}

		/// <summary>The region and the regions it lies in, by level.</summary>
		internal RegionData[] GetWholeSet()
		{
			throw new NotImplementedException("issue 9");
		}

		/// <summary>The streets of the region the name matches, added to streets.</summary>
		internal SearchResult GetStreets(string streetName, int limit, RequestContext.Token token, List<DDGCStreetData> streets)
		{
			throw new NotImplementedException("issue 9");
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
