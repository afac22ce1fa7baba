using System;
using System.Collections.Generic;

using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Addresses;
using Zennetia.GeoBase.Normalization;

namespace Zennetia.GeoBase.Geocoding
{
  /// <summary>
  /// An AutoComplete suggestion.  Can be a street, or a city/suburb.
  /// </summary>
  [JSONSerializable]
  public class AutocompleteGeocoderSuggestion : ISearchSuggestion
  {
    internal const int UnknownRegionSize = -1;
    internal const int SearchDoesNotSupportRegionSizes = -2;
    
    private enum TypeDescriptor
    {
      None = 0,
      Street = 1,
      City = 2,
      Suburb = 3,
      Region = 4,
    }

    internal int RegionSize { get; set; }
    
    public const Int32 InvalidStreetNumber = -1;
    internal string SearchedName { get; set; }
    internal ACGCStreetData StreetData { get; set; }
    internal RegionSuggestion RegionSuggestion { get; set; }
    ///<summary>Indicates whether this suggestion is a region.</summary>
    [Serialize]
    [OptionalMember]
    public bool IsRegion {
      get { return ResultType == AutocompleteGeocoder.ResultType.Region; }
      // Only sets the type while ResultType is still the default, so a ResultType read earlier is
      // never overwritten by this flag.
      set { if(ResultType == default(AutocompleteGeocoder.ResultType)) { ResultType = value ? AutocompleteGeocoder.ResultType.Region : AutocompleteGeocoder.ResultType.Street; } }
    }

    ///<summary> Only valid during search, not serialized/set.</summary>
    internal List<MatchError> PrimaryQueryMatchErrors { get; set; }
    internal RegionMatchInformation RegionMatches { get; set; }

    internal TokenizedQuery.PostCodeData QueryPostCodeData { get; set; }

    internal PostCodeMatchType PostCodeMatchType { get; set; }

    internal int SearchCost { get; set; }
    
    ///<summary>Indicates how this result was searched for. Can be used to generate query strings to retrieve more results from the original search. Value is serialized.</summary>
    [Serialize(StartAtVersion = "4.5")]
    [OptionalMember]
    public AutocompleteGeocoder.ResultType ResultType { get; set; }
    
    [Serialize(StartAtVersion="4.2")]
    [OptionalMember]
    public bool IsCity { get; set; }

    [Serialize(StartAtVersion="4.2")]
    [OptionalMember]
    public bool IsSuburb { get; set; }

    /// <summary>
    /// -1 is the "no mile marker" value; any other distance, including 0, counts as a mile marker.
    /// </summary>
    public bool IsMileMarker { get { return !(MileMarkerDistance == -1f); } }
    
    float _mileMarkerDistance = -1;
    [Serialize(StartAtVersion = "4.4")]
    [OptionalMember]
    public float MileMarkerDistance
    {
      get { return _mileMarkerDistance; }
      set { _mileMarkerDistance = value; }
    }

    [Serialize(StartAtVersion="4.4")]
    [OptionalMember]
    public double Confidence { get; set; }

    [Serialize(StartAtVersion="4.2")]
    [OptionalMember]
    public int RegionLevel { get; set; }

    [Serialize]
    public String Name { get; set; }

    Int32 _streetNumber = InvalidStreetNumber;
    [Serialize]
    public Int32 StreetNumber
    {
      get { return _streetNumber; }
      set
      {
        _streetNumber = value;
        // Fills StreetNumberFull from the number only when it is still null, so a fuller value
        // such as one with a letter is kept.
        if(value != InvalidStreetNumber && StreetNumberFull == null) { StreetNumberFull = value.ToString(); }
      }
    }

    [Serialize(StartAtVersion="4.30")]
    [OptionalMember]
    public string StreetNumberFull { get; set; }

    AddressUnit[] _units = new AddressUnit[0];
    [Serialize(StartAtVersion = "4.30")]
    [OptionalMember]
    public AddressUnit[] Units
    {
      // Never returns null; a null assignment reads back as an empty array.
      get { return _units ?? new AddressUnit[0]; }
      set { _units = value; }
    }

