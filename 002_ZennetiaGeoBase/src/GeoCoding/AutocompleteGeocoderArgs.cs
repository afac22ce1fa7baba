#if __ANDROID__ || UNITY_ANDROID || PORTABLE
using Zennetia.GeoBase.IO.Serialization;
#endif

namespace Zennetia.GeoBase.Geocoding
{
	#region using statements

	using System;
	
	#endregion
	
	public abstract class AutocompleteGeocoderBaseArgs : ISearchArgs
	{
		internal static readonly Version MinSerializableVersion = new Version("4.4");

        internal static readonly Version MinStructuredAcgcVersion = new Version("4.84");
        
        internal const int DefaultResultsLimit = 5;
        
        internal const AutocompleteGeocoder.ExcludedResults DefaultExcludedResultsTypes =
            AutocompleteGeocoder.ExcludedResults.None;

        internal const AutocompleteGeocoder.SearchDepth DefaultResultQuality = AutocompleteGeocoder.SearchDepth.Medium;

        internal const AutocompleteGeocoder.AllowedMatches DefaultAllowedMatches =
            AutocompleteGeocoder.AllowedMatches.Permissive;

        [Internal.Serialize]
        [Internal.OptionalMember]
        public AutocompleteGeocoder.ExcludedResults ExcludedResultTypes { get; set; }
        [Internal.Serialize]
        [Internal.OptionalMember]
        public AutocompleteGeocoder.SearchDepth SearchDepth { get; set; }
        [Internal.Serialize]
        [Internal.OptionalMember]
        public AutocompleteGeocoder.AllowedMatches AllowedMatches { get; set; }
        [Internal.Serialize(StartAtVersion = "4.5.0.0")]
		[Internal.OptionalMember]
		public Country[] Countries { get; set; }
		[Internal.Serialize]
        [Internal.OptionalMember]
        public BoundingBox CountriesZone { get; set; }
		[Internal.Serialize]
        [Internal.OptionalMember]
		public Country Country
		{
			get
			{
				if (Countries == null || Countries.Length == 0)
				{
                    return Country.Unknown;
				}
				return Countries[0];
			}
			set
			{
				if (Countries != null && Countries.Length > 1) return;
                Countries = value == Country.Unknown ? new Country[0] : new[] {value};
			}
		}
		[Internal.Serialize]
        [Internal.OptionalMember]
        public LatLon LocationHint { get; set; }
		[Internal.Serialize]
        [Internal.OptionalMember]
        public TimeSpan Timeout { get; set; }

        [Obsolete]
        public Action<AutocompleteGeocoderPartialResult> IncrementalResultsCallback { get; set; }
        [Obsolete]
        public AutocompleteGeocoderResultsHint ResultsHint { get; set; }

        [Internal.Serialize]
        [Internal.OptionalMember]
        public int ResultsLimit { get; set; }

        internal AutocompleteGeocoderBaseArgs Clone()
        {
            return (AutocompleteGeocoderBaseArgs)MemberwiseClone();
        }
    }
    
    /// <summary>
    /// Not to be confused with structured acgc! This is the regular one.
    /// </summary>
	[Internal.JSONSerializable]
    public class AutocompleteGeocoderArgs : AutocompleteGeocoderBaseArgs
    {
		[Internal.Serialize]
		public string Query { get; set; }
		public AutocompleteGeocoderArgs()
		{
			Query = string.Empty;
			Countries = new Country[0];
            CountriesZone = null;
			LocationHint = LatLon.Empty;
			Timeout = TimeSpan.Zero;

		    ResultsLimit = DefaultResultsLimit;
		    ExcludedResultTypes = DefaultExcludedResultsTypes;
		    SearchDepth = DefaultResultQuality;
		    AllowedMatches = DefaultAllowedMatches;
		}

		/// <param name="country">Will be used to bias results, but other countries will still be included.</param>
		/// <param name="locationHint">Can be used to bias results towards a given position.</param>
		/// <param name="timeout">Leave empty for no timeout.</param>
		/// <param name="incrementalResultsCallback">If specified, will be called every time a result is returned.</param>
		/// <param name="resultsHint">What was your intention, search for what? addresses or places?</param>
		[Obsolete("Incremental results callbacks and result hints are deprecated. Use another constructor instead.")]
		public AutocompleteGeocoderArgs(string query,
			Country country,
			LatLon locationHint,
			TimeSpan timeout,
			Action<AutocompleteGeocoderPartialResult> incrementalResultsCallback,
			AutocompleteGeocoderResultsHint resultsHint)
			: this()
		{
		    Query = query;
			Country = country;
			LocationHint = locationHint;
			Timeout = timeout;
			IncrementalResultsCallback = incrementalResultsCallback;
			ResultsHint = resultsHint;
        }

