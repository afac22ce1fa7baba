/*
 * Holds one region offered as an autocomplete suggestion: its name, location and extent, level and
 * identifiers, and how it matched the query. SearchCost starts at int.MaxValue so any computed
 * cost is lower.
 */
using System.Collections.Generic;

namespace Zennetia.GeoBase.Geocoding{
    internal class RegionSuggestion
    {
        public string Name;
        public BoundingBox BoundingBox;
        public LatLon Location;
        public int RegionLevel;
        public Country Country;
        public int RegionId;
        public uint FileNo;
        public string SearchName;
        public RegionMatchInformation RegionMatches;
        public TokenizedQuery.PostCodeData PostCodeData;
        public int Size;
        public List<MatchError> PrimaryQueryMatchErrors;
        public string[] ParentNames = new string[0];
        public int SearchCost = int.MaxValue;
    }
}