    [Serialize]
    [OptionalMember]
    public bool IsStreetNameOnly
    {
      get { return false; }
      // Accepts false so serialized data carrying the flag still loads, but a true value throws.
      set { if(value) { throw new ArgumentException("IsStreetNameOnly must always be false"); } }
    }

    ///<summary>Additional detail on how to match street. Valid values: "", "st", "rd", "ave" and perhaps others with & without '.' on the end depending on the country. Value is serialized.</summary>
    [Serialize]
    [OptionalMember]
    public String Suffix { get; set; }
    
    [Serialize(StartAtVersion="4.2")]
    [OptionalMember]
    ///<summary>Returns the region(s) the street belongs to in ascending order of precidence. Eg. NZ, North Island, Waikato. Value is serialized.</summary>
    public string[] Regions { get; set; }
    
    [Serialize(StartAtVersion="4.3")]
    [OptionalMember]
    ///<summary>Subregions the street belongs to in ascending order of presidence. Eg, Auckland City, Papakura District. Value is serialized.</summary>
    public String[] Subregions { get; set; }

    [Serialize(StartAtVersion="4.5")]
    [OptionalMember]
    ///<summary>Optional post code. Null if no post code for the suggestion. Value is serialized.</summary>
    public string PostCode { get; set; }

    [Serialize]
    public Country Country { get; set; }

    ///<summary> The Flag returned by the index indicating whether this region uses StreetNum first or StreetNum last address conventions. Exposed via AddressConvention property.</summary>
    internal AddressFormatFlags AddressFormatFlags { get; set; }
    
    [Serialize]
    public AddressConvention AddressConvention
    {
      get
      {
        // StreetNumberFirst is checked first, so if both flags are set the convention reads as
        // StreetNumFirst.
        if((AddressFormatFlags & AddressFormatFlags.StreetNumFirst) != 0) { return AddressConvention.StreetNumFirst; }
        if((AddressFormatFlags & AddressFormatFlags.StreetNumLast) != 0) { return AddressConvention.StreetNumLast; }
        return AddressConvention.Unknown;
      }
      set
      {
        switch(value)
        {
          case AddressConvention.StreetNumFirst: AddressFormatFlags = AddressFormatFlags.StreetNumFirst;break;
          case AddressConvention.StreetNumLast: AddressFormatFlags = AddressFormatFlags.StreetNumLast; break;
          case AddressConvention.Unknown:
          // Unknown and any unrecognised value clear all format flags.
          default: AddressFormatFlags = 0; break;
        }
      }
    }

    LatLon _location;
    [Serialize]
    public LatLon Location
    {
      get
      {
        // With no explicit location, falls back to the bounding box centre when a box exists.
        if(_location == LatLon.Empty && BoundingBox != null) { return BoundingBox.Center; }
        return _location;
      }
      set { _location = value; }
    }
    [Serialize(StartAtVersion="4.9.0.0")]
    [OptionalMember]
    public LatLon Intersection { get; set; }

    [Serialize]
    public BoundingBox BoundingBox { get; set; }

    [Serialize(StartAtVersion="4.11.0.0")]
    [OptionalMember]
    public string FormattedAddress
    {
      get { return AddressFormatter.Default.GetLongLineForm( Address, String.Empty ); }
      // Setter ignores input; the text is always derived from Address, and the setter exists only
      // so deserialization can assign it.
      set {  }
    }

    [Serialize(StartAtVersion="4.11.0.0")]
    [OptionalMember]
    public string FormattedAddressWithCountry
    {
      get { return AddressFormatter.Default.GetLongLineFormWithCountry( Address, String.Empty ); }
      set {  }
    }

    public AutocompleteGeocoderSuggestion()
    {
      // StreetNumberFull is cleared before StreetNumber is set, and Units is set to null, which
      // the getter turns into an empty array.
      StreetNumberFull = null;
      StreetNumber = AutocompleteGeocoderSuggestion.InvalidStreetNumber;
      Units = null;
      RegionSize = UnknownRegionSize;
    }