        /// <param name="countriesZone">Will be used to limit results to a country border, where convenient.</param>
        /// <param name="locationHint">Can be used to bias results towards a given position.</param>
        /// <param name="timeout">Leave empty for no timeout.</param>
        /// <param name="incrementalResultsCallback">If specified, will be called every time a result is returned.</param>
        /// <param name="resultsHint">What was your intention, search for what? addresses or places?</param>
        [Obsolete("Incremental results callbacks and result hints are deprecated. Use another constructor instead.")]
        public AutocompleteGeocoderArgs(string query,
            BoundingBox countriesZone,
            LatLon locationHint,
            TimeSpan timeout,
            Action<AutocompleteGeocoderPartialResult> incrementalResultsCallback,
            AutocompleteGeocoderResultsHint resultsHint)
            : this()
        {
            Query = query;
            CountriesZone = countriesZone;
            LocationHint = locationHint;
            Timeout = timeout;
            IncrementalResultsCallback = incrementalResultsCallback;
            ResultsHint = resultsHint;
        }

        /// <param name="country">Will be used to bias results, but other countries will still be included.</param>
        /// <param name="locationHint">Can be used to bias results towards a given position.</param>
        /// <param name="timeout">Leave empty for no timeout.</param>
        public AutocompleteGeocoderArgs(string query,
            Country country,
            LatLon locationHint,
            TimeSpan timeout)
            : this()
        {
            Query = query;
            Country = country;
            LocationHint = locationHint;
            Timeout = timeout;
        }

        /// <param name="countriesZone">Will be used to limit results to a country border, where convenient.</param>
        /// <param name="locationHint">Can be used to bias results towards a given position.</param>
        /// <param name="timeout">Leave empty for no timeout.</param>
        public AutocompleteGeocoderArgs(string query,
            BoundingBox countriesZone,
            LatLon locationHint,
            TimeSpan timeout)
            : this()
        {
            Query = query;
            CountriesZone = countriesZone;
            LocationHint = locationHint;
            Timeout = timeout;
        }

        public override string ToString()
        {
            return Query;
        }
    }

    /// <summary>
    /// Not to be confused with regular acgc! This is the structured one.
    /// </summary>
	[Internal.JSONSerializable]
    public class StructuredAutocompleteGeocoderArgs : AutocompleteGeocoderBaseArgs
    {
        [Internal.Serialize]
        [Internal.OptionalMember]
        public string Units { get; set; }
        [Internal.Serialize]
        [Internal.OptionalMember]
        public string StreetNumber { get; set; }
        [Internal.Serialize]
        [Internal.OptionalMember]
        public string CrossStreet { get; set; }
        [Internal.Serialize]
        [Internal.OptionalMember]
        public string StreetName { get; set; }

        [Internal.Serialize]
        [Internal.OptionalMember]
        public string[] Subregions { get; set; }
        [Internal.Serialize]
        [Internal.OptionalMember]
        public string[] Regions { get; set; }
        [Internal.Serialize]
        [Internal.OptionalMember]
        public string Postcode { get; set; }

        public StructuredAutocompleteGeocoderArgs()
        {
            Countries = new Country[0];
            LocationHint = LatLon.Empty;
            Timeout = TimeSpan.Zero;

            ResultsLimit = DefaultResultsLimit;
            ExcludedResultTypes = DefaultExcludedResultsTypes;
            SearchDepth = DefaultResultQuality;
            AllowedMatches = DefaultAllowedMatches;
        }

        public override string ToString()
        {
            var parts = new System.Collections.Generic.List<string>();
            if (!string.IsNullOrEmpty(Units))
            {
                parts.Add("Units: " + Units);
            }
            if (!string.IsNullOrEmpty(StreetNumber))
            {
                parts.Add("Street Number: " + StreetNumber);
            }
            if (!string.IsNullOrEmpty(CrossStreet))
            {
                parts.Add("Cross Street: " + CrossStreet);
            }
            if (!string.IsNullOrEmpty(StreetName))
            {
                parts.Add("Street Name: " + StreetName);
            }
            if (Regions != null
                && Regions.Length != 0)
            {
                parts.Add("Regions: " + string.Join(" ", Regions));
            }
            if (!string.IsNullOrEmpty(Postcode))
            {
                parts.Add("Postcode: " + Postcode);
            }
            return "[" + string.Join(", ", parts.ToArray()) + "]";
        }
    }
}
