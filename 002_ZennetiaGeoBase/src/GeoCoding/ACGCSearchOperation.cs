/*
 * Runs one autocomplete-geocoder lookup for a search request. The constructor stores the request
 * arguments and a new RequestContext. FindResults converts the free-text or structured arguments
 * into the geocoder's own argument type, calls the geocoder with that context, and wraps the
 * converted suggestions and the geocoder's status in a LocationSearchResult. TryCancel cancels
 * through the same context, so it can reach a call that FindResults has already started.
 */
using System;
using Zennetia.GeoBase.Geocoding;

namespace Zennetia.GeoBase.Geocoding {
    class ACGCSearchOperation : LocationSearchOperation {

        LocationSearchBaseArgs _args;
        /// <summary>
        /// Passed to the geocoder in FindResults; cancelling it from TryCancel is how an
        /// in-progress lookup is stopped.
        /// </summary>
        RequestContext _context;

        public ACGCSearchOperation(LocationSearchBaseArgs args) {
            _args = args;
            _context = new RequestContext();
        }

        public override LocationSearchResult FindResults() {
            var typedArgs = ConvertArgs(_args);
            var result = AutocompleteGeocoder.Geocode(typedArgs, _context);
            var convertedSuggestions = ACGCQueryHelper.ConvertSuggestions(result.Suggestions);

            var searchResult = new LocationSearchResult();
            searchResult.Suggestions = convertedSuggestions;
            // Errors is always empty here, and the status from the geocoder is copied through
            // unchanged.
            searchResult.Errors = new string[0];
            searchResult.Status = result.Status;

            return searchResult;
        }

        /// <summary>
        /// Builds the geocoder argument object according to the runtime type of args; any other
        /// subtype reaches the ArgumentException at the end.
        /// </summary>
        AutocompleteGeocoderBaseArgs ConvertArgs(LocationSearchBaseArgs args) {
            if (args is LocationSearchArgs) {
                var query = args as LocationSearchArgs;
                return new AutocompleteGeocoderArgs {
                    Query = query.Query,
                    Countries = args.Countries,
                    LocationHint = args.LocationHint,
                    ResultsLimit = args.ResultsLimit,
                    ExcludedResultTypes = ACGCQueryHelper.GetExcludedResultTypesForArgs(args),
                    SearchDepth = GetSearchDepthForArgs()
                };
            }
            // Structured requests cast the search depth straight across, without the Medium
            // default that free-text requests get from GetSearchDepthForArgs.
            if (args is StructuredLocationSearchArgs) {
                var structuredArgs = args as StructuredLocationSearchArgs;
                return new StructuredAutocompleteGeocoderArgs {
                    Units = structuredArgs.Units,
                    StreetNumber = structuredArgs.StreetNumber,
                    CrossStreet = structuredArgs.CrossStreet,
                    StreetName = structuredArgs.StreetName,
                    Subregions = structuredArgs.Subregions,
                    Regions = structuredArgs.Regions,
                    Postcode = structuredArgs.Postcode,
                    Countries = args.Countries,
                    LocationHint = args.LocationHint,
                    ResultsLimit = args.ResultsLimit,
                    ExcludedResultTypes = ACGCQueryHelper.GetExcludedResultTypesForArgs(args),
                    SearchDepth = (AutocompleteGeocoder.SearchDepth)args.SearchDepth
                };
            }
            throw new ArgumentException("Expected either LocationSearchArgs or StructuredLocationSearchArgs.");
        }

        /// <summary>
        /// Reads _args rather than a parameter. A Default depth on a Full query form becomes
        /// Medium; any other depth is cast by number, which relies on the two SearchDepth enums
        /// keeping matching underlying values.
        /// </summary>
        AutocompleteGeocoder.SearchDepth GetSearchDepthForArgs() {
            if(_args.SearchDepth == LocationSearch.SearchDepth.Default && _args.QueryForm == LocationSearch.QueryForm.Full) {
                return AutocompleteGeocoder.SearchDepth.Medium;
            }
            return (AutocompleteGeocoder.SearchDepth)_args.SearchDepth;
        }

        /// <summary>
        /// Reports success as soon as the context has been asked to cancel.
        /// </summary>
        public override bool TryCancel() {
            _context.Cancel();
            return true;
        }

    }

}