    internal AutocompleteGeocoderSuggestion Clone()
    {
      // Shallow copy: only the Regions and Subregions arrays are duplicated; Units, StreetData and
      // other references stay shared with the original.
      var copy = (AutocompleteGeocoderSuggestion)MemberwiseClone();
      copy.Regions = Regions != null ? (string[])Regions.Clone() : null;
      copy.Subregions = Subregions != null ? (string[])Subregions.Clone() : null;
      return copy;
    }

    internal void UpdateStreetName()
    {
      if(StreetData != null)
      {
        string name = StreetData.CollatedName;
        string searchName = StreetData.SearchText;
        if(StreetData.CrossStreet != null)
        {
          // Cross streets are shown as "Cross & Main", with the search text built the same way.
          name = StreetData.CrossStreet + " & " + name;
          searchName = StreetData.CrossStreetDetails.CrossStreet.SearchText + " & " + searchName;
        }
        Name = name;
        SearchedName = searchName;
      }
    }

    public override bool Equals(object obj)
    {
      var other = obj as AutocompleteGeocoderSuggestion;
      if(other == null) { return false; }

      // Two null boxes compare equal; a box on only one side makes the suggestions differ.
      if((BoundingBox == null && other.BoundingBox != null) || (BoundingBox != null && !BoundingBox.Equals(other.BoundingBox))) { return false; }
      // Location is compared only when both sides have cross street details, telling apart
      // intersections that share a name.
      if(StreetData != null && StreetData.CrossStreetDetails != null && other.StreetData != null && other.StreetData.CrossStreetDetails != null)
      {
        if(!Location.Equals(other.Location)) { return false; }
      }
      // Name must be non-null here or this throws.
      return StreetNumberFull == other.StreetNumberFull && MileMarkerDistance == other.MileMarkerDistance && Name.Equals(other.Name) && ArrayUtils.Equals(Subregions, other.Subregions) && ArrayUtils.Equals(Regions, other.Regions) && ArrayUtils.Equals(Units, other.Units) && (Country == other.Country);
    }

    public override int GetHashCode()
    {
      // Built from the formatted address text and box; location is left out because Equals only
      // compares it for suggestions with cross street details.
      return ToString().GetHashCode() + (BoundingBox == null ? 0 : BoundingBox.GetHashCode());
    }

    /// <summary>Gets an IAddress result which can be used for more detailed processing.</summary>
    public IAddressData Address
    {
      get
      {
        var subregions = Subregions;
        var regions = Regions ?? new string[0];
        if(ResultType == AutocompleteGeocoder.ResultType.Region)
        {
          // A negative RegionLevel makes the region's own name the only subregion; otherwise it is
          // put ahead of the existing regions.
          if(RegionLevel < 0) { subregions = new[] { Name }; }
          else { regions = ArrayUtils.Concat(new[] { Name }, regions); }
        }
        var streetName = new string[0];
        if(ResultType == AutocompleteGeocoder.ResultType.Street) { streetName = new[] { Name }; }
        else if(ResultType == AutocompleteGeocoder.ResultType.MileMarker)
        {
          // E.g. distance 12.5 and Name "I-5" give "(MileMarker:12.5) I-5".
          streetName = new[] { String.Format("(MileMarker:{0:0.##}) ", MileMarkerDistance) + Name };
        }

        var address = new StructuredAddressData
        {
          Units = Units,
          StreetNumber = StreetNumberFull,
          StreetNames = streetName,
          Subregions = subregions,
          Regions = regions,
          City = (RegionLevel <= 0 && regions.Length > 0 && ResultType != AutocompleteGeocoder.ResultType.MileMarker) ? regions[0] : string.Empty,
          PostCode = PostCode,
          ForceDefaultAddressFormat = ResultType == AutocompleteGeocoder.ResultType.PostCode,
          Country = this.Country,
          Location = Location
        };

        return address;
      }
    }

    public override String ToString()
    {
      return AddressFormatter.Default.GetLongLineFormWithCountry( Address, String.Empty );
    }
  }
}
