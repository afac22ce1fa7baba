/*
 * Runs a search against the full geocoder and turns away queries that are too short before any
 * request is made. FindResults picks the one-line or structured path by argument type and converts
 * the arguments. It then starts a request on the shared RequestContext, so TryCancel can stop it,
 * and keeps only converted suggestions that match the requested result types. Both converters use
 * only the first country, and a warning string is returned when more than one was given.
 */
using System;
using System.Linq;
using Zennetia.GeoBase.Geocoding;

namespace Zennetia.GeoBase.Geocoding {

    class FGCSearchOperation : LocationSearchOperation {

        LocationSearchBaseArgs _args;
        RequestContext _context;

        /// <summary>
        /// Applies to the free-text query and to each structured field checked below: 3 characters
        /// is too short, 4 is enough.
        /// </summary>
        const int MinimumQueryLength = 4;

        public FGCSearchOperation(LocationSearchBaseArgs args) {
            _args = args;
            _context = new RequestContext();
        }

        public override LocationSearchResult FindResults() {
            GeoCodeArgs args;

            
            if (_args is LocationSearchArgs) {

                var arg = _args as LocationSearchArgs;

                // A query such as "Elm" (3 characters) returns an empty TooGeneric result without
                // contacting the geocoder, while "Main" (4) goes on.
                if(arg.Query.Length < MinimumQueryLength){
                    var earlyResult = new LocationSearchResult();
                    earlyResult.Suggestions = new LocationSearchSuggestion[0];
                    earlyResult.Errors = new string[0];
                    earlyResult.Status = SearchResult.TooGeneric;
                    return earlyResult;
                }

                args = ConvertOnelineArgs(arg);

            } else if (_args is StructuredLocationSearchArgs) {

                var arg = _args as StructuredLocationSearchArgs;

                // The structured search is rejected only when every field is short or missing: the
                // street name, the postcode, all subregions and all regions. A single field of 4
                // or more characters, such as a postcode, lets it through.
                if (arg.StreetName == null || arg.StreetName.Length < MinimumQueryLength ) {
                    if(arg.Postcode == null || arg.Postcode.Length < MinimumQueryLength) {
                        if (arg.Subregions.IsNullOrEmpty() || 
                            arg.Subregions.All(subregion => subregion == null || subregion.Length < MinimumQueryLength)) {
                            if (arg.Regions.IsNullOrEmpty() || 
                                arg.Regions.All(region => region == null || region.Length < MinimumQueryLength)) {
                                var earlyResult = new LocationSearchResult();
                                earlyResult.Suggestions = new LocationSearchSuggestion[0];
                                earlyResult.Errors = new string[0];
                                earlyResult.Status = SearchResult.TooGeneric;
                                return earlyResult;
                            }
                        }
                    }
                }

                args = ConvertStructuredArgs(arg);

            } else {
                throw new ArgumentException("Expected search args to be either LocationSearchArgs or StructuredLocationSearchArgs.");
            }


            // The token ties this request to _context, which is the object TryCancel cancels.
            var token = _context.StartRequest();
            var results = GeoCoder.GeoCode(args, token);
            var suggestions = FGCQueryHelper.ConvertSuggestions(results, _args);

            // Filtering happens after conversion, so the returned count can fall below
            // ResultsLimit even when the geocoder filled it.
            suggestions = suggestions.FindAll(suggestion => FGCQueryHelper.DoesSuggestionMatchResultTypes(suggestion, _args));

            var errors = new string[0];

            if (_args.Countries.Length > 1) {
                errors = new string[] { "Geocoding with LocationSearch.QueryForm.Full does not support multiple countries. Only the first country was used." };
            }

            return new LocationSearchResult() { 
                Suggestions = suggestions, 
                Errors = errors,
                Status = SearchResult.SearchCompleted
            };
        }

        OneLineGeoCodeArgs ConvertOnelineArgs(LocationSearchArgs args) {
            return new OneLineGeoCodeArgs {
                OneLineAddress = args.Query,
                MaxResults = args.ResultsLimit,
                Country = args.Countries[0]
            };
        }

        ExtendedStructuredGeoCodeArgs ConvertStructuredArgs(StructuredLocationSearchArgs args) {
            var result = new ExtendedStructuredGeoCodeArgs {
                Name = args.StreetName,
                PostalCode = args.Postcode,
                MaxResults = args.ResultsLimit,
                Country = args.Countries[0]
            };

            int streetNumber;
            // A street number that does not parse as an integer, such as "12B", leaves Number
            // unset instead of failing the search.
            if (int.TryParse(args.StreetNumber, out streetNumber)) {
                result.Number = streetNumber;
            }

            // With two or more regions, the first becomes the city and the last the region, so
            // ["A","B","C"] gives City "A" and Region "C", and subregions are ignored. Otherwise
            // the city comes from the first subregion and the region from the first region.
            if (!args.Regions.IsNullOrEmpty() && args.Regions.Length >= 2) {
                result.City = args.Regions[0];
                result.Region = args.Regions[args.Regions.Length - 1];
            } else {
                if (!args.Subregions.IsNullOrEmpty()) {
                    result.City = args.Subregions[0];
                }
                if (!args.Regions.IsNullOrEmpty()) {
                    result.Region = args.Regions[0];
                }
            }

            return result;
        }

        public override bool TryCancel() {
            _context.Cancel();
            return true;
        }

    }

}
