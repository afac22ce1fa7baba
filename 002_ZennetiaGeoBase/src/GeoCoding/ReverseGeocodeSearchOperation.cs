/*
 * Treats the query as coordinate text. Text that cannot be parsed or is invalid gives an empty
 * list. A valid coordinate is reverse-geocoded into one suggestion, which is a Street when the
 * address has a primary name and an Intersection when it does not. It falls back to a bare
 * coordinate when there is no address or the caller did not request the chosen type. The status is
 * always SearchCompleted.
 */
using System;
using Zennetia.GeoBase.Geocoding;

namespace Zennetia.GeoBase.Geocoding
{
    class ReverseGeocodeSearchOperation : LocationSearchOperation
    {
        LocationSearchArgs _args;
        const double ConfidenceForRgcMatch = 1;
        /// <summary>
        /// A bare coordinate with no address gets slightly less confidence than an address match.
        /// </summary>
        const double ConfidenceForNoRgcMatch = 0.95;

        public ReverseGeocodeSearchOperation(LocationSearchArgs args)
        {
            _args = args;
        }

        public override LocationSearchResult FindResults()
        {
            LocationSearchSuggestion[] suggestions = new LocationSearchSuggestion[0];

            try
            {
                // A FormatException from parsing is caught below and leaves the list empty; other
                // exceptions propagate.
                var location = new LatLon(_args.Query);

                if (location.IsValid)
                {
                    GeoCodeFull rgc = GeoCoder.ReverseGeoCodeFull(location);


                    // No address gives ReverseGeocode, an empty primary name gives Intersection,
                    // and any other address gives Street.
                    LocationSearch.ResultType type = (rgc == null || rgc.Address == null) ? LocationSearch.ResultType.ReverseGeocode : (String.IsNullOrEmpty(rgc.Address.PrimaryName)) ? LocationSearch.ResultType.Intersection : LocationSearch.ResultType.Street;

                    // If the caller's ResultTypes mask lacks the chosen type, the result degrades
                    // to a bare coordinate.
                    if ((_args.ResultTypes & type) == 0)
                        type = LocationSearch.ResultType.ReverseGeocode;

                    LocationSearchSuggestion suggestion;
                    if (type != LocationSearch.ResultType.ReverseGeocode)
                    {
                        // rgc and its Address are non-null here, because any type other than
                        // ReverseGeocode is chosen only when an address exists.
                        Address address = rgc.Address;
                        suggestion = new LocationSearchSuggestion
                                         {
                                             ResultType = type,
                                             Location = location,
                                             Intersection = rgc.Intersection,
                                             Confidence = ConfidenceForRgcMatch,
                                             StreetNumberFull = address.StreetNumberFull,
                                             StreetNumber = address.Number,
                                             StreetName = type == LocationSearch.ResultType.Street ? address.PrimaryName : null,
                                             Regions = address.Regions,
                                             Subregions = address.SubRegions,
                                             PostCode = address.PostalCode,
                                             Country = address.Country,
                                             DisplayText = address.FormattedAddress,
                                             DisplayTextWithCountry = address.ToString(),
                                             Address = address.ToGeocodeResult().FoundAddress,
                                         };
                        suggestion.SetLink(rgc.StreetLink);
                        suggestion.SetNameFromOtherFields();
                    }
                    else
                    {
                        // Only the location and its text form are filled; all address fields are
                        // left unset.
                        suggestion = new LocationSearchSuggestion
                                         {
                                             ResultType = type,
                                             Location = location,
                                             Confidence = ConfidenceForNoRgcMatch,
                                             DisplayText = location.ToString(),
                                             DisplayTextWithCountry = location.ToString(),
                                         };
                    }

                    suggestions = new LocationSearchSuggestion[] { suggestion };
                }
            }
            catch (FormatException) { }

            var searchResult = new LocationSearchResult();
            searchResult.Suggestions = suggestions;
            searchResult.Errors = new string[0];
            searchResult.Status = SearchResult.SearchCompleted;

            return searchResult;
        }

        public override bool TryCancel()
        {
            return true;
        }
    }
}
